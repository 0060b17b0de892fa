/*
 * Animates one keyframe span of a layer. Layer.UpdateFla switches a Frame on while the time falls
 * inside its span and passes it the time relative to the frame's start. UpdateFla evaluates the
 * optional tween once, then gives sprite objects sorting orders from the shared Stage.OrderID
 * counter. For each symbol instance with transform animation enabled, it rebuilds the local
 * transform around the instance's transformation point, pushes tween alpha and tint into the
 * instance, and advances the nested symbol by its loop mode.
 */
using UnityEngine;

public class Frame : MonoBehaviour
{

	[SerializeField]
	public int index;
	[SerializeField]
	public int duration;
	[SerializeField]
	public string name = string.Empty;
	[SerializeField]
	public Tween tween;
	[SerializeField]
	public string soundName = string.Empty;

	public GameObject[] objects;
	public float ALPHA;

	private float prevTime = -1f;

	/// <summary>
	/// The objects array must be non-null because its Length is read; each call copies it into an
	/// array one slot longer.
	/// </summary>
	public void AddObject(GameObject obj)
	{
		obj.transform.parent = transform;
		GameObject[] grown = new GameObject[objects.Length + 1];
		objects.CopyTo(grown, 0);
		grown[objects.Length] = obj;
		objects = grown;
	}

	/// <summary>
	/// Objects whose SymbolInstance component is disabled are left as they are, and null slots are
	/// skipped.
	/// </summary>
	public void ActivateFla()
	{
		foreach (GameObject obj in objects)
		{
			if (obj != null)
			{
				Fla.SymbolInstance instance = obj.GetComponent<Fla.SymbolInstance>();
				if (instance == null || instance.enabled)
				{
					obj.SetActive(true);
				}
			}
		}
	}

	public void DectivateFla()
	{
		foreach (GameObject obj in objects)
		{
			if (obj != null)
			{
				obj.SetActive(false);
			}
		}
	}

	public void UpdateFla(float time)
	{
		prevTime = time;
		Vector3 tweenPosition = Vector3.zero;
		float tweenRotation = 0f;
		Vector3 tweenScale = Vector3.one;
		float tweenAlpha = 1f;
		if (tween != null && tween.IsValid())
		{
			tweenPosition = tween.EvalPosition(time);
			tweenScale = tween.EvalScale(time);
			tweenRotation = tween.EvalRotation(time);
			tweenAlpha = tween.EvalAlpha(time);
		}
		ALPHA = tweenAlpha;

		// Walks the objects from last to first, so the last entry gets the highest sorting order;
		// because Stage.UpdateFla starts the counter at 0, the orders run 0, -1, -2 and so on.
		for (int i = 0; i < objects.Length; i++)
		{
			GameObject obj = objects[objects.Length - i - 1];
			if (obj == null)
			{
				continue;
			}

			SpriteRenderer sprite = obj.GetComponent<SpriteRenderer>();
			if (sprite != null)
			{
				sprite.sortingOrder = Stage.OrderID;
				Stage.OrderID--;
			}

			float instanceTime = time;
			Fla.SymbolInstance instance = obj.GetComponent<Fla.SymbolInstance>();
			if (instance == null || instance.disableTransformAnim)
			{
				continue;
			}

			Vector3 position = instance.initPosition;
			Quaternion rotation = instance.initRotation;
			Vector3 scale = instance.initScale;
			Matrix4x4 initTransform = Matrix4x4.Rotate(rotation) * Matrix4x4.Scale(scale);
			// With no tween, the pivot-centered matrix below gives back exactly initPosition,
			// because this shift cancels the one added back by rotating and scaling about
			// transformationPoint.
			Vector3 pivotShift = instance.transformationPoint - initTransform.MultiplyVector(instance.transformationPoint);
			position -= pivotShift;
			if (tween != null && tween.IsValid())
			{
				scale = tweenScale;
				rotation = Quaternion.Euler(0f, 0f, tweenRotation);
				position += tweenPosition;
			}

			Matrix4x4 rotationScale = Matrix4x4.Rotate(rotation) * Matrix4x4.Scale(scale);
			Matrix4x4 matrix = Matrix4x4.Translate(-instance.transformationPoint);
			matrix = rotationScale * matrix;
			matrix = Matrix4x4.Translate(instance.transformationPoint) * matrix;
			matrix = Matrix4x4.Translate(position) * matrix;

			Fla.TextInstance text = instance.GetComponent<Fla.TextInstance>();
			if (text != null)
			{
				Vector3 textOffset = new Vector3(text.left, text.top, 0f);
				if (text.alignment == "right")
				{
					textOffset.x = 0f;
				}
				// Multiplying on the right applies the text offset in the instance's local space,
				// before rotation and scale.
				matrix = matrix * Matrix4x4.TRS(textOffset, Quaternion.identity, Vector3.one);
			}

			if (!instance.disablePositionAnim)
			{
				obj.transform.localPosition = (Vector3)matrix.GetColumn(3);
			}
			obj.transform.localRotation = matrix.rotation;
			obj.transform.localScale = matrix.lossyScale;

			if (tween != null && tween.IsValid())
			{
				if (tween.IsAlphaValid() && instance.instanceColor.w != tweenAlpha)
				{
					instance.instanceColor.w = tweenAlpha;
					instance.lastFrame = -1f;
				}
				if (tween.TintIsValid())
				{
					instance.tintColor = tween.EvalTint(time);
					instance.lastFrame = -1f;
				}
			}

			if (instance.loop == Fla.Loop.SingleFrame)
			{
				instanceTime = instance.firstFrame;
			}
			else if (instance.loop == Fla.Loop.PlayOne)
			{
				instanceTime = instance.firstFrame + time;
			}
			else if (instance.loop == Fla.Loop.Loop && instance.symbol != null)
			{
				// Example: firstFrame 3, time 10 and symbol length 8 give 13 % 8 = 5; with a null
				// symbol the frame-relative time is used unchanged.
				instanceTime = (instance.firstFrame + time) % instance.symbol.GetLength();
			}
			instance.UpdateFla(instanceTime);
		}
	}

	void Start()
	{
	}

	void Update()
	{
	}

}
