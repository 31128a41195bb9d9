using UnityEngine;
using System.Collections.Generic;

public class Movie {
	public enum SceneNames { HARD_WORK, LOST_DIARY, MAX_HEADACHE, STAY_IN_HOUSE, MEET_GIRL };

	public static Dictionary<string, SceneNames> _sceneNames;

	public static void Initialize() {
		_sceneNames = new Dictionary<string, SceneNames>();
		_sceneNames["hard_work"] = SceneNames.HARD_WORK;
		_sceneNames["lost_diary"] = SceneNames.LOST_DIARY;
	}

	static void PlayMovie(string movieName) {
		World._state = World.States.MOVIE;
		World._console.AddLog("Play movie '" + movieName + "'.");
		Handheld.PlayFullScreenMovie(movieName + ".mp4");
	}

	public static void PlayStartScenes() {
		PlayMovie("start_scenes");
		ScreenDarken.Run(ScreenDarken.Actions.DISCLAIMER);
	}

	// final: only shows the ending, the game goes on
	public static void Play(SceneNames scene, bool final = false) {
		World.States prevState = World._state;
		PlayMovie(scene.ToString().ToLower());
		if (final || scene == SceneNames.HARD_WORK || scene == SceneNames.LOST_DIARY) {
			World._state = prevState;
			return;
		}
		// the ending: the game is lost or won, and what is left of it goes in the darkness before the menu
		World._gameOver = scene == SceneNames.MAX_HEADACHE;
		World._gameWin = !World._gameOver;
		World._gameStarted = false;
		PlayerPrefs.DeleteKey("Autosave");
		ScreenDarken.Run(ScreenDarken.Actions.MAIN_MENU);
	}
}
