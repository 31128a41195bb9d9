/*
 * Drives the player character through the house, the corridor and the forest or credits scene.
 * Awake reads tuning values from World._settings, builds a light that follows a hand bone and
 * derives the speeds. ResetParameters then places the hero for a location; Start calls it only in
 * house mode, so other scenes must call it themselves before Update relies on the room, position
 * and light. Update runs a state machine: NORMAL turns joystick or touch input into walking,
 * ladders, doors, light repair, hiding, clocks and portals. Ladders run MOVE_TO_LADDER,
 * CLIMB_LADDER, MOVE_TO_NORMAL, and hiding runs BEGIN_HIDE, HIDE, END_HIDE, both ending in NORMAL.
 * Almost everything else is shared static state in House, Sounds, TimeEvent, Tutorial and
 * PortalCommon, which these methods read and write directly.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Hero : Personage 
{
	/// <summary>
	/// Which light the hero carries. It sets the crawl speed factor and the step frequency, and
	/// LANTERN lets the hero walk upright even in a room whose light is not ON.
	/// </summary>
	public enum HandLights
	{
		NONE = 0,
		CANDLE,
		OIL_LAMP,
		LANTERN		
	}
	
	/// <summary>
	/// Scene the hero is placed in by ResetParameters. FOREST and CREDITS share most of their
	/// branches.
	/// </summary>
	public enum Locations
	{
		HOUSE = 0,
		CORRIDOR,
		FOREST,
		CREDITS
	}
	
	/// <summary>
	/// Values of _state. Update calls the matching UpdateXxx method for the current value, and
	/// SwitchOnXxx methods are the only places shown that move between them.
	/// </summary>
	public enum States
	{
		WAKE_UP = 0,
		NORMAL,
		MOVE_TO_LADDER,
		CLIMB_LADDER,
		MOVE_TO_NORMAL,
		BEGIN_HIDE,
		HIDE,
		END_HIDE,
		FOREST_MOVE,		
		DAWN
	}
	
	/// <summary>
	/// Current state-machine value. It is public, so other scripts can read it or set it directly.
	/// </summary>
	public States _state = States.NORMAL;
	private Locations _location;
	public HandLights _handLight;
	
	private GameObject _heroObject;
	private HeroHide _heroHideScript;
	private float _curAlpha;
	
	/// <summary>
	/// Declared with new, so it hides any member of the same name in Personage. It tracks the clip
	/// last started on _animation, which lets the code skip restarting a clip that is already
	/// playing.
	/// </summary>
	private new string _animationName = "idle";
	private Animation _animation;
	
	/// <summary>
	/// Facing from the previous frame. UpdateNormal starts a turn-around whenever _horDir differs
	/// from it, and UpdateTurnAround copies _horDir back into it once the turn finishes.
	/// </summary>
	public int _prevHorDir = 1;
	public AudioSource _audioSource;
	public Sounds.Audio _nextRepairLightAudio;
	private float _audioLength;       
	private float _audioStartTime;	
	
	// mobile properties
	private TouchControl _touchPad;
	/// <summary>
	/// _endX and _endY record the hero's x or y when an action ends (clock, portal, hide, end of a
	/// climb). Nothing in this class reads them back.
	/// </summary>
	private float _endX;
	private float _endY;
	/// <summary>
	/// Half the hero's width. A closed door stops the hero this far from the wall, and on mobile it
	/// widens the clock detection zone.
	/// </summary>
	public const float _halfWidth = 0.65f;
	private bool _waitForFingerUp;
	public bool _waitForButtonUp; // button action related
	private bool _waitForOpenDoorButtonUp;
	/// <summary>
	/// Set once the stick is moved during a climb, and cleared only when the vertical axis returns
	/// to zero. Without it, holding the stick would keep reversing the climb every frame.
	/// </summary>
	private bool _waitForResetAxis; // ver
	
	// run positions
	public bool _onFloor = true;
	/// <summary>
	/// Body height and a small lift above the floor. Every floor placement adds _heightOverFloor to
	/// floor * _floorHeight.
	/// </summary>
	public const float _height = 1.25f; 	
	public const float _heightOverFloor = 0.08f;	
	/// <summary>
	/// Vertical distance between floors. It is also the distance covered by one ladder climb.
	/// </summary>
	const float _floorHeight = HouseBuilder._roomHeight;
    /// <summary>
    /// Normal walking depth in the house. Ladders sit at _ladderPosZ (0.5) and hide poses end at
    /// _defaultHouseDepth + 0.2.
    /// </summary>
    public const float _defaultHouseDepth = 1.45f;
	public const float _startRoomX = 2.0f;
	const float _corridorDepth = 1.45f;	
	const float _forestDepth = 0.15f;

	private float _lightX;
	private float _lightY;
	private float _lightZ;
	private Transform _lightPointTransform;
	private Transform _lightTransform;
	private float _lightStartX;
	private float _lightStartY;
	private float _lightStartZ;
	private Transform _leavesTransform;
	
	// run animation and speed
	const float _stepFrequencyNoLight = 1.1f;
	/// <summary>
	/// Seconds of animation time between footstep sounds, chosen when the walk or crawl clip
	/// starts: 1.1 with no light, 1.0 with a candle or oil lamp, 0.375 when walking.
	/// </summary>
	const float _stepFrequencyCandle = 1.0f;
	const float _stepFrequencyOilLamp = 1.0f;
	const float _stepFrequencyLantern = 0.375f;
	/// <summary>
	/// Horizontal movement per frame is axis * deltaTime * _speed * _speedCoef. _speed is the walk
	/// or crawl base speed; _speedCoef folds in the stick deflection and, when crawling, the
	/// hand-light factor.
	/// </summary>
	private float _speed;
	private float _speedCoef;
	private float _candleSpeed;
	private float _oilLampSpeed;
	private float _crawlSpeed;
	private float _walkSpeed;
	private float _speedCoefHandLight;
	private Sounds.Audio _nextStepAudio;
	private float _prevStepTime;
	private float _stepFrequency;
	private int _stepsCount;
	/// <summary>
	/// In the forest, every _forestAltStepsCount-th footstep plays an alternate sound. Random.Range
	/// with ints excludes the maximum, so the count falls between 18 and 28.
	/// </summary>
	private int _forestAltStepsCountMin = 18;
	private int _forestAltStepsCountMax = 29;
	private int _forestAltStepsCount;
	
	// move to ladder
	public int _verDir = 0;
	/// <summary>
	/// World x of the ladder being used and the y at its far end. CheckVerPassage and
	/// SwitchOnClimbLadder fill these in, and the ladder update methods lerp toward them.
	/// </summary>
	private float _ladderPosX;
	private float _ladderPosY;
	const float _ladderPosZ = 0.5f;
	/// <summary>
	/// Durations from settings. Awake turns them into the speeds _moveDepthSpeed and
	/// _climbLadderSpeed, and the update methods divide elapsed time by them to get a 0..1 progress
	/// value.
	/// </summary>
	private float _moveDepthTimeConst;
	private float _climbLadderTimeConst;
	private float _turnAroundTimeConst;
	private float _ladderDetectionTolerance;
	
	public bool _upLadderIsNear;
	public bool _downLadderIsNear;
	
	private float _climbStartX;
	private float _climbStartY;
	private float _climbStartZ;
	/// <summary>
	/// Room reached at the end of the current ladder move. CheckVerPassage sets it, and
	/// UpdateClimbLadder swaps it with _previousRoom when the climb is reversed.
	/// </summary>
	private int _nextRoom;
	private int _previousRoom;
	
	/// <summary>
	/// Elapsed-time accumulators for the timed transitions. Each is reset or seeded by its SwitchOn
	/// method and compared with its constant every frame.
	/// </summary>
	private float _turnAroundTime;
	private float _approachLadderTime;
	private float _climbLadderTime;
	private float _moveToNormalTime;
	
	private float _climbLadderSpeed;
	private float _moveDepthSpeed;
	
	// repair light
	public bool _repairingLight;
	private float _repairLightTime;
	private float _repairLightSpeed;
	private bool _repairLightWithGhostPhrasePlayed = false;
	
	// open door
	private float _openDoorTime;
	private float _openDoorSpeed;
	/// <summary>
	/// Index returned by RoomDoor.OpenDoor while a door is being opened, or -1 when no door is in
	/// progress. Many input branches test it against -1.
	/// </summary>
	public int _openingDoor = -1;
	
	// new room
	public bool _newRoom = false;
	/// <summary>
	/// Hero x relative to the current room's left edge, clamped to [0, Width()]. The room-entry
	/// phrase and ladder detection in UpdateNormal use it.
	/// </summary>
	private float _newRoomX = 0.0f;
	public bool _revealInterior;
	private bool _speakOnRoomEnter;
	private float _interiorRoomTime;
	private float _clockRoomTime;
	public Sounds.Audio _nextInteriorAudio;
	public ClockWindUp _clockWindUp;
	private bool _interiorWaitPhrasePlayed;
	private float _portalRoomTime;
	public float _portalAppearsInRoomTime;
	private bool _speakOnEntranceDoor;
	/// <summary>
	/// Active portal in the current room that has not appeared yet, or -1. UpdateRoomTime makes it
	/// appear after _portalAppearsInRoomTime seconds and then sets this back to -1.
	/// </summary>
	public int _invisibleActiveRoomPortal;
	// state independent, during wake up, hide
    public bool _turningAround;
	
	// interior objects
	public bool _hidePlaceIsNear = false;
	public bool _portalIsNear = false;
	public bool _clockIsNear = false;
	/// <summary>
	/// 1 when a closed door is near on the right while facing right, -1 for the left while facing
	/// left, and 0 otherwise. UpdateNormal recomputes it every NORMAL frame in the house.
	/// </summary>
	public int _closedDoorIsNear = 0;
	public string _currentActiveInteriorObject = string.Empty;
	public Vector3 _nearClockPos = Vector3.zero;
	private float _clockDetectDist;
	private float _doorDetectDist;
	
	// ghost
	public bool _ghost = false;
	
	// hide
	private float _hideTimeConst = 0.25f;
	private float _hideTime;
	/// <summary>
	/// z at which a hide pose object is spawned.
	/// </summary>
	private float _hideDepth = 2.8f;
	private float _hideStartZ;
	private float _hideEndZ;
	public Sounds.Audio _currentHideOutAudio;	
	
	// others
	public float _insanity;	
	public bool _deadOnPrevLevel = false;
	public bool _successfulHide = false;
	
	/// <summary>
	/// Seconds left before an animated poltergeist plays. The value -1 means none is scheduled, and
	/// CheckPoltergeist only schedules a new one while it is -1.
	/// </summary>
	private float _animatedPoltergeistDelayTime = -1;
	private bool _waitForAnimatedPoltergeistToPlay;
	
	/// <summary>
	/// Static speech timing shared by all instances. Awake triples the pause and talk times for the
	/// "JP" language, for example 0.2 to 0.6 and 0.07 to 0.21.
	/// </summary>
	public static bool _speaking;
	private bool _mouthOpen;
	public static bool _speakEnabled = true;
	public float _prevRealtimeSinceStartup;
	public static float _speakPauseTime = 0.2f;	
	public static float _speakTalkTime = 0.07f;	
	public static float _speakEndTime = 1.0f;
	private float _speakSegmentTime;
	private float _startSpeakTime;
	public string _spokenText;
	/// <summary>
	/// A phrase is split into text segments, and each text segment into timed speech segments.
	/// UpdateSpeak walks both lists using _speakTextIndex and _speechSegmentsIndex.
	/// </summary>
	private List<string> _speakTextSegments;
	private float _speakCameraZ;
	private List<Parsing.SpeechSegment> _speechSegments;	
	private int _speechSegmentsIndex;
	private int _speakTextIndex;
	private Sounds.Audio _nextSpeakAudio;
	
	// swapping
	public bool _swapping;
	private Personage _swapPersonage;		
	/// <summary>
	/// Fade-out time before the hero takes over another Personage in UpdateSwap.
	/// </summary>
	private float _swapTimeConst;

	// forest
	public bool _forestMoving;
	/// <summary>
	/// Start x, target x, elapsed time and duration of the FOREST_MOVE lerp set by
	/// SwitchOnForestMove.
	/// </summary>
	private float _beginForestX;
	private float _endForestX;
	private float _forestMoveTime;
	private float _forestMoveTimeConst;
	private bool _playSoundInEmptyRoom;

	/// <summary>
	/// Builds the parts that do not depend on the scene: audio source, light, flame object and
	/// tuning values. Any missing child, bone or settings key throws, and the catch then destroys
	/// the hero and returns to the main menu.
	/// </summary>
	void Awake()
	{
		try
		{		
			_audioSource = gameObject.AddComponent<AudioSource>();	
			
			_hideEndZ = _defaultHouseDepth + 0.2f;	
			
			_transform = transform;
			
			// FindChild and the bone path must match the model hierarchy, or a null reference is
			// thrown and handled by the catch below.
			_heroObject = _transform.FindChild("hero").gameObject;
			_renderer = _heroObject.renderer;
			Transform boneLight = _transform.Find("hero_bone02/hero_bone03/hero_bone09/hero_bone10/hero_bone11");
			_lightPointTransform = boneLight.Find("hero_light_point");
			// The light object is placed at the bone point and parented to it, so it follows the
			// hand animation. UpdateTurnAround moves it by hand only while the hero turns.
			GameObject spotLightObj = new GameObject("Hero Light");
			_lightTransform = spotLightObj.transform;
			_lightTransform.position = _lightPointTransform.position;
			_lightTransform.parent = _lightPointTransform;
			_light = spotLightObj.AddComponent<Light>();
			_light.color = new Color(255.0f / 255, 188.0f / 255, 77.0f / 255);
			_light.range = 3f;
			_light.shadows = UnityEngine.LightShadows.Soft;
			_light.shadowStrength = 0.7f;
			_light.renderMode = LightRenderMode.ForcePixel;
			GameObject flares = boneLight.Find("candle_fire_point/cf_hero").gameObject;
			flares.renderer.material.SetFloat("_FramesCount", 16.0f);
			flares.renderer.material.SetFloat("_FPS", 30.0f);
			_flameObjects = new List<GameObject>();
			_flameObjects.Add(boneLight.Find("candle_fire_point").gameObject);
			
			// Settings are strings parsed with World._culture, so a decimal separator that does
			// not match that culture throws here.
			_crawlSpeed = Convert.ToSingle(World._settings["heroNoLightSpeed"], World._culture);
			_candleSpeed = Convert.ToSingle(World._settings["heroCandleSpeed"], World._culture);
			_oilLampSpeed = Convert.ToSingle(World._settings["heroOilLampSpeed"], World._culture);
			_walkSpeed = Convert.ToSingle(World._settings["heroLanternSpeed"], World._culture);
			
			_turnAroundTimeConst = Convert.ToSingle(World._settings["heroTurnAroundTime"], World._culture);
			
			_moveDepthTimeConst = Convert.ToSingle(World._settings["heroMoveDepthTime"], World._culture);			
			_climbLadderTimeConst = Convert.ToSingle(World._settings["heroClimbLadderTime"], World._culture);
			_ladderDetectionTolerance = Convert.ToSingle(World._settings["heroLadderDetectionTolerance"], World._culture);
			
			_swapTimeConst = Convert.ToSingle(World._settings["heroFadeTimeOnSwap"], World._culture);
			
			_repairLightTime = Convert.ToSingle(World._settings["heroRepairLightTime"], World._culture);
			_openDoorTime = Convert.ToSingle(World._settings["heroOpenDoorTime"], World._culture);
					
			_animation = animation;
			_animation["approach"].speed = 2.0f;
            
			// The derived speeds are distance over duration. For example, a 0.5 s depth time gives
			// (1.45 - 0.5) / 0.5 = 1.9 units per second, and a 4 s repair time gives 100 / 4 = 25
			// health per second.
			_climbLadderSpeed = _floorHeight / _climbLadderTimeConst;
			_moveDepthSpeed = (_defaultHouseDepth - _ladderPosZ) / _moveDepthTimeConst;
			_repairLightSpeed = 100.0f / _repairLightTime;
			_openDoorSpeed = 100.0f / _openDoorTime;			
			
			// by default Hero object is active and it is awake,
			// for house mode reset parameters will be called manually from start of world scene, 
			// for other scenes, Hero init and start run.
			_deadOnPrevLevel = false;
			_successfulHide = false;
			
			// This is only a provisional position per world state. ResetParameters sets the final
			// position and calls ChangeCurrentRoom.
			_currentRoom = 0;
			if (World._state == World.States.HOUSE)
			{
	            _posX = House._houseDesc[_currentRoom]._x + _startRoomX;
	            _posY = House._houseDesc[_currentRoom]._floor * _floorHeight + _heightOverFloor;
			}
            else
	        if (World._state == World.States.CORRIDOR)
			{
	            _posX = 12.0f;
	            _posY = _heightOverFloor;
			}
            else
			if (World._state == World.States.FOREST)
			{
	            _posX = 0.0f;
	            _posY = 0.0f;
			}
            
            // Touch play uses a shorter door distance and a clock zone widened by _halfWidth,
            // giving 0.5 + 0.65 = 1.15 on each side of the clock.
            _doorDetectDist = 1.0f;
            _clockDetectDist = 0.5f; 
			if (World._mobile)
			{
				_doorDetectDist = 0.7f;
				_clockDetectDist += _halfWidth;
			}
			
			_hasHeroFlameObjects = true;
			
			if (World._language == "JP")
			{
				_speakPauseTime = 0.6f;	
				_speakTalkTime = 0.21f;					
			}
		}
		catch (Exception e)
		{
			// Failure here is treated as fatal for the scene: the hero object is removed and the
			// main menu is shown.
			World._console.AddLog("EXCEPTION: an error occured while trying to create hero object.", false);
			World._console.AddLog(e.Message, false);
			Destroy(gameObject);
			World.SwitchOnMainMenu();
		}
	}
	
	/// <summary>
	/// Only the house resets itself. Corridor and forest scenes must call ResetParameters with
	/// their location.
	/// </summary>
	void Start ()
	{
		if (World._state == World.States.HOUSE)
		{
			ResetParameters();
		}
	}
	
	/// <summary>
	/// Puts the hero at the start of a location and chooses the hand light, light intensity, step
	/// sounds and speaking camera depth for it. It finishes by placing the transform, playing idle
	/// and clearing insanity and the button debounce. In the house it either starts the wake-up
	/// sequence or, in developer mode, goes straight to NORMAL.
	/// </summary>
	public void ResetParameters(Locations location = Locations.HOUSE)
	{
		World._console.AddLog("Reset HERO parameters. Location is " + location, false);
		
		_location = location;		
		_horDir = 1;
		_nearClockPos = Vector3.zero;

		if (_location == Locations.HOUSE)
		{		
			_currentRoom = 0;
	        _posX = House._houseDesc[_currentRoom]._x + _startRoomX;
	        _posY = House._houseDesc[_currentRoom]._floor * _floorHeight + _heightOverFloor;
	        _posZ = _defaultHouseDepth;
			// _currentRoom is already 0, so ChangeCurrentRoom treats room 0 as both previous and
			// current. It still runs the full room-entry setup.
			ChangeCurrentRoom(0);			
			_light.cullingMask = -1;
			LightLayersOnFloor(_currentRoom);
        	_speakOnRoomEnter = false;
			_speakOnEntranceDoor = false;
			_revealInterior = false;
			_newRoom = false;
			
			// Level 1 starts with the oil lamp and a faster crawl factor, _oilLampSpeed /
			// _crawlSpeed. Later levels start with a candle, its flame object shown, and a
			// delayed-interior sound queued.
			if (House._level == 1)
			{
				_handLight = HandLights.OIL_LAMP;
				_renderer.materials[2].mainTextureOffset = new Vector2(_actionSwitchTime, 0.0f);
				_speedCoefHandLight = _oilLampSpeed / _crawlSpeed;
				_light.intensity = 1.5f;
				_flameObjects[0].SetActive(false);
			}
			else
			{
				_handLight = HandLights.CANDLE;
				_renderer.materials[2].mainTextureOffset = new Vector2(0.0f, 0.0f);
				_speedCoefHandLight = _candleSpeed / _crawlSpeed;	
				_light.intensity = 1.0f;		
				_flameObjects[0].SetActive(true);
				_nextInteriorAudio = Sounds.GetRandomAudio("interior_delayed_appear");
			}
			
			_nextStepAudio = Sounds._audio["hero_house_step_1a"];
			_nextRepairLightAudio = Sounds.GetRandomAudio("repair_light");
			
			_onFloor = true;
        	_ghost = false;
			_speakCameraZ = -1.5f;
			
			UIControls.ChangeRepairButton(true, _closedDoorIsNear);
			
			// Any leftover action object (wake-up, repair, door or hide) is removed before a new
			// one may be created.
			Destroy(_actionObject);
			// HeroWakeUp gets this hero, its layer and the room origin. The hero starts fully
			// transparent in WAKE_UP, and Update keeps fading visibility even while paused.
			if (!World._developer)
			{
				_actionObject = new GameObject("HeroWakeUp");
				_actionObject.name = "HeroWakeUp";
				HeroWakeUp heroWakeUp = _actionObject.AddComponent<HeroWakeUp>();
				heroWakeUp._awakenHero = this;
				heroWakeUp._layer = _heroObject.layer;
				heroWakeUp._roomPosition = new Vector3(House._houseDesc[_currentRoom]._x, House._houseDesc[_currentRoom]._floor * _floorHeight, 0.0f);
				SetAlphaImmediate(Visibility.Layers.LAYER_AI, 0.0f);
				_visState = Visibility.VisibilityStates.STABLE;
				_state = Hero.States.WAKE_UP;
			}
			else
			{
				SetAlphaImmediate(Visibility.Layers.LAYER_AI, 1.0f);
				_visState = Visibility.VisibilityStates.STABLE;
				_state = Hero.States.NORMAL;
			}
		}
		else
	    if (_location == Locations.CORRIDOR)
		{
			SetAlphaImmediate(Visibility.Layers.LAYER_AI, 1.0f);
			_visState = Visibility.VisibilityStates.STABLE;
			// -1 marks no house room. ChangeCurrentRoom and the house branches of UpdateNormal
			// must not run with this value.
			_previousRoom = _currentRoom = -1;
			
	        _posX = 12.0f;
	        _posY = _heightOverFloor;
	        _posZ = _corridorDepth;
			_light.cullingMask = -1;
			_heroObject.layer = LayerMask.NameToLayer("Default");

			_handLight = HandLights.CANDLE;
			_renderer.materials[2].mainTextureOffset = new Vector2(0.0f, 0.0f);
			_speedCoefHandLight = 1.0f;		
			_light.intensity = 1.5f;
			_flameObjects[0].SetActive(true);
			
			_nextStepAudio = Sounds._audio["hero_house_step_1a"];
			
			_speakCameraZ = -3.2f;
			
			UIControls.ChangeRepairButton(false, 0);
			
			_state = Hero.States.NORMAL;
		}
		else
	    if (_location == Locations.FOREST || _location == Locations.CREDITS)
		{			
			_previousRoom = _currentRoom = -1;
			
	        _posX = 0.0f;
	        _posY = 0.0f;
	        _posZ = _forestDepth;
			_light.cullingMask = -1;
			_heroObject.layer = LayerMask.NameToLayer("Default");

			_handLight = HandLights.CANDLE;
			_renderer.materials[2].mainTextureOffset = new Vector2(0.0f, 0.0f);
			_speedCoefHandLight = 1.0f;							
			_light.intensity = 1.0f;
			_flameObjects[0].SetActive(true);

			_stepsCount = 0;
			// Forest steps count toward the first alternate-step sound from zero.
			_forestAltStepsCount = UnityEngine.Random.Range(_forestAltStepsCountMin, _forestAltStepsCountMax);
			_nextStepAudio = Sounds.GetRandomAudio("hero_forest_step");
			
			_speakCameraZ = -5.0f;
			
			UIControls.ChangeRepairButton(false, 0);
		
			_state = Hero.States.NORMAL;
		}

		_transform.position = new Vector3(_posX, _posY, _posZ);
        _transform.localScale = new Vector3(_horDir, 1.0f, 1.0f);
		
		// Material 1's texture offset is reset to 0 unless it is already 0.
		if (_renderer.materials[1].mainTextureOffset.x != 0.0f)
		{
			_renderer.materials[1].mainTextureOffset = new Vector2(0.0f, 0.0f);		
		}
		_animation.Play("idle");
        _speed = _walkSpeed;
        _speedCoef = _speedCoefHandLight;
		
		_insanity = 0.0f;
		_waitForButtonUp = false;
	}
	
	/// <summary>
	/// Removes two layers from the light's culling mask according to the room's layer. Rooms on
	/// layer 9 or 10 lose layers 11 and 12, and all others lose 9 and 10. Subtracting only clears a
	/// bit that is still set; both callers reset the mask to -1 just before the call.
	/// </summary>
	void LightLayersOnFloor(int room)
	{
		if (House._houseDesc[room]._layer == 9 || House._houseDesc[room]._layer == 10)
		{
			_light.cullingMask -= 1 << 11;
			_light.cullingMask -= 1 << 12;			
		}
		else
		{
			_light.cullingMask -= 1 << 9;
			_light.cullingMask -= 1 << 10;			
		}
	}

	/// <summary>
	/// Must run before Update in touch mode, since GetHorVerAxis, UpdateNormal and UseItem read
	/// _touchPad whenever no joystick is connected.
	/// </summary>
	public void AssignMobileControlProperty()
	{
		_touchPad = World._touchPadObject.GetComponent<TouchControl>();
	}

    /// <summary>
    /// Leaves the current room and enters roomNum. In the old room it deselects the interior
    /// object, removes the sparks and turns off a broken light's lamps. In the new room it resets
    /// per-room flags and timers, picks the portal appearance delay, starts the old room's portal
    /// disappearing and refreshes the camera. _currentRoom must be a valid house index when this is
    /// called.
    /// </summary>
    void ChangeCurrentRoom(int roomNum)
	{
		_previousRoom = _currentRoom;
		House._houseDesc[_previousRoom]._newPoltergeistToHero = true;
		House._houseDesc[_previousRoom].ChangeInteriorObjectSelection(_currentActiveInteriorObject);
		Destroy(House._houseDesc[_previousRoom]._sparksPlane);
		// The broken light of the room being left is shown as off, with the lit model hidden and
		// the unlit one shown.
		if (House._houseDesc[_previousRoom]._lightState == Room.LightStates.BROKEN)
		{
			foreach(Light light in House._houseDesc[_previousRoom]._lights)
			{
				light.enabled = false;
			}
			House._houseDesc[_previousRoom]._lightOnObject.renderer.enabled = false;
			House._houseDesc[_previousRoom]._lightOffObject.renderer.enabled = true;
		}
		
        _currentRoom = roomNum;
		// A broken light in the new room starts off; Update later makes it flicker once its health
		// is 50 or below.
		if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.BROKEN)
		{
			RoomLight.ResetBrokenLight();
			foreach(Light light in House._houseDesc[_currentRoom]._lights)
			{
				if (light.enabled)
				{							
					light.enabled = false;
					House._houseDesc[_currentRoom]._lightOnObject.renderer.enabled = false;
					House._houseDesc[_currentRoom]._lightOffObject.renderer.enabled = true;
				}
			}
		}
		
		// These flags arm one-time events for the new room: the entry phrase, the entrance-door
		// phrase, interior reveal and the portal phrase.
		_speakOnRoomEnter = true;
		_speakOnEntranceDoor = true;
		_revealInterior = true;
		_newRoom = true;
		_interiorWaitPhrasePlayed = false;
		_repairLightWithGhostPhrasePlayed = false;	
		House._hud.UnsetTutorial();	
		_newRoomX = 0;
		
		_heroObject.layer = House._houseDesc[_currentRoom]._layer;
		
		ResetRoomTime();
		
		// The delay is only rolled when the new room has a portal that has not appeared yet.
		_invisibleActiveRoomPortal = PortalCommon.GetActivePortalInRoom(_currentRoom);
        _portalRoomTime = 0.0f;
        if (_invisibleActiveRoomPortal != -1)
			_portalAppearsInRoomTime = UnityEngine.Random.Range(House._portalAppearsInRoomTimeMin, House._portalAppearsInRoomTimeMax);
		int previousPortal = PortalCommon.GetActivePortalInRoom(_previousRoom);
		if (previousPortal != -1)
			PortalCommon._portalScripts[previousPortal].SwitchOnDisappear();

		// Clearing the room background clip makes UpdateSound pick a new room hum on the next
		// frame.
		Sounds._roomBgSource.clip = null;
		_playSoundInEmptyRoom = false;
		// The cricket sound in an empty room is a 5% roll, made only while the entrance-door
		// room's state is 0.
		if (RoomCommon.GetRoomProperties(_currentRoom).empty && 
			House._houseDesc[HouseBuilder._entranceDoorRoom]._entranceDoorState == 0 &&
			UnityEngine.Random.value <= 0.05f)
		{
			_playSoundInEmptyRoom = true;
		}
		
		World._gameCamera.UpdateRoomsView();
	}
	
	// Update is called once per frame
	void Update () 
	{
		// While paused, only the wake-up fade is advanced.
		if (!_paused)
		{
			UpdateSound();

			// Room timers advance only in NORMAL in the house, with no swap running and no clock
			// being wound.
			if (_state == States.NORMAL)
			{
				UpdateNormal();
				if (!_swapping && _location == Locations.HOUSE && _clockWindUp == null)
				{
					UpdateRoomTime();
				}
			}
			if (_turningAround)
			{
				UpdateTurnAround();
			}

			// The state checks are separate ifs in pipeline order. A switch made by one update
			// therefore runs the next state's update in the same frame: NORMAL to MOVE_TO_LADDER,
			// and MOVE_TO_LADDER to CLIMB_LADDER.
			if (_state == Hero.States.MOVE_TO_LADDER)
			{
				UpdateMoveToLadder();
			}
			if (_state == Hero.States.CLIMB_LADDER)
			{
				UpdateClimbLadder();
			}
			if (_state == Hero.States.MOVE_TO_NORMAL)
			{
				UpdateMoveToNormal();
			}
			if (_state == Hero.States.BEGIN_HIDE)
			{
				UpdateBeginHide();
			}
			if (_state == Hero.States.HIDE)
			{
				UpdateHide();
			}
			if (_state == Hero.States.END_HIDE)
			{
				UpdateEndHide();
			}
			if (_state == Hero.States.FOREST_MOVE)
			{
				UpdateForestMove();
			}
			
			// The poltergeist countdown pauses during a swap or clock wind-up.
			if (_waitForAnimatedPoltergeistToPlay && !_swapping && _clockWindUp == null) 
				UpdateWaitForPoltergeistToPlay();
			
			if (_swapping) 
				UpdateSwap();
			if (_visState == Visibility.VisibilityStates.CHANGE)
				UpdateChangeVisibility();
			
			// A broken light in the current room flickers while its health is 50 or below. Above
			// that, any lamp that got turned on is forced back off every frame.
			if (_location == Locations.HOUSE && House._houseDesc[World._hero._currentRoom]._lightState == Room.LightStates.BROKEN)
			{	
				if (House._houseDesc[World._hero._currentRoom]._lightHealth <= 50.0f)
				{
					RoomLight.UpdateLight();
				}
				else
				{
					foreach(Light light in House._houseDesc[_currentRoom]._lights)
					{
						if (light.enabled)
						{							
							light.enabled = false;
							House._houseDesc[_currentRoom]._lightOnObject.renderer.enabled = false;
							House._houseDesc[_currentRoom]._lightOffObject.renderer.enabled = true;
						}
					}
				}
			}
		}
		else
		if (_state == Hero.States.WAKE_UP && _visState == Visibility.VisibilityStates.CHANGE)
			UpdateChangeVisibility();
	}
	
	/// <summary>
	/// One NORMAL frame. It reads the axes, may start a ladder move (and return early), moves or
	/// blocks the hero horizontally and picks the walk, crawl or idle clip. It plays footsteps and
	/// starts a turn-around on a direction change. In the house it then updates nearby-object
	/// flags, tutorials and touch or joystick actions; the forest shows its tutorials and the
	/// corridor changes level on input.
	/// </summary>
	void UpdateNormal()
	{
		Vector2 horVerAxis = GetHorVerAxis();
		float horAxis = horVerAxis.x;
		float verAxis = horVerAxis.y;
		// For example, axis 1, deltaTime 0.02, _speed 2 and _speedCoef 1 give xm = 0.04.
		float xm = horAxis * Time.deltaTime * _speed * _speedCoef;
        float newX = _posX + xm;

		if (_location == Locations.HOUSE)
		{
			// Clamped so ladder and phrase checks never see a position outside the room. With room
			// x 10, width 6 and newX 17, the raw value 7 becomes 6.
			_newRoomX = newX - House._houseDesc[_currentRoom]._x;
			if (_newRoomX < 0.0f)
			{
				_newRoomX = 0.0f;
			}
			else
			if (_newRoomX > House._houseDesc[_currentRoom].Width())
			{
				_newRoomX = House._houseDesc[_currentRoom].Width();
			}
			
			// ladder blinker disabling
			_upLadderIsNear = false;
			_downLadderIsNear = false;
			// On touch screens without a joystick, the ladder hint flags are recomputed from the
			// current position every frame.
			if (World._mobile && !World._joystickConnected)
			{
				if (CheckVerPassage(_posX - House._houseDesc[_currentRoom]._x, 1) == 1)
					_upLadderIsNear = true;
				if (CheckVerPassage(_posX - House._houseDesc[_currentRoom]._x, -1) == -1)
					_downLadderIsNear = true;
			}			
		}
				
		// Any vertical input picks _verDir. In the house a ladder in reach takes priority over
		// horizontal movement this frame; in the forest or credits the vertical move is passed to
		// Forest.ChangeLevel.
		if (verAxis != 0.0f)
		{
			if (verAxis > 0.0f)
			{
				_verDir = 1;
			}
			else
			{
				_verDir = -1;
			}
			
			if (_location == Locations.HOUSE)
			{
				if (CheckVerPassage(_newRoomX, _verDir) != 0)
				{
					World._gameCamera._autoZoom = true;
					if (House._interiorOnStandStill)
					{
						ResetRoomTime();
					}
					// enable through mobile tutorial
					if (World._mobile)
					{
						if (_verDir == 1)
						{
							// Moving on a ladder stores 1000 in the matching tutorial run counter.
							TimeEvent.EventCount ec = TimeEvent._runEventCount["tutorial_house_ladder_move_up"];
							ec.count = 1000;
							TimeEvent._runEventCount["tutorial_house_ladder_move_up"] = ec;
						}
						else
						{
							TimeEvent.EventCount ec = TimeEvent._runEventCount["tutorial_house_ladder_move_down"];
							ec.count = 1000;
							TimeEvent._runEventCount["tutorial_house_ladder_move_down"] = ec;
						}
					}
					SwitchOnMoveToLadder();
					return;
				}
			}
			else
			if (_location == Locations.FOREST || _location == Locations.CREDITS)
			{
				Forest.ChangeLevel(_verDir);
			}
		}
		
		if (!_forestMoving)
		{
			// A dead zone of 0.001 units per frame: smaller moves are treated as standing still,
			// and facing is kept.
			if (xm > 0.001f || xm < -0.001f)
			{
				_prevHorDir = _horDir;
				if (horAxis > 0.0f)
				{
				    _horDir = 1;
				}
				else
				{
					_horDir = -1;
				}
				
				// Outside the house movement is never blocked. In the house CheckHorPassage
				// decides and may itself switch to the neighbouring room.
				if (_location == Locations.FOREST || _location == Locations.CORRIDOR || _location == Locations.CREDITS || 
				    CheckHorPassage(_newRoomX, _halfWidth))
				{
					if (_location == Locations.HOUSE)
					{
						World._gameCamera._autoZoom = true;
						if (House._interiorOnStandStill)
						{
							ResetRoomTime();
						}
					}
					_posX = newX;
					_transform.position = new Vector3(_posX, _posY, _posZ);
					
					// The hero walks upright outside the house, with a lantern, or in a lit room;
					// otherwise it crawls. The coefficient has a floor of 0.3, so a 0.1 deflection
					// moves at 0.3 of full speed.
					if (_location == Locations.FOREST || _location == Locations.CORRIDOR || _location == Locations.CREDITS || _handLight == HandLights.LANTERN ||
						House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON)
					{
				        _speed = _walkSpeed;
						_speedCoef = Mathf.Max(0.3f, Mathf.Abs(horAxis));
				        if (_animationName != "walk")
				        {
							if (World._crossFadeAnimation)
						        _animation.CrossFade("walk");
							else
						        _animation.Play("walk");
							_animationName = "walk";
							_prevStepTime = 0.0f;
							_stepFrequency = _stepFrequencyLantern;
				        }
						_animation["walk"].speed = _speedCoef;
					}
					else
					{
				        _speed = _crawlSpeed;
						// When crawling, the hand-light factor multiplies the deflection. For
						// example, a factor of 1.5 with a 0.5 deflection gives 0.75.
						_speedCoef = _speedCoefHandLight * Mathf.Max(0.3f, Mathf.Abs(horAxis));
				        if (_animationName != "crawl")
				        {
							if (World._crossFadeAnimation)
						        _animation.CrossFade("crawl");
							else
						        _animation.Play("crawl");
							_animationName = "crawl";
							_prevStepTime = 0.0f;
							
							if (_handLight == HandLights.NONE)
							{
								_stepFrequency = _stepFrequencyNoLight;
							}
							else
							if (_handLight == HandLights.CANDLE)
							{
								_stepFrequency = _stepFrequencyCandle;
							}
							else
							if (_handLight == HandLights.OIL_LAMP)
							{
								_stepFrequency = _stepFrequencyOilLamp;
							}
				        }
						_animation["crawl"].speed = _speedCoef;
					}
				}
				else
				if (_animationName != "idle")
				{
					// Blocked by a wall or closed door: the hero snaps to _halfWidth from that
					// side of the room and goes idle.
					if (_location == Locations.HOUSE)
					{
						if (_horDir == 1)
						{
							_posX = House._houseDesc[_currentRoom]._x + House._houseDesc[_currentRoom].Width() - _halfWidth;
							_transform.position = new Vector3(_posX, _posY, _posZ);
						}
						else
							if (_horDir == -1)
						{
							_posX = House._houseDesc[_currentRoom]._x + _halfWidth;
							_transform.position = new Vector3(_posX, _posY, _posZ);
						}
					}
					if (World._crossFadeAnimation)
						_animation.CrossFade("idle");
					else
						_animation.Play("idle");
					_animationName = "idle";
				}
			}
			else
            if (_animationName != "idle")
            {
				// A sub-threshold move cross-fades to idle normally, while a true zero move
				// cross-fades with zero fade length.
				if (Mathf.Abs(xm) != 0.0f)
				{
					if (World._crossFadeAnimation)
						_animation.CrossFade("idle");
					else
						_animation.Play("idle");
					_animationName = "idle";
				}
				else
				{
					if (World._crossFadeAnimation)
						_animation.CrossFade("idle", 0.0f);
					else
						_animation.Play("idle");
					_animationName = "idle";
				}
            }
		}

		// Footsteps only sound while a walking or crawling clip is the current one.
		if (_animationName == "crawl" || _animationName == "walk")
		{
			if (_location == Locations.FOREST || _location == Locations.CREDITS)
			{
				ForestStepSound();
			}
			else
			{
				HouseStepSound();
			}
		}
		
		// The model flips at once through a negative x scale. The light keeps its world position
		// and is eased back to the bone by UpdateTurnAround.
		if (_horDir != _prevHorDir)
		{
			_turnAroundTime = 0.0f;
			_lightStartX = _lightTransform.position.x;
			_lightStartY = _lightTransform.position.y;
			_lightStartZ = _lightTransform.position.z;
			
			_transform.localScale = new Vector3(_horDir, 1.0f, 1.0f);
			_turningAround = true;
		}
		
		if (_location == Locations.HOUSE && !_swapping)
		{
			// The portal phrase fires once per room entry, the first NORMAL frame a visible portal
			// is in reach.
			if (_portalIsNear && _newRoom)
			{
				TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "enter_room_portal");
				_newRoom = false;
			}
			
			// The entry phrase waits until the hero is within 0.1 of the room's middle. It is
			// skipped in the entrance-door room, in rooms with a clock and during a clock wind-up.
			if (_speakOnRoomEnter && _currentRoom != HouseBuilder._entranceDoorRoom && House._houseDesc[_currentRoom]._clock.clockObject == null && _clockWindUp == null)
			{
				float ourRoomSpeakDist = House._houseDesc[_currentRoom].Width() / 2.0f;
				if (Mathf.Abs(_newRoomX - ourRoomSpeakDist) < 0.1f) 
				{
					// Rooms in the last _newRoomsCount entries of _houseDesc get the
					// "enter_new_room" phrase instead.
					if (_currentRoom >= House._houseDesc.Count - House._newRoomsCount)
					{
						TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "enter_new_room", 3.0f);					
					}
					else
					{
						TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "enter_room", 3.0f);
					}
					_speakOnRoomEnter = false;
				}
			}
			
			// Nearby-object searches are skipped while an action object (repair, door, hide,
			// wake-up) exists.
			if (_actionObject == null)
			{			
				if (House._houseDesc[_currentRoom]._clock.clockObject != null && _clockWindUp == null)
				{
					FindClock();
				}
				else
				{
					_clockIsNear = false;
					_nearClockPos = Vector3.zero;
				}
				
				// A clock in reach suppresses the hide-place search. On level 1 hide places are
				// ignored unless in developer mode.
				if ((House._level != 1 || World._developer) && !_clockIsNear && House._houseDesc[_currentRoom]._hasHidePlace)
				{
					FindHidePlace();	
				}
				else
				{
					_hidePlaceIsNear = false;
				}
				
				if (House._houseDesc[_currentRoom]._hasPoltergeist && !_revealInterior)
				{
					CheckPoltergeist();
				}
				else
				{
					if (_animatedPoltergeistDelayTime == -1)
						_waitForAnimatedPoltergeistToPlay = false;
				}
			}
			
			int portal = PortalCommon.GetActivePortalInRoom(_currentRoom);
			if (portal != -1)
			{
				FindPortal(portal);
			}
			else
			{
				_portalIsNear = false;
			}
				
			// Only the door on the side the hero faces counts. The right door belongs to the right
			// neighbour and the left door to the current room, matching how CheckHorPassage reads
			// _doorOpened.
			if (_horDir == 1 && 
				House._houseDesc[_currentRoom]._rightNeighbour != -1 && 
				!House._houseDesc[House._houseDesc[_currentRoom]._rightNeighbour]._doorOpened && 
				House._houseDesc[_currentRoom]._x + House._houseDesc[_currentRoom].Width() - _posX < _doorDetectDist)
			{
				_closedDoorIsNear = 1;
			}
			else
			if (_horDir == -1 && 
				House._houseDesc[_currentRoom]._leftNeighbour != -1 && 
				!House._houseDesc[_currentRoom]._doorOpened && 
				_posX - House._houseDesc[_currentRoom]._x < _doorDetectDist)
			{
				_closedDoorIsNear = -1;
			}
			else
			{
				_closedDoorIsNear = 0;
			}
		
			// SWITCH TUTORIALS
			if (World._developer || TimeEvent._firstPhraseOnHomeWakePlayed && TimeEvent._firstPhraseOnHomeRoomPlayed)
			{
				Tutorial.Reset();
				if (!TimeEvent._manualZoomOutOccurred && House._level == 1 && House._visitHomeCount >= 2 && 
				    House._houseTime >= 10.0f && House._houseTime <= 20.0f && World._mobile)
				{
					Tutorial.Add(Tutorial.TutorialTypes.MOBILE_ZOOM_OUT);
				}
	
				if (_clockIsNear)
				{
					if (TimeEvent._runEventCount["clock_wind_up"].count < TimeEvent._runEventCount["clock_wind_up"].countConst)
					{
						TimeEvent.EventCount ec = TimeEvent._runEventCount["tutorial_clock"];
						ec.count = 0;
						TimeEvent._runEventCount["tutorial_clock"] = ec;
						Tutorial.Add(Tutorial.TutorialTypes.CLOCK);
					}
				}
				if (_closedDoorIsNear != 0)
				{
					Tutorial.Add(Tutorial.TutorialTypes.OPEN_DOOR);
				}
				if (_openingDoor != -1)
				{
					Tutorial.Add(Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS);
				}			
				if (_portalIsNear)
				{
					Tutorial.Add(Tutorial.TutorialTypes.PORTAL);
				}
				bool upLadderIsNear = false;
				bool downLadderIsNear = false;
				if (World._mobile && !World._joystickConnected)
				{
					if (CheckVerPassage(_posX - House._houseDesc[_currentRoom]._x, 1) == 1)
						upLadderIsNear = true;
					if (CheckVerPassage(_posX - House._houseDesc[_currentRoom]._x, -1) == -1)
						downLadderIsNear = true;
				}
				// On touch screens, ladder hints replace the light tutorials while the hero stands
				// at a ladder.
				if (!World._mobile || World._joystickConnected || (!upLadderIsNear && !downLadderIsNear))
				{
					if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.OFF)
					{
						Tutorial.Add(Tutorial.TutorialTypes.TURN_ON_LIGHT);
					}
					else
					if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.BROKEN)
					{
						Tutorial.Add(Tutorial.TutorialTypes.REPAIR_LIGHT);
					}
				}
				if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON && _interiorRoomTime > 2.0f)
				{
					Tutorial.Add(Tutorial.TutorialTypes.INTERIOR);
				}
				if (_repairingLight)
				{
					Tutorial.Add(Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS);
				}				
				if (_hidePlaceIsNear && House._level != 1)
				{
					Tutorial.Add(Tutorial.TutorialTypes.HIDE);
				}
				if (World._mobile && !World._joystickConnected)
				{
					if (upLadderIsNear)
						Tutorial.Add(Tutorial.TutorialTypes.MOBILE_LADDER_UP);
					if (downLadderIsNear)
						Tutorial.Add(Tutorial.TutorialTypes.MOBILE_LADDER_DOWN);
				}
				Tutorial.Set();
			}
			
			if (World._gameInputEnabled)
			{
				if (World._joystickConnected)
				{
					HandleButtonControls(horAxis, verAxis);
				}
				else
				{
					if (_actionObject == null)
					{
						// With no action running, a tap on the player or on a nearby hide place
						// uses an item; otherwise a tap on a nearby clock winds it.
						if (_touchPad.ClickOnPlayerBegan || (_hidePlaceIsNear && (_touchPad.WasClickOnHidePlace || House._hud._hideIconPressed)))
						{
							UseItem();
						}
						else
						if (_clockIsNear && _touchPad.WasClickOnClock)
						{
							_endX = _posX;
							WindUpClock();
							Input.ResetInputAxes();
						}
					}

					// A vertical swipe toggles the room light, or continues repairing it if it is
					// broken. It is ignored while a door is opening or a repair is already
					// running.
					if (_touchPad.WasVerSwipe && _openingDoor == -1 && !_repairingLight)
					{
						if (House._houseDesc[_currentRoom]._lightState != Room.LightStates.BROKEN)
						{
							RoomLight.TurnLight(_currentRoom);
						}
						else
						{
							ContinueRepairingLight();
						}
					}
					
					// A touch repair continues only while the horizontal touch input stays at
					// zero.
					if (_repairingLight)
					{
						if (_touchPad.Position.x != 0.0f || _state == States.MOVE_TO_LADDER)
						{
							BreakRepairingLight();
						}
						else
						{
							ContinueRepairingLight();
						}
					}
					
					// A door starts opening only on the frame the drag leaves zero toward the
					// door's side, or while the HUD open-door icon is pressed.
					if (_openingDoor == -1 && !_repairingLight)
					{
						if (_closedDoorIsNear < 0)
						{
							if ((_touchPad.OpenDoorPrevPosition.x == 0.0f && _touchPad.OpenDoorPosition.x < 0.0f) ||
								House._hud._openDoorIconPressed)
							{
								ContinueOpeningDoor();
							}
						}
						if (_openingDoor == -1 && _closedDoorIsNear > 0)
						{
							if ((_touchPad.OpenDoorPrevPosition.x == 0.0f && _touchPad.OpenDoorPosition.x > 0.0f) || 
								House._hud._openDoorIconPressed)
							{
								ContinueOpeningDoor();
							}
						}
					}
					// An opening door is kept going each frame until a vertical drag, a drag back
					// against the facing, or the break icon stops it.
					if (_openingDoor != -1)
					{
						if (_touchPad.Position.y != 0.0f || 
						    (_prevHorDir < 0 && _touchPad.OpenDoorPosition.x > 0.0f) ||
						    (_prevHorDir > 0 && _touchPad.OpenDoorPosition.x < 0.0f) || 
						    House._hud._breakOpeningDoorIconPressed)
						{
							BreakOpeningDoor(false);
						}
						else
						{
							ContinueOpeningDoor();
						}
					}
				}
			}
		}
		else
		if (_location == Locations.FOREST)
		{
			// The forest tutorials are rebuilt every frame and hidden during a forest move.
			Tutorial.Reset();
			if (!_forestMoving)
			{
				if (Forest._houseIsNear)
				{
					Tutorial.Add(Tutorial.TutorialTypes.FOREST_HOUSE);
				}
				if (Forest._forestTime > 10.0f)
				{
					if (TimeEvent._runEventCount["forest_ver_move"].count < TimeEvent._runEventCount["forest_ver_move"].countConst)
					{
						TimeEvent.EventCount ec = TimeEvent._runEventCount["tutorial_forest_ver_move"];
						ec.count = 0;
						TimeEvent._runEventCount["tutorial_forest_ver_move"] = ec;
						Tutorial.Add(Tutorial.TutorialTypes.FOREST_VER_MOVE);
					}
				}
			}
			Tutorial.Set();
		}
		else
		if (_location == Locations.CORRIDOR)
		{
			// In the corridor the only action is leaving through Corridor.ChangeLevel.
			if (World._gameInputEnabled)
			{
				if (World._joystickConnected)
				{
					HandleButtonControls(horAxis, verAxis);
				}
				else
				{
					if (_touchPad.ClickOnPlayerBegan)
						Corridor.ChangeLevel();
				}
			}
		}
	}
	
	/// <summary>
	/// Joystick and keyboard actions. _waitForButtonUp makes each press act once: a press sets it,
	/// and the matching release or an upward axis clears it. Holding Action with the stick centred
	/// opens a nearby door or repairs a broken light, and releasing Action or moving breaks either
	/// one.
	/// </summary>
	void HandleButtonControls(float horAxis, float verAxis)
	{
		if (_location == Locations.HOUSE)
		{
			if (_waitForButtonUp)
			{
				if (Input.GetButtonUp("Action"))
				{
					_waitForButtonUp = false;
					_waitForOpenDoorButtonUp = false;
				}
				if (Input.GetAxis("Vertical") > 0.0f || Input.GetButtonUp("Use"))
				{
					_waitForButtonUp = false;
				}
			}
			else
			{
				if (Input.GetButtonDown("Action"))
				{
					_waitForButtonUp = true;
					if (_closedDoorIsNear == 0 && House._houseDesc[_currentRoom]._lightState != Room.LightStates.BROKEN)
						RoomLight.TurnLight(_currentRoom);
				}
				if (Input.GetAxis("Vertical") > 0.0f || Input.GetButtonDown("Use"))
				{
					_waitForButtonUp = true;
					UseItem();
				}
			}
			// _waitForOpenDoorButtonUp stops the same held press that opened a door from going on
			// to repair the light. It is cleared only when Action is released.
			if (Input.GetButton("Action") && horAxis == 0.0f && verAxis == 0.0f)
			{
				if (_closedDoorIsNear != 0)
				{
					ContinueOpeningDoor();
				}
				else
				if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.BROKEN && !_waitForOpenDoorButtonUp)
				{
					ContinueRepairingLight();
				}
			}
			if (_repairingLight)
			{			
				if (Input.GetButtonUp("Action") || horAxis != 0.0f || verAxis != 0.0f)
				{
					BreakRepairingLight();
				}
			}
			if (_openingDoor != -1)
			{			
				if (Input.GetButtonUp("Action") || horAxis != 0.0f || verAxis != 0.0f)
				{
					BreakOpeningDoor(false);
				}
			}
		}
		else
		if (_location == Locations.CORRIDOR)
		{			
			if (_waitForButtonUp)
			{
				if (Input.GetAxis("Vertical") > 0.0f || Input.GetButtonUp("Use"))
				{
					_waitForButtonUp = false;
				}
			}
			else
		    if (Input.GetAxis("Vertical") > 0.0f || Input.GetButtonDown("Use"))
			{
				_waitForButtonUp = true;
				Corridor.ChangeLevel();
			}
		}
	}
	
	/// <summary>
	/// Returns (horizontal, vertical) input. It is zero when game input is off, comes from the
	/// joystick axes when one is connected, and comes from the touch pad and HUD ladder icons
	/// otherwise.
	/// </summary>
	Vector2 GetHorVerAxis()
	{
		float horAxis = 0.0f;
		float verAxis = 0.0f;
		if (World._gameInputEnabled)
		{
			if (World._joystickConnected)
			{
				horAxis = Input.GetAxis("Horizontal");
				verAxis = Input.GetAxis("Vertical");
			}
			else
			{
				horAxis = _touchPad.Position.x;
				// Touch vertical input is ignored between -0.2 and 0.6, so a drag of 0.5 does
				// nothing while -0.3 or 0.7 pass through.
				if (_touchPad.Position.y <= -0.2f || _touchPad.Position.y > 0.6f)
				{
					verAxis = _touchPad.Position.y;
				}
				// A pressed HUD ladder icon overrides the touch value with a full 1 or -1.
				if (_location == Locations.HOUSE)
				{
					if (House._hud._ladderUpIconPressed)
					{
						verAxis = 1.0f;
					}
					else
					if (House._hud._ladderDownIconPressed)
					{
						verAxis = -1.0f;
					}
				}
			}
		}
		return new Vector2(horAxis, verAxis);
	}
	
	/// <summary>
	/// Plays a house footstep each time the current clip's time has advanced more than
	/// _stepFrequency since the last step. It alternates between the two step clips, and each step
	/// in the house may also trigger a floor squeak.
	/// </summary>
	void HouseStepSound()
	{
		if (_animation[_animationName].time - _prevStepTime > _stepFrequency)
		{
			_prevStepTime = _animation[_animationName].time;
			Sounds.PlaySingleSound(_audioSource, _nextStepAudio);
			if (_nextStepAudio.clip == Sounds._audio["hero_house_step_1a"].clip)
			{
				_nextStepAudio = Sounds._audio["hero_house_step_1b"];
			}
			else
			{
				_nextStepAudio = Sounds._audio["hero_house_step_1a"];
			}
			if (_location == Locations.HOUSE)
			{
				RoomSound();
			}
		}
	}

	/// <summary>
	/// Counts forest steps. On the alternate count it plays an alternate sound, rerolls the next
	/// count and adds the normal step half the time. Other steps play a random forest step that
	/// differs from the previous clip.
	/// </summary>
	void ForestStepSound()
	{
		if (_animation[_animationName].time - _prevStepTime > _stepFrequency)
		{
			_prevStepTime = _animation[_animationName].time;	
			_stepsCount++;
			if (_stepsCount == _forestAltStepsCount)
			{
				Sounds.PlaySingleSound(_audioSource, Sounds.GetRandomAudio("alt_forest_step"));
				_stepsCount = 0;
				_forestAltStepsCount = UnityEngine.Random.Range(_forestAltStepsCountMin, _forestAltStepsCountMax);
				if (UnityEngine.Random.value <= 0.5f)
				{
					Sounds.PlaySingleSound(_audioSource, _nextStepAudio);
					_nextStepAudio = Sounds.GetRandomAudio("hero_forest_step", _nextStepAudio.clip);
				}
			}
			else
			{
				Sounds.PlaySingleSound(_audioSource, _nextStepAudio);
				_nextStepAudio = Sounds.GetRandomAudio("hero_forest_step", _nextStepAudio.clip);
			}
		}
	}

	/// <summary>
	/// Each step has a chance equal to the room's _soundProbability to play a floor squeak.
	/// </summary>
	void RoomSound()
	{
		if (UnityEngine.Random.value <= House._houseDesc[_currentRoom]._soundProbability)
		{
			Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("floor_squeak"));
		}
	}
	
	/// <summary>
	/// Eases the light from where it was when the turn began toward the bone point, over
	/// _turnAroundTimeConst. Halfway through the turn the light sits midway.
	/// </summary>
	void UpdateTurnAround()
	{
		_turnAroundTime += Time.deltaTime;
        float turnAroundPass = _turnAroundTime / _turnAroundTimeConst;
		if (turnAroundPass >= 1.0f)
		{
			_prevHorDir = _horDir;
			_turningAround = false;
		}
		else
		{
			_lightX = _lightStartX + (_lightPointTransform.position.x - _lightStartX) * turnAroundPass;
			_lightY = _lightStartY + (_lightPointTransform.position.y - _lightStartY) * turnAroundPass;
			_lightZ = _lightStartZ + (_lightPointTransform.position.z - _lightStartZ) * turnAroundPass;
			_lightTransform.position = new Vector3(_lightX, _lightY, _lightZ);
		}
	}
	
	/// <summary>
	/// Checks the room's hide places, up to the room's stage, against the hero's room x, and
	/// selects the one in range. A later entry out of range deselects itself but does not clear a
	/// match found earlier. Hiding is only possible in a room that is not lit, unless
	/// House._hideInLightRoom is set.
	/// </summary>
	void FindHidePlace()
	{
		bool find = false;
		if (House._houseDesc[_currentRoom]._lightState != Room.LightStates.ON || House._hideInLightRoom)
		{
			float actorRoomX = _posX - House._houseDesc[_currentRoom]._x;
			foreach(KeyValuePair<string, RoomCommon.InteriorObject> kvp in RoomCommon.GetRoomProperties(_currentRoom).hidePlaces)
			{
				if (kvp.Value.stage <= House._houseDesc[_currentRoom]._stage)
				{
					if (actorRoomX >= kvp.Value.startX && actorRoomX <= kvp.Value.endX)
					{
						find = true;
						_currentActiveInteriorObject = kvp.Key;
						House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(kvp.Key, true);					
					}
					else
					{
						if (!find)
							_currentActiveInteriorObject = string.Empty;
						House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(kvp.Key, false);
					}
				}
			}
		}
		_hidePlaceIsNear = find;
	}
	
	/// <summary>
	/// Marks the clock near when the room is lit and still has a "clock" entry, and the hero is
	/// within _clockDetectDist of its x. A near clock takes the selection away from a hide place.
	/// </summary>
	void FindClock()
	{		
        _clockIsNear = false;
		_nearClockPos = Vector3.zero;
		if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON &&
			House._houseDesc[_currentRoom]._interiorObjectsProperties.ContainsKey("clock"))
		{
			float actorRoomX = _posX - House._houseDesc[_currentRoom]._x;
			if (actorRoomX >= RoomCommon.GetRoomProperties(_currentRoom).clockX - _clockDetectDist &&
			    actorRoomX <= RoomCommon.GetRoomProperties(_currentRoom).clockX + _clockDetectDist)
			{
				_clockIsNear = true;
				_nearClockPos = new Vector3(House._houseDesc[_currentRoom]._x + RoomCommon.GetRoomProperties(_currentRoom).clockX,
					House._houseDesc[_currentRoom]._floor * _floorHeight, RoomCommon.GetRoomProperties(_currentRoom).clockZ);
				if (_hidePlaceIsNear)
				{
					House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(_currentActiveInteriorObject);
				}
				_currentActiveInteriorObject = "clock";
				House._houseDesc[_currentRoom].ChangeInteriorObjectSelection("clock", true);
			}
			else
			{
				if (!_hidePlaceIsNear)
					_currentActiveInteriorObject = string.Empty;
				House._houseDesc[_currentRoom].ChangeInteriorObjectSelection("clock", false);
			}
		}
	}
	
	/// <summary>
	/// Counts the wind-up and removes "clock" from the room's interior objects, so FindClock will
	/// not offer it again. It attaches ClockWindUp to the clock, stamps the last event time and
	/// starts the wind and ticking sounds. While _clockWindUp is set, room timers and the
	/// poltergeist countdown are held.
	/// </summary>
	void WindUpClock()
	{
		World._console.AddLog("Hero winded up the CLOCK.", false);
		TimeEvent.EventCount ec = TimeEvent._runEventCount["clock_wind_up"];
		ec.count++;
		TimeEvent._runEventCount["clock_wind_up"] = ec;
		_currentActiveInteriorObject = string.Empty;
		House._houseDesc[_currentRoom]._interiorObjectsProperties["clock"].selectionVisibility._deactivateGameObject = false;
		House._houseDesc[_currentRoom]._interiorObjectsProperties["clock"].selectionVisibility._destroyGameObject = true;
		House._houseDesc[_currentRoom].ChangeInteriorObjectSelection("clock");
		House._houseDesc[_currentRoom]._interiorObjectsProperties.Remove("clock");
		_clockWindUp = House._houseDesc[_currentRoom]._clock.clockObject.AddComponent<ClockWindUp>(); 
		_clockWindUp._roomIndex = _currentRoom;
		_clockWindUp._timeBonus = House._houseDesc[_currentRoom]._clock.timeBonus;
		TimeEvent._lastEventTime = House._houseTime;
		Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["clock_wind_up"], -1, true);
		Sounds.PlayContinuousSound(Sounds._clockBgSource, Sounds._audio["ticking_clock"], false, true, -1, true);
        ResetRoomTime();
        _clockIsNear = false;
		_nearClockPos = Vector3.zero;
	}
	
	/// <summary>
	/// Schedules at most one animated poltergeist. All of these must hold: poltergeist time, a high
	/// enough room stage, the room newly entered or one already pending, not played before in this
	/// room, under the global count, and the cooldown passed or none played yet. The hero must also
	/// be inside the poltergeist's x span. A random roll against the per-name probability then
	/// picks a delay in [0, max).
	/// </summary>
	void CheckPoltergeist()
	{
		bool poltergeistIn = false;
		if (PoltergeistCommon._timeForPoltergeist)
		{
			RoomCommon.Poltergeist roomPoltergeist = RoomCommon.GetRoomProperties(_currentRoom).poltergeist;
			
			if (House._houseDesc[_currentRoom]._stage >= roomPoltergeist.stage)
			{
				if (House._houseDesc[_currentRoom]._newPoltergeistToHero || _waitForAnimatedPoltergeistToPlay)
				{
					if (!House._houseDesc[_currentRoom]._animatedPoltergeistPlayed && 
						PoltergeistCommon._animatedPoltergeistsCount < PoltergeistCommon._animatedPoltergeistsCountConst)
					{
						if (House._houseTime - PoltergeistCommon._lastAnimatedPoltergeistTime > PoltergeistCommon._animatedPoltergeistsCooldown ||
							PoltergeistCommon._animatedPoltergeistsCount == 0)
						{
							float actorRoomX = _posX - House._houseDesc[_currentRoom]._x;
							if (actorRoomX >= roomPoltergeist.startX && actorRoomX <= roomPoltergeist.endX)
							{
								House._houseDesc[_currentRoom]._newPoltergeistToHero = false;
								poltergeistIn = true;
								float randomValue = UnityEngine.Random.value;
								if (_animatedPoltergeistDelayTime == -1 && 
									House._animatedPoltergeistProbability[roomPoltergeist.name] >= randomValue)
								{
									_waitForAnimatedPoltergeistToPlay = true;
									_animatedPoltergeistDelayTime = UnityEngine.Random.Range(0.0f, PoltergeistCommon._animatedPoltergeistsMaxDelayTime);
									if (World._showConsoleHints)
										World._console.AddLog("Animated poltergeist " + roomPoltergeist.name.ToUpper() + 
											" will possibly be activated in " + (Mathf.Round(_animatedPoltergeistDelayTime * 100.0f) / 100.0f).ToString(World._culture) +
											" seconds (rnd = " + (Mathf.Round(randomValue * 100.0f) / 100.0f).ToString(World._culture) + ").", false);
								}
								else
								if (_animatedPoltergeistDelayTime == -1 && World._showConsoleHints)
								{
									World._console.AddLog("Animated poltergeist " + roomPoltergeist.name.ToUpper() + 
									" was NOT activated (rnd = " + (Mathf.Round(randomValue * 100.0f) / 100.0f).ToString(World._culture) + ").", false);				
								}
							}
						}
					}
				}
			}
		}
		
		// The countdown in UpdateWaitForPoltergeistToPlay only runs while this keeps the wait flag
		// true, which means the hero stays in the span with the conditions met.
		if (poltergeistIn && _animatedPoltergeistDelayTime != -1)
		{
			_waitForAnimatedPoltergeistToPlay = true;
		}
		else
		{
			_waitForAnimatedPoltergeistToPlay = false;
		}
	}
	
	/// <summary>
	/// When the delay runs out, the room's poltergeist animation plays, the shared counters and
	/// times are updated, and the delay sentinel goes back to -1.
	/// </summary>
	void UpdateWaitForPoltergeistToPlay()
	{
		if (_animatedPoltergeistDelayTime > 0.0f)
		{
			_animatedPoltergeistDelayTime -= Time.deltaTime;
		}
		else
		{
			_animatedPoltergeistDelayTime = -1;
			PoltergeistCommon._lastPoltergeistTime = PoltergeistCommon._lastAnimatedPoltergeistTime = House._houseTime;
			PoltergeistCommon._animatedPoltergeistsCount++;
			House._houseDesc[_currentRoom].PlayPoltergeistAnimation();
			_waitForAnimatedPoltergeistToPlay = false;
		}
	}
    
	/// <summary>
	/// A visible portal is in reach within 1 unit of the room's middle. In a 6-wide room that is x
	/// from 2 to 4.
	/// </summary>
	void FindPortal(int portalInRoomIndex)
	{
		_portalIsNear = false;
		if (PortalCommon._portalScripts[portalInRoomIndex]._visible)
		{		
			float actorRoomX = _posX - House._houseDesc[_currentRoom]._x;
			float middleOfRoom = House._houseDesc[_currentRoom].Width() / 2.0f;
			float left = middleOfRoom - 1.0f;
			float right = middleOfRoom + 1.0f;
			if (actorRoomX >= left && actorRoomX <= right)
			{
				_portalIsNear = true;
			}
		}
	}
	
	/// <summary>
	/// Adds deltaTime * _repairLightSpeed to the repair. RoomLight.RepairLight returns true when
	/// done, so _repairingLight stays true until then. The first repairing frame resets the HUD
	/// sand clock and creates the repair action object; completion removes it and restores full
	/// visibility. A ghost phrase plays once per room if any enemy exists.
	/// </summary>
	void ContinueRepairingLight()
	{
		if (!_repairLightWithGhostPhrasePlayed && EnemyCommon._enemies.Count > 0)
		{
			Sounds.PlayRandomPhrase("ph_" + Sounds._housePhase.ToString(World._culture) + "_repair_light_ghost");
			_repairLightWithGhostPhrasePlayed = true;
		}
		float repairTime = Time.deltaTime * _repairLightSpeed;
        _repairingLight = !RoomLight.RepairLight(_currentRoom, repairTime);
		if (_repairingLight && _actionObject == null)
		{
			House._hud.UnsetTutorial();
			if (!World._simplifiedShaders)
			{
				House._hud._sandClockMaterial.SetFloat("_Threshold", 0.0f);
			}
			else
			{
				House._hud._sandClockMaterial.SetFloat("_Cutoff", 0.05f);
				House._hud._sandClockMaterialDown.SetFloat("_Cutoff", 0.95f);
			}
			if (World._mobile)
				House._hud.CalculateTutorialIconPos(Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS);
			CreateActionObject("hero_repair", "hero_light", _heroObject);
			House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(_currentActiveInteriorObject);
		}
		else
		if (!_repairingLight && _actionObject != null)
		{
			Destroy(_actionObject);
			SetAlphaImmediate(Visibility.Layers.LAYER_AI, 1.0f);
		}
	}
	
	/// <summary>
	/// Opens the door on the facing side by deltaTime * _openDoorSpeed. OpenDoor returns -1 once
	/// nothing is opening, which removes the action object. Nearby flags are cleared so other hints
	/// stop while the door is worked.
	/// </summary>
	void ContinueOpeningDoor()
	{
		_hidePlaceIsNear = false;
		_downLadderIsNear = false;
		_upLadderIsNear = false;
		float openTime = Time.deltaTime * _openDoorSpeed;
		if (_closedDoorIsNear == 1)
		{
        	_openingDoor = RoomDoor.OpenDoor(House._houseDesc[_currentRoom]._rightNeighbour, openTime);
		}
		else
		{
        	_openingDoor = RoomDoor.OpenDoor(_currentRoom, openTime);
		}
		_waitForFingerUp = true;
		_waitForOpenDoorButtonUp = true;
		if (_openingDoor != -1 && _actionObject == null)
		{
			House._hud.UnsetTutorial();
			if (!World._simplifiedShaders)
			{
				House._hud._sandClockMaterial.SetFloat("_Threshold", 0.0f);
			}
			else
			{
				House._hud._sandClockMaterial.SetFloat("_Cutoff", 0.05f);
				House._hud._sandClockMaterialDown.SetFloat("_Cutoff", 0.95f);
			}
			CreateActionObject("hero_open_door", "hero_door", _heroObject);
			House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(_currentActiveInteriorObject);
		}
		else
		if (_openingDoor == -1 && _actionObject != null)
		{
			Destroy(_actionObject);
			SetAlphaImmediate(Visibility.Layers.LAYER_AI, 1.0f);
		}
	}

    /// <summary>
    /// Cancels a repair and sets the room's light health to 0, so the next repair starts from zero.
    /// A running repair-progress tutorial gets its run counter lowered by one.
    /// </summary>
    public void BreakRepairingLight()
    {
        Destroy(_actionObject);
		SetAlphaImmediate(Visibility.Layers.LAYER_AI, 1.0f);
		_repairingLight = false;
		ResetRoomTime();
		House._houseDesc[_currentRoom]._lightHealth = 0.0f;
		if (Tutorial._currentTutorial == Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS)
		{
			TimeEvent.EventCount ec = TimeEvent._runEventCount[Tutorial._tutorials[Tutorial._currentTutorial].name];
			ec.count--;
			TimeEvent._runEventCount[Tutorial._tutorials[Tutorial._currentTutorial].name] = ec;
		}
		House._hud.UnsetTutorial();
        _audioSource.clip = null;
    }
    
	/// <summary>
	/// Cancels a door opening and sets that door's health to 0. With forcedly set, _waitForButtonUp
	/// stays on, so a held button cannot restart an action until it is released.
	/// </summary>
	public void BreakOpeningDoor(bool forcedly)
    {
        Destroy(_actionObject);
		SetAlphaImmediate(Visibility.Layers.LAYER_AI, 1.0f);
		_openingDoor = -1;
		_waitForButtonUp = forcedly;
		ResetRoomTime();
		if (_closedDoorIsNear == 1)
		{
			House._houseDesc[House._houseDesc[_currentRoom]._rightNeighbour]._doorHealth = 0.0f;
		}
		else
		{
			House._houseDesc[_currentRoom]._doorHealth = 0.0f;
		}
		House._hud.UnsetTutorial();
        _audioSource.clip = null;
        _audioSource.loop = false;
    }

    /// <summary>
    /// Priority is portal, then clock, then hide place; the first one available acts and returns.
    /// With a joystick connected the touch pad is never read here.
    /// </summary>
    void UseItem()
	{
		if (_portalIsNear)
		{
			// The portal leads to the corridor with probability
			// Corridor._portalToCorridorProbability, and to the forest otherwise.
			if (World._joystickConnected ||_touchPad.ClickOnPlayerBegan)
			{
				_endX = _posX;
				World.SetAchievement("ACHIEVEMENT_ID_PLACEHOLDER_1", 100.0);
				if (UnityEngine.Random.value <= Corridor._portalToCorridorProbability)
				{
					ScreenDarken.Run(ScreenDarken.Actions.GO_TO_CORRIDOR);
				}
				else
				{
					ScreenDarken.Run(ScreenDarken.Actions.GO_TO_FOREST);
				}
				return;
			}
		}
		if (_clockIsNear)
		{
			if (World._joystickConnected ||_touchPad.ClickOnPlayerBegan)
			{
				_endX = _posX;
				WindUpClock();
				Input.ResetInputAxes();
				return;
			}
		}
		if (_hidePlaceIsNear)
		{
			if (World._joystickConnected ||_touchPad.WasClickOnHidePlace || House._hud._hideIconPressed)
			{
				_endX = _posX;
				SwitchOnBeginHide();
			}
		}
	}

	/// <summary>
	/// Cancels door, repair and selection, and starts the walk into depth toward the ladder found
	/// by CheckVerPassage. _ladderPosX and _nextRoom must already be set.
	/// </summary>
	public void SwitchOnMoveToLadder()
	{
		_closedDoorIsNear = 0;
		_hidePlaceIsNear = false;

		House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(_currentActiveInteriorObject);
		
		if (_repairingLight)
		{
			BreakRepairingLight();
		}
		
		if (_openingDoor != -1)
		{
			BreakOpeningDoor(false);
		}
		
		_climbStartX = _posX;
		_climbStartZ = _posZ;
		// The start time reflects depth already covered: 0 from the normal depth 1.45. From z =
		// 1.0, as when re-entered from MOVE_TO_NORMAL, it is the time for 0.45 of the 0.95 units.
		_approachLadderTime = (_defaultHouseDepth - _climbStartZ) / _moveDepthSpeed;
		if (_renderer.materials[1].mainTextureOffset.x != 0.0f)
		{
			_renderer.materials[1].mainTextureOffset = new Vector2(0.0f, 0.0f);		
		}
		if (World._crossFadeAnimation)
			_animation.CrossFade("approach", 0.1f);
		else
			_animation.Play("approach");
		_animationName = "approach";
		
		Sounds.PlaySingleSound(_audioSource, Sounds._audio["ladder_approach"]);
		
		House._hud.UnsetTutorial();
		
		_state = Hero.States.MOVE_TO_LADDER;
	}
	
	/// <summary>
	/// Lerps x to the ladder and z to 0.5 over _moveDepthTimeConst. It lights the ladder hint
	/// opposite the travel direction on touch screens and then starts the climb.
	/// </summary>
	void UpdateMoveToLadder()
	{
		_upLadderIsNear = false;
		_downLadderIsNear = false;
		if (World._mobile && !World._joystickConnected)
		{
			if (_verDir == 1)
				_downLadderIsNear = true;
			if (_verDir == -1)
				_upLadderIsNear = true;
		}
		_approachLadderTime += Time.deltaTime;
		float approachPass = _approachLadderTime / _moveDepthTimeConst;
		if (approachPass >= 1.0f)
		{
			_posX = _ladderPosX;
			_posZ = _ladderPosZ;
			_transform.position = new Vector3(_posX, _posY, _posZ);
			// Going down, the room switches before the climb and going up it switches after.
			// Either way the current room during the climb is the lower of the two.
			if (_verDir == -1)
			{
				ChangeCurrentRoom(_nextRoom);
			}
			_light.cullingMask = -1;
			SwitchOnClimbLadder();
		}
		else
		{
			_posX = _climbStartX + (_ladderPosX - _climbStartX) * approachPass;
            _posZ = _climbStartZ + (_ladderPosZ - _climbStartZ) * approachPass;
			_transform.position = new Vector3(_posX, _posY, _posZ);
		}
	}

	/// <summary>
	/// Sets up a climb measured from the lower room. Going up it runs from its floor to one floor
	/// higher, and going down from one floor higher to its floor. The elapsed time is seeded from
	/// the current _posY, so a reversal mid-climb continues from the same height.
	/// </summary>
	void SwitchOnClimbLadder()
	{
		_onFloor = false;
		if (_renderer.materials[1].mainTextureOffset.x != 0.0f)
		{
			_renderer.materials[1].mainTextureOffset = new Vector2(0.0f, 0.0f);		
		}
		// For example, with floor height 2.5 and a 1 s climb, the speed is 2.5. A hero already 1.0
		// above the start begins at time 0.4, so the progress is 0.4.
		if (_verDir == 1)
		{
			_climbStartY = House._houseDesc[_currentRoom].Height() + _heightOverFloor;
			_ladderPosY = _climbStartY + _floorHeight;
			_climbLadderTime = (_posY - _climbStartY) / _climbLadderSpeed;
			if (World._crossFadeAnimation)
				_animation.CrossFade("go_up");
			else
				_animation.Play("go_up");
			_animationName = "go_up";
		}
		else
		{
			_climbStartY = House._houseDesc[_currentRoom].Height() + _floorHeight + _heightOverFloor;
			_ladderPosY = _climbStartY - _floorHeight;
			_climbLadderTime = (_climbStartY - _posY) / _climbLadderSpeed;
			if (World._crossFadeAnimation)
				_animation.CrossFade("go_down");
			else
				_animation.Play("go_down");
			_animationName = "go_down";
		}
		
		Sounds.PlayContinuousSound(_audioSource, Sounds._audio["ladder_climb"], false, true);
		
		_state = Hero.States.CLIMB_LADDER;
	}
	
	/// <summary>
	/// Lerps y over _climbLadderTimeConst. At the end it enters MOVE_TO_NORMAL and, when going up,
	/// switches to the upper room. Stick input in the opposite direction reverses the climb once
	/// per stick movement.
	/// </summary>
	void UpdateClimbLadder()
	{
		_upLadderIsNear = false;
		_downLadderIsNear = false;
		if (World._mobile && !World._joystickConnected)
		{
			if (_verDir == 1)
				_downLadderIsNear = true;
			if (_verDir == -1)
				_upLadderIsNear = true;
		}		
		_climbLadderTime += Time.deltaTime;
		float climbPass = _climbLadderTime / _climbLadderTimeConst;
		if (climbPass >= 1.0f)
		{
			_posY = _ladderPosY;
			_endY = _posY;
			_transform.position = new Vector3(_posX, _posY, _posZ);
            SwitchOnMoveToNormal();
			// SwitchOnMoveToNormal runs first, then the room change, so the new room's layer and
			// timers are set while stepping off the ladder.
			if (_verDir == 1)
			{
				ChangeCurrentRoom(_nextRoom);
			}
		}
		else
		{
			_posY = _climbStartY + (_ladderPosY - _climbStartY) * climbPass;
			_transform.position = new Vector3(_posX, _posY, _posZ);
		}
		
		Vector2 horVerAxis = GetHorVerAxis();
		// Reversing swaps the rooms so the climb ends in the right one. Up while descending
		// targets the room just left, and down while ascending records the upper room as previous
		// and stays below.
		if (_waitForResetAxis)
		{	// wait for reset axis for multi climbing ladder
			if (horVerAxis.y == 0.0f)
			{
				_waitForResetAxis = false;
			}
		}
		else
		if (horVerAxis.y != 0.0f)
		{
			_waitForResetAxis = true;
			int stickVerDir;
			if (horVerAxis.y > 0.0f)
			{
				if (_previousRoom != _currentRoom && _verDir == -1)
					_nextRoom = _previousRoom;
				stickVerDir = 1;
			}
			else
			{
				if (_nextRoom != _currentRoom && _verDir == 1)
					_previousRoom = _nextRoom;
				stickVerDir = -1;
			}
			if (_verDir != stickVerDir)
			{
				_verDir = stickVerDir;
				SwitchOnClimbLadder();
			}
		}
	}
	
	/// <summary>
	/// Starts the walk back from ladder depth to the normal depth. The hero counts as on the floor
	/// from here.
	/// </summary>
	void SwitchOnMoveToNormal()
	{
		_climbStartZ = _posZ;
		_moveToNormalTime = 0.0f;
		if (World._crossFadeAnimation)
			_animation.CrossFade("approach", 0.1f);
		else
			_animation.Play("approach");
		_animationName = "approach";
		
		_onFloor = true;
        _audioSource.clip = null;
		Sounds.PlaySingleSound(_audioSource, Sounds._audio["ladder_approach"]);
		
		_state = Hero.States.MOVE_TO_NORMAL;
	}
	
	/// <summary>
	/// Lerps z back to 1.45, then returns to NORMAL, reapplies the light layers for the room and
	/// refreshes the camera view. Vertical input at a ladder goes straight into another ladder
	/// move.
	/// </summary>
	void UpdateMoveToNormal()
	{
		_upLadderIsNear = false;
		_downLadderIsNear = false;
		if (World._mobile && !World._joystickConnected)
		{
			if (_verDir == 1)
				_downLadderIsNear = true;
			if (_verDir == -1)
				_upLadderIsNear = true;
		}
		_moveToNormalTime += Time.deltaTime;
		float moveToPass = _moveToNormalTime / _moveDepthTimeConst;
		if (moveToPass >= 1.0f)
		{
			_posZ = _defaultHouseDepth;
			_transform.position = new Vector3(_posX, _posY, _posZ);
			SwitchOnNormal();
			LightLayersOnFloor(_currentRoom);
			World._gameCamera.UpdateRoomsView();
		}
		else
		{
			_posZ = _climbStartZ + (_defaultHouseDepth - _climbStartZ) * moveToPass;
			_transform.position = new Vector3(_posX, _posY, _posZ);
		}
		
		Vector2 horVerAxis = GetHorVerAxis();
		float verAxis = horVerAxis.y;
		if (verAxis != 0.0f)
		{
			if (verAxis > 0.0f)
				_verDir = 1;
			else
				_verDir = -1;
			if (CheckVerPassage(_posX - House._houseDesc[_currentRoom]._x, _verDir) != 0)
			{
				World._gameCamera._autoZoom = true;
				if (House._interiorOnStandStill)
				{
					ResetRoomTime();
				}
				SwitchOnMoveToLadder();
			}
		}		
	}
	
	/// <summary>
	/// Returns whether horizontal movement is allowed at roomX, facing _horDir. Through an open
	/// door the move is always allowed, and crossing the edge switches rooms. A closed side allows
	/// x up to offset from the wall. A blocked left wall in an entrance-door room plays a phrase
	/// once, and when the door is open a later attempt goes to the forest or plays the ending
	/// movie, depending on Buka._bukaMovementRate.
	/// </summary>
	bool CheckHorPassage(float roomX, float offset)
	{
		if (_horDir == 1)
		{
			if (House._houseDesc[_currentRoom]._rightNeighbour != -1 && House._houseDesc[House._houseDesc[_currentRoom]._rightNeighbour]._doorOpened)
			{
				if (roomX >= House._houseDesc[_currentRoom].Width())
				{
					ChangeCurrentRoom(House._houseDesc[_currentRoom]._rightNeighbour);
				}
				_speakOnEntranceDoor = true;
				return true;
			}
			else
			{
				if (roomX <= House._houseDesc[_currentRoom].Width() - offset)
				{
					_speakOnEntranceDoor = true;
					return true;
				}
			}
		}
		else
		if (_horDir == -1)
		{
			// The left door belongs to the current room, so its own _doorOpened is checked.
			if (House._houseDesc[_currentRoom]._leftNeighbour != -1 && House._houseDesc[_currentRoom]._doorOpened)
			{
				if (roomX <= 0.0f)
				{
					ChangeCurrentRoom(House._houseDesc[_currentRoom]._leftNeighbour);
				}
				return true;
			}
			else
			{
				if (roomX >= offset)
				{
					return true;
				}
				else
				{
					// At the entrance door, state 0 only plays the closed-door phrase. State 1
					// speaks first, and then each blocked attempt runs the exit.
					if (House._houseDesc[_currentRoom]._entranceDoorState == 0)
					{
						if (_speakOnEntranceDoor)
						{
							TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "main_door");
							_speakOnEntranceDoor = false;
						}
					}
					else
					if (House._houseDesc[_currentRoom]._entranceDoorState == 1)
					{
						if (_speakOnEntranceDoor)
						{
							TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "opened_main_door");
							_speakOnEntranceDoor = false;
						}
						else
						if (Buka._bukaMovementRate < 1.0f)
						{
							ScreenDarken.Run(ScreenDarken.Actions.GO_TO_FOREST);
						}
						else
						{
							Movie.Play(Movie.SceneNames.MAX_HEADACHE);
						}
					}
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns 1 or -1 when a ladder to a neighbour above or below lies within
	/// _ladderDetectionTolerance of newRoomX, and 0 otherwise. A match also sets _ladderPosX and
	/// _nextRoom, even when called only to update hint flags. For example, tolerance 0.3 with a
	/// connection at 2.0 matches x 2.2 but not 2.4.
	/// </summary>
	public int CheckVerPassage(float newRoomX, int verDir)
	{
		float stairPos;
		if (verDir == 1)
		{
			for (int i = 0; i < House._houseDesc[_currentRoom]._topNeighbours.Length; i++)
			{
				if (House._houseDesc[_currentRoom]._topNeighbours[i] != -1)
				{
					stairPos = House._houseDesc[_currentRoom].ConnectPoint(i);
					if (Mathf.Abs(newRoomX - stairPos) < _ladderDetectionTolerance)
					{
						_ladderPosX = House._houseDesc[_currentRoom]._x + stairPos;
						_nextRoom = House._houseDesc[_currentRoom]._topNeighbours[i];
						return 1;
					}
				}
			}
		}
		else
		if (verDir == -1)
		{
			for (int i = 0; i < House._houseDesc[_currentRoom]._bottomNeighbours.Length; i++)
			{
				if (House._houseDesc[_currentRoom]._bottomNeighbours[i] != -1)
				{
					stairPos = House._houseDesc[_currentRoom].ConnectPoint(i);
					if (Mathf.Abs(newRoomX - stairPos) < _ladderDetectionTolerance)
					{
						_ladderPosX = House._houseDesc[_currentRoom]._x + stairPos;
						_nextRoom = House._houseDesc[_currentRoom]._bottomNeighbours[i];
						return -1;
					}
				}
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Picks the house background hum by floor: basement below 0, roof hum on the top two floors of
	/// houses with 4 or more floors, and room hum otherwise. With 5 floors, floor 3 gets roof hum
	/// at 0.7 volume and floor 4 at 1.0. The changed volume is stored back in the audio table.
	/// </summary>
	void ChooseRoomTone(int room)
	{
		if (House._houseDesc[room]._floor < 0)
		{
			Sounds._houseAudio = Sounds._audio["basement_hum"];
		}
		else
		if (HouseBuilder._floorsOverGroundCount >= 4 && House._houseDesc[room]._floor >= HouseBuilder._floorsOverGroundCount - 2)
		{
			Sounds.Audio audio = Sounds._audio["roof_hum"];
			if (House._houseDesc[room]._floor == HouseBuilder._floorsOverGroundCount - 2)
			{
				audio.volume = 0.7f;
			}
			else
			{
				audio.volume = 1.0f;
			}
			Sounds._audio["roof_hum"] = audio;					
			Sounds._houseAudio = audio;
		}
		else
		{
			Sounds._houseAudio = Sounds._audio["rooms_hum"];
		}
		
		// It fades to a new clip only if neither the playing clip nor the one queued after the
		// fade matches. If the clip matches but the volume differs, it fades the volume alone.
		if (Sounds._mainBgSource.clip != Sounds._houseAudio.clip && Sounds._mainBgAfterFadeAudio.clip != Sounds._houseAudio.clip)
		{
			Sounds.FadeMainBgSource(0.0f, Sounds._houseAudio);
		}
		else
		if (Sounds._mainBgSource.clip == Sounds._houseAudio.clip && Sounds._mainBgSource.volume != Sounds._houseAudio.volume && 
			Sounds._mainBgFadeVolume != Sounds._houseAudio.volume)
		{
			Sounds.FadeMainBgSource(Sounds._houseAudio.volume, new Sounds.Audio());
		}
	}
	
	/// <summary>
	/// Breaks the room's light and moves the hero into an adjacent room on the same floor path,
	/// closing the door between them. The path needs at least two rooms, or nothing happens. In
	/// every branch the door closed belongs to whichever of the two rooms is later in the path,
	/// which CheckHorPassage treats as that room's left-hand door.
	/// </summary>
	public void ThrowOutOfRoom()
	{
		List<HouseBuilder.RoomPoint> floorPath = PathFinding.FindFloorPath(House._houseDesc, World._hero._currentRoom);
		if (floorPath.Count >= 2)
		{
			RoomLight.BreakLight(_currentRoom, Sounds._soundsSource);
			if (floorPath[0].room == _currentRoom)
			{
				MoveInRoom(floorPath[1].room);
				RoomDoor.CloseDoor(floorPath[1].room, false);
			}
			else
			if (floorPath[floorPath.Count - 1].room == _currentRoom)
			{
				MoveInRoom(floorPath[floorPath.Count - 2].room);
				RoomDoor.CloseDoor(floorPath[floorPath.Count - 1].room, false);
			}
			else
			{
				int floorPathInd = PathFinding.FindPathIndexByRoom(new HouseBuilder.RoomPoint(_currentRoom, 0.0f), floorPath);
				if (UnityEngine.Random.value < 0.5f)
				{
					MoveInRoom(floorPath[floorPathInd - 1].room);
					RoomDoor.CloseDoor(floorPath[floorPathInd].room, false);
				}
				else
				{
					MoveInRoom(floorPath[floorPathInd + 1].room);
					RoomDoor.CloseDoor(floorPath[floorPathInd + 1].room, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Places the hero, facing right, in the middle of the room on its floor at normal depth, and
	/// enters it. Pending events are cleared for the thrown-out phrase, and the normal entry phrase
	/// is suppressed.
	/// </summary>
	public void MoveInRoom(int room)
	{		
		_horDir = 1;
		_posX = House._houseDesc[room]._x + House._houseDesc[room].Width() / 2.0f;
        _posY = House._houseDesc[room]._floor * _floorHeight + _heightOverFloor;
        _posZ = _defaultHouseDepth;
		_transform.position = new Vector3(_posX, _posY, _posZ);
        _transform.localScale = new Vector3(_horDir, 1.0f, 1.0f);
        ChangeCurrentRoom(room);
        TimeEvent.ClearEvents(House._houseTime);
		TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "kicked_by_ghost", 1.0f);
        _speakOnRoomEnter = false;
	}
	
	/// <summary>
	/// Starts hiding in the selected hide place: turns the room light off, marks the hero as ghost,
	/// fades the hero out over 0.25 s and spawns the standing or sitting hide pose.
	/// _currentActiveInteriorObject must name an entry of the room's hidePlaces, or the lookup
	/// throws.
	/// </summary>
	void SwitchOnBeginHide()
	{
		World._console.AddLog("Hero hid IN in room " + _currentRoom + ".", false);
		_hidePlaceIsNear = false;
		_downLadderIsNear = false;
		_upLadderIsNear = false;		
		_closedDoorIsNear = 0;
		if (_animationName != "idle")
		{
			if (World._crossFadeAnimation)
				_animation.CrossFade("idle");
			else
				_animation.Play("idle");
			_animationName = "idle";
		}
		House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(_currentActiveInteriorObject);
		RoomLight.TurnLight(_currentRoom, Room.LightStates.OFF);
		_ghost = true;
		
		_hideTime = _hideTimeConst;
		_hideStartZ = _posZ;
		SetAlphaDelayed(Visibility.Layers.LAYER_AI, 0.0f, _hideTime);
		
		string hideObjectName;
		Quaternion rotation;
		HeroHide.PoseTypes poseType;
		// "stand" uses the world model rotation; any other type sits, turned 180 degrees about y.
		if (RoomCommon.GetRoomProperties(_currentRoom).hidePlaces[_currentActiveInteriorObject].hideType == "stand")
		{
			hideObjectName = "hero_hide_stand";
        	rotation = World._modelRotation;
			poseType = HeroHide.PoseTypes.STAND;
		}
		else
		{
			hideObjectName = "hero_hide_sit";
        	rotation = Quaternion.AngleAxis(180.0f, new Vector3(0.0f, 1.0f, 0.0f));
			poseType = HeroHide.PoseTypes.SIT;
		}
		
		// The pose object copies the hero's x scale so it faces the same way.
		_actionObject = Instantiate(House._originals[hideObjectName], new Vector3(_posX, _posY + _forestDepth, _hideDepth), rotation) as GameObject;
		_actionObject.transform.localScale = _transform.localScale;
		_actionObject.name = "HeroHide";
		_heroHideScript = _actionObject.AddComponent<HeroHide>();
		_heroHideScript.layer = _heroObject.layer;
		_heroHideScript._poseType = poseType;
		
		World._gameCamera._autoZoom = true;
		
		Sounds.PlaySingleSound(_audioSource, Sounds.GetRandomPairSound("hide"), -1, true);
		
		House._hud.UnsetTutorial();

		_state = Hero.States.BEGIN_HIDE;
		
		UIControls.ChangeRepairButton(false, 0);
	}
	
	/// <summary>
	/// Moves z from where hiding began to _hideEndZ (1.65) over 0.25 s. For example, after 0.1 s
	/// the progress is 0.4.
	/// </summary>
	void UpdateBeginHide()
	{
		if (_hideTime > 0.0f)
		{	
			_hideTime -= Time.deltaTime;
			float hideAlpha = (_hideTimeConst - _hideTime) / _hideTimeConst;
	        if (hideAlpha >= 1.0f)
			{
	            _posZ = _hideEndZ;
				_transform.position = new Vector3(_posX, _posY, _posZ);
			}
			else
			{
	            _posZ = _hideStartZ + (_hideEndZ - _hideStartZ) * hideAlpha;
				_transform.position = new Vector3(_posX, _posY, _posZ);
			}
		}
		else
		{
			SwitchOnHide();
		}
	}
	
	/// <summary>
	/// Starts the hide hum if the extra channel is free, and starts the fear effect if an evil
	/// enemy is in the room. Otherwise, with any portal active, it may play a voice line. Level
	/// time runs at the hide speed until SwitchOnEndHide.
	/// </summary>
	void SwitchOnHide()
	{
		Sounds._hideAudio = Sounds.GetRandomAudio("hide_hum");
		if (Sounds._extraBgSource.clip == null)
		{
			Sounds.PlayContinuousSound(Sounds._extraBgSource, Sounds._hideAudio, true, true, -1, true);
		}
		int enemyInd = EnemyCommon.FindEnemyInRoom(_currentRoom);
		if (enemyInd != -1)
		{
			if (EnemyCommon._enemies[enemyInd]._evil)
			{
				EnemyCommon.RunFearEye(EnemyCommon._enemies[enemyInd]);
			}
		}
		else
		if (PortalCommon.GetActivePortalsCount() > 0 && 
			UnityEngine.Random.value <= _heightOverFloor)
		{
			Sounds.PlayOnceAtInterval(Sounds._soundsSource, "spring_hide_" + World._resourcesLanguage);
		}
		House._levelTimeSpeed = House._levelTimeSpeedHide;
		_state = Hero.States.HIDE;
	}
	
	/// <summary>
	/// An evil enemy within 0.3 in this room triggers a camera close-up when the camera is still. A
	/// joystick leaves on down or Use; touch leaves on a new single-touch press.
	/// </summary>
	void UpdateHide()
	{
		EnemyBase nearEnemy = EnemyCommon.FindEnemyInRadius(_currentRoom, 0.3f);
		if (nearEnemy != null && nearEnemy._evil && World._gameCamera._closeUpState == GameCamera.CameraMoveStates.STILL)
		{
			World._gameCamera.SwitchOnCloseUp(nearEnemy, 1.0f, -1);
		}
		if (World._joystickConnected)
		{
			if (Input.GetAxis("Vertical") < 0.0f || Input.GetButtonDown("Use"))
			{
				_waitForButtonUp = false;
				SwitchOnEndHide();
			}
		}
		else
		if (Input.anyKeyDown && Input.touchCount == 1)
        {
            SwitchOnEndHide();
		}
	}
	
	/// <summary>
	/// Starts the hide pose's disappearance, fades the hero back in over 0.25 s, fades out the hide
	/// hum and restores the usual level time speed.
	/// </summary>
	public void SwitchOnEndHide()
	{
		_heroHideScript.SwitchOnDisappear();
		_hideTime = _hideTimeConst;
		_hideStartZ = _posZ;
		SetAlphaDelayed(Visibility.Layers.LAYER_AI, 1.0f, _hideTime);
		
		World._gameCamera._autoZoom = true;
		Sounds.FadeExtraBgSource(0.0f, new Sounds.Audio(), 3.0f);
		Sounds.PlaySingleSound(_audioSource, _currentHideOutAudio, -1, true);
		
		House._levelTimeSpeed = House._levelTimeSpeedUsual;
		_state = Hero.States.END_HIDE;
	}
	
	/// <summary>
	/// Moves z back to 1.45 over 0.25 s, then returns to NORMAL.
	/// </summary>
	void UpdateEndHide()
	{
		if (_hideTime > 0.0f)
		{	
			_hideTime -= Time.deltaTime;
			float hideAlpha = (_hideTimeConst - _hideTime) / _hideTimeConst;
	        if (hideAlpha >= 1.0f)
			{
	            _posZ = _defaultHouseDepth;
				_transform.position = new Vector3(_posX, _posY, _posZ);
			}
			else
			{
	            _posZ = _hideStartZ + (_defaultHouseDepth - _hideStartZ) * hideAlpha;
				_transform.position = new Vector3(_posX, _posY, _posZ);
			}
		}
		else
		{
			SwitchOnNormal();
		}
	}
	
	/// <summary>
	/// Coming out of a hide: an evil enemy in the room starts seeking the hero and the fear effect
	/// stops; otherwise a moving camera flies back. A successful hide also queues the after-search
	/// phrase.
	/// </summary>
	void SwitchOnNormal()
	{
		if (_state == Hero.States.END_HIDE)
		{
			World._console.AddLog("Hero hid OUT in room " + _currentRoom + ".", false);
			_ghost = false;
			UIControls.ChangeRepairButton(true, _closedDoorIsNear);
			int enemyInd = EnemyCommon.FindEnemyInRoom(_currentRoom);
	        if (enemyInd != -1 && EnemyCommon._enemies[enemyInd]._evil)
			{
		        EnemyCommon._enemies[enemyInd]._seekHeroInRoom = true;
				EnemyCommon.StopFearEye();
			}
			else
			if (World._gameCamera._closeUpState != GameCamera.CameraMoveStates.STILL || World._gameCamera._flyState != GameCamera.CameraMoveStates.STILL)
			{
				World._gameCamera.SwitchOnFlyMoveToInitial(0.5f, true);
			}

			Sounds._hideAudio = new Sounds.Audio();
		}
		_state = Hero.States.NORMAL;
		if (_successfulHide)
		{
			TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "unhide_after_search");
			_successfulHide = false;
		}
	}

	/// <summary>
	/// Only sets the state; the wake-up action object drives the rest.
	/// </summary>
	public void SwitchOnWakeUp()
	{
		_state = Hero.States.WAKE_UP;
	}

	/// <summary>
	/// Stops walking animation, step audio and the interior selection, and leaves the state machine
	/// in DAWN, where Update runs no state method.
	/// </summary>
	public void SwitchOnDawn()
	{
		_state = Hero.States.DAWN;
		if (_animationName != "idle")
		{
			if (World._crossFadeAnimation)
				_animation.CrossFade("idle");
			else
				_animation.Play("idle");
			_animationName = "idle";
		}
		_audioSource.clip = null;
		House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(_currentActiveInteriorObject);
	}
	
	/// <summary>
	/// Starts a phrase from World._strings: flies the camera to the hero's head, shows only the
	/// bottom HUD, splits the text into segments and picks a murmur sound. Nothing happens when
	/// speaking is disabled. Timing uses real time, so UpdateSpeak must be called each frame by its
	/// owner.
	/// </summary>
	public void SwitchOnSpeak(string property)
	{
		if (_speakEnabled)
		{
			World._console.AddLog("Hero is speaking phrase '" + property + "'.", false);
			_renderer.materials[1].mainTextureOffset = new Vector2(0.125f, 0.0f);	
			_speaking = true;
            World._gameCamera.SwitchOnFly(_posX, _posY + 1.18f, _speakCameraZ, 0.5f, true);
			if (_location == Locations.HOUSE)
			{
				House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(_currentActiveInteriorObject);
				House._hud._view = HUD.ViewTypes.BOTTOM;
			}
			else
			if (_location == Locations.CORRIDOR)
				Corridor._hud._view = HUD.ViewTypes.BOTTOM;
			else
			if (_location == Locations.FOREST)
				Forest._hud._view = HUD.ViewTypes.BOTTOM;			
			string mainTextPiece = World._strings[property];
			_speakTextSegments = Parsing.EnumerateTextSegments(mainTextPiece);
			_speakTextIndex = 0;
			_spokenText = string.Empty;
			_speechSegments = Parsing.EnumerateSpeechSegments(_speakTextSegments[_speakTextIndex]);
			_speakSegmentTime = _speechSegments[0].time;
			_speechSegmentsIndex = 1;	
			if (_location == Locations.HOUSE && House._level == 1)
			{
				_nextSpeakAudio = Sounds.GetRandomAudio("murmur_home");
			}
			else
			{
				_nextSpeakAudio = Sounds.GetRandomAudio("murmur_dreamhouse");
			}
			_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
			_startSpeakTime = _prevRealtimeSinceStartup; 
		}
	}
	
	/// <summary>
	/// Advances speech in real time, so it works while game time is frozen. Each step waits for the
	/// segment timer. It then shows the whole text segment, steps through its speech segments to
	/// switch material 1's offset, moves to the next text segment and finally flies the camera back
	/// once. Input can skip ahead only after the first second.
	/// </summary>
	public void UpdateSpeak()
	{
		float realtimeSinceStartup = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		if (World._gameCamera._onHeroSpeaking)
		{
			if (Time.realtimeSinceStartup - _startSpeakTime > 1.0f)
			{
				if (World._joystickConnected)
				{
					if (_waitForButtonUp)
					{
						if (Input.GetButtonUp("Action"))
						{
							_waitForButtonUp = false;
						}
					}
					else
					if (Input.GetButtonDown("Action"))
					{
						_waitForButtonUp = true;
						SpeakNextPhrase();
					}
				}
				else
				if (Input.anyKeyDown)
				{
					SpeakNextPhrase();
				}
			}
			
			// The timer carries its overshoot, because segment times are added to it rather than
			// assigned.
			if (_speakSegmentTime > 0.0f)
			{
				_speakSegmentTime -= realtimeSinceStartup;
			}
			else
			if (_spokenText == string.Empty)
			{
				_spokenText = _speakTextSegments[_speakTextIndex];
				_spokenText = _spokenText.Replace("\r\n\r\n", "\r\n");
				_spokenText = _spokenText.Replace("\t", string.Empty);
			}
			else
			if (_speechSegmentsIndex < _speechSegments.Count)
			{
				_speakSegmentTime += _speechSegments[_speechSegmentsIndex].time;
				if (_speechSegments[_speechSegmentsIndex].open)
				{
					_renderer.materials[1].mainTextureOffset = new Vector2(_actionSwitchTime, 0.0f);	
				}
				else
				{
					_renderer.materials[1].mainTextureOffset = new Vector2(0.125f, 0.0f);	
				}
				_speechSegmentsIndex++;
			}
			else
			if (_speakTextIndex < _speakTextSegments.Count - 1)
			{
				_speakTextIndex++;
				_spokenText = string.Empty;
				_speechSegments = Parsing.EnumerateSpeechSegments(_speakTextSegments[_speakTextIndex]);
				_speakSegmentTime += _speechSegments[0].time;
				_speechSegmentsIndex = 1;
			}
			else
			if (World._gameCamera._flyState != GameCamera.CameraMoveStates.MOVE_TO_INITIAL)
			{
				_renderer.materials[1].mainTextureOffset = new Vector2(0.0f, 0.0f);	
				World._gameCamera.SwitchOnFlyMoveToInitial(0.5f, false);
			}
			
			// A new murmur clip starts whenever the previous one has finished, avoiding an
			// immediate repeat of the same clip.
			if (_audioSource.clip == null || _audioSource.time >= _audioSource.clip.length || !_audioSource.isPlaying)
			{
				Sounds.PlayContinuousSound(_audioSource, _nextSpeakAudio);
				if (_location == Locations.HOUSE && House._level == 1)
				{
					_nextSpeakAudio = Sounds.GetRandomAudio("murmur_home", _nextSpeakAudio.clip);
				}
				else
				{
					_nextSpeakAudio = Sounds.GetRandomAudio("murmur_dreamhouse", _nextSpeakAudio.clip);
				}
			}
		}
	}
	
	/// <summary>
	/// Makes the next UpdateSpeak treat the current segment as finished. It shows the full text if
	/// it was not shown yet, or goes to the next text segment or the end.
	/// </summary>
	void SpeakNextPhrase()
	{
		_speakSegmentTime = -1.0f;
		_speechSegmentsIndex = _speechSegments.Count;
		if (_renderer.materials[1].mainTextureOffset.x != 0.125f)
		{
			_renderer.materials[1].mainTextureOffset = new Vector2(0.125f, 0.0f);	
		}
	}
	
	/// <summary>
	/// Restores the full HUD, idle animation and input debounce after a phrase.
	/// </summary>
	public void EndSpeak()
	{
		if (_location == Locations.HOUSE)
			House._hud._view = HUD.ViewTypes.ALL;
		else
		if (_location == Locations.CORRIDOR)
			Corridor._hud._view = HUD.ViewTypes.ALL;
		else
		if (_location == Locations.FOREST)
			Forest._hud._view = HUD.ViewTypes.ALL;		
		if (_animationName != "idle")
		{
			if (World._crossFadeAnimation)
				_animation.CrossFade("idle");
			else
				_animation.Play("idle");
			_animationName = "idle";
		}
		_audioSource.clip = null;
		_waitForButtonUp = false;
		_speaking = false;
	}
	
	/// <summary>
	/// Starts replacing another Personage: cancels actions, holding the button lock, and fades the
	/// hero out over _swapTimeConst. UpdateSwap finishes once the fade reaches zero.
	/// </summary>
	public void SwitchOnSwap(Personage swapPersonage)
	{
		_swapPersonage = swapPersonage;
		House._houseDesc[_currentRoom].ChangeInteriorObjectSelection(_currentActiveInteriorObject);
		House._hud.UnsetTutorial();
		if (_repairingLight)
		{
			BreakRepairingLight();
		}
		if (_openingDoor != -1)
		{
			BreakOpeningDoor(true);
		}
		ResetRoomTime();
		_swapping = true;
		SetAlphaDelayed(Visibility.Layers.LAYER_AI, 0.0f, _swapTimeConst);
	}
	
	/// <summary>
	/// Waits for total alpha 0. It then copies the other personage's position, facing and room,
	/// destroys it, shows the hero at once and queues the swap phrase.
	/// </summary>
	void UpdateSwap()
	{
		if (_alphaTotal == 0.0f)
		{
			_posX = _swapPersonage._posX;
			_posY = _swapPersonage._posY;
			_posZ = _swapPersonage._posZ;
			_transform.position = _swapPersonage.transform.position;
	        _horDir = _swapPersonage._horDir;
			_transform.localScale = new Vector3(_horDir, 1.0f, 1.0f);
	        ChangeCurrentRoom(_swapPersonage._currentRoom);
			Destroy(_swapPersonage.gameObject);
			SetAlphaImmediate(Visibility.Layers.LAYER_AI, 1.0f);
			_swapping = false;
			World.SetAchievement("ACHIEVEMENT_ID_PLACEHOLDER_2", 100.0);
			TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "twin_change", 1.0f, false, true);
		}
	}
	
	/// <summary>
	/// Restarts the interior and clock timers and resets the HUD sand clock. A running interior
	/// tutorial gets its run counter lowered by one. Moving, climbing, swapping and cancelled
	/// actions call this.
	/// </summary>
	public void ResetRoomTime()
	{
		_interiorRoomTime = 0.0f;
		_clockRoomTime = 0.0f;
		if (_renderer.materials[1].mainTextureOffset.x != 0.0f)
		{
			_renderer.materials[1].mainTextureOffset = new Vector2(0.0f, 0.0f);	
		}
		if (!World._simplifiedShaders)
		{
			House._hud._sandClockMaterial.SetFloat("_Threshold", 0.0f);
		}
		else
		{
			House._hud._sandClockMaterial.SetFloat("_Cutoff", 0.05f);
			House._hud._sandClockMaterialDown.SetFloat("_Cutoff", 0.95f);
		}
		if (Tutorial._currentTutorial == Tutorial.TutorialTypes.INTERIOR)
		{
			TimeEvent.EventCount ec = TimeEvent._runEventCount[Tutorial._tutorials[Tutorial._currentTutorial].name];
			ec.count--;
			TimeEvent._runEventCount[Tutorial._tutorials[Tutorial._currentTutorial].name] = ec;
		}
	}
	
	/// <summary>
	/// While the room is lit and no action runs, it counts time standing in the room. Reaching the
	/// interior timeout advances the room's stage; reaching the room's clock time sets up its
	/// clock. After 1 second of either, material 1 switches offset and a waiting phrase may play
	/// once per room. A hidden portal appears when its delay elapses.
	/// </summary>
	void UpdateRoomTime()
	{			
		if (_actionObject == null)
		{
			if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON) 
			{
				if (House._interiorEnabled)
				{
					if (!RoomCommon.GetRoomProperties(_currentRoom).empty && _revealInterior)
					{
						if (House._houseDesc[_currentRoom]._stage == RoomCommon.Stages.LOW ||
							House._houseDesc[_currentRoom]._stage == RoomCommon.Stages.MEDIUM)
						{
							_interiorRoomTime += Time.deltaTime;
							float timeout = RoomCommon.GetRoomProperties(_currentRoom).interiorTime[House._houseDesc[_currentRoom]._stage];
							float timePass = _interiorRoomTime / timeout;
							// The full shader takes progress clamped to 1. Simplified shaders get
							// two cutoffs clamped to [0.05, 0.95] that always sum to 1; progress
							// 0.3 gives 0.3 and 0.7.
							if (!World._simplifiedShaders)
							{
								if (timePass > 1.0f)
								{
									timePass = 1.0f;
								}			
								House._hud._sandClockMaterial.SetFloat("_Threshold", timePass);
							}
							else
							{
								if (timePass > 0.95f)
								{
									timePass = 0.95f;
								}
								else
								if (timePass < 0.05f)
								{
									timePass = 0.05f;
								}
								House._hud._sandClockMaterial.SetFloat("_Cutoff", timePass);
								House._hud._sandClockMaterialDown.SetFloat("_Cutoff", 1.0f - timePass);
							}
							// Reaching the timeout also stops further reveals in this room until
							// ChangeCurrentRoom re-arms _revealInterior.
							if (_interiorRoomTime >= timeout)
							{
								_interiorRoomTime = 0.0f;
								House._houseDesc[_currentRoom].ChangeStage("interior_delayed_appear");								
								_revealInterior = false;
								if (_clockRoomTime < 2.0f)
								{
									_renderer.materials[1].mainTextureOffset = new Vector2(0.0f, 0.0f);
								}
								House._hud.UnsetTutorial();
								if (!World._simplifiedShaders)
								{
									House._hud._sandClockMaterial.SetFloat("_Threshold", 0.0f);
								}
								else
								{
									House._hud._sandClockMaterial.SetFloat("_Cutoff", 0.05f);
									House._hud._sandClockMaterialDown.SetFloat("_Cutoff", 0.95f);
								}
								TimeEvent._lastEventTime = House._houseTime;
							}
						}
					}
				}

				// _clockTime is zeroed once used, so the clock is set up only once per room.
				if (House._houseDesc[_currentRoom]._clockTime > 0.0f)
				{
					_clockRoomTime += Time.deltaTime;
					if (_clockRoomTime >= House._houseDesc[_currentRoom]._clockTime)
					{
						_clockRoomTime = 0.0f;
						House._houseDesc[_currentRoom]._clockTime = 0.0f;
						House._houseDesc[_currentRoom].SetUpClock(_currentRoom, 0.0f, true);
						if (_interiorRoomTime < 2.0f)
						{
							_renderer.materials[1].mainTextureOffset = new Vector2(0.0f, 0.0f);
						}
					}
				}
			}
			if (_interiorRoomTime >= 1.0f || _clockRoomTime >= 1.0f)
			{
				if (_renderer.materials[1].mainTextureOffset.x != 0.75f)
				{
					_renderer.materials[1].mainTextureOffset = new Vector2(0.75f, 0.0f);	
				}	
				if (!_interiorWaitPhrasePlayed && EnemyCommon._enemies.Count > 0)
				{
					Sounds.PlayRandomPhrase("ph_" + Sounds._housePhase.ToString(World._culture) + "_interior_wait");
					_interiorWaitPhrasePlayed = true;
				}
			}
		}
		
		// This advances even when an action object exists, as long as UpdateRoomTime is running.
		if (_invisibleActiveRoomPortal != -1)
		{
			_portalRoomTime += Time.deltaTime;
			if (_portalRoomTime >= _portalAppearsInRoomTime)
			{
				PortalCommon._portalScripts[_invisibleActiveRoomPortal].SwitchOnAppear();
				_invisibleActiveRoomPortal = -1;
			}
		}
	}
    
    /// <summary>
    /// Picks the background audio by priority. Hiding under a close-up or wander camera gets the
    /// fear hum; a portal in the room gets wind; a nearby portal or enemy gets silence; otherwise
    /// the floor's room tone plays. The room channel gets a special hum once per room: crickets for
    /// the rare empty-room roll, or bathroom or ventilator hum for those interiors at MEDIUM stage
    /// or above.
    /// </summary>
    void UpdateSound()
	{
		if (_location == Locations.HOUSE)
		{
			if (_state == Hero.States.HIDE && (World._gameCamera._closeUp || World._gameCamera._wanderMode))
			{
				if (Sounds._mainBgSource.clip != Sounds._audio["fear_eye_hum"].clip)
				{
					Sounds.PlayContinuousSound(Sounds._mainBgSource, Sounds._audio["fear_eye_hum"], true, true, -1, true);
				}
				if (Sounds._extraBgFadeVolume != 0.0f)
				{
					Sounds.FadeExtraBgSource(0.0f, new Sounds.Audio(), 3.0f);
				}
			}
			else
			if (PortalCommon.GetActivePortalInRoom(_currentRoom) != -1)
			{
				if (Sounds._mainBgSource.clip != Sounds._audio["portal_wind_hum"].clip)
				{
					if (Sounds._mainBgAfterFadeAudio.clip != Sounds._audio["portal_wind_hum"].clip)
					{
						Sounds.FadeMainBgSource(0.0f, Sounds._audio["portal_wind_hum"]);
					}
				}
				if (Sounds._extraBgFadeVolume != 0.0f)
				{
					Sounds.FadeExtraBgSource(0.0f, new Sounds.Audio(), 3.0f);
				}
			}
			else
			if (PortalCommon.GetActivePortalInNeighbourRooms(_currentRoom) != -1 ||
				EnemyCommon.FindEnemyInRoom(_currentRoom) != -1 ||
				EnemyCommon.FindEnemyInNeighbourRooms(_currentRoom) != -1)
			{
				if (Sounds._mainBgFadeVolume != 0.0f)
				{
					Sounds.FadeMainBgSource(0.0f, new Sounds.Audio());
				}
				if (Sounds._extraBgFadeVolume != 0.0f)
				{
					Sounds.FadeExtraBgSource(0.0f, new Sounds.Audio(), 3.0f);
				}
			}
			else
			if (!World._gamePaused)
			{
				ChooseRoomTone(_currentRoom);
				if (!Sounds._extraBgSource.isPlaying && _state == Hero.States.HIDE)
				{
					Sounds.PlayContinuousSound(Sounds._extraBgSource, Sounds._hideAudio, true, true, -1, true);
				}
			}
	
			// Only an empty room channel is filled, and ChangeCurrentRoom empties it on every room
			// change.
			if (Sounds._roomBgSource.clip == null)
			{
				Sounds.Audio roomBgHum = new Sounds.Audio();
				if (_playSoundInEmptyRoom)
				{
					roomBgHum = Sounds._commonAudio["forest_crickets_hum"];
				}
				else
				if (House._houseDesc[_currentRoom]._interiorSign == "ub2" && House._houseDesc[_currentRoom]._stage >= RoomCommon.Stages.MEDIUM)
				{
					roomBgHum = Sounds._audio["bathroom_hum"];
				}
				else
				if (House._houseDesc[_currentRoom]._interiorSign == "us2" && House._houseDesc[_currentRoom]._stage >= RoomCommon.Stages.MEDIUM)
				{
					roomBgHum = Sounds._audio["ventilator_hum"];
				}
				if (roomBgHum.clip != null)
				{
					Sounds.PlayContinuousSound(Sounds._roomBgSource, roomBgHum, false, true, -1, true);
				}
			}
		}
		else
		if (_location == Locations.FOREST)
		{
			// In the forest, the house hum replaces the crickets while the house is near.
			if (Forest.CheckIfHouseIsNearHero())
			{
				if (Sounds._mainBgFadeVolume != 0.0f)
				{
					Sounds.FadeMainBgSource(0.0f, new Sounds.Audio());
				}
				if (Sounds._extraBgSource.clip != Sounds._audio["forest_house_hum"].clip)
				{
					Sounds.PlayContinuousSound(Sounds._extraBgSource, Sounds._audio["forest_house_hum"], true, true, -1, true);
				}
			}
			else
			{
				if (Sounds._mainBgSource.clip != Sounds._commonAudio["forest_crickets_hum"].clip)
				{
					Sounds.PlayContinuousSound(Sounds._mainBgSource, Sounds._commonAudio["forest_crickets_hum"], true, true, -1, true);
				}
				if (Sounds._extraBgFadeVolume != 0.0f)
				{
					Sounds.FadeExtraBgSource(0.0f, new Sounds.Audio(), 3.0f);
				}
			}
		}		
	}

	/// <summary>
	/// Adds val percent to insanity, clamped to [0, 1]; for example, val 5 adds 0.05. It updates
	/// the HUD roots threshold, queues sanity phrases and tints the roots red above 0.9. Full
	/// insanity ends the forest or corridor with the movie. A value of 3 or more vibrates on
	/// mobile, and two different sanity clicks play when playAudio is set.
	/// </summary>
	public void GoInsane(float val, HUD hudScript, bool playAudio = true)
	{		
		if (World._mobile && val >= 3.0f && playAudio)
			Handheld.Vibrate();
		val /= 100.0f;
		_insanity += val;
		if (_insanity > 1.0f)
		{
			_insanity = 1.0f;
		}
		else
		if (_insanity < 0.0f)
		{
			_insanity = 0.0f;
		}
		// Red fades from 0.2 at 0.9 insanity down to 0 at 1.0; 0.95 gives 0.1.
		float extremeRed = 0.0f;
		if (_insanity >= 0.9f)
		{
			float extremeRedCoef = (_insanity - 0.9f) / 0.1f;
			extremeRed = 0.2f - 0.2f * extremeRedCoef;
		}
		// The threshold is 1.1 - insanity * 1.1, running from 1.1 at zero insanity to 0 at full.
		hudScript._insanityRootsMaterial.SetFloat("_Threshold", _stepFrequencyNoLight - _insanity * _stepFrequencyNoLight);
		if (World._state == World.States.HOUSE)
		{
			if (_insanity >= 0.7f)
			{
				TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "sanity_70_percent");				
			}
			else
			if (_insanity >= 0.3f)
			{
				TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "sanity_30_percent");				
			}
		}
		else
		if (World._state == World.States.FOREST)
		{
			if (_insanity >= 0.99f)
			{
				TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "forest_insanity");				
			}
		}
		if (_insanity >= 0.9f)
		{
			hudScript._insanityRootsMaterial.SetVector("_ResultColor", new Vector4(extremeRed, 0.0f, 0.0f, 1.0f));
		}	
		// This exact comparison holds after the clamp whenever insanity reached or passed 1.
		if (_insanity == 1.0f)
		{
			if (World._state == World.States.FOREST || World._state == World.States.CORRIDOR)
				Movie.Play(Movie.SceneNames.MAX_HEADACHE);
		}
		if (playAudio)
		{
			Sounds.Audio audio = Sounds.GetRandomCommonAudio("click_aka_sanity");
			Sounds.PlaySingleSound(Sounds._soundsSource, audio, -1, true);
			Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity", audio.clip), -1, true);
		}
	}
	
	/// <summary>
	/// Marks the forest move, which freezes horizontal control in UpdateNormal. It plays the
	/// approach clip and multi-step sound and counts the move for the forest tutorial.
	/// </summary>
	public void BeginForestMove()
	{
		_forestMoving = true;
		if (World._crossFadeAnimation)
			_animation.CrossFade("approach", 0.1f);
		else
			_animation.Play("approach");
		_animationName = "approach";
		if (!Forest._credits)
		{
			Forest._hud.UnsetTutorial();
		}
		TimeEvent.EventCount ec = TimeEvent._runEventCount["forest_ver_move"];
		ec.count++;
		TimeEvent._runEventCount["forest_ver_move"] = ec;
		Sounds.PlayContinuousSound(_audioSource, Sounds._audio["hero_forest_multi_steps"], false, true);
	}
	
	/// <summary>
	/// Releases horizontal control and stops the multi-step sound.
	/// </summary>
	public void EndForestMove()
	{
		_forestMoving = false;
		if (World._crossFadeAnimation)
			_animation.CrossFade("idle");
		else
			_animation.Play("idle");
		_animationName = "idle";
		_audioSource.clip = null;
	}
	
	/// <summary>
	/// Starts a lerp of x from the current position to endX over time seconds in FOREST_MOVE. A
	/// time of 0 gives an infinite or NaN progress, which fails the &gt;= 1 test.
	/// </summary>
	public void SwitchOnForestMove(float endX, float time)
	{
        _beginForestX = _posX;
        _endForestX = endX;
        _forestMoveTimeConst = time;
        _forestMoveTime = 0.0f;
		_state = States.FOREST_MOVE;
	}
	
	/// <summary>
	/// At progress 1 or more, x snaps to the target and the hero returns to NORMAL. Before that, x
	/// is interpolated; halfway through the time it is midway.
	/// </summary>
	void UpdateForestMove()
	{
		_forestMoveTime += Time.deltaTime;
		float moveForestPass = _forestMoveTime / _forestMoveTimeConst;
		if (moveForestPass >= 1.0f)
		{
			_posX = _endForestX;
			_transform.position = new Vector3(_posX, _posY, _posZ);
			SwitchOnNormal();
		}
		else
		{
			_posX = _beginForestX + (_endForestX - _beginForestX) * moveForestPass;
			_transform.position = new Vector3(_posX, _posY, _posZ);
		}
	}
	
	/// <summary>
	/// The action object is a separate scene object, so it is removed together with the hero.
	/// </summary>
	void OnDestroy()
	{
		Destroy(_actionObject);
	}
}
