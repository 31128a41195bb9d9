using UnityEngine;
using System;
using System.Collections.Generic;

// The portals of a house of another level: read from the files named by the level's `portals_list`
// (Settings/portals/<name>), each lets its enemy into the house; `portals_count` of them at once.
public class PortalCommon {
	public const string _settingsFolder = "portals/";
	public const float _retryAppearTime = 5f;
	
	public static List<Portal> _portalScripts = new List<Portal>();
	public static string[] _portalsSettingsFiles = new string[0];
	public static int _portalsCountAtOnce;
	public static Transform _portalsTransform;
	
	/// <summary>
	/// Does nothing on level 1 or when the level lists no portal files. A file that cannot be read,
	/// or that names no enemy in EnemyCommon._enemyNames, is skipped without creating a portal.
	/// </summary>
	public static void ReadPortalSettings() {
		if (House._level == 1 || _portalsSettingsFiles.Length == 0) {
			World._console.AddLog("There are no portals in house " + House._level.ToString(World._culture) + ".", false);
			return;
		}
		for (int i = 0; i < _portalsSettingsFiles.Length; i++) {
			Dictionary<string, string> settings = new Dictionary<string, string>();
			if (!World.ReadSettings(_settingsFolder + _portalsSettingsFiles[i], settings, string.Empty, false)) {
				continue;
			}
			string enemyName;
			if (!settings.TryGetValue("enemy", out enemyName) || !EnemyCommon._enemyNames.ContainsKey(enemyName)) {
				World._console.AddLog("EXCEPTION: portal '" + _portalsSettingsFiles[i] + "' names no enemy.");
				continue;
			}
			EnemyCommon.EnemyTypes enemyType = EnemyCommon._enemyNames[enemyName];
			// This runs once per portal file, so an enemy type named by several portals requests
			// its originals again each time.
			CreateEnemyOriginals(enemyType);
			
			// The name and the Initialize index both use the count before Add, so "portal_2" gets
			// index 2, which is its slot in _portalScripts. Room._portalIndex is looked up in that
			// list by this index.
			GameObject portalObject = new GameObject("portal_" + _portalScripts.Count.ToString(World._culture));
			portalObject.transform.parent = _portalsTransform;
			Portal portalScript = portalObject.AddComponent<Portal>();
			portalScript.Initialize(_portalScripts.Count, enemyType, settings);
			_portalScripts.Add(portalScript);
		}
		World._console.AddLog(_portalScripts.Count.ToString(World._culture) + " portals wait in house " + House._level.ToString(World._culture) + 
			", " + _portalsCountAtOnce.ToString(World._culture) + " at once.", false);
	}
	
	// The enemy originals that EnemyCommon.CreateEnemy and EnemyBase instantiate.
	static void CreateEnemyOriginals(EnemyCommon.EnemyTypes enemyType) {
		// Types not listed here get no originals.
		if (enemyType == EnemyCommon.EnemyTypes.INVALID) {
			House.CreateOriginalObject("invalid", "Enemies/Invalid/invalid");
		} else if (enemyType == EnemyCommon.EnemyTypes.GHOST) {
			House.CreateOriginalObject("ghost", "Enemies/Ghost/ghost");
		} else if (enemyType == EnemyCommon.EnemyTypes.SPIDER) {
			House.CreateOriginalObject("spider", "Enemies/Spider/spiderman");
		} else if (enemyType == EnemyCommon.EnemyTypes.CANDLES) {
			House.CreateOriginalObject("candles", "Enemies/Candles/cry");
		} else if (enemyType == EnemyCommon.EnemyTypes.TWIN) {
			House.CreateOriginalObject("twin", "Personage/Hero/HeroPrefab");
		} else if (enemyType == EnemyCommon.EnemyTypes.BED) {
			House.CreateOriginalObject("bed", "Enemies/Bed/bed");
		} else if (enemyType == EnemyCommon.EnemyTypes.FOOTPRINTS) {
			House.CreateOriginalObject("footprints_ceiling_small", "Enemies/Footprints/footprints_ceiling_small");
			House.CreateOriginalObject("footprints_ceiling_big", "Enemies/Footprints/footprints_ceiling_big");
			House.CreateOriginalObject("footprints_floor_small", "Enemies/Footprints/footprints_floor_small");
			House.CreateOriginalObject("footprints_floor_big", "Enemies/Footprints/footprints_floor_big");
		}
	}
	
	/// <summary>
	/// Null entries in _portalScripts are skipped.
	/// </summary>
	public static int GetActivePortalsCount() {
		int count = 0;
		for (int i = 0; i < _portalScripts.Count; i++) {
			if (_portalScripts[i] != null && _portalScripts[i].IsActive()) {
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// Returns an index into _portalScripts, or -1 when the room index, the room's _portalIndex or
	/// the portal is out of range, null or inactive.
	/// </summary>
	public static int GetActivePortalInRoom(int room) {
		if (room < 0 || room >= House._houseDesc.Count) {
			return -1;
		}
		int index = House._houseDesc[room]._portalIndex;
		if (index >= 0 && index < _portalScripts.Count && _portalScripts[index] != null && _portalScripts[index].IsActive()) {
			return index;
		}
		return -1;
	}
	
	/// <summary>
	/// The room must be a valid index into House._houseDesc. The first active portal is returned in
	/// neighbour order: left, right, then each top/bottom slot pair.
	/// </summary>
	public static int GetActivePortalInNeighbourRooms(int room) {
		List<int> neighbours = House._houseDesc[room].EnumerateNeighbours();
		foreach (int neighbour in neighbours) {
			int index = GetActivePortalInRoom(neighbour);
			if (index != -1) {
				return index;
			}
		}
		return -1;
	}
	
	// A dark room the hero can reach, not his own, with no portal yet; -1 when there is none.
	public static int FindRoomForPortal() {
		// SetRoomsIsolation must run before the loop, because the loop reads the _isolated flags
		// it sets for the hero's room.
		int heroRoom = World._hero._currentRoom;
		HouseBuilder.SetRoomsIsolation(House._houseDesc, heroRoom);
		List<int> rooms = new List<int>();
		for (int i = 0; i < House._houseDesc.Count; i++) {
			if (i != heroRoom && !House._houseDesc[i]._isolated && House._houseDesc[i]._lightState != Room.LightStates.ON && 
				GetActivePortalInRoom(i) == -1) {
				rooms.Add(i);
			}
		}
		if (rooms.Count == 0) {
			return -1;
		}
		// The integer Random.Range excludes the upper bound, so each candidate room is equally
		// likely.
		return rooms[UnityEngine.Random.Range(0, rooms.Count)];
	}
	
	// The light was turned on in the room: its portal closes.
	public static void CheckPortalsInRoom(int room) {
		int index = GetActivePortalInRoom(room);
		if (index != -1) {
			_portalScripts[index].Close();
		}
	}
}
