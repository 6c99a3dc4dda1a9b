/*
 * Lists users fetched through pcloud, sorts them by first or last name, and opens a property panel
 * to edit, add or clone a user, or asks for confirmation before deleting one. Each cloud request
 * attaches a success and an error handler to the shared OnSuccess and OnError events just before
 * the call. Whichever handler runs detaches both, as does a negative return from the call. A
 * successful add, update or delete calls refresh, whose reply rebuilds the rows from
 * cloud.p_users. Cloned users get a new six-digit value in pw, passed through cloud.CryptString
 * before the panel opens.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System;
using System.Security.Cryptography;

public class mainpeople : MonoBehaviour
{
    public pcloud cloud;
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;

    public Image sortfirstname;
    public Image sortlastname;
    public Sprite uparrow;
    public Sprite downarrow;
    /// <summary>
    /// Key used by Compare: 0 sorts on first name, 1 on last name; any other value makes every pair
    /// compare equal.
    /// </summary>
    int isorton;
    public GameObject userprop;

    public GameObject users;
    public dlgbox dlg;
    /// <summary>
    /// Index into cloud.p_users, held from delete until the dialog answers in deletedlgresult.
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

    public void ongetuserssuccess(string s)
    {
        // Detaching first keeps this handler from running again on replies to later requests made
        // through the same pcloud.
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
        cloud.parseusers(s);
        fillusers();
    }

    public void sortonfirstname()
    {
        isorton = 0;
        sortfirstname.sprite = uparrow;
        sortlastname.sprite = null;

        sortpeoples();
    }

    public void sortonlastname()
    {
        isorton = 1;
        sortfirstname.sprite = null;
        sortlastname.sprite = uparrow;

        sortpeoples();
    }

    /// <summary>
    /// Moves rows by sibling index; each row keeps the pos set in fillusers, so after sorting it
    /// still points at its own entry in cloud.p_users.
    /// </summary>
    public void sortpeoples()
    {
        int i;
        int n = itemsparent.transform.childCount;
        List<userlistref> objs = new List<userlistref>();
        for (i = 0; i < n; i++)
        {
            objs.Add(itemsparent.transform.GetChild(i).GetComponentInChildren<userlistref>());
        }


        objs.Sort(Compare);

        for (i = 0; i < n; i++)
        {
            objs[i].gameObject.transform.SetSiblingIndex(i);
        }
    }

    public int Compare(userlistref irs1, userlistref irs2)
    {
        switch (isorton)
        {
            case 0:
                // Case is ignored, so "Marie" and "marie" compare equal and keep no guaranteed
                // order between them.
                return (String.Compare((irs1.firstname.text), (irs2.firstname.text), true));

            case 1:
                return (String.Compare((irs1.lastname.text), (irs2.lastname.text), true));

            default:
                return 0;
        }
    }

    void fillusers()
    {
        int i;

        i = itemsparent.transform.childCount - 1;
        while (i >= 0)
        {
            Destroy(itemsparent.transform.GetChild(i).gameObject);
            i--;
        }

        for (i = 0; i < cloud.p_users.Count; i++)
        {
            GameObject go = Instantiate(itemmodel, itemsparent.transform);
            go.SetActive(true);

            var cpy = go.GetComponentInChildren<userlistref>();
            // pos is the row's index in cloud.p_users and does not change when sortpeoples
            // reorders the rows.
            cpy.pos = i;
            cpy.firstname.text = cloud.p_users[i].firstname;
            cpy.lastname.text = cloud.p_users[i].lastname;
            // Email, phone and status are joined with single spaces; an empty field leaves two
            // spaces side by side.
            cpy.infos.text = cloud.p_users[i].email + " " + cloud.p_users[i].phone + " " + cloud.p_users[i].status;
        }
        // Each row gets 40 units of scroll height: 25 users give a content height of 1000.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, cloud.p_users.Count * 40);
        // New rows arrive in list order, so the current sort key is applied again.
        sortpeoples();
    }

    public void ongetuserserror(string s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
    }

    void refresh()
    {
        cloud.OnSuccess += ongetuserssuccess;
        cloud.OnError += ongetuserserror;
        // A negative return is treated as a request that was never sent, so the handlers are
        // removed at once.
        if (cloud.getusers(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetuserssuccess;
            cloud.OnError -= ongetuserserror;
        }
    }

    private void OnEnable()
    {
        refresh();
    }

    public void onback()
    {
        SceneManager.LoadScene(1);
    }

    public void edit(int pos)
    {
        // Passes the listed entry itself with creation off, so onpropok calls updateuser.
        userprop.GetComponent<userprops>().theuser = cloud.p_users[pos];
        userprop.GetComponent<userprops>().thisiscreation = false;
        userprop.GetComponent<userprops>().OnOk += onpropok;
        userprop.GetComponent<userprops>().OnCancel += onpropcancel;

        users.SetActive(false);
        userprop.SetActive(true);
    }

    public void onupdateusersuccess(string s)
    {
        cloud.OnError -= onupdateusererr;
        cloud.OnSuccess -= onupdateusersuccess;
        refresh();
    }

    public void onupdateusererr(string s)
    {
        cloud.OnError -= onupdateusererr;
        cloud.OnSuccess -= onupdateusersuccess;
    }

    public void onpropok()
    {
        // OK and Cancel are both detached, so the next opening of the panel subscribes afresh
        // without stacking handlers.
        userprop.GetComponent<userprops>().OnOk -= onpropok;
        userprop.GetComponent<userprops>().OnCancel -= onpropcancel;

        cloud.OnError += onupdateusererr;
        cloud.OnSuccess += onupdateusersuccess;

        // thisiscreation, set by add or clone and cleared by edit, chooses adduser or updateuser;
        // only adduser is given login.loginowner.
        if (userprop.GetComponent<userprops>().thisiscreation == true)
        {
            if (cloud.adduser(login.loginid, userprop.GetComponent<userprops>().theuser, login.loginowner) < 0)
            {
                cloud.OnError -= onupdateusererr;
                cloud.OnSuccess -= onupdateusersuccess;
                return;
            }
        }
        else
        {
            if (cloud.updateuser(login.loginid, userprop.GetComponent<userprops>().theuser) < 0)
            {
                cloud.OnError -= onupdateusererr;
                cloud.OnSuccess -= onupdateusersuccess;
            }
        }
    }

    public void onpropcancel()
    {
        userprop.GetComponent<userprops>().OnOk -= onpropok;
        // Cancel only drops the panel subscriptions; nothing is sent and the list stays as it is.
        userprop.GetComponent<userprops>().OnCancel -= onpropcancel;
    }

    public void add()
    {
        userprop.GetComponent<userprops>().theuser = new pcloud.p_user();
        string pw = "";
        // The new user's pw goes through CryptString and the output, written into the local pw,
        // replaces it before the panel opens.
        cloud.CryptString(userprop.GetComponent<userprops>().theuser.pw, ref pw, 0);
        userprop.GetComponent<userprops>().theuser.pw = pw;
        userprop.GetComponent<userprops>().thisiscreation = true;
        userprop.GetComponent<userprops>().OnOk += onpropok;
        userprop.GetComponent<userprops>().OnCancel += onpropcancel;

        users.SetActive(false);
        userprop.SetActive(true);
    }

    public void ondeleteuserok(string s)
    {
        cloud.OnSuccess -= ondeleteuserok;
        cloud.OnError -= ondeleteusererr;
        refresh();
    }

    public void ondeleteusererr(string s)
    {
        cloud.OnSuccess -= ondeleteuserok;
        cloud.OnError -= ondeleteusererr;
    }

    public void deletedlgresult(int result)
    {
        // Removed first, so a later dialog does not reach this handler.
        dlg.OnDlgResult -= deletedlgresult;
        // Only result 0 deletes; any other answer simply ends here.
        if (result == 0)
        {
            cloud.OnSuccess += ondeleteuserok;
            cloud.OnError += ondeleteusererr;
            if (cloud.deleteuser(login.loginid, cloud.p_users[deletepos].id) < 0)
            {
                cloud.OnSuccess -= ondeleteuserok;
                cloud.OnError -= ondeleteusererr;
            }
        }
    }

    public void delete(int pos)
    {
        // Kept because the answer comes later through OnDlgResult, not from okcancelbox.
        deletepos = pos;
        dlg.OnDlgResult += deletedlgresult;
        dlg.okcancelbox("Voulez-vous vraiment supprimer ?");
    }

    /// <summary>
    /// Returns one decimal digit from a cryptographic random byte.
    /// </summary>
    string randomdigit()
    {
        byte[] b = new byte[1];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            do
            {
                rng.GetBytes(b);
            } while (b[0] >= 250);
        }
        // The byte's last decimal place picks the digit: a byte of 137 gives "7".
        return ((char)('0' + b[0] % 10)).ToString();
    }

    public void clone(int pos)
    {
        // Starts from a copy of the listed user, so the listed entry keeps its own pw.
        userprop.GetComponent<userprops>().theuser = (pcloud.p_user)cloud.p_users[pos].Clone();
        userprop.GetComponent<userprops>().theuser.pw = "";
        // Six calls build a six-digit value such as "408215" before it is passed through
        // CryptString.
        userprop.GetComponent<userprops>().theuser.pw += randomdigit();
        userprop.GetComponent<userprops>().theuser.pw += randomdigit();
        userprop.GetComponent<userprops>().theuser.pw += randomdigit();
        userprop.GetComponent<userprops>().theuser.pw += randomdigit();
        userprop.GetComponent<userprops>().theuser.pw += randomdigit();
        userprop.GetComponent<userprops>().theuser.pw += randomdigit();
        string pw = "";
        cloud.CryptString(userprop.GetComponent<userprops>().theuser.pw, ref pw, 0);
        userprop.GetComponent<userprops>().theuser.pw = pw;
        // Creation is set, so OK adds the copy as a new user instead of updating the original.
        userprop.GetComponent<userprops>().thisiscreation = true;
        userprop.GetComponent<userprops>().OnOk += onpropok;
        userprop.GetComponent<userprops>().OnCancel += onpropcancel;

        users.SetActive(false);
        userprop.SetActive(true);
    }
}
