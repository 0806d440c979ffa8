// Stand-in for UnityEngine.EventSystems: the UI raycast the game asks to learn whether the pointer is over a UI
// object. No UI is laid out here, so a scene (or a test) gives an object its screen rectangle with
// EventSystem.SetScreenRect; RaycastAll reports the active objects whose rectangle holds the point, the latest given first.

using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public abstract class BaseEventData
    {
        protected BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
        internal RaycastResult(GameObject gameObject)
        {
            this.gameObject = gameObject;
        }

        public GameObject gameObject { get; private set; }
    }

    public class EventSystem : UIBehaviour
    {
        private struct ScreenRect
        {
            public GameObject gameObject;
            public float x, y, width, height;

            public bool Contains(Vector2 point)
            {
                return point.x >= x && point.x <= x + width && point.y >= y && point.y <= y + height;
            }
        }

        private static readonly List<ScreenRect> rects = new List<ScreenRect>();
        private static EventSystem _current;

        // Unity scenes hold an EventSystem object; here it is made when first asked for, and again after Engine.Reset
        public static EventSystem current
        {
            get
            {
                if (_current == null)
                {
                    GameObject eventSystem = new GameObject("EventSystem");
                    DontDestroyOnLoad(eventSystem);
                    _current = eventSystem.AddComponent<EventSystem>();
                }
                return _current;
            }
        }

        // gives go the screen rectangle x, y (bottom left, in pixels), w x h; giving it again replaces the old one
        public static void SetScreenRect(GameObject go, float x, float y, float w, float h)
        {
            rects.RemoveAll(r => ReferenceEquals(r.gameObject, go));
            rects.Add(new ScreenRect { gameObject = go, x = x, y = y, width = w, height = h });
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            rects.RemoveAll(r => r.gameObject == null);
            for (int i = rects.Count - 1; i >= 0; i--)
            {
                if (rects[i].gameObject.InScene && rects[i].gameObject.activeInHierarchy && rects[i].Contains(eventData.position))
                    raycastResults.Add(new RaycastResult(rects[i].gameObject));
            }
        }
    }
}
