using UnityEngine;
using UnityEngine.UI;

public class InputTest : MonoBehaviour 
{
    public int i;
    // Use this for initialization
    void Start () 
    {
        
    }
    
    // Update is called once per frame
    void Update () 
    {
        
    }

    /// <summary>
    /// Sets a marker value when called; it is private, so it is only reachable by name, such as
    /// through SendMessage.
    /// </summary>
    void Submitted()
    {
        i = 1;
    }
}
