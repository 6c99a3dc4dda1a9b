// Scene 2, shows part: the show list and its filters, adding, editing under the lock, cloning,
// deleting, the VAT change journal and the team SMS.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds its own app and checks both the show dropdown and the fields GETSHOWS returns.
/// </summary>
public class shows
{
    /// <summary>
    /// Dates on the dropdown and in the date fields are formatted in French culture.
    /// </summary>
    static readonly CultureInfo fr = new CultureInfo("fr-FR");

    // The one tariff of the shows put on the server.
    const string plein = "Plein:20:0:0:100";

    // The owner's shows as the server holds them: one field array per show.
    static string[][] stored(app a)
    {
        // Substring(5) drops "*OKI*"; an empty rest means no shows, which Split would otherwise
        // turn into one empty record.
        string answer = a.send("GETSHOWS*1").Substring(5);
        return answer.Length == 0 ? new string[0][] : answer.Split('\x01').Select(r => r.Split('\x02')).ToArray();
    }

    static string[] stored(app a, string name)
    {
        // Throws unless exactly one show has that name.
        return stored(a).Single(s => s[1] == name);
    }

    // Logs in, opens scene 2 and waits for the show list.
    static void open(app a)
    {
        a.login();
        a.click("reservbutton");
        a.until(() => a.find("addshowbutton") != null);
        a.idle();
    }

    static string[] options(app a)
    {
        // Skips the placeholder at index 0.
        return a.get<Dropdown>("showdd").options.Skip(1).Select(o => o.text).ToArray();
    }

    static void select(app a, string name)
    {
        Dropdown dd = a.get<Dropdown>("showdd");
        // Labels end with a space and the show name; the wait needs the edit button and the
        // reservation list of the picked show.
        a.pick("showdd", dd.options.FindIndex(o => o.text.EndsWith(" " + name)));
        a.until(() => a.find("editshowbutton") != null && a.find("reservelist") != null);
    }

    static string selected(app a)
    {
        Dropdown dd = a.find("showdd")?.GetComponent<Dropdown>();
        // Empty when the dropdown is gone or still on its placeholder.
        return dd != null && dd.value > 0 ? dd.options[dd.value].text : "";
    }

    // Opens the properties of the selected show and waits for its lists.
    static void edit(app a)
    {
        a.click("editshowbutton");
        // Company options fill in after the form opens, so they show the form is loaded.
        a.until(() => a.find("showprops") != null && a.get<Dropdown>("companydd").options.Count > 0);
        a.idle();
    }

    static void typeat(app a, string name, int i, string text)
    {
        // Rows of a list repeat the same field names, and i picks the row in screen order.
        screen.type(a.findall(name)[i].GetComponent<InputField>(), text);
        a.frames(1);
    }

    static void pickat(app a, string name, int i, int value)
    {
        screen.pick(a.findall(name)[i].GetComponent<Dropdown>(), value);
        a.frames(1);
    }

    [Fact]
    public void listsshowsbydatewithroomandfilters()
    {
        using var a = new app();
        DateTime day = DateTime.Today.AddDays(3).AddHours(20);
        a.addshow("Hamlet", day.AddDays(2), plein, capacity: "Place:100", duree: 60);
        a.addshow("Phèdre", day, plein, capacity: "Place:100", duree: 60);
        // Tartuffe is five days past, so it stays hidden until dontshowdesuet is clicked.
        a.addshow("Tartuffe", DateTime.Today.AddDays(-5).AddHours(20), plein, capacity: "Place:100", duree: 60);
        open(a);
        // Field 2 of the first room is the room name the labels show.
        string room = a.send("GETROOMS*1").Substring(5).Split('\x01')[0].Split('\x02')[2];
        // Labels are date, room and name, sorted by date: Phèdre comes two days before Hamlet.
        Assert.Equal(new[] { day.ToString(fr) + " " + room + " Phèdre", day.AddDays(2).ToString(fr) + " " + room + " Hamlet" }, options(a));
        Assert.Equal("Choisissez un spectacle...", a.get<Dropdown>("showdd").options[0].text);

        a.click("dontshowdesuet");
        // The fr-FR date holds one space, so with a one-word room the name is the fourth piece of
        // Split(' ', 4).
        Assert.Equal(new[] { "Tartuffe", "Phèdre", "Hamlet" }, options(a).Select(o => o.Split(' ', 4)[3]));
        // The name filter ignores case: "ph" keeps only Phèdre.
        a.type("filtre", "ph");
        Assert.Equal(new[] { "Phèdre" }, options(a).Select(o => o.Split(' ', 4)[3]));
        a.type("filtre", "");
        // The room filter also matches the lower-cased room name.
        a.type("filtreroom", room.ToLowerInvariant());
        Assert.Equal(3, options(a).Length);
        a.type("filtreroom", "zz");
        Assert.Empty(options(a));
    }

    [Fact]
    public void addsashowwithitslistsandselectsit()
    {
        using var a = new app();
        int actor = a.adduser(email: "acteur@venue.example", phone: "0612345678", status: "ACTOR", password: "pw");
        a.send("ADDCOMPANY*1*1*" + string.Join("\x01", "Les Tréteaux", "", "", "", "", "", "", ""));
        open(a);
        a.click("addshowbutton");
        a.until(() => a.find("showprops") != null && a.get<Dropdown>("companydd").options.Count > 1);
        a.idle();
        a.type("showname", "Ondine");
        // OK stays hidden while room and company are unpicked.
        Assert.Null(a.find("showpropsok"));
        a.pick("roomdd", 1);
        a.pick("companydd", 1);

        DateTime day = DateTime.Today.AddDays(40);
        a.click("dtbutton");
        a.until(() => a.find("dtpicker") != null);
        a.frames(2);
        // Pages forward until the header shows the target month and year.
        while (!a.text("month").StartsWith(day.ToString("MMMM yyyy", fr)))
        {
            a.click("nextmonth");
        }
        a.click("day" + day.Day);
        a.type("time", "20:30");
        a.click("dtpickerok");
        Assert.Equal(day.AddHours(20).AddMinutes(30).ToString(fr), a.text("dt"));

        a.click("addtvaprcbutton");
        a.click("addtvaprcbutton");
        typeat(a, "ifatva", 0, "5.5");
        typeat(a, "ifatva", 1, "20");
        a.click("addcatandcap");
        a.click("addcatandcap");
        typeat(a, "ifcatname", 0, "Place");
        typeat(a, "ifcatcapacity", 0, "80");
        typeat(a, "ifcatname", 1, "Table");
        typeat(a, "ifcatcapacity", 1, "10");
        a.click("addprice");
        a.click("addprice");
        typeat(a, "ifname", 0, "Plein");
        typeat(a, "ifprice", 0, "22");
        // VAT choice 1 is the second rate typed, 20, stored as index 1 in "Plein:22:0:1:80".
        pickat(a, "ddtva", 0, 1);
        typeat(a, "ifcapacity", 0, "80");
        typeat(a, "ifname", 1, "Table");
        typeat(a, "ifprice", 1, "15");
        // Type 1 puts Table in the second category, the third field of its tariff.
        pickat(a, "ddtype", 1, 1);
        typeat(a, "ifcapacity", 1, "10");
        a.click("addteam");
        a.pick("ddpeople", a.get<Dropdown>("ddpeople").options.FindIndex(o => o.text.StartsWith("Jean Martin")));
        a.pick("ddmode", 2);
        a.type("ifvalue", "150");
        a.type("dauteur", "10");
        // A comma decimal is accepted and stored as "1.5".
        a.type("frais", "1,5");
        a.type("duration", "95");
        a.type("shortdesc", "Conte");
        a.click("showpropsok");
        a.until(() => selected(a).EndsWith(" Ondine"));

        string[] s = stored(a, "Ondine");
        Assert.Equal(day.AddHours(20).AddMinutes(30).ToString("yyyy-MM-dd HH:mm:ss"), s[3]);
        // Each tariff gains a sixth field, its colour, added by the form.
        Assert.Equal("Plein:22:0:1:80:4286611584;Table:15:1:0:10:4286611584", s[5]);
        Assert.Equal("5.5;20", s[6]);
        Assert.Equal(new[] { "10", "1.5", "Conte" }, new[] { s[7], s[8], s[9] });
        // The team member is stored as user id, mode 2, value 150, role, then 0.
        Assert.Equal(actor + ":2:150:Comédien:0", s[15]);
        Assert.Equal(new[] { "95", "Place:80;Table:10" }, new[] { s[16], s[18] });
        Assert.NotEqual("-1", s[2]);
    }

    [Fact]
    public void addopensanemptyform()
    {
        using var a = new app();
        int id = a.addshow("Polyeucte", DateTime.Today.AddDays(9).AddHours(20), plein, capacity: "Place:100", duree: 60);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        // With ticket 1001 paid, the show's edit form below has no VAT add button.
        a.send("ADDRES*1*1*" + string.Join("\x01", id.ToString(), "Anne", "Roy", "", "", now, "", "0", "1001", "20$1$" + now + "$1", "", "email:" + now));
        open(a);
        select(a, "Polyeucte");
        a.until(() => a.get<pcloud>("pcloud").p_reserves.Count == 1);
        edit(a);
        Assert.Null(a.find("addtvaprcbutton"));
        a.click("showpropscancel");
        a.until(() => a.find("showprops") == null);
        // Adding after that edit must not carry the show's values: name blank and editable, VAT
        // button back, no tariff or category rows.
        a.click("addshowbutton");
        a.until(() => a.find("showprops") != null && a.get<Dropdown>("companydd").options.Count > 0);
        Assert.Equal("", a.text("showname"));
        Assert.True(a.get<InputField>("showname").interactable);
        Assert.NotNull(a.find("addtvaprcbutton"));
        Assert.Null(a.find("ifname"));
        Assert.Null(a.find("ifcatname"));
    }

    [Fact]
    public void typedrowsstayandtariffsfollowtherateswhenrowsareaddedordeleted()
    {
        using var a = new app();
        open(a);
        a.click("addshowbutton");
        a.until(() => a.find("showprops") != null && a.get<Dropdown>("companydd").options.Count > 0);
        a.click("addprice");
        typeat(a, "ifname", 0, "Plein");
        a.click("addprice");
        typeat(a, "ifname", 1, "Réduit");
        a.click("addtvaprcbutton");
        typeat(a, "ifatva", 0, "5.5");
        // Deleting a tariff row or a rate keeps the values typed in the rows that remain.
        a.click("deleteprice");
        a.click("addtvaprcbutton");
        typeat(a, "ifatva", 1, "20");
        a.click("deletetva");
        // The tariffs' VAT dropdown lists only the rates left.
        Assert.Equal(new[] { "5.5" }, a.get<Dropdown>("ddtva").options.Select(o => o.text));
        a.click("addcatandcap");
        typeat(a, "ifcatname", 0, "Place");
        a.click("addcatandcap");
        typeat(a, "ifcatname", 1, "Table");
        a.click("deletecat");
        Assert.Equal(new[] { "Plein" }, a.findall("ifname").Select(g => g.GetComponent<InputField>().text));
        Assert.Equal(new[] { "Place" }, a.findall("ifcatname").Select(g => g.GetComponent<InputField>().text));
    }

    [Fact]
    public void editsunderthelockandcancelchangesnothing()
    {
        using var a = new app();
        int id = a.addshow("Bérénice", DateTime.Today.AddDays(9).AddHours(20), plein, capacity: "Place:100", duree: 60);
        open(a);
        select(a, "Bérénice");
        edit(a);
        // Opening the form asks the server for the lock.
        Assert.Contains("CMD ISSHOWLOCKED", a.serverlog);
        // While held, the lock answer starts with today's date and ends with ";1;0".
        a.until(() => a.send("ISSHOWLOCKED*1*" + id).StartsWith("*OKI*" + DateTime.Today.ToString("yyyy-MM-dd")));
        Assert.Matches(";1;0$", a.send("ISSHOWLOCKED*1*" + id));
        a.type("showname", "Andromaque");
        a.type("frais", "3");
        a.click("showpropscancel");
        a.until(() => a.find("showprops") == null);
        a.idle();
        // Cancel releases the lock (";-1;1") and stores nothing: the fee in field 8 is still "0".
        Assert.Equal("*OKI*;-1;1", a.send("ISSHOWLOCKED*1*" + id));
        Assert.Equal("0", stored(a, "Bérénice")[8]);

        edit(a);
        a.type("showname", "Andromaque");
        a.type("frais", "3");
        a.click("showpropsok");
        a.until(() => selected(a).EndsWith(" Andromaque"));
        Assert.Equal("3", stored(a, "Andromaque")[8]);
        // Saving releases the lock too.
        Assert.Equal(";-1;1", a.send("ISSHOWLOCKED*1*" + id).Substring(5));
    }

    [Fact]
    public void ashowlockedbyanotheruserdoesnotopen()
    {
        using var a = new app();
        int id = a.addshow("Britannicus", DateTime.Today.AddDays(9).AddHours(20), plein, capacity: "Place:100", duree: 60);
        int other = a.adduser(email: "regie@venue.example", status: "ASHOW", password: "pw");
        // Another user holds the lock, so the form does not open and the error names that user.
        a.send("LOCKSHOW*1*" + other + "*" + id);
        open(a);
        select(a, "Britannicus");
        a.click("editshowbutton");
        a.until(() => a.find("errdlg") != null);
        Assert.Contains("L'utilisateur regie@venue.example est en train de modifier", a.text("errdlgtxt"));
        Assert.Null(a.find("showprops"));
    }

    [Fact]
    public void clonesashowonceandtoseveraldates()
    {
        using var a = new app();
        DateTime dt = DateTime.Today.AddDays(1).AddHours(20).AddMinutes(45);
        a.addshow("Cinna", dt, plein, capacity: "Place:100", duree: 60);
        open(a);
        select(a, "Cinna");
        a.click("cloneshowbutton");
        a.until(() => a.find("showprops") != null && a.get<Dropdown>("companydd").options.Count > 0);
        a.idle();
        Assert.Equal("Cinna", a.text("showname"));
        // The clone keeps the source's fields but takes a date one day later.
        a.type("dt", dt.AddDays(1).ToString(fr));
        a.click("showpropsok");
        a.until(() => selected(a).StartsWith(dt.AddDays(1).ToString(fr)));
        Assert.Equal(2, stored(a).Count(s => s[1] == "Cinna"));

        select(a, "Cinna");
        a.click("clone2showbutton");
        a.until(() => a.find("datesselection") != null);
        a.frames(2);
        a.click("nextmonth");
        // Days 3, 5 and 7 of next month, then 5 again, which unpicks it: only 3 and 7 are cloned,
        // making four shows.
        a.click("day3");
        a.click("day5");
        a.click("day7");
        a.click("day5");
        // A picked day shows its number in brackets.
        Assert.Equal("[3]", a.find("day3").GetComponentInChildren<Text>().text);
        a.click("clone2ok");
        a.until(() => stored(a).Count(s => s[1] == "Cinna") == 4 && a.find("datesselection") == null);
        DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1);
        string[] dates = stored(a).Where(s => s[1] == "Cinna").Select(s => s[3]).ToArray();
        // Each clone keeps the source's time of day.
        Assert.Contains(month.AddDays(2).Add(dt.TimeOfDay).ToString("yyyy-MM-dd HH:mm:ss"), dates);
        Assert.Contains(month.AddDays(6).Add(dt.TimeOfDay).ToString("yyyy-MM-dd HH:mm:ss"), dates);
    }

    [Fact]
    public void deletesashowafterconfirmation()
    {
        using var a = new app();
        a.addshow("Esther", DateTime.Today.AddDays(9).AddHours(20), plein, capacity: "Place:100", duree: 60);
        a.addshow("Athalie", DateTime.Today.AddDays(10).AddHours(20), plein, capacity: "Place:100", duree: 60);
        open(a);
        select(a, "Esther");
        a.click("deleteshowbutton");
        Assert.Equal("Voulez-vous vraiment supprimer ce spectacle ?", a.text("okcanceldlgtxt"));
        // Cancel leaves both shows on the server.
        a.click("dlgcancel");
        a.idle();
        Assert.Equal(2, stored(a).Length);
        a.click("deleteshowbutton");
        a.click("dlgok");
        a.until(() => stored(a).Length == 1 && options(a).Length == 1);
        Assert.Equal("Athalie", stored(a)[0][1]);
    }

    [Fact]
    public void avatchangeonpaidticketsisjournaled()
    {
        using var a = new app();
        // Plein 20 at VAT index 0 and Réduit 10 at index 1; the journal below lists the rates as
        // 5.5 and 20.
        int id = a.addshow("Mithridate", DateTime.Today.AddDays(9).AddHours(20), "Plein:20:0:0:100;Réduit:10:0:1:100", capacity: "Place:100", duree: 60);
        open(a);
        select(a, "Mithridate");
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        int res = int.Parse(a.send("ADDRES*1*1*" + string.Join("\x01", id.ToString(), "Anne", "Roy", "", "", now, "", "0;1", "0;0", "", "", "email:" + now)).Substring(5));
        a.send("PAY*1*1*" + res + "*30$1$" + now + "$1*1001;1002*" + id);
        // Counted on the raw answer: the "*OKI*" prefix only sits in the first record, so the
        // count still lines up with Skip after Substring(5).
        int journal = a.send("GETTRANSACTIONS*1").Split('\x01').Length;
        pcloud cloud = a.get<pcloud>("pcloud");
        a.until(() => cloud.p_reserves.Count == 1 && cloud.p_reserves[0].printed == "1001;1002" && a.find("editshowbutton") != null);
        edit(a);
        Assert.Null(a.find("addtvaprcbutton"));
        // Swaps the two tariffs' rates while tickets are paid, which asks for confirmation on OK.
        pickat(a, "ddtva", 0, 1);
        pickat(a, "ddtva", 1, 0);
        a.click("showpropsok");
        a.until(() => a.find("okcanceldlg") != null);
        Assert.StartsWith("Le taux de tva a été modifié", a.text("okcanceldlgtxt"));
        a.click("dlgok");
        a.until(() => stored(a, "Mithridate")[5] == "Plein:20:0:1:100:4286611584;Réduit:10:0:0:100:4286611584");

        string[][] rows = a.send("GETTRANSACTIONS*1").Substring(5).Split('\x01').Skip(journal).Select(r => r.Split('\x02')).ToArray();
        Assert.Equal(2, rows.Length);
        // The first row cancels the old split: Plein 20 at 5.5% as -18.96 and -1.04, Réduit 10 at
        // 20% as -8.33 and -1.67, -30 in all.
        Assert.Equal(new[] { "-18.96;-8.33", "5.50;20.00", "-1.04;-1.67", "-30.00", "tickets:1001,1002" }, rows[0][4..9]);
        Assert.Contains("annulation", rows[0][12]);
        // The second row books the new split: Plein at 20% as 16.67 and 3.33, Réduit at 5.5% as
        // 9.48 and 0.52.
        Assert.Equal(new[] { "16.67;9.48", "20.00;5.50", "3.33;0.52", "30.00", "tickets:1001,1002" }, rows[1][4..9]);
        // Field 10 carries the reservation id.
        Assert.Contains("id res:" + res, rows[1][10]);
    }

    // A show of two tariffs with one reservation paid (tickets 1001 and 1002), open in its
    // properties with the two tariffs' VAT rates swapped.
    static int swapvatonpaidshow(app a, string name, bool unpaid = false)
    {
        int id = a.addshow(name, DateTime.Today.AddDays(9).AddHours(20), "Plein:20:0:0:100;Réduit:10:0:1:100", capacity: "Place:100", duree: 60);
        open(a);
        select(a, name);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        string res = string.Join("\x01", id.ToString(), "Anne", "Roy", "", "", now, "", "0;1", "0;0", "", "", "email:" + now);
        // Adds the reservation and pays tickets 1001 and 1002 in one line, reading the new id
        // after "*OKI*".
        a.send("PAY*1*1*" + a.send("ADDRES*1*1*" + res).Substring(5) + "*30$1$" + now + "$1*1001;1002*" + id);
        if (unpaid)
        {
            // A second reservation with the same seats, left unpaid and unprinted.
            a.send("ADDRES*1*1*" + res);
        }
        int journal = a.send("GETTRANSACTIONS*1").Split('\x01').Length;
        pcloud cloud = a.get<pcloud>("pcloud");
        // Waits until the client has loaded the reservations with the paid one first and its
        // printed numbers in place.
        a.until(() => cloud.p_reserves.Count == (unpaid ? 2 : 1) && cloud.p_reserves[0].printed == "1001;1002" && a.find("editshowbutton") != null);
        edit(a);
        pickat(a, "ddtva", 0, 1);
        pickat(a, "ddtva", 1, 0);
        return journal;
    }

    // Confirms the VAT change and returns the tickets field of each journal row written since.
    static string[] journaledtickets(app a, string name, int journal)
    {
        a.click("showpropsok");
        a.until(() => a.find("okcanceldlg") != null);
        a.click("dlgok");
        a.until(() => stored(a, name)[5] == "Plein:20:0:1:100:4286611584;Réduit:10:0:0:100:4286611584");
        // Field 8 of each new row is its ticket list.
        return a.send("GETTRANSACTIONS*1").Substring(5).Split('\x01').Skip(journal).Select(r => r.Split('\x02')[8]).ToArray();
    }

    [Fact]
    public void avatchangejournalsonlyprintedseats()
    {
        using var a = new app();
        int journal = swapvatonpaidshow(a, "Pharnace", true);
        // Both rows name only 1001 and 1002, so the unpaid reservation's seats add nothing.
        Assert.Equal(new[] { "tickets:1001,1002", "tickets:1001,1002" }, journaledtickets(a, "Pharnace", journal));
    }

    [Fact]
    public void arefusedokkeepsthevatchange()
    {
        using var a = new app();
        int journal = swapvatonpaidshow(a, "Xipharès");
        // A non-numeric value makes OK refuse and keep the form open; after the value is corrected
        // OK still journals two rows, so the VAT swap was kept.
        a.type("dauteur", "huit");
        a.click("showpropsok");
        a.idle();
        Assert.NotNull(a.find("showprops"));
        a.type("dauteur", "8");
        Assert.Equal(2, journaledtickets(a, "Xipharès", journal).Length);
    }

    [Fact]
    public void smstoashowwithnoteamsaysnobodyisconcerned()
    {
        using var a = new app();
        a.addshow("Polyeucte", DateTime.Today.AddDays(9).AddHours(20), plein, capacity: "Place:100", duree: 60);
        open(a);
        select(a, "Polyeucte");
        edit(a);
        a.click("sendsmstoteambutton");
        Assert.Equal("Aucun équipier concerné", a.text("okdlgtxt"));
    }

    [Fact]
    public void thenameofashowwithpaidticketstakesnotyping()
    {
        using var a = new app();
        int id = a.addshow("Mithridate", DateTime.Today.AddDays(9).AddHours(20), plein, capacity: "Place:100", duree: 60);
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        int res = int.Parse(a.send("ADDRES*1*1*" + string.Join("\x01", id.ToString(), "Anne", "Roy", "", "", now, "", "0", "0", "", "", "email:" + now)).Substring(5));
        a.send("PAY*1*1*" + res + "*20$1$" + now + "$1*1001*" + id);
        open(a);
        select(a, "Mithridate");
        edit(a);
        // The name field is disabled once a ticket is paid, and a.type rejects it with
        // ArgumentException.
        Assert.Contains("input showname \"Mithridate\" (disabled)", a.show());
        Assert.Equal("control is disabled", Assert.Throws<ArgumentException>(() => a.type("showname", "Andromaque")).Message);
        Assert.Equal("Mithridate", a.text("showname"));
    }

    [Fact]
    public void atariffscolourpickedissavedandshownagain()
    {
        using var a = new app();
        a.addshow("Polyeucte", DateTime.Today.AddDays(9).AddHours(20), plein, capacity: "Place:100", duree: 60);
        open(a);
        select(a, "Polyeucte");
        edit(a);
        a.click("setcolor");
        a.type("colorvalue", "FF8000");
        a.click("colorok");
        a.click("showpropsok");
        // The colour adds a sixth field to the tariff.
        a.until(() => stored(a, "Polyeucte")[5] == "Plein:20:0:0:100:4278223103");
        a.idle();
        edit(a);
        // Reopening the form shows the saved colour again.
        Assert.Contains("(color #FF8000)", a.show());
    }

    [Fact]
    public void textstheunconfirmedteamorsaysthereisnobody()
    {
        using var a = new app();
        int actor = a.adduser(email: "acteur@venue.example", phone: "0612345678", status: "ACTOR", password: "pw");
        int regis = a.adduser(email: "regis@venue.example", phone: "0698765432", status: "REGIS", password: "pw");
        int nophone = a.adduser(email: "auteur@venue.example", status: "ACTOR", password: "pw");
        // Iphigénie's three members are unconfirmed (last field 0), and one has no phone; Zaïre's
        // only member is confirmed (1).
        a.addshow("Iphigénie", DateTime.Today.AddDays(9).AddHours(20), plein, capacity: "Place:100", peoples: actor + ":2:100:Comédien:0;" + regis + ":2:80:Régisseur:0;" + nophone + ":2:80:Comédien:0", duree: 60);
        a.addshow("Zaïre", DateTime.Today.AddDays(10).AddHours(20), plein, capacity: "Place:100", peoples: actor + ":2:100:Comédien:1", duree: 60);
        open(a);
        select(a, "Zaïre");
        edit(a);
        a.click("sendsmstoteambutton");
        // A confirmed member gets no SMS, so there is nothing to send.
        Assert.Equal("Déjà confirmé pour Jean Martin.\n\nRien à envoyer", a.text("okdlgtxt"));
        a.click("dlgokonly");
        a.click("showpropscancel");
        a.until(() => a.find("showprops") == null);
        a.idle();

        select(a, "Iphigénie");
        edit(a);
        a.click("sendsmstoteambutton");
        Assert.Contains("ne possède pas de numéro", a.text("okcanceldlgtxt"));
        // The member without a phone is reported, which leaves 2 SMS.
        Assert.EndsWith("2 SMS à envoyer.\nContinuer ?", a.text("okcanceldlgtxt"));
        a.click("dlgok");
        // Numbers go out in international form, +33 in place of the leading 0.
        a.until(() => a.serverlog.Contains("SMS +33698765432 Bonjour Jean"));
        Assert.Contains("SMS +33612345678 Bonjour Jean", a.serverlog);
    }
}
