// Stand-in for the MqUtilsNET event log: writes each entry to the service's output.
using System;

namespace MqUtilsNET
{
    public static class MqEventLog
    {
        public enum EventLogLevel
        {
            ProcessStepComplete
        }

        public static void LogWarning(string message, EventLogLevel level = EventLogLevel.ProcessStepComplete)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(string message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogError(Exception ex)
        {
            Console.WriteLine("Error: " + ex);
        }
    }
}
