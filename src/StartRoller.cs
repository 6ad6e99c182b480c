using UnityEngine;

/// <summary>
/// Moves the main camera onto the cart and shows the track when this component is enabled.
/// </summary>
public class StartRoller : MonoBehaviour {

	public Transform MainCam;
	public Transform CartCamHolder;
	public GameObject RollerCoasterTrack;

	void OnEnable () {
		// Passing false keeps the camera's local offsets, so it takes its pose from the holder.
		MainCam.SetParent(CartCamHolder,false);
		RollerCoasterTrack.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
