// Stand-in for Unity's Debug log: prints to the console and keeps the errors for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Host hook: every LogError message since the last Engine.Reset.</summary>
        public static readonly List<string> errors = new List<string>();

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            lock (errors)
            {
                errors.Add(message == null ? "Null" : message.ToString());
            }
            Console.WriteLine("Error: " + message);
        }
    }
}
