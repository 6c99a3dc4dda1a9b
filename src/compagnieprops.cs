/*
 * Edits one company record. OnEnable copies the fields of thecompagnie into the input fields. onok
 * writes them back and swaps the panels, while oncancel swaps the panels without writing anything.
 * Each frame it also resizes the canvas reference resolution for the current orientation and shows
 * the OK button only while a name is filled in. Both outcomes raise an event so the opener can
 * react.
 */
using UnityEngine;
using UnityEngine.UI;

public class compagnieprops : MonoBehaviour
{
    public pcloud.p_company thecompagnie;
    public bool thisiscreation;
    public GameObject okbutton;
    public GameObject propsobj;
    public dlgbox dlg;
    public delegate void _OnOk();
    public delegate void _OnCancel();
    public CanvasScaler cs;
    public thezoom tz;
    public Vector2 cse;
    public GameObject compagnieprop;
    public GameObject compagnies;
    public pcloud cloud;

    public InputField name;
    public InputField responsable;
    public InputField email;
    public InputField phone;
    public InputField postaladdr;
    public InputField ville;
    public InputField cp;
    public InputField pays;




    // Start is called before the first frame update
    void Start()
    {
        // Seeds cse from the inspector resolution; Update overwrites it from the first frame on.
        cse.x = cs.referenceResolution.x;
        cse.y = cs.referenceResolution.y;
    }

    // Update is called once per frame
    void Update()
    {
        if (Screen.orientation == ScreenOrientation.Landscape || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            Vector2 zoomedsize = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(zoomedsize.x, zoomedsize.y);
            cs.referenceResolution = new Vector2(cse.x, cse.y);
        }
        else
        {
            // In portrait, cse holds half the zoomed width while the reference resolution keeps
            // the full width. For example, extents of 1080×1920 give cse 540×1920 and a reference
            // resolution of 1080×1920.
            Vector2 zoomedsize = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(zoomedsize.x / 2, zoomedsize.y);
            cs.referenceResolution = new Vector2(cse.x * 2, cse.y);
        }

        utility.managetab(propsobj);

        // A company cannot be confirmed while its name is empty.
        okbutton.SetActive(name.text.Length > 0);
    }

    //fonctions permettant de binder des callbacks pour activer des fonctions lors d'évennements
    public event _OnOk OnOk;
    public event _OnCancel OnCancel;

    public void onok()
    {
        thecompagnie.name = name.text;
        thecompagnie.responsable = responsable.text;
        thecompagnie.emailaddress = email.text;
        thecompagnie.tel = phone.text;
        thecompagnie.postaladdress = postaladdr.text;
        thecompagnie.town = ville.text;
        thecompagnie.cp = cp.text;
        thecompagnie.pays = pays.text;
       

        compagnieprop.SetActive(false);
        compagnies.SetActive(true);
        if (OnOk != null)
        {
            OnOk();
        }
    }

    public void oncancel()
    {
        compagnies.SetActive(true);
        compagnieprop.SetActive(false);
        if (OnCancel != null) {
            OnCancel();
        }
    }

    /// <summary>
    /// Runs each time the panel is shown, so thecompagnie must be assigned before the panel is
    /// activated.
    /// </summary>
    private void OnEnable()
    {
        name.text = thecompagnie.name;
        responsable.text = thecompagnie.responsable;
        email.text = thecompagnie.emailaddress;
        phone.text = thecompagnie.tel;
        postaladdr.text = thecompagnie.postaladdress;
        ville.text = thecompagnie.town;
        cp.text=thecompagnie.cp;
        pays.text = thecompagnie.pays;
    }

}
