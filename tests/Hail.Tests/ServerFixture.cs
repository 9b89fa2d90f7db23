using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BELNEZA.Client;
using UnityEngine.Headless;

namespace Hail.Tests
{
	/// <summary>
	/// Runs the stand-in game server (node stubs/server/server.js) on a free port for a test class,
	/// and stops it after. Its packages come from `npm ci --prefix stubs/server`.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		private readonly Process _node;

		public ServerFixture()
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Hail.sln"))) root = Path.GetDirectoryName(root);
			string server = Path.Combine(root, "stubs", "server");
			if (!Directory.Exists(Path.Combine(server, "node_modules")))
			{
				throw new InvalidOperationException("The server's packages are missing: run npm ci --prefix stubs/server");
			}
			ProcessStartInfo start = new ProcessStartInfo("node", "server.js")
			{
				WorkingDirectory = server,
				RedirectStandardOutput = true,
				UseShellExecute = false,
			};
			start.Environment["PORT"] = "0";
			Configure(start);
			_node = new Process { StartInfo = start };
			ManualResetEventSlim listening = new ManualResetEventSlim();
			_node.OutputDataReceived += (sender, e) =>
			{
				if (e.Data == null || !e.Data.StartsWith("listening on ")) return;
				Url = e.Data.Substring("listening on ".Length);
				listening.Set();
			};
			_node.Start();
			_node.BeginOutputReadLine();
			if (!listening.Wait(TimeSpan.FromSeconds(30)))
			{
				_node.Kill();
				throw new InvalidOperationException("The server did not start");
			}
		}

		public string Url { get; private set; }

		/// <summary>Sets what else the server starts with (its environment).</summary>
		protected virtual void Configure(ProcessStartInfo start)
		{
		}

		/// <summary>Runs frames at real pace until the condition holds or the time is up.</summary>
		public static bool Pump(Func<bool> condition, double seconds = 15)
		{
			Stopwatch clock = Stopwatch.StartNew();
			while (!condition())
			{
				if (clock.Elapsed.TotalSeconds > seconds) return false;
				PlayerLoop.Frame();
				Thread.Sleep(5);
			}
			return true;
		}

		/// <summary>Sends a request through the game's code and waits for its reply.</summary>
		public static (ResponseError err, T res) Call<T>(Action<Action<ResponseError, T>> send)
		{
			bool done = false;
			ResponseError error = null;
			T result = default(T);
			send((e, r) => { error = e; result = r; done = true; });
			Xunit.Assert.True(Pump(() => done), "no reply");
			return (error, result);
		}

		/// <summary>The server stays up until the test run ends: the games of a class that ran before
		/// may still retry a request to it.</summary>
		public void Dispose()
		{
			AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
			{
				if (!_node.HasExited) _node.Kill();
			};
		}
	}
}
