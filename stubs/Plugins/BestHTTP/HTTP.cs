// Stand-in for BestHTTP's HTTP side: real requests through HttpClient, callbacks on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Headless;

namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post,
		Put,
		Delete
	}

	public enum HTTPRequestStates
	{
		Initial,
		Processing,
		Finished,
		Error,
		Aborted,
		ConnectionTimedOut,
		TimedOut
	}

	public enum AuthenticationTypes
	{
		Unknown
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, long downloaded, long downloadLength);

	public class HTTPResponse
	{
		public int StatusCode { get; internal set; }

		public byte[] Data { get; internal set; }

		public string DataAsText
		{
			get { return Data == null ? null : Encoding.UTF8.GetString(Data); }
		}
	}

	public class HTTPRequest
	{
		private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
		private readonly OnRequestFinishedDelegate _callback;

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			_callback = callback;
		}

		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; private set; }
		public HTTPRequestStates State { get; private set; }
		public TimeSpan Timeout = TimeSpan.FromSeconds(60);
		public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
		public byte[] RawData;
		public OnDownloadProgressDelegate OnProgress;

		public void AddHeader(string name, string value)
		{
			_headers.Add(new KeyValuePair<string, string>(name, value));
		}

		/// <summary>Starts the request; the callback runs on the main thread when it ends.</summary>
		public HTTPRequest Send()
		{
			State = HTTPRequestStates.Processing;
			Task.Run(Run);
			return this;
		}

		private async Task Run()
		{
			HTTPResponse response = null;
			HTTPRequestStates state;
			CancellationToken abort = HTTPManager.AbortToken;
			using (CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(abort))
			{
				timeout.CancelAfter(Timeout);
				try
				{
					response = await Transfer(timeout.Token);
					state = HTTPRequestStates.Finished;
				}
				catch (Exception e) when (e.InnerException is ConnectTimeoutException)
				{
					state = HTTPRequestStates.ConnectionTimedOut;
				}
				catch (OperationCanceledException)
				{
					state = abort.IsCancellationRequested ? HTTPRequestStates.Aborted : HTTPRequestStates.TimedOut;
				}
				catch (Exception)
				{
					state = HTTPRequestStates.Error;
				}
			}
			PlayerLoop.Post(() =>
			{
				State = state;
				_callback?.Invoke(this, response);
			});
		}

		private async Task<HTTPResponse> Transfer(CancellationToken token)
		{
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
			message.Options.Set(HTTPManager.ConnectTimeoutKey, ConnectTimeout);
			if (RawData != null) message.Content = new ByteArrayContent(RawData);
			foreach (KeyValuePair<string, string> header in _headers)
			{
				// In this stub, a content header such as Content-Type is dropped when RawData is
				// null, since there is no body to carry it; BestHTTP sends every header that was
				// added.
				if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
				{
					message.Content.Headers.Remove(header.Key);
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			using (HttpResponseMessage reply = await HTTPManager.Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token))
			using (Stream body = await reply.Content.ReadAsStreamAsync(token))
			{
				long length = reply.Content.Headers.ContentLength ?? -1;
				MemoryStream data = new MemoryStream();
				byte[] buffer = new byte[64 * 1024];
				int read;
				while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
				{
					data.Write(buffer, 0, read);
					OnDownloadProgressDelegate progress = OnProgress;
					long downloaded = data.Length;
					if (progress != null) PlayerLoop.Post(() => progress(this, downloaded, length < 0 ? downloaded : length));
				}
				return new HTTPResponse { StatusCode = (int)reply.StatusCode, Data = data.ToArray() };
			}
		}
	}

	internal class ConnectTimeoutException : Exception
	{
	}

	public static class HTTPManager
	{
		internal static readonly HttpRequestOptionsKey<TimeSpan> ConnectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");

		private static CancellationTokenSource _abort = new CancellationTokenSource();

		internal static HttpClient Client { get; private set; } = NewClient();

		internal static CancellationToken AbortToken
		{
			get { return _abort.Token; }
		}

		/// <summary>Aborts the requests in flight and drops every open connection.</summary>
		public static void CloseAllConnections()
		{
			CancellationTokenSource old = _abort;
			HttpClient oldClient = Client;
			_abort = new CancellationTokenSource();
			Client = NewClient();
			old.Cancel();
			oldClient.Dispose();
		}

		private static HttpClient NewClient()
		{
			SocketsHttpHandler handler = new SocketsHttpHandler
			{
				ConnectCallback = async (context, token) =>
				{
					context.InitialRequestMessage.Options.TryGetValue(ConnectTimeoutKey, out TimeSpan limit);
					Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
					using (CancellationTokenSource connect = CancellationTokenSource.CreateLinkedTokenSource(token))
					{
						if (limit > TimeSpan.Zero) connect.CancelAfter(limit);
						try
						{
							await socket.ConnectAsync(context.DnsEndPoint, connect.Token);
							return new NetworkStream(socket, true);
						}
						catch (OperationCanceledException) when (!token.IsCancellationRequested)
						{
							socket.Dispose();
							throw new ConnectTimeoutException();
						}
						catch
						{
							socket.Dispose();
							throw;
						}
					}
				}
			};
			return new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
		}
	}
}
