/*
 * Exercises engine helpers on a headless engine: channel-filtered logging, the SafeInt wrapper's
 * arithmetic and JSON form, the event broadcaster, the service registry and work queued onto the
 * main thread. xUnit builds a new instance for every test, so the constructor's Fresh.Engine()
 * call runs before each one. The "Engine" collection makes these tests run one at a time with the
 * other classes in that collection.
 */
using System.Collections.Generic;
using BELNEZA.Events;
using BELNEZA.Keystone;
using BELNEZA.Keystone.Services;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Hail.Tests
{
	[Collection("Engine")]
	public class KeystoneTests
	{
		/// <summary>
		/// Wraps a SafeInt as a field so serialization can show that it is written as a bare
		/// number, not as an object.
		/// </summary>
		private class Holder
		{
			public SafeInt energy;
		}

		public KeystoneTests()
		{
			Fresh.Engine();
		}

		private static List<string> CaptureLogs()
		{
			List<string> logs = new List<string>();
			// Records each message as "<LogType>:<text>", the form the assertions match, such as
			// "Warning:still". The handler stays attached after the method returns and keeps
			// adding to the list.
			Application.logMessageReceived += (text, stack, type) => logs.Add(type + ":" + text);
			return logs;
		}

		[Fact]
		public void LogManagerLogsOnChannelsThatAreOn()
		{
			List<string> logs = CaptureLogs();
			LogManager.Log("hello", LogChannel.AI, LogColor.GREEN);
			// With AI switched off, "silent" must be dropped, while a warning on the UI channel
			// still gets through; the earlier green message is expected to arrive wrapped in a
			// color tag.
			LogManager.ToggleChannel(LogChannel.AI, false);
			LogManager.Log("silent", LogChannel.AI);
			LogManager.LogWarning("still", LogChannel.UI);
			Assert.Contains("Log:<color=green>hello</color>", logs);
			Assert.DoesNotContain(logs, l => l.Contains("silent"));
			Assert.Contains("Warning:still", logs);
		}

		[Fact]
		public void TogglingAnUnknownChannelIsReportedAndAddsNothing()
		{
			List<string> logs = CaptureLogs();
			LogManager.ToggleChannel((LogChannel)99, true);
			Assert.Contains("Error:LogManager does not contain channel: 99", logs);
			// Besides the error log, the unknown channel number must not be written into the
			// stored channel list under this player-prefs key.
			Assert.DoesNotContain("99", PlayerPrefs.GetString("LOG_MANAGER_PLAYER_PREFS_KEY"));
		}

		[Fact]
		public void SafeIntKeepsItsValueThroughArithmeticAndJson()
		{
			// Traced: 5, then ++ gives 6, then += 4 gives 10, which the cast, the comparisons and
			// the JSON round trip all check.
			SafeInt s = 5;
			s++;
			s += 4;
			Assert.Equal(10, (int)s);
			Assert.True(s > 9 && s == new SafeInt(10));

			string json = JsonConvert.SerializeObject(new Holder { energy = s });
			Assert.Equal("{\"energy\":10}", json);
			Assert.Equal(10, JsonConvert.DeserializeObject<Holder>(json).energy.GetValue());
		}

		[Fact]
		public void ABroadcastReachesItsListenersUntilTheyUnregister()
		{
			List<object> got = new List<object>();
			int plain = 0;
			System.Action<object> withArg = o => got.Add(o);
			System.Action noArg = () => plain++;
			// Both listeners hear the first broadcast (got = [42], plain = 1); after withArg is
			// removed, only noArg hears the second (plain = 2).
			GameEventsManager.Instance.RegisterListener("TEST_EVENT", withArg);
			GameEventsManager.Instance.RegisterListener("TEST_EVENT", noArg);
			GameEventsManager.Instance.BroadcastMessage("TEST_EVENT", 42);
			GameEventsManager.Instance.UnregisterListener("TEST_EVENT", withArg);
			GameEventsManager.Instance.BroadcastMessage("TEST_EVENT");
			GameEventsManager.Instance.UnregisterListener("TEST_EVENT", noArg);
			Assert.Equal(new object[] { 42 }, got);
			Assert.Equal(2, plain);
		}

		[Fact]
		public void ServiceLocatorGivesNullForWhatIsNotRegistered()
		{
			// Registering null and then unregistering leaves nothing registered, and Get returns
			// null rather than throwing.
			ServiceLocator.Register<ITimeProvider>(null);
			ServiceLocator.Unregister<ITimeProvider>(null);
			Assert.False(ServiceLocator.IsRegistered<ITimeProvider>());
			Assert.Null(ServiceLocator.Get<ITimeProvider>());
		}

		[Fact]
		public void QueuedEventsRunOnTheMainThreadInTheNextFrame()
		{
			MainThreadManager manager = new GameObject("m").AddComponent<MainThreadManager>();
			int mainThread = System.Environment.CurrentManagedThreadId;
			int ranOn = -1;
			// The event is queued from a worker thread, and Wait makes sure it is queued before
			// ranOn is checked. It has not run yet, so ranOn is still -1. Two frames are then
			// pumped, and it must have run on the test's own thread.
			System.Threading.Tasks.Task.Run(() => manager.QueueEvent(() => ranOn = System.Environment.CurrentManagedThreadId)).Wait();
			Assert.Equal(-1, ranOn);
			PlayerLoop.Frame();
			PlayerLoop.Frame();
			Assert.Equal(mainThread, ranOn);
		}
	}
}
