/*
 * Something that plays and can be checked and skipped, tagged with a skip id.
 */
namespace BELNEZA.Keystone.UI
{
	public interface ISkippable
	{
		// Attributes
		string SkipId { get; }

		// Operators
		bool IsPlaying();
		void Skip();
	}
}
