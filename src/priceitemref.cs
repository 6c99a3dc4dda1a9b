/*
 * Holds the UI fields for one price record; priceslist fills and reads them, and the color swatch
 * is changed through a picker whose callback writes the chosen color back.
 */
using UnityEngine;
using UnityEngine.UI;

 

public class priceitemref : MonoBehaviour
{

    public InputField ifname;
    public InputField ifprice;
    public Dropdown ddtype;
    public Dropdown ddtva;
    public InputField ifcapacity;

    public Image color;

    /// <summary>
    /// Record index set by priceslist when the item is built, and handed back to it on delete.
    /// </summary>
    public int pos;
    public GameObject deletebutton;

    public priceslist pl;
    public void selected(Color32 col)
    {
        color.color = col;
    }
    public void onsetcolor()
    {
        SixThreeZero.UI.UI_ColorPicker.Display(color.color, true, false, selected);
    }
    public void ondelete()
    {
        pl.delete(pos);
    }
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
