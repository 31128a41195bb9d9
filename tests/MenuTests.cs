/*
 * Tests of the start screens and the main menu: each drives a game through text commands given to
 * run.Input, then checks the lines of run.Log and the drawn items listed by run.Screen. Button
 * captions are looked up through Text, so the assertions follow the English strings rather than
 * fixed words. The last two tests call World.GetSetting and Tutorial.Initialize directly.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MenuTests {
	static string Text(string name) { return World._strings[name + "_EN"]; }

	[Fact]
	public void StartScreensEndByTimeoutAtTheMainMenu() {
		GameRun.Fresh(run => {
			run.PassLicenceCheck();
			run.Input("wait 120");
			Assert.DoesNotContain("EXCEPTION", run.Log);
			int headphones = run.Log.IndexOf("Show HEADPHONES.");
			int scenes = run.Log.IndexOf("Play movie 'start_scenes'.");
			int disclaimer = run.Log.IndexOf("Show DISCLAIMER.");
			int menu = run.Log.IndexOf("MAIN MENU opened.");
			// IndexOf gives -1 for a missing line, so the chain fails if any line is absent or out
			// of order; with scenes missing, for example, headphones < -1 is false.
			Assert.True(0 <= headphones && headphones < scenes && scenes < disclaimer && disclaimer < menu);
			string screen = run.Screen();
			Assert.Contains("Button \"" + Text("menuNewGame") + "\"", screen);
			Assert.Contains("Button \"" + Text("menuCredits") + "\"", screen);
			// A fresh run has no autosave, so Continue must be absent; the next-but-two test
			// passes "Autosave=1" to make it appear.
			Assert.DoesNotContain("Button \"" + Text("menuContinue") + "\"", screen);
		});
	}

	[Fact]
	public void NewGameDarkensTheScreen() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			Assert.Contains("Hide HEADPHONES.", run.Log);
			Assert.Contains("Hide DISCLAIMER.", run.Log);
			run.Input("click " + Text("menuNewGame"), "wait 3");
			Assert.Contains("Darken the screen before NEW_GAME.", run.Log);
			Assert.Contains("NEW GAME started.", run.Log);
		});
	}

	[Fact]
	public void ContinueIsShownWithAnAutosave() {
		// The "Autosave=1" given after the body is the only difference from the first test, and it
		// is what brings the Continue button.
		GameRun.Fresh(run => {
			run.ToMainMenu();
			Assert.Contains("Button \"" + Text("menuContinue") + "\"", run.Screen());
		}, "Autosave=1");
	}

	[Fact]
	public void MenuIconsOpenAchievementsAndToggleButtons() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			run.Input(HouseTests.Tap(HouseTests.Drawn(run, "achievements")));
			Assert.Contains("GooglePlayServices: the achievements UI would open", run.Log);
			// After the first tap the icon is drawn as icon_buttons_on, so the second tap looks
			// for that name and turns _buttonsEnabled back off.
			run.Input(HouseTests.Tap(HouseTests.Drawn(run, "icon_buttons")));
			Assert.True(World._buttonsEnabled);
			Assert.Contains("DrawTexture icon_buttons_on", run.Screen());
			run.Input(HouseTests.Tap(HouseTests.Drawn(run, "icon_buttons_on")));
			Assert.False(World._buttonsEnabled);
		});
	}

	[Fact]
	public void JoystickWalksTheMenu() {
		GameRun.Fresh(run => {
			run.ToMainMenu();
			run.Input("joystick Gamepad", "wait 2");
			Assert.Contains("Joystic connected.", run.Log);
			// The vertical axis pushed to -1 and released to 0 is one step; Action then chooses
			// Credits, as the log line shows.
			run.Input("axis Vertical -1", "axis Vertical 0", "button Action", "wait 2");
			Assert.Contains("Darken the screen before CREDITS.", run.Log);
		});
	}

	[Fact]
	public void GetSettingFallsBackToTheDefaultNameThenValue() {
		var settings = new Dictionary<string, string> { { "speed3", "3" }, { "speedDefault", "1" } };
		// "speed3" exists, giving "3"; "speed4" does not, so the default key gives "1"; neither
		// "size4" nor "sizeDefault" exists, so the last argument "9" is returned.
		Assert.Equal("3", World.GetSetting(settings, "speed3", "speedDefault"));
		Assert.Equal("1", World.GetSetting(settings, "speed4", "speedDefault"));
		Assert.Equal("9", World.GetSetting(settings, "size4", "sizeDefault", "9"));
	}

	[Fact]
	public void TutorialTextPrefersTheControlVariant() {
		GameRun.Fresh(run => {
			run.PassLicenceCheck();
			World._strings["tutorial_clock_mobile_EN"] = "Tap the clock.";
			World._strings["tutorial_clock_EN"] = "Wind up the clock.";
			Tutorial.Initialize();
			Assert.Equal("Tap the clock.", Tutorial._tutorials[Tutorial.TutorialTypes.CLOCK].text);
			// Initialize is called again because it chooses between the "_mobile" text and the
			// plain one from _joystickConnected at the time it runs.
			World._joystickConnected = true;
			Tutorial.Initialize();
			Assert.Equal("Wind up the clock.", Tutorial._tutorials[Tutorial.TutorialTypes.CLOCK].text);
		});
	}
}
