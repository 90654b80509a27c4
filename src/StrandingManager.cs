/*
 * Counts down for each boat while the terrain under it is above the water height, and raises a
 * PlayerStrandedEvent once two seconds have passed; the countdown resets whenever the boat is over
 * water.
 */
using System.Collections.Generic;
using UnityEngine;

public class StrandingManager : MonoBehaviour
{
	public class PlayerStrandedEvent : GameEvent
	{
		public STDBoatController boatController;
	}


	private const float TIME_BEFORE_CONSIDERED_STRANDED = 2f;
	/// <summary>
	/// Indexed by each boat's position in the race manager's list; Start fills 8 slots.
	/// </summary>
	private List<float> playerStrandedTimeLeft = new List<float>(8);

	private Terrain t;

	void Start()
	{
		t = FindObjectOfType<Terrain>();
		for (var i = 0; i < 8; i++) {
			playerStrandedTimeLeft.Add(TIME_BEFORE_CONSIDERED_STRANDED);
		}
	}

	void FixedUpdate()
	{
		var raceManager = STBRaceManager.instance;
		var waterController = WaterController.current;
		if (raceManager == null || t == null || waterController == null) return;

		var raceState = raceManager.GetRaceState();
		if (raceState == STBRaceManager.RACE_STATE.PRE) return;
		
		var boatControllers = raceManager.GetAllBoatControllers();
		for (var i = 0; i < boatControllers.Count; i++) {
			var boatController = boatControllers[i];

			// Stranding
			if (t.SampleHeight(boatController.transform.position) > waterController.waterHeightOffset) {
				playerStrandedTimeLeft[i] -= Time.deltaTime;
			} else {
				playerStrandedTimeLeft[i] = TIME_BEFORE_CONSIDERED_STRANDED;
			}

			// Once the countdown is reached, the event is raised on every step until the boat is
			// back over water and the timer resets.
			if (playerStrandedTimeLeft[i] <= 0f) {
				var e = new PlayerStrandedEvent();
				e.boatController = boatController;
				Events.instance.Raise(e);	
			}
		}
	}
}
