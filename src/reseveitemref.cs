using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One ticket-type row: count field, unit price and line total.
/// </summary>
public class reseveitemref : MonoBehaviour
{
    public InputField ifnumber;
    public TMP_Text name;
    public TMP_Text total;
    public Image background;

    public double price;
    public int type;
    public uint maxnumber = 99;

    public void oninc()
    {
        uint n = 0;
        uint.TryParse(ifnumber.text,out n);
        // Increment stops at maxnumber, the same limit typing is clamped to.
        if (n < maxnumber)
        {
            n++;
            ifnumber.text = n.ToString();
        }


    }

    public void ondec()
    {
        uint n = 0;
        uint.TryParse(ifnumber.text, out n);
        if (n > 0)
        {
            n--;
            ifnumber.text = n.ToString();
        }
    }

    public void onnumberchange()
    {
        uint n = 0;
        uint.TryParse(ifnumber.text,out n);
        // Text that does not parse counts as zero; on clamping, the line total is left for the
        // next change event.
        if(n > maxnumber)
        {
            ifnumber.text = maxnumber.ToString();
            return;
        }

        total.text = (price * n).ToString() + "€";
    }

    // Start is called before the first frame update
    void Start()
    {
        maxnumber = 99;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
