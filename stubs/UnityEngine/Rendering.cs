// Part of the engine stand-in: meshes, renderers, materials, textures, lights, cameras, gizmos and
// immediate-mode GUI buttons. Nothing is drawn; the data is kept so scripts can read it back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles, Quads, Lines, LineStrip, Points }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        int[] m_Triangles = new int[0];
        Vector2[] m_Uv = new Vector2[0];
        Bounds m_Bounds;

        public Mesh() { }

        // Getters hand out copies, as the engine does.
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => SetVertices(value); }
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => SetTriangles(value, 0); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        public int vertexCount => m_Vertices.Length;
        /// <summary>
        /// Fixed at one in this stub, unlike Unity, which reports how many submeshes the mesh
        /// really has.
        /// </summary>
        public int subMeshCount => 1;

        public void SetVertices(Vector3[] inVertices) { m_Vertices = inVertices == null ? new Vector3[0] : (Vector3[])inVertices.Clone(); RecalculateBounds(); }
        public void SetVertices(List<Vector3> inVertices) => SetVertices(inVertices?.ToArray());
        /// <summary>
        /// The submesh argument is ignored here and every call replaces the single index list,
        /// whereas Unity sets the indices of the named submesh.
        /// </summary>
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds = true)
        {
            m_Triangles = tris == null ? new int[0] : (int[])tris.Clone();
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds = true) => SetTriangles(tris?.ToArray(), submesh, calculateBounds);
        /// <summary>
        /// The topology is ignored in this stub and the indices are stored as triangles, while
        /// Unity keeps the given topology for the submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true) => SetTriangles(indices, submesh, calculateBounds);
        public int[] GetTriangles(int submesh) => triangles;

        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Triangles = new int[0]; m_Uv = new Vector2[0];
            m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        // Each vertex gets the normalized sum of the unit normals of the faces that use it.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            int[] t = m_Triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                if (t[i] >= n.Length || t[i + 1] >= n.Length || t[i + 2] >= n.Length) continue;
                Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                var f = Vector3.Normalize(Vector3.Cross(b - a, c - a));
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = Vector3.Normalize(n[i]);
            m_Normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [NonSerialized] Mesh m_Instance;

        // The first read gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Instance is null || !ReferenceEquals(m_Instance, sharedMesh) || m_Instance.m_Destroyed)
                {
                    m_Instance = sharedMesh != null ? Instantiate(sharedMesh) : new Mesh();
                    sharedMesh = m_Instance;
                }
                return m_Instance;
            }
            set { sharedMesh = value; m_Instance = value; }
        }
    }

    public class Renderer : Component
    {
        internal bool m_Enabled = true;
        Material[] m_Materials = new Material[0];
        [NonSerialized] MaterialPropertyBlock m_Block;
        [NonSerialized] Material m_Instance;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// Here visibility means only enabled on an active object, whereas in Unity it is true only
        /// when some camera can see the renderer.
        /// </summary>
        public bool isVisible => m_Enabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        // Returns and takes copies of the array.
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }
        // The first read replaces the shared material with a copy owned by this renderer.
        public Material material
        {
            get
            {
                var shared = sharedMaterial;
                if (shared != null && !ReferenceEquals(shared, m_Instance))
                {
                    m_Instance = new Material(shared) { name = shared.name + " (Instance)" };
                    sharedMaterial = m_Instance;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; m_Instance = value; }
        }
        /// <summary>
        /// The getter returns the shared materials unchanged, unlike Unity, which replaces them
        /// with copies owned by this renderer on read.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = null;
            if (properties != null) { m_Block = new MaterialPropertyBlock(); m_Block.CopyFrom(properties); }
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (m_Block != null) dest.CopyFrom(m_Block);
        }
        public bool HasPropertyBlock() => m_Block != null;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class TrailRenderer : Renderer
    {
        public const int kMaxPositions = 2048;
        /// <summary>
        /// Stored but never used in this stub: recorded points do not expire after this many
        /// seconds, as they do in Unity.
        /// </summary>
        public float time = 5f;
        public bool emitting = true;
        [NonSerialized] List<Vector3> m_Positions = new List<Vector3>();

        // Called by the frame loop once a frame; beyond 2048 points the oldest is dropped.
        internal void Record()
        {
            if (!m_Enabled || !emitting) return;
            m_Positions.Add(transform.position);
            if (m_Positions.Count > kMaxPositions) m_Positions.RemoveAt(0);
        }

        public int positionCount => m_Positions.Count;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Count);
            for (int i = 0; i < n; i++) positions[i] = m_Positions[i];
            return n;
        }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        // Replaces the first recorded points; never adds any.
        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Count);
            for (int i = 0; i < n; i++) m_Positions[i] = positions[i];
        }
        public void Clear() => m_Positions.Clear();
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the given name, unlike Unity, which returns null when
        /// no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    // Named properties of a material or a property block ("_Color", "_MainTex", floats).
    public class MaterialPropertyBlock
    {
        internal Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public bool isEmpty => m_Values.Count == 0;
        public void Clear() => m_Values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) { foreach (var p in other.m_Values) m_Values[p.Key] = p.Value; }
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public Color GetColor(string name) => m_Values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public Texture GetTexture(string name) => m_Values.TryGetValue(name, out var v) ? v as Texture : null;
        public float GetFloat(string name) => m_Values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public Vector4 GetVector(string name) => m_Values.TryGetValue(name, out var v) && v is Vector4 f ? f : default;
    }

    public class Material : Object
    {
        public Shader shader;
        MaterialPropertyBlock m_Props = new MaterialPropertyBlock();

        public Material(Shader shader = null) { this.shader = shader; m_Props.SetColor("_Color", Color.white); }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Props.CopyFrom(source.m_Props);
        }
        internal override Object CloneAsset()
        {
            var m = (Material)base.CloneAsset();
            m.m_Props = new MaterialPropertyBlock();
            m.m_Props.CopyFrom(m_Props);
            return m;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// True only for properties that were set on this material, whereas Unity checks whether
        /// the material's shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => m_Props.m_Values.ContainsKey(name);
        public void SetColor(string name, Color value) => m_Props.SetColor(name, value);
        public void SetTexture(string name, Texture value) => m_Props.SetTexture(name, value);
        public void SetFloat(string name, float value) => m_Props.SetFloat(name, value);
        public void SetVector(string name, Vector4 value) => m_Props.SetVector(name, value);
        public Color GetColor(string name) => m_Props.GetColor(name);
        public Texture GetTexture(string name) => m_Props.GetTexture(name);
        public float GetFloat(string name) => m_Props.GetFloat(name);
        public Vector4 GetVector(string name) => m_Props.GetVector(name);
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        /// <summary>
        /// The pivot is ignored in this stub, while Unity stores it on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public float range = 10f;
    }

    public class ReflectionProbe : Behaviour
    {
        [NonSerialized] public int renderCount;
        /// <summary>
        /// Only counts calls and renders nothing, whereas in Unity this renders the probe.
        /// </summary>
        public int RenderProbe() => ++renderCount;
    }

    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreCull;

        public Rect rect = new Rect(0f, 0f, 1f, 1f);
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;

        // The first enabled camera tagged "MainCamera" on an active object.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Rect pixelRect
        {
            get => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
            set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height);
        }
        public float aspect { get { var r = pixelRect; return r.height > 0 ? r.width / r.height : 1f; } }

        // Half the view's height at distance z from the camera.
        float HalfHeight(float z) => orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(local.z), w = h * aspect;
            return new Vector3(0.5f + local.x / (2f * w), 0.5f + local.y / (2f * h), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z), w = h * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * w, (position.y - 0.5f) * 2f * h, position.z);
            return transform.position + transform.rotation * local;
        }

    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class GUILayout
    {
        // The label of the button the host clicked this frame (Host.ClickGui); cleared after OnGUI.
        internal static string s_Pending;
        // The buttons drawn this frame and the last list printed.
        internal static readonly List<string> s_Drawn = new List<string>();
        internal static string s_Shown = "[gui]";
        public static bool Button(string text) { s_Drawn.Add(text); return text != null && text == s_Pending; }
        public static void Label(string text) { }

        // Prints the frame's buttons as one line when they differ from the last list printed.
        internal static void EndFrame()
        {
            var line = s_Drawn.Count == 0 ? "[gui]" : "[gui] " + string.Join(" | ", s_Drawn);
            s_Drawn.Clear();
            s_Pending = null;
            if (line != s_Shown) Host.output(s_Shown = line);
        }
    }
}
