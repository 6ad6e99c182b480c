// Stand-in for Unity's UI and scene loading: the members this project calls.
namespace UnityEngine.UI
{
	public class Text : Component { public string text = ""; }
	public class Slider : Component { }

	public class InputField : Component
	{
		public Text textComponent;
		string value = "";
		public string text { get => value; set { this.value = value; if (textComponent != null) textComponent.text = value; } }
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// Loads at the next frame.
		public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.pending = new AsyncOperation { scene = sceneName };
	}
}
