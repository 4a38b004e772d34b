/*
 * Shows loading progress. Awake starts an asynchronous load of build index 0, and each frame
 * loadBar copies AsyncOperation.progress until the load is done.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class LoadingSceneScript : MonoBehaviour
{
    public Image loadBar;
    private void Awake()
    {
        StartCoroutine(LoadScene());
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator LoadScene()
    {
        Debug.Log("BEEN HERE! " + DataManager.targetScene);
        AsyncOperation async = Application.LoadLevelAsync(0);
        loadBar.fillAmount = 0;
        while (!async.isDone)
        {
            loadBar.fillAmount = async.progress;
            yield return null;
        }

        
    }

}
