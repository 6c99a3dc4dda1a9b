/*
 * Runs one of four data checks chosen in a dropdown and writes a colour-tagged report into a text
 * field. The run is a coroutine started by `doit`. It first loads the room list and then the show
 * list from the shared `pcloud` object. Then, depending on the dropdown, it loads transactions or
 * reservations and checks them. Each request follows the same pattern: subscribe a success/error
 * handler pair to the cloud's shared events, reset an int flag to 0, issue the request, and wait
 * for the handler to set the flag to 1 or -1. A stop button sets a flag that the checks read
 * between steps.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using TMPro;
using QRCoder;


/// <summary>
/// Only one run is expected at a time, because every request shares the cloud's
/// `OnSuccess`/`OnError` events and this object's status fields.
/// </summary>
public class tools : MonoBehaviour
{

    /// <summary>
    /// Report output. Normal progress appends to it, but a stop or a failed fetch assigns a fresh
    /// string, so the earlier report is lost.
    /// </summary>
    public TMP_InputField results;
    public GameObject doitbutton;
    public GameObject stopbutton;
    /// <summary>
    /// Set by `stop` and cleared by `doit`. It is read only inside the dropdown cases, not while
    /// the room and show lists are loading.
    /// </summary>
    private bool pleasestop;

    public TMP_Dropdown type;
    public pcloud cloud;

    /// <summary>
    /// Request status flags, one per fetch: 0 means waiting, 1 means the reply was parsed, -1 means
    /// the cloud reported an error.
    /// </summary>
    int gettok = 0;
    int getrok = 0;
    int getroomsok = 0;
    int getshowok = 0;

    void Start()
    {
    }

    void Update()
    {

    }

    /// <summary>
    /// Swaps the buttons before starting the coroutine, so a second run cannot be launched while
    /// this one is active. `process` restores the buttons on every exit path.
    /// </summary>
    public void doit()
    {
        pleasestop = false;
        stopbutton.SetActive(true);
        doitbutton.SetActive(false);
        StartCoroutine(process());
    }

    /// <summary>
    /// Only raises the flag and hides the button. The coroutine notices the flag at its next check
    /// and then resets the buttons itself.
    /// </summary>
    public void stop()
    {
        stopbutton.SetActive(false);
        pleasestop = true;
        results.text = results.text + "\nArrêt demandé...";
    }

    public void onback()
    {
        // Scene 1 is loaded by build index, so reordering the scenes in the build settings changes
        // where this goes.
        SceneManager.LoadScene(1);
    }

    /// <summary>
    /// Transactions success handler. Every handler in this class first removes both members of its
    /// pair and then records the outcome. Only after that does `process` continue past its wait on
    /// the flag.
    /// </summary>
    public void ongtook(string s)
    {
        // Both handlers are removed even though only one fired. A handler left on the shared cloud
        // events would also fire for the next request and overwrite another flag.
        cloud.OnSuccess -= new pcloud._OnSuccess(this.ongtook);
        cloud.OnError -= new pcloud._OnError(this.ongtoerr);
        cloud.parsejournaux(s);
        gettok = 1;
    }

    public void ongtoerr(string s)
    {
        Debug.LogError("ongtoerr:" + s);
        cloud.OnSuccess -= new pcloud._OnSuccess(this.ongtook);
        cloud.OnError -= new pcloud._OnError(this.ongtoerr);
        gettok = -1;
    }

    public void ongrok(string s)
    {
        cloud.OnSuccess -= new pcloud._OnSuccess(this.ongrok);
        cloud.OnError -= new pcloud._OnError(this.ongrerr);
        cloud.parsereserves(s);
        getrok = 1;
    }

    public void ongrerr(string s)
    {
        Debug.LogError("ongrerr:" + s);
        cloud.OnSuccess -= new pcloud._OnSuccess(this.ongrok);
        cloud.OnError -= new pcloud._OnError(this.ongrerr);
        getrok = -1;
    }

    public void ongrook(string s)
    {
        cloud.OnSuccess -= new pcloud._OnSuccess(this.ongrook);
        cloud.OnError -= new pcloud._OnError(this.ongroerr);
        cloud.parserooms(s);
        getroomsok = 1;
    }

    public void ongroerr(string s)
    {
        Debug.LogError("ongroerr:" + s);
        cloud.OnSuccess -= new pcloud._OnSuccess(this.ongrook);
        cloud.OnError -= new pcloud._OnError(this.ongroerr);
        getroomsok = -1;
    }

    public void ongsok(string s)
    {
        cloud.OnSuccess -= new pcloud._OnSuccess(this.ongsok);
        cloud.OnError -= new pcloud._OnError(this.ongserr);
        cloud.parseshows(s);
        // The show list is sorted right after parsing, before any check reads `p_shows`.
        cloud.sortshowbydate();
        getshowok = 1;
    }

    public void ongserr(string s)
    {
        Debug.LogError("ongserr:" + s);
        cloud.OnSuccess -= new pcloud._OnSuccess(this.ongsok);
        cloud.OnError -= new pcloud._OnError(this.ongserr);
        getshowok = -1;
    }

    /// <summary>
    /// The rooms and shows are fetched first, because `fullshowname` and the show-based checks
    /// index into those lists. A failure at either step ends the run with an error message.
    /// </summary>
    IEnumerator process()
    {
        results.text = "En cours...";

        // Handlers are attached before the request is sent, so a reply arriving during the same
        // call is not missed.
        cloud.OnSuccess += new pcloud._OnSuccess(this.ongrook);
        cloud.OnError += new pcloud._OnError(this.ongroerr);
        getroomsok = 0;
        // `WaitUntil` evaluates its lambda every frame, so `getrooms` is called again each frame
        // until it returns a non-negative value, meaning the request was accepted.
        yield return new WaitUntil(() => (cloud.getrooms(login.loginowner, true) >= 0));
        // This wait has no stop condition, so the stop button has no effect until the room and
        // show lists have arrived.
        yield return new WaitUntil(() => (getroomsok != 0));
        if (getroomsok < 0)
        {
            results.text = "Erreur à la récupération de la liste des salles";
            Debug.LogError("Erreur à la récupération de la liste des salles");
            stopbutton.SetActive(false);
            doitbutton.SetActive(true);
            yield break;
        }

        cloud.OnSuccess += new pcloud._OnSuccess(this.ongsok);
        cloud.OnError += new pcloud._OnError(this.ongserr);
        getshowok = 0;
        yield return new WaitUntil(() => (cloud.getshows(login.loginowner, true) >= 0));
        yield return new WaitUntil(() => (getshowok != 0));
        if (getshowok < 0)
        {
            results.text = "Erreur à la récupération de la liste des spectacles";
            Debug.LogError("Erreur à la récupération de la liste des spectacles");
            stopbutton.SetActive(false);
            doitbutton.SetActive(true);
            yield break;
        }

        // Dropdown index selects the check: 0 is transaction hashes, 1 is duplicate reservations,
        // 2 is tariff references in reservations, and 3 is duplicate shows. Any other value skips
        // straight to the final "Terminé".
        switch (type.value)
        {
            case 0:
                {
                    results.text = results.text + "\nVérification du journal des transactions...";

                    cloud.OnSuccess += new pcloud._OnSuccess(this.ongtook);
                    cloud.OnError += new pcloud._OnError(this.ongtoerr);
                    gettok = 0;
                    yield return new WaitUntil(() => (cloud.gettransactions(login.loginowner, true) >= 0));
                    // Waits for either the fetch result or a stop request. On a stop, the handlers
                    // stay attached until the reply eventually arrives.
                    yield return new WaitUntil(() => ((gettok != 0)||(pleasestop==true)));
                    if (pleasestop == true)
                    {
                        // Assignment rather than append, so this message replaces the whole
                        // report.
                        results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                        results.text = results.text + "\n<color=#ff0000ff>Terminé</color>";
                        stopbutton.SetActive(false);
                        doitbutton.SetActive(true);
                        yield break;
                    }
                    if (gettok < 0)
                    {
                        results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des transactions</color>";
                        Debug.LogError("Erreur à la récupération de la liste des transactions");
                        results.text = results.text + "\n<color=#ff0000ff>Terminé avec erreur</color>";
                        stopbutton.SetActive(false);
                        doitbutton.SetActive(true);
                        yield break;
                    }
                    int okc = 0;
                    // Starts at index 1, so entry 0 is neither checked nor counted in the totals.
                    for (int ii = 1; ii < cloud.p_journaux.Count; ii++)
                    {
                        // An entry counts as intact only when both stored hashes equal the values
                        // the cloud computed while parsing.
                        if ((cloud.p_journaux[ii].computedmd5 == cloud.p_journaux[ii].md5) && (cloud.p_journaux[ii].computedmd5bis == cloud.p_journaux[ii].md5bis))
                        {
                            okc += 1;
                        }
                    }

                    // Worked example: with 5 journal entries and `okc` = 3, the line reads "4
                    // élément analysés, 1 éléments corrompus" and the failure message follows.
                    results.text = results.text + "\n" + (cloud.p_journaux.Count - 1).ToString()+" élément analysés, "+(cloud.p_journaux.Count - 1 - okc).ToString()+" éléments corrompus";
                    if (okc == cloud.p_journaux.Count - 1)
                    {
                        results.text = results.text + "\n<color=#008000ff>Vérification réalisée avec succès, intégrité de la liste des transactions confirmée</color>";
                    }
                    else
                    {
                        results.text = results.text + "\n<color=#800000ff>Echec de la vérification, liste des transactions corrompue</color>";
                    }
                }
                break;
            case 1:
                {
                    results.text = results.text + "\nVérification des doublons dans les réservations...";

                    cloud.OnSuccess += new pcloud._OnSuccess(this.ongrok);
                    cloud.OnError += new pcloud._OnError(this.ongrerr);
                    getrok = 0;
                    yield return new WaitUntil(() => (cloud.getreserves2("true", login.loginowner, true) >= 0));
                    yield return new WaitUntil(() => ((getrok != 0) || (pleasestop == true)));
                    if (pleasestop == true)
                    {
                        results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                        results.text = results.text + "\n<color=#ff0000ff>Terminé</color>";
                        stopbutton.SetActive(false);
                        doitbutton.SetActive(true);
                        yield break;
                    }

                    if (getrok < 0)
                    {
                        results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des réservations</color>";
                        Debug.LogError("Erreur à la récupération de la liste des réservations");
                        results.text = results.text + "\n<color=#ff0000ff>Terminé avec erreur</color>";
                        stopbutton.SetActive(false);
                        doitbutton.SetActive(true);
                        yield break;
                    }

                    int errc = 0;
                    // Each reservation is compared with every later one, so the work grows with
                    // the square of the list size.
                    for (int i = 0; i < cloud.p_reserves.Count; i++)
                    {
                        // A frame is given back every hundred reservations, so a stop can be pressed and seen.
                        if (i % 100 == 99)
                        {
                            yield return null;
                        }
                        if (pleasestop == true)
                        {
                            results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                            results.text = results.text + "\n<color=#ff0000ff>Terminé</color>";
                            stopbutton.SetActive(false);
                            doitbutton.SetActive(true);
                            yield break;
                        }
                        for (int j = i + 1; j < cloud.p_reserves.Count; j++)
                        {
                            // Origins are compared only up to the shorter length. For example,
                            // "AB12" and "AB1234" give n = 4 and equal prefixes, so they match.
                            int len1 = cloud.p_reserves[i].origin.Length; 
                            int len2 = cloud.p_reserves[j].origin.Length;
                            int n=Math.Min(len1,len2);
                            string s1=cloud.p_reserves[i].origin.Substring(0,n);
                            string s2=cloud.p_reserves[j].origin.Substring(0,n);

                            // A pair is reported only when neither booking is refunded (empty
                            // `refunded`), the shorter origin is not empty, the prefixes match,
                            // and the tariff string and show id are identical.
                            if ((cloud.p_reserves[i].refunded == "") && (cloud.p_reserves[j].refunded == "") && (n>0) && (s1 == s2) && (cloud.p_reserves[i].types == cloud.p_reserves[j].types) && (cloud.p_reserves[i].showid==cloud.p_reserves[j].showid))
                            {
                                // If the show id is not found in the loaded show list, the
                                // matching pair is neither printed nor counted.
                                int rpos=cloud.getshowposfromid(cloud.p_reserves[i].showid);
                                if (rpos >= 0)
                                {
                                    results.text = results.text + "\n<color=#ff0000ff>Doublon trouvé (" + cloud.p_reserves[i].id.ToString()+ "," + cloud.p_reserves[j].id.ToString() + ") : " + cloud.p_reserves[i].firstname + " " + cloud.p_reserves[i].lastname + " " + fullshowname(rpos) + " [" + cloud.p_reserves[i].origin+"]</color>";
                                    errc += 1;
                                    // Stops at the first match for reservation i. Three identical
                                    // bookings A, B, C give A–B and B–C, so `errc` = 2.
                                    break;
                                }
                            }
                        }
                    }

                    // The analysed count is the whole reservation list, including refunded
                    // bookings and bookings without an origin.
                    results.text = results.text + "\n" + (cloud.p_reserves.Count).ToString() + " élément analysés, " + (errc).ToString() + " doublons de réservations trouvés";
                    if (errc == 0)
                    {
                        results.text = results.text + "\n<color=#008000ff>Vérification réalisée avec succès, pas de doublon trouvé dans les réservations</color>";
                    }
                    else
                    {
                        results.text = results.text + "\n<color=#800000ff>Echec de la vérification, doublon(s) trouvé(s)</color>";
                    }

                }
                break;

            case 2:
                {
                    results.text = results.text + "\nVérification de la validité des références aux tarifs dans les réservations (position tarif>nombre de tarifs) ...\r\n";

                    cloud.OnSuccess += new pcloud._OnSuccess(this.ongrok);
                    cloud.OnError += new pcloud._OnError(this.ongrerr);
                    getrok = 0;
                    yield return new WaitUntil(() => (cloud.getreserves2("true", login.loginowner, true) >= 0));
                    yield return new WaitUntil(() => ((getrok != 0) || (pleasestop == true)));
                    if (pleasestop == true)
                    {
                        results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                        results.text = results.text + "\n<color=#ff0000ff>Terminé</color>";
                        stopbutton.SetActive(false);
                        doitbutton.SetActive(true);
                        yield break;
                    }

                    if (getrok < 0)
                    {
                        results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des réservations</color>";
                        Debug.LogError("Erreur à la récupération de la liste des réservations");
                        results.text = results.text + "\n<color=#ff0000ff>Terminé avec erreur</color>";
                        stopbutton.SetActive(false);
                        doitbutton.SetActive(true);
                        yield break;
                    }

                    int errc = 0;
                    // Reservations whose show is not in the loaded list are skipped but still
                    // counted in the total below.
                    for (int i = 0; i < cloud.p_reserves.Count; i++)
                    {
                        if (pleasestop == true)
                        {
                            results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                            results.text = results.text + "\n<color=#ff0000ff>Terminé</color>";
                            stopbutton.SetActive(false);
                            doitbutton.SetActive(true);
                            yield break;
                        }

                        int showid = cloud.p_reserves[i].showid;
                        int showpos = cloud.getshowposfromid(showid);
                        if ((showpos >= 0)&&(showpos<cloud.p_shows.Count))
                        {
                            // `prices` is split into tariff slots. With "10;15;20" there are 3
                            // slots, and a tariff string of "0;3" fails on 3, because valid
                            // positions are 0 to 2.
                            string[] parts = cloud.p_shows[showpos].prices.Split(';');
                            string[] types = cloud.p_reserves[i].types.Split(';');
                            for (int p = 0; p < types.Length; p++)
                            {
                                // `TryParse` writes 0 into `v` when it fails, so an empty tariff
                                // string ends up as position 0. Since `Split` always yields at
                                // least one slot, that position is accepted.
                                int v = -1;
                                // An entry that is not a number is a bad reference too; a booking with no ticket has none.
                                if ((!int.TryParse(types[p], out v) && (cloud.p_reserves[i].types.Length > 0))||(v<0)||(v >= parts.Length))
                                {
                                    results.text = results.text + "<color=#ff0000ff>Erreur de référence au tarif #"+types[p]+ "pour le spectacle:" + showid.ToString()+" id resa:"+cloud.p_reserves[i].id.ToString() + "</color>\r\n";
                                    errc++;
                                }
                            }
                        }
                    }

                    // Worked example: 200 reservations with one bad entry in each of two bookings
                    // print "200 élément analysés, 2 erreurs de références trouvés".
                    results.text = results.text + "\n" + (cloud.p_reserves.Count).ToString() + " élément analysés, " + (errc).ToString() + " erreurs de références trouvés";
                    if (errc == 0)
                    {
                        results.text = results.text + "\n<color=#008000ff>Vérification réalisée avec succès, pas d'erreur de référence trouvée dans les réservations</color>";
                    }
                    else
                    {
                        results.text = results.text + "\n<color=#800000ff>Echec de la vérification, erreur(s) trouvée(s)</color>";
                    }

                }
                break;

            case 3:
                {
                    results.text = results.text + "\nVérification des doublons de spectacle (même nom, même date, même heure)...\r\n";

                    cloud.OnSuccess += new pcloud._OnSuccess(this.ongrok);
                    cloud.OnError += new pcloud._OnError(this.ongrerr);
                    getrok = 0;
                    // Reservations are fetched the same way as in the other checks, but the
                    // comparison below reads only the show list loaded at the start.
                    yield return new WaitUntil(() => (cloud.getreserves2("true", login.loginowner, true) >= 0));
                    yield return new WaitUntil(() => ((getrok != 0) || (pleasestop == true)));
                    if (pleasestop == true)
                    {
                        results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                        results.text = results.text + "\n<color=#ff0000ff>Terminé</color>";
                        stopbutton.SetActive(false);
                        doitbutton.SetActive(true);
                        yield break;
                    }

                    if (getrok < 0)
                    {
                        results.text = "<color=#ff0000ff>Erreur à la récupération de la liste des réservations</color>";
                        Debug.LogError("Erreur à la récupération de la liste des réservations");
                        results.text = results.text + "\n<color=#ff0000ff>Terminé avec erreur</color>";
                        stopbutton.SetActive(false);
                        doitbutton.SetActive(true);
                        yield break;
                    }

                    int errc = 0;
                    // Each show is compared with every later show, giving a frame back every
                    // hundred rows of the outer loop.
                    for (int i = 0; i < cloud.p_shows.Count; i++)
                    {
                        // A frame is given back every hundred shows, so a stop can be pressed and seen.
                        if (i % 100 == 99)
                        {
                            yield return null;
                        }
                        for (int j = i + 1; j < cloud.p_shows.Count; j++)
                        {

                            // The stop flag is checked for every pair, but it can only change on
                            // the frames given back above.
                            if (pleasestop == true)
                            {
                                results.text = "<color=#ff0000ff>Stoppé par l'utilisateur</color>";
                                results.text = results.text + "\n<color=#ff0000ff>Terminé</color>";
                                stopbutton.SetActive(false);
                                doitbutton.SetActive(true);
                                yield break;
                            }

                            // A pair matches on equal `dt` values and case-insensitive names, so
                            // "Gala" and "GALA" at the same date and time match.
                            if ((cloud.p_shows[i].dt == cloud.p_shows[j].dt)&&(String.Compare(cloud.p_shows[i].showname,cloud.p_shows[j].showname,true)==0))
                            {
                                int id1=cloud.p_shows[i].id;
                                int id2=cloud.p_shows[j].id;
                                results.text = results.text + "<color=#ff0000ff>Doublon trouvé [" + cloud.p_shows[i].showname + "] [" + cloud.p_shows[i].dt.ToString() + "]: spectacles:" + id1.ToString() + " et " + id2.ToString() + "</color>\r\n";
                                // No break follows, so every matching pair is counted. Three
                                // identical shows give three pairs, and `errc` = 3.
                                errc++;
                            }

                        }
                    }

                    results.text = results.text + "\n" + (cloud.p_shows.Count).ToString() + " élément analysés, " + (errc).ToString() + " erreurs de doublons trouvés";
                    if (errc == 0)
                    {
                        results.text = results.text + "\n<color=#008000ff>Vérification réalisée avec succès, pas d'erreur de doublon trouvée dans les spectacles</color>";
                    }
                    else
                    {
                        results.text = results.text + "\n<color=#800000ff>Echec de la vérification, erreur(s) trouvée(s)</color>";
                    }
                }
                break;
        }

        // Reached only when the selected check finished without a stop or a fetch error.
        results.text = results.text + "\nTerminé";
        stopbutton.SetActive(false);
        doitbutton.SetActive(true);
    }

    /// <summary>
    /// Builds the label printed for a duplicate: show name, room short name and date, with the date
    /// formatted with French culture rules.
    /// </summary>
    private string fullshowname(int pos)
    {
        // The position returned by `getroomposfromid` is used directly as an index into `p_rooms`.
        return (cloud.p_shows[pos].showname + " " + getroominfos(cloud.p_rooms[cloud.getroomposfromid(cloud.p_shows[pos].room)]) + " " + cloud.p_shows[pos].dt.ToString(new CultureInfo("fr-FR")));
    }

    /// <summary>
    /// Only the room's short name is used in the label.
    /// </summary>
    private string getroominfos(pcloud.p_room R)
    {
        return (R.shortname);
    }
}
