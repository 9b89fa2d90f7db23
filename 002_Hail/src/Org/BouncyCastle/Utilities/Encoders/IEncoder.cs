/*
 * Encodes or decodes bytes, or decodes a string, into a Stream, returning an int.
 */
using System.IO;

namespace Org.BouncyCastle.Utilities.Encoders
{
	public interface IEncoder
	{
		// Methods
		int Encode(byte[] data, int off, int length, Stream outStream);
		int Decode(byte[] data, int off, int length, Stream outStream);
		int DecodeString(string data, Stream outStream);
	}
}
