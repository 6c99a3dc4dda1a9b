/*
 * Keeps the price items as one string, with records split by ";" and fields by ":", and rebuilds
 * the item objects from it. publishprices destroys and recreates every child from the string,
 * while getuis reads the current child fields back into the same format; onadd, delete and
 * valchange each edit the string and then republish it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class priceslist : MonoBehaviour
{
    public GameObject itemmodel;
    public GameObject itemsparent;
    public RectTransform contentrc;
    public bool candelete;
    public string saves;
    public string savetva;
    /// <summary>
    /// Replaces the whole record at index pos with v in the stored string rather than the UI, then
    /// rebuilds; an index past the end changes nothing.
    /// </summary>
    public void valchange(int pos, string v)
    {
        string[] arr = saves.Split(";");
        if (arr.Length > pos)
        {
            List<string> list = arr.ToList();
            list[pos]=v;
            arr = list.ToArray();
            saves = string.Join(";", arr);
            publishprices(saves, savetva);
        }
        
    }
    /// <summary>
    /// Builds one record per child, in child order, as name:price:type index:tva
    /// index:capacity:color.
    /// </summary>
    public string getuis()
    {
        string res = "";
        for (int i=0;i< itemsparent.transform.childCount;i++)
        {
            GameObject go = itemsparent.transform.GetChild(i).gameObject;
            priceitemref iref = go.GetComponentInChildren<priceitemref>();
            if (res.Length > 0)
            {
                res += ";";

            }
            res += iref.ifname.text;
            res += ":";
            res += iref.ifprice.text;
            res += ":";
            res += iref.ddtype.value;
            res += ":";
            res += iref.ddtva.value;
            res += ":";
            res += iref.ifcapacity.text;
            res += ":";
            Color32 c = iref.color.color;
            // Packs red into the low byte with green and blue above it, and forces alpha to 255;
            // red 255, green 128, blue 0 gives 4278223103.
            uint co = c.r;
            co |= (uint)c.g << 8;
            co |= (uint)c.b << 16;
            co |= 0xFF000000u;
            res += co;
            
        }
        return res;
    }
    /// <summary>
    /// Starts from the UI so unsaved edits survive, then appends a record with an empty name, zeros
    /// and no color field, which shows as gray.
    /// </summary>
    public void onadd()
    {
        saves = getuis();
        if (saves == "")
        {
            saves = ":0:0:0:0"; 
        }
        else {
            saves += ";:0:0:0:0";

        }
        publishprices(saves, savetva);
    }
    public  void delete(int pos)
    {
        // Reads from the UI rather than saves, so edits made since the last publish are kept for
        // the remaining items.
        string[] arr = getuis().Split(";");
        if (arr.Length > pos)
        {
            List<string> list = arr.ToList();
            list.RemoveAt(pos);
            arr = list.ToArray();
            saves = string.Join(";", arr);
            publishprices(saves, savetva);
        }

    }
    public void publishprices(string s, string tva)
    {
        saves = s;
        savetva = tva;
        string[] tvas = tva.Split(";");
        string[] prices = s.Split(";");
        // Counts down so that removing children does not shift the indices still to be visited.
        for (int i = itemsparent.transform.childCount-1; i >= 0 ; i--)
        {
            Destroy(itemsparent.transform.GetChild(i).gameObject);
        }
        if (s=="")
        {
            contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, 0);
            return;
        }
        for (int i = 0; i < prices.Length; i++)
        {
            string[] data = prices[i].Split(":");
            // Records with fewer than five fields create no item, yet their index still counts for
            // pos.
            if (data.Length >=5)
            {
                var newItem = Instantiate(itemmodel,itemsparent.transform);
                newItem.SetActive(true);
                priceitemref item = newItem.GetComponentInChildren<priceitemref>();
                item.pos = i;
                item.deletebutton.SetActive(candelete);
                item.ifname.text = data[0];
                item.ifprice.text = data[1];
                int val = 0;
                int.TryParse(data[2], out val);
                item.ddtype.value = val;
                // Every item gets the full tva list as its dropdown options, and the stored index
                // picks one.
                item.ddtva.options = new List<Dropdown.OptionData>();
                for (int j=0;j<tvas.Length;j++)
                {
                    Dropdown.OptionData option = new Dropdown.OptionData(tvas[j]);
                    item.ddtva.options.Add(option);
                }
                int tva2 = 0;
                int.TryParse(data[3], out tva2);
                item.ddtva.value = tva2;
                item.ifcapacity.text = data[4];
                if (data.Length >= 6)
                {
                    uint colorvalue = uint.MaxValue;
                    // If parsing fails the value becomes 0, so all four channels, alpha included,
                    // are zero.
                    uint.TryParse(data[5], out colorvalue);
                    item.color.color = new Color32((byte)colorvalue, (byte)(colorvalue >> 8), (byte)(colorvalue >> 16), (byte)(colorvalue >> 24));
                }
                else {
                    item.color.color = Color.gray;
                }

            }
        }
        // Height is 40 per record, counting any record skipped for having too few fields.
        contentrc.sizeDelta = new Vector2(contentrc.sizeDelta.x, prices.Length*40);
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
