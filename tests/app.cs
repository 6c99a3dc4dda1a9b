// Runs the program as the start command does: the stand-in server on a free port (a fresh process
// for each test, from the default seed or a test's own), the host's scenes and frame loop against
// it, with PlayerPrefs in a file of the test's own; then drives the screen as a user would.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class app : IDisposable
{
    public readonly string dir = Directory.CreateTempSubdirectory("program-test-").FullName;
    public readonly StringWriter hostlog = new StringWriter();
    static readonly string endpoint = pcloud.endpoint;
    public string server;
    Process process;

    public static string root
    {
        get
        {
            string d = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(d, "stubs", "server")))
            {
                d = Path.GetDirectoryName(d);
            }
            return d;
        }
    }

    public string printer
    {
        get { return Path.Combine(dir, "printer.bin"); }
    }

    public string prefs
    {
        get { return Path.Combine(dir, "prefs.txt"); }
    }

    // `seed` replaces the default seed file when given.
    public app(string seed = null)
    {
        startserver(seed);
        start();
    }

    public void startserver(string seed = null)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        server = "http://127.0.0.1:" + port;
        string seedfile = Path.Combine(root, "stubs", "server", "seed.txt");
        if (seed != null)
        {
            seedfile = Path.Combine(dir, "seed.txt");
            File.WriteAllText(seedfile, seed);
        }
        string dll = Directory.GetFiles(Path.Combine(root, "stubs", "server", "bin"), "server.dll", SearchOption.AllDirectories)
            .OrderByDescending(File.GetLastWriteTimeUtc).First();
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (string a in new[] { dll, "--port", port.ToString(), "--seed", seedfile, "--printer-file", printer, "--log", Path.Combine(dir, "server.log") })
        {
            info.ArgumentList.Add(a);
        }
        process = Process.Start(info);
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => stopserver();
        process.StandardOutput.ReadLine();
        System.Threading.Tasks.Task.Run(() => process.StandardOutput.ReadToEnd());
    }

    public void stopserver()
    {
        if (process != null && !process.HasExited)
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    // The host's start, with the settings of this test; scene 0 is up when it returns.
    public void start()
    {
        pcloud.endpoint = endpoint;
        player.setup(server, prefs, hostlog);
        frames(3);
    }

    public string serverlog
    {
        get
        {
            string f = Path.Combine(dir, "server.log");
            return File.Exists(f) ? File.ReadAllText(f) : "";
        }
    }

    public void frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            player.frame();
        }
    }

    // Runs frames until no web request has been in flight for a while.
    public void idle()
    {
        screen.wait(player.frame, null);
    }

    public void until(Func<bool> condition, double seconds = 15)
    {
        for (int i = 0; i < seconds * 50; i++)
        {
            if (condition())
            {
                return;
            }
            player.frame();
        }
        Assert.Fail("timed out; screen:\n" + show() + "\nlog:\n" + hostlog);
    }

    public string show()
    {
        return screen.show();
    }

    public GameObject find(string name)
    {
        return Engine.AllObjects().LastOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    public GameObject[] findall(string name)
    {
        return Engine.AllObjects().Where(g => g.name == name && g.activeInHierarchy).ToArray();
    }

    // The named object, which must be on screen.
    GameObject onscreen(string name)
    {
        GameObject go = find(name);
        Assert.True(go != null, name + " is not on screen:\n" + show());
        return go;
    }

    public T get<T>(string name)
    {
        return onscreen(name).GetComponent<T>();
    }

    public void click(string name)
    {
        GameObject go = onscreen(name);
        screen.click((Component)go.GetComponent<UnityEngine.UI.Button>() ?? go.GetComponent<UnityEngine.UI.Toggle>());
        frames(1);
    }

    public void type(string name, string text)
    {
        GameObject go = onscreen(name);
        screen.type((Component)go.GetComponent<UnityEngine.UI.InputField>() ?? go.GetComponent<TMPro.TMP_InputField>(), text);
        frames(1);
    }

    public void pick(string name, int index)
    {
        GameObject go = onscreen(name);
        screen.pick((Component)go.GetComponent<UnityEngine.UI.Dropdown>() ?? go.GetComponent<TMPro.TMP_Dropdown>(), index);
        frames(1);
    }

    // A key press for one frame.
    public void key(KeyCode code)
    {
        Input.PressKey(code);
        frames(1);
    }

    public string text(string name)
    {
        GameObject go = onscreen(name);
        return go.GetComponent<UnityEngine.UI.Text>()?.text ?? go.GetComponent<TMPro.TMP_Text>()?.text
            ?? go.GetComponent<UnityEngine.UI.InputField>()?.text ?? go.GetComponent<TMPro.TMP_InputField>()?.text;
    }

    // Logs in from scene 0 and waits for the main menu.
    public void login(string id = "admin@venue.example", string password = "admin")
    {
        until(() => find("id") != null);
        type("id", id);
        type("password", password);
        click("loginbutton");
        until(() => find("ownername") != null);
        frames(2);
    }

    // `s` crypted as pcloud crypts a request.
    public string crypt(string s)
    {
        string crypted = "";
        var holder = new GameObject("crypt");
        holder.AddComponent<pcloud>().CryptString(s, ref crypted);
        UnityEngine.Object.DestroyImmediate(holder);
        return crypted;
    }

    // Sends one request to the server as pcloud does and returns the decoded answer.
    public string send(string command)
    {
        using var client = new HttpClient();
        return client.GetStringAsync(server + "/p_/_pxyz2.php?r=" + crypt(command)).Result;
    }

    // Adds a user of owner 1 as the users screen does; `password` is the field as stored, "secret" crypted
    // unless given. Returns its id.
    public int adduser(string first = "Jean", string last = "Martin", string email = "", string phone = "", string status = "",
        string password = null)
    {
        string answer = send("ADDUSER*1*1*" + string.Join("\u0001", first, last, email, phone, "", status, "", "", "", password ?? crypt("secret")));
        Assert.StartsWith("*OKI*", answer);
        return int.Parse(answer.Substring(5));
    }

    // Adds a show of `owner` as the app's ADDSHOW does; returns its id.
    public int addshow(string name, DateTime dt, string prices = "Plein:20:0:1:0", string tva = "5.5;20", string capacity = "",
        string peoples = "", int room = 1, int duree = 90, string status = "", int owner = 1)
    {
        string answer = send("ADDSHOW*" + owner + "*1*" + string.Join("\u0001", name, "-1", dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
            room.ToString(), prices, tva, "0", "0", "", "", owner.ToString(), peoples, duree.ToString(), "", capacity, status));
        Assert.StartsWith("*OKI*", answer);
        return int.Parse(answer.Substring(5));
    }

    public void Dispose()
    {
        Engine.Reset();
        stopserver();
    }
}
