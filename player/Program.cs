// The host: does the Unity player's part for the game in src/. It registers the scenes (Scenes.cs),
// runs frames at 60 per second of game time and feeds the input lines read from stdin or a file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public static class Program
{
    public static int Main(string[] args)
    {
        // Invariant culture makes float.Parse of script arguments and the "0.###" format in F use
        // a dot as the decimal point on any machine, so "wait 0.5" means half a second and printed
        // values read the same everywhere.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Application.platform = RuntimePlatform.WindowsPlayer;
        Debug.isDebugBuild = true;
        // Save data goes to GAME_DATA_PATH when that variable is set, else to a "data" folder
        // under the working directory, so separate runs can use separate save folders.
        Application.persistentDataPath = Environment.GetEnvironmentVariable("GAME_DATA_PATH")
            ?? Path.Combine(Directory.GetCurrentDirectory(), "data");
        Resources.folder = Path.Combine(AppContext.BaseDirectory, "Resources");
        // Registration has to come before LoadScene, since scene names and stage prefabs resolve
        // to builders only after Scenes.Register has run.
        Scenes.Register();

        string scene = "SplashScreen";
        int arg = 0;
        // A first argument is taken as the start scene only when it is a registered scene name,
        // and any next argument is the script file. Traced: "DemoLevel run.txt" starts DemoLevel
        // reading run.txt, "run.txt" starts SplashScreen reading run.txt, and no arguments start
        // SplashScreen reading stdin.
        if (args.Length > 0 && Scenes.names.Contains(args[0]))
            scene = args[arg++];
        TextReader input = arg < args.Length ? new StreamReader(args[arg]) : Console.In;

        SceneManager.LoadScene(scene);
        string line;
        // The loop ends at the end of input or as soon as a quit has been requested, so script
        // lines after a quit are never read.
        while (!Engine.quitRequested && (line = input.ReadLine()) != null)
        {
            // Splitting into at most two parts lets the argument keep its inner spaces: "click
            // Config Button" gives "click" and "Config Button".
            string[] words = line.Trim().Split(' ', 2);
            if (words[0] == string.Empty || words[0].StartsWith("#"))
                continue;
            try
            {
                Run(words[0], words.Length > 1 ? words[1] : string.Empty);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + line + ": " + e.Message);
            }
        }
        if (Engine.quitRequested)
            Console.WriteLine("Quit");
        return 0;
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.quitRequested; i++)
            Engine.Frame();
    }

    static void Run(string command, string rest)
    {
        // toggle and slide take a name, which may hold spaces, then a value
        string name = rest.Contains(' ') ? rest.Substring(0, rest.LastIndexOf(' ')) : rest;
        // When rest holds no space, LastIndexOf returns -1, so value becomes all of rest, as name
        // does. Traced: "toggle My Toggle on" gives name "My Toggle" and value "on".
        string value = rest.Substring(rest.LastIndexOf(' ') + 1);
        switch (command)
        {
            case "wait":
                // Seconds become frames at 60 a second, rounded: "wait 0.5" runs 30 frames, "wait
                // 0.01" rounds 0.6 up to 1 frame, and "wait 0.005" rounds 0.3 down to none.
                Frames((int)Math.Round(float.Parse(rest) * 60));
                break;
            case "click":
                Button button = Find<Button>(rest);
                Input.SetMouseButton(0, true);
                // The click listeners are called directly while the left button reads as down for
                // one frame, then a second frame runs with it up, so code polling the mouse sees
                // both the press and its release.
                button.onClick.Invoke();
                Frames(1);
                Input.SetMouseButton(0, false);
                Frames(1);
                break;
            case "toggle":
                Find<Toggle>(name).isOn = value == "on";
                Frames(1);
                break;
            case "slide":
                Find<Slider>(name).value = float.Parse(value);
                Frames(1);
                break;
            case "key":
                // A key press spans two frames, one down and one up. Key ignores case, so "escape"
                // and "Escape" both work.
                Input.SetKey(Key(rest), true);
                Frames(1);
                Input.SetKey(Key(rest), false);
                Frames(1);
                break;
            case "hold":
                Input.SetKey(Key(rest), true);
                Frames(1);
                break;
            case "release":
                Input.SetKey(Key(rest), false);
                Frames(1);
                break;
            case "rightclick":
                // No control is looked up here, and only mouse button 1 changes, so this reaches
                // code that polls the right button rather than any UI listener.
                Input.SetMouseButton(1, true);
                Frames(1);
                Input.SetMouseButton(1, false);
                Frames(1);
                break;
            case "scroll":
                Input.SetAxis("Mouse ScrollWheel", float.Parse(rest));
                Frames(1);
                break;
            case "show":
                Show(rest);
                break;
            case "quit":
                Application.Quit();
                Frames(1);
                break;
            default:
                throw new ArgumentException("unknown command");
        }
    }

    static KeyCode Key(string name)
    {
        // An unknown name makes Enum.Parse throw ArgumentException, which Main reports, while a
        // string of digits is accepted as a raw key value.
        return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
    }

    static string PathOf(Transform t)
    {
        // The path is built by recursion from the root down, joined with "/", e.g.
        // "Canvas/ConfigPanel/SystemPanel/720Toggle".
        return t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
    }

    /// <summary>
    /// The live objects named so, or whose path from the root ends so ("Street(Clone)/Crys").
    /// </summary>
    static List<GameObject> FindAll(string name)
    {
        // The suffix test includes the leading "/", so "Tab" does not match ".../SystemTab", while
        // "ConfigPanel/SystemTab" does. Several objects can match, and they come in
        // Engine.GameObjects order.
        return Engine.GameObjects.Where(go => go.name == name || PathOf(go.transform).EndsWith("/" + name)).ToList();
    }

    /// <summary>
    /// The control so named that the player can reach: active, interactable, and under no
    /// CanvasGroup that blocks raycasts.
    /// </summary>
    static T Find<T>(string name) where T : Selectable
    {
        // The first match that carries a T wins, and matching objects without one are passed over.
        // So when a text and a button share a name, the lookup resolves to the button.
        T found = FindAll(name).Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);
        if (found == null)
            throw new ArgumentException("no " + typeof(T).Name + " named " + name);
        // The walk starts at the control itself and goes up through every ancestor. A single
        // CanvasGroup with blocksRaycasts off anywhere on that chain rejects the control.
        for (Transform t = found.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && !group.blocksRaycasts)
                throw new ArgumentException(name + " is behind a panel that blocks input");
        }
        if (!found.gameObject.activeInHierarchy || !found.interactable)
            throw new ArgumentException(name + " is not interactable");
        return found;
    }

    static string F(float value)
    {
        return value.ToString("0.###");
    }

    static string F(Vector3 v)
    {
        return "(" + F(v.x) + "," + F(v.y) + "," + F(v.z) + ")";
    }

    static string F(Color c)
    {
        return "(" + F(c.r) + "," + F(c.g) + "," + F(c.b) + "," + F(c.a) + ")";
    }

    static string F(Sprite s)
    {
        return s == null ? "none" : s.name;
    }

    /// <summary>
    /// Prints one line for each object so named: its state and that of its components.
    /// </summary>
    static void Show(string name)
    {
        if (name == "Mixer")
        {
            // A parameter appears only when GetFloat returns true, so parameters the mixer lacks
            // drop out of the line instead of printing a value.
            Console.WriteLine("Mixer:" + string.Concat(new[] { "MusicVol", "SEVol", "SFXVol", "CVVol" }
                .Select(p => Scenes.mixer.GetFloat(p, out float dB) ? " " + p + "=" + F(dB) : string.Empty)));
            return;
        }
        if (name == "Screen")
        {
            Console.WriteLine("Screen: " + Screen.width + "x" + Screen.height + " fullScreen=" + Screen.fullScreen);
            return;
        }
        List<GameObject> found = FindAll(name);
        if (found.Count == 0)
            Console.WriteLine(name + ": not found");
        foreach (GameObject go in found)
        {
            Transform t = go.transform;
            string line = PathOf(t) + ": active=" + go.activeInHierarchy + " pos=" + F(t.position)
                + " scale=" + F(t.localScale) + " rot=" + F(t.localEulerAngles.z);
            foreach (Component c in go.GetComponents<Component>())
                line += Describe(c);
            Console.WriteLine(line);
        }
    }

    static string Describe(Component c)
    {
        // Cases are tried in order, so the UI, text and audio types, which are Behaviours too, are
        // matched before the Behaviour case. That last case catches game scripts and lists their
        // public fields. Plain Transforms and other components fall to default and add nothing.
        switch (c)
        {
            case TMP_Text text: return " text=\"" + text.text + "\" fontSize=" + F(text.fontSize) + " color=" + F(text.color);
            case Image image: return " sprite=" + F(image.sprite) + " color=" + F(image.color) + " enabled=" + image.enabled;
            case SpriteRenderer sr: return " sprite=" + F(sr.sprite) + " color=" + F(sr.color) + " enabled=" + sr.enabled;
            case CanvasGroup group: return " alpha=" + F(group.alpha) + " blocksRaycasts=" + group.blocksRaycasts;
            case Toggle toggle: return " isOn=" + toggle.isOn + " interactable=" + toggle.interactable;
            case Slider slider: return " value=" + F(slider.value);
            case Button button: return " interactable=" + button.interactable;
            case ScrollRect scroll: return " scroll=" + F(scroll.verticalNormalizedPosition);
            case RectTransform rect: return " size=(" + F(rect.sizeDelta.x) + "," + F(rect.sizeDelta.y) + ")";
            case AudioSource source: return " clip=" + (source.clip == null ? "none" : source.clip.name)
                + " playing=" + source.isPlaying + " time=" + F(source.time) + " volume=" + F(source.volume);
            case ParticleSystem particle: return " particles=" + particle.isPlaying;
            case Behaviour behaviour: return " " + behaviour.GetType().Name + (behaviour.enabled ? string.Empty : "(disabled)")
                + Fields(behaviour, behaviour.GetType());
            default: return string.Empty;
        }
    }

    /// <summary>
    /// The public fields of a game class that hold plain values or arrays of them; a field
    /// holding another game class (DialogueManager.newSlot) is shown inside braces.
    /// </summary>
    static string Fields(object target, Type type)
    {
        string line = string.Empty;
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
        {
            object value = field.GetValue(field.IsStatic ? null : target);
            // Null fields match no branch and print nothing. Arrays of Unity objects are skipped,
            // and other arrays join their elements' ToString with "|", so a string[] of "M01" and
            // "M02" prints "=[M01|M02]". Floats go through F. Recursion reaches only non-Unity
            // objects from the inspected type's assembly, so static instance references to
            // components are not expanded.
            if (value is Array array && !(value is UnityEngine.Object[]))
                line += " " + field.Name + "=[" + string.Join("|", array.Cast<object>()) + "]";
            else if (value is string || (value != null && (value.GetType().IsPrimitive || value.GetType().IsEnum)))
                line += " " + field.Name + "=" + (value is float f ? F(f) : value);
            else if (value != null && value.GetType().Assembly == type.Assembly && !(value is UnityEngine.Object) && !(value is Array))
                line += " " + field.Name + "={" + Fields(value, value.GetType()) + " }";
        }
        return line;
    }
}
