using UnityEngine;

// class of poltergeistStatic objects
public class PoltergeistStatic : PoltergeistBase
{
    // properties
    public static float _distFromHeroCoef; // coefficient for distance between poltergeist and hero
    public static float _defaultFadeTimeConst;
    public static float _lifeTimeConst; // life time
    public static float _heightOverFloor = 0.05f; // height of poltergeist over the floor level

    // fields
    public float _halfWidth; // default object half width
    private bool _violinSoundPlayed = false; // bool for once scare in current ptg

    // constructor
    public PoltergeistStatic()
    {
    }

    // poltergeist initial awake
    void Awake()
    {
        this.Initialize();
        this._lifeTime = _lifeTimeConst;
        // Allows the violin scare once per poltergeist instance.
        this._violinSoundPlayed = false;
    }

    // poltergeist initial start
    void Start()
    {
        if (World._state == World.States.HOUSE)
            this.gameObject.layer = House._houseDesc[this._currentRoom]._layer; // set the layer
        // A poltergeist spawned in a lit room goes straight to its watch state while invisible.
        // Its lifetime and movement checks still run until it disappears.
        if (World._state == World.States.HOUSE && House._houseDesc[this._currentRoom]._lightState == Room.LightStates.ON)
        {   // if first appeared in the room with the light on, then it should be not visible; type - just disappear
            this.SetAlphaImmediate(Visibility.Layers.LAYER_AI, 0); // switch off
            this.ChooseBehaviorAfterAppearance(); // choose state
        } else
        {   // appear
            this.SwitchOnAppear(_defaultFadeTimeConst);
        }
        // Starts the window during which hero movement is accumulated.
        this._heroMovementCheckTime = _heroMovementCheckTimeConst;
    }

    // update poltergeist
    void Update()
    {
        // These are separate ifs, not else-ifs, so a state change cascades in the same frame. For
        // example, APPEAR reaching full opacity runs UpdateWatch right away.
        if (this._behaviour == Behaviours.APPEAR) // appear
            this.UpdateAppear();

        if (this._behaviour == Behaviours.WATCH) // stay and watch
        {
            this.UpdateWatch();
            this.CheckHeroPosition();
            if (!this._violinSoundPlayed && World._state == World.States.HOUSE && 
                House._houseDesc[this._currentRoom]._lightState != Room.LightStates.ON && this._currentRoom == World._hero._currentRoom)
            {   
                Sounds.PlayViolinSound(this, ref this._violinSoundPlayed, "ghost_to_long_stay");
            }
        }
        if (this._behaviour == Behaviours.DISAPPEAR) // disappear
            this.UpdateDisappear();

        if (this._behaviour == Behaviours.SLEEP) // sleep
            this.UpdateSleep();

        // Runs last, so any fade started by the handlers above begins advancing this frame.
        if (this._visState == Visibility.VisibilityStates.CHANGE)
            this.UpdateChangeVisibility();
    }

    // update poltergeist watch
    private void UpdateWatch()
    {
        if (this._heroMovementCheckTime > 0f) // checking hero movement
        {
            this._heroMovementCheckTime -= Time.deltaTime;
            // Sums the absolute travel, so back-and-forth movement counts. For example, positions
            // 3.0, 3.2, 3.1 add 0.2 + 0.1 = 0.3.
            this._heroDeltaX += Mathf.Abs(this._heroPrevPosX - World._hero._posX);
            this._heroPrevPosX = World._hero._posX;
        }
        else if (this._heroDeltaX == 0) this.SwitchOnDisappear(_defaultFadeTimeConst, false, true); // if hero haven't move: d = 0 -> switch on disappear

        if (this._lifeTime > 0f) // lifetime is not over yet
            this._lifeTime -= Time.deltaTime;
        else this.SwitchOnDisappear(_defaultFadeTimeConst, false, true); // disappear
    }

    // check hero position
    private void CheckHeroPosition()
    {
        // A bump counts only when the hero shares the poltergeist's level. In the house, the hero
        // must also be on the floor, not a ghost, and on the same floor.
        if (World._state == World.States.CORRIDOR ||
            (World._state == World.States.FOREST && Forest._heroLevel == this._currentLevel) ||
            (World._state == World.States.HOUSE && World._hero._onFloor && !World._hero._ghost && House._houseDesc[World._hero._currentRoom]._floor == House._houseDesc[this._currentRoom]._floor)
            ) // only in corridor or on the same forest level or hero is on the floor
        {
            float d = Mathf.Abs(_posX - World._hero._posX);
            // There is a 0.1 margin inside the half width. For example, with a half width of 0.6,
            // the hero must be within 0.5 of the centre.
            if (d < this._halfWidth - 0.1f) // hero bumped into object
            {

                // In a lit room of the house, no sound plays.
                if (World._state != World.States.HOUSE ||
                    (World._state == World.States.HOUSE && House._houseDesc[this._currentRoom]._lightState != Room.LightStates.ON)
                    ) Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("poltergeist_disappear"));

                if (World._state == World.States.HOUSE) // house
                {
                    this.ChangeLevelTimeByPoltergeist();
                    World._console.AddLog("Hero bumped into " + this.gameObject.name.ToUpper() + " in room " + this._currentRoom.ToString(World._culture) + ".", false);
                }
                else if (World._state == World.States.FOREST)
                {
                    World._hero.GoInsane(PoltergeistBase._sanityDamage, Forest._hud, true); // go insane
                    World._console.AddLog("Hero bumped into " + this.gameObject.name.ToUpper() + " on level " + this._currentLevel.ToString(World._culture) + ".", false);
                }
                else if (World._state == World.States.CORRIDOR)
                {
                    World._hero.GoInsane(PoltergeistBase._sanityDamage, Corridor._hud, true);
                    World._console.AddLog("Hero bumped into " + this.gameObject.name.ToUpper() + ".", false);
                }

                // The bump counter and achievements are likewise skipped in lit rooms of the
                // house.
                if (World._state != World.States.HOUSE || (World._state == World.States.HOUSE && House._houseDesc[this._currentRoom]._lightState != Room.LightStates.ON))
                {
                    PoltergeistBase._poltergeistBumpCount++;
                    World.SetAchievement("ACHIEVEMENT_ID_STORYTELLER", 100); // storyteller
                    World.SetAchievement("ACHIEVEMENT_ID_UNBREAKABLE", 0, true); // unbreakable
                }

                // Passing true selects the player-bump phrase on disappearance. Leaving WATCH also
                // stops any further bump checks.
                SwitchOnDisappear(PoltergeistBase._heroFadeTimeConst, true);
            }
        }
    }
}
