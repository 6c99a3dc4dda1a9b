/*
 * Shows the shows of a date range as one horizontal row of tiles per day, with booking counts,
 * revenue, fill colours and a status checklist on each tile, plus global totals, a two-week
 * revenue chart and a list of the latest reservations. Update runs a polled state machine: refresh
 * loads users, companies, rooms and shows and builds the tiles, then refresh2 loads their
 * reservations and fills in the figures, then scan checks server dirty counters every 5 s to
 * decide whether either stage must run again. Each request through the shared pcloud instance
 * subscribes a success and error handler pair. Each handler detaches both and sets an int flag (0
 * pending, 1 done, -1 failed) that the coroutine waits on. The edit panel parses and rewrites a
 * show's status string and saves it with setshowstatus. The static pleaserefresh flag is the
 * shared request for a full rebuild.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Text;
using System.Globalization;
using AwesomeCharts;

public class mainstatsnewv2 : MonoBehaviour {

	/// <summary>
	/// Request gateway and cache: p_shows, p_rooms, p_users, p_companies and p_reserves are filled
	/// by its parse methods and indexed by position throughout this class.
	/// </summary>
	public pcloud cloud;
	public LineChart lc;
	public TMP_Dropdown predefdd;
	/// <summary>
	/// Owner id at Start; onback writes it back, so an owner picked in the dropdown lasts only
	/// while this screen is open.
	/// </summary>
	int saveowner;
	public GameObject ddownerslist;

	/// <summary>
	/// Stage states: 0 means start it, 1 means running, 2 means finished and -1 means a load
	/// failed. Any value below 1 makes Update start the stage again. resaliststat moves only after
	/// showliststat reaches 2.
	/// </summary>
	int showliststat = 0;
	int resaliststat = 0;

	/// <summary>
	/// Most recent reservations, newest first, kept by addreservetolast and shown by refresh2; the
	/// list is not cleared between runs.
	/// </summary>
	private List<pcloud.p_reserve> lastreserves = new List<pcloud.p_reserve>();
	private int nlasterserve = 20;
	/// <summary>
	/// Static so the scene that openshow loads can read which show was picked.
	/// </summary>
	public static int editshowid = -1;

	private void doit() {
	}

	/// <summary>
	/// Fills the two date filters for the preset chosen in predefdd and sets pleaserefresh. Text is
	/// written in fr-FR form (day/month/year) because refresh parses it back with the same culture.
	/// dtn is today at 00:00:00 and dte is today at 23:59:59, so every range covers whole days.
	/// </summary>
	public void onpredef() {
		DateTime dtn = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
		DateTime dte = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

		switch (predefdd.value) {
			case 0:
				// Presets 0 and 3 give the same range: from 8 days before today to the end of the
				// 15th day after today.
				startdatefilter.text = (dtn - new TimeSpan(8, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				enddatefilter.text = (dte + new TimeSpan(15, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				pleaserefresh = true;
				break;

			case 1: {
					// Turns .NET's Sunday-first DayOfWeek into days since Monday: Monday 1 gives
					// 0, and Sunday 0 gives -1, which becomes 6. On a Wednesday (3) dow is 2, so
					// the range runs from Monday (today - 2) to Sunday (today + 4).
					int dow = (int)DateTime.Now.DayOfWeek - 1;
					if (dow < 0)
						dow = 6;

					int numberOfDaysSinceWeedStartedAtMonday = dow;
					int numberOfDaysUntilWeekEnds = 6 - numberOfDaysSinceWeedStartedAtMonday;

					startdatefilter.text = (dtn - new TimeSpan(numberOfDaysSinceWeedStartedAtMonday, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
					enddatefilter.text = (dte + new TimeSpan(numberOfDaysUntilWeekEnds, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
					pleaserefresh = true;
				}
				break;

			case 2:
				// Today through the end of tomorrow.
				startdatefilter.text = (dtn - new TimeSpan(0, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				enddatefilter.text = (dte + new TimeSpan(1, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				pleaserefresh = true;
				break;

			case 3:
				startdatefilter.text = (dtn - new TimeSpan(8, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				enddatefilter.text = (dte + new TimeSpan(15, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				pleaserefresh = true;
				break;
			case 4: {
					int dow = (int)DateTime.Now.DayOfWeek - 1;
					if (dow < 0)
						dow = 6;

					int numberOfDaysSinceWeedStartedAtMonday = dow;
					int numberOfDaysUntilWeekEnds = 6 - numberOfDaysSinceWeedStartedAtMonday;

					// Next week: subtracting dow - 7 adds 7 - dow days. On a Wednesday (dow 2) the
					// start is today + 5 (next Monday) and the end is today + 4 + 7 = today + 11
					// (next Sunday).
					startdatefilter.text = (dtn - new TimeSpan(numberOfDaysSinceWeedStartedAtMonday - 7, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
					enddatefilter.text = (dte + new TimeSpan(numberOfDaysUntilWeekEnds + 7, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
					pleaserefresh = true;
				}
				break;

			case 5:
				startdatefilter.text = (dtn - new TimeSpan(0, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				// Today through the end of the 31st day ahead.
				enddatefilter.text = (dte + new TimeSpan(31, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				pleaserefresh = true;
				break;
			case 6:
				// Fixed range that Start selects when login.statdisplay is set.
				startdatefilter.text = (new DateTime(2024, 06, 27, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				enddatefilter.text = (new DateTime(2024, 07, 22, 23, 59, 59)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
				pleaserefresh = true;
				break;
		}
	}

	public void onddownerchange() {
		Dropdown dd = ddownerslist.GetComponent<Dropdown>();

		// dd.value is used directly as an index into pcloud.p_owners, which holds only because
		// Start adds the options in that list's order.
		login.loginowner = pcloud.p_owners[dd.value].id;

		pleaserefresh = true;
	}

	void Start() {
		saveowner = login.loginowner;

		// The owner picker appears only for a login with the SCANALLOWNERS right and when at least
		// one owner is loaded; the entry matching the current owner is preselected.
		if (pcloud.checkstatus(login.loginstatus, "SCANALLOWNERS") && pcloud.p_owners.Count > 0) {
			ddownerslist.SetActive(true);
			Dropdown dd = ddownerslist.GetComponent<Dropdown>();
			dd.options = new List<Dropdown.OptionData>();
			for (int i = 0; i < pcloud.p_owners.Count; i++) {
				Dropdown.OptionData d = new Dropdown.OptionData(pcloud.p_owners[i].name);
				dd.options.Add(d);
				if (pcloud.p_owners[i].id == login.loginowner)
					dd.value = i;
			}
		}

		DateTime dtn = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
		DateTime dte = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

		// Makes Update's first scan wait 5 s, since a scan needs TickCount to be 5000 ms past this
		// value.
		lastscantimelaunched = Environment.TickCount;

		// Keeps the device display from sleeping while this screen is open.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		// Default range, the same as preset 0.
		startdatefilter.text = (dtn - new TimeSpan(8, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));
		enddatefilter.text = (dte + new TimeSpan(15, 0, 0, 0)).ToString(new System.Globalization.CultureInfo(@"fr-FR"));

		if (login.statdisplay) {
			predefdd.value = 6;
		}

		// Clears any rebuild request raised while setting up. Update's first frames build both
		// lists anyway, because both states start at 0.
		pleaserefresh = false;
	}

	/// <summary>
	/// Key states are sampled in Update, which sees input every frame, and used in FixedUpdate.
	/// </summary>
	bool up = false;
	bool down = false;
	bool right = false;
	bool left = false;
	bool okbutton = false;

	/// <summary>
	/// okbutton as of the previous fixed step, so the button acts once per press instead of on
	/// every step it is held.
	/// </summary>
	bool lokbutton = false;

	public TMP_Text curdt;
	public TMP_Text maininfos;

	public void FixedUpdate() {
		// thezoom.zoomchanged is a static flag set elsewhere. It is consumed here and turned into
		// a rebuild request, and the rest of this step is skipped.
		if (thezoom.zoomchanged) {
			pleaserefresh = true;
			thezoom.zoomchanged = false;
			return;
		}
		curdt.text = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff");

		if (down) {
			// Arrow keys scroll the day list by 2 world units per fixed step. Up is clamped so the
			// content's y never goes below 0.
			RectTransform contrt = content.GetComponent<RectTransform>();
			contrt.position = new Vector2(contrt.position.x, contrt.position.y + 2);
		}

		if (up) {
			RectTransform contrt = content.GetComponent<RectTransform>();
			contrt.position = new Vector2(contrt.position.x, Mathf.Max(0, contrt.position.y - 2));
		}

		// On a press of joystick button 0, moves to the next preset and wraps to 0 after the last
		// one.
		if (okbutton && !lokbutton) {
			if (predefdd.value == predefdd.options.Count - 1)
				predefdd.value = 0;
			else
				predefdd.value = predefdd.value + 1;
		}

		lokbutton = okbutton;

		onelineref[] olrs = content.GetComponentsInChildren<onelineref>();
		for (int i = 0; i < olrs.Length; i++) {
			// A shift of more than 10 units from the last known position counts as a manual
			// scroll: its time is recorded and scrollx takes the new offset, so auto-scroll
			// resumes from there.
			if (Mathf.Abs(olrs[i].lastscrollx - olrs[i].content.transform.localPosition.x) > 10) {
				olrs[i].lastmanuscrolltime = Environment.TickCount;
				olrs[i].lastscrollx = olrs[i].content.transform.localPosition.x;
				olrs[i].scrollx = -olrs[i].content.transform.localPosition.x;
			}

			// After 5 s without manual scrolling, a row wider than its viewport (maxscrollx > 0)
			// scrolls back and forth between 0 and maxscrollx in 0.5-unit steps, and scrollxsens
			// flips at each end. With maxscrollx 100 that is 200 steps each way, 4 s at 50 fixed
			// steps per second.
			if (olrs[i].maxscrollx > 0 && Environment.TickCount - olrs[i].lastmanuscrolltime > 5000) {
				olrs[i].lastscrollx = olrs[i].content.transform.localPosition.x;
				if (olrs[i].scrollxsens) {
					if (olrs[i].scrollx < olrs[i].maxscrollx)
						olrs[i].scrollx = olrs[i].scrollx + 0.5f;
					else
						olrs[i].scrollxsens = false;
				} else {
					if (olrs[i].scrollx > 0)
						olrs[i].scrollx = olrs[i].scrollx - 0.5f;
					else
						olrs[i].scrollxsens = true;
				}
				olrs[i].content.transform.localPosition = new Vector2(-olrs[i].scrollx, 0);
			}
		}

	}

	/// <summary>
	/// SMS send callbacks: both detach the pair from the shared events and clear the pushingsms
	/// flag.
	/// </summary>
	void smssentok(string s) {
		cloud.OnSuccess -= smssentok;
		cloud.OnError -= smssenterr;

		pushingsms = 0;
	}

	void smssenterr(string s) {
		cloud.OnSuccess -= smssentok;
		cloud.OnError -= smssenterr;

		pushingsms = 0;
	}

	public GameObject waitsendsmspanel;

	int pushingsms = 0;

	public GameObject waitpanel;

	int lastscantimelaunched;

	void Update() {
		waitsendsmspanel.SetActive(false);

		// Debug line of eight state values in this order: baseline owner count, last owner count,
		// both stage states, scan state, last scan start, last scan launch, dirty pair count.
		totals.dirtycounttxt.text = godirtycount.ToString() + " " + odirtycount.ToString() + " " + showliststat.ToString() + " " + resaliststat.ToString() + " " + scanstat.ToString() + " " + lastscantime.ToString() + " " + lastscantimelaunched.ToString() + " " + dirtycount.ToString();

		down = Input.GetKey(KeyCode.DownArrow);
		up = Input.GetKey(KeyCode.UpArrow);
		right = Input.GetKey(KeyCode.RightArrow);
		left = Input.GetKey(KeyCode.LeftArrow);
		okbutton = Input.GetKey(KeyCode.JoystickButton0);

		lastreservesobj.SetActive(true);

		// A rebuild request is honoured only once both stages have finished. Resetting all three
		// states makes the code below restart the whole pipeline this same frame.
		if (showliststat == 2 && resaliststat == 2 && pleaserefresh) {
			pleaserefresh = false;
			showliststat = 0;
			resaliststat = 0;
			scanstat = 0;
		}

		if (showliststat == 1) {
			// A run marked 1 that started less than 60 s ago is put back to 0, so the next frame
			// calls refresh again. That call ends at once while inrefresh is still set, and the
			// first run carries on.
			if (Environment.TickCount < lastrefreshtime + 60000) {
				showliststat = 0;
				StopCoroutine(refresh());
			}
		} else {
			if (showliststat < 1) {
				showliststat = 1;
				StartCoroutine(refresh());
			}
		}

		// refresh2 reads the tiles that refresh creates, so it starts only once showliststat is 2.
		if (showliststat == 2) {
			if (resaliststat == 1) {
				if (Environment.TickCount < lastrefreshtime2 + 60000) {
					StopCoroutine(refresh2());
					resaliststat = 0;
				}
			} else {
				if (resaliststat < 1) {
					resaliststat = 1;
					StartCoroutine(refresh2());
				}
			}
		}

		// At most one scan launch every 5 s, and only while both lists are complete. scanstat 0
		// means never run, 1 means running and 2 means finished.
		if (Environment.TickCount >= lastscantimelaunched + 5000) {
			if (showliststat == 2 && resaliststat == 2) {
				if (scanstat == 1) {
					if (Environment.TickCount < lastscantime + 60000) {
						StopCoroutine(scan());
						scanstat = 0;
					}
				} else {
					if (scanstat == 0 || scanstat == 2) {
						lastscantimelaunched = Environment.TickCount;
						StartCoroutine(scan());
						scanstat = 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Restarts both stages directly on the next frame, without pleaserefresh's wait for both to be
	/// finished.
	/// </summary>
	public void dorefresh() {
		showliststat = 0;
		resaliststat = 0;
	}

	/// <summary>
	/// Static, so other scripts can request a rebuild without a reference to this component.
	/// </summary>
	public static bool pleaserefresh = false;

	public void plesedorefresh() {
		pleaserefresh = true;
	}

	public void onback() {
		login.loginowner = saveowner;
		// Scene index 1 is loaded in single mode, which replaces this screen.
		SceneManager.LoadScene(1);
	}

	int getshowok = 0;

	/// <summary>
	/// Handler for the show request. Both handlers are detached first because the success and error
	/// events are shared by every request and must not fire again for the next one. Shows are
	/// sorted by date so that refresh can group consecutive shows into days.
	/// </summary>
	public void ongsok(string s) {
		cloud.OnSuccess -= ongsok;
		cloud.OnError -= ongserr;

		cloud.parseshows(s);
		cloud.sortshowbydate();

		getshowok = 1;
	}

	/// <summary>
	/// Sets -1, which makes refresh abort and mark the stage as failed.
	/// </summary>
	public void ongserr(string s) {
		cloud.OnSuccess -= ongsok;
		cloud.OnError -= ongserr;

		getshowok = -1;

		Debug.LogError("ongserr " + s);
	}

	public GameObject linemodel;
	public GameObject content;
	public GameObject showitemmodel;
	public GameObject content2;

	int getroomsok = 0;

	/// <summary>
	/// Room handler; same detach-then-flag pattern as the show handler.
	/// </summary>
	public void ongrook(string s) {
		cloud.OnSuccess -= ongrook;
		cloud.OnError -= ongroerr;

		cloud.parserooms(s);

		getroomsok = 1;
	}

	public void ongroerr(string s) {
		cloud.OnSuccess -= ongrook;
		cloud.OnError -= ongroerr;

		getroomsok = -1;

		Debug.LogError("ongroerr " + s);
	}

	private int getusersok = 0;

	/// <summary>
	/// User handler; the parsed users are needed for people rows and SMS alerts.
	/// </summary>
	public void onguok(string s) {
		cloud.OnSuccess -= onguok;
		cloud.OnError -= onguerr;

		cloud.parseusers(s);

		getusersok = 1;
	}

	public void onguerr(string s) {
		cloud.OnSuccess -= onguok;
		cloud.OnError -= onguerr;

		getusersok = -1;

		Debug.LogError("onguerr " + s);
	}

	private int getcompaniesok = 0;

	/// <summary>
	/// Company handler; company e-mail addresses feed the stats-sending button.
	/// </summary>
	public void ongcok(string s) {
		cloud.OnSuccess -= ongcok;
		cloud.OnError -= ongcerr;

		cloud.parsecompanies(s);

		getcompaniesok = 1;
	}

	public void ongcerr(string s) {
		cloud.OnSuccess -= ongcok;
		cloud.OnError -= ongcerr;

		getcompaniesok = -1;

		Debug.LogError("ongcerr " + s);
	}

	public InputField showfilter;
	public InputField roomfilter;
	public InputField startdatefilter;
	public InputField enddatefilter;

	private int inrefresh = 0;
	private int lastrefreshtime = 0;
	public GameObject lastreservesobj;

	/// <summary>
	/// Returns the reservation's date, except that for origins longer than 20 characters with a
	/// recognised prefix it parses the booking time from the origin text. For a "br" origin the
	/// text after the first '@' is taken as a date, a space and a time written like 20h30, which
	/// becomes 20:30:00 and is parsed as fr-FR. Only the two characters after the 'h' are used as
	/// minutes.
	/// </summary>
	private DateTime getreservedate(pcloud.p_reserve R) {
		DateTime resdate = R.date;

		if (R.origin.Length > 20) {
			if (R.origin.Substring(0, 2) == "br") {
				int pos = R.origin.IndexOf('@');
				if (pos > 0) {
					string sds = R.origin.Substring(pos + 1);
					int dpos = sds.IndexOf(' ');
					if (dpos > 0) {
						string sds2 = sds.Substring(0, dpos);
						string sds3 = sds.Substring(dpos + 1);
						int pdpos = sds3.IndexOf('h');
						if (pdpos >= 0) {
							sds3 = sds3.Substring(0, pdpos) + ":" + sds3.Substring(pdpos + 1, 2) + ":00";
							if (!DateTime.TryParse(sds2 + " " + sds3, new System.Globalization.CultureInfo(@"fr-FR"), DateTimeStyles.None, out resdate))
								resdate = R.date;
						}
					}
				}
			} else {
				// For the other prefix, the text after the first ':' up to any "(TREF=" marker is
				// parsed as an en-US date and time.
				if (R.origin.Substring(0, 3) == "wix") {
					int pos = R.origin.IndexOf(':');
					if (pos > 0) {
						string sds = R.origin.Substring(pos + 1);
						int dpos = sds.IndexOf(@"(TREF=");
						if (dpos >= 0)
							sds = sds.Substring(0, dpos);
						if (!DateTime.TryParse(sds, new System.Globalization.CultureInfo(@"en-US"), DateTimeStyles.None, out resdate))
							resdate = R.date;
					}
				}
			}
		}
		// When a TryParse fails, R.date is kept.
		return resdate;
	}

	/// <summary>
	/// Adds a reservation at most once (matched by id) and keeps the list sorted newest first: it
	/// is inserted before the first strictly older entry, so it lands after entries with an equal
	/// date. The loop leaves k equal to Count when no older entry exists, which appends it.
	/// </summary>
	private void addreservetolast(pcloud.p_reserve newr) {
		for (int i = 0; i < lastreserves.Count; i++) {
			if (newr.id == lastreserves[i].id) {
				return;
			}
		}

		int k;
		for (k = 0; k < lastreserves.Count; k++) {
			if (newr.date > lastreserves[k].date) {
				lastreserves.Insert(k, newr);
				break;
			}
		}

		if (k == lastreserves.Count) {
			lastreserves.Add(newr);
		}

		// Trims while Count is still at least nlasterserve, so at most 19 entries remain. With 19
		// stored, a new newest entry is inserted at 0 and the oldest one is dropped.
		while (lastreserves.Count >= nlasterserve) {
			lastreserves.RemoveAt(lastreserves.Count - 1);
		}
	}

	public void OnDestroy() {
		try {
			// Destroys the day rows on teardown. Any exception here is ignored.
			for (int i = content.transform.childCount - 1; i >= 0; i--) {
				Destroy(content.transform.GetChild(i).gameObject);
			}
		} catch (Exception) {

		}

	}

	IEnumerator refresh() {
		// Stops a second concurrent run, since Update can call this again while one is waiting.
		if (inrefresh > 0) {
			yield break;
		}

		Debug.LogWarning("1");

		inrefresh = 1;

		lastrefreshtime = Environment.TickCount;

		cloud.OnSuccess3 += ongetodok;
		cloud.OnError3 += ongetoderr;

		// -2 means no answer yet. The first WaitUntil calls getownerdirtycount every frame until
		// it returns 0 or more, meaning the request was accepted; the second waits for ongetodok
		// or ongetoderr to replace the -2.
		odirtycount = -2;
		yield return new WaitUntil(() => cloud.getownerdirtycount(login.loginowner) >= 0);

		yield return new WaitUntil(() => odirtycount != -2);

		// Sets the baseline that scan compares later counts against; an error reply (-1) keeps the
		// old baseline.
		if (odirtycount >= 0) {
			godirtycount = odirtycount;
		}

		DateTime startdate = DateTime.MinValue;

		// Empty or unparseable filter text leaves that bound open: MinValue for the start and
		// MaxValue for the end.
		if (startdatefilter.text.Length > 0) {
			try {
				startdate = DateTime.Parse(startdatefilter.text, new System.Globalization.CultureInfo(@"fr-FR"));
			} catch (Exception) {
			}
		}

		DateTime enddate = DateTime.MaxValue;

		if (enddatefilter.text.Length > 0) {
			try {
				enddate = DateTime.Parse(enddatefilter.text, new System.Globalization.CultureInfo(@"fr-FR"));
			} catch (Exception) {
			}
		}

		// Old day rows are removed before loading, so the list stays empty while the requests run.
		for (int i = content.transform.childCount - 1; i >= 0; i--) {
			Destroy(content.transform.GetChild(i).gameObject);
		}

		// Users, companies, rooms and shows are loaded strictly one after another. A failure at
		// any step clears inrefresh and sets the state to -1, so Update restarts the whole
		// refresh.
		cloud.OnSuccess += onguok;
		cloud.OnError += onguerr;

		getusersok = 0;
		Debug.LogWarning("2");
		yield return new WaitUntil(() => cloud.getusers(login.loginowner) >= 0);
		yield return new WaitUntil(() => getusersok != 0);
		Debug.LogWarning("3");

		if (getusersok < 0) {
			inrefresh = 0;
			showliststat = -1;
			Debug.LogError("Erreur à la récupération de la liste des utilisateurs");
			yield break;
		}

		cloud.OnSuccess += ongcok;
		cloud.OnError += ongcerr;

		getcompaniesok = 0;
		Debug.LogWarning("21");
		yield return new WaitUntil(() => cloud.getcompanies(login.loginowner) >= 0);
		yield return new WaitUntil(() => getcompaniesok != 0);
		Debug.LogWarning("31");

		if (getcompaniesok < 0) {
			inrefresh = 0;
			showliststat = -1;
			Debug.LogError("Erreur à la récupération de la liste des compagnies");
			yield break;
		}

		cloud.OnSuccess += ongrook;
		cloud.OnError += ongroerr;

		getroomsok = 0;
		Debug.LogWarning("4");
		yield return new WaitUntil(() => cloud.getrooms(login.loginowner, true) >= 0);
		yield return new WaitUntil(() => getroomsok != 0);
		Debug.LogWarning("5");

		if (getroomsok < 0) {
			inrefresh = 0;
			showliststat = -1;
			Debug.LogError("Erreur à la récupération de la liste des salles");
			yield break;
		}

		cloud.OnSuccess += ongsok;
		cloud.OnError += ongserr;

		getshowok = 0;
		Debug.LogWarning("6");
		yield return new WaitUntil(() => cloud.getshows(login.loginowner, true) >= 0);
		yield return new WaitUntil(() => getshowok != 0);
		Debug.LogWarning("7");

		if (getshowok < 0) {
			inrefresh = 0;
			showliststat = -1;
			Debug.LogError("Erreur à la récupération de la liste des spectacles");
			yield break;
		}

		// Layout state: cury is the y of the next day row, 200 units below the previous one. curx
		// counts the tiles in the current day to size its scroll area.
		float cury = 0.0f;

		float curx = 0.0f;

		int nshowok = 0;
		int nline = 0;

		DateTime curdate = new DateTime(1980, 1, 01);

		for (int i = 0; i < cloud.p_shows.Count; i++) {
			// Relies on p_shows being sorted by date (done in ongsok): a new day row starts
			// whenever the calendar day differs from the previous kept show.
			if (cloud.p_shows[i].dt < startdate || cloud.p_shows[i].dt > enddate) {
				continue;
			}

			if (showfilter.text.Length > 0) {
				if (cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
					continue;
			}

			// Room position is looked up by id for the room filter and the tile label.
			pcloud.p_room curroom = cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)];

			if (roomfilter.text.Length > 0) {
				if (curroom.shortname.IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase) < 0)
					continue;
			}

			if (curdate.Day != cloud.p_shows[i].dt.Day || curdate.Month != cloud.p_shows[i].dt.Month || curdate.Year != cloud.p_shows[i].dt.Year) {
				curdate = cloud.p_shows[i].dt;
				curx = 1.0f;

				// Counts the following shows on the same day, including ones the filters will
				// skip. Three shows give curx 3 and a content width of 3 × 350 = 1050; with an
				// 800-wide viewport maxscrollx becomes 250.
				for (int j = i + 1; j < cloud.p_shows.Count; j++) {
					if (curdate.Day != cloud.p_shows[j].dt.Day || curdate.Month != cloud.p_shows[j].dt.Month || curdate.Year != cloud.p_shows[j].dt.Year) {
						break;
					} else
						curx += 1.0f;
				}

				GameObject go = Instantiate(linemodel, content.transform);
				go.SetActive(true);
				onelineref olr = go.GetComponent<onelineref>();
				olr.date.text = curdate.ToString("ddd d MMM", new System.Globalization.CultureInfo("FR-fr"));
				// Later tiles of this day are parented to content2 until the next row replaces it.
				content2 = olr.content;

				go.transform.localPosition = new Vector3(go.transform.localPosition.x, cury, go.transform.localPosition.z);
				cury -= 200;

				nline++;

				// Rows and tiles of shows not yet started get a teal tint.
				if (cloud.p_shows[i].dt >= DateTime.Now)
					olr.date.gameObject.transform.parent.gameObject.GetComponent<Image>().color = new Color(0, 0.5f, 0.5f, 0.5f);

				var contentrt = content2.GetComponent<RectTransform>();
				var objectsize = contentrt.rect.width;
				olr.maxscrollx = curx * (350.0f) - objectsize;
				// sizeDelta gets the value before the clamp; only maxscrollx is raised to 0 when
				// the tiles fit, which turns auto-scroll off.
				content2.GetComponent<RectTransform>().sizeDelta = new Vector2(olr.maxscrollx, content2.GetComponent<RectTransform>().sizeDelta.y);
				if (olr.maxscrollx < 0)
					olr.maxscrollx = 0;
				olr.lastmanuscrolltime = Environment.TickCount;
			}

			GameObject go2 = Instantiate(showitemmodel, content2.transform);

			if (cloud.p_shows[i].dt >= DateTime.Now)
				go2.gameObject.GetComponent<Image>().color = new Color(0, 0.3f, 0.3f, 0.5f);
			go2.SetActive(true);
			oneshowitemref osir = go2.GetComponent<oneshowitemref>();
			osir.pos = i;
			osir.showname.text = cloud.p_shows[i].showname;
			osir.room.text = curroom.shortname;
			osir.hour.text = cloud.p_shows[i].dt.ToString("H:mm", new System.Globalization.CultureInfo("FR-fr"));
			osir.showid = cloud.p_shows[i].id;
			osir.dirtycount = cloud.p_shows[i].dirtycount;

			Debug.LogWarning("9");

			// The status string holds groups of six ';' fields per step: step number (1-based),
			// item label, mode, delay in days, prerequisite step number, and history made of
			// value$date$user triples. Indicators 0–7 show the B/b steps, due before the show;
			// 8–15 show the A/a steps, due after it.
			if (cloud.p_shows[i].status.Length > 0) {
				osir.statimgs[0].gameObject.SetActive(true);
				osir.statimgs[1].gameObject.SetActive(true);
				osir.statimgs[2].gameObject.SetActive(true);
				osir.statimgs[3].gameObject.SetActive(true);
				osir.statimgs[4].gameObject.SetActive(true);
				osir.statimgs[5].gameObject.SetActive(true);
				osir.statimgs[6].gameObject.SetActive(true);
				osir.statimgs[7].gameObject.SetActive(true);
				osir.statimgs[8].gameObject.SetActive(true);
				osir.statimgs[9].gameObject.SetActive(true);
				osir.statimgs[10].gameObject.SetActive(true);
				osir.statimgs[11].gameObject.SetActive(true);
				osir.statimgs[12].gameObject.SetActive(true);
				osir.statimgs[13].gameObject.SetActive(true);
				osir.statimgs[14].gameObject.SetActive(true);
				osir.statimgs[15].gameObject.SetActive(true);
				var rtos = cloud.p_shows[i].status.Split(';', StringSplitOptions.None);

				int j;

				int curbigstat = 0;

				int curbiganswers = 0;

				List<int> allhavechecked = new List<int>();
				List<int> allhavecheckedv = new List<int>();

				for (j = 0; j < rtos.Length; j += 6) {
					int npos;
					// A group is used only when all six fields exist and its number equals its
					// position: the group at j = 6 must read 2.
					if (j + 5 < rtos.Length && int.TryParse(rtos[j], out npos) && npos == j / 6 + 1) {
						var rtoinfos = rtos[j + 5].Split('$', StringSplitOptions.None);

						string item = rtos[j + 1];

						string mode = rtos[j + 2];

						// Rewrites older item labels to the current ones, so the per-person switch
						// below also matches shows that use the old labels.
						if (item == "devis et dispos demandés") {
							item = "devis (ou contrat et déclaration pour cachet demandée) et dispos demandés";
						}

						if (item == "devis reçu") {
							item = "devis reçu (ou contrat signé)";
						}

						// Some steps are downgraded to lower case, which later gives darker
						// colours for the same state.
						if (mode == "B") {
							if (item == "contrat reçu signé et vérifié") {
								mode = "b";
							}
							if (item == "devis reçu (ou contrat signé)") {
								mode = "b";
							}
							if (item == "dispo ok") {
								mode = "b";
							}
						}

						if (mode == "A") {
							if (item == "facture reçue")
								mode = "a";
							if (item == "facture reçue (si pas cachet)")
								mode = "a";
						}

						int itemnum = 0;

						switch (item) {
							case "devis (ou contrat et déclaration pour cachet demandée) et dispos demandés":
								itemnum = 1;
								break;
							case "devis reçu (ou contrat signé)":
								itemnum = 2;
								break;
							case "dispo ok":
								itemnum = 3;
								break;
							case "stats envoyées (si pas cachet)":
								itemnum = 4;
								break;
							case "facture reçue (si pas cachet)":
								itemnum = 5;
								break;
							case "paiement effectué":
								itemnum = 6;
								break;
						}

						int maxnpeopletocheck = 0;

						int nselectedpeoples = 0;

						// Steps 1–6 of the per-person template are checked for each person.
						// Persons are ';' separated, with ':' fields: user id, payment mode code,
						// amount, role, flag. Only persons with at least five fields count.
						if (itemnum > 0) {
							if (cloud.p_shows[i].peoples.Length > 0) {
								string[] singlepeoples = cloud.p_shows[i].peoples.Split(';', StringSplitOptions.None);
								int nnp = 0;
								for (int bs = 0; bs < singlepeoples.Length; bs++) {
									string[] personfields = singlepeoples[bs].Split(':', StringSplitOptions.None);
									if (personfields.Length >= 5) {
										int nchecked = rtoinfos.Length / 3;
										int thischeck = -1;
										if (nchecked > 0) {
											uint val = 0;
											// The last history value is a bitmask with one bit per
											// counted person, starting at bit 1. A value of 6
											// (bits 1 and 2) marks the first two counted persons
											// as done.
											if (uint.TryParse(rtoinfos[(nchecked - 1) * 3], out val)) {
												if ((val & (1 << (nnp + 1))) != 0) {
													thischeck = 1;
												} else {
													thischeck = 0;
												}
											}
										}

										bool checkthisone = false;
										bool specialcache = false;

										//2 : devis reçu (ou contrat signé)
										if (itemnum == 2) {
											if (personfields[1] == "0" || personfields[1] == "5" || personfields[1] == "1" || personfields[1] == "2") {
												if (personfields[3] == "Comédien" || personfields[3] == "Régisseur") {
													checkthisone = true;
												}
											}
										}

										//4 : stats envoyées (si pas cachet)
										if (itemnum == 4) {
											if (personfields[1] == "0" || personfields[1] == "5") {
												checkthisone = true;
											}
										}

										//5 : facture reçue (si pas cachet)
										if (itemnum == 5) {
											if (personfields[1] == "0" || personfields[1] == "5" || personfields[1] == "1") {
												checkthisone = true;
											}
										}

										//6 : paiement effectué
										if (itemnum == 6) {
											if (personfields[1] == "0" || personfields[1] == "5" || personfields[1] == "1" || personfields[1] == "2") {
												checkthisone = true;
											}
										}

										//1 : devis et dispos demandés
										//3 : dispo ok
										if (itemnum == 1 || itemnum == 3) {
											if (personfields[3] == "Comédien" || personfields[3] == "Régisseur") {
												checkthisone = true;
											}
											// For "dispo ok", a person whose fifth field is "1"
											// counts as done whatever the bitmask says.
											if (itemnum == 3 && personfields[4] == "1")
												specialcache = true;
										}

										if (checkthisone) {
											nnp++;

											if (itemnum == 3 & specialcache) {
												thischeck = 1;
											}

											if (thischeck == 1) {
												nselectedpeoples++;
											}
										}
									}
									// Assigned on each pass, so after the loop it holds the number
									// of persons the step applies to.
									maxnpeopletocheck = nnp;
								}
							}
						}

						if (mode.Length == 1) {
							if (mode[0] == 'A' || mode[0] == 'B' || mode[0] == 'a' || mode[0] == 'b') {
								// Steps whose delay is not a number are skipped and leave their
								// indicator unchanged.
								if (int.TryParse(rtos[j + 3], out int ndaysdelay)) {
									int pos = -1;
									int.TryParse(rtos[j + 4], out pos);

									var els = rtos[j + 5];

									string[] infoschecks = els.Split('$', StringSplitOptions.None);

									int howmuch = infoschecks.Length / 3;

									int hasbeencheck = 0;

									// TimeSpan.Days truncates toward zero: 1 day 20 h gives 1, and
									// 10 h in the past gives 0.
									TimeSpan dtdiff = cloud.p_shows[i].dt - DateTime.Now;

									int ndaysbeforeshow = dtdiff.Days;

									if (els.Length > 0 && howmuch > 0) {
										// Default state is the first field of the last history
										// triple, parsed as an int: 1 is done and 0 is not done.
										int.TryParse(infoschecks[(howmuch - 1) * 3], out hasbeencheck);
									}

									// If the prerequisite step was already processed and is not
									// done, this step becomes -1 and gets no colour. A
									// prerequisite that comes later in the string, or that was
									// skipped, is not found and does not block.
									if (pos != -1) {
										int stepi = allhavechecked.IndexOf(pos);
										if (stepi != -1) {
											if (allhavecheckedv[stepi] < 1) {
												hasbeencheck = -1;
											}
										}
									}

									// Where persons apply, their result replaces the stored value:
									// done only when every counted person is done.
									if (hasbeencheck != -1 && maxnpeopletocheck > 0) {
										if (maxnpeopletocheck == nselectedpeoples) {
											hasbeencheck = 1;
										} else {
											hasbeencheck = 0;
										}
									}

									allhavechecked.Add(npos);
									allhavecheckedv.Add(hasbeencheck);

									// Before-show steps: done is green. Not done is red once fewer
									// than ndaysdelay days remain (delay 120 with the show 90 days
									// away gives red) and yellow otherwise; b uses half-bright
									// colours. The counter moves even when nothing is coloured, so
									// each step keeps its own slot.
									if (mode == "B" || mode == "b") {
										if (hasbeencheck == 1 && curbigstat < 8)
											osir.statimgs[curbigstat].color = Color.green;
										if (hasbeencheck == 0 && curbigstat < 8) {
											bool mustbecolor = false;
											if (ndaysdelay != 0) {
												if (ndaysbeforeshow < ndaysdelay) {
													mustbecolor = true;
												}
											}
											if (mode == "B")
												osir.statimgs[curbigstat].color = mustbecolor ? new Color(1.0f, 0.0f, 0.0f) : new Color(1, 1, 0);
											else
												osir.statimgs[curbigstat].color = mustbecolor ? new Color(0.5f, 0.0f, 0.0f) : new Color(0.5f, 0.5f, 0);
										}
										curbigstat = curbigstat + 1;
									}

									// After-show steps are coloured only once the show has
									// started, and turn red more than ndaysdelay days afterwards:
									// a delay of 3 with a show 5 days ago gives -5 < -3.
									if (mode == "A" || mode == "a") {
										if (cloud.p_shows[i].dt < DateTime.Now) {
											if (hasbeencheck == 1 && curbiganswers < 8)
												osir.statimgs[8 + curbiganswers].color = Color.green;
											if (hasbeencheck == 0 && curbiganswers < 8) {
												bool mustbecolor = false;
												if (ndaysdelay != 0) {
													if (ndaysbeforeshow < -ndaysdelay) {
														mustbecolor = true;
													}
												}
												if (mode == "A")
													osir.statimgs[8 + curbiganswers].color = mustbecolor ? new Color(1.0f, 0.0f, 0.0f) : new Color(1, 1, 0);
												else
													osir.statimgs[8 + curbiganswers].color = mustbecolor ? new Color(0.5f, 0.0f, 0.0f) : new Color(0.5f, 0.5f, 0);
											}
										}

										curbiganswers = curbiganswers + 1;
									}
								}
							}
						}
					}
				}
			} else {
				// A show with no status hides all sixteen indicators.
				osir.statimgs[0].gameObject.SetActive(false);
				osir.statimgs[1].gameObject.SetActive(false);
				osir.statimgs[2].gameObject.SetActive(false);
				osir.statimgs[3].gameObject.SetActive(false);
				osir.statimgs[4].gameObject.SetActive(false);
				osir.statimgs[5].gameObject.SetActive(false);
				osir.statimgs[6].gameObject.SetActive(false);
				osir.statimgs[7].gameObject.SetActive(false);
				osir.statimgs[8].gameObject.SetActive(false);
				osir.statimgs[9].gameObject.SetActive(false);
				osir.statimgs[10].gameObject.SetActive(false);
				osir.statimgs[11].gameObject.SetActive(false);
				osir.statimgs[12].gameObject.SetActive(false);
				osir.statimgs[13].gameObject.SetActive(false);
				osir.statimgs[14].gameObject.SetActive(false);
				osir.statimgs[15].gameObject.SetActive(false);
			}

			nshowok++;
		}

		Debug.LogWarning("10");

		// The content is made tall enough for every day row, at 200 units each.
		content.GetComponent<RectTransform>().sizeDelta = new Vector2(content.GetComponent<RectTransform>().sizeDelta.x, nline * 200);

		inrefresh = 0;

		// Lets Update start refresh2 on the tiles just built.
		showliststat = 2;
	}

	int getresok = 0;

	/// <summary>
	/// Reservation handler: after parsing, each reservation's date is replaced with the one from
	/// getreservedate. The element is read, changed and stored back at the same index before the
	/// flag is set.
	/// </summary>
	public void ongrok(string s) {
		cloud.OnSuccess -= ongrok;
		cloud.OnError -= ongrerr;

		cloud.parsereserves(s);

		for (int i = 0; i < cloud.p_reserves.Count; i++) {
			var xpr = cloud.p_reserves[i];
			xpr.date = getreservedate(xpr);
			cloud.p_reserves[i] = xpr;
		}

		getresok = 1;
	}
	public refstatline totals;

	public void ongrerr(string s) {
		Debug.LogError("ongrerr: " + s);
		cloud.OnSuccess -= ongrok;
		cloud.OnError -= ongrerr;

		getresok = -1;
	}

	int dirtycount = 0;
	int scanstat = 0;

	/// <summary>
	/// Parallel lists of show id and server dirty count, filled by ongetdok and read by scan.
	/// </summary>
	private List<int> gdshowids = new List<int>();
	private List<int> gdcount = new List<int>();

	public void ongetderr(string s) {
		cloud.OnSuccess3 -= ongetdok;
		cloud.OnError3 -= ongetderr;

		dirtycount = -1;

		Debug.LogError("ongetderr " + s);
	}

	/// <summary>
	/// The reply is split into records by char 0x01 and into fields by char 0x02. Only records with
	/// exactly two integer fields are kept. dirtycount becomes the number of pairs, which is 0 or
	/// more, and that releases scan's wait on -2.
	/// </summary>
	public void ongetdok(string s) {
		cloud.OnSuccess3 -= ongetdok;
		cloud.OnError3 -= ongetderr;

		string[] singlevals = s.Split('\x1', StringSplitOptions.None);

		foreach (string sv in singlevals) {
			var vals = sv.Split('\x2', StringSplitOptions.None);

			if (vals.Length == 2) {
				int showid = 0;
				int cnt = 0;
				if (int.TryParse(vals[0], out showid) && int.TryParse(vals[1], out cnt)) {
					gdshowids.Add(showid);
					gdcount.Add(cnt);
				}
			}
		}

		dirtycount = gdshowids.Count;
	}

	int godirtycount = 0;
	int odirtycount = 0;

	public void ongetoderr(string s) {
		cloud.OnSuccess3 -= ongetodok;
		cloud.OnError3 -= ongetoderr;

		odirtycount = -1;

		Debug.LogError("ongetoderr " + s);
	}

	/// <summary>
	/// Last access times of three gateways, from fields 1–3 of the owner count reply. A field that
	/// fails to parse leaves DateTime.MinValue, which shows as stale.
	/// </summary>
	DateTime lastbrgatewaytime;
	DateTime lastwixgatewaytime;
	DateTime lastticketoffgatewaytime;
	public TMP_Text gatewaysstats;

	int lasterrorwixgatewaysmstime = 0;
	int lasterrorbrgatewaysmstime = 0;
	int lasterrorticketoffgatewaysmstime = 0;

	/// <summary>
	/// Each flag is true after a fresh access has been seen; a switch from fresh to stale sends one
	/// alert and clears it.
	/// </summary>
	bool wixgatewayhasrun = false;
	bool brgatewayhasrun = false;
	bool toffgatewayhasrun = false;

	public void ongetodok(string s) {
		cloud.OnSuccess3 -= ongetodok;
		cloud.OnError3 -= ongetoderr;

		// The reply is '*' separated: owner dirty count, then the three gateway times. A
		// non-numeric count becomes -1, the error value that refresh and scan test for.
		var vals = s.Split('*', StringSplitOptions.None);

		if (vals.Length >= 1) {
			if (!int.TryParse(vals[0], out odirtycount)) {
				odirtycount = -1;
			}
		} else {
			odirtycount = -1;
		}

		if (vals.Length >= 2) {
			DateTime.TryParse(vals[1], out lastbrgatewaytime);
		}

		if (vals.Length >= 3) {
			DateTime.TryParse(vals[2], out lastwixgatewaytime);
		}

		if (vals.Length >= 4) {
			DateTime.TryParse(vals[3], out lastticketoffgatewaytime);
		}

		gatewaysstats.text = "Dernier accès passerelles: ";

		// A gateway is stale when its last access is 5 minutes old or more (last at 10:00, now
		// 10:06). It then shows in red, and the first stale reading after a fresh one sends an SMS
		// when the owner id is 1.
		if (DateTime.Now >= lastwixgatewaytime + new TimeSpan(0, 5, 0)) {
			if (wixgatewayhasrun) {
				wixgatewayhasrun = false;

				if (login.loginowner == 1) {
					StartCoroutine(sendSms("Passerelle wix dernier accès: " + lastwixgatewaytime.ToShortTimeString(), "+33600000000"));
				}
			}

			gatewaysstats.text += "<color=red>";
		} else {
			wixgatewayhasrun = true;
			gatewaysstats.text += "<color=green>";
		}
		gatewaysstats.text += "WIX=" + lastwixgatewaytime.ToShortTimeString() + "</color>";

		if (DateTime.Now >= lastbrgatewaytime + new TimeSpan(0, 5, 0)) {
			if (brgatewayhasrun) {
				brgatewayhasrun = false;

				if (login.loginowner == 1) {
					StartCoroutine(sendSms("Passerelle br dernier accès: " + lastbrgatewaytime.ToShortTimeString(), "+33600000000"));
				}
			}

			gatewaysstats.text += "<color=red>";
		} else {
			brgatewayhasrun = true;
			gatewaysstats.text += "<color=green>";
		}
		gatewaysstats.text += " BR=" + lastbrgatewaytime.ToShortTimeString() + "</color>";

		if (DateTime.Now >= lastticketoffgatewaytime + new TimeSpan(0, 5, 0)) {
			if (toffgatewayhasrun) {
				toffgatewayhasrun = false;

				if (login.loginowner == 1) {
					StartCoroutine(sendSms("Passerelle T.Off dernier accès: " + lastticketoffgatewaytime.ToShortTimeString(), "+33600000000"));
				}
			}

			gatewaysstats.text += "<color=red>";
		} else {
			toffgatewayhasrun = true;
			gatewaysstats.text += "<color=green>";
		}

		gatewaysstats.text += " TOFF=" + lastticketoffgatewaytime.ToShortTimeString() + "</color>";
	}

	/// <summary>
	/// Merges runs of consecutive ids into start plus length. The i-- makes the same start absorb
	/// the next id too: ids 5,6,7,10 with lengths 1,1,1,1 become 5,10 with lengths 3,1.
	/// </summary>
	void optishowlist(ref List<int> ids, ref List<int> nids) {
		for (int i = 0; i < ids.Count - 1; i++) {
			if (ids[i] + nids[i] == ids[i + 1]) {
				nids[i]++;
				ids.RemoveAt(i + 1);
				nids.RemoveAt(i + 1);

				i--;
			}
		}
	}

	int inscan = 0;

	int lastscantime = 0;

	IEnumerator scan() {
		// Same guard and owner-count handshake as refresh; only one scan runs at a time.
		if (inscan > 0) {
			yield break;
		}

		lastscantime = Environment.TickCount;

		inscan = 1;

		cloud.OnSuccess3 += ongetodok;
		cloud.OnError3 += ongetoderr;

		odirtycount = -2;
		yield return new WaitUntil(() => cloud.getownerdirtycount(login.loginowner) >= 0);

		yield return new WaitUntil(() => odirtycount != -2);

		// A higher owner count than the baseline means shows changed: a full rebuild is requested
		// and the per-show check is skipped.
		if (odirtycount > godirtycount) {
			godirtycount = odirtycount;

			scanstat = 2;

			pleaserefresh = true;

			inscan = 0;

			yield break;
		}

		oneshowitemref[] osirs = content.GetComponentsInChildren<oneshowitemref>();

		string showids = "";

		List<int> caseshowids = new List<int>();
		List<int> cases = new List<int>();

		for (int i = 0; i < osirs.Length; i++) {
			caseshowids.Add(osirs[i].showid);
			// Every tile gets a run length of 1, so the filter is "id=" terms joined by " or ",
			// such as "id=12 or id=15". A length of 3 at id 5 would give "(id>=5 and id<=7)".
			cases.Add(1);
		}

		for (int i = 0; i < cases.Count; i++) {
			if (showids.Length > 0) {
				showids = showids + " or ";
			}
			if (cases[i] > 1) {
				showids = showids + "(id>=" + caseshowids[i] + " and id<=" + (caseshowids[i] + cases[i] - 1) + ")";
			} else {
				showids = showids + "id=" + caseshowids[i];
			}
		}

		if (showids.Length > 0) {
			dirtycount = -2;

			// New lists for each scan, since ongetdok only appends.
			gdshowids = new List<int>();
			gdcount = new List<int>();

			cloud.OnSuccess3 += ongetdok;
			cloud.OnError3 += ongetderr;

			yield return new WaitUntil(() => cloud.getshowsdirtycount(login.loginowner, showids) >= 0);

			yield return new WaitUntil(() => dirtycount != -2);

			for (int i = 0; i < osirs.Length; i++) {
				int j;
				for (j = 0; j < gdshowids.Count; j++) {
					if (gdshowids[j] == osirs[i].showid) {
						break;
					}
				}

				if (j < gdshowids.Count) {
					// A server count above the one stored on the tile means its reservations
					// changed. The new count is stored and only refresh2 is rerun, by resetting
					// resaliststat. The scan stops at the first such show.
					if (gdcount[j] > osirs[i].dirtycount) {
						osirs[i].dirtycount = gdcount[j];
						resaliststat = 0;
						scanstat = 2;
						inscan = 0;

						yield break;
					}
				}
			}
		}

		scanstat = 2;
		inscan = 0;
	}

	public GameObject lastrcontent;

	public GameObject modellastr;

	int inrefresh2 = 0;
	private int lastrefreshtime2 = 0;

	public TMP_Text bigbigtotaltxt;

	public AudioSource AS;

	/// <summary>
	/// Sends one fill alert per level. The show's warnings field holds the level already sent: 1
	/// for 90–100 %, 2 for above 100 %. Exactly 100 % falls in level 1, and a show already at a
	/// level is not alerted again. SMS go to every user with an ALL or STATS right and a phone,
	/// only while the show began less than 10 minutes ago or is still to come, and only for owner
	/// id 1. The level is saved locally and on the server.
	/// </summary>
	private void processwarnings(int type, int showid, float prc) {
		if (prc < 90) {
			return;
		}
		var warn = cloud.p_shows[cloud.getshowposfromid(showid)].warnings;
		int tmpw = 0;

		int.TryParse(warn, out tmpw);

		if (prc > 100) {
			if (tmpw == 2) {
				return;
			}

			for (int i = 0; i < cloud.p_users.Count; i++) {
				if (pcloud.checkstatus(cloud.p_users[i].status, "ALL", "STATS") && cloud.p_users[i].phone.Length > 0) {
					if (cloud.p_shows[cloud.getshowposfromid(showid)].dt + new TimeSpan(0, 10, 0) >= DateTime.Now && login.loginowner == 1)
						StartCoroutine(sendSms("Alerte surbook " + cloud.p_shows[cloud.getshowposfromid(showid)].showname + " " + cloud.p_shows[cloud.getshowposfromid(showid)].dt.ToString(new System.Globalization.CultureInfo(@"fr-FR")), cloud.p_users[i].phone));
				}
			}

			cloud.p_shows[cloud.getshowposfromid(showid)].warnings = "2";
			cloud.setshowwarnings(showid, login.loginowner, "2");

		} else {
			if (tmpw >= 1) {
				return;
			}

			for (int i = 0; i < cloud.p_users.Count; i++) {
				if (pcloud.checkstatus(cloud.p_users[i].status, "ALL", "STATS") && cloud.p_users[i].phone.Length > 0) {
					if (cloud.p_shows[cloud.getshowposfromid(showid)].dt + new TimeSpan(0, 10, 0) >= DateTime.Now && login.loginowner == 1)
						StartCoroutine(sendSms("Alerte remplissage >=90% " + cloud.p_shows[cloud.getshowposfromid(showid)].showname + " " + cloud.p_shows[cloud.getshowposfromid(showid)].dt.ToString(new System.Globalization.CultureInfo(@"fr-FR")), cloud.p_users[i].phone));
				}
			}

			cloud.p_shows[cloud.getshowposfromid(showid)].warnings = "1";
			cloud.setshowwarnings(showid, login.loginowner, "1");
		}
	}

	private IEnumerator refresh2() {
		if (inrefresh2 > 0) {
			yield break;
		}

		inrefresh2 = 1;

		lastrefreshtime2 = Environment.TickCount;

		oneshowitemref[] osirs = content.GetComponentsInChildren<oneshowitemref>();

		onelineref[] olrs = content.GetComponentsInChildren<onelineref>();

		// With no tiles there is nothing to load, so the stage is marked finished straight away.
		if (osirs.Length == 0) {
			inrefresh2 = 0;
			resaliststat = 2;

			yield break;
		}

		// Time windows for the totals: the last 24 h, the last 7 days, today and yesterday (each
		// from 00:00 to 23:59:00), and 14 day slots where slot 0 is today and slot 13 is 13 days
		// ago.
		DateTime dtm24h = DateTime.Now;
		dtm24h -= new TimeSpan(24, 0, 0);
		DateTime dtm1w = DateTime.Now;
		dtm1w -= new TimeSpan(7, 0, 0, 0);
		DateTime dtmtodaystart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
		DateTime dtmtodayend = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 0);
		DateTime dtyesterday = DateTime.Now - new TimeSpan(1, 0, 0, 0);
		DateTime dtmyesterdaystart = new DateTime(dtyesterday.Year, dtyesterday.Month, dtyesterday.Day, 0, 0, 0);
		DateTime dtmyesterdayend = new DateTime(dtyesterday.Year, dtyesterday.Month, dtyesterday.Day, 23, 59, 0);

		int nweeks = 2;
		int ndaygraphics = nweeks * 7;
		DateTime[] dtpastedaysstart = new DateTime[ndaygraphics];
		DateTime[] dtpastedaysend = new DateTime[ndaygraphics];

		DateTime dtnd = DateTime.Now;

		for (int i = 0; i < ndaygraphics; i++) {
			dtpastedaysstart[i] = new DateTime(dtnd.Year, dtnd.Month, dtnd.Day, 0, 0, 0);
			dtpastedaysend[i] = new DateTime(dtnd.Year, dtnd.Month, dtnd.Day, 23, 59, 0);
			dtnd -= new TimeSpan(1, 0, 0, 0);
		}

		double bigtotalamount = 0;
		double bigbigtotalamount = 0;
		uint bigtotalnbprinted = 0;
		uint bigbignshows = 0;
		double bigtotalprintedamount = 0;
		List<uint> bigtotalnbs = new List<uint>();
		uint bigtotalntoday = 0;
		uint bigtotalnyesterday = 0;
		uint bigtotalnb24h = 0;
		uint bigtotalnb7d = 0;
		double bigtotala24h = 0;
		double bigtotala7d = 0;
		double bigtotalatoday = 0;
		double bigtotalayesterday = 0;

		double[] bigatotalpastedays = new double[ndaygraphics];
		double[] bigatotalnpastedays = new double[ndaygraphics];

		// One global counter per capacity category, for up to 100 categories.
		for (int i = 0; i < 100; i++) {
			bigtotalnbs.Add(0);
		}

		string showids = "";

		for (int i = 0; i < osirs.Length; i++) {
			if (showids.Length > 0) {
				showids = showids + " or ";
			}
			// Request filter of the form "showid=12 or showid=15", one term per tile.
			showids = showids + "showid=" + osirs[i].showid;
		}

		cloud.OnSuccess += ongrok;
		cloud.OnError += ongrerr;

		getresok = 0;

		yield return new WaitUntil(() => cloud.getreserves2(showids, login.loginowner, true) >= 0);
		yield return new WaitUntil(() => getresok != 0);

		if (getresok < 0) {
			Debug.LogError("Erreur à la récupération de la liste des réservations");
		} else {
			for (int i = 0; i < osirs.Length; i++) {
				double amount = 0;
				double printedamount = 0;
				List<uint> nbs = new List<uint>();
				uint ntotal = 0;
				uint ntoday = 0;
				uint nyesterday = 0;
				uint nb24h = 0;
				double a24h = 0;
				double a7d = 0;
				uint nb7d = 0;
				double atoday = 0;
				double ayesterday = 0;
				uint nprinted = 0;

				double[] apastedays = new double[ndaygraphics];
				double[] npastedays = new double[ndaygraphics];
				for (int j = 0; j < ndaygraphics; j++) {
					npastedays[j] = 0;
					apastedays[j] = 0;
				}

				// Capacity is ';' separated "name:max" entries, one per category. nbs gets one
				// counter per entry, and a show with no capacity string gets no figures.
				var cap = reservelist.getcapacity(cloud, osirs[i].showid);
				var tmpcaps = cap.Split(';', StringSplitOptions.None);
				if (cap.Length > 0) {
					for (int h = 0; h < tmpcaps.Length; h++) {
						nbs.Add(0);
					}

					for (int j = 0; j < cloud.p_reserves.Count; j++) {
						if (osirs[i].showid == cloud.p_reserves[j].showid) {
							// A clone goes to the latest-reservations list, so later edits to the
							// parsed reservation don't reach it.
							pcloud.p_reserve pri = (pcloud.p_reserve)cloud.p_reserves[j].Clone();
							addreservetolast(pri);
							List<uint> nrs = new List<uint>();
							List<double> realsprice = new List<double>();
							List<double> printedsprice = new List<double>();
							List<uint> toadds = new List<uint>();
							bool passed = cloud.p_shows[cloud.getshowposfromid(osirs[i].showid)].dt < DateTime.Now;
							// Fills, per category of this reservation, the unit count and the real
							// and printed prices.
							reservelist.toplacestr(cloud, osirs[i].showid, cloud.p_reserves[j].types, ref nrs, ref realsprice, ref printedsprice, ref toadds, cloud.p_reserves[j].printed, cloud.p_reserves[j].refunded, passed, true, false, false);
							var tmpprinted = cloud.p_reserves[j].printed.Split(';', StringSplitOptions.None);
							int tmpprref = 0;
							int foundprinteds = 0;
							int tadd = 0;
							for (int h = 0; h < nrs.Count; h++) {
								// Amounts are added once per category; counts are added once per
								// unit in the inner loop, and both fall into the same date
								// windows.
								amount += realsprice[h];
								printedamount += printedsprice[h];
								nbs[h] += nrs[h];

								for (int c = 0; c < ndaygraphics; c++) {
									if (cloud.p_reserves[j].date >= dtpastedaysstart[c] && cloud.p_reserves[j].date <= dtpastedaysend[c]) {
										apastedays[c] += realsprice[h];
									}
								}

								if (cloud.p_reserves[j].date >= dtmtodaystart && cloud.p_reserves[j].date <= dtmtodayend) {
									atoday += realsprice[h];
								}

								if (cloud.p_reserves[j].date >= dtmyesterdaystart && cloud.p_reserves[j].date <= dtmyesterdayend) {
									ayesterday += realsprice[h];
								}


								if (cloud.p_reserves[j].date >= dtm24h) {
									a24h += realsprice[h];
								}

								if (cloud.p_reserves[j].date >= dtm1w) {
									a7d += realsprice[h];
								}

								for (int k = 0; k < nrs[h]; k++) {
									tadd++;

									ntotal++;

									for (int c = 0; c < ndaygraphics; c++) {
										if (cloud.p_reserves[j].date >= dtpastedaysstart[c] && cloud.p_reserves[j].date <= dtpastedaysend[c]) {
											npastedays[c]++;
										}
									}

									if (cloud.p_reserves[j].date >= dtmtodaystart && cloud.p_reserves[j].date <= dtmtodayend) {
										ntoday++;
									}

									if (cloud.p_reserves[j].date >= dtmyesterdaystart && cloud.p_reserves[j].date <= dtmyesterdayend) {
										nyesterday++;
									}

									if (cloud.p_reserves[j].date >= dtm24h) {
										nb24h++;
									}

									if (cloud.p_reserves[j].date >= dtm1w) {
										nb7d++;
									}

									// The printed field has one ';' flag per unit, in the same
									// order across categories; tmpprref walks it, and a unit
									// counts as printed when its flag exists and is not "0".
									if (tmpprinted.Length > tmpprref && tmpprinted[tmpprref] != "0") {
										foundprinteds++;
										nprinted++;
									}

									tmpprref++;
								}
							}
						}
					}
				}

				uint totalnres = 0;

				// Trailing empty categories are ignored, but if any category after the first is
				// used, all are shown again. So [10,0,0] gives 1 and [10,0,2] gives 3; all zeros
				// give 1, and an empty list gives 0 with no display.
				int placei = nbs.Count;

				while (placei > 1 && nbs[placei - 1] == 0) {
					placei--;
				}

				if (placei > 1) {
					placei = nbs.Count;
				}

				for (int h = 0; h < placei; h++) {
					int thismax = 0;
					int.TryParse(tmpcaps[h].Split(':', StringSplitOptions.None)[1], out thismax);

					bigtotalnbs[h] += nbs[h];

					totalnres += nbs[h];

					// Integer percentage of the category's maximum: 45 of 50 gives 90, and a
					// maximum of 0 gives 0.
					int prc = thismax == 0 ? 0 : (int)(nbs[h] * 100 / thismax);

					// A single category goes to the places label. With several, categories 0–2
					// fill places, meals and drinks, and any further categories count only in the
					// global totals. Alerts are checked per category.
					if (placei == 1 && h == 0) {
						osirs[i].places.text = nbs[h].ToString();
						if (prc > 0) {
							osirs[i].places.text = osirs[i].places.text + " (" + prc + "%)";
						}

						processwarnings(0, osirs[i].showid, prc);

						osirs[i].places.color = prccolor(prc);
					}

					if (nbs.Count > 1) {
						processwarnings(h, osirs[i].showid, prc);
						switch (h) {
							case 0:
								osirs[i].places.text = nbs[h].ToString();
								if (prc > 0) {
									osirs[i].places.text = osirs[i].places.text + " (" + prc + "%)";
								}

								osirs[i].places.color = prccolor(prc);
								break;
							case 1:
								osirs[i].repas.text = nbs[h].ToString();
								if (prc > 0) {
									osirs[i].repas.text = osirs[i].repas.text + " (" + prc + "%)";
								}
								osirs[i].repas.color = prccolor(prc);
								break;
							case 2:
								osirs[i].boissons.text = nbs[h].ToString();
								if (prc > 0) {
									osirs[i].boissons.text = osirs[i].boissons.text + " (" + prc + "%)";
								}
								osirs[i].boissons.color = prccolor(prc);
								break;
						}
					}
				}

				osirs[i].amount.text = amount.ToString("0.00") + "€";
				// Average revenue per unit of the first category.
				osirs[i].averageamount.text = (nbs.Count > 0 ? amount / nbs[0] : 0).ToString("0.00") + "€";
				// Stored on the tile so the day summary below can add tiles without recomputing.
				osirs[i].damount = amount;
				osirs[i].nplaces = nbs.Count > 0 ? (int)nbs[0] : 0;
				osirs[i].nrepas = nbs.Count > 1 ? (int)nbs[1] : 0;
				osirs[i].nboissons = nbs.Count > 2 ? (int)nbs[2] : 0;

				bigtotalnbprinted += nprinted;

				bigtotalamount += amount;
				bigtotalprintedamount += printedamount;

				bigtotalnb24h += nb24h;
				bigtotala24h += a24h;
				bigtotalnb7d += nb7d;
				bigtotala7d += a7d;
				bigtotalntoday += ntoday;
				bigtotalatoday += atoday;
				bigtotalnyesterday += nyesterday;
				bigtotalayesterday += ayesterday;

				for (int c = 0; c < ndaygraphics; c++) {
					bigatotalpastedays[c] += apastedays[c];
					bigatotalnpastedays[c] += npastedays[c];
				}
			}
		}

		for (int i = 0; i < olrs.Length; i++) {
			// Per day row: shows' revenue, units and counts are summed. dayplaces reads units,
			// revenue per unit and revenue per show.
			oneshowitemref[] dayshow = olrs[i].GetComponentsInChildren<oneshowitemref>();
			bigbignshows += (uint)dayshow.Length;
			double camont = 0;
			int cpnb = 0;
			int crnb = 0;
			int cbnb = 0;
			for (int j = 0; j < dayshow.Length; j++) {
				camont += dayshow[j].damount;
				cpnb += dayshow[j].nplaces;
				crnb += dayshow[j].nrepas;
				cbnb += dayshow[j].nboissons;
			}
			olrs[i].dayamount.text = camont.ToString("0.00") + "€";
			olrs[i].dayplaces.text = cpnb.ToString() + " : " + (camont / cpnb).ToString("0.00") + "€" + " : " + ((dayshow.Length != 0 ? camont / dayshow.Length : 0)).ToString("0.00") + "€";
			olrs[i].dayrepas.text = crnb.ToString();
			olrs[i].dayboisson.text = cbnb.ToString();
		}

		totals.shownresa.text = "";

		// Only used categories are listed, one total per line.
		for (int i = 0; i < 100; i++) {
			if (bigtotalnbs[i] > 0) {
				if (totals.shownresa.text.Length > 0)
					totals.shownresa.text = totals.shownresa.text + "\n";

				totals.shownresa.text = totals.shownresa.text + bigtotalnbs[i].ToString();
			}
		}

		totals.shownprinted.text = bigtotalnbprinted.ToString();

		totals.showamount.text = bigtotalamount.ToString("0.00");

		bigbigtotalamount += bigtotalamount;

		totals.showamountprinted.text = bigtotalprintedamount.ToString("0.00");

		totals.shownresalast24h.text = bigtotalnb24h.ToString() + "\n" + bigtotala24h.ToString("0.00");

		totals.shownresalast7d.text = bigtotalnb7d.ToString() + "\n" + bigtotala7d.ToString("0.00");

		totals.shownresatoday.text = bigtotalntoday.ToString() + "\n" + bigtotalatoday.ToString("0.00");

		totals.shownresayesterday.text = bigtotalnyesterday.ToString() + "\n" + bigtotalayesterday.ToString("0.00");

		maininfos.text = totals.shownresatoday.text;

		lc.SetDirty();

		// The latest-reservations list is rebuilt from scratch, 20 units per entry.
		for (int i = lastrcontent.transform.childCount - 1; i >= 0; i--) {
			Destroy(lastrcontent.transform.GetChild(i).gameObject);
		}

		int cy = -10;

		for (int i = 0; i < lastreserves.Count; i++) {
			GameObject go = Instantiate(modellastr, lastrcontent.transform);
			go.SetActive(true);
			go.transform.localPosition = new Vector3(go.transform.localPosition.x, cy, go.transform.localPosition.z);
			TMP_Text t = go.GetComponentInChildren<TMP_Text>();
			t.text = getreservetxtinfos(lastreserves[i]);
			cy -= 20;
		}

		for (int i = 0; i < nweeks; i++) {
			// Both week datasets of the chart are emptied before refilling, so the chart must have
			// at least nweeks datasets.
			while (lc.GetChartData().DataSets[i].Entries.Count > 0) {
				lc.GetChartData().DataSets[i].RemoveEntry(0);
			}
		}

		for (int i = 0; i < ndaygraphics; i++) {
			// Days 0–6 go to dataset 1 and days 7–13 to dataset 0, with x = -(days ago mod 7), so
			// both weeks share x from -6 to 0. Day 9 lands in dataset 0 at x = -2.
			int weekindex = i / (ndaygraphics / nweeks);
			weekindex = nweeks - 1 - weekindex;
			lc.GetChartData().DataSets[weekindex].AddEntry(new LineEntry(-(i % ((ndaygraphics / nweeks))), (float)bigatotalpastedays[i]));
		}

		// Lets Update start scanning again.
		resaliststat = 2;

		// lastreserves persists between runs, so once it holds entries the sound plays at the end
		// of every run that has tiles.
		if (osirs.Length != 0 && lastreserves.Count > 0) {
			AS.Play();
		}

		// Reads: revenue, printed units, revenue per printed unit, number of shows, revenue per
		// show.
		bigbigtotaltxt.text = bigbigtotalamount.ToString("0.00") + "€" + " : " + bigtotalnbprinted.ToString() + " : " + (bigbigtotalamount / bigtotalnbprinted).ToString("0.00") + "€" + " : " + bigbignshows.ToString() + " : " + (bigbigtotalamount / bigbignshows).ToString("0.00") + "€";

		inrefresh2 = 0;
	}

	/// <summary>
	/// Fill colour by percentage: below 20 grey, below 50 green, below 90 yellow, below 100 red,
	/// then a lighter red from 100 up. 90 gives (1, 0.3, 0.3).
	/// </summary>
	public static Color prccolor(int prc) {
		if (prc < 20) {
			return new Color(0.8f, 0.8f, 0.8f);
		} else {
			if (prc < 50) {
				return Color.green;
			} else {
				if (prc < 90) {
					return new Color(1, 1, 0);
				} else {
					if (prc < 100) {
						return new Color(1f, 0.3f, 0.3f);
					} else {
						return new Color(1, 0.5f, 0.5f);
					}
				}
			}
		}
	}

	/// <summary>
	/// One-line summary: date, units by category, real total, show name, room and time when the
	/// show position is valid, then the origin text.
	/// </summary>
	private string getreservetxtinfos(pcloud.p_reserve R) {
		string txtinfos = R.date.ToString(new System.Globalization.CultureInfo(@"fr-FR")) + ":";

		List<uint> nrs = new List<uint>();
		List<double> realsprices = new List<double>();
		List<double> printedsprices = new List<double>();
		List<uint> toadds = new List<uint>();
		txtinfos += reservelist.toplacestr(cloud, R.showid, R.types, ref nrs, ref realsprices, ref printedsprices, ref toadds, R.printed, R.refunded, false, false, false, false) + " ";

		double tmpa = 0;
		for (int i = 0; i < realsprices.Count; i++) {
			tmpa += realsprices[i];
		}

		txtinfos += tmpa.ToString("0.00") + "€" + " ";

		var tshowpos = cloud.getshowposfromid(R.showid);
		if (tshowpos >= 0 && tshowpos < cloud.p_shows.Count) {
			pcloud.p_show S = cloud.p_shows[tshowpos];
			txtinfos += getshowinfos(S) + " ";
		}

		txtinfos += R.origin;

		return txtinfos;
	}

	private string getshowinfos(pcloud.p_show S) {
		return S.showname + " " + getroominfos(cloud.p_rooms[cloud.getroomposfromid(S.room)]) + " " + S.dt.ToString(new System.Globalization.CultureInfo(@"fr-FR"));
	}

	private string getroominfos(pcloud.p_room R) {
		return R.shortname;
	}

	public GameObject editstat;
	public GameObject statlinemodel;
	public GameObject statcontent;
	public GameObject selectstat;
	public GameObject statlinemodel2;
	public TMP_Text selectstatshowinfos;

	private int cureditstat = -1;

	public TMP_Text editstatshowinfos;

	/// <summary>
	/// pos is an index into p_shows, and every later action on this panel uses cureditstat. A show
	/// with no status opens the template picker (statmodelchange) instead.
	/// </summary>
	public void oneditstat(int pos) {
		cureditstat = pos;

		if (cloud.p_shows[cureditstat].status.Length == 0) {
			selectstatshowinfos.text = getshowinfos(cloud.p_shows[cureditstat]);
			selectstat.SetActive(true);
			return;
		}

		// Removes children from the last one down to index 1; child 0 is kept.
		for (int j = statcontent.transform.childCount - 1; j > 0; j--) {
			Destroy(statcontent.transform.GetChild(j).gameObject);
		}

		editstatshowinfos.text = getshowinfos(cloud.p_shows[cureditstat]);

		editstat.SetActive(true);

		if (cloud.p_shows[cureditstat].status.Length > 0) {
			var rtos = cloud.p_shows[cureditstat].status.Split(';', StringSplitOptions.None);

			int j;

			int curbigstat = 0;

			int curbiganswers = 0;

			int curbigstat2 = 0;

			int curbiganswers2 = 0;

			List<int> allhavechecked = new List<int>();
			List<int> allhavecheckedv = new List<int>();

			int cury = -20;

			// Same six-field walk as refresh, but only the step number is checked, not that all
			// six fields exist.
			for (j = 0; j < rtos.Length; j += 6) {
				if (int.TryParse(rtos[j], out int npos) && npos == j / 6 + 1) {
					string item = rtos[j + 1];

					GameObject go = Instantiate(statlinemodel, statcontent.transform);
					go.SetActive(true);
					go.transform.localPosition = new Vector3(go.transform.localPosition.x, cury, go.transform.localPosition.z);
					refstatitem rsi = go.GetComponent<refstatitem>();
					rsi.histo.text = "";

					var rtoinfos = rtos[j + 5].Split('$', StringSplitOptions.None);

					rsi.title.text = item;

					rsi.itempos = j / 6;
					rsi.pos = cureditstat;

					// For a stats step with a company e-mail, the row's button sends stats to that
					// company through the four-argument ondoit.
					if (item == "stats envoyées" && cloud.p_shows[cureditstat].company != -1) {
						int cp = cloud.getcompanyposfromid(cloud.p_shows[cureditstat].company);
						if (cp >= 0) {
							if (cloud.p_companies[cp].emailaddress.Length > 0) {
								rsi.doitbutton.SetActive(true);
								rsi.doitbuttontext.text = "Envoyer les stats par email";
								rsi.extra = cloud.p_companies[cp].emailaddress;
							}
						}
					}

					cury -= 41;

					// The first pass below computes a colour for the step from its stored value
					// alone and only sets col, which becomes the default background of its person
					// rows.
					Color col = Color.grey;

					Debug.Log(item + " " + col);

					string mode = rtos[j + 2];

					if (mode.Length == 1) {
						if (mode[0] == 'A' || mode[0] == 'B' || mode[0] == 'a' || mode[0] == 'b') {
							if (int.TryParse(rtos[j + 3], out int ndaysdelay)) {
								int prevpos = -1;
								int.TryParse(rtos[j + 4], out prevpos);

								var els = rtos[j + 5];

								string[] infoschecks = els.Split('$', StringSplitOptions.None);

								int howmuch = infoschecks.Length / 3;

								int hasbeencheck = 0;

								TimeSpan dtdiff = cloud.p_shows[cureditstat].dt - DateTime.Now;

								int ndaysbeforeshow = dtdiff.Days;

								if (els.Length > 0 && howmuch > 0) {
									int.TryParse(infoschecks[(howmuch - 1) * 3], out hasbeencheck);
								}

								if (prevpos != -1) {
									int stepi = allhavechecked.IndexOf(prevpos);
									if (stepi != -1) {
										if (allhavecheckedv[stepi] < 1) {
											hasbeencheck = -1;
										}
									}
								}

								allhavechecked.Add(npos);
								allhavecheckedv.Add(hasbeencheck);

								if (mode == "B" || mode == "b") {
									if (hasbeencheck == 1 && curbigstat2 < 8)
										col = Color.green;
									if (hasbeencheck == 0 && curbigstat2 < 8) {
										bool mustbecolor = false;
										if (ndaysdelay != 0) {
											if (ndaysbeforeshow < ndaysdelay) {
												mustbecolor = true;
											}
										}
										col = mustbecolor ? new Color(1.0f, 0.0f, 0.0f) : new Color(1, 1, 0);
									}
									curbigstat2 = curbigstat2 + 1;
								}

								if (mode == "A" || mode == "a") {
									if (cloud.p_shows[cureditstat].dt < DateTime.Now) {
										if (hasbeencheck == 1 && curbiganswers2 < 8)
											col = Color.green;
										if (hasbeencheck == 0 && curbiganswers2 < 8) {
											bool mustbecolor = false;
											if (ndaysdelay != 0) {
												if (ndaysbeforeshow < -ndaysdelay) {
													mustbecolor = true;
												}
											}
											col = mustbecolor ? new Color(1.0f, 0.0f, 0.0f) : new Color(1, 1, 0);
										}
									}

									curbiganswers2 = curbiganswers2 + 1;
								}
							}
						}
					}

					int itemnum = 0;

					switch (item) {
						case "devis (ou contrat et déclaration pour cachet demandée) et dispos demandés":
							itemnum = 1;
							break;
						case "devis reçu (ou contrat signé)":
							itemnum = 2;
							break;
						case "dispo ok":
							itemnum = 3;
							break;
						case "stats envoyées (si pas cachet)":
							itemnum = 4;
							break;
						case "facture reçue (si pas cachet)":
							itemnum = 5;
							break;
						case "paiement effectué":
							itemnum = 6;
							break;
					}

					// For per-person steps, the step toggle is hidden and each person gets a row.
					// nsubitem counts only persons whose user is found, and it is the bit index
					// that oneditsubstattoggle sets.
					if (itemnum > 0) {
						rsi.nsubitem = 0;
						rsi.nsubitemdone = 0;
						if (cloud.p_shows[cureditstat].peoples.Length > 0) {
							rsi.stat.gameObject.SetActive(false);
							var peoples = cloud.p_shows[cureditstat].peoples.Split(';', StringSplitOptions.None);
							int nsubitem = 0;
							for (int i = 0; i < peoples.Length; i++) {
								var vals = peoples[i].Split(':', StringSplitOptions.None);
								if (vals.Length >= 5) {
									int nchecked = rtoinfos.Length / 3;
									int	thischeck = -1;
									if (nchecked > 0) {
										uint val = 0;
										if (uint.TryParse(rtoinfos[(nchecked - 1) * 3], out val)) {
											if ((val & (1 << (nsubitem + 1))) != 0) {
												col = new Color(0, 1, 0);
												thischeck = 1;
											} else {
												col = new Color(1, 0, 0);
												thischeck = 0;
											}
										}
									}

									bool checkthisone = false;
									bool specialcache = false;

									//2 : devis reçu (ou contrat signé)
									if (itemnum == 2) {
										if (vals[1] == "0" || vals[1] == "5" || vals[1] == "1" || vals[1] == "2") {
											if (vals[3] == "Comédien" || vals[3] == "Régisseur") {
												checkthisone = true;
											}
										}
									}

									//4 : stats envoyées (si pas cachet)
									if (itemnum == 4) {
										if (vals[1] == "0" || vals[1] == "5") {
											checkthisone = true;
										}
									}

									//5 : facture reçue (si pas cachet)
									if (itemnum == 5) {
										if (vals[1] == "0" || vals[1] == "5" || vals[1] == "1") {
											checkthisone = true;
										}
									}

									//6 : paiement effectué
									if (itemnum == 6) {
										if (vals[1] == "0" || vals[1] == "5" || vals[1] == "1" || vals[1] == "2") {
											checkthisone = true;
										}
									}

									//1 : devis et dispos demandés
									//3 : dispo ok
									if (itemnum == 1 || itemnum == 3) {
										if (vals[3] == "Comédien" || vals[3] == "Régisseur") {
											checkthisone = true;
											if (itemnum == 3 && vals[4] == "1")
												specialcache = true;
										}
									}

									if (checkthisone) {
										if (itemnum == 3 & specialcache) {
											thischeck = 1;
											col = new Color(0, 1, 0);
										}

										if (thischeck == 1) {
											rsi.nsubitemdone++;
										}

										int userpos;
										if (int.TryParse(vals[0], out userpos)) {
											userpos = cloud.getuserposfromid(userpos);
											if (userpos >= 0) {
												// While a row is built, oneditsubstattoggle returns
												// at once, so setting its toggle doesn't write the
												// status.
												freeze2 = true;
												GameObject go2 = Instantiate(statlinemodel2, statcontent.transform);
												go2.SetActive(true);
												go2.transform.localPosition = new Vector3(go2.transform.localPosition.x, cury, go2.transform.localPosition.z);
												refstatitem2 rsi2 = go2.GetComponent<refstatitem2>();
												go2.GetComponent<Image>().color = col;
												rsi2.prc = 0;
												double.TryParse(vals[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out rsi2.prc);
												rsi2.mode = vals[1];
												rsi2.userpos = userpos;
												rsi2.stat.isOn = false;
												rsi2.itempos = j / 6;
												rsi2.subitempos = nsubitem++;
												rsi2.title.text = cloud.p_users[userpos].firstname + " " + cloud.p_users[userpos].lastname + " (" + vals[3] + ")";

												// An action is offered only to persons not yet done.
												// Availability requests go by SMS when a phone
												// exists and by e-mail otherwise, and the wording
												// depends on the payment mode. ondoit finds the
												// action by searching these exact texts, so they
												// must stay in step.
												if (thischeck != 1) {
													switch (itemnum) {
														case 1:
															if (cloud.p_users[userpos].phone.Length > 0) {
																switch (vals[1]) {
																	case "5":
																	case "0":
																		rsi2.doittxt.text = "Envoyer la demande de dispo et de devis par SMS " + cloud.p_users[userpos].phone;
																		break;
																	case "1":
																		rsi2.doittxt.text = "Envoyer la demande de dispo et de devis par SMS " + cloud.p_users[userpos].phone;
																		break;
																	case "2":
																		rsi2.doittxt.text = "Envoyer la demande de dispo par SMS " + cloud.p_users[userpos].phone;
																		break;
																	case "3":
																		rsi2.doittxt.text = "Envoyer la demande de dispo par SMS " + cloud.p_users[userpos].phone;
																		break;
																	case "4":
																		rsi2.doittxt.text = "Envoyer la demande de dispo par SMS " + cloud.p_users[userpos].phone;
																		break;
																}
																rsi2.doit.gameObject.SetActive(true);
																break;
															}

															if (cloud.p_users[userpos].email.Length > 0) {
																switch (vals[1]) {
																	case "5":
																	case "0":
																		rsi2.doittxt.text = "Envoyer la demande de dispo et de devis par email " + cloud.p_users[userpos].email;
																		break;
																	case "1":
																		rsi2.doittxt.text = "Envoyer la demande de dispo et de devis par email " + cloud.p_users[userpos].email;
																		break;
																	case "2":
																		rsi2.doittxt.text = "Envoyer la demande de dispo par email " + cloud.p_users[userpos].email;
																		break;
																	case "3":
																		rsi2.doittxt.text = "Envoyer la demande de dispo par email " + cloud.p_users[userpos].email;
																		break;
																	case "4":
																		rsi2.doittxt.text = "Envoyer la demande de dispo par email " + cloud.p_users[userpos].email;
																		break;
																}
																rsi2.doit.gameObject.SetActive(true);
															}
															break;

														case 4:
															if (cloud.p_users[userpos].email.Length > 0) {
																switch (vals[1]) {
																	case "0":
																	case "5":
																		rsi2.doittxt.text = "Envoyer les stats par email " + cloud.p_users[userpos].email;
																		break;
																}
																rsi2.doit.gameObject.SetActive(true);
															}
															break;
													}
												}

												// Mode codes as shown: 0 percentage, 1 flat fee, 2
												// "Cachet", 3 volunteer, 4 grouped with the previous
												// show, 5 percentage after full author rights.
												switch (vals[1]) {
													case "0":
														rsi2.title.text += " Pourcentage (" + vals[2] + "%)";
														break;
													case "1":
														rsi2.title.text += " Forfait (" + vals[2] + "€)";
														break;
													case "2":
														rsi2.title.text += " Cachet (" + vals[2] + "€)";
														break;
													case "3":
														rsi2.title.text += " Bénévole";
														break;
													case "4":
														rsi2.title.text += " Grouper avec représentation précédente";
														break;
													case "5":
														rsi2.title.text += " Pourcentage après déduction 100% droits d'auteur (" + vals[2] + "%)";
														break;
												}

												if (thischeck == 1) {
													rsi2.stat.isOn = true;
												}

												cury -= 41;

												freeze2 = false;
											}
										}
									}
								}
							}

							rsi.nsubitem = nsubitem;
						}
					}

					// History: without people each triple shows Oui/Non (only "1" is Oui), date
					// and user; with people only date and user, since the value is a bitmask.
					if (rsi.nsubitem == 0) {
						int vs = rtoinfos.Length / 3;
						if (vs > 0) {
							for (int i = 0; i < vs; i++) {
								rsi.histo.text += (rtoinfos[i * 3] == "1" ? "Oui" : "Non") + " " + rtoinfos[i * 3 + 1] + " " + rtoinfos[i * 3 + 2] + " ";
							}
						}
					} else {
						int vs = rtoinfos.Length / 3;
						if (vs > 0) {
							for (int i = 0; i < vs; i++) {
								rsi.histo.text += rtoinfos[i * 3 + 1] + " " + rtoinfos[i * 3 + 2] + " ";
							}
						}
					}

					// Second pass, run after the persons are counted so their result can override
					// the stored value as in refresh. It colours the step row and sets its toggle;
					// freeze makes oneditstattoggle ignore that change. Not-yet-due after-show
					// steps are shown unchecked.
					mode = rtos[j + 2];

					if (mode.Length == 1) {
						if (mode[0] == 'A' || mode[0] == 'B' || mode[0] == 'a' || mode[0] == 'b') {
							if (int.TryParse(rtos[j + 3], out int ndaysdelay)) {
								int prevpos = -1;
								int.TryParse(rtos[j + 4], out prevpos);

								var els = rtos[j + 5];

								string[] infoschecks = els.Split('$', StringSplitOptions.None);

								int howmuch = infoschecks.Length / 3;

								int hasbeencheck = 0;

								TimeSpan dtdiff = cloud.p_shows[cureditstat].dt - DateTime.Now;

								int ndaysbeforeshow = dtdiff.Days;

								if (els.Length > 0 && howmuch > 0) {
									int.TryParse(infoschecks[(howmuch - 1) * 3], out hasbeencheck);
								}

								if (prevpos != -1) {
									int stepi = allhavechecked.IndexOf(prevpos);
									if (stepi != -1) {
										if (allhavecheckedv[stepi] < 1) {
											hasbeencheck = -1;
										}
									}
								}

								if (hasbeencheck != -1 && rsi.nsubitem > 0) {
									if (rsi.nsubitem == rsi.nsubitemdone) {
										hasbeencheck = 1;
									} else {
										hasbeencheck = 0;
									}
								}

								allhavechecked.Add(npos);
								allhavecheckedv.Add(hasbeencheck);

								if (mode == "B" || mode == "b") {
									if (hasbeencheck == 1 && curbigstat < 8)
										go.GetComponent<Image>().color = Color.green;
									freeze = true;
									rsi.stat.isOn = hasbeencheck == 1;
									freeze = false;
									if (hasbeencheck == 0 && curbigstat < 8) {
										bool mustbecolor = false;
										if (ndaysdelay != 0) {
											if (ndaysbeforeshow < ndaysdelay) {
												mustbecolor = true;
											}
										}
										go.GetComponent<Image>().color = mustbecolor ? new Color(1.0f, 0.0f, 0.0f) : new Color(1, 1, 0);
									}
									curbigstat = curbigstat + 1;
								}

								if (mode == "A" || mode == "a") {
									if (cloud.p_shows[cureditstat].dt < DateTime.Now) {
										if (hasbeencheck == 1 && curbiganswers < 8)
											go.GetComponent<Image>().color = Color.green;
										freeze = true;
										rsi.stat.isOn = hasbeencheck == 1;
										freeze = false;
										if (hasbeencheck == 0 && curbiganswers < 8) {
											bool mustbecolor = false;
											if (ndaysdelay != 0) {
												if (ndaysbeforeshow < -ndaysdelay) {
													mustbecolor = true;
												}
											}
											go.GetComponent<Image>().color = mustbecolor ? new Color(1.0f, 0.0f, 0.0f) : new Color(1, 1, 0);
										}
									} else {
										freeze = true;
										rsi.stat.isOn = false;
										freeze = false;
									}

									curbiganswers = curbiganswers + 1;
								}
							}
						}
					}
				}
			}
		}
	}

	public stats2 stat2;

	public bool thisisemail = false;

	public TMP_InputField tobesent;
	public TMP_Text tobesentto;
	public string emailsubject;

	/// <summary>
	/// Builds the stats text for a percentage-paid person of the show at cureditstat, counting only
	/// "Place" categories. Mode 0 bills tsvoles × (2 × prc) %: prc 25 on 1000 gives 500. Mode 1
	/// computes without author rights, then subtracts rights of tsprixdroit × dauteur % (1200 at 10
	/// % gives 120) before applying the same rate.
	/// </summary>
	private string getstatforoneperson(double prc, int showpos, int mode = 0) {
		string txt = "";

		List<int> reserveposs = new List<int>();
		List<uint> totalnbs = new List<uint>();
		List<double> totalamounts = new List<double>();

		var capa = reservelist.getcapacity(cloud, cloud.p_shows[cureditstat].id);

		var tmpcaps = capa.Split(';', StringSplitOptions.None);
		if (capa.Length > 0) {
			for (int h = 0; h < tmpcaps.Length; h++) {
				if (tmpcaps[h].Split(':', StringSplitOptions.None)[0] == "Place") {
					totalamounts.Add(0);
					totalnbs.Add(0);
				}
			}

			for (int h = 0; h < cloud.p_reserves.Count; h++) {
				if (cloud.p_shows[cureditstat].id == cloud.p_reserves[h].showid) {
					reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[h].id));
				}
			}

			double tsprice;

			if (mode == 0) {
				double tsprixdroit;
				double tsvoles;
				double tsvoletva;

				List<double> sprices = new List<double>();
				List<double> realsprices = new List<double>();

				txt = stat2.showstatforthesereservesposs(ref sprices, ref realsprices, out tsvoletva, out tsprixdroit, out tsvoles, out tsprice, reserveposs, ref totalnbs, ref totalamounts, tmpcaps, true, cloud.p_shows[cureditstat].dauteur, prc, true, 0);

				txt += "A facturer HT: " + tsvoles.ToString("0.00") + "x" + (prc * 2.0f).ToString() + "%=" + (tsvoles * (prc * 2.0f) / 100).ToString("0.00") + "€\n";
			}

			if (mode == 1) {
				double tsprixdroit;
				double tsvoles;
				double tsvoletva;
				List<double> sprices = new List<double>();
				List<double> realsprices = new List<double>();
				txt = stat2.showstatforthesereservesposs(ref sprices, ref realsprices, out tsvoletva, out tsprixdroit, out tsvoles, out tsprice, reserveposs, ref totalnbs, ref totalamounts, tmpcaps, true, 0.0f, prc, true, 0);

				double tvaddaut = tsprixdroit * cloud.p_shows[cureditstat].dauteur / 100.0;

				txt += "Montant des droits : " + tsprixdroit.ToString("0.00") + "€ (total ttc) x " + cloud.p_shows[cureditstat].dauteur.ToString("0.00") + "% =" + tvaddaut.ToString("0.00") + "\n";

				tsvoles = tsvoles - tvaddaut;

				txt += "Part comédiens : " + (tsprice / 2.0f).ToString("0.00") + "€ (50% total ht)-" + tvaddaut.ToString("0.00") + "€ =" + tsvoles.ToString("0.00") + "€\n";

				txt += "A facturer HT (%" + (prc * 2.0f).ToString("0.00") + ") : " + (tsvoles * (prc * 2.0f) / 100).ToString("0.00") + "€\n";
			}
		}

		return txt;
	}

	/// <summary>
	/// Stats text for a company: fixed 50 % share, and the billed amount is tsvoles itself.
	/// </summary>
	private string getstatforoneshow(int showpos) {
		string txt = "";

		List<int> reserveposs = new List<int>();

		List<uint> totalnbs = new List<uint>();
		List<double> totalamounts = new List<double>();

		var capa = reservelist.getcapacity(cloud, cloud.p_shows[cureditstat].id);

		var tmpcaps = capa.Split(';', StringSplitOptions.None);
		if (capa.Length > 0) {
			for (int h = 0; h < tmpcaps.Length; h++) {
				if (tmpcaps[h].Split(':', StringSplitOptions.None)[0] == "Place") {
					totalamounts.Add(0);
					totalnbs.Add(0);
				}
			}

			for (int h = 0; h < cloud.p_reserves.Count; h++) {
				if (cloud.p_shows[cureditstat].id == cloud.p_reserves[h].showid) {
					reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[h].id));
				}
			}

			double tsvoletva;
			double tsvoles;
			double tsprixdroit;
			double tsprice;
			double prc = 50;
			List<double> sprices = new List<double>();
			List<double> realsprices = new List<double>();
			txt = stat2.showstatforthesereservesposs(ref sprices, ref realsprices, out tsvoletva, out tsprixdroit, out tsvoles, out tsprice, reserveposs, ref totalnbs, ref totalamounts, tmpcaps, true, cloud.p_shows[cureditstat].dauteur, prc, true, 0);

			txt += "A facturer HT: " + tsvoles.ToString("0.00") + "€\n";
		}

		return txt;
	}

	public void onsend() {
		// Sends only for owner id 1. After sending, the stored target step is marked done; a
		// subitem of -1 (company e-mail) only rewrites the step's date and user.
		if (login.loginowner == 1) {
			if (!thisisemail) {
				StartCoroutine(sendSms(tobesent.text, tobesentto.text));
				oneditsubstattoggle(_pos, _item, _subitem, true);
			} else {
				UE.Email.Email.SendEmail("reservations@venue.example", tobesentto.text, emailsubject, tobesent.text, "smtp.gmail.com", "reservations@venue.example", "YOUR_SMTP_APP_PASSWORD");
				oneditsubstattoggle(_pos, _item, _subitem, true);
			}

			sendcheck.SetActive(false);
		}
	}

	public GameObject sendcheck;

	public void oncancelsend() {
		sendcheck.SetActive(false);
	}


	/// <summary>
	/// Prepares the company stats e-mail and opens the confirmation panel; onsend does the sending.
	/// </summary>
	public void ondoit(int pos, int item, string txt, string extra) {
		if (txt == "Envoyer les stats par email") {
			string sms = "Veuillez trouver ci-après les statistiques pour le spectacle " + cloud.p_shows[cureditstat].showname + " Date et heure: " + cloud.p_shows[cureditstat].dt.ToString("f", new System.Globalization.CultureInfo(@"fr-FR")) + " Lieu: " + cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[cureditstat].room)].name + " Merci de nous envoyer la facture pour règlement.";
			sms += "\r\n";
			sms += getstatforoneshow(cureditstat);
			sms += "\r\nCordialement\r\n";
			_pos = pos;
			_item = item;
			_subitem = -1;
			thisisemail = true;
			tobesent.text = sms;
			tobesentto.text = extra;
			emailsubject = "Statistiques après représentation";
			sendcheck.SetActive(true);
		}
	}

	public void ondoit(int pos, int item, int subitem, int userpos, string whattodo, double prc, string mode) {
		string hash_token = "";
		// Token built from owner, show and user ids and added to the confirmation link text, so
		// the reply can be matched to the person.
		cloud.CryptString("USEROK*" + login.loginowner + "*" + cloud.p_shows[cureditstat].id + "*" + cloud.p_users[userpos].id, ref hash_token, 0);

		if (whattodo.IndexOf("Envoyer les stats par email") >= 0) {
			var sms = "Veuillez trouver ci-après les statistiques pour le spectacle " + cloud.p_shows[cureditstat].showname + " Date et heure: " + cloud.p_shows[cureditstat].dt.ToString("f", new System.Globalization.CultureInfo(@"fr-FR")) + " Lieu: " + cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[cureditstat].room)].name + " Merci de nous envoyer la facture pour règlement.";
			sms += "\r\n";
			// Mode "0" uses the plain percentage calculation; every other mode, including "5",
			// uses the one with author rights removed.
			int modei = mode == "0" ? 0 : 1;
			sms += getstatforoneperson(prc, cureditstat, modei);
			sms += "\r\nCordialement\r\n";
			_pos = pos;
			_item = item;
			_subitem = subitem;
			thisisemail = true;
			tobesent.text = sms;
			tobesentto.text = cloud.p_users[userpos].email;
			emailsubject = "Statistiques après représentation";
			sendcheck.SetActive(true);
		}

		if (whattodo.IndexOf("Envoyer la demande de dispo par SMS") >= 0) {
			string sms = "Bonjour " + cloud.p_users[userpos].firstname + ". Merci de confirmer votre disponibilité en cliquant sur le lien pour " + cloud.p_shows[cureditstat].showname + " Date et heure: " + cloud.p_shows[cureditstat].dt.ToString("f", new System.Globalization.CultureInfo(@"fr-FR")) + " Lieu: " + cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[cureditstat].room)].name + " Le lien: https://booking.example/p_/_pxyz2.php?r=" + hash_token;
			string num = cloud.p_users[userpos].phone;
			// A leading 0 on the phone number is replaced by +33; sendSms does the same to the
			// number it receives.
			if (num.Substring(0, 1) == "0") {
				num = "+33" + num.Substring(1);
			}
			_pos = pos;
			_item = item;
			_subitem = subitem;
			thisisemail = false;
			tobesent.text = sms;
			tobesentto.text = num;

			sendcheck.SetActive(true);
		}

		if (whattodo.IndexOf("Envoyer la demande de dispo et de devis par SMS") >= 0) {
			string sms = "Bonjour " + cloud.p_users[userpos].firstname + ". Merci de nous envoyer un devis et de confirmer votre disponibilité en cliquant sur le lien pour " + cloud.p_shows[cureditstat].showname + " Date et heure: " + cloud.p_shows[cureditstat].dt.ToString("f", new System.Globalization.CultureInfo(@"fr-FR")) + " Lieu: " + cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[cureditstat].room)].name + " Le lien: https://booking.example/p_/_pxyz2.php?r=" + hash_token;
			string num = cloud.p_users[userpos].phone;
			if (num.Substring(0, 1) == "0") {
				num = "+33" + num.Substring(1);
			}
			_pos = pos;
			_item = item;
			_subitem = subitem;
			thisisemail = false;
			tobesent.text = sms;
			tobesentto.text = num;
			sendcheck.SetActive(true);
		}

		if (whattodo.IndexOf("Envoyer la demande de dispo par email") >= 0) {
			string sms = "Bonjour " + cloud.p_users[userpos].firstname + ". Merci de confirmer votre disponibilité en cliquant sur le lien pour " + cloud.p_shows[cureditstat].showname + " Date et heure: " + cloud.p_shows[cureditstat].dt.ToString("f", new System.Globalization.CultureInfo(@"fr-FR")) + " Lieu: " + cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[cureditstat].room)].name + "Le lien: \"https://booking.example/p_/_pxyz2.php?r=" + hash_token + "\"";
			_pos = pos;
			_item = item;
			_subitem = subitem;
			thisisemail = true;
			tobesent.text = sms;
			tobesentto.text = cloud.p_users[userpos].email;
			emailsubject = "Demande de disponibilité";
			sendcheck.SetActive(true);
		}

		if (whattodo.IndexOf("Envoyer la demande de dispo et de devis par email") >= 0) {
			string sms = "Bonjour " + cloud.p_users[userpos].firstname + ". Merci de nous envoyer un devis et de confirmer votre disponibilité en cliquant sur le lien pour " + cloud.p_shows[cureditstat].showname + " Date et heure: " + cloud.p_shows[cureditstat].dt.ToString("f", new System.Globalization.CultureInfo(@"fr-FR")) + " Lieu: " + cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[cureditstat].room)].name + " Le lien:  \"https://booking.example/p_/_pxyz2.php?r=" + hash_token + "\"";
			_pos = pos;
			_item = item;
			_subitem = subitem;
			thisisemail = true;
			tobesent.text = sms;
			tobesentto.text = cloud.p_users[userpos].email;
			emailsubject = "Demande de disponibilité et de devis";
			sendcheck.SetActive(true);
		}
	}

	/// <summary>
	/// Target kept between ondoit and onsend, so the right step and person are marked after
	/// sending.
	/// </summary>
	private int _pos;
	private int _item;
	private int _subitem;

	/// <summary>
	/// oneditstat at the end rebuilds rows and sets their toggles; this guard makes any nested call
	/// return.
	/// </summary>
	private bool _in = false;

	bool freeze2 = false;

	public void oneditsubstattoggle(int pos, int item, int subitem, bool val) {
		if (freeze2) {
			return;
		}

		if (_in) {
			return;
		}

		_in = true;

		// Only the group whose number is item + 1 is rewritten, and only its last history value is
		// read.
		var rtos = cloud.p_shows[cureditstat].status.Split(';', StringSplitOptions.None);

		for (int j = 0; j < rtos.Length; j += 6) {
			if (int.TryParse(rtos[j], out int npos) && npos == j / 6 + 1 && npos == item + 1) {
				var rtoinfos2 = rtos[j + 5];

				uint stattotal = 0;

				var rtoinfos = rtos[j + 5].Split('$', StringSplitOptions.None);

				var rtoinfosos = rtoinfos.Length / 3;

				if (rtoinfosos > 0) {
					uint.TryParse(rtoinfos[(rtoinfosos - 1) * 3], out stattotal);
				}

				if (subitem >= 0 && val) {
					// Bit subitem + 1 is set or cleared, then the value is masked with 0xfffe. Bit
					// 0 is therefore always clear and only bits 1–15 remain, so at most 15 people
					// fit and a mask never equals the plain 1 written by oneditstattoggle. With
					// subitem -1, from the company email, neither branch runs: the stored value
					// stays and only the date and sender change.
					stattotal |= ((uint)1) << (subitem + 1);
					stattotal &= 0xfffe;
				} else if (subitem >= 0) {
					stattotal &= ~(1u << (subitem + 1));
					stattotal &= 0xfffe;
				}

				// The whole history is replaced by a single new triple, so only the latest state
				// is kept.
				rtoinfos2 = stattotal + "$" + DateTime.Now.ToString(new System.Globalization.CultureInfo(@"FR-fr")) + "$" + login.loginemail;

				rtos[j + 5] = rtoinfos2;

				// Semicolons in any field, such as the user text, become commas, so the join keeps
				// six fields per step.
				for (int k = 0; k < rtos.Length; k++)
					rtos[k] = rtos[k].Replace(';', ',');

				cloud.p_shows[cureditstat].status = string.Join(';', rtos);

				waitpanel.SetActive(true);

				// The save runs in the background; the panel is rebuilt at once from the local
				// copy without waiting for it.
				StartCoroutine(setshowstatus(cloud.p_shows[cureditstat].status));
			}
		}

		oneditstat(cureditstat);

		_in = false;
	}

	private bool _in2 = false;

	bool freeze = false;

	/// <summary>
	/// Stores a plain 1 or 0 for steps without people, in the same single-triple form.
	/// </summary>
	public void oneditstattoggle(int pos, int item, bool val) {
		if (freeze) {
			return;
		}

		if (_in2) {
			return;
		}

		_in2 = true;

		var rtos = cloud.p_shows[cureditstat].status.Split(';', StringSplitOptions.None);

		for (int j = 0; j < rtos.Length; j += 6) {
			if (int.TryParse(rtos[j], out int npos) && npos == j / 6 + 1 && npos == item + 1) {
				string rtoinfos2 = (val ? "1" : "0") + "$" + DateTime.Now.ToString(new System.Globalization.CultureInfo(@"FR-fr")) + "$" + login.loginemail;

				rtos[j + 5] = rtoinfos2;

				for (int k = 0; k < rtos.Length; k++)
					rtos[k] = rtos[k].Replace(';', ',');

				cloud.p_shows[cureditstat].status = string.Join(';', rtos);

				waitpanel.SetActive(true);

				StartCoroutine(setshowstatus(cloud.p_shows[cureditstat].status));
			}
		}

		oneditstat(cureditstat);

		_in2 = false;
	}

	private void onsetstatusok() {

	}

	/// <summary>
	/// Save callbacks: both hide the wait panel and detach the pair from the fourth event set, then
	/// set the result the coroutine waits on.
	/// </summary>
	void onsetstatuserror(string s) {
		waitpanel.SetActive(false);

		cloud.OnError4 -= onsetstatuserror;
		cloud.OnSuccess4 -= onsetstatusok;

		Debug.LogError("onsetstatuserror : " + s);

		setshowstatusresult = -1;
	}

	private void onsetstatusok(string s) {
		waitpanel.SetActive(false);

		cloud.OnError4 -= onsetstatuserror;
		cloud.OnSuccess4 -= onsetstatusok;

		setshowstatusresult = 1;
	}

	public void oncloseeditstat() {
		editstat.SetActive(false);
		pleaserefresh = true;
	}

	public void oncloseselectstatmodel() {
		selectstat.SetActive(false);
		pleaserefresh = true;
	}

	private int setshowstatusresult = 0;

	/// <summary>
	/// Sends the status, calling cloud.setshowstatus every frame until it returns 0 or more, and
	/// waits for either callback. A template choice also asks for a rebuild, since the tile
	/// indicators change.
	/// </summary>
	IEnumerator setshowstatus(string stat, bool dopleaserefresh = false) {
		cloud.OnError4 += onsetstatuserror;
		cloud.OnSuccess4 += onsetstatusok;

		waitpanel.SetActive(true);
		setshowstatusresult = 0;

		yield return new WaitUntil(() => cloud.setshowstatus(stat, cloud.p_shows[cureditstat].id, login.loginowner) >= 0);
		yield return new WaitUntil(() => setshowstatusresult != 0);

		if (dopleaserefresh) {
			pleaserefresh = true;
		}

		selectstat.SetActive(false);
	}

	private bool _in3 = false;

	/// <summary>
	/// Writes one of two templates for the show at cureditstat. Each step has an empty history, and
	/// prerequisites point to earlier steps (in template 0, step 2 needs step 1). Template 1 uses
	/// the labels that trigger per-person checks.
	/// </summary>
	public void statmodelchange(int modelpos) {
		if (_in3) {
			return;
		}

		_in3 = true;

		string stat = "";

		switch (modelpos) {
			case 0:
				stat = "1;contrat envoyé;B;120;;;2;contrat reçu signé et vérifié;b;120;1;;3;contrat envoyé signé;B;120;2;;4;caisse vérifiée;A;3;;;5;stats envoyées;A;3;4;;6;facture reçue;a;7;5;;7;paiement effectué;A;3;6;;8;déclaration des droits;A;4;3;;9;facture droits reçue;a;4;8;;10;droits payés;a;4;8;;";
				break;
			case 1:
				stat = "1;devis (ou contrat et déclaration pour cachet demandée) et dispos demandés;B;120;;;2;devis reçu (ou contrat signé);b;120;1;;3;dispo ok;b;120;1;;4;caisse vérifiée;A;3;;;5;stats envoyées (si pas cachet);A;3;4;;6;facture reçue (si pas cachet);a;7;5;;7;paiement effectué;A;3;6;;8;déclaration des droits;A;4;3;;9;facture droits reçue;a;4;8;;10;droits payés;a;4;8;;";
				break;
		}

		StartCoroutine(setshowstatus(stat, true));

		_in3 = false;
	}

	/// <summary>
	/// Posts an SMS job as JSON with the number and message escaped for JavaScript strings. The
	/// signature header is "$1$" plus the SHA-1 hex of secret, consumer key, method, URL, body and
	/// Unix timestamp joined by '+'. A failed request is only logged.
	/// </summary>
	public static IEnumerator sendSms(string msg, string num) {
		if (num.Substring(0, 1) == "0") {
			num = "+33" + num.Substring(1);
		}

		string apiApplicationKey = "YOUR_OVH_APPLICATION_KEY";
		string apiSecret = "YOUR_OVH_APPLICATION_SECRET";
		string apiConsumerKey = "YOUR_OVH_CONSUMER_KEY";

		//Message SMS
		string SmsServiceName = "YOUR_SMS_SERVICE_NAME";
		string data;
		string apiUrl = "";
		string httpMethod = "";

		httpMethod = "POST";
		apiUrl = "https://eu.api.ovh.com/1.0/sms/" + SmsServiceName + "/jobs";
		data = "{ \"charset\": \"UTF-8\", \"receivers\": [ \"" + System.Web.HttpUtility.JavaScriptStringEncode(num) + "\" ], \"message\": \"" + System.Web.HttpUtility.JavaScriptStringEncode(msg) + "\", \"priority\": \"high\",\"senderForResponse\": true, \"sender\": \"YOURSENDER\"}";

		Int32 unixTimestamp = (Int32)(System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1))).TotalSeconds;
		string timeStamp = unixTimestamp.ToString();

		// Encoding process to create the X-Ovh-Signature request header
		string preHash = apiSecret + "+" + apiConsumerKey + "+" + httpMethod + "+" + apiUrl + "+" + data + "+" + timeStamp;
		string signature = "$1$" + HashSHA1(preHash);
		System.Console.WriteLine(signature);

		using UnityWebRequest req2 = UnityWebRequest.Post(apiUrl, data, "application/json");
		req2.method = httpMethod;
		req2.SetRequestHeader("Content-Type", "application/json");
		req2.SetRequestHeader("X-Ovh-Application", apiApplicationKey);
		req2.SetRequestHeader("X-Ovh-Consumer", apiConsumerKey);
		req2.SetRequestHeader("X-Ovh-Signature", signature);
		req2.SetRequestHeader("X-Ovh-Timestamp", timeStamp);

		yield return req2.SendWebRequest();

		if (req2.result != UnityWebRequest.Result.Success) {
			Debug.LogError(req2.error);
		}
	}

	/// <summary>
	/// Returns the SHA-1 of the UTF-8 bytes as 40 lowercase hex characters.
	/// </summary>
	public static string HashSHA1(String sInputString) {
		HashAlgorithm sha1 = SHA1.Create();
		var hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(sInputString));
		var sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++) {
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}

	public void openshow(int pos) {
		editshowid = cloud.p_shows[pos].id;
		// Scene 2 is loaded additively, so this screen stays loaded beneath it.
		SceneManager.LoadScene(2, LoadSceneMode.Additive);
	}
}
