// Scene 2: shows and reservations.
using UnityEngine;

static partial class scenes
{
    static void showsandreservations()
    {
        Canvas canvas = ui.canvas("Canvas");
        GameObject c = canvas.gameObject;
        GameObject wait = ui.obj("waitpanel", c, false);
        ui.text(wait, "waittext", "Veuillez patienter...");
        var cloud = ui.add<pcloud>("pcloud", c);
        cloud.waitpanel = wait;
        zoom(c, canvas);
        var mr = c.AddComponent<mainresrvations>();
        mr.cloud = cloud;
        mr.dlg = dialog(c);
        mr.waitpanel = wait;
        ui.button(c, "homebutton", "Accueil", mr.onhome);
        mr.showdd = ui.dropdown(c, "showdd", mr.selectedshowchange);
        mr.filtre = ui.input(c, "filtre", mr.fillshowdd);
        mr.filtreroom = ui.input(c, "filtreroom", mr.fillshowdd);
        mr.dontshowdesuet = ui.toggle(c, "dontshowdesuet", "Masquer les spectacles passés", mr.fillshowdd);
        mr.addshowbutton = ui.button(c, "addshowbutton", "Ajouter", mr.addshow).gameObject;
        mr.editshowbutton = ui.button(c, "editshowbutton", "Modifier", mr.editshow).gameObject;
        mr.deleteshowbutton = ui.button(c, "deleteshowbutton", "Supprimer", mr.ondeleteshow).gameObject;
        mr.cloneshowbutton = ui.button(c, "cloneshowbutton", "Cloner", mr.cloneshow).gameObject;
        mr.clone2showbutton = ui.button(c, "clone2showbutton", "Cloner sur dates", mr.cloneshow2).gameObject;
        mr.datesselection = ui.obj("datesselection", c, false);
        mr.showpropsobj = ui.obj("showpropsobj", c, false);
        mr.showprops = ui.add<mainshowprops>("showprops", mr.showpropsobj);
        mr.reservationsobj = ui.obj("reservationsobj", c);
        mr.showprops.reservationsobj = mr.reservationsobj;
        reservations(c, mr.reservationsobj, mr);
    }
}
