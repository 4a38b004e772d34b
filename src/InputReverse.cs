/*
 * Makes an InputField start empty when focused. When focus leaves, the typed text is replaced by
 * ReverseStr.CompleteReverse of it. Update tracks focus changes with inputSelected. lastText keeps
 * the value from before editing so an empty result brings it back.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InputReverse : MonoBehaviour
{
    bool textReversed = false;
    bool inputSelected = false;
    string lastText = string.Empty;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Runs once per focus gain; the field is cleared so typing starts from nothing.
        if (!inputSelected && gameObject.GetComponent<InputField>().isFocused)
        {
            lastText = gameObject.GetComponent<InputField>().text;
            gameObject.GetComponent<InputField>().text = string.Empty;
            inputSelected = true;
        }
        else
        {
            if (inputSelected && !gameObject.GetComponent<InputField>().isFocused)
            {
                gameObject.GetComponent<InputField>().text = ReverseStr.CompleteReverse(gameObject.GetComponent<InputField>().text);
                // When the reversed text is empty, the text saved at focus is restored instead of
                // leaving the field blank.
                if (string.IsNullOrEmpty(gameObject.GetComponent<InputField>().text))
                {
                    gameObject.GetComponent<InputField>().text = lastText;
                }
                inputSelected = false;

            }
        }
    }

    public void ReverseInput()
    {
    }

    IEnumerator WaitFrame()
    {
        yield return null;
        this.gameObject.GetComponent<InputField>().textComponent.text = ReverseStr.CompleteReverse(this.gameObject.GetComponent<InputField>().textComponent.text);

    }
}
