/*
 * A single method that maps one elliptic curve point to another point.
 */
using System;

namespace Org.BouncyCastle.Math.EC
{
	public interface ECPointMap
	{
		// Methods
		ECPoint Map(ECPoint p);
	}
}
