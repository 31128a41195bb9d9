// The start: does the engine's part for the game. It builds the scene the engine would load, runs
// frames of 1/60 s, takes the player's input from standard input one line a step (README.md lists
// the lines) and prints the game's log and, on `screen`, what the GUI drew.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Host {
	/// <summary>
	/// The longest a `click` line waits for its button to be drawn: 10 s at 60 frames a second is
	/// at most 600 single frames.
	/// </summary>
	const float _clickWaitSeconds = 10f;

	// The scene: the main camera and the object carrying World, each awoken once all its parts are there.
	public static void BuildScene() {
		Application.dataPath = FindDataPath();
		var cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.SetActive(false);
		cameraObject.AddComponent<Camera>();
		cameraObject.AddComponent<GrayscaleEffect>();
		cameraObject.AddComponent<AudioSource>();
		cameraObject.AddComponent<GameCamera>();
		var worldObject = new GameObject("World");
		worldObject.SetActive(false);
		worldObject.AddComponent<World>()._guiSkin = new GUISkin();
		// The camera object is activated before World, so its components are awoken ahead of
		// World's.
		cameraObject.SetActive(true);
		worldObject.SetActive(true);
	}

	// The game's Assets folder, src/Assets, found above wherever this runs from.
	static string FindDataPath() {
		// Walks from the program's folder up through each parent until the root, whose Parent is
		// null; the nearest folder holding src/Assets wins.
		for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder != null; folder = folder.Parent) {
			string assets = Path.Combine(folder.FullName, "src", "Assets");
			if (Directory.Exists(assets)) return assets;
		}
		throw new DirectoryNotFoundException("src/Assets was not found above " + AppContext.BaseDirectory);
	}

	public static void RunFrames(int count) {
		// Stops early once the game has asked to quit, so the rest of the frames are not run.
		for (int i = 0; i < count && !PlayerLoop._quitRequested; i++) PlayerLoop.RunFrame();
	}

	/// <summary>
	/// Seconds become a rounded frame count: 2.5 s gives 150 frames, while 0.005 s gives 0.3, which
	/// rounds to 0, so no frame runs.
	/// </summary>
	public static void RunSeconds(float seconds) { RunFrames((int)Math.Round(seconds * 60f)); }

	// Carries out one input line; false once the game is to end.
	public static bool Step(string line, TextWriter output) {
		line = line.Trim();
		// Blank lines and lines starting with # are skipped without running a frame.
		if (line.Length == 0 || line.StartsWith("#")) return true;
		int space = line.IndexOf(' ');
		string command = space < 0 ? line : line.Substring(0, space);
		string argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
		// The command is the first word and the argument is the rest; words drops runs of spaces,
		// so "axis Mouse X  0.5" gives the words Mouse, X and 0.5.
		string[] words = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		switch (command) {
			case "wait": RunSeconds(Number(words[0])); break;
			case "frames": RunFrames(int.Parse(words[0], CultureInfo.InvariantCulture)); break;
			case "key":
				// Input changes take effect at the start of the next frame, so the key reads as
				// down for one frame and as up in the frame after; the whole argument is the key
				// name, in any case ("space" is Space).
				InputDevice.PressKey(Key(argument));
				RunFrames(1);
				InputDevice.ReleaseKey(Key(argument));
				RunFrames(1);
				break;
			case "hold": {
				// a key, or else a virtual button ("Action")
				string name = string.Join(" ", words, 0, words.Length - 1);
				KeyCode key;
				bool isKey = Enum.TryParse(name, true, out key);
				if (isKey) InputDevice.PressKey(key); else InputDevice.PressButton(name);
				RunSeconds(Number(words[words.Length - 1]));
				if (isKey) InputDevice.ReleaseKey(key); else InputDevice.ReleaseButton(name);
				RunFrames(1);
				break;
			}
			case "button":
				InputDevice.PressButton(argument);
				RunFrames(1);
				InputDevice.ReleaseButton(argument);
				RunFrames(1);
				break;
			case "axis":
				// The axis name may contain spaces; its value stays in place until another `axis`
				// line sets it.
				InputDevice.SetAxis(string.Join(" ", words, 0, words.Length - 1), Number(words[words.Length - 1]));
				RunFrames(1);
				break;
			case "type":
				// The two-character sequences \n and \b in the line become a newline and a
				// backspace.
				InputDevice.Type(argument.Replace("\\n", "\n").Replace("\\b", "\b"));
				RunFrames(1);
				break;
			case "tap":
				InputDevice.TouchDown(Point(words));
				RunFrames(1);
				InputDevice.TouchUp();
				RunFrames(1);
				break;
			// `touch`, `move` and `release` let one drag span several lines; `move` moves the
			// finger put down last.
			case "touch": InputDevice.TouchDown(Point(words)); RunFrames(1); break;
			case "move": InputDevice.TouchMove(Point(words)); RunFrames(1); break;
			case "release": InputDevice.TouchUp(); RunFrames(1); break;
			case "click":
				InputDevice.ClickButton(argument);
				// Runs one frame at a time until ClickPending turns false, the 600 frames are used
				// up or the game quits.
				for (int i = 0; i < _clickWaitSeconds * 60f && InputDevice.ClickPending && !PlayerLoop._quitRequested; i++) RunFrames(1);
				if (InputDevice.ClickPending) {
					// Withdraws the click so that a later drawing of that button does not take it.
					InputDevice.ClickButton(null);
					output.WriteLine("(no button \"" + argument + "\" was drawn)");
				}
				break;
			case "joystick":
				// An empty argument leaves no joysticks; otherwise there is one joystick, named by
				// the whole argument.
				InputDevice.SetJoysticks(argument.Length > 0 ? new[] { argument } : new string[0]);
				RunFrames(1);
				break;
			case "screen":
				output.WriteLine("screen:");
				// Only lists what the GUI recorded for its last frame; no frame is run.
				foreach (var drawn in GUI.LastFrame) output.WriteLine("  " + drawn);
				break;
			case "quit": return false;
			default: output.WriteLine("(unknown input line: " + line + ")"); break;
		}
		// True unless the game itself asked to quit during this line's frames.
		return !PlayerLoop._quitRequested;
	}

	/// <summary>
	/// Uses the invariant culture, so "0.5" parses the same on any machine; bad text throws, and
	/// Main reports that line.
	/// </summary>
	static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }
	static Vector2 Point(string[] words) { return new Vector2(Number(words[0]), Number(words[1])); }
	/// <summary>
	/// Unknown names throw, and Main reports the line as bad.
	/// </summary>
	static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

	public static void Quit() {
		// OnApplicationQuit goes out before the prefs are saved, so anything those handlers store
		// is written to the file.
		PlayerLoop.SendToAll("OnApplicationQuit");
		PlayerPrefs.Save();
	}

	public static int Main(string[] args) {
		// Only a `--prefs` that has a value after it counts; if it is given twice, the later one
		// wins.
		for (int i = 0; i + 1 < args.Length; i++) {
			if (args[i] == "--prefs") PlayerPrefs._filePath = args[i + 1];
		}
		BuildScene();
		// One frame runs before the first input line, so the game has run its first frame before
		// any input arrives.
		RunFrames(1);
		string line;
		while (!PlayerLoop._quitRequested && (line = System.Console.In.ReadLine()) != null) {
			try {
				if (!Step(line, System.Console.Out)) break;
			}
			catch (Exception exception) {
				System.Console.Out.WriteLine("(bad input line: " + line + ": " + exception.Message + ")");
			}
		}
		// Runs however the loop ended: on `quit`, on the game quitting or at the end of standard
		// input.
		Quit();
		return 0;
	}
}
