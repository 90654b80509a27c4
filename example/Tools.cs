using UnityEngine;

public static partial class Scenes
{
    public static void BuildInstructor() { }
    public static void BuildSandbox() { }
    public static void BuildDemo() { }
}
