/*
 * Coordinates a timeline's layers and keeps per-frame counters. UpdateFla resets the shared
 * OrderID and updates every child Layer at one time with sound off. Sort and SetSortingOrder hand
 * out descending sorting orders through a hierarchy, and Select hit-tests buttons. Update records
 * the peaks of the static counters, logs them on request, and zeroes them every frame.
 */
using UnityEngine;

public class Stage : MonoBehaviour
{
	public static int NSpriteModified;
	public static int NSymbolRendered;
	public static int NSymbolUpdated;
	public static int MaxNSpriteModified;
	public static int MaxNSymbolRendered;
	public static int MaxNSymbolUpdated;
	public static int NDuplicatedUpdate;
	public static int UpdateFrame;
	public bool ResetMaxStats;
	public bool LogStats;
	public static int OrderID;

	void Start()
	{
	}

	void Update()
	{
		UpdateFrame++;
		if (NSpriteModified > MaxNSpriteModified)
		{
			MaxNSpriteModified = NSpriteModified;
		}
		if (NSymbolRendered > MaxNSymbolRendered)
		{
			MaxNSymbolRendered = NSymbolRendered;
		}
		if (NSymbolUpdated > MaxNSymbolUpdated)
		{
			MaxNSymbolUpdated = NSymbolUpdated;
		}
		if (LogStats)
		{
			Debug.Log("NSpriteModified = " + NSpriteModified + " MaxNSpriteModified = " + MaxNSpriteModified);
			Debug.Log("NSymbolRendered = " + NSymbolRendered + " MaxNSymbolRendered = " + MaxNSymbolRendered);
			Debug.Log("NSymbolUpdated = " + NSymbolUpdated + " MaxNSymbolUpdated = " + MaxNSymbolUpdated);
			Debug.Log("NDuplicatedUpdate = " + NDuplicatedUpdate);
		}
		NSpriteModified = 0;
		NSymbolRendered = 0;
		NSymbolUpdated = 0;
		NDuplicatedUpdate = 0;
		// ResetMaxStats acts once, since it is cleared right after the peaks are cleared.
		if (ResetMaxStats)
		{
			MaxNSpriteModified = 0;
			MaxNSymbolRendered = 0;
			MaxNSymbolUpdated = 0;
			ResetMaxStats = false;
		}
	}

	private static bool Contains(Renderer renderer, Vector3 position)
	{
		// Tests x and y only, with min inclusive and max exclusive, so a point on the right or top
		// edge misses.
		return renderer.bounds.min.x <= position.x && position.x < renderer.bounds.max.x
			&& renderer.bounds.min.y <= position.y && position.y < renderer.bounds.max.y;
	}

	public ButtonScript Select(Vector3 position)
	{
		ButtonScript selected = null;
		// Returns the first enabled button, in GetComponentsInChildren order, that one of its
		// renderers contains, or null if none does; sprite renderers are checked only for buttons
		// with no mesh renderers.
		foreach (ButtonScript button in GetComponentsInChildren<ButtonScript>())
		{
			if (button.userInteractionDisabled)
			{
				continue;
			}
			MeshRenderer[] meshes = button.GetComponentsInChildren<MeshRenderer>();
			if (meshes.Length != 0)
			{
				foreach (MeshRenderer mesh in meshes)
				{
					if (Contains(mesh, position))
					{
						selected = button;
						break;
					}
				}
			}
			else
			{
				SpriteRenderer[] sprites = button.GetComponentsInChildren<SpriteRenderer>();
				foreach (SpriteRenderer sprite in sprites)
				{
					if (Contains(sprite, position))
					{
						selected = button;
						break;
					}
				}
			}
			if (selected != null)
			{
				break;
			}
		}
		return selected;
	}

	public static void SetSortingOrder(GameObject go, int idx)
	{
		Renderer renderer = go.GetComponent<Renderer>();
		if (renderer != null)
		{
			renderer.sortingOrder = idx;
		}
	}

	public static int Sort(GameObject go, int idx)
	{
		if (!go.activeInHierarchy)
		{
			return idx;
		}
		if (go.tag == "layersorter")
		{
			// An object with this tag must carry a LayerSorter, since the component is used
			// without a null check.
			idx = go.GetComponent<LayerSorter>().Sort(idx);
		}
		else
		{
			for (int i = 0; i < go.transform.childCount; i++)
			{
				Transform child = go.transform.GetChild(i);
				if (child.gameObject.activeInHierarchy)
				{
					// Only active children take an index, and each takes it before its own
					// descendants.
					SetSortingOrder(child.gameObject, idx--);
					idx = Sort(child.gameObject, idx);
				}
			}
		}
		return idx;
	}

	public void UpdateFla(float time)
	{
		// Frame.UpdateFla counts down from here, so the first sprite object updated gets order 0.
		OrderID = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			GameObject child = transform.GetChild(i).gameObject;
			Layer layer = child.GetComponent<Layer>();
			if (layer != null)
			{
				layer.UpdateFla(time, time, false, null, false, null);
			}
		}
	}
}
