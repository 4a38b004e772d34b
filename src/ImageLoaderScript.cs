using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ImageLoaderScript : MonoBehaviour
{

    public static ImageLoaderScript instance;
    public Image loadBar;
    private Dictionary<string, Texture2D> loadedTextures;
    void Awake()
    {
        instance = this;
        loadedTextures = new Dictionary<string, Texture2D>();
    }

    /// <summary>
    /// Only stores the file on disk for later GetImage calls and returns nothing. It does nothing
    /// when the file already exists, and a failed or non-image download writes no file.
    /// </summary>
    public IEnumerator DownloadImage(string url)
    {

        Debug.Log("downloading from " + url);
        string[] urlComponents = url.Split('/');
        string fileName = urlComponents[urlComponents.Length - 1];
        bool error = false;
        if (!File.Exists(Application.persistentDataPath + "/" + fileName + ".jpg"))
        {

            WWW www = new WWW(url);
            while (!www.isDone)
            {
                // The bar rises by 0.06 per frame rather than with real progress. From 0 it
                // reaches 0.96 after 16 frames; the next frame sets it to 1, where it stays.
                if (loadBar.fillAmount <= 0.94f)
                {
                    loadBar.fillAmount += 0.06f;
                }
                else
                {
                    loadBar.fillAmount = 1;
                }
                yield return null;
            }
            error = !string.IsNullOrEmpty(www.error);
            if (!error)
            {
                if (www.texture != null)
                {
                    File.WriteAllBytes(Application.persistentDataPath + "/" + fileName + ".jpg", www.bytes);
                }
                else
                {
                    error = true;
                }
            }
            www.Dispose();
        }
    }

    /// <summary>
    /// Tries memory first, then the network when no disk file exists, otherwise the disk file. Only
    /// textures from the network are added to the dictionary. A disk read produces a fresh texture
    /// each time and is not kept in memory.
    /// </summary>
    public IEnumerator GetImage(string url, Action<Texture2D> texture)
    {

        string[] urlComponents = url.Split('/');
        string fileName = urlComponents[urlComponents.Length - 1];
        bool error = false;
        if (loadedTextures.ContainsKey(fileName))
        {
            texture(loadedTextures[fileName]);
        }
        else if (!File.Exists(Application.persistentDataPath + "/" + fileName + ".jpg"))
        {
            Debug.Log("MainImageURL: " + url);
            WWW www = new WWW(url);
            while (!www.isDone)
            {
                if (loadBar.fillAmount <= 0.94f)
                {
                    loadBar.fillAmount += 0.06f;
                }
                else
                {
                    loadBar.fillAmount = 1;
                }
                yield return null;
            }
            error = !string.IsNullOrEmpty(www.error);
            if (!error)
            {
                // The callback runs before the texture is checked for null, so a failed decode
                // still reaches the caller. www.texture makes a new texture at each read, so it is
                // read once and the caller and the cache share it.
                Texture2D tex = www.texture;
                texture(tex);
                if (!loadedTextures.ContainsKey(fileName))
                {
                    loadedTextures.Add(fileName, tex);
                }
                if (tex != null)
                {
                    File.WriteAllBytes(Application.persistentDataPath + "/" + fileName + ".jpg", www.bytes);
                }
                else
                {

                    error = true;
                }
            }
            www.Dispose();
        }
        else
        {
            WWW www = new WWW("file:///" + Application.persistentDataPath + "/" + fileName + ".jpg");
            while (!www.isDone)
            {
                if (loadBar.fillAmount <= 0.94f)
                {
                    loadBar.fillAmount += 0.06f;
                }
                else
                {
                    loadBar.fillAmount = 1;
                }
                yield return null;
            }
            texture(www.texture);
            www.Dispose();
        }
        // Transport errors and null decodes from the network branch reach the caller here as a
        // null texture.
        if (error)
        {
            texture(null);
        }
    }

    public IEnumerator GetSprite(string url, Action<Sprite> retData)
    {
        if (string.IsNullOrEmpty(url))
        {
            retData(null);
            yield break;
        }
        // GetImage always calls back, with null on failure.
        Texture2D texture = null;
        yield return StartCoroutine(GetImage(url, value => texture = value));
        if (texture == null)
        {
            retData(null);
            yield break;
        }
        // The rect covers the whole texture, and the pivot is at its centre.
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        retData(sprite);

    }
}
