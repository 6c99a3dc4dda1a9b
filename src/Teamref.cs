/*
 * Holds one team row's widgets and position and forwards the row's UI events to the owning
 * teamlist, which does all parsing and serialization.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class teamref : MonoBehaviour
{

    /// <summary>
    /// The row's index among the entries in saves, set by publishpeoples and passed to delete.
    /// </summary>
    public int pos;
    public int userpos;
    public Dropdown ddpeople;
    public List<int> peopleids;
    public Dropdown ddmode;
    public InputField ifvalue;
    public Dropdown ddfunction;
    public Toggle tgok;

    public teamlist tlist;

    public void ondelete()
    {
        tlist.delete(pos);
    }
    /// <summary>
    /// Modes 3 and 4 force the value to "0" and lock the input, and any other mode unlocks it. The
    /// result is then serialized through teamlist.onchange.
    /// </summary>
    public void refresh()
    {
        if ((ddmode.value == 3) || (ddmode.value == 4))
        {
            ifvalue.text = "0";
            ifvalue.interactable = false;
        } else
        {
            ifvalue.interactable = true;
        }
        tlist.onchange(this, this.pos , this.userpos);
    }
    public void onuserselect()
    {

            tlist.onuserselect(this, this.pos, this.userpos);

    }

    public void onchange()
    {
        tlist.onchange(this, this.pos, this.userpos);

    }


    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
