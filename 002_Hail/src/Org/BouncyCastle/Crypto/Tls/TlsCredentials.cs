/*
 * Base TLS credentials type, requiring only a Certificate getter.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsCredentials
	{
		// Properties
		Certificate Certificate { get; }
	}
}
