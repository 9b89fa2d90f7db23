// Stand-in for BestHTTP's Socket.IO client, over the SocketIOClient package; events reach the game on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BestHTTP.SocketIO.Events;
using Newtonsoft.Json.Linq;
using UnityEngine.Headless;

namespace BestHTTP.SocketIO.Events
{
	public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);

	public delegate void SocketIOAckCallback(Socket socket, Packet originalPacket, params object[] args);
}

namespace BestHTTP.SocketIO
{
	public enum SocketIOEventTypes
	{
		Connect,
		Disconnect,
		Error
	}

	public enum SocketIOErrors
	{
		None,
		Internal,
		User
	}

	public class Error
	{
		public Error(SocketIOErrors code, string message)
		{
			Code = code;
			Message = message;
		}

		public SocketIOErrors Code { get; private set; }
		public string Message { get; private set; }

		public override string ToString()
		{
			return Code + ": " + Message;
		}
	}

	/// <summary>The game passes none (null); SocketIOClient's defaults apply.</summary>
	public class SocketOptions
	{
	}

	public class Packet
	{
		internal Packet(string eventName, string payload)
		{
			EventName = eventName;
			Payload = payload;
		}

		public string EventName { get; private set; }

		/// <summary>The packet's JSON array as it came over the wire.</summary>
		public string Payload { get; private set; }
	}

	public class Socket
	{
		private readonly Dictionary<string, List<SocketIOCallback>> _listeners = new Dictionary<string, List<SocketIOCallback>>();

		internal Socket(SocketManager manager)
		{
			Manager = manager;
		}

		public SocketManager Manager { get; private set; }

		public bool IsOpen { get; internal set; }

		public void On(string eventName, SocketIOCallback callback)
		{
			if (!_listeners.TryGetValue(eventName, out List<SocketIOCallback> list)) _listeners[eventName] = list = new List<SocketIOCallback>();
			list.Add(callback);
		}

		public void On(SocketIOEventTypes type, SocketIOCallback callback)
		{
			On(NameOf(type), callback);
		}

		public void Off(string eventName)
		{
			_listeners.Remove(eventName);
		}

		public void Off(SocketIOEventTypes type, SocketIOCallback callback)
		{
			if (_listeners.TryGetValue(NameOf(type), out List<SocketIOCallback> list)) list.Remove(callback);
		}

		public Socket Emit(string eventName, params object[] args)
		{
			Manager.Emit(eventName, null, args);
			return this;
		}

		public Socket Emit(string eventName, SocketIOAckCallback callback, params object[] args)
		{
			Manager.Emit(eventName, callback, args);
			return this;
		}

		internal void Dispatch(string eventName, Packet packet, object[] args)
		{
			if (!_listeners.TryGetValue(eventName, out List<SocketIOCallback> list)) return;
			foreach (SocketIOCallback callback in list.ToArray()) callback(this, packet, args);
		}

		private static string NameOf(SocketIOEventTypes type)
		{
			return type.ToString().ToLowerInvariant();
		}
	}

	/// <summary>One connection to a Socket.IO server (uri as BestHTTP takes it: http://host:port/socket.io/).
	/// Events: connect, disconnect, error (with an Error), reconnecting, reconnect, reconnect_failed and the server's own.</summary>
	public class SocketManager
	{
		private readonly SocketIOClient.SocketIO _io;
		private bool _closed;

		/// <summary>
		/// The options argument is ignored and SocketIOClient runs with its own defaults, whereas
		/// BestHTTP reads reconnection, timeout and auto-connect settings from SocketOptions and,
		/// with auto-connect on by default, opens the connection from its constructor; here nothing
		/// connects until Open is called.
		/// </summary>
		public SocketManager(Uri uri, SocketOptions options = null)
		{
			Socket = new Socket(this);
			_io = new SocketIOClient.SocketIO(new Uri(uri.GetLeftPart(UriPartial.Authority)), new SocketIOClient.SocketIOOptions { Path = uri.AbsolutePath.TrimEnd('/') });
			_io.OnConnected += (s, e) => Post("connect", null, () =>
			{
				bool reconnected = ReconnectAttempts > 0;
				ReconnectAttempts = 0;
				Socket.IsOpen = true;
				return reconnected;
			});
			_io.OnDisconnected += (s, reason) => Post("disconnect", new object[] { reason }, () => Socket.IsOpen = false);
			_io.OnError += (s, message) => Post("error", new object[] { new Error(SocketIOErrors.User, message) });
			_io.OnReconnectError += (s, e) => Post("error", new object[] { new Error(SocketIOErrors.Internal, e.Message) });
			_io.OnReconnectAttempt += (s, attempt) => Post("reconnecting", new object[] { attempt }, () =>
			{
				ReconnectAttempts = attempt;
				return false;
			});
			_io.OnAny((name, context) =>
			{
				object[] args = Decode(context.RawText);
				Post(name, args.Skip(1).ToArray(), null, context.RawText);
				return Task.CompletedTask;
			});
		}

		public Socket Socket { get; private set; }

		/// <summary>Reconnect attempts since the connection was last open.</summary>
		public int ReconnectAttempts { get; private set; }

		public void Open()
		{
			_io.ConnectAsync().ContinueWith(t =>
			{
				if (t.IsFaulted) Post("reconnect_failed", new object[0]);
			});
		}

		public void Close()
		{
			_closed = true;
			Socket.IsOpen = false;
			_io.DisconnectAsync().ContinueWith(t => _io.Dispose());
		}

		internal void Emit(string eventName, SocketIOAckCallback callback, object[] args)
		{
			Task sent = callback == null
				? _io.EmitAsync(eventName, args)
				: _io.EmitAsync(eventName, args, ack =>
				{
					object[] values = Decode(ack.RawText);
					PlayerLoop.Post(() =>
					{
						if (!_closed) callback(Socket, new Packet(eventName, ack.RawText), values);
					});
					return Task.CompletedTask;
				});
			sent.ContinueWith(t => UnityEngine.Debug.LogWarning("Socket.IO emit " + eventName + " failed: " + t.Exception.GetBaseException().Message), TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>Runs on the main thread: the state change, then the event (and "reconnect" when the change says so).</summary>
		private void Post(string eventName, object[] args, Func<bool> change = null, string payload = null)
		{
			PlayerLoop.Post(() =>
			{
				if (_closed) return;
				bool reconnected = change != null && change();
				Packet packet = new Packet(eventName, payload);
				Socket.Dispatch(eventName, packet, args);
				if (reconnected) Socket.Dispatch("reconnect", packet, args);
			});
		}

		/// <summary>JSON as BestHTTP hands it on: objects as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;.</summary>
		private static object[] Decode(string json)
		{
			if (string.IsNullOrEmpty(json)) return new object[0];
			return JArray.Parse(json).Select(Plain).ToArray();

			object Plain(JToken token)
			{
				switch (token)
				{
					case JObject o: return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
					case JArray a: return a.Select(Plain).ToList();
					default: return ((JValue)token).Value;
				}
			}
		}
	}
}
