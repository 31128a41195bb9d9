/*
 * Shows a centered disclaimer text: Run creates a GameObject with this component and fills its
 * text from World._strings. Each frame it rescales its layout and, while running, counts down a
 * fixed time. When time runs out, or after all keys have been released and a new key other than
 * Tab is pressed with the console closed, Stop sets the static state and starts a screen darken
 * toward the main menu.
 */
using UnityEngine;

public class Disclaimer : GUIBase
{
    private const float _originalTextWidth = 1600.0f;
    private const float _disclaimerTimeConst = 62.0f;
    
    enum States 
    {
        RUN,
        STOP,
    }
    
    public static GameObject _scriptObject = null;
    /// <summary>
    /// Static because Stop is static. Awake resets it so each new instance starts in RUN.
    /// </summary>
    static States _state = States.RUN;

    float _textWidth;
    float _textHeight;
    float _textX;
    float _textY;
    string _text;
    float _disclaimerTime;
    /// <summary>
    /// Keeps a key still held from the previous screen from dismissing the disclaimer at once.
    /// </summary>
    bool _waitForButtonUp;

    void Awake()
    {
        _state = States.RUN;
        UpdateScale();

        _disclaimerTime = _disclaimerTimeConst;
        _waitForButtonUp = true;
    }
    
    void Update()
    {
        UpdateScale();
        
        if (_state == States.RUN)
        {
            UpdateRun();
        }
    }

    protected override void UpdateSizes()
    {
        World._styles[World.Styles.DISCLAIMER].RecalcSize();

        _textWidth = _scaleX * _originalTextWidth;
        _textHeight = World._styles[World.Styles.DISCLAIMER].style.CalcHeight(new GUIContent(_text), _textWidth);

        _textX = _screenCenterX - _textWidth / 2.0f;
        _textY = _screenCenterY - _textHeight / 2.0f;
    }

    void UpdateRun()
    {
        if (_disclaimerTime > 0.0f)
        {
            _disclaimerTime -= Time.deltaTime;
        }
        else
        {
            Stop();
        }

        // The state check keeps Stop from running twice in the frame the timer already stopped it.
        if (_state == States.RUN && !World._console._consoleRunning)
        {
            if (_waitForButtonUp)
            {
                if (!Input.anyKey)
                {
                    _waitForButtonUp = false;
                }
            }
            else
            {
                if (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Tab))
                {
                    Stop();
                }
            }
        }
    }

    void OnGUI()
    {
        GUI.Label(new Rect(_textX, _textY, _textWidth, _textHeight), _text, World._styles[World.Styles.DISCLAIMER].style);
    }
    
    public static void Run(string property)
    {
        World._console.AddLog("Show DISCLAIMER.", false);

        World._gameCamera.SwitchOnBlackBg(false);

        _scriptObject = new GameObject("Disclaimer");
        Disclaimer disclaimer = _scriptObject.AddComponent<Disclaimer>();

        disclaimer._text = World._strings[property];
    }

    public static void Stop()
    {
        World._console.AddLog("Hide DISCLAIMER.", false);
        _state = States.STOP;
        
        ScreenDarken.Run(ScreenDarken.Actions.MAIN_MENU);
    }
}
