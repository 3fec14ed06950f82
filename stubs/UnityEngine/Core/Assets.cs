// Stand-in for the Unity engine's assets and scene helpers: Camera, Ray, Texture/Texture2D, Sprite, Material, Shader,
// ScriptableObject, Animator with RuntimeAnimatorController and its parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_Origin, m_Direction;
        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
        public Vector3 origin { get => m_Origin; set => m_Origin = value; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }

        // The first enabled camera tagged MainCamera, as Unity looks it up.
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        private Vector2 HalfExtent(float depth)
        {
            float h = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float d = orthographic ? 1f : local.z;
            var e = HalfExtent(d);
            if (e.x == 0f || e.y == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / e.x * 0.5f + 0.5f, local.y / e.y * 0.5f + 0.5f, local.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var v = WorldToViewportPoint(p);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            var e = HalfExtent(orthographic ? 1f : s.z);
            float vx = Screen.width > 0 ? s.x / Screen.width : 0.5f, vy = Screen.height > 0 ? s.y / Screen.height : 0.5f;
            var local = new Vector3((vx - 0.5f) * 2f * e.x, (vy - 0.5f) * 2f * e.y, s.z);
            return transform.position + transform.rotation * local;
        }
        public Ray ScreenPointToRay(Vector3 s)
        {
            if (orthographic)
                return new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), transform.forward);
            var p = ScreenToWorldPoint(new Vector3(s.x, s.y, 1f));
            return new Ray(transform.position, p - transform.position);
        }
    }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public sealed class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private static Texture2D white;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_Pixels = new Color[Math.Max(0, width * height)];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (Object.IsNull(white))
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    white.SetPixels(Array.ConvertAll(new Color[16], _ => Color.white));
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = c; }
        public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];
        public void SetPixels(Color[] colors) => Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        // Uploads to the GPU in Unity; the stand-in keeps pixels on the CPU side only, so there is nothing to upload.
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public bool packed => false;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0u, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0u, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
            };
        }
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        // The engine's shader table: every shader name resolves to one shared Shader.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!shaders.TryGetValue(name, out var s) || Object.IsNull(s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
        public static int PropertyToID(string name) => Animator.StringToHash(name);
    }

    public class Material : Object
    {
        private Dictionary<string, object> m_Properties = new Dictionary<string, object>();
        private HashSet<string> m_Keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            m_Properties = new Dictionary<string, object>(source.m_Properties);
            m_Keywords = new HashSet<string>(source.m_Keywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public bool HasProperty(string n) => m_Properties.ContainsKey(n);
        public void SetColor(string n, Color c) => m_Properties[n] = c;
        public Color GetColor(string n) => m_Properties.TryGetValue(n, out var v) && v is Color c ? c : Color.white;
        public void SetFloat(string n, float f) => m_Properties[n] = f;
        public float GetFloat(string n) => m_Properties.TryGetValue(n, out var v) && v is float f ? f : 0f;
        public void SetInt(string n, int i) => SetFloat(n, i);
        public int GetInt(string n) => (int)GetFloat(n);
        public void SetTexture(string n, Texture t) => m_Properties[n] = t;
        public Texture GetTexture(string n) => m_Properties.TryGetValue(n, out var v) ? v as Texture : null;
        public void SetVector(string n, Vector4 v) => m_Properties[n] = v;
        public Vector4 GetVector(string n) => m_Properties.TryGetValue(n, out var v) && v is Vector4 x ? x : Vector4.zero;
        public void EnableKeyword(string k) => m_Keywords.Add(k);
        public void DisableKeyword(string k) => m_Keywords.Remove(k);
        public bool IsKeywordEnabled(string k) => m_Keywords.Contains(k);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    // Stand-in API: in Unity the parameters come from the controller asset; here the game's stand-in passes them in.
    public class RuntimeAnimatorController : Object
    {
        internal AnimatorControllerParameter[] m_Parameters;
        public RuntimeAnimatorController(params AnimatorControllerParameter[] parameters)
        {
            m_Parameters = parameters ?? new AnimatorControllerParameter[0];
        }
    }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    // Holds the parameter values per name hash; it plays no animation.
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Values = new Dictionary<int, float>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name ?? "") { h ^= ch; h *= 16777619; }
            return (int)h;
        }

        public AnimatorControllerParameter[] parameters => runtimeAnimatorController?.m_Parameters == null
            ? new AnimatorControllerParameter[0] : (AnimatorControllerParameter[])runtimeAnimatorController.m_Parameters.Clone();
        public int parameterCount => parameters.Length;
        public AnimatorControllerParameter GetParameter(int index) => parameters[index];

        private float Get(int id)
        {
            if (m_Values.TryGetValue(id, out float v)) return v;
            foreach (var p in parameters)
                if (p.nameHash == id)
                    return p.type == AnimatorControllerParameterType.Float ? p.defaultFloat
                        : p.type == AnimatorControllerParameterType.Int ? p.defaultInt : p.defaultBool ? 1f : 0f;
            return 0f;
        }

        public void SetBool(string name, bool value) => m_Values[StringToHash(name)] = value ? 1f : 0f;
        public void SetBool(int id, bool value) => m_Values[id] = value ? 1f : 0f;
        public bool GetBool(string name) => Get(StringToHash(name)) != 0f;
        public bool GetBool(int id) => Get(id) != 0f;
        public void SetFloat(string name, float value) => m_Values[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => m_Values[id] = value;
        public float GetFloat(string name) => Get(StringToHash(name));
        public float GetFloat(int id) => Get(id);
        public void SetInteger(string name, int value) => m_Values[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => m_Values[id] = value;
        public int GetInteger(string name) => (int)Get(StringToHash(name));
        public int GetInteger(int id) => (int)Get(id);
        public void SetTrigger(string name) => m_Values[StringToHash(name)] = 1f;
        public void SetTrigger(int id) => m_Values[id] = 1f;
        public void ResetTrigger(string name) => m_Values[StringToHash(name)] = 0f;
        public void ResetTrigger(int id) => m_Values[id] = 0f;
    }
}
