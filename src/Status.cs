/*
 * Maps a semicolon-separated status string onto child toggles and back. refresh sets each toggle
 * from pcloud.checkstatus results, turning a toggle on when any of several tags qualifies, so one
 * stored tag can light several toggles. getui rebuilds the string from the toggle states: ALL
 * replaces the RESA, SHOW and STATS tags, and otherwise at most one RESA tag and one SHOW tag are
 * written. Both methods index the toggles by their order under this object, so the hierarchy must
 * hold at least thirteen toggles in the expected order.
 */
using UnityEngine;
using UnityEngine.UI;

public class status : MonoBehaviour
{
    string saves;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }



    /// <summary>
    /// The single | operator is used, so every checkstatus call runs even after one has returned
    /// true. Toggles 1 to 8 also turn on for ALL, while toggles 9 to 12 depend only on their own
    /// tag.
    /// </summary>
    public void refresh(string s)
    {
        saves = s;
        // GetComponentsInChildren returns the toggles in hierarchy order, and that order fixes
        // what each index means; with fewer than thirteen toggles an IndexOutOfRangeException is
        // thrown.
        Toggle[] tgs = GetComponentsInChildren<Toggle>();
        tgs[0].isOn = pcloud.checkstatus(s, new string[] { "ALL" });
        tgs[1].isOn = pcloud.checkstatus(s, new string[] { "ALL" }) | pcloud.checkstatus(s, new string[] { "RRESA" }) | pcloud.checkstatus(s, new string[] { "SRESA" }) | pcloud.checkstatus(s, new string[] { "XRESA" }) ;
        tgs[2].isOn = pcloud.checkstatus(s, new string[] { "ALL" }) | pcloud.checkstatus(s, new string[] { "SRESA" }) | pcloud.checkstatus(s, new string[] { "XRESA" });

        tgs[3].isOn = pcloud.checkstatus(s, new string[] { "ALL" }) | pcloud.checkstatus(s, new string[] { "RRESA" }) | pcloud.checkstatus(s, new string[] { "SRESA" }) | pcloud.checkstatus(s, new string[] { "ARESA" }) | pcloud.checkstatus(s, new string[] { "XRESA" });
        tgs[4].isOn = pcloud.checkstatus(s, new string[] { "ALL" }) | pcloud.checkstatus(s, new string[] { "XRESA" });

        tgs[5].isOn = pcloud.checkstatus(s, new string[] { "ALL" }) | pcloud.checkstatus(s, new string[] { "ASHOW" }) | pcloud.checkstatus(s, new string[] { "XSHOW" });
        tgs[6].isOn = pcloud.checkstatus(s, new string[] { "ALL" }) | pcloud.checkstatus(s, new string[] { "XSHOW" });

        tgs[7].isOn = pcloud.checkstatus(s, new string[] { "ALL" }) | pcloud.checkstatus(s, new string[] { "STATS" });
        tgs[8].isOn = pcloud.checkstatus(s, new string[] { "ALL" }) | pcloud.checkstatus(s, new string[] { "STATS2" });

        tgs[9].isOn = pcloud.checkstatus(s, new string[] { "ACTOR" });
        tgs[10].isOn = pcloud.checkstatus(s, new string[] { "REGIS" });
        tgs[11].isOn = pcloud.checkstatus(s, new string[] { "AUTHOR" });
        tgs[12].isOn = pcloud.checkstatus(s, new string[] { "DIRECTOR" });
    }


    /// <summary>
    /// Returns a string such as "XRESA;ASHOW;ACTOR". When toggle 0 is on, ALL replaces every RESA,
    /// SHOW and STATS tag, but the tags from toggles 9 to 12 are still appended.
    /// </summary>
    public string getui()
    {
        string s = "";
        Toggle[] tgs = GetComponentsInChildren<Toggle>();
        if (tgs[0].isOn)
        {
            if (s != "") s += ";";
            s += "ALL";
        } else
        {
            // Only the first match in the order 4, 2, 1, 3 is written. With toggles 1 to 4 all on,
            // only XRESA is emitted, which matches how refresh lights the lower toggles from a
            // higher tag.
            if (tgs[4].isOn)
            {
                if (s != "") s += ";";
                s += "XRESA";
            } 
            else if (tgs[2].isOn)
            {
                if (s != "") s += ";";
                s += "SRESA";
            } else if (tgs[1].isOn)
            {
                if (s != "") s += ";";
                s += "RRESA";
            } 
            else if (tgs[3].isOn)
            {
                if (s != "") s += ";";
                s += "ARESA";
            } 
            // Toggle 6 takes precedence over toggle 5, so XSHOW and ASHOW are never both written.
            if (tgs[6].isOn)
            {
                if (s != "") s += ";";
                s += "XSHOW";
            } 
            else if (tgs[5].isOn)
            {
                if (s != "") s += ";";
                s += "ASHOW";
            } 
            if (tgs[7].isOn)
            {
                if (s != "") s += ";";
                s += "STATS";
            }
            if (tgs[8].isOn)
            {
                if (s != "") s += ";";
                s += "STATS2";
            }
        }

        if (tgs[9].isOn)
        {
            if (s != "") s += ";";
            s += "ACTOR";
        }
        if (tgs[10].isOn)
        {
            if (s != "") s += ";";
            s += "REGIS";
        }
        if (tgs[11].isOn)
        {
            if (s != "") s += ";";
            s += "AUTHOR";
        }
        if (tgs[12].isOn)
        {
            if (s != "") s += ";";
            s += "DIRECTOR";
        }

        return s;

    }
}
