// Stand-in for the Unity engine (UnityEngine.UI): the uGUI components the game's scripts touch,
// Text, Image, Button, Toggle, Slider and InputField, kept as plain state on a RectTransform.
// Nothing is drawn; controls fire their events when their value changes, and the host "clicks"
// them through Button.Press and Toggle.Press.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>Base of the visible UI elements: a tint colour on a RectTransform.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        string content = "";

        public virtual string text
        {
            get => content;
            set => content = value ?? "";
        }
    }

    public class Image : Graphic
    {
        float fill = 1f;

        public Sprite sprite { get; set; }

        /// <summary>Kept within 0..1.</summary>
        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    /// <summary>Base of the controls a player can click or drag.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        /// <summary>There is no event system here, so selecting a control changes nothing.</summary>
        public virtual void Select()
        {
        }

        /// <summary>True when a click would reach the control: interactable, enabled and active in the hierarchy.</summary>
        protected bool Clickable => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Host API: a player's click. Invokes onClick when the button is interactable, enabled and
        /// active in the hierarchy; returns whether it did.
        /// </summary>
        public bool Press()
        {
            if (!Clickable)
            {
                return false;
            }
            onClick.Invoke();
            return true;
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool on;
        ToggleGroup toggleGroup;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>In a group, at most one toggle is on.</summary>
        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                toggleGroup?.toggles.Add(this);
            }
        }

        /// <summary>Setting a different value fires onValueChanged with it.</summary>
        public bool isOn
        {
            get => on;
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                if (value && toggleGroup != null)
                {
                    foreach (var other in toggleGroup.toggles.ToArray())
                    {
                        if (other != this)
                        {
                            other.isOn = false;
                        }
                    }
                }
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// Host API: a player's click. Flips isOn when the toggle is interactable, enabled and
        /// active in the hierarchy; returns whether it did.
        /// </summary>
        public bool Press()
        {
            if (!Clickable)
            {
                return false;
            }
            if (on && toggleGroup != null && !toggleGroup.allowSwitchOff)
            {
                return true;
            }
            isOn = !isOn;
            return true;
        }
    }

    public class ToggleGroup : MonoBehaviour
    {
        public bool allowSwitchOff;
        internal List<Toggle> toggles = new List<Toggle>();
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        float min;
        float max = 1f;
        float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => min;
            set
            {
                min = value;
                Set(current);
            }
        }

        public float maxValue
        {
            get => max;
            set
            {
                max = value;
                Set(current);
            }
        }

        /// <summary>Kept within minValue..maxValue; a change fires onValueChanged.</summary>
        public float value
        {
            get => current;
            set => Set(value);
        }

        void Set(float v)
        {
            v = Mathf.Clamp(v, min, max);
            if (v == current)
            {
                return;
            }
            current = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        string content = "";

        public string text
        {
            get => content;
            set => content = value ?? "";
        }

        /// <summary>Would open the on-screen keyboard; there is none here.</summary>
        public void ActivateInputField()
        {
        }
    }
}
