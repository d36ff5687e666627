/*
 * Stand-in for the Unity API: Coroutine and the yield instructions (WaitForSeconds,
 * WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation). A coroutine keeps a stack of
 * iterators (a yielded IEnumerator runs nested) and what it waits for; the frame loop of
 * UnityEngine.StandIn.Runtime resumes it when that wait is over.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal bool done, endOfFrame;
        internal float waitUntil;
        internal int stepFrame;
        internal object waitObject;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Holds(IEnumerator routine) { return stack.Contains(routine); }

        /// <summary>Whether the coroutine may go on in this phase of the frame.</summary>
        internal bool Ready(bool atEndOfFrame)
        {
            if (endOfFrame != atEndOfFrame) return false;
            if (!endOfFrame && Time.frameCount <= stepFrame) return false;
            if (waitObject is Coroutine other) return other.done;
            if (waitObject is AsyncOperation op) return op.isDone;
            return Time.time >= waitUntil;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>Yieldable as a nested iterator: it is waited on while keepWaiting holds.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
