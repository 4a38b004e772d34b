/*
 * Fills one daily-ranking row from an XML node. The first and last names are joined by a space,
 * passed through ReverseStr.CompleteReverse and shown in nameText. The dailyPoints value, after a
 * fixed label, is shown in ptsText.
 */
using UnityEngine;
using ArabicSupport;
using System.Xml;
using UnityEngine.UI;

public class DailyItemScript : MonoBehaviour
{

    public Text nameText;
    public Text ptsText;
    public Image bg;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// The firstName, lastName and dailyPoints children must all exist, or reading their InnerText
    /// throws. A null currentBg keeps the row's existing sprite.
    /// </summary>
    public void LoadDaily(XmlNode dailyNode, Sprite currentBg)
    {
        //GET NODES:
        XmlNode firstName = dailyNode.SelectSingleNode("firstName");
        XmlNode lastName = dailyNode.SelectSingleNode("lastName");

        XmlNode dailyPoints = dailyNode.SelectSingleNode("dailyPoints");

        //SET STRINGS:
        string dayName = ReverseStr.CompleteReverse(firstName.InnerText + " " + lastName.InnerText);

        string dayPts = "'קנ" + " " + dailyPoints.InnerText;
        //SET TEXT:
        nameText.text = dayName;
        ptsText.text = dayPts;

        //SET BG:
        if (currentBg != null)
        {
            bg.sprite = currentBg;
        }
    }
}
