// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events): the widgets keep
// their state, and the host plays the event system by calling the pointer handlers.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>The transform of a UI object: create it with new GameObject(name, typeof(RectTransform)).</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// The pivot is fixed at the centre and there are no anchors, so the size is sizeDelta
        /// itself; in Unity the rect follows the pivot and sizeDelta is added to the span between
        /// the anchors.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public static class RectTransformUtility
    {
        // Screen-space overlay: the rect's position is in screen pixels.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            // The cam argument is never used and rotation is ignored, whereas Unity projects the
            // point through the camera for camera-space and world-space canvases.
            Vector3 p = rect.position, s = rect.lossyScale;
            Rect r = rect.rect;
            return Mathf.Abs(screenPoint.x - p.x) <= r.width * Mathf.Abs(s.x) / 2 && Mathf.Abs(screenPoint.y - p.y) <= r.height * Mathf.Abs(s.y) / 2;
        }
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke()
        {
            foreach (var l in listeners.ToArray()) l();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Camera pressEventCamera { get; set; }
        public int pointerId { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        float min, max = 1f, current;

        public Direction direction { get; set; }

        public float minValue { get => min; set { min = value; this.value = current; } }
        public float maxValue { get => max; set { max = value; this.value = current; } }
        public float value { get => current; set => current = Mathf.Clamp(value, min, max); }
    }
}
