// Stand-in for the Unity engine's input (UnityEngine.Input, KeyCode, Touch, TouchPhase): only the members
// the game calls, fed by the host through InputDevice one frame at a time. Touches are also the
// mouse, as on a phone: a finger counts as a key for anyKey, and lifting it clicks the GUI there.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public enum KeyCode {
		None, Backspace, Tab, Return, Escape, Space, Delete,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow, DownArrow, RightArrow, LeftArrow, PageUp, PageDown, Home, End,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Mouse0,
		JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
		JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
		JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
		JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch {
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input {
		internal static HashSet<string> _held = new HashSet<string>(), _down = new HashSet<string>(), _up = new HashSet<string>();
		internal static Dictionary<string, float> _axes = new Dictionary<string, float>();
		internal static List<Touch> _touches = new List<Touch>();
		internal static string _inputString = string.Empty;
		internal static string[] _joysticks = new string[0];
		internal static bool _reset;
		internal static List<Action> _pending = new List<Action>();

		static string Key(KeyCode key) { return "key:" + key; }
		static string Button(string name) { return "button:" + name; }

		public static bool GetKey(KeyCode key) { return !_reset && _held.Contains(Key(key)); }
		public static bool GetKeyDown(KeyCode key) { return !_reset && _down.Contains(Key(key)); }
		public static bool GetKeyUp(KeyCode key) { return !_reset && _up.Contains(Key(key)); }
		public static bool GetButton(string buttonName) { return !_reset && _held.Contains(Button(buttonName)); }
		public static bool GetButtonDown(string buttonName) { return !_reset && _down.Contains(Button(buttonName)); }
		public static bool GetButtonUp(string buttonName) { return !_reset && _up.Contains(Button(buttonName)); }

		public static float GetAxis(string axisName) {
			float value;
			return !_reset && _axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		public static bool anyKey { get { return !_reset && (_held.Count > 0 || _touches.Count > 0); } }
		public static bool anyKeyDown {
			get { return !_reset && (_down.Count > 0 || _inputString.Length > 0 || _touches.Exists(t => t.phase == TouchPhase.Began)); }
		}
		public static string inputString { get { return _inputString; } }

		public static Touch[] touches { get { return _touches.ToArray(); } }
		public static int touchCount { get { return _touches.Count; } }
		public static Touch GetTouch(int index) { return _touches[index]; }

		public static string[] GetJoystickNames() { return (string[])_joysticks.Clone(); }

		public static void ResetInputAxes() { _reset = true; }

		internal static void BeginFrame() {
			_reset = false;
			_touches.RemoveAll(t => t.phase == TouchPhase.Ended);
			for (int i = 0; i < _touches.Count; i++) {
				Touch touch = _touches[i];
				touch.phase = TouchPhase.Stationary;
				_touches[i] = touch;
			}
			foreach (var change in _pending) change();
			_pending.Clear();
		}

		internal static void EndFrame() {
			_down.Clear();
			_up.Clear();
			_inputString = string.Empty;
		}
	}

	// What the host feeds to Input: each change takes effect at the start of the next frame.
	public static class InputDevice {
		static void Next(Action change) { Input._pending.Add(change); }

		static void Press(string name) { Next(() => { Input._held.Add(name); Input._down.Add(name); }); }
		static void Release(string name) { Next(() => { Input._held.Remove(name); Input._up.Add(name); }); }

		public static void PressKey(KeyCode key) { Press("key:" + key); }
		public static void ReleaseKey(KeyCode key) { Release("key:" + key); }
		public static void PressButton(string name) { Press("button:" + name); }
		public static void ReleaseButton(string name) { Release("button:" + name); }
		public static void SetAxis(string name, float value) { Next(() => Input._axes[name] = value); }
		public static void Type(string text) { Next(() => Input._inputString += text); }
		public static void SetJoysticks(string[] names) { Next(() => Input._joysticks = names); }

		// A new finger down at a screen point (origin bottom left).
		public static void TouchDown(Vector2 position) {
			Next(() => {
				int fingerId = 0;
				while (Input._touches.Exists(t => t.fingerId == fingerId)) fingerId++;
				Input._touches.Add(new Touch { fingerId = fingerId, position = position, phase = TouchPhase.Began });
			});
		}

		// Moves the finger put down last.
		public static void TouchMove(Vector2 position) {
			Next(() => {
				int last = Input._touches.Count - 1;
				if (last < 0) return;
				Input._touches[last] = new Touch { fingerId = Input._touches[last].fingerId, position = position, phase = TouchPhase.Moved };
			});
		}

		// Lifts every finger; lifting one is also a mouse click for the GUI.
		public static void TouchUp() {
			Next(() => {
				for (int i = 0; i < Input._touches.Count; i++) {
					Input._touches[i] = new Touch { fingerId = Input._touches[i].fingerId, position = Input._touches[i].position, phase = TouchPhase.Ended };
					GUI._clickPoint = new Vector2(Input._touches[i].position.x, Screen.height - Input._touches[i].position.y);
				}
			});
		}

		// A click on the GUI button showing this text, the next time it is drawn.
		public static void ClickButton(string text) { GUI._clickText = text; }
		public static bool ClickPending { get { return GUI._clickText != null; } }
	}
}
