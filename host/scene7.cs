// Scene 7: reports.
using UnityEngine;

static partial class scenes
{
    static void reports()
    {
        // stats2 here sits on the canvas itself with its own pcloud. The report type dropdown and
        // all four filters call refresh, and results are shown in a TMP input.
        GameObject c = ui.canvas("Canvas").gameObject;
        var s = c.AddComponent<stats2>();
        s.cloud = ui.add<pcloud>("pcloud", c);
        ui.text(c, "typelabel", "Rapport");
        s.type = ui.tmpdropdown(c, "type", s.refresh, "Aucun", "Billets et TVA par spectacle", "Moyens de paiement par spectacle", "Journal des transactions", "Équipiers par spectacle", "Places et partage (sans moyennes)", "Places et partage", "Recettes par jour");
        ui.text(c, "showfilterlabel", "Spectacle");
        s.showfilter = ui.input(c, "showfilter", s.refresh);
        ui.text(c, "roomfilterlabel", "Salle");
        s.roomfilter = ui.input(c, "roomfilter", s.refresh);
        ui.text(c, "startdatefilterlabel", "Du");
        s.startdatefilter = ui.input(c, "startdatefilter", s.refresh);
        ui.text(c, "enddatefilterlabel", "Au");
        s.enddatefilter = ui.input(c, "enddatefilter", s.refresh);
        s.results = ui.tmpinput(c, "results");
        s.suivicaisse = ui.obj("suivicaisse", c, false);
        // The validate button has a null callback and, like suivicaisse, is created with the false
        // flag.
        s.validatecaisse = ui.button(c, "validatecaisse", "Valider la caisse", null, false).gameObject;
        ui.button(c, "backbutton", "Retour", s.onback);
    }
}
