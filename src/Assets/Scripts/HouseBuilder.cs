/*
 * Procedurally generates a house as a list of Room records linked by index, then turns that list
 * into Unity scene objects. CreateRandomHouseDesc grows the house outward from room 0 using the
 * shared seeded _houseRandom, links each new room both ways to the room it grew from, closes some
 * doors and marks the entrance room. BuildHouseByDesc then assigns render layers and instantiates
 * the walls, floors, ceilings, furniture, ladders, doors, lights and entrance door, followed by
 * the outer roofs, walls and undersides. Those outer pieces are computed with segment arithmetic:
 * each floor is treated as horizontal intervals whose cut flags mark ends produced by subtraction
 * or adjacency rather than open house ends. BuildHouseByDesc stores static container transforms,
 * so TurnLights, CreateClosedDoor and OpenEntranceDoor must run after it, and it also relies on
 * _entranceDoorRoom, which this class sets in DefineEntranceDoor.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;

public class HouseBuilder {
  #region constants ->

  /// <summary>
  /// The house must fit between x = -15 and x = +15 meters; this is checked before a generated room
  /// is accepted.
  /// </summary>
  public const float _maxHouseWidth = 30f;      // In meters.

  /// <summary>
  /// Together with the next constant, this bounds generated floors to -2 through 7, because the
  /// acceptance test requires floor &lt; _maxOverGroundFloors - 1.
  /// </summary>
  public const int _maxUnderGroundFloors = 2;
  public const int _maxOverGroundFloors = 9;

  /// <summary>
  /// Room type 0 uses the small width and type 1 uses the big width, both for placement and for
  /// overlap tests.
  /// </summary>
  public const float _smallRoomWidth = 3f;      // In meters.
  public const float _bigRoomWidth = 6f;        // In meters.

  public const float _roomHeight = 2.5f;        // In meters.
  public const float _roomFrontDepth = 0f;      // In meters.
  public const float _roomBackDepth = 3f;       // In meters.

  /// <summary>
  /// Roof and underside pieces are measured in their own units: 4 units per 3 m small room, so an
  /// 8-unit piece covers 6 m. This is why tiled pieces are placed 6 m apart.
  /// </summary>
  private const float _smallRoofWidth = 4f;     // In meters.
  private const float _bigRoofWidth = 8f;       // In meters.
  private const float _smallBottomFloorWidth = 4f; // In meters.
  private const float _bigBottomFloorWidth = 8f;   // In meters.

  public const float _ladderWidth = 1f;         // In meters.
  public const float _doorWidth = 0.5f;         // In meters.

  #endregion
  #region variables ->
  
  /// <summary>
  /// Ladder connection offsets from a room's left edge, indexed by slot: a small room has 2 slots
  /// and a big room has 3. The slot index is also the index into a room's _topNeighbours and
  /// _bottomNeighbours arrays.
  /// </summary>
  public static float[] _smallRoomConnectPoints = new float[] { 0.75f, 2.25f };  // In meters.
  public static float[] _bigRoomConnectPoints = new float[] { 0.75f, 3f, 5.25f }; // In meters.

  /// <summary>
  /// These container transforms are replaced on every BuildHouseByDesc call and are later searched
  /// by name in TurnLights and used as parents in CreateClosedDoor.
  /// </summary>
  public  static     Transform    _lightsTransform;
  public static     Transform    _lightsOnTransform;
  public static     Transform    _lightsOffTransform;
  public static     Transform    _doorsTransform;
  public static     Transform    _interiorTransform;
  public static     Transform    _clockTransform;

  public static     Transform    _constructorRoomsTransform;
  public static     Transform    _constructorDoorsTransform;
  public static     Transform    _constructorLaddersTransform;
  public static     Transform    _constructorHeroTransform;
  /// <summary>
  /// Holds whichever entrance door object currently exists; OpenEntranceDoor destroys it and stores
  /// the open variant in its place.
  /// </summary>
  private static GameObject _entranceDoorObject;

  public static      int          _floorsOverGroundCount;
  /// <summary>
  /// Index of the room holding the entrance door, set by DefineEntranceDoor and used by
  /// BuildHouseByDesc and OpenEntranceDoor.
  /// </summary>
  public static      int          _entranceDoorRoom;
  /// <summary>
  /// Every random choice made during generation goes through this generator, so the same seed gives
  /// the same house, provided House._level and House._visitHomeCount also match, since
  /// CreateRandomRoom reads them.
  /// </summary>
  public static      System.Random _houseRandom;

  #endregion
  #region functions ->

  /// <summary>
  /// Builds a house description, where a room's list index is its id in every neighbour field. Room
  /// 0 sits at x = 0 on floor 0: a small "s1" room on level 1, otherwise a big "b3" room. Each loop
  /// pass makes at most one attempt to add a room and passes are capped at 300, so the result can
  /// hold fewer than roomsCount rooms.
  /// </summary>
  public static List<Room> CreateRandomHouseDesc(int level, int roomsCount, int closedDoorsCount, int randomSeed) {
    List<Room> houseDesc = new List<Room>();

    if (level==1) {
      houseDesc.Add(new Room(0, 0, 0, "s1"));
    } else {
      houseDesc.Add(new Room(1, 0, 0, "b3"));
    }
    houseDesc[0]._stage = RoomCommon.Stages.FULL;

    int iterCount = 1;
    int iterMaxCount = 300;
    // A fresh generator is made on every call; iterCount is 1 here, so the effective seed is
    // randomSeed + 1.
    _houseRandom = new System.Random(randomSeed+iterCount);

    while ((houseDesc.Count < roomsCount) && (iterCount <= iterMaxCount)) {

      // Choose "towards room" (it should have free ladder).
      var freeLaddersRooms = GetRoomsWithoutLadders(houseDesc);
      // Rooms with no ladder links are preferred as growth points. Room 0 is never among them,
      // because GetRoomsWithoutLadders starts at index 1, but the fallback on the else branch can
      // pick any room, including room 0.
      int towardsRoom;
      if (freeLaddersRooms.Count>0) {
        int rand = _houseRandom.Next(0, freeLaddersRooms.Count);
        towardsRoom = freeLaddersRooms[rand];
        // The chosen room is removed so that the retry below picks a different ladder-less room.
        freeLaddersRooms.RemoveAt(rand);
      } else {
        towardsRoom = _houseRandom.Next(0, houseDesc.Count);
      }

      // Create random part of house (room + random free connection (left, right, top of bottom) + random prob).
      BuildRoom newRoomParams = CreateRandomRoom(houseDesc, towardsRoom);

      // Check that there is enough space for the new room, otherwise try once more from another room.
      bool spaceFound = false;
      // There are up to two placement attempts. The second comes from another ladder-less room if
      // any are left, otherwise from a random room other than room 0, and only when at least two
      // rooms exist. If both attempts fail, this pass adds nothing.
      if (CheckSpareSpace(houseDesc, newRoomParams.x, newRoomParams.floor, newRoomParams.type)) {
        spaceFound = true;
      } else if (freeLaddersRooms.Count>0) {
        int rand = _houseRandom.Next(0, freeLaddersRooms.Count);
        towardsRoom = freeLaddersRooms[rand];
        freeLaddersRooms.RemoveAt(rand);
        newRoomParams = CreateRandomRoom(houseDesc, towardsRoom);
        if (CheckSpareSpace(houseDesc, newRoomParams.x, newRoomParams.floor, newRoomParams.type)) {
          spaceFound = true;
        }
      } else if (houseDesc.Count >= 2) {
        towardsRoom = _houseRandom.Next(1, houseDesc.Count);
        newRoomParams = CreateRandomRoom(houseDesc, towardsRoom);
        if (CheckSpareSpace(houseDesc, newRoomParams.x, newRoomParams.floor, newRoomParams.type)) {
          spaceFound = true;
        }
      }

      if (spaceFound) {
        // Room coordinates:
        float roomWidth;
        if (newRoomParams.type==0) {
          roomWidth = _smallRoomWidth;
        } else {
          roomWidth = _bigRoomWidth;
        }

        // Create room.
        if ((newRoomParams.x >= -0.5f * _maxHouseWidth) && (newRoomParams.x + roomWidth <= 0.5f * _maxHouseWidth) &&
            (newRoomParams.floor >= -_maxUnderGroundFloors) && (newRoomParams.floor < _maxOverGroundFloors - 1)) {

          // The new room's id is houseDesc.Count - 1 once it is added; generated rooms get an
          // empty interior sign, so BuildHouseByDesc creates no poltergeist furniture for them.
          houseDesc.Add(new Room(newRoomParams.type, newRoomParams.x, newRoomParams.floor, string.Empty));
          // Links are always written on both rooms. With dir 0 the new room sits above: its bottom
          // slot newPoint points down to towardsRoom, and towardsRoom's top slot initPoint points
          // up to it. Dir 2 is the mirror case. With dir 1 the new room is on the right, so its
          // left neighbour is towardsRoom; with dir 3 it is on the left.
          switch (newRoomParams.dir) {
            case 0:
              houseDesc[houseDesc.Count-1]._bottomNeighbours[newRoomParams.newPoint] = towardsRoom;
              houseDesc[towardsRoom]._topNeighbours[newRoomParams.initPoint] = houseDesc.Count-1;
              break;
            case 1:
              houseDesc[houseDesc.Count-1]._leftNeighbour = towardsRoom;
              houseDesc[towardsRoom]._rightNeighbour = houseDesc.Count-1;
              break;
            case 2:
              houseDesc[houseDesc.Count-1]._topNeighbours[newRoomParams.newPoint] = towardsRoom;
              houseDesc[towardsRoom]._bottomNeighbours[newRoomParams.initPoint] = houseDesc.Count-1;
              break;
            case 3:
              houseDesc[houseDesc.Count-1]._rightNeighbour = towardsRoom;
              houseDesc[towardsRoom]._leftNeighbour = houseDesc.Count-1;
              break;
          }
        }
      }

      iterCount++;
    }
    
    // Generate list with indices of doors, that can be closed at the beginning of the game.
    List<int> closableDoorIndices = new List<int>();
    // Each room with a left neighbour owns the doorway on its left edge, so the room index
    // identifies that door; every shared edge therefore has exactly one entry.
    for (int i=0; i<houseDesc.Count; i++) {
      if (houseDesc[i]._leftNeighbour!=-1) {
        closableDoorIndices.Add(i);
      }
    }
    // Generate list with indices of rooms with doors, that should be closed at the beginning of the game.
    if (closedDoorsCount > closableDoorIndices.Count) {
      closedDoorsCount = closableDoorIndices.Count;
    }
    // Each pick removes its entry, so no door is closed twice.
    for (int i=0; i<closedDoorsCount; i++) {
      int randIdx = _houseRandom.Next(0, closableDoorIndices.Count);
      int roomIdx = closableDoorIndices[randIdx];
      houseDesc[roomIdx]._doorOpened = false;
      houseDesc[roomIdx]._doorHealth = 0f;
      closableDoorIndices.RemoveAt(randIdx);
    }
 
    // The entrance is chosen only after all rooms exist, because it depends on the full layout of
    // floor 0.
    DefineEntranceDoor(houseDesc);

    return houseDesc;
  }

  /// <summary>
  /// Proposes a room next to rooms[index] without checking for overlap or limits; the caller does
  /// both. The new room is small with probability 0.5, or 0.3 when House._level is not 1 and
  /// House._visitHomeCount is 1.
  /// </summary>
  private static BuildRoom CreateRandomRoom(List<Room> rooms, int index) {
    int floor = 0;
    int initPoint = 0;
    int newPoint = 0;
    float x = 0f;

    int width;

    float smallWidthProb = 0.50f;
    if(House._level != 1 && House._visitHomeCount == 1)
      smallWidthProb = 0.30f;
    if (_houseRandom.NextDouble()<=smallWidthProb) {
      width = 0;
    } else {
      width = 1;
    }

    // Room 0 can only grow left or right (50/50), so generation never gives it ladders. Any other
    // room goes up with probability 0.1, down 0.1, right 0.4 and left 0.4; the direction numbers
    // match the Direction enum.
    int dir;
    double doubleRand = _houseRandom.NextDouble();
    if (index == 0) {
      if (doubleRand <= 0.5)
        dir = 1;
      else
        dir = 3;
    } else {
      if (doubleRand >= 0.9)
        dir = 0;
      else if (doubleRand >= 0.8)
        dir = 2;
      else if (doubleRand >= 0.4)
        dir = 1;
      else
        dir = 3;
    }

    // For vertical growth the two ladder points are lined up: x = parent x + parent slot offset -
    // new slot offset. For example, a big parent at x = 0 using slot 1 (3 m) and a small new room
    // using slot 0 (0.75 m) gives x = 2.25, so the new room spans 2.25 to 5.25 and its ladder at 3
    // m sits over the parent's.
    if ((dir == 0) || (dir == 2)) {
      // Top or bottom.

      if (rooms[index]._type == 0) {
        // If initial room is small:
        initPoint = _houseRandom.Next(0, 2);
        x = _smallRoomConnectPoints[initPoint];
      } else {
        // If initial room is big:
        initPoint = _houseRandom.Next(0, 3);
        x = _bigRoomConnectPoints[initPoint];
      }
      if (width == 0) {
        newPoint = _houseRandom.Next(0, 2);
        x -= _smallRoomConnectPoints[newPoint];
      } else {
        newPoint = _houseRandom.Next(0, 3);
        x -= _bigRoomConnectPoints[newPoint];
      }
      x = x + rooms[index]._x;

      if (dir == 0) {
        // Top 
        floor = rooms[index]._floor + 1;
      } else {
        // Bottom
        floor = rooms[index]._floor - 1;
      }

    } else if (dir == 1) {
      // Right:

      x = rooms[index]._x + rooms[index].Width();
      floor = rooms[index]._floor;
      
    } else if (dir == 3) {
      // Left:

      if (width == 0) {
        // A room grown to the left is shifted by its own width so that its right edge meets the
        // parent's left edge.
        x = rooms[index]._x - _smallRoomWidth;
      } else {
        x = rooms[index]._x - _bigRoomWidth;
      }

      floor = rooms[index]._floor;
    }

    return new BuildRoom(dir, width, floor, x, initPoint, newPoint);
  }

  /// <summary>
  /// Collects the indices, starting at 1, of rooms for which EnumerateNeighbours(false, true)
  /// returns no entries; room 0 is never included.
  /// </summary>
  private static List<int> GetRoomsWithoutLadders(List<Room> houseDesc) {
    var freeLaddersRooms = new List<int>();
    for (int i=1; i<houseDesc.Count; i++) {
      var neighbors = houseDesc[i].EnumerateNeighbours(false, true);
      int freeLaddersCount = neighbors.Count;
      if (freeLaddersCount==0) {
        freeLaddersRooms.Add(i);
      }
    }
    return freeLaddersRooms;
  }

  /// <summary>
  /// The entrance goes into the first room of PathFinding's merged path for floor 0, and that room
  /// is marked CLOSED. The path must not be empty, which holds for generated houses because room 0
  /// is on floor 0.
  /// </summary>
  private static void DefineEntranceDoor(List<Room> houseDesc) {
    var path = PathFinding.FindMergedFloorPath(houseDesc, 0);
    _entranceDoorRoom = path[0].room;
    houseDesc[_entranceDoorRoom]._entranceDoorState = Room.EntranceDoorStates.CLOSED;
  }

  /// <summary>
  /// Swaps the entrance door model for the open variant at the entrance room's origin, parents it
  /// under that room's interior container and adds a looping ambient sound. It needs
  /// BuildHouseByDesc to have run already, because that is where the room's _interiorTransform is
  /// created.
  /// </summary>
  public static void OpenEntranceDoor(List<Room> houseDesc) {
    UnityEngine.Object.Destroy(_entranceDoorObject);
    _entranceDoorObject = UnityEngine.Object.Instantiate(Resources.Load("House/Entrance/out_door_open"), new Vector3(houseDesc[_entranceDoorRoom]._x, houseDesc[_entranceDoorRoom]._floor * HouseBuilder._roomHeight, 0f), World._modelRotation) as GameObject; 
    _entranceDoorObject.name = "final_door";
    _entranceDoorObject.transform.parent = houseDesc[_entranceDoorRoom]._interiorTransform;
    _entranceDoorObject.layer = houseDesc[_entranceDoorRoom]._layer;
    AudioSource source = _entranceDoorObject.AddComponent<AudioSource>();
    source.clip = Sounds._commonAudio["forest_crickets_hum"].clip;
    source.volume = Sounds._commonAudio["forest_crickets_hum"].volume;
    source.loop = true;
    houseDesc[_entranceDoorRoom]._entranceDoorState = Room.EntranceDoorStates.OPENED;
  }

  /// <summary>
  /// Returns a single big room at the origin with no links; unlike CreateRandomHouseDesc, it
  /// neither defines an entrance door nor closes doors.
  /// </summary>
  public static List<Room> CreateSmallHouse() {
    List<Room> houseDesc = new List<Room>();

    Room room = new Room(1, 0f, 0, string.Empty);
    houseDesc.Add(room);

    return houseDesc;
  }

  /// <summary>
  /// Instantiates every scene object for houseDesc under a new "House" root and returns that root.
  /// roofs supplies the roof segments separately, in the shape EnumerateRoofs produces.
  /// _entranceDoorRoom must already point at a valid room.
  /// </summary>
  public static GameObject BuildHouseByDesc(List<Room> houseDesc, List<RoomSegment> roofs) {
    GameObject objHouse     = new GameObject("House");
    GameObject objWalls     = new GameObject("IndoorWalls");
    GameObject objFloors    = new GameObject("Floors");
    GameObject objCeilings  = new GameObject("Ceilings");
    GameObject objInteriors = new GameObject("Interiors");
    GameObject objDoorways  = new GameObject("Doorways");
    GameObject objDoors     = new GameObject("Doors");
    GameObject objLadders   = new GameObject("Ladders");
    GameObject objAtticsRoofs = new GameObject("AtticsRoofs");
    GameObject objArmour    = new GameObject("Armour");
    GameObject objLights    = new GameObject("Lights");
    GameObject objOnLights  = new GameObject("LightDevicesOn");
    GameObject objOffLights = new GameObject("LightDevicesOff");
    GameObject objRoofs = new GameObject("Roofs");
    GameObject objOutdoorWalls = new GameObject("OutdoorWalls");
    GameObject objBottomFloors = new GameObject("BottomFloors");
    GameObject objClocks = new GameObject("Clocks");
    
    Transform tHouse       = objHouse.transform;
    Transform tWalls       = objWalls.transform;
    Transform tFloors      = objFloors.transform;
    Transform tCeilings    = objCeilings.transform;
    Transform tDoorways    = objDoorways.transform;
    Transform tLadders     = objLadders.transform;
    Transform tAtticsRoofs = objAtticsRoofs.transform;
    Transform tArmour      = objArmour.transform;
    
                 // These are stored in static fields so that later calls such as TurnLights and
                 // CreateClosedDoor can reach the objects created here.
                 _interiorTransform  = objInteriors.transform;
                 _doorsTransform     = objDoors.transform;
                 _lightsTransform    = objLights.transform;
                 _lightsOnTransform  = objOnLights.transform;
                 _lightsOffTransform = objOffLights.transform;
                 _clockTransform = objClocks.transform;


    tWalls.parent         = tHouse;
    tAtticsRoofs.parent   = tHouse;
    tFloors.parent        = tHouse;
    tCeilings.parent      = tHouse;
    tLadders.parent       = tHouse;
    tDoorways.parent      = tHouse;
    tArmour.parent        = tHouse;
    objRoofs.transform.parent = tHouse;
    objOutdoorWalls.transform.parent = tHouse;
    objBottomFloors.transform.parent = tHouse;
    _interiorTransform.parent = tHouse;
    _doorsTransform.parent    = tHouse;
    _lightsTransform.parent   = tHouse;
    _lightsOnTransform.parent = tHouse;
    _lightsOffTransform.parent= tHouse;
    _clockTransform.parent = tHouse;

    // Layers must be assigned before anything is instantiated, because each object copies its
    // room's _layer.
    AssignRoomLayers(houseDesc);

    string fileName;
    string resourcesPath = "House/";
    GameObject obj;
    // This 2x2 grey texture replaces the main texture of every room material when house textures
    // are disabled.
    Texture2D tex = new Texture2D(2, 2);
    Color[] colors = new Color[4];
    colors[0] = Color.grey;
    colors[1] = Color.grey;
    colors[2] = Color.grey;
    colors[3] = Color.grey;
    tex.SetPixels(colors);
    tex.Apply();

    for (int i=0; i<houseDesc.Count; i++) {

      // These properties are looked up by room index and used further down for hide places and
      // light settings.
      RoomCommon.Properties roomProperties = RoomCommon.GetRoomProperties(i);

      // +++WALLS+++
      if (!World._halfResourcesTextures)
        fileName = "Room/" + houseDesc[i].WallsString(false);
      else 
        fileName = "Room/halfres/" + houseDesc[i].WallsString(false) + "_halfres";

      // Every room piece is placed at the room's left edge and at floor height, floor × 2.5 m; for
      // example, floor 2 gives y = 5. The prefab supplies the geometry from there. Half-resolution
      // variants come from the "halfres" folder with a "_halfres" suffix.
      obj = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + fileName), new Vector3(houseDesc[i]._x, houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject;  
      obj.transform.parent = tWalls;
      obj.layer = houseDesc[i]._layer;
      obj.name = "walls_" + i.ToString(World._culture);
      obj.renderer.castShadows = false;
      if (!World._houseTexturesEnabled) {
        foreach (Material mat in obj.renderer.materials) mat.mainTexture = tex;
      }

      // +++FLOOR+++
      if (!World._halfResourcesTextures)
        fileName = "Room/" + houseDesc[i].FloorString(false);
      else
        fileName = "Room/halfres/" + houseDesc[i].FloorString(false) + "_halfres";

      obj = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + fileName), new Vector3(houseDesc[i]._x, houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject;  
      obj.transform.parent = tFloors;
      obj.layer = houseDesc[i]._layer;
      obj.name = "floor_" + i.ToString(World._culture);
      obj.renderer.castShadows = false;
      if (World._mobile) {
        obj.AddComponent<MeshSubdivision>();
      }
      if (!World._houseTexturesEnabled) {
        foreach (Material mat in obj.renderer.materials) mat.mainTexture = tex;
      }

      // +++CEILING+++
      if (!World._halfResourcesTextures)
        fileName = "Room/" + houseDesc[i].CeilingString(false);
      else
        fileName = "Room/halfres/" + houseDesc[i].CeilingString(false) + "_halfres";

      obj = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + fileName), new Vector3(houseDesc[i]._x, houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject;  
      obj.transform.parent = tCeilings; 
      obj.layer = houseDesc[i]._layer;
      obj.name = "ceiling_" + i.ToString(World._culture);
      obj.renderer.castShadows = false;
      if (!World._houseTexturesEnabled) {
        foreach (Material mat in obj.renderer.materials) mat.mainTexture = tex;
      }
      if (World._mobile) {
        obj.AddComponent<MeshSubdivision>();
      }


      // +++INTERIOR+++
      GameObject objInter = new GameObject("interior_" + i.ToString(World._culture));
      houseDesc[i]._interiorTransform = objInter.transform;
      houseDesc[i]._interiorTransform.parent = _interiorTransform;
      // The interior sign selects poltergeist prefabs. Some signs get both an inactive and an
      // active version and others only an active one; "ub2" is shifted 4.8 m to the right. Any
      // other sign, including the empty sign of generated rooms, gets none.
      if (houseDesc[i]._interiorSign == "s1") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/sfurniture1_nofear1", false, true);
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/sfurniture1_fear1", true, true);
      } else if (houseDesc[i]._interiorSign == "s2") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/sfurniture2_nofear", false, true);
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/sfurniture2_fear", true, true);
      } else if (houseDesc[i]._interiorSign == "s3") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/sfurniture3_nofear", false, true);
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/sfurniture3_fear", true, true);
      } else if (houseDesc[i]._interiorSign == "b2") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/bfurniture2_fear", true, true);
      } else if (houseDesc[i]._interiorSign == "b5") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/bfurniture5_fear", true, true);
      } else if (houseDesc[i]._interiorSign == "us1") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/usfurniture1_fear", true, true);
      } else if (houseDesc[i]._interiorSign == "us2") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/usfurniture2_fear", true, true);
      } else if (houseDesc[i]._interiorSign == "ub1") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/ubfurniture1_nofear", false, true);
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/ubfurniture1_fear", true, true);
      } else if (houseDesc[i]._interiorSign == "ub2") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/ubfurniture2_whale_tale", true, true, 4.8f);
      } else if (houseDesc[i]._interiorSign == "ub3") {
        CreateRoomPoltergeist(houseDesc, i, resourcesPath + "Furniture/ubfurniture3_fear", true, true);
      }

      RoomCommon.Properties props = RoomCommon.GetRoomProperties(i);
      if (!props.empty) {
        houseDesc[i].CreateInteriorObjects(i, houseDesc[i]._interiorTransform);
      }
      // Interior active objects.
      foreach (KeyValuePair<string, RoomCommon.InteriorObject> kvp in roomProperties.hidePlaces) {
        Room.ActiveInteriorObject activeObj = houseDesc[i]._interiorObjectsProperties[kvp.Key];
        if (activeObj.selection==null) {
          string path = resourcesPath + "Selection/";
          RoomCommon.InteriorObject iObj = kvp.Value;
          path += iObj.selectionPrefab;
          GameObject selectObj = UnityEngine.Object.Instantiate(Resources.Load(path), new Vector3(houseDesc[i]._x, houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject;  
          selectObj.transform.parent = houseDesc[i]._interiorTransform;
          selectObj.name = kvp.Key + "_selection_" + i.ToString(World._culture);
          Renderer renderer = selectObj.renderer;
          renderer.receiveShadows = renderer.castShadows = false;
          renderer.material.SetFloat("_Lightness", 0.5f);

          activeObj.selectionVisibility = selectObj.AddComponent<Visibility>();
          activeObj.selectionVisibility._renderer = renderer;
          activeObj.selectionVisibility._transparentShader = activeObj.selectionVisibility._defaultShader = Shader.Find("Custom/Selection");
          activeObj.selectionVisibility._visGrowTimeConst = 0.2f;
          activeObj.selectionVisibility._deactivateGameObject = true;
          activeObj.selectionVisibility._alphaAI = 1f;
          activeObj.selectionVisibility._alphaWorld = 0f;
          activeObj.selectionVisibility._alphaTotal = activeObj.selectionVisibility._alphaAI * activeObj.selectionVisibility._alphaWorld;
          activeObj.selection = selectObj;
          activeObj.selection.SetActive(false);
          houseDesc[i]._interiorObjectsProperties[kvp.Key] = activeObj;
        }
      }

      // --LADDERS--
      for (int j=0; j<houseDesc[i]._topNeighbours.Length; j++) {
        if (houseDesc[i]._topNeighbours[j] != -1) {

          // (Bottom) - "LOWER" part of the ladder [i]
            obj = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Stairs/stair_bottom"), new Vector3(houseDesc[i]._x + houseDesc[i].ConnectPoint(j), houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject; 
            obj.transform.parent = tLadders;
            obj.layer = houseDesc[i]._layer; 
            obj.renderer.receiveShadows = false;

          // (Top) - "UPPER" part of the ladder [topNeighbour]
            obj = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Stairs/stair_top"), new Vector3(houseDesc[i]._x + houseDesc[i].ConnectPoint(j), houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject;
            obj.transform.parent = tLadders;
            obj.layer = houseDesc[houseDesc[i]._topNeighbours[j]]._layer;
            obj.renderer.receiveShadows = false; 

        } 
      }
      // --END LADDERS--

      // --DOORS--
      if (houseDesc[i]._leftNeighbour != -1) {
        obj = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Doors/" + houseDesc[i].DoorwayString() + "_right"), new Vector3(houseDesc[i]._x, houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject; 
        obj.name = "right_doorway_" + i.ToString(World._culture);
        obj.transform.parent = tDoorways; obj.layer = houseDesc[i]._layer; obj.renderer.castShadows = false;

        obj = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Doors/" + houseDesc[i].DoorwayString() + "_left"), new Vector3(houseDesc[i]._x, houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject;   
        obj.name = "left_doorway_" + i.ToString(World._culture);
        obj.transform.parent = tDoorways; obj.layer = houseDesc[houseDesc[i]._leftNeighbour]._layer; obj.renderer.castShadows = false;

        if (!houseDesc[i]._doorOpened)
          CreateClosedDoor(houseDesc, i);
      } // -- END DOORS --

      // === LIGHTS ===

      if (UnityEngine.Random.value < houseDesc[i]._lightProbability) {
        houseDesc[i]._lightState = Room.LightStates.ON;
      }
      
      // Turned OFF light.
      houseDesc[i]._lightOffObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Furniture/" + houseDesc[i].LightString("off")), new Vector3(houseDesc[i].GetLightX(), houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject;
      houseDesc[i]._lightOffObject.transform.parent   = _lightsOffTransform; 
      houseDesc[i]._lightOffObject.name = "light_off_" + i.ToString(World._culture);
      houseDesc[i]._lightOffObject.layer = houseDesc[i]._layer;
      houseDesc[i]._lightOffObject.renderer.receiveShadows  = false; 
      houseDesc[i]._lightOffObject.renderer.castShadows     = true;
      if (houseDesc[i]._lightState == Room.LightStates.ON)
        houseDesc[i]._lightOffObject.renderer.enabled = false;
      // Turned ON light.
      houseDesc[i]._lightOnObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Furniture/" + houseDesc[i].LightString("on")), new Vector3(houseDesc[i].GetLightX(), houseDesc[i]._floor * _roomHeight, 0f), World._modelRotation) as GameObject;
      houseDesc[i]._lightOnObject.transform.parent  = _lightsOnTransform; 
      houseDesc[i]._lightOnObject.name = "light_on_" + i.ToString(World._culture);
      houseDesc[i]._lightOnObject.renderer.receiveShadows = houseDesc[i]._lightOnObject.renderer.castShadows = false; 
      if (houseDesc[i]._lightState == Room.LightStates.OFF || houseDesc[i]._lightState == Room.LightStates.BROKEN)
        houseDesc[i]._lightOnObject.renderer.enabled = false;
      // Light objects.
      var lightObj = new GameObject("light_" + i.ToString(World._culture));
      var lightTransform = lightObj.transform;
      lightTransform.parent = _lightsTransform;
      houseDesc[i]._lights = new Light[roomProperties.lightCount];
      houseDesc[i]._sparksTransform = new Transform[roomProperties.lightCount];
      for (int j=0; j<roomProperties.lightCount; j++) {
        // The on-fixture prefab must contain children named light1 through lightN and sparksN,
        // where N is the light count; if a lightN child is missing, lightPoint is null on the next
        // line.
        Transform lightPoint = houseDesc[i]._lightOnObject.transform.Find("light"+(j+1).ToString(World._culture));
        Transform sparksPoint = houseDesc[i]._lightOnObject.transform.Find("sparks"+(j+1).ToString(World._culture));
        lightPoint.gameObject.layer = houseDesc[i]._layer;
        GameObject childLight = new GameObject("light_" + i.ToString(World._culture) + "_" + j.ToString(World._culture));          
        Transform childLightTrans = childLight.transform;
        childLightTrans.position = lightPoint.position;
        childLightTrans.parent = lightTransform;
        Light l = childLight.AddComponent<Light>();
        // Light component.
          l.range        = roomProperties.lights[j].range;
          l.color        = roomProperties.lights[j].color;
          l.intensity    = roomProperties.lights[j].intensity;
          string shadow = roomProperties.lights[j].shadow;
          if (shadow == "no")     { l.shadows = LightShadows.None; } 
          else if (shadow == "hard") { l.shadows = LightShadows.Hard; } 
          else if (shadow == "soft") { l.shadows = LightShadows.Soft; }
          l.shadowStrength = 0.8f;
          l.renderMode = LightRenderMode.ForcePixel;
          // All four Indoors layers are removed from the mask and then this room's own layer is
          // added back, so among those layers the light only affects its own room. The & 31 keeps
          // the shift within an int's 32 bits.
          l.cullingMask -= 1 << (LayerMask.NameToLayer("Indoors0_0") & 31);
          l.cullingMask -= 1 << (LayerMask.NameToLayer("Indoors0_1") & 31);
          l.cullingMask -= 1 << (LayerMask.NameToLayer("Indoors1_0") & 31);
          l.cullingMask -= 1 << (LayerMask.NameToLayer("Indoors1_1") & 31);

          l.cullingMask += 1 << (houseDesc [i]._layer & 31);

          if (houseDesc[i]._lightState == Room.LightStates.OFF)
            l.enabled = false;
          // A broken light starts disabled and stores half of the configured intensity.
          if (houseDesc[i]._lightState == Room.LightStates.BROKEN) {
            l.enabled = false;
            l.intensity = roomProperties.lights[j].intensity / 2;
          }
        houseDesc[i]._lights[j] = l;
        houseDesc[i]._sparksTransform[j] = sparksPoint;
      }
    }

    // The entrance door is created after the room loop because its parent, the entrance room's
    // interior container, is only made inside that loop.
    _entranceDoorObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Entrance/out_door"), new Vector3(houseDesc[_entranceDoorRoom]._x, houseDesc[_entranceDoorRoom]._floor * HouseBuilder._roomHeight, 0f), World._modelRotation) as GameObject; 
    _entranceDoorObject.name = "final_door";
    _entranceDoorObject.transform.parent = houseDesc[_entranceDoorRoom]._interiorTransform;
    _entranceDoorObject.layer = houseDesc[_entranceDoorRoom]._layer;
    _entranceDoorObject.renderer.castShadows = false;
    
    // Roofs.
    for (int i=0; i<roofs.Count; i++) {
      // Converts the segment's width in meters into roof units (× 4/3) and rounds to the nearest
      // unit; for example, 9 m becomes 12 units.
      int houseWidth = (int)((roofs[i].x2-roofs[i].x1)/_smallRoomWidth*_smallRoofWidth+0.5);
      // Spans of up to 8 units use one prefab named by width and end flags. Wider spans are split
      // into an 8-unit first piece that is open on the right, full "roof8_00" middle pieces every
      // 6 m, and a last piece. For 12 units: the middle count is floor(12/8) - 1 = 0 and the last
      // width is 12 % 8 = 4, placed at x1 + 6.
      if (houseWidth<=8) {
        GameObject roofObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Roof/" + RoofString(roofs[i], houseWidth)), new Vector3(roofs[i].x1, (roofs[i].floor+1) * _roomHeight, 0f), World._modelRotation) as GameObject;
        roofObject.transform.parent = objRoofs.transform;
        roofObject.layer = LayerMask.NameToLayer("Roof");
        roofObject.renderer.receiveShadows = roofObject.renderer.castShadows = false;
      } else {
        RoomSegment fullSegment = new RoomSegment();
        fullSegment.cut1 = roofs[i].cut1;
        fullSegment.cut2 = true;
        GameObject roofObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Roof/" + RoofString(fullSegment, 8)), new Vector3(roofs[i].x1, (roofs[i].floor+1) * _roomHeight, 0f), World._modelRotation) as GameObject;
        roofObject.transform.parent = objRoofs.transform;
        roofObject.layer = LayerMask.NameToLayer("Roof");
        roofObject.renderer.receiveShadows = roofObject.renderer.castShadows = false;
        int fullSegmentsCount = Mathf.FloorToInt(houseWidth / _bigRoofWidth) - 1;
        int lastSegmentWidth = houseWidth % 8;
        // When the width is an exact multiple of 8, the last piece becomes a full 8-unit end piece
        // and one middle piece is dropped. For 16 units: the middle count is 1 - 1 = 0 and the
        // last is 8 wide at x1 + 6, covering 12 m in total.
        if (lastSegmentWidth==0) {
          fullSegmentsCount -= 1;
          lastSegmentWidth = 8;
        }
        int j = 1;
        for (; j<=fullSegmentsCount; j++) {
          roofObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Roof/roof8_00"), new Vector3(roofs[i].x1+j*6, (roofs[i].floor+1) * _roomHeight, 0f), World._modelRotation) as GameObject;
          roofObject.transform.parent = objRoofs.transform;
          roofObject.layer = LayerMask.NameToLayer("Roof");
          roofObject.renderer.receiveShadows = roofObject.renderer.castShadows = false;
        }
        RoomSegment lastSegment = new RoomSegment();
        lastSegment.floor = roofs[i].floor;
        lastSegment.cut1 = true;
        lastSegment.cut2 = roofs[i].cut2;
        roofObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Roof/" + RoofString(lastSegment, lastSegmentWidth)), 
                                  new Vector3(roofs[i].x1+j*6, (lastSegment.floor+1) * _roomHeight, 0f), World._modelRotation) as GameObject;
        roofObject.transform.parent = objRoofs.transform;
        roofObject.layer = LayerMask.NameToLayer("Roof");
        roofObject.renderer.receiveShadows = roofObject.renderer.castShadows = false;
      }
    }

    // OutdoorWalls.
    List<List<RoomSegment>> segmentsApartAttic = EnumerateFloorsExceptAttics(houseDesc);
    for (int i=0; i<segmentsApartAttic.Count; i++) {
      List<RoomSegment> floorSegments = segmentsApartAttic[i];
      for (int j=0; j<floorSegments.Count; j++) {
        string wallName;
        if (!floorSegments[j].cut1) {
          wallName = "wall_outdoor";
        } else {
          wallName = "wall_attic_outdoor";
        }
          GameObject wall = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "WallOutdoor/" + wallName), new Vector3(floorSegments[j].x1, floorSegments[j].floor * _roomHeight, 0f), World._modelRotation) as GameObject;
          wall.transform.parent = objOutdoorWalls.transform;
          wall.layer = LayerMask.NameToLayer("Roof");
          wall.renderer.receiveShadows = wall.renderer.castShadows = false;
          if (wallName == "wall_attic_outdoor") {
            wall.transform.FindChild(wallName).gameObject.layer = LayerMask.NameToLayer("Roof");
          }
        if (!floorSegments[j].cut2) {
          wallName = "wall_outdoor";
        } else {
          wallName = "wall_attic_outdoor";
        }
          wall = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "WallOutdoor/" + wallName), new Vector3(floorSegments[j].x2, floorSegments[j].floor * _roomHeight, 0f), World._modelRotation) as GameObject;
          wall.transform.localScale = new Vector3(-1, 1, 1);
          wall.transform.parent = objOutdoorWalls.transform;
          wall.layer = LayerMask.NameToLayer("Roof");
          wall.renderer.receiveShadows = wall.renderer.castShadows = false;
          if (wallName == "wall_attic_outdoor") {
            wall.transform.FindChild(wallName).gameObject.layer = LayerMask.NameToLayer("Roof");
          }
      }
    }

    // Bottom floors.
    List<RoomSegment> bottomFloors = EnumerateBottomFloors(houseDesc);
    for (int i=0; i<bottomFloors.Count; i++) {
      int houseWidth = (int)((bottomFloors[i].x2-bottomFloors[i].x1)/_smallRoomWidth*_smallBottomFloorWidth+0.5);
      if (houseWidth<=8) {
        GameObject bottomObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Bottom/" + BottomFloorString(bottomFloors[i], houseWidth)), 
                            new Vector3(bottomFloors[i].x1, bottomFloors[i].floor * _roomHeight, 0f), World._modelRotation) as GameObject;
        bottomObject.transform.parent = objBottomFloors.transform;
        bottomObject.renderer.receiveShadows = bottomObject.renderer.castShadows = false;
      } else {
        RoomSegment fullSegment = new RoomSegment();
        fullSegment.cut1 = bottomFloors[i].cut1;
        fullSegment.cut2 = true;
        GameObject bottomObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Bottom/" + BottomFloorString(fullSegment, 8)), 
                                  new Vector3(bottomFloors[i].x1, bottomFloors[i].floor * _roomHeight, 0f), World._modelRotation) as GameObject;
        bottomObject.transform.parent = objBottomFloors.transform;
        bottomObject.renderer.receiveShadows = bottomObject.renderer.castShadows = false;
        int fullSegmentsCount = Mathf.FloorToInt(houseWidth / _bigBottomFloorWidth) - 1;
        int lastSegmentWidth = houseWidth % 8;
        if (lastSegmentWidth==0) {
          fullSegmentsCount -= 1;
          lastSegmentWidth = 8;
        }
        int j = 1;
        for (; j<=fullSegmentsCount; j++) {
          bottomObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Bottom/bottom8_00"), 
                                    new Vector3(bottomFloors[i].x1+j*6, bottomFloors[i].floor * _roomHeight, 0f), World._modelRotation) as GameObject;
          bottomObject.transform.parent = objBottomFloors.transform;
          bottomObject.renderer.receiveShadows = bottomObject.renderer.castShadows = false;
        }
        RoomSegment lastSegment = new RoomSegment();
        lastSegment.floor = bottomFloors[i].floor;
        lastSegment.cut1 = true;
        lastSegment.cut2 = bottomFloors[i].cut2;
        bottomObject = UnityEngine.Object.Instantiate(Resources.Load(resourcesPath + "Bottom/" + BottomFloorString(lastSegment, lastSegmentWidth)), 
                                    new Vector3(bottomFloors[i].x1+j*6, lastSegment.floor * _roomHeight, 0f), World._modelRotation) as GameObject;
        bottomObject.transform.parent = objBottomFloors.transform;
        bottomObject.renderer.receiveShadows = bottomObject.renderer.castShadows = false;
      }
      
    }

    return objHouse;
  }

  /// <summary>
  /// Builds the two halves of a closed door at z = 1.87 on the room's left edge. The right half
  /// uses the room's layer and the left half uses the left neighbour's layer, so the room must have
  /// a left neighbour. It returns only the left half and needs _doorsTransform from
  /// BuildHouseByDesc.
  /// </summary>
  public static GameObject CreateClosedDoor(List<Room> houseDesc, int room) {
    GameObject obj = UnityEngine.Object.Instantiate(Resources.Load("House/Doors/" + houseDesc[room].DoorString() + "_right"), new Vector3(houseDesc[room]._x, houseDesc[room]._floor * _roomHeight, 1.87f), World._modelRotation) as GameObject; 
    obj.name = "door_right_" + room.ToString(World._culture);
    obj.transform.parent = _doorsTransform; obj.layer = houseDesc[room]._layer; obj.renderer.castShadows = false;

    obj = UnityEngine.Object.Instantiate(Resources.Load("House/Doors/" + houseDesc[room].DoorString() + "_left"), new Vector3(houseDesc[room]._x, houseDesc[room]._floor * _roomHeight, 1.87f), World._modelRotation) as GameObject;  
    obj.name = "door_left_" + room.ToString(World._culture);
    obj.transform.parent = _doorsTransform; obj.layer = houseDesc[houseDesc[room]._leftNeighbour]._layer; obj.renderer.castShadows = false;

    return obj;
  }

  /// <summary>
  /// Creates one hidden poltergeist object in the room and records it in the room's active or
  /// inactive slot. A later call for the same room replaces only the matching slot, while animated
  /// is overwritten every time.
  /// </summary>
  private static void CreateRoomPoltergeist(List<Room> houseDesc, int room, string prefabPath, bool active, bool animated=false, float offsetX=0) {
    GameObject poltergeist = UnityEngine.Object.Instantiate(Resources.Load(prefabPath), 
                               new Vector3(houseDesc[room]._x + offsetX, houseDesc[room]._floor * _roomHeight, 0f), World._modelRotation) as GameObject;
    Transform poltergeistTr = poltergeist.transform;
    poltergeistTr.parent = houseDesc[room]._interiorTransform;
    poltergeist.layer = houseDesc[room]._layer;
    
    string roomInteriorSign = houseDesc[room]._interiorSign;
    if (active) {
      poltergeist.name = "poltergeist_" + room.ToString(World._culture) + "_active";
      houseDesc[room]._poltergeistObjects.activeObject = poltergeist;
      houseDesc[room]._poltergeistObjects.activeVisibility = poltergeist.AddComponent<Visibility>();
      houseDesc[room]._poltergeistObjects.activeVisibility._renderer = poltergeist.renderer;
      // The active "s1" piece gets a dim red point light with a range of 1 on its first child.
      // Other active pieces are made fully transparent at once, and "b2" also switches its default
      // shader to an unlit transparent one.
      if (roomInteriorSign == "s1") {
        GameObject lightObj = poltergeistTr.GetChild(0).gameObject;
        Light light = lightObj.AddComponent<Light>();
        light.range = 1f;
        light.color = new Color(0.4627451f, 0.03137255f, 0.03137255f);
      } else {
        houseDesc[room]._poltergeistObjects.activeVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 0.0f);
        if (roomInteriorSign == "b2") {
          houseDesc[room]._poltergeistObjects.activeVisibility._defaultShader = Shader.Find("Unlit/Transparent");
        }
      }
    } else {
      poltergeist.name = "poltergeist_" + room.ToString(World._culture) + "_inactive";
      houseDesc[room]._poltergeistObjects.inactiveObject = poltergeist;
      houseDesc[room]._poltergeistObjects.inactiveVisibility = poltergeist.AddComponent<Visibility>();
      houseDesc[room]._poltergeistObjects.inactiveVisibility._renderer = poltergeist.renderer;
      // The inactive piece deactivates its GameObject whenever Visibility hides it, and it starts
      // with a world alpha of 0.
      houseDesc[room]._poltergeistObjects.inactiveVisibility._deactivateGameObject = true;
      houseDesc[room]._poltergeistObjects.inactiveVisibility.SetAlphaImmediate(Visibility.Layers.LAYER_WORLD, 0f);
    }
    poltergeist.SetActive(false);
    houseDesc[room]._poltergeistObjects.animated = animated;
    if (!World._houseTexturesEnabled) {
      Texture2D tex = new Texture2D(2, 2);
      Color[] colors = new Color[4];
      colors[0] = Color.grey;
      colors[1] = Color.grey;
      colors[2] = Color.grey;
      colors[3] = Color.grey;
      tex.SetPixels(colors);
      tex.Apply();
      foreach (Material mat in poltergeist.renderer.materials) mat.mainTexture = tex;
    }
  }  

  // Compares the given segment with the list of rooms. Returns true if there is enough space for a new room.
  public static bool CheckSpareSpace(List<Room> rooms, float x, int floor, int type, int roomToExclude=-1) {

    // The candidate is shrunk by 1 mm on each side so that rooms which only touch do not count as
    // overlapping. For example, a small candidate at x = 6 becomes [6.001, 8.999], which clears a
    // big room spanning 0 to 6, while a candidate at x = 3 is rejected because that room covers
    // [3.001, 5.999].
    float roomX1 = x+1f/1000;
    float roomX2;
    if (type == 0) {
      roomX2 = x+_smallRoomWidth-1f/1000;
    } else {
      roomX2 = x+_bigRoomWidth-1f/1000;
    }

    for (int i=0; i<rooms.Count; i++) {
      if (i!=roomToExclude) {
        if (rooms[i]._floor == floor) {
          float roomX11 = rooms[i]._x;
          float roomX12 = rooms[i]._x + rooms[i].Width();
          // A room overlaps if its left edge lies inside the candidate, its right edge lies inside
          // it, or it covers the candidate completely.
          if (((roomX11>=roomX1) && (roomX11 <=roomX2)) ||
              ((roomX12< roomX2) && (roomX12  >roomX1)) ||
              ((roomX11<=roomX1) && (roomX12 >=roomX2))) {

            return false;
          }
        }
      }
    }

    return true;
  }

  /// <summary>
  /// Returns [minX, minY, maxX, maxY] in meters, with y taken from floor × 2.5 m, so a room on
  /// floor -1 spans -2.5 to 0. It starts from room 0, so the list must not be empty.
  /// </summary>
  public static float[] CalculateBoundingBox(List<Room> houseDesc){
    float[] boundingBox = new float[4];

    boundingBox[0] = houseDesc[0]._x;
    boundingBox[1] = houseDesc[0]._floor*_roomHeight;
    boundingBox[2] = houseDesc[0]._x + houseDesc[0].Width();
    boundingBox[3] = houseDesc[0]._floor*_roomHeight+_roomHeight;

    for(int i=1; i<houseDesc.Count; i++){
			if(houseDesc[i]._x < boundingBox[0])
				boundingBox[0] = houseDesc[i]._x;
			if(houseDesc[i]._floor*_roomHeight<boundingBox[1])
        boundingBox[1] = houseDesc[i]._floor*_roomHeight;
			if((houseDesc[i]._x + houseDesc[i].Width())>boundingBox[2])
        boundingBox[2] = houseDesc[i]._x + houseDesc[i].Width();
			if((houseDesc[i]._floor*_roomHeight+_roomHeight)>boundingBox[3])
        boundingBox[3] = houseDesc[i]._floor*_roomHeight+_roomHeight;
		}

    return boundingBox;
  }

  /// <summary>
  /// Removes every s2 interval from a copy of s1's intervals. A piece that changes is replaced by
  /// its result and the same index is examined again against all of s2. A piece fully covered by s2
  /// disappears. New ends get the cut value. Because intersection is inclusive, an s2 interval that
  /// only touches a piece's end still rewrites that end's cut flag to cut.
  /// </summary>
  public static List<RoomSegment> SubtractSegmentLists(List<RoomSegment> s1, List<RoomSegment> s2, bool cut=true) {
    List<RoomSegment> s = new List<RoomSegment>(s1);
    for (int i=0; i<s.Count; i++) {
      for (int j=0; j<s2.Count; j++) {
        List<RoomSegment> result = SubtractSegments(s[i], s2[j], cut);
        // The piece counts as unchanged only if the subtraction returned exactly one interval with
        // the same ends and flags.
        if (result.Count == 1 
          && result[0].x1 == s[i].x1 
          && result[0].x2 == s[i].x2 
          && result[0].cut1 == s[i].cut1
          && result[0].cut2 == s[i].cut2) {
        } else {
          s.RemoveAt(i);
          s.InsertRange(i, result);
          i--;
          break;
        }
      }
    }

    return s;
  }

  /// <summary>
  /// Returns what is left of s1 after removing s2: two pieces when s2 lies strictly inside, one
  /// piece when s2 covers one end, none when s2 covers all of s1, and s1 itself when they do not
  /// meet. The ends exposed by the cut take cutFlag, and the other ends keep s1's flags.
  /// </summary>
  private static List<RoomSegment> SubtractSegments(RoomSegment s1, RoomSegment s2, bool cutFlag=true) {

    List<RoomSegment> segments = new List<RoomSegment>();
    if (SegmentsIntersect(s1, s2)) {
      if (s1.x1 < s2.x1 && s2.x2 < s1.x2) {
        RoomSegment left;
        left = new RoomSegment();
        left.x1 = s1.x1;
        left.x2 = s2.x1;
        left.cut1 = s1.cut1;
        left.cut2 = cutFlag;
        left.floor = s1.floor;
        segments.Add(left);

        RoomSegment right;
        right = new RoomSegment();
        right.x1 = s2.x2;
        right.x2 = s1.x2;
        right.cut1 = cutFlag;
        right.cut2 = s1.cut2;
        right.floor = s1.floor;
        segments.Add(right);

      } else if (s2.x1 <= s1.x1 && s2.x2 < s1.x2) {
        RoomSegment right;
        right = new RoomSegment();
        right.x1 = s2.x2;
        right.x2 = s1.x2;
        right.cut1 = cutFlag;
        right.cut2 = s1.cut2;
        right.floor = s1.floor;
        segments.Add(right);

      } else if (s1.x1 < s2.x1 && s1.x2 <= s2.x2) {
        RoomSegment left;
        left = new RoomSegment();
        left.x1 = s1.x1;
        left.x2 = s2.x1;
        left.cut1 = s1.cut1;
        left.cut2 = cutFlag;
        left.floor = s1.floor;
        segments.Add(left);

      }
    } else { // Segments don't intersect.
      segments.Add(s1);
    }
    return segments;
  }
  
  /// <summary>
  /// Joins intersecting or touching intervals in place and returns the same list; for example, [0,
  /// 6] and [6, 9] become [0, 9]. A merged interval has both cut flags cleared and no room index.
  /// After each join the merged entry is compared again.
  /// </summary>
  private static List<RoomSegment> MergeSegments(List<RoomSegment> segments){
    for (int i=0; i<segments.Count; i++) {
      for (int j=0; j<segments.Count; j++) {
        if (i!=j) {
          if (SegmentsIntersect(segments[i], segments[j])) {
            RoomSegment s;
            s = new RoomSegment();
            s.floor = segments[i].floor;
            if (segments[i].x1<segments[j].x1) {
              s.x1 = segments[i].x1;
            } else {
              s.x1 = segments[j].x1;
            }
            if (segments[i].x2<segments[j].x2) {
              s.x2 = segments[j].x2;
            } else {
              s.x2 = segments[i].x2;
            }
            s.cut1 = false;
            s.cut2 = false;
            segments[i] = s;
            segments.RemoveAt(j);
            i--;
            break;
          }
        }
      }
    }
    return segments;
  }

  /// <summary>
  /// Inclusive test: intervals that share only an endpoint count as intersecting.
  /// </summary>
  private static bool SegmentsIntersect(RoomSegment s1, RoomSegment s2) {
    if (s1.x2>=s2.x1 && s2.x2>=s1.x1) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Strict test: sharing only an endpoint does not count.
  /// </summary>
  private static bool SegmentsIntersectStrict(RoomSegment s1, RoomSegment s2) {
    if (s1.x2>s2.x1 && s2.x2>s1.x1) {
      return true;
    }
    return false;
  }

  /// <summary>
  /// Returns one interval per room on the given floor, carrying the room's index, in list order.
  /// </summary>
  private static List<RoomSegment> EnumerateSeparateRoomSegmentsOnFloor(List<Room> houseDesc, int floor) {

    List<RoomSegment> segments = new List<RoomSegment>();

    RoomSegment main;
    for (int i=0; i<houseDesc.Count; i++) {
      if (houseDesc[i]._floor == floor) {

        main = new RoomSegment();
        main.room = i;
        main.x1 = houseDesc[i]._x;
        main.x2 = houseDesc[i]._x + houseDesc[i].Width();
        main.cut1 = main.cut2 = false;
        segments.Add(main);
      }
    }

    return segments;
  }

  /// <summary>
  /// Returns the contiguous stretches of a floor; only stretches made of a single room keep a room
  /// index.
  /// </summary>
  public static List<RoomSegment> EnumerateMergedRoomSegmentsOnFloor(List<Room> houseDesc, int floor) {
    List<RoomSegment> segments = EnumerateSeparateRoomSegmentsOnFloor(houseDesc, floor);
    segments = MergeSegments(segments);

    return segments;
  }

  /// <summary>
  /// Room indices on the given floor, in ascending order.
  /// </summary>
  public static List<int> EnumerateFloorRooms(List<Room> houseDesc, int floor) {
    List<int> floorRooms = new List<int>();
    for (int i=0; i<houseDesc.Count; i++) {
      if (houseDesc[i]._floor == floor) {
        floorRooms.Add(i);
      }
    }
    return floorRooms;
  }

  /// <summary>
  /// Groups the room intervals by floor, with list index equal to floor number from 0 to the
  /// highest floor; underground rooms are skipped.
  /// </summary>
  private static List<List<RoomSegment>> EnumerateRoomSegments(List<Room> houseDesc) {
    
    List<List<RoomSegment>> floors = new List<List<RoomSegment>>();
    int floorsOverGroundCount = GetFloorsOverGroundCount(houseDesc);
    for (int i=0; i<floorsOverGroundCount; i++) {
      floors.Add(new List<RoomSegment>());
    }

    for (int i=0; i<houseDesc.Count; i++) {
      if (houseDesc[i]._floor<0) {continue;}
      RoomSegment r;
      r = new RoomSegment();
      r.room = i;
      r.x1 = houseDesc[i]._x;
      r.x2 = houseDesc[i]._x + houseDesc[i].Width();
      r.cut1 = r.cut2 = false;
      r.floor = houseDesc[i]._floor;
      floors[houseDesc[i]._floor].Add(r);
    }

    return floors;
  }

  public static List<List<RoomSegment>> EnumerateFloors(List<Room> houseDesc) {
    List<List<RoomSegment>> floors = EnumerateRoomSegments(houseDesc);

    for (int i=0; i<floors.Count; i++) {
      floors[i] = MergeSegments(floors[i]);
    }

    return floors;
  }

  /// <summary>
  /// Above-ground stretches with attic rooms removed; the subtraction marks the ends next to an
  /// attic as cut, which selects the attic wall variant.
  /// </summary>
  public static List<List<RoomSegment>> EnumerateFloorsExceptAttics(List<Room> houseDesc) {
    List<List<RoomSegment>> floors = EnumerateFloors(houseDesc);
    List<List<RoomSegment>> attics = EnumerateAttics(houseDesc);
    for (int i=0; i<attics.Count; i++) {
      floors[i] = SubtractSegmentLists(floors[i], attics[i]);
    }

    return floors;
  }

  /// <summary>
  /// Each floor's stretches minus the floor above give its exposed tops; the top floor keeps
  /// everything. Attics are then removed with cut = false, so roof ends next to an attic count as
  /// open ends. For example, floor 0 at [0, 12] under floor 1 at [3, 9] gives roofs [0, 3] and [9,
  /// 12] on floor 0 plus [3, 9] on floor 1.
  /// </summary>
  public static List<RoomSegment> EnumerateRoofs(List<Room> houseDesc) {
    List<List<RoomSegment>> floors = EnumerateFloors(houseDesc);
    
    for (int i=0; i<(floors.Count-1); i++) {
      floors[i] = SubtractSegmentLists(floors[i], floors[i+1]);
    }

    List<List<RoomSegment>> attics = EnumerateAttics(houseDesc);
    for (int i=0; i<attics.Count; i++) {
      floors[i] = SubtractSegmentLists(floors[i], attics[i], false);
    }

    List<RoomSegment> roofs = new List<RoomSegment>();
    for (int i=0; i<floors.Count; i++) {
      roofs.AddRange(floors[i]);
    }

    return roofs;
  }

  /// <summary>
  /// Collects attic rooms per floor. A cut flag is set when another room's edge exactly meets the
  /// attic's edge on the same floor; this is a geometric test, independent of neighbour links.
  /// </summary>
  private static List<List<RoomSegment>> EnumerateAttics(List<Room> houseDesc) {
    List<List<RoomSegment>> floors = new List<List<RoomSegment>>();
    int floorsOverGroundCount = GetFloorsOverGroundCount(houseDesc);
    for (int i=0; i<floorsOverGroundCount; i++) {
      floors.Add(new List<RoomSegment>());
    }

    for (int i=0; i<houseDesc.Count; i++) {
      if (houseDesc[i]._attic) {
        RoomSegment s;
        s = new RoomSegment();
        s.x1 = houseDesc[i]._x;
        s.x2 = houseDesc[i]._x + houseDesc[i].Width();
        s.floor = houseDesc[i]._floor;
        if (HouseBuilder.GetRoomOnTheLeft(houseDesc, i)!=-1) {
          s.cut1 = true;
        } else {
          s.cut1 = false;
        }
        if (HouseBuilder.GetRoomOnTheRight(houseDesc, i)!=-1) {
          s.cut2 = true;
        } else {
          s.cut2 = false;
        }
        floors[houseDesc[i]._floor].Add(s);
      }
    }

    return floors;
  }

  /// <summary>
  /// For floors 1 and up, each floor minus the non-attic part of the floor below gives its exposed
  /// undersides; floor 0 is never included. A room standing on an attic therefore still gets an
  /// underside. Each step reads the unmodified lower list, so the loop direction does not matter.
  /// </summary>
  public static List<RoomSegment> EnumerateBottomFloors(List<Room> houseDesc) {
    List<List<RoomSegment>> floors = EnumerateFloors(houseDesc);
    List<List<RoomSegment>> floorsApartAttics = EnumerateFloorsExceptAttics(houseDesc);
    for (int i=floors.Count-1; i>0; i--) {
      floors[i] = SubtractSegmentLists(floors[i], floorsApartAttics[i-1]);
    }

    List<RoomSegment> bottomFloors = new List<RoomSegment>();
    for (int i=1; i<floors.Count; i++) {
      bottomFloors.AddRange(floors[i]);
    }

    return bottomFloors;
  }

  /// <summary>
  /// A set cut flag writes "0" and a clear flag writes "1". For example, width 4 with the left end
  /// open and the right end cut gives "roof4_10".
  /// </summary>
  private static string RoofString(RoomSegment roof, float width) {
    string str = "roof";
    str += width.ToString(World._culture) + "_";

    if (roof.cut1) str += "0";
    else str += "1";
    if (roof.cut2) str += "0";
    else str += "1";

    return str;
  }

  private static string BottomFloorString(RoomSegment bottomFloor, float width) {
    string str = "bottom";
    str += width.ToString(World._culture) + "_";

    if (bottomFloor.cut1) str += "0";
    else str += "1";
    if (bottomFloor.cut2) str += "0";
    else str += "1";

    return str;
  }

  /// <summary>
  /// Returns the highest floor + 1 and never less than 1, even when every room is underground; for
  /// example, floors {-1, 0, 2} give 3.
  /// </summary>
  public static int GetFloorsOverGroundCount(List<Room> houseDesc) {
    int floorsCount = 0;
    for (int i=0; i<houseDesc.Count; i++) {
      if (houseDesc[i]._floor>floorsCount) {
        floorsCount = houseDesc[i]._floor;
      }
    }

    return floorsCount + 1;
  }

  /// <summary>
  /// Returns minus the lowest floor, or 0 when no room is underground; for example, a lowest floor
  /// of -2 gives 2.
  /// </summary>
  public static int GetFloorsUnderGroundCount(List<Room> houseDesc) {
    int floorsCount = 0;
    for (int i=0; i<houseDesc.Count; i++) {
      if (houseDesc[i]._floor<floorsCount) {
        floorsCount = houseDesc[i]._floor;
      }
    }

    return -floorsCount;
  }

  /// <summary>
  /// A breadth-first search from targetRoom over left, right, top and bottom links clears _isolated
  /// on each room it reaches; door states are not considered.
  /// </summary>
  public static void SetRoomsIsolation(List<Room> houseDesc, int targetRoom) {
    // Set all rooms unreachable.
    for (int i=0; i<houseDesc.Count; i++) {
      houseDesc[i]._isolated = true;
    }

    // Start from the target room.
    Queue<PathFinding.PathRoom> qu = new Queue<PathFinding.PathRoom>();
    PathFinding.PathRoom startR;
    startR.num = targetRoom;  // start point.
    // -2 marks the start entry; the parent field is set but not read here.
    startR.parent = -2;       // start point.
    qu.Enqueue(startR);

    while (qu.Count!=0) {
      // Breadth-first search.
      var currR = qu.Dequeue();
      var ancestorR = currR.num;
      // The flag is cleared when a room is dequeued rather than when it is enqueued, so a room can
      // be queued more than once; revisiting it only clears the flag again.
      houseDesc[ancestorR]._isolated = false;
      PathFinding.PathRoom successorR;
      successorR.num = -1;
      successorR.parent = ancestorR;

      // Check if current room successors are isolated too.
      successorR.num = houseDesc[ancestorR]._leftNeighbour;
      if (successorR.num!=-1 && houseDesc[successorR.num]._isolated) {
        qu.Enqueue(successorR);
      }
      successorR.num = houseDesc[ancestorR]._rightNeighbour;
      if (successorR.num!=-1 && houseDesc[successorR.num]._isolated) {
        qu.Enqueue(successorR);
      }
      for (int j=0; j<houseDesc[ancestorR]._topNeighbours.Length; j++) {
        successorR.num = houseDesc[ancestorR]._topNeighbours[j];
        if (successorR.num!=-1 && houseDesc[successorR.num]._isolated) {
          qu.Enqueue(successorR);
        }
      }
      for (int j=0; j<houseDesc[ancestorR]._bottomNeighbours.Length; j++) {
        successorR.num = houseDesc[ancestorR]._bottomNeighbours[j];
        if (successorR.num!=-1 && houseDesc[successorR.num]._isolated) {
          qu.Enqueue(successorR);
        }
      }
    }
  }

  /// <summary>
  /// Marks reachability from room 0, then scans circularly from a random index and returns the
  /// first reachable room. Room 0 is always reachable, so a non-empty list always yields a room;
  /// the random start comes from UnityEngine.Random, not the house seed.
  /// </summary>
  public static int GetRandomNonIsolatedRoom(List<Room> houseDesc) {
    HouseBuilder.SetRoomsIsolation(houseDesc, 0);
    int randomRoom = UnityEngine.Random.Range(0, houseDesc.Count);
    int shifted;
    for(int i=0; i<houseDesc.Count; i++) {
      shifted = (randomRoom+i)%houseDesc.Count;
      if (!houseDesc[shifted]._isolated) {
        return shifted;
      }
    }
    return -1;
  }

  /// <summary>
  /// Finds a room by geometry, not by link: the first room on the same floor whose right edge
  /// exactly equals this room's left edge, or -1 if there is none.
  /// </summary>
  public static int GetRoomOnTheLeft(List<Room> houseDesc, int room) {
    for (int i=0; i<houseDesc.Count; i++) {
      if (houseDesc[i]._floor == houseDesc[room]._floor && houseDesc[i]._x + houseDesc[i].Width() == houseDesc[room]._x) {
        return i;
      }
    }
    return -1;
  }

  public static int GetRoomOnTheRight(List<Room> houseDesc, int room) {
    for (int i=0; i<houseDesc.Count; i++) {
      if (houseDesc[i]._floor == houseDesc[room]._floor && houseDesc[room]._x + houseDesc[room].Width() == houseDesc[i]._x) {
        return i;
      }
    }
    return -1;
  }

  /// <summary>
  /// Follows left links to the end of the chain and then right links from there, returning true if
  /// endRoom is met. This covers every room linked horizontally to startRoom, and door states are
  /// ignored.
  /// </summary>
  public static bool DetectHorPassageBetweenRooms(List<Room> houseDesc, int startRoom, int endRoom) {
    if (startRoom == endRoom) {
      return true;
    }
    int curr = startRoom;
    while(houseDesc[curr]._leftNeighbour != -1) {
      curr = houseDesc[curr]._leftNeighbour;
      if (curr==endRoom)
        return true;
    }
    while(houseDesc[curr]._rightNeighbour != -1) {
      curr = houseDesc[curr]._rightNeighbour;
      if (curr==endRoom)
        return true;
    }

    return false;
  }

  /// <summary>
  /// Looks for endRoom among startRoom's top slots and then its bottom slots. Only the first
  /// matching slot is tested: its ladder x, the room's _x plus that slot's connect point, must lie
  /// within range of startX. For example, a ladder at 3 with startX = 2.5 and range = 0.6 gives UP.
  /// </summary>
  public static Direction DetectVerPassageBetweenRooms(List<Room> houseDesc, int startRoom, float startX, int endRoom, float range) {
    if (startRoom == endRoom) {
      return Direction.NONE;
    }
    for (int j=0; j<houseDesc[startRoom]._topNeighbours.Length; j++) {
      if (houseDesc[startRoom]._topNeighbours[j] == endRoom) {
        float rangeX = Mathf.Abs(houseDesc[startRoom]._x + houseDesc[startRoom].ConnectPoint(j) - startX);
        if (rangeX <= range) {
          return Direction.UP;
        } else {
          break;
        }
      }
    }
    for (int j=0; j<houseDesc[startRoom]._bottomNeighbours.Length; j++) {
      if (houseDesc[startRoom]._bottomNeighbours[j] == endRoom) {
        float rangeX = Mathf.Abs(houseDesc[startRoom]._x + houseDesc[startRoom].ConnectPoint(j) - startX);
        if (rangeX <= range) {
          return Direction.DOWN;
        } else {
          break;
        }
      }
    }
    
    return Direction.NONE;
  }

  /// <summary>
  /// Switches every room, including broken ones, by finding the objects BuildHouseByDesc named
  /// light_i, light_on_i and light_off_i; if any of them is missing, FindChild returns null and the
  /// access fails.
  /// </summary>
  public static void TurnLights(List<Room> houseDesc, bool turnOn) {
    for (int i=0; i<houseDesc.Count; i++) {
      if (turnOn) {
        Transform t  = _lightsTransform.FindChild("light_" + i.ToString(World._culture));
        foreach (Transform child in t) {  
          child.light.enabled = true;
        }
        _lightsOnTransform.FindChild("light_on_" + i.ToString(World._culture)).renderer.enabled = true;
        _lightsOffTransform.FindChild("light_off_" + i.ToString(World._culture)).renderer.enabled = false;
        houseDesc[i]._lightState = Room.LightStates.ON;
      }
      else {
        Transform t  = _lightsTransform.FindChild("light_" + i.ToString(World._culture));
        foreach (Transform child in t) {  
          child.light.enabled = false;
        }
        _lightsOnTransform.FindChild("light_on_" + i.ToString(World._culture)).renderer.enabled = false;
        _lightsOffTransform.FindChild("light_off_" + i.ToString(World._culture)).renderer.enabled = true;
        houseDesc[i]._lightState = Room.LightStates.OFF;
      }
    }
  }

  /// <summary>
  /// Always logs a message and returns false, leaving houseDesc untouched.
  /// </summary>
  public static bool WriteLevelFile(ref List<Room> houseDesc, string fileName) {
		World._console.AddLog("It's not possible to write files on current platform.");
		return false;
  }

  /// <summary>
  /// Looks first for Levels/&lt;name&gt;.txt under Application.dataPath, then for a TextAsset
  /// resource at Levels/&lt;name&gt;. The first line holds the level properties and the second the
  /// poltergeist settings, both passed to House.SetLevel; every later line becomes one Room. Any
  /// exception is logged and the method returns false.
  /// </summary>
  public static bool ReadLevelFile(ref List<Room> houseDesc, string fileName) {

    World._console.AddLog("Try to load level settings from file '"+fileName+"'.");

    string path =  Application.dataPath+"/Levels/"+fileName+".txt";
    try {
      if (fileName == string.Empty) {
        World._console.AddLog("File was not set.");
        return false;
      }

      string fileContents;
      if (File.Exists(path)) {
        using (TextReader tr = new StreamReader(path)) {
          fileContents = tr.ReadToEnd();
        }
      } else {
        TextAsset asset = Resources.Load("Levels/"+fileName) as TextAsset;
        if (!asset) {
          World._console.AddLog("File '"+fileName+"' does not exist.");
          return false;
        }
        fileContents = asset.text;
      }

      // houseDesc is passed by ref, so the caller's list is replaced here; if parsing fails
      // partway, the caller keeps a partly filled list.
      houseDesc = new List<Room>();
      using (StringReader lineReader = new StringReader(fileContents)) {

        string propertiesStr = lineReader.ReadLine();
        string poltergeistsSettingsStr = lineReader.ReadLine();
        House.SetLevel(propertiesStr, poltergeistsSettingsStr);

        string inputLine;
        while ((inputLine = lineReader.ReadLine()) != null) {
          Room room = new Room(inputLine);
          houseDesc.Add(room);
        }
      }

      World._console.AddLog("Level properties were loaded from file '"+fileName+"'.");
      return true;
    }
    catch(Exception e) {
      World._console.AddLog("EXCEPTION: an error occured while trying to load level properties from file '"+fileName+"'.");
      World._console.AddLog(e.Message);
    }
    return false;
  }

  /// <summary>
  /// Gives each room a layer "Indoors{a}_{b}". Here a alternates with floor parity, so floors -2
  /// and -1 map to 0 and 1. b alternates along PathFinding's merged path for the floor, so
  /// neighbouring rooms above, below or beside each other get different layers. For example, the
  /// third room in the path on floor 1 gets Indoors1_0.
  /// </summary>
  private static void AssignRoomLayers(List<Room> houseDesc) {
    const int indoor0_layers_amount = 2;
    const int indoor1_layers_amount = 2;
    
    int floorsUnderGroundCount = HouseBuilder.GetFloorsUnderGroundCount(houseDesc);
    int floorsOverGroundCount = HouseBuilder.GetFloorsOverGroundCount(houseDesc);
    for (int floor=-floorsUnderGroundCount; floor<floorsOverGroundCount; floor++) {
      int indoor0_layer;
      if (floor>=0) {
        indoor0_layer = floor%indoor0_layers_amount;
      } else {
        indoor0_layer = (floor+indoor0_layers_amount)%indoor0_layers_amount;
      }
      var path = PathFinding.FindMergedFloorPath(houseDesc, floor);
      for (int i=0; i<path.Count; i++) {
        int indoor1_layer = i%indoor1_layers_amount;
        string layerName = "Indoors" + indoor0_layer.ToString(World._culture) 
                            + "_" + indoor1_layer.ToString(World._culture);
        houseDesc[path[i].room]._layer = LayerMask.NameToLayer(layerName);
      }
    }
  }
  #endregion
  #region structs & enums ->

    public struct RoomPoint {
      public int room;
      public float x;
      public RoomPoint(int newRoom, float newX=0) {
        room = newRoom;
        x = newX;
      }
    }

    // what side to move?
    public enum Direction {

      NONE  = -1,
      UP    = 0,
      RIGHT = 1,
      DOWN  = 2,
      LEFT  = 3
    }


    // where to build the new room?
    struct BuildRoom {

      public int dir;       // direction [0 - top, 1 - right, 2 - bottom, 3 - left]
      public int  type;       // [0 - small room, 1 - big room]
      public int  floor;      // [-2 - 7]
      /// <summary>
      /// Left edge of the proposed room, in meters.
      /// </summary>
      public float x;

      public int  initPoint;  // index of initial connecting point (if type == 0, then [0, 1] else [0, 1, 2])
      public int  newPoint;   // index of connecting point of the new room      (if type == 0, then [0, 1] else [0, 1, 2])


      public BuildRoom(int newDir, int newType, int newFloor, float newX, int newInitPoint, int newNewPoint) {
        dir       = newDir;   
        type      = newType;    
        floor     = newFloor;     
        x         = newX; 
        initPoint = newInitPoint;
        newPoint  = newNewPoint;
      }
    }

    /// <summary>
    /// Fields that have not been set hold -1. GetX returns only the ladder slot's connect point and
    /// does not add the room's _x.
    /// </summary>
    public struct RoomLadder {
      public int room;
      public int ladder;
      public int upRoom;
      public int upLadder;
      public RoomLadder(int newRoom) {
        room = newRoom;
        ladder = upRoom = upLadder = -1;
      }
      public float GetX(List<Room> houseDesc) {
        return houseDesc[room].ConnectPoint(ladder);
      }
    }

    /// <summary>
    /// An interval [x1, x2] in meters on one floor. A cut flag set to true means that end comes
    /// from subtraction or borders another part of the house, and false means an open outer end.
    /// room is meaningful only for single-room intervals.
    /// </summary>
    public struct RoomSegment {
      public int room;
      public int floor;
      public float x1, x2;
      public bool cut1, cut2;
    }

    public struct RoomLeftDoor {
      public int room;
      public int leftRoom;
    }
  #endregion
}
