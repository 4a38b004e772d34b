/*
 * Captures the camera view as a photo and passes it on for saving and sharing. GrabCommand sets a
 * flag that LateUpdate turns into the GrabPic coroutine. GrabPic reads the bottom part of the
 * rendered frame and writes it to SavedScreen.png under persistentDataPath. It then stops the
 * camera and shows the result in img, keeping it as lastPic. Gallery and Instagram sharing use
 * lastPic, while the Facebook upload reads the saved file again. A second path fetches a list of
 * entries as JSON, caches it and builds one button per active entry; a press loads that entry's
 * large image and logo and then opens the photo panel.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using Facebook;

public class AcePicManager : MonoBehaviour {
	
	/// <summary>
	/// Set by GrabCommand and cleared by GrabPic at the end of the same frame, so LateUpdate starts
	/// one capture per command.
	/// </summary>
	public bool grab;
	public GameObject ARCam;
	public GameObject snapButton;
	public Image img;
	public Image loadBar;
	public GameObject loadingScreen;
	public GameObject mediaBar;
	
	/// <summary>
	/// The most recent capture; a replaced texture is destroyed, so only one is held at a time.
	/// </summary>
	private Texture2D lastPic;
	/// <summary>
	/// The two locks let each capture be saved to the gallery and posted to Facebook once, until
	/// the next GrabCommand; the CB flags stop each event handler from being subscribed more than
	/// once.
	/// </summary>
	private bool fbLock, galleryLock, instagramCB, galleryCB;
	
	void Awake () {
		instance = this;
	}

	public static AcePicManager instance;
	
	/// <summary>
	/// Hides the last photo so the live view is visible, then enables the QR controller object and
	/// starts its face camera.
	/// </summary>
	public void StartCam (){
		img.gameObject.SetActive(false);
		MainPanelScript.instance.QRCtrl.gameObject.SetActive (true);
		QRCtrl.instance.OnStartFaceCam ();
	}
	
	public void StopCam (){
		Debug.Log ("StopCam");
		// QRCtrl.instance may be null, for example when InitAceImages calls this before the camera
		// has ever started.
		if (QRCtrl.instance) {
			QRCtrl.instance.OnClose ();
		}
	}
	
	void LateUpdate () {
		
		if (grab) {
			StartCoroutine (GrabPic ());			
		}
	}

	public void GrabCommand () {

		grab = true;
		// Clearing both locks makes the new capture shareable again.
		fbLock = galleryLock = false;
	}

	IEnumerator GrabPic (){

		// The button is hidden before the frame finishes, so it is left out of the captured image.
		snapButton.SetActive (false);
		// ReadPixels reads the rendered frame buffer, which is complete only after
		// WaitForEndOfFrame.
		yield return new WaitForEndOfFrame ();
		grab = false;

		File.Delete (Application.persistentDataPath + "/SavedScreen.png");
		// The capture keeps the full width and 0.8708 of the height, counted from the bottom-left
		// corner where ReadPixels starts; a screen 1000 pixels tall gives 870 rows.
		Texture2D tex = new Texture2D (Screen.width, (int)(Screen.height * 0.87083333333333333333333333333333f));
		Debug.Log ("CALL1");
		Debug.Log ("BUGS:" + (int)(Screen.height * 0.87083333333333333333333333333333f));

		tex.ReadPixels (new Rect (0, 0, Screen.width, (int)(Screen.height * 0.87083333333333333333333333333333f)), 0, 0);
		tex.Apply ();
		// The PNG bytes are kept, so the source texture can be destroyed straight away.
		byte[] bytes = tex.EncodeToPNG ();
		Destroy (tex);

		Debug.Log ("CALL2");

		File.WriteAllBytes (Application.persistentDataPath + "/SavedScreen.png", bytes);

		// While the file is missing, the bar grows 0.06 per frame and is pinned to 1 once it
		// passes 0.94.
		loadBar.fillAmount = 0;
		while (!File.Exists(Application.persistentDataPath + "/SavedScreen.png")) {
			if (loadBar.fillAmount <= 0.94f) {
				loadBar.fillAmount += 0.06f;
			} else {
				loadBar.fillAmount = 1;
			}
			yield return null;
		}

		// The camera is turned off only after the frame has been read, so the capture still holds
		// the camera image.
		ARCam.SetActive (false);
		StopCam ();

		yield return new WaitForSeconds (0.5f);
		byte[] fileData = File.ReadAllBytes (Application.persistentDataPath + "/SavedScreen.png");
		Debug.Log (Application.persistentDataPath);
		Texture2D cropTex = new Texture2D(2,2);  
		// LoadImage replaces the 2x2 placeholder with the decoded PNG at its real size.
		cropTex.LoadImage (bytes);
		cropTex.Apply ();
		// The previous capture is destroyed before it is replaced, so textures do not pile up
		// across shots.
		Destroy (lastPic);
		lastPic = cropTex;
		img.gameObject.SetActive (true);
		img.sprite = Sprite.Create (cropTex, new Rect (0, 0, cropTex.width, cropTex.height), new Vector2 (0.5f, 0.5f));

		mediaBar.SetActive (true);
	}

	/// <summary>
	/// Same capture as GrabPic, with these differences: the kept height is 1651/1920 of the screen
	/// (825 rows on a 960-pixel-tall screen), a loading screen covers the wait, there is no
	/// half-second pause, and the image is decoded from the file read back from disk.
	/// </summary>
	IEnumerator GrabPicNew (){

		float texHeight = 1651f;

		snapButton.SetActive (false);
		yield return new WaitForEndOfFrame ();
		grab = false;

		File.Delete (Application.persistentDataPath + "/SavedScreen.png");
		Texture2D tex = new Texture2D (Screen.width, (int)(texHeight/1920 * Screen.height));
		Debug.Log ("CALL1");
		Debug.Log ("BUGS:" + (int)(texHeight/1920 * Screen.height));

		tex.ReadPixels (new Rect (0, 0, Screen.width, (int)(texHeight/1920 * Screen.height)), 0, 0);
		tex.Apply ();
		byte[] bytes = tex.EncodeToPNG ();
		Destroy (tex);

		Debug.Log ("CALL2");

		File.WriteAllBytes (Application.persistentDataPath + "/SavedScreen.png", bytes);

		loadBar.fillAmount = 0;
		loadingScreen.SetActive (true);
		while (!File.Exists(Application.persistentDataPath + "/SavedScreen.png")) {
			if (loadBar.fillAmount <= 0.94f) {
				loadBar.fillAmount += 0.06f;
			} else {
				loadBar.fillAmount = 1;
			}
			yield return null;
		}

		ARCam.SetActive (false);

		StopCam ();

		byte[] fileData = File.ReadAllBytes (Application.persistentDataPath + "/SavedScreen.png");
		Debug.Log (Application.persistentDataPath);
		Texture2D cropTex = new Texture2D(2,2);  
		cropTex.LoadImage (fileData);
		cropTex.Apply ();
		Destroy (lastPic);
		lastPic = cropTex;
		img.gameObject.SetActive (true);
		img.sprite = Sprite.Create (cropTex, new Rect (0, 0, cropTex.width, cropTex.height), new Vector2 (0.5f, 0.5f));

		mediaBar.SetActive (true);
		loadingScreen.SetActive (false);
	}
	
	/// <summary>
	/// Needs lastPic from an earlier capture. The name comes from today's date, so every save on
	/// the same day gets the same name.
	/// </summary>
	public void SaveToGallery () {

		if (galleryLock) {
			return;
		}
		galleryLock = true;

		if (!galleryCB) {
			ScreenshotManager.OnImageSaved += ImageSaved;
			galleryCB = true;
		}
		Debug.Log ("Gallery");
		System.DateTime dt = System.DateTime.Today;
		string photoName = "Sybetro Ace " + dt.ToString ("dd_MM_yyyy");
		ScreenshotManager.SaveImage (lastPic, photoName, "png");
	}

	/// <summary>
	/// Called through ScreenshotManager.OnImageSaved; the path is not used, and a fixed message is
	/// shown.
	/// </summary>
	public void ImageSaved (string path){

		string message = "תמונתך נשמרה בגלריה";
		MainPanelScript.instance.OpenMsg (message, null, null, null, false);
	}

	void OnInstagramPostingCompleteAction( InstagramPostResult result ) {

		if( result == InstagramPostResult.Success ) {
			Debug.Log( "Posting Successful" );
		} else {
			//based on the error you can show proper error
			Debug.Log( "Posting failed with error code " + result );
		}
	}

	public void InstagramShare (){
	
		Debug.Log ("Instush");
		if (!instagramCB) {
			SPInstagram.OnPostingCompleteAction += OnInstagramPostingCompleteAction;
			instagramCB = true;
		}
		// Shares the in-memory lastPic rather than the saved file; the completion handler only
		// logs the result.
		SPInstagram.instance.Share (lastPic);
	}

	/// <summary>
	/// Uploads the PNG saved by the last capture rather than lastPic. With no session, the upload
	/// is left to Post, the login callback. fbLock stays set until Post sees a failed login or the
	/// next GrabCommand runs.
	/// </summary>
	public void FBShare () {
		if (fbLock) {
			return;
		}
		fbLock = true;
		byte[] fileData = File.ReadAllBytes (Application.persistentDataPath + "/SavedScreen.png");
		WWWForm wwwForm = new WWWForm ();
		FacebookDelegate callback = null;
		wwwForm.AddBinaryData("image", fileData, "InteractiveConsole.png");
		if (!FB.IsLoggedIn) {
			FB.Login("publish_actions", Post);
		} else {
			// The callback is null, so the upload's outcome is not observed.
			FB.API ("me/photos", HttpMethod.POST, callback, wwwForm);
		}
	}

	void Post (FBResult result) {
		byte[] fileData = File.ReadAllBytes (Application.persistentDataPath + "/SavedScreen.png");
		WWWForm wwwForm = new WWWForm ();
		wwwForm.AddBinaryData("image", fileData, "InteractiveConsole.png");
		FacebookDelegate callback = null;
		// Post also runs after a declined login, so the upload and the message happen only if a
		// session now exists; otherwise the photo may be shared again.
		if (FB.IsLoggedIn) {
			FB.API ("me/photos", HttpMethod.POST, callback, wwwForm);
			string message = "תמונתך הועלתה לפייסבוק";
			MainPanelScript.instance.OpenMsg (message, null, null, null, false);
		} else {
			fbLock = false;
		}
	}

	/// <summary>
	/// Always answers through retData: it passes the parsed data on success, or null when the
	/// request failed or the JSON gave null, which the caller shows as a network error.
	/// </summary>
	IEnumerator GetAceImages (System.Action <AceImagesData> retData) {

		WWW www = new WWW("http://apps.example/App2016/GetAsSuper.aspx");
		yield return www;

		if (www.error == null) {
			Debug.Log ("GetAceImages=" + www.text);
			AceImagesData aceImagesData = Newtonsoft.Json.JsonConvert.DeserializeObject<AceImagesData>(www.text);
			if (aceImagesData != null) {
				retData (aceImagesData);
				yield break;
			}
		}
		Debug.Log ("ERROR: " + www.error);
		retData (null);
	}

	AceImagesData aceImagesData;
	public GameObject aceImagesList, aceImagePrefab;

	public void InitAceImages () {
		StopCam ();
		StartCoroutine (InitAceImagesCo());
	}
	/// <summary>
	/// The list is fetched only while aceImagesData is null. A failed request or a server error is
	/// not cached, so the next call tries again; later calls rebuild the buttons from the cached
	/// data.
	/// </summary>
	IEnumerator InitAceImagesCo () {

		if (aceImagesData == null) {
			AceImagesData data = null;
			yield return StartCoroutine (GetAceImages ((val) => {
				data = val;
			}));
			if (data == null) {
				MainPanelScript.instance.OpenNetError ();
				yield break;
			}
			if (data.Error) {
				MainPanelScript.instance.OpenMsg (data.Message);
				yield break;
			}
			aceImagesData = data;
		}

		yield return StartCoroutine (FillAceImages ());
	}

	IEnumerator FillAceImages () {

		// Old buttons are removed first, so repeated calls do not duplicate entries.
		Utils.DestroyChildren (aceImagesList);

		foreach (AceImage aceImage in aceImagesData.ListImagesAs) {
			Sprite sprite = null;
			if (!aceImage.AsActive) {
				continue;
			}
			// Each small image is awaited before the next entry starts, so buttons appear one at a
			// time in list order.
			yield return StartCoroutine (ImageLoaderScript.instance.GetSprite (aceImage.AsSuperImgSmall, (value) => {
				sprite = value;
			}));
			GameObject aceItem = Instantiate (aceImagePrefab);
			aceItem.GetComponent<Image> ().sprite = sprite;
			aceItem.name = aceImage.AsSuperID.ToString();
			// Binds this button to this entry; a press starts ShirtSelectCo with it.
			AddListener(aceItem.GetComponent <Button> (), aceImage);
			aceItem.transform.SetParent(aceImagesList.transform);
			aceItem.transform.localScale = Vector3.one;
		}
	}

	public Image largeShirt, teamLogo;

	public Text snapShirtText;
	public GameObject loadingPanel;

	void AddListener (Button b, AceImage val){
		b.onClick.AddListener (() => ShirtSelect(val));
	}

	void ShirtSelect (AceImage aceImage) {
		Debug.Log ("ShirtSelect=" + aceImage.AsSuperID);
		StartCoroutine (ShirtSelectCo(aceImage));
	}

	IEnumerator ShirtSelectCo (AceImage aceImage) {

		// The loading panel covers both downloads, and the photo panel opens only after the large
		// image and the logo are both set.
		loadingPanel.SetActive (true);
		snapShirtText.text = ReverseStr.Reverse ("אנא המתן לטעינת החולצה");
		yield return StartCoroutine (ImageLoaderScript.instance.GetSprite (aceImage.AsSuperImgBig, (value) => {
			largeShirt.overrideSprite = value;
		}));
		yield return StartCoroutine (ImageLoaderScript.instance.GetSprite (aceImage.AsSuperImgLogo, (value) => {
			teamLogo.overrideSprite = value;
		}));
		MainPanelScript.instance.OpenAcePicPanel ();
		snapShirtText.text = ReverseStr.Reverse ("לחץ על המסך לצילום");
		loadingPanel.SetActive (false);
	}
}

/// <summary>
/// Shape of the JSON reply; when Error is set, InitAceImagesCo shows Message and does not cache the
/// data.
/// </summary>
public class AceImagesData {
	public bool Error { get; set; }
	public string Message { get; set; }
	public List <AceImage> ListImagesAs { get; set; }
}

/// <summary>
/// Only entries with AsActive set become buttons, and AsSuperID becomes the button object's name.
/// </summary>
public class AceImage {
	public int AsSuperID { get; set; }
	public string AsSuperTitle { get; set; }
	public string AsSuperImgSmall { get; set; }
	public string AsSuperImgBig { get; set; }
	public string AsSuperImgLogo { get; set; }
	public bool AsActive { get; set; }
}
