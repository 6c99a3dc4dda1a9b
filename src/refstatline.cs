/*
 * Holds the text fields, images and counters for one row of the stats list and forwards that row's
 * edit and open clicks to mainstatsnewv2.
 */
using UnityEngine;

public class refstatline : MonoBehaviour
{
    public int pos;
    public TMPro.TMP_Text showname;
    public TMPro.TMP_Text showdt;
    public TMPro.TMP_Text shownresa;
    public TMPro.TMP_Text showamount;
    public TMPro.TMP_Text shownprinted;
    public TMPro.TMP_Text showamountprinted;
    public TMPro.TMP_Text shownresalast24h;
    public TMPro.TMP_Text shownresalast7d;
    public TMPro.TMP_Text shownresatoday;
    public TMPro.TMP_Text shownresayesterday;
    public TMPro.TMP_Text dirtycounttxt;
    public UnityEngine.UI.Image img;
    public UnityEngine.UI.Image img1;
    public UnityEngine.UI.Image img2;
    public UnityEngine.UI.Image img3;
    /// <summary>
    /// showid is kept apart from pos, and only pos is sent by the click handlers.
    /// </summary>
    public int showid;
    public int dirtycount;
    public int scancount;
    public GameObject status;
    public UnityEngine.UI.Image[] statimgs;
    public mainstatsnewv2 ms;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    public void oneditstat()
    {
        // Only the row index is sent. None of the values displayed in this row travel with the
        // call.
        ms.oneditstat(pos);
    }


    public void openshow()
    {
        ms.openshow(pos);
    }

}
