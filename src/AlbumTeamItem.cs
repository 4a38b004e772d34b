/*
 * Shows one album tile and, when clicked, hands its stored album to AlbumsManager.InitAlbum, so
 * InitTeam must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlbumTeamItem : MonoBehaviour
{
    public Image image;
    public GameObject prize;    
    public GameObject circle;
    public Text numText;
    public Text name;
    Album album;

    // Use this for initialization
    void Start()
    {

    }

    public void InitTeam(Album album, int numCards, Sprite sprite)
    {
        this.album = album;
        image.sprite = sprite;
        // Albums with a SeriesID of zero or less show no name.
        name.text = album.SeriesID > 0? ReverseStr.CompleteReverse(album.Name,10): string.Empty;
        if (numCards == 0)
        {
            prize.SetActive(false);
            circle.SetActive(false);
            // With no cards the tile is grayed and both badges are hidden.
            image.color = Color.gray;
        }
        else
        {
            image.color = Color.white;
            // Series albums use closeUser and the rest use closeUserCompany; a closed album shows
            // the prize instead of the count.
            bool flgClose = album.SeriesID > 0 ? album.closeUser : album.closeUserCompany;
            if (flgClose)
            {
                prize.SetActive(true);
                circle.SetActive(false);
            }
            else
            {
                prize.SetActive(false);
                circle.SetActive(true);
                numText.text = numCards.ToString();
            }
        }
    }

    public void OnItemClick()
    {
        AlbumsManager.instance.InitAlbum(album);
    }
}
