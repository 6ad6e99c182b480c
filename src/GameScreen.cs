using UnityEngine;

/// <summary>
/// Marks the root of one screen of the game.
/// </summary>
public class GameScreen : MonoBehaviour {
}
