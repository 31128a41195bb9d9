/*
 * Static mobile-button methods for setup, repair and use toggles, and drawing; every body is
 * empty.
 */
using UnityEngine;

public class UIControls {

	public static void Initialize () {
	
	}
	
	public static void ChangeRepairButton (bool showButton, int closedDoor = 0) {
		
	}
	
	public static void ChangeUseButton (bool showButton, Texture2D texture = null) {
		
	}
	
	public static void DrawMobileButtons () {
		
	}
}
