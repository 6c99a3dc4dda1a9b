// Scene 3: users.
using UnityEngine;

static partial class scenes
{
    static void users()
    {
        // The users scene is built under one canvas in three parts: the visible list with its sort
        // buttons and content area, a row created with the false flag, and a property panel also
        // created with it. One pcloud and one dialog are shared by mainpeople and userprops.
        Canvas canvas = ui.canvas("Canvas");
        GameObject c = canvas.gameObject;
        var cloud = ui.add<pcloud>("pcloud", c);
        var m = ui.add<mainpeople>("mainpeople", c);
        m.cloud = cloud;
        // These sprites are only named objects; no texture or rectangle is given to them here.
        m.uparrow = new Sprite { name = "uparrow" };
        m.downarrow = new Sprite { name = "downarrow" };

        GameObject list = ui.obj("users", c);
        m.users = list;
        ui.text(list, "title", "Utilisateurs");
        ui.button(list, "backbutton", "Retour", m.onback);
        ui.button(list, "addbutton", "Ajouter", m.add);
        // Each sort button gets an image child on the button's own game object, and mainpeople
        // keeps that image rather than the button.
        m.sortfirstname = ui.image(ui.button(list, "sortonfirstname", "Prénom", m.sortonfirstname).gameObject, "sortfirstname");
        m.sortlastname = ui.image(ui.button(list, "sortonlastname", "Nom", m.sortonlastname).gameObject, "sortlastname");
        GameObject content = ui.obj("content", list);
        m.itemsparent = content;
        // content serves mainpeople twice: as the parent for list items and, through the cast, as
        // its RectTransform; the cast throws if the transform is not a RectTransform.
        m.contentrc = (RectTransform)content.transform;

        // The row gets the same false flag that the planning scene's day cell comment describes as
        // starting inactive, and it is kept as mainpeople.itemmodel.
        GameObject row = ui.obj("userrow", list, false);
        var r = row.AddComponent<userlistref>();
        // Each row's edit, clone and delete handlers reach back to mainpeople through mp.
        r.mp = m;
        r.firstname = ui.tmptext(row, "firstname");
        r.lastname = ui.tmptext(row, "lastname");
        r.infos = ui.tmptext(row, "infos");
        ui.button(row, "editbutton", "Modifier", r.onedit);
        ui.button(row, "clonebutton", "Cloner", r.onclone);
        ui.button(row, "deletebutton", "Supprimer", r.ondelete);
        m.itemmodel = row;

        // The property panel is a child of the canvas, not of the list, and keeps its own
        // reference back to the list in p.users.
        GameObject prop = ui.obj("userprop", c, false);
        var p = prop.AddComponent<userprops>();
        m.userprop = prop;
        p.userprop = prop;
        p.users = list;
        p.cloud = cloud;
        // GetComponent gives null if ui.canvas put no CanvasScaler on the canvas.
        p.cs = canvas.GetComponent<UnityEngine.UI.CanvasScaler>();
        GameObject props = ui.obj("props", prop);
        p.propsobj = props;
        ui.text(props, "firstnamelabel", "Prénom");
        p.firstname = ui.input(props, "firstname");
        ui.text(props, "lastnamelabel", "Nom");
        p.lastname = ui.input(props, "lastname");
        ui.text(props, "emaillabel", "E-mail");
        p.email = ui.input(props, "email");
        ui.text(props, "phonelabel", "Téléphone");
        p.phone = ui.input(props, "phone");
        ui.text(props, "postaladdrlabel", "Adresse");
        p.postaladdr = ui.input(props, "postaladdr");
        ui.text(props, "pwlabel", "Mot de passe");
        p.pw = ui.input(props, "pw");
        p.status = ui.add<status>("status", prop);
        // Each right's index becomes its toggle name, so "Statistiques" at index 7 becomes toggle
        // "status7"; reordering this array changes the name that goes with each right.
        string[] rights =
        {
            "Tous les droits", "Réservations : encaissement", "Réservations : gestion",
            "Réservations : ajout et modification", "Réservations : remboursement",
            "Spectacles : ajout et modification", "Spectacles : suppression", "Statistiques", "Rapports",
            "Comédien", "Régisseur", "Auteur", "Metteur en scène"
        };
        for (int i = 0; i < rights.Length; i++)
        {
            ui.toggle(p.status.gameObject, "status" + i, rights[i]);
        }
        p.sendinvitationsmsbutton = ui.button(prop, "sendinvitationsmsbutton", "Envoyer l'invitation par SMS", p.sendsmsinvitation, false).gameObject;
        p.okbutton = ui.button(prop, "okbutton", "OK", p.onok, false).gameObject;
        ui.button(prop, "cancelbutton", "Annuler", p.oncancel);

        // The same dialog object is handed to both components.
        m.dlg = dialog(c);
        p.dlg = m.dlg;
        p.tz = zoom(c, canvas);
    }
}
