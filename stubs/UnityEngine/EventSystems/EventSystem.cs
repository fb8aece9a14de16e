// Stand-in for Unity's UnityEngine.EventSystems: handler interfaces, event data, EventSystem and ExecuteEvents.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The eventSystem argument is ignored here. Unity's BaseEventData keeps it as the event's
        /// owning EventSystem.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        private void OnEnable() { if (current == null) { current = this; } }
        /// <summary>
        /// Disabling the current EventSystem leaves current null here, even when another one is
        /// enabled. Unity keeps a list of enabled EventSystems and hands current to the next one.
        /// </summary>
        private void OnDisable() { if (current == this) { current = null; } }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, e) => h.OnPointerUp((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, e) => h.OnBeginDrag((PointerEventData)e);
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, e) => h.OnDrag((PointerEventData)e);
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, e) => h.OnEndDrag((PointerEventData)e);

        // Handlers on the object itself that are enabled on an active object; true if any ran.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<T> handlers = Handlers<T>(target);
            // An exception from a handler propagates here and skips the remaining handlers.
            // Unity's Execute catches it, logs it with Debug.LogException and goes on to the next
            // handler.
            foreach (T h in handlers) { functor(h, eventData); }
            return handlers.Count > 0;
        }

        // Sends to the nearest object up from target that handles T, as a pointer over a child reaches its button.
        public static GameObject ExecuteHierarchy<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            GameObject handler = GetEventHandler<T>(target);
            if (handler != null) { Execute(handler, eventData, functor); }
            return handler;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root ? root.transform : null; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0) { return t.gameObject; }
            }
            return null;
        }

        private static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var result = new List<T>();
            if (go == null || !go.activeInHierarchy) { return result; }
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is T h && (!(c is Behaviour b) || b.enabled)) { result.Add(h); }
            }
            return result;
        }
    }
}
