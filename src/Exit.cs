/*
 * Animates a level exit. Enable unlocks it (a sound plus symbol frame 1) and starts particles, and
 * Disable relocks it (frame 0) and hides the live particles. While particles are enabled, Update
 * spins the exit and spawns one particle every particleTime seconds. It reuses an inactive pooled
 * particle first and duplicates exitParticle only when none is free. Each particle flies along the
 * exit's up direction at the moment it spawned and shrinks until its life runs out.
 */
using UnityEngine;
using System.Collections.Generic;


[RequireComponent(typeof(Fla.SymbolInstance))]
[RequireComponent(typeof(CircleCollider2D))]
public class Exit : MonoBehaviour
{
	public Fla.SymbolInstance exitParticle;

	float particleTimer;
	public float particleTime = 0.3f;
	bool particlesEnabled;

	[HideInInspector]
	public Fla.SymbolInstance symbolInstance;


	List<Particle> particles = new List<Particle>();

	void Awake()
	{
		symbolInstance = gameObject.GetComponent<Fla.SymbolInstance>();
		symbolInstance.MakeLocal();

		symbolInstance.SetShapePrimitive("Layer_1", 0, InternalInstance.PrimitiveType.Sphere);
		symbolInstance.SetShapePrimitive("Layer_2", 0, InternalInstance.PrimitiveType.Sphere);

		symbolInstance.SetShapePrimitive("keret", 0, InternalInstance.PrimitiveType.Sphere);
		symbolInstance.SetShapePrimitive("keret", 1, InternalInstance.PrimitiveType.Sphere);
	}

	void Start ()
	{
		// The template itself stays hidden and far off-screen, and only its duplicates are ever
		// shown as particles.
		exitParticle.gameObject.SetActive (false);
		exitParticle.transform.position = new Vector3 (-1000, -1000, 0);
		exitParticle.disableTransformAnim = true;
	}

	public void Enable()
	{
		EnableParticles ();
		exitParticle.gameObject.SetActive (false);

		// The behaviour's enabled flag also serves as the unlocked state. Repeated Enable calls
		// play the sound and switch the frame only once, but particles are restarted on every
		// call.
		if(!enabled)
		{
			SoundPlayer.soundPlayer.PlaySound("door_open");
			enabled = true;
			symbolInstance.SetSymbolFrame ("sym_lakat.xml", 1);

		}
	}

	public void Disable()
	{
		particlesEnabled = false;

		exitParticle.gameObject.SetActive (false);

		if (enabled)
		{
			symbolInstance.SetSymbolFrame ("sym_lakat.xml", 0);
			enabled = false;
			// Die only hides a particle, so it stays in the list and can be reused by a later
			// spawn.
			foreach(Particle p in particles)
				p.Die ();

		}
	}

	public void DisableParticles()
	{
		particlesEnabled = false;
	}

	public void EnableParticles()
	{
		particlesEnabled = true;
	}

	void Update()
	{
		if(particlesEnabled)
		{
			// The spin is 60 degrees per second around z. Each particle takes the current
			// rotation, so successive particles fan out in different directions.
			transform.localEulerAngles += Vector3.forward * 60 * Time.deltaTime;

			particleTimer += Time.deltaTime;

			// The timer resets to zero instead of subtracting, so at most one particle spawns per
			// frame. With particleTime 0.3 at 60 fps, that is about one spawn every 19 frames.
			if (particleTimer > particleTime)
			{
				particleTimer = 0;

				bool spawned = false;
				foreach(Particle p in particles)
				{
					if(!p.Alive)
					{
						p.Spawn (transform.position,transform.rotation);
						spawned = true;
						break;
					}
				}
				if(!spawned)
				{
					// The pool grows only when every existing particle is still alive.
					Particle p = new Particle (exitParticle.Layer.Duplicate(exitParticle.gameObject).GetComponent<Fla.SymbolInstance>());
					p.Spawn (transform.position,transform.rotation);
					particles.Add (p);
				}
			}
		}

		// This runs even when spawning is off, so live particles finish their life. Dead particles
		// just get hidden again.
		foreach(Particle p in particles)
			p.Update ();
	}
	
	private class Particle
	{

		float lifeMin = 1.7f;
		float lifeMax = 1.9f;

		float velocityMin = 0.2f;
		float velocityMax = 1.8f;

		float emitRadiusMin = 0.0f;
		float emitRadiusMax = 1;

		float size = 0.5f;

		Fla.SymbolInstance particle;
		float lifeTime;

		Vector3 velocity;

		public Particle(Fla.SymbolInstance particle)
		{
			this.particle = particle;
		}

		/// <summary>
		/// A particle counts as alive when its GameObject is active, so Spawn, expiry and Die all
		/// act through SetActive.
		/// </summary>
		public bool Alive
		{
			get{ return particle.gameObject.activeInHierarchy; }
		}

		public void Spawn(Vector3 position, Quaternion rotation)
		{
			lifeTime = Random.Range (lifeMin, lifeMax);
			// The spawn point sits size units along the rotated up direction, just off the exit's
			// centre.
			particle.transform.position = position + rotation * Vector3.up * size;
			// Scale starts at lifeTime*size (for example 1.8*0.5 = 0.9) and shrinks linearly
			// toward 0 as lifeTime runs down.
			particle.transform.localScale = Vector3.one * lifeTime * size;

			velocity = rotation * Vector3.up * Random.Range (velocityMin, velocityMax);

			particle.gameObject.SetActive (true);
		}

		public void Update()
		{
			lifeTime -= Time.deltaTime;

			if(lifeTime < 0)
			{
				particle.gameObject.SetActive (false);
			}
			else
			{
				particle.transform.position += velocity * Time.deltaTime;
				particle.transform.localScale = Vector3.one * lifeTime * size;
			}
		}

		public void Die()
		{
			particle.gameObject.SetActive (false);
		}
	}
}
