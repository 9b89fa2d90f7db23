/*
 * Copies its own state out, or resets itself from another memoable.
 */
namespace Org.BouncyCastle.Utilities
{
	public interface IMemoable
	{
		// Methods
		IMemoable Copy();
		void Reset(IMemoable other);
	}
}
