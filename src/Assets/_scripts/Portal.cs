using UnityEngine;

// The portal's life is filled by the issue "Portals and enemies".
public class Portal : BehaviourBase {
	public enum States { GROW, BEFORE_OPEN, RESTORE };

	public States _state;
	public bool _visible;
	public float _growTime;
	public float _beforeOpenTime;
	public float _restoreTime;

	public void SwitchOnAppear() {
	}

	public void SwitchOnDisappear() {
	}
}
