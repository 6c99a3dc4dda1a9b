// Scene 6: statistics board.
using AwesomeCharts;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class scenes
{
    static void statistics()
    {
        // mainstatsnewv2 sits on the canvas itself, and stats2 is added as a child; both hold the
        // same pcloud. After them come the top bar, totals, charts, last reservations, the panels
        // created with the false flag, and the models.
        GameObject c = ui.canvas("Canvas").gameObject;
        var ms = c.AddComponent<mainstatsnewv2>();
        ms.cloud = ui.add<pcloud>("pcloud", c);
        var s2 = ui.add<stats2>("stats2", c);
        s2.cloud = ms.cloud;
        ms.stat2 = s2;
        // The AudioSource is added as its own child named "AS", not on the canvas.
        ms.AS = ui.add<AudioSource>("AS", c);

        GameObject top = ui.obj("top", c);
        ui.button(top, "back", "Retour", ms.onback);
        ui.button(top, "refresh", "Rafraîchir", ms.plesedorefresh);
        ms.curdt = ui.tmptext(top, "curdt");
        ms.predefdd = ui.tmpdropdown(top, "predefdd", ms.onpredef, "-8 j / +15 j", "Cette semaine", "Aujourd'hui et demain",
            "-8 j / +15 j", "Semaine prochaine", "31 jours", "27/06/2024 - 22/07/2024");
        // The owners dropdown is built and then hidden with SetActive(false), so screen.show skips
        // it until something activates it again.
        ms.ddownerslist = ui.dropdown(top, "ddownerslist", ms.onddownerchange).gameObject;
        ms.ddownerslist.SetActive(false);
        ui.text(top, "showfilterlabel", "Spectacle");
        // Each of the four filters goes through filter(), so ending an edit in any of them calls
        // plesedorefresh.
        ms.showfilter = filter(top, "showfilter", ms);
        ui.text(top, "roomfilterlabel", "Salle");
        ms.roomfilter = filter(top, "roomfilter", ms);
        ui.text(top, "startdatefilterlabel", "Du");
        ms.startdatefilter = filter(top, "startdatefilter", ms);
        ui.text(top, "enddatefilterlabel", "Au");
        ms.enddatefilter = filter(top, "enddatefilter", ms);

        ms.content = ui.obj("content", c);

        GameObject t = ui.obj("totals", c);
        // Each totals field receives the value text that labelled returns, not its label.
        var totals = t.AddComponent<refstatline>();
        totals.shownresa = labelled(t, "shownresa", "Réservées");
        totals.shownprinted = labelled(t, "shownprinted", "Imprimées");
        totals.showamount = labelled(t, "showamount", "Montant");
        totals.showamountprinted = labelled(t, "showamountprinted", "Montant imprimé");
        totals.shownresalast24h = labelled(t, "shownresalast24h", "Dernières 24 h");
        totals.shownresalast7d = labelled(t, "shownresalast7d", "7 derniers jours");
        totals.shownresatoday = labelled(t, "shownresatoday", "Aujourd'hui");
        totals.shownresayesterday = labelled(t, "shownresayesterday", "Hier");
        totals.dirtycounttxt = ui.tmptext(t, "dirtycounttxt");
        ms.totals = totals;
        ms.maininfos = ui.tmptext(c, "maininfos");
        ms.bigbigtotaltxt = ui.tmptext(c, "bigbigtotaltxt");
        ms.gatewaysstats = ui.tmptext(c, "gatewaysstats");

        ms.lc = ui.add<LineChart>("lc", c);
        // The data sets are added in this order, so index 0 is the previous week and index 1 is
        // this week; screen.show prints each one by its title.
        ms.lc.GetChartData().DataSets.Add(new LineDataSet { Title = "semaine précédente" });
        ms.lc.GetChartData().DataSets.Add(new LineDataSet { Title = "cette semaine" });
        var bc = ui.add<BarChart>("barchart", c);
        // The formatter component only gets a link to the bar chart; it is not stored on ms.
        ui.add<CustomAxisValueFormatterExample>("barchartformatter", c).barChart = bc;

        ms.lastreservesobj = ui.obj("lastreservesobj", c);
        ui.tmptext(ms.lastreservesobj, "lastreserveslabel", "Dernières réservations");
        ms.lastrcontent = ui.obj("lastrcontent", ms.lastreservesobj);
        // modellastr is a hidden model inside lastreservesobj, next to the lastrcontent container.
        ms.modellastr = ui.obj("modellastr", ms.lastreservesobj, false);
        ui.tmptext(ms.modellastr, "lastrtext");

        // Both waiting panels are created with the false flag and hold only a fixed text.
        ms.waitpanel = ui.obj("waitpanel", c, false);
        ui.text(ms.waitpanel, "waittext", "Veuillez patienter...");
        ms.waitsendsmspanel = ui.obj("waitsendsmspanel", c, false);
        ui.text(ms.waitsendsmspanel, "waitsendsmstext", "Envoi en cours...");

        ms.selectstat = ui.obj("selectstat", c, false);
        ui.tmptext(ms.selectstat, "selectstatlabel", "Choisir un modèle de suivi");
        ms.selectstatshowinfos = ui.tmptext(ms.selectstat, "selectstatshowinfos");
        // pos tells each refstatmodel which model its toggle stands for: 0 for the contract model
        // and 1 for the quotes and availability model.
        statmodel(ms.selectstat, "refstatmodel0", "Modèle contrat", 0, ms);
        statmodel(ms.selectstat, "refstatmodel1", "Modèle devis et dispos", 1, ms);
        ui.button(ms.selectstat, "closeselectstat", "Fermer", ms.oncloseselectstatmodel);

        ms.editstat = ui.obj("editstat", c, false);
        ms.editstatshowinfos = ui.tmptext(ms.editstat, "editstatshowinfos");
        ms.statcontent = ui.obj("statcontent", ms.editstat);
        ui.tmptext(ms.statcontent, "statheader", "Suivi");
        ui.button(ms.editstat, "closeeditstat", "Fermer", ms.oncloseeditstat);

        ms.sendcheck = ui.obj("sendcheck", c, false);
        ui.tmptext(ms.sendcheck, "sendchecklabel", "Message à envoyer à");
        ms.tobesentto = ui.tmptext(ms.sendcheck, "tobesentto");
        // The message to send is editable in a TMP input, and tobesentto shows its recipient.
        ms.tobesent = ui.tmpinput(ms.sendcheck, "tobesent");
        ui.button(ms.sendcheck, "send", "Envoyer", ms.onsend);
        ui.button(ms.sendcheck, "cancelsend", "Annuler", ms.oncancelsend);

        // The models holder is created without the false flag, but each model inside it is.
        GameObject models = ui.obj("models", c);
        ms.linemodel = linemodel(models);
        ms.showitemmodel = showitemmodel(models, ms);
        ms.statlinemodel = statlinemodel(models, ms);
        ms.statlinemodel2 = statlinemodel2(models, ms);
    }

    // A text with its label in front of it.
    static TMP_Text labelled(GameObject parent, string name, string label)
    {
        // For name "shownresa" this makes row "shownresarow", label "shownresalabel" and value
        // "shownresa"; only the value text is returned.
        GameObject row = ui.obj(name + "row", parent);
        ui.tmptext(row, name + "label", label);
        return ui.tmptext(row, name);
    }

    static InputField filter(GameObject parent, string name, mainstatsnewv2 ms)
    {
        InputField f = ui.input(parent, name);
        // A void persistent listener drops the string that onEndEdit passes, so plesedorefresh is
        // called with no argument.
        UnityEventTools.AddVoidPersistentListener(f.onEndEdit, ms.plesedorefresh);
        return f;
    }

    static void statmodel(GameObject parent, string name, string label, int pos, mainstatsnewv2 ms)
    {
        var m = ui.add<refstatmodel>(name, parent);
        m.pos = pos;
        m.ms = ms;
        // The toggle's change handler lives on refstatmodel, which knows its own pos and ms.
        m.tog = ui.toggle(m.gameObject, "tog", label, m.ontogglechange);
    }

    // A day row: the date on a tinted background, the day's totals and the tile container.
    static GameObject linemodel(GameObject parent)
    {
        var olr = ui.add<onelineref>("linemodel", parent, false);
        GameObject go = olr.gameObject;
        // The date text is placed on the datebg image's object, so the image sits behind the date.
        olr.date = ui.tmptext(ui.image(go, "datebg").gameObject, "date");
        olr.dayamount = labelled(go, "dayamount", "Montant");
        olr.dayplaces = labelled(go, "dayplaces", "Places : €/place : €/spectacle");
        olr.dayrepas = labelled(go, "dayrepas", "Repas");
        olr.dayboisson = labelled(go, "dayboisson", "Boissons");
        olr.content = ui.obj("daycontent", go);
        // daycontent is given a fixed size of 1000 by 180 through sizeDelta.
        olr.content.GetComponent<RectTransform>().sizeDelta = new Vector2(1000, 180);
        return go;
    }

    // A show tile: name (opens the show), room, hour, fill texts, amounts and the 16 status lights.
    static GameObject showitemmodel(GameObject parent, mainstatsnewv2 ms)
    {
        var osir = ui.add<oneshowitemref>("showitemmodel", parent, false);
        GameObject go = osir.gameObject;
        // The image keeps Unity's default white colour, so screen.show, which skips white images,
        // prints no colour line for the tile.
        go.AddComponent<Image>();
        osir.ms = ms;
        // The open button has an empty label; the showname text added under it becomes its label
        // in screen.show, because labels are collected from child texts.
        Button open = ui.button(go, "openshow", "", osir.openshow);
        osir.showname = ui.tmptext(open.gameObject, "showname");
        osir.room = ui.tmptext(go, "room");
        osir.hour = ui.tmptext(go, "hour");
        osir.places = labelled(go, "places", "Places");
        osir.repas = labelled(go, "repas", "Repas");
        osir.boissons = labelled(go, "boissons", "Boissons");
        osir.amount = labelled(go, "amount", "Montant");
        osir.averageamount = labelled(go, "averageamount", "Moyenne");
        osir.status = ui.obj("status", go);
        ui.button(osir.status, "editstatus", "Suivi", osir.oneditstat);
        // The 16 lights are named statimg0 to statimg15 and start grey; because grey is not white,
        // screen.show prints each one as a colour line.
        osir.statimgs = new Image[16];
        for (int i = 0; i < 16; i++)
        {
            osir.statimgs[i] = ui.image(osir.status, "statimg" + i);
            osir.statimgs[i].color = Color.grey;
        }
        return go;
    }

    static GameObject statlinemodel(GameObject parent, mainstatsnewv2 ms)
    {
        var rsi = ui.add<refstatitem>("statlinemodel", parent, false);
        GameObject go = rsi.gameObject;
        go.AddComponent<Image>();
        rsi.ms = ms;
        rsi.title = ui.tmptext(go, "title");
        rsi.stat = ui.toggle(go, "stat", "Fait", rsi.ontoggle);
        rsi.histo = ui.tmptext(go, "histo");
        // The do-it button is created with the false flag and an empty label; its text comes from
        // the doitbuttontext child.
        Button b = ui.button(go, "doitbutton", "", rsi.ondoit, false);
        rsi.doitbutton = b.gameObject;
        rsi.doitbuttontext = ui.tmptext(b.gameObject, "doitbuttontext");
        return go;
    }

    static GameObject statlinemodel2(GameObject parent, mainstatsnewv2 ms)
    {
        var rsi2 = ui.add<refstatitem2>("statlinemodel2", parent, false);
        GameObject go = rsi2.gameObject;
        go.AddComponent<Image>();
        rsi2.ms = ms;
        rsi2.title = ui.tmptext(go, "title2");
        rsi2.stat = ui.toggle(go, "stat2", "Fait", rsi2.ontoggle);
        // Unlike statlinemodel, refstatitem2 keeps the Button itself rather than its game object.
        rsi2.doit = ui.button(go, "doit", "", rsi2.ondoit, false);
        rsi2.doittxt = ui.tmptext(rsi2.doit.gameObject, "doittxt");
        return go;
    }
}
