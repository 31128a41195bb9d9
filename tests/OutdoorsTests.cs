/*
 * Play-through tests of the places outside the house: the corridor, the forest, the dreams and the
 * credits forest. Chance is forced by writing settings or static fields before the place starts,
 * moves are made with touch, drag and walk commands, and results are read from the log, the screen
 * listing and static state. Private point lists of Corridor and Forest are read by reflection
 * through Points and Xs, and Apart checks their spacing. Endings hand over to
 * NightTests.EndingMenuStartsANewGame with a log mark taken just before the ending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class OutdoorsTests {
	// No exception logged between the first line holding this text and the next level's start (if any).
	static void NoExceptionSince(GameRun run, string text) {
		// When the text is not logged, IndexOf gives -1 and Substring throws, so the test fails
		// here as well.
		string log = run.Log.Substring(run.Log.IndexOf(text));
		int level = log.IndexOf("Go to level");
		// Only the part before the first following "Go to level" is searched, so in "X … EXCEPTION
		// … Go to level 3" the exception counts, but in "X … Go to level 3 … EXCEPTION" it does
		// not.
		Assert.DoesNotContain("EXCEPTION", level < 0 ? log : log.Substring(0, level));
	}

	// Waits until the text is logged after this point of the log.
	static void WaitFor(GameRun run, int since, string text, float seconds) {
		// Game time passes in half-second steps, so 5 seconds allow at most ten waits; the search
		// starts at since, so lines logged earlier never end the loop.
		for (float t = 0; t < seconds && run.Log.IndexOf(text, since) < 0; t += 0.5f) run.Input("wait 0.5");
		Assert.Contains(text, run.Log.Substring(since));
	}

	// A finger drawn up (1) or down (-1) beside the Lodger: outdoors a drag anywhere changes the depth.
	static void Drag(GameRun run, int dir) {
		// For dir 1 the finger goes from At(300, 100) to At(300, 300); for dir -1 from At(300,
		// 300) to At(300, 100). The final 2 s pass before the caller reads the level.
		run.Input("touch " + HouseTests.At(300, 200 - 100 * dir), "move " + HouseTests.At(300, 200 + 100 * dir), "frames 2", "release", "wait 2");
	}

	// Holds a finger beside the Lodger (outdoors: no rooms) until he stands within reach of x.
	static void Walk(GameRun run, float x) {
		int dir = x > World._hero._posX ? 1 : -1;
		run.Input("touch " + HouseTests.At(400 * dir, 100));
		// The product stays positive while he is short of x: with x 10 and dir 1, posX 9.9 gives
		// 0.1 and the loop goes on, while 9.96 gives 0.04 and it stops. An overshoot also stops
		// it, and 9000 frames are the limit.
		for (int i = 0; i < 9000 && (x - World._hero._posX) * dir > 0.05f; i++) run.Input("frames 1");
		run.Input("release", "wait 0.5");
	}

	// The nearest shown corridor door of this kind ("dream_door", "corridor_door", "house_door"), walking left for one;
	// only the doors of the corridor's points now (those drawn before stay where they were, and lead nowhere).
	static float Door(GameRun run, string name) {
		// At most 90 tries; each try that finds no door holds a finger to the left for a second.
		for (int i = 0; i < 90; i++) {
			Transform door = null;
			// Corridor's _doors is not a dictionary, so Points files its x values under key 0.
			List<float> points = Points(typeof(Corridor), "_doors")[0];
			foreach (Transform t in UnityEngine.Object.FindObjectsOfType(typeof(Transform)))
				if (t.name == name && points.Contains(t.position.x) && (door == null || Mathf.Abs(t.position.x - World._hero._posX) < Mathf.Abs(door.position.x - World._hero._posX))) door = t;
			if (door != null) return door.position.x;
			run.Input("touch " + HouseTests.At(-400, 100), "wait 1", "release");
		}
		// Thrown when no door of that name shows up within the tries, so the test fails naming it.
		throw new Exception("no " + name);
	}

	// What stands on a level of the forest ("house", "girl"): its clone under that level.
	static Transform OnLevel(string name, int level) {
		foreach (Transform t in global::Forest._forestObject.transform.Find("Level" + level))
			if (t.name.StartsWith(name)) return t;
		return null;
	}

	/// <summary>
	/// Parsed with World._culture, so the decimal separator is that culture's and not the
	/// machine's.
	/// </summary>
	static float Setting(string name) { return Convert.ToSingle(World._settings[name], World._culture); }

	// The x of each point of a private point list of Corridor or Forest, by the real level it was drawn for.
	static Dictionary<int, List<float>> Points(Type type, string field) {
		// NonPublic | Static reaches the private static field; GetValue takes null because there
		// is no instance.
		object value = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		var levels = new Dictionary<int, List<float>>();
		// A dictionary keyed by level keeps its keys (cast to int); a plain list goes under key 0.
		if (value is IDictionary)
			foreach (DictionaryEntry level in (IDictionary)value) levels[(int)level.Key] = Xs((IEnumerable)level.Value);
		else
			levels[0] = Xs((IEnumerable)value);
		return levels;
	}

	static List<float> Xs(IEnumerable points) {
		var xs = new List<float>();
		// Each point's public posX field is read by reflection and unboxed to float, so any point
		// type with that field works.
		foreach (object point in points) xs.Add((float)point.GetType().GetField("posX").GetValue(point));
		return xs;
	}

	// Points of lists a and b drawn for levels up to two apart stand at least interval apart.
	static void Apart(Dictionary<int, List<float>> a, Dictionary<int, List<float>> b, float interval) {
		// Levels up to two apart are compared: levels 3 and 5 are, 3 and 6 are not.
		foreach (var levelA in a)
			foreach (var levelB in b)
				if (Math.Abs(levelA.Key - levelB.Key) <= 2)
					for (int i = 0; i < levelA.Value.Count; i++)
						for (int j = 0; j < levelB.Value.Count; j++)
							if (a != b || levelA.Key != levelB.Key || i != j)
								Assert.True(Math.Abs(levelA.Value[i] - levelB.Value[j]) >= interval, levelA.Value[i] + " and " + levelB.Value[j] + " are nearer than " + interval);
	}

	[Fact]
	public void TheCorridorIsReachedThroughATransferDoorAndItsDoorsLeadToADreamACorridorAndAHouse() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// transfer doors come by chance in dream houses: this room's door is one
			House._transferDoorsEnabled = true;
			// With the chance at 1 and transfer doors enabled, the door closed below becomes a
			// transfer door.
			RoomDoor._transferDoorProbability = 1;
			int room = World._hero._currentRoom;
			int next = HouseTests.Beside(room);
			// Which room index is passed depends on whether the neighbour is the right one or not.
			RoomDoor.CloseDoor(next == House._houseDesc[room]._rightNeighbour ? next : room);
			run.Input("wait 1");
			HouseTests.QuietDown(run);
			float inside = HouseTests.Inside(next);
			HouseTests.WalkTo(run, inside);
			// Up to five pushes while still in the house: each holds a finger toward the door,
			// waits as long as _openingDoor is not -1, then lets go.
			for (int i = 0; i < 5 && World._state == World.States.HOUSE; i++) {
				run.Input("touch " + HouseTests.At(inside > World._hero._posX ? 400 : -400, 100), "wait 1");
				for (int j = 0; j < 30 && World._hero._openingDoor != -1; j++) run.Input("wait 1");
				run.Input("release");
				HouseTests.QuietDown(run);
			}
			Assert.Contains("Hero opened the TRANSFER_DOOR", run.Log);
			HouseTests.WaitFor(run, "GOOD_CORRIDOR started.", 5);
			HouseTests.WaitFor(run, "Hero is speaking phrase 'replic_enter_corridor_1_EN'.", 10);
			run.Input("wait 1");
			Assert.Contains("Label \"" + World._strings["replic_enter_corridor_1_EN"] + "\"", run.Screen());
			HouseTests.QuietDown(run);
			// the first corridor's doors lead to a dream, which ends in the next corridor
			Walk(run, Door(run, "dream_door"));
			run.Input("tap " + HouseTests.At(0, 100));
			// A dream may take up to 45 s before it stops.
			HouseTests.WaitFor(run, "Stop DREAM.", 45);
			Assert.Equal(World.States.CORRIDOR, World._state);
			HouseTests.QuietDown(run);
			Walk(run, Door(run, "corridor_door"));
			run.Input("tap " + HouseTests.At(0, 100), "wait 3");
			Assert.Contains("Darken the screen before CHANGE_CORRIDOR.", run.Log);
			Assert.Equal(World.States.CORRIDOR, World._state);
			Walk(run, Door(run, "house_door"));
			run.Input("tap " + HouseTests.At(0, 100));
			HouseTests.WaitFor(run, "Show TIMELINE.", 5);
			// The timeline takes a tap only after its animation, hence the 5 s wait before the
			// tap.
			run.Input("wait 5", "tap 5 5");
			HouseTests.WaitFor(run, "Go to level", 5);
			// The search for " started." begins at "Go to level", so an earlier start line is not
			// taken.
			WaitFor(run, run.Log.IndexOf("Go to level"), " started.", 5);
			Assert.Equal(World.States.HOUSE, World._state);
			// A house door leads to another house, never to level 1, the home.
			Assert.NotEqual(1, House._level);
			NoExceptionSince(run, "GOOD_CORRIDOR started.");
		});
	}

	[Fact]
	public void LeavingTheHouseByAClockTheLodgerStillWalksLeftInTheCorridor() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			int room = World._hero._currentRoom;
			RoomLight.TurnLight(room, Room.LightStates.ON, false, false);
			// The clock comes by chance, so one is set up in the room when it has none.
			if (House._houseDesc[room]._clock.clockObject == null) House._houseDesc[room].SetUpClock(room, 1f, false);
			HouseTests.WalkTo(run, House._houseDesc[room]._x + RoomCommon.GetRoomProperties(room).clockX);
			Assert.True(World._hero._clockIsNear);
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_CORRIDOR);
			HouseTests.WaitFor(run, "GOOD_CORRIDOR started.", 5);
			HouseTests.WaitFor(run, "Hero is speaking phrase 'replic_enter_corridor_1_EN'.", 10);
			HouseTests.QuietDown(run);
			// the clock stays in the house: no touch here is taken for a tap on it
			Assert.Equal(Vector3.zero, World._hero._nearClockPos);
			float x = World._hero._posX;
			run.Input("touch " + HouseTests.At(-400, 100), "wait 1", "release");
			// More than a unit to the left: the touch walked him instead of being taken for a tap
			// on a clock.
			Assert.True(World._hero._posX < x - 1f);
		});
	}

	// The front door opens once the clock, which comes by chance, is wound up: opened so, walked to
	// and pushed against until he is out of the house.
	static void ThroughTheFrontDoor(GameRun run) {
		HouseBuilder.OpenEntranceDoor(House._houseDesc);
		HouseTests.GoToRoom(run, HouseBuilder._entranceDoorRoom);
		HouseTests.WalkTo(run, House._houseDesc[HouseBuilder._entranceDoorRoom]._x + 1f);
		// Up to four pushes against the door, calming things down after each one that leaves him
		// still in the house.
		for (int i = 0; i < 4 && World._state == World.States.HOUSE; i++) {
			run.Input("touch " + HouseTests.At(-400, 100), "wait 2", "release");
			if (World._state == World.States.HOUSE) HouseTests.QuietDown(run);
		}
	}

	[Fact]
	public void TheEvilCorridorDrainsSanityWithPoltergeistsAndThePoemUntilTheMaxHeadache() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// At Buka's visit count the corridor starts as the evil one.
			House._visitHomeCount = Buka._bukaAppearsAfterVisitHomeCount;
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_CORRIDOR);
			HouseTests.WaitFor(run, "EVIL_CORRIDOR started.", 5);
			HouseTests.WaitFor(run, "Hero is speaking phrase 'replic_enter_evil_corridor_1_EN'.", 10);
			HouseTests.QuietDown(run);
			Assert.True(World._hero._insanity > 0);
			// blindness and the poem come by chance 20 to 30 s into a corridor: another corridor each time, the Lodger kept sane
			for (int i = 0; i < 15 && !run.Log.Contains("Play sound 'winter_poem_EN_"); i++) {
				World._hero.GoInsane(-100, Corridor._hud, false);
				run.Input("wait 31");
				if (!run.Log.Contains("Play sound 'winter_poem_EN_")) ScreenDarken.Run(ScreenDarken.Actions.CHANGE_CORRIDOR);
				run.Input("wait 3");
			}
			Assert.Contains("Play sound 'winter_poem_EN_", run.Log);
			World._hero.GoInsane(-100, Corridor._hud, false);
			// He walks right a second at a time, at most 60 times, until he bumps into something.
			for (int i = 0; i < 60 && !run.Log.Contains("Hero bumped into"); i++) run.Input("touch " + HouseTests.At(400, 100), "wait 1", "release");
			Assert.Contains("Hero bumped into", run.Log);
			Assert.True(World._hero._insanity > 0);
			Assert.Contains("DrawTexture forest_roots_tex", run.Screen());
			int end = run.Log.Length;
			// The amount is 95 minus his insanity times 100: an insanity of 0.4 gives 55.
			World._hero.GoInsane(95 - World._hero._insanity * 100, Corridor._hud, false);
			WaitFor(run, end, "Play movie 'max_headache'.", 10);
			NoExceptionSince(run, "EVIL_CORRIDOR started.");
			// Lost rather than won, so won is false.
			NightTests.EndingMenuStartsANewGame(run, end, false);
		});
	}

	[Fact]
	public void TheForestIsReachedThroughTheFrontDoorAndLeadsDeeperAndIntoAHouse() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			ThroughTheFrontDoor(run);
			HouseTests.WaitFor(run, "GOOD_FOREST started.", 5);
			HouseTests.WaitFor(run, "Hero is speaking phrase 'replic_enter_forest_1_EN'.", 10);
			HouseTests.QuietDown(run);
			Drag(run, 1);
			// Dragging up takes him one level deeper, from 5 to 4; dragging down brings him back
			// to 5.
			Assert.Equal(4, Forest._heroLevel);
			Drag(run, -1);
			Assert.Equal(5, Forest._heroLevel);
			Walk(run, OnLevel("house", 5).position.x);
			run.Input("wait 3");
			Assert.True(Forest._houseIsNear);
			Assert.Contains("Label \"" + World._strings["tutorial_forest_house_mobile_EN"] + "\"", run.Screen());
			Drag(run, 1);
			// Beside a house the drag does not change the level but leads to the timeline.
			Assert.Equal(5, Forest._heroLevel);
			HouseTests.WaitFor(run, "Show TIMELINE.", 5);
			run.Input("wait 5", "tap 5 5");
			HouseTests.WaitFor(run, "Go to level", 5);
			WaitFor(run, run.Log.IndexOf("Go to level"), " started.", 5);
			Assert.Equal(World.States.HOUSE, World._state);
			Assert.NotEqual(1, House._level);
			NoExceptionSince(run, "GOOD_FOREST started.");
		});
	}

	[Fact]
	public void AtBukasFullRateTheFrontDoorBringsTheMaxHeadache() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// Buka at full rate turns the way out through the front door into the max headache
			// ending.
			Buka._bukaMovementRate = Buka._maxBukaMovementRate;
			int mark = run.Log.Length;
			ThroughTheFrontDoor(run);
			Assert.Contains("Play movie 'max_headache'.", run.Log.Substring(mark));
			NightTests.EndingMenuStartsANewGame(run, mark, false);
		});
	}

	[Fact]
	public void PassingASingingGirlDeeperInTheForestStartsADream() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// dreams by a girl come by chance: here always
			World._settings["forestDreamProbability"] = World._settings["girlDreamProbability"] = "100";
			Forest.Initialize();
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_FOREST);
			HouseTests.WaitFor(run, "GOOD_FOREST started.", 5);
			HouseTests.WaitFor(run, "Hero is speaking phrase 'replic_enter_forest_1_EN'.", 10);
			HouseTests.QuietDown(run);
			float girl = OnLevel("girl", 4).position.x;
			// He stops 2.4 to the left of the girl on level 4; each failed drag is followed by a
			// short step right, at most 40 times, until a passage lets him deeper.
			Walk(run, girl - 2.4f);
			for (int i = 0; i < 40 && Forest._heroLevel == 5; i++) {
				Drag(run, 1);
				if (Forest._heroLevel == 5) run.Input("touch " + HouseTests.At(400, 100), "frames 4", "release");
			}
			Assert.True(Mathf.Abs(World._hero._posX - girl) <= 2.5f);
			HouseTests.WaitFor(run, "Play single sound 'bird_fly_away'.", 5);
			HouseTests.WaitFor(run, "Play dream", 5);
			HouseTests.WaitFor(run, "Stop DREAM.", 45);
			// The camera line is searched after "Stop DREAM.", so it is the switch back after the
			// dream.
			Assert.Contains("CAMERA switched on FOREST.", run.Log.Substring(run.Log.IndexOf("Stop DREAM.")));
			Assert.Equal(World.States.FOREST, World._state);
			NoExceptionSince(run, "GOOD_FOREST started.");
		});
	}

	[Fact]
	public void TheEvilForestDrainsSanityUntilTheMaxHeadache() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			House._visitHomeCount = Buka._bukaAppearsAfterVisitHomeCount;
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_FOREST);
			HouseTests.WaitFor(run, "EVIL_FOREST started.", 5);
			HouseTests.WaitFor(run, "Hero is speaking phrase 'replic_enter_evil_forest_1_EN'.", 10);
			HouseTests.QuietDown(run);
			float insanity = World._hero._insanity;
			run.Input("wait 5");
			// In the evil forest his insanity rises by itself within 5 s.
			Assert.True(World._hero._insanity > insanity);
			int end = run.Log.Length;
			World._hero.GoInsane(95 - World._hero._insanity * 100, Forest._hud, false);
			WaitFor(run, end, "Play movie 'max_headache'.", 20);
			NoExceptionSince(run, "EVIL_FOREST started.");
			NightTests.EndingMenuStartsANewGame(run, end, false);
		});
	}

	[Fact]
	public void EachDreamReachesItsMainPartAndEndsWithItsMusicOrATapCountingTowardTheEnding() {
		// "Console=1" lets Tab open the console that starts dreams by type.
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// With three dream types the loop runs types 1, 2 and 3, then a fourth pass that plays
			// type 1 again and ends it with a tap.
			for (int type = 1; type <= Dream._dreamTypesCount + 1; type++) {
				int start = run.Log.Length;
				// then one more, ended by a tap
				bool tap = type > Dream._dreamTypesCount;
				run.Input("key Tab", "type dream " + (tap ? 1 : type) + "\\n");
				for (int i = 0; i < 200 && World._state != World.States.DREAM; i++) run.Input("frames 1");
				// The console counts types from 1 and the enum from 0: console type k is
				// (Dream.DreamTypes)(k - 1).
				Assert.Contains("Play dream " + (Dream.DreamTypes)(tap ? 0 : type - 1) + ".", run.Log.Substring(start));
				run.Input("frames 10");
				Assert.DoesNotContain("head_clock", run.Screen());
				if (tap) run.Input("tap 800 450");
				else {
					run.Input("wait 6");
					Assert.Equal(Dream.States.NORMAL, Dream._dreamScript._state);
				}
				WaitFor(run, start, "Stop DREAM.", 40);
				// A dream ended by a tap logs "DREAM did NOT finished."; one left to its music
				// logs "DREAM finished.".
				Assert.Contains(tap ? "DREAM did NOT finished." : "DREAM finished.", run.Log.Substring(start));
				Assert.Equal(World.States.HOUSE, World._state);
				HouseTests.QuietDown(run);
			}
			// The tapped-out dream counts too, so the count is the type count plus one.
			Assert.Equal(Dream._dreamTypesCount + 1, Dream._seenDreamsCount);
			NoExceptionSince(run, "Play dream");
			// enough dreams seen: the night's end at home is the meeting with the girl
			House.ChangeLevelTime(House._levelTimeConst, false, false);
			HouseTests.WaitFor(run, "Play movie 'meet_girl'.", 5);
		}, "Console=1");
	}

	[Fact]
	public void TheCreditsForestShowsABackerByHisTreeAndTheCreditsWhenTheLodgerStandsStill() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			run.Input("click " + World._strings["menuCredits_EN"]);
			HouseTests.WaitFor(run, "CREDITS_FOREST started.", 5);
			run.Input("wait 4");
			string credits = Parsing.ParseCreditsList(Forest._pledgersSetting["list"])[0];
			// The label line reads 'Label "…" (x, y, …'; splitting on '(' and ',' gives the text
			// before '(', then x, then y at index 2.
			Func<float> top = () => { string screen = run.Screen(); int at = screen.IndexOf("Label \"" + credits + "\" ("); return float.Parse(screen.Substring(at).Split('(', ',')[2], World._culture); };
			float y = top();
			run.Input("wait 1");
			float slow = y - top();
			y = top();
			run.Input("hold Space 1");
			// The credits rise by slow per second; holding Space for a second must raise them more
			// than three times as far.
			Assert.True(y - top() > 3 * slow && slow > 0);
			// the backers' trees stand deeper, left of the start
			Drag(run, 1);
			run.Input("touch " + HouseTests.At(-400, 100));
			// He walks left, at most 3000 frames, until _creditsBackerIndex gets a value near a
			// backer's tree.
			for (int i = 0; i < 3000 && Forest._creditsBackerIndex == null; i++) run.Input("frames 1");
			run.Input("release", "wait 3");
			string screenAtTree = run.Screen();
			Assert.Contains("DrawTexture paper_texture", screenAtTree);
			// A backer's caption is the text before the first "###", trimmed; the credits line is
			// no longer shown.
			Assert.Contains("Label \"" + Forest._pledgers[Forest._creditsBackerIndex.Value].Split(new[] { "###" }, StringSplitOptions.None)[0].Trim() + "\"", screenAtTree);
			Assert.DoesNotContain(credits, screenAtTree);
			int end = run.Log.Length;
			run.Input("button Main Menu");
			WaitFor(run, end, "MAIN MENU opened.", 5);
			NoExceptionSince(run, "CREDITS_FOREST started.");
		});
	}

	[Fact]
	public void CorridorDoorsAndPoltergeistsKeepTheirIntervals() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			House._visitHomeCount = Buka._bukaAppearsAfterVisitHomeCount;
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_CORRIDOR);
			HouseTests.WaitFor(run, "EVIL_CORRIDOR started.", 5);
			for (int i = 0; i < 10; i++) {
				// The Lodger as a single point under key 0, so Apart keeps every door and
				// poltergeist 3 away from him.
				var hero = new Dictionary<int, List<float>> { { 0, new List<float> { World._hero._posX } } };
				var doors = Points(typeof(Corridor), "_doors");
				var poltergeists = Points(typeof(Corridor), "_poltergeists");
				// The counts must match the settings, spelled "Frequenty" as they stand.
				Assert.Equal(Convert.ToInt32(World._settings["doorsFrequenty"]), doors[0].Count);
				Assert.Equal(Convert.ToInt32(World._settings["corridorPoltergeistsFrequenty"]), poltergeists[0].Count);
				Apart(doors, doors, Setting("doorsInterval"));
				Apart(doors, hero, 3);
				Apart(poltergeists, poltergeists, Setting("corridorPoltergeistsInterval"));
				Apart(poltergeists, hero, 3);
				// Ten corridors in a row, each checked afresh.
				Corridor.ChangeCorridor();
			}
		});
	}

	[Fact]
	public void ForestHousesGirlsAndPoltergeistsKeepTheirIntervals() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			House._visitHomeCount = Buka._bukaAppearsAfterVisitHomeCount;
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_FOREST);
			HouseTests.WaitFor(run, "EVIL_FOREST started.", 5);
			// The houses of the level he stands on match housesFrequenty.
			Assert.Equal(Convert.ToInt32(World._settings["housesFrequenty"]), Points(typeof(Forest), "_realHousePoints")[Forest._heroLevel].Count);
			for (int i = 0; i < 3; i++) {
				var houses = Points(typeof(Forest), "_realHousePoints");
				var girls = Points(typeof(Forest), "_realGirlPoints");
				var poltergeists = Points(typeof(Forest), "_realPoltergeistPoints");
				Apart(houses, houses, Setting("housesInterval"));
				Apart(girls, girls, Setting("girlsInterval"));
				Apart(poltergeists, poltergeists, Setting("forestPoltergeistsInterval"));
				// Between different kinds the intervals are fixed: 7 from a house, 3 between a
				// girl and a poltergeist.
				Apart(houses, girls, 7);
				Apart(houses, poltergeists, 7);
				Apart(girls, poltergeists, 3);
				// Each pass goes one level deeper and waits 2 s before reading the points again.
				Forest.ChangeLevel(-1);
				run.Input("wait 2");
			}
		});
	}

	// The house and the girl he sees on these levels, and every poltergeist point and figure, stand past x.
	static void PlacedPast(float x, params int[] levels) {
		foreach (int level in levels) {
			Assert.True(OnLevel("house", level).position.x > x);
			Assert.True(OnLevel("girl", level).position.x > x);
		}
		// Every poltergeist point of every level and every PoltergeistStatic object must stand
		// past x.
		foreach (var level in Points(typeof(Forest), "_realPoltergeistPoints"))
			foreach (float point in level.Value) Assert.True(point > x);
		foreach (PoltergeistStatic poltergeist in UnityEngine.Object.FindObjectsOfType(typeof(PoltergeistStatic)))
			Assert.True(poltergeist.transform.position.x > x);
	}

	[Fact]
	public void PastTheirRangeTheForestPlacesItsHousesGirlsAndPoltergeistsAnew() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			House._visitHomeCount = Buka._bukaAppearsAfterVisitHomeCount;
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_FOREST);
			HouseTests.WaitFor(run, "EVIL_FOREST started.", 5);
			HouseTests.QuietDown(run);
			// all three are placed within half their range around the start, then again around each range further on
			float edge = Setting("housesDistance") / 2;
			Assert.Equal(edge, Setting("girlsDistance") / 2);
			Assert.Equal(edge, Setting("forestPoltergeistsDistance") / 2);
			run.Input("touch " + HouseTests.At(400, 100));
			// He holds right, kept sane each second, at most 200 times, until he is 5 past the
			// edge.
			for (int i = 0; i < 200 && World._hero._posX < edge + 5; i++) {
				World._hero.GoInsane(-100, Forest._hud, false);
				run.Input("wait 1");
			}
			run.Input("release", "wait 1");
			int level = Forest._heroLevel;
			// His level and the two deeper ones.
			PlacedPast(edge, level, level - 1, level - 2);
			// and so on the level he goes back to
			Drag(run, -1);
			// Dragging down makes the level number one larger.
			Assert.Equal(level + 1, Forest._heroLevel);
			PlacedPast(edge, level + 1);
			NoExceptionSince(run, "EVIL_FOREST started.");
		});
	}

	[Fact]
	public void TheForestLetsTheLodgerDeeperOnlyBetweenTheTreesAndBackAnywhere() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			run.Input("click " + World._strings["menuCredits_EN"]);
			HouseTests.WaitFor(run, "CREDITS_FOREST started.", 5);
			run.Input("wait 3");
			// where he starts the trees leave a passage
			Drag(run, 1);
			run.Input("wait 2");
			Assert.Equal(4, Forest._heroLevel);
			Drag(run, -1);
			run.Input("wait 2");
			Assert.Equal(5, Forest._heroLevel);
			// a step and a half to the left a tree stands: not deeper, but back, led to a passage
			Walk(run, -1.5f);
			Drag(run, 1);
			run.Input("wait 2");
			Assert.Equal(5, Forest._heroLevel);
			float x = World._hero._posX;
			Drag(run, -1);
			run.Input("wait 2");
			Assert.Equal(6, Forest._heroLevel);
			// Going back he is moved to another x, to a passage.
			Assert.NotEqual(x, World._hero._posX);
		});
	}

	[Fact]
	public void CreditsDataParsesIntoBackersAndCreditsLines() {
		GameRun.Fresh(run => {
			run.PassLicenceCheck();
			List<string> backers = Parsing.StringColumnToList(Forest._pledgersSetting["trees"].Trim());
			Assert.Equal(backers.Count, Forest._pledgers.Count);
			Assert.True(backers.Count > 1);
			// Each backer entry has three parts split by "###".
			foreach (string backer in backers) Assert.Equal(3, backer.Split(new[] { "###" }, StringSplitOptions.None).Length);
			List<string> credits = Parsing.ParseCreditsList(Forest._pledgersSetting["list"]);
			Assert.True(credits.Count > 1);
			Assert.DoesNotContain(credits, line => line.Trim().Length == 0);
			// A tab-indented line starts a new entry; a line indented with spaces stays part of
			// the one before.
			Assert.Equal(new List<string> { "Anna", "Mark" }, Parsing.StringColumnToList("Anna\n\tMark"));
			Assert.Single(Parsing.StringColumnToList("Anna\n  Mark"));
			// Parts are split on "###" and the blank ones dropped, leaving "A game" and
			// "[[logo]]".
			Assert.Equal(new List<string> { "A game", "[[logo]]" }, Parsing.ParseCreditsList(" ###A game###[[logo]]### "));
		});
	}
}
