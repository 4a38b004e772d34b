/*
 * Two UI row components that each show a label and a sprite: one uses legacy Text, the other
 * TextMeshPro with right-to-left text turned on before the string is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BigPrizeItem : MonoBehaviour
{
    public Text text;
    public Image image;

    public void Init(string str, Sprite sprite)
    {
        text.text = str;
        image.sprite = sprite;
    }
}

public class BigPrizeItemTMP : MonoBehaviour
{
    public TextMeshProUGUI text;
    public Image image;

    public void Init(string str, Sprite sprite)
    {
        text.isRightToLeftText = true;
        text.text = str;
        image.sprite = sprite;
    }
}
