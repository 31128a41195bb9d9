using UnityEngine;
using System.Collections.Generic;

// The scenes are filled by the issue "Behind the licence check: settings, the start screens, Movie and the main menu".
public class Movie {
	public enum SceneNames { HARD_WORK, LOST_DIARY, MAX_HEADACHE, STAY_IN_HOUSE, MEET_GIRL };

	public static Dictionary<string, SceneNames> _sceneNames = new Dictionary<string, SceneNames>();

	public static void Initialize() {
	}

	public static void PlayStartScenes() {
	}

	public static void Play(SceneNames scene, bool final = false) {
	}
}
