// Scene 3: the users list, the user form with its status toggles, and the SMS invitation.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class users
{
    /// <summary>
    /// Passes an empty string by reference to pcloud.DecryptString and returns whatever the call
    /// leaves in it, so the tests can compare a stored password field with the plain six digits
    /// shown in the form.
    /// </summary>
    static string decrypt(string s)
    {
        string clear = "";
        pcloud.DecryptString(s, ref clear);
        return clear;
    }

    // The stored users as field arrays (GETPEOPLES2 layout).
    static string[][] stored(app a)
    {
        return a.send("GETPEOPLES2*1").Substring(5).Split('\u0001').Select(r => r.Split('\u0002')).Where(f => f.Length >= 15).ToArray();
    }

    static userlistref[] rows(string first)
    {
        // Inactive objects are skipped, and the match on first name is exact, so rows with the
        // same first name all come back.
        return Engine.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<userlistref>())
            .Where(r => r != null && r.firstname.text == first).ToArray();
    }

    static userlistref row(string first)
    {
        // Returns null when no row matches, which is why the wait conditions use ?. on the result.
        return rows(first).FirstOrDefault();
    }

    static void clickin(app a, Component row, string button)
    {
        // First throws if the row has no child Button with that GameObject name. The frame that
        // follows lets the click take effect.
        screen.click(row.GetComponentsInChildren<Button>().First(b => b.gameObject.name == button));
        a.frames(1);
    }

    static void open(app a)
    {
        a.login();
        a.click("userbutton");
        // The list screen appears asynchronously, so the test waits for it, then for idle and one
        // more frame before reading the rows.
        a.until(() => a.find("mainpeople") != null);
        a.idle();
        a.frames(1);
    }

    [Fact]
    public void list()
    {
        using var a = new app();
        a.adduser("Zoé", "Adam", "zoe@venue.example", "0600000001", "STATS", a.crypt("123456"));
        a.adduser("alice", "Zed", "alice@venue.example", "0600000002", "RRESA;ACTOR", a.crypt("123456"));
        open(a);
        userlistref alice = row("alice");
        userlistref zoe = row("Zoé");
        Assert.Equal("Zed", alice.lastname.text);
        // The info line joins email, phone and status with single spaces.
        Assert.Equal("alice@venue.example 0600000002 RRESA;ACTOR", alice.infos.text);
        Assert.Equal("zoe@venue.example 0600000001 STATS", zoe.infos.text);
        a.click("sortonlastname");
        Assert.True(zoe.transform.GetSiblingIndex() < alice.transform.GetSiblingIndex());
        a.click("sortonfirstname");
        // With an ordinal comparison 'Z' would sort before 'a', so this order needs the first-name
        // sort to ignore case.
        Assert.True(alice.transform.GetSiblingIndex() < zoe.transform.GetSiblingIndex());
    }

    [Fact]
    public void addeditclonedelete()
    {
        using var a = new app();
        open(a);
        a.click("addbutton");
        string pw = a.text("pw");
        // A new user starts with a generated six-digit password.
        Assert.Matches("^[0-9]{6}$", pw);
        a.type("firstname", "Léa");
        // OK stays hidden until a last name is set, and again while the password is empty.
        Assert.Null(a.find("okbutton"));
        a.type("lastname", "Martin");
        a.type("pw", "");
        Assert.Null(a.find("okbutton"));
        a.type("pw", pw);
        a.type("email", "lea@venue.example");
        a.click("status1");
        a.click("status9");
        a.click("okbutton");
        a.until(() => row("Léa") != null);
        // The phone was never typed, so the empty field leaves two spaces. status1 and status9
        // together give RRESA;ACTOR.
        Assert.Equal("lea@venue.example  RRESA;ACTOR", row("Léa").infos.text);
        Assert.Equal(pw, decrypt(stored(a).Single(f => f[1] == "Léa")[14]));

        clickin(a, row("Léa"), "editbutton");
        Assert.Equal("Martin", a.text("lastname"));
        a.type("lastname", "Durand");
        a.click("okbutton");
        a.until(() => row("Léa")?.lastname.text == "Durand");
        // Editing only the last name must leave the stored status unchanged.
        Assert.Equal("RRESA;ACTOR", stored(a).Single(f => f[1] == "Léa")[7]);

        clickin(a, row("Léa"), "clonebutton");
        string clonepw = a.text("pw");
        Assert.Matches("^[0-9]{6}$", clonepw);
        a.click("okbutton");
        a.until(() => rows("Léa").Length == 2);
        // The clone gets its own fresh password, and both users' passwords must decrypt to the two
        // values shown. Order is ignored.
        Assert.Equal(new[] { pw, clonepw }.OrderBy(p => p), stored(a).Where(f => f[1] == "Léa").Select(f => decrypt(f[14])).OrderBy(p => p));

        clickin(a, row("Léa"), "deletebutton");
        Assert.Equal("Voulez-vous vraiment supprimer ?", a.text("okcanceldlgtxt"));
        a.click("dlgcancel");
        a.idle();
        // Cancelling the confirmation leaves both copies stored.
        Assert.Equal(2, stored(a).Count(f => f[1] == "Léa"));
        clickin(a, row("Léa"), "deletebutton");
        a.click("dlgok");
        a.until(() => rows("Léa").Length == 1);
        Assert.Equal(1, stored(a).Count(f => f[1] == "Léa"));
    }

    // Cloner then Annuler leaves the listed user's password as it was.
    [Fact]
    public void clonecancelkeepspassword()
    {
        using var a = new app();
        a.adduser("Léa", password: a.crypt("123456"));
        open(a);
        clickin(a, row("Léa"), "clonebutton");
        a.click("cancelbutton");
        clickin(a, row("Léa"), "editbutton");
        // The password shown is still the original one after a cancelled clone.
        Assert.Equal("123456", a.text("pw"));
        a.click("okbutton");
        a.idle();
        Assert.Equal("123456", decrypt(stored(a).Single(f => f[1] == "Léa")[14]));
    }

    [Fact]
    public void achangedemailisthelogin()
    {
        using var a = new app();
        a.adduser("Léa", "Martin", "lea@venue.example");
        open(a);
        clickin(a, row("Léa"), "editbutton");
        a.type("email", "lea.martin@venue.example");
        a.click("okbutton");
        a.until(() => stored(a).Single(f => f[1] == "Léa")[4] == "lea.martin@venue.example");
        // Login uses the email, so after the change only the new address is accepted.
        Assert.StartsWith("*OKI*", a.send("LOGIN*lea.martin@venue.example*secret"));
        Assert.Equal("*NOK*", a.send("LOGIN*lea@venue.example*secret"));
    }

    [Fact]
    public void smsinvitation()
    {
        using var a = new app();
        open(a);
        a.click("addbutton");
        string pw = a.text("pw");
        a.type("firstname", "Léa");
        a.type("email", "lea@venue.example");
        a.type("phone", "061234567");
        // A nine-digit phone hides the SMS button, while ten digits show it.
        Assert.Null(a.find("sendinvitationsmsbutton"));
        a.type("phone", "0612345678");
        a.click("sendinvitationsmsbutton");
        a.until(() => a.find("okdlgtxt") != null);
        Assert.Equal("SMS posté", a.text("okdlgtxt"));
        // The logged message holds a literal backslash-n rather than a line break.
        Assert.Contains("PUSHSMS 0612345678 Bonjour Léa\\n", a.serverlog);
        Assert.Contains("Identifiant:\\nlea@venue.example\\nMot de passe:\\n" + pw, a.serverlog);
        a.click("dlgokonly");
        a.stopserver();
        // With the server stopped, the same send ends in the error dialog.
        a.click("sendinvitationsmsbutton");
        a.until(() => a.find("errdlgtxt") != null);
        Assert.Equal("Echec", a.text("errdlgtxt"));
    }

    // Opening a user and pressing OK keeps the status, for every code.
    [Fact]
    public void statusroundtrip()
    {
        string[] codes = { "ALL", "RRESA", "SRESA", "ARESA", "XRESA", "ASHOW", "XSHOW", "STATS", "STATS2", "ACTOR", "REGIS", "AUTHOR", "DIRECTOR" };
        using var a = new app();
        foreach (string code in codes)
        {
            // Each user's first name is its status code, so row(code) finds exactly that user.
            a.adduser(code, "Test", code.ToLowerInvariant() + "@venue.example", "", code, a.crypt("123456"));
        }
        open(a);
        foreach (string code in codes)
        {
            clickin(a, row(code), "editbutton");
            a.click("okbutton");
            // Waiting for idle and one frame after each OK lets the save finish before the next
            // edit opens.
            a.idle();
            a.frames(1);
        }
        string[][] users = stored(a);
        // The comparison keeps the order of codes, so each user is checked against its own code.
        Assert.Equal(codes, codes.Select(c => users.Single(f => f[1] == c)[7]));
    }
}
