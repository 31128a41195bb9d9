/*
 * Shows one diary page from World._strings over the game and closes it on a key press. Run checks
 * the key, counts child pages, pauses the game, creates the component and switches the world to
 * the diary state; the static fields it sets are what Stop later reads. Update waits a second and
 * for all keys to be released before any key press calls Stop. Stop either hands over to
 * ScreenDarken for a level change or destroys the page and returns to the house.
 */
using UnityEngine;

public class Diary : MonoBehaviour
{
	public static Diary _diaryScript;
	public static bool _diaryEnabled;
	public static GameObject _scriptObject = null;
	States _state;
	static string _property;
	public string _pageText;
	public static int _childDiaryPagesFoundCount;
	static ScreenDarken.Actions _diaryAction;
	bool _waitForButtonUp;
	float _startTime;
	
	enum States
	{
		RUN,
		STOP
	}
	
	public static void ResetOnNewGame()
	{
		// Only developer builds start with the diary enabled.
		_diaryEnabled = false;
		if (World._developer)
			_diaryEnabled = true;
	}
	
	void Awake()
	{
		_state = States.RUN;
		_waitForButtonUp = true;
		_startTime = Time.realtimeSinceStartup;
	}
	
	void Update()
	{
		if (_state == States.RUN) UpdateRun();
	}

	void UpdateRun()
	{
		// Uses realtimeSinceStartup, which keeps counting regardless of Time.timeScale, and
		// ignores input while the console is open.
		if (Time.realtimeSinceStartup - _startTime > 1f && !World._console._consoleRunning && World._state == World.States.DIARY)
		{
			if (_waitForButtonUp)
			{
				// Waits until every key is released so the press that opened the diary cannot also
				// close it.
				if (!Input.anyKey)
					_waitForButtonUp = false;
			}
			else if (Input.anyKeyDown)
			{
                Stop();
            }
		}
	}
	
	public static bool Run(string property, ScreenDarken.Actions action = ScreenDarken.Actions.NONE)
	{
		if (World._strings.ContainsKey(property))
		{
			// Pages whose key begins "child_page" count toward the found total and update three
			// achievements; "child_page_end" keys are excluded.
			if (property.StartsWith("child_page") && !property.StartsWith("child_page_end"))
			{
				_childDiaryPagesFoundCount++;
				World.SetAchievement("YOUR_ACHIEVEMENT_ID_1", 100d, false);
				World.SetAchievement("YOUR_ACHIEVEMENT_ID_2", 0d, true);
				World.SetAchievement("YOUR_ACHIEVEMENT_ID_3", 0d, true);
			}
			World._console.AddLog("Open DIARY.", false);
			_property = property;
			_diaryAction = action;
			// For a level-change timeline the screen goes black; every other case pauses the game
			// with true.
			if (_diaryAction == ScreenDarken.Actions.NEXT_LEVEL_TIMELINE)
			{
				World._gameCamera.SwitchOnBlackBg(false);
				World.PauseGame(false);
			}
			else
				World.PauseGame(true);
			_scriptObject = new GameObject("Diary");
			_diaryScript = _scriptObject.AddComponent<Diary>();
			_diaryScript.ShowEntry(property);
			House._hud.SwitchOnDiary();
			Sounds.PlayContinuousSound(Sounds._mainBgSource, Sounds._audio["diary_read"], false, true, -1f, true);
			World._state = World.States.DIARY;
			return true;
		}
		else
		{
			World._console.AddLog("There is no property '" + property + "' in strings.xml.", false);
			// Nothing is created and the state is unchanged when the key is missing.
			return false;
		}
	}
	
	public void ShowEntry(string property)
	{
		World._console.AddLog("Show diary entry '" + property + "'.", false);
		_pageText = World._strings[property];
	}
	
	/// <summary>
	/// Depends on _diaryScript, _diaryAction and _property set by a previous Run.
	/// </summary>
	public static void Stop()
	{
		World._console.AddLog("Close DIARY.", false);
		_diaryScript._state = States.STOP;
		if (_diaryAction == ScreenDarken.Actions.NEXT_LEVEL_TIMELINE)
		{
			// On this path the diary object is left in place and the game stays paused here;
			// ScreenDarken takes over.
			ScreenDarken.Run(_diaryAction);
		}
		else
		{
			Destroy(_scriptObject);
			House._hud.SwitchOnHouse(false);
			// Clears input so the key that closed the diary is not also read by the house.
			Input.ResetInputAxes();
			World.ResumeGame(-1f);
			World._state = World.States.HOUSE;
			// The "diary_close" phrase is queued unless this was a child page on level 1.
			if (House._level != 1 || !_property.StartsWith("child_page"))
				TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "diary_close", 0f, false, false, false);
			Sounds._mainBgSource.clip = null;
			Sounds._mainBgSource.volume = 0f;
		}
	}
	
}
