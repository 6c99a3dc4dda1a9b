// Scene 1: main menu, with the printer setup panel and its printticket.
using UnityEngine;

static partial class scenes
{
    static void menu()
    {
        GameObject c = ui.canvas("Canvas").gameObject;
        var m = c.AddComponent<mainmenu>();
        m.ownername = ui.tmptext(c, "ownername");
        m.reservbutton = ui.button(c, "reservbutton", "Réservations", m.onreservations).gameObject;
        m.userbutton = ui.button(c, "userbutton", "Utilisateurs", m.onusers).gameObject;
        m.planbutton = ui.button(c, "planbutton", "Planning", m.onplaning).gameObject;
        m.statsbutton = ui.button(c, "statsbutton", "Statistiques", m.onstats).gameObject;
        m.stats2button = ui.button(c, "stats2button", "Rapports", m.onstats2).gameObject;
        m.maintbutton = ui.button(c, "maintbutton", "Maintenance", m.ontools).gameObject;
        m.scanbutton = ui.button(c, "scanbutton", "Scan", m.onscan).gameObject;
        m.companiesbutton = ui.button(c, "companiesbutton", "Compagnies", m.oncompanies).gameObject;
        m.setupbutton = ui.button(c, "setupbutton", "Configuration", m.onsetup).gameObject;
        ui.button(c, "homebutton", "Déconnexion", m.onhome);
        // The setup panel starts inactive; its controls are built inside it while hidden.
        GameObject setup = ui.obj("setuppanel", c, false);
        m.setuppanel = setup;
        // Option order fixes the indices: 0 is network, 1 is none.
        m.printermode = ui.tmpdropdown(setup, "printermode", m.onupdatemode, "Réseau", "Aucune");
        m.ipadrtext = ui.text(setup, "ipadrtext", "Adresse IP de l'imprimante").gameObject;
        m.printeripaddressif = ui.input(setup, "printeripaddress", m.onupdateip);
        // ipadrif is the GameObject of printeripaddressif, not a second field.
        m.ipadrif = m.printeripaddressif.gameObject;
        // printticket sits on the setup panel itself, so its Update and coroutines run only while
        // the panel is active. Its two buttons are wired straight to its methods.
        var pt = setup.AddComponent<printticket>();
        pt.testprintbutton = ui.button(setup, "testprintbutton", "Test impression", pt.ontestprint).gameObject;
        pt.resetprintbutton = ui.button(setup, "resetprintbutton", "Réinitialiser", pt.onresetprint).gameObject;
        ui.button(setup, "closesetup", "Fermer", m.onclosesetup);
    }
}
