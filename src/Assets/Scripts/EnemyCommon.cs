/*
 * Holds the shared enemy registry and the enemy helpers used from the house. Initialize maps names
 * to enemy types and reads the evil-twin probability settings; ResetOnNewGame resets the current
 * probability. CreateEnemy spawns the object for a type, attaches and initializes an EnemyBase and
 * appends it to _enemies, which the search functions scan in insertion order. RunFearEye and
 * StopFearEye create and fade a single green-lit eye effect tied to one enemy, using the static
 * fear-eye fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EnemyCommon
{
	public enum EnemyTypes
	{
		INVALID = 0,
		GHOST,
		SPIDER,
		CANDLES,
		TWIN,
		BED,
		FOOTPRINTS,
		NONE
	}

	/// <summary>
	/// Counts every enum member, INVALID and NONE included, so this is 8.
	/// </summary>
	public static int _enemyTypesCount = Enum.GetNames(typeof(EnemyTypes)).Length;
	public static Dictionary<string, EnemyTypes> _enemyNames;
	public static Transform _enemiesTransform;
	public static GameObject _fearEyeObject;
	public static Personage _fearEnemy;
	public static Transform _fearEyeTransform;
	static Visibility _fearEyeVisibility;
	static LightFade _fearEyeLightFade;
	public static float _fearEyeOffsetZ = -0.05f;
	public static Dictionary<int, float> _footprintsThreshold;
	public static List<EnemyBase> _enemies;
	public static float _evilTwinProbabilityBegin, _evilTwinProbabilityEnd;
	public static float _evilTwinProbability;
	public static int _evilTwinProbabilityCount;
	
	public static void Initialize()
	{
		_enemyNames = new Dictionary<string, EnemyCommon.EnemyTypes>();
		_enemyNames["invalid"] = EnemyCommon.EnemyTypes.INVALID;
		_enemyNames["ghost"] = EnemyCommon.EnemyTypes.GHOST;
		_enemyNames["spider"] = EnemyCommon.EnemyTypes.SPIDER;
		_enemyNames["candles"] = EnemyCommon.EnemyTypes.CANDLES;
		_enemyNames["twin"] = EnemyCommon.EnemyTypes.TWIN;
		_enemyNames["bed"] = EnemyCommon.EnemyTypes.BED;
		_enemyNames["footprints"] = EnemyCommon.EnemyTypes.FOOTPRINTS;
		
		_footprintsThreshold = new Dictionary<int, float>();
		_footprintsThreshold[0] = 0.5625f;	// 0.75f * 0.75f
		_footprintsThreshold[1] = 0.95f;
		// Settings are percentages: a value of 25 becomes 0.25.
		_evilTwinProbabilityBegin = Convert.ToSingle(World._settings["evilTwinProbabilityBegin"], World._culture) / 100f;
		_evilTwinProbabilityEnd = Convert.ToSingle(World._settings["evilTwinProbabilityEnd"], World._culture) / 100f;
		_evilTwinProbabilityCount = Convert.ToInt32(World._settings["evilTwinProbabilityCount"], World._culture);
	}

	public static void ResetOnNewGame()
	{
		_evilTwinProbability = _evilTwinProbabilityBegin;
	}

	/// <summary>
	/// Requires _enemies and _enemiesTransform to be set. The numeric suffix in each name is the
	/// list count before the add, shared across types, so the third enemy created is named e.g.
	/// "spider_2". Types not handled below, such as NONE, return null and add nothing.
	/// </summary>
	public static EnemyBase CreateEnemy(EnemyTypes enemyType, int room, float x, Dictionary<string /* property */, string /* value */> settings)
	{
		if (enemyType == EnemyTypes.INVALID)
		{
			GameObject enemyObject = (GameObject)GameObject.Instantiate(House._originals["invalid"],
				new Vector3(x, House._houseDesc[room]._floor * HouseBuilder._roomHeight, EnemyBase._defaultDepth),
				Quaternion.AngleAxis(180f, new Vector3(0f, 1f, 0f)));
			enemyObject.name = "invalid_" + _enemies.Count.ToString(World._culture);
			enemyObject.transform.parent = _enemiesTransform;
			
			EnemyBase enemyScript = enemyObject.AddComponent<EnemyBase>();
			enemyScript.Initialize(EnemyTypes.INVALID, room, settings);
			_enemies.Add(enemyScript);
			return enemyScript;
		}
		else if (enemyType == EnemyTypes.GHOST)
		{
			GameObject enemyObject = (GameObject)GameObject.Instantiate(House._originals["ghost"],
				new Vector3(x, House._houseDesc[room]._floor * HouseBuilder._roomHeight, EnemyBase._defaultDepth),
				Quaternion.AngleAxis(180f, new Vector3(0f, 1f, 0f)));
			enemyObject.name = "ghost_" + _enemies.Count.ToString(World._culture);
			enemyObject.transform.parent = _enemiesTransform;
			
			EnemyBase enemyScript = enemyObject.AddComponent<EnemyBase>();
			enemyScript.Initialize(EnemyTypes.GHOST, room, settings);
			_enemies.Add(enemyScript);
			return enemyScript;
		}
		else if (enemyType == EnemyTypes.SPIDER)
		{
			GameObject enemyObject = (GameObject)GameObject.Instantiate(House._originals["spider"],
				new Vector3(x, House._houseDesc[room]._floor * HouseBuilder._roomHeight, EnemyBase._defaultDepth),
				World._modelRotation);
			// The spider is spawned with the model rotation and then given a 180° Y local
			// rotation; the bed below keeps the model rotation.
			enemyObject.transform.localRotation = Quaternion.AngleAxis(180f, new Vector3(0f, 1f, 0f));
			enemyObject.name = "spider_" + _enemies.Count.ToString(World._culture);
			enemyObject.transform.parent = _enemiesTransform;
			
			EnemyBase enemyScript = enemyObject.AddComponent<EnemyBase>();
			enemyScript.Initialize(EnemyTypes.SPIDER, room, settings);
			_enemies.Add(enemyScript);
			return enemyScript;
		}
		else if (enemyType == EnemyTypes.CANDLES)
		{
			GameObject enemyObject = (GameObject)GameObject.Instantiate(House._originals["candles"],
				new Vector3(x, House._houseDesc[room]._floor * HouseBuilder._roomHeight, EnemyBase._defaultDepth),
				Quaternion.AngleAxis(180f, new Vector3(0f, 1f, 0f)));
			enemyObject.name = "candles_" + _enemies.Count.ToString(World._culture);
			enemyObject.transform.parent = _enemiesTransform;
			
			EnemyBase enemyScript = enemyObject.AddComponent<EnemyBase>();
			enemyScript.Initialize(EnemyTypes.CANDLES, room, settings);
			_enemies.Add(enemyScript);
			return enemyScript;
		}
		else if (enemyType == EnemyTypes.TWIN)
		{
			GameObject enemyObject = (GameObject)GameObject.Instantiate(House._originals["twin"],
				new Vector3(x, House._houseDesc[room]._floor * HouseBuilder._roomHeight, EnemyBase._defaultDepth),
				Quaternion.AngleAxis(180f, new Vector3(0f, 1f, 0f)));
			// The evil or good part of the name is added only after Initialize, which sets _evil,
			// so a name looks like "twin_evil_3".
			enemyObject.name = "twin_";
			enemyObject.transform.parent = _enemiesTransform;
			
			EnemyBase enemyScript = enemyObject.AddComponent<EnemyBase>();
			enemyScript.Initialize(EnemyTypes.TWIN, room, settings);
			if (enemyScript._evil)
			{
				enemyObject.name += "evil_";
			}
			else
			{
				enemyObject.name += "good_";
			}
			enemyObject.name += _enemies.Count.ToString(World._culture);
			_enemies.Add(enemyScript);
			return enemyScript;
		}
		else if (enemyType == EnemyTypes.BED)
		{
			GameObject enemyObject = (GameObject)GameObject.Instantiate(House._originals["bed"],
				new Vector3(x, House._houseDesc[room]._floor * HouseBuilder._roomHeight, EnemyBase._defaultDepth),
				World._modelRotation);
			enemyObject.name = "bed_" + _enemies.Count.ToString(World._culture);
			enemyObject.transform.parent = _enemiesTransform;
			
			EnemyBase enemyScript = enemyObject.AddComponent<EnemyBase>();
			enemyScript.Initialize(EnemyTypes.BED, room, settings);
			_enemies.Add(enemyScript);
			return enemyScript;
		}
		else if (enemyType == EnemyTypes.FOOTPRINTS)
		{
			GameObject enemyObject = new GameObject("footprints_" + _enemies.Count.ToString(World._culture));
			int horDir;
			// Footprints ignore the passed x: half the time they start at the room's left edge
			// heading right, otherwise at its right edge heading left.
			if (UnityEngine.Random.value <= 0.5)
			{
				horDir = 1;
				x = House._houseDesc[room]._x;
			}
			else
			{
				horDir = -1;
				x = House._houseDesc[room]._x + House._houseDesc[room].Width();
			}
			Transform tr = enemyObject.transform;
			tr.position = new Vector3(x, House._houseDesc[room]._floor * HouseBuilder._roomHeight, EnemyBase._footprintsDepth);
			tr.parent = _enemiesTransform;
			
			EnemyBase enemyScript = enemyObject.AddComponent<EnemyBase>();
			// Set before Initialize so the direction is already in place when it runs.
			enemyScript._horDir = horDir;
			enemyScript.Initialize(EnemyTypes.FOOTPRINTS, room, settings);
			_enemies.Add(enemyScript);
			return enemyScript;
		}
		return null;
	}

	/// <summary>
	/// Returns the index of the first registered enemy whose current room matches, or -1.
	/// </summary>
	public static int FindEnemyInRoom(int room)
	{
		for (int i = 0; i < _enemies.Count; ++i)
		{
			if (room == _enemies[i]._currentRoom)
			{
				return i;
			}
		}
		return -1;
	}

	public static int FindEnemyInNeighbourRooms(int room)
	{
		// Neighbours are checked in the order EnumerateNeighbours returns them, and the first hit
		// wins.
		List<int> neighbours = House._houseDesc[room].EnumerateNeighbours(true, false);
		foreach (int currRoom in neighbours)
		{
			int index = FindEnemyInRoom(currRoom);
			if (index != -1) return index;
		}
		return -1;
	}

	/// <summary>
	/// Returns the first enemy in a room next to room that is heading toward it and is within
	/// radiusCoef of the room width from the shared wall. With width 10 and coef 0.3, an enemy in
	/// the right neighbour heading left qualifies at delta ≤ 3; one in the left neighbour heading
	/// right at delta ≥ 7.
	/// </summary>
	public static EnemyBase FindEnemyInRadius(int room, float radiusCoef)
	{
		List<EnemyBase> enemies = new List<EnemyBase>();
		for (int i = 0; i < _enemies.Count; ++i)
		{
			// Skips enemies whose objects have been destroyed, which Unity reports as null.
			if (_enemies[i].gameObject != null)
			{
				int enemyRoom = _enemies[i]._currentRoom;
				float delta = Mathf.Abs(_enemies[i]._posX - House._houseDesc[enemyRoom]._x);
				if ((_enemies[i]._horDir == -1 && House._houseDesc[room]._rightNeighbour == enemyRoom && delta <= House._houseDesc[enemyRoom].Width() * radiusCoef) ||
					(_enemies[i]._horDir == 1 && House._houseDesc[room]._leftNeighbour == enemyRoom && delta >= House._houseDesc[enemyRoom].Width() - House._houseDesc[enemyRoom].Width() * radiusCoef))
				{
					enemies.Add(_enemies[i]);
				}
			}
		}
		if (enemies.Count == 0) return null;
		else return enemies[0];
	}

	public static float GetMaxAlertLevel()
	{
		// An empty list gives 0.
		float maxLevel = 0f;
		for (int i = 0; i < _enemies.Count; ++i)
		{
			if (maxLevel < _enemies[i]._alertLevel) maxLevel = _enemies[i]._alertLevel;
		}
		return maxLevel;
	}

	public static void SwitchEnemiesOnWander()
	{
		for (int i = 0; i < _enemies.Count; ++i)
		{
			_enemies[i].SwitchOnWander(true);
		}
	}

	public static bool CheckChasingEnemies()
	{
		for (int i = 0; i < _enemies.Count; ++i)
		{
			if (_enemies[i]._behaviour == EnemyBase.Behaviours.BH_FOLLOW ||
				_enemies[i]._behaviour == EnemyBase.Behaviours.BH_DIRECT_FOLLOW)
			{
				return true;
			}
		}
		return false;
	}

	public static void RunFearEye(Personage enemyScript)
	{
		World._console.AddLog("Run FEAR_EYE.", false);
		// Only one eye exists at a time. StopFearEye does not clear _fearEyeObject, so a new eye
		// can start only after the old object is destroyed.
		if (_fearEyeObject == null)
		{
			_fearEnemy = enemyScript;
			// The enemy fades out of the AI layer over one second while the eye fades in.
			_fearEnemy.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 0f, 1f);
			_fearEyeObject = (GameObject)GameObject.Instantiate(House._originals["fear_eye"], new Vector3(0, 0, _fearEyeOffsetZ),
				Quaternion.AngleAxis(180f, new Vector3(0f, 1f, 0f)));
			_fearEyeTransform = _fearEyeObject.transform;
			_fearEyeTransform.parent = _enemiesTransform;
			_fearEyeVisibility = _fearEyeObject.AddComponent<Visibility>();
			_fearEyeVisibility._renderer = _fearEyeObject.renderer;
			_fearEyeVisibility._transparentShader = _fearEyeVisibility._defaultShader = Shader.Find("Transparent/Diffuse");
			_fearEyeVisibility._destroyGameObject = true;
			_fearEyeVisibility._alphaAI = 1f;
			// World alpha starts at 0, so the total alpha is 0 and the eye becomes visible only
			// through the delayed fade on the next line.
			_fearEyeVisibility._alphaWorld = 0f;
			_fearEyeVisibility._alphaTotal = _fearEyeVisibility._alphaAI * _fearEyeVisibility._alphaWorld;
			_fearEyeVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 1f, 1f);
			
			GameObject pointObject = new GameObject("lightPoint");
			Light point = pointObject.AddComponent<Light>();
			point.type = LightType.Point;
			point.range = 4f;
			point.color = new Color(0f, 158 / 255f, 72 / 255f);
			// Starts dark; LightFade raises it to 1 over a second.
			point.intensity = 0f;
			point.shadows = LightShadows.Hard;
			point.shadowStrength = 0.7f;
			pointObject.transform.parent = _fearEyeTransform;
			pointObject.transform.localPosition = new Vector3(0f, 0.3f, -1.5f);
			
			_fearEyeLightFade = pointObject.AddComponent<LightFade>();
			_fearEyeLightFade.Run(1f, 1f);
			World._gameCamera.SwitchOnRandomWander(World._hero._currentRoom, enemyScript);
			World._console.AddLog(enemyScript.gameObject.name.ToUpper() + " started to seek hero.", false);
		}
	}

	public static void StopFearEye()
	{
		World._console.AddLog("Stop FEAR_EYE.", false);
		if (_fearEyeObject != null)
		{
			// The enemy's AI alpha is restored only if its object still exists.
			if (_fearEnemy != null && _fearEnemy.gameObject != null)
			{
				_fearEnemy.SetAlphaDelayed(Visibility.Layers.LAYER_AI, 1f, 1f);
			}
			_fearEnemy = null;
			_fearEyeVisibility.SetAlphaDelayed(Visibility.Layers.LAYER_WORLD, 0f, 1f);
			_fearEyeLightFade.Run(0f, 1f);
			World._gameCamera.SwitchOnFlyMoveToInitial(0.5f, true);
			// Reaching this point counts as a successful hide for the hero.
			World._hero._successfulHide = true;
			World._console.AddLog("FEAR EYE has stopped.", false);
		}
	}

}
