// Scene 10: local-server mode, added on top of the login.
using UnityEngine;

static partial class scenes
{
    static void localserver()
    {
    }
}
