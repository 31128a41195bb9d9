/*
 * Hiding-hero figure that fades in over 0.25 seconds while sliding vertically from its spawn
 * height to the hero's height, then stays put. Start picks which renderer and layer to use from
 * the pose: its own for STAND, or the child "hero_hide_sit" for SIT. SwitchOnDisappear starts a
 * fade-out of the same length, after which the object destroys itself. Update also advances any
 * visibility change that the Visibility base class has in progress.
 */
using UnityEngine;

public class HeroHide : Visibility
{	
	private States _state = States.APPEAR;

	public PoseTypes _poseType = PoseTypes.STAND;

	public int layer;

	private float _appearTime;
	private readonly float _appearTimeConst = 0.25f;
	
	private float _hideStartY;
	private float _hideEndY;

	public enum PoseTypes
	{ 
		STAND,
		SIT
	}

	private enum States
	{ 
		APPEAR,
		STABLE,
		DISAPPEAR
	}



	// Use this for initialization
	private void Awake () 
	{		
		_appearTime = _appearTimeConst;
	}

	private void Start()
	{
		_transform 	= gameObject.transform;
		_posX 		= _transform.position.x;
		_posY 		= _transform.position.y;
		_posZ 		= _transform.position.z;
		
		if (_poseType == PoseTypes.STAND)
		{
			_renderer 				= this.gameObject.renderer;
			this.gameObject.layer 	= layer;
		}
		else
		if (_poseType == PoseTypes.SIT)
		{			
			GameObject childSitGO 	= this.gameObject.transform.FindChild("hero_hide_sit").gameObject;
			_renderer 				= childSitGO.renderer;
			childSitGO.layer 		= layer;
		}

		SetAlphaImmediate(Layers.LAYER_AI, 0f); 
		SetAlphaDelayed(Layers.LAYER_AI, 1f, _appearTimeConst);
		_hideStartY 		= gameObject.transform.position.y;
		// The target height is read once here, so later movement of the hero is not followed.
		_hideEndY 			= World._hero._posY;
	}
	
	// Update is called once per frame
	private void Update()
	{
		if (_state == States.APPEAR)
		{
			UpdateAppear();
		}
		
		if (_state == States.DISAPPEAR)
		{
			UpdateDisappear();
		}

		if(_visState == VisibilityStates.CHANGE)
		{
			UpdateChangeVisibility();
		}


	}

	private void UpdateAppear()
	{
		if (_appearTime > 0f)
		{
			_appearTime -= Time.deltaTime;
			
			// After 0.1 s, _appearTime is 0.15 and fraction is (0.25 - 0.15) / 0.25 = 0.4.
			float fraction = (_appearTimeConst - _appearTime) / _appearTimeConst;
			// The last step can push _appearTime below zero, making fraction exceed 1, so the
			// position is snapped to the end height.
			if (fraction >= 1f)
			{
				_posY = _hideEndY;
				_transform.position = new Vector3(_posX, _posY, _posZ);
			}
			else
			{
				_posY = _hideStartY + (_hideEndY - _hideStartY) * fraction;
				_transform.position = new Vector3(_posX, _posY, _posZ);
			}
		}
		else
		{
			_state = States.STABLE;
		}
	}

	public void SwitchOnDisappear()
	{
		// The appear timer is reused as the disappear countdown, and it matches the alpha fade
		// time, so the object is destroyed only once it is fully transparent.
		_appearTime		= _appearTimeConst;
		SetAlphaDelayed(Layers.LAYER_AI, 0f, _appearTimeConst);
		_state = States.DISAPPEAR;
	}

	private void UpdateDisappear()
	{
		if (_appearTime > 0f)
		{
			_appearTime -= Time.deltaTime;
		}
		else
		{						
			Destroy(this.gameObject);
		}
	}



	
}
