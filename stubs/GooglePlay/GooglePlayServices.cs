// Stand-in for Google Play game services (the achievements the Android build unlocks): it keeps the
// unlocked achievements and the increments in memory and logs each; the achievements UI is only
// logged, as there is no Google Play here.
using System.Collections.Generic;
using UnityEngine;

public static class GooglePlayServices {
	static HashSet<string> _unlocked = new HashSet<string>();
	static Dictionary<string, int> _increments = new Dictionary<string, int>();

	public static void Initialize() {
		Debug.Log("GooglePlayServices: signed in.");
	}

	public static void SetAchievement(string name) {
		_unlocked.Add(name);
		Debug.Log("GooglePlayServices: achievement '" + name + "' unlocked.");
	}

	public static void SetIncAchievement(string name) {
		int steps;
		_increments.TryGetValue(name, out steps);
		_increments[name] = ++steps;
		Debug.Log("GooglePlayServices: achievement '" + name + "' incremented to " + steps + ".");
	}

	public static void ShowAchievementsUI() {
		Debug.Log("GooglePlayServices: the achievements UI would open (" + _unlocked.Count + " unlocked).");
	}
}
