// The scenes by build index, each built in code the way its scene file would hold it.
using UnityEngine;

static partial class scenes
{
    public static void register()
    {
        Engine.RegisterScene(0, login);
        Engine.RegisterScene(1, menu);
        Engine.RegisterScene(2, showsandreservations);
        Engine.RegisterScene(3, users);
        Engine.RegisterScene(4, planning);
        Engine.RegisterScene(5, overlay);
        Engine.RegisterScene(6, statistics);
        Engine.RegisterScene(7, reports);
        Engine.RegisterScene(8, maintenance);
        Engine.RegisterScene(9, scan);
        Engine.RegisterScene(10, localserver);
        Engine.RegisterScene(11, companies);
    }
}
