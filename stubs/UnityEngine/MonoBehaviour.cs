// Stand-in for Unity's MonoBehaviour: coroutines, Invoke/InvokeRepeating/CancelInvoke and print (scheduled by Engine).
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return Engine.StartCoroutine(this, methodName, null, false); }
        public Coroutine StartCoroutine(string methodName, object value) { return Engine.StartCoroutine(this, methodName, value, true); }

        // Stops the coroutines this behaviour started by that method name.
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Engine.coroutines)
                if (c.owner == this && c.methodName == methodName) c.done = true;
        }

        public void Invoke(string methodName, float time) { Engine.invokes.Add(new Invocation(this, methodName, Time.now + time, 0)); }

        /// <summary>
        /// A rate of 0 or less gives a single call here, while Unity treats exactly 0 as a single
        /// call and throws a UnityException for any other rate at or below 0.00001.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokes.Add(new Invocation(this, methodName, Time.now + time, repeatRate > 0 ? repeatRate : 0));
        }

        public void CancelInvoke()
        {
            foreach (Invocation i in Engine.invokes) if (i.owner == this) i.cancelled = true;
        }

        public void CancelInvoke(string methodName)
        {
            foreach (Invocation i in Engine.invokes) if (i.owner == this && i.methodName == methodName) i.cancelled = true;
        }

        public static void print(object message) { Debug.Log(message); }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly string methodName;
        internal bool done;
        internal object wait;          // what the routine last yielded
        internal double resumeAt;      // for WaitForSeconds, in Time.now
        internal Coroutine waiter;     // a coroutine that yielded this one
        internal int frame;            // the frame it last ran in

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            this.owner = owner;
            this.routine = routine;
            this.methodName = methodName;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Waits while keepWaiting is true (checked once a frame).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly System.Func<bool> predicate;
        public WaitUntil(System.Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    internal sealed class Invocation
    {
        internal readonly MonoBehaviour owner;
        internal readonly string methodName;
        internal double due;
        internal readonly double rate;   // 0: once
        internal bool cancelled;

        internal Invocation(MonoBehaviour owner, string methodName, double due, double rate)
        {
            this.owner = owner;
            this.methodName = methodName;
            this.due = due;
            this.rate = rate;
        }
    }
}
