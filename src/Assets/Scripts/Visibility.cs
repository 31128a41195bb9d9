/*
 * Fades an object between visible, transparent and invisible. The AI and world alpha layers
 * multiply into _alphaTotal. SetAlphaImmediate applies the product at once, while SetAlphaDelayed
 * starts a linear fade toward it that UpdateChangeVisibility advances on unscaled real time. When
 * alpha settles, OnVisible, OnTransparent or OnInvisible set shaders, material alpha, renderer
 * state, flames and the light; OnVisible can also reveal room interiors and queue phrase events.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Visibility : TransformBase {

	public enum VisibilityStates {
		STABLE,
		CHANGE
	}
	public VisibilityStates _visState;

	/// <summary>
	/// Fade endpoints, and the current product of the two layer alphas that drives rendering.
	/// </summary>
	public float _alphaStart;
	public float _alphaEnd;
	public float _alphaTotal = 1.0f;
	public float _alphaAI = 1.0f;
	public float _alphaWorld = 1.0f;

	public float _visGrowTime;
	public float _visGrowTimeConst = 1.0f;

	public Shader _defaultShader;
	public Shader _transparentShader;

	private float _prevRealtimeSinceStartup;

	public Renderer _renderer;

	/// <summary>
	/// -1 means no room is linked; otherwise OnVisible reveals that room's interior.
	/// </summary>
	public int _interiorRoomIndex = -1;

	public int _clockRoomIndex = -1;

	/// <summary>
	/// At zero alpha, deactivation is tried before destruction; with neither flag set, only the
	/// renderer is disabled.
	/// </summary>
	public bool _deactivateGameObject;
	public bool _destroyGameObject;

	public enum Layers {
		LAYER_AI,
		LAYER_WORLD
	}

	private void Update () {

		if (_visState == VisibilityStates.CHANGE)
			UpdateChangeVisibility();
	
	}

	/// <summary>
	/// Clamps the value to 0..1 and stores it in one layer, leaving _alphaTotal unchanged.
	/// </summary>
	private void SetAlpha (Layers layer, float alpha) {

		if (alpha < 0.0f)
			alpha = 0.0f;
		else if (alpha > 1.0f) {
			alpha = 1.0f;
		}

		if (layer == Layers.LAYER_AI)
			_alphaAI = alpha;
		else if (layer == Layers.LAYER_WORLD)
			_alphaWorld = alpha;

	} // SetAlpha()

	/// <summary>
	/// Runs one of the callbacks even when the alpha did not change.
	/// </summary>
	public void SetAlphaImmediate (Layers layer, float alpha) {

		SetAlpha(layer, alpha);

		if (_alphaTotal != (_alphaAI * _alphaWorld))
			_alphaTotal = _alphaAI * _alphaWorld;

		if (_alphaTotal == 1.0f)
			OnVisible();
		else if (_alphaTotal == 0.0f)
			OnInvisible();
		else
			OnTransparent();

	} // SetAlphaImmediate()

	/// <summary>
	/// A fade starts only if the product differs from the current total. It starts from that total,
	/// so a call made mid-fade continues from the current alpha.
	/// </summary>
	public void SetAlphaDelayed (Layers layer, float alpha, float visGrowTimeConst = 1.0f) {

		SetAlpha(layer, alpha);

		if (_alphaTotal != (_alphaAI * _alphaWorld)) {
			_visGrowTime = 0.0f;

			_visGrowTimeConst = visGrowTimeConst;

			_alphaStart = _alphaTotal;
			_alphaEnd = _alphaAI * _alphaWorld;
			OnTransparent();
			// Real time keeps the fade independent of Time.timeScale.
			_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
			_visState = VisibilityStates.CHANGE;
		} else if ((_alphaTotal == 0.0f) && (gameObject != null)) {
			if (_deactivateGameObject) {
				if (gameObject.activeSelf)
					gameObject.SetActive(false);
			} else if (_destroyGameObject) {
				Destroy(gameObject);
			}
		}

	} // SetAlphaDelayed()

	protected void UpdateChangeVisibility () {

		float deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;

		_visGrowTime += deltaTime;

		// The fade is linear: from 0 to 1 over 2 seconds, after 0.5 seconds t is 0.25 and so is
		// the alpha.
		float t = _visGrowTime / _visGrowTimeConst;

		if (t >= 1.0f) {

			// Storing the exact end value lets callers test it with ==.
			_alphaTotal = _alphaEnd;

			if (_alphaTotal == 0.0f)
				OnInvisible();
			else if (_alphaTotal == 1.0f)
				OnVisible();
			else
				OnTransparent();

			_visState = VisibilityStates.STABLE;

		} else {

			float alphaCurrent = _alphaStart + (_alphaEnd - _alphaStart) * t;

			if (alphaCurrent < 0.0f)
				alphaCurrent = 0.0f;
			else if (alphaCurrent > 1.0f)
				alphaCurrent = 1.0f;

			_alphaTotal = alphaCurrent;

			// Mid-fade only the material alpha changes; the shader was switched when the fade
			// began.
			foreach (Material material in _renderer.materials) {
				if (material.HasProperty("_Color")) {
					material.color = new Color(material.color.r, material.color.g, material.color.b, _alphaTotal);
				}
			}

		}

	} // UpdateChangeVisibility()

	protected virtual void OnVisible () {

		if (!_renderer.enabled)
			_renderer.enabled = true;

		if (_defaultShader == null)
			_defaultShader = Shader.Find("Transparent/Cutout/Diffuse");

		for (int i = 0; i < _renderer.materials.Length; ++i) {
			if (_renderer.materials[i].shader != _defaultShader) {
				_renderer.materials[i].shader = _defaultShader;
			}
			if (_renderer.materials[i].HasProperty("_Color")) {
				_renderer.materials[i].color = new Color(_renderer.materials[i].color.r, _renderer.materials[i].color.g, _renderer.materials[i].color.b, 1.0f);
			}
		}

		if (_interiorRoomIndex != -1) {
			// From stage MEDIUM upward, only the FULL stage object is shown.
			if (House._houseDesc[_interiorRoomIndex]._stage >= RoomCommon.Stages.MEDIUM) {
				House._houseDesc[_interiorRoomIndex]._interiorStageObjects.objects[RoomCommon.Stages.MEDIUM].SetActive(false);
				House._houseDesc[_interiorRoomIndex]._interiorStageObjects.objects[RoomCommon.Stages.HIGH].SetActive(false);
				House._houseDesc[_interiorRoomIndex]._interiorStageObjects.objects[RoomCommon.Stages.FULL].SetActive(true);
			}
			// For these interior signs the diary phrase is chosen with House's probability; every
			// other case gets the ordinary appearance phrase.
			if ((House._houseDesc[_interiorRoomIndex]._interiorSign == "s2")
			    || (House._houseDesc[_interiorRoomIndex]._interiorSign == "s4")
			    || (House._houseDesc[_interiorRoomIndex]._interiorSign == "s5")
			    || (House._houseDesc[_interiorRoomIndex]._interiorSign == "s6")
			    || (House._houseDesc[_interiorRoomIndex]._interiorSign == "b2")
			    || (House._houseDesc[_interiorRoomIndex]._interiorSign == "b4")
			    || (House._houseDesc[_interiorRoomIndex]._interiorSign == "ub1")
			    || (House._houseDesc[_interiorRoomIndex]._interiorSign == "ub3")) {
				if (UnityEngine.Random.value <= House._diaryInteriorProbability)
					TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "room_diary");
				else
					TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "interior_appeared");
			} else
				TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "interior_appeared");
		}

		if (_clockRoomIndex != -1) {
			House._houseDesc[_clockRoomIndex].AddClockInteriorObject();
			// Records the current house time as the time of the last event.
			TimeEvent._lastEventTime = House._houseTime;
		}

		if (_hasFlameObjects) {
			for (int i = 0; i < _flameObjects.Count; ++i) {
				_flameObjects[i].SetActive(true);
			}
		}

		if (_hasHeroFlameObjects) {
			// The first flame follows whether the hero holds a candle.
			if (World._hero._handLight == Hero.HandLights.CANDLE)
				_flameObjects[0].SetActive(true);
		}

		if (_light != null)
			_light.enabled = true;

	} // OnVisible()

	/// <summary>
	/// Materials still get alpha 0 after Destroy, since Unity destroys the object at the end of the
	/// frame.
	/// </summary>
	protected virtual void OnInvisible () {

		if (gameObject != null) {
			if (_deactivateGameObject) {
				if (gameObject.activeSelf)
					gameObject.SetActive(false);
			} else if (_destroyGameObject) {
				Destroy(gameObject);
			} else if (_renderer.enabled) {
				_renderer.enabled = false;
			}
		}

		for (int i = 0; i < _renderer.materials.Length; ++i) {
			if (_renderer.materials[i].HasProperty("_Color")) {
				_renderer.materials[i].color = new Color(_renderer.materials[i].color.r, _renderer.materials[i].color.g, _renderer.materials[i].color.b, 0.0f);
			}
		}

		if (_hasFlameObjects) {
			for (int i = 0; i < _flameObjects.Count; ++i) {
				_flameObjects[i].SetActive(false);
			}
		}

		if (_hasHeroFlameObjects) {
			if (World._hero._handLight == Hero.HandLights.CANDLE)
				_flameObjects[0].SetActive(false);
		}

		if (_light != null)
			_light.enabled = false;

	} // OnInvisible()

	protected virtual void OnTransparent () {

		if (!_renderer.enabled)
			_renderer.enabled = true;

		if (_transparentShader == null)
			_transparentShader = Shader.Find("Transparent/Diffuse");

		for (int i = 0; i < _renderer.materials.Length; ++i) {
			if (_renderer.materials[i].shader != _transparentShader) {
				_renderer.materials[i].shader = _transparentShader;
			}
			if (_renderer.materials[i].HasProperty("_Color")) {
				_renderer.materials[i].color = new Color(_renderer.materials[i].color.r, _renderer.materials[i].color.g, _renderer.materials[i].color.b, _alphaTotal);
			}
		}

		// Flames go out here whatever the flame flags say.
		for (int i = 0; i < _flameObjects.Count; ++i) {
			_flameObjects[i].SetActive(false);
		}

		if (_light != null)
			_light.enabled = false;

	} // OnTransparent()

	protected bool _hasFlameObjects;
	protected bool _hasHeroFlameObjects;

	protected List<GameObject> _flameObjects = new List<GameObject>();

	protected Light _light;

} // Visibility : TransformBase
