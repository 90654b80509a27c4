/*
 * Drives a physics boat from a BoatInput on each fixed step. Thrust is rotated by a
 * speed-dependent propeller yaw, dropped when the propeller is out of the water, scaled by roll
 * and applied at the propeller point, while steering torque grows with speed. A boat-slot setting
 * picks what the boost input does: a fuel-costing impulse or a catamaran visuals toggle. Fuel is
 * counted in coin steps; ApplyFuel rounds it, throws coin objects when fuel is spent and starts
 * UpdateCrow, which tweens the crow visuals to show the level. Start must run before FixedUpdate,
 * since it fills allWaves, the audio source and the crow origin.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;


public class STDBoatController : MonoBehaviour
{
	/// <summary>
	/// Set from code only, not the inspector; it multiplies thrust on top of force.
	/// </summary>
	[System.NonSerialized]
	public float forceMultiplier = 1f;

	public Rigidbody boatRigidbody;
	public readonly Vector3 boostForceOffset = new Vector3( 0, 0.25f, 0);
	public float coastingRudderAmount = 0.05f;
	public float force;
	public float boostForce = 10000f;
	public BoatInput input = new BoatInput();
	/// <summary>
	/// Thrust is applied here, and FixedUpdate moves this point's y to the centre-of-mass height on
	/// each step.
	/// </summary>
	public Vector3 forceOrigin => propellerLocation.localPosition;
	public AnimationCurve rudderResponse = new AnimationCurve();
	public float fullAheadSpeed;
	public Transform rudderTransform;
	public Transform propellerLocation;
	public Transform propellerShaftVisual;
	private const float propellerShaftMaxRotationSpeed = 720f;
	public float propellerMinYaw;
	public float propellerMaxYaw;
	public TrailRenderer[] trailRenderers;
	private const float PROPELLER_WATERLINE_MARGIN = 1.5f;
	public BoatPowers powers;
	[NonSerialized]
	public float availableFuel;
	public const float coinsPerFuel = 10f;
	/// <summary>
	/// One coin is 0.1 fuel and fuel runs from 0 to 1, so a full tank is ten coins.
	/// </summary>
	public const float fuelPerCoin = 1f / coinsPerFuel;
	private Vector3 originalCrowPosition;
	private const float CROW_EMPTY_Y_OFFSET = 3.95f;
	public GameObject disposeCoinPrefab;
	[Serializable]
	public class BoatInput
	{
		public Vector2 axis;
		public bool boost;
		public int playerIndex;
		public bool horn;
	}

	/// <summary>
	/// Coins thrown by ApplyFuel are kept here until they fall below y -5, when FixedUpdate
	/// destroys them.
	/// </summary>
	private List<GameObject> disposedCoins = new List<GameObject>(20);



	public AnimationCurve forceRollMultiplier = new AnimationCurve();

	private List<Wave> allWaves;

	private AudioSource engineAudioSource;

	void OnDrawGizmos()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireSphere(forceOrigin, 0.1f);
		Gizmos.DrawWireCube(boatRigidbody.centerOfMass, Vector3.one * 0.1f);
	}

	void Start() {
		powers = GetComponent<BoatPowers>();
		engineAudioSource = GetComponentInChildren<AudioSource>();
		engineAudioSource.clip = AudioDatabase.instance.boatEngine.audioClips[0];
		engineAudioSource.Play();
		allWaves = new List<Wave>(FindObjectsOfType<Wave>());
		originalCrowPosition = powers.crowVisuals.transform.localPosition;
		// Starting fuel: from 0 it rounds to 4 coin steps, 0.4, and no coins are thrown because
		// the amount is positive.
		ApplyFuel(0.4f);
	}

	[Header("DEBUG READOUTS")]
	public float normalizedSpeed;
	public float rollMultiplier;

	void LateUpdate()
	{
		// debug stuff
		if (Input.GetKeyUp(KeyCode.F1)) {
			ApplyFuel(fuelPerCoin);
		}
	}
	
	private float engineMinPitch = 0.5f;
	private float engineMaxPitch = 1.25f;

	void FixedUpdate()
	{

		// This is 1 at fullAheadSpeed and can exceed 1; it also drives trail brightness and engine
		// pitch.
		normalizedSpeed = boatRigidbody.velocity.magnitude / fullAheadSpeed;

		foreach (var trails in trailRenderers) {
			var block = new MaterialPropertyBlock();
			block.SetColor("_Color", Color.Lerp(Color.black, Color.white, normalizedSpeed));
			trails.SetPropertyBlock(block);
		}

		propellerLocation.localPosition = new Vector3( propellerLocation.localPosition.x, boatRigidbody.centerOfMass.y, propellerLocation.localPosition.z );

		// Horizontal input is negated before it feeds both the rudder yaw and the steering torque.
		Vector2 controlAxis = new Vector2(-input.axis.x, input.axis.y);

		float isRudderTurning = rudderResponse.Evaluate( normalizedSpeed ) * controlAxis.x;
		// Maps a rudder value of -1..1 to 0..1, so -1 gives propellerMinYaw, 0 the midpoint and 1
		// propellerMaxYaw; with yaws of -30 and 30, a rudder value of 0.5 gives a yaw of 15.
		float propellerYaw = Mathf.Lerp( propellerMinYaw, propellerMaxYaw, ( isRudderTurning + 1 ) / 2 );
		Vector3 f = (Quaternion.Euler( 0, propellerYaw, 0 ) * ( Vector3.forward * ( controlAxis.y * force * forceMultiplier ) )) * Time.fixedDeltaTime;
		
		bool isNearWave = false;
		for (int i = 0; i < allWaves.Count; i++) {
			// A propeller within a wave's x scale of the wave's centre counts as in water, even
			// when it is higher than the waterline test below allows.
			if (Vector3.Distance(propellerLocation.position, allWaves[i].transform.position) < allWaves[i].transform.localScale.x) {
				isNearWave = true;
				break;
			}	
		}

		
		// If the propeller is above the waterline
		bool isPropellerAboveWater = !isNearWave && propellerLocation.transform.position.y > (WaterController.current.waterHeightOffset + PROPELLER_WATERLINE_MARGIN);
		// Zero thrust also makes the later force block skip.
		if (isPropellerAboveWater) {
			f = Vector3.zero;
		}

		propellerShaftVisual.Rotate(0f, propellerShaftMaxRotationSpeed * controlAxis.y * Time.deltaTime, 0f);
		
		// Steer while the propeller is in the water
		if (!isPropellerAboveWater) {
			Vector3 v = boatRigidbody.velocity;
			// Torque scales with current speed, so a stopped boat cannot turn in place.
			boatRigidbody.AddRelativeTorque( new Vector3( 0, - controlAxis.x, 0) * Time.fixedDeltaTime * v.magnitude * coastingRudderAmount, ForceMode.Acceleration);
		}
		
		var forceToApply = transform.TransformDirection(f);
		
		// Thrust is only applied while the boat is upright, with its up vector pointing above
		// horizontal.
		if (f.magnitude > 0f && transform.up.y > 0f) {
			// calculate rollMultiplier
			var z = transform.eulerAngles.z;
			if (z > 180f) {
				// Maps 0..360 to -180..180 so the curve sees signed roll; 350 becomes -10.
				z -= 360f;
			}
			rollMultiplier = forceRollMultiplier.Evaluate(z);
			forceToApply *= rollMultiplier;
			boatRigidbody.AddForceAtPosition(forceToApply, transform.TransformPoint(forceOrigin), ForceMode.Force);
		}

		rudderTransform.localEulerAngles =  new Vector3( 0, propellerYaw, 0 );
		propellerLocation.LookAt( propellerLocation.position + forceToApply );
		propellerLocation.localScale = Vector3.one * Mathf.Abs( controlAxis.y );

		// Either the player index or one shared ability index chooses what boost does.
		var boatSlot = GameConfig.instance.raftRace.abilityBasedOnPlayerNumber ? input.playerIndex : GameConfig.instance.raftRace.abilityIndex;

		// Boost needs at least one coin of fuel, 0.1, and each boost impulse spends exactly one
		// coin.
		if (input.boost && availableFuel >= fuelPerCoin) {
			
			if (boatSlot == 0) {
				Vector3 f2 = Quaternion.Euler( 0, propellerYaw, 0 ) * ( Vector3.forward * -boostForce );
				boatRigidbody.AddForceAtPosition( transform.TransformDirection(f2), transform.TransformPoint(forceOrigin + boostForceOffset), ForceMode.Impulse );
				ApplyFuel(-fuelPerCoin);
				AudioManager.instance.PlaySoundUI(AudioDatabase.instance.powerUpBoostUse);
			}
			else if (boatSlot == 1) {
				powers.catamaranVisuals.SetActive(!powers.catamaranVisuals.activeSelf);
				// Toggling halves the thrust while the catamaran visuals are shown.
				force = powers.catamaranVisuals.activeSelf ? 3000000 : 6000000;
			}
		}

		// With slot -1, the boost flag stays set between steps.
		if (boatSlot != -1) {
			input.boost = false;
		}

		for (var i = disposedCoins.Count - 1; i >= 0; i--) {
			var disposedCoin = disposedCoins[i];
			if (disposedCoin.transform.position.y < -5f) {
				Destroy(disposedCoin);
				disposedCoins.RemoveAt(i);
			}
		}

		// Pitch runs from 0.5 at rest to 1.25 at fullAheadSpeed, and goes higher beyond that
		// speed.
		engineAudioSource.pitch = engineMinPitch + Mathf.Abs(normalizedSpeed) * (engineMaxPitch - engineMinPitch);

		if (input.horn) {
			// Even player indexes use the main horn and odd ones the alternative; without a race
			// manager, index 0 is used. The flag is then cleared, so one press plays once.
			if ((STBRaceManager.instance ? STBRaceManager.instance.GetPlayerIndex(this) : 0) % 2 == 0) {
				AudioDatabase.instance.boatHorn.PlayUI();
			} else {
				AudioDatabase.instance.boatHornAlt.PlayUI();
			}
			input.horn = false;
		}
	}

	public void ApplyFuel(float fuelAddition) {
		// Fuel is snapped to whole coins and clamped to 0..1; for example, 0.4 minus 0.1 gives 3
		// steps, which is 0.3.
		availableFuel = Mathf.Clamp01(Mathf.Round((availableFuel + fuelAddition) / fuelPerCoin) * fuelPerCoin);
		
		if (fuelAddition < 0f) {
			// Throws one coin per coin of fuel spent; -0.1 gives ceil(-1) = -1, so one coin.
			var disposedCoinCount = Mathf.Abs(Mathf.Ceil(fuelAddition * coinsPerFuel));
			for (int i = 0; i < disposedCoinCount; i++) {
				var newCoin = Instantiate(disposeCoinPrefab, powers.crowVisuals.transform.position, Quaternion.identity);
				disposedCoins.Add(newCoin);
				var rigidbody = newCoin.GetComponent<Rigidbody>();
				var dir = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f));
				dir = dir.normalized + Vector3.up;
				// The horizontal unit direction plus up gives a 45 degree upward throw, and
				// multiplying by mass gives every coin the same acceleration.
				rigidbody.AddForce(dir.normalized * 750 * rigidbody.mass, ForceMode.Force);
			}
		}

		StartCoroutine(UpdateCrow());
	}

	private const float COCONUT_LIGHT_FADE_DURATION = 0.3f;

	IEnumerator UpdateCrow()
	{
		// Despite its name, this is a position: the crow sinks 3.95 units at full fuel, so 0.4
		// fuel puts it 1.58 below its origin.
		Vector3 scale = Vector3.Lerp(originalCrowPosition, originalCrowPosition + (Vector3.down * CROW_EMPTY_Y_OFFSET), availableFuel);
		float duration = COCONUT_LIGHT_FADE_DURATION;
		
		// Earlier tweens are finished first, so overlapping ApplyFuel calls do not move the crow
		// at the same time.
		powers.crowVisuals.transform.ZKInstantCompleteAllAssociatedTweens();
		
		var tween = powers.crowVisuals.transform.ZKlocalPositionTo(scale, duration).setEaseType( Prime31.ZestKit.EaseType.SineOut );
		tween.start();
		while (tween.isRunning()) {
			var fixedJoint = powers.crowVisuals.GetComponentInChildren<FixedJoint>();
			// The joint anchor follows the crow on every frame, so attached bodies move with it
			// during the tween.
			fixedJoint.connectedAnchor = powers.crowVisuals.transform.localPosition;
			yield return null;
		}
	}
}
