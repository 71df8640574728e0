// A stand-in for the Unity engine: textures, sprites, renderers, camera, resources and screenshots.
// There is no renderer: what would be drawn is only held.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    /// <summary>Pixels held in memory, row 0 at the bottom.</summary>
    public sealed class Texture2D : Texture
    {
        private Color[] pixels;

        /// <summary>
        /// The format and mipChain arguments are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        internal static Texture2D FromPng(byte[] png)
        {
            ImageResult image = ImageResult.FromMemory(png, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Texture2D texture = new(image.Width, image.Height, TextureFormat.RGBA32, false);
            for (int i = 0; i < texture.pixels.Length; i++)
            {
                // The file's first row is the top one.
                int at = ((image.Height - 1 - i / image.Width) * image.Width + i % image.Width) * 4;
                texture.pixels[i] = new Color(image.Data[at] / 255f, image.Data[at + 1] / 255f, image.Data[at + 2] / 255f, image.Data[at + 3] / 255f);
            }
            return texture;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
                Array.Copy(pixels, (y + row) * width + x, block, row * blockWidth, blockWidth);
            return block;
        }

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        /// <summary>
        /// Apply does nothing here; in Unity it uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Bounds bounds { get; private set; }

        /// <summary>The bounds are the rect in world units, around the pivot.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The texture is not kept: the sprite holds only its bounds, unlike Unity's sprite,
            // which references its texture.
            Vector3 size = new(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
            return new Sprite { bounds = new Bounds(new Vector3((0.5f - pivot.x) * size.x, (0.5f - pivot.y) * size.y), size) };
        }
    }

    public sealed class Material : Object { }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public bool useWorldSpace { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; }
        public Color endColor { get; set; }

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Any camera counts here. Unity's Camera.main is the first enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => FindFirstObjectByType<Camera>();
        public float orthographicSize { get; set; } = 5f;
    }

    public static class Resources
    {
        /// <summary>Loads from the Resources folder beside the program: a PNG as a Texture2D, a .mat as a Material.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object asset = typeof(T) == typeof(Texture2D) && File.Exists(file + ".png") ? Texture2D.FromPng(File.ReadAllBytes(file + ".png"))
                : typeof(T) == typeof(Material) && File.Exists(file + ".mat") ? new Material()
                : null;
            if (asset != null) asset.name = Path.GetFileName(path);
            return (T)asset;
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Without a renderer the picture is blank, the screen's size.</summary>
        public static void CaptureScreenshot(string filename)
        {
            using FileStream file = File.Create(filename);
            new ImageWriter().WritePng(new byte[Screen.width * Screen.height * 3], Screen.width, Screen.height, StbImageWriteSharp.ColorComponents.RedGreenBlue, file);
        }
    }

    /// <summary>Editor drawing: nothing to draw here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
