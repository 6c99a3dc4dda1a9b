// Scene 7: reports.
using UnityEngine;

static partial class scenes
{
    static void reports()
    {
    }
}
