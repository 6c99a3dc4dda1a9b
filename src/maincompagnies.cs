/*
 * Lists companies fetched through pcloud, lets the user sort them by name or by responsable, and
 * routes edit, add, clone and delete. Each cloud request attaches a success and an error handler
 * to the shared OnSuccess and OnError events just before the call. The handlers are detached in
 * whichever one runs, or at once when the call returns a negative value. A successful change calls
 * refresh, whose reply rebuilds the rows from cloud.p_companies. The property panel is shown in
 * place of the list and reports back through its OnOk and OnCancel events.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;

public class maincompagnies : MonoBehaviour
{
    public pcloud cloud;
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;

    public Image sortname;
    public Image sortresponsable;
    public Sprite uparrow;
    public Sprite downarrow;
    /// <summary>
    /// Key used by Compare: 0 sorts on name, 1 on responsable; any other value makes every pair
    /// compare equal.
    /// </summary>
    int isorton;
    public GameObject compagnieprop;

    public GameObject compagnies;
    public dlgbox dlg;
    /// <summary>
    /// Index into cloud.p_companies, held from delete until the dialog answers in deletedlgresult.
    /// </summary>
    int deletepos;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ongetcompagniessuccess(string s)
    {
        // Detaching first keeps this handler from running again on replies to later requests made
        // through the same pcloud.
        cloud.OnSuccess -= ongetcompagniessuccess;
        cloud.OnError -= ongetcompagnieserror;
        cloud.parsecompanies(s);
        fillcompagnies();
    }

    public void sortonname()
    {
        isorton = 0;
        sortname.sprite = uparrow;
        sortresponsable.sprite = null;

        sortcompagnies();
    }

    public void sortonresponsable()
    {
        isorton = 1;
        sortname.sprite = null;
        sortresponsable.sprite = uparrow;

        sortcompagnies();
    }

    /// <summary>
    /// Reorders rows by sibling index instead of rebuilding them. Each row keeps the pos it got in
    /// fillcompagnies, so a sorted row still maps to its own entry in cloud.p_companies.
    /// </summary>
    public void sortcompagnies()
    {
        int i;
        int n = itemsparent.transform.childCount;
        List<compagnielistref> objs = new List<compagnielistref>();
        for (i = 0; i < n; i++)
        {
            objs.Add(itemsparent.transform.GetChild(i).GetComponentInChildren<compagnielistref>());
        }


        objs.Sort(Compare);

        for (i = 0; i < n; i++)
        {
            objs[i].gameObject.transform.SetSiblingIndex(i);
        }
    }

    public int Compare(compagnielistref irs1, compagnielistref irs2)
    {
        switch (isorton)
        {
            case 0:
                // Case is ignored, so "acme" and "Acme" compare equal and keep no guaranteed order
                // between them.
                return (String.Compare((irs1.name.text), (irs2.name.text), true));

            case 1:
                return (String.Compare((irs1.responsable.text), (irs2.responsable.text), true));

            default:
                return 0;
        }
    }

    void fillcompagnies()
    {
        int i;

        i = itemsparent.transform.childCount - 1;
        while (i >= 0)
        {
            Destroy(itemsparent.transform.GetChild(i).gameObject);
            i--;
        }

        // One row per company, in list order; the rows are sorted afterwards.
        for (i = 0; i < cloud.p_companies.Count; i++)
        {
            GameObject go = Instantiate(itemmodel, itemsparent.transform);
            go.SetActive(true);

            var cpy = go.GetComponentInChildren<compagnielistref>();
            // pos is the row's index in cloud.p_companies and stays fixed when sortcompagnies
            // moves the row.
            cpy.pos = i;
            cpy.name.text = cloud.p_companies[i].name;
            cpy.responsable.text = cloud.p_companies[i].responsable;
            // Phone, email and town are joined with single spaces; an empty field leaves two
            // spaces side by side.
            cpy.infos.text = cloud.p_companies[i].tel + " " + cloud.p_companies[i].emailaddress + " " + cloud.p_companies[i].town;
        }
        // Each row gets 40 units of scroll height: 12 companies give a content height of 480.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, cloud.p_companies.Count * 40);
        // New rows arrive in list order, so the current sort key is applied again.
        sortcompagnies();
    }

    public void ongetcompagnieserror(string s)
    {
        cloud.OnSuccess -= ongetcompagniessuccess;
        cloud.OnError -= ongetcompagnieserror;
    }

    void refresh()
    {
        cloud.OnSuccess += ongetcompagniessuccess;
        cloud.OnError += ongetcompagnieserror;
        // A negative return is treated as a request that was never sent, so no reply is expected
        // and the handlers come off here.
        if (cloud.getcompanies(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetcompagniessuccess;
            cloud.OnError -= ongetcompagnieserror;
        }
    }

    private void OnEnable()
    {
        // Fetches the list every time this component is enabled.
        refresh();
    }

    public void onback()
    {
        SceneManager.LoadScene(1);
    }

    public void edit(int pos)
    {
        // Passes the listed entry itself with creation off, so onpropok sends updatecompany rather
        // than addcompany.
        compagnieprop.GetComponent<compagnieprops>().thecompagnie = cloud.p_companies[pos];
        compagnieprop.GetComponent<compagnieprops>().thisiscreation = false;
        compagnieprop.GetComponent<compagnieprops>().OnOk += onpropok;
        compagnieprop.GetComponent<compagnieprops>().OnCancel += onpropcancel;

        compagnies.SetActive(false);
        compagnieprop.SetActive(true);
    }

    public void onupdatecompagniesuccess(string s)
    {
        cloud.OnError -= onupdatecompagnieerr;
        cloud.OnSuccess -= onupdatecompagniesuccess;
        refresh();
    }

    public void onupdatecompagnieerr(string s)
    {
        cloud.OnError -= onupdatecompagnieerr;
        cloud.OnSuccess -= onupdatecompagniesuccess;
    }

    public void onpropok()
    {
        // OK and Cancel are both detached, so the next opening of the panel subscribes afresh
        // without stacking handlers.
        compagnieprop.GetComponent<compagnieprops>().OnOk -= onpropok;
        compagnieprop.GetComponent<compagnieprops>().OnCancel -= onpropcancel;

        cloud.OnError += onupdatecompagnieerr;
        cloud.OnSuccess += onupdatecompagniesuccess;

        // thisiscreation, set by add or clone and cleared by edit, chooses between addcompany and
        // updatecompany; either success ends in refresh.
        if (compagnieprop.GetComponent<compagnieprops>().thisiscreation == true)
        {
            if (cloud.addcompany(login.loginid, compagnieprop.GetComponent<compagnieprops>().thecompagnie, login.loginowner) < 0)
            {
                cloud.OnError -= onupdatecompagnieerr;
                cloud.OnSuccess -= onupdatecompagniesuccess;
                return;
            }
        }
        else
        {
            if (cloud.updatecompany(login.loginid, compagnieprop.GetComponent<compagnieprops>().thecompagnie, login.loginowner) < 0)
            {
                cloud.OnError -= onupdatecompagnieerr;
                cloud.OnSuccess -= onupdatecompagniesuccess;
            }
        }
    }

    public void onpropcancel()
    {
        compagnieprop.GetComponent<compagnieprops>().OnOk -= onpropok;
        // Cancel only drops the panel subscriptions; no request is made and the list is not
        // reloaded.
        compagnieprop.GetComponent<compagnieprops>().OnCancel -= onpropcancel;
    }

    public void add()
    {
        // A new empty company with creation set, so OK leads to addcompany.
        compagnieprop.GetComponent<compagnieprops>().thecompagnie = new pcloud.p_company();

        compagnieprop.GetComponent<compagnieprops>().thisiscreation = true;
        compagnieprop.GetComponent<compagnieprops>().OnOk += onpropok;
        compagnieprop.GetComponent<compagnieprops>().OnCancel += onpropcancel;

        compagnies.SetActive(false);
        compagnieprop.SetActive(true);
    }

    public void ondeletecompagnieok(string s)
    {
        cloud.OnSuccess -= ondeletecompagnieok;
        cloud.OnError -= ondeletecompagnieerr;
        refresh();
    }

    public void ondeletecompagnieerr(string s)
    {
        cloud.OnSuccess -= ondeletecompagnieok;
        cloud.OnError -= ondeletecompagnieerr;
    }

    public void deletedlgresult(int result)
    {
        // Removed before anything else, so a later dialog opened elsewhere does not reach this
        // handler.
        dlg.OnDlgResult -= deletedlgresult;
        // Only result 0 deletes; any other answer just ends with the subscription already removed.
        if (result == 0)
        {
            cloud.OnSuccess += ondeletecompagnieok;
            cloud.OnError += ondeletecompagnieerr;
            if (cloud.deletecompany(login.loginid, (cloud.p_companies[deletepos]).id, login.loginowner) < 0)
            {
                cloud.OnSuccess -= ondeletecompagnieok;
                cloud.OnError -= ondeletecompagnieerr;
            }
        }
    }

    public void delete(int pos)
    {
        // The index must be kept because the answer arrives later through OnDlgResult, not from
        // okcancelbox.
        deletepos = pos;
        dlg.OnDlgResult += deletedlgresult;
        dlg.okcancelbox("Voulez-vous vraiment supprimer ?");
    }

    public void clone(int pos)
    {
        // Clone hands over a copy of the listed object with creation set, so the listed entry
        // stays as it was whatever the panel does.
        compagnieprop.GetComponent<compagnieprops>().thecompagnie = (pcloud.p_company)cloud.p_companies[pos].Clone();
        compagnieprop.GetComponent<compagnieprops>().thisiscreation = true;
        compagnieprop.GetComponent<compagnieprops>().OnOk += onpropok;
        compagnieprop.GetComponent<compagnieprops>().OnCancel += onpropcancel;

        compagnies.SetActive(false);
        compagnieprop.SetActive(true);
    }
}
