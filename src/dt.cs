using System;
using UnityEngine;
using TMPro;
using System.Globalization;



public class dt : MonoBehaviour
{
    public TMP_Text dttext;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Rewritten every frame in French format, with the day before the month.
        dttext.text = DateTime.Now.ToString(new CultureInfo("fr-FR"));
    }
}
