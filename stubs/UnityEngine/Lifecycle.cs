// Stand-in for Unity's message dispatch: Awake/OnEnable/Start/OnDisable/OnDestroy and SendMessage by reflection.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(System.Type, string), MethodInfo> s_noArg = new Dictionary<(System.Type, string), MethodInfo>();

        // Finds a parameterless method, private ones of base classes included (as Unity does).
        internal static MethodInfo Find(System.Type type, string name)
        {
            if (s_noArg.TryGetValue((type, name), out MethodInfo found)) { return found; }
            for (System.Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(Flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition);
                if (found != null) { break; }
            }
            s_noArg[(type, name)] = found;
            return found;
        }

        // A method taking no argument or one the value fits.
        internal static MethodInfo FindMethod(System.Type type, string name, object value)
        {
            for (System.Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) { continue; }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) { return m; }
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) { return m; }
                }
            }
            return null;
        }

        // Calls the method; exceptions are logged and swallowed, like Unity. Returns what it returned.
        internal static object Call(object target, MethodInfo m, object arg = null)
        {
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        internal static bool Invoke(Behaviour b, string name)
        {
            MethodInfo m = Find(b.GetType(), name);
            if (m == null) { return false; }
            object r = Call(b, m);
            // Any parameterless message that returns an IEnumerator is started as a coroutine
            // here, Awake, OnEnable and OnDisable included, whereas Unity does not run those three
            // as coroutines.
            if (r is IEnumerator e && b is MonoBehaviour mb && !mb._destroyed) { mb.StartCoroutine(e); }
            return true;
        }

        internal static bool Send(GameObject go, string name, object value)
        {
            if (go._destroyed || !go.activeInHierarchy) { return false; }
            bool any = false;
            foreach (Component c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour) || c._destroyed) { continue; }
                MethodInfo m = FindMethod(c.GetType(), name, value);
                if (m == null) { continue; }
                any = true;
                object r = Call(c, m, value);
                if (r is IEnumerator e && !c._destroyed) { ((MonoBehaviour)c).StartCoroutine(e); }
            }
            return any;
        }
    }

    internal static class Lifecycle
    {
        // While a scene builder or a clone runs, Awake/OnEnable wait until it is done.
        internal static int s_suspend;
        internal static bool Suspended { get { return s_suspend > 0; } }

        internal static void Wake(Component c)
        {
            if (!(c is Behaviour b) || b._destroyed || b._isAsset) { return; }
            if (!b._awoken)
            {
                b._awoken = true;
                Messages.Invoke(b, "Awake");
            }
            if (b.enabled && !b._enableCalled && !b._destroyed && b.gameObject.activeInHierarchy) { CallEnable(b); }
        }

        // Runs Awake/OnEnable for every component of the hierarchy that is active now.
        internal static void Activate(GameObject root)
        {
            if (Suspended || root._isAsset) { return; }
            foreach (GameObject go in root.SelfAndDescendants().ToArray())
            {
                if (!go.activeInHierarchy) { continue; }
                foreach (Component c in go._components.ToArray()) { if (go.activeInHierarchy) { Wake(c); } }
            }
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (GameObject go in root.SelfAndDescendants().ToArray())
            {
                foreach (Component c in go._components.ToArray())
                {
                    if (c is Behaviour b && b._enableCalled) { CallDisable(b); }
                }
                // Unity stops the coroutines of an object that goes inactive.
                foreach (Component c in go._components) { if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); } }
            }
        }

        internal static void CallEnable(Behaviour b)
        {
            if (b._enableCalled) { return; }
            b._enableCalled = true;
            Messages.Invoke(b, "OnEnable");
        }

        internal static void CallDisable(Behaviour b)
        {
            if (!b._enableCalled) { return; }
            b._enableCalled = false;
            Messages.Invoke(b, "OnDisable");
        }
    }
}
