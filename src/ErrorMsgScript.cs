/*
 * Shows and hides an error overlay made of three objects. OpenError activates them. CloseError
 * first sends the main panel back through ReturnToLast and then deactivates them.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorMsgScript : MonoBehaviour
{

    public GameObject errorBackground;
	public GameObject errorLabel;
	public GameObject okButton;
	
	public MainPanelScript mainPanel;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OpenError(string errorText)
    {
		errorLabel.SetActive(true); 
		errorBackground.SetActive(true); 
		okButton.SetActive(true); 

    }

    public void CloseError()
    {
		mainPanel.ReturnToLast();
		errorLabel.SetActive(false); 
		errorBackground.SetActive(false); 
		okButton.SetActive(false); 
    }
}
