/*
 * Base Unity component that adds a public pause flag for derived behaviours.
 */
using UnityEngine;

public class BehaviourBase : MonoBehaviour {
	public bool _paused;
}
