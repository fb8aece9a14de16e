// Stand-in for Unity's UnityEngine.Events: UnityAction, UnityEvent and UnityEvent<T0>.
// Persistent listeners (what a scene wires in the editor) live in the serialized list
// _persistentCalls, so Instantiate copies them and points their targets at the clone.
// Host-facing: AddPersistentListener(call), AddPersistentListener(target, methodName) and
// AddPersistentListener<TArg>(target, methodName, argument) for a fixed argument.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    [System.Serializable]
    public class PersistentCall
    {
        public UnityEngine.Object target;
        public string methodName;
        public PersistentListenerMode mode;
        public UnityEngine.Object objectArgument;
        public int intArgument;
        public float floatArgument;
        public string stringArgument;
        public bool boolArgument;

        // Finds target's method by name (public or not, declared anywhere up the hierarchy) that takes these arguments, and calls it.
        internal void Invoke(object[] eventArgs)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) { return; }
            object[] args;
            switch (mode)
            {
                case PersistentListenerMode.EventDefined: args = eventArgs; break;
                case PersistentListenerMode.Void: args = new object[0]; break;
                case PersistentListenerMode.Object: args = new object[] { objectArgument == null ? null : objectArgument }; break;
                case PersistentListenerMode.Int: args = new object[] { intArgument }; break;
                case PersistentListenerMode.Float: args = new object[] { floatArgument }; break;
                case PersistentListenerMode.String: args = new object[] { stringArgument }; break;
                default: args = new object[] { boolArgument }; break;
            }
            MethodInfo method = Find(target.GetType(), methodName, args);
            if (method == null)
            {
                Debug.LogError("UnityEvent: no method " + methodName + " on " + target.GetType().Name + " for these arguments");
                return;
            }
            // Unwrapped so a listener's exception reaches the caller as itself.
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        private static MethodInfo Find(System.Type type, string name, object[] args)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; type != null; type = type.BaseType)
            {
                foreach (MethodInfo m in type.GetMethods(flags))
                {
                    if (m.Name != name) { continue; }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != args.Length) { continue; }
                    bool fits = true;
                    for (int i = 0; i < ps.Length && fits; i++)
                    {
                        System.Type p = ps[i].ParameterType;
                        fits = args[i] == null ? !p.IsValueType : p.IsInstanceOfType(args[i]);
                    }
                    if (fits) { return m; }
                }
            }
            return null;
        }
    }

    [System.Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private List<PersistentCall> _persistentCalls = new List<PersistentCall>();
        // Runtime listeners are not serialized: Unity drops them on Instantiate.
        [System.NonSerialized] private List<System.Delegate> _calls;

        private List<PersistentCall> Persistent { get { return _persistentCalls ?? (_persistentCalls = new List<PersistentCall>()); } }
        private List<System.Delegate> Calls { get { return _calls ?? (_calls = new List<System.Delegate>()); } }

        protected void AddCall(System.Delegate call) { Calls.Add(call); }
        /// <summary>
        /// Only the first equal delegate is removed here. Unity's RemoveListener removes every
        /// runtime listener with the same target and method.
        /// </summary>
        protected void RemoveCall(System.Delegate call) { Calls.Remove(call); }
        public void RemoveAllListeners() { Calls.Clear(); }

        public int GetPersistentEventCount() { return Persistent.Count; }
        public UnityEngine.Object GetPersistentTarget(int index) { return Persistent[index].target; }
        public string GetPersistentMethodName(int index) { return Persistent[index].methodName; }

        protected void AddPersistent(UnityEngine.Object target, string methodName, PersistentListenerMode mode)
        {
            if (target == null) { throw new System.ArgumentException("A persistent listener needs a UnityEngine.Object target"); }
            Persistent.Add(new PersistentCall { target = target, methodName = methodName, mode = mode });
        }

        protected void AddPersistent(System.Delegate call, PersistentListenerMode mode)
        {
            var target = call.Target as UnityEngine.Object;
            if (target == null) { throw new System.ArgumentException("A persistent listener must be a method of a UnityEngine.Object, not " + call.Method.Name); }
            AddPersistent(target, call.Method.Name, mode);
        }

        public void AddPersistentListener(UnityEngine.Object target, string methodName)
        {
            AddPersistent(target, methodName, PersistentListenerMode.Void);
        }

        // A fixed argument of type int, float, string, bool or a UnityEngine.Object, as the inspector allows.
        public void AddPersistentListener<TArg>(UnityEngine.Object target, string methodName, TArg argument)
        {
            AddPersistent(target, methodName, PersistentListenerMode.Void);
            PersistentCall call = Persistent[Persistent.Count - 1];
            object a = argument;
            if (a is int i) { call.mode = PersistentListenerMode.Int; call.intArgument = i; }
            else if (a is float f) { call.mode = PersistentListenerMode.Float; call.floatArgument = f; }
            else if (a is bool b) { call.mode = PersistentListenerMode.Bool; call.boolArgument = b; }
            else if (typeof(TArg) == typeof(string)) { call.mode = PersistentListenerMode.String; call.stringArgument = (string)a; }
            else if (typeof(UnityEngine.Object).IsAssignableFrom(typeof(TArg))) { call.mode = PersistentListenerMode.Object; call.objectArgument = (UnityEngine.Object)a; }
            else { Persistent.RemoveAt(Persistent.Count - 1); throw new System.ArgumentException("Unsupported static argument type " + typeof(TArg).Name); }
        }

        // Persistent calls first, then runtime ones, as Unity does; a snapshot lets listeners change the list.
        protected void InvokeAll(object[] args, System.Action<System.Delegate> runtime)
        {
            foreach (PersistentCall call in Persistent.ToArray()) { call.Invoke(args); }
            foreach (System.Delegate d in Calls.ToArray()) { runtime(d); }
        }
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void AddPersistentListener(UnityAction call) { AddPersistent(call, PersistentListenerMode.Void); }
        public void Invoke() { InvokeAll(new object[0], d => ((UnityAction)d)()); }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistent(call, PersistentListenerMode.EventDefined); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
    }
}
