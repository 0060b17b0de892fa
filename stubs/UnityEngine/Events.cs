// Stand-in for the Unity engine: UnityEvent with persistent listeners, UnityAction<T0>.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [Serializable]
        class PersistentCall
        {
            [SerializeField]
            internal Object target;
            [SerializeField]
            internal string methodName;
        }

        [SerializeField]
        List<PersistentCall> persistentCalls = new List<PersistentCall>();

        // Stand-in only: the engine stores this wiring in the scene; the start program adds it here.
        public void AddPersistentListener(Object target, string methodName)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });
        }

        public int GetPersistentEventCount()
        {
            return persistentCalls.Count;
        }

        public Object GetPersistentTarget(int index)
        {
            return persistentCalls[index].target;
        }

        public void Invoke()
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (call.target == null)
                {
                    continue;
                }
                // Only public instance methods with no parameters are found here. Unity's
                // persistent calls can also pass one fixed argument (an int, float, string, bool
                // or Object) to the method they name.
                MethodInfo method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null);
                if (method == null)
                {
                    Debug.LogErrorFormat("Invalid method {0} on {1}", call.methodName, call.target.GetType().Name);
                    continue;
                }
                try
                {
                    method.Invoke(call.target, null);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
