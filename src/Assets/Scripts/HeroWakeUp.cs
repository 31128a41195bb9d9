/*
 * Plays the hero's wake-up scene while the game is paused. Three prepared models (lying, sitting,
 * footwear) are placed at the room position, and Update steps through lie, sit and stand by fading
 * them with Visibility. Start reads the room position and layer, so the public fields must be set
 * before it runs. At the end the scene hands control back to the hero, destroys itself and resumes
 * the game. On the visit when the creature first appears, it also starts a warning sound.
 */
using UnityEngine;

public class HeroWakeUp : MonoBehaviour
{
	public Hero _awakenHero;

	public int _layer;

	public Vector3 _roomPosition;

	private Transform _transform;
	private GameObject _layObject;
	private GameObject _sitObject;
	private GameObject _slippersObject;
	private Visibility _layVisibility;
	private Visibility _sitVisibility;
	private Visibility _slippersVisibility;

	private enum Stages
	{
		LAY = 1,
		SIT,
		STAND,
		END
	}
	/// <summary>
	/// LAY is 1, and stepping the enum with += 1 walks through SIT, STAND and END.
	/// </summary>
	private Stages _stage = Stages.LAY;

	/// <summary>
	/// LAY and SIT each last 3 s; crossfades and STAND take 0.5 s.
	/// </summary>
	private const float _stageTimeConst = 3f;
	private float _prevRealtimeSinceStartup;
	private float _stageTime;
	private const float _stagesSwitchTime = 0.5f;

	private void Awake()
	{
		_transform = transform;

		World.PauseGame(true);
	}

	private void Start()
	{
		_layObject		= Instantiate(House._originals["hero_wake_up_lay"], 	_roomPosition, World._modelRotation) as GameObject;
		_sitObject		= Instantiate(House._originals["hero_wake_up_sit"], 	_roomPosition, World._modelRotation) as GameObject;
		_slippersObject	= Instantiate(House._originals["hero_wake_up_sneakers"],_roomPosition, World._modelRotation) as GameObject;

		_slippersObject.transform.parent= _transform;
		_sitObject.transform.parent 	= _transform;
		_layObject.transform.parent 	= _transform;

		_layObject.layer	 	= _layer;
		_sitObject.layer 		= _layer;
		_slippersObject.layer 	= _layer;

		_layVisibility 			= _layObject.AddComponent<Visibility>();
		_sitVisibility 			= _sitObject.AddComponent<Visibility>();
		_slippersVisibility 	= _slippersObject.AddComponent<Visibility>();

		_layVisibility._renderer 		= _layObject.renderer;
		_sitVisibility._renderer 		= _sitObject.renderer;
		_slippersVisibility._renderer 	= _slippersObject.renderer;

		_layVisibility._renderer.castShadows 		= false;
		_sitVisibility._renderer.castShadows 		= false;
		_slippersVisibility._renderer.castShadows 	= false;

		// Only the lying model shows at first; the sitting one fades in later.
		_sitVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_AI, 0f);
		
		_stageTime = _stageTimeConst;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup;
	}
	
	private void Update ()
	{
		// realtimeSinceStartup ignores Time.timeScale, so the stages advance while the game is
		// paused.
		float deltaTime = Time.realtimeSinceStartup - _prevRealtimeSinceStartup;
		_prevRealtimeSinceStartup = Time.realtimeSinceStartup; 

		if (_stageTime > 0f)
		{
			_stageTime -= deltaTime;
		}
		else
		{
			// A stage changes on the first frame after its timer runs out, so the whole scene
			// lasts about 6.5 s.
			_stage += 1;
			
			if (_stage == Stages.SIT)
			{
				_stageTime = _stageTimeConst;
				
				_layVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 0f, _stagesSwitchTime);
				_sitVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 1f, _stagesSwitchTime);
			}
			else
			if (_stage == Stages.STAND)
			{
				_stageTime = _stagesSwitchTime;
				
				_sitVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 0f, _stagesSwitchTime);
				// The real hero fades in as the sitting model fades out; the footwear copy stays
				// until the object is destroyed.
				_awakenHero.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 1f, _stagesSwitchTime);
			}
			else
			if (_stage == Stages.END)
			{
				World._console.AddLog("Hero woke up.");
				_awakenHero._state = Hero.States.NORMAL;
				// Destroy takes effect at the end of the frame, so the code below still runs.
				Destroy(this.gameObject);

				World.ResumeGame();

				// The sound plays only on the appearance visit and not on a level restart; level 1
				// loops the home variant.
				if (!House._restartLevel && House._visitHomeCount == Buka._bukaAppearsAfterVisitHomeCount)
				{
					SoundPlayDestroy soundPlayDestroy = World._gameCamera.gameObject.AddComponent<SoundPlayDestroy>();
					if (House._level == 1)
					{
						soundPlayDestroy._audio = Sounds._audio["wake_buka_home"];
						soundPlayDestroy._loop = true;
					}
					else
					{
						soundPlayDestroy._audio = Sounds._audio["wake_buka_dreamhouse"];
					}

					Sounds._onceBgSource = soundPlayDestroy._audioSource;
					Sounds._soundPlayDestroyHandlers.Add(soundPlayDestroy);
				}
			}
		}
	}	
}
