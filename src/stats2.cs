/*
 * Builds text reports in the `results` field from data fetched through the shared `cloud` object.
 * The report kind comes from the `type` dropdown, and the rows are limited by the show-name, room
 * and date filters. `refresh` only records a request; `Update` starts the `dorefresh` coroutine
 * once more than a second has passed since the last request and no refresh is running. `dorefresh`
 * fetches, one after another, the sc, room, user and show lists, each through a success/error
 * handler pair that unsubscribes itself and sets a status field. It then branches on the report
 * kind, with `showstatforthesereservesposs` computing the per-category and per-VAT-rate totals.
 * Every exit of the coroutine clears `inrefresh`, so the next request can run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class stats2 : MonoBehaviour {
    /// <summary>
    /// Output area: `dorefresh` writes progress, errors and the whole report here, sometimes
    /// replacing the text and sometimes appending to it.
    /// </summary>
    public TMP_InputField results;
    /// <summary>
    /// Case-insensitive substring filter on show names; left empty, it keeps every show.
    /// </summary>
    public InputField showfilter;
    /// <summary>
    /// Case-insensitive substring filter on the short name of each show's room; left empty, it
    /// keeps every room.
    /// </summary>
    public InputField roomfilter;
    /// <summary>
    /// Start and end bounds, parsed with the fr-FR culture; a bound left empty or unreadable
    /// becomes open (DateTime.MinValue or DateTime.MaxValue).
    /// </summary>
    public InputField startdatefilter;
    public InputField enddatefilter;
    /// <summary>
    /// Report kind read by `dorefresh`: 0 never lists anything, 1, 5 and 6 give ticket stats, 2
    /// gives payment methods, 3 gives transactions, 4 gives people per show and 7 gives daily
    /// totals.
    /// </summary>
    public TMP_Dropdown type;

    /// <summary>
    /// Debounce state: `refresh` sets the flag and stamps the time, and `Update` clears the flag
    /// once it starts a refresh.
    /// </summary>
    bool pleaserefresh;
    int pleaserefreshtime;
    /// <summary>
    /// True while the `dorefresh` coroutine runs; `Update` starts no second coroutine while it is
    /// set.
    /// </summary>
    bool inrefresh;
    
    /// <summary>
    /// Source of every list and of the OnSuccess/OnError events; each fetch subscribes one handler
    /// pair, and the pair removes itself when called.
    /// </summary>
    public pcloud cloud;

    /// <summary>
    /// Fetch status fields: 0 means waiting, 1 means the list was parsed and -1 means an error;
    /// `dorefresh` resets one to 0 before each request and then waits until it changes.
    /// </summary>
    int getshowok;
    int getresok;
    int getroomsok;
    int getpeoplesok;
    int getscok;
    int getgpmok;
    int gettok;
    
    /// <summary>
    /// Hidden at the start of every refresh.
    /// </summary>
    public GameObject suivicaisse;
    public GameObject validatecaisse;
    
    /// <summary>
    /// Restamps the request time on every call, so a burst of calls leads to a single refresh that
    /// starts just over 1000 ms after the last one.
    /// </summary>
    public void refresh()
    {
        pleaserefresh=true;
        pleaserefreshtime=Environment.TickCount;
    }

    /// <summary>
    /// Presets the date filters to today from 00:00:00 to 23:59:59, written in fr-FR format so
    /// `dorefresh` can parse them back with the same culture, then asks for a first refresh; when
    /// `startdatefilter` is unset, nothing happens.
    /// </summary>
    void Start() {
        if (startdatefilter != null)
        {
            DateTime d2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
            startdatefilter.text = d2.ToString(new CultureInfo("fr-FR"));
            d2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            enddatefilter.text = d2.ToString(new CultureInfo("fr-FR"));
            refresh();
        }
    }


    /// <summary>
    /// Removes both of its handlers before parsing, so the next request can't reach them, then
    /// parses the shows and sorts them by date; the flag is set last, so the waiting coroutine
    /// resumes only after the list is ready.
    /// </summary>
    public void ongsok(string s) {
        cloud.OnSuccess-=ongsok;
        cloud.OnError-=ongserr;
        cloud.parseshows(s);
        cloud.sortshowbydate();
        getshowok = 1;
    }

    /// <summary>
    /// Error side of the show fetch: it detaches the same pair and sets -1, which makes `dorefresh`
    /// print an error and stop.
    /// </summary>
    public void ongserr(string s) {
        Debug.LogError("ongserr:"+s);
        cloud.OnSuccess-=ongsok;
        cloud.OnError-=ongserr;
        getshowok = -1;
    }

    /// <summary>
    /// Fills the reservation list that every report except 3 (and 0, which stops earlier) reads
    /// through `cloud.p_reserves`.
    /// </summary>
    public void ongrok(string s) {
        cloud.OnSuccess-=ongrok;
        cloud.OnError-=ongrerr;
        cloud.parsereserves(s);
        getresok = 1;
    }

    public void ongrerr(string s) {
        Debug.LogError("ongrerr: "+s);
        cloud.OnSuccess-=ongrok;
        cloud.OnError-=ongrerr;
        getresok = -1;
    }

    /// <summary>
    /// Parses the rooms that the room filter and `fullshowname` look up by position.
    /// </summary>
    public void ongrook(string s) {
        cloud.OnSuccess-=ongrook;
        cloud.OnError-=ongroerr;
        cloud.parserooms(s);
        getroomsok = 1;
    }

    public void ongroerr(string s) {
        Debug.LogError("ongroerr:"+s);
        cloud.OnSuccess-=ongrook;
        cloud.OnError-=ongroerr;
        getroomsok = -1;
    }

    public void ongscok(string s) {
        cloud.OnSuccess-=ongscok;
        cloud.OnError-=ongscerr;
        cloud.parsesc(s);
        getscok = 1;
    }

    public void ongscerr(string s) {
        Debug.LogError("ongscerr:"+s);
        cloud.OnSuccess-=ongscok;
        cloud.OnError-=ongscerr;
        getscok = -1;
    }

    /// <summary>
    /// Parses the payment methods used only by report 2; unlike most handlers, it parses before
    /// unsubscribing.
    /// </summary>
    public void ongpmok(string s) {
        cloud.parsepms(s);
        cloud.OnSuccess-=ongpmok;
        cloud.OnError-=ongpmerr;
        getgpmok = 1;
    }

    public void ongpmerr(string s) {
        Debug.LogError("ongpmerr:"+s);
        cloud.OnSuccess-=ongpmok;
        cloud.OnError-=ongpmerr;
        getgpmok = -1;
    }

    /// <summary>
    /// Parses the user list that report 4 resolves people ids against.
    /// </summary>
    public void ongpok(string s) {
        cloud.parseusers(s);
        cloud.OnSuccess-=ongpok;
        cloud.OnError-=ongperr;
        getpeoplesok=1;
    }

    public void ongperr(string s) {
        Debug.LogError("ongperr:"+s);
        cloud.OnSuccess-=ongpok;
        cloud.OnError-=ongperr;
        getpeoplesok=-1;
    }

    /// <summary>
    /// Parses the transaction journal that only report 3 lists.
    /// </summary>
    public void ongtook(string s) {
        cloud.OnSuccess-=ongtook;
        cloud.OnError-=ongtoerr;
        cloud.parsejournaux(s);
        gettok=1;
    }

    public void ongtoerr(string s) {
        Debug.LogError("ongtoerr:"+s);
        cloud.OnSuccess -= ongtook;
        cloud.OnError   -= ongtoerr;
        gettok = -1;
    }

    /// <summary>
    /// Runs as a coroutine started from `Update`. It chains the fetches so that each one waits for
    /// the one before it, and it stops at the first failure with an error message in `results`.
    /// </summary>
    IEnumerator dorefresh() {
        suivicaisse.SetActive(false);
        validatecaisse.SetActive(false);
        // An empty or unparseable start date leaves DateTime.MinValue, so nothing is excluded on
        // that side; the end date works the same way with DateTime.MaxValue.
        DateTime startdate=DateTime.MinValue;
        if (startdatefilter.text.Length!=0) {
            try {
                startdate=DateTime.Parse(startdatefilter.text, new CultureInfo("fr-FR"));
            } catch (Exception) {
            }
        }
        DateTime enddate=DateTime.MaxValue;
        if (enddatefilter.text.Length!=0) {
            try {
                enddate=DateTime.Parse(enddatefilter.text, new CultureInfo("fr-FR"));
            } catch (Exception) {
            }
        }
        
        // This replaces any previous report; later lines are appended after it unless a branch
        // overwrites the whole text.
        results.text="En cours...";
        // The handlers are attached before the request is sent, so an answer that arrives at once
        // is still caught.
        cloud.OnSuccess += ongscok;
        cloud.OnError += ongscerr;
        getscok = 0;
        // WaitUntil runs the predicate every frame, so the request is sent again each frame until
        // `getsc` returns a non-negative value; the next wait then lasts until a handler sets the
        // status.
        yield return new WaitUntil(() => cloud.getsc(login.loginowner)>=0);
        yield return new WaitUntil(() => getscok!=0);
        if (getscok<0) {
            results.text="Erreur à la récupération de la liste de suivi caisse";
            Debug.LogError("Erreur à la récupération de la liste de suivi caisse");
            inrefresh=false;
            yield break;
        }
        cloud.OnSuccess += ongrook;
        cloud.OnError += ongroerr;
        getroomsok = 0;
        yield return new WaitUntil(() => cloud.getrooms(login.loginowner, true)>=0);
        yield return new WaitUntil(() => getroomsok!=0);
        if (getroomsok<0) {
            results.text="Erreur à la récupération de la liste des salles";
            Debug.LogError("Erreur à la récupération de la liste des salles");
            inrefresh=false;
            yield break;
        }
        cloud.OnSuccess += ongpok;
        cloud.OnError += ongperr;
        getpeoplesok = 0;
        yield return new WaitUntil(() => cloud.getusers(login.loginowner)>=0);
        yield return new WaitUntil(() => getpeoplesok!=0);
        if (getpeoplesok<0) {
            results.text="Erreur à la récupération de la liste des équipiers";
            Debug.LogError("Erreur à la récupération de la liste des équipiers");
            inrefresh=false;
            yield break;
        }
        cloud.OnSuccess += ongsok;
        cloud.OnError += ongserr;
        getshowok = 0;
        yield return new WaitUntil(() => cloud.getshows(login.loginowner, true)>=0);
        yield return new WaitUntil(() => getshowok!=0);
        if (getshowok<0) {
            results.text="Erreur à la récupération de la liste des spectacles";
            Debug.LogError("Erreur à la récupération de la liste des spectacles");
            inrefresh=false;
            yield break;
        }
        // Report 3 lists every journal entry whose timestamp lies within the inclusive date range;
        // the show and room filters are not applied.
        if (type.value==3) {
            cloud.OnSuccess += ongtook;
            cloud.OnError += ongtoerr;
            gettok = 0;
            yield return new WaitUntil(() => cloud.gettransactions(login.loginowner, true)>=0);
            yield return new WaitUntil(() => gettok!=0);
            if (gettok<0) {
                results.text="<color=#ff0000ff>Erreur à la récupération de la liste des transactions</color>";
                Debug.LogError("Erreur à la récupération de la liste des transactions");
                results.text+="\n<color=#ff0000ff>Terminé avec erreur</color>";
                inrefresh=false;
                yield break;
            }
            int i;
            for (i=0; i<cloud.p_journaux.Count; i++) {
                if (cloud.p_journaux[i].timestamp<startdate || cloud.p_journaux[i].timestamp>enddate) {
                    continue;
                }
                results.text+="\n"+"id="+cloud.p_journaux[i].id+" date&heure="+cloud.p_journaux[i].timestamp.ToString(new CultureInfo("fr-FR"))+" ht="+cloud.p_journaux[i].ht+" %tva="+cloud.p_journaux[i].ttva+" tva="+cloud.p_journaux[i].tva+" ttc="+cloud.p_journaux[i].ttc+" paiement="+cloud.p_journaux[i].mp+" spectacle="+cloud.p_journaux[i].spectacle+" raison="+cloud.p_journaux[i].reason;
            }
            inrefresh=false;
            yield break;
        }

        // Shared by report 7 and the other reports: `_showids` and `showposs` hold the ids and
        // list positions of the filtered shows, and `showids` builds a clause such as "showid IN
        // (12,15)" for shows 12 and 15, which is passed to `getreserves2`.
        List<int> _showids=new List<int>();
        string showids="";
        List<int> showposs = new List<int>(); ;
        double bigtotalafacturer = 0d;
        double bigtotalht = 0d;
        double bigtotalttc = 0d;
        double bigtotaltva = 0d;
        int bigtotalnbplaces = 0;
        // Parallel lists: the VAT rate at an index in `_bigtotalttva` has its summed VAT amount at
        // the same index in `_bigtotaltva`.
        List<double> _bigtotalttva = new List<double>();
        List<double> _bigtotaltva = new List<double>();

        if (type.value==7) {
            // Days are counted from the start date at midnight. With an open bound (a date left
            // empty or unreadable) the day loop would run for ages, so this report needs both dates.
            if (startdate==DateTime.MinValue || enddate==DateTime.MaxValue) {
                results.text+="\n<color=#ff0000ff>Dates de début et de fin requises</color>";
                inrefresh=false;
                yield break;
            }
            // Each day is the span from midnight to 23:59:59, and both bounds move forward by 24 h
            // per turn; with a start at 10:00 on day 0 and an end at midnight of day 2, days 0 and
            // 1 are reported.
            DateTime countdate=new DateTime(startdate.Year,startdate.Month,startdate.Day,0,0,0);
            DateTime countdate2=new DateTime(startdate.Year,startdate.Month,startdate.Day,23,59,59);
            showids="";
            // Report 7 does not filter shows by date; the day window below selects reservations by
            // their own date instead.
            for (int i=0;  i< cloud.p_shows.Count; i++) {
                if (showfilter.text.Length>0 && cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase)<0) {
                    continue;
                }
                if (roomfilter.text.Length > 0 &&
                    cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase)<0) {
                    continue;
                }
                _showids.Add(cloud.p_shows[i].id);
                showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));
                if (showids.Length==0) {
                    showids="showid IN (";
                } else {
                    showids+=",";
                }
                showids+=cloud.p_shows[i].id;
            }
            if (_showids.Count==0) {
                results.text+="\nAucun résultat!";
                inrefresh=false;
                yield break;
            }
            showids+=")";
            cloud.OnSuccess+=ongrok;
            cloud.OnError+=ongrerr;
            getresok=0;
            // One request fetches the reservations of every selected show at once, using the
            // clause built above.
            yield return new WaitUntil(() => cloud.getreserves2(showids, login.loginowner, true)>=0);
            yield return new WaitUntil(() => getresok!=0);
            if (getresok<0) {
                results.text="Erreur à la récupération de la liste des réservations";
                Debug.LogError("Erreur à la récupération de la liste des réservations");
            } else {
                while (countdate<enddate) {	
                    int i;
                    int nb=0;
                    double totalamount=0d;
                    List<int> reserveposs=new List<int>();
                    List<uint> totalnbs=new List<uint>();
                    List<double> totalamounts=new List<double>();
                    // The category slots add up each index over the filtered shows, so they are
                    // sized by the show with the most categories. Only totalnbs[0] is read below,
                    // so only the first category's count reaches the day total.
                    string[] catandcaps=new string[0];
                    for (i=0; i<showposs.Count; i++) {
                        string[] caps=reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id).Split(';');
                        if (caps.Length>catandcaps.Length) {
                            catandcaps=caps;
                        }
                    }
                    for (i=0; i<catandcaps.Length; i++) {
                        totalamounts.Add(0d);
                        totalnbs.Add(0u);
                    }
                    for (i=0; i<cloud.p_reserves.Count; i++) {
                        // The day match is inclusive at both ends and takes the reservations of
                        // every selected show.
                        if (cloud.p_reserves[i].date>=countdate && cloud.p_reserves[i].date<=countdate2) {
                            reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[i].id));
                        }
                    }
                    double totalht=0d;
                    double totaltva=0d;
                    double totalttc=0d;
                    double afacturerpartage50=0d;
                    List<double> _bigtotalttva1=new List<double>();
                    List<double> bigtotalttva1=new List<double>();
                    // On a day without reservations, the call is skipped and `totalttc` stays at
                    // the 0 set just above.
                    if (reserveposs.Count>0) {
                        showstatforthesereservesposs(ref _bigtotalttva1, ref bigtotalttva1, out totaltva, out totalttc, out afacturerpartage50, out totalht, reserveposs, ref totalnbs, ref totalamounts, catandcaps);
                    }
                    totalamount+=totalttc;
                    nb+=(int)totalnbs[0];
                    bigtotalttc+=totalamount;
                    bigtotalnbplaces+=nb;
                    // Uses the current culture's long date pattern, not fr-FR.
                    results.text+="\n<color=black>"+countdate.ToString("D");
                    results.text+=" Montant TTC="+totalamount+", Nb places="+nb;
                    results.text+="</color>";
                    countdate+=new TimeSpan(24,0,0);
                    countdate2+=new TimeSpan(24,0,0);
                }
                results.text+="\n<color=blue>Total: ";
                results.text+=" Montant TTC="+bigtotalttc+", Nb places="+bigtotalnbplaces;
                results.text+="</color>";
            }
            inrefresh=false;
            yield break;
        }

        // Report 7 has already returned, so this loop selects shows for all remaining kinds; only
        // the kinds listed on the next line drop shows whose date falls outside the inclusive
        // range.
        for (int i=0; i<cloud.p_shows.Count; i++) {
            if (type.value==0 || type.value==1 || type.value==2 || type.value==4 || type.value==5 || type.value==6) {
                if (cloud.p_shows[i].dt<startdate || cloud.p_shows[i].dt>enddate) {
                    continue;
                }
            }
            if (showfilter.text.Length>0 && cloud.p_shows[i].showname.IndexOf(showfilter.text, StringComparison.OrdinalIgnoreCase)<0) {
                continue;
            }
            if (roomfilter.text.Length > 0 &&
                cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[i].room)].shortname.IndexOf(roomfilter.text, StringComparison.OrdinalIgnoreCase) < 0) {
                continue;
            }
            
            _showids.Add(cloud.p_shows[i].id);
            showposs.Add(cloud.getshowposfromid(cloud.p_shows[i].id));
            if (showids.Length==0) {
                showids="showid IN (";
            } else {
                showids+=",";
            }
            showids+=cloud.p_shows[i].id;
        }
        // Report 0 always stops here with "Aucun résultat!", whatever the filters matched.
        if (type.value==0 || _showids.Count==0) {
            results.text+="\nAucun résultat!";
            inrefresh=false;
            yield break;
        }
        showids+=")";
        cloud.OnSuccess+=ongrok;
        cloud.OnError+=ongrerr;
        getresok=0;
        yield return new WaitUntil(() => cloud.getreserves2(showids, login.loginowner, true)>=0);
        yield return new WaitUntil(() => getresok!=0);
        if (getresok<0) {
            results.text="Erreur à la récupération de la liste des réservations";
            Debug.LogError("Erreur à la récupération de la liste des réservations");
        } else {
            int _i;
            // Report 4 works in two passes over the `peoples` strings of the selected shows.
            // Entries are separated by ';' and fields by ':', and an entry needs at least five
            // fields. The first pass collects distinct known user ids whose field 1 is type 0, 1,
            // 2 or 4.
            if (type.value==4) {
                List<int> _auteurids=new List<int>();

                for (_i=0; _i<showposs.Count; _i++) {
                    int showpos=showposs[_i];
                    if (cloud.p_shows[showpos].peoples.Length==0) {
                        continue;
                    }
                    string[] _peoples = cloud.p_shows[showpos].peoples.Split(';');
                    for (int j=0; j<_peoples.Length; j++) {
                        string[] _people=_peoples[j].Split(':');
                        if (_people.Length<5) {
                            continue;
                        }
                        int _id;
                        if (!int.TryParse(_people[0],out _id)) {
                            continue;
                        }
                        int _pos=cloud.getuserposfromid(_id);
                        if (_pos<0 || _pos>=cloud.p_users.Count) {
                            continue;
                        }
                        int _type;
                        if (!int.TryParse(_people[1], out _type)) {
                            continue;
                        }
                        if (_type!=0 && _type!=1 && _type!=2 && _type!=4) {
                            continue;
                        }
                        if (!_auteurids.Contains(_id)) {
                            _auteurids.Add(_id);
                        }
                    }
                }
                // For each collected user, the second pass prints every show that names them. The
                // show line is printed before the user position and type are checked, so an entry
                // with another type still shows the show with no detail. For example, the entry
                // "7:1:150:a:b" prints "Forfait 150€" for user 7.
                for (int _a=0; _a<_auteurids.Count; _a++) {
                    int pos=cloud.getuserposfromid(_auteurids[_a]);
                    results.text=results.text+"\n\n<color=black>"+(_a+1)+" "+cloud.p_users[pos].firstname+" "+cloud.p_users[pos].lastname+"</color>";
                    for (_i=0; _i<showposs.Count; _i++) {
                        int showpos=showposs[_i];
                        if (cloud.p_shows[showpos].peoples.Length==0) {
                            continue;
                        }
                        string[] _peoples = cloud.p_shows[showpos].peoples.Split(';');
                        for (int j=0; j<_peoples.Length; j++) {
                            string[] _people=_peoples[j].Split(':');
                            if (_people.Length<5) {
                                continue;
                            }
                            int _id;
                            if (!int.TryParse(_people[0],out _id)) {
                                continue;
                            }
                            if (_id!=_auteurids[_a]) {
                                continue;
                            }
                            results.text=results.text+"\n<color=blue>"+cloud.p_shows[showpos].showname+" "+cloud.p_shows[showpos].dt.ToString(new CultureInfo("FR-fr"))+"</color>";
                            int pos2=cloud.getuserposfromid(_id);
                            if (pos2<0 || pos2>=cloud.p_users.Count) {
                                continue;
                            }
                            // This local shadows the `type` dropdown field until the end of the
                            // enclosing block.
                            int type;
                            if (!int.TryParse(_people[1], out type)) {
                                continue;
                            }
                            if (type==0) {
                                results.text=results.text+"\n<color=purple>"+"%("+_people[2]+")</color>";
                            }
                            if (type==1) {
                                results.text=results.text+"\n<color=purple>"+"Forfait "+_people[2]+"€</color>";
                            }
                            if (type==2) {
                                results.text=results.text+"\n<color=purple>"+"Cachet "+_people[2]+"€</color>";
                            }
                            if (type==4) {
                                results.text=results.text+"\n<color=purple>"+"Groupé avec cachet précédent "+_people[2]+"€</color>";
                            }
                        }
                    }    
                }
            }

            // Report 2 sums the amounts paid per payment method, both for each show and for all
            // shows together.
            if (type.value==2) {
                getgpmok = 0;
                // Here the getter is called before the handlers are attached, unlike the other
                // fetches.
                yield return new WaitUntil(() => cloud.getpms(login.loginowner)>=0);
                cloud.OnSuccess+=ongpmok;
                cloud.OnError+=ongpmerr;
                yield return new WaitUntil(() => getgpmok!=0);
                if (getgpmok<0) {
                    Debug.LogError("Erreur à la récupération de la liste des méthodes de paiement");
                } else {
                    // Indexed like `cloud.p_pms`, these totals across all shows are printed only
                    // when more than one show was selected.
                    double[] totalamounts = new double[cloud.p_pms.Count];
                    double totalamount = 0d;
                    // Overwrites the text, dropping "En cours..." and anything printed before.
                    results.text = showposs.Count + " spectacle(s)\n";
                    for (int i=0; i<showposs.Count; i++) {
                        results.text = results.text + "\n\n<color=black>" + (i+1) + " " + fullshowname(showposs[i]) + "</color>";
                        int j;
                        List<int> reserveposs = new List<int>();
                        List<uint> totalnbs = new List<uint>();
                        List<double> totalamounts2 = new List<double>();
                        string caps = reservelist.getcapacity(cloud, cloud.p_shows[showposs[i]].id);
                        string[] catandcaps = caps.Split(';');
                        // A show with an empty capacity string is skipped and gets no total line.
                        if (caps.Length==0) {
                            continue;
                        }
                        double[] amounts = new double[cloud.p_pms.Count];
                        for (j=0; j<catandcaps.Length; j++) {
                            totalamounts2.Add(0d);
                            totalnbs.Add(0u);
                        }
                        for (j=0; j<cloud.p_reserves.Count; j++) {
                            if (cloud.p_shows[showposs[i]].id!=cloud.p_reserves[j].showid) {
                                continue;
                            }
                            reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[j].id));
                        }
                        double totalamount2 = 0d;
                        for (j=0; j<reserveposs.Count; j++) {
                            // `tpayd` holds ';'-separated payments whose fields are split by '$',
                            // with at least four fields each. Field 0 is the amount, where a comma
                            // is read as the decimal point, and field 1 is the method id. For
                            // example, "12,50$3$x$y" adds 12.5 to method 3, while an amount that
                            // fails to parse adds 0.
                            string[] __typex = cloud.p_reserves[reserveposs[j]].tpayd.Split(';');
                            for (int k=0; k<__typex.Length; k++) {
                                string[] tp=__typex[k].Split('$');
                                if (tp.Length<4) {
                                    continue;
                                }
                                double a=0;
                                double.TryParse(tp[0].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out a);
                                int n=-1;
                                int.TryParse(tp[1], out n);
                                int l;
                                for (l=0; l<cloud.p_pms.Count; l++) {
                                    if (n==cloud.p_pms[l].id) {
                                        break;
                                    }
                                }
                                // Reached when no method has the id; the payment is logged and
                                // left out of every total.
                                if (l==cloud.p_pms.Count) {
                                    Debug.LogError("Identifiant de méthode de paiement introuvable");
                                    continue;
                                }
                                amounts[l]=amounts[l]+a;
                                totalamount2+=a;
                                totalamounts[l]=totalamounts[l]+a;
                                totalamount+=a;
                            }
                        }
                        // Methods with a fixed value 0 print their amount only. Otherwise, an
                        // amount that is an exact multiple prints "3x10.00=30.00€" for 30 at a
                        // fixed value of 10, and any other amount, such as 25, is flagged in red.
                        for (j=0; j<cloud.p_pms.Count; j++) {
                            if (amounts[j]!=0d) {
                                if (cloud.p_pms[j].fixedvalue==0) {
                                    results.text=results.text+"\r\n"+cloud.p_pms[j].title+" "+amounts[j].ToString("0.00€");
                                } else if ((int)(amounts[j]/cloud.p_pms[j].fixedvalue)==(amounts[j]/cloud.p_pms[j].fixedvalue)) {
                                    results.text = results.text + "\r\n" + cloud.p_pms[j].title + " " + ((int)(amounts[j] / cloud.p_pms[j].fixedvalue)) + "x" + cloud.p_pms[j].fixedvalue.ToString("0.00") + "=" + amounts[j].ToString("0.00€");
                                } else {
                                    results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                    results.text = results.text + "\r\n" + cloud.p_pms[j].title + " " + amounts[j].ToString("0.00€") + "</color>";
                                }
                            }
                        }
                        results.text = results.text + "\n\r*** Total: " + totalamount2.ToString("0.00€");
                    }
                    if (showposs.Count>1) {
                        results.text+="\n\nTotaux pour l'ensemble des spectacles sélectionnés";
                        for (int j=0; j<cloud.p_pms.Count; j++) {
                            if (totalamounts[j]!=0d) {
                                if (cloud.p_pms[j].fixedvalue==0) {
                                    results.text=results.text+"\r\n"+cloud.p_pms[j].title+" "+totalamounts[j].ToString("0.00€");
                                } else if ((int)(totalamounts[j]/cloud.p_pms[j].fixedvalue)==(totalamounts[j]/cloud.p_pms[j].fixedvalue)) {
                                    results.text = results.text + "\r\n" + cloud.p_pms[j].title + " " + ((int)(totalamounts[j] / cloud.p_pms[j].fixedvalue)) + "x" + cloud.p_pms[j].fixedvalue.ToString("0.00") + "=" + totalamounts[j].ToString("0.00€");
                                } else {
                                    results.text += "\n\n<color=red>montant anormal pour ce moyen de paiement";
                                    results.text = results.text + "\r\n" + cloud.p_pms[j].title + " " + totalamounts[j].ToString("0.00€") + "</color>";
                                }
                            }
                        }
                        results.text=results.text+"\n\r*** Total: "+totalamount.ToString("0.00€");
                    }
                }
            }

            // Reports 1, 5 and 6 print the ticket stats of each selected show; 5 and 6 also pass
            // `onlyplace`, which adds the author-rights and 50% share lines.
            if (type.value==1 || type.value==5 || type.value==6) {
                results.text = showposs.Count + " spectacle(s)\n";
                for (_i=0; _i<showposs.Count; _i++) {
                    results.text = results.text + "\n<color=black>" + (_i + 1) + " " + fullshowname(showposs[_i]) + "</color>\n";
                    int j;
                    List<int> reserveposs = new List<int>();
                    List<uint> totalnbs = new List<uint>();
                    List<double> totalamounts = new List<double>();
                    // The capacity string lists the show's categories separated by ';'; its
                    // entries size the per-category totals, and `showstatforthesereservesposs`
                    // prints field 0 of each entry as the category name.
                    string caps = reservelist.getcapacity(cloud, cloud.p_shows[showposs[_i]].id);
                    string[] catandcaps = caps.Split(';');
                    if (caps.Length==0) {
                        continue;
                    }
                    for (j=0; j<catandcaps.Length; j++) {
                        totalamounts.Add(0d);
                        totalnbs.Add(0u);
                    }
                    for (j=0; j<cloud.p_reserves.Count; j++) {
                        if (cloud.p_shows[showposs[_i]].id!=cloud.p_reserves[j].showid) {
                            continue;
                        }
                        reserveposs.Add(cloud.getreserveposfromid(cloud.p_reserves[j].id));
                    }

                    double totalht=0d;
                    double totaltva=0d;
                    double totalttc=0d;
                    double afacturerpartage50=0d;
                    List<double> _bigtotalttva1=new List<double>();
                    List<double> bigtotalttva1=new List<double>();
                    
                    // Passes the show's `dauteur` as the author-rights percentage and its `frais`
                    // as the fees added to the share.
                    results.text=results.text+showstatforthesereservesposs(ref _bigtotalttva1, ref bigtotalttva1, out totaltva, out totalttc, out afacturerpartage50, out totalht, reserveposs, ref totalnbs, ref totalamounts, catandcaps, false, cloud.p_shows[showposs[_i]].dauteur, 0, type.value==5 || type.value==6, cloud.p_shows[showposs[_i]].frais);
                    // Merges this show's per-rate VAT into the grand totals, matching rates by
                    // exact equality. For example, a first show with rates [5.5] and VAT [10],
                    // then a second show with [5.5, 20] and [4, 6], give [5.5, 20] and [14, 6].
                    for (int i=0; i<_bigtotalttva1.Count; i++) {
                        int k=_bigtotalttva.IndexOf(_bigtotalttva1[i]);
                        if (k<0) {
                            _bigtotalttva.Add(_bigtotalttva1[i]);
                            _bigtotaltva.Add(bigtotalttva1[i]);
                        } else {
                            _bigtotaltva[k]+= bigtotalttva1[i];
                        }
                    }
                    bigtotaltva+=totaltva;
                    bigtotalafacturer+=afacturerpartage50;
                    bigtotalht+=totalht;
                    bigtotalttc+=totalttc;
                    // Only the first category's count reaches the place total used by the averages
                    // below.
                    bigtotalnbplaces+=(int)totalnbs[0];
                }
            }

            // Only reports 5 and 6 can make this positive, since the share is computed only when
            // `onlyplace` is set.
            if (bigtotalafacturer > 0) {
                results.text=results.text+"\n<color=black>Total global à facturer HT: "+(bigtotalafacturer).ToString("0.00")+"€</color>";
            }
            if (type.value != 5) {
                if (bigtotalht > 0) {
                    if (showposs.Count > 0) {
                        // Integer division: 25 places over 2 shows prints 12; the show count
                        // includes shows skipped for an empty capacity string.
                        results.text=results.text+"\n<color=black>Moyenne nombre de places par spectacle: "+(bigtotalnbplaces/showposs.Count)+"</color>";
                    }
                }

                if (bigtotalht > 0) {
                    results.text=results.text+"\n<color=black>Total global HT: "+(bigtotalht).ToString("0.00")+"€</color>";
                    // Divides by the place total of first categories only, while the HT total
                    // covers every category.
                    results.text=results.text+"\n<color=black>Moyenne prix des places HT: "+(bigtotalht/bigtotalnbplaces).ToString("0.00")+"€</color>";
                    results.text=results.text+"\n<color=black>Moyenne ca HT par spectacle: "+(bigtotalht/showposs.Count).ToString("0.00")+"€</color>";
                }
                if (bigtotalttc > 0) {
                    results.text=results.text+"\n<color=black>Total global TTC: "+(bigtotalttc).ToString("0.00")+"€</color>";
                    results.text=results.text+"\n<color=black>Moyenne prix des places TTC: "+(bigtotalttc/bigtotalnbplaces).ToString("0.00")+"€</color>";
                    results.text=results.text+"\n<color=black>Moyenne ca TTC par spectacle: "+(bigtotalttc/showposs.Count).ToString("0.00")+"€</color>";
                }
                if (bigtotaltva > 0) {
                    results.text=results.text+"\n<color=black>Total global TVA : "+bigtotaltva.ToString("0.00")+"€</color>";
                }
                if (_bigtotalttva.Count>0) {
                    for (int i=0; i<_bigtotalttva.Count; i++) {
                        results.text=results.text+"\nTotal global tva à "+_bigtotalttva[i].ToString("0.00")+"% "+_bigtotaltva[i].ToString("0.00")+"€";
                    }
                }
            }
            // Appended for reports 1, 2, 4, 5 and 6 when the reservations were fetched.
            results.text+="\nFait!";
        }
        inrefresh=false;
    }

    /// <summary>
    /// Builds the ticket-stats text for a set of reservation positions. It adds each category's
    /// count and TTC into the caller's `totalnbs` and `totalamounts`, whose indexes follow the
    /// show's categories. It appends any new VAT rate and its VAT amount to `_ttva` and `tva`. It
    /// returns the HT, TTC and VAT totals through the out parameters, and with `onlyplace` set,
    /// also the 50% share. Setting `nortf` leaves out the color tags; `prcdu` is not read.
    /// </summary>
    public string showstatforthesereservesposs(ref List<double> _ttva, ref List<double> tva, out double totaltva, out double totalttc, out double afacturerpartage50, out double totalht, List<int> reserveposs, ref List<uint> totalnbs, ref List<double> totalamounts, string[] catandcaps, bool nortf = false, double droits = 0, double prcdu = 0, bool onlyplace = false, double frais = 0) { 
        string text="";
        int i;
        List<string> _cats1=new List<string>();
        List<double> _amounts1=new List<double>();
        List<uint> _n1=new List<uint>();
        List<double> _tvas1=new List<double>();
        bool somenotrptcommited=false;
        for (i=0; i<reserveposs.Count; i++) {
            List<uint> totalnbs2=new List<uint>();
            List<double> totalamounts2=new List<double>();
            List<double> ttcs2=new List<double>();
            List<uint> totaltxn=new List<uint>();
            int reservepos=reserveposs[i];
            // Positions past the end of the reservation list are skipped.
            if (reservepos>=cloud.p_reserves.Count) {
                continue;
            }
            int showpos=cloud.getshowposfromid(cloud.p_reserves[reservepos].showid);
            string[] prices= cloud.p_shows[showpos].prices.Split(';');
            string[] tvas= cloud.p_shows[showpos].tva.Split(';');
            // The two `toplacestr` calls differ only in three flags. The first fills the
            // per-category counts, the TTC values and the per-price counts (`totaltxn`). The
            // second serves only through its returned text.
            reservelist.toplacestr(cloud, cloud.p_reserves[reservepos].showid, cloud.p_reserves[reservepos].types, ref totalnbs2, ref totalamounts2, ref ttcs2, ref totaltxn, cloud.p_reserves[reservepos].printed, cloud.p_reserves[reservepos].refunded, true, true, false, onlyplace);
            List<uint> total2=new List<uint>();
            List<double> total2amounts=new List<double>();
            List<double> ttcs3=new List<double>();
            List<uint> totaltx2=new List<uint>();
            string nonemis = reservelist.toplacestr(cloud, cloud.p_reserves[reservepos].showid, cloud.p_reserves[reservepos].types, ref total2, ref total2amounts, ref ttcs3, ref totaltx2, cloud.p_reserves[reservepos].printed, cloud.p_reserves[reservepos].refunded, true, false, true, onlyplace);
            // The loop is bounded by what toplacestr returned, so each caller sizes its lists for
            // at least the categories toplacestr gives for the show.
            for (int k=0; k<totalnbs2.Count; k++) {
                totalamounts[k] += ttcs2[k];
                totalnbs[k] += totalnbs2[k];
            }

            // Any reservation for which the second call returns text sets the note about refunded
            // tickets printed below.
            if (nonemis.Length>0) {
                somenotrptcommited=true;
            }
            // Groups ticket counts by category name, price and VAT rate. Fields 0, 1 and 3 of each
            // ':'-separated price entry give the name, the price (a comma is read as the decimal
            // point) and an index into the show's `tva` list. With "Plein:15,00:x:1" and tva
            // "0;5.5", that gives Plein at 15 and 5.5%. Entries whose price, index or rate fails
            // to parse are not counted.
            for (int j=0; j<totaltxn.Count; j++) {
                if (totaltxn[j]==0) {
                    continue;
                }
                int k;
                string price=prices[j].Split(':')[0];
                string tvaindexstr = prices[j].Split(':')[3];
                int tvaindex=-1;
                double price2 = 0;
                if (int.TryParse(tvaindexstr,out tvaindex) && tvaindex>=0 && tvaindex<tvas.Length && double.TryParse(prices[j].Split(':')[1].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out price2)) {
                    double tvax = 0;
                    if (double.TryParse(tvas[tvaindex].Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out tvax)) {
                        for (k=0; k<_cats1.Count; k++) {
                            if (_cats1[k] == price && _amounts1[k] == price2 && _tvas1[k] == tvax) {
                                break;
                            }
                        }
                        if (k==_cats1.Count) {
                            _cats1.Add(price);
                            _amounts1.Add(price2);
                            _n1.Add(0);
                            _tvas1.Add(tvax);
                        }
                        _n1[k]+=totaltxn[j];
                    }
                }
            }
        }
        if (somenotrptcommited) {
            if (!nortf) {
                text+="<color=red>";
            }
            text+= "\r\nRemarque : des remboursements existent, les tickets remboursés ne sont pas comptabilisés dans les informations ci-dessous";
            if (!nortf) {
                text+="</color>";
            }
        }

        if (!nortf) {
            text+="<color=#008000ff>";
        }
        
        List<double> _tvas2=new List<double>();
        List<double> _totaltvas2=new List<double>();
        List<double> _totalttcs2=new List<double>();
        
        // Collects the distinct VAT rates in the order they are first met.
        for (i=0; i<_cats1.Count; i++) {
            if (_tvas2.Contains(_tvas1[i])) {
                continue;
            }
            _tvas2.Add(_tvas1[i]);
            _totaltvas2.Add(0);
            _totalttcs2.Add(0);
        }
        // Prints each group and adds price times count to its rate's TTC; 3 tickets at 15 and 5.5%
        // add 45.
        for (i=0; i<_cats1.Count; i++) {
            if (_n1[i]>0) {
                text+="\n"+_n1[i]+" Ticket(s) "+_cats1[i]+" "+_amounts1[i]+"€ Tva "+_tvas1[i]+"%";
                for (int j=0; j<_tvas2.Count; j++) {
                    if (_tvas2[j]==_tvas1[i]) {
                        _totalttcs2[j]+=_amounts1[i]*_n1[i];
                    }
                }
            }
        }
        // Takes VAT out of TTC: 45 / 1.055 gives 42.65 HT and 2.35 VAT.
        for (i=0; i<_tvas2.Count; i++) {
            double _htx=_totalttcs2[i]/(1+_tvas2[i]/100);
            _totaltvas2[i]=_totalttcs2[i]-_htx;
        }
        if (!nortf) {
            text+="</color>";
            text+="<color=purple>";
        }
        // Reads the caller's accumulated lists, so when they are shared across calls, the figures
        // printed are running totals, not just this call's.
        for (i=0; i<totalnbs.Count; i++) {
            if (totalnbs[i]>0) {
                string[] h = catandcaps[i].Split(':');
                text+="\n"+totalnbs[i]+" "+h[0]+" "+totalamounts[i].ToString("0.00")+"€ Moyenne prix:"+(totalamounts[i]/totalnbs[i]).ToString("0.00")+"€";
            }
        }
        if (!nortf) {
            text+="</color>";
            text+="<color=#808000ff>";
        }
        double tva3=0;
        double totaltvax=0;
        double totaltva2=0;
        // Only rates with positive VAT are printed and summed, so tickets at a 0% rate are left
        // out of the HT, TTC and VAT totals and of the caller's rate lists.
        for (i=0; i<_tvas2.Count; i++) {
            if (_totaltvas2[i]>0) {
                tva3+=_totalttcs2[i];
                double htx=_totalttcs2[i]/(1+_tvas2[i]/100);
                totaltvax+=htx;
                totaltva2+=_totaltvas2[i];
                text+="\nTva à "+_tvas2[i].ToString("0.00")+"% HT:"+htx.ToString("0.00")+" TVA:"+_totaltvas2[i].ToString("0.00")+"€ TTC:"+_totalttcs2[i].ToString("0.00")+"€";
                int k=0;
                for (; k<_ttva.Count; k++) {
                    if (_ttva[k]==_tvas2[i]) {
                        break;
                    }
                }
                if (k== _ttva.Count) {
                    _ttva.Add(0);
                    tva.Add(0);
                }
                _ttva[k]=_tvas2[i];
                tva[k]+=_totaltvas2[i];
            }
        }
        if (!nortf) {
            text+="</color>";
        }
        double totalbrutttc=totaltvax;
        text = text + "\nTotaux HT:" + totaltvax.ToString("0.00") + "€ TTC:" + tva3.ToString("0.00") + "€ TVA:" + totaltva2.ToString("0.00") + "€";
        double droit=0;
        afacturerpartage50=0;
        // The share starts from HT, less author rights taken as a percentage of TTC, then halved,
        // with the fees added. For example, TTC 105.50 and HT 100 with 20% rights give 21.10 in
        // rights and 78.90 net, then 39.45 as half, and 44.45 with fees of 5.
        if (onlyplace) {
            if (droits>0) {
                droit=tva3*droits/100;
                text=text+"\nDroits d'auteur "+droits+"% calculé sur total TTC: "+droit.ToString("0.00")+"€";
                text=text+"\nTotaux HT-droits d'auteurs: "+(totaltvax-droit).ToString("0.00")+"€";
                totalbrutttc=totaltvax-droit;
            }
            totalbrutttc/=2;
            afacturerpartage50=totalbrutttc;
            if (frais>0) {
                text=text+"\nPour info, si partage (50%): "+totalbrutttc.ToString("0.00")+"€"+" +"+frais.ToString("0.00")+"€ (frais) = "+(totalbrutttc+frais).ToString("0.00")+"€";
                afacturerpartage50=totalbrutttc+frais;
            } else {
                text=text+"\nPour info, si partage (50%): "+totalbrutttc.ToString("0.00")+"€";
                afacturerpartage50=totalbrutttc;
            }
        }
        totalht = totaltvax;
        text+="\n";
        totalttc = tva3;
        totaltva = totaltva2;
        return (text); 
    }
    
    /// <summary>
    /// The label used by reports 1, 2, 5 and 6: the show name, then its room's short name, then its
    /// date in fr-FR format.
    /// </summary>
    private string fullshowname(int pos) {
        return cloud.p_shows[pos].showname+" "+getroominfos(cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[pos].room)])+" "+cloud.p_shows[pos].dt.ToString(new CultureInfo("fr-FR"));
    }
    
    private string getroominfos(pcloud.p_room R) {
        return R.shortname;
    }
    
    /// <summary>
    /// Starts `dorefresh` only when a request is pending, no refresh is running and more than 1000
    /// ms have passed since the last `refresh` call. `inrefresh` is set before the coroutine
    /// starts.
    /// </summary>
    void Update() {
        if (!pleaserefresh) {
            return;
        }
        if (inrefresh) {
            return;
        }
        if ((Environment.TickCount-pleaserefreshtime)<=1000) {
            return;
        }
        pleaserefresh=false;
        inrefresh=true;
        StartCoroutine(dorefresh());
    }
    /// <summary>
    /// Leaves the report by loading the scene at build index 1.
    /// </summary>
    public void onback()
    {
        SceneManager.LoadScene(1);
    }
}
