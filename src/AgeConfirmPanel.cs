/*
 * Age-confirmation panel: on send it validates the chosen age bracket, terms acceptance and, for
 * the younger bracket, parent details, then reports to the server through one of two WWW
 * coroutines that both expect a JSON body with Error and Message. The younger path sends parent
 * details and leaves the panel open with a waiting notice. The other path records the age and
 * newsletter choice, saves the local id and hides the panel. Start and the ageLess toggle switch
 * between the parent-details layout and the terms/newsletter layout.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AgeConfirmPanel : MonoBehaviour
{
    public Toggle ageMore;
    public Toggle ageLess;
    public Toggle toggleTerms;
    public Toggle toggleNews;
    public InputField parentName;
    public InputField parentPhone;
    public GameObject lessPanel;
    public GameObject termsTMP;

    // Use this for initialization
    void Start()
    {
        // Opens in the younger-bracket layout, so the terms and newsletter toggles start hidden.
        ShowLessMode(true);
    }

    public void OnSend()
    {
        string msg = null;
        // The checks run in order and a later failure overwrites msg, so with ageLess on, a
        // missing parent detail is the message shown.
        if (ageMore.isOn && !toggleTerms.isOn)
        {
            msg = "לא ניתן לעשות שימוש באפליקציה ללא אישור תנאי השימוש ומדיניות הפרטיות";
        }
        if (ageLess.isOn)
        {
            if (string.IsNullOrEmpty(parentName.text) || string.IsNullOrEmpty(parentPhone.text))
            {
                msg = "אנא מלאו פרטי ההורה";
            }
        }
        if (msg != null)
        {
            MainPanelScript.instance.OpenMsg(msg);
        }
        else
        {
            // If neither age toggle is on, validation passes and UpdateAge runs, sending Age=2.
            if (ageLess.isOn)
            {
                StartCoroutine(UpdateParentDetails());
            }
            else
            {
                StartCoroutine(UpdateAge());
            }
        }
    }

    private IEnumerator UpdateParentDetails()
    {
        string udid = UserDataScript.instance.GetID();
        // The name goes through ReverseStr.CompleteReverse before being escaped for the query, and
        // the phone is escaped as typed.
        string pname = System.Uri.EscapeDataString(ReverseStr.CompleteReverse(parentName.text));
        // Age is fixed at 1 here, and this request carries no terms or newsletter value.
        string url = DataManager.url + "UpdateParent.aspx?Udid=" + udid + "&Age=1&ParentnName=" + pname + "&ParentPhone=" + System.Uri.EscapeDataString(parentPhone.text);
        WWW www = new WWW(url);
        yield return www;
        if (www.error == null)
        {
            Debug.Log("UpdateParentDetails=" + www.text);
            var respond = JsonConvert.DeserializeObject<AgeResponse>(www.text);
            // A null parse result ends the coroutine with no message shown.
            if (respond != null)
            {
                if (respond.Error == false)
                {
                    string msg = "נשלחה הודעה לאישור ההורה. נא להמתין. סופרגול יודיע מיד עם קבלת האישור.";
                        MainPanelScript.instance.OpenMsg(msg);
                }
                else
                {
                    MainPanelScript.instance.OpenMsg(respond.Message);
                }
            }
        }
        else
        {
            Debug.Log("ERROR: " + www.error);
            MainPanelScript.instance.OpenNetError();
        }
    }

    public IEnumerator UpdateAge()
    {
        string udid = UserDataScript.instance.GetID();
        // Maps the bracket to the server code: 1 for ageLess, otherwise 2.
        int age = ageLess.isOn ? 1 : 2;
        string news = toggleNews.isOn ? "true" : "false";
        WWW www = new WWW(DataManager.url + "UpdateAge.aspx?Udid=" + udid+ "&Age=" + age + "&flgNewsLetter=" + news);
        Debug.Log("UpdateAge=" + www.url);
        yield return www;
        if (www.error == null)
        {
            Debug.Log("UpdateAge=" + www.text);
            var respond = Newtonsoft.Json.JsonConvert.DeserializeObject<AgeResponse>(www.text);
            if (respond != null)
            {
                if (respond.Error == false)
                {
                    // Only a success reply closes the panel; an Error reply shows the server's
                    // Message instead.
                    GotoNextScreen();
                }
                else
                {
                    MainPanelScript.instance.OpenMsg(respond.Message);
                }
            }
        }
        else
        {
            Debug.Log("ERROR: " + www.error);
            MainPanelScript.instance.OpenNetError();
        }
    }

    private void GotoNextScreen()
    {
        Debug.Log("GotoNextScreen");
        string id = UserDataScript.instance.GetID();
        // Saves the current id locally with the true flag before hiding the panel.
        InitialCommunicationScript.instance.SaveLocalId(id,true);           
        MainPanelScript.instance.ageConfirmPanel.SetActive(false);
   }

    public class AgeResponse
    {
        public bool Error { get; set; }
        public string Message { get; set; }
    }

    private void ShowLessMode(bool val)
    {
        // lessPanel and the terms/newsletter controls are always shown opposite each other.
        lessPanel.SetActive(val);
        toggleTerms.gameObject.SetActive(!val);
        termsTMP.gameObject.SetActive(!val);
        toggleNews.gameObject.SetActive(!val);
    }

    public void OnAgeLessChanged()
    {
        ShowLessMode(ageLess.isOn);
    }
}
