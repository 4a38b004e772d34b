// Stand-ins for the app's plug-ins and the phone's services: Facebook, push messages, the date picker, sharing, the gallery, Instagram and the video player. Each computes its answer from its input.
using System;
using System.Collections.Generic;
using System.IO;
using Facebook;
using UnityEngine;

namespace Facebook
{
    public enum HttpMethod { GET, POST }

    public delegate void FacebookDelegate(FBResult result);
}

public class FBResult
{
    public string Text { get; internal set; }
}

/// <summary>Signs in a stand-in user; what would be posted is printed.</summary>
public static class FB
{
    public static bool IsLoggedIn { get; internal set; }

    public static void Init(Action onInitComplete) => onInitComplete();

    public static void Login(string scope, FacebookDelegate callback)
    {
        IsLoggedIn = true;
        callback?.Invoke(new FBResult { Text = "logged in: " + scope });
    }

    public static void Feed(string link = "", string linkName = "", string linkCaption = "", string linkDescription = "", FacebookDelegate callback = null)
    {
        EngineHost.Print("FB.Feed " + link + " " + linkName);
        callback?.Invoke(new FBResult { Text = "posted" });
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData)
    {
        EngineHost.Print("FB.API " + method + " " + query);
        callback?.Invoke(new FBResult { Text = "posted" });
    }
}

/// <summary>Push messages: the host delivers a notification to the handler.</summary>
public static class OneSignal
{
    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
    public delegate void IdsAvailable(string playerID, string pushToken);

    static NotificationReceived handler;

    public static void Init(string appId, string googleProjectNumber, NotificationReceived notificationHandler) => handler = notificationHandler;

    public static void GetIdsAvailable(IdsAvailable callback) => callback(Guid.NewGuid().ToString(), "token");

    public static void Deliver(string message) => handler?.Invoke(message, new Dictionary<string, object>(), true);
}

/// <summary>The date picker keeps its callback until the host picks a date.</summary>
public class NativePicker
{
    Action<long> picked;

    public static NativePicker Instance { get; } = new NativePicker();

    public void ShowDatePicker(Rect anchor, Action<long> onPicked) => picked = onPicked;

    public void HidePicker() => picked = null;

    public static DateTime ConvertToDateTime(long value) => new DateTime(value);

    public void Pick(DateTime date) => picked?.Invoke(date.Ticks);
}

/// <summary>Saves a picture into a gallery folder under persistentDataPath.</summary>
public static class ScreenshotManager
{
    public static event Action<string> OnImageSaved;

    public static void SaveImage(Texture2D texture, string fileName, string fileType)
    {
        string folder = Path.Combine(Application.persistentDataPath, "Gallery");
        Directory.CreateDirectory(folder);
        string path = Path.Combine(folder, fileName + "." + fileType);
        File.WriteAllBytes(path, texture.EncodeToPNG());
        OnImageSaved?.Invoke(path);
    }
}

public enum InstagramPostResult { Success, NoMedia }

public class SPInstagram
{
    public static SPInstagram instance { get; } = new SPInstagram();
    public static event Action<InstagramPostResult> OnPostingCompleteAction;

    public void Share(Texture2D picture)
    {
        EngineHost.Print("Instagram " + (picture ? picture.width + "x" + picture.height : "no picture"));
        OnPostingCompleteAction?.Invoke(picture ? InstagramPostResult.Success : InstagramPostResult.NoMedia);
    }
}

namespace YoutubeExtractor
{
    /// <summary>Gives the watch address for a video id, or the URL as it was given.</summary>
    public class YoutubeVideo : MonoBehaviour
    {
        public string RequestVideo(string idOrUrl, int quality) =>
            idOrUrl.Contains("://") ? idOrUrl : "https://www.youtube.com/watch?v=" + idOrUrl;
    }
}

namespace VoxelBusters.NativePlugins
{
    public enum eShareResult { SHARED, FAILED }

    public class Sharing
    {
        public bool IsWhatsAppServiceAvailable() => true;

        /// <summary>Shares a file that exists; a missing one fails.</summary>
        public void ShareImageOnWhatsApp(string imagePath, Action<eShareResult> onCompletion)
        {
            bool exists = File.Exists(imagePath);
            EngineHost.Print("WhatsApp " + (exists ? "shared " : "missing ") + Path.GetFileName(imagePath));
            onCompletion(exists ? eShareResult.SHARED : eShareResult.FAILED);
        }
    }

    public static class NPBinding
    {
        public static Sharing Sharing { get; } = new Sharing();
    }
}

namespace VoxelBusters.NativePlugins.Demo { internal static class Marker { } }
namespace ArabicSupport { internal static class Marker { } }
namespace InControl { internal static class Marker { } }
namespace QRCode { internal static class Marker { } }
