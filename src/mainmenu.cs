/*
 * Main menu: shows the owner name and enables each navigation button only when login.loginstatus
 * matches one of that button's status codes through pcloud.checkstatus. Each button loads a scene
 * by build index. A setup panel keeps the printer mode and printer address in PlayerPrefs, and
 * only mode 0 shows the address field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class mainmenu : MonoBehaviour
{
    public GameObject setupbutton;
    public TMP_Text ownername;
    public GameObject planbutton;
    public GameObject reservbutton;
    public GameObject userbutton;
    public GameObject statsbutton;
    public GameObject stats2button;
    public GameObject maintbutton;
    public GameObject scanbutton;
    public GameObject companiesbutton;

    public GameObject setuppanel;
    public InputField printeripaddressif;
    public TMPro.TMP_Dropdown printermode;
    public GameObject ipadrtext;
    public GameObject ipadrif;

    // Start is called before the first frame update
    void Start()
    {
        ownername.text = login.loginownername;

        // ALL is in every list, so that status enables every button. The lists differ otherwise:
        // ASHOW alone enables reservations, companies and planning, but not scan or the stats
        // buttons.
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "RRESA", "SRESA", "ARESA", "XRESA", "ASHOW", "XSHOW" }))
        {
            reservbutton.SetActive(true);
        }
        else
        {
            reservbutton.SetActive(false);
        }
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL" }))
        {
            userbutton.SetActive(true);
        }
        else
        {
            userbutton.SetActive(false);
        }
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "XSHOW", "ASHOW" }))
        {
            companiesbutton.SetActive(true);
        }
        else
        {
            companiesbutton.SetActive(false);
        }
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "XSHOW", "ASHOW" }))
        {
            planbutton.SetActive(true);
        }
        else
        {
            planbutton.SetActive(false);
        }
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "STATS" }))
        {
            statsbutton.SetActive(true);
        }
        else
        {
            statsbutton.SetActive(false);
        }
        // One status check controls two buttons here, stats2button and maintbutton.
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "STATS2"}))
        {
            stats2button.SetActive(true);
            maintbutton.SetActive(true);
        }
        else
        {
            stats2button.SetActive(false);
            maintbutton.SetActive(false);
        }
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "RRESA", "SRESA", "ARESA", "XRESA" }))
        {
            scanbutton.SetActive(true);
        }
        else
        {
            scanbutton.SetActive(false);
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void onhome()
    {
        // Scenes are loaded by build index; 1 is also the scene the other screens' onback returns
        // to.
        SceneManager.LoadScene(0);
    }

    public void onreservations()
    {
        SceneManager.LoadScene(2);
    }

    public void onusers()
    {
        SceneManager.LoadScene(3);
    }

    public void onplaning()
    {
        SceneManager.LoadScene(4);
    }

    public void onstats()
    {
        SceneManager.LoadScene(6);
    }

    public void onstats2()
    {
        SceneManager.LoadScene(7);
    }

    public void ontools()
    {
        SceneManager.LoadScene(8);
    }

    public void onscan()
    {
        SceneManager.LoadScene(9);
    }

    public void oncompanies()
    {
        SceneManager.LoadScene(11);
    }

    public void onupdatemode()
    {
        // Mode 0 shows the address label and input; any other mode hides both. The choice is saved
        // right away.
        if(printermode.value == 0)
        {
            ipadrtext.SetActive(true);
            ipadrif.SetActive(true);
        }
        else
        {
            ipadrtext.SetActive(false);
            ipadrif.SetActive(false);
        }
        PlayerPrefs.SetInt("printermode", printermode.value);
    }


    public void onupdateip()
    {
        PlayerPrefs.SetString("printeripaddress", printeripaddressif.text);
    }

    public void onsetup()
    {
        setuppanel.SetActive(true);
        // Defaults are an empty address and mode 0 when nothing has been stored yet.
        printeripaddressif.text = PlayerPrefs.GetString("printeripaddress", "");
        printermode.value = PlayerPrefs.GetInt("printermode", 0);
        // Writes the just-loaded address back, which also stores the empty default on first use.
        onupdateip();
    }

    public void onclosesetup()
    {
        // Both values are saved again on close, whatever the field handlers already stored.
        PlayerPrefs.SetInt("printermode", printermode.value);
        PlayerPrefs.SetString("printeripaddress", printeripaddressif.text);
        setuppanel.SetActive(false);
    }
}
