/*
 * One row of the rate list: it keeps its index in the list and forwards deletes and text edits to
 * the owning `tvaslist` under that index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class tvaitemref : MonoBehaviour
{
    /// <summary>
    /// Set by `tvaslist.publishtvas` when the row is built.
    /// </summary>
    public int pos;
    public InputField ifatva;
    public GameObject deletebutton;

    public tvaslist tl;

    public void ondelete()
    {
        tl.delete(pos);
    }

    public void onvalchange()
    {
        string val = ifatva.text;
        tl.valchange(pos, val);
    }

    // Start is called before the first frame update
    void Start()
    {
    }


    void Update()
    {

    }
}
