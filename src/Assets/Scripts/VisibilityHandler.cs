/*
 * Cycles a Visibility's AI layer: it fades in over 2.5 s when fully hidden, stays 5 s once fully
 * shown, then fades out.
 */
using UnityEngine;

public class VisibilityHandler : MonoBehaviour
{
    private const float _fadeTimeConst = 2.5f;
    private const float _waitTimeConst = 5.0f;

    public Visibility _visibility;

    private float _waitTime;

    private void Start()
    {
        // -1 means no wait is running.
        _waitTime = -1.0f;
    }

    private void Update()
    {
        if (_visibility._alphaTotal == 0.0f)
        {
            _visibility.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 1.0f, _fadeTimeConst);
        }

        if (_waitTime > 0.0f)
        {
            _waitTime -= Time.deltaTime;
        }
        else if (_waitTime != -1.0f)
        {
            // Reached once the countdown drops to zero or below, a value that is not -1.
            _visibility.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 0.0f, _fadeTimeConst);
            _waitTime = -1.0f;
        }
        else if (_visibility._alphaTotal == 1.0f)
        {
            _waitTime = _waitTimeConst;
        }
    }
}
