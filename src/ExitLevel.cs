/*
 * An empty behaviour: it declares no fields and no methods for Engine to call.
 */
using UnityEngine;

public class ExitLevel : MonoBehaviour {
}
