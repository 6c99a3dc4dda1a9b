using UnityEngine;

public class refstatmodel : MonoBehaviour
{
    public int pos;
    public mainstatsnewv2 ms;
    public UnityEngine.UI.Toggle tog;
    /// <summary>
    /// Suppresses the toggle callback while the toggle is reset by code.
    /// </summary>
    bool freeze;

    public void ontogglechange()
    {
        if (freeze)
            return;
        ms.statmodelchange(pos);
    }

    /// <summary>
    /// Each time the row is shown the toggle is cleared without notifying mainstats, so
    /// statmodelchange fires only for user clicks.
    /// </summary>
    void OnEnable()
    {
        freeze = true;
        tog.isOn = false;
        freeze = false;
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
