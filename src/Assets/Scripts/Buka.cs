/*
 * Keeps the static state of a pursuing creature: the home visit on which it starts to advance, and
 * a movement rate from 0 to 1 that sets how near and how large its model stands behind the house.
 * Initialize reads the timing settings once, and ResetOnNewGame rolls the appearance visit and
 * zeroes the rate. UpdateMovementRate is fed a whole-movement time every frame, and
 * CreateBukaObject rebuilds the model from the current rate. CreateBukaObject also remembers the
 * rate it last showed, so a roar can be flagged when a threshold is crossed between two builds.
 */
using System;
using UnityEngine;

public class Buka : MonoBehaviour
{
	/// <summary>
	/// Model variant: 1 by default, 2 once enough dreams are seen; it picks the resource path and
	/// the animation speed.
	/// </summary>
	private static int _bukaType = 1;
	/// <summary>
	/// The single live instance; CreateBukaObject destroys it before making the next one.
	/// </summary>
	private static GameObject _bukaObject;

	/// <summary>
	/// Scale and depth pairs for the far, middle and near poses, which CreateBukaObject
	/// interpolates between by movement rate.
	/// </summary>
	private const float _backScale = 4.3f;
	private const float _middleScale = 2.4f;
	private const float _forwardScale = 1f; 

	private const float _backZ = 260f;
	private const float _middleZ = 140f;
	private const float _forwardZ = 10f;


	public const float _maxBukaMovementRate = 1f;
	public const float _lastHouseBukaMovementRate = 0.9f;
	/// <summary>
	/// Set to 0.45 in Initialize; it splits the far-to-middle and middle-to-near interpolations and
	/// is also a roar threshold.
	/// </summary>
	private static float _halfBukaMovementRate;

	private static int _bukaAppearsAfterVisitHomeCountMin;
	private static int _bukaAppearsAfterVisitHomeCountMax;
	public static int _bukaAppearsAfterVisitHomeCount;

	public static float _bukaMovementForestTime;
	public static float _bukaMovementCorridorTime;
	public static float _bukaMovementOtherHouseTime;
	public static float _bukaMovementRate 				= 0f;
	/// <summary>
	/// Rate shown by the previous CreateBukaObject call, used to detect threshold crossings.
	/// </summary>
	public static float _prevBukaMovementRate 			= 0f; 

	public static void Initialize() 
	{ 
		_bukaAppearsAfterVisitHomeCountMin 	= Convert.ToInt32(World._settings["bukaAppearsAfterVisitHomeCountMin"], World._culture);
		_bukaAppearsAfterVisitHomeCountMax 	= Convert.ToInt32(World._settings["bukaAppearsAfterVisitHomeCountMax"], World._culture);
		_bukaMovementForestTime				= Convert.ToSingle(World._settings["bukaMovementForestTime"], World._culture); 
		_bukaMovementCorridorTime 			= Convert.ToSingle(World._settings["bukaMovementCorridorTime"], World._culture); 
		_bukaMovementOtherHouseTime 		= Convert.ToSingle(World._settings["bukaMovementOtherHouseTime"], World._culture);

		_halfBukaMovementRate = 0.45f;

		if (World._developer)
		{
			// Developer mode shortens every movement time to 30 s, which the padding below turns
			// into 33 s.
			float devTime = 30f;
			_bukaMovementOtherHouseTime = devTime;
			_bukaMovementForestTime = devTime;
			_bukaMovementCorridorTime = devTime;
		}

		_bukaMovementForestTime 		+= _bukaMovementForestTime * 0.1f; //correlation delta
		_bukaMovementCorridorTime 		+= _bukaMovementCorridorTime * 0.1f;
		_bukaMovementOtherHouseTime 	+= _bukaMovementOtherHouseTime * 0.1f;
	}

	public static void ResetOnNewGame()
	{
		// Random.Range with ints excludes its upper bound, hence the +1: settings 3 and 5 give 3,
		// 4 or 5.
		_bukaAppearsAfterVisitHomeCount = UnityEngine.Random.Range(_bukaAppearsAfterVisitHomeCountMin, _bukaAppearsAfterVisitHomeCountMax + 1);
		_bukaMovementRate = 0f;

		if (World._developer)
		{
			_bukaAppearsAfterVisitHomeCount = 2;
		}
	}

	public static void CreateBukaObject(int type = 0)
	{
		if (type != 0)
		{
			_bukaType = type;
		}
		else
		if (type == 0)
		{
			if (Dream._seenDreamsCount >= Dream._dreamsCountWin) { _bukaType = 2; }
			else { _bukaType = 1; }
		}

		World._console.AddLog ("Create Buka object (type " + _bukaType.ToString (World._culture) + ").");

		Destroy (_bukaObject);

		// Near the end the rate jumps to full, e.g. 0.93 becomes 1.
		if (_bukaMovementRate > _lastHouseBukaMovementRate) { _bukaMovementRate = _maxBukaMovementRate; }

		// Roars on the appearance visit, or when the rate crossed 0.45 or reached 1 since the
		// previous build.
		if (House._visitHomeCount == _bukaAppearsAfterVisitHomeCount ||
			(_prevBukaMovementRate < _halfBukaMovementRate && _bukaMovementRate >= _halfBukaMovementRate) ||
		    (_prevBukaMovementRate < _maxBukaMovementRate && _bukaMovementRate == _maxBukaMovementRate))
		{
			World._gameCamera._bukaRoarOnFly = true;
		}

		if (House._visitHomeCount > _bukaAppearsAfterVisitHomeCount)
		{
			if(World._showConsoleHints)
			{
			World._console.AddLog ("House time is " + Mathf.Round(House._houseTime).ToString(World._culture) + " sec, corridor time is " + Mathf.Round (Corridor._corridorTime).ToString(World._culture) + " sec, forest time is " + Mathf.Round (Forest._forestTime).ToString (World._culture) + " sec.");
			}
		}

		World._console.AddLog ("Buka movement rate is " + _bukaMovementRate.ToString (World._culture) + ".");

		_prevBukaMovementRate = _bukaMovementRate;

		// A rate of 0 keeps the far pose.
		float bukaZ = _backZ;
		float bukaScale = _backScale;

		if (0f < _bukaMovementRate && _bukaMovementRate <= _halfBukaMovementRate)
		{
			// Example: rate 0.25 gives changeZ 0.25*120/0.5 = 60 and changeScale 0.25*1.9/0.5 =
			// 0.95, so z 200 and scale 3.35.
			float changeZ = _bukaMovementRate * (_backZ - _middleZ) / 0.5f;
			float changeScale = _bukaMovementRate * (_backScale - _middleScale) / 0.5f;
		
			bukaZ = _backZ - changeZ; 
			bukaScale = _backScale - changeScale;
		}
		else
		if (_halfBukaMovementRate < _bukaMovementRate && _bukaMovementRate <= _maxBukaMovementRate)
		{
			
			// Linear from the middle pose at 0.45 to the near pose at 1: rate 0.725 gives z 140 -
			// 0.275*130/0.55 = 75 and scale 2.4 - 0.7 = 1.7.
			float changeZ = (_bukaMovementRate - _halfBukaMovementRate) * (_middleZ - _forwardZ) / (_maxBukaMovementRate - _halfBukaMovementRate);
			float changeScale = (_bukaMovementRate - _halfBukaMovementRate) * (_middleScale - _forwardScale) / (_maxBukaMovementRate - _halfBukaMovementRate);
			
			bukaZ = _middleZ - changeZ; 
			bukaScale = _middleScale - changeScale;
		}

		// Path such as Buka1/buka1_<season>; variant 2 gets a seasonal suffix only in winter.
		string bukaSubType = "Buka" + _bukaType.ToString (World._culture) + "/buka" + _bukaType.ToString (World._culture);
		if (_bukaType == 1)
		{
			bukaSubType = bukaSubType + "_" + House._season;
		}
		else
		if (_bukaType == 2 && House._season == "winter")
		{
			bukaSubType = bukaSubType + "_" + House._season;
		}

		// Placed at x 0, y 0 and turned 180 degrees about Y before being parented to the house.
		_bukaObject = Instantiate(Resources.Load ("Personage/" + bukaSubType), 
		                          new Vector3(0f, 0f, bukaZ), 
		                          Quaternion.AngleAxis(180, new Vector3(0f, 1f, 0f))) as GameObject;
		_bukaObject.name = "Buka";

		Transform bukaTr = _bukaObject.transform;
		bukaTr.parent = House._houseTransform;
		bukaTr.localScale = new Vector3(bukaScale, bukaScale, bukaScale);

		AnimationHandler animationHandler = _bukaObject.AddComponent<AnimationHandler>();
		animationHandler._animationState = _bukaObject.animation["Take 001"];
		if (_bukaType == 1)
		{
			animationHandler._animationSpeed = 0.33f; //nightmare animation pause between Take 001 and Take 001 
		}
		else
		{
			animationHandler._animationSpeed = 1f;
		}
	}

	public static void UpdateMovementRate(float wholeMovementTime)
	{
		if (House._visitHomeCount >= _bukaAppearsAfterVisitHomeCount)
		{
			// The rate grows by frame time over the whole movement time, so it reaches 1 after
			// that many seconds: with 33 s, a 0.033 s frame adds 0.001.
			_bukaMovementRate += Time.deltaTime / wholeMovementTime;

			if (_bukaMovementRate >= _maxBukaMovementRate)
			{
				_bukaMovementRate = _maxBukaMovementRate;
				Movie.Play(Movie.SceneNames.MAX_HEADACHE);
			}
		}
	}
}
