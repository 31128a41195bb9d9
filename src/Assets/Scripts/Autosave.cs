using UnityEngine;
using System;
using System.Collections.Generic;

// At each level start the game keeps in PlayerPrefs what it carries from one level to the next
// (what World.SwitchOnNewGame sets up and the nights change); Continue in a fresh start rebuilds that level.
public class Autosave {
	static void Set(string key, string value) {
		PlayerPrefs.SetString("Autosave" + key, value);
	}

	static string Get(string key) {
		return PlayerPrefs.GetString("Autosave" + key);
	}

	/// <summary>
	/// Numbers are written and read with the same World._culture, so the decimal separator does not
	/// depend on the system locale.
	/// </summary>
	static string Str(int value) {
		return value.ToString(World._culture);
	}

	/// <summary>
	/// "R" writes a float that parses back to the same value, so times and rates are unchanged by a
	/// save and load.
	/// </summary>
	static string Str(float value) {
		return value.ToString("R", World._culture);
	}

	static int Int(string value) {
		return Convert.ToInt32(value, World._culture);
	}

	static float Float(string value) {
		return Convert.ToSingle(value, World._culture);
	}

	/// <summary>
	/// Empty entries are dropped, so an empty string gives no items and an empty list loads back as
	/// empty.
	/// </summary>
	static string[] Items(string value, char separator = ',') {
		return value.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// Each point is "length:angle:textureNum", and points are joined by commas. The point type is
	/// not stored; the caller supplies it on load.
	/// </summary>
	static string Points(List<Timeline.LinePoint> points) {
		var items = new List<string>();
		foreach (var point in points) {
			items.Add(Str(point.length) + ":" + Str(point.angle) + ":" + Str(point.textureNum));
		}
		return string.Join(",", items.ToArray());
	}

	static List<Timeline.LinePoint> Points(string value, Timeline.LinePointTypes type) {
		var points = new List<Timeline.LinePoint>();
		foreach (string item in Items(value)) {
			string[] parts = item.Split(':');
			points.Add(new Timeline.LinePoint(Float(parts[0]), type, Float(parts[1]), Int(parts[2])));
		}
		return points;
	}

	/// <summary>
	/// Writes each value under "Autosave" plus its key, and the level under "Autosave" alone.
	/// </summary>
	public static void SaveParameters() {
		// house
		PlayerPrefs.SetString("Autosave", Str(House._level));
		Set("PrevLevel", Str(House._prevLevel));
		Set("VisitHomeCount", Str(House._visitHomeCount));
		Set("ExtraRoomsCount", Str(House._extraRoomsCount));
		Set("PrevRoomsCount", Str(House._prevRoomsCount));
		Set("HomeLevelTime", Str(House._homeLevelTime));
		var seeds = new List<string>();
		// Seeds run from index 1 to _maxLevel, and index 0 is not saved. Load puts item level - 1
		// back into index level.
		for (int level = 1; level <= House._maxLevel; level++) {
			seeds.Add(Str(House._houseRandomSeeds[level]));
		}
		Set("Seeds", string.Join(",", seeds.ToArray()));
		// buka, dreams, diary, corridors
		Set("Buka", Str(Buka._bukaAppearsAfterVisitHomeCount) + "," + Str(Buka._bukaMovementRate) + "," + Str(Buka._prevBukaMovementRate));
		Set("SeenDreams", Str(Dream._seenDreamsCount));
		Set("UnseenDreams", string.Join(",", Dream._unseenDreams.ConvertAll(dream => Str(dream)).ToArray()));
		Set("Diary", (Diary._diaryEnabled ? "1" : "0") + "," + Str(Diary._childDiaryPagesFoundCount));
		Set("CorridorNumber", Str(Corridor._corridorNumber));
		// timeline
		Set("TimelineHero", Str(Timeline._heroHouseNumber));
		Set("TimelineHouses", Points(Timeline._housePoints));
		Set("TimelineEyes", Points(Timeline._eyePoints));
		// time events: phrases played, events run, counters, first-time flags
		var items = new List<string>();
		// The format is "key:played:playcount". Keys must not contain ',' or ':', because those
		// are the separators.
		foreach (var pair in TimeEvent._phrases) {
			items.Add(pair.Key + ":" + (pair.Value.played ? "1" : "0") + ":" + Str(pair.Value.playcount.val));
		}
		Set("Phrases", string.Join(",", items.ToArray()));
		items.Clear();
		foreach (var pair in TimeEvent._runEventCount) {
			items.Add(pair.Key + ":" + Str(pair.Value.count));
		}
		Set("EventCounts", string.Join(",", items.ToArray()));
		items.Clear();
		// The format is "key:n1 n2 n3". An empty list saves as "key:" and loads back as an empty
		// list.
		foreach (var pair in TimeEvent._counters) {
			items.Add(pair.Key + ":" + string.Join(" ", pair.Value.ConvertAll(number => Str(number)).ToArray()));
		}
		Set("Counters", string.Join(",", items.ToArray()));
		// Order matters, because LoadParameters reads these back by position 0 to 6.
		bool[] flags = { TimeEvent._firstPhraseOnHomeRoomPlayed, TimeEvent._firstPhraseOnHomeWakePlayed, TimeEvent._firstPhraseOnBukaWakePlayed,
			TimeEvent._manualZoomOutOnBukaOccurred, TimeEvent._manualZoomOutOccurred, TimeEvent._corridorBukaCameMusicPlayed, TimeEvent._winterPoemPlayed };
		Set("Flags", string.Join(",", Array.ConvertAll(flags, flag => flag ? "1" : "0")));
		// Writes PlayerPrefs to disk now rather than at application exit.
		PlayerPrefs.Save();
		World._console.AddLog("Autosave: level " + Str(House._level) + " saved.");
	}

	/// <summary>
	/// Lays the saved level over a new game, so anything not saved keeps its new-game value. A
	/// missing key or an unparsable value throws, and the load is abandoned in the catch.
	/// </summary>
	public static void LoadParameters() {
		try {
			// a new game, then what was saved
			World.SwitchOnNewGame();
			House._level = Int(PlayerPrefs.GetString("Autosave"));
			House._prevLevel = Int(Get("PrevLevel"));
			House._visitHomeCount = Int(Get("VisitHomeCount"));
			House._extraRoomsCount = Int(Get("ExtraRoomsCount"));
			House._prevRoomsCount = Int(Get("PrevRoomsCount"));
			House._homeLevelTime = Float(Get("HomeLevelTime"));
			string[] seeds = Items(Get("Seeds"));
			for (int level = 1; level <= House._maxLevel; level++) {
				House._houseRandomSeeds[level] = Int(seeds[level - 1]);
			}
			string[] buka = Items(Get("Buka"));
			Buka._bukaAppearsAfterVisitHomeCount = Int(buka[0]);
			Buka._bukaMovementRate = Float(buka[1]);
			Buka._prevBukaMovementRate = Float(buka[2]);
			Dream._seenDreamsCount = Int(Get("SeenDreams"));
			Dream._unseenDreams = new List<int>(Array.ConvertAll(Items(Get("UnseenDreams")), Int));
			string[] diary = Items(Get("Diary"));
			Diary._diaryEnabled = diary[0] == "1";
			Diary._childDiaryPagesFoundCount = Int(diary[1]);
			Corridor._corridorNumber = Int(Get("CorridorNumber"));
			Timeline._heroHouseNumber = Int(Get("TimelineHero"));
			Timeline._housePoints = Points(Get("TimelineHouses"), Timeline.LinePointTypes.HOUSE);
			Timeline._eyePoints = Points(Get("TimelineEyes"), Timeline.LinePointTypes.EYE);
			foreach (string item in Items(Get("Phrases"))) {
				string[] parts = item.Split(':');
				// Saved keys that the dictionary does not hold are skipped.
				if (TimeEvent._phrases.ContainsKey(parts[0])) {
					TimeEvent.Phrase phrase = TimeEvent._phrases[parts[0]];
					phrase.played = parts[1] == "1";
					phrase.playcount.val = Float(parts[2]);
					TimeEvent._phrases[parts[0]] = phrase;
				}
			}
			foreach (string item in Items(Get("EventCounts"))) {
				string[] parts = item.Split(':');
				if (TimeEvent._runEventCount.ContainsKey(parts[0])) {
					TimeEvent.EventCount eventCount = TimeEvent._runEventCount[parts[0]];
					eventCount.count = Int(parts[1]);
					TimeEvent._runEventCount[parts[0]] = eventCount;
				}
			}
			foreach (string item in Items(Get("Counters"))) {
				string[] parts = item.Split(':');
				// Unlike phrases and event counts, counters are assigned directly, so a saved key
				// missing from the dictionary is added.
				TimeEvent._counters[parts[0]] = new List<int>(Array.ConvertAll(Items(parts[1], ' '), Int));
			}
			// Fewer than seven flags throws here, after the earlier fields have already been
			// overwritten.
			string[] flags = Items(Get("Flags"));
			TimeEvent._firstPhraseOnHomeRoomPlayed = flags[0] == "1";
			TimeEvent._firstPhraseOnHomeWakePlayed = flags[1] == "1";
			TimeEvent._firstPhraseOnBukaWakePlayed = flags[2] == "1";
			TimeEvent._manualZoomOutOnBukaOccurred = flags[3] == "1";
			TimeEvent._manualZoomOutOccurred = flags[4] == "1";
			TimeEvent._corridorBukaCameMusicPlayed = flags[5] == "1";
			TimeEvent._winterPoemPlayed = flags[6] == "1";
		} catch (Exception e) {
			// Any failure goes to the main menu instead of starting a partly restored level.
			World._console.AddLog("EXCEPTION: an error occured while trying to load the autosave.");
			World._console.AddLog("Message: " + e.Message);
			World.SwitchOnMainMenu();
			return;
		}
		World._console.AddLog("Autosave: level " + Str(House._level) + " loaded.");
		// SwitchLevel is pointed at the level just loaded.
		House._nextLevel = House._level;
		House.SwitchLevel(false, true);
	}
}
