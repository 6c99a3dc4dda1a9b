// Log in, remember me, show/hide password, menu buttons, printer setup and test print.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Exercises the login and menu scenes: logging in by Return or by the login button, the menu
/// buttons shown for each user status, the remember-me toggle across restarts, the password
/// visibility switch, scene loads from the menu, and the printer setup. Each test builds a fresh
/// app. After start, the login fields and the printer settings show what was saved before the
/// restart, and stopserver makes later requests fail. menubuttons is shared by three tests, and its
/// order matches the build indexes checked in the scene test.
/// </summary>
public class logintests
{
    /// <summary>
    /// Order matters: the scene test pairs entry i with indexes[i], and the status test compares a
    /// filtered copy of this array in the same order.
    /// </summary>
    static readonly string[] menubuttons = { "reservbutton", "userbutton", "planbutton", "statsbutton", "stats2button", "maintbutton", "scanbutton", "companiesbutton" };

    [Fact]
    public void loginreachesthemenuwiththeownerandthebuttonsofthestatus()
    {
        using var a = new app();
        a.type("id", "admin@venue.example");
        a.type("password", "admin");
        a.key(KeyCode.Return);
        a.until(() => a.find("ownername") != null);
        a.frames(2);
        Assert.Equal("Théâtre Demo", a.text("ownername"));
        Assert.All(menubuttons, b => Assert.NotNull(a.find(b)));
    }

    [Fact]
    public void areservationstatusseesreservationsandscanonly()
    {
        using var a = new app();
        a.adduser("Rita", "Resa", "rita@venue.example", status: "RRESA");
        a.login("rita@venue.example", "secret");
        // A RRESA user sees exactly reservbutton and scanbutton. Where keeps the order of
        // menubuttons, so the array compare is order-sensitive.
        Assert.Equal(new[] { "reservbutton", "scanbutton" }, menubuttons.Where(b => a.find(b) != null));
    }

    [Fact]
    public void awrongpasswordanemptyfieldandastoppedservereachkeepthelogin()
    {
        using var a = new app();
        a.type("id", "admin@venue.example");
        // With the password still empty, Return sends nothing, so the server log holds no LOGIN
        // request.
        a.key(KeyCode.Return);
        a.idle();
        Assert.DoesNotContain("LOGIN", a.serverlog);
        a.type("password", "wrong");
        a.click("loginbutton");
        a.until(() => a.find("badcredential") != null);
        a.stopserver();
        a.type("password", "admin");
        // Typing into the password field removes the bad credential message.
        Assert.Null(a.find("badcredential"));
        a.click("loginbutton");
        // With the server stopped, the failure shows badconnection instead of badcredential, and
        // the menu is never reached.
        a.until(() => a.find("badconnection") != null);
        Assert.Null(a.find("ownername"));
    }

    [Fact]
    public void remembermefillsbothfieldsatthenextstartonlywhenon()
    {
        using var a = new app();
        a.type("id", "admin@venue.example");
        a.type("password", "admin");
        // The toggle starts off, so one click turns it on. The login that follows saves both
        // fields, and the next start fills them in.
        a.click("remembermetoggle");
        a.click("loginbutton");
        a.until(() => a.find("ownername") != null);
        a.start();
        a.until(() => a.find("id") != null);
        Assert.Equal("admin@venue.example", a.text("id"));
        Assert.Equal("admin", a.text("password"));
        Assert.True(a.get<Toggle>("remembermetoggle").isOn);
        // Clicking the restored toggle turns it off. The login after that clears what was saved,
        // so the next start shows empty fields.
        a.click("remembermetoggle");
        a.click("loginbutton");
        a.until(() => a.find("ownername") != null);
        a.start();
        a.until(() => a.find("id") != null);
        Assert.Equal("", a.text("id"));
        Assert.Equal("", a.text("password"));
    }

    [Fact]
    public void showpasswordswitchestheinputtypebothways()
    {
        using var a = new app();
        a.type("password", "admin");
        a.click("showpassword");
        Assert.Equal(InputField.InputType.Standard, a.get<InputField>("password").inputType);
        Assert.Equal("admin", a.text("password"));
        a.click("showpassword");
        Assert.Equal(InputField.InputType.Password, a.get<InputField>("password").inputType);
    }

    [Fact]
    public void eachmenubuttonloadsitssceneandhomereturnstothelogin()
    {
        using var a = new app();
        a.login();
        // Build index of the scene that each menubuttons entry loads, in the same order. Scene 0
        // is the login and scene 1 the menu.
        int[] indexes = { 2, 3, 4, 6, 7, 8, 9, 11 };
        for (int i = 0; i < menubuttons.Length; i++)
        {
            a.click(menubuttons[i]);
            a.frames(2);
            Assert.Equal(indexes[i], SceneManager.GetActiveScene().buildIndex);
            // Scene 1 is loaded directly after each check to get back to the menu, and the loop
            // waits for its homebutton before the next click.
            SceneManager.LoadScene(1);
            a.until(() => SceneManager.GetActiveScene().buildIndex == 1 && a.find("homebutton") != null);
        }
        a.click("homebutton");
        a.until(() => a.find("id") != null);
        // homebutton leads to scene 0, the login.
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void theprintersetupiskeptandthetestprintreachestheprinter()
    {
        using var a = new app();
        a.login();
        a.click("setupbutton");
        // Printer mode 1 hides the IP address field; mode 0 shows it again, so the address can be
        // typed.
        a.pick("printermode", 1);
        Assert.Null(a.find("printeripaddress"));
        a.pick("printermode", 0);
        a.type("printeripaddress", "127.0.0.1");
        a.click("closesetup");
        // The address must survive a restart and a fresh login.
        a.start();
        a.login();
        a.click("setupbutton");
        Assert.Equal("127.0.0.1", a.text("printeripaddress"));
        a.click("testprintbutton");
        // Waits until the printer output holds at least 16 bytes, the length of expected below: 5
        // for Test\n plus the 11 bytes of the array.
        a.until(() => File.Exists(a.printer) && new FileInfo(a.printer).Length >= 16);
        byte[] expected = System.Text.Encoding.ASCII.GetBytes("Test\n").Concat(new byte[] { 0x1D, 0x28, 0x4C, 0x06, 0x00, 0x30, 0x45, 0x20, 0x20, 0x01, 0x01 }).ToArray();
        Assert.Equal(expected, File.ReadAllBytes(a.printer));
    }
}
