/*
 * Edits one reservation in a form. OnEnable copies thereserve into the inputs and the item list
 * ril, and Start fills showdd with upcoming shows sorted by date behind a placeholder option. Each
 * frame, Update splits the name, email and phone fields across the canvas width for the current
 * orientation and totals the active item rows. ondook copies the inputs and any chosen show back
 * into thereserve, hides the form, then raises OnOk. oncancel hides it and raises OnCancel without
 * copying anything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;
using UnityEngine.Networking;
using System.Linq;
using TMPro;

public class reserveprops : MonoBehaviour
{
    /// <summary>
    /// The reservation being edited: OnEnable reads it and ondook writes into the same object, so a
    /// caller sets it before activating the form.
    /// </summary>
    public pcloud.p_reserve thereserve = new pcloud.p_reserve();
    public bool canmodify;
    public reserveitemslist ril;
    public bool thisiscreation;
    public InputField firstname;
    public InputField lastname;
    public InputField email;
    public InputField phone;
    public InputField comment;
    
    public GameObject masklist;
    public GameObject okbutton;
    public GameObject printbutton;
    public pcloud cloud;
    /// <summary>
    /// Entry k is the cloud.p_shows position for dropdown option k+1, because the placeholder sits
    /// at option 0.
    /// </summary>
    private List<int> ddindexs;
    public TMP_Dropdown showdd;
    public GameObject container;

    public TMP_Text totalinfos;
    public RectTransform rtname;
    public RectTransform rtemail;
    public RectTransform rtfirstname;
    public RectTransform rtfirstnametxt;
    public RectTransform rtphone;
    public RectTransform rtphonetxt;
    public CanvasScaler cs;
    public thezoom tz;
    public Vector2 cse;

    public bool pleaseprintandpay;
    private void OnEnable()
    {
        masklist.SetActive(!canmodify);
        okbutton.SetActive(canmodify);
        printbutton.SetActive(canmodify);
        ril.thiscreation = thisiscreation;
        firstname.text = thereserve.firstname;
        lastname.text = thereserve.lastname;
        ril.refresh();
        ril.settypes(thereserve.types);
        email.text = thereserve.email;
        phone.text = thereserve.phone;
        comment.text = thereserve.comment;
        // Each opening starts on the placeholder, which moves nothing.
        showdd.value = 0;
    }



    /// <summary>
    /// Bubble sort: it repeats passes swapping neighbours until a pass swaps nothing. It only swaps
    /// texts, so ddindexs is swapped alongside to keep the mapping. A text with fewer than two
    /// space-separated tokens is never moved by its own comparison, and ParseExact throws on a text
    /// that doesn't match the format.
    /// </summary>
    void sortdd()
    {
        bool swapped;
        do
        {
            swapped = false;

            for (int i = 0; i < showdd.options.Count - 1; i++)
            {
                // Extract dates from options
                TMP_Dropdown.OptionData currentOption = showdd.options[i];
                TMP_Dropdown.OptionData nextOption = showdd.options[i + 1];

                string currentText = currentOption.text;
                string nextText = nextOption.text;

                // Assuming date is in the format "dd/MM/yyyy HH:mm:ss"
                string[] currentDateTimeParts = currentText.Split(' ');
                string[] nextDateTimeParts = nextText.Split(' ');

                if (currentDateTimeParts.Length >= 2 && nextDateTimeParts.Length >= 2)
                {
                    // Parse date
                    DateTime currentDt = DateTime.ParseExact(currentDateTimeParts[0] + " " + currentDateTimeParts[1], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    DateTime nextDt = DateTime.ParseExact(nextDateTimeParts[0] + " " + nextDateTimeParts[1], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                    // Compare dates
                    if (currentDt > nextDt)
                    {
                        // Swap options
                        showdd.options[i].text = nextText;
                        showdd.options[i + 1].text = currentText;

                        // Without this swap, picking an option would move the reservation to the
                        // show that was listed there before sorting.
                        int t = ddindexs[i];
                        ddindexs[i] = ddindexs[i + 1];
                        ddindexs[i + 1] = t;

                        swapped = true;
                    }
                }
            }
        } while (swapped);
    }


    private void Start()
    {
        cse.x = cs.referenceResolution.x;
        cse.y = cs.referenceResolution.y;


        ddindexs = new List<int>()
;        showdd.options = new List<TMP_Dropdown.OptionData>();



        TMP_Dropdown.OptionData newdata;
        DateTime now = DateTime.Now;
        // Shows dated before now are left out. Their text starts with the fr-FR date and time,
        // which sortdd parses back.
        for (int d = 0; d < cloud.p_shows.Count; d++)
        {
            if (cloud.p_shows[d].dt >= now)
            {
                newdata = new TMP_Dropdown.OptionData(cloud.p_shows[d].dt.ToString(new CultureInfo("fr-FR")) + " " + cloud.p_shows[d].showname);
                showdd.options.Add(newdata);
                ddindexs.Add(d);
            }
        }
        // Sorting runs before the placeholder is inserted, so the placeholder stays first.
        sortdd();



        newdata = new TMP_Dropdown.OptionData("Déplacer cette réservation vers un autre spectacle...");
        showdd.options.Insert(0,newdata);
        showdd.captionText.text = "Déplacer cette réservation vers un autre spectacle...";
        showdd.value = 0;






    }

    private void Update()
    {
        
        // Both branches split at half the canvas width. In portrait, cse is the width itself. In
        // landscape, cse.x is half the width, so the reference resolution doubles it back and
        // cse.x*2/2 is again half the width. For a 1080-wide canvas, the name and email fields get
        // 550 and the first-name and phone fields get 540.
        if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
        {
            Vector2 ve = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(ve.x, ve.y);
            cs.referenceResolution = new Vector2(cse.x, cse.y);

            rtname.SetRight(cse.x / 2f + 10f);
            rtemail.SetRight(cse.x / 2f + 10f);

            rtfirstname.SetLeft(cse.x / 2f);
            rtfirstnametxt.SetLeft(cse.x / 2f);

            rtphone.SetLeft(cse.x / 2f);
            rtphonetxt.SetLeft(cse.x / 2f);

            


        }
        else
        {
            Vector2 le = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(le.x/2f, le.y);
            cs.referenceResolution = new Vector2(cse.x * 2f, cse.y);

            rtname.SetRight(cse.x * 2f / 2f + 10f);
            rtemail.SetRight(cse.x * 2f / 2f + 10f);

            rtfirstname.SetLeft(cse.x * 2f / 2f);
            rtfirstnametxt.SetLeft(cse.x * 2f / 2f);

            rtphone.SetLeft(cse.x * 2f / 2f);
            rtphonetxt.SetLeft(cse.x * 2f / 2f);


        }



        utility.managetab(gameObject);
        double total = 0;
        uint numberofitems = 0;
        reseveitemref[] items = container.GetComponentsInChildren<reseveitemref>();
        for (int i = 0; i < items.Length; i++)
        {
            // Inactive rows don't count. A count that fails to parse adds 0. For example, rows
            // 12.5×2 and 8×1 give 33€ (3 éléments).
            if (items[i].gameObject.activeSelf)
            {
                uint number = 0;
                uint.TryParse(items[i].ifnumber.text, out number);
                numberofitems += number;
                total += items[i].price * number;
            }

        }

        totalinfos.text = "Contenu: " + total.ToString() + "€ (" + numberofitems.ToString() + " éléments)";
    }

    public delegate void _OnOk();
    public event _OnOk OnOk;
    public delegate void _OnCancel();
    public event _OnCancel OnCancel;

    public void onokprintandpay()
    {
        // Set before ondook so OnOk handlers can tell which button was used.
        pleaseprintandpay = true;
        ondook();
    }

    public void onok()
    {
        pleaseprintandpay = false;
        ondook();
    }

    public void ondook()
    {
        thereserve.firstname = firstname.text;
        thereserve.lastname = lastname.text;
        thereserve.types = ril.gettypes();
        thereserve.printed = ril.getprinted();
        thereserve.email = email.text;
        thereserve.phone = phone.text;
        thereserve.comment = comment.text;
        // The picked show is written back here with the other fields, so Annuler moves nothing.
        if (showdd.value > 0)
        {
            // value-1 skips the placeholder to reach the matching ddindexs entry.
            thereserve.showid = cloud.p_shows[ddindexs[showdd.value - 1]].id;
        }
        // The form is hidden before OnOk runs, so handlers see it inactive.
        gameObject.SetActive(false);
        if (OnOk != null) OnOk();
    }

    public void oncancel()
    {
        // Nothing is copied into thereserve, so edits made in the form are dropped.
        gameObject.SetActive(false);
        if (OnCancel != null) OnCancel();
    }

    public void moveres()
    {

    }
}
