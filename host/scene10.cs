// Scene 10: local-server mode, added on top of the login. Its root objects carry the tag "ddol",
// survive scene loads, and are destroyed when the login goes back to the remote server.
using UnityEngine;

static partial class scenes
{
    static void localserver()
    {
        GameObject c = ui.canvas("Canvas local").gameObject;
        c.tag = "ddol";
        var d = ui.add<dontdestroy>("dontdestroy local");
        d.gameObject.tag = "ddol";
        d._canvas = c;
        ui.text(c, "localmode", "Serveur local");
        var t = ui.add<testpcloud>("testpcloud", c);
        t.cloud = t.gameObject.AddComponent<pcloud>();
        ui.button(c, "testwriteglobal", "Test écriture global", t.ontestwriteglobal);
        ui.button(c, "testreadglobal", "Test lecture global", t.ontestreadglobal);
    }
}
