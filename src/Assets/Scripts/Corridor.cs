/*
 * Builds and runs the endless side-scrolling corridor. Three prefab levels are created, only the
 * hero's level is shown, and its two 12-unit segments leapfrog each other in Update so the floor
 * never ends. Doors, and in evil corridors poltergeists, are placed at random inside a window
 * around the hero. Their scene objects exist only while near the screen, and the points are
 * regenerated when the hero walks out of the window. All of the class's state is static:
 * Initialize must run before ResetOnNewGame and SwitchOnCorridor, and SwitchOnCorridor before
 * Update, ChangeLevel or ChangeCorridor.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Corridor
{
	/// <summary>
	/// One visual level of the corridor: two copies of the same corridor prefab side by side at x 0
	/// and x 12, plus inactive closed and open doorway prefabs that CreateDoorObject clones. The
	/// constructor reads _heroLevel and _corridorTransform, so both must be set before a level is
	/// built.
	/// </summary>
	private struct CorridorLevel
	{
		private GameObject object1;
		private GameObject object2;
		/// <summary>
		/// Update repositions these two segment transforms; doors and poltergeists use
		/// transform1.parent, the level's holder, as their parent.
		/// </summary>
		public Transform transform1;
		public Transform transform2;
		public GameObject closedDoor;
		public GameObject openedDoor;
		
		public CorridorLevel(int levelNumber)
        {
			object1 = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/corridor" + levelNumber.ToString(World._culture)), new Vector3(0, 0, 0), World._modelRotation) as GameObject;
			// The second copy is offset by one segment width so the pair tiles without a gap.
			object2 = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/corridor" + levelNumber.ToString(World._culture)), new Vector3(_corridorWidth, 0, 0), World._modelRotation) as GameObject;
			object1.renderer.castShadows = object2.renderer.castShadows = false;
			
			object1.name = "corridor_" + levelNumber.ToString(World._culture) + "_1";
			object2.name = "corridor_" + levelNumber.ToString(World._culture) + "_2";
			
			transform1 = object1.transform;
			transform2 = object2.transform;
			
			// Each level gets its own holder under the corridor root, so objects created for that
			// level share its parent.
			GameObject transformHolder = new GameObject("Level" + levelNumber.ToString(World._culture));
			Transform transform = transformHolder.transform;
			transform.parent = _corridorTransform;
			transform1.parent = transform2.parent = transform;
			
			// Only the hero's level starts active; ChangeCorridor later switches levels with Hide
			// and Show.
			bool show = false;
			if (levelNumber == _heroLevel)
            {
				show = true;
			}
            object1.SetActive(show);
            object2.SetActive(show);
			
			// The doorway prefabs are templates: they stay inactive here, and CreateDoorObject
			// clones one per door and activates the clone.
			closedDoor = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/doorway_corridor" + levelNumber.ToString(World._culture)), new Vector3(0, 0, 0), World._modelRotation) as GameObject;
			openedDoor = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/doorway_corridor" + levelNumber.ToString(World._culture) + "_open"), new Vector3(0, 0, 0), World._modelRotation) as GameObject;
			closedDoor.renderer.castShadows = openedDoor.renderer.castShadows = false;
			
			closedDoor.name = "door_" + levelNumber.ToString(World._culture) + "_closed";
			openedDoor.name = "door_" + levelNumber.ToString(World._culture) + "_opened";
			
			openedDoor.transform.parent = closedDoor.transform.parent = transform;
			
			closedDoor.SetActive(false);
			openedDoor.SetActive(false);
		}
		
		public void Hide()
        {
			object1.SetActive(false);
			object2.SetActive(false);
		}
		
		public void Show()
        {
			object1.SetActive(true);
			object2.SetActive(true);
		}
	}
	
	/// <summary>
	/// Where a door leads; ChangeLevel maps each value to a transition, and NONE means the hero
	/// stands at no door.
	/// </summary>
	private enum DoorPaths
    {
		NONE,
		CORRIDOR,
		DREAM,
		HOUSE
	}
	
	private enum ObjectTypes
	{
		DOOR,
		POLTERGEIST
	}

	/// <summary>
	/// A generated spot on the corridor's x axis: posX is its centre, segment holds the left and
	/// right edges as x and y, cObject the spawned scene object and path a door's destination.
	/// Being a struct, a copy taken from a list must be written back after it changes.
	/// </summary>
	private struct CorridorPoint
    {
		public float posX;
		public Vector2 segment;
		public CorridorObject cObject;
		public DoorPaths path;
		
		/// <summary>
		/// For a door the path is rolled once, here. With dream enabled, a roll at or below
		/// _doorDreamProbability gives DREAM; otherwise a fresh roll against
		/// _corridorToHouseProbability gives HOUSE, and CORRIDOR on failure. For example, with
		/// dream off and a house probability of 0.2, about one door in five leads home.
		/// </summary>
		public CorridorPoint(ObjectTypes objectType, float newPosX)
        {
			posX = newPosX;
			cObject = new CorridorObject(objectType);
			path = DoorPaths.NONE;
			
			float halfWidth = 0;
			if (objectType == ObjectTypes.DOOR)
            {
				halfWidth = _doorHalfWidth;
                float rndVal = UnityEngine.Random.value;
				if (_dreamEnabled)
                {
					// In the first corridor every door leads to the dream while dream is enabled,
					// whatever the roll.
					if (rndVal <= _doorDreamProbability
						|| _corridorNumber == 1)
                    {
						path = DoorPaths.DREAM;
					}
					else if (UnityEngine.Random.value <= _corridorToHouseProbability)
                    {
						path = DoorPaths.HOUSE;
					}
					else
                    {
						path = DoorPaths.CORRIDOR;
					}
				}
				else if (UnityEngine.Random.value <= _corridorToHouseProbability)
                {
					path = DoorPaths.HOUSE;
				}
				else
                {
					path = DoorPaths.CORRIDOR;
				}
			}
			else if (objectType == ObjectTypes.POLTERGEIST)
            {
				// cObject was built just above, so its random type is already set and indexes the
				// template list; that list must not be empty.
				halfWidth = _poltergeistObjects[cObject.type].halfWidth;
			}
			
			// Example: a door at 10 gets segment (9.55, 10.45), the span in which FindNearDoorPath
			// treats the hero as standing at it.
			segment = new Vector2(posX - halfWidth, posX + halfWidth);
		}
		
		/// <summary>
		/// Marker for the hero's position, used only to space new points away from the hero; it has
		/// no object and no path.
		/// </summary>
		public CorridorPoint(float newPosX, float halfWidth)
        {
			cObject = default(CorridorObject);
			posX = newPosX;
			segment = new Vector2(posX - halfWidth, posX + halfWidth);
			path = DoorPaths.NONE;
		}
		
		/// <summary>
		/// Clones the level's closed template for CORRIDOR doors and the open one for the other
		/// paths, at posX, under the level holder. Nothing happens while an object exists; a
		/// destroyed Unity object compares equal to null, so a door destroyed off-screen is rebuilt
		/// here.
		/// </summary>
		public void CreateDoorObject(int levelNumber)
        {
			if (cObject.obj == null)
            {
				GameObject door = null;
                if (path == DoorPaths.CORRIDOR)
                {
					door = _corridorLevels[levelNumber].closedDoor;
				}
				else
                {
					door = _corridorLevels[levelNumber].openedDoor;
				}
				
               	cObject.obj = UnityEngine.Object.Instantiate(door, new Vector3(posX, 0, 0), World._modelRotation) as GameObject;
				cObject.obj.transform.parent = _corridorLevels[levelNumber].transform1.parent;
				cObject.obj.SetActive(true);
				
				// The highlight is a child of the door, so destroying the door removes it too. It
				// starts inactive with world alpha 0, giving _alphaTotal 1 * 0 = 0, until
				// FindNearDoorPath activates it.
				cObject.selection = UnityEngine.Object.Instantiate(Resources.Load("House/Corridor/doorway_corridor_sel"), new Vector3(posX, 0, 0), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
				cObject.selection.transform.parent = cObject.obj.transform;
				cObject.selection.name = "door_selection";
				
                Renderer rd = cObject.selection.renderer;
                rd.receiveShadows = rd.castShadows = false;
				
				rd.material.SetFloat("_Lightness", 0.15f);
				
				cObject.selectionVisibility = cObject.selection.AddComponent<Visibility>();
				cObject.selectionVisibility._renderer = rd;
				cObject.selectionVisibility._transparentShader = cObject.selectionVisibility._defaultShader = Shader.Find("Custom/Selection");
				cObject.selectionVisibility._visGrowTimeConst = 0.2f;
				cObject.selectionVisibility._deactivateGameObject = true;
				cObject.selectionVisibility._alphaAI = 1;
				cObject.selectionVisibility._alphaWorld = 0;
				cObject.selectionVisibility._alphaTotal = cObject.selectionVisibility._alphaAI * cObject.selectionVisibility._alphaWorld;
				cObject.selection.SetActive(false);
				
				if (path == DoorPaths.CORRIDOR)
                {
                    cObject.obj.name = "corridor_door";
				}
				else if (path == DoorPaths.DREAM)
                {
					cObject.obj.name = "dream_door";
				}
				else if (path == DoorPaths.HOUSE)
                {
					cObject.obj.name = "house_door";
				}
			}
		}
		
		/// <summary>
		/// Clones the poltergeist template at posX and the default poltergeist depth. It then
		/// replaces cObject with one that attaches PoltergeistStatic, and is skipped while an
		/// object exists.
		/// </summary>
		public void CreatePoltergeistObject(int levelNumber)
        {
			if (cObject.obj == null)
            {
				GameObject poltergeist = UnityEngine.Object.Instantiate(_poltergeistObjects[cObject.type].obj, new Vector3(posX, 0, PoltergeistBase._defaultDepth), World._modelRotation) as GameObject;
				poltergeist.SetActive(true);
                poltergeist.name = levelNumber.ToString(World._culture) + "_" + _poltergeistObjects[cObject.type].name;
				cObject = new CorridorObject(poltergeist,
                                             cObject.type, levelNumber);
				segment = new Vector2(posX - _poltergeistObjects[cObject.type].halfWidth,
				                      posX + _poltergeistObjects[cObject.type].halfWidth);
			}
		}
	}
	
	/// <summary>
	/// type indexes _poltergeistObjects for poltergeists and is -1 for doors.
	/// </summary>
	private struct CorridorObject
    {
		public GameObject obj;
		public GameObject selection;
		public Visibility selectionVisibility;
		public PoltergeistStatic poltergeist;
		public int type;
		
		public CorridorObject(ObjectTypes objectType)
        {
			obj = null;
			selection = null;
			selectionVisibility = null;
			poltergeist = null;
			type = -1;
			// Integer Random.Range excludes its upper bound, so type falls in 0 to Count - 1.
			if (objectType == ObjectTypes.POLTERGEIST) type = UnityEngine.Random.Range(0, _poltergeistObjects.Count);
		}
		
		/// <summary>
		/// Parents the clone to the level holder and attaches PoltergeistStatic with the template's
		/// half-width and the level number. It then asks the component for world-layer alpha 1
		/// through SetAlphaDelayed.
		/// </summary>
		public CorridorObject(GameObject newObject, int newType, int levelNumber)
        {
			obj = newObject;
			type = newType;
			obj.transform.parent = _corridorLevels[levelNumber].transform1.parent;
			poltergeist = obj.AddComponent<PoltergeistStatic>();
			poltergeist._halfWidth = _poltergeistObjects[newType].halfWidth;
			poltergeist._currentLevel = levelNumber;
			poltergeist.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
			selection = null;
			selectionVisibility = null;
		}
	}
	
	/// <summary>
	/// Template for one poltergeist kind. The prefab is instantiated once per evil corridor, parked
	/// inactive under the Originals holder, and cloned for each spawned poltergeist; halfWidth sets
	/// each point's segment.
	/// </summary>
	private struct CorridorPoltergeist
    {
		public GameObject obj;
		public String name;
		public float halfWidth;
		
		public CorridorPoltergeist(string prefab, string nameNew, float newHalfWidth)
        {
            obj = UnityEngine.Object.Instantiate(Resources.Load("Poltergeists/" + prefab), new Vector3(0, 0, 0), World._modelRotation) as GameObject;
			obj.transform.parent = _originalObjectsTransform;
			obj.SetActive(false);
			
			name = nameNew;
			halfWidth = newHalfWidth;
		}
	}
	
	/// <summary>
	/// Width of one corridor segment in world units; segments sit at multiples of it.
	/// </summary>
	public const float _corridorWidth = 12;
	private const int _levelsCount = 3;
	/// <summary>
	/// Screen-pixel margin. Segments move when the covered area's edge comes within this distance
	/// of a border, and doors and poltergeists exist while no further than this past a border.
	/// </summary>
	private const int _levelPixelsThreshold = 100;
	private const float _doorHalfWidth = 0.45f;
	/// <summary>
	/// Seconds range for the blind timer, drawn again on each corridor change.
	/// </summary>
	private const float _minBlindTime = 20;
	private const float _maxBlindTime = 30;
	/// <summary>
	/// Minimum distance between a new door and the hero; _personagesInterval does the same for
	/// poltergeists.
	/// </summary>
	private const float _doorHeroInterval = 3;
	/// <summary>
	/// New doors keep this distance from each edge of the door window.
	/// </summary>
	private const float _emptyDistOnEdge = 20;
	private const float _personagesInterval = 3;
	
	public static GameObject _corridorObject;
	private static GameObject _hudObject;
	private static Transform _corridorTransform;
	private static Transform _originalObjectsTransform;
	private static Dictionary<int, CorridorLevel> _corridorLevels;
	private static List<CorridorPoint> _doors;
	private static List<CorridorPoint> _poltergeists;
	public static HUD _hud;
	
	/// <summary>
	/// World x bounds of the area covered by the two shown segments; SwitchOnCorridor sets them 24
	/// apart and Update shifts both by the same amount.
	/// </summary>
	private static float _levelX1;
	private static float _levelX2 = 12;
	/// <summary>
	/// Depth used when projecting corridor x positions to the screen.
	/// </summary>
	private static float _distFromCamera;
	/// <summary>
	/// The segment that the next leapfrog move will reposition.
	/// </summary>
	private static Transform _transformToMove;
	/// <summary>
	/// Set after a move until the edge leaves the threshold zone again, so one approach triggers a
	/// single move.
	/// </summary>
	private static bool _objectMoved;
	private static int _prevHeroDirOnMove = 1;
	
	public static bool _evil;
	/// <summary>
	/// Whether new doors can lead to the dream; decided per corridor and cleared after a dream door
	/// is taken.
	/// </summary>
	private static bool _dreamEnabled;
	
	public static float _corridorTime;
	private static float _sameCorridorTime;
	private static float _blindTime;
	private static bool _checkBlindTime;
	
	private static int _realLevel; //The level we use in corridor
	private static int _heroLevel; //The level where the hero is placed
	
	private static int _doorsFrequency;
	private static float _doorsDistance;
	private static float _doorsHalfDistance;
	private static float _doorsInterval;
	
	/// <summary>
	/// Centre of the window in which doors are generated; X1 and X2 are its edges, _doorsDistance
	/// apart. The poltergeist fields below follow the same scheme.
	/// </summary>
	private static float _doorPointsX;
	private static float _doorPointsX1;
	private static float _doorPointsX2;
	
	/// <summary>
	/// Path of the door the hero stood at in the last Update, read by ChangeLevel.
	/// </summary>
	private static DoorPaths _nearDoorPath;

	/// <summary>
	/// In this class the portal values are only read in Initialize, and
	/// _portalToCorridorProbability is reset per game.
	/// </summary>
	public static float _portalToCorridorProbabilityBegin;
	public static float _portalToCorridorProbabilityEnd;
	public static float _portalToCorridorProbability;
	public static int _portalToCorridorProbabilityCount;
	
	private static float _corridorToHouseProbability;
	private static float _corridorDreamProbability;
	private static float _doorDreamProbability;
	
	private static List<CorridorPoltergeist> _poltergeistObjects;
	
	private static float _poltergeistDefaultFadeTime;
	private static float _poltergeistHeroFadeTime;
	private static float _poltergeistHeroMovementCheckTime;
	private static float _poltergeistLifeTime;
	private static float _poltergeistSleepTime;
	private static float _poltergeistSanityDamage;

	private static int _poltergeistsFrequency;
	private static float _poltergeistsDistance;
	private static float _poltergeistsHalfDistance;
	private static float _poltergeistsInterval;
	private static float _poltergeistsHalfInterval;
	
	private static float _poltergeistPointsX;
	private static float _poltergeistPointsX1;
	private static float _poltergeistPointsX2;
	
	public static float _sanityDamageSpeed;
	private static float _sanityDamageSpeedBegin;
	private static float _sanityDamageSpeedEnd;
	private static int _sanityDamageSpeedCount;
	
	public static int _corridorNumber;
	
	/// <summary>
	/// Reads tuning values from World._settings with World._culture. Percentages are divided by 100
	/// so they compare directly with Random.value in 0 to 1. Half distances and the half interval
	/// are cached for the window and margin maths.
	/// </summary>
	public static void Initialize()
    {
		_doorsFrequency = Convert.ToInt32(World._settings["doorsFrequenty"], World._culture);
		_doorsDistance = Convert.ToSingle(World._settings["doorsDistance"], World._culture);
		_doorsInterval = Convert.ToSingle(World._settings["doorsInterval"], World._culture);
        
		_doorsHalfDistance = _doorsDistance / 2;

		_portalToCorridorProbabilityBegin = Convert.ToSingle(World._settings["portalToCorridorProbabilityBegin"], World._culture) / 100;
        _portalToCorridorProbabilityEnd = Convert.ToSingle(World._settings["portalToCorridorProbabilityEnd"], World._culture) / 100;
        _portalToCorridorProbabilityCount = Convert.ToInt32(World._settings["portalToCorridorProbabilityCount"], World._culture);

        _corridorToHouseProbability = Convert.ToSingle(World._settings["corridorToHouseProbability"], World._culture) / 100;
		_corridorDreamProbability = Convert.ToSingle(World._settings["corridorDreamProbability"], World._culture) / 100;
		_doorDreamProbability = Convert.ToSingle(World._settings["doorDreamProbability"], World._culture) / 100;
		
		_sanityDamageSpeedBegin = Convert.ToSingle(World._settings["corridorSanityDamageSpeedBegin"], World._culture);
		_sanityDamageSpeedEnd = Convert.ToSingle(World._settings["corridorSanityDamageSpeedEnd"], World._culture);
		_sanityDamageSpeedCount = Convert.ToInt32(World._settings["corridorSanityDamageSpeedCount"], World._culture);
		
		_poltergeistsFrequency = Convert.ToInt32(World._settings["corridorPoltergeistsFrequenty"], World._culture);
		_poltergeistsDistance = Convert.ToSingle(World._settings["corridorPoltergeistsDistance"], World._culture);
		_poltergeistsInterval = Convert.ToSingle(World._settings["corridorPoltergeistsInterval"], World._culture);
        
		_poltergeistsHalfDistance = _poltergeistsDistance / 2;
		_poltergeistsHalfInterval = _poltergeistsInterval / 2;
		
		_poltergeistDefaultFadeTime = Convert.ToSingle(World._settings["corridorPoltergeistDefaultFadeTime"], World._culture);
		_poltergeistHeroFadeTime = Convert.ToSingle(World._settings["corridorPoltergeistHeroFadeTime"], World._culture);
		_poltergeistHeroMovementCheckTime = Convert.ToSingle(World._settings["corridorPoltergeistHeroMovementCheckTime"], World._culture);
		_poltergeistLifeTime = Convert.ToSingle(World._settings["corridorPoltergeistLifeTime"], World._culture);
		_poltergeistSleepTime = Convert.ToSingle(World._settings["corridorPoltergeistSleepTime"], World._culture);
		_poltergeistSanityDamage = Convert.ToSingle(World._settings["corridorPoltergeistSanityDamage"], World._culture);
		
		// Developer mode starts sanity loss at 0.1 and zeroes both dream probabilities, so only
		// the first corridor still enables dream.
		if (World._developer)
        {
			_sanityDamageSpeedBegin = 0.1f;
			_corridorDreamProbability = 0;
			_doorDreamProbability = 0;
		}
	}
	
	/// <summary>
	/// Restores per-game progression. _corridorNumber 0 makes the next SwitchOnCorridor the first
	/// corridor, which always enables dream.
	/// </summary>
	public static void ResetOnNewGame()
    {
		_portalToCorridorProbability = _portalToCorridorProbabilityBegin;

        _sanityDamageSpeed = _sanityDamageSpeedBegin;
		
		_corridorNumber = 0;
	}
	
	/// <summary>
	/// Destroys the house objects and builds a fresh corridor. It turns evil once
	/// House._visitHomeCount reaches Buka._bukaAppearsAfterVisitHomeCount, which adds poltergeists
	/// and sanity drain.
	/// </summary>
	public static void SwitchOnCorridor()
    {
        World._state = World.States.CORRIDOR;

		House.DestroyHouseObjects();
        if (House._visitHomeCount < Buka._bukaAppearsAfterVisitHomeCount)
        {
			_evil = false;
			World._console.AddLog("GOOD_CORRIDOR started.");
		}
		else
        {
			_evil = true;
			World._console.AddLog("EVIL_CORRIDOR started.");
		}

		Sounds.SwitchOnCorridor();
		World._hero.ResetParameters(Hero.Locations.CORRIDOR);
		World._gameCamera.SwitchOnCorridor();
		
		TimeEvent.ResetEventTime();
		
		if (_evil)
        {
			TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "enter_evil_corridor", 5);
		}
		else
        {
			TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "enter_corridor", 5);
		}
		
        // The arrival music plays on the first evil corridor while TimeEvent's flag is unset, and
        // the flag blocks any repeat.
        if (!TimeEvent._corridorBukaCameMusicPlayed
			&& House._visitHomeCount >= Buka._bukaAppearsAfterVisitHomeCount)
        {
			SoundPlayDestroy sound = World._gameCamera.gameObject.AddComponent<SoundPlayDestroy>();
			sound._audio = Sounds._audio["corridor_buka_came"];
			Sounds._onceBgSource = sound._audioSource;
			Sounds._soundPlayDestroyHandlers.Add(sound);
			TimeEvent._corridorBukaCameMusicPlayed = true;
		}

		// Incremented before the dream decision and door generation, both of which test for the
		// first corridor.
		++_corridorNumber;
		_corridorObject = new GameObject("Corridor");
		_corridorTransform = _corridorObject.transform;
		
		_hudObject = new GameObject("HUD");
		_hudObject.transform.parent = _corridorTransform;
		_hud = _hudObject.AddComponent<HUD>();
		_hud.SwitchOnCorridor();
		
		// _heroLevel must be chosen, and _corridorTransform set above, before the levels are
		// built, because CorridorLevel's constructor reads both.
		_heroLevel = UnityEngine.Random.Range(1, _levelsCount + 1);
		_corridorLevels = new Dictionary<int, CorridorLevel>();
		_corridorLevels[1] = new CorridorLevel(1);
        _corridorLevels[2] = new CorridorLevel(2);
        _corridorLevels[3] = new CorridorLevel(3);
        
		GameObject originalObjectsHolder = new GameObject("Originals");
		_originalObjectsTransform = originalObjectsHolder.transform;
		_originalObjectsTransform.parent = _corridorTransform;
		
		//Initiate background values
		_levelX1 = 0;
		// With _prevHeroDirOnMove at 1, the first move to the right toggles to transform1 and puts
		// it at 24. The first move to the left keeps transform2 and puts it at -12, so the segment
		// farther from the hero jumps.
		_levelX2 = _corridorWidth * 2;
		_distFromCamera = 3;
		_transformToMove = _corridorLevels[_heroLevel].transform2;
		_objectMoved = false;
		_prevHeroDirOnMove = 1;
		
		_corridorTime = 0;
		_sameCorridorTime = 0;
		// Float Random.Range gives 20 to 30 seconds.
		_blindTime = UnityEngine.Random.Range(_minBlindTime, _maxBlindTime);
		_checkBlindTime = true;
		
		//Initiate doors
		_realLevel = 0;
		// The door window starts centred on x 0.
		_doorPointsX = 0;
		_doorPointsX1 = _doorPointsX - _doorsHalfDistance;
		_doorPointsX2 = _doorPointsX + _doorsHalfDistance;
		
		_nearDoorPath = DoorPaths.NONE;
		
		if (_corridorNumber == 1)
        {
			_dreamEnabled = true;
            if (World._showConsoleHints)
            {
                World._console.AddLog("Dream is enabled.");
            }
		}
		else if (UnityEngine.Random.value <= _corridorDreamProbability)
        {
			_dreamEnabled = true;
            if (World._showConsoleHints)
            {
                World._console.AddLog("Dream is enabled.");
            }
		}
		else
        {
			_dreamEnabled = false;
            if (World._showConsoleHints)
            {
                World._console.AddLog("Dream is disabled.");
            }
		}

		DefineDoorPoints(_realLevel);
		
		//Initiate poltergeists
		_poltergeists = new List<CorridorPoint>();
		
		if (_evil)
        {
			PoltergeistBase._heroMovementCheckTimeConst = _poltergeistHeroMovementCheckTime;
			PoltergeistBase._heroFadeTimeConst = _poltergeistHeroFadeTime;
			PoltergeistBase._sleepTimeConst = _poltergeistSleepTime;
			PoltergeistBase._sanityDamage = _poltergeistSanityDamage;
			
			PoltergeistStatic._defaultFadeTimeConst = _poltergeistDefaultFadeTime;
			PoltergeistStatic._lifeTimeConst = _poltergeistLifeTime;
			
			_poltergeistObjects = new List<CorridorPoltergeist>();
			
			// Each poltergeist kind joins the pool once House._visitHomeCount reaches its entry in
			// World._timeline.
			if (World._timeline["box_man"] <= House._visitHomeCount)
            {
				_poltergeistObjects.Add(new CorridorPoltergeist("BoxMan/pugalka_yashik", "box_man", 0.8f));
			}
			if (World._timeline["hive"] <= House._visitHomeCount)
            {
				_poltergeistObjects.Add(new CorridorPoltergeist("Hive/pugalka_uley", "hive", 0.8f));
			}
			if (World._timeline["leaves_man_1"] <= House._visitHomeCount)
            {
				_poltergeistObjects.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone1", "leaves_man1", 0.8f));
			}
			if (World._timeline["leaves_man_2"] <= House._visitHomeCount)
            {
				_poltergeistObjects.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone2", "leaves_man2", 0.8f));
			}
			if (World._timeline["leaves_man_3"] <= House._visitHomeCount)
            {
				_poltergeistObjects.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone3", "leaves_man3", 1f));
			}
			if (World._timeline["leaves_man_4"] <= House._visitHomeCount)
            {
				_poltergeistObjects.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone4", "leaves_man4", 1.2f));
			}
			if (World._timeline["leaves_man_5"] <= House._visitHomeCount)
            {
				_poltergeistObjects.Add(new CorridorPoltergeist("LeavesMan/pugalka_someone5", "leaves_man5", 0.8f));
			}
			if (World._timeline["sack_man"] <= House._visitHomeCount)
            {
				_poltergeistObjects.Add(new CorridorPoltergeist("SackMan/pugalki_sack", "sack_man", 1));
			}
			
			// With no kinds unlocked, no points are made, and Update and ChangeCorridor skip
			// poltergeists by testing the same count.
			if (_poltergeistObjects.Count > 0)
            {
				_poltergeistPointsX = 0;
				_poltergeistPointsX1 = _poltergeistPointsX - _poltergeistsHalfDistance;
				_poltergeistPointsX2 = _poltergeistPointsX + _poltergeistsHalfDistance;
				
				DefinePoltergeistPoints(_realLevel);
			}
			
			// Progress grows linearly with home visits after the first and is capped at 1.
			// Example: begin 1, end 3, count 4 and 3 visits give (3 - 1) / 4 = 0.5 and a speed of
			// 1 + 2 * 0.5 = 2; from 5 visits on, the speed stays at 3.
			float progress = Math.Min((float) (House._visitHomeCount - 1) / _sanityDamageSpeedCount, 1f);
			_sanityDamageSpeed = _sanityDamageSpeedBegin + ((_sanityDamageSpeedEnd - _sanityDamageSpeedBegin) * progress);
		}
		
		World.CreateMobileControlType();
	}
	
	/// <summary>
	/// Runs each frame in the corridor. It advances timers, may trigger the one-off blind effect,
	/// leapfrogs the segments and keeps door and poltergeist objects in step with the camera. It
	/// then finds the door under the hero and, in evil corridors, drains sanity.
	/// </summary>
	public static void Update()
    {
		_corridorTime += Time.deltaTime;
		_sameCorridorTime += Time.deltaTime;

        Buka.UpdateMovementRate(Buka._bukaMovementCorridorTime);
		TimeEvent.Update(_corridorTime);

        // Runs once per corridor. When the timer passes, a 30% roll shifts the hero's second
        // material texture and may start the poem if it hasn't played and no one-shot background
        // sound is set. The check then stays off until ChangeCorridor.
        if (_checkBlindTime
			&& _sameCorridorTime >= _blindTime)
		{
            if (UnityEngine.Random.value <= 0.3f)
            {
				World._hero._renderer.materials[1].mainTextureOffset = new Vector2(0.875f, 0);
				
				if (!TimeEvent._winterPoemPlayed
					&& Sounds._onceBgSource == null)
                {
	                SoundPlayDestroy sound = World._gameCamera.gameObject.AddComponent<SoundPlayDestroy>();
	                sound._audio = Sounds.GetRandomAudio("winter_poem_" + World._resourcesLanguage);
	                Sounds._onceBgSource = sound._audioSource;
	                Sounds._soundPlayDestroyHandlers.Add(sound);
		            TimeEvent._winterPoemPlayed = true;
	            }
			}
			
			_checkBlindTime = false;
		}
		
		Vector3 vec1 = new Vector3(_levelX1, 0, _distFromCamera);
		Vector3 pos1 = World._gameCamera._camera.WorldToScreenPoint(vec1);
		Vector3 vec2 = new Vector3(_levelX2, 0, _distFromCamera);
		Vector3 pos2 = World._gameCamera._camera.WorldToScreenPoint(vec2);
		
		// pos1X is the distance between the covered area's left edge and the left screen border,
		// and pos2X the same for the right edge and border; Abs makes either side of a border
		// count.
		float pos1X = Mathf.Abs(pos1.x);
		float pos2X = Mathf.Abs(Screen.width - pos2.x);
		
		//Testing move
		if (!_objectMoved)
        {
			if ((World._hero._horDir == -1 && pos1X < _levelPixelsThreshold)
				|| (World._hero._horDir == 1 && pos2X < _levelPixelsThreshold))
            {
				// When the direction repeats, the other segment is now the far one, so the target
				// toggles; after a reversal, the segment just moved is the far one and is reused.
				// Example: after a right move transform1 sits at 24 with bounds 12..36; turning
				// left moves transform1 back to 0 and bounds become 0..24.
				if (World._hero._horDir == _prevHeroDirOnMove)
                {
					if (_transformToMove == _corridorLevels[_heroLevel].transform1)
                    {
						_transformToMove = _corridorLevels[_heroLevel].transform2;
					}
					else
                    {
						_transformToMove = _corridorLevels[_heroLevel].transform1;
					}
				}
				
				if (World._hero._horDir == -1)
                {
					_transformToMove.position = new Vector3(_levelX1 - _corridorWidth, 0, 0);
					
					_levelX1 -= _corridorWidth;
					_levelX2 -= _corridorWidth;
				}
				else if (World._hero._horDir == 1)
                {
					_transformToMove.position = new Vector3(_levelX2, 0, 0);

					_levelX1 += _corridorWidth;
					_levelX2 += _corridorWidth;
				}
				
				_prevHeroDirOnMove = World._hero._horDir;
				
				_objectMoved = true;
			}
		}
		else
        {
			// Re-arms moving once the edge in the walking direction is past the threshold again.
			if ((World._hero._horDir == -1 && pos1X > _levelPixelsThreshold)
				|| (World._hero._horDir == 1 && pos2X > _levelPixelsThreshold))
            {
				_objectMoved = false;
			}
		}

		// Spawns or removes door objects by screen distance before the window check, which may
		// replace the whole door list.
		PlaceDoorsOnLevel();
		
		// Leaving the window shifts its centre by a whole window. With a distance of 100 and
		// centre 0, the edges are -50 and 50; a hero at -51 gets centre -100, edges -150 and -50,
		// and fresh doors.
		if (World._hero._posX < _doorPointsX1)
        {
			_doorPointsX = _doorPointsX1 - _doorsHalfDistance;
			RefreshDoorsDistance();
		}
		else if (World._hero._posX > _doorPointsX2)
        {
			_doorPointsX = _doorPointsX2 + _doorsHalfDistance;
			RefreshDoorsDistance();
		}

		_nearDoorPath = FindNearDoorPath();

		if (_evil)
        {
			// Scaled by frame time so the drain is per second: speed 2 at 0.02 s per frame takes
			// 0.04.
			World._hero.GoInsane(_sanityDamageSpeed * Time.deltaTime, _hud, false);

			if (_poltergeistObjects.Count > 0)
            {
				PlacePoltergeistsOnLevel();
				
				if (World._hero._posX < _poltergeistPointsX1)
	            {
					_poltergeistPointsX = _poltergeistPointsX1 - _poltergeistsHalfDistance;
					RefreshPoltergeistsDistance();
				}
				else if (World._hero._posX > _poltergeistPointsX2)
	            {
					_poltergeistPointsX = _poltergeistPointsX2 + _poltergeistsHalfDistance;
					RefreshPoltergeistsDistance();
				}
			}
		}

        Sounds.UpdateCorridorRandomSound("scary_corridor");
        Sounds.UpdateLongRandomSound("corridor_solo");
    }
	
	/// <summary>
	/// Starts the transition for the door found by the last Update, and does nothing for NONE. A
	/// dream door clears _dreamEnabled so doors generated afterwards can't lead there; a house door
	/// picks House._nextLevel before the darkening runs.
	/// </summary>
	public static void ChangeLevel()
    {
		if (_nearDoorPath == DoorPaths.CORRIDOR)
        {
			ScreenDarken.Run(ScreenDarken.Actions.CHANGE_CORRIDOR);
			Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["door_open_close"], -1f, true);
		}
		else if (_nearDoorPath == DoorPaths.DREAM)
        {
			ScreenDarken.Run(ScreenDarken.Actions.BEGIN_DREAM);
			_dreamEnabled = false;
		}
		else if (_nearDoorPath == DoorPaths.HOUSE)
        {
			House._nextLevel = House.GetRandomLevel(0);
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_HOUSE_TIMELINE);
			Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["door_open_close"], -1f, true);
		}
	}
	
	/// <summary>
	/// Moves the hero to a different level with fresh doors and poltergeists while keeping the
	/// background continuous.
	/// </summary>
	public static void ChangeCorridor()
    {
		int prevHeroLevel = _heroLevel;
		_corridorLevels[_heroLevel].Hide();

		int newHeroLevel = _heroLevel;
		// Redraws until one of the other two levels comes up.
		while (newHeroLevel == _heroLevel)
        {
			newHeroLevel = UnityEngine.Random.Range(1, _levelsCount + 1);
		}

		_heroLevel = newHeroLevel;
		// The new level takes over both segment positions and the matching move target, so the
		// leapfrog state in Update stays valid.
		_corridorLevels[_heroLevel].transform1.position = _corridorLevels[prevHeroLevel].transform1.position;
		_corridorLevels[_heroLevel].transform2.position = _corridorLevels[prevHeroLevel].transform2.position;

		if (_transformToMove == _corridorLevels[prevHeroLevel].transform1)
        {
			_transformToMove = _corridorLevels[_heroLevel].transform1;
		}
		else
        {
			_transformToMove = _corridorLevels[_heroLevel].transform2;
		}

		// Only the spawned objects are destroyed; the point lists are replaced below. In good
		// corridors _poltergeists is the empty list from SwitchOnCorridor, so that loop does
		// nothing.
		foreach (CorridorPoint point in _doors)
        {
			UnityEngine.Object.Destroy(point.cObject.obj);
		}
		
		foreach (CorridorPoint point in _poltergeists)
        {
			UnityEngine.Object.Destroy(point.cObject.obj);
		}

		// Restarts the same-corridor timer, draws a new blind time and re-arms its check, and
		// undoes the texture shift the blind effect may have applied.
		++_realLevel;
		_sameCorridorTime = 0;
		_blindTime = UnityEngine.Random.Range(_minBlindTime, _maxBlindTime);
		_checkBlindTime = true;
        if (World._hero._renderer.materials[1].mainTextureOffset.x != 0)
        {
            World._hero._renderer.materials[1].mainTextureOffset = new Vector2(0, 0);
        }

        World._hero._waitForButtonUp = false;
		
		// Doors are regenerated in the unchanged window around the hero. _evil is tested first
		// because _poltergeistObjects is only filled in evil corridors.
		DefineDoorPoints(_realLevel);
		if (_evil && _poltergeistObjects.Count > 0)
        {
			DefinePoltergeistPoints(_realLevel);
		}
		_corridorLevels[_heroLevel].Show();
		
		World._gameCamera._cameraPaused = false;
		World._state = World.States.CORRIDOR;
	}
	
	/// <summary>
	/// Replaces _doors with _doorsFrequency points drawn uniformly in the window, shrunk by
	/// _emptyDistOnEdge on each side. A point is redrawn while it is closer than _doorsInterval to
	/// an earlier door or closer than _doorHeroInterval to the hero; the doors near the screen are
	/// then spawned. Example: window -50..50 gives draws in -30..30.
	/// </summary>
	private static void DefineDoorPoints(int conventionalLevel)
    {
		_doors = new List<CorridorPoint>();
		List<CorridorPoint> heroPoints = new List<CorridorPoint>();
		
		heroPoints.Add(new CorridorPoint(World._hero._posX, 0.65f));
		
		for (int i = 0; i < _doorsFrequency; ++i)
        {
			float lowX = _doorPointsX1 + _emptyDistOnEdge;
			float highX = _doorPointsX2 - _emptyDistOnEdge;
			
			float doorPointX = UnityEngine.Random.Range(lowX, highX);
			while (!CheckCorridorInterval(_doors, doorPointX, _doorsInterval) || !CheckCorridorInterval(heroPoints, doorPointX, _doorHeroInterval))
            {
				doorPointX = UnityEngine.Random.Range(lowX, highX);
			}
			
			_doors.Add(new CorridorPoint(ObjectTypes.DOOR, doorPointX));
		}
		
		PlaceDoorsOnLevel();
	}	
	
	/// <summary>
	/// Same scheme as DefineDoorPoints, with a margin of half the poltergeist interval inside each
	/// window edge and _personagesInterval as the gap to the hero. The CorridorPoint constructor
	/// picks each point's kind at random.
	/// </summary>
	private static void DefinePoltergeistPoints(int conventionalLevel)
    {
		_poltergeists = new List<CorridorPoint>();
		List<CorridorPoint> heroPoints = new List<CorridorPoint>();
		
		heroPoints.Add(new CorridorPoint(World._hero._posX, 0.65f));
		
		for (int i = 0; i < _poltergeistsFrequency; ++i)
        {
			float lowX = _poltergeistPointsX1 + _poltergeistsHalfInterval;
			float highX = _poltergeistPointsX2 - _poltergeistsHalfInterval;
			
			float poltergeistPointX = UnityEngine.Random.Range(lowX, highX);
			while (!CheckCorridorInterval(_poltergeists, poltergeistPointX, _poltergeistsInterval)
				   || !CheckCorridorInterval(heroPoints, poltergeistPointX, _personagesInterval))
            {
				poltergeistPointX = UnityEngine.Random.Range(lowX, highX);
			}
			
			_poltergeists.Add(new CorridorPoint(ObjectTypes.POLTERGEIST, poltergeistPointX));
		}
		
		PlacePoltergeistsOnLevel();
	}
	
	/// <summary>
	/// True when pointX is at least interval away from every point's posX, and always true for an
	/// empty list. Example: with points at 5 and 20 and interval 3, x 7 fails (2 &lt; 3) and x 10
	/// passes.
	/// </summary>
	private static bool CheckCorridorInterval(List<CorridorPoint> points, float pointX, float interval)
    {
		for (int i = 0; i < points.Count; ++i)
        {
			if (Mathf.Abs(pointX - points[i].posX) < interval)
            {
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Recomputes the window edges around the moved centre and regenerates the doors there.
	/// </summary>
	private static void RefreshDoorsDistance()
    {
		_doorPointsX1 = _doorPointsX - _doorsHalfDistance;
		_doorPointsX2 = _doorPointsX + _doorsHalfDistance;
	
		DefineDoorPoints(_realLevel);
	}
	
	private static void RefreshPoltergeistsDistance()
    {
		_poltergeistPointsX1 = _poltergeistPointsX - _poltergeistsHalfDistance;
		_poltergeistPointsX2 = _poltergeistPointsX + _poltergeistsHalfDistance;
		
		DefinePoltergeistPoints(_realLevel);
	}

	/// <summary>
	/// A door left of the hero keeps its object while its screen x is above -100, one to the right
	/// while it is below Screen.width + 100; any other door has its object destroyed.
	/// </summary>
	private static void PlaceDoorsOnLevel()
    {
		for (int i = 0; i < _doors.Count; ++i)
        {
			Vector3 vec = new Vector3(_doors[i].posX, 0, _distFromCamera);
			Vector3 pos = World._gameCamera._camera.WorldToScreenPoint(vec);
			float posX1 = pos.x;
			float posX2 = Screen.width - pos.x;
			
			if ((World._hero._posX > _doors[i].posX && posX1 > -_levelPixelsThreshold)
				|| (World._hero._posX < _doors[i].posX && posX2 > -_levelPixelsThreshold))
            {
				if (_doors[i].cObject.obj == null)
                {
					// The list indexer returns a copy of the struct, so it is written back;
					// otherwise the new object reference would be lost.
					CorridorPoint door = _doors[i];
					door.CreateDoorObject(_heroLevel);
					_doors[i] = door;
				}
			}
			else
            {
				CorridorPoint door = _doors[i];
				// The reference stays in the list, but Unity makes a destroyed object compare
				// equal to null, so the door is rebuilt when it comes back into range.
				UnityEngine.Object.Destroy(door.cObject.obj);
			}
		}
	}
	
	private static void PlacePoltergeistsOnLevel()
    {
		for (int i = 0; i < _poltergeists.Count; ++i)
        {
			Vector3 vec = new Vector3(_poltergeists[i].posX, 0, _distFromCamera);
			Vector3 pos = World._gameCamera._camera.WorldToScreenPoint(vec);
			float posX1 = pos.x;
			float posX2 = Screen.width - pos.x;
			
			if ((World._hero._posX > _poltergeists[i].posX && posX1 > -_levelPixelsThreshold)
				|| (World._hero._posX < _poltergeists[i].posX && posX2 > -_levelPixelsThreshold))
            {
				if (_poltergeists[i].cObject.obj == null)
                {
					CorridorPoint poltergeist = _poltergeists[i];
					poltergeist.CreatePoltergeistObject(_heroLevel);
					_poltergeists[i] = poltergeist;
				}
			}
			else
            {
				CorridorPoint poltergeist = _poltergeists[i];
				UnityEngine.Object.Destroy(poltergeist.cObject.obj);
			}
		}
	}

	/// <summary>
	/// Returns the path of the door whose segment contains the hero's x, or NONE. The door under
	/// the hero has its highlight activated and asked for world alpha 1 via SetAlphaDelayed with
	/// 0.5; any other highlight with non-zero world alpha is asked for 0. The highlights are shared
	/// object references, so the changes made through the loop's struct copies take effect.
	/// </summary>
	private static DoorPaths FindNearDoorPath()
    {
		DoorPaths path = DoorPaths.NONE;
		
		foreach (CorridorPoint obj in _doors)
        {
			if (obj.segment.x <= World._hero._posX
			    && World._hero._posX <= obj.segment.y)
            {
				// selection is null until the door object exists, and a destroyed door's highlight
				// also compares equal to null.
				if (obj.cObject.selection != null
					&& !obj.cObject.selection.activeSelf)
                {
					obj.cObject.selection.SetActive(true);
					obj.cObject.selectionVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 0.5f);
				}
				
				path = obj.path;
			}
			else if (obj.cObject.selection != null
					 && obj.cObject.selectionVisibility._alphaWorld != 0)
            {
				obj.cObject.selectionVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0, 0.5f);
			}
		}
		
		return path;
	}
}
