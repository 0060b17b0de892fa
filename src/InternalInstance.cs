/*
 * Serializable description of one element, mostly plain data fields. LocKitKey builds a
 * localisation key from instancename, using RemoveFormatting to strip marked spans.
 * GetShapeTriangles reads points as segment pairs (start, end). It chains segments whose start
 * meets the previous end into outlines, then triangulates each outline into shared mesh lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fla;

[Serializable]
public class InternalInstance
{
    public enum PrimitiveType
    {
        Sphere,
        NumPrimitives
    }

    public Vector3 localPosition = Vector3.zero;
    public Vector3 localScale = Vector3.one;
    public float localRotation;
    public Vector3 transformationPoint = Vector3.zero;
    public string instancename;
    public string cacheBitmap;
    public string name;
    public float firstFrame;
    public Loop loop;
    public string alignment = "left";
    public bool local;
    public string font;
    public TextFlags flags;
    public string text;
    public int size;
    public float top;
    public float left;
    public float width;
    public float height;
    public Vector2[] points;
    public Color color;
    public Color solidColor;
    public float tintMultiplier;
    public Color tintColor;
    [HideInInspector]
    public bool disableTween;
    [NonSerialized]
    public InternalSymbol symbol;
    public InternalSprite sprite;
    public Material material;
    public Material maskMaterial;
    public bool flipVertical;
    [NonSerialized]
    public InternalInstance.PrimitiveType primitveType = PrimitiveType.NumPrimitives;

    public InternalInstance()
    {
    }
    /// <summary>
    /// Copies only the two materials; every other field keeps its default value.
    /// </summary>
    public InternalInstance(InternalInstance other)
    {
        material = other.material;
        maskMaterial = other.maskMaterial;
    }

    /// <summary>
    /// Strips each "&lt;&lt;&lt;...&gt;&gt;&gt;" span, for example "a&lt;&lt;&lt;b&gt;&gt;&gt;c"
    /// becomes "ac"; an unclosed "&lt;&lt;&lt;" is stripped to the end.
    /// </summary>
    public static string RemoveFormatting(string text)
    {
        string plainText = text;

        int i = 0;
        while ((i = plainText.IndexOf("<<<")) != -1)
        {
            int end = plainText.IndexOf(">>>", i);

            plainText = end == -1 ? plainText.Remove(i) : plainText.Remove(i, ((end + 3) - i));
        }

        return plainText;
    }
    /// <summary>
    /// Turns CR, LF and spaces into underscores and decodes entities before stripping formatting.
    /// Example: "Play now\n&amp;amp;go" becomes "Play_now_&amp;go". Decoded quotes become spaces
    /// and stay in the key.
    /// </summary>
    public string LocKitKey
    {
        get
        {
            string key = instancename.Replace('\r', '_');
            key = key.Replace('\n', '_');
            key = key.Replace(' ', '_');
            key = key.Replace("&amp;", "&");
            key = key.Replace("&lt;", "<");
            key = key.Replace("&gt;", ">");
            key = key.Replace("&quot;", " ");
            key = key.Replace("&apos;", " ");
            key = key.Replace("&#xD;", " ");

            key = RemoveFormatting(key);

            return key;
        }
    }

    /// <summary>
    /// An element counts as a symbol when it has no font, and as text otherwise.
    /// </summary>
    public bool IsSymbol()
    {
        return font == null || font.Length == 0;
    }

    /// <summary>
    /// Removes the last point from the caller's list because a closed outline repeats its first
    /// point there. The caller's later vertex loop then adds exactly as many vertices as the
    /// indices address.
    /// </summary>
    static int[] TriangulatePoints(List<Vector2> orderedPoints, int vertexOffset)
    {
        orderedPoints.RemoveAt(orderedPoints.Count - 1);

        Triangulator triangulator = new Triangulator(orderedPoints.ToArray());
        int[] indices = triangulator.Triangulate();

        // Swapping the first and third index of each triangle reverses its winding. The offset
        // then points the indices into the combined vertex list. Example: offset 4 turns (0,1,2)
        // into (6,5,4).
        for (int i = 0; i < indices.Length; i += 3)
        {
            int w = indices[i];
            indices[i] = indices[i + 2];
            indices[i + 2] = w;

            indices[i] += vertexOffset;
            indices[i + 1] += vertexOffset;
            indices[i + 2] += vertexOffset;
        }

        return indices;
    }

    public void GetShapeTriangles(out List<int> indices, out List<Vector3> vertices, out List<Color> colors, out List<Vector2> shapeUvs)
    {
        indices = new List<int>();
        vertices = new List<Vector3>();
        colors = new List<Color>();
        shapeUvs = new List<Vector2>();

        List<Vector2> orderedPoints = new List<Vector2>();
        // Points come in pairs, with index 2k a segment start and 2k+1 its end. At least two
        // points are required.
        List<Vector2> flaPoints = new List<Vector2>(this.points);

        // Handle this out of the loop so there's nothing in the list;
        orderedPoints.Add(flaPoints[0]);
        orderedPoints.Add(flaPoints[1]);
        flaPoints.RemoveAt(1);
        flaPoints.RemoveAt(0);

        bool foundPair = true;
        while (flaPoints.Count != 0 && foundPair != false)
        {
            foundPair = false;
            for (int j = 0; j < flaPoints.Count; j += 2)
            {
                // A segment joins the chain when its start is within 0.1 units of the current end
                // (squared distance below 0.01).
                if ((flaPoints[j] - orderedPoints[orderedPoints.Count - 1]).sqrMagnitude < 0.01f)
                {
                    // Only the end is appended, because the start duplicates the previous end.
                    // Example: A,B then B,C then C,A yields A,B,C,A.
                    orderedPoints.Add(flaPoints[j + 1]);
                    flaPoints.RemoveAt(j + 1);
                    flaPoints.RemoveAt(j);
                    foundPair = true;
                    break;
                }
            }

            // No segment continues the chain, so the current outline is emitted and a new one
            // starts from the next remaining pair. foundPair is reset to keep the loop running.
            if (!foundPair)
            {
                foundPair = true;
                indices.AddRange(TriangulatePoints(orderedPoints, vertices.Count));
                foreach (Vector2 v in orderedPoints)
                {
                    vertices.Add(v);
                    colors.Add(this.solidColor);
                    shapeUvs.Add(Vector2.zero);
                }
                orderedPoints = new List<Vector2>();

                // Handle this out of the loop so there's nothing in the list;
                orderedPoints.Add(flaPoints[0]);
                orderedPoints.Add(flaPoints[1]);
                flaPoints.RemoveAt(1);
                flaPoints.RemoveAt(0);
            }
        }

        // The last outline is emitted after the loop. Every vertex gets solidColor and a zero UV.
        indices.AddRange(TriangulatePoints(orderedPoints, vertices.Count));
        foreach (Vector2 v in orderedPoints)
        {
            vertices.Add(v);
            colors.Add(this.solidColor);
            shapeUvs.Add(Vector2.zero);
        }
    }
}
