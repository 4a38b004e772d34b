using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

/// <summary>
/// Starts the app: the server stand-in, the main scene and about 60 frames a second. Commands come one a line on
/// standard input (see README.md); the data folder is ALBUM_DATA, or card-album in the user's local data folder.
/// </summary>
public static class Program
{
    public static void Main()
    {
        string data = Environment.GetEnvironmentVariable("ALBUM_DATA");
        if (string.IsNullOrEmpty(data))
            data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "card-album");
        Host host = new Host(data, true);
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!lines.IsCompleted && !UnityEngine.EngineHost.QuitCalled)
        {
            if (!lines.TryTake(out string line))
                host.Frame();
            else if (!host.Run(line))
                break;
        }
    }
}
