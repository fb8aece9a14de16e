// Stand-in for Unity's coroutines: Coroutine, the yield instructions and the scheduler the engine loop drives.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Every running coroutine sits in one shared list. Start runs a coroutine to its first yield
    /// at once. The engine loop calls Resume for the frame's coroutine phase and for its
    /// end-of-frame phase, and Resume advances each coroutine whose wait is over. Stopping a
    /// coroutine marks it done and drops it from the list.
    /// </summary>
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _routine;
        internal bool _done;
        internal object _wait;
        internal double _waitUntil;
        internal int _yieldFrame;
        internal Coroutine _child;
        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_all = new List<Coroutine>();

        internal static void Clear() { foreach (Coroutine c in s_all) { c._done = true; } s_all.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) { throw new System.NullReferenceException("routine is null"); }
            if (owner._destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { _owner = owner, _routine = routine };
            s_all.Add(co);
            Advance(co); // runs to its first yield right away, like Unity
            return co;
        }

        internal static void Stop(MonoBehaviour owner, object routine)
        {
            foreach (Coroutine c in s_all.ToArray())
            {
                if (c._owner == owner && (ReferenceEquals(c, routine) || ReferenceEquals(c._routine, routine))) { Finish(c); }
            }
        }

        internal static void StopByName(MonoBehaviour owner, string methodName)
        {
            // Compiler-made iterator classes are named "<Method>d__N".
            foreach (Coroutine c in s_all.ToArray())
            {
                // Unlike Unity, where stopping by name ends only coroutines that were started by
                // name, this stub ends any coroutine of this owner that was made from that
                // iterator method.
                if (c._owner == owner && c._routine.GetType().Name.StartsWith("<" + methodName + ">")) { Finish(c); }
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_all.ToArray()) { if (ReferenceEquals(c._owner, owner)) { Finish(c); } }
        }

        private static void Finish(Coroutine c)
        {
            c._done = true;
            s_all.Remove(c);
        }

        private static void Advance(Coroutine c)
        {
            bool more;
            try
            {
                more = c._routine.MoveNext();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || c._done) { Finish(c); return; }
            object w = c._routine.Current;
            c._wait = w;
            c._yieldFrame = Time.frameCount;
            c._child = null;
            if (w is WaitForSeconds ws) { c._waitUntil = Time.s_time + ws._seconds; }
            else if (w is Coroutine child) { c._child = child; }
            else if (w is IEnumerator nested) { c._child = Start(c._owner, nested); }
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c._wait;
            if (w is WaitForEndOfFrame) { return endOfFrame; }
            if (endOfFrame) { return false; }
            if (w is WaitForSeconds) { return Time.s_time >= c._waitUntil - 1e-6; }
            if (c._child != null) { return c._child._done; }
            if (w is AsyncOperation op) { return op.isDone; }
            if (w is Coroutine) { return true; } // a null child from a failed start
            return c._yieldFrame < Time.frameCount;
        }

        // Resumes the coroutines whose wait is over (the frame's coroutine phase, or its end-of-frame phase).
        internal static void Resume(bool endOfFrame)
        {
            foreach (Coroutine c in s_all.ToArray())
            {
                if (c._done) { continue; }
                if (c._owner._destroyed || !c._owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, endOfFrame)) { Advance(c); }
            }
        }
    }
}
