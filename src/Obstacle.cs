/*
 * Spins an obstacle around z at rotationSpeed degrees per second, in a direction chosen at random
 * on each enable.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
	public Fla.SymbolInstance anim;

	public float rotationSpeed = 45;

	float direction = 1;

	void OnEnable()
	{
		direction = 1;
		if (Random.Range (0.0f, 100.0f) < 50)
			direction = -1;
	}

	public void Init()
	{
		// The int overload of Random.Range excludes its max, so this plays one of obs1 to obs4.
		anim.PlayAnimation ("obs" + Random.Range (1, 5), true);
	}

	void Update ()
	{
		transform.localEulerAngles += direction * Vector3.forward * Time.deltaTime * rotationSpeed;
	}
}
