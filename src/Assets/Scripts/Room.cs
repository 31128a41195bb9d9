/*
 * Models one room of a generated house: its position, size class, neighbour indices, interior sign
 * and detail stage, plus its light, door, clock and poltergeist state. Both constructors choose an
 * interior sign, set the stage from House._level and finish with SetRoomProperties, which fills
 * the hide-place entries, sounds, light and door health and clock time. The string helpers turn
 * this state into resource and texture names. CreateInteriorObjects, ChangeStage, the poltergeist
 * methods and SetUpClock then build and update scene objects through Visibility components.
 * Statics on House, RoomCommon, HouseBuilder, World and Sounds supply the shared settings and
 * tables.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Neighbour fields hold room indices, with -1 meaning no room. The top and bottom arrays have two
/// slots for a small room and three for a big one.
/// </summary>
public class Room
{
	//for saves (could be temporal array)
    public struct ActiveInteriorObject
    {
        //ActivatedInteriorObjects
        public GameObject selection;
        /// <summary>
        /// Fades the selection object; ChangeInteriorObjectSelection and AddClockInteriorObject
        /// drive its world alpha.
        /// </summary>
        public Visibility selectionVisibility;
        public string itemName;
        public float itemCount;
    }
    /// <summary>
    /// Scene objects and Visibility components for the wall clock, all filled in by SetUpClock.
    /// </summary>
    public struct Clock
    {
        public GameObject clockObject;
        public GameObject selectionObject;
        public GameObject hourHandObject;
        public GameObject minuteHandObject;
        public Visibility clockVisibility;
        public Visibility hourHandVisibility;
        public Visibility minuteHandVisibility;
        /// <summary>
        /// Random value between House._clockTimeBonusMin and House._clockTimeBonusMax, drawn in
        /// SetUpClock.
        /// </summary>
        public float timeBonus;
    }
    /// <summary>
    /// CreateInteriorObjects fills objects for the MEDIUM, HIGH and FULL keys only, and
    /// objectsVisibility for MEDIUM and HIGH only. The FULL entry is built from the stage-less
    /// furniture name.
    /// </summary>
    public struct InteriorStageObjects
    {
        public Dictionary<RoomCommon.Stages, GameObject> objects;
        public Dictionary<RoomCommon.Stages, Visibility> objectsVisibility;
        /// <summary>
        /// Extra piece created only for interiors b1, s3 and us2; it stays null for every other
        /// sign.
        /// </summary>
        public GameObject specialObject;
        public Visibility specialObjectVisibility;
    }
    /// <summary>
    /// SetRoomProperties creates this with all fields at their defaults; the object references must
    /// be assigned before ChangePoltergeistState or CreateInteriorObjects use them.
    /// </summary>
    public struct PoltergeistObjects
    {
        public GameObject activeObject;
        public GameObject inactiveObject;
        public Visibility activeVisibility;
        public Visibility inactiveVisibility;
        /// <summary>
        /// ChangePoltergeistState acts only when this equals its includeAnimated argument, which
        /// keeps animated and plain poltergeists apart.
        /// </summary>
        public bool animated;
    }

	/// <summary>
	/// Left edge of the room on the x axis; Middle and GetLightX add part of Width to it.
	/// </summary>
	public float _x;
	/// <summary>
	/// Negative values are underground floors, which get the "u" prefix in signs and texture names.
	/// </summary>
	public int _floor;
	public int _type;
	// _type: 0 - small, 1 - big

	public RoomCommon.Stages _stage = RoomCommon.Stages.LOW; // for save
	public enum LightStates {UNDEFINED, ON, OFF, BROKEN};
	/// <summary>
	/// Digit at the end of the interior sign; -1 means no interior has been chosen yet.
	/// </summary>
	public int _interiorType = -1;

	//neighbours
	public int _leftNeighbour;
	public int _rightNeighbour;
	/// <summary>
	/// Same length as _bottomNeighbours; EnumerateNeighbours walks both arrays with this one's
	/// length.
	/// </summary>
	public int[] _topNeighbours;
	public int[] _bottomNeighbours;
	
	public bool _attic; // is room attic
    /// <summary>
    /// Written by the string constructor from field 4.
    /// </summary>
    public int _armour;  // armour level for house block

	public int _layer; // for saves

    #region Interior Objects
    //from editor
	public Transform _interiorTransform;
    /// <summary>
    /// Valid only after CreateInteriorObjects; ChangeStage and ChangeInteriorObjectSelection rely
    /// on its dictionaries.
    /// </summary>
    public InteriorStageObjects _interiorStageObjects;

	/// <summary>
	/// Key into RoomCommon._roomSignProperties, made of an optional "a" or "u", then "s" or "b",
	/// then the interior digit, for example "ub2".
	/// </summary>
	public string _interiorSign;

    // for save
    public Dictionary<string, ActiveInteriorObject> _interiorObjectsProperties; 

	/// <summary>
	/// Light and spark fields are not set anywhere in this class.
	/// </summary>
	public Light[] _lights;
	public Transform[] _sparksTransform;
	
	public GameObject _lightOffObject;
	public GameObject _lightOnObject;
	public GameObject _sparksPlane;

	/// <summary>
	/// Both constructors leave this at BROKEN when SetRoomProperties runs, so every new room starts
	/// with _lightHealth 0.
	/// </summary>
	public LightStates _lightState = LightStates.BROKEN;
	public float _lightHealth;
    /// <summary>
    /// Set from the "light_probability" save entry as a percentage; 40 becomes 0.4.
    /// </summary>
    public float _lightProbability;

    // KNOCKS
	public float _doorHealth;
	/// <summary>
	/// Not set anywhere in this class.
	/// </summary>
	public float _doorTransferTime;

    /// <summary>
    /// Stays true in both constructors, so SetRoomProperties always sets _doorHealth to 100.
    /// </summary>
    public bool _doorOpened = true;
    public int _portalIndex = -1;
    /// <summary>
    /// -1 lies outside both EntranceDoorStates values.
    /// </summary>
    public int _entranceDoorState = -1;
    public static class EntranceDoorStates { public const int CLOSED = 0, OPENED = 1; }
    
	public List<string> _sounds;
    /// <summary>
    /// Set to 0.1 on floors 0 and above and to 0 underground.
    /// </summary>
    public float _soundProbability;
        

	// HidePlace
	public bool _hasHidePlace;

    // Clock
    public float _clockTime;
    public Clock _clock;
    #endregion Interior Objects

    #region Poltergeist
    // Poltergeist
    public bool _hasPoltergeist;
    // SAVE ++ анимированный полтергейст уже включен
    public bool _animatedPoltergeistPlayed;
    /// <summary>
    /// A fresh default struct from SetRoomProperties; its object references are null until
    /// assigned.
    /// </summary>
    public PoltergeistObjects _poltergeistObjects;
    public bool _newPoltergeistToHero = true;
    #endregion Poltergeist

	/// <summary>
	/// The string constructor stores every key/value pair of the saved objects part here; a later
	/// duplicate key overwrites an earlier one.
	/// </summary>
	public Dictionary<string, string> _properties; // for saves
    public bool _isolated = true;
    public int _checkedOnParent = -1;
    public bool _isolationMarked;
    
	/// <summary>
	/// interior must end in a digit when given: "b4" yields _interiorType 4 from its last character
	/// only, so "b12" yields 2. An empty interior makes DefineRandomInterior pick one. The
	/// resulting sign must be a key of RoomCommon._roomSignProperties, because SetRoomProperties
	/// indexes that table with it.
	/// </summary>
	public Room(int type, float x = 0, int floor = 0, string interior = "")
	{
		_type = type;
		_x = x;
		_floor = floor;

		_leftNeighbour = -1;
		_rightNeighbour = -1;

		// Any _type other than 0 counts as big and gets three top and bottom slots.
		if(_type == 0)
		{
			_topNeighbours = new int[2] { -1, -1 };
			_bottomNeighbours = new int[2] { -1, -1 };
		}
		else
		{
			_topNeighbours = new int[3] { -1, -1, -1 };
			_bottomNeighbours = new int[3] { -1, -1, -1 };
		}

		if(_floor >= 0 ) _soundProbability = 0.1f; else _soundProbability = 0; // only on 1..n floors


		// Compares to string.Empty, so a null interior goes to the else branch.
		if(interior == string.Empty)
		{
			DefineRandomInterior();
		}
		else
		{
			_interiorSign = interior;
			_interiorType = (int)Char.GetNumericValue( _interiorSign[_interiorSign.Length - 1]);
		}

        // Level 1 shows the full interior at once; every other level starts at LOW and advances
        // through ChangeStage.
        if (House._level == 1) _stage = RoomCommon.Stages.FULL;
        else _stage = RoomCommon.Stages.LOW;

		// These dictionaries must exist before SetRoomProperties, which fills
		// _interiorObjectsProperties.
		_properties = new Dictionary<string, string>();
		_interiorObjectsProperties = new Dictionary<string, ActiveInteriorObject>();

		SetRoomProperties();
	}

	/// <summary>
	/// Parses a saved room: comma-separated fields, then '#', then semicolon-separated key;value
	/// pairs. Numbers use World._culture. A string without '#' makes strParts[1] throw
	/// IndexOutOfRangeException.
	/// </summary>
	public Room(string roomStr)
	{
        string[] strParts = roomStr.Split('#');
        string propertyStr = strParts[0];
        string objectsStr = strParts[1];

        string[] propertiesStr = propertyStr.Split(',');

        // Field order: 0 x, 1 floor, 2 type, 3 attic, 4 armour, 5 left, 6 right, then top and
        // bottom neighbours alternating from 7.
        _x = System.Convert.ToSingle(propertiesStr[0], World._culture);
		_floor = System.Convert.ToInt32(propertiesStr[1], World._culture);
		_type = System.Convert.ToInt32(propertiesStr[2], World._culture);
		_attic = System.Convert.ToBoolean(propertiesStr[3], World._culture);
		_armour = System.Convert.ToInt32(propertiesStr[4], World._culture);

		_leftNeighbour = System.Convert.ToInt32(propertiesStr[5], World._culture);
		_rightNeighbour = System.Convert.ToInt32(propertiesStr[6], World._culture);
		if(_type == 0)
		{
			// Top slots come from the odd fields 7 and 9 and bottom slots from the even fields 8
			// and 10. With fields 7..10 as "5,-1,6,-1", top becomes [5,6] and bottom [-1,-1].
			_topNeighbours = new int[2] { System.Convert.ToInt32(propertiesStr[7], World._culture), System.Convert.ToInt32(propertiesStr[9], World._culture) };
			_bottomNeighbours = new int[2] { System.Convert.ToInt32(propertiesStr[8], World._culture), System.Convert.ToInt32(propertiesStr[10], World._culture) };
		}
		else
		{
			// Big rooms read one more pair, fields 11 and 12, for the third slot.
			_topNeighbours = new int[3] { System.Convert.ToInt32(propertiesStr[7], World._culture), System.Convert.ToInt32(propertiesStr[9], World._culture), System.Convert.ToInt32(propertiesStr[11], World._culture) };
			_bottomNeighbours = new int[3] { System.Convert.ToInt32(propertiesStr[8], World._culture), System.Convert.ToInt32(propertiesStr[10], World._culture), System.Convert.ToInt32(propertiesStr[12], World._culture) };
		}

		if(_floor >= 0 ) _soundProbability = 0.1f; else _soundProbability = 0; // only on 1..n floors
		
		// ROOM PROPERTIES
        string[] objProperties = objectsStr.Split(';');

        _properties = new Dictionary<string, string>();
		_interiorObjectsProperties = new Dictionary<string, ActiveInteriorObject>();
		
		// Reads pairs and stops before the empty element left by the trailing ';'.
		// "interior_type;2;light_probability;40;" splits into five parts, so i runs 0 and 2 and
		// the last, empty part is never read as a key.
		for(int i = 0; i < objProperties.Length - 1; i+=2) // последний элемент всегда пустой
		{	
			_properties[objProperties[i]] = objProperties[i+1];

			if(objProperties[i] == "interior_type")
            {
                // The save stores the interior type one lower than the sign digit, so a stored 2
                // becomes _interiorType 3.
                _interiorType = System.Convert.ToInt32(objProperties[i + 1], World._culture) + 1;
            }

            if (objProperties[i] == "light_probability")
            {
                _lightProbability = (System.Convert.ToInt32(objProperties[i + 1], World._culture) * 0.01f);
            }
		}
	
		// INTERIOR
		if(_interiorType == -1) DefineRandomInterior();
		else
		{
			// Rebuilds the sign from attic, floor, size and the loaded digit, for example "s3".
			_interiorSign = InteriorSign(true);
		}

        if(House._level == 1)
        {
            _stage = RoomCommon.Stages.FULL;
        }
        else
        {
            _stage = RoomCommon.Stages.LOW;
        }
		
		// Replaces the dictionary created above with a new empty one before SetRoomProperties
		// fills it.
		_interiorObjectsProperties = new Dictionary<string, ActiveInteriorObject> ();

		SetRoomProperties();
	}

    #region PreStart
    /// <summary>
    /// Needs _interiorSign set, because every lookup in RoomCommon._roomSignProperties uses it. It
    /// must run after _interiorObjectsProperties exists and after _lightState and _doorOpened hold
    /// their starting values.
    /// </summary>
    private void SetRoomProperties()
    {
        if (RoomCommon._roomSignProperties[_interiorSign].hidePlaces.Count != 0) _hasHidePlace = true;   // SAVE

        // Poltergeists are marked only when House._poltergeistsEnabled is set and the sign's
        // poltergeist has a non-empty name.
        if (House._poltergeistsEnabled)
        {
            RoomCommon.Properties roomProperties = RoomCommon._roomSignProperties[_interiorSign];
            if (roomProperties.poltergeist.name != string.Empty) _hasPoltergeist = true;   // SAVE
        }

        _poltergeistObjects = new PoltergeistObjects();

        FillInteriorObjectsDictionary(_interiorObjectsProperties, _interiorSign);
		GetSounds();

		if(_lightState == LightStates.BROKEN) _lightHealth = 0;
		else _lightHealth = 100;  // SAVE

		if(_doorOpened) _doorHealth = 100;
		else _doorHealth = 0;

        // Random.value lies in [0,1], so a probability of 1 always passes. Random.Range with
        // floats returns a value between the two limits.
        if (UnityEngine.Random.value <= House._clockLevelBeginProbability)
        {
            _clockTime = UnityEngine.Random.Range(House._clockAppearTimeMin, House._clockAppearTimeMax);
        }
    }

	/// <summary>
	/// Adds a default entry for each hide place of the sign and keeps any entry already present, so
	/// repeated calls do not reset existing ones. Default entries have a null selection, which
	/// ChangeInteriorObjectSelection skips.
	/// </summary>
	private void FillInteriorObjectsDictionary (Dictionary<string, ActiveInteriorObject> interiorObjectsProperties, string interiorSign)
	{
        foreach (string hidePlaceName in RoomCommon._roomSignProperties[interiorSign].hidePlaces.Keys)
		{
			if(!interiorObjectsProperties.ContainsKey(hidePlaceName))
			{	
				interiorObjectsProperties[hidePlaceName] = new ActiveInteriorObject();
			}
		}
	}

    /// <summary>
    /// An attic takes the "a" prefix even on a negative floor; otherwise a negative floor gives
    /// "u". A big basement room with interior 2 gives "ub2", or "ub" with number set to false.
    /// </summary>
    public string InteriorSign(bool number = true)
    {
        string type = string.Empty;

        if(_attic) type += "a";
        else if(_floor < 0) type += "u";

        if(_type == 0) type += "s";
        else type += "b";

        if(number) type += _interiorType.ToString(World._culture);

        return type;

    }
    #endregion PreStart
	/// <summary>
	/// Passes the digit-less prefix from InteriorSign(false) to Parsing.RandomItem and then reads
	/// the digit from the chosen sign.
	/// </summary>
	public void DefineRandomInterior ()
	{
		_interiorSign = Parsing.RandomItem(House._roomTypesProbability, InteriorSign(false));
		// Removes the chosen sign from House._roomTypesProbability unless its properties mark it
		// empty, so later rooms draw from what remains.
		if(!RoomCommon._roomSignProperties[_interiorSign].empty) House._roomTypesProbability.Remove(_interiorSign);
		_interiorType = (int)Char.GetNumericValue(_interiorSign[_interiorSign.Length - 1]);
	}

	/// <summary>
	/// Fills the list with seven fixed floor-squeak names, whatever the room or floor.
	/// </summary>
	private void GetSounds()
	{
		_sounds = new List<string>();
		
		_sounds.Add("snd_floor_squeak_1");
		_sounds.Add("snd_floor_squeak_2");
		_sounds.Add("snd_floor_squeak_3");
		_sounds.Add("snd_floor_squeak_4");
		_sounds.Add("snd_floor_squeak_5");
		_sounds.Add("snd_floor_squeak_6");
		_sounds.Add("snd_floor_squeak_7");
    }

    #region Generation

    //LOW_DETAIL, MEDIUM_DETAIL, HIGH_DETAIL, FULL_DETAIL
    public Vector3 Begin()
	{
		// Bottom-left corner of the room: y is the floor times HouseBuilder._roomHeight, so floor
		// -1 gives a negative y. z is fixed at 3.
		return new Vector3(_x, _floor*HouseBuilder._roomHeight, 3);
	}

	public float Width()
	{
		if(_type == 0) return HouseBuilder._smallRoomWidth;
		else return HouseBuilder._bigRoomWidth;
	}

	/// <summary>
	/// With _x 10 and a small room width w, this gives 10 + w/2.
	/// </summary>
	public float Middle()
	{
		return _x + Width()/2;
	}

	/// <summary>
	/// Returns the same y as Begin, the base of the room, not its vertical size.
	/// </summary>
	public float Height()
	{
		return _floor * HouseBuilder._roomHeight;
	}
	
	/// <summary>
	/// num indexes the connect-point array for the room's size; the caller must keep it within that
	/// array's length.
	/// </summary>
	public float ConnectPoint(int num)
	{
		if(_type == 0) return HouseBuilder._smallRoomConnectPoints[num];
		else return HouseBuilder._bigRoomConnectPoints[num];
	}

    /// <summary>
    /// True when at least one ceiling slot holds a room index.
    /// </summary>
    public bool CheckTopNeighbours()
    {
        for (int i = 0; i < _topNeighbours.Length; i++)
        {
            if(_topNeighbours[i] != -1) return true;
        }
        return false;
    }
    #endregion Generation
    #region Neighbours

    /// <summary>
    /// Order of the result: left, right, then for each slot its top and bottom entry interleaved.
    /// Top [5,-1], bottom [-1,8] with left 2 gives [2,5,8]. A room linked through several slots
    /// appears more than once.
    /// </summary>
    public List<int> EnumerateNeighbours(bool leftRight = true, bool upDown = true) // only left/right; up/down
	{
		List<int> neighbours = new List<int>();

		if(leftRight)
		{
			if(_leftNeighbour != -1) neighbours.Add(_leftNeighbour);
			if(_rightNeighbour != -1) neighbours.Add(_rightNeighbour);
		}

		if(upDown)
		{
			for(int i = 0; i < _topNeighbours.Length; i++)
			{
				if(_topNeighbours[i] != -1) neighbours.Add(_topNeighbours[i]);
				if(_bottomNeighbours[i] != -1) neighbours.Add(_bottomNeighbours[i]);
			}
		}

		return neighbours;
	}

	/// <summary>
	/// Searches every direction, since EnumerateNeighbours is called with both flags true.
	/// </summary>
	public bool IsNeighbour (int roomToCheck)
	{
		List <int> neighbours = EnumerateNeighbours();
		for (int i = 0; i < neighbours.Count; i++)
		{
			if(neighbours[i] == roomToCheck)
			{
				return true;	
			}
		}
		return false;
	} 
    #endregion Neighbours
    #region Furniture And Selection
    /// <summary>
    /// These signs put the light at the room's left edge; all others put it at the centre.
    /// LightString switches on the same list.
    /// </summary>
    public float GetLightX()
    {
        if (_interiorSign == "s1" || _interiorSign == "s2" || _interiorSign == "s3" || _interiorSign == "b4" || _interiorSign == "s4" || _interiorSign == "ub2" || _interiorSign == "ub3") return _x;
        else return _x + Width() * 0.5f;
    }

    /// <summary>
    /// Returns true whenever the sign has reached its listed stage, even if the animated check
    /// below skips all changes. Stage comparisons rely on the declared order of RoomCommon.Stages.
    /// For example, b5 qualifies from MEDIUM, while us2 qualifies only at FULL.
    /// </summary>
    public bool ChangePoltergeistState (bool state, bool includeAnimated = false)
    {
        if (_interiorSign == "s1" && _stage >= RoomCommon.Stages.HIGH || 
            _interiorSign == "s2" && _stage >= RoomCommon.Stages.HIGH || 
            _interiorSign == "s3" && _stage >= RoomCommon.Stages.HIGH || 
            _interiorSign == "b2" && _stage >= RoomCommon.Stages.HIGH || 
            _interiorSign == "b5" && _stage >= RoomCommon.Stages.MEDIUM || 
            _interiorSign == "us1" && _stage >= RoomCommon.Stages.HIGH || 
            _interiorSign == "us2" && _stage >= RoomCommon.Stages.FULL ||
            _interiorSign == "ub1"  && _stage >= RoomCommon.Stages.HIGH ||
            _interiorSign == "ub2" && _stage >= RoomCommon.Stages.HIGH ||
            _interiorSign == "ub3"  && _stage >= RoomCommon.Stages.HIGH
        )
        {
            // PlayPoltergeistAnimation passes includeAnimated true, so only animated poltergeists
            // respond to it, and a default call affects only plain ones.
            if (_poltergeistObjects.animated == includeAnimated)
            {
                if (_poltergeistObjects.activeObject != null)
                {
                    _poltergeistObjects.activeObject.SetActive(state);
                    // s1 gets no fade; it gets the fire hum below instead.
                    if (state && _interiorSign != "s1")
                    {
                        if (_interiorSign == "b2")
                        {
                            _poltergeistObjects.activeVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 1);
                            // Adds a new VisibilityHandler on every activation with state true.
                            VisibilityHandler activeVisibilityHandler = _poltergeistObjects.activeObject.AddComponent<VisibilityHandler>();
                            activeVisibilityHandler._visibility = _poltergeistObjects.activeVisibility;
                        }
                        else if (_interiorSign == "us1" || _interiorSign == "us2" || _interiorSign == "ub2" || _interiorSign == "ub3")
                        {
                            // These basement and us1 signs fade in with the delayed alpha call
                            // instead of appearing at once.
                            _poltergeistObjects.activeVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 2);
                        }
                        else
                            _poltergeistObjects.activeVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 1);
                    }
                    // A sound plays only when the audio table has an entry named "poltergeist_"
                    // plus the sign.
                    if (state && Sounds._audio.ContainsKey("poltergeist_" + _interiorSign ))
                    {
                        Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["poltergeist_" + _interiorSign], -1, true);
                    }
					if(state && _interiorSign == "s1")
					{
						// Adds the AudioSource to the active object, so the hum plays from that
						// object.
						AudioSource fireSource = _poltergeistObjects.activeObject.AddComponent<AudioSource>();
						Sounds.PlayContinuousSound(fireSource, Sounds._audio["fire_hum"], false, true, -1, true );
					}

                }
                // The inactive object always shows the opposite of the active one.
                if (_poltergeistObjects.inactiveObject != null) _poltergeistObjects.inactiveObject.SetActive(!state);
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// On success, every entry in House._animatedPoltergeistProbability rises by the same step,
    /// then this poltergeist's entry is reset. With A 0.2, B 0.3, step 0.1 and after-play value 0,
    /// playing A leaves A 0 and B 0.4.
    /// </summary>
    public bool PlayPoltergeistAnimation ()
    {
        if (ChangePoltergeistState (true, true)) 
        {       
            for (int i = 0; i < House._animatedPoltergeistProbability.Count; i++ )
            {
                // Changes values by index through Keys.ElementAt instead of foreach over the
                // dictionary.
                House._animatedPoltergeistProbability[House._animatedPoltergeistProbability.Keys.ElementAt(i)] += House._restAnimatedPoltergeistsProbabilityChangeAfterPlay;
            }
            House._animatedPoltergeistProbability[RoomCommon._roomSignProperties[_interiorSign].poltergeist.name] = House._animatedPoltergeistProbabilityAfterPlay;
            _animatedPoltergeistPlayed = true;
            World._console.AddLog("Animated poltergeist " + RoomCommon._roomSignProperties[_interiorSign].poltergeist.name.ToUpper() + " was activated.", false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// ActiveInteriorObject is a struct, so each lookup returns a copy. The calls still take effect
    /// because selection and selectionVisibility are references. With leaveCurrentState, active
    /// takes the selection's current state, so only the lightness refresh below can happen.
    /// </summary>
    public void ChangeInteriorObjectSelection(string interiorObjectKey, bool active = false, bool leaveCurrentState = false)
    {
        if (_interiorObjectsProperties.ContainsKey(interiorObjectKey))
        {
            if (leaveCurrentState && _interiorObjectsProperties[interiorObjectKey].selection != null)
                active = _interiorObjectsProperties[interiorObjectKey].selection.activeSelf;
            if (_interiorObjectsProperties[interiorObjectKey].selection != null)
            {
                if (_interiorObjectsProperties[interiorObjectKey].selection.activeSelf == true && active == false)
                {
                    ActiveInteriorObject interiorObject = _interiorObjectsProperties[interiorObjectKey];
                    // Starts the fade-out unless the visibility is already in its CHANGE state
                    // with _alphaWorld at 0.
                    if (interiorObject.selectionVisibility._visState != Visibility.VisibilityStates.CHANGE || interiorObject.selectionVisibility._alphaWorld != 0)
                        interiorObject.selectionVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0, 1);
                }
                if (_interiorObjectsProperties[interiorObjectKey].selection.activeSelf == false && active == true)
                {
                    ActiveInteriorObject interiorObject = _interiorObjectsProperties[interiorObjectKey];
                    // The object is activated before the fade-in starts, so the fade is visible.
                    interiorObject.selection.SetActive(true);
                    if (interiorObject.selectionVisibility._visState != Visibility.VisibilityStates.CHANGE || interiorObject.selectionVisibility._alphaWorld != 1)
                        interiorObject.selectionVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
                }
                // The selection is lighter with the room light ON (0.5) than in any other light
                // state (0.15).
                if (active)
                {
                    if(_lightState == LightStates.ON)
                        _interiorObjectsProperties[interiorObjectKey].selection.renderer.material.SetFloat("_Lightness", 0.5f);
                    else
                        _interiorObjectsProperties[interiorObjectKey].selection.renderer.material.SetFloat("_Lightness", 0.15f);
                }
            }
        }
    }
    #endregion Furniture And Selection
    #region Textures
	
	/// <summary>
	/// Builds names such as "swall_10_3": the digits mark left and right neighbours, then the
	/// interior type. A destroyed room always ends in "_1". Attics are not marked.
	/// </summary>
	public string WallsString(bool destroyed = false)
	{
		string textureString = string.Empty;
		if(_floor < 0) textureString += "u";

		if(_type == 0) textureString += "swall";
		else textureString += "bwall";


		textureString += "_";
			if(_leftNeighbour != -1) textureString += "1";
			else textureString += "0";
			if(_rightNeighbour != -1) textureString += "1";
			else textureString += "0";

		if(!destroyed) textureString += "_" + _interiorType.ToString(World._culture);
        else textureString += "_1";

		return textureString;
	}

	/// <summary>
	/// One digit per bottom slot. A big room with bottom [-1,4,-1] and interior 2 gives
	/// "bfloor_010_2".
	/// </summary>
	public string FloorString(bool destroyed = false)
	{
		string textureString = string.Empty;
		if(_floor < 0) textureString += "u";

		if(_type == 0) textureString += "sfloor";
		else textureString += "bfloor";


		textureString += "_";
		for(int i = 0; i < _bottomNeighbours.Length; i++)
		{
		    if(_bottomNeighbours[i] != -1) textureString += "1";
		    else textureString += "0";
		}
		if(!destroyed) textureString += "_" + _interiorType.ToString(World._culture);
		else textureString += "_1";
		return textureString;
	}

	/// <summary>
	/// One digit per top slot. A small room with top [7,-1] gives "sceling_10" plus the interior
	/// suffix.
	/// </summary>
	public string CeilingString(bool destroyed = false)
	{
		string textureString = string.Empty;
		if(_floor < 0) textureString += "u";

		if(_type == 0) textureString += "sceling";
		else textureString += "bceling";

		textureString += "_";
		for(int i = 0; i < _topNeighbours.Length; i++)
		{
		    if(_topNeighbours[i] != -1) textureString += "1";
		    else textureString += "0";
		}
        if (!destroyed) textureString += "_" + _interiorType.ToString(World._culture);
        else textureString += "_1";
        return textureString;
	}

    /// <summary>
    /// Underground rooms use the "2" variant.
    /// </summary>
    public string DoorwayString()
    {
        string textureString;
        if (_floor >= 0) textureString = "doorway";
        else textureString = "doorway2";

        return textureString;
    }

    /// <summary>
    /// Same floor rule as DoorwayString.
    /// </summary>
    public string DoorString()
    {
        string textureString;
        if (_floor >= 0) textureString = "door";
        else textureString = "door2";

        return textureString;
    }
    #endregion Textures

    #region Interior Objects

    /// <summary>
    /// Underground small interior 2 at MEDIUM gives "usfurniture2_m". Attic names ignore the
    /// interior type. LOW adds no suffix, MEDIUM adds "_m", and FULL or higher adds "_f".
    /// </summary>
    public string FurnitureString(RoomCommon.Stages stage = RoomCommon.Stages.LOW)
    {
        string textureString = string.Empty;
        if (!_attic)
        {
            if (_floor < 0) textureString += "u";
            if (_type == 0) textureString += "sfurniture";
            else textureString += "bfurniture";

            textureString += _interiorType.ToString(World._culture);
        }
        else
        {
            if (_type == 0) textureString += "sattic_furniture1";
            else textureString += "battic_furniture";
        }

        if (stage == RoomCommon.Stages.MEDIUM) textureString += "_m";
        else if (stage >= RoomCommon.Stages.FULL) textureString += "_f";

        return textureString;
    }

	/// <summary>
	/// Signs with a built-in lamp use their LOW furniture name, so s2 with "on" gives
	/// "sfurniture2_light_on_prefab". Every other sign gives "room_light_" plus the state.
	/// </summary>
	public string LightString(string state)
	{
		string textureString = string.Empty;
	    if (_interiorSign == "s1" || _interiorSign == "s2" || _interiorSign == "s3" || _interiorSign == "b4" || _interiorSign == "s4" || _interiorSign == "ub2" || _interiorSign == "ub3")
	    {
	        textureString += FurnitureString(RoomCommon.Stages.LOW) + "_light_" + state;
	        if (state == "on")
	        {
	            textureString += "_prefab";
	        }
	    }
	    else
	    {
            textureString += "room_light_" + state;
	    }
        return textureString;
	}

    #endregion Interior Objects
    #region With Load

    /// <summary>
    /// Gives names such as "asmall_room" or "ubig_room". A _type other than 0 or 1 leaves only the
    /// prefix.
    /// </summary>
    public string XmlFileString()
	{
		string fileName = string.Empty;
		if(_attic) fileName += "a";
		else if(_floor < 0) fileName += "u";

		if(_type == 0) fileName += "small_room";
		else if(_type == 1) fileName += "big_room";

		return fileName;
	}


	#endregion With Load

	#region Save And Load

    /// <summary>
    /// Instantiates the three stage objects at the room's base with z 0, names them with index,
    /// sets their layer and parents them under parentTransform. It then adds visibility, the sign's
    /// special object, and, when house textures are off, a grey texture on every material.
    /// </summary>
    public void CreateInteriorObjects(int index, Transform parentTransform)
    {
        Texture2D transparent = null;
        if (!World._houseTexturesEnabled)
        {
            // A 2x2 texture has four pixels, matching the four colours; Apply uploads them.
            transparent = new Texture2D(2, 2);
            transparent.SetPixels(new Color[4] { Color.grey, Color.grey, Color.grey, Color.grey });
            transparent.Apply();
        }

        _interiorStageObjects = new InteriorStageObjects();
        _interiorStageObjects.objects = new Dictionary<RoomCommon.Stages, GameObject>();
        _interiorStageObjects.objects[RoomCommon.Stages.MEDIUM] = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/" + FurnitureString(RoomCommon.Stages.MEDIUM)), new Vector3(_x, _floor * HouseBuilder._roomHeight, 0), World._modelRotation) as GameObject;
        _interiorStageObjects.objects[RoomCommon.Stages.HIGH] = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/" + FurnitureString(RoomCommon.Stages.HIGH)), new Vector3(_x, _floor * HouseBuilder._roomHeight, 0), World._modelRotation) as GameObject;
        // FurnitureString(LOW) gives the stage-less furniture name.
        _interiorStageObjects.objects[RoomCommon.Stages.FULL] = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/" + FurnitureString(RoomCommon.Stages.LOW)), new Vector3(_x, _floor * HouseBuilder._roomHeight, 0), World._modelRotation) as GameObject;
        _interiorStageObjects.objects[RoomCommon.Stages.MEDIUM].layer = _interiorStageObjects.objects[RoomCommon.Stages.FULL].layer = _interiorStageObjects.objects[RoomCommon.Stages.HIGH].layer = _layer;
        _interiorStageObjects.objects[RoomCommon.Stages.MEDIUM].name = "interior_medium_" + index.ToString(World._culture);
        _interiorStageObjects.objects[RoomCommon.Stages.HIGH].name = "interior_high_" + index.ToString(World._culture);
        _interiorStageObjects.objects[RoomCommon.Stages.FULL].name = "interior_full_" + index.ToString(World._culture);
        _interiorStageObjects.objects[RoomCommon.Stages.MEDIUM].transform.parent = _interiorStageObjects.objects[RoomCommon.Stages.FULL].transform.parent = _interiorStageObjects.objects[RoomCommon.Stages.HIGH].transform.parent = parentTransform;


        // The FULL object has no Visibility, so it is simply shown or hidden by the current stage.
        if (_stage >= RoomCommon.Stages.FULL)
        {
            _interiorStageObjects.objects[RoomCommon.Stages.FULL].SetActive(true);
        }
        else
        {
            _interiorStageObjects.objects[RoomCommon.Stages.FULL].SetActive(false);
        }

        _interiorStageObjects.objectsVisibility = new Dictionary<RoomCommon.Stages, Visibility>();
        // Only the current stage's object starts opaque; the other gets alpha 0.
        AddInteriorVisibility(index, RoomCommon.Stages.MEDIUM);
        AddInteriorVisibility(index, RoomCommon.Stages.HIGH);



        if (_interiorSign == "b1")
        {
            _interiorStageObjects.specialObject = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/bfurnitures1_bird"), new Vector3(_x, _floor * HouseBuilder._roomHeight, 0), World._modelRotation) as GameObject;
            _interiorStageObjects.specialObject.name = "bird_" + index.ToString(World._culture);
        }
        else if (_interiorSign == "s3")
        {
            _interiorStageObjects.specialObject = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/sfurniture3_object"), new Vector3(_x, _floor * HouseBuilder._roomHeight, 0), World._modelRotation) as GameObject;
            _interiorStageObjects.specialObject.name = "radio_" + index.ToString(World._culture);
        }
        // only for exterior view !
        else if (_interiorSign == "us2")
        {
            // The fan is placed at the MEDIUM object's "fan" child, so objects[MEDIUM] must exist
            // first. SelfAxisRotate spins it at 120 degrees per second about the forward axis.
            _interiorStageObjects.specialObject = UnityEngine.Object.Instantiate(Resources.Load("House/Furniture/usfurniture2_fan"), new Vector3(0, 0, 0), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
            _interiorStageObjects.specialObject.transform.position = _interiorStageObjects.objects[RoomCommon.Stages.MEDIUM].transform.FindChild("fan").transform.position;
            _interiorStageObjects.specialObject.name = "ventilator_" + index.ToString(World._culture);
            SelfAxisRotate saRotate = _interiorStageObjects.specialObject.AddComponent<SelfAxisRotate>();
            saRotate._eulerAngles = Vector3.forward;
            saRotate._degreesPerSecond = 120;
        }


        if (_interiorStageObjects.specialObject != null)
        {
            _interiorStageObjects.specialObject.transform.parent = parentTransform;
            _interiorStageObjects.specialObject.layer = _layer;
            _interiorStageObjects.specialObjectVisibility = _interiorStageObjects.specialObject.AddComponent<Visibility>();
            _interiorStageObjects.specialObjectVisibility._renderer = _interiorStageObjects.specialObject.renderer;
            _interiorStageObjects.specialObjectVisibility._deactivateGameObject = true;
            // Each special object shows only from its stage: b1 at FULL, s3 and us2 from HIGH.
            if (_interiorSign == "b1" && _stage >= RoomCommon.Stages.FULL || _interiorSign == "s3" && _stage >= RoomCommon.Stages.HIGH || _interiorSign == "us2" && _stage >= RoomCommon.Stages.HIGH)
            {
                _interiorStageObjects.specialObjectVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 1);
            }
            else
            {
                _interiorStageObjects.specialObjectVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 0);
            }

            if (!World._houseTexturesEnabled)
            {
                foreach (Material material in _interiorStageObjects.specialObject.renderer.materials)
                {
                    material.mainTexture = transparent;
                }
            }
        }
        // For these signs, _poltergeistObjects.inactiveObject and inactiveVisibility must already
        // be assigned; SetRoomProperties leaves them null.
        if (_interiorSign == "s1" && _stage >= RoomCommon.Stages.HIGH || _interiorSign == "s2" && _stage >= RoomCommon.Stages.HIGH || _interiorSign == "s3" && _stage >= RoomCommon.Stages.HIGH || _interiorSign == "ub1" && _stage >= RoomCommon.Stages.HIGH)
        {
            _poltergeistObjects.inactiveObject.SetActive(true);
            _poltergeistObjects.inactiveVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 1);
        }
        // The stage objects get the same grey texture as the special object.
        if (!World._houseTexturesEnabled)
        {
            foreach (Material material in _interiorStageObjects.objects[RoomCommon.Stages.MEDIUM].renderer.materials)
            {
                material.mainTexture = transparent;
            }
            foreach (Material material in _interiorStageObjects.objects[RoomCommon.Stages.HIGH].renderer.materials)
            {
                material.mainTexture = transparent;
            }
            foreach (Material material in _interiorStageObjects.objects[RoomCommon.Stages.FULL].renderer.materials)
            {
                material.mainTexture = transparent;
            }
        }
    }

    /// <summary>
    /// Requires objects[stage]. Alpha is 1 only when stage equals the room's current _stage, and
    /// the room index is stored on the component.
    /// </summary>
    private void AddInteriorVisibility(int index, RoomCommon.Stages stage)
    {
        _interiorStageObjects.objectsVisibility[stage] = _interiorStageObjects.objects[stage].AddComponent<Visibility>();
        _interiorStageObjects.objectsVisibility[stage]._renderer = _interiorStageObjects.objects[stage].renderer;
        _interiorStageObjects.objectsVisibility[stage]._deactivateGameObject = true;
        if (_stage == stage)
            _interiorStageObjects.objectsVisibility[stage].SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 1);
        else
            _interiorStageObjects.objectsVisibility[stage].SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 0);
        _interiorStageObjects.objectsVisibility[stage]._interiorRoomIndex = index;
    }
    /// <summary>
    /// Steps one stage up and fades in that stage's object. On reaching HIGH, the stage jumps
    /// straight to FULL, so two calls take LOW to FULL. Call it only from LOW or MEDIUM; only
    /// MEDIUM and HIGH have visibility entries.
    /// </summary>
    public void ChangeStage(string audioName)
    {
        _stage = _stage + 1;
        _interiorStageObjects.objects[_stage].SetActive(true);
        _interiorStageObjects.objectsVisibility[_stage].SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
        if (_stage == RoomCommon.Stages.HIGH) _stage = RoomCommon.Stages.FULL;
        // Reveals the special object with the same stage rules as CreateInteriorObjects, now with
        // a delayed fade.
        if (_interiorSign == "b1" && _stage >= RoomCommon.Stages.FULL || _interiorSign == "s3" && _stage >= RoomCommon.Stages.HIGH || _interiorSign == "us2" && _stage >= RoomCommon.Stages.HIGH )
        {
            _interiorStageObjects.specialObject.SetActive(true);
            _interiorStageObjects.specialObjectVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
        }
        if (_interiorSign == "s1" && _stage >= RoomCommon.Stages.HIGH || _interiorSign == "s2" && _stage >= RoomCommon.Stages.HIGH || _interiorSign == "s3" && _stage >= RoomCommon.Stages.HIGH || _interiorSign == "ub1" && _stage >= RoomCommon.Stages.HIGH)
        {
            _poltergeistObjects.inactiveObject.SetActive(true);
            _poltergeistObjects.inactiveVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
        }
        // "interior_delayed_appear" plays the hero's preselected clip and then picks the next one,
        // passing the clip just played. Any other name plays a random clip of that name.
        if (audioName == "interior_delayed_appear")
        {
            Sounds.PlaySingleSound(Sounds._soundsSource, World._hero._nextInteriorAudio, -1, true);
            World._hero._nextInteriorAudio = Sounds.GetRandomAudio(audioName, World._hero._nextInteriorAudio.clip);
        }
        else
        {
            Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio(audioName), -1, true);
        }


    }

    // Clock
    public void SetUpClock(int index, float startVisibility = 0, bool playAudio = true)
    {
        // Places the clock at the sign's clockX and clockZ offsets from the room's base. Needs
        // _interiorTransform set as the parent.
        _clock = new Clock();

        Vector3 clockPosition = new Vector3(_x + RoomCommon._roomSignProperties[_interiorSign].clockX, _floor * HouseBuilder._roomHeight, RoomCommon._roomSignProperties[_interiorSign].clockZ);
        _clock.clockObject = UnityEngine.Object.Instantiate(House._originals["clock"], clockPosition, World._modelRotation) as GameObject;
        _clock.selectionObject = UnityEngine.Object.Instantiate(House._originals["clock_selection"], clockPosition, World._modelRotation) as GameObject;

        _clock.clockObject.name = "clock_" + index.ToString(World._culture);
        _clock.selectionObject.name = "clock_selection_" + index.ToString(World._culture);

        // The selection starts hidden; ChangeInteriorObjectSelection shows it once
        // AddClockInteriorObject has registered it.
        _clock.selectionObject.SetActive(false);

        Transform clockObjectTransform = _clock.clockObject.transform;
        Transform selectionObjectTransform = _clock.selectionObject.transform;

        clockObjectTransform.parent = selectionObjectTransform.parent = _interiorTransform;

        {
            Renderer selectionRenderer = _clock.selectionObject.renderer;
            selectionRenderer.castShadows = selectionRenderer.receiveShadows = false;
            selectionRenderer.material.SetFloat("_Lightness", 0.5f);
        }

        // The clock prefab must contain children named "clock2_hour_hand" and
        // "clock2_minute_hand"; Find returns null otherwise and .gameObject throws.
        _clock.hourHandObject = clockObjectTransform.Find("clock2_hour_hand").gameObject;
        _clock.minuteHandObject = clockObjectTransform.Find("clock2_minute_hand").gameObject;

        _clock.clockObject.layer = _layer;

        _clock.clockVisibility = _clock.clockObject.AddComponent<Visibility>();
        _clock.hourHandVisibility = _clock.hourHandObject.AddComponent<Visibility>();
        _clock.minuteHandVisibility = _clock.minuteHandObject.AddComponent<Visibility>();

        _clock.clockVisibility._renderer = _clock.clockObject.renderer;
        _clock.hourHandVisibility._renderer = _clock.hourHandObject.renderer;
        _clock.minuteHandVisibility._renderer = _clock.minuteHandObject.renderer;

        // Hour Minute Hands Diffuse to Supress
        _clock.minuteHandVisibility._defaultShader = _clock.hourHandVisibility._defaultShader = Shader.Find("Transparent/Diffuse");
        // All three parts start at startVisibility.
        _clock.clockVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, startVisibility);
        _clock.hourHandVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, startVisibility);
        _clock.minuteHandVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, startVisibility);

        _clock.clockVisibility._destroyGameObject = true;

        _clock.clockVisibility._clockRoomIndex = index;

        // A start of 0 fades the clock in, and a start of 1 registers its selection at once. Any
        // other value does neither.
        if (startVisibility == 0)
        {
            _clock.clockVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
            _clock.hourHandVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
            _clock.minuteHandVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1, 1);
        }
        else if (startVisibility == 1)
        {
            AddClockInteriorObject();
        }

        _clock.timeBonus = UnityEngine.Random.Range(House._clockTimeBonusMin, House._clockTimeBonusMax);

        // Play Heartbeat sound
        if (playAudio)
        {
            // Uses the same preselected-clip rotation as ChangeStage.
            Sounds.PlaySingleSound(Sounds._soundsSource, World._hero._nextInteriorAudio, -1, true);
            World._hero._nextInteriorAudio = Sounds.GetRandomAudio("interior_delayed_appear", World._hero._nextInteriorAudio.clip);
        }

    }

    /// <summary>
    /// Must follow SetUpClock, because it wraps _clock.selectionObject. The selection starts with
    /// world alpha 0 and total alpha 1 × 0 = 0. Stored under "clock", replacing any earlier entry,
    /// so ChangeInteriorObjectSelection("clock") can fade it in.
    /// </summary>
    public void AddClockInteriorObject()
    {
        ActiveInteriorObject interiorObject;
        interiorObject = new ActiveInteriorObject();

        interiorObject.selection = _clock.selectionObject;
        interiorObject.selectionVisibility = interiorObject.selection.AddComponent<Visibility>();
        interiorObject.selectionVisibility._renderer = interiorObject.selection.renderer;
        interiorObject.selectionVisibility._transparentShader = interiorObject.selectionVisibility._defaultShader = Shader.Find("Custom/Selection");
        interiorObject.selectionVisibility._visGrowTimeConst = 0.2f;
        interiorObject.selectionVisibility._deactivateGameObject = true;
        interiorObject.selectionVisibility._alphaAI = 1;
        interiorObject.selectionVisibility._alphaWorld = 0;
        interiorObject.selectionVisibility._alphaTotal = interiorObject.selectionVisibility._alphaAI * interiorObject.selectionVisibility._alphaWorld;
        _interiorObjectsProperties["clock"] = interiorObject;
    }
    #endregion Save And Load
}
