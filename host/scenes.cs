// The scenes by build index, each built in code the way its scene file would hold it.
using UnityEngine;

static partial class scenes
{
    public static void register()
    {
        Engine.RegisterScene(0, login);
        Engine.RegisterScene(1, menu);
        Engine.RegisterScene(5, overlay);
        for (int i = 0; i <= 11; i++)
        {
            if (!Engine.HasScene(i))
            {
                Engine.RegisterScene(i, () => { });
            }
        }
    }
}
