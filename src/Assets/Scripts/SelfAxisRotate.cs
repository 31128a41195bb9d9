/*
 * Spins the object about its own axes along _eulerAngles at _degreesPerSecond, timed in real
 * seconds. It stops while the inherited _paused flag is set.
 */
using UnityEngine;

public class SelfAxisRotate : BehaviourBase
{
    private Transform _transform;

    public Vector3 _eulerAngles;
    public float _degreesPerSecond;
    private float _prevRealtimeSinceStartup;

    private void Awake()
    {
        _transform = gameObject.transform;
    }

    private void Start()
    {
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
    }

    private void Update()
    {
        if (!_paused)
        {
            float deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
            _prevRealtimeSinceStartup = Time.realtimeSinceStartup;

            Vector3 angleDelta = _eulerAngles * _degreesPerSecond * deltaTime;
            _transform.Rotate(angleDelta);
        }
        else
        {
            // Resetting the timestamp while paused stops the first unpaused frame from turning by
            // the whole paused time.
            _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
        }
    }
}
