/*
 * Tests for portals and the enemies they let out, run against a live game through GameRun. A
 * helper passes the start screens into a new game at home, then jumps to house 2 and waits for
 * Calm: the house state, the Lodger NORMAL, the game unpaused and no speech. PortalOf makes one
 * portal due now and pushes every other portal's appear time to 1000. Open then zeroes the grow
 * and before-open timers to force GROW, BEFORE_OPEN and RESTORE within a few frames. Tests read
 * the log after a saved length, together with static fields of PortalCommon, EnemyCommon, House
 * and the hero, so the helpers' order of calls matters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Issue 6, portals and enemies: each job begun behind the licence check, through the start screens and
// a new game at home; leaving home for another house is set up directly (ScreenDarken NEXT_LEVEL to
// house 2), as is where the Lodger stands when it matters.
public class PortalTests {
	static void WaitFor(GameRun run, Func<bool> done, float seconds, int frames = 6) {
		// Steps of the given number of frames, up to seconds × 60 / frames of them: 30 seconds in
		// steps of 6 is 300 steps, and 1 second in steps of 1 is 60. It never asserts, so callers
		// check afterwards.
		for (int i = 0; i < seconds * 60 / frames && !done(); i++) run.Input("frames " + frames);
	}

	static void ToHouse(GameRun run) {
		run.PassLicenceCheck();
		// Up to 30 seconds; a tap in a corner goes through each start screen until the main menu
		// shows.
		for (int i = 0; i < 30 && World._state != World.States.MAIN_MENU; i++) {
			run.Input("wait 1");
			if (World._state != World.States.MAIN_MENU) run.Input("tap 5 5");
		}
		run.Input("wait 2", "click New game");
		WaitFor(run, () => World._state == World.States.HOUSE, 30);
		// A new game always begins at home, house 1.
		Assert.Equal(1, House._level);
	}

	// Behind the licence check, a new game, then house 2 with all its portals waiting; the Lodger awake.
	static void ToOtherHouse(GameRun run) {
		ToHouse(run);
		run.Input("wait 3");
		House._nextLevel = 2;
		ScreenDarken.Run(ScreenDarken.Actions.NEXT_LEVEL);
		// The mark comes after the switch, so a wake line from the house left behind is not
		// counted.
		int start = run.Log.Length;
		WaitFor(run, () => World._state == World.States.HOUSE && House._level == 2, 30);
		Assert.Equal(2, House._level);
		// he wakes up and says so
		WaitFor(run, () => Calm() && run.Log.IndexOf("Event WAKE has occured.", start) != -1, 30);
		WaitFor(run, Calm, 30);
		Assert.True(Calm());
		// The night is put at its middle, so tests start with the clock away from either end.
		House._levelTime = 0.5f;
	}

	static bool Calm() {
		return World._state == World.States.HOUSE && World._hero._state == Hero.States.NORMAL && !World._gamePaused && !Hero._speaking;
	}

	// The portal of this enemy, due now; the other portals put off.
	static Portal PortalOf(string enemy) {
		Portal found = null;
		foreach (Portal portal in PortalCommon._portalScripts) {
			// Only the first portal of that enemy type is kept; every other portal, including
			// later ones of the same type, gets an appear time of 1000.
			if (portal._enemyType == EnemyCommon._enemyNames[enemy] && found == null) found = portal;
			else portal._appearTime = 1000f;
		}
		found._appearTime = 0f;
		return found;
	}

	static void MoveLodgerTo(GameRun run, int room) {
		// After the wait for calm, a wait for not-calm catches the move taking hold, so the last
		// wait ends after the move rather than before it began.
		World._hero.MoveInRoom(room);
		WaitFor(run, Calm, 20);
		WaitFor(run, () => !Calm(), 2);
		WaitFor(run, Calm, 20);
	}

	// The portal grows at once and opens: its enemy is out this frame.
	static EnemyBase Open(GameRun run, Portal portal) {
		// A grow time of 0 sends the portal to BEFORE_OPEN; single frames, at most 60, are stepped
		// for each change.
		portal._growTime = 0f;
		WaitFor(run, () => portal._state == Portal.States.BEFORE_OPEN, 1, 1);
		portal._beforeOpenTime = 0f;
		// RESTORE is the state after the enemy is let out, so the portal's enemy is set by then.
		WaitFor(run, () => portal._state == Portal.States.RESTORE, 1, 1);
		Assert.Equal(Portal.States.RESTORE, portal._state);
		return portal._enemy;
	}

	static Portal Appeared(GameRun run, string enemy) {
		Portal portal = PortalOf(enemy);
		// Up to 12 seconds for the portal made due to show up and start growing.
		WaitFor(run, () => portal._state == Portal.States.GROW, 12);
		Assert.Equal(Portal.States.GROW, portal._state);
		return portal;
	}

	static void PutLodgerAt(float x) {
		// Sets both the position field and the transform, so game logic and the scene place the
		// Lodger at the same x.
		World._hero._posX = x;
		World._hero._transform.position = new Vector3(x, World._hero._posY, World._hero._posZ);
	}

	static void Command(GameRun run, string command) {
		run.Input("key Tab", "type " + command + "\\n", "frames 2");
		// If the console is still open after two frames, Tab closes it so later input reaches the
		// game.
		if (World._console._consoleRunning) run.Input("key Tab");
	}

	/// <summary>
	/// The first room other than the given one whose light is not on, or -1 if every other room is
	/// lit.
	/// </summary>
	static int DarkRoomOtherThan(int room) {
		for (int i = 0; i < House._houseDesc.Count; i++) {
			if (i != room && House._houseDesc[i]._lightState != Room.LightStates.ON) return i;
		}
		return -1;
	}

	static string LogSince(GameRun run, int start) { return run.Log.Substring(start); }

	static void NoException(string log) {
		// "Exception" here matches any text containing the word, not only the "Exception:" form.
		Assert.DoesNotContain("EXCEPTION", log);
		Assert.DoesNotContain("Exception", log);
	}

	[Fact]
	public void APortalAppearsGrowsOpensLetsItsEnemyOutAndRestores() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			int start = run.Log.Length;
			// House 2 is expected to hold 7 portals, of which 2 may be active at a time.
			Assert.Contains("7 portals wait in house 2, 2 at once.", run.Log);
			Portal portal = PortalOf("ghost");

			WaitFor(run, () => portal._state == Portal.States.GROW, 2);
			int room = portal._room;
			Assert.Contains("PORTAL_0 appeared in room " + room + ".", run.Log);
			Assert.NotEqual(World._hero._currentRoom, room);
			Assert.NotEqual(Room.LightStates.ON, House._houseDesc[room]._lightState);
			Assert.Equal(1, PortalCommon.GetActivePortalsCount());
			// The next portal event is due at the current house time plus the grow time, to two
			// places.
			Assert.Equal(House._houseTime + portal._growTime, PoltergeistCommon._nextPortalEventTime, 2);

			WaitFor(run, () => portal._state == Portal.States.BEFORE_OPEN, 25);
			Assert.Contains("PORTAL_0 has grown in room " + room + ".", run.Log);
			// The first child is at full scale once it has grown.
			Assert.Equal(Vector3.one, portal.transform.GetChild(0).localScale);

			WaitFor(run, () => portal._state == Portal.States.RESTORE, 15);
			Assert.Contains("PORTAL_0 opened in room " + room + " and let GHOST_0 out.", run.Log);
			Assert.Equal(EnemyCommon.EnemyTypes.GHOST, portal._enemy._enemyType);
			// Two frames let the ghost log its own appearance.
			run.Input("frames 2");
			Assert.Contains("GHOST_0 appeared.", run.Log);

			// After restoring, the portal goes back to BEFORE_OPEN, ready to open again.
			WaitFor(run, () => portal._state == Portal.States.BEFORE_OPEN, 45);
			Assert.Contains("PORTAL_0 has restored in room " + room + ".", run.Log);
			NoException(LogSince(run, start));
		});
	}

	[Fact]
	public void TheLodgerFindsAPortalAndATapTakesHimThrough() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			int start = run.Log.Length;
			TimeEvent._firstPhraseOnHomeWakePlayed = TimeEvent._firstPhraseOnHomeRoomPlayed = true;
			Portal portal = PortalOf("ghost");
			WaitFor(run, () => portal._state == Portal.States.GROW, 2);
			// A grow time of 1000 keeps it growing while the Lodger goes to see it.
			portal._growTime = 1000f;
			int room = portal._room;
			Assert.False(portal._visible);

			MoveLodgerTo(run, room);
			// Becoming visible can take up to the maximum appear delay for a portal in his room,
			// plus a second.
			WaitFor(run, () => portal._visible, House._portalAppearsInRoomTimeMax + 1f);
			Assert.Contains("PORTAL_0 became visible in room " + room + ".", run.Log);
			run.Input("frames 2");
			Assert.True(World._hero._portalIsNear);
			WaitFor(run, () => run.Log.Contains("Hero is speaking phrase 'replic_enter_room_portal_1_EN'."), 5);
			Assert.Contains("Hero is speaking phrase 'replic_enter_room_portal_1_EN'.", run.Log);
			WaitFor(run, Calm, 20);
			run.Input("frames 2");
			Assert.Contains("Something is breaking into the room.", run.Screen());

			// In another dark room the portal is no longer seen; going back makes it near again.
			MoveLodgerTo(run, DarkRoomOtherThan(room));
			Assert.False(portal._visible);
			Assert.Contains("PORTAL_0 became invisible in room " + room + ".", run.Log);
			MoveLodgerTo(run, room);
			WaitFor(run, () => World._hero._portalIsNear, House._portalAppearsInRoomTimeMax + 1f);
			WaitFor(run, Calm, 20);

			// The tap point is the Lodger's position raised 0.6, turned into screen coordinates.
			Vector3 hero = World._gameCamera._camera.WorldToScreenPoint(World._hero._transform.position + new Vector3(0f, 0.6f, 0f));
			// The invariant culture keeps a dot as the decimal separator in the typed coordinates.
			run.Input(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tap {0} {1}", hero.x, hero.y));
			Assert.Contains("achievement 'ACHIEVEMENT_ID_PLACEHOLDER_1' unlocked.", run.Log);
			Assert.True(run.Log.Contains("Darken the screen before GO_TO_CORRIDOR.") || run.Log.Contains("Darken the screen before GO_TO_FOREST."));
			WaitFor(run, () => World._state == World.States.CORRIDOR || World._state == World.States.FOREST, 10);
			Assert.True(World._state == World.States.CORRIDOR || World._state == World.States.FOREST);
			NoException(LogSince(run, start));
		});
	}

	[Fact]
	public void LightInItsRoomClosesThePortal() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			int start = run.Log.Length;
			// With these two flags set, closing the portal kills its enemy and throws the Lodger
			// out of the room.
			House._enemyDiesAfterPortalWasClosed = true;
			House._throwOutOfPortalRoom = true;
			Portal portal = PortalOf("ghost");
			WaitFor(run, () => portal._state == Portal.States.GROW, 2);
			int room = portal._room;
			// His light is off, so the swipe at screen x 100 turns it on.
			House._houseDesc[room]._lightState = Room.LightStates.OFF;
			MoveLodgerTo(run, room);
			// 0.4 inside the room's left edge.
			PutLodgerAt(House._houseDesc[room]._x + 0.4f);

			// it opens and lets the ghost out; at once the Lodger swipes the light on
			Open(run, portal);
			float levelTime = House._levelTime;
			run.Input("touch 100 300", "move 100 600", "release");
			Assert.Equal(Room.LightStates.ON, House._houseDesc[room]._lightState);
			Assert.Contains("PORTAL_0 was closed in room " + room + ".", run.Log);
			Assert.Equal(Portal.States.CLOSED, portal._state);
			Assert.Equal(-1, PortalCommon.GetActivePortalInRoom(room));
			// The clock moves by both effects, the light turned on and the portal closed, divided
			// by the level time constant, compared to two places.
			Assert.Equal(levelTime + (House._turnLightEffect + House._portalClosedEffect) / House._levelTimeConst, House._levelTime, 2);
			Assert.Contains("GHOST_0 died.", run.Log);
			Assert.DoesNotContain("GHOST_0 caught up hero.", run.Log);

			WaitFor(run, () => run.Log.Contains("because of REVEALED POLTERGEIST."), 10);
			Assert.Contains("Hero was thrown out of room " + room + " because of REVEALED POLTERGEIST.", run.Log);
			run.Input("wait 2");
			// Two seconds later the portal has no breach child for that room.
			Assert.True(portal.transform.Find("breach_" + room) == null);
			NoException(LogSince(run, start));
		});
	}

	[Fact]
	public void EnemiesOfEachTypeWanderNoticeFollowAndCatchTheLodger() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			int start = run.Log.Length;
			// A probability of 1 makes the twin evil, whereas the swap test sets 0 and finds a
			// good twin.
			EnemyCommon._evilTwinProbability = 1f;
			foreach (string type in new[] { "ghost", "spider", "candles", "twin", "bed", "footprints", "invalid" }) {
				// a night of 160 s at least, longer than the wait below: an enemy that never meets him follows only
				// when its alert reaches the threshold, about 98 s after it appeared
				House._levelTime = 0.2f;
				// it breaks into a room with another on its floor; the Lodger waits in the farthest of them (the
				// spider faces him in its room: with frames of exactly 1/60 s its follow can stall by a ladder)
				int room = World._hero._currentRoom, heroRoom = room;
				// Stops at the first room whose floor path has at least two rooms and no active
				// portal; the Lodger goes to whichever end of that path is not the room. The
				// spider skips the loop and comes out in his own room.
				for (int r = 0; r < House._houseDesc.Count && heroRoom == room && type != "spider"; r++) {
					List<HouseBuilder.RoomPoint> floor = PathFinding.FindFloorPath(House._houseDesc, r);
					if (floor.Count < 2 || PortalCommon.GetActivePortalInRoom(r) != -1) continue;
					room = r;
					heroRoom = floor[0].room == r ? floor[floor.Count - 1].room : floor[0].room;
				}
				Portal portal = PortalOf(type);
				// Appear sends the portal to the chosen room.
				portal.Appear(room);
				MoveLodgerTo(run, heroRoom);
				// When both are in the same room, the Lodger stands 0.4 inside its left edge.
				if (heroRoom == room) PutLodgerAt(House._houseDesc[room]._x + 0.4f);
				int from = run.Log.Length;
				EnemyBase enemy = Open(run, portal);
				portal._restoreTime = 1000f; // no second enemy from it before it is closed below
				// The spider is turned to face him.
				if (type == "spider") enemy._horDir = World._hero._posX < enemy._posX ? -1 : 1;
				string name = enemy.gameObject.name.ToUpper();
				// Up to 150 seconds; a destroyed enemy compares equal to null under Unity's
				// equality.
				WaitFor(run, () => enemy == null || enemy._behaviour == EnemyBase.Behaviours.BH_DEATH, 150);
				run.Input("wait 3");
				string log = LogSince(run, from);
				Assert.Contains(name + " appeared.", log);
				// Only an enemy in another room has to wander and then follow.
				if (heroRoom != room) Assert.Contains(name + " switched on WANDER.", log);
				// the one-way walkers may teleport next to him instead
				if (heroRoom != room && (type == "candles" || type == "footprints")) Assert.Matches(name + " (switched on (DIRECT_)?FOLLOW|TELEPORTED)", log);
				else if (heroRoom != room) Assert.Matches(name + " switched on (DIRECT_)?FOLLOW\\.", log);
				Assert.Contains(name + " caught up hero.", log);
				// The checks below look only at text after the catch.
				string caught = log.Substring(log.IndexOf(name + " caught up hero."));
				Assert.Contains("Time before the dawn has changed", caught);
				Assert.Contains("CAMERA switched on SHAKE.", caught);
				Assert.Contains("Event MOB_DAMAGE has occured.", caught);
				Assert.Contains(name + " died.", caught);
				// Closes the portal in that room, so the next type starts with no portal left
				// active there.
				PortalCommon.CheckPortalsInRoom(room);
				WaitFor(run, Calm, 20);
			}
			NoException(LogSince(run, start));
		});
	}

	[Fact]
	public void ATwinSwapsPlacesWithTheLodgerInTheDark() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			int start = run.Log.Length;
			EnemyCommon._evilTwinProbability = 0f;
			Portal portal = Appeared(run, "twin");
			// A swap probability of 100 makes the twin swap with him every time.
			portal._settings["swapProbability"] = "100";
			MoveLodgerTo(run, portal._room);
			EnemyBase twin = Open(run, portal);
			Assert.False(twin._evil);
			// The twin is gone within 5 seconds once it has swapped.
			WaitFor(run, () => twin == null, 5);
			Assert.Contains("TWIN_GOOD_0 switched on SWAP.", run.Log);
			Assert.Contains("achievement 'ACHIEVEMENT_ID_PLACEHOLDER_2' unlocked.", run.Log);
			WaitFor(run, () => run.Log.Contains("Event TWIN_CHANGE has occured."), 3);
			Assert.Contains("Hero is speaking phrase 'replic_twin_change_1_EN'.", run.Log);
			// After the swap the Lodger is still in the portal's room.
			Assert.Equal(portal._room, World._hero._currentRoom);
			NoException(LogSince(run, start));
		});
	}

	[Fact]
	public void WhileHeHidesAnEnemySearchesWithTheFearEyeAndHeEscapes() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			int start = run.Log.Length;
			// the light off in the first room and into its wardrobe
			HouseTests.Swipe(run);
			Assert.Equal(Room.LightStates.OFF, House._houseDesc[0]._lightState);
			HouseTests.WalkTo(run, House._houseDesc[0]._x + 4.75f);
			run.Input("tap " + HouseTests.At(0, 60), "wait 1");
			Assert.Contains("Hero hid IN in room 0.", run.Log);
			Assert.Equal(Hero.States.HIDE, World._hero._state);

			// a ghost that will not find him comes out on his floor and wanders at once
			List<HouseBuilder.RoomPoint> floor = PathFinding.FindFloorPath(House._houseDesc, 0);
			// The end of his floor's path that is not room 0.
			int room = floor[0].room != 0 ? floor[0].room : floor[floor.Count - 1].room;
			Portal portal = PortalOf("ghost");
			// A detect probability of 0 makes the search fail, and an alert threshold of 0 makes
			// the ghost wander at once.
			portal._settings["detectProbability"] = "0";
			portal._settings["alertWanderThreshold"] = "0";
			portal.Appear(room);
			EnemyBase ghost = Open(run, portal);
			int mark = run.Log.Length;
			// Up to 60 seconds for the failed search, with the log read from the moment the ghost
			// came out.
			WaitFor(run, () => run.Log.IndexOf("GHOST_0 did NOT find hero.", mark) != -1, 60);
			string search = LogSince(run, mark);
			Assert.Contains("Run FEAR_EYE.", search);
			Assert.Contains("GHOST_0 started to seek hero.", search);
			Assert.Contains("GHOST_0 did NOT find hero.", search);
			Assert.True(EnemyCommon._fearEyeObject != null);

			// The fear eye stops and the achievement unlocks once the ghost has left room 0.
			WaitFor(run, () => ghost._currentRoom != 0, 60);
			Assert.Contains("FEAR EYE has stopped.", LogSince(run, mark));
			Assert.Contains("achievement 'ACHIEVEMENT_ID_1' unlocked.", LogSince(run, mark));
			Assert.Equal(1, EnemyBase._endHeroSearchCount);
			// A tap low on the screen brings him out of hiding, and the phrase for coming out
			// after a search follows.
			run.Input("tap 100 800", "wait 1");
			Assert.Contains("Hero hid OUT in room 0.", run.Log);
			WaitFor(run, () => run.Log.Contains("Hero is speaking phrase 'replic_unhide_after_search_1_EN'."), 5);
			Assert.Contains("Hero is speaking phrase 'replic_unhide_after_search_1_EN'.", run.Log);
			NoException(LogSince(run, start));
		});
	}

	[Fact]
	public void TheConsoleClosesUpOnTheLastEnemy() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			int start = run.Log.Length;
			// With no enemy, the close-up command only prints its message.
			Command(run, "cup");
			Assert.Contains("No enemies yet.", run.Log);
			Assert.DoesNotContain("CAMERA switched on CLOSE_UP.", run.Log);

			Portal portal = Appeared(run, "spider");
			Open(run, portal);
			Command(run, "cup");
			Assert.Contains("CAMERA switched on CLOSE_UP.", LogSince(run, start));
			Assert.True(World._gameCamera._closeUp);
			NoException(LogSince(run, start));
		}, "Console=1\n");
	}

	[Fact]
	public void PortalCommonFindsActivePortalsByRoomAndNeighbours() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			// The first house had no portals, so none is active when the test starts.
			Assert.Contains("There are no portals in house 1.", run.Log);
			Assert.Equal(0, PortalCommon.GetActivePortalsCount());
			// With one active portal allowed, the second portal, though due, stays waiting.
			PortalCommon._portalsCountAtOnce = 1;
			Portal first = Appeared(run, "ghost");
			int room = first._room;
			Portal second = PortalCommon._portalScripts[1];
			second._appearTime = 0f;
			run.Input("wait 1");
			Assert.Equal(Portal.States.WAIT, second._state);

			Assert.Equal(1, PortalCommon.GetActivePortalsCount());
			for (int i = 0; i < House._houseDesc.Count; i++) {
				// The active portal is reported by its index in the portal scripts, 0 for the
				// first ghost portal here, and -1 elsewhere; a neighbouring room reports it, the
				// portal's own room does not.
				Assert.Equal(i == room ? 0 : -1, PortalCommon.GetActivePortalInRoom(i));
				Assert.Equal(i != room && House._houseDesc[i].IsNeighbour(room) ? 0 : -1, PortalCommon.GetActivePortalInNeighbourRooms(i));
			}

			// Checking the Lodger's room leaves the count at one; checking the portal's room
			// closes it.
			PortalCommon.CheckPortalsInRoom(World._hero._currentRoom);
			Assert.Equal(1, PortalCommon.GetActivePortalsCount());
			PortalCommon.CheckPortalsInRoom(room);
			Assert.Equal(0, PortalCommon.GetActivePortalsCount());
			Assert.Equal(-1, PortalCommon.GetActivePortalInRoom(room));
			// Once the first portal has closed, the second appears after the retry time, as index
			// 1 in its own room.
			WaitFor(run, () => second._state == Portal.States.GROW, PortalCommon._retryAppearTime + 1f);
			Assert.Equal(1, PortalCommon.GetActivePortalsCount());
			Assert.Equal(1, PortalCommon.GetActivePortalInRoom(second._room));
		});
	}

	[Fact]
	public void EnemyBaseDetectsTheLodgerByItsRules() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			// Every portal is put off, so only the ghosts made by Detect are in the house.
			foreach (Portal portal in PortalCommon._portalScripts) portal._appearTime = 1000f;
			int room = World._hero._currentRoom;
			float x = House._houseDesc[room]._x + 0.4f;
			PutLodgerAt(x);
			// A copy of the settings, so changes made below do not touch portal 0.
			var settings = new Dictionary<string, string>(PortalCommon._portalScripts[0]._settings);

			// within contactHeroDist it catches him
			Assert.Equal(EnemyBase.Behaviours.BH_DEATH, Detect(run, room, x + 0.5f, -1, settings));
			// facing him within directFollowForwardDist it follows at once; facing away, only within directFollowBackwardDist
			Assert.Equal(EnemyBase.Behaviours.BH_DIRECT_FOLLOW, Detect(run, room, x + 2f, -1, settings));
			Assert.Equal(EnemyBase.Behaviours.BH_IDLE, Detect(run, room, x + 2f, 1, settings));
			Assert.Equal(EnemyBase.Behaviours.BH_DIRECT_FOLLOW, Detect(run, room, x + 0.9f, 1, settings));
			settings["bothHorDirections"] = "False";
			Assert.Equal(EnemyBase.Behaviours.BH_IDLE, Detect(run, room, x + 0.9f, 1, settings));
			// on another floor nothing
			int other = -1;
			// The last room on another floor; a house of one floor skips this check.
			for (int i = 0; i < House._houseDesc.Count; i++) if (House._houseDesc[i]._floor != House._houseDesc[room]._floor) other = i;
			if (other != -1) Assert.Equal(EnemyBase.Behaviours.BH_IDLE, Detect(run, other, x, -1, settings));
			// hidden, he is found only as often as detectProbability says
			World._hero._ghost = true;
			settings["detectProbability"] = "0";
			Assert.NotEqual(EnemyBase.Behaviours.BH_DEATH, Detect(run, room, x, -1, settings));
			Assert.Contains("GHOST_0 did NOT find hero.", run.Log);
			Assert.DoesNotContain("GHOST_0 found hero.", run.Log);
		});
	}

	[Fact]
	public void AnIdleEnemysAlertRisesByItsRatePerSecond() {
		GameRun.Fresh(run => {
			ToOtherHouse(run);
			foreach (Portal portal in PortalCommon._portalScripts) portal._appearTime = 1000f;
			int room = -1;
			float x = 0f;
			// The last room on another floor, one unit in from its left edge.
			for (int i = 0; i < House._houseDesc.Count; i++) if (House._houseDesc[i]._floor != House._houseDesc[World._hero._currentRoom]._floor) { room = i; x = House._houseDesc[i]._x + 1f; }
			// a house of one floor: the end of another room farthest from him, beyond the ghost's reach
			bool oneFloor = room == -1;
			// With one floor, every other room's ends, 0.5 inside each, are compared, and the one
			// farthest from the Lodger is kept.
			for (int i = 0; i < House._houseDesc.Count && oneFloor; i++)
				foreach (float end in new[] { House._houseDesc[i]._x + 0.5f, House._houseDesc[i]._x + House._houseDesc[i].Width() - 0.5f })
					if (i != World._hero._currentRoom && (room == -1 || Mathf.Abs(end - World._hero._posX) > Mathf.Abs(x - World._hero._posX))) { room = i; x = end; }
			EnemyBase enemy = EnemyCommon.CreateEnemy(EnemyCommon.EnemyTypes.GHOST, room, x, PortalCommon._portalScripts[0]._settings);
			run.Input("frames 1");
			float alert = enemy._alertLevel;
			run.Input("wait 4");
			Assert.Equal(EnemyBase.Behaviours.BH_IDLE, enemy._behaviour);
			// half a percent a second and its minimal rate a second
			Assert.Equal(4 * (0.005f + enemy._minAlertSpeed), enemy._alertLevel - alert, 4);
		});
	}

	static EnemyBase.Behaviours Detect(GameRun run, int room, float x, int horDir, Dictionary<string, string> settings) {
		// The night is reset to its middle before each ghost is made.
		House._levelTime = 0.5f;
		EnemyBase enemy = EnemyCommon.CreateEnemy(EnemyCommon.EnemyTypes.GHOST, room, x, settings);
		enemy._horDir = horDir;
		// Two frames are enough for the ghost to make its first choice, which is the result.
		run.Input("frames 2");
		EnemyBase.Behaviours behaviour = enemy._behaviour;
		// A ghost not already dying is made to die, and the waits for it to be destroyed and for
		// calm let the next call start with no enemy and the Lodger settled.
		if (behaviour != EnemyBase.Behaviours.BH_DEATH) enemy.SwitchOnDeath();
		WaitFor(run, () => enemy == null, 2);
		WaitFor(run, Calm, 20);
		return behaviour;
	}
}
