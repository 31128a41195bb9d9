/*
 * Drives opening and closing of the doors between rooms through the door state held in
 * House._houseDesc. OpenDoor is called repeatedly with progress amounts, raising a door's health
 * from 0 to 100 and updating the sand clock. The first call of an attempt may arm a transfer
 * timer, which Update counts down by Time.deltaTime. While armed, the door can fire the
 * open_transfer_door event or lead to the corridor. The closing helpers choose doors and pass them
 * to CloseDoor, skipping any door the hero is within 0.8 of; they treat door N as the one between
 * room N and its left neighbour.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomDoor
{
    #region Variables
    /// <summary>
    /// Compared with Random.value when an attempt starts; it is 0 by default.
    /// </summary>
    public static float _transferDoorProbability = 0f;
    /// <summary>
    /// Limits the transfer shake and portal sound to once per attempt; it is cleared whenever an
    /// attempt starts at health 0.
    /// </summary>
    private static bool _transferDoorShaken;
    #endregion

    #region Functions
    /// <summary>
    /// Armed timers count down to zero or slightly below it, and later checks treat that as
    /// unarmed.
    /// </summary>
    public static void Update()
    {
        for (int i = 0; i < House._houseDesc.Count; i++)
        {
            if (House._houseDesc[i]._doorTransferTime > 0f)
            {
                House._houseDesc[i]._doorTransferTime -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Returns room while the door is still shut, or -1 once it has opened or the transfer event
    /// has taken over.
    /// </summary>
    public static int OpenDoor(int room, float val)
    {
        // Health of exactly 0 marks a new attempt, since CloseDoor resets health to 0. The repair
        // sound loops, and if transfers are enabled and no timer is armed, a passing roll arms a
        // window of 20 to 40 seconds.
        if (House._houseDesc[room]._doorHealth == 0f)
        {
            Sounds.PlayContinuousSound(World._hero._audioSource, Sounds._audio["repair_door"], false, true);
            _transferDoorShaken = false;
            if (House._transferDoorsEnabled && House._houseDesc[room]._doorTransferTime <= 0f && Random.value <= _transferDoorProbability)
            {
                House._houseDesc[room]._doorTransferTime = Random.Range(20f, 40f);
                World._console.AddLog("Hero is opening the TRANSFER_DOOR in room " + room.ToString(World._culture) + ".");
            }
        }
        House._houseDesc[room]._doorHealth += val;
        // While the window is armed, reaching 50 health fires open_transfer_door if its run count
        // is below countConst; the count is bumped on a local and stored back. At the limit,
        // opening simply continues to 100. Between 25 and 50, the shake and portal sound play
        // once.
        if (House._houseDesc[room]._doorTransferTime > 0f)
        {
            if (House._houseDesc[room]._doorHealth >= 50f)
            {
                if (TimeEvent._runEventCount["open_transfer_door"].count < TimeEvent._runEventCount["open_transfer_door"].countConst)
                {
                    World._hero.BreakOpeningDoor(true);
                    World._console.AddLog("Event OPEN_TRANSFER_DOOR has occured.");
                    TimeEvent.PlayOnEvent("open_transfer_door");
                    TimeEvent.EventCount ec = TimeEvent._runEventCount["open_transfer_door"];
                    ec.count++;
                    TimeEvent._runEventCount["open_transfer_door"] = ec;
                    World._gameCamera._shake = false;
                    return -1;
                }
            }
            else if (House._houseDesc[room]._doorHealth >= 25f && !_transferDoorShaken)
            {
                _transferDoorShaken = true;
                World._gameCamera.SwitchOnShake(0.7f, 0.05f, 0.4f, 0.1f, 0.15f);
                Sounds.PlaySingleSound(Sounds._soundsSource, Sounds._audio["portal_open"]);
            }
        }
        if (House._houseDesc[room]._doorHealth < 100f)
        {
            // Progress is shown as health/100, so 40 health gives 0.4. The simplified shader
            // clamps it to the range 0.05 to 0.95 and drives two materials with complementary
            // cutoffs, so 0.02 becomes 0.05 on the upper material and 0.95 on the lower.
            float sandThreshold = House._houseDesc[room]._doorHealth / 100f;
            if (World._simplifiedShaders == false)
            {
                if (sandThreshold > 1f)
                {
                    sandThreshold = 1f;
                }
                House._hud._sandClockMaterial.SetFloat("_Threshold", sandThreshold);
            }
            else
            {
                if (sandThreshold > 0.95f)
                {
                    sandThreshold = 0.95f;
                }
                else if (sandThreshold < 0.05f)
                {
                    sandThreshold = 0.05f;
                }
                House._hud._sandClockMaterial.SetFloat("_Cutoff", sandThreshold);
                House._hud._sandClockMaterialDown.SetFloat("_Cutoff", 1f - sandThreshold);
            }
        }
        else
        {
            // Once opened, this stops the looping repair sound, pins health at 100 and resets the
            // sand clock. It then removes both door halves, which are found by name with the room
            // index as suffix.
            World._hero._audioSource.clip = null;
            World._hero._audioSource.loop = false;
            World._hero.ResetRoomTime();
            House._houseDesc[room]._doorOpened = true;
            House._houseDesc[room]._doorHealth = 100f;
            House._hud.UnsetTutorial();
            if (World._simplifiedShaders == false)
            {
                House._hud._sandClockMaterial.SetFloat("_Threshold", 0f);
            }
            else
            {
                House._hud._sandClockMaterial.SetFloat("_Cutoff", 0.05f);
                House._hud._sandClockMaterialDown.SetFloat("_Cutoff", 0.95f);
            }
            Object.Destroy(HouseBuilder._doorsTransform.Find("door_right_" + room.ToString(World._culture)).gameObject);
            Object.Destroy(HouseBuilder._doorsTransform.Find("door_left_" + room.ToString(World._culture)).gameObject);
            Sounds.PlaySingleSound(World._hero._audioSource, Sounds.GetRandomAudio("door_open"));
            // An armed window sends the hero to the corridor behind a screen darkening instead of
            // refreshing the room view.
            if (House._houseDesc[room]._doorTransferTime > 0f)
            {
                World._console.AddLog("Hero opened the TRANSFER_DOOR in room " + room.ToString(World._culture) + ".");
                ScreenDarken.Run(ScreenDarken.Actions.GO_TO_CORRIDOR);
            }
            else
            {
                World._gameCamera.UpdateRoomsView();
                World._console.AddLog("Hero opened the DOOR in room " + room.ToString(World._culture) + ".");
            }
            return -1;
        }
        return room;
    }

    /// <summary>
    /// Closes an open door and reports whether anything changed. Resetting health to 0 makes the
    /// next OpenDoor call start a new attempt, and passing false for updateCameraView skips the
    /// view refresh.
    /// </summary>
    public static bool CloseDoor(int room, bool updateCameraView = true)
    {
        if (House._houseDesc[room]._doorOpened)
        {
            House._houseDesc[room]._doorOpened = false;
            House._houseDesc[room]._doorHealth = 0f;
            GameObject doorGameObject = HouseBuilder.CreateClosedDoor(House._houseDesc, room);
            AudioSource doorAudioSource = doorGameObject.AddComponent<AudioSource>();
            Sounds.PlaySingleSound(doorAudioSource, Sounds.GetRandomAudio("door_close"));
            if (updateCameraView)
            {
                World._gameCamera.UpdateRoomsView();
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// With the given probability, the room's own two doors are closed; otherwise doors one step
    /// further out along the floor path are chosen. Paths shorter than 4 entries fall back to the
    /// room's own doors. For a 5-entry path with the room at index 2, the doors of entries 1 and 4
    /// are tried; at index 0, the room's own left door and entry 2's door are tried.
    /// </summary>
    public static void CloseNearDoors(List<Room> houseDesc, int room, float probability)
    {
        if (Random.value <= probability)
        {
            CloseNeighbourDoors(houseDesc, room);
        }
        else
        {
            List<HouseBuilder.RoomPoint> floorPath = PathFinding.FindFloorPath(houseDesc, room);
            if (floorPath.Count >= 4)
            {
                float heroPosRoomX = World._hero._posX - houseDesc[World._hero._currentRoom]._x;
                int pathIndex = PathFinding.FindPathIndexByRoom(new HouseBuilder.RoomPoint(room, 0f), floorPath);
                if (pathIndex >= 2)
                {
                    int closeBeforeRoom = floorPath[pathIndex - 1].room;
                    // Precedence makes this three alternatives: the hero is in the door's room at
                    // least 0.8 from its left edge, in its left neighbour at least 0.8 from that
                    // room's right edge, or in neither room. Every close below uses this test,
                    // mirrored for right-side doors.
                    if (World._hero._currentRoom == closeBeforeRoom && heroPosRoomX >= 0.8f || (World._hero._currentRoom == houseDesc[closeBeforeRoom]._leftNeighbour && heroPosRoomX <= houseDesc[World._hero._currentRoom].Width() - 0.8f || (World._hero._currentRoom != closeBeforeRoom && World._hero._currentRoom != houseDesc[closeBeforeRoom]._leftNeighbour)))
                    {
                        CloseDoor(closeBeforeRoom);
                    }
                }
                else if (houseDesc[room]._leftNeighbour != -1)
                {
                    if (World._hero._currentRoom == room && heroPosRoomX >= 0.8f || (World._hero._currentRoom == houseDesc[room]._leftNeighbour && heroPosRoomX <= houseDesc[World._hero._currentRoom].Width() - 0.8f || (World._hero._currentRoom != room && World._hero._currentRoom != houseDesc[room]._leftNeighbour)))
                    {
                        CloseDoor(room);
                    }
                }
                if (pathIndex <= floorPath.Count - 3)
                {
                    int closeAfterRoom = floorPath[pathIndex + 2].room;
                    if (World._hero._currentRoom == closeAfterRoom && heroPosRoomX <= houseDesc[World._hero._currentRoom].Width() - 0.8f || (World._hero._currentRoom == houseDesc[closeAfterRoom]._rightNeighbour && heroPosRoomX >= 0.8f || (World._hero._currentRoom != closeAfterRoom && World._hero._currentRoom != houseDesc[closeAfterRoom]._rightNeighbour)))
                    {
                        CloseDoor(closeAfterRoom);
                    }
                }
                else if (houseDesc[room]._rightNeighbour != -1)
                {
                    if (World._hero._currentRoom == room && heroPosRoomX <= houseDesc[World._hero._currentRoom].Width() - 0.8f || (World._hero._currentRoom == houseDesc[room]._rightNeighbour && heroPosRoomX >= 0.8f || (World._hero._currentRoom != room && World._hero._currentRoom != houseDesc[room]._rightNeighbour)))
                    {
                        CloseDoor(houseDesc[room]._rightNeighbour);
                    }
                }
            }
            else
            {
                CloseNeighbourDoors(houseDesc, room);
            }
        }
    }

    /// <summary>
    /// Each existing side door of room is closed unless the hero is within 0.8 of it.
    /// </summary>
    private static void CloseNeighbourDoors(List<Room> houseDesc, int room)
    {
        float heroPosRoomX = World._hero._posX - House._houseDesc[World._hero._currentRoom]._x;
        if (houseDesc[room]._leftNeighbour != -1)
        {
            if (World._hero._currentRoom == room && heroPosRoomX >= 0.8f || (World._hero._currentRoom == houseDesc[room]._leftNeighbour && heroPosRoomX <= houseDesc[World._hero._currentRoom].Width() - 0.8f || (World._hero._currentRoom != room && World._hero._currentRoom != houseDesc[room]._leftNeighbour)))
            {
                CloseDoor(room);
            }
        }
        if (houseDesc[room]._rightNeighbour != -1)
        {
            if (World._hero._currentRoom == room && heroPosRoomX <= houseDesc[World._hero._currentRoom].Width() - 0.8f || (World._hero._currentRoom == houseDesc[room]._rightNeighbour && heroPosRoomX >= 0.8f || (World._hero._currentRoom != room && World._hero._currentRoom != houseDesc[room]._rightNeighbour)))
            {
                CloseDoor(houseDesc[room]._rightNeighbour);
            }
        }
    }

    /// <summary>
    /// Tries the hero's own room first. With only a left neighbour, the room's own door is tried;
    /// with only a right neighbour, that neighbour's door is tried; otherwise a coin flip picks
    /// which side goes first. The first success adds a door_closed phrase and returns.
    /// </summary>
    public static void CloseNearHeroDoors()
    {
        List<HouseBuilder.RoomPoint> floorPath = PathFinding.FindFloorPath(House._houseDesc, World._hero._currentRoom);
        float heroPosRoomX = World._hero._posX - House._houseDesc[World._hero._currentRoom]._x;
        if (floorPath.Count >= 2)
        {
            if (House._houseDesc[World._hero._currentRoom]._leftNeighbour != -1 && House._houseDesc[World._hero._currentRoom]._rightNeighbour == -1)
            {
                // Short-circuiting means CloseDoor, which has side effects, runs only after the
                // clearance check passes.
                if (heroPosRoomX >= 0.8f && CloseDoor(World._hero._currentRoom))
                {
                    TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "door_closed", 0f);
                    return;
                }
            }
            else if (House._houseDesc[World._hero._currentRoom]._rightNeighbour != -1 && House._houseDesc[World._hero._currentRoom]._leftNeighbour == -1)
            {
                if (heroPosRoomX <= House._houseDesc[World._hero._currentRoom].Width() - 0.8f && CloseDoor(House._houseDesc[World._hero._currentRoom]._rightNeighbour))
                {
                    TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "door_closed", 0f);
                    return;
                }
            }
            else
            {
                if (Random.value <= 0.5f)
                {
                    if (heroPosRoomX >= 0.8f && CloseDoor(World._hero._currentRoom))
                    {
                        TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "door_closed", 0f);
                        return;
                    }
                    else if (heroPosRoomX <= House._houseDesc[World._hero._currentRoom].Width() - 0.8f && CloseDoor(House._houseDesc[World._hero._currentRoom]._rightNeighbour))
                    {
                        TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "door_closed", 0f);
                        return;
                    }
                }
                else
                {
                    if (heroPosRoomX <= House._houseDesc[World._hero._currentRoom].Width() - 0.8f && CloseDoor(House._houseDesc[World._hero._currentRoom]._rightNeighbour))
                    {
                        TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "door_closed", 0f);
                        return;
                    }
                    else if (heroPosRoomX >= 0.8f && CloseDoor(World._hero._currentRoom))
                    {
                        TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "door_closed", 0f);
                        return;
                    }
                }
            }


            // This is reached only when no door of the hero's room was closed, including when
            // those doors were already shut. The earlier door is tried only at an offset of at
            // most 0.8, and the later one only at Width minus 0.8 or beyond. Both may close in one
            // call, each adding a phrase.
            if (floorPath.Count >= 3)
            {
                int heroPathIndex = PathFinding.FindPathIndexByRoom(new HouseBuilder.RoomPoint(World._hero._currentRoom, 0f), floorPath);
                if (heroPathIndex >= 2 && heroPosRoomX <= 0.8f && CloseDoor(floorPath[heroPathIndex - 1].room))
                {
                    TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "door_closed", 0f);
                }
                if (heroPathIndex <= floorPath.Count - 3 && heroPosRoomX >= House._houseDesc[World._hero._currentRoom].Width() - 0.8f && CloseDoor(floorPath[heroPathIndex + 2].room))
                {
                    TimeEvent.AddEvent(TimeEvent.EventTypes.PHRASE, "door_closed", 0f);
                }
            }
        }
    }
    #endregion
}
