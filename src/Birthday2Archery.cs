/*
 * Runs a timed archery round that starts when the explanation popup is clicked. Two coroutines
 * then keep spawning arrows fired along the camera's view and rising balloons that carry letters
 * not yet found. AddLetter reveals the matching hidden letter block for each letter passed to it.
 * Finding every letter of Letters before maxTime wins and unlocks screen 3. Otherwise the lose
 * popup offers a retry or an exit to the roller screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Birthday2Archery : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake, so it holds the most recently awakened instance.
	/// </summary>
	public static Birthday2Archery Instance;
	public GameObject arrowPrefab;
	public GameObject balloonPrefab;
	public Transform arrowSpwanPoint;

	public Transform balloonSpwanPoint_1;
	public Transform balloonSpwanPoint_2;

	public float ArrowTimeInterval;
	public float BalloonTimeInterval;


	public int numHeartsToWin;

	private bool timerEnabled = false; 
	private float timeElapsed = 0f;
	public float maxTime;
	public float speed = 20f;

	public GameObject PlayButton;

	private int NumHits = 0;

	private bool isShooting = false; 

	public Popup explanationPopup;
	public Popup winPopup;
	public Popup losePopup;

	public GameObject LetterBoard;
	public string Title;
	public string Letters;
	public GameObject LetterBlockPrefab;
	public float letterDistance = 1f;

	/// <summary>
	/// Maps each remaining letter slot to its hidden text object, which AddLetter switches on.
	/// </summary>
	private Dictionary<Slot, GameObject> letterBlocks;
	private List<Slot> characters;
	public ExitLevel exitLevel;

	// Use this for initialization
	void Awake () {
		Instance = this;
		explanationPopup.OnClicked += BeginGame;
		winPopup.OnClicked += OnGameEnd;
		losePopup.OnClicked += OnGameEnd;
		losePopup.OnSecondaryClicked += BeginGame;
	}

	// Past maxTime the game is lost.
	void Update () {
		if(!timerEnabled)return;
		timeElapsed += Time.deltaTime;
		// ShowEndScreen clears timerEnabled, so the loss is reported only once.
		if(timeElapsed > maxTime){
			ShowEndScreen(false);
		}
	}

	void ShowEndScreen(bool isWon){

		timerEnabled = false;
		// Clearing isShooting stops both spawning coroutines when their current wait ends.
		isShooting = false;

		this.LetterBoard.SetActive(false);

		if(isWon){
			winPopup.gameObject.SetActive(true);
			ScreenManager.Instance.UnlockScreen(3); 	
		}else{
			losePopup.gameObject.SetActive(true);
		}
	}

	public GameScreen ArcheryScreen;
	public GameScreen RollerScreen;
	void OnGameEnd(){
		ArcheryScreen.gameObject.SetActive(false);
		RollerScreen.gameObject.SetActive(true);
	}

	public void Play(){
		PlayButton.SetActive(false);
		explanationPopup.gameObject.SetActive(true);
	}

	public void AddLetter(Slot alphabet){
		NumHits++;

		// A letter counts only while its slot is still in characters; any other letter changes
		// nothing but NumHits.
		if(characters.Contains(alphabet)){
			characters.Remove(alphabet);
			letterBlocks[alphabet].SetActive(true);

			if(characters.Count==0){
				ShowEndScreen(true);
			}

		}
	}

	void BeginGame(){
		timerEnabled = true;
		timeElapsed = 0;
		isShooting = true;
		NumHits = 0;

		letterBlocks = new Dictionary<Slot, GameObject>();
		characters = new List<Slot>();

		char[] titleChars = Title.ToCharArray();
		char[] letters = Letters.ToCharArray();

		// Blocks from an earlier round are removed first, so a retry rebuilds the board from
		// scratch.
		foreach(Transform child in this.LetterBoard.transform){
			Destroy(child.gameObject);
		}
		for(int i = 0; i< titleChars.Length; i++){
			if(titleChars[i] != ' '){
				GameObject letterBlock = GameObject.Instantiate(LetterBlockPrefab);
				letterBlock.transform.parent = this.LetterBoard.transform;
				// Centers the row: with 5 characters and letterDistance 1, index 0 sits at x = -2
				// and index 4 at x = 2, and spaces leave gaps.
				letterBlock.transform.localPosition = new Vector3(letterDistance*(i-(titleChars.Length-1)*0.5f), 2, 0);

				TextMesh blockText = letterBlock.GetComponentInChildren<TextMesh>();
				blockText.text = titleChars[i].ToString();
			}
		}
		for(int i = 0; i< letters.Length; i++){
			if(letters[i] != ' '){
				GameObject letterBlock = GameObject.Instantiate(LetterBlockPrefab);
				letterBlock.transform.parent = this.LetterBoard.transform;
				letterBlock.transform.localPosition = new Vector3(letterDistance*(i-(letters.Length-1)*0.5f), 0, 0);

				TextMesh blockText = letterBlock.GetComponentInChildren<TextMesh>();
				blockText.text = letters[i].ToString();
				// The letter text starts hidden until AddLetter reveals it.
				blockText.gameObject.SetActive(false);

				Slot c = new Slot(letters[i]);
				characters.Add(c);
				letterBlocks[c] = blockText.gameObject;

			}
		}
		this.LetterBoard.SetActive(true);
		StartCoroutine(Shoot());
		StartCoroutine(ReleaseBalloons());
	}

	IEnumerator Shoot(){
		while(isShooting){
			GameObject arrow = Instantiate(arrowPrefab, arrowSpwanPoint.position, arrowSpwanPoint.rotation);
			// Aims at a point far along the camera's forward ray, then launches the arrow that way
			// at speed.
			arrow.transform.LookAt(Camera.main.transform.position+10000*Camera.main.transform.forward);
			arrow.GetComponent<Rigidbody>().velocity = speed*arrow.transform.forward;

			yield return new WaitForSeconds(ArrowTimeInterval);
		}
	}

	IEnumerator ReleaseBalloons(){
		while(isShooting){
			// Random.value places the balloon anywhere on the segment between the two spawn
			// points.
			Vector3 spawnPoint = Vector3.Lerp(balloonSpwanPoint_1.position, balloonSpwanPoint_2.position, Random.value);
			GameObject balloon = Instantiate(balloonPrefab, spawnPoint, Quaternion.identity);
			balloon.GetComponent<Rigidbody>().velocity = 2*Vector3.up;
			// The letter is drawn at random from those still unfound; the upper bound of Range is
			// exclusive.
			balloon.GetComponent<LetterBalloon>().SetAlphabet(characters[Random.Range(0, characters.Count)]); 
			yield return new WaitForSeconds(BalloonTimeInterval);
		}
	}

}
