/*
 * Per-ticket row whose Update copies printed, refunded and scanned into its labels and background
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;




public class ticketref : MonoBehaviour
{
    public Toggle selected;
    public Toggle selectedafterprint;
    public TMP_Text num;
    public TMP_Text infos;
    public Image background;

    public double price;
    public double ttva;
    public string typename;

    public bool printed;
    public bool refunded;
    public bool scanned;
    public GameObject printedtxt;
    public GameObject refundedtxt;
    public GameObject scannedtxt;
    public TMP_Text ticketserialnumber;


    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        printedtxt.SetActive(printed);
        refundedtxt.SetActive(refunded);
        scannedtxt.SetActive(scanned);
        background.color = printed ? new Color(0.3529f, 0.6196f, 0.9725f) : new Color(0.9f, 0.9f, 0.9f);
        selected.interactable = !printed;
        // Printed tickets turn blue, and their selection toggle is disabled and forced off so they
        // cannot be selected again.
        if (printed) selected.isOn = false;
    }
}
