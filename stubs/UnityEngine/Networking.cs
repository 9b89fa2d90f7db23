// Stand-in for the Unity engine's UnityWebRequest (texture downloads): a real HTTP GET or a file
// read; the picture is kept as its bytes, not decoded.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		/// <summary>
		/// Every request here has a fixed ten-second timeout, whereas Unity's UnityWebRequest has
		/// no timeout by default.
		/// </summary>
		static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		public string url { get; private set; }
		public bool isError { get; private set; }
		public string error { get; private set; }
		public long responseCode { get; private set; }
		internal byte[] data;

		public static UnityWebRequest GetTexture(string uri)
		{
			return new UnityWebRequest { url = uri };
		}

		public AsyncOperation Send()
		{
			AsyncOperation op = new AsyncOperation();
			Task.Run(async () => {
				try {
					if (url.StartsWith("http://") || url.StartsWith("https://")) {
						HttpResponseMessage res = await _http.GetAsync(url);
						responseCode = (long)res.StatusCode;
						data = await res.Content.ReadAsByteArrayAsync();
						if (!res.IsSuccessStatusCode) Fail("HTTP/1.1 " + responseCode);
					} else {
						data = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
					}
				} catch (Exception e) {
					Fail(e.Message);
				}
				Headless.PlayerLoop.Post(op.Complete);
			});
			return op;
		}

		void Fail(string message)
		{
			isError = true;
			error = message;
		}

		/// <summary>
		/// This does nothing here, whereas Unity's Dispose releases the request's native resources.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public static class DownloadHandlerTexture
	{
		public static Texture2D GetContent(UnityWebRequest request)
		{
			if (request.isError || request.data == null || request.data.Length == 0) return null;
			Texture2D texture = new Texture2D(1, 1) { name = Path.GetFileName(request.url) };
			texture.LoadImage(request.data);
			return texture;
		}
	}
}
