using UnityEngine;
using TMPro;

/// <summary>
/// Holds one message row's text and forwards its edit click to the planning screen with the row's
/// show id.
/// </summary>
public class messref : MonoBehaviour
{
    public TMP_Text messtxt;
    public int pos;
    public int showid;
    public theplaning plan;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void edit()
    {
        plan.onedit(showid);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
