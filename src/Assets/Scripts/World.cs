/*
 * Central MonoBehaviour that holds the game-wide static state and drives the top-level flow
 * between screens. Awake decides the language, builds screen-scaled GUI styles, creates the
 * console and achievements objects and sets quality flags; Start then opens the auth form, and
 * InitializeAndStart later loads the XML settings into the shared dictionaries and initializes
 * each subsystem. Update dispatches per-frame work by _state, turns a press-then-release of the
 * menu button into SwitchOnMainMenu, toggles the console and polls joysticks about once per real
 * second. PauseGame and ResumeGame freeze and restore Time.timeScale and flag every BehaviourBase,
 * and the OS pause callback reuses them. Order matters: _language must be set before SetGuiStyles,
 * the styles before Awake assigns fonts, and _culture and the console before any settings are
 * read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System;

public class World : MonoBehaviour {
	/// <summary>
	/// Values held by _state; Update, the Switch methods and the pause callbacks branch on it.
	/// </summary>
	public enum States { AUTH_FORM = 0, START = 1, MOVIE = 2, DISCLAIMER = 3, HEADPHONES = 4, MAIN_MENU = 5, NEW_GAME = 6, HOUSE = 7, FOREST = 8, CORRIDOR = 9, SCREEN_DARKEN = 10, TIMELINE = 11, DREAM = 12, DIARY = 13, DAWN = 14, CHANGE_LEVEL = 15 };
	public enum Styles { LABELS = 0, MENU = 1, MENU_JOYSTICK = 2, TREE_PLEDGERS = 3, CREDITS = 4, CREDITS_TREE_NAME = 5, CREDITS_TREE = 6, CONSOLE_BOX = 7, CONSOLE_TEXT = 8, DISCLAIMER = 9, SUBTITLES = 10, TUTORIAL = 11, DIARY = 12 };
	
	/// <summary>
	/// Scales a GUIStyle's font from a size designed for a 900 px tall screen: divider = 900 /
	/// originalSize and fontSize = round(Screen.height / divider). For example, originalSize 50
	/// gives divider 18, so a 1080 px screen gets 1080 / 18 = 60 px.
	/// </summary>
	public struct StyleStruct {
		const float originalScreenHeight = 900.0f;
		public GUIStyle style;
		public GUIStyle outlineStyle;
		public float originalSize;
		public float divider;
		
		public StyleStruct(GUIStyle styleNew, float originalSizeNew, GUIStyle outlineStyleNew = null) {
			this.style = styleNew;
			this.outlineStyle = outlineStyleNew;
			this.originalSize = originalSizeNew;
			// A design size of 0 leaves divider at 0 and skips RecalcSize, which would otherwise
			// divide by zero; such styles keep the font size set in the skin.
			if (this.originalSize != 0.0f) {
				this.divider = StyleStruct.originalScreenHeight / this.originalSize;
				this.RecalcSize();
			}
			else {
				this.divider = 0.0f;
			}
		}
		
		public void RecalcSize() {
			// Reads the current Screen.height, so it must be called again after a resolution
			// change; the outline style copies the size so text and outline stay the same height.
			this.style.fontSize = Mathf.RoundToInt(Screen.height / this.divider);
			if (this.outlineStyle != null) {
				this.outlineStyle.fontSize = this.style.fontSize;
			}
		}
	}
	
	/// <summary>
	/// _developer skips the log callback, keeps the cursor visible and goes straight to the main
	/// menu from START.
	/// </summary>
	public static bool _developer = false;
	public static bool _developmentBuild = false;
	public static bool _showConsoleHints = false;
	public static bool _notForDistributionMessage = false;
	/// <summary>
	/// When true, Awake selects simplified shaders and UpdateStart leads to the headphones screen
	/// instead of the start movies.
	/// </summary>
	public static bool _mobile = true;
	public static bool _creditsEnabled = true;
	/// <summary>
	/// When false, SetGuiStyles colours the menu text red instead of white.
	/// </summary>
	public static bool _houseTexturesEnabled = true;
	public static string _gameVersion = "1";
	public static string _saveVersion = "1";
	/// <summary>
	/// Interval, in real seconds, between joystick polls in Update.
	/// </summary>
	const float _joystickCheckTimeConst = 1.0f;
	
	/// <summary>
	/// Holds "settings" and "hero" merged into one dictionary, together with whatever their include
	/// entries bring in.
	/// </summary>
	public static Dictionary<string, string> _settings;
	public static Dictionary<string, string> _strings;
	/// <summary>
	/// Timeline values are parsed to int with the en-US culture when the game is initialized.
	/// </summary>
	public static Dictionary<string, int> _timeline;
	public static CultureInfo _culture;
	public GUISkin _guiSkin;
	public static Dictionary<Styles, StyleStruct> _styles;
	public static string _language;
	public static string _resourcesLanguage;
	public static bool _consoleEnabled;
	/// <summary>
	/// Starts at AUTH_FORM because Start opens the auth form before anything else runs.
	/// </summary>
	public static World.States _state = States.AUTH_FORM;
	/// <summary>
	/// Time scale saved when the OS pauses the app, and passed back to ResumeGame when it returns.
	/// </summary>
	public static float _applicationPrevTimeScale;
	/// <summary>
	/// Time scale saved by PauseGame and restored by ResumeGame when no explicit value is given.
	/// </summary>
	public static float _gamePrevTimeScale;
	/// <summary>
	/// Real time is used so that the joystick countdown keeps running while Time.timeScale is 0.
	/// </summary>
	private static float _prevRealtimeSinceStartup;
	private static float _joystickCheckTime;
	public static bool _joystickConnected = false;
	public static bool _buttonsEnabled = false;
	public static bool _gamePaused = false;
	public static bool _gameInputEnabled = true;
	public static bool _gameStarted = false;
	public static bool _gameOver = false;
	public static bool _gameWin = false;
	/// <summary>
	/// Makes the START and NEW_GAME states wait one Update before acting.
	/// </summary>
	static bool _skipFrame;
	static int _skippedFramesCount;
	public static GameObject _touchPadObject;
	public static GameObject _mobileControlsObject;
	public static Texture2D _cursor;
	/// <summary>
	/// Set when the menu button goes down; the menu opens only on the following release.
	/// </summary>
	public static bool _waitForButtonUp = false;
	public static Achievements _achievements = null;
	private static GameObject _consoleObject;
	public static GameObject _heroObject;
	private static GameObject _steamObject;
	public static GameCamera _gameCamera;
	public static Console _console;
	public static Hero _hero;
	
	/// <summary>
	/// Quaternion products apply the right operand first, so a vector is turned 270 degrees about X
	/// and then 180 degrees about Y.
	/// </summary>
	public static Quaternion _modelRotation = Quaternion.AngleAxis(180, new Vector3(0, 1, 0)) * Quaternion.AngleAxis(270, new Vector3(1, 0, 0));
	/// <summary>
	/// Roughly (0.094, 0.094, 0.133), a dim bluish grey.
	/// </summary>
	public static Color _defaultAmbientLight = new Color(24.0f / 255.0f, 24.0f / 255.0f, 34.0f / 255.0f);
	public static bool _halfResourcesTextures = false;
	public static bool _crossFadeAnimation = true;
	public static bool _simplifiedShaders = false;
	public static bool _weakSystem = false;
	
	public static void InitSocialPlatform() {
		GooglePlayServices.Initialize();
	}
	
	/// <summary>
	/// With increment false the achievement is set directly; with true the incremental call is used
	/// instead.
	/// </summary>
	public static void SetAchievement(string name, double progress = 100.0, bool increment = false) {
		if (!increment) {
			GooglePlayServices.SetAchievement(name);
		} else {
			GooglePlayServices.SetIncAchievement(name);
		}
	}
	
	void Awake() {
		Application.targetFrameRate = 60;
		
		try {
			try {
				// A stored Language preference wins; otherwise the device language is mapped to a
				// code, and any language not listed stays "EN".
				if (PlayerPrefs.HasKey("Language")) {
					World._language = PlayerPrefs.GetString("Language");
				}
				else {
					World._language = "EN";
					switch (World.GetApplicationSystemLanguage()) {
						case SystemLanguage.Russian:
							World._language = "RU";
							break;
							
						case SystemLanguage.Japanese:
							World._language = "JP";
							break;
							
						case SystemLanguage.Polish:
							World._language = "PL";
							break;
							
						case SystemLanguage.German:
							World._language = "GE";
							break;
					}
				}
			}
			catch (System.Exception exception) {
				Debug.Log("EXCEPTION: an error occured while trying to read 'Language' setting.");
				Debug.Log(exception.Message);
				World._language = "EN";
			}
			
			// Expansion files are checked only on Android builds that are neither developer nor
			// development builds, and FetchOBB runs when either the main or the patch path is
			// missing.
			if (Application.platform == RuntimePlatform.Android && !World._developer && !World._developmentBuild) {
				string expansionFilePath = GooglePlayDownloader.GetExpansionFilePath();
				if (expansionFilePath == null) {
					Debug.Log("External storage is not available!");
				}
				else {
					string mainPath = GooglePlayDownloader.GetMainOBBPath(expansionFilePath);
					string patchPath = GooglePlayDownloader.GetPatchOBBPath(expansionFilePath);
					if (mainPath == null || patchPath == null) {
						GooglePlayDownloader.FetchOBB();
					}
				}
			}
			
			// Both saved scales start at 1 so that a resume before any pause restores normal
			// speed.
			World._applicationPrevTimeScale = World._gamePrevTimeScale = 1.0f;
			// Must run before the font assignments below, which index _styles, and after _language
			// is set, because the JP branch picks different styles.
			this.SetGuiStyles();
			Console.OpenLogFileForWriting();
			World._consoleObject = new GameObject("Console");
			World._console = World._consoleObject.AddComponent<Console>();
			World._console.AddLog("Application started.");
			// Outside developer mode every Unity log message is copied into the console through
			// HandleLog.
			if (!World._developer) {
				Application.RegisterLogCallback(HandleLog);
			}
			if (World._developmentBuild) {
				World._consoleEnabled = true;
			}
			else {
				try {
					// Only the presence of the key matters; its value is never read.
					if (PlayerPrefs.HasKey("Console")) {
						World._consoleEnabled = true;
					}
					else {
						World._consoleEnabled = false;
					}
				}
				catch (System.Exception exception) {
					World._console.AddLog("EXCEPTION: an error occured while trying to read 'Console' setting.");
					World._console.AddLog(exception.Message);
					World._consoleEnabled = false;
				}
			}
			World._console.ShowLastCommands(World._consoleEnabled);
			World.InitSocialPlatform();
			World._steamObject = new GameObject("Steam");
			World._achievements = World._steamObject.AddComponent<Achievements>();
			
			// JP uses EN resources and keeps the fonts of its own JP styles; RU and every other
			// language load a font into the subtitle, outline, menu and disclaimer styles.
			if (World._language == "JP") {
				World._resourcesLanguage = "EN";
			}
			else {
				if (World._language == "RU") {
					World._resourcesLanguage = "RU";
					
					var font = Resources.Load("Fonts/IrinaCTT") as Font;
					// The dictionary indexer returns a copy of the struct, but style and
					// outlineStyle are GUIStyle references, so setting the font changes the shared
					// style object.
					World._styles[Styles.SUBTITLES].outlineStyle.font = font;
					World._styles[Styles.SUBTITLES].style.font = font;
					World._styles[Styles.MENU].style.font = font;
					World._styles[Styles.DISCLAIMER].style.font = font;
				}
				else {
					World._resourcesLanguage = "EN";
					
					var font = Resources.Load("Fonts/KGLoveSomebody") as Font;
					World._styles[Styles.SUBTITLES].outlineStyle.font = font;
					World._styles[Styles.SUBTITLES].style.font = font;
					World._styles[Styles.MENU].style.font = font;
					World._styles[Styles.DISCLAIMER].style.font = font;
				}
			}
			World._console.AddLog("Current language = " + World._language + ".");
			
			// Requires a main camera that carries a GameCamera component.
			World._gameCamera = Camera.main.GetComponent<GameCamera>();
			if (Application.platform == RuntimePlatform.LinuxPlayer) {
				Screen.fullScreen = true;
			}
			// A fixed en-US culture makes the numbers in the settings files parse the same way on
			// every device locale.
			World._culture = new CultureInfo("en-US");
			
			World._buttonsEnabled = false;
			World._halfResourcesTextures = false;
			World._crossFadeAnimation = true;
			World._simplifiedShaders = false;
			World._weakSystem = false;
			if (World._mobile) {
				World._simplifiedShaders = true;
			}
			// Below 500 MB of system memory, both half-size textures and the weak-system flag are
			// turned on.
			if (SystemInfo.systemMemorySize < 500) {
				World._halfResourcesTextures = World._weakSystem = true;
			}
			
			// Loads the key that ReadSettings later needs to decrypt files beginning with "<xml>".
			Encryption.ReadResourcesKey();
		}
		catch (System.Exception exception) {
			// Any failure during startup is logged and the application quits.
			Debug.Log("EXCEPTION: an error occured while trying to run the application.");
			Debug.Log(exception.Message);
			Application.Quit();
		}
	}
	
	//only for Android
	static SystemLanguage GetApplicationSystemLanguage() {
		// Asks the Java default locale for its language name written in US English, such as
		// "German", and parses that name into SystemLanguage; a name with no matching enum member
		// falls back to English.
		AndroidJavaClass localeClass = new AndroidJavaClass("java/util/Locale");
		AndroidJavaObject defaultLocale = localeClass.CallStatic<AndroidJavaObject>("getDefault", new object[0]);
		AndroidJavaObject usLocale = localeClass.GetStatic<AndroidJavaObject>("US");
		string displayLanguage = defaultLocale.Call<string>("getDisplayLanguage", new object[] { usLocale });
		SystemLanguage result;
		try {
			result = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), displayLanguage);
		}
		catch {
			result = SystemLanguage.English;
		}
		return result;
	}
	
	/// <summary>
	/// Joins the log type, message and stack trace with CRLF into one console entry.
	/// </summary>
	void HandleLog(string logString, string stackTrace, LogType type) {
		World._console.AddLog(type.ToString() + "\r\n" + logString + "\r\n" + stackTrace + "\r\n");
	}
	
	/// <summary>
	/// Acts only on transitions: the first poll that finds a joystick name marks it connected and
	/// the first poll that finds none marks it disconnected, rerunning Tutorial.Initialize each
	/// time.
	/// </summary>
	void CheckForControllers() {
		string[] joystickNames = Input.GetJoystickNames();
		if (!World._joystickConnected && joystickNames.Length > 0) {
			World._joystickConnected = true;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			Tutorial.Initialize();
			World._console.AddLog("Joystic connected.");
		}
		else if (World._joystickConnected && joystickNames.Length == 0) {
			World._joystickConnected = false;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			Tutorial.Initialize();
			World._console.AddLog("Joystic disconnected.");
		}
	}

	/// <summary>
	/// Rebuilds the whole style table from the skin; in the JP branch the DISCLAIMER, MENU and
	/// MENU_JOYSTICK entries built first are replaced by JP-specific styles.
	/// </summary>
	void SetGuiStyles() {
		World._styles = new Dictionary<Styles, StyleStruct>();
		World._styles[Styles.LABELS] = new StyleStruct(this._guiSkin.GetStyle("labels"), 20.0f);
		World._styles[Styles.CONSOLE_BOX] = new StyleStruct(this._guiSkin.GetStyle("console_box"), 0.0f);
		World._styles[Styles.CONSOLE_TEXT] = new StyleStruct(this._guiSkin.GetStyle("console_text"), 0.0f);
		World._styles[Styles.DISCLAIMER] = new StyleStruct(this._guiSkin.GetStyle("disclaimer"), 25.0f);
		World._styles[Styles.MENU] = new StyleStruct(this._guiSkin.GetStyle("menu"), 50.0f);
		World._styles[Styles.MENU_JOYSTICK] = new StyleStruct(this._guiSkin.GetStyle("menu_joystick"), 50.0f);
		World._styles[Styles.TREE_PLEDGERS] = new StyleStruct(this._guiSkin.GetStyle("tree_pledgers"), 40.0f);
		World._styles[Styles.CREDITS] = new StyleStruct(this._guiSkin.GetStyle("credits"), 50.0f);
		World._styles[Styles.CREDITS_TREE_NAME] = new StyleStruct(this._guiSkin.GetStyle("credits_tree_name"), 76.0f);
		World._styles[Styles.CREDITS_TREE] = new StyleStruct(this._guiSkin.GetStyle("credits_tree"), 62.0f);
		if (!World._houseTexturesEnabled) {
			World._styles[Styles.MENU].style.normal.textColor = Color.red;
			World._styles[Styles.MENU_JOYSTICK].style.normal.textColor = Color.red;
		}
		else {
			World._styles[Styles.MENU].style.normal.textColor = Color.white;
			World._styles[Styles.MENU_JOYSTICK].style.normal.textColor = Color.white;
		}
		
		// Raises the subtitle size until the text is at least 1.8 mm tall. For example, with a 480
		// px screen at 320 dpi, 25 * 480 / 900 = 13.3 px, or 13.3 / 320 * 2.54 = 0.106 cm, so the
		// size becomes 25 * 0.18 / 0.106 = about 42.5, which gives round(480 / (900 / 42.5)) = 23
		// px. A dpi of 0 means unknown, and the size then stays 25.
		float subtitleSize = 25.0f;
		if (Screen.dpi != 0.0f) {
			//pixels in 25 DP
			float pixels = subtitleSize * Screen.height / 900.0f;
			//height in cm
			float height = pixels / Screen.dpi * 2.54f;
			//height must be at least 1.8 mm
			if (height < 0.18f) {
				subtitleSize *= 0.18f / height;
			}
		}
		
		// Japanese subtitles and tutorial text use 1.5 times the subtitle size.
		if (World._language == "JP") {
			World._styles[Styles.SUBTITLES] = new StyleStruct(this._guiSkin.GetStyle("subtitles_jp"), 1.5f * subtitleSize, outlineStyleNew: this._guiSkin.GetStyle("subtitles_outline_jp"));
			World._styles[Styles.TUTORIAL] = new StyleStruct(this._guiSkin.GetStyle("tutorial_jp"), 1.5f * subtitleSize, outlineStyleNew: this._guiSkin.GetStyle("tutorial_outline_jp"));
			World._styles[Styles.DIARY] = new StyleStruct(this._guiSkin.GetStyle("diary_jp"), 45.0f);
			World._styles[Styles.DISCLAIMER] = new StyleStruct(this._guiSkin.GetStyle("disclaimer_jp"), 38.4f);
			World._styles[Styles.MENU] = new StyleStruct(this._guiSkin.GetStyle("menu_jp"), 50.0f);
			World._styles[Styles.MENU_JOYSTICK] = new StyleStruct(this._guiSkin.GetStyle("menu_joystick_jp"), 50.0f);
		}
		else {
			World._styles[Styles.SUBTITLES] = new StyleStruct(this._guiSkin.GetStyle("subtitles"), subtitleSize, outlineStyleNew: this._guiSkin.GetStyle("subtitles_outline"));
			World._styles[Styles.TUTORIAL] = new StyleStruct(this._guiSkin.GetStyle("tutorial"), subtitleSize, outlineStyleNew: this._guiSkin.GetStyle("tutorial_outline"));
			World._styles[Styles.DIARY] = new StyleStruct(this._guiSkin.GetStyle("diary"), 66.0f);
		}
	}
	
	/// <summary>
	/// Sets START and arms the skipped frame, then reads the settings before any subsystem
	/// initializer runs. Any exception is logged to the console and the application quits.
	/// </summary>
	public static void InitializeAndStart() {
		try {
			World._state = States.START;
			World._joystickCheckTime = _joystickCheckTimeConst;
			World._skipFrame = true;
			World._settings = new Dictionary<string, string>();
			World.ReadSettings("settings", World._settings);
			World.ReadSettings("hero", World._settings);
			World._strings = new Dictionary<string, string>();
			World.ReadSettings("strings", World._strings);
			
			var timelineTemp = new Dictionary<string, string>();
			World.ReadSettings("timeline", timelineTemp);
			World._timeline = new Dictionary<string, int>();
			foreach (var timelinePair in timelineTemp) {
				// Parsing with _culture requires Awake to have run first; a non-numeric value
				// throws and ends up in the catch below.
				World._timeline[timelinePair.Key] = System.Convert.ToInt32(timelinePair.Value, World._culture);
			}

			MainMenu.Initialize();

			TimeEvent.ReadSettings();
			Tutorial.Initialize();
			Sounds.Initialize();
			RoomCommon.ReadRoomsSettings();
			House.Initialize();
			Lightning.Initialize();
			ScreenDarken.Initialize();
			Timeline.Initialize();
			Buka.Initialize();
			EnemyCommon.Initialize();
			PoltergeistCommon.Initialize();
			Corridor.Initialize();
			Forest.Initialize();
			Movie.Initialize();

			// A value of -1 leaves Time.captureFramerate as it is; any other value fixes the frame
			// rate used for capture.
			int captureFramerateValue = System.Convert.ToInt32(World.GetSetting(World._settings, "captureFramerate", string.Empty, "-1"), World._culture);
			if (captureFramerateValue != -1) {
				Time.captureFramerate = captureFramerateValue;
			}
			if (!World._developer) {
				Screen.showCursor = false;
			}
		}
		catch (System.Exception exception) {
			World._console.AddLog("EXCEPTION: an error occured while trying to initialize properties and start the game.");
			World._console.AddLog(exception.Message);
			Application.Quit();
		}
	}
	
	/// <summary>
	/// Reads a loose file under dataPath/Settings when it exists and this is a development build or
	/// one of the listed files; otherwise it reads a Resources TextAsset. Returns false when the
	/// asset is missing or any step throws, and true after parsing and merging.
	/// </summary>
	public static bool ReadSettings(string xmlFile, Dictionary<string, string> settings, string language = "",
		bool readAttributes = false) {
		World._console.AddLog("Read settings from file '" + xmlFile + ".xml'.");
		try {
			string path = Application.dataPath + "/Settings/" + xmlFile + ".xml";
			string xmlText;
			if ((World._developmentBuild || xmlFile == "strings" || xmlFile == "subtitles" || xmlFile == "authform") &&
				File.Exists(path)) {
				xmlText = File.ReadAllText(path);
			}
			else {
				TextAsset xmlFileText = Resources.Load("Settings/" + xmlFile) as TextAsset;
				if (xmlFileText == null) {
					World._console.AddLog("File '" + xmlFile + "' does not exist.");
					return false;
				}
				xmlText = xmlFileText.text;
			}
			string document;
			// Text beginning with "<xml>" is XOR-decrypted with the resources key; any other text
			// is parsed as it is.
			if (xmlText.StartsWith("<xml>")) {
				document = Encryption.DecryptXorXml(xmlText, Encryption._resourcesKeyBytes);
			}
			else {
				document = xmlText;
			}

			var xmlDocument = new XmlDocument();
			// With no resolver, external references in the document are not fetched.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(document);
			Parsing.ParseSettingsXml(settings, xmlDocument.ChildNodes, language, readAttributes);
			// "include" holds comma-separated file names. Each one is read with the default
			// language and attributes off, then merged so that existing keys win. For example,
			// with include="a,b", a key present in the file and in a keeps the file's value, and a
			// key in both a and b keeps a's value.
			if (settings.ContainsKey("include")) {
				string[] includeFiles = settings["include"].Split(new char[] { ',' });
				foreach (var includeFile in includeFiles) {
					var parentSettings = new Dictionary<string, string>();
					World.ReadSettings(includeFile, parentSettings);
					World.AddParentSettings(settings, parentSettings);
				}
			}
			return true;
		}
		catch (System.Exception exception) {
			World._console.AddLog("EXCEPTION: an error occured while trying to read settings from file '" + xmlFile + "'.");
			World._console.AddLog(exception.Message);
		}
		return false;
	}
	
	/// <summary>
	/// Works like ReadSettings, but loose files are used only in development builds and parsing
	/// goes through ParseEmbeddedSettingsXml.
	/// </summary>
	public static bool ReadEmbeddedSettings(string xmlFile, Dictionary<string, string> settings, string language = "",
		bool readAttributes = false, bool useIndex = false) {
		World._console.AddLog("Read settings from file '" + xmlFile + ".xml'.");
		try {
			string path = Application.dataPath + "/Settings/" + xmlFile + ".xml";
			string xmlText;
			if (World._developmentBuild && File.Exists(path)) {
				xmlText = File.ReadAllText(path);
			}
			else {
				TextAsset xmlFileText = Resources.Load("Settings/" + xmlFile) as TextAsset;
				if (xmlFileText == null) {
					World._console.AddLog("File '" + xmlFile + "' does not exist.");
					return false;
				}
				xmlText = xmlFileText.text;
			}
			string document;
			if (xmlText.StartsWith("<xml>")) {
				document = Encryption.DecryptXorXml(xmlText, Encryption._resourcesKeyBytes);
			}
			else {
				document = xmlText;
			}

			var xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(document);
			// Resets the shared parse index so that numbering with useIndex restarts for each
			// file.
			Parsing._index = 0;
			Parsing.ParseEmbeddedSettingsXml(settings, xmlDocument.ChildNodes, language, readAttributes, useIndex);
			if (settings.ContainsKey("include")) {
				string[] includeFiles = settings["include"].Split(new char[] { ',' });
				foreach (var includeFile in includeFiles) {
					var parentSettings = new Dictionary<string, string>();
					World.ReadEmbeddedSettings(includeFile, parentSettings);
					World.AddParentSettings(settings, parentSettings);
				}
			}
			return true;
		}
		catch (System.Exception exception) {
			World._console.AddLog("EXCEPTION: an error occured while trying to read settings from file '" + xmlFile + "'.");
			World._console.AddLog(exception.Message);
		}
		return false;
	}
	
	/// <summary>
	/// Copies only the keys that the child lacks, so the child's values always take precedence over
	/// the parent's.
	/// </summary>
	static void AddParentSettings(Dictionary<string, string> child, Dictionary<string, string> parent) {
		foreach (var keyValuePair in parent) {
			if (!child.ContainsKey(keyValuePair.Key)) {
				child[keyValuePair.Key] = keyValuePair.Value;
			}
		}
	}
	
	/// <summary>
	/// Looks up settingName first, then defaultSettingName, then returns defaultValue. For example,
	/// GetSetting(s, "menuSeason", "", "spring") returns "spring" when neither key is present.
	/// </summary>
	public static string GetSetting(Dictionary<string, string> settings, string settingName, string defaultSettingName = "", string defaultValue = "") {
		if (settings.ContainsKey(settingName)) {
			return settings[settingName];
		}
		else if (settings.ContainsKey(defaultSettingName)) {
			return settings[defaultSettingName];
		}
		return defaultValue;
	}
	
	public static void SwitchOnDisclaimer() {
		World._state = States.DISCLAIMER;
		// The disclaimer resource is chosen by language, for example "disclaimer_RU".
		Disclaimer.Run("disclaimer_" + World._language);
	}
	
	public static void SwitchOnHeadPhones() {
		World._state = World.States.HEADPHONES;
		HeadPhones.Run();
	}
	
	/// <summary>
	/// Destroys any existing menu object first. During the forest credits it clears the game flags
	/// and darkens the screen to the menu instead. Otherwise MainMenu.Run receives the previous
	/// state before _state becomes MAIN_MENU.
	/// </summary>
	public static void SwitchOnMainMenu() {
		UnityEngine.Object.Destroy(MainMenu._mainMenuObject);
		if (World._state == States.FOREST && Forest._credits) {
			World._gameStarted = World._gameWin = World._gameOver = false;
			ScreenDarken.Run(ScreenDarken.Actions.MAIN_MENU);
		}
		else {
			MainMenu.Run(World._state);
			if (!World._gameOver && !World._gameWin) {
				if (!World._gameStarted) {
					World._gameInputEnabled = false;
					// Before a game starts, the menu backdrop is a house environment in the season
					// given by menuSeason, defaulting to "spring".
					House._season = World.GetSetting(World._settings, "menuSeason", string.Empty, "spring");
					House.CreateEnvironmentObject(House._season);
					World._gameCamera.SwitchOnStartMenu();
				}
				else {
					if (Hero._speaking) {
						World._gameCamera._cameraPaused = true;
					}
					World.PauseGame();
				}
			}
			World._state = States.MAIN_MENU;
		}
	}
	
	/// <summary>
	/// The guard keeps a repeated pause from saving the already-zero scale. For example, pausing at
	/// scale 0.5 saves 0.5 and sets 0, and a second call leaves 0.5 saved. Any light repair or door
	/// opening by the hero is broken off. The dream pause and the audio mute sit outside the guard,
	/// so they apply on every call, and muteAudio false leaves sounds playing.
	/// </summary>
	public static void PauseGame(bool muteAudio = true) {
		World._console.AddLog("Pause game.");
		if (!World._gamePaused) {
			World._gamePrevTimeScale = Time.timeScale;
			World._gamePaused = true;
			Time.timeScale = 0.0f;
			Input.ResetInputAxes();
			World._gameInputEnabled = false;
			if (World._hero != null) {
				if (World._hero._repairingLight) {
					World._hero.BreakRepairingLight();
				}
				if (World._hero._openingDoor != -1) {
					World._hero.BreakOpeningDoor(true);
				}
			}
			var allObjects = FindObjectsOfType(typeof(BehaviourBase)) as BehaviourBase[];
			foreach (var behaviour in allObjects) behaviour._paused = true;
		}
		if (World._state == World.States.DREAM) {
			Dream._dreamScript._paused = true;
		}
		if (World._gameStarted && muteAudio) {
			Sounds.PauseAllAudioSources();
		}
	}
	
	/// <summary>
	/// While the console is open, the saved scale is only handed to the console. While the hero
	/// speaks and no scale is given, only the camera resumes and the game stays paused. -1 means
	/// restore _gamePrevTimeScale.
	/// </summary>
	public static void ResumeGame(float prevTimeScale = -1) {
		World._console.AddLog("Resume game.");
		if (World._console._consoleRunning) {
			World._console._prevTimeScale = World._gamePrevTimeScale;
			return;
		}
		if (Hero._speaking && prevTimeScale == -1) {
			World._gameCamera._cameraPaused = false;
			if (World._hero != null) {
				World._hero._prevRealtimeSinceStartup = Time.realtimeSinceStartup;
			}
			return;
		}
		if (prevTimeScale == -1) {
			Time.timeScale = World._gamePrevTimeScale;
		}
		else {
			Time.timeScale = prevTimeScale;
		}
		// Behaviours, input and audio resume only when the resulting scale is exactly 1. Resuming
		// to 0.5 sets the scale but leaves _gamePaused true.
		if (Time.timeScale == 1.0f && World._gamePaused) {
			World._gamePaused = false;
			var allObjects = FindObjectsOfType(typeof(BehaviourBase)) as BehaviourBase[];
			foreach (var behaviour in allObjects) behaviour._paused = false;
			World._gameInputEnabled = true;
			Sounds.PlayAllAudioSources();
		}
		// Restamps every realtime baseline to the current moment once time is running again.
		World._gameCamera._prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		Sounds._prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		if (World._hero != null) {
			World._hero._prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		}
		if (World._state == World.States.HOUSE) {
			House._prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		}
		else if (World._state == World.States.DREAM) {
			Dream._dreamScript._paused = false;
			Dream._dreamScript._prevRealtimeSinceStartup = Time.realtimeSinceStartup;
			Sounds.PlayAllAudioSources();
		}
	}
	
	public static void CreateHeroObject() {
		// Instantiates the prefab at the origin, turned 180 degrees about Y, and attaches a new
		// Hero component that becomes _hero.
		World._heroObject = Instantiate(Resources.Load("Personage/Hero/HeroPrefab"), new Vector3(0.0f, 0.0f, 0.0f), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
		World._heroObject.name = "Hero";
		World._hero = World._heroObject.AddComponent<Hero>();
	}
	
	void Start() {
		// Sets the baseline for the first real-time delta in Update.
		World._prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		AuthForm.Run();
	}
	
	/// <summary>
	/// Level updates run only in a started, unpaused game, while the forest credits update even
	/// when paused. Joystick polling counts down in real time, so it keeps working at time scale 0.
	/// </summary>
	void Update() {
		if (!World._gamePaused && World._gameStarted) {
			if (World._state == World.States.HOUSE) {
				House.Update();
			}
			if (World._state == World.States.CORRIDOR) {
				Corridor.Update();
			}
			if (World._state == World.States.FOREST) {
				Forest.Update();
			}
		}
		if (World._state == World.States.FOREST && Forest._credits) {
			Forest.Update();
		}
		// The menu button is ignored in the menu, during screen darkening and in dreams, and
		// otherwise counts only while input is enabled or the hero is speaking.
		if (World._state != World.States.MAIN_MENU && World._state != World.States.SCREEN_DARKEN && World._state != World.States.DREAM && (World._gameInputEnabled || Hero._speaking)) {
			if (World._waitForButtonUp) {
				if (Input.GetButtonUp("Main Menu")) {
					World._waitForButtonUp = false;
					World.SwitchOnMainMenu();
				}
			}
			else if (Input.GetButtonDown("Main Menu")) {
				World._waitForButtonUp = true;
			}
		}
		if (World._state == World.States.START) {
			this.UpdateStart();
		}
		if (World._state == World.States.NEW_GAME) {
			this.UpdateNewGame();
		}
		if (World._state == World.States.DAWN) {
			House.UpdateDawn();
		}
		if (World._state == World.States.CHANGE_LEVEL) {
			House.UpdateChangeLevel();
		}
		if (World._consoleEnabled && Input.GetKeyDown(KeyCode.Tab)) {
			World._console.ToggleConsole();
		}
		var realtimeDelta = Time.realtimeSinceStartup - World._prevRealtimeSinceStartup;
		World._prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		// Every poll resets the countdown to the full second rather than carrying the overshoot
		// over.
		World._joystickCheckTime -= realtimeDelta;
		if (World._joystickCheckTime <= 0f) {
			World._joystickCheckTime = _joystickCheckTimeConst;
			this.CheckForControllers();
		}
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	
	void OnGUI() {
		if (World._notForDistributionMessage) {
			// A lower depth draws on top of other OnGUI layers; the label sits 305 px from the
			// right and 40 px from the bottom, with a height equal to the console font size.
			GUI.depth = -2;
			GUI.Label(new Rect(Screen.width - 305, Screen.height - 40, Screen.width, World._styles[Styles.CONSOLE_TEXT].style.fontSize), "Development build. Not for distribution.", World._styles[Styles.CONSOLE_TEXT].style);
		}
	}
	
	/// <summary>
	/// Tears down the level objects and resets every subsystem to level 1. Destroy takes effect at
	/// the end of the frame, so the skipped frame lets it finish before UpdateNewGame calls
	/// SwitchOnHouse.
	/// </summary>
	public static void SwitchOnNewGame() {
		World._console.AddLog("NEW GAME started.");
		UnityEngine.Object.Destroy(Forest._forestObject);
		UnityEngine.Object.Destroy(Corridor._corridorObject);
		House.DestroyHouseObjects(false);
		World._skipFrame = true;
		House._level = 1;
		House.ResetOnNewGame();
		TimeEvent.ResetOnNewGame();
		Diary.ResetOnNewGame();
		EnemyCommon.ResetOnNewGame();
		Buka.ResetOnNewGame();
		Timeline.ResetOnNewGame();
		Corridor.ResetOnNewGame();
		Forest.ResetOnNewGame();
		Dream.ResetOnNewGame();
		World._state = World.States.NEW_GAME;
	}
	
	void UpdateNewGame() {
		if (World._skipFrame) {
			World._skipFrame = false;
			return;
		}
		House.SwitchOnHouse();
	}
	
	/// <summary>
	/// After the skipped frame, developers go to the menu, desktop builds play the start movies and
	/// mobile builds darken to the headphones screen.
	/// </summary>
	void UpdateStart() {
		if (World._skipFrame) {
			World._skipFrame = false;
			return;
		}
		if (World._developer) {
			World.SwitchOnMainMenu();
		}
		else if (!World._mobile) {
			Movie.PlayStartScenes();
		}
		else {
			ScreenDarken.Run(ScreenDarken.Actions.HEADPHONES);
		}
	}
	
	public static void CreateMobileControlType() {
		// Removes the previous controls object so that repeated calls do not pile up touch pads;
		// the hero and camera are told about the new controls only if they exist.
		UnityEngine.Object.Destroy(World._mobileControlsObject);
		World._mobileControlsObject = new GameObject("MobileControls");
		Transform mobileControlsTr = World._mobileControlsObject.transform;
		World._touchPadObject = new GameObject("TouchPadObject");
		World._touchPadObject.transform.parent = mobileControlsTr;
		World._touchPadObject.AddComponent<TouchControl>();
		if (World._hero != null) {
			World._hero.AssignMobileControlProperty();
		}
		if (World._gameCamera != null) {
			World._gameCamera.AssignMobileControlProperty();
		}
		Forest.AssignMobileControlProperty();
	}
	
	public static void DestroyGameObjects(bool restartLevel) {
		UnityEngine.Object.Destroy(Forest._forestObject);
		UnityEngine.Object.Destroy(Corridor._corridorObject);
		// When a house exists, its own teardown handles the cleanup; otherwise sounds and unused
		// assets are unloaded here.
		if (House._houseObject != null) {
			House.DestroyHouseObjects(restartLevel);
		}
		else {
			Sounds.UnloadSounds();
			Resources.UnloadUnusedAssets();
		}
	}
	
	void OnApplicationPause(bool pauseStatus) {
		World._console.AddLog("Message OnApplicationPause sent. Pause status is " + pauseStatus.ToString(World._culture));
		// In a dream only the dream script and audio are toggled, and the time scale is left
		// alone.
		if (World._state == World.States.DREAM) {
			if (pauseStatus) {
				Dream._dreamScript._paused = true;
				Sounds.PauseAllAudioSources();
			}
			else {
				Dream._dreamScript._paused = false;
				Sounds.PlayAllAudioSources();
			}
		}
		else if (pauseStatus) {
			// Saves the scale before PauseGame sets it to 0. If the game was already paused, 0 is
			// saved, and ResumeGame(0) then keeps it paused when the app returns. Passing an
			// explicit scale also skips the hero-speaking early return.
			World._applicationPrevTimeScale = Time.timeScale;
			World.PauseGame();
		}
		else {
			World.ResumeGame(World._applicationPrevTimeScale);
		}
	}
	
	void OnApplicationQuit() {
		// The log writer is closed here only on the Windows player.
		if (Application.platform == RuntimePlatform.WindowsPlayer && Console._logStreamWriter != null) {
			Console._logStreamWriter.Close();
		}
	}
}
