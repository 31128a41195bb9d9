/*
 * Runs the in-house part of the game through static state and methods: it picks random seeds for
 * every level, applies per-level settings, generates or loads a house layout, builds the scene and
 * drives the per-frame house loop. A new game calls Initialize and then ResetOnNewGame; entering a
 * level goes through SwitchOnHouse, or StartLevel alone on a restart, and StartLevel calls
 * LoadLevel to read settings and produce the room list that HouseBuilder turns into objects. Each
 * frame Update advances a normalized night clock through ChangeLevelTime: reaching 1 leads to the
 * dawn sequence or an ending movie, and reaching 0 restarts the level. Level changes go through
 * SwitchLevel, the CHANGE_LEVEL state and UpdateChangeLevel, which waits one frame before
 * rebuilding. All state lives in public or private static fields, and the methods also set static
 * fields of PoltergeistCommon, PortalCommon, Corridor, EnemyCommon and other classes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class House {
	/// <summary>
	/// Levels are numbered 1 to _maxLevel. Level 1 is the home house: its fresh arrivals are
	/// counted in _visitHomeCount, and GetRandomLevel falls back to it.
	/// </summary>
	public const int _maxLevel = 13;
	
	/// <summary>
	/// Scale between setting units and the normalized level time. A surplus of 100 moves _levelTime
	/// by a full 1.0, and settings given as percentages are divided by it to get fractions, e.g. 25
	/// becomes 0.25.
	/// </summary>
	public const float _levelTimeConst = 100;
	/// <summary>
	/// Seconds for the dawn image to fade from alpha 0 to 1 in UpdateDawn.
	/// </summary>
	private const float _dawnFadeTimeConst = 6;
	/// <summary>
	/// Seconds for the dawn image to rise from -_dawnStartY up to 0.
	/// </summary>
	private const float _dawnMoveTimeConst = 6;
	/// <summary>
	/// Duration passed to the camera fly in SwitchOnDawn.
	/// </summary>
	private const float _dawnCameraFlyTime = 2;
	/// <summary>
	/// Extra seconds added after the longest dawn phase before the next-level transition starts.
	/// </summary>
	private const float _dawnWatchTime = 2;
	/// <summary>
	/// Depth below the origin on Y where the dawn object starts. Static fields initialize in
	/// textual order, so this is set before the two speeds below read it.
	/// </summary>
	private static float _dawnStartY = 60;
	/// <summary>
	/// Alpha gained per second, 1 / 6, so alpha reaches 1 after _dawnFadeTimeConst seconds.
	/// </summary>
	private static float _dawnFadeSpeed = 1f / _dawnFadeTimeConst;
	/// <summary>
	/// Units risen per second, 60 / 6 = 10, so the dawn object reaches y = 0 after
	/// _dawnMoveTimeConst seconds.
	/// </summary>
	private static float _dawnMoveSpeed = _dawnStartY / _dawnMoveTimeConst;
	
	/// <summary>
	/// Key/value pairs stored by SetLevel for the current level; LoadLevel recreates the dictionary
	/// before the settings are read.
	/// </summary>
	public static Dictionary<string, string> _levelProperties;
	/// <summary>
	/// Current level number; UpdateChangeLevel sets it from _nextLevel unless a save is being
	/// loaded.
	/// </summary>
	public static int _level;
	/// <summary>
	/// Level entered on the next UpdateChangeLevel. ChangeLevelTime sets it to 1 after a night
	/// survived elsewhere, or to the current level on a restart.
	/// </summary>
	public static int _nextLevel;
	public static int _levelToConstruct;
	public static int _prevLevel;
	/// <summary>
	/// Night progress normalized to 0..1: 1 means the hero reached sunrise, and 0 triggers a
	/// restart of the level.
	/// </summary>
	public static float _levelTime;
	/// <summary>
	/// Night progress per second in _levelTimeConst units. At 0.5, Update needs 200 seconds to
	/// carry _levelTime from 0 to 1.
	/// </summary>
	public static float _levelTimeSpeed;
	/// <summary>
	/// Home night progress saved by LeaveHome and restored by StartLevel on return to level 1.
	/// </summary>
	public static float _homeLevelTime;
	/// <summary>
	/// Seconds since StartLevel, advanced in Update and passed to TimeEvent.Update.
	/// </summary>
	public static float _houseTime;
	/// <summary>
	/// Both speeds are read per level in LoadLevel, and StartLevel starts each level at the usual
	/// speed.
	/// </summary>
	public static float _levelTimeSpeedUsual;
	public static float _levelTimeSpeedHide;
	/// <summary>
	/// Room list of the current house. Indexes are room numbers, as used by lookups for enemies,
	/// poltergeists, the clock room and the entrance door.
	/// </summary>
	public static List<Room> _houseDesc;
	public static List<HouseBuilder.RoomSegment> _roofs;
	/// <summary>
	/// Lower bound for the room count when a restart shrinks a generated house.
	/// </summary>
	private static int _roomsMinCount;
	/// <summary>
	/// Closed-door count passed to HouseBuilder when generating the current level.
	/// </summary>
	private static int _closedDoorsCount;
	/// <summary>
	/// Rooms gained at home since the last LeaveHome; StartLevel uses it for the clock and the
	/// 'room_added' event.
	/// </summary>
	public static int _newRoomsCount;
	/// <summary>
	/// Home bonus rooms, incremented by ChangeLevelTime each time the hero survives a night on
	/// another level.
	/// </summary>
	public static int _extraRoomsCount;
	/// <summary>
	/// Home room count saved by LeaveHome, used to compute _newRoomsCount.
	/// </summary>
	public static int _prevRoomsCount;
	/// <summary>
	/// Count of real arrivals at level 1. Templates, transfer doors, Dashenka, Buka and the diary
	/// unlock when it reaches thresholds from World._timeline, Buka settings or fixed values.
	/// </summary>
	public static int _visitHomeCount;
	public static string _season;
	private static GameObject _hudObject;
	public static GameObject _houseObject;
	public static GameObject _environmentObject;
	public static Transform _houseTransform;
	/// <summary>
	/// Inactive container for template objects. Children of an inactive object stay hidden, and
	/// they are cloned later, as SwitchOnDawn does with 'dawn'.
	/// </summary>
	private static GameObject _originalObjects;
	private static Transform _originalTransform;
	/// <summary>
	/// Template objects by name, filled through CreateOriginalObject.
	/// </summary>
	public static Dictionary<string, GameObject> _originals;
	/// <summary>
	/// Season index 0..3 to season name, filled in Initialize.
	/// </summary>
	public static Dictionary<int, string> _seasonName;
	/// <summary>
	/// Visit-count window for each level 1.._maxLevel, filled in Initialize and read by
	/// GetRandomLevel.
	/// </summary>
	public static Dictionary<int, HouseLevel> _houseLevels;
	/// <summary>
	/// Seed per level, chosen once per game in ResetOnNewGame and passed to HouseBuilder whenever
	/// that level is generated.
	/// </summary>
	public static Dictionary<int, int> _houseRandomSeeds;
	/// <summary>
	/// Weights parsed by Parsing.ParseItemsString with _levelTimeConst, refreshed per level in
	/// LoadLevel.
	/// </summary>
	public static Dictionary<string, float> _roomTypesProbability;
	public static Dictionary<string, float> _enemyProbability;
	public static Dictionary<string, float> _animatedPoltergeistProbability;
	public static Transform _directionalLightTransform;
	/// <summary>
	/// Both light orientations are recorded in StartLevel; the flash angles are the ones left
	/// applied.
	/// </summary>
	public static Vector3 _directionalLightDefaultEulerAngles;
	public static Vector3 _directionalLightFlashEulerAngles;
	public static Light _directionalLight;
	public static Color _directionalLightDefaultColor;
	public static float _directionalLightDefaultIntensity;
	/// <summary>
	/// Realtime stamp of the previous UpdateDawn call, used to compute frame deltas independent of
	/// Time.timeScale.
	/// </summary>
	public static float _prevRealtimeSinceStartup;
	private static float _dawnFadeTime;
	private static float _dawnMoveTime;
	/// <summary>
	/// Seconds left in the dawn sequence; UpdateDawn counts it down and then starts the transition.
	/// </summary>
	private static float _totalDawnTime;
	private static Transform _dawnTransform;
	private static Renderer _dawnRenderer;
	public static HUD _hud;
	public static Dashenka _dashenka;
	/// <summary>
	/// Visit-count window in which GetRandomLevel may pick a level. A level becomes available once
	/// _visitHomeCount reaches loadReturnHomeCount and drops out once it reaches
	/// unloadReturnHomeCount; -1 means it never drops out.
	/// </summary>
	public struct HouseLevel {
		public int loadReturnHomeCount;
		public int unloadReturnHomeCount;
		/// <summary>
		/// Reads 'visitHomeCountEnable&lt;n&gt;' and 'visitHomeCountDisable&lt;n&gt;' with their
		/// Default keys, passing '0' and '-1' as the last argument. Convert.ToInt32 throws if the
		/// resulting text is not an integer.
		/// </summary>
		public HouseLevel(int levelNumber) {
			loadReturnHomeCount = Convert.ToInt32(World.GetSetting(World._settings, "visitHomeCountEnable" + levelNumber.ToString(World._culture), "visitHomeCountEnableDefault", "0"), World._culture);
			unloadReturnHomeCount = Convert.ToInt32(World.GetSetting(World._settings, "visitHomeCountDisable" + levelNumber.ToString(World._culture), "visitHomeCountDisableDefault", "-1"), World._culture);
		}
	}

	/// <summary>
	/// Camera zoom coefficient at and above which enemies in dark rooms become fully invisible;
	/// CalcEnemyAlpha divides by it.
	/// </summary>
	public static float _invisibleCoefZ;
	/// <summary>
	/// Both values are fractions, set by SetLevel from percentages divided by _levelTimeConst.
	/// </summary>
	public static float _animatedPoltergeistProbabilityAfterPlay;
	public static float _restAnimatedPoltergeistsProbabilityChangeAfterPlay;
	public static float _turnLightEffect;
	public static float _poltergeistEffectInLightRoom;
	public static float _poltergeistEffectInDarkRoom;
	public static float _poltergeistEffectOnLightTurnOn;
	public static float _portalClosedEffect;
	public static float _enemyCaughtHeroEffect;
	public static float _dashenkaEffect;
	/// <summary>
	/// Clock appear time range, overridden to exactly 2 in developer mode.
	/// </summary>
	public static float _clockAppearTimeMin;
	public static float _clockAppearTimeMax;
	public static float _clockTimeBonusMin;
	public static float _clockTimeBonusMax;
	public static bool _throwOutOfPoltergeistRoom;
	public static bool _throwOutOfPortalRoom;
	public static bool _enemyBreaksLightOnRoomEnter;
	public static bool _enemyDiesAfterPortalWasClosed;
	public static bool _interiorOnStandStill;
	public static bool _hideInLightRoom;
	public static bool _settingsChangeOnDreamFinish;
	public static float _poltergeistEffectInDarkRoomAlt;
	public static float _poltergeistEffectOnLightTurnOnAlt;
	public static float _enemyCaughtHeroEffectAlt;
	/// <summary>
	/// Integer weights given to Parsing.RandomItem in ChangeSettingsOnDreamFinish.
	/// </summary>
	public static int _poltergeistEffectInDarkRoomAltProbability;
	public static int _poltergeistEffectOnLightTurnOnAltProbability;
	public static int _enemyCaughtHeroEffectAltProbability;
	/// <summary>
	/// Range read per level in LoadLevel.
	/// </summary>
	public static float _portalAppearsInRoomTimeMin;
	public static float _portalAppearsInRoomTimeMax;
	/// <summary>
	/// Fractions in 0..1 once LoadLevel divides the percentage settings by _levelTimeConst.
	/// </summary>
	public static float _clockLevelBeginProbability;
	public static float _clockRepairLightProbability;
	public static float _diaryInteriorProbability;
	public static bool _dashenkaEnabled;
	public static bool _transferDoorsEnabled;
	public static bool _interiorEnabled;
	public static bool _poltergeistsEnabled;
	/// <summary>
	/// True while a restart of the same level is in progress; it shrinks the house and suppresses
	/// home-visit events.
	/// </summary>
	public static bool _restartLevel = false;
	/// <summary>
	/// True while a saved game is being loaded; it keeps _level, rebuilds the scenery and skips the
	/// autosave.
	/// </summary>
	public static bool _loadLevel = false;
	public static bool _throwOutOfRoomAfterCameraFly = false;
	/// <summary>
	/// Set by SwitchLevel so that UpdateChangeLevel waits one frame before building the next level.
	/// </summary>
	static private bool _skipFrameBeforeNextLevel = false;
	
	/// <summary>
	/// Must run before ResetOnNewGame, SetLevel and GetRandomLevel, since they read the
	/// dictionaries created here. HouseLevel reads thresholds for every level from 1 to _maxLevel.
	/// </summary>
	public static void Initialize() {
		_houseLevels = new Dictionary<int, HouseLevel>();
		for (int i = 1; i <= _maxLevel; i++) {
			_houseLevels[i] = new HouseLevel(i);
		}
		
		_houseRandomSeeds = new Dictionary<int, int>();
		
		_seasonName = new Dictionary<int, string>();
		_seasonName[0] = "spring";
		_seasonName[1] = "summer";
		_seasonName[2] = "autumn";
		_seasonName[3] = "winter";
		
		// Read straight from World._settings under a single key, without a per-level or Default
		// key.
		_invisibleCoefZ = Convert.ToSingle(World._settings["invisibilityZoomRate"], World._culture);
	}
	
	/// <summary>
	/// Instantiates the prefab at resource path prefab once per name and parks the instance under
	/// the inactive Originals container. A second call with the same name does nothing, so
	/// SwitchOnHouse must create _originals and _originalTransform first.
	/// </summary>
	public static void CreateOriginalObject(string name, string prefab) {
		if (!_originals.ContainsKey(name)) {
			// Resources.Load returns null for a missing path, which makes Instantiate throw.
			// Inside SwitchOnHouse that exception lands in its catch block.
			GameObject prefabLoad = Resources.Load(prefab) as GameObject;
			GameObject instance = UnityEngine.Object.Instantiate(prefabLoad) as GameObject;
			instance.transform.parent = _originalTransform;
			instance.name = name;
			_originals[name] = instance;
		}
	}
	
	/// <summary>
	/// Clears per-game progress and picks the seeds that fix every level's layout for this game.
	/// Level 1 starts from the time of day in milliseconds: 10:05:30.250 gives 250 + 30000 + 300000
	/// + 36000000 = 36330250.
	/// </summary>
	public static void ResetOnNewGame() {
		_prevLevel = 0;
		_visitHomeCount = 0;
		_prevRoomsCount = 0;
		_extraRoomsCount = 0;
		_homeLevelTime = 0;
	    _restartLevel = false;
		_loadLevel = false;
		
	    // Home house size used for seed selection; the loop below stops only on a layout with
	    // exactly this many rooms.
	    int newHouseRoomsCount = 30;
		
	    string roomTypesProbabilityStr = World.GetSetting(World._settings, "roomTypesProbability1", "roomTypesProbabilityDefault");
	    _roomTypesProbability = Parsing.ParseItemsString(roomTypesProbabilityStr, _levelTimeConst);
		
	    _houseRandomSeeds[1] = (DateTime.Now.Millisecond) + (DateTime.Now.Second * 1000) + (DateTime.Now.Minute * 60 * 1000) + (DateTime.Now.Hour * 60 * 60 * 1000);
	    _houseDesc = new List<Room>();
	    // Each pass bumps the seed before building, so the stored seed is the one that produced
	    // the accepted layout.
	    while (_houseDesc.Count != newHouseRoomsCount) {
	      _houseRandomSeeds[1]++;
	      // Called with the current _level and zero closed doors; only the room count is checked
	      // here, and LoadLevel builds the real layout later.
	      _houseDesc = HouseBuilder.CreateRandomHouseDesc(_level, newHouseRoomsCount, 0, _houseRandomSeeds[1]);
	    }
		if (World._showConsoleHints) {
	      World._console.AddLog("House 1 random seed is " + _houseRandomSeeds[1].ToString(World._culture) + ".", false);
		}
	  
	    // Each other level gets up to 10 consecutive seeds in its own block. With base seed S,
	    // level L tries S + (L-1)*10 through S + (L-1)*10 + 9, so level 3 with S = 1000 tries
	    // 1020..1029.
	    for (int level = 2; level <= _maxLevel; level++) {
	      int roomsMaxCount = Convert.ToInt32(World.GetSetting(World._settings, "roomsMaxCount" + level.ToString(World._culture), "roomsMaxCountDefault"), World._culture);
	      
	      int houseRandomSeedTry = _houseRandomSeeds[1] + (level - 1) * 10 - 1;
	      int maxRoomsCount = 0;
	      int houseRandomSeed = houseRandomSeedTry;
	      List<Room> houseDesc = new List<Room>();
	      // Keeps the seed that gave the most rooms. An exact hit on roomsMaxCount is stored, and
	      // the check at the top of the next pass ends the search.
	      for (int j = 0; j < 10; j++) {
	        if (houseDesc.Count == roomsMaxCount) {
	          break;
	        }
	        houseRandomSeedTry++;
	        houseDesc = HouseBuilder.CreateRandomHouseDesc(level, roomsMaxCount, 0, houseRandomSeedTry);
	        if (houseDesc.Count == roomsMaxCount || houseDesc.Count > maxRoomsCount) {
	          maxRoomsCount = houseDesc.Count;
	          houseRandomSeed = houseRandomSeedTry;
	        }
	      }
	      _houseRandomSeeds[level] = houseRandomSeed;
	      
	      if (World._showConsoleHints) {
	        World._console.AddLog("House " + level.ToString(World._culture) + " random seed is " + _houseRandomSeeds[level].ToString(World._culture) + ".", false);
	      }
	    }
	}
	
	/// <summary>
	/// Parses a 'key;value;key;value;' string, stores every pair in _levelProperties and applies
	/// the known keys to this class and others. The trailing ';' leaves an empty last element that
	/// the Length - 1 bound skips, and an unpaired trailing key is also ignored. _levelProperties
	/// must already exist.
	/// </summary>
	public static void SetLevel(string propertiesStr, string poltergeistsSettingsStr) {
		string[] propertiesArr = propertiesStr.Split(';');
		for (int i = 0; i < propertiesArr.Length - 1; i += 2) {
			_levelProperties[propertiesArr[i]] = propertiesArr[i + 1];
			if (propertiesArr[i] == "season") {
				// Season arrives as an index 0..3, since ReadRandomHouseSettings converts names,
				// and _seasonName maps it back to a name. Any other number throws
				// KeyNotFoundException.
				_season = _seasonName[Convert.ToInt32(propertiesArr[i + 1], World._culture)];
			} else if (propertiesArr[i] == "portals_list") {
				PortalCommon._portalsSettingsFiles = propertiesArr[i + 1].Split(',');
				// The single word 'none' means there are no portal settings files at all.
				if (PortalCommon._portalsSettingsFiles[0] == "none") {
					PortalCommon._portalsSettingsFiles = new string[0];
				}
			} else if (propertiesArr[i] == "portals_count") {
				PortalCommon._portalsCountAtOnce = Convert.ToInt32(propertiesArr[i + 1], World._culture);
			} else if (propertiesArr[i] == "poltergeists_start_time") {
				PoltergeistCommon._poltergeistsStartTime = Convert.ToSingle(propertiesArr[i + 1], World._culture);
			} else if (propertiesArr[i] == "poltergeists_interval") {
				PoltergeistCommon._poltergeistsInterval = Convert.ToSingle(propertiesArr[i + 1], World._culture);
			} else if (propertiesArr[i] == "animated_poltergeist_probability_after_play") {
				// Percent values become fractions, e.g. 40 becomes 0.4.
				_animatedPoltergeistProbabilityAfterPlay = Convert.ToSingle(propertiesArr[i + 1], World._culture) / _levelTimeConst;
			} else if (propertiesArr[i] == "rest_animated_poltergeists_probability_change_after_play") {
				_restAnimatedPoltergeistsProbabilityChangeAfterPlay = Convert.ToSingle(propertiesArr[i + 1], World._culture) / _levelTimeConst;
			} else if (propertiesArr[i] == "animated_poltergeists_cooldown") {
				PoltergeistCommon._animatedPoltergeistsCooldown = Convert.ToSingle(propertiesArr[i + 1], World._culture);
			} else if (propertiesArr[i] == "animated_poltergeists_count") {
				PoltergeistCommon._animatedPoltergeistsCountConst = Convert.ToInt32(propertiesArr[i + 1], World._culture);
			} else if (propertiesArr[i] == "animated_poltergeists_max_delay_time") {
				PoltergeistCommon._animatedPoltergeistsMaxDelayTime = Convert.ToSingle(propertiesArr[i + 1], World._culture);
			}
		}
		// Runs after the loop, so poltergeist settings are read even when propertiesStr is empty.
		PoltergeistCommon.ReadPtgSettings(poltergeistsSettingsStr);
	}

	/// <summary>
	/// Replaces the outdoor scenery with the prefab at
	/// 'Outdoors/&lt;season&gt;/environment_&lt;season&gt;', or its '_halfres' variant, turned 180
	/// degrees around Y. The previous object is destroyed first, so only the latest environment is
	/// kept in _environmentObject.
	/// </summary>
	public static void CreateEnvironmentObject(string season) {
		string prefabName = "environment_" + season;
		if (World._halfResourcesTextures) {
			prefabName += "_halfres";
		}
		UnityEngine.Object.Destroy(_environmentObject);
      _environmentObject = UnityEngine.Object.Instantiate(Resources.Load("Outdoors/" + season + "/" + prefabName), 
		new Vector3(0, 0, 0), 
		Quaternion.AngleAxis(180, new Vector3(0, 1, 0))
		) as GameObject;
		_environmentObject.name = "Environment";
		
		// A 2x2 plain grey texture that stands in for every environment texture when
		// World._houseTexturesEnabled is off.
		Texture2D tex = new Texture2D(2, 2);
		
		Color[] pixels = new Color[4];
		pixels[0] = Color.grey;
		pixels[1] = Color.grey;
		pixels[2] = Color.grey;
		pixels[3] = Color.grey;
		tex.SetPixels(pixels);
		tex.Apply();
		
		// Only direct children are visited, and each must have a renderer; shadows are switched
		// off on all of them.
		foreach (Transform child in _environmentObject.transform) {
			child.renderer.receiveShadows = 
				child.renderer.castShadows = false;
			if (!World._houseTexturesEnabled) {
				// renderer.materials hands this renderer its own material copies, so the shared
				// materials keep their textures.
				foreach (Material curMaterial in child.gameObject.renderer.materials) {
					curMaterial.mainTexture = tex;
				}
			}
		}
	}

	/// <summary>
	/// Reads every per-level setting, then loads the layout from a file or generates it, and resets
	/// poltergeist and level properties. Setting keys are the base name plus the current _level,
	/// with a matching Default key passed to World.GetSetting. The layout-file key uses the level
	/// parameter, and StartLevel passes _level.
	/// </summary>
	public static void LoadLevel(int level, bool constructor = false) {
		string roomTypesProbabilityStr = World.GetSetting(World._settings, "roomTypesProbability" + _level.ToString(World._culture), "roomTypesProbabilityDefault");
		// Weights are parsed with _levelTimeConst, as in ResetOnNewGame.
		_roomTypesProbability = Parsing.ParseItemsString(roomTypesProbabilityStr, _levelTimeConst);
		
		string lightFileProperties = World.GetSetting(World._settings, "roomsLightFile" + _level.ToString(World._culture), "roomsLightFileDefault");
		RoomCommon.ReadLightProperties(lightFileProperties);

		_levelTimeSpeedUsual = Convert.ToSingle(World.GetSetting(World._settings, "levelTimeSpeedUsual" + _level.ToString(World._culture), "levelTimeSpeedUsualDefault"), World._culture);
		_levelTimeSpeedHide = Convert.ToSingle(World.GetSetting(World._settings, "levelTimeSpeedHide" + _level.ToString(World._culture), "levelTimeSpeedHideDefault"), World._culture);
		
		_turnLightEffect = Convert.ToSingle(World.GetSetting(World._settings, "turnLightEffect" + _level.ToString(World._culture), "turnLightEffectDefault"), World._culture);
		_poltergeistEffectInLightRoom = Convert.ToSingle(World.GetSetting(World._settings, "poltergeistEffectInLightRoom" + _level.ToString(World._culture), "poltergeistEffectInLightRoomDefault"), World._culture);
		_poltergeistEffectInDarkRoom = Convert.ToSingle(World.GetSetting(World._settings, "poltergeistEffectInDarkRoom" + _level.ToString(World._culture), "poltergeistEffectInDarkRoomDefault"), World._culture);
		_poltergeistEffectOnLightTurnOn = Convert.ToSingle(World.GetSetting(World._settings, "poltergeistEffectOnLightTurnOn" + _level.ToString(World._culture), "poltergeistEffectOnLightTurnOnDefault"), World._culture);
		_portalClosedEffect = Convert.ToSingle(World.GetSetting(World._settings, "portalClosedEffect" + _level.ToString(World._culture), "portalClosedEffectDefault"), World._culture);
		_enemyCaughtHeroEffect = Convert.ToSingle(World.GetSetting(World._settings, "enemyCaughtHeroEffect" + _level.ToString(World._culture), "enemyCaughtHeroEffectDefault"), World._culture);
		_dashenkaEffect = Convert.ToSingle(World.GetSetting(World._settings, "dashenkaEffect" + _level.ToString(World._culture), "dashenkaEffectDefault"), World._culture);
		_interiorOnStandStill = Convert.ToBoolean(World.GetSetting(World._settings, "interiorOnStandStill" + _level.ToString(World._culture), "interiorOnStandStillDefault"), World._culture);
		
		// Probability settings are percentages turned into 0..1 fractions, e.g. 30 becomes 0.3.
		_clockLevelBeginProbability = Convert.ToSingle(World.GetSetting(World._settings, "clockLevelBeginProbability" + _level.ToString(World._culture), "clockLevelBeginProbabilityDefault"), World._culture) / _levelTimeConst;
		_clockRepairLightProbability = Convert.ToSingle(World.GetSetting(World._settings, "clockRepairLightProbability" + _level.ToString(World._culture), "clockRepairLightProbabilityDefault"), World._culture) / _levelTimeConst;
		_clockAppearTimeMin = Convert.ToSingle(World.GetSetting(World._settings, "clockAppearTimeMin" + _level.ToString(World._culture), "clockAppearTimeMinDefault"), World._culture);
		_clockAppearTimeMax = Convert.ToSingle(World.GetSetting(World._settings, "clockAppearTimeMax" + _level.ToString(World._culture), "clockAppearTimeMaxDefault"), World._culture);
		_clockTimeBonusMin = Convert.ToSingle(World.GetSetting(World._settings, "clockTimeBonusMin" + _level.ToString(World._culture), "clockTimeBonusMinDefault"), World._culture);
		_clockTimeBonusMax = Convert.ToSingle(World.GetSetting(World._settings, "clockTimeBonusMax" + _level.ToString(World._culture), "clockTimeBonusMaxDefault"), World._culture);
		
		_hideInLightRoom = Convert.ToBoolean(World.GetSetting(World._settings, "hideInLightRoom" + _level.ToString(World._culture), "hideInLightRoomDefault"), World._culture);
		_diaryInteriorProbability = Convert.ToSingle(World.GetSetting(World._settings, "diaryInteriorProbability" + _level.ToString(World._culture), "diaryInteriorProbabilityDefault"), World._culture) / _levelTimeConst;
		
		_portalAppearsInRoomTimeMin = Convert.ToSingle(World.GetSetting(World._settings, "portalAppearsInRoomTimeMin" + _level.ToString(World._culture), "portalAppearsInRoomTimeMinDefault"), World._culture);
		_portalAppearsInRoomTimeMax = Convert.ToSingle(World.GetSetting(World._settings, "portalAppearsInRoomTimeMax" + _level.ToString(World._culture), "portalAppearsInRoomTimeMaxDefault"), World._culture);
		
		_throwOutOfPoltergeistRoom = Convert.ToBoolean(World.GetSetting(World._settings, "throwOutOfPoltergeistRoom" + _level.ToString(World._culture), "throwOutOfPoltergeistRoomDefault"), World._culture);
		_throwOutOfPortalRoom = Convert.ToBoolean(World.GetSetting(World._settings, "throwOutOfPortalRoom" + _level.ToString(World._culture), "throwOutOfPortalRoomDefault"), World._culture);
		_enemyBreaksLightOnRoomEnter = Convert.ToBoolean(World.GetSetting(World._settings, "enemyBreaksLightOnRoomEnter" + _level.ToString(World._culture), "enemyBreaksLightOnRoomEnterDefault"), World._culture);
		_enemyDiesAfterPortalWasClosed = Convert.ToBoolean(World.GetSetting(World._settings, "enemyDiesAfterPortalWasClosed" + _level.ToString(World._culture), "enemyDiesAfterPortalWasClosedDefault"), World._culture);
		_interiorEnabled = Convert.ToBoolean(World.GetSetting(World._settings, "interiorEnabled" + _level.ToString(World._culture), "interiorEnabledDefault"), World._culture);
		_poltergeistsEnabled = Convert.ToBoolean(World.GetSetting(World._settings, "poltergeistsEnabled" + _level.ToString(World._culture), "poltergeistsEnabledDefault"), World._culture);
		_settingsChangeOnDreamFinish = Convert.ToBoolean(World.GetSetting(World._settings, "settingsChangeOnDreamFinish" + _level.ToString(World._culture), "settingsChangeOnDreamFinishDefault"), World._culture);
		_poltergeistEffectInDarkRoomAlt = Convert.ToSingle(World.GetSetting(World._settings, "poltergeistEffectInDarkRoomAlt" + _level.ToString(World._culture), "poltergeistEffectInDarkRoomAltDefault"), World._culture);
		_poltergeistEffectOnLightTurnOnAlt = Convert.ToSingle(World.GetSetting(World._settings, "poltergeistEffectOnLightTurnOnAlt" + _level.ToString(World._culture), "poltergeistEffectOnLightTurnOnAltDefault"), World._culture);
		_enemyCaughtHeroEffectAlt = Convert.ToSingle(World.GetSetting(World._settings, "enemyCaughtHeroEffectAlt" + _level.ToString(World._culture), "enemyCaughtHeroEffectAltDefault"), World._culture);
		_poltergeistEffectInDarkRoomAltProbability = Convert.ToInt32(World.GetSetting(World._settings, "poltergeistEffectInDarkRoomAltProbability" + _level.ToString(World._culture), "poltergeistEffectInDarkRoomAltProbabilityDefault"), World._culture);
		_poltergeistEffectOnLightTurnOnAltProbability = Convert.ToInt32(World.GetSetting(World._settings, "poltergeistEffectOnLightTurnOnAltProbability" + _level.ToString(World._culture), "poltergeistEffectOnLightTurnOnAltProbabilityDefault"), World._culture);
		_enemyCaughtHeroEffectAltProbability = Convert.ToInt32(World.GetSetting(World._settings, "enemyCaughtHeroEffectAltProbability" + _level.ToString(World._culture), "enemyCaughtHeroEffectAltProbabilityDefault"), World._culture);
		RoomDoor._transferDoorProbability = Convert.ToSingle(World.GetSetting(World._settings, "transferDoorProbability" + _level.ToString(World._culture), "transferDoorProbabilityDefault"), World._culture) / _levelTimeConst;
		
		// From the third home visit on, poltergeists are enabled at home whatever the setting
		// says.
		if (_level == 1 && _visitHomeCount >= 3) {
			_poltergeistsEnabled = true;
		}
	    // Transfer doors and Dashenka exist only away from home, once the visit count reaches the
	    // World._timeline threshold.
	    if (_level != 1 && World._timeline["transfer_doors"] <= _visitHomeCount) {
	        _transferDoorsEnabled = true;
	    } else {
	      _transferDoorsEnabled = false;
	    }
	    if (_level != 1 && World._timeline["dashenka"] <= _visitHomeCount) {
	        _dashenkaEnabled = true;
	    } else {
	      _dashenkaEnabled = false;
	    }
	    
		// Developer overrides: being caught has no effect, the clock repair-light probability
		// becomes 1, and the clock appear time is exactly 2.
		if (World._developer) {
	      _enemyCaughtHeroEffect = 0;
	      _clockRepairLightProbability = 1;
	      _clockAppearTimeMin = 2;
	      _clockAppearTimeMax = 2;
	    }
		
		// Recreated so that properties from the previous level do not carry over.
		_levelProperties = new Dictionary<string, string>();
		string levelDescrFile = World.GetSetting(World._settings, "loadLevelFile" + level, string.Empty);
		// When randomLevel is false the file is tried first, and generation runs only if the read
		// fails. A successful file read keeps _houseDesc as read and skips every step in the block
		// below.
		bool randomLevel = Convert.ToBoolean(World._settings["randomLevel"], World._culture);
		bool readSuccessful = false;
		if (!randomLevel) {
			readSuccessful = HouseBuilder.ReadLevelFile(ref _houseDesc, levelDescrFile);
		}
		if (randomLevel || (!readSuccessful)) {
			_roomsMinCount = Convert.ToInt32(World.GetSetting(World._settings, "roomsMinCount" + _level.ToString(World._culture), "roomsMinCountDefault"), World._culture);
			_closedDoorsCount = Convert.ToInt32(World.GetSetting(World._settings, "closedDoorsCount" + _level.ToString(World._culture), "closedDoorsCountDefault"), World._culture);
		
		  int newHouseRoomsCount;
			// A restart shrinks the house by one room, but not below _roomsMinCount. With a
			// minimum of 8, a 12-room house becomes 11, while an 8-room house stays at 8 and logs
			// no reduction.
			if (_restartLevel) {
				World._console.AddLog("Level restarted.", false);
				newHouseRoomsCount = _houseDesc.Count - 1;
				if (newHouseRoomsCount < _roomsMinCount) {
					newHouseRoomsCount = _roomsMinCount;
				} else {
					World._console.AddLog("Rooms count reduced to " + newHouseRoomsCount.ToString(World._culture) + ".", false);
				}
			} else {
				newHouseRoomsCount = Convert.ToInt32(World.GetSetting(World._settings, "roomsMaxCount" + _level.ToString(World._culture), "roomsMaxCountDefault"), World._culture);
			}
			
			// Developer mode forces a 6-room house, applied before the home bonus below.
			if (World._developer) {
				newHouseRoomsCount = 6;
			}
			
			// Home grows by one room per night survived elsewhere, but a restart keeps the reduced
			// count without the bonus.
			if (_level == 1 && !_restartLevel) {
				newHouseRoomsCount += _extraRoomsCount;
			}
			
			if (World._showConsoleHints) {
			  World._console.AddLog("House random seed is " + _houseRandomSeeds[_level].ToString(World._culture) + ".", false);
			}
			
		  // Uses the seed picked for this level in ResetOnNewGame.
		  _houseDesc = HouseBuilder.CreateRandomHouseDesc(_level, newHouseRoomsCount, _closedDoorsCount, _houseRandomSeeds[_level]);
		  World._console.AddLog("Total rooms count is " + _houseDesc.Count.ToString(World._culture) + ".", false);
			
			World._console.AddLog("Random house was created.", false);
			
			// Home rooms gained since LeaveHome: 33 rooms now after 31 before gives 2. The value
			// is zero before the first LeaveHome, when _prevRoomsCount is still 0.
			if (_level == 1) {
				if (_prevRoomsCount > 0) {
					_newRoomsCount = _houseDesc.Count - _prevRoomsCount;
				} else {
					_newRoomsCount = 0;
				}
				World._console.AddLog("New rooms count is " + _newRoomsCount.ToString(World._culture) + ".", false);
			} else {
				_newRoomsCount = 0;
			}
			
			_levelProperties = new Dictionary<string, string>();
			
			PoltergeistCommon._ptgProperties = new Dictionary<string, string>();
			PoltergeistCommon._poltergeists = new Dictionary<string, PoltergeistCommon.Poltergeist>();
			
			// Defaults are applied first and then the level's own files, so a key present in both
			// ends with the level's value, and keys found only in the defaults remain.
			ReadRandomHouseSettings("default");
			ReadRandomHouseSettings(_level.ToString(World._culture));
			
			// Poltergeists are created only after their settings were read above.
			if (_poltergeistsEnabled) {
			  PoltergeistCommon.CreatePoltergeists();
			  
			  if (World._showConsoleHints) {
			    World._console.AddLog("Poltergeists are enabled.", false);
			  }
			} else if (World._showConsoleHints) {
			  World._console.AddLog("Poltergeists are disabled.", false);
			}
			
			if (_dashenkaEnabled) {
			  Dashenka.ReadSettings();
			}
		}
		
        // Runs for both file-read and generated layouts.
        HouseBuilder._floorsOverGroundCount = HouseBuilder.GetFloorsOverGroundCount(_houseDesc);
	}
	
	/// <summary>
	/// Collects three settings files for one suffix, 'default' or a level number, into 'key;value;'
	/// strings and passes them to SetLevel. The poltergeist files are read only when
	/// _poltergeistsEnabled, and a file that World.ReadSettings reports as not read adds nothing.
	/// </summary>
	private static void ReadRandomHouseSettings(string levelNumber) {
	  string ptgPropertiesStr = string.Empty;
	  string poltergeistsPropertiesStr = string.Empty;
      if (_poltergeistsEnabled) {
		//ptg
	    Dictionary<string, string> ptgSettings = new Dictionary<string, string>();
		if (World.ReadSettings("poltergeists/ptg_simple_" + levelNumber, ptgSettings, string.Empty, false)) {
		  foreach (KeyValuePair<string, string> propPair in ptgSettings) {
		    ptgPropertiesStr += propPair.Key + ";" + propPair.Value + ";";
		  }
		}
		
		//poltergeists
	    Dictionary<string, string> poltergeistsSettings = new Dictionary<string, string>();
		// Values from this file go into the string for SetLevel, and a fixed list of keys is also
		// written straight into the poltergeist classes.
		if (World.ReadSettings("poltergeists/poltergeists_" + levelNumber, poltergeistsSettings, string.Empty, false)) {
		  foreach (KeyValuePair<string, string> propPair in poltergeistsSettings) {
		    poltergeistsPropertiesStr += propPair.Key + ";" + propPair.Value + ";";
		  }

		  string tempPropertiesValue = string.Empty;
		  if (poltergeistsSettings.TryGetValue("poltergeist_hero_movement_check_time", out tempPropertiesValue)) {
		    PoltergeistBase._heroMovementCheckTimeConst = Convert.ToSingle(tempPropertiesValue, World._culture);
		  }
		  
		  if (poltergeistsSettings.TryGetValue("poltergeist_hero_fade_time", out tempPropertiesValue)) {
		    PoltergeistBase._heroFadeTimeConst = Convert.ToSingle(tempPropertiesValue, World._culture);
		  }
		  
		  // Set to 20 whenever the poltergeists file is read, regardless of its content.
		  PoltergeistBase._sleepTimeConst = 20;
		  
		  if (poltergeistsSettings.TryGetValue("ball_poltergeist_distance_from_hero", out tempPropertiesValue)) {
		    PoltergeistBall._distFromHeroCoef = Convert.ToSingle(tempPropertiesValue, World._culture);
		  }
		  
		  if (poltergeistsSettings.TryGetValue("ball_poltergeist_default_fade_time", out tempPropertiesValue)) {
		    PoltergeistBall._defaultFadeTimeConst = Convert.ToSingle(tempPropertiesValue, World._culture);
		  }
		  
		  if (poltergeistsSettings.TryGetValue("ball_poltergeist_life_time", out tempPropertiesValue)) {
		    PoltergeistBall._lifeTimeConst = Convert.ToSingle(tempPropertiesValue, World._culture);
		  }
		  
		  if (poltergeistsSettings.TryGetValue("ball_poltergeist_stop_time", out tempPropertiesValue)) {
		    PoltergeistBall._stopTime = Convert.ToSingle(tempPropertiesValue, World._culture);
		  }

		  if (poltergeistsSettings.TryGetValue("static_poltergeist_distance_from_hero", out tempPropertiesValue)) {
		    PoltergeistStatic._distFromHeroCoef = Convert.ToSingle(tempPropertiesValue, World._culture);
		  }
		  
		  if (poltergeistsSettings.TryGetValue("static_poltergeist_default_fade_time", out tempPropertiesValue)) {
		    PoltergeistStatic._defaultFadeTimeConst = Convert.ToSingle(tempPropertiesValue, World._culture);
		  }
		  
		  if (poltergeistsSettings.TryGetValue("static_poltergeist_life_time", out tempPropertiesValue)) {
		    PoltergeistStatic._lifeTimeConst = Convert.ToSingle(tempPropertiesValue, World._culture);
		  }
		}
      }
	  string levelDescrPropertiesStr = string.Empty;
	  Dictionary<string, string> levelDescrSettings = new Dictionary<string, string>();
	  if (World.ReadSettings("levels/level_" + levelNumber, levelDescrSettings, string.Empty, false)) {
	    foreach (KeyValuePair<string, string> propPair in levelDescrSettings) {
	      // Season names become the indexes SetLevel expects; an unknown name falls back to '0'.
	      if (propPair.Key == "season") {
	        string seasonStr = "0";
		    if (propPair.Value == "spring") {
		      seasonStr = "0";
		    } else if (propPair.Value == "summer") {
		      seasonStr = "1";
		    } else if (propPair.Value == "autumn") {
		      seasonStr = "2";
		    } else if (propPair.Value == "winter") {
		      seasonStr = "3";
		    }
	        levelDescrPropertiesStr += propPair.Key + ";" + seasonStr + ";";
	      } else {
	        levelDescrPropertiesStr += propPair.Key + ";" + propPair.Value + ";";
	      }
	    }
	  }
	  // The poltergeists file pairs are appended to the level string, so SetLevel applies its
	  // known keys from either file.
	  levelDescrPropertiesStr += poltergeistsPropertiesStr;
	  
	  SetLevel(levelDescrPropertiesStr, ptgPropertiesStr);
	}
	
	/// <summary>
	/// Full entry into a house level. It resets render settings, creates the HUD and template
	/// objects, starts the level, then adds templates that depend on the level's settings. Any
	/// exception removes the house objects and the hero and returns to the main menu.
	/// </summary>
	public static void SwitchOnHouse() {
		try {
			// game logic
			if (World._gamePaused) {
				World.ResumeGame();
			}
			// render settings
			RenderSettings.fog = false;
			RenderSettings.ambientLight = World._defaultAmbientLight;
			// hud
			_hudObject = new GameObject("HUD");
			_hud = _hudObject.AddComponent<HUD>();
			
			_hud.SwitchOnHouse(true);
			
			// clone originals
		    _originalObjects = new GameObject("Originals");
            _originalTransform = _originalObjects.transform;
            // The container is deactivated before any template is parented to it, so templates
            // never appear in the scene.
            _originalObjects.SetActive(false);
            _originals = new Dictionary<string, GameObject>();
			// Home uses its own wake-up animations; other levels use the '2' variants stored under
			// the same names.
			if (_level == 1) {
				CreateOriginalObject("hero_wake_up_lay", "Personage/Hero/hero_wake_up_lay");
				CreateOriginalObject("hero_wake_up_sit", "Personage/Hero/hero_wake_up_sit");
			} else {
				CreateOriginalObject("hero_wake_up_lay", "Personage/Hero/hero_wake_up_lay2");
				CreateOriginalObject("hero_wake_up_sit", "Personage/Hero/hero_wake_up_sit2");
			}
			CreateOriginalObject("hero_wake_up_sneakers", "Personage/Hero/hero_wake_up_sneakers");
			CreateOriginalObject("hero_repair_light", "Personage/Hero/hero_repair");
			CreateOriginalObject("hero_open_door", "Personage/Hero/hero_open_door");
			CreateOriginalObject("hero_hide_stand", "Personage/Hero/HeroHideStandPrefab");
			CreateOriginalObject("hero_hide_sit", "Personage/Hero/HeroHideSitPrefab");
			CreateOriginalObject("light_sparks", "ParticleSystems/Sparks");
			CreateOriginalObject("clock", "House/Clock/clock2");
			CreateOriginalObject("clock_selection", "House/Clock/clock2_sel");
			CreateOriginalObject("portal", "Portals/BreachPrefab");
			CreateOriginalObject("portal_smoke", "ParticleSystems/PortalSmoke");
			CreateOriginalObject("fear_eye", "FearEye/eye_of_fear");
			CreateOriginalObject("dawn", "Outdoors/dawn/enviroment_down");
			
            // game start
            StartLevel(_level);
            // StartLevel clears _gameStarted in its own catch block after already switching to the
            // main menu, so nothing more is built.
            if (!World._gameStarted) {
              return;
            }
			
			// These templates are created after StartLevel because LoadLevel inside it sets
			// _dashenkaEnabled and _poltergeistsEnabled for this level.
			if (_dashenkaEnabled) {
			  CreateOriginalObject("dashenka", "Personage/Dashenka/dashenka");
			}
			
			if (_poltergeistsEnabled) {
			  // Each poltergeist kind gets a template only once the home visit count reaches its
			  // World._timeline entry.
			  if (World._timeline["box_man"] <= _visitHomeCount) {
			    CreateOriginalObject("box_man", "Poltergeists/BoxMan/pugalka_yashik");
			  }
			  if (World._timeline["hive"] <= _visitHomeCount) {
			    CreateOriginalObject("hive", "Poltergeists/Hive/pugalka_uley");
			  }
			  if (World._timeline["leaves_branches_ball_big"] <= _visitHomeCount) {
			    CreateOriginalObject("leaves_branches_ball_big", "Poltergeists/LeavesBranchesBall/pugalka_ball_big");
			  }
			  if (World._timeline["leaves_branches_ball_small"] <= _visitHomeCount) {
			    CreateOriginalObject("leaves_branches_ball_small", "Poltergeists/LeavesBranchesBall/pugalka_ball_small");
			  }
			  if (World._timeline["leaves_face"] <= _visitHomeCount) {
			    CreateOriginalObject("leaves_face", "Poltergeists/LeavesFace/pugalka_face");
			  }
			  if (World._timeline["leaves_man_1"] <= _visitHomeCount) {
			    CreateOriginalObject("leaves_man_1", "Poltergeists/LeavesMan/pugalka_someone1");
			  }
			  if (World._timeline["leaves_man_2"] <= _visitHomeCount) {
			    CreateOriginalObject("leaves_man_2", "Poltergeists/LeavesMan/pugalka_someone2");
			  }
			  if (World._timeline["leaves_man_3"] <= _visitHomeCount) {
			    CreateOriginalObject("leaves_man_3", "Poltergeists/LeavesMan/pugalka_someone3");
			  }
			  if (World._timeline["leaves_man_4"] <= _visitHomeCount) {
			    CreateOriginalObject("leaves_man_4", "Poltergeists/LeavesMan/pugalka_someone4");
			  }
			  if (World._timeline["leaves_man_5"] <= _visitHomeCount) {
			    CreateOriginalObject("leaves_man_5", "Poltergeists/LeavesMan/pugalka_someone5");
			  }
			  if (World._timeline["masks"] <= _visitHomeCount) {
			    CreateOriginalObject("masks", "Poltergeists/Masks/pugalka_mask");
			  }
			  if (World._timeline["sack_man"] <= _visitHomeCount) {
			    CreateOriginalObject("sack_man", "Poltergeists/SackMan/pugalki_sack");
			  }
			  if (World._timeline["spider_ptg"] <= _visitHomeCount) {
			    CreateOriginalObject("spider_ptg", "Poltergeists/Spider/pugalka_spider");
			  }
			}
			
			World.CreateMobileControlType();
		} catch (Exception e) {
			World._console.AddLog("EXCEPTION: an error occured while trying to switch on HOUSE state.");
			World._console.AddLog("Message: " + e.Message);
			
			World._gameStarted = false;
			DestroyHouseObjects();
			
			UnityEngine.Object.Destroy(World._heroObject);
			
			World.ResumeGame(-1);
			World.SwitchOnMainMenu();
		}
	}

	/// <summary>
	/// Sets game flags and clocks, loads the level, builds the house, ground, light and object
	/// containers, resets the hero, HUD and per-level systems, and queues the opening events. On a
	/// restart UpdateChangeLevel calls it without SwitchOnHouse, so it reuses the HUD and templates
	/// from the earlier call.
	/// </summary>
	private static void StartLevel(int level) {
		try {
			World._gameStarted = true;
			World._gameOver = false;
		    World._gameWin = false;
			// Home resumes the night where LeaveHome saved it; other levels start a fresh night at
			// 0.
			if (_level == 1) {
				_levelTime = _homeLevelTime;
			} else {
				_levelTime = 0;
			}
			// Only a real arrival at home counts as a visit; restarts and save loads do not.
			if (_level == 1 && !_restartLevel && !_loadLevel) {
				_visitHomeCount++;
			}
		    LoadLevel(level);
		
		    // level switch progression
		    _levelTimeSpeed = _levelTimeSpeedUsual;
		    World._state = World.States.HOUSE;
			
			// console notify
			World._console.AddLog("WORLD switched on HOUSE.");
			
			// create environment
		    if (_environmentObject == null || _loadLevel) {
		      CreateEnvironmentObject(_season);
		    }
			
			// create roofs planes list
			_roofs = HouseBuilder.EnumerateRoofs(_houseDesc);
			
			// build house
			_houseObject = HouseBuilder.BuildHouseByDesc(_houseDesc, _roofs);
			_houseTransform = _houseObject.transform;
			
			// Ground side and top planes are filled from the room list and parented to the house,
			// so destroying the house removes them too.
			GameObject groundSideObject = new GameObject("GroundSide");
			groundSideObject.transform.parent = _houseTransform;
			GroundSidePlanes side = groundSideObject.AddComponent<GroundSidePlanes>();
			side.FillSpaces(_houseDesc);
			groundSideObject.renderer.receiveShadows = groundSideObject.renderer.castShadows = false;
			
			GameObject groundTopObject = new GameObject("GroundTop");
			groundTopObject.transform.parent = _houseTransform;
			GroundTopPlanes top = groundTopObject.AddComponent<GroundTopPlanes>();
			top.FillSpaces(_houseDesc);
			groundTopObject.renderer.receiveShadows = groundTopObject.renderer.castShadows = false;
			
			GameObject directionalLightObject = new GameObject("Directional Light");
			_directionalLightTransform = directionalLightObject.transform;
			_directionalLightTransform.parent = _houseTransform;
	        _directionalLightTransform.position = new Vector3(0, 28.51505f, -19.75331f);
	        // The light is turned to the default angles and then to the flash angles. Both are
	        // stored, and the flash angles stay applied.
	        Vector3 eulerAngles = new Vector3(54.23063f, 186.4083f, 145.5269f);
			_directionalLightTransform.eulerAngles = eulerAngles;
			_directionalLightDefaultEulerAngles = eulerAngles;
			eulerAngles = new Vector3(50.32423f, 8.589065f, 334.9316f);
			_directionalLightTransform.eulerAngles = eulerAngles;
			_directionalLightFlashEulerAngles = eulerAngles;
			_directionalLight = directionalLightObject.AddComponent<Light>();
			_directionalLight.type = LightType.Directional;
			Color directionalLightColor = new Color(5f / 255f, 17f / 255f, 22f / 255f);
			_directionalLight.color = directionalLightColor;
			_directionalLightDefaultColor = directionalLightColor;
			_directionalLightDefaultIntensity = _directionalLight.intensity = 0.5f;
			
			Sounds.SwitchOnHouse();
			
			GameObject enemies = new GameObject("Enemies");
			EnemyCommon._enemiesTransform = enemies.transform;
			EnemyCommon._enemiesTransform.parent = _houseTransform;
			EnemyCommon._enemies = new List<EnemyBase>();
			
			GameObject portals = new GameObject("Portals");
			PortalCommon._portalsTransform = portals.transform;
			PortalCommon._portalsTransform.parent = _houseTransform;
			PortalCommon._portalScripts = new List<Portal>();
			
			PoltergeistCommon._timeForPoltergeist = false;
			PoltergeistCommon._animatedPoltergeistsCount = 0;
			PoltergeistCommon._lastPoltergeistTime = 
			PoltergeistCommon._lastAnimatedPoltergeistTime = -1000;
			PoltergeistCommon._nextPortalEventTime = 1000;
			GameObject poltergeists = new GameObject("Poltergeists");
			PoltergeistCommon._poltergeistsTransform = poltergeists.transform;
			PoltergeistCommon._poltergeistsTransform.parent = _houseTransform;
			PoltergeistCommon._ptgScripts = new List<PoltergeistBase>();
			PoltergeistCommon._lightBreakRoom = -1;
			PoltergeistCommon._beforeLightBreakTime = 0f;
			
			// compute evil twin milestones
		    float levelCoef = (_visitHomeCount - 1) / (float)Corridor._portalToCorridorProbabilityCount;
		    Corridor._portalToCorridorProbability = 
				  Corridor._portalToCorridorProbabilityBegin + 
				    (Corridor._portalToCorridorProbabilityEnd - Corridor._portalToCorridorProbabilityBegin) * levelCoef;
			EnemyCommon._evilTwinProbability = 
				  EnemyCommon._evilTwinProbabilityBegin + 
				    (EnemyCommon._evilTwinProbabilityEnd - EnemyCommon._evilTwinProbabilityBegin) * levelCoef;
		    
			// read portal settings
			PortalCommon.ReadPortalSettings();
			
			// hero
		    if (World._heroObject == null) {
			  World.CreateHeroObject();
		    } else {
			  World._hero.ResetParameters();
		    }
		    
		    // hud
		    _hud.RefreshOnHouse();
		    
			// turn light
		    RoomLight.TurnLight(0, Room.LightStates.ON, false, false);
		
		    float timeEventsStartMinTime = 3f;
			// first level clock
			if (_level == 1) {
				// The newest room, last in _houseDesc, gets a clock when rooms were added or on
				// the first visit, and on the first visit that room is lit too.
				if (_newRoomsCount > 0 || _visitHomeCount == 1) {
					int room = _houseDesc.Count - 1;
		            _houseDesc[room].SetUpClock(room);
					if (_visitHomeCount == 1) {
						RoomLight.TurnLight(room, Room.LightStates.ON, false, false);
					}
				}
			}
			
			World._gameCamera.SwitchOnHouse();
			
			TimeEvent.ResetOnNewLevel();
			
			if (_dashenkaEnabled) {
			  Dashenka.ResetOnNewLevel();
			}
			
			RoomLight._lightRepaired = false;
			if (World._developer) {
				RoomLight._lightRepaired = true;
			}
			
			// home visit events
			if (!_restartLevel && _level == 1) {
				if (World._showConsoleHints) {
					World._console.AddLog("Hero visits home for the " + _visitHomeCount.ToString(World._culture) + " time.", false);
				}
		        if (_visitHomeCount == 1 && !World._developer) {
					TimeEvent.AddEvent(TimeEvent.EventTypes.MOVIE, "hard_work", 0);
				}
				// Buka is created at home on every visit from its threshold onward.
				if (_visitHomeCount >= Buka._bukaAppearsAfterVisitHomeCount) {
				    Buka.CreateBukaObject();
				}
				// The diary unlocks on the third home visit, with its movie skipped in developer
				// mode.
				if (_visitHomeCount == 3) {
					Diary._diaryEnabled = true;
					if (!World._developer) {
				        TimeEvent.AddEvent(TimeEvent.EventTypes.MOVIE, "lost_diary", 0);
					}
					if (World._showConsoleHints) {
						World._console.AddLog("DIARY is enabled.", false);
					}
				}
				
				if (_newRoomsCount > 0) {
					int room = _houseDesc.Count - 1;
				    Vector3 eventPos;
				    // Before Buka appears, the zoom targets the middle of the new room at its
				    // floor height; afterwards it uses the camera's top far point.
				    if (_visitHomeCount < Buka._bukaAppearsAfterVisitHomeCount) {
					  eventPos = new Vector3(_houseDesc[room]._x + _houseDesc[room].Width() / 2f, _houseDesc[room]._floor * HouseBuilder._roomHeight + GameCamera._gameOffsetY, GameCamera._minZ);
				    } else {
					  eventPos = new Vector3(0, GameCamera._maxY, GameCamera._maxZ);
				    }
					if (TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE_ZOOM, "room_added", 3, eventPos, false)) {
					  timeEventsStartMinTime += 3;
					}
				}
			}
				
				if (!World._developer) {
				    // One waking phrase is queued outside developer mode: the Buka phrase on other
				    // levels while TimeEvent._firstPhraseOnBukaWakePlayed is false, else the
				    // after-death phrase, else the normal one.
				    if (!TimeEvent._firstPhraseOnBukaWakePlayed && _level != 1 && _visitHomeCount >= Buka._bukaAppearsAfterVisitHomeCount) {
				        TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "wake_buka", 3);
                        TimeEvent._firstPhraseOnBukaWakePlayed = true;
				    } else if (World._hero._deadOnPrevLevel) {
						TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "dead_wake", 3);
						World._hero._deadOnPrevLevel = false;
					} else {
						TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "wake", 3);
					}
				}
			
			World._console.AddLog("Level " + _level.ToString(World._culture) + " started.");
			
			_houseTime = 0;
			
		    // A loaded level is not saved again right away.
		    if (!_loadLevel) {
		      Autosave.SaveParameters();
		    }
		} catch (Exception e) {
			World._console.AddLog("EXCEPTION: an error occured while trying to load and start level " + level.ToString(World._culture) + ".");
			World._console.AddLog("Message: " + e.Message);
			
			World._gameStarted = false;
			DestroyHouseObjects();
			
			UnityEngine.Object.Destroy(World._heroObject);
			
			World.ResumeGame(-1);
			World.SwitchOnMainMenu();
		}
	}

	/// <summary>
	/// Per-frame update of a running house level: it advances house time, time events, the night
	/// clock, visibility, doors, poltergeists, Dashenka and sounds.
	/// </summary>
	public static void Update() {
		_houseTime += Time.deltaTime;
		// buka attack
        if (_level != 1) {
	      Buka.UpdateMovementRate(Buka._bukaMovementOtherHouseTime);
	    }
		// time events
		TimeEvent.Update(_houseTime);
		// level time counter
		if (_levelTime >= 0 && _levelTime < 1 && World._hero._state != Hero.States.CLIMB_LADDER) {
			ChangeLevelTime(_levelTimeSpeed * Time.deltaTime, false, false);
		}

		// developing debug section
		if (World._developer) {
			// A key press arms the action and its release runs it, so a held key fires once. G
			// adds a full _levelTimeConst, a whole night, which ends the night at once.
			if (World._waitForButtonUp) {
				if (Input.GetKeyUp(KeyCode.F)) {
					World._waitForButtonUp = false;
					ScreenDarken.Run(ScreenDarken.Actions.GO_TO_FOREST);
				}
				if (Input.GetKeyUp(KeyCode.C)) {
					World._waitForButtonUp = false;
					ScreenDarken.Run(ScreenDarken.Actions.GO_TO_CORRIDOR);
				}
				if (Input.GetKeyUp(KeyCode.G)) {
					World._waitForButtonUp = false;
					ChangeLevelTime(_levelTimeConst, false, false);
				}
			} else if (World._gameInputEnabled) {
				if (Input.GetKeyDown(KeyCode.F) || Input.GetKeyDown(KeyCode.C) || Input.GetKeyDown(KeyCode.G)) {
					World._waitForButtonUp = true;
				}
			}
		}
		
		// update room light filters
		if (_level > 0) {
	      UpdateVisibility();
		}

        // update door state and sound (house construction)
		RoomDoor.Update();
		
		// create poltergeist
		if (_poltergeistsEnabled) {
		  PoltergeistCommon.Update();
		}
		
		// Keeps calling until Dashenka exists for this level.
		if (_dashenkaEnabled && _dashenka == null) {
		  Dashenka.WaitBeforeCreate();
		}
      
        // Ambient voice sounds play only away from home while enemies exist. The set depends on
        // whether Buka has appeared and on the resource language.
        if (_level != 1 && EnemyCommon._enemies.Count > 0) {
          if (_visitHomeCount < Buka._bukaAppearsAfterVisitHomeCount) {
            Sounds.UpdateRandomSound("before_buka_" + World._resourcesLanguage);
          } else {
            Sounds.UpdateRandomSound("after_buka_" + World._resourcesLanguage);
          }
        }
        
        if (!World._gamePaused) {
          Sounds.UpdateBackgroundFade();
        }
        
        // Knocking plays at home while the entrance door room's _entranceDoorState is 0.
        if (_level == 1 && _houseDesc[HouseBuilder._entranceDoorRoom]._entranceDoorState == 0) {
          Sounds.UpdateKnockSound();
        }
	}
	
	/// <summary>
	/// Adds surplus, in _levelTimeConst units, to the normalized night clock and handles both ends.
	/// For example, _levelTime 0.95 with surplus 10 gives 1.05, which is clamped to 1 with an
	/// effective change of 0.05 and ends the night. A surplus of zero does nothing.
	/// </summary>
	public static void ChangeLevelTime(float surplus, bool sound = true, bool instant = true) {
		if (surplus == 0) {
			return;
		}
		
		float surplusWas = surplus;
		float levelTimeWas = _levelTime;
		
		surplus /= _levelTimeConst;
		_levelTime += surplus;
		
		if (instant) {
			World._console.AddLog("Time before the dawn has changed: " + (Mathf.Round(_levelTime * _levelTimeConst) / _levelTimeConst).ToString(World._culture));
		}
		
		// At sunrise home plays an ending movie chosen by the dreams seen. Any other level sends
		// the hero home with one more home room, through the dawn sequence.
		if (_levelTime >= 1) {
			// last level
			_levelTime = 1f;
			surplus = 1f - levelTimeWas;

			World._console.AddLog("Hero survived to sunrise.");
			
	        if (_level == 1) {
			  if (Dream._seenDreamsCount >= Dream._dreamsCountWin) {
				Movie.Play(Movie.SceneNames.MEET_GIRL, false);
				World.SetAchievement("ACHIEVEMENT_ID_MEET_GIRL", 100);
	          } else {
	            Movie.Play(Movie.SceneNames.STAY_IN_HOUSE, false);
	            World.SetAchievement("ACHIEVEMENT_ID_STAY_IN_HOUSE", 100);
	          }
	        } else {
			  _nextLevel = 1;
				_extraRoomsCount++;
			  SwitchOnDawn();
			}
		} else if (_levelTime <= 0) {
			// level restart
			_levelTime = 0;
			surplus = -levelTimeWas;
			
			_nextLevel = _level;
			
			World._console.AddLog("Hero has fallen asleep again.");
			World._hero.SwitchOnWakeUp();
			_hud._view = HUD.ViewTypes.NOTHING;
			ScreenDarken.Run(ScreenDarken.Actions.RESTART_LEVEL_TIMELINE);
		}
		
		// The HUD shows a drop only for instant changes. A drop of 0.17 or more of the night (17
		// units) is passed 1, and smaller drops 0.3.
		if (surplus < 0 && instant) {
			float vel;
			if (Mathf.Abs(surplus) >= 0.17f) {
				vel = 1f;
			} else {
				vel = 0.3f;
			}
			_hud.ShowClockDecrease(vel);
		}
		
		if (sound) {
			// A gain ticks; a loss plays the low sound while time remains, and a random clock-back
			// sound when it hit 0.
			if (surplusWas > 0) {
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["ticking_clock"], -1, true);
			} else if (_levelTime > 0) {
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["clock_back_low"], -1, true);
			} else {
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("clock_back"), -1, true);
			}
		}
	}
	
	/// <summary>
	/// Starts the sunrise sequence. Its total time is the longest of the three phases plus the
	/// watch time, max(6, 6, 2) + 2 = 8 seconds. Timing uses Time.realtimeSinceStartup, which
	/// Time.timeScale does not affect.
	/// </summary>
	private static void SwitchOnDawn() {
		World._gameCamera.SwitchOnFly(0, GameCamera._maxY, GameCamera._maxZ, _dawnCameraFlyTime);
		Sounds.StopAllAudioSources();
		World._hero.SwitchOnDawn();
		_hud.SwitchOnDawn();
		
		_totalDawnTime =
			Mathf.Max(
			new float[]{
				_dawnFadeTimeConst,
				_dawnMoveTimeConst,
				_dawnCameraFlyTime
			}) + _dawnWatchTime;
		_dawnFadeTime = _dawnMoveTime = 0f;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		
		// A clone of the 'dawn' template starts _dawnStartY below the origin and fully
		// transparent, so SwitchOnHouse must have created the template.
		GameObject dawnObject = UnityEngine.Object.Instantiate(_originals["dawn"], new Vector3(0, -_dawnStartY, 450), World._modelRotation) as GameObject;
		_dawnTransform = dawnObject.transform;
		_dawnTransform.parent = _houseTransform;
		_dawnRenderer = dawnObject.renderer;
		_dawnRenderer.material.color = new Color(_dawnRenderer.material.color.r, _dawnRenderer.material.color.g, _dawnRenderer.material.color.b, 0);
		
		Sounds.PlayContinuousSound(Sounds._mainBgSource, Sounds._audio["sunrise"], false, true);
		World._state = World.States.DAWN;
	}
	
	/// <summary>
	/// Advances the sequence set up by SwitchOnDawn once per frame. After the 8 seconds are used
	/// up, it starts the next-level darkening, trying each frame until ScreenDarken is no longer
	/// running.
	/// </summary>
	public static void UpdateDawn() {
		if (_totalDawnTime > 0) {
			float delta = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
			_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
			
			
			_totalDawnTime -= delta;
			if (_dawnFadeTime < _dawnFadeTimeConst) {
				_dawnFadeTime += delta;
				// Alpha grows by 1/6 per second, so 3 seconds in gives 0.5.
				float alpha = _dawnFadeTime * _dawnFadeSpeed;
				_dawnRenderer.material.color = new Color(_dawnRenderer.material.color.r, _dawnRenderer.material.color.g, _dawnRenderer.material.color.b, alpha);
			}
			if (_dawnMoveTime < _dawnMoveTimeConst) {
				_dawnMoveTime += delta;
				// Y rises from -60 at 10 per second, so 3 seconds in gives -30, and it reaches
				// about 0 at 6 seconds.
				float positionY = _dawnMoveTime * _dawnMoveSpeed - _dawnStartY;
				_dawnTransform.position = new Vector3(_dawnTransform.position.x, positionY, _dawnTransform.position.z);
			}
		} else if (!ScreenDarken._running) {
		    ScreenDarken.Run(ScreenDarken.Actions.NEXT_LEVEL_DIARY);
		}
	}
	
	/// <summary>
	/// Records whether the next level is a restart or a save load, releases resources, and enters
	/// CHANGE_LEVEL; UpdateChangeLevel does the switch a frame later. For a normal switch or a
	/// restart, _nextLevel must already be set.
	/// </summary>
	public static void SwitchLevel(bool restartLevel = false, bool loadLevel = false) {
		if (restartLevel) {
			World._console.AddLog("Restart level " + _nextLevel.ToString(World._culture) + ".", false);
		} else {
			World._console.AddLog("Go to level " + _nextLevel.ToString(World._culture) + ".", false);
		}
		
		_restartLevel = restartLevel;
		_loadLevel = loadLevel;
		// Loading destroys the hero and the world objects now; other switches only unload sounds
		// and unused assets.
		if (loadLevel) {
			UnityEngine.Object.Destroy(World._heroObject);
			World.DestroyGameObjects(restartLevel);
		} else {
	      Sounds.UnloadSounds();
	      Resources.UnloadUnusedAssets();
		}
		_skipFrameBeforeNextLevel = true;
		World._state = World.States.CHANGE_LEVEL;
	}
	
	/// <summary>
	/// The first call after SwitchLevel only clears the flag, so objects destroyed by SwitchLevel
	/// are gone before building, since Unity destroys them at the end of the frame.
	/// </summary>
	public static void UpdateChangeLevel() {
		if (_skipFrameBeforeNextLevel) {
			_skipFrameBeforeNextLevel = false;
			return;
		}

	    // On a save load _level keeps its current value instead of taking _nextLevel.
	    if (!_loadLevel) {
		  _level = _nextLevel;
	    }
		
		// A restart reuses the HUD, templates and scenery and calls only StartLevel; other
		// switches rebuild everything through SwitchOnHouse.
		if (_restartLevel) {
			StartLevel(_level);
		} else {
			SwitchOnHouse();
		}
	}

	/// <summary>
	/// Sets the world-layer alpha of enemies and of the two leaf-ball poltergeists from their
	/// room's light state. Enemies in dark rooms are fully shown when the camera zoom coefficient
	/// is 0, partly shown below _invisibleCoefZ, and hidden at or above it; enemies in lit rooms
	/// fade out.
	/// </summary>
	private static void UpdateVisibility() {
		 for (int i = 0; i < EnemyCommon._enemies.Count; i++) {
			 if (EnemyCommon._enemies[i]._renderer != null) {
			   if (_houseDesc[EnemyCommon._enemies[i]._currentRoom]._lightState != Room.LightStates.ON) {
			     // Skipped when the enemy shares a room with a hero in ghost state, which leaves
			     // its alpha unchanged.
			     if (EnemyCommon._enemies[i]._currentRoom != World._hero._currentRoom || !World._hero._ghost) {
				   if (World._gameCamera._coefZ == 0 && EnemyCommon._enemies[i]._alphaWorld != 1) {
					   EnemyCommon._enemies[i].SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1);
				   } else if (World._gameCamera._coefZ < _invisibleCoefZ) {
					   float alpha = CalcEnemyAlpha();
					   if (EnemyCommon._enemies[i]._alphaWorld != alpha) {
					     EnemyCommon._enemies[i].SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, alpha);
					   }
				   } else if (EnemyCommon._enemies[i]._alphaWorld != 0) {
					   EnemyCommon._enemies[i].SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0);
				   }
			     }
			   }
			   if (_houseDesc[EnemyCommon._enemies[i]._currentRoom]._lightState == Room.LightStates.ON) {
				   // A new fade to 0 starts unless one is already running with alpha 0, so a
				   // running fade is not restarted every frame.
				   if (EnemyCommon._enemies[i]._visState != Visibility.VisibilityStates.CHANGE || EnemyCommon._enemies[i]._alphaWorld != 0) {
					   EnemyCommon._enemies[i].SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0);
				   }
			   }
			 }
		 }
		 
		 for (int i = 0; i < PoltergeistCommon._ptgScripts.Count; i++) {
			 // Leaf balls behave the other way round: hidden in lit rooms, shown in dark ones, and
			 // fading over PoltergeistBase._heroFadeTimeConst.
			 if (PoltergeistCommon._ptgScripts[i]._ptgType == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_SMALL ||
				   PoltergeistCommon._ptgScripts[i]._ptgType == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_BIG) {
			   if (_houseDesc[PoltergeistCommon._ptgScripts[i]._currentRoom]._lightState == Room.LightStates.ON) {
				   if (PoltergeistCommon._ptgScripts[i]._visState != Visibility.VisibilityStates.CHANGE || PoltergeistCommon._ptgScripts[i]._alphaWorld != 0) {
					   PoltergeistCommon._ptgScripts[i].SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0, PoltergeistBase._heroFadeTimeConst);
				   }
			   } else {
				   if (PoltergeistCommon._ptgScripts[i]._visState != Visibility.VisibilityStates.CHANGE || PoltergeistCommon._ptgScripts[i]._alphaWorld != 1) {
					   PoltergeistCommon._ptgScripts[i].SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, PoltergeistBase._heroFadeTimeConst);
				   }
			   }
			 }
		 }
	}
	
	/// <summary>
	/// Maps camera zoom to enemy alpha as 1 - min(coefZ / _invisibleCoefZ, 1). With _invisibleCoefZ
	/// 0.5, coefZ 0.2 gives 0.6, and coefZ 0.5 or more gives 0.
	/// </summary>
	public static float CalcEnemyAlpha() {
		float alpha = World._gameCamera._coefZ / _invisibleCoefZ;
		if (alpha > 1) {
			alpha = 1;
		}
		alpha = 1 - alpha;
		return alpha;
	}
	
	/// <summary>
	/// Saves the home size and night progress, so LoadLevel can count new rooms and StartLevel can
	/// resume the home night.
	/// </summary>
	public static void LeaveHome() {
		_prevRoomsCount = _houseDesc.Count;
		_homeLevelTime = _levelTime;
	}
	
	/// <summary>
	/// Picks the next level: home with probability goHomeProbability, otherwise a level from 2 to
	/// _maxLevel whose HouseLevel window contains _visitHomeCount. For example, load 2 and unload 5
	/// make a level available on visits 2, 3 and 4. A single candidate is returned even if it is
	/// the current level, and with none the result is 1.
	/// </summary>
	public static int GetRandomLevel(float goHomeProbability = 0) {
		if (UnityEngine.Random.value <= goHomeProbability) {
			return 1;
		} else {
			List<int> availableLevels = new List<int>();
			// i + 1 walks levels 2 to _houseLevels.Count, so level 1 is never a candidate here.
			for (int i = 1; i < _houseLevels.Count; i++) {
		      if (_visitHomeCount >= _houseLevels[i + 1].loadReturnHomeCount) {
				  if (_houseLevels[i + 1].unloadReturnHomeCount != -1) {
				    if (_visitHomeCount >= _houseLevels[i + 1].unloadReturnHomeCount) {
					  continue;
				    }
				  }
  				  availableLevels.Add(i + 1);
		      }
			}
			if (availableLevels.Count == 1) {
				return availableLevels[0];
			} else if (availableLevels.Count > 1) {
				// Candidates are distinct, so with two or more at least one differs from _level
				// and the redraw loop ends.
				int result = _level;
				while (result == _level) {
					int levelNumber = UnityEngine.Random.Range(0, availableLevels.Count);
					result = availableLevels[levelNumber];
				}
				return result;
			} else {
				return 1;
			}
		}
	}
	
	/// <summary>
	/// Swaps one effect for its alternative value. Parsing.RandomItem chooses among the three keys,
	/// with the Alt probabilities as values; a returned key that matches none of the three changes
	/// nothing.
	/// </summary>
	public static void ChangeSettingsOnDreamFinish() {
		if (World._showConsoleHints) {
			World._console.AddLog("Change settings on dream finish.", false);
		}
		Dictionary<string, float> flagsToCheck = new Dictionary<string, float>();
		flagsToCheck["poltergeist_effect_in_dark_room"] = _poltergeistEffectInDarkRoomAltProbability;
		flagsToCheck["poltergeist_effect_on_light_turn_on"] = _poltergeistEffectOnLightTurnOnAltProbability;
		flagsToCheck["enemy_caught_hero_effect"] = _enemyCaughtHeroEffectAltProbability;
		string changeSettings = Parsing.RandomItem(flagsToCheck);
		if (changeSettings == "poltergeist_effect_in_dark_room") {
			_poltergeistEffectInDarkRoom = _poltergeistEffectInDarkRoomAlt;
		} else if (changeSettings == "poltergeist_effect_on_light_turn_on") {
			_poltergeistEffectOnLightTurnOn = _poltergeistEffectOnLightTurnOnAlt;
		} else if (changeSettings == "enemy_caught_hero_effect") {
			_enemyCaughtHeroEffect = _enemyCaughtHeroEffectAlt;
		}
	}
 
    /// <summary>
    /// Destroys the built house. A restart keeps the HUD, scenery, templates, mobile controls and
    /// sounds for StartLevel to reuse, while any other call removes them too; unused assets are
    /// unloaded in both cases.
    /// </summary>
    public static void DestroyHouseObjects(bool restartLevel = false) {
      UnityEngine.Object.Destroy(_houseObject);
      if (!restartLevel) {
        UnityEngine.Object.Destroy(_hudObject);
        UnityEngine.Object.Destroy(_environmentObject);
        UnityEngine.Object.Destroy(_originalObjects);
        UnityEngine.Object.Destroy(World._mobileControlsObject);
        Sounds.UnloadSounds();
      }
      Resources.UnloadUnusedAssets();
    }
}
