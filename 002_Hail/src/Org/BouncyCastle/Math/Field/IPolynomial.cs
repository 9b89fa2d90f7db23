/*
 * A polynomial's degree and the exponents of its terms, given as an int array.
 */
using System;

namespace Org.BouncyCastle.Math.Field
{
	public interface IPolynomial
	{
		// Properties
		int Degree { get; }

		// Methods
		int[] GetExponentsPresent();
	}
}
