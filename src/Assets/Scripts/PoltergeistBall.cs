/*
 * Drives a poltergeist ball that rolls along one floor of the house. Start rolls it toward the
 * hero's side and finds a floor path. UpdateMovement picks the next target x in the current or
 * next path room, UpdateStateMove rolls toward that x and changes rooms on the way, and finishing
 * the move asks for a new target. The ball fades out at the path end, when its lifetime runs out,
 * when it touches the hero, or after a stop caused by small hero movement.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoltergeistBall : PoltergeistBase {

	public enum States {
		AI_MOVE,
		AI_FINISHED
	};
	/// <summary>
	/// AI_FINISHED means a new target is due; AI_MOVE means the ball is rolling toward _endX.
	/// </summary>
	public States _state = States.AI_FINISHED;

	public static float _distFromHeroCoef;

	private float _moveSpeed = 0.5f;
	public float _halfWidth;
	public SelfAxisRotate _rotate;

	public static float _defaultFadeTimeConst;

	public static float _lifeTimeConst;

	public static float _stopTime;

	private float _endX;
	private int _pathNextRoom;

	/// <summary>
	/// _pathIndex is the ball's place in the floor path and moves by one with each room change.
	/// </summary>
	private List<HouseBuilder.RoomPoint> _path;
	private int _pathIndex;

	private bool _violinSoundPlayed;

	private void Awake () {

		Initialize();

		_rotate = gameObject.AddComponent<SelfAxisRotate>();

		_lifeTime = _lifeTimeConst;

	} // Awake()

	private void Start () {

		if (_posX < World._hero._posX) {
			_horDir = 1;
			_rotate._eulerAngles = Vector3.down;
		} else {
			_horDir = -1;
			_rotate._eulerAngles = Vector3.up;
		}

		gameObject.layer = House._houseDesc[_currentRoom]._layer;
	
		// For rolling without slipping, angular speed is linear speed over radius: 0.5 / 0.25
		// gives 2 rad/s, about 114.6 degrees per second.
		_rotate._degreesPerSecond = _moveSpeed / _halfWidth * Mathf.Rad2Deg;

		if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON) {
			SetAlphaImmediate(Layers.LAYER_AI, 0.0f);
			ChooseBehaviorAfterAppearance();
		} else {
			SwitchOnAppear(_defaultFadeTimeConst);
		}

		_heroMovementCheckTime = _heroMovementCheckTimeConst;
		// If the hero travels more than zero but less than this during the check window, the ball
		// stops.
		_heroMovementThreshold = 6.0f * _distFromHeroCoef;

		DefinePath();

	} // Start()

	/// <summary>
	/// Takes the new room's layer, fades out if it is lit or in if it is dark, and lets the violin
	/// sound play again.
	/// </summary>
	public void ChangeCurrentRoom (int room) {

		_currentRoom = room;
		gameObject.layer = House._houseDesc[_currentRoom]._layer;

		if (House._houseDesc[_currentRoom]._lightState == Room.LightStates.ON) {
			SetAlphaDelayed(Layers.LAYER_AI, 0.0f, _defaultFadeTimeConst);
		} else {
			SwitchOnAppear(_defaultFadeTimeConst);
		}	

		// Stepping +1 when moving right and -1 when moving left assumes path entries run in
		// increasing x, as UpdateMovement also does.
		if (_horDir == 1)
			_pathIndex++;
		else
			_pathIndex--;

		_violinSoundPlayed = false;

	} // ChangeCurrentRoom()

	private void DefinePath () {

		_path = PathFinding.FindFloorPath(House._houseDesc, _currentRoom);
		_pathIndex = PathFinding.FindPathIndexByRoom(new HouseBuilder.RoomPoint(_currentRoom, 0.0f), _path);

	} // DefinePath()

	private void Update () {

		// Targets are refreshed during APPEAR, ROLL and DISAPPEAR, but not during STOP.
		if (_behaviour == Behaviours.APPEAR) {
			UpdateAppear();
			UpdateMovement();
		}

		if (_behaviour == Behaviours.ROLL) {
			UpdateRoll();
			UpdateMovement();
		}

		if (_behaviour == Behaviours.STOP) {
			UpdateStop();
		}

		if (_behaviour == Behaviours.DISAPPEAR) {
			UpdateDisappear();
			UpdateMovement();
		}

		if (_state == States.AI_MOVE)
			UpdateStateMove();

		if (_visState == VisibilityStates.CHANGE)
			UpdateChangeVisibility();

		// Plays at most once per room visit, only in a dark room the hero is in; the call sets the
		// flag through ref.
		if (!_violinSoundPlayed) {
			if ((House._houseDesc[_currentRoom]._lightState != Room.LightStates.ON) && _currentRoom == World._hero._currentRoom)
				Sounds.PlayViolinSound(this, ref _violinSoundPlayed, string.Empty);
		}

	} // Update()

	////////////////////////////////////// ROLL ///////////////////////////////////////
	private void UpdateRoll () {
		
		// During the window the hero's horizontal travel is summed frame by frame. After it, the
		// frozen total is tested every frame.
		if (_heroMovementCheckTime > 0.0f) {
			_heroMovementCheckTime -= Time.deltaTime;
			_heroDeltaX += Mathf.Abs(_heroPrevPosX - World._hero._posX);
			_heroPrevPosX = World._hero._posX;
		} else {
			if ((_heroDeltaX > 0.0f) && (_heroDeltaX < _heroMovementThreshold)) {
				SwitchOnStop();
			}
		}

		// A hit needs the ball at least half visible, and the hero on the floor, not a ghost, on
		// the same floor and within half the ball's width minus 0.1.
		if ((_alphaTotal >= 0.5f) && World._hero._onFloor && !World._hero._ghost && (House._houseDesc[World._hero._currentRoom]._floor == House._houseDesc[_currentRoom]._floor) && Mathf.Abs(_posX - World._hero._posX) < _halfWidth - 0.1f) {

			if (House._houseDesc[_currentRoom]._lightState != Room.LightStates.ON)
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("poltergeist_disappear"), -1.0f, true);

			ChangeLevelTimeByPoltergeist();
			_poltergeistBumpCount++;
			SwitchOnDisappear(_heroFadeTimeConst, true, true);
		}

		if (_lifeTime > 0.0f) {
			_lifeTime -= Time.deltaTime;
		} else {
			SwitchOnDisappear(_defaultFadeTimeConst, false, true);
		}

	} // UpdateRoll()

	private void UpdateMovement () {

		if ((_state == States.AI_FINISHED) && (_behaviour != Behaviours.STOP)) {
			if (_horDir == 1) {
				// Right-most x the ball's centre can reach inside the current room.
				float xMax = House._houseDesc[_currentRoom]._x + House._houseDesc[_currentRoom].Width() - _halfWidth;
				if (_posX < xMax) {
					_pathNextRoom = _currentRoom;
				} else {
					// At the edge the ball moves on to the next path room, or fades out at the end
					// of the path.
					if (_pathIndex != _path.Count - 1) {
						_pathNextRoom = _path[_pathIndex + 1].room;
					} else {
						SwitchOnDisappear(_defaultFadeTimeConst, false, true);
					}
				}
			} else {
				float xMin = House._houseDesc[_currentRoom]._x + _halfWidth;
				if (_posX > xMin) {
					_pathNextRoom = _currentRoom;
				} else {
					if (_pathIndex != 0) {
						_pathNextRoom = _path[_pathIndex - 1].room;
					} else {
						SwitchOnDisappear(_defaultFadeTimeConst, false, true);
					}
				}
			}

			// During DISAPPEAR the target is set far beyond any room, so the ball keeps rolling
			// while it fades.
			if (_behaviour != Behaviours.DISAPPEAR) {
				if (_horDir == 1) {
					_endX = House._houseDesc[_pathNextRoom]._x + House._houseDesc[_pathNextRoom].Width() - _halfWidth;
				} else {
					_endX = House._houseDesc[_pathNextRoom]._x + _halfWidth;
				}
			} else {
				if (_horDir == 1) {
					_endX = 1000.0f;
				} else {
					_endX = -1000.0f;
				}
			}

			_state = States.AI_MOVE;
		}

	} // UpdateMovement()

	////////////////////////////////////// STOP ///////////////////////////////////////
	private void SwitchOnStop () {

		// Removing the rotation component stops the spin, and the lifetime is reused to time the
		// stop.
		Destroy(_rotate);
		_lifeTime = _stopTime;
		_state = States.AI_FINISHED;
		_behaviour = Behaviours.STOP;

	} // SwitchOnStop()

	private void UpdateStop () {
		
		if (_lifeTime > 0.0f) {
			_lifeTime -= Time.deltaTime;
		} else {
			SwitchOnDisappear(_defaultFadeTimeConst, false, true);
		}

	} // UpdateStop()

	private void UpdateStateMove () {

		// Each frame moves the ball by speed times frame time, for example 0.5 × 0.02 = 0.01
		// units.
		_posX += _horDir * Time.deltaTime * _moveSpeed;
		// The room changes as soon as x lies inside the next room's span.
		if ((_posX >= House._houseDesc[_pathNextRoom]._x) && (_posX <= House._houseDesc[_pathNextRoom]._x + House._houseDesc[_pathNextRoom].Width()) && (_currentRoom != _pathNextRoom))
			ChangeCurrentRoom(_pathNextRoom);

		// Overshoot is clamped to the target, and the next UpdateMovement call picks a new one.
		if (((_horDir == 1) && (_posX > _endX)) || ((_horDir == -1) && (_posX < _endX))) {
			_posX = _endX;
			_state = States.AI_FINISHED;
		}

		_transform.position = new Vector3(_posX, _posY, _posZ);

	} // UpdateStateMove()

} // PoltergeistBall : PoltergeistBase
