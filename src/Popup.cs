using UnityEngine;
using System;

// Each of its buttons hides the popup and raises its event.
public class Popup : MonoBehaviour {

	public event Action OnClicked;
	public event Action OnSecondaryClicked;

	public void btnClick(){
		gameObject.SetActive(false);
		if(OnClicked != null) OnClicked();
	}

	public void btnSecondaryClick(){
		gameObject.SetActive(false);
		if(OnSecondaryClicked != null) OnSecondaryClicked();
	}
}
