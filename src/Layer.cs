/*
 * Runs one timeline layer. Its child objects are registered as sort elements, which LayerSorter
 * walks to assign sorting orders. Each UpdateFla call switches the layer's Frame components on or
 * off by time and collects the frames whose sounds should play.
 */
using UnityEngine;
using System.Collections.Generic;

public class Layer : MonoBehaviour
{
	private bool started;
	public bool guide;
	public bool mask;
	public MeshRenderer mr;
	public List<Layer.Elem> symbolInstances = new List<Layer.Elem>();
	public string layerMask = string.Empty;

	/// <summary>
	/// The copy is registered before it is reparented; its local position, scale and rotation are
	/// copied afterward because assigning a parent keeps the world transform.
	/// </summary>
	public GameObject Duplicate(GameObject go)
	{
		GameObject copy = Object.Instantiate<GameObject>(go);
		AddElem(copy);
		copy.transform.parent = transform;
		copy.transform.localPosition = go.transform.localPosition;
		copy.transform.localScale = go.transform.localScale;
		copy.transform.localRotation = go.transform.localRotation;
		return copy;
	}

	public void Start()
	{
		// UpdateFla may run before Unity calls Start, so this flag keeps the children from being
		// registered twice.
		if (started)
		{
			return;
		}
		started = true;
		for (int i = 0; i < transform.childCount; i++)
		{
			AddElem(transform.GetChild(i).gameObject);
		}
	}

	private void AddElem(GameObject go)
	{
		// Checks components in priority order and stores one Elem per object; an object with none
		// of these components is not tracked.
		LayerSorter sorter = go.GetComponent<LayerSorter>();
		if (sorter != null)
		{
			symbolInstances.Add(new Layer.Elem(sorter));
			return;
		}
		Fla.SymbolInstance instance = go.GetComponent<Fla.SymbolInstance>();
		if (instance != null)
		{
			symbolInstances.Add(new Layer.Elem(instance));
			return;
		}
		SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
		if (sprite != null)
		{
			symbolInstances.Add(new Layer.Elem(sprite));
			return;
		}
		MeshRenderer shape = go.GetComponent<MeshRenderer>();
		if (shape != null)
		{
			symbolInstances.Add(new Layer.Elem(shape));
		}
	}

	public void UpdateFla(float prevT, float time, bool soundEffectsEnabled, List<string> enabledSoundLayers, bool randomize, FLALoader loader)
	{
		if (!started)
		{
			Start();
		}
		Frame[] frames = GetComponents<Frame>();
		List<Frame> soundFrames = new List<Frame>();
		for (int i = 0; i < frames.Length; i++)
		{
			Frame frame = frames[i];
			if (guide)
			{
				frame.DectivateFla();
				continue;
			}
			if (soundEffectsEnabled && (enabledSoundLayers == null || enabledSoundLayers.Contains(gameObject.name)))
			{
				// A sound plays only when the frame's start lies in (prevT, time]; a null
				// enabledSoundLayers allows every layer.
				if (!string.IsNullOrEmpty(frame.soundName) && prevT < frame.index && frame.index <= time)
				{
					soundFrames.Add(frame);
				}
			}
			// Example: index 10 and duration 5 keep the frame active for 10 <= time < 15 and hand
			// it local times from 0 to just under 5.
			if (frame.index <= time && time < frame.index + frame.duration)
			{
				frame.ActivateFla();
				frame.UpdateFla(time - frame.index);
			}
			else
			{
				frame.DectivateFla();
			}
		}
		if (soundFrames.Count != 0)
		{
			if (randomize)
				SoundPlayer.soundPlayer.PlaySoundRandom(gameObject, soundFrames, loader, false);
			else
				SoundPlayer.soundPlayer.PlaySounds(gameObject, soundFrames, loader, false);
		}
	}

	public class Elem
	{
		public MeshRenderer vectorShape;
		public SpriteRenderer sprite;
		public Fla.SymbolInstance symbolInstance;
		public LayerSorter sorter;

		public Elem(Fla.SymbolInstance symbolInstance)
		{
			this.symbolInstance = symbolInstance;
		}

		public Elem(SpriteRenderer sprite)
		{
			this.sprite = sprite;
		}

		public Elem(LayerSorter sorter)
		{
			this.sorter = sorter;
		}

		public Elem(MeshRenderer vectorShape)
		{
			this.vectorShape = vectorShape;
		}
	}
}
