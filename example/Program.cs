// Plays Unity's part: builds the scenes, takes the player's actions, runs frames and prints the screen.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each builder only creates objects and assigns their fields. Engine.LoadScene runs it with its
/// building flag set, so no Awake or OnEnable fires until every field a behaviour reads has been
/// wired.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		Engine.AddScene("VRCode", BuildActivation);
		Engine.AddScene("Combined", BuildCombined);
	}

	/// <summary>
	/// A null parent leaves a root, which LoadScene wakes after the build and the next LoadScene
	/// destroys. Passing active false sets only activeSelf, yet children made under that object are
	/// also inactive in hierarchy.
	/// </summary>
	static GameObject Make(string name, GameObject parent = null, Vector3 at = default, bool active = true)
	{
		var o = new GameObject(name);
		o.transform.SetParent(parent?.transform, false);
		o.transform.localPosition = at;
		o.SetActive(active);
		return o;
	}

	static Text Label(string name, GameObject parent, bool active = true, string text = "")
	{
		Text label = Make(name, parent, default, active).AddComponent<Text>();
		label.text = text;
		return label;
	}

	static void BuildActivation()
	{
		GameObject canvas = Make("Canvas");
		var code = canvas.AddComponent<VRCode>();
		code.pnlCode = Make("pnlCode", canvas);
		code.txtCode = Label("Title", code.pnlCode);
		code.txtCardDesc = Label("Description", code.pnlCode);
		code.inputField = Make("InputField", code.pnlCode).AddComponent<InputField>();
		// One Text serves as both txtCodeEntered and the input field's textComponent, so the stub
		// InputField's text setter writes each value straight into txtCodeEntered.
		code.txtCodeEntered = code.inputField.textComponent = Label("Text", code.inputField.gameObject);
		// A button here is only a Label: the button field takes its GameObject and the caption
		// field takes its Text, so the caption prints with the button.
		code.btnActivate = (code.txtActive = Label("btnActivate", code.pnlCode)).gameObject;
		code.objtxtLoad = (code.txtLoading = Label("objtxtLoad", code.pnlCode, false)).gameObject;
		code.pnlStart = Make("pnlStart", canvas);
		code.btnstart = (code.txtStart = Label("btnstart", code.pnlStart)).gameObject;
		code.txtLoadingScene = Make("txtLoadingScene", code.pnlStart, active: false);
		code.pnlLoad = Make("pnlLoad", canvas);
		code.objError = (code.txtError = Label("objError", canvas, false)).gameObject;
	}

	static void BuildCombined()
	{
		GameObject camera = Make("Main Camera", null, new(0, 1.6f, 0));
		camera.AddComponent<Camera>();
		Make("ScreenManager").AddComponent<ScreenManager>();

		// Prefabs is inactive, so its templates get no Start, Update, physics or collisions,
		// because Engine lists only active objects. Instantiate copies a template out as a root,
		// and the copy's own activeSelf of true makes it live.
		GameObject prefabs = Make("Prefabs", active: false), arrow = Make("Arrow", prefabs), balloon = Make("Balloon", prefabs);
		arrow.AddComponent<Rigidbody>();
		arrow.AddComponent<SphereCollider>().radius = 0.1f;
		var shaft = arrow.AddComponent<Arrow>();
		shaft.body = Make("Body", arrow).transform;
		shaft.mesh = Make("Mesh", shaft.body.gameObject).transform;
		balloon.AddComponent<Rigidbody>().useGravity = false;
		balloon.AddComponent<SphereCollider>();
		balloon.AddComponent<LetterBalloon>();
		// It is a child because LetterBalloon.SetAlphabet reaches the letter through
		// GetComponentInChildren<TextMesh>.
		Make("Letter", balloon).AddComponent<TextMesh>();
		GameObject block = Make("LetterBlock", prefabs), letter = Make("Letter", block);
		letter.AddComponent<TextMesh>();
		letter.AddComponent<Renderer>();
		letter.AddComponent<TextMeshPixelPerfect>().fontSize = 40;

		GameObject archery = Make("Archery");
		var game = archery.AddComponent<Birthday2Archery>();
		game.ArcheryScreen = archery.AddComponent<GameScreen>();
		(game.arrowPrefab, game.balloonPrefab, game.LetterBlockPrefab, game.Title, game.Letters) = (arrow, balloon, block, "HIEP HIEP", "HOERA");
		(game.ArrowTimeInterval, game.BalloonTimeInterval, game.maxTime, game.speed) = (0.5f, 1.5f, 60, 30);
		game.PlayButton = Label("PlayButton", archery, true, "Play").gameObject;
		game.explanationPopup = Popup("ExplanationPopup", archery, "Shoot the balloons [ok]");
		game.winPopup = Popup("WinPopup", archery, "You won [ok]");
		game.losePopup = Popup("LosePopup", archery, "Time is up [ok] [retry]");
		game.LetterBoard = Make("LetterBoard", archery, new(0, 3, 8), false);
		game.arrowSpwanPoint = Make("ArrowSpawn", archery, new(0, 1.4f, 0.3f)).transform;
		game.balloonSpwanPoint_1 = Make("BalloonSpawn1", archery, new(-3, 0, 12)).transform;
		game.balloonSpwanPoint_2 = Make("BalloonSpawn2", archery, new(3, 0, 12)).transform;

		// This root starts inactive, so its StartRoller gets no Awake, Start or Update until
		// something activates it.
		GameObject roller = Make("Roller", active: false);
		game.RollerScreen = roller.AddComponent<GameScreen>();
		var ride = roller.AddComponent<StartRoller>();
		ride.MainCam = camera.transform;
		ride.CartCamHolder = Make("CartCamHolder", roller, new(0, 1.2f, 20)).transform;
		ride.RollerCoasterTrack = Make("RollerCoasterTrack", roller, active: false);
	}

	static Popup Popup(string name, GameObject parent, string text) => Label(name, parent, false, text).gameObject.AddComponent<Popup>();
	/// <summary>
	/// Returns the first Popup on an active object, in creation order. With none showing it is
	/// null, so the ok command throws inside the try and prints a cannot line.
	/// </summary>
	public static Popup Showing() => Engine.Live<Popup>().FirstOrDefault();
}

public static class Program
{
	public static void Main()
	{
		// The port comes from CARD_SERVER_PORT, or 8089 when it is unset; a non-numeric value
		// throws before any scene loads.
		CardServer.Start(int.Parse(Environment.GetEnvironmentVariable("CARD_SERVER_PORT") ?? "8089"));
		Scenes.Register();
		Engine.LoadScene("VRCode");
		// The first pass is a built-in wait 0. Run rounds 0 / 0.02 to no frames, so only the Frame
		// below runs and the opening screen prints before any input. A null from ReadLine ends the
		// loop.
		for (string line = "wait 0"; line != null; line = Console.ReadLine())
		{
			string[] words = line.Split(' ');
			float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
			// Both are looked up afresh on each line because a scene load destroys the old
			// objects. Either may be null, and a command that needs the missing one throws inside
			// the try.
			VRCode code = Engine.Find<VRCode>();
			Birthday2Archery game = Engine.Find<Birthday2Archery>();
			try
			{
				// Example: 'type VBT2026' passes the text after the five-character prefix. 'look 0
				// 1.6 10' turns the camera toward that world point. 'wait 2' runs 2 / 0.02 = 100
				// frames.
				Action act = words[0] switch {
					"type" => () => code.onTextChanged(line.Substring(5)), "activate" => code.btnActiveClick, "start" => code.btnStartClick,
					"clear" => code.ClearData, "replay" => code.btnReplayClick, "back" => code.btnBackToVrCode, "play" => game.Play,
					"ok" => Scenes.Showing().btnClick, "retry" => game.losePopup.btnSecondaryClick,
					"look" => () => Camera.main.transform.LookAt(new Vector3(Number(1), Number(2), Number(3))), "wait" => () => Engine.Run(Number(1)),
					_ => throw new ArgumentException("unknown action") };
				act();
			}
			catch (Exception e) { Console.WriteLine($"cannot {line}: {e.GetBaseException().Message}"); continue; }
			// Each command that did not throw is followed by one frame, so Update, physics and
			// routines react before the print. A failed command continues with no frame and no
			// print.
			Engine.Frame();
			foreach (GameObject o in Engine.objects.Where(o => o.activeInHierarchy))
				Console.WriteLine($"{Engine.PathOf(o)} {o.transform.position} {o.GetComponent<Text>()?.text ?? o.GetComponent<TextMesh>()?.text}");
			Console.WriteLine("--");
		}
	}
}
