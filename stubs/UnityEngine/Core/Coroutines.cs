// Stand-in for Unity's yield instructions: Coroutine handle, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    // Handle returned by StartCoroutine; EngineLoop runs it (a stack of nested IEnumerators).
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;        // the yielded value the coroutine waits for
        internal float resumeAt;          // WaitForSeconds
        internal int yieldFrame;          // frame of the last yield (resumes on a later frame)
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Polled once per frame by the coroutine runner while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // Base of asynchronous operations; a coroutine yielding one resumes once isDone is true.
    public class AsyncOperation : YieldInstruction
    {
        bool finished;
        public virtual bool isDone { get => finished; protected internal set => finished = value; }
    }
}
