// Scene 5: the overlay added on top of the login, kept across scene loads, holding the clock.
using UnityEngine;

static partial class scenes
{
    static void overlay()
    {
        GameObject c = ui.canvas("Canvas overlay").gameObject;
        var d = ui.add<dontdestroy>("dontdestroy");
        d._canvas = c;
        c.AddComponent<dt>().dttext = ui.tmptext(c, "clock");
    }
}
