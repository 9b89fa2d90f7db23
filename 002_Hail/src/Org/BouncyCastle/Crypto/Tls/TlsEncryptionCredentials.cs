/*
 * TLS credentials that can also decrypt an encrypted pre-master secret into bytes.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsEncryptionCredentials : TlsCredentials
	{
		// Methods
		byte[] DecryptPreMasterSecret(byte[] encryptedPreMasterSecret);
	}
}
