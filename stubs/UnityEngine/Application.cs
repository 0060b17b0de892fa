// Stand-in for the Unity engine: Application, Time, Debug (to standard output), Resources and the script attributes.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Application
    {
        public static void Quit()
        {
            // This stub only sets a flag that ends the command loop, whereas Unity closes the
            // player.
            EngineLoop.quitRequested = true;
        }
    }

    public static class Time
    {
        internal static double preciseTime
        {
            // Time runs on a fixed clock of 0.02 seconds per frame, so time is frameCount times
            // 0.02 and deltaTime is always 0.02, whereas in Unity both follow the real time
            // between frames.
            get { return frameCount * 0.02; }
        }

        public static int frameCount { get; internal set; }

        public static float time
        {
            get { return (float)preciseTime; }
        }

        public static float deltaTime
        {
            get { return 0.02f; }
        }

        public static float fixedDeltaTime
        {
            get { return 0.02f; }
        }
    }

    public static class Debug
    {
        static void Write(string prefix, string message)
        {
            Console.WriteLine(prefix + message);
        }

        public static void Log(object message)
        {
            Write(string.Empty, Convert.ToString(message, CultureInfo.InvariantCulture));
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(string.Empty, string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", Convert.ToString(message, CultureInfo.InvariantCulture));
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("Warning: ", string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public static void LogError(object message)
        {
            Write("Error: ", Convert.ToString(message, CultureInfo.InvariantCulture));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write("Error: ", string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public static void LogException(Exception exception)
        {
            // Only the first line of the stack trace is printed, whereas Unity logs the whole
            // trace.
            string[] trace = (exception.StackTrace ?? string.Empty).Trim().Split('\n');
            Write("Exception: ", exception.GetType().Name + ": " + exception.Message + " " + trace[0].Trim());
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            return EngineLoop.FindAll<T>(true);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
