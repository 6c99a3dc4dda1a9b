/*
 * Shows one of four modal message panels on a shared canvas and reports which button closed it.
 * Each show method activates the canvas and its panel, sets the text and resets dlgresult to -1.
 * The matching result method stores the button code, hides both and raises OnDlgResult, except the
 * yes/no/cancel one, which only stores the code and hides.
 */
using UnityEngine;
using UnityEngine.UI;

public class dlgbox : MonoBehaviour
{
    public GameObject dlgcanvas;
    public GameObject okcanceldlg;
    public Text okcanceldlgtxt;
    public GameObject okdlg;
    public Text okdlgtxt;
    public GameObject errdlg;
    public Text errdlgtxt;
    public GameObject yesnocanceldlg;
    public Text yesnocanceldlgtxt;

    /// <summary>
    /// Holds -1 while a box is open; otherwise it holds the last code passed to a result method.
    /// </summary>
    public int dlgresult;
    /// <summary>
    /// One event serves every box kind, so a subscriber receives only the code and not which box
    /// was closed.
    /// </summary>
    public delegate void OnDlgResultDelegate(int result);
    public event OnDlgResultDelegate OnDlgResult;

    public void yesnocancelbox(string txt)
    {
        dlgcanvas.SetActive(true);
        yesnocanceldlg.SetActive(true);
        yesnocanceldlgtxt.text = txt;
        dlgresult = -1;
    }

    public void OnEnable()
    {

    }
    public void okcancelbox(string txt)
    {
        dlgcanvas.SetActive(true);
        okcanceldlg.SetActive(true);
        okcanceldlgtxt.text = txt;
        dlgresult = -1;
    }

    public void okbox(string txt)
    {
        dlgcanvas.SetActive(true);
        okdlg.SetActive(true);
        okdlgtxt.text = txt;
        dlgresult = -1;
    }

    public void errbox(string txt)
    {
        dlgcanvas.SetActive(true);
        errdlg.SetActive(true);
        errdlgtxt.text = txt;
        dlgresult = -1;
    }

    public void onerrresult(int r)
    {
        dlgresult = r;
        dlgcanvas.SetActive(false);
        errdlg.SetActive(false);
        if (OnDlgResult != null)
        {
            OnDlgResult(r);
        }
    }
    public void onokcancelresult(int r)
    {
        dlgresult = r;
        dlgcanvas.SetActive(false);
        okcanceldlg.SetActive(false);
        if (OnDlgResult != null)
        {
            OnDlgResult(r);
        }
    }

    public void onokresult(int r)
    {
        dlgresult = r;
        dlgcanvas.SetActive(false);
        okdlg.SetActive(false);
        if (OnDlgResult != null)
        {
            OnDlgResult(r);
        }
    }

    /// <summary>
    /// Callers of yesnocancelbox must read dlgresult themselves, because no event is raised here.
    /// </summary>
    public void ontyesnocancelresult(int r)
    {
        dlgresult = r;
        dlgcanvas.SetActive(false);
        yesnocanceldlg.SetActive(false);
    }

    void Start()
    {
    }

    void Update()
    {

    }
}
