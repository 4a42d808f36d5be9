// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement), with only the members that
// Nice Mode and its start call. No engine loop runs: the host sends Awake, Start and the rest with
// GameObject.SendMessage, and a GameObject has no child objects, only its own components.
// The colour maths is real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal static readonly List<Object> All = new List<Object>();
        readonly int id = ++lastId;

        public Object()
        {
            All.Add(this);
        }

        public string name { get; set; }

        public int GetInstanceID()
        {
            return id;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        // A GameObject made at run time lives in the loaded scene.
        public Scene scene { get; } = new Scene(1);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            return component;
        }

        // Calls the named method, private ones too, on each component, as the engine calls Awake or Start.
        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToArray())
            {
                var method = component.GetType().GetMethod(methodName,
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                // A component without the method is skipped silently, while Unity's SendMessage by
                // default logs an error when nothing receives the message.
                if (method != null) method.Invoke(component, null);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        /// <summary>
        /// includeInactive is ignored, and only this object's own components are searched.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.components.OfType<T>().ToArray();
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class ScriptableObject : Object
    {
    }

    public class Renderer : Component
    {
        public Material[] sharedMaterials { get; set; } = new Material[0];
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class Shader : Object
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public bool HasProperty(string property)
        {
            // True only once a colour has been set for the property; Unity answers from the
            // material's shader, whatever has been set.
            return colors.ContainsKey(property);
        }

        public Color GetColor(string property)
        {
            Color color;
            colors.TryGetValue(property, out color);
            return color;
        }

        public void SetColor(string property, Color color)
        {
            colors[property] = color;
        }

        public void EnableKeyword(string keyword)
        {
            keywords.Add(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return keywords.Contains(keyword);
        }
    }

    public static class Resources
    {
        // Every object of type T made so far.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            // Nothing is ever removed from All, so objects made by earlier work, earlier tests
            // included, stay in the result; Unity returns only objects still loaded.
            return Object.All.OfType<T>().ToArray();
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public float maxColorComponent
        {
            get { return Math.Max(r, Math.Max(g, b)); }
        }

        public static Color operator *(Color c, float f)
        {
            return new Color(c.r * f, c.g * f, c.b * f, c.a * f);
        }

        public static Color Lerp(Color from, Color to, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t,
                from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
        }

        public static Color HSVToRGB(float h, float s, float v)
        {
            float sector = h * 6f;
            int i = (int)Math.Floor(sector);
            float f = sector - i;
            float p = v * (1f - s), q = v * (1f - s * f), t = v * (1f - s * (1f - f));
            switch (i % 6)
            {
                case 0: return new Color(v, t, p);
                case 1: return new Color(q, v, p);
                case 2: return new Color(p, v, t);
                case 3: return new Color(p, q, v);
                case 4: return new Color(t, p, v);
                default: return new Color(v, p, q);
            }
        }

        public static void RGBToHSV(Color c, out float h, out float s, out float v)
        {
            float max = c.maxColorComponent, delta = max - Math.Min(c.r, Math.Min(c.g, c.b));
            v = max;
            s = max > 0f ? delta / max : 0f;
            if (delta <= 0f) h = 0f;
            else if (max == c.r) h = (c.g - c.b) / delta;
            else if (max == c.g) h = 2f + (c.b - c.r) / delta;
            else h = 4f + (c.r - c.g) / delta;
            h /= 6f;
            if (h < 0f) h += 1f;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public static class ColorUtility
    {
        // #RGB, #RRGGBB or #RRGGBBAA; false for anything else.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default(Color);
            // Unity also accepts #RGBA and colour names such as red; this stub returns false for
            // both.
            if (htmlString == null || !htmlString.StartsWith("#")) return false;
            var hex = htmlString.Substring(1);
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6) hex += "FF";
            uint rgba;
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out rgba)) return false;
            color = new Color((rgba >> 24) / 255f, (rgba >> 16 & 0xFF) / 255f, (rgba >> 8 & 0xFF) / 255f, (rgba & 0xFF) / 255f);
            return true;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3}, {3:F3})", x, y, z, w);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int handle;

        internal Scene(int handle)
        {
            this.handle = handle;
        }

        public bool IsValid()
        {
            return handle != 0;
        }
    }
}
