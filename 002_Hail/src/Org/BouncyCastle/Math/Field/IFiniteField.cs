/*
 * A finite field's characteristic as a BigInteger, and its integer dimension.
 */
using System;

namespace Org.BouncyCastle.Math.Field
{
	public interface IFiniteField
	{
		// Properties
		BigInteger Characteristic { get; }
		int Dimension { get; }
	}
}
