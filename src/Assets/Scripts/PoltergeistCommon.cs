using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PoltergeistCommon
{
    // enumerators
    public enum Poltergeists
    {
        LIGHT_TURN_OFF, LIGHT_BREAK, THUNDER, SCARY_SOUND, // light and sound influence poltergeists
        LEAVES_BRANCHES_BALL_SMALL, LEAVES_BRANCHES_BALL_BIG, // can move - ball type
        SACK_MAN, LEAVES_FACE, BOX_MAN, SPIDER, HIVE, MASKS,
        LEAVES_MAN_1, LEAVES_MAN_2, LEAVES_MAN_3, LEAVES_MAN_4, LEAVES_MAN_5 // can't move - static object type
    };

    // properties
    public static Dictionary<string, string> _ptgProperties; // loaded from timeline poltergeists properties
    public static List<PoltergeistBase> _ptgScripts; // list of poltergeist scripts

    // fields
    private static float[] _ptgProbCoef; // poltergeists probability coef. by current house level
    public static int _lightBreakRoom = -1; // index of room where one roomlight will be broken
    public static Dictionary<string, Poltergeist> _poltergeists;
    public static Transform _poltergeistsTransform; // transform of container storing all poltergeists
    public static float _poltergeistsStartTime; // house time when poltergeists became enable
    public static float _poltergeistsInterval; // house-time interval between different poltergeists
    public static float _beforeLightBreakTime; // remaining time before light breaking in a room (played before - sound)
    public static float _lastPoltergeistTime; // house time of a last poltergeist event
    public static float _nextPortalEventTime; // nearest portal event (grow, before open, restore)
    public static int _animatedPoltergeistsCount; // current number of animated poltergeists in the level
    public static int _animatedPoltergeistsCountConst; // maximum number of animated poltergeist in the level
    public static float _animatedPoltergeistsCooldown; // cooldown time for static objects poltergeists
    public static float _animatedPoltergeistsMaxDelayTime; // maximum time of delay for static object after activation of portal
    public static float _lastAnimatedPoltergeistTime; // time really spent from the last partial recalc. of static objects poltergeists
    public static bool _timeForPoltergeist; // portal event takes place in near future, so no poltergeists

    // poltergeists struct
    public struct Poltergeist
    {
        public string name; // name of poltergeist
        public float probability; // probability of poltergeist activation
        public float cooldown; // minimum time between two consecutive poltergeists events
        public float nextEventTime; // time when next poltergeist's event could occur

        // constructor
        public Poltergeist(string newName, float newProbability, float newCooldown)
        {
            this.name = newName;
            // Settings give the probability as a percentage, so 5 becomes 0.05. It must stay above
            // zero because GetNextEventInterval divides by it.
            this.probability = newProbability / 100;
            this.cooldown = newCooldown;
            this.nextEventTime = 0;
            // A zero nextEventTime makes GetNextEventInterval take its first draw, so the first
            // event may come sooner than the cooldown.
            this.nextEventTime = GetNextEventInterval();
            if (World._showConsoleHints)
                World._console.AddLog("Poltergeist " + this.name.ToUpper() + " will possibly occur in " + Mathf.Round(this.nextEventTime).ToString(World._culture) + " seconds.", false);
        }

        // get next event interval time
        public float GetNextEventInterval()
        {
            float minInterval = this.cooldown;

            // Redraws until the interval is longer than the cooldown. The only exception is the
            // first draw made by the constructor.
            while (minInterval <= this.cooldown)
            {
                float rndVal = 1f;
                // UnityEngine.Random.value can return 1, and that would give Log10(0). It is
                // redrawn instead.
                while (rndVal == 1f)
                    rndVal = UnityEngine.Random.value;

                // Draws a random waiting time from a log curve, so a higher probability gives
                // shorter waits. With probability 0.05 and a draw of 0.5, Log10(0.5) = -0.301,
                // which gives 0.301 / 0.05 ≈ 6 seconds.
                minInterval = Mathf.Log10(1f - rndVal) / (-this.probability);

                if (this.nextEventTime == 0f)
                    break;
            }

            return minInterval;
        }
    }

    // constructor
    public PoltergeistCommon()
    {
    }

    // initialization
    public static void Initialize()
    {
        // One coefficient per house level. CreatePoltergeists reads it at index level - 1.
        _ptgProbCoef = Parsing.StringToFloatArray(World._settings["ptgProbCoef"]);
    }

    // read poltergeists settings
    public static void ReadPtgSettings(string ptgSettingsStr)
    {
        // The string holds alternating name and properties, as "name;props;name;props". A trailing
        // name with no properties is ignored by the loop bound.
        string[] ptgArray = ptgSettingsStr.Split(new char[] { ';' });
        for (int i = 0; i < ptgArray.Length - 1; i += 2)
        {
            // Names missing from the timeline are skipped, so they never get properties here.
            if (!World._timeline.ContainsKey(ptgArray[i])) continue; // inner poltergeist
            // A poltergeist is added only once the visit count reaches its timeline value.
            if (House._visitHomeCount < World._timeline[ptgArray[i]]) continue; // poltergeist is not available yet
            // If a name appears twice, the later properties replace the earlier ones.
            _ptgProperties[ptgArray[i]] = ptgArray[i + 1];
        }
    }

    // create poltergeists list
    public static void CreatePoltergeists()
    {
        foreach (KeyValuePair<string, string> ptgProperty in _ptgProperties)
        {
            string[] poltergeistsProps = ptgProperty.Value.Split(',');
            // House level 1 maps to index 0, so House._level must be at least 1.
            int houseLevel = House._level - 1;
            // Levels beyond the array reuse the last coefficient.
            if (houseLevel >= _ptgProbCoef.Length) houseLevel = _ptgProbCoef.Length - 1;
            // Properties are "probability,cooldown". A probability of 10 with a coefficient of 0.5
            // gives 5, which the constructor stores as 0.05.
            float probability = Convert.ToSingle(poltergeistsProps[0], World._culture) * _ptgProbCoef[houseLevel];
            // Poltergeists with zero or negative probability are never created, which also keeps
            // GetNextEventInterval from dividing by zero.
            if (probability > 0f)
            {
                float cooldown = Convert.ToSingle(poltergeistsProps[1], World._culture);
                _poltergeists[ptgProperty.Key] = new Poltergeist(ptgProperty.Key, probability, cooldown);
            }
        }
    }

    // check poltergeists in room
    public static bool CheckInRoom(int room, bool checkOnly = false)
    {
        // Only the first matching poltergeist is handled, because the loop breaks after it.
        for (int i = 0; i < _ptgScripts.Count; i++)
            if (_ptgScripts[i]._currentRoom == room && _ptgScripts[i]._behaviour != PoltergeistBase.Behaviours.DISAPPEAR)
            {   // if are poltergeists in this room
                // With checkOnly set, the method only reports presence and changes no poltergeist.
                if (checkOnly) return true;
                if (House._houseDesc[room]._lightState == Room.LightStates.ON)
                {   // if poltergeist is in the well lit room
                    // Only a fully visible poltergeist throws the hero out. One that is still
                    // fading in just disappears.
                    if (_ptgScripts[i]._alphaTotal == 1f)
                    {   // throw out hero
                        // Pending time events are dropped before the hero is thrown out of the
                        // room.
                        TimeEvent.ClearEvents(House._houseTime);
                        _ptgScripts[i].SwitchOnDisappear(PoltergeistBase._heroFadeTimeConst, false, true); // throw out hero
                        House.ChangeLevelTime(House._poltergeistEffectOnLightTurnOn);
                        if (World._state == World.States.HOUSE && House._throwOutOfPoltergeistRoom)
                        {   // switch to the corridor level
                            House._throwOutOfRoomAfterCameraFly = true;
                            World._gameCamera.SwitchOnFly(_ptgScripts[i]._posX, _ptgScripts[i]._posY + GameCamera._heroOffsetY, GameCamera._minZ, waitTime: PoltergeistBase._heroFadeTimeConst, distTime: 1, speedStyle: true);
                        }
                    }
                    else
                    {   // switch on disappear for all poltergeists in the current room
                        _ptgScripts[i].SwitchOnDisappear(0.5f, false, false);
                    }
                } else
                {   // switch on appear next poltergeist step
                    _ptgScripts[i].SwitchOnAppear(PoltergeistBase._heroFadeTimeConst);
                }
                break;
            }

        // Without checkOnly the method always returns false, even when it acted on a poltergeist.
        return false;
    }

    // define next portal restore time
    public static void DefineNextPortalEventTime()
    {
        // 1000 stands for "no portal event" and is compared with house time in Update.
        _nextPortalEventTime = 1000f;

        // search grow time
        for (int i = 0; i < PortalCommon._portalScripts.Count; i++)
            if (PortalCommon._portalScripts[i]._state == Portal.States.GROW)
            {   // calc. grow time
                // Portals store the remaining time, so house time is added to get an absolute
                // time. For example, house time 120 plus 15 remaining gives 135.
                float growTime = House._houseTime + PortalCommon._portalScripts[i]._growTime;
                if (growTime < PoltergeistCommon._nextPortalEventTime) PoltergeistCommon._nextPortalEventTime = growTime;
            }

        // search before open stage
        for (int i = 0; i < PortalCommon._portalScripts.Count; i++)
            if (PortalCommon._portalScripts[i]._state == Portal.States.BEFORE_OPEN)
            {   // calc. before open time
                float beforeOpenTime = House._houseTime + PortalCommon._portalScripts[i]._beforeOpenTime;
                if (beforeOpenTime < PoltergeistCommon._nextPortalEventTime) PoltergeistCommon._nextPortalEventTime = beforeOpenTime;
            }

        // search restore time
        for (int i = 0; i < PortalCommon._portalScripts.Count; i++)
            if (PortalCommon._portalScripts[i]._state == Portal.States.RESTORE)
            {   // calc. restore time
                float restoreTime = House._houseTime + PortalCommon._portalScripts[i]._restoreTime;
                if (restoreTime < PoltergeistCommon._nextPortalEventTime) PoltergeistCommon._nextPortalEventTime = restoreTime;
            }
    }

    // update poltergeists
    public static void Update()
    {
        // A poltergeist may act only when three things hold: the start time has passed, the
        // interval since the last event has passed, and no portal event falls within the next
        // interval. With an interval of 20 at house time 100, a portal event at 110 blocks it and
        // one at 130 does not.
        if (House._houseTime > _poltergeistsStartTime && ((House._houseTime - _lastPoltergeistTime) > _poltergeistsInterval) &&
            (_nextPortalEventTime < House._houseTime || _nextPortalEventTime - House._houseTime > _poltergeistsInterval)
            )
        {   // is it time to check possibility for new poltergeist?
            _timeForPoltergeist = true;
        } else _timeForPoltergeist = false;

        for (int i = 0; i < _poltergeists.Count; i++)
        {   // check each poltergeist for probability
            // Every due poltergeist is rescheduled, even if it was blocked or failed. A blocked
            // event is skipped, not held back.
            if (_poltergeists.ElementAt(i).Value.nextEventTime <= House._houseTime)
            {
                if (_timeForPoltergeist)
                {   // if it is time and poltergeist inscribes, calc. chance of its activation
                    bool ptgActivated = false;
                    // event of light turning off
                    if (_poltergeists.ElementAt(i).Key == "light_turn_off")
                        ptgActivated = PtgLight(Room.LightStates.OFF);
                    // event of light breaking with the sound of glass crushing
                    else if (_poltergeists.ElementAt(i).Key == "light_break")
                        ptgActivated = PtgLight(Room.LightStates.BROKEN);
                    // event of storm
                    else if (_poltergeists.ElementAt(i).Key == "thunder")
                        ptgActivated = PtgThunder();
                    // event of scary sounds
                    else if (_poltergeists.ElementAt(i).Key == "scary_sound")
                        ptgActivated = PtgScarySound();
                    // event of leaves ball
                    else if (_poltergeists.ElementAt(i).Key == "leaves_branches_ball_small" || _poltergeists.ElementAt(i).Key == "leaves_branches_ball_big")
                        ptgActivated = PtgLeavesBranchesBall(_poltergeists.ElementAt(i).Key);
                    // static objects poltergeists appear at their places and don't show up
                    else if (_poltergeists.ElementAt(i).Key == "box_man" || _poltergeists.ElementAt(i).Key == "hive" ||
                        _poltergeists.ElementAt(i).Key == "leaves_face" || _poltergeists.ElementAt(i).Key == "leaves_man_1" ||
                        _poltergeists.ElementAt(i).Key == "leaves_man_2" || _poltergeists.ElementAt(i).Key == "leaves_man_3" ||
                        _poltergeists.ElementAt(i).Key == "leaves_man_4" || _poltergeists.ElementAt(i).Key == "leaves_man_5" ||
                        _poltergeists.ElementAt(i).Key == "masks" || _poltergeists.ElementAt(i).Key == "sack_man" ||
                        _poltergeists.ElementAt(i).Key == "spider_ptg"
                        )
                            ptgActivated = PtgStaticObject(_poltergeists.ElementAt(i).Key);

                    // Only a poltergeist that really happened restarts the interval. Failed
                    // attempts leave it unchanged.
                    if (ptgActivated) _lastPoltergeistTime = House._houseTime; // reset cooldown timer
                }

                // choose next possible poltergeist time moment
                Poltergeist nextPoltergeist = _poltergeists[_poltergeists.ElementAt(i).Key];
                // The copy still holds its previous nonzero event time, so this draw keeps to the
                // cooldown.
                float delayTime = nextPoltergeist.GetNextEventInterval();
                nextPoltergeist.nextEventTime = House._houseTime + delayTime;
                // Poltergeist is a struct, so the changed copy must be written back into the
                // dictionary.
                _poltergeists[_poltergeists.ElementAt(i).Key] = nextPoltergeist;
                if (World._showConsoleHints)
                    World._console.AddLog("Poltergeist " + nextPoltergeist.name.ToUpper() + " will possibly occur in " + Mathf.Round(delayTime).ToString(World._culture) + " seconds.", false);
            }
        }

        // break light in the room
        if (_beforeLightBreakTime > 0f)
        {   // decrease time
            // This counts down in frame time, not house time, until the announcement clip has
            // played.
            _beforeLightBreakTime -= Time.deltaTime;
        }
        else if (_lightBreakRoom != -1)
        {   // break the light and reset room index
            // The break happens on the first frame after the countdown runs out.
            RoomLight.BreakLight(_lightBreakRoom, Sounds._soundsSource); // break light
            World._console.AddLog("Light was broken in room " + _lightBreakRoom.ToString(World._culture) + ".", false);
            _lightBreakRoom = -1; // reset light index
        }
    }

    // poltergeist event of light turning off and breaking
    private static bool PtgLight(Room.LightStates lightState)
    {
        // create list of well lit rooms
        List<int> wellLitRooms = new List<int>();
        // Only rooms with the light ON can be chosen. Rooms that are off or broken are ignored.
        for (int i = 0; i < House._houseDesc.Count; i++)
            if (House._houseDesc[i]._lightState == Room.LightStates.ON)
                wellLitRooms.Add(i);

        // Returning false leaves _lastPoltergeistTime unchanged.
        if (wellLitRooms.Count == 0)
        {
            World._console.AddLog("There are no rooms where light is turned on.", false);
            return false;
        }

        if (lightState == Room.LightStates.OFF)
            World._console.AddLog("Poltergeist LIGHT_TURN_OFF has occured.", false);
        else if (lightState == Room.LightStates.BROKEN)
            World._console.AddLog("Poltergeist LIGHT_BREAK has occured.", false);

        // Random.Range with int bounds excludes the upper bound, so every index is valid.
        int rndRoomIndex = wellLitRooms[UnityEngine.Random.Range(0, wellLitRooms.Count)];
        if (lightState == Room.LightStates.OFF)
        {   // just turn of the light, while the hero in corridor
            RoomLight.TurnLight(rndRoomIndex, lightState, ignoreRoomIndex: false);
            World._console.AddLog("Light was turned off in room " + rndRoomIndex.ToString(World._culture) + ".", false);
        }
        else if (lightState == Room.LightStates.BROKEN)
        {
            // The two ways of breaking the light are equally likely.
            if (UnityEngine.Random.value < 0.5f)
            {   // sometimes breaks the light with glass sound effect without any preparations
                RoomLight.BreakLight(rndRoomIndex, Sounds._soundsSource); // break light
                World._console.AddLog("Light was broken in room " + rndRoomIndex.ToString(World._culture) + ".", false);
            }
            else
            {   // sometimes breaks the light with glass sound effect after note about invasion
                Sounds.Audio announcementAudio = Sounds.GetRandomAudio("invasion");
                Sounds.PlaySingleSound(Sounds._soundsSource, announcementAudio);
                // The break is put off until the announcement ends, and Update finishes it. A
                // second delayed break before then replaces the pending room.
                PoltergeistCommon._beforeLightBreakTime = announcementAudio.clip.length; // remaining before break
                PoltergeistCommon._lightBreakRoom = rndRoomIndex; // room index for the next update
            }
        }

        return true;
    }

    // poltergeist event of thunder
    private static bool PtgThunder()
    {
        if (Lightning.Run(World._hero._currentRoom, checkDistance: false)) World._console.AddLog("Poltergeist THUNDER has occured.", false);
        else return false;
        return true;
    }

    // poltergeist event of scary sound
    private static bool PtgScarySound()
    {
        World._console.AddLog("Poltergeist SCARY_SOUND has occured.", false);
        Sounds.Audio scarySoundAudio;
        // In a room with interior sign "ub2", the bathroom rats clip is left out.
        if (House._houseDesc[World._hero._currentRoom]._interiorSign == "ub2") // bathroom
        {
            List<Sounds.Audio> exceptClips = new List<Sounds.Audio>();
            exceptClips.Add(Sounds._audio["bathroom_rats"]);
            scarySoundAudio = Sounds.GetRandomAudio("scary_house", exceptDialogClips: exceptClips);
        } else scarySoundAudio = Sounds.GetRandomAudio("scary_house");
        // A null clip means no sound was found, so nothing plays and the event does not count.
        if (scarySoundAudio.clip != null)
        {
            Sounds.PlaySingleSound(Sounds._soundsSource, scarySoundAudio);
            return true;
        }
        return false;
    }

    // poltergeist event of ball made of leaves and branches sprouting from the floor
    public static bool PtgLeavesBranchesBall(string ptgName)
    {
        if (World._hero._state == Hero.States.NORMAL)
        {   // only in normal states
            float width; PoltergeistCommon.Poltergeists pType;
            if (ptgName == "leaves_branches_ball_big")
            {
                // The width is stored as the half width. It also raises the ball's centre above
                // the floor.
                width = 0.73f;
                pType = Poltergeists.LEAVES_BRANCHES_BALL_BIG;
            }
            else
            {
                width = 0.4f;
                pType = Poltergeists.LEAVES_BRANCHES_BALL_SMALL;
            }

            // The hero's position in room coordinates is the world x minus the room's left x.
            HouseBuilder.RoomPoint heroRoomPoint = new HouseBuilder.RoomPoint(World._hero._currentRoom, World._hero._posX - House._houseDesc[World._hero._currentRoom]._x); // hero pos. conv. to room point
            float poltergeistDist = 6f * PoltergeistStatic._distFromHeroCoef; // ptg. distance from hero
            HouseBuilder.RoomPoint room = PathFinding.FindRoomPointInRadius(House._houseDesc, heroRoomPoint,
                poltergeistDist, width, 0);

            // A room of -1 means no free spot was found. Rooms that already hold a poltergeist are
            // skipped.
            if (room.room != -1 && !CheckInRoom(room.room, true))
            {   // create the poltergeist
                World._console.AddLog("Poltergeist " + ptgName.ToUpper() + " has occured (room " + room.room.ToString(World._culture) + ").", false);
                Vector3 pos = new Vector3(House._houseDesc[room.room]._x + room.x, House._houseDesc[room.room]._floor * HouseBuilder._roomHeight + width, PoltergeistBase._defaultDepth);
                // The ball model is turned 90 degrees about the X axis.
                GameObject obj = (GameObject)UnityEngine.Object.Instantiate(House._originals[ptgName], pos, Quaternion.AngleAxis(90f, new Vector3(1f, 0f, 0f)));
                obj.transform.parent = PoltergeistCommon._poltergeistsTransform; // inside of poltergeists gameobject
                // All balls share this name. Static objects are named by their poltergeist name
                // instead.
                obj.name = "ptg_ball";
                PoltergeistBall ptgScript = obj.AddComponent<PoltergeistBall>(); // script

                ptgScript._ptgType = pType; // type of the poltergeist
                ptgScript._halfWidth = width; // width
                ptgScript._currentRoom = room.room; // current room
                PoltergeistCommon._ptgScripts.Add(ptgScript); // add to the scripts list
                return true;
            } else
                if (World._showConsoleHints) World._console.AddLog("Poltergeist " + ptgName.ToUpper() + " has not occured because of lack of space (room " + room.room.ToString(World._culture) + ").", false);
        } else
            if (World._showConsoleHints) World._console.AddLog("Poltergeist " + ptgName.ToUpper() + " has not occured because hero is not in NORMAL state.", false);
        return false;
    }

    // poltergeist event of static object
    public static bool PtgStaticObject(string ptgName)
    {
        // A name not listed below keeps width 0 and type BOX_MAN. Update calls this only with the
        // listed names.
        float width = 0f; PoltergeistCommon.Poltergeists pType = Poltergeists.BOX_MAN ;
        if (ptgName == "box_man") { width = 0.6f; pType = Poltergeists.BOX_MAN; }
        else if (ptgName == "hive") { width = 0.7f; pType = Poltergeists.HIVE; }
        else if (ptgName == "leaves_face") { width = 0.8f; pType = Poltergeists.LEAVES_FACE; }
        else if (ptgName == "leaves_man_1") { width = 0.5f; pType = Poltergeists.LEAVES_MAN_1; }
        else if (ptgName == "leaves_man_2") { width = 0.5f; pType = Poltergeists.LEAVES_MAN_2; }
        else if (ptgName == "leaves_man_3") { width = 0.8f; pType = Poltergeists.LEAVES_MAN_3; }
        else if (ptgName == "leaves_man_4") { width = 1f; pType = Poltergeists.LEAVES_MAN_4; }
        else if (ptgName == "leaves_man_5") { width = 0.6f; pType = Poltergeists.LEAVES_MAN_5; }
        else if (ptgName == "masks") { width = 0.9f; pType = Poltergeists.MASKS; }
        else if (ptgName == "sack_man") { width = 0.7f; pType = Poltergeists.SACK_MAN; }
        else if (ptgName == "spider_ptg") { width = 0.9f; pType = Poltergeists.SPIDER; }

        if (World._hero._state == Hero.States.NORMAL)
        {   // only in normal state, hero looks away
            HouseBuilder.RoomPoint heroRoomPoint = new HouseBuilder.RoomPoint(World._hero._currentRoom, World._hero._posX - House._houseDesc[World._hero._currentRoom]._x); // hero pos. conv. to room point
            float poltergeistDist = 6f * PoltergeistStatic._distFromHeroCoef; // ptg. distance from hero
            // The search direction is the opposite of the hero's horizontal direction.
            HouseBuilder.RoomPoint room = PathFinding.FindRoomPointInRadius(House._houseDesc, heroRoomPoint,
                poltergeistDist, width, -1 * World._hero._horDir);

            if (room.room != -1 && !(CheckInRoom(room.room, true)))
            {   // create the poltergeist
                World._console.AddLog("Poltergeist " + ptgName.ToUpper() + " has occured (room " + room.room.ToString(World._culture) + ").", false);
                // Static objects use one shared height over the floor, whatever their width.
                Vector3 pos = new Vector3(House._houseDesc[room.room]._x + room.x, House._houseDesc[room.room]._floor * HouseBuilder._roomHeight + PoltergeistStatic._heightOverFloor, PoltergeistBase._defaultDepth);
                GameObject obj = (GameObject)UnityEngine.Object.Instantiate(House._originals[ptgName], pos, World._modelRotation);
                obj.transform.parent = PoltergeistCommon._poltergeistsTransform; // inside of poltergeists gameobject
                obj.name = ptgName;

                PoltergeistStatic ptgScript = obj.AddComponent<PoltergeistStatic>(); // script
                ptgScript._ptgType = pType; // type of the poltergeist
                ptgScript._currentRoom = room.room; // current room
                ptgScript._halfWidth = width;
                PoltergeistCommon._ptgScripts.Add(ptgScript); // add to the scripts list
                return true;
            } else
                if (World._showConsoleHints) World._console.AddLog("Poltergeist " + ptgName.ToUpper() + " has not occured because of lack of space (room " + room.room.ToString(World._culture) + ").", false);
        } else
            if (World._showConsoleHints) World._console.AddLog("Poltergeist " + ptgName.ToUpper() + " has not occured because hero is not in NORMAL state.", false);
        return false;
    }
}
