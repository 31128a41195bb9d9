// Stand-in for the Unity engine's audio (UnityEngine.AudioClip, AudioSource): only the members the game
// calls. Nothing is heard: a playing source's time advances with the frames, and a clip that does
// not loop stops at its end, its time left there (the game waits for time to reach the clip's length).
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class AudioClip : Object {
		internal float _length = 1f;

		public float length { get { return _length; } }
	}

	public sealed class AudioSource : Behaviour {
		static List<AudioSource> _sources = new List<AudioSource>();
		bool _playing, _paused;

		public AudioSource() { _sources.Add(this); }

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public float time { get; set; }
		public bool isPlaying { get { return _playing; } }

		public void Play() {
			if (clip == null) return;
			if (!_paused) time = 0f;
			_playing = true;
			_paused = false;
		}

		public void Pause() {
			if (_playing) _paused = true;
			_playing = false;
		}

		internal void Stop() { _playing = _paused = false; time = 0f; }

		public void PlayOneShot(AudioClip clip, float volumeScale) { }

		internal override Component CloneComponent() {
			var copy = (AudioSource)base.CloneComponent();
			_sources.Add(copy);
			return copy;
		}

		internal static void AdvanceAll(float seconds) {
			_sources.RemoveAll(source => source._destroyed);
			foreach (var source in _sources) {
				if (!source._playing) continue;
				if (source.clip == null) { source.Stop(); continue; }
				source.time += seconds;
				if (source.time >= source.clip.length) {
					if (source.loop) source.time -= source.clip.length;
					else { source.Stop(); source.time = source.clip.length; }
				}
			}
		}
	}
}
