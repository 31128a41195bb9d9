using UnityEngine;

// Saving and loading are filled by the issue "The night's course: dawn, timeline, other houses, restart, endings, diary, hiding, and Autosave".
public class Autosave {
	public static void SaveParameters() {
	}

	public static void LoadParameters() {
	}
}
