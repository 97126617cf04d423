// Stand-in for Unity's Shader, Material, Texture, Texture2D, Sprite, their enums and the mesh IndexFormat (UnityEngine,
// UnityEngine.Rendering): plain replacement written for this mod's tests; not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using StbImageSharp;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off, On, TwoSided, ShadowsOnly,
    }

    public enum IndexFormat
    {
        UInt16, UInt32,
    }

    public enum GraphicsDeviceType
    {
        Direct3D11 = 2, Null = 4, OpenGLCore = 17, Vulkan = 21,
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, BGRA32 = 14,
    }

    public enum TextureWrapMode
    {
        Repeat, Clamp, Mirror, MirrorOnce,
    }

    public enum FilterMode
    {
        Point, Bilinear, Trilinear,
    }

    public sealed partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal readonly HashSet<int> properties = new HashSet<int>();

        /// <summary>
        /// Unity has no public Shader constructor. This stub builds a shader from a name and a list
        /// of property names, and HasProperty answers only from that list.
        /// </summary>
        public Shader(string name, params string[] propertyNames)
        {
            this.name = name;
            foreach (var p in propertyNames) properties.Add(PropertyToID(p));
        }

        public static Shader Find(string name) => Engine.Live<Shader>().FirstOrDefault(s => s.name == name);

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
    }

    public partial class Material : Object
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly List<string> keywords = new List<string>();
        int queue = -1;

        public Material(Shader shader)
        {
            if (shader is null) throw new ArgumentNullException(nameof(shader));
            this.shader = shader;
        }

        public Material(Material source) : this(source.shader)
        {
            name = source.name;
            foreach (var pair in source.values) values[pair.Key] = pair.Value;
            keywords.AddRange(source.keywords);
            queue = source.queue;
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            // With no queue set, this stub always reports 2000, while Unity reports the shader's
            // own render queue.
            get => queue >= 0 ? queue : 2000;
            set => queue = value;
        }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => shader is not null && shader.properties.Contains(nameID);

        T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);

        public void EnableKeyword(string keyword)
        {
            if (!keywords.Contains(keyword)) keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public partial class Texture : Object
    {
        [field: SerializeField] public int width { get; protected set; }
        [field: SerializeField] public int height { get; protected set; }
        [field: SerializeField] public TextureWrapMode wrapMode { get; set; }
        [field: SerializeField] public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed partial class Texture2D : Texture
    {
        [SerializeField] private byte[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
        {
        }

        /// <summary>
        /// textureFormat, mipChain and linear are ignored here, so the texture always holds four
        /// bytes per pixel, while Unity sizes the data by format and mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            pixels = new byte[Math.Max(0, width * height * 4)];
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                pixels = image.Data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public sealed partial class Sprite : Object
    {
        [field: SerializeField] public Texture2D texture { get; private set; }
        [field: SerializeField] public Rect rect { get; private set; }

        Sprite()
        {
        }

        /// <summary>
        /// pivot and pixelsPerUnit are dropped by this stub, while Unity's Sprite.Create keeps them
        /// on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }
}
