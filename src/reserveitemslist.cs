/*
 * Builds one row per ticket category from the current show's price string and converts between the
 * rows' counters and a semicolon-separated list of category indexes. refresh replaces the active
 * rows with itemmodel clones. settypes stores a list, and two Update frames later dosettypes sets
 * each row's counter to how often its type appears. gettypes and getprinted read the counters back
 * and emit one entry per ticket.
 */
using System;
using System.Globalization;

using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;





public class reserveitemslist : MonoBehaviour
{
    public mainresrvations mr;
    /// <summary>
    /// Frames left before dosettypes runs; 0 means nothing is pending.
    /// </summary>
    int pleasesettypes;
    /// <summary>
    /// The list saved by settypes for the deferred dosettypes call.
    /// </summary>
    string spleasesettypes;

    public pcloud cloud;
    public bool thiscreation;
    public GameObject itemmodel;
    public GameObject parentitem;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(pleasesettypes > 0)
        {
            pleasesettypes--;
            // The counter goes 2 then 1, so a list lands two frames later. By then, rows destroyed
            // by a refresh in the same frame are gone, because Destroy takes effect at the end of
            // a frame.
            if (pleasesettypes == 0)
                dosettypes();
        }
    }

    public void settypes(string s)
    {
        spleasesettypes = s;
        // A second call before the countdown ends replaces the list and restarts the count at 2.
        pleasesettypes = 2;
    }

    void dosettypes()
    {
        string s = spleasesettypes;
        // Rows exist only for categories with at least five fields, so each ticket is counted on
        // the row whose type matches its index rather than by position in l.
        reseveitemref[] l = parentitem.GetComponentsInChildren<reseveitemref>();
        for (int i = 0; i < l.Length; i++)
        {
            // Every row is reset first, so categories absent from s end at 0.
            if (l[i].gameObject.activeSelf)
                l[i].ifnumber.text = "0";
        }
        if (s.Length > 0)
        {
            // Example: "0;0;2" leaves the row of type 0 at 2 and the row of type 2 at 1.
            string[] a = s.Split(";");
            for (int i = 0; i < a.Length; i++)
            {
                int n = 0;
                // Entries that fail to parse become 0 and count toward the row of type 0; indexes
                // with no row are ignored.
                int.TryParse(a[i], out n);
                for (int k = 0; k < l.Length; k++)
                {
                    if (l[k].type == n)
                    {
                        int nn = 0;
                        // The counter text itself is the running tally, reset to "0" above.
                        int.TryParse(l[k].ifnumber.text, out nn);
                        nn++;
                        l[k].ifnumber.text = nn.ToString();
                    }
                }
            }
        }

    }

    /// <summary>
    /// Expands each active row's counter into repeated type indexes, in child order. Rows of type 0
    /// with 2 and type 2 with 1 give "0;0;2", the reverse of dosettypes. Counter text that is not a
    /// number counts as 0.
    /// </summary>
    public string gettypes()
    {
        string str = "";
        reseveitemref[] l = parentitem.GetComponentsInChildren<reseveitemref>();
        for (int i = 0; i < l.Length; i++)
        {
            if (l[i].gameObject.activeSelf)
            {
                int j;
                int n = 0;
                int.TryParse(l[i].ifnumber.text, out n);
                for (j = 0; j < n; j++)
                {
                    if (str.Length > 0)
                        str += ";";
                    str += l[i].type;
                }
            }
        }

        return str;
    }

    /// <summary>
    /// Walks the rows the same way as gettypes but writes "0" for each ticket, so 3 tickets give
    /// "0;0;0" in the same order.
    /// </summary>
    public string getprinted()
    {
        string str = "";
        reseveitemref[] l = parentitem.GetComponentsInChildren<reseveitemref>();
        for (int i = 0; i < l.Length; i++)
        {
            if (l[i].gameObject.activeSelf)
            {
                int j;
                int n = 0;
                int.TryParse(l[i].ifnumber.text, out n);
                for (j = 0; j < n; j++)
                {
                    if (str.Length > 0)
                        str += ";";
                    str += "0";
                }
            }
        }

        return str;
    }


    void OnEnable()
    {
    }

    public void refresh()
    {
        // Walks backwards so removal does not shift the remaining indexes. Only active children
        // are destroyed, so inactive children of parentitem stay.
        for(int i = parentitem.transform.childCount-1;i>=0;i--)
        {
            if(parentitem.transform.GetChild(i).gameObject.activeSelf)
            {
                GameObject.Destroy(parentitem.transform.GetChild(i).gameObject);
            }
        }


        // Categories are separated by semicolons and hold colon fields: name, then price, and at
        // least five fields in all, with an optional sixth for the colour.
        string s = cloud.p_shows[mr.currentshowpos].prices;
        if (s != null && s.Length > 0)
        {
            string[] ss = s.Split(';', StringSplitOptions.None);
            for (int i = 0; i < ss.Length; i++)
            {
                string[] sss = ss[i].Split(':', StringSplitOptions.None);
                // Shorter entries make no row, but i still advances, so type keeps the entry's
                // index in the full list.
                if (sss.Length >= 5)
                {
                    GameObject	 go = GameObject.Instantiate(itemmodel, parentitem.transform);
                    go.SetActive(true);
                    reseveitemref rf = go.GetComponent<reseveitemref>();
                    // Commas become dots and the text is parsed invariantly, so "12,5" gives 12.5.
                    // If parsing fails, price is 0.
                    double.TryParse(sss[1].Replace(',','.'), NumberStyles.Any, CultureInfo.InvariantCulture, out rf.price);
                    // The label shows the raw price text, such as "name 12,5€".
                    rf.name.text = sss[0] + " " + sss[1] + "€";
                    rf.ifnumber.text = "0";
                    rf.type = i;
                    if (sss.Length >= 6) // couleur = sss[5]
                    {
                        // Red is taken from the low byte and alpha from the high byte. TryParse
                        // writes 0 on failure, replacing MaxValue, so text that does not parse
                        // gives fully transparent black.
                        uint u = UInt32.MaxValue;
                        UInt32.TryParse(sss[5], out u);
                        rf.background.color = new Color32((byte)(u), (byte)(u >> 8), (byte)(u >> 16), (byte)(u >> 24));
                    }
                }
            }
        }

    }


}
