using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

/// <summary>
/// Packs objects (battle snapshots, queued commands) into gzip-compressed JSON that records the
/// root's type, and unpacks them again into new objects.
/// </summary>
public static class CompressionHelper
{
	static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

	public static byte[] CompressObject(object obj)
	{
		byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj, typeof(object), Settings));
		using (var output = new MemoryStream())
		{
			using (var gzip = new GZipStream(output, CompressionLevel.Fastest))
			{
				gzip.Write(json, 0, json.Length);
			}
			return output.ToArray();
		}
	}

	public static object DecompressObject(byte[] bytes)
	{
		using (var reader = new StreamReader(new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress), Encoding.UTF8))
		{
			return JsonConvert.DeserializeObject(reader.ReadToEnd(), Settings);
		}
	}

	public static object DeepCopy(object obj)
	{
		return DecompressObject(CompressObject(obj));
	}
}
