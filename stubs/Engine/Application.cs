// Stand-in for the game engine's application services: paths, URLs, scenes, preferences, screen, time, input, log, sound, video, text meshes and the camera.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = Path.GetTempPath();
        public static string dataPath { get; internal set; } = Path.GetTempPath();
        /// <summary>
        /// A fixed value in this stub; Unity gives the version set in the app's build settings.
        /// </summary>
        public static string version => "1.0";
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;

        /// <summary>
        /// Records and prints the address instead of opening it, as Unity would.
        /// </summary>
        public static void OpenURL(string url)
        {
            EngineHost.OpenedUrls.Add(url);
            EngineHost.Print("OpenURL " + url);
        }

        /// <summary>
        /// Only sets QuitCalled and prints; unlike Unity, the app keeps running.
        /// </summary>
        public static void Quit()
        {
            EngineHost.QuitCalled = true;
            EngineHost.Print("Quit");
        }

        /// <summary>The scene loads at the end of the frame.</summary>
        public static void LoadLevel(string name) => EngineHost.sceneToLoad = EngineHost.SceneIndex(name);

        public static AsyncOperation LoadLevelAsync(int index)
        {
            AsyncOperation op = new AsyncOperation { sceneIndex = index };
            EngineHost.loads.Add(op);
            return op;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int sceneIndex;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    /// <summary>Kept in a file beside the data folder, so that it outlives the app's own file clean-up.</summary>
    public static class PlayerPrefs
    {
        static string file;
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal static void Load(string path)
        {
            file = path;
            values.Clear();
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path))
                    values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
        }

        public static string GetString(string key) => values.TryGetValue(key, out string v) ? v : string.Empty;

        /// <summary>
        /// Writes the whole file on every set, where Unity writes prefs to disk on PlayerPrefs.Save
        /// or on quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            values[key] = value;
            if (file != null) File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// The machine name here, unlike Unity's per-device identifier.
        /// </summary>
        public static string deviceUniqueIdentifier => Environment.MachineName;
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed portrait size of 1080 by 1920 in this stub.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    /// <summary>
    /// Only one key per frame can be down here, the last one that PressKey gave.
    /// </summary>
    public static class Input
    {
        /// <summary>True for a key that the host pressed in this frame.</summary>
        public static bool GetKeyDown(KeyCode key) => EngineHost.keyDown == key;
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Print(message?.ToString() ?? "Null");
    }

    public class AudioClip : Object { }

    /// <summary>Plays nothing: each clip that would play is printed.</summary>
    public class AudioSource : Behaviour
    {
        public bool loop;
        public AudioClip clip;

        public void Play() => EngineHost.Print("Sound " + clip?.name + (loop ? " (loop)" : ""));
        public void PlayOneShot(AudioClip clip, float volume) => EngineHost.Print("Sound " + clip?.name);
        public void Stop() => EngineHost.Print("Sound stopped");
    }

    public static class Handheld
    {
        public static void PlayFullScreenMovie(string url) => EngineHost.Print("Movie " + url);
    }

    public class Material : Object { }

    public class Font : Object
    {
        public Material material = new Material();
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text;
        public Font font;
        public TextAnchor anchor;
        public int fontSize;
        public Color color;
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    /// <summary>A camera whose frames are the image file that the host points it at (EngineHost.CameraImage).</summary>
    public class WebCamTexture : Object
    {
        string shownFile;
        DateTime shownTime;
        Texture2D frame = new Texture2D(16, 16);

        public static WebCamDevice[] devices => new[]
        {
            new WebCamDevice { name = "back", isFrontFacing = false },
            new WebCamDevice { name = "front", isFrontFacing = true },
        };

        public WebCamTexture() : this("back") { }
        public WebCamTexture(string deviceName) { name = deviceName; }

        public bool isPlaying { get; private set; }
        public int width => Frame().width;
        public int height => Frame().height;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        public Color32[] GetPixels32() => Frame().GetPixels32();

        Texture2D Frame()
        {
            string file = EngineHost.CameraImage;
            if (isPlaying && file != null && File.Exists(file) && (file != shownFile || File.GetLastWriteTimeUtc(file) != shownTime))
            {
                Texture2D tex = new Texture2D(2, 2);
                if (tex.LoadImage(File.ReadAllBytes(file))) frame = tex;
                shownFile = file;
                shownTime = File.GetLastWriteTimeUtc(file);
            }
            return frame;
        }
    }
}
