using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
	static Birthday2Archery Begin()
	{
		Birthday2Archery game = Host.Load<Birthday2Archery>("Combined");
		game.Play();
		Scenes.Showing().btnClick();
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
		Engine.Frame();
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
		GameObject prefab = Host.Load<Birthday2Archery>("Combined").arrowPrefab;
		new GameObject("Target").AddComponent<SphereCollider>().transform.position = new Vector3(0, 1, 5);
		GameObject falling = Object.Instantiate(prefab, Vector3.up, Quaternion.identity), hitting = Object.Instantiate(prefab, Vector3.up, Quaternion.identity);
		falling.GetComponent<Rigidbody>().velocity = new Vector3(3, 4, 0);
		hitting.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 20);
		Engine.Run(0.5f);
		Arrow arrow = falling.GetComponent<Arrow>();
		Assert.True(Vector3.Distance(arrow.body.forward, falling.GetComponent<Rigidbody>().velocity.normalized) < 0.1f);
		Assert.NotEqual(arrow.body.rotation, arrow.mesh.rotation);
		Vector3 stop = hitting.transform.position;
		Engine.Run(1.5f);
		Assert.True(falling.destroyed);
		Assert.Equal(stop, hitting.transform.position);
		Assert.False(hitting.destroyed);
		Engine.Run(0.5f);
		Assert.True(hitting.destroyed);
	}

	[Fact]
	public void OpeningTheRollerScreenPutsTheCameraOnTheCart()
	{
		StartRoller ride = Host.Load<StartRoller>("Combined");
		Vector3 pose = ride.MainCam.localPosition;
		ride.gameObject.SetActive(true);
		Assert.Equal(ride.CartCamHolder.position + pose, ride.MainCam.position);
		Assert.True(ride.RollerCoasterTrack.activeSelf);
	}

	[Fact]
	public void FontSizeFollowsThePixelsTheTextCoversWhileItsWorldSizeStays()
	{
		GameObject block = Object.Instantiate(Host.Load<Birthday2Archery>("Combined").LetterBlockPrefab, new Vector3(0, 1.6f, 5), Quaternion.identity);
		TextMesh text = block.GetComponentInChildren<TextMesh>();
		TextMeshPixelPerfect crisp = block.GetComponentInChildren<TextMeshPixelPerfect>();
		// 1080 px over 2 × 5 × tan 30° units, times √2 for the scale and 40 / 100.
		Engine.Frame();
		Assert.Equal(106, text.fontSize);
		Camera.main.fieldOfView = 30;
		block.GetComponentInChildren<Renderer>().enabled = false;
		Engine.Frame();
		Assert.Equal(106, text.fontSize);
		crisp.RegenerateFont();
		Assert.Equal(228, text.fontSize);
		Assert.Equal(4, text.fontSize * text.characterSize, 1);
		Camera.main.orthographic = true;
		crisp.RegenerateFont();
		Assert.Equal(61, text.fontSize);
		text.characterSize = 0.5f;
		crisp.ImportFontSize();
		Assert.Equal(30.5, text.fontSize * text.characterSize, 1);
	}
}
