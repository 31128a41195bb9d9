/*
 * Holds lightning alpha sequences loaded from settings and logs a lightning request for a room
 * while no fear-eye object exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Lightning {

	public static List<List<float>> _lightnings;

	public static void Initialize () {

		Dictionary<string, string> textValues = new Dictionary<string, string>();
		if (World.ReadSettings("poltergeists/lightnings", textValues)) {
			// Each settings value becomes one sequence of integers scaled by 8/255, so 32 gives
			// about 1.0. If the settings cannot be read, the list is left as it was.
			_lightnings = new List<List<float>>();
			foreach (var textValue in textValues) {
				int[] alphas = Parsing.StringToIntArray(textValue.Value);
				List<float> alphasF = new List<float>();
				for (int i = 0; i < alphas.Length; ++i) {
					float alpha = alphas[i] * 8.0f / 255.0f;
					alphasF.Add(alpha);
				}
				_lightnings.Add(alphasF);
			}
		}

	} // Initialize()

	public static bool Run (int room, bool cameraFly = false, bool checkDistance = true) {
		if (checkDistance && room == World._hero._currentRoom) cameraFly = false; // no distance to fly: the hero is in that room

		// While a fear-eye object exists this returns false and logs nothing. Otherwise it picks a
		// sequence number from 1 to the list count, logs it with the room and fly flag, and
		// returns true.
		if (EnemyCommon._fearEyeObject == null)
		{
			int lightningNumber = UnityEngine.Random.Range(1, _lightnings.Count + 1);
			World._console.AddLog("lightning " + lightningNumber.ToString(World._culture) + " " + room.ToString(World._culture) + " " + cameraFly.ToString(World._culture), true);
			return true;
		}
		return false;

	} // Run()

} // Lightning
