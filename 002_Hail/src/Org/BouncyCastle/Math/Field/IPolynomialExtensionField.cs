/*
 * An extension field defined by a minimal polynomial, which it exposes.
 */
using System;

namespace Org.BouncyCastle.Math.Field
{
	public interface IPolynomialExtensionField : IExtensionField, IFiniteField
	{
		// Properties
		IPolynomial MinimalPolynomial { get; }
	}
}
