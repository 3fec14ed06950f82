// Stand-in for the Unity engine's assets and scene helpers: Camera (with Ray), Texture2D, Sprite, Material,
// ScriptableObject, Animator with RuntimeAnimatorController and its parameters.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    // A perspective camera looking along its transform's forward (z), fieldOfView vertical, covering the whole screen.
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        private Vector2 HalfExtent(float depth)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
            return new Vector2(h * Screen.width / Math.Max(1, Screen.height), h);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            var e = HalfExtent(local.z);
            if (e.x == 0f || e.y == 0f) return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, local.z);
            return new Vector3((local.x / e.x * 0.5f + 0.5f) * Screen.width, (local.y / e.y * 0.5f + 0.5f) * Screen.height, local.z);
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            var e = HalfExtent(1f);
            var local = new Vector3((s.x / Math.Max(1, Screen.width) - 0.5f) * 2f * e.x, (s.y / Math.Max(1, Screen.height) - 0.5f) * 2f * e.y, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D white;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D whiteTexture => Object.IsNull(white) ? white = new Texture2D(4, 4) { name = "UnityWhite" } : white;
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        // pivot is given normalised (0..1 of rect) and read back in pixels, as in Unity.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite
        {
            texture = texture,
            rect = rect,
            pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            pixelsPerUnit = pixelsPerUnit,
        };
    }

    public class Material : Object
    {
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
        }
        public Color color { get; set; } = Color.white;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; } = "";
        public AnimatorControllerParameterType type { get; set; }
        public int nameHash => Animator.StringToHash(name);
        public float defaultFloat { get; set; }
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

    // Holds the parameter values per name hash; it plays no animation.
    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Values = new Dictionary<int, float>();
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char ch in name ?? "") { h ^= ch; h *= 16777619; }
            return (int)h;
        }

        public AnimatorControllerParameter[] parameters => runtimeAnimatorController?.m_Parameters == null
            ? new AnimatorControllerParameter[0] : (AnimatorControllerParameter[])runtimeAnimatorController.m_Parameters.Clone();

        private float Get(int id)
        {
            if (m_Values.TryGetValue(id, out float v)) return v;
            foreach (var p in parameters)
                if (p.nameHash == id) return p.type == AnimatorControllerParameterType.Float ? p.defaultFloat : p.defaultBool ? 1f : 0f;
            return 0f;
        }

        public void SetBool(string name, bool value) => m_Values[StringToHash(name)] = value ? 1f : 0f;
        public void SetBool(int id, bool value) => m_Values[id] = value ? 1f : 0f;
        public bool GetBool(string name) => Get(StringToHash(name)) != 0f;
        public bool GetBool(int id) => Get(id) != 0f;
        public void SetFloat(string name, float value) => m_Values[StringToHash(name)] = value;
        public float GetFloat(string name) => Get(StringToHash(name));
        public void SetTrigger(string name) => m_Values[StringToHash(name)] = 1f;
    }
}
