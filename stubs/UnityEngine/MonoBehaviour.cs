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

        public bool useGUILayout { get; set; }

        internal void CallMessage(string methodName, object value = null)
        {
            MethodInfo m = EngineLoop.FindMessage(GetType(), methodName);
            if (m == null) return;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            object result = EngineLoop.Call(this, m, args);
            if (result is IEnumerator routine) StartCoroutine(routine);
        }

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => EngineLoop.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
        public bool IsInvoking() => EngineLoop.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => EngineLoop.IsInvoking(this, methodName);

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
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMessage(GetType(), methodName);
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return StartCoroutine((IEnumerator)m.Invoke(this, args));
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
        public void StopCoroutine(IEnumerator routine) => EngineLoop.StopRoutines(this, c => c.Holds(routine));
        public void StopCoroutine(string methodName) => EngineLoop.StopRoutines(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => EngineLoop.StopRoutines(this, c => true);

        public static void print(object message) => Debug.Log(message);
    }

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
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // A running coroutine: a stack of enumerators (nested ones on top), stepped by the frame loop.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly string methodName;
        internal bool stopped, done, atEndOfFrame;
        internal int stepFrame = -1;
        internal float resumeTime = float.NegativeInfinity;
        internal Coroutine waitingFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
            methodName = routine.GetType().Name is string n && n.StartsWith("<") ? n.Substring(1, Math.Max(0, n.IndexOf('>') - 1)) : null;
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
