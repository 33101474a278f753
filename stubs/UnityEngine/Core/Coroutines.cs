// Stand-in for the engine's coroutines and yield instructions: null waits a frame, WaitForSeconds waits
// scaled time, WaitForSecondsRealtime unscaled time, WaitForEndOfFrame the frame's end; nested routines run in turn.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float waitUntil;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public float waitTime { get; set; }
        public override bool keepWaiting
        {
            get
            {
                if (waitUntil == 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < waitUntil) return true;
                waitUntil = 0f;
                return false;
            }
        }
    }

    internal enum CoroutinePhase { Start, Frame, EndOfFrame }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;
        int resumeFrame;
        internal string methodName;

        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
        }

        bool Ready(CoroutinePhase phase)
        {
            switch (waitingOn)
            {
                case null: return phase == CoroutinePhase.Start || Time.frameCount > resumeFrame;
                case WaitForSeconds _: return Time.frameCount > resumeFrame && Time.time >= resumeAt;
                case WaitForEndOfFrame _: return phase == CoroutinePhase.EndOfFrame;
                case Coroutine other: return other.done;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                // Any other yielded value resumes on the next frame; Unity waits on an
                // AsyncOperation until it completes.
                default: return Time.frameCount > resumeFrame;
            }
        }

        internal void Step(CoroutinePhase phase)
        {
            if (done || !Ready(phase)) return;
            waitingOn = null;
            while (!done)
            {
                if (owner.isDestroyed) { Stop(); return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested && !(yielded is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = yielded;
                resumeFrame = Time.frameCount;
                if (yielded is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
                if (yielded is CustomYieldInstruction custom && !custom.keepWaiting) continue;
                return;
            }
        }
    }
}
