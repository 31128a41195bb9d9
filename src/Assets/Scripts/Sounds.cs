/*
 * Keeps the game's sound state in static fields: it loads clips listed in the "sounds" settings,
 * plays them through a few AudioSources on the main camera, and runs volume fades and timed random
 * sounds. Initialize runs first; it builds the sources and reads the settings that every load step
 * needs. A SwitchOn method then reloads the per-category dictionaries and starts the background
 * loop. Per-frame callers drive UpdateBackgroundFade and the timer methods, which share one
 * random-sound countdown and a last-phrase timestamp. StopAllAudioSources and UnloadSounds reset
 * or drop that state.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Sounds {
    /// <summary>
    /// Timer bounds in seconds; each new countdown is drawn between a min and max, and the phrase
    /// interval is the least gap between two spoken phrases.
    /// </summary>
    private const float _randomSoundTimeMin = 20f;
    private const float _randomSoundTimeMax = 40f;
    private const float _longRandomSoundTimeMin = 120f;
    private const float _longRandomSoundTimeMax = 240f;
    private const float _minPhraseInterval = 10f;
	
	/// <summary>
	/// _audio and _audioSet are rebuilt on every category load, so their keys exist only for the
	/// current category; _commonAudio and _commonAudioSet are filled once in Initialize and survive
	/// reloads.
	/// </summary>
	public static Dictionary<string, Audio> _audio;
	public static Dictionary<string, Audio> _commonAudio;
	public static Dictionary<string, List<Audio>> _audioSet;
	public static Dictionary<string, List<Audio>> _commonAudioSet;
	public static Dictionary<string, List<PairAudio>> _pairClips;
	public static Dictionary<string, string> _soundSettings;
	public static Dictionary<string, bool> _soundPlayed;
	
	/// <summary>
	/// Per-set counts keyed by full set name: _soundsSetCount gives how many numbered files exist
	/// and _soundsRandomCount how many to pick; the ph_9 keys exist only in the second table and
	/// size the merged phase-9 sets.
	/// </summary>
	private static Dictionary<string, int> _soundsSetCount;
	private static Dictionary<string, int> _soundsRandomCount;
	
	/// <summary>
	/// Main, extra, clock and room sources are components on the main camera; the once,
	/// music-device and buka references are cleared by RefreshOnStop.
	/// </summary>
	public static AudioSource _mainBgSource;
	public static AudioSource _extraBgSource;
	public static AudioSource _clockBgSource;
	public static AudioSource _roomBgSource;
	public static AudioSource _soundsSource;
	public static AudioSource _onceBgSource;
	public static AudioSource _musicDeviceSource;
	public static AudioSource _bukaSource;
	
	/// <summary>
	/// Default Audio values with a null clip stand for "nothing" across these fields and the
	/// after-fade slots.
	/// </summary>
	public static Audio _houseAudio;
	public static Audio _hideAudio;
	
	/// <summary>
	/// Fade state per background source: direction is 1 up, -1 down, 0 idle; time counts down in
	/// seconds and speed is volume per second.
	/// </summary>
	private static float _mainBgFadeSpeed;
	private static float _mainBgFadeTime;
	private static float _extraBgFadeSpeed;
	private static float _extraBgFadeTime;
	public static float _mainBgFadeVolume;
	public static float _extraBgFadeVolume;
	private static int _mainBgFadeDir;
	private static int _extraBgFadeDir;
	public static Audio _mainBgAfterFadeAudio;
	public static Audio _extraBgAfterFadeAudio;
	
	/// <summary>
	/// Handlers whose components and AudioSources are destroyed by RefreshOnStop.
	/// </summary>
	public static List<SoundPlayDestroy> _soundPlayDestroyHandlers;
	
	/// <summary>
	/// Realtime stamp of the last fade step, so each UpdateBackgroundFade call measures the real
	/// seconds since the previous one.
	/// </summary>
	public static float _prevRealtimeSinceStartup;
	
	/// <summary>
	/// Shared countdown used by the knock, random and corridor timers; -1 is a stop value that
	/// UpdateKnockSound checks for.
	/// </summary>
	private static float _randomSoundTime;
	private static float _longRandomSoundTime;
	private static AudioClip _lastRandomSound;
	private static AudioClip _lastLongRandomSound;
	private static AudioClip _lastRandomPhrase;
	private static AudioClip _lastEnemyStatePhrase;
	/// <summary>
	/// Realtime of the last spoken phrase; it is compared with _minPhraseInterval to space phrases.
	/// </summary>
	private static float _lastPhraseTime;
	
	/// <summary>
	/// 3, 6 or 9, set from the home visit count in LoadCategorySounds; it picks which ph_ phrase
	/// sets are loaded and played.
	/// </summary>
	public static int _housePhase;
	private static int _houseKnockIndex;
	
	public static List<Audio> _enemyIdle;
	public static List<Audio> _enemyWander;
	public static List<Audio> _enemyFollow;
	public static List<Audio> _enemyDirectFollow;
	
	/// <summary>
	/// Sound groups that LoadCategorySounds knows how to load.
	/// </summary>
	public enum Categories {
		HOUSE,
		FOREST,
		CORRIDOR,
		CREDITS
	}
	
	/// <summary>
	/// Value type, so copies taken from a dictionary or list must be written back for a changed
	/// lastPlayTime to stick.
	/// </summary>
	public struct Audio {
		public string name;
		public AudioClip clip;
		public float volume;
		public float lastPlayTime;
		public float minInterval;
		
		public Audio(string nameNew,AudioClip clipNew,float volumeNew=1,float lastPlayTimeNew=0,float minIntervalNew=0) {
			name=nameNew;
			clip=clipNew;
			volume=volumeNew;
			lastPlayTime=lastPlayTimeNew;
			minInterval=minIntervalNew;
		}
	}
	
	/// <summary>
	/// A start sound and its matching end sound, picked together by GetRandomPairSound.
	/// </summary>
	public struct PairAudio {
		public Audio beginAudio;
		public Audio endAudio;
	}
	
	/// <summary>
	/// Must run before any other member. The AudioSources and the handler list have to exist before
	/// RefreshOnStop, and the settings must be read before any LoadAudio call, because
	/// ReadAudioSettings looks up every clip there.
	/// </summary>
	public static void Initialize() {
		GameObject gameObject=Camera.main.gameObject;
		// The main background uses the AudioSource already on the camera, while the others are
		// added as new components.
		_mainBgSource=gameObject.audio;
		_extraBgSource=gameObject.AddComponent<AudioSource>();
		_clockBgSource=gameObject.AddComponent<AudioSource>();
		_roomBgSource=gameObject.AddComponent<AudioSource>();
		_soundsSource=gameObject.AddComponent<AudioSource>();
		_soundPlayDestroyHandlers=new List<SoundPlayDestroy>();
		_lastEnemyStatePhrase=null;
		_lastRandomPhrase=null;
		_lastLongRandomSound=null;
		_lastRandomSound=null;
		// Zeroes volumes and clears fade and after-fade state so playback starts silent.
		RefreshOnStop();
		
		_soundSettings=new Dictionary<string,string>();
		// Fills the map of <name>_group, <name>_file and <name>_volume entries that
		// ReadAudioSettings reads.
		World.ReadSettings("sounds",_soundSettings);
		
		_audio=new Dictionary<string,Audio>();
		_audioSet=new Dictionary<string,List<Audio>>();
		
		// Loaded with addToGlobalList false, so they stay out of _audio and are not lost when
		// LoadCategorySounds replaces it.
		_commonAudio=new Dictionary<string,Audio>();
		_commonAudio["forest_crickets_hum"]=LoadAudio("forest_crickets_hum",0,false);
		_commonAudio["timeline"]=LoadAudio("timeline",0,false);
		_commonAudioSet=new Dictionary<string,List<Audio>>();
        _commonAudioSet["click_aka_sanity"]=LoadAudioSet("sanity_grow",9,0,0,false);
		
		// A count of 0 yields an empty set from LoadAudioSet, as with the phase-6 interior_wait
		// and repair_light_ghost sets.
		_soundsSetCount=new Dictionary<string,int>();
		_soundsSetCount.Add("ph_3_enemy_meet_hero_EN",5);
		_soundsSetCount.Add("ph_6_enemy_meet_hero_EN",7);
		_soundsSetCount.Add("ph_3_enemy_switch_state_EN",48);
		_soundsSetCount.Add("ph_6_enemy_switch_state_EN",33);
		_soundsSetCount.Add("ph_3_interior_wait_EN",7);
		_soundsSetCount.Add("ph_6_interior_wait_EN",0);
		_soundsSetCount.Add("ph_3_repair_light_ghost_EN",4);
		_soundsSetCount.Add("ph_6_repair_light_ghost_EN",0);
		_soundsSetCount.Add("ph_3_enemy_meet_hero_RU",7);
		_soundsSetCount.Add("ph_6_enemy_meet_hero_RU",5);
		_soundsSetCount.Add("ph_3_enemy_switch_state_RU",118);
		_soundsSetCount.Add("ph_6_enemy_switch_state_RU",29);
		_soundsSetCount.Add("ph_3_interior_wait_RU",10);
		_soundsSetCount.Add("ph_6_interior_wait_RU",0);
		_soundsSetCount.Add("ph_3_repair_light_ghost_RU",4);
		_soundsSetCount.Add("ph_6_repair_light_ghost_RU",0);
		_soundsSetCount.Add("after_buka_EN",43);
		_soundsSetCount.Add("before_buka_EN",18);
		_soundsSetCount.Add("poltergeist_behind_EN",5);
		_soundsSetCount.Add("after_buka_RU",54);
		_soundsSetCount.Add("before_buka_RU",21);
		_soundsSetCount.Add("poltergeist_behind_RU",10);
		
		// A random count above the matching set count is cut down to the set count in
		// LoadAudioSet.
		_soundsRandomCount=new Dictionary<string,int>();
		_soundsRandomCount.Add("ph_3_enemy_meet_hero_EN",5);
		_soundsRandomCount.Add("ph_3_enemy_meet_hero_RU",5);
		_soundsRandomCount.Add("ph_6_enemy_meet_hero_EN",5);
		_soundsRandomCount.Add("ph_6_enemy_meet_hero_RU",5);
		_soundsRandomCount.Add("ph_9_enemy_meet_hero_EN",3);
		_soundsRandomCount.Add("ph_9_enemy_meet_hero_RU",3);
		_soundsRandomCount.Add("ph_3_enemy_switch_state_EN",15);
		_soundsRandomCount.Add("ph_3_enemy_switch_state_RU",15);
		_soundsRandomCount.Add("ph_6_enemy_switch_state_EN",15);
		_soundsRandomCount.Add("ph_6_enemy_switch_state_RU",15);
		_soundsRandomCount.Add("ph_9_enemy_switch_state_EN",8);
		_soundsRandomCount.Add("ph_9_enemy_switch_state_RU",8);
		_soundsRandomCount.Add("ph_3_interior_wait_EN",7);
		_soundsRandomCount.Add("ph_3_interior_wait_RU",7);
		_soundsRandomCount.Add("ph_6_interior_wait_EN",0);
		_soundsRandomCount.Add("ph_6_interior_wait_RU",0);
		_soundsRandomCount.Add("ph_9_interior_wait_EN",7);
		_soundsRandomCount.Add("ph_9_interior_wait_RU",7);
		_soundsRandomCount.Add("ph_3_repair_light_ghost_EN",4);
		_soundsRandomCount.Add("ph_3_repair_light_ghost_RU",4);
		_soundsRandomCount.Add("ph_6_repair_light_ghost_EN",0);
		_soundsRandomCount.Add("ph_6_repair_light_ghost_RU",0);
		_soundsRandomCount.Add("ph_9_repair_light_ghost_EN",4);
		_soundsRandomCount.Add("ph_9_repair_light_ghost_RU",4);
		_soundsRandomCount.Add("after_buka_EN",20);
		_soundsRandomCount.Add("before_buka_EN",10);
		_soundsRandomCount.Add("poltergeist_behind_EN",5);
		_soundsRandomCount.Add("after_buka_RU",20);
		_soundsRandomCount.Add("before_buka_RU",11);
		_soundsRandomCount.Add("poltergeist_behind_RU",5);
	}
	
	/// <summary>
	/// Resets playback state without removing any loaded clips. It zeroes three background volumes,
	/// clears the house, hide and after-fade audio, and drops the once, buka and music-device
	/// references. It also destroys each handler together with its AudioSource.
	/// </summary>
	private static void RefreshOnStop() {
		_roomBgSource.volume=_extraBgSource.volume=_mainBgSource.volume=0f;
		
		// A default Audio has a null clip, which the fade code reads as "no follow-up sound".
		_houseAudio=_hideAudio=new Audio();
		
		_extraBgFadeTime=_mainBgFadeTime=0f;
		
		_extraBgAfterFadeAudio=_mainBgAfterFadeAudio=new Audio();
		
		_onceBgSource=null;
		_bukaSource=null;
		_musicDeviceSource=null;
		
		// Each AudioSource is destroyed before its handler component, and the list itself is left
		// unchanged.
		for (int i=0; i<_soundPlayDestroyHandlers.Count; i++) {
			UnityEngine.Object.Destroy(_soundPlayDestroyHandlers[i]._audioSource);
			UnityEngine.Object.Destroy(_soundPlayDestroyHandlers[i]);
		}
	}
	
	/// <summary>
	/// Replaces _audio and _audioSet with fresh dictionaries and fills them for one category. It
	/// also sets the house phase and primes the random-sound timers. Sets read later by
	/// GetRandomAudio must be loaded here under the exact key used by the caller.
	/// </summary>
	private static void LoadCategorySounds(Categories category) {
		World._console.AddLog("Load "+category.ToString()+" sounds.");
		
		// New dictionaries, not cleared ones, so earlier Audio values kept by callers stay valid.
		_audio=new Dictionary<string,Audio>();
		_audioSet=new Dictionary<string,List<Audio>>();
		
		_mainBgFadeDir=0;
		_extraBgFadeDir=0;
		
		// Sets loaded with false are only gathered into combined lists, such as scary_house, and
		// get no key of their own.
		const bool addToGlobalList = true;
		if (category==Categories.HOUSE) {
            LoadAudio("basement_hum", 0, addToGlobalList);
            LoadAudio("bathroom_hum", 0, addToGlobalList);
            LoadAudio("bathroom_rats", 0, addToGlobalList);
            LoadAudio("buka_roar_appear", 0, addToGlobalList);
            LoadAudio("buka_roar_appear_pause", 0, addToGlobalList);
            LoadAudio("camera_fly", 0, addToGlobalList);
            LoadAudio("clock_wind_up", 0, addToGlobalList);
            LoadAudio("diary_read", 0, addToGlobalList);
            LoadAudio("door_open_close", 0, addToGlobalList);
            LoadAudio("fire_hum", 0, addToGlobalList);
            LoadAudio("gramophone_music_1", 0, addToGlobalList);
            LoadAudio("hero_house_step_1a", 0, addToGlobalList);
            LoadAudio("hero_house_step_1b", 0, addToGlobalList);
            LoadAudio("ladder_approach", 0, addToGlobalList);
            LoadAudio("ladder_climb", 0, addToGlobalList);
            LoadAudio("light_turn_off", 0, addToGlobalList);
            LoadAudio("light_turn_on", 0, addToGlobalList);
            LoadAudio("new_room_clock", 0, addToGlobalList);
            LoadAudio("poltergeist_s1", 0, addToGlobalList);
            LoadAudio("poltergeist_s2", 0, addToGlobalList);
            LoadAudio("poltergeist_s3", 0, addToGlobalList);
            LoadAudio("poltergeist_b2", 0, addToGlobalList);
            LoadAudio("poltergeist_b5", 0, addToGlobalList);
            LoadAudio("poltergeist_us1", 0, addToGlobalList);
            LoadAudio("poltergeist_us2", 0, addToGlobalList);
            LoadAudio("poltergeist_ub1", 0, addToGlobalList);
            LoadAudio("poltergeist_ub2", 0, addToGlobalList);
            LoadAudio("poltergeist_ub3", 0, addToGlobalList);
            LoadAudio("repair_door", 0, addToGlobalList);
            LoadAudio("roof_hum", 0, addToGlobalList);
            LoadAudio("rooms_hum", 0, addToGlobalList);
            LoadAudio("ticking_clock", 0, addToGlobalList);
            LoadAudio("ventilator_hum", 0, addToGlobalList);
            LoadAudio("wake_up", 0, addToGlobalList);
            LoadAudioSet("buka_roar_zoom_out", 4, 0, 0, addToGlobalList);
            LoadAudioSet("door_close", 7, 4, 0, addToGlobalList);
            LoadAudioSet("door_open", 9, 5, 0, addToGlobalList);
            LoadAudioSet("floor_squeak", 7, 0, 0, addToGlobalList);
            LoadAudioSet("gramophone_music", 4, 2, 0, addToGlobalList);
            LoadAudioSet("invasion", 5, 0, 0, addToGlobalList);
            LoadAudioSet("knock_knock", 6, 0, 0, addToGlobalList);
            LoadAudioSet("lamp_flicker", 2, 0, 0, addToGlobalList);
            LoadAudioSet("lamp_sparks", 3, 0, 0, addToGlobalList);
            LoadAudioSet("light_break", 2, 0, 0, addToGlobalList);
            LoadAudioSet("poltergeist_disappear", 3, 0, 0, addToGlobalList);
            LoadAudioSet("radio_music", 6, 2, 0, addToGlobalList);
            LoadAudioSet("repair_light", 4, 0, 0, addToGlobalList);
            LoadAudioSet("thunder", 5, 0, 0, addToGlobalList);
            LoadAudio("clock_back_low", 0, addToGlobalList);
            LoadAudioSet("clock_back", 6, 0, 0, addToGlobalList);
            LoadAudioSet("interior_delayed_appear", 6, 0, 0, addToGlobalList);
            LoadAudio("dybovsky_sigh", 0, addToGlobalList);
            LoadAudioSet("violin", 8, 0, 0, addToGlobalList);
            // Level 1 loads the home sounds; the hide pairs load there only in developer mode.
            // Other levels load the dream-house sounds and the phrase sets.
            if (House._level == 1)
            {
                LoadAudioSet("murmur_home", 12, 0, 0, addToGlobalList);
                if (House._visitHomeCount == 3)
                {
                    LoadAudio("diary_lost", 0, addToGlobalList);
                }
                if (House._visitHomeCount == Buka._bukaAppearsAfterVisitHomeCount)
                {
                    LoadAudio("wake_buka_home", 0, addToGlobalList);
                }

                // The hide pairs here are the same four as in the other branch, so
                // GetRandomPairSound("hide") works in both.
                if (World._developer)
                {
                    _pairClips = new Dictionary<string, List<PairAudio>>();

                    PairAudio pairAudio = new PairAudio();
                    List<PairAudio> pairAudioList = new List<PairAudio>();
                    pairAudio.beginAudio = ReadAudioSettings("hide_in_1");
                    pairAudio.endAudio = ReadAudioSettings("hide_out_1");
                    pairAudioList.Add(pairAudio);
                    pairAudio.beginAudio = ReadAudioSettings("hide_in_2");
                    pairAudio.endAudio = ReadAudioSettings("hide_out_2");
                    pairAudioList.Add(pairAudio);
                    pairAudio.beginAudio = ReadAudioSettings("hide_in_3");
                    pairAudio.endAudio = ReadAudioSettings("hide_out_3");
                    pairAudioList.Add(pairAudio);
                    pairAudio.beginAudio = ReadAudioSettings("hide_in_4");
                    pairAudio.endAudio = ReadAudioSettings("hide_out_4");
                    pairAudioList.Add(pairAudio);
                    LoadAudioSet("hide_hum", 4, 2, 0, addToGlobalList);
                    _pairClips["hide"] = pairAudioList;
                }
            }
            else
            {
                LoadAudio("bed_wheel", 0, addToGlobalList);
                // The interval of 30 seconds is kept as minInterval; PlayOnceAtInterval then skips
                // repeats within that time.
                LoadAudio("bed_appeared_" + World._resourcesLanguage, 30, addToGlobalList);
                LoadAudio("dashenka_cry", 0, addToGlobalList);
                LoadAudio("fear_eye_hum", 0, addToGlobalList);
                LoadAudio("portal_wind_hum", 0, addToGlobalList);
                LoadAudio("spider_step_a", 0, addToGlobalList);
                LoadAudio("spider_step_b", 0, addToGlobalList);
                LoadAudio("spring_hide_" + World._resourcesLanguage, 30, addToGlobalList);
                LoadAudio("sunrise", 0, addToGlobalList);
                LoadAudio("wake_buka_dreamhouse", 0, addToGlobalList);
                LoadAudioSet("footprints", 4, 0, 0, addToGlobalList);
                LoadAudioSet("hide_hum", 4, 2, 0, addToGlobalList);
                LoadAudioSet("interior_immediate_appear", 6, 0, 0, addToGlobalList);
                LoadAudioSet("murmur_dreamhouse", 50, 20, 0, addToGlobalList);
                LoadAudioSet("spring_laugh", 4, 2, 0, addToGlobalList);
                LoadAudioSet("teleport", 2, 0, 0, addToGlobalList);
                LoadAudioSet("twin_appeared_" + World._resourcesLanguage, 4, 0, _minPhraseInterval, addToGlobalList);

                string audioSetName;
                // Before the buka visit threshold the before_buka set loads, and from it on the
                // after_buka set loads, under a key with the language suffix.
                if (House._visitHomeCount < Buka._bukaAppearsAfterVisitHomeCount)
                {
                    audioSetName = "before_buka_" + World._resourcesLanguage;
                    LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[audioSetName], 0, addToGlobalList);
                }
                else
                {
                    audioSetName = "after_buka_" + World._resourcesLanguage;
                    LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[audioSetName], 0, addToGlobalList);
                }

                audioSetName = "poltergeist_behind_" + World._resourcesLanguage;
                LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[audioSetName], 0, addToGlobalList);

                _pairClips = new Dictionary<string, List<PairAudio>>();
                PairAudio pairAudio = new PairAudio();
                List<PairAudio> pairAudioList = new List<PairAudio>();
                pairAudio.beginAudio = ReadAudioSettings("hide_in_1");
                pairAudio.endAudio = ReadAudioSettings("hide_out_1");
                pairAudioList.Add(pairAudio);
                pairAudio.beginAudio = ReadAudioSettings("hide_in_2");
                pairAudio.endAudio = ReadAudioSettings("hide_out_2");
                pairAudioList.Add(pairAudio);
                pairAudio.beginAudio = ReadAudioSettings("hide_in_3");
                pairAudio.endAudio = ReadAudioSettings("hide_out_3");
                pairAudioList.Add(pairAudio);
                pairAudio.beginAudio = ReadAudioSettings("hide_in_4");
                pairAudio.endAudio = ReadAudioSettings("hide_out_4");
                pairAudioList.Add(pairAudio);
                _pairClips["hide"] = pairAudioList;

                // Visit counts 1–3 give phase 3, 4–6 give phase 6, and anything higher gives phase
                // 9.
                if (House._visitHomeCount <= 3)
                {
                    _housePhase = 3;
                }
                else if (House._visitHomeCount <= 6)
                {
                    _housePhase = 6;
                }
                else
                {
                    _housePhase = 9;
                }

                // Phase 9 has no files of its own. Each ph_9 set is built from random picks out of
                // the phase-3 and phase-6 sets, and each part is drawn with the ph_9 random count.
                // The parts are loaded without global keys, so only the merged list gets a name.
                if (_housePhase == 9)
                {
                    string concatName;
                    concatName = "ph_9_enemy_switch_state_" + World._resourcesLanguage;
                    _audioSet[concatName] = new List<Audio>();
                    audioSetName = "ph_3_enemy_switch_state_" + World._resourcesLanguage;
                    // Example for EN: ph_9 count 8 is taken from 48 phase-3 files and from 33
                    // phase-6 files, giving 16 entries.
                    _audioSet[concatName].AddRange(LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[concatName], 0, false));
                    audioSetName = "ph_6_enemy_switch_state_" + World._resourcesLanguage;
                    _audioSet[concatName].AddRange(LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[concatName], 0, false));

                    concatName = "ph_9_enemy_meet_hero_" + World._resourcesLanguage;
                    _audioSet[concatName] = new List<Audio>();
                    audioSetName = "ph_3_enemy_meet_hero_" + World._resourcesLanguage;
                    _audioSet[concatName].AddRange(LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[concatName], 0, false));
                    audioSetName = "ph_6_enemy_meet_hero_" + World._resourcesLanguage;
                    _audioSet[concatName].AddRange(LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[concatName], 0, false));

                    concatName = "ph_9_interior_wait_" + World._resourcesLanguage;
                    _audioSet[concatName] = new List<Audio>();
                    audioSetName = "ph_3_interior_wait_" + World._resourcesLanguage;
                    // For EN interior_wait, count 7 against the 7 phase-3 files takes all 7.
                    // Against the 0 phase-6 files it is cut to 0 and adds nothing, so the merged
                    // set has 7 entries.
                    _audioSet[concatName].AddRange(LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[concatName], 0, false));
                    audioSetName = "ph_6_interior_wait_" + World._resourcesLanguage;
                    _audioSet[concatName].AddRange(LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[concatName], 0, false));

                    concatName = "ph_9_repair_light_ghost_" + World._resourcesLanguage;
                    _audioSet[concatName] = new List<Audio>();
                    audioSetName = "ph_3_repair_light_ghost_" + World._resourcesLanguage;
                    _audioSet[concatName].AddRange(LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[concatName], 0, false));
                    audioSetName = "ph_6_repair_light_ghost_" + World._resourcesLanguage;
                    _audioSet[concatName].AddRange(LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[concatName], 0, false));
                }
                else
                {
                    // The phase number is formatted with World._culture so the key matches the
                    // names in _soundsSetCount, for example ph_3_enemy_meet_hero_RU.
                    audioSetName = "ph_" + _housePhase.ToString(World._culture) + "_enemy_switch_state_" + World._resourcesLanguage;
                    LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[audioSetName], 0, addToGlobalList);

                    audioSetName = "ph_" + _housePhase.ToString(World._culture) + "_enemy_meet_hero_" + World._resourcesLanguage;
                    LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[audioSetName], 0, addToGlobalList);

                    audioSetName = "ph_" + _housePhase.ToString(World._culture) + "_interior_wait_" + World._resourcesLanguage;
                    LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[audioSetName], 0, addToGlobalList);

                    audioSetName = "ph_" + _housePhase.ToString(World._culture) + "_repair_light_ghost_" + World._resourcesLanguage;
                    LoadAudioSet(audioSetName, _soundsSetCount[audioSetName], _soundsRandomCount[audioSetName], 0, addToGlobalList);
                }
            }
            
            // Needs knock_knock to be loaded above with at least 6 entries, since indexes 4 and 5
            // are reused here.
            List<Audio> scaryHouseCollections=new List<Audio>();
            scaryHouseCollections.Add(LoadAudio("forest_knocking_2",0,false));
            // Set entries are zero-based, so index 4 is the file ending in _5.
            scaryHouseCollections.Add(_audioSet["knock_knock"][4]);
            scaryHouseCollections.Add(_audioSet["knock_knock"][5]);
            scaryHouseCollections.Add(LoadAudio("metal_box",0,false));
            scaryHouseCollections.Add(LoadAudio("sigh_male",0,false));
            scaryHouseCollections.AddRange(LoadAudioSet("door_close_scr",3,0,0,false));
            scaryHouseCollections.AddRange(LoadAudioSet("metal_falls",2,0,0,false));
            scaryHouseCollections.AddRange(LoadAudioSet("steps",6,0,0,false));
            scaryHouseCollections.AddRange(LoadAudioSet("window_knock",3,0,0,false));
            scaryHouseCollections.AddRange(LoadAudioSet("wood_squeak",7,0,0,false));
            _audioSet["scary_house"]=scaryHouseCollections;
            
            List<Audio> scaryForestCollections=new List<Audio>();
            scaryForestCollections.Add(LoadAudio("buka_roar_forest",0,false));
            scaryForestCollections.Add(LoadAudio("buka_roar_echo",0,false));
            scaryForestCollections.AddRange(LoadAudioSet("crow",2,0,0,false));
            scaryForestCollections.AddRange(LoadAudioSet("female_voice",14,0,0,false));
            scaryForestCollections.AddRange(LoadAudioSet("owl",2,0,0,false));
            scaryForestCollections.AddRange(LoadAudioSet("wood_squeak",7,0,0,false));
            _audioSet["scary_forest"]=scaryForestCollections;

            // portal_open is an alias for the second knock_knock clip and shares its values.
            _audio["portal_open"]=_audioSet["knock_knock"][1];

            // On the first home visit of level 1 the first knock comes after exactly the minimum
            // 20 seconds, which starts UpdateKnockSound's fixed sequence.
            if (House._level==1 && House._visitHomeCount==1) {
				_randomSoundTime=_randomSoundTimeMin;
			}
			else {
            	_randomSoundTime=UnityEngine.Random.Range(_randomSoundTimeMin,_randomSoundTimeMax);
			}
			
			// Knocks start from the first knock_knock entry on every house load.
			_houseKnockIndex=0;
		}
		else if (category==Categories.FOREST) {
            LoadAudio("bird_fly_away", 0, addToGlobalList);
            LoadAudio("door_open_close", 0, addToGlobalList);
            LoadAudio("forest_house_hum", 0, addToGlobalList);
            LoadAudio("hero_forest_multi_steps", 0, addToGlobalList);
            LoadAudioSet("alt_forest_step", 13, 0, 0, addToGlobalList);
            LoadAudioSet("bird", 4, 0, 0, addToGlobalList);
            LoadAudioSet("hero_forest_step", 4, 0, 0, addToGlobalList);
            LoadAudioSet("murmur_dreamhouse", 50, 0, 0, addToGlobalList);
            LoadAudioSet("poltergeist_disappear", 3, 0, 0, addToGlobalList);
            
            List<Audio> scaryForestCollections=new List<Audio>();
            scaryForestCollections.Add(LoadAudio("buka_roar_forest",0,false));
            scaryForestCollections.Add(LoadAudio("buka_roar_echo",0,false));
            scaryForestCollections.AddRange(LoadAudioSet("crow",2,0,0,false));
            scaryForestCollections.AddRange(LoadAudioSet("female_voice",14,0,0,false));
            scaryForestCollections.AddRange(LoadAudioSet("owl",2,0,0,false));
            scaryForestCollections.AddRange(LoadAudioSet("wood_squeak",7,0,0,false));
            _audioSet["scary_forest"]=scaryForestCollections;
            
            _randomSoundTime=UnityEngine.Random.Range(_randomSoundTimeMin,_randomSoundTimeMax);

            LoadDreamAudio();
		}
		else if (category==Categories.CORRIDOR) {
            LoadAudio("corridor_buka_came", 0, addToGlobalList);
            LoadAudio("door_open_close", 0, addToGlobalList);
            LoadAudio("hero_house_step_1a", 0, addToGlobalList);
            LoadAudio("hero_house_step_1b", 0, addToGlobalList);
            LoadAudioSet("murmur_dreamhouse", 50, 0, 0, addToGlobalList);
            LoadAudioSet("poltergeist_disappear", 3, 0, 0, addToGlobalList);

            // Only the languages RU and EN are handled; any other value falls to the EN set of 2.
            if (World._resourcesLanguage=="RU") {
                LoadAudioSet("winter_poem_RU",1,0,0,addToGlobalList);
			}
			else {
                LoadAudioSet("winter_poem_EN",2,0,0,addToGlobalList);
			}
			
			List<Audio> scaryCorridorCollections=new List<Audio>();
			scaryCorridorCollections.Add(LoadAudio("buka_roar_echo",0,false));
			scaryCorridorCollections.Add(LoadAudio("sigh_male",0,false));
			scaryCorridorCollections.Add(LoadAudio("whisper",0,false));
			scaryCorridorCollections.AddRange(LoadAudioSet("buka_roar_corridor",2,0,0,false));
			_audioSet["scary_corridor"]=scaryCorridorCollections;
			
			// corridor_solo holds piano and song clips when Corridor._evil is set, and one hum
			// clip otherwise.
			_audioSet["corridor_solo"]=new List<Audio>();
			if (Corridor._evil) {
				_audioSet["corridor_solo"].Add(LoadAudio("piano_play",0,false));
				_audioSet["corridor_solo"].AddRange(LoadAudioSet("spring_song",2,0,0,false));
			}
			else {
				_audioSet["corridor_solo"].Add(LoadAudio("wonder_hum",0,false));
			}
			
			_randomSoundTime=UnityEngine.Random.Range(_randomSoundTimeMin,_randomSoundTimeMax);
			// The corridor is the only category that primes the long timer;
			// UpdateCorridorRandomSound compares against it.
			_longRandomSoundTime=UnityEngine.Random.Range(_longRandomSoundTimeMin,_longRandomSoundTimeMax);

            LoadDreamAudio();
		}
		else if (category==Categories.CREDITS) {
            LoadAudio("hero_forest_multi_steps", 0, addToGlobalList);
            LoadAudioSet("alt_forest_step", 13, 0, 0, addToGlobalList);
            LoadAudioSet("hero_forest_step", 4, 0, 0, addToGlobalList);
		}
	}
	
	/// <summary>
	/// Adds the dream entry sound and five music box clips into the current global dictionaries.
	/// </summary>
	public static void LoadDreamAudio() {
        LoadAudio("dream_in", 0, true);
        LoadAudioSet("music_box", 5, 0, 0, true);
	}
	
	private static Audio ReadAudioSettings(string audioName,float interval=0) {
		Audio audio=new Audio();
		audio.name=audioName;
        audio.clip=Resources.Load("Audio/"+_soundSettings[audioName+"_group"]+"/"+_soundSettings[audioName+"_file"]) as AudioClip;
		audio.volume=Convert.ToSingle(_soundSettings[audioName+"_volume"],World._culture);
		// Starting lastPlayTime at minus the interval makes the first PlayOnceAtInterval check
		// pass at any realtime above 0: with interval 30, now - (-30) > 30 whenever now > 0.
		audio.lastPlayTime=-interval;
		audio.minInterval=interval;
		if (audio.clip==null) {
			Debug.Log("Audiofile '"+audioName+"' was not found.");
		}
		return audio;
	}
	
	/// <summary>
	/// Reads one sound and, when asked, stores it in _audio under its own name; the Audio is
	/// returned either way for callers that gather lists.
	/// </summary>
	private static Audio LoadAudio(string audioName,float interval=0,bool addToGlobalList=true) {
		Audio audio=ReadAudioSettings(audioName,interval);
		if (addToGlobalList) {
			_audio[audioName]=audio;
		}
		return audio;
	}
	
	/// <summary>
	/// Reads a numbered set of files named &lt;setName&gt;_1 to &lt;setName&gt;_&lt;setCount&gt;.
	/// With randomCount 0 every file loads in order. Otherwise randomCount distinct files are
	/// picked in random order, capped at setCount.
	/// </summary>
	private static List<Audio> LoadAudioSet(string setName,int setCount,int randomCount=0,float interval=0,bool addToGlobalList=true) {
		List<Audio> audioSet=new List<Audio>();
		if (randomCount==0) {
			for (int i=1; i<=setCount; i++) {
				audioSet.Add(ReadAudioSettings(setName+"_"+i.ToString(World._culture),interval));
			}
		}
		else {
			// The cap keeps the draw loop below from looking for more distinct indexes than exist.
			if (randomCount>setCount) {
				randomCount=setCount;
			}
			HashSet<int> indices=new HashSet<int>();
			// Index 0 is seeded as used, so the while loop always runs at least once and can never
			// keep 0, since files start at 1.
			indices.Add(0);
			for (int i=0; i<randomCount; i++) {
				int index=0;
				while (indices.Contains(index)) {
					// The integer Range excludes its upper bound, so draws fall in 1..setCount.
					// Example: setCount 5 and randomCount 3 might give files 4, 1 and 5.
					index=UnityEngine.Random.Range(1,setCount+1);
				}
				indices.Add(index);
				audioSet.Add(ReadAudioSettings(setName+"_"+index.ToString(World._culture),interval));
			}
		}
		// Replaces any earlier set of the same name in the current _audioSet.
		if (addToGlobalList) {
			_audioSet[setName]=audioSet;
		}
		return audioSet;
	}

	/// <summary>
	/// Picks one Audio from a named set. The set is copied first, so adding extras or filtering
	/// never changes the stored list. An unknown name, or a list emptied by the filter, logs or
	/// falls through and returns a default Audio with a null clip, which the phrase callers check
	/// for.
	/// </summary>
	public static Audio GetRandomAudio(string name,AudioClip prevClip=null,List<Audio> additionalSounds=null,List<Audio> exceptDialogClips=null) {
		Audio audio=new Audio();
		if (_audioSet.ContainsKey(name)) {
			List<Audio> audioSet=new List<Audio>(_audioSet[name]);
			// scary_house also draws from the invasion set and door_open_close, so both must be
			// loaded in the house category.
			if (name=="scary_house") {
				audioSet.AddRange(_audioSet["invasion"]);
				audioSet.Add(_audio["door_open_close"]);
			}
			if (additionalSounds!=null) {
				audioSet.AddRange(additionalSounds);
			}
			if (exceptDialogClips!=null) {
				// Removes any candidate whose clip matches a clip in exceptDialogClips; the test
				// compares clips, not names.
				audioSet=audioSet.FindAll(candidate=>!exceptDialogClips.Exists(except=>except.clip==candidate.clip));
			}
			if (audioSet.Count>0) {
				// A single candidate is returned even when it is prevClip.
				if (audioSet.Count==1) {
					audio=audioSet[0];
				}
				else {
					// Seeding with prevClip makes the loop draw at least once and repeat until the
					// clip differs, so two picks in a row never repeat when there is a choice.
					// With prevClip null, only entries with a clip are accepted.
					audio.clip=prevClip;
					while (audio.clip==prevClip) {
						int index=UnityEngine.Random.Range(0,audioSet.Count);
						audio=audioSet[index];
					}
				}
			}
		}
		else {
			World._console.AddLog("EXCEPTION: There is no audio set '"+name+"'");
		}
		
		return audio;
	}
	
	/// <summary>
	/// Same picking rule as GetRandomAudio for the common sets loaded in Initialize, without extras
	/// or filters; an unknown name throws from the dictionary lookup.
	/// </summary>
	public static Audio GetRandomCommonAudio(string name,AudioClip prevClip=null) {
		List<Audio> audioSet=_commonAudioSet[name];
		Audio audio=new Audio();
		if (audioSet.Count>0) {
			// A one-entry set returns its entry directly only when there is no prevClip to avoid.
			if (audioSet.Count==1 && prevClip==null) {
				audio=audioSet[0];
			}
			else {
				audio.clip=prevClip;
				while (audio.clip==prevClip) {
					int index=UnityEngine.Random.Range(0,audioSet.Count);
					audio=audioSet[index];
				}
			}
		}
		return audio;
	}
	
	/// <summary>
	/// Returns the start sound of a random pair. For "hide", the matching end sound is stored on
	/// the hero so the same pair is later closed with its own clip.
	/// </summary>
	public static Audio GetRandomPairSound(string name) {
		List<PairAudio> pairList=_pairClips[name];
		int index=UnityEngine.Random.Range(0,pairList.Count);
		Audio retAudio=pairList[index].beginAudio;
		if (name=="hide") {
			World._hero._currentHideOutAudio=pairList[index].endAudio;
		}
		return retAudio;
	}
	
	/// <summary>
	/// Plays a one-shot through _soundsSource with PlayOneShot, so calls overlap rather than cut
	/// each other off. A volume of 0 or more overrides the Audio's volume, and a negative value
	/// keeps it. A null clip only logs.
	/// </summary>
	public static void PlaySingleSound(AudioSource source,Audio audio,float volume=-1,bool console=true) {
		if (audio.clip!=null) {
			float soundVolume;
			if (volume>=0) {
				soundVolume=volume;
			}
			else {
				soundVolume=audio.volume;
			}
			// The log name is the clip's ToString text with its last 24 characters removed, so
			// that text must be at least 24 characters long.
			string soundFile=audio.clip.ToString();
			int pathLength=soundFile.Length-24;
			string soundShortPath=soundFile.Remove(pathLength,24);
			if (console) {
				World._console.AddLog("Play single sound '"+soundShortPath+"'.");
			}
			_soundsSource.PlayOneShot(audio.clip,soundVolume);
		}
		else {
			World._console.AddLog("EXCEPTION: AudioClip is null.");
		}
	}
	
	/// <summary>
	/// Sets the clip and loop flag on the given source and starts it. With fade on, only the main
	/// and extra background sources get a fade to the target volume. The fade starts from the
	/// source's current volume, and on any other source the volume is left as it was.
	/// </summary>
	public static void PlayContinuousSound(AudioSource source,Audio audio,bool fade=false,bool loop=true,float volume=-1,bool console=true) {
		source.clip=audio.clip;
		source.loop=loop;
		float soundVolume;
		if (volume>=0) {
			soundVolume=volume;
		}
		else {
			soundVolume=audio.volume;
		}
		// Play is called after the fade is set up, so a fade from 0 starts in silence and
		// UpdateBackgroundFade raises the volume.
		if (fade) {
			if (source==_mainBgSource) {
				FadeMainBgSource(soundVolume);
			}
			else if (source==_extraBgSource) {
				FadeExtraBgSource(soundVolume);
			}
		}
		else {
			source.volume=soundVolume;
		}
		string soundFile=audio.clip.ToString();
		int pathLength=soundFile.Length-24;
		string soundShortPath=soundFile.Remove(pathLength,24);
		if (console) {
			World._console.AddLog("Play continuous sound '"+soundShortPath+"'.");
		}
		source.Play();
	}
	
	/// <summary>
	/// Plays a named sound only if more than its minInterval has passed since its last play. It
	/// then writes the updated copy back, because Audio is a struct.
	/// </summary>
	public static void PlayOnceAtInterval(AudioSource source,string audioName,float volume=-1) {
		Audio audio=_audio[audioName];
		if (Time.realtimeSinceStartup-audio.lastPlayTime>audio.minInterval) {
			PlaySingleSound(source,audio,volume);
			audio.lastPlayTime=Time.realtimeSinceStartup;
			_audio[audioName]=audio;
		}
	}
	
	/// <summary>
	/// Plays a random member of the set, but keeps the interval on the set's first entry. Any
	/// member's play blocks all members until the first entry's minInterval has passed.
	/// </summary>
	public static void PlaySetOnceAtInterval(AudioSource source,string audioName,float volume=-1) {
		Audio audio=GetRandomAudio(audioName);
		// The random pick happens before this check, so a blocked call still draws but plays
		// nothing.
		if (Time.realtimeSinceStartup-_audioSet[audioName][0].lastPlayTime>_audioSet[audioName][0].minInterval) {
			PlaySingleSound(source,audio,volume);
			audio=_audioSet[audioName][0];
			audio.lastPlayTime=Time.realtimeSinceStartup;
			_audioSet[audioName][0]=audio;
		}
	}
	
	/// <summary>
	/// Loads the house sounds and fades in rooms_hum as the main background; outside developer mode
	/// it also plays the wake-up sound.
	/// </summary>
	public static void SwitchOnHouse() {
		LoadCategorySounds(Categories.HOUSE);
		
		_houseAudio=_audio["rooms_hum"];
		PlayContinuousSound(_mainBgSource,_houseAudio,true);
		
		if (!World._developer) {
			PlaySingleSound(_soundsSource,_audio["wake_up"]);
		}
		
		// Setting the last phrase time to minus the interval lets the first phrase play at once:
		// now - (-10) > 10 for any now above 0.
		_lastPhraseTime=-_minPhraseInterval;
	}
	
	/// <summary>
	/// Takes the category as a parameter, so the same crickets background can run for FOREST or
	/// CREDITS loads; the crickets clip comes from the common dictionary.
	/// </summary>
	public static void SwitchOnForest(Categories category) {
		LoadCategorySounds(category);
		
		PlayContinuousSound(_mainBgSource,_commonAudio["forest_crickets_hum"],true);
	}
	
	/// <summary>
	/// Only loads sounds; the corridor background is started by the random and long timers.
	/// </summary>
	public static void SwitchOnCorridor() {
		LoadCategorySounds(Categories.CORRIDOR);
	}
	
	/// <summary>
	/// Starts a fade of the main background toward fadeToVolume over fadeTimeConst seconds, carried
	/// out by UpdateBackgroundFade. afterFadeAudio is queued to start, also with a fade, once a
	/// fade down reaches 0.
	/// </summary>
	public static void FadeMainBgSource(float fadeToVolume,Audio afterFadeAudio=new Audio(),float fadeTimeConst=3) {
		// Any earlier queued follow-up is replaced, even when no new fade is started.
		_mainBgAfterFadeAudio=afterFadeAudio;
		
		// The speed covers the whole gap in the given time: from 0.2 to 0.8 over 3 seconds it is
		// 0.6 / 3 = 0.2 per second.
		if (fadeToVolume!=_mainBgSource.volume) {
			_mainBgFadeVolume=fadeToVolume;
			_mainBgFadeTime=fadeTimeConst;
			if (_mainBgFadeVolume>_mainBgSource.volume) {
				_mainBgFadeDir=1;
				_mainBgFadeSpeed=(_mainBgFadeVolume-_mainBgSource.volume)/_mainBgFadeTime;
			}
			else {
				_mainBgFadeDir=-1;
				_mainBgFadeSpeed=(_mainBgSource.volume-_mainBgFadeVolume)/_mainBgFadeTime;
			}
		}
		else if (fadeToVolume==0) {
			_mainBgSource.volume=0;
			_mainBgSource.clip=null;
			
			if (_mainBgAfterFadeAudio.clip!=null) {
				PlayContinuousSound(_mainBgSource,_mainBgAfterFadeAudio,true);
				
				_mainBgAfterFadeAudio=new Audio();
			}
		}
		
		// Resets the shared step stamp so the first UpdateBackgroundFade delta starts from this
		// moment and not from an old call.
		_prevRealtimeSinceStartup=Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Same as FadeMainBgSource for the extra background source, except that it does not reset the
	/// shared step stamp.
	/// </summary>
	public static void FadeExtraBgSource(float fadeToVolume,Audio afterFadeAudio=new Audio(),float fadeTimeConst=3) {
		_extraBgAfterFadeAudio=afterFadeAudio;
		
		if (fadeToVolume!=_extraBgSource.volume) {
			_extraBgFadeVolume=fadeToVolume;
			_extraBgFadeTime=fadeTimeConst;
			if (_extraBgFadeVolume>_extraBgSource.volume) {
				_extraBgFadeDir=1;
				_extraBgFadeSpeed=(_extraBgFadeVolume-_extraBgSource.volume)/_extraBgFadeTime;
			}
			else {
				_extraBgFadeDir=-1;
				_extraBgFadeSpeed=(_extraBgSource.volume-_extraBgFadeVolume)/_extraBgFadeTime;
			}
		}
		else if (fadeToVolume==0) {
			_extraBgSource.volume=0;
			_extraBgSource.clip=null;
			
			if (_extraBgAfterFadeAudio.clip!=null) {
				PlayContinuousSound(_extraBgSource,_extraBgAfterFadeAudio,true);
				
				_extraBgAfterFadeAudio=new Audio();
			}
		}
	}
	
	/// <summary>
	/// Call once per frame. Each source moves its volume by direction × speed × real seconds while
	/// fade time remains, then snaps to the target and clears the direction. Realtime is used, so
	/// fades continue while Time.timeScale is 0.
	/// </summary>
	public static void UpdateBackgroundFade() {
		// The delta is real seconds since the last call or since the last FadeMainBgSource,
		// whichever came later.
		float deltaTime=Time.realtimeSinceStartup-_prevRealtimeSinceStartup;
		_prevRealtimeSinceStartup=Time.realtimeSinceStartup;
		
		// The last step can pass the target by up to one frame's change; the next call snaps the
		// volume to the exact target.
		if (_mainBgFadeTime>0) {
			_mainBgFadeTime-=deltaTime;
			_mainBgSource.volume+=_mainBgFadeDir*deltaTime*_mainBgFadeSpeed;
		}
		else if (_mainBgFadeDir==1) {
			_mainBgSource.volume=_mainBgFadeVolume;
			
			_mainBgFadeDir=0;
		}
		else if (_mainBgFadeDir==-1) {
			_mainBgSource.volume=_mainBgFadeVolume;
			
			_mainBgFadeDir=0;
			
			if (_mainBgSource.volume==0) {
				_mainBgSource.clip=null;
				
				if (_mainBgAfterFadeAudio.clip!=null) {
					PlayContinuousSound(_mainBgSource,_mainBgAfterFadeAudio,true);
					
					_mainBgAfterFadeAudio=new Audio();
				}
			}
		}
		
		// The extra source follows the same steps, with its own fade state.
		if (_extraBgFadeTime>0) {
			_extraBgFadeTime-=deltaTime;
			_extraBgSource.volume+=_extraBgFadeDir*deltaTime*_extraBgFadeSpeed;
		}
		else if (_extraBgFadeDir==1) {
			_extraBgSource.volume=_extraBgFadeVolume;
			
			_extraBgFadeDir=0;
		}
		else if (_extraBgFadeDir==-1) {
			_extraBgSource.volume=_extraBgFadeVolume;
			if (_extraBgFadeVolume==0) {
				_extraBgSource.clip=null;
			}
			
			_extraBgFadeDir=0;
			
			// Clearing only the clip is enough, since the null clip is what marks the slot as
			// empty.
			if (_extraBgAfterFadeAudio.clip!=null) {
				PlayContinuousSound(_extraBgSource,_extraBgAfterFadeAudio,true);
				
				_extraBgAfterFadeAudio.clip=null;
			}
		}
	}
	
	/// <summary>
	/// Counts the shared timer down by scaled frame time and plays a knock when it runs out. On the
	/// first home visit the order is knock_knock entries 0, 2, then 3, each 20 seconds apart. After
	/// that the timer is set to -1 and no further knock plays until a reload primes it again.
	/// </summary>
	public static void UpdateKnockSound() {
		if (_randomSoundTime>0) {
			_randomSoundTime-=Time.deltaTime;
		}
		else if (_randomSoundTime!=-1) {
			World._console.AddLog("KNOCK-KNOCK_SOUND has occured.");
			
			Audio audio=_audioSet["knock_knock"][_houseKnockIndex];
			
			PlaySingleSound(_soundsSource,audio);
			
			// The visit count is read at knock time, so the fixed sequence applies only while the
			// count is 1.
			if (House._visitHomeCount==1) {
				if (_houseKnockIndex==0) {
					_houseKnockIndex=2;
					_randomSoundTime=_randomSoundTimeMin;
				}
				else if (_houseKnockIndex==2) {
					_houseKnockIndex=3;
					_randomSoundTime=_randomSoundTimeMin;
				}
				else {
					_randomSoundTime=-1;
				}
			}
			else {
				// On later visits the index stays at 0, so every knock is the first knock_knock
				// entry, spaced 20–40 seconds apart.
				_randomSoundTime=UnityEngine.Random.Range(_randomSoundTimeMin,_randomSoundTimeMax);
			}
		}
	}
	
	/// <summary>
	/// Plays a random, non-repeating sound from the named set when the shared timer runs out. With
	/// interval true the countdown is paused until 10 seconds have passed since the last phrase,
	/// and each play counts as a phrase.
	/// </summary>
	public static void UpdateRandomSound(string audioName,bool interval=false) {
		if (!interval || Time.realtimeSinceStartup-_lastPhraseTime>_minPhraseInterval) {
			if (_randomSoundTime>0) {
				_randomSoundTime-=Time.deltaTime;
			}
			else {
				World._console.AddLog("RANDOM_SOUND has occured.");
				
				Audio audio=GetRandomAudio(audioName,_lastRandomSound);
				
				PlaySingleSound(_soundsSource,audio);
				
				_randomSoundTime=UnityEngine.Random.Range(_randomSoundTimeMin,_randomSoundTimeMax);
				_lastRandomSound=audio.clip;
				_lastPhraseTime=Time.realtimeSinceStartup;
			}
		}
	}
	
	/// <summary>
	/// Corridor variant of the random timer: when it runs out, a sound plays only if the main
	/// background has no clip and no once source is set. The timer restarts whether or not anything
	/// played.
	/// </summary>
	public static void UpdateCorridorRandomSound(string audioName) {
		if (_randomSoundTime>0) {
			_randomSoundTime-=Time.deltaTime;
		}
		else {
			if (_mainBgSource.clip==null && _onceBgSource==null) {
				World._console.AddLog("RANDOM_SOUND has occured.");
				
				Audio audio=GetRandomAudio(audioName,_lastRandomSound);
				
				// The clip must end at least 5 seconds before the long timer fires. With 30
				// seconds left, a 20-second clip plays (25 < 30), but a 26-second clip is skipped.
				if (audio.clip.length+5.0f<_longRandomSoundTime) {
					PlaySingleSound(_soundsSource,audio);
					_lastRandomSound=audio.clip;
				}
			}
			
			_randomSoundTime=UnityEngine.Random.Range(_randomSoundTimeMin,_randomSoundTimeMax);
		}
	}
	
	/// <summary>
	/// When its 120–240 second timer runs out, plays a random, non-repeating clip from the set as
	/// the main background, once and without a fade, at the clip's own volume. This keeps the main
	/// source busy, which in turn holds back the corridor random sounds until its clip is cleared.
	/// </summary>
	public static void UpdateLongRandomSound(string audioName) {
		if (_longRandomSoundTime>0) {
			_longRandomSoundTime-=Time.deltaTime;
		}
		else {
			World._console.AddLog("LONG_RANDOM_SOUND has occured.");
			
			Audio audio=GetRandomAudio(audioName,_lastLongRandomSound);
			
			PlayContinuousSound(_mainBgSource,audio,false,false);
			
			_lastLongRandomSound=audio.clip;
			
			_longRandomSoundTime=UnityEngine.Random.Range(_longRandomSoundTimeMin,_longRandomSoundTimeMax);
		}
	}
	
	/// <summary>
	/// Plays a phrase on about half of the calls, picked from the language-specific set and never
	/// the same clip twice in a row. It also marks the phrase time, which holds back
	/// interval-limited sounds and enemy phrases.
	/// </summary>
	public static void PlayRandomPhrase(string phraseName) {
		if (UnityEngine.Random.value<0.5f) {
			Audio audio=GetRandomAudio(phraseName+"_"+World._resourcesLanguage,_lastRandomPhrase);
			if (audio.clip!=null) {
				World._console.AddLog("Play random phrase.");
				
                PlaySingleSound(_soundsSource, audio);
				
				_lastRandomPhrase=audio.clip;
				_lastPhraseTime=Time.realtimeSinceStartup;
			}
		}
	}
	
	/// <summary>
	/// Plays a phrase from the set of the current house phase, such as ph_6_enemy_switch_state_RU,
	/// only if more than 10 seconds have passed since any phrase. If the phase set for that name is
	/// not loaded, the lookup only logs and nothing plays.
	/// </summary>
	public static void PlayEnemyStatePhrase(string phraseName,bool addEvent=false) {
		if (Time.realtimeSinceStartup-_lastPhraseTime>_minPhraseInterval) {
			Audio audio=GetRandomAudio("ph_"+_housePhase.ToString(World._culture)+"_"+phraseName+"_"+World._resourcesLanguage,_lastEnemyStatePhrase);
			if (audio.clip!=null) {
				World._console.AddLog("Play enemy state phrase.");
				
                PlaySingleSound(_soundsSource, audio);
				
				_lastEnemyStatePhrase=audio.clip;
				_lastPhraseTime=Time.realtimeSinceStartup;
				
				// When not a ghost, clears the house time events and schedules a PHRASE event that
				// lasts the clip length plus half a second.
				if (addEvent && !World._hero._ghost) {
					TimeEvent.ClearEvents(House._houseTime);
					TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE,"mob_phrase",audio.clip.length+0.5f);
				}
			}
		}
	}
	
	/// <summary>
	/// Plays a violin clip when a fully visible hostile object is ahead of the hero. The object
	/// must be left of the hero while he faces -1, or right of him while he faces 1. The caller's
	/// flag is set so it can skip later calls, and an optional 3-second PHRASE event is added.
	/// </summary>
	public static void PlayViolinSound(Visibility hostileObject,ref bool violinSoundPlayed,string eventName="") {
		// Both conditions must hold: the object's total alpha is exactly 1 and the hero's state is
		// NORMAL.
		if (hostileObject._alphaTotal==1 && World._hero._state==Hero.States.NORMAL) {
			if ((hostileObject._posX<World._hero._posX && World._hero._horDir==-1) ||
				(hostileObject._posX>World._hero._posX && World._hero._horDir==1)) {
                PlaySingleSound(_soundsSource, GetRandomAudio("violin"));
				violinSoundPlayed=true;
				
				if (eventName!=string.Empty) {
					TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE,eventName,3);
				}
			}
		}
	}
	
	/// <summary>
	/// Pauses every AudioSource that FindObjectsOfType finds, including ones this class did not
	/// create.
	/// </summary>
	public static void PauseAllAudioSources() {
		World._console.AddLog("Pause all audio sources.");
		
		AudioSource[] sources=UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		foreach (AudioSource source in sources) {
			source.Pause();
		}
	}
	
	/// <summary>
	/// Starts every enabled AudioSource that is not playing, which resumes paused sources and also
	/// restarts any that had stopped.
	/// </summary>
	public static void PlayAllAudioSources() {
		World._console.AddLog("Play all audio sources.");
		
		AudioSource[] sources=UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		foreach (AudioSource source in sources) {
			if (!source.isPlaying && source.enabled) {
				source.Play();			
			}
		}
	}
	
	/// <summary>
	/// Clears the clip on every found AudioSource, then resets this class's volumes, fades and
	/// handlers. Sounds stay loaded, so a SwitchOn call can follow directly.
	/// </summary>
	public static void StopAllAudioSources() {
		World._console.AddLog("Stop all audio sources.");
		
		AudioSource[] sources=UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)) as AudioSource[];
		foreach (AudioSource source in sources) {
			source.clip=null;
		}
		
		RefreshOnStop();
	}
	
	/// <summary>
	/// Drops the per-category dictionaries; a category load must run again before any lookup or
	/// random pick on them.
	/// </summary>
	public static void UnloadSounds() {
		World._console.AddLog("Unload all sounds.");
		
		_audio=null;
		_audioSet=null;
		_pairClips=null;
	}
}
