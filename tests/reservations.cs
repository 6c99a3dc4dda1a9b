// The reservations of a show in scene 2: list, add, edit, delete, print and pay, reprint,
// refund.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class reservationstests
{
    // Tariffs: Plein in category Place at VAT index 1, Réduit in Place at index 0, Table in the
    // third category at index 0 (beyond the two VAT rates as a category number).
    const string prices = "Plein:20:0:1:0;Réduit:12.5:0:0:0;Table:30:2:0:0";
    /// <summary>
    /// Category capacities in category order: 0 is Place, 1 Balcon and 2 Table, which is why the
    /// stats show 100 Place seats and 20 Table seats.
    /// </summary>
    const string places = "Place:100;Balcon:50;Table:20";

    /// <summary>
    /// Stores a reservation straight on the server and returns its id. types holds one tariff index
    /// per seat, separated by ';' and counted in the order of prices; the last field is the author
    /// trail that the list shows after the seat counts.
    /// </summary>
    static int addres(app a, int show, string first, string last, string types, string comment = "")
    {
        // One "0" per seat, so no seat is printed yet: "0;0;2" gives "0;0;0", the value the add
        // test later reads back in stored field 9.
        string printed = string.Join(";", types.Split(';').Select(t => "0"));
        string answer = a.send("ADDRES*1*1*" + show + "\u0001" + first + "\u0001" + last + "\u000106 12 34 56 78\u0001" + first.ToLowerInvariant() + "@mail.example\u0001"
            + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\u0001\u0001" + types + "\u0001" + printed + "\u0001\u0001" + comment + "\u0001admin@venue.example:01/02/2025 10:00:00");
        // The answer is "*OKI*" followed by the new id, so Substring(5) drops the five-character
        // prefix; int.Parse throws if the server answers anything else.
        return int.Parse(answer.Substring(5));
    }

    // A reservation paid and printed on the server, as print and pay leaves it.
    static void pay(app a, int show, int id, string printed, string tpayd)
    {
        // printed gives one ticket number per seat, and "0" leaves a seat unprinted, as in the
        // stats test; tpayd is one payment entry whose parts are split by '$'.
        Assert.StartsWith("*OKI*", a.send("PAY*1*1*" + id + "*" + tpayd + "*" + printed + "*" + show));
    }

    // The stored fields of a reservation (GETRESERVES layout), or null when it is gone.
    static string[] stored(app a, int show, int id)
    {
        // Fields read in this file: 0 id, 2 to 5 first name, last name, email and phone, 8 tariff
        // indexes, 9 ticket numbers, 10 payments, 11 comment, 12 author trail, 15 scans, 16 refund
        // flags. Only reservations of the given show are searched, so an id moved to another show
        // also gives null.
        return a.send("GETRESERVES*1*" + show).Substring(5).Split('\u0001').Select(r => r.Split('\u0002'))
            .FirstOrDefault(f => f[0] == id.ToString());
    }

    static string[] lastjournal(app a)
    {
        // The newest journal row is the last record; tests read fields 4 to 8 (amount per rate
        // without VAT, rates, VAT per rate, total, tickets) and field 12, the label.
        return a.send("GETTRANSACTIONS*1").Substring(5).Split('\u0001').Last().Split('\u0002');
    }

    static itemrefs[] rows(app a)
    {
        GameObject p = a.find("itemsparent");
        // Empty while the list is not built, so until predicates can poll it without a null check.
        return p == null ? new itemrefs[0] : p.GetComponentsInChildren<itemrefs>();
    }

    // Logs in, opens scene 2, picks the show and waits for its `n` rows.
    static void open(app a, int n)
    {
        a.login();
        a.click("reservbutton");
        // More than one option means at least one show besides the placeholder at index 0, and the
        // pick below chooses that first show.
        a.until(() => a.find("showdd") != null && a.get<Dropdown>("showdd").options.Count > 1);
        a.pick("showdd", 1);
        // Waiting on the row count keeps callers from reading a list that is still being filled.
        a.until(() => rows(a).Length == n && a.find("reservelist") != null);
        a.frames(3);
    }

    static itemrefs row(app a, string firstname)
    {
        // Single throws when no row or more than one row has that first name, so each test gives
        // its reservations distinct first names.
        return rows(a).Single(r => r.firstname.text == firstname);
    }

    static GameObject child(Component parent, string name)
    {
        // Inactive children are searched too, so tests can check that a hidden button is off; null
        // when no object has the name.
        return parent.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);
    }

    static void press(app a, GameObject go)
    {
        // A hidden control fails here with a dump of the screen instead of being pressed.
        Assert.True(go != null && go.activeInHierarchy, "not on screen:\n" + a.show());
        // Buttons and the ticket toggles share this path: the Button if the object has one,
        // otherwise its Toggle.
        screen.click((Component)go.GetComponent<Button>() ?? go.GetComponent<Toggle>());
        a.frames(1);
    }

    static ticketref[] tickets(app a)
    {
        return a.find("tickets").GetComponentsInChildren<ticketref>();
    }

    static paymethodref[] methods(app a)
    {
        return a.find("paymethods").GetComponentsInChildren<paymethodref>();
    }

    // Opens print and pay (or refund) from a row and waits until its tickets are listed.
    static void openpap(app a, string firstname, string button, int n)
    {
        press(a, child(row(a, firstname), button));
        // The ticket count shows the screen holds the reservation's seats; a dozen more frames run
        // before the caller presses anything.
        a.until(() => a.find("tickets") != null && tickets(a).Length == n);
        a.frames(12);
    }

    static void useprinter()
    {
        // Printer mode 0 at the loopback address; the tests that call this read the output back
        // through printed.
        PlayerPrefs.SetInt("printermode", 0);
        PlayerPrefs.SetString("printeripaddress", "127.0.0.1");
    }

    static byte[] printed(app a)
    {
        // A missing file counts as no output, so polling with count sees zero until the first
        // ticket arrives.
        return File.Exists(a.printer) ? File.ReadAllBytes(a.printer) : new byte[0];
    }

    /// <summary>
    /// Counts every position where part starts, overlaps included: {1,1,1} holds {1,1} twice. An
    /// empty part matches at every index, data.Length + 1 times.
    /// </summary>
    static int count(byte[] data, byte[] part)
    {
        int n = 0;
        for (int i = 0; i + part.Length <= data.Length; i++)
        {
            if (data.AsSpan(i, part.Length).SequenceEqual(part))
            {
                n++;
            }
        }
        return n;
    }

    // The bytes printticket.sendtoprinter2 sends for a line with 'é'.
    static byte[] printerline(string s)
    {
        // Every other character is cast to a byte, which keeps only its low eight bits.
        return s.Select(c => c == 'é' ? (byte)130 : (byte)c).ToArray();
    }

    /// <summary>
    /// Written once per printed ticket: the tests count it to know how many tickets reached the
    /// printer, and the order check labels it qr.
    /// </summary>
    static readonly byte[] raster = { 29, 118, 48, 51 };

    [Fact]
    public void thelistshowseachreservationwithitscountsbuttonsandstatsandsortsandsearches()
    {
        using var a = new app();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        addres(a, show, "Zoé", "Martin", "0;0;2", "VIP");
        int alice = addres(a, show, "Alice", "Durand", "1");
        addres(a, show, "Bob", "Albert", "0;1");
        // Alice pays ticket 1001 and has it scanned, while Zoé and Bob stay unprinted, so both
        // kinds of row are on screen.
        pay(a, show, alice, "1001", "12.5$1$2025-02-01 10:00:00$1");
        Assert.StartsWith("*OKI*", a.send("SCAN*1*1*" + alice + "*1$01/02/2025 20:00:00*" + show));
        open(a, 3);
        itemrefs zoe = row(a, "Zoé");
        Assert.Equal("Martin", zoe.lastname.text);
        // Seats "0;0;2" are two Plein in Place and one Table, summed per category after the red
        // bold comment, then the author trail.
        Assert.StartsWith("<color=red><b>VIP</color></b> 2 Place, 1 Table admin@venue.example:", zoe.place.text);
        Assert.EndsWith("06 12 34 56 78 zoé@mail.example", zoe.place.text);
        itemrefs al = row(a, "Alice");
        // One printed ticket out of one seat, and one scan, from the pay and SCAN requests above.
        Assert.EndsWith("(1/1 imprimés) (1 scannés)", al.place.text);
        Assert.Equal(1f, al.printedindicator.fillAmount);
        Assert.True(al.scannedindicator.gameObject.activeSelf);
        // A printed reservation can be refunded but not deleted; the unprinted Zoé row shows the
        // opposite buttons.
        Assert.False(child(al, "deletebutton").activeSelf);
        Assert.True(child(al, "refundbutton").activeSelf);
        Assert.True(child(zoe, "deletebutton").activeSelf);
        Assert.False(child(zoe, "refundbutton").activeSelf);
        Assert.True(child(zoe, "editbutton").activeSelf && child(zoe, "printandpaybutton").activeSelf);
        string stats = a.get<TMP_Text>("stats").text;
        // Five Place seats: two for Zoé, one Réduit for Alice and two for Bob; the single Table
        // seat is Zoé's.
        Assert.StartsWith("Réservés: 5/100 Place <color=#005500>(5%)</color>, 1/20 Table", stats);
        Assert.Contains("\nImprimés : 1/5 Place", stats);
        Assert.Contains("\nScannés : 1/5 Place", stats);

        a.click("sortfirstname");
        Assert.Equal(new[] { "Alice", "Bob", "Zoé" }, rows(a).Select(r => r.firstname.text));
        a.click("sortlastname");
        Assert.Equal(new[] { "Albert", "Durand", "Martin" }, rows(a).Select(r => r.lastname.text));
        a.click("sortnpl");
        // Alice has one seat and Bob two, so sorting by seat count puts Alice first; only that
        // relative order is checked.
        Assert.True(Array.IndexOf(rows(a).Select(r => r.firstname.text).ToArray(), "Alice") < Array.IndexOf(rows(a).Select(r => r.firstname.text).ToArray(), "Bob"));
        // The lower-case text still finds Martin, so the search ignores case.
        a.type("search", "martin");
        Assert.Equal("Zoé", rows(a)[0].firstname.text);
    }

    [Fact]
    public void addstorestheformandokplusprintopensprintandpayonit()
    {
        using var a = new app();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        addres(a, show, "Zoé", "Martin", "0");
        open(a, 1);
        a.click("addreservebutton");
        // One count row per tariff of prices.
        a.until(() => a.find("reserveitems") != null && a.find("reserveitems").GetComponentsInChildren<reseveitemref>().Length == 3);
        a.frames(3);
        a.type("firstname", "Jean");
        a.type("lastname", "Valjean");
        a.type("email", "jean@mail.example");
        a.type("phone", "0601020304");
        a.type("comment", "fauteuil");
        reseveitemref[] counts = a.find("reserveitems").GetComponentsInChildren<reseveitemref>();
        press(a, child(counts[0], "inc"));
        press(a, child(counts[0], "inc"));
        // Two Plein at 20 plus one Table at 30, the Table count typed into its field: 40 + 30 =
        // 70€ for 3 seats.
        screen.type(counts[2].ifnumber, "1");
        a.frames(1);
        Assert.Equal("Contenu: 70€ (3 éléments)", a.text("totalinfos"));
        a.click("reserveok");
        a.until(() => rows(a).Length == 2);
        // The new reservation has the highest id in the list.
        string[] r = stored(a, show, rows(a).Max(x => x.reserveid));
        Assert.Equal(new[] { "Jean", "Valjean", "jean@mail.example", "0601020304" }, r.Skip(2).Take(4));
        // Seats are stored in row order, two of tariff 0 then one of tariff 2, all unprinted.
        Assert.Equal(new[] { "0;0;2", "0;0;0" }, r.Skip(8).Take(2));
        Assert.Equal("fauteuil", r[11]);
        Assert.StartsWith("admin@venue.example:", r[12]);

        a.click("addreservebutton");
        a.until(() => a.find("reserveitems") != null && a.find("reserveitems").GetComponentsInChildren<reseveitemref>().Length == 3);
        a.frames(3);
        a.type("firstname", "Cosette");
        press(a, child(a.find("reserveitems").GetComponentsInChildren<reseveitemref>()[1], "inc"));
        // Save and print stores the reservation, then opens print and pay on its single Réduit
        // seat.
        a.click("reserveokprint");
        a.until(() => a.find("tickets") != null && tickets(a).Length == 1);
        Assert.Equal(3, rows(a).Length);
        // No last name was typed, hence the trailing space.
        Assert.Equal("Réservation de Cosette ", a.text("subtitle"));
        // The price is formatted in the current culture, as the ticket label shows it.
        Assert.Equal(12.5.ToString("0.00") + "\nRéduit", tickets(a)[0].infos.text);
    }

    [Fact]
    public void editworkswhilenothingisprintedanddeleteisrefusedonceaticketis()
    {
        using var a = new app();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        int zoe = addres(a, show, "Zoé", "Martin", "0;1");
        int alice = addres(a, show, "Alice", "Durand", "0");
        int bob = addres(a, show, "Bob", "Albert", "1");
        // Alice holds printed ticket 1001; the other two reservations stay unprinted.
        pay(a, show, alice, "1001", "20$1$2025-02-01 10:00:00$1");
        open(a, 3);
        press(a, child(row(a, "Zoé"), "editbutton"));
        // 20 + 12.5 for Zoé's Plein and Réduit; the double is concatenated in the current culture,
        // as on screen.
        a.until(() => a.find("totalinfos") != null && a.text("totalinfos") == "Contenu: " + 32.5 + "€ (2 éléments)");
        Assert.Equal("Martin", a.text("lastname"));
        // No mask covers the form while nothing is printed.
        Assert.Null(a.find("masklist"));
        a.type("lastname", "Martin-Dupont");
        // Taking one Plein off leaves only the Réduit seat, stored as tariff "1".
        press(a, child(a.find("reserveitems").GetComponentsInChildren<reseveitemref>()[0], "dec"));
        a.click("reserveok");
        a.until(() => row(a, "Zoé").lastname.text == "Martin-Dupont");
        string[] r = stored(a, show, zoe);
        Assert.Equal("1", r[8]);
        // Editing appends a ';'-separated entry to the author trail instead of replacing it.
        Assert.Contains(";admin@venue.example:", r[12]);

        press(a, child(row(a, "Alice"), "editbutton"));
        // With a printed ticket the form is masked and both save buttons are gone, so nothing can
        // be stored.
        a.until(() => a.find("masklist") != null);
        Assert.Null(a.find("reserveok"));
        Assert.Null(a.find("reserveokprint"));
        a.click("reservecancel");

        Assert.False(child(row(a, "Alice"), "deletebutton").activeSelf);
        // The handler is called directly, past the hidden button, and the printed reservation must
        // still be on the server afterwards.
        row(a, "Alice").ondelete();
        press(a, child(row(a, "Bob"), "deletebutton"));
        a.until(() => rows(a).Length == 2);
        Assert.Null(stored(a, show, bob));
        Assert.NotNull(stored(a, show, alice));
    }

    [Fact]
    public void movingareservationlistsitunderthepickedshow()
    {
        using var a = new app();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        int other = a.addshow("Dom Juan", DateTime.Today.AddDays(31).AddHours(20.5), prices, capacity: places);
        int zoe = addres(a, show, "Zoé", "Martin", "0;1");
        open(a, 1);
        press(a, child(row(a, "Zoé"), "editbutton"));
        a.until(() => a.find("moveshowdd") != null);
        // Options end with the show's name, so the index is found by that suffix.
        a.pick("moveshowdd", a.get<TMP_Dropdown>("moveshowdd").options.FindIndex(o => o.text.EndsWith(" Dom Juan")));
        a.click("reserveok");
        a.until(() => rows(a).Length == 0);
        // The seats move with the reservation unchanged.
        Assert.Equal("0;1", stored(a, other, zoe)[8]);
    }

    [Fact]
    public void annulerkeepsthereservationunderitsshowandeachformopensontheplaceholder()
    {
        using var a = new app();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        int other = a.addshow("Dom Juan", DateTime.Today.AddDays(31).AddHours(20.5), prices, capacity: places);
        int zoe = addres(a, show, "Zoé", "Martin", "0;1");
        int paul = addres(a, show, "Paul", "Durand", "1");
        open(a, 2);
        // Opens a row's edit form, checks that the move dropdown starts on its first option, then
        // either picks the other show or types a comment, and closes with the given button.
        void edit(string name, bool move, string button)
        {
            press(a, child(row(a, name), "editbutton"));
            a.until(() => a.find("moveshowdd") != null);
            Assert.Equal(0, a.get<TMP_Dropdown>("moveshowdd").value);
            if (move)
            {
                a.pick("moveshowdd", a.get<TMP_Dropdown>("moveshowdd").options.FindIndex(o => o.text.EndsWith(" Dom Juan")));
            }
            else
            {
                a.type("comment", "rappeler");
            }
            a.click(button);
        }
        // Cancel after picking another show must leave the reservation in place: the next edit
        // saves only a comment, which lands under the first show and nowhere else.
        edit("Zoé", true, "reservecancel");
        edit("Zoé", false, "reserveok");
        // ?. keeps the predicate false while the reservation is not listed under that show.
        a.until(() => stored(a, show, zoe)?[11] == "rappeler");
        Assert.Null(stored(a, other, zoe));
        edit("Zoé", true, "reserveok");
        a.until(() => rows(a).Length == 1);
        // Paul's form starts again on the first option, so the move picked for Zoé does not carry
        // over.
        edit("Paul", true, "reserveok");
        a.until(() => rows(a).Length == 0);
        Assert.NotNull(stored(a, other, paul));
    }

    [Fact]
    public void printandpayallocatesnumberswritesthejournalprintseachticketandstorespaymentandscan()
    {
        using var a = new app();
        useprinter();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        // One seat of each tariff: 20 + 12.5 + 30 = 62.5.
        int id = addres(a, show, "Zoé", "Martin", "0;1;2");
        open(a, 1);
        openpap(a, "Zoé", "printandpaybutton", 3);
        Assert.Equal("Réservation de Zoé Martin", a.text("subtitle"));
        foreach (ticketref t in tickets(a))
        {
            press(a, t.selected.gameObject);
        }
        Assert.Equal("à encaisser (3 tickets) :", a.text("tobepaydtext"));
        // Pay stays off until the payment methods cover the selected tickets.
        Assert.False(a.get<Button>("printandpaybutton").interactable);
        press(a, child(methods(a)[0], "allbutton"));
        a.frames(1);
        Assert.Equal(62.5.ToString("0.00"), methods(a)[0].amount.text);
        Assert.True(a.get<Button>("printandpaybutton").interactable);
        // With scanned on, each stored scan entry starts with "1$" and each ticket prints the
        // scanned line.
        a.click("scanned");
        a.click("printandpaybutton");
        // The flow is done once ticket numbers replace "0;0;0" and the payment amount is empty
        // again.
        a.until(() => stored(a, show, id)[9] != "0;0;0" && a.find("paymethods") != null && methods(a)[0].amount.text == "");

        string[] r = stored(a, show, id);
        int first = int.Parse(r[9].Split(';')[0]);
        Assert.True(first >= 1);
        // The three seats get consecutive numbers.
        Assert.Equal(first + ";" + (first + 1) + ";" + (first + 2), r[9]);
        string[] paid = r[10].Split('$');
        // Index 2 of the payment entry, a time, is left out of the comparison.
        Assert.Equal(new[] { 62.5.ToString(), "1", "1" }, new[] { paid[0], paid[1], paid[3] });
        Assert.All(r[15].Split(';'), s => Assert.StartsWith("1$", s));
        string[] j = lastjournal(a);
        string f(double d) => d.ToString("0.00");
        // Per VAT rate: Plein 20 at 20% splits into 16.67 plus 3.33, and Réduit plus Table, 42.5
        // at 5.5%, into 40.28 plus 2.22; then the total 62.5 and the ticket numbers.
        Assert.Equal(new[] { f(16.67) + ";" + f(40.28), f(20) + ";" + f(5.5), f(3.33) + ";" + f(2.22), f(62.5), "tickets:" + first + "," + (first + 1) + "," + (first + 2) },
            j.Skip(4).Take(5));
        Assert.Equal("paiement ticket(s)", j[12]);

        // Three raster marks mean three tickets reached the printer.
        a.until(() => count(printed(a), raster) == 3);
        a.frames(2);
        byte[] p = printed(a);
        Assert.Equal(1, count(p, printerline("   Ticket numéro : " + first + "\n")));
        Assert.Equal(1, count(p, printerline("   Ticket numéro : " + (first + 2) + "\n")));
        // The reservation line ends with the seat number, .003 for the third ticket.
        Assert.Equal(1, count(p, printerline("     Réservation : " + id + ".003\n")));
        Assert.Equal(3, count(p, printerline("\n*** scanné ***\n")));
        Assert.All(tickets(a), t => Assert.True(t.printed));
        Assert.Equal(first.ToString(), tickets(a)[0].ticketserialnumber.text);
    }

    [Fact]
    public void tenticketsprintwholeandinorder()
    {
        using var a = new app();
        useprinter();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        // Ten Plein seats.
        int id = addres(a, show, "Zoé", "Martin", string.Join(";", Enumerable.Repeat("0", 10)));
        open(a, 1);
        openpap(a, "Zoé", "printandpaybutton", 10);
        a.click("selall");
        press(a, child(methods(a)[0], "allbutton"));
        a.click("printandpaybutton");
        // Waits for ten tickets, ten cuts and the stored numbers, so the output is complete before
        // it is parsed.
        a.until(() => count(printed(a), raster) == 10 && count(printed(a), new byte[] { 29, 86, 49 }) == 10 && stored(a, show, id)[9].Split(';')[0] != "0");
        int first = int.Parse(stored(a, show, id)[9].Split(';')[0]);
        // Latin1 maps each byte to one char, so the é sent as byte 130 is one char matched by the
        // dot in "num.ro"; Substring(9) drops "numéro : ".
        string order = string.Concat(Regex.Matches(Encoding.Latin1.GetString(printed(a)), "num.ro : \\d+|\u001Dv03|\u001DV1")
            .Select(m => m.Value.StartsWith("num") ? m.Value.Substring(9) + "," : m.Value == "\u001Dv03" ? "qr," : "cut;"));
        // Expects "n,qr,cut;" for each number from first upward: each ticket prints whole, in
        // number order, before the next starts.
        Assert.Equal(string.Concat(Enumerable.Range(first, 10).Select(n => n + ",qr,cut;")), order);
    }

    [Fact]
    public void fillingapartlypaidmethodaddswhatisowedandthecentexacttotalenablespay()
    {
        using var a = new app();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), "Plein:12.1:0:0:0;Réduit:12.2:0:0:0", capacity: "Place:100");
        addres(a, show, "Zoé", "Martin", "0;1");
        open(a, 1);
        openpap(a, "Zoé", "printandpaybutton", 2);
        a.click("selall");
        // 10 is typed first, so the all button must add the missing 14.30 instead of replacing the
        // amount, giving 12.1 + 12.2 = 24.30.
        screen.type(methods(a)[0].amount, "10");
        press(a, child(methods(a)[0], "allbutton"));
        Assert.Equal(24.3.ToString("0.00"), methods(a)[0].amount.text);
        a.frames(1);
        Assert.True(a.get<Button>("printandpaybutton").interactable);
    }

    [Fact]
    public void apayrefusedafterthejournalprintsnothingandreverseseachvatrate()
    {
        using var a = new app();
        useprinter();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        int id = addres(a, show, "Zoé", "Martin", "0;1");
        open(a, 1);
        openpap(a, "Zoé", "printandpaybutton", 2);
        a.click("selall");
        press(a, child(methods(a)[0], "allbutton"));
        // The reservation is deleted on the server before pay, so the pay request fails once its
        // journal row is written.
        Assert.StartsWith("*OKI*", a.send("DELETERES*1*" + id + "*1*" + show));
        a.click("printandpaybutton");
        a.until(() => lastjournal(a)[12].StartsWith("remboursement paiement"));
        a.frames(10);
        string f(double d) => d.ToString("0.00");
        // The reversal negates each rate's share: Plein 20 at 20% as -16.67 and -3.33, Réduit 12.5
        // at 5.5% as -11.85 and -0.65, total -32.5.
        Assert.Equal(new[] { f(-16.67) + ";" + f(-11.85), f(20) + ";" + f(5.5), f(-3.33) + ";" + f(-0.65), f(-32.5) }, lastjournal(a).Skip(4).Take(4));
        // No ticket is printed and none is marked printed.
        Assert.Equal(0, count(printed(a), raster));
        Assert.All(tickets(a), t => Assert.False(t.printed));
    }

    [Fact]
    public void printandpayopenedwhilethelistreloadsshowsitserror()
    {
        using var a = new app();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        addres(a, show, "Zoé", "Martin", "0");
        open(a, 1);
        addres(a, show, "Alice", "Durand", "1");
        // A nonzero currequest means a server request is pending, so print and pay is pressed
        // while the list reloads.
        a.until(() => a.get<pcloud>("pcloud").currequest != 0);
        press(a, child(row(a, "Zoé"), "printandpaybutton"));
        a.until(() => a.find("errdlgtxt") != null);
        Assert.Contains("ongetpmerr", a.text("errdlgtxt"));
    }

    [Fact]
    public void reprintprintsthechosenticketsagainwiththeirstorednumbers()
    {
        using var a = new app();
        useprinter();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        int id = addres(a, show, "Zoé", "Martin", "0;1");
        pay(a, show, id, "1001;1002", "32.5$1$2025-02-01 10:00:00$1");
        open(a, 1);
        openpap(a, "Zoé", "printandpaybutton", 2);
        // Reprint needs at least one printed ticket picked.
        Assert.False(a.get<Button>("reprintbutton").interactable);
        // Only the second ticket is picked, so only 1002 with suffix .002 prints, under its stored
        // number.
        press(a, tickets(a)[1].selectedafterprint.gameObject);
        a.frames(1);
        a.click("reprintbutton");
        a.until(() => count(printed(a), raster) == 1);
        byte[] p = printed(a);
        Assert.Equal(1, count(p, printerline("   Ticket numéro : 1002\n")));
        Assert.Equal(0, count(p, printerline("   Ticket numéro : 1001\n")));
        Assert.Equal(1, count(p, printerline("     Réservation : " + id + ".002\n")));
        Assert.Null(a.find("tickets"));
        // No ADDTICKET request reaches the server, so a reprint takes no new numbers.
        Assert.DoesNotContain("ADDTICKET", a.serverlog);
    }

    [Fact]
    public void refundwritesanegativejournalrowthenmarksthechosenticketsrefunded()
    {
        using var a = new app();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        int id = addres(a, show, "Zoé", "Martin", "0;1");
        pay(a, show, id, "1001;1002", "32.5$1$2025-02-01 10:00:00$1");
        open(a, 1);
        openpap(a, "Zoé", "refundbutton", 2);
        // In refund mode the pay button is hidden.
        Assert.False(child(a.find("printandpay").transform, "printandpaybutton").activeSelf);
        press(a, tickets(a)[0].selectedafterprint.gameObject);
        // Ticket 0 is the Plein seat at 20, refunded through the second method.
        press(a, child(methods(a)[1], "allbutton"));
        a.frames(1);
        Assert.Equal(20.0.ToString("0.00"), a.text("toberefund"));
        a.click("refundbutton");
        // The refund flags become "1;" once the first seat is marked refunded.
        a.until(() => stored(a, show, id)[16] == "1;");
        string[] r = stored(a, show, id);
        string[] refund = r[10].Split(';')[1].Split('$');
        // The refund is appended to the payment field after ';' as -20 with method value 2.
        Assert.Equal(new[] { "-20", "2" }, refund.Take(2));
        string[] j = lastjournal(a);
        // Only the 20% rate appears, since only the Plein ticket is refunded: -16.67 without VAT,
        // -3.33 VAT, -20 in all, ticket 1001.
        Assert.Equal(new[] { (-16.67).ToString("0.00"), 20.0.ToString("0.00"), (-3.33).ToString("0.00"), (-20.0).ToString("0.00"), "tickets:1001" }, j.Skip(4).Take(5));
        Assert.Equal("remboursement ticket(s)", j[12]);
        a.until(() => a.find("tickets") == null && rows(a).Length == 1 && row(a, "Zoé").place.text.Contains("(1 remboursés)"));
    }

    /// <summary>
    /// Reads the server seed, asserts that the text to replace is present so a changed seed fails
    /// here instead of silently keeping the old data, and returns the edited seed for a new app.
    /// </summary>
    static string seed(string replace, string with)
    {
        string s = File.ReadAllText(Path.Combine(app.root, "stubs", "server", "seed.txt"));
        Assert.Contains(replace, s);
        return s.Replace(replace, with);
    }

    [Fact]
    public void aclerkwithreservationprintingonlyseesnoaddeditdeleteorrefund()
    {
        // Adds a second user with status RRESA before the admin line.
        using var a = new app(seed("user|1|1|Admin", "user|2|1|Rita|Resa|rita@venue.example|||RRESA||||secret\nuser|1|1|Admin"));
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        int id = addres(a, show, "Zoé", "Martin", "0");
        addres(a, show, "Alice", "Durand", "1");
        pay(a, show, id, "1001", "20$1$2025-02-01 10:00:00$1");
        a.login("rita@venue.example", "secret");
        a.click("reservbutton");
        a.until(() => a.find("showdd") != null && a.get<Dropdown>("showdd").options.Count > 1);
        a.pick("showdd", 1);
        a.until(() => rows(a).Length == 2);
        a.frames(2);
        Assert.Null(a.find("addreservebutton"));
        // On each row, printed or not, print and pay is the only one of the four buttons shown.
        Assert.All(rows(a), r => Assert.Equal(new[] { "printandpaybutton" },
            new[] { "printandpaybutton", "editbutton", "deletebutton", "refundbutton" }.Where(b => child(r, b).activeSelf)));
    }

    [Fact]
    public void eachpaymentrowfillsandaddstoitsownmethodwhenadeletedonesitsbetween()
    {
        // Inserts a Chèque line, whose last field is 1, between cash and CB and renumbers CB with
        // 5 in place of its first 0; the list below leaves Chèque out.
        using var a = new app(seed("pm|2|1|CB|1E90FF|0|0", "pm|2|1|Chèque|FFD700|0|1\npm|3|1|CB|1E90FF|5|0"));
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        addres(a, show, "Zoé", "Martin", "0;1");
        open(a, 1);
        openpap(a, "Zoé", "printandpaybutton", 2);
        Assert.Equal(new[] { "Espèces", "CB" }, methods(a).Select(m => m.title.text));
        press(a, tickets(a)[0].selected.gameObject);
        // The plus button adds 5.00 to CB for the selected Plein ticket at 20.
        press(a, child(methods(a)[1], "plusbutton"));
        Assert.Equal(5.0.ToString("0.00"), methods(a)[1].amount.text);
        // The cash all button takes only the 15 still owed.
        press(a, child(methods(a)[0], "allbutton"));
        Assert.Equal(15.0.ToString("0.00"), methods(a)[0].amount.text);
        press(a, child(methods(a)[1], "zerobutton"));
        Assert.Equal("", methods(a)[1].amount.text);
        // With cash holding 15, CB's all button fills the remaining 5.
        press(a, child(methods(a)[1], "allbutton"));
        Assert.Equal(5.0.ToString("0.00"), methods(a)[1].amount.text);
    }

    // Refund flags hold "1" for a refunded seat and "0" or "" otherwise; a refunded seat that was
    // never printed is not taken off the printed count.
    [Fact]
    public void thestatscountonlyrefundedseatsandtakeoffonlyprintedonesfromprinted()
    {
        using var a = new app();
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), prices, capacity: places);
        int zoe = addres(a, show, "Zoé", "Martin", "0;0");
        int bob = addres(a, show, "Bob", "Albert", "2;2");
        // Zoé's two Place seats are both printed and only the first is refunded ("1;0"); Bob's two
        // Table seats have only the first printed ("1003;0") and both are refunded.
        pay(a, show, zoe, "1001;1002", "40$1$2025-02-01 10:00:00$1");
        pay(a, show, bob, "1003;0", "30$1$2025-02-01 10:00:00$1");
        Assert.StartsWith("*OKI*", a.send("REFUND*1*1*" + zoe + "*40$1$2025-02-01 10:00:00$1*1;0*" + show));
        Assert.StartsWith("*OKI*", a.send("REFUND*1*1*" + bob + "*30$1$2025-02-01 10:00:00$1*1;1*" + show));
        open(a, 2);
        string stats = a.get<TMP_Text>("stats").text;
        // Reserved Place leaves out the refunded seat: 2 - 1 = 1.
        Assert.StartsWith("Réservés: 1/100 Place", stats);
        // Printed Table is 1 printed minus 1 printed and refunded = 0; Bob's unprinted refunded
        // seat is not taken off, which would give -1.
        Assert.Contains("\nImprimés : 1/2 Place <color=red>(100%)</color> Remboursés : 1, 0/2 Table <color=#005500>(50%)</color> Remboursés : 2", stats);
    }

    // A tariff with fewer than five fields gets no row, so the rows after it are found by type.
    [Fact]
    public void editingshowseachtariffcountonitsownrowwhenanearliertariffhasnorow()
    {
        using var a = new app();
        // "Libre:0" comes first, so the seat indexes shift by one: 1 is Plein, 2 Réduit and 3
        // Table.
        int show = a.addshow("Le Misanthrope", DateTime.Today.AddDays(30).AddHours(20.5), "Libre:0;" + prices, capacity: places);
        addres(a, show, "Zoé", "Martin", "1;2;2;3");
        open(a, 1);
        press(a, child(row(a, "Zoé"), "editbutton"));
        a.until(() => a.find("totalinfos") != null && a.text("totalinfos") != "Contenu: 0€ (0 éléments)");
        // Seats "1;2;2;3" give one Plein, two Réduit and one Table on rows 0 to 2; 20 + 25 + 30 =
        // 75€ for 4 seats.
        Assert.Equal(new[] { "1", "2", "1" }, a.find("reserveitems").GetComponentsInChildren<reseveitemref>().Select(r => r.ifnumber.text));
        Assert.Equal("Contenu: 75€ (4 éléments)", a.text("totalinfos"));
    }
}
