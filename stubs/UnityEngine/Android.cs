// Stand-in for the Unity engine: AndroidJavaClass (hands static calls to the Android side's stand-in) and UnityPlayer (messages back to a named GameObject).
using System;
using System.Globalization;

namespace UnityEngine
{
    public class AndroidJavaClass
    {
        // Set by the start program: the Android side, called with the method name and arguments.
        public static Func<string, object[], object> Handler;

        readonly string className;

        public AndroidJavaClass(string className)
        {
            this.className = className;
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Call(methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            object result = Call(methodName, args);
            if (result == null)
            {
                return default(T);
            }
            return result is T ? (T)result : (T)Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture);
        }

        object Call(string methodName, object[] args)
        {
            if (Handler == null)
            {
                throw new InvalidOperationException("No Android side for " + className + "." + methodName);
            }
            return Handler(methodName, args ?? new object[0]);
        }
    }

    public static class UnityPlayer
    {
        public static void UnitySendMessage(string gameObjectName, string methodName, string message)
        {
            EngineLoop.Post(() => EngineLoop.SendMessageTo(gameObjectName, methodName, message));
        }
    }
}
