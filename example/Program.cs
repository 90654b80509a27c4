/*
 * Runs the game from the command line. Main drops the --fast and --editor flags wherever they
 * stand, registers the scenes, loads the scene named by the first remaining argument and hands
 * each later argument to Run. Run picks an action by the step's shape or prefix, and feeds frames,
 * keys, axes, touches, clicks and text to Host and the event system. Named and Dump serve the
 * steps that address an object by name, and Show turns values into one line of text for Dump. Main
 * returns 1 when no scene is named, otherwise 0.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The start: builds the scenes, loads the one asked for and runs the steps given.
// dotnet run --project example -- [--fast] [--editor] <Scene> [step ...]
public static class Program
{
    public static int Main(string[] args)
    {
        // The invariant culture keeps float parsing and the Vector3 text in dumps on a dot decimal
        // separator, whatever the machine's locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var rest = args.Where(a => a != "--fast" && a != "--editor").ToList();
        if (rest.Count == 0)
        {
            Console.WriteLine("usage: [--fast] [--editor] <Scene> [N | +Key | -Key | click:Name | select:Name | gui:Label | set:Name=Text | axis:Name=V | touch:I:Phase:X,Y | dump:Name ...]");
            return 1;
        }
        Scenes.Register();
        // Preferences outlive a start, as the engine keeps them.
        Host.prefsPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RaftRace", "prefs.txt");
        Host.realTime = !args.Contains("--fast");
        Host.isEditor = args.Contains("--editor");
        Host.LoadScene(rest[0]);
        foreach (var step in rest.Skip(1))
        {
            // Once the game asks to quit, the later steps are skipped, but the preferences are
            // still saved and 0 is returned.
            if (Host.quitRequested) break;
            // As the engine's event system does, an exception from the game's handlers is logged
            // and the steps go on.
            try { Run(step); }
            catch (Exception e) { Debug.LogException(e); }
        }
        // The engine saves the preferences when the game quits.
        PlayerPrefs.Save();
        return 0;
    }

    public static void Run(string step)
    {
        // Arg is everything after the first colon: "touch:0:Began:10,20" yields "0:Began:10,20".
        // For set and axis steps the split at '=' is limited to two parts, so "set:Address=a=b"
        // writes "a=b".
        string Arg() => step.Substring(step.IndexOf(':') + 1);
        // Numbers are tried first, so "-5" is a frame count and not a key release; "+Space"
        // presses a key and "-Space" releases it. A bad key or phase name throws, and Main logs
        // the error.
        if (int.TryParse(step, out int frames)) Host.Step(frames);
        else if (step[0] == '+' || step[0] == '-') Host.SetKey(Enum.Parse<KeyCode>(step.Substring(1)), step[0] == '+');
        else if (step.StartsWith("click:")) Named(Arg())?.GetComponent<Button>().onClick.Invoke();
        else if (step.StartsWith("select:")) EventSystem.current.SetSelectedGameObject(Named(Arg()));
        else if (step.StartsWith("gui:")) Host.ClickGui(Arg());
        else if (step.StartsWith("set:")) { var kv = Arg().Split('=', 2); Named(kv[0]).GetComponent<InputField>().text = kv[1]; }
        else if (step.StartsWith("axis:")) { var kv = Arg().Split('=', 2); Host.SetAxis(kv[0], float.Parse(kv[1], CultureInfo.InvariantCulture)); }
        else if (step.StartsWith("touch:"))
        {
            // The parts are the touch id, a TouchPhase name and "X,Y", with both coordinates
            // parsed invariantly.
            var p = Arg().Split(':');
            var xy = p[2].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            Host.SetTouch(int.Parse(p[0]), Enum.Parse<TouchPhase>(p[1]), new Vector2(xy[0], xy[1]));
        }
        else if (step.StartsWith("dump:")) Dump(Named(Arg()));
        else Console.WriteLine("unknown step: " + step);
    }

    /// <summary>
    /// GameObject.Find sees only active objects. An inactive object is reported here and null is
    /// returned, so a click step on it does nothing.
    /// </summary>
    static GameObject Named(string name)
    {
        var go = GameObject.Find(name);
        if (go == null) Console.WriteLine("no active object named " + name);
        return go;
    }

    static void Dump(GameObject go)
    {
        if (go == null) return;
        var t = go.transform;
        Console.WriteLine($"[dump] {Host.PathOf(go)} position {t.position} rotation {t.eulerAngles} active {go.activeInHierarchy}");
        foreach (var c in go.GetComponents<Component>())
        {
            if (c is Transform) continue;
            Console.WriteLine("  " + c.GetType().Name);
            // Only public instance fields come out here. Rigidbody, UI and Camera state sits in
            // properties, so the lines below print chosen ones by hand.
            foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                Console.WriteLine("    " + f.Name + " = " + Show(f.GetValue(c)));
            if (c is Rigidbody rb) Console.WriteLine($"    mass = {rb.mass}\n    centerOfMass = {rb.centerOfMass}\n    velocity = {rb.velocity}");
            // The namespace must equal UnityEngine.UI exactly, so the UnityEngine.UI.Extensions
            // types are passed over. GetProperty gives null for a name a type lacks, and that name
            // is skipped.
            foreach (var p in new[] { "isOn", "value", "text", "fillAmount", "sprite" })
                if (c.GetType().Namespace == "UnityEngine.UI" && c.GetType().GetProperty(p) is PropertyInfo pi) Console.WriteLine("    " + p + " = " + Show(pi.GetValue(c)));
            if (c is Camera cam) Console.WriteLine($"    pixelRect = {cam.pixelRect}\n    rect = {cam.rect}");
        }
    }

    static string Show(object v, int depth = 0)
    {
        var type = v?.GetType();
        // Only at the top level is a plain class object from outside the Unity and System
        // namespaces opened into {name=value, ...}. Its fields print at depth 1 and so fall back
        // to ToString. Structs such as Vector3 fail IsClass and use ToString as well.
        if (depth == 0 && type != null && type.IsClass && !(v is UnityEngine.Object) && !(v is string) && !(v is System.Collections.IEnumerable) && !(type.Namespace ?? "").StartsWith("UnityEngine") && !(type.Namespace ?? "").StartsWith("System"))
            return "{" + string.Join(", ", type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => f.Name + "=" + Show(f.GetValue(v), 1))) + "}";
        // Unity's overloaded == reports a destroyed object as null.
        if (v is UnityEngine.Object o) return o == null ? "null" : o.name;
        if (v is string s) return s.Replace("\n", "\\n");
        if (v is System.Collections.IEnumerable e && !(v is string))
        {
            var items = e.Cast<object>().Select(x => Show(x, depth)).ToList();
            // At most 40 items are printed, so a 45-item list shows 40 and then ", ...". Items
            // keep the caller's depth.
            return "[" + string.Join(", ", items.Take(40)) + (items.Count > 40 ? ", ..." : "") + "]";
        }
        return v?.ToString() ?? "null";
    }
}
