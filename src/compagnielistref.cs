using UnityEngine;
using TMPro;

/// <summary>
/// One company row; its buttons forward pos to maincompagnies.
/// </summary>
public class compagnielistref : MonoBehaviour
{
    public TMP_Text name;
    public TMP_Text responsable;
    public TMP_Text infos;
    /// <summary>
    /// Index of this row in maincompagnies' list.
    /// </summary>
    public int pos;
    public maincompagnies mc;

    public void ondelete()
    {
        mc.delete(pos);
    }

    public void onclone()
    {
        mc.clone(pos);
    }

    public void onedit()
    {
        mc.edit(pos);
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
