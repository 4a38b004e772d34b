/*
 * Holds app-wide values in static fields so they outlive scene loads. instance is set in Start.
 * fbInit lets InitialCommunicationScript skip FB.Init once it has run. LoadScene records
 * targetScene and lastCommand before switching to loadingScene.
 */
using UnityEngine;
using Facebook;

public class DataManager : MonoBehaviour
{
    public static string url = "http://apps.sybetro.example/Mondial/";
    public string vidLink;
    public string vidLink2;
    public static string lastCommand;
    public static string targetScene;
    public bool fbInit = false;
    public static DataManager instance;
    public static string storeUrl;

    // Use this for initialization
    void Start()
    {
        instance = this;
    }

    public static void LoadScene(string target, string command)
    {
        targetScene = target;
        lastCommand = command;
        Application.LoadLevel("loadingScene");
    }
}
