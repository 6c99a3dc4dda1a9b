// The screen, the mouse and the keyboard of the stand-in player: `show` prints what is visible,
// with a number in front of each control; `click`, `type`, `pick` and `key` act on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using AwesomeCharts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Control numbers given to click, type and pick refer to the list built by the latest show, so
/// show should run again after the screen changes.
/// </summary>
static class screen
{
    /// <summary>
    /// controls[n - 1] holds the control printed as [n] by the latest show.
    /// </summary>
    static List<Component> controls = new List<Component>();

    static bool iscontrol(Component c)
    {
        // Only these six kinds get a number, and an object that carries several of them is counted
        // once, by the first one GetComponents returns.
        return c is Button || c is Toggle || c is InputField || c is TMP_InputField || c is Dropdown || c is TMP_Dropdown;
    }

    // The visible screen as text.
    public static string show()
    {
        var sb = new StringBuilder();
        // The list is replaced on each call, so numbering restarts at 1 and follows depth-first
        // order: roots in the order AllObjects gives them, then children.
        controls = new List<Component>();
        // ToList takes a snapshot of the roots before any of them is walked.
        foreach (GameObject root in Engine.AllObjects().Where(g => g.transform.parent == null).ToList())
        {
            walk(root, sb, false);
        }
        return sb.ToString();
    }

    static string label(GameObject go)
    {
        var parts = new List<string>();
        foreach (Transform child in go.transform)
        {
            labels(child.gameObject, parts);
        }
        // Empty texts are dropped, so a button whose child texts are "OK" and "" is labelled just
        // "OK".
        return string.Join(" ", parts.Where(p => p.Length > 0));
    }

    static void labels(GameObject go, List<string> parts)
    {
        // The search stops at inactive objects and at nested controls, so a toggle's text inside a
        // button does not become part of the button's label.
        if (!go.activeInHierarchy || go.GetComponents<Component>().Any(iscontrol))
        {
            return;
        }
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is Text t)
            {
                parts.Add(t.text);
            }
            else if (c is TMP_Text tt)
            {
                parts.Add(tt.text);
            }
        }
        foreach (Transform child in go.transform)
        {
            labels(child.gameObject, parts);
        }
    }

    static string options(IEnumerable<string> list)
    {
        // For options "Aucun" and "Rapports" this returns "[0:Aucun | 1:Rapports]", and these are
        // the indices that pick expects.
        return "[" + string.Join(" | ", list.Select((o, i) => i + ":" + o)) + "]";
    }

    static void walk(GameObject go, StringBuilder sb, bool inlabel)
    {
        if (!go.activeInHierarchy)
        {
            return;
        }
        Component control = go.GetComponents<Component>().FirstOrDefault(iscontrol);
        if (control != null)
        {
            controls.Add(control);
            // The number is the count after adding, so it is 1-based.
            string n = "[" + controls.Count + "] ";
            switch (control)
            {
                case Button b:
                    sb.AppendLine(n + "button " + go.name + " \"" + label(go) + "\"" + (b.interactable ? "" : " (disabled)"));
                    break;
                case Toggle t:
                    sb.AppendLine(n + "toggle " + go.name + " " + (t.isOn ? "on" : "off") + " \"" + label(go) + "\"");
                    break;
                case InputField f:
                    // Password fields print one star for each character instead of the text.
                    sb.AppendLine(n + "input " + go.name + " \"" + (f.inputType == InputField.InputType.Password ? new string('*', f.text.Length) : f.text) + "\"" + (f.interactable ? "" : " (disabled)"));
                    break;
                case TMP_InputField f:
                    sb.AppendLine(n + "input " + go.name + " \"" + f.text + "\"" + (f.interactable ? "" : " (disabled)"));
                    break;
                case Dropdown d:
                    sb.AppendLine(n + "dropdown " + go.name + " = " + d.value + " " + options(d.options.Select(o => o.text)) + (d.interactable ? "" : " (disabled)"));
                    break;
                case TMP_Dropdown d:
                    sb.AppendLine(n + "dropdown " + go.name + " = " + d.value + " " + options(d.options.Select(o => o.text)) + (d.interactable ? "" : " (disabled)"));
                    break;
            }
            // Texts under a control make up its label, so below this point walk stops printing
            // Text and TMP_Text; images, charts and textures still print.
            inlabel = true;
        }
        foreach (Component c in go.GetComponents<Component>())
        {
            if (!inlabel && c is Text t && t.text.Length > 0)
            {
                sb.AppendLine(t.text);
            }
            else if (!inlabel && c is TMP_Text tt && tt.text.Length > 0)
            {
                sb.AppendLine(tt.text);
            }
            else if (c is Image i && i.color != Color.white)
            {
                Color32 k = i.color;
                // Colours are printed as six hex digits of the Color32 red, green and blue bytes;
                // alpha is left out.
                sb.AppendLine("(" + go.name + " #" + k.r.ToString("X2") + k.g.ToString("X2") + k.b.ToString("X2") + ")");
            }
            else if (c is LineChart lc)
            {
                foreach (LineDataSet set in lc.GetChartData().DataSets)
                {
                    sb.AppendLine("chart " + go.name + " " + set.Title + ": " + string.Join(" ", set.Entries.Select(e => e.Position.ToString(CultureInfo.InvariantCulture) + "=" + e.Value.ToString(CultureInfo.InvariantCulture))));
                }
            }
            else if (c is BarChart bc)
            {
                sb.AppendLine("chart " + go.name + " axis: " + string.Join(" | ", bc.VerticalAxisLabels()));
            }
            else if (c is Renderer r && r.material.mainTexture != null)
            {
                // Only renderers whose material has a main texture print, given as width by
                // height.
                sb.AppendLine("texture " + go.name + " " + r.material.mainTexture.width + "x" + r.material.mainTexture.height);
            }
        }
        foreach (Transform child in go.transform)
        {
            walk(child.gameObject, sb, inlabel);
        }
    }

    static Component control(string number)
    {
        // If nothing has been shown yet, show runs once without printing, just to number the
        // controls.
        if (controls.Count == 0)
        {
            show();
        }
        // int.Parse throws on anything that is not a number, and execute catches it.
        int n = int.Parse(number, CultureInfo.InvariantCulture);
        if (n < 1 || n > controls.Count)
        {
            throw new ArgumentException("no control " + n);
        }
        Component c = controls[n - 1];
        // !c uses Unity's destroyed-object check, so controls destroyed since the last show are
        // caught as well as hidden ones.
        if (!c || !c.gameObject.activeInHierarchy)
        {
            throw new ArgumentException("control " + n + " is no longer on screen; run show");
        }
        return c;
    }

    // Clicks a button or flips a toggle.
    public static void click(Component c)
    {
        // A click on a disabled control does nothing and reports nothing, whereas type and pick
        // throw.
        if (c is Selectable s && !s.interactable)
        {
            return;
        }
        if (c is Button b)
        {
            b.onClick.Invoke();
        }
        else if (c is Toggle t)
        {
            t.isOn = !t.isOn;
        }
        else if (c is InputField f)
        {
            // Clicking an input field only gives it the focus; its text stays the same.
            f.Select();
        }
        else if (c is TMP_InputField tf)
        {
            tf.Select();
        }
    }

    // Types into an input field: it takes the focus, its text changes, then editing ends.
    public static void type(Component c, string value)
    {
        if (c is Selectable s && !s.interactable)
        {
            throw new ArgumentException("control is disabled");
        }
        if (c is InputField f)
        {
            f.Select();
            // After setting the text, onEndEdit is invoked by hand with the final text, so
            // handlers wired to end of edit, such as the statistics filters, run.
            f.text = value;
            f.onEndEdit.Invoke(f.text);
        }
        else if (c is TMP_InputField tf)
        {
            tf.Select();
            tf.text = value;
            tf.onEndEdit.Invoke(tf.text);
        }
        else
        {
            throw new ArgumentException("not an input field");
        }
    }

    public static void pick(Component c, int index)
    {
        if (c is Selectable s && !s.interactable)
        {
            throw new ArgumentException("control is disabled");
        }
        if (c is Dropdown d)
        {
            // Setting value goes through the dropdown's own setter, which raises onValueChanged
            // when the value changes.
            d.value = index;
        }
        else if (c is TMP_Dropdown td)
        {
            td.value = index;
        }
        else
        {
            throw new ArgumentException("not a dropdown");
        }
    }

    // Runs frames for `seconds`, or, with no number, until no web request has been in flight for a
    // few frames (at most a minute).
    public static void wait(Action frame, string seconds)
    {
        if (seconds != null)
        {
            // Frames run at 50 per second, so "2.5" runs 125 frames, and a negative number runs
            // none.
            int frames = (int)(double.Parse(seconds, CultureInfo.InvariantCulture) * 50);
            for (int i = 0; i < frames; i++)
            {
                frame();
            }
            return;
        }
        int idle = 0;
        // This runs up to 3000 frames and stops after 15 frames in a row with nothing in flight;
        // any frame with a request in flight resets the count to 0.
        for (int i = 0; i < 3000 && idle < 15; i++)
        {
            frame();
            idle = Engine.RequestsInFlight == 0 ? idle + 1 : 0;
        }
    }

    // Runs one console command; false on quit.
    public static bool execute(string line, Action frame, TextWriter output)
    {
        // The line splits into at most three words, so "type 4 Jean Dupont" keeps "Jean Dupont" as
        // one value; extra spaces between the first words are dropped.
        string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        try
        {
            switch (words[0])
            {
                case "quit":
                    return false;
                case "show":
                    output.Write(show());
                    break;
                case "click":
                    click(control(words[1]));
                    frame();
                    break;
                case "type":
                    // Text left out types an empty string; a missing control number throws, and
                    // the error is caught below.
                    type(control(words[1]), words.Length > 2 ? words[2] : "");
                    frame();
                    break;
                case "pick":
                    pick(control(words[1]), int.Parse(words[2], CultureInfo.InvariantCulture));
                    frame();
                    break;
                case "key":
                    // Key names are parsed without regard to case, so "return" and "Return" both
                    // work.
                    Input.PressKey(Enum.Parse<KeyCode>(words[1], true));
                    frame();
                    break;
                case "wait":
                    wait(frame, words.Length > 1 ? words[1] : null);
                    break;
                default:
                    output.WriteLine("commands: show, click N, type N text, pick N index, key Return, wait [seconds], quit");
                    break;
            }
        }
        catch (Exception e)
        {
            // Errors from handlers invoked through reflection arrive wrapped in a
            // TargetInvocationException, so the inner exception is the one logged and printed.
            Exception inner = e is System.Reflection.TargetInvocationException t ? t.InnerException : e;
            Debug.LogException(inner);
            output.WriteLine("error: " + inner.Message);
        }
        // Failed commands still return true so the console keeps going; only quit returns false.
        return true;
    }
}
