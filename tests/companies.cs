// Scene 11: the companies list and the company form.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the companies scene: companies are put on the server with ADDCOMPANY, the list is opened
/// from the menu, and rows are found among the active objects by the exact text of their name
/// field. Each change made in the form is checked twice: once on the visible row and once in the
/// server's GETCOMPANIES answer, which stored splits into field arrays. The second test stops the
/// server before OK, so the clone cannot be saved, and then checks the listed company by opening
/// its edit form.
/// </summary>
public class companies
{
    // The stored companies as field arrays (GETCOMPANIES layout).
    static string[][] stored(app a)
    {
        return a.send("GETCOMPANIES*1").Substring(5).Split('\u0001').Select(r => r.Split('\u0002')).Where(f => f.Length >= 9).ToArray();
    }

    static compagnielistref[] rows(string name)
    {
        // Only active objects are searched, so rows that are not shown are skipped. The name match
        // is exact, and rows returns more than one row once a clone shares the name.
        return Engine.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<compagnielistref>())
            .Where(r => r != null && r.name.text == name).ToArray();
    }

    static compagnielistref row(string name)
    {
        return rows(name).FirstOrDefault();
    }

    static void clickin(app a, Component row, string button)
    {
        // Picks the button by its game object name among the row's children; First throws if the
        // row has no such button. The click is followed by one frame.
        screen.click(row.GetComponentsInChildren<Button>().First(b => b.gameObject.name == button));
        a.frames(1);
    }

    [Fact]
    public void companylist()
    {
        using var a = new app();
        Assert.StartsWith("*OKI*", a.send("ADDCOMPANY*1*1*Zèbre\u0001Anne\u0001zebre@venue.example\u00010100000001\u0001\u0001Lyon\u000169000\u0001France"));
        Assert.StartsWith("*OKI*", a.send("ADDCOMPANY*1*1*aube\u0001Yves\u0001aube@venue.example\u00010100000002\u0001\u0001Nantes\u000144000\u0001France"));
        a.login();
        a.click("companiesbutton");
        a.until(() => row("aube") != null);
        compagnielistref aube = row("aube");
        Assert.Equal("Yves", aube.responsable.text);
        Assert.Equal("0100000002 aube@venue.example Nantes", aube.infos.text);

        a.click("addbutton");
        // Before any field is typed, okbutton cannot be found; it is clicked only after the name
        // is filled in.
        Assert.Null(a.find("okbutton"));
        a.type("name", "Comédie");
        a.type("responsable", "Paul");
        a.type("ville", "Paris");
        a.click("okbutton");
        a.until(() => row("Comédie") != null);
        Assert.Equal("Paul", row("Comédie").responsable.text);
        Assert.Equal("Paris", stored(a).Single(f => f[1] == "Comédie")[4]);
        aube = row("aube");
        compagnielistref zebre = row("Zèbre");
        // The default order puts aube before Zèbre, although an ordinal compare would put the
        // capital Z first. Sorting on the manager reverses them, because Anne (Zèbre) comes before
        // Yves (aube).
        Assert.True(aube.transform.GetSiblingIndex() < zebre.transform.GetSiblingIndex());
        a.click("sortonresponsable");
        Assert.True(zebre.transform.GetSiblingIndex() < aube.transform.GetSiblingIndex());
        a.click("sortonname");
        Assert.True(aube.transform.GetSiblingIndex() < zebre.transform.GetSiblingIndex());

        clickin(a, row("Comédie"), "editbutton");
        Assert.Equal("Paul", a.text("responsable"));
        a.type("responsable", "Marie");
        a.click("okbutton");
        a.until(() => row("Comédie")?.responsable.text == "Marie");
        Assert.Equal("Marie", stored(a).Single(f => f[1] == "Comédie")[6]);

        clickin(a, row("Comédie"), "clonebutton");
        a.click("okbutton");
        // A clone with an unchanged name adds a second row and a second stored record with the
        // same name.
        a.until(() => rows("Comédie").Length == 2);
        Assert.Equal(2, stored(a).Count(f => f[1] == "Comédie"));

        clickin(a, row("Comédie"), "deletebutton");
        // Cancel in the confirmation dialog must leave both stored records. idle is awaited before
        // counting them.
        a.click("dlgcancel");
        a.idle();
        Assert.Equal(2, stored(a).Count(f => f[1] == "Comédie"));
        clickin(a, row("Comédie"), "deletebutton");
        a.click("dlgok");
        a.until(() => rows("Comédie").Length == 1);
        Assert.Single(stored(a), f => f[1] == "Comédie");
    }

    // Cloner, a changed name, then OK with the server gone leaves the listed company as it was.
    [Fact]
    public void clonethatfailskeepsthelistedcompany()
    {
        using var a = new app();
        Assert.StartsWith("*OKI*", a.send("ADDCOMPANY*1*1*aube\u0001Yves\u0001aube@venue.example\u00010100000002\u0001\u0001Nantes\u000144000\u0001France"));
        a.login();
        a.click("companiesbutton");
        a.until(() => row("aube") != null);
        clickin(a, row("aube"), "clonebutton");
        a.type("name", "Copie");
        a.stopserver();
        a.click("okbutton");
        a.idle();
        clickin(a, row("aube"), "editbutton");
        // After the failed save, the edit form of aube still shows its own name, not Copie.
        Assert.Equal("aube", a.text("name"));
    }
}
