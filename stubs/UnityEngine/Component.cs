// Stand-in for the Unity engine: Component, Behaviour, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;
        internal bool started;
        internal bool enabledState;

        public GameObject gameObject
        {
            get { return owner; }
        }

        public Transform transform
        {
            get { return owner.transform; }
        }

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        /// <summary>
        /// The tag can only be read here, whereas Unity's Component.tag can also be set.
        /// </summary>
        public string tag
        {
            get { return owner.tag; }
        }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return owner.GetComponents<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return owner.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInParent<T>()
        {
            return owner.GetComponentsInParent<T>(false);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value)
                {
                    return;
                }
                enabledFlag = value;
                EngineLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledState; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogErrorFormat("Coroutine couldn't be started because the the game object '{0}' is inactive!", name);
                return null;
            }
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines)
            {
                c.done = true;
            }
            coroutines.Clear();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        int lastFrame;
        double resumeTime;
        Coroutine waitFor;

        internal Coroutine(IEnumerator routine)
        {
            stack.Push(routine);
        }

        internal bool Ready
        {
            get
            {
                return !done && lastFrame < Time.frameCount && (waitFor == null || waitFor.done)
                    && Time.preciseTime + 1e-6 >= resumeTime;
            }
        }

        // Runs the routine to its next yield; a nested IEnumerator runs in place, as the engine runs it.
        internal void Advance()
        {
            lastFrame = Time.frameCount;
            waitFor = null;
            resumeTime = 0;
            while (stack.Count > 0)
            {
                IEnumerator e = stack.Peek();
                bool moved;
                try
                {
                    moved = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                object current = e.Current;
                if (current is IEnumerator)
                {
                    stack.Push((IEnumerator)current);
                    continue;
                }
                if (current is WaitForSeconds)
                {
                    resumeTime = Time.preciseTime + ((WaitForSeconds)current).seconds;
                }
                else if (current is Coroutine)
                {
                    waitFor = (Coroutine)current;
                }
                // Any other yielded value, null included, resumes on the next frame's coroutine
                // pass, whereas in Unity WaitForEndOfFrame and WaitForFixedUpdate resume at other
                // points of the frame.
                return;
            }
            done = true;
        }
    }
}
