/*
 * An elliptic curve endomorphism, exposing its point map and whether that map is efficient.
 */
using System;

namespace Org.BouncyCastle.Math.EC.Endo
{
	public interface ECEndomorphism
	{
		// Properties
		ECPointMap PointMap { get; }
		bool HasEfficientPointMap { get; }
	}
}
