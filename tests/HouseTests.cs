using UnityEngine;
using Xunit;

public class HouseTests {
	// Behind the licence check, New game from the main menu, until the Lodger is up and has had his say.
	internal static void NewGame(GameRun run) {
		run.ToMainMenu();
		run.Input("click " + World._strings["menuNewGame_EN"]);
		WaitFor(run, "Hero woke up.", 30);
		WaitFor(run, "Hero is speaking phrase", 10);
		QuietDown(run);
	}

	// Taps (away from the Lodger) skip what he says until he is quiet and the camera is back.
	internal static void QuietDown(GameRun run) {
		for (int i = 0; i < 20 && (global::Hero._speaking || World._gamePaused); i++) run.Input("wait 1.2", "tap 100 800");
		run.Input("wait 1");
	}

	internal static void WaitFor(GameRun run, string text, float seconds) {
		for (float t = 0; t < seconds && !run.Log.Contains(text); t += 0.5f) run.Input("wait 0.5");
		Assert.Contains(text, run.Log);
	}

	internal static Vector3 HeroOnScreen() {
		return World._gameCamera._camera.WorldToScreenPoint(World._hero._transform.position);
	}

	internal static string At(float dx, float dy) {
		Vector3 hero = HeroOnScreen();
		return (hero.x + dx) + " " + (hero.y + dy);
	}

	// Holds a finger beside the Lodger (dir 1 right, -1 left) until he stands within reach of x.
	internal static void WalkTo(GameRun run, float x) {
		int dir = x > World._hero._posX ? 1 : -1;
		run.Input("touch " + At(400 * dir, 100));
		for (int i = 0; i < 600 && (x - World._hero._posX) * dir > 0.05f; i++) run.Input("frames 1");
		run.Input("release", "wait 0.5");
		QuietDown(run);
	}

	internal static void SwipeUp(GameRun run) {
		run.Input("touch " + At(0, 100), "move " + At(0, 300), "release", "wait 0.5");
	}

	// A room beside this one on its floor, to the right where there is one.
	internal static int Beside(int room) {
		int right = House._houseDesc[room]._rightNeighbour;
		return right != -1 ? right : House._houseDesc[room]._leftNeighbour;
	}

	// Where the Lodger stands a step into a room.
	internal static float Inside(int room) {
		Room desc = House._houseDesc[room];
		return desc._x < World._hero._posX ? desc._x + desc.Width() - 1f : desc._x + 1f;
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
			WalkTo(run, Inside(room));
			Assert.Equal(room, World._hero._currentRoom);
		});
	}

	// A finger put down on the Lodger and drawn up (1) or down (-1): a climb where he stands by a stair.
	internal static void Drag(GameRun run, int dir) {
		run.Input("touch " + At(0, 100), "move " + At(0, 100 + 200 * dir), "frames 2", "release", "wait 0.5");
	}

	// A vertical swipe away from the Lodger: the light.
	internal static void Swipe(GameRun run) {
		run.Input("touch " + At(500, 100), "move " + At(500, 400), "release", "wait 0.5");
	}

	// A stair from a room the Lodger can walk to: the room, the stair's index, the direction (1 up, -1 down).
	static int[] FindStair() {
		int first = World._hero._currentRoom;
		while (House._houseDesc[first]._leftNeighbour != -1) first = House._houseDesc[first]._leftNeighbour;
		for (int room = first; room != -1; room = House._houseDesc[room]._rightNeighbour) {
			foreach (int dir in new[] { 1, -1 }) {
				int[] neighbours = dir == 1 ? House._houseDesc[room]._topNeighbours : House._houseDesc[room]._bottomNeighbours;
				int stair = System.Array.FindIndex(neighbours, n => n != -1);
				if (stair != -1) return new[] { room, stair, dir };
			}
		}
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
				run.Input("click " + World._strings["menuNewGame_EN"], "click " + World._strings["menuYes_EN"]);
				WaitFor(run, "Level 1 started.", 10);
				QuietDown(run);
				stair = FindStair();
			}
			int room = stair[0], dir = stair[2];
			int other = (dir == 1 ? House._houseDesc[room]._topNeighbours : House._houseDesc[room]._bottomNeighbours)[stair[1]];
			WalkTo(run, House._houseDesc[room]._x + House._houseDesc[room].ConnectPoint(stair[1]));
			Drag(run, dir);
			run.Input("wait 4");
			QuietDown(run);
			Assert.Equal(other, World._hero._currentRoom);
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
			run.Input("touch " + At(400, 100), "frames 3", "release", "wait 0.5");
			Assert.False(World._hero._repairingLight);
			Swipe(run);
			run.Input("wait 0.5");
			Assert.Contains("DrawTexture sand_clock", run.Screen());
			WaitFor(run, "Hero repaired the LIGHT in room " + room + ".", 30);
			Assert.Equal(Room.LightStates.ON, House._houseDesc[room]._lightState);
		});
	}

	[Fact]
	public void AClosedDoorStopsTheLodgerUntilHeOpensIt() {
		GameRun.Fresh(run => {
			NewGame(run);
			int room = World._hero._currentRoom;
			int next = Beside(room);
			int door = next == House._houseDesc[room]._rightNeighbour ? next : room;
			RoomDoor.CloseDoor(door);
			run.Input("wait 1");
			QuietDown(run);
			float inside = Inside(next);
			WalkTo(run, inside);
			Assert.Equal(room, World._hero._currentRoom);
			run.Input("touch " + At(inside > World._hero._posX ? 400 : -400, 100), "wait 1");
			Assert.NotEqual(-1, World._hero._openingDoor);
			Assert.True(House._hud._sandClockMaterial.GetFloat("_Cutoff") > 0.05f);
			for (int i = 0; i < 30 && !House._houseDesc[door]._doorOpened; i++) run.Input("wait 1");
			run.Input("release");
			Assert.Contains("Hero opened the DOOR in room " + door + ".", run.Log);
			QuietDown(run);
			WalkTo(run, inside);
			Assert.Equal(next, World._hero._currentRoom);
		});
	}
}
