/*
 * Chooses XML strings for the phone's language, fills the UI labels from them and reads the server
 * URL. It then shows either the code panel or the start panel, depending on whether an activation
 * code is saved. Activation first checks that a web page can be fetched and that the code has the
 * right prefix. It then posts the code to the server, parses the JSON reply and saves the code and
 * the reply. Starting loads the "Combined" scene asynchronously. strURL, errorInvalidCode and
 * phoneLanguage are set in Start, which must run before any activation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SimpleJSON;
using UnityEngine.SceneManagement;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Linq;

public class VRCode : MonoBehaviour {

	public GameObject pnlCode;
	public GameObject pnlLoad;
	public GameObject pnlStart;
	public GameObject objError;
	public GameObject btnstart;
	public GameObject txtLoadingScene;
	public GameObject btnActivate;
	public GameObject objtxtLoad;
	public Text txtCode;
	public Text txtActive;
	public Text txtStart;
	public Text txtLoading;
	public Text txtCardDesc;
	public Text txtCodeEntered;
	public InputField inputField;
	string strURL;
	public Slider sldProgress;
	public Text txtError;
	string errorInvalidCode;
	string phoneLanguage = string.Empty;
	XmlNode rootNode;
    private AsyncOperation async;

    void Start()
    {
        OneSignal.Init("YOUR_ONESIGNAL_APP_ID", "YOUR_GOOGLE_PROJECT_NUMBER", HandleNotification);

        // Dutch is the default asset, so languages other than German and English also get
        // phoneLanguage "nl".
        TextAsset textAsset = (TextAsset)Resources.Load("nl_strings");

        if (Application.systemLanguage.ToString() == "German")
        {
            textAsset = (TextAsset)Resources.Load("de_strings");
            phoneLanguage = "de";

        }
        else if (Application.systemLanguage.ToString() == "English")
        {
            textAsset = (TextAsset)Resources.Load("en_strings");
            phoneLanguage = "en";
        }
        else if (Application.systemLanguage.ToString() == "Dutch")
        {

            textAsset = (TextAsset)Resources.Load("nl_strings");
            phoneLanguage = "nl";
        }
        else
        {
            phoneLanguage = "nl";
        }

        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.LoadXml(textAsset.text);

        // LoadDataFromXML reads the children of this first node, so rootNode must be set before
        // that call.
        rootNode = xmlDocument.FirstChild;

        LoadDataFromXML();

        inputField.text = PlayerPrefs.GetString("vrcode");

        // If the "vrcode" key is missing, PlayerPrefs returns an empty string, so a fresh install
        // lands on the code panel.
        if (PlayerPrefs.GetString("vrcode") == null || PlayerPrefs.GetString("vrcode") == string.Empty)
        {
            showHide("code");
        }
        else if (PlayerPrefs.GetString("vrcode") != null || PlayerPrefs.GetString("vrcode") != string.Empty)
        {
            showHide("start");
        }
    }

    private static void HandleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
    {
    }
    public void ClearData()
    {
        // All prefs are cleared, and the persistent data folder is deleted recursively with any
        // error ignored. The UI then goes back to the code entry state.
        PlayerPrefs.DeleteAll();
        DirectoryInfo dataFolder = new DirectoryInfo(Application.persistentDataPath);

        try
        {
            dataFolder.Delete(true);
        }
        catch { }

        inputField.text = string.Empty;
        pnlStart.SetActive(false);
        pnlCode.SetActive(true);
        objtxtLoad.SetActive(false);
        btnActivate.SetActive(true);
    }

	public void btnActiveClick() {
		// An empty result means the request threw or returned a non-2xx status. The marker text
		// must appear within the first 80 characters that GetHtmlFromUri reads.
		string html = GetHtmlFromUri("http://google.com");
		if(html == string.Empty) {
			objError.SetActive(true);
			txtError.text = "Zorg dat je een internet verbinding hebt.";
		} else if(!html.Contains("schema.org/WebPage")) {
			objError.SetActive(true);
			txtError.text = "Oeps er ging iets mis.";
		} else if(!txtCodeEntered.text.StartsWith("vbt")) {
			objError.SetActive(true);
			txtError.text = errorInvalidCode;
		}else {
			// Hiding the button blocks a second submit. A failure shows it again.
			btnActivate.SetActive(false);
			objtxtLoad.SetActive(true);
			StartCoroutine(checkCode());
		}
	}

	IEnumerator checkCode() {
		WWWForm form = new WWWForm();
		form.AddField("api_id", "YOUR_API_ID");
		form.AddField("api_secret", "YOUR_API_SECRET");
		form.AddField("vrcard_id", txtCodeEntered.text);
		
		// The reply language follows the phoneLanguage chosen in Start.
		form.AddField("lang", phoneLanguage);
		
		WWW w = new WWW(strURL, form);
		yield return w;
		// On a network error only the loader and the button are restored, and no error text is
		// shown.
		if (!string.IsNullOrEmpty(w.error)) {
			print(w.error);
			objtxtLoad.SetActive(false);
			btnActivate.SetActive(true);
		}
		else {
		 ParseJsonData(w.text);
		}
		
	}

	void ParseJsonData(string jsonData) {
		print (jsonData);
		var json = JSON.Parse(jsonData);
		if(json["success"].Value.Equals("1")) {
			// Saving the code means the next Start skips the code panel. The raw reply is kept
			// under "data".
			PlayerPrefs.SetString("vrcode", txtCodeEntered.text);
			PlayerPrefs.SetString("data", jsonData);
			objError.SetActive(false);
			showHide("start");
		} else {
			objError.SetActive(true);
			// The server's "msg" field is shown as the error text.
			txtError.text = json["msg"].Value;
			objtxtLoad.SetActive(false);
			btnActivate.SetActive(true);
		}
	}

	public void btnStartClick() {
		btnstart.SetActive(false);
		txtLoadingScene.SetActive(true);
		
		StartCoroutine(load());
	}

	public void onTextChanged(string fldText) {
		inputField.text = fldText.ToLower();
	}
	
	
	// load the level
	IEnumerator load()
	{
        // When the load completes, the start button and loading text are reset and all panels are
        // hidden.
        async = SceneManager.LoadSceneAsync("Combined");
        async.allowSceneActivation = true;
        yield return async;
        if ((async != null) && (async.isDone))
        {
            print("done");
            btnstart.SetActive(true);
            txtLoadingScene.SetActive(false);
            hideAll();
        }
    }

    public void ActivateScene()
    {
        async.allowSceneActivation = true;
        hideAll();
    }

    public void btnReplayClick() {
		hideAll();
		showHide("start");
	}

	public void hideAll() {
		pnlCode.SetActive(false);
		pnlLoad.SetActive(false);
		pnlStart.SetActive(false);
	}

	public void btnBackToVrCode() {
		showHide("code");
	}

	/// <summary>
	/// All three panels are hidden first. An unknown name leaves them all hidden.
	/// </summary>
	void showHide(string pnlname) {
		pnlCode.SetActive(false);
		pnlLoad.SetActive(false);
		pnlStart.SetActive(false);

		switch(pnlname) {
		case "code":
			pnlCode.SetActive(true);
			break;
		case "load":
			pnlLoad.SetActive(true);
			break;
		case "start":
			pnlStart.SetActive(true);
			break;
		}
	}

	public string GetHtmlFromUri(string resource)
	{
		string html = string.Empty;
		HttpWebRequest req = (HttpWebRequest)WebRequest.Create(resource);
		try  
		{
			using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
			{
				// Status codes from 200 to 298 count as success.
				bool isSuccess = (int)resp.StatusCode < 299 && (int)resp.StatusCode >= 200;
				if (isSuccess)
				{
					using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
					{
						//We are limiting the array to 80 so we don't have
						//to parse the entire html document
						char[] cs = new char[80];
						// At most 80 characters are read. The string is still built from all 80
						// array slots, including any left unfilled.
						reader.Read(cs, 0, cs.Length);
						foreach(char ch in cs)
						{
							html +=ch;
						}
					}
				}
			}
		}
		catch {
			return string.Empty;
		}
		return html;
	}

	void LoadDataFromXML() {
		// Element names not listed here are ignored. A missing element leaves its label or field
		// unchanged.
		foreach(XmlNode node in rootNode.ChildNodes) {
			switch (node.LocalName) {
			case "server_url":
				strURL = node.InnerText;
				break;
			case "start_title":
				txtCode.text = node.InnerText;
				break;
			case "btn_active":
				txtActive.text = node.InnerText;
				break;
			case "loading":
				txtLoading.text = node.InnerText;
				break;
			case "card_desc":
				txtCardDesc.text = node.InnerText;
				break;
			case "btn_start":
				txtStart.text = node.InnerText;
				break;
			case "error_invaid_code":
				errorInvalidCode = node.InnerText;
				break;
			}
		}
	}
}
