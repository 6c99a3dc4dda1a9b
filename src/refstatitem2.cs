/*
 * Remembers where one sub-item sits (pos, itempos, subitempos) and forwards its toggle state or an
 * action request to mainstatsnewv2, passing userpos, prc and mode.
 */
using UnityEngine;

public class refstatitem2 : MonoBehaviour
{
    public int pos;
    public int itempos;
    public int subitempos;

    public UnityEngine.UI.Toggle stat;
    public TMPro.TMP_Text title;
    public UnityEngine.UI.Button doit;
    public TMPro.TMP_Text doittxt;


    public mainstatsnewv2 ms;
    public int userpos;
    public double prc;
    public string mode;

    public void ontoggle()
    {
        ms.oneditsubstattoggle(pos, itempos, subitempos, stat.isOn);
    }


    public void ondoit()
    {
        // The button's label is sent exactly as currently displayed.
        ms.ondoit(pos, itempos, subitempos, userpos, doittxt.text, prc,mode);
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
