/*
 * Keeps a TextMesh's on-screen text size fixed in pixels: it works out how many screen pixels one
 * world unit covers, from the camera and the object's scale. It then resizes the font by that
 * factor and shrinks characterSize to match, so the world size stays the same. Update does this
 * every frame while the text is visible.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class TextMeshPixelPerfect : MonoBehaviour
{

	TextMesh textMesh;
	public Camera mainCamera;
	/// <summary>
	/// This is the target size in screen pixels. ImportFontSize sets it from the mesh, for example
	/// fontSize 30 at characterSize 0.1 gives 30.
	/// </summary>
	public int fontSize;
	int prevfontSize;
	Renderer textRenderer;

	void Start ()
	{
		GetReferences ();
	}

	void GetReferences ()
	{
		if (textMesh == null) {
			textMesh = GetComponent<TextMesh> ();
		}
		if (mainCamera == null) {
			mainCamera = Camera.main;
		}
		if (textRenderer == null) {
			textRenderer = GetComponent<Renderer> ();
		}
	}

	public void ImportFontSize ()
	{
		// References are fetched again here, so these methods also work before Start has run.
		GetReferences ();
		fontSize = (int)(textMesh.fontSize * textMesh.characterSize / 0.1f);
		RefreshTextSize ();
	}

	public void RegenerateFont ()
	{
		GetReferences ();
		RefreshTextSize ();
	}

	void Update ()
	{
		if (textRenderer.isVisible) {
			RefreshTextSize ();
		}
	}

	void RefreshTextSize ()
	{
		// Example: with an orthographic size of 5 on a 1000-pixel screen, GetSize returns 100. A
		// scale of (1,1) has magnitude 1.414, so newSize is 141.4. With fontSize 20 the font
		// becomes round(28.28) = 28, and characterSize becomes about 0.0707.
		float newSize = ((Vector2)transform.lossyScale).magnitude * GetSize ();
		if (newSize != 0) {
			int newFontsize = Mathf.RoundToInt (fontSize * newSize / 100f);
			// The mesh is only rewritten when the rounded size changes, so small shifts in
			// distance cost nothing.
			if (prevfontSize != newFontsize) {
				textMesh.fontSize = newFontsize;
				textMesh.characterSize = 10 / newSize;
				prevfontSize = newFontsize;
			}
		}
	}

	public float GetSize ()
	{
		if (mainCamera.orthographic) {
			return Screen.height / (mainCamera.orthographicSize * 2);
		} else {
			return Screen.height / (2.0f * Vector3.Distance (mainCamera.transform.position, transform.position) * Mathf.Tan (mainCamera.fieldOfView * 0.5f * Mathf.Deg2Rad));
		}
	}
}
