/*
 * Assigns sorting orders downward from a starting index, depth first, through nested symbol
 * instances and their layers, with each method returning the next unused index. When sortEnabled
 * is set, LateUpdate starts at 30000 from objectToSort or, if there is none, from this object's
 * own SymbolInstance.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LayerSorter : MonoBehaviour
{
	public GameObject objectToSort;
	public bool sortEnabled;

	public void Awake()
	{
	}

	public virtual int Sort(int idx)
	{
		// Each child takes idx before its descendants; example: idx 10 with child A holding B
		// gives A 10 and B 9, and returns 8.
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			Stage.SetSortingOrder(child.gameObject, idx--);
			idx = Stage.Sort(child.gameObject, idx);
		}
		return idx;
	}

	private void LateUpdate()
	{
		if (!sortEnabled)
		{
			return;
		}
		if (objectToSort != null)
		{
			SortSymbolInstance(objectToSort.GetComponent<Fla.SymbolInstance>(), 30000);
		}
		else
		{
			SortSymbolInstance(GetComponent<Fla.SymbolInstance>(), 30000);
		}
	}

	protected int SortLayer(GameObject go, int idx)
	{
		// Inactive objects use up no indices.
		if (!go.activeInHierarchy)
		{
			return idx;
		}
		Layer layer = go.GetComponent<Layer>();
		if (layer != null)
		{
			if (layer.mr != null)
			{
				layer.mr.sortingOrder = idx--;
			}
			// Elements are ordered in list order after the layer's own mesh; each Elem has only
			// one field set, so only one branch applies.
			foreach (Layer.Elem elem in layer.symbolInstances)
			{
				if (elem == null)
				{
					continue;
				}
				if (elem.sorter != null && elem.sorter.gameObject.activeInHierarchy)
				{
					idx = elem.sorter.Sort(idx);
				}
				if (elem.symbolInstance != null && elem.symbolInstance.gameObject.activeInHierarchy)
				{
					idx = SortSymbolInstance(elem.symbolInstance, idx);
				}
				if (elem.vectorShape != null && elem.vectorShape.gameObject.activeInHierarchy)
				{
					elem.vectorShape.sortingOrder = idx--;
				}
				if (elem.sprite != null && elem.sprite.gameObject.activeInHierarchy)
				{
					elem.sprite.sortingOrder = idx--;
				}
			}
		}
		else if (go.GetComponent<Renderer>() != null)
		{
			go.GetComponent<Renderer>().sortingOrder = idx--;
		}
		return idx;
	}

	public int SortSymbolInstance(Fla.SymbolInstance instance, int idx)
	{
		if (instance != null && instance.gameObject.activeInHierarchy)
		{
			// The instance's renderer takes idx before its child layers, so it is drawn above
			// them.
			if (instance.renderer != null)
			{
				instance.renderer.sortingOrder = idx--;
			}
			for (int i = 0; i < instance.transform.childCount; i++)
			{
				idx = SortLayer(instance.transform.GetChild(i).gameObject, idx);
			}
		}
		return idx;
	}
}
