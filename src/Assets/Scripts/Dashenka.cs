/*
 * Spawns and drives a single Dashenka character. Static methods read timing settings, pick a
 * random start delay for each level and create the object once that delay has counted down. The
 * instance runs a state machine that Update steps each frame. She moves to a random room and fades
 * in if it is dark, then watches until the hero has stood near her long enough. After that she
 * either shows her face, then fades out, sleeps and changes room, or she fades out with the diary,
 * which clears House._dashenkaEnabled and destroys her.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Dashenka : Personage {

	/// <summary>
	/// Update runs a handler for each of these states except ABSENT, so an absent Dashenka stays
	/// idle until CheckInRoom or a switch method moves her on.
	/// </summary>
	enum Behaviours {
		ABSENT,
		APPEAR,
		WATCH,
		FACE,
		DISAPPEAR,
		SLEEP
	}
	Behaviours _behaviour;

	private const float _defaultDepth = 2.0f;

	/// <summary>
	/// Largest horizontal gap to the hero, in world units, at which the watch timer still counts
	/// down.
	/// </summary>
	private const float _watchHeroDist = 1.2f;

	/// <summary>
	/// Shared by all instances: ReadSettings fills the bounds, ResetOnNewLevel draws _startTime and
	/// WaitBeforeCreate uses it up.
	/// </summary>
	private static float _startTimeMin;
	private static float _startTimeMax;
	private static float _startTime;

	private static float _watchHeroTimeConst;
	private static float _showFaceTimeConst;
	private static float _showFaceProbability;
	private static float _sleepTimeMin;
	private static float _sleepTimeMax;

	private AudioSource _audioSource;

	private SoundFade _soundFade;

	private float _watchHeroTime;
	private float _showFaceTime;
	private float _sleepTime;

	/// <summary>
	/// Both are set only while a fade-out runs. They choose what UpdateDisappear does at zero
	/// alpha, and they make CheckInRoom ignore her until then.
	/// </summary>
	public bool _giveDiary;
	public bool _sleep;

	/// <summary>
	/// A missing key throws from the dictionary lookup. Call this before ResetOnNewLevel, which
	/// needs the start-time bounds.
	/// </summary>
	public static void ReadSettings () {

		Dictionary<string, string> textValues = new Dictionary<string, string>();
		World.ReadSettings("poltergeists/dashenka", textValues);

		_startTimeMin = Convert.ToSingle(textValues["dashenkaStartTimeMin"], World._culture);
		_startTimeMax = Convert.ToSingle(textValues["dashenkaStartTimeMax"], World._culture);

		_watchHeroTimeConst = Convert.ToSingle(textValues["dashenkaActionTime"], World._culture);
		// The setting is in percent, so 25 becomes 0.25.
		_showFaceProbability = Convert.ToSingle(textValues["dashenkaShowFaceProbability"], World._culture) / 100.0f;
		_showFaceTimeConst = Convert.ToSingle(textValues["dashenkaShowFaceTime"], World._culture);
		_sleepTimeMin = Convert.ToSingle(textValues["dashenkaSleepTimeMin"], World._culture);
		_sleepTimeMax = Convert.ToSingle(textValues["dashenkaSleepTimeMax"], World._culture);

		// In developer mode an enabled diary means the face never shows, so every watch ends with
		// the diary.
		if (World._developer)
			_showFaceProbability = 0.0f;

	} // ReadSettings()

	public static void ResetOnNewLevel () {

		// The delay before creation is drawn uniformly between the configured bounds each level.
		_startTime = UnityEngine.Random.Range(_startTimeMin, _startTimeMax);

		if (World._developer)
			_startTime = 5.0f;

	} // ResetOnNewLevel()

	/// <summary>
	/// Subtracts the frame time on each call; any call made after the delay has run out creates an
	/// object.
	/// </summary>
	public static void WaitBeforeCreate () {

		if (_startTime > 0.0f) {
			_startTime -= Time.deltaTime;
		} else {
			CreateObject();
		}

	} // WaitBeforeCreate()

	private static void CreateObject () {

		World._console.AddLog("Create DASHENKA object.");

		// She is placed at the origin here; ChangeRoom, called from Start, moves her into a room.
		GameObject gameObject = Instantiate(House._originals["dashenka"], Vector3.zero, World._modelRotation) as GameObject;

		gameObject.transform.parent = House._houseTransform;
		gameObject.name = "dashenka";

		House._dashenka = gameObject.AddComponent<Dashenka>();

	} // CreateObject()

	/// <summary>
	/// Acts only if she is in this room and no diary or sleep fade-out is running. A lit room gives
	/// a plain fade-out to ABSENT, and a dark one fades her in again.
	/// </summary>
	public static void CheckInRoom (int room) {

		if (!House._dashenka._sleep && !House._dashenka._giveDiary && House._dashenka._currentRoom == room) {
		    if (House._houseDesc[room]._lightState == Room.LightStates.ON)
		    	House._dashenka.SwitchOnDisappear();
		    else
		    	House._dashenka.SwitchOnAppear();
		}

	} // CheckInRoom()

	/// <summary>
	/// World alpha 1 and AI alpha 0 make the total 0, so OnInvisible hides her at once. The cry
	/// sound starts muted so SoundFade can raise it.
	/// </summary>
	private void Awake () {

		_transform = transform;
		_renderer = renderer;
		_renderer.castShadows = false;
		_renderer.receiveShadows = false;

		_alphaWorld = 1.0f;
		_alphaAI = 0.0f;
		_alphaTotal = _alphaAI * _alphaWorld;

		if (_alphaTotal == 0.0f)
			OnInvisible();

		_audioSource = gameObject.AddComponent<AudioSource>();
		_audioSource.volume = 0.0f;

		_soundFade = gameObject.AddComponent<SoundFade>();
		_soundFade._audioSource = _audioSource;
		_soundFade._audio = Sounds._audio["dashenka_cry"];

		// -1 matches no room, so the first ChangeRoom may choose any room.
		_currentRoom = -1;
		_giveDiary = false;
		_sleep = false;

	} // Awake()

	private void Start () {

		ChangeRoom();

	} // Start()

	private void ChangeRoom () {

		World._console.AddLog("Change DASHENKA room.");

		// Restores the texture offset used outside FACE, which shifts it to (0.5, 0).
		_renderer.material.mainTextureOffset = new Vector2(0.0f, 0.0f);

		// Rooms reported empty are preferred; with one or none of them, every room is a candidate.
		List<int> roomsEmpty = new List<int>();
		for (int i = 0; i < House._houseDesc.Count; ++i) {
			if (RoomCommon.GetRoomProperties(i).empty)
				roomsEmpty.Add(i);
		}

		int newRoom = _currentRoom;
		while (newRoom == _currentRoom) {
			if (roomsEmpty.Count > 1)
				newRoom = roomsEmpty[UnityEngine.Random.Range(0, roomsEmpty.Count)];
			else
				newRoom = UnityEngine.Random.Range(0, House._houseDesc.Count);
		}

		_currentRoom = newRoom;

		// She stands 0.6 units inside the left or right wall with equal chance. For a room at x 10
		// with width 4 that gives 10.6 or 13.4.
		float posLeft;
		if (UnityEngine.Random.value <= 0.5f) {
			posLeft = 0.6f;
		} else {
			posLeft = House._houseDesc[_currentRoom].Width() - 0.6f;
		}

		_posX = House._houseDesc[_currentRoom]._x + posLeft;
		_posY = House._houseDesc[_currentRoom]._floor * HouseBuilder._roomHeight;
		_posZ = _defaultDepth;

		_transform.position = new Vector3(_posX, _posY, _posZ);

		gameObject.layer = House._houseDesc[_currentRoom]._layer;

		if (World._showConsoleHints)
			World._console.AddLog(gameObject.name.ToUpper() + " appeared in room " + _currentRoom.ToString(World._culture) + ".");

		// In a lit room she stays ABSENT until CheckInRoom finds the light off.
		if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON)
			_behaviour = Behaviours.ABSENT;
		else
			SwitchOnAppear();

	} // ChangeRoom()

	/// <summary>
	/// Checks run in sequence, so a state entered by one handler can have its own handler run in
	/// the same frame, as APPEAR to WATCH does.
	/// </summary>
	private void Update () {

		if (_behaviour == Behaviours.APPEAR)
			UpdateAppear();

		if (_behaviour == Behaviours.WATCH)
			UpdateWatch();

		if (_behaviour == Behaviours.FACE)
			UpdateFace();

		if (_behaviour == Behaviours.DISAPPEAR)
			UpdateDisappear();

		if (_behaviour == Behaviours.SLEEP)
			UpdateSleep();

		if (_visState == VisibilityStates.CHANGE)
			UpdateChangeVisibility();

	} // Update()

	////////////////////////////////////// APPEAR ///////////////////////////////////////
	private void SwitchOnAppear () {

		// The AI alpha and the cry volume both rise over one second.
		SetAlphaDelayed(Layers.LAYER_AI, 1.0f, 1.0f);

		_soundFade.FadeSource(Sounds._audio["dashenka_cry"].volume, 1.0f);

		_behaviour = Behaviours.APPEAR;
	} // SwitchOnAppear()

	private void UpdateAppear () {
		
		// The exact test works because Visibility stores the end value when a fade completes, but
		// it also needs world alpha to be 1.
		if (_alphaTotal == 1.0f) {
			SwitchOnWatch();
		}

	} // UpdateAppear()

	////////////////////////////////////// WATCH ///////////////////////////////////////
	private void SwitchOnWatch () {
		World._console.AddLog(gameObject.name.ToUpper() + " switched on WATCH.");
		
		_watchHeroTime = _watchHeroTimeConst;

		_behaviour = Behaviours.WATCH;
	} // SwitchOnWatch()

	private void UpdateWatch () {

		// While the hero is in another room the timer holds its value. If the hero is in her room
		// but too far away, the timer restarts.
		if (_currentRoom == World._hero._currentRoom) {
			if (Mathf.Abs(_posX - World._hero._posX) < _watchHeroDist) {
				if (_watchHeroTime > 0.0f) {
					_watchHeroTime -= Time.deltaTime;
				} else {
					// With the diary disabled the face always shows. Otherwise it shows with the
					// configured probability, and if it does not she fades out giving the diary.
					if (!Diary._diaryEnabled || (UnityEngine.Random.value <= _showFaceProbability))
						SwitchOnFace();
					else
						SwitchOnDisappear(true);
				}
			} else {
				_watchHeroTime = _watchHeroTimeConst;
			}
		}

	} // UpdateWatch()

	////////////////////////////////////// FACE ///////////////////////////////////////
	private void SwitchOnFace () {
		World._console.AddLog(gameObject.name.ToUpper() + " switched on FACE.");
		
		_behaviour = Behaviours.FACE;

		// Shifts the texture to its other half for the face.
		_renderer.material.mainTextureOffset = new Vector2(0.5f, 0.0f);
		
		_showFaceTime = _showFaceTimeConst;

		_audioSource.clip = null;

		// Applies House's stored Dashenka effect to the level time.
		House.ChangeLevelTime(House._dashenkaEffect);

	} // SwitchOnFace()

	private void UpdateFace () {
		
		if (_showFaceTime > 0.0f) {
			_showFaceTime -= Time.deltaTime;
		} else {
			// Once the face time is over she fades out and then sleeps.
			SwitchOnDisappear(false, true);
		}

	} // UpdateFace()

	////////////////////////////////////// DISAPPEAR ///////////////////////////////////////
	private void SwitchOnDisappear (bool giveDiary = false, bool sleep = false) {

		// The default arguments give the plain fade-out to ABSENT that CheckInRoom uses.
		_giveDiary = giveDiary;
		_sleep = sleep;

		_soundFade.FadeSource(0.0f, 1.0f);

		SetAlphaDelayed(Layers.LAYER_AI, 0.0f, 1.0f);

		_behaviour = Behaviours.DISAPPEAR;
	} // SwitchOnDisappear()

	private void UpdateDisappear () {
		
		// This runs once when the fade reaches zero. The achievement call happens on every
		// completed fade-out, whichever branch follows.
		if (_alphaTotal == 0.0f) {
			World.SetAchievement("ACHIEVEMENT_ID_PLACEHOLDER", 100);
			if (_giveDiary) {
				// The diary hand-over is final: it queues the phrase, clears the House flag and
				// destroys the object.
				TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "dashenka_diary");
				House._dashenkaEnabled = false;
				Destroy(gameObject);
			} else if (_sleep) {
				SwitchOnSleep();
			} else {
				_behaviour = Behaviours.ABSENT;
			}

			// After this reset the flags no longer stop CheckInRoom during SLEEP or ABSENT.
			_giveDiary = false;
			_sleep = false;
		}

	} // UpdateDisappear()

	////////////////////////////////////// SLEEP ///////////////////////////////////////
	private void SwitchOnSleep () {
		World._console.AddLog(gameObject.name.ToUpper() + " switched on SLEEP.");
		
		_sleepTime = UnityEngine.Random.Range(_sleepTimeMin, _sleepTimeMax);

		_behaviour = Behaviours.SLEEP;
	} // SwitchOnSleep()

	private void UpdateSleep () {
		
		if (_sleepTime > 0.0f) {
			_sleepTime -= Time.deltaTime;
		} else {
			// ChangeRoom sets a new behaviour, which ends the sleep.
			ChangeRoom();
		}

	} // UpdateSleep()

} // Dashenka : Personage
