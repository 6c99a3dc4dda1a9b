// Scene 11: companies.
using UnityEngine;

static partial class scenes
{
    static void companies()
    {
        Canvas canvas = ui.canvas("Canvas");
        GameObject c = canvas.gameObject;
        var cloud = ui.add<pcloud>("pcloud", c);
        var m = ui.add<maincompagnies>("maincompagnies", c);
        m.cloud = cloud;
        // Empty sprites carrying only a name and no texture.
        m.uparrow = new Sprite { name = "uparrow" };
        m.downarrow = new Sprite { name = "downarrow" };

        GameObject list = ui.obj("compagnies", c);
        m.compagnies = list;
        ui.text(list, "title", "Compagnies");
        ui.button(list, "backbutton", "Retour", m.onback);
        ui.button(list, "addbutton", "Ajouter", m.add);
        // The sort arrow is an image child of the sort button, not the button's own Image.
        m.sortname = ui.image(ui.button(list, "sortonname", "Nom", m.sortonname).gameObject, "sortname");
        m.sortresponsable = ui.image(ui.button(list, "sortonresponsable", "Responsable", m.sortonresponsable).gameObject, "sortresponsable");
        GameObject content = ui.obj("content", list);
        m.itemsparent = content;
        // contentrc is the RectTransform of the same object as itemsparent.
        m.contentrc = (RectTransform)content.transform;

        // The row model is an inactive child of the list, beside content, so it is never one of
        // the rows.
        GameObject row = ui.obj("compagnierow", list, false);
        var r = row.AddComponent<compagnielistref>();
        r.mc = m;
        // This `name` is compagnielistref's own field and hides Object.name; the row object stays
        // named "compagnierow".
        r.name = ui.tmptext(row, "name");
        r.responsable = ui.tmptext(row, "responsable");
        r.infos = ui.tmptext(row, "infos");
        ui.button(row, "editbutton", "Modifier", r.onedit);
        ui.button(row, "clonebutton", "Cloner", r.onclone);
        ui.button(row, "deletebutton", "Supprimer", r.ondelete);
        m.itemmodel = row;

        // The properties panel is an inactive sibling of the list, under the canvas.
        GameObject prop = ui.obj("compagnieprop", c, false);
        var p = prop.AddComponent<compagnieprops>();
        m.compagnieprop = prop;
        p.compagnieprop = prop;
        p.compagnies = list;
        p.cloud = cloud;
        // GetComponent gives null if the canvas carries no CanvasScaler.
        p.cs = canvas.GetComponent<UnityEngine.UI.CanvasScaler>();
        GameObject props = ui.obj("props", prop);
        p.propsobj = props;
        ui.text(props, "namelabel", "Nom");
        // As on the row, `name` is compagnieprops' own field, hiding Object.name.
        p.name = ui.input(props, "name");
        ui.text(props, "responsablelabel", "Responsable");
        p.responsable = ui.input(props, "responsable");
        ui.text(props, "emaillabel", "E-mail");
        p.email = ui.input(props, "email");
        ui.text(props, "phonelabel", "Téléphone");
        p.phone = ui.input(props, "phone");
        ui.text(props, "postaladdrlabel", "Adresse");
        p.postaladdr = ui.input(props, "postaladdr");
        ui.text(props, "villelabel", "Ville");
        p.ville = ui.input(props, "ville");
        ui.text(props, "cplabel", "Code postal");
        p.cp = ui.input(props, "cp");
        ui.text(props, "payslabel", "Pays");
        p.pays = ui.input(props, "pays");
        p.okbutton = ui.button(prop, "okbutton", "OK", p.onok, false).gameObject;
        ui.button(prop, "cancelbutton", "Annuler", p.oncancel);

        // One dlgbox is shared by the list and the properties panel.
        m.dlg = dialog(c);
        p.dlg = m.dlg;
        p.tz = zoom(c, canvas);
    }
}
