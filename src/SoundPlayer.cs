/*
 * Plays music, pooled sound effects, and per-object effects named by animation frames. A static
 * accessor finds the scene's instance lazily. Pooled sources on this object are reused once
 * silent, with the music source held apart from them. Per-object sources are added to the target
 * object, tracked by that object, and destroyed by Update once they stop or their object is
 * inactive or gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SoundPlayer : MonoBehaviour
{
	public AudioClip music;
	public AudioClip[] audioClips;
	public bool checkClips;

	static SoundPlayer _soundPlayer;
	/// <summary>
	/// The instance is cached on first access; if none exists, FindObjectOfType returns null and
	/// the next access searches again.
	/// </summary>
	public static SoundPlayer soundPlayer
	{
		get
		{
			if (_soundPlayer == null)
			{
				_soundPlayer = FindObjectOfType<SoundPlayer>();
			}
			return _soundPlayer;
		}
	}

	/// <summary>
	/// Sources added to other objects by the frame-sound methods, keyed by that object; Update and
	/// DisableSoundEffectsForObject destroy them.
	/// </summary>
	Dictionary<GameObject, List<AudioSource>> sources = new Dictionary<GameObject, List<AudioSource>>();
	/// <summary>
	/// Sources added to this object and reused when not playing; the pool only grows and its
	/// sources are never destroyed.
	/// </summary>
	List<AudioSource> pooledSources = new List<AudioSource>();


	public void StopAllSounds(GameObject go)
	{
		var audioSources = go.GetComponents<AudioSource>();
		foreach (var source in audioSources)
		{
			source.Stop();
		}
	}

	#region Music

	AudioSource musicSource = null;

	/// <summary>
	/// Resumes the existing music source if there is one; otherwise starts the music clip looping
	/// on a pooled source at 0.8 volume.
	/// </summary>
	public void PlayMusic()
	{
		if (musicSource != null)
		{
			musicSource.UnPause();
		}
		else
		{
			musicSource = PlaySoundLoop(music, 0);
			musicSource.volume = 0.8f;
		}
	}

	public void StopMusic()
	{
		if (musicSource != null)
		{
			musicSource.Stop();
			musicSource = null;
		}
	}


	public void PauseMusic()
	{
		if (musicSource != null)
		{
			musicSource.Pause();
		}
	}

	public void ResumeMusic()
	{
		if (musicSource != null)
		{
			musicSource.UnPause();
		}
	}

	#endregion Music
	private void Start()
	{
		if (Profile.Get.Music)
			PlayMusic();
	}

	#region Common

	public void PlaySound(string name)
	{
		foreach (AudioClip clip in audioClips)
		{
			if (clip.name == name)
			{
				PlaySound(clip);
				break;
			}
		}
	}

	public AudioSource PlaySoundLoop(string name)
	{
		AudioSource source = null;
		bool found = false;
		foreach (AudioClip clip in audioClips)
		{
			if (clip.name == name)
			{
				source = PlaySoundLoop(clip, 0);
				found = true;
				break;
			}
		}
		if (!found)
		{
			Debug.LogErrorFormat("Cannot play loop sound [{0}]", name);
		}
		return source;
	}

	public void PlaySound(AudioClip clip)
	{
		PlaySound(clip, 0);
	}

	public void PlaySound(AudioClip clip, int delay)
	{
		if (Profile.Get.Sound)
		{
			AudioSource source = null;
			foreach (AudioSource s in pooledSources)
			{
				// A paused music source reports isPlaying as false, so it is excluded explicitly
				// to keep an effect from taking it over.
				if (!s.isPlaying && s != musicSource)
				{
					source = s;
					break;
				}
			}
			if (source == null)
			{
				source = gameObject.AddComponent<AudioSource>();
				pooledSources.Add(source);
			}
			source.PlayOneShot(clip);
		}
	}

	/// <summary>
	/// Unlike PlaySound, this ignores the profile's sound setting; the caller keeps the returned
	/// source and stops it through StopAudioSource.
	/// </summary>
	public AudioSource PlaySoundLoop(AudioClip clip, int delay)
	{
		AudioSource source = null;
		foreach (AudioSource s in pooledSources)
		{
			if (!s.isPlaying && s != musicSource)
			{
				source = s;
				break;
			}
		}
		if (source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			pooledSources.Add(source);
		}
		source.clip = clip;
		source.loop = true;
		source.Play();

		return source;
	}

	public void StopAudioSource(AudioSource audioSource)
	{
		// Resets loop and pitch so the source behaves as a plain source when the pool reuses it.
		audioSource.loop = false;
		audioSource.pitch = 1f;
		audioSource.Stop();
	}

	#endregion Common

	#region AS3

	void PlaySound(GameObject gameObject, string soundName, FLALoader loader, bool loop)
	{
		foreach (AudioClip clip in loader.soundEffects)
		{
			// A frame's sound name matches when it begins with the clip name plus ".wav"; for
			// example, clip "hit" matches "hit.wav" and anything that follows it.
			if (soundName.StartsWith(clip.name + ".wav"))
			{
				if (!sources.ContainsKey(gameObject))
				{
					sources.Add(gameObject, new List<AudioSource>());
				}
				AudioSource source = gameObject.AddComponent<AudioSource>();
				if (loop)
				{
					source.loop = true;
					source.clip = clip;
					source.Play();
				}
				else
				{
					source.PlayOneShot(clip);
				}
				sources[gameObject].Add(source);
				break;
			}
		}
	}

	public void PlaySoundRandom(GameObject gameObject, List<Frame> frames, FLALoader loader, bool loop)
	{

		// Integer Random.Range excludes the upper bound, giving an index from 0 to Count-1; an
		// empty list makes the indexer throw.
		int r = UnityEngine.Random.Range(0, frames.Count);
		string soundName = frames[r].soundName;
		PlaySound(gameObject, soundName, loader, loop);
	}

	public void PlaySounds(GameObject gameObject, List<Frame> frames, FLALoader loader, bool loop)
	{
		foreach (var item in frames)
		{
			PlaySound(gameObject, item.soundName, loader, loop);

		}
	}

	public void PlaySoundRandom(GameObject gameObject, List<InternalFrame> frames, FLALoader loader, bool loop)
	{
		int r = UnityEngine.Random.Range(0, frames.Count);
		string soundName = frames[r].soundName;
		PlaySound(gameObject, soundName, loader, loop);
	}

	public void DisableSoundEffectsForObject(GameObject go)
	{
		if (sources.ContainsKey(go))
		{
			var objectSources = sources[go];
			sources.Remove(go);
			foreach (var source in objectSources)
			{
				Destroy(source);
			}
		}
	}

	void Update()
	{
		// Removals are collected first because the dictionary and its lists cannot be changed
		// while they are being enumerated.
		List<GameObject> goToRemove = new List<GameObject>();
		foreach (GameObject go in sources.Keys)
		{
			List<AudioSource> toRemove = new List<AudioSource>();
			foreach (AudioSource source in sources[go])
			{
				// A destroyed object compares equal to null through Unity's overload, so its
				// sources are removed too.
				if (go == null || !go.activeInHierarchy || !source.enabled || !source.isPlaying)
				{
					toRemove.Add(source);
				}
			}
			while (toRemove.Count != 0)
			{
				AudioSource tr = toRemove[0];
				sources[go].Remove(toRemove[0]);
				Destroy(tr);
				toRemove.RemoveAt(0);
			}
			if (sources[go].Count == 0)
			{
				goToRemove.Add(go);
			}
		}
		while (goToRemove.Count != 0)
		{
			sources.Remove(goToRemove[0]);
			goToRemove.RemoveAt(0);
		}
	}

	#endregion AS3
}
