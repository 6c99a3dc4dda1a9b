/*
 * One payment-method row whose amount can be cleared, raised by fixedvalue, or set by printandpay
 * through onall with this row's ypos.
 */
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class paymethodref : MonoBehaviour
{
    public TMP_Text title;
    public TMP_InputField amount;
    public Image background;
    public TMP_Text eurotxt;
    public GameObject plusbutton;
    public double fixedvalue;
    public int pos;
    public int ypos;
    public printandpay pap;
    public void onall()
    {
        pap.onall(ypos);
    }

    public void onadd()
    {
        // Rows with fixedvalue 0 or below ignore the plus button.
        if (fixedvalue > 0)
        {
            double av = 0;
            // The comma becomes a dot, so "12,5" reads as 12.5; unreadable text leaves av at 0, so
            // adding 5 gives "5.00".
            double.TryParse(amount.text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out av);
            av += fixedvalue;
            amount.text = av.ToString("0.00");
        }
    }
    public void on0()
    {
        amount.text = "";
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
