// Stand-in for the Unity engine's MonoBehaviour and coroutines: Awake/Start bookkeeping, StartCoroutine by
// IEnumerator or by name, StopCoroutine by name; yields of null, a number or WaitForSeconds wait for later frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            MethodInfo m = Host.Method(GetType(), methodName, value != null);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object[] args = m.GetParameters().Length == 1 ? new[] { value } : null;
            return Coroutine.Start(this, (IEnumerator)m.Invoke(this, args), methodName);
        }

        // Stops the coroutines this script started by that name.
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Coroutine.running)
                if (c.owner == this && c.name == methodName) c.done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static List<Coroutine> running = new List<Coroutine>();
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string name;
        internal bool done;
        internal double wakeAt;
        internal int steppedFrame;

        // Runs the routine to its first yield at once.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine, name = name };
            running.Add(c);
            c.Step();
            return c;
        }

        void Step()
        {
            steppedFrame = Time.frameCount;
            try
            {
                if (!routine.MoveNext())
                {
                    done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                done = true;
                Debug.LogException(e);
                return;
            }
            wakeAt = routine.Current is WaitForSeconds w ? Time.now + w.seconds - 1e-5 : 0;
        }

        // After Update: resumes every routine whose wait is over, unless it ran this frame already.
        internal static void RunAll()
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done) continue;
                if (!c.owner)
                    c.done = true;
                else if (c.steppedFrame != Time.frameCount && Time.now >= c.wakeAt)
                    c.Step();
            }
            running.RemoveAll(c => c.done);
        }
    }
}
