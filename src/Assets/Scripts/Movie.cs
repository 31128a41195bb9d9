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
		World._gameStarted = false;
		PlayerPrefs.DeleteKey("Autosave");
		World.DestroyGameObjects(false);
		Object.Destroy(World._heroObject);
		ScreenDarken.Run(ScreenDarken.Actions.MAIN_MENU);
	}
}
