/*
 * Fills one leaderboard row from an XML leader node, or blanks its texts when the node is null.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class ChampionItemScript : MonoBehaviour {

	public Text nameText, ptsText;
	public Image sprite, bg;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void LoadChampion (XmlNode championNode, Sprite currentSprite, Sprite currentBg) {

		if (championNode != null) {
			XmlNode firstName = championNode.SelectSingleNode ("firstName");
			XmlNode lastName = championNode.SelectSingleNode ("lastName");
			XmlNode pts = championNode.SelectSingleNode ("points");

			string championName = ReverseStr.CompleteReverse (firstName.InnerText + ' ' + lastName.InnerText);
			string championPts = "'קנ" + ' ' + pts.InnerText;
			nameText.text = championName;
			ptsText.text = championPts;
		} else {
			nameText.text = string.Empty;
			ptsText.text = string.Empty;
		}
		// A null sprite or background leaves the row's current image in place; rows from index 58
		// on keep the prefab's sprite this way.
		if (currentSprite != null) {
			sprite.sprite = currentSprite;
		}
		if (currentBg != null) {
			bg.sprite = currentBg;
		}
	}
}
