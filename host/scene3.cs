// Scene 3: users.
using UnityEngine;

static partial class scenes
{
    static void users()
    {
    }
}
