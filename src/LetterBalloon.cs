using UnityEngine;

// Carries a hidden letter; a hit reveals it.
public class LetterBalloon : MonoBehaviour {

	Slot slot;

	public void SetAlphabet(Slot alphabet){
		slot = alphabet;
		GetComponentInChildren<TextMesh>().text = alphabet.letter.ToString();
	}

	void OnCollisionEnter(Collision collision) {
		Birthday2Archery.Instance.AddLetter(slot);
		Destroy(gameObject);
	}
}
