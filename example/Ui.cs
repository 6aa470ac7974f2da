/*
 * Creates game objects under a parent transform and adds the UI component each helper asks for, so
 * a scene can be built in code. Node makes and parents the object, and the component helpers build
 * on it, while Panel and Popup make an object with a RectTransform instead. Handlers are attached
 * with UnityEventTools as persistent listeners, the kind an inspector stores. Labels are made as
 * child Text objects and are localized when a key is given.
 */
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Building blocks of the start's scenes: objects, UI controls and their handlers, wired as a
/// scene's inspector would wire them. Art is blank.
/// </summary>
static class Ui
{
    public static GameObject Node(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the new object keeps its local position, rotation and
        // scale instead of being adjusted to hold its world placement under the parent.
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return Node(name, parent, active).AddComponent<T>();
    }

    public static RectTransform Panel(string name, Transform parent, bool active = true)
    {
        // The RectTransform is requested at creation so the object's transform is a RectTransform;
        // an object from Node would have a plain Transform, and the cast below would throw.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return (RectTransform)go.transform;
    }

    /// <summary>A panel shown and hidden through UIAnimation; a hidden one waits at scale 0.</summary>
    public static UIAnimation Popup(string name, Transform parent, bool shown = false)
    {
        var panel = Panel(name, parent);
        panel.localScale = shown ? Vector3.one : Vector3.zero;
        return panel.gameObject.AddComponent<UIAnimation>();
    }

    /// <summary>A text; with a key it follows the language.</summary>
    public static Text Label(string name, Transform parent, string text = "", string key = null)
    {
        var label = Add<Text>(name, parent);
        label.text = text;
        if (key != null)
        {
            var localized = label.gameObject.AddComponent<UITextLocalized>();
            localized.key = key;
        }
        return label;
    }

    public static Image Image(string name, Transform parent, bool active = true)
    {
        var image = Add<Image>(name, parent, active);
        image.sprite = Blank(name);
        return image;
    }

    public static Sprite Blank(string name)
    {
        return new Sprite { name = name };
    }

    public static Button Button(string name, Transform parent, UnityAction onClick = null, string label = null, string key = null)
    {
        var button = Add<Button>(name, parent);
        if (onClick != null)
        {
            UnityEventTools.AddPersistentListener(button.onClick, onClick);
        }
        // A child Text named "Text" is made when a label or a key is given; with only a key its
        // text starts as the empty string.
        if (label != null || key != null)
        {
            Label("Text", button.transform, label ?? "", key);
        }
        return button;
    }

    public static Toggle Toggle(string name, Transform parent, bool isOn, string label = null, string key = null)
    {
        var toggle = Add<Toggle>(name, parent);
        // The initial state is set before the overloads below add any listener, so setting it does
        // not fire their handlers.
        toggle.isOn = isOn;
        if (label != null || key != null)
        {
            Label("Label", toggle.transform, label ?? "", key);
        }
        return toggle;
    }

    /// <summary>A toggle whose handler takes the toggle itself.</summary>
    public static Toggle Toggle(string name, Transform parent, bool isOn, UnityAction<Toggle> onChange, string label = null)
    {
        var toggle = Toggle(name, parent, isOn, label);
        // The toggle itself is stored as the call's argument, so the handler receives the toggle
        // rather than the new bool value.
        UnityEventTools.AddObjectPersistentListener(toggle.onValueChanged, onChange, toggle);
        return toggle;
    }

    public static Toggle Toggle(string name, Transform parent, bool isOn, UnityAction onChange, string label = null)
    {
        var toggle = Toggle(name, parent, isOn, label);
        UnityEventTools.AddVoidPersistentListener(toggle.onValueChanged, onChange);
        return toggle;
    }

    public static Slider Slider(string name, Transform parent, float min, float max, float value)
    {
        var slider = Add<Slider>(name, parent);
        slider.minValue = min;
        slider.maxValue = max;
        // The value is set after the range so it is clamped to the new min and max: for
        // Slider(..., 0, 100, 50), setting the value first would clamp 50 to 1 under the default
        // 0..1 range.
        slider.value = value;
        return slider;
    }

    public static InputField Input(string name, Transform parent)
    {
        return Add<InputField>(name, parent);
    }

    public static ParticleSystem Particles(string name, Transform parent)
    {
        return Add<ParticleSystem>(name, parent);
    }

    /// <summary>A tile collider on the map layer: roads are tagged "map", jumps "jump", the start and end "start map".</summary>
    public static BoxCollider2D Collider(GameObject go, string tag, Vector2 size, Vector2 offset)
    {
        go.tag = tag;
        go.layer = LayerMask.NameToLayer("Map Layer");
        var box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.offset = offset;
        return box;
    }
}
