/*
 * Keeps an editable list of name/capacity rows as one string of the form
 * name:capacity;name:capacity. getuis reads that string back from the row widgets, onadd and
 * delete edit it, and publish destroys every row and rebuilds the list from it. Each change
 * therefore goes through a full rebuild, which renumbers pos from 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class catandcapslist : MonoBehaviour
{
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;
    string saves;

    public string getuis()
    {
        string r = "";

        for (int child = 0; child < itemsparent.transform.childCount; child++)
        {
            catandcapitemref itemref = itemsparent.transform.GetChild(child).gameObject.GetComponentInChildren<catandcapitemref>();

            // Neither part is escaped, so a ';' or ':' typed into a field splits into extra parts
            // the next time the string is parsed.
            if (r.Length>0) r += ";";
            r += itemref.ifname.text;
            r += ":";
            r += itemref.ifcapacity.text;

        }

        return r;
    }

    public void onadd()
    {
        saves = getuis();
        // Appends an entry with an empty name and capacity 0, so "a:5" becomes "a:5;:0".
        if (saves == "")
        {
            saves = ":0";
        } else
        {
            saves += ";:0";
        }
        publish(saves);
    }

    public void delete(int pos)
    {
        string[] groups = getuis().Split(';');
        // Deleting pos 1 from "a:1;b:2;c:3" publishes "a:1;c:3".
        if (groups.Length>pos)
        {
            List<string> list = new List<string>(groups);
            list.RemoveAt(pos);
            groups = list.ToArray();
            saves = string.Join(';',groups);
            publish(saves);
        }
    }

    public void publish(string s)
    {
        if (s == null) return;
        saves = s;
        string[] groups = s.Split(';');


        //clear list
        for (int child = itemsparent.transform.childCount - 1; child >= 0; child--)
        {
            Destroy(itemsparent.transform.GetChild(child).gameObject);
        }

        if (s == "")
        {
            contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, 0);
            return;
        }
        for (int itemindex = 0; itemindex < groups.Length; itemindex++)
        {
            string[] item = groups[itemindex].Split(':');
            // A group without a ':' gets no row, but the height below still counts it: "a:1;b"
            // gives one row and a height of 80 units.
            if (item.Length >= 2)
            {
                GameObject newitem = Instantiate(itemmodel, itemsparent.transform);
                newitem.SetActive(true);
                catandcapitemref itemref = newitem.GetComponentInChildren<catandcapitemref>();
                itemref.pos = itemindex;
                itemref.ifname.text = item[0];
                itemref.ifcapacity.text = item[1];

            }
        }

        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, groups.Length * 40);
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
