// Scene 6: the statistics board.
using System;
using System.Globalization;
using System.Linq;
using AwesomeCharts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class statistics
{
    /// <summary>
    /// French culture, used to format dates the way the board prints them.
    /// </summary>
    static readonly CultureInfo fr = new CultureInfo("fr-FR");

    /// <summary>
    /// Each step has six ';'-separated fields: number, title, a letter, a number, an empty field or
    /// an earlier step's number, and the stored ticks. A tick is value, date and sender joined by
    /// '$'.
    /// </summary>
    const string template0 = "1;contrat envoyé;B;120;;;2;contrat reçu signé et vérifié;b;120;1;;3;contrat envoyé signé;B;120;2;;4;caisse vérifiée;A;3;;;5;stats envoyées;A;3;4;;6;facture reçue;a;7;5;;7;paiement effectué;A;3;6;;8;déclaration des droits;A;4;3;;9;facture droits reçue;a;4;8;;10;droits payés;a;4;8;;";

    // The tariffs and capacity of the shows put on the server (an owner's show goes in the owner's room).
    const string prices = "Plein:20:0:1:0;Repas:15:1:1:0;Boisson:5:2:1:0";
    /// <summary>
    /// Capacity per category. With 10 places, 3 tickets show as "3 (30%)".
    /// </summary>
    const string places = "Place:10;Repas:10;Boisson:10";

    static void addres(app a, int showid, string types, DateTime date)
    {
        string printed = string.Join(";", types.Split(';').Select(t => "0"));
        Assert.StartsWith("*OKI*", a.send("ADDRES*1*1*" + string.Join("\u0001", showid.ToString(), "Jean", "Client", "", "jean@example.org",
            date.ToString("yyyy-MM-dd HH:mm:ss"), "", types, printed, "", "", "jean@example.org:" + date.ToString("dd/MM/yyyy HH:mm:ss"))));
    }

    static string[] showrow(app a, int id)
    {
        return a.send("GETSHOWS*1").Substring(5).Split('\u0001').Select(r => r.Split('\u0002')).First(f => f[0] == id.ToString());
    }

    // Logs in (admin unless told) and opens the board; returns once it is loaded.
    static void board(app a, string id = "admin@venue.example", string password = "admin")
    {
        a.login(id, password);
        a.click("statsbutton");
        // The board counts as open once dirtycounttxt exists; reloaded then waits for the first
        // load to end.
        a.until(() => a.find("dirtycounttxt") != null);
        reloaded(a);
    }

    static oneshowitemref[] tiles(app a)
    {
        // Tiles are taken in hierarchy order under "content", so names() follows the order on
        // screen.
        return a.find("content").GetComponentsInChildren<oneshowitemref>();
    }

    static oneshowitemref tile(app a, string name)
    {
        // Returns null when no tile carries that name.
        return tiles(a).FirstOrDefault(t => t.showname.text == name);
    }

    static string[] names(app a)
    {
        return tiles(a).Select(t => t.showname.text).ToArray();
    }

    static void click(Component c)
    {
        // One frame after the click lets its handlers run before the caller asserts.
        screen.click(c);
        player.frame();
    }

    [Fact]
    public void theboardshowsdaystilestotalslastbookingschartandgateways()
    {
        using var a = new app();
        // Tomorrow at 20:30, so Alpha's tile hour must read "20:30".
        DateTime tomorrow = DateTime.Today.AddDays(1).AddHours(20.5);
        int alpha = a.addshow("Alpha", tomorrow, prices, capacity: places);
        // Beta stores template0 with step 1 already ticked, which must show its first status image
        // in green.
        a.addshow("Beta", tomorrow.AddDays(1), prices, capacity: "Place:10", status: template0.Replace("1;contrat envoyé;B;120;;;", "1;contrat envoyé;B;120;;1$01/12/2026 10:00:00$admin@venue.example;"));
        DateTime recent = DateTime.Now.AddMinutes(-2);
        DateTime older = DateTime.Now.AddHours(-30);
        // Recent booking: two Plein and one Repas, 20+20+15 = 55. Older booking: one Plein, 20.
        // That gives 3 Plein of 10 (30%), 1 Repas (10%), a total of 75, and 75 / 3 places = 25.00
        // average.
        addres(a, alpha, "0;0;1", recent);
        addres(a, alpha, "0", older);
        board(a);

        Assert.Equal(new[] { tomorrow.ToString("ddd d MMM", fr), tomorrow.AddDays(1).ToString("ddd d MMM", fr) },
            a.findall("date").Select(g => g.GetComponent<TMP_Text>().text));
        oneshowitemref t = tile(a, "Alpha");
        Assert.Equal(new[] { "GS", "20:30", "3 (30%)", "1 (10%)", "0", "75.00€", "25.00€" },
            new[] { t.room, t.hour, t.places, t.repas, t.boissons, t.amount, t.averageamount }.Select(x => x.text));
        Assert.False(t.statimgs[0].gameObject.activeSelf);
        oneshowitemref b = tile(a, "Beta");
        Assert.Equal(Color.green, b.statimgs[0].color);
        Assert.Equal(new Color(0.5f, 0, 0), b.statimgs[1].color);
        Assert.Equal(Color.grey, b.statimgs[2].color);

        Assert.Equal("75.00€", a.findall("dayamount")[0].GetComponent<TMP_Text>().text);
        Assert.Equal("3\n1", a.text("shownresa"));
        Assert.Equal("0", a.text("shownprinted"));
        Assert.Equal("75.00", a.text("showamount"));
        // The last 24 hours hold only the recent booking (3 tickets, 55.00). The last 7 days add
        // the one from 30 hours ago (4 tickets, 75.00).
        Assert.Equal("3\n55.00", a.text("shownresalast24h"));
        Assert.Equal("4\n75.00", a.text("shownresalast7d"));
        // Today and yesterday depend on when the test runs: the booking two minutes old falls
        // yesterday just after midnight, and the 30-hour-old one may be yesterday or earlier. The
        // expected values are therefore built from the same dates.
        bool today = recent.Date == DateTime.Today;
        DateTime y = DateTime.Today.AddDays(-1);
        Assert.Equal(today ? "3\n55.00" : "0\n0.00", a.text("shownresatoday"));
        Assert.Equal((recent.Date == y ? 3 : 0) + (older.Date == y ? 1 : 0) + "\n" + ((recent.Date == y ? 55 : 0) + (older.Date == y ? 20 : 0)).ToString("0.00"), a.text("shownresayesterday"));
        Assert.StartsWith("75.00€ : 0 : ", a.text("bigbigtotaltxt"));
        Assert.StartsWith("Dernier accès passerelles: ", a.text("gatewaysstats"));
        Assert.Contains("WIX=", a.text("gatewaysstats"));

        // Two last-booking lines, the newest first, each starting with its French-formatted time.
        string[] last = a.findall("lastrtext").Select(g => g.GetComponent<TMP_Text>().text).ToArray();
        Assert.Equal(2, last.Length);
        Assert.StartsWith(recent.ToString(fr) + ":", last[0]);
        Assert.Contains("55.00€ Alpha GS", last[0]);

        LineChart lc = a.get<LineChart>("lc");
        // Both chart series hold seven entries. Entry 0 of the second series carries today's 55
        // only when the recent booking is dated today.
        Assert.Equal(7, lc.GetChartData().DataSets[0].Entries.Count);
        Assert.Equal(7, lc.GetChartData().DataSets[1].Entries.Count);
        Assert.Equal(today ? 55f : 0f, lc.GetChartData().DataSets[1].Entries[0].Value);
        Assert.Contains("chart barchart axis: 0 $ | 25 $", a.show());
        Assert.True(a.get<AudioSource>("AS").plays > 0);
        // The admin of the default seed gets no owner dropdown, unlike the SCANALLOWNERS user in a
        // later test.
        Assert.Null(a.find("ddownerslist"));
    }

    static bool settled(app a)
    {
        // Settled means the refresh flag is down and the third and fourth words of the debug line
        // both read "2".
        return !mainstatsnewv2.pleaserefresh && a.text("dirtycounttxt").Split(' ').Skip(2).Take(2).All(x => x == "2");
    }

    // Waits until the reloads asked for have run to their end: both lists done, as the debug line
    // shows, over two frames (the line is written before a pending reload starts).
    static void reloaded(app a)
    {
        // The first two frames give a reload asked for just now the chance to begin before settled
        // is checked.
        a.frames(2);
        a.until(() =>
        {
            if (!settled(a))
            {
                return false;
            }
            a.frames(1);
            return settled(a);
        });
    }

    [Fact]
    public void filtersandpresetsreloadtheboard()
    {
        using var a = new app();
        DateTime d1 = DateTime.Today.AddDays(1).AddHours(20);
        DateTime d2 = DateTime.Today.AddDays(20).AddHours(20);
        a.addshow("Alpha", d1, prices, capacity: places);
        a.addshow("Beta", d2, prices, capacity: places);
        board(a);
        // Beta, twenty days ahead, lies outside the range the board opens with; moving the end
        // date brings it in.
        Assert.Equal(new[] { "Alpha" }, names(a));
        a.type("enddatefilter", d2.ToString("dd/MM/yyyy 23:00"));
        reloaded(a);
        Assert.Equal(new[] { "Alpha", "Beta" }, names(a));
        // The show filter ignores case: "bET" keeps Beta. The room filter matches the room code,
        // so "zz" empties the board and "gs" keeps GS.
        a.type("showfilter", "bET");
        reloaded(a);
        Assert.Equal(new[] { "Beta" }, names(a));
        a.type("roomfilter", "zz");
        reloaded(a);
        Assert.Empty(names(a));
        a.type("roomfilter", "gs");
        a.type("showfilter", "");
        // A start one hour after Alpha leaves only Beta.
        a.type("startdatefilter", d1.AddHours(1).ToString(fr));
        reloaded(a);
        Assert.Equal(new[] { "Beta" }, names(a));

        DateTime today = DateTime.Today;
        // (DayOfWeek + 6) % 7 counts the days since Monday: Sunday (0) gives 6 and Monday (1)
        // gives 0.
        DateTime monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        // Each preset index picks a start day and an end day; index 6 is a fixed range. The end
        // field shows the end day plus 86399 seconds, that is 23:59:59.
        var presets = new[]
        {
            (2, today, today.AddDays(1)), (5, today, today.AddDays(31)), (6, new DateTime(2024, 6, 27), new DateTime(2024, 7, 22)),
            (0, today.AddDays(-8), today.AddDays(15)), (1, monday, monday.AddDays(6)), (4, monday.AddDays(7), monday.AddDays(13)),
            (3, today.AddDays(-8), today.AddDays(15)),
        };
        foreach (var (preset, start, end) in presets)
        {
            a.pick("predefdd", preset);
            Assert.Equal(start.ToString(fr), a.text("startdatefilter"));
            Assert.Equal(end.AddSeconds(86399).ToString(fr), a.text("enddatefilter"));
            reloaded(a);
            // The expected tiles are the shows dated from start up to, but not including, the day
            // after end.
            Assert.Equal(new[] { ("Alpha", d1), ("Beta", d2) }.Where(s => s.Item2 >= start && s.Item2 < end.AddDays(1)).Select(s => s.Item1), names(a));
        }
    }

    // A show in a room with no capacity sits on the board beside the others, whose counts and totals
    // still come.
    [Fact]
    public void ashowwithnocapacityleavestheothertilesandtotalsfilled()
    {
        // Adds a room whose capacity field is empty.
        string seed = System.IO.File.ReadAllText(System.IO.Path.Combine(app.root, "stubs", "server", "seed.txt"))
            + "\nroom|2|Petite salle|PS|||||1|\n";
        using var a = new app(seed);
        DateTime d = DateTime.Today.AddDays(1).AddHours(20);
        // Alpha, in the room without capacity, must show 0.00€, while Beta's booking is still
        // counted on its tile and in the totals.
        a.addshow("Alpha", d, prices, room: 2);
        int beta = a.addshow("Beta", d.AddHours(1), prices, capacity: places);
        addres(a, beta, "0", DateTime.Now.AddHours(-1));
        board(a);
        Assert.Equal("0.00€", tile(a, "Alpha").amount.text);
        Assert.Equal("1 (10%)", tile(a, "Beta").places.text);
        Assert.Equal("1", a.text("shownresa"));
    }

    [Fact]
    public void abookingmadeelsewhereredrawsitsshowatthenextscan()
    {
        using var a = new app();
        int alpha = a.addshow("Alpha", DateTime.Today.AddDays(1).AddHours(20), prices, capacity: places);
        addres(a, alpha, "0", DateTime.Now.AddHours(-1));
        board(a);
        oneshowitemref t = tile(a, "Alpha");
        Assert.Equal("1 (10%)", t.places.text);
        // A booking added straight on the server: two Plein and one Boisson bring places from 1 to
        // 3. The same tile object must be redrawn, not replaced.
        addres(a, alpha, "0;0;2", DateTime.Now);
        a.until(() => t.places.text == "3 (30%)", 12);
        Assert.Equal("1 (10%)", t.boissons.text);
        Assert.Same(t, tile(a, "Alpha"));
    }

    static refstatitem step(app a, string title)
    {
        // Finds a step row by its exact title among the cloned statlinemodel rows.
        return a.findall("statlinemodel(Clone)").Select(g => g.GetComponent<refstatitem>()).First(r => r.title.text == title);
    }

    // The person rows of the open checklist, in order.
    static refstatitem2[] people(app a)
    {
        return a.findall("statlinemodel2(Clone)").Select(g => g.GetComponent<refstatitem2>()).ToArray();
    }

    static void editstatus(app a, string show)
    {
        // Clicks the button inside the tile's status area, which opens the checklist.
        click(tile(a, show).status.GetComponentInChildren<Button>());
    }

    /// <summary>
    /// Step 1 up to its ticks field. Tests append to it what was written, such as "2$", to check
    /// step 1's ticks.
    /// </summary>
    const string step1 = "1;devis (ou contrat et déclaration pour cachet demandée) et dispos demandés;B;120;;";

    [Fact]
    public void thestatuschecklisttakesatemplatethenstorestickedstepsandpeople()
    {
        using var a = new app();
        int paul = a.adduser("Paul", email: "paul@example.org", phone: "0612345678", status: "ACTOR");
        int alpha = a.addshow("Alpha", DateTime.Today.AddDays(1).AddHours(20), prices, capacity: "Place:10", peoples: paul + ":0:25:Comédien:0");
        board(a);
        editstatus(a, "Alpha");
        Assert.StartsWith("Alpha GS ", a.text("selectstatshowinfos"));
        // With no status stored, the template picker (selectstat) opens instead of the editor.
        // Toggling "tog" stores a template on the server.
        Assert.Null(a.find("editstat"));
        a.click("tog");
        a.until(() => showrow(a, alpha)[22].StartsWith(step1 + ";2;devis reçu (ou contrat signé);b;120;1;;"));
        a.until(() => a.find("selectstat") == null);
        reloaded(a);

        editstatus(a, "Alpha");
        Assert.StartsWith("Alpha GS ", a.text("editstatshowinfos"));
        // The stored template gives 10 step rows and 6 person rows, each naming the show's single
        // performer with role and 25% pay.
        Assert.Equal(10, a.findall("statlinemodel(Clone)").Length);
        Assert.Equal(6, people(a).Length);
        Assert.All(people(a), p => Assert.Equal("Paul Martin (Comédien) Pourcentage (25%)", p.title.text));
        // Ticking "caisse vérifiée" stores "1$" with the logged-in sender, and its history text
        // then starts with "Oui".
        click(step(a, "caisse vérifiée").stat);
        a.until(() => showrow(a, alpha)[22].Contains(";4;caisse vérifiée;A;3;;1$"));
        Assert.Contains("$admin@venue.example;5;", showrow(a, alpha)[22]);
        a.frames(1);
        Assert.StartsWith("Oui ", step(a, "caisse vérifiée").histo.text);
        click(people(a)[0].stat);
        a.until(() => showrow(a, alpha)[22].StartsWith(step1 + "2$"));
        a.frames(1);
        // The ticked person row turns green, and the step rows stay at 10, so no extra rows are
        // added on redraw.
        Assert.True(people(a)[0].stat.isOn);
        Assert.Equal(Color.green, people(a)[0].GetComponent<Image>().color);
        Assert.Equal(10, a.findall("statlinemodel(Clone)").Length);
        a.click("closeeditstat");
        Assert.Null(a.find("editstat"));
    }

    [Fact]
    public void asteppreparesansmsoranemailthatsendpostsandticksandcanceldrops()
    {
        using var a = new app();
        int paul = a.adduser("Paul", email: "paul@example.org", phone: "0612345678", status: "ACTOR");
        int lea = a.adduser("Léa", email: "lea@example.org", status: "REGIS");
        string status = step1 + ";2;stats envoyées (si pas cachet);A;3;;;";
        int alpha = a.addshow("Alpha", DateTime.Today.AddDays(1).AddHours(20), prices, capacity: "Place:10", peoples: paul + ":0:25:Comédien:0;" + lea + ":0:25:Régisseur:0", status: status);
        board(a);
        editstatus(a, "Alpha");
        refstatitem2 p = people(a)[0];
        // The first person has a phone, so the action is an SMS. The send panel shows the number
        // in international form, with the leading 0 replaced by +33.
        Assert.Equal("Envoyer la demande de dispo et de devis par SMS 0612345678", p.doittxt.text);
        click(p.doit);
        Assert.Equal("+33612345678", a.text("tobesentto"));
        Assert.StartsWith("Bonjour Paul. Merci de nous envoyer un devis", a.text("tobesent"));
        Assert.Contains("Le lien: https://booking.example/p_/_pxyz2.php?r=", a.text("tobesent"));
        // Cancel closes the panel; the check on field 22 below proves nothing was stored.
        a.click("cancelsend");
        Assert.Null(a.find("sendcheck"));
        click(people(a).First(r => r.doittxt.text == "Envoyer les stats par email paul@example.org").doit);
        Assert.Equal("paul@example.org", a.text("tobesentto"));
        Assert.StartsWith("Veuillez trouver ci-après les statistiques pour le spectacle Alpha", a.text("tobesent"));
        Assert.Contains("A facturer HT: ", a.text("tobesent"));
        a.click("cancelsend");
        Assert.Equal(status, showrow(a, alpha)[22]);

        click(people(a)[0].doit);
        // The typed text holds quotes and a newline; the server log shows the newline as \n.
        a.type("tobesent", "Bonjour \"Paul\",\ndevis svp");
        a.click("send");
        Assert.Null(a.find("sendcheck"));
        a.until(() => showrow(a, alpha)[22].StartsWith(step1 + "2$"));
        a.until(() => a.serverlog.Contains("SMS +33612345678 Bonjour \"Paul\",\\ndevis svp"));

        a.frames(1);
        refstatitem2 l = people(a)[1];
        Assert.Equal("Envoyer la demande de dispo et de devis par email lea@example.org", l.doittxt.text);
        // The second person has no phone, so the action is an e-mail. It goes out through the host
        // mail and ticks step 1 with a value starting 6.
        click(l.doit);
        Assert.Equal("lea@example.org", a.text("tobesentto"));
        a.click("send");
        Assert.Contains("email from reservations@venue.example to lea@example.org", a.hostlog.ToString());
        Assert.Contains("subject: Demande de disponibilité et de devis", a.hostlog.ToString());
        a.until(() => showrow(a, alpha)[22].StartsWith(step1 + "6$"));
    }

    // The company stats e-mail changes only the date and sender of "stats envoyées", not its value.
    [Fact]
    public void thecompanystatsemailleavesthestepasstored()
    {
        using var a = new app();
        // The reply without its five-character prefix is the new company's id, which is passed
        // into ADDSHOW.
        string company = a.send("ADDCOMPANY*1*1*Les Tréteaux\u0001\u0001cie@example.org\u0001\u0001\u0001\u0001\u0001").Substring(5);
        string status = template0.Replace(";5;stats envoyées;A;3;4;;", ";5;stats envoyées;A;3;4;1$01/12/2026 10:00:00$a@example.org;");
        int alpha = int.Parse(a.send("ADDSHOW*1*1*" + string.Join("\u0001", "Alpha", company, DateTime.Today.AddDays(1).AddHours(20).ToString("yyyy-MM-dd HH:mm:ss"),
            "1", prices, "5.5;20", "0", "0", "", "", "1", "", "90", "", "Place:10", status)).Substring(5));
        board(a);
        editstatus(a, "Alpha");
        click(step(a, "stats envoyées").doitbutton.GetComponent<Button>());
        Assert.Equal("cie@example.org", a.text("tobesentto"));
        a.click("send");
        // After the send, step 5 keeps its value 1 while its tick takes the logged-in sender, seen
        // just before step 6 begins.
        a.until(() => showrow(a, alpha)[22].Contains("$admin@venue.example;6;"));
        Assert.Contains(";5;stats envoyées;A;3;4;1$", showrow(a, alpha)[22]);
        a.frames(1);
        Assert.StartsWith("Oui ", step(a, "stats envoyées").histo.text);
    }

    // A performer paid by percentage after rights (pay mode 5) is one of the people "stats envoyées"
    // tracks on the tile as in the editor: ticked, the step is done.
    [Fact]
    public void statssentcountsapercentageafterrightsperformeronthetiletoo()
    {
        using var a = new app();
        int paul = a.adduser("Paul", email: "paul@example.org", status: "ACTOR");
        // The second field of the people entry is the pay mode, 5 here; the status already stores
        // a tick of 2 on the step.
        a.addshow("Alpha", DateTime.Today.AddDays(1).AddHours(20), prices, capacity: "Place:10", peoples: paul + ":5:25:Comédien:0",
            status: "1;stats envoyées (si pas cachet);B;3;;2$01/12/2026 10:00:00$a@example.org;");
        board(a);
        Assert.Equal(Color.green, tile(a, "Alpha").statimgs[0].color);
        editstatus(a, "Alpha");
        Assert.Equal(Color.green, people(a).Single().GetComponent<Image>().color);
    }

    [Fact]
    public void thehistorytextlistseveryentrywithitsowndateandsender()
    {
        using var a = new app();
        int paul = a.adduser("Paul", email: "paul@example.org", status: "ACTOR");
        // Step 1, which tracks people, holds two ticks (values 2 and 0), and its history lists
        // only date and sender. Step 2's history puts "Non" or "Oui" before each entry for values
        // 0 and 1.
        string status = step1 + "2$01/12/2026 10:00:00$a@example.org$0$02/12/2026 11:00:00$b@example.org;"
            + "2;caisse vérifiée;A;3;;0$03/12/2026 12:00:00$c@example.org$1$04/12/2026 13:00:00$d@example.org;";
        a.addshow("Alpha", DateTime.Today.AddDays(1).AddHours(20), prices, capacity: "Place:10", peoples: paul + ":0:25:Comédien:0", status: status);
        board(a);
        editstatus(a, "Alpha");
        Assert.Equal("01/12/2026 10:00:00 a@example.org 02/12/2026 11:00:00 b@example.org ", step(a, step1.Split(';')[1]).histo.text);
        Assert.Equal("Non 03/12/2026 12:00:00 c@example.org Oui 04/12/2026 13:00:00 d@example.org ", step(a, "caisse vérifiée").histo.text);
    }

    // Puts the local clock in a fixed-offset zone where it is Sunday now, when there is one.
    static void sunday()
    {
        // Tries offsets from +12 down to -14 hours; local is UTC minus h, as "Etc/GMT+h" zones run
        // h hours behind UTC. Hours 1 to 22 keep it Sunday through the test, and if no offset
        // fits, TZ is left as it was.
        for (int h = 12; h >= -14; h--)
        {
            DateTime local = DateTime.UtcNow.AddHours(-h);
            if (local.DayOfWeek == DayOfWeek.Sunday && local.Hour >= 1 && local.Hour < 23)
            {
                Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (h >= 0 ? "+" : "") + h);
                // Clearing the cache lets DateTime.Now use the new TZ value.
                TimeZoneInfo.ClearCachedData();
                return;
            }
        }
    }

    [Fact]
    public void thisweekandnextweekrunfrommondaytosundayonasundaytoo()
    {
        // The previous TZ is restored in finally so later tests see the usual zone.
        string tz = Environment.GetEnvironmentVariable("TZ");
        try
        {
            sunday();
            using var a = new app();
            board(a);
            // On a Sunday this goes back six days, so "this week" ends today and "next week"
            // starts tomorrow.
            DateTime monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
            a.pick("predefdd", 1);
            Assert.Equal(monday.ToString(fr) + " " + monday.AddDays(6).AddSeconds(86399).ToString(fr), a.text("startdatefilter") + " " + a.text("enddatefilter"));
            a.pick("predefdd", 4);
            Assert.Equal(monday.AddDays(7).ToString(fr) + " " + monday.AddDays(13).AddSeconds(86399).ToString(fr), a.text("startdatefilter") + " " + a.text("enddatefilter"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", tz);
            TimeZoneInfo.ClearCachedData();
        }
    }

    static int count(string text, string part)
    {
        // Counts occurrences by the length removed: two matches of a five-character part remove 10
        // characters, and 10 / 5 = 2.
        return (text.Length - text.Replace(part, "").Length) / part.Length;
    }

    [Fact]
    public void acategoryat90percentalertsstatsusersbysmsonceperlevel()
    {
        using var a = new app();
        // Only the STATS user must get the alert SMS; the RRESA user's number must not appear.
        a.adduser("Sam", email: "sam@example.org", phone: "0699999999", status: "STATS");
        a.adduser("Tom", email: "tom@example.org", phone: "0688888888", status: "RRESA");
        int gamma = a.addshow("Gamma", DateTime.Today.AddDays(1).AddHours(20), prices, capacity: "Place:10");
        // Nine Plein tickets out of 10 places reach 90%.
        addres(a, gamma, "0;0;0;0;0;0;0;0;0", DateTime.Now.AddHours(-1));
        board(a);
        // Field 23 reads 1 once the fill alert is stored.
        a.until(() => showrow(a, gamma)[23] == "1");
        a.until(() => a.serverlog.Contains("Alerte remplissage >=90% Gamma"));
        Assert.Contains("+33699999999", a.serverlog);
        Assert.DoesNotContain("+33688888888", a.serverlog);
        Assert.Equal("9 (90%)", tile(a, "Gamma").places.text);

        a.click("refresh");
        reloaded(a);
        addres(a, gamma, "0", DateTime.Now);
        // Two more bookings take Gamma to 10 and then 11 of 10. The second raises field 23 to 2
        // with an overbooking SMS, while the 90% alert is still sent only once.
        a.until(() => tile(a, "Gamma").places.text == "10 (100%)", 12);
        addres(a, gamma, "0", DateTime.Now);
        a.until(() => showrow(a, gamma)[23] == "2", 12);
        a.until(() => a.serverlog.Contains("Alerte surbook Gamma"));
        Assert.Equal(1, count(a.serverlog, "Alerte remplissage"));
    }

    [Fact]
    public void ascanallownersuserswitchesownerandbackrestorestheloginowner()
    {
        // The seed adds a second owner, a room with 50 places belonging to it, and a user holding
        // STATS and SCANALLOWNERS.
        string seed = System.IO.File.ReadAllText(System.IO.Path.Combine(app.root, "stubs", "server", "seed.txt"))
            + "\nowner|2|Théâtre Deux|now|now|now\nroom|2|Petite salle|PS|Place:50||||2|\nuser|2|1|Olga|Scan|olga@venue.example|||STATS;SCANALLOWNERS||||olga\n";
        using var a = new app(seed);
        DateTime d = DateTime.Today.AddDays(1).AddHours(20);
        a.addshow("Alpha", d, prices, capacity: places);
        a.addshow("Beta", d, prices, room: 2, owner: 2);
        board(a, "olga@venue.example", "olga");
        Assert.Equal(new[] { "Alpha" }, names(a));
        Dropdown owners = a.get<Dropdown>("ddownerslist");
        // The owner dropdown lists both owners and starts on the login owner.
        Assert.Equal(new[] { "Théâtre Demo", "Théâtre Deux" }, owners.options.Select(o => o.text));
        Assert.Equal(0, owners.value);
        // Picking owner 2 sets login.loginowner, and the board then lists only that owner's show;
        // going back restores owner 1.
        a.pick("ddownerslist", 1);
        Assert.Equal(2, login.loginowner);
        reloaded(a);
        Assert.Equal(new[] { "Beta" }, names(a));
        Assert.Equal("PS", tile(a, "Beta").room.text);
        a.click("back");
        a.until(() => a.find("ownername") != null);
        Assert.Equal(1, login.loginowner);
    }

    [Fact]
    public void atileopensitsshowovertheboardwhichreloadsafterandscene2openedlaterstays()
    {
        using var a = new app();
        DateTime d = DateTime.Today.AddDays(1).AddHours(20);
        a.addshow("Alpha", d, prices, capacity: places);
        int beta = a.addshow("Beta", d.AddHours(1), prices, capacity: places);
        board(a);
        GameObject content = a.find("content");
        // The tile's button opens the show properties over the board, and the tiles under
        // "content" stay in place.
        click(tile(a, "Beta").GetComponentInChildren<Button>());
        a.until(() => a.find("showpropsok") != null);
        a.idle();
        Assert.Equal("Beta", a.text("showname"));
        Assert.NotNull(content.GetComponentInChildren<oneshowitemref>());
        a.type("showname", "Beta bis");
        a.click("showpropsok");
        // OK closes the show view and renames the show on the server.
        a.until(() => a.find("mainresrvations") == null && showrow(a, beta)[1] == "Beta bis");
        // The board's reload is asked for at once, not left to its next scan.
        Assert.False(settled(a));
        // The renamed tile must appear within 12 units of waiting, without recreating the content
        // object.
        a.until(() => content.GetComponentsInChildren<oneshowitemref>().Any(t => t.showname.text == "Beta bis"), 12);
        Assert.Equal(new[] { "Alpha", "Beta bis" }, names(a));

        a.click("back");
        a.until(() => a.find("reservbutton") != null);
        // The same properties opened later from the reservation scene must leave mainresrvations
        // open after OK.
        a.click("reservbutton");
        a.until(() => a.find("showdd") != null && a.get<Dropdown>("showdd").options.Count == 3);
        a.pick("showdd", a.get<Dropdown>("showdd").options.FindIndex(o => o.text.EndsWith(" Alpha")));
        a.until(() => a.find("editshowbutton") != null);
        a.click("editshowbutton");
        a.until(() => a.find("showpropsok") != null);
        a.idle();
        a.click("showpropsok");
        a.until(() => a.find("showprops") == null);
        a.idle();
        a.frames(5);
        Assert.NotNull(a.find("mainresrvations"));
    }
}
