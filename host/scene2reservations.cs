// Scene 2, reservations part: reservelist and its row models, reserveprops with reserveitemslist,
// printandpay with its ticket and payment-method models and its printticket.
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

static partial class scenes
{
    // `canvas` is the scene's canvas, `reservationsobj` the panel mainresrvations shows and hides,
    // `tz` the scene's thezoom; mr.cloud and mr.dlg are set. Sets mr.RL and mr.printandpay.
    static void reservations(GameObject canvas, GameObject reservationsobj, mainresrvations mr, thezoom tz)
    {
        // The list starts inactive under reservationsobj.
        var rl = ui.add<reservelist>("reservelist", reservationsobj, false);
        mr.RL = rl;
        rl.cloud = mr.cloud;
        rl.dlg = mr.dlg;
        reservelistpanel(rl, reservationsobj);
        // The form and the print-and-pay panel come after the list; printandpaypanel needs rl.
        rl.reserveprop = reservepropspanel(canvas, reservationsobj, mr, tz);
        rl.pap = printandpaypanel(reservationsobj, mr, rl);
        // mr.printandpay holds the panel's GameObject, not the component.
        mr.printandpay = rl.pap.gameObject;
    }

    // The list's object is hidden until a show's reservations are loaded; the rows are published
    // before it is shown, so `itemsparent` sits beside it, not inside.
    static void reservelistpanel(reservelist rl, GameObject reservationsobj)
    {
        GameObject g = rl.gameObject;
        GameObject header = ui.obj("header", g);
        rl.sortfirstname = ui.button(header, "sortfirstname", "Prénom", rl.sortonfirstname).GetComponent<Image>();
        rl.sortlastname = ui.button(header, "sortlastname", "Nom", rl.sortonlastname).GetComponent<Image>();
        // Unlike the companies and users lists, the arrow here is each sort button's own Image.
        rl.sortnpl = ui.button(header, "sortnpl", "Places", rl.sortonplaces).GetComponent<Image>();
        // Empty sprites carrying only a name and no texture.
        rl.uparrow = new Sprite { name = "uparrow" };
        rl.downarrow = new Sprite { name = "downarrow" };
        ui.text(header, "searchlabel", "Rechercher");
        rl.search = ui.input(header, "search", rl.searchchanges);
        // Built with no handler; the persistent listener below calls onaddreserve(false) on each
        // click.
        rl.addbutton = ui.button(header, "addreservebutton", "Ajouter une réservation").gameObject;
        UnityEventTools.AddBoolPersistentListener(rl.addbutton.GetComponent<Button>().onClick, rl.onaddreserve, false);
        rl.stats = ui.tmptext(g, "stats");
        rl.itemsparent = rows(reservationsobj, "itemsparent");
        rl.contentrc = (RectTransform)rl.itemsparent.transform;
        // Two row models built the same way, both inactive children of the list.
        rl.itemmodel = reserverow(g, "itemmodel", rl);
        rl.itemmodelsmall = reserverow(g, "itemmodelsmall", rl);
    }

    // One reservation row: itemrefs on its root, the texts, the fill indicators and the buttons.
    static GameObject reserverow(GameObject parent, string name, reservelist rl)
    {
        var ir = ui.add<itemrefs>(name, parent, false);
        GameObject g = ir.gameObject;
        ir.rl = rl;
        ir.firstname = ui.tmptext(g, "firstname");
        ir.lastname = ui.tmptext(g, "lastname");
        ir.place = ui.tmptext(g, "place");
        // The printed indicator keeps the image's default colour; the other two are tinted below.
        ir.printedindicator = ui.image(g, "printedindicator");
        // The three-argument Color is opaque (alpha 1): green here, red-orange for refunded.
        ir.scannedindicator = indicator(g, "scannedindicator", new Color(0.2f, 0.7f, 0.2f));
        ir.refundedindicator = indicator(g, "refundedindicator", new Color(0.9f, 0.3f, 0.2f));
        ir.printandpaybutton = ui.button(g, "printandpaybutton", "Imprimer/Encaisser", ir.onprint).gameObject;
        ir.editbutton = ui.button(g, "editbutton", "Modifier", ir.onedit).gameObject;
        ir.deletebutton = ui.button(g, "deletebutton", "Supprimer", ir.ondelete).gameObject;
        ir.refundbutton = ui.button(g, "refundbutton", "Rembourser", ir.onrefund).gameObject;
        return g;
    }

    static Image indicator(GameObject parent, string name, Color color)
    {
        Image i = ui.image(parent, name);
        i.color = color;
        return i;
    }

    // The reservation form on the `reserveprop` object, inactive until the code opens it.
    static GameObject reservepropspanel(GameObject canvas, GameObject reservationsobj, mainresrvations mr, thezoom tz)
    {
        var rp = ui.add<reserveprops>("reserveprop", reservationsobj, false);
        GameObject g = rp.gameObject;
        rp.cloud = mr.cloud;
        rp.cs = canvas.GetComponent<CanvasScaler>();
        rp.tz = tz;
        ui.text(g, "reservetitle", "Réservation");
        // Only the first-name and phone labels keep their RectTransforms; all four inputs do.
        rp.rtfirstnametxt = (RectTransform)ui.text(g, "firstnamelabel", "Prénom").transform;
        rp.firstname = ui.input(g, "firstname");
        rp.rtfirstname = (RectTransform)rp.firstname.transform;
        ui.text(g, "lastnamelabel", "Nom");
        rp.lastname = ui.input(g, "lastname");
        rp.rtname = (RectTransform)rp.lastname.transform;
        ui.text(g, "emaillabel", "E-mail");
        rp.email = ui.input(g, "email");
        rp.rtemail = (RectTransform)rp.email.transform;
        rp.rtphonetxt = (RectTransform)ui.text(g, "phonelabel", "Téléphone").transform;
        rp.phone = ui.input(g, "phone");
        rp.rtphone = (RectTransform)rp.phone.transform;
        ui.text(g, "commentlabel", "Commentaire");
        rp.comment = ui.input(g, "comment");
        // Built with no options; picking one calls rp.moveres.
        rp.showdd = ui.tmpdropdown(g, "moveshowdd", rp.moveres);

        // Created active inside the form; rp.container is this same object.
        var ril = ui.add<reserveitemslist>("reserveitemslist", g);
        ril.mr = mr;
        ril.cloud = mr.cloud;
        rp.ril = ril;
        rp.container = ril.gameObject;
        ril.parentitem = rows(ril.gameObject, "reserveitems");
        // The count-row model is an inactive sibling of the reserveitems container.
        ril.itemmodel = countrow(ril.gameObject);
        // Inactive until the form is opened on a printed reservation.
        rp.masklist = ui.obj("masklist", g, false);
        ui.text(rp.masklist, "masktext", "Réservation imprimée : lecture seule");

        rp.totalinfos = ui.tmptext(g, "totalinfos");
        rp.okbutton = ui.button(g, "reserveok", "OK", rp.onok).gameObject;
        rp.printbutton = ui.button(g, "reserveokprint", "OK + imprimer", rp.onokprintandpay).gameObject;
        ui.button(g, "reservecancel", "Annuler", rp.oncancel);
        return g;
    }

    // One tariff row of the form: reseveitemref on its root, the count field and its +/- buttons.
    static GameObject countrow(GameObject parent)
    {
        var r = ui.add<reseveitemref>("countrow", parent, false);
        GameObject g = r.gameObject;
        // The root's own Image, kept as `background`.
        r.background = g.AddComponent<Image>();
        // This `name` is reseveitemref's own field and hides Object.name.
        r.name = ui.tmptext(g, "name");
        ui.button(g, "dec", "-", r.ondec);
        r.ifnumber = ui.input(g, "ifnumber", r.onnumberchange);
        ui.button(g, "inc", "+", r.oninc);
        r.total = ui.tmptext(g, "total");
        return g;
    }

    // The print-and-pay panel, inactive until a row's print or refund button opens it.
    static printandpay printandpaypanel(GameObject reservationsobj, mainresrvations mr, reservelist rl)
    {
        var pap = ui.add<printandpay>("printandpay", reservationsobj, false);
        GameObject g = pap.gameObject;
        pap.cloud = mr.cloud;
        pap.dlg = mr.dlg;
        pap.RL = rl;
        pap.title = ui.text(g, "title", "Impression et encaissement").gameObject;
        pap.titlerefund = ui.text(g, "titlerefund", "Remboursement").gameObject;
        pap.subtitle = ui.tmptext(g, "subtitle");
        pap.comment = ui.tmptext(g, "comment");
        pap.editresa = ui.button(g, "editresa", "Modifier la réservation", pap.oneditresa).gameObject;
        ui.button(g, "selall", "Tout", pap.selall);
        ui.button(g, "selnot", "Rien", pap.selnot);

        pap.parent = ui.obj("tickets", g);
        // Here the model sits inside its container, tickets, and relies on being inactive to stay
        // out of view.
        pap.model = ticketrow(pap.parent);
        pap.parentpm = ui.obj("paymethods", g);
        // Like the ticket model, the payment-method model is an inactive child of its container.
        pap.modelpm = paymethodrow(pap.parentpm, pap);

        pap.txttobepayd = ui.obj("txttobepayd", g);
        pap.tobepaydtext = ui.tmptext(pap.txttobepayd, "tobepaydtext");
        pap.tobepaid = ui.tmpinput(pap.txttobepayd, "tobepaid");
        pap.txttoberefund = ui.obj("txttoberefund", g);
        pap.toberefundtext = ui.tmptext(pap.txttoberefund, "toberefundtext");
        pap.toberefund = ui.tmpinput(pap.txttoberefund, "toberefund");
        ui.tmptext(g, "totalpmlabel", "Total des paiements :");
        pap.totalpmif = ui.tmpinput(g, "totalpmif");
        ui.tmptext(g, "restelabel", "Reste :");
        pap.resteif = ui.tmpinput(g, "resteif");
        ui.tmptext(g, "alreadypaidlabel", "Déjà payé :");
        pap.alreadypaid = ui.tmpinput(g, "alreadypaid");
        pap.paymenthistorictxt = ui.tmptext(g, "paymenthistorictxt");

        pap.scanned = ui.toggle(g, "scanned", "scanné").gameObject;
        pap.printandpaybutton = ui.button(g, "printandpaybutton", "Encaisser et imprimer", pap.onprintandpay).gameObject;
        // Both fields hold the same button object; showing or hiding one shows or hides the other.
        pap.payandprintbutton = pap.printandpaybutton;
        pap.reprintbutton = ui.button(g, "reprintbutton", "Réimprimer", pap.onreprint).gameObject;
        pap.refundbutton = ui.button(g, "refundbutton", "Rembourser", pap.onrefund).gameObject;
        ui.button(g, "closebutton", "Fermer", pap.onclose);

        // A separate printticket on its own child of this panel, with only the test button set.
        var pt = ui.add<printticket>("printticket", g);
        pt.testprintbutton = ui.button(pt.gameObject, "testprintbutton", "Test impression", pt.ontestprint).gameObject;
        pap.pt = pt;
        return pap;
    }

    // The ticket model, an inactive child of `parent`: ticketref on its root.
    static GameObject ticketrow(GameObject parent)
    {
        var t = ui.add<ticketref>("ticket", parent, false);
        GameObject g = t.gameObject;
        t.background = g.AddComponent<Image>();
        t.selected = ui.toggle(g, "selected", "à imprimer");
        t.selectedafterprint = ui.toggle(g, "selectedafterprint", "choisi");
        t.num = ui.tmptext(g, "num");
        t.infos = ui.tmptext(g, "infos");
        t.ticketserialnumber = ui.tmptext(g, "ticketserialnumber");
        t.printedtxt = ui.tmptext(g, "printedtxt", "imprimé").gameObject;
        t.refundedtxt = ui.tmptext(g, "refundedtxt", "remboursé").gameObject;
        t.scannedtxt = ui.tmptext(g, "scannedtxt", "scanné").gameObject;
        return g;
    }

    // The payment-method model, an inactive child of `parent`: paymethodref on its root.
    static GameObject paymethodrow(GameObject parent, printandpay pap)
    {
        var p = ui.add<paymethodref>("paymethod", parent, false);
        GameObject g = p.gameObject;
        p.pap = pap;
        p.background = g.AddComponent<Image>();
        p.title = ui.tmptext(g, "title");
        p.amount = ui.tmpinput(g, "amount");
        p.eurotxt = ui.tmptext(g, "eurotxt", "€");
        ui.button(g, "allbutton", "Tout", p.onall);
        p.plusbutton = ui.button(g, "plusbutton", "+", p.onadd, false).gameObject;
        ui.button(g, "zerobutton", "0", p.on0);
        return g;
    }
}
