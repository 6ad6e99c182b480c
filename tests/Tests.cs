/*
 * Runs xUnit tests that drive the scenes through the stub engine. The static constructor points
 * PlayerPrefs at a fresh temporary folder, registers the scenes, starts the local card server on a
 * free port and routes web requests through it as a proxy. Load wipes stored prefs, sets the UI
 * culture, loads a scene and runs one frame before each test presses buttons and runs frames.
 * Engine, prefs, proxy and culture are static and shared, so tests that swap the proxy put it back
 * afterwards.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using UnityEngine;
using Xunit;

public class Tests
{
	static readonly string server;

	static Tests()
	{
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		Scenes.Register();
		// With port 0 the system picks a free port, and Start returns the address it bound, which
		// then becomes the proxy for outgoing requests.
		Proxy(server = CardServer.Start(0));
	}

	/// <summary>
	/// Sets both proxy defaults: HttpClient's, which the stub WWW uses, and WebRequest's.
	/// </summary>
	static void Proxy(string address) => WebRequest.DefaultWebProxy = HttpClient.DefaultProxy = new WebProxy(address);

	/// <summary>
	/// DeleteAll comes first so a code stored by an earlier test is not read. An empty culture name
	/// gives the invariant culture. The extra Frame runs every Start before the test acts.
	/// </summary>
	static T Load<T>(string scene, string culture = "", string stored = "")
	{
		PlayerPrefs.DeleteAll();
		if (stored != "") PlayerPrefs.SetString("vrcode", stored);
		CultureInfo.CurrentUICulture = new CultureInfo(culture);
		Engine.LoadScene(scene);
		Engine.Frame();
		return Engine.Find<T>();
	}

	static VRCode Open(string stored = "", string culture = "") => Load<VRCode>("VRCode", culture, stored);

	/// <summary>
	/// Names the only active panel of the three and appends the entered text, for example "pnlStart
	/// vbt2026". Single throws when none or several are active, which fails the test.
	/// </summary>
	static string Shown(VRCode code) => new[] { code.pnlCode, code.pnlLoad, code.pnlStart }.Single(p => p.activeSelf).name + " " + code.txtCodeEntered.text;

	[Theory]
	[InlineData("fr-FR", "Activeer je kaart Activeren"), InlineData("de-DE", "Aktiviere deine Karte Aktivieren"), InlineData("en-GB", "Activate your card Activate")]
	public void OpensInThePhonesLanguageOnTheCodePanelOrWithAStoredCodeOnTheStartPanel(string culture, string texts)
	{
		VRCode code = Open("", culture);
		// For fr-FR the stub's systemLanguage parses "French", which SystemLanguage lacks, so it
		// is Unknown and the Dutch texts are the expected ones.
		Assert.Equal(texts + " pnlCode ", code.txtCode.text + " " + code.txtActive.text + " " + Shown(code));
		Assert.Equal("pnlStart vbt2026", Shown(Open("vbt2026", culture)));
	}

	[Fact]
	public void ATypedCodeIsLowercasedAndWhenAcceptedStoredAndTheStartPanelOpens()
	{
		VRCode code = Open();
		code.onTextChanged("VBT2026");
		Assert.Equal("pnlCode vbt2026", Shown(code));
		code.btnActiveClick();
		Assert.False(code.btnActivate.activeSelf);
		Engine.Frame();
		Assert.Contains("Anna", PlayerPrefs.GetString("data"));
		Assert.Equal("pnlStart vbt2026", Shown(code));
	}

	[Fact]
	public void ARefusedOrWrongCodeOrNoConnectionShowsItsErrorAndTheButton()
	{
		VRCode code = Open("", "de-DE");
		code.onTextChanged("vbt0000");
		// Nothing listens on port 9, so a request sent through this proxy fails to connect. The
		// real proxy is back before the frame runs.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");
		code.btnActiveClick();
		Proxy(server);
		Engine.Frame();
		Assert.True(code.btnActivate.activeSelf);
		code.btnActiveClick();
		Engine.Frame();
		Assert.Equal("Dieser Kartencode ist nicht bekannt.", code.txtError.text);
		code.onTextChanged("abc2026");
		code.btnActiveClick();
		Assert.Equal("Dieser Code ist ungültig.", code.txtError.text);
		Proxy("http://127.0.0.1:9");
		// The finally puts the server proxy back even if the click throws, so later tests still
		// reach the card server.
		try { code.btnActiveClick(); } finally { Proxy(server); }
		Assert.Equal("Zorg dat je een internet verbinding hebt.", code.txtError.text);
		Assert.True(code.btnActivate.activeSelf);
	}

	[Fact]
	public void StartLoadsTheCombinedSceneInPlaceOfThisOne()
	{
		VRCode code = Open("vbt2026");
		code.btnStartClick();
		Assert.True(code.txtLoadingScene.activeSelf);
		Engine.Frame();
		// The pending load runs at the start of this Frame: LoadScene dooms every root, including
		// the Canvas that holds VRCode, and sweeps them at once.
		Assert.True(code.gameObject.destroyed && Engine.Find<Birthday2Archery>() != null);
	}

	[Fact]
	public void ClearDataForgetsTheCodeAndShowsTheCodePanel()
	{
		VRCode code = Open("vbt2026");
		code.ClearData();
		// PlayerPrefs.DeleteAll removes only its own subfolder, so this asserts that ClearData
		// removed the whole folder. Later SetString calls rebuild the path through
		// Directory.CreateDirectory.
		Assert.False(Directory.Exists(Application.persistentDataPath));
		Assert.Equal("pnlCode ", Shown(code));
	}

	[Fact]
	public void ReplayAndBackMoveBetweenPanels()
	{
		VRCode code = Open();
		code.btnReplayClick();
		Assert.Equal("pnlStart ", Shown(code));
		code.btnBackToVrCode();
		Assert.Equal("pnlCode ", Shown(code));
	}

	/// <summary>
	/// Loads Combined, presses Play, dismisses the popup then showing with ok, and runs one frame.
	/// </summary>
	static Birthday2Archery Begin()
	{
		var game = Load<Birthday2Archery>("Combined");
		game.Play();
		Scenes.Showing().btnClick();
		Engine.Frame();
		return game;
	}

	// "_" for a hidden letter.
	static string Board(Birthday2Archery game)
	{
		Transform[] blocks = game.LetterBoard.transform.Cast<Transform>().ToArray();
		// The children's x positions must sum to 0 within three decimal places, which means the
		// row is centred on the board.
		Assert.Equal(0, blocks.Sum(b => b.localPosition.x), 3);
		// A letter counts as hidden when its TextMesh object is inactive. For example,
		// "HIEPHIEP_____" shows the eight letters of the title and hides the five of HOERA.
		return string.Concat(blocks.Select(b => b.GetComponentInChildren<TextMesh>()).Select(t => t.gameObject.activeSelf ? t.text : "_"));
	}

	[Fact]
	public void PlayBuildsTheBoardAndArrowsFlyingWhereThePlayerLooksRevealEveryLetterToWinAndStartTheRollerCoaster()
	{
		Birthday2Archery game = Begin();
		Assert.Equal("HIEPHIEP_____", Board(game));
		// Runs at most 3000 frames, 60 s at 0.02 s each, and stops early once LetterBoard is
		// inactive.
		for (int i = 0; i < 3000 && game.LetterBoard.activeSelf; i++)
		{
			// Aims at the first live balloon, or at the world origin when there is none, since
			// FirstOrDefault then gives a zero vector.
			Vector3 aim = Engine.Live<LetterBalloon>().Select(b => b.transform.position).FirstOrDefault() - game.arrowSpwanPoint.position;
			float t = aim.magnitude / game.speed;
			// t is the flight time at game.speed, and 5t² is close to the 4.9t² that gravity at
			// 9.81 pulls a body down in t seconds. Example: 12 m at speed 30 gives t = 0.4, so the
			// aim is lifted by 0.8 + 0.8 = 1.6.
			Camera.main.transform.forward = aim + (2 * t + 5 * t * t) * Vector3.up;
			Engine.Frame();
		}
		Assert.Equal("HIEPHIEPHOERA", Board(game));
		Assert.Contains(3, ScreenManager.Instance.unlockedScreens);
		// The camera's local position is taken before the ok click, so the check can tell that it
		// keeps this offset under the cart holder.
		Vector3 pose = Camera.main.transform.localPosition;
		Scenes.Showing().btnClick();
		StartRoller ride = game.RollerScreen.GetComponent<StartRoller>();
		Assert.Equal(ride.CartCamHolder.position + pose, Camera.main.transform.position);
		Assert.True(ride.RollerCoasterTrack.activeSelf);
	}

	[Fact]
	public void PastMaxTimeTheGameIsLostItsArrowsFallAwayAndRetryStartsAgainOnANewBoard()
	{
		Birthday2Archery game = Begin();
		Camera.main.transform.forward = new Vector3(1, 0, 0);
		// 60 + 3 s is 63 / 0.02 = 3150 frames.
		Engine.Run(game.maxTime + 3);
		Assert.Same(game.losePopup, Scenes.Showing());
		Assert.Empty(Engine.Live<Arrow>());
		game.losePopup.btnSecondaryClick();
		Engine.Frame();
		Assert.Equal("HIEPHIEP_____", Board(game));
	}

	[Fact]
	public void AnArrowFacesItsFlightSpinsAndWhereItHitsStopsForTwoSeconds()
	{
		// Instantiate copies the prefab out of the inactive Prefabs parent as a live root at the
		// origin.
		GameObject shot = Object.Instantiate(Load<Birthday2Archery>("Combined").arrowPrefab);
		// Collide needs the centres closer than the summed radii, 0.1 + 0.5 = 0.6 m.
		new GameObject("Target").AddComponent<SphereCollider>().transform.position = new Vector3(0, 1, 5);
		shot.GetComponent<Rigidbody>().velocity = new Vector3(0, 5, 20);
		Engine.Run(0.1f);
		Arrow arrow = shot.GetComponent<Arrow>();
		Assert.True(Vector3.Distance(arrow.body.forward, shot.GetComponent<Rigidbody>().velocity.normalized) < 0.05f);
		Assert.NotEqual(arrow.body.rotation, arrow.mesh.rotation);
		// The stop position is taken 0.5 s in. After 1.5 s more the arrow must be unmoved and
		// alive, and 0.5 s after that it must be destroyed.
		Engine.Run(0.4f);
		Vector3 stop = shot.transform.position;
		Engine.Run(1.5f);
		Assert.Equal((false, stop), (shot.destroyed, shot.transform.position));
		Engine.Run(0.5f);
		Assert.True(shot.destroyed);
	}

	[Fact]
	public void FontSizeFollowsThePixelsTheTextCoversWhileItsWorldSizeStays()
	{
		// Copies the whole LetterBlock, the parent of the prefab's TextMeshPixelPerfect, so the
		// copy is an active root and gets its Start on the next Frame.
		TextMeshPixelPerfect crisp = Object.Instantiate(Load<TextMeshPixelPerfect>("Combined").transform.parent.gameObject).GetComponentInChildren<TextMeshPixelPerfect>();
		TextMesh text = crisp.GetComponent<TextMesh>();
		crisp.transform.position = new Vector3(0, 1.6f, 5);
		Engine.Frame();
		// Trace: 2 · 5 · tan 30 ≈ 5.77 m spans 1080 px, about 187 px per metre. Then 187 × 1.414 ×
		// 0.4 ≈ 105.8, which rounds to 106.
		Assert.Equal((106, 4), (text.fontSize, Mathf.RoundToInt(text.fontSize * text.characterSize))); // 1080 / (2 * 5 * tan 30) * sqrt 2 * 0.4
		Camera.main.orthographic = true;
		crisp.RegenerateFont();
		// Orthographic size 5 makes 1080 / (2 · 5) = 108 px per metre, and 108 × 1.414 × 0.4 ≈
		// 61.1, which rounds to 61.
		Assert.Equal(61, text.fontSize);
		text.characterSize = 0.5f;
		crisp.ImportFontSize();
		// 30.5 is 61 × 0.5, checked to one decimal place.
		Assert.Equal(30.5, text.fontSize * text.characterSize, 1);
	}
}
