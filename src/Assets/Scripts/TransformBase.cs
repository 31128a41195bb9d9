/*
 * Adds a cached transform, position components and horizontal facing to BehaviourBase's pause
 * flag.
 */
using UnityEngine;

public abstract class TransformBase : BehaviourBase {
	public Transform _transform;
	
	public float _posX;
	public float _posY;
	public float _posZ;
	public int _horDir; //1 - right, -1 - left
}
