// What a scene file holds, built in code: objects, components, field references and persistent
// event listeners (copied by Instantiate, as a scene's are).
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Creates UI objects in code instead of loading them. obj makes a GameObject, optionally under a
/// parent and inactive, add puts one component on it, and every other helper builds on add. The
/// button, input and dropdown helpers put an Image on the widget's own object, and captions go on
/// child text objects. Handlers are stored with UnityEventTools as persistent listeners, not as
/// runtime AddListener calls. No helper sets a size, position, font or colour.
/// </summary>
static class ui
{
    public static GameObject obj(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform);
        }
        // This sets only the object's own flag. Under an inactive parent the object stays inactive
        // in the hierarchy even when active is true.
        go.SetActive(active);
        return go;
    }

    public static T add<T>(string name, GameObject parent = null, bool active = true) where T : Component
    {
        return obj(name, parent, active).AddComponent<T>();
    }

    // A root object with a Canvas and its CanvasScaler.
    public static Canvas canvas(string name)
    {
        Canvas c = add<Canvas>(name);
        c.gameObject.AddComponent<CanvasScaler>();
        return c;
    }

    public static Text text(GameObject parent, string name, string value = "")
    {
        Text t = add<Text>(name, parent);
        t.text = value;
        return t;
    }

    public static TMP_Text tmptext(GameObject parent, string name, string value = "")
    {
        TMP_Text t = add<TextMeshProUGUI>(name, parent);
        t.text = value;
        return t;
    }

    public static Image image(GameObject parent, string name)
    {
        return add<Image>(name, parent);
    }

    public static Button button(GameObject parent, string name, string label, UnityAction onclick = null, bool active = true)
    {
        Button b = add<Button>(name, parent, active);
        // A GameObject can hold only one Graphic, so the Image goes on the button itself and the
        // label Text goes on a child named "Text".
        b.gameObject.AddComponent<Image>();
        text(b.gameObject, "Text", label);
        if (onclick != null)
        {
            UnityEventTools.AddPersistentListener(b.onClick, onclick);
        }
        return b;
    }

    public static Button button(GameObject parent, string name, string label, UnityAction<int> onclick, int argument)
    {
        // The button is built with no void listener, so a click carries just this one persistent
        // call. With argument 3, a click runs onclick(3).
        Button b = button(parent, name, label);
        UnityEventTools.AddIntPersistentListener(b.onClick, onclick, argument);
        return b;
    }

    public static Toggle toggle(GameObject parent, string name, string label, UnityAction onchange = null, bool active = true)
    {
        Toggle t = add<Toggle>(name, parent, active);
        text(t.gameObject, "Label", label);
        if (onchange != null)
        {
            // A void listener drops the new value, so the handler has to read isOn from the toggle
            // itself. input, tmpinput, dropdown and tmpdropdown register their handlers the same
            // way.
            UnityEventTools.AddVoidPersistentListener(t.onValueChanged, onchange);
        }
        return t;
    }

    public static InputField input(GameObject parent, string name, UnityAction onchange = null)
    {
        InputField f = add<InputField>(name, parent);
        f.gameObject.AddComponent<Image>();
        if (onchange != null)
        {
            UnityEventTools.AddVoidPersistentListener(f.onValueChanged, onchange);
        }
        return f;
    }

    public static TMP_InputField tmpinput(GameObject parent, string name, UnityAction onchange = null)
    {
        TMP_InputField f = add<TMP_InputField>(name, parent);
        f.gameObject.AddComponent<Image>();
        if (onchange != null)
        {
            UnityEventTools.AddVoidPersistentListener(f.onValueChanged, onchange);
        }
        return f;
    }

    public static Dropdown dropdown(GameObject parent, string name, UnityAction onchange, params string[] options)
    {
        Dropdown d = add<Dropdown>(name, parent);
        d.gameObject.AddComponent<Image>();
        // The caption is assigned before AddOptions, so the label is already in place when options
        // are added. With no options passed, the list stays empty.
        d.captionText = text(d.gameObject, "Label");
        d.AddOptions(new System.Collections.Generic.List<string>(options));
        if (onchange != null)
        {
            UnityEventTools.AddVoidPersistentListener(d.onValueChanged, onchange);
        }
        return d;
    }

    public static TMP_Dropdown tmpdropdown(GameObject parent, string name, UnityAction onchange, params string[] options)
    {
        TMP_Dropdown d = add<TMP_Dropdown>(name, parent);
        d.gameObject.AddComponent<Image>();
        d.captionText = tmptext(d.gameObject, "Label");
        d.AddOptions(new System.Collections.Generic.List<string>(options));
        if (onchange != null)
        {
            UnityEventTools.AddVoidPersistentListener(d.onValueChanged, onchange);
        }
        return d;
    }
}
