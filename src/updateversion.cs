using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class updateversion : MonoBehaviour
{
    void Start()
    {
        // Shows the product name and version from the player settings. The object needs a Text
        // component.
        this.GetComponent<Text>().text = Application.productName + " " + Application.version;
    }
    // Update is called once per frame
    void Update()
    {

    }
}
