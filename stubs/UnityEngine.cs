// Stand-in for the Unity engine: only the members the plug-in calls. Objects, components and
// frames are plain managed state; nothing is rendered. A host drives frames through Time and
// Input and calls Update/OnGUI of the components that were added.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Object : Il2CppSystem.Object
    {
        /// <summary>Every object alive, as FindObjectsOfTypeAll sees them.</summary>
        internal static readonly List<Object> Live = new();
        internal bool KeptOnLoad;
        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        public Object() { Live.Add(this); }
        public override string ToString() => name;
        /// <summary>
        /// Only a null test: in Unity a destroyed object tests false, but an object passed to
        /// Destroy still tests true here.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null;
        public static T Instantiate<T>(T original) where T : Object
        {
            // A shallow MemberwiseClone, so reference fields such as a GameObject's component list
            // are shared with the original, whereas Unity clones the components.
            var copy = (T)original.MemberwiseClone();
            Live.Add(copy);
            copy.name = original.name + "(Clone)";
            return copy;
        }
        public static void DontDestroyOnLoad(Object target) => target.KeptOnLoad = true;
        /// <summary>
        /// Only drops the object from Live, at once; Unity destroys at the end of the frame and
        /// takes a GameObject's components with it.
        /// </summary>
        public static void Destroy(Object obj) => Live.Remove(obj);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointer) { }
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = Vector3.forward;
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new();
        public Transform transform { get; }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        /// <summary>Adds the component; a type injected into IL2CPP is made through its pointer constructor.</summary>
        public T AddComponent<T>() where T : Component
        {
            var ctor = typeof(T).GetConstructor(new[] { typeof(IntPtr) });
            // Unlike Unity, which calls Awake when a component is added, this calls no Awake; a
            // type with an IntPtr constructor gets IntPtr.Zero.
            var c = ctor != null ? (T)ctor.Invoke(new object[] { IntPtr.Zero }) : Activator.CreateInstance<T>();
            c.gameObject = this;
            _components.Add(c);
            return c;
        }
        public T GetComponent<T>() where T : Component => _components.OfType<T>().FirstOrDefault();
        public IReadOnlyList<Component> Components => _components;
        public static IEnumerable<GameObject> All => Live.OfType<GameObject>().ToList();
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Settable here; Unity's Camera.main is read-only and finds the enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main { get; set; }
    }

    public static class Resources
    {
        public static Il2CppReferenceArray<Object> FindObjectsOfTypeAll(Il2CppSystem.Type type) =>
            new(Object.Live.Where(o => type.Managed.IsInstanceOfType(o)).ToList());
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 down => new(0, -1, 0);
        public static Vector3 forward => new(0, 0, 1);
        public static Vector3 zero => default;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized { get { var m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal)
        {
            var sq = Dot(normal, normal);
            return sq < 1e-12f ? v : v - normal * (Dot(v, normal) / sq);
        }
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1, 1);
        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public static class Mathf
    {
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Max(params float[] v) => v.Max();
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Min(params float[] v) => v.Min();
        public static float Exp(float p) => MathF.Exp(p);
        public static float Log(float f) => MathF.Log(f);
        public static float Log(float f, float p) => MathF.Log(f) / MathF.Log(p);
        public static float Round(float f) => MathF.Round(f, MidpointRounding.ToEven);
        public static float Floor(float f) => MathF.Floor(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static bool Approximately(float a, float b) =>
            MathF.Abs(b - a) < MathF.Max(1e-6f * MathF.Max(MathF.Abs(a), MathF.Abs(b)), float.Epsilon * 8f);
    }

    public static class Random
    {
        private static System.Random _rng = new();
        /// <summary>Seeds the generator, as Random.InitState does.</summary>
        public static void InitState(int seed) => _rng = new System.Random(seed);
        /// <summary>
        /// NextDouble never reaches 1, so value and the float Range never give their top end;
        /// Unity's both include it.
        /// </summary>
        public static float value => (float)_rng.NextDouble();
        public static float Range(float min, float max) => min + (float)_rng.NextDouble() * (max - min);
        public static int Range(int min, int max) => max <= min ? min : _rng.Next(min, max);
    }

    /// <summary>Frame time; the host advances it each frame.</summary>
    public static class Time
    {
        public static float time { get; set; }
        public static float deltaTime { get; set; } = 1f / 60f;
        public static float unscaledTime { get; set; }
        public static float realtimeSinceStartup { get; set; }
        public static int frameCount { get; set; }

        /// <summary>Moves every clock on by one frame of the given length.</summary>
        public static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            frameCount++;
        }
    }

    /// <summary>Keys pressed this frame; the host presses them and clears them after the frame.</summary>
    /// <summary>The engine's frame: every live behaviour's Update, then OnGUI; keys last one frame.</summary>
    public static class PlayerLoop
    {
        private const System.Reflection.BindingFlags Any =
            System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;

        public static void Frame(float dt)
        {
            Time.Advance(dt);
            GUI.Drawn.Clear();
            // Only enabled behaviours count, and only Update and OnGUI are called, once each per
            // frame; Unity also runs Awake, Start and LateUpdate and may call OnGUI several times
            // a frame.
            var behaviours = GameObject.All.SelectMany(g => g.Components).OfType<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (var method in new[] { "Update", "OnGUI" })
                foreach (var b in behaviours)
                    b.GetType().GetMethod(method, Any, null, Type.EmptyTypes, null)?.Invoke(b, null);
            Input.Down.Clear();
        }
    }

    public static class Input
    {
        public static readonly HashSet<KeyCode> Down = new();
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public class Font : Object
    {
        /// <summary>
        /// The size is ignored, and the font is only named after the first OS font name.
        /// </summary>
        public static Font CreateDynamicFontFromOSFont(Il2CppStringArray fontnames, int size) =>
            new() { name = fontnames.FirstOrDefault() ?? "" };
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public bool richText { get; set; }
        public Font font { get; set; }
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { fontSize = other.fontSize; richText = other.richText; font = other.font; }
    }

    public class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new();
        public GUIStyle box { get; set; } = new();
    }

    /// <summary>Immediate-mode drawing, recorded instead of rendered.</summary>
    public static class GUI
    {
        public static GUISkin skin { get; set; } = new();
        /// <summary>What the last frame drew; each frame starts it anew.</summary>
        public static readonly List<string> Drawn = new();
        public static void Box(Rect position, string text) => Drawn.Add("box " + text);
        public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add(text);
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        /// <summary>RGBA bytes, row by row.</summary>
        internal byte[] Pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => Resize(width, height);
        internal void Resize(int w, int h) { width = w; height = h; Pixels = new byte[w * h * 4]; }
        /// <summary>Reads from the active render texture; this stand-in's render textures hold no pixels.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format) =>
            new() { width = width, height = height };
        public static void ReleaseTemporary(RenderTexture rt) => Destroy(rt);
    }

    public static class Graphics
    {
        /// <summary>
        /// Copies nothing, unlike Unity; with ReadPixels also doing nothing, a texture read back
        /// this way keeps the pixels it already had.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new() { texture = texture, textureRect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    /// <summary>PNG in and out: reads the size from the header; writes an RGBA image.</summary>
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// Unlike Unity, which decodes PNG and JPG into the texture, this accepts only PNG, reads
        /// only the size from IHDR, and gives the resized texture a new, zeroed pixel array.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // The signature, then the IHDR chunk: length, "IHDR", width, height (big-endian).
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(Signature)) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            if (w <= 0 || h <= 0) return false;
            tex.Resize(w, h);
            return true;
        }

        public static byte[] EncodeToPNG(Texture2D tex)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < tex.height; y++)
            {
                raw.WriteByte(0); // no filter
                raw.Write(tex.Pixels, y * tex.width * 4, tex.width * 4);
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) raw.WriteTo(z);

            var png = new MemoryStream();
            png.Write(Signature);
            var ihdr = new byte[13];
            WriteBigEndian(ihdr, 0, (uint)tex.width);
            WriteBigEndian(ihdr, 4, (uint)tex.height);
            ihdr[8] = 8; ihdr[9] = 6; // 8 bits, RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteBigEndian(byte[] b, int at, uint v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteBigEndian(head, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(data);
            var crc = new byte[4];
            WriteBigEndian(crc, 0, Crc(head.Skip(4).Concat(data)));
            s.Write(crc);
        }

        private static uint Crc(IEnumerable<byte> bytes)
        {
            uint c = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                c ^= b;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
        }
        /// <summary>
        /// True only for a colour set on this material; Unity's HasProperty asks whether the shader
        /// declares the property.
        /// </summary>
        public bool HasProperty(string name) => _colors.ContainsKey(name);
        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : default;
        public void SetColor(string name, Color value) => _colors[name] = value;
    }
}
