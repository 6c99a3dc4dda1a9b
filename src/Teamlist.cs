/*
 * Builds and edits a list of team rows from a serialized string held in saves. Rows are separated
 * by ';' and each row is "user id:mode:value:function:ok". publishpeoples destroys the old rows,
 * instantiates one copy of itemmodel per entry and fills its teamref widgets from cloud.p_users,
 * and getuis reads the rows back into the same format. Row widgets call onuserselect and onchange
 * through teamref, while delete and onadd edit saves and rebuild every row through publishpeoples.
 * The freeze flag keeps onchange from overwriting saves while rows are being rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class teamlist : MonoBehaviour
{


    public GameObject itemmodel;
    public GameObject itemsparent;
    public string saves;

    public RectTransform contentrc;
    public pcloud cloud;



    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// True only while publishpeoples runs. onchange checks it so that value changes made by the
    /// rebuild itself are not serialized.
    /// </summary>
    bool freeze;

    /// <summary>
    /// Rebuilds the function dropdown for the person chosen in ddpeople. The p_users index is read
    /// back from the ":::" suffix that publishpeoples appends to each option text. The pos and
    /// userpos arguments are not used.
    /// </summary>
    public void onuserselect(teamref pirs, int pos, int userpos)
    {

        {
            int n = pirs.ddpeople.value;
            if (n >= pirs.ddpeople.options.Count) return;

            string s = pirs.ddpeople.options[n].text;


            int userindex = -1;
            int p = s.IndexOf(":::");
            if (p >= 0)
            {
                // For an option ending in ":::7" this yields 7, which is an index into
                // cloud.p_users rather than a user id. If parsing fails, TryParse sets userindex
                // to 0, not -1.
                int.TryParse(s.Substring(p+3), out userindex);
                if (userindex >= 0)
                {
                    // The function options are rebuilt from the user's tags in a fixed order:
                    // Comédien, Régisseur, Auteur, Metteur en scène. The current selection index
                    // is kept and clamped below.
                    pirs.ddfunction.options = new List<Dropdown.OptionData>();

                    if (pcloud.checkstatus(cloud.p_users[userindex].status, new string[] { "ACTOR" }))
                    {
                        Dropdown.OptionData o = new Dropdown.OptionData("Comédien");
                        pirs.ddfunction.options.Add(o);

                    } 
                    
                    if (pcloud.checkstatus(cloud.p_users[userindex].status, new string[] { "REGIS" }))
                    {
                        Dropdown.OptionData o = new Dropdown.OptionData("Régisseur");
                        pirs.ddfunction.options.Add(o);

                    }
                    if (pcloud.checkstatus(cloud.p_users[userindex].status, new string[] { "AUTHOR" }))
                    {
                        Dropdown.OptionData o = new Dropdown.OptionData("Auteur");
                        pirs.ddfunction.options.Add(o);

                    }
                    if (pcloud.checkstatus(cloud.p_users[userindex].status, new string[] { "DIRECTOR" }))
                    {
                        Dropdown.OptionData o = new Dropdown.OptionData("Metteur en scène");
                        pirs.ddfunction.options.Add(o);

                    }
                }

            }
            Debug.Log(pirs.ddfunction.value);
            // The previous index is kept while it is still in range, so it can name a different
            // function for the new person. For example, index 1 is Régisseur for a user with ACTOR
            // and REGIS, but Auteur for a user with ACTOR and AUTHOR.
            if (pirs.ddfunction.value < 0) pirs.ddfunction.value = 0;
            if (pirs.ddfunction.value >= pirs.ddfunction.options.Count) pirs.ddfunction.value = 0;
            pirs.ddfunction.captionText.text = pirs.ddfunction.options[pirs.ddfunction.value].text;

        }


    }

    /// <summary>
    /// Re-serializes every row into saves when a row widget changes, unless a rebuild is in
    /// progress. The arguments are not used.
    /// </summary>
    public void onchange(teamref pirs, int pos, int userpos)
    {
        if (freeze) return;
        saves = getuis();
    }

    /// <summary>
    /// Rebuilds all rows from s and stores s in saves. Each entry needs at least five ':'-separated
    /// fields, or indexing tbd[3] or tbd[4] throws.
    /// </summary>
    public void publishpeoples(string s)
    {
        freeze = true;
        // destroy old objets
        for (int i = itemsparent.transform.childCount - 1; i >= 0; i--)
        {
            // Destroy takes effect at the end of the frame, so itemsparent still counts the old
            // children until then.
            GameObject.Destroy(itemsparent.transform.GetChild(i).gameObject);
        }

        saves = s;
        // An empty string produces no rows. Without this return, Split would yield one empty entry
        // and reading its fields would fail.
        if (s=="")
        {
            freeze = false;
            return;
        }
        string[] tb = s.Split(';');
        for (int i = 0; i < tb.Length; i++)
        {


            GameObject o = Instantiate(itemmodel, itemsparent.transform);
            o.SetActive(true);
            teamref pirs = o.GetComponentInChildren<teamref>();

            string[] tbd = tb[i].Split(':');
            int uid = -1;
            string function = "";
            int ok = 0;
            // A failed parse leaves uid and ok at 0. The toggle is checked only when ok equals 1.
            int.TryParse(tbd[0], out uid);
            function = tbd[3];
            int.TryParse(tbd[4], out ok);
            pirs.tgok.isOn = (ok == 1);

            pirs.pos = i;
            pirs.ddpeople.options = new List<Dropdown.OptionData>();
            int j;
            int replacepos = -1;
            pirs.peopleids = new List<int>();
            pirs.ddfunction.value = -1;

            // Only users that pass checkstatus for one of the four role tags are listed. Each
            // option text ends with padding and ":::" plus the p_users index j. peopleids keeps
            // each listed user's id at the same position as its option, which getuis relies on.
            for (j = 0; j < cloud.p_users.Count; j++)
            {
                if (pcloud.checkstatus(cloud.p_users[j].status, new string[] { "REGIS", "ACTOR" , "AUTHOR", "DIRECTOR" }))
                {
                    Dropdown.OptionData d = new Dropdown.OptionData(cloud.p_users[j].firstname + " " + cloud.p_users[j].lastname+"                                             :::"+ j.ToString());
                    pirs.ddpeople.options.Add(d);
                    pirs.peopleids.Add(cloud.p_users[j].id);
                    // replacepos is the p_users index of the stored user, while ddpeople.value is
                    // its position among the listed options. The two differ whenever an earlier
                    // user has been filtered out.
                    if (cloud.p_users[j].id == uid)
                    {
                        replacepos = j;
                        pirs.ddpeople.value = pirs.ddpeople.options.Count - 1;
                    }
                        
                    
                }                
            }

            // When the stored id is not among the listed users, the mode, value and function are
            // not restored for this row.
            if (replacepos != -1)
            {
                int m = 0;
                int.TryParse(tbd[1], out m);

                pirs.userpos = replacepos;
                pirs.ddmode.value = m;
                pirs.ifvalue.text = tbd[2];
                pirs.ddfunction.options = new List<Dropdown.OptionData>();

                if (pcloud.checkstatus(cloud.p_users[replacepos].status, new string[] { "ACTOR" }))
                {
                    Dropdown.OptionData d = new Dropdown.OptionData("Comédien");
                    pirs.ddfunction.options.Add(d);
                    // The stored function text must match the option label exactly for it to be
                    // reselected.
                    if (function == "Comédien") pirs.ddfunction.value = pirs.ddfunction.options.Count-1;
                }
                if (pcloud.checkstatus(cloud.p_users[replacepos].status, new string[] { "REGIS" }))
                {
                    Dropdown.OptionData d = new Dropdown.OptionData("Régisseur");
                    pirs.ddfunction.options.Add(d);
                    if (function == "Régisseur") pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
                if (pcloud.checkstatus(cloud.p_users[replacepos].status, new string[] { "AUTHOR" }))
                {
                    Dropdown.OptionData d = new Dropdown.OptionData("Auteur");
                    pirs.ddfunction.options.Add(d);
                    if (function == "Auteur") pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
                if (pcloud.checkstatus(cloud.p_users[replacepos].status, new string[] { "DIRECTOR" }))
                {
                    Dropdown.OptionData d = new Dropdown.OptionData("Metteur en scène");
                    pirs.ddfunction.options.Add(d);
                    if (function == "Metteur en scène") pirs.ddfunction.value = pirs.ddfunction.options.Count - 1;
                }
            }



            // Takes the same path as a user choosing a person, so the function options are rebuilt
            // and ddfunction.value is clamped.
            onuserselect(pirs, pirs.pos, pirs.userpos);



        }


        // Gives the scroll content 40 units of height per row and keeps its width.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, tb.Length*40);

        freeze = false;
    }

    /// <summary>
    /// Removes the pos-th entry from saves and rebuilds every row, which renumbers each row's pos.
    /// A pos beyond the entry count does nothing.
    /// </summary>
    public void delete(int pos)
    {
        string[] cols = saves.Split(';');
        if (cols.Length>pos)
        {
            List<string> l = cols.ToList<string>();
            l.RemoveAt(pos);
            cols = l.ToArray<string>();
            saves = string.Join(';', cols);
            publishpeoples(saves);
        }

    }

    /// <summary>
    /// Appends a default entry with user id 1, mode 0, value 10, function text "0" and ok off. If
    /// no listed user has id 1, publishpeoples leaves that row's fields unrestored.
    /// </summary>
    public void onadd()
    {

        if (saves.Length>0) saves += ";";

        saves += "1:0:10:0:0";

        publishpeoples(saves);


    }


    /// <summary>
    /// Serializes the rows in child order into the format publishpeoples reads. The person is
    /// written as the peopleids entry at the ddpeople index. The function is written as the
    /// selected option's text, or as an empty string when ddfunction.value is -1.
    /// </summary>
    public string getuis()
    {
        string s = "";
        for (int i = 0; i < itemsparent.transform.childCount; i++)
        {
            teamref pirs = itemsparent.transform.GetChild(i).gameObject.GetComponentInChildren<teamref>();

            if (s.Length > 0) s += ";";
            s += pirs.peopleids[pirs.ddpeople.value  ].ToString();
            s += ":";
            s += pirs.ddmode.value.ToString();
            s += ":";
            s += pirs.ifvalue.text;
            s += ":";
            s += pirs.ddfunction.value==-1? "": pirs.ddfunction.options[pirs.ddfunction.value].text;
            s += ":";
            s += (pirs.tgok.isOn ? "1" : "0");
        }

        return s;
    }



}
