using UnityEngine;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Demo;

public class WhatsAppShare : MonoBehaviour {
	public string acePicPath;      //path (in Application.persistentDataPath) of picture to be shared, without leading "/"

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Shares persistentDataPath + "/" + acePicPath through the native plugin. When the service is
	/// unavailable, nothing is shared and only a log line is written.
	/// </summary>
	public void ShareImageOnWhatsApp ()
	{
		if (IsWhatsAppServiceAvailable())
		{
			string imagePath	= Application.persistentDataPath + "/" + acePicPath;
			
			NPBinding.Sharing.ShareImageOnWhatsApp(imagePath, FinishedSharing);
		}
		else
		{
			Debug.Log ("WhatsApp N/A");
		}
	}
	

	private bool IsWhatsAppServiceAvailable ()
	{
		return NPBinding.Sharing.IsWhatsAppServiceAvailable ();
	}

	/// <summary>
	/// The result is only logged.
	/// </summary>
	private void FinishedSharing (eShareResult result)
	{
		Debug.Log(result);
	}
}
