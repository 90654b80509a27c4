using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One engine world per process: every test starts from a fresh one with the example's scenes,
// and reads what the stand-in printed.
public abstract class Game
{
    protected readonly List<string> output = new List<string>();

    protected Game()
    {
        Scenes.Register();
        Host.output = output.Add;
    }

    protected void Load(string scene, int frames = 1) { Host.LoadScene(scene); Host.Step(frames); }
    protected void Frames(int n) => Host.Step(n);
    protected void Key(KeyCode key, bool down) => Host.SetKey(key, down);
    protected void Hold(KeyCode key, int frames) { Key(key, true); Frames(frames); Key(key, false); Frames(1); }
    protected bool Printed(string text) => output.Any(l => l.Contains(text));
    protected static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
    protected static GameObject Named(string name) => GameObject.Find(name);

    // Starts a stand-in server from stubs/ (StabilityEngine, Relay) on a port; killed by Dispose.
    protected static System.Diagnostics.Process StartServer(string project, int port)
    {
        var dir = new System.IO.DirectoryInfo(System.AppContext.BaseDirectory);
        while (!System.IO.Directory.Exists(System.IO.Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent;
        var dll = System.IO.Path.Combine(dir.FullName, "stubs", project, "bin", "Debug", "net10.0", project + ".dll");
        var info = new System.Diagnostics.ProcessStartInfo("dotnet", $"\"{dll}\" {port}") { RedirectStandardOutput = true };
        var process = System.Diagnostics.Process.Start(info);
        process.StandardOutput.ReadLine();
        return process;
    }
}
