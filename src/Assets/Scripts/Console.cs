/*
 * Runs an in-game text console for a Unity scene: it collects typed characters, keeps a scrollable
 * log and a command history, and draws both with IMGUI. Update reads keyboard input and ends a
 * line on Return by passing it to AddLog with the command flag set. AddLog stores the text and
 * writes it to the Unity log or a file. For commands it then calls ParseCommand, which splits the
 * line and hands it to ProcessCommand to run game actions. OnGUI draws the open console, and can
 * also draw a short overlay of the newest log lines that fade out after a few seconds. Toggling
 * the console pauses and resumes the game around it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// Shared state is split between instance fields, used per frame, and the static log writer, which
/// can be opened before any instance exists.
/// </summary>
public class Console: MonoBehaviour
{
	#region CONSTANTS

	/// <summary>
	/// Left margin in pixels for every label drawn by OnGUI, both in the console box and in the
	/// overlay.
	/// </summary>
	private const int _offsetX = 5;
	private const int _stringsDist = 5;				//Distance between strings in console.

	#endregion

	#region VARIABLES

	/// <summary>
	/// How many of the newest log entries the overlay considers; AddLog keeps _startLogIndexToShow
	/// this many entries back from the end.
	/// </summary>
	private const int _logStringsToShowCount = 5;
	/// <summary>
	/// Seconds a new entry stays visible in the overlay; each LogString starts with this value and
	/// Update counts it down.
	/// </summary>
	private const float _timeToShowCommand = 3.0f;

	/// <summary>
	/// A log line plus its remaining overlay time. It is a struct, so list elements must be copied,
	/// changed and written back.
	/// </summary>
	private struct LogString
	{
		/// <summary>
		/// New entries always start with the full display time, so every fresh line appears in the
		/// overlay.
		/// </summary>
		public LogString(string logText)
		{
			text = logText;
			time = _timeToShowCommand;
		}
		/// <summary>
		/// Copy constructor used by Update to get a changeable copy before decreasing time.
		/// </summary>
		public LogString(LogString log)
		{
			text = log.text;
			time = log.time;
		}

		public string text;
		public float time;
	}

	/// <summary>
	/// Public flag read by Update and OnGUI. Input is only processed and the box only drawn while
	/// it is true; ToggleConsole flips it.
	/// </summary>
	public bool _consoleRunning = false;
	/// <summary>
	/// Time.timeScale saved when the console opens, so closing it can resume at the same speed
	/// instead of a fixed one.
	/// </summary>
	public float _prevTimeScale;
	/// <summary>
	/// Real time of the previous Update. It is used instead of Time.deltaTime because the game is
	/// paused while the console is open.
	/// </summary>
	private float _prevRealtimeSinceStartup;

	/// <summary>
	/// Every line ever added, commands and messages alike; indices into it are kept by _beginLog,
	/// _endLog and _startLogIndexToShow.
	/// </summary>
	private List<LogString> _log;
	/// <summary>
	/// Only the lines entered as commands, in order, browsed with the arrow keys.
	/// </summary>
	private List<LogString> _commands;
	/// <summary>
	/// History cursor. AddLog sets it to _commands.Count, one past the last entry, so the first Up
	/// press shows the newest command.
	/// </summary>
	private int _commandsIndex;

	/// <summary>
	/// Text typed so far on the input line; it is cleared after Return sends it to AddLog.
	/// </summary>
	private string _currentCommand;

	private float _consoleHeight;							//Height of console with all strings.
	private float _currentCommandY;							//Where current command string should be.
	/// <summary>
	/// Number of log rows that fit above the input line; it is also the step for PageUp and
	/// PageDown.
	/// </summary>
	private int _logStringsOnScreenCount;

	/// <summary>
	/// First index of the newest _logStringsToShowCount entries; the overlay scans from here to the
	/// end.
	/// </summary>
	private int _startLogIndexToShow;

	/// <summary>
	/// Oldest log index drawn in the console, computed each frame from _beginLog and clamped at 0.
	/// </summary>
	private int _endLog;
	/// <summary>
	/// Newest log index drawn in the console, shown on the row just above the input line. AddLog
	/// resets it to the last entry, so any new line scrolls the view back to the bottom.
	/// </summary>
	private int _beginLog;

	/// <summary>
	/// Whether the fading overlay of recent lines is counted down and drawn, whether or not the
	/// console is open.
	/// </summary>
	private bool _showLastCommands;

	/// <summary>
	/// Static writer for the log file. When it is null, AddLog falls back to Debug.Log in that
	/// branch.
	/// </summary>
	public static StreamWriter _logStreamWriter = null;

	/// <summary>
	/// Close-up zoom and follow times; the cup command resets them to defaults of 3 and 10 before
	/// reading its parameters.
	/// </summary>
	private float _closeUpZoomTime;
	private float _closeUpFollowTime;

	#endregion

	#region CONSOLE COMMANDS

	/// <summary>
	/// Static, so it can be called before any console object exists. It has an effect only on the
	/// Windows standalone player and leaves the writer unchanged elsewhere.
	/// </summary>
	public static void OpenLogFileForWriting()
	{
		// On other platforms _logStreamWriter stays as it was, null unless set before, and AddLog
		// uses Debug.Log instead.
		if (Application.platform == RuntimePlatform.WindowsPlayer)
		{
			//Try to open log.txt for writing...

			try
			{
				string appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				string dir = appdata + "\\BrameNo\\Knock-knock\\";

				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}

				string fullName = dir + "log.txt";

				// The file from any earlier run is deleted, so each call starts a fresh log
				// instead of appending.
				if (File.Exists(fullName))
				{
					File.Delete(fullName);
				}

				_logStreamWriter = File.CreateText(fullName);
				// AutoFlush makes every WriteLine reach the disk at once, so the file holds all
				// lines even if the process ends without closing the writer.
				_logStreamWriter.AutoFlush = true;
			}
			catch (Exception e)
			{
				Debug.Log("EXCEPTION: an error occured while trying to open text file for writing log messages.");
				Debug.Log(e.Message);

				// Any failure leaves the writer null, which sends later messages to Debug.Log
				// rather than throwing on each write.
				_logStreamWriter = null;
			}
		}
	}

	//Initialization.
	private void Awake()
	{
		// The overlay of recent lines is on by default; the hud command can turn it off.
		_showLastCommands = true;
		_log = new List<LogString>();
		_commands = new List<LogString>();
		_currentCommand = string.Empty;
	}

	private void Start()
	{
		UpdateSizes();

		// With an empty log this is -1. Update then clamps _endLog to 0 and the drawing loop runs
		// zero times.
		_beginLog = _log.Count - 1;
		// Seeds the real-time baseline so the first Update does not subtract the whole startup
		// time from the overlay timers.
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
	}

	//Resize console box according to the Screen width.
	private void UpdateSizes()
	{
		// The console covers the top two thirds of the screen. For example, a 900-pixel screen
		// gives a height of 594.
		_consoleHeight = Screen.height * 0.66f;
		// The input line sits one text row plus spacing above the box bottom. With a font size of
		// 14: 594 - 14 - 5 = 575.
		_currentCommandY = _consoleHeight - World._styles[World.Styles.CONSOLE_TEXT].style.fontSize - _stringsDist;
		// Rows that fit, minus one for the input line. With the numbers above: floor(594 / 19) - 1
		// = 31 - 1 = 30.
		_logStringsOnScreenCount = Mathf.FloorToInt(_consoleHeight/(World._styles[World.Styles.CONSOLE_TEXT].style.fontSize + _stringsDist)) - 1;
	}

	private void Update()
	{
		// Recomputed every frame, so a change of resolution or console font size takes effect
		// without reopening the console.
		UpdateSizes();

		// Real seconds since the last frame; this keeps the overlay fading at the same rate
		// whether or not the game is paused.
		float secondsFromLastFrame = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;

		if (_consoleRunning)
		{
			#region COMMANDS REGISTER & PROCESSING

			// Input.inputString holds the characters typed this frame, so several keys pressed
			// within one frame are all handled in order.
			foreach (char input in Input.inputString)
			{
				// Backspace removes the last character; on an empty line it does nothing.
				if (input == '\b')							//Backspace.
				{
					if (_currentCommand.Length != 0)
					{
						_currentCommand = _currentCommand.Substring(0, _currentCommand.Length - 1);
					}
				}
				else if ((input == '\n') || (input == '\r'))//Return.
				{
					// Both '\n' and '\r' submit the line, so an empty Return still sends an empty
					// command, which ProcessCommand reports as unknown.
					AddLog(_currentCommand, true);
					_currentCommand = string.Empty;
				}
				else if (input != '`' && input != 'ё')		//Didn't press "~".
				{
					// The backtick and the listed Cyrillic character are dropped; every other
					// character, including spaces, is appended.
					_currentCommand += input;
				}
			}

			// History browsing stops at both ends instead of wrapping. Down stops at the last
			// command and does not return to an empty line.
			if (Input.GetKeyDown(KeyCode.UpArrow))
			{
				if (_commandsIndex > 0)
				{
					_commandsIndex--;
					_currentCommand = _commands[_commandsIndex].text;
				}
			}
			else if (Input.GetKeyDown(KeyCode.DownArrow))
			{
				if (_commandsIndex < (_commands.Count - 1))
				{
					_commandsIndex++;
					_currentCommand = _commands[_commandsIndex].text;
				}
			}
			else if (Input.GetKeyDown(KeyCode.PageUp))
			{
				// PageUp moves back one screen only if a full screen of older lines exists. For
				// example, with 50 entries and 30 rows, _beginLog 49 becomes 19, but from 19 it
				// stays put.
				if ((_beginLog - _logStringsOnScreenCount) >= 0)
				{
					_beginLog -= _logStringsOnScreenCount;
				}
			}
			else if (Input.GetKeyDown(KeyCode.PageDown))
			{
				// PageDown moves forward one screen only while the new top index is still inside
				// the log.
				if ((_beginLog + _logStringsOnScreenCount) < _log.Count)
				{
					_beginLog += _logStringsOnScreenCount;
				}
			}

			// The oldest visible index is derived from the newest. For example, _beginLog 49 with
			// 30 rows gives 20, and _beginLog 19 gives -10, which is clamped to 0.
			_endLog = _beginLog - _logStringsOnScreenCount + 1;
			if (_endLog < 0)
			{
				_endLog = 0;
			}

			#endregion
		}

		// Only the newest few entries are counted down, and the timer stops once it reaches zero
		// or below.
		if (_showLastCommands)
		{
			for (int i = _startLogIndexToShow; i < _log.Count; i++)
			{
				if (_log[i].time > 0)
				{
					// A List indexer returns a copy of a struct, so the copy is changed and then
					// written back into the list.
					LogString log = new LogString(_log[i]);
					log.time -= secondsFromLastFrame;
					_log[i] = log;
				}
			}
		}
	}

	//Drawing console on screen.
	private void OnGUI()
	{
		// A more negative GUI.depth draws on top, so the console appears over GUI drawn at higher
		// depth values.
		GUI.depth = -2;

		if (_consoleRunning)
		{
			#region CONSOLE SOLVENT

			GUI.Box(new Rect(0, 0, Screen.width, _consoleHeight), string.Empty, World._styles[World.Styles.CONSOLE_BOX].style);

			#endregion

			#region CURRENT STRING DRAWING

			GUI.Label(new Rect(_offsetX, 
				_currentCommandY,
				Screen.width,
				World._styles[World.Styles.CONSOLE_TEXT].style.fontSize), _currentCommand,
				World._styles[World.Styles.CONSOLE_TEXT].style);

			#endregion

			#region LAST LOGS DRAWING

			// Draws from newest to oldest, moving upward one row each time. With _beginLog 49 and
			// _endLog 20, 30 lines are drawn.
			for (int i = _beginLog; i >= _endLog; i--)
			{
				// Row offset is (_beginLog - i + 1) rows above the input line, so the newest line
				// is one row above it. With a row of 19 pixels and _currentCommandY 575, it lands
				// at 556.
				float logY = _currentCommandY - (World._styles[World.Styles.CONSOLE_TEXT].style.fontSize + _stringsDist) * (_beginLog - i + 1); 

				GUI.Label(new Rect(_offsetX,
					logY,
					Screen.width,
					World._styles[World.Styles.CONSOLE_TEXT].style.fontSize), _log[i].text,
					World._styles[World.Styles.CONSOLE_TEXT].style);
			}

			#endregion
		}

		// The overlay is drawn whether or not the console box is open.
		if (_showLastCommands)
		{
			for (int i = _startLogIndexToShow; i < _log.Count; i++)
			{
				if (_log[i].time > 0)
				{
					// Rows count up from the screen bottom using the same offset as the console.
					// With 10 entries and _beginLog 9, entry 9 is one row up at Screen.height -
					// 19, and entry 5 is at Screen.height - 95.
					float logY = Screen.height - (World._styles[World.Styles.CONSOLE_TEXT].style.fontSize + _stringsDist) * (_beginLog - i + 1);

					GUI.Label(new Rect(_offsetX,
					logY,
					Screen.width,
					World._styles[World.Styles.CONSOLE_TEXT].style.fontSize), _log[i].text,
					World._styles[World.Styles.CONSOLE_TEXT].style);
				}
			}
		}
	}

	public void ToggleConsole()
	{
		// Opening saves the time scale and pauses the world, camera and screen darkening; closing
		// restores them in the same way.
		_consoleRunning = !_consoleRunning;
		if (_consoleRunning)
		{
			AddLog("Open CONSOLE.");
			// The scale is read before World.PauseGame, because pausing may change Time.timeScale.
			_prevTimeScale = Time.timeScale;
			World.PauseGame(true);
			World._gameCamera._cameraPaused = true;
			ScreenDarken._paused = true;
		}
		else
		{
			AddLog("Close CONSOLE.");
			// Resumes with the time scale saved when the console opened, not a fixed value.
			World.ResumeGame(_prevTimeScale);
			World._gameCamera._cameraPaused = false;
			ScreenDarken._paused = false;
		}
	}

	public void ShowLastCommands(bool show)
	{
		_showLastCommands = show;
	}

	/// <summary>
	/// Common entry for messages and commands. Only when command is true is the text kept in
	/// history and run, and ProcessCommand's own replies come back here with command false.
	/// </summary>
	public void AddLog(string text, bool command = false)
	{
		if (!command)
		{
			// Messages get the real time in whole seconds as a prefix. For example, 12.6 seconds
			// gives "13 s : " in front of the text. Commands are stored as typed.
			text = Mathf.Round(Time.realtimeSinceStartup).ToString(World._culture) + " s : " + text;
		}

		// Output goes to Debug.Log in development builds except on Android; in other builds it
		// goes to the file writer on Windows when one is open, and to Debug.Log otherwise.
		if (!World._developer)
		{
			if (World._developmentBuild)
			{
				if (Application.platform != RuntimePlatform.Android)
				{
					if (!World._developer)
					{
						Debug.Log(text);
					}
				}
			}
			else
			{
				if (Application.platform == RuntimePlatform.WindowsPlayer)
				{
					if (_logStreamWriter != null)
					{
						_logStreamWriter.WriteLine(text);
					}
					else
					{
						Debug.Log(text);
					}
				}
				else
				{
					Debug.Log(text);
				}
			}
		}

		// The console log is filled regardless of the branches above, so the on-screen log is kept
		// in every build.
		LogString logStr = new LogString(text);

		_log.Add(logStr);
		// Any new line jumps the console view back to the newest entry.
		_beginLog = _log.Count - 1;

		// With fewer than five entries the overlay starts at 0. Otherwise it starts five from the
		// end; for example, 12 entries start it at 7.
		if (_logStringsToShowCount > _log.Count)
		{
			_startLogIndexToShow = 0;
		}
		else
		{
			_startLogIndexToShow = _log.Count - _logStringsToShowCount;
		}

		if (command)
		{
			_commands.Add(logStr);
			// Resets the history cursor past the end, so the next Up press shows this command.
			_commandsIndex = _commands.Count;

			// Runs only after the command is stored, so messages the command logs appear after it.
			ParseCommand(text);
		}
	}

	//Process command string - get parts of string divided by ' ' and 
	//send it for processing.
	private void ParseCommand(string command)
	{
		//Dividing command string into parts divided by ' '.
		string[] parts = command.Split(new char[] { ' ' });

		//Command name.
		string commandName = parts[0];

		//Command parameters.
		List<string> commandParams = new List<string>();

		// Repeated spaces produce empty parts, which are skipped. For example, "shake  1 2 3"
		// yields three parameters. A leading space makes the name empty, which is reported as
		// unknown.
		if (parts.Length > 1)
		{
			for (int i = 1; i < parts.Length; i++)
			{
				if (parts[i] != string.Empty)
				{
					commandParams.Add(parts[i]);
				}
			}
		}

		// The name is matched exactly, case included, against the literals in ProcessCommand.
		ProcessCommand(commandName, commandParams);
	}

	//Check does command exist.
	private void ProcessCommand(string commandName, List<string> commandParams)
	{
		// Convert.ToInt32 and Convert.ToSingle throw on bad or too large numbers. Both exception
		// types are caught below and their message is logged, so a mistyped number never leaves
		// this method.
		try
		{
			// Help prints every command's full description; the same helpers with false print only
			// the usage line after bad input.
			if (commandName == "help")
			{
				AddLog("AVAILABLE COMMANDS:");

				HelpLights(true);
				HelpBreak(true);
				HelpHouseSave(true);
				HelpHUD(true);
				HelpShake(true);
				HelpGhost(true);
				HelpCloseUp(true);
				HelpLightning(true);
				HelpIntro(true);
				HelpFinal(true);
				HelpBuka(true);
				HelpDream(true);
				HelpPtg(true);
				HelpPtgRoom(true);
				HelpDiary(true);
				HelpDawn(true);
				HelpFram(true);
			}
			#region TESTS
			else if (commandName == "atest")
			{
				World.SetAchievement("DIARY", 100);

				AddLog("Done.");
			}
			else if (commandName == "areset")
			{
				Achievements.ResetAchievements();

				AddLog("Done.");
			}
			#endregion
			#region LIGHTS
			else if (commandName == "lights")
			{
				// Most commands check the world state first and return with a message before
				// reading any parameter.
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in GAME statement.");
					return;
				}

				if (commandParams.Count != 1)
				{
					HelpLights(false);
					return;
				}

				// Accepts "on"/"1" and "off"/"0"; anything else prints the usage line.
				if ((commandParams[0] == "on") || (commandParams[0] == "1"))
				{
					HouseBuilder.TurnLights(House._houseDesc, true);
				}
				else if ((commandParams[0] == "off") || (commandParams[0] == "0"))
				{
					HouseBuilder.TurnLights(House._houseDesc, false);
				}
				else
				{
					HelpLights(false);
				}
			}
			#endregion
			#region BREAK
			else if (commandName == "break")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");

					return;
				}

				// The console is closed before the light breaks, so the game is already resumed
				// when the action starts.
				if (_consoleRunning)
				{
					ToggleConsole();
				}
				RoomLight.BreakLight(World._hero._currentRoom, Sounds._soundsSource);
			}
			#endregion
			#region H_SAVE
			else if (commandName == "hsave")
			{
				// Exactly one parameter is required and it is passed as the file name to
				// HouseBuilder.WriteLevelFile.
				if (commandParams.Count != 1)
				{
					HelpHouseSave(false);
					return;
				}

				if (commandParams.Count == 1)
				{
					HouseBuilder.WriteLevelFile(ref House._houseDesc, commandParams[0]);
				}
				else
				{
					HelpHouseSave(false);
				}
			}
			#endregion
			#region HUD
			else if (commandName == "hud")
			{
				if ((World._state != World.States.HOUSE) &&
					(World._state != World.States.MAIN_MENU) &&
					(World._state != World.States.DREAM))
				{
					AddLog("This command can be called only in MAIN_MENU, HOUSE or DREAM statement.");
					
					return;
				}

				if (commandParams.Count > 1)
				{
					HelpHUD(false);

					return;
				}

				// With no parameter the value stays -1. That is passed as is to the HUD in the
				// house, and in the menu or dream it hides the interface because it is not above
				// 0.
				int viewType = -1;

				if (commandParams.Count == 1)
				{
					viewType = Convert.ToInt32(commandParams[0], World._culture);

					// Accepts values from 0 through HUD._viewTypesCount inclusive; anything
					// outside is rejected before the view changes.
					if ((viewType < 0) || (viewType > HUD._viewTypesCount))
					{
						AddLog("View type can vary only from 0 to " + HUD._viewTypesCount.ToString(World._culture) + ".");
						
						HelpHUD(false);
						
						return;
					}
				}

				if (World._state == World.States.HOUSE)
				{
					House._hud.ChangeViewType(viewType);
				}
				else if (World._state == World.States.MAIN_MENU)
				{
					// In the menu and the dream only two cases exist: any type above 0 shows the
					// interface, and 0 or -1 hides it.
					if (viewType > 0)
					{
						MainMenu._mainMenuScript.ShowInterface(true);
					}
					else
					{
						MainMenu._mainMenuScript.ShowInterface(false);
					}
				}
				else if (World._state == World.States.DREAM)
				{
					if (viewType > 0)
					{
						Dream._dreamScript.ShowInterface(true);
					}
					else
					{
						Dream._dreamScript.ShowInterface(false);
					}
				}

				#region If view type is HIGH - show last commands.

				// The recent-lines overlay stays on only for view types above 1 and only when
				// World._consoleEnabled is set; every other case turns it off.
				if ((viewType > 1) && (World._consoleEnabled))
				{
					ShowLastCommands(true);
				}
				else
				{
					ShowLastCommands(false);
				}

				#endregion
			}
			#endregion
			#region SHAKE
			else if (commandName == "shake")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");
					
					return;
				}

				// Needs either three or five numbers. With three, the second amplitude and time
				// stay 0.
				if ((commandParams.Count != 3) && (commandParams.Count != 5))
				{
					HelpShake(false);
					
					return;
				}

				float T0 = Convert.ToSingle(commandParams[0], World._culture);
				float A1 = Convert.ToSingle(commandParams[1], World._culture);
				float T1 = Convert.ToSingle(commandParams[2], World._culture);

				float A2 = 0;
				float T2 = 0;

				if (commandParams.Count == 5)
				{
					A2 = Convert.ToSingle(commandParams[3], World._culture);
					T2 = Convert.ToSingle(commandParams[4], World._culture);
				}

				World._gameCamera.SwitchOnShake(T0, A1, T1, A2, T2);

				if (_consoleRunning)
				{
					ToggleConsole();
				}
			}
			#endregion
			#region GHOST
			else if (commandName == "ghost")
			{
				// With no parameter the flag is toggled; with one, it is set explicitly. Either
				// way the resulting state is logged.
				if (commandParams.Count > 1)
				{
					HelpGhost(false);
					
					return;
				}

				if (commandParams.Count == 1)
				{
					if ((commandParams[0] == "on") || (commandParams[0] == "1"))
					{
						World._hero._ghost = true;
					}
					else if ((commandParams[0] == "off") || (commandParams[0] == "0"))
					{
						World._hero._ghost = false;
					}
					else
					{
						HelpGhost(false);
					}
				}
				else if (commandParams.Count == 0)
				{
					World._hero._ghost = !World._hero._ghost;
				}

				// Also reached after an unrecognised parameter, so the current unchanged state is
				// still reported after the usage line.
				if (World._hero._ghost)
				{
					AddLog("Hero became invisible.");
				}
				else
				{
					AddLog("Hero became visible.");
				}
			}
			#endregion
			#region CLOSEUP
			else if (commandName == "cup")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");
					
					return;
				}
				
				// The enemies list is checked first because the close-up targets its last element.
				if (EnemyCommon._enemies.Count == 0)
				{
					AddLog("No enemies yet.");
					
					return;
				}

				if (commandParams.Count > 2)
				{
					HelpCloseUp(false);
					
					return;
				}

				// Defaults are applied before parsing, so "cup" alone uses 3 and 10 and "cup 2"
				// keeps the follow time of 10. Zero passes the checks because only negatives are
				// refused.
				_closeUpZoomTime = 3f;
				_closeUpFollowTime = 10f;

				if (commandParams.Count >= 1)
				{
					_closeUpZoomTime = Convert.ToSingle(commandParams[0], World._culture);
					
					if (_closeUpZoomTime < 0)
					{
						AddLog("Zoom time must be a positive value.");
						
						return;
					}
				}

				if (commandParams.Count == 2)
				{
					_closeUpFollowTime = Convert.ToSingle(commandParams[1], World._culture);

					if (_closeUpFollowTime < 0)
					{
						AddLog("Follow time must be a positive value.");
						
						return;
					}
				}

				// The target is the most recently added enemy in EnemyCommon._enemies.
				World._gameCamera.SwitchOnCloseUp(EnemyCommon._enemies[EnemyCommon._enemies.Count - 1],
					_closeUpZoomTime, _closeUpFollowTime);

				if (_consoleRunning)
				{
					ToggleConsole();
				}
			}
			#endregion
			#region SPEAK
			else if (commandName == "speak")
			{
				if ((World._state != World.States.HOUSE) &&
					(World._state != World.States.FOREST) &&
					(World._state != World.States.CORRIDOR))
				{
					AddLog("This command can be called only in HOUSE, FOREST or CORRIDOR statement.");
					
					return;
				}

				// The default key gets the language suffix. For example, "replic_wake_9" becomes
				// "replic_wake_9_" plus World._language.
				string propName = "replic_wake_9";

				if (commandParams.Count == 1)
				{
					propName = commandParams[0];
				}

				propName = propName + "_" + World._language;

				// An unknown key throws KeyNotFoundException, which is caught here, so the console
				// stays open and reports the missing property.
				try
				{
					World._hero.SwitchOnSpeak(propName);

					if (_consoleRunning)
					{
						ToggleConsole();
					}
				}
				catch (KeyNotFoundException)
				{
					AddLog("Property <" + propName + "> was not found in strings.xml.");
				}
			}
			#endregion
			#region LIGHTNING
			else if (commandName == "lightning")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");

					return;
				}

				if ((commandParams.Count < 1) || (commandParams.Count > 3))
				{
					HelpLightning(false);
					
					return;
				}

				// Settings numbers are 1-based, from 1 to Lightning._lightnings.Count; 0 and
				// values above the count are refused.
				int settingsNumber = Convert.ToInt32(commandParams[0], World._culture);

				if ((settingsNumber <= 0) || (settingsNumber > Lightning._lightnings.Count))
				{
					AddLog("Settings number can vary only from 1 to " + Lightning._lightnings.Count + ".");

					return;
				}

				// Defaults when omitted: room 0 and no camera fly. Boolean.TryParse accepts "true"
				// or "false" in any letter case.
				int roomNumber = 0;
				bool cameraFly = false;

				if (commandParams.Count > 1)
				{
					roomNumber = Convert.ToInt32(commandParams[1], World._culture);

					if (roomNumber < 0)
					{
						AddLog("Room number must be a positive value.");

						return;
					}

					if ((commandParams.Count > 2) && !Boolean.TryParse(commandParams[2], out cameraFly))
					{
						AddLog("Parameter 'camera_fly' must be a boolean value (true or false).");

						return;
					}
				}

				// The console is closed before the flash is started.
				if (_consoleRunning)
				{
					ToggleConsole();
				}

				World._gameCamera.SwitchOnFlash(roomNumber, settingsNumber, cameraFly);
			}
			#endregion
			#region FINAL
			else if (commandName == "final")
			{
				if ((World._state != World.States.HOUSE) &&
					(World._state != World.States.MAIN_MENU) &&
					(World._state != World.States.MOVIE))
				{
					AddLog("This command can be called only in HOUSE, MAIN_MENU or MOVIE statements.");

					return;
				}

				if (commandParams.Count > 1)
				{
					HelpFinal(false);

					return;
				}

				// No parameter and type 0 play the same scene. Types 1 and 2 select the other two,
				// and values outside 0 to 2 are refused.
				if (commandParams.Count == 0)
				{
					Movie.Play(Movie.SceneNames.MAX_HEADACHE, true);
				}
				else if (commandParams.Count == 1)
				{
					int type = Convert.ToInt32(commandParams[0], World._culture);
					if ((type < 0) || (type > 2))
					{
						AddLog("Final type can vary only from 0 to 2.");

						HelpFinal(false);

						return;
					}

					if (type == 0)
					{
						Movie.Play(Movie.SceneNames.MAX_HEADACHE, true);
					}
					else if (type == 1)
					{
						Movie.Play(Movie.SceneNames.STAY_IN_HOUSE, true);
					}
					else if (type == 2)
					{
						Movie.Play(Movie.SceneNames.MEET_GIRL, true);
					}
				}

				if (_consoleRunning)
				{
					ToggleConsole();
				}
			}
			#endregion
			#region INTRO
			else if (commandName == "intro")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");

					return;
				}

				if (commandParams.Count > 1)
				{
					HelpIntro(false);

					return;
				}

				// No parameter behaves like type 1; only 1 and 2 are accepted.
				if (commandParams.Count == 0)
				{
					Movie.Play(Movie.SceneNames.HARD_WORK, false);
				}
				else if (commandParams.Count == 1)
				{
					int type = Convert.ToInt32(commandParams[0], World._culture);
					if ((type < 1) || (type > 2))
					{
						AddLog("Introduction type can vary only from 1 to 2.");
						HelpIntro(false);
						return;
					}

					if (type == 1)
					{
						Movie.Play(Movie.SceneNames.HARD_WORK, false);
					}
					else if (type == 2)
					{
						Movie.Play(Movie.SceneNames.LOST_DIARY, false);
					}
				}

				if (_consoleRunning)
				{
					ToggleConsole();
				}
			}
			#endregion
			#region BUKA
			else if (commandName == "buka")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");
					
					return;
				}

				if (commandParams.Count > 1)
				{
					HelpBuka(false);
					
					return;
				}

				// No parameter creates type 1; a given type must be 1 or 2.
				if (commandParams.Count == 0)
				{
					Buka.CreateBukaObject(1);
				}
				else if (commandParams.Count == 1)
				{
					int type = Convert.ToInt32(commandParams[0], World._culture);
					if ((type < 1) || (type > 2))
					{
						AddLog("Buka type can vary only from 1 to 2.");
						
						HelpBuka(false);
						
						return;
					}

					Buka.CreateBukaObject(type);
				}

				if (_consoleRunning)
				{
					ToggleConsole();
				}
			}
			#endregion
			#region DREAM
			else if (commandName == "dream")
			{
				if ((World._state != World.States.HOUSE) && 
					(World._state != World.States.CORRIDOR) &&
					(World._state != World.States.FOREST))
				{
					AddLog("This command can be called only in HOUSE, CORRIDOR or FOREST statements.");
					
					return;
				}

				// In the house the dream sounds are loaded on demand, and only when the "dream_in"
				// key is not already present.
				if ((World._state == World.States.HOUSE) && (!Sounds._audio.ContainsKey("dream_in")))
				{
					Sounds.LoadDreamAudio();
				}

				if (commandParams.Count > 1)
				{
					HelpDream(false);
					return;
				}

				// Types are 1-based for the user and converted to 0-based at SetDreamType. For
				// example, "dream 3" sets 2, and no parameter sets 0.
				int type = 1;
				if (commandParams.Count == 0)
				{
					ScreenDarken.Run(ScreenDarken.Actions.BEGIN_DREAM);
				}
				else if (commandParams.Count == 1)
				{
					type = Convert.ToInt32(commandParams[0], World._culture);
					if ((type < 1) || (type > Dream._dreamTypesCount))
					{
						AddLog("Dream type can vary only from 1 to 8.");
						HelpDream(false);
						
						return;
					}

					ScreenDarken.Run(ScreenDarken.Actions.BEGIN_DREAM);
				}

				ScreenDarken.SetDreamType(type - 1);

				if (_consoleRunning)
				{
					ToggleConsole();
				}
			}
			#endregion
			#region PTG
			else if (commandName == "ptg")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");
					
					return;
				}

				// Refused when the current house has poltergeists disabled, before any parameter
				// is read.
				if (!House._poltergeistsEnabled)
				{
					AddLog("Poltergeists are not enabled in current house.");
					
					return;
				}

				if (commandParams.Count > 1)
				{
					HelpPtg(false);
					
					return;
				}

				// No parameter behaves like type 1. Each type is spawned only if House._originals
				// has its key, and otherwise a message is logged.
				if (commandParams.Count == 0)
				{
					//Generate ball of leaves & branches.
					if (House._originals.ContainsKey("leaves_branches_ball_big"))
					{
						PoltergeistCommon.PtgLeavesBranchesBall("leaves_branches_ball_big");
					}
					else
					{
						AddLog("This type is not available in current house.");
					}
				}
				else if (commandParams.Count == 1)
				{
					int type = Convert.ToInt32(commandParams[0], World._culture);
					// Types 1 and 2 spawn leaf balls of two sizes; 3 to 13 spawn static objects by
					// their own key names.
					if ((type < 1) || (type > 13))
					{
						AddLog("Poltergeist type can vary only from 1 to 13.");
						
						HelpPtg(false);
						
						return;
					}

					//Generate ball of leaves & branches.
					if (type == 1)
					{
						if (House._originals.ContainsKey("leaves_branches_ball_big"))
						{
							PoltergeistCommon.PtgLeavesBranchesBall("leaves_branches_ball_big");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 2)
					{
						if (House._originals.ContainsKey("leaves_branches_ball_small"))
						{
							PoltergeistCommon.PtgLeavesBranchesBall("leaves_branches_ball_small");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}

					//Generate typical static object.
					if (type == 3)
					{
						if (House._originals.ContainsKey("box_man"))
						{
							PoltergeistCommon.PtgStaticObject("box_man");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 4)
					{
						if (House._originals.ContainsKey("hive"))
						{
							PoltergeistCommon.PtgStaticObject("hive");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 5)
					{
						if (House._originals.ContainsKey("leaves_face"))
						{
							PoltergeistCommon.PtgStaticObject("leaves_face");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 6)
					{
						if (House._originals.ContainsKey("leaves_man_1"))
						{
							PoltergeistCommon.PtgStaticObject("leaves_man_1");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 7)
					{
						if (House._originals.ContainsKey("leaves_man_2"))
						{
							PoltergeistCommon.PtgStaticObject("leaves_man_2");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 8)
					{
						if (House._originals.ContainsKey("leaves_man_3"))
						{
							PoltergeistCommon.PtgStaticObject("leaves_man_3");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 9)
					{
						if (House._originals.ContainsKey("leaves_man_4"))
						{
							PoltergeistCommon.PtgStaticObject("leaves_man_4");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 10)
					{
						if (House._originals.ContainsKey("leaves_man_5"))
						{
							PoltergeistCommon.PtgStaticObject("leaves_man_5");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 11)
					{
						if (House._originals.ContainsKey("masks"))
						{
							PoltergeistCommon.PtgStaticObject("masks");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 12)
					{
						if (House._originals.ContainsKey("sack_man"))
						{
							PoltergeistCommon.PtgStaticObject("sack_man");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
					else if (type == 13)
					{
						if (House._originals.ContainsKey("spider_ptg"))
						{
							PoltergeistCommon.PtgStaticObject("spider_ptg");
						}
						else
						{
							AddLog("This type is not available in current house.");
						}
					}
				}

				// The console closes even when the chosen type was not available in this house.
				if (_consoleRunning)
				{
					ToggleConsole();
				}
			}
			#endregion
			#region PTGROOM
			else if (commandName == "ptgroom")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");
					
					return;
				}

				if (commandParams.Count != 0)
				{
					HelpPtgRoom(false);

					return;
				}

				// The console is closed only if the current room's animation actually ran;
				// otherwise a message is logged and it stays open.
				if (House._houseDesc[World._hero._currentRoom].PlayPoltergeistAnimation())
				{
					if (_consoleRunning)
					{
						ToggleConsole();
					}
				}
				else
				{
					AddLog("There are no poltergeists in current room.");
				}
			}
			#endregion
			#region DIARY
			else if (commandName == "diary")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");
					
					return;
				}

				if (commandParams.Count > 1)
				{
					HelpDiary(false);
					return;
				}

				// An empty parameter cannot occur here, because ParseCommand drops empty parts, so
				// one parameter always replaces the default page.
				string diaryPage = "child_page_01_RU";

				if ((commandParams.Count == 1) && (commandParams[0] != string.Empty))
				{
					diaryPage = commandParams[0];
				}

				// The console closes only when Diary.Run reports success.
				if (Diary.Run(diaryPage, ScreenDarken.Actions.NONE))
				{
					if (_consoleRunning)
					{
						ToggleConsole();
					}
				}
			}
			#endregion
			#region DAWN
			else if (commandName == "dawn")
			{
				if (World._state != World.States.HOUSE)
				{
					AddLog("This command can be called only in HOUSE statement.");
					
					return;
				}

				if (commandParams.Count != 0)
				{
					HelpDawn(false);
					return;
				}

				if (_consoleRunning)
				{
					ToggleConsole();
				}

				// The console is closed before House.ChangeLevelTime is called with the fixed
				// arguments shown.
				House.ChangeLevelTime(100f, false, false);
			}
			#endregion
			#region FRAM
			else if (commandName == "fram")
			{
				if (commandParams.Count > 1)
				{
					HelpFram(false);
					
					return;
				}

				int fps;
				// No parameter sets 0, which turns Unity's fixed capture frame rate off and
				// returns to normal real-time stepping.
				if (commandParams.Count == 0)
				{
					fps = 0;
				}
				else
				{
					fps = Convert.ToInt32(commandParams[0], World._culture);
				}

				Time.captureFramerate = fps;

				if (_consoleRunning)
				{
					ToggleConsole();
				}
			}
			#endregion
			#region UNKNOWN
			else
			{
				// Reached for any name not matched above, including the empty name from a blank
				// line or a leading space.
				AddLog("Unknown command.");
			}
			#endregion
		}
		catch (FormatException e)
		{
			// Parse failures from any branch end here, so the console stays open and shows the
			// reason.
			AddLog(e.Message);
		}
		catch (OverflowException e)
		{
			AddLog(e.Message);
		}
	}

	//HELP №1: light.

	private void HelpLights(bool help)
	{
		// Each Help method prints one of two forms: with true, a full line for the help listing;
		// with false, only the usage syntax, used when a command gets wrong parameters.
		if (help)
		{
			AddLog("lights [on|off] - turn on/off lights in all rooms.");
		}
		else
		{
			AddLog("lights [on|off]");
		}
	}

	//HELP №2: break.

	private void HelpBreak(bool help)
	{
		if (help)
		{
			AddLog("break - break the light in current room.");
		}
		else
		{
			AddLog("break");
		}
	}

	//HELP №3: House save.

	private void HelpHouseSave(bool help)
	{
		if (help)
		{
			AddLog("hsave <file_name> - save current house and level settings.");
		}
		else
		{
			AddLog("hsave <file_name>");
		}
	}

	//HELP №4: HUD.

	private void HelpHUD(bool help)
	{
		if (help)
		{
			AddLog("hud [<view_type>] - change type of view.");
		}
		else
		{
			AddLog("hud [0|1|2]");
			AddLog("view_type: 0 - nothing, 1 - only pockets/subtitles, 2 - all");
		}
	}

	//HELP №5: Shake.

	private void HelpShake(bool help)
	{
		if (help)
		{
			AddLog("shake <T0> <A1> <T1> [<A2> <T2>] - shake camera.");
		}
		else
		{
			AddLog("shake <T0> <A1> <T1> [<A2> <T2>]");
		}
	}

	//HELP №6: Ghost.

	private void HelpGhost(bool help)
	{
		if (help)
		{
			AddLog("ghost [on|off] - make hero visible/invisible.");
		}
		else
		{
			AddLog("ghost [on|off]");
		}
	}

	//HELP №7: Close-up.

	private void HelpCloseUp(bool help)
	{
		if (help)
		{
			AddLog("cup [<zoom_time> [<follow_time>]] - close up on last enemy.");
		}
		else
		{
			AddLog("cup [<zoom_time> [<follow_time>]]");
		}
	}

	//HELP №8: Lightning.

	private void HelpLightning(bool help)
	{
		if (help)
		{
			AddLog("lightning <settings_number> [<room_to_show>] [<camera_fly>] - run a lightning with specified settings.");
		}
		else
		{
			AddLog("lightning <settings_number> [<room_to_show>] [<camera_fly>]");
			AddLog("camera_fly - boolean value (true or false)");
		}
	}

	//HELP №9: Introduction.

	private void HelpIntro(bool help)
	{
		if (help)
		{
			AddLog("intro [<type>] - show introduction scene.");
		}
		else
		{
			AddLog("intro [<type>]");
			AddLog("type: 1 - hard work, 2 - lost diary (default 1)");
		}
	}

	//HELP №10: Final.

	private void HelpFinal(bool help)
	{
		if (help)
		{
			AddLog("final [<type>] - show final scene.");
		}
		else
		{
			AddLog("final [<type>]");
			AddLog("type: 0 - pain, 1 - stay_in_house, 2 - meet_girl (default 0)");
		}
	}

	//HELP №11: Buka.

	private void HelpBuka(bool help)
	{
		if (help)
		{
			AddLog("buka [<type>] - create buka object.");
		}
		else
		{
			AddLog("buka [<type>]");
			AddLog("type: 1 - beast, 2 - beauty (default 1)");
		}
	}

	//HELP №12: Dream.

	private void HelpDream(bool help)
	{
		if (help)
		{
			AddLog("dream [<type>] - play dream.");
		}
		else
		{
			AddLog("dream [<type>]");
			AddLog("type: 1 - moon_horn_berries, 2 - head_clouds_gears, 3 - phrenology,");
			AddLog("4 - cupola_inscriptions, 5 - cupola_formulas, 6 - court,");
			AddLog("7 - house, 8 -animals (default 1)");
		}
	}

	//HELP №13: Poltergeist.

	private void HelpPtg(bool help)
	{
		if (help)
		{
			AddLog("ptg - create poltergeist behind the hero.");
		}
		else
		{
			AddLog("ptg [<type>]");
			AddLog("type: 1 - leaves_branches_ball_big, 2 - leaves_branches_ball_small, 3 - box_man, 4 - hive, 5 - leaves_face,");
			AddLog("6 - leaves_man_1, 7 - leaves_man_2, 8 - leaves_man_3, 9 - leaves_man_4, 10 - leaves_man_5,");
			AddLog("11 - masks, 12 -sack_man, 13 - spider_ptg (default 1)");
		}
	}

	//HELP №14: PTGROOM.

	private void HelpPtgRoom(bool help)
	{
		if (help)
		{
			AddLog("ptgroom - run room poltergeist.");
		}
		else
		{
			AddLog("ptgroom");
		}
	}

	//HELP №15: Diary.

	private void HelpDiary(bool help)
	{
		if (help)
		{
			AddLog("diary [<string_property>] - show diary page.");
		}
		else
		{
			AddLog("diary [<string_property>]");
			AddLog("string_property: see strings.xml (default child_page_01_RU)");
		}
	}

	//HELP №16: Dawn.

	private void HelpDawn(bool help)
	{
		if (help)
		{
			AddLog("dawn - run sunrise.");
		}
		else
		{
			AddLog("dawn");
		}
	}

	//HELP №17: Framerate.

	private void HelpFram(bool help)
	{
		if (help)
		{
			AddLog("fram - change framerate.");
		}
		else
		{
			AddLog("fram [<framerate>] (default 0)");
		}
	}

	#endregion
}
