// Stand-in for Unity's Standard Assets image effect GrayscaleEffect: a MonoBehaviour with nothing to
// draw (nothing is rendered here); the game only turns it on and off.
using UnityEngine;

public class GrayscaleEffect : MonoBehaviour { }
