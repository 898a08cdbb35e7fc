// Stand-in for the Unity engine (UnityEngine): coroutines and what they can wait for.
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

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        float until;
        internal int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Step()
        {
            frame = Time.frameCount;
            while (!done)
            {
                if (wait is WaitForSeconds ? Time.time < until : wait is Coroutine c ? !c.done : wait is WWW w && !w.isDone) return;
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (System.Exception x) { UnityPlayer.Report(x); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    wait = null;
                    continue;
                }
                wait = e.Current;
                if (wait is IEnumerator inner) { stack.Push(inner); wait = null; continue; }
                if (wait is WaitForSeconds s) until = Time.time + s.seconds;
                return;
            }
        }
    }
}
