/*
 * Edit form for one user. `OnEnable` copies the user record into the input fields, decrypting the
 * password, and `onok` copies the fields back, encrypting the password, before switching back to
 * the user list and raising `OnOk`. `Update` keeps the canvas reference resolution tied to the
 * canvas extents and enables buttons only when their required fields are filled. It can also send
 * the login details by SMS through the cloud's shared events.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;

public class userprops : MonoBehaviour
{
    public pcloud.p_user theuser;
    public bool thisiscreation = false;
    public GameObject okbutton;
    public GameObject propsobj;
    public dlgbox dlg;
    public GameObject sendinvitationsmsbutton;

    public delegate void _OnOk();
    public delegate void _OnCancel();

    public event _OnOk OnOk;
    public event _OnCancel OnCancel;

    public CanvasScaler cs;

    public thezoom tz;
    /// <summary>
    /// Canvas extents as of the last frame. In landscape it holds half the width.
    /// </summary>
    public Vector2 cse;

    public GameObject userprop;
    public GameObject users;

    public pcloud cloud;

    // references pour éditer les propiétés de l'user

    public InputField lastname;
    public InputField firstname;
    public InputField email;
    public InputField phone;
    public InputField postaladdr;
    public InputField pw;
    public status status;

    void Start()
    {
        // Seeds `cse` from the scaler, since `Update` overwrites it every frame afterwards.
        cse.x= cs.referenceResolution.x;
        cse.y = cs.referenceResolution.y;
    }

    public void onerrorsendsms(string s)
    {
        cloud.OnError -= new pcloud._OnError(this.onerrorsendsms);
        cloud.OnSuccess -= new pcloud._OnSuccess(this.onsuccesssendsms);

        dlg.errbox("Echec");
    }

    public void onsuccesssendsms(string s)
    {
        cloud.OnError -= new pcloud._OnError(this.onerrorsendsms);
        cloud.OnSuccess -= new pcloud._OnSuccess(this.onsuccesssendsms);

        dlg.okbox("SMS posté");
    }

    /// <summary>
    /// Handlers are attached before the request. If `sendsms` returns a negative value, they are
    /// removed at once.
    /// </summary>
    public void sendsmsinvitation()
    {
        cloud.OnError += new pcloud._OnError(this.onerrorsendsms);
        cloud.OnSuccess += new pcloud._OnSuccess(this.onsuccesssendsms);
        // The message includes the typed email and the password in clear text.
        if (cloud.sendsms(login.loginid, phone.text, "Bonjour "+firstname.text+"\nMerci de ne pas répondre à ce message.\nVoici vos informations de connexion à Paradise\nIdentifiant:\n"+email.text+"\nMot de passe:\n"+pw.text, login.loginowner) < 0)
        {
            cloud.OnError -= new pcloud._OnError(this.onerrorsendsms);
            cloud.OnSuccess -= new pcloud._OnSuccess(this.onsuccesssendsms);
        }
    }

    void Update()
    {

        if ((Screen.orientation == ScreenOrientation.Portrait) || (Screen.orientation == ScreenOrientation.PortraitUpsideDown))
        {
            Vector2 v= tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            cse = new Vector2(v.x, v.y);
            cs.referenceResolution = new Vector2(cse.x, cse.y);
        }
        else
        {
            Vector2 v = tz.getcanvasxetents(cs.gameObject.GetComponent<Canvas>());
            // In landscape, `cse` takes half the width, but the reference resolution is set back
            // to the full width (`cse.x` * 2).
            cse = new Vector2(v.x / 2, v.y);
            cs.referenceResolution = new Vector2(cse.x * 2, cse.y);
        }
        // The SMS button needs at least 10 phone characters and an '@' after the first email
        // character.
        sendinvitationsmsbutton.SetActive((phone.text.Length >= 10) && (email.text.Length>0) && (email.text.IndexOf('@')>0));
        utility.managetab(propsobj);
        // Confirming requires a first name, a last name and a password, and `onok` stores that
        // password encrypted.
        okbutton.SetActive((firstname.text.Length > 0)&&(lastname.text.Length>0)&&(pw.text.Length>0));
    }

    // action de validation

    public void onok()
    {
        theuser.firstname = firstname.text;
        theuser.lastname = lastname.text;
        theuser.email = email.text;
        theuser.phone = phone.text;
        theuser.postaladd = postaladdr.text;
        theuser.status = status.getui();
        string cryptedpw = "";
        // The encrypted result is written into `cryptedpw` through the ref argument.
        cloud.CryptString(pw.text, ref cryptedpw, 0);
        theuser.pw = cryptedpw;
        userprop.SetActive(false);
        users.SetActive(true);
        if (OnOk != null)
        {
            OnOk();
        }
    }

    public void oncancel()
    {
        users.SetActive(true);
        userprop.SetActive(false);
        if (OnCancel != null)
        {
            OnCancel();
        }
    }

    private void OnEnable() // rafraichit l'apparence 
    {
        firstname.text = theuser.firstname;
        lastname.text = theuser.lastname;
        email.text = theuser.email;
        phone.text = theuser.phone;
        postaladdr.text = theuser.postaladd;
        string clearpw = "";
        // A stored password that does not decrypt fills the field with whatever `DecryptString`
        // leaves in `clearpw`, which starts out empty.
        pcloud.DecryptString(theuser.pw, ref clearpw);
        pw.text = clearpw;
        status.refresh(theuser.status);
    }
}
