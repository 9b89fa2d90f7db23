/*
 * An endomorphism that can also split a scalar into an array of BigInteger parts.
 */
using System;

namespace Org.BouncyCastle.Math.EC.Endo
{
	public interface GlvEndomorphism : ECEndomorphism
	{
		// Methods
		BigInteger[] DecomposeScalar(BigInteger k);
	}
}
