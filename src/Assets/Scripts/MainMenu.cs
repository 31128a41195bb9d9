/*
 * Builds and runs the game's main menu as an immediate-mode GUI overlay, covering the title screen
 * and the in-game pause menu. The static Run creates a fresh GameObject carrying this component
 * and remembers the game state to return to; Initialize must already have loaded the shared
 * textures and localized strings. Awake lays out which buttons exist from the World flags, Update
 * turns touch, joystick and the "Main Menu" button into state, and OnGUI draws the screen for the
 * current _state. The confirm dialogs and the language list are entered and left by changing
 * _state.
 */
using UnityEngine;

public class MainMenu : GUIBase
{
	/// <summary>
	/// Screens the menu can show. OnGUI draws something only for MAIN, NEW_GAME_CONFIRM,
	/// EXIT_CONFIRM and CHANGE_LANGUAGE; EXIT is set just before quitting.
	/// </summary>
	public enum States
	{
		MAIN,
		OPTIONS,
		NEW_GAME_CONFIRM,
		EXIT_CONFIRM,
		EXIT,
		CHANGE_LANGUAGE
	}
	
	/// <summary>
	/// Layout sizes in reference units. UpdateSizes multiplies them by _scaleX or _scaleY to get
	/// pixels.
	/// </summary>
	private const float _originalMainButtonWidth = 500;
	private const float _originalConfirmButtonWidth = 300;
	private const float _originalButtonHeight = 150;
	private const float _originalButtonsDist = 0;
	
	private const float _originalConfirmWidth = 1400;
	private const float _originalConfirmTextOffsetX = 25;
	private const float _originalConfirmButtonCenterOffsetX = 0;
	
	/// <summary>
	/// Run overwrites both statics, so they refer to the most recently opened menu.
	/// </summary>
	public static MainMenu _mainMenuScript;
	public static GameObject _mainMenuObject = null;
	public States _state;
	
	/// <summary>
	/// Game state captured by Run and written back to World._state by ContinueGame.
	/// </summary>
	private static World.States _prevGameState;
	
	private static string _newGame;
	private static string _newGameConfirm;
	private static string _continue;
	private static string _credits;
	private static string _exit;
	private static string _exitConfirm;
	private static string _yes;
	private static string _no;
	
	private static Texture2D _backgroundTexture;
	
	private GUIStyle _menuStyle; 
	private bool _background;
	
	/// <summary>
	/// Reference-unit Y offsets below use -1 to mean the button is hidden. Drawing and scaling code
	/// test for -1 before using them.
	/// </summary>
	private float _originalMainHeight;
	private float _originalConfirmYesOffsetX;
	private float _originalConfirmNoOffsetX;
	
	private float _mainButtonWidth;
	private float _buttonHeight;
	private float _mainGroupX;	
	private float _mainGroupY;

	private float _confirmGroupX;	
	private float _confirmGroupY;
	
	private float _confirmWidth;
	private float _confirmQuestionHeight;
	private float _confirmButtonWidth;
	private float _confirmTextOffsetX;
	private float _confirmYesOffsetX;
	private float _confirmNoOffsetX;
	private float _confirmButtonOffsetY;

	private float _originalContinueY;
	private float _originalNewGameY;
	private float _originalOptionsY;
	private float _originalCreditsY;
	private float _originalExitY;
	
	private float _continueY;
	private float _newGameY;
	private float _creditsY;
	private float _exitY;
	
	/// <summary>
	/// True between a "Main Menu" press and its release while the game is running.
	/// </summary>
	private bool _waitForButtonUp;
	/// <summary>
	/// Cleared once a click starts a scene transition or a quit. Nothing in this class sets it
	/// back, so later clicks on those buttons do nothing.
	/// </summary>
	private bool _clickEnabled = true;
	
	private bool _autosaveEnabled;
	
	private bool _showInterface = true;
	
	/// <summary>
	/// Joystick highlight index into the visible main buttons, clamped to 0.._menuButtonCount-1 in
	/// Update.
	/// </summary>
	private int _currentSelectedVerticalMenuItem;
	private bool _waitForVerticalJoystickStop;
	private int _menuButtonCount;
	/// <summary>
	/// True for exactly one Update after the joystick Action button is released. The GUI code
	/// treats it as a press of the highlighted button.
	/// </summary>
	private bool _joystickActionButtonPressed;
	private bool _waitForActionJoystickButtonUp;
	/// <summary>
	/// 0 highlights Yes and 1 highlights No in the confirm dialogs.
	/// </summary>
	private int _currentSelectedHorizontalMenuItem;
	private bool _waitForHorizontalJoystickStop;
	
	private static Texture2D _achievementsIcon;
	private static Texture2D _achievementsActiveIcon;
	private static Texture2D _buttonsIcon;
	private static Texture2D _buttonsActiveIcon;
	private static Vector2 _mobileIconPos;
	
	private Rect _achievementsIconRect;
	private Rect _buttonsIconRect;
	private static bool _achievementsActive;
	
	/// <summary>
	/// Must run before Run, because Awake, UpdateSizes and OnGUI read these statics; UpdateSizes
	/// reads _achievementsIcon.width, for example. Each string is looked up under its base key plus
	/// "_" plus the current language code.
	/// </summary>
	public static void Initialize()
	{
		_backgroundTexture = Resources.Load("Interface/Background/menu_back") as Texture2D;
		
		_newGame = World._strings["menuNewGame_" + World._language];
		_newGameConfirm = World._strings["menuNewGameConfirm_" + World._language];
		_continue = World._strings["menuContinue_" + World._language];
		_credits = World._strings["menuCredits_" + World._language];
		_exit = World._strings["menuExit_" + World._language];
		_exitConfirm = World._strings["menuExitConfirm_" + World._language];
		_yes = World._strings["menuYes_" + World._language];
		_no = World._strings["menuNo_" + World._language];
		
		_achievementsIcon = Resources.Load("Interface/Controls/achievements") as Texture2D;
		_achievementsActiveIcon = Resources.Load("Interface/Controls/achievements_pressed") as Texture2D;
		_buttonsIcon = Resources.Load("Interface/Controls/icon_buttons") as Texture2D;
		_buttonsActiveIcon = Resources.Load("Interface/Controls/icon_buttons_on") as Texture2D;
		_mobileIconPos = new Vector2(20, 20);
	}
	
	/// <summary>
	/// Decides which main buttons exist and stacks them from top to bottom in steps of
	/// _originalButtonHeight. It counts them in _menuButtonCount so joystick selection can be
	/// clamped. Example: game not started, autosave present: Continue at 0, New Game at 150,
	/// Credits at 300, height 450, count 3. Game already started: Continue at 0, New Game at 150,
	/// Credits hidden, height 300, count 2.
	/// </summary>
	private void Awake()
	{
		// The full-screen background is only drawn over a game in progress; on the title and after
		// a win or loss it is skipped.
		if(World._gameStarted && !World._gameWin && !World._gameOver)
		{
			_background = true;
		}
		else
		{
			_background = false;
		}
		
		if(PlayerPrefs.HasKey("Autosave"))
		{	
			_autosaveEnabled = true;
		}
		
		_originalMainHeight = 0;
		_menuButtonCount = 0;
				
		// Continue appears if a game is running or a saved autosave key exists, and it pushes New
		// Game down one slot.
		if(World._gameStarted || _autosaveEnabled)
		{
			_originalContinueY = 0; 
			_originalNewGameY = _originalContinueY + _originalButtonHeight;
			_originalMainHeight += _originalButtonHeight;
			_menuButtonCount++;
		}
		else
		{
			_originalContinueY = -1;
			_originalNewGameY = 0; 
		}
		
		_originalMainHeight += _originalButtonHeight;
		_menuButtonCount++;
		
		
		// Options is fixed as hidden, so the else branch below always places Credits under New
		// Game.
		_originalOptionsY = -1;
		
		if(World._gameStarted || World._gameWin || World._gameOver)
		{
			_originalCreditsY = -1;
		}
		else
		{
			if(_originalOptionsY != -1)
			{
				_originalCreditsY = _originalOptionsY + _originalButtonHeight;
			}
			else
			{
				_originalCreditsY = _originalNewGameY + _originalButtonHeight;
			}
			
			_originalMainHeight += _originalButtonHeight;
			_menuButtonCount++;
		}
		
		// Exit is also fixed as hidden, so UpdateMain never draws it and _menuButtonCount never
		// counts it.
		_originalExitY = -1;
		
		
		//Set joystick control style
		if(World._joystickConnected)
		{
			_menuStyle = World._styles[World.Styles.MENU_JOYSTICK].style;
		}
		else
		{
			_menuStyle = World._styles[World.Styles.MENU].style;
		}
		
		// With a 1400-wide dialog and 300-wide buttons, Yes starts at 400 and No at 700, so the
		// two buttons meet at the dialog's center line.
		_originalConfirmYesOffsetX = _originalConfirmWidth / 2f - _originalConfirmButtonWidth;
		_originalConfirmNoOffsetX = _originalConfirmWidth / 2f;
		
		UpdateScale();
	}
	
	/// <summary>
	/// Runs once per frame. It refreshes the scaled layout, handles the on-screen icons, converts
	/// joystick input into one-shot navigation and action flags, and watches the "Main Menu"
	/// button.
	/// </summary>
	private void Update()
	{
		if(_showInterface)
		{
			UpdateScale();
			
			// With no touches the achievements icon is un-latched, so the next new touch on it can
			// open the UI again.
			if(Input.touchCount == 0)
			{
				_achievementsActive = false;
			}
		
			foreach(Touch touch in Input.touches)
			{
				//Check if it was pressed on icon, prevent continous pressing
				if(_achievementsActive)
				{
					//Check if icon was released
					if(!ScreenRectContainsPoint(_achievementsIconRect, touch.position))
					{
						_achievementsActive = false;
					}
				}
				else if(touch.phase == TouchPhase.Began && ScreenRectContainsPoint(_achievementsIconRect, touch.position))
				{
					GooglePlayServices.ShowAchievementsUI();
					_achievementsActive = true;
				}
				
				// The on-screen buttons toggle exists only without a joystick, matching the icon
				// OnGUI draws.
				if(!World._joystickConnected)
				{
					if(touch.phase == TouchPhase.Began && ScreenRectContainsPoint(_buttonsIconRect, touch.position))
					{
						World._buttonsEnabled = !World._buttonsEnabled;
					}
				}
			}
		}
		
		if(World._joystickConnected && !Achievements._overlayEnabled)
		{
			// Reset every frame, so the flag set on release lasts a single frame. A press of
			// Action only arms the wait; the release triggers the action.
			_joystickActionButtonPressed = false;
			if(_waitForActionJoystickButtonUp)
			{
				if(!Input.GetButton("Action"))
				{
					_waitForActionJoystickButtonUp = false;
					_joystickActionButtonPressed = true;
				}
			}
			else if(Input.GetButton("Action"))
			{
				_waitForActionJoystickButtonUp = true;
			}
			
			// Each tilt or D-pad press moves the highlight one step. Movement is blocked until the
			// axis returns to 0 and neither D-pad button is pressed this frame, so holding the
			// stick does not scroll continuously.
			if(_waitForVerticalJoystickStop)
			{
				if(Input.GetAxis("Vertical") == 0 && !Input.GetKeyDown(KeyCode.JoystickButton14) && !Input.GetKeyDown(KeyCode.JoystickButton16))
				{
					_waitForVerticalJoystickStop = false;
				}
			}
			else if(Input.GetAxis("Vertical") > 0 || Input.GetKeyDown(KeyCode.JoystickButton14))
			{
				_waitForVerticalJoystickStop = true;
				_currentSelectedVerticalMenuItem--;
				if(_currentSelectedVerticalMenuItem < 0)
				{
					_currentSelectedVerticalMenuItem = 0;
				}
			}
			else if(Input.GetAxis("Vertical") < 0 || Input.GetKeyDown(KeyCode.JoystickButton16))
			{
				_waitForVerticalJoystickStop = true;
				_currentSelectedVerticalMenuItem++;
				if(_currentSelectedVerticalMenuItem >= _menuButtonCount)
				{
					_currentSelectedVerticalMenuItem = _menuButtonCount - 1;
				}
			}
			
			// Same one-step scheme for the two confirm buttons; the index only ever takes 0 or 1.
			if(_waitForHorizontalJoystickStop)
			{
				if(Input.GetAxis("Horizontal") == 0 && !Input.GetKeyDown(KeyCode.JoystickButton15) && !Input.GetKeyDown(KeyCode.JoystickButton17))
				{
					_waitForHorizontalJoystickStop = false;
				}
			}
			else if(Input.GetAxis("Horizontal") > 0 || Input.GetKeyDown(KeyCode.JoystickButton15))
			{
				_waitForHorizontalJoystickStop = true;
				_currentSelectedHorizontalMenuItem++;
				if(_currentSelectedHorizontalMenuItem > 1)
				{
					_currentSelectedHorizontalMenuItem = 1;
				}
			}
			else if(Input.GetAxis("Horizontal") < 0 || Input.GetKeyDown(KeyCode.JoystickButton17))
			{
				_waitForHorizontalJoystickStop = true;
				_currentSelectedHorizontalMenuItem--;
				if(_currentSelectedHorizontalMenuItem < 0)
				{
					_currentSelectedHorizontalMenuItem = 0;
				}
			}
		}
		
		if(World._gameStarted)
		{
			// Requires a fresh press followed by its release before resuming. A release of the
			// same button that opened the menu therefore does not close it immediately.
			if(_waitForButtonUp)
			{
				if(Input.GetButtonUp("Main Menu"))
				{
					_waitForButtonUp = false;
					
					ContinueGame();
				}
			}
			else if(Input.GetButtonDown("Main Menu"))
			{
				_waitForButtonUp = true;
			}
		}
		
		// Background music fades are only driven while on the title screen.
		if(!World._gameStarted)
		{
			Sounds.UpdateBackgroundFade();
		}
	}
	
	/// <summary>
	/// Converts reference units into pixels for the current _state and centers the active group on
	/// screen. At scale 1 the main group spans 300 pixels, so its top is _screenCenterY - 150.
	/// </summary>
	protected override void UpdateSizes()
	{
		World._styles[World.Styles.MENU].RecalcSize();
		
		_buttonHeight = _scaleY * _originalButtonHeight;
			
		// The language list computes its own positions in UpdateChangeLanguage, so only the button
		// width is needed here.
		if(_state == States.CHANGE_LANGUAGE)
		{
			_mainButtonWidth = _scaleX * _originalMainButtonWidth;
		}		
		else if(_state == States.MAIN || _state == States.OPTIONS)
		{
			_mainButtonWidth = _scaleX * _originalMainButtonWidth;
			
			if(_originalContinueY != -1)
			{
				_continueY = _scaleY * _originalContinueY;
			}
			
			_newGameY = _scaleY * _originalNewGameY;
			
			if(_originalCreditsY != -1)
			{
				_creditsY = _scaleY * _originalCreditsY;
			}
			
			if(_originalExitY != -1)
			{
				_exitY = _scaleY * _originalExitY;
			}
			
			float mainHeight = _scaleY * _originalMainHeight;
			float groupHeight = mainHeight / 2;
			
			_mainGroupX = _screenCenterX - _mainButtonWidth / 2;
			_mainGroupY = _screenCenterY - groupHeight;
		}
		else if(_state == States.NEW_GAME_CONFIRM || _state == States.EXIT_CONFIRM)
		{		
			_confirmWidth = _scaleX * _originalConfirmWidth;
			_confirmButtonWidth = _scaleX * _originalConfirmButtonWidth;
			// The question's height comes from the menu style wrapping the new-game question text
			// at the dialog width. The buttons sit directly under it because _originalButtonsDist
			// is 0.
			_confirmQuestionHeight = _menuStyle.CalcHeight(new GUIContent(_newGameConfirm), _confirmWidth);
			_confirmTextOffsetX = _scaleX * _originalConfirmTextOffsetX;
			
			_confirmButtonOffsetY = _confirmQuestionHeight + _scaleY * _originalButtonsDist;
			_confirmYesOffsetX = _scaleX * _originalConfirmYesOffsetX;
			_confirmNoOffsetX = _scaleX * _originalConfirmNoOffsetX;
			
			float confirmHeight = _confirmButtonOffsetY + _scaleY * _originalButtonHeight;
			float groupHeight = confirmHeight / 2;
			
			_confirmGroupX = _screenCenterX - _confirmWidth / 2;
			_confirmGroupY = _screenCenterY - groupHeight;
		}
		
		// Icon offsets are scaled by _scaleY on both axes, while the icons keep their texture
		// pixel size. The achievements icon sits at the top-left; the buttons icon sits at the
		// bottom-left, its top at Screen.height minus its height minus the scaled margin.
		_achievementsIconRect = new Rect(_mobileIconPos.x * _scaleY, _mobileIconPos.y * _scaleY, _achievementsIcon.width, _achievementsIcon.height);
		_buttonsIconRect = new Rect(_mobileIconPos.x * _scaleY, Screen.height - _buttonsIcon.height - _mobileIconPos.y * _scaleY, _buttonsIcon.width, _buttonsIcon.height);
	}
	
	/// <summary>
	/// Only one of the screen methods matches _state. When a method changes _state, the new screen
	/// is drawn on the next GUI pass.
	/// </summary>
	private void OnGUI()
	{		
		GUI.depth = 0;
		
		if(_background)
		{
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), _backgroundTexture);
		}
		
		if(_showInterface)
		{
			if(_state == States.MAIN)
			{
				UpdateMain();
			}
			
			if(_state == States.NEW_GAME_CONFIRM)
			{
				UpdateNewGameConfirm();
			}
			
			if(_state == States.EXIT_CONFIRM)
			{
				UpdateExitConfirm();
			}
			
			if(_state == States.CHANGE_LANGUAGE)
			{
				UpdateChangeLanguage();
			}
			
			// Resets the tint left by the menu buttons so the icons are drawn untinted.
			GUI.color = new Color(1, 1, 1);
			GUI.DrawTexture(_achievementsIconRect, _achievementsIcon);
			if(_achievementsActive)
			{
				GUI.DrawTexture(_achievementsIconRect, _achievementsActiveIcon);
			}
			
			if(!World._joystickConnected)
			{
				if(World._buttonsEnabled)
				{
					GUI.DrawTexture(_buttonsIconRect, _buttonsActiveIcon);
				}
				else
				{
					GUI.DrawTexture(_buttonsIconRect, _buttonsIcon);
				}
			}
		}
	}
	
	/// <summary>
	/// Draws the visible main buttons inside a group at the centered origin, so each button's Y is
	/// relative to the group. A button fires on a mouse or touch click, or when the joystick
	/// release flag is set and its position in the drawn order equals the highlighted index.
	/// </summary>
	private void UpdateMain()
	{	
		GUI.BeginGroup(new Rect(_mainGroupX, _mainGroupY, Screen.width, Screen.height));
		
		Color unselectedColor = new Color(0.5f, 0.5f, 0.5f);
		Color selectedColor =  new Color(1, 1, 1);
		// Counts buttons in the same order Awake counted them, so the index lines up with
		// _currentSelectedVerticalMenuItem.
		int buttonCount = 0;
		
		if(_originalContinueY != -1)
		{
			if(World._joystickConnected)
			{
				if(buttonCount == _currentSelectedVerticalMenuItem)
				{
					GUI.color = selectedColor;
				}
				else
				{
					GUI.color = unselectedColor;
				}
			}
			if(GUI.Button(new Rect(0, _continueY, _mainButtonWidth, _buttonHeight), _continue, _menuStyle) ||
				(_joystickActionButtonPressed && buttonCount == _currentSelectedVerticalMenuItem))
			{
				if(_clickEnabled)
				{
					// From the pause menu Continue resumes directly; from the title it starts a
					// darkening transition with the LOAD_LEVEL action.
					if(World._gameStarted)
					{
						ContinueGame();
					}
					else
					{
						ScreenDarken.Run(ScreenDarken.Actions.LOAD_LEVEL);
					}
					
					Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
					_clickEnabled = false;
				}
			}
			buttonCount++;
		}
		
		if(World._joystickConnected)
		{
			if(buttonCount == _currentSelectedVerticalMenuItem)
			{
				GUI.color = selectedColor;
			}
			else
			{
				GUI.color = unselectedColor;
			}
		}
		if(GUI.Button(new Rect(0, _newGameY, _mainButtonWidth, _buttonHeight), _newGame, _menuStyle) ||
			(_joystickActionButtonPressed && buttonCount == _currentSelectedVerticalMenuItem))
		{
			if(_clickEnabled)
			{
				// An existing autosave makes New Game ask for confirmation first. The release flag
				// is cleared so the same joystick press cannot also trigger Yes in the dialog
				// during another GUI pass this frame.
				if(_autosaveEnabled)
				{
					_joystickActionButtonPressed = false;
					
					_state = States.NEW_GAME_CONFIRM;
				}
				else
				{
					ScreenDarken.Run(ScreenDarken.Actions.NEW_GAME);
					_clickEnabled = false;
				}
				
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
			}
		}
		buttonCount++;
		
		if(_originalCreditsY != -1)
		{
			if(World._joystickConnected)
			{
				if(buttonCount == _currentSelectedVerticalMenuItem)
				{
					GUI.color = selectedColor;
				}
				else
				{
					GUI.color = unselectedColor;
				}
			}
			if(GUI.Button(new Rect(0, _creditsY, _mainButtonWidth, _buttonHeight), _credits, _menuStyle) ||
				(_joystickActionButtonPressed && buttonCount == _currentSelectedVerticalMenuItem))
			{
				// Credits reacts only when World._creditsEnabled is set.
				if(_clickEnabled && World._creditsEnabled)
				{
					ScreenDarken.Run(ScreenDarken.Actions.CREDITS);
					Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
					
					_clickEnabled = false;
				}
			}
			buttonCount++;
		}
		
		if(_originalExitY != -1)
		{
			if(World._joystickConnected)
			{
				if(buttonCount == _currentSelectedVerticalMenuItem)
				{
					GUI.color = selectedColor;
				}
				else
				{
					GUI.color = unselectedColor;
				}
			}
			if(GUI.Button(new Rect(0, _exitY, _mainButtonWidth, _buttonHeight), _exit, _menuStyle) ||
				(_joystickActionButtonPressed && buttonCount == _currentSelectedVerticalMenuItem))
			{
				if(_clickEnabled)
				{
					_joystickActionButtonPressed = false;
					
					_state = States.EXIT_CONFIRM;
					
					Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
				}
			}
			buttonCount++;
		}
		
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Lists five languages. Picking the current one returns to the main screen; picking another
	/// saves it under the "Language" preference and quits the application. Escape goes back without
	/// choosing.
	/// </summary>
	private void UpdateChangeLanguage()
	{
		float height = 0;
		
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			_state = States.MAIN;
			return;
		}
		
		_mainGroupX = _screenCenterX - _mainButtonWidth / 2;
		// Five buttons of 150 units make 750, so moving up 375 scaled units centers the list
		// vertically.
		_mainGroupY = _screenCenterY - 375 * _scaleY;
		
		
		GUI.BeginGroup(new Rect(_mainGroupX, _mainGroupY, Screen.width, Screen.height));
		
		if(GUI.Button(new Rect(0, height, _mainButtonWidth, _buttonHeight), World._strings["menuLanguageEnglish_" + World._language], World._styles[World.Styles.MENU].style))
		{
			if(_clickEnabled)
			{
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
				
				if(World._language == "EN")
				{
					_state = States.MAIN;
					// The early return has to close the group opened above, or GUI.BeginGroup and
					// GUI.EndGroup would be unbalanced for this pass.
					GUI.EndGroup();
					return;
				}
				else
				{
					// A failure to save is only written to the console log; the application still
					// quits.
					try
					{
						PlayerPrefs.SetString("Language", "EN");
						PlayerPrefs.Save();
					}
					catch(System.Exception e)
					{
						World._console.AddLog("EXCEPTION: an error occured while trying to save 'Language' setting.");
						World._console.AddLog(e.Message);
					}
					
					Application.Quit();
				}
			}
		}
		height += _originalButtonHeight * _scaleY;
		
		if(GUI.Button(new Rect(0, height, _mainButtonWidth, _buttonHeight), World._strings["menuLanguageGerman_" + World._language], World._styles[World.Styles.MENU].style))
		{
			if(_clickEnabled)
			{
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
				
				if(World._language == "GE")
				{
					_state = States.MAIN;
					GUI.EndGroup();
					return;
				}
				else
				{
					try
					{
						PlayerPrefs.SetString("Language", "GE");
						PlayerPrefs.Save();
					}
					catch(System.Exception e)
					{
						World._console.AddLog("EXCEPTION: an error occured while trying to save 'Language' setting.");
						World._console.AddLog(e.Message);
					}
					
					Application.Quit();
				}
			}
		}
		height += _originalButtonHeight * _scaleY;
		
		if(GUI.Button(new Rect(0, height, _mainButtonWidth, _buttonHeight), World._strings["menuLanguagePolish_" + World._language], World._styles[World.Styles.MENU].style))
		{
			if(_clickEnabled)
			{
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
				
				if(World._language == "PL")
				{
					_state = States.MAIN;
					GUI.EndGroup();
					return;
				}
				else
				{
					try
					{
						PlayerPrefs.SetString("Language", "PL");
						PlayerPrefs.Save();
					}
					catch(System.Exception e)
					{
						World._console.AddLog("EXCEPTION: an error occured while trying to save 'Language' setting.");
						World._console.AddLog(e.Message);
					}
					
					Application.Quit();
				}
			}
		}
		height += _originalButtonHeight * _scaleY;
		
		if(GUI.Button(new Rect(0, height, _mainButtonWidth, _buttonHeight), World._strings["menuLanguageRussian_" + World._language], World._styles[World.Styles.MENU].style))
		{
			if(_clickEnabled)
			{
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
				
				if(World._language == "RU")
				{
					_state = States.MAIN;
					GUI.EndGroup();
					return;
				}
				else
				{
					try
					{
						PlayerPrefs.SetString("Language", "RU");
						PlayerPrefs.Save();
					}
					catch(System.Exception e)
					{
						World._console.AddLog("EXCEPTION: an error occured while trying to save 'Language' setting.");
						World._console.AddLog(e.Message);
					}
					
					Application.Quit();
				}
			}
		}
		height += _originalButtonHeight * _scaleY;
		
		if(GUI.Button(new Rect(0, height, _mainButtonWidth, _buttonHeight), World._strings["menuLanguageJapan_" + World._language], World._styles[World.Styles.MENU].style))
		{
			if(_clickEnabled)
			{
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
				
				if(World._language == "JP")
				{
					_state = States.MAIN;
					GUI.EndGroup();
					return;
				}
				else
				{
					try
					{
						PlayerPrefs.SetString("Language", "JP");
						PlayerPrefs.Save();
					}
					catch(System.Exception e)
					{
						World._console.AddLog("EXCEPTION: an error occured while trying to save 'Language' setting.");
						World._console.AddLog(e.Message);
					}
					
					Application.Quit();
				}
			}
		}
		height += _originalButtonHeight * _scaleY;
		
		GUI.EndGroup();
	}
	
	
	/// <summary>
	/// Shows the question and the Yes/No pair. Yes starts the NEW_GAME darkening transition; No
	/// goes back to the main screen. The joystick picks between them with
	/// _currentSelectedHorizontalMenuItem.
	/// </summary>
	private void UpdateNewGameConfirm()
	{
		Color unselectedColor = new Color(0.5f, 0.5f, 0.5f);
		Color selectedColor = new Color(1, 1, 1);
		
		GUI.BeginGroup(new Rect(_confirmGroupX, _confirmGroupY, Screen.width, Screen.height));
		
		// The question is always drawn in the dimmed tint, whatever is highlighted.
		GUI.color = unselectedColor;
		GUI.Label(new Rect(_confirmTextOffsetX, 0, _confirmWidth, _confirmQuestionHeight), _newGameConfirm, _menuStyle);
		
		
		if(World._joystickConnected)
		{
			if(_currentSelectedHorizontalMenuItem == 0)
			{
				GUI.color = selectedColor;
			}
			else
			{
				GUI.color = unselectedColor;
			}
		}
		if(GUI.Button(new Rect(_confirmYesOffsetX, _confirmButtonOffsetY, _confirmButtonWidth, _buttonHeight), _yes, _menuStyle) ||
			(_joystickActionButtonPressed && _currentSelectedHorizontalMenuItem == 0))
		{
			if(_clickEnabled)
			{
				ScreenDarken.Run(ScreenDarken.Actions.NEW_GAME);
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
				
				_clickEnabled = false;
			}
		}
		if(World._joystickConnected)
		{
			if(_currentSelectedHorizontalMenuItem == 1)
			{
				GUI.color = selectedColor;
			}
			else
			{
				GUI.color = unselectedColor;
			}
		}
		if(GUI.Button(new Rect(_confirmNoOffsetX, _confirmButtonOffsetY, _confirmButtonWidth, _buttonHeight), _no, _menuStyle) ||
			(_joystickActionButtonPressed && _currentSelectedHorizontalMenuItem == 1))
		{
			if(_clickEnabled)
			{
				// Cleared so the same joystick release cannot fire a main-menu button once the
				// state switches back.
				_joystickActionButtonPressed = false;
				
				_state = States.MAIN;
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
			}
		}
		
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Same layout as the new-game dialog, but Yes quits the application. The label's height is
	/// taken from the menu style's font size instead of a measured height.
	/// </summary>
	private void UpdateExitConfirm()
	{
		Color unselectedColor = new Color(0.5f, 0.5f, 0.5f);
		Color selectedColor = new Color(1, 1, 1);
		
		GUI.BeginGroup(new Rect(_confirmGroupX, _confirmGroupY, Screen.width, Screen.height));
		
		GUI.color = unselectedColor;
		GUI.Label(new Rect(_confirmTextOffsetX, 0, _confirmWidth, World._styles[World.Styles.MENU].style.fontSize), _exitConfirm, _menuStyle);
		
		if(World._joystickConnected)
		{
			if(_currentSelectedHorizontalMenuItem == 0)
			{
				GUI.color = selectedColor;
			}
			else
			{
				GUI.color = unselectedColor;
			}
		}
		if(GUI.Button(new Rect(_confirmYesOffsetX, _confirmButtonOffsetY, _confirmButtonWidth, _buttonHeight), _yes, _menuStyle) ||
			(_joystickActionButtonPressed && _currentSelectedHorizontalMenuItem == 0))
		{
			if(_clickEnabled)
			{
				_state = States.EXIT;
				Application.Quit();
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
				
				_clickEnabled = false;
			}
		}
		if(World._joystickConnected)
		{
			if(_currentSelectedHorizontalMenuItem == 1)
			{
				GUI.color = selectedColor;
			}
			else
			{
				GUI.color = unselectedColor;
			}
		}
		if(GUI.Button(new Rect(_confirmNoOffsetX, _confirmButtonOffsetY, _confirmButtonWidth, _buttonHeight), _no, _menuStyle) ||
			(_joystickActionButtonPressed && _currentSelectedHorizontalMenuItem == 1))
		{
			if(_clickEnabled)
			{
				_joystickActionButtonPressed = false;
				
				_state = States.MAIN;
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomCommonAudio("click_aka_sanity"));
			}
		}
		
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Closes the pause menu by destroying its GameObject, resumes the world and restores the state
	/// saved by Run. From the title screen the object is kept.
	/// </summary>
	private void ContinueGame()
	{
		World._console.AddLog("Continue game.");
		
		if(World._gameStarted)
		{
			Destroy(_mainMenuObject);
		}
		
		World.ResumeGame();
		World._state = _prevGameState;
	}
	
	/// <summary>
	/// Hides or shows the buttons and icons. The background, joystick tracking and the "Main Menu"
	/// button keep working while hidden.
	/// </summary>
	public void ShowInterface(bool show)
	{
		_showInterface = show;
	}
	
	/// <summary>
	/// Opens a new menu instance. AddComponent triggers Awake right away, so the World flags must
	/// already describe the current game. The forest ambience starts only when no game is running,
	/// won or lost.
	/// </summary>
	public static void Run(World.States gameState)
	{
		World._console.AddLog("MAIN MENU opened.");
		
		_mainMenuObject = new GameObject("MainMenu");
		_mainMenuScript = _mainMenuObject.AddComponent<MainMenu>();
		
		_prevGameState = gameState;
		
		if(!World._gameOver && !World._gameWin && !World._gameStarted)
		{
			Sounds.PlayContinuousSound(Sounds._mainBgSource, Sounds._commonAudio["forest_crickets_hum"], true, true);
		}
		
		// Clears any achievements latch left over from a previous menu instance.
		_achievementsActive = false;
	}
}
