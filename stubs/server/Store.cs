// Stand-in for the ticket backend's database and command handler (the PHP script behind
// /p_/_pxyz2.php): the data lives in memory for the run, starts from the seed file, and each
// decoded request `CMD*arg*...` gets a plain `*OKI*payload` or `*ERR*reason` answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

public class store
{
    class owner
    {
        public int id;
        public string name;
        public string brtime;
        public string wixtime;
        public string tofftime;
        public int dirty;
        public int nextticket = 1;
    }

    class room
    {
        public int id;
        public string name;
        public string shortname;
        public string capacity;
        public string postaladdress;
        public string website;
        public string email;
        public string owner;
        public string infoforticket;
    }

    class pm
    {
        public int id;
        public int owner;
        public string title;
        public string colour;
        public string fixedvalue;
        public string deleted;
    }

    class company
    {
        public int id;
        public int owner;
        public string name;
        public string responsable;
        public string email;
        public string tel;
        public string postaladdress;
        public string town;
        public string cp;
        public string pays;
    }

    class user
    {
        public int id;
        public int owner;
        public string firstname;
        public string lastname;
        public string login;
        public string email;
        public string creationdate;
        public string lastlogindate = "";
        public string status;
        public string companies;
        public string owners;
        public string rooms;
        public string eoudate = "";
        public string phone;
        public string postaladd;
        public string pw;
    }

    class show
    {
        public int id;
        public int owner;
        public string name;
        public string company;
        public string dt;
        public string room;
        public string prices;
        public string tva;
        public string dauteur;
        public string frais;
        public string shortdesc;
        public string longdesc;
        public string peoples;
        public string duree;
        public string infoforticket;
        public string capacity;
        public string status = "";
        public string warnings = "";
        public DateTime lockdt = DateTime.MinValue;
        public int lockuser = -1;
        public int dirty;
    }

    class reserve
    {
        public int id;
        public int owner;
        public int showid;
        public string firstname;
        public string lastname;
        public string phone;
        public string email;
        public string date;
        public string location;
        public string types;
        public string printed;
        public string tpayd;
        public string comment;
        public string origin;
        public string lockdt = "";
        public int lockuser;
        public string scanned = "";
        public string refunded = "";
    }

    class journalrow
    {
        public int id;
        public int owner;
        public int user;
        public string timestamp;
        public string ht;
        public string ttva;
        public string tva;
        public string ttc;
        public string reference;
        public string mp;
        public string spectacle;
        public string unic;
        public string reason;
        public string md5;
        public string md5bis;
    }

    const int locklifeseconds = 30;

    readonly object sync = new object();
    readonly Action<string> log;
    readonly List<owner> owners = new List<owner>();
    readonly List<room> rooms = new List<room>();
    readonly List<pm> pms = new List<pm>();
    readonly List<company> companies = new List<company>();
    readonly List<user> users = new List<user>();
    readonly List<show> shows = new List<show>();
    readonly List<reserve> reserves = new List<reserve>();
    readonly List<journalrow> journal = new List<journalrow>();
    readonly Dictionary<string, string> globals = new Dictionary<string, string>();
    int nextcompany = 1;
    int nextuser = 1;
    int nextshow = 1;
    int nextreserve = 1;
    int nextjournal = 1;

    public store(string seedfile, Action<string> log)
    {
        this.log = log;
        string[] lines = File.ReadAllLines(seedfile, Encoding.UTF8);
        for (int n = 0; n < lines.Length; n++)
        {
            string line = lines[n].TrimEnd('\r');
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
            {
                continue;
            }
            try
            {
                seedline(line);
            }
            catch (Exception e)
            {
                throw new FormatException(seedfile + ":" + (n + 1) + ": " + e.Message);
            }
        }
        if (owners.Count == 0 || users.Count == 0)
        {
            throw new FormatException(seedfile + ": needs at least one owner and one user");
        }
    }

    void seedline(string line)
    {
        string kind = line.Split('|')[0];
        string[] f;
        switch (kind)
        {
            case "owner":
                f = fields(line, 6);
                owners.Add(new owner { id = toid(f[1]), name = f[2], brtime = f[3], wixtime = f[4], tofftime = f[5] });
                break;
            case "room":
                f = fields(line, 10);
                rooms.Add(new room { id = toid(f[1]), name = f[2], shortname = f[3], capacity = f[4], postaladdress = f[5], website = f[6], email = f[7], owner = f[8], infoforticket = f[9] });
                break;
            case "pm":
                f = fields(line, 7);
                Convert.ToUInt32(f[4], 16);
                pms.Add(new pm { id = toid(f[1]), owner = toid(f[2]), title = f[3], colour = f[4], fixedvalue = f[5], deleted = f[6] });
                break;
            case "user":
                f = fields(line, 13);
                string crypted = "";
                new pcloud().CryptString(f[12], ref crypted);
                users.Add(new user
                {
                    id = toid(f[1]), owner = toid(f[2]), firstname = f[3], lastname = f[4], login = f[5], email = f[5],
                    phone = f[6], postaladd = f[7], status = f[8], companies = f[9], owners = f[10], rooms = f[11],
                    pw = crypted, creationdate = now()
                });
                nextuser = Math.Max(nextuser, users[users.Count - 1].id + 1);
                break;
            case "journal":
                f = fields(line, 16);
                journalrow j = new journalrow
                {
                    id = toid(f[1]), owner = toid(f[2]), timestamp = f[3], user = toid(f[4]), ht = f[5], ttva = f[6],
                    tva = f[7], ttc = f[8], reference = f[9], mp = f[10], spectacle = f[11], unic = f[12], reason = f[13]
                };
                if (f[14].Length == 0)
                {
                    seal(j);
                }
                else
                {
                    j.md5 = f[14];
                    j.md5bis = f[15];
                }
                journal.Add(j);
                nextjournal = Math.Max(nextjournal, j.id + 1);
                break;
            default:
                throw new FormatException("unknown line kind '" + kind + "'");
        }
    }

    static string[] fields(string line, int count)
    {
        string[] f = line.Split('|', count);
        if (f.Length != count)
        {
            throw new FormatException(f[0] + " needs " + count + " '|'-separated fields, has " + f.Length);
        }
        return f;
    }

    // Journal hash chain. md5 = MD5 (lower-case hex) of the UTF-8 bytes of the row's fields
    // id, owner, user, timestamp, ht, ttva, tva, ttc, reference, mp, spectacle, unic, reason joined
    // by '\x02'; md5bis = MD5 of (the md5bis of the owner's previous row, "" for the first) + md5.
    // Both are stored when the row is written. GETTRANSACTIONS recomputes computedmd5 from the
    // current contents and computedmd5bis from the previous row's stored md5bis + computedmd5, so
    // a row whose contents or chain link were changed shows as corrupt on its own.
    static string md5hex(string s)
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLowerInvariant();
    }

    static string contentmd5(journalrow j)
    {
        return md5hex(string.Join("\x02", j.id.ToString(), j.owner.ToString(), j.user.ToString(), j.timestamp, j.ht, j.ttva,
            j.tva, j.ttc, j.reference, j.mp, j.spectacle, j.unic, j.reason));
    }

    string previousmd5bis(journalrow j)
    {
        string prev = "";
        foreach (journalrow r in journal)
        {
            if (r == j)
            {
                break;
            }
            if (r.owner == j.owner)
            {
                prev = r.md5bis;
            }
        }
        return prev;
    }

    void seal(journalrow j)
    {
        j.md5 = contentmd5(j);
        j.md5bis = md5hex(previousmd5bis(j) + j.md5);
    }

    public string handle(string req)
    {
        int star = req.IndexOf('*');
        string cmd = star < 0 ? req : req.Substring(0, star);
        log("CMD " + cmd);
        try
        {
            lock (sync)
            {
                return run(cmd, req);
            }
        }
        catch (Exception e)
        {
            return "*ERR*" + cmd + ": " + e.Message;
        }
    }

    string run(string cmd, string req)
    {
        string[] p;
        string[] f;
        show s;
        reserve r;
        switch (cmd)
        {
            case "GETOWNERS":
            {
                return ok(owners.Select(o => new string[] { o.id.ToString(), o.dirty.ToString(), "", "", o.name, gateway(o.brtime), gateway(o.wixtime), gateway(o.tofftime) }));
            }
            case "LOGIN":
            {
                p = args(req, 3);
                foreach (user u in users)
                {
                    string plain = "";
                    if ((string.Equals(u.email, p[1], StringComparison.OrdinalIgnoreCase) || string.Equals(u.login, p[1], StringComparison.OrdinalIgnoreCase))
                        && pcloud.DecryptString(u.pw, ref plain) && plain == p[2])
                    {
                        u.lastlogindate = now();
                        return "*OKI*" + string.Join("\x01", u.id.ToString(), u.status, u.creationdate, u.lastlogindate, u.eoudate,
                            u.companies, u.owners, u.rooms, u.owner.ToString());
                    }
                }
                return "*NOK*";
            }
            case "GETSHOWS":
            {
                p = args(req, 2);
                int o = toid(p[1]);
                return ok(shows.Where(x => x.owner == o).Select(x => new string[]
                {
                    x.id.ToString(), x.name, x.company, x.dt, x.room, x.prices, x.tva, x.dauteur, x.frais, x.shortdesc,
                    x.longdesc, "0", "0", "0", x.owner.ToString(), x.peoples, x.duree, x.infoforticket, x.capacity,
                    x.lockuser < 0 ? "" : date(x.lockdt), x.lockuser.ToString(), x.dirty.ToString(), x.status, x.warnings
                }));
            }
            case "GETROOMS":
            {
                // All rooms, whatever the owner: the client looks up every show's room with no check.
                return ok(rooms.Select(x => new string[] { x.id.ToString(), x.name, x.shortname, x.capacity, x.postaladdress, x.website, x.email, x.owner, x.infoforticket }));
            }
            case "GETCOMPANIES":
            {
                p = args(req, 2);
                int o = toid(p[1]);
                return ok(companies.Where(x => x.owner == o).Select(x => new string[] { x.id.ToString(), x.name, x.email, x.postaladdress, x.town, x.cp, x.responsable, x.tel, x.pays }));
            }
            case "ADDCOMPANY":
            {
                p = args(req, 4);
                company c = new company { id = nextcompany++, owner = toid(p[1]) };
                setcompany(c, record(p[3], 8));
                companies.Add(c);
                return "*OKI*" + c.id;
            }
            case "UPDATECOMPANY":
            {
                p = args(req, 5);
                company c = companies.Find(x => x.id == toid(p[3]));
                if (c == null)
                {
                    return "*ERR*no such company";
                }
                setcompany(c, record(p[4], 8));
                return "*OKI*";
            }
            case "DELETECOMPANY":
            {
                p = args(req, 4);
                return companies.RemoveAll(x => x.id == toid(p[1])) > 0 ? "*OKI*" : "*ERR*no such company";
            }
            case "GETPEOPLES2":
            {
                p = args(req, 2);
                int o = toid(p[1]);
                return ok(users.Where(u => u.owner == o).Select(u => new string[]
                {
                    u.id.ToString(), u.firstname, u.lastname, u.login, u.email, u.creationdate, u.lastlogindate, u.status,
                    u.companies, u.owners, u.rooms, u.eoudate, u.phone, u.postaladd, u.pw
                }));
            }
            case "ADDUSER":
            {
                p = args(req, 4);
                user u = new user { id = nextuser++, owner = toid(p[1]), creationdate = now() };
                setuser(u, record(p[3], 10), 0);
                u.login = u.email;
                users.Add(u);
                return "*OKI*" + u.id;
            }
            case "UPDATEUSER":
            {
                p = args(req, 3);
                f = record(p[2], 11);
                user u = users.Find(x => x.id == toid(f[0]));
                if (u == null)
                {
                    return "*ERR*no such user";
                }
                setuser(u, f, 1);
                u.login = u.email;
                return "*OKI*";
            }
            case "DELETEUSER":
            {
                p = args(req, 3);
                return users.RemoveAll(x => x.id == toid(p[1])) > 0 ? "*OKI*" : "*ERR*no such user";
            }
            case "GETRESERVES":
            {
                p = args(req, 3);
                int o = toid(p[1]);
                int id = toid(p[2]);
                return reserverows(x => x.owner == o && x.showid == id);
            }
            case "GETRESERVES2":
            {
                p = args(req, 3);
                int o = toid(p[1]);
                Func<int, bool> sel = filter(p[2]);
                return reserverows(x => x.owner == o && sel(x.showid));
            }
            case "ADDRES":
            {
                p = args(req, 4);
                f = record(p[3], 12);
                r = new reserve { owner = toid(p[1]) };
                setreserve(r, f);
                s = findshow(r.showid);
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                r.id = nextreserve++;
                reserves.Add(r);
                s.dirty++;
                return "*OKI*" + r.id;
            }
            case "UPDATERES":
            {
                p = args(req, 5);
                f = record(p[4], 13);
                r = findreserve(p[2]);
                if (r == null)
                {
                    return "*ERR*no such reserve";
                }
                int oldshow = r.showid;
                setreserve(r, f);
                r.refunded = f[12];
                bump(r.showid);
                if (oldshow != r.showid)
                {
                    bump(oldshow);
                }
                return "*OKI*";
            }
            case "DELETERES":
            {
                p = args(req, 5);
                r = findreserve(p[2]);
                if (r == null)
                {
                    return "*ERR*no such reserve";
                }
                reserves.Remove(r);
                bump(r.showid);
                return "*OKI*";
            }
            case "ADDSHOW":
            {
                p = args(req, 4);
                f = record(p[3], 16);
                s = new show { id = nextshow++, owner = toid(p[1]) };
                setshow(s, f);
                s.status = f[15];
                shows.Add(s);
                ownerof(s.owner).dirty++;
                return "*OKI*" + s.id;
            }
            case "UPDATESHOW":
            {
                p = args(req, 5);
                f = record(p[4], 15);
                s = findshow(toid(p[2]));
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                setshow(s, f);
                ownerof(s.owner).dirty++;
                return "*OKI*";
            }
            case "DELETESHOW":
            {
                p = args(req, 4);
                s = findshow(toid(p[1]));
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                shows.Remove(s);
                reserves.RemoveAll(x => x.showid == s.id);
                ownerof(s.owner).dirty++;
                return "*OKI*";
            }
            case "ISSHOWLOCKED":
            {
                p = args(req, 3);
                s = findshow(toid(p[2]));
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                if (s.lockuser < 0)
                {
                    return "*OKI*;-1;1";
                }
                return "*OKI*" + date(s.lockdt) + ";" + s.lockuser + ";" + (fresh(s) ? "0" : "1");
            }
            case "LOCKSHOW":
            {
                p = args(req, 4);
                int u = toid(p[2]);
                s = findshow(toid(p[3]));
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                if (s.lockuser >= 0 && s.lockuser != u && fresh(s))
                {
                    user holder = users.Find(x => x.id == s.lockuser);
                    return "*NO2*" + (holder != null ? holder.email : s.lockuser.ToString());
                }
                s.lockuser = u;
                s.lockdt = DateTime.Now;
                return "*OKI*";
            }
            case "UNLOCKSHOW":
            {
                p = args(req, 4);
                s = findshow(toid(p[3]));
                if (s != null)
                {
                    s.lockuser = -1;
                    s.lockdt = DateTime.MinValue;
                }
                return "*OKI*";
            }
            case "SETSHOWSTAT":
            {
                p = req.Split('*');
                need(p, 4);
                s = findshow(toid(p[p.Length - 1]));
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                s.status = string.Join("*", p, 2, p.Length - 3);
                return "*OKI*";
            }
            case "SETWARNINGS":
            {
                p = args(req, 4);
                s = findshow(toid(p[2]));
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                s.warnings = p[3];
                return "*OKI*";
            }
            case "SETSHOWPRICES":
            {
                p = req.Split('*');
                need(p, 4);
                s = findshow(toid(p[p.Length - 1]));
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                s.prices = string.Join("*", p, 2, p.Length - 3);
                return "*OKI*";
            }
            case "LOCKRESERVE":
            {
                p = args(req, 4);
                r = findreserve(p[3]);
                if (r == null)
                {
                    return "*ERR*no such reserve";
                }
                r.lockuser = toid(p[2]);
                r.lockdt = now();
                bump(r.showid);
                return "*OKI*";
            }
            case "ADDTICKET":
            {
                p = args(req, 4);
                int n = toid(p[3]);
                if (n < 0)
                {
                    return "*ERR*bad ticket count";
                }
                owner o = ownerof(toid(p[2]));
                int first = o.nextticket;
                o.nextticket += n;
                return "*OKI*" + first;
            }
            case "ADDJ":
            {
                // ADDJ*temp*owner*unic*user*ht*ttva*tva*ttc*reference*mp*spectacle*reason: a '*' in the
                // free text is taken as part of spectacle, reason being the last part.
                p = req.Split('*');
                need(p, 13);
                journalrow j = new journalrow
                {
                    id = nextjournal++, owner = toid(p[2]), unic = p[3], user = toid(p[4]), ht = p[5], ttva = p[6], tva = p[7],
                    ttc = p[8], reference = unq(p[9]), mp = p[10], spectacle = unq(string.Join("*", p, 11, p.Length - 12)),
                    reason = unq(p[p.Length - 1]), timestamp = now()
                };
                journal.Add(j);
                seal(j);
                return "*OKI*" + j.id;
            }
            case "PAY":
            {
                p = args(req, 7);
                r = findreserve(p[3]);
                if (r == null)
                {
                    return "*ERR*no such reserve";
                }
                r.tpayd = p[4];
                r.printed = p[5];
                bump(r.showid);
                return "*OKI*";
            }
            case "REFUND":
            {
                p = args(req, 7);
                r = findreserve(p[3]);
                if (r == null)
                {
                    return "*ERR*no such reserve";
                }
                r.tpayd = p[4];
                r.refunded = p[5];
                bump(r.showid);
                return "*OKI*";
            }
            case "SCAN":
            {
                p = args(req, 6);
                r = findreserve(p[3]);
                if (r == null)
                {
                    return "*ERR*no such reserve";
                }
                r.scanned = p[4];
                bump(r.showid);
                return "*OKI*";
            }
            case "GETPM":
            {
                p = args(req, 2);
                int o = toid(p[1]);
                return ok(pms.Where(x => x.owner == o).Select(x => new string[] { x.id.ToString(), x.title, x.colour, x.fixedvalue, x.deleted }));
            }
            case "GETTRANSACTIONS":
            {
                p = args(req, 2);
                int o = toid(p[1]);
                List<string[]> rows = new List<string[]>();
                string prev = "";
                foreach (journalrow j in journal)
                {
                    if (j.owner == o)
                    {
                        string c = contentmd5(j);
                        rows.Add(new string[]
                        {
                            j.id.ToString(), j.timestamp, j.md5, j.md5bis, j.ht, j.ttva, j.tva, j.ttc, j.reference, j.mp,
                            j.spectacle, j.unic, j.reason, c, md5hex(prev + c)
                        });
                        prev = j.md5bis;
                    }
                }
                return ok(rows);
            }
            case "GETSC":
                return "*OKI*";
            case "GETSHOWDIRTYCOUNT":
            {
                p = args(req, 4);
                s = findshow(toid(p[2]));
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                return "*OKI*" + s.dirty + "*" + now();
            }
            case "GETSHOWSDIRTYCOUNT":
            {
                // GETSHOWSDIRTYCOUNT*owner*where*date; the date has no '*', the filter may.
                p = req.Split('*');
                need(p, 4);
                int o = toid(p[1]);
                Func<int, bool> sel = filter(string.Join("*", p, 2, p.Length - 3));
                return ok(shows.Where(x => x.owner == o && sel(x.id)).Select(x => new string[] { x.id.ToString(), x.dirty.ToString() }));
            }
            case "GETOWNERDIRTYCOUNT":
            {
                p = args(req, 3);
                owner o = ownerof(toid(p[1]));
                return "*OKI*" + o.dirty + "*" + gateway(o.brtime) + "*" + gateway(o.wixtime) + "*" + gateway(o.tofftime);
            }
            case "PUSHSMS":
            {
                p = args(req, 5);
                log("PUSHSMS " + p[3] + " " + escape(unq(p[4])));
                return "*OKI*";
            }
            case "SETGLOBAL":
            {
                p = args(req, 3);
                globals[p[1]] = p[2];
                return "*OKI*";
            }
            case "GETGLOBAL":
            {
                p = args(req, 2);
                string v;
                return "*OKI*" + (globals.TryGetValue(p[1], out v) ? v : "");
            }
            case "USEROK":
            {
                // Opened from the team SMS link: marks the user's entries in the show team as confirmed.
                p = args(req, 4);
                s = findshow(toid(p[2]));
                if (s == null)
                {
                    return "*ERR*no such show";
                }
                string[] team = s.peoples.Split(';');
                for (int i = 0; i < team.Length; i++)
                {
                    string[] e = team[i].Split(':');
                    if (e.Length >= 5 && e[0] == p[3])
                    {
                        e[4] = "1";
                        team[i] = string.Join(":", e);
                    }
                }
                s.peoples = string.Join(";", team);
                return "*OKI*";
            }
            default:
                return "*ERR*unknown command " + cmd;
        }
    }

    void setcompany(company c, string[] f)
    {
        // Write order: name, responsable, emailaddress, tel, postaladdress, town, cp, pays.
        c.name = unq(f[0]);
        c.responsable = unq(f[1]);
        c.email = f[2];
        c.tel = f[3];
        c.postaladdress = unq(f[4]);
        c.town = f[5];
        c.cp = f[6];
        c.pays = f[7];
    }

    void setuser(user u, string[] f, int at)
    {
        // Write order: firstname, lastname, email, phone, postaladd, status, owners, rooms, companies, pw.
        u.firstname = unq(f[at]);
        u.lastname = unq(f[at + 1]);
        u.email = f[at + 2];
        u.phone = f[at + 3];
        u.postaladd = unq(f[at + 4]);
        u.status = f[at + 5];
        u.owners = f[at + 6];
        u.rooms = f[at + 7];
        u.companies = f[at + 8];
        u.pw = f[at + 9];
    }

    void setreserve(reserve r, string[] f)
    {
        // Write order: showid, firstname, lastname, phone, email, date, location, types, printed,
        // tpayd, comment, origin.
        r.showid = toid(f[0]);
        r.firstname = unq(f[1]);
        r.lastname = unq(f[2]);
        r.phone = f[3];
        r.email = f[4];
        r.date = f[5];
        r.location = f[6];
        r.types = f[7];
        r.printed = f[8];
        r.tpayd = f[9];
        r.comment = unq(f[10]);
        r.origin = f[11];
    }

    void setshow(show s, string[] f)
    {
        // showname, company, dt, room, prices, tva, dauteur, frais, shortdesc, longdesc, owner, peoples,
        // duree, infoforticket, capacity (ADDSHOW adds status).
        s.name = unq(f[0]);
        s.company = f[1];
        s.dt = f[2];
        s.room = f[3];
        s.prices = unq(f[4]);
        s.tva = f[5];
        s.dauteur = f[6];
        s.frais = f[7];
        s.shortdesc = unq(f[8]);
        s.longdesc = unq(f[9]);
        int o;
        if (int.TryParse(f[10], NumberStyles.Integer, CultureInfo.InvariantCulture, out o) && o > 0)
        {
            s.owner = o;
        }
        s.peoples = f[11];
        s.duree = f[12];
        s.infoforticket = unq(f[13]);
        s.capacity = f[14];
    }

    string reserverows(Func<reserve, bool> sel)
    {
        return ok(reserves.Where(sel).Select(x => new string[]
        {
            x.id.ToString(), x.showid.ToString(), x.firstname, x.lastname, x.email, x.phone, x.date, x.location,
            x.types, x.printed, x.tpayd, x.comment, x.origin, x.lockdt, x.lockuser.ToString(), x.scanned, x.refunded
        }));
    }

    // The WHERE-like filters the callers build: "true", "showid IN (a,b)", "showid=a or showid=b",
    // "id=a or id=b" and "(id>=a and id<=b)". Only the ids are read (the column is the one the
    // command filters on); anything else is refused.
    static readonly Regex interm = new Regex(@"^\(?\s*(\w+)\s+in\s*\(([\d\s,]*)\)\s*\)?$", RegexOptions.IgnoreCase);
    static readonly Regex eqterm = new Regex(@"^\(?\s*(\w+)\s*=\s*(\d+)\s*\)?$");
    static readonly Regex rangeterm = new Regex(@"^\(?\s*(\w+)\s*>=\s*(\d+)\s+and\s+(\w+)\s*<=\s*(\d+)\s*\)?$", RegexOptions.IgnoreCase);

    static Func<int, bool> filter(string where)
    {
        string w = where.Trim();
        if (w.Equals("true", StringComparison.OrdinalIgnoreCase))
        {
            return x => true;
        }
        HashSet<int> ids = new HashSet<int>();
        List<int[]> ranges = new List<int[]>();
        foreach (string term in Regex.Split(w, @"\s+or\s+", RegexOptions.IgnoreCase))
        {
            Match m = interm.Match(term.Trim());
            if (m.Success)
            {
                foreach (string id in m.Groups[2].Value.Split(','))
                {
                    if (id.Trim().Length > 0)
                    {
                        ids.Add(toid(id.Trim()));
                    }
                }
                continue;
            }
            m = eqterm.Match(term.Trim());
            if (m.Success)
            {
                ids.Add(toid(m.Groups[2].Value));
                continue;
            }
            m = rangeterm.Match(term.Trim());
            if (m.Success)
            {
                ranges.Add(new int[] { toid(m.Groups[2].Value), toid(m.Groups[4].Value) });
                continue;
            }
            throw new FormatException("unsupported filter '" + where + "'");
        }
        return x =>
        {
            if (ids.Contains(x))
            {
                return true;
            }
            foreach (int[] rg in ranges)
            {
                if (x >= rg[0] && x <= rg[1])
                {
                    return true;
                }
            }
            return false;
        };
    }

    show findshow(int id)
    {
        return shows.Find(x => x.id == id);
    }

    reserve findreserve(string id)
    {
        int n = toid(id);
        return reserves.Find(x => x.id == n);
    }

    owner ownerof(int id)
    {
        owner o = owners.Find(x => x.id == id);
        if (o == null)
        {
            o = new owner { id = id, name = "", brtime = "now", wixtime = "now", tofftime = "now" };
            owners.Add(o);
        }
        return o;
    }

    void bump(int showid)
    {
        show s = findshow(showid);
        if (s != null)
        {
            s.dirty++;
        }
    }

    static bool fresh(show s)
    {
        return (DateTime.Now - s.lockdt).TotalSeconds < locklifeseconds;
    }

    static string gateway(string t)
    {
        return t == "now" ? now() : t;
    }

    static string[] args(string req, int count)
    {
        string[] p = req.Split('*', count);
        need(p, count);
        return p;
    }

    static void need(string[] p, int count)
    {
        if (p.Length < count)
        {
            throw new FormatException("expected " + count + " '*'-separated parts, got " + p.Length);
        }
    }

    static string[] record(string s, int count)
    {
        string[] f = s.Split('\x01');
        if (f.Length != count)
        {
            throw new FormatException("record has " + f.Length + " fields, expected " + count);
        }
        return f;
    }

    static string ok(IEnumerable<string[]> rows)
    {
        return "*OKI*" + string.Join("\x01", rows.Select(row => string.Join("\x02", row)));
    }

    static int toid(string s)
    {
        int n;
        if (!int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
        {
            throw new FormatException("'" + s + "' is not an integer");
        }
        return n;
    }

    static string unq(string s)
    {
        return s.Replace("''", "'");
    }

    public static string escape(string s)
    {
        return s.Replace("\r", "\\r").Replace("\n", "\\n");
    }

    static string date(DateTime d)
    {
        return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    static string now()
    {
        return date(DateTime.Now);
    }
}
