// Reports (scene 7, stats2) and maintenance checks (scene 8, tools), run from the menu against the
// stand-in server, with shows, bookings and journal rows put on the server first.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Tests the reports screen and the maintenance checks, both reached from the menu after shows,
/// reservations and journal rows are put on the server with ADDRES and ADDJ commands or with seed
/// lines. report sets the date range and show filter once the screen has preset its start date,
/// then picks a type and waits for a marker string in the results. check picks a check type, runs
/// it and waits for the run button to come back. Expected amounts follow from the tariffs in prices
/// and the VAT list given to addshow.
/// </summary>
public class reports
{
    /// <summary>
    /// Two tariffs, Plein at 20 and Réduit at 11, which reservation types pick by index 0 and 1.
    /// With the VAT list 10;20, the reports show Plein at 20% and Réduit at 10%.
    /// </summary>
    const string prices = "Plein:20:0:1:0;Réduit:11:0:0:0";
    /// <summary>
    /// Origin of a reservation: an email and a French date and time. The duplicate check compares
    /// origins by prefix.
    /// </summary>
    const string origin = "admin@venue.example:10/03/2025 10:00:00";
    static readonly DateTime hamletdt = new DateTime(2025, 3, 14, 20, 30, 0);
    static readonly DateTime macbethdt = new DateTime(2025, 3, 14, 15, 0, 0);

    // The default seed with some lines of the test's own.
    static string seed(params string[] lines)
    {
        return File.ReadAllText(Path.Combine(app.root, "stubs", "server", "seed.txt")) + "\n" + string.Join("\n", lines) + "\n";
    }

    static string iso(DateTime d)
    {
        return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    static string fr(DateTime d)
    {
        return d.ToString(new CultureInfo("fr-FR"));
    }

    static int addres(app a, int show, string lastname, DateTime date, string types, string printed, string tpayd = "", string from = origin)
    {
        string answer = a.send("ADDRES*1*1*" + string.Join("\u0001", show.ToString(), "Paul", lastname, "", "paul@example.org", iso(date), "", types, printed, tpayd, "", from));
        Assert.StartsWith("*OKI*", answer);
        // The id after the *OKI* prefix is returned so tests can put it in expected messages.
        return int.Parse(answer.Substring(5));
    }

    static void addjournal(app a, string ht, string ttc, string reason)
    {
        // The report lists these fields as ht, %tva=20.00, tva=2.00, ttc, paiement=ttc followed by
        // euros CB, spectacle=Hamlet and raison.
        Assert.StartsWith("*OKI*", a.send("ADDJ*0*1**1*" + ht + "*20.00*2.00*" + ttc + "*tickets:1001*" + ttc + "euros CB*Hamlet*" + reason));
    }

    static string paid(double amount, int pm)
    {
        // One payment as amount$method$date$1, with the amount written in the invariant culture.
        // Several payments are joined by semicolons.
        return amount.ToString(CultureInfo.InvariantCulture) + "$" + pm + "$2025-03-10 10:00:00$1";
    }

    // Opens the reports screen, sets the range and filters once Start has preset them, picks the type, and waits for `done`
    // in the results.
    static string report(app a, int type, DateTime start, DateTime end, string done, string show = "")
    {
        a.login();
        a.click("stats2button");
        // Waits for a non-empty start date so that the typed range is not overwritten by the
        // screen's own preset.
        a.until(() => a.find("startdatefilter") != null && a.text("startdatefilter").Length > 0);
        a.type("startdatefilter", fr(start));
        a.type("enddatefilter", fr(end));
        a.type("showfilter", show);
        a.pick("type", type);
        // done marks the end of the report, e.g. Fait! or Total:.
        a.until(() => a.text("results").Contains(done));
        return a.text("results");
    }

    static string check(app a, int type)
    {
        a.login();
        a.click("maintbutton");
        a.until(() => a.find("doitbutton") != null);
        a.pick("type", type);
        a.click("doitbutton");
        // The run button is hidden while a check runs, so its return marks the end of the run.
        a.until(() => a.find("doitbutton") != null);
        return a.text("results");
    }

    [Fact]
    public void ticketsandvatpershow()
    {
        using var a = new app();
        int hamlet = a.addshow("Hamlet", hamletdt, prices, "10;20");
        int othello = a.addshow("Othello", new DateTime(2025, 4, 1, 20, 30, 0), prices, "10;20");
        // Only Durand's three tickets count: 2×20+11 = 51 for 3 places. Petit's reservation with
        // ticket 0 adds nothing, and Othello, on 1 April, is left out although its reservation
        // date is in the range.
        addres(a, hamlet, "Durand", hamletdt, "0;0;1", "1001;1002;1003");
        addres(a, hamlet, "Petit", hamletdt, "1", "0");
        addres(a, othello, "Roux", hamletdt, "0", "1004");
        // Start plus 86399 seconds is 23:59:59 on the same day.
        string r = report(a, 1, hamletdt.Date, hamletdt.Date.AddSeconds(86399), "Fait!");
        Assert.StartsWith("1 spectacle(s)", r);
        Assert.Contains("1 Hamlet GS 14/03/2025 20:30:00", r);
        Assert.Contains("\n2 Ticket(s) Plein 20€ Tva 20%", r);
        Assert.Contains("\n1 Ticket(s) Réduit 11€ Tva 10%", r);
        Assert.Contains("\n3 Place 51.00€ Moyenne prix:17.00€", r);
        // VAT is taken out of the TTC: 40/1.2 gives 33.33 HT and 6.67 VAT, and 11/1.1 gives 10.00
        // and 1.00, for totals of 43.33 HT and 7.67 VAT.
        Assert.Contains("\nTva à 20.00% HT:33.33 TVA:6.67€ TTC:40.00€", r);
        Assert.Contains("\nTva à 10.00% HT:10.00 TVA:1.00€ TTC:11.00€", r);
        Assert.Contains("\nTotaux HT:43.33€ TTC:51.00€ TVA:7.67€", r);
        Assert.Contains("Moyenne nombre de places par spectacle: 3", r);
        Assert.Contains("Total global HT: 43.33€", r);
        Assert.Contains("Total global TTC: 51.00€", r);
        Assert.Contains("Moyenne prix des places TTC: 17.00€", r);
        Assert.Contains("\nTotal global tva à 20.00% 6.67€", r);
        Assert.DoesNotContain("Othello", r);
    }

    [Fact]
    public void paymentmethodspershow()
    {
        using var a = new app(seed("pm|3|1|Chèque culture|FFA500|10|0"));
        int hamlet = a.addshow("Hamlet", hamletdt, prices, "10;20");
        int macbeth = a.addshow("Macbeth", macbethdt, prices, "10;20");
        // In the results, method 1 shows as Espèces and method 2 as CB. A Chèque culture payment
        // of 20 is shown as 2x10.00, while 15 is flagged as an abnormal amount.
        addres(a, hamlet, "Durand", hamletdt, "0;1", "1;2", paid(20, 1) + ";" + paid(15, 3));
        addres(a, macbeth, "Roux", hamletdt, "0;1;0", "3;4;5", paid(31, 2) + ";" + paid(20, 3));
        string r = report(a, 2, hamletdt.Date, hamletdt.Date.AddSeconds(86399), "Fait!");
        // Blocks are sorted by show time, so Macbeth at 15:00 comes first although it was added
        // second.
        string[] blocks = r.Split("\n\n<color=black>");
        Assert.Equal("2 spectacle(s)\n", blocks[0]);
        Assert.StartsWith("1 Macbeth GS 14/03/2025 15:00:00</color>\r\nCB 31.00€\r\nChèque culture 2x10.00=20.00€\n\r*** Total: 51.00€", blocks[1]);
        Assert.StartsWith("2 Hamlet GS 14/03/2025 20:30:00</color>\r\nEspèces 20.00€\n\n<color=red>montant anormal pour ce moyen de paiement\r\nChèque culture 15.00€</color>\n\r*** Total: 35.00€", blocks[2]);
        // Totals add up per method across shows, 20 + 31 + 20 + 15 = 86, and the combined Chèque
        // culture amount of 35 is flagged too.
        Assert.Contains("Totaux pour l'ensemble des spectacles sélectionnés\r\nEspèces 20.00€\r\nCB 31.00€\n\n<color=red>montant anormal pour ce moyen de paiement\r\nChèque culture 35.00€</color>\n\r*** Total: 86.00€", r);
    }

    [Fact]
    public void journalrowsinrange()
    {
        using var a = new app();
        addjournal(a, "10.00", "12.00", "vente");
        addjournal(a, "-10.00", "-12.00", "remboursement");
        // The range spans the current time because the journal rows get no date from the test.
        string r = report(a, 3, DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1), "raison=remboursement");
        Assert.Matches(@"\nid=2 date&heure=\d\d/\d\d/\d{4} \d\d:\d\d:\d\d ht=10.00 %tva=20.00 tva=2.00 ttc=12.00 paiement=12.00euros CB spectacle=Hamlet raison=vente\n", r);
        Assert.Contains(" ht=-10.00 %tva=20.00 tva=2.00 ttc=-12.00 paiement=-12.00euros CB spectacle=Hamlet raison=remboursement", r);
        // The vente row is listed as id=2, and no row with id=1 appears.
        Assert.DoesNotContain("id=1 ", r);
    }

    [Fact]
    public void peoplepershowbypaytype()
    {
        using var a = new app(seed("user|2|1|Jean|Martin|jean@venue.example|||ACTOR||||jean"));
        // Each peoples entry names a user, a pay type and an amount. The expected text shows pay
        // type 2 as Cachet, 1 as Forfait, 0 as a percentage and 4 as grouped with the previous
        // fee.
        a.addshow("Hamlet", hamletdt, prices, "10;20", peoples: "2:2:150:Comédien:0;1:0:10:Auteur:0");
        a.addshow("Macbeth", macbethdt, prices, "10;20", peoples: "2:1:300:Régisseur:0;1:4:50:Auteur:0");
        string r = report(a, 4, hamletdt.Date, hamletdt.Date.AddSeconds(86399), "Fait!");
        // People are numbered in output order, and each person's shows are listed by time, Macbeth
        // at 15:00 before Hamlet at 20:30.
        Assert.Contains("\n\n<color=black>1 Jean Martin</color>"
            + "\n<color=blue>Macbeth 14/03/2025 15:00:00</color>\n<color=purple>Forfait 300€</color>"
            + "\n<color=blue>Hamlet 14/03/2025 20:30:00</color>\n<color=purple>Cachet 150€</color>"
            + "\n\n<color=black>2 Admin Demo</color>"
            + "\n<color=blue>Macbeth 14/03/2025 15:00:00</color>\n<color=purple>Groupé avec cachet précédent 50€</color>"
            + "\n<color=blue>Hamlet 14/03/2025 20:30:00</color>\n<color=purple>%(10)</color>\nFait!", r);
    }

    [Fact]
    public void takingsperday()
    {
        using var a = new app();
        int hamlet = a.addshow("Hamlet", hamletdt, prices, "10;20");
        // Reservations are counted by their own date, not the show's. 12 March gives 20+11 = 31
        // for 2 places, 13 March has ticket 0 and counts nothing, 14 March gives 20, and 20 March
        // falls outside the range.
        addres(a, hamlet, "Durand", new DateTime(2025, 3, 12, 10, 0, 0), "0;1", "1;2");
        addres(a, hamlet, "Petit", new DateTime(2025, 3, 13, 11, 0, 0), "0", "0");
        addres(a, hamlet, "Roux", new DateTime(2025, 3, 14, 18, 0, 0), "0", "3");
        addres(a, hamlet, "Blanc", new DateTime(2025, 3, 20, 18, 0, 0), "0", "4");
        string r = report(a, 7, new DateTime(2025, 3, 12), new DateTime(2025, 3, 14, 23, 59, 59), "Total:");
        // Days in the range without sales still get a line, and the long date uses the current
        // culture.
        Assert.Equal("En cours..."
            + "\n<color=black>" + new DateTime(2025, 3, 12).ToString("D") + " Montant TTC=31, Nb places=2</color>"
            + "\n<color=black>" + new DateTime(2025, 3, 13).ToString("D") + " Montant TTC=0, Nb places=0</color>"
            + "\n<color=black>" + new DateTime(2025, 3, 14).ToString("D") + " Montant TTC=20, Nb places=1</color>"
            + "\n<color=blue>Total:  Montant TTC=51, Nb places=3</color>", r);
        // Changing a filter reruns the report, and an empty end date gives the message that both
        // dates are required.
        a.type("startdatefilter", "31/12/9999");
        a.type("enddatefilter", "");
        a.until(() => a.text("results").Contains("requises"));
        Assert.Equal("En cours...\n<color=#ff0000ff>Dates de début et de fin requises</color>", a.text("results"));
    }

    // Type 7 over shows whose categories differ (Place only; the room's Place and Table), then a type 1 report.
    [Fact]
    public void takingsperdayacrosscategories()
    {
        using var a = new app();
        int macbeth = a.addshow("Macbeth", macbethdt, prices, "10;20", "Place:10");
        int hamlet = a.addshow("Hamlet", hamletdt, "Plein:20:0:1:0;Table:30:1:1:0", "10;20");
        addres(a, macbeth, "Durand", hamletdt, "0", "1");
        addres(a, hamlet, "Roux", hamletdt, "0;1", "2;3");
        // The total is 20 + 20 + 30 = 70 for three tickets, while two places are counted.
        string r = report(a, 7, hamletdt.Date, hamletdt.Date.AddSeconds(86399), "Total:");
        Assert.Equal("En cours...\n<color=black>" + hamletdt.Date.ToString("D") + " Montant TTC=70, Nb places=2</color>"
            + "\n<color=blue>Total:  Montant TTC=70, Nb places=2</color>", r);
        a.pick("type", 1);
        // The type 1 report must still reach Fait! over the same data.
        a.until(() => a.text("results").Contains("Fait!"));
    }

    // Type 0 gives no result even with a matching show; picking a type reruns the report, and so
    // does a show filter that matches nothing.
    [Fact]
    public void noresult()
    {
        using var a = new app();
        int hamlet = a.addshow("Hamlet", hamletdt, prices, "10;20");
        addres(a, hamlet, "Durand", hamletdt, "0", "1");
        Assert.Equal("En cours...\nAucun résultat!", report(a, 0, hamletdt.Date, hamletdt.Date.AddSeconds(86399), "Aucun résultat!"));
        a.pick("type", 1);
        a.until(() => a.text("results").Contains("Fait!"));
        // The report names the Hamlet show.
        Assert.Contains("1 Hamlet GS", a.text("results"));
        a.type("showfilter", "Macbeth");
        a.until(() => a.text("results").Contains("Aucun résultat!"));
        Assert.Equal("En cours...\nAucun résultat!", a.text("results"));
    }

    [Fact]
    public void journalintegrity()
    {
        using var a = new app();
        addjournal(a, "10.00", "12.00", "vente");
        addjournal(a, "20.00", "24.00", "vente");
        string r = check(a, 0);
        // The two rows added here are checked and none is corrupt.
        Assert.Contains("\nVérification du journal des transactions...\n2 élément analysés, 0 éléments corrompus", r);
        Assert.Contains("intégrité de la liste des transactions confirmée", r);
        Assert.EndsWith("\nTerminé", r);
    }

    // The second row's stored hash does not match its contents; the row after it still checks out.
    [Fact]
    public void journalcorruptrow()
    {
        using var a = new app(seed(
            "journal|2|1|2025-01-02 10:00:00|1|10.00|20.00|2.00|12.00|tickets:1001|12euros CB|Hamlet||vente|0123456789abcdef0123456789abcdef|0123456789abcdef0123456789abcdef",
            "journal|3|1|2025-01-02 11:00:00|1|10.00|20.00|2.00|12.00|tickets:1002|12euros CB|Hamlet||vente||"));
        string r = check(a, 0);
        // Row 3 has empty hash fields, yet only one of the two rows is counted as corrupt.
        Assert.Contains("\n2 élément analysés, 1 éléments corrompus", r);
        Assert.Contains("Echec de la vérification, liste des transactions corrompue", r);
    }

    // Same show, same tariffs and origins with a common prefix: a duplicate unless one is refunded.
    [Fact]
    public void duplicatereservations()
    {
        using var a = new app();
        int hamlet = a.addshow("Hamlet", hamletdt, prices, "10;20");
        // first and second have the same tariffs, and second's origin begins with first's, so they
        // form the pair. The third Durand has other tariffs, and one of the two Roux reservations
        // is refunded, so no other pair is reported.
        int first = addres(a, hamlet, "Durand", hamletdt, "0;1", "0");
        int second = addres(a, hamlet, "Durand", hamletdt, "0;1", "0", "", origin + ";admin@venue.example:11/03/2025 09:00:00");
        addres(a, hamlet, "Durand", hamletdt, "0", "0");
        addres(a, hamlet, "Roux", hamletdt, "1", "7");
        int refunded = addres(a, hamlet, "Roux", hamletdt, "1", "8");
        // REFUND takes the reservation id first and the show id last.
        Assert.StartsWith("*OKI*", a.send("REFUND*1*1*" + refunded + "**1*" + hamlet));
        string r = check(a, 1);
        Assert.Contains("\n<color=#ff0000ff>Doublon trouvé (" + first + "," + second + ") : Paul Durand Hamlet GS 14/03/2025 20:30:00 [" + origin + "]</color>", r);
        // All five reservations are analysed and one pair is reported.
        Assert.Contains("\n5 élément analysés, 1 doublons de réservations trouvés", r);
        Assert.Contains("Echec de la vérification, doublon(s) trouvé(s)", r);
    }

    [Fact]
    public void tariffreferences()
    {
        using var a = new app();
        int hamlet = a.addshow("Hamlet", hamletdt, prices, "10;20");
        addres(a, hamlet, "Durand", hamletdt, "0;1", "0");
        // Tariff indexes 2 and -1 fall outside the two tariffs of prices and are each reported; 0
        // is valid.
        int bad = addres(a, hamlet, "Roux", hamletdt, "2;0;-1", "0");
        string r = check(a, 2);
        Assert.Contains("<color=#ff0000ff>Erreur de référence au tarif #2pour le spectacle:" + hamlet + " id resa:" + bad + "</color>\r\n", r);
        Assert.Contains("<color=#ff0000ff>Erreur de référence au tarif #-1pour le spectacle:" + hamlet + " id resa:" + bad + "</color>\r\n", r);
        // Two reservations are analysed, and both bad references come from the second.
        Assert.Contains("\n2 élément analysés, 2 erreurs de références trouvés", r);
    }

    // Same name ignoring case and same date; the count is of shows, not bookings.
    [Fact]
    public void duplicateshows()
    {
        using var a = new app();
        int hamlet = a.addshow("Hamlet", hamletdt, prices, "10;20");
        int upper = a.addshow("HAMLET", hamletdt, prices, "10;20");
        a.addshow("Hamlet", hamletdt.AddDays(1), prices, "10;20");
        addres(a, hamlet, "Durand", hamletdt, "0", "0");
        string r = check(a, 3);
        // The pair may be reported in either order and under either spelling, so the pattern
        // accepts both. The Hamlet a day later is not matched.
        Assert.Matches(@"<color=#ff0000ff>Doublon trouvé \[(Hamlet|HAMLET)\] \[" + Regex.Escape(hamletdt.ToString()) + @"\]: spectacles:(" + hamlet + " et " + upper + "|" + upper + " et " + hamlet + @")</color>\r\n", r);
        // Three shows are analysed, although only one of them has a reservation.
        Assert.Contains("\n3 élément analysés, 1 erreurs de doublons trouvés", r);
    }

    // Stop while fetching, stop during a duplicate scan, then a run whose room list cannot be fetched: each gives
    // the run button back.
    [Fact]
    public void stopandback()
    {
        using var a = new app();
        int hamlet = a.addshow("Hamlet", hamletdt, prices, "10;20");
        // 300 reservations keep the check running long enough to be stopped while it fetches.
        for (int i = 0; i < 300; i++)
        {
            addres(a, hamlet, "Durand", hamletdt, "0", "0");
        }
        a.login();
        a.click("maintbutton");
        a.until(() => a.find("doitbutton") != null);
        a.click("doitbutton");
        // Clicking run hides the run button at once, and stop is clicked while the check runs.
        Assert.Null(a.find("doitbutton"));
        a.click("stopbutton");
        Assert.Null(a.find("stopbutton"));
        a.until(() => a.find("doitbutton") != null);
        Assert.Equal("<color=#ff0000ff>Stoppé par l'utilisateur</color>\n<color=#ff0000ff>Terminé</color>", a.text("results"));
        a.pick("type", 1);
        a.click("doitbutton");
        // Type 1 over 300 identical reservations reports duplicates before it ends, so stop lands
        // during the scan.
        a.until(() => a.text("results").Contains("Doublon trouvé"));
        a.click("stopbutton");
        a.until(() => a.find("doitbutton") != null);
        Assert.Equal("<color=#ff0000ff>Stoppé par l'utilisateur</color>\n<color=#ff0000ff>Terminé</color>", a.text("results"));
        // With the server stopped, the run fails while fetching rooms and gives back the run
        // button without a stop button.
        a.stopserver();
        a.click("doitbutton");
        a.until(() => a.find("doitbutton") != null);
        Assert.Null(a.find("stopbutton"));
        Assert.Equal("Erreur à la récupération de la liste des salles", a.text("results"));
        a.click("backbutton");
        // Back returns to the menu, where the owner name is shown.
        a.until(() => a.find("ownername") != null);
    }
}
