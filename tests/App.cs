using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Starts the app as the example does, in a new data folder; a given id is the user's saved id.</summary>
    public static class App
    {
        // The app's static fields as a new program start finds them; each start puts them back.
        static readonly (FieldInfo Field, object Value)[] firstValues = typeof(MainPanelScript).Assembly.GetTypes()
            .Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToArray();

        public static string NewId() => "t" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public static string Folder() => Path.Combine(Path.GetTempPath(), "album-tests", NewId());

        /// <summary>Runs the action with the server out of reach: the proxy setting points at a closed port.</summary>
        public static void Offline(Action action)
        {
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
            try { action(); }
            finally { HttpClient.DefaultProxy = new WebProxy(Host.ServerUrl); }
        }

        public static Host Start(string userId = null, bool confirmed = true, string folder = null, bool closeWelcome = true)
        {
            folder ??= Folder();
            if (userId != null)
            {
                Directory.CreateDirectory(Path.Combine(folder, "data"));
                File.WriteAllText(Path.Combine(folder, "data", "LocalId.txt"), userId + "&" + confirmed);
            }
            foreach ((FieldInfo field, object value) in firstValues)
                field.SetValue(null, value);
            EngineHost.Output = null;
            EngineHost.Log.Clear();
            EngineHost.Errors.Clear();
            EngineHost.OpenedUrls.Clear();
            EngineHost.Requests.Clear();
            EngineHost.CameraImage = null;
            Host host = new Host(folder);
            if (closeWelcome && host.Get<MainPanelScript>().messagePanel.activeSelf)
                host.Run("click MainPanelScript.OnClose");
            return host;
        }

        /// <summary>The open message's text, as the player reads it.</summary>
        public static string Message(this Host host) =>
            host.Get<MainPanelScript>().messagePanel.activeSelf ? host.Get<MainPanelScript>().messageText.text : null;

        /// <summary>Types into each field of the script: field, text, field, text…</summary>
        public static void Type(this Host host, string script, params string[] fieldsAndTexts)
        {
            for (int i = 0; i < fieldsAndTexts.Length; i += 2)
                host.Run("type " + script + "." + fieldsAndTexts[i] + " " + fieldsAndTexts[i + 1]);
        }

        /// <summary>Enters a code in the album list's field, as the player does.</summary>
        public static void Enter(this Host host, string code)
        {
            host.Run("click MainPanelScript.OpenMyAlbums");
            host.Run("type AlbumsManager.codeInput " + code);
            host.Run("click AlbumsManager.OnEnterCard");
        }

        public static bool Logged(string text) => EngineHost.Log.Any(l => l.Contains(text));

        /// <summary>Whether the app sent a request whose address, decoded, holds the text.</summary>
        public static bool Sent(string text) => EngineHost.Requests.Any(r => WebUtility.UrlDecode(r).Contains(text));
    }
}
