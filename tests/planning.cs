// Scene 4: the planning calendar: month view, navigation, a day's list, edit and add from a day.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Checks the planning scene's month calendar against shows that are put on the server before
/// login. open resets theplaning's static edit and clone ids, adds the shows through the callback,
/// logs in and waits for the month label, then waits for idle and three frames so the lists are
/// loaded. The tests then find day cells by their refday date among the active objects and press
/// them. Expected strings are built from server answers: the room code from GETROOMS and a person's
/// name from GETPEOPLES2. Other expected values are fixed French texts.
/// </summary>
public class planningtests
{
    /// <summary>
    /// First day of the current month. Offsets used below stay inside the month, up to AddDays(19),
    /// since every month has at least 28 days.
    /// </summary>
    static readonly DateTime month = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
    /// <summary>
    /// French culture matches the month names, long dates and list dates that the scene shows.
    /// </summary>
    static readonly CultureInfo fr = new CultureInfo("fr-FR");

    // Field `field` of the row whose id is `id` in a list the server answers.
    static string field(app a, string command, int id, int field)
    {
        // Skips the five-character prefix and matches field 0 against id. First throws when no row
        // has that id.
        return a.send(command).Substring(5).Split('\u0001').Select(r => r.Split('\u0002')).First(f => f[0] == id.ToString())[field];
    }

    // Logs in and opens the planning once its three lists are loaded.
    static app open(Action<app> shows, string seed = null)
    {
        var a = new app(seed);
        // These statics keep their values between tests, so they are reset before the shows are
        // added. A later test expects -1 again once an edit is saved.
        theplaning.editshowid = -1;
        theplaning.cloneshowid = -1;
        shows(a);
        a.login();
        a.click("planbutton");
        a.until(() => a.find("monthtxt") != null);
        a.idle();
        a.frames(3);
        return a;
    }

    static refday cell(DateTime day)
    {
        // Cells outside the month carry DateTime.MinValue, so a day in the month finds its own
        // cell. First throws when the day is not on the grid.
        return Engine.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<refday>()).First(r => r != null && r.dt == day);
    }

    static void press(app a, Component c)
    {
        screen.click(c.GetComponent<Button>());
        a.frames(2);
    }

    static string[] messages(app a)
    {
        return a.findall("messtxt").Select(g => g.GetComponent<TMP_Text>().text).ToArray();
    }

    // Waits for scene 2's show properties to be open with their lists.
    static void props(app a)
    {
        // Waiting for options in the company dropdown means the form's lists have arrived, not
        // just its panel.
        a.until(() => a.find("showprops") != null && a.get<Dropdown>("companydd").options.Count > 0);
        a.idle();
    }

    // A team entry without its confirmation flag (four fields) is shown unmarked.
    [Fact]
    public void themonthgridstartsonmondaywithshortlinesorangewhenunconfirmed()
    {
        DateTime day = month.AddDays(9);
        using var a = open(s =>
        {
            // The last field of a peoples entry is the confirmation flag. 0 is drawn orange, 1 is
            // plain, and Macbeth's four-field entry has no flag and stays unmarked.
            s.addshow("La nuit des rois", day.AddHours(20.5), tva: "5.5", peoples: "1:0:0:Comédien:0");
            s.addshow("Le cid", day.AddHours(15), tva: "5.5", peoples: "1:0:0:Comédien:1");
            s.addshow("Macbeth", day.AddDays(3).AddHours(18), tva: "5.5", peoples: "1:0:0:Comédien");
        });
        // Field 2 of room 1 is the room code, e.g. GS, which starts each line in a cell.
        string gs = field(a, "GETROOMS*1", 1, 2);
        // A cell line reads room, time and the title's initials: Macbeth gives M, Le cid LC and La
        // nuit des rois LNDR.
        Assert.Equal(gs + " 18:00 M", cell(day.AddDays(3)).infos.text);
        Assert.Equal(fr.DateTimeFormat.GetMonthName(month.Month), a.text("monthtxt").ToLower());
        Assert.Equal(month.Year.ToString(), a.text("yeartxt"));
        Transform first = a.find("weeks").transform.GetChild(0);
        // Monday-first offset. DayOfWeek counts Sunday as 0, so +6 mod 7 maps Monday to 0 and
        // Sunday to 6. A month starting on a Wednesday (3) gets two blank cells.
        int blanks = ((int)month.DayOfWeek + 6) % 7;
        Assert.Equal(7, first.childCount);
        Assert.Equal(month, first.GetChild(blanks).GetComponent<refday>().dt);
        Assert.All(Enumerable.Range(0, blanks), i => Assert.Equal(DateTime.MinValue, first.GetChild(i).GetComponent<refday>().dt));
        // Lines are sorted by time, so 15:00 comes before 20:30 whatever the order the shows were
        // added in.
        Assert.Equal(gs + " 15:00 LC\n<color=orange>" + gs + " 20:30 LNDR</color>", cell(day).infos.text);
        // A day with shows is drawn at 0.1 grey and an empty day at 0.4.
        Assert.Equal(new Color(0.1f, 0.1f, 0.1f), cell(day).GetComponent<Image>().color);
        Assert.Equal(new Color(0.4f, 0.4f, 0.4f), cell(day.AddDays(1)).GetComponent<Image>().color);
        Assert.True(cell(day).addbutton.activeSelf);
    }

    [Fact]
    public void monthandyearbuttonsredrawthegridfromtheloadedlists()
    {
        DateTime next = month.AddMonths(1);
        using var a = open(s => s.addshow("Hamlet", next.AddDays(4).AddHours(19), tva: "5.5"));
        string gs = field(a, "GETROOMS*1", 1, 2);
        // The log length taken here must be unchanged at the end, so month and year changes must
        // not send any request.
        int requests = a.serverlog.Length;
        a.click("nextmonth");
        Assert.Equal(fr.DateTimeFormat.GetMonthName(next.Month), a.text("monthtxt").ToLower());
        Assert.Equal(next.Year.ToString(), a.text("yeartxt"));
        Assert.Equal(gs + " 19:00 H", cell(next.AddDays(4)).infos.text);
        a.click("prevmonth");
        Assert.Equal(fr.DateTimeFormat.GetMonthName(month.Month), a.text("monthtxt").ToLower());
        // Back in the current month, its fifth day is empty because Hamlet is in the next month.
        Assert.Equal("", cell(month.AddDays(4)).infos.text);
        a.click("nextyear");
        Assert.Equal((month.Year + 1).ToString(), a.text("yeartxt"));
        Assert.NotNull(cell(month.AddYears(1)));
        a.click("prevyear");
        a.frames(1);
        Assert.Equal(month.Year.ToString(), a.text("yeartxt"));
        // Exactly one refday for the first of the month exists, even counting inactive objects, so
        // redraws leave no stale cells.
        Assert.Single(Engine.AllObjects().Select(g => g.GetComponent<refday>()), r => r != null && r.dt == month);
        Assert.Equal(requests, a.serverlog.Length);
    }

    [Fact]
    public void selectingadaylistsitsshowswithlongtextandcomments()
    {
        DateTime day = month.AddDays(9);
        using var a = open(s =>
        {
            s.addshow("La nuit des rois", day.AddHours(20.5), tva: "5.5", peoples: "1:0:0:Comédien:0");
            // With duree 0 the list shows (0min); La nuit des rois, added without duree, shows
            // 90min.
            s.addshow("Le cid", day.AddHours(15), tva: "5.5", peoples: "1:0:0:Régisseur:1", duree: 0);
        });
        string gs = field(a, "GETROOMS*1", 1, 2);
        // Fields 1 and 2 of person 1, joined by a space, form the name used in team lines.
        string who = field(a, "GETPEOPLES2*1", 1, 1) + " " + field(a, "GETPEOPLES2*1", 1, 2);
        press(a, cell(day));
        Assert.Equal(day.ToString("D", fr), a.text("curdaytxt"));
        // The Régisseur role appears lowercased in parentheses while Comédien adds nothing, and an
        // unconfirmed member gets a second, orange line marked Non confirmé.
        Assert.Equal(new[]
        {
            gs + " 15:00 Le cid (0min)  <size=12>" + who + " (régisseur)</size>\n",
            gs + " 20:30 La nuit des rois (90min)  <size=12>" + who + "</size>\n  <color=orange>" + who + " (Non confirmé)</color>",
        }, messages(a));
        press(a, cell(day.AddDays(1)));
        // A day with no show lists nothing.
        Assert.Empty(messages(a));
    }

    [Fact]
    public void overlapsinoneroomandateammemberintwoplacesturnred()
    {
        DateTime day = month.AddDays(11);
        DateTime other = day.AddDays(1);
        // A second room, PS, is appended to the default seed so that shows can be placed in
        // another room.
        string seed = System.IO.File.ReadAllText(System.IO.Path.Combine(app.root, "stubs", "server", "seed.txt"))
            + "\nroom|2|Petite salle|PS|Place:50|12 rue de l'Annexe, 75002 Paris|||1|\n";
        using var a = open(s =>
        {
            // Expected: Beta and Gamma are marked as overlapping each other, Alpha, which ends at
            // 15:00, is not, and Delta, at Gamma's hour but in PS, stays plain.
            s.addshow("Alpha", day.AddHours(14), tva: "5.5", duree: 60);
            s.addshow("Beta", day.AddHours(15), tva: "5.5", duree: 0);
            s.addshow("Gamma", day.AddHours(16), tva: "5.5", duree: 30);
            s.addshow("Delta", day.AddHours(16), tva: "5.5", room: 2, duree: 30);
            // Epsilon and Zeta on the next day share team member 1 in different rooms, so both
            // lines turn red.
            s.addshow("Epsilon", other.AddHours(10), tva: "5.5", peoples: "1:0:0:Comédien:1", duree: 60);
            s.addshow("Zeta", other.AddHours(20), tva: "5.5", peoples: "1:0:0:Comédien:1", room: 2, duree: 60);
        }, seed);
        string who = field(a, "GETPEOPLES2*1", 1, 1) + " " + field(a, "GETPEOPLES2*1", 1, 2);
        Assert.Equal("GS 14:00 A\n<color=red>GS 15:00 B</color>\n<color=red>GS 16:00 G</color>\nPS 16:00 D", cell(day).infos.text);
        Assert.Equal("<color=red>GS 10:00 E</color>\n<color=red>PS 20:00 Z</color>", cell(other).infos.text);
        press(a, cell(day));
        string[] m = messages(a);
        // Alpha's entry ends with its duration and has no warning line.
        Assert.EndsWith("(60min)\n", m[0]);
        Assert.EndsWith("\n  <color=red>Chevauchement avec Gamma</color>", m[1]);
        Assert.EndsWith("\n  <color=red>Chevauchement avec Beta</color>", m[2]);
        press(a, cell(other));
        Assert.All(messages(a), t => Assert.EndsWith("\n  <color=red>" + who + " (équipier à deux endroits différents)</color>", t));
    }

    [Fact]
    public void alistedshoweditbuttonopensitspropertiesontopandthecalendarreloadsafter()
    {
        DateTime day = month.AddDays(2);
        int id = 0;
        using var a = open(s =>
        {
            s.addshow("Premier", day.AddHours(10), tva: "5.5");
            id = s.addshow("Second", day.AddHours(18), tva: "5.5");
        });
        press(a, cell(day));
        // Second edit button of the day list; lines are sorted by time, so index 1 is the 18:00
        // show, Second.
        press(a, a.findall("editbutton")[1].GetComponent<Button>());
        props(a);
        Assert.Equal("Second", a.text("showname"));
        // The properties open over the planning, so the month label is still there.
        Assert.NotNull(a.find("monthtxt"));
        a.type("showname", "Second acte");
        a.click("showpropsok");
        // Saving reloads the calendar, and the cell line ends with the new initials, SA.
        a.until(() => cell(day).infos.text.EndsWith(" 18:00 SA"));
        Assert.Null(a.find("showprops"));
        Assert.Null(a.find("showdd"));
        Assert.Equal(-1, theplaning.editshowid);
        Assert.Contains("Second acte\u0002", a.send("GETSHOWS*1"));
    }

    [Fact]
    public void theaddbuttonliststheshowsbynameandokaddsacloneonthatday()
    {
        DateTime day = month.AddDays(19);
        using var a = open(s =>
        {
            s.addshow("Le cid", month.AddDays(3).AddHours(15), tva: "5.5");
            s.addshow("La nuit des rois", month.AddDays(5).AddHours(20.5), tva: "5.5");
        });
        string gs = field(a, "GETROOMS*1", 1, 2);
        press(a, cell(day).addbutton.GetComponent<Button>());
        // Two shows on the server give two choices.
        Assert.Equal(2, a.get<TMP_Dropdown>("showlist").options.Count);
        a.type("shownamefilter", "Nuit");
        // The name filter is case-sensitive: Nuit matches nothing while nuit matches La nuit des
        // rois.
        Assert.Empty(a.get<TMP_Dropdown>("showlist").options);
        a.type("shownamefilter", "nuit");
        // Each option reads the name, the French date and time, and the room code.
        Assert.Equal(new[] { "La nuit des rois " + month.AddDays(5).AddHours(20.5).ToString(fr) + " " + gs },
            a.get<TMP_Dropdown>("showlist").options.Select(o => o.text));
        a.click("addshowok");
        Assert.Null(a.find("addshow"));
        props(a);
        Assert.Equal("La nuit des rois", a.text("showname"));
        a.click("showpropsok");
        // The clone lands on the chosen day at 00:00.
        a.until(() => cell(day).infos.text == gs + " 00:00 LNDR");
        Assert.Null(a.find("showprops"));
        // The stored clone has the name, then -1, then the chosen day at midnight in ISO form.
        Assert.Contains("La nuit des rois\u0002-1\u0002" + day.ToString("yyyy-MM-dd HH:mm:ss"), a.send("GETSHOWS*1"));
    }
}
