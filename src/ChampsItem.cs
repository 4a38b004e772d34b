/*
 * One leaderboard row: it shows a name, a description, an optional sprite, a background color and
 * a closed-state icon, and reports clicks on that icon through closedCB.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ChampsItem : MonoBehaviour
{
    public Text nameText;
    public Text descText;
    public Image image;
    public Image bg;
    public Image closedImage;

    public Sprite unclosed;
    public Sprite trash;

    public Action<GameObject> closedCB;

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// closed picks the icon: -1 hides it, 0 shows unclosed, 2 shows trash, and any other value,
    /// such as 1, keeps the prefab's sprite. A null sprite keeps the image's current one.
    /// </summary>
    public void LoadChampion(string name, string desc, Sprite currentSprite, Color bgColor, int closed)
    {
        nameText.text = ReverseStr.CompleteReverse(name);
        descText.text = ReverseStr.CompleteReverse(desc);
        if(currentSprite != null)
        {
            image.sprite = currentSprite;
        }

        bg.color = bgColor;
        if (closed == -1)
        {
            closedImage.gameObject.SetActive(false);
        }
        else
        {
            if (closed == 0)
            {
                closedImage.sprite = unclosed;
            }
            else if (closed == 2)
            {
                closedImage.sprite = trash;
            }
        }
    }

    public void OnClosedImageClick() {
        closedCB?.Invoke(gameObject);
    }
}
