/*
 * Multiplies an elliptic curve point by a BigInteger scalar.
 */
using System;

namespace Org.BouncyCastle.Math.EC.Multiplier
{
	public interface ECMultiplier
	{
		// Methods
		ECPoint Multiply(ECPoint p, BigInteger k);
	}
}
