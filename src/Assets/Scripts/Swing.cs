/*
 * Moves the object's local position around an ellipse centred on its starting point. x follows the
 * sine and y the cosine of frequency × elapsed real time, each scaled by its amplitude and shifted
 * by its offset. z stays fixed.
 */
using UnityEngine;

public class Swing : MonoBehaviour
{
    private Transform _transform;

    private float _posX;
    private float _posY;
    private float _posZ;
    public float _rotatePointX;
    public float _rotatePointY;
    private float _time;
    private float _prevRealtimeSinceStartup;

    public float _amplitudeX;
    public float _amplitudeY;
    public float _frequency;
    public float _offsetX;
    public float _offsetY;

    void Awake()
    {
        _transform = transform;
        _posX = _transform.localPosition.x;
        _posY = _transform.localPosition.y;
        _posZ = _transform.localPosition.z;
        // The pivot comes from the starting position and overwrites any value set in the
        // inspector.
        _rotatePointX = _transform.localPosition.x;
        _rotatePointY = _transform.localPosition.y;
        _time = 0.0f;
    }

    public void Initialize(float amplitudeX, float amplitudeY, float frequency, float offsetX = 0, float offsetY = 0)
    {
        _amplitudeX = amplitudeX;
        _amplitudeY = amplitudeY;
        _frequency = frequency;
        _offsetX = offsetX;
        _offsetY = offsetY;
    }

    void Start()
    {
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;
    }

    void Update()
    {
        _time += Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
        _prevRealtimeSinceStartup = Time.realtimeSinceStartup;

        // At time 0 the object sits at (pivot x + offsetX, pivot y + amplitudeY + offsetY). For
        // example, amplitudes of 1 and a frequency of π make one full loop every 2 s.
        _posX = _amplitudeX * Mathf.Sin(_frequency * _time) + _rotatePointX + _offsetX;
        _posY = _amplitudeY * Mathf.Cos(_frequency * _time) + _rotatePointY + _offsetY;

        _transform.localPosition = new Vector3(_posX, _posY, _posZ);
    }
}
