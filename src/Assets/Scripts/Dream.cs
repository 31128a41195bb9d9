/*
 * Runs one dream scene: a static Play call picks a dream type, hides the previous scene's HUD and
 * creates a GameObject carrying this component, whose Start loads that dream's prefab and sets up
 * its moving parts. Each frame, Update advances time using real (unscaled) seconds, moves from
 * intro to normal, and ends the dream when the music track runs out or on player input, starting a
 * screen darken. Type-specific effects such as blinking, fish, clouds, leaves, sparkles and head
 * turns are driven from UpdateAnimation. Stop restores the previous world state and destroys the
 * dream object, whose OnDestroy removes the loaded image. The static fields carry the chosen type,
 * the pool of unseen dreams and the previous state between these calls.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Dream : BehaviourBase
{
    /// <summary>
    /// INTRO and NORMAL both count down the dream's duration and accept input to break it;
    /// SCREEN_DARKEN means ending has started, and no further countdown or input checks run.
    /// </summary>
    public enum States
	{
		INTRO,
        NORMAL,
        SCREEN_DARKEN
	}
	/// <summary>
	/// Starts as SCREEN_DARKEN so the countdown and input branches stay off until Start switches to
	/// INTRO or NORMAL.
	/// </summary>
	public States _state = States.SCREEN_DARKEN;

    /// <summary>
    /// The integer values 0 to 7 are what _unseenDreams stores and what Play casts back, so the
    /// order of these members fixes which index means which dream.
    /// </summary>
    public enum DreamTypes
	{
		MOON_HORN_BERRIES,
        HEAD_CLOUDS_GEARS,
        PHRENOLOGY,
        CUPOLA_INSCRIPTIONS,
        CUPOLA_FORMULAS,
        COURT,
        HOUSE,
        ANIMALS
	}
    /// <summary>
    /// Computed from the enum, so with eight members this is 8, and ResetOnNewGame and the refill
    /// in Play both cover every member automatically.
    /// </summary>
    public static int _dreamTypesCount = Enum.GetNames(typeof(DreamTypes)).Length;
    /// <summary>
    /// Two less than the number of dream types, giving 6 with the current eight members.
    /// </summary>
    public static int _dreamsCountWin = _dreamTypesCount - 2;
    /// <summary>
    /// Static so that Start on the freshly created component can read the type that Play chose just
    /// before adding it.
    /// </summary>
    private static DreamTypes _dreamType = DreamTypes.MOON_HORN_BERRIES;

    /// <summary>
    /// Set through ShowInterface; nothing else in this class reads it.
    /// </summary>
    public bool _showInterface = true;
    private const float _eyeBlickDelayTimeMin = 5.0f;
    private const float _eyeBlickDelayTimeMax = 10.0f;
    /// <summary>
    /// Blink length in seconds; it is also the value _eyeBlickTime starts with, which marks "no
    /// blink in progress".
    /// </summary>
    private const float _eyeBlickTimeConst = 0.12f;

    /// <summary>
    /// Fish swim horizontally from one edge at plus or minus _fishSwimHorDist to the other, at a
    /// random height within _fishSwimVerDist of the background offset, over _fishSwimTimeConst
    /// seconds.
    /// </summary>
    private const float _fishSwimPosZ = -0.05f;
    private const float _fishSwimDelayMin = 5.0f;
    private const float _fishSwimDelayMax = 7.0f;
    private const float _fishSwimTimeConst = 10.0f;
    private const float _fishSwimHorDist = 10.0f;
    private const float _fishSwimVerDist = 2.0f;
    private const float _fishScaleMin = 0.5f;
    private const float _fishScaleMax = 1.0f;

    /// <summary>
    /// Cloud and leaf timings feed the HOUSE dream; clouds cross from x = 10 to x = -10 in 20
    /// seconds, and leaves drift 6 units left while falling.
    /// </summary>
    private const float _cloudDelayMin = 5.0f;
    private const float _cloudDelayMax = 10.0f; 
    private const float _cloudFlyTimeConst = 20.0f;
    private const float _leafFlyTimeConst = 10.0f;
    private const float _cloudFlyHorDist = 10.0f;
    private const float _cloudFlyVerDist = 3.0f;
    private const float _leafDelayMin = 1.0f;
    private const float _leafDelayMax = 1.25f;
    private const float _leafScaleMin = 0.8f;
    private const float _leafScaleMax = 1.0f;
    private const float _leafFlyHorDist = 6.0f;
    private const float _leafFlyVerDist = 4.5f;
    private const float _leafPosZ = -0.6f;
    private const float _leafDeltaX = 6.0f;

    /// <summary>
    /// Head turns in the ANIMALS dream wait 3 to 7 seconds between swings of up to 20 degrees.
    /// </summary>
    private const float _headRotateDelayMin = 3.0f;
    private const float _headRotateDelayMax = 7.0f;
    private const float _headRotateDegrees = 20.0f;

    /// <summary>
    /// Sparkles in the ANIMALS dream spawn every 0.8 to 1.0 seconds at a random x within plus or
    /// minus 6 and rise or fall vertically over 20 seconds.
    /// </summary>
    private const float _sparkleDelayMin = 0.8f;
    private const float _sparkleDelayMax = 1.0f;
    private const float _sparkleFlyTimeConst = 20.0f;
    private const float _sparkleScaleMin = 0.6f;
    private const float _sparkleScaleMax = 0.8f;
    private const float _sparkleFlyHorDist = 6.0f;
    private const float _sparkleFlyVerDist = 4.5f;
    private const float _sparklePosZ = -0.6f;

    /// <summary>
    /// World state that was active before the dream; Stop restores it.
    /// </summary>
    private static World.States _prevState;

    /// <summary>
    /// Pool of dream type indices not yet shown; ResetOnNewGame must fill it before Play picks
    /// randomly, and Play refills it once it empties.
    /// </summary>
    public static List<int> _unseenDreams;
    public static int _seenDreamsCount;

    public static GameObject _dreamObject;
    /// <summary>
    /// Static handles to the one live dream; Stop destroys _dreamObject and thereby this component.
    /// </summary>
    public static Dream _dreamScript;
    private GameObject _dreamImageObject;
    private Transform _dreamImageTransform;
    /// <summary>
    /// _introTime counts down the intro, _durationTime the remaining dream (the music clip length),
    /// _animationTime is the seconds over which the imported clip plays once.
    /// </summary>
    private float _introTime, _durationTime, _animationTime;
    private float _deltaTime, _updateAnimationTime;
    /// <summary>
    /// Real-time stamp from the previous frame, used to compute _deltaTime independently of
    /// Time.timeScale.
    /// </summary>
    public float _prevRealtimeSinceStartup;

    private Renderer _eyeBlickRenderer;
    private float _eyeBlickDelayTime, _eyeBlickTime;

    private Transform _fishTransform;
    private float _fishSwimDelay;
    private float _fishSwimTime, _fishSwimPosY, _fishSwimBeginPosX, _fishSwimEndPosX;

    private float _cloudDelay, _leafDelay;
    private float _leftLeafPosX, _rightLeafPosX;
    /// <summary>
    /// Last spawned cloud or leaf variant; -1 means none yet, so the first pick is always accepted.
    /// </summary>
    private int _prevCloudType = -1;
    private int _prevLeafType = -1;

    private Transform _giraffeTransform, _ravenTransform;
    private float _giraffeDelay, _ravenDelay;
    private float _giraffeTimePassed, _ravenTimePassed;

    private float _sparkleDelay;

    /// <summary>
    /// Clip state for the prefab's "Take 001" animation; its normalizedTime is set by hand in
    /// UpdateAnimation rather than left to play on its own.
    /// </summary>
    AnimationState _animationState;

    /// <summary>
    /// Clears the seen counter and refills the pool with every type index, e.g. 0 through 7.
    /// </summary>
    public static void ResetOnNewGame()
    {
        _seenDreamsCount = 0;
        _unseenDreams = new List<int>();
        for (int i = 0; i < _dreamTypesCount; i++)
        {
            _unseenDreams.Add(i);
        }
    }

	/// <summary>
	/// A random music box track is played on the main background source, and its clip length
	/// becomes the dream's duration, so each dream lasts exactly one track unless the player breaks
	/// it.
	/// </summary>
	void Start ()
	{
        Sounds.Audio audio = Sounds.GetRandomAudio("music_box");
        _durationTime = audio.clip.length;
		Sounds.PlayContinuousSound(Sounds._mainBgSource, audio);

        if (_dreamType == DreamTypes.MOON_HORN_BERRIES)
        {
            // Each branch instantiates its prefab at the background's vertical offset, rotated 180
            // degrees about Y, and names it "DreamImage"; the image is not parented to this
            // object, so OnDestroy has to remove it explicitly.
            _dreamImageObject = Instantiate(Resources.Load("Dreams/Dream1/dream1"), new Vector3(0, GameCamera._blackBgOffsetY, 0), Quaternion.AngleAxis(180.0f, new Vector3(0, 1, 0))) as GameObject;
            _dreamImageObject.name = "DreamImage";
            _dreamImageTransform = _dreamImageObject.transform;
            //animation
            Swing swing = _dreamImageTransform.FindChild("dream1_moon").gameObject.AddComponent<Swing>();
			swing.Initialize(0.0f, 0.05f, 0.33f, 0.0f, 0.0f);
            swing = _dreamImageTransform.FindChild("dream1_clouds4_1").gameObject.AddComponent<Swing>();
			swing.Initialize(0.1f, 0.1f, 0.25f, 0.1f, 0.0f);
            swing = _dreamImageTransform.FindChild("dream1_clouds4_002").gameObject.AddComponent<Swing>();
			swing.Initialize(0.1f, 0.1f, 0.25f, -0.1f, 0.0f);
            swing = _dreamImageTransform.FindChild("dream1_clouds3_1").gameObject.AddComponent<Swing>();
			swing.Initialize(-0.1f, -0.1f, 0.33f, 0.1f, 0.0f);
            swing = _dreamImageTransform.FindChild("dream1_clouds3_2").gameObject.AddComponent<Swing>();
			swing.Initialize(-0.1f, -0.1f, 0.33f, -0.1f, 0.0f);
            swing = _dreamImageTransform.FindChild("dream1_clouds2").gameObject.AddComponent<Swing>();
			swing.Initialize(0.0f, 0.15f, 0.33f, 0.0f, -0.2f);
            swing = _dreamImageTransform.FindChild("dream1_clouds1").gameObject.AddComponent<Swing>();
			swing.Initialize(-0.2f, -0.2f, 0.33f, 0.0f, -0.2f);

			swing = _dreamImageTransform.FindChild("dream1_horn").gameObject.AddComponent<Swing>();
			swing.Initialize(0.175f, 0.175f, 0.4f, 0.0f, 0.0f);
            swing = _dreamImageTransform.FindChild("dream1_tree").gameObject.AddComponent<Swing>();
			swing.Initialize(-0.175f, -0.175f, 0.4f, 0.0f, 0.0f);
            swing = _dreamImageTransform.FindChild("dream1_bushes").gameObject.AddComponent<Swing>();
			swing.Initialize(0.0f, -0.15f, 0.33f, 0.0f, -0.2f);
            swing = _dreamImageTransform.FindChild("dream1_bushes2_1").gameObject.AddComponent<Swing>();
			swing.Initialize(0.1f, 0.1f, 0.33f, 0.0f, 0.0f);
            swing = _dreamImageTransform.FindChild("dream1_bushes2_2").gameObject.AddComponent<Swing>();
			swing.Initialize(-0.1f, -0.1f, 0.33f, 0.0f, -0.15f);
            swing = _dreamImageTransform.FindChild("dream1_bushes2_3").gameObject.AddComponent<Swing>();
			swing.Initialize(0.1f, 0.1f, 0.33f, 0.0f, 0.0f);
        }
        else if (_dreamType == DreamTypes.HEAD_CLOUDS_GEARS)
        {
            _dreamImageObject = Instantiate(Resources.Load("Dreams/new_man_dream/new_man_dream"), new Vector3(0, GameCamera._blackBgOffsetY, 0), Quaternion.AngleAxis(180.0f, new Vector3(0, 1, 0))) as GameObject;
            _dreamImageObject.name = "DreamImage";
            _dreamImageTransform = _dreamImageObject.transform;

            // The blink sprite gets a frame-animation shader whose playback time is set by hand
            // through _TimePassed in UpdateAnimation; it stays hidden until the first blink.
            _eyeBlickRenderer = _dreamImageTransform.FindChild("new_man_face/new_man_eye_blick").gameObject.renderer;
            _eyeBlickRenderer.material.shader = Shader.Find("Custom/CutoutAnimationX");
            _eyeBlickRenderer.material.SetFloat("_FramesCount", 4);
            _eyeBlickRenderer.material.SetFloat("_FPS", 30);
            _eyeBlickRenderer.material.SetFloat("_BuiltinTime", 0);
            _eyeBlickRenderer.enabled = false;

            //animation
            SelfAxisRotate rotator = _dreamImageTransform.FindChild("new_man_g1").gameObject.AddComponent<SelfAxisRotate>();
            rotator._degreesPerSecond = 12.0f;
            rotator._eulerAngles = Vector3.down;

            rotator = _dreamImageTransform.FindChild("new_man_g2").gameObject.AddComponent<SelfAxisRotate>();
            rotator._degreesPerSecond = 15.0f;
            rotator._eulerAngles = Vector3.down;

            rotator = _dreamImageTransform.FindChild("new_man_g3").gameObject.AddComponent<SelfAxisRotate>();
            rotator._degreesPerSecond = 30.0f;
            rotator._eulerAngles = Vector3.down;

            rotator = _dreamImageTransform.FindChild("new_man_g4").gameObject.AddComponent<SelfAxisRotate>();
            rotator._degreesPerSecond = 15.0f;
            rotator._eulerAngles = Vector3.down;

            rotator = _dreamImageTransform.FindChild("new_man_g5").gameObject.AddComponent<SelfAxisRotate>();
            rotator._degreesPerSecond = 15.0f;
            rotator._eulerAngles = Vector3.down;

            rotator = _dreamImageTransform.FindChild("new_man_g6").gameObject.AddComponent<SelfAxisRotate>();
            rotator._degreesPerSecond = 20.0f;
            rotator._eulerAngles = Vector3.forward;

            //animation
			_animationTime = 5.0f;
            // The first blink waits 5 to 10 seconds; setting _eyeBlickTime to the full blink
            // length marks no blink in progress, so UpdateAnimation starts in its countdown
            // branch.
            _eyeBlickDelayTime = UnityEngine.Random.Range(_eyeBlickDelayTimeMin, _eyeBlickDelayTimeMax);
            _eyeBlickTime = _eyeBlickTimeConst;

            //animation
			PlayAnimation();
        }
        else if(_dreamType == DreamTypes.PHRENOLOGY)
        {
			_dreamImageObject = Instantiate(Resources.Load("Dreams/phrenology_dream/phrenology_dream"), new Vector3(0, GameCamera._blackBgOffsetY, 0), Quaternion.AngleAxis(180.0f, new Vector3(0, 1, 0))) as GameObject;
            _dreamImageObject.name = "DreamImage";

            //animation
            _animationTime = 5.0f;
            PlayAnimation();
        }
        else if (_dreamType == DreamTypes.CUPOLA_INSCRIPTIONS)
        {
			_dreamImageObject = Instantiate(Resources.Load("Dreams/Cupola1/cupol1"), new Vector3(0, GameCamera._blackBgOffsetY, 0), Quaternion.AngleAxis(180.0f, new Vector3(0, 1, 0))) as GameObject;
			_dreamImageObject.name = "DreamImage";

            //animation
            _animationTime = 5.0f;

			_dreamImageTransform = _dreamImageObject.transform;
            // The day sky and night sky layers spin in opposite directions at the same 5 degrees
            // per second.
            GameObject topObject = _dreamImageTransform.Find("cupol1_back/cupol1_sky_day").gameObject;
            SelfAxisRotate rotator = topObject.AddComponent<SelfAxisRotate>();
            rotator._eulerAngles = Vector3.up;
            rotator._degreesPerSecond = 5.0f;

            GameObject bottomObject = _dreamImageTransform.Find("cupol1_back/cupol1_sky_night").gameObject;
            rotator = bottomObject.AddComponent<SelfAxisRotate>();
            rotator._eulerAngles = Vector3.down;
            rotator._degreesPerSecond = 5.0f;

            PlayAnimation();
        }
        else if (_dreamType == DreamTypes.CUPOLA_FORMULAS)
        {
			_dreamImageObject = Instantiate(Resources.Load("Dreams/Cupola2/cupol2"), new Vector3(0, GameCamera._blackBgOffsetY, 0), Quaternion.AngleAxis(180.0f, new Vector3(0, 1, 0))) as GameObject;
			_dreamImageObject.name = "DreamImage";

            //animation
            _animationTime = 5.0f;

			_dreamImageTransform = _dreamImageObject.transform;
            GameObject topObject = _dreamImageTransform.Find("cupol2_back/cupol2_sky_night").gameObject;
            SelfAxisRotate rotator = topObject.AddComponent<SelfAxisRotate>();
            rotator._eulerAngles = Vector3.up;
            rotator._degreesPerSecond = 1.5f;

            PlayAnimation();
        }
        else if (_dreamType == DreamTypes.COURT)
        {
			_dreamImageObject = Instantiate(Resources.Load("Dreams/Court/dvorik"), new Vector3(0, GameCamera._blackBgOffsetY, 0), Quaternion.AngleAxis(180.0f, new Vector3(0, 1, 0))) as GameObject;
            _dreamImageObject.name = "DreamImage";
            _dreamImageTransform = _dreamImageObject.transform;

            //animation
            _animationTime = 5.0f;
            PlayAnimation();
        }
        else if (_dreamType == DreamTypes.HOUSE)
        {
            _dreamImageObject = Instantiate(Resources.Load("Dreams/House/dom_endless"), new Vector3(0, GameCamera._blackBgOffsetY, 0), Quaternion.AngleAxis(180.0f, new Vector3(0, 1, 0))) as GameObject;
            _dreamImageObject.name = "DreamImage";
            _dreamImageTransform = _dreamImageObject.transform;
            // Leaves spawn between x = -4 and x = 10 (6 * 2 / 3 = 4, then 4 + 6), and each drifts
            // 6 units left, so they come to rest between -10 and 4.
            _leftLeafPosX = -_leafDeltaX * 2.0f / 3.0f;
            _rightLeafPosX = _leafDeltaX * 2.0f / 3.0f + _leafFlyHorDist;

            //animation
            _animationTime = 16.67f;
            PlayAnimation();
        }
        else if (_dreamType == DreamTypes.ANIMALS)
        {
            _dreamImageObject = Instantiate(Resources.Load("Dreams/Animals/animals"), new Vector3(0, GameCamera._blackBgOffsetY, 0), Quaternion.AngleAxis(180.0f, new Vector3(0, 1, 0))) as GameObject;
            _dreamImageObject.name = "DreamImage";
			_dreamImageTransform = _dreamImageObject.transform;
            _giraffeTransform = _dreamImageTransform.FindChild("animals_back2/animals_giraffe/animals_giraffe_head");
            _ravenTransform = _dreamImageTransform.FindChild("animals_back2/animals_raven/animals_raven_head");

            //animation
			_animationTime = 5.0f;
            PlayAnimation();

            // Sparkle timing starts here rather than in SwitchOnNormal, and sparkle spawning is
            // not gated on state, so sparkles already appear during the intro.
            _sparkleDelay = UnityEngine.Random.Range(_sparkleDelayMin, _sparkleDelayMax);
        }
        // Initialized after loading so the first frame's _deltaTime excludes the time spent
        // instantiating prefabs.
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;

        //switch on
        if (_dreamType == DreamTypes.MOON_HORN_BERRIES)
        {
            SwitchOnNormal();
        }
        else
        {
            SwitchOnIntro();
        }
	}

	void SwitchOnIntro()
	{
		_state = States.INTRO;

		//animation
		_introTime = 5.0f;
	}
	
	void PlayAnimation()
	{
		// Drives the clip manually: full weight, played once, reset to the start.
		// _updateAnimationTime is zeroed so UpdateAnimation's ratio restarts from 0, which also
		// makes the HOUSE dream loop.
		_animationState = _dreamImageObject.animation["Take 001"];
		_animationState.weight = 1.0f;
		_animationState.blendMode = AnimationBlendMode.Blend;
		_animationState.wrapMode = WrapMode.Once;
		_animationState.normalizedTime = 0.0f;
		_animationState.enabled = true;

		_updateAnimationTime = 0.0f;
	}

	void Update ()
	{	
		// While paused, nothing runs, including the timestamp update.
		if (!_paused)
        {
			_deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
			_prevRealtimeSinceStartup = Time.realtimeSinceStartup;

			// While the console is open or the world is in another state, the timestamp still
			// advances, so no large delta builds up for the next active frame.
			if (!World._console._consoleRunning && World._state == World.States.DREAM)
			{
				if (_state == States.INTRO)
				{
					UpdateIntro();
                }

                // The duration counts down during the intro as well, so the intro is part of the
                // track length.
                if (_state == States.INTRO || _state == States.NORMAL)
                {
					if (_durationTime > 0.0f)
                    {
						_durationTime -= _deltaTime;
					}
                    else
                    {
                        // When the track time is used up, the state switches to SCREEN_DARKEN
                        // before the input checks below, so the same frame cannot also call
                        // BreakDream and start a second darken.
                        World._console.AddLog("DREAM finished.");
                        _state = States.SCREEN_DARKEN;

                        if (House._settingsChangeOnDreamFinish)
                        {
                            House.ChangeSettingsOnDreamFinish();
                        }
                        ScreenDarken.Run(ScreenDarken.Actions.END_DREAM);
                    }
                    
                    if (World._joystickConnected)
                    {
                        // With a joystick connected, only pushing down or pressing Use or Action
                        // breaks the dream; otherwise any key does.
                        if (_state != States.SCREEN_DARKEN && (Input.GetAxis("Vertical") < 0.0f || Input.GetButtonDown("Use") || Input.GetButtonDown("Action")))
						{
							BreakDream();
                        }
                    }
                    else
                    {
                        if (_state != States.SCREEN_DARKEN && Input.anyKeyDown)
                        {
                            BreakDream();
                        }
                    }
                }

                // MOON_HORN_BERRIES is excluded because it has no _animationState for
                // UpdateAnimation to drive.
                if (_dreamType != DreamTypes.MOON_HORN_BERRIES)
                {
                    UpdateAnimation();
                }
            }
        }
	}

    /// <summary>
    /// Counts down the 5-second intro, then calls SwitchOnNormal once, which sets state to NORMAL
    /// so this method stops being called.
    /// </summary>
    void UpdateIntro()
    {
        if (_introTime > 0.0f)
        {
            _introTime -= _deltaTime;
        }
        else
        {
            SwitchOnNormal();
        }
    }

    /// <summary>
    /// Ends the dream early through the same darken action used on natural completion, but without
    /// the House settings change.
    /// </summary>
    void BreakDream()
    {
        World._console.AddLog("DREAM did NOT finished.");
        _state = States.SCREEN_DARKEN;
        ScreenDarken.Run(ScreenDarken.Actions.END_DREAM);
    }
	
	/// <summary>
	/// Starts the effects that only belong to the normal phase: the fish for COURT, first cloud and
	/// leaf for HOUSE, and the head-turn delays for ANIMALS.
	/// </summary>
	void SwitchOnNormal()
    {
        if (_dreamType == DreamTypes.COURT)
        {
            // The fish is parented to the dream image, so it is destroyed along with it; the start
            // position set here is immediately replaced by SetFishRandomValues.
            GameObject fishObject = Instantiate(Resources.Load("Dreams/Court/dvorik_fish")) as GameObject;
            _fishTransform = fishObject.transform;
			_fishTransform.parent = _dreamImageTransform;
            _fishTransform.position = new Vector3(_fishSwimHorDist, GameCamera._blackBgOffsetY, _fishSwimPosZ);
            SetFishRandomValues();
        }
        else if (_dreamType == DreamTypes.HOUSE)
        {
            SetCloudRandomValues();
            SetLeafRandomValues();
        }
        else if (_dreamType == DreamTypes.ANIMALS)
        {
            _giraffeDelay = UnityEngine.Random.Range(_headRotateDelayMin, _headRotateDelayMax);
            _ravenDelay = UnityEngine.Random.Range(_headRotateDelayMin, _headRotateDelayMax);
        }
        _state = States.NORMAL;
    }

    /// <summary>
    /// Prepares one fish pass: a 5 to 7 second wait, a random height and scale, and a 50/50
    /// direction. Right-to-left passes get a negative x scale, which mirrors the sprite; the fish
    /// is placed at its start edge and its swim time reset.
    /// </summary>
    void SetFishRandomValues()
    {
        _fishSwimDelay = UnityEngine.Random.Range(_fishSwimDelayMin, _fishSwimDelayMax);
        _fishSwimPosY = GameCamera._blackBgOffsetY + UnityEngine.Random.Range(-_fishSwimVerDist, _fishSwimVerDist);
        float scaleValue = UnityEngine.Random.Range(_fishScaleMin, _fishScaleMax);

        if (UnityEngine.Random.value >= 0.5f)
        {
            _fishSwimBeginPosX = -_fishSwimHorDist;
            _fishSwimEndPosX = _fishSwimHorDist;
            _fishTransform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);
        }
        else
        {
            _fishSwimBeginPosX = _fishSwimHorDist;
            _fishSwimEndPosX = -_fishSwimHorDist;
            _fishTransform.localScale = new Vector3(-scaleValue, scaleValue, scaleValue);
        }
        _fishTransform.position = new Vector3(_fishSwimBeginPosX, _fishSwimPosY, _fishSwimPosZ);
        _fishSwimTime = 0.0f;
    }

    void SetCloudRandomValues()
    {
        //delay
        _cloudDelay = UnityEngine.Random.Range(_cloudDelayMin, _cloudDelayMax);
        
        //type
        int type = _prevCloudType;
        while (type == _prevCloudType)
        {
            type = UnityEngine.Random.Range(1, 4);
        }
        _prevCloudType = type;
        float posY = GameCamera._blackBgOffsetY + UnityEngine.Random.Range(-_cloudFlyVerDist, _cloudFlyVerDist);

        // 1 of the 3 results puts the cloud at depth -0.1, the other two at -0.5.
        int rndInt = UnityEngine.Random.Range(1, 4);
        float posZ;
        if (rndInt == 1)
        {
            posZ = -0.1f;
        }
        else
        {
            posZ = -0.5f;
        }

        // Clouds are parented to the dream image so they disappear with it; their motion from
        // right to left is handed to InterpolatedMove.
        GameObject cloudObject = Instantiate(Resources.Load("Dreams/House/dom_cloud" + type.ToString(World._culture)), new Vector3(_cloudFlyHorDist, posY, posZ), World._modelRotation) as GameObject;
        cloudObject.transform.parent = _dreamImageTransform;
        InterpolatedMove move = cloudObject.AddComponent<InterpolatedMove>();
        move._moveBeginPosX = _cloudFlyHorDist;
        move._moveEndPosX = -_cloudFlyHorDist;
        move._moveBeginPosY = move._moveEndPosY = posY;
        move._moveBeginPosZ = move._moveEndPosZ = posZ;
        move._moveTimeConst = _cloudFlyTimeConst;
    }

    /// <summary>
    /// Spawns one falling leaf of a variant differing from the previous one, at a random x in the
    /// leaf range and a random scale of 0.8 to 1.0, and schedules the next spawn in 1 to 1.25
    /// seconds.
    /// </summary>
    void SetLeafRandomValues()
    {
        //delay
        _leafDelay = UnityEngine.Random.Range(_leafDelayMin, _leafDelayMax);

        //type
        int type = _prevLeafType;
        while (type == _prevLeafType)
        {
            type = UnityEngine.Random.Range(1, 4);
        }
        _prevLeafType = type;
        float posX = UnityEngine.Random.Range(_leftLeafPosX, _rightLeafPosX);
        float posY = -495.5f;
        float scaleValue = UnityEngine.Random.Range(_leafScaleMin, _leafScaleMax);
        GameObject leafObject = Instantiate(Resources.Load("Dreams/House/dom_leaf" + type.ToString(World._culture)), new Vector3(posX, posY, _leafPosZ), World._modelRotation) as GameObject;
        Transform transform = leafObject.transform;
        transform.parent = _dreamImageTransform;
        transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);

        //animation
        InterpolatedMove move = leafObject.AddComponent<InterpolatedMove>();
        move._moveBeginPosX = posX;
        move._moveEndPosX = posX - _leafFlyHorDist;
        move._moveBeginPosY = posY;
        // The end height is measured from the background offset, and the leaf also moves 6 units
        // left over its 10-second flight.
        move._moveEndPosY = GameCamera._blackBgOffsetY - _leafFlyVerDist;
        move._moveBeginPosZ = move._moveEndPosZ = _leafPosZ;
        move._moveTimeConst = _leafFlyTimeConst;

        SelfAxisRotate rotator = leafObject.AddComponent<SelfAxisRotate>();
        // Range(1, 3) with integers yields 1 or 2, so each leaf spins one way or the other with
        // equal chance.
        int rndInt = UnityEngine.Random.Range(1, 3);
        if (rndInt == 1)
        {
            rotator._eulerAngles = Vector3.down;
        }
        else
        {
            rotator._eulerAngles = Vector3.up;
        }
        rotator._degreesPerSecond = 40.0f;
    }

    /// <summary>
    /// Spawns one sparkle at a random x that then moves only vertically to a point 4.5 below the
    /// background offset, and schedules the next in 0.8 to 1.0 seconds.
    /// </summary>
    void SetSparkleRandomValues()
    {
        //delay
        _sparkleDelay = UnityEngine.Random.Range(_sparkleDelayMin, _sparkleDelayMax);

        float posX = UnityEngine.Random.Range(-_sparkleFlyHorDist, _sparkleFlyHorDist);
        float posY = -495.5f;
        float scaleValue = UnityEngine.Random.Range(_sparkleScaleMin, _sparkleScaleMax);
        GameObject sparkleObject = Instantiate(Resources.Load("Dreams/Animals/a_lights"), new Vector3(posX, posY, _sparklePosZ), Quaternion.identity) as GameObject;
        Transform transform = sparkleObject.transform;
        transform.parent = _dreamImageTransform;
        transform.localScale = new Vector3(scaleValue, scaleValue, scaleValue);

        //animation
        InterpolatedMove move = sparkleObject.AddComponent<InterpolatedMove>();
        move._moveBeginPosX = move._moveEndPosX = posX;
        move._moveBeginPosY = posY;
        move._moveEndPosY = GameCamera._blackBgOffsetY - _sparkleFlyVerDist;
        move._moveBeginPosZ = move._moveEndPosZ = _sparklePosZ;
        move._moveTimeConst = _sparkleFlyTimeConst;
    }
	
    /// <summary>
    /// Advances the manually driven clip, then runs the effect for the current dream type; the
    /// HOUSE and ANIMALS sparkle spawns also run during the intro, since neither is gated on state.
    /// </summary>
    void UpdateAnimation()
    {
		_updateAnimationTime += _deltaTime;

		// The clip position is elapsed time over _animationTime, clamped to 1; for example, 2.5
		// seconds into a 5-second clip gives 0.5. Once it reaches 1, HOUSE restarts it, and the
		// others hold the last frame.
		if (_animationState.normalizedTime < 1.0f)
        {
			float value = _updateAnimationTime / _animationTime;
			if (value < 1.0f)
            {
				_animationState.normalizedTime = value;
			}
            else
            {
				_animationState.normalizedTime = 1.0f;
			}
		}
        else if (_dreamType == DreamTypes.HOUSE)
        {
			PlayAnimation();
		}

        if (_dreamType == DreamTypes.HEAD_CLOUDS_GEARS)
        {
            // Blink cycle: while waiting with no blink in progress, count down and keep the sprite
            // hidden. When the wait ends, reset blink time, draw a new 5 to 10 second wait and
            // show the sprite; the following frames feed elapsed time to the shader until 0.12
            // seconds pass, after which the first branch hides it again.
            if (_eyeBlickDelayTime > 0.0f && _eyeBlickTime >= _eyeBlickTimeConst)
            {
                _eyeBlickDelayTime -= _deltaTime;
                if (_eyeBlickRenderer.enabled)
                {
                    _eyeBlickRenderer.enabled = false;
                }
            }
            else
            {
                if (_eyeBlickTime >= _eyeBlickTimeConst)
                {
                    _eyeBlickTime = 0.0f;
                    _eyeBlickDelayTime = UnityEngine.Random.Range(_eyeBlickDelayTimeMin, _eyeBlickDelayTimeMax);
                    _eyeBlickRenderer.enabled = true;
                }
                else
                {
                    _eyeBlickTime += _deltaTime;
                    _eyeBlickRenderer.material.SetFloat("_TimePassed", _eyeBlickTime);
                }
            }
        }
        else if(_dreamType == DreamTypes.COURT)
        {
            // The fish only moves after the intro, since SwitchOnNormal is where it is created.
            if (_state == States.NORMAL)
            {
                if (_fishSwimDelay > 0.0f)
                {
                    _fishSwimDelay -= _deltaTime;
                }
                else
                {
                    _fishSwimTime += _deltaTime;
                    // Linear interpolation between the edges: for a pass from -10 to 10, after 5
                    // of the 10 seconds value is 0.5 and x = -10 + 20 * 0.5 = 0. At value 1 the
                    // fish is snapped to the end edge and a new pass is prepared.
                    float value = _fishSwimTime / _fishSwimTimeConst;
                    if (value >= 1.0f)
                    {
                        _fishTransform.position = new Vector3(_fishSwimEndPosX, _fishSwimPosY, _fishSwimPosZ);
                        SetFishRandomValues();
                    }
                    else
                    {
                        float newPositionX = _fishSwimBeginPosX + (_fishSwimEndPosX - _fishSwimBeginPosX) * value;
                        _fishTransform.position = new Vector3(newPositionX, _fishSwimPosY, _fishSwimPosZ);
                    }
                }
            }
        }
        else if (_dreamType == DreamTypes.HOUSE)
        {
            // Clouds and leaves run on independent timers; each spawn sets its own next delay.
            if (_cloudDelay > 0.0f)
            {
                _cloudDelay -= _deltaTime;
            }
            else
            {
                SetCloudRandomValues();
            }

            if (_leafDelay > 0.0f)
            {
                _leafDelay -= _deltaTime;
            }
            else
            {
                SetLeafRandomValues();
            }
        }
        else if (_dreamType == DreamTypes.ANIMALS)
        {
            if (_sparkleDelay > 0.0f)
            {
                _sparkleDelay -= _deltaTime;
            }
            else
            {
                SetSparkleRandomValues();
            }

            if (_state == States.NORMAL)
            {
                if (_giraffeDelay > 0.0f)
                {
                    _giraffeDelay -= _deltaTime;
                }
                else
                {
                    // The phase advances at twice real time and the angle is -sin(phase) * 20, so
                    // the head turns negatively to a peak of -20 degrees at phase pi/2 (about 0.79
                    // s) and back. Once the angle is no longer negative, at phase pi (about 1.57
                    // s), a new wait is drawn and the phase reset; the last negative angle applied
                    // stays in place.
                    _giraffeTimePassed += _deltaTime * 2.0f;
                    float angle = -Mathf.Sin(_giraffeTimePassed) * _headRotateDegrees;
                    if (angle < 0.0f)
                    {
                        _giraffeTransform.localRotation = Quaternion.AngleAxis(angle, new Vector3(0, 1, 0));
                    }
                    else
                    {
                        _giraffeDelay = UnityEngine.Random.Range(_headRotateDelayMin, _headRotateDelayMax);
                        _giraffeTimePassed = 0.0f;
                    }
                }

                if (_ravenDelay > 0.0f)
                {
                    _ravenDelay -= _deltaTime;
                }
                else
                {
                    _ravenTimePassed += _deltaTime * 2.0f;
                    // Mirror of the giraffe turn with a positive angle; the raven uses its own
                    // delay, so the two heads move independently.
                    float angle = Mathf.Sin(_ravenTimePassed) * _headRotateDegrees;
                    if (angle > 0.0f)
                    {
                        _ravenTransform.localRotation = Quaternion.AngleAxis(angle, new Vector3(0, 1, 0));
                    }
                    else
                    {
                        _ravenDelay = UnityEngine.Random.Range(_headRotateDelayMin, _headRotateDelayMax);
                        _ravenTimePassed = 0.0f;
                    }
                }
            }
        }
    }

    //interface
    public static void Play(World.States prevState, int type = -1)
    {
        // Hides the HUD of whichever scene the dream was entered from; Stop shows it again.
        _prevState = prevState;

        if (_prevState == World.States.HOUSE)
        {
            House._hud._view = HUD.ViewTypes.NOTHING;
        }
        else if (_prevState == World.States.CORRIDOR)
        { 
            Corridor._hud._view = HUD.ViewTypes.NOTHING;
        }
        else if (_prevState == World.States.FOREST)
        {
            Forest._hud._view = HUD.ViewTypes.NOTHING;
        }

        World._state = World.States.DREAM;

        // With no type given, a random unseen type is drawn and removed from the pool, and an
        // emptied pool is refilled with all types. An explicit type is played without touching the
        // pool.
        if (type == -1)
        {
            int index = UnityEngine.Random.Range(0, _unseenDreams.Count);
            type = _unseenDreams[index];
            _unseenDreams.RemoveAt(index);
            if (_unseenDreams.Count == 0)
            {
                for (int i = 0; i < _dreamTypesCount; i++)
                {
                    _unseenDreams.Add(i);
                }
            }
        }
        _dreamType = (DreamTypes)type;
        World._console.AddLog("Play dream " + _dreamType.ToString() + ".");
        World._gameCamera.SwitchOnBlackBg(true);
        
        // Creating the component here makes its Start read the _dreamType set above, so the type
        // must be assigned before this point.
        _dreamObject = new GameObject("Dream");
        _dreamScript = _dreamObject.AddComponent<Dream>();

        Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["dream_in"]);
        // Counted for every dream played, including ones with an explicit type.
        _seenDreamsCount++;

        World.SetAchievement("YOUR_ACHIEVEMENT_ID_1", 100);
        World.SetAchievement("YOUR_ACHIEVEMENT_ID_2", 0, true);
        World.SetAchievement("YOUR_ACHIEVEMENT_ID_3", 0, true);
    }

    public static void Stop()
    {
        World._console.AddLog("Stop DREAM.");
        // Returning to CORRIDOR also calls Corridor.ChangeCorridor after switching the camera.
        World._state = _prevState;

        if (World._state == World.States.CORRIDOR)
        { 
            Corridor._hud._view = HUD.ViewTypes.ALL;
            World._gameCamera.SwitchOnCorridor();
            Corridor.ChangeCorridor();
        }
        else if (World._state == World.States.FOREST)
        {
            Forest._hud._view = HUD.ViewTypes.ALL;
            World._gameCamera.SwitchOnForest();
        }
        else if (World._state == World.States.HOUSE)
        {
            House._hud._view = HUD.ViewTypes.ALL;
            World._gameCamera.SwitchOnHouse();
        }
        // Queues the "after_dream" phrase one second later, then destroys the dream object; its
        // OnDestroy removes the dream image and everything parented to it.
        TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "after_dream", 1.0f);
        Destroy(_dreamObject);
        World._hero._waitForButtonUp = false;

        if (World._showConsoleHints)
        {
            World._console.AddLog("Hero has seen " + _seenDreamsCount.ToString(World._culture) + " dreams. Unseen dreams count is " + _unseenDreams.Count.ToString(World._culture) + ".");
        }
    }
    
	public void ShowInterface(bool show)
	{
		_showInterface = show;
    }

    /// <summary>
    /// The dream image was instantiated at the root, not under this object, so it is destroyed here
    /// explicitly; fish, clouds, leaves and sparkles are its children and go with it.
    /// </summary>
    void OnDestroy()
    {
        Destroy(_dreamImageObject);
    }
}
