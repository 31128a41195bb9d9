/*
 * Drives one enemy in the house as a per-frame state machine. Initialize sets up the model,
 * shaders, sounds and tuning values from a settings dictionary. Update then dispatches on two
 * fields: _behaviour, which is what the enemy is doing (idle, wander, follow, stand, swap, the
 * teleport phases, death), and _state, which is the movement step in progress (along X, along Y,
 * or in depth toward or away from a ladder). Behaviour handlers pick targets by setting _endX,
 * _endY, _endRoom and a path of room points, and the movement handlers report completion by
 * returning _state to AI_FINISHED or by calling DetectHorVerDirection for the next path step.
 * Enemies that do not climb ladders walk one floor path and teleport at its ends, while climbers
 * plan routes across floors. Room changes all pass through ChangeCurrentRoom, which keeps the
 * previous room, path index, next room and the shared fear-eye state in EnemyCommon consistent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for enemies.
/// </summary>
public class EnemyBase : Personage
{
    /// <summary>
    /// Behaviours of enemies in the game.
    /// </summary>
    public enum Behaviours
    {
        /// <summary>
        /// Update runs the contact check and violin logic only for the first six values, from
        /// BH_IDLE to BH_STAND; the others run their own handlers without contact checks.
        /// </summary>
        BH_IDLE,
        BH_WANDER,
        BH_FOLLOW,
        BH_FOLLOW_WANDER,
        BH_DIRECT_FOLLOW,
        BH_STAND,
        /// <summary>
        /// Set by SwitchOnSwap; Update has no branch for this value, so while swapped this class
        /// moves nothing and only keeps updating visibility.
        /// </summary>
        BH_SWAP,
        /// <summary>
        /// The three teleport values run in order: BEGIN fades the enemy out, TELEPORT waits and
        /// picks a new room and X, END fades it in; Update runs them only for enemies that do not
        /// climb ladders.
        /// </summary>
        BH_TELEPORT_BEGIN,
        BH_TELEPORT,
        BH_TELEPORT_END,
        BH_DEATH
    }

    /// <summary>
    /// States of enemies 'animations'.
    /// </summary>
    public enum States
    {
        /// <summary>
        /// Movement steps run after the behaviour handler in each Update; AI_FINISHED means no step
        /// is in progress and the behaviour handler should choose the next target.
        /// </summary>
        AI_HOR_MOVE,
        AI_VER_MOVE,
        AI_MOVE_TO_LADDER,
        AI_MOVE_TO_DEFAULT,
        AI_FINISHED
    }

    /// <summary>
    /// Z depths used for movement: walkers stay at _defaultDepth, footprint decals sit just in
    /// front of it, and climbers step back to _ladderDepth before a climb. Code elsewhere compares
    /// _posZ with these constants for exact equality, so depth moves always end by assigning the
    /// constant itself.
    /// </summary>
    public const float _defaultDepth = 1.55f;
    public const float _footprintsDepth = 1.50f;
    public const float _ladderDepth = 0.55f;

    /// <summary>
    /// Seconds the hero must stay within contact distance of a non-evil twin in a dark room before
    /// the twin_diary phrase is queued by UpdateContactHero.
    /// </summary>
    private const float _checkHeroIsNearTimeConst = 3.0f;

    public Behaviours _behaviour;                   //! Behaviour of enemy in now.
    public States _state = States.AI_FINISHED;      //! State of enemy in now.
    public States _nextState;                       //! Next state of enemy.
    /// <summary>
    /// Stays empty for types without a walk cycle (candles, bed, footprints); SwitchOnFollow tests
    /// for the empty name before setting animation speed, and StepSound only runs while it is
    /// "walk".
    /// </summary>
    private string _animationName = string.Empty;   //! Name of enemy 'animation'.

    /// <summary>
    /// Data for 'objects-dynamics'.
    /// </summary>
    struct ObjectMaterial
    {
        /// <summary>
        /// One decal per room for footprints enemies: the instantiated object and its own material,
        /// whose _Threshold and _Opacity shader values are animated while the enemy walks,
        /// teleports and dies.
        /// </summary>
        public GameObject obj;
        public Material material;

        /// <summary>
        /// Data initialization.
        /// </summary>
        /// <param name="name"> name of object </param>
        /// <param name="room"> current room to place the object </param>
        /// <param name="depth"> depth of object </param>
        /// <param name="quaternion"> quaternion for rotation of the object </param>
        /// <param name="horDir"> object direction </param>
        public ObjectMaterial(string name, int room, float depth, Quaternion quaternion, int horDir)
        {
            // The copy is placed at the horizontal middle of the room, at the height given by
            // Height(), and at the requested depth.
            Vector3 pos = new Vector3(House._houseDesc[room].Middle(), House._houseDesc[room].Height(), depth);
            // The prefab is looked up by name in House._originals; for footprints the name comes
            // from GetFootprintsName.
            obj = Instantiate(House._originals[name], pos, quaternion) as GameObject;
            // An X scale of 1 or -1 mirrors the decal so it matches the walking direction.
            obj.transform.localScale = new Vector3(horDir, 1, 1);
            // Parenting to the shared enemies transform rather than to this enemy means the decals
            // are not destroyed with the enemy, which is why UpdateTeleport and OnDestroy destroy
            // them explicitly.
            obj.transform.parent = EnemyCommon._enemiesTransform;
            // Appending the room index makes names distinct per room, e.g.
            // footprints_floor_small_7 for room 7.
            obj.name = name + "_" + room.ToString(World._culture);
            Renderer renderer = obj.renderer;
            renderer.receiveShadows = renderer.castShadows = false;
            // Reading renderer.material gives this object its own material instance, so the shader
            // values set on it affect only this decal.
            material = renderer.material;
            // The decal starts hidden by a zero threshold and at full opacity; UpdateHorMove
            // raises _Threshold as the enemy crosses the room, and the teleport and death phases
            // lower _Opacity.
            material.SetFloat("_Threshold", 0.0f);
            material.SetFloat("_Opacity", 1.0f);
        }
    }

    /* Global */
    private bool _climbLadders;                                                 //! Pass through ladders.
    /// <summary>
    /// Chooses FindMergedFloorPath over FindFloorPath in DefinePath.
    /// </summary>
    private bool _walkThroughWalls;                                             //! Can pass through rooms without doors.
    /// <summary>
    /// Set by DetectHorVerDirection when the enemy will climb twice in a row from the same X, so it
    /// stays at ladder depth instead of stepping back to the default depth in between.
    /// </summary>
    public bool _stayByLadder;                                                  //! Wait before going to ladder while the second next room is on same floor.
    /// <summary>
    /// Added to every floor-based Y this class computes, so _posY equals floor height plus this
    /// lift whenever the enemy is on a floor.
    /// </summary>
    public float _heightOverFloor;                                              //! Height of enemy over floor.
    /// <summary>
    /// Margin kept from room edges when choosing horizontal targets and teleport positions.
    /// </summary>
    private float _halfWidth;                                                   //! Half width of enemy.
    /// <summary>
    /// Passed to PathFinding.FindPathByPoints when climbers plan a route; 0.2 for the spider, 0 for
    /// the twin, and the field default of zero for other types.
    /// </summary>
    private float _ladderOffset;
    /// <summary>
    /// Base speed for the current movement: set to _horMoveSpeed for horizontal steps and to
    /// _verMoveSpeed for climbs.
    /// </summary>
    public float _moveSpeed;
    /// <summary>
    /// Multiplies _moveSpeed in both movement handlers; it is 1 normally and _directFollowSpeedCoef
    /// during direct follow, and also sets the walk animation speed.
    /// </summary>
    public float _speedCoef;
    public float _directFollowSpeedCoef;
    public float _horMoveSpeed;                                                 //! Horizontal speed of enemy.
    public float _verMoveSpeed;                                                 //! Vertical speed of enemy.
    /// <summary>
    /// For floor walkers this is the whole floor path and _pathIndex tracks the current room within
    /// it; for climbers it is the route to _endRoom, consumed from index 0 by
    /// DetectHorVerDirection.
    /// </summary>
    private List<HouseBuilder.RoomPoint> _path;                                 //! Path that will be taken by enemy.
    public int _nextRoom;                                                       //! Next room of enemy.
    /// <summary>
    /// When true, the model's X scale is never mirrored by _horDir; it is set for candles, bed and
    /// footprints.
    /// </summary>
    private bool _ignoreHorDir;
    /// <summary>
    /// One-way walkers always teleport at a path end; two-way walkers may turn around instead, and
    /// also get the backward follow range in CheckHeroInFollowRange.
    /// </summary>
    private bool _bothHorDirections;                                            //! Enemy moves in both horizontal directions.
    /// <summary>
    /// Reset to true on each room entry; it allows one detection roll against a ghost hero per room
    /// in UpdateContactHero.
    /// </summary>
    public bool _seekHeroInRoom;                                                //! Enemy should seek hero in the room when ghost comes.
    public bool _evil;                                                          //! Enemy in evil mode.
    /// <summary>
    /// Set on each room entry and cleared when a non-evil twin reaches the room's middle, so the
    /// stand roll happens at most once per room.
    /// </summary>
    private bool _newRoom;                                                      //! Enemy entered new room.
    private bool _violinSoundPlayed;                                            //! Violin sound played.
    /// <summary>
    /// A value of -1 means no countdown is running; a positive value counts down to the diary
    /// phrase.
    /// </summary>
    private float _checkHeroIsNearTime;                                         //! Time to check is hero near with positive result.
    /// <summary>
    /// Compared with the wander and follow thresholds, which Initialize reads in percent and
    /// divides by 100.
    /// </summary>
    public float _alertLevel;                                                   //! Alert level for wander and follow.
    public float _minAlertSpeed;                                                //! Minimal rate of alert level increasing (per second).
    public float _alertWanderThreshold;                                         //! Wander alert level threshold.
    public float _alertFollowThreshold;                                         //! Follow alert level threshold.
    private float _directFollowForwardDist;
    private float _directFollowBackwardDist;
    private float _directFollowUpwardDist;
    private float _directFollowDownwardDist;
    private float _detectProbability;
    private float _breakLightDist;
    private GameObject _personageObject;
    private Animation _animation;
    public AudioSource _audioSource;
    private SoundFade _soundFade;
    private Sounds.Audio _nextStepAudio;
    private float _prevStepTime;
    private float _stepFrequency;
    private float _stepVolume;
    private string _stepSoundName;
    /// <summary>
    /// Shared by all enemies; it is incremented each time the enemy holding the fear eye leaves the
    /// hero's room.
    /// </summary>
    public static int _endHeroSearchCount = 0;

    /* Climb ladders */
    public EnemyCommon.EnemyTypes _enemyType;           //! Type of enemy.
    public float _endX;                                 //! X-coordinate of ending position.
    public float _endY;                                 //! Y-coordinate of ending position.
    public float _endZ;                                 //! Z-coordinate of ending position.
    /// <summary>
    /// UpdateVerMove compares the floor of this room with the current floor when deciding whether
    /// to break lights during a climb.
    /// </summary>
    public int _previousRoom;                           //! Previous room.
    public int _heroRoom;                               //! Room in which hero is present or should be present when enemy will arrive.
    public int _endRoom;                                //! Room of ending position.
    /// <summary>
    /// The room currently being walked or climbed into; UpdateHorMove and UpdateVerMove switch
    /// _currentRoom to it once the position enters its span.
    /// </summary>
    public int _pathNextRoom;                           //! Next room of path that will be taken by enemy.
    public int _pathIndex;                              //! Index of path that will be taken by enemy.
    /// <summary>
    /// +1 while climbing up and -1 while climbing down.
    /// </summary>
    public int _verDir;                                 //! Vertical movement direction.
    /// <summary>
    /// Start depth and elapsed time of a depth move; _moveDepthTimeConst, read from settings, is
    /// the duration of the whole move.
    /// </summary>
    private float _moveDepthStart;
    private float _moveDepthTime;
    private float _moveDepthTimeConst;
    private float _detectHeroDist;
    /// <summary>
    /// Remaining pause at a ladder end before vertical motion begins; ChangeClimbAnimation reloads
    /// it from _timeBeforeClimbConst.
    /// </summary>
    private float _timeBeforeClimb;
    private float _timeBeforeClimbConst;

    /* Floor movement */
    private float _standProbability;                                    //! Probability to stand for a time before walking.
    private float _swapProbability;                                     //! Probability to swap with hero and make him invisible.
    private float _standTimeMin;                                        //! Minimal time to stand before walking.
    private float _standTimeMax;                                        //! Maximal time to stand before walking.
    private float _standTime;                                           //! Time of stand before walking.
    public float _teleportProbability;                                  //! Probability to teleport after reaching dead end.
    /// <summary>
    /// Counts down both the fade-out of TELEPORT_BEGIN and the fade-in of TELEPORT_END, starting
    /// from _vanishTimeConst each time.
    /// </summary>
    public float _vanishTime;                                           //! Time of vanishing.
    public float _vanishTimeConst;                                      //! Constant of time of vanishing.
    public float _vanishSpeed;                                          //! Speed of vanishing.
    public float _teleportTime;                                         //! Time of teleporting.
    public float _teleportTimeConst;                                    //! Constant of time of teleporting.
    public float _teleportSpeed;                                        //! Speed of teleporting.
    /// <summary>
    /// When set, UpdateTeleport starts its room search from a random room other than the hero's.
    /// </summary>
    private bool _randomTeleportRoom;                                   //! Teleport to random room.
    private float _deathTime;                                           //! Time of death.
    private float _deathSpeed;                                          //! Death speed.
    /// <summary>
    /// Holds one footprint decal per path room, keyed by room index; only DefinePath fills it, and
    /// only for footprints enemies.
    /// </summary>
    private Dictionary<int, ObjectMaterial> _roomObjects;               //! Map with objects in the rooms.

    /// <summary>
    /// Initialize enemy params.
    /// </summary>
    void Awake()
    {
        // Marks the enemy as being in no room, so the first ChangeCurrentRoom call from Initialize
        // records -1 as the previous room. The empty list gives ChangeNextRoom and
        // DetectHorVerDirection a path to read before DefinePath replaces it.
        _interiorRoomIndex = -1;
        _clockRoomIndex = -1;
        _currentRoom = -1;
        _path = new List<HouseBuilder.RoomPoint>();
    }

    #region Initialization
    /// <summary>
    /// Enemy initialization.
    /// </summary>
    /// <param name="enemyType"> enemy type </param>
    /// <param name="startRoom"> start room </param>
    /// <param name="settings"> settings from XML </param>
    public void Initialize(EnemyCommon.EnemyTypes enemyType, int startRoom, Dictionary<string, string> settings)
    {
        // Global
        _transform = transform;
        // Resets the movement fields so the first behaviour update starts from rest with no
        // pending target, at default depth and normal speed.
        _stayByLadder = false;
        _speedCoef = 1.0f;
        _state = States.AI_FINISHED;
        _endZ = _defaultDepth;
        _animation = animation;

        _enemyType = enemyType;
    	// Every type starts evil; only the twin branch below can clear this.
    	_evil = true;

        // Each branch chooses which child object renders, the two shaders used for visibility
        // changes, the size values and the sound setup; the types differ mainly in which of these
        // they have.
        if (_enemyType == EnemyCommon.EnemyTypes.INVALID)
        {
            // Invalid
            _heightOverFloor = 0.05f;
            _halfWidth = 0.5f;

            // The invalid enemy renders through its child named invalid and switches to the
            // transparent shader only when it teleports or dies.
            _renderer = _transform.FindChild("invalid").renderer;
            _renderer.receiveShadows = _renderer.castShadows = false;
            _personageObject = _transform.FindChild("invalid").gameObject;
            _defaultShader = Shader.Find("Transparent/Cutout/Diffuse");
            _transparentShader = Shader.Find("Transparent/Diffuse");
            _ignoreHorDir = false;
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.GHOST)
        {
            // Ghost
            _heightOverFloor = 0.0f;
            _halfWidth = 0.75f;

            _renderer = _transform.FindChild("ghost_bone00").renderer;
            _renderer.receiveShadows = _renderer.castShadows = false;
            _personageObject = _transform.FindChild("ghost_bone00").gameObject;
            // The ghost uses the same transparent shader in both slots, so visibility changes
            // never swap its material.
            _transparentShader = _defaultShader = Shader.Find("Transparent/Diffuse");
            _ignoreHorDir = false;
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.SPIDER)
        {
            // Spider
            _heightOverFloor = 0.07f;
            _halfWidth = 0.75f;
            _ladderOffset = 0.2f;

            _renderer = _transform.FindChild("spiderman_bone18").renderer;
            _renderer.receiveShadows = false;
            _personageObject = _transform.FindChild("spiderman_bone18").gameObject;
            // Climbing speed: the spider climbs at 7.5 and the twin at 1.25.
            _verMoveSpeed = 7.5f;
            // The spider pauses for one second at each ladder end; the twin starts climbing at
            // once.
            _timeBeforeClimbConst = 1.0f;

            _animationName = "idle";
            _animation.CrossFade(_animationName, 0.5f);

            // Step sounds
            _prevStepTime = 0.0f;
            // The walk clip's time must advance by more than this many seconds between two step
            // sounds in StepSound.
            _stepFrequency = 0.71f;
            _audioSource = gameObject.AddComponent<AudioSource>();
            _stepSoundName = "spider_step_";
            // Step sounds alternate between the clips with suffixes a and b, starting with a.
            _nextStepAudio = Sounds._audio[_stepSoundName + 'a'];
            _stepVolume = -1.0f;

            _defaultShader = Shader.Find("Transparent/Cutout/Diffuse");
            _transparentShader = Shader.Find("Transparent/Diffuse");
            _ignoreHorDir = false;
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.CANDLES)
        {
            // Candles
            _heightOverFloor = 0.0f;
            _halfWidth = 1.0f;

            _personageObject = _transform.FindChild("cry").gameObject;
            _renderer = _personageObject.renderer;
            _renderer.receiveShadows = false;
            // Candles play the idle clip backwards when _horDir is 1 and forwards when it is -1;
            // it is set again below once _horDir has been chosen.
            _animation["idle"].speed = -_horDir;
            _animationName = string.Empty;
            _defaultShader = Shader.Find("Transparent/Cutout/Diffuse");
            _transparentShader = Shader.Find("Transparent/Diffuse");
            _ignoreHorDir = true;

            // Collects the eight candle flames from bones and candles numbered 1 to 8, e.g.
            // cry_bone001/candle01/cf1 for j = 1.
            for (int j = 1; j <= 8; j++)
            {
                _flameObjects.Add(_transform.FindChild("cry_bone00" + j.ToString(World._culture) + "/candle0" + j.ToString(World._culture) + "/cf" + j.ToString(World._culture)).gameObject);
            }
            _hasFlameObjects = true;
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.TWIN)
        {
            // Hero TWIN
            _heightOverFloor = 0.08f;
            _halfWidth = 0.65f;
            _ladderOffset = 0.0f;

            _renderer = _transform.FindChild("hero").gameObject.renderer;
            _renderer.receiveShadows = false;
            _personageObject = _transform.FindChild("hero").gameObject;
            _verMoveSpeed = 1.25f;
            _timeBeforeClimbConst = 0.0f;

            _animationName = "idle";
            _animation.Play(_animationName);

            // Step sounds
            _prevStepTime = 0.0f;
            _stepFrequency = 0.375f;
            _audioSource = gameObject.AddComponent<AudioSource>();
            _stepSoundName = "hero_house_step_1";       // Hero TWIN can wear only hero's shoes
            _nextStepAudio = Sounds._audio[_stepSoundName + 'a'];
            _stepVolume = 0.1f;

            _defaultShader = Shader.Find("Transparent/Cutout/Diffuse");
            _transparentShader = Shader.Find("Transparent/Diffuse");

            // The twin's flame is the candle fire point under its hand bones.
            _flameObjects.Add(_transform.Find("hero_bone02/hero_bone03/hero_bone09/hero_bone10/hero_bone11/candle_fire_point").gameObject);

            // The twin is evil with probability EnemyCommon._evilTwinProbability; a non-evil twin
            // never catches the hero and may instead stand, swap places or start the diary
            // countdown.
            if (UnityEngine.Random.value <= EnemyCommon._evilTwinProbability)
                _evil = true;
            else
                _evil = false;

            _ignoreHorDir = false;
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.BED)
        {
            // Bed
            _heightOverFloor = 0.0f;
            _halfWidth = 1.0f;

            // The bed renders through its own object and has no skeletal animation name.
            _renderer = renderer;
            _renderer.receiveShadows = false;
            _personageObject = gameObject;
            _defaultShader = Shader.Find("Transparent/Cutout/Diffuse");
            _transparentShader = Shader.Find("Transparent/Diffuse");
            _animationName = string.Empty;
            _ignoreHorDir = true;
           
            _audioSource = gameObject.AddComponent<AudioSource>();
            // The wheel sound is faded to its configured volume when the bed starts moving and
            // faded to 0 when it vanishes for a teleport.
            _soundFade = gameObject.AddComponent<SoundFade>();
            _soundFade._audioSource = _audioSource;
            _soundFade._audio = Sounds._audio["bed_wheel"];
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.FOOTPRINTS)
        {
            // Footprints
            _heightOverFloor = 0.0f;
            _halfWidth = 0.5f;

            _personageObject = gameObject;
            _animationName = string.Empty;
            // Footprints time their sounds in real seconds because they have no walk clip;
            // StepSound uses animation time instead.
            _prevStepTime = Time.realtimeSinceStartup;
            _stepFrequency = 0.75f;
            _audioSource = gameObject.AddComponent<AudioSource>();
            _nextStepAudio = Sounds.GetRandomAudio("footprints");
            _stepVolume = -1.0f;
            _ignoreHorDir = true;
        }

        // Lifts the model by the height over floor for its type; _endY starts at this lifted Y, so
        // later vertical targets also add _heightOverFloor.
        _transform.Translate(0, _heightOverFloor, 0);

        _posX = _transform.position.x;
        _endY = _posY = _transform.position.y;
        _posZ = _transform.position.z;

        // Every setting is a string parsed with the game culture; a missing key makes the
        // dictionary indexer throw.
        _climbLadders = Convert.ToBoolean(settings["climbLadders"], World._culture);
        _walkThroughWalls = Convert.ToBoolean(settings["walkThroughWalls"], World._culture);
        _bothHorDirections = Convert.ToBoolean(settings["bothHorDirections"], World._culture);
        _horMoveSpeed = Convert.ToSingle(settings["wanderFollowSpeed"], World._culture);
        _moveDepthTimeConst = Convert.ToSingle(settings["moveDepthTime"], World._culture);
        // Percent values become fractions, e.g. a minAlertSpeed of 2 becomes 0.02 per second.
        _minAlertSpeed = Convert.ToSingle(settings["minAlertSpeed"], World._culture) / 100.0f;
        _alertWanderThreshold = Convert.ToSingle(settings["alertWanderThreshold"], World._culture) / 100.0f;
        _alertFollowThreshold = Convert.ToSingle(settings["alertFollowThreshold"], World._culture) / 100.0f;
        _breakLightDist = Convert.ToSingle(settings["breakLightDist"], World._culture);
        _directFollowForwardDist = Convert.ToSingle(settings["directFollowForwardDist"], World._culture);
        _directFollowBackwardDist = Convert.ToSingle(settings["directFollowBackwardDist"], World._culture);
        _directFollowUpwardDist = Convert.ToSingle(settings["directFollowUpwardDist"], World._culture);
        _directFollowDownwardDist = Convert.ToSingle(settings["directFollowDownwardDist"], World._culture);
        _directFollowSpeedCoef = Convert.ToSingle(settings["directFollowSpeedCoef"], World._culture);
        _detectHeroDist = Convert.ToSingle(settings["contactHeroDist"], World._culture);
        _detectProbability = Convert.ToSingle(settings["detectProbability"], World._culture) / 100.0f;
        _standProbability = Convert.ToSingle(settings["standProbability"], World._culture) / 100.0f;
        _standTimeMin = Convert.ToSingle(settings["standTimeMin"], World._culture);
        _standTimeMax = Convert.ToSingle(settings["standTimeMax"], World._culture);
        _swapProbability = Convert.ToSingle(settings["swapProbability"], World._culture) / 100.0f;

        // Developer mode turns off detection and swapping and makes a non-evil twin always stand
        // for exactly 15 seconds when it reaches a room's middle.
        if (World._developer)
        {
            _detectProbability = 0.0f;
            _swapProbability = 0.0f;
            _standProbability = 1.0f;
            _standTimeMin = _standTimeMax = 15.00f;
        }

        // Both rooms start at -1, and ChangeCurrentRoom then copies the -1 set in Awake into
        // _previousRoom.
        _nextRoom = _previousRoom = -1;
        ChangeCurrentRoom(startRoom);

        // The AI layer starts fully visible and the world layer hidden, so the total alpha is 0
        // until the branch below sets the world layer.
        _alphaWorld = 0.0f;
        _alphaAI = 1.0f;
        _alphaTotal = _alphaWorld * _alphaAI;
        if (_renderer != null)
        {
            // In a lit room, or once the camera's _coefZ reaches House._invisibleCoefZ, the enemy
            // is made invisible. At a _coefZ of 0 the world layer fades to 1, and between the two
            // it fades to House.CalcEnemyAlpha().
            if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON)
                OnInvisible();
            else if (World._gameCamera._coefZ == 0.0f)
                SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1.0f, 1.0f);
            else if (World._gameCamera._coefZ < House._invisibleCoefZ)
                SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, House.CalcEnemyAlpha(), 1.0f);
            else
                OnInvisible();
        }

        // Footprints keep the _horDir they already have; every other type faces left or right with
        // equal chance.
        if (_enemyType != EnemyCommon.EnemyTypes.FOOTPRINTS)
        {
            if (UnityEngine.Random.value <= 0.5f)
                _horDir = 1;
            else
                _horDir = -1;
        }

        if (!_ignoreHorDir)
            _transform.localScale = new Vector3(_horDir, 1, 1);

        if (_enemyType == EnemyCommon.EnemyTypes.CANDLES)
            _animation["idle"].speed = -_horDir;

        // Only floor walkers teleport, so only they read the teleport settings and get their floor
        // path here. Climbers plan their first route when wander or follow finds them at rest.
        if (!_climbLadders)
        {
            _moveSpeed = _horMoveSpeed;
            _teleportProbability = Convert.ToSingle(settings["teleportProbability"], World._culture) / 100.0f;
            if (World._developer)
                _teleportProbability = 1.00f;
            _vanishTimeConst = Convert.ToSingle(settings["teleportVanishTime"], World._culture);
            // The fade speed is twice what a full fade over _vanishTimeConst would need, so alpha
            // goes from 1 to 0 in half the vanish time; e.g. a 2 s vanish time gives a speed of 1
            // per second.
            _vanishSpeed = 1.0f / _vanishTimeConst * 2;
            _teleportTimeConst = Convert.ToSingle(settings["teleportDurationTime"], World._culture);

            DefinePath();
        }

        /* Floor movement */
        _checkHeroIsNearTime = -1.0f;

        /* Climb ladders */
        ChangeNextRoom();

        // Every enemy starts idle, and Update's contact check runs from the first frame.
        _behaviour = Behaviours.BH_IDLE;
        _newRoom = false;
        // The alert level starts at EnemyCommon.GetMaxAlertLevel(), so a new enemy can already be
        // past its wander or follow threshold and switch on its first update.
        _alertLevel = EnemyCommon.GetMaxAlertLevel();

		// The death fade lasts half a second, lowering alpha by 2 per second.
		_deathTime = 0.5f;
		_deathSpeed = 1.0f / _deathTime;
    }
    #endregion

    #region Service
    /// <summary>
    /// Get object name with ceiling or floor direction and size by room number.
    /// </summary>
    /// <param name="room"> room number </param>
    /// <returns> object name </returns>
    string GetFootprintsName(int room)
    {
        // Builds names such as footprints_ceiling_small: ceiling or floor is chosen with equal
        // chance, small for rooms of _type 0 and big for any other type.
        string name = "footprints_";
        if (UnityEngine.Random.value <= 0.5f)
            name += "ceiling_";
        else
            name += "floor_";
        if (House._houseDesc[room]._type == 0)
            name += "small";
        else
            name += "big";

        return name;
    }

	/// <summary>
	/// Initialization in start method.
	/// </summary>
	void Start()
	{
        // Runs once when Unity starts the object: it plays the state-change phrase and logs the
        // enemy's appearance.
        Sounds.PlayEnemyStatePhrase("enemy_switch_state");
        World._console.AddLog(gameObject.name.ToUpper() + " appeared.");
	}

    /// <summary>
    /// New current room.
    /// </summary>
    /// <param name="room"> room index </param>
    public void ChangeCurrentRoom(int room)
    {
        // The room being left becomes _previousRoom, and UpdateVerMove reads it while climbing.
        _previousRoom = _currentRoom;
        _currentRoom = room;
        // Moves the rendered model into the render layer of the new room.
        _personageObject.layer = House._houseDesc[_currentRoom]._layer;
        // Each room entry allows one new detection roll against a ghost hero.
        _seekHeroInRoom = true;
        _newRoom = true;

        // Floor walkers move _pathIndex one step in their walking direction, so it stays aligned
        // with _path only while rooms are entered in path order; teleports and DefinePath set it
        // again.
        if (!_climbLadders)
        {
            // Floor movement
            if (_horDir == 1)
                _pathIndex++;
            else
                _pathIndex--;
        }

        ChangeNextRoom();

        // An evil enemy entering the hero's room while the hero is a ghost starts the fear eye on
        // itself. If it held the fear eye and now enters another room, the search ends: the shared
        // counter rises, three achievements are updated and the fear eye stops.
        if (_evil)
        {
            if (_currentRoom == World._hero._currentRoom)
            {
                if (World._hero._ghost)
                    EnemyCommon.RunFearEye(this);
            }
            else if (EnemyCommon._fearEnemy == this)
            {
                _endHeroSearchCount++;
                World.SetAchievement("ACHIEVEMENT_ID_1", 100.0, false);
                World.SetAchievement("ACHIEVEMENT_ID_2", 0.0, true);
                World.SetAchievement("ACHIEVEMENT_ID_3", 0.0, true);
                EnemyCommon.StopFearEye();
            }
        }

        // Allows the violin sound to play once more in the next dark room this enemy shares with
        // the hero.
        _violinSoundPlayed = false;
    }

    /// <summary>
    /// Change next room.
    /// </summary>
    void ChangeNextRoom()
    {
        // For climbers, _nextRoom becomes the path room after _pathIndex; if it already equals
        // that room, it skips one further. E.g. with rooms [3, 5, 8], index 0 and _nextRoom 5, it
        // becomes 8. At the last point it is left unchanged.
        if (_climbLadders)
        {
            // Climb ladders
            if (_pathIndex < _path.Count - 1)
            {
                if (_nextRoom != _path[_pathIndex + 1].room)
                    _nextRoom = _path[_pathIndex + 1].room;
                else if (_pathIndex < _path.Count - 2)
                    _nextRoom = _path[_pathIndex + 2].room;
            }
        }
        else
        {
            // Floor movement
            if (_horDir == 1)
            {
                if (_pathIndex < _path.Count - 1)
                    _nextRoom = _path[_pathIndex + 1].room;
            }
            else
            {
                if (_pathIndex > 0)
                    _nextRoom = _path[_pathIndex - 1].room;
            }
        }
    }

    /// <summary>
    /// Define the path for enemy.
    /// </summary>
    void DefinePath()
    {
        // Floor walkers get a path for their floor from FindFloorPath starting at the current
        // room, or from FindMergedFloorPath by floor number when they walk through walls;
        // _pathIndex is then located by room.
        if (!_climbLadders)
        {
            // Floor movement
            if (!_walkThroughWalls)
                _path = PathFinding.FindFloorPath(House._houseDesc, _currentRoom);
            else
                _path = PathFinding.FindMergedFloorPath(House._houseDesc, House._houseDesc[_currentRoom]._floor);
            _pathIndex = PathFinding.FindPathIndexByRoom(new HouseBuilder.RoomPoint(_currentRoom, 0.0f), _path);
        }
        else
        {
            // Climb ladders
            _path = PathFinding.FindPathByPoints(_currentRoom, _posX - House._houseDesc[_currentRoom]._x,
               _endRoom, _endX, House._houseDesc, _ladderOffset);
            // A climber's path starts at its own position, so consumption starts at index 0.
            _pathIndex = 0;
        }

        // Refreshes _nextRoom from the new path, since the light-breaking code in the movement
        // handlers reads it.
        ChangeNextRoom();

        // Footprints get one decal per path room; a new dictionary replaces the old one, whose
        // decals UpdateTeleport has already destroyed before TELEPORT_END calls this again.
        if (_enemyType == EnemyCommon.EnemyTypes.FOOTPRINTS)
        {
            _roomObjects = new Dictionary<int, ObjectMaterial>();
            for (int k = 0; k < _path.Count; k++)
            {
                _roomObjects[_path[k].room] = new ObjectMaterial(GetFootprintsName(_path[k].room), _path[k].room, _footprintsDepth,
                    World._modelRotation, _horDir);
            }
        }
    }

    /// <summary>
    /// Define horizontal and vertical direction of movement and also change state.
    /// </summary>
    void DetectHorVerDirection()
    {
        // Consumes one path step per call: it sets the next target and _state, starts a depth
        // move, or sets AI_FINISHED after the last point. It recurses when a step needs no
        // movement.
        if (_pathIndex < _path.Count - 1)
        {
            _pathNextRoom = _path[_pathIndex + 1].room;

            // On the final step there is no later climb to wait for, so staying by the ladder is
            // cleared.
            if (_pathIndex == _path.Count - 2)
                _stayByLadder = false;

            if (House._houseDesc[_pathNextRoom]._floor == House._houseDesc[_currentRoom]._floor)
            {
                // Move horizontally to the room
                if (_posZ != _defaultDepth && !_stayByLadder)
                {
                    if (_path[_pathIndex].x != _path[_pathIndex + 1].x)
                    {
                        SwitchOnMoveToDefault();
                        return;
                    }
                }
                // Converts the room-relative path X into a world X, e.g. a room at _x 12 and a
                // point at x 3 give 15.
                _endX = House._houseDesc[_pathNextRoom]._x + _path[_pathIndex + 1].x;
                if (_endX > _posX)
                    _horDir = 1;
                else
                    _horDir = -1;
                _pathIndex++;
                // A step of zero length moves straight on to the next point, unless the enemy is
                // following the hero inside the hero's room; then it returns without starting a
                // move and leaves retargeting to UpdateFollow.
                if (_endX != _posX)
                {
                    _state = States.AI_HOR_MOVE;
                    _moveSpeed = _horMoveSpeed;
                }
                else
                {
                    // If at the dead end of the path then start checking the next one.
                    // But do not execute checking if hero is in this room or follows him.
                    if (_currentRoom != World._hero._currentRoom || _behaviour != Behaviours.BH_FOLLOW && _behaviour != Behaviours.BH_DIRECT_FOLLOW)
                        DetectHorVerDirection();
                }
                _stayByLadder = false;
            }
            else
            {
                // Move by ladder to the next floor
                if (_posZ != _ladderDepth)
                {
                    if (_pathIndex < _path.Count - 2)
                    {
                        if (House._houseDesc[_currentRoom]._floor != House._houseDesc[_path[_pathIndex + 2].room]._floor)
                        {
                            if (House._houseDesc[_path[_pathIndex].room]._x + _path[_pathIndex].x ==
                                House._houseDesc[_path[_pathIndex + 2].room]._x + _path[_pathIndex + 2].x)
                            {
                                _stayByLadder = true;
                            }
                            else
                                _stayByLadder = false;
                        }
                        else
                            _stayByLadder = false;
                    }
                    else
                        _stayByLadder = false;

                    SwitchOnMoveToLadder();
                }
                else
                {
                    // The target Y is the next room's floor height plus the lift, e.g. floor 2
                    // with a room height of 4 and a lift of 0.07 gives 8.07.
                    _endY = House._houseDesc[_pathNextRoom]._floor * HouseBuilder._roomHeight + _heightOverFloor;
                    if (_endY > _posY)
                        _verDir = 1;
                    else
                        _verDir = -1;
                    _state = States.AI_VER_MOVE;
                    _moveSpeed = _verMoveSpeed;
                    _pathIndex++;
                }
            }
        }
        else
            _state = States.AI_FINISHED;
    }
    #endregion

    #region Updating
    /// <summary>
    /// Update enemy behaviour.
    /// </summary>
    void Update()
    {
        // While paused, nothing advances; only the bed's playing wheel sound is paused.
        if (!_paused)
        {
            // The contact check runs before the behaviour handler, so a catch this frame switches
            // to DEATH and the death handler below runs in the same frame. The ifs are separate,
            // so a handler that changes _behaviour lets the next matching handler run in this
            // frame too, e.g. idle turning into wander.
            if (_behaviour == Behaviours.BH_IDLE || _behaviour == Behaviours.BH_WANDER || _behaviour == Behaviours.BH_FOLLOW ||
                _behaviour == Behaviours.BH_FOLLOW_WANDER || _behaviour == Behaviours.BH_DIRECT_FOLLOW ||
                _behaviour == Behaviours.BH_STAND)
            {
                UpdateContactHero();
            }
            if (_behaviour == Behaviours.BH_IDLE)
                UpdateIdle();
            if (_behaviour == Behaviours.BH_WANDER)
                UpdateWander();
            if (_behaviour == Behaviours.BH_FOLLOW)
                UpdateFollow();
            // FOLLOW_WANDER reuses the wander handler, and DIRECT_FOLLOW reuses the follow
            // handler.
            if (_behaviour == Behaviours.BH_FOLLOW_WANDER)
                UpdateWander();
            if (_behaviour == Behaviours.BH_DIRECT_FOLLOW)
                UpdateFollow();
            if (_behaviour == Behaviours.BH_STAND)
                UpdateStand();
            if (_behaviour == Behaviours.BH_IDLE || _behaviour == Behaviours.BH_WANDER || _behaviour == Behaviours.BH_FOLLOW ||
                _behaviour == Behaviours.BH_FOLLOW_WANDER || _behaviour == Behaviours.BH_DIRECT_FOLLOW ||
                _behaviour == Behaviours.BH_STAND)
            {
                // In a dark room shared with the hero, the violin plays once per room entry. Each
                // frame the bed also has an 8% chance and the twin a 50% chance to request their
                // appearance phrase.
                if (House._houseDesc[_currentRoom]._lightState != Room.LightStates.ON && _currentRoom == World._hero._currentRoom)
                {
                    if (!_violinSoundPlayed)
                        Sounds.PlayViolinSound(this, ref _violinSoundPlayed);
                    if (_enemyType == EnemyCommon.EnemyTypes.BED && UnityEngine.Random.value <= 0.08f)
                        Sounds.PlayOnceAtInterval(Sounds._soundsSource, "bed_appeared_" + World._resourcesLanguage);
                    if (_enemyType == EnemyCommon.EnemyTypes.TWIN && UnityEngine.Random.value <= 0.50f)
                        Sounds.PlaySetOnceAtInterval(Sounds._soundsSource, "twin_appeared_" + World._resourcesLanguage);
                }
            }

            // Teleport phases exist only for floor walkers; climbers never enter them.
            if (!_climbLadders)
            {
                if (_behaviour == Behaviours.BH_TELEPORT_BEGIN)
                    UpdateTeleportBegin();
                if (_behaviour == Behaviours.BH_TELEPORT)
                    UpdateTeleport();
                if (_behaviour == Behaviours.BH_TELEPORT_END)
                    UpdateTeleportEnd();
            }
            
		    if (_behaviour == Behaviours.BH_DEATH)
			    UpdateDeath();

            // Movement runs after the behaviour handlers, so a target set this frame starts moving
            // in the same frame.
            if (_state == States.AI_HOR_MOVE)
            {
                UpdateHorMove();

                if (_enemyType == EnemyCommon.EnemyTypes.FOOTPRINTS)
                    FootprintsSound();
            }

            if (_state == States.AI_VER_MOVE)
                UpdateVerMove();

            if (_state == States.AI_MOVE_TO_LADDER)
                UpdateMoveToLadder();

            if (_state == States.AI_MOVE_TO_DEFAULT)
                UpdateMoveToDefault();

            // Only the spider and the twin have walk clips with step sounds, and steps sound only
            // while the walk clip is selected.
            if (_enemyType == EnemyCommon.EnemyTypes.SPIDER || _enemyType == EnemyCommon.EnemyTypes.TWIN)
            {
                if (_animationName == "walk")
                    StepSound();
            }

            // Visibility fades requested through the alpha methods are advanced here once per
            // frame.
            if (_visState == Visibility.VisibilityStates.CHANGE)
                UpdateChangeVisibility();
        }
        else
        {
            if (_enemyType == EnemyCommon.EnemyTypes.BED)
            {
                if (_audioSource.isPlaying)
                    _audioSource.Pause();
            }
        }
    }

    /// <summary>
    /// Audio-processing of walking step sound.
    /// </summary>
    void StepSound()
    {
        // Uses the walk clip's time, so step spacing follows the animation speed; every switch to
        // walking resets _prevStepTime to 0. With a frequency of 0.71, a step plays once the clip
        // has run more than 0.71 s past the last one.
        if (_animation[_animationName].time - _prevStepTime > _stepFrequency)
        {
            _prevStepTime = _animation[_animationName].time;
            Sounds.PlaySingleSound(_audioSource, _nextStepAudio, _stepVolume);

            // Select next step audio clip
            if (_nextStepAudio.clip == Sounds._audio[_stepSoundName + 'a'].clip)
                _nextStepAudio = Sounds._audio[_stepSoundName + 'b'];
            else            // _nextStepAudio.clip == Sounds._audio[_stepSoundName + 'b'].clip
                _nextStepAudio = Sounds._audio[_stepSoundName + 'a'];
        }
    }

    /// <summary>
    /// Audio-processing of footprints walking sound.
    /// </summary>
    void FootprintsSound()
    {
        // Times steps in real seconds since startup and passes the clip just played to
        // GetRandomAudio when choosing the next one.
        if (Time.realtimeSinceStartup - _prevStepTime > _stepFrequency)
        {
            _prevStepTime = Time.realtimeSinceStartup;
            Sounds.PlaySingleSound(_audioSource, _nextStepAudio);
            _nextStepAudio = Sounds.GetRandomAudio("footprints", _nextStepAudio.clip);
        }
    }

    /// <summary>
    /// Update alert level (only if hero is not ghost).
    /// </summary>
    void UpdateAlertLevel()
    {
        // The alert level rises linearly by 0.005 plus _minAlertSpeed per second, e.g. 0.025 per
        // second for a setting of 2, so it climbs from 0 to a wander threshold of 0.5 in 20
        // seconds. It stops rising while the hero is a ghost.
        if (!World._hero._ghost)
            _alertLevel += (0.005f + _minAlertSpeed) * Time.deltaTime;
    }

    /// <summary>
    /// Update INITIAL behaviour.
    /// </summary>
    void UpdateIdle()
    {
        // Only an evil enemy can jump straight to direct follow; the _behaviour check below stops
        // the alert update once that switch has happened.
        if (_evil && CheckHeroInFollowRange())
            SwitchOnFollow(true);

        if (_behaviour == Behaviours.BH_IDLE)
        {
            UpdateAlertLevel();
            if (_alertLevel >= _alertWanderThreshold)
                SwitchOnWander();
        }
    }

    /// <summary>
    /// Switch to WANDER behaviour.
    /// </summary>
    /// <param name="refresh"> refresh parameters if true </param>
    public void SwitchOnWander(bool refresh = false)
    {
        // With refresh, the alert level falls back to the wander threshold, so it must climb again
        // to reach the follow threshold.
        _speedCoef = 1.0f;

        Sounds.PlayEnemyStatePhrase("enemy_switch_state");

        if (refresh)
            _alertLevel = _alertWanderThreshold;

        // Walking types cross-fade to the walk clip at normal speed; the twin uses CrossFade's
        // default fade length instead of 0.5.
        if (_enemyType != EnemyCommon.EnemyTypes.CANDLES && _enemyType != EnemyCommon.EnemyTypes.BED &&
            _enemyType != EnemyCommon.EnemyTypes.FOOTPRINTS)
        {
            _animationName = "walk";
            if (_enemyType != EnemyCommon.EnemyTypes.TWIN)
                _animation.CrossFade(_animationName, 0.5f);
            else
                _animation.CrossFade(_animationName);
            _animation[_animationName].speed = _speedCoef;

            // Walking step sounds
            _prevStepTime = 0.0f;
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.CANDLES)
        {
            _animationName = "idle";
            // Candles show movement by playing the idle clip in a direction that depends on
            // _horDir.
            _animation["idle"].speed = -_horDir;
            _animation.CrossFade("idle");
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.BED)
            _soundFade.FadeSource(Sounds._audio["bed_wheel"].volume);

        _behaviour = Behaviours.BH_WANDER;
        World._console.AddLog(gameObject.name.ToUpper() + " switched on WANDER.");
    }

    /// <summary>
    /// Switch to FOLLOW_WANDER behaviour.
    /// </summary>
    void SwitchOnFollowWander()
    {
        // Same animation and sound setup as SwitchOnWander, but the alert level is never
        // refreshed.
        _speedCoef = 1.0f;

        if (_enemyType != EnemyCommon.EnemyTypes.CANDLES && _enemyType != EnemyCommon.EnemyTypes.BED &&
            _enemyType != EnemyCommon.EnemyTypes.FOOTPRINTS)
        {
            _animationName = "walk";
            _animation.CrossFade(_animationName, 0.5f);
            _animation[_animationName].speed = _speedCoef;

            // Walking step sounds
            _prevStepTime = 0.0f;
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.CANDLES)
        {
            _animationName = "idle";
            _animation["idle"].speed = -_horDir;
            _animation.CrossFade("idle");
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.BED)
            _soundFade.FadeSource(Sounds._audio["bed_wheel"].volume);

        _behaviour = Behaviours.BH_FOLLOW_WANDER;
        // The state phrase plays only when EnemyCommon.CheckChasingEnemies() returns false.
        if (!EnemyCommon.CheckChasingEnemies())
            Sounds.PlayEnemyStatePhrase("enemy_switch_state");
        World._console.AddLog(gameObject.name.ToUpper() + " switched on FOLLOW_WANDER.");
    }

    /// <summary>
    /// Update WANDER behaviour.
    /// </summary>
    void UpdateWander()
    {
        if (_evil)
        {
            if (CheckHeroInFollowRange())
                SwitchOnFollow(true);

            if (_behaviour == Behaviours.BH_WANDER)
            {
                UpdateAlertLevel();
                if (_alertLevel >= _alertFollowThreshold)
                {
                    // At the follow threshold, climbers always follow. Floor walkers follow only
                    // when CheckHeroOnFloor succeeds, and otherwise enter FOLLOW_WANDER, which
                    // switches to follow as soon as it does.
                    bool heroOnFloor = CheckHeroOnFloor();
                    if (_climbLadders || (!_climbLadders && heroOnFloor))
                        SwitchOnFollow();
                    else if (!_climbLadders && !heroOnFloor)
                        SwitchOnFollowWander();
                }
            }
        }
        else
        {
            // A non-evil twin rolls for STAND once per room, when it is at default depth and
            // within 0.1 of the room's middle. E.g. in a room 8 wide, at a relative X between 3.9
            // and 4.1.
            if (_newRoom && _posZ == _defaultDepth && _enemyType == EnemyCommon.EnemyTypes.TWIN)
            {
                // Check whether it is the center of the room and randomly switch on stand
                float pos = _posX - House._houseDesc[_currentRoom]._x;
                float middle = House._houseDesc[_currentRoom].Width() / 2.0f;
                if (Mathf.Abs(pos - middle) < 0.1f)
                {
                    _newRoom = false;
                    if (UnityEngine.Random.value <= _standProbability)
                        SwitchOnStand();
                }
            }
        }

        // STAND or SWAP chosen above in this frame must not be replaced by a new movement target.
        if (_behaviour != Behaviours.BH_STAND && _behaviour != Behaviours.BH_SWAP)
        {
            if (!_climbLadders)
            {
                UpdateFloorMovement();
                if (_behaviour == Behaviours.BH_FOLLOW_WANDER && CheckHeroOnFloor())
                    SwitchOnFollow();
            }
            else
            {
                // Climb ladders
                if (_state == States.AI_FINISHED)
                {
                    // When a climber comes to rest, it chooses a random non-isolated room other
                    // than the current one and heads for its middle; the loop repeats until the
                    // room differs.
                    _endRoom = _currentRoom;
                    while (_endRoom == _currentRoom)
                        _endRoom = HouseBuilder.GetRandomNonIsolatedRoom(House._houseDesc);
                    _endX = House._houseDesc[_endRoom].Width() * 0.5f;
                    DefinePath();
                    DetectHorVerDirection();
                }
            }
        }
    }

    /// <summary>
    /// Switch to FOLLOW behaviour.
    /// </summary>
    /// <param name="direct"> direct follow if true </param>
    void SwitchOnFollow(bool direct = false)
    {
        // _heroRoom is cleared when the hero is in another room.
        if (_currentRoom != World._hero._currentRoom)
            _heroRoom = -1;

        if (_enemyType != EnemyCommon.EnemyTypes.CANDLES && _enemyType != EnemyCommon.EnemyTypes.BED &&
            _enemyType != EnemyCommon.EnemyTypes.FOOTPRINTS)
        {
            _animationName = "walk";
            _animation.CrossFade(_animationName, 0.5f);

            // Walking step sounds
            _prevStepTime = 0.0f;
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.CANDLES)
        {
            _animationName = "idle";
            _animation["idle"].speed = -_horDir;
            _animation.CrossFade("idle");
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.BED)
            _soundFade.FadeSource(Sounds._audio["bed_wheel"].volume);

        // Direct follow speeds the enemy and its walk clip up by _directFollowSpeedCoef; candles
        // keep their current coefficient. Plain follow runs at normal speed.
        if (direct)
        {
            if (_enemyType != EnemyCommon.EnemyTypes.CANDLES)
            {
                _speedCoef = _directFollowSpeedCoef;
                if (_animationName != string.Empty)
                    _animation[_animationName].speed = _speedCoef;
            }
            Sounds.PlayEnemyStatePhrase("enemy_meet_hero");
            _behaviour = Behaviours.BH_DIRECT_FOLLOW;
            World._console.AddLog(gameObject.name.ToUpper() + " switched on DIRECT_FOLLOW.");
        }
        else
        {
            _speedCoef = 1.0f;
            Sounds.PlayEnemyStatePhrase("enemy_meet_hero", true);
            _behaviour = Behaviours.BH_FOLLOW;
            World._console.AddLog(gameObject.name.ToUpper() + " switched on FOLLOW.");
        }
    }

    /// <summary>
    /// Update FOLLOW behaviour.
    /// </summary>
    void UpdateFollow()
    {
        // An evil enemy in plain follow upgrades to direct follow when the hero comes into range.
        // Direct follow drops back only when the range check fails with alwaysCheck, so a ghost
        // hero still counts as in range.
        if (_evil)
        {
            if (_behaviour == Behaviours.BH_FOLLOW && CheckHeroInFollowRange())
                SwitchOnFollow(true);
            if (_behaviour == Behaviours.BH_DIRECT_FOLLOW && !CheckHeroInFollowRange(true))
                SwitchOnFollow();
        }

        if (!_climbLadders)
        {
            // A floor walker with the hero in another room steps one path room toward the hero by
            // comparing path indices. E.g. at index 4 with the hero at index 2, it targets the
            // path room at index 3. If the hero's room is not on the path (-1), the current target
            // is kept.
            if (_currentRoom != World._hero._currentRoom)
            {
                int i = PathFinding.FindPathIndexByRoom(new HouseBuilder.RoomPoint(_currentRoom, 0.0f), _path);
                int j = PathFinding.FindPathIndexByRoom(new HouseBuilder.RoomPoint(World._hero._currentRoom, 0.0f), _path);
                if (j != -1)
                {
                    if (i > j)
                        _pathNextRoom = _path[i - 1].room;
                    else if (i < j)
                        _pathNextRoom = _path[i + 1].room;
                    else if (i == j)
                        _pathNextRoom = _currentRoom;

                    // _endX is the target room's left edge when the enemy is left of it and its
                    // right edge otherwise, so the move ends as soon as the enemy enters the room.
                    _endX = House._houseDesc[_pathNextRoom]._x;
                    if (_posX < _endX)
                        _horDir = 1;
                    else
                    {
                        _horDir = -1;
                        _endX += House._houseDesc[_pathNextRoom].Width();
                    }
                    _state = States.AI_HOR_MOVE;
                    _moveSpeed = _horMoveSpeed;
                }
            }
            else
            {
                // In the same room the enemy heads straight for the hero's X; this is recomputed
                // every frame, so the target tracks the hero.
                _endX = World._hero._posX;
                if (_posX < _endX)
                    _horDir = 1;
                else
                    _horDir = -1;
                _pathNextRoom = _currentRoom;
                _state = States.AI_HOR_MOVE;
                _moveSpeed = _horMoveSpeed;
            }

            if (_enemyType == EnemyCommon.EnemyTypes.CANDLES)
                _animation["idle"].speed = -_horDir;

            // Losing the hero from the path ahead drops the enemy back to FOLLOW_WANDER.
            if (!CheckHeroOnFloor())
                SwitchOnFollowWander();
        }
        else
        {

            // Climbers replan only while at their vertical and depth targets, so a climb or depth
            // move in progress is never replaced. While the hero is elsewhere they head for the
            // middle of his room.
            if (_posY == _endY && _posZ == _endZ && _currentRoom != World._hero._currentRoom)
            {
                // Hero is not in the current room, continue hero search.
                _endRoom = World._hero._currentRoom;
                _endX = House._houseDesc[_endRoom].Width() * 0.5f;
                DefinePath();
                DetectHorVerDirection();
            }
            else if (_posY == _endY && _posZ == _endZ && _currentRoom == World._hero._currentRoom)
            {
                // Hero is in the current room, start to define movement direction.
                _endRoom = _pathNextRoom = _currentRoom;
                // With the hero in the same room, the target is the hero's X relative to the room,
                // matching the room-relative _endX that DefinePath expects.
                _endX = World._hero._posX - House._houseDesc[_endRoom]._x;
                if (_posX - House._houseDesc[_currentRoom]._x < _endX)
                    _horDir = 1;
                else
                    _horDir = -1;
                DefinePath();
                // DetectHorVerDirection is skipped while a depth move is the current state, so
                // that move is not replaced.
                if (_state != States.AI_MOVE_TO_DEFAULT && _state != States.AI_MOVE_TO_LADDER)
                    DetectHorVerDirection();
            }
        }
    }

    /// <summary>
    /// Contact with hero. If ghost then try to find.
    /// </summary>
    void UpdateContactHero()
    {
        // Distance is measured only where the two can meet: for floor walkers on the hero's floor,
        // and for climbers at default depth, not on a ladder.
        if ((!_climbLadders && House._houseDesc[_currentRoom]._floor == House._houseDesc[World._hero._currentRoom]._floor) ||
            (_climbLadders && _posZ == _defaultDepth))
        {
            float distX = _posX - World._hero._posX;
            float distY = _posY - World._hero._posY;
            // Straight-line distance in the XY plane, compared with the contactHeroDist setting.
            float dist = Mathf.Sqrt(distX * distX + distY * distY);

            if (dist < _detectHeroDist)
            {
                // Against a ghost hero, an evil enemy gets one detection roll per room entry.
                // Success catches him; failure sends all enemies to wander through EnemyCommon.
                if (_evil && World._hero._ghost)
                {
                    // Evil ghost chasing hero
                    if (_seekHeroInRoom)
                    {
                        _seekHeroInRoom = false;
                        if (_detectProbability >= UnityEngine.Random.value)
                        {
                            World._console.AddLog(gameObject.name.ToUpper() + " found hero.");
                            EnemyCommon.StopFearEye();
                            World._hero._successfulHide = false;
                            CatchHero();
                        }
                        else
                        {
                            World._console.AddLog(gameObject.name.ToUpper() + " did NOT find hero.");
                            EnemyCommon.SwitchEnemiesOnWander();
                        }
                    }
                }
                else
                {
                    // Evil enemies catches hero up
                    CatchHero();
                }

                // The diary countdown runs only while in contact. When it passes zero, the phrase
                // is queued and the timer returns to -1. Leaving contact range cancels it, and
                // after it fires CatchHero can start a new countdown on a later frame of contact.
                if (_checkHeroIsNearTime > 0.0f)
                    _checkHeroIsNearTime -= Time.deltaTime;
                else if (_checkHeroIsNearTime != -1.0f)
                {
                    // Play diary sound one time if hero is near twin for a lot of time
                    TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "twin_diary", 0.0f);
                    _checkHeroIsNearTime = -1.0f;
                }
            }
            else
                _checkHeroIsNearTime = -1.0f;
        }
    }

    /// <summary>
    /// Catch up hero with or w/o teleport.
    /// </summary>
    void CatchHero()
    {
        // An evil enemy reduces the level time by the caught-hero effect and laughs. If time
        // remains, the hero's light repair and door opening are interrupted, the camera shakes and
        // a damage phrase is queued for 2.1 s later; otherwise only the dead flag is set. Then the
        // enemy enters DEATH, which ends its contact checks.
        if (_evil)
        {
            World._console.AddLog(gameObject.name.ToUpper() + " caught up hero.");
            if (_enemyType == EnemyCommon.EnemyTypes.SPIDER)
            {
                _animationName = "attack";
                _animation.CrossFade(_animationName, 0.5f);
            }

            House.ChangeLevelTime(House._enemyCaughtHeroEffect, false, true);
            Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("spring_laugh"), -1.0f, true);
            if (House._levelTime > 0.0f)
            {
                if (World._hero._repairingLight)
                    World._hero.BreakRepairingLight();
                if (World._hero._openingDoor != -1)
                    World._hero.BreakOpeningDoor(true);

                World._gameCamera.SwitchOnShake(0.7f, 0.05f, 0.4f, 0.1f, 0.15f);
                TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "mob_damage", 2.1f, false, true, false);
            }
            else       // If time is near end then do not show other anim
                World._hero._deadOnPrevLevel = true;

            if (World._hero._ghost)
                World._hero.SwitchOnEndHide();
            SwitchOnDeath();
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.TWIN && House._houseDesc[_currentRoom]._lightState != Room.LightStates.ON &&
            _checkHeroIsNearTime == -1.0f)
        {
            // Hero is lightless
            if (UnityEngine.Random.value <= _swapProbability && _actionObject == null)
            {
                // A swap needs no action object, so a twin still carrying a STAND prop cannot
                // swap.
                SwitchOnSwap();
                World._hero.SwitchOnSwap(this);
            }
            else if (Diary._diaryEnabled)
            {
                if (World._showConsoleHints)
                    World._console.AddLog(gameObject.name.ToUpper() + " will give a diary page to hero in " +
                        _checkHeroIsNearTimeConst.ToString(World._culture) + " seconds.");
                _checkHeroIsNearTime = _checkHeroIsNearTimeConst;
            }
        }
    }

    /// <summary>
    /// Switch on TELEPORT_BEGIN.
    /// </summary>
    /// <param name="randomRoom"> random room for new position </param>
    void SwitchOnTeleportBegin(bool randomRoom = false)
    {
        // The enemy leaves EnemyCommon._enemies for the whole teleport; UpdateTeleportEnd adds it
        // back.
        EnemyCommon._enemies.Remove(this);

        _vanishTime = _vanishTimeConst;
        // The invalid enemy switches to its transparent shader so it can fade, and the bed's wheel
        // sound fades to 0 over the vanish time.
        if (_enemyType == EnemyCommon.EnemyTypes.INVALID)
            OnTransparent();
        else if (_enemyType == EnemyCommon.EnemyTypes.BED)
            _soundFade.FadeSource(0.0f, _vanishTime);
        _randomTeleportRoom = randomRoom;
        _behaviour = Behaviours.BH_TELEPORT_BEGIN;
    }

    /// <summary>
    /// Update TELEPORT_BEGIN.
    /// </summary>
    void UpdateTeleportBegin()
    {
        // Lowers the AI layer by _vanishSpeed per second from the material's current alpha; at the
        // end the alpha is set to exactly 0, whatever the fade reached.
        if (_vanishTime > 0.0f)
        {
            _vanishTime -= Time.deltaTime;
            if (_renderer != null)
            {
                float alpha = _renderer.material.color.a - Time.deltaTime * _vanishSpeed;
                SetAlphaImmediate(Visibility.Layers.LAYER_AI, alpha);
            }
        }
        else
        {
            if (_renderer != null)
                SetAlphaImmediate(Visibility.Layers.LAYER_AI, 0.0f);
            SwitchOnTeleport();
        }
    }

    /// <summary>
    /// Switch on TELEPORT.
    /// </summary>
    void SwitchOnTeleport()
    {
        // AI_FINISHED stops any horizontal move. The teleport speed fades footprint opacity to 0
        // over the teleport duration, e.g. 1 per second for a 1 s duration.
        _state = States.AI_FINISHED;
        _teleportTime = _teleportTimeConst;
        _teleportSpeed = 1.0f / _teleportTime;
        _behaviour = Behaviours.BH_TELEPORT;
    }

    /// <summary>
    /// Update TELEPORT.
    /// </summary>
    void UpdateTeleport()
    {
        float posX;
        int room;
        HouseBuilder.RoomPoint roomPoint;
        int r;
        float posZ;
        float value;

        if (_teleportTime > 0.0f)
        {
            _teleportTime -= Time.deltaTime;

            if (_enemyType == EnemyCommon.EnemyTypes.FOOTPRINTS)
            {
                foreach (var item in _roomObjects)
                {
                    value = item.Value.material.GetFloat("_Opacity");
                    item.Value.material.SetFloat("_Opacity", value - Time.deltaTime * _teleportSpeed);
                }
            }
        }
        else
        {
            // A one-way walker, with the hero anywhere on its path, reappears at the start of its
            // own path: in the first room when walking right, in the last when walking left, half
            // a width inside the outer edge.
            if (!_bothHorDirections && CheckHeroOnFloor(true))
            {
                // Teleport in same place
                if (_horDir == 1)
                {
                    room = _path[0].room;
                    ChangeCurrentRoom(room);
                    posX = House._houseDesc[_currentRoom]._x + _halfWidth;
                }
                else
                {
                    room = _path[_path.Count - 1].room;
                    ChangeCurrentRoom(room);
                    posX = House._houseDesc[_currentRoom]._x + House._houseDesc[_currentRoom].Width() - _halfWidth;
                }
            }
            else
            {
                // Teleport to the other rooms
                room = World._hero._currentRoom;
                while (_randomTeleportRoom && room == World._hero._currentRoom)
                    room = UnityEngine.Random.Range(0, House._houseDesc.Count);
                roomPoint = PathFinding.FindDistantRoomOnFloor(House._houseDesc, room, _halfWidth);
                if (roomPoint.room != -1)
                {
                    ChangeCurrentRoom(roomPoint.room);
                    posX = roomPoint.x;
                }
                else
                {
                    r = HouseBuilder.GetRandomNonIsolatedRoom(House._houseDesc);
                    while (r == _currentRoom)
                        r = HouseBuilder.GetRandomNonIsolatedRoom(House._houseDesc);
                    ChangeCurrentRoom(r);
                    posX = House._houseDesc[r]._x + House._houseDesc[r].Width() * 0.5f;
                }
            }

            // More world-wide
            _pathNextRoom = _nextRoom = _currentRoom;
            // The enemy faces the hero's X from its new position.
            if (posX < World._hero._posX)
                _horDir = 1;
            else
                _horDir = -1;

            // The vanish timer is reloaded for the fade-in; the bed's wheel sound rises over the
            // same time.
            _vanishTime = _vanishTimeConst;
            if (_enemyType == EnemyCommon.EnemyTypes.CANDLES)
                _animation["idle"].speed = -_horDir;
            else if (_enemyType == EnemyCommon.EnemyTypes.BED)
                _soundFade.FadeSource(Sounds._audio["bed_wheel"].volume, _vanishTime);
            else if (_enemyType == EnemyCommon.EnemyTypes.FOOTPRINTS)
            {
                // Old decals are removed here, and TELEPORT_END creates new ones for the new path.
                foreach (var item in _roomObjects)
                {
                    Destroy(item.Value.obj);
                }
            }

            // Start behind the new position so that the enemy walks in while appearing
            posX -= _horDir * _vanishTimeConst * _moveSpeed;
            // An _endX of ±1000 lies far off, so AI_HOR_MOVE keeps walking through the whole
            // fade-in. E.g. with a vanish time of 1 s and a move speed of 2, the enemy starts 2
            // units behind the chosen X.
            _endX = _horDir * 1000;
            _state = States.AI_HOR_MOVE;

            if (!_ignoreHorDir)
                _transform.localScale = new Vector3(_horDir, 1, 1);

            // Footprints sit at their own depth, and all others return to default depth even if
            // they were teleported off a ladder approach.
            if (_enemyType != EnemyCommon.EnemyTypes.FOOTPRINTS)
                posZ = _defaultDepth;
            else
                posZ = _footprintsDepth;
            _transform.position = new Vector3(posX,
                House._houseDesc[_currentRoom]._floor * HouseBuilder._roomHeight + _heightOverFloor, posZ);

            _posX = _transform.position.x;
            _posY = _transform.position.y;
            _posZ = _transform.position.z;

            // Arriving in the hero's room breaks that room's light.
            if (_currentRoom == World._hero._currentRoom)
                RoomLight.BreakLight(_currentRoom, Sounds._soundsSource);

            World._console.AddLog(gameObject.name.ToUpper() + " TELEPORTED in room " + _currentRoom.ToString(World._culture));

            _behaviour = Behaviours.BH_TELEPORT_END;
        }
    }

    /// <summary>
    /// Update TELEPORT_END.
    /// </summary>
    void UpdateTeleportEnd()
    {
        // Fades the AI layer in only in dark rooms. In a lit room the world layer is set to 0 at
        // the end, so the enemy stays invisible even though its AI layer returns to 1.
        if (_vanishTime > 0.0f)
        {
            _vanishTime -= Time.deltaTime;
            if (House._houseDesc[_currentRoom]._lightState != Room.LightStates.ON && _renderer != null)
            {
                float alpha = _renderer.material.color.a + Time.deltaTime * _vanishSpeed;
                SetAlphaImmediate(Visibility.Layers.LAYER_AI, alpha);
            }
        }
        else
        {
            if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON && _renderer != null)
                SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 0.0f);
            if (_renderer != null)
                SetAlphaImmediate(Visibility.Layers.LAYER_AI, 1.0f);

            // The enemy rejoins the enemy list and gets a path for its new floor.
            EnemyCommon._enemies.Add(this);
            DefinePath();

            if (_currentRoom == World._hero._currentRoom)
                Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("teleport"), -1.0f, true);

            // It resumes following if its alert level reached the follow threshold, and wandering
            // otherwise.
            _state = States.AI_FINISHED;
            if (_alertLevel < _alertFollowThreshold)
                SwitchOnWander();
            else
                SwitchOnFollow();
        }
    }

    /// <summary>
    /// Check whether hero is on the floor of twin path.
    /// </summary>
    /// <param name="inGeneral"> hero is in general in the path </param>
    /// <returns> true if hero is on the floor of twin path </returns>
    bool CheckHeroOnFloor(bool inGeneral = false)
    {
        // True when the hero stands on a floor in a room of this path and, unless inGeneral is set
        // or the enemy walks both ways, is level with or ahead of it. E.g. an enemy at X 10
        // walking left counts a hero at 10 or less but not at 12.
        if (World._hero._onFloor && (PathFinding.FindPathIndexByRoom(new HouseBuilder.RoomPoint(World._hero._currentRoom, 0.0f), _path) != -1))
        {
            if (inGeneral || _bothHorDirections)
                return true;
            else if ((World._hero._posX <= _posX && _horDir == -1) || (World._hero._posX > _posX && _horDir == 1))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Check whether hero is in the right distance to be chased.
    /// </summary>
    /// <param name="alwaysCheck"> always check even if hero is ghost </param>
    /// <returns> true if hero is near enough </returns>
    bool CheckHeroInFollowRange(bool alwaysCheck = false)
    {
        // A ghost hero is ignored unless alwaysCheck is set. The range is asymmetric: ahead up to
        // _directFollowForwardDist, behind up to _directFollowBackwardDist, and behind only for
        // two-way walkers.
        if (World._hero._onFloor)
        {
            if (!World._hero._ghost || alwaysCheck)
            {
                float distX = Mathf.Abs(_posX - World._hero._posX);
                // Floor walkers also need the hero's room to be on their path.
                if (!_climbLadders)
                {
                    // Not climb ladder
                    if (CheckHeroInPath())
                    {
                        // In path
                        if (World._hero._posX <= _posX)
                        {
                            if ((_horDir == -1 && distX <= _directFollowForwardDist) ||
                                ((_horDir == 1 && distX <= _directFollowBackwardDist) && _bothHorDirections))
                            {
                                return true;
                            }
                        }
                        else
                        {
                            if ((_horDir == 1 && distX <= _directFollowForwardDist) ||
                                ((_horDir == -1 && distX <= _directFollowBackwardDist) && _bothHorDirections))
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (HouseBuilder.DetectHorPassageBetweenRooms(House._houseDesc, _currentRoom, World._hero._currentRoom))
                {
                    // Climb ladder, but rooms are connected along X-axis
                    if (World._hero._posX <= _posX)
                    {
                        if ((_horDir == -1 && distX <= _directFollowForwardDist) ||
                            ((_horDir == 1 && distX <= _directFollowBackwardDist) && _bothHorDirections))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        if ((_horDir == 1 && distX <= _directFollowForwardDist) ||
                            ((_horDir == -1 && distX <= _directFollowBackwardDist) && _bothHorDirections))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Climb ladder
                    if (HouseBuilder.DetectVerPassageBetweenRooms(House._houseDesc, _currentRoom, _posX,
                        World._hero._currentRoom, _directFollowUpwardDist) == HouseBuilder.Direction.UP && distX <= _directFollowUpwardDist)
                    {
                        return true;
                    }

                    if (HouseBuilder.DetectVerPassageBetweenRooms(House._houseDesc, _currentRoom, _posX,
                        World._hero._currentRoom, _directFollowDownwardDist) == HouseBuilder.Direction.DOWN &&
                        distX <= _directFollowDownwardDist)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Check whether hero in the path.
    /// </summary>
    /// <returns> true if in path </returns>
    bool CheckHeroInPath()
    {
        // Linear scan of the path for the hero's room; true on the first match.
        for (int j = 0; j < _path.Count; j++)
        {
            if (_path[j].room == World._hero._currentRoom)
                return true;
        }

        return false;
    }

    /* Floor movement */
    /// <summary>
    /// Update floor movements.
    /// </summary>
    void UpdateFloorMovement()
    {
        // Chooses a target only after the previous horizontal move has finished: first the far
        // edge of the current room minus half the enemy's width, then the next path room. At a
        // path end the enemy teleports or turns around.
        if (_state == States.AI_FINISHED)
        {
            // At an edge of a single-room path, a one-way walker always teleports. A two-way
            // walker teleports with _teleportProbability when the hero is not on the path,
            // teleports to a random room when the hero is on it as a ghost already sought in this
            // room, and turns around otherwise.
            if (_path.Count == 1)
            {
                if ((_horDir == 1 && _posX >= House._houseDesc[_currentRoom]._x + House._houseDesc[_currentRoom].Width() - _halfWidth) ||
                    ( _horDir == -1 && _posX <= House._houseDesc[_currentRoom]._x + _halfWidth))
                {
                    // Without side paths go until path ends
                    bool heroOnFloor = CheckHeroOnFloor();
                    if (!_bothHorDirections || (_teleportProbability >= UnityEngine.Random.value && !heroOnFloor))
                        SwitchOnTeleportBegin();
                    else if (heroOnFloor && World._hero._ghost && !_seekHeroInRoom)
                        SwitchOnTeleportBegin(true);
                    else
                    {
                        // Switch path direction end change next room
                        _pathNextRoom = _currentRoom;
                        _horDir *= -1;
                        ChangeNextRoom();
                    }
                }
                else
                    _pathNextRoom = _currentRoom;
            }
            else
            {
                // Walking right with several rooms, the enemy targets the current room's right
                // edge, then the next path room, and at the last room teleports or turns back
                // under the same rules.
                if (_horDir == 1)
                {
                    // Without side paths go until path ends
                    if (_posX < House._houseDesc[_currentRoom]._x + House._houseDesc[_currentRoom].Width() - _halfWidth)
                        _pathNextRoom = _currentRoom;
                    else
                    {
                        if (_pathIndex != _path.Count - 1)
                            _pathNextRoom = _path[_pathIndex + 1].room;
                        else
                        {
                            // Without side paths go until path ends
                            if (!_bothHorDirections || (_teleportProbability >= UnityEngine.Random.value &&
                                !CheckHeroOnFloor()))
                            {
                                SwitchOnTeleportBegin();
                            }
                            else
                            {
                                // Switch path direction end change next room
                                _horDir = -1;
                                // This branch has at least two path rooms, so the previous index
                                // exists.
                                _pathNextRoom = _path[_pathIndex - 1].room;
                                ChangeNextRoom();
                            }
                        }
                    }
                }
                else
                {
                    // Without side paths go until path ends
                    if (_posX > House._houseDesc[_currentRoom]._x + _halfWidth)
                        _pathNextRoom = _currentRoom;
                    else
                    {
                        if (_pathIndex != 0)
                            _pathNextRoom = _path[_pathIndex - 1].room;
                        // If without side paths (only path rooms) then go until path ends
                        else
                        {
                            // Without side paths go until path ends
                            if (!_bothHorDirections || (_teleportProbability >= UnityEngine.Random.value &&
                                !CheckHeroOnFloor()))
                            {
                                SwitchOnTeleportBegin();
                            }
                            else
                            {
                                // Switch path direction end change next room
                                _horDir = 1;
                                _pathNextRoom = _path[_pathIndex + 1].room;
                                ChangeNextRoom();
                            }
                        }
                    }
                }
            }

            // After a possible turn, candles reverse their idle clip to match the new direction.
            if (_enemyType == EnemyCommon.EnemyTypes.CANDLES)
                _animation["idle"].speed = -_horDir;

            // The target is the target room's far edge minus half width, e.g. a room at X 20 with
            // width 6 and half width 0.75 gives 25.25 when walking right. During a teleport start,
            // ±1000 keeps the enemy walking out while it fades.
            if (_behaviour != Behaviours.BH_TELEPORT_BEGIN)
            {
                if (_horDir == 1)
                    _endX = House._houseDesc[_pathNextRoom]._x + House._houseDesc[_pathNextRoom].Width() - _halfWidth;
                else
                    _endX = House._houseDesc[_pathNextRoom]._x + _halfWidth;
            }
            else
            {
                // Supposing endX as infinity for teleport
                if (_horDir == 1)
                    _endX = 1000;
                else
                    _endX = -1000;
            }

            _state = States.AI_HOR_MOVE;
        }
    }

    /// <summary>
    /// Update move along X-axis.
    /// </summary>
    void UpdateHorMove()
    {
        // Mirrors the model each frame so it matches _horDir after any turn.
        if (!_ignoreHorDir)
            _transform.localScale = new Vector3(_horDir, 1, 1);
        // The step is direction × frame time × speed × coefficient, e.g. 1 × 0.02 × 2 × 1.5 =
        // 0.06.
        _posX += _horDir * Time.deltaTime * _moveSpeed * _speedCoef;

        // Change to next room according to coordinate
        if (_posX >= House._houseDesc[_pathNextRoom]._x &&
            _posX <= House._houseDesc[_pathNextRoom]._x + House._houseDesc[_pathNextRoom].Width() && _currentRoom != _pathNextRoom)
        {
            ChangeCurrentRoom(_pathNextRoom);
        }

        // Break light when entering to next floor room
        if (House._enemyBreaksLightOnRoomEnter)
        {
            // The next room's light breaks when the enemy is inside that room or within
            // _breakLightDist of either side. E.g. a room spanning 10 to 16 with a distance of 2
            // breaks from X 8 to 18.
            if (House._houseDesc[_nextRoom]._floor == House._houseDesc[_currentRoom]._floor)
            {
                if ((House._houseDesc[_nextRoom]._x <= _posX &&
                    _posX <= House._houseDesc[_nextRoom]._x + House._houseDesc[_nextRoom].Width() + _breakLightDist) ||
                    (House._houseDesc[_nextRoom]._x - _breakLightDist <= _posX &&
                    _posX <= House._houseDesc[_nextRoom]._x + House._houseDesc[_nextRoom].Width()))
                {
                    if (House._houseDesc[_nextRoom]._lightState != Room.LightStates.BROKEN)
                        RoomLight.BreakLight(_nextRoom, Sounds._soundsSource);
                }
            }
        }
        // An evil enemy on the hero's floor breaks its current room's light when within 1.5 times
        // the contact distance of the hero or within a third of the room width. E.g. with a
        // contact distance of 1 and a width of 9, within 3 units.
        if (_evil && House._houseDesc[_currentRoom]._floor == House._houseDesc[World._hero._currentRoom]._floor)
        {
            if (Mathf.Abs(World._hero._posX - _posX) <= _detectHeroDist * 1.5f ||
                Mathf.Abs(World._hero._posX - _posX) <= House._houseDesc[_currentRoom].Width() * 0.33f)
            {
                if (House._houseDesc[_currentRoom]._lightState != Room.LightStates.BROKEN)
                    RoomLight.BreakLight(_currentRoom, Sounds._soundsSource);
            }
        }

        // Reveals the room's decal in proportion to the distance walked in from the side the enemy
        // entered, capped at the room type's threshold and rounded to steps of 16/256. E.g. with a
        // cap of 0.5, width 8 and 4 units walked: 0.25 gives 256 × 0.25 / 16 = 4, so 64/256 =
        // 0.25.
        if (_enemyType == EnemyCommon.EnemyTypes.FOOTPRINTS && _behaviour != Behaviours.BH_TELEPORT_END)
        {
            float pos;
            if (_horDir == 1)
                pos = _posX - House._houseDesc[_currentRoom]._x;
            else
                pos = House._houseDesc[_currentRoom]._x + House._houseDesc[_currentRoom].Width() - _posX;
            float threshold = pos * EnemyCommon._footprintsThreshold[House._houseDesc[_currentRoom]._type] /
                House._houseDesc[_currentRoom].Width();
            if (threshold > EnemyCommon._footprintsThreshold[House._houseDesc[_currentRoom]._type])
                threshold = EnemyCommon._footprintsThreshold[House._houseDesc[_currentRoom]._type];
            _roomObjects[_currentRoom].material.SetFloat("_Threshold", 16 * Mathf.RoundToInt(256 * threshold / 16) / 256.0f);
        }

        // An overshoot snaps X to the target. Floor walkers then finish, and climbers take their
        // next path step at once.
        if ((_horDir == 1 && _posX > _endX) || (_horDir == -1 && _posX < _endX))
        {
            _posX = _endX;
            if (!_climbLadders)
                _state = States.AI_FINISHED;
            else
                DetectHorVerDirection();
        }
        _transform.position = new Vector3(_posX, _posY, _posZ);
    }
    #endregion

    /* Climb ladders */
    #region Climb ladders
    /// <summary>
    /// Update move along Y-axis.
    /// </summary>
    void UpdateVerMove()
    {
        // The pause at a ladder end must expire before any vertical motion.
        if (_timeBeforeClimb > 0)
        {
            _timeBeforeClimb -= Time.deltaTime;
        }
        else
        {
            // Climb step; the room changes once Y lies within the next room's floor band, from
            // floor × room height to (floor + 1) × room height.
            float pos = _verDir * Time.deltaTime * _moveSpeed * _speedCoef;
            _posY += pos;
            // Change to next room according to coordinate
            if (_posY >= House._houseDesc[_pathNextRoom]._floor * HouseBuilder._roomHeight && _posY <= (House._houseDesc[_pathNextRoom]._floor + 1) * HouseBuilder._roomHeight && _currentRoom != _pathNextRoom)
            {
                ChangeCurrentRoom(_pathNextRoom);
            }

            // Break light when entering to next floor room
            if (House._enemyBreaksLightOnRoomEnter)
            {
                // On a floor change, lights break in the top 0.5 units of the current room:
                // climbing up breaks the next room's light, and climbing down breaks the current
                // room's.
                if ((House._houseDesc[_nextRoom]._floor != House._houseDesc[_currentRoom]._floor) ||
                    (House._houseDesc[_previousRoom]._floor != House._houseDesc[_currentRoom]._floor))
                {
                    float pos2 = House._houseDesc[_currentRoom]._floor * HouseBuilder._roomHeight + HouseBuilder._roomHeight;
                    if (_posY >= pos2 - 0.5f && _posY <= pos2)
                    {
                        if (_verDir == 1)
                        {
                            if (House._houseDesc[_nextRoom]._lightState != Room.LightStates.BROKEN)
                                RoomLight.BreakLight(_nextRoom, Sounds._soundsSource);
                        }
                        else
                        {
                            if (House._houseDesc[_currentRoom]._lightState != Room.LightStates.BROKEN)
                                RoomLight.BreakLight(_currentRoom, Sounds._soundsSource);
                        }
                    }
                }
            }

            // An overshoot snaps Y to the target and takes the next path step; the climb animation
            // restarts only if that step is another climb.
            if ((_verDir == 1 && _posY > _endY) || (_verDir == -1 && _posY < _endY))
            {
                _posY = _endY;
                _transform.position = new Vector3(_posX, _posY, _posZ);
                DetectHorVerDirection();
                // Play animation
                if (_state == States.AI_VER_MOVE)
                    ChangeClimbAnimation();
            }
            else
                _transform.position = new Vector3(_posX, _posY, _posZ);
        }
    }

    /// <summary>
    /// Switch on move to ladder behaviour.
    /// </summary>
    void SwitchOnMoveToLadder()
    {
        // Starts a depth move from the current Z toward ladder depth; the twin also plays its
        // approach clip and sound.
        _moveDepthStart = _posZ;
        _moveDepthTime = 0.0f;
        _endZ = _ladderDepth;
        if (_enemyType == EnemyCommon.EnemyTypes.TWIN)
        {
            _animationName= "approach";
            _animation.CrossFade(_animationName, 0.1f);

            // Play sounds
            Sounds.PlaySingleSound(_audioSource, Sounds._audio["ladder_approach"], _stepVolume);
        }
            
        _state = States.AI_MOVE_TO_LADDER;
    }

    /// <summary>
    /// Update move to ladder behaviour.
    /// </summary>
    void UpdateMoveToLadder()
    {
        _moveDepthTime += Time.deltaTime;
        // Depth moves linearly over _moveDepthTimeConst, e.g. from 1.55 to 0.55 over 0.5 s gives
        // 1.05 at 0.25 s. The exact assignment at the end keeps the equality checks against
        // _ladderDepth working.
        float pos = _moveDepthTime / _moveDepthTimeConst;

        if (pos >= 1.0f)
        {
            _posZ = _ladderDepth;
            _transform.position = new Vector3(_posX, _posY, _posZ);
            DetectHorVerDirection();
            // DetectHorVerDirection has just set _verDir, which the climb animation depends on.
            ChangeClimbAnimation();
        }
        else
        {
            _posZ = _moveDepthStart + (_ladderDepth - _moveDepthStart) * pos;
            _transform.position = new Vector3(_posX, _posY, _posZ);
        }
    }

    /// <summary>
    /// Change climb animation.
    /// </summary>
    void ChangeClimbAnimation()
    {
        // The spider jumps and the twin climbs, each using a clip chosen by _verDir; the twin's
        // climb sound is started as a continuous sound.
        if (_enemyType == EnemyCommon.EnemyTypes.SPIDER)
        {
            if (_verDir == 1)
                _animationName = "jump_up";
            else if (_verDir == -1)
                _animationName = "jump_down";
            _animation.CrossFade(_animationName, 0.5f);
        }
        else if (_enemyType == EnemyCommon.EnemyTypes.TWIN)
        {
            if (_verDir == 1)
                _animationName = "go_up";
            else if (_verDir == -1)
                _animationName = "go_down";
            _animation.CrossFade(_animationName);

            Sounds.PlayContinuousSound(_audioSource, Sounds._audio["ladder_climb"], false, true, _stepVolume);
        }

        // Every climb starts with the type's pause before moving.
        _timeBeforeClimb = _timeBeforeClimbConst;
    }

    /// <summary>
    /// Switch on move to default behaviour.
    /// </summary>
    void SwitchOnMoveToDefault()
    {
        // Reverse of SwitchOnMoveToLadder: depth moves back toward _defaultDepth, the walk clip
        // returns, and step timing restarts for walking.
        _moveDepthStart = _posZ;
        _moveDepthTime = 0.0f;
        _endZ = _defaultDepth;
        
        _animationName = "walk";
        _animation.CrossFade(_animationName, 0.5f);

        // Stop climb sound
        if (_audioSource != null)
            _audioSource.clip = null;

        // Walking step sounds
        _prevStepTime = 0.0f;

        _state = States.AI_MOVE_TO_DEFAULT;
    }

    /// <summary>
    /// Update move to default behaviour.
    /// </summary>
    void UpdateMoveToDefault()
    {
        _moveDepthTime += Time.deltaTime;
        float pos = _moveDepthTime / _moveDepthTimeConst;

        if (pos >= 1.0f)
        {
            _posZ = _defaultDepth;
            _transform.position = new Vector3(_posX, _posY, _posZ);
            // AI_FINISHED is set before the next path step, so it stays finished when the path is
            // done.
            _state = States.AI_FINISHED;
            DetectHorVerDirection();
        }
        else
        {
            _posZ = _moveDepthStart + (_defaultDepth - _moveDepthStart) * pos;
            _transform.position = new Vector3(_posX, _posY, _posZ);
        }
    }
    #endregion

    #region Floor movement extra
    /// <summary>
    /// Switch on STAND behaviour.
    /// </summary>
    void SwitchOnStand()
    {
        // A stand always ends any movement step in progress.
        World._console.AddLog(gameObject.name.ToUpper() + " switched on STAND.");
        _state = States.AI_FINISHED;
        float alpha;
        // In a lit room the prop starts invisible, matching the enemy, which is invisible there
        // too.
        if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON)
            alpha = 0.0f;
        else
            alpha = 1.0f;
        // A value of 0.5 or more shows the looping light-repair prop; a value from 0 to 0.5 shows
        // the looping door-opening prop.
        float t = UnityEngine.Random.value;
        if (t >= 0.5f)
        {
            CreateActionObject("hero_repair", gameObject.name + "_light", _personageObject, alpha);
            _actionObject.animation.wrapMode = WrapMode.Loop;
        }
        else if (t >= 0.0f)
        {
            CreateActionObject("hero_open_door", gameObject.name + "_door", _personageObject, alpha);
            _actionObject.animation.wrapMode = WrapMode.Loop;
        }
        else
        {
            _animationName = "idle";
            _animation.CrossFade(_animationName);
        }
        // Stand time is chosen uniformly between the configured minimum and maximum.
        _standTime = UnityEngine.Random.Range(_standTimeMin, _standTimeMax);
        _behaviour = Behaviours.BH_STAND;
    }

    /// <summary>
    /// Update STAND behaviour.
    /// </summary>
    void UpdateStand()
    {
        if (_standTime > 0.0f)
            _standTime -= Time.deltaTime;
        else
        {
            // When the time runs out, the prop is destroyed, the AI layer is set back to 1, and
            // the enemy returns to wandering.
            if (_actionObject != null)
            {
                Destroy(_actionObject);
                SetAlphaImmediate(Visibility.Layers.LAYER_AI, 1.0f);
            }
            SwitchOnWander();
        }
    }

    /// <summary>
    /// Switch on SWAP behaviour.
    /// </summary>
    void SwitchOnSwap()
    {
        World._console.AddLog(gameObject.name.ToUpper() + " switched on SWAP.");
        _state = States.AI_FINISHED;
        // The swapped twin leaves the enemy list and stays idle.
        EnemyCommon._enemies.Remove(this);
        _animationName = "idle";
        _animation.CrossFade(_animationName);
        _behaviour = Behaviours.BH_SWAP;
    }

	/// <summary>
	/// Switch on death behaviour.
	/// </summary>
	public void SwitchOnDeath()
	{
        // A dying enemy leaves the enemy list at once; the invalid enemy and the ghost switch to
        // their transparent shaders so they can fade.
        EnemyCommon._enemies.Remove(this);
        if (_enemyType == EnemyCommon.EnemyTypes.INVALID || _enemyType == EnemyCommon.EnemyTypes.GHOST)
            OnTransparent();
        _behaviour = Behaviours.BH_DEATH;
        World._console.AddLog(gameObject.name.ToUpper() + " died.");
	}

	/// <summary>
	/// Update death behaviour.
	/// </summary>
	void UpdateDeath()
	{
        // Move from place of catching up to the start of room without animation
        if (!_climbLadders)
            UpdateFloorMovement();
        else if (_state == States.AI_FINISHED)
        {
            // Climb ladders
            _endRoom = _currentRoom;
            // Climbers head for the current room's edge in their walking direction: full width
            // when moving right, 0 when moving left, as a room-relative X. They plan only when at
            // rest.
            if (_horDir == 1)
                _endX = House._houseDesc[_endRoom].Width();
            else
                _endX = 0;
            DefinePath();
            DetectHorVerDirection();
        }

		// The enemy and any footprint decals fade for _deathTime at _deathSpeed per second, and
		// then the object is destroyed, which runs OnDestroy.
		if (_deathTime > 0.0f)
		{
			_deathTime -= Time.deltaTime;
			_transform.position = new Vector3(_posX, _posY, _posZ);
			if (_renderer != null)
			{
				float alpha = _renderer.material.color.a - Time.deltaTime * _deathSpeed;
				SetAlphaImmediate(Visibility.Layers.LAYER_AI, alpha);
			}
            if (_enemyType == EnemyCommon.EnemyTypes.FOOTPRINTS)
            {
                foreach (var item in _roomObjects)
                {
                    float value = item.Value.material.GetFloat("_Opacity");
                    item.Value.material.SetFloat("_Opacity", value - Time.deltaTime * _deathSpeed);
                }
            }
		}
		else
			Destroy(gameObject);
	}
    #endregion

    /// <summary>
    /// Destroy action object.
    /// </summary>
    void OnDestroy()
    {
        // If fear manager holds enemy that will be deleted, stop this manager
        if (EnemyCommon._fearEnemy == this)
            EnemyCommon.StopFearEye();
        // The STAND prop is destroyed along with the enemy.
        Destroy(_actionObject);

        // Footprint decals hang under the shared enemies transform, so they are destroyed here
        // explicitly.
        if (_enemyType == EnemyCommon.EnemyTypes.FOOTPRINTS)
        {
            foreach (var item in _roomObjects)
            {
                Destroy(item.Value.obj);
            }
        }
    }
}
