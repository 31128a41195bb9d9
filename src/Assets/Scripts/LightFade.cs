/*
 * Fades the attached Light's intensity in a straight line to a target over a set time. The fade
 * starts from the intensity at the moment Run is called, and Awake starts the light at zero.
 */
using UnityEngine;

public class LightFade : MonoBehaviour
{
    private Light _light;
    private float _beginIntensity;
    private float _endIntensity;
    private float _fadeTime;
    private float _fadeTimeConst;

    private void Awake()
    {
        _light = light;
        _beginIntensity = _light.intensity = 0.0f;
    }

    public void Run(float endIntensity, float fadeTimeConst = 1.0f)
    {
        _beginIntensity = _light.intensity;
        _endIntensity = endIntensity;
        _fadeTimeConst = fadeTimeConst;
        _fadeTime = 0.0f;
    }

    void Update()
    {
        // Before Run both timers are 0, so nothing changes. After a fade ends this stays false
        // until Run is called again.
        if (_fadeTime < _fadeTimeConst)
        {
            _fadeTime += Time.deltaTime;
            float t = _fadeTime / _fadeTimeConst;
            if (t >= 1.0f)
            {
                _light.intensity = _endIntensity;
            }
            else
            {
                _light.intensity = _beginIntensity + (_endIntensity - _beginIntensity) * t;
            }
        }
    }
}
