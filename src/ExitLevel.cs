using UnityEngine;

/// <summary>
/// Marks the exit of a level.
/// </summary>
public class ExitLevel : MonoBehaviour {
}
