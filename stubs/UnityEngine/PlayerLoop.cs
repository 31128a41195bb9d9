// Stand-in for the Unity engine's player loop: the part of the engine that the host drives. One
// RunFrame is one frame of 1/60 s: Start of new behaviours, Update, LateUpdate, OnGUI, then the
// deferred Destroy; time and audio advance with it.
using System.Collections.Generic;

namespace UnityEngine {
	public static class PlayerLoop {
		public const float FrameTime = 1f / 60f;

		static List<GameObject> _sceneObjects = new List<GameObject>();
		static List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		static List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
		static Dictionary<MonoBehaviour, int> _guiDepths = new Dictionary<MonoBehaviour, int>();

		public static bool _quitRequested;

		internal static void Register(GameObject gameObject) { _sceneObjects.Add(gameObject); }
		internal static void Register(MonoBehaviour behaviour) { _behaviours.Add(behaviour); }

		internal static IEnumerable<GameObject> SceneObjects() {
			foreach (var gameObject in _sceneObjects.ToArray()) {
				if (!gameObject._destroyed) yield return gameObject;
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay) {
			_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static bool Runs(MonoBehaviour behaviour) {
			return !behaviour._destroyed && behaviour.enabled && behaviour._gameObject.activeInHierarchy;
		}

		public static void RunFrame() {
			Time.BeginFrame();
			Input.BeginFrame();
			foreach (var behaviour in _behaviours.ToArray()) {
				if (!behaviour._started && Runs(behaviour)) {
					behaviour._started = true;
					behaviour.Send("Start");
				}
			}
			Send("Update");
			Send("LateUpdate");
			GUI.BeginFrame();
			var guiBehaviours = _behaviours.FindAll(b => b._started && b.HasMessage("OnGUI"));
			guiBehaviours.Sort((a, b) => Depth(b).CompareTo(Depth(a)));
			foreach (var behaviour in guiBehaviours) {
				if (!Runs(behaviour)) continue;
				GUI.depth = 0;
				// OnGUI runs once per frame here, whereas Unity calls it once per GUI event, with
				// at least a layout pass and a repaint pass each frame.
				behaviour.Send("OnGUI");
				_guiDepths[behaviour] = GUI.depth;
			}
			GUI.EndFrame();
			DestroyQueued();
			// Audio moves on by a fixed 1/60 s each frame here, not by the real elapsed time as in
			// Unity.
			AudioSource.AdvanceAll(FrameTime);
			Input.EndFrame();
		}

		static int Depth(MonoBehaviour behaviour) {
			int depth;
			return _guiDepths.TryGetValue(behaviour, out depth) ? depth : 0;
		}

		static void Send(string message) {
			foreach (var behaviour in _behaviours.ToArray()) {
				if (behaviour._started && Runs(behaviour)) behaviour.Send(message);
			}
		}

		// Sends a message such as OnApplicationPause or OnApplicationQuit to every behaviour.
		public static void SendToAll(string message, params object[] args) {
			foreach (var behaviour in _behaviours.ToArray()) {
				if (!behaviour._destroyed) behaviour.Send(message, args);
			}
		}

		static void DestroyQueued() {
			var due = _destroyQueue.FindAll(entry => entry.Value <= Time.time);
			_destroyQueue.RemoveAll(entry => entry.Value <= Time.time);
			foreach (var entry in due) DestroyNow(entry.Key);
		}

		static void DestroyNow(Object obj) {
		if (obj._destroyed) return;
		var gameObject = obj as GameObject;
		if (gameObject != null) {
			foreach (var child in gameObject._transform._children.ToArray()) DestroyNow(child._gameObject);
			foreach (var part in gameObject._components.ToArray()) DestroyNow(part);
			if (gameObject._transform._parent != null) gameObject._transform._parent._children.Remove(gameObject._transform);
			gameObject._destroyed = true;
			_sceneObjects.Remove(gameObject);
			return;
		}
		var behaviour = obj as MonoBehaviour;
		if (behaviour != null) {
			if (behaviour._awoken) behaviour.Send("OnDestroy");
			_behaviours.Remove(behaviour);
			_guiDepths.Remove(behaviour);
		}
		var component = obj as Component;
		if (component != null && !(component is Transform)) component._gameObject._components.Remove(component);
		obj._destroyed = true;
	}
	}
}
