// Objects that several scenes hold alike: the dialog box, the zoom buttons and the wait panel.
using UnityEngine;

static partial class scenes
{
    // The dialog box with its four panels, all inactive until the code opens one.
    static dlgbox dialog(GameObject parent)
    {
        var d = ui.add<dlgbox>("dlgbox", parent);
        d.dlgcanvas = ui.obj("dlgcanvas", parent, false);
        d.okcanceldlg = ui.obj("okcanceldlg", d.dlgcanvas, false);
        d.okcanceldlgtxt = ui.text(d.okcanceldlg, "okcanceldlgtxt");
        ui.button(d.okcanceldlg, "dlgok", "OK", d.onokcancelresult, 0);
        ui.button(d.okcanceldlg, "dlgcancel", "Annuler", d.onokcancelresult, 1);
        d.okdlg = ui.obj("okdlg", d.dlgcanvas, false);
        d.okdlgtxt = ui.text(d.okdlg, "okdlgtxt");
        ui.button(d.okdlg, "dlgokonly", "OK", d.onokresult, 0);
        d.errdlg = ui.obj("errdlg", d.dlgcanvas, false);
        d.errdlgtxt = ui.text(d.errdlg, "errdlgtxt");
        ui.button(d.errdlg, "dlgerrok", "OK", d.onerrresult, 0);
        d.yesnocanceldlg = ui.obj("yesnocanceldlg", d.dlgcanvas, false);
        d.yesnocanceldlgtxt = ui.text(d.yesnocanceldlg, "yesnocanceldlgtxt");
        ui.button(d.yesnocanceldlg, "dlgyes", "Oui", d.ontyesnocancelresult, 0);
        ui.button(d.yesnocanceldlg, "dlgno", "Non", d.ontyesnocancelresult, 1);
        ui.button(d.yesnocanceldlg, "dlgyesnocancel", "Annuler", d.ontyesnocancelresult, 2);
        return d;
    }

    // The zoom buttons (its first two children) acting on the given canvases.
    static thezoom zoom(GameObject parent, params Canvas[] canvases)
    {
        var z = ui.add<thezoom>("thezoom", parent);
        ui.button(z.gameObject, "zoomin", "Zoom +", z.zoomin);
        ui.button(z.gameObject, "zoomout", "Zoom -", z.zoomout);
        z.cache = ui.obj("zoomcache", parent, false);
        z.thecanvas = canvases;
        return z;
    }

    // A wait panel, inactive until the code shows it, with its text and its turning spinner.
    static GameObject waitpanel(GameObject parent, string name)
    {
        GameObject wait = ui.obj(name, parent, false);
        ui.text(wait, "waittext", "Veuillez patienter...");
        ui.image(wait, "waiticon").gameObject.AddComponent<rotatewaiticon>();
        return wait;
    }
}
