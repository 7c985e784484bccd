// Stand-in for the engine's Debug log: messages go to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + message);
        }

        /// <summary>
        /// Unity uses the context object to highlight it in the Editor, but this stub ignores it.
        /// </summary>
        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        internal static void WriteException(Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }
}
