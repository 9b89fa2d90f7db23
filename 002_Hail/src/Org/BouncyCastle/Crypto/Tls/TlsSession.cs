/*
 * A TLS session's id and resumability, with parameter export and invalidation.
 */
namespace Org.BouncyCastle.Crypto.Tls
{
	public interface TlsSession
	{
		// Methods
		SessionParameters ExportSessionParameters();
		void Invalidate();

		// Properties
		byte[] SessionID { get; }
		bool IsResumable { get; }
	}
}
