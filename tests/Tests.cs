using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs a scene as the example builds it, with the card server stand-in behind the HTTP proxy setting.
public class Tests
{
	static readonly string server;

	static Tests()
	{
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		Scenes.Register();
		Proxy(server = CardServer.Start(0));
	}

	// The connection check's web request and WWW's HttpClient both follow it.
	static void Proxy(string address) => WebRequest.DefaultWebProxy = HttpClient.DefaultProxy = new WebProxy(address);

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

	// The one panel showing, then the code field.
	static string Shown(VRCode code) => new[] { code.pnlCode, code.pnlLoad, code.pnlStart }.Single(p => p.activeSelf).name + " " + code.txtCodeEntered.text;

	[Theory]
	[InlineData("fr-FR", "Activeer je kaart Activeren"), InlineData("de-DE", "Aktiviere deine Karte Aktivieren"), InlineData("en-GB", "Activate your card Activate")]
	public void OpensInThePhonesLanguageOnTheCodePanelOrWithAStoredCodeOnTheStartPanel(string culture, string texts)
	{
		VRCode code = Open("", culture);
		Assert.Equal(texts + " pnlCode ", code.txtCode.text + " " + code.txtActive.text + " " + Shown(code));
		Assert.Equal("pnlStart vbt2026", Shown(Open("vbt2026", culture)));
	}

	[Fact]
	public void TypingLowercasesTheCode()
	{
		VRCode code = Open();
		code.onTextChanged("VBT2026");
		Assert.Equal("pnlCode vbt2026", Shown(code));
	}

	[Fact]
	public void AnAcceptedCardIsStoredAndOpensTheStartPanel()
	{
		VRCode code = Open();
		code.onTextChanged("vbt2026");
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
		code.btnActiveClick();
		Engine.Frame();
		Assert.Equal("Dieser Kartencode ist nicht bekannt.", code.txtError.text);
		code.onTextChanged("abc2026");
		code.btnActiveClick();
		Assert.Equal("Dieser Code ist ungültig.", code.txtError.text);
		Proxy("http://127.0.0.1:9");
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
		Assert.True(code.gameObject.destroyed && Engine.Find<Birthday2Archery>() != null);
	}

	[Fact]
	public void ClearDataForgetsTheCodeAndShowsTheCodePanel()
	{
		VRCode code = Open("vbt2026");
		code.ClearData();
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

	static Birthday2Archery Begin()
	{
		var game = Load<Birthday2Archery>("Combined");
		game.Play();
		Scenes.Showing().btnClick();
		Engine.Frame();
		return game;
	}

	// The title's letters, then the word's, "_" for a hidden one; both rows are centred.
	static string Board(Birthday2Archery game)
	{
		Transform[] blocks = game.LetterBoard.transform.Cast<Transform>().ToArray();
		Assert.Equal(0, blocks.Sum(b => b.localPosition.x), 3);
		return string.Concat(blocks.Select(b => b.GetComponentInChildren<TextMesh>()).Select(t => t.gameObject.activeSelf ? t.text : "_"));
	}

	[Fact]
	public void PlayBuildsTheBoardAndSendsArrowsWhereThePlayerLooksAndBalloonsWithHiddenLetters()
	{
		Birthday2Archery game = Begin();
		Assert.Equal("HIEPHIEP_____", Board(game));
		Camera.main.transform.LookAt(new Vector3(8, 4, 10));
		Engine.Run(2);
		Vector3 gaze = Camera.main.transform.forward, flight = Engine.Live<Arrow>().Last().GetComponent<Rigidbody>().velocity;
		Assert.Equal(gaze.x / gaze.z, flight.x / flight.z, 3);
		Assert.All(Engine.Live<LetterBalloon>(), b => Assert.Contains(b.GetComponentInChildren<TextMesh>().text, "HOERA"));
	}

	[Fact]
	public void HittingEveryLetterWinsAndGoesOnToTheRollerCoaster()
	{
		Birthday2Archery game = Begin();
		for (int i = 0; i < 3000 && !game.winPopup.gameObject.activeSelf; i++)
		{
			Vector3 target = Engine.Live<LetterBalloon>().Select(b => b.transform.position).FirstOrDefault();
			float t = Vector3.Distance(target, game.arrowSpwanPoint.position) / game.speed;
			Camera.main.transform.forward = target + (2 * t + 5 * t * t) * Vector3.up - game.arrowSpwanPoint.position;
			Engine.Frame();
		}
		Assert.Equal("HIEPHIEPHOERA", Board(game));
		Assert.Contains(3, ScreenManager.Instance.unlockedScreens);
		Scenes.Showing().btnClick();
		Assert.True(game.RollerScreen.gameObject.activeSelf);
	}

	[Fact]
	public void PastMaxTimeTheGameIsLostAndRetryStartsAgainOnANewBoard()
	{
		Birthday2Archery game = Begin();
		Camera.main.transform.forward = new Vector3(1, 0, 0);
		Engine.Run(game.maxTime + 3);
		Assert.Same(game.losePopup, Scenes.Showing());
		Assert.Empty(Engine.Live<Arrow>());
		game.losePopup.btnSecondaryClick();
		Engine.Frame();
		Assert.Equal("HIEPHIEP_____", Board(game));
	}

	[Fact]
	public void AnArrowFacesItsFlightUntilItFallsOrHitsAndStops()
	{
		GameObject prefab = Load<Birthday2Archery>("Combined").arrowPrefab, falling = Object.Instantiate(prefab), hitting = Object.Instantiate(prefab);
		new GameObject("Target").AddComponent<SphereCollider>().transform.position = new Vector3(0, 0, 5);
		falling.GetComponent<Rigidbody>().velocity = new Vector3(3, 4, 0);
		hitting.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 20);
		Engine.Run(0.5f);
		Arrow arrow = falling.GetComponent<Arrow>();
		Assert.True(Vector3.Distance(arrow.body.forward, falling.GetComponent<Rigidbody>().velocity.normalized) < 0.1f);
		Assert.NotEqual(arrow.body.rotation, arrow.mesh.rotation);
		Vector3 stop = hitting.transform.position;
		Engine.Run(1.5f);
		Assert.Equal((true, false, stop), (falling.destroyed, hitting.destroyed, hitting.transform.position));
		Engine.Run(0.5f);
		Assert.True(hitting.destroyed);
	}

	[Fact]
	public void OpeningTheRollerScreenPutsTheCameraOnTheCart()
	{
		StartRoller ride = Load<StartRoller>("Combined");
		Vector3 pose = ride.MainCam.localPosition;
		ride.gameObject.SetActive(true);
		Assert.Equal(ride.CartCamHolder.position + pose, ride.MainCam.position);
		Assert.True(ride.RollerCoasterTrack.activeSelf);
	}

	[Fact]
	public void FontSizeFollowsThePixelsTheTextCoversWhileItsWorldSizeStays()
	{
		GameObject block = Object.Instantiate(Load<Birthday2Archery>("Combined").LetterBlockPrefab, new Vector3(0, 1.6f, 5), Quaternion.identity);
		TextMeshPixelPerfect crisp = block.GetComponentInChildren<TextMeshPixelPerfect>();
		TextMesh text = crisp.GetComponent<TextMesh>();
		Engine.Frame();
		Assert.Equal(106, text.fontSize); // 1080 px over 2 × 5 × tan 30° units, × √2 for the scale × 40 / 100
		block.transform.position = new Vector3(0, 1.6f, 10);
		crisp.GetComponent<Renderer>().enabled = false;
		Engine.Frame();
		Assert.Equal(106, text.fontSize);
		crisp.RegenerateFont();
		Assert.Equal((53, 4), (text.fontSize, Mathf.RoundToInt(text.fontSize * text.characterSize)));
		Camera.main.orthographic = true;
		crisp.RegenerateFont();
		Assert.Equal(61, text.fontSize);
		text.characterSize = 0.5f;
		crisp.ImportFontSize();
		Assert.Equal(30.5, text.fontSize * text.characterSize, 1);
	}
}
