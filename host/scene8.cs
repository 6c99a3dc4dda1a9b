// Scene 8: maintenance checks.
using UnityEngine;

static partial class scenes
{
    static void maintenance()
    {
    }
}
