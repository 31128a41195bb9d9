/*
 * Integration tests for poltergeists, Dashenka, Buka and lightning, each run against a live game
 * through GameRun with the console on. Each test reaches a house through a new game and a direct
 * jump along the timeline. It then clears the randomness it does not want, such as lights, the
 * table of poltergeist kinds and portals. After that it feeds input commands and reads the log,
 * the screen dump and static fields. Each helper saves the log length as a mark before acting, so
 * assertions see only text written after it. Static state on House, PoltergeistCommon and Buka is
 * set directly between steps, so where a line sits relative to GoToHouse or a wait matters.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class PoltergeistTests {
	// Waits for a log line written after the mark (a length of the log).
	static void WaitFor(GameRun run, int mark, string text, float seconds) {
		// Polls in half-second steps, searching only from the mark so older lines never count; 20
		// seconds allow at most 40 waits, and the Assert then fails the test if the text never
		// came.
		for (float t = 0; t < seconds && run.Log.IndexOf(text, mark) < 0; t += 0.5f) run.Input("wait 0.5");
		Assert.Contains(text, run.Log.Substring(mark));
	}

	static void NoExceptionSince(GameRun run, int mark) {
		// Both the upper-case marker and the "Exception:" form are checked, and only in the log
		// written after the mark.
		string log = run.Log.Substring(mark);
		Assert.DoesNotContain("EXCEPTION", log);
		Assert.DoesNotContain("Exception:", log);
	}

	// From a new game to a house (1 is home) as its visit-th night, the way the timeline goes there:
	// the last house is taken down first. The Lodger is up and quiet.
	static void ToHouse(GameRun run, int level, int visit) {
		HouseTests.NewGame(run);
		GoToHouse(run, level, visit);
	}

	static void GoToHouse(GameRun run, int level, int visit) {
		int mark = run.Log.Length;
		// Arriving home raises the visit count by one (the Buka test below sees it go from one
		// under the threshold to the threshold), so home is set one lower: ToHouse(run, 1, 3)
		// stores 2, which becomes 3 on arrival, while ToHouse(run, 3, 3) stores 3 as is.
		House._visitHomeCount = level == 1 ? visit - 1 : visit;
		House._nextLevel = level;
		World.DestroyGameObjects(false);
		ScreenDarken.Run(ScreenDarken.Actions.GO_TO_HOUSE);
		// The mark is taken before the switch, so a "Level … started." line from the house just
		// left cannot satisfy the wait; the level start and the wake-up each get up to 20 seconds.
		WaitFor(run, mark, "Level " + level + " started.", 20);
		WaitFor(run, mark, "Hero woke up.", 20);
		// A few more seconds pass before QuietDown, so the test starts with the Lodger standing
		// quiet.
		run.Input("wait 4");
		HouseTests.QuietDown(run);
	}

	// Every light of the house off, no poltergeist of its own chance and no portal, the night a fifth over (so the clock
	// can take a poltergeist's toll): what comes, comes from the test.
	static void DarkNight() {
		// Walks every room index of the current house, so no room keeps a light on.
		for (int room = 0; room < House._houseDesc.Count; room++) {
			RoomLight.TurnLight(room, Room.LightStates.ON, false, false); // a broken one too
			RoomLight.TurnLight(room, Room.LightStates.OFF, false, false);
		}
		// With the table of kinds empty, the timeline has no kind to fire, and -1 leaves no room
		// marked for a light break.
		PoltergeistCommon._poltergeists.Clear();
		PoltergeistCommon._lightBreakRoom = -1;
		foreach (var portal in PortalCommon._portalScripts) portal.enabled = false; // no enemy to break a light
		House.ChangeLevelTime(20, false, false);
	}

	// The console's `ptg` command; where there is no room behind the Lodger he turns round and it is typed again.
	static PoltergeistBase Ptg(GameRun run, int type) {
		// At most four tries, stopping as soon as a script exists; from the second try on the
		// Lodger walks half a unit against his facing direction, which turns him round before the
		// command is typed again.
		for (int i = 0; i < 4 && PoltergeistCommon._ptgScripts.Count == 0; i++) {
			if (i > 0) HouseTests.WalkTo(run, World._hero._posX - World._hero._horDir * 0.5f);
			run.Input("key Tab", "type ptg " + type + "\\n");
		}
		// If all four tries made nothing, the list is still empty and indexing it throws, which
		// fails the test.
		return PoltergeistCommon._ptgScripts[0];
	}

	// A vertical swipe on the side of the screen away from the Lodger: his room's light.
	static void LightSwipe(GameRun run) {
		// The screen is taken as 1600 wide: a Lodger left of 800 gets the swipe at 1400, otherwise
		// at 200, running from y 300 down to 600.
		float x = HouseTests.HeroOnScreen().x < 800 ? 1400 : 200;
		run.Input("touch " + x + " 300", "move " + x + " 600", "release", "wait 0.5");
	}

	// Seconds go by (what the Lodger says skipped) until it is done.
	static void Until(GameRun run, Func<bool> done, int seconds) {
		// Done is checked before every wait, so a condition already true costs no time; QuietDown
		// after each second keeps speech from holding the game.
		for (int i = 0; i < seconds && !done(); i++) {
			run.Input("wait 1");
			HouseTests.QuietDown(run);
		}
	}

	// Into the room (a move there when it is not his), then a walk to x.
	static void GoTo(GameRun run, int room, float x) {
		// MoveInRoom is only called for another room, followed by 1.5 seconds for the move and a
		// QuietDown before the walk.
		if (World._hero._currentRoom != room) {
			World._hero.MoveInRoom(room);
			run.Input("wait 1.5");
			HouseTests.QuietDown(run);
		}
		HouseTests.WalkTo(run, x);
	}

	[Fact]
	public void SimplePoltergeistsTurnOffOrBreakALightThunderAndScare() {
		GameRun.Fresh(run => {
			ToHouse(run, 3, 1);
			// Home on its first visit in house 3 must list exactly these four kinds; sorting makes
			// the comparison independent of dictionary order.
			var kinds = new List<string>(PoltergeistCommon._poltergeists.Keys);
			kinds.Sort();
			Assert.Equal(new[] { "light_break", "light_turn_off", "scary_sound", "thunder" }, kinds);
			Room room = House._houseDesc[World._hero._currentRoom];
			room._interiorSign = "ub2"; // the Lodger's room is a bathroom (rooms.xml gives bathrooms no poltergeist of their own)
			room._hasPoltergeist = false;
			// no portals: none comes within 10 s of a portal event, and their round can keep one away till dawn
			foreach (var portal in PortalCommon._portalScripts) portal.enabled = false;
			// Every light is turned on first, so the light kinds have a lit room to act on.
			for (int lit = 0; lit < House._houseDesc.Count; lit++) RoomLight.TurnLight(lit, Room.LightStates.ON, false, false);
			int mark = run.Log.Length;
			// Each key is a log prefix, and the kinds it lists are removed once that prefix is
			// logged after the mark; one "Light was" line removes both light kinds.
			var seen = new Dictionary<string, string[]> { // each kind once: what has come leaves the others its turns
				{ "Light was", new[] { "light_turn_off", "light_break" } }, { "THUNDER has", new[] { "thunder" } }, { "SCARY_SOUND has", new[] { "scary_sound" } } };
			// Runs up to 180 seconds and ends early once every kind has been seen and removed.
			for (int i = 0; i < 180 && PoltergeistCommon._poltergeists.Count > 0; i++) {
				run.Input("wait 1");
				HouseTests.QuietDown(run);
				foreach (var pair in seen) {
					if (run.Log.IndexOf(pair.Key, mark) >= 0) foreach (string kind in pair.Value) PoltergeistCommon._poltergeists.Remove(kind);
				}
			}
			string since = run.Log.Substring(mark);
			Assert.Matches("Poltergeist LIGHT_(TURN_OFF|BREAK) has occured.", since);
			Assert.Matches("Light was (turned off|broken) in room", since);
			Assert.Contains("CAMERA switched on FLASH.", since);
			Assert.Contains("Poltergeist THUNDER has occured.", since);
			// A lazy match from the SCARY_SOUND line to the first sound played after it; group 1
			// is that sound's name.
			Match scary = Regex.Match(since, "Poltergeist SCARY_SOUND has occured.[\\s\\S]*?Play single sound '([^']+)'");
			Assert.True(scary.Success);
			// The sound picked must not be 'bathroom_rats', even though the Lodger's room was made
			// a bathroom above.
			Assert.NotEqual("bathroom_rats", scary.Groups[1].Value);
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	[Fact]
	public void AScarySoundLeavesTheHouseSetOfScarySoundsAsItWas() {
		GameRun.Fresh(run => {
			ToHouse(run, 3, 1);
			// The keys are copied into a new list first, because removing entries while
			// enumerating a Dictionary's own Keys throws.
			foreach (string kind in new List<string>(PoltergeistCommon._poltergeists.Keys)) {
				if (kind != "scary_sound") PoltergeistCommon._poltergeists.Remove(kind);
			}
			// Count of the house's scary sound set before the event, compared with the count after
			// it at the end.
			int count = Sounds._audioSet["scary_house"].Count;
			int mark = run.Log.Length;
			Until(run, () => run.Log.IndexOf("Poltergeist SCARY_SOUND has occured.", mark) >= 0, 180);
			Assert.Contains("Poltergeist SCARY_SOUND has occured.", run.Log.Substring(mark));
			Assert.Equal(count, Sounds._audioSet["scary_house"].Count);
		}, "Console=1");
	}

	[Fact]
	public void ALeafBallRollsIntoTheLodgerTakesItsTollAndFades() {
		GameRun.Fresh(run => {
			// Home as its third night, with DarkNight so only the ball can change the clock or the
			// lights.
			ToHouse(run, 1, 3);
			DarkNight();
			int mark = run.Log.Length;
			// Type 2 is logged as PTG_BALL when it appears and as LEAVES_BRANCHES_BALL_SMALL when
			// it occurs.
			Ptg(run, 2);
			WaitFor(run, mark, "Poltergeist PTG_BALL appeared.", 10);
			Until(run, () => PoltergeistCommon._ptgScripts.Count == 0, 30);
			string since = run.Log.Substring(mark);
			Assert.Contains("Poltergeist LEAVES_BRANCHES_BALL_SMALL has occured", since);
			Assert.Contains("Play single sound 'poltergeist_disappear_", since);
			Assert.Contains("Time before the dawn has changed", since);
			Assert.Contains("Poltergeist PTG_BALL disappeared.", since);
			// Exactly one bump is counted for a ball that rolls into him once.
			Assert.Equal(1, PoltergeistBase._poltergeistBumpCount);
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	[Fact]
	public void ALeafBallStopsWhenTheLodgerHardlyMovesAndPausesEachTime() {
		GameRun.Fresh(run => {
			ToHouse(run, 1, 3);
			DarkNight();
			for (int ball = 0; ball < 2; ball++) {
				PoltergeistBase ptg = Ptg(run, 2);
				// Steps single frames, up to 600 of them, until the ball starts rolling.
				for (int i = 0; i < 600 && ptg._behaviour != PoltergeistBase.Behaviours.ROLL; i++) run.Input("frames 1");
				// a step each way (one may be a wall) within its first second of rolling
				run.Input("touch " + HouseTests.At(-400, 100), "frames 30", "release", "touch " + HouseTests.At(400, 100), "frames 30", "release");
				// At most 60 more frames of rolling are allowed before the ball must have switched
				// to STOP.
				for (int i = 0; i < 60 && ptg._behaviour == PoltergeistBase.Behaviours.ROLL; i++) run.Input("frames 1");
				Assert.Equal(PoltergeistBase.Behaviours.STOP, ptg._behaviour);
				// After 2.5 more seconds it is still stopped; both balls of the loop must behave
				// alike, and each must be gone within 10 seconds.
				run.Input("wait 2.5");
				Assert.Equal(PoltergeistBase.Behaviours.STOP, ptg._behaviour);
				Until(run, () => PoltergeistCommon._ptgScripts.Count == 0, 10);
				Assert.Empty(PoltergeistCommon._ptgScripts);
			}
		}, "Console=1");
	}

	[Fact]
	public void TheLodgerBumpsIntoAStaticFigureItTakesItsTollAndFades() {
		GameRun.Fresh(run => {
			ToHouse(run, 1, 3);
			DarkNight();
			int mark = run.Log.Length;
			PoltergeistBase figure = Ptg(run, 3);
			// The room is read before the figure fades, because the bump line names it.
			int room = figure._currentRoom;
			HouseTests.WalkTo(run, figure._posX);
			Until(run, () => PoltergeistCommon._ptgScripts.Count == 0, 10);
			string since = run.Log.Substring(mark);
			Assert.Contains("Poltergeist BOX_MAN appeared.", since);
			Assert.Contains("Hero bumped into BOX_MAN in room " + room + ".", since);
			Assert.Contains("Time before the dawn has changed", since);
			Assert.Contains("Poltergeist BOX_MAN disappeared.", since);
			Assert.Empty(PoltergeistCommon._ptgScripts);
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	[Fact]
	public void TheRoomsPoltergeistPlaysWhenTheLodgerWalksOverItsSpot() {
		GameRun.Fresh(run => {
			ToHouse(run, 1, 3);
			DarkNight();
			// The first room the house description marks as having its own poltergeist; its
			// properties give the name the activation line uses.
			int room = House._houseDesc.FindIndex(desc => desc._hasPoltergeist);
			string name = RoomCommon.GetRoomProperties(room).poltergeist.name;
			int mark = run.Log.Length;
			while (House._houseTime <= PoltergeistCommon._poltergeistsStartTime) run.Input("wait 1");
			// Into that room, then a walk of 0.2 from where he stands.
			GoTo(run, room, World._hero._posX + 0.2f);
			WaitFor(run, mark, "Animated poltergeist " + name.ToUpper() + " was activated.", 20);
			// The sound's name is built from the room's interior sign.
			Assert.Contains("Play single sound 'poltergeist_" + House._houseDesc[room]._interiorSign + "'.", run.Log.Substring(mark));
			Assert.True(House._houseDesc[room]._animatedPoltergeistPlayed);
			Assert.True(House._houseDesc[room]._poltergeistObjects.activeObject.activeSelf);
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	[Fact]
	public void TurningTheLightOnWhereAFigureIsSeenThrowsTheLodgerOut() {
		GameRun.Fresh(run => {
			ToHouse(run, 1, 3);
			DarkNight();
			int mark = run.Log.Length;
			PoltergeistBase figure = Ptg(run, 3);
			int room = figure._currentRoom;
			Room desc = House._houseDesc[room];
			// A spot 1.2 units from the figure on the Lodger's side, clamped 0.05 inside the room;
			// with the figure at room x + 0.5 and the Lodger to its left, x + 0.5 - 1.2 becomes x
			// + 0.05.
			float side = World._hero._posX > figure._posX ? 1.2f : -1.2f;
			HouseTests.WalkTo(run, Math.Clamp(figure._posX + side, desc._x + 0.05f, desc._x + desc.Width() - 0.05f));
			HouseTests.QuietDown(run);
			Assert.Equal(room, World._hero._currentRoom);
			// An alpha of 1 means the figure is fully shown in the dark before the light goes on.
			Assert.Equal(1f, figure._alphaTotal);
			LightSwipe(run);
			WaitFor(run, mark, "Hero was thrown out of room " + room + " because of REVEALED POLTERGEIST.", 10);
			// Up to 5 more seconds, until the KICKED_BY_GHOST line is logged.
			Until(run, () => run.Log.IndexOf("KICKED_BY_GHOST", mark) >= 0, 5);
			Assert.NotEqual(room, World._hero._currentRoom);
			Assert.Contains("Poltergeist BOX_MAN disappeared.", run.Log.Substring(mark));
			// Being thrown out must not leave the game paused.
			Assert.False(World._gamePaused);
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	// Waits (the Lodger quiet) until Dashenka has come into a room and watches.
	static Dashenka WaitForDashenka(GameRun run) {
		int mark = run.Log.Length;
		// Up to 90 seconds of house time, with the Lodger kept quiet, for Dashenka to start
		// watching.
		Until(run, () => run.Log.IndexOf("DASHENKA switched on WATCH.", mark) >= 0, 90);
		Assert.NotNull(House._dashenka);
		return House._dashenka;
	}

	[Fact]
	public void DashenkaWatchesThenShowsHerFaceOrLeavesADiaryPage() {
		GameRun.Fresh(run => {
			ToHouse(run, 3, 3);
			DarkNight();
			Diary._diaryEnabled = true; // found on the third night home
			int mark = run.Log.Length;
			Dashenka dashenka = WaitForDashenka(run);
			Room room = House._houseDesc[dashenka._currentRoom];
			// Half a unit from Dashenka toward the middle of her room.
			GoTo(run, dashenka._currentRoom, dashenka._posX + (dashenka._posX < room._x + room.Width() / 2 ? 0.5f : -0.5f));
			// Up to 15 seconds, ending at whichever of the two outcomes is logged first.
			for (int i = 0; i < 15 && run.Log.IndexOf("FACE", mark) < 0 && run.Log.IndexOf("Show diary entry", mark) < 0; i++) run.Input("wait 1");
			string since = run.Log.Substring(mark);
			// Either outcome passes: her face costs time on the clock, and a diary page is shown
			// on screen and turns Dashenka off.
			if (since.Contains("DASHENKA switched on FACE.")) {
				WaitFor(run, mark, "DASHENKA switched on SLEEP.", 10);
				Assert.Contains("Time before the dawn has changed", run.Log.Substring(mark));
			}
			else {
				Assert.Contains("Show diary entry 'diary_page_dashenka_EN'.", since);
				Assert.Contains("Label \"" + World._strings["diary_page_dashenka_EN"] + "\"", run.Screen());
				Assert.False(House._dashenkaEnabled);
			}
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	[Fact]
	public void TheLightMakesDashenkaVanish() {
		GameRun.Fresh(run => {
			ToHouse(run, 3, 3);
			DarkNight();
			int mark = run.Log.Length;
			Dashenka dashenka = WaitForDashenka(run);
			Room room = House._houseDesc[dashenka._currentRoom];
			// The end of her room away from her, 0.3 inside it; in a room at x 10 and 6 wide,
			// Dashenka at 11 (left of 13) sends him to 15.7.
			GoTo(run, dashenka._currentRoom, dashenka._posX < room._x + room.Width() / 2 ? room._x + room.Width() - 0.3f : room._x + 0.3f);
			Assert.Equal(1f, dashenka._alphaTotal);
			// Up to 10 tries; a swipe is made only when he is not mending a broken light.
			for (int i = 0; i < 10 && room._lightState != Room.LightStates.ON; i++) {
				if (World._hero._repairingLight) { // a broken light: he mends it first
					run.Input("wait 1");
					continue;
				}
				HouseTests.QuietDown(run);
				LightSwipe(run);
			}
			// Passes only when the light is on and her alpha has fallen to 0, within 10 seconds.
			Until(run, () => room._lightState == Room.LightStates.ON && dashenka._alphaTotal == 0f, 10);
			Assert.Equal(0f, dashenka._alphaTotal);
			Assert.DoesNotContain("DASHENKA switched on FACE.", run.Log.Substring(mark));
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	[Fact]
	public void BukaAppearsAtHomeFromItsVisitCountWithItsRoarAndTheHeadacheBar() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// One under Buka's threshold, so the trip home after this night raises the count to
			// the threshold.
			House._visitHomeCount = Buka._bukaAppearsAfterVisitHomeCount - 1;
			House._nextLevel = 3;
			World.DestroyGameObjects(false);
			ScreenDarken.Run(ScreenDarken.Actions.NEXT_LEVEL);
			int mark = run.Log.Length;
			WaitFor(run, mark, "Level 3 started.", 20);
			run.Input("wait 6");
			HouseTests.QuietDown(run);
			// The dawn command ends the night, and the taps go through the screens until home
			// starts, up to 40 seconds.
			run.Input("key Tab", "type dawn\\n");
			for (int i = 0; i < 40 && run.Log.IndexOf("Level 1 started.", mark) < 0; i++) run.Input("wait 1", "tap 800 450");
			Assert.Equal(Buka._bukaAppearsAfterVisitHomeCount, House._visitHomeCount);
			WaitFor(run, mark, "Play single sound 'buka_roar_appear'.", 20);
			// Poltergeists are cleared so no event breaks into the zoom checks.
			PoltergeistCommon._poltergeists.Clear();
			// A pad is plugged in and the Zoom axis held, which zooms the view out so the headache
			// bar is drawn.
			run.Input("joystick pad", "wait 1.5", "axis Zoom 1");
			Until(run, () => run.Screen().Contains("DrawTexture headache_tex"), 15); // zoomed out, the bar shows
			Assert.Contains("DrawTexture headache_tex", run.Screen());
			// The zoom axis is released and the pad taken away before the log is read.
			run.Input("axis Zoom 0", "joystick", "wait 2");
			string since = run.Log.Substring(mark);
			Assert.Contains("Create Buka object (type 1).", since);
			Assert.Contains("Play sound 'wake_buka_home'", since);
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	[Fact]
	public void BukaComesCloserAwayFromHomeAndAtItsFullRateTheHeadacheEndsTheGame() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// Another house at the threshold count, where Buka's rate grows with time.
			GoToHouse(run, 3, Buka._bukaAppearsAfterVisitHomeCount);
			int mark = run.Log.Length;
			float rate = Buka._bukaMovementRate;
			run.Input("wait 3");
			HouseTests.QuietDown(run);
			Assert.True(Buka._bukaMovementRate > rate);
			Until(run, () => run.Screen().Contains("DrawTexture headache_tex"), 10);
			Assert.Contains("DrawTexture headache_tex", run.Screen());
			// The rate is set just under its maximum, so the 'max_headache' movie should play
			// within 10 seconds; the ending menu is then checked from the same mark.
			Buka._bukaMovementRate = Buka._maxBukaMovementRate - 2f / (Buka._bukaMovementOtherHouseTime); // two seconds from its full rate
			WaitFor(run, mark, "Play movie 'max_headache'.", 10);
			NightTests.EndingMenuStartsANewGame(run, mark, false);
		}, "Console=1");
	}

	[Fact]
	public void TheLightningCommandFlashesItsPresets() {
		GameRun.Fresh(run => {
			ToHouse(run, 3, 1);
			PoltergeistCommon._poltergeists.Clear();
			int mark = run.Log.Length;
			run.Input("key Tab", "type lightning 4\\n");
			// 4 is outside the presets 1 to 3, so the console prints its range message.
			Assert.Contains("Settings number can vary only from 1 to 3.", run.Screen());
			// The console is still open, so the next command is typed without pressing Tab.
			run.Input("type lightning 2\\n");
			float brightest = 0f;
			// The brightest directional light over 90 frames, a second and a half, is kept.
			for (int i = 0; i < 90; i++) {
				run.Input("frames 1");
				brightest = Math.Max(brightest, House._directionalLight.intensity);
			}
			// The range runs from 60 × 8 / 255 ≈ 1.88 to 80 × 8 / 255 ≈ 2.51.
			Assert.InRange(brightest, 60 * 8f / 255f, 80 * 8f / 255f); // the preset 0,30,0,80,20,0 a second
			// After the flash the light is back at its default intensity.
			Assert.Equal(House._directionalLightDefaultIntensity, House._directionalLight.intensity);
			int other = HouseTests.Beside(World._hero._currentRoom);
			// Preset 1 in a room beside the Lodger's, with true as the last argument, leads to the
			// thunder event, a camera flash and a 'camera_fly' sound.
			run.Input("key Tab", "type lightning 1 " + other + " true\\n");
			WaitFor(run, mark, "Event THUNDER has occured.", 10);
			HouseTests.QuietDown(run);
			string since = run.Log.Substring(mark);
			Assert.Contains("CAMERA switched on FLASH.", since);
			Assert.Contains("Play single sound 'thunder_", since);
			Assert.Contains("Play single sound 'camera_fly'.", since);
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	[Fact]
	public void LightningRunFliesTheCameraOnlyToAnotherRoom() {
		GameRun.Fresh(run => {
			ToHouse(run, 3, 1);
			PoltergeistCommon._poltergeists.Clear();
			int mark = run.Log.Length;
			int room = World._hero._currentRoom;
			// Run returns true for the Lodger's own room, but the logged command ends in False and
			// the camera stays STILL.
			Assert.True(Lightning.Run(room, true));
			run.Input("wait 1.5");
			Assert.Matches("lightning [1-3] " + room + " False", run.Log.Substring(mark));
			Assert.Equal(GameCamera.CameraMoveStates.STILL, World._gameCamera._flyState);
			int other = HouseTests.Beside(room);
			mark = run.Log.Length;
			Assert.True(Lightning.Run(other, true));
			// For a room beside his the logged command ends in True.
			Assert.Matches("lightning [1-3] " + other + " True", run.Log.Substring(mark));
			WaitFor(run, mark, "Event THUNDER has occured.", 10);
			HouseTests.QuietDown(run);
			NoExceptionSince(run, mark);
		}, "Console=1");
	}

	[Fact]
	public void PoltergeistsWaitForTheStartTimeKeepTheirIntervalAndEachItsCooldown() {
		GameRun.Fresh(run => {
			ToHouse(run, 3, 1);
			House.ChangeLevelTime(20, false, false); // a light a poltergeist turns off costs the clock too
			var events = new List<float>();
			var next = new Dictionary<string, float>();
			// Saves each kind's next event time, so a change can be seen frame by frame.
			foreach (var pair in PoltergeistCommon._poltergeists) next[pair.Key] = pair.Value.nextEventTime;
			float last = PoltergeistCommon._lastPoltergeistTime;
			// At most 240 seconds of frames at 60 a second, stopping early once the level time
			// leaves the range 0.02 to 0.95.
			for (int frame = 0; frame < 60 * 240 && House._levelTime < 0.95f && House._levelTime > 0.02f; frame++) {
				float before = House._houseTime;
				run.Input("frames 1");
				if (World._gamePaused) HouseTests.QuietDown(run); // its seconds may come after a new time was drawn
				// Each new time of the last poltergeist is recorded as one event.
				if (PoltergeistCommon._lastPoltergeistTime != last) events.Add(last = PoltergeistCommon._lastPoltergeistTime);
				foreach (var pair in PoltergeistCommon._poltergeists) {
					if (pair.Value.nextEventTime == next[pair.Key]) continue;
					// For example, an old time of 50, a step that began at 52.3, a new time of 90
					// and a cooldown of 30 give 90 - 52.3 = 37.7, which is more than 30 and
					// passes.
					float drawn = Math.Max(before, next[pair.Key]); // it was drawn no sooner than its old time and this step
					Assert.True(pair.Value.nextEventTime - drawn > pair.Value.cooldown, pair.Key + " " + pair.Value.nextEventTime + " " + drawn + " " + House._houseTime);
					next[pair.Key] = pair.Value.nextEventTime;
				}
			}
			// At least three events, the first after the start time and each at least one interval
			// after the previous one.
			Assert.True(events.Count >= 3, string.Join(" ", events));
			Assert.True(events[0] > PoltergeistCommon._poltergeistsStartTime, string.Join(" ", events));
			for (int i = 1; i < events.Count; i++) Assert.True(events[i] - events[i - 1] > PoltergeistCommon._poltergeistsInterval, string.Join(" ", events));
		}, "Console=1");
	}

	[Fact]
	public void AKindComesOnceTheTimelineAllowsWithItsFilesProbabilityTimesTheLevelCoefficient() {
		GameRun.Fresh(run => {
			ToHouse(run, 3, 3);
			// The file's thunder entry is read as 0.03, compared to five decimal places, with a
			// 30-second cooldown.
			Assert.Equal(0.03f, PoltergeistCommon._poltergeists["thunder"].probability, 5);
			Assert.Equal(30f, PoltergeistCommon._poltergeists["thunder"].cooldown);
			Assert.True(PoltergeistCommon._poltergeists.ContainsKey("box_man")); // from the third visit
			Assert.False(PoltergeistCommon._poltergeists.ContainsKey("hive")); // from the fourth
			PoltergeistCommon._ptgProperties.Clear();
			PoltergeistCommon._poltergeists.Clear();
			// Each entry is a name and then a percentage and a second number; box_man's 50 comes
			// back as 0.5 below, and 0 or an unknown name gives no kind.
			PoltergeistCommon.ReadPtgSettings("hive;5,10;leaves_man_1;0,10;box_man;50,10;inner;5,10;");
			PoltergeistCommon.CreatePoltergeists();
			Assert.Equal(new[] { "box_man" }, PoltergeistCommon._poltergeists.Keys); // no hive before the fourth visit, none at 0 %, no inner name
			// A fourth visit home lets hive in on the next read and create.
			House._visitHomeCount = 4;
			PoltergeistCommon.ReadPtgSettings("hive;5,10;");
			PoltergeistCommon.CreatePoltergeists();
			Assert.True(PoltergeistCommon._poltergeists.ContainsKey("hive"));
			// box_man from the first read is still there after the second read and create.
			Assert.Equal(0.5f, PoltergeistCommon._poltergeists["box_man"].probability, 5);
		}, "Console=1");
	}

	[Fact]
	public void BukaComesCloserByTheTimeAwayOverTheWholeTimeOfEachPlace() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			// One under the threshold, so three seconds leave the rate at 0.
			GoToHouse(run, 3, Buka._bukaAppearsAfterVisitHomeCount - 1);
			run.Input("wait 3");
			Assert.Equal(0f, Buka._bukaMovementRate); // not before its visit count
			House._visitHomeCount = Buka._bukaAppearsAfterVisitHomeCount;
			float rate = Buka._bukaMovementRate, time = House._houseTime;
			run.Input("wait 3");
			// In a house the rate rises by elapsed house time over 600 × 1.1; three seconds add 3
			// / 660 ≈ 0.00455, compared to four places.
			Assert.Equal((House._houseTime - time) / (600f * 1.1f), Buka._bukaMovementRate - rate, 4);
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_CORRIDOR);
			// Two seconds let the darken finish before the rate and the corridor clock are
			// sampled.
			run.Input("wait 2");
			rate = Buka._bukaMovementRate;
			time = Corridor._corridorTime;
			run.Input("wait 3");
			// In the corridor, and in the forest below, the divisor is 300 × 1.1, so three seconds
			// add about 0.00909.
			Assert.Equal((Corridor._corridorTime - time) / (300f * 1.1f), Buka._bukaMovementRate - rate, 4);
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_FOREST);
			run.Input("wait 2");
			rate = Buka._bukaMovementRate;
			time = Forest._forestTime;
			run.Input("wait 3");
			Assert.Equal((Forest._forestTime - time) / (300f * 1.1f), Buka._bukaMovementRate - rate, 4);
		}, "Console=1");
	}
}
