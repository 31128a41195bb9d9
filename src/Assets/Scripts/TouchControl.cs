/*
 * Turns raw touches into per-frame game input: movement and door-opening axes, one-shot vertical
 * and horizontal swipe flags, taps on the hero, a nearby clock or a hide place, and a pinch-zoom
 * amount. Update clears the one-shot results, measures pinch from stored positions, then handles
 * each touch by phase. A dictionary keyed by finger id keeps each finger's start position, latest
 * position and held time. Saved finger ids tie a finger's later phases to the swipe or click it
 * already triggered.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchControl : MonoBehaviour {
	const float _swipeDelayTime = 0.05f;
	const float _pinchZoomSensitivity = 1.75f;
	
    /// <summary>
    /// Because this is a struct, dictionary entries are copied out, changed and written back.
    /// beginPos is the reference for swipe and tap distances, curPos follows Moved and Stationary
    /// positions, and timeElapsed sums frame time while the finger is held.
    /// </summary>
    struct TouchInfo
    {
        public Vector2 beginPos;
        public Vector2 curPos;
        public float timeElapsed;

        public TouchInfo(Vector2 beginPosNew)
        {
            curPos = beginPos = beginPosNew;
            timeElapsed = 0;
        }
    }
	
	/// <summary>
	/// Entries are added on Began, or on Moved or Stationary for unseen fingers. They are removed
	/// on Ended or Canceled and cleared when no finger touches.
	/// </summary>
	Dictionary<int, TouchInfo> _touchInfoByID = new Dictionary<int, TouchInfo>();
	
	/// <summary>
	/// -1 means no finger; otherwise it is the finger that fired a vertical swipe, fired a
	/// horizontal swipe or claimed a click.
	/// </summary>
	int _verSwipeFingerID = -1;
	int _horSwipeFingerID = -1;
	int _clickFingerID = -1;
	
	float _heroWidth;
	float _heroHalfWidth;
	float _heroQuarterWidth;
	float _heroHeight;	
	
	float _pinchZoomThreshold;
	float _pinchZoomAxis;
	/// <summary>
	/// Sign of the last pinch that passed the threshold.
	/// </summary>
	int _prevZoomDir;

	float _leftSwipeAmount;
	
	bool _wasVerSwipe;
	bool _wasHorSwipe;
	int _horDir;

	bool _clickOnPlayerBegan;
	bool _wasClickOnClock;
	bool _wasClickOnHidePlace;
	
	/// <summary>
	/// Axes hold -1, 0 or 1 and keep their value across frames until something resets them.
	/// </summary>
	public Vector2 Position = Vector2.zero;
   	public Vector2 OpenDoorPosition = Vector2.zero;
	public Vector2 OpenDoorPrevPosition = Vector2.zero;

	float _verSwipeActivationDistance;
	float _horSwipeActivationDistance;

	public float PinchZoomAxis {
		get {
			return _pinchZoomAxis;
		}
	}	

	/// <summary>
	/// Reported as a fraction of screen height.
	/// </summary>
	public float LeftSwipeAmount {
		get {
			return _leftSwipeAmount / Screen.height;
		}
	}	

	public bool WasVerSwipe {
		get {
			return _wasVerSwipe;
		}
	}	

	public bool WasHorSwipe {
		get {
			return _wasHorSwipe;
		}
	}

	public bool ClickOnPlayerBegan {
		get {
			return _clickOnPlayerBegan;
		}
	}

	public bool WasClickOnClock {
		get {
			return _wasClickOnClock;
		}
	}

	public bool WasClickOnHidePlace {
		get {
			return _wasClickOnHidePlace;
		}
	}

	void Start ()
	{
		// Sizes in pixels scale with screen height. Example for 1080 pixels: width 432, height
		// 734.4, half 216 and quarter 108. The swipe thresholds are 110.16 vertically and 64.8
		// horizontally, and the pinch threshold is 10.8.
		_heroWidth = 1f * (Screen.height / 2.5f);
		_heroHeight = 1.7f * (Screen.height / 2.5f);
		_heroHalfWidth = _heroWidth / 2f;
		_heroQuarterWidth = _heroWidth / 4f;
		
		_verSwipeActivationDistance = _heroHeight * 0.15f;
		_horSwipeActivationDistance = _heroWidth * 0.15f;

		_prevZoomDir = 1;
		_pinchZoomAxis = -1;
		_pinchZoomThreshold = Screen.height * 0.01f;		
	}	
	
	void Disable ()
	{
		gameObject.SetActive (false);
	}
	
	void Update () {
		int touchCount = Input.touchCount;
		
		// One-shot results hold only for the frame that set them; -1 is the pinch value when no
		// pinch happens.
		_clickOnPlayerBegan = false;
		_wasClickOnClock = false;
		_wasClickOnHidePlace = false;
		_wasVerSwipe = false;
		_wasHorSwipe = false;
		_pinchZoomAxis = -1;
		// Saved before any change so readers can compare this frame's door axis with the previous
		// one.
		OpenDoorPrevPosition = OpenDoorPosition;
		
		// With no touch, all axes and tracking reset; this is what stops movement after the finger
		// lifts.
		if (touchCount == 0)
		{
			Position = Vector2.zero;
			OpenDoorPosition = Vector2.zero;
			_touchInfoByID.Clear();
			_verSwipeFingerID = -1;
			_horSwipeFingerID = -1;
			_clickFingerID = -1;
			return;
		}
		
		// Needs exactly two touches, both tracked. It runs before the loop updates curPos, so it
		// compares positions stored on earlier frames. Example with a 1000-pixel screen: a start
		// distance of 300 and a current distance of 350 give a delta of 50, above the threshold of
		// 10, so the axis is 50/1000*1.75 = 0.0875.
		if (touchCount == 2 && _touchInfoByID.Count == 2)		
		{
			Touch touch1 = Input.GetTouch(0);
			var id1 = touch1.fingerId;
			
			Touch touch2 = Input.GetTouch(1);
			var id2 = touch2.fingerId;
			
			if (_touchInfoByID.ContainsKey(id1) && _touchInfoByID.ContainsKey(id2))
			{
				var startTouch = _touchInfoByID[id1];
				var otherStartTouch = _touchInfoByID[id2];
				
				var initialDistance = Vector2.Distance(startTouch.beginPos, otherStartTouch.beginPos);
				
				var currentDistance = Vector2.Distance(startTouch.curPos, otherStartTouch.curPos);
				
				var distanceDelta = Mathf.Abs(currentDistance - initialDistance);

				if (distanceDelta > _pinchZoomThreshold)
				{
					int zoomDir;
					if (currentDistance > initialDistance)
					{
						_pinchZoomAxis = distanceDelta / Screen.height * _pinchZoomSensitivity;
						zoomDir = 1;
					}
					else
					{
						_pinchZoomAxis = -1f * distanceDelta / Screen.height * _pinchZoomSensitivity;
						zoomDir = -1;
					}
					
					// When the fingers switch between spreading and pinching, both begin positions
					// move to the current ones, so the amount is measured from the turning point.
					if (_prevZoomDir != zoomDir)
					{
						startTouch.beginPos = startTouch.curPos;
						otherStartTouch.beginPos = otherStartTouch.curPos;
						_touchInfoByID[id1] = startTouch;
						_touchInfoByID[id2] = otherStartTouch;
					}
					_prevZoomDir = zoomDir;
				}
			}
		}
		
		for(int i = 0; i < touchCount; ++i)
        {
            var touch = Input.GetTouch(i);
            
            if (touch.phase == TouchPhase.Began)
			{
                // A new press whose id still holds a role drops that role, so the new touch cannot
                // inherit an old swipe or click.
                if (touch.fingerId == _verSwipeFingerID) {
					_verSwipeFingerID = -1;
				}
				if (touch.fingerId == _horSwipeFingerID) {
					_horSwipeFingerID = -1;
				}
				if (touch.fingerId == _clickFingerID) {
					_clickFingerID = -1;
				}
				
				_touchInfoByID[touch.fingerId] = new TouchInfo (touch.position);
				
				if (!_touchInfoByID.ContainsKey(touch.fingerId))
				{
					continue;
				}
				
				// Taps count only when this is the only tracked finger. The hero box spans half a
				// hero width either side of the hero's screen position. Vertically it runs from
				// that position up to the point 1.25 units above _posY.
				if (_touchInfoByID.Count == 1 && World._hero != null)
				{
					var started = _touchInfoByID[touch.fingerId];
					var from = started.beginPos;
					var heroPos = World._gameCamera._camera.WorldToScreenPoint (World._hero._transform.position);
					var heroPosHeight = World._gameCamera._camera.WorldToScreenPoint (new Vector3 (World._hero._posX, World._hero._posY + 1.25f, World._hero._posZ));
					if (from.x > heroPos.x - _heroHalfWidth && from.x < heroPos.x + _heroHalfWidth && from.y > heroPos.y && from.y < heroPosHeight.y)
					{
						var to = touch.position;
						var yDiff = Mathf.Abs (to.y - from.y);
						if (yDiff < _verSwipeActivationDistance)
						{
							_clickOnPlayerBegan = true;
							// Only a tap begun while a hide place is near claims the click finger,
							// which Ended requires before reporting a hide-place tap.
							if (World._hero._hidePlaceIsNear)
							{
								_clickFingerID = touch.fingerId;
							}
						}
					}
					
					// A zero _nearClockPos means no clock is near. The clock box uses the clock's
					// screen x but the hero's vertical band.
					if (World._hero._nearClockPos != Vector3.zero)
					{
						var clockPos = World._gameCamera._camera.WorldToScreenPoint (World._hero._nearClockPos);
						if (from.x > clockPos.x - _heroHalfWidth && from.x < clockPos.x + _heroHalfWidth && from.y > heroPos.y && from.y < heroPosHeight.y)
						{
							var to = touch.position;
							var yDiff = Mathf.Abs (to.y - from.y);
							if (yDiff < _verSwipeActivationDistance)
							{
								_wasClickOnClock = true;
								_clickFingerID = touch.fingerId;
							}
						}
					}	
				}
            }
			else if (touch.phase == TouchPhase.Canceled)
			{
				// A canceled touch drops its roles and record without reporting anything.
				if (touch.fingerId == _verSwipeFingerID) {
					_verSwipeFingerID = -1;
				}
				if (touch.fingerId == _horSwipeFingerID) {
					_horSwipeFingerID = -1;
				}
				if (touch.fingerId == _clickFingerID) {
					_clickFingerID = -1;
				}
				
				_touchInfoByID.Remove(touch.fingerId);
			}
			else if (touch.phase == TouchPhase.Ended)
			{
				if (touch.fingerId == _verSwipeFingerID) {
					_verSwipeFingerID = -1;
				}
				if (touch.fingerId == _horSwipeFingerID) {
					_horSwipeFingerID = -1;
				}
				
				// A hide-place tap needs this to be the only finger, a start inside the hero box,
				// less vertical drift than the swipe threshold, and the finger claimed at Began.
				// It must be checked before _clickFingerID is cleared below.
				if (_touchInfoByID.Count == 1 && World._hero != null && _touchInfoByID.ContainsKey(touch.fingerId))
				{
					var started = _touchInfoByID[touch.fingerId];
					var from = started.beginPos;
					var heroPos = World._gameCamera._camera.WorldToScreenPoint (World._hero._transform.position);
					var heroPosHeight = World._gameCamera._camera.WorldToScreenPoint (new Vector3 (World._hero._posX, World._hero._posY + 1.25f, World._hero._posZ));
					if (from.x > heroPos.x - _heroHalfWidth && from.x < heroPos.x + _heroHalfWidth && from.y > heroPos.y && from.y < heroPosHeight.y)
					{
						var to = touch.position;
						var yDiff = Mathf.Abs (to.y - from.y);
						if (yDiff < _verSwipeActivationDistance && World._hero._hidePlaceIsNear && _clickFingerID == touch.fingerId)
						{
							_wasClickOnHidePlace = true;
						}
					}
				}

				if (touch.fingerId == _clickFingerID) {
					_clickFingerID = -1;
				}
				
				_touchInfoByID.Remove(touch.fingerId);
			}
			else
			{
				if (touch.phase == TouchPhase.Moved)
				{
					// A finger first seen while moving is only registered this frame, and its
					// swipe is measured from here.
					if (_touchInfoByID.ContainsKey(touch.fingerId))
					{
						var curTouch = _touchInfoByID[touch.fingerId];
						curTouch.curPos = touch.position;
						_touchInfoByID[touch.fingerId] = curTouch;
					}
					else
					{
						_touchInfoByID[touch.fingerId] = new TouchInfo (touch.position);
						continue;
					}
									
					if (_touchInfoByID.Count == 1)
					{
						var started = _touchInfoByID[touch.fingerId];
						var from = started.beginPos;
						var xDiff = touch.position.x - from.x;
						var yDiff = touch.position.y - from.y;
						
						if (World._hero != null)
						{
							var heroPos = World._gameCamera._camera.WorldToScreenPoint (World._hero._transform.position);
							
							// Position.y is set when the drag started within the hero's column, or
							// anywhere in the forest state. It stays set after the finger stops.
							if (from.x > heroPos.x - _heroHalfWidth && from.x < heroPos.x + _heroHalfWidth || World._state == World.States.FOREST)
							{
								if (yDiff > _verSwipeActivationDistance)
								{
									Position.y = 1;
								}
								else if (yDiff < -_verSwipeActivationDistance)
								{
									Position.y = -1;
								}
							}
						}
						
						// Each finger reports a vertical swipe once, because storing its id blocks
						// repeats. continue skips the held-time and stationary steps. A diagonal
						// drag reports vertical first and can report horizontal on a later Moved
						// frame.
						if (_verSwipeFingerID != touch.fingerId && Mathf.Abs(yDiff) > _verSwipeActivationDistance)
						{
							_wasVerSwipe = true;
							_verSwipeFingerID = touch.fingerId;
							continue;
						}

						
						// _horDir remembers the direction, so a finger that then holds still keeps
						// moving that way.
						if (_horSwipeFingerID != touch.fingerId && Mathf.Abs(xDiff) > _horSwipeActivationDistance)
						{
							_wasHorSwipe = true;
							_horSwipeFingerID = touch.fingerId;
							
							if (xDiff > 0)
							{
								_horDir = 1;
							}
							else
							{
								_horDir = -1;
							}
							
							continue;
						}
					}
				}
				
				// Reached by Stationary touches and by Moved touches that fired no swipe. A hold
				// must last 0.05 seconds before it moves the hero.
				var swipeDelayTimePassed = true;
				
				if (_touchInfoByID.ContainsKey(touch.fingerId))
				{
					var curTouch = _touchInfoByID[touch.fingerId];
					curTouch.timeElapsed += Time.deltaTime;
					if (curTouch.timeElapsed < _swipeDelayTime)
					{
						swipeDelayTimePassed = false;
					}
					
					_touchInfoByID[touch.fingerId] = curTouch;
				}
				
				if (touch.phase == TouchPhase.Stationary)
				{
					if (_touchInfoByID.ContainsKey(touch.fingerId))
					{
						var curTouch = _touchInfoByID[touch.fingerId];
						curTouch.curPos = touch.position;
						_touchInfoByID[touch.fingerId] = curTouch;
					}
					else
					{
						_touchInfoByID[touch.fingerId] = new TouchInfo (touch.position);
					}
					
					// Holding on a shown HUD icon leaves both axes as they are, so the hold does
					// not also steer the hero.
					if (World._state == World.States.HOUSE && ((House._hud._openDoorIconOn && GUIBase.ScreenRectContainsPoint(House._hud._doorIconRect, touch.position)) || (House._hud._breakOpeningDoorIconOn && GUIBase.ScreenRectContainsPoint(House._hud._doorIconRect, touch.position)) || (House._hud._hideIconOn && GUIBase.ScreenRectContainsPoint(House._hud._hideIconRect, touch.position)) || (House._hud._ladderUpIconOn && GUIBase.ScreenRectContainsPoint(House._hud._ladderUpIconRect, touch.position)) || (House._hud._ladderDownIconOn && GUIBase.ScreenRectContainsPoint(House._hud._ladderDownIconRect, touch.position))))
					{
					}
					else if (!swipeDelayTimePassed || _touchInfoByID.Count > 1 || touch.fingerId == _verSwipeFingerID || touch.fingerId == _clickFingerID)
					{
						// Resets when the hold is too short, when more than one finger is down, or
						// when the finger owns a vertical swipe or a click.
						Position = Vector2.zero;
						OpenDoorPosition = Vector2.zero;			
					}
					else if (touch.fingerId == _horSwipeFingerID)
					{
						Position.x = _horDir;
					}
					else if (World._hero != null)
					{
						// Beyond half a hero width, a hold sets both axes; between a quarter and
						// half a width, it sets only the door axis; closer in, it changes nothing.
						// Example with the hero at x 500 and a width of 432: x 200 walks and opens
						// left, x 350 only opens left, and x 450 changes nothing.
						var heroPos = World._gameCamera._camera.WorldToScreenPoint (World._hero._transform.position);
						if (touch.position.x < heroPos.x - _heroHalfWidth)
						{
							OpenDoorPosition.x = Position.x = -1;
						}
						else if (touch.position.x > heroPos.x + _heroHalfWidth)
						{
							OpenDoorPosition.x = Position.x = 1;
						}
						else if (touch.position.x < heroPos.x - _heroQuarterWidth)
						{
							OpenDoorPosition.x = -1;
						}
						else if (touch.position.x > heroPos.x + _heroQuarterWidth)
						{
							OpenDoorPosition.x = 1;
						}
					}
				}
			}
		}
	}
}
