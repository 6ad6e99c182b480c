using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the scenes as the example builds them, with the card server stand-in behind the HTTP proxy setting.
static class Host
{
	public static readonly string server;

	static Host()
	{
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		Scenes.Register();
		Proxy(server = CardServer.Start(0));
	}

	// The connection check's web request and WWW's HttpClient both follow it.
	public static void Proxy(string address) => WebRequest.DefaultWebProxy = HttpClient.DefaultProxy = new WebProxy(address);

	public static T Load<T>(string scene, string culture = "", string stored = "")
	{
		PlayerPrefs.DeleteAll();
		if (stored != "") PlayerPrefs.SetString("vrcode", stored);
		CultureInfo.CurrentUICulture = new CultureInfo(culture);
		Engine.LoadScene(scene);
		Engine.Frame();
		return Engine.Find<T>();
	}
}

public class ActivationTests
{
	static VRCode Open(string stored = "", string culture = "") => Host.Load<VRCode>("VRCode", culture, stored);
	static GameObject[] Panels(VRCode code) => new[] { code.pnlCode, code.pnlLoad, code.pnlStart }.Where(p => p.activeSelf).ToArray();

	[Theory]
	[InlineData("fr-FR", "Activeer je kaart|Activeren|Bezig met laden...")]
	[InlineData("de-DE", "Aktiviere deine Karte|Aktivieren|Wird geladen...")]
	[InlineData("en-GB", "Activate your card|Activate|Loading...")]
	public void OpensInThePhonesLanguageOnTheCodePanelOrWithAStoredCodeOnTheStartPanel(string culture, string texts)
	{
		VRCode code = Open("", culture);
		Assert.Equal(texts, string.Join("|", code.txtCode.text, code.txtActive.text, code.txtLoading.text));
		Assert.Equal(new[] { code.pnlCode }, Panels(code));
		code = Open("vbt2026", culture);
		Assert.Equal(new[] { code.pnlStart }, Panels(code));
		Assert.Equal("vbt2026", code.txtCodeEntered.text);
	}

	[Fact]
	public void TypingLowercasesTheCode()
	{
		VRCode code = Open();
		code.onTextChanged("VBT2026");
		Assert.Equal("vbt2026", code.txtCodeEntered.text);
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
		Assert.Equal(new[] { code.pnlStart }, Panels(code));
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
		Host.Proxy("http://127.0.0.1:9");
		try { code.btnActiveClick(); } finally { Host.Proxy(Host.server); }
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
		Assert.True(code.gameObject.destroyed);
		Assert.NotNull(Engine.Find<Birthday2Archery>());
	}

	[Fact]
	public void ClearDataForgetsTheCodeAndShowsTheCodePanel()
	{
		VRCode code = Open("vbt2026");
		code.ClearData();
		Assert.False(Directory.Exists(Application.persistentDataPath));
		Assert.Equal("", code.txtCodeEntered.text);
		Assert.Equal(new[] { code.pnlCode }, Panels(code));
	}

	[Fact]
	public void ReplayAndBackMoveBetweenPanels()
	{
		VRCode code = Open();
		code.btnReplayClick();
		Assert.Equal(new[] { code.pnlStart }, Panels(code));
		code.btnBackToVrCode();
		Assert.Equal(new[] { code.pnlCode }, Panels(code));
	}
}
