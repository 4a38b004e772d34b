/*
 * Fills one prize row from an XML prize node: coupon code, description, a not-yet-used marker and
 * a downloaded image. MyPrizesScript starts LoadPrize as a coroutine. ClickLink and Realize serve
 * the row's buttons.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Xml;

public class PrizeItemScript : MonoBehaviour {

	public Image pic;
	public Text code;
    public GameObject unrealized;

    public Image bg;
    private string description;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}


	public IEnumerator LoadPrize (XmlNode prizeNode, Sprite currentBg)
	{
		XmlNode codeNode = prizeNode.SelectSingleNode ("coupon");
		XmlNode imageNode = prizeNode.SelectSingleNode ("image");
        XmlNode descriptionNode = prizeNode.SelectSingleNode("description");
        XmlNode usedNode = prizeNode.SelectSingleNode("used");
        string prizeCode = string.Empty;
		if (codeNode != null)
		{
			prizeCode = codeNode.InnerText;
		}
        // A missing coupon node leaves the code empty before CompleteReverse is applied.
        code.text = prizeCode.CompleteReverse();
        if (descriptionNode != null)
        {
            description = descriptionNode.InnerText;
        }
        // The marker shows when the used node is missing or its text starts with "0001", and is
        // hidden otherwise.
        if(usedNode==null)
        {
            unrealized.SetActive(true);
        }
        else if(usedNode.InnerText.StartsWith("0001"))
        {
            unrealized.SetActive(true);
        }
        else
        {
            unrealized.SetActive(false);
        }

        bg.sprite = currentBg;
        if (imageNode != null)
		{

			string imageUrl = imageNode.InnerText;

			if (!imageUrl.StartsWith ("http://") && !imageUrl.StartsWith ("https://"))
			{
				imageUrl = "http://" + imageUrl;
			}
		
			WWW www = new WWW (imageUrl);
			while (!www.isDone)
			{
				yield return null;
			}

			bool error = !string.IsNullOrEmpty (www.error);

			// A failed download leaves the current picture in place. The request is disposed of
			// either way.
			if (!error)
			{
				Texture2D tex = www.texture;
				pic.sprite = Sprite.Create (tex, new Rect (0.0f, 0.0f, tex.width, tex.height), new Vector2 (0.5f, 0.5f));
				pic.SetNativeSize ();
			}
			www.Dispose ();

		}

		else
		{
			yield return null;
		}
	}

    public void ClickLink()
    {
        // For descriptions other than the two listed, the link uses the characters at positions 2
        // to 4 of the displayed code, plus the whole displayed code.
        if(description!= "מעטפות סופרגול - 10 מעטפות" && description != "אלבום סופרגול זהב")
             Application.OpenURL("https://order.briberix.co.il/qr/?c=" + code.text[2] + code.text[3] + code.text[4] + "=" + "&cc=" + code.text);

    }

    public void Realize()
    {
        PopPanelScript.instance.PopBribeRixRealize();
    }
}
