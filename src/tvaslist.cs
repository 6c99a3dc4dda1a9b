/*
 * Keeps a list of values as one semicolon-separated string and rebuilds one UI row per entry
 * whenever that string changes. Rows report edits and deletes by position. The list writes the new
 * string back, redraws all rows, and raises `OnTvasChange` for edits and deletes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using System.Linq;


public class tvaslist : MonoBehaviour
{
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;

    /// <summary>
    /// The whole list as "a;b;c". An empty string means no entries.
    /// </summary>
    public string saves;
    public bool candelete;

    public delegate void _OnTvasChange(string tvas);
    public event _OnTvasChange OnTvasChange;

    /// <summary>
    /// Replaces entry `pos`. The redraw and the event happen only when the joined string actually
    /// differs, so retyping the same value does nothing.
    /// </summary>
    public void valchange(int pos, string v)
    {
        string[] items = saves.Split(";");
        if (items.Length > pos)
        {
            List<string> l=items.ToList();
            l[pos] = v;
            items = l.ToArray();
            string s = string.Join(";", items);
            if (saves != s)
            {
                saves = s;
                publishtvas(saves);
                if (OnTvasChange != null)
                {
                    OnTvasChange(saves);
                }
            }
        }
    }

    /// <summary>
    /// Appends a "0" entry and redraws, without raising `OnTvasChange`.
    /// </summary>
    public void onadd()
    {
        if (saves == "")
        {
            saves = "0";
        }
        else
        {
            saves = saves + ";0";
        }
        publishtvas(saves);
    }

    /// <summary>
    /// Removes entry `pos` and always raises the event. Deleting the only entry of "5" leaves "",
    /// which `publishtvas` shows as an empty list.
    /// </summary>
    public void delete(int pos)
    {
        string[] items = saves.Split(";");
        if (items.Length > pos)
        {
            List<string> l = items.ToList();
            l.RemoveAt(pos);
            items = l.ToArray();
            saves = string.Join(";", items);
            publishtvas(saves);
            if (OnTvasChange != null)
            {
                OnTvasChange(saves);
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    public void publishtvas(string s)
    {
        saves = s;
        // Every existing row is destroyed, so row positions always match the current string.
        int c = itemsparent.transform.childCount;
        for (int i = c - 1; i >= 0; i--)
        {
            Destroy(itemsparent.transform.GetChild(i).gameObject);
        }
        // `Split` on "" would yield one empty entry, so the empty case is handled separately to
        // show no rows.
        if(s=="")
        {
            contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, 0);
            return;
        }

        string[] items = s.Split(";");
        for (int i = 0; i < items.Length; i++)
        {
            GameObject newitem = Instantiate(itemmodel, itemsparent.transform);
            newitem.SetActive(true);                     // on n'oublie pas de le sortir de l'inactivité
            tvaitemref ir = newitem.GetComponentInChildren<tvaitemref>();
            // Only the text before the first ':' is shown in the row.
            string[] parts=items[i].Split(":");
            ir.pos = i;
            ir.ifatva.text = parts[0];
            ir.ifatva.interactable = this.candelete;
            ir.deletebutton.SetActive(this.candelete);
        }
        // The content height is 40 units per row: 3 entries give 120.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, items.Length * 40);
    }

    void Update()
    {

    }
}
