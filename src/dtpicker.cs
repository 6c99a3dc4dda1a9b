/*
 * Lets the user pick a date and time. OnEnable loads dt into the calendar and the 24-hour time
 * widget, and onok reads them back into dt. Both onok and okcancel hide the picker and raise their
 * event. Update rebuilds the layout group on arrange to match the screen orientation.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UIWidgets;
using UIWidgets.Styles;
using System;


public class dtpicker : MonoBehaviour
{
    public delegate void _OnOk();
    public delegate void _OnCancel();
    public Calendar cal;
    public Time24 t24;
    public DateTime dt;
    public Style style;
    public GameObject arrange;




    // Start is called before the first frame update
    void Start()
    {
        cal.Culture = new CultureInfo("fr-FR");
        cal.SetStyle(style);
        t24.SetStyle(style);

    }

    private void OnEnable()
    {
        // dt has to be set before the picker is activated, since it is read only here.
        cal.Date = dt;
        t24.Time = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
    }

    // Update is called once per frame
    void Update()
    {

        HorizontalLayoutGroup chl = arrange.GetComponent<HorizontalLayoutGroup>();
        VerticalLayoutGroup cvl = arrange.GetComponent<VerticalLayoutGroup>();
        // Landscape uses a VerticalLayoutGroup and portrait a HorizontalLayoutGroup. Destroy takes
        // effect at the end of the frame, so a switch spans two frames: one removes the old group,
        // and a later one adds the new group once GetComponent no longer finds the old one.
        if (Screen.orientation == ScreenOrientation.Landscape || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            if (chl)
            {
                Destroy(chl);
            }
            else
            {
                if (cvl == null)
                {
                    cvl = arrange.AddComponent<VerticalLayoutGroup>();
                    cvl.childControlHeight = true;
                    cvl.childControlWidth = true;
                }
            }
        }
        else
        {
            if (cvl)
            {
                Destroy(cvl);
            }
            else
            {
                if (chl == null)
                {
                    chl = arrange.AddComponent<HorizontalLayoutGroup>();
                    chl.childControlHeight = true;
                    chl.childControlWidth = true;
                }
            }
        }

    }

    //fonctions permettant de binder des callbacks pour activer des fonctions lors d'évennements
    public event _OnOk OnOk;
    public event _OnCancel OnCancel;

    public void onok()
    {
        // Seconds are kept, but any fraction of a second in the time widget is dropped.
        dt = new DateTime(cal.Date.Year, cal.Date.Month, cal.Date.Day, t24.Time.Hours, t24.Time.Minutes, t24.Time.Seconds);
        this.gameObject.SetActive(false);
        if (OnOk != null)
        {
            OnOk();
        }
    }

    public void okcancel()
    {
        this.gameObject.SetActive(false);
        if (OnCancel != null)
        {
            OnCancel();
        }
    }
}
