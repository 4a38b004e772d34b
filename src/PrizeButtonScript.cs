/*
 * Holds a MainPanelScript reference, and its Pressed handler has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrizeButtonScript : MonoBehaviour 
{

	public MainPanelScript mainPanel;

	void Start ()
	{
		
	}

	void Update ()
	{
		
	}

	public void Pressed ()
	{
	}
}
