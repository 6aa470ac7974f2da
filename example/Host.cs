using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: it starts the engine stand-in on the splash scene and runs the start's
/// commands: wait S, tap, click NAME, set NAME VALUE, pick PATH, screen.
/// </summary>
public static class Host
{
    /// <summary>
    /// Starts the game with its saved data (persistentDataPath, PlayerPrefs) in dataFolder; the
    /// map's genAllMidiData checkbox is ticked or not.
    /// </summary>
    public static void Boot(string dataFolder, bool genAllMidiData = false)
    {
        EngineHost.DataFolder = Path.GetFullPath(dataFolder);
        EngineHost.ResourcesFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");
        MainScene.Register(genAllMidiData);
        EngineHost.Invoke(() => SceneManager.LoadScene(0));
    }

    /// <summary>Runs one command line and returns what it prints.</summary>
    public static string Execute(string line)
    {
        var parts = line.Trim().Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0])
        {
            case "wait":
                Wait(float.Parse(arg, CultureInfo.InvariantCulture));
                return "";
            case "tap":
                Tap();
                return "";
            case "click":
                return Click(arg) ? "" : "no control named " + arg;
            case "set":
                var nameValue = arg.Split(new[] { ' ' }, 2);
                return Set(nameValue[0], nameValue.Length > 1 ? nameValue[1] : "") ? "" : "no slider or field named " + nameValue[0];
            case "pick":
                Pick(arg);
                return "";
            case "screen":
                return Screen();
            case "":
                return "";
            default:
                return "unknown command: " + parts[0];
        }
    }

    public static void Wait(float seconds)
    {
        EngineHost.Run(seconds);
    }

    /// <summary>One touch in the middle of the screen, seen by the next frame.</summary>
    public static void Tap()
    {
        Input.SimulateTap(new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f));
        EngineHost.Step();
    }

    /// <summary>
    /// Presses the button, or flips the toggle, on screen with that name or showing that text;
    /// the next frame follows.
    /// </summary>
    public static bool Click(string name)
    {
        var controls = EngineHost.FindAll<Selectable>().Where(s => (s is Button || s is Toggle) && s.isActiveAndEnabled && s.transform.lossyScale.x != 0).ToList();
        var control = controls.FirstOrDefault(s => Matches(s.name, name))
            ?? controls.FirstOrDefault(s => s.GetComponentsInChildren<Text>().Any(t => Plain(t.text).IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0));
        if (control == null)
        {
            return false;
        }
        EngineHost.Invoke(() =>
        {
            if (control is Button button)
            {
                button.Press();
            }
            else
            {
                ((Toggle)control).Press();
            }
        });
        EngineHost.Step();
        return true;
    }

    /// <summary>
    /// The device's file picker answering with PATH: the message it sends to the callback object
    /// and method that PickerHelper registers, as UnitySendMessage does; the next frame follows.
    /// </summary>
    public static void Pick(string path)
    {
        EngineHost.Invoke(() => EngineHost.FindAll<PickerHelper>().First(p => p.name == "PickerHelper").SendMessage("OnPickerComplete", path));
        EngineHost.Step();
    }

    /// <summary>Sets an active slider's value or an input field's text, with its change event.</summary>
    public static bool Set(string name, string value)
    {
        var slider = EngineHost.FindAll<Slider>().FirstOrDefault(s => s.isActiveAndEnabled && (Matches(s.name, name) || Matches(s.transform.parent?.name, name)));
        var field = EngineHost.FindAll<InputField>().FirstOrDefault(s => s.isActiveAndEnabled && Matches(s.name, name));
        if (slider == null && field == null)
        {
            return false;
        }
        EngineHost.Invoke(() =>
        {
            if (slider != null)
            {
                slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            }
            else
            {
                field.text = value;
            }
        });
        EngineHost.Step();
        return true;
    }

    /// <summary>
    /// The texts on screen (active and not at scale 0), one per line under the name of their
    /// object, and the images the game has set (their sprite's name in brackets).
    /// </summary>
    public static string Screen()
    {
        var screen = new StringBuilder();
        foreach (var graphic in EngineHost.FindAll<Graphic>())
        {
            string shown = graphic is Text text ? Plain(text.text).Replace("\n", " | ")
                : graphic is Image image && image.sprite != null && image.sprite.name != image.name ? "[" + image.sprite.name + "]" : "";
            if (graphic.isActiveAndEnabled && shown.Length > 0 && graphic.transform.lossyScale.x != 0)
            {
                var owner = graphic.transform.parent != null ? graphic.transform.parent.name + "/" : "";
                screen.AppendLine(owner + graphic.name + ": " + shown);
            }
        }
        return screen.ToString();
    }

    static bool Matches(string name, string wanted)
    {
        return string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A text without its rich-text tags.</summary>
    static string Plain(string text)
    {
        return Regex.Replace(text ?? "", "<[^>]+>", "").Trim();
    }
}
