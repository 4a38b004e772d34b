/*
 * Shares a fixed feed post through the Facebook SDK. Without a session, Share logs in with
 * publish_actions and lets the callback overload of Post publish once the login completes. With a
 * session, it calls the parameterless Post directly. Both Post overloads publish the same post and
 * do nothing without a session.
 */
using UnityEngine;

public class FacebookButtonScript : MonoBehaviour 
{
    
    // Use this for initialization
    void Start () 
    {
        
    }
    
    // Update is called once per frame
    void Update () 
    {
        
    }

    public void Share()
    {
        if (!FB.IsLoggedIn)
        {
            FB.Login("publish_actions", Post);
        }
        else
        {
            Post();
        }
        // This check runs after either branch. Whenever a session exists at this point, this feed
        // dialog opens in addition to the one from Post().
        if (FB.IsLoggedIn)
        {
            FB.Feed(
                link: "https://www.facebook.com/melrifen",
                linkName: "FB Test",
                linkCaption: "Hope you can't read it",
                linkDescription: "if you can read this, I'm sorry"
            );
        }
    }

    void Post(FBResult Result)
    {
        Debug.Log("Knew it!");
        if (FB.IsLoggedIn)
        {
            FB.Feed(
                link: "https://www.facebook.com/melrifen",
                linkName: "סטארבול",
                linkCaption: "סטארבול משחק המציאות הרבודה של אלבום הקלפים המשלב את שחקני נבחרת ישראל.",
                linkDescription: "רכשו ממעטפות הסטארבול בחנויות הציבו את הקלף של שחקן הנבחרת מול מצלמת הטלפון או הטאבלט וצפו בשחקן בועט אליכם את הכדור."
            );
        }
    }

    void Post()
    {
        if (FB.IsLoggedIn)
        {
            FB.Feed(
                link: "https://www.facebook.com/melrifen",
                linkName: "סטארבול",
                linkCaption: "סטארבול משחק המציאות הרבודה של אלבום הקלפים המשלב את שחקני נבחרת ישראל.",
                linkDescription: "רכשו ממעטפות הסטארבול בחנויות הציבו את הקלף של שחקן הנבחרת מול מצלמת הטלפון או הטאבלט וצפו בשחקן בועט אליכם את הכדור."
            );
        }
    }
}
