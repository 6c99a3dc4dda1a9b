// Scene 11: companies.
using UnityEngine;

static partial class scenes
{
    static void companies()
    {
    }
}
