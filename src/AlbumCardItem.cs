/*
 * Fills one album card tile: a count badge appears only when there is more than one copy, and the
 * card either shows its own sprite or falls back to a tinted tile with text and an optional
 * company logo.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlbumCardItem : MonoBehaviour
{
    public Image image;
    public Image companyImage;
    public Text text;
    public GameObject circle;
    public Text numText;

    public void InitCard(Sprite sprite, string str, Color color, Color textColor, Sprite companySprite, int numCards)
    {
        circle.SetActive(numCards > 1);
        numText.text = numCards.ToString();
        // Unity's object test treats a null or destroyed sprite as false, which selects the
        // fallback tile.
        if (sprite)
        {
            image.sprite = sprite;
            text.gameObject.SetActive(false);
            companyImage.gameObject.SetActive(false);
        }
        else
        {
            image.color = color;
            text.text = str;
            text.color = textColor;
            text.gameObject.SetActive(true);
            if (companySprite)
            {
                companyImage.sprite = companySprite;
                companyImage.gameObject.SetActive(true);
            }
            else
            {
                companyImage.gameObject.SetActive(false);
            }
        }

        
    }
}
