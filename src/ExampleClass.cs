/*
 * Captures the lower part of the screen to a PNG, shows it in an Image and uploads it as a photo
 * through the Facebook SDK. Setting grab asks for one capture: LateUpdate starts GrabAndUpload and
 * clears the flag, so each request starts one coroutine. GrabAndUpload writes the PNG file on
 * disk, and the Post login callback reads that same file back to upload it after a login.
 */
using UnityEngine;
using System.Collections;
using Facebook;
public class ExampleClass : MonoBehaviour
{
    public bool grab = false;
    public RectTransform rt;
    public UnityEngine.UI.Image img;
    void LateUpdate()
    {
        if (grab)
        {
            StartCoroutine(GrabAndUpload());
            grab = false;
        }

    }

    IEnumerator GrabAndUpload()
    {
        // ReadPixels reads the current render target, so the frame must be fully drawn first.
        yield return new WaitForEndOfFrame();
        System.IO.File.Delete(Application.dataPath + "/SavedScreen.png");
        

        int w = Mathf.FloorToInt(rt.rect.width);
        int h = Mathf.FloorToInt(rt.rect.height);
        int x = Mathf.FloorToInt(rt.rect.xMin);        
        int y = Mathf.FloorToInt(rt.rect.yMin);

        // The capture keeps the full width and a truncated share of the height, read from the
        // bottom-left corner. For a 1920-pixel-high screen, 1920 × 0.87083334 gives 1672 rows.
        Texture2D tex = new Texture2D(Screen.width, (int)(Screen.height * 0.87083334f));
        Debug.Log("CALL1");
        Debug.Log("BUGS:" + (int)(Screen.height * 0.87083334f));
        tex.ReadPixels(new Rect(0, 0, Screen.width, (int)(Screen.height * 0.87083334f)), 0, 0);
        tex.Apply();
        byte[] bytes = tex.EncodeToPNG();
        Debug.Log("CALL2");
        System.IO.File.WriteAllBytes(Application.dataPath + "/SavedScreen.png", bytes);

        while (!System.IO.File.Exists(Application.dataPath + "/SavedScreen.png") )
        {
            Debug.Log("2?\n");
            yield return null;
        }

        byte[] fileData = System.IO.File.ReadAllBytes(Application.dataPath + "/SavedScreen.png");

		// The 2×2 size is only a starting size; LoadImage resizes the texture to the PNG's
		// dimensions.
		Texture2D cropTex = new Texture2D(2,2);
		cropTex.LoadImage(fileData);
		cropTex.Apply();
		img.gameObject.SetActive(true);
		
		img.sprite = Sprite.Create(cropTex,new Rect(0,0,cropTex.width,cropTex.height), new Vector2(0.5f,0.5f));

        yield return new WaitForEndOfFrame();

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", fileData, "InteractiveConsole.png");
        // Without a session, the upload waits for the login callback Post, which posts only if the
        // login succeeded.
        if (!FB.IsLoggedIn)
        {
            FB.Login("publish_actions", Post);
        }
        else
        {
            FB.API("me/photos", HttpMethod.POST, null, wwwForm);
        }
    }


    void Post(FBResult result)
    {
        byte[] fileData = System.IO.File.ReadAllBytes(Application.dataPath + "/SavedScreen.png");
        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", fileData, "InteractiveConsole.png");
        if (FB.IsLoggedIn)
        {
            FB.API("me/photos", HttpMethod.POST, null, wwwForm);
        }
    }
}
