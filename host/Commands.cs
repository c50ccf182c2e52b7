// The host's side of a session: Game starts the player on the game's scenes, Commands runs one
// command line (tap, click, key, wait, screen) between frames and prints what the screen shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The program's entry points, also for tests: Boot, then Run one command line at a time.
/// </summary>
public static class Game
{
    /// <summary>Every line the player printed since Boot: Debug.Log lines, exceptions, "OpenURL ...",
    /// Adjust events, "Quit".</summary>
    public static readonly List<string> Log = new List<string>();

    /// <summary>Where those lines also go as they happen (the program prints them).</summary>
    public static Action<string> Echo;

    /// <summary>
    /// A fresh start, as a new process: the engine, the server and the other stand-ins reset, the game's
    /// static state back to its initial values; then the scenes are registered and "intro" is loaded.
    /// Its first frame runs with the first command, so a test may set PlayerPrefs before it.
    /// </summary>
    public static void Boot()
    {
        ResetStatics(typeof(GameManager).Assembly);
        Player.Reset();
        GameSparks.Api.GameServer.Reset();
        GoogleMobileAds.Api.AdsStandIn.Reset();
        com.adjust.sdk.Adjust.TrackedEvents.Clear();
        UnityEngine.Purchasing.StoreStandIn.PayNext = false;
        Log.Clear();
        Player.Output = line =>
        {
            Log.Add(line);
            Echo?.Invoke(line);
        };
        Scenes.Register();
        SceneManager.LoadScene("intro");
    }

    /// <summary>Runs one command line; returns what it prints (the screen, a note or an error), or "".</summary>
    public static string Run(string commandLine) => Commands.Run(commandLine);

    /// <summary>What `screen` prints.</summary>
    public static string Screen() => Commands.Screen();

    static Dictionary<FieldInfo, object> initialStatics;

    /// <summary>Static fields of the game's classes back to what a new process starts with: the values
    /// their initializers gave, recorded on the first Boot.</summary>
    static void ResetStatics(Assembly assembly)
    {
        if (initialStatics != null)
        {
            foreach (var kv in initialStatics) kv.Key.SetValue(null, kv.Value);
            return;
        }
        initialStatics = new Dictionary<FieldInfo, object>();
        var types = assembly.GetTypes().Where(t => !t.ContainsGenericParameters).ToList();
        foreach (var t in assembly.GetTypes())
            for (var b = t.BaseType; b != null; b = b.BaseType)
                if (b.IsConstructedGenericType && b.Assembly == assembly && !types.Contains(b)) types.Add(b);
        foreach (var t in types)
        {
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsLiteral && !f.IsInitOnly) initialStatics[f] = f.GetValue(null);
        }
    }
}

public class CommandException : Exception
{
    public CommandException(string message) : base(message) { }
}

public static class Commands
{
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    public static string Run(string line)
    {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#")) return "";
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        try
        {
            switch (command)
            {
                case "tap":
                    return Tap(rest);
                case "click":
                    return Click(rest);
                case "key":
                    KeyCode key;
                    if (!Enum.TryParse(rest, true, out key)) throw new CommandException("no key " + rest);
                    Player.KeyDown(key);
                    Frame();
                    return "";
                case "wait":
                    float seconds;
                    if (!float.TryParse(rest, NumberStyles.Float, Invariant, out seconds)) throw new CommandException("wait SECONDS");
                    Wait(seconds);
                    return "";
                case "screen":
                    string screen = Screen();
                    Frame();
                    return screen;
                default:
                    throw new CommandException("unknown command " + command + " (tap, click, key, wait, screen)");
            }
        }
        catch (CommandException e)
        {
            Frame();
            return "error: " + e.Message;
        }
    }

    /// <summary>One frame. Frames run on game time; while a real download (the location lookup) is under
    /// way a frame also takes its time in real time, as on a device.</summary>
    public static void Frame()
    {
        if (Player.Downloading) System.Threading.Thread.Sleep((int)(Player.FrameTime * 1000));
        Player.Frame();
    }

    /// <summary>Frames for that much game time (at least one).</summary>
    public static void Wait(float seconds)
    {
        int frames = Math.Max(1, (int)Math.Ceiling(seconds / Player.FrameTime - 1e-3));
        for (int i = 0; i < frames; i++) Frame();
    }

    // ---- tap ----

    /// <summary>
    /// tap TARGET.Method [args]: presses the button whose OnClick is that handler (with that argument,
    /// when several are); a handler that no button of the scene is wired to is called as the press would.
    /// A settable property (a Toggle's isOn) is set.
    /// </summary>
    static string Tap(string text)
    {
        var m = Regex.Match(text, @"^(.+?)\.(\w+)(?:\s+(.*))?$");
        if (!m.Success) throw new CommandException("tap TARGET.Method [arg]");
        string method = m.Groups[2].Value;
        string[] args = SplitArgs(m.Groups[3].Value);
        Component target = ResolveTarget(m.Groups[1].Value, method);

        var wires = AllObjects(true).SelectMany(g => Comps(g).OfType<ButtonWire>())
            .Where(w => w.Target == target && w.Method == method && (args.Length == 0 || w.Arg == null || ArgMatches(w.Arg, string.Join(" ", args))))
            .ToList();
        string result = "";
        if (wires.Count == 0)
        {
            Call(target, method, args);
        }
        else
        {
            var wire = wires.FirstOrDefault(w => Pressable(w.gameObject) == null) ?? wires[0];
            string blocked = Pressable(wire.gameObject);
            if (blocked != null)
                result = Label(wire.gameObject) + " " + blocked;
            else
                Press(wire.GetComponent<Button>(), wire, args);
        }
        Frame();
        return result;
    }

    static string[] SplitArgs(string text)
    {
        var list = new List<string>();
        foreach (Match a in Regex.Matches(text ?? "", "\"([^\"]*)\"|(\\S+)"))
            list.Add(a.Groups[1].Success ? a.Groups[1].Value : a.Groups[2].Value);
        return list.ToArray();
    }

    static bool ArgMatches(string wired, string given) =>
        string.Equals(wired, given, StringComparison.OrdinalIgnoreCase) || string.Equals(wired, "[Panel] " + given, StringComparison.OrdinalIgnoreCase);

    /// <summary>Null when the button can be pressed, else why not.</summary>
    static string Pressable(GameObject button)
    {
        if (!button.activeInHierarchy) return "is not shown";
        for (var t = button.transform; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && (group.alpha <= 0 || !group.blocksRaycasts)) return "is not shown";
            if (group != null && group.enabled && !group.interactable) return "is not interactable";
        }
        var b = button.GetComponent<Button>();
        if (b == null || !b.enabled || !b.interactable) return "is not interactable";
        return null;
    }

    /// <summary>A press as the event system makes it: pointer down, then the click.</summary>
    static void Press(Button button, ButtonWire wire, string[] args)
    {
        foreach (var handler in Comps(button.gameObject).OfType<IPointerDownHandler>().ToList())
            Guard(() => handler.OnPointerDown(new PointerEventData()));
        wire.PressArgs = args;
        Guard(() => button.onClick.Invoke());
        wire.PressArgs = null;
    }

    static void Guard(Action action)
    {
        try { action(); }
        catch (CommandException) { throw; }
        catch (Exception e) { Report(e); }
    }

    static void Report(Exception e)
    {
        Player.Exceptions.Add(e);
        Player.Output?.Invoke(e.ToString());
    }

    /// <summary>A component type with one active instance, else the name of an active object (see
    /// FindObject) and its component that has the handler.</summary>
    static Component ResolveTarget(string target, string method)
    {
        Type type = FindType(target);
        if (type != null)
        {
            var found = AllObjects(false).SelectMany(Comps).Where(c => type.IsInstanceOfType(c)).ToList();
            if (found.Count == 1) return found[0];
            if (found.Count > 1) throw new CommandException("several active " + target + ": " + string.Join(", ", found.Select(c => Label(c.gameObject))) + "; tap one by its name");
        }
        GameObject go = FindObject(target);
        if (go == null) throw new CommandException(type != null ? "no active " + target : "no active object " + target);
        var component = Comps(go).FirstOrDefault(c => Members(c.GetType(), method).Any());
        if (component == null) throw new CommandException(Label(go) + " has no handler " + method);
        return component;
    }

    static Type FindType(string name)
    {
        foreach (var assembly in new[] { typeof(GameManager).Assembly, typeof(Button).Assembly })
            foreach (var t in assembly.GetExportedTypes())
                if (t.Name == name && typeof(Component).IsAssignableFrom(t)) return t;
        return null;
    }

    static IEnumerable<MemberInfo> Members(Type type, string name)
    {
        foreach (var m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            if (m.Name == name && !m.IsSpecialName) yield return m;
        var p = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public);
        if (p != null && p.CanWrite) yield return p;
    }

    /// <summary>Calls the public handler (or sets the property) with the arguments parsed to its
    /// parameters; the overload whose parameters the arguments fit is taken. Exceptions in the handler
    /// are printed and kept in Player.Exceptions, as the player does.</summary>
    public static void Call(Component target, string name, string[] args)
    {
        if (target == null) throw new CommandException("the target of " + name + " is gone");
        var members = Members(target.GetType(), name)
            .OrderBy(m => m is MethodInfo mi && mi.GetParameters().Any(p => p.ParameterType == typeof(string)) ? 1 : 0).ToList();
        foreach (var member in members)
        {
            if (member is PropertyInfo prop)
            {
                object value;
                if (args.Length == 1 && TryParse(args[0], prop.PropertyType, out value))
                {
                    Guard(() => prop.SetValue(target, value));
                    return;
                }
                continue;
            }
            var method = (MethodInfo)member;
            var ps = method.GetParameters();
            string[] given = ps.Length == 1 && args.Length > 1 ? new[] { string.Join(" ", args) } : args;
            if (given.Length > ps.Length || given.Length < ps.Count(p => !p.IsOptional)) continue;
            var values = new object[ps.Length];
            bool ok = true;
            for (int i = 0; i < ps.Length && ok; i++)
            {
                if (i < given.Length) ok = TryParse(given[i], ps[i].ParameterType, out values[i]);
                else values[i] = ps[i].DefaultValue;
            }
            if (!ok) continue;
            try { method.Invoke(target, values); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            return;
        }
        throw new CommandException(Label(target.gameObject) + "." + name + " does not take (" + string.Join(" ", args) + "): "
            + string.Join("; ", members.Select(m => m is MethodInfo mi ? name + "(" + string.Join(", ", mi.GetParameters().Select(p => p.ParameterType.Name)) + ")" : name + " = value")));
    }

    static bool TryParse(string s, Type type, out object value)
    {
        value = null;
        if (type == typeof(string)) { value = s; return true; }
        if (type == typeof(bool)) { bool b; if (bool.TryParse(s, out b)) { value = b; return true; } return false; }
        if (type == typeof(int)) { int i; if (int.TryParse(s, NumberStyles.Integer, Invariant, out i)) { value = i; return true; } return false; }
        if (type == typeof(float)) { float f; if (float.TryParse(s, NumberStyles.Float, Invariant, out f)) { value = f; return true; } return false; }
        if (type == typeof(double)) { double d; if (double.TryParse(s, NumberStyles.Float, Invariant, out d)) { value = d; return true; } return false; }
        if (type.IsEnum)
        {
            object e;
            if (Enum.TryParse(type, s, true, out e) && Enum.IsDefined(type, e)) { value = e; return true; }
            return false;
        }
        if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
        {
            var go = FindObject(s);
            value = go == null ? null : type == typeof(GameObject) ? (object)go : go.GetComponent(type);
            return value != null;
        }
        return false;
    }

    // ---- click ----

    /// <summary>click NAME: the mouse pressed at the object's world position for one frame, then released.</summary>
    static string Click(string name)
    {
        GameObject go = FindObject(name);
        if (go == null) throw new CommandException("no active object " + name);
        Vector3 p = go.transform.position;
        var hits = Physics2D.RaycastAll(p, new Vector2(0, 0));
        string note = "";
        if (hits.Length > 0 && !Related(hits[0].transform.gameObject, go))
            note = "(the press lands on " + Label(hits[0].transform.gameObject) + ")";
        Player.MouseDown(p);
        Frame();
        Player.MouseUp();
        Frame();
        return note;
    }

    static bool Related(GameObject a, GameObject b)
    {
        for (var t = a.transform; t != null; t = t.parent) if (t.gameObject == b) return true;
        for (var t = b.transform; t != null; t = t.parent) if (t.gameObject == a) return true;
        return false;
    }

    // ---- objects and names ----

    /// <summary>The scene's objects (DontDestroyOnLoad ones too) in hierarchy order.</summary>
    public static List<GameObject> AllObjects(bool includeInactive)
    {
        var list = new List<GameObject>();
        void Walk(Transform t)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.Add(t.gameObject);
            foreach (Transform c in t) Walk(c);
        }
        foreach (var root in Player.Roots()) Walk(root.transform);
        return list;
    }

    /// <summary>The components on this object (not its children).</summary>
    public static IEnumerable<Component> Comps(GameObject g) => g.GetComponentsInChildren<Component>(true).Where(c => c.gameObject == g);

    static string BaseName(GameObject g) => g.name.EndsWith("(Clone)") ? g.name.Substring(0, g.name.Length - 7) : g.name;

    /// <summary>The name `screen` shows: without "(Clone)", with #n (from 1, in hierarchy order) when
    /// several objects of that name are shown (for an object not shown: several active ones).</summary>
    public static string Label(GameObject g)
    {
        string name = BaseName(g);
        var same = Named(name, Shown(g));
        return same.Count > 1 && same.Contains(g) ? name + "#" + (same.IndexOf(g) + 1) : name;
    }

    static List<GameObject> Named(string name, bool shownOnly) =>
        AllObjects(false).Where(o => (o.name == name || BaseName(o) == name) && (!shownOnly || Shown(o))).ToList();

    /// <summary>An active object by name ("Name", "Name(Clone)", "Name#n" as `screen` numbers it, or a panel
    /// without its "[Panel] " prefix); with several of that name and no #n, the first one shown.</summary>
    public static GameObject FindObject(string name)
    {
        name = name.Trim();
        int index = 0;
        var m = Regex.Match(name, @"^(.*)#(\d+)$");
        if (m.Success) { name = m.Groups[1].Value; index = int.Parse(m.Groups[2].Value, Invariant); }
        var active = Named(name, false);
        if (active.Count == 0) active = AllObjects(false).Where(o => o.name == "[Panel] " + name).ToList();
        var shown = active.Where(Shown).ToList();
        if (index > 0) return index <= shown.Count ? shown[index - 1] : index <= active.Count ? active[index - 1] : null;
        return shown.FirstOrDefault() ?? active.FirstOrDefault();
    }

    /// <summary>Active and not under a CanvasGroup that is faded out (a closed panel, the closed dialog).</summary>
    static bool Shown(GameObject g)
    {
        if (!g.activeInHierarchy) return false;
        for (var t = g.transform; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && group.alpha <= 0) return false;
        }
        return true;
    }

    // ---- screen ----

    /// <summary>The open panels, the dialog, the texts shown (by object name), bars, counters, the buttons
    /// shown and the objects a click can hit.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        var shown = AllObjects(false).Where(Shown).ToList();
        sb.AppendLine("== " + SceneManager.GetActiveScene().name + ", " + Time.time.ToString("0.0", Invariant) + " s ==");

        if (PanelManager.ins != null)
        {
            var panels = shown.Select(g => g.GetComponent<Panel>()).Where(p => p != null && p.Group != null && p.Group.alpha > 0)
                .Select(p => p.name + (p == PanelManager.ins.CurrentPanel ? " (current)" : ""));
            sb.AppendLine("Panels: " + string.Join(", ", panels));
        }

        if (DialogBox.ins != null && DialogBox.ins.IsDisplaying)
        {
            var d = DialogBox.ins;
            sb.AppendLine("Dialog: " + Flat(d.TextTitle.text) + " | " + Flat(d.TextInfo.text)
                + (d.ConfirmButton.gameObject.activeSelf ? " [" + d.TextConfirm.text + "]" : "")
                + (d.CancelButton.gameObject.activeSelf ? " [" + d.TextCancel.text + "]" : ""));
        }

        var texts = shown.SelectMany(g => Comps(g).OfType<TMP_Text>()).Where(t => t.enabled && !string.IsNullOrWhiteSpace(t.text)
            && !(t.gameObject == DialogBox.ins?.gameObject || (DialogBox.ins != null && Related(t.gameObject, DialogBox.ins.gameObject)))).ToList();
        // One line per text; texts whose name several objects share go on one line per parent.
        var counts = texts.GroupBy(t => BaseName(t.gameObject)).ToDictionary(g => g.Key, g => g.Count());
        sb.AppendLine("Texts:");
        var lines = new List<KeyValuePair<string, List<string>>>();
        foreach (var t in texts)
        {
            string name = BaseName(t.gameObject);
            if (counts[name] > 1 && t.transform.parent != null)
            {
                string owner = Label(t.transform.parent.gameObject);
                var line = lines.FirstOrDefault(l => l.Key == owner);
                if (line.Key == null) lines.Add(line = new KeyValuePair<string, List<string>>(owner, new List<string>()));
                line.Value.Add(name + "=" + Flat(t.text));
            }
            else lines.Add(new KeyValuePair<string, List<string>>(name, new List<string> { Flat(t.text) }));
        }
        foreach (var l in lines) sb.AppendLine("  " + l.Key + ": " + string.Join(" | ", l.Value));

        var bars = new List<string>();
        foreach (var g in shown)
        {
            var bar = g.GetComponent<UIProgressBar>();
            if (bar != null && bar.ProgressBar != null)
                bars.Add(Label(g) + " " + bar.ProgressBar.value.ToString("0", Invariant) + "/" + bar.ProgressBar.maxValue.ToString("0", Invariant));
            var slider = g.GetComponent<Slider>();
            if (slider != null && g.GetComponentInParent<UIProgressBar>() == null)
                bars.Add(Label(g.transform.parent != null ? g.transform.parent.gameObject : g) + " " + slider.value.ToString("0", Invariant) + "/" + slider.maxValue.ToString("0", Invariant));
            var quest = g.GetComponent<UIQuestBar>();
            if (quest != null && quest.ProgressFill != null) bars.Add(Label(g) + " fill " + quest.ProgressFill.fillAmount.ToString("0.00", Invariant));
            var timer = g.GetComponent<UITimer>();
            if (timer != null && timer.TimerInnerRing != null) bars.Add(Label(g) + " fill " + timer.TimerInnerRing.fillAmount.ToString("0.00", Invariant));
        }
        if (bars.Count > 0) sb.AppendLine("Bars: " + string.Join(", ", bars));

        if (GameDB.ins != null)
            sb.AppendLine("Counters: gems " + GameDB.ins.Currency1 + ", materials " + GameDB.ins.CraftingMat1 + "/" + GameDB.ins.CraftingMat2 + "/" + GameDB.ins.CraftingMat3);
        if (Player.Labels.Count > 0) sb.AppendLine("Labels: " + string.Join(", ", Player.Labels));

        // What each mage wears: the sprite on each of its parts, the battle mages under their controller's name.
        foreach (var mage in shown.Select(g => g.GetComponent<MageSetup>()).Where(m => m != null))
        {
            var owner = mage.GetComponentInParent<AnimationController>();
            var parts = mage.GetComponentsInChildren<SpriteRenderer>().Where(r => r.sprite != null).Select(r => r.name + "=" + r.sprite.name);
            sb.AppendLine("Mage " + Label(owner != null ? owner.gameObject : mage.gameObject) + ": " + string.Join(", ", parts));
        }

        var buttons = shown.Where(g => g.GetComponent<Button>() != null && g.GetComponent<ButtonWire>() != null)
            .Select(g => Label(g) + (Pressable(g) == null ? "" : " (off)"));
        sb.AppendLine("Buttons: " + string.Join(", ", buttons));

        var clickable = shown.Where(g => Comps(g).OfType<Collider2D>().Any(c => c.enabled)).Select(Label);
        sb.Append("Clickable: " + string.Join(", ", clickable));
        return sb.ToString();
    }

    static string Flat(string s) => s.Replace("\r", "").Replace("\n", " / ");
}
