/*
 * TLS credentials that sign a given hash and report their signature algorithm.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsSignerCredentials : TlsCredentials
	{
		// Methods
		byte[] GenerateCertificateSignature(byte[] hash);

		// Properties
		SignatureAndHashAlgorithm SignatureAndHashAlgorithm { get; }
	}
}
