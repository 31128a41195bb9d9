// Stand-in for the Unity engine's Resources (UnityEngine.Resources, TextAsset): only the members the game
// calls. A text file under Assets/Resources (.xml, .txt, .bytes) is a TextAsset. The game's art is
// missing, so any other path gives a blank placeholder, one object per path, whose type comes from
// the placeholder list Resources/placeholders.txt, with the textures' size and the clips' length.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine {
	public sealed class TextAsset : Object {
		public string text { get; internal set; }
	}

	public static class Resources {
		static Dictionary<string, Object> _loaded = new Dictionary<string, Object>();
		static Dictionary<string, string[]> _folders;
		static List<KeyValuePair<Regex, string[]>> _children;

		static string Folder { get { return Path.Combine(Application.dataPath, "Resources"); } }

		public static Object Load(string path) {
			Object asset;
			if (!_loaded.TryGetValue(path, out asset)) {
				asset = LoadText(path) ?? CreatePlaceholder(path);
				if ((object)asset != null) _loaded[path] = asset;
			}
			return asset;
		}

		public static void UnloadAsset(Object assetToUnload) { }
		public static void UnloadUnusedAssets() { }

		static TextAsset LoadText(string path) {
			foreach (var extension in new[] { ".xml", ".txt", ".bytes" }) {
				string file = Path.Combine(Folder, path + extension);
				if (File.Exists(file)) return new TextAsset { _name = Path.GetFileName(path), text = File.ReadAllText(file) };
			}
			return null;
		}

		static void ReadPlaceholderList() {
			_folders = new Dictionary<string, string[]>();
			_children = new List<KeyValuePair<Regex, string[]>>();
			foreach (var line in File.ReadAllLines(Path.Combine(Folder, "placeholders.txt"))) {
				string[] words = line.Trim().Split(new[] { ' ', '\t' }, System.StringSplitOptions.RemoveEmptyEntries);
				if (words.Length < 2 || words[0].StartsWith("#")) continue;
				if (words[0].Contains("*")) {
					var pattern = new Regex("^" + Regex.Escape(words[0]).Replace("\\*", "[^/]*") + "$");
					_children.Add(new KeyValuePair<Regex, string[]>(pattern, words[1..]));
				}
				else {
					_folders[words[0]] = words[1..];
				}
			}
		}

		// The entry of the deepest listed folder that holds the path: its type, then its size or length.
		static string[] FolderEntry(string path) {
			string[] entry;
			for (int end = path.LastIndexOf('/'); end > 0; end = path.LastIndexOf('/', end - 1)) {
				if (_folders.TryGetValue(path.Substring(0, end), out entry)) return entry;
			}
			return new[] { "GameObject" };
		}

		static Object CreatePlaceholder(string path) {
			if (_folders == null) ReadPlaceholderList();
			string name = Path.GetFileName(path);
			string[] folder = FolderEntry(path);
			float size = folder.Length > 1 ? float.Parse(folder[1], System.Globalization.CultureInfo.InvariantCulture) : 1f;
			switch (folder[0]) {
				case "Data": return null;
				case "AudioClip": return new AudioClip { _name = name, _length = size };
				case "Texture2D": return new Texture2D((int)size, (int)size) { _name = name };
				case "Font": return new Font { _name = name };
				case "Material": return new Material(Shader.Find("Diffuse")) { _name = name };
			}
			GameObject prefab = GameObject.CreatePlaceholder(name, true);
			foreach (var entry in _children) {
				if (!entry.Key.IsMatch(path)) continue;
				foreach (var child in entry.Value) prefab.transform.Find(child);
			}
			return prefab;
		}
	}
}
