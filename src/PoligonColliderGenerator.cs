/*
 * Setting `generate` rebuilds the EdgeCollider2D as a circle of `radius` with `resolution`
 * segments, then clears the flag so it runs once.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(EdgeCollider2D))]
public class PoligonColliderGenerator : MonoBehaviour
{
    public bool generate;
    public int resolution = 20;
    public float radius = 1f;

    void Start()
    {

    }

    void Update()
    {
        if (generate)
        {
            generate = false;
            var edgeCollider = GetComponent<EdgeCollider2D>();
            // One extra point repeats the angle-zero point and closes the loop; resolution 20
            // gives 21 points 18 degrees apart.
            var points = new Vector2[resolution + 1];
            for (int i = 0; i < points.Length; i++)
            {
                float angle = (float)i / resolution * Mathf.PI * 2;
                float x = Mathf.Cos(angle);
                float y = Mathf.Sin(angle);

                points[i] = new Vector2(x, y) * radius;
            }
            edgeCollider.points = points;
        }
    }
}
