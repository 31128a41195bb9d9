/*
 * Loads phrase definitions from the embedded "phrases" settings into a static table, queues
 * delayed game events, and fires each one once its delay has passed and the hero is idle.
 * ReadSettings must run first to build _phrases, _counters and _runEventCount, and ClearEvents or
 * ResetEventTime must create the _events list before AddEvent or Update touch it. Update
 * dispatches a due event by type: a movie, a tutorial, a camera zoom flight, or a phrase. Phrases
 * go through PlayOnEvent, which filters them by probability, house, visit count, portal state and
 * ordered counters, then picks one at random. Per-run limits in _runEventCount stop an event from
 * being queued once it has fired enough, and the ResetOn methods restore playcounts, probabilities
 * and counters for a new level or a new game.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TimeEvent
{
    public enum EventTypes { MOVIE, PHRASE, TUTORIAL, PHRASE_ZOOM };
    public enum HouseTypes { ANY, OWN, OTHER_ANY, OTHER };
    public enum PhraseTypes { HERO, DIARY, NONE };
    public enum PortalTypes { ANY, NO_PORTAL, PORTAL };
    /// <summary>
    /// ONCE and ONCE_PER_LEVEL block a phrase after it has played, and ONCE_PER_LEVEL is cleared in
    /// ResetOnNewLevel. REDUCE and REDUCE_PER_LEVEL let the phrase play again but divide its event
    /// probabilities by Playcount.val each time it plays.
    /// </summary>
    public enum PlaycountTypes { ONCE, REDUCE, ONCE_PER_LEVEL, REDUCE_PER_LEVEL };

    public struct Playcount
    {
        public PlaycountTypes type;
        /// <summary>
        /// Divisor applied to the phrase's event probabilities by the REDUCE types; the ONCE types
        /// ignore it.
        /// </summary>
        public float val;
    }

    public struct Phrase
    {
        public PhraseTypes phraseType;
        public Dictionary<string, float> strings; // string - probability of phrase
        public Dictionary<string, float> events; // unity event name - probability of phrase during this event
        /// <summary>
        /// Original probabilities from settings; events is the live copy that REDUCE playcounts
        /// shrink and that the reset methods rebuild from this one.
        /// </summary>
        public Dictionary<string, float> eventsConst;
        /// <summary>
        /// Configured playcount; playcount is the working copy that starts equal to it and has its
        /// val restored from it on reset.
        /// </summary>
        public Playcount playcountConst;
        public Playcount playcount;
        public PhraseHouse house;
        /// <summary>
        /// The phrase is eligible only once House._visitHomeCount has reached this value; defaults
        /// to 1.
        /// </summary>
        public int visitHomeCount;
        /// <summary>
        /// A number of -1 means the phrase has no counter; otherwise it may play only when its
        /// number is the lowest one left in _counters under this name.
        /// </summary>
        public Counter counter;
        /// <summary>
        /// Concretely the phrase passes while the named counter list is empty or its lowest
        /// remaining number is above initCounter.number, e.g. init 2 passes with [3,5] left but not
        /// with [2,3].
        /// </summary>
        public Counter initCounter; // can be played only after initCounter
        public PortalTypes portal;
        /// <summary>
        /// Set when PlayOnEvent chooses the phrase; only the ONCE types check it.
        /// </summary>
        public bool played;
    }

    public struct Counter
    {
        public string name;
        public int number;

        public Counter(string newName, int newNumber)
        {
            name = newName;
            number = newNumber;
        }
    }

    public struct PhraseHouse
    {
        public HouseTypes type;
        /// <summary>
        /// Listed house levels; under the OTHER type the current House._level must appear here.
        /// </summary>
        public int[] numbers;
    }

    /// <summary>
    /// delayTime counts from _lastEventTime, not from when the event was queued, so firing any
    /// event restarts the wait for the rest. zoomPos is used only by PHRASE_ZOOM, and
    /// ignoreHeroActionObject lets the event fire while the hero has an action object.
    /// </summary>
    private struct DelayedEvent
    {
        public EventTypes type;
        public string name;
        public float delayTime;
        public Vector3 zoomPos;
        public bool ignoreHeroActionObject;

        public DelayedEvent(EventTypes typeNew, string nameNew, float delayTimeNew = 0f, bool ignoreHeroActionObjectNew = false)
        {
            type = typeNew;
            name = nameNew;
            delayTime = delayTimeNew;
            zoomPos = Vector3.zero;
            ignoreHeroActionObject = ignoreHeroActionObjectNew;
        }

        public DelayedEvent(EventTypes typeNew, string nameNew, float delayTimeNew, Vector3 zoomPosNew)
        {
            type = typeNew;
            name = nameNew;
            delayTime = delayTimeNew;
            zoomPos = zoomPosNew;
            ignoreHeroActionObject = false;
        }
    }

    /// <summary>
    /// countConst is how many times the event may fire in a game; Update increments count when it
    /// fires and AddEvent refuses the event once count reaches countConst.
    /// </summary>
    public struct EventCount
    {
        public int countConst;
        public int count;

        public EventCount(int countConstNew)
        {
            countConst = countConstNew;
            count = 0;
        }
    }

    /// <summary>
    /// Null until ClearEvents or ResetEventTime creates it.
    /// </summary>
    private static List<DelayedEvent> _events;

    /// <summary>
    /// Base time for every queued delay, in the clock of the current state (corridor, forest or
    /// house). Set when an event fires, on ClearEvents, or by AddEvent with updateLastEventTime.
    /// </summary>
    public static float _lastEventTime;

    /// <summary>
    /// All seven flags are cleared together in ResetOnNewGame; PlayOnEvent sets the first two when
    /// the matching phrase strings are spoken.
    /// </summary>
    public static bool _firstPhraseOnHomeWakePlayed;
    public static bool _firstPhraseOnHomeRoomPlayed;
    public static bool _firstPhraseOnBukaWakePlayed;
    public static bool _manualZoomOutOccurred;
    public static bool _manualZoomOutOnBukaOccurred;
    public static bool _winterPoemPlayed;
    public static bool _corridorBukaCameMusicPlayed;

    public static Dictionary<string, Phrase> _phrases;
    /// <summary>
    /// Key is a counter name; values are the counter numbers of phrases still waiting, and
    /// PlayOnEvent removes the head when its phrase plays. Equal numbers are kept as separate
    /// entries.
    /// </summary>
    public static Dictionary<string, List<int>> _counters; // each list is sorted (phrase with lowest number played first)
    public static Dictionary<string, EventCount> _runEventCount;

    /// <summary>
    /// Names of counters declared with type "reset"; a name may repeat when several phrases share
    /// it.
    /// </summary>
    private static List<string> _resetableCountersNames;
    /// <summary>
    /// Full starting lists of the reset counters, copied back into _counters on every new level.
    /// </summary>
    private static Dictionary<string, List<int>> _resetableCounters;

    public static void ReadSettings()
    {
        Dictionary<string, string> properties = new Dictionary<string, string>();
        World.ReadEmbeddedSettings("phrases", properties, string.Empty, true, true);

        _phrases = new Dictionary<string, Phrase>();
        _resetableCountersNames = new List<string>();

        foreach (var entry in properties)
        {
            // Keys look like "<phrase>_<setting>" and are split at the first underscore only, e.g.
            // "wake_playcount_type" gives phrase "wake" and setting "playcount_type". Companion
            // keys like that match no branch below and are read only by their parent setting's
            // branch.
            string[] keys = entry.Key.Split(new[] { '_' }, 2);
            string name = keys[0];
            string settingName = keys[1];

            Phrase newPhrase;
            // Phrase is a struct, so this is a copy that must be stored back at the end of the
            // loop.
            if (_phrases.ContainsKey(name)) newPhrase = _phrases[name];
            else
            {
                newPhrase = new Phrase();
                newPhrase.strings = new Dictionary<string, float>();
                newPhrase.phraseType = PhraseTypes.HERO;
                newPhrase.playcount = newPhrase.playcountConst = new Playcount() { type = PlaycountTypes.ONCE };
                newPhrase.house = new PhraseHouse() { type = HouseTypes.ANY };
                newPhrase.visitHomeCount = 1;
                // Both counters start at -1, meaning unused; being structs, the two are
                // independent copies.
                newPhrase.initCounter = newPhrase.counter = new Counter() { number = -1 };
                newPhrase.portal = PortalTypes.ANY;
                newPhrase.played = false;
            }

            if (settingName == "strings")
            {
                // A "none" phrase can still be chosen but plays nothing, and its strings stay
                // empty.
                if (entry.Value == "none") newPhrase.phraseType = PhraseTypes.NONE;
                else
                {
                    // strings maps phrase string ids to the weights that Parsing.RandomItem picks
                    // from.
                    newPhrase.strings = Parsing.ParseItemsString(entry.Value, 100f);

                    string type = string.Empty;
                    // Without a type key the phrase is a hero line; an unknown type leaves the
                    // earlier phraseType.
                    if (!properties.TryGetValue(name + "_strings_type", out type)) type = "hero";
                    if (type == "hero") newPhrase.phraseType = PhraseTypes.HERO;
                    else if (type == "diary") newPhrase.phraseType = PhraseTypes.DIARY;
                }
            }
            else if (settingName == "events")
            {
                // Each value is compared against a roll of 0–100 in PlayOnEvent, so 30 means the
                // phrase passes about 30% of the time.
                newPhrase.events = Parsing.ParseItemsString(entry.Value, 100f);
                newPhrase.eventsConst = new Dictionary<string, float>(newPhrase.events);
            }
            else if (settingName == "playcount")
            {
                string type = string.Empty;
                // No type key means ONCE; an unknown value leaves the type already set.
                if (properties.TryGetValue(name + "_playcount_type", out type))
                {
                    if (type == "once") newPhrase.playcountConst.type = PlaycountTypes.ONCE;
                    else if (type == "reduce") newPhrase.playcountConst.type = PlaycountTypes.REDUCE;
                    else if (type == "once_per_level") newPhrase.playcountConst.type = PlaycountTypes.ONCE_PER_LEVEL;
                    else if (type == "reduce_per_level") newPhrase.playcountConst.type = PlaycountTypes.REDUCE_PER_LEVEL;
                }
                else newPhrase.playcountConst.type = PlaycountTypes.ONCE;
                
                // Parsed with World._culture so the decimal separator does not depend on the
                // machine locale.
                newPhrase.playcountConst.val = System.Convert.ToSingle(entry.Value, World._culture);
                newPhrase.playcount = newPhrase.playcountConst;
            }
            else if (settingName == "house")
            {
                newPhrase.house.numbers = Parsing.StringToIntArray(entry.Value);

                string type = string.Empty;
                if (properties.TryGetValue(name + "_house_type", out type))
                {
                    if (type == "any") newPhrase.house.type = HouseTypes.ANY;
                    else if (type == "my") newPhrase.house.type = HouseTypes.OWN;
                    else if (type == "other")
                    {
                        // "my" means house level 1 only. "other" with the single number 0 means
                        // any level except 1; otherwise only the listed levels.
                        if (newPhrase.house.numbers.Length == 1 && newPhrase.house.numbers[0] == 0) newPhrase.house.type = HouseTypes.OTHER_ANY;
                        else newPhrase.house.type = HouseTypes.OTHER;
                    }
                }
                else newPhrase.house.type = HouseTypes.ANY;
            }
            else if (settingName == "visit_home")
                newPhrase.visitHomeCount = System.Convert.ToInt32(entry.Value, World._culture);
            else if (settingName == "counter")
            {
                string counterName = string.Empty;
                // The counter number is kept only when a companion "_counter_name" key exists;
                // otherwise the phrase stays without a counter and the problem is logged.
                if (properties.TryGetValue(name + "_counter_name", out counterName))
                {
                    newPhrase.counter.name = counterName;
                    newPhrase.counter.number = System.Convert.ToInt32(entry.Value, World._culture);

                    string init = string.Empty;
                    if (properties.TryGetValue(name + "_counter_init", out init))
                    {
                        // Init value has the form "name:number", e.g. "intro:2".
                        string[] values = init.Split(':');
                        newPhrase.initCounter.name = values[0];
                        newPhrase.initCounter.number = System.Convert.ToInt32(values[1], World._culture);
                    }

                    string type = string.Empty;
                    if (properties.TryGetValue(name + "_counter_type", out type))
                        if (type == "reset") _resetableCountersNames.Add(newPhrase.counter.name);
                }
                else
                {
                    Debug.Log("EXCEPTION: property '" + name + "_counter' doesn't have attribute 'name' (phrases.xml).");
                }
            }
            else if (settingName == "portal")
            {
                string type = string.Empty;
                if (!properties.TryGetValue(name + "_portal_type", out type)) type = "any";

                if (type == "noportal") newPhrase.portal = PortalTypes.NO_PORTAL;
                else if (type == "portal") newPhrase.portal = PortalTypes.PORTAL;
                else if (type == "any") newPhrase.portal = PortalTypes.ANY;
            }

            // Stored back on every key, so companion keys also create the phrase entry with its
            // defaults.
            _phrases[name] = newPhrase;
        }

        // Must follow the loop because it builds the counter lists from all parsed phrases.
        ResetCounters();

        // Per-run limits are set in code rather than read from settings; events not listed here
        // have no limit.
        _runEventCount = new Dictionary<string, EventCount>();
        _runEventCount["clock_wind_up"] = new EventCount(3);
        _runEventCount["forest_insanity"] = new EventCount(1);
        _runEventCount["forest_ver_move"] = new EventCount(3);
        _runEventCount["open_transfer_door"] = new EventCount(2);
        _runEventCount["repair_light_with_ghost"] = new EventCount(1);
        _runEventCount["sanity_30_percent"] = new EventCount(1);
        _runEventCount["sanity_70_percent"] = new EventCount(1);
        _runEventCount["tutorial_clock"] = new EventCount(2);
        _runEventCount["tutorial_forest_ver_move"] = new EventCount(3);
        _runEventCount["tutorial_forest_house"] = new EventCount(3);
        _runEventCount["tutorial_hide"] = new EventCount(2);
        _runEventCount["tutorial_interior"] = new EventCount(2);
        _runEventCount["tutorial_open_door"] = new EventCount(2);
        _runEventCount["tutorial_open_door_progress"] = new EventCount(2);
        _runEventCount["tutorial_portal"] = new EventCount(2);
        _runEventCount["tutorial_repair_light"] = new EventCount(2);
        _runEventCount["tutorial_repair_light_progress"] = new EventCount(2);
        _runEventCount["tutorial_turn_on_light"] = new EventCount(2);
        _runEventCount["tutorial_zoom_out_win"] = new EventCount(10);
        _runEventCount["tutorial_zoom_out_mac"] = new EventCount(10);

        // Mobile-only tutorials; ResetOnNewLevel may still add the mobile zoom entry on any
        // platform.
        if (World._mobile)
        {
            _runEventCount["tutorial_house_ladder_move_up"] = new EventCount(10);
            _runEventCount["tutorial_house_ladder_move_down"] = new EventCount(10);
            _runEventCount["tutorial_zoom_out_mobile"] = new EventCount(10);
        }
    }

    /// <summary>
    /// Groups the counter numbers of every phrase with a counter by name and sorts each list
    /// ascending, e.g. numbers 3, 1 and 2 on counter "c" give [1,2,3], so the phrase numbered 1
    /// plays first. It then snapshots the reset counters from the fresh lists.
    /// </summary>
    private static void ResetCounters()
    {
        _counters = new Dictionary<string, List<int>>();
        foreach (var pair in _phrases)
        {
            Phrase data = pair.Value;
            if (data.counter.number != -1)
            {
                if (!_counters.ContainsKey(pair.Value.counter.name)) _counters[pair.Value.counter.name] = new List<int>();
                _counters[pair.Value.counter.name].Add(pair.Value.counter.number);
            }
        }

        foreach (var pair in _counters) pair.Value.Sort();

        _resetableCounters = new Dictionary<string, List<int>>();
        foreach (string counterName in _resetableCountersNames) _resetableCounters[counterName] = new List<int>(_counters[counterName]);
    }

    /// <summary>
    /// Returns true when the event was queued. The limit check compares fired counts, not queued
    /// ones, so one named event can be queued several times before any copy fires.
    /// </summary>
    public static bool AddEvent(EventTypes type, string name, float delayTime = 0f, bool ignoreHeroActionObject = false, bool updateLastEventTime = false, bool deleteEventsOfTheSameType = false)
    {
        if (updateLastEventTime)
        {
            // Other states leave _lastEventTime unchanged.
            if (World._state == World.States.CORRIDOR) _lastEventTime = Corridor._corridorTime;
            else if (World._state == World.States.FOREST) _lastEventTime = Forest._forestTime;
            else if (World._state == World.States.HOUSE) _lastEventTime = House._houseTime;
        }

        if (!_runEventCount.ContainsKey(name) || (_runEventCount.ContainsKey(name) && _runEventCount[name].count < _runEventCount[name].countConst))
        {
            if (deleteEventsOfTheSameType)
            {
                // Removes every queued event of the same EventTypes, whatever its name.
                for (int i = 0; i < _events.Count; i++)
                {
                    if (_events[i].type == type)
                    {
                        _events.RemoveAt(i);
                        // Steps back so the element shifted into slot i is also checked.
                        i--;
                    }
                }
            }

            _events.Add(new DelayedEvent(type, name, delayTime, ignoreHeroActionObject));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Overload for camera zoom events with a fly target. It has no delete option, and the event
    /// always waits for the hero's action object to clear.
    /// </summary>
    public static bool AddEvent(EventTypes type, string name, float delayTime, Vector3 zoomPos, bool updateLastEventTime = false)
    {
        if (updateLastEventTime)
        {
            if (World._state == World.States.CORRIDOR) _lastEventTime = Corridor._corridorTime;
            else if (World._state == World.States.FOREST) _lastEventTime = Forest._forestTime;
            else if (World._state == World.States.HOUSE) _lastEventTime = House._houseTime;
        }

        if (!_runEventCount.ContainsKey(name) || (_runEventCount.ContainsKey(name) && _runEventCount[name].count < _runEventCount[name].countConst))
        {
            _events.Add(new DelayedEvent(type, name, delayTime, zoomPos));
            return true;
        }

        return false;
    }

    /// <summary>
    /// currentTime must be in the same clock that Update later receives, since queued delays are
    /// measured from it.
    /// </summary>
    public static void ClearEvents(float currentTime)
    {
        _events = new List<DelayedEvent>();
        _lastEventTime = currentTime;
    }

    /// <summary>
    /// An event fires only when its delay since _lastEventTime has passed, the hero has no action
    /// object (unless the event ignores it), and the hero is NORMAL and not winding a clock,
    /// speaking, swapping or moving in the forest. Firing resets _lastEventTime, so in one pass
    /// only zero-delay events can follow: with last 5 at time 10, a zero-delay event fires, then a
    /// 2-second one needs time 12.
    /// </summary>
    public static void Update(float currentTime)
    {
        for (int i = 0; i < _events.Count; i++)
        {
            if (currentTime >= _lastEventTime + _events[i].delayTime)
            {
                if (World._hero._actionObject == null || _events[i].ignoreHeroActionObject)
                {
                    if (World._hero._state == Hero.States.NORMAL && World._hero._clockWindUp == null && !Hero._speaking && !World._hero._swapping && !World._hero._forestMoving)
                    {
                        World._console.AddLog("Event " + _events[i].name.ToUpper() + " has occured.");

                        // Event name is looked up in Movie._sceneNames to get the scene to play.
                        if (_events[i].type == EventTypes.MOVIE)
                            Movie.Play(Movie._sceneNames[_events[i].name]);
                        else if (_events[i].type == EventTypes.PHRASE)
                            PlayOnEvent(_events[i].name);
                        else if (_events[i].type == EventTypes.TUTORIAL)
                        {
                            if (World._state == World.States.HOUSE) House._hud.SetTutorial(_events[i].name);
                            else if (World._state == World.States.FOREST) Forest._hud.SetTutorial(_events[i].name);
                        }
                        else if (_events[i].type == EventTypes.PHRASE_ZOOM)
                        {
                            float flyTime = 0.5f;
                            // Before Buka appears (visit count below the threshold), the
                            // "room_added" flight is slowed to 3 seconds.
                            if (_events[i].name == "room_added" && House._visitHomeCount < Buka._bukaAppearsAfterVisitHomeCount) flyTime = 3f;

                            if (World._state == World.States.HOUSE) House._hud._view = HUD.ViewTypes.NOTHING;
                            // Clears the selection of the hero's current interior object before
                            // the camera flies to zoomPos.
                            House._houseDesc[World._hero._currentRoom].ChangeInteriorObjectSelection(World._hero._currentActiveInteriorObject, false, false);
                            World._gameCamera.SwitchOnFly(_events[i].zoomPos.x, _events[i].zoomPos.y, _events[i].zoomPos.z, flyTime, true, 2f, _events[i].name);
                            Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["camera_fly"]);
                        }

                        // Count grows only when the event fires, which is what AddEvent's limit
                        // checks.
                        if (_runEventCount.ContainsKey(_events[i].name))
                        {
                            EventCount data = _runEventCount[_events[i].name];
                            data.count++;
                            _runEventCount[_events[i].name] = data;
                        }

                        // Removing, stepping back and resetting the clock keeps the loop on the
                        // shifted element and restarts all remaining delays.
                        _events.RemoveAt(i);
                        i--;
                        _lastEventTime = currentTime;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One roll is shared by all phrases in a call: a phrase qualifies when the roll is at most its
    /// probability for this event. Returns true when any phrase, even a NONE one, is chosen.
    /// </summary>
    public static bool PlayOnEvent(string eventName)
    {
        // choose random phrase
        Dictionary<string, string> phrasesAvail = new Dictionary<string, string>();
        float randomChance = Random.value * 100f;

        foreach (KeyValuePair<string, Phrase> pair in _phrases)
        {
            Phrase data = pair.Value;
            // Phrases with no entry for this event are never candidates.
            if (!data.events.ContainsKey(eventName)) continue;

            // check probability
            if (randomChance > data.events[eventName]) continue;

            if (data.phraseType == PhraseTypes.NONE)
            {
                // NONE phrases skip the playcount, house, visit, portal and counter checks.
                phrasesAvail[pair.Key] = "none";
                continue;
            }

            // check playcount
            if (data.playcount.type != PlaycountTypes.REDUCE &&
                data.playcount.type != PlaycountTypes.REDUCE_PER_LEVEL &&
                ((data.playcount.type == PlaycountTypes.ONCE && data.played) ||
                (data.playcount.type == PlaycountTypes.ONCE_PER_LEVEL && data.played))) continue;
            
            // check all requirements
            if (data.house.type == HouseTypes.ANY ||
                (data.house.type == HouseTypes.OWN && House._level == 1) ||
                (data.house.type == HouseTypes.OTHER_ANY && House._level != 1) ||
                (data.house.type == HouseTypes.OTHER && System.Array.IndexOf(data.house.numbers, House._level) != -1))
            {
                // Phrases that pass the house check must also meet the visit-count and portal
                // requirements.
                if (data.visitHomeCount <= House._visitHomeCount)
                {
                    int activePortalsCount = PortalCommon.GetActivePortalsCount();

                    if (data.portal == PortalTypes.ANY ||
                        (data.portal == PortalTypes.NO_PORTAL && activePortalsCount == 0) ||
                        (data.portal == PortalTypes.PORTAL && activePortalsCount != 0))
                    {
                        // A phrase with a counter and no init counter is added here only when its
                        // number is the counter's head; with an init counter it falls through to
                        // that check, and a non-head number drops it.
                        if (data.counter.number != -1)
                        {
                            if (_counters[data.counter.name].Count > 0 && data.counter.number == _counters[data.counter.name][0])
                            {
                                if (data.initCounter.number == -1) phrasesAvail[pair.Key] = Parsing.RandomItem(data.strings);
                            }
                            else continue;
                        }

                        if (data.initCounter.number != -1)
                        {
                            // If the init counter name has no list in _counters, the phrase is
                            // never eligible.
                            if (_counters.ContainsKey(data.initCounter.name))
                                if (_counters[data.initCounter.name].Count == 0 || (_counters[data.initCounter.name].Count > 0 && data.initCounter.number < _counters[data.initCounter.name][0]))
                                    phrasesAvail[pair.Key] = Parsing.RandomItem(data.strings);
                        }
                        else phrasesAvail[pair.Key] = Parsing.RandomItem(data.strings);
                    }
                }
            }
        }

        if (phrasesAvail.Count > 0)
        {
            // Picks uniformly among eligible phrases, whatever their probabilities, e.g. three
            // eligible phrases each get one chance in three.
            string randomPhraseName = phrasesAvail.Keys.ElementAt(Random.Range(0, phrasesAvail.Count));
            
            // set new playcount
            Phrase phraseChosen = _phrases[randomPhraseName];
            // REDUCE divides every event probability of the phrase, e.g. 60 with val 2 becomes 30,
            // then 15 on the next play.
            if (phraseChosen.playcount.type == PlaycountTypes.REDUCE || phraseChosen.playcount.type == PlaycountTypes.REDUCE_PER_LEVEL)
            {
                for (int i = 0; i < phraseChosen.events.Count; i++)
                    phraseChosen.events[phraseChosen.events.Keys.ElementAt(i)] /= phraseChosen.playcount.val;
            }

            // set played
            phraseChosen.played = true;
            // Needed because Phrase is a struct. The counter step that follows removes the head of
            // this phrase's counter list, which for counter-checked phrases is its own number,
            // letting the next number play.
            _phrases[randomPhraseName] = phraseChosen;

            // apply new counter
            if (_phrases[randomPhraseName].counter.number != -1) _counters[_phrases[randomPhraseName].counter.name].RemoveAt(0);

            if (phraseChosen.phraseType == PhraseTypes.HERO)
            {
                // The spoken key is the chosen string id plus the current language suffix.
                World._hero.SwitchOnSpeak(phrasesAvail[randomPhraseName] + "_" + World._language);
                if (phrasesAvail[randomPhraseName] == "replic_wake_1") _firstPhraseOnHomeWakePlayed = true;
                else if (phrasesAvail[randomPhraseName] == "replic_enter_13") _firstPhraseOnHomeRoomPlayed = true;
            }
            else if (phraseChosen.phraseType == PhraseTypes.DIARY)
            {
                // During a screen darken the diary is told to continue the next-level timeline
                // when it closes.
                if (World._state == World.States.SCREEN_DARKEN) Diary.Run(phrasesAvail[randomPhraseName] + "_" + World._language, ScreenDarken.Actions.NEXT_LEVEL_TIMELINE);
                else Diary.Run(phrasesAvail[randomPhraseName] + "_" + World._language);
            }
            else if (phraseChosen.phraseType == PhraseTypes.NONE) World._console.AddLog("Phrase was skipped over.");

            return true;
        }
        else
        {
            // With nothing to play while the darken waits for a next-level diary, the timeline is
            // advanced directly so the level transition still continues.
            if (World._state == World.States.SCREEN_DARKEN && ScreenDarken._darknessAction == ScreenDarken.Actions.NEXT_LEVEL_DIARY)
                Timeline.Run(ScreenDarken.Actions.NEXT_LEVEL);
            else World._console.AddLog("There are no phrases to play.");
        }

        return false;
    }
    
    /// <summary>
    /// Empties the queue, restores REDUCE_PER_LEVEL probabilities and val, marks ONCE_PER_LEVEL
    /// phrases unplayed, refills reset counters, and re-arms the zoom tutorials unless a manual
    /// zoom out already happened.
    /// </summary>
    public static void ResetOnNewLevel()
    {
        ResetEventTime();

        for (int i = 0; i < _phrases.Count; i++)
        {
            var phrase = _phrases.Values.ElementAt(i);
            if (phrase.playcount.type == PlaycountTypes.REDUCE_PER_LEVEL)
            {
                var newPhrase = _phrases.Values.ElementAt(i);
                var newPlaycount = newPhrase.playcount;
                newPlaycount.val = _phrases.Values.ElementAt(i).playcountConst.val;
                newPhrase.playcount = newPlaycount;
                // A fresh copy, so later divisions never alter eventsConst.
                newPhrase.events = new Dictionary<string, float>(newPhrase.eventsConst);

                _phrases[_phrases.Keys.ElementAt(i)] = newPhrase;
            }

            if (phrase.playcount.type == PlaycountTypes.ONCE_PER_LEVEL)
            {
                var newPhrase = _phrases.Values.ElementAt(i);
                newPhrase.played = false;
                _phrases[_phrases.Keys.ElementAt(i)] = newPhrase;
            }
        }

        // Copies each snapshot so the refilled list can shrink without emptying the snapshot.
        foreach (var pair in _resetableCounters) _counters[pair.Key] = new List<int>(pair.Value);

        if (!_manualZoomOutOccurred)
        {
            _runEventCount["tutorial_zoom_out_win"] = new EventCount(10);
            _runEventCount["tutorial_zoom_out_mac"] = new EventCount(10);
            _runEventCount["tutorial_zoom_out_mobile"] = new EventCount(10);
        }
    }

    /// <summary>
    /// Marks every phrase unplayed, restores val and reduce probabilities, zeroes fired counts,
    /// rebuilds all counters and clears the flags. The event queue is left as it is.
    /// </summary>
    public static void ResetOnNewGame()
    {
        for (int i = 0; i < _phrases.Count; i++)
        {
            var newPhrase = _phrases.Values.ElementAt(i);
            newPhrase.played = false;
            // Only val is restored; the playcount type was never changed after loading.
            newPhrase.playcount.val = _phrases.Values.ElementAt(i).playcountConst.val;
            if (newPhrase.playcount.type == PlaycountTypes.REDUCE || newPhrase.playcount.type == PlaycountTypes.REDUCE_PER_LEVEL)
                newPhrase.events = new Dictionary<string, float>(newPhrase.eventsConst);
            _phrases[_phrases.Keys.ElementAt(i)] = newPhrase;
        }

        // Zeroes fired counts but keeps each limit.
        for (int i = 0; i < _runEventCount.Count; i++)
        {
            var newRunEventCount = _runEventCount.Values.ElementAt(i);
            newRunEventCount.count = 0;
            _runEventCount[_runEventCount.Keys.ElementAt(i)] = newRunEventCount;
        }

        ResetCounters();

        _firstPhraseOnHomeRoomPlayed = _firstPhraseOnHomeWakePlayed = _firstPhraseOnBukaWakePlayed = _manualZoomOutOnBukaOccurred = _manualZoomOutOccurred = _corridorBukaCameMusicPlayed = _winterPoemPlayed = false;
    }

    /// <summary>
    /// Also called by ResetOnNewLevel; queued delays afterwards count from time 0.
    /// </summary>
    public static void ResetEventTime()
    {
        _events = new List<DelayedEvent>();
        _lastEventTime = 0f;
    }
}
