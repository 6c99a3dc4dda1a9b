using UnityEngine;
using TMPro;

/// <summary>
/// Holds one day's summary texts and its horizontal scroll state; nothing here changes these
/// values.
/// </summary>
public class onelineref : MonoBehaviour
{
    public TMP_Text date;
    public TMP_Text dayamount;
    public GameObject content;
    public TMP_Text dayplaces;
    public TMP_Text dayrepas;
    public TMP_Text dayboisson;

    public float maxscrollx;
    public float scrollx;

    public float lastscrollx;
    public bool scrollxsens;
    public int lastmanuscrolltime;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
