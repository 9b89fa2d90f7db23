/*
 * Provides the Log, LogWarning and LogError entry points; the Conditional attributes make the
 * compiler drop every call to them unless USE_LOGS is defined.
 */
using System;
using System.Diagnostics;

namespace BELNEZA.Simulation
{
    public class AIDebug
    {
        [Conditional("USE_LOGS")]
        public static void Log(Object logObject)
        {
        }

        [Conditional("USE_LOGS")]
        public static void LogWarning(Object logObject)
        {
        }

        [Conditional("USE_LOGS")]
        public static void LogError(Object logObject)
        {
        }

    }
}
