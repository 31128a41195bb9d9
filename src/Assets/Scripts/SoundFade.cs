/*
 * Fades a looping AudioSource to a target volume at a steady rate. FadeSource sets the direction,
 * rate and duration. Update steps the volume until the duration runs out, then snaps it to the
 * target. Start silences the source, and the clip from _audio is only loaded and played when a
 * fade to a nonzero volume finds no clip.
 */
using UnityEngine;

public class SoundFade : MonoBehaviour
{
    public AudioSource _audioSource;
    public Sounds.Audio _audio;

    private float _fadeTime;
    private float _fadeSpeed;
    private float _fadeVolume;
    private int _fadeDir;

    private void Awake()
    {
        _fadeTime = 0.0f;
        _fadeDir = 0;
    }

    private void Start()
    {
        _audioSource.volume = 0.0f;
        _audioSource.loop = true;
    }

    public void FadeSource(float fadeToVolume, float fadeTime = 1)
    {
        if (fadeToVolume != _audioSource.volume)
        {
            _fadeVolume = fadeToVolume;
            _fadeTime = fadeTime;
            if (_fadeVolume > _audioSource.volume)
            {
                _fadeDir = 1;
                // For example, fading from 0 to 0.5 over 1 s gives 0.5 per second. With a fadeTime
                // of 0, Update skips the stepping and snaps straight to the target.
                _fadeSpeed = (_fadeVolume - _audioSource.volume) / _fadeTime;
            }
            else
            {
                _fadeDir = -1;
                _fadeSpeed = (_audioSource.volume - _fadeVolume) / _fadeTime;
            }
        }
        else
        {
            if (fadeToVolume == 0.0f)
            {
                // чтобы не перезапускать фейд, когда на этой же аудиосорс ставят тот же самый фейд
                _audioSource.volume = 0.0f;
                _audioSource.clip = null;
            }
        }
        
        // This runs after both branches, so fading in a source whose clip was cleared starts
        // _audio playing again.
        if (_audioSource.clip == null && fadeToVolume != 0.0f)
        {
            _audioSource.clip = _audio.clip;
            _audioSource.Play();
        }
    }

    private void Update()
    {
        if (_fadeTime > 0.0f)
        {
            _fadeTime -= Time.deltaTime;
            // The last step can go past the target; the snap in the else branch puts it back.
            _audioSource.volume += _fadeDir * Time.deltaTime * _fadeSpeed;
        }
        else
        {
            if (_fadeDir == 1)
            {
                _audioSource.volume = _fadeVolume;
                _fadeDir = 0; 
            }
            else if (_fadeDir == -1)
            {
                _audioSource.volume = _fadeVolume;
                if (_audioSource.volume == 0.0f)
                {
                    // эта строчка чтобы не затирать слишком много фоновых звуков
                    _audioSource.clip = null;
                }
                _fadeDir = 0;
            }            
        }
    }
}
