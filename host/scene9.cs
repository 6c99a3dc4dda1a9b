// Scene 9: scan.
using UnityEngine;

static partial class scenes
{
    static void scan()
    {
    }
}
