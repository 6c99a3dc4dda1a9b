// Scene 2: shows and reservations.
using System;
using System.Globalization;
using Bitsplash.DatePicker;
using UIWidgets;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class scenes
{
    // The shows part: the canvas, pcloud, dlgbox, thezoom, the wait panels, mainresrvations with its
    // show list, filters and buttons, and the show properties panel. reservations() builds the rest.
    static void showsandreservations()
    {
        Canvas canvas = ui.canvas("Canvas");
        GameObject c = canvas.gameObject;
        // The cloud's wait panel is separate from mr.waitpanel, built further down.
        GameObject cloudwait = waitpanel(c, "cloudwaitpanel");
        pcloud cloud = ui.add<pcloud>("pcloud", c);
        cloud.waitpanel = cloudwait;
        dlgbox dlg = dialog(c);
        thezoom tz = zoom(c, canvas);

        var mr = ui.add<mainresrvations>("mainresrvations", c);
        mr.cloud = cloud;
        mr.dlg = dlg;
        GameObject reservationsobj = ui.obj("reservationsobj", c);
        mr.reservationsobj = reservationsobj;
        GameObject bar = ui.obj("showbar", reservationsobj);
        ui.button(bar, "menubutton", "Accueil", mr.onhome);
        mr.showdd = ui.dropdown(bar, "showdd", mr.selectedshowchange);
        ui.text(bar, "filtrelabel", "Nom");
        mr.filtre = ui.input(bar, "filtre", mr.fillshowdd);
        ui.text(bar, "filtreroomlabel", "Salle");
        mr.filtreroom = ui.input(bar, "filtreroom", mr.fillshowdd);
        // The toggle is on before the listener is attached, so this assignment does not call
        // fillshowdd.
        mr.dontshowdesuet = ui.toggle(bar, "dontshowdesuet", "Masquer les spectacles passés");
        mr.dontshowdesuet.isOn = true;
        // A persistent listener is saved with the scene, unlike one added at run time. The bool is
        // dropped, so fillshowdd runs on every change.
        UnityEventTools.AddVoidPersistentListener(mr.dontshowdesuet.onValueChanged, mr.fillshowdd);
        mr.addshowbutton = ui.button(bar, "addshowbutton", "Ajouter", mr.addshow, false).gameObject;
        mr.editshowbutton = ui.button(bar, "editshowbutton", "Modifier", mr.editshow, false).gameObject;
        mr.cloneshowbutton = ui.button(bar, "cloneshowbutton", "Dupliquer", mr.cloneshow, false).gameObject;
        mr.clone2showbutton = ui.button(bar, "clone2showbutton", "Dupliquer sur plusieurs dates", mr.cloneshow2, false).gameObject;
        mr.deleteshowbutton = ui.button(bar, "deleteshowbutton", "Supprimer", mr.ondeleteshow, false).gameObject;

        // Inactive until the multi-date clone opens it.
        GameObject dates = ui.obj("datesselection", c, false);
        ui.text(dates, "datestitle", "Choisissez les dates");
        mr.DPS = dates.AddComponent<DatePickerSettings>();
        mr.DPS.Content = ui.add<DatePickerContent>("datepickercontent", dates);
        // Only dps is set and cal stays null, so a day button toggles that day in the picker's
        // selection.
        dayface(mr.DPS.Content.gameObject).dps = mr.DPS;
        ui.button(dates, "clone2ok", "OK", mr.clone2ok);
        ui.button(dates, "clone2cancel", "Annuler", mr.clone2cancel);
        mr.datesselection = dates;

        mr.waitpanel = waitpanel(c, "waitpanel");

        mr.showpropsobj = ui.obj("showpropsobj", c, false);
        // Built inside the inactive showpropsobj, so the whole form starts hidden.
        mr.showprops = showprops(mr.showpropsobj, canvas, cloud, dlg, tz, reservationsobj);

        // Must come after mr.cloud and mr.dlg are set; reservations() reads both.
        reservations(c, reservationsobj, mr, tz);
    }

    /// <summary>
    /// Builds mainshowprops under `parent`: the fields, four lists each with an inactive row model,
    /// and a date-time picker placed on the canvas.
    /// </summary>
    static mainshowprops showprops(GameObject parent, Canvas canvas, pcloud cloud, dlgbox dlg, thezoom tz, GameObject reservationsobj)
    {
        var sp = ui.add<mainshowprops>("showprops", parent);
        GameObject p = sp.gameObject;
        sp.showpropobj = p;
        sp.cloud = cloud;
        sp.dlg = dlg;
        sp.tz = tz;
        sp.cs = canvas.GetComponent<CanvasScaler>();
        sp.reservationsobj = reservationsobj;
        ui.text(p, "roomlabel", "Salle");
        sp.roomdd = ui.dropdown(p, "roomdd", null);
        // The fixed argument is passed, not the dropdown value: onchange gets 0 for the room.
        UnityEventTools.AddIntPersistentListener(sp.roomdd.onValueChanged, sp.onchange, 0);
        ui.text(p, "companylabel", "Compagnie");
        sp.companydd = ui.dropdown(p, "companydd", null);
        // onchange gets 1 for the company, whatever option is picked.
        UnityEventTools.AddIntPersistentListener(sp.companydd.onValueChanged, sp.onchange, 1);
        ui.text(p, "shownamelabel", "Nom du spectacle");
        sp.showname = ui.input(p, "showname");
        ui.text(p, "dtlabel", "Date et heure");
        sp.dt = ui.input(p, "dt");
        ui.button(p, "dtbutton", "Calendrier", sp.onopendatetimepicker);
        ui.text(p, "dauteurlabel", "Droits d'auteur (%)");
        sp.dauteur = ui.input(p, "dauteur");
        ui.text(p, "fraislabel", "Frais");
        sp.frais = ui.input(p, "frais");
        ui.text(p, "durationlabel", "Durée (minutes)");
        sp.duration = ui.input(p, "duration");
        ui.text(p, "shortdesclabel", "Description courte");
        sp.shortdesc = ui.input(p, "shortdesc");
        ui.text(p, "longdesclabel", "Description longue");
        sp.longdesc = ui.input(p, "longdesc");
        ui.text(p, "infosforticketslabel", "Informations sur le billet");
        sp.infosfortickets = ui.input(p, "infosfortickets");

        ui.text(p, "tvaslabel", "Taux de TVA");
        sp.tl = ui.add<tvaslist>("tvaslist", p);
        sp.addtvaprcbutton = ui.button(p, "addtvaprcbutton", "Ajouter un taux", sp.tl.onadd).gameObject;
        sp.tl.itemsparent = rows(sp.tl.gameObject, "tvasitems");
        // contentrc is the RectTransform of the rows container just made.
        sp.tl.contentrc = (RectTransform)sp.tl.itemsparent.transform;
        // The row model is an inactive sibling of the rows container, so the layout group never
        // places it.
        var tva = ui.add<tvaitemref>("tvaitem", sp.tl.gameObject, false);
        tva.tl = sp.tl;
        tva.ifatva = ui.input(tva.gameObject, "ifatva");
        // onEndEdit's text is dropped; onvalchange runs when editing ends, not on each keystroke.
        UnityEventTools.AddVoidPersistentListener(tva.ifatva.onEndEdit, tva.onvalchange);
        tva.deletebutton = ui.button(tva.gameObject, "deletetva", "Supprimer", tva.ondelete).gameObject;
        sp.tl.itemmodel = tva.gameObject;

        ui.text(p, "catandcapslabel", "Catégories et capacités");
        sp.cacl = ui.add<catandcapslist>("catandcapslist", p);
        ui.button(p, "addcatandcap", "Ajouter une catégorie", sp.cacl.onadd);
        sp.cacl.itemsparent = rows(sp.cacl.gameObject, "catandcapsitems");
        sp.cacl.contentrc = (RectTransform)sp.cacl.itemsparent.transform;
        var cat = ui.add<catandcapitemref>("catandcapitem", sp.cacl.gameObject, false);
        cat.cacl = sp.cacl;
        cat.ifname = ui.input(cat.gameObject, "ifcatname");
        cat.ifcapacity = ui.input(cat.gameObject, "ifcatcapacity");
        ui.button(cat.gameObject, "deletecat", "Supprimer", cat.ondelete);
        sp.cacl.itemmodel = cat.gameObject;

        ui.text(p, "priceslabel", "Tarifs");
        sp.pl = ui.add<priceslist>("priceslist", p);
        ui.button(p, "addprice", "Ajouter un tarif", sp.pl.onadd);
        sp.pl.itemsparent = rows(sp.pl.gameObject, "pricesitems");
        sp.pl.contentrc = (RectTransform)sp.pl.itemsparent.transform;
        var price = ui.add<priceitemref>("priceitem", sp.pl.gameObject, false);
        price.pl = sp.pl;
        price.ifname = ui.input(price.gameObject, "ifname");
        price.ifprice = ui.input(price.gameObject, "ifprice");
        // Option order fixes the indices: "Catégorie 1" is 0, "Catégorie 5" is 4.
        price.ddtype = ui.dropdown(price.gameObject, "ddtype", null, "Catégorie 1", "Catégorie 2", "Catégorie 3", "Catégorie 4", "Catégorie 5");
        // Built with no options.
        price.ddtva = ui.dropdown(price.gameObject, "ddtva", null);
        price.ifcapacity = ui.input(price.gameObject, "ifcapacity");
        price.color = ui.image(price.gameObject, "color");
        ui.button(price.gameObject, "setcolor", "Couleur", price.onsetcolor);
        price.deletebutton = ui.button(price.gameObject, "deleteprice", "Supprimer", price.ondelete).gameObject;
        sp.pl.itemmodel = price.gameObject;

        ui.text(p, "teamlabel", "Équipe");
        sp.tlist = ui.add<teamlist>("teamlist", p);
        sp.tlist.cloud = cloud;
        ui.button(p, "addteam", "Ajouter un équipier", sp.tlist.onadd);
        sp.tlist.itemsparent = rows(sp.tlist.gameObject, "teamitems");
        sp.tlist.contentrc = (RectTransform)sp.tlist.itemsparent.transform;
        var team = ui.add<teamref>("teamitem", sp.tlist.gameObject, false);
        team.tlist = sp.tlist;
        team.ddpeople = ui.dropdown(team.gameObject, "ddpeople", team.onuserselect);
        // ddpeople has two handlers: onuserselect through ui.dropdown, and onchange, which takes
        // no argument.
        UnityEventTools.AddVoidPersistentListener(team.ddpeople.onValueChanged, team.onchange);
        // Option order fixes the mode indices 0 to 5; reordering changes what a stored index
        // means.
        team.ddmode = ui.dropdown(team.gameObject, "ddmode", team.refresh, "Pourcentage", "Forfait", "Cachet", "Bénévole", "Groupé avec cachet précédent", "Pourcentage après 100% droits d'auteur");
        team.ifvalue = ui.input(team.gameObject, "ifvalue");
        UnityEventTools.AddVoidPersistentListener(team.ifvalue.onEndEdit, team.onchange);
        team.ddfunction = ui.dropdown(team.gameObject, "ddfunction", team.onchange);
        team.tgok = ui.toggle(team.gameObject, "tgok", "Confirmé", team.onchange);
        ui.button(team.gameObject, "deleteteam", "Supprimer", team.ondelete);
        sp.tlist.itemmodel = team.gameObject;

        sp.sendsmstoteambutton = ui.button(p, "sendsmstoteambutton", "SMS à l'équipe", sp.sendsmstoteam).gameObject;
        sp.okbutton = ui.button(p, "showpropsok", "OK", sp.onok, false).gameObject;
        ui.button(p, "showpropscancel", "Annuler", sp.oncancel);
        // Inactive until SMS sending shows it.
        sp.waitsendsmspanel = ui.obj("waitsendsmspanel", p, false);
        ui.text(sp.waitsendsmspanel, "waitsendsmstext", "Envoi des SMS en cours...");

        // The picker is a child of the canvas, not of the form, so hiding the form does not hide
        // it; it starts inactive.
        var dtp = ui.add<dtpicker>("dtpicker", canvas.gameObject, false);
        dtp.arrange = ui.obj("arrange", dtp.gameObject);
        dtp.cal = ui.add<Calendar>("cal", dtp.arrange);
        dtp.t24 = ui.add<Time24>("t24", dtp.arrange);
        dtp.style = new UIWidgets.Styles.Style();
        // cal is set, so a day button writes the calendar's date instead of toggling a selection.
        daygrid g = dayface(dtp.cal.gameObject);
        g.cal = dtp.cal;
        g.t24 = dtp.t24;
        // The time field sits under Time24; daygrid writes it on enable and parses it on end of
        // edit.
        g.time = ui.input(dtp.t24.gameObject, "time");
        UnityEventTools.AddVoidPersistentListener(g.time.onEndEdit, g.ontime);
        ui.button(dtp.gameObject, "dtpickerok", "OK", dtp.onok);
        ui.button(dtp.gameObject, "dtpickercancel", "Annuler", dtp.okcancel);
        sp.dtpicker = dtp;
        return sp;
    }

    // A container that lays its rows out one under the other; the code does not position them.
    static GameObject rows(GameObject parent, string name)
    {
        GameObject go = ui.obj(name, parent);
        go.AddComponent<VerticalLayoutGroup>();
        return go;
    }

    // The face of a calendar asset on `go`: the month with its arrows and a button per day.
    static daygrid dayface(GameObject go)
    {
        var g = go.AddComponent<daygrid>();
        ui.button(go, "prevmonth", "<", g.onprev);
        g.month = ui.text(go, "month");
        ui.button(go, "nextmonth", ">", g.onnext);
        // 31 covers the longest month; Update hides the buttons past the shown month's last day.
        g.days = new Text[31];
        for (int i = 0; i < 31; i++)
        {
            // The button passes its day number, 1 to 31, to onday. The label is taken from the
            // button's first child, which must hold a Text.
            g.days[i] = ui.button(go, "day" + (i + 1), (i + 1).ToString(), g.onday, i + 1).transform.GetChild(0).GetComponent<Text>();
        }
        return g;
    }
}

// What the calendar assets draw: the month shown and one button per day. A day sets the UIWidgets
// calendar's date, or toggles that day in the Bitsplash picker's selection; `time` edits Time24.
public class daygrid : MonoBehaviour
{
    static readonly CultureInfo fr = new CultureInfo("fr-FR");
    public Calendar cal;
    public Time24 t24;
    public InputField time;
    public DatePickerSettings dps;
    public Text month;
    public Text[] days;
    DateTime shown;
    bool pleaseinit;

    void OnEnable()
    {
        // Setup waits for the next Update, so the month is re-read from the calendar or today each
        // time the grid is enabled.
        pleaseinit = true;
    }

    public void onprev()
    {
        // shown is the first of a month after setup, and AddMonths keeps it on the first.
        shown = shown.AddMonths(-1);
    }

    public void onnext()
    {
        shown = shown.AddMonths(1);
    }

    public void onday(int d)
    {
        // Buttons past the month's length are hidden, so d never exceeds the days in shown's
        // month.
        var day = new DateTime(shown.Year, shown.Month, d);
        if (cal != null)
        {
            cal.Date = day;
        }
        else
        {
            // Without a calendar, dps must be set; Toggle adds the day if absent and removes it if
            // present.
            dps.Content.Selection.Toggle(day);
        }
    }

    public void ontime()
    {
        TimeSpan t;
        // Parsed with the invariant culture, so "14:30" gives 14 h 30. Text that does not parse
        // leaves Time24 unchanged.
        if (TimeSpan.TryParse(time.text, CultureInfo.InvariantCulture, out t))
        {
            t24.Time = t;
        }
    }

    bool selected(DateTime day)
    {
        if (cal != null)
        {
            // Only the date part counts; `day` is at midnight.
            return cal.Date.Date == day;
        }
        // A linear scan over the selection, run for each day button on every frame.
        for (int i = 0; i < dps.Content.Selection.Count; i++)
        {
            if (dps.Content.Selection.GetItem(i) == day)
            {
                return true;
            }
        }
        return false;
    }

    void Update()
    {
        if (pleaseinit)
        {
            pleaseinit = false;
            // In picker mode there is no calendar date, so the grid opens on the current month.
            DateTime d = cal != null ? cal.Date : DateTime.Today;
            shown = new DateTime(d.Year, d.Month, 1);
            if (t24 != null)
            {
                // Shown as hours and minutes, so 9 h 5 becomes "09:05".
                time.text = t24.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture);
            }
        }
        // The month name comes from fr-FR, followed by the four-digit year.
        month.text = shown.ToString("MMMM yyyy", fr);
        int n = DateTime.DaysInMonth(shown.Year, shown.Month);
        for (int i = 0; i < days.Length; i++)
        {
            // The label's parent is the button. In a 28-day month, day29 to day31 are hidden.
            days[i].transform.parent.gameObject.SetActive(i < n);
            // A selected day is drawn in brackets, so the 12th reads "[12]".
            days[i].text = i < n && selected(new DateTime(shown.Year, shown.Month, i + 1)) ? "[" + (i + 1) + "]" : (i + 1).ToString();
        }
    }
}
