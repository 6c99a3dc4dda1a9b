using UnityEngine;

/// <summary>
/// Checklist row for one item of one show; pos is the show row and itempos is the item within it.
/// </summary>
public class refstatitem : MonoBehaviour
{
    public int pos;
    public int itempos;
    public UnityEngine.UI.Toggle stat;
    public TMPro.TMP_Text histo;
    public TMPro.TMP_Text title;
    public int nsubitem;
    public int nsubitemdone;
    public GameObject doitbutton;
    public TMPro.TMP_Text doitbuttontext;
    public string extra;

    public mainstatsnewv2 ms;

    public void ontoggle()
    {
        ms.oneditstattoggle(pos, itempos, stat.isOn);
    }

    public void ondoit()
    {
        // The current button label and extra are passed back so mainstats can decide the action
        // from what the row shows.
        ms.ondoit(pos, itempos, doitbuttontext.text, extra);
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
