/*
 * Loads shows, then rooms, then users through pcloud, each request started from the previous one's
 * success handler. Only after users arrive is the planning redrawn, one frame later in Update.
 * Update also resizes the canvas reference resolution each frame for the current screen
 * orientation, and counts down a static pleaserefresh flag that reloads the whole chain.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

public class mainplanning : MonoBehaviour
{
    /// <summary>
    /// Set to 1 when users arrive; the next Update counts it to 0 and calls plan.refresh.
    /// </summary>
    int pleasefillcalendar;
    public pcloud cloud;
    public theplaning plan;
    public Vector2 cse;
    /// <summary>
    /// Static countdown: any positive value is reduced by one per frame and triggers refresh when
    /// it reaches 0, so a value of 3 reloads on the third frame.
    /// </summary>
    public static int pleaserefresh;
    public CanvasScaler cs;
    public thezoom tz;

    public void ongetshowsuccess(string s)
    {
        cloud.OnSuccess -= ongetshowsuccess;
        cloud.OnError -= ongetshowerror;
        // Only a successful shows reply moves on to rooms; an error ends the chain with nothing
        // redrawn.
        cloud.parseshows(s);

        cloud.OnSuccess += ongetroomssuccess;
        cloud.OnError += ongetroomserror;
        if (cloud.getrooms(login.loginowner, false) < 0)
        {
            cloud.OnSuccess -= ongetroomssuccess;
            cloud.OnError -= ongetroomserror;
        }
    }

    public void ongetshowerror(string s)
    {
        cloud.OnSuccess -= ongetshowsuccess;
        cloud.OnError -= ongetshowerror;
    }

    public void ongetroomssuccess(string s)
    {
        cloud.parserooms(s);
        cloud.OnSuccess -= ongetroomssuccess;
        cloud.OnError -= ongetroomserror;

        cloud.OnSuccess += ongetuserssuccess;
        cloud.OnError += ongetusererror;
        // A negative return from getusers ends the chain here, so pleasefillcalendar is never set.
        if (cloud.getusers(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetuserssuccess;
            cloud.OnError -= ongetusererror;
        }
    }

    public void ongetusererror(string s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetusererror;
    }

    public void ongetuserssuccess(string s)
    {
        cloud.parseusers(s);
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetusererror;
        pleasefillcalendar = 1;
    }

    public void ongetroomserror(string s)
    {
        cloud.OnSuccess -= ongetroomssuccess;
        cloud.OnError -= ongetroomserror;
    }

    void refresh()
    {
        cloud.OnSuccess += ongetshowsuccess;
        cloud.OnError += ongetshowerror;
        if (cloud.getshows(login.loginowner, false) < 0)
        {
            cloud.OnSuccess -= ongetshowsuccess;
            cloud.OnError -= ongetshowerror;
        }
    }

    void Start()
    {
        // Seeds cse from the scaler before Update starts replacing it from the canvas extents.
        cse.x = cs.referenceResolution.x;
        cse.y = cs.referenceResolution.y;
        refresh();
    }

    // Update is called once per frame
    void Update()
    {
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            Vector2 w;
            w = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(w.x, w.y);
            cs.referenceResolution = new Vector2(cse.x, cse.y);
        }
        else
        {
            Vector2 w;
            w = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            // In landscape cse holds half the width and the reference keeps the full width at
            // height 600: extents of 1200 by 800 give cse 600 by 800 and a reference of 1200 by
            // 600.
            cse = new Vector2(w.x / 2, w.y);
            cs.referenceResolution = new Vector2(cse.x * 2, 600);
        }
        if (pleaserefresh > 0)
        {
            if ((pleaserefresh-=1)==0)
            {
                refresh();
            }
        }
        if (pleasefillcalendar>0)
        {
            if ((pleasefillcalendar-=1) == 0)
            {
                plan.refresh();
            }
        }
    }

    public void onback()
    {
        SceneManager.LoadScene(1);
    }
}
