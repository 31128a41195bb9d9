/*
 * Shows a centred serial-number entry form and reports the result of a check. Run switches the
 * world into the auth-form state and creates the component; Awake then loads the localized texts
 * and computes the layout. OnGUI draws the box, field and OK button, and passes the entered text
 * to Encryption.CheckSerialNumber. ShowMessage sets the text under the field, and Update clears it
 * as soon as the field differs from the last submitted value.
 */
using UnityEngine;
using System.Collections.Generic;

public class AuthForm : GUIBase
{
	static Vector2 _formSize = new Vector2(360f, 190f);
	static Vector2 _buttonSize = new Vector2(50f, 25f);
	/// <summary>
	/// Fills the row beside the button: 360 - 40 - 50 - 10 = 260 wide, so a field at x 20 ends at
	/// 280 and the button at x 290 keeps a 10-pixel gap.
	/// </summary>
	static Vector2 _textFieldSize = new Vector2(_formSize.x - 40f - _buttonSize.x - 10f, 25f);
	static string _enterSerialNumber, _contacts;
	public static string _invalid, _disabled, _error;
	float _formBaseX, _formBaseY;
	string _serialNumber, _prevSerialNumber;
	string _message;
	public static GameObject _scriptObject;
	
	static void Initialize()
	{
		Dictionary<string, string> settings = new Dictionary<string, string>();
		// Each key is the base name plus the language suffix; a key missing for the current
		// language makes the indexer below throw KeyNotFoundException.
		World.ReadSettings("authform", settings, string.Empty, false);

		_enterSerialNumber = settings["enterSerialNumber_" + World._language];
		_invalid = settings["invalid_" + World._language];
		_disabled = settings["disabled_" + World._language];
		_error = settings["error_" + World._language];
		_contacts = settings["contacts_" + World._language];
	}

	void Awake()
	{
		Initialize();
		_prevSerialNumber = _serialNumber = string.Empty;
		_message = string.Empty;
		UpdateScale();
	}

	protected override void UpdateSizes()
	{
		float formWidth_2 = _formSize.x / 2f;
		// Centres the form; with a screen centre of (960, 540) its corner is at (780, 445).
		_formBaseX = _screenCenterX - formWidth_2;
		_formBaseY = _screenCenterY - _formSize.y / 2f;
	}


	void Update()
	{
		UpdateScale();
		// Editing the field after a submit hides the old result, because _prevSerialNumber only
		// changes when OK is pressed.
		if (_serialNumber != _prevSerialNumber) _message = string.Empty;
	}

	void OnGUI()
	{
		GUI.BeginGroup(new Rect(_formBaseX, _formBaseY, Screen.width, Screen.height));
		GUI.Box(new Rect(0f, 0f, _formSize.x, _formSize.y), string.Empty, World._styles[World.Styles.CONSOLE_BOX].style);
		GUI.Label(new Rect(20f, 10f, 320f, 50f), _enterSerialNumber, World._styles[World.Styles.CONSOLE_TEXT].style);
		_serialNumber = GUI.TextField(new Rect(20f, 70f, _textFieldSize.x, _textFieldSize.y), _serialNumber);
		if (GUI.Button(new Rect(290f, 70f, _buttonSize.x, _buttonSize.y), "OK"))
		{
			_prevSerialNumber = _serialNumber;
			Encryption.CheckSerialNumber(_serialNumber);
		}
		GUI.Label(new Rect(20f, 110f, 320f, 70f), _message, World._styles[World.Styles.CONSOLE_TEXT].style);
		GUI.EndGroup();
	}

	public void ShowMessage(string text)
	{
		_message = text;
		// Matching is by string value, so the contact line is added only for the three failure
		// texts loaded in Initialize.
		if (text == _invalid || text == _disabled || text == _error)
		{
			_message += ("\n" + _contacts);
		}
	}

	public static AuthForm Run()
	{
		World._state = World.States.AUTH_FORM;
		World._console.AddLog("Show AUTH_FORM.", false);
		World._gameCamera.SwitchOnBlackBg(false);
		_scriptObject = new GameObject("AuthForm");
		// AddComponent runs Awake at once, so the texts and layout are ready before the caller
		// gets the script.
		AuthForm authFormScript = _scriptObject.AddComponent<AuthForm>();
		return authFormScript;
	}
	
}
