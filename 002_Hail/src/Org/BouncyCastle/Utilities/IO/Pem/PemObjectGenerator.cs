/*
 * Produces a PemObject through a single Generate method.
 */
namespace Org.BouncyCastle.Utilities.IO.Pem
{
	public interface PemObjectGenerator
	{
		// Methods
		PemObject Generate();
	}
}
