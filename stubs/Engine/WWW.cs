// Stand-in for the game engine's web requests (WWW, WWWForm) and textures (Texture2D, Sprite), with HttpClient and SkiaSharp.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using SkiaSharp;

namespace UnityEngine
{
    /// <summary>A real HTTP GET, through HttpClient's default proxy; file:/// addresses are read from disk.</summary>
    public class WWW : YieldInstruction, IDisposable
    {
        volatile bool done;
        byte[] data;

        public string url { get; }
        public string error { get; private set; }
        public bool isDone => done;
        public byte[] bytes => data ?? new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);

        /// <summary>A new texture at each read, as the engine makes it.</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                return t.LoadImage(data) ? t : null;
            }
        }

        public WWW(string url)
        {
            this.url = url;
            EngineHost.Requests.Add(url);
            System.Threading.Interlocked.Increment(ref EngineHost.pendingRequests);
            Task.Run(Load);
        }

        async Task Load()
        {
            try
            {
                if (url.StartsWith("file://"))
                    data = File.ReadAllBytes("/" + url.Substring("file://".Length).TrimStart('/'));
                else
                {
                    using HttpClient client = new HttpClient();
                    using HttpResponseMessage response = await client.GetAsync(url);
                    data = await response.Content.ReadAsByteArrayAsync();
                    if (!response.IsSuccessStatusCode)
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            System.Threading.Interlocked.Decrement(ref EngineHost.pendingRequests);
            done = true;
        }

        public void Dispose() => data = null;

        public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);

        public static string EscapeURL(string s, Encoding e) => System.Web.HttpUtility.UrlEncode(s, e);
    }

    public class WWWForm
    {
        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            EngineHost.Print("Form " + fieldName + ": " + fileName + " (" + contents.Length + " bytes)");
        }
    }

    public class Texture2D : Object
    {
        Color32[] pixels;

        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        /// <summary>Decodes PNG or JPEG bytes; false for bytes that are no image. Rows run from the bottom up, as the engine keeps them.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            using SKBitmap bmp = SKBitmap.Decode(data);
            if (bmp == null) return false;
            width = bmp.Width;
            height = bmp.Height;
            pixels = new Color32[width * height];
            SKColor[] all = bmp.Pixels;
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    SKColor c = all[(height - 1 - y) * width + x];
                    pixels[y * width + x] = new Color32(c.Red, c.Green, c.Blue, c.Alpha);
                }
            return true;
        }

        /// <summary>
        /// This does nothing here; in Unity it uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Reads the screen, which is blank here.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // The source rectangle and the destination offset are ignored and every pixel is set
            // to opaque white; Unity copies the given screen region to that position.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(255, 255, 255, 255);
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        public byte[] EncodeToPNG()
        {
            using SKBitmap bmp = new SKBitmap(width, height);
            SKColor[] all = new SKColor[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    all[(height - 1 - y) * width + x] = new SKColor(c.r, c.g, c.b, c.a);
                }
            bmp.Pixels = all;
            using SKData png = bmp.Encode(SKEncodedImageFormat.Png, 100);
            return png.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
}
