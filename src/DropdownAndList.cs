using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// The view of a ChampsPanel: a dropdown of competitions above a list of rows.
/// </summary>
public class DropdownAndList : MonoBehaviour
{
    public Dropdown dropDownList;
    public GameObject itemsList;
    public GameObject emptyGo;
    // Optional; ChampsPanel shows one of the two by the dropdown's value.
    public GameObject closedAlbumHelp;
    public GameObject closedSeriesHelp;
    public Text pointsText;
    public Text titleText;

    public Action dropDownClickedCB;

    public void ClearItemsList()
    {
        Utils.DestroyChildren(itemsList);
    }

    public void ShowEmptyGo(bool show)
    {
        emptyGo.SetActive(show);
    }

    public void ClearDropDown()
    {
        dropDownList.options.Clear();
    }

    public void AddDropDownItem(string text)
    {
        dropDownList.options.Add(new Dropdown.OptionData(text));
    }

    public void SetPoints(string text)
    {
        pointsText.text = text;
    }

    public void SetDropDownTitle(string text)
    {
        titleText.text = text;
    }

    /// <summary>
    /// Wired to dropDownList.onValueChanged in the scene.
    /// </summary>
    public void OnDropDownClicked()
    {
        if (dropDownClickedCB != null)
        {
            dropDownClickedCB();
        }
    }
}
