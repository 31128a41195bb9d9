using UnityEngine;
using System.Collections.Generic;

// The portals' rules are filled by the issue "Portals and enemies".
public class PortalCommon {
	public static List<Portal> _portalScripts = new List<Portal>();
	public static string[] _portalsSettingsFiles = new string[0];
	public static int _portalsCountAtOnce;
	public static Transform _portalsTransform;

	public static void ReadPortalSettings() {
	}

	public static int GetActivePortalsCount() {
		return 0;
	}

	public static int GetActivePortalInRoom(int room) {
		return -1;
	}

	public static int GetActivePortalInNeighbourRooms(int room) {
		return -1;
	}

	public static void CheckPortalsInRoom(int room) {
	}
}
