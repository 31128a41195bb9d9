/*
 * Loads per-room configuration from the rooms settings file into a static table keyed by room
 * sign. It later adds light definitions from a second file into the same entries.
 * ReadRoomsSettings must run first, because it creates _roomSignProperties, which
 * ReadLightProperties walks and GetRoomProperties reads. XmlTagString turns each sign into a key
 * prefix, and most values are read through World.GetSetting with a shared droom_ key as its second
 * argument. Poltergeist chances are also published into House._animatedPoltergeistProbability as
 * fractions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class RoomCommon
{
    /// <summary>
    /// Stages start at 1 so a stage number read from settings casts directly; for example "3"
    /// becomes HIGH.
    /// </summary>
    public enum Stages
    {
        LOW = 1,
        MEDIUM,
        HIGH,
        FULL
    };

    public struct InteriorObject
    {
        public string selectionPrefab;
        public float startX;
        public float endX;
        public string hideType;
        public Stages stage;
    }

    public struct Poltergeist
    {
        public string name;
        public float startX;
        public float endX;
        public Stages stage;
        public int probability;
    }

    /// <summary>
    /// Because this is a struct, a copy taken from _roomSignProperties must be written back after
    /// its value fields change. Its lists and dictionaries are shared by reference.
    /// </summary>
    public struct Properties
    {
        public bool empty;
        public int lightCount;
        public List<RoomLightStruct> lights;
        public Dictionary<string, InteriorObject> hidePlaces;
        public Poltergeist poltergeist;
        public Dictionary<Stages, float> interiorTime;
        public Dictionary<Stages, float> interiorProbability;
        public float clockX;
        public float clockZ;
    }

    public struct RoomLightStruct
    {
        public float range;
        public float intensity;
        public Color color;
        public string shadow;
    }

    /// <summary>
    /// Keyed by the short sign such as "b1", not by the settings prefix, and null until
    /// ReadRoomsSettings runs.
    /// </summary>
    public static Dictionary<string, Properties> _roomSignProperties;

    public static void ReadRoomsSettings()
    {
        Dictionary<string, string> settings = new Dictionary<string, string>();
        World.ReadSettings("rooms/rooms", settings);

        // Each sign must end in the single character that XmlTagString splits off, so "ub3" maps
        // to the prefix "ubroom3".
        string[] roomSigns = { "b1", "b2", "b3", "b4", "b5", "b6", "b7", "s1", "s2", "s3", "s4", "s5", "s6", "s7", "s8", "ub1", "ub2", "ub3", "ub4", "us1", "us2", "us3", "us4" };

        _roomSignProperties = new Dictionary<string, Properties>();

        // Recreated on every load, so chances registered by an earlier load are dropped.
        House._animatedPoltergeistProbability = new Dictionary<string, float>();

        foreach (string sign in roomSigns)
        {
            string xmlTag = XmlTagString(sign);
            Properties roomProperties = new Properties();
            roomProperties.interiorTime = new Dictionary<Stages, float>();
            // The time stored under LOW is rolled from the medium-stage bounds and the one under
            // MEDIUM from the high-stage bounds, so each entry is keyed by the stage being left.
            // The roll happens once per load; bounds of 30 and 60 give one fixed value between
            // them.
            float min = Convert.ToSingle(World.GetSetting(settings, xmlTag + "_stage_medium_time_min", "droom_stage_medium_time_min"), World._culture);
            float max = Convert.ToSingle(World.GetSetting(settings, xmlTag + "_stage_medium_time_max", "droom_stage_medium_time_max"), World._culture);
            roomProperties.interiorTime.Add(Stages.LOW, UnityEngine.Random.Range(min, max));
            min = Convert.ToSingle(World.GetSetting(settings, xmlTag + "_stage_high_time_min", "droom_stage_high_time_min"), World._culture);
            max = Convert.ToSingle(World.GetSetting(settings, xmlTag + "_stage_high_time_max", "droom_stage_high_time_max"), World._culture);
            roomProperties.interiorTime.Add(Stages.MEDIUM, UnityEngine.Random.Range(min, max));
            roomProperties.interiorProbability = new Dictionary<Stages, float>();
            // Settings hold percentages, so 25 becomes 0.25.
            roomProperties.interiorProbability.Add(Stages.LOW, Convert.ToSingle(World.GetSetting(settings, xmlTag + "_stage_medium_probability", "droom_stage_medium_probability"), World._culture) / 100f);
            roomProperties.interiorProbability.Add(Stages.MEDIUM, Convert.ToSingle(World.GetSetting(settings, xmlTag + "_stage_high_probability", "droom_stage_high_probability"), World._culture) / 100f);
            roomProperties.empty = Convert.ToBoolean(World.GetSetting(settings, xmlTag + "_empty", "droom_empty"), World._culture);
            roomProperties.hidePlaces = new Dictionary<string, InteriorObject>();
            string hidePlaceName = string.Empty;
            int hideNumber = 1;
            // Hide places are numbered from 1 and read until the first missing name, so hide1 and
            // hide3 without hide2 yield only hide1. The remaining keys of a found place are read
            // by indexer and throw if absent. A repeated name overwrites the earlier entry.
            while (settings.TryGetValue(xmlTag + "_hide" + hideNumber + "_name", out hidePlaceName) == true)
            {
                InteriorObject hidePlace = new InteriorObject();
                hidePlace.startX = Convert.ToSingle(settings[xmlTag + "_hide" + hideNumber + "_start_x"], World._culture);
                hidePlace.endX = Convert.ToSingle(settings[xmlTag + "_hide" + hideNumber + "_end_x"], World._culture);
                hidePlace.hideType = settings[xmlTag + "_hide" + hideNumber + "_type"];
                hidePlace.stage = (Stages)Convert.ToInt32(settings[xmlTag + "_hide" + hideNumber + "_stage"], World._culture);
                hidePlace.selectionPrefab = settings[xmlTag + "_hide" + hideNumber + "_selection_prefab"];
                roomProperties.hidePlaces[hidePlaceName] = hidePlace;
                hideNumber++;
            }
            roomProperties.poltergeist = new Poltergeist();
            string poltergeistName = string.Empty;
            // This runs before TryGetValue because a failed lookup sets the out variable to null.
            // A room without a poltergeist therefore keeps an empty name.
            roomProperties.poltergeist.name = poltergeistName;
            if (settings.TryGetValue(xmlTag + "_poltergeist_name", out poltergeistName) == true)
            {
                roomProperties.poltergeist.name = poltergeistName;
                roomProperties.poltergeist.probability = Convert.ToInt32(settings[xmlTag + "_poltergeist_probability"], World._culture);
                roomProperties.poltergeist.startX = Convert.ToSingle(settings[xmlTag + "_poltergeist_start_x"], World._culture);
                roomProperties.poltergeist.endX = Convert.ToSingle(settings[xmlTag + "_poltergeist_end_x"], World._culture);
                roomProperties.poltergeist.stage = (Stages)Convert.ToInt32(settings[xmlTag + "_poltergeist_stage"], World._culture);
                // The chance is keyed by name, so a name shared by two rooms keeps the chance of
                // the later sign in roomSigns.
                House._animatedPoltergeistProbability[poltergeistName] = roomProperties.poltergeist.probability / 100f;
            }
            roomProperties.clockX = Convert.ToSingle(World.GetSetting(settings, xmlTag + "_clock_x", "droom_clock_x"), World._culture);
            roomProperties.clockZ = Convert.ToSingle(World.GetSetting(settings, xmlTag + "_clock_z", "droom_clock_z"), World._culture);
            _roomSignProperties[sign] = roomProperties;
        }
    }

    /// <summary>
    /// Maps a house room index to its interior sign. The result is a struct copy, so edits to its
    /// value fields do not reach the table.
    /// </summary>
    public static Properties GetRoomProperties(int room)
    {
        return _roomSignProperties[House._houseDesc[room]._interiorSign];
    }

    public static void ReadLightProperties(string lightSettingsFile)
    {
        Dictionary<string, string> settings = new Dictionary<string, string>();
        World.ReadSettings("rooms/" + lightSettingsFile, settings);

        // Entries are reassigned inside the loop, so the loop walks keys by index instead of
        // enumerating the dictionary.
        for (int i = 0; i < _roomSignProperties.Count; i++)
        {
            string xmlTag = XmlTagString(_roomSignProperties.Keys.ElementAt(i));
            Properties roomProperties = _roomSignProperties[_roomSignProperties.Keys.ElementAt(i)];
            // A fresh list is built on each call, so loading another light file replaces the
            // lights rather than appending to them. A count of 0 leaves the list empty.
            roomProperties.lights = new List<RoomLightStruct>();
            roomProperties.lightCount = Convert.ToInt32(World.GetSetting(settings, xmlTag + "_light_count", "droom_light_count"), World._culture);
            for (int j = 1; j <= roomProperties.lightCount; j++)
            {
                RoomLightStruct roomLightStruct = new RoomLightStruct();
                string tmp = World.GetSetting(settings, xmlTag + "_light" + j.ToString(World._culture) + "_range", "droom_light_range");
                roomLightStruct.range = Convert.ToSingle(tmp, World._culture);
                tmp = World.GetSetting(settings, xmlTag + "_light" + j.ToString(World._culture) + "_color", "droom_light_color");
                roomLightStruct.color = Parsing.StringToColor(tmp);
                tmp = World.GetSetting(settings, xmlTag + "_light" + j.ToString(World._culture) + "_intensity", "droom_light_intensity");
                roomLightStruct.intensity = Convert.ToSingle(tmp, World._culture);
                roomLightStruct.shadow = World.GetSetting(settings, xmlTag + "_light" + j.ToString(World._culture) + "_shadow_type", "droom_light_shadow_type");
                roomProperties.lights.Add(roomLightStruct);
            }
            // Writes the modified struct copy back; without this step the new lights would be
            // lost.
            _roomSignProperties[_roomSignProperties.Keys.ElementAt(i)] = roomProperties;
        }
    }

    /// <summary>
    /// Inserts "room" before the last character, so "s8" gives "sroom8". An empty sign would make
    /// the index -1 and throw.
    /// </summary>
    private static string XmlTagString(string sign)
    {
        return sign.Insert(sign.Length - 1, "room");
    }
}
