// Stand-ins for the store assets the scripts use: AwesomeCharts (charts keep their data sets and
// entries), UIWidgets (calendar and 24-hour time picker), Bitsplash.DatePicker (multi-date selection),
// EasyQRCodeUnity and QRCoder.Unity (QR textures, encoded by the NuGet package QRCoder),
// UE.Email (records the message in the log; sends nothing) and SixThreeZero.UI (colour picker).
// Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace AwesomeCharts
{
    public class LineEntry
    {
        public float Position;
        public float Value;

        public LineEntry(float position, float value)
        {
            Position = position;
            Value = value;
        }
    }

    public class LineDataSet
    {
        public string Title = "";
        public List<LineEntry> Entries = new List<LineEntry>();

        public void AddEntry(LineEntry entry)
        {
            Entries.Add(entry);
        }

        public void RemoveEntry(int index)
        {
            Entries.RemoveAt(index);
        }
    }

    public class LineData
    {
        public List<LineDataSet> DataSets = new List<LineDataSet>();
    }

    public class LineChart : MonoBehaviour
    {
        public LineData data = new LineData();

        public LineData GetChartData()
        {
            return data;
        }

        /// <summary>
        /// The body is empty here, so nothing is redrawn. In AwesomeCharts this call makes the
        /// chart rebuild its view from its data sets.
        /// </summary>
        public void SetDirty()
        {
        }
    }

    public interface AxisValueFormatter
    {
        string FormatAxisValue(int index, float value, float minValue, float maxValue);
    }

    public class BarChart : MonoBehaviour
    {
        public AxisValueFormatter CustomVerticalAxisValueFormatter;
        public float minValue;
        public float maxValue = 100;
        public int linesCount = 5;

        // The labels of the vertical axis, through the custom formatter when one is set.
        public List<string> VerticalAxisLabels()
        {
            var labels = new List<string>();
            for (int i = 0; i < linesCount; i++)
            {
                float v = minValue + (maxValue - minValue) * i / Math.Max(1, linesCount - 1);
                labels.Add(CustomVerticalAxisValueFormatter != null
                    ? CustomVerticalAxisValueFormatter.FormatAxisValue(i, v, minValue, maxValue)
                    : v.ToString(CultureInfo.CurrentCulture));
            }
            return labels;
        }
    }
}

namespace UIWidgets.Styles
{
    public class Style : ScriptableObject
    {
    }
}

namespace UIWidgets
{
    using UIWidgets.Styles;

    public class Time24 : MonoBehaviour
    {
        public TimeSpan Time;
        public Style style;

        public bool SetStyle(Style s)
        {
            style = s;
            return true;
        }
    }
}

// UIWidgets' calendar; dtpicker.cs names it beside System.Globalization, where only a type of the global
// namespace is found without ambiguity.
public class Calendar : MonoBehaviour
{
    public DateTime Date = DateTime.Today;
    public CultureInfo Culture = CultureInfo.CurrentCulture;
    public UIWidgets.Styles.Style style;

    public bool SetStyle(UIWidgets.Styles.Style s)
    {
        style = s;
        return true;
    }
}

namespace Bitsplash.DatePicker
{
    public class DatePickerSelection
    {
        readonly List<DateTime> items = new List<DateTime>();

        public int Count
        {
            get { return items.Count; }
        }

        public DateTime GetItem(int index)
        {
            return items[index];
        }

        // Picking a date in the calendar toggles it in the selection.
        public void Toggle(DateTime date)
        {
            if (!items.Remove(date.Date))
            {
                items.Add(date.Date);
            }
        }

        public void Clear()
        {
            items.Clear();
        }
    }

    public class DatePickerContent : MonoBehaviour
    {
        public DatePickerSelection Selection = new DatePickerSelection();
    }

    public class DatePickerSettings : MonoBehaviour
    {
        public DatePickerContent Content;
    }
}

namespace QRCoder.Unity
{
    // Renders QRCoder's module matrix (quiet zone included) into a texture, row 0 at the top.
    public class UnityQRCode
    {
        readonly QRCoder.QRCodeData data;

        public UnityQRCode(QRCoder.QRCodeData data)
        {
            this.data = data;
        }

        public Texture2D GetGraphic(int pixelsPerModule, Color darkColor, Color lightColor)
        {
            int n = data.ModuleMatrix.Count;
            int size = n * pixelsPerModule;
            var t = new Texture2D(size, size);
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    bool dark = data.ModuleMatrix[y / pixelsPerModule][x / pixelsPerModule];
                    t.SetPixel(x, size - 1 - y, dark ? darkColor : lightColor);
                }
            }
            t.Apply();
            return t;
        }
    }
}

namespace EasyQRCodeUnity
{
    public class QRCodeData
    {
        readonly QRCoder.Unity.UnityQRCode code;

        internal QRCodeData(QRCoder.QRCodeData data)
        {
            code = new QRCoder.Unity.UnityQRCode(data);
        }

        public Texture2D GetGraphic(int pixelsPerModule)
        {
            return code.GetGraphic(pixelsPerModule, Color.black, Color.white);
        }

        public Texture2D GetGraphic(int pixelsPerModule, Color darkColor, Color lightColor)
        {
            return code.GetGraphic(pixelsPerModule, darkColor, lightColor);
        }
    }

    public class QRCodeGenerator
    {
        public enum ECCLevel
        {
            L
        }

        public QRCodeData CreateQrCode(string plainText, ECCLevel eccLevel, bool forceUtf8)
        {
            using var generator = new QRCoder.QRCodeGenerator();
            return new QRCodeData(generator.CreateQrCode(plainText, (QRCoder.QRCodeGenerator.ECCLevel)eccLevel, forceUtf8));
        }
    }
}

namespace UE.Email
{
    public static class Email
    {
        public static void SendEmail(string from, string to, string subject, string body, string smtpServer, string smtpUser, string smtpPassword)
        {
            Debug.Log("email from " + from + " to " + to + " via " + smtpServer + "\nsubject: " + subject + "\n" + body);
        }
    }
}

namespace SixThreeZero.UI
{
    using UnityEditor.Events;
    using UnityEngine.UI;

    // The colour picker: a panel with the colour as RRGGBB, OK (calls back with the colour typed there
    // and closes) and Cancel (closes).
    public static class UI_ColorPicker
    {
        public static void Display(Color32 color, bool useAlpha, bool closeOnSelect, Action<Color32> onSelected)
        {
            var panel = new GameObject("colorpicker");
            InputField value = part<InputField>(panel, "colorvalue");
            value.text = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
            UnityEventTools.AddPersistentListener(part<Button>(panel, "colorok", "OK").onClick, () =>
            {
                uint v = uint.Parse(value.text, NumberStyles.HexNumber);
                onSelected(new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, 255));
                UnityEngine.Object.Destroy(panel);
            });
            UnityEventTools.AddPersistentListener(part<Button>(panel, "colorcancel", "Cancel").onClick, () => UnityEngine.Object.Destroy(panel));
        }

        static T part<T>(GameObject panel, string name, string label = null) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(panel.transform);
            if (label != null)
            {
                var text = new GameObject("Text");
                text.transform.SetParent(go.transform);
                text.AddComponent<Text>().text = label;
            }
            return go.AddComponent<T>();
        }
    }
}
