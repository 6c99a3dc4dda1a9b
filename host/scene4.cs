// Scene 4: planning.
using UnityEngine;

static partial class scenes
{
    static void planning()
    {
    }
}
