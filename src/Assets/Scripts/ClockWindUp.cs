/*
 * Runs the wind-up of one room's clock as a timed bonus; _roomIndex picks the House._houseDesc
 * entry whose clock is used. Start adds SelfAxisRotate components to the hour and minute hands.
 * Update adds level time each frame until the fade time runs out. It then removes the rotators,
 * fades the clock out, logs the new time, plays a sound and queues phrase events.
 */
using UnityEngine;

public class ClockWindUp : MonoBehaviour
{
    public int _roomIndex;
    public float _timeBonus;
    private float _fadeTime;
    private const float _timeBonusSpeed = 2;
    private SelfAxisRotate _hourHandRotate;
    private SelfAxisRotate _minuteHandRotate;

    private void Start()
    {
        // Level time goes up at _timeBonusSpeed per second, so the run lasts bonus / 2 seconds.
        // For example, a bonus of 10 gives 5 s: the hour hand turns 6°/s (30° in all) and the
        // minute hand 72°/s (one full turn).
        _fadeTime = _timeBonus / _timeBonusSpeed;
        _hourHandRotate = House._houseDesc[_roomIndex]._clock.hourHandObject.AddComponent<SelfAxisRotate>();
        _hourHandRotate._eulerAngles = Vector3.down;
        _hourHandRotate._degreesPerSecond = 30.0f / _fadeTime;
        _minuteHandRotate = House._houseDesc[_roomIndex]._clock.minuteHandObject.AddComponent<SelfAxisRotate>();
        _minuteHandRotate._eulerAngles = Vector3.down;
        _minuteHandRotate._degreesPerSecond = 360.0f / _fadeTime;
    }

    private void Update()
    {
        if (_fadeTime > 0.0f)
        {
            _fadeTime -= Time.deltaTime;
            // Added up over the whole run, this comes to about _timeBonus.
            House.ChangeLevelTime(_timeBonusSpeed * Time.deltaTime, false, false);
        }
        else
        {
            Destroy(_hourHandRotate);
            Destroy(_minuteHandRotate);
            House._houseDesc[_roomIndex]._clock.clockVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0.0f, 1.0f);
            // Destroy takes effect at the end of the frame, so the lines below still run.
            Destroy(this);
            
            World._console.AddLog("Time before the dawn has changed: " + (Mathf.Round(House._levelTime * 100.0f) / 100.0f).ToString(World._culture), false);

            Sounds._clockBgSource.clip = null;
            
            Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("poltergeist_disappear"));

            TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "clock", 0.0f, false, false);

            // после того как заведём часы, появится подсказка, что главная дверь открылась
            if ((House._level == 1) && (House._houseDesc[HouseBuilder._entranceDoorRoom]._entranceDoorState != 1) && !World._gameWin)
            {
                // The zoom target is one unit right of the entrance-door room's x, at that room's
                // floor height plus the camera offset, and at the camera's minimum z.
                Vector3 vector = new Vector3(House._houseDesc[HouseBuilder._entranceDoorRoom]._x + 1.0f, House._houseDesc[HouseBuilder._entranceDoorRoom]._floor * HouseBuilder._roomHeight + GameCamera._gameOffsetY, GameCamera._minZ);
                TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE_ZOOM, "main_door_opened", 3.0f, vector, false);
            }
        }
    }
}
