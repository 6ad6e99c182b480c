using UnityEngine;

/// <summary>
/// A rising balloon that carries one hidden letter. An arrow that hits it reveals that letter.
/// </summary>
public class LetterBalloon : MonoBehaviour {

	Slot slot;

	public void SetAlphabet(Slot alphabet){
		slot = alphabet;
		GetComponentInChildren<TextMesh>().text = alphabet.letter.ToString();
	}

	void OnCollisionEnter(Collision collision) {
		if(collision.gameObject.GetComponent<Arrow>() == null) return;
		Birthday2Archery.Instance.AddLetter(slot);
		Destroy(gameObject);
	}
}
