using UnityEngine;
using UnityEngine.UI;

public class PrizeItem : BigPrizeItemTMP
{
    public Image bg;

    /// <summary>
    /// The name goes to a right-to-left TextMeshPro text, so it is passed through RTL. A null bg
    /// keeps the prefab's own background.
    /// </summary>
    public void InitPrize(Prize p, Sprite sprite, Sprite bg)
    {
        Init(p.Name.RTL(), sprite);
        if (bg != null)
        {
            this.bg.sprite = bg;
        }
    }
}
