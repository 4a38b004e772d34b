// Stand-in for the game engine's UI (UnityEngine.UI), its events and event system, its networking namespace, and the TextMeshPro texts (TMPro).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();

        /// <summary>A copy whose listeners on the copied objects call the copies.</summary>
        internal UnityEventBase Copy(Func<object, object> map)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType());
            // Every listener is copied, including ones added with AddListener, and a listener
            // whose target maps to a different object is rebound to that copy; Unity's Instantiate
            // carries over only the persistent listeners set up in the editor.
            foreach (Delegate d in listeners)
                copy.listeners.Add(d.Target is Object && map(d.Target) != d.Target ? Delegate.CreateDelegate(d.GetType(), map(d.Target), d.Method) : d);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToList()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToList()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, e) => h.OnPointerClick((PointerEventData)e);

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            // Only the first component that implements T is called, and it is called whether or
            // not it is enabled; Unity calls every such component on the target that is active and
            // enabled.
            T handler = target.GetComponent<T>();
            if (handler == null) return false;
            functor(handler, eventData);
            return true;
        }
    }
}

namespace UnityEngine.Networking
{
    internal static class Marker { }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
        public Sprite sprite, overrideSprite;
        public float fillAmount = 1;

        public void SetNativeSize()
        {
            // The rect is set straight to the sprite's pixel size; Unity's SetNativeSize changes
            // the RectTransform's sizeDelta instead, scaled by the sprite's pixels per unit.
            if (sprite) ((RectTransform)transform).rect = new Rect(0, 0, sprite.rect.width, sprite.rect.height);
        }
    }

    public class InputField : UIBehaviour
    {
        Text shown;

        public string text = string.Empty;
        public bool isFocused { get; private set; }

        public Text textComponent
        {
            get
            {
                // A missing text component is made on first read as a new child object; in Unity
                // this is an assigned reference that stays null when unset.
                if (shown == null)
                {
                    GameObject child = new GameObject("Text");
                    child.transform.SetParent(transform, false);
                    shown = child.AddComponent<Text>();
                }
                return shown;
            }
        }

        public void ActivateInputField() => isFocused = true;
        public void DeactivateInputField() => isFocused = false;
    }

    public class Button : UIBehaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }

    /// <summary>Switching the value runs onValueChanged.</summary>
    public class Toggle : UIBehaviour
    {
        bool on;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : UIBehaviour { }

    public class Dropdown : UIBehaviour, IPointerClickHandler
    {
        int selected;
        public List<OptionData> options = new List<OptionData>();
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        /// <summary>Changing the value runs onValueChanged.</summary>
        public int value
        {
            get => selected;
            set
            {
                value = Math.Max(0, Math.Min(value, options.Count - 1));
                if (selected == value) return;
                selected = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>A click opens the list of options.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // The option texts are only printed; no list of options opens, unlike Unity's
            // Dropdown.
            EngineHost.Print("Dropdown " + name + ": " + string.Join(" | ", options.Select(o => o.text)));
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public float verticalNormalizedPosition = 1;
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize, spacing;
        public RectOffset padding = new RectOffset();
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Top, Midline, Center }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = string.Empty;
        public bool isRightToLeftText;
        public TextAlignmentOptions alignment;
    }

    public class TextMeshPro : UnityEngine.Component
    {
        public string text = string.Empty;
        public TextAlignmentOptions alignment;
        public float fontSize;
        public UnityEngine.Color color;
    }
}
