/*
 * Drives the single game camera through a start-menu orbit, a zoomable house view, hero-following
 * corridor and forest views, a black background and a lightning flash, writing the position into
 * the transform each frame. The public SwitchOn* methods pick a mode, reset the fly and close-up
 * sub-states and place the camera, and Update then dispatches to the per-frame routine for that
 * mode while _cameraPaused is false. Fly, close-up, shake, flash and wander motions are layered on
 * top and all share _posX, _posY and _posZ. Fly and flash timing read Time.realtimeSinceStartup
 * against _prevRealtimeSinceStartup, so each start method resets that field before its update
 * runs. _minZ, _maxZ, _maxY and _gameOffsetY are public statics that other classes can read.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameCamera : MonoBehaviour {
	/// <summary>
	/// Height added to the hero's _posY to get the camera's eye line in house, corridor and forest
	/// views and on return flights.
	/// </summary>
	public const float _heroOffsetY = 1.18f;
	/// <summary>
	/// Y used by SwitchOnBlackBg to park the camera well away from the playable scene.
	/// </summary>
	public const float _blackBgOffsetY = -500f;
	
	/// <summary>
	/// Farthest house zoom, copied into _maxZ in Awake; more negative Z means farther from the
	/// scene at z = 0.
	/// </summary>
	const float _defaultMaxZoom = -35f;
	const float _gameOffsetSpeed = 2f; //Speed of _gameOffsetX refreshing
	const float _mouseZoomSpeed = 1f;
	const float _autoZoomSpeed = 3.5f;
	const float _forestOffsetY = 0.82f;
	const float _uiOrthographicSize = 3.55f;
	const float _forestZ = -8.5f;
	const float _corridorZ = -4.5f;
	/// <summary>
	/// Converted to radians per frame in UpdateStartMenu, so one full orbit takes 360 / 16 = 22.5
	/// seconds.
	/// </summary>
	const float _rotateSpeed = 16f; //градусов в секунду
	/// <summary>
	/// Centre (3, 5) and radius 1.5 of the circle the start-menu camera orbits.
	/// </summary>
	const float _rotatePointX = 3f;
	const float _rotatePointY = 5f;
	const float _rotateRadius = 1.5f;
	const float _mobileZoomInSensitivity = 6f;
	const float _mobileZoomOutSensitivity = 6f;
	TouchControl _touchPad;
	
	public enum CameraMoveStates { MOVE_TO_SCENE, STILL, WAIT, FOLLOW_TARGET, MOVE_TO_INITIAL }
	enum States { START_MENU, NEW_GAME, HOUSE, CORRIDOR, FOREST, BLACK_BG, FLASH }
	/// <summary>
	/// Main mode that selects which per-frame routine Update runs; the fly and close-up sub-states
	/// below are checked independently of it.
	/// </summary>
	States _state = States.BLACK_BG;
	public CameraMoveStates _flyState = CameraMoveStates.STILL;
	public CameraMoveStates _closeUpState = CameraMoveStates.STILL;
	/// <summary>
	/// When true, Update does nothing at all, including the hero speech update.
	/// </summary>
	public bool _cameraPaused = false;
	
	public Camera _camera;
	public Transform _transform;
	
	GrayscaleEffect _grayscale;
	static Color _gameColor = new Color(0.13725491f, 0.29411766f, 0.22745098f);
	static Color _corridorColor = Color.black;
	static Color _forestColor = new Color(0.49019608f, 0.49019608f, 0.49019608f);
	static Color _flashColor = new Color(0.78431374f, 0.9411765f, 1f);
	
	/// <summary>
	/// _minZ is the closest house zoom and _maxZ the farthest; _maxY caps camera height at full
	/// zoom-out and is set in SwitchOnHouse.
	/// </summary>
	public static float _minZ, _maxZ, _maxY;
	/// <summary>
	/// Set to 1.26 in Awake and used as the close-up height offset and the flash fly target height.
	/// </summary>
	public static float _gameOffsetY; //Высота линии взгляда камеры в игре

	/// <summary>
	/// _coefZ is the zoom fraction from 0 at _minZ to 1 at _maxZ; _prevPosX keeps the X the camera
	/// had at the last fully zoomed-in frame, from which zoom-out interpolates toward X = 0.
	/// </summary>
	public float _posZ, _coefZ, _posX, _prevPosX, _posY, _prevPosZ;
	float _gameOffsetX; //Смещение игрока от центра камеры
	float _offsetY;
	float _offsetZ;
	/// <summary>
	/// Zoom target in the range 0..1 taken from joystick or pinch input.
	/// </summary>
	float _mouseScrollWheelAxis;
	/// <summary>
	/// Eased zoom value that moves toward _mouseScrollWheelAxis at a fixed rate and drives X, Y and
	/// Z in UpdateHouse.
	/// </summary>
	float _mouseScrollWheelValue;
	int _mouseScrollWheelDir;
	/// <summary>
	/// Sign applied to the pinch axis; it is chosen only while fully zoomed in and then kept for
	/// the rest of the gesture.
	/// </summary>
	int _zoomDir;
	float _flyZoomTimeConst = 0.5f;
	/// <summary>
	/// Latch so the zoom-out roar check fires once per crossing of _coefZ = 0.3 and re-arms when
	/// zoom drops back below it.
	/// </summary>
	bool _checkBukaCoefZ;
	static float _houseCenterY;
	static float _houseWidth;
	static float _houseHeight;
	static float _houseSizeX;
	static float _houseSizeY;
	/// <summary>
	/// Half of the visible width on the z = 0 plane when the camera sits at _minZ; the camera X is
	/// held this far inside a wall whose neighbouring door is closed.
	/// </summary>
	float _closedRoomOffsetX; //value for correct display closed rooms
	/// <summary>
	/// Event name carried from SwitchOnFly to the end of the return flight; while it is non-empty a
	/// new SwitchOnFly keeps it and skips the event side effects.
	/// </summary>
	string _afterFlyEvent = string.Empty;
	public bool _autoZoom = false;
	public float _prevRealtimeSinceStartup;
	/// <summary>
	/// Z used for wander flights and close-ups.
	/// </summary>
	float _wanderZoom = -2f;
	
	// calculate rotate angle of _posX and _posY
	float _rotateAngle;
	
	// pass
	float _flyStartX, _flyStartY, _flyStartZ;
	/// <summary>
	/// Start values are captured from the current position, so an interrupted flight begins from
	/// wherever the camera is; the return flight reuses the start values as its destination.
	/// </summary>
	float _flyTargetX, _flyTargetY, _flyTargetZ;
	/// <summary>
	/// Depth of the extra outward dip in Z along the flight path; 0 gives a straight line.
	/// </summary>
	float _flyAmplitudeZ;
	float _flyZoomTime;
	float _flyWaitTime;
	public bool _bukaRoarOnFly;
	
	// shake
	public bool _shake = false;
	/// <summary>
	/// Sine and cosine of a random direction picked per shake, splitting the scalar offset into X
	/// and Y.
	/// </summary>
	float _shakeAngleSin;
	float _shakeAngleCos;
	float _shakeTime;
	float _shakeTimeConst;
	/// <summary>
	/// _T0 is the decay time constant, _A1/_T1 the amplitude and period of the first sine, and
	/// _A2/_T2 an optional second sine used when _T2 is non-zero.
	/// </summary>
	float _T0, _A1, _T1, _A2, _T2;

	// flash
	bool _flashCameraFly;
	bool _flashDuringGameState;
	float _flashTargetX;
	float _flashTargetY;
	/// <summary>
	/// Intensity keyframes for the directional light, taken from Lightning._lightnings.
	/// </summary>
	List<float> _flashIntensity;
	float _flashTime;
	
	// when hero is speaking
	public bool _closeUp;
	public bool _onHeroSpeaking;
	float _closeUpZoomTime;
	float _closeUpZoomTimeConst;
	float _closeUpStartX, _closeUpStartY, _closeUpStartZ;
	float _closeUpFollowTime;
	float _closeUpFollowTimeConst;
	float _closeUpOffsetY;
	/// <summary>
	/// Object whose current position the close-up tracks each frame.
	/// </summary>
	TransformBase _closeUpObject;
	
	// wander
	public bool _wanderMode;
	/// <summary>
	/// Room index used for every random wander point.
	/// </summary>
	int _roomToWanderAround;
	Vector2 _wanderPoint;
	/// <summary>
	/// Character whose distance to the hero decides when wandering turns into a close-up and back.
	/// </summary>
	Personage _wanderObject;
	float _prevDistance;
	bool _waitForNextMove;

	/// <summary>
	/// While _touchPad is null, UpdateHouse skips pinch zoom, so this must run before touch zoom
	/// can work.
	/// </summary>
	public void AssignMobileControlProperty() {
		_touchPad = World._touchPadObject.GetComponent<TouchControl>();
	}
	
	/// <summary>
	/// Sets zoom limits and cached components, derives the closed-room margin from the field of
	/// view, then picks a rendering path from hardware figures.
	/// </summary>
	void Awake() {
		_minZ = -2.95f;
		_maxZ = _defaultMaxZoom;
		
		_transform = transform;
		_grayscale = GetComponent<GrayscaleEffect>();
		_grayscale.enabled = false;
		_camera = camera;
		_camera.transparencySortMode = TransparencySortMode.Orthographic;
		_gameOffsetY = 1.26f;

		// Horizontal field of view from vertical FOV and aspect: with 60 degrees and 16:9, tan(30)
		// * 1.778 = 1.026 and atan gives 45.7 degrees per half, so about 91.5 degrees overall.
		float fov = _camera.fieldOfView * Mathf.Deg2Rad;
		float hFov = 2.0f * Mathf.Atan( Mathf.Tan(fov / 2.0f) * _camera.aspect);
		float horizontalFOV = Mathf.Rad2Deg * hFov;

		// Distance 2.95 from the camera at _minZ to the z = 0 plane times tan(half horizontal
		// FOV); with the numbers above, 2.95 * 1.026 gives about 3.03.
		_closedRoomOffsetX = Mathf.Abs(0f - _minZ) * Mathf.Tan(horizontalFOV/2f * Mathf.Deg2Rad);
		_bukaRoarOnFly = false;

		_prevDistance = 0f;
		_waitForNextMove = false;
		int memory = SystemInfo.systemMemorySize;

		// Systems under 500 MB of RAM get VertexLit directly without the fill-rate estimate.
		if (memory < 500) { //500 MB of RAM
			camera.renderingPath = RenderingPath.VertexLit;
		}
		else {
			int shaderLevel = SystemInfo.graphicsShaderLevel;
			int pixelFillrate = SystemInfo.graphicsPixelFillrate;
			int graphicsMemory = SystemInfo.graphicsMemorySize;
			int processorCount = SystemInfo.processorCount;
			// A negative fill rate is treated as unknown and estimated from shader level, core
			// count and video memory, e.g. shader level 30, 4 cores and 1024 MB give 3000 * 2 * 2
			// = 12000.
			if (pixelFillrate < 0) {
				if (shaderLevel < 10) pixelFillrate = 1000;
				else if (shaderLevel < 20) pixelFillrate = 1300;
				else if (shaderLevel < 30) pixelFillrate = 2000;
				else pixelFillrate = 3000;
				if (processorCount >= 6) pixelFillrate *= 3;
				else if (processorCount >= 3) pixelFillrate *= 2;
				if (graphicsMemory >= 512) pixelFillrate *= 2;
				else if (graphicsMemory <= 128) pixelFillrate /= 2;
			}
			int width = Screen.width;
			int height = Screen.height;

			// Screen cost figure: at 1920x1080, (2073600 + 120000) * 0.00003 is about 65.8, so the
			// tiers below sit at about 6580, 4606 and 329.
			float speed = (width * height + 120000) * 0.00003f;
			if (pixelFillrate > speed * 100f) {
				camera.renderingPath = RenderingPath.Forward;
				QualitySettings.pixelLightCount = 2;
			}
			else if (pixelFillrate > speed * 70f) {
				camera.renderingPath = RenderingPath.Forward;
				QualitySettings.pixelLightCount = 1;
			}
			else if (pixelFillrate > speed * 5f) {
				camera.renderingPath = RenderingPath.VertexLit;
			}
			else {
				camera.renderingPath = RenderingPath.VertexLit;
				// The lowest tier also raises the global weak-system flag for other code to read.
				World._weakSystem = true;
			}
		}
	}
	
	/// <summary>
	/// Resets the orbit angle so the start menu always begins at angle 0, i.e. at (4.5, 5), with
	/// the camera at _minZ.
	/// </summary>
	public void SwitchOnStartMenu() {
		World._console.AddLog("CAMERA switched on START_MENU.", false);
		_grayscale.enabled = false;
		_camera.orthographic = false;
		_camera.backgroundColor = Color.black;
		_rotateAngle = 0f;
		
		_posZ = _minZ;
		
		_state = States.START_MENU;
		_flyState = CameraMoveStates.STILL;
		_closeUpState = CameraMoveStates.STILL;
		_cameraPaused = false;
	}
	
	void UpdateStartMenu() {
		_posX = _rotatePointX + _rotateRadius * Mathf.Cos(_rotateAngle);
		_posY = _rotatePointY + _rotateRadius * Mathf.Sin(_rotateAngle);
		_transform.position = new Vector3(_posX, _posY, _posZ);
		_rotateAngle += _rotateSpeed * Mathf.Deg2Rad * Time.deltaTime;
	}
	
	/// <summary>
	/// The fly checks are separate ifs, so a routine that changes _flyState lets the next one run
	/// in the same frame, e.g. MOVE_TO_SCENE finishing into WAIT runs UpdateFlyWait at once.
	/// </summary>
	void Update() {
		if (!_cameraPaused) {
			// House input zoom runs only with no close-up, no speech, no fly and the hero in a
			// normal, ladder or ghost state; shake and in-game flash run here only in HOUSE mode.
			if (_state == States.HOUSE && !_closeUp && !Hero._speaking) {
				if (World._state == World.States.HOUSE && _flyState == CameraMoveStates.STILL) {
					if (World._hero._state == Hero.States.NORMAL || World._hero._state == Hero.States.CLIMB_LADDER || World._hero._ghost) {
						UpdateHouse();
					}
				}
				
				if (_shake) {
					UpdateShake();
				}

				if (_flashDuringGameState) {
					UpdateFlash();
				}
			}
	
			if (_state == States.CORRIDOR || _state == States.FOREST) {
				if(!Hero._speaking)
					UpdateFollowHero();
			}
			
			if (_state == States.START_MENU) {
				UpdateStartMenu();
			}
			
			if (_flyState == CameraMoveStates.MOVE_TO_SCENE) {
				UpdateFlyMoveToScene();
			}
			if (_flyState == CameraMoveStates.WAIT) {
				UpdateFlyWait();
			}
			if (_flyState == CameraMoveStates.MOVE_TO_INITIAL) {
				UpdateFlyMoveToInitial();
			}
			
			if (_closeUpState == CameraMoveStates.MOVE_TO_SCENE) {
				UpdateCloseUpMoveToScene();
			}
			if (_closeUpState == CameraMoveStates.FOLLOW_TARGET) {
				UpdateCloseUpFollowTarget();
			}
			
			// FLASH mode is entered only for flashes with a camera fly; flashes without one run
			// through _flashDuringGameState inside the HOUSE branch.
			if (_state == States.FLASH) {
				UpdateFlash();
			}

			if (World._gameStarted && Hero._speaking) {
				World._hero.UpdateSpeak();
			}
		}
	}

	/// <summary>
	/// Bounding-box indices are read as [0] min X, [1] min Y, [2] max X, [3] max Y. Width is raised
	/// to at least 20, and height follows from the aspect ratio unless the house is taller: with
	/// aspect 1.6, width 14 and height 18, X becomes 20, Y becomes 12.5, then Y becomes 18 and X
	/// becomes 28.8.
	/// </summary>
	public void RecalculateHouseDimensions() {
		var boundingBox = HouseBuilder.CalculateBoundingBox(House._houseDesc);
		_houseCenterY = (boundingBox[1] + boundingBox[3]) / 2f;
		_houseWidth = boundingBox[2] - boundingBox[0];
		_houseHeight = boundingBox[3] - boundingBox[1];
		
		_houseSizeX = _houseWidth;
		if (_houseSizeX < 20)
			_houseSizeX = 20;

		_houseSizeY = _houseSizeX / _camera.aspect;
		if (_houseSizeY < _houseHeight) {
			_houseSizeY = _houseHeight;
			_houseSizeX = _houseSizeY * _camera.aspect;
		}
	}
	
	public void SwitchOnHouse() {
		World._console.AddLog("CAMERA switched on HOUSE.", false);
		_camera.fieldOfView = 45f;
		_camera.orthographic = false;
		_camera.backgroundColor = _gameColor;
		_shake = false;
		
		RecalculateHouseDimensions();
		
		// Half the visible height at distance -_maxZ with a 45 degree FOV, e.g. 35 * tan(22.5) =
		// 14.5, minus half the house height and 1; for height 10 and centre 5 that gives 8.5, so
		// _maxY = 13.5, which the next line caps at 11.2.
		float insideZoom = -_maxZ * Mathf.Tan(_camera.fieldOfView/2f * Mathf.Deg2Rad)- _houseHeight * 0.5f  - 1f;
		_maxY = _houseCenterY + insideZoom;
		if (_maxY > 11.2f) _maxY = 11.2f;
		
		// Zoom input, its eased value and the zoom direction are all reset, so the house view
		// always opens fully zoomed in.
		_mouseScrollWheelAxis = _mouseScrollWheelValue = 0f;
		_zoomDir = 1;
		_offsetY = 0f;		
		_posX = World._hero._posX;
		_posY = World._hero._posY + _heroOffsetY;
		_posZ = _minZ;
		_prevPosX = _posX;
		_prevPosZ = _posZ;

		_transform.position = new Vector3(_posX, _posY, _posZ);
		
		_grayscale.enabled = false;
		_state = States.HOUSE;
		_flyState =  CameraMoveStates.STILL;
		_closeUpState = CameraMoveStates.STILL;
		_cameraPaused = false;
		_closeUp = false;
		_wanderMode = false;
		
		// Arms the zoom-out roar check for this house visit.
		_checkBukaCoefZ = true;
		
		// May start a short fly if the hero already stands near a wall with a closed door.
		UpdateRoomsView();
	}
	
	void UpdateHouse() {
		if (World._joystickConnected) {
			// Joystick zoom is quantised to 1/15 steps: an axis of 0.5 gives (int)7.5 = 7, so
			// 0.467.
			_mouseScrollWheelAxis = (int)(15f * Mathf.Abs(Input.GetAxis("Zoom"))) / 15f;
		}
		if (_touchPad != null && !World._joystickConnected)
		{
			if (_touchPad.PinchZoomAxis == -1)
			{
				_zoomDir = 1;
			}
			else if (_posZ == _minZ)
			{
				if (_touchPad.PinchZoomAxis > 0)
				{
					_zoomDir = 1;
				}
				else
				{
					_zoomDir = -1;
				}
			}

			_mouseScrollWheelAxis = _zoomDir*_touchPad.PinchZoomAxis;
		}
		
		// Keeps the zoom target in 0..1 whichever input produced it.
		if (_mouseScrollWheelAxis > 1f) {
			_mouseScrollWheelAxis = 1f;
		}
		else if (_mouseScrollWheelAxis < 0f) {
			_mouseScrollWheelAxis = 0f;
		}

		float zoomSpeed = _mouseZoomSpeed;
		// Auto zoom ignores input and returns to full zoom-in at 3.5 per second; it is cleared
		// once _posZ reaches _minZ.
		if (_autoZoom) {
			_mouseScrollWheelAxis = 0f;
			zoomSpeed = _autoZoomSpeed;
		}
		// Eases the zoom value toward the target by zoomSpeed per second without overshoot; at the
		// mouse rate of 1, zooming fully out takes one second.
		if (_mouseScrollWheelValue > _mouseScrollWheelAxis) {
			_mouseScrollWheelValue -= zoomSpeed * Time.deltaTime;
			if (_mouseScrollWheelValue < _mouseScrollWheelAxis) {
				_mouseScrollWheelValue = _mouseScrollWheelAxis;
			}
		}
		else if (_mouseScrollWheelValue < _mouseScrollWheelAxis) {
			_mouseScrollWheelValue += zoomSpeed * Time.deltaTime;
			if (_mouseScrollWheelValue > _mouseScrollWheelAxis) {
				_mouseScrollWheelValue = _mouseScrollWheelAxis;
			}
		}
		
		_prevPosZ = _posZ;
		// _posZ still holds last frame's value here. While zoomed out, X runs from the last
		// zoomed-in X toward 0 by the zoom value, so at full zoom-out X is 0.
		if (_posZ != _minZ)
		{
			_posX = _prevPosX + (0f-_prevPosX)*_mouseScrollWheelValue;
			
		}
		else
		{ 
			// At full zoom-in the X is recorded for the next zoom-out, then the room rule applies:
			// 0 follows the hero except on a ladder, 2 flies to the room middle, and 1 or -1 leave
			// X where it is.
			_prevPosX = _posX;
			var switchType = ShowNextRoom();
			if (switchType == 0) //normal
			{
				if(World._hero._state != Hero.States.CLIMB_LADDER) {
					_posX = World._hero._posX + (0f-World._hero._posX)*_mouseScrollWheelValue; 
				}
			}
			else if (switchType == 2) // door closed
			{
				var middle = House._houseDesc[World._hero._currentRoom].Middle();
				if (_posX != middle)
					SwitchOnFly(middle, _posY, _posZ, 0.25f, false);
			}
		}
		
		// Y runs from the hero eye line to _maxY with a dip of 2.5 * sin(pi * v); with hero Y 0,
		// _maxY 11.2 and v = 0.5 that is 1.18 + 10.02 * 0.5 - 2.5 = 3.69.
		_posY = World._hero._posY + _heroOffsetY + (_maxY-(World._hero._posY+_heroOffsetY))*_mouseScrollWheelValue - 2.5f*Mathf.Sin(Mathf.PI*_mouseScrollWheelValue);
		
		// Z is linear in the zoom value: at v = 0.5 with the default limits, -2.95 + (-32.05) *
		// 0.5 = -18.975.
		_posZ = _minZ + (_maxZ-_minZ)*_mouseScrollWheelValue;
		
		// Arriving back at full zoom-in from a zoomed frame re-runs the room framing, since X was
		// held during the zoom.
		if (_posZ == _minZ) {
			_autoZoom = false;
			if (_prevPosZ != _posZ) 
				UpdateRoomsView();
		}
		
		_transform.position = new Vector3(_posX, _posY, _posZ);
		// Equals the eased zoom value, because _posZ was just derived linearly from it.
		_coefZ = (_posZ - _minZ) / (_maxZ - _minZ);
		// The first zoom-out past 10% is recorded once for the timed events.
		if (!TimeEvent._manualZoomOutOccurred) {
			if (_coefZ >= 0.1f) {
				TimeEvent._manualZoomOutOccurred = true;
			}
		}

		// Before the creature appears, crossing 30% zoom plays a roar when no creature sound is
		// current: always the fixed clip the first time, then a random clip with 25% chance.
		if (House._visitHomeCount < Buka._bukaAppearsAfterVisitHomeCount) {
			if (_checkBukaCoefZ) {
				if (_coefZ >= 0.3f) {
					_checkBukaCoefZ = false;
					if (Sounds._bukaSource == null) {
						if (!TimeEvent._manualZoomOutOnBukaOccurred || (Random.value <= 0.25f)) {
							var soundPlayDestroyScr = World._gameCamera.gameObject.AddComponent<SoundPlayDestroy>();
							if (!TimeEvent._manualZoomOutOnBukaOccurred)
								soundPlayDestroyScr._audio = Sounds._audio["buka_roar_appear_pause"];
							else //play random
								soundPlayDestroyScr._audio = Sounds.GetRandomAudio("buka_roar_zoom_out");
							Sounds._bukaSource = soundPlayDestroyScr._audioSource;
							Sounds._soundPlayDestroyHandlers.Add(soundPlayDestroyScr);
							TimeEvent._manualZoomOutOnBukaOccurred = true;
						}
					}
				}
			} else if (_coefZ < 0.3f) _checkBukaCoefZ = true;
		}
	}
	
	/// <summary>
	/// Returns 0 when no closed wall is near, 1 when the hero is within _closedRoomOffsetX of the
	/// right wall and the right neighbour's door is shut, -1 for the left side, and 2 for both. The
	/// right side reads the neighbour's _doorOpened, the left side the current room's. E.g. room
	/// width 10 and margin 3.03: hero offset 8 is at least 6.97, giving 1.
	/// </summary>
	int ShowNextRoom() {
		int switchType = 0; //normal
		float heroOffsetX = World._hero._posX - House._houseDesc[World._hero._currentRoom]._x;
		float leftBorder = _closedRoomOffsetX;
		float rightBorder = House._houseDesc[World._hero._currentRoom].Width() - _closedRoomOffsetX;
		
		if (heroOffsetX >= rightBorder && House._houseDesc[World._hero._currentRoom]._rightNeighbour != -1 && !House._houseDesc[House._houseDesc[World._hero._currentRoom]._rightNeighbour]._doorOpened) {
			switchType = 1; //neighbour
		}

		if (heroOffsetX <= leftBorder && House._houseDesc[World._hero._currentRoom]._leftNeighbour != -1 && !House._houseDesc[World._hero._currentRoom]._doorOpened) {
			if (switchType == 1) {
				switchType = 2; //both
			}
			else {
				switchType = -1; //neighbour
			}
		}

		return switchType;
	}
	
	/// <summary>
	/// Acts only at full zoom-in: the target X is the hero, the right or left limit, or the room
	/// middle, and a 0.25 s non-pausing fly keeping Y and Z is started only if X differs.
	/// </summary>
	public void UpdateRoomsView() {
		if (_posZ == _minZ) {
			int switchType = ShowNextRoom();
			float targetX;
			if (switchType == 0) {
				targetX = World._hero._posX;
			} else if (switchType == 1) {
				targetX = House._houseDesc[World._hero._currentRoom]._x + House._houseDesc[World._hero._currentRoom].Width() - _closedRoomOffsetX;
			} else if (switchType == -1) {
				 targetX = House._houseDesc[World._hero._currentRoom]._x + _closedRoomOffsetX;
			} else {
				 targetX = House._houseDesc[World._hero._currentRoom].Middle();
			}
			if (_posX != targetX) {
				SwitchOnFly(targetX, _posY, _posZ, 0.25f, false);
			}
		}
	}
	
	/// <summary>
	/// The orthographic option switches to a fixed size for UI screens; other modes set
	/// orthographic back to false.
	/// </summary>
	public void SwitchOnBlackBg(bool orthographic = false) {
		World._console.AddLog("CAMERA switched on BLACK_BG.", false);
		_posX = 0f;
		_posY = _blackBgOffsetY;
		_posZ = -5f;
		_transform.position = new Vector3(_posX, _posY, _posZ);
		_camera.backgroundColor = Color.black;
		
		_grayscale.enabled = false;
		
		if(orthographic) {
			_camera.orthographic = true;
			_camera.orthographicSize = _uiOrthographicSize;
		}
		else {
			_camera.orthographic = false;
		}

		_state = States.BLACK_BG;
		_flyState = CameraMoveStates.STILL;
		_closeUpState = CameraMoveStates.STILL;
		_cameraPaused = false;
	}
	
	/// <summary>
	/// Corridor uses a fixed Z of -4.5, a 30 degree FOV and no extra height; UpdateFollowHero then
	/// tracks the hero.
	/// </summary>
	public void SwitchOnCorridor() {
		World._console.AddLog("CAMERA switched on CORRIDOR.", false);
		_camera.backgroundColor = _corridorColor;
		_camera.fieldOfView = 30f;
		_camera.orthographic = false;
		
		_offsetY = 0f;
		
		_posX = World._hero._posX;
		_posY = World._hero._posY + _heroOffsetY + _offsetY;
		_posZ = _corridorZ;
		
		_transform.position = new Vector3(_posX, _posY, _posZ);
		
		_grayscale.enabled = false;
				
		_state = States.CORRIDOR;
		_flyState = CameraMoveStates.STILL;
		_closeUpState = CameraMoveStates.STILL;
		_cameraPaused = false;
	}
	
	/// <summary>
	/// Forest sits farther back at Z -8.5 with a 32 degree FOV and 0.82 of extra height above the
	/// hero eye line.
	/// </summary>
	public void SwitchOnForest() {
		World._console.AddLog("CAMERA switched on FOREST.", false);
		_camera.backgroundColor = _forestColor;
		_camera.orthographic = false;
		_camera.fieldOfView = 32f;
		
		_offsetY = _forestOffsetY;
		
		_posX = World._hero._posX;
		_posY = World._hero._posY + _heroOffsetY + _offsetY;
		_posZ = _forestZ;
		
		_transform.position = new Vector3(_posX, _posY, _posZ);
		
		_grayscale.enabled = false;
		
		_state = States.FOREST;
		_flyState = CameraMoveStates.STILL;
		_closeUpState = CameraMoveStates.STILL;
		_cameraPaused = false;
	}
	
	/// <summary>
	/// Tracks hero X and Y each frame and keeps the Z set by the switch method.
	/// </summary>
	void UpdateFollowHero() {
		_posX = World._hero._posX;
		_posY = World._hero._posY + _heroOffsetY + _offsetY;
		_transform.position = new Vector3(_posX, _posY, _posZ);
	}
	
	/// <summary>
	/// With speedStyle, flight time is distTime seconds per unit of distance, e.g. 0.1 over a
	/// distance of 20 gives 2 s. Sets up start and target, handles the optional after-fly event and
	/// starts MOVE_TO_SCENE.
	/// </summary>
	public void SwitchOnFly(float x, float y, float z, float flyTime = 0f, bool pause = true, float waitTime = 0, string eventName = "", float distTime = 0f, bool speedStyle = false) {		
		if (speedStyle) flyTime = distTime * (new Vector3(x, y, z) - new Vector3(_posX, _posY, _posZ)).magnitude; // fly at a speed: distTime seconds a meter
		World._console.AddLog("CAMERA switched on FLY.", false);
		if (pause) World.PauseGame(false); //do not need to pause during thunder and zoom out camera because of buka_attack or start fly away pause

		_flyStartX = _posX;
		_flyStartY = _posY;
		_flyStartZ = _posZ;

		_flyTargetX = x;
		_flyTargetY = y;
		_flyTargetZ = z;
		
		_flyZoomTime = 0f;
		_flyZoomTimeConst = flyTime;

		_flyWaitTime = waitTime;
		
		_flyAmplitudeZ = 0f;
		if (_afterFlyEvent == string.Empty) {
			_afterFlyEvent = eventName;

			// Before the creature appears, the dip depth depends on current Z: 10 near the closest
			// zoom, shrinking to 0 beyond -16.
			if (_afterFlyEvent == "room_added") {
				if (House._visitHomeCount < Buka._bukaAppearsAfterVisitHomeCount) {
					if (_posZ >= -5f) {
						_flyAmplitudeZ = 10f;
					}
					else if (_posZ >= -9f) {
						_flyAmplitudeZ = 8f;
					}
					else if (_posZ >= -12f) {
						_flyAmplitudeZ = 6f;
					}
					else if (_posZ >= -16f) {
						_flyAmplitudeZ = 4f;
					}
					else {
						_flyAmplitudeZ = 0f;
					}
				}
			} else if (_afterFlyEvent == "main_door_opened") {
				HouseBuilder.OpenEntranceDoor(House._houseDesc);
				RoomLight.TurnLight(HouseBuilder._entranceDoorRoom, Room.LightStates.ON, false, false);
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("door_open"));

			}
		}
		

		_flyState = CameraMoveStates.MOVE_TO_SCENE;
		// Resets the real-time mark so the first frame's elapsed time counts only from this call.
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Advances by real time, so progress does not depend on Time.deltaTime. X and Y are linear; Z
	/// gets an outward dip of A * (1 - cos(2 pi t / T)), 0 at both ends and 2A at the midpoint, so
	/// A = 10 puts the camera 20 farther out halfway.
	/// </summary>
	void UpdateFlyMoveToScene() {
		float time = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;

		_flyZoomTime += time;

		float coef = _flyZoomTime / _flyZoomTimeConst;
		if (coef >= 1f) {
			
			_posX = _flyTargetX;
			_posY = _flyTargetY;
			_posZ = _flyTargetZ;
			_prevPosZ = _posZ;
			
			_transform.position = new Vector3(_posX, _posY, _posZ);
			
			if (Hero._speaking) _onHeroSpeaking = true;
			
			// With no wait time the camera stays at the target; nothing returns it until
			// SwitchOnFlyMoveToInitial is called elsewhere.
			if (_flyWaitTime > 0)
				_flyState = CameraMoveStates.WAIT;
			else {
				_flyState = CameraMoveStates.STILL;
			}
			// In wander mode each arrival immediately starts a flight to a new random point, so
			// wandering chains itself.
			if (_wanderMode) {
				FlyToRandomRoomPoint(_roomToWanderAround);
			}
			
			// The roar length becomes the wait time and the flag is cleared so the roar plays
			// once.
			if (_afterFlyEvent == "room_added" && _bukaRoarOnFly) {
				_flyWaitTime = Sounds._audio["buka_roar_appear"].clip.length;
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["buka_roar_appear"]);
				_bukaRoarOnFly = false;
			}
		}
		else {
			_posX = _flyStartX + (_flyTargetX - _flyStartX) * coef;
			_posY = _flyStartY + (_flyTargetY - _flyStartY) * coef;
			_posZ = _flyStartZ + (_flyTargetZ - _flyStartZ) * coef - _flyAmplitudeZ * (1f - Mathf.Cos(2f * Mathf.PI / _flyZoomTimeConst * _flyZoomTime));
			_transform.position = new Vector3(_posX, _posY, _posZ);

			// While wandering, the hero coming within a sixth of the room width of the wander
			// target switches to a close-up, e.g. within 2 in a room 12 wide.
			if (_wanderMode) {
				var distance = Mathf.Abs(World._hero._posX - _wanderObject._posX);
				var roomWidthCoef = House._houseDesc[_wanderObject._currentRoom].Width()/6;
				if (distance < roomWidthCoef) {
					SwitchOnCloseUp(_wanderObject, 1f, -1);
				}
			}
		}
		
		//fix horror rabbit eye offset				
		if (EnemyCommon._fearEyeTransform != null)				
			EnemyCommon._fearEyeTransform.position = new Vector3(_posX, _posY, EnemyCommon._fearEyeOffsetZ);

	}
	
	/// <summary>
	/// Counts the wait down in real time; once it reaches 0 or below, the next frame starts a 0.5 s
	/// return.
	/// </summary>
	void UpdateFlyWait() {
		float time = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		
		if (_flyWaitTime > 0f) {
			_flyWaitTime -= time;
		}
		else {
			SwitchOnFlyMoveToInitial(0.5f);
		}
		
		//clock round on buka_roar_appear, room would be dark on start sound
		if (_afterFlyEvent == "room_added" && _flyWaitTime <= 1f) {
			// The newest room is the last entry; its light check makes the light and clock sound
			// happen only once.
			int upperRoomIndex = House._houseDesc.Count - 1;
			if (House._houseDesc[upperRoomIndex]._lightState != Room.LightStates.ON) {
				RoomLight.TurnLight(upperRoomIndex, Room.LightStates.ON, false, false);
				Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["new_room_clock"]);
			}
		}
	}
	
	/// <summary>
	/// The return flight runs from the target fields to the start fields. Without returnToDefault
	/// or mobile, the start fields keep the position the last fly began from; otherwise they are
	/// set to the hero's default view for the current world state, and close-up, wander and zoom
	/// are cleared.
	/// </summary>
	public void SwitchOnFlyMoveToInitial(float flyTime = 0.5f, bool returnToDefault = false) {
		World._console.AddLog("CAMERA switched on MOVE_BACK.", false);
		_flyZoomTime = 0f;
		_flyZoomTimeConst = flyTime;
		
		if (returnToDefault || World._mobile) {
			_flyStartX = World._hero._posX;
			_flyStartY = World._hero._posY + _heroOffsetY + _offsetY;

			if (World._state == World.States.HOUSE) {
				_flyStartZ = _minZ;
			}
			else if (World._state == World.States.CORRIDOR) {
				_flyStartZ = _corridorZ;
			}
			else if (World._state == World.States.FOREST) {
				_flyStartZ = _forestZ;
			}
			
			_flyTargetX = _posX;
			_flyTargetY = _posY;
			_flyTargetZ = _posZ;
			
			_closeUp = false;
			_closeUpState = CameraMoveStates.STILL;
			_wanderMode = false;
			_mouseScrollWheelValue = _mouseScrollWheelAxis = 0f;
		}
		if (Hero._speaking)	_onHeroSpeaking = false;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		_flyState = CameraMoveStates.MOVE_TO_INITIAL;
	}
	
	/// <summary>
	/// Linear return with no Z dip. On arrival it ends speech, resumes the game, restores the mode
	/// from World._state (leaving FLASH), then either throws the hero out of the room or reframes,
	/// and finally fires the pending event.
	/// </summary>
	void UpdateFlyMoveToInitial() {
		_flyZoomTime += Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;

		float coef = _flyZoomTime / _flyZoomTimeConst;
		if (coef >= 1f) {
			_posX = _flyStartX;
			_posY = _flyStartY;
			_posZ = _flyStartZ;
			_prevPosZ = _posZ;
			
			_transform.position = new Vector3(_posX, _posY, _posZ);
			
			if (Hero._speaking)
				World._hero.EndSpeak();
			
			World.ResumeGame(-1f);

			_flyState = CameraMoveStates.STILL;
			
			if (World._state == World.States.HOUSE) {
				_state = States.HOUSE;
				House._hud._view = HUD.ViewTypes.ALL;
			} else if (World._state == World.States.CORRIDOR)
				_state = States.CORRIDOR;
			else if (World._state == World.States.FOREST)
				_state = States.FOREST;
			
			if (House._throwOutOfRoomAfterCameraFly) {
				House._throwOutOfRoomAfterCameraFly = false;
				World._console.AddLog("Hero was thrown out of room " + World._hero._currentRoom.ToString(World._culture) + " because of REVEALED POLTERGEIST.", false);
				World._hero.ThrowOutOfRoom();
			}
			else
				UpdateRoomsView();
			
			if (_flashCameraFly) {
				if (!World._developer) {
					// After a flash fly, a thunder phrase is queued unless in developer mode.
					TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "thunder", 0f, false, false, false);
				}
				_flashCameraFly = false;
			}
			
			if (_afterFlyEvent != string.Empty) {
				TimeEvent.PlayOnEvent(_afterFlyEvent);
				// Clearing the event here lets the next SwitchOnFly record a new one.
				_afterFlyEvent = string.Empty;
			}
		}
		else {			
			_posX = _flyTargetX + (_flyStartX - _flyTargetX)*coef;
			_posY = _flyTargetY + (_flyStartY - _flyTargetY)*coef;
			_posZ = _flyTargetZ + (_flyStartZ - _flyTargetZ)*coef;
			
			_transform.position = new Vector3(_posX, _posY, _posZ);
		}
	}

	/// <summary>
	/// Height offset is the eye line minus an enemy's height over the floor. A followTime of -1
	/// follows indefinitely, a positive value counts down in seconds. Any running fly is cancelled.
	/// </summary>
	public void SwitchOnCloseUp(TransformBase objectScript, float zoomTime, float followTime = -1) {
		World._console.AddLog("CAMERA switched on CLOSE_UP.", false);
		
		_closeUpObject = objectScript;
		float additionalOffsetY = 0f;
		if (_closeUpObject is EnemyBase) {
			additionalOffsetY = (_closeUpObject as EnemyBase)._heightOverFloor;
		}
		_closeUpOffsetY = _gameOffsetY - additionalOffsetY;
		
		_closeUpZoomTime = 0f;
		_closeUpZoomTimeConst = zoomTime;
		_closeUpFollowTimeConst = followTime;
		
		_closeUpStartX = _posX;
		_closeUpStartY = _posY;
		_closeUpStartZ = _posZ;
		
		_closeUp = true;
		
		_closeUpState = CameraMoveStates.MOVE_TO_SCENE;
		_flyState = CameraMoveStates.STILL;
	}
	
	/// <summary>
	/// Uses Time.deltaTime, unlike the fly. The target is re-read from the object each frame, so a
	/// moving object is tracked while zooming to _wanderZoom.
	/// </summary>
	void UpdateCloseUpMoveToScene() {
		_closeUpZoomTime += Time.deltaTime;

		float coef = _closeUpZoomTime / _closeUpZoomTimeConst;
		if (coef >= 1f) {
			_posX = _closeUpObject._posX;
			_posY = _closeUpObject._posY + _closeUpOffsetY;
			_posZ = _wanderZoom;
			_prevPosZ = _posZ;
			
			_transform.position = new Vector3(_posX, _posY, _posZ);
			
			_closeUpFollowTime = _closeUpFollowTimeConst;
			_closeUpState = CameraMoveStates.FOLLOW_TARGET;
		}
		else {
			_posX = _closeUpStartX + (_closeUpObject._posX - _closeUpStartX) * coef;
			_posY = _closeUpStartY + (_closeUpObject._posY + _closeUpOffsetY  - _closeUpStartY) * coef;
			_posZ = _closeUpStartZ + (_wanderZoom - _closeUpStartZ) * coef;
			
			_transform.position = new Vector3(_posX, _posY, _posZ);

			// While wandering, the hero moving more than a sixth of the room width away from the
			// target resumes random flights.
			if (_wanderMode) {
				var distance = Mathf.Abs(World._hero._posX - _wanderObject._posX);
				var roomWidthCoef = House._houseDesc[_wanderObject._currentRoom].Width()/6;
				if (distance > roomWidthCoef) {
					FlyToRandomRoomPoint(_roomToWanderAround);
				}
			}
		}
		
		//fix horror rabbit eye offset		
		if (EnemyCommon._fearEyeTransform != null)
			EnemyCommon._fearEyeTransform.position = new Vector3(_posX, _posY, EnemyCommon._fearEyeOffsetZ);
	}
	
	/// <summary>
	/// When the follow time runs out, _closeUp drops to false but _closeUpState stays
	/// FOLLOW_TARGET, so this keeps running and leaves the camera where it is.
	/// </summary>
	void UpdateCloseUpFollowTarget() {
		if ((_closeUpFollowTime > 0f) || (_closeUpFollowTime == -1f)) {
			if (_closeUpFollowTime > 0f)
				_closeUpFollowTime -= Time.deltaTime;
			
			_posX = _closeUpObject._posX;
			_posY = _closeUpObject._posY + _closeUpOffsetY;
			
			_transform.position = new Vector3(_posX, _posY, _posZ);
			if (_wanderMode) {
				var distance = Mathf.Abs(World._hero._posX - _wanderObject._posX);
				var roomWidthCoef = House._houseDesc[_wanderObject._currentRoom].Width()/6;
				if (distance > roomWidthCoef) {
					FlyToRandomRoomPoint(_roomToWanderAround);
				}
			}
		}
		else {
			_closeUp = false;
		}
		
		//fix horror rabbit eye offset		
		if (EnemyCommon._fearEyeTransform != null)
			EnemyCommon._fearEyeTransform.position = new Vector3(_posX, _posY, EnemyCommon._fearEyeOffsetZ);
	}
	
	/// <summary>
	/// settings is a 1-based index into Lightning._lightnings. With cameraFly, the camera flies to
	/// the room centre at _minZ over 1.5 s while pausing the game, the HUD is hidden and background
	/// audio paused; otherwise the flash plays inside the normal house update.
	/// </summary>
	public void SwitchOnFlash(int room, int settings, bool cameraFly) {
		World._console.AddLog("CAMERA switched on FLASH.", false);
		_flashTime = 0f;

		_flashCameraFly = cameraFly;
		if (_flashCameraFly) {
			_flashTargetX = House._houseDesc[room]._x + House._houseDesc[room].Width()/2f;
			_flashTargetY = House._houseDesc[room]._floor * HouseBuilder._roomHeight + _gameOffsetY;
			
			House._hud._view = HUD.ViewTypes.NOTHING;
			
			House._houseDesc[World._hero._currentRoom].ChangeInteriorObjectSelection(World._hero._currentActiveInteriorObject, false, false);
			World._hero.ResetRoomTime();
			
			SwitchOnFly(_flashTargetX, _flashTargetY, _minZ, 1.5f, true);
			
			Sounds._roomBgSource.Pause();
			Sounds._clockBgSource.Pause();
			World._hero._audioSource.Pause();

			Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["camera_fly"]);

			// Overrides the dip depth SwitchOnFly set, based on current Z.
			if (_posZ >= -12f) {
				_flyAmplitudeZ = 5f;
			}
			else if (_posZ >= -16f) {
				_flyAmplitudeZ = 4f;
			}
			else {
				_flyAmplitudeZ = 0f;
			}
			
			_state = States.FLASH;
		}
		else {
			_flashDuringGameState = true;
		}

		
		House._directionalLightTransform.eulerAngles = House._directionalLightFlashEulerAngles;
		_flashIntensity = Lightning._lightnings[settings - 1];
		
		Sounds.PlaySingleSound(Sounds._soundsSource, Sounds.GetRandomAudio("thunder"));
		
		// This real-time mark is shared with the fly routines, which also update it each frame.
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Keyframes are spaced 1 / Count seconds apart and interpolated linearly: with 5 keys at t =
	/// 0.3, 0.3 * 5 = 1.5 lies halfway between keys 1 and 2. The position uses last frame's time,
	/// and the flash ends once 1 + floor reaches Count, i.e. after 0.8 s for 5 keys.
	/// </summary>
	void UpdateFlash() {
		float normalizedTime = _flashTime * _flashIntensity.Count;

		float time = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
		_flashTime += time;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
		
		int floorTime = (int)normalizedTime;
		int ceilTime = floorTime + 1;
		float fractTime = normalizedTime - floorTime;

		if (ceilTime < _flashIntensity.Count) {
			House._directionalLight.color = _flashColor;
			House._directionalLight.intensity = _flashIntensity[floorTime] + fractTime * (_flashIntensity[ceilTime] - _flashIntensity[floorTime]);
		}
		else {
			// Mode returns to HOUSE and the light to its defaults; a flash with a fly then starts
			// the return flight.
			_state = States.HOUSE;
			
			House._directionalLightTransform.eulerAngles = House._directionalLightDefaultEulerAngles;
			House._directionalLight.color = House._directionalLightDefaultColor;
			House._directionalLight.intensity = House._directionalLightDefaultIntensity;

			if (_flashCameraFly) {
				SwitchOnFlyMoveToInitial(0.5f);
			}
			else {
				_flashDuringGameState = false;
			}
		}
	}
	
	/// <summary>
	/// Shake lasts 3 * T0 seconds, when the exp(-t / T0) envelope has fallen to about 5%. It runs
	/// only through the HOUSE branch of Update.
	/// </summary>
	public void SwitchOnShake(float T0, float A1, float T1, float A2 = 0, float T2 = 0) {
		World._console.AddLog("CAMERA switched on SHAKE.", false);
		_T0 = T0;
		_A1 = A1;
		_T1 = T1;
		
		_A2 = A2;
		_T2 = T2;
		
		_shakeTimeConst = 3 * _T0;
		_shakeTime = 0f;
		
		float angle = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
		_shakeAngleSin = Mathf.Sin(angle);
		_shakeAngleCos = Mathf.Cos(angle);
		
		_shake = true;
	}
	
	/// <summary>
	/// Offsets the current position along the random direction. The offset shrinks with zoom: at
	/// _posZ = -12.95, (-_posZ + _minZ) is 10, giving a factor of 1/3 with two sines and 1/11 with
	/// one. When it ends, the room framing is re-run.
	/// </summary>
	void UpdateShake() {
		if(_shakeTime < _shakeTimeConst) {
			_shakeTime += Time.deltaTime;
			float value;
			if (_T2 != 0f)
				value = (Mathf.Exp(-_shakeTime / _T0) * ( _A1 * Mathf.Sin(_shakeTime / _T1 * 2f * Mathf.PI) + _A2 * Mathf.Sin(_shakeTime / _T2 * 2f * Mathf.PI) ) )* (1f / ((-_posZ + _minZ)/5 + 1f));
			else 
				value = (Mathf.Exp(-_shakeTime / _T0) * ( _A1 * Mathf.Sin(_shakeTime / _T1 * 2f * Mathf.PI) ) )* (1f / (-_posZ + _minZ + 1f));
				
			_posX += value * _shakeAngleCos;
			_posY += value * _shakeAngleSin;
						
			_transform.position = new Vector3(_posX, _posY, _posZ);
		}
		else {
			_shake = false;
			
			UpdateRoomsView();
		}
	}
	
	/// <summary>
	/// Wandering continues until SwitchOnFlyMoveToInitial with returnToDefault or on mobile clears
	/// _wanderMode.
	/// </summary>
	public void SwitchOnRandomWander(int room, Personage objectScript) {
		World._console.AddLog("CAMERA switched on RANDOM_WANDER.", false);
		_wanderMode = true;
		_roomToWanderAround = room;
		_wanderObject = objectScript;
		
		FlyToRandomRoomPoint(room);
	}
	
	/// <summary>
	/// Picks a point inside the room with a 0.5 margin on each side, cancels any close-up and
	/// starts a 3 s non-pausing fly at _wanderZoom.
	/// </summary>
	void FlyToRandomRoomPoint(int room) {
		_closeUp = false;
		_closeUpState = CameraMoveStates.STILL;
		
		float randomPointX, randomPointY;

		var randomPointXMin = House._houseDesc[room]._x;
		var randomPointXMax = House._houseDesc[room]._x + House._houseDesc[room].Width();
		randomPointX = UnityEngine.Random.Range(randomPointXMin + 0.5f, randomPointXMax - 0.5f);

		var randomPointYMin = House._houseDesc[room]._floor * HouseBuilder._roomHeight;
		var randomPointYMax = (House._houseDesc[room]._floor + 1) * HouseBuilder._roomHeight;
		randomPointY = UnityEngine.Random.Range(randomPointYMin + 0.5f, randomPointYMax - 0.5f);
		
		SwitchOnFly(randomPointX, randomPointY, _wanderZoom, 3f, false);
	}
	
	/// <summary>
	/// World-space width and height of the view at the given distance, from the bottom-left and
	/// top-right viewport corners; for a perspective camera both grow linearly with distance.
	/// </summary>
	public Vector2 GetViewportSize(float distance) {
		var min = _camera.ViewportToWorldPoint(new Vector3(0, 0, distance));
		var max = _camera.ViewportToWorldPoint(new Vector3(1, 1, distance));
		var width = Mathf.Abs(max.x - min.x);
		var height = Mathf.Abs(max.y - min.y);
		return new Vector2(width, height);
	}
}
