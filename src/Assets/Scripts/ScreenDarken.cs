/*
 * Fades a full-screen black overlay in, holds it, runs a scene transition while the screen is
 * black, then fades back out. A caller invokes the static Run with an action. Run records the
 * current world state, switches the world to the darkening state, fades the background audio,
 * spawns a GameObject carrying this component and usually pauses the game. Each frame, Update
 * moves alpha from 0 to 1 over one second of real time. When the screen is fully black it tears
 * down the previous screen's object, dispatches the action, holds black for 0.3 seconds, fades
 * back to 0 and destroys itself. OnGUI paints the overlay with the texture that Initialize must
 * have built first.
 */
using UnityEngine;

/////////////////////////////////////////////////////////////////////////////
//
// ScreenDarken
//
/////////////////////////////////////////////////////////////////////////////
//
// Screen darkening.
//
/////////////////////////////////////////////////////////////////////////////

public class ScreenDarken : MonoBehaviour
{
    /// <summary>
    /// Seconds for each fade; the fade to black and the fade back use the same length.
    /// </summary>
    const float _darkenTimeConst = 1f;
    /// <summary>
    /// Seconds the screen stays fully black between the two fades.
    /// </summary>
    const float _darknessTimeConst = 0.3f;

    /// <summary>
    /// Holds the GameObject created by the latest Run call.
    /// </summary>
    public static GameObject _scriptObject;
    public static ScreenDarken _script;

    /// <summary>
    /// _paused freezes Update while set. _running is true from Start until this component is
    /// destroyed.
    /// </summary>
    public static bool _paused, _running;

    /// <summary>
    /// Action dispatched once the screen is fully black; at the end of the fade back it also
    /// decides whether the game is resumed.
    /// </summary>
    public static Actions _darknessAction = Actions.NONE;
    /// <summary>
    /// World state captured by Run. It picks which previous screen object to destroy and is passed
    /// to Dream.Play.
    /// </summary>
    static World.States _prevWorldState;
    /// <summary>
    /// Run resets this to -1 for BEGIN_DREAM, so SetDreamType must be called after Run and before
    /// the fade to black completes.
    /// </summary>
    static int _dreamType;

    /// <summary>
    /// One-pixel black texture stretched over the whole screen and shared by every instance.
    /// </summary>
    static Texture2D _blackTexture;

    /// <summary>
    /// _darkenTime accumulates seconds of the current fade, _darknessTime counts the black hold
    /// down, and _prevRealtimeSinceStartup yields per-frame real-time deltas.
    /// </summary>
    float _darkenTime, _darknessTime, _prevRealtimeSinceStartup;
    /// <summary>
    /// Current overlay opacity and the endpoints of the current fade: 0 to 1 first, then 1 to 0.
    /// </summary>
    float _alpha, _alphaBegin, _alphaEnd;

    public enum Actions
    {
        NONE,
        DISCLAIMER,
        HEADPHONES,
        MAIN_MENU,
        NEW_GAME,
        LOAD_LEVEL,
        CREDITS,
        RESTART_LEVEL_TIMELINE,
        RESTART_LEVEL,
        NEXT_LEVEL_DIARY,
        NEXT_LEVEL_TIMELINE,
        NEXT_LEVEL,
        GO_TO_HOUSE_TIMELINE,
        GO_TO_HOUSE,
        GO_TO_CORRIDOR,
        CHANGE_CORRIDOR,
        GO_TO_FOREST,
        BEGIN_DREAM,
        END_DREAM,
    }

    /// <summary>
    /// Must run before any instance draws, otherwise _blackTexture is null when OnGUI uses it.
    /// </summary>
    public static void Initialize()
    {
        _blackTexture = new Texture2D(1, 1);
        _blackTexture.SetPixel(0, 0, Color.black);
        _blackTexture.Apply();
    }

    /// <summary>
    /// Starts in the fade-to-black phase at full transparency.
    /// </summary>
    void Awake()
    {
        _darknessTime = _darkenTime = 0f;
        _alpha = _alphaBegin = 0f;
        _alphaEnd = 1f;
    }

    void Start()
    {
        // Seeding the timestamp here keeps the first Update delta near zero instead of the whole
        // time since startup.
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;

        _paused = false;
        _running = true;
    }

    void Update()
    {
        // Uses real time since startup, so the fade does not depend on Time.timeScale.
        float deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;

        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;

        if (_paused)
            return;

        if (_darknessTime <= 0f)
        {
            _darkenTime += deltaTime;

            // At 0.4 s into a fade, progress is 0.4. Alpha is 0.4 while darkening and 1 + (0 - 1)
            // * 0.4 = 0.6 while lightening.
            float progress = _darkenTime / _darkenTimeConst;

            if (progress >= 1f)
            {
                _alpha = _alphaEnd;

                // The fade to black just ended. Start the 0.3 s hold, reset the fade clock and
                // swap the endpoints for the fade back.
                if (_alpha == 1f)
                {
                    _darknessTime = _darknessTimeConst;

                    _darkenTime = 0f;

                    _alphaBegin = 1f;
                    _alphaEnd = 0f;

                    // Removes the object of the screen being left. The forest is torn down only
                    // when it was showing credits, and a movie only when going to the main menu.
                    if (_prevWorldState == World.States.DISCLAIMER)
                        Destroy(Disclaimer._scriptObject);
                    else if (_prevWorldState == World.States.MAIN_MENU)
                        Destroy(MainMenu._mainMenuObject);
                    else if (_prevWorldState == World.States.TIMELINE)
                        Destroy(Timeline._scriptObject);
                    else if (_prevWorldState == World.States.DIARY)
                        Destroy(Diary._scriptObject);
                    else if (_prevWorldState == World.States.FOREST && Forest._credits)
                    {
                        RenderSettings.fog = false;
                        RenderSettings.ambientLight = World._defaultAmbientLight;

                        Destroy(World._heroObject);
                        Destroy(Forest._forestObject);
                    }
                    else if (_prevWorldState == World.States.MOVIE && _darknessAction == Actions.MAIN_MENU)
                    {
                        World.DestroyGameObjects(false);
                        Destroy(World._heroObject);
                    }

                    // Corridor changes keep their audio playing, matching Run, which also skips
                    // the background fade for them.
                    if (_darknessAction != Actions.CHANGE_CORRIDOR)
                        Sounds.StopAllAudioSources();

                    // Exactly one transition runs, chosen by the action. Each _TIMELINE variant
                    // hands its plain counterpart to Timeline.Run.
                    if (_darknessAction == Actions.DISCLAIMER)
                        World.SwitchOnDisclaimer();
                    else if (_darknessAction == Actions.HEADPHONES)
                        World.SwitchOnHeadPhones();
                    else if (_darknessAction == Actions.MAIN_MENU)
                        World.SwitchOnMainMenu();
                    else if (_darknessAction == Actions.NEW_GAME)
                        World.SwitchOnNewGame();
                    else if (_darknessAction == Actions.LOAD_LEVEL)
                        Autosave.LoadParameters();
                    else if (_darknessAction == Actions.CREDITS)
                        Forest.SwitchOnForest(true);
                    else if (_darknessAction == Actions.RESTART_LEVEL_TIMELINE)
                        Timeline.Run(Actions.RESTART_LEVEL);
                    else if (_darknessAction == Actions.RESTART_LEVEL)
                        House.SwitchLevel(true, false);
                    else if (_darknessAction == Actions.NEXT_LEVEL_DIARY)
                        TimeEvent.PlayOnEvent("sunrise_diary");
                    else if (_darknessAction == Actions.NEXT_LEVEL_TIMELINE)
                        Timeline.Run(Actions.NEXT_LEVEL);
                    else if (_darknessAction == Actions.NEXT_LEVEL)
                        House.SwitchLevel(false, false);
                    else if (_darknessAction == Actions.GO_TO_HOUSE_TIMELINE)
                        Timeline.Run(Actions.GO_TO_HOUSE);
                    else if (_darknessAction == Actions.GO_TO_HOUSE)
                        House.SwitchLevel(false, false);
                    else if (_darknessAction == Actions.CHANGE_CORRIDOR)
                        Corridor.ChangeCorridor();
                    else if (_darknessAction == Actions.GO_TO_CORRIDOR)
                        Corridor.SwitchOnCorridor();
                    else if (_darknessAction == Actions.GO_TO_FOREST)
                        Forest.SwitchOnForest(false);
                    else if (_darknessAction == Actions.BEGIN_DREAM)
                        Dream.Play(_prevWorldState, _dreamType);
                    else if (_darknessAction == Actions.END_DREAM)
                        Dream.Stop();
                }
                else
                {
                    // The fade back has finished. The game is resumed except for the listed
                    // actions, which leave it paused. Destroying the object ends the transition
                    // and clears _running through OnDestroy.
                    if (_darknessAction != Actions.NEW_GAME            &&
                        _darknessAction != Actions.LOAD_LEVEL          &&
                        _darknessAction != Actions.RESTART_LEVEL_TIMELINE   &&
                        _darknessAction != Actions.NEXT_LEVEL_DIARY    &&
                        _darknessAction != Actions.NEXT_LEVEL_TIMELINE    &&
                        _darknessAction != Actions.NEXT_LEVEL          &&
                        _darknessAction != Actions.GO_TO_HOUSE_TIMELINE    &&
                        _darknessAction != Actions.GO_TO_HOUSE         &&
                        _darknessAction != Actions.BEGIN_DREAM)
                        World.ResumeGame(-1f);

                    Destroy(gameObject);
                }
            }
            else
                _alpha = _alphaBegin + (_alphaEnd - _alphaBegin) * progress;

            // The background audio fade is advanced each frame only while fading to black.
            if (_alphaEnd == 1f)
                Sounds.UpdateBackgroundFade();
        }
        else
            _darknessTime -= deltaTime;
    }

    void OnGUI()
    { 
        // A negative depth puts the overlay in front of GUI drawn at higher depth values.
        GUI.depth = -1;

        // A white tint carrying _alpha makes the black texture's opacity follow the fade.
        GUI.color = new Color(1f, 1f, 1f, _alpha);
        GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), _blackTexture);
    }

    void OnDestroy() { _running = false; }

    public static void Run(Actions action)
    {
        World._console.AddLog("Darken the screen before " + action.ToString() + ".", false);

        // Captured before the state is overwritten, so Update can tear down the right screen.
        _prevWorldState = World._state;

        World._state = World.States.SCREEN_DARKEN;

        _darknessAction = action;

        if (_darknessAction == Actions.BEGIN_DREAM)
            _dreamType = -1;
        else if (_darknessAction == Actions.GO_TO_CORRIDOR || _darknessAction == Actions.GO_TO_FOREST || _darknessAction == Actions.NEXT_LEVEL)
        {
            // For these three actions the current level is remembered before leaving, and on level
            // 1 House.LeaveHome is also called.
            House._prevLevel = House._level;

            if (House._level == 1)
                House.LeaveHome();
        }

        if (_darknessAction != Actions.CHANGE_CORRIDOR)
        {
            // Both background channels fade to silence over one second, in step with the fade to
            // black.
            Sounds.FadeMainBgSource(0f, default(Sounds.Audio), 1f);
            Sounds.FadeExtraBgSource(0f, default(Sounds.Audio), 1f);
        }

        _scriptObject = new GameObject("ScreenDarken");
        _scriptObject.AddComponent<ScreenDarken>();

        // END_DREAM leaves the game and the camera running during its transition.
        if (_darknessAction != Actions.END_DREAM)
        {
            World.PauseGame(false);
            World._gameCamera._cameraPaused = true;
        }
    }

    /// <summary>
    /// Stores the dream variant that Update passes to Dream.Play.
    /// </summary>
    public static void SetDreamType(int type) { _dreamType = type; }
}
