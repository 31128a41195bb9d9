/*
 * Builds a table of tutorial hints keyed by TutorialTypes, each with localized text, a priority
 * and an icon size scaled to the screen height. During a pass, callers offer candidates with Add,
 * which keeps the highest-priority one that is either already showing or still under its TimeEvent
 * run limit. Set then switches to that candidate: it starts a TUTORIAL event, or clears the HUD
 * hint when the candidate is NONE. Reset returns the candidate to NONE for the next pass.
 * Initialize must run before the methods that read the table.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Tutorial
{
    public enum TutorialTypes
    {
        NONE,
        OPEN_DOOR,
        OPEN_DOOR_PROGRESS,
        TURN_ON_LIGHT,
        REPAIR_LIGHT,
        REPAIR_LIGHT_PROGRESS,
        INTERIOR,
        CLOCK,
        HIDE,
        PORTAL,
        ZOOM_OUT_WIN,
        ZOOM_OUT_MAC,
        FOREST_VER_MOVE,
        FOREST_HOUSE,
        MOBILE_LADDER_UP,
        MOBILE_LADDER_DOWN,
        MOBILE_ZOOM_OUT,
    }
    public struct TutorialStruct
    {
        public string name;
        public string text;
        public int priority;
        public Vector2 originalIconSize;
        public Vector2 iconSize;
        public bool ignoreHeroActionObject;
        /// <summary>
        /// The text key gets "_joystick" when a joystick is connected, otherwise "_mobile" on
        /// mobile, then the language; for example, "open_door" on mobile tries
        /// "tutorial_open_door_mobile_" plus the language. If that key is absent, it falls back to
        /// the key without the input suffix, and that key must exist.
        /// </summary>
        public TutorialStruct(string nameNew, int priorityNew, Vector2 originalIconSizeNew, bool ignoreHeroActionObjectNew = false)
        {
            if(nameNew != string.Empty)
            {
                name = "tutorial_" + nameNew;
                string stringName = name;
                if(World._joystickConnected)
                    stringName += "_joystick";
                else
                {
                    if(World._mobile)
                        stringName += "_mobile";
                }
                stringName = stringName + "_" + World._language;
                if(World._strings.ContainsKey(stringName))
                    text = World._strings[stringName];
                else
                    text = World._strings[name + "_" + World._language];
            }
            else
                text = name = string.Empty;
            priority = priorityNew;
            iconSize = originalIconSize = originalIconSizeNew;
            ignoreHeroActionObject = ignoreHeroActionObjectNew;
            ResizeIcon();
        }
        public void ResizeIcon()
        {
            if(originalIconSize == Vector2.zero)
                iconSize = Vector2.zero;
            else
            {
                // Icon height scales with the screen height relative to 900, and width keeps the
                // original aspect ratio: 128x256 on a 1080-high screen gives 256*1080/900 = 307.2
                // high and 307.2*128/256 = 153.6 wide.
                float sizeY = originalIconSize.y * Screen.height / _defaultScreenHeight;
                float sizeX = sizeY * originalIconSize.x / originalIconSize.y;
                iconSize = new Vector2(sizeX, sizeY);
            }
        }
    };
    private const float _defaultScreenHeight = 900f;
    /// <summary>
    /// The hint now shown, compared against _newTutorial in Set.
    /// </summary>
    public static TutorialTypes _currentTutorial;
    /// <summary>
    /// The best candidate gathered by Add since the last Reset.
    /// </summary>
    private static TutorialTypes _newTutorial = TutorialTypes.NONE;
    public static Dictionary<TutorialTypes, TutorialStruct> _tutorials;
    public static void Initialize()
    {
        _tutorials = new Dictionary<TutorialTypes, TutorialStruct>();
        _tutorials[TutorialTypes.FOREST_VER_MOVE] = new TutorialStruct("forest_ver_move", 1, Vector2.zero);
        _tutorials[TutorialTypes.FOREST_HOUSE] = new TutorialStruct("forest_house", 2, Vector2.zero);
        _tutorials[TutorialTypes.ZOOM_OUT_WIN] = new TutorialStruct("zoom_out_win", 6, Vector2.zero);
        _tutorials[TutorialTypes.ZOOM_OUT_MAC] = new TutorialStruct("zoom_out_mac", 6, Vector2.zero);
        _tutorials[TutorialTypes.CLOCK] = new TutorialStruct("clock", 5, Vector2.zero);
        _tutorials[TutorialTypes.OPEN_DOOR] = new TutorialStruct("open_door", 4, new Vector2(256f, 256f));
        _tutorials[TutorialTypes.PORTAL] = new TutorialStruct("portal", 3, Vector2.zero);
        _tutorials[TutorialTypes.TURN_ON_LIGHT] = new TutorialStruct("turn_on_light", 2, new Vector2(256f, 256f));
        _tutorials[TutorialTypes.REPAIR_LIGHT] = new TutorialStruct("repair_light", 2, new Vector2(256f, 256f));
        _tutorials[TutorialTypes.HIDE] = new TutorialStruct("hide", 1, new Vector2(256f, 256f));
        // Priority 0 lets any tutorial with a positive priority replace NONE in Add.
        _tutorials[TutorialTypes.NONE] = new TutorialStruct(string.Empty, 0, Vector2.zero);
        _tutorials[TutorialTypes.INTERIOR] = new TutorialStruct("interior", 2, new Vector2(128f, 256f));
        _tutorials[TutorialTypes.OPEN_DOOR_PROGRESS] = new TutorialStruct("open_door_progress", 5, new Vector2(128f, 256f), true);
        _tutorials[TutorialTypes.REPAIR_LIGHT_PROGRESS] = new TutorialStruct("repair_light_progress", 5, new Vector2(128f, 256f), true);
        // The MOBILE_* keys exist only on mobile, so adding them elsewhere finds no entry. With a
        // joystick, mobile reuses the zoom_out_win text and has no ladder hints.
        if (World._mobile)
        {
            if (World._joystickConnected)
            {
                _tutorials[TutorialTypes.MOBILE_ZOOM_OUT] = new TutorialStruct("zoom_out_win", 6, Vector2.zero);
            }
            else
            {
                _tutorials[TutorialTypes.MOBILE_LADDER_UP] = new TutorialStruct("house_ladder_move_up", 1, Vector2.zero);
                _tutorials[TutorialTypes.MOBILE_LADDER_DOWN] = new TutorialStruct("house_ladder_move_down", 1, Vector2.zero);
                _tutorials[TutorialTypes.MOBILE_ZOOM_OUT] = new TutorialStruct("zoom_out_mobile", 6, Vector2.zero);
            }
        }
    }
    public static void UpdateIcons()
    {
        // Entries are structs, so each one is copied out, resized and written back; resizing the
        // copy alone would change nothing in the table.
        for(int i = 0; i < _tutorials.Count; i++)
        {
            TutorialStruct tutorial = _tutorials[_tutorials.Keys.ElementAt(i)];
            tutorial.ResizeIcon();
            _tutorials[_tutorials.Keys.ElementAt(i)] = tutorial;
        }
    }
    public static void Reset()
    {
        _newTutorial = TutorialTypes.NONE;
    }
    public static void Add(TutorialTypes addTutorial)
    {
        // Priority must be strictly higher, so on a tie the first candidate added wins. For
        // example, HIDE (1) then OPEN_DOOR (4) keeps OPEN_DOOR, and a later CLOCK (5) replaces it.
        if (_currentTutorial == addTutorial || TimeEvent._runEventCount[_tutorials[addTutorial].name].count < TimeEvent._runEventCount[_tutorials[addTutorial].name].countConst)
            if (_tutorials[_newTutorial].priority < _tutorials[addTutorial].priority)
                _newTutorial = addTutorial;
    }
    public static void Set()
    {
        // Acting only on a change starts the TUTORIAL event once per switch, not on every call.
        if(_currentTutorial != _newTutorial)
        {
            _currentTutorial = _newTutorial;
            // When the candidate is NONE, only the HUD of the house or forest state is cleared;
            // any other state leaves its HUD as it is.
            if(_currentTutorial != TutorialTypes.NONE)
                TimeEvent.AddEvent(TimeEvent.EventTypes.TUTORIAL, _tutorials[_currentTutorial].name, 0f, _tutorials[_currentTutorial].ignoreHeroActionObject, false, true);
            else if (World._state == World.States.HOUSE)
                House._hud.UnsetTutorial();
            else if(World._state == World.States.FOREST)
                Forest._hud.UnsetTutorial();
        }
    }
}
