/*
 * Two event payloads: one for a boat capsizing, one for a boat passing a track element.
 */
using UnityEngine;

public class CapsizedEvent : GameEvent
{
    public STDBoatController boatController;
}

public class CheckpointTriggeredEvent : GameEvent
{
    public STBTrackElement trackElement;
    public STDBoatController boatController;
}
