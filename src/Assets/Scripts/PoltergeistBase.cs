using System;
using UnityEngine;

// base class for all poltergeists
public abstract class PoltergeistBase : Personage
{
    // enumerators
    public enum Behaviours { APPEAR, ROLL, WATCH, STOP, DISAPPEAR, SLEEP }; // possible states

    // properties
    public PoltergeistCommon.Poltergeists _ptgType; // poltergeists type

    /// <summary>
    /// State flow: APPEAR, then ROLL or WATCH, then DISAPPEAR, then SLEEP outside the house, then
    /// APPEAR again. Each Update handler acts only in its own state.
    /// </summary>
    public Behaviours _behaviour; // current poltergeist behaviour state
    public static float _heroFadeTimeConst;
    public static float _heroMovementCheckTimeConst;
    public static float _sleepTimeConst;

    // fields
    public static float _defaultDepth = 1.4f;
    protected float _heroMovementCheckTime;
    protected float _lifeTime;
    protected float _sleepTime;
    protected float _heroPrevPosX;
    protected float _heroDeltaX;
    protected float _heroMovementThreshold;
    public static float _sanityDamage;
    public static int _poltergeistBumpCount;
    private bool _bumpedByPlayer;
    private bool _addEventOnDisappear;

    // set poltergeists initial spatial parameters
    protected void Initialize()
    {
        // transform initialization
        this._transform = transform;
        this._renderer = renderer;
        this._posX = _transform.position.x;
        this._posY = _transform.position.y;
        this._posZ = _transform.position.z;

        // visibility initialization
        this._renderer.castShadows = this._renderer.receiveShadows = false; // switch off any shadows computation
        this._alphaWorld = 1f;
        this._alphaAI = 0f;
        this._alphaTotal = this._alphaAI * this._alphaWorld;
        // Alpha starts at 0 on the AI layer, so the renderer is switched off at once and stays off
        // until SwitchOnAppear fades it in.
        if (this._alphaTotal == 0f) this.OnInvisible(); // switch off renderer until character is not visible

        this._interiorRoomIndex = -1; // index index of interior in current room
        this._clockRoomIndex = -1; // index index of clock in current room
        // Seeds the previous hero position so the first watch frame measures real movement, not
        // the distance from an unset value.
        this._heroPrevPosX = World._hero._posX; // previous hero position
    }

    // switch on poltergeist appear coroutine
    public void SwitchOnAppear(float appearFadeTime)
    {
        this.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 1f, appearFadeTime); // fade in
        this._behaviour = Behaviours.APPEAR; // next state
    }

    // update poltergeist appear
    protected void UpdateAppear()
    {
        // This is an exact comparison, so the state advances only once the fade has fully reached
        // opaque.
        if (this._alphaTotal == 1f) // object is opaque
        {
            this.ChooseBehaviorAfterAppearance(); // choose one of the possible poltergeists states
            if (World._state == World.States.HOUSE)
            {
                World._console.AddLog("Poltergeist " + this.gameObject.name.ToUpper() + " appeared.", false);
                if (this._currentRoom == World._hero._currentRoom)
                {
                    TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "ghost_appeared");
                    // The hero is facing away: the poltergeist is to the right while the hero
                    // faces left (-1), or to the left while the hero faces right (1).
                    if ((this._posX > World._hero._posX && World._hero._horDir == -1) || (this._posX < World._hero._posX && World._hero._horDir == 1))
                        if (EnemyCommon._enemies.Count > 0) Sounds.PlayRandomPhrase("poltergeist_behind");
                }
                // About half of all appearances go on to the portal check.
                if (UnityEngine.Random.value <= 0.5f)
                {   // sometimes sigh when no portals are active
                    int activePortalsCount = PortalCommon.GetActivePortalsCount();
                    if (activePortalsCount == 0)
                        Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["dybovsky_sigh"]);
                }
            }
        }
    }

    // choose one of the possible poltergeists states
    protected void ChooseBehaviorAfterAppearance()
    {
        if (this._ptgType == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_SMALL || this._ptgType == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_BIG)
            this._behaviour = Behaviours.ROLL; // if poltergeist is ball than it continue to roll
        else
            this._behaviour = Behaviours.WATCH; // else it watches
    }

    // switch on poltergeist disappear coroutine
    public void SwitchOnDisappear(float disappearFadeTime, bool bumpedByPlayer = false, bool addEventOnDisappear = true)
    {
        // These are stored because UpdateDisappear reads them frames later, once the fade-out has
        // finished.
        this._bumpedByPlayer = bumpedByPlayer;
        this._addEventOnDisappear = addEventOnDisappear;
        this.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 0f, disappearFadeTime); // fade out
        this._behaviour = Behaviours.DISAPPEAR; // next state
    }

    // update poltergeist disappear
    protected void UpdateDisappear()
    {
        if (this._alphaTotal == 0f) // opacity is 0
        {
            if (World._state == World.States.HOUSE)
            {   // destroy object
                World._console.AddLog("Poltergeist " + this.gameObject.name.ToUpper() + " disappeared.", false);
                // Unlist the poltergeist before destroying it, so the list never keeps a destroyed
                // object.
                PoltergeistCommon._ptgScripts.Remove(this); // remove poltergeist script from list
                UnityEngine.Object.Destroy(this.gameObject);
            } else
            {   // start appearance possibilities again
                // Outside the house the object is reused: it sleeps and then reappears instead of
                // being destroyed.
                this.SwitchOnSleep(); // switch on sleep coroutine
            }

            // The object is still alive here because Destroy takes effect at the end of the frame.
            // Inside the house this is the only frame that reaches this point, so the phrase is
            // queued once.
            if (this._addEventOnDisappear && World._state == World.States.HOUSE && this._currentRoom == World._hero._currentRoom)
            {   // plays sound but only once
                if (this._bumpedByPlayer) TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "ghost_player_disappeared");
                else TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "ghost_disappeared");
            }
        }
    }

    // switch on poltergeist sleep
    private void SwitchOnSleep()
    {
        if (World._state == World.States.HOUSE)
            World._console.AddLog("Poltergeist " + this.gameObject.name.ToUpper() + " switched on SLEEP.", false);
        this._sleepTime = _sleepTimeConst;
        this._behaviour = Behaviours.SLEEP; // next state
    }

    // update poltergeist sleep
    protected void UpdateSleep()
    {
        if (this._sleepTime > 0)
        {
            this._sleepTime -= Time.deltaTime; // decreases delay after bump
        }
        else
        {
            // Reseed the hero position so the next watch does not count movement made during
            // sleep.
            this._heroPrevPosX = World._hero._posX; // previous hero position
            // rebuild to another type of ghost
            if (this._ptgType == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_SMALL || this._ptgType == PoltergeistCommon.Poltergeists.LEAVES_BRANCHES_BALL_BIG)
            {   // ball
                // Lifetime and fade are taken from the subclass constants for the ball or static
                // type.
                this._lifeTime = PoltergeistBall._lifeTimeConst;
                this.SwitchOnAppear(PoltergeistBall._defaultFadeTimeConst);
            } else
            {   // static object
                this._lifeTime = PoltergeistStatic._lifeTimeConst;
                this.SwitchOnAppear(PoltergeistStatic._defaultFadeTimeConst);
            }
        }
    }

    // change level time after poltergeist bump with hero or someone
    protected void ChangeLevelTimeByPoltergeist()
    {
        // The current room index must be valid in House._houseDesc. A lit room and a dark room
        // apply different time effects.
        if (House._houseDesc[this._currentRoom]._lightState == Room.LightStates.ON)
            House.ChangeLevelTime(House._poltergeistEffectInLightRoom);
        else
            House.ChangeLevelTime(House._poltergeistEffectInDarkRoom);
    }
}
