using System;
using System.Diagnostics;
using System.Text;
using Xunit;

namespace Hail.Tests
{
	/// <summary>
	/// Another player's own client: the host program in a process of its own, on its own device,
	/// given typed lines as a player types them. The started client's frames run while it is waited on.
	/// </summary>
	internal sealed class SecondClient : IDisposable
	{
		private readonly Process _host;
		private readonly StringBuilder _output = new StringBuilder();

		public SecondClient(string serverUrl, string device)
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(HailHost.Program).Assembly.Location + "\" " + serverUrl)
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			start.Environment["HAIL_PERSISTENT_PATH"] = device;
			_host = new Process { StartInfo = start };
			_host.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
			_host.ErrorDataReceived += (sender, e) => { };
			_host.Start();
			_host.BeginOutputReadLine();
			_host.BeginErrorReadLine();
		}

		/// <summary>Types a line (a wait holds back the lines after it).</summary>
		public void Type(string line)
		{
			_host.StandardInput.WriteLine(line);
			_host.StandardInput.Flush();
		}

		/// <summary>What it printed after the given length of its output.</summary>
		private string Since(int from)
		{
			lock (_output) return _output.ToString(from, _output.Length - from);
		}

		private int Length
		{
			get { lock (_output) return _output.Length; }
		}

		/// <summary>Its screen (its show) once it holds the text; the last one seen, else.</summary>
		public string Shows(string text, double seconds = 30)
		{
			string shown = string.Empty;
			int from = -1;
			Stopwatch asked = null;
			ServerFixture.Pump(() => {
				if (from >= 0)
				{
					// The show's end: a click on nothing, typed after it.
					string output = Since(from);
					int end = output.IndexOf("no active object #shown", StringComparison.Ordinal);
					if (end < 0) return false;
					shown = output.Substring(0, end);
					if (shown.Contains(text)) return true;
					from = -1;
				}
				if (asked != null && asked.Elapsed.TotalSeconds < 1) return false;
				from = Length;
				Type("show");
				Type("click #shown");
				asked = Stopwatch.StartNew();
				return false;
			}, seconds);
			return shown;
		}

		/// <summary>Taps the object once it takes a tap, as the host's click does.</summary>
		public void Click(string name, double seconds = 30)
		{
			int from = Length;
			Stopwatch since = null;
			bool clicked = ServerFixture.Pump(() => {
				if (since != null && since.Elapsed.TotalSeconds < 0.5) return false;
				string output = Since(from);
				if (output.Contains("clicked ")) return true;
				from += output.Length;
				Type("click " + name);
				since = Stopwatch.StartNew();
				return false;
			}, seconds);
			Assert.True(clicked, name + " not clicked on the second client\n" + Shows(string.Empty, 5));
		}

		public void Dispose()
		{
			if (!_host.HasExited) _host.Kill();
		}
	}
}
