/*
 * Applies power-ups to the boat: crow and catamaran show their visuals with a bounce scale-in, and
 * catamaran also switches the stability display and plays activate and deactivate UI sounds.
 * Catamaran lasts for GameConfig's catamaranTime and is counted down in FixedUpdate. In instructor
 * mode the timer is not decremented, and each activation turns catamaran on or off instead. After
 * any activation, the current vessel name is read back from the stability display.
 */
using UnityEngine;
using Prime31.ZestKit;

public class BoatPowers : MonoBehaviour {
    public enum POWER_UP
    {
        SPEED_BOOST,
        WIDEN,
        CATAMARAN,
        CROW
    }
	public STBPlayerStabilityUI curveDisplay;
	[Header("Boat Settings")]
	public Rigidbody boatRigidbody;
	private float defaultRigidbodyForce = 4000000f;
	private string defaultDatabaseName = "Boat_Fishing";
	private float defaultPropellerMinYaw = -15f;
	private float defaultPropellerMaxYaw = -15f;

	[Header("Widen")]
	public GameObject widenVisuals;
	public float widenMassModifier;
	public string widenDatabaseName;

	[Header("Widen")]
	public GameObject crowVisuals;
	public string crowDatabaseName;

	[Header("Catamaran")]
	public GameObject catamaranVisuals;
	public string catamaranDatabaseName;

	string currentDatabaseName = "Boat_Fishing";
	private float catamaranTimeLeft = 0;
	STDBoatController boatController;

    private void Start()
    {
		// Both visuals start hidden and the display is told catamaran is off, which matches
		// catamaranTimeLeft starting at 0.
		crowVisuals.SetActive(false);
		catamaranVisuals.SetActive(false);

		curveDisplay.OnPowerUpChangeCatamaran(false);

		boatController = GetComponent<STDBoatController>();
    }

    public void Activate(POWER_UP powerUp)
    {
        if (powerUp == POWER_UP.WIDEN)
		{
		}
        else if (powerUp == POWER_UP.CROW)
		{
			crowVisuals.gameObject.SetActive(true);
			// Scales from twice the normal size back to the current local scale over half a
			// second.
			Prime31.ZestKit.ZestKitExtensions2.ZKlocalScaleFrom(crowVisuals.transform, Vector3.one*2, 0.5f).setEaseType(EaseType.BounceInOut).start();
		}
        else if (powerUp == POWER_UP.CATAMARAN)
		{
			// In instructor mode an activation enables catamaran when it is inactive and disables
			// it when it is active; outside that mode every activation enables it again and
			// restarts the timer.
			if(GameConfig.instance.raftRace.instructorModeEnabled && catamaranTimeLeft <= 0)
			{
				EnableCatamaran();
			}
			else if(!GameConfig.instance.raftRace.instructorModeEnabled)
			{
				EnableCatamaran();
			}
			else if(GameConfig.instance.raftRace.instructorModeEnabled && catamaranTimeLeft > 0)
			{
				DisableCatamaran();
				// Cleared so that the next activation in instructor mode enables catamaran rather
				// than disabling it again.
				catamaranTimeLeft = 0;
			}
		}

		// Read after OnPowerUpChangeCatamaran may have run, so it reflects the display's vessel
		// after this activation.
		currentDatabaseName = curveDisplay.databaseVesselName;
    }

    private void DisableCatamaran()
    {
		catamaranVisuals.gameObject.SetActive(false);
		curveDisplay.OnPowerUpChangeCatamaran(false);
		AudioManager.instance.PlaySoundUI(AudioDatabase.instance.powerUpCatamaranDeactivate);
    }

    private void EnableCatamaran()
    {
		catamaranVisuals.gameObject.SetActive(true);
		Prime31.ZestKit.ZestKitExtensions2.ZKlocalScaleFrom(catamaranVisuals.transform, Vector3.one*2, 0.5f).setEaseType(EaseType.BounceInOut).start();
		catamaranTimeLeft = GameConfig.instance.raftRace.catamaranTime;
		curveDisplay.OnPowerUpChangeCatamaran(true);
		AudioManager.instance.PlaySoundUI(AudioDatabase.instance.powerUpCatamaranActivate);
    }

	void FixedUpdate()
	{
		if(catamaranTimeLeft > 0)
		{
			if(!GameConfig.instance.raftRace.instructorModeEnabled)
			{
				// Uses the fixed step, so a catamaranTime of 10 lasts 10 seconds of simulated time
				// whatever the frame rate.
				catamaranTimeLeft -= Time.fixedDeltaTime;
			}

			// Outside instructor mode this fires on the first fixed step that brings the time to
			// zero or below.
			if(catamaranTimeLeft <= 0)
			{
				DisableCatamaran();
			}
		}
	}
}
