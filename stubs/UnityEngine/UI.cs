// Stand-in for the Unity engine: UnityEvent (UnityEngine.Events), the UI components as plain state
// (UnityEngine.UI: Graphic, Image, Button, Toggle, Slider, layout, ScrollRect) and the pointer handler
// interfaces of UnityEngine.EventSystems. Nothing is drawn and no event system sends clicks: the host
// presses a button by invoking its onClick.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] internal List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners() => listeners.Clear();

        /// <summary>A copy for an Instantiate clone: listeners whose target is an object of the original hierarchy
        /// point at its clone, the rest stay as they are.</summary>
        internal UnityEventBase Copy(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var d in listeners)
            {
                object target = d.Target == null ? null : remap(d.Target);
                copy.listeners.Add(target == null || ReferenceEquals(target, d.Target) ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method));
            }
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        /// <summary>Calls the listeners there were when it started.</summary>
        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    /// <summary>No member is read by the handlers; the host may pass null.</summary>
    public class PointerEventData { }
}

namespace UnityEngine
{
    /// <summary>The alpha that Graphic.CrossFadeAlpha fades (the graphic's color is left alone, as in Unity).</summary>
    public sealed class CanvasRenderer
    {
        float from = 1, to = 1, duration;
        double start;

        public float GetAlpha()
        {
            if (duration <= 0 || Engine.time - start >= duration) return to;
            return from + (to - from) * (float)((Engine.time - start) / duration);
        }

        internal void Fade(float alpha, float seconds)
        {
            from = GetAlpha();
            to = alpha;
            duration = seconds;
            start = Engine.time;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        [NonSerialized] readonly CanvasRenderer fader = new CanvasRenderer();

        public RectTransform rectTransform => GetComponent<RectTransform>();
        public CanvasRenderer canvasRenderer => fader;

        /// <summary>Fades canvasRenderer.GetAlpha() to alpha over duration seconds of game time.</summary>
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) => fader.Fade(alpha, duration);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        float m_FillAmount = 1;

        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { normalColor = Color.white };
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool m_IsOn = true;

        /// <summary>Setting a new value calls the onValueChanged listeners.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public SliderEvent onValueChanged = new SliderEvent();
        float m_MinValue, m_MaxValue = 1, m_Value;

        /// <summary>Kept between minValue and maxValue; a change calls the onValueChanged listeners.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public float minValue { get => m_MinValue; set { m_MinValue = value; this.value = m_Value; } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; this.value = m_Value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutGroup : MonoBehaviour
    {
        public TextAnchor childAlignment;
    }

    /// <summary>Lays its active children out in one row of cells, spacing apart, at the end of each
    /// frame: the first at x = 0 (MiddleLeft) or the row centred (MiddleCenter).</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;

        void LateUpdate()
        {
            var row = new List<Transform>();
            foreach (Transform child in transform) if (child.gameObject.activeSelf) row.Add(child);
            float step = cellSize.x + spacing.x;
            float start = childAlignment == TextAnchor.MiddleCenter ? -step * (row.Count - 1) / 2f : 0;
            for (int i = 0; i < row.Count; i++) row[i].localPosition = new Vector3(start + i * step, 0, row[i].localPosition.z);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : MonoBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition = 1;
    }
}
