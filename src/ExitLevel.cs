using UnityEngine;

// Marks the exit of a level.
public class ExitLevel : MonoBehaviour {
}
