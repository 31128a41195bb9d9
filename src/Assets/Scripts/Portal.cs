using UnityEngine;
using System;
using System.Collections.Generic;

// A portal in a house of another level. It waits for its time, appears in a dark room and grows there,
// opens and lets its enemy out, restores and opens again, until the light of its room closes it.
// The hero sees it only after some time in its room (Hero calls SwitchOnAppear and SwitchOnDisappear).
public class Portal : BehaviourBase {
	/// <summary>
	/// The order is WAIT, GROW, BEFORE_OPEN, then RESTORE and BEFORE_OPEN in turn. CLOSED is final,
	/// and Update does nothing in it.
	/// </summary>
	public enum States { WAIT, GROW, BEFORE_OPEN, RESTORE, CLOSED };
	
	public const float _depth = 1.85f;
	public const float _startScale = 0.1f;
	public const float _fadeTimeConst = 1f;
	public const float _smokeTimeConst = 3f;
	public const float _throwOutFlyTimeConst = 1f;
	
	public States _state;
	public bool _visible;
	public int _index;
	public int _room = -1;
	public EnemyCommon.EnemyTypes _enemyType;
	public EnemyBase _enemy;
	public Dictionary<string, string> _settings;
	
	// time left before the next event of the state
	public float _appearTime;
	public float _growTime;
	public float _beforeOpenTime;
	public float _restoreTime;
	
	float _growTimeConst;
	float _beforeOpenTimeConst;
	float _restoreTimeConst;
	
	GameObject _breachObject;
	Transform _breachTransform;
	Visibility _breachVisibility;
	
	public void Initialize(int index, EnemyCommon.EnemyTypes enemyType, Dictionary<string, string> settings) {
		_index = index;
		_enemyType = enemyType;
		_settings = settings;
		// The appear time is drawn once between the min and max settings.
		_appearTime = UnityEngine.Random.Range(Convert.ToSingle(settings["appearTimeMin"], World._culture), Convert.ToSingle(settings["appearTimeMax"], World._culture));
		_growTimeConst = Convert.ToSingle(settings["growTime"], World._culture);
		_beforeOpenTimeConst = Convert.ToSingle(settings["beforeOpenTime"], World._culture);
		_restoreTimeConst = Convert.ToSingle(settings["restoreTime"], World._culture);
		_state = States.WAIT;
		_visible = false;
		if (World._showConsoleHints) {
			World._console.AddLog(Name() + " will appear in " + Mathf.Round(_appearTime).ToString(World._culture) + " seconds.", false);
		}
	}
	
	public string Name() {
		return gameObject.name.ToUpper();
	}
	
	public bool IsActive() {
		return _state == States.GROW || _state == States.BEFORE_OPEN || _state == States.RESTORE;
	}
	
	void Update() {
		// All portal timers stop while paused or outside the house.
		if (_paused || World._state != World.States.HOUSE) {
			return;
		}
		float deltaTime = Time.deltaTime;
		if (_state == States.WAIT) {
			_appearTime -= deltaTime;
			if (_appearTime <= 0f) {
				TryAppear();
			}
		} else if (_state == States.GROW) {
			_growTime -= deltaTime;
			if (_growTime > 0f) {
				// The scale grows linearly from _startScale to 1. With a grow time of 10 and 5
				// left, the scale is 1 - 0.9 * 0.5 = 0.55.
				float scale = 1f - (1f - _startScale) * _growTime / _growTimeConst;
				_breachTransform.localScale = new Vector3(scale, scale, scale);
			} else {
				SwitchOnBeforeOpen();
				World._console.AddLog(Name() + " has grown in room " + _room.ToString(World._culture) + ".");
			}
		} else if (_state == States.BEFORE_OPEN) {
			_beforeOpenTime -= deltaTime;
			if (_beforeOpenTime <= 0f) {
				Open();
			}
		} else if (_state == States.RESTORE) {
			_restoreTime -= deltaTime;
			if (_restoreTime <= 0f) {
				SwitchOnBeforeOpen();
				World._console.AddLog(Name() + " has restored in room " + _room.ToString(World._culture) + ".");
			}
		}
	}
	
	void TryAppear() {
		int room = -1;
		// No room is searched for while the limit of portals active at once is reached.
		if (PortalCommon.GetActivePortalsCount() < PortalCommon._portalsCountAtOnce) {
			room = PortalCommon.FindRoomForPortal();
		}
		if (room == -1) {
			// The portal stays in WAIT and tries again after the retry time.
			_appearTime = PortalCommon._retryAppearTime;
			return;
		}
		Appear(room);
	}
	
	// It breaks into the room and starts to grow there.
	public void Appear(int room) {
		_room = room;
		// The room records the portal. Close clears this with -1.
		House._houseDesc[room]._portalIndex = _index;
		_breachObject = UnityEngine.Object.Instantiate(House._originals["portal"], 
			new Vector3(House._houseDesc[room].Middle(), House._houseDesc[room].Height(), _depth), World._modelRotation) as GameObject;
		_breachObject.name = "breach_" + room.ToString(World._culture);
		_breachObject.layer = House._houseDesc[room]._layer;
		_breachTransform = _breachObject.transform;
		_breachTransform.parent = transform;
		_breachTransform.localScale = new Vector3(_startScale, _startScale, _startScale);
		_breachObject.renderer.receiveShadows = _breachObject.renderer.castShadows = false;
		_breachVisibility = _breachObject.AddComponent<Visibility>();
		_breachVisibility._renderer = _breachObject.renderer;
		_breachVisibility._transparentShader = _breachVisibility._defaultShader = Shader.Find("Transparent/Diffuse");
		// The breach starts invisible until the hero has been in the room long enough.
		_breachVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_AI, 0f);
		_visible = false;
		
		_growTime = _growTimeConst;
		_state = States.GROW;
		// This must run after the state and timer are set, because it reads both to keep
		// poltergeists away from portal events.
		PoltergeistCommon.DefineNextPortalEventTime();
		World._console.AddLog(Name() + " appeared in room " + room.ToString(World._culture) + ".");
	}
	
	void SwitchOnBeforeOpen() {
		_breachTransform.localScale = Vector3.one;
		_beforeOpenTime = _beforeOpenTimeConst;
		_state = States.BEFORE_OPEN;
		PoltergeistCommon.DefineNextPortalEventTime();
	}
	
	void Open() {
		RunSmoke();
		// The opening sound plays only if the hero is in this room or a neighbouring one.
		if (_room == World._hero._currentRoom || House._houseDesc[_room].IsNeighbour(World._hero._currentRoom)) {
			Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["portal_open"]);
		}
		// A portal holds one enemy at a time. While that enemy is referenced, reopening only logs.
		if (_enemy == null) {
			_enemy = EnemyCommon.CreateEnemy(_enemyType, _room, House._houseDesc[_room].Middle(), _settings);
			World._console.AddLog(Name() + " opened in room " + _room.ToString(World._culture) + " and let " + _enemy.gameObject.name.ToUpper() + " out.");
		} else {
			World._console.AddLog(Name() + " opened in room " + _room.ToString(World._culture) + ", its enemy is still in the house.");
		}
		// After opening, the portal restores and then opens again, until it is closed.
		_restoreTime = _restoreTimeConst;
		_state = States.RESTORE;
		PoltergeistCommon.DefineNextPortalEventTime();
	}
	
	void RunSmoke() {
		GameObject smoke = UnityEngine.Object.Instantiate(House._originals["portal_smoke"], _breachTransform.position, Quaternion.identity) as GameObject;
		smoke.transform.parent = transform;
		smoke.GetComponent<ParticleEmitter>().Emit();
		UnityEngine.Object.Destroy(smoke, _smokeTimeConst);
	}
	
	// The hero has been in its room long enough to see it.
	public void SwitchOnAppear() {
		if (!IsActive()) {
			return;
		}
		_visible = true;
		_breachVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 1f, _fadeTimeConst);
		World._console.AddLog(Name() + " became visible in room " + _room.ToString(World._culture) + ".");
	}
	
	// The hero has left its room.
	public void SwitchOnDisappear() {
		// A portal that is inactive or already hidden is not faded again.
		if (!IsActive() || !_visible) {
			return;
		}
		_visible = false;
		_breachVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 0f, _fadeTimeConst);
		World._console.AddLog(Name() + " became invisible in room " + _room.ToString(World._culture) + ".");
	}
	
	// The light of its room is on: it closes for good.
	public void Close() {
		World._console.AddLog(Name() + " was closed in room " + _room.ToString(World._culture) + ".");
		// The state is set before DefineNextPortalEventTime, so the closed portal no longer
		// counts. Close needs a room from Appear.
		_state = States.CLOSED;
		_visible = false;
		House._houseDesc[_room]._portalIndex = -1;
		if (World._hero._invisibleActiveRoomPortal == _index) {
			World._hero._invisibleActiveRoomPortal = -1;
		}
		RunSmoke();
		// The breach object is destroyed once the fade to zero ends.
		_breachVisibility._destroyGameObject = true;
		_breachVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 0f, _fadeTimeConst);
		Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("poltergeist_disappear"));
		PoltergeistCommon.DefineNextPortalEventTime();
		
		House.ChangeLevelTime(House._portalClosedEffect);
		
		// The enemy dies only when the setting allows it and it is not already dying.
		if (House._enemyDiesAfterPortalWasClosed && _enemy != null && _enemy._behaviour != EnemyBase.Behaviours.BH_DEATH) {
			_enemy.SwitchOnDeath();
		}
		
		if (House._throwOutOfPortalRoom && World._state == World.States.HOUSE && _room == World._hero._currentRoom) {
			// Pending events are dropped before the camera flies the hero out of the room.
			TimeEvent.ClearEvents(House._houseTime);
			House._throwOutOfRoomAfterCameraFly = true;
			World._gameCamera.SwitchOnFly(House._houseDesc[_room].Middle(), House._houseDesc[_room].Height() + GameCamera._heroOffsetY, GameCamera._minZ, _throwOutFlyTimeConst, true, _throwOutFlyTimeConst);
		}
	}
}
