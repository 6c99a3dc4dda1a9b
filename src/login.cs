/*
 * Runs the login screen: sends the credentials through pcloud, stores the reply in static fields
 * and optionally saves the credentials in PlayerPrefs. It then asks for owner data and loads scene
 * 1 whatever that request returns. Handlers are attached to a pcloud success/error event pair
 * right before each call, and every handler detaches both, so repeated attempts do not stack
 * handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;


public class login : MonoBehaviour
{
    public Button loginbutton;
    public Toggle remembermetoggle;
    public InputField id;
    public InputField password;
    public GameObject badcredential;
    public GameObject badconnection;
    public GameObject waitpanel;
    public pcloud cloud;
    /// <summary>
    /// These fields are static so the account data outlives this component when LoadScene replaces
    /// the scene. The values -1 and empty mean no login has succeeded yet.
    /// </summary>
    public static int loginid=-1;
    public static string loginemail="";
    public static string loginstatus;
    public static string loginfullname;
    public static int loginowner = -1;
    public static string loginownername= "";
    public static System.DateTime creationdate;
    public static System.DateTime lastlogindate;
    public static System.DateTime eoudate;
    public static System.DateTime logineoudate=System.DateTime.MinValue;
    public static string[] owners;
    public static string[] rooms;
    public static string[] companies;
    public static bool statdisplay=false;
    public TMP_Dropdown servermodedd;

    public void onvisiblepassword()
    {
        // After inputType changes, the text is cleared and reassigned so the field redraws its
        // current content, masked or plain.
        if (password.inputType == InputField.InputType.Password)
        {
            password.inputType = InputField.InputType.Standard;
            string del = password.text;
            password.text = "";
            password.text = del;
        }
        else
        {
            password.inputType = InputField.InputType.Password;
            string del = password.text;
            password.text = "";
            password.text = del;
        }
    }
    /// <summary>
    /// Parses the owners reply into pcloud.p_owners and takes the name whose id equals loginowner.
    /// With several matches the last one wins; with none, loginownername keeps its old value.
    /// </summary>
    public void ongetownersinfossuccess(string s)
    {
        cloud.OnError6 -= ongetownersinfoserror;
        cloud.OnSuccess6 -= ongetownersinfossuccess;
        waitpanel.SetActive(false);
        cloud.parseowners(s);
        for (int i = 0; i < pcloud.p_owners.Count; i++)
        {
            if (pcloud.p_owners[i].id == loginowner)
            {
                loginownername = pcloud.p_owners[i].name;
            }
        }
        SceneManager.LoadScene(1);
    }
    /// <summary>
    /// A failed owners request is only logged, and scene 1 still loads.
    /// </summary>
    public void ongetownersinfoserror(string s)
    {
        cloud.OnError6 -= ongetownersinfoserror;
        cloud.OnSuccess6 -= ongetownersinfossuccess;
        waitpanel.SetActive(false);
        Debug.LogError("ongetownersinfoserror:" + s);
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Only the exact reply "err" shows the connection panel; any other string counts as bad
    /// credentials.
    /// </summary>
    public void onloginerror(string s)
    {
        Debug.LogError("onloginerror:" + s);
        cloud.OnError -= onloginerror;
        cloud.OnSuccess -= onloginsuccess;
        if (s == "err")
        {
            badconnection.SetActive(true);
        }
        else
        {
            badcredential.SetActive(true);
        }
        waitpanel.SetActive(false);
    }
    public void onloginsuccess(string s)
    {
        cloud.OnError -= onloginerror;
        cloud.OnSuccess -= onloginsuccess;
        // The reply is split on the \x01 character and read only when it has at least nine fields:
        // id, status, three dates, then ';'-separated companies, owners and rooms, then the owner
        // id. A failed TryParse stores 0 or DateTime.MinValue. With fewer fields, the statics keep
        // their old values and the flow continues.
        string[] r = s.Split("\x01");
        if (r.Length >= 9)
        {
            int.TryParse(r[0], out loginid);
            loginstatus = r[1];
            System.DateTime.TryParse(r[2], out creationdate);
            System.DateTime.TryParse(r[3], out lastlogindate);
            System.DateTime.TryParse(r[4], out eoudate);
            companies = r[5].Split(';');
            owners = r[6].Split(';');
            rooms = r[7].Split(';');
            int.TryParse(r[8], out loginowner);
            loginemail = id.text;
        }

        // With remember-me on, the id and the string CryptString writes into g are stored.
        // Otherwise both keys are blanked and the flag is cleared, so Start will not refill the
        // form.
        if (remembermetoggle.isOn)
        {
            PlayerPrefs.SetString("loginid", id.text);
            string g = "";
            cloud.CryptString(password.text, ref g, 0);
            PlayerPrefs.SetString("loginpw", g);
            PlayerPrefs.SetInt("loginremember", 1);
        }
        else
        {
            PlayerPrefs.SetString("loginid", "");
            PlayerPrefs.SetString("loginpw", "");
            PlayerPrefs.SetInt("loginremember", 0);
        }

        cloud.OnError6 += ongetownersinfoserror;
        cloud.OnSuccess6 += ongetownersinfossuccess;
        waitpanel.SetActive(true);
        // A negative return is treated as an immediate failure: the handlers are detached at once
        // and scene 1 loads without owner data.
        if (cloud.getownersinfos() < 0)
        {
            waitpanel.SetActive(false);
            cloud.OnError6 -= ongetownersinfoserror;
            cloud.OnSuccess6 -= ongetownersinfossuccess;
            SceneManager.LoadScene(1);
        }
    }
    public void onlogin()
    {
        if (id.text.Length > 0 && password.text.Length > 0)
        {
            cloud.OnError += onloginerror;
            cloud.OnSuccess += onloginsuccess;
            waitpanel.SetActive(true);
            // A negative result is treated as the request not starting, so the handlers are
            // detached again.
            if (cloud.logmein(id.text, password.text) < 0)
            {
                cloud.OnError -= onloginerror;
                cloud.OnSuccess -= onloginsuccess;
            }
        }
    }

    public void onidchange()
    {
        // The login button and the remember-me toggle show only while both fields have text, and
        // any edit hides earlier error panels.
        loginbutton.gameObject.SetActive(id.text.Length > 0 && password.text.Length > 0);
        remembermetoggle.gameObject.SetActive(id.text.Length > 0 && password.text.Length > 0);
        badcredential.SetActive(false);
        badconnection.SetActive(false);
    }

    public void onpasswordchange()
    {
        loginbutton.gameObject.SetActive(id.text.Length > 0 && password.text.Length > 0);
        remembermetoggle.gameObject.SetActive(id.text.Length > 0 && password.text.Length > 0);
        badcredential.SetActive(false);
        badconnection.SetActive(false);
    }

    private void Start()
    {
        // Dropdown entry 0 matches the first endpoint assigned in onserverconnectionchange; any
        // other endpoint selects entry 1.
        if (pcloud.endpoint== "https://booking.example/p_/_pxyz2.php")
        {
            servermodedd.value = 0;
        }
        else
        {
            servermodedd.value = 1;
        }
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // When statdisplay is set, the form is skipped: both ids are forced to 1 and scene 6
        // loads.
        if (statdisplay)
        {
            loginid = 1;
            loginowner = 1;
            SceneManager.LoadScene(6);
        }
        else
        {
            SceneManager.LoadScene(5, LoadSceneMode.Additive);
            if (PlayerPrefs.GetInt("loginremember") == 1)
            {
                remembermetoggle.isOn = true;
                string pwhex = PlayerPrefs.GetString("loginpw");
                string pwuncr = "";
                // The saved id and password fill the form only when DecryptString succeeds.
                if (pcloud.DecryptString(pwhex, ref pwuncr))
                {
                    password.text = pwuncr;
                    id.text = PlayerPrefs.GetString("loginid");
                }
            }
            else
            {
                remembermetoggle.isOn = false;
            }

        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (id.isFocused)
            {
                password.Select();
            }
            else if (password.isFocused)
            {
                id.Select();
            }
        }
        if (Input.GetKeyDown(KeyCode.Return))
        {
            onlogin();
        }
    }

    public void onserverconnectionchange()
    {
        int value = servermodedd.value;
        // Entry 0 sets the first endpoint and destroys every object tagged "ddol". Entry 1 sets
        // the second endpoint and adds scene 10 alongside the current one. Other values change
        // nothing.
        switch (value)
        {
            case 0:
                pcloud.endpoint = "https://booking.example/p_/_pxyz2.php";
                GameObject[] objs=GameObject.FindGameObjectsWithTag("ddol");
                foreach (GameObject o in objs)
                {
                    Destroy(o);
                }
                break;
            case 1:
                pcloud.endpoint= "http://192.168.1.111/p_/_pxyz2.php";
                SceneManager.LoadScene(10, LoadSceneMode.Additive);
                break;
        }
    }


}
