using UnityEngine;
using Xunit;

public class ConsoleTests {
	/// <summary>
	/// This prefs line is handed to every run in this class.
	/// </summary>
	const string Prefs = "Console=1";
	const string OnlyInHouse = "This command can be called only in HOUSE statement.";

	// Each command typed into the console, opened with Tab where a command before closed it.
	static void Command(GameRun run, params string[] commands) {
		foreach (string command in commands) {
			// Tab toggles the console, and some commands (break, speak) close it. So Tab is sent
			// only when the console is closed.
			if (!World._console._consoleRunning) run.Input("key Tab");
			// As the history test shows, \b in typed text acts as Backspace and \n as Enter.
			run.Input("type " + command + "\\n");
		}
	}

	static void CloseConsole(GameRun run) {
		if (World._console._consoleRunning) run.Input("key Tab");
	}

	// The pause menu over the house: the house commands are refused there.
	static void PauseMenu(GameRun run) {
		CloseConsole(run);
		run.Input("button Main Menu", "wait 1");
		Assert.Equal(World.States.MAIN_MENU, World._state);
	}

	// A diary page over the house: neither the house nor the menu.
	static void DiaryPage(GameRun run) {
		Command(run, "diary diary_page_1_EN");
		// This Tab closes the console and leaves the diary page on screen.
		run.Input("key Tab");
		Assert.Equal(World.States.DIARY, World._state);
	}

	static void CloseDiary(GameRun run) {
		CloseConsole(run);
		// A tap closes the page. The waits then let the house settle before the next command.
		run.Input("wait 1", "tap 800 450");
		HouseTests.WaitFor(run, "Close DIARY.", 5);
		HouseTests.QuietDown(run);
	}

	// How often the console logged this line (each line comes twice: as logged, and again through
	// the log callback World.HandleLog).
	static int Count(string log, string text) {
		// The text is matched as a whole line, " s : text" plus the newline. A line logged once
		// appears twice, which splits the log into 3 parts, so (3 - 1) / 2 = 1.
		return (log.Split(new[] { " s : " + text + "\n" }, System.StringSplitOptions.None).Length - 1) / 2;
	}

	[Fact]
	public void ConsoleOpensRunsCommandsAndKeepsTheirHistory() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			run.Input("key Tab");
			Assert.Contains("Open CONSOLE.", run.Log);
			// While open, the console covers the top 594 pixels of the screen.
			Assert.Contains("Box \"\" (0, 0, 1600, 594)", run.Screen());
			// "helx", one Backspace, then "p" runs help.
			run.Input("type helx\\bp\\n");
			Assert.Contains("AVAILABLE COMMANDS:", run.Log);
			Assert.Contains("fram - change framerate.", run.Log);
			run.Input("type nothing\\n");
			Assert.Equal(1, Count(run.Log, "Unknown command."));
			run.Input("key UpArrow");
			Assert.Contains("Label \"nothing\" (5, 589,", run.Screen());
			// The history holds only help and nothing. The third UpArrow stays on help, the oldest
			// entry.
			run.Input("key UpArrow", "key UpArrow");
			Assert.Contains("Label \"help\" (5, 589,", run.Screen());
			// DownArrow goes back to "nothing", and Enter runs it a second time.
			run.Input("key DownArrow", "type \\n");
			Assert.Equal(2, Count(run.Log, "Unknown command."));
			// the newest lines sit just above the command line (y 589)
			run.Input("key PageUp");
			Assert.DoesNotContain("Unknown command.\" (5, 5", run.Screen());
			run.Input("key PageDown");
			Assert.Contains("Unknown command.\" (5, 5", run.Screen());
			run.Input("key Tab");
			string screen = run.Screen();
			Assert.DoesNotContain("Box \"\" (0, 0, 1600, 594)", screen);
			// Once the console is closed, its last line is drawn near the top of the screen.
			Assert.Contains(" s : Close CONSOLE.\" (5, 8", screen);
		}, Prefs);
	}

	[Fact]
	public void AtestUnlocksThroughGooglePlayAndAresetResetsSteam() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			Command(run, "atest");
			Assert.Contains("GooglePlayServices: achievement 'DIARY' unlocked.", run.Log);
			Assert.Equal(1, Count(run.Log, "Done."));
			Command(run, "areset");
			Assert.Equal(2, Count(run.Log, "Done."));
			Assert.Contains("Stats saved to the server successfully.", run.Log);
		}, Prefs);
	}

	[Fact]
	public void LightsAndBreakInTheHouse() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			int start = run.Log.Length;
			Command(run, "lights", "lights 2");
			// Both a missing argument and a bad one print the usage line.
			Assert.Equal(2, Count(run.Log, "lights [on|off]"));
			Command(run, "lights off");
			Assert.All(House._houseDesc, room => Assert.Equal(Room.LightStates.OFF, room._lightState));
			Command(run, "lights on");
			Assert.All(House._houseDesc, room => Assert.Equal(Room.LightStates.ON, room._lightState));
			Command(run, "break");
			// break closes the console by itself.
			Assert.False(World._console._consoleRunning);
			Assert.Equal(Room.LightStates.BROKEN, House._houseDesc[World._hero._currentRoom]._lightState);
			// Only the log written since this test's game started is searched.
			Assert.DoesNotContain("Exception", run.Log.Substring(start));
			PauseMenu(run);
			// In the menu, "lights on" is refused with the GAME message and "break" with the HOUSE
			// one, which gives a count of 1.
			Command(run, "lights on", "break");
			Assert.Contains("This command can be called only in GAME statement.", run.Log);
			Assert.Equal(1, Count(run.Log, OnlyInHouse));
		}, Prefs);
	}

	[Fact]
	public void ShakeLightningAndCloseUpMoveTheCamera() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			int start = run.Log.Length;
			// "shake 1" has too few arguments, and "a" fails to parse as a number.
			Command(run, "shake 1", "shake a 1 1");
			Assert.Contains("shake <T0> <A1> <T1> [<A2> <T2>]", run.Log);
			Assert.Contains("The input string 'a' was not in a correct format.", run.Log);
			Command(run, "shake 0.5 1 1 0.5 0.5");
			Assert.Contains("CAMERA switched on SHAKE.", run.Log);
			run.Input("wait 2");
			Command(run, "lightning", "lightning 99", "lightning 1 -1", "lightning 1 0 maybe");
			Assert.Contains("camera_fly - boolean value (true or false)", run.Log);
			// The limit in this message follows the number of lightning settings.
			Assert.Contains("Settings number can vary only from 1 to " + Lightning._lightnings.Count + ".", run.Log);
			Assert.Contains("Room number must be a positive value.", run.Log);
			Assert.Contains("Parameter 'camera_fly' must be a boolean value (true or false).", run.Log);
			Command(run, "lightning 2 1 true");
			Assert.Contains("CAMERA switched on FLASH.", run.Log);
			HouseTests.WaitFor(run, "Play single sound 'camera_fly'.", 5);
			HouseTests.QuietDown(run);
			Command(run, "cup");
			Assert.Contains("No enemies yet.", run.Log);
			Assert.DoesNotContain("Exception", run.Log.Substring(start));
			PauseMenu(run);
			Command(run, "shake 1 1 1", "lightning 1", "cup");
			// All three commands are refused outside the house.
			Assert.Equal(3, Count(run.Log, OnlyInHouse));
		}, Prefs);
	}

	[Fact]
	public void GhostAndSpeakChangeTheLodger() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			int start = run.Log.Length;
			// Two arguments and an unknown word both print the usage line.
			Command(run, "ghost on off", "ghost maybe");
			Assert.Equal(2, Count(run.Log, "ghost [on|off]"));
			Command(run, "ghost on");
			Assert.True(World._hero._ghost);
			Assert.Contains("Hero became invisible.", run.Log);
			// With no argument, ghost mode is off again.
			Command(run, "ghost");
			Assert.False(World._hero._ghost);
			Command(run, "speak");
			// speak closes the console.
			Assert.False(World._console._consoleRunning);
			Assert.Contains("Hero is speaking phrase 'replic_wake_9_EN'.", run.Log);
			HouseTests.QuietDown(run);
			Command(run, "speak nothing");
			Assert.Contains("Property <nothing_EN> was not found in strings.xml.", run.Log);
			Assert.DoesNotContain("Exception", run.Log.Substring(start));
			PauseMenu(run);
			Command(run, "speak");
			Assert.Contains("This command can be called only in HOUSE, FOREST or CORRIDOR statement.", run.Log);
		}, Prefs);
	}

	[Fact]
	public void IntroFinalAndDawnPlayTheStoryScenes() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			int start = run.Log.Length;
			// Too many arguments print the usage, and 3 is out of range.
			Command(run, "intro 1 2", "intro 3");
			Assert.Contains("type: 1 - hard work, 2 - lost diary (default 1)", run.Log);
			Assert.Contains("Introduction type can vary only from 1 to 2.", run.Log);
			Command(run, "intro 2");
			Assert.Contains("Play movie 'lost_diary'.", run.Log);
			// The movie plays without leaving the house or winning the game.
			Assert.Equal(World.States.HOUSE, World._state);
			Command(run, "final 1 2", "final 5");
			Assert.Contains("type: 0 - pain, 1 - stay_in_house, 2 - meet_girl (default 0)", run.Log);
			Assert.Contains("Final type can vary only from 0 to 2.", run.Log);
			Command(run, "final 2");
			Assert.Contains("Play movie 'meet_girl'.", run.Log);
			Assert.Equal(World.States.HOUSE, World._state);
			Assert.False(World._gameWin);
			DiaryPage(run);
			// On the diary page, two of these commands give the house message and one gives the
			// wider message.
			Command(run, "intro", "final", "dawn");
			Assert.Contains("This command can be called only in HOUSE, MAIN_MENU or MOVIE statements.", run.Log);
			Assert.Equal(2, Count(run.Log, OnlyInHouse));
			CloseDiary(run);
			Command(run, "dawn 1");
			// dawn takes no argument, so "dawn 1" only logs the command's usage line.
			Assert.Contains(" s : dawn\n", run.Log);
			int mark = run.Log.Length;
			Command(run, "dawn");
			// The wait is bounded at ten half-second steps.
			for (int i = 0; i < 10 && World._state != World.States.MAIN_MENU; i++) run.Input("wait 0.5");
			Assert.Contains("Hero survived to sunrise.", run.Log);
			Assert.Contains("GooglePlayServices: achievement 'ACHIEVEMENT_ID_STAY_IN_HOUSE' unlocked.", run.Log);
			// In the menu, final with no argument plays max_headache and stays in MAIN_MENU.
			Command(run, "final");
			Assert.Contains("Play movie 'max_headache'.", run.Log);
			Assert.Equal(World.States.MAIN_MENU, World._state);
			CloseConsole(run);
			NightTests.EndingMenuStartsANewGame(run, mark, true);
			Assert.DoesNotContain("Exception", run.Log.Substring(start));
		}, Prefs);
	}

	[Fact]
	public void BukaDreamAndDiaryBringTheirVisitors() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			int start = run.Log.Length;
			Command(run, "buka 1 2", "buka 3");
			Assert.Contains("type: 1 - beast, 2 - beauty (default 1)", run.Log);
			Assert.Contains("Buka type can vary only from 1 to 2.", run.Log);
			Command(run, "buka 2");
			Assert.Contains("Create Buka object (type 2).", run.Log);
			Command(run, "dream 1 2", "dream 9");
			Assert.Contains("7 - house, 8 -animals (default 1)", run.Log);
			Assert.Contains("Dream type can vary only from 1 to 8.", run.Log);
			Command(run, "dream 3");
			HouseTests.WaitFor(run, "Play dream PHRENOLOGY.", 5);
			Assert.Contains("GooglePlayServices: achievement 'YOUR_ACHIEVEMENT_ID_1' unlocked.", run.Log);
			// A dream can take up to 45 seconds to stop.
			HouseTests.WaitFor(run, "Stop DREAM.", 45);
			HouseTests.QuietDown(run);
			Command(run, "diary a b", "diary nothing");
			Assert.Contains("string_property: see strings.xml (default child_page_01_RU)", run.Log);
			Assert.Contains("There is no property 'nothing' in strings.xml.", run.Log);
			// with no argument, the first child's page
			Command(run, "diary");
			Assert.Contains("Show diary entry 'child_page_01_RU'.", run.Log);
			// The page label needs a moment to be drawn.
			run.Input("wait 0.2");
			Assert.Contains("Label \"" + World._strings["child_page_01_RU"] + "\"", run.Screen());
			Assert.Contains("GooglePlayServices: achievement 'YOUR_ACHIEVEMENT_ID_2' incremented to 2.", run.Log);
			run.Input("key Tab");
			// With the page still open, buka and dream are refused with the house message, and
			// diary with its own.
			Command(run, "buka", "dream", "diary");
			Assert.Equal(2, Count(run.Log, OnlyInHouse));
			Assert.Contains("This command can be called only in HOUSE, CORRIDOR or FOREST statements.", run.Log);
			Assert.DoesNotContain("Exception", run.Log.Substring(start));
		}, Prefs);
	}

	[Fact]
	public void PtgAndPtgroomWakeThePoltergeists() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			int start = run.Log.Length;
			Command(run, "ptg");
			Assert.Contains("Poltergeists are not enabled in current house.", run.Log);
			Command(run, "ptgroom 1");
			Assert.Contains(" s : ptgroom\n", run.Log);
			// the room the Lodger wakes in is random: its poltergeist plays where it has one
			Command(run, "ptgroom");
			// When the room has no poltergeist, the console stays open. When it has one, playing
			// it closes the console.
			Assert.Contains(World._console._consoleRunning ? "There are no poltergeists in current room." : "Animated poltergeist", run.Log);
			Assert.DoesNotContain("Exception", run.Log.Substring(start));
			PauseMenu(run);
			Command(run, "ptg", "ptgroom");
			Assert.Equal(2, Count(run.Log, OnlyInHouse));
		}, Prefs);
	}

	[Fact]
	public void HudFramAndHsaveChangeTheViewAndSaveNothing() {
		GameRun.Fresh(run => {
			HouseTests.NewGame(run);
			int start = run.Log.Length;
			// There are too many arguments, a bad number, and 4, which is above the highest view
			// type 3.
			Command(run, "hud 1 2", "hud x", "hud 4");
			Assert.Contains("view_type: 0 - nothing, 1 - only pockets/subtitles, 2 - all", run.Log);
			Assert.Contains("The input string 'x' was not in a correct format.", run.Log);
			Assert.Contains("View type can vary only from 0 to 3.", run.Log);
			Command(run, "hud 1");
			Assert.Equal(HUD.ViewTypes.BOTTOM, House._hud._view);
			// With no argument, hud goes back to showing everything.
			Command(run, "hud");
			Assert.Equal(HUD.ViewTypes.ALL, House._hud._view);
			Command(run, "hsave a b", "hsave house");
			Assert.Contains("hsave <file_name>", run.Log);
			Assert.Contains("It's not possible to write files on current platform.", run.Log);
			Command(run, "fram 1 2", "fram x");
			Assert.Contains("fram [<framerate>] (default 0)", run.Log);
			Command(run, "fram 30");
			// fram sets Time.captureFramerate, and with no argument it goes back to 0.
			Assert.Equal(30, Time.captureFramerate);
			Command(run, "fram");
			Assert.Equal(0, Time.captureFramerate);
			DiaryPage(run);
			Command(run, "hud");
			Assert.Contains("This command can be called only in MAIN_MENU, HOUSE or DREAM statement.", run.Log);
			CloseDiary(run);
			PauseMenu(run);
			// In the menu, view type 0 hides the menu buttons too, and 1 brings them back.
			Command(run, "hud 0");
			Assert.DoesNotContain("Button \"Continue\"", run.Screen());
			Command(run, "hud 1");
			Assert.Contains("Button \"Continue\"", run.Screen());
			Assert.DoesNotContain("Exception", run.Log.Substring(start));
		}, Prefs);
	}
}
