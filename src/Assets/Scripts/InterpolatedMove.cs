/*
 * Moves the object in a straight line from the begin coordinates to the end coordinates over
 * _moveTimeConst seconds of real time. It then snaps to the end point and, if _destroyObject is
 * set, destroys the whole GameObject. The six coordinate fields must be set before the first
 * Update.
 */
using UnityEngine;

public class InterpolatedMove : MonoBehaviour
{
    private Transform _transform;

    public float _moveTimeConst;
    public bool _destroyObject = true;
    private float _moveTime;
    private float _prevRealtimeSinceStartup;

    public float _moveBeginPosX;
    public float _moveEndPosX;
    public float _moveBeginPosY;
    public float _moveEndPosY;
    public float _moveBeginPosZ;
    public float _moveEndPosZ;

    private void Awake()
    {
        _transform = transform;
    }

    private void Start()
    {
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
        _moveTime = 0.0f;
    }

    private void Update()
    {
        // Real time keeps the move going whatever Time.timeScale is.
        _moveTime += Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;

        // For example, with begin x 0, end x 10 and _moveTimeConst 2, after 0.5 s t is 0.25 and x
        // is 2.5.
        float t = _moveTime / _moveTimeConst;
        if (t >= 1.0f)
        {
            _transform.position = new Vector3(_moveEndPosX, _moveEndPosY, _moveEndPosZ);
            // If the object is kept, the end position is assigned again on every later frame.
            if (_destroyObject)
            {
                Destroy(this.gameObject);
            }
        }
        else
        {
            float newX =  _moveBeginPosX + (_moveEndPosX - _moveBeginPosX) * t;
            float newY =  _moveBeginPosY + (_moveEndPosY - _moveBeginPosY) * t;
            float newZ =  _moveBeginPosZ + (_moveEndPosZ - _moveBeginPosZ) * t;
            _transform.position = new Vector3(newX, newY, newZ);
        }

        // Logs x each frame, but only for the object named "FirstSparkles".
        if (gameObject.name == "FirstSparkles")
        {
            Debug.Log(_transform.position.x);
        }
    }
}
