// Stand-in for Unity's Debug and SerializeField: log lines go to Engine.Output.
using System;
using System.Reflection;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Engine.Output(message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { Engine.Output("Error: " + (message == null ? "Null" : message.ToString())); }

        // "Exception: Type: message" and the first stack line, as the engine prints every exception thrown by game code.
        public static void LogException(Exception exception)
        {
            while (exception is TargetInvocationException && exception.InnerException != null) exception = exception.InnerException;
            Engine.Output("Exception: " + exception.GetType().Name + ": " + exception.Message);
            string stack = exception.StackTrace;
            if (!string.IsNullOrEmpty(stack)) Engine.Output("  " + stack.Split('\n')[0].Trim());
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
