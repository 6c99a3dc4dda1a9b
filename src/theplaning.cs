/*
 * Builds a Monday-first month calendar of the shows in cloud.p_shows, with a detail panel for a
 * chosen day and a dialog to copy a show to a chosen date. refresh clears the grid and fills it
 * through addrow and addcell; each day cell gets a short summary from getshortinfos, whose lines
 * are tinted by the flags from getcheck. Selecting a day calls ondayselect, which pairs line i of
 * getlonginfos, line i of getcheck and show id i, so all three must sort the day's shows the same
 * way. Editing or copying passes a show id through static fields and loads scene 2 additively, and
 * other code can ask for a delayed redraw through pleaserefresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using System.Globalization;
using UnityEngine.SceneManagement;

public class theplaning : MonoBehaviour
{
    /// <summary>
    /// Month on display; navigation moves it to day 1, and refresh reads only its Year and Month.
    /// </summary>
    DateTime current = DateTime.Now;
    string[] month = new string[] { "Janvier", "Février", "Mars", "Avril", "Mai", "Juin", "Juillet", "Août", "Septembre", "Octobre", "Novembre", "Décembre" };
    public GameObject arrange;
    public Text curdaytxt;
    public GameObject parent;
    public GameObject rowmodel;
    public GameObject daymodel;
    public Text monthtxt;
    public Text yeartxt;

    public GameObject messparent;
    public GameObject messmodel;
    /// <summary>
    /// Week rows of the current grid; refresh recreates the list, and addcell appends to its last
    /// row.
    /// </summary>
    List<GameObject> rows;
    void Start()
    {

        refresh();
    }
    /// <summary>
    /// Id (not list position) of the show to edit in scene 2; static so code in that scene can read
    /// it. It starts at -1.
    /// </summary>
    public static int editshowid = -1;
    /// <summary>
    /// Id of the show to copy, set by onaddshowbutton together with pleasesetdt.
    /// </summary>
    public static int cloneshowid = -1;

    public pcloud cloud;
    /// <summary>
    /// Frame countdown: setting it to N makes Update call refresh N frames later, and 0 means idle.
    /// </summary>
    public static int pleaserefresh = 0;

    public static DateTime pleasesetdt;

    void Update()
    {
        // Only the step down to 0 triggers refresh, so setting it to 1 redraws on the next Update.
        if (pleaserefresh > 0)
        {
            pleaserefresh--;
            if (pleaserefresh == 0)
            {
                refresh();
            }
        }
        // Swaps the layout on arrange: a HorizontalLayoutGroup is destroyed first, and because
        // Destroy takes effect after the current frame, the VerticalLayoutGroup is added on a
        // later Update once the old group is gone.
        var cc1 = arrange.GetComponent<HorizontalLayoutGroup>();
        var cc2 = arrange.GetComponent<VerticalLayoutGroup>();
        if (cc1 != null) Destroy(cc1);
        else
        {
            if (cc2 == null)
            {
                cc2 = arrange.AddComponent<VerticalLayoutGroup>();
                cc2.childControlHeight = true;
                cc2.childControlWidth = true;
            }
        }
    }
    /// <summary>
    /// Appends a cell to the last row, adding rows until index posy exists; refresh raises posy one
    /// step at a time, so the last row is row posy. Padding cells get an empty daynum and
    /// DateTime.MinValue.
    /// </summary>
    void addcell(DateTime dt, int posy, string daynum, string infos = "")
    {
        while (rows.Count <= posy)
        {
            addrow();
        }
        GameObject obj = Instantiate(daymodel, rows[rows.Count - 1].transform);
        obj.GetComponent<refday>().daynum.text = daynum;
        obj.GetComponent<refday>().infos.text = infos;
        obj.GetComponent<refday>().dt = dt;
        obj.GetComponent<refday>().infos.gameObject.SetActive(true);
        obj.GetComponent<refday>().tp = this;
        // The flags react to "PP" or "PR" anywhere in the text, which is where getshortinfos
        // places room names with these prefixes.
        if (infos.Length > 0)
        {
            obj.GetComponent<refday>().flag1.SetActive(infos.IndexOf("PP") >= 0);
            obj.GetComponent<refday>().flag2.SetActive(infos.IndexOf("PR") >= 0);
        }
        else
        {
            obj.GetComponent<refday>().flag1.SetActive(false);
            obj.GetComponent<refday>().flag2.SetActive(false);
        }
        if (daynum.Length > 0)
        {
            obj.GetComponent<refday>().addbutton.SetActive(true);
        }
        obj.GetComponent<refday>().dt = dt;
        obj.SetActive(true);
        // Day cells with shows are darker and empty days lighter; padding cells keep the prefab
        // colour.
        if (daynum.Length > 0)
        {
            if (infos.Length > 0)
            {
                obj.GetComponent<Image>().color = new Color(0.1f, 0.1f, 0.1f);
            }
            else
            {
                obj.GetComponent<Image>().color = new Color(0.4f, 0.4f, 0.4f);
            }
        }
    }
    /// <summary>
    /// Fills the detail panel for one day; padding cells pass DateTime.MinValue, which leaves only
    /// the heading and an emptied panel.
    /// </summary>
    public void ondayselect(DateTime dt)
    {
        curdaytxt.text = dt.ToString("D", new CultureInfo("fr-FR"));
        for (int i = messparent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(messparent.transform.GetChild(i).gameObject);
        }
        if (dt != DateTime.MinValue)
        {
            List<int> errors = null;
            List<int> showids = null;
            string infos = getlonginfos(dt);
            string comments = getcheck(dt, out errors, out showids);
            // Line i of both strings describes the same show because getlonginfos and getcheck
            // sort the shows the same way.
            string[] ss1 = infos.Split("\n");
            string[] ss2 = comments.Split("\n");

            // On a day with no shows, infos is "", which splits into one empty line while showids
            // is empty, so nothing is listed.
            if (showids.Count >= ss1.Length)
            {
                for (int i = 0; i < ss1.Length; i++)
                {
                    GameObject obj = Instantiate(messmodel, messparent.transform);
                    obj.SetActive(true);
                    TMP_Text v = obj.GetComponent<messref>().messtxt;
                    obj.GetComponent<messref>().pos = i;
                    obj.GetComponent<messref>().showid = showids[i];
                    v.text = ss1[i] + "\n" + ss2[i];
                }
            }
        }
    }
    /// <summary>
    /// Creates a row from the prefab under parent and tracks it in rows so refresh can destroy it.
    /// </summary>
    void addrow()
    {
        GameObject obj = Instantiate(rowmodel, parent.transform);
        rows.Add(obj);
        obj.SetActive(true);
    }
    /// <summary>
    /// Wraps December to January of the next year; using day 1 keeps the new date valid in every
    /// month.
    /// </summary>
    public void onnextm()
    {
        if (current.Month == 12) current = new DateTime(current.Year + 1, 1, 1);
        else current = new DateTime(current.Year, current.Month + 1, 1);
        refresh();
    }
    public void onprevtm()
    {
        if (current.Month == 1) current = new DateTime(current.Year - 1, 12, 1);
        else current = new DateTime(current.Year, current.Month - 1, 1);
        refresh();
    }
    /// <summary>
    /// Day 1 also keeps the year change valid when current holds February 29.
    /// </summary>
    public void onnexty()
    {
        current = new DateTime(current.Year + 1, current.Month, 1);
        refresh();
    }
    public void onprevty()
    {
        current = new DateTime(current.Year - 1, current.Month, 1);
        refresh();
    }
    /// <summary>
    /// Rebuilds the grid for current: clears the detail panel, destroys the old rows, then adds
    /// leading blanks, the days and trailing blanks to fill whole weeks.
    /// </summary>
    public void refresh()
    {
        curdaytxt.text = "";
        for (int i = messparent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(messparent.transform.GetChild(i).gameObject);
        }
        if (rows != null)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                Destroy(rows[i]);
            }
        }
        rows = new List<GameObject>();
        monthtxt.text = month[current.Month - 1];
        yeartxt.text = current.Year.ToString();
        DateTime dt = new DateTime(current.Year, current.Month, 1);
        // DayOfWeek counts from Sunday = 0; shifting by one makes Monday 0 and Sunday 6, so a
        // month that starts on a Wednesday (3) gets 2 blank leading cells.
        int ddw = (int)(dt.DayOfWeek);
        ddw--;
        if (ddw == -1) ddw = 6;
        // ddi is the column within the week and ddl the row index.
        int ddi = 0;
        int ddl = 0;
        addrow();
        for (ddi = 0; ddi < ddw; ddi++)
        {
            addcell(DateTime.MinValue, ddl, "", "");
        }
        while (dt.Month == current.Month)
        {
            List<int> errors = null;

            string infos = getshortinfos(dt);
            List<int> showsids;
            string comments = getcheck(dt, out errors, out showsids);

            string[] lines = infos.Split('\n');

            // errors[i] belongs to line i because both come from the same time ordering; bit 2
            // (red) takes precedence over bit 1 (orange).
            for (int i = 0; i < errors.Count; i++)
            {
                if (lines.Length > i)
                {
                    if ((errors[i] & 2) != 0)
                    {
                        lines[i] = "<color=red>" + lines[i] + "</color>";
                    }
                    else
                        if ((errors[i] & 1) != 0)
                    {
                        lines[i] = "<color=orange>" + lines[i] + "</color>";
                    }
                }
            }
            infos = String.Join('\n', lines);
            addcell(dt, ddl, dt.Day.ToString(), infos);
            // After Sunday (column 6) the next day starts a new row.
            dt += new TimeSpan(1, 0, 0, 0);
            ddi++;
            if (ddi == 7)
            {
                ddl++;
                ddi = 0;
            }
        }
        // If the month ends on a Sunday, ddi is 0 and no blank is added.
        for (int i = ddi; (ddi > 0) && (i < 7); i++)
        {
            addcell(DateTime.MinValue, ddl, "", "");
        }
    }
    /// <summary>
    /// Returns one line per show on dt: the room short name (coloured for the PP and PR prefixes),
    /// the time as HH:mm, and initials from mininame.
    /// </summary>
    public string getshortinfos(DateTime dt)
    {
        string s = "";
        int j;
        List<int> showsid = new List<int>();
        // Collects the positions in p_shows of shows on the same calendar date as dt; the time of
        // day is ignored.
        for (j = 0; j < cloud.p_shows.Count; j++)
        {
            DateTime shdt = cloud.p_shows[j].dt;
            if ((shdt.Year == dt.Year) && (shdt.Month == dt.Month) && (shdt.Day == dt.Day))
            {
                showsid.Add(j);
            }
        }
        // Sorts by hour, then minute: each pass swaps the first out-of-order pair and starts
        // again, and it stops when a pass finds none. Shows at the same minute keep their
        // collection order. getlonginfos and getcheck use the same sort so their lines line up.
        while (true)
        {
            bool swapped = false;
            for (j = 0; j < showsid.Count - 1; j++)
            {
                if ((cloud.p_shows[showsid[j]].dt.Hour > cloud.p_shows[showsid[j + 1]].dt.Hour) ||
                    ((cloud.p_shows[showsid[j]].dt.Hour == cloud.p_shows[showsid[j + 1]].dt.Hour) &&
                    (cloud.p_shows[showsid[j]].dt.Minute > cloud.p_shows[showsid[j + 1]].dt.Minute)))
                {
                    int ii = showsid[j];
                    showsid[j] = showsid[j + 1];
                    showsid[j + 1] = ii;
                    swapped = true;
                    break;
                }
            }
            if (!swapped) break;
        }
        for (j = 0; j < showsid.Count; j++)
        {
            if (s.Length > 0) s += "\n";
            string roomname = cloud.getshortroomname(cloud.p_shows[showsid[j]].room);
            if (roomname.Length >= 2 && roomname.Substring(0, 2) == "PP")
            {
                s += "<color=#7C00FA>" + roomname + "</color>";
            }
            else if (roomname.Length >= 2 && roomname.Substring(0, 2) == "PR")
            {
                s += "<color=#FF00B4>" + roomname + "</color>";
            }
            else
            {
                s += roomname;
            }
            s += " ";
            s += cloud.p_shows[showsid[j]].dt.Hour.ToString("D2") + ":" + cloud.p_shows[showsid[j]].dt.Minute.ToString("D2");
            s += " ";
            s += mininame(cloud.p_shows[showsid[j]].showname);
        }
        return s;
    }
    /// <summary>
    /// Uses the same ordering as getshortinfos but gives the full show name, the duration in
    /// minutes and the team on each line.
    /// </summary>
    public string getlonginfos(DateTime dt)
    {
        string s = "";
        int j;
        List<int> showsid = new List<int>();
        for (j = 0; j < cloud.p_shows.Count; j++)
        {
            DateTime shdt = cloud.p_shows[j].dt;
            if ((shdt.Year == dt.Year) && (shdt.Month == dt.Month) && (shdt.Day == dt.Day))
            {
                showsid.Add(j);
            }
        }
        while (true)
        {
            bool swapped = false;
            for (j = 0; j < showsid.Count - 1; j++)
            {
                if ((cloud.p_shows[showsid[j]].dt.Hour > cloud.p_shows[showsid[j + 1]].dt.Hour) ||
                    ((cloud.p_shows[showsid[j]].dt.Hour == cloud.p_shows[showsid[j + 1]].dt.Hour) &&
                    (cloud.p_shows[showsid[j]].dt.Minute > cloud.p_shows[showsid[j + 1]].dt.Minute)))
                {
                    int ii = showsid[j];
                    showsid[j] = showsid[j + 1];
                    showsid[j + 1] = ii;
                    swapped = true;
                    break;
                }
            }
            if (!swapped) break;
        }
        for (j = 0; j < showsid.Count; j++)
        {
            if (s.Length > 0) s += "\n";
            s += cloud.getshortroomname(cloud.p_shows[showsid[j]].room);
            s += " ";
            s += cloud.p_shows[showsid[j]].dt.Hour.ToString("D2") + ":" + cloud.p_shows[showsid[j]].dt.Minute.ToString("D2");
            s += " ";
            s += cloud.p_shows[showsid[j]].showname;
            s += " (" + cloud.p_shows[showsid[j]].duree.ToString() + "min)";
            // peoples holds ';'-separated entries of ':'-separated fields; field 0 is a user id
            // and field 3 the role, and entries with fewer than four fields or an unknown user add
            // nothing.
            string [] peoples= cloud.p_shows[showsid[j]].peoples.Split(';');
            for (int i=0;i< peoples.Length;i++)
            {
                string[] component = peoples[i].Split(':');
                if (component.Length >= 4)
                {
                    int tuid = -1;
                    int.TryParse(component[0], out tuid);
                    int i2 = cloud.getuserposfromid(tuid);
                    if (i2 >= 0)
                    {
                        if (component[3] == "Comédien")
                        {
                            s += "  <size=12>"+cloud.p_users[i2].firstname + " " + cloud.p_users[i2].lastname + "</size>";
                        }
                        if (component[3] == "Régisseur")
                        {
                            s += "  <size=12>" + cloud.p_users[i2].firstname + " " + cloud.p_users[i2].lastname + " (régisseur)</size>";
                        }
                    }

                }
            }
        }
        return s;
    }
    /// <summary>
    /// Takes the uppercased first letter of each space-separated word and stops at four letters, so
    /// "le petit prince de la nuit" gives "LPPD"; empty words from double spaces are skipped.
    /// </summary>
    string mininame(string name)
    {
        string s = "";
        string[] ss = name.Split(' ');
        for (int i = 0; i < ss.Length; i++)
        {
            if (ss[i].Length > 0)
            {
                s += ss[i].ToUpper()[0];
                if (s.Length > 3) break;
            }
        }
        return s;
    }

    /// <summary>
    /// For the shows on dt, in the same time order as the info methods, returns one comment line
    /// per show, the show ids in that order, and per-show bit flags: 1 for unconfirmed crew, 2 for
    /// a room overlap or a crew member booked at another address.
    /// </summary>
    string getcheck(DateTime dt, out List<int> errors, out List<int> showids)
    {
        string comments = "";
        int j;
        List<int> showsid = new List<int>();
        // errors gets one zero per show; the sort below reorders only showsid, which leaves the
        // flags aligned because every entry is still 0.
        errors = new List<int>();

        for (j = 0; j < cloud.p_shows.Count; j++)
        {
            DateTime shdt = cloud.p_shows[j].dt;
            if ((shdt.Year == dt.Year) && (shdt.Month == dt.Month) && (shdt.Day == dt.Day))
            {
                showsid.Add(j);
                errors.Add(0);
            }
        }
        while (true)
        {
            bool swapped = false;
            for (j = 0; j < showsid.Count - 1; j++)
            {
                if ((cloud.p_shows[showsid[j]].dt.Hour > cloud.p_shows[showsid[j + 1]].dt.Hour) ||
                    ((cloud.p_shows[showsid[j]].dt.Hour == cloud.p_shows[showsid[j + 1]].dt.Hour) &&
                    (cloud.p_shows[showsid[j]].dt.Minute > cloud.p_shows[showsid[j + 1]].dt.Minute)))
                {
                    int ii = showsid[j];
                    showsid[j] = showsid[j + 1];
                    showsid[j + 1] = ii;
                    swapped = true;
                    break;
                }
            }
            if (!swapped) break;
        }
        showids = new List<int>();
        for (j = 0; j < showsid.Count; j++)
        {
            showids.Add(cloud.p_shows[showsid[j]].id);

            if (j > 0) comments += "\n";
            int k;
            DateTime dt1 = cloud.p_shows[showsid[j]].dt;
            // Two shows in the same room overlap when either one starts inside the other's time,
            // with a duration of 0 counted as 90 minutes. For example, A at 20:00 with 0 and B at
            // 21:00 overlap because 21:00 is before 21:30, so both get bit 2 and each names the
            // other.
            for (k = 0; k < showsid.Count; k++)
            {
                if ((k != j) && (cloud.p_shows[showsid[j]].room == cloud.p_shows[showsid[k]].room))
                {
                    DateTime dt2 = cloud.p_shows[showsid[k]].dt;
                    int duree1 = cloud.p_shows[showsid[k]].duree;
                    if (duree1 == 0) duree1 = 90;
                    int duree2 = cloud.p_shows[showsid[j]].duree;
                    if (duree2 == 0) duree2 = 90;
                    if (((dt1 >= dt2) && (dt1 < dt2 + new TimeSpan(0, duree1, 0))) || ((dt2 >= dt1) && (dt2 < dt1 + new TimeSpan(0, duree2, 0))))
                    {
                        errors[j] |= 2;
                        comments += "  <color=red>Chevauchement avec " + cloud.p_shows[showsid[k]].showname + "</color>";
                    }
                }
            }
            string peoples = cloud.p_shows[showsid[j]].peoples;
            string[] comp2 = null;
            if (peoples.Length > 0)
            {
                comp2 = peoples.Split(';');
                for (int i = 0; i < comp2.Length; i++)
                {
                    string[] comp1 = comp2[i].Split(':');
                    if (comp1.Length >= 5)
                    {
                        int tuid = -1;
                        int.TryParse(comp1[0], out tuid);
                        int i2 = cloud.getuserposfromid(tuid);
                        if (i2 >= 0)
                        {
                            // Index 4 is the confirmation flag; entries without it are skipped.
                            if (comp1[4] == "0")
                            {
                                if (comp1[3] == "Comédien" || comp1[3] == "Régisseur")
                                {
                                    errors[j] |= 1;
                                    comments += "  <color=orange>" + cloud.p_users[i2].firstname + " " + cloud.p_users[i2].lastname + " (Non confirmé)</color>";
                                }
                            }
                        }

                    }

                }
            }
            // Runs only when this show has a team: for every other show that day in a room with a
            // different postal address, each user id found in both teams, with role Comédien or
            // Régisseur in this show, sets bit 2, once per matching pair.
            if (comp2 != null)
            {
                for (k = 0; k < showsid.Count; k++)
                {
                    if (k != j)
                    {
                        int i2 = cloud.getroomposfromid(cloud.p_shows[showsid[j]].room);
                        int i1 = cloud.getroomposfromid(cloud.p_shows[showsid[k]].room);
                        string rpos1 = cloud.p_rooms[i2].postaladdress;
                        string rpos2 = cloud.p_rooms[i1].postaladdress;
                        if (rpos1 != rpos2)
                        {
                            string peoples2 = cloud.p_shows[showsid[k]].peoples;
                            if (peoples2.Length > 0)
                            {
                                string[] peopless2 = peoples2.Split(';');
                                for (int i = 0; i < comp2.Length; i++)
                                {
                                    string[] comp1 = comp2[i].Split(':');
                                    for (int ii = 0; ii < peopless2.Length; ii++)
                                    {
                                        string[] comp3 = peopless2[ii].Split(':');
                                        if (comp1[0] == comp3[0])
                                        {
                                            int tuid = -1;
                                            int.TryParse(comp1[0], out tuid);
                                            int i3 = cloud.getuserposfromid(tuid);
                                            {
                                                if (comp1[3] == "Comédien" || comp1[3] == "Régisseur")
                                                {
                                                    if (i3 >= 0)
                                                    {
                                                        errors[j] |= 2;
                                                        comments += "  <color=red>" + cloud.p_users[i3].firstname + " " + cloud.p_users[i3].lastname + " (équipier à deux endroits différents)</color>";
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
        }
        return comments;
    }
    /// <summary>
    /// Loads scene 2 additively on top of this one, with editshowid set.
    /// </summary>
    public void onedit(int showid)
    {
        editshowid = showid;
        SceneManager.LoadScene(2, LoadSceneMode.Additive);
    }

    public GameObject addshow;
    public TMP_Dropdown showlist;
    public TMP_InputField shownamefilter;
    public DateTime _dt;
    /// <summary>
    /// Maps each dropdown index to a position in p_shows, since the filter skips shows.
    /// </summary>
    List<int> showlistids;
    /// <summary>
    /// Fills the dropdown with shows whose name contains the filter text (case-sensitive), labelled
    /// with the name, the French date and time and the room short name, then selects the first
    /// entry.
    /// </summary>
    public void refreshshowlist()
    {
        showlistids = new List<int>();
        int i;
        List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

        for (i = 0; i < cloud.p_shows.Count; i++)
        {
            if ((shownamefilter.text.Length <= 0) || (cloud.p_shows[i].showname.IndexOf(shownamefilter.text) >= 0))
            {
                showlistids.Add(i);
                string roomlb = "";
                int iroom = cloud.getroomposfromid(cloud.p_shows[i].room);
                if (iroom >= 0)
                {
                    roomlb = " " + cloud.p_rooms[iroom].shortname;
                }
                TMP_Dropdown.OptionData o = new TMP_Dropdown.OptionData(cloud.p_shows[i].showname + " " + cloud.p_shows[i].dt.ToString(new CultureInfo("FR-fr")) + roomlb);
                options.Add(o);
            }
        }
        showlist.options = options;
        showlist.value = 0;
    }
    public void onaddshow(DateTime dt)
    {
        _dt = dt;
        refreshshowlist();
        addshow.SetActive(true);
    }
    /// <summary>
    /// Checks the selection against both lists before using it, then stores the chosen show's id
    /// (not its position) and the target date in the statics and loads scene 2; the dialog closes
    /// either way.
    /// </summary>
    public void onaddshowbutton()
    {
        int sel = showlist.value;
        if ((sel >= 0) && (sel < showlistids.Count) && (showlistids[sel] >= 0) && (showlistids[sel] < cloud.p_shows.Count))
        {
            cloneshowid = cloud.p_shows[showlistids[sel]].id;
            pleasesetdt = _dt;
            SceneManager.LoadScene(2, LoadSceneMode.Additive);
        }
        addshow.SetActive(false);
    }

    public void onaddshowcancel()
    {
        addshow.SetActive(false);
    }

}
