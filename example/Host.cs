/*
 * Drives a scene with no user present, from text commands. The constructor starts GameServer,
 * sends HttpClient's default proxy to its address, loads scene 0 and runs frames until requests
 * drain. Run splits a command line into words and dispatches it; most commands end in Settle, so
 * the next command sees the screen after pending requests have answered. Targets are named by a
 * component's simple type name, optionally with [n]. Value and Click use reflection to read fields
 * and call methods, private ones included. Show walks the active hierarchy and prints each text
 * component.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The engine's part: starts the server stand-in and points the proxy setting at it, loads the main scene, runs the
/// frames and passes the user's commands on.
/// </summary>
public class Host
{
    /// <summary>
    /// Static, so it outlives a Host: SceneBuilder.Register runs only while no address is recorded
    /// yet, but GameServer.Start runs on every construction and its result replaces the address.
    /// </summary>
    static string server;
    readonly bool realTime;

    public static string ServerUrl => server;

    public Host(string dataFolder, bool realTime = false)
    {
        this.realTime = realTime;
        if (server == null)
            SceneBuilder.Register();
        server = GameServer.Start(dataFolder);
        // HttpClient instances that rely on the default proxy now go through the address
        // GameServer.Start returned.
        HttpClient.DefaultProxy = new WebProxy(server);
        // Reset so a quit seen under an earlier Host does not make Run report false straight away.
        EngineHost.QuitCalled = false;
        EngineHost.SetDataFolder(dataFolder);
        EngineHost.LoadScene(0);
        Settle();
    }

    /// <summary>
    /// Resolves by the type's simple name through Find, so it returns the first match, with active
    /// objects ahead of inactive ones.
    /// </summary>
    public T Get<T>() where T : Component => (T)Find(typeof(T).Name);

    public void Frame()
    {
        EngineHost.Frame();
        // In real time each frame takes at least 16 ms, about 60 a second; otherwise the thread
        // only pauses for 1 ms while requests are pending, and idle frames run back to back.
        if (realTime) Thread.Sleep(16);
        else if (EngineHost.PendingRequests > 0) Thread.Sleep(1);
    }

    /// <summary>Runs frames until no request is pending and the screen has settled.</summary>
    public void Settle()
    {
        // Stops after 40 frames in a row with no pending request; any pending frame resets the
        // count to 0, so requests pending for 10 frames mean at least 50 frames. n caps the loop
        // at 20000 frames so a request that never ends cannot hold it forever.
        for (int quiet = 0, n = 0; quiet < 40 && n < 20000; n++)
        {
            Frame();
            quiet = EngineHost.PendingRequests == 0 ? quiet + 1 : 0;
        }
    }

    public void Wait(float seconds)
    {
        // Counts frames at 60 per second of asked time: Wait(0.5) runs 30 frames, and Wait(1.01)
        // runs 61 because i goes from 0 to 60 while i < 60.6.
        for (int i = 0; i < seconds * 60; i++) Frame();
    }

    /// <summary>Runs one command line; false for quit.</summary>
    public bool Run(string line)
    {
        // Empty entries are dropped, so repeated spaces vanish: rest rejoins the words from the
        // third on with single spaces, and "type X.f hello   world" sets "hello world".
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string rest = string.Join(" ", words.Skip(2));
        switch (words[0])
        {
            case "click":
                Click(words[1], words.Skip(2).ToArray());
                break;
            case "type":
                // Each step gets its own frame, so per-frame handling of the field runs between
                // activation, the text change and deactivation.
                InputField field = (InputField)Value(words[1]);
                field.ActivateInputField();
                Frame();
                field.text = rest;
                Frame();
                field.DeactivateInputField();
                Frame();
                break;
            case "toggle":
                ((Toggle)Value(words[1])).isOn = words[2] == "on";
                break;
            case "key":
                EngineHost.PressKey(Enum.Parse<KeyCode>(words[1]));
                Frame();
                break;
            case "pick":
                NativePicker.Instance.Pick(DateTime.ParseExact(words[1], "yyyy-MM-dd", CultureInfo.InvariantCulture));
                break;
            case "camera":
                EngineHost.CameraImage = words[1];
                break;
            case "push":
                // Everything after "push" is the message, used for both texts queued on the server
                // for the current user's ID and then passed to OneSignal.Deliver.
                string text = string.Join(" ", words.Skip(1));
                GameServer.QueueMessage(UserDataScript.instance.GetID(), text, text);
                OneSignal.Deliver(text);
                break;
            case "show":
                Console.WriteLine(Show());
                // Returns before Settle, so show never advances frames.
                return true;
            case "wait":
                Wait(words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 1);
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                return true;
        }
        // After a command, frames run until requests settle; Run returns false if the app called
        // quit during them.
        Settle();
        return !EngineHost.QuitCalled;
    }

    /// <summary>Calls Script.Method on the scene's script; Script[n] is its n-th object, and a Button's click is Button.onClick.</summary>
    public void Click(string target, params string[] args)
    {
        // Split at the last dot: "MainPanelScript[1].OnClose" gives object "MainPanelScript[1]"
        // and method "OnClose".
        int dot = target.LastIndexOf('.');
        object script = Find(target.Substring(0, dot));
        string name = target.Substring(dot + 1);
        if (script is Button button && name == "onClick")
        {
            button.onClick.Invoke();
            return;
        }
        // Takes the first instance method, public or not, with that name and as many parameters as
        // words given; overloads with the same count are not told apart by type.
        MethodInfo method = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .First(m => m.Name == name && m.GetParameters().Length == args.Length);
        object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        object result = method.Invoke(script, values);
        // A method returning IEnumerator is a coroutine, so its result is started on the script
        // instead of being dropped; the script must then be a MonoBehaviour.
        if (result is System.Collections.IEnumerator routine) ((MonoBehaviour)script).StartCoroutine(routine);
    }

    object Convert(string arg, Type type)
    {
        // An argument shaped like Script.field, where Script names a component type in the scene,
        // is read with Value and passed as the object itself; otherwise only "true" gives true,
        // and other types use invariant-culture ChangeType, so "1.5" parses with a dot.
        if (arg.Contains('.') && char.IsLetter(arg[0]) && FindAll(arg.Substring(0, arg.IndexOf('.'))).Any()) return Value(arg);
        if (type == typeof(string)) return arg;
        if (type == typeof(bool)) return arg == "true";
        return System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
    }

    /// <summary>The value of Script.field, or of Script.list[n].</summary>
    public object Value(string path)
    {
        int dot = path.LastIndexOf('.');
        object script = Find(path.Substring(0, dot));
        // "list[2]" becomes ["list", "2"]: TrimEnd drops the closing bracket and Split separates
        // the index. GetField finds fields only, not properties.
        string[] field = path.Substring(dot + 1).TrimEnd(']').Split('[');
        object value = script.GetType().GetField(field[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(script);
        return field.Length > 1 ? ((System.Collections.IList)value)[int.Parse(field[1])] : value;
    }

    static IEnumerable<Component> FindAll(string typeName)
    {
        // Matches the simple type name across every object's components; active objects come
        // first, so [n] counts active matches before inactive ones.
        List<Component> all = EngineHost.Objects.SelectMany(EngineHost.Components).Where(c => c.GetType().Name == typeName).ToList();
        return all.Where(c => c.gameObject.activeInHierarchy).Concat(all.Where(c => !c.gameObject.activeInHierarchy));
    }

    Component Find(string name)
    {
        int index = 0;
        if (name.EndsWith("]"))
        {
            // "ChampsPanel[1]" gives index 1 and name "ChampsPanel"; without brackets the first
            // match is used.
            index = int.Parse(name.Substring(name.IndexOf('[') + 1).TrimEnd(']'));
            name = name.Substring(0, name.IndexOf('['));
        }
        return FindAll(name).ElementAt(index);
    }

    /// <summary>The texts of the active objects, the open message among them.</summary>
    public string Show()
    {
        StringBuilder screen = new StringBuilder();
        foreach (GameObject root in EngineHost.Objects.Where(g => g.transform.parent == null && g.activeInHierarchy))
            Show(root.transform, screen);
        return screen.ToString().TrimEnd();
    }

    static void Show(Transform t, StringBuilder screen)
    {
        if (!t.gameObject.activeSelf) return;
        // Children named with Panel or Pop get a bracketed heading, so output shows which open
        // panel or popup a text sits in; root objects get none.
        if (t.parent != null && (t.gameObject.name.EndsWith("Panel") || t.gameObject.name.EndsWith("Pop"))) screen.AppendLine("[" + t.gameObject.name + "]");
        foreach (Component c in EngineHost.Components(t.gameObject))
        {
            // Checked in this order; any other component gives null and prints nothing. Line
            // breaks become " / " so each text stays on one output line.
            string text = c is Text x ? x.text : c is TextMeshProUGUI m ? m.text : c is InputField f ? f.text
                : c is TextMeshPro p ? p.text : c is TextMesh mesh ? mesh.text : null;
            if (!string.IsNullOrEmpty(text)) screen.AppendLine(t.gameObject.name + ": " + text.Replace("\n", " / "));
        }
        foreach (Transform child in t) Show(child, screen);
    }
}
