using EasyQRCodeUnity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds a QR texture from textToEncode once in Start and puts it on this object's Renderer, so a
/// Renderer component is required.
/// </summary>
public class EasyQRCode : MonoBehaviour {

    public string textToEncode = "Hello World!";

    public Color darkColor = Color.black;

    public Color lightColor = Color.white;

    // Use this for initialization
    void Start() {

        //Easiest way to use it
        Texture2D generatedQRCode = QRGenerator.EncodeString(textToEncode, darkColor, lightColor);

        //Set the renderer's texture to the generated one
        GetComponent<Renderer>().material.mainTexture = generatedQRCode;
    }
}
