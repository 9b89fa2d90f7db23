using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;

namespace BELNEZA.Client
{
	/// <summary>
	/// One server: requests start with At(path) and go through RequestBuilder (over the socket
	/// while it is open, else HTTP); the socket also brings the server's messages, read with On.
	/// A client made with a null URI takes full URLs in At and has no socket.
	/// </summary>
	public class Client
	{
		public const int MAX_ATTEMPTS = 3;
		public const int DEFAULT_TIMEOUT_MS = 10000;
		public const float TIMEOUT_ATTEMPT_FACTOR = 0.5f;
		public const int DEFAULT_DELAY_RETRY_SECONDS = 1;
		/// <summary>Seconds a request may run before the slow-connection throbber shows.</summary>
		public const float SLOW_CONNECTION_THRESHOLD = 1.5f;

		private const int LATENCY_SAMPLES = 10;

		private readonly List<float> _latencies = new List<float>();
		private readonly HashSet<RequestBuilder> _activeRequests = new HashSet<RequestBuilder>();

		public Client(string uri)
		{
			URI = uri;
			Middleware = new Middlewares();
			Middleware.BeforeRequest(req => {
				if (req.Attempt == 0) _activeRequests.Add(req);
			});
			if (uri != null) SocketManager = new SocketManager(SocketUri());
		}

		public string URI { get; private set; }

		public Middlewares Middleware { get; private set; }

		public SocketManager SocketManager { get; private set; }

		/// <summary>Never null for a client with a URI: before Connect it is a socket that is not open.</summary>
		public Socket Socket
		{
			get { return SocketManager == null ? null : SocketManager.Socket; }
		}

		public RequestBuilder At(string path)
		{
			return new RequestBuilder(this, path);
		}

		#region Requests

		/// <summary>Network time of a reply: the round trip less the server's own processing time.</summary>
		public void AddResponseTime(float roundTripMs, float serverMs)
		{
			_latencies.Add(Math.Max(0f, roundTripMs - serverMs));
			if (_latencies.Count > LATENCY_SAMPLES) _latencies.RemoveAt(0);
		}

		public float GetAverageLatency()
		{
			return _latencies.Count == 0 ? 0f : _latencies.Average();
		}

		public float GetLastLatency()
		{
			return _latencies.Count == 0 ? 0f : _latencies[_latencies.Count - 1];
		}

		public void RequestDone(RequestBuilder req)
		{
			_activeRequests.Remove(req);
		}

		public int GetActiveRequestCount()
		{
			return _activeRequests.Count;
		}

		/// <summary>Each request in flight ends with Aborted when its reply comes.</summary>
		public void CancelPendingRequests()
		{
			foreach (RequestBuilder req in _activeRequests) req.Cancel();
			_activeRequests.Clear();
		}

		#endregion

		#region Socket

		/// <summary>Opens a new socket connection; listeners are added after this call.</summary>
		public void Connect(SocketOptions options)
		{
			SocketManager.Close();
			SocketManager = new SocketManager(SocketUri(), options);
			SocketManager.Open();
		}

		public void Disconnect()
		{
			if (SocketManager != null) SocketManager.Close();
		}

		public void Close()
		{
			Disconnect();
		}

		public void OnConnect(SocketIOCallback callback)
		{
			Socket.On(SocketIOEventTypes.Connect, callback);
		}

		public void OnDisconnect(SocketIOCallback callback)
		{
			Socket.On(SocketIOEventTypes.Disconnect, callback);
		}

		public void OnError(SocketIOCallback callback)
		{
			Socket.On(SocketIOEventTypes.Error, callback);
		}

		public void OnReconnecting(SocketIOCallback callback)
		{
			Socket.On("reconnecting", callback);
		}

		public void OnReconnectFailed(SocketIOCallback callback)
		{
			Socket.On("reconnect_failed", callback);
		}

		public void OnReconnect(SocketIOCallback callback)
		{
			Socket.On("reconnect", callback);
		}

		/// <summary>A server message arrives as [error, payload], the layout of a request's ack.</summary>
		public void On<T>(string eventName, Action<ResponseError, T> callback)
		{
			Socket.On(eventName, (socket, packet, args) => ResponseDeserializer.DeserializeSocketResponse<T>(null, args, callback));
		}

		public void Off(string eventName)
		{
			Socket.Off(eventName);
		}

		private Uri SocketUri()
		{
			return new Uri(URI + "/socket.io/");
		}

		#endregion

		/// <summary>Hooks run around every request: before each attempt is sent, and after the final reply.</summary>
		public class Middlewares
		{
			private readonly List<Action<RequestBuilder>> _beforeRequest = new List<Action<RequestBuilder>>();
			private readonly List<Action<ResponseError, BaseResponseWrapper>> _afterResponse = new List<Action<ResponseError, BaseResponseWrapper>>();

			public void BeforeRequest(Action<RequestBuilder> action)
			{
				_beforeRequest.Add(action);
			}

			public void AfterResponse(Action<ResponseError, BaseResponseWrapper> action)
			{
				_afterResponse.Add(action);
			}

			public void ExecuteBeforeRequest(RequestBuilder req)
			{
				foreach (Action<RequestBuilder> action in _beforeRequest.ToArray()) action(req);
			}

			public void ExecuteAfterResponse(ResponseError err, BaseResponseWrapper res)
			{
				foreach (Action<ResponseError, BaseResponseWrapper> action in _afterResponse.ToArray()) action(err, res);
			}
		}
	}
}
