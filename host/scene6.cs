// Scene 6: statistics board.
using UnityEngine;

static partial class scenes
{
    static void statistics()
    {
    }
}
