// Stand-in for Google Play's expansion-file downloader (the Android build's OBB files): the expansion
// folder is under the game's data folder, an OBB path is null where its file is absent, and a
// fetch is only logged, as there is no Google Play here.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader {
	const string _package = "com.BrameNo.KnockKnock";
	const int _version = 1;

	public static string GetExpansionFilePath() {
		return Path.Combine(Application.dataPath, "Android", "obb", _package);
	}

	public static string GetMainOBBPath(string expansionFilePath) {
		return ObbPath(expansionFilePath, "main");
	}

	public static string GetPatchOBBPath(string expansionFilePath) {
		return ObbPath(expansionFilePath, "patch");
	}

	static string ObbPath(string expansionFilePath, string kind) {
		string path = Path.Combine(expansionFilePath, kind + "." + _version + "." + _package + ".obb");
		return File.Exists(path) ? path : null;
	}

	public static void FetchOBB() {
		Debug.Log("GooglePlayDownloader: the expansion files would be fetched.");
	}
}
