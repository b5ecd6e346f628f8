// Stand-in for Unity's UI: Canvas, CanvasGroup, CanvasRenderer and RectOffset (UnityEngine),
// UnityEvent and UnityAction (UnityEngine.Events), and the UnityEngine.UI components the game uses.
// Nothing is laid out or drawn: components hold their values; toggles and sliders raise
// onValueChanged when their value changes, and a button's onClick is raised by calling Invoke.
// A UnityEvent's persistent listeners (set as the editor sets them) are copied by Instantiate, their
// targets remapped to the clone's own components.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour {
        float _alpha = 1f;
        public float alpha { get { return _alpha; } set { _alpha = Mathf.Clamp01(value); } }
    }

    /// <summary>Carries the colour a Graphic's CrossFadeColor tweens, on top of the Graphic's own color.</summary>
    public class CanvasRenderer : Component {
        Color _color = Color.white;
        public Color GetColor() { return _color; }
        public void SetColor(Color color) { _color = color; }
    }

    [Serializable]
    public class RectOffset {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Persistent listeners (a target and a method name, serialized), then listeners added at
    /// run time (not copied by Instantiate, as in Unity), called in order.</summary>
    [Serializable]
    public class UnityEvent {
        [Serializable]
        class PersistentCall {
            public MonoBehaviour target;
            public string method;
        }

        List<PersistentCall> persistent = new List<PersistentCall>();
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();

        /// <summary>Stand-in for the editor's wiring: a listener on a script's method, kept with the event.</summary>
        public void AddPersistentListener(UnityAction call) { persistent.Add(new PersistentCall { target = (MonoBehaviour)call.Target, method = call.Method.Name }); }
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void Invoke() {
            foreach (PersistentCall c in persistent.ToArray()) Engine.Send(c.target, c.method);
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> {
        [NonSerialized] readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void Invoke(T0 arg0) {
            foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
        }
    }
}

namespace UnityEngine.UI {
    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour {
        public Color color = Color.white;
        [NonSerialized] Coroutine fade;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }

        /// <summary>Tweens the CanvasRenderer's colour (not `color`) to targetColor over duration seconds;
        /// at once when the object is inactive.</summary>
        public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) {
            CanvasRenderer cr = canvasRenderer;
            Color from = cr.GetColor();
            if (!useAlpha) targetColor.a = from.a;
            if (fade != null) StopCoroutine(fade);
            fade = null;
            if (duration <= 0f || !isActiveAndEnabled) cr.SetColor(targetColor);
            else fade = StartCoroutine(Fade(cr, from, targetColor, duration, ignoreTimeScale));
        }

        IEnumerator Fade(CanvasRenderer cr, Color from, Color to, float duration, bool ignoreTimeScale) {
            for (float t = 0f; t < duration; t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime) {
                cr.SetColor(Color.Lerp(from, to, t / duration));
                yield return null;
            }
            cr.SetColor(to);
        }
    }

    public class Image : Graphic {
        float _fillAmount = 1f;
        public Sprite sprite;
        public bool preserveAspect;
        public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
    }

    public class Text : Graphic {
        public string text = "";
    }

    public struct ColorBlock {
        public Color normalColor, highlightedColor, pressedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock {
            get {
                return new ColorBlock {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    disabledColor = new Color32(200, 200, 200, 128),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    public class Selectable : UIBehaviour {
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public bool interactable = true;
    }

    public class Button : Selectable {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool _isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn {
            get { return _isOn; }
            set {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Slider : Selectable {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float _value;
        public float minValue, maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        /// <summary>Kept within minValue..maxValue; a change raises onValueChanged.</summary>
        public float value {
            get { return _value; }
            set {
                float v = Mathf.Clamp(value, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Scrollbar : Selectable {
        float _value;
        public float value { get { return _value; } set { _value = Mathf.Clamp01(value); } }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour {
        public Vector2 referenceResolution = new Vector2(800, 600);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour {
        public RectOffset padding = new RectOffset();
    }

    public class GridLayoutGroup : LayoutGroup {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing = Vector2.zero;
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour {
        public float preferredWidth = -1f, flexibleWidth = -1f;
    }
}
