// Stand-in for Unity's rendering: renderers (sprite, mesh, line, particle), materials, shaders,
// textures, sprites, meshes, lights, GUIText, Gizmos and particle systems. Nothing is drawn: the
// components hold what is set on them, renderers work out their bounds from the sprite, mesh or
// line and the transform, and particle systems count the particles they emit.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Renderer : Component {
        Material _material;
        [NonSerialized] Material instance;   // the copy that `material` made for this renderer

        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        public Material sharedMaterial { get { return _material; } set { _material = value; } }

        /// <summary>This renderer's own material: the shared one is copied on first access, as in Unity.</summary>
        public Material material {
            get {
                if (_material != null && !ReferenceEquals(_material, instance)) {
                    instance = new Material(_material);
                    instance.name = _material.name + " (Instance)";
                    _material = instance;
                }
                return _material;
            }
            set { _material = value; }
        }

        /// <summary>The world-space box around what the renderer shows; a point at the object when empty.</summary>
        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        // The world box around a local box carried by the transform.
        internal Bounds ToWorld(Bounds? local) {
            if (local == null) return new Bounds(transform.position, Vector3.zero);
            Transform t = transform;
            Vector3 min = local.Value.min, max = local.Value.max;
            var world = new Bounds(t.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++) {
                world.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            }
            return world;
        }
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;

        public SpriteRenderer() { sharedMaterial = Material.SpritesDefault; }

        internal override Bounds WorldBounds() { return ToWorld(sprite == null ? (Bounds?)null : sprite.bounds); }
    }

    public class MeshRenderer : Renderer {
        internal override Bounds WorldBounds() {
            MeshFilter f = GetComponent<MeshFilter>();
            return ToWorld(f == null || f.sharedMesh == null ? (Bounds?)null : f.sharedMesh.bounds);
        }
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    /// <summary>A line through points in world space.</summary>
    public class LineRenderer : Renderer {
        readonly List<Vector3> positions = new List<Vector3>();
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount { get { return positions.Count; } set { SetVertexCount(value); } }

        public void SetVertexCount(int count) {
            if (count < positions.Count) positions.RemoveRange(count, positions.Count - count);
            while (positions.Count < count) positions.Add(Vector3.zero);
        }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { return positions[index]; }
        public void SetColors(Color start, Color end) {
            startColor = start;
            endColor = end;
        }

        internal override Bounds WorldBounds() {
            if (positions.Count == 0) return base.WorldBounds();
            var b = new Bounds(positions[0], Vector3.zero);
            foreach (Vector3 p in positions) b.Encapsulate(p);
            return b;
        }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class Mesh : Object {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0];
        Color32[] _colors32 = new Color32[0];
        int[] _triangles = new int[0];

        public Mesh() { }

        // Like Unity, the arrays go in and come out as copies.
        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])_uv.Clone(); } set { _uv = (Vector2[])value.Clone(); } }
        public Color32[] colors32 { get { return (Color32[])_colors32.Clone(); } set { _colors32 = (Color32[])value.Clone(); } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])value.Clone(); } }

        public Bounds bounds {
            get {
                if (_vertices.Length == 0) return new Bounds();
                var b = new Bounds(_vertices[0], Vector3.zero);
                foreach (Vector3 v in _vertices) b.Encapsulate(v);
                return b;
            }
        }

        /// <summary>Each vertex's normal is the normalized sum of its triangles' normals.</summary>
        public void RecalculateNormals() {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3) {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        public void Optimize() { }
    }

    /// <summary>A shader by name; nothing is compiled.</summary>
    public class Shader : Object {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        Shader() { }

        public static Shader Find(string name) { return new Shader { name = name }; }

        public static int PropertyToID(string name) {
            int id;
            if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static void WarmupAllShaders() { }
    }

    /// <summary>A shader and its property values; color is "_Color" and mainTexture "_MainTex".</summary>
    public class Material : Object {
        static Material spritesDefault;
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        public Shader shader;

        static Material() { Engine.Resetting += () => spritesDefault = null; }

        /// <summary>The material every new SpriteRenderer starts with.</summary>
        internal static Material SpritesDefault {
            get { return spritesDefault ?? (spritesDefault = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" }); }
        }

        Material() : this((Shader)null) { }

        public Material(Shader shader) {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
            color = Color.white;
        }

        public Material(Material source) {
            shader = source.shader;
            name = source.name;
            foreach (var p in source.colors) colors[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
            foreach (var p in source.vectors) vectors[p.Key] = p.Value;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture {
            get {
                Texture t;
                return textures.TryGetValue(Shader.PropertyToID("_MainTex"), out t) ? t : null;
            }
            set { textures[Shader.PropertyToID("_MainTex")] = value; }
        }

        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int id) {
            Color c;
            return colors.TryGetValue(id, out c) ? c : Color.clear;
        }
        public void SetColor(string name, Color value) { colors[Shader.PropertyToID(name)] = value; }
        public void SetColor(int id, Color value) { colors[id] = value; }

        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int id) {
            float f;
            return floats.TryGetValue(id, out f) ? f : 0f;
        }
        public void SetFloat(string name, float value) { floats[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int id, float value) { floats[id] = value; }

        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int id) {
            Vector4 v;
            return vectors.TryGetValue(id, out v) ? v : new Vector4();
        }
        public void SetVector(string name, Vector4 value) { vectors[Shader.PropertyToID(name)] = value; }
        public void SetVector(int id, Vector4 value) { vectors[id] = value; }
    }

    public class Texture : Object {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
    }

    /// <summary>A texture of a size; a blank placeholder (art that isn't here) is 100 x 100 pixels.</summary>
    public class Texture2D : Texture {
        Texture2D() : this(100, 100) { }
        public Texture2D(int width, int height) {
            w = width;
            h = height;
        }
    }

    /// <summary>A part of a texture shown at pixelsPerUnit pixels per world unit, around its pivot.
    /// A blank placeholder covers a whole 100 x 100 texture at 100 pixels per unit, pivot in the middle.</summary>
    public class Sprite : Object {
        Texture2D _texture;
        Rect _rect;
        Vector2 _pivot;      // in pixels from the rect's bottom left
        float _pixelsPerUnit;

        Sprite() : this(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f), 100f) { }

        Sprite(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            _texture = texture;
            _rect = rect;
            _pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            _pixelsPerUnit = pixelsPerUnit;
        }

        /// <summary>pivot is relative to the rect: (0.5, 0.5) is its centre.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) {
            return new Sprite(texture, rect, pivot, pixelsPerUnit);
        }

        public Texture2D texture { get { return _texture; } }
        public Rect textureRect { get { return _rect; } }

        /// <summary>The sprite's box in its object's local space, the pivot at the origin.</summary>
        public Bounds bounds {
            get {
                Vector2 size = _rect.size / _pixelsPerUnit;
                Vector2 centre = (_rect.size / 2f - _pivot) / _pixelsPerUnit;
                return new Bounds(centre, size);
            }
        }
    }

    public class Light : Behaviour {
        public float intensity = 1f;
    }

    public class GUIText : Behaviour {
        public string text = "";
    }

    /// <summary>Editor drawing; nothing is drawn.</summary>
    public static class Gizmos {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }

    /// <summary>Emits particles while it plays (emissionRate a second, on scaled time) and on Emit, and
    /// counts them. Plays by itself when its object becomes active, if playOnAwake; Play and Stop
    /// include the particle systems below it.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component {
        public bool playOnAwake = true;
        public bool enableEmission = true;
        public float emissionRate = 10f;
        public Color startColor = Color.white;
        public float startLifetime = 5f;
        [NonSerialized] bool playing, awake;
        [NonSerialized] float pending;

        /// <summary>Stand-in: particles emitted since the object was made, by emission and by Emit.</summary>
        [NonSerialized] public int EmittedCount;

        public ParticleSystem() { FrameTicker<ParticleSystem>.Register(this, p => p.Tick()); }

        public bool isPlaying { get { Wake(); return playing; } }

        public void Play() {
            foreach (ParticleSystem p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) {
                p.awake = true;
                p.playing = true;
            }
        }
        public void Stop() {
            foreach (ParticleSystem p in gameObject.GetComponentsInChildren<ParticleSystem>(true)) {
                p.awake = true;
                p.playing = false;
                p.pending = 0f;
            }
        }

        public void Emit(int count) { EmittedCount += count; }
        public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color) { EmittedCount++; }

        void Wake() {
            if (awake || gameObject == null || gameObject.isAsset || !gameObject.activeInHierarchy) return;
            awake = true;
            if (playOnAwake) playing = true;
        }

        void Tick() {
            if (!gameObject.activeInHierarchy) {
                awake = playing = false;
                return;
            }
            Wake();
            if (!playing || !enableEmission) return;
            pending += emissionRate * Time.deltaTime;
            for (; pending >= 1f; pending -= 1f) EmittedCount++;
        }
    }

    /// <summary>Components of one type that advance once a frame (Engine.FrameUpdated); not Unity API.
    /// Prefab (asset) components are skipped, and everything is forgotten on Engine.Reset.</summary>
    internal static class FrameTicker<T> where T : Component {
        static readonly List<T> items = new List<T>();
        static Action<T> tick;

        internal static void Register(T c, Action<T> onFrame) {
            if (tick == null) {
                tick = onFrame;
                Engine.FrameUpdated += Run;
                Engine.Resetting += items.Clear;
            }
            items.Add(c);
        }

        static void Run() {
            items.RemoveAll(c => c.destroyed);
            foreach (T c in items.ToArray()) {
                if (!c.destroyed && c.attachedTo != null && !c.attachedTo.isAsset && !c.attachedTo.destroyed) tick(c);
            }
        }
    }
}
