using AwesomeCharts;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds references to one chart bar's image and button.
/// </summary>
public class Bar : MonoBehaviour
{
    public Image image;
    public Button button;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Only the image is tinted; the button's own colors stay as they are.
    /// </summary>
    public void SetColor(Color color)
    {
        image.color = color;
    }
}
