// Stand-in for everything outside the app that it talks to: the ticket backend (HTTP on 127.0.0.1,
// every command pcloud sends, decoded with the app's own pcloud.DecryptString), the OVH SMS gateway
// that mainstatsnewv2.sendSms posts to (path /1.0/sms/<service>/jobs), and the receipt printer
// (TCP 127.0.0.1:9100, every byte received appended to a file).
//
//   server --port N [--seed FILE] [--printer-file FILE] [--log FILE]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public class server
{
    static readonly object logsync = new object();
    static readonly Regex smspath = new Regex(@"/1\.0/sms/[^/]+/jobs/?$");
    static string logfile;
    static string printerfile;
    static store data;
    static int smsjobs;

    static int Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        int port = 0;
        const int printerport = 9100;
        string seed = Path.Combine(AppContext.BaseDirectory, "seed.txt");
        printerfile = "printer.bin";
        for (int i = 0; i < args.Length; i += 2)
        {
            string v = i + 1 < args.Length ? args[i + 1] : null;
            if (v == null)
            {
                return usage("missing value for " + args[i]);
            }
            switch (args[i])
            {
                case "--port":
                    if (!int.TryParse(v, out port) || port <= 0)
                    {
                        return usage("bad port " + v);
                    }
                    break;
                case "--seed":
                    seed = v;
                    break;
                case "--printer-file":
                    printerfile = v;
                    break;
                case "--log":
                    logfile = Path.GetFullPath(v);
                    break;
                default:
                    return usage("unknown option " + args[i]);
            }
        }
        if (port == 0)
        {
            return usage("--port is required");
        }
        printerfile = Path.GetFullPath(printerfile);

        HttpListener http = new HttpListener();
        TcpListener printer = new TcpListener(IPAddress.Loopback, printerport);
        try
        {
            data = new store(seed, log);
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("server: " + e.Message);
            return 1;
        }
        log("server listening on http://127.0.0.1:" + port + "/ (seed " + Path.GetFullPath(seed) + "), printer on 127.0.0.1:" + printerport + " writing " + printerfile);

        try
        {
            printer.Start();
            Thread printing = new Thread(() => printerloop(printer));
            printing.IsBackground = true;
            printing.Start();
        }
        catch (SocketException e)
        {
            log("no printer: " + e.Message);
        }
        while (true)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = http.GetContext();
            }
            catch (HttpListenerException)
            {
                continue;
            }
            Task.Run(() => serve(ctx));
        }
    }

    static int usage(string why)
    {
        Console.Error.WriteLine("server: " + why);
        Console.Error.WriteLine("usage: server --port N [--seed FILE] [--printer-file FILE] [--log FILE]");
        return 2;
    }

    public static void log(string line)
    {
        lock (logsync)
        {
            try
            {
                Console.WriteLine(line);
                if (logfile != null)
                {
                    File.AppendAllText(logfile, line + "\n", new UTF8Encoding(false));
                }
            }
            catch (IOException)
            {
            }
        }
    }

    static void serve(HttpListenerContext ctx)
    {
        try
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                ctx.Request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            // Any HTTP method on this path is taken as a send, and no authentication header is
            // checked. The OVH API needs signed requests, and it answers a GET on this path with
            // the list of job ids.
            if (smspath.IsMatch(ctx.Request.Url.AbsolutePath))
            {
                string job = sms(body);
                reply(ctx, job ?? "{\"message\":\"Invalid JSON received\"}", "application/json", job == null ? 400 : 200);
                return;
            }

            // The crypted request: GET ?r=..., or the urlencoded POST form field datas.
            string crypted = ctx.Request.QueryString["r"];
            if (crypted == null && body.Length > 0)
            {
                crypted = HttpUtility.ParseQueryString(Encoding.Latin1.GetString(body))["datas"];
            }
            string answer;
            string plain = "";
            if (crypted == null)
            {
                log("BAD no request in " + ctx.Request.HttpMethod + " " + ctx.Request.Url.PathAndQuery);
                answer = "*ERR*no request";
            }
            else if (!pcloud.DecryptString(crypted.Trim(), ref plain))
            {
                log("BAD undecodable request");
                answer = "*ERR*undecodable request";
            }
            else
            {
                answer = data.handle(plain);
            }
            reply(ctx, answer, "text/plain; charset=utf-8");
        }
        catch (Exception e)
        {
            log("BAD " + e.GetType().Name + ": " + e.Message);
            try
            {
                ctx.Response.Abort();
            }
            catch (Exception)
            {
            }
        }
    }

    static void reply(HttpListenerContext ctx, string text, string type, int status = 200)
    {
        byte[] bytes = new UTF8Encoding(false).GetBytes(text);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        ctx.Response.OutputStream.Close();
    }

    // Like the OVH gateway, a body that is not valid JSON is refused (null here, 400 to the app) and
    // no message is recorded.
    static string sms(byte[] body)
    {
        string text = Encoding.UTF8.GetString(body);
        List<string> receivers = new List<string>();
        string message = "";
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(text))
            {
                JsonElement e;
                if (doc.RootElement.TryGetProperty("receivers", out e) && e.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement r in e.EnumerateArray())
                    {
                        receivers.Add(r.ToString());
                    }
                }
                if (doc.RootElement.TryGetProperty("message", out e))
                {
                    message = e.ToString();
                }
            }
        }
        catch (JsonException)
        {
            log("SMS refused: invalid JSON");
            return null;
        }
        log("SMS " + string.Join(",", receivers) + " " + store.escape(message));
        int id = Interlocked.Increment(ref smsjobs);
        return JsonSerializer.Serialize(new Dictionary<string, object>
        {
            { "totalCreditsRemoved", receivers.Count },
            { "invalidReceivers", new string[0] },
            { "validReceivers", receivers },
            { "ids", new int[] { id } }
        });
    }

    static void printerloop(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = listener.AcceptTcpClient();
            }
            catch (SocketException)
            {
                continue;
            }
            printerconnection(client);
        }
    }

    static void printerconnection(TcpClient client)
    {
        long total = 0;
        try
        {
            using (client)
            using (NetworkStream ns = client.GetStream())
            {
                byte[] buf = new byte[8192];
                int n;
                while ((n = ns.Read(buf, 0, buf.Length)) > 0)
                {
                    using (FileStream fs = new FileStream(printerfile, FileMode.Append, FileAccess.Write))
                    {
                        fs.Write(buf, 0, n);
                        fs.Flush();
                    }
                    total += n;
                }
            }
        }
        catch (Exception e)
        {
            log("BAD printer connection: " + e.Message);
        }
        log("PRINT " + total + " bytes");
    }
}
