/*
 * Builds and manages the scrollable list of reservations for one show, taken from the shared
 * pcloud data. publishteserves destroys the old rows, creates one row per entry of
 * cloud.p_reserves, and fills it with names, a seat summary from toplacestr, contact details and
 * printed/refunded/scanned gauges. It also totals those counts per capacity category into the
 * stats text. Sorting runs through Compare and sortreserves, deferred a few frames by a countdown
 * that Update consumes. Add, edit, delete, print and refund open the reserveprops or printandpay
 * panels, or send a request to pcloud; handlers attach to OnSuccess/OnError just before the
 * request and detach when either one fires.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Android;
using TMPro;
public class reservelist : MonoBehaviour
{
    public GameObject itemsparent;
    public GameObject itemmodel;
    public GameObject itemmodelsmall;
    public pcloud cloud;
    public Sprite uparrow;
    public Sprite downarrow;
    public Image sortfirstname;
    public Image sortlastname;
    public Image sortnpl;
    /// <summary>
    /// Active sort key: 0 = first name, 1 = last name, 2 = place text; Compare reads it, and the
    /// three sorton methods set it.
    /// </summary>
    int isorton;
    public InputField search;
    public GameObject addbutton;
    public RectTransform contentrc;
    public TMP_Text stats;
    public GameObject reserveprop;
    public dlgbox dlg;
    public int showid;
    public printandpay pap;
    /// <summary>
    /// Frame countdown read by Update; when it reaches 0 the rows are sorted.
    /// </summary>
    int pleasesortreseves;
    /// <summary>
    /// Reservation id to open in print-and-pay after a save, or -1 for none; set by addreserveok
    /// and editreserveok.
    /// </summary>
    public int pleaseprintandpay = -1;
    /// <summary>
    /// Position in cloud.p_reserves of the last reservation opened for editing, so an edit error
    /// can reopen it; -1 means none yet.
    /// </summary>
    public int lasteditedpos = -1;
    /// <summary>
    /// Each sort button sets the key and shows the up arrow on its own header only. Sorting is
    /// always ascending.
    /// </summary>
    public void sortonfirstname()
    {
        isorton = 0;
        sortfirstname.sprite = uparrow;
        sortlastname.sprite = null;
        sortnpl.sprite = null;
        sortreserves();
    }
    public void sortonlastname()
    {
        isorton = 1;
        sortfirstname.sprite = null;
        sortlastname.sprite = uparrow;
        sortnpl.sprite = null;
        sortreserves();
    }
    /// <summary>
    /// A change to the search text changes which rows Compare moves to the top, so the list is
    /// re-sorted.
    /// </summary>
    public void searchchanges()
    {
        sortreserves();
    }
    public void sortonplaces()
    {
        isorton = 2;
        sortfirstname.sprite = null;
        sortlastname.sprite = null;
        sortnpl.sprite = uparrow;
        sortreserves();
    }
    /// <summary>
    /// Uses the show's own capacity string if it is not empty, and falls back to the capacity of
    /// the show's room otherwise. Returns "" when the show id is unknown.
    /// </summary>
    public static string getcapacity(pcloud cloud, int showid)
    {
        // retourne la capacité pour le spectacle id
        int ps = cloud.getshowposfromid(showid);
        if (ps < 0) return "";
        string s = cloud.p_shows[ps].capacity;
        if (s.Length == 0)
        {
            int pr = cloud.getroomposfromid(cloud.p_shows[ps].room);
            s = cloud.p_rooms[pr].capacity;
        }
        return s;
    }
    /// <summary>
    /// Turns a reservation's seat list s (price indexes separated by ';', one per seat) into text
    /// such as "2 A, 1 B". Each price entry is split on ':'. Its field 1 is the amount, and its
    /// field 2 is the capacity category whose counter the seat raises. Per category, nbs counts
    /// seats, ams adds amounts and pams adds amounts of printed seats. tarifqty counts seats per
    /// price index. printed and refunded are ';' lists parallel to the seats, and the flags choose
    /// which seats count. ams, pams and tarifqty are appended to, so callers pass fresh lists.
    /// </summary>
    public static string toplacestr(pcloud cloud, int showid, string s, ref List<uint> nbs, ref List<double> ams,ref List<double> pams, ref List<uint> tarifqty, string printed,string refunded,bool onlyprinted=false,bool ignorerefunded=true,bool onlyrefunded=false,bool onlyplace=false)
    {
        // converti le string s en place conforme aux capacités du spectarcle
        int ps = cloud.getshowposfromid(showid);
        string s2 = getcapacity(cloud, showid);
        // With no capacity defined there are no categories, so nothing can be reported.
        if (s2.Length == 0) return "";
        // An empty seat list gives "0" rather than a counted summary, and the output lists are
        // left untouched.
        if ((s == null) || (s == "")) return "0";
        string[] ss = s.Split(';');
        string[] ss2 = s2.Split(';');
        nbs = new List<uint>();
        for (int i = 0; i < ss2.Length; i++)
        {
            // With onlyplace set, slots are created only for capacity entries named "Place", so
            // the lists can be shorter than the capacity list.
            if (onlyplace)
            {
                if (ss2[i].Split(':')[0] == "Place")
                {
                    pams.Add(0);
                    ams.Add(0);
                    nbs.Add(0);
                }
            }
            else
            {
                pams.Add(0);
                ams.Add(0);
                nbs.Add(0);
            }
        }
        string[] printedarray = null;
        if (printed.Length > 0)
        {
            printedarray = printed.Split(';');
        }
        string[] refundedarray = null;
        if ((refunded != null) && (refunded.Length > 0))
        {
            refundedarray = refunded.Split(';');
        }
        for (int i = 0; i < ss.Length; i++)
        {
            int pt = -1;
            if (int.TryParse(ss[i], out pt))
            {
                string[] ss3 = cloud.p_shows[ps].prices.Split(';');
                // tarifqty is sized once to the number of prices, on the first parsed seat, so a
                // list passed back in keeps adding to its counts.
                if (tarifqty.Count == 0)
                {
                    while (tarifqty.Count < ss3.Length)
                    {
                        tarifqty.Add(0);
                    }
                }
                if (ss3.Length > pt)
                {
                    string[] ss4 = ss3[pt].Split(':');
                    if (ss4.Length >= 3)
                    {
                        int pp = 0;
                        int.TryParse(ss4[2], out pp);
                        // A seat whose category index falls outside the counters is skipped
                        // entirely.
                        if (nbs.Count > pp)
                        {
                            // Normal mode: every seat counts, except refunded seats when
                            // ignorerefunded is set. When onlyrefunded is set, only seats flagged
                            // "1" in refunded count.
                            if (!onlyprinted)
                            {
                                bool ignore = false;
                                if (onlyrefunded)
                                {
                                    if (((refunded == null) || (refunded.Length == 0)) || (refundedarray.Length <= i))
                                    {
                                        ignore = true;
                                    }
                                    else
                                    {
                                        if (refundedarray[i] != "1")
                                        {
                                            ignore = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (((ignorerefunded == true)) && (refunded != null) && (refunded.Length > 0) && (refundedarray.Length > i) && (refundedarray.Length > i) && (refundedarray[i] == "1"))
                                    {
                                        ignore = true;
                                    }
                                }
                                if (!ignore)
                                {
                                    nbs[pp]++;
                                    tarifqty[pt]++;
                                    double ff = 0;
                                    NumberStyles s3 = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowExponent;
                                    // Amounts are parsed with the invariant culture, so "12.50"
                                    // reads as 12.5 whatever the device locale. A value that fails
                                    // to parse adds 0.
                                    double.TryParse(ss4[1], s3, CultureInfo.InvariantCulture, out ff);
                                    ams[pp] += ff;
                                }
                            }
                            else
                            {
                                // Printed-only mode: refunded seats never add to ams, and seats
                                // whose printed entry is missing, empty or "0" are skipped.
                                if ((refundedarray == null) || (refundedarray.Length <= i) || (refundedarray[i] != "1"))
                                {
                                    bool ignore = false;
                                    if (onlyprinted == true)
                                    {
                                        if ((printedarray == null) || (printedarray.Length < i) || (printedarray[i].Length == 0) || (printedarray[i] == "0"))
                                        {
                                            ignore = true;
                                        }
                                    }
                                    if (!ignore)
                                    {
                                        double ff = 0;
                                        NumberStyles s3 = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowExponent;
                                        double.TryParse(ss4[1], s3, CultureInfo.InvariantCulture, out ff);
                                        ams[pp] += ff;
                                    }
                                }
                            }
                            // A seat is printed when its printed entry parses to a positive
                            // number. In printed-only mode, this is where the seat is counted and
                            // its amount added to pams, under the same refund filter as normal
                            // mode. Otherwise only pams is raised.
                            if (printedarray != null)
                            {
                                int printedhowmuch = 0;
                                int.TryParse(printedarray[i], out printedhowmuch);
                                if (printedhowmuch > 0)
                                {
                                    if (onlyprinted)
                                    {
                                        bool ignore = false;
                                        if (onlyrefunded)
                                        {
                                            if ((refunded == null) || (refunded.Length == 0) || (refundedarray.Length <= i))
                                            {
                                                ignore = true;
                                            }
                                            else
                                            {
                                                if (refundedarray[i] != "1")
                                                {
                                                    ignore = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (((ignorerefunded == true)) && (refunded != null) && (refunded.Length > 0) && (refundedarray.Length > i) && (refundedarray[i] == "1"))
                                            {
                                                ignore = true;
                                            }
                                        }
                                        if (!ignore)
                                        {
                                            double ff = 0;
                                            NumberStyles s3 = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowExponent;
                                            double.TryParse(ss4[1], s3, CultureInfo.InvariantCulture, out ff);
                                            nbs[pp]++;
                                            tarifqty[pt]++;
                                            pams[pp] += ff;
                                        }
                                    }
                                    else
                                    {
                                        double ff = 0;
                                        NumberStyles s3 = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowExponent;
                                        double.TryParse(ss4[1], s3, CultureInfo.InvariantCulture, out ff);
                                        pams[pp] += ff;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // Builds the result in capacity order, leaving out categories with no seats. Example:
        // capacity "A:100;B:20" with seats in category 0, 0 and 1 gives "2 A, 1 B".
        s = "";
        for (int i = 0; i < ss2.Length; i++)
        {
            if ((nbs.Count > i) && (nbs[i] > 0))
            {
                if (s.Length > 0)
                {
                    s += ", ";
                }
                s += nbs[i] + " " + ss2[i].Split(':')[0];
            }
        }
        return s;
    }
    /// <summary>
    /// Comparison used by sortreserves. While the search box has text, rows whose first name, last
    /// name or place text contain it (case-insensitive) come before rows that don't. Ties are then
    /// ordered case-insensitively on the active key, and 0 is returned for an unknown key.
    /// </summary>
    public int Compare(itemrefs irs1, itemrefs irs2)
    {
        if (search.text.Length > 0)
        {
            try
            {
                bool one = (irs1.firstname.text.IndexOf(search.text, StringComparison.OrdinalIgnoreCase) >= 0) || (irs1.lastname.text.IndexOf(search.text, StringComparison.OrdinalIgnoreCase) >= 0) || (irs1.place.text.IndexOf(search.text, StringComparison.OrdinalIgnoreCase) >= 0);
                bool two = (irs2.firstname.text.IndexOf(search.text, StringComparison.OrdinalIgnoreCase) >= 0) || (irs2.lastname.text.IndexOf(search.text, StringComparison.OrdinalIgnoreCase) >= 0) || (irs2.place.text.IndexOf(search.text, StringComparison.OrdinalIgnoreCase) >= 0);
                if (one && (!two)) return -1;
                if (two && (!one)) return 1;
            }
            catch (Exception)
            {
            }
        }
        switch (isorton)
        {
            case 0:
                return string.Compare(irs1.firstname.text, irs2.firstname.text, true);
            case 1:
                return string.Compare(irs1.lastname.text, irs2.lastname.text, true);
            case 2:
                return string.Compare(irs1.place.text, irs2.place.text, true);
        }
        return 0;
    }
    /// <summary>
    /// Collects the itemrefs of every child row, sorts them with Compare, and reorders the children
    /// in the hierarchy to match.
    /// </summary>
    public void sortreserves()
    {
        int n = itemsparent.transform.childCount;
        List<itemrefs> l = new List<itemrefs>();
        for (int i = 0; i < n; i++)
        {
            l.Add(itemsparent.transform.GetChild(i).GetComponentInChildren<itemrefs>());
        }
        l.Sort(Compare);
        for (int i = 0; i < n; i++)
        {
            l[i].gameObject.transform.SetSiblingIndex(i);
        }
    }
    /// <summary>
    /// Fraction of per-seat printed entries that are not "0", used as a gauge fill. Example:
    /// "1;0;2" gives 2/3. Empty entries count as printed, and a null or empty string gives 0.
    /// </summary>
    public float getnprinted(string printed)
    {
        if (printed == null) return 0;
        if (printed.Length == 0) return 0;
        // on parcours les index presents
        string[] temparray = printed.Split(';');
        int nplaces = temparray.Length;
        float nrsvok = 0;
        for (int i = 0; i < temparray.Length; i++)
        {
            if (temparray[i] != "0")
            {
                nrsvok++;
            }
        }
        return nrsvok / nplaces;
    }
    /// <summary>
    /// Counts entries equal to "1" in refunded and returns the count through irefunded. The
    /// fraction is taken over the number of printed entries. Example: printed "1;1;0;0" and
    /// refunded "1;0" give 1 and 0.25. Missing or empty strings give 0.
    /// </summary>
    public float getnrefunded(string printed,string refunded,out int irefunded)
    {
        irefunded = 0;
        if (printed == null) return 0;
        if (printed.Length == 0) return 0;
        if (refunded == null) return 0;
        if (refunded.Length == 0) return 0;
        // on parcours les index presents
        string[] temparray = printed.Split(';');
        string[] temparray2 = refunded.Split(';');
        int nplaces = temparray.Length;
        float nrefunded = 0;
        for (int i = 0; i < temparray2.Length; i++)
        {
            if (temparray2[i] == "1")
            {
                nrefunded++;
            }
        }
        irefunded = (int)nrefunded;
        return nrefunded / nplaces;
    }
    /// <summary>
    /// Fraction of non-empty scanned entries over the number of printed entries. Example: printed
    /// "1;1" and scanned "x;" give 0.5.
    /// </summary>
    public float getnscanned(string printed, string scanned)
    {
        if (printed == null) return 0;
        if (printed.Length == 0) return 0;
        if (scanned == null) return 0;
        if (scanned.Length == 0) return 0;
        // on parcours les index presents
        string[] temparray = printed.Split(';');
        string[] temparray2 = scanned.Split(';');
        int nplaces = temparray.Length;
        float nrsvok = 0;
        for (int i = 0; i < temparray2.Length; i++)
        {
            if (temparray2[i].Length > 0)
            {
                nrsvok++;
            }
        }
        return nrsvok / nplaces;
    }
    /// <summary>
    /// Rebuilds every row and the stats text. The per-category arrays are indexed like the ';'
    /// entries of the capacity string (name:limit). If the show has no capacity, the method returns
    /// before touching the existing rows.
    /// </summary>
    public void publishteserves()
    {
        List<uint> tarifsq = new List<uint>();
        List<uint> tarifsprinted = new List<uint>();
        List<uint> tarifsscanned = new List<uint>();
        List<uint> tarifsrefunded = new List<uint>();
        List<uint> tarifsprintedrefunded = new List<uint>();
        uint tarifsqtotal = 0;
        uint tarifsprintedtotal = 0;
        uint tarifsscannedtotal = 0;
        string cap = getcapacity(cloud, showid);
        if (cap.Length == 0) return;
        string[] cts = cap.Split(';');
        for (int i = 0; i < cts.Length; i++)
        {
            tarifsq.Add(0);
            tarifsprinted.Add(0);
            tarifsscanned.Add(0);
            tarifsrefunded.Add(0);
            tarifsprintedrefunded.Add(0);
        }
        // Children are destroyed back to front. Unity removes destroyed objects only after the
        // current frame, which is why sorting is deferred below.
        for (int i = itemsparent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(itemsparent.transform.GetChild(i).gameObject);
        }
        List<int> itables = new List<int>();
        for (int ir = 0; ir < cloud.p_reserves.Count; ir++)
        {
            string[] sc = cloud.p_reserves[ir].scanned.Split(';');
            string[] sp = cloud.p_reserves[ir].printed.Split(';');
            string[] sr = cloud.p_reserves[ir].refunded.Split(';');

            // The compact row template is used on screens of 96 dpi or less. The row height set on
            // contentrc after the loop matches it.
            GameObject go = Instantiate(((Screen.dpi <= 96)?itemmodelsmall:itemmodel),itemsparent.transform);
            go.SetActive(true);
            itemrefs ir2 = go.GetComponentInChildren<itemrefs>();
            // pos is the index into cloud.p_reserves that the row's edit, print, refund and delete
            // actions pass back.
            ir2.pos = ir;
            ir2.firstname.text = cloud.p_reserves[ir].firstname;
            ir2.lastname.text = cloud.p_reserves[ir].lastname;
            int irefunded = 0;
            float ff = getnrefunded(cloud.p_reserves[ir].printed, cloud.p_reserves[ir].refunded,out irefunded);
            ir2.refundedindicator.fillAmount = ff;
            ir2.refundedindicator.gameObject.SetActive(ir2.refundedindicator.fillAmount>0);
            ir2.scannedindicator.fillAmount = getnscanned(cloud.p_reserves[ir].printed, cloud.p_reserves[ir].scanned);
            ir2.scannedindicator.gameObject.SetActive(ir2.scannedindicator.fillAmount > 0);
            ir2.printedindicator.fillAmount = getnprinted(cloud.p_reserves[ir].printed);
            List<uint> nbsuu = new List<uint>();
            List<double> amsuu = new List<double>();
            List<double> pamsuu = new List<double>();
            List<uint> tarifqty = new List<uint>();
            if (cloud.p_reserves[ir].comment.Length > 0)
            {
                // When a comment exists, it is put in red bold ahead of the seat summary. Refunded
                // seats are included in the counts here because ignorerefunded is false.
                ir2.place.text = "<color=red><b>"+ cloud.p_reserves[ir].comment + "</color></b> "+toplacestr(cloud, showid, cloud.p_reserves[ir].types, ref nbsuu, ref amsuu,ref pamsuu,ref tarifqty, cloud.p_reserves[ir].printed, cloud.p_reserves[ir].refunded, false, false, false, false)+" "+cloud.p_reserves[ir].origin;
            }
            else
            {
                ir2.place.text = toplacestr(cloud, showid, cloud.p_reserves[ir].types, ref nbsuu, ref amsuu, ref pamsuu, ref tarifqty, cloud.p_reserves[ir].printed, cloud.p_reserves[ir].refunded, false, false, false, false)+" "+cloud.p_reserves[ir].origin;
            }
            // Reservations with seats in category 1 are tallied by that count rounded up to an
            // even number. Example: 3 seats give (3+1)/2*2 = 4, and 4 seats give 5/2*2 = 4.
            // itables[size] counts how many reservations use that size.
            if ((nbsuu.Count > 1) && (nbsuu[1] > 0))
            {
                int tableid =(int)( (nbsuu[1]+1)/2)*2;
                while ( itables.Count < (tableid+1)) itables.Add(0);
                itables[tableid]++;
            }
            ir2.place.text += " "+ cloud.p_reserves[ir].phone+" "+cloud.p_reserves[ir].email;
            // Walks the per-seat printed, refunded and scanned flags in order. The first nbsuu[0]
            // positions are assigned to category 0, the next nbsuu[1] to category 1, and so on.
            // Example: nbsuu {2,1} maps positions 0 and 1 to category 0 and position 2 to category
            // 1.
            int capacitystrokenpos = 0;
            int tmpprinted = 0;
            int tmpscanned = 0;
            int nbp2 = 0;
            for (int i = 0; i < nbsuu.Count; i++)
            {
                tarifsq[i] += nbsuu[i];
                tarifsqtotal += nbsuu[i];
                for (int k = 0; k < nbsuu[i]; k++)
                {
                    nbp2++;
                    if ((sp.Length > capacitystrokenpos) && (sp[capacitystrokenpos] != "0"))
                    {
                        tmpprinted++;
                        tarifsprinted[i]++;
                        tarifsprintedtotal++;
                    }
                    if ((sr.Length > capacitystrokenpos) && (sr[capacitystrokenpos] == "1"))
                    {
                        ff++;
                        tarifsrefunded[i]++;
                        if ((sp.Length > capacitystrokenpos) && (sp[capacitystrokenpos] != "0")) tarifsprintedrefunded[i]++;
                    }
                    if ((sc.Length > capacitystrokenpos) && (sc[capacitystrokenpos].Length > 0))
                    {
                        tmpscanned++;
                        tarifsscanned[i]++;
                        tarifsscannedtotal++;
                    }
                    capacitystrokenpos++;
                }
            }
            // Print, refund and scan details are added to the row only when at least one seat is
            // printed.
            if ((tmpprinted > 0) && (nbp2 > 0))
            {
                ir2.place.text += " (" + tmpprinted + "/" + nbp2 + " imprimés)";
                if (irefunded > 0)
                {
                    ir2.place.text += " (" + irefunded + " remboursés)";
                }
                if (tmpscanned > 0)
                {
                    ir2.place.text += " (" + tmpscanned + " scannés)";
                }
            }
            ir2.reserveid = cloud.p_reserves[ir].id;

            // Each action button is shown only for login statuses in its list. Delete appears only
            // when no seat is printed, and refund only when at least one is.
            if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "XRESA", "ARESA", "SRESA", "RRESA" }))
            {
                ir2.printandpaybutton.SetActive(true);
            }
            else
            {
                ir2.printandpaybutton.SetActive(false);
            }

            if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "XRESA", "ARESA", "SRESA" }))
            {
                ir2.deletebutton.SetActive(tmpprinted == 0);
                ir2.editbutton.SetActive(true);
            }
            else
            {
                ir2.deletebutton.SetActive(false);
                ir2.editbutton.SetActive(false);
            }

            if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "XRESA" }))
            {
                ir2.refundbutton.SetActive(tmpprinted != 0);
            }
            else
            {
                ir2.refundbutton.SetActive(false);
            }

        }
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, cloud.p_reserves.Count * ((Screen.dpi <= 96) ? 20 : 40));
        // Two frames, so that Update sorts only after the destroyed rows have left the hierarchy.
        pleasesortreseves = 2;
        stats.text = "";
        // Booked line: per category, net seats (booked minus refunded) over the capacity limit.
        // The percent is colored green below 90, orange from 90 to 98 and red from 99. Example: 45
        // net of 50 gives 90%, orange. Without a positive limit, only the count and the name are
        // shown.
        for (int i = 0; i < cts.Length; i++)
        {
            if (tarifsq[i] > 0)
            {
                if (stats.text.Length > 0) stats.text += ", ";
                else stats.text = "Réservés: ";
                stats.text += tarifsq[i] - tarifsrefunded[i];
                int categorylimit = 0;
                int.TryParse(cts[i].Split(':')[1], out categorylimit);
                if (categorylimit > 0)
                {
                    stats.text += "/" + categorylimit;
                }
                stats.text += " " + cts[i].Split(':')[0];
                if (categorylimit > 0)
                {
                    stats.text += " ";
                    int percent = (int)(((tarifsq[i]-tarifsrefunded[i]) * 100) / categorylimit);
                    if (percent < 90)
                    {
                        stats.text += "<color=#005500>";
                    }
                    else
                    {
                        if (percent >= 99)
                        {
                            stats.text += "<color=red>";
                        }
                        else
                        {
                            stats.text += "<color=orange>";
                        }
                    }
                    stats.text += "(";
                    stats.text += percent;
                    stats.text += "%)</color>";
                }
            }
        }
        bool first = false;
        for (int i = 0; i < cts.Length; i++)
        {
            if (tarifsprinted[i] > 0)
            {
                if (first) stats.text += ", ";
                else stats.text += "\nImprimés : ";
                first = true;
                // Printed seats that were refunded are taken off the count; refunded seats that
                // were never printed are not. The printed percentage is taken against the seats
                // booked in that category, refunded ones included. tarifsq[i] is at least the
                // printed count here, so it is never zero.
                stats.text += tarifsprinted[i] - tarifsprintedrefunded[i];
                int categorylimit = 0;
                int.TryParse(cts[i].Split(':')[1], out categorylimit);
                if (categorylimit > 0)
                {
                    stats.text += "/" + tarifsq[i];
                }
                stats.text += " " + cts[i].Split(':')[0];
                if (categorylimit > 0)
                {
                    stats.text += " ";
                    int percent = (int)(tarifsprinted[i] * 100 / tarifsq[i]);
                    if (percent < 90)
                    {
                        stats.text += "<color=#005500>";
                    }
                    else
                    {
                        if (percent >= 99)
                        {
                            stats.text += "<color=red>";
                        }
                        else
                        {
                            stats.text += "<color=orange>";
                        }
                    }
                    stats.text += "(";
                    stats.text += percent;
                    stats.text += "%)</color>";
                }
                if (tarifsrefunded[i]>0)
                {
                    stats.text += " Remboursés : "+tarifsrefunded[i];
                }
            }
        }
        // Prints each used table size as countxsize. Example: "2x4+1x6" means two reservations of
        // size 4 and one of size 6.
        if (itables.Count > 0)
        {
            stats.text += "\nTables: ";
            bool first2 = true;
            for (int i = 0; i < itables.Count; i++)
            {
                if (itables[i] > 0)
                {
                    if (first2 == false) stats.text += "+";
                    stats.text += itables[i] + "x" + i;
                    first2 = false;
                }
            }
        }
        // Scanned line: scanned seats over all booked seats of the category, colored with the same
        // thresholds as the booked line.
        first = false;
        for (int i = 0; i < cts.Length; i++)
        {
            if (tarifsscanned[i] > 0)
            {
                if (first) stats.text += ", ";
                else stats.text += "\nScannés : ";
                first = true;
                stats.text += tarifsscanned[i];
                int categorylimit = 0;
                int.TryParse(cts[i].Split(':')[1], out categorylimit);
                if (categorylimit > 0)
                {
                    stats.text += "/" + tarifsq[i];
                }
                stats.text += " " + cts[i].Split(':')[0];
                if (categorylimit > 0)
                {
                    stats.text += " ";
                    int percent = (int)(tarifsscanned[i] * 100 / tarifsq[i]);
                    if (percent < 90)
                    {
                        stats.text += "<color=#005500>";
                    }
                    else
                    {
                        if (percent >= 99)
                        {
                            stats.text += "<color=red>";
                        }
                        else
                        {
                            stats.text += "<color=orange>";
                        }
                    }
                    stats.text += "(";
                    stats.text += percent;
                    stats.text += "%)</color>";

                }
            }
        }
    }
    /// <summary>
    /// Dialog closed without saving: only the panel handlers are detached, since no cloud request
    /// was made.
    /// </summary>
    public void onaddreservecancel()
    {
        reserveprop.GetComponent<reserveprops>().OnOk -= onaddreservesuccess;
        reserveprop.GetComponent<reserveprops>().OnCancel -= onaddreservecancel;
    }
    /// <summary>
    /// On success, the reservation list is flagged for refresh through mainresrvations. If the
    /// panel asked for print and pay, the id in the success string is stored; a string that does
    /// not parse stores 0.
    /// </summary>
    public void addreserveok(string s)
    {
        cloud.OnSuccess -= addreserveok;
        cloud.OnError -= addreserveerror;
        mainresrvations.pleaserefreshreservelist = 1;
        if (reserveprop.GetComponent<reserveprops>().pleaseprintandpay)
        {
            int.TryParse(s, out pleaseprintandpay);
        }
    }
    /// <summary>
    /// After the error box, the creation panel is reopened with the entered data kept
    /// (dontinitialize true), so the user can correct it and retry.
    /// </summary>
    void onaddokerror(int r)
    {
        onaddreserve(true);
    }
    public void addreserveerror(string s)
    {
        Debug.LogError("addreserveerror:" + s);
        dlg.OnDlgResult += onaddokerror;
        dlg.errbox("Erreur lors de la création de la réservation " + s);
        cloud.OnSuccess -= addreserveok;
        cloud.OnError -= addreserveerror;
    }
    /// <summary>
    /// Detaches the panel handlers and attaches the cloud handlers before sending. origin is set to
    /// the current user's email and the local time in French format. A negative return from
    /// addreserve means no reply will come, so the cloud handlers are detached again.
    /// </summary>
    public void onaddreservesuccess()
    {
        reserveprop.GetComponent<reserveprops>().OnOk -= onaddreservesuccess;
        reserveprop.GetComponent<reserveprops>().OnCancel -= onaddreservecancel;
        cloud.OnSuccess += addreserveok;
        cloud.OnError += addreserveerror;
        reserveprop.GetComponent<reserveprops>().thereserve.origin = cloud.p_users[cloud.getuserposfromid(login.loginid)].email+":"+ DateTime.Now.ToString(new CultureInfo("fr-FR"));
        if (cloud.addreserve(login.loginid, reserveprop.GetComponent<reserveprops>().thereserve,login.loginowner) < 0)
        {
            cloud.OnSuccess -= addreserveok;
            cloud.OnError -= addreserveerror;
        }
    }
    /// <summary>
    /// Opens the panel in creation mode for this show. A fresh reservation is created unless
    /// dontinitialize keeps the one already in the panel.
    /// </summary>
    public void onaddreserve(bool dontinitialize=false)
    {
        if (!dontinitialize)
        {
            reserveprop.GetComponent<reserveprops>().thereserve = new pcloud.p_reserve();
        }
        reserveprop.GetComponent<reserveprops>().canmodify = true;
        reserveprop.GetComponent<reserveprops>().thereserve.showid = showid;
        reserveprop.GetComponent<reserveprops>().thisiscreation = true;
        reserveprop.GetComponent<reserveprops>().OnOk += onaddreservesuccess;
        reserveprop.GetComponent<reserveprops>().OnCancel += onaddreservecancel;
        reserveprop.SetActive(true);
    }
    /// <summary>
    /// Same as addreserveok, except that the print-and-pay id comes from the edited reservation
    /// itself.
    /// </summary>
    public void editreserveok(string s)
    {
        cloud.OnSuccess -= editreserveok;
        cloud.OnError -= editreserveerror;
        mainresrvations.pleaserefreshreservelist = 1;
        if (reserveprop.GetComponent<reserveprops>().pleaseprintandpay)
        {
            pleaseprintandpay = reserveprop.GetComponent<reserveprops>().thereserve.id;
        }
    }
    /// <summary>
    /// Reopens the edit panel on the reservation that failed to save, if one was recorded.
    /// </summary>
    void oneditokerror(int r)
    {
        if(lasteditedpos != -1)
        {
            oneditreserve(lasteditedpos);
        }
    }
    public void editreserveerror(string s)
    {
        Debug.LogError("editreserveerror:" + s);
        dlg.OnDlgResult += oneditokerror;
        dlg.errbox("Erreur lors de la modification de la réservation " + s);
        cloud.OnSuccess -= editreserveok;
        cloud.OnError -= editreserveerror;
    }

    /// <summary>
    /// For edits, origin keeps its history: a ";email:time" entry is appended instead of being
    /// replaced.
    /// </summary>
    public void oneditreservesuccess()
    {
        reserveprop.GetComponent<reserveprops>().OnOk -= oneditreservesuccess;
        reserveprop.GetComponent<reserveprops>().OnCancel -= oneditreservecancel;
        cloud.OnSuccess += editreserveok;
        cloud.OnError += editreserveerror;
        pcloud.p_reserve reserve = reserveprop.GetComponent<reserveprops>().thereserve;
        reserve.origin += ";" + cloud.p_users[cloud.getuserposfromid(login.loginid)].email + ":" + DateTime.Now.ToString(new CultureInfo("fr-FR"));
        if (cloud.updatereserve(login.loginid, reserveprop.GetComponent<reserveprops>().thereserve, login.loginowner) < 0)
        {
            cloud.OnSuccess -= editreserveok;
            cloud.OnError -= editreserveerror;
        }
    }
    public void oneditreservecancel()
    {
        reserveprop.GetComponent<reserveprops>().OnOk -= oneditreservesuccess;
        reserveprop.GetComponent<reserveprops>().OnCancel -= oneditreservecancel;
    }
    /// <summary>
    /// Fields can be changed only when getnprinted returns 0, so any printed seat locks the
    /// reservation. The position is saved so an error can reopen it.
    /// </summary>
    public void oneditreserve(int pos)
    {
        reserveprop.GetComponent<reserveprops>().canmodify = getnprinted(cloud.p_reserves[pos].printed) == 0;
        lasteditedpos = pos;
        reserveprop.GetComponent<reserveprops>().thereserve = cloud.p_reserves[pos];
        reserveprop.GetComponent<reserveprops>().thisiscreation = false;
        reserveprop.GetComponent<reserveprops>().OnOk += oneditreservesuccess;
        reserveprop.GetComponent<reserveprops>().OnCancel += oneditreservecancel;
        reserveprop.SetActive(true);
    }
    /// <summary>
    /// Opens printandpay for the chosen reservation. refundmode is set before init so init sees the
    /// right mode; onrefundreserve does the same with true.
    /// </summary>
    public void onprintreserve(int pos)
    {
        pap.showpos = cloud.getshowposfromid(showid);
        pap.pos = pos;
        pap.gameObject.SetActive(true);
        pap.refundmode = false;
        pap.init();

    }

    public void ondelreserror(string s)
    {
        Debug.LogError("delreserveerror:" + s);
        dlg.errbox("Erreur lors de la suppression de la réservation " + s);
        cloud.OnError -= ondelreserror;
        cloud.OnSuccess -= ondelressuccess;
    }
    public void ondelressuccess(string s)
    {
        cloud.OnError -= ondelreserror;
        cloud.OnSuccess -= ondelressuccess;
        mainresrvations.pleaserefreshreservelist = 1;
    }
    public void onrefundreserve(int pos)
    {
        pap.showpos = cloud.getshowposfromid(showid);
        pap.pos = pos;
        pap.gameObject.SetActive(true);
        pap.refundmode = true;
        pap.init();
    }
    /// <summary>
    /// Deletion is refused, with no message, when any printed entry is neither empty nor "0".
    /// Otherwise the cloud handlers are attached, and removed again if deletereserve returns a
    /// negative value.
    /// </summary>
    public void ondeletereserve(int pos)
    {
        // on s'assure qu'aucune reservation n'est imprimée
        bool cantdel = false;
        string[] temparray = cloud.p_reserves[pos].printed.Split(';');
        for (int i = 0; i < temparray.Length; i++)
        {
            if ((temparray[i] != "0") && (temparray[i].Length != 0))
            {
                cantdel = true;
                break;
            }
        }
        if (cantdel == false)
        {
            cloud.OnError += ondelreserror;
            cloud.OnSuccess += ondelressuccess;
            if (cloud.deletereserve(login.loginid, cloud.p_reserves[pos].id, login.loginowner, cloud.p_reserves[pos].showid) < 0)
            {
                cloud.OnError -= ondelreserror;
                cloud.OnSuccess -= ondelressuccess;
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The add button is shown only for login statuses in this list.
        if (pcloud.checkstatus(login.loginstatus, new string[] { "ALL", "SRESA","XRESA" ,"ARESA" }))
        {
            addbutton.SetActive(true);
        }
        else
        {
            addbutton.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Counts down once per frame and sorts when the count reaches 0. A value of 0 or less does
        // nothing.
        if (pleasesortreseves > 0)
        {
            pleasesortreseves--;
            if (pleasesortreseves == 0) sortreserves();
        }
    }
}
