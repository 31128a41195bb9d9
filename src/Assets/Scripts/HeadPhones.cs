/*
 * Plays a timed headphone splash screen in three stages: a head picture for one second, a
 * headphones layer added for one second, then blinking arrows for nine seconds. After the arrows
 * stage, or on a key press, the screen closes and the start scenes play. Run creates the host
 * object, and the static Stop destroys it through the shared static fields. Update advances the
 * timers and OnGUI layers the textures for the current state.
 */
using UnityEngine;

public class HeadPhones : GUIBase
{
    private const float _headTimeConst = 1.0f;
    private const float _phonesTimeConst = 1.0f;
    private const float _arrowsTimeConst = 9.0f;
    private const float _arrowsBlinkTimeConst = 1.0f;
    private const float _originalTextureWidth = 1024.0f;
    private const float _originalTextureHeight = 1024.0f;

    public static GameObject _scriptObject;

    private enum States
    {
        HEAD,
        PHONES,
        ARROWS
    };
    /// <summary>
    /// These are static so the static Stop can flag the running instance; Awake resets them for
    /// each new instance.
    /// </summary>
    private static States _state;
    private static bool _stopped;
    private float _headPhonesTime;
    private float _arrowsBlinkTime;
    private bool _waitForButtonUp;
    private bool _showArrows;
    private float _textureWidth, _textureHeight;
    private float _textureX, _textureY;
    private Texture2D _headTexture;
    private Texture2D _phonesTexture;
    private Texture2D _arrowsTexture;

    private void Awake()
    {
        _stopped = false;
        _waitForButtonUp = true;
        _headTexture = Resources.Load("Interface/HeadPhones/headphone_hero") as Texture2D;
        _phonesTexture = Resources.Load("Interface/HeadPhones/headphone") as Texture2D;
        _arrowsTexture = Resources.Load("Interface/HeadPhones/headphone_arrows") as Texture2D;
        UpdateScale();

        _state = States.HEAD;
        _headPhonesTime = _headTimeConst;
    }

    private void Update()
    {
        UpdateScale();

        if (!_stopped)
        {
            // The stage changes on the frame after its timer reaches zero, so each stage lasts at
            // least its constant: head 1s, phones 1s, arrows 9s, then Stop.
            if (_headPhonesTime > 0.0f)
                _headPhonesTime -= Time.deltaTime;
            else if (_state == States.HEAD)
                SwitchOnPhones();
            else if (_state == States.PHONES)
                SwitchOnArrows();
            else if (_state == States.ARROWS)
                Stop();

            if (_state == States.ARROWS)
            {
                // The arrows start visible and toggle every second, so they alternate during the
                // nine-second stage.
                if (_arrowsBlinkTime > 0.0f)
                    _arrowsBlinkTime -= Time.deltaTime;
                else
                {
                    _arrowsBlinkTime = _arrowsBlinkTimeConst;
                    _showArrows = !_showArrows;
                }
            }

            // _stopped is checked again because Stop may have run earlier this frame, and a key
            // press would otherwise call it a second time.
            if (!_stopped && !World._console._consoleRunning)
            {
                // Starts true, so a key still held when the screen opens can't dismiss it; every
                // key must be released first. Tab never dismisses.
                if (_waitForButtonUp)
                {
                    if (!Input.anyKey)
                        _waitForButtonUp = false;
                }
                else if (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Tab))
                    Stop();
            }
        }
    }

    protected override void UpdateSizes()
    {
        // Both sides use _scaleY, so the square image follows screen height: a scale of 0.5 gives
        // a centered 512x512 image.
        _textureWidth = _scaleY * _originalTextureWidth;
        _textureHeight = _scaleY * _originalTextureHeight;
        _textureX = _screenCenterX - _textureWidth / 2.0f;
        _textureY = _screenCenterY - _textureHeight / 2.0f;
    }

    private void SwitchOnPhones()
    {
        _state = States.PHONES;
        _headPhonesTime = _phonesTimeConst;
    }
        
    private void SwitchOnArrows()
    {
        _state = States.ARROWS;
        _headPhonesTime = _arrowsTimeConst;
        _arrowsBlinkTime = _arrowsBlinkTimeConst;
        _showArrows = true;
    }

    private void OnGUI()
    {
        GUI.DrawTexture(new Rect(_textureX, _textureY, _textureWidth, _textureHeight), _headTexture);

        if (_state != States.HEAD)
            GUI.DrawTexture(new Rect(_textureX, _textureY, _textureWidth, _textureHeight), _phonesTexture);

        if (_state != States.HEAD && _state != States.PHONES && _showArrows)
            GUI.DrawTexture(new Rect(_textureX, _textureY, _textureWidth, _textureHeight), _arrowsTexture);
    }

    public static void Run()
    {
        World._console.AddLog("Show HEADPHONES.", false);
        World._gameCamera.SwitchOnBlackBg(false);
        _scriptObject = new GameObject("HeadPhones");
        _scriptObject.AddComponent<HeadPhones>();
    }

    public static void Stop()
    {
        World._console.AddLog("Hide HEADPHONES.", false);
        _stopped = true;
        // Removing the host object ends this component.
        Destroy(_scriptObject);
        Movie.PlayStartScenes();
    }
}
