// Scene 2: shows and reservations.
using UnityEngine;

static partial class scenes
{
    static void showsandreservations()
    {
        // The shows part is built here: the canvas, pcloud, dlgbox, thezoom, the wait panels,
        // mainresrvations with its show list, filters and buttons, and the show properties panel.
        // It creates `reservationsobj` and sets mainresrvations' cloud and dlg, then calls
        // reservations(canvas, reservationsobj, mr), which builds the reservations part.
    }
}
