// Stand-in for the game engine's built-in components and assets (cameras, renderers, materials,
// sprites, text meshes, particles, animators, audio, 2D colliders and the UI classes), written for
// headless runs on .NET. It is not the engine's code: nothing is drawn or played; components hold
// their values, and geometry that scripts read (bounds, camera projection, hit tests) is computed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        public bool orthographic = true;
        public float depth;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public int cullingMask = -1;
        public Color backgroundColor = Color.black;
        public float fieldOfView = 60f;

        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public float aspect { get { return PixelWidth / PixelHeight; } }
        private float PixelWidth { get { return Screen.width * m_Rect.width; } }
        private float PixelHeight { get { return Screen.height * m_Rect.height; } }
        public int pixelWidth { get { return (int)PixelWidth; } }
        public int pixelHeight { get { return (int)PixelHeight; } }

        public static Camera main
        {
            get
            {
                return Runtime.FindObjects(typeof(Camera)).Cast<Camera>()
                    .FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));
            }
        }

        /// <summary>
        /// Always returns main in this stub, even outside rendering; in Unity, current is the
        /// camera that is rendering at that moment.
        /// </summary>
        public static Camera current { get { return main; } }

        public static Camera[] allCameras
        {
            get { return Runtime.FindObjects(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToArray(); }
        }

        /// <summary>
        /// Takes the plain inverse of the camera's transform; Unity's worldToCameraMatrix also
        /// flips z, so that the camera looks down negative z in camera space.
        /// </summary>
        public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; } }

        /// <summary>
        /// Always uses orthographic math from orthographicSize and aspect, whatever orthographic
        /// says, and ignores the camera's rotation; v.z is added to the camera's z. Unity uses the
        /// field of view for perspective cameras and the camera's orientation. Example: size 5,
        /// aspect 1.6 and camera at the origin map viewport (1, 1) to world (8, 5).
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = m_OrthographicSize * 2f;
            float w = h * aspect;
            Vector3 p = transform.position;
            return new Vector3(p.x + (v.x - 0.5f) * w, p.y + (v.y - 0.5f) * h, p.z + v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            float h = m_OrthographicSize * 2f;
            float wd = h * aspect;
            Vector3 p = transform.position;
            return new Vector3((w.x - p.x) / wd + 0.5f, (w.y - p.y) / h + 0.5f, w.z - p.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            return new Vector3((s.x - m_Rect.x * Screen.width) / PixelWidth, (s.y - m_Rect.y * Screen.height) / PixelHeight, s.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            return new Vector3(v.x * PixelWidth + m_Rect.x * Screen.width, v.y * PixelHeight + m_Rect.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        public Vector3 WorldToScreenPoint(Vector3 w) { return ViewportToScreenPoint(WorldToViewportPoint(w)); }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Returns a new shader for any name; Unity's Shader.Find returns null when no shader has
        /// that name.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static int PropertyToID(string name) { return name.GetHashCode(); }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; } = 1;
        public virtual int height { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public static Texture2D whiteTexture { get { return new Texture2D(4, 4) { name = "white" }; } }
        public void Apply() { }
        /// <summary>
        /// Decodes nothing, keeps the current size and always returns false; Unity decodes PNG or
        /// JPG data into the texture and returns true on success.
        /// </summary>
        public bool LoadImage(byte[] data) { return false; }
    }

    public class Font : Object
    {
        public Material material;
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Shader shader;
        public Texture mainTexture;
        public int renderQueue = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "Material";
        }

        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            renderQueue = source.renderQueue;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.properties) properties[p.Key] = p.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        private T Get<T>(string key, T fallback)
        {
            object v;
            return properties.TryGetValue(key, out v) && v is T ? (T)v : fallback;
        }

        /// <summary>
        /// Always true in this stub; Unity returns true only when the material's shader declares
        /// the property.
        /// </summary>
        public bool HasProperty(string propertyName) { return true; }
        public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
        public void SetInt(string propertyName, int value) { properties[propertyName] = (float)value; }
        public int GetInt(string propertyName) { return (int)Get(propertyName, 0f); }
        public void SetColor(string propertyName, Color value) { properties[propertyName] = value; }
        public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
        public void SetVector(string propertyName, Vector4 value) { properties[propertyName] = value; }
        public Vector4 GetVector(string propertyName) { return Get(propertyName, Vector4.zero); }
        public void SetMatrix(string propertyName, Matrix4x4 value) { properties[propertyName] = value; }
        public Matrix4x4 GetMatrix(string propertyName) { return Get(propertyName, Matrix4x4.identity); }
        public void SetTexture(string propertyName, Texture value) { properties[propertyName] = value; }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
        public void SetTextureOffset(string propertyName, Vector2 value) { properties[propertyName + "_ST_offset"] = value; }
        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "_ST_offset", Vector2.zero); }
        public void SetTextureScale(string propertyName, Vector2 value) { properties[propertyName + "_ST_scale"] = value; }
        public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "_ST_scale", Vector2.one); }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public class Sprite : Object
    {
        [Obsolete("Use Sprite.Create")]
        public Sprite() { }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            this.texture = texture;
            this.rect = rect;
            this.pivot = pivot;
            this.pixelsPerUnit = pixelsPerUnit;
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; } = new Rect(0f, 0f, 100f, 100f);
        public Vector2 pivot { get; private set; } = new Vector2(50f, 50f);
        public float pixelsPerUnit { get; private set; } = 100f;

        public Bounds bounds
        {
            // Centred on the origin whatever the pivot; in Unity, a pivot off the middle of the
            // rect moves the centre of the sprite's bounds.
            get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); }
        }

        /// <summary>
        /// The pivot is stored as passed; Unity's Create takes a pivot relative to the rect (0 to
        /// 1), and its pivot property reports it in pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite(texture, rect, pivot, pixelsPerUnit) { name = texture != null ? texture.name : "Sprite" };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        /// <summary>A blank placeholder sprite one unit square, for art that can't be had.</summary>
        public static Sprite Blank(string name)
        {
            return Create(new Texture2D(100, 100) { name = name }, new Rect(0f, 0f, 100f, 100f), new Vector2(50f, 50f), 100f);
        }
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public class Mesh : Object
    {
        private readonly Dictionary<int, int[]> indices = new Dictionary<int, int[]>();
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int subMeshCount = 1;

        public int[] triangles { get { return GetIndices(0); } set { SetIndices(value, MeshTopology.Triangles, 0); } }
        public int vertexCount { get { return vertices.Length; } }

        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
                Bounds b = new Bounds(vertices[0], Vector3.zero);
                foreach (Vector3 v in vertices) b.Encapsulate(v);
                return b;
            }
        }

        public int[] GetIndices(int submesh) { int[] i; return indices.TryGetValue(submesh, out i) ? i : new int[0]; }
        public void SetIndices(int[] values, MeshTopology topology, int submesh) { indices[submesh] = values; }
        public void RecalculateBounds() { }
        /// <summary>
        /// Leaves normals as they are; Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { }
        /// <summary>
        /// Keeps normals, uv and colors; Unity's Clear drops all vertex data.
        /// </summary>
        public void Clear() { vertices = new Vector3[0]; indices.Clear(); }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        /// <summary>
        /// Returns the same object as sharedMesh; Unity's mesh getter gives the filter its own copy
        /// of the shared mesh on first use.
        /// </summary>
        public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh { name = "Mesh" }); } set { m_Mesh = value; } }
        public Mesh sharedMesh { get { return mesh; } set { m_Mesh = value; } }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_SharedMaterials;
        private Material[] m_Instances;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public int sortingLayerID;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }

        private Material[] Shared
        {
            get { return m_SharedMaterials ?? (m_SharedMaterials = new[] { new Material((Shader)null) { name = "Default-Material" }, new Material((Shader)null) { name = "Default-Material" } }); }
        }

        public Material sharedMaterial { get { return Shared[0]; } set { Shared[0] = value; m_Instances = null; } }
        public Material[] sharedMaterials { get { return Shared; } set { m_SharedMaterials = value; m_Instances = null; } }

        /// <summary>Each renderer gets its own copies of its materials on first use, as the engine does.</summary>
        public Material[] materials
        {
            get { return m_Instances ?? (m_Instances = Shared.Select(m => new Material(m)).ToArray()); }
            set { m_SharedMaterials = value; m_Instances = value; }
        }

        public Material material { get { return materials[0]; } set { materials[0] = value; } }

        public virtual Bounds bounds
        {
            get { return WorldBounds(new Bounds(Vector3.zero, Vector3.one)); }
        }

        internal Bounds WorldBounds(Bounds local)
        {
            Vector3 s = transform.lossyScale;
            Vector3 size = new Vector3(Math.Abs(local.size.x * s.x), Math.Abs(local.size.y * s.y), Math.Abs(local.size.z * s.z));
            return new Bounds(transform.TransformPoint(local.center), size);
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        public bool flipX;
        public bool flipY;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }

        public override Bounds bounds
        {
            get { return m_Sprite == null ? new Bounds(transform.position, Vector3.zero) : WorldBounds(m_Sprite.bounds); }
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                TextMesh text = GetComponent<TextMesh>();
                if (text != null) return WorldBounds(text.LocalBounds());
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null ? WorldBounds(filter.sharedMesh.bounds) : base.bounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[2];
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public bool useWorldSpace = true;

        public int positionCount { get { return points.Length; } set { Array.Resize(ref points, value); } }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }

        [Obsolete("Use positionCount instead.")]
        public void SetVertexCount(int count) { positionCount = count; }

        [Obsolete("Use startWidth, endWidth or widthMultiplier instead.")]
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
        public float characterSize = 1f;
        public float lineSpacing = 1f;
        public TextAnchor anchor = TextAnchor.UpperLeft;
        public TextAlignment alignment = TextAlignment.Left;
        public FontStyle fontStyle;
        public Font font;
        public bool richText = true;
        public float offsetZ;
        public float tabSize = 4f;

        /// <summary>Size of the text block measured in character cells, placed by its anchor.</summary>
        internal Bounds LocalBounds()
        {
            string[] lines = (text ?? "").Split('\n');
            // Size is estimated from character counts, not glyphs: each character is 0.55 em wide,
            // and em falls back to size 13 when fontSize is 0; rich text tags count as characters.
            // Unity measures the font. Example: "AB" with characterSize 1 gives em 1.3, width 1.43
            // and height 1.3.
            float em = characterSize * (fontSize > 0 ? fontSize : 13) * 0.1f;
            float w = lines.Max(l => l.Length) * em * 0.55f;
            float h = lines.Length * em * lineSpacing;
            int a = (int)anchor;
            float cx = (a % 3 == 0) ? w / 2f : (a % 3 == 2 ? -w / 2f : 0f);
            float cy = (a / 3 == 0) ? -h / 2f : (a / 3 == 2 ? h / 2f : 0f);
            return new Bounds(new Vector3(cx, cy, 0f), new Vector3(w, h, 0f));
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public RenderMode renderMode;
        public int sortingOrder;
        public float planeDistance = 100f;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float lifetime;
            public float startLifetime;
            public float remainingLifetime { get { return lifetime; } set { lifetime = value; } }
            public Color32 color;
            public float size;
        }

        private bool playing;
        public bool playOnAwake = true;
        public bool loop = true;
        public float duration = 5f;

        [Obsolete("enableEmission property is deprecated. Use emission.enabled instead.")]
        public bool enableEmission { get; set; } = true;
        [Obsolete("emissionRate property is deprecated. Use emission.rateOverTime instead.")]
        public float emissionRate { get; set; } = 10f;
        [Obsolete("maxParticles property is deprecated. Use main.maxParticles instead.")]
        public int maxParticles { get; set; } = 1000;
        [Obsolete("startLifetime property is deprecated. Use main.startLifetime instead.")]
        public float startLifetime { get; set; } = 5f;
        [Obsolete("startSize property is deprecated. Use main.startSize instead.")]
        public float startSize { get; set; } = 1f;
        [Obsolete("startSpeed property is deprecated. Use main.startSpeed instead.")]
        public float startSpeed { get; set; } = 5f;
        [Obsolete("startColor property is deprecated. Use main.startColor instead.")]
        public Color startColor { get; set; } = Color.white;

        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing; } }
        /// <summary>
        /// Pause does nothing, so this stays false; in Unity a paused system reports isPaused as
        /// true.
        /// </summary>
        public bool isPaused { get { return false; } }

        /// <summary>Nothing is simulated, so no particle is ever alive.</summary>
        public int particleCount { get { return 0; } }

        public void Play() { playing = true; }
        public void Play(bool withChildren) { playing = true; }
        public void Stop() { playing = false; }
        public void Stop(bool withChildren) { playing = false; }
        public void Pause() { }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        /// <summary>
        /// False even while playing; Unity returns true while the system emits or has live
        /// particles.
        /// </summary>
        public bool IsAlive() { return false; }
        public bool IsAlive(bool withChildren) { return false; }
        public int GetParticles(Particle[] particles) { return 0; }
        public void SetParticles(Particle[] particles, int size) { }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float lengthScale = 2f;
    }

    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_Time;
        internal float m_Length;

        public bool IsName(string name) { return m_Name == name; }
        public float normalizedTime { get { return m_Length <= 0f ? 0f : m_Time / m_Length; } }
        public float length { get { return m_Length; } }
        public int shortNameHash { get { return m_Name == null ? 0 : m_Name.GetHashCode(); } }
        public int fullPathHash { get { return shortNameHash; } }
    }

    public class RuntimeAnimatorController : Object { }

    /// <summary>Holds its parameters; a state entered with Play runs for one second of normalized time.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private string state;
        private float stateStart;
        public float speed = 1f;
        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        /// <summary>The state the controller runs until Play is called (placeholders name it in place of the controller asset).</summary>
        public string entryState;

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { object v; return parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters.Remove(name); }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { object v; return parameters.TryGetValue(name, out v) && v is int ? (int)v : 0; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { object v; return parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f; }

        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            state = stateName;
            stateStart = Time.time - normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // Speed scales all the time since Play, so changing it mid-state jumps normalizedTime;
            // Unity applies a new speed only from then on.
            return new AnimatorStateInfo { m_Name = state ?? entryState, m_Time = (Time.time - stateStart) * speed, m_Length = 1f };
        }

        public bool IsInTransition(int layerIndex) { return false; }
        public void Update(float deltaTime) { }
        public void Rebind() { }
    }

    public class AudioClip : Object
    {
        public float length;
        public int samples;
        public int channels = 1;
        public int frequency = 44100;
    }

    public class AudioSource : Behaviour
    {
        private bool playing;
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float time;

        /// <summary>
        /// A playing source never finishes on its own here, and PlayOneShot leaves it false; in
        /// Unity isPlaying turns false when a non-looping clip ends and is true during a one-shot.
        /// </summary>
        public bool isPlaying { get { return playing && (loop || clip == null || clip.length > 0f); } }
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        public void Pause() { playing = false; }
        public void UnPause() { playing = true; }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>
        /// Tests the axis-aligned bounds, so the corners outside a circle, or a rotated box, count
        /// as hits; Unity tests the collider's real shape.
        /// </summary>
        public bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    /// <summary>A box that takes the size of the object's sprite or text when none is set, as the engine does when it is added.</summary>
    public class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size;
        [SerializeField] private bool m_SizeSet;
        public Vector2 offset;

        public Vector2 size
        {
            get
            {
                // Until a size is set, this is worked out again from the renderer on each read, so
                // it follows later sprite or text changes; Unity fixes the size once when the
                // collider is added.
                if (m_SizeSet) return m_Size;
                Renderer r = GetComponent<Renderer>();
                if (r == null) return Vector2.one;
                Vector3 s = transform.lossyScale;
                Bounds b = r.bounds;
                return new Vector2(s.x == 0f ? 0f : b.size.x / Math.Abs(s.x), s.y == 0f ? 0f : b.size.y / Math.Abs(s.y));
            }
            set { m_Size = value; m_SizeSet = true; }
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector2 sz = size;
                return new Bounds(transform.TransformPoint(offset), new Vector3(Math.Abs(sz.x * s.x), Math.Abs(sz.y * s.y), 0f));
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public Vector2 offset;

        public override Bounds bounds
        {
            get
            {
                float d = radius * 2f * Math.Abs(transform.lossyScale.x);
                return new Bounds(transform.TransformPoint(offset), new Vector3(d, d, 0f));
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public float distance { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    /// <summary>Point and ray tests against the enabled 2D colliders; hits come nearest the camera (lowest z) first.</summary>
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return Raycast(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) { return Raycast(origin, direction, distance, DefaultRaycastLayers); }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D[] all = RaycastAll(origin, direction, distance, layerMask);
            return all.Length > 0 ? all[0] : new RaycastHit2D();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance) { return RaycastAll(origin, direction, distance, DefaultRaycastLayers); }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            // The ray is sampled every 0.05 units up to 1000, so a collider thinner than a step
            // can be missed, and point and distance round up to the next sample. Unity computes
            // the exact entry point. A zero direction tests only the origin.
            float length = direction == Vector2.zero ? 0f : Math.Min(distance, 1000f);
            Vector2 dir = direction == Vector2.zero ? Vector2.zero : direction.normalized;
            foreach (Collider2D c in Runtime.FindObjects(typeof(Collider2D)).Cast<Collider2D>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                for (float d = 0f; d <= length; d += 0.05f)
                {
                    Vector2 p = origin + dir * d;
                    if (c.OverlapPoint(p))
                    {
                        hits.Add(new RaycastHit2D { collider = c, point = p, distance = d });
                        break;
                    }
                    if (length == 0f) break;
                }
            }
            return hits.OrderBy(h => h.distance).ThenBy(h => h.collider.transform.position.z).ToArray();
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            return Raycast(point, Vector2.zero, 0f).collider;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;
        public bool raycastTarget = true;
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public bool preserveAspect;
    }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public Font font;
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true;
        public bool vertical = true;
        public Vector2 normalizedPosition;
        public float horizontalNormalizedPosition;
        public float verticalNormalizedPosition;
    }
}
