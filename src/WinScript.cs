/*
 * Shows the outcome of a spin or answer: prize, points or loss. It reads the server's XML reply,
 * turns the SpinWheel to the result and opens the matching PopPanelScript popup. Which popup opens
 * depends on whether UserDataScript reports the player as registered. A prize image is downloaded
 * afterwards and placed in whichever prize image belongs to the popup active at that moment.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using UnityEngine.UI;

public class WinScript : MonoBehaviour {
	public Image prizePic;
    public Image prizePic2;
	public Text loseHeadline;
	public Text loseText;

    public Text winPts;
    public Text winPts2;

    public Text prizeHeadline;
	public Text prizeCode;
    public Text prizeCode2;
    public Text prizeHeadline2;

    string prizeImage;
	public SpinWheel wheel;
	public UserDataScript userData;
	public string myimage;
	/// <summary>
	/// Assigned in Start, so it is still null for anything that runs before this object starts.
	/// </summary>
	public static WinScript instance;
	// Use this for initialization
	void Start () {
		instance = this;
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// prizeID must parse as an int, because int.Parse throws otherwise. The popup opens before the
	/// text is filled in and before the image download begins. Both prize code texts and both
	/// headlines receive the same values.
	/// </summary>
	public void PrizeScreen(XmlDocument xmlDoc){
		XmlNode prizeCodeXml = xmlDoc.SelectSingleNode("/Response/Prize/prizeCode");
		XmlNode prizeDescriptionXml = xmlDoc.SelectSingleNode("/Response/Prize/prizeDescription");
        XmlNode prizeIDXml = xmlDoc.SelectSingleNode("/Response/Prize/prizeID");
        XmlNode prizeImageLinkXml = xmlDoc.SelectSingleNode("/Response/Prize/prizeImageLink");
        XmlNode points = xmlDoc.SelectSingleNode("/Response/points");
        Debug.Log("wheel stop " + prizeIDXml.InnerText);
        wheel.SetWheel(int.Parse(prizeIDXml.InnerText));

        if (UserDataScript.instance.isRegistered())
            PopPanelScript.instance.PopPrize();
        else
            PopPanelScript.instance.PopPrizeReg();

        prizeCode.text = prizeCode2.text = prizeCodeXml.InnerText;
        // The headline joins the description and points text into one string. The extra argument
        // 22 is passed on to CompleteReverse.
        prizeHeadline.text = prizeHeadline2.text = ReverseStr.CompleteReverse("זכית ב" + prizeDescriptionXml.InnerText + " + צברת " + points.InnerText + " נקודות!", 22);
       
        prizeImage = prizeImageLinkXml.InnerText;
		StartCoroutine(GetImage());
	}

    /// <summary>
    /// Only the exact texts "70" and "50" move the wheel. Any other points value leaves the wheel
    /// where it was, but the win screen still opens.
    /// </summary>
    public void WinWithPoints(XmlDocument xmlDoc)
    {
        XmlNode points = xmlDoc.SelectSingleNode("/Response/points");
        Debug.Log("won " + points.InnerText);
        if (points.InnerText == "70")
            wheel.SetWheel(70);
        else if (points.InnerText == "50")
            wheel.SetWheel(50);
        WinScreen(xmlDoc);
    }

	/// <summary>
	/// On a failed download nothing changes, and the previous sprite stays. On success the sprite
	/// covers the whole texture, with its pivot at the centre.
	/// </summary>
	private IEnumerator GetImage( ){
		
		string fullUrl = prizeImage;
		if (!fullUrl.StartsWith("http://") )
		{
			fullUrl = "http://" + fullUrl;
		}
        myimage = fullUrl;
		WWW www = new WWW(fullUrl);
			while (!www .isDone) {
				yield return null;
			}
			bool error = !string.IsNullOrEmpty (www.error);
		
			if (!error) {
				Texture2D tex = www.texture;
            Debug.Log(fullUrl);
				// The target is chosen when the download completes: prizePic if the prize popup is
				// active at that point, otherwise prizePic2.
				if( PopPanelScript.instance.prizePop.activeInHierarchy)
                prizePic.sprite = Sprite.Create (tex, new Rect (0, 0, tex.width, tex.height), new Vector2 (.5f, .5f));
                else
                    prizePic2.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(.5f, .5f));
            }
	}
	/// <summary>
	/// Both point texts get the same string, and the registered state picks which points popup
	/// opens.
	/// </summary>
	public void WinScreen(XmlDocument xmlDoc){
		XmlNode pointsHeadline = xmlDoc.SelectSingleNode("/Response/points");
        winPts.text = ReverseStr.CompleteReverse ("זכית ב " + pointsHeadline.InnerText + " נקודות!!!");
        winPts2.text = winPts.text;
        if (UserDataScript.instance.isRegistered())
			PopPanelScript.instance.PopPoints();
		else
			PopPanelScript.instance.PopPointsReg();
	}

	/// <summary>
	/// The popup opens first, and the headline is then set according to whether time ran out.
	/// </summary>
	public void LoseScreen(bool timeOut){
		PopPanelScript.instance.PopLose();
		if (timeOut)
			loseHeadline.text = ReverseStr.CompleteReverse ("עבר הזמן!");

		else
			loseHeadline.text = ReverseStr.CompleteReverse ("תשובתך אינה נכונה!");
	}
}
