/*
 * Switches the app's top-level screens by turning a fixed set of panel GameObjects on and off, and
 * hosts the shared message dialog. Awake stores the component in a static instance so other
 * scripts can reach it. Most Open methods show their own panel, hide the others, set the top bar
 * title and topToggle.lastScreen, and clear onOpening; only the home screen sets onOpening back to
 * true. Update polls DataManager.lastCommand for navigation requests and treats Escape as a back
 * button, letting an open pop-up or message take precedence. Several screen changes re-point the
 * QR controller's callback, so a scan goes either to the home-panel handler or to the album
 * handler.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System;
using UnityEngine.Networking;
using YoutubeExtractor;
using System.Collections.Generic;
using UnityEngine.UI;
using static DataManager;

public class MainPanelScript : MonoBehaviour
{
    public GameObject ARCam;
    public static MainPanelScript instance;
    /// <summary>
    /// onOpening is true only while the home screen is shown, and Escape then quits the app.
    /// onError is set by every message and cleared only by ReturnToLast.
    /// </summary>
    public bool onOpening , onError;
    public GameObject openingPanel, ageConfirmPanel, userDataPanel,triviaPanel,aceSelectPanel,acePicPanel,superChampsPanel;
    public GameObject acePicButton, acePicShareBar;
    public Text acePicText;
    public GameObject messagePanel, okGO ,yesNoGo;
    public TextMeshProUGUI messageText,messageTitle;
    public Image messageImage;
    /// <summary>
    /// Once set, the next OnYesNo quits the app. Nothing shown here resets it.
    /// </summary>
    public bool isFatal;
    /// <summary>
    /// Runs only when the dialog closes with a positive answer, and is cleared afterwards so it
    /// fires once.
    /// </summary>
    public Action messageClosed;
	public Text topTitle;
    public List<Toggle> bottomToggles,topToggles;

	public Toggle triviaToggle, newCardToggle,albumToggle , superChampsToggle;

	public GameObject topPanel;
	public GameObject triviaPanels;
    public List<GameObject> panelsList;

	public GameObject triviaCodePanel;
	public TriviaScript triviaScript;

    public QRCtrl QRCtrl;
    public GameObject QRButton;
    public TopToggleScript topToggle;
    public YoutubeVideo video;

    /// <summary>
    /// Set just before SetAlbumsPanel(true) turns albumToggle on. This makes the OnAlbumTabClicked
    /// call that the toggle triggers skip once instead of running SetAlbumsPanel(false) again.
    /// </summary>
    bool ignoreClick;

    /// <summary>
    /// storeUrl comes from DataManager through the static using. A fixed site is opened when it is
    /// null or empty.
    /// </summary>
    public void GoToStore()
	{
       if (string.IsNullOrEmpty(storeUrl))
       {
            Application.OpenURL("https://www.welsanex.co.il/");
       }
       else
       {
            Application.OpenURL(storeUrl);
       }
    }

	public void GoToTakanon()
	{
		Application.OpenURL("http://www.sybetro.co.il/Takanon.pdf");
	}

    private void Awake()
    {
        // Set in Awake so the instance exists before other objects' Start methods run.
        instance = this;
        onOpening = true;
    }

    void Start ()
    {
        // Matches onOpening being true at launch: until the user leaves home, a scan goes to the
        // home-panel handler.
        QRCtrl.SetCallBack(AlbumsManager.instance.QrScanFinishedFromHomePanel);
    }

    void Update ()
    {
        // Each command string is cleared before it is acted on, so a request fires only once. For
        // example, "Profile" becomes empty and then OpenUserDataPanel runs.
        if (DataManager.instance != null)
        {
            if (DataManager.lastCommand == "Profile")
            {
                DataManager.lastCommand = string.Empty;
                OpenUserDataPanel();
            }

            if (DataManager.lastCommand == "Home")
            {
                DataManager.lastCommand = string.Empty;
                OpenOpeningPanel();
            }
            if (DataManager.lastCommand == "Trivia")
            {
                DataManager.lastCommand = string.Empty;
                OpenTriviaPanels();
            }
        }

        // Escape is ignored while a non-closeable pop-up or the message dialog is up. Otherwise it
        // picks the first match: close the pop-up, quit from home, go from the ace photo back to
        // ace select, or close the QR scanner. If none applies, it asks AlbumsManager.GoBack; when
        // that returns false nothing more happens, and when it returns true trivia is aborted and
        // home is opened.
        if (Input.GetKeyDown(KeyCode.Escape))
        {  
            if (!PopPanelScript.instance.popOpen || PopPanelScript.instance.popCloseable)
            {
                if (!messagePanel.activeInHierarchy)
                {
                    Debug.Log("UPDATING!");

                    if (PopPanelScript.instance.popOpen)
                    {
                        PopPanelScript.instance.ClosePop();
                    }
                    else if (onOpening)
                    {
                        Debug.Log("Quit!");
                        Application.Quit();
                    }
                    else if(acePicPanel.activeInHierarchy)
                    {
                        OpenAceSelectPanel();
                    }
                    else if(QRButton.activeInHierarchy)
                    {
                        QRCtrl.OnClose();
                    }
                    else
                    {
                        Debug.Log("escape...");
                        if (!AlbumsManager.instance.GoBack())
                        {
                            return;
                        }
                        triviaScript.Abort();
                        OpenOpeningPanel();
                    }
                }
            }
        }      
    }

	/// <summary>
	/// Acts only when the toggle turns on, so the callback for a toggle turning off does nothing.
	/// </summary>
	public void OnTriviaTabClicked(Toggle t) 
	{
		if (t.isOn == true) 
		{
			OpenTriviaPanels ();
		}
	}

    public void OnAlbumTabClicked(Toggle t)
    {
        // A turn-off event also clears ignoreClick, so the skip flag never survives past the next
        // event from this toggle.
        if(!t.isOn || ignoreClick)
        {
            ignoreClick = false;
            return;
        }
        Debug.Log("OnAlbumTabClicked");
        SetAlbumsPanel(false);
        AlbumsManager.instance.InitIfNeeded();
    }

    /// <summary>
    /// fromOpening true means the call comes from code rather than the tab. The tab is then
    /// selected here, with ignoreClick stopping the re-entry. Either way the album handler takes
    /// over QR scans and the ace camera is stopped.
    /// </summary>
    public void SetAlbumsPanel(bool fromOpening = true)
    {
        Debug.Log("SetAlbumsPanel="+ fromOpening);

        AlbumsManager.instance.ShowAlbums(true);
        if(fromOpening)
        {
            ignoreClick = true;
            albumToggle.isOn = true;
        }

        topPanel.SetActive (true);
        topToggle.lastScreen = "Album";
        openingPanel.SetActive (false);
        triviaPanels.SetActive (false);
        aceSelectPanel.SetActive(false);
        acePicPanel.SetActive(false);
        superChampsPanel.SetActive(false);
        ARCam.SetActive(false);
		userDataPanel.SetActive (false);
        onOpening = false;

        QRCtrl.SetCallBack(AlbumsManager.instance.QrScanFinished);
        AcePicManager.instance.StopCam();
    }

    public void HideAlbums()
    {
        AlbumsManager.instance.ShowAlbums(false);
        userDataPanel.SetActive(false);
    }

    /// <summary>
    /// Each album entry point first switches to the albums screen with the tab selected, then asks
    /// AlbumsManager for the section.
    /// </summary>
    public void OpenMyAlbums()
    {
        SetAlbumsPanel(true);
        AlbumsManager.instance.OpenMyAlbums();
    }
    public void OpenPrizesAlbums()
    {
        SetAlbumsPanel(true);
        AlbumsManager.instance.OpenPrizesAlbums();
    }

    public void OpenAceAlbums()
    {
        SetAlbumsPanel(true);
        AlbumsManager.instance.OpenAceAlbums();
    }
    public void OpenChampsAlbums()
    {
        SetAlbumsPanel(true);
        AlbumsManager.instance.OpenChampsAlbums();
    }
    public void OpenGroupsAlbums()
    {
        SetAlbumsPanel(true);
        AlbumsManager.instance.OpenGroups();
    }

    /// <summary>
    /// Full reset to home: QR scans go back to the home handler, trivia is aborted, the ace camera
    /// stops and every top toggle is cleared.
    /// </summary>
    public void OpenOpeningPanel ()
    {
        Debug.Log("OPENING PANEL!!!");
        QRCtrl.SetCallBack(AlbumsManager.instance.QrScanFinishedFromHomePanel);
        HideAlbums();

        onOpening = true;
        openingPanel.SetActive (true);
        triviaPanels.SetActive(false);
        topPanel.SetActive (false);
        userDataPanel.SetActive (false);
        triviaScript.Abort ();
        ARCam.SetActive(false);

        aceSelectPanel.SetActive(false);
        acePicPanel.SetActive(false);
        superChampsPanel.SetActive(false);
        AcePicManager.instance.StopCam();

        foreach (Toggle t in topToggles) 
		{
			t.isOn = false;
		}
    }

	/// <summary>
	/// UserDataScript.CorrectData runs before the panel is shown. The full user record is then
	/// fetched in a coroutine, so the panel is visible before that request finishes.
	/// </summary>
	public void OpenUserDataPanel ()
	{
		topPanel.SetActive (false);
		triviaScript.Abort ();
		onOpening = false;
		topToggle.lastScreen = "Profile";
		foreach (Toggle t in topToggles)
		{
			t.isOn = false;
		}
        UserDataScript.instance.CorrectData();
        HideAlbums();
        superChampsPanel.SetActive(false);
        userDataPanel.SetActive (true);
		openingPanel.SetActive (false);
        aceSelectPanel.SetActive(false);
		acePicPanel.SetActive (false);
        AcePicManager.instance.StopCam();
        triviaPanels.SetActive (false);
        ARCam.SetActive(false);
        topPanel.SetActive (true);
		topTitle.text = "ילש ליפורפה";
        Debug.Log("open user panel");
        StartCoroutine(OpenProfilePanel()); 
    }

    /// <summary>
    /// Runs InitialCommunicationScript's GetFullUser as a nested coroutine owned by this component.
    /// </summary>
    private IEnumerator OpenProfilePanel()
    {
        yield return StartCoroutine(InitialCommunicationScript.instance.GetFullUser());
    }

    /// <summary>
    /// Changes only the trivia-related panels and the title. The top bar, toggles and QR callback
    /// stay as they were.
    /// </summary>
    public void OpenTriviaPanel ()
	    {
		onOpening = false;
		triviaPanel.SetActive (true);
		openingPanel.SetActive (false);
		triviaCodePanel.SetActive (false);
        aceSelectPanel.SetActive(false);
        acePicPanel.SetActive (false);
		topTitle.text = "היווירט תלאש";
	}

	/// <summary>
	/// Clears every bottom and top toggle before turning on triviaToggle and newCardToggle. It
	/// hides every entry in panelsList and starts on the code entry panel.
	/// </summary>
	public void OpenTriviaPanels ()
	{
        HideAlbums();
        userDataPanel.SetActive (false);
        QRCtrl.SetCallBack(AlbumsManager.instance.QrScanFinished);

        topToggle.lastScreen = "Trivia";
        foreach (Toggle t in bottomToggles)
        {
			t.isOn = false;
		}
		foreach (Toggle t in topToggles)
		{
			t.isOn = false;
		}

        triviaPanels.SetActive (true);
        triviaToggle.isOn = true;
        newCardToggle.isOn = true;
        foreach (GameObject g in panelsList)
		{
			g.SetActive (false);
		}

		triviaCodePanel.SetActive (true);
        aceSelectPanel.SetActive(false);
        acePicPanel.SetActive(false);
        AcePicManager.instance.StopCam();
        superChampsPanel.SetActive(false);
        topPanel.SetActive (true);
        ARCam.SetActive(false);
		topTitle.text = "היווירט";
        onOpening = false;
	}

	public void OpenTriviaCodePanel ()
    {
		onOpening = false;
        triviaCodePanel.SetActive (true);
		triviaPanel.SetActive (false);
		userDataPanel.SetActive (false);
		openingPanel.SetActive (false);
		topTitle.text = "ףלק דוק תנזה";
	}

	public void OnOpenAceSelectPanel(Toggle t)
	{
		if (t.isOn == true)
		{
            OpenAceSelectPanel();
		}
	}

    /// <summary>
    /// lastScreen is set to "none" here, and AcePicManager rebuilds the ace images each time the
    /// screen opens.
    /// </summary>
    public void OpenAceSelectPanel()
    {
        Debug.Log("OpenAceSelectPanel");
        HideAlbums();
        openingPanel.SetActive(false);
        foreach (GameObject g in panelsList)
        {
            g.SetActive(false);
        }

        aceSelectPanel.SetActive(true);
        acePicPanel.SetActive(false);
       
        ARCam.SetActive(false);
        topPanel.SetActive(true);
        topToggle.lastScreen = "none";
        topTitle.text = "!לוגרפוס סא תויהל";
        onOpening = false;
        AcePicManager.instance.InitAceImages();
    }

    /// <summary>
    /// The shutter button is hidden and turned back on by DelayActive after 0.5 seconds, and the
    /// share bar stays hidden. Both the ace camera and the AR camera are started.
    /// </summary>
    public void OpenAcePicPanel()
    {
        acePicShareBar.SetActive(false);
        acePicButton.SetActive(false);
        StartCoroutine(DelayActive(acePicButton, true, .5f));
        openingPanel.SetActive(false);
        foreach (Toggle t in topToggles)
        {
            t.isOn = false;
        }
        foreach (GameObject g in panelsList)
        {
            g.SetActive(false);
        }
        aceSelectPanel.SetActive(false);
        acePicPanel.SetActive(true);
       
        AcePicManager.instance.StartCam();
        topPanel.SetActive(true);
        ARCam.SetActive(true);
        topTitle.text = "!לוגרפוס סא תויהל";
        // The caption is the last name, a space, then the first name.
        acePicText.text = UserDataScript.instance.userLastName + " " + UserDataScript.instance.userFirstName;
        onOpening = false;
    }

    public void OnOpenSuperChampsPanel(Toggle t)
    {
        if (t.isOn == true)
        {
            OpenSuperChampsPanel(false);
        }
    }

    /// <summary>
    /// With fromOpening true the method only turns superChampsToggle on and returns. The panel
    /// itself opens only on the false path, which OnOpenSuperChampsPanel uses.
    /// </summary>
    public void OpenSuperChampsPanel(bool fromOpening = true)
    {
        if(fromOpening)
        {
            superChampsToggle.isOn = true;
            return;
        }
        HideAlbums();
        topPanel.SetActive(true);
        topTitle.text = "אלופי סופרגול".CompleteReverse();
        topToggle.lastScreen = string.Empty;
        openingPanel.SetActive(false);
        triviaPanels.SetActive(false);
        aceSelectPanel.SetActive(false);
        acePicPanel.SetActive(false);
        superChampsPanel.SetActive(true);
        ARCam.SetActive(false);
        userDataPanel.SetActive(false);
        onOpening = false;
        StartCoroutine(AlbumsManager.instance.InitSuperChampsPanel());
    }

    /// <summary>
    /// Coroutine that sets g's active state to status after delay seconds.
    /// </summary>
    IEnumerator DelayActive(GameObject g , bool status , float delay)
    {
        yield return new WaitForSeconds(delay);
        g.SetActive(status);
    }

    /// <summary>
    /// Gets a playable URL from video.RequestVideo, passing 360, and plays it full screen through
    /// Handheld.
    /// </summary>
    public void PlayVideo(string urlOrId)
    {
        string url = video.RequestVideo(urlOrId, 360);
        Handheld.PlayFullScreenMovie(url);
    }

	/// <summary>
	/// Each call replaces any earlier callback. A null title gets a default. The image and top
	/// alignment are used only when a sprite is given; without one the text is centered vertically.
	/// yesNo chooses between the two-button bar and the single OK button.
	/// </summary>
	public void OpenMsgRaw(string text, string title = null, Sprite sprite = null, Action msgClosed = null, bool yesNo = false)
	{
        Debug.Log("OpenMsg " + title);
        onError = true;
        if (title == null)
        {
            title = "הודעה";
        }
        messagePanel.SetActive(true);
        messageText.isRightToLeftText = true;
        messageText.text = text;
        messageTitle.text = title;
        messageImage.sprite = sprite;
        messageImage.gameObject.SetActive(sprite != null);
        this.messageClosed = msgClosed;
        messageText.alignment = (sprite ? TextAlignmentOptions.Top : TextAlignmentOptions.Midline);
        okGO.SetActive(!yesNo);
        yesNoGo.SetActive(yesNo);

    }

    /// <summary>
    /// Marks the message as fatal, so closing it quits. An empty or null text falls back to a
    /// default connection-error message.
    /// </summary>
    public void OpenFatalErrMsg(string str = null)
    {
        isFatal = true;
        if (string.IsNullOrEmpty(str))
        {
            str = "שגיאת התחברות: לא ניתן לזהות את מכשירך. אנא ודא שמכשירך מחובר לרשת האינטרנט ונסה שנית.";
        }
        OpenMsg(str);
    }

    /// <summary>
    /// A fatal message quits whatever the answer. Otherwise the dialog hides, and the callback runs
    /// only for yes.
    /// </summary>
    public void OnYesNo(bool yes)
    {
        if(isFatal)
        {
            Application.Quit();
        }
        messagePanel.SetActive(false);
		if (yes && messageClosed != null)
		{
			messageClosed();
			messageClosed = null;
		}
    }

    /// <summary>
    /// In OK-only mode, closing counts as yes, so the callback runs. In yes/no mode, closing counts
    /// as no.
    /// </summary>
    public void OnClose()
    {
        OnYesNo(!yesNoGo.activeSelf);
    }

    public void ReturnToLast()
    {
        onError = false;
    }

    public void SetLast(GameObject panel)
    {

    }

    public void OpenNetError()
    {
        OpenMsg("אנא ודא שמכשירך מחובר לרשת האינטרנט ונסה שנית.");
    }

    /// <summary>
    /// The text and title go through RTL before OpenMsgRaw shows them.
    /// </summary>
    public void OpenMsg(string text, string title = null, Sprite sprite = null, Action msgClosed = null, bool yesNo = false)
    {
        OpenMsgRaw(text.RTL(), title.RTL(), sprite, msgClosed, yesNo);

    }

}
