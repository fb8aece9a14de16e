// Stand-in for Unity's input module (host- and test-facing): sends a pointer's events to an object
// as a touch on it would, to the nearest handler up its hierarchy. A CanvasGroup above it with
// blocksRaycasts off hides it from the pointer, as it does from Unity's raycaster.
namespace UnityEngine.EventSystems
{
    public static class PointerInput
    {
        private static PointerEventData Data(Vector2 at)
        {
            return new PointerEventData(EventSystem.current) { position = at, pressPosition = at };
        }

        private static Vector2 Where(GameObject go) { return go.transform.position; }

        public static bool Reachable(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) { return false; }
            foreach (CanvasGroup g in go.GetComponentsInParent<CanvasGroup>())
            {
                if (!g.blocksRaycasts) { return false; }
            }
            return true;
        }

        public static void Down(GameObject go)
        {
            if (Reachable(go)) { ExecuteEvents.ExecuteHierarchy(go, Data(Where(go)), ExecuteEvents.pointerDownHandler); }
        }

        public static void Up(GameObject go)
        {
            if (Reachable(go)) { ExecuteEvents.ExecuteHierarchy(go, Data(Where(go)), ExecuteEvents.pointerUpHandler); }
        }

        public static void Exit(GameObject go)
        {
            if (Reachable(go)) { ExecuteEvents.ExecuteHierarchy(go, Data(Where(go)), ExecuteEvents.pointerExitHandler); }
        }

        // Letting go of a held press where it began: up, then click, as for a press that did not drag.
        public static void Release(GameObject go)
        {
            Up(go);
            if (Reachable(go)) { ExecuteEvents.ExecuteHierarchy(go, Data(Where(go)), ExecuteEvents.pointerClickHandler); }
        }

        // Down, up, then click; a handler that disables the object on down or up stops the later events.
        public static void Click(GameObject go)
        {
            Down(go);
            Up(go);
            if (Reachable(go)) { ExecuteEvents.ExecuteHierarchy(go, Data(Where(go)), ExecuteEvents.pointerClickHandler); }
        }

        // Down, begin drag, `steps` equal moves from `from` to `to`, end drag (with the last move's delta), up; no click, as after a real drag.
        public static void Drag(GameObject go, Vector2 from, Vector2 to, int steps = 1)
        {
            if (!Reachable(go)) { return; }
            steps = Mathf.Max(1, steps);
            PointerEventData data = Data(from);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.beginDragHandler);
            Vector2 step = (to - from) / steps;
            for (int i = 1; i <= steps; i++)
            {
                data.delta = step;
                data.position = from + step * i;
                ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.dragHandler);
            }
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
        }
    }
}
