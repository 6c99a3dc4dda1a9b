using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class catandcapitemref : MonoBehaviour
{
    public InputField ifname;
    public InputField ifcapacity;
    public catandcapslist cacl;
    /// <summary>
    /// Row index in the parent list, set by catandcapslist.publish; ondelete passes it to delete.
    /// </summary>
    public int pos;


    public void ondelete()
    {
        cacl.delete(pos);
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
