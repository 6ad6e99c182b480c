using UnityEngine;

// Marks the root of a screen.
public class GameScreen : MonoBehaviour {
}
