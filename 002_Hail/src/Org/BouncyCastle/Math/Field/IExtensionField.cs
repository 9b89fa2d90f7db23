/*
 * A finite field built over a subfield, with its extension degree.
 */
using System;

namespace Org.BouncyCastle.Math.Field
{
	public interface IExtensionField : IFiniteField
	{
		// Properties
		IFiniteField Subfield { get; }
		int Degree { get; }
	}
}
