/*
 * Drives whole games through the host's input lines (touch, move, release, tap, wait, frames,
 * click, button, hold) and checks the captured log and the game's static fields. Each fact hands a
 * lambda to GameRun.Fresh, so it starts on a freshly loaded game; the lambdas reach everything
 * else through static helpers here, so they capture nothing. NewGame brings a game into play and
 * QuietDown clears speech and pauses. The gesture helpers place fingers relative to where the
 * Lodger is on screen, so they need a running game camera and hero. Drawn and Tap turn the
 * textures listed by `screen` into tap positions.
 */
using UnityEngine;
using Xunit;

public class HouseTests {
	// Behind the licence check, New game from the main menu, until the Lodger is up and has had his say.
	internal static void NewGame(GameRun run) {
		run.ToMainMenu();
		run.Input("click " + World._strings["menuNewGame_EN"]);
		WaitFor(run, "Hero woke up.", 30);
		// Any spoken phrase satisfies this wait, unlike the test below, which waits for one
		// particular phrase.
		WaitFor(run, "Hero is speaking phrase", 10);
		QuietDown(run);
	}

	// Taps (away from the Lodger) skip what he says until he is quiet and the camera is back.
	internal static void QuietDown(GameRun run) {
		// At most 20 rounds, about 24 seconds of waiting; nothing is asserted, so a caller that
		// needs him quiet must check it itself.
		for (int i = 0; i < 20 && (global::Hero._speaking || World._gamePaused); i++) run.Input("wait 1.2", "tap 100 800");
		run.Input("wait 1");
	}

	internal static void WaitFor(GameRun run, string text, float seconds) {
		// The whole log since the run began is searched, and it is checked before each wait, so
		// text already printed ends the loop at once. With seconds 30 there are at most 60
		// half-second waits, and the assertion then fails with the log if the text never came.
		for (float t = 0; t < seconds && !run.Log.Contains(text); t += 0.5f) run.Input("wait 0.5");
		Assert.Contains(text, run.Log);
	}

	internal static Vector3 HeroOnScreen() {
		// Screen pixels with the origin at the bottom left, which is the space the host's touch
		// and tap lines take.
		return World._gameCamera._camera.WorldToScreenPoint(World._hero._transform.position);
	}

	internal static string At(float dx, float dy) {
		Vector3 hero = HeroOnScreen();
		// For example, with the hero at (640, 300), At(400, 100) gives "1040 400".
		return (hero.x + dx) + " " + (hero.y + dy);
	}

	// Holds a finger beside the Lodger (dir 1 right, -1 left) until he stands within reach of x.
	internal static void WalkTo(GameRun run, float x) {
		// When x is at or left of him dir is -1, and the loop below then does not run if he
		// already stands at x.
		int dir = x > World._hero._posX ? 1 : -1;
		run.Input("touch " + At(400 * dir, 100));
		// The finger stays where it was first put down. Each frame is checked until he is no more
		// than 0.05 short of x; with x 5 and posX 2, dir is 1 and 3 > 0.05 keeps it going.
		// Something that blocks him uses up all 1800 frames.
		for (int i = 0; i < 1800 && (x - World._hero._posX) * dir > 0.05f; i++) run.Input("frames 1");
		run.Input("release", "wait 0.5");
		// QuietDown returns at once when he is neither speaking nor paused.
		QuietDown(run);
	}

	internal static void SwipeUp(GameRun run) {
		run.Input("touch " + At(0, 100), "move " + At(0, 300), "release", "wait 0.5");
	}

	// A room beside this one on its floor, to the right where there is one.
	internal static int Beside(int room) {
		int right = House._houseDesc[room]._rightNeighbour;
		// Gives -1 when the room has neither neighbour.
		return right != -1 ? right : House._houseDesc[room]._leftNeighbour;
	}

	// Where the Lodger stands a step into a room.
	internal static float Inside(int room) {
		Room desc = House._houseDesc[room];
		// When the room starts left of him, the target is one unit in from its right edge, else
		// one unit in from its left edge. With _x 10, width 6 and him at 20 the target is 15; with
		// him at 4 it is 11.
		return desc._x < World._hero._posX ? desc._x + desc.Width() - 1f : desc._x + 1f;
	}

	// Into a room the way the house leads there: along the floor and up or down each stair on the way
	// (rooms side by side on a floor may have a wall between them, the one reached from the other only by stairs).
	internal static void GoToRoom(GameRun run, int room) {
		// The loop treats path[0] as the room he is in and takes each next room in turn.
		var path = PathFinding.FindPathByRooms(House._houseDesc, World._hero._currentRoom, room);
		for (int i = 1; i < path.Count; i++) {
			Room here = House._houseDesc[path[i - 1]];
			// The index found in the stair arrays is the stair's number, which ConnectPoint turns
			// into an offset from the room's _x.
			int up = System.Array.IndexOf(here._topNeighbours, path[i]), down = System.Array.IndexOf(here._bottomNeighbours, path[i]);
			if (up == -1 && down == -1) {
				WalkTo(run, Inside(path[i]));
				continue;
			}
			WalkTo(run, here._x + here.ConnectPoint(up != -1 ? up : down));
			// When the next room is listed as both above and below, the climb goes up.
			Drag(run, up != -1 ? 1 : -1);
			// The climb gets four seconds before the next step is taken.
			run.Input("wait 4");
			QuietDown(run);
		}
	}

	[Fact]
	public void LodgerWakesUpAndATapSkipsHisSubtitle() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			run.Input("click " + World._strings["menuNewGame_EN"]);
			WaitFor(run, "Hero woke up.", 30);
			WaitFor(run, "Hero is speaking phrase 'replic_wake_1_EN'.", 10);
			run.Input("wait 2");
			Assert.NotEqual(string.Empty, World._hero._spokenText);
			// `screen` lists a subtitle as Label followed by its quoted text, so the expected line
			// is built the same way.
			Assert.Contains("Label \"" + World._hero._spokenText + "\"", run.Screen());
			run.Input("tap 100 800", "wait 1.5");
			Assert.False(global::Hero._speaking);
			Assert.Contains("CAMERA switched on MOVE_BACK.", run.Log);
		});
	}

	[Fact]
	public void LodgerWalksIntoTheNextRoomAndBack() {
		GameRun.Fresh(run => {
			NewGame(run);
			int room = World._hero._currentRoom;
			int next = Beside(room);
			WalkTo(run, Inside(next));
			Assert.Equal(next, World._hero._currentRoom);
			// Back in the first room from the side, Inside picks the edge nearest him.
			WalkTo(run, Inside(room));
			Assert.Equal(room, World._hero._currentRoom);
		});
	}

	// A finger put down on the Lodger and drawn up (1) or down (-1): a climb where he stands by a stair.
	internal static void Drag(GameRun run, int dir) {
		// Dir -1 moves the finger to 100 below his point. The finger rests at the moved point for
		// two frames before it lifts.
		run.Input("touch " + At(0, 100), "move " + At(0, 100 + 200 * dir), "frames 2", "release", "wait 0.5");
	}

	// A vertical swipe away from the Lodger: the light.
	internal static void Swipe(GameRun run) {
		// An upward stroke of 300 pixels that starts 500 pixels right of him; the same stroke
		// toggles the light both ways.
		run.Input("touch " + At(500, 100), "move " + At(500, 400), "release", "wait 0.5");
	}

	// A stair from a room the Lodger can walk to: the room, the stair's index, the direction (1 up, -1 down).
	static int[] FindStair() {
		int first = World._hero._currentRoom;
		while (House._houseDesc[first]._leftNeighbour != -1) first = House._houseDesc[first]._leftNeighbour;
		for (int room = first; room != -1; room = House._houseDesc[room]._rightNeighbour) {
			foreach (int dir in new[] { 1, -1 }) {
				int[] neighbours = dir == 1 ? House._houseDesc[room]._topNeighbours : House._houseDesc[room]._bottomNeighbours;
				// In each room a stair up is tried before one down; a -1 entry in these arrays is
				// no stair.
				int stair = System.Array.FindIndex(neighbours, n => n != -1);
				if (stair != -1) return new[] { room, stair, dir };
			}
		}
		// Null when no room on his floor has any stair.
		return null;
	}

	[Fact]
	public void LodgerClimbsUpAndDownTheStairs() {
		GameRun.Fresh(run => {
			NewGame(run);
			int[] stair = FindStair();
			for (int i = 0; i < 5 && stair == null; i++) {
				// a house on one floor: the next new game has another
				World.SwitchOnMainMenu();
				// The menu asks to confirm the new game, answered with Yes.
				run.Input("click " + World._strings["menuNewGame_EN"], "click " + World._strings["menuYes_EN"]);
				WaitFor(run, "Level 1 started.", 10);
				QuietDown(run);
				stair = FindStair();
			}
			int room = stair[0], dir = stair[2];
			// The room at the far end of the chosen stair.
			int other = (dir == 1 ? House._houseDesc[room]._topNeighbours : House._houseDesc[room]._bottomNeighbours)[stair[1]];
			WalkTo(run, House._houseDesc[room]._x + House._houseDesc[room].ConnectPoint(stair[1]));
			Drag(run, dir);
			run.Input("wait 4");
			QuietDown(run);
			Assert.Equal(other, World._hero._currentRoom);
			// The way back is a drag in the opposite direction from where the climb left him.
			Drag(run, -dir);
			run.Input("wait 4");
			QuietDown(run);
			Assert.Equal(room, World._hero._currentRoom);
		});
	}

	[Fact]
	public void ASwipeTurnsTheLightOffAndOnAndMovesTheClock() {
		GameRun.Fresh(run => {
			NewGame(run);
			int room = World._hero._currentRoom;
			// The light is forced on first, so the first swipe turns it off whatever it was.
			RoomLight.TurnLight(room, Room.LightStates.ON, false, false);
			float time = House._levelTime;
			Swipe(run);
			Assert.Equal(Room.LightStates.OFF, House._houseDesc[room]._lightState);
			Assert.True(House._levelTime < time);
			time = House._levelTime;
			Swipe(run);
			Assert.Equal(Room.LightStates.ON, House._houseDesc[room]._lightState);
			Assert.True(House._levelTime > time);
			Assert.Contains("Time before the dawn has changed", run.Log);
		});
	}

	[Fact]
	public void LodgerRepairsABrokenLightUnlessHeMoves() {
		GameRun.Fresh(run => {
			NewGame(run);
			int room = World._hero._currentRoom;
			RoomLight.BreakLight(room, Sounds._soundsSource);
			run.Input("wait 1");
			Swipe(run);
			Assert.True(World._hero._repairingLight);
			// Three frames of finger to the side move him, which must end the repair.
			run.Input("touch " + At(400, 100), "frames 3", "release", "wait 0.5");
			Assert.False(World._hero._repairingLight);
			Swipe(run);
			run.Input("wait 0.5");
			// Drawn while the second repair goes on.
			Assert.Contains("DrawTexture sand_clock", run.Screen());
			WaitFor(run, "Hero repaired the LIGHT in room " + room + ".", 30);
			Assert.Equal(Room.LightStates.ON, House._houseDesc[room]._lightState);
		});
	}

	[Fact]
	public void AJoystickHeldActionRepairsABrokenLight() {
		GameRun.Fresh(run => {
			NewGame(run);
			run.Input("joystick Gamepad", "wait 2");
			int room = World._hero._currentRoom;
			RoomLight.BreakLight(room, Sounds._soundsSource);
			// A half-second hold leaves the flag false and the light broken; only the
			// fifteen-second hold below finishes the repair.
			run.Input("wait 1", "hold Action 0.5");
			Assert.False(World._hero._repairingLight);
			Assert.Equal(Room.LightStates.BROKEN, House._houseDesc[room]._lightState);
			run.Input("hold Action 15");
			Assert.Contains("Hero repaired the LIGHT in room " + room + ".", run.Log);
			Assert.Equal(Room.LightStates.ON, House._houseDesc[room]._lightState);
		});
	}

	[Fact]
	public void AClosedDoorStopsTheLodgerUntilHeOpensIt() {
		GameRun.Fresh(run => {
			NewGame(run);
			int room = World._hero._currentRoom;
			int next = Beside(room);
			// The door between two rooms is kept by the right-hand one: with room 3, a right
			// neighbour 4 gives door 4, a left neighbour 2 gives door 3.
			int door = next == House._houseDesc[room]._rightNeighbour ? next : room;
			RoomDoor.CloseDoor(door);
			run.Input("wait 1");
			QuietDown(run);
			float inside = Inside(next);
			WalkTo(run, inside);
			// WalkTo spends all its frames against the closed door.
			Assert.Equal(room, World._hero._currentRoom);
			run.Input("touch " + At(inside > World._hero._posX ? 400 : -400, 100), "wait 1");
			Assert.NotEqual(-1, World._hero._openingDoor);
			// A cutoff above 0.05 means the sand clock is showing progress.
			Assert.True(House._hud._sandClockMaterial.GetFloat("_Cutoff") > 0.05f);
			// The finger stays down while this waits up to 30 seconds.
			for (int i = 0; i < 30 && !House._houseDesc[door]._doorOpened; i++) run.Input("wait 1");
			run.Input("release");
			Assert.Contains("Hero opened the DOOR in room " + door + ".", run.Log);
			QuietDown(run);
			WalkTo(run, inside);
			Assert.Equal(next, World._hero._currentRoom);
		});
	}

	// The rect a texture was last drawn in, from `screen`: x, y, width, height (GUI space, origin top left).
	internal static float[] Drawn(GameRun run, string texture) {
		foreach (var line in run.Screen().Split('\n')) {
			// The space after the name keeps a longer texture name that begins with it from
			// matching. The first matching line is used.
			if (!line.Trim().StartsWith("DrawTexture " + texture + " ")) continue;
			string[] numbers = line.Substring(line.IndexOf('(') + 1).TrimEnd(')', '\r').Split(',');
			// A line such as `DrawTexture pause (10,20,64,64)` gives 10, 20, 64, 64. The invariant
			// culture keeps the dot as the decimal mark.
			return System.Array.ConvertAll(numbers, n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture));
		}
		return null;
	}

	// A tap in the middle of a drawn rect, which must lie on the screen.
	internal static string Tap(float[] rect) {
		// GUI y runs down from the top and taps run up from the bottom. With a screen 720 high and
		// rect (10, 20, 64, 64) the tap is at 42, 720 − 20 − 32 = 668.
		float x = rect[0] + rect[2] / 2f, y = Screen.height - rect[1] - rect[3] / 2f;
		Assert.InRange(x, 0f, Screen.width);
		Assert.InRange(y, 0f, Screen.height);
		return "tap " + x + " " + y;
	}

	[Fact]
	public void WindingUpAClockAtHomeOpensTheFrontDoorToTheForest() {
		GameRun.Fresh(run => {
			NewGame(run);
			int room = World._hero._currentRoom;
			RoomLight.TurnLight(room, Room.LightStates.ON, false, false);
			if (House._houseDesc[room]._clock.clockObject == null) House._houseDesc[room].SetUpClock(room, 1f, false);
			// Ends near the room's clock, whose x is stored relative to the room's left edge.
			WalkTo(run, House._houseDesc[room]._x + RoomCommon.GetRoomProperties(room).clockX);
			Vector3 clock = World._gameCamera._camera.WorldToScreenPoint(World._hero._nearClockPos);
			// At the clock's x and 100 pixels above his screen point.
			run.Input("tap " + clock.x + " " + (HeroOnScreen().y + 100));
			Assert.Contains("Hero winded up the CLOCK.", run.Log);
			WaitFor(run, "Event MAIN_DOOR_OPENED has occured.", 30);
			QuietDown(run);
			int entrance = HouseBuilder._entranceDoorRoom;
			// 1 is the state the door is in once MAIN_DOOR_OPENED has occurred.
			Assert.Equal(1, House._houseDesc[entrance]._entranceDoorState);
			GoToRoom(run, entrance);
			// The first walk to the entrance brings a phrase; the second, after it, leads on to
			// the forest.
			WalkTo(run, House._houseDesc[entrance]._x);
			WaitFor(run, "Hero is speaking phrase", 10);
			QuietDown(run);
			WalkTo(run, House._houseDesc[entrance]._x);
			WaitFor(run, "Darken the screen before GO_TO_FOREST.", 5);
		});
	}

	[Fact]
	public void TheInteriorAppearsWhileHeLingersInALitRoom() {
		GameRun.Fresh(run => {
			NewGame(run);
			// at home the rooms are furnished: another house
			House._nextLevel = 2;
			// Loading runs through the screen darkening, which starts level 2 as set just above.
			ScreenDarken.Run(ScreenDarken.Actions.GO_TO_HOUSE);
			WaitFor(run, "Level 2 started.", 10);
			WaitFor(run, "Hero woke up.", 30);
			QuietDown(run);
			int here = World._hero._currentRoom;
			int right = House._houseDesc[here]._rightNeighbour, left = House._houseDesc[here]._leftNeighbour;
			// Prefers the right neighbour when its door is open and it is not empty, else takes
			// the left.
			int room = right != -1 && House._houseDesc[right]._doorOpened && !RoomCommon.GetRoomProperties(right).empty ? right : left;
			// When no neighbour qualifies, the test ends here without asserting anything.
			if (room == -1 || !House._houseDesc[here]._doorOpened || RoomCommon.GetRoomProperties(room).empty) return;
			WalkTo(run, Inside(room));
			RoomLight.TurnLight(room, Room.LightStates.ON, false, false);
			// The light goes on only once he is inside, and the interior comes after a delay that
			// the log reports.
			WaitFor(run, "interior_delayed_appear", 30);
			Assert.True(House._houseDesc[room]._stage > RoomCommon.Stages.LOW);
		});
	}

	[Fact]
	public void TheHudShowsTheClockAndTheControlIconsThatClimb() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			// On the main menu the icon_buttons texture turns the on-screen control icons on.
			run.Input(Tap(Drawn(run, "icon_buttons")));
			Assert.True(World._buttonsEnabled);
			run.Input("click " + World._strings["menuNewGame_EN"]);
			WaitFor(run, "Hero woke up.", 30);
			WaitFor(run, "Hero is speaking phrase", 10);
			QuietDown(run);
			Assert.NotNull(Drawn(run, "head_clock_tl"));
			Assert.NotNull(Drawn(run, "pause"));
			int[] stair = FindStair();
			// Without a stair on his floor, only the checks on the clock and the pause icon apply.
			if (stair == null) return;
			WalkTo(run, House._houseDesc[stair[0]]._x + House._houseDesc[stair[0]].ConnectPoint(stair[1]));
			float[] icon = null;
			// The icon may not be drawn yet, so QuietDown and the search are repeated up to five
			// times.
			for (int i = 0; i < 5 && icon == null; i++) {
				QuietDown(run);
				icon = Drawn(run, stair[2] == 1 ? "icon_up" : "icon_down");
			}
			Assert.NotNull(icon);
			run.Input(Tap(icon), "wait 4");
			QuietDown(run);
			Assert.NotEqual(stair[0], World._hero._currentRoom);
		});
	}

	[Fact]
	public void MainMenuButtonOrPauseIconPausesAndContinueResumes() {
		GameRun.Fresh(run => {
			NewGame(run);
			run.Input("button Main Menu", "wait 1");
			Assert.True(World._gamePaused);
			Assert.Equal(World.States.MAIN_MENU, World._state);
			run.Input("click " + World._strings["menuContinue_EN"], "wait 1");
			Assert.Contains("Continue game.", run.Log);
			Assert.False(World._gamePaused);
			Assert.Equal(World.States.HOUSE, World._state);

			// The pause icon opens the menu as the button does, and pressing the button again
			// leaves it.
			run.Input(Tap(Drawn(run, "pause")), "wait 1");
			Assert.Equal(World.States.MAIN_MENU, World._state);
			run.Input("button Main Menu", "wait 1");
			Assert.Equal(World.States.HOUSE, World._state);
			Assert.False(World._gamePaused);
		});
	}

	[Fact]
	public void AFanGoesOnTurningWhereItStoppedWhenThePauseEnds() {
		GameRun.Fresh(run => {
			NewGame(run);
			Room room = House._houseDesc[World._hero._currentRoom];
			room._interiorSign = "us2"; // a small room below ground, with its fan
			// Rebuilds the room's interior with the sign set above, giving it the special object
			// used here as the fan.
			room.CreateInteriorObjects(World._hero._currentRoom, room._interiorTransform);
			Transform fan = room._interiorStageObjects.specialObject.transform;
			run.Input("wait 1", "button Main Menu", "wait 1");
			float angle = fan.eulerAngles.z;
			run.Input("click " + World._strings["menuContinue_EN"], "frames 2");
			Assert.False(World._gamePaused);
			// The turn since the pause, taken modulo 360 so that crossing zero counts: 355 to 3
			// gives (3 − 355 + 360) % 360 = 8.
			Assert.InRange((fan.eulerAngles.z - angle + 360f) % 360f, 1f, 10f);
		});
	}

	[Fact]
	public void APinchZoomsTheCameraOut() {
		GameRun.Fresh(run => {
			NewGame(run);
			float z = World._gameCamera._posZ;
			// Two fingers 400 pixels apart, then moves along the same line.
			run.Input("touch 600 450", "touch 1000 450", "move 900 450", "move 700 450");
			// Up to 60 rounds of three frames until the game flags the manual zoom out.
			for (int i = 0; i < 60 && !TimeEvent._manualZoomOutOccurred; i++) run.Input("frames 3");
			Assert.True(TimeEvent._manualZoomOutOccurred);
			Assert.True(World._gameCamera._posZ < z);
			run.Input("release", "wait 3");
			// Three seconds after release the camera is back at the very same z.
			Assert.Equal(z, World._gameCamera._posZ);
		});
	}

	[Fact]
	public void TheTutorialHintShowsItsTextInTheRoom() {
		GameRun.Fresh(run => {
			NewGame(run);
			int room = World._hero._currentRoom;
			int next = House._houseDesc[room]._rightNeighbour;
			// Takes the right neighbour unless there is none or it is the entrance room, else the
			// left under the same rule.
			if (next == -1 || next == HouseBuilder._entranceDoorRoom) next = House._houseDesc[room]._leftNeighbour;
			if (next == -1 || next == HouseBuilder._entranceDoorRoom) return;
			// the tutorials begin once he has spoken in a room he walked into
			WalkTo(run, House._houseDesc[next]._x + House._houseDesc[next].Width() / 2f);
			WaitFor(run, "Hero is speaking phrase 'replic_enter_13_EN'.", 10);
			QuietDown(run);
			// Breaking the light in that room follows the phrase that starts the tutorials.
			RoomLight.BreakLight(next, Sounds._soundsSource);
			WaitFor(run, "Event TUTORIAL_", 15);
			Assert.NotEqual(Tutorial.TutorialTypes.NONE, Tutorial._currentTutorial);
			Assert.Contains(Tutorial._tutorials[Tutorial._currentTutorial].text, run.Screen());
		});
	}

	[Fact]
	public void RandomHousesAreConnectedBothWays() {
		GameRun.Fresh(run => {
			NewGame(run);
			for (int seed = 1; seed <= 20; seed++) {
				// Twenty seeded houses, each checked the same way.
				var rooms = HouseBuilder.CreateRandomHouseDesc(2, 5, 1, seed);
				var reached = new System.Collections.Generic.HashSet<int> { 0 };
				var queue = new System.Collections.Generic.Queue<int>(reached);
				while (queue.Count > 0) {
					Room room = rooms[queue.Dequeue()];
					var neighbours = new System.Collections.Generic.List<int> { room._leftNeighbour, room._rightNeighbour };
					neighbours.AddRange(room._topNeighbours);
					neighbours.AddRange(room._bottomNeighbours);
					// A breadth-first walk from room 0 over every link, in each direction listed;
					// every room must be reached.
					foreach (int n in neighbours) if (n != -1 && reached.Add(n)) queue.Enqueue(n);
				}
				Assert.Equal(rooms.Count, reached.Count);
				for (int i = 0; i < rooms.Count; i++) {
					Room room = rooms[i];
					if (room._rightNeighbour != -1) {
						Assert.Equal(i, rooms[room._rightNeighbour]._leftNeighbour);
						// Right neighbours are linked back, touch edge to edge and share a floor.
						Assert.Equal(room._x + room.Width(), rooms[room._rightNeighbour]._x);
						Assert.Equal(room._floor, rooms[room._rightNeighbour]._floor);
					}
					foreach (int top in room._topNeighbours) {
						if (top == -1) continue;
						Assert.Equal(room._floor + 1, rooms[top]._floor);
						// A room above is one floor up and lists this room below it.
						Assert.Contains(i, rooms[top]._bottomNeighbours);
					}
				}
				// Exactly one room has a closed door.
				Assert.Single(rooms, r => !r._doorOpened);
			}
		});
	}

	[Fact]
	public void APointFartherThanBothEndsOfTheFloorIsSoughtOnEachSideOnce() {
		GameRun.Fresh(run => {
			NewGame(run);
			// a whole home house, as a new game draws it (of one seed, not the clock's)
			var house = HouseBuilder.CreateRandomHouseDesc(1, 30, 0, 1);
			// A room with neighbours on both sides, so the search can run either way.
			int room = house.FindIndex(r => r._leftNeighbour != -1 && r._rightNeighbour != -1);
			var start = new HouseBuilder.RoomPoint(room, 1f);
			// no side forced (as for a ball of leaves): the search turns at one end of the floor and ends at the other
			var search = System.Threading.Tasks.Task.Run(() => PathFinding.FindRoomPointInRadius(house, start, 100f, 0.4f, 0));
			// The search runs on a task so that one that never ends fails after ten seconds
			// instead of halting the run.
			Assert.True(search.Wait(10000), "the search goes on");
		});
	}

	[Fact]
	public void RoomLightGoesOnOffAndBrokenAsItShould() {
		GameRun.Fresh(run => {
			NewGame(run);
			int room = World._hero._currentRoom;
			RoomLight.TurnLight(room, Room.LightStates.ON, false, false);
			// UNDEFINED flips the state: ON becomes OFF here and OFF becomes ON below, while OFF
			// leaves OFF as it is.
			RoomLight.TurnLight(room, Room.LightStates.UNDEFINED, false, false);
			Assert.Equal(Room.LightStates.OFF, House._houseDesc[room]._lightState);
			Assert.False(House._houseDesc[room]._lights[0].enabled);
			RoomLight.TurnLight(room, Room.LightStates.OFF, false, false);
			Assert.Equal(Room.LightStates.OFF, House._houseDesc[room]._lightState);
			RoomLight.TurnLight(room, Room.LightStates.UNDEFINED, false, false);
			Assert.Equal(Room.LightStates.ON, House._houseDesc[room]._lightState);
			// The room's first light follows the state.
			Assert.True(House._houseDesc[room]._lights[0].enabled);
			RoomLight.BreakLight(room, Sounds._soundsSource);
			Assert.Equal(Room.LightStates.BROKEN, House._houseDesc[room]._lightState);
			RoomLight.TurnLight(room, Room.LightStates.OFF, false, false);
			// Turning a broken light off leaves it broken.
			Assert.Equal(Room.LightStates.BROKEN, House._houseDesc[room]._lightState);
		});
	}

	[Fact]
	public void TheClockMovesByHundredthsOfTheNightAndEndsItAtEitherEnd() {
		GameRun.Fresh(run => {
			NewGame(run);
			House._levelTime = 0.5f;
			// The change is in hundredths of the night: 0.5 + 10/100 = 0.6.
			House.ChangeLevelTime(10f, false);
			Assert.Equal(0.6f, House._levelTime, 4);
			Assert.Contains("Time before the dawn has changed: 0.6", run.Log);
			House.ChangeLevelTime(0f, false);
			Assert.Equal(0.6f, House._levelTime, 4);
			// 0.6 − 0.7 would be −0.1, so the time stops at 0 and he falls asleep.
			House.ChangeLevelTime(-70f, false);
			Assert.Equal(0f, House._levelTime);
			Assert.Contains("Hero has fallen asleep again.", run.Log);
		});
	}
}
