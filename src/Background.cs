/*
 * Drifts a set of background particles downward with a sideways sine sway and a gyro-driven
 * parallax shift. Init turns each bitmap in particles into four Particle objects: the original
 * plus three layer duplicates, all paired with the config entry at the same index. Update then
 * passes every particle the same gyro direction each frame. A particle that falls below a
 * threshold respawns at the top with new random motion and scale.
 */
using UnityEngine;
using System.Collections.Generic;


public class Background : MonoBehaviour 
{
	private class Particle
	{
		Vector3 position;
		Network.Particle data;

		float y;
		float xScale;
		float ySpeed;
		float t;

		GameObject bitmap;

		public Particle(GameObject bitmap, Network.Particle data)
		{
			this.data = data;
			// The start position is random within a fixed rectangle, and y is a separate falling
			// offset that is added on top of it.
			position = new Vector3 (Random.Range (-137.0f, 1221.65f), Random.Range (-107.0f, 2052.9f), 0);
			bitmap.transform.localPosition = position;
			bitmap.transform.localScale = Vector3.one * Random.Range(data.sizeMin, data.sizeMax);
			this.bitmap = bitmap;

			y = 0;
			t = Random.Range (0.0f, 100.0f);
			xScale = Random.Range (20.0f, 80.0f);
			ySpeed = Random.Range (40.0f, 120.0f);
		}

		public void Update(Vector3 direction)
		{
			y -= Time.deltaTime * ySpeed;

			// The position is the base position, plus a parallax term (the gyro direction times
			// data.z*10, so a larger z shifts further), plus a sway term (a sine with per-particle
			// phase t and amplitude xScale), plus the fall offset y.
			bitmap.transform.localPosition = position + new Vector3 (direction.x, direction.y, 0) * data.z*10 + new Vector3 (Mathf.Sin (t + Time.time) * xScale, y, 0);

			if (bitmap.transform.localPosition.y < -40)
			{
				y = 0;
				position = new Vector3 (Random.Range (-137.0f, 1221.65f), Random.Range (-107.0f, 2052.9f), 0);
				// On respawn x stays random but y is pinned to the top, so the particle comes in
				// from above instead of appearing mid-screen.
				position.y = 2159.9f;
				bitmap.transform.localPosition = position;

				t = Random.Range (0.0f, 100.0f);
				xScale = Random.Range (20.0f, 80.0f);
				ySpeed = Random.Range (40.0f, 120.0f);


				bitmap.transform.localScale = Vector3.one * Random.Range(data.sizeMin, data.sizeMax);
			}
		}
	}

	public Fla.BitmapInstance[] particles;
	List<Particle> bgParticles = new List<Particle>();

	void Start ()
	{
		Input.gyro.enabled = true;
		GetComponent<Fla.SymbolInstance> ().disableTransformAnim = true;
		transform.localPosition = Vector3.zero;
	}

	public void Init (Network.Particle[] particleData)
	{
		// This guard makes Init run only once, and any later call with new data is ignored.
		// particleData needs at least as many entries as particles, because the two are indexed
		// together.
		if(bgParticles.Count == 0)
		{
			int i = 0;
			foreach(Fla.BitmapInstance p in particles)
			{
				p.transform.localPosition = new Vector3 (Random.Range (-137.0f, 1221.65f), Random.Range (-107.0f, 2052.9f), 0);
				bgParticles.Add (new Particle (p.gameObject, particleData [i]));

				// Each source bitmap gets three duplicates that share its config entry, so
				// bgParticles ends up with four entries per bitmap.
				for(int d = 0; d<3; d++)
				{
					Layer l = p.transform.parent.GetComponent<Layer>();
					GameObject dup = l.Duplicate (p.gameObject);
					bgParticles.Add (new Particle (dup, particleData [i]));
				}

				i++;
			}
		}

	}
	
	// Update is called once per frame
	void Update ()
	{
		// Rotates up by the gyro attitude quaternion, and Particle.Update uses only the x and y of
		// the result.
		Vector3 direction = Input.gyro.attitude * Vector3.up * 1;
		foreach(Particle p in bgParticles)
		{
			p.Update (direction);
		}
	}
}
