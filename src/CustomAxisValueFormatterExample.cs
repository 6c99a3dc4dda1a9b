/*
 * Installs a formatter on the assigned bar chart so vertical-axis labels show whole-number values
 * followed by " $". It runs in edit mode too, so the labels also change in the editor.
 */
using AwesomeCharts;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CustomAxisValueFormatterExample : MonoBehaviour
{
    public BarChart barChart;

    private void Start()
    {
        SetupCustomValueFormatter();
    }

    private void SetupCustomValueFormatter()
    {
        if(barChart == null) return;
		
        barChart.CustomVerticalAxisValueFormatter = new PriceValueFormatter();
    }

    private class PriceValueFormatter : AxisValueFormatter
    {
        public string FormatAxisValue(int index, float value, float minValue, float maxValue)
        {
            // "F0" rounds to no decimals, so 12.6 is shown as "13 $".
            return value.ToString("F0") + " $";
        }
    }
}
