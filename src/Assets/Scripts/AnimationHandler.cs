/*
 * Drives an AnimationState by hand on real time instead of letting it play by itself. Each frame
 * the elapsed real seconds, times _animationSpeed, move normalizedTime toward 1. On the frame
 * after it reaches 1 the state is reset and started again, so the animation loops.
 */
using UnityEngine;

public class AnimationHandler : MonoBehaviour
{
    public AnimationState _animationState;

    public float _animationSpeed;
    private float _deltaTime;
    private float _updateAnimationTime;
    private float _prevRealtimeSinceStartup;

    void Start()
    {
        PlayAnimation();
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
    }

    private void PlayAnimation()
    {
        _animationState.weight = 1.0f;
        _animationState.blendMode = AnimationBlendMode.Blend;
        _animationState.wrapMode = WrapMode.ClampForever;
        _animationState.normalizedTime = 0.0f;
        _animationState.enabled = true;
        _updateAnimationTime = 0.0f;
    }

    void Update()
    {
        // Real time keeps the animation moving whatever Time.timeScale is. For example, with clip
        // length 2 s and speed 1, t is 0.5 after 1 s.
        _deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
        _updateAnimationTime += _deltaTime * _animationSpeed;
        if (_animationState.normalizedTime < 1.0f)
        {
            var t = _updateAnimationTime / _animationState.clip.length;
            if (t < 1.0f)
            {
                _animationState.normalizedTime = t;
            }
            else
            {
                _animationState.normalizedTime = 1.0f;
            }
        }
        else
        {
            PlayAnimation();
        }
        
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
    }
}
