/*
 * Plays _audio on an AudioSource that it adds to its own GameObject. Once a non-looping clip has
 * played to its length, it clears any Sounds static field that points to that source. It then
 * unloads the clip and removes both components. Looping playback is never torn down here.
 */
using UnityEngine;

public class SoundPlayDestroy : MonoBehaviour
{
    public AudioSource _audioSource;
    public Sounds.Audio _audio;

    public bool _loop;

    void Awake()
    {
        _audioSource = gameObject.AddComponent<AudioSource>();
        // Awake runs inside AddComponent, so a caller can still set _loop and _audio before Start
        // reads them.
        _loop = false;
    }

    void Start()
    {
        string soundFile = _audio.clip.ToString();
        // The clip's string must be at least 24 characters long, or Remove throws.
        string soundShortPath = soundFile.Remove(soundFile.Length - 24, 24);

        World._console.AddLog("Play sound '" + soundShortPath + "' (loop = " + _loop.ToString(World._culture) + ") and destroy AudioSource component.", false);
        _audioSource.clip = _audio.clip;
        _audioSource.volume = _audio.volume;
        _audioSource.loop = _loop;
        _audioSource.Play();
    }

    private void Update()
    {
        if (!_loop)
        {
            if (_audioSource.time >= _audioSource.clip.length)
            {
                // если эти сорсы сталкиваются с этой проблемой, они обнуляются
                if (_audioSource == Sounds._onceBgSource)
                {
                    Sounds._onceBgSource = null;
                }
                else if (_audioSource == Sounds._bukaSource)
                {
                    Sounds._bukaSource = null;
                }
                else if (_audioSource == Sounds._musicDeviceSource)
                {
                    Sounds._musicDeviceSource = null;
                }

                // The clip is unloaded before the source is destroyed, while _audioSource.clip can
                // still be read.
                Resources.UnloadAsset(_audioSource.clip);
                Destroy(_audioSource);
                Destroy(this);
            }
        }
    }
}
