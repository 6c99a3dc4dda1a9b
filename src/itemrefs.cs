/*
 * Holds the widgets of one reservation row and forwards each button press, together with the row's
 * pos, to the matching handler on rl. The row itself does no other work.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class itemrefs : MonoBehaviour
{
    public TMP_Text firstname;
    public TMP_Text lastname;
    public TMP_Text place;
    public Image printedindicator;
    public Image scannedindicator;
    public Image refundedindicator;
    public int reserveid;
    /// <summary>
    /// The index the row's handlers pass to rl; reserveid is stored separately.
    /// </summary>
    public int pos;
    public GameObject deletebutton;
    public GameObject refundbutton;
    public GameObject editbutton;
    public GameObject printandpaybutton;
    public reservelist rl;

    public void onedit()
    {
        rl.oneditreserve(pos);
    }

    public void onprint()
    {
        rl.onprintreserve(pos);
    }

    public void ondelete()
    {
        rl.ondeletereserve(pos);
    }

    public void onrefund()
    {
        rl.onrefundreserve(pos);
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
