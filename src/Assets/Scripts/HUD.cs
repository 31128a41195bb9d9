/*
 * Draws and drives the in-game overlay: a pulsing clock, full-screen sanity roots, a headache bar,
 * tutorial icons and text, subtitles, a diary page and on-screen touch buttons. A SwitchOn method
 * sets the private scene state and loads the textures and materials that scene uses. Update then
 * recomputes per-frame values for that scene and OnGUI draws it; DAWN, DREAM and MAIN_MENU have no
 * branch in either, so nothing is drawn for them. Screen-dependent sizes come from the base-class
 * scale factors and are rebuilt in UpdateSizes. Touch buttons span two callbacks: OnHouseGUI marks
 * which icons are showing, and the next Update turns touches that begin on those icons into public
 * pressed flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUD : GUIBase
{
    /// <summary>
    /// Which scene the overlay serves. Only HOUSE, DIARY, CORRIDOR and FOREST have update or
    /// drawing code in this class.
    /// </summary>
    private enum States
    {
        HOUSE,
        DIARY,
        DAWN,
        CORRIDOR,
        FOREST,
        DREAM,
        MAIN_MENU
    }

    /// <summary>
    /// How much of the scene overlay is shown. ALL draws everything, BOTTOM keeps only subtitles
    /// and tutorial text, and NOTHING hides those as well. ChangeViewType steps through the members
    /// in declared order.
    /// </summary>
    public enum ViewTypes
    {
        NOTHING,
        BOTTOM,
        ALL
    }

    /// <summary>
    /// Layout distances in pixels at the reference resolution. UpdateSizes multiplies them by
    /// _scaleY to get the working offsets declared further down.
    /// </summary>
    private const float _originalScreenLeftOffsetX = 20.0f;
    private const float _originalScreenRightOffsetX = 250.0f;
    private const float _originalScreenTopOffset1 = 20.0f;
    private const float _originalScreenTopOffset2 = 60.0f;
    private const float _originalScreenTopOffset3 = 100.0f;
    private const float _originalScreenTopOffset4 = 140.0f;
    /// <summary>
    /// Distance from the screen bottom to the bottom of subtitle or tutorial text, one constant per
    /// scene. All three are 50 reference pixels.
    /// </summary>
    private const float _screenBottomOffsetHouse = 50.0f;
    private const float _screenBottomOffsetForest = 50.0f;
    private const float _screenBottomOffsetCorridor = 50.0f;

	/// <summary>
	/// Subtitle and tutorial text box width at the reference resolution, scaled by _scaleX in
	/// UpdateSizes.
	/// </summary>
	private const float _originalSubtitlesWidth = 1600.0f;

    /// <summary>
    /// Diary page and text box sizes at the reference resolution. UpdateDiary scales them by
    /// _scaleY and centres both on screen.
    /// </summary>
    private const float _originalDiaryPageWidth = 1200.0f;
    private const float _originalDiaryPageHeight = 900.0f;
    private const float _originalDiaryTextWidth = 960.0f;
    private const float _originalDiaryTextHeight = 700.0f;

    /// <summary>
    /// Level time above which the clock starts to pulse. Pulse strength ramps linearly from 0 at
    /// 0.85 to 1 at level time 1.0.
    /// </summary>
    private const float _clockPulseUpThreshold = 0.85f;
    /// <summary>
    /// Durations in seconds of one clock-decrease fade. The short one is used when
    /// ShowClockDecrease gets a rate of exactly 1, the long one for any other rate.
    /// </summary>
    private const float _showClockDecreaseTimeShortConst = 0.25f;
    private const float _showClockDecreaseTimeLongConst = 0.83f;

    /// <summary>
    /// Camera zoom coefficient at which the headache bar appears on house level 1. From there on
    /// its opacity follows the zoom value.
    /// </summary>
    private const float _bukaBarCoefZ = 0.2f;

    /// <summary>
    /// Seconds each of the two pinch-tutorial frames stays on screen before they swap.
    /// </summary>
    private const float _pinchGestureTimeConst = 1.0f;


    private States _state;
    /// <summary>
    /// Number of ViewTypes members, which is 3. ChangeViewType uses it to wrap the view cycle back
    /// to NOTHING.
    /// </summary>
    public static int _viewTypesCount = Enum.GetNames(typeof(ViewTypes)).Length;
    public ViewTypes _view = ViewTypes.ALL;
    
	private float _screenLeftOffsetX;
    private float _screenRightOffsetX;
    private float _screenTopOffset1;
    private float _screenTopOffset2;
    private float _screenTopOffset3;
	private float _screenTopOffset4;
	/// <summary>
	/// Starts at the house value. Each SwitchOn for house, corridor or forest sets it to that
	/// scene's constant before any text is positioned.
	/// </summary>
	private float _originalScreenBottomOffset = _screenBottomOffsetHouse;

    private float _subtitlesWidth;
    private float _subtitlesX;
    private float _subtitlesY;
	private float _tutorialY;

    /// <summary>
    /// Real-time stamps from the previous step of the clock-decrease fade and of the pinch
    /// animation. realtimeSinceStartup is independent of Time.timeScale, so both animations advance
    /// by wall-clock time.
    /// </summary>
    private float _prevRealtimeSinceStartup;
    private float _prevPinchRealtimeSinceStartup;

    /** Diary **********************/
    private Texture2D _diaryPageTexture;
    private float _diaryPageWidth;
    private float _diaryPageHeight;
    private float _diaryTextWidth;
    private float _diaryTextHeight;
    private float _diaryPageX;
    private float _diaryPageY;
    private float _diaryTextX;
    private float _diaryTextY;

    /** House ***********************/
    private Texture2D _clockBaseTexture;
	private Texture2D _clockGradientTexture;
    private Texture2D _clockHairTexture;
    private Texture2D _shortArrowTexture;
    private Texture2D _longArrowTexture;
    private Material _clockMaterial;
	/// <summary>
	/// _clockPos is the top-left of the clock textures and _clockPivot the point the clock pulses
	/// and its hands turn around. _arrowPos is the top-left shared by both hand textures. All are
	/// GUI pixels set per texture set in SwitchOnHouse.
	/// </summary>
	private Vector2 _clockPos;
    private Vector2 _clockOffset;
    private Vector2 _clockPivot;
	private Vector2 _clockScale;
	private Vector2 _inverseClockScale;
    private Vector2 _arrowPos;
    private Vector2 _arrowOffset;
    /// <summary>
    /// Hand angles in degrees for GUIUtility.RotateAroundPivot. _inverseArrowAngle is minus their
    /// sum and undoes both rotations once the hands are drawn.
    /// </summary>
    private float _shortArrowAngle;
    private float _longArrowAngle;
	private float _inverseArrowAngle;
    /// <summary>
    /// Running phase of the clock pulse sine wave. UpdateClockBar advances it at a rate that
    /// depends on winding state and level time.
    /// </summary>
    private float _clockPhase;

    private Texture2D _insanityRootsTexture;
    public Material _insanityRootsMaterial;
    /// <summary>
    /// Material the house uses to draw the roots texture. Its threshold and red tint animate in
    /// UpdateHouse after ShowClockDecrease starts a fade.
    /// </summary>
    private Material _clockDecreaseMaterial;
    /// <summary>
    /// Fade state shared by ShowClockDecrease and UpdateHouse: a running flag, elapsed time, total
    /// duration, and the rate and red-light values interpolated from Begin to End.
    /// </summary>
    private bool _showClockDecrease = false;
    private float _showClockDecreaseTime;
    private float _showClockDecreaseTimeConst;
    private float _clockDecreaseRateBegin;
    private float _clockDecreaseRateEnd;
    private float _clockDecreaseLightBegin;
    private float _clockDecreaseLightEnd;

    /// <summary>
    /// Headache bar texture and gradient material, with the bar's left edge and size in screen
    /// pixels. The texture stays null until LoadBukaBar finds enough home visits.
    /// </summary>
    private Texture2D _bukaBarTexture;
    public Material _bukaBarMaterial;    
    private float _bukaBarOffsetX;
    private float _bukaBarWidth;
    private float _bukaBarHeight;

    /// <summary>
    /// Icon per tutorial type; a type missing from the dictionary shows no icon. SwitchOnHouse
    /// fills it and SwitchOnForest empties it.
    /// </summary>
    private Dictionary<Tutorial.TutorialTypes, Texture2D> _tutorialTextures;
    private Tutorial.TutorialTypes _tutorial = Tutorial.TutorialTypes.NONE;
    /// <summary>
    /// Sand clock layers. With full shaders one material fills the icon by threshold. With
    /// simplified shaders the up and down gradients are drawn through two cutout materials.
    /// </summary>
    private Texture2D _sandClockGradientUp;
	private Texture2D _sandClockGradientDown;
    public Material _sandClockMaterial;
	public Material _sandClockMaterialDown;
	/// <summary>
	/// Top-left of the tutorial icon in GUI pixels, written by CalculateTutorialIconPos.
	/// </summary>
	private Vector3 _tutorialIconPos;
    private Texture2D _tutorialSwipeTexture;
    private Texture2D _tutorialPinch1Texture;
    private Texture2D _tutorialPinch2Texture;
    /// <summary>
    /// Seconds left before the pinch frames swap, and which of the two frames is currently showing.
    /// </summary>
    private float _pinchGestureTime;
    private bool _pinch1Gesture;	

    private Texture2D _pauseIcon;
    private Texture2D _ladderUpIcon;
    private Texture2D _ladderUpActiveIcon;
    private Texture2D _ladderDownIcon;
    private Texture2D _ladderDownActiveIcon;
    private Texture2D _doorIcon;
    private Texture2D _doorActiveIcon;
    private Texture2D _hideIcon;
    private Texture2D _hideActiveIcon;
    /// <summary>
    /// Gap in reference pixels between touch icons and the screen edges, and between stacked icons.
    /// </summary>
    private Vector2 _controlIconPos = new Vector2(10.0f, 10.0f);
    /// <summary>
    /// Extra shift for the lower touch icons: 28 pixels for small buttons and 56 for big ones. It
    /// pushes the ladder icons right and down and the hide icon down.
    /// </summary>
    private Vector2 _controlIconOffset;
    /// <summary>
    /// Screen rectangles for the touch icons. They are drawn by OnHouseGUI and hit-tested by the
    /// tap methods.
    /// </summary>
    public Rect _pauseIconRect;
    public Rect _ladderUpIconRect;
    public Rect _ladderDownIconRect;
    public Rect _doorIconRect;
    public Rect _hideIconRect;
    /// <summary>
    /// Set during each GUI pass when the matching icon is drawn as tappable. TapOnControlIcons only
    /// accepts a tap on an icon whose flag is on.
    /// </summary>
    public bool _ladderUpIconOn;
    public bool _ladderDownIconOn;
    public bool _openDoorIconOn;
    public bool _breakOpeningDoorIconOn;
    public bool _hideIconOn;
    /// <summary>
    /// Cleared on every TapOnControlIcons call, then set when a touch begins on a tappable icon in
    /// that frame.
    /// </summary>
    public bool _ladderUpIconPressed;
    public bool _ladderDownIconPressed;
    public bool _openDoorIconPressed;
    public bool _breakOpeningDoorIconPressed;
    public bool _hideIconPressed;

    /// <summary>
    /// Runs the base-class scale update once before any Update or OnGUI of this component.
    /// </summary>
    private void Awake()
    {
        UpdateScale();
    }

    private void Update()
    {
        // Runs first so the per-scene updates below use the current scale values.
        UpdateScale();

        if (_state == States.HOUSE)
        {
            UpdateHouse();
        }

        if (_state == States.DIARY)
        {
            UpdateDiary();
        }

        // The headache bar and pause-tap handling are shared by the three playable scenes. The bar
        // is skipped until LoadBukaBar has loaded its texture.
        if (_state == States.HOUSE || _state == States.CORRIDOR || _state == States.FOREST)
        {
            if (_bukaBarTexture != null)
            {
                UpdateBukaBar();
            }

            if (World._mobile)
            {
                TapOnPauseIcon();
            }
        }
    }

    /// <summary>
    /// Recomputes the layout values that depend on screen size, using the base scale factors.
    /// Vertical and edge offsets use _scaleY, so they follow screen height, while subtitle width
    /// follows _scaleX.
    /// </summary>
    protected override void UpdateSizes()
    {
        World._styles[World.Styles.LABELS].RecalcSize();        

        _screenLeftOffsetX = _originalScreenLeftOffsetX * _scaleY;
        _screenRightOffsetX = _originalScreenRightOffsetX * _scaleY;
        _screenTopOffset1 = _originalScreenTopOffset1 * _scaleY;
        _screenTopOffset2 = _originalScreenTopOffset2 * _scaleY;
        _screenTopOffset3 = _originalScreenTopOffset3 * _scaleY;
        _screenTopOffset4 = _originalScreenTopOffset4 * _scaleY;

        _subtitlesWidth = _originalSubtitlesWidth * _scaleX;
        _subtitlesX = _screenCenterX - _subtitlesWidth / 2.0f;
        // Text is anchored at its bottom: its top is the screen height minus the bottom offset
        // minus the wrapped text height. On a 1080-pixel screen with _scaleY 1 and 80 pixels of
        // text, the top is 1080 − 50 − 80 = 950.
        if (Hero._speaking)
        {
            float height = World._styles[World.Styles.SUBTITLES].style.CalcHeight(new GUIContent(World._hero._spokenText), _subtitlesWidth);
            _subtitlesY = Screen.height - _originalScreenBottomOffset * _scaleY - height;
        }
		// Tutorial text uses the same bottom anchoring. SetTutorial computes it again whenever the
		// tutorial changes.
		if (_tutorial != Tutorial.TutorialTypes.NONE)
		{			
			float height = World._styles[World.Styles.TUTORIAL].style.CalcHeight(new GUIContent(Tutorial._tutorials[_tutorial].text), _subtitlesWidth);
			_tutorialY = Screen.height - _originalScreenBottomOffset * _scaleY - height;
		}

        // Width follows _scaleX and height keeps the texture's aspect ratio. A 512×64 texture at
        // _scaleX 1.5 becomes 768×96, centred horizontally.
        if (_bukaBarTexture != null)
        {
            _bukaBarWidth = _bukaBarTexture.width * _scaleX;
            _bukaBarHeight = _bukaBarWidth * _bukaBarTexture.height / _bukaBarTexture.width;
            _bukaBarOffsetX = _screenCenterX - _bukaBarWidth / 2.0f;
        }

        // Touch rectangles are rebuilt only for touch play without a joystick. Otherwise the
        // rectangles from the SwitchOn methods stay as they were. Gaps are scaled here, but icon
        // sizes stay at texture size.
        if (World._mobile && !World._joystickConnected)
        {            
            if (_pauseIcon != null)
            {
                _pauseIconRect = new Rect(Screen.width - _pauseIcon.width - _controlIconPos.x * _scaleY, _controlIconPos.y * _scaleY, 
                    _pauseIcon.width, _pauseIcon.height);                  
            }
            if (World._state == World.States.HOUSE)
            {
                // SwitchOnHouse loads the four house icons together, so checking that ladder down
                // is loaded stands in for all four.
                if (_ladderDownIcon != null)
                {
                    // Ladder icons sit at the bottom-right, with ladder up stacked one gap above
                    // ladder down. Hide and door mirror them at the bottom-left. On 1920×1080 with
                    // _scaleY 1, 200-pixel icons and offset 56, ladder down lands at (1766, 926)
                    // and ladder up at y = 926 − 200 − 10 = 716.
                    _ladderDownIconRect = new Rect(Screen.width - _ladderDownIcon.width - _controlIconPos.x * _scaleY + _controlIconOffset.x * _scaleY,
                        Screen.height - _ladderDownIcon.height - _controlIconPos.y * _scaleY + _controlIconOffset.y * _scaleY,
                        _ladderDownIcon.width, _ladderDownIcon.height);
                    _ladderUpIconRect = new Rect(Screen.width - _ladderUpIcon.width - _controlIconPos.x * _scaleY + _controlIconOffset.x * _scaleY, 
                        _ladderDownIconRect.y - _ladderUpIcon.height - _controlIconPos.y * _scaleY,
                        _ladderUpIcon.width, _ladderUpIcon.height);
                    _hideIconRect = new Rect(_controlIconPos.x * _scaleY,
                        Screen.height - _hideIcon.height - _controlIconPos.y * _scaleY + _controlIconOffset.y * _scaleY,
                        _hideIcon.width, _hideIcon.height);
                    _doorIconRect = new Rect(_controlIconPos.x * _scaleY, 
                        _hideIconRect.y - _doorIcon.height - _controlIconPos.y * _scaleY, 
                        _doorIcon.width, _doorIcon.height);
                }
            }
        }
    }

    /// <summary>
    /// Dispatches drawing to the current scene. OnGUI can run several times per frame for different
    /// event types, which is why the full-screen Graphics.DrawTexture calls check for a repaint
    /// event first.
    /// </summary>
    private void OnGUI()
    {
        if (_state == States.HOUSE)
        {
            OnHouseGUI();
        }

        if (_state == States.DIARY)
        {
            OnDiaryGUI();
        }

        if (_state == States.CORRIDOR)
        {
            OnCorridorGUI();
        }

        if (_state == States.FOREST)
        {
            OnForestGUI();
        }
    }

    /// <summary>
    /// Loads the full-screen roots texture and creates its gradient material with threshold 1.1. In
    /// the house it also creates _clockDecreaseMaterial from the same shader, so _state must
    /// already be HOUSE when the house calls it.
    /// </summary>
    private void LoadSanityBar()
    {
        _insanityRootsTexture = Resources.Load("Interface/Bars/forest_roots_tex") as Texture2D;
        Shader shader = Shader.Find("Custom/Bars/BarGradientBlack");
        _insanityRootsMaterial = new Material(shader);
        _insanityRootsMaterial.SetFloat("_Threshold", 1.1f);

        if (_state == States.HOUSE)
        {
            _clockDecreaseMaterial = new Material(shader);
            _clockDecreaseMaterial.SetFloat("_Threshold", 1.1f);
        }
    }
    
    /// <summary>
    /// Loads the headache bar only after enough home visits; before that _bukaBarTexture stays
    /// null. On house level 1 the bar starts fully transparent and UpdateBukaBar fades it in with
    /// camera zoom. In every other case it starts opaque.
    /// </summary>
    private void LoadBukaBar()
    {
        if (House._visitHomeCount >= Buka._bukaAppearsAfterVisitHomeCount)
        {            
            _bukaBarTexture = Resources.Load("Interface/Bars/headache_tex") as Texture2D;
            // This first size uses screen width over the reference width. UpdateSizes later
            // recomputes it from _scaleX.
            _bukaBarWidth = _bukaBarTexture.width * (float)Screen.width / _originalScreenWidth;
            _bukaBarHeight = _bukaBarWidth * _bukaBarTexture.height / _bukaBarTexture.width;
            _bukaBarOffsetX = _screenCenterX - _bukaBarWidth / 2.0f;
            Shader shader = Shader.Find("Custom/Bars/BarGradientAlpha");
            _bukaBarMaterial = new Material(shader);
            if (_state == States.HOUSE && House._level == 1 )
            {
                _bukaBarMaterial.SetFloat("_Opacity", 0.0f);
            }
            else
            {
                _bukaBarMaterial.SetFloat("_Opacity", 1.0f);
            }
            _bukaBarMaterial.SetFloat("_Threshold", Buka._bukaMovementRate);
        }        
    }

    /// <summary>
    /// Enters the house scene and always resets the view to ALL. With loadObjects false only the
    /// state and view change, and the textures, materials and rectangles loaded earlier stay in
    /// use.
    /// </summary>
    public void SwitchOnHouse(bool loadObjects = true)
    {
        _state = States.HOUSE;
        _view = ViewTypes.ALL;

        if (loadObjects)
        {
            // Clock
            if (Screen.width < 1280)
            {
                if (World._mobile)
                {
                    _clockPos = new Vector2(-20.0f, -15.0f);
                    _clockOffset = new Vector2(119.0f, 116.0f);
                    _arrowOffset = new Vector2(_clockOffset.x - 48, _clockOffset.y - 48);
                    // Simplified-shader builds load the _smpl variants of the base and gradient
                    // textures. The hair and hand textures are the same either way.
                    if (!World._simplifiedShaders)
                    {
                        _clockBaseTexture = Resources.Load("Interface/Bars/Clock/head_clock_bl_m") as Texture2D;
                        _clockGradientTexture = Resources.Load("Interface/Bars/Clock/head_clock_fa_m") as Texture2D;
                    }
                    else
                    {
                        _clockBaseTexture = Resources.Load("Interface/Bars/Clock/head_clock_bl_m_smpl") as Texture2D;
                        _clockGradientTexture = Resources.Load("Interface/Bars/Clock/head_clock_fa_m_smpl") as Texture2D;
                    }
                    _clockHairTexture = Resources.Load("Interface/Bars/Clock/head_clock_tl_m") as Texture2D;
                    _shortArrowTexture = Resources.Load("Interface/Bars/Clock/head_clock_arrow_s_m") as Texture2D;
                    _longArrowTexture = Resources.Load("Interface/Bars/Clock/head_clock_arrow_b_m") as Texture2D;
                }
                else
                {
                    _clockPos = new Vector2(-5.0f, 0.0f);
                    _clockOffset = new Vector2(79.0f, 77.0f);
                    _arrowOffset = new Vector2(_clockOffset.x - 32, _clockOffset.y - 32);
                    if (!World._simplifiedShaders)
                    {
                        _clockBaseTexture = Resources.Load("Interface/Bars/Clock/head_clock_bl_s") as Texture2D;
                        _clockGradientTexture = Resources.Load("Interface/Bars/Clock/head_clock_fa_s") as Texture2D;
                    }
                    else
                    {
                        _clockBaseTexture = Resources.Load("Interface/Bars/Clock/head_clock_bl_s_smpl") as Texture2D;
                        _clockGradientTexture = Resources.Load("Interface/Bars/Clock/head_clock_fa_s_smpl") as Texture2D;
                    }
                    _clockHairTexture = Resources.Load("Interface/Bars/Clock/head_clock_tl_s") as Texture2D;
                    _shortArrowTexture = Resources.Load("Interface/Bars/Clock/head_clock_arrow_s_s") as Texture2D;
                    _longArrowTexture = Resources.Load("Interface/Bars/Clock/head_clock_arrow_b_s") as Texture2D;
                }
            }
            else
            {
                _clockPos = new Vector2(-25.0f, -20.0f);
                _clockOffset = new Vector2(158.0f, 154.0f);
                _arrowOffset = new Vector2(_clockOffset.x - 64, _clockOffset.y - 64);
                if (!World._simplifiedShaders)
                {
                    _clockBaseTexture = Resources.Load("Interface/Bars/Clock/head_clock_bl") as Texture2D;
                    _clockGradientTexture = Resources.Load("Interface/Bars/Clock/head_clock_fa") as Texture2D;
                }
                else
                {
                    _clockBaseTexture = Resources.Load("Interface/Bars/Clock/head_clock_bl_smpl") as Texture2D;
                    _clockGradientTexture = Resources.Load("Interface/Bars/Clock/head_clock_fa_smpl") as Texture2D;
                }
                _clockHairTexture = Resources.Load("Interface/Bars/Clock/head_clock_tl") as Texture2D;
                _shortArrowTexture = Resources.Load("Interface/Bars/Clock/head_clock_arrow_s") as Texture2D;
                _longArrowTexture = Resources.Load("Interface/Bars/Clock/head_clock_arrow_b") as Texture2D;
            }
            // Both hand textures share one top-left, placed relative to the clock's top-left.
            _arrowPos = new Vector2(_clockPos.x + _arrowOffset.x, _clockPos.y + _arrowOffset.y);
            // The full shader blends base and gradient by threshold. The simplified path uses an
            // alpha cutout on the base texture alone, and OnHouseGUI draws the gradient texture
            // beneath it as a separate layer.
            if (!World._simplifiedShaders)
            {
                Shader shader = Shader.Find("Custom/Bars/Clock");
                _clockMaterial = new Material(shader);
                _clockMaterial.SetTexture("_MainTex", _clockBaseTexture);
                _clockMaterial.SetTexture("_GradientTex", _clockGradientTexture);
            }
            else
            {
                Shader shader = Shader.Find("Unlit/Transparent Cutout");
                _clockMaterial = new Material(shader);
                _clockMaterial.SetTexture("_MainTex", _clockBaseTexture);
            }
            // Pivot for pulsing and hand rotation, offset from the clock's top-left by the
            // set-specific amount.
            _clockPivot = new Vector2(_clockPos.x + _clockOffset.x, _clockPos.y + _clockOffset.y);

            // Insanity bars
            LoadSanityBar();
            LoadBukaBar();

            // Tutorial
            _tutorialTextures = new Dictionary<Tutorial.TutorialTypes, Texture2D>();
            _tutorialTextures[Tutorial.TutorialTypes.OPEN_DOOR] = Resources.Load("Interface/Tutorial/open_door_icon") as Texture2D;
            _tutorialTextures[Tutorial.TutorialTypes.REPAIR_LIGHT] = _tutorialTextures[Tutorial.TutorialTypes.TURN_ON_LIGHT] = Resources.Load("Interface/Tutorial/lamp_icon") as Texture2D;
			_tutorialTextures[Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS] = _tutorialTextures[Tutorial.TutorialTypes.INTERIOR] = _tutorialTextures[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS] = Resources.Load("Interface/Tutorial/sand_clock") as Texture2D;
            _tutorialTextures[Tutorial.TutorialTypes.HIDE] = Resources.Load("Interface/Tutorial/hide_icon") as Texture2D;
			// Full shaders fill the sand clock through a threshold that starts at 0. Simplified
			// shaders stack two cutout layers, up and down sand, with cutoffs 0.05 and 0.95, and
			// OnHouseGUI draws the clock frame over them.
			if (!World._simplifiedShaders)
			{
				_sandClockMaterial = new Material(Shader.Find("Custom/SandClock"));
				Texture2D gradientTexture = Resources.Load("Interface/Tutorial/sand_clock_sand") as Texture2D;
				_sandClockMaterial.SetTexture("_MainTex", _tutorialTextures[Tutorial.TutorialTypes.INTERIOR]);
				_sandClockMaterial.SetTexture("_GradientTex", gradientTexture);
				_sandClockMaterial.SetFloat("_Threshold", 0.0f);
			}
			else
			{                
                _sandClockGradientUp = Resources.Load("Interface/Tutorial/sand_clock_sand_up") as Texture2D;
                _sandClockGradientDown = Resources.Load("Interface/Tutorial/sand_clock_sand_down") as Texture2D;
                _sandClockMaterial = new Material(Shader.Find("Unlit/Transparent Cutout"));
                _sandClockMaterial.SetTexture("_MainTex", _sandClockGradientUp);
                _sandClockMaterial.SetFloat("_Cutoff", 0.05f);
                _sandClockMaterialDown = new Material(Shader.Find("Unlit/Transparent Cutout"));
                _sandClockMaterialDown.SetTexture("_MainTex", _sandClockGradientDown);
                _sandClockMaterialDown.SetFloat("_Cutoff", 0.95f);
			}
            // Diary
            _diaryPageTexture = Resources.Load("Interface/Diary/diary_page1") as Texture2D;

            // Controls
            _ladderUpIconOn = _ladderDownIconOn = _openDoorIconOn = _breakOpeningDoorIconOn = _hideIconOn = false;
            _ladderUpIconPressed = _ladderDownIconPressed = _openDoorIconPressed = _breakOpeningDoorIconPressed = _hideIconPressed = false;
            if (World._mobile)
            {
                string nameModif = "mobile_buttons/";
                // The button set depends on screen width. Up to 1280 pixels uses small buttons
                // with a 28-pixel shift; wider screens use big ones with 56.
                if (Screen.width <= 1280)
                {
                    nameModif += "small/";
                    _controlIconOffset = new Vector2(28, 28);
                }
                else
                {
                    nameModif += "big/";
                    _controlIconOffset = new Vector2(56, 56);
                }
                _pauseIcon = Resources.Load("Interface/Controls/pause") as Texture2D;
                _ladderDownIcon = Resources.Load("Interface/Controls/" + nameModif + "icon_down") as Texture2D;
                _ladderUpIcon = Resources.Load("Interface/Controls/" + nameModif + "icon_up") as Texture2D;
                _doorIcon = Resources.Load("Interface/Controls/" + nameModif + "icon_door") as Texture2D;
                _hideIcon = Resources.Load("Interface/Controls/" + nameModif + "icon_hide") as Texture2D;
                _ladderDownActiveIcon = Resources.Load("Interface/Controls/" + nameModif + "icon_down_on") as Texture2D;
                _ladderUpActiveIcon = Resources.Load("Interface/Controls/" + nameModif + "icon_up_on") as Texture2D;
                _doorActiveIcon = Resources.Load("Interface/Controls/" + nameModif + "icon_door_on") as Texture2D;
                _hideActiveIcon = Resources.Load("Interface/Controls/" + nameModif + "icon_hide_on") as Texture2D;
                // These first rectangles use unscaled gaps. UpdateSizes rebuilds them with _scaleY
                // while in the house on touch play without a joystick.
                _pauseIconRect = new Rect(Screen.width - _pauseIcon.width - _controlIconPos.x, _controlIconPos.y,
                        _pauseIcon.width, _pauseIcon.height);
                _ladderDownIconRect = new Rect(Screen.width - _ladderDownIcon.width - _controlIconPos.x + _controlIconOffset.x,
                        Screen.height - _ladderDownIcon.height - _controlIconPos.y + _controlIconOffset.y,
                        _ladderDownIcon.width, _ladderDownIcon.height);
                _ladderUpIconRect = new Rect(Screen.width - _ladderUpIcon.width - _controlIconPos.x + _controlIconOffset.x,
                        _ladderDownIconRect.y - _ladderUpIcon.height - _controlIconPos.y, 
                        _ladderUpIcon.width, _ladderUpIcon.height);
                _hideIconRect = new Rect(_controlIconPos.x,
                        Screen.height - _hideIcon.height - _controlIconPos.y + _controlIconOffset.y,
                        _hideIcon.width, _hideIcon.height);
                _doorIconRect = new Rect(_controlIconPos.x, 
                        _hideIconRect.y - _doorIcon.height - _controlIconPos.y, 
                        _doorIcon.width, _doorIcon.height);
                _tutorialSwipeTexture = Resources.Load("Interface/Tutorial/swipe") as Texture2D;
                _tutorialPinch1Texture = Resources.Load("Interface/Tutorial/pinch1") as Texture2D;
                _tutorialPinch2Texture = Resources.Load("Interface/Tutorial/pinch2") as Texture2D;
            }

            // Bottom anchoring for subtitles and tutorial text in the house.
            _originalScreenBottomOffset = _screenBottomOffsetHouse;

            // Drops any fade left from an earlier visit.
            _showClockDecrease = false;
        }
    }

    /// <summary>
    /// Resets the house overlay for a new run without reloading assets, so SwitchOnHouse with
    /// loading must have run before. The pulse restarts at phase 0 and both roots materials return
    /// to threshold 1.1. The tutorial is cleared, and the headache bar is loaded if the visit count
    /// has reached its threshold since the last load.
    /// </summary>
    public void RefreshOnHouse()
    {
        _view = ViewTypes.ALL;
        
        _clockPhase = 0.0f;
        // The cleared scale is overwritten by UpdateClockBar on the next line.
        _clockScale = new Vector2();
        UpdateClockBar();

        _insanityRootsMaterial.SetFloat("_Threshold", 1.1f);
        _clockDecreaseMaterial.SetFloat("_Threshold", 1.1f);

        UnsetTutorial();

        if (House._visitHomeCount >= Buka._bukaAppearsAfterVisitHomeCount && _bukaBarTexture == null)
        {
            LoadBukaBar();
        }
    }

    /// <summary>
    /// Per-frame house work: refresh text styles and the clock, advance any clock-decrease fade,
    /// then place tutorial icons and read touch buttons when the camera is fully zoomed in.
    /// </summary>
    private void UpdateHouse()
    {
        World._styles[World.Styles.SUBTITLES].RecalcSize();
		World._styles[World.Styles.TUTORIAL].RecalcSize();
        UpdateClockBar();       
        // Advances the clock-decrease fade by real time. Below fraction 1 it interpolates rate and
        // red light between Begin and End. At 1, a rising fade turns into a falling one back to 0,
        // and a falling one stops. With Begin 0, End 0.5 and the 0.83 s duration, after 0.415 s
        // the rate is 0.25 and the threshold is 1.1 − 0.275 = 0.825.
        if (_showClockDecrease)
        {
            float deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
            _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
            _showClockDecreaseTime += deltaTime;
            float passedFraction = _showClockDecreaseTime / _showClockDecreaseTimeConst;
            float realClockDecreaseRate = 0.0f;
            float lightEffect = 0.0f;
            if (passedFraction >= 1.0f)
            {
                realClockDecreaseRate = _clockDecreaseRateEnd;
                lightEffect = _clockDecreaseLightEnd;
                if (_clockDecreaseRateEnd > _clockDecreaseRateBegin)
                {
                    _showClockDecreaseTime = 0.0f;
                    _clockDecreaseRateBegin = _clockDecreaseRateEnd;
                    _clockDecreaseRateEnd = 0.0f;
                    _clockDecreaseLightBegin = _clockDecreaseLightEnd;
                    _clockDecreaseLightEnd = 0.0f;
                }
                else if (_clockDecreaseRateBegin > _clockDecreaseRateEnd)
                {
                    _showClockDecrease = false;
                }
            }
            else
            {
                realClockDecreaseRate = _clockDecreaseRateBegin + (_clockDecreaseRateEnd - _clockDecreaseRateBegin) * passedFraction;
                lightEffect = _clockDecreaseLightBegin + (_clockDecreaseLightEnd - _clockDecreaseLightBegin) * passedFraction;
            }
            // The threshold maps rate 0 to 1.1 and rate 1 to 0. ShowClockDecrease inverts this
            // formula to read the current rate back from the material.
            _clockDecreaseMaterial.SetFloat("_Threshold", 1.1f - realClockDecreaseRate * 1.1f);
            _clockDecreaseMaterial.SetVector("_ResultColor", new Vector4(lightEffect, 0.0f, 0.0f, 1.0f));
        }

        // Tutorial icons and touch buttons only work when the camera is at its minimum Z and the
        // game is not paused. OnHouseGUI applies the same test before drawing them.
        if (World._gameCamera._posZ == GameCamera._minZ && !World._gamePaused)
        {
            // On mobile, repairing a light positions the sand clock icon even when no progress
            // tutorial is set.
            if (World._mobile && World._hero._repairingLight)
            {
                CalculateTutorialIconPos(Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS);
            }
            else if (_tutorialTextures.ContainsKey(_tutorial))
            {
                CalculateTutorialIconPos(_tutorial);
            }

            if (World._mobile && !World._joystickConnected)
            {
                // Reads taps against the icon flags set by the most recent OnGUI pass.
                TapOnControlIcons();
                // Counts down real elapsed time each frame. When the countdown runs out it
                // restarts at 1 s and flips the frame, so the two pinch frames alternate every
                // second.
                if (_tutorial == Tutorial.TutorialTypes.MOBILE_ZOOM_OUT)
                {
					float deltaTime = Time.realtimeSinceStartup - _prevPinchRealtimeSinceStartup;
					_prevPinchRealtimeSinceStartup = Time.realtimeSinceStartup;
                    if (_pinchGestureTime > 0.0f)
                    {
                        _pinchGestureTime -= deltaTime;
                    }
                    else
                    {
                        _pinchGestureTime = _pinchGestureTimeConst;
                        _pinch1Gesture = !_pinch1Gesture;
                    }
                }
            }
        }
        // Runs on every house frame, whether or not icons are currently drawn.
        Tutorial.UpdateIcons();
    }

    /// <summary>
    /// Computes the clock's pulse scale, hand angles and fill threshold from House._levelTime,
    /// which these formulas treat as running from 0 to 1.
    /// </summary>
    private void UpdateClockBar()
    {
        // Clock scale
        float coef;
		// While winding or when level time runs backwards, the clock wobbles at a constant half
		// strength; the backwards case runs at half the speed. Otherwise speed grows with level
		// time, and strength ramps in past the threshold. At level time 0.9, coef = (0.9 − 0.85) /
		// 0.15 ≈ 0.33, so the scale swings by about ±1.7%.
		if (World._hero._clockWindUp != null)
		{		
			_clockPhase += 3.1415f * Time.deltaTime * 5.0f;
			coef = 0.5f;
		}
		else if (House._levelTimeSpeed >= 0.0f)
		{
			_clockPhase += 3.1415f * Time.deltaTime * House._levelTime * 5.0f;
            coef = House._levelTime > _clockPulseUpThreshold ? (House._levelTime - _clockPulseUpThreshold) / (1.0f - _clockPulseUpThreshold) : 0.0f;
		}
		else
		{
			_clockPhase += 3.1415f * Time.deltaTime * 2.5f;
			coef = 0.5f;
		}
		// X and Y use sines one radian apart, so the clock wobbles instead of growing evenly. The
		// inverse scale is kept so the wobble can be undone after drawing.
		_clockScale.x = 1.0f + 0.05f * coef * Mathf.Sin(_clockPhase);
		_clockScale.y = 1.0f + 0.05f * coef * Mathf.Sin(_clockPhase + 1.0f);
		_inverseClockScale = new Vector2(1.0f / _clockScale.x, 1.0f / _clockScale.y);
		
        // Arrows angle
        _shortArrowAngle = 360 * House._levelTime - 150.0f;
        _longArrowAngle = 360 * (House._levelTime * 60.0f);
		_inverseArrowAngle = -_longArrowAngle - _shortArrowAngle;
		
        // Clock gradient layer
		if (!World._simplifiedShaders)
		{
			_clockMaterial.SetFloat("_Threshold", 1.0f - House._levelTime);
		}
		else
		{
            float time = House._levelTime;
            if (time > 0.99f) time = 0.99f;
            _clockMaterial.SetFloat("_Cutoff", 1.0f - time);
		}
    }

    /// <summary>
    /// Draws the house overlay. With view ALL it draws debug labels, touch icons, roots, headache
    /// bar, clock and tutorial icons and hints. Tutorial text and subtitles are drawn for every
    /// view, and their helpers apply their own view check.
    /// </summary>
    private void OnHouseGUI()
    {
        if (_view == ViewTypes.ALL)
        {   
            if (World._developmentBuild)
            {
	            GUI.Label(new Rect(Screen.width - _screenRightOffsetX, _screenTopOffset1, 100.0f, World._styles[World.Styles.LABELS].style.fontSize),
	                "Level: " + House._level.ToString(World._culture), World._styles[World.Styles.LABELS].style);
	            GUI.Label(new Rect(Screen.width - _screenRightOffsetX, _screenTopOffset2, 100.0f, World._styles[World.Styles.LABELS].style.fontSize),
	                "Visit home: " + House._visitHomeCount.ToString(World._culture), World._styles[World.Styles.LABELS].style);
	            GUI.Label(new Rect(Screen.width - _screenRightOffsetX, _screenTopOffset3, 100.0f, World._styles[World.Styles.LABELS].style.fontSize),
	                "Time: " + Mathf.Floor(House._houseTime) + " s", World._styles[World.Styles.LABELS].style);
	            GUI.Label(new Rect(Screen.width - _screenRightOffsetX, _screenTopOffset4, 100.0f, World._styles[World.Styles.LABELS].style.fontSize),
	                "Insanity: " + Mathf.RoundToInt(World._hero._insanity * 100.0f), World._styles[World.Styles.LABELS].style);
            }

            // Flags are cleared on every GUI event and set again only for icons drawn as tappable,
            // so an icon hidden this pass stops accepting taps.
            _ladderUpIconOn = _ladderDownIconOn = _openDoorIconOn = _breakOpeningDoorIconOn = _hideIconOn = false;
            if (World._mobile && World._gameInputEnabled && !World._joystickConnected)
            {                
                GUI.DrawTexture(_pauseIconRect, _pauseIcon);
                if (World._buttonsEnabled)
                {
                    // Each control shows its normal icon when the action is available and its
                    // active icon while the hero is already doing it. Only a normal icon sets a
                    // tappable flag, except the door: its active icon sets the flag for breaking
                    // off the opening.
                    if (World._hero._upLadderIsNear)
                    {
                        GUI.DrawTexture(_ladderUpIconRect, _ladderUpIcon);                        
                        _ladderUpIconOn = true;
                    }
                    else if (World._hero._verDir == 1)
                    {
                        if (World._hero._state == Hero.States.MOVE_TO_LADDER || World._hero._state == Hero.States.CLIMB_LADDER ||
                            World._hero._state == Hero.States.MOVE_TO_NORMAL)
                        {
                            GUI.DrawTexture(_ladderUpIconRect, _ladderUpActiveIcon);
                        }
                    }
                    if (World._hero._downLadderIsNear)
                    {
                        GUI.DrawTexture(_ladderDownIconRect, _ladderDownIcon);                        
                        _ladderDownIconOn = true;
                    }
                    else if (World._hero._verDir == -1)
                    {
                        if (World._hero._state == Hero.States.MOVE_TO_LADDER || World._hero._state == Hero.States.CLIMB_LADDER ||
                            World._hero._state == Hero.States.MOVE_TO_NORMAL)
                        {
                            GUI.DrawTexture(_ladderDownIconRect, _ladderDownActiveIcon);
                        }
                    }
                    // The door icon is tappable to open when _closedDoorIsNear is non-zero and
                    // _openingDoor is −1. While a door is opening, the same rectangle switches to
                    // the break-off action.
                    if (World._hero._closedDoorIsNear != 0 && World._hero._openingDoor == -1)
                    {
                        GUI.DrawTexture(_doorIconRect, _doorIcon);                        
                        _openDoorIconOn = true;
                    }
                    else if (World._hero._openingDoor != -1)
                    {
                        GUI.DrawTexture(_doorIconRect, _doorActiveIcon);                        
                        _breakOpeningDoorIconOn = true;
                    }
                    if (World._hero._hidePlaceIsNear)
                    {
                        GUI.DrawTexture(_hideIconRect, _hideIcon);                        
                        _hideIconOn = true;
                    }
                    else if (World._hero._state == Hero.States.HIDE || World._hero._state == Hero.States.BEGIN_HIDE ||
                         World._hero._state == Hero.States.END_HIDE)
                    {
                        GUI.DrawTexture(_hideIconRect, _hideActiveIcon);                        
                    }
                }
            }

            // In the house the roots are drawn with _clockDecreaseMaterial, not
            // _insanityRootsMaterial, so how much of them shows follows the clock-decrease fade.
            if (Event.current.type.Equals(EventType.repaint))
            {
                Graphics.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), 
                    _insanityRootsTexture, _clockDecreaseMaterial);
            }
            // On level 1 the headache bar waits until the camera zoom coefficient reaches 0.2. On
            // other levels it is always drawn.
            if (House._level != 1 || (House._level == 1 && World._gameCamera._coefZ >= _bukaBarCoefZ))
            {
                ShowBukaBar();
            }            

            // GUIUtility pivot calls change GUI.matrix cumulatively: scale for the pulse, then
            // rotate by the short angle, then by the long angle on top. The closing rotate by
            // minus their sum and the inverse scale undo them in reverse order, so later drawing
            // is untransformed.
            GUIUtility.ScaleAroundPivot(_clockScale, _clockPivot);
            // Simplified shaders draw the gradient as a plain layer behind the cutout base.
            if (World._simplifiedShaders)
            {
                Graphics.DrawTexture(new Rect(_clockPos.x, _clockPos.y, _clockGradientTexture.width, _clockGradientTexture.height), _clockGradientTexture);
            }
            Graphics.DrawTexture(new Rect(_clockPos.x, _clockPos.y, _clockBaseTexture.width, _clockBaseTexture.height), _clockBaseTexture, _clockMaterial);
            Graphics.DrawTexture(new Rect(_clockPos.x, _clockPos.y, _clockHairTexture.width, _clockHairTexture.height), _clockHairTexture);
            GUIUtility.RotateAroundPivot(_shortArrowAngle, _clockPivot);
            Graphics.DrawTexture(new Rect(_arrowPos.x, _arrowPos.y, _shortArrowTexture.width, _shortArrowTexture.height), _shortArrowTexture);
            // This rotation stacks on the short hand's, so the long hand's total angle is the sum
            // of both angles.
            GUIUtility.RotateAroundPivot(_longArrowAngle, _clockPivot);
			Graphics.DrawTexture(new Rect(_arrowPos.x, _arrowPos.y, _longArrowTexture.width, _longArrowTexture.height), _longArrowTexture);
			GUIUtility.RotateAroundPivot(_inverseArrowAngle, _clockPivot);
			GUIUtility.ScaleAroundPivot(_inverseClockScale, _clockPivot);			
		
            if (World._gameCamera._posZ == GameCamera._minZ && !World._gamePaused)            
            {
                if (_tutorialTextures.ContainsKey(_tutorial))
                {
                    // Progress tutorials show the animated sand clock. On mobile, repair-light
                    // progress is drawn by the hero-repairing branch below instead. Every progress
                    // type takes its size from the REPAIR_LIGHT_PROGRESS entry.
                    if (_tutorial == Tutorial.TutorialTypes.INTERIOR || 
                        (!World._mobile && _tutorial == Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS) || _tutorial == Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS)
                    {
						// Sand layers go through their cutout materials first, then the clock
						// frame is drawn over them with GUI.DrawTexture.
						if (World._simplifiedShaders)
						{
							Graphics.DrawTexture(new Rect(_tutorialIconPos.x, _tutorialIconPos.y, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.x, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.y),
								_sandClockGradientUp, _sandClockMaterial);
							Graphics.DrawTexture(new Rect(_tutorialIconPos.x, _tutorialIconPos.y, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.x, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.y),
								_sandClockGradientDown, _sandClockMaterialDown);
							GUI.DrawTexture(new Rect(_tutorialIconPos.x, _tutorialIconPos.y, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.x, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.y),
								_tutorialTextures[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS]);
						}
						else
						{
							Graphics.DrawTexture(new Rect(_tutorialIconPos.x, _tutorialIconPos.y, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.x, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.y),
								_tutorialTextures[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS], _sandClockMaterial);
						}
                    }
                    else
                    {                    
                        GUI.DrawTexture(new Rect(_tutorialIconPos.x, _tutorialIconPos.y, Tutorial._tutorials[_tutorial].iconSize.x, Tutorial._tutorials[_tutorial].iconSize.y), 
                            _tutorialTextures[_tutorial]);
                    }
                }
                // On mobile, the repair progress icon follows the hero's repair state rather than
                // the tutorial setting. Gesture hints below are only for play without a joystick.
                if (World._mobile)
                {
                    if (World._hero._repairingLight)
                    {
						if (World._simplifiedShaders)
						{
							Graphics.DrawTexture(new Rect(_tutorialIconPos.x, _tutorialIconPos.y, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.x, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.y),
								_sandClockGradientUp, _sandClockMaterial);
							Graphics.DrawTexture(new Rect(_tutorialIconPos.x, _tutorialIconPos.y, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.x, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.y),
								_sandClockGradientDown, _sandClockMaterialDown);
							GUI.DrawTexture(new Rect(_tutorialIconPos.x, _tutorialIconPos.y, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.x, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.y),
								_tutorialTextures[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS]);
						}
						else
						{
							Graphics.DrawTexture(new Rect(_tutorialIconPos.x, _tutorialIconPos.y, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.x, Tutorial._tutorials[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS].iconSize.y),
								_tutorialTextures[Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS], _sandClockMaterial);
						}
                    }
                    if (!World._joystickConnected)
                    {
                        // Gesture hints scale with screen height relative to the reference height.
                        float coef = Screen.height / _originalScreenHeight;
                        if (_tutorial == Tutorial.TutorialTypes.REPAIR_LIGHT || _tutorial == Tutorial.TutorialTypes.TURN_ON_LIGHT)
                        {
                            // Hint timing: with freq 0.5, the fractional part of 0.5·t repeats
                            // every 2 s and becomes an angle from 0 to 2π. The hint is drawn only
                            // in the first half, one second on and one off. posY moves from 0.4 of
                            // screen height at angle 0 to 1.1 at π.
                            float freq = 0.5f;
                            float timerValue = (freq * Time.realtimeSinceStartup - (int)(freq * Time.realtimeSinceStartup)) * 2.0f * Mathf.PI;
                            if (timerValue < Mathf.PI)
                            {
                                float texHeight = coef * _tutorialSwipeTexture.height;
                                float texWidth = coef * _tutorialSwipeTexture.width;
                                float posX = Screen.width - texWidth;
                                float posY = Screen.height / 2.0f * (1.5f - 0.7f * Mathf.Cos(timerValue));
                                // The rect starts at the right edge with a negative width, which
                                // mirrors the swipe texture horizontally, flush with the right
                                // edge of the screen.
                                GUI.DrawTexture(new Rect(posX + texWidth, posY - texHeight / 2.0f, -texWidth, texHeight), _tutorialSwipeTexture);
                            }
                        }
                        if (_tutorial == Tutorial.TutorialTypes.MOBILE_LADDER_UP || _tutorial == Tutorial.TutorialTypes.MOBILE_LADDER_DOWN)
                        {                            
                            // dirCoef −1 reverses the sweep for ladder up, so the hint moves from
                            // 1.1 up to 0.4 of screen height. It is placed just left of a point
                            // projected slightly right of the hero.
                            float dirCoef = _tutorial == Tutorial.TutorialTypes.MOBILE_LADDER_UP ? -1 : 1;
                            float freq = 0.5f;
                            float timerValue = (freq * Time.realtimeSinceStartup - (int)(freq * Time.realtimeSinceStartup)) * 2.0f * Mathf.PI;
                            if (timerValue < Mathf.PI)
                            {
                                float texHeight = coef * _tutorialSwipeTexture.height;
                                float texWidth = coef * _tutorialSwipeTexture.width;
                                Vector3 iconCellPos = World._gameCamera._camera.WorldToScreenPoint(new Vector3(World._hero._posX + 0.65f, World._hero._posY, 1.45f));
                                float posX = iconCellPos.x - texWidth * 0.9f;
                                float posY = Screen.height / 2.0f * (1.5f - dirCoef * 0.7f * Mathf.Cos(timerValue));
                                GUI.DrawTexture(new Rect(posX, posY - texHeight / 2.0f, texWidth, texHeight), _tutorialSwipeTexture);
                            }
                        }
                        // The pinch hint sits mirrored at the right edge, centred vertically. It
                        // alternates between the two frames as UpdateHouse flips _pinch1Gesture.
                        if (_tutorial == Tutorial.TutorialTypes.MOBILE_ZOOM_OUT)
                        {
                            float texHeight = coef * _tutorialPinch1Texture.height;
                            float texWidth = coef * _tutorialPinch1Texture.width;
                            float posX = Screen.width - texWidth;
                            float posY = Screen.height / 2.0f - texHeight / 2.0f;
                            if (_pinch1Gesture)
                            {
                                GUI.DrawTexture(new Rect(posX + texWidth, posY, -texWidth, texHeight), _tutorialPinch1Texture);
                            }
                            else
                            {
                                GUI.DrawTexture(new Rect(posX + texWidth, posY, -texWidth, texHeight), _tutorialPinch2Texture);
                            }
                        }
                    }
                }
            }
        }

        ShowTutorialText();
        ShowSubtitles();
    }

    /// <summary>
    /// Computes the diary layout at once, so the first OnGUI pass after the switch has valid sizes.
    /// </summary>
    public void SwitchOnDiary()
    {
        _state = States.DIARY;

        UpdateDiary();
    }

    /// <summary>
    /// The page and text box are scaled by _scaleY and centred. The text box leaves a margin of 120
    /// by 100 reference pixels inside the page: (1200 − 960) / 2 and (900 − 700) / 2.
    /// </summary>
    private void UpdateDiary()
    {
        World._styles[World.Styles.DIARY].RecalcSize();

        _diaryPageWidth = _scaleY * _originalDiaryPageWidth;
        _diaryPageHeight = _scaleY * _originalDiaryPageHeight;
        _diaryTextWidth = _scaleY * _originalDiaryTextWidth;
        _diaryTextHeight = _scaleY * _originalDiaryTextHeight;
        _diaryPageX = _screenCenterX - _diaryPageWidth / 2.0f;
        _diaryPageY = _screenCenterY - _diaryPageHeight / 2.0f;
        _diaryTextX = _screenCenterX - _diaryTextWidth / 2.0f;
        _diaryTextY = _screenCenterY - _diaryTextHeight / 2.0f;
    }

    /// <summary>
    /// The diary page is drawn whatever the view type is.
    /// </summary>
    private void OnDiaryGUI()
    {
        GUI.DrawTexture(new Rect(_diaryPageX, _diaryPageY, _diaryPageWidth, _diaryPageHeight), _diaryPageTexture);
        GUI.Label(new Rect(_diaryTextX, _diaryTextY, _diaryTextWidth, _diaryTextHeight), Diary._diaryScript._pageText, World._styles[World.Styles.DIARY].style);
    }

    /// <summary>
    /// Only changes state. Neither Update nor OnGUI has a DAWN branch, so nothing is drawn.
    /// </summary>
    public void SwitchOnDawn()
    {
        _state = States.DAWN;
    }

    /// <summary>
    /// Loads the bars and pause icon for the corridor. Because _state is CORRIDOR here,
    /// LoadSanityBar does not create the clock-decrease material, and the corridor draws its roots
    /// with _insanityRootsMaterial.
    /// </summary>
    public void SwitchOnCorridor()
    {
        _state = States.CORRIDOR;
        _view = ViewTypes.ALL;

        // Insanity bar
        LoadSanityBar();

        // Buka
        LoadBukaBar();

        _originalScreenBottomOffset = _screenBottomOffsetCorridor;

        // Controls
        if (World._mobile)
        {         
            _pauseIcon = Resources.Load("Interface/Controls/pause") as Texture2D;
            _pauseIconRect = new Rect(Screen.width - _pauseIcon.width - _controlIconPos.x, _controlIconPos.y,
                    _pauseIcon.width, _pauseIcon.height);
        }
    }

    /// <summary>
    /// Corridor overlay: developer labels, the pause icon, roots and headache bar under view ALL,
    /// and subtitles for ALL or BOTTOM.
    /// </summary>
    private void OnCorridorGUI()
    {
        if (_view == ViewTypes.ALL)
        {
            if (World._developer)
            {            
                GUI.Label(new Rect(Screen.width - _screenRightOffsetX, _screenTopOffset2, 100.0f, World._styles[World.Styles.LABELS].style.fontSize),
                    "Time: " + Mathf.Floor(Corridor._corridorTime) + " s", World._styles[World.Styles.LABELS].style);
                GUI.Label(new Rect(_screenLeftOffsetX, _screenTopOffset2, 100.0f, World._styles[World.Styles.LABELS].style.fontSize),
                    "Insanity: " + Mathf.RoundToInt(World._hero._insanity * 100.0f), World._styles[World.Styles.LABELS].style);
            }
            if (World._mobile && World._gameInputEnabled && !World._joystickConnected)
            {
                // Controls
                GUI.DrawTexture(_pauseIconRect, _pauseIcon);
            }
            ShowSanityBar();
            ShowBukaBar();
        }

        ShowSubtitles();
    }

    /// <summary>
    /// Loads the forest overlay. During credits the bars are neither loaded nor drawn. The icon
    /// dictionary is emptied, so forest tutorials show text only.
    /// </summary>
    public void SwitchOnForest()
    {
        _state = States.FOREST;
        _view = ViewTypes.ALL;

        // Insanity bar
        if (!Forest._credits)
        {
            LoadSanityBar();

            // Buka
            LoadBukaBar();
        }

        // Tutorial
        _tutorialTextures = new Dictionary<Tutorial.TutorialTypes, Texture2D>();
        UnsetTutorial();

        _originalScreenBottomOffset = _screenBottomOffsetForest;

        // Controls
        if (World._mobile)
        {            
            _pauseIcon = Resources.Load("Interface/Controls/pause") as Texture2D;
            _pauseIconRect = new Rect(Screen.width - _pauseIcon.width - _controlIconPos.x, _controlIconPos.y,
                    _pauseIcon.width, _pauseIcon.height);
        }
    }

    /// <summary>
    /// Forest overlay. It follows the corridor layout, and also draws tutorial text.
    /// </summary>
    private void OnForestGUI()
    {
        if (_view == ViewTypes.ALL)
        {
            if (World._developer)
            {
                GUI.Label(new Rect(Screen.width - _screenRightOffsetX, _screenTopOffset2, 100.0f, World._styles[World.Styles.LABELS].style.fontSize),
                    "Time: " + Mathf.Floor(Forest._forestTime) + " s", World._styles[World.Styles.LABELS].style);
                GUI.Label(new Rect(_screenLeftOffsetX, _screenTopOffset2, 100.0f, World._styles[World.Styles.LABELS].style.fontSize),
                    "Insanity: " + Mathf.RoundToInt(World._hero._insanity * 100.0f), World._styles[World.Styles.LABELS].style);
            }
            if (World._mobile && World._gameInputEnabled && !World._joystickConnected)
            {
                // Controls
                GUI.DrawTexture(_pauseIconRect, _pauseIcon);
            }
            if (!Forest._credits)
            {
                ShowSanityBar();
                ShowBukaBar();
            }
        }

        ShowTutorialText();
        ShowSubtitles();
    }
    
    /// <summary>
    /// Scales the movement rate by 1.1/0.9, so a rate of 0.9 gives threshold 1.1. On house level 1,
    /// opacity tracks the camera zoom once it reaches 0.2, so it starts from that value.
    /// </summary>
    private void UpdateBukaBar()
    {
        if (House._visitHomeCount >= Buka._bukaAppearsAfterVisitHomeCount)
        {
            if (_state == States.HOUSE && House._level == 1 && World._gameCamera._coefZ >= _bukaBarCoefZ)
            {
                _bukaBarMaterial.SetFloat("_Opacity", World._gameCamera._coefZ);
            }
            _bukaBarMaterial.SetFloat("_Threshold", Buka._bukaMovementRate * 1.1f / 0.9f);
        }
    }

    /// <summary>
    /// Starts a fade from the currently displayed state, read back from the material, so a fade
    /// that is interrupted continues from where it is. It only starts when the new rate is above
    /// the displayed one. From threshold 1.1 the begin rate is 0, so a call with 0.5 rises to 0.5
    /// over 0.83 s with red light 0.2, and UpdateHouse then fades it back to 0.
    /// </summary>
    public void ShowClockDecrease(float clockDecreaseRate)
    {
        _clockDecreaseRateBegin = 1.0f - _clockDecreaseMaterial.GetFloat("_Threshold") / 1.1f;
        _clockDecreaseLightBegin = _clockDecreaseMaterial.GetVector("_ResultColor").x;
        if (_clockDecreaseRateBegin < clockDecreaseRate)
        {
            _clockDecreaseRateEnd = clockDecreaseRate;
            _clockDecreaseLightEnd = 0.2f;
            _showClockDecrease = true;
            _showClockDecreaseTime = 0.0f;
            if (clockDecreaseRate == 1.0f)
            {
                _showClockDecreaseTimeConst = _showClockDecreaseTimeShortConst;
            }
            else
            {
                _showClockDecreaseTimeConst = _showClockDecreaseTimeLongConst;
            }
            // Resets the time stamp so the first fade step does not count time that passed before
            // this call.
            _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Only changes state; no update or drawing code exists for DREAM.
    /// </summary>
    public void SwitchOnDream()
    {
        _state = States.DREAM;
    }

    /// <summary>
    /// Only changes state; no update or drawing code exists for MAIN_MENU.
    /// </summary>
    public void SwitchOnMainMenu()
    {
        _state = States.MAIN_MENU;
    }

    /// <summary>
    /// Draws the roots with their own material. The draw happens only on repaint events, as
    /// Graphics.DrawTexture inside OnGUI requires.
    /// </summary>
    private void ShowSanityBar()
    {
        if (Event.current.type.Equals(EventType.repaint))
        {
            Graphics.DrawTexture(new Rect(0.0f, 0.0f, Screen.width, Screen.height), _insanityRootsTexture, _insanityRootsMaterial);
        }
    }

    /// <summary>
    /// Checks the visit count rather than the texture. The bar sits one top offset below the screen
    /// top, centred, using sizes from LoadBukaBar or UpdateSizes.
    /// </summary>
    private void ShowBukaBar()
    {
        if (House._visitHomeCount >= Buka._bukaAppearsAfterVisitHomeCount &&
            Event.current.type.Equals(EventType.repaint))
        {
            Graphics.DrawTexture(new Rect(_bukaBarOffsetX, _screenTopOffset1, _bukaBarWidth, _bukaBarHeight), _bukaBarTexture, _bukaBarMaterial);
        }        
    }

    /// <summary>
    /// Shown for views ALL and BOTTOM. In the house it shows only at minimum camera Z. It never
    /// shows while paused or while the hero speaks, so subtitles take that space. The rect extends
    /// a full screen height below its top.
    /// </summary>
    private void ShowTutorialText()
    {
        if (_view == ViewTypes.ALL || _view == ViewTypes.BOTTOM)
        {
            if (_state != States.HOUSE || (_state == States.HOUSE && World._gameCamera._posZ == GameCamera._minZ))
            {
                if (!World._gamePaused && !Hero._speaking)
                {
					if (Tutorial._tutorials[_tutorial].text != String.Empty)
					{
						DrawOutlinedText(new Rect(_subtitlesX, _tutorialY, _subtitlesWidth, Screen.height), Tutorial._tutorials[_tutorial].text, World.Styles.TUTORIAL);
					}
                }
            }
        }
    }

    /// <summary>
    /// Subtitles need both the hero speaking and the camera's speaking flag, and use the top
    /// computed in UpdateSizes.
    /// </summary>
    private void ShowSubtitles()
    {
        if (_view == ViewTypes.ALL || _view == ViewTypes.BOTTOM)
        {
            if (Hero._speaking && World._gameCamera._onHeroSpeaking)
            {
                DrawOutlinedText(new Rect(_subtitlesX, _subtitlesY, _subtitlesWidth, Screen.height), World._hero._spokenText, World.Styles.SUBTITLES);
            }
        }
    }

    /// <summary>
    /// Maps a tutorial name to its type; an unknown name leaves the current tutorial unchanged. The
    /// mobile zoom-out tutorial also restarts the pinch animation on frame 1. The text top and, for
    /// types with an icon, the icon position are then recomputed, so both are ready before the next
    /// draw.
    /// </summary>
    public void SetTutorial(string tutorialName)
    {
        if (tutorialName == "tutorial_open_door")
        {
            _tutorial = Tutorial.TutorialTypes.OPEN_DOOR;
        }
        else if (tutorialName == "tutorial_open_door_progress")
        {                        
            _tutorial = Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS;
        }
        else if (tutorialName == "tutorial_turn_on_light")
        {
            _tutorial = Tutorial.TutorialTypes.TURN_ON_LIGHT;
        }
        else if (tutorialName == "tutorial_repair_light")
        {
            _tutorial = Tutorial.TutorialTypes.REPAIR_LIGHT;
        }
        else if (tutorialName == "tutorial_repair_light_progress")
        {
            _tutorial = Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS;
        }
        else if (tutorialName == "tutorial_interior")
        {
            _tutorial = Tutorial.TutorialTypes.INTERIOR;
        }
        else if (tutorialName == "tutorial_clock")
        {
            _tutorial = Tutorial.TutorialTypes.CLOCK;
        }
        else if (tutorialName == "tutorial_hide")
        {
            _tutorial = Tutorial.TutorialTypes.HIDE;
        }
        else if (tutorialName == "tutorial_portal")
        {
            _tutorial = Tutorial.TutorialTypes.PORTAL;
        }
        else if (tutorialName == "tutorial_zoom_out_win")
        {
            _tutorial = Tutorial.TutorialTypes.ZOOM_OUT_WIN;
        }
        else if (tutorialName == "tutorial_zoom_out_mac")
        {
            _tutorial = Tutorial.TutorialTypes.ZOOM_OUT_MAC;
        }
        else if (tutorialName == "tutorial_zoom_out_mobile")
        {
            _tutorial = Tutorial.TutorialTypes.MOBILE_ZOOM_OUT;
            _prevPinchRealtimeSinceStartup = Time.realtimeSinceStartup;
            _pinchGestureTime = _pinchGestureTimeConst;
            _pinch1Gesture = true;
        }
        else if (tutorialName == "tutorial_forest_ver_move")
        {
            _tutorial = Tutorial.TutorialTypes.FOREST_VER_MOVE;
        }
        else if (tutorialName == "tutorial_forest_house")
        {
            _tutorial = Tutorial.TutorialTypes.FOREST_HOUSE;
        }
        else if (tutorialName == "tutorial_house_ladder_move_up")
        {
            _tutorial = Tutorial.TutorialTypes.MOBILE_LADDER_UP;
        }
        else if (tutorialName == "tutorial_house_ladder_move_down")
        {
            _tutorial = Tutorial.TutorialTypes.MOBILE_LADDER_DOWN;
        }

		if (_tutorial != Tutorial.TutorialTypes.NONE)
		{			
			float height = World._styles[World.Styles.TUTORIAL].style.CalcHeight(new GUIContent(Tutorial._tutorials[_tutorial].text), _subtitlesWidth);
			_tutorialY = Screen.height - _originalScreenBottomOffset * _scaleY - height;
		}

        if (_tutorialTextures.ContainsKey(_tutorial))
        {
            CalculateTutorialIconPos(_tutorial);
        }
    }
    
    /// <summary>
    /// Projects a point above the hero onto the screen and centres the icon on it. The height above
    /// the hero is 2.05 for repair progress, 1.7 for door progress and 1.9 otherwise, all at world
    /// z 1.45. WorldToScreenPoint counts y from the bottom and GUI from the top, so y is flipped
    /// with Screen.height.
    /// </summary>
    public void CalculateTutorialIconPos(Tutorial.TutorialTypes tutorial)
    {
        float posZ;
        if (tutorial == Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS)
        {
            posZ = 2.05f;
        }
        else if (tutorial == Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS)
        {
            posZ = 1.7f;
        }
        else
        {
            posZ = 1.9f;
        }
        Vector3 iconCellPos = World._gameCamera._camera.WorldToScreenPoint(new Vector3(World._hero._posX, World._hero._posY + posZ, 1.45f));
        _tutorialIconPos = new Vector3(iconCellPos.x - Tutorial._tutorials[tutorial].iconSize.x / 2.0f,
                Screen.height - iconCellPos.y - Tutorial._tutorials[tutorial].iconSize.y / 2.0f, 0.0f);
    }

    /// <summary>
    /// Clears both this overlay's tutorial and the shared Tutorial._currentTutorial.
    /// </summary>
    public void UnsetTutorial()
    {        
        Tutorial._currentTutorial = _tutorial = Tutorial.TutorialTypes.NONE;
    }

    /// <summary>
    /// −1 steps to the next view in declared order and wraps ALL back to NOTHING: NOTHING → BOTTOM
    /// → ALL → NOTHING. Any other number is used directly as the enum value.
    /// </summary>
    public void ChangeViewType(int typeNum)
    {
        if (typeNum == -1)
        {
            if ((int)_view == _viewTypesCount - 1)
            {
                _view = ViewTypes.NOTHING;
            }
            else
            {
                _view = (ViewTypes)((int)_view + 1);
            }
        }
        else
        {
            _view = (ViewTypes)typeNum;
        }
    }

    /// <summary>
    /// A touch that begins this frame inside the pause rectangle, with game input enabled, switches
    /// to the main menu. It runs on mobile in the house, corridor and forest.
    /// </summary>
    private void TapOnPauseIcon()
    {
        foreach (Touch touch in Input.touches)
        {
            if (World._gameInputEnabled && touch.phase == TouchPhase.Began && ScreenRectContainsPoint(_pauseIconRect, touch.position))
            {
                World.SwitchOnMainMenu();
            }
        }
    }

    /// <summary>
    /// Clears all pressed flags, then sets a flag for each icon that the last GUI pass marked
    /// tappable and that a touch began on this frame. Several touches can set several flags. Open
    /// and break-off share the door rectangle, but only one of them is tappable at a time.
    /// </summary>
    private void TapOnControlIcons()
    {
        _ladderUpIconPressed = _ladderDownIconPressed = _openDoorIconPressed = _breakOpeningDoorIconPressed = _hideIconPressed = false;
        if (World._gameInputEnabled && World._buttonsEnabled && !World._joystickConnected)
        {
            foreach (Touch touch in Input.touches)
            {                
                if (touch.phase == TouchPhase.Began)
                {
                    if (_ladderUpIconOn && ScreenRectContainsPoint(_ladderUpIconRect, touch.position))
                    {
                        _ladderUpIconPressed = true;
                    }
                    if (_ladderDownIconOn && ScreenRectContainsPoint(_ladderDownIconRect, touch.position))
                    {
                        _ladderDownIconPressed = true;
                    }
                    if (_openDoorIconOn && ScreenRectContainsPoint(_doorIconRect, touch.position))
                    {
                        _openDoorIconPressed = true;
                    }
                    if (_breakOpeningDoorIconOn && ScreenRectContainsPoint(_doorIconRect, touch.position))
                    {
                        _breakOpeningDoorIconPressed = true;
                    }
                    if (_hideIconOn && ScreenRectContainsPoint(_hideIconRect, touch.position))
                    {
                        _hideIconPressed = true;
                    }
                }
            }
        }
    }
}
