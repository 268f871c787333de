// Stand-in for Unity's engine (not Unity): RenderTexture, Material, Shader globals, RenderSettings and
// renderers; nothing is drawn, they only keep their values.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> released = new List<RenderTexture>();

        private int w;
        private int h;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            w = width;
            h = height;
            this.depth = depth;
            this.format = format;
        }

        public override int width
        {
            get { return w; }
            set { w = value; }
        }

        public override int height
        {
            get { return h; }
            set { h = value; }
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        /// <summary>
        /// Hands back a released temporary texture of the same size, depth and format, else a new
        /// one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            // Released textures stay in this list until a matching request takes them, whereas
            // Unity's pool also frees temporaries left unused for a few frames.
            for (int i = 0; i < released.Count; i++)
            {
                RenderTexture rt = released[i];
                if (rt.w == width && rt.h == height && rt.depth == depthBuffer && rt.format == format)
                {
                    released.RemoveAt(i);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !released.Contains(temp))
            {
                released.Add(temp);
            }
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        private Shader()
        {
        }

        // Nothing reads the floats back.
        public static void SetGlobalFloat(string name, float value)
        {
        }

        public static void SetGlobalColor(string name, Color value)
        {
            colors[name] = value;
        }

        public static Color GetGlobalColor(string name)
        {
            Color value;
            colors.TryGetValue(name, out value);
            return value;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>
        /// A copy of source: its shader, name and values.
        /// </summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            vectors = new Dictionary<string, Vector4>(source.vectors);
        }

        public Shader shader { get; set; }

        public void SetVector(string name, Vector4 value)
        {
            vectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            Vector4 value;
            vectors.TryGetValue(name, out value);
            return value;
        }
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = Color.gray;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }
}
