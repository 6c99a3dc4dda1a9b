/*
 * Holds one calendar day's cells and its date dt, and hands that date to theplaning when the day
 * or its add button is clicked.
 */
using UnityEngine;

public class refday : MonoBehaviour
{
    public TMPro.TMP_Text daynum;
    public TMPro.TMP_Text infos;
    public theplaning plan;
    public System.DateTime dt;
    public GameObject flag1;
    public GameObject flag2;

    public GameObject addbutton;
    public theplaning tp;


    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }


    public void onclick()
    {
        // plan and tp are separate references, and each handler calls only its own.
        plan.ondayselect(dt);
    }

    public void obnadd()
    {
        tp.onaddshow(dt);
    }

}
