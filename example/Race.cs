using UnityEngine;

public static partial class Scenes
{
    public static void BuildHarbour() { }
    public static void BuildRace() { }
    public static void BuildDragRace() { }
}
