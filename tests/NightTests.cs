using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class NightTests {
	// Waits until the log has the text after the mark (a length of the log).
	static void WaitFor(GameRun run, int mark, string text, float seconds) {
		// Only text logged after the mark counts, so the same line from earlier does not end the
		// wait.
		for (float t = 0; t < seconds && run.Log.IndexOf(text, mark) < 0; t += 0.5f) run.Input("wait 0.5");
		Assert.True(run.Log.IndexOf(text, mark) >= 0, "not in the log: " + text);
	}

	// Taps (away from the Lodger) once a second until the log has the text after the mark.
	static void TapUntil(GameRun run, int mark, string text, float seconds) {
		// Taps move the screens on, such as the timeline.
		for (float t = 0; t < seconds && run.Log.IndexOf(text, mark) < 0; t += 1) run.Input("tap 100 800", "wait 1");
		Assert.True(run.Log.IndexOf(text, mark) >= 0, "not in the log: " + text);
	}

	// New game, out of the front door into the forest (as when the door is open).
	static void ToForest(GameRun run) {
		HouseTests.NewGame(run);
		ScreenDarken.Run(ScreenDarken.Actions.GO_TO_FOREST);
		WaitFor(run, 0, "GOOD_FOREST started.", 10);
		run.Input("wait 1");
	}

	// What a house door in the forest does: the timeline, then that house, until the Lodger is up.
	static void ThroughHouseDoor(GameRun run, int level) {
		// The mark is taken before anything starts, so an earlier "Level N started." is not
		// counted.
		int mark = run.Log.Length;
		House._nextLevel = level;
		ScreenDarken.Run(ScreenDarken.Actions.GO_TO_HOUSE_TIMELINE);
		TapUntil(run, mark, "Level " + level + " started.", 30);
		WaitFor(run, mark, "Hero woke up.", 20);
		HouseTests.QuietDown(run);
	}

	static string Text(string name) { return World._strings[name + "_EN"]; }

	// After an ending (from the mark): the game is lost or won and over, the menu is the one for a
	// finished game, and its New game starts afresh at level 1, with nothing left of the ended one.
	internal static void EndingMenuStartsANewGame(GameRun run, int mark, bool won) {
		WaitFor(run, mark, "MAIN MENU opened.", 10);
		run.Input("wait 2");
		Assert.Equal(won, World._gameWin);
		Assert.Equal(!won, World._gameOver);
		Assert.False(World._gameStarted);
		Assert.False(PlayerPrefs.HasKey("Autosave"));
		string screen = run.Screen();
		Assert.Contains("Button \"" + Text("menuNewGame") + "\"", screen);
		Assert.DoesNotContain("Button \"" + Text("menuContinue") + "\"", screen);
		Assert.DoesNotContain("Button \"" + Text("menuCredits") + "\"", screen);
		// These are taken before the new game, so the check below is on the ended game's objects.
		var ended = new[] { House._houseObject, Corridor._corridorObject, Forest._forestObject, World._heroObject };
		int start = run.Log.Length;
		// This runs before the click. The search is case-sensitive, so the check at the end looks
		// for "Exception" as well.
		Assert.DoesNotContain("EXCEPTION", run.Log.Substring(mark));
		run.Input("click " + Text("menuNewGame"));
		WaitFor(run, start, "Level 1 started.", 10);
		WaitFor(run, start, "Hero woke up.", 30);
		Assert.False(World._gameWin || World._gameOver);
		Assert.All(ended, gameObject => Assert.True(gameObject == null));
		// Only one Lodger exists, so none is left over from the ended game.
		Assert.Single(Object.FindObjectsOfType(typeof(Hero)));
		Assert.DoesNotContain("Exception", run.Log.Substring(mark));
	}

	[Fact]
	public void OtherHousesComeByTheVisitCountsWithTheirLevelSettings() {
		GameRun.Fresh(run => {
			ToForest(run);
			int level = House.GetRandomLevel();
			Assert.InRange(level, 2, House._maxLevel);
			// this house's own setting before the default one
			World._settings["roomsMaxCount" + level] = "4";
			ThroughHouseDoor(run, level);
			Assert.Contains("Go to level " + level + ".", run.Log);
			Assert.Contains("Read settings from file 'levels/level_" + level + ".xml'.", run.Log);
			Assert.Equal(level, House._level);
			Assert.Equal(4, House._houseDesc.Count);
			Assert.Equal("b3", House._houseDesc[0]._interiorSign);
			Assert.Equal(0, World._hero._currentRoom);
			Assert.DoesNotContain("Exception", run.Log);
		});
	}

	[Fact]
	public void SurvivingToDawnInAnotherHouseBringsTheLodgerHomeWithOneRoomMore() {
		GameRun.Fresh(run => {
			ToForest(run);
			int homeRooms = House._prevRoomsCount;
			ThroughHouseDoor(run, House.GetRandomLevel());
			int mark = run.Log.Length;
			// 100 hundredths end the night.
			House.ChangeLevelTime(100);
			Assert.Contains("Hero survived to sunrise.", run.Log);
			Assert.Equal(World.States.DAWN, World._state);
			run.Input("wait 3");
			// the sun comes up behind the house, the clock gone from the screen
			Transform dawn = GameObject.Find("dawn(Clone)").transform;
			Assert.True(dawn.renderer.material.color.a > 0.3f);
			Assert.True(dawn.position.y > -50f);
			// Nothing is drawn on the GUI at dawn.
			Assert.DoesNotContain("DrawTexture", run.Screen());
			WaitFor(run, mark, "Darken the screen before NEXT_LEVEL_DIARY.", 12);
			// no sunrise page before the diary is lost (third visit home): the timeline at once
			WaitFor(run, mark, "Show TIMELINE.", 3);
			Assert.DoesNotContain("Open DIARY.", run.Log.Substring(mark));
			TapUntil(run, mark, "Go to level 1.", 15);
			WaitFor(run, mark, "Level 1 started.", 5);
			Assert.Equal(1, House._level);
			// The Lodger is back home for the second time, and one room has been earned.
			Assert.Equal(2, House._visitHomeCount);
			Assert.Equal(homeRooms + 1, House._houseDesc.Count);
			Assert.Contains("New rooms count is 1.", run.Log.Substring(mark));
			Assert.DoesNotContain("Exception", run.Log);
		});
	}

	[Fact]
	public void RunningOutOfTimeRestartsTheHouseWithOneRoomLess() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			run.Input("click " + Text("menuNewGame"));
			HouseTests.WaitFor(run, "Hero woke up.", 30);
			int rooms = House._houseDesc.Count;
			RoomLight.TurnLight(World._hero._currentRoom, Room.LightStates.ON, false, false);
			// the light off before the night has begun to move: the clock falls below its start
			HouseTests.Swipe(run);
			Assert.Contains("Hero has fallen asleep again.", run.Log);
			WaitFor(run, 0, "Show TIMELINE.", 3);
			// untouched, the timeline goes 5 s after its animation
			int mark = run.Log.Length;
			// After 8 s untouched, the timeline is still up. Within 3 s more it is gone.
			run.Input("wait 8");
			Assert.DoesNotContain("Hide TIMELINE.", run.Log.Substring(mark));
			WaitFor(run, mark, "Hide TIMELINE.", 3);
			WaitFor(run, mark, "Level 1 started.", 5);
			Assert.Contains("Restart level 1.", run.Log);
			Assert.Contains("Rooms count reduced to " + (rooms - 1) + ".", run.Log);
			Assert.Equal(rooms - 1, House._houseDesc.Count);
			Assert.Equal(1, House._visitHomeCount);
			Assert.DoesNotContain("Exception", run.Log);
		});
	}

	[Fact]
	public void APhraseLessLikelyEachTimeItPlaysOnALevelIsAsLikelyAsAtFirstOnTheNext() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// the first waking phrase, as if phrases.xml gave it <playcount type="reduce_per_level">2</playcount>
			string name = null;
			foreach (var pair in TimeEvent._phrases) if (pair.Value.strings.ContainsKey("replic_wake_1")) name = pair.Key;
			TimeEvent.Phrase phrase = TimeEvent._phrases[name];
			// Both the playcount in use and the constant one are set, so the change survives the
			// level starting again.
			phrase.playcount = phrase.playcountConst = new TimeEvent.Playcount { type = TimeEvent.PlaycountTypes.REDUCE_PER_LEVEL, val = 2 };
			TimeEvent._phrases[name] = phrase;
			// the night runs out twice: he wakes with the phrase at half its chance, then it has its whole chance again
			foreach (float chance in new[] { 50f, 100f }) {
				int mark = run.Log.Length;
				House.ChangeLevelTime(-100);
				TapUntil(run, mark, "Level 1 started.", 30);
				if (chance == 50f) WaitFor(run, mark, "Hero is speaking phrase 'replic_wake_1_EN'.", 20);
				Assert.Equal(chance, TimeEvent._phrases[name].events["wake"]);
				HouseTests.QuietDown(run);
			}
		});
	}

	[Fact]
	public void TheTimelineClosesOnATapOnlyAfterItsAnimation() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// a corridor's house door
			House._nextLevel = House.GetRandomLevel();
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_HOUSE_TIMELINE);
			WaitFor(run, 0, "Show TIMELINE.", 3);
			Assert.Equal(World.States.TIMELINE, World._state);
			// A tap 1 s in falls during the animation and is ignored. The one 4 s later closes it.
			run.Input("wait 1", "tap 100 800", "wait 1");
			string screen = run.Screen();
			Assert.Contains("DrawTexture headmap_back", screen);
			Assert.Contains("DrawTexture headmap_house", screen);
			Assert.Contains("DrawTexture headmap_hero", screen);
			Assert.DoesNotContain("Hide TIMELINE.", run.Log);
			run.Input("wait 3", "tap 100 800", "frames 2");
			Assert.Contains("Hide TIMELINE.", run.Log);
			Assert.Contains("Darken the screen before GO_TO_HOUSE.", run.Log);
		});
	}

	[Fact]
	public void HidingInADarkRoomOfAnotherHouseAndComingOut() {
		GameRun.Fresh(run => {
			ToForest(run);
			ThroughHouseDoor(run, House.GetRandomLevel());
			House._levelTime = 0.5f;
			HouseTests.Swipe(run);
			Assert.Equal(Room.LightStates.OFF, House._houseDesc[0]._lightState);
			// the wardrobe of the first room
			HouseTests.WalkTo(run, House._houseDesc[0]._x + 4.75f);
			Assert.True(World._hero._hidePlaceIsNear);
			// A tap 60 px above him, by the wardrobe, hides him.
			run.Input("tap " + HouseTests.At(0, 60), "wait 1");
			Assert.Contains("Hero hid IN in room 0.", run.Log);
			Assert.Contains("Play continuous sound 'hide_hum_", run.Log);
			Assert.Equal(Hero.States.HIDE, World._hero._state);
			Assert.True(World._hero._ghost);
			Assert.Equal(House._levelTimeSpeedHide, House._levelTimeSpeed);
			Assert.Equal(Room.LightStates.OFF, House._houseDesc[0]._lightState);
			run.Input("tap 100 800", "wait 1");
			Assert.Contains("Hero hid OUT in room 0.", run.Log);
			Assert.Equal(Hero.States.NORMAL, World._hero._state);
			Assert.False(World._hero._ghost);
			Assert.Equal(House._levelTimeSpeedUsual, House._levelTimeSpeed);
		});
	}

	[Fact]
	public void DiaryPagesOpenOnTheirPhrasesATapClosesThemAndChildPagesCount() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// the third visit home, when the diary is lost
			House._visitHomeCount = 3;
			// what a room does when its things appear
			TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "room_diary");
			WaitFor(run, 0, "Show diary entry 'diary_page_1_EN'.", 10);
			Assert.Equal(World.States.DIARY, World._state);
			run.Input("wait 0.2");
			Assert.Contains("Label \"" + Text("diary_page_1") + "\"", run.Screen());
			// A tap 0.2 s in does not close the page. One a second later does.
			run.Input("tap 100 800", "wait 0.2");
			Assert.Equal(World.States.DIARY, World._state);
			run.Input("wait 1", "tap 100 800", "wait 0.5");
			Assert.Contains("Close DIARY.", run.Log);
			Assert.Equal(World.States.HOUSE, World._state);
			// the sunrise pages, some of them the child's
			for (int i = 0; i < 20 && Diary._childDiaryPagesFoundCount == 0; i++) {
				int mark = run.Log.Length;
				TimeEvent.PlayOnEvent("sunrise_diary");
				run.Input("wait 1.2");
				TapUntil(run, mark, "Close DIARY.", 3);
				HouseTests.QuietDown(run);
			}
			Assert.Equal(1, Diary._childDiaryPagesFoundCount);
			Assert.Contains("GooglePlayServices: achievement 'YOUR_ACHIEVEMENT_ID_1' unlocked.", run.Log);
			Assert.Contains("GooglePlayServices: achievement 'YOUR_ACHIEVEMENT_ID_2' incremented", run.Log);
		});
	}

	[Fact]
	public void SurvivingToDawnAtHomeEndsTheGameThroughItsMovie() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// the night runs out while he waits
			House._levelTime = 0.98f;
			int mark = run.Log.Length;
			WaitFor(run, mark, "Hero survived to sunrise.", 10);
			Assert.Contains("Play movie 'stay_in_house'.", run.Log);
			Assert.Contains("achievement 'ACHIEVEMENT_ID_STAY_IN_HOUSE' unlocked.", run.Log);
			EndingMenuStartsANewGame(run, mark, true);

			// the next game, with enough dreams seen: a light turned on at the last moment
			HouseTests.QuietDown(run);
			// This is enough dreams for the ending with the girl.
			Dream._seenDreamsCount = Dream._dreamsCountWin;
			House._levelTime = 0.5f;
			RoomLight.TurnLight(World._hero._currentRoom, Room.LightStates.ON, false, false);
			HouseTests.Swipe(run);
			// The light went off with the first swipe. Turning it on moves the clock past the end.
			House._levelTime = 0.99f;
			mark = run.Log.Length;
			HouseTests.Swipe(run);
			Assert.Contains("Hero survived to sunrise.", run.Log.Substring(mark));
			Assert.Contains("Play movie 'meet_girl'.", run.Log.Substring(mark));
			Assert.Contains("achievement 'ACHIEVEMENT_ID_MEET_GIRL' unlocked.", run.Log);
			EndingMenuStartsANewGame(run, mark, true);
		});
	}

	// The levels a house door can lead to on this visit, drawn often enough to see them all.
	static SortedSet<int> Drawn() {
		var levels = new SortedSet<int>();
		// 200 draws are taken to see every level a window allows.
		for (int i = 0; i < 200; i++) levels.Add(House.GetRandomLevel());
		return levels;
	}

	[Fact]
	public void GetRandomLevelKeepsToTheVisitWindows() {
		GameRun.Fresh(run => {
			run.PassLicenceCheck();
			// Visit 9 is never reached here, so every level but 4 and 7 stays out.
			for (int level = 2; level <= House._maxLevel; level++) World._settings["visitHomeCountEnable" + level] = "9";
			World._settings["visitHomeCountEnable4"] = "1";
			World._settings["visitHomeCountDisable4"] = "3";
			World._settings["visitHomeCountEnable7"] = "2";
			House.Initialize();
			House._level = 1;
			House._visitHomeCount = 0;
			// Visit 0 allows only home. Level 4 opens at visit 1 and level 7 at visit 2. At level
			// 4, its own level is not drawn, and at visit 3 level 4 closes.
			Assert.Equal(new SortedSet<int> { 1 }, Drawn());
			House._visitHomeCount = 1;
			Assert.Equal(new SortedSet<int> { 4 }, Drawn());
			House._visitHomeCount = 2;
			Assert.Equal(new SortedSet<int> { 4, 7 }, Drawn());
			House._level = 4;
			Assert.Equal(new SortedSet<int> { 7 }, Drawn());
			House._visitHomeCount = 3;
			Assert.Equal(new SortedSet<int> { 7 }, Drawn());
			Assert.Equal(1, House.GetRandomLevel(1));
		});
	}

	[Fact]
	public void ARestartTakesOneRoomAwayDownToTheLevelsMinimum() {
		GameRun.Fresh(run => {
			run.PassLicenceCheck();
			World.SwitchOnNewGame();
			// home with two rooms earned
			House._extraRoomsCount = 2;
			House.LoadLevel(1);
			int rooms = House._houseDesc.Count;
			House._restartLevel = true;
			House.LoadLevel(1);
			// A restart takes one room away.
			Assert.Equal(rooms - 1, House._houseDesc.Count);
			// another house, restarted until it is as small as it may be
			House._level = 3;
			House._restartLevel = false;
			House.LoadLevel(3);
			Assert.Equal(5, House._houseDesc.Count);
			House._restartLevel = true;
			var counts = new List<int>();
			for (int i = 0; i < 3; i++) {
				House.LoadLevel(3);
				counts.Add(House._houseDesc.Count);
			}
			// Level 3 starts with 5 rooms and loses one per restart down to 3, and no further.
			Assert.Equal(new List<int> { 4, 3, 3 }, counts);
		});
	}
}
