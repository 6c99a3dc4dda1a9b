// Scene 2, reservations part: reservelist and its row models, reserveprops with reserveitemslist,
// printandpay with its ticket and payment-method models and its printticket.
using UnityEngine;

static partial class scenes
{
    // `canvas` is the scene's canvas, `reservationsobj` the panel mainresrvations shows and hides;
    // mr.cloud and mr.dlg are set. Sets mr.RL and mr.printandpay.
    static void reservations(GameObject canvas, GameObject reservationsobj, mainresrvations mr)
    {
    }
}
