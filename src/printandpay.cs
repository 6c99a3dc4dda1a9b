/*
 * Runs the panel for one reservation, where the user picks its tickets, splits the amount over
 * payment methods and then pays and prints, reprints or refunds. `init` loads the payment methods,
 * and its success callback builds the payment rows and the ticket rows from
 * `cloud.p_reserves[pos]` and `cloud.p_shows[showpos]`. `Update` then calls `refresh` every frame
 * to recompute the totals, toggles and button states from what the rows show. Paying chains server
 * calls through the shared `cloud` events: `addticket`, then `addjournal`, then `pay`, then
 * printing. A refund chains `addjournal` and then `refund`. Every callback detaches its own
 * handlers, and the reservation strings are changed locally only after the server confirms.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using System.Globalization;
using System.Linq;

public class printandpay : MonoBehaviour
{
    /// <summary>
    /// Hides the panel after handing control to `RL.publishteserves`; `onreprint`, `onrefundok` and
    /// `oneditresa` all end here.
    /// </summary>
    public void onclose()
    {
        RL.publishteserves();
        gameObject.SetActive(false);
    }
    /// <summary>
    /// Index into `cloud.p_reserves` of the reservation being handled; nearly every method reads
    /// that entry through it.
    /// </summary>
    public int pos;
    /// <summary>
    /// Index into `cloud.p_shows` of the show whose price and VAT lists `filltickets` reads.
    /// </summary>
    public int showpos;
    public pcloud cloud;
    public TMP_Text subtitle;
    public TMP_Text comment;
    public reservelist RL;
    public TMP_Text tobepaydtext;
    public TMP_Text toberefundtext;
    public GameObject model;
    public GameObject parent;

    public GameObject modelpm;
    public GameObject parentpm;

    /// <summary>
    /// Strings for the journal entry, rebuilt from empty at the start of `onrefund` and
    /// `onprintandpay`; `onpayerr` reuses them to write the reversing entry.
    /// </summary>
    string payinfo = "", HT = "", TTVA = "", TVA = "", TTC = "", REFERENCE = "", MP = "", SPECTACLE = "";

    public TMP_InputField tobepaid;
    public TMP_InputField toberefund;
    public TMP_InputField alreadypaid;
    public TMP_InputField totalpmif;
    public TMP_InputField resteif;

    public GameObject payandprintbutton;
    public GameObject reprintbutton;

    /// <summary>
    /// Rebuilds one row per ticket of the reservation, in the order of its semicolon-separated type
    /// list. It reads the printed, refunded and scanned state of each ticket from the matching
    /// position of the reservation's other lists.
    /// </summary>
    public void filltickets()
    {
        int i;

        // Only active children are destroyed, and every row made below is activated, so inactive
        // children under `parent` survive each rebuild.
        for (i = parent.transform.childCount - 1; i >= 0; i--)
        {
            if (parent.transform.GetChild(i).gameObject.activeSelf)
                Destroy(parent.transform.GetChild(i).gameObject);
        }

        comment.text = cloud.p_reserves[pos].comment;

        subtitle.text = "Réservation";
        if (cloud.p_reserves[pos].firstname.Length > 0 || cloud.p_reserves[pos].lastname.Length > 0)
            subtitle.text += " de " + cloud.p_reserves[pos].firstname + " " + cloud.p_reserves[pos].lastname;

        var prices = cloud.p_shows[showpos].prices.Split(';');
        var types = cloud.p_reserves[pos].types;

        var t = types.Split(';');
        var p = cloud.p_reserves[pos].printed.Split(';');
        var r = cloud.p_reserves[pos].refunded.Split(';');
        var s = cloud.p_reserves[pos].scanned.Split(';');

        // Each added ";" adds one empty element after the split, so refunded "1" with three
        // printed entries becomes "1;;". That lets `r[i]` be read for every printed position.
        while (r.Length < p.Length)
        {
            cloud.p_reserves[pos].refunded += ";";
            r = cloud.p_reserves[pos].refunded.Split(';');
        }

        // This compares s with itself, so the loop body never runs and scanned is not padded; the
        // s.Length > i check below guards the index instead.
        while (s.Length < s.Length)
        {
            cloud.p_reserves[pos].scanned += ";";
            s = cloud.p_reserves[pos].scanned.Split(';');
        }

        int pos1 = 0;
        // The `types.Length > 0` guard matters because splitting an empty string gives one empty
        // element. `int.TryParse` would turn it into 0, and without the guard a phantom row of
        // price type 0 would be shown.
        for (i = 0; types.Length > 0 && i < t.Length; i++)
        {
            int a = 0;
            int.TryParse(t[i], out a);
            // Type indexes outside the price list make no row, so `pos1` counts only the rows
            // shown and can be smaller than `i`.
            if (a >= 0 && a < prices.Length)
            {
                double d = 0;
                // Each price entry looks like "name:price:type:vatindex:capacity[:colour]", and the
                // vat index selects an entry in the show's semicolon-separated tva list.
                double.TryParse(prices[a].Split(':')[1].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                GameObject o1 = Instantiate(model, parent.transform);
                // Rows are stacked 80 units apart from -40 down, and the container is sized to
                // `pos1 * 80` after the loop so that it scrolls over exactly the rows made.
                o1.transform.localPosition = new Vector3(o1.transform.localPosition.x, -40 - pos1 * 80, o1.transform.localPosition.z);
                o1.SetActive(true);
                var tr = o1.GetComponent<ticketref>();
                tr.num.text = (pos1 + 1).ToString();
                tr.infos.text = d.ToString("0.00");
                tr.infos.text += "\n" + prices[a].Split(':')[0];
                tr.typename = prices[a].Split(':')[0];
                tr.price = d;
                int vatnum = 0;
                int.TryParse(prices[a].Split(':')[3], out vatnum);
                double ttva = 0;
                // The VAT rate is a percentage taken from the show's `tva` list at the index held
                // in the price entry's fourth field.
                double.TryParse(cloud.p_shows[showpos].tva.Split(';')[vatnum].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out ttva);
                tr.ttva = ttva;
                // An entry of "0" marks an unprinted ticket; otherwise the entry holds the
                // ticket's serial number, which `onaddjournalok` writes. With printed "0;517;0",
                // only the second ticket is printed.
                tr.printed = p[i] != "0";
                tr.refunded = r.Length > i && r[i] == "1";
                // A ticket counts as scanned when its entry is not empty; `onreprint` and
                // `onaddjournalok` fill it with "loginid$date".
                tr.scanned = s.Length > i && s[i].Length > 0;
                pos1++;
            }
        }
        parent.GetComponent<RectTransform>().sizeDelta = new Vector2(parent.GetComponent<RectTransform>().sizeDelta.x, pos1 * 80);

        // Makes `refresh` skip its next ten calls, so the new rows are not read in the same frames
        // they are built and destroyed.
        freezerefresh = 10;
    }

    /// <summary>
    /// This adds whatever is still owed to the payment method at visible index ypos; if the
    /// methods already cover the total it leaves the field as it is.
    /// </summary>
    public void onall(int ypos)
    {
        double sum = 0, sum2 = 0;
        int i;

        for (i = 0; i < parent.transform.childCount; i++)
        {
            if (parent.transform.GetChild(i).gameObject.activeSelf)
            {
                var tr = parent.transform.GetChild(i).GetComponent<ticketref>();
                // In refund mode the total counts the printed tickets ticked for refund, and in
                // pay mode the tickets ticked for payment, the same as `refresh`.
                if (refundmode)
                {
                    if (tr.selectedafterprint.isOn)
                        sum += tr.price;
                }
                else
                {
                    if (tr.selected.isOn)
                        sum += tr.price;
                }
            }

        }

        for (i = 0; i < parentpm.transform.childCount; i++)
        {
            if (parentpm.transform.GetChild(i).gameObject.activeSelf)
            {
                var pmref = parentpm.transform.GetChild(i).GetComponent<paymethodref>();
                double d = 0;
                double.TryParse(pmref.amount.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                sum2 += d;
            }
        }

        int j = 0;
        for (i = 0; i < parentpm.transform.childCount; i++)
        {
            if (parentpm.transform.GetChild(i).gameObject.activeSelf)
            {
                if (j == ypos)
                {
                    var pmref = parentpm.transform.GetChild(i).GetComponent<paymethodref>();
                    if (sum2 >= sum)
                        break;
                    double d = 0;
                    double.TryParse(pmref.amount.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                    // With tickets totalling 30.00, methods holding 20.00 in all and 5.00 in this
                    // field, the field becomes 15.00, so the methods then cover the total exactly.
                    pmref.amount.text = (d + sum - sum2).ToString("0.00");
                    return;
                }
                j++;
            }
        }
    }

    /// <summary>
    /// Number of `refresh` calls still to skip, counting down from the value `filltickets` sets.
    /// </summary>
    int freezerefresh = 0;

    /// <summary>
    /// Called each frame from `Update`. It recomputes the toggles, the totals to pay or refund, the
    /// remaining balance and the button states from the rows, then lists the payment history read
    /// from the reservation's `tpayd` string.
    /// </summary>
    void refresh()
    {
        // Set between `init` and the payment-method callback, while the rows are being rebuilt and
        // cannot be read.
        if (initinprogress)
            return;

        if (freezerefresh > 0) { freezerefresh--; return; }

        // The scanned toggle reads the button states as the previous call left them, because they
        // are set further down in this method.
        scanned.SetActive((printandpaybutton.activeSelf && printandpaybutton.GetComponent<Button>().interactable) || (reprintbutton.activeSelf && reprintbutton.GetComponent<Button>().interactable));

        double sum = 0;
        int j = 0;
        int j0 = 0;
        bool reprint = false;
        bool reprintok = false;

        // `editresa` starts visible and is hidden if any child of `parent`, active or not, is
        // refunded, or if any active ticket is printed and not refunded.
        editresa.SetActive(true);

        int i;
        for (i = 0; i < parent.transform.childCount; i++)
        {
            var th = parent.transform.GetChild(i).GetComponent<ticketref>();
            if (th.refunded) editresa.SetActive(false);
            if (parent.transform.GetChild(i).gameObject.activeSelf)
            {
                // A ticket that is printed and refunded gets no toggle at all and only shows its
                // serial number, taken from the printed list at its position among the active
                // rows.
                if (th.refunded && th.printed)
                {
                    th.selectedafterprint.gameObject.SetActive(false);
                    th.selected.gameObject.SetActive(false);
                    if (cloud.p_reserves.Count > pos)
                    {
                        var p = cloud.p_reserves[pos].printed.Split(';');
                        if (p.Length > j0)
                            th.ticketserialnumber.text = p[j0];
                    }
                }
                else if (th.printed)
                {
                    editresa.SetActive(false);
                    th.selectedafterprint.gameObject.SetActive(true);
                    reprint = true;
                    if (th.selectedafterprint.isOn) reprintok = true;
                    th.selected.gameObject.SetActive(false);
                    if (cloud.p_reserves.Count > pos)
                    {
                        var p = cloud.p_reserves[pos].printed.Split(';');
                        if (p.Length > j0)
                            th.ticketserialnumber.text = p[j0];
                    }
                }
                else
                {
                    th.selectedafterprint.gameObject.SetActive(false);
                    // An unprinted ticket cannot be refunded, so its toggle is hidden in refund
                    // mode.
                    if (refundmode)
                        th.selected.gameObject.SetActive(false);
                    else
                        th.selected.gameObject.SetActive(true);
                }
                if (refundmode)
                {
                    if (th.selectedafterprint.isOn)
                    {
                        j++;
                        sum += th.price;
                    }

                }
                else
                {
                    if (th.selected.isOn) { j++; sum += th.price; }
                }
                // `j0` counts every active row, not only the selected ones, so it stays aligned
                // with the printed list that `filltickets` followed when making rows.
                j0++;
            }
        }

        // Reprint is offered only outside refund mode and only when some unrefunded ticket is
        // already printed. It is clickable once one of those tickets is ticked.
        reprintbutton.SetActive(reprint && !refundmode);
        reprintbutton.GetComponent<Button>().interactable = reprintok;

        if (refundmode)
        {
            toberefundtext.text = "à rembourser (" + j.ToString() + " tickets) :";
            toberefund.text = sum.ToString("0.00");
        }
        else
        {
            tobepaydtext.text = "à encaisser (" + j.ToString() + " tickets) :";
            tobepaid.text = sum.ToString("0.00");
        }

        double sum2 = 0;
        for (i = 0; i < parentpm.transform.childCount; i++)
        {
            if (parentpm.transform.GetChild(i).gameObject.activeSelf)
            {
                var pmref = parentpm.transform.GetChild(i).GetComponent<paymethodref>();
                double d = 0;
                double.TryParse(pmref.amount.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                sum2 += d;
            }
        }

        totalpmif.text = sum2.ToString("0.00");
        // The remainder is the ticket total minus what the methods hold: 30.00 owed with 25.00
        // entered shows 5.00, and an overpayment shows a negative value.
        resteif.text = (sum - sum2).ToString("0.00");

        if (refundmode)
        {
            // The amounts must match the total to the cent, as they are shown, so that rounding in
            // the sums of doubles does not keep the button disabled.
            refundbutton.GetComponent<Button>().interactable = (Math.Round(sum, 2) == Math.Round(sum2, 2)) && (sum > 0);
        }
        else
            payandprintbutton.GetComponent<Button>().interactable = (Math.Round(sum, 2) == Math.Round(sum2, 2)) && (sum > 0 || j > 0);

        // `tpayd` holds entries separated by ";", each "amount$methodid$datetime$userid". Refunds
        // write a negative amount, so the already-paid sum is net of them. Entries with fewer than
        // four fields are skipped.
        if (cloud.p_reserves.Count > pos)
        {
            string s = cloud.p_reserves[pos].tpayd;
            double alreadypaidsum = 0;

            paymenthistorictxt.text = "";

            if (s.Length > 0)
            {
                var splits = s.Split(';');
                foreach (var s1 in splits)
                {
                    var splits2 = s1.Split('$');
                    if (splits2.Length >= 4)
                    {
                        double d = 0;
                        double.TryParse(splits2[0].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);
                        alreadypaidsum += d;
                        if (paymenthistorictxt.text.Length > 0)
                            paymenthistorictxt.text += "\n";

                        int pmid = -1;
                        int.TryParse(splits2[1], out pmid);
                        var pmpos = cloud.getpmsfromid(pmid);

                        int userid = -1;
                        int.TryParse(splits2[3], out userid);
                        var userpos = cloud.getuserposfromid(userid);

                        // An unknown method or user id leaves its name empty in the history line
                        // rather than failing.
                        paymenthistorictxt.text += "***" + d.ToString() + " euros, " + (pmpos >= 0 ? (cloud.p_pms[pmpos].title) : "") + ", " + splits2[2]
                            + ", " + (userpos >= 0 ? (cloud.p_users[userpos].email) : "");
                    }
                }
            }

            alreadypaid.text = alreadypaidsum.ToString("0.00");
        }
    }
    public TMP_Text paymenthistorictxt;
    /// <summary>
    /// Rebuilds the payment-method rows from `cloud.p_pms`, skipping deleted methods.
    /// </summary>
    public void initpm()
    {
        int i;

        for (i = parentpm.transform.childCount - 1; i >= 0; i--)
        {
            if (parentpm.transform.GetChild(i).gameObject.activeSelf)
                Destroy(parentpm.transform.GetChild(i).gameObject);
        }
        // `k` counts only the rows made, and becomes the `ypos` that `onall` matches against the
        // visible rows.
        int k = 0;
        for (i = 0; i < cloud.p_pms.Count; i++)
        {
            if (cloud.p_pms[i].deleted == 0)
            {
                GameObject o1 = Instantiate(modelpm, parentpm.transform);
                o1.transform.localPosition = new Vector3(o1.transform.localPosition.x, -55 - k * 110, o1.transform.localPosition.z);
                o1.SetActive(true);
                var pmref = o1.GetComponent<paymethodref>();
                pmref.ypos = k;
                // `pos` keeps the index into `cloud.p_pms`, which `onprintandpay` and `onrefund`
                // use to get the method's id and title.
                pmref.pos = i;
                pmref.title.text = cloud.p_pms[i].title;
                pmref.background.color = cloud.p_pms[i].col;
                // Only methods with a positive fixed value get the plus button.
                if (cloud.p_pms[i].fixedvalue > 0)
                {
                    pmref.fixedvalue = cloud.p_pms[i].fixedvalue;
                    pmref.plusbutton.SetActive(true);
                }
                k++;
            }
        }
        parentpm.GetComponent<RectTransform>().sizeDelta = new Vector2(parentpm.GetComponent<RectTransform>().sizeDelta.x, k * 110);
    }

    /// <summary>
    /// The `cloud` events are shared by every request made here, so each callback detaches both of
    /// its handlers first; otherwise it would also run on the next request's reply.
    /// `initinprogress` is cleared last, after the rows exist.
    /// </summary>
    public void ongetpmok(string s)
    {
        cloud.OnSuccess -= ongetpmok;
        cloud.OnError -= ongetpmerr;

        cloud.parsepms(s);
        initpm();
        filltickets();
        initinprogress = false;
    }
    /// <summary>
    /// Clears `initinprogress` so that `refresh` runs again, even though the rows may be stale.
    /// </summary>
    public void ongetpmerr(string s)
    {
        initinprogress = false;
        cloud.OnSuccess -= ongetpmok;
        cloud.OnError -= ongetpmerr;
        dlg.errbox("Erreur lors de la création des tickets. ongetpmerr: " + s);
    }
    bool initinprogress = false;
    public GameObject title;
    public GameObject titlerefund;
    public GameObject printandpaybutton;
    public GameObject refundbutton;
    /// <summary>
    /// Switches the panel between pay and refund mode by `refundmode`, then requests the payment
    /// methods. `ongetpmok` or `ongetpmerr` finishes the setup.
    /// </summary>
    public void init()
    {
        txttobepayd.SetActive(!refundmode);
        txttoberefund.SetActive(refundmode);
        printandpaybutton.SetActive(!refundmode);
        refundbutton.SetActive(refundmode);
        title.SetActive(!refundmode);
        titlerefund.SetActive(refundmode);
        // Set before the request so that `refresh` cannot read the rows while they are missing or
        // out of date.
        initinprogress = true;
        cloud.OnSuccess += ongetpmok;
        cloud.OnError += ongetpmerr;
        // A negative return means the request was never sent, so no callback will come to unhook
        // the handlers or end the init; the error handler does both here instead.
        if (cloud.getpms(login.loginowner) < 0)
        {
            cloud.OnSuccess -= ongetpmok;
            cloud.OnError -= ongetpmerr;
            ongetpmerr("cloud getpms return <0");
        }
    }

    private void Update()
    {
        refresh();
    }

    /// <summary>
    /// Ticks every active row for payment, and also ticks the printed, unrefunded ones for reprint
    /// or refund.
    /// </summary>
    public void selall()
    {
        int i;

        for (i = 0; i < parent.transform.childCount; i++)
        {
            if (parent.transform.GetChild(i).gameObject.activeSelf)
            {
                var tr = parent.transform.GetChild(i).GetComponent<ticketref>();
                tr.selected.isOn = true;
                if (tr.printed && !tr.refunded)
                {
                    tr.selectedafterprint.isOn = true;
                }
            }

        }
    }
    public void selnot()
    {
        int i;

        for (i = 0; i < parent.transform.childCount; i++)
        {

            if (parent.transform.GetChild(i).gameObject.activeSelf)
            {
                var tr = parent.transform.GetChild(i).GetComponent<ticketref>();
                if (tr.printed)
                {
                    tr.selectedafterprint.isOn = false;
                }
                tr.selected.isOn = false;
            }
        }
    }

    /// <summary>
    /// Reprints every ticket ticked after printing with its stored serial number, marks them
    /// scanned when the scanned toggle is shown and on, then closes the panel.
    /// </summary>
    public void onreprint()
    {
        var showname = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].showname;
        var dt = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].dt.ToString(new CultureInfo("fr-FR"));
        var roomid = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].room;
        var roomname = cloud.p_rooms[cloud.getroomposfromid(roomid)].name;

        var p = cloud.p_reserves[pos].printed.Split(';');

        int i;
        int j = 0;
        var lsc = new List<int>();
        for (i = 0; i < parent.transform.childCount; i++)
        {
            if (parent.transform.GetChild(i).gameObject.activeSelf)
            {
                var th = parent.transform.GetChild(i).GetComponent<ticketref>();
                if (th.selectedafterprint.isOn)
                {
                    // `j` is the ticket's position among the active rows, used both for the
                    // scanned list and for the reservation suffix printed on the ticket.
                    if (scanned.activeSelf && scanned.GetComponent<Toggle>().isOn)
                        lsc.Add(j);
                    int num = 0;
                    // The serial number comes back from the label `refresh` filled from the
                    // printed list; a label that does not parse prints as 0.
                    int.TryParse(th.ticketserialnumber.text, out num);
                    trprint(th, showname, dt, roomname, roomid, num, j);
                }
                j++;
            }
        }

        if (lsc.Count > 0)
        {
            var sctab = (cloud.p_reserves[pos].scanned.Split(';')).ToList();
            // The scanned list is padded with empty entries to the length of the printed list, so
            // the positions in `lsc` can be indexed.
            while (sctab.Count < p.Length)
                sctab.Add("");
            for (int k = 0; k < lsc.Count; k++)
            {
                // An entry that is already set is kept, so a ticket keeps the user and time of its
                // first scan.
                if (sctab[lsc[k]].Length == 0)
                    sctab[lsc[k]] = login.loginid.ToString() + "$" + DateTime.Now.ToString(new CultureInfo("FR-fr"));
            }
            cloud.scanned(login.loginid, cloud.p_reserves[pos].id, string.Join(';', sctab), cloud.p_reserves[pos].showid, login.loginowner);
        }


        onclose();
    }

    /// <summary>
    /// Builds a refund: negative payment entries for each method with a positive amount, and a
    /// journal entry with negative amounts for the ticked printed tickets. `onaddjournalrefundok`
    /// then sends the refund itself.
    /// </summary>
    public void onrefund()
    {
        HT = ""; TTVA = ""; TVA = ""; TTC = ""; REFERENCE = ""; MP = ""; SPECTACLE = ""; payinfo = "";
        TRS = new List<transaction>();
        int i;
        string tpayd = cloud.p_reserves[pos].tpayd;

        for (i = 0; i < parentpm.transform.childCount; i++)
        {
            if (parentpm.transform.GetChild(i).gameObject.activeSelf)
            {
                var pmref = parentpm.transform.GetChild(i).GetComponent<paymethodref>();
                double d = 0;
                double.TryParse(pmref.amount.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);

                if (d > 0)
                {
                    if (tpayd.Length > 0)
                        tpayd += ";";
                    // Same entry format as a payment but with a leading minus sign, so the history
                    // in `refresh` subtracts it from the paid total.
                    tpayd += "-" + d.ToString() + "$" + cloud.p_pms[pmref.pos].id.ToString() + "$" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        + "$" + login.loginid.ToString();
                    if (payinfo.Length > 0)
                        payinfo += ";";
                    payinfo += (-d).ToString() + "euros " + cloud.p_pms[pmref.pos].title;
                }
            }
        }
        // Stops, before any handler is attached, when the printed and type lists differ in length,
        // because ticket positions would then not line up between them.
        if (cloud.p_reserves[pos].printed.Split(';').Length != cloud.p_reserves[pos].types.Split(';').Length)
        {
            Debug.LogError("erreur longueur printed");
            return;
        }

        int j;
        for (j = 0; j < parent.transform.childCount; j++)
        {
            if (parent.transform.GetChild(j).gameObject.activeSelf)
            {
                var th = parent.transform.GetChild(j).GetComponent<ticketref>();
                if (th.selectedafterprint.isOn)
                {
                    transaction tr;
                    // The price is negated, so every TTC, HT and TVA value in the refund journal
                    // comes out negative.
                    tr.ttc = -th.price;
                    tr.ttva = th.ttva;
                    TRS.Add(tr);
                }
            }
        }

        // Kept until the journal is written, then sent by `onaddjournalrefundok` and stored
        // locally by nothing else.
        futuretpaidrefund = tpayd;

        // Groups the amounts by VAT rate: `tabouttva` holds each distinct rate once, and
        // `tabouttaxable` holds the summed amount for that rate at the same index.
        var tabouttva = new List<double>();
        var tabouttaxable = new List<double>();
        double ttc = 0;
        int a;
        for (a = 0; a < TRS.Count; a++)
        {
            if (!tabouttva.Contains(TRS[a].ttva))
            {
                tabouttva.Add(TRS[a].ttva);
                tabouttaxable.Add(0);
            }
        }
        for (a = 0; a < TRS.Count; a++)
        {
            int j0;
            for (j0 = 0; j0 < tabouttva.Count; j0++)
            {
                if (tabouttva[j0] == TRS[a].ttva)
                {
                    ttc += (TRS[a].ttc);
                    tabouttaxable[j0] += (TRS[a].ttc);
                }
            }

        }
        TTC = ttc.ToString("0.00");

        for (i = 0; i < tabouttva.Count; i++)
        {
            if (HT.Length > 0)
            {
                HT += ";"; TTVA += ";"; TVA += ";";
            }
            TTVA += tabouttva[i].ToString("0.00");
            // The amounts include tax, so the base is amount / (1 + rate/100). At 10 percent,
            // 11.00 gives HT 10.00 and TVA 1.00, and each rate adds one ";"-separated value to HT,
            // TTVA and TVA.
            var ht = (tabouttaxable[i] / (1 + tabouttva[i] / 100));
            HT += ht.ToString("0.00");
            TVA += (tabouttaxable[i] - ht).ToString("0.00");
        }

        MP = payinfo;
        REFERENCE = "tickets:";

        int u = 0;
        for (i = 0; i < parent.transform.childCount; i++)
        {
            if (parent.transform.GetChild(i).gameObject.activeSelf)
            {
                var th = parent.transform.GetChild(i).GetComponent<ticketref>();
                if (th.selectedafterprint.isOn)
                {
                    // REFERENCE lists the serial numbers of the ticked tickets, e.g.
                    // "tickets:517,518".
                    if (u > 0) REFERENCE += ",";
                    REFERENCE += th.ticketserialnumber.text;
                    u++;
                }
            }
        }

        cloud.OnError += onaddjournalrefunderr;
        cloud.OnSuccess += onaddjournalrefundok;
        var p = cloud.getshowposfromid(cloud.p_reserves[pos].showid);
        // If the show is not found, SPECTACLE stays empty; otherwise it carries the show name, the
        // date in French format, the room when found, and the reservation id.
        if (p >= 0)
        {
            SPECTACLE = cloud.p_shows[p].showname + ";" + cloud.p_shows[p].dt.ToString(new CultureInfo("fr-FR"));
            var pr = cloud.getroomposfromid(cloud.p_shows[p].room);
            if (pr >= 0)
                SPECTACLE += ";salle:" + cloud.p_rooms[pr].name;
            SPECTACLE += ";id res:" + cloud.p_reserves[pos].id.ToString();
        }

        // A negative return means no reply will come, so the handlers are detached here.
        if (cloud.addjournal(0, login.loginowner, "", login.loginid, HT, TTVA, TVA, TTC, REFERENCE, MP, SPECTACLE, "remboursement ticket(s)") < 0)
        {
            dlg.errbox("Erreur lors du traitement du remboursement cloud.addjournal");
            cloud.OnError -= onaddjournalrefunderr;
            cloud.OnSuccess -= onaddjournalrefundok;
        }
    }

    /// <summary>
    /// The payment chain is addticket (which reserves u serial numbers), then addjournal, then
    /// pay, then printing; futuretpaid is only stored locally once pay succeeds.
    /// </summary>
    public void onprintandpay()
    {
        HT = ""; TTVA = ""; TVA = ""; TTC = ""; REFERENCE = ""; MP = ""; SPECTACLE = ""; payinfo = "";
        TRS = new List<transaction>();

        int j;
        string tpayd = cloud.p_reserves[pos].tpayd;

        for (j = 0; j < parentpm.transform.childCount; j++)
        {
            if (parentpm.transform.GetChild(j).gameObject.activeSelf)
            {
                var pmref = parentpm.transform.GetChild(j).GetComponent<paymethodref>();
                double d = 0;
                double.TryParse(pmref.amount.text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out d);

                if (d > 0)
                {
                    if (tpayd.Length > 0)
                        tpayd += ";";
                    // The date is written as "yyyy-MM-dd HH:mm:ss", whatever the device culture.
                    tpayd += d.ToString() + "$" + cloud.p_pms[pmref.pos].id.ToString() + "$" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "$" + login.loginid.ToString();
                    if (payinfo.Length > 0)
                        payinfo += ";";
                    payinfo += d.ToString() + "euros " + cloud.p_pms[pmref.pos].title;
                }
            }
        }
        if (cloud.p_reserves[pos].printed.Split(';').Length != cloud.p_reserves[pos].types.Split(';').Length)
        {
            Debug.LogError("erreur longueur printed");
            return;
        }
        var tabouttva = new List<double>();
        var tabouttaxable = new List<double>();
        double ttc = 0;
        int u = 0;
        for (j = 0; j < parent.transform.childCount; j++)
        {
            if (parent.transform.GetChild(j).gameObject.activeSelf)
            {
                var th = parent.transform.GetChild(j).GetComponent<ticketref>();
                // `u` counts the tickets ticked for payment, which is how many serial numbers
                // `addticket` is asked for.
                if (th.selected.isOn)
                {
                    transaction tr;
                    tr.ttc = th.price;
                    tr.ttva = th.ttva;
                    TRS.Add(tr);
                    u++;
                }
            }
        }

        cloud.OnError += onaddticketerror;
        cloud.OnSuccess += onaddticketsuccess;

        // On a negative return the handlers are detached and the chain stops there.
        if (cloud.addticket(login.loginid, login.loginowner, u) < 0)
        {
            cloud.OnError -= onaddticketerror;
            cloud.OnSuccess -= onaddticketsuccess;
        }
        futuretpaid = tpayd;
    }

    /// <summary>
    /// A failed `addticket` ends the chain before any journal entry exists, so there is nothing to
    /// reverse.
    /// </summary>
    public void onaddticketerror(string s)
    {
        cloud.OnError -= onaddticketerror;
        cloud.OnSuccess -= onaddticketsuccess;
        dlg.OnDlgResult += onpayokerror;
        dlg.errbox("Erreur lors de la création des tickets. onaddticketerror: " + s);
    }

    /// <summary>
    /// Turns a texture into one raster-image command. Each non-white pixel becomes a `size` ×
    /// `size` block of set bits, and the bits are packed eight pixels to a byte, most significant
    /// bit first.
    /// </summary>
    void printtexture(Texture2D t2d, int size)
    {
        // The row width in pixels is rounded up to a multiple of 8 so each row fills whole bytes;
        // a 21-pixel-wide texture at size 4 gives 24 × 4 = 96 pixels, or 12 bytes per row.
        UInt32 xL = (UInt32)((t2d.width + 7) / 8) * 8;
        UInt32 yL = (UInt32)t2d.width;
        xL *= (uint)size;
        yL *= (uint)size;
        var bmdata = new byte[xL * yL * 100];
        int pos = 0;
        // image bloc commands
        bmdata[pos++] = 29; bmdata[pos++] = 118; bmdata[pos++] = 48; bmdata[pos++] = 51; bmdata[pos++] = (byte)(xL / 8); bmdata[pos++] = (byte)((xL / 8) >> 8);
        bmdata[pos++] = (byte)yL; bmdata[pos++] = (byte)(yL >> 8);
        int i, j;

        for (j = 0; j < t2d.height; j++)
        {
            for (i = 0; i < t2d.width; i++)
            {
                // Texture rows are read from the top down (`t2d.height - 1 - j`), because Unity's
                // pixel origin is at the bottom left.
                if (t2d.GetPixel(i, t2d.height - 1 - j) != Color.white)
                {
                    for (int k = 0; k < size; k++)
                        for (int l = 0; l < size; l++)
                            bmdata[(int)(pos + (i * size + l) / 8 + (j * size + k) * (xL / 8))] |= (byte)(128 >> ((i * size + l) & 7));
                }
            }
        }
        // Moves `pos` past the pixel data, so only the header and image are copied into `xmdata`
        // and sent.
        pos += (int)(yL * (xL / 8));

        var xmdata = new byte[pos];
        Array.Copy(bmdata, xmdata, pos);

        pt.sendtoprinter("\u001Ba1");
        pt.sendtoprinter(xmdata);
    }

    /// <summary>
    /// Prints one ticket: a centred block with type, show, date and room, then left-aligned lines
    /// with ticket number, reservation reference and price, an optional scanned banner, and a QR
    /// code. It returns 0, or -1 after an error box if any printer call throws.
    /// </summary>
    int trprint(ticketref tr, string showname, string dt, string roomname, int roomid, int ticketnum, int tpos)
    {
        try
        {
            pt.connect();
            pt.sendtoprinter("\u001Ba1");
            // The `printermode` setting, default 0, picks which of two command sequences is sent,
            // each carrying the room id.
            if (PlayerPrefs.GetInt("printermode", 0) == 0)
            {
                byte[] bmode = { 29, 40, 76, 6, 0, 48, 69, 32, (byte)(31 + roomid), 1, 1 };
                pt.sendtoprinter(bmode);
            }
            else
            {
                byte[] bmode = { 28, 112, (byte)roomid, 48 };
                pt.sendtoprinter(bmode);
            }
            pt.sendtoprinter("\n");
            pt.sendtoprinter("\x1D!\x11");
            pt.sendtoprinter2(tr.typename + "\n");
            pt.sendtoprinter("\x1D!\x00");
            pt.sendtoprinter("\n\n");
            pt.sendtoprinter2(showname + "\n");
            pt.sendtoprinter2(dt + "\n");
            pt.sendtoprinter2(roomname + "\n");
            var p = cloud.getroomposfromid(roomid);
            if (p >= 0)
                pt.sendtoprinter2(cloud.p_rooms[p].infoforticket + "\n");
            pt.sendtoprinter("\u001Ba0");
            pt.sendtoprinter("\n");
            pt.sendtoprinter2("   Ticket numéro : " + ticketnum.ToString() + "\n");
            // The reference is the reservation id, a dot and the ticket's 1-based position in
            // three digits: reservation 42, position 0, gives "42.001".
            pt.sendtoprinter2("     Réservation : " + cloud.p_reserves[pos].id.ToString() + "." + (tpos + 1).ToString("000") + "\n");
            pt.sendtoprinter2("            Prix : " + tr.price.ToString("0.00") + " euros\n");
            if (scanned.activeSelf && scanned.GetComponent<Toggle>().isOn)
            {
                pt.sendtoprinter("\u001Ba1");
                pt.sendtoprinter("\x1D!\x11");
                pt.sendtoprinter2("\n*** scanné ***\n");
                pt.sendtoprinter("\x1D!\x00");
                pt.sendtoprinter("\u001Ba0");
            }
            string s = "BT2" + cloud.p_reserves[pos].id.ToString() + "." + (tpos + 1).ToString("000"); // version de ticket == BT2
            string o = "";
            // The QR code holds the output of `cloud.CryptString` for the same reference prefixed
            // with "BT2", not the plain text.
            cloud.CryptString(s, ref o);
            s = o;
            Texture2D t2d1 = QRGenerator.EncodeString(s);
            printtexture(t2d1, 4);
            pt.sendtoprinter("\u001Ba0");
            pt.sendtoprinter("\n\n\n\n\n\n" + "\x1DV1" + "\n");
            pt.disconnect();
            return 0;
        }
        catch (System.Exception ex)
        {
            // The connection is closed on both paths, so a failed ticket does not leave it open
            // for the next one.
            pt.disconnect();
            Debug.LogError("trprint: " + ex);
            dlg.errbox("Erreur lors de l'impression du ticket " + ticketnum.ToString());
            return -1;
        }
    }

    /// <summary>
    /// No refund data has been changed yet at this point, so the only thing done is to report the
    /// error.
    /// </summary>
    void onaddjournalrefunderr(string s)
    {

        Debug.LogError("onaddtempjournalrefunderr:" + s);
        cloud.OnError -= onaddjournalrefunderr;
        cloud.OnSuccess -= onaddjournalrefundok;
        dlg.errbox("Erreur lors du remboursement. onaddjournalrefunderr:" + s);
    }

    /// <summary>
    /// Reservation strings computed before a server call and written into `cloud.p_reserves[pos]`
    /// only by the matching success callback.
    /// </summary>
    string futuretpaid, futureprinted, futurerefunded, futuretpaidrefund;
    /// <summary>
    /// Marks each ticked ticket's position as refunded ("1") in a copy of the refunded list, padded
    /// first to the printed length, then asks the server to store that list with the negative
    /// payment entries.
    /// </summary>
    void onaddjournalrefundok(string s)
    {
        cloud.OnError -= onaddjournalrefunderr;
        cloud.OnSuccess -= onaddjournalrefundok;
        var showname = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].showname;
        var dt = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].dt.ToString(new CultureInfo("fr-FR"));
        var roomid = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].room;
        var roomname = cloud.p_rooms[cloud.getroomposfromid(roomid)].name;

        var refunded = cloud.p_reserves[pos].refunded.Split(';');
        var printed = cloud.p_reserves[pos].printed.Split(';');
        while (refunded.Length < printed.Length)
        {
            cloud.p_reserves[pos].refunded += ";";
            refunded = cloud.p_reserves[pos].refunded.Split(';');
        }

        int i;
        int j = 0;

        for (i = 0; i < parent.transform.childCount; i++)
        {
            if (parent.transform.GetChild(i).gameObject.activeSelf)
            {
                var th = parent.transform.GetChild(i).GetComponent<ticketref>();
                // `j` counts every active row, so it indexes the refunded list in the same order
                // `filltickets` used.
                if (th.selectedafterprint.isOn)
                {
                    refunded[j] = "1";
                }
                j++;
            }
        }
        futurerefunded = string.Join(';', refunded);


        cloud.OnError += onrefunderr;
        cloud.OnSuccess += onrefundok;

        // On a negative return, `onrefunderr` runs directly so the user sees the failure.
        if (cloud.refund(login.loginid, cloud.p_reserves[pos].id, futuretpaidrefund, futurerefunded, cloud.p_reserves[pos].showid, login.loginowner) < 0)
        {
            cloud.OnError -= onrefunderr;
            cloud.OnSuccess -= onrefundok;
            onrefunderr("cloud refund return <0");
        }
    }

    /// <summary>
    /// Clears `pendingtransaction` because no journal entry was written, so `onpayerr` will not try
    /// to reverse one.
    /// </summary>
    void onaddjournalerr(string s)
    {
        pendingtransaction = false;
        Debug.LogError("onaddtempjournalerr:" + s);
        cloud.OnError -= onaddjournalerr;
        cloud.OnSuccess -= onaddjournalok;
        dlg.errbox("Erreur lors de la création des tickets. onaddjournalerr:" + s);
    }

    /// <summary>
    /// Runs once the payment journal is written. It gives each ticked ticket the next serial number
    /// from `TICKETNUM`, records any scans, queues the prints and sends the payment with the new
    /// printed list.
    /// </summary>
    void onaddjournalok(string s)
    {
        // From here until `onpayok`, a journal entry exists with no recorded payment, and
        // `onpayerr` uses this flag to write the reversing entry.
        pendingtransaction = true;
        cloud.OnError -= onaddjournalerr;
        cloud.OnSuccess -= onaddjournalok;
        var showname = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].showname;
        var dt = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].dt.ToString(new CultureInfo("fr-FR"));
        var roomid = cloud.p_shows[cloud.getshowposfromid(cloud.p_reserves[pos].showid)].room;
        var roomname = cloud.p_rooms[cloud.getroomposfromid(roomid)].name;

        var p1 = cloud.p_reserves[pos].printed.Split(';');

        int i;
        int j = 0;
        var lsc = new List<int>();
        toprint = new List<Action>();
        for (i = 0; i < parent.transform.childCount; i++)
        {
            if (parent.transform.GetChild(i).gameObject.activeSelf)
            {
                var th = parent.transform.GetChild(i).GetComponent<ticketref>();
                if (th.selected.isOn)
                {
                    if (scanned.activeSelf && scanned.GetComponent<Toggle>().isOn)
                        lsc.Add(j);
                    p1[j] = TICKETNUM.ToString();
                    // The ticket is marked and printed by onpayok, once the server has recorded
                    // the payment.
                    int num = TICKETNUM, tpos = j;
                    // `num` and `tpos` are copied inside the loop because `TICKETNUM` and `j` keep
                    // changing; without the copies every queued print would see their final
                    // values.
                    toprint.Add(() => { th.printed = true; trprint(th, showname, dt, roomname, roomid, num, tpos); });
                    TICKETNUM++;
                }
                j++;
            }
        }

        // As in `onreprint`, tickets sold with the scanned toggle on are recorded as scanned at
        // once, and an entry already set is kept.
        if (lsc.Count > 0)
        {
            var sctab = (cloud.p_reserves[pos].scanned.Split(';')).ToList();
            while (sctab.Count < p1.Length)
                sctab.Add("");
            for (int k = 0; k < lsc.Count; k++)
            {
                if (sctab[lsc[k]].Length == 0)
                    sctab[lsc[k]] = login.loginid.ToString() + "$" + DateTime.Now.ToString(new CultureInfo("FR-fr"));
            }
            cloud.scanned(login.loginid, cloud.p_reserves[pos].id, string.Join(';', sctab), cloud.p_reserves[pos].showid, login.loginowner);
        }
        // The printed list now holds the new serial numbers at the selected positions; it reaches
        // `cloud.p_reserves` only in `onpayok`.
        futureprinted = string.Join(';', p1);

        cloud.OnError += onpayerr;
        cloud.OnSuccess += onpayok;

        // The tickets are printed only once the server has recorded the payment; if this step
        // fails, nothing is printed and the journal is reversed.
        if (cloud.pay(login.loginid, cloud.p_reserves[pos].id, futuretpaid, futureprinted, cloud.p_reserves[pos].showid, login.loginowner) < 0)
        {
            cloud.OnError -= onpayerr;
            cloud.OnSuccess -= onpayok;
            onpayerr("cloud pay return <0");
        }
    }
    /// <summary>
    /// First of the consecutive serial numbers returned by `addticket`; `onaddjournalok` hands them
    /// out in row order.
    /// </summary>
    int TICKETNUM;
    /// <summary>
    /// Print actions queued by `onaddjournalok` and run by `onpayok`.
    /// </summary>
    List<Action> toprint;
    /// <summary>
    /// Receives the first serial number, builds the per-rate HT/TTVA/TVA and TTC strings from `TRS`
    /// the same way `onrefund` does, and writes the payment journal.
    /// </summary>
    public void onaddticketsuccess(string s)
    {
        int n = 12345;
        int.TryParse(s, out n);
        cloud.OnError -= onaddticketerror;
        cloud.OnSuccess -= onaddticketsuccess;

        var tabouttva = new List<double>();
        var tabouttaxable = new List<double>();
        double ttc = 0;
        int a;
        for (a = 0; a < TRS.Count; a++)
        {
            if (!tabouttva.Contains(TRS[a].ttva))
            {
                tabouttva.Add(TRS[a].ttva);
                tabouttaxable.Add(0);
            }
        }
        for (a = 0; a < TRS.Count; a++)
        {
            int j0;
            for (j0 = 0; j0 < tabouttva.Count; j0++)
            {
                if (tabouttva[j0] == TRS[a].ttva)
                {
                    ttc += (TRS[a].ttc);
                    tabouttaxable[j0] += (TRS[a].ttc);
                }
            }

        }
        TTC = ttc.ToString("0.00");

        int i;
        for (i = 0; i < tabouttva.Count; i++)
        {
            if (HT.Length > 0)
            {
                HT += ";"; TTVA += ";"; TVA += ";";
            }
            TTVA += tabouttva[i].ToString("0.00");
            var ht = (tabouttaxable[i] / (1 + tabouttva[i] / 100));
            HT += ht.ToString("0.00");
            TVA += (tabouttaxable[i] - ht).ToString("0.00");
        }

        MP = payinfo;
        REFERENCE = "tickets:";
        int j = 0;
        for (i = 0; i < parent.transform.childCount; i++)
        {
            if (parent.transform.GetChild(i).gameObject.activeSelf && parent.transform.GetChild(i).GetComponent<ticketref>().selected.isOn)
            {
                if (j > 0) REFERENCE += ",";
                // The serial numbers are taken as consecutive from `n`, in the same row order
                // `onaddjournalok` uses: with n = 500 and three ticked tickets, REFERENCE is
                // "tickets:500,501,502".
                REFERENCE += (n + j).ToString();
                j++;
            }
        }
        TICKETNUM = n;

        cloud.OnError += onaddjournalerr;
        cloud.OnSuccess += onaddjournalok;

        var p = cloud.getshowposfromid(cloud.p_reserves[pos].showid);
        if (p >= 0)
        {
            SPECTACLE = cloud.p_shows[p].showname + ";" + cloud.p_shows[p].dt.ToString(new CultureInfo("fr-FR"));
            var pr = cloud.getroomposfromid(cloud.p_shows[p].room);
            if (pr >= 0)
                SPECTACLE += ";salle:" + cloud.p_rooms[pr].name;
            SPECTACLE += ";id res:" + cloud.p_reserves[pos].id.ToString();
        }

        if (cloud.addjournal(0, login.loginowner, "", login.loginid, HT, TTVA, TVA, TTC, REFERENCE, MP, SPECTACLE, "paiement ticket(s)") < 0)
        {
            dlg.errbox("Erreur lors de la création des tickets. cloud.addjournal");
            cloud.OnError -= onaddjournalerr;
            cloud.OnSuccess -= onaddjournalok;
        }
    }

    /// <summary>
    /// One ticket line for the journal: its price including tax (negated for refunds) and its VAT
    /// rate in percent.
    /// </summary>
    public struct transaction
    {
        public double ttc;
        public double ttva;
    };
    /// <summary>
    /// Ticket lines of the current operation, rebuilt by `onprintandpay` and `onrefund` and grouped
    /// by rate into the journal strings.
    /// </summary>
    List<transaction> TRS;

    /// <summary>
    /// Chooses between paying for unprinted tickets and refunding printed ones; `init` and
    /// `refresh` read it to switch the texts, toggles and buttons.
    /// </summary>
    public bool refundmode;

    public Texture2D ticketforlogo;

    /// <summary>
    /// True while a payment journal entry exists that the server has not yet matched with a
    /// recorded payment.
    /// </summary>
    bool pendingtransaction = false;
    public dlgbox dlg;
    private void onpayokerror(int r)
    {
    }
    private void onrefundokerror(int r)
    {
    }
    /// <summary>
    /// The local reservation is updated only after the server confirms, the amounts are then
    /// cleared so the pay button turns off, and the chosen tickets are printed.
    /// </summary>
    public void onpayok(string s)
    {
        pendingtransaction = false;
        cloud.p_reserves[pos].tpayd = futuretpaid;
        cloud.p_reserves[pos].printed = futureprinted;

        cloud.OnError -= onpayerr;
        cloud.OnSuccess -= onpayok;


        int i;

        for (i = 0; i < parentpm.transform.childCount; i++)
        {
            if (parentpm.transform.GetChild(i).gameObject.activeSelf)
            {
                var pmref = parentpm.transform.GetChild(i).GetComponent<paymethodref>();
                pmref.amount.text = "";
            }
        }
        // Each queued action marks its row printed and prints it. `trprint` catches its own
        // errors, so one failed ticket shows an error box and the remaining ones still print.
        foreach (var f in toprint)
            f();
    }

    /// <summary>
    /// `pendingtransaction` stays true here, because the reversing entry was not confirmed.
    /// </summary>
    public void oncanceltransactionerr(string s)
    {
        cloud.OnError -= oncanceltransactionerr;
        cloud.OnSuccess -= oncanceltransactionok;
        dlg.errbox("Erreur lors de l'annulation de la transaction en cours. cloud.addjournal: " + s);
    }
    public void oncanceltransactionok(string s)
    {
        pendingtransaction = false;
        cloud.OnError -= oncanceltransactionerr;
        cloud.OnSuccess -= oncanceltransactionok;
    }
    /// <summary>
    /// Reports the failed payment. If the journal entry was already written, it writes a matching
    /// negative entry under the same reference, payment info and show, so the journal balances.
    /// </summary>
    public void onpayerr(string s)
    {
        Debug.LogError("onpayerr:" + s);
        cloud.OnError -= onpayerr;
        cloud.OnSuccess -= onpayok;
        dlg.OnDlgResult += onpayokerror;
        dlg.errbox("Erreur lors de la validation de l'encaissement. onpayerr" + s);
        if (pendingtransaction)
        {
            Debug.LogError("remboursement paiement ticket(s) suite à une erreur de communcation avec le serveur pendant la création des tickets: " + REFERENCE);
            cloud.OnError += oncanceltransactionerr;
            cloud.OnSuccess += oncanceltransactionok;
            // The reversal negates each value of the per-rate lists and the total: a minus sign
            // is put in front of each formatted value, or taken off one that is already negative.
            string neg(string v) => string.Join(";", v.Split(';').Select(x => x.StartsWith("-") ? x.Substring(1) : "-" + x));
            // TTVA is passed unchanged because it holds rates, not amounts; only HT, TVA and TTC
            // are negated, e.g. "10.00;5.21" becomes "-10.00;-5.21".
            if (cloud.addjournal(0, login.loginowner, "", login.loginid, neg(HT), TTVA, neg(TVA), neg(TTC), REFERENCE, MP, SPECTACLE, "remboursement paiement ticket(s) suite à une erreur de communcation avec le serveur pendant la création des tickets") < 0)
                dlg.errbox("Erreur lors de l'annulation de la transaction en cours. cloud.addjournal");
        }
    }

    /// <summary>
    /// Nothing local was changed before `refund`, so the reservation keeps its earlier refunded and
    /// paid state.
    /// </summary>
    public void onrefunderr(string s)
    {
        Debug.LogError("onrefunderr:" + s);
        cloud.OnError -= onrefunderr;
        cloud.OnSuccess -= onrefundok;
        dlg.OnDlgResult += onrefundokerror;
        dlg.errbox("Erreur lors de la validation du remboursement. onredunderr" + s);
    }

    public void onrefundok(string s)
    {
        // Only the refunded list is stored locally; the negative payment entries in
        // `futuretpaidrefund` are not written into `tpayd` here.
        cloud.p_reserves[pos].refunded = futurerefunded;
        cloud.OnError -= onrefunderr;
        cloud.OnSuccess -= onrefundok;

        int i;

        for (i = 0; i < parentpm.transform.childCount; i++)
        {
            if (parentpm.transform.GetChild(i).gameObject.activeSelf)
            {
                var pmref = parentpm.transform.GetChild(i).GetComponent<paymethodref>();
                pmref.amount.text = "";
            }
        }
        onclose();
    }
    public GameObject scanned;
    public printticket pt;
    public GameObject txttoberefund;
    public GameObject txttobepayd;

    public GameObject editresa;
    /// <summary>
    /// Closes this panel before handing the same reservation index to `RL.oneditreserve`.
    /// </summary>
    public void oneditresa()
    {
        onclose();
        RL.oneditreserve(pos);
    }
}
