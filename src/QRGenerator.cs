using EasyQRCodeUnity;
using UnityEngine;

/// <summary>
/// Allows you to easily generate a Texture2D QR Code from a given string
/// </summary>
public class QRGenerator : MonoBehaviour {

    /// <summary>
    /// How many pixels should be used for each QR Code module/bit/square
    /// </summary>
    private const int PIXELS_PER_MODULE = 1;

    #region Event Handlers

    /// <summary>
    /// Generates a QR Code from a given text and returns the texture
    /// </summary>
    /// <param name="text">The string that you'd like to encode into the QRCode</param>
    /// <returns></returns>
    public static Texture2D EncodeString(string text) {

        //Create a QR code generator
        QRCodeGenerator qrGen = new QRCodeGenerator();

        //Create the qr code data
        QRCodeData qrCode = qrGen.CreateQrCode(text, QRCodeGenerator.ECCLevel.L, false);

        //Get the graphic 
        return qrCode.GetGraphic(PIXELS_PER_MODULE);
    }

    /// <summary>
    /// Generates a QR Code from a given text and a specified color and returns the texture
    /// </summary>
    /// <param name="text">The string that you'd like to encode into the QRCode</param>
    /// <param name="darkColor">The dark color to use</param>
    /// <param name="lightColor">The light color to use</param>
    /// <returns></returns>
    public static Texture2D EncodeString(string text, Color darkColor, Color lightColor) {

        //Create a QR code generator
        QRCodeGenerator qrGen = new QRCodeGenerator();

        //Create the qr code data
        QRCodeData qrCode = qrGen.CreateQrCode(text, QRCodeGenerator.ECCLevel.L, false);

        //Get the graphic using custom color
        return qrCode.GetGraphic(PIXELS_PER_MODULE, darkColor, lightColor);
    }

    /// <summary>
    /// Generates a QR Code from a given text and a specified color and returns the texture
    /// </summary>
    /// <param name="text">The string that you'd like to encode into the QRCode</param>
    /// <param name="darkColor">The dark color to use</param>
    /// <param name="lightColor">The light color to use</param>
    /// <param name="errorCorrectionLevel">Specifies the error correction level to use when generating the QR code</param>
    /// <returns></returns>
    public static Texture2D EncodeString(string text, Color darkColor, Color lightColor, QRCodeGenerator.ECCLevel errorCorrectionLevel) {

        //Create a QR code generator
        QRCodeGenerator qrGen = new QRCodeGenerator();

        //Create the qr code data
        QRCodeData qrCode = qrGen.CreateQrCode(text, errorCorrectionLevel, false);

        //Get the graphic using custom color
        return qrCode.GetGraphic(PIXELS_PER_MODULE, darkColor, lightColor);
    }

    #endregion

}
