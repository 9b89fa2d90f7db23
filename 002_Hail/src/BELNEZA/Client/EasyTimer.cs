/*
 * Thin wrappers over System.Timers.Timer: SetInterval repeats the action at each delay and
 * SetTimeout runs it once; both return the running timer, and disposing it stops it.
 */
using System;
using System.Timers;

namespace BELNEZA.Client
{
	public static class EasyTimer
	{
        public static IDisposable SetInterval(Action method, int delayInMilliseconds)
        {
            var timer = new Timer(delayInMilliseconds);
            // Elapsed fires on a thread-pool thread, not on Unity's main thread.
            timer.Elapsed += (object source, ElapsedEventArgs e) => method();
            timer.Enabled = true;
            timer.Start();
            return timer;
        }

        public static IDisposable SetTimeout(Action method, int delayInMilliseconds)
        {
            var timer = new Timer(delayInMilliseconds);
            timer.Elapsed += (object source, ElapsedEventArgs e) => method();
            timer.AutoReset = false;
            timer.Enabled = true;
            timer.Start();
            return timer;
        }
	}
}
