/*
 * Drives the show-reservation screen. refresh() chains three pcloud requests (shows, then rooms,
 * then users), and fillshowdd then fills a dropdown with shows that are filtered and sorted by
 * date. Once a show is picked, Update polls its dirty counter about once a second and reloads the
 * reservation list when the counter changes. Adding, cloning, multi-date cloning, editing and
 * deleting shows all go through the showprops form and cloud requests. When an edit changes the
 * VAT index of tariffs on paid tickets, changetvaandvalidate writes offsetting journal entries one
 * reservation at a time before it saves the show. Each handler subscribes to cloud's
 * OnSuccess/OnError for a single request and unsubscribes in both outcomes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Bitsplash.DatePicker;

public class mainresrvations : MonoBehaviour
{

    /// <summary>
    /// Both rights are computed once in Start from login.loginstatus. Update reads them every frame
    /// to show or hide the action buttons.
    /// </summary>
    private bool canaddandeditshow;
    private bool candeleteshow;

    /// <summary>
    /// Set only for a clone request that comes from the planning scene. fillshowdd then replaces
    /// the clone's date with theplaning.pleasesetdt.
    /// </summary>
    private bool pleasesetdt;

    public GameObject printandpay;

    /// <summary>
    /// True from refresh() until the shows, rooms and users chain ends, whether it succeeds or
    /// fails. While it is true, Update starts no dirty poll and no list reload.
    /// </summary>
    private bool refreshinprogress=false;

    /// <summary>
    /// -1 when the screen was opened normally, 1 when it was opened for a planning request, 2 when
    /// it was opened for a stats request. The save and cancel handlers read it to unload scene 2
    /// and to tell the right caller to refresh.
    /// </summary>
    public static int pleaseremovesceneafterexitprops = -1;

    public Dropdown showdd;

    /// <summary>
    /// currentshowpos indexes cloud.p_shows and currentshowid is that show's id; both come from
    /// selectedshowchange. Polling runs only while currentshowid is above 0, so a deletion sets it
    /// to 0.
    /// </summary>
    public int currentshowpos=-1,currentshowid=-1;

    private bool refreshingreservelist=false;

    public reservelist RL;

    /// <summary>
    /// Runs parallel to the dropdown options after the placeholder: ddindexs[k] is the
    /// cloud.p_shows index of option k+1. For example, showdd.value 3 maps to ddindexs[2].
    /// </summary>
    private List<int> ddindexs;

    public Toggle dontshowdesuet;

    public InputField filtre;
    public InputField filtreroom;

    /// <summary>
    /// Set by addshowok, cloneshowok and editshowok. fillshowdd consumes it after the next reload
    /// so that the same show is selected again.
    /// </summary>
    private int pleaseselectthisshowid = -1;
    /// <summary>
    /// Set in Start from another scene's request. fillshowdd selects that show and opens its editor
    /// once the list exists.
    /// </summary>
    private int pleaseeditthisshowid = -1;

    private int pleaseclonethisshowid = -1;

    public GameObject editshowbutton;
    public GameObject addshowbutton;
    public GameObject deleteshowbutton;

    /// <summary>
    /// 0 means no reload is needed, 1 means reload with the wait panel and 2 means reload silently.
    /// Update starts the reload and resets the flag to 0.
    /// </summary>
    public static int pleaserefreshreservelist = 0;

    /// <summary>
    /// Environment.TickCount deadline for the next dirty-count poll. Each reply or error moves it
    /// 1000 ms past the moment it arrived.
    /// </summary>
    private int lasttimegetdirtycount = 0;
    /// <summary>
    /// -1 means no count is known yet for the current show, so the first reply always counts as a
    /// change.
    /// </summary>
    private int lastdirtycountvalue = -1;

    public GameObject showpropsobj;

    public GameObject cloneshowbutton;
    public GameObject clone2showbutton;

    public GameObject reservationsobj;

    public mainshowprops showprops;

    public pcloud cloud;

    /// <summary>
    /// Hides both panels and reads one-shot requests left by other scenes, resetting each to -1 so
    /// it fires only once. The mainstatsnewv2 check runs last, so its edit request overrides one
    /// from theplaning. Each request turns dontshowdesuet off so a past show can still appear in
    /// the list.
    /// </summary>
    void Start()
    {
        this.printandpay.SetActive(false);
        showpropsobj.SetActive(false);        

        canaddandeditshow = pcloud.checkstatus(login.loginstatus, new String[] { "ALL", "ASHOW", "XSHOW" });
        candeleteshow = pcloud.checkstatus(login.loginstatus, new String[] { "ALL", "XSHOW" });

        pleaseremovesceneafterexitprops = -1;
        if (theplaning.cloneshowid != -1)
        {            
            dontshowdesuet.isOn = false;
            pleasesetdt = true;
            pleaseclonethisshowid = theplaning.cloneshowid;
            theplaning.cloneshowid = -1;
            pleaseremovesceneafterexitprops = 1;
        }
        if (theplaning.editshowid != -1)
        {            
            dontshowdesuet.isOn = false;
            pleaseeditthisshowid = theplaning.editshowid;
            theplaning.editshowid = -1;
            pleaseremovesceneafterexitprops = 1;
        }
        if (mainstatsnewv2.editshowid != -1)
        {            
            dontshowdesuet.isOn = false;
            pleaseeditthisshowid = mainstatsnewv2.editshowid;
            mainstatsnewv2.editshowid = -1;
            pleaseremovesceneafterexitprops = 2;
        }
        // A deadline equal to the current tick lets the first poll start as soon as a show is
        // selected.
        lasttimegetdirtycount = Environment.TickCount;
        lastdirtycountvalue = -1;
    }

    /// <summary>
    /// First link of the shows, rooms, users chain. A negative return from getshows means no reply
    /// will come, so the handlers and the flag are undone at once. Otherwise the callbacks undo
    /// them.
    /// </summary>
    private void refresh()
    {        
        refreshinprogress = true;
        cloud.OnSuccess += ongetshowsuccess;
        cloud.OnError += ongetshowerror;
        if (cloud.getshows(login.loginowner, false) < 0)
        {
            refreshinprogress = false;
            cloud.OnSuccess -= ongetshowsuccess;
            cloud.OnError -= ongetshowerror;           
        }
    }

    /// <summary>
    /// Reloads the shows every time the object is enabled, including the first time.
    /// </summary>
    private void OnEnable()
    {
        refresh();
    }

    /// <summary>
    /// Unsubscribes before it parses and before it subscribes the users handlers, so the users
    /// reply reaches only the users handlers.
    /// </summary>
    void ongetroomsuccess(String s)
    {
        cloud.OnSuccess -= ongetroomsuccess;
        cloud.OnError -= ongetroomserror;
        cloud.parserooms(s);
        cloud.OnSuccess += ongetuserssuccess;
        cloud.OnError += ongetuserserror;
        if (cloud.getusers(login.loginowner) < 0)
        {
            refreshinprogress = false;
            cloud.OnSuccess -= ongetuserssuccess;
            cloud.OnError -= ongetuserserror;            
        }
    }

    /// <summary>
    /// End of the chain. fillshowdd runs only after both rooms and users are parsed, because the
    /// labels use room short names.
    /// </summary>
    void ongetuserssuccess(String s)
    {
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
        cloud.parseusers(s);
        fillshowdd();

        refreshinprogress = false;
    }
    void ongetuserserror(String s)
    {
        refreshinprogress = false;
        cloud.OnSuccess -= ongetuserssuccess;
        cloud.OnError -= ongetuserserror;
    }
    void ongetroomserror(String s)
    {
        refreshinprogress = false;
        cloud.OnSuccess -= ongetroomsuccess;
        cloud.OnError -= ongetroomserror;
    }

    /// <summary>
    /// Second link: the parsed shows are kept in cloud.p_shows, then the rooms request starts.
    /// </summary>
    void ongetshowsuccess(String s)
    {
        cloud.OnSuccess -= ongetshowsuccess;
        cloud.OnError -= ongetshowerror;
        cloud.parseshows(s);
        cloud.OnSuccess += ongetroomsuccess;
        cloud.OnError += ongetroomserror;
        if (cloud.getrooms(login.loginowner, false) < 0)
        {
            refreshinprogress = false;
            cloud.OnSuccess -= ongetroomsuccess;
            cloud.OnError -= ongetroomserror;
        }
    }

    /// <summary>
    /// Hides the list until fresh data arrives. Value 0 is the placeholder, and choosing it leaves
    /// currentshowid unchanged. Resetting lastdirtycountvalue to -1 makes the next poll reply count
    /// as a change, so the list reloads with the wait panel.
    /// </summary>
    public void selectedshowchange()
    {        
        RL.gameObject.SetActive(false);
        if (showdd.value <= 0)
        {
            return;
        }        
        currentshowid = cloud.p_shows[ddindexs[showdd.value - 1]].id;
        currentshowpos = ddindexs[showdd.value - 1];
        lastdirtycountvalue = -1;
    }

    /// <summary>
    /// When dontshowwaitpanel is true, cloud.hidewaitpanel is incremented before the request.
    /// refreshingreservelist hides the edit, clone and delete buttons until a reply comes.
    /// </summary>
    public void refreshreservelist(bool dontshowwaitpanel)
    {
        Debug.Log("***Refreshreservelist***");
        cloud.OnError += ongetreserveerror;
        cloud.OnSuccess += ongetreservesuccess;
        if (dontshowwaitpanel)
        {
            cloud.hidewaitpanel++;
        }
        refreshingreservelist = true;
        if (cloud.getreserves(currentshowid,login.loginowner,false)<0)
        {
            refreshingreservelist = false;
            cloud.OnError -= ongetreserveerror;
            cloud.OnSuccess -= ongetreservesuccess;
        }
    }
    void ongetreserveerror(String s)
    {
        refreshingreservelist = false;
        cloud.OnError -= ongetreserveerror;
        cloud.OnSuccess -= ongetreservesuccess;
    }
    /// <summary>
    /// The show id is read again from the current dropdown value. If RL.pleaseprintandpay holds a
    /// reservation id, it is turned into a position and that reservation's print dialog opens once;
    /// the request is then cleared even when the id is not found.
    /// </summary>
    void ongetreservesuccess(String s)
    {
        refreshingreservelist = false;
        cloud.OnError -= ongetreserveerror;
        cloud.OnSuccess -= ongetreservesuccess;
        cloud.parsereserves(s);
        RL.showid = cloud.p_shows[ddindexs[showdd.value - 1]].id;
        RL.publishteserves();
        RL.gameObject.SetActive(true);
        if (RL.pleaseprintandpay >= 0)
        {
            int pos = cloud.getreserveposfromid(RL.pleaseprintandpay);
            if (pos >= 0)
            {
                RL.onprintreserve(pos);
            }
            RL.pleaseprintandpay = -1;
        }
    }

    /// <summary>
    /// Compares two option texts by their first two space-separated tokens, parsed together as a
    /// date and time with TryParse in the current culture. If either side is short or fails to
    /// parse, the result is 0, so the two count as equal.
    /// </summary>
    public int Compare(Dropdown.OptionData d1, Dropdown.OptionData d2)
    {
        string fdate = d1.text;
        string sdate = d2.text;

        string[] fd = fdate.Split(' ');
        string[] sd = sdate.Split(' ');

        DateTime ddate1, ddate2;

        if(fd.Length>=2 && sd.Length >= 2 && DateTime.TryParse(fd[0]+" "+fd[1], out ddate1) && DateTime.TryParse(sd[0] + " " + sd[1], out ddate2))
        {
            if (ddate1 < ddate2)
            {
                return -1;
            }
            if (ddate1 > ddate2)
            {
                return 1;
            }
            return 0;
        }
        return 0;
    }

    /// <summary>
    /// Bubble sort that orders options by the date and time at the start of their text, oldest
    /// first. Every swap moves the text and the ddindexs entry together, then restarts the scan
    /// from index 0 until a full pass makes no swap. The exact format matches fr-FR general
    /// formatting, dd/MM/yyyy HH:mm:ss.
    /// </summary>
    private void sortdd()
    {        
        bool done = false;
        while (!done)
        {
            done = true;
            for (int i = 0; i < (showdd.options.Count-1);i++)
            {
                Dropdown.OptionData d1 = showdd.options[i];
                Dropdown.OptionData d2 = showdd.options[i + 1];
                string s1 = d1.text;
                string s2 = d2.text;
                string[] fd = s1.Split(' ');
                string[] sd = s2.Split(' ');
                DateTime ddate1, ddate2;
                // Options with fewer than two tokens are left where they are. Any text whose first
                // two tokens do not match the format makes ParseExact throw.
                if (fd.Length >= 2 && sd.Length >= 2)
                {
                    ddate1 = DateTime.ParseExact(fd[0] + " " + fd[1], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    ddate2 = DateTime.ParseExact(sd[0] + " " + sd[1], "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);                    
                    if (ddate1 > ddate2)
                    {
                        showdd.options[i].text = s2;
                        showdd.options[i + 1].text = s1;
                        int t1 = ddindexs[i];
                        ddindexs[i] = ddindexs[i + 1];
                        ddindexs[i + 1] = t1;
                        done = false;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Linear search of cloud.p_rooms by id. An unknown room gives "??", and the room filter then
    /// tests against that text.
    /// </summary>
    private string getroomshortname(int id)
    {
        int i, pos = -1;
        for (i = 0;i < cloud.p_rooms.Count;i++)
        {
            if (id == cloud.p_rooms[i].id)
            {
                pos = i;
                break;
            }
        }
        if (pos >= 0 && cloud.p_rooms.Count > pos)
        {
            return cloud.p_rooms[pos].shortname;
        }
        return "??";
    }

    /// <summary>
    /// Rebuilds ddindexs and the options together so their positions stay aligned. A show is kept
    /// when its name contains the name filter, its room short name contains the room filter (both
    /// ignoring case), and, while dontshowdesuet is on, its date is now or later. An empty filter
    /// accepts everything.
    /// </summary>
    public void fillshowdd()
    {
        ddindexs = new List<int>();
        showdd.options = new List<Dropdown.OptionData>();
        for(int i=0;i< cloud.p_shows.Count;i++)
        {
            if(filtre.text.Length<=0 || cloud.p_shows[i].showname.IndexOf(filtre.text, StringComparison.OrdinalIgnoreCase)>=0)
            {
                string rn = getroomshortname(cloud.p_shows[i].room);
                if (filtreroom.text.Length <= 0 || rn.IndexOf(filtreroom.text,StringComparison.OrdinalIgnoreCase)>=0)
                {                    
                    if(!dontshowdesuet.isOn || cloud.p_shows[i].dt >= DateTime.Now)
                    {
                        // The label is the fr-FR date and time, then the room short name, then the
                        // show name. sortdd relies on the date and time being the first two
                        // tokens.
                        Dropdown.OptionData s = new Dropdown.OptionData(cloud.p_shows[i].dt.ToString(new CultureInfo("fr-FR"))+" "+rn+" "+cloud.p_shows[i].showname);
                        showdd.options.Add(s);
                        ddindexs.Add(i);
                    }                               
                }
            }
        }
        sortdd();

        // The placeholder is inserted after sorting so it stays at index 0. This is why every
        // ddindexs lookup subtracts 1 from showdd.value.
        Dropdown.OptionData g = new Dropdown.OptionData("Choisissez un spectacle...");
        showdd.options.Insert(0, g);
        showdd.captionText.text = "Choisissez un spectacle...";
        showdd.value = 0;

        // Selects the requested show and opens its editor. The loop has no break, so the last
        // match wins. If the show was filtered out, value stays 0 and editshow does nothing.
        if (pleaseeditthisshowid != -1)
        {
            for (int i = 0; i < ddindexs.Count; i++)
            {
                if (cloud.p_shows[ddindexs[i]].id == pleaseeditthisshowid)
                {
                    showdd.value = i + 1;
                }
            }
            pleaseeditthisshowid = -1;
            editshow();
        }

        if (pleaseclonethisshowid != -1)
        {            
            // The show is found by id rather than through the dropdown, so cloning works even when
            // the filters hide it. Clone gives the form a separate object, so edits do not touch
            // the cached show.
            showprops.theshow = (pcloud.p_show)cloud.p_shows[cloud.getshowposfromid(pleaseclonethisshowid)].Clone();
            pleaseclonethisshowid = -1;
            if (pleasesetdt)
            {
                pleasesetdt = false;
                showprops.theshow.dt = theplaning.pleasesetdt;
            }
            showprops.iscreating = true;
            showprops.OnOk += OnShowCloneOk;
            showprops.OnCancel += OnShowCloneCancel;
            showpropsobj.SetActive(true);
            reservationsobj.SetActive(false);
        }

        // Runs after a save or clone, and only selects the show. i + 1 accounts for the
        // placeholder.
        if (pleaseselectthisshowid != -1)
        {
            for (int i = 0; i < ddindexs.Count; i++)
            {
                if (cloud.p_shows[ddindexs[i]].id == pleaseselectthisshowid)
                {
                    showdd.value = i + 1;
                }
            }
            pleaseselectthisshowid = -1;
        }
    }

    void ongetshowerror(String s)
    {
        refreshinprogress = false;
        cloud.OnSuccess -= ongetshowsuccess;
        cloud.OnError -= ongetshowerror;
    }    

    /// <summary>
    /// Handles the reply to the dirty-count poll, which uses the separate OnSuccess3/OnError3 pair.
    /// The reply must split on '*' into exactly two parts, and the first part must be an integer.
    /// Example: last -1 and reply "5*x" set the flag to 1 and last to 5; a later reply "6*x" sets
    /// the flag to 2 for a silent reload.
    /// </summary>
    void ongetshowdirtycountok(string s)
    {       
        cloud.OnSuccess3 -= ongetshowdirtycountok;
        cloud.OnError3 -= ongetshowdirtycounterr;
        string[] gs = s.Split('*');
        if(gs.Length==2)
        {
            int newdirty = 0;
            if(int.TryParse(gs[0], out newdirty))
            {
                if (newdirty != lastdirtycountvalue)
                {
                    pleaserefreshreservelist = lastdirtycountvalue == -1 ? 1 : 2;
                    lastdirtycountvalue = newdirty;
                }
            }
        }
        // The deadline moves even when the reply is malformed, so polling goes on about once a
        // second.
        lasttimegetdirtycount = Environment.TickCount + 1000;
    }

    void ongetshowdirtycounterr(string s)
    {       
        cloud.OnSuccess3 -= ongetshowdirtycountok;
        cloud.OnError3 -= ongetshowdirtycounterr;
        lasttimegetdirtycount = Environment.TickCount + 1000;    
        Debug.LogError("ongetshowdirtycounterr " + s);
    }

    /// <summary>
    /// Advances the VAT journal job first. Polling and reloads start only while no show refresh is
    /// running and the print-and-pay, reservation-properties and show-properties panels are all
    /// hidden.
    /// </summary>
    void Update()
    {
        changetvaandvalidate();

        if (refreshinprogress == false && this.printandpay.gameObject.activeInHierarchy == false && RL.reserveprop.activeInHierarchy == false && showprops.gameObject.activeInHierarchy == false)
        {
            if (currentshowid>0 && Environment.TickCount >= lasttimegetdirtycount)
            {
                cloud.OnSuccess3 += ongetshowdirtycountok;
                cloud.OnError3 += ongetshowdirtycounterr;
                if (cloud.getshowdirtycount(login.loginowner, currentshowid) < 0)
                {
                    cloud.OnSuccess3 -= ongetshowdirtycountok;
                    cloud.OnError3 -= ongetshowdirtycounterr;
                }
            }

            // The reload waits until cloud.currequest is 0. A flag of 2 passes true, which makes
            // the reload silent.
            if (pleaserefreshreservelist>0 && cloud.currequest == 0)
            {                
                refreshreservelist(pleaserefreshreservelist == 2);
                pleaserefreshreservelist = 0;               
            }
        }
        // Edit also waits for any pending or running reservation reload, because getshowlockok and
        // OnShowEditOk read cloud.p_reserves.
        editshowbutton.SetActive(showdd.value > 0 && canaddandeditshow && pleaserefreshreservelist == 0 && !refreshingreservelist);
        cloneshowbutton.SetActive(showdd.value > 0 && canaddandeditshow && !refreshingreservelist);
        clone2showbutton.SetActive(showdd.value > 0 && canaddandeditshow && !refreshingreservelist);
        deleteshowbutton.SetActive(showdd.value > 0 && candeleteshow && !refreshingreservelist);
        addshowbutton.SetActive(canaddandeditshow);
    }

    /// <summary>
    /// Unsubscribes the form callbacks before the request. If the save fails, addshowerror and
    /// onaddokerror subscribe them again and reopen the form.
    /// </summary>
    private void OnShowAddOk()
    {
        showprops.OnOk -= OnShowAddOk;
        showprops.OnCancel -= OnShowAddCancel;
        cloud.OnSuccess += addshowok;
        cloud.OnError += addshowerror;
        if (cloud.addshow(login.loginid, showprops.theshow, login.loginowner) < 0)
        {
            cloud.OnSuccess -= addshowok;
            cloud.OnError -= addshowerror;            
        }
    }

    /// <summary>
    /// A clone is saved as a new show through the same addshow request. Its reply goes to addshowok
    /// or addshowerror, just as for a new show.
    /// </summary>
    private void OnShowCloneOk()
    {
        showprops.OnOk -= OnShowCloneOk;
        showprops.OnCancel -= OnShowCloneCancel;
        cloud.OnSuccess += addshowok;
        cloud.OnError += addshowerror;
        if (cloud.addshow(login.loginid, showprops.theshow, login.loginowner) < 0)
        {
            cloud.OnSuccess -= addshowok;
            cloud.OnError -= addshowerror;
        }
    }

    /// <summary>
    /// One affected ticket: ttc is the ticket price and ttva is the VAT rate in percent taken from
    /// the show's tva list.
    /// </summary>
    public struct transaction
    {
        public double ttc;
        public double ttva;
    }

    void onaddjournaltvachangedderr(String s)
    {
        Debug.LogError("onaddtempjournaltvachangedderr:" + s);
        cloud.OnError -= onaddjournaltvachangedderr;
        cloud.OnSuccess -= onaddjournaltvachangedok;
        addjournaltvachangedstatus = -1;
    }

    void onaddjournaltvachangedok(String s)
    {        
        cloud.OnError -= onaddjournaltvachangedderr;
        cloud.OnSuccess -= onaddjournaltvachangedok;
        addjournaltvachangedstatus = 1;
    }

    /// <summary>
    /// Outcome of the latest addjournal: 0 while waiting, 1 on success, -1 on error. It is reset to
    /// 0 before each request.
    /// </summary>
    private int addjournaltvachangedstatus = 0;

    /// <summary>
    /// Per-frame state machine over cloud.p_reserves. Phase 0 sends a cancellation entry at the old
    /// rates; phase 1 waits for it and, on success, moves to phase 2 in the same frame. Phase 2
    /// sends a validation entry at the new rates, and phase 3 waits before moving to the next
    /// reservation at phase 0. An error in phase 1 skips that reservation's validation entry.
    /// </summary>
    void changetvaandvalidate()
    {
        // Once the index passes the last reservation, the edited show is saved with updateshow.
        // With no reservations, the save happens on the first frame of the job.
        if (updateingtvaforashow_resapos >= cloud.p_reserves.Count)
        {
            if (updateingtvaforashow == true)
            {
                showprops.OnOk -= OnShowEditOk;
                showprops.OnCancel -= OnShowEditCancel;
                cloud.OnSuccess += editshowok;
                cloud.OnError += editshowerror;
                if (cloud.updateshow(login.loginowner, login.loginid, showprops.theshow) < 0)
                {
                    cloud.OnSuccess -= editshowok;
                    cloud.OnError -= editshowerror;
                }
                waitpanel.SetActive(false);
            }
            updateingtvaforashow = false;
        }

        if (updateingtvaforashow == false)
        {
            return;
        }

        waitpanel.SetActive(true);

        if(updateingtvaforashow_phase == 1)
        {
            if(addjournaltvachangedstatus == 1)
            {
                updateingtvaforashow_phase = 2;
            }
            if(addjournaltvachangedstatus == -1)
            {
                updateingtvaforashow_phase = 0;
                updateingtvaforashow_resapos++;
                return;
            }
        }

        if (updateingtvaforashow_phase == 3)
        {
            if (addjournaltvachangedstatus == 1)
            {
                updateingtvaforashow_phase = 0;
                updateingtvaforashow_resapos++;
                return;
            }
            if (addjournaltvachangedstatus == -1)
            {
                updateingtvaforashow_phase = 0;
                updateingtvaforashow_resapos++;             
                return;
            }
        }


        if (updateingtvaforashow_phase == 0 || updateingtvaforashow_phase == 2)
        {
            // Tariffs are ';'-separated, and each tariff is ':'-separated: field 1 is its price
            // and field 3 is an index into the show's tva list. A ticket's types slot gives its
            // tariff index.
            string[] oldpricelist = showprops.oldprices.Split(';');        
            string[] newpricelist = showprops.theshow.prices.Split(';');                       

            int i = updateingtvaforashow_resapos;
            {
                // printed, refunded and types are parallel ';' lists indexed by ticket. A
                // printed slot other than "" and "0" holds the ticket id. A refunded slot equal
                // to "1" excludes the ticket.
                string[] pritab = cloud.p_reserves[i].printed.Split(';');
                string[] reftab = cloud.p_reserves[i].refunded.Split(';');
                string[] typtab = cloud.p_reserves[i].types.Split(';');


                List<int> ticketsidtochange = new List<int>();
                List<transaction> listtransaction = new List<transaction>();



                for (int j = 0;j < typtab.Length; j++)
                {
                    int tarif = -1;
                    if (pritab.Length > j && pritab[j] != "" && pritab[j] != "0")
                    {
                        if(!int.TryParse(typtab[j], out tarif))
                        {
                            continue;
                        }

                        if (reftab.Length <= j || reftab[j] != "1")
                        {
                            if(tarif >= oldpricelist.Length || tarif >= newpricelist.Length)
                            {
                                continue;
                            }

                            string[] oldp = oldpricelist[tarif].Split(':');
                            string[] newp = newpricelist[tarif].Split(':');

                            // Only tickets whose tariff now points at a different VAT index go
                            // into the entries.
                            if (oldp[3] != newp[3])
                            {
                                int ticketid = -1;
                                if (int.TryParse(pritab[j], out ticketid))
                                {

                                    ticketsidtochange.Add(ticketid);                                                               

                                    transaction tok;
                                    tok = new transaction();

                                    int tvaindex = -1;
                                    if (updateingtvaforashow_phase == 0)
                                    {
                                        // A failed parse leaves tvaindex at 0, so an unreadable index
                                        // falls back to the first VAT rate rather than being
                                        // skipped.
                                        int.TryParse(oldp[3], out tvaindex);
                                    }
                                    else
                                    {
                                         int.TryParse(newp[3], out tvaindex);
                                    }

                                    // Uses the list of the currently selected show, so
                                    // currentshowpos must still refer to the show being edited.
                                    string[] stva = cloud.p_shows[currentshowpos].tva.Split(';');

                                    if (tvaindex>=0 && tvaindex < stva.Length)
                                    {                             
                                        // Commas become dots so "5,5" parses as 5.5 under the
                                        // invariant culture. A failed parse leaves the rate at 0.
                                        double.TryParse(stva[tvaindex].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out tok.ttva);

                                        // The TTC amount is the ticket's own price, field 1 of
                                        // its tariff entry in the list of this phase.
                                        string[] price = updateingtvaforashow_phase == 0 ? oldp : newp;
                                        double.TryParse(price[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out tok.ttc);
                                        listtransaction.Add(tok);
                                    }
                                }
                            }
                        }
                    }
                }
                // Groups the tickets by rate: tvdtemp keeps distinct rates in the order first seen
                // and ttctemp sums the prices per rate. Example: tickets at 10.00/20, 5.50/5.5 and
                // 10.00/20 give tvdtemp [20, 5.5], ttctemp [20.00, 5.50] and ttctotal 25.50.
                if (ticketsidtochange.Count > 0)
                {                    
                    List<double> tvdtemp = new List<double>();
                    List<double> ttctemp = new List<double>();
                    double ttctotal = 0;
                    for (int k = 0; k < listtransaction.Count; k++)
                    {
                        if (tvdtemp.Contains(listtransaction[k].ttva) == false)
                        {
                            tvdtemp.Add(listtransaction[k].ttva);
                            ttctemp.Add(0);                            
                        }
                    }
                    for (int k = 0; k < listtransaction.Count; k++)
                    {
                        for (int j = 0; j < tvdtemp.Count; j++)
                        {
                            if (tvdtemp[j] == listtransaction[k].ttva)
                            {
                                ttctotal += listtransaction[k].ttc;
                                ttctemp[j] += listtransaction[k].ttc;                                
                            }                                                     
                        }                        
                    }

                    string ttc = "";
                    string hts = "";
                    string ttvas = "";
                    string tvas = "";
                    string sign = "";
                    if(updateingtvaforashow_phase == 0)
                    {
                        // Phase 0 prefixes a minus sign to each value to mark the entry as a
                        // cancellation. The per-rate values are ';'-separated, as print-and-pay
                        // writes them.
                        sign = "-";
                    }
                    ttc += sign + ttctotal.ToString("0.00");

                    for (int k = 0; k < tvdtemp.Count; k++)
                    {
                        if (k > 0)
                        {
                            hts += ";"; ttvas += ";"; tvas += ";";
                        }
                        ttvas += tvdtemp[k].ToString("0.00");
                        // Net amount = gross / (1 + rate/100). Example: 20.00 at rate 20 gives
                        // 16.67 net and 3.33 VAT; phase 0 writes them as "-16.67" and "-3.33",
                        // while the rates stay unsigned.
                        double ht = ttctemp[k]/(1.0+(tvdtemp[k]/ 100.0));
                        hts += sign + ht.ToString("0.00");
                        tvas += sign + (ttctemp[k] - ht).ToString("0.00");
                    }
                    
                    
                                       
                    // Ticket ids are joined with commas after the prefix, for example
                    // "tickets:12,15".
                    string tickslist = "tickets:";
                    for (int j = 0; j < ticketsidtochange.Count; j++)
                    {
                        if (j > 0)
                        {
                            tickslist += ",";
                        }
                        tickslist += "" + ticketsidtochange[j];
                    }
                    cloud.OnError += onaddjournaltvachangedderr;
                    cloud.OnSuccess += onaddjournaltvachangedok;
                    // The comment lists the show name, its fr-FR date, the room name when the room
                    // is found, and the reservation id.
                    string comment = cloud.p_shows[currentshowpos].showname + ";" + cloud.p_shows[currentshowpos].dt.ToString(new CultureInfo("fr-FR"));
                    int posroom = cloud.getroomposfromid(cloud.p_shows[currentshowpos].room);
                    if (posroom >= 0)
                    {
                        comment += ";salle:" + cloud.p_rooms[posroom].name;
                    }
                    comment += ";id res:" + cloud.p_reserves[updateingtvaforashow_resapos].id;

                    addjournaltvachangedstatus = 0;


                    // If the request cannot be sent, the job logs it and moves to the next
                    // reservation without waiting for a reply.
                    if (cloud.addjournal(0, login.loginowner, "", login.loginid,
                        hts, ttvas, tvas, ttc, tickslist,"",comment,
                        updateingtvaforashow_phase==0?"réajustement modification du taux de tva, annulation opération avec ancien taux de tva":"réajustement modification du taux de tva, validation opération avec nouveau taux de tva")<0)
                    {
                        Debug.LogError("cloud.addjournal error");
                        cloud.OnError -= onaddjournaltvachangedderr;
                        cloud.OnSuccess -= onaddjournaltvachangedok;
                        updateingtvaforashow_resapos++;
                        return;
                    }
                    // Phase 0 becomes 1 and phase 2 becomes 3, and the job returns to wait for the
                    // reply.
                    updateingtvaforashow_phase++;
                    return;
                }
                // The reservation has no affected tickets, so the next frame works on the next
                // reservation.
                updateingtvaforashow_resapos++;
            }
        }
    }

    /// <summary>
    /// Result 0 confirms: the job starts from the first reservation. Otherwise the old prices are
    /// restored and the form reopens. OnShowEditOk returned before it unsubscribed, so the form's
    /// OK and cancel still lead to it.
    /// </summary>
    void updatetvayesno(int r)
    {
        dlg.OnDlgResult -= updatetvayesno;              
        if(r == 0)
        {
            updateingtvaforashow_resapos = 0;
            updateingtvaforashow = true;
        }
        else
        {
            showprops.theshow.prices = showprops.oldprices;
            showpropsobj.SetActive(true);
            reservationsobj.SetActive(false);
        }
    }

    /// <summary>
    /// The VAT check runs only when an existing show with at least one paid reservation is edited.
    /// It looks for a printed, non-refunded ticket whose tariff VAT index changed. The break leaves
    /// only the inner loop, but the result is the same. On a change it asks for confirmation and
    /// returns without saving.
    /// </summary>
    private void OnShowEditOk()
    {
        if (showprops.iscreating == false && showprops.oneormorepaydres == true)
        {      

            bool somethingchanged = false;
            string[] oldpricelist = showprops.oldprices.Split(';');
            string[] newpricelist = showprops.theshow.prices.Split(';');

            for (int i = 0; i < cloud.p_reserves.Count; i++)
            {
                string[] pritab = cloud.p_reserves[i].printed.Split(';');
                string[] reftab = cloud.p_reserves[i].refunded.Split(';');
                string[] typtab = cloud.p_reserves[i].types.Split(';');

                for (int j = 0; j < typtab.Length; j++)
                {
                    int tarif = -1;
                    if (pritab.Length > j && pritab[j] != "" && pritab[j] != "0")
                    {
                        
                        if (!int.TryParse(typtab[j], out tarif))
                        {
                            continue;
                        }

                        if (reftab.Length <= j || reftab[j] != "1")
                        {
                            if (tarif >= oldpricelist.Length || tarif >= newpricelist.Length)
                            {
                                continue;
                            }

                            string[] oldp = oldpricelist[tarif].Split(':');
                            string[] newp = newpricelist[tarif].Split(':');

                            if (oldp[3] != newp[3])
                            {
                                somethingchanged = true;
                                break;                                                          
                            }
                        }
                    }
                }
            }

            // Leaves the form callbacks subscribed; changetvaandvalidate removes them when the job
            // finishes.
            if (somethingchanged)
            {
                dlg.OnDlgResult += updatetvayesno;
                dlg.okcancelbox("Le taux de tva a été modifié pour une ou plusieurs réservations déjà payées. Souhaitez-vous valider cette modification ? Si oui, des opérations seront archivées dans les journaux pour ajuster les mouvements de tvas. Si non, les modification de taux de tva sertont annulées");
                return;
            }
        }

        showprops.OnOk -= OnShowEditOk;
        showprops.OnCancel -= OnShowEditCancel;        
        cloud.OnSuccess += editshowok;
        cloud.OnError += editshowerror;
        if (cloud.updateshow(login.loginowner,login.loginid,showprops.theshow) < 0)
        {
            cloud.OnSuccess -= editshowok;
            cloud.OnError -= editshowerror;
        }
    }

    /// <summary>
    /// A reply that parses as an integer is taken as the new show id, which is selected after the
    /// reload. When the form was opened for another scene, scene 2 is unloaded and the caller is
    /// flagged to refresh: planning gets 2 and stats gets true.
    /// </summary>
    void addshowok(String s)
    {        
        Debug.Log("addshowok:" + s);
        if(int.TryParse(s,out pleaseselectthisshowid))
        {
            refresh();
        }        
        if (pleaseremovesceneafterexitprops != -1)
        {
            if (pleaseremovesceneafterexitprops == 1)
            {
                SceneManager.UnloadSceneAsync(2);               
                mainplanning.pleaserefresh = 2;
            }
            if (pleaseremovesceneafterexitprops == 2)
            {
                mainstatsnewv2.pleaserefresh = true;
                SceneManager.UnloadSceneAsync(2);
            }
        }        
        cloud.OnSuccess -= addshowok;
        cloud.OnError -= addshowerror;
    }

    void cloneshowerror(String s)
    {
        Debug.LogError("cloneshowerror:" + s);
        cloud.OnSuccess -= cloneshowok;
        cloud.OnError -= cloneshowerror;
    }

    /// <summary>
    /// Like addshowok: an integer reply is the new show id and is selected after the reload.
    /// </summary>
    void cloneshowok(String s)
    {        
        Debug.Log("cloneshowok:" + s);
        if (int.TryParse(s, out pleaseselectthisshowid))
        {
            refresh();
        }
        cloud.OnSuccess -= cloneshowok;
        cloud.OnError -= cloneshowerror;
    }

    /// <summary>
    /// Whatever the dialog result, the add form is reopened after an error, with what was typed.
    /// </summary>
    void onaddokerror(int r)
    {
        dlg.OnDlgResult -= onaddokerror;
        showprops.OnOk += OnShowAddOk;
        showprops.OnCancel += OnShowAddCancel;
        showpropsobj.SetActive(true);
        reservationsobj.SetActive(false);
    }
    /// <summary>
    /// Opens an error box. Closing it, whatever the result, reaches onaddokerror, which reopens the
    /// add form.
    /// </summary>
    void addshowerror(String s)
    {
        Debug.LogError("addshowerror:" + s);
        dlg.OnDlgResult += onaddokerror;
        dlg.errbox("Erreur lors de la création du spectacle " + s);
        cloud.OnSuccess -= addshowok;
        cloud.OnError -= addshowerror;
    }

    /// <summary>
    /// Takes the id from the dropdown before refresh rebuilds the list, so the edited show stays
    /// selected. Scene 2 is unloaded and its caller flagged when the edit came from another scene.
    /// </summary>
    void editshowok(String s)
    {
        cloud.OnSuccess -= editshowok;
        cloud.OnError -= editshowerror;
        pleaseselectthisshowid = cloud.p_shows[ddindexs[showdd.value - 1]].id;
        refresh();
        if (pleaseremovesceneafterexitprops != -1)
        {            
            SceneManager.UnloadSceneAsync(2);           
            if (pleaseremovesceneafterexitprops == 2)
            {
                mainstatsnewv2.pleaserefresh = true;
            }
            else
            {
                mainplanning.pleaserefresh = 2;
            }
        }
    }

    /// <summary>
    /// Calls editshow, which asks for the lock again before the form reopens.
    /// </summary>
    void onokerror(int r)
    {
        dlg.OnDlgResult -= onokerror;
        editshow();
    }

    void editshowerror(String s)
    {
        dlg.OnDlgResult += onokerror;
        dlg.errbox("Erreur lors de la modification du spectacle " + s);
        cloud.OnSuccess -= editshowok;
        cloud.OnError -= editshowerror;
    }

    /// <summary>
    /// The list reloads on both success and error.
    /// </summary>
    void deleteshowok(String s)
    {
        cloud.OnSuccess -= deleteshowok;
        cloud.OnError -= deleteshowerror;
        refresh();
    }

    void deleteshowerror(String s)
    {
        cloud.OnSuccess -= deleteshowok;
        cloud.OnError -= deleteshowerror;
        refresh();
    }

    /// <summary>
    /// A cancelled clone unloads scene 2 only when the form was opened for another scene. A
    /// cancelled add never unloads it.
    /// </summary>
    private void OnShowCloneCancel()
    {        
        showprops.OnOk -= OnShowCloneOk;
        showprops.OnCancel -= OnShowCloneCancel;
        if (pleaseremovesceneafterexitprops != -1)
        {
            SceneManager.UnloadSceneAsync(2);            
        }
    }

    private void OnShowAddCancel()
    {
        showprops.OnOk -= OnShowAddOk;
        showprops.OnCancel -= OnShowAddCancel;        
    }

    private void OnShowEditCancel()
    {
        showprops.OnOk -= OnShowEditOk;
        showprops.OnCancel -= OnShowEditCancel;
        if(pleaseremovesceneafterexitprops != -1)
        {
            SceneManager.UnloadSceneAsync(2);
        }
    }

    /// <summary>
    /// Starts from an empty show. oneormorepaydres is set false, so OnShowEditOk-style VAT checks
    /// never apply here. The tva-add button is shown.
    /// </summary>
    public void addshow()
    {
        showprops.theshow = new pcloud.p_show();
        showprops.oneormorepaydres = false;
        showprops.addtvaprcbutton.SetActive(true);
        showprops.iscreating = true;
        showprops.OnOk += OnShowAddOk;
        showprops.OnCancel += OnShowAddCancel;
        showpropsobj.SetActive(true);
        reservationsobj.SetActive(false);
    }

    /// <summary>
    /// The form gets a copy of the selected show, and OK saves it as a new show.
    /// </summary>
    public void cloneshow()
    {
        showprops.theshow = (pcloud.p_show)cloud.p_shows[ddindexs[showdd.value - 1]].Clone();        
        showprops.oneormorepaydres = false;
        showprops.addtvaprcbutton.SetActive(true);
        showprops.iscreating = true;
        showprops.OnOk += OnShowCloneOk;
        showprops.OnCancel += OnShowCloneCancel;
        showpropsobj.SetActive(true);
        reservationsobj.SetActive(false);
    }

    public DatePickerSettings DPS;

    public dlgbox dlg;

    public GameObject datesselection;

    public void clone2cancel()
    {
        datesselection.SetActive(false);
    }

    /// <summary>
    /// Reply state for the multi-date clone: 0 while waiting, 1 on success, -1 on error.
    /// </summary>
    private int cloned;

    void cloneshow2ok(string s)
    {        
        cloud.OnSuccess -= cloneshow2ok;
        cloud.OnError -= cloneshow2err;
        cloned = 1;
    }
    void cloneshow2err(string s)
    {        
        cloud.OnSuccess -= cloneshow2ok;
        cloud.OnError -= cloneshow2err;
        cloned = -1;
    }
    public void clone2ok()
    {      
        StartCoroutine(clone2doit());
    }

    /// <summary>
    /// For each date selected in the picker, clones the selected show with that date's year, month
    /// and day while keeping its time. Each addshow waits for its reply before the next one starts.
    /// An error reply moves on to the next date. A request that cannot be sent stops the loop.
    /// Afterwards the panels close and the list reloads.
    /// </summary>
    IEnumerator clone2doit()
    {
        int count = DPS.Content.Selection.Count;
        waitpanel.SetActive(true);
        for (int i = 0; i < count; i++)
        {            
            pcloud.p_show ps = (pcloud.p_show)cloud.p_shows[ddindexs[showdd.value - 1]].Clone();
            ps.dt = new DateTime(DPS.Content.Selection.GetItem(i).Year, DPS.Content.Selection.GetItem(i).Month, 
                DPS.Content.Selection.GetItem(i).Day,
                ps.dt.Hour,
                ps.dt.Minute,
                ps.dt.Second);
            cloud.OnSuccess += cloneshow2ok;
            cloud.OnError += cloneshow2err;
            cloned = 0;
            if (cloud.addshow(login.loginid, ps, login.loginowner) < 0)
            {                
                cloud.OnSuccess -= cloneshow2ok;
                cloud.OnError -= cloneshow2err;
                break;                
            }
            yield return new WaitUntil(() => cloned != 0);
        }
        waitpanel.SetActive(false);
        datesselection.SetActive(false);
        refresh();
    }

    /// <summary>
    /// Clears the previous selection and opens the date panel; clone2ok and clone2cancel close it.
    /// </summary>
    public void cloneshow2()
    {
        DPS.Content.Selection.Clear();
        datesselection.SetActive(true);
    }

    public void ondeleteshow()
    {
        dlg.OnDlgResult += deleteshowdlgresult;
        dlg.okcancelbox("Voulez-vous vraiment supprimer ce spectacle ?");
    }

    /// <summary>
    /// Result 0 confirms. currentshowid is set to 0, which stops dirty polling because Update
    /// requires a value above 0.
    /// </summary>
    public void deleteshowdlgresult(int result)
    {
        dlg.OnDlgResult -= deleteshowdlgresult;
            if (result == 0)
            {
                deleteshow();
            currentshowid = 0;
        }
        
    }

    public void deleteshow()
    {
        cloud.OnSuccess += deleteshowok;
        cloud.OnError += deleteshowerror;
        if (cloud.deleteshow(login.loginid, cloud.p_shows[ddindexs[showdd.value - 1]].id, login.loginowner) < 0)
        {
            cloud.OnSuccess -= deleteshowok;
            cloud.OnError -= deleteshowerror;
        }
    }

    /// <summary>
    /// The reply is ';'-separated; with fewer than three parts nothing happens. The form opens when
    /// part 1 equals the logged-in user, part 2 is above 0, or part 0 is empty; otherwise an error
    /// box is shown. The form edits the cached show object itself, unlike add and clone.
    /// </summary>
    public void getshowlockok(string s)
    {
        cloud.OnSuccess -= getshowlockok;
        cloud.OnError -= getshowlockerr;

        string[] gs = s.Split(';');
        if(gs.Length>=3)
        {
            int flag = 0;
            int.TryParse(gs[2], out flag);
            int curuser = -1;
            int.TryParse(gs[1], out curuser);
            // oneormorepaydres is true when any reservation has a non-empty tpayd. In that case
            // the tva-add button is hidden and the VAT check in OnShowEditOk applies.
            if (curuser == login.loginid || flag > 0 || gs[0].Length==0)
            {
                showprops.oneormorepaydres = false;
                for(int i=0;i<cloud.p_reserves.Count;i++)
                {
                    if (cloud.p_reserves[i].tpayd.Length>0)
                    {
                        showprops.oneormorepaydres = true;
                        break;
                    }
                }

                showprops.iscreating = false;
                showprops.OnOk += OnShowEditOk;
                showprops.OnCancel += OnShowEditCancel;
                showprops.theshow = cloud.p_shows[ddindexs[showdd.value - 1]];
                showpropsobj.SetActive(true);
                reservationsobj.SetActive(false);

                showprops.addtvaprcbutton.SetActive(!showprops.oneormorepaydres);
            }
            else
            {
                // The user's email is looked up through getuserposfromid when part 1 is 0 or more;
                // otherwise a message without a name is shown.
                dlg.errbox((curuser >= 0)?("L'utilisateur "+ cloud.p_users[cloud.getuserposfromid(curuser)].email + " est en train de modifier les propriétés de ce spectacle. L'accès aux propriétés sera autorisé dés que ces modifications seront terminées."):("Les propriétés de ce spectacle esont en cours de modification. L'accès aux propriétés sera autorisé dés que ces modifications seront terminées."));
            }
        }
    }

    public void getshowlockerr(string s)
    {
        cloud.OnSuccess -= getshowlockok;
        cloud.OnError -= getshowlockerr;
        Debug.LogError("getshowlokerr "+s);      
    }

    /// <summary>
    /// Only requests the lock for the selected show. The form itself opens in getshowlockok.
    /// </summary>
    public void editshow()
    {
        if (showdd.value > 0)
        {
            cloud.OnSuccess += getshowlockok;
            cloud.OnError += getshowlockerr;
            if (cloud.getshowlock(cloud.p_shows[ddindexs[showdd.value - 1]].id, login.loginowner) < 0)
            {
                cloud.OnSuccess -= getshowlockok;
                cloud.OnError -= getshowlockerr;
            }
        }
    }

    /// <summary>
    /// Leaves the screen by loading the scene at build index 1.
    /// </summary>
    public void onhome()
    {        
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Shown while the VAT journal job or the multi-date clone runs.
    /// </summary>
    public GameObject waitpanel;

    /// <summary>
    /// State of the VAT journal job: the index into cloud.p_reserves, the current phase (0 to 3),
    /// and whether the job is running. updatetvayesno starts it.
    /// </summary>
    private int updateingtvaforashow_resapos = 0;
    private int updateingtvaforashow_phase = 0;
    private bool updateingtvaforashow = false;
}
