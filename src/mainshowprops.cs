/*
 * Drives a screen that creates or edits one show. OnEnable copies theshow into the inputs and
 * sub-lists, and onok parses them back. Update closes the screen one frame after a quit counter is
 * set, then raises OnOk or OnCancel. For an existing show, Update renews a lock on the cloud
 * object every 8 seconds, and ok or cancel wait for a successful unlock before closing. Enabling
 * starts a chain of fetches: rooms, then companies, then users. Update starts each later fetch
 * when the earlier success sets a flag. Team SMS messages are queued, and once the user agrees
 * Update sends one per frame.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Networking;
using UnityEngine.Experimental.Rendering;
using System.Globalization;
using UnityEngine.SceneManagement;
using TMPro;

public class mainshowprops : MonoBehaviour
{
	/// <summary>
	/// The show being edited. Its values are copied into the UI on enable and written back from the
	/// UI in onok.
	/// </summary>
	public pcloud.p_show theshow = new pcloud.p_show();

	public pcloud cloud;

	private int owner = 0;

	public bool iscreating = false;

	/// <summary>
	/// When true, prices and VAT rates cannot be deleted, and Update locks the room, name and date
	/// inputs.
	/// </summary>
	public bool oneormorepaydres = false;

	public Dropdown roomdd;

	public Dropdown companydd;

	public InputField showname;

	public InputField dt;

	public InputField dauteur;

	public InputField frais;

	public InputField shortdesc;

	public InputField longdesc;

	public InputField duration;

	public InputField infosfortickets;

	public GameObject addtvaprcbutton;

	public priceslist pl;

	public tvaslist tl;

	public teamlist tlist;

	public catandcapslist cacl;

	public GameObject reservationsobj;

	public dtpicker dtpicker;

	/// <summary>
	/// Holds theshow.prices as it was before the latest successful onok overwrote it.
	/// </summary>
	public string oldprices;

	/// <summary>
	/// Frame countdown set to 1 when the screen should close. Update decrements it and closes on
	/// reaching zero, which happens on the next frame.
	/// </summary>
	int pleasequitok = 0;

	int pleasequitcancel = 0;

	/// <summary>
	/// Set by the room fetch success so that Update starts the company fetch. The users flag below
	/// follows the same pattern after companies.
	/// </summary>
	bool pleasegetcompanies = false;

	bool pleasegetusers = false;

	public GameObject okbutton;

	public GameObject showpropobj;

	public GameObject sendsmstoteambutton;

	int pushingsms = 0;

	public GameObject waitsendsmspanel;

	public void ontvaschange(string tvas)
	{
		pl.publishprices(pl.getuis(), tvas);
	}

	void OnEnable()
	{
		// Paid reservations forbid deleting price and VAT rows; this must be set before the lists
		// are published.
		pl.candelete = !oneormorepaydres;
		tl.candelete = !oneormorepaydres;
		showname.text = theshow.showname;
		// The date is shown in fr-FR format, the same culture that onok and Update use to parse it
		// back.
		dt.text = theshow.dt.ToString(new CultureInfo("fr-FR"));
		pl.publishprices(theshow.prices, theshow.tva);
		// Subscribed here and removed in OnDisable, so re-enabling the screen does not stack
		// handlers.
		tl.OnTvasChange += ontvaschange;
		tl.publishtvas(theshow.tva);
		dauteur.text = theshow.dauteur.ToString();
		frais.text = theshow.frais.ToString();
		shortdesc.text = theshow.shortdesc;
		longdesc.text = theshow.longdesc;
		tlist.publishpeoples(theshow.peoples);
		duration.text = theshow.duree.ToString();
		infosfortickets.text = theshow.infoforticket;
		cacl.publish(theshow.capacity);
		// Setting this to now makes the first Update that reaches lockaccesstoshow send a lock
		// request at once.
		lastlocktime = System.Environment.TickCount;
		refresh();
	}

	public void OnDisable()
	{
		tl.OnTvasChange -= ontvaschange;
	}

	/// <summary>
	/// v selects the dropdown: 0 for room, 1 for company. Index 0 of each dropdown is the "none"
	/// entry, so id -1 is stored. Index n maps to list entry n-1; for example, room value 3 stores
	/// p_rooms[2].id.
	/// </summary>
	public void onchange(int v)
	{
		switch(v)
		{
		case 0:
			if(roomdd.value == 0)
			{
				theshow.room = -1;
			}
			else
			{
				theshow.room = cloud.p_rooms[roomdd.value - 1].id;
			}
			break;
		case 1:
			if(companydd.value == 0)
			{
				theshow.company = -1;
			}
			else
			{
				theshow.company = cloud.p_companies[companydd.value - 1].id;
			}
			break;
		}
	}

	public delegate void _OnOk();

	public event _OnOk OnOk;

	public delegate void _OnCancel();

	public event _OnCancel OnCancel;

	private void ontpok()
	{
		dt.text = dtpicker.dt.ToString(new CultureInfo("fr-FR"));
		dtpicker.OnOk -= ontpok;
		dtpicker.OnCancel -= ontpcancel;
	}

	private void ontpcancel()
	{
		dtpicker.OnOk -= ontpok;
		dtpicker.OnCancel -= ontpcancel;
	}

	/// <summary>
	/// If the text does not parse, TryParse leaves dtpicker.dt at default(DateTime). The handlers
	/// added here detach themselves on either ok or cancel.
	/// </summary>
	public void onopendatetimepicker()
	{
		DateTime.TryParse(dt.text, new CultureInfo("fr-FR"), DateTimeStyles.None, out dtpicker.dt);
		dtpicker.OnOk += ontpok;
		dtpicker.OnCancel += ontpcancel;
		dtpicker.gameObject.SetActive(true);
	}

	public void onok()
	{
		// Any field that fails to parse aborts the save silently, before the name, prices, VAT
		// rates, team and categories are assigned, so oldprices and prices keep their values.
		if (!DateTime.TryParse(dt.text, new CultureInfo("fr-FR"), DateTimeStyles.None, out theshow.dt))
		{
			return;
		}
		// A comma is replaced by a dot before parsing with the invariant culture, so "12,5" and
		// "12.5" both give 12.5.
		if(!double.TryParse(dauteur.text.Replace(',', '.'),  NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.dauteur))
		{
			return;
		}
		if(!double.TryParse(frais.text.Replace(',', '.'),  NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.frais))
		{
			return;
		}
		if(!int.TryParse(duration.text.Replace(',', '.'),  NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.duree))
		{
			return;
		}
		theshow.showname = showname.text;
		oldprices = theshow.prices;
        theshow.prices = pl.getuis();
		theshow.tva = tl.saves;
		theshow.peoples = tlist.getuis();
		theshow.capacity = cacl.getuis();
		theshow.infoforticket = infosfortickets.text;
		theshow.shortdesc = shortdesc.text;
		theshow.longdesc = longdesc.text;
		// A new show closes straight away. An existing show must be unlocked first, and unlockokok
		// sets the quit counter only when the server confirms. On an unlock error the screen stays
		// open.
		if(iscreating)
		{
			theshow.owner = login.loginowner;
			pleasequitok = 1;
		}
		else
		{
			unlockaccesstoshowok();
		}
	}

	/// <summary>
	/// OnCancel fires once, when the screen closes in Update.
	/// </summary>
	public void oncancel()
	{
		if(iscreating)
		{
			pleasequitcancel = 1;
		}
		else
		{
			unlockaccesstoshowcancel();
		}
	}

	/// <summary>
	/// cur is a position in cloud.p_rooms, not an id; the caller converts it with getroomposfromid.
	/// A cur of -1 selects the "none" entry.
	/// </summary>
	void fillroomdd(int cur)
	{
		roomdd.options = new List<Dropdown.OptionData>();
		Dropdown.OptionData op;
		op = new Dropdown.OptionData();
		op.text = "Aucune. Vous devez choisir une salle...";
		roomdd.options.Add(op);
		for(int i = 0;i < cloud.p_rooms.Count;i++)
		{
			op = new Dropdown.OptionData();
			op.text = cloud.p_rooms[i].name;
			roomdd.options.Add(op);
			if(i == cur)
			{
				roomdd.captionText.text = cloud.p_rooms[i].name;
				roomdd.value = i + 1;
			}
		}
		if(cur == -1)
		{
			roomdd.captionText.text = "Aucune. Vous devez choisir une salle...";
			roomdd.value = 0;
		}
	}

	/// <summary>
	/// Unlike fillroomdd, this takes a company id and converts it to a position itself. A pos of -1
	/// matches no entry, and the -1 check on the id selects "none".
	/// </summary>
	void fillcompanydd(int cur)
	{
		companydd.options = new List<Dropdown.OptionData>();
		Dropdown.OptionData op;
		op = new Dropdown.OptionData();
		op.text = "Aucune. Vous pouvez choisir une compagnie...";
		companydd.options.Add(op);
		// search for pos in companies vector
		int pos = cloud.getcompanyposfromid(cur);
		for(int i = 0;i < cloud.p_companies.Count;i++)
		{
			op = new Dropdown.OptionData();
			op.text = cloud.p_companies[i].name;
			companydd.options.Add(op);
			if(i == pos)
			{
				companydd.captionText.text = cloud.p_companies[i].name;
				companydd.value = i + 1;
			}
		}
		if(cur == -1)
		{
			companydd.captionText.text = "Aucune. Vous pouvez choisir une compagnie...";
			companydd.value = 0;
		}
	}

	/// <summary>
	/// Each response handler detaches both of its own handlers, whether the request succeeded or
	/// failed, so the shared cloud events carry only the pending request.
	/// </summary>
	private void ongetroomsuccess(string s)
	{
		cloud.OnSuccess -= ongetroomsuccess;
		cloud.OnError -= ongetroomError;
		cloud.parserooms(s);
		fillroomdd(cloud.getroomposfromid(theshow.room));
		pleasegetcompanies = true;
	}

	private void ongetroomError(string s)
	{
		cloud.OnSuccess -= ongetroomsuccess;
		cloud.OnError -= ongetroomError;
		Debug.LogError(s);
	}

	private void ongetcompanysuccess(string s)
	{
		cloud.OnSuccess -= ongetcompanysuccess;
		cloud.OnError -= ongetcompanyError;
		cloud.parsecompanies(s);
		fillcompanydd(theshow.company);
		pleasegetusers = true;
	}

	private void ongetcompanyError(string s)
	{
		cloud.OnSuccess -= ongetcompanysuccess;
		cloud.OnError -= ongetcompanyError;
		Debug.LogError(s);
	}

	private void ongetuserssuccess(string s)
	{
		cloud.OnSuccess -= ongetuserssuccess;
		cloud.OnError -= ongetusersError;
		cloud.parseusers(s);
	}

	private void ongetusersError(string s)
	{
		cloud.OnSuccess -= ongetuserssuccess;
		cloud.OnError -= ongetusersError;
		Debug.LogError(s);
	}

	public CanvasScaler cs;

	public thezoom tz;

	public Vector2 cse;

	void Start()
	{
		cse.x = cs.referenceResolution.x;
		cse.y = cs.referenceResolution.y;
	}

	/// <summary>
	/// A negative return means no request was started, so no callback will arrive and the handlers
	/// are removed here.
	/// </summary>
	void refresh()
	{
		cloud.OnSuccess += ongetroomsuccess;
		cloud.OnError += ongetroomError;
		if(cloud.getrooms(login.loginowner, false) < 0)
		{
			cloud.OnSuccess -= ongetroomsuccess;
			cloud.OnError -= ongetroomError;
		}
	}

	private void smssentok(string s)
	{
		cloud.OnSuccess -= smssentok;
		cloud.OnError -= smssenterr;
		pushingsms = 0;
	}

	private void smssenterr(string s)
	{
		cloud.OnSuccess -= smssentok;
		cloud.OnError -= smssenterr;
		pushingsms = 0;
	}

	public void lockok(string s)
	{
		cloud.OnError2 -= lockerr;
		cloud.OnSuccess2 -= lockok;
		Debug.Log("lockok:" + s);
	}

	/// <summary>
	/// An error text starting with "*NO2" runs the cancel path, which unlocks and then closes the
	/// screen. Other errors are only logged.
	/// </summary>
	public void lockerr(string s)
	{
		cloud.OnError2 -= lockerr;
		cloud.OnSuccess2 -= lockok;
		if(s.Length >= 4 && s.Substring(0, 4) == "*NO2")
		{
			oncancel();
		}
		Debug.LogError("lock error:" + s);
	}

	int lastlocktime = 0;

	/// <summary>
	/// Skipped while creating, since the show has no server record to lock. lastlocktime acts as
	/// the next allowed time in TickCount milliseconds. After a request at tick 1000, the next one
	/// goes out on or after tick 9000.
	/// </summary>
	private void lockaccesstoshow()
	{
		if(iscreating)
		{
			return;
		}
		if(System.Environment.TickCount < lastlocktime)
		{
			return;
		}
		cloud.OnError2 += lockerr;
		cloud.OnSuccess2 += lockok;
		if(cloud.lockashow(login.loginid, theshow.id, login.loginowner) < 0)
		{
			cloud.OnError2 -= lockerr;
			cloud.OnSuccess2 -= lockok;
		}
		lastlocktime = System.Environment.TickCount + 8000; // lock again every 8s
	}

	public void unlockokok(string s)
	{
		cloud.OnError2 -= unlockokerr;
		cloud.OnSuccess2 -= unlockokok;
		Debug.Log("unlockok:" + s);
		pleasequitok = 1;
	}

	public void unlockokerr(string s)
	{
		cloud.OnError2 -= unlockokerr;
		cloud.OnSuccess2 -= unlockokok;
		Debug.LogError("unlock error:" + s);
	}

	public void unlockcancelok(string s)
	{
		cloud.OnError2 -= unlockcancelerr;
		cloud.OnSuccess2 -= unlockcancelok;
		Debug.Log("unlockok:" + s);
		pleasequitcancel = 1;
	}

	public void unlockcancelerr(string s)
	{
		cloud.OnError2 -= unlockcancelerr;
		cloud.OnSuccess2 -= unlockcancelok;
		Debug.LogError("unlock error:" + s);
	}

	/// <summary>
	/// Uses the OnSuccess2 and OnError2 events, the same pair the lock uses, so lock and unlock
	/// callbacks are kept apart from the fetch callbacks on OnSuccess and OnError.
	/// </summary>
	private void unlockaccesstoshowok()
	{
		if(iscreating)
		{
			return;
		}
		cloud.OnError2 += unlockokerr;
		cloud.OnSuccess2 += unlockokok;
		if(cloud.unlockashow(login.loginid, theshow.id, login.loginowner) < 0)
		{
			cloud.OnError2 -= unlockokerr;
			cloud.OnSuccess2 -= unlockokok;
		}
	}

	private void unlockaccesstoshowcancel()
	{
		if(iscreating)
		{
			return;
		}
		cloud.OnError2 += unlockcancelerr;
		cloud.OnSuccess2 += unlockcancelok;
		if(cloud.unlockashow(login.loginid, theshow.id, login.loginowner) < 0)
		{
			cloud.OnError2 -= unlockcancelerr;
			cloud.OnSuccess2 -= unlockcancelok;
		}
	}

	public class mtconstraintcompatibility
	{
		public int roleindex;
		public int otherpeopleid;
	}

	public class mtpeople
	{
		public int id;
		public float weight;
		public List<mtconstraintcompatibility> constraints = new List<mtconstraintcompatibility>();
	}

	public class mtitem
	{
		public string role;
		public List<mtpeople> peoples = new List<mtpeople>();
	}

	/// <summary>
	/// mapteam holds one mtitem per role. Each mtitem lists candidate people, each with a weight
	/// and constraints that pair a role index with another person id.
	/// </summary>
	public class mapteam
	{
		public List<mtitem> items = new List<mtitem>();
	}

	/// <summary>
	/// Parallel queues: entry i of the message list goes to entry i of the number list, and Update
	/// removes both heads together.
	/// </summary>
	List<string> smstobesent = new List<string>();
	List<string> smsnumbertobesent = new List<string>();

	int proceedwithsmssend = 0;

	void Update()
	{
		roomdd.interactable = !oneormorepaydres;
		companydd.interactable = true;
		showname.interactable = !oneormorepaydres;
		dt.interactable = !oneormorepaydres;
		// In landscape, cse.x holds half the zoomed width and the reference resolution doubles it
		// back, so cse describes one half of the canvas.
		if(Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
		{
			var zoomedsize = tz.getcanvasxetents(cs.gameObject.GetComponent < Canvas > ());
			cse = new Vector2(zoomedsize.x, zoomedsize.y);
			cs.referenceResolution = new Vector2(cse.x, cse.y);
		}
		else
		{
			var zoomedsize = tz.getcanvasxetents(cs.gameObject.GetComponent < Canvas > ());
			cse = new Vector2(zoomedsize.x / 2, zoomedsize.y);
			cs.referenceResolution = new Vector2(cse.x * 2, cse.y);
		}
		// The lock is renewed only when no quit is pending, so the unlock is not followed by a
		// fresh lock.
		if(pleasequitok > 0)
		{
			if(--pleasequitok == 0)
			{
				gameObject.transform.parent.gameObject.SetActive(false);
				reservationsobj.SetActive(true);
				if(OnOk != null)
				{
					OnOk();
				}
			}
		}
		else if(pleasequitcancel > 0)
		{
			if(--pleasequitcancel == 0)
			{
				gameObject.transform.parent.gameObject.SetActive(false);
				reservationsobj.SetActive(true);
				if(OnCancel != null)
				{
					OnCancel();
				}
			}
		}
		else
		{
			lockaccesstoshow();
		}
		// While sending, each frame sends one queued message and then returns early, skipping the
		// OK button check and any pending fetch. The flag clears once a queue is empty.
		if(proceedwithsmssend > 0)
		{
			waitsendsmspanel.SetActive(true);
			if(smstobesent.Count > 0 && smsnumbertobesent.Count > 0)
			{
				string phone = smsnumbertobesent[0];
				// A leading 0 is replaced by +33; for example, "0123" becomes "+33123".
				if(phone.Substring(0, 1) == "0")
				{
					phone = "+33" + phone.Substring(1, phone.Length - 1);
				}
				StartCoroutine(mainstatsnewv2.sendSms(smstobesent[0], phone));
				smstobesent.RemoveAt(0);
				smsnumbertobesent.RemoveAt(0);
			}
			else
			{
				proceedwithsmssend = 0;
			}
			return;
		}
		else
		{
			waitsendsmspanel.SetActive(false);
			utility.managetab(showpropobj);
		}
		// OK is shown only when a room is chosen, the name is non-empty, and the date, fees and
		// duration parse. These parses also write into theshow on every frame.
		if((theshow.room == -1) || (showname.text.Length == 0) || !DateTime.TryParse(dt.text, new CultureInfo("fr-FR"), DateTimeStyles.None, out theshow.dt) || !double.TryParse(frais.text.Replace(',', '.'),  NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.frais) || !int.TryParse(duration.text.Replace(',', '.'),  NumberStyles.Any, CultureInfo.InvariantCulture, out theshow.duree))
		{
			okbutton.SetActive(false);
		}
		else
		{
			okbutton.SetActive(true);
		}
		if(pleasegetcompanies)
		{
			pleasegetcompanies = false;
			cloud.OnSuccess += ongetcompanysuccess;
			cloud.OnError += ongetcompanyError;
			if(cloud.getcompanies(login.loginowner) < 0)
			{
				cloud.OnSuccess -= ongetcompanysuccess;
				cloud.OnError -= ongetcompanyError;
			}
		}
		if(pleasegetusers)
		{
			pleasegetusers = false;
			cloud.OnSuccess += ongetuserssuccess;
			cloud.OnError += ongetusersError;
			if(cloud.getusers(login.loginowner) < 0)
			{
				cloud.OnSuccess -= ongetuserssuccess;
				cloud.OnError -= ongetusersError;
			}
		}
		return;
	}

	/// <summary>
	/// Works only on the saved team, so unsaved edits in the team list block sending. Unknown user
	/// ids are skipped silently.
	/// </summary>
	public void sendsmstoteam()
	{
		string curpp = tlist.getuis();
		if(theshow.peoples != curpp)
		{
			dlg.okbox("Vous devez valider les modifications effectuées dans la liste des équipiers avant de pouvoir faire ceci");
		}
		else
		{
			// Each team entry is fields joined by ':' and entries are joined by ';'. Field 0 is
			// the user id, field 3 the role and field 4 the confirmed flag. An entry with fewer
			// than 5 fields throws here; an empty team has no entry.
			string[] pts = theshow.peoples.Split(';', StringSplitOptions.RemoveEmptyEntries);
			string txt = "";
			int cpt2send = 0;
			for(int i = 0;i < pts.Length;i++)
			{
				string[] fields = pts[i].Split(':');
				int id = -1;
				string role = "";
				int confirmed = 0;
				int.TryParse(fields[0], out id);
				role = fields[3];
				int.TryParse(fields[4], out confirmed);

				int pos = cloud.getuserposfromid(id);
				if(pos >= 0)
				{
					// Only unconfirmed members whose role is "Comédien" or "Régisseur" and whose
					// phone has at least 10 characters are queued. Confirmed members of any role
					// are only reported.
					if(confirmed == 0)
					{
						if((role == "Comédien") || (role == "Régisseur"))
						{
							if(cloud.p_users[pos].phone.Length >= 10)
							{
								string par = "";
								// The owner, show id and user id are encrypted into par, which is
								// appended to the link in the message.
								cloud.CryptString("USEROK*" + login.loginowner.ToString() + "*" + theshow.id.ToString() + "*" + cloud.p_users[pos].id.ToString(), ref par, 0);
								txt = txt + "Envoi à " + cloud.p_users[pos].firstname + " " + cloud.p_users[pos].lastname + ".\n";
								string smstext = "Bonjour " + cloud.p_users[pos].firstname + ". Merci de confirmer votre disponibilité en cliquant sur le lien pour " + theshow.showname + " Date et heure: " + theshow.dt.ToString("f",  new CultureInfo("fr-FR")) + " Lieu: " + cloud.p_rooms[cloud.getroomposfromid(theshow.room)].name + " Le lien: https://tickets.example/p_/_pxyz2.php?r=" + par;
								smstobesent.Add(smstext);
								smsnumbertobesent.Add(cloud.p_users[pos].phone);
								cpt2send++;
							}
							else
							{
								txt = txt + "L'équipier " + cloud.p_users[pos].firstname + " " + cloud.p_users[pos].lastname + " ne possède pas de numéro de téléphone.\n";
							}
						}
					}
					else
					{
						txt = txt + "Déjà confirmé pour " + cloud.p_users[pos].firstname + " " + cloud.p_users[pos].lastname + ".\n";
					}
				}
			}
			// txt is empty when no member was reported, for example an empty team or only
			// unconfirmed members in other roles.
			if(txt != "")
			{
				if(cpt2send == 0)
				{
					dlg.okbox(txt + "\nRien à envoyer");
				}
				else
				{
					dlg.OnDlgResult += onresultsendsmsdlg;
					dlg.okcancelbox(txt + "\n" + cpt2send.ToString() + " SMS à envoyer.\nContinuer ?");
				}
			}
			else
			{
				dlg.okbox("Aucun équipier concerné");
			}
		}
	}

	public dlgbox dlg;

	/// <summary>
	/// Result 0 lets Update start sending. Any other result drops the whole queue.
	/// </summary>
	public void onresultsendsmsdlg(int r)
	{
		dlg.OnDlgResult -= onresultsendsmsdlg;
		if(r == 0)
		{
			proceedwithsmssend = 1;
		}
		else
		{
			// remove all sms
			smstobesent = new List<string>();
			smsnumbertobesent = new List<string>();
		}
	}
}
