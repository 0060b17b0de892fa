// Stand-in for the Unity engine: meshes, renderers, materials, shaders, textures and sprites as plain data (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0 }

    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Vector4[] _uv2 = new Vector4[0];
        Color[] _colors = new Color[0];
        List<int[]> submeshes = new List<int[]> { new int[0] };
        Bounds _bounds;

        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } }

        public int subMeshCount
        {
            set
            {
                while (submeshes.Count > value)
                    submeshes.RemoveAt(submeshes.Count - 1);
                while (submeshes.Count < value)
                    submeshes.Add(new int[0]);
            }
        }

        public Bounds bounds { get { return _bounds; } }

        public void SetVertices(List<Vector3> inVertices) { _vertices = inVertices.ToArray(); RecalculateBounds(); }
        public void SetColors(List<Color> inColors) { _colors = inColors.ToArray(); }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only two UV sets are kept. Every channel other than 0 writes the same array, unlike
            // Unity, which keeps a separate set per channel.
            if (channel == 0)
                _uv = uvs.ToArray();
            else
                _uv2 = uvs.ConvertAll(u => (Vector4)u).ToArray();
        }

        public void SetUVs(int channel, List<Vector4> uvs)
        {
            if (channel == 0)
                _uv = uvs.ConvertAll(u => (Vector2)u).ToArray();
            else
                _uv2 = uvs.ToArray();
        }

        public void SetTriangles(List<int> inTriangles, int submesh) { SetTriangles(inTriangles.ToArray(), submesh); }
        /// <summary>
        /// topology is ignored, and the indices are always stored as a triangle list.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetTriangles(indices, submesh); }

        /// <summary>
        /// Indices are stored without a range check, and bounds are not recalculated, unlike Unity.
        /// Unity rejects out-of-range indices with an error and recalculates bounds by default.
        /// Here, UsedVertices skips indices past the vertex count.
        /// </summary>
        public void SetTriangles(int[] inTriangles, int submesh) { submeshes[submesh] = (int[])inTriangles.Clone(); }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _uv = new Vector2[0];
            _uv2 = new Vector4[0];
            _colors = new Color[0];
            submeshes = new List<int[]> { new int[0] };
            _bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        /// <summary>
        /// This does nothing here. In Unity it only hints that the mesh will change often, so the
        /// mesh data is the same either way.
        /// </summary>
        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            _bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        internal IEnumerable<Vector3> UsedVertices()
        {
            foreach (var s in submeshes)
                foreach (int i in s)
                    if (i < _vertices.Length)
                        yield return _vertices[i];
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material[] materials { get { return (Material[])_materials.Clone(); } set { _materials = (Material[])value.Clone(); } }
        public Material sharedMaterial { set { _materials = new[] { value }; } }
        public Material material { set { sharedMaterial = value; } }

        public Bounds bounds
        {
            get
            {
                var m = transform.localToWorldMatrix;
                bool any = false;
                Vector3 min = Vector3.zero, max = Vector3.zero;
                foreach (var p in LocalPoints())
                {
                    var w = m.MultiplyPoint(p);
                    if (!any)
                    {
                        min = max = w;
                        any = true;
                    }
                    min = Vector3.Min(min, w);
                    max = Vector3.Max(max, w);
                }
                if (!any)
                    return new Bounds(transform.position, Vector3.zero);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal virtual IEnumerable<Vector3> LocalPoints() { yield break; }
    }

    public class MeshRenderer : Renderer
    {
        internal override IEnumerable<Vector3> LocalPoints()
        {
            var filter = GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null)
                return new Vector3[0];
            return filter.sharedMesh.UsedVertices();
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        internal override IEnumerable<Vector3> LocalPoints()
        {
            if (sprite == null)
                yield break;
            foreach (var v in sprite.vertices)
                yield return v;
        }
    }

    public class Shader : Object
    {
        Shader(string name) { this.name = name; }

        /// <summary>
        /// This always returns a new shader with the given name, unlike Unity, which returns null
        /// when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader(name); }
    }

    public class Material : Object
    {
        Dictionary<string, int> ints = new Dictionary<string, int>();

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            ints = new Dictionary<string, int>(source.ints);
        }

        public void SetInt(string propertyName, int value) { ints[propertyName] = value; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Texture2D texture { get; private set; }
        public Vector2[] vertices { get; private set; }
        public Vector2[] uv { get; private set; }
        public ushort[] triangles { get; private set; }

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            float left = -pivot.x * rect.width / pixelsPerUnit, right = left + rect.width / pixelsPerUnit;
            float bottom = -pivot.y * rect.height / pixelsPerUnit, top = bottom + rect.height / pixelsPerUnit;
            float tw = texture != null && texture.width > 0 ? texture.width : rect.width;
            float th = texture != null && texture.height > 0 ? texture.height : rect.height;
            float u0 = tw > 0 ? rect.x / tw : 0f, u1 = tw > 0 ? (rect.x + rect.width) / tw : 1f;
            float v0 = th > 0 ? rect.y / th : 0f, v1 = th > 0 ? (rect.y + rect.height) / th : 1f;
            return new Sprite
            {
                rect = rect,
                pixelsPerUnit = pixelsPerUnit,
                texture = texture,
                vertices = new[] { new Vector2(left, bottom), new Vector2(right, bottom), new Vector2(left, top), new Vector2(right, top) },
                uv = new[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) },
                triangles = new ushort[] { 0, 2, 1, 2, 3, 1 },
            };
        }
    }
}
