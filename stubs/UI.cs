// Stand-in for the Unity engine API (not Unity's code): UnityEvent and the UI controls (no drawing, no event system).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners are runtime state: a copied event (Instantiate) starts with none.
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        /// <summary>
        /// This stub calls only listeners added at run time; Unity's UnityEvent.Invoke also calls
        /// the persistent listeners set up in the Inspector.
        /// </summary>
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    public class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 delta { get; set; }
    }
}

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        Image _image;

        public bool interactable { get; set; } = true;
        public SpriteState spriteState { get; set; }

        // Defaults to the Image on the same object, as the editor assigns it when the control is added.
        public Image image
        {
            get { if (_image == null) _image = GetComponent<Image>(); return _image; }
            set => _image = value;
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff { get; set; }

        /// <summary>
        /// Every Toggle that is not destroyed and names this group counts here, even one on an
        /// inactive object; Unity's ToggleGroup counts only the enabled toggles registered with it.
        /// </summary>
        internal IEnumerable<Toggle> Toggles()
        {
            foreach (Component c in Engine.components.ToArray())
                if (c is Toggle t && !t.destroyed && ReferenceEquals(t.group, this)) yield return t;
        }
    }

    public class Toggle : Selectable
    {
        bool _isOn;

        public ToggleGroup group { get; set; }
        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        // Fires onValueChanged only on a change. In a group, turning on turns the others off, and the
        // group's only toggle that is on stays on unless the group allows switching off.
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (value == _isOn) return;
                if (!value && group != null && !group.allowSwitchOff && !AnyOtherOn()) return;
                _isOn = value;
                if (value && group != null)
                    foreach (Toggle other in group.Toggles())
                        if (!ReferenceEquals(other, this) && other._isOn) other.isOn = false;
                onValueChanged.Invoke(value);
            }
        }

        bool AnyOtherOn()
        {
            foreach (Toggle other in group.Toggles()) if (!ReferenceEquals(other, this) && other._isOn) return true;
            return false;
        }
    }

    public class Slider : Selectable
    {
        float _minValue, _maxValue = 1f, _value;
        bool _wholeNumbers;

        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float minValue { get => _minValue; set { _minValue = value; Set(_value); } }
        public float maxValue { get => _maxValue; set { _maxValue = value; Set(_value); } }
        public bool wholeNumbers { get => _wholeNumbers; set { _wholeNumbers = value; Set(_value); } }
        public float value { get => _value; set => Set(value); }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, _minValue, _maxValue);
            if (_wholeNumbers) v = Mathf.Round(v);
            if (v == _value) return;
            _value = v;
            onValueChanged.Invoke(v);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : MonoBehaviour
    {
        Vector2 _normalizedPosition = new Vector2(0f, 1f);

        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public RectTransform content { get; set; }
        public UnityEvent<Vector2> onValueChanged { get; set; } = new UnityEvent<Vector2>();

        public Vector2 normalizedPosition { get => _normalizedPosition; set => SetPosition(value); }
        public float horizontalNormalizedPosition
        {
            get => _normalizedPosition.x;
            set => SetPosition(new Vector2(value, _normalizedPosition.y));
        }
        public float verticalNormalizedPosition
        {
            get => _normalizedPosition.y;
            set => SetPosition(new Vector2(_normalizedPosition.x, value));
        }

        void SetPosition(Vector2 p)
        {
            // Here both axes are clamped to 0..1 and onValueChanged fires at once; Unity's
            // ScrollRect does not clamp a normalized position that is set, and it raises
            // onValueChanged from LateUpdate.
            p = new Vector2(Mathf.Clamp01(p.x), Mathf.Clamp01(p.y));
            if (p.x == _normalizedPosition.x && p.y == _normalizedPosition.y) return;
            _normalizedPosition = p;
            onValueChanged.Invoke(p);
        }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        // Dragging the content by delta pixels moves the view the other way, relative to the scrollable length.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (content == null) return;
            Vector2 view = transform is RectTransform rt ? rt.sizeDelta : new Vector2(0f, 0f);
            float w = content.sizeDelta.x - view.x, h = content.sizeDelta.y - view.y;
            Vector2 p = _normalizedPosition;
            if (horizontal && w > 0f) p.x -= eventData.delta.x / w;
            if (vertical && h > 0f) p.y -= eventData.delta.y / h;
            SetPosition(p);
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
