/*
 * Draws a trail behind a target as a strip mesh and gives it a 2D edge collider. Each LateUpdate
 * adds the target's position once it has moved far enough, then rebuilds the whole mesh and
 * collider from the point list. ResetGame empties the points and mesh and turns the collider off.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(EdgeCollider2D))]
public class TrailRendererWith2DCollider : MonoBehaviour
{
    public Transform target;
    public Material trailMaterial;
    public float radius;

    List<Vector2> points = new List<Vector2>();
    Mesh mesh;
    EdgeCollider2D edgeCollider;

    void Awake()
    {
        mesh = new Mesh();
        mesh.MarkDynamic();
        GetComponent<MeshFilter>().sharedMesh = mesh;
        edgeCollider = GetComponent<EdgeCollider2D>();
        edgeCollider.enabled = false;
    }

    void Start()
    {
        GetComponent<MeshRenderer>().sharedMaterial = trailMaterial;
    }

    public void ResetGame()
    {
        points.Clear();
        mesh.Clear();
        edgeCollider.enabled = false;
    }

    void LateUpdate()
    {
        if (target == null)
            return;

        Vector2 position = target.position;
        // A new point is kept only once the dot has moved a quarter of its radius from the last one.
        if (points.Count != 0 && (position - points[points.Count - 1]).magnitude <= radius * 0.25f)
            return;

        points.Add(position);
        UpdateMesh();
        UpdateCollider();
    }

    void UpdateMesh()
    {
        mesh.Clear();
        if (points.Count < 2)
            return;

        var vertices = new List<Vector3>(points.Count * 2);
        var triangles = new List<int>((points.Count - 1) * 6);
        for (int i = 0; i < points.Count; i++)
        {
            // Direction from the previous to the next point (one-sided at the ends); its
            // perpendicular, scaled to radius, places two vertices, so the strip is two radii
            // wide.
            var along = points[Mathf.Min(i + 1, points.Count - 1)] - points[Mathf.Max(i - 1, 0)];
            var normal = new Vector2(-along.y, along.x).normalized * radius;
            vertices.Add(points[i] + normal);
            vertices.Add(points[i] - normal);
            if (i > 0)
            {
                // Joins the previous vertex pair (v, v+1) to this one (v+2, v+3) with two
                // triangles; for i = 1 that gives 0,2,1 and 1,2,3.
                int v = i * 2 - 2;
                triangles.AddRange(new[] { v, v + 2, v + 1, v + 1, v + 2, v + 3 });
            }
        }
        mesh.SetVertices(vertices);
        mesh.SetTriangles(triangles, 0);
    }

    void UpdateCollider()
    {
        // The stretch within three radii of path behind the dot is left out, so the dot only hits
        // older trail.
        float length = 0f;
        int lastIndex = points.Count - 1;
        // Walks back from the newest point until at least three radii of path are summed. Example:
        // radius 0.25 drops the last 0.75 units. If the walk reaches the first point, the collider
        // stays off.
        while (lastIndex > 0 && length < radius * 3f)
        {
            length += (points[lastIndex] - points[lastIndex - 1]).magnitude;
            lastIndex--;
        }

        edgeCollider.edgeRadius = radius;
        edgeCollider.enabled = lastIndex >= 1;
        if (edgeCollider.enabled)
            edgeCollider.points = points.GetRange(0, lastIndex + 1).ToArray();
    }
}
