// Stand-in for the game engine's rendering (UnityEngine), plainly: nothing is drawn. Each enabled camera
// fills its target texture, or the screen, with its background colour at the end of a frame; textures
// are real pixel buffers that can be read back.
using System;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode { Depth = 1 }
    public enum LightShadows { None, Hard }
    public enum RenderTextureFormat { Default }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public bool orthographic;
        public float orthographicSize = 5;
        public float nearClipPlane = 0.3f;
        public bool allowMSAA = true;
        public DepthTextureMode depthTextureMode;
        public RenderTexture targetTexture;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Engine.Find<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        internal static void RenderAll()
        {
            foreach (Camera c in Engine.Find<Camera>().ToArray())
                if (c.enabled)
                    (c.targetTexture ?? Screen.buffer).Fill(c.backgroundColor);
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
        public LightShadows shadows;
    }

    public static class QualitySettings
    {
        public static float shadowDistance = 150;
    }

    public static class RenderSettings
    {
        public static Material skybox = new Material(Shader.Find("Skybox/Procedural"));
    }

    public class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;

        public Material(Shader shader) { this.shader = shader; name = shader?.name; }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            name = source.name;
        }

        // Nothing is drawn: shader values are not kept.
        public void SetFloat(string propertyName, float value) { }
    }

    public class Renderer : Component
    {
        Material[] slots = new Material[0];

        /// <summary>A copy of the slots; assign the array back to change them.</summary>
        public Material[] sharedMaterials { get => (Material[])slots.Clone(); set => slots = (Material[])value.Clone(); }
        public Material[] materials { get => (Material[])slots.Clone(); set => slots = (Material[])value.Clone(); }
        /// <summary>No mesh: the bounds are the object's position.</summary>
        public Bounds bounds => new Bounds { min = transform.position, max = transform.position };
    }

    public class MeshRenderer : Renderer { }

    /// <summary>A pixel buffer: one colour until a pixel of its own is set.</summary>
    public class Texture : Object
    {
        Color fill;
        Color[] pixels;

        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        internal bool Uniform => pixels == null;

        internal Color Sample(int x, int y) =>
            pixels == null ? fill : pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];

        internal void Fill(Color color)
        {
            fill = color;
            pixels = null;
        }

        internal void Put(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            pixels ??= Enumerable.Repeat(fill, width * height).ToArray();
            pixels[y * width + x] = color;
        }

        /// <summary>Copies a block of source to (destX, destY).</summary>
        internal void Copy(Texture source, Rect block, int destX, int destY)
        {
            if (source.Uniform && destX <= 0 && destY <= 0 && block.width - destX >= width && block.height - destY >= height)
                Fill(source.fill);
            else
                for (int y = 0; y < (int)block.height; y++)
                    for (int x = 0; x < (int)block.width; x++)
                        Put(destX + x, destY + y, source.Sample((int)block.x + x, (int)block.y + y));
        }
    }

    public static class Graphics
    {
        /// <summary>Copies source into dest, scaled to dest's size.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (source.Uniform)
                dest.Fill(source.Sample(0, 0));
            else
                for (int y = 0; y < dest.height; y++)
                    for (int x = 0; x < dest.width; x++)
                        dest.Put(x, y, source.Sample(x * source.width / dest.width, y * source.height / dest.height));
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Color GetPixel(int x, int y) => Sample(x, y);
        public Color[] GetPixels() => Enumerable.Range(0, width * height).Select(i => Sample(i % width, i / width)).ToArray();
        // Pixels are kept as they are set: nothing to upload.
        public void Apply() { }

        /// <summary>Copies a block of RenderTexture.active, or of the screen when none is active, to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY) => Copy(RenderTexture.active ?? Screen.buffer, source, destX, destY);
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public static class Screen
    {
        static RenderTexture screen;

        public static int width { get; private set; } = 960;
        public static int height { get; private set; } = 540;
        public static float dpi { get; set; } = 160;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            screen = null;
        }

        /// <summary>What the cameras without a target texture draw into.</summary>
        internal static RenderTexture buffer => screen ??= new RenderTexture(width, height, 24);
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        /// <summary>Hermite spline with flat tangents through the keys; clamped to the first and last key outside them.</summary>
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0;
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time)
                    continue;
                float t = (time - a.time) / (b.time - a.time), t2 = t * t, t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * a.value + (-2 * t3 + 3 * t2) * b.value;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
