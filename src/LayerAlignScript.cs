/*
 * Fits the camera to the screen and moves or stretches marked objects toward the screen edges.
 * AlignAll sets the orthographic size and measures how far the loader sits from the viewport's
 * top-left corner. It then passes that offset, plus a horizontal stretch, to every
 * LayerAlignScript, including inactive ones.
 */
using UnityEngine;

public class LayerAlignScript : MonoBehaviour
{
	public static Vector3 offset = Vector3.zero;

	public bool strechHorizontal;
	public LayerAlignScript.VerticalAlign verticalAlign = LayerAlignScript.VerticalAlign.DoNotAlign;
	public LayerAlignScript.HorizontalAlign horizontalAlign = LayerAlignScript.HorizontalAlign.DoNotAlign;

	public static void AlignAll()
	{
		// These corners span twice the viewport on each axis, so the width-to-height ratio still
		// equals the screen's aspect.
		Vector3 lowerCorner = Camera.main.ViewportToScreenPoint(new Vector3(-1f, -1f, -1f));
		Vector3 upperCorner = Camera.main.ViewportToScreenPoint(new Vector3(1f, 1f, 1f));
		float screenWidth = Mathf.Abs(lowerCorner.x - upperCorner.x);
		float screenHeight = Mathf.Abs(lowerCorner.y - upperCorner.y);
		float screenAspect = screenWidth / screenHeight;
		float designWidth = 750f;
		float designHeight = 1334f;
		float designAspect = designWidth / designHeight;
		if (screenAspect < designAspect)
		{
			// Example: a screen with half the design aspect gives ratio 2, which doubles the size;
			// screens at or wider than the design aspect get a fixed size.
			float ratio = designAspect / screenAspect;
			Camera.main.orthographicSize = 568f * ratio * 0.035f * 0.5f;
		}
		else
		{
			Camera.main.orthographicSize = 9.94f;
		}

		// A FLALoader must exist, since its transform is read without a null check.
		FLALoader loader = Object.FindObjectOfType<FLALoader>();
		Vector3 topLeft = Camera.main.ViewportToWorldPoint(new Vector3(0f, 1f, 0f));
		offset = loader.transform.position - topLeft;
		Vector3 stretch = new Vector3(offset.x / 640f, 0f, 0f);
		if (offset.y > 0f)
		{
			// Example: a y of 50 becomes 20 and is then negated to -20; a negative y skips the
			// clamp and only changes sign.
			offset.y = Mathf.Clamp(offset.y - 30f, 0f, float.MaxValue);
		}
		offset.y *= -1f;

		LayerAlignScript[] scripts = Resources.FindObjectsOfTypeAll<LayerAlignScript>();
		foreach (LayerAlignScript script in scripts)
		{
			script.Align(offset, stretch);
		}
	}

	private Vector3 GetOffsetScale()
	{
		Vector3 scale = Vector3.zero;
		if (verticalAlign == LayerAlignScript.VerticalAlign.Top)
		{
			scale.y = 1f;
		}
		if (verticalAlign == LayerAlignScript.VerticalAlign.Botton)
		{
			scale.y = -1f;
		}
		if (horizontalAlign == LayerAlignScript.HorizontalAlign.Left)
		{
			scale.x = -1f;
		}
		if (horizontalAlign == LayerAlignScript.HorizontalAlign.Right)
		{
			scale.x = 1f;
		}
		return scale;
	}

	private Vector3 GetStretchScale(Vector3 stretch)
	{
		// Starting from one means any earlier localScale is discarded; example: a stretch.x of 0.1
		// gives an x scale of 1.2.
		Vector3 scale = Vector3.one;
		if (strechHorizontal)
		{
			scale.x = scale.x + 2f * stretch.x;
		}
		return scale;
	}

	public void Align(Vector3 offset, Vector3 stretch)
	{
		// Adds to the current position, so each call shifts the object again; DoNotAlign gives a
		// factor of 0 and leaves that axis in place.
		transform.position += Vector3.Scale(offset, GetOffsetScale());
		transform.localScale = GetStretchScale(stretch);
	}

	public enum HorizontalAlign
	{
		Left = 0,
		DoNotAlign = 1,
		Right = 2,
	}

	public enum VerticalAlign
	{
		Top = 0,
		DoNotAlign = 1,
		Botton = 2,
	}
}
