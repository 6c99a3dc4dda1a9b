// The scan screen, local-server mode, the zoom buttons and the small components.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class smalltests
{
    /// <summary>
    /// The remote endpoint that choosing server mode 0 must bring back; it is compared with
    /// pcloud.endpoint after local mode is left.
    /// </summary>
    const string remote = "https://booking.example/p_/_pxyz2.php";

    /// <summary>
    /// Counts the matches of s in the host log. Regex.Escape makes characters such as '(' match
    /// literally, so "onwok:" counts each logged write success.
    /// </summary>
    static int count(app a, string s)
    {
        return Regex.Matches(a.hostlog.ToString(), Regex.Escape(s)).Count;
    }

    [Fact]
    public void thescanscreenreportsadesktopwithoutwebcamandshowstheqrtexture()
    {
        using var a = new app();
        a.login();
        a.click("scanbutton");
        // The debug text is filled some time after the click, so the test polls until it is
        // non-empty before reading it.
        a.until(() => a.find("debug3") != null && a.text("debug3").Length > 0);
        Assert.Equal("webcam found", a.text("debug3"));
        // The QR code must appear as a 29x29 texture in what a.show() reports.
        Assert.Contains("texture qrcode 29x29", a.show());
    }

    [Fact]
    public void localmodewritesandreadsaglobalkeepsitsobjectsandgoingremotedestroysthem()
    {
        using var a = new app();
        // Option 1 of the server-mode dropdown switches pcloud.endpoint to a LAN address before
        // any request is sent.
        a.pick("servermodedd", 1);
        Assert.Equal("http://192.168.1.111/p_/_pxyz2.php", pcloud.endpoint);
        a.click("testwriteglobal");
        // Each wait counts log lines, so the read starts only after the write's success is logged.
        // The read must then log the value Abcd1234.
        a.until(() => count(a, "onwok:") == 1);
        a.click("testreadglobal");
        a.until(() => count(a, "onrok:") == 1);
        Assert.Contains("onrok:Abcd1234", a.hostlog.ToString());
        Assert.Contains("SETGLOBAL", a.serverlog);
        // Logging in while still in local mode must keep the test buttons alive across the scene
        // change.
        a.login();
        Assert.NotNull(a.find("testwriteglobal"));
        a.click("homebutton");
        // Waits for the home scene to come back with the dropdown still on local mode, so the mode
        // survives the round trip.
        a.until(() => a.find("id") != null && a.get<TMPro.TMP_Dropdown>("servermodedd").value == 1);
        // Going back to mode 0 restores the remote endpoint. It must also destroy the test buttons
        // and every object tagged "ddol".
        a.pick("servermodedd", 0);
        Assert.Equal(remote, pcloud.endpoint);
        Assert.Null(a.find("testwriteglobal"));
        Assert.Empty(GameObject.FindGameObjectsWithTag("ddol"));
    }

    [Fact]
    public void eachtestrequestreportsonceandarequestsentwhileoneisinflightreportsnothing()
    {
        using var a = new app();
        a.pick("servermodedd", 1);
        // Invoking onClick directly fires both requests in the same frame, so the read starts
        // while the write is still in flight.
        a.get<Button>("testwriteglobal").onClick.Invoke();
        a.get<Button>("testreadglobal").onClick.Invoke();
        a.idle();
        // The second request is refused with a "reentering" log line, and neither its success nor
        // its error callback runs.
        Assert.Contains("reentering getrequest(AC)", a.hostlog.ToString());
        Assert.Equal(0, count(a, "onrok:") + count(a, "onrerr:"));
        // Clicked one at a time with idle waits between them, both requests complete. That gives 2
        // write successes in all (the first write plus this one) and 1 read success.
        a.click("testwriteglobal");
        a.idle();
        a.click("testreadglobal");
        a.idle();
        Assert.Equal(2, count(a, "onwok:"));
        Assert.Equal(1, count(a, "onrok:"));
        Assert.Equal(0, count(a, "onwerr:") + count(a, "onrerr:"));
    }

    [Fact]
    public void thezoombuttonschangeeverylistedcanvasandzoominstopsatwidth400()
    {
        using var a = new app();
        a.login();
        a.click("userbutton");
        a.until(() => a.find("zoomin") != null);
        // One frame lets thezoom fill its canvas list before the scalers are read.
        a.frames(1);
        thezoom z = a.get<thezoom>("thezoom");
        // The test holds the same CanvasScaler references, so later reads see the changes the
        // buttons make.
        CanvasScaler[] scalers = z.thecanvas.Select(c => c.GetComponent<CanvasScaler>()).ToArray();
        Assert.NotEmpty(scalers);
        Vector2[] before = scalers.Select(s => s.referenceResolution).ToArray();
        a.click("zoomout");
        // Zoom out adds 100 to both the width and the height of every reference resolution.
        // getcanvasxetents must then report the first canvas's new resolution.
        Assert.Equal(before.Select(r => r + new Vector2(100, 100)), scalers.Select(s => s.referenceResolution));
        Assert.Equal(scalers[0].referenceResolution, z.getcanvasxetents(z.thecanvas[0]));
        // After twelve zoom-in clicks every scaler's width must read exactly 400, so zoom in stops
        // there instead of going lower.
        for (int i = 0; i < 12; i++)
        {
            a.click("zoomin");
        }
        Assert.All(scalers, s => Assert.Equal(400f, s.referenceResolution.x));
    }

    [Fact]
    public void thespinnerturnswhilewaitingtheclockandversionshowandtherotatinggraphicturns()
    {
        using var a = new app();
        Assert.Equal(Application.productName + " " + Application.version, a.text("version"));
        // The clock label is parsed with French culture. It must lie within -1 to 2 seconds of
        // now, which leaves room for the time the test itself takes.
        DateTime shown = DateTime.Parse(a.text("clock"), new CultureInfo("fr-FR"));
        Assert.InRange((DateTime.Now - shown).TotalSeconds, -1, 2);
        a.type("id", "admin@venue.example");
        a.type("password", "admin");
        // The wait icon is found by name through Engine.AllObjects rather than a.find.
        Transform icon = Engine.AllObjects().First(g => g.name == "waiticon").transform;
        Assert.Equal(0f, icon.eulerAngles.z);
        a.click("loginbutton");
        // Straight after the click the icon has turned by -1 degree on z, which shows the spinner
        // moves while the login request waits.
        Assert.Equal(-1f, icon.eulerAngles.z);
        a.until(() => a.find("ownername") != null);
        a.click("scanbutton");
        a.until(() => a.find("rotatedevice") != null);
        Transform graphic = a.find("rotatedevice").transform;
        // Ten frames must add one degree in total to the rotating graphic, checked to 3 decimals.
        float z = graphic.eulerAngles.z;
        a.frames(10);
        Assert.Equal(z + 1f, graphic.eulerAngles.z, 3);
    }

    // The pause and quit listener made on first use still hears the quit after a scene load.
    [Fact]
    public void therenderlistenerhearsthequitafterasceneload()
    {
        using var a = new app();
        int quits = 0;
        Action counted = () => quits++;
        // The handler is attached before login and removed before the assert, so the login's scene
        // load happens while it listens.
        RenderListenerUtility.onQuit += counted;
        a.login();
        // Broadcasting OnApplicationQuit must reach the listener exactly once, neither lost nor
        // doubled.
        Engine.Broadcast("OnApplicationQuit");
        RenderListenerUtility.onQuit -= counted;
        Assert.Equal(1, quits);
    }

    // Off Android no permission is asked, so the task is done at once.
    [Fact]
    public void thecamerapermissioniscompleteatonceonadesktop()
    {
        // No app is created here; only the static call is exercised, and its task must already be
        // complete with result 1.
        System.Threading.Tasks.Task<int> t = CameraSetting.RequestCameraPermissions();
        Assert.True(t.IsCompleted);
        Assert.Equal(1, t.Result);
    }
}
