// Stand-in for the Unity engine (UnityEngine.UI controls and Engine.Tap): keeps state, draws nothing.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
                    selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
                    disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;

        public static Navigation defaultNavigation
        {
            get { return new Navigation { mode = Mode.Automatic }; }
        }
    }

    public class Selectable : MonoBehaviour, IPointerDownHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }

        public bool interactable = true;
        public Navigation navigation = Navigation.defaultNavigation;
        /// <summary>
        /// Stored only: targetGraphic is never tinted with the colors for each state, unlike
        /// Unity's ColorTint transition.
        /// </summary>
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;
        public ColorBlock colors = ColorBlock.defaultColorBlock;

        public virtual void Select()
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject);
        }

        // A press selects the control, as a click does in Unity.
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (interactable && navigation.mode != Navigation.Mode.None)
                Select();
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on = true;

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int index;

        public int value
        {
            get { return index; }
            set
            {
                // With no options the value is stored unclamped and still reported to listeners.
                // Unity ignores the assignment while playing when options is empty.
                if (options.Count > 0) value = Mathf.Clamp(value, 0, options.Count - 1);
                if (index == value) return;
                index = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        string value = string.Empty;

        public string text
        {
            get { return value; }
            set
            {
                value = value ?? string.Empty;
                if (this.value == value) return;
                this.value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine
{
    public static partial class Engine
    {
        // Stand-in only: a finger press and release on target, as the EventSystem would deliver it.
        public static void Tap(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return;
            Selectable selectable = target.GetComponent<Selectable>();
            if (selectable != null && !(selectable.interactable && selectable.enabled)) return;

            PointerEventData data = new PointerEventData(EventSystem.current);
            foreach (Component c in target.GetComponents<Component>())
            {
                Behaviour b = c as Behaviour;
                IPointerDownHandler handler = c as IPointerDownHandler;
                if (handler != null && c != null && (b == null || b.isActiveAndEnabled))
                    handler.OnPointerDown(data);
            }

            if (selectable == null || !selectable.interactable || !selectable.isActiveAndEnabled) return;
            // Only Button and Toggle react to the release. A Dropdown or InputField is just
            // selected by the press, whereas Unity opens the list or starts editing on a click.
            if (selectable is Button) ((Button)selectable).onClick.Invoke();
            else if (selectable is Toggle) ((Toggle)selectable).isOn = !((Toggle)selectable).isOn;
        }
    }
}
