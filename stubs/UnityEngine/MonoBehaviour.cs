// Stands in for the engine (UnityEngine): MonoBehaviour, its messages, Invoke and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartRoutine(this, routine);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopRoutines(this, c => c.Holds(routine));
        public void StopAllCoroutines() => EngineLoop.StopRoutines(this, c => true);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // A running coroutine: a stack of enumerators (nested ones on top), stepped by the frame loop.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool stopped, done, atEndOfFrame;
        internal int stepFrame = -1;
        internal float resumeTime = float.NegativeInfinity;
        internal Coroutine waitingFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Holds(IEnumerator routine) => stack.Contains(routine);

        internal bool Ready(bool endOfFrame)
        {
            if (stopped || done) return false;
            if (atEndOfFrame != endOfFrame) return false;
            if (waitingFor != null && !waitingFor.done && !waitingFor.stopped) return false;
            return Time.time >= resumeTime;
        }

        // Runs the routine until its next yield.
        internal void Step()
        {
            stepFrame = Time.frameCount;
            waitingFor = null;
            atEndOfFrame = false;
            resumeTime = float.NegativeInfinity;
            while (stack.Count > 0)
            {
                if (stopped || !owner || !owner.gameObject.activeInHierarchy) { stopped = true; return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); stopped = true; return; }
                if (!more) { stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: resumeTime = Time.time + w.seconds; return;
                    case WaitForEndOfFrame _: atEndOfFrame = true; return;
                    case Coroutine c: waitingFor = c; return;
                    case IEnumerator nested: stack.Push(nested); continue;
                    default: return;
                }
            }
            done = true;
        }
    }
}
