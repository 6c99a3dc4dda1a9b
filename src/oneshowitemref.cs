/*
 * Holds one show row's text fields, counters and status images, and forwards both button actions
 * to the mainstatsnewv2 in ms, passing pos as the row index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class oneshowitemref : MonoBehaviour
{
    public TMP_Text showname;
    public TMP_Text hour;
    public TMP_Text room;
    public TMP_Text places;
    public TMP_Text repas;
    public TMP_Text boissons;
    public TMP_Text amount;
    public TMP_Text averageamount;

    public int pos;
    public double damount;
    public int nplaces;
    public int nrepas;
    public int nboissons;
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

    /// <summary>
    /// ms must be assigned before either button fires, and pos must match this row's index in ms.
    /// </summary>
    public void oneditstat()
    {
        ms.oneditstat(pos);
    }

     public void openshow()
    {
        ms.openshow(pos);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
