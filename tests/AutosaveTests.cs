using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test runs the game through GameRun.Fresh. The optional second argument is the prefs text
/// the run starts with.
/// </summary>
public class AutosaveTests {
	// Behind the licence check: headphones, start scenes and disclaimer skipped by taps, up to the main menu.
	static void ToMainMenu(GameRun run) {
		run.PassLicenceCheck();
		// The loop is bounded at 60 seconds, so a screen that never reaches the menu fails the
		// assert below instead of hanging.
		for (int i = 0; i < 60 && World._state != World.States.MAIN_MENU; i++) {
			run.Input("wait 1");
			// The tap is only sent while the menu is not up yet, so it never lands on a menu
			// button.
			if (World._state != World.States.MAIN_MENU) run.Input("tap 800 450");
		}
		Assert.Equal(World.States.MAIN_MENU, World._state);
		// The menu gets two more seconds before any click is sent to it.
		run.Input("wait 2");
	}

	static void WaitForLevel(GameRun run) {
		for (int i = 0; i < 30 && World._state != World.States.HOUSE; i++) run.Input("wait 1");
		Assert.Equal(World.States.HOUSE, World._state);
	}

	static string Rooms() {
		var rooms = new List<string>();
		// Each room is written as x/floor/width, so two runs can compare their houses as one
		// string.
		foreach (Room room in House._houseDesc) rooms.Add(room._x + "/" + room._floor + "/" + room.Width());
		return string.Join(" ", rooms);
	}

	// The distinct EXCEPTION lines of a log, without their times.
	static string Exceptions(string log) {
		// The sorted set drops repeats and fixes the order, so two runs compare equal however
		// often and in whatever order their exceptions came.
		var lines = new SortedSet<string>();
		foreach (string line in log.Split('\n')) {
			int at = line.IndexOf("EXCEPTION");
			// The line is cut from "EXCEPTION" on, which drops the time prefix that differs
			// between runs.
			if (at >= 0) lines.Add(line.Substring(at));
		}
		return string.Join("\n", lines);
	}

	// Run data crosses from a run's own copy of the game to the test through the process's AppDomain.
	static string Carried(string name) { return (string)AppDomain.CurrentDomain.GetData("AutosaveTests." + name); }
	/// <summary>
	/// The values must be strings. The prefix keeps these keys apart from other data kept on the
	/// AppDomain.
	/// </summary>
	static void Carry(string name, string value) { AppDomain.CurrentDomain.SetData("AutosaveTests." + name, value); }

	[Fact]
	public void AutosaveAndContinue() {
		GameRun.Fresh(run => {
			ToMainMenu(run);
			Assert.DoesNotContain("Button \"Continue\"", run.Screen());
			run.Input("click New game");
			WaitForLevel(run);
			Assert.Contains("Level 1 started.", run.Log);
			Assert.Contains("Autosave: level 1 saved.", run.Log);
			// The prefs file is read after the autosave, so the second run starts from exactly
			// what the first one left.
			Carry("prefs", File.ReadAllText(PlayerPrefs._filePath));
			Carry("rooms", Rooms());
			Carry("exceptions", Exceptions(run.Log));
		});
		string prefs = Carried("prefs");
		Assert.Contains("Autosave=1", prefs);
		GameRun.Fresh(run => {
			ToMainMenu(run);
			Assert.Contains("Button \"Continue\"", run.Screen());
			run.Input("click Continue");
			WaitForLevel(run);
			Assert.Contains("Autosave: level 1 loaded.", run.Log);
			Assert.Contains("Level 1 started.", run.Log);
			// Continue loads the level without saving it again.
			Assert.DoesNotContain("Autosave: level 1 saved.", run.Log);
			// Loading adds no exception that a plain new game did not already log.
			Assert.Equal(Carried("exceptions"), Exceptions(run.Log));
			Assert.Equal(1, House._level);
			// Continuing does not count another home visit.
			Assert.Equal(1, House._visitHomeCount);
			Assert.Equal(Carried("rooms"), Rooms());
		}, prefs);
	}

	[Fact]
	public void NewGameWithAnAutosaveAsksFirst() {
		GameRun.Fresh(run => {
			ToMainMenu(run);
			// These prefs mark an autosave, so New game asks before starting over.
			run.Input("click New game", "wait 1");
			string screen = run.Screen();
			Assert.Contains("Label \"Start a new game?\"", screen);
			Assert.Contains("Button \"Yes\"", screen);
			Assert.DoesNotContain("Button \"Continue\"", screen);
			Assert.DoesNotContain("NEW GAME started.", run.Log);

			// Answering No leaves the menu as it was, with Continue still offered.
			run.Input("click No", "wait 1");
			screen = run.Screen();
			Assert.Contains("Button \"Continue\"", screen);
			Assert.DoesNotContain("Start a new game?", screen);

			run.Input("click New game", "click Yes");
			WaitForLevel(run);
			Assert.Contains("NEW GAME started.", run.Log);
			Assert.Contains("Level 1 started.", run.Log);
			// These prefs hold only the flag and no saved game, and starting over must not raise
			// the load error.
			Assert.DoesNotContain("EXCEPTION: an error occured", run.Log);
		}, "Autosave=1\n");
	}

	[Fact]
	public void AutosaveKeepsWhatAGameCarriesAndRestoresIt() {
		GameRun.Fresh(run => {
			ToMainMenu(run);
			run.Input("click New game");
			WaitForLevel(run);

			// what the nights changed since the new game
			House._level = 3;
			House._prevLevel = 1;
			House._visitHomeCount = 4;
			House._extraRoomsCount = 2;
			House._prevRoomsCount = 32;
			House._homeLevelTime = 0.25f;
			House._houseRandomSeeds[3] = 12345;
			Buka._bukaAppearsAfterVisitHomeCount = 3;
			Buka._bukaMovementRate = 0.3f;
			Buka._prevBukaMovementRate = 0.2f;
			Dream._seenDreamsCount = 2;
			Dream._unseenDreams = new List<int> { 1, 4 };
			Diary._diaryEnabled = true;
			Diary._childDiaryPagesFoundCount = 2;
			Corridor._corridorNumber = 3;
			Timeline._heroHouseNumber = 1;
			// The house points are not changed here. They are kept only to be compared after the
			// load.
			float houseLength = Timeline._housePoints[0].length;
			int houseTexture = Timeline._housePoints[0].textureNum;
			string phrase = new List<string>(TimeEvent._phrases.Keys)[0];
			// The entry is changed on a local copy and written back, which works whether Phrase is
			// a struct or a class.
			TimeEvent.Phrase played = TimeEvent._phrases[phrase];
			played.played = true;
			played.playcount.val = 0.5f;
			TimeEvent._phrases[phrase] = played;
			TimeEvent.EventCount hide = TimeEvent._runEventCount["tutorial_hide"];
			hide.count = 2;
			TimeEvent._runEventCount["tutorial_hide"] = hide;
			// This key is new to the game, so the check below shows the counters are saved as a
			// whole.
			TimeEvent._counters["autosave_test"] = new List<int> { 2, 5 };
			TimeEvent._winterPoemPlayed = true;
			Autosave.SaveParameters();

			// a new game in between changes them all back
			World.SwitchOnNewGame();
			Assert.Equal(0, House._visitHomeCount);
			Assert.Equal(0, Dream._seenDreamsCount);

			// Checks after the load look only at the log from this mark on.
			int logMark = run.Log.Length;
			Autosave.LoadParameters();
			Assert.Equal(3, House._level);
			// _nextLevel was never set above. The load sets it from the saved level.
			Assert.Equal(3, House._nextLevel);
			Assert.Equal(1, House._prevLevel);
			Assert.Equal(4, House._visitHomeCount);
			Assert.Equal(2, House._extraRoomsCount);
			Assert.Equal(32, House._prevRoomsCount);
			Assert.Equal(0.25f, House._homeLevelTime);
			Assert.Equal(12345, House._houseRandomSeeds[3]);
			Assert.Equal(3, Buka._bukaAppearsAfterVisitHomeCount);
			Assert.Equal(0.3f, Buka._bukaMovementRate);
			Assert.Equal(0.2f, Buka._prevBukaMovementRate);
			Assert.Equal(2, Dream._seenDreamsCount);
			Assert.Equal(new List<int> { 1, 4 }, Dream._unseenDreams);
			Assert.True(Diary._diaryEnabled);
			Assert.Equal(2, Diary._childDiaryPagesFoundCount);
			Assert.Equal(3, Corridor._corridorNumber);
			Assert.Equal(1, Timeline._heroHouseNumber);
			Assert.Equal(houseLength, Timeline._housePoints[0].length);
			Assert.Equal(houseTexture, Timeline._housePoints[0].textureNum);
			Assert.True(TimeEvent._phrases[phrase].played);
			Assert.Equal(0.5f, TimeEvent._phrases[phrase].playcount.val);
			Assert.Equal(2, TimeEvent._runEventCount["tutorial_hide"].count);
			Assert.Equal(new List<int> { 2, 5 }, TimeEvent._counters["autosave_test"]);
			Assert.True(TimeEvent._winterPoemPlayed);
			// This flag was never set in this game, so the load leaves it false.
			Assert.False(TimeEvent._firstPhraseOnHomeRoomPlayed);

			// and that level starts again, without a home visit counted or a new save
			Assert.Equal(World.States.CHANGE_LEVEL, World._state);
			Assert.True(House._loadLevel);
			WaitForLevel(run);
			string log = run.Log.Substring(logMark);
			Assert.Contains("Autosave: level 3 loaded.", log);
			Assert.Contains("Level 3 started.", log);
			// The restart after a load does not count a home visit, so the count stays at the
			// saved 4.
			Assert.Equal(4, House._visitHomeCount);
			Assert.DoesNotContain("Autosave: level 3 saved.", log);
			Assert.DoesNotContain("EXCEPTION: an error occured", run.Log);
		});
	}

	[Fact]
	public void ABrokenAutosaveGoesBackToTheMenu() {
		GameRun.Fresh(run => {
			ToMainMenu(run);
			// The prefs claim an autosave, but no parameters were ever saved, so the load fails.
			run.Input("click Continue", "wait 5");
			Assert.Contains("EXCEPTION: an error occured while trying to load the autosave.", run.Log);
			Assert.Equal(World.States.MAIN_MENU, World._state);
			// After the failed load, Continue is still offered.
			Assert.Contains("Button \"Continue\"", run.Screen());
		}, "Autosave=1\n");
	}
}
