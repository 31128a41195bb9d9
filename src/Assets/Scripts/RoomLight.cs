/*
 * Switches room lights on and off, breaks and repairs them, and plays a flicker effect for a
 * broken light in the hero's current room. TurnLight changes the room record's light state, its
 * Light components and its on/off renderers; for hero actions it also handles sound, level time,
 * music, portals, an all-lights achievement and tutorials. BreakLight turns a lit room off through
 * TurnLight with the broken effect and then marks it BROKEN, and RepairLight adds health until it
 * reaches 100 and then turns the light on again. The flicker runs on static timers that
 * ResetBrokenLight arms and UpdateLight counts down with Time.deltaTime, so only one flicker runs
 * at a time, always in the hero's current room.
 */
using UnityEngine;

public class RoomLight

{

	// Effect when light is broken

	const float _twinkleLightTimeConst = 0.1f;

	const float _twinklePauseTimeConst = 0.05f;

	/// <summary>
	/// Seconds until the next flicker starts; -1 means the countdown has fired and is idle until
	/// ResetBrokenLight arms it again.
	/// </summary>
	static float _effectTime;

	/// <summary>
	/// Seconds left in the current on or off phase of a flicker; -1 means no flicker is running.
	/// </summary>
	static float _twinkleTime;

	/// <summary>
	/// Off-switches still due in the current flicker, either 1 or 2 at the start.
	/// </summary>
	static int _twinkleCount;

	/// <summary>
	/// Starting count, kept so the end of a flicker can tell a single flash, which sparks, from a
	/// double one, which does not.
	/// </summary>
	static int _twinkleCountInit;

	static int _twinkleIndex;

	static Sounds.Audio _lampFlickerAudio;

	/// <summary>
	/// Set when a repair completes; nothing in this class clears it.
	/// </summary>
	public static bool _lightRepaired;

	/// <summary>
	/// The state argument filters the toggle: UNDEFINED toggles, OFF only turns a lit light off,
	/// and anything but OFF turns an OFF or BROKEN light on. heroAction gates sounds, level time,
	/// music, portals and the achievement; ignoreRoomIndex skips the current-room tutorial and
	/// room-time steps.
	/// </summary>
	public static void TurnLight(int room, Room.LightStates state = Room.LightStates.UNDEFINED, bool lightBroken = false,
		bool heroAction = true, bool ignoreRoomIndex = false)

	{

		// Light is off

		if (House._houseDesc [room]._lightState == Room.LightStates.OFF |
		    House._houseDesc [room]._lightState == Room.LightStates.BROKEN) {

			// Turn on

			if (state != Room.LightStates.OFF) {

				House._houseDesc [room]._lightState = Room.LightStates.ON;
				// Turning on also restores full health, so a BROKEN light stops being broken here.
				House._houseDesc [room]._lightHealth = 100f;

				// Each light is paired with the room properties' light at the same index, so both
				// arrays must be in the same order and the properties array at least as long.
				for (int i = 0; i < House._houseDesc [room]._lights.Length; i++) {

					House._houseDesc [room]._lights [i].enabled = true;

					// Increase intensity to normal
					House._houseDesc [room]._lights [i].intensity =
						RoomCommon.GetRoomProperties (room).lights [i].intensity;
				}

				House._houseDesc [room]._lightOnObject.renderer.enabled = true;
				House._houseDesc [room]._lightOffObject.renderer.enabled = false;

				if (heroAction) {

					Sounds.PlaySingleSound (World._hero._audioSource, Sounds._audio ["light_turn_on"]);

					// Interior music
					if (World._hero._newRoom && Sounds._musicDeviceSource == null && Sounds._onceBgSource == null &&
					    House._houseDesc [room]._stage >= RoomCommon.Stages.HIGH) {

						// Music is tried only on the first light-on after the hero enters a room,
						// with no music device or one-shot sound playing and stage HIGH or above;
						// then only interiors "b4" and "s3" get a 30% chance. _newRoom is cleared
						// either way, so later toggles in that room don't roll again.
						if ((House._houseDesc [room]._interiorSign == "b4" || House._houseDesc [room]._interiorSign == "s3") &&
						    Random.value <= 0.3f) {

							GameObject interiorFull = House
								._houseDesc [room]._interiorTransform.Find ("interior_full_" + room.ToString (World._culture))
								.gameObject;

							SoundPlayDestroy script = interiorFull.AddComponent <SoundPlayDestroy> ();

							if (House._houseDesc [room]._interiorSign == "b4")
								script._audio = Sounds.GetRandomAudio ("gramophone_music");

							else if (House._houseDesc [room]._interiorSign == "s3")
								script._audio = Sounds.GetRandomAudio ("radio_music");

							// Storing the source makes later calls see music already playing and
							// skip this block.
							Sounds._musicDeviceSource = script._audioSource;
							Sounds._soundPlayDestroyHandlers.Add (script);

						}

						World._hero._newRoom = false;
					}

					// Turning off subtracts the same amount, so a hero switching on then off nets
					// zero.
					House.ChangeLevelTime (House._turnLightEffect);

					// Check portal
					if (World._state == World.States.HOUSE) {

						PortalCommon.CheckPortalsInRoom (room);

						// Achievement for all lights on
						if (House._level != 1) {

							// Every entry of _houseDesc must be non-null and ON; one null slot
							// fails the check.
							bool allLightsOn = true;

							// Check all lights
							foreach (Room roomDesc in House._houseDesc) {

								if (roomDesc == null || roomDesc._lightState != Room.LightStates.ON) {
									allLightsOn = false;
									break;
								}
							}

							if (allLightsOn)
								World.SetAchievement ("YOUR_ACHIEVEMENT_ID", 100, false);
						}
					}
				}

				if (!ignoreRoomIndex && room == World._hero._currentRoom)
					if (Tutorial._currentTutorial == Tutorial.TutorialTypes.TURN_ON_LIGHT |
					    Tutorial._currentTutorial == Tutorial.TutorialTypes.REPAIR_LIGHT)
						House._hud.UnsetTutorial ();
			}
		}

		// Light is on
		else if (House._houseDesc [room]._lightState == Room.LightStates.ON) {

			// Turn off

			if (state != Room.LightStates.ON) {

				House._houseDesc [room]._lightState = Room.LightStates.OFF;

				foreach (Light light in House._houseDesc [room]._lights)
					light.enabled = false;

				House._houseDesc [room]._lightOnObject.renderer.enabled = false;
				House._houseDesc [room]._lightOffObject.renderer.enabled = true;

				// Play broken effect
				if (lightBroken) {

					// A broken light sparks at each sparks transform and plays no turn-off sound;
					// its temporary plane is destroyed after 3 seconds.
					foreach (Transform sparksTransform in House._houseDesc [room]._sparksTransform)
						RunSparks (sparksTransform);

					GameObject sparksPlane = CreateSparksPlane (room);

					Object.Destroy (sparksPlane, 3);
				} else if (heroAction) {

					Sounds.PlaySingleSound (World._hero._audioSource, Sounds._audio ["light_turn_off"]);
				}

				// BreakLight passes heroAction false and subtracts the level time itself.
				if (heroAction)
					House.ChangeLevelTime (-House._turnLightEffect);

				if (!ignoreRoomIndex && room == World._hero._currentRoom) {
					World._hero.ResetRoomTime ();

					if (World._hero._currentActiveInteriorObject == "clock")
						House._houseDesc [World._hero._currentRoom]
							.ChangeInteriorObjectSelection (World._hero._currentActiveInteriorObject, false, false);
				}
			}
		}

		// Poltergeist
		if (World._state == World.States.HOUSE)
			PoltergeistCommon.CheckInRoom (room, false);

		// Dashenka
		if (House._dashenka != null)
			Dashenka.CheckInRoom (room);
	}

	/// <summary>
	/// Only a lit room gets the sparks, break sound and level-time cost, but any room ends BROKEN
	/// with zero health. The state must be set after TurnLight, which leaves it OFF.
	/// </summary>
	public static void BreakLight(int room, AudioSource audio)
	{

		if (House._houseDesc [room]._lightState == Room.LightStates.ON) {

			TurnLight (room, Room.LightStates.OFF, true, false);

			// Play sound
			Sounds.PlaySingleSound (audio, Sounds.GetRandomAudio ("light_break"));

			House.ChangeLevelTime (-House._turnLightEffect);
		}

		House._houseDesc [room]._lightState = Room.LightStates.BROKEN;
		House._houseDesc [room]._lightHealth = 0;

		if (room == World._hero._currentRoom)
			ResetBrokenLight ();
	}

	/// <summary>
	/// Returns false while health is below 100 and true on the call that completes it. For example,
	/// with val 30 from zero: 30, 60 and 90 return false, and 120 returns true, after which health
	/// is forced back to 100.
	/// </summary>
	public static bool RepairLight(int room, float val)
	{

		House._houseDesc [room]._lightHealth += val;

		if (House._houseDesc [room]._lightHealth < 100) {

			// A repair sound starts only when the hero's source has no clip or has reached its
			// end, and the next one is picked right after.
			if (World._hero._audioSource.clip == null || (World._hero._audioSource.time == World._hero._audioSource.clip.length))
			{

				Sounds.PlayContinuousSound(World._hero._audioSource, World._hero._nextRepairLightAudio, false, false);

				World._hero._nextRepairLightAudio = Sounds.GetRandomAudio("repair_light", World._hero._nextRepairLightAudio.clip);
			}

			// Health 40 gives 0.4. The simplified shaders clamp to 0.05–0.95 and give the lower
			// material the complement, so health 2 sets _Cutoff 0.05 and 0.95.
			float threshold = House._houseDesc[room]._lightHealth / 100;

			if (!World._simplifiedShaders) {
				if (threshold > 1)
					threshold = 1;

				House._hud._sandClockMaterial.SetFloat ("_Threshold", threshold);
			} else {

				if (threshold > 0.95f)
					threshold = 0.95f;
				else if (threshold < 0.05f)
					threshold = 0.05f;

				House._hud._sandClockMaterial.SetFloat ("_Cutoff", threshold);
				House._hud._sandClockMaterialDown.SetFloat ("_Cutoff", 1f - threshold);
			}
		} else {

			World._console.AddLog ("Hero repaired the LIGHT in room " + room.ToString (World._culture) + ".");

			World._hero._audioSource.clip = null;

			World._hero.ResetRoomTime ();

			House._houseDesc [room]._lightHealth = 100f;

			House._hud.UnsetTutorial ();

			if (!World._simplifiedShaders)
				House._hud._sandClockMaterial.SetFloat ("_Threshold", 0f);
			else {

				House._hud._sandClockMaterial.SetFloat ("_Cutoff", 0.05f);
				House._hud._sandClockMaterialDown.SetFloat ("_Cutoff", 0.95f);
			}

			// heroAction is true here, so the repair also plays the switch sound, adds level time
			// and may start music.
			TurnLight (room, Room.LightStates.ON, false, true);

			// Removes the plane that ResetBrokenLight created lazily for this room.
			Object.Destroy (House._houseDesc [room]._sparksPlane);

			// Change interior if not visited home first time
			bool repairLightPhrase = true;

			// The reveal is skipped only on the first home visit of level 1. Otherwise it needs
			// the reveal flag, interiors enabled, stage LOW or MEDIUM, a non-empty room and a roll
			// under that stage's probability; a success replaces the repair phrase and clears the
			// flag.
			if (House._level != 1 || House._visitHomeCount != 1)

				if (World._hero._revealInterior && House._interiorEnabled)

					if (House._houseDesc[room]._stage == RoomCommon.Stages.LOW ||
						House._houseDesc[room]._stage == RoomCommon.Stages.MEDIUM)

						if (!RoomCommon.GetRoomProperties(room).empty)

							if (Random.value <= RoomCommon.GetRoomProperties(room).interiorProbability[House._houseDesc[room]._stage])
							{

								House._houseDesc[room].ChangeStage("interior_immediate_appear");

								repairLightPhrase = false;

								World._hero._revealInterior = false;
							}

			if (repairLightPhrase)
				TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "repair_light", 0, false,
					false, false);

			// [CLOCK]
			if (House._houseDesc [room]._clock.clockObject == null &&
				Random.value <= House._clockRepairLightProbability)
				House._houseDesc [room]._clockTime = Random.Range(House._clockAppearTimeMin,
					House._clockAppearTimeMax);			

			_lightRepaired = true;

			return true;
		}

		return false;
	}

	static void RunSparks(Transform sparksTransform)
	{

		GameObject sparks =
			GameObject.Instantiate (House._originals ["light_sparks"], sparksTransform.position,
				Quaternion.identity) as GameObject;

		sparks.transform.parent = HouseBuilder._lightsTransform;

		sparks.GetComponent <ParticleEmitter> ().Emit ();

		Object.Destroy (sparks, 3);

		// Sound
		Sounds.PlaySingleSound (Sounds._soundsSource, Sounds.GetRandomAudio ("lamp_sparks"), -1f, false);
	}

	/// <summary>
	/// Builds an invisible plane centred on the room at its floor height and z 1.5. The built-in
	/// plane is 10 units wide, so an X scale of 0.1 times the room width spans the room.
	/// </summary>
	static GameObject CreateSparksPlane(int room)
	{

		GameObject sparksPlane = GameObject.CreatePrimitive (PrimitiveType.Plane);

		Transform transform = sparksPlane.transform;

		transform.position = new Vector3 (House._houseDesc [room]._x + House._houseDesc [room].Width () * 0.5f,
			House._houseDesc [room]._floor * HouseBuilder._roomHeight, 1.5f);
		transform.localScale = new Vector3 (House._houseDesc [room].Width () * 0.1f, 0.1f, 0.3f);
		transform.parent = HouseBuilder._lightsTransform;

		sparksPlane.renderer.enabled = false;

		return sparksPlane;
	}

	/// <summary>
	/// Arms the next flicker 4–10 seconds away and stops any running flash. It always uses the
	/// hero's current room and runs at the end of each flicker, so flickers repeat for as long as
	/// UpdateLight is called.
	/// </summary>
	public static void ResetBrokenLight()
	{

		// Init effect
		_effectTime = Random.Range (4f, 10f);
		_twinkleTime = -1;

		// Lazy creation of sparks plane
		if(House._houseDesc[World._hero._currentRoom]._sparksPlane == null)
			House._houseDesc [World._hero._currentRoom]._sparksPlane = CreateSparksPlane (World._hero._currentRoom);
	}
	
	static void TwinkleLight()
	{
		House._houseDesc [World._hero._currentRoom]._lights[_twinkleIndex].enabled = true;
		House._houseDesc [World._hero._currentRoom]._lightOnObject.renderer.enabled = true;
		House._houseDesc [World._hero._currentRoom]._lightOffObject.renderer.enabled = false;

		_twinkleTime = _twinkleLightTimeConst;
	}

	public static void UpdateLight()
	{

		// Init effect
		if (_effectTime > 0)
			_effectTime -= Time.deltaTime;
		else if (_effectTime != -1)
		{
			_effectTime = -1;

			// A double flash runs: on for 0.1 s, off for 0.05 s, on again with the sound replayed,
			// then off with no sparks. A single flash is on for 0.1 s, then off, then sparks at
			// that light.
			_twinkleIndex = Random.Range(0, House._houseDesc[World._hero._currentRoom]._lights.Length);

			TwinkleLight();

			if (Random.value <= 0.2f)
			{
				_twinkleCount = 2;
				_lampFlickerAudio = Sounds.GetRandomAudio("lamp_flicker");
				Sounds.PlaySingleSound(Sounds._soundsSource, _lampFlickerAudio, -1f, false);

			}
			else
				_twinkleCount = 1;

			_twinkleCountInit = _twinkleCount;
		}

		// Twinkle light
		if (_twinkleTime > 0)
			_twinkleTime -= Time.deltaTime;
		else if (_twinkleTime != -1)
		{

			// The enabled state of the chosen light decides which phase ends: a lit lamp goes
			// dark, a dark one flashes again.
			if (House._houseDesc[World._hero._currentRoom]._lights[_twinkleIndex].enabled)
			{
				House._houseDesc[World._hero._currentRoom]._lights[_twinkleIndex].enabled = false;
				House._houseDesc[World._hero._currentRoom]._lightOnObject.renderer.enabled = false;
				House._houseDesc[World._hero._currentRoom]._lightOffObject.renderer.enabled = true;

				_twinkleCount--;

				if (_twinkleCount > 0)
					_twinkleTime = _twinklePauseTimeConst;
				else
				{

					if (_twinkleCountInit == 1)
						RunSparks(House._houseDesc[World._hero._currentRoom]._sparksTransform[_twinkleIndex]);

					ResetBrokenLight();
				}
			}
			else
			{
				TwinkleLight();
				Sounds.PlaySingleSound(Sounds._soundsSource, _lampFlickerAudio, -1f, false);
			}
		}
	}
}
