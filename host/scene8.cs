// Scene 8: maintenance checks.
using UnityEngine;

static partial class scenes
{
    static void maintenance()
    {
        // The type dropdown has no callback, so choosing a check only changes its value; the check
        // starts through doit. The stop button is created with the false flag.
        GameObject c = ui.canvas("Canvas").gameObject;
        var t = c.AddComponent<tools>();
        t.cloud = ui.add<pcloud>("pcloud", c);
        ui.text(c, "typelabel", "Vérification");
        t.type = ui.tmpdropdown(c, "type", null, "Intégrité du journal des transactions", "Doublons de réservations", "Références aux tarifs", "Doublons de spectacles");
        t.doitbutton = ui.button(c, "doitbutton", "Lancer", t.doit).gameObject;
        t.stopbutton = ui.button(c, "stopbutton", "Arrêter", t.stop, false).gameObject;
        t.results = ui.tmpinput(c, "results");
        ui.button(c, "backbutton", "Retour", t.onback);
    }
}
