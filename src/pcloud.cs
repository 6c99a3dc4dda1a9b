using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography;
public class pcloud : MonoBehaviour
{
   /// <summary>
   /// Shared by every instance; all request methods build their URLs from it, appending ?r= and the
   /// scrambled payload for GET requests.
   /// </summary>
   public static string endpoint = "https://booking.example/p_/_pxyz2.php";

  /// <summary>
  /// Success handlers receive the text after the *OKI* prefix; error handlers receive the whole
  /// answer, or the raw body text on the main channel.
  /// </summary>
  public delegate void _OnSuccess(string s);
  public delegate void _OnError(string s);
  /// <summary>
  /// Main-channel events fired from GetRequest; unlike channel 2 they are never cleared after
  /// firing, so subscribers stay attached across requests.
  /// </summary>
  public event _OnSuccess OnSuccess;
  public event _OnError OnError;
  /// <summary>
  /// Channel-2 events fired from GetRequest2; they are set to null once a response reaches a
  /// non-null handler, so a subscription serves one response.
  /// </summary>
  public event _OnSuccess OnSuccess2;
  public event _OnError OnError2;
  /// <summary>
  /// Channels 3 to 6 fire only from their own coroutine, GetRequest3 through GetRequest6
  /// respectively.
  /// </summary>
  public event _OnSuccess OnSuccess3;
  public event _OnError OnError3;
  public event _OnSuccess OnSuccess4;
  public event _OnError OnError4;
  public event _OnSuccess OnSuccess5;
  public event _OnError OnError5;
  public event _OnSuccess OnSuccess6;
  public event _OnError OnError6;

  /// <summary>
  /// Per-channel state: phase is set by the request method and incremented once by the coroutine
  /// when the reply is handled; answer holds the decoded reply, starting as "err" and left so when
  /// the body isn't a recognized envelope.
  /// </summary>
  public int phase; public string answer;
  public int phase2; public string answer2;
  public int phase3; public string answer3;
  public int phase4; public string answer4;
  public int phase5; public string answer5;
  public int phase6; public string answer6;
  /// <summary>
  /// Shown at the start of each main-channel request unless skipped, and hidden when its response
  /// arrives; the other channels never touch it.
  /// </summary>
  public GameObject waitpanel;
  /// <summary>
  /// Count of upcoming main-channel requests that should not show waitpanel; each GetRequest call
  /// decrements it while positive. Example: 2 makes the next two requests run without the panel and
  /// the third show it.
  /// </summary>
  public int hidewaitpanel;
  /// <summary>
  /// One row of a GETSC reply as filled by parsesc: an id, a timestamp and an amount parsed with
  /// comma or dot decimals.
  /// </summary>
  public class p_suivicaisse
  {
    public int id;
    public System.DateTime dt;
    public double mouvement;

    public p_suivicaisse()
    {
      id = -1;
      dt = System.DateTime.Now;
      mouvement = 0;
    }
  };
   /// <summary>
   /// Row of a GETPM reply; col is built from a six-digit hex RGB string in parsepms and deleted
   /// keeps the integer flag as sent.
   /// </summary>
   public class p_pm
  {
    public int id;
    public string title;
    public Color col;
    public double fixedvalue;
    public int deleted;

    public p_pm()
    {
      id = -1;
      title = "";
      col = Color.black;
      fixedvalue = 0;
      deleted = 0;
    }
  };
  /// <summary>
  /// Room row from a GETROOMS reply; capacity stays text, and owner is the id compared against the
  /// login's owner list when filtering.
  /// </summary>
  public class p_room
  {
    public int id;
    public string name;
    public string shortname;
    public string capacity;
    public string postaladdress;
    public string website;
    public string emailaddress;
    public int owner;
    public string infoforticket;

    public p_room()
    {
      id = -1;
      name = "";
      shortname = "";
      capacity = "";
      postaladdress = "";
      website = "";
      emailaddress = "";
      owner = 0;
      infoforticket = "";
    }
  };
  public class p_company:System.ICloneable
  {
    public int id;
    public string name;
    public string emailaddress;
    public string postaladdress;
    public string town;
    public string cp;
    public string responsable;
    public string tel;
    public string pays;

    public p_company()
    {
      id = -1;
      name = "";
      emailaddress = "";
      postaladdress = "";
      town = "";
      cp = "";
      responsable = "";
      tel = "";
      pays = "";
    }

    /// <summary>
    /// MemberwiseClone makes a shallow copy; every field is a value or an immutable string, so
    /// edits to the copy don't reach the original.
    /// </summary>
    public object Clone()
    {
      return this.MemberwiseClone();
    }
  };
  /// <summary>
  /// Reservation row with the 17 fields read by parsereserves; origin, scanned and refunded aren't
  /// set by the constructor, so they start as null until parsed.
  /// </summary>
  public class p_reserve:System.ICloneable
  {
    public int id;
    public int showid;
    public string firstname;
    public string lastname;
    public string email;
    public string phone;
    public System.DateTime date;
    public string location;
    public string types;
    public string printed;
    public string tpayd;
    public string comment;
    public string origin;
    public System.DateTime lockdt;
    public int lockuserid;
    public string scanned;
    public string refunded;
    /// <summary>
    /// Shallow copy; all fields are values or strings, so the copy can be edited independently of
    /// the cached row.
    /// </summary>
    public object Clone()
    {
      return this.MemberwiseClone();
    }

    public p_reserve()
    {
      id = -1;
      showid = -1;
      firstname = "";
      lastname = "";
      email = "";
      phone = "";
      date = System.DateTime.Now;
      location = "";
      types = "";
      printed = "";
      tpayd = "";
      comment = "";
    }
  };
  /// <summary>
  /// Show row with the 24 text fields read by parseshows; visuel is never filled from that text,
  /// and lockdt, lockuserid and dirtycount come only from the parse.
  /// </summary>
  public class p_show:System.ICloneable
  {
    public int id;
    public string showname;
    public int company;
    public System.DateTime dt;
    public int room;
    public string prices;
    public string tva;
    public double dauteur;
    public double frais;
    public string shortdesc;
    public string longdesc;
    public byte[] visuel;
    public int miseenvente;
    public int ventecloturee;
    public int mode;
    public int owner;
    public string peoples;
    public int duree;
    public string infoforticket;
    public string capacity;
    public System.DateTime lockdt;
    public int lockuserid;
    public int dirtycount;
    public string status;
    public string warnings;

    

    /// <summary>
    /// Shallow copy: visuel is the one non-string reference field, so a clone and its original
    /// share the same byte array.
    /// </summary>
    public object Clone()
    {
        return this.MemberwiseClone();
    }

   public p_show()
    {
      id = -1;
      showname = "";
      company = -1;
      dt = System.DateTime.Now;
      room = -1;
      prices = "";
      tva = "";
      dauteur = 0;
      frais = 0;
      shortdesc = "";
      longdesc = "";
      visuel = null;
      miseenvente = 0;
      ventecloturee = 0;
      mode = 0;
      owner = 0;
      peoples = "";
      infoforticket = "";
      capacity = "";
      status = "";
      warnings = "";
    }

  };
  public class p_user:System.ICloneable
  {
    public int id;
    public string firstname;
    public string lastname;
    public string login;
    public string email;
    public System.DateTime creationdate;
    public System.DateTime lastlogindate;
    public string status;
    public string companies;
    public string owners;
    public string rooms;
    public System.DateTime eoudate;
    public string phone;
    public string postaladd;
    public string pw;

    public object Clone()
    {
      return this.MemberwiseClone();
    }

    /// <summary>
    /// Draws one uniform digit from a cryptographic generator by rejection: bytes 250–255 are
    /// redrawn, so the 250 kept values split into exactly 25 of each digit; taking all 256 values
    /// modulo 10 would make 0–5 slightly more likely.
    /// </summary>
    static int RandomDigit()
    {
      byte[] b = new byte[1];
      using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
      {
        do
        {
          rng.GetBytes(b);
        }
        while (b[0] >= 250);
      }
      return b[0] % 10;
    }

    /// <summary>
    /// New users get a six-character numeric pw, each character being '0' (48) plus RandomDigit();
    /// parseusers overwrites it with the stored value for fetched users.
    /// </summary>
    public p_user()
    {
      id = -1;
      firstname = "";
      lastname = "";
      login = "";
      email = "";
      creationdate = System.DateTime.Now;
      status = "";
      companies = "";
      owners = "";
      rooms = "";
      phone = "";
      postaladd = "";
      pw = "";
      pw += (char)(48 + RandomDigit());
      pw += (char)(48 + RandomDigit());
      pw += (char)(48 + RandomDigit());
      pw += (char)(48 + RandomDigit());
      pw += (char)(48 + RandomDigit());
      pw += (char)(48 + RandomDigit());

    }
  };

  /// <summary>
  /// Journal row from a transactions reply, kept as strings except timestamp; md5/md5bis and
  /// computedmd5/computedmd5bis are separate columns copied from the reply, none recomputed here.
  /// </summary>
  public class p_journal
  {
    public string id;
    public DateTime timestamp;
    public string md5;
    public string md5bis;
    public string ht;
    public string ttva;
    public string tva;
    public string ttc;
    public string _ref;
    public string mp;
    public string spectacle;
    public string unic;
    public string reason;
    public string computedmd5;
    public string computedmd5bis;

    public p_journal()
    {
      id = "";
      md5 = "";
      md5bis = "";
      ht = "";
      ttva = "";
      tva = "";
      ttc = "";
      _ref = "";
      mp = "";
      spectacle = "";
      unic = "";
      reason = "";
      computedmd5 = "";
      computedmd5bis = "";
    }
  };


  /// <summary>
  /// Cache lists; each parse method assigns a new list instead of clearing the old one, so
  /// references held elsewhere keep the previous rows.
  /// </summary>
  public List<p_suivicaisse> p_suivicaisses = new List<p_suivicaisse>();
  public List<p_pm> p_pms = new List<p_pm>();
  public List<p_room> p_rooms = new List<p_room>();
  public List<p_company> p_companies = new List<p_company>();
  public List<p_reserve> p_reserves = new List<p_reserve>();
  public List<p_show> p_shows = new List<p_show>();
  public List<p_user> p_users = new List<p_user>();
  public List<p_journal> p_journaux = new List<p_journal>();

  /// <summary>
  /// Raw bytes of the last reply whose body wasn't a recognized envelope, written by every
  /// channel's GET branch; GetRequest2, 4, 5 and 6 also test it when choosing POST.
  /// </summary>
  public byte[] data;
  /// <summary>
  /// CRC-16 with reflected polynomial 0xA001, initial value 0xFFFF and no final XOR (the
  /// CRC-16/MODBUS parameters), bits taken LSB first. This overload feeds each UTF-16 char value,
  /// the byte overload feeds bytes; the two agree only while every char is below 256, and
  /// DecryptString recomputes over bytes.
  /// </summary>
  static UInt16 _crc16(String buff, UInt32 len)
  {
    UInt16 crc = 0xffff;
    for (UInt16 pos = 0; pos < len; pos++)
    {
      crc ^= (UInt16)buff[pos]; // XOR byte into least sig. byte of crc

      for (UInt16 i = 8; i != 0; i--)
      { // Loop over each bit
        UInt16 lsb = (UInt16)((crc & 0x0001) == 0 ? 0 : 1);
        crc >>= 1; // Just divide by two
        if (lsb != 0)
        {          // And the LSB is set,
          crc ^= 0xA001;  // XOR it with 0xA001
        }
      }
    }
    return crc;
  }

  /// <summary>
  /// Byte overload used by DecryptString; len lets it checksum a prefix of a longer buffer.
  /// </summary>
  static UInt16 _crc16(byte[] buff, UInt32 len)
  {
    UInt16 crc = 0xffff;
    for (UInt16 pos = 0; pos < len; pos++)
    {
      crc ^= (UInt16)buff[pos]; // XOR byte into least sig. byte of crc

      for (UInt16 i = 8; i != 0; i--)
      { // Loop over each bit
        UInt16 lsb = (UInt16)((crc & 0x0001) == 0 ? 0 : 1);
        crc >>= 1; // Just divide by two
        if (lsb != 0)
        {          // And the LSB is set,
          crc ^= 0xA001;  // XOR it with 0xA001
        }
      }
    }
    return crc;
  }
  /// <summary>
  /// Scrambles ToCrypt into an uppercase alphanumeric string: each char is XORed with one of two
  /// key letters, the key letters and a four-digit lowercase hex CRC16 are appended, and the whole
  /// string's bits are packed LSB first into 5-bit groups, each written as one character from
  /// 0–9A–V. forcerandom nonzero fixes the key at "AA" for reproducible output; 0 picks random
  /// letters.
  /// </summary>
  public void CryptString(string ToCrypt, ref string Crypted, int forcerandom = 0)
  {
    UInt32 i;
    UInt32 indexB = 0;
    UInt32 bitIdx = 0;
    UInt32 bitsEncoded = 0;
    string Temp = "";
    string crc16;

    string random = "";
    // InitState reseeds Unity's global generator, so other code drawing from UnityEngine.Random
    // afterwards continues from this seed.
    if (forcerandom == 0)
      UnityEngine.Random.InitState(System.Environment.TickCount);
    else
      UnityEngine.Random.InitState(forcerandom);
    if (forcerandom == 0)
    {
      // Random.Range with int arguments excludes the upper bound, so each key letter lies between
      // 'A' and 'Y'.
      random += (char)(0x41 + UnityEngine.Random.Range(0, 25));
      random += (char)(0x41 + UnityEngine.Random.Range(0, 25));
    }
    else
    {
      random += 'A';
      random += 'A';
    }
    UInt32 len;
    len = (UInt32)ToCrypt.Length;
    string tmp = "";
    // Even positions use key letter 0, odd positions letter 1, and only the key's low six bits
    // apply. Example with key "AB": 'G' (0x47) at index 0 XOR (0x41 & 0x3F = 0x01) gives 'F'
    // (0x46); at index 1 it would XOR 0x02, giving 'E'.
    for (i = 0; i < len; i++)
    {
      tmp += ((char)(ToCrypt[(int)i] ^ (random[(int)(i & 1)] & 0b00111111))).ToString();
    }
    ToCrypt = tmp;

    // Key and checksum travel with the data: DecryptString finds them as the last six bytes, with
    // the CRC covering data plus key.
    ToCrypt += random;
    crc16 = _crc16(ToCrypt, (UInt32)ToCrypt.Length).ToString("x4");
    ToCrypt += crc16;

    // Each pass takes the next five bits, bit 0 of each char first, moving to the next char after
    // bit 7. Bits past the end read as 0, so n chars give ceil(8n/5) output characters: 11 chars
    // (5 data, 2 key, 4 CRC) are 88 bits, producing 18 characters with the last group padded by
    // two zero bits. Only bits 0–7 of each char are read.
    while (indexB < ToCrypt.Length)
    {
      bitsEncoded = 0;
      Int32 bit = 1;
      bit <<= (int)bitIdx;



      if (indexB < ToCrypt.Length && (ToCrypt[(int)indexB] & bit) != 0)
      {
        bitsEncoded |= 1U;
      }

      if (++bitIdx == 8)
      {
        indexB++;
        bitIdx = 0;
      }

       bit = 1;
      bit <<= (int)bitIdx;

      if (indexB < ToCrypt.Length && (ToCrypt[(int)indexB] & bit) != 0)
      {
        bitsEncoded |= 2U;
      }

      if (++bitIdx == 8)
      {
        indexB++;
        bitIdx = 0;
      }

       bit = 1;
      bit <<= (int)bitIdx;

      if (indexB < ToCrypt.Length && (ToCrypt[(int)indexB] & bit) != 0)
      {
        bitsEncoded |= 4U;
      }

      if (++bitIdx == 8)
      {
        indexB++;
        bitIdx = 0;
      }

       bit = 1;
      bit <<= (int)bitIdx;

      if (indexB < ToCrypt.Length && (ToCrypt[(int)indexB] & bit) != 0)
      {
        bitsEncoded |= 8U;
      }

      if (++bitIdx == 8)
      {
        indexB++;
        bitIdx = 0;
      }

       bit = 1;
      bit <<= (int)bitIdx;

      if (indexB < ToCrypt.Length && (ToCrypt[(int)indexB] & bit) != 0)
      {
        bitsEncoded |= 16U;
      }

      if (++bitIdx == 8)
      {
        indexB++;
        bitIdx = 0;
      }

      // Group values are 0–31, so IntToString always yields one character from the first 32 of
      // this alphabet; for example 17 becomes 'H'.
      string encoded = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
      Temp += IntToString((Int32)bitsEncoded, encoded.ToCharArray());


      
    }
    Temp.ToUpper();
    Crypted = Temp;
  }
  /// <summary>
  /// Decodes a reply made of '$'-separated scrambled segments and concatenates their plaintexts. A
  /// failing segment before the last '$' returns false with DeCrypted holding what decoded so far;
  /// text after the final '$' is decoded if non-empty, and the result then reflects only that
  /// decode. No '$' means one segment; empty input returns false; a trailing '$' returns the result
  /// of the segment before it.
  /// </summary>
  public bool DecryptString2(string Crypted, ref string DeCrypted)
  {
    string part;
    int pos;
    string end = "";
    bool f = false;
    DeCrypted = "";
    while (true)
    {
      pos = Crypted.IndexOf('$');
      if (pos < 0) break;
      part = Crypted.Substring(0, pos);
      Crypted = Crypted.Substring(pos + 1);
      f = DecryptString(part, ref end);
      if (!f) return false;
      DeCrypted += end;
    }
    if (Crypted.Length > 0)
    {
      f = DecryptString(Crypted, ref end);
      if (f) DeCrypted += end;
    }
    return f;
  }
  /// <summary>
  /// Reverses CryptString: unpacks every 5-bit character into bytes, reads the four trailing CRC
  /// hex digits and the two key bytes, checks the CRC over data plus key, then undoes the XOR.
  /// Returns false on a CRC mismatch, too-short input or any exception such as non-hex CRC digits,
  /// and DeCrypted is assigned only on success.
  /// </summary>
  public static bool DecryptString(string Crypted, ref string DeCrypted)
  {
    try
    {
      byte[] random = new byte[2];
      byte[] tmpdecrypted;
      // Sized to the character count, which exceeds the number of bytes those characters carry (5
      // bits per character, 8 per byte); bytes start at zero and bits are OR-ed in.
      tmpdecrypted = new byte[Crypted.Length];
      UInt32 idx = 0;
      UInt32 bit = 0;
      UInt32 idxorg = 0;
      while (Crypted.Length > idx)
      {
        byte val = (byte)Crypted[(int)idx];
        // Maps '0'–'9' to 0–9 and uppercase letters to 10 and up ('A' is 65, minus 55); only the
        // low five bits are tested below.
        if (val <= '9') val -= 48; else val -= 55;

        // A set bit is written by rebuilding the array as prefix, updated byte and suffix, which
        // keeps its length; this block repeats for each of the five bits, and the bit/idxorg
        // cursor advances after each whether or not the bit was set.
        if ((val & 1) != 0) // 1 en lsb
        {
          byte[] tmpd = new byte[0];
          if (idxorg > 0)
          {
            Array.Resize<byte>(ref tmpd, tmpd.Length + (int)idxorg);
            Array.Copy(tmpdecrypted, tmpd, idxorg);
          }
          // A set bit that would land beyond the buffer makes the decode fail instead of indexing
          // past the array.
          if (tmpdecrypted.Length <= idxorg) return false;

          byte savecurorg = tmpdecrypted[idxorg]; savecurorg |= (byte)(1 << (byte)bit);

          Array.Resize<byte>(ref tmpd, tmpd.Length + 1);
          tmpd[tmpd.Length - 1] = savecurorg;
          int savelen = tmpd.Length;
          Array.Resize<byte>(ref tmpd, tmpd.Length + tmpdecrypted.Length - (int)(idxorg + 1));
          Array.Copy(tmpdecrypted, (int)(idxorg + 1), tmpd, (int)savelen, (int)(tmpdecrypted.Length - (idxorg + 1)));
          tmpdecrypted = tmpd;
        }

        if (++bit == 8)
        {
          idxorg++;
          bit = 0;
        }


        if ((val & 2) != 0)
        {
          byte[] tmpd = new byte[0];
          if (idxorg > 0)
          {
            Array.Resize<byte>(ref tmpd, tmpd.Length + (int)idxorg);
            Array.Copy(tmpdecrypted, tmpd, idxorg);
          }
          if (tmpdecrypted.Length <= idxorg) return false;

          byte savecurorg = tmpdecrypted[idxorg]; savecurorg |= (byte)(1 << (byte)bit);

          Array.Resize<byte>(ref tmpd, tmpd.Length + 1);
          tmpd[tmpd.Length - 1] = savecurorg;
          int savelen = tmpd.Length;
          Array.Resize<byte>(ref tmpd, tmpd.Length + tmpdecrypted.Length - (int)(idxorg + 1));
          Array.Copy(tmpdecrypted, (int)(idxorg + 1), tmpd, (int)savelen, (int)(tmpdecrypted.Length - (idxorg + 1)));
          tmpdecrypted = tmpd;
        }

        if (++bit == 8)
        {
          idxorg++;
          bit = 0;
        }


        if ((val & 4) != 0)
        {
          byte[] tmpd = new byte[0];
          if (idxorg > 0)
          {
            Array.Resize<byte>(ref tmpd, tmpd.Length + (int)idxorg);
            Array.Copy(tmpdecrypted, tmpd, idxorg);
          }
          if (tmpdecrypted.Length <= idxorg) return false;

          byte savecurorg = tmpdecrypted[idxorg]; savecurorg |= (byte)(1 << (byte)bit);

          Array.Resize<byte>(ref tmpd, tmpd.Length + 1);
          tmpd[tmpd.Length - 1] = savecurorg;
          int savelen = tmpd.Length;
          Array.Resize<byte>(ref tmpd, tmpd.Length + tmpdecrypted.Length - (int)(idxorg + 1));
          Array.Copy(tmpdecrypted, (int)(idxorg + 1), tmpd, (int)savelen, (int)(tmpdecrypted.Length - (idxorg + 1)));
          tmpdecrypted = tmpd;
        }

        if (++bit == 8)
        {
          idxorg++;
          bit = 0;
        }

        if ((val & 8) != 0)
        {
          byte[] tmpd = new byte[0];
          if (idxorg > 0)
          {
            Array.Resize<byte>(ref tmpd, tmpd.Length + (int)idxorg);
            Array.Copy(tmpdecrypted, tmpd, idxorg);
          }
          if (tmpdecrypted.Length <= idxorg) return false;

          byte savecurorg = tmpdecrypted[idxorg]; savecurorg |= (byte)(1 << (byte)bit);

          Array.Resize<byte>(ref tmpd, tmpd.Length + 1);
          tmpd[tmpd.Length - 1] = savecurorg;
          int savelen = tmpd.Length;
          Array.Resize<byte>(ref tmpd, tmpd.Length + tmpdecrypted.Length - (int)(idxorg + 1));
          Array.Copy(tmpdecrypted, (int)(idxorg + 1), tmpd, (int)savelen, (int)(tmpdecrypted.Length - (idxorg + 1)));
          tmpdecrypted = tmpd;
        }

        if (++bit == 8)
        {
          idxorg++;
          bit = 0;
        }

        if ((val & 16) != 0)
        {
          byte[] tmpd = new byte[0];
          if (idxorg > 0)
          {
            Array.Resize<byte>(ref tmpd, tmpd.Length + (int)idxorg);
            Array.Copy(tmpdecrypted, tmpd, idxorg);
          }
          if (tmpdecrypted.Length <= idxorg) return false;

          byte savecurorg = tmpdecrypted[idxorg]; savecurorg |= (byte)(1 << (byte)bit);

          Array.Resize<byte>(ref tmpd, tmpd.Length + 1);
          tmpd[tmpd.Length - 1] = savecurorg;
          int savelen = tmpd.Length;
          Array.Resize<byte>(ref tmpd, tmpd.Length + tmpdecrypted.Length - (int)(idxorg + 1));
          Array.Copy(tmpdecrypted, (int)(idxorg + 1), tmpd, (int)savelen, (int)(tmpdecrypted.Length - (idxorg + 1)));
          tmpdecrypted = tmpd;
        }

        if (++bit == 8)
        {
          idxorg++;
          bit = 0;
        }

        idx++;
      }
      // After the loop idxorg equals the original length n, because 5·ceil(8n/5) bits lie between
      // 8n and 8n+4; the increment makes it n+1, so the offsets below are one larger than in
      // CryptString. Example: n = 11 gives 18 characters, 90 bits, idxorg 11 then 12, CRC at bytes
      // 7–10 and key at 5–6.
      idxorg++;
      // The smallest valid message is the six key and CRC bytes of an empty plaintext, giving
      // idxorg 7; below 5 the CRC copy would start before the array.
      if (idxorg < 5) return false;
      byte[] crcbytes;
      crcbytes = new byte[4];
      Array.Copy(tmpdecrypted, (int)idxorg - 5, crcbytes, 0, 4);
      // The four CRC characters are read as UTF-8 text and parsed as hex, so they must be ASCII
      // hex digits; anything else throws and is caught as a failure.
      UInt32 crc = Convert.ToUInt16(Encoding.UTF8.GetString(crcbytes, 0, crcbytes.Length), 16);
      // Covers bytes 0 to n-5 (data plus key), the same span CryptString hashed before appending
      // the CRC.
      if (_crc16(tmpdecrypted, idxorg - 5) != crc) return false;
      random[0] = tmpdecrypted[idxorg - 7 + 0];
      random[1] = tmpdecrypted[idxorg - 7 + 1];
      // Truncating to n-6 bytes drops key and CRC, leaving only the XORed data.
      Array.Resize<byte>(ref tmpdecrypted, (int)idxorg - 7);
      UInt32 i;
      UInt32 len;
      len = (UInt32)tmpdecrypted.Length;
      string tmp = "";
      // Each byte is XORed with the same alternating key letter masked to six bits and cast
      // straight to char, so only characters below 256 survive a round trip.
      for (i = 0; i < len; i++)
      {
        byte tmpval = tmpdecrypted[(int)i];
        tmpval ^= (byte)((random[(int)i & 1]) & 0b00111111);
        tmp += ((char)tmpval).ToString();
      }
      DeCrypted = tmp;
      return true;
    }
    catch (Exception)
    {
      return false;
    }
  }

  /// <summary>
  /// Writes value in the base given by baseChars.Length, most significant digit first; the do-while
  /// makes 0 produce baseChars[0]. With the 36-character alphabet used here, 37 becomes "11" and 35
  /// becomes "Z". value must be non-negative, since a negative remainder would be used as an index.
  /// </summary>
  public static string IntToString(int value, char[] baseChars)
  {
    string result = string.Empty;
    int targetBase = baseChars.Length;

    do
    {
      result = baseChars[value % targetBase] + result;
      value = value / targetBase;
    }
    while (value > 0);
    return result;
  }
  public bool CertificateValidation()
  {
    return true;




  }
  /// <summary>
  /// Main-channel busy code, nonzero from the request method's call until GetRequest receives the
  /// reply. Some methods share a code (addreserve and updatereserve use 4; adduser, addcompany and
  /// updatecompany use 7; deleteuser and deletecompany use 10), so it doesn't identify a request
  /// uniquely.
  /// </summary>
  public int currequest;


  /// <summary>
  /// Main-channel template repeated by most request methods: return -1 while currequest or inGR is
  /// set, mark the channel busy, set phase to 1, scramble "VERB*args", clear answer, start
  /// GetRequest and return 0. The reply comes later through OnSuccess or OnError, and phase reads 2
  /// once it has been handled.
  /// </summary>
  public int getsc(int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(A):" + currequest.ToString());
      return -1;
    }
    currequest = 1;
    phase = 1;
    string ToCrypt, Crypted;
    ToCrypt = "GETSC*" + owner.ToString();
    Crypted = "";
    CryptString(ToCrypt, ref Crypted);
    answer = "";
    // StartCoroutine runs GetRequest up to its first yield immediately, so inGR is already 1 when
    // this method returns.
    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));
    return 0;
  }
  public int parsesc(string r)
  {
    string[] tab1;
    string[] tab2;
    p_suivicaisses = new List<p_suivicaisse>();

    tab1 = r.Split(new char[] { '\u0001' });
    foreach (string s in tab1)
    {
      tab2 = s.Split(new char[] { '\u0002' });
      p_suivicaisse d = new p_suivicaisse();
      if (tab2.Length >= 3)
      {

        int.TryParse(tab2[0], out d.id);
        DateTime.TryParse(tab2[1], out d.dt);
        double.TryParse(tab2[2].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d.mouvement);
        
        p_suivicaisses.Add(d);
      }
    }
    return 0;
  }
  /// <summary>
  /// Same pattern as getsc with the GETPM verb.
  /// </summary>
  public int getpms(int owner)
  {
     if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(A):" + currequest.ToString());
      return -1;
    }
    currequest = 1;
    phase = 1;
    string ToCrypt, Crypted;
    ToCrypt = "GETPM*" + owner.ToString();
    Crypted = "";
    CryptString(ToCrypt, ref Crypted);
    answer = "";
    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));
    return 0;
  }
  /// <summary>
  /// Needs five fields per record; fixedvalue accepts comma decimals like the other numeric fields.
  /// </summary>
  public int parsepms(string r)
  {
    string[] tab1;
    string[] tab2;
    p_pms = new List<p_pm>();

    tab1 = r.Split(new char[] { '\u0001' });
    foreach (string s in tab1)
    {
      tab2 = s.Split(new char[] { '\u0002' });
      p_pm d = new p_pm();
      if (tab2.Length >= 5)
      {

        int.TryParse(tab2[0], out d.id);
        d.title = tab2[1];
        d.col = Color.black;
        // Read with Convert.ToUInt32 rather than TryParse, so non-hex text throws out of the whole
        // parse; "FF8000" gives red 255, green 128, blue 0 at full alpha.
        UInt32 color = System.Convert.ToUInt32(tab2[2], 16);
        d.col = new Color32(
          (byte)(color >> 16),
          (byte)(color >> 8),
          (byte)(color >> 0),
        255);
        d.fixedvalue = 0;
        double.TryParse(tab2[3].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d.fixedvalue);
        int.TryParse(tab2[4], out d.deleted);
        p_pms.Add(d);
      }
    }
    return 0;
  }
  /// <summary>
  /// Needs nine fields per record, then keeps only rooms allowed by login.owners and login.rooms,
  /// arrays of id strings; entries that aren't integers never match.
  /// </summary>
  public int parserooms(string r)
  {
    string[] tab1;
    string[] tab2;
    p_rooms = new List<p_room>();

    tab1 = r.Split(new char[] { '\u0001' });
    foreach (string s in tab1)
    {
      tab2 = s.Split(new char[] { '\u0002' });
      p_room d = new p_room();
      if (tab2.Length >= 9)
      {

        int.TryParse(tab2[0], out d.id);
        d.name = tab2[1];
        d.shortname = tab2[2];
        d.capacity = tab2[3];
        d.postaladdress = tab2[4];
        d.website = tab2[5];
        d.emailaddress = tab2[6];
        int.TryParse(tab2[7], out d.owner);
        d.infoforticket = tab2[8];
        bool skip = false;
        // The owner filter is active only when the array has an entry and the first isn't empty; a
        // room is kept if its owner appears in it.
        if (login.owners != null && login.owners.Length>0 && login.owners[0] != "")
        {
          skip = true;
          for (int i = 0; i < login.owners.Length; i++)
          {
            int test = 0;
            if (int.TryParse(login.owners[i], out test) && test == d.owner)
            {
              skip = false;
              break;
            }
          }
        }
        // Resetting skip here means that, when a room list is active, it alone decides, replacing
        // the owner decision instead of adding to it.
        if (login.rooms != null && login.rooms.Length > 0 && login.rooms[0] != "")
        {
          skip = true;
          for (int i = 0; i < login.rooms.Length; i++)
          {
            int test = 0;
            if (int.TryParse(login.rooms[i], out test) && test == d.id)
            {
              skip = false;
              break;
            }
          }
        }
       
        if (!skip) p_rooms.Add(d);
      }
    }
    return 0;
  }

  /// <summary>
  /// Needs nine fields; everything except id is copied as text, and no login filtering applies.
  /// </summary>
  public int parsecompanies(string r)
  {
    string[] tab1;
    string[] tab2;
    p_companies = new List<p_company>();

    tab1 = r.Split(new char[] { '\u0001' });
    foreach (string s in tab1)
    {
      tab2 = s.Split(new char[] { '\u0002' });
      p_company d = new p_company();
      if (tab2.Length >= 9)
      {

        int.TryParse(tab2[0], out d.id);
        d.name = tab2[1];
        d.emailaddress = tab2[2];
        d.postaladdress = tab2[3];
        d.town = tab2[4];
        d.cp = tab2[5];
        d.responsable = tab2[6];
        d.tel = tab2[7];
        d.pays = tab2[8];
        
        p_companies.Add(d);
      }
    }
    return 0;
  }
  /// <summary>
  /// Needs seventeen fields; dates use DateTime.TryParse with the current culture, and printed,
  /// tpayd, scanned and refunded stay raw text.
  /// </summary>
  public int parsereserves(string r)
  {
    string[] tab1;
    string[] tab2;
    p_reserves = new List<p_reserve>();

    tab1 = r.Split(new char[] { '\u0001' });
    foreach (string s in tab1)
    {
      tab2 = s.Split(new char[] { '\u0002' });
      p_reserve d = new p_reserve();
      if (tab2.Length >= 17)
      {

        int.TryParse(tab2[0], out d.id);
        int.TryParse(tab2[1], out d.showid);
        d.firstname = tab2[2];
        d.lastname = tab2[3];
        d.email = tab2[4];
        d.phone = tab2[5];
        System.DateTime.TryParse(tab2[6], out d.date);
        d.location = tab2[7];
        d.types = tab2[8];
        d.printed = tab2[9];
        d.tpayd = tab2[10];
        d.comment = tab2[11];
        d.origin = tab2[12];
        System.DateTime.TryParse(tab2[13], out d.lockdt);
        int.TryParse(tab2[14], out d.lockuserid);
        d.scanned = tab2[15];
        d.refunded = tab2[16];
        p_reserves.Add(d);
      }
    }
    return 0;
  }
  /// <summary>
  /// Orders shows by ascending dt for sortshowbydate; List.Sort isn't stable, so shows at the same
  /// instant may swap places.
  /// </summary>
  public int Compare(p_show d1, p_show d2)
  {
    if (d1.dt < d2.dt) return -1;
    if (d1.dt > d2.dt) return +1;
    return 0;
  }
  public void sortshowbydate()
  {
    p_shows.Sort(Compare);
  }
  /// <summary>
  /// Needs 24 fields; dauteur and frais accept comma decimals.
  /// </summary>
  public int parseshows(string r)
  {
    string[] tab1;
    string[] tab2;
    p_shows = new List<p_show>();

    tab1 = r.Split(new char[] { '\u0001' });
    foreach (string s in tab1)
    {
      tab2 = s.Split(new char[] { '\u0002' });
      p_show d = new p_show();
     
      if (tab2.Length >= 24)
      {

        int.TryParse(tab2[0], out d.id);
        d.showname = tab2[1];
        int.TryParse(tab2[2], out d.company);
        DateTime.TryParse(tab2[3], out d.dt);
        

        int.TryParse(tab2[4], out d.room);
        d.prices = tab2[5];
        d.tva = tab2[6];
        double.TryParse(tab2[7].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d.dauteur);
        double.TryParse(tab2[8].Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d.frais);
        d.shortdesc = tab2[9];
        d.longdesc = tab2[10];
        d.visuel = null;
        int.TryParse(tab2[11], out d.miseenvente);
        int.TryParse(tab2[12], out d.ventecloturee);
        int.TryParse(tab2[13], out d.mode);
        int.TryParse(tab2[14], out d.owner);
        d.peoples = tab2[15];
        int.TryParse(tab2[16], out d.duree);
        d.infoforticket = tab2[17];
        d.capacity = tab2[18];
        System.DateTime.TryParse(tab2[19], out d.lockdt);
        int.TryParse(tab2[20], out d.lockuserid);
        int.TryParse(tab2[21], out d.dirtycount);
        d.status = tab2[22];
        d.warnings = tab2[23];

        bool skip = false;
        // Company filter, active under the same non-empty-first-entry rule as in parserooms; keeps
        // the show if its company id is listed.
        if (login.companies != null && login.companies.Length > 0 && login.companies[0] != "")
        {
          skip = true;
          for (int i = 0; i < login.companies.Length; i++)
          {
            int test = 0;
            if (int.TryParse(login.companies[i], out test) && test == d.company)
            {
              skip = false;
              break;
            }
          }
        }
        // When active, the room filter resets skip and so overrides the company result, keeping
        // the show only if its room id is listed.
        if (login.rooms != null && login.rooms.Length > 0 && login.rooms[0] != "")
        {
          skip = true;
          for (int i = 0; i < login.rooms.Length; i++)
          {
            int test = 0;
            if (int.TryParse(login.rooms[i], out test) && test == d.room)
            {
              skip = false;
              break;
            }
          }
        }
        if (!skip) p_shows.Add(d);
      }
    }
    return 0;
  }
  /// <summary>
  /// True when any requested name equals one of the ';'-separated tokens of status, compared
  /// exactly and case-sensitively. Example: status "edit;view" with ("view") is true, with ("View")
  /// or ("vie") false. A null status or array, or no names at all, gives false.
  /// </summary>
  public static bool checkstatus(string status, params string[] functions)
  {
    if (status == null) return false;
    if (functions == null) return false;
    string[] tf = status.Split(new char[] { ';' });
    for (int j = 0; j < functions.Length; j++)
    {
      for (int i = 0; i < tf.Length; i++)
      {
        if (functions[j] == tf[i]) return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Main-channel request with the GETPEOPLES2 verb and busy code 2.
  /// </summary>
  public int getusers(int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(B):" + currequest.ToString());
      return -1;
    }
    currequest = 2;
    phase = 1;
      string ToCrypt,Crypted;
      ToCrypt = "GETPEOPLES2*" + owner.ToString();

      Crypted = "";

      CryptString(ToCrypt, ref Crypted);
      answer = "";



      StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));
    return 0;
  }
  /// <summary>
  /// Needs fifteen fields; pw comes from the reply, replacing the random digits the constructor
  /// generated.
  /// </summary>
  public int parseusers(string r)
  {
    string[] tab1;
    string[] tab2;
    p_users = new List<p_user>();

    tab1 = r.Split(new char[] { '\u0001' });
    foreach (string s in tab1)
    {
      tab2 = s.Split(new char[] { '\u0002' });
      p_user d = new p_user();
      if (tab2.Length >=15)
      {

        int.TryParse(tab2[0], out d.id);
        d.firstname = tab2[1];
        d.lastname = tab2[2];
        d.login = tab2[3];
        d.email = tab2[4];
        System.DateTime.TryParse(tab2[5], out d.creationdate);
        System.DateTime.TryParse(tab2[6], out d.lastlogindate);
        d.status = tab2[7];
        d.companies = tab2[8];
        d.owners = tab2[9];
        d.rooms = tab2[10];
        System.DateTime.TryParse(tab2[11], out d.eoudate);
        d.phone = tab2[12];
        d.postaladd = tab2[13];
        d.pw = tab2[14];
        p_users.Add(d);
      }
    }
    return 0;
  }

  public int addshow(int user, p_show show, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(C):" + currequest.ToString());
      return -1;
    }
    currequest = 3;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "ADDSHOW*" + owner.ToString() + "*" + user.ToString() + "*" + show.showname.Replace("'", "''").Replace("*", " ") + '\x01' +
        show.company.ToString() + '\x01' + show.dt.ToString("yyyy-MM-dd HH:mm:ss") + '\x01' +
        show.room.ToString() + '\x01' + show.prices.Replace("'", "''") + '\x01' +
        show.tva + '\x01' + show.dauteur.ToString(new System.Globalization.CultureInfo("en-US")) + '\x01' + show.frais.ToString(new System.Globalization.CultureInfo("en-US")) + '\x01' +
        show.shortdesc.Replace("'", "''") + '\x01' + show.longdesc.Replace("'", "''") + '\x01' +
        show.owner.ToString() + '\x01' + show.peoples + '\x01' + show.duree.ToString() + '\x01' + show.infoforticket.Replace("'", "''") + '\x01' + show.capacity + '\x01' + show.status;

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    // Passing the payload as strdata makes GetRequest POST it in the datas form field, with a
    // 600-second timeout, instead of putting it in the URL.
    StartCoroutine(GetRequest(endpoint, Crypted));

    return 0;
  }
  /// <summary>
  /// noerrormess only silences the busy log; the call still returns -1 while the channel is busy.
  /// </summary>
  public int gettransactions(int owner, bool noerrormess = false)
  {
    if (currequest != 0 || inGR != 0)
    {
      if (!noerrormess)
        Debug.LogError("reentering getrequest(D):" + currequest.ToString());
      return -1;
    }
    currequest = 4513;
    phase = 1;
    string ToCrypt, Crypted;
    ToCrypt = "GETTRANSACTIONS*" + owner.ToString();
    ;


    Crypted = "";

    CryptString(ToCrypt, ref Crypted);

    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Needs fifteen fields; all kept as text except timestamp.
  /// </summary>
  public int parsejournaux(string r)
  {
    string[] tab1;
    string[] tab2;
    p_journaux = new List<p_journal>();

    tab1 = r.Split(new char[] { '\u0001' });
    foreach (string s in tab1)
    {
      tab2 = s.Split(new char[] { '\u0002' });
      p_journal d = new p_journal();
      if (tab2.Length >= 15)
      {

        d.id = tab2[0];
        DateTime.TryParse(tab2[1], out d.timestamp);
        d.md5 = tab2[2];
        d.md5bis = tab2[3];
        d.ht = tab2[4];
        d.ttva = tab2[5];
        d.tva = tab2[6];
        d.ttc = tab2[7];
        d._ref = tab2[8];
        d.mp = tab2[9];
        d.spectacle = tab2[10];
        d.unic = tab2[11];
        d.reason = tab2[12];
        d.computedmd5 = tab2[13];
        d.computedmd5bis = tab2[14];

        p_journaux.Add(d);
      }
    }
    return 0;
  }
  /// <summary>
  /// All arguments go as '*'-separated header fields; only reference, spectacle and reason get
  /// their single quotes doubled, and amounts are sent as the strings given.
  /// </summary>
  public int addjournal(int temp, int owner, string unic, int user, string ht, string ttva, string tva, string ttc, string reference, string mp, string spectacle, string reason)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(E):" + currequest.ToString());
      return -1;
    }
    currequest = 444;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "ADDJ*" + temp.ToString() + '*' + owner.ToString() +'*' + unic + '*' + user.ToString() +
      '*' + ht + '*' + ttva + '*' + tva + '*' + ttc + '*' + reference.Replace("'", "''") + '*' + mp + '*' + spectacle.Replace("'", "''")  + '*' + reason.Replace("'", "''");
    ;

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);

    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  public int addreserve(int user, p_reserve reserve, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(F):" + currequest.ToString());
      return -1;
    }
    currequest = 4;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "ADDRES*" + owner.ToString() + "*" + user.ToString() + "*" + reserve.showid.ToString() + '\x01' +
        reserve.firstname.Replace("'", "''") + '\x01' + reserve.lastname.Replace("'", "''") + '\x01' + reserve.phone + '\x01' + reserve.email + '\x01' +
        reserve.date.ToString("yyyy-MM-dd HH:mm:ss") + '\x01' + reserve.location + '\x01' + reserve.types + '\x01' + reserve.printed + '\x01'
        + reserve.tpayd + '\x01' + reserve.comment.Replace("'", "''") + '\x01' + reserve.origin;

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }

  /// <summary>
  /// Same layout as addreserve with reserve.id in the header and refunded appended at the end.
  /// </summary>
  public int updatereserve(int user, p_reserve reserve, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(G):" + currequest.ToString());
      return -1;
    }
    currequest = 4;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "UPDATERES*" + owner.ToString() + "*" + reserve.id.ToString() + "*" + user.ToString() + "*" + reserve.showid.ToString() + '\x01' +
        reserve.firstname.Replace("'", "''") + '\x01' + reserve.lastname.Replace("'", "''") + '\x01' + reserve.phone + '\x01' + reserve.email + '\x01' +
        reserve.date.ToString("yyyy-MM-dd HH:mm:ss") + '\x01' + reserve.location + '\x01' + reserve.types + '\x01' + reserve.printed + '\x01'
        + reserve.tpayd + '\x01' + reserve.comment.Replace("'", "''") + '\x01' + reserve.origin + '\x01' + reserve.refunded;

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Same field layout as addshow with show.id added to the header, but status isn't sent and the
  /// payload goes in the URL via GET.
  /// </summary>
  public int updateshow(int owner, int user, p_show show)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(H):" + currequest.ToString());
      return -1;
    }
    currequest = 5;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "UPDATESHOW*" + owner.ToString() + "*" + show.id.ToString() + "*" + user.ToString() + "*" + show.showname.Replace("'", "''").Replace("*", " ") + '\x01' +
        show.company.ToString() + '\x01' + show.dt.ToString("yyyy-MM-dd HH:mm:ss") + '\x01' +
        show.room.ToString() + '\x01' + show.prices.Replace("'", "''") + '\x01' +
        show.tva + '\x01' + show.dauteur.ToString(new System.Globalization.CultureInfo("en-US")) + '\x01' + show.frais.ToString(new System.Globalization.CultureInfo("en-US")) + '\x01' +
        show.shortdesc.Replace("'", "''") + '\x01' + show.longdesc.Replace("'", "''") + '\x01' +
        show.owner.ToString() + '\x01' + show.peoples + '\x01' + show.duree.ToString() + '\x01' + show.infoforticket.Replace("'", "''") + '\x01' + show.capacity;

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// iduser comes first in the header, followed by the edited user's id; the fields end with pw as
  /// held in the p_user.
  /// </summary>
  public int updateuser(int iduser, p_user user)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(I):" + currequest.ToString());
      return -1;
    }
    currequest = 6;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "UPDATEUSER*" + iduser.ToString() + "*" + user.id.ToString() + '\x01' +
         user.firstname.Replace("'", "''") + '\x01' + user.lastname.Replace("'", "''") + '\x01' + user.email + '\x01' + user.phone + '\x01' + user.postaladd.Replace("'", "''")
        + '\x01' + user.status + '\x01' + user.owners + '\x01' + user.rooms + '\x01' + user.companies + '\x01' + user.pw;
    
    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Header owner*iduser, then the same ten user fields as updateuser.
  /// </summary>
  public int adduser(int iduser, p_user user, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(J):" + currequest.ToString());
      return -1;
    }
    currequest = 7;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt =  "ADDUSER*" + owner.ToString()+"*" + iduser.ToString() + "*"
         + user.firstname.Replace("'", "''") + '\x01' + user.lastname.Replace("'", "''") + '\x01' + user.email + '\x01' + user.phone + '\x01' + user.postaladd.Replace("'", "''") + '\x01'  + user.status + '\x01' + user.owners + '\x01' + user.rooms + '\x01' + user.companies + '\x01' + user.pw;

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  public int addcompany(int iduser, p_company company, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(J):" + currequest.ToString());
      return -1;
    }
    currequest = 7;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "ADDCOMPANY*" + owner.ToString() + "*" + iduser.ToString() + "*"
       +  company.name.Replace("'", "''") + '\x01' + company.responsable.Replace("'", "''") + '\x01' + company.emailaddress + '\x01' 
        + company.tel + '\x01' + company.postaladdress.Replace("'", "''") + '\x01' + company.town + '\x01' + company.cp + '\x01' + company.pays;

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Same field layout as addcompany with company.id added to the header.
  /// </summary>
  public int updatecompany(int iduser, p_company company, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(J):" + currequest.ToString());
      return -1;
    }
    currequest = 7;
    phase = 1;
    string ToCrypt; string Crypted;

    ToCrypt = "UPDATECOMPANY*" + owner.ToString() + "*" + iduser.ToString() + "*" + company.id.ToString() + "*" +
       company.name.Replace("'", "''") + '\x01' + company.responsable.Replace("'", "''") + '\x01' + company.emailaddress + '\x01' +
        company.tel + '\x01' + company.postaladdress.Replace("'", "''") + '\x01' +  company.town + '\x01' + company.cp + '\x01' + company.pays;
    
    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Header order here is showid*user*owner, unlike most verbs, which lead with owner.
  /// </summary>
  public int deleteshow(int user, int showid, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(K):" + currequest.ToString());
      return -1;
    }
    currequest = 8;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "DELETESHOW*" + showid.ToString()+"*"+ user.ToString() + "*" + owner.ToString();

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Header owner*id*user*showid.
  /// </summary>
  public int deletereserve(int user, int id, int owner, int showid)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(L):" + currequest.ToString());
      return -1;
    }
    currequest = 9;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "DELETERES*" + owner.ToString() + "*" + id.ToString() + "*" + user.ToString() + "*" + showid.ToString();

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Header userid*user with no owner.
  /// </summary>
  public int deleteuser(int user, int userid)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(M):" + currequest.ToString());
      return -1;
    }
    currequest = 10;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "DELETEUSER*" + userid.ToString() + "*" + user.ToString();


    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Header companyid*user*ownerid.
  /// </summary>
  public int deletecompany(int user, int companyid, int ownerid)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(M):" + currequest.ToString());
      return -1;
    }
    currequest = 10;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "DELETECOMPANY*" + companyid.ToString() + "*" + user.ToString() + "*" + ownerid.ToString();


    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }

  /// <summary>
  /// noerrormess only silences the busy log, as in gettransactions.
  /// </summary>
  public int getrooms(int owner, bool noerrormess = false)
  {
    if (currequest != 0 || inGR != 0)
    {
      if (!noerrormess)
        Debug.LogError("reentering getrequest(N):" + currequest.ToString());
      return -1;
    }
    currequest = 11;
    phase = 1;
    string ToCrypt, Crypted;
    ToCrypt = "GETROOMS*" + owner.ToString();
    ;


    Crypted = "";

    CryptString(ToCrypt,ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Starts phase at 3 instead of 1, so it reads 4 once the reply has been handled.
  /// </summary>
  public int getcompanies(int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(O):" + currequest.ToString());
      return -1;
    }
    currequest = 12;
    phase = 3;
    string ToCrypt, Crypted;
    ToCrypt = "GETCOMPANIES*" + owner.ToString();
    ;


    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Set to 1 by GetRequest on entry and back to 0 when the reply arrives. ingr3 to ingr6 are
  /// per-channel counters, raised on coroutine entry and lowered on exit.
  /// </summary>
  public int inGR = 0;
  int ingr3 = 0;
  int ingr4 = 0;
  int ingr5 = 0;
  int ingr6 = 0;

  /// <summary>
  /// Body as UTF-8 text, or an empty string when the download handler has no data.
  /// </summary>
  static string readanswer(UnityWebRequest webRequest)
  {
    byte[] raw = webRequest.downloadHandler.data;
    if (raw == null) return "";
    return Encoding.UTF8.GetString(raw);
  }

  /// <summary>
  /// Recognizes two envelopes: '!'…'?' wraps scrambled text decoded by DecryptString2, and a
  /// leading '*' marks plain text passed through whole. Bodies of two characters or fewer, or any
  /// other shape, return false and leave ans untouched, normally "err". The '!' case returns true
  /// even if decryption fails, leaving ans with only the segments that decoded, possibly empty.
  /// </summary>
  bool decodeanswer(string raw, ref string ans)
  {
    int len = raw.Length;
    if (len <= 2) return false;
    if (raw[0] == '!')
    {
      if (raw[len - 1] != '?') return false;
      DecryptString2(raw.Substring(1, len - 2), ref ans);
      return true;
    }
    if (raw[0] == '*')
    {
      ans = raw;
      return true;
    }
    return false;
  }

  /// <summary>
  /// "*OKI*payload" is the success form; anything else, including "err" or an empty string, counts
  /// as an error.
  /// </summary>
  static bool isoki(string ans)
  {
    return ans.Length >= 5 && ans.Substring(0, 5) == "*OKI*";
  }

  /// <summary>
  /// Returns whether a handler was actually invoked; GetRequest2 uses that to decide when to clear
  /// its one-shot handlers. Example: "*OKI*42" calls ok with "42", while "*NO" calls ko with "*NO".
  /// </summary>
  static bool dispatch(string ans, _OnSuccess ok, _OnError ko)
  {
    if (isoki(ans))
    {
      if (ok == null) return false;
      ok.Invoke(ans.Substring(5));
      return true;
    }
    if (ko == null) return false;
    ko.Invoke(ans);
    return true;
  }

  /// <summary>
  /// Used when the body wasn't an envelope: non-null bytes count as success and a null body as
  /// failure; ans is passed unchanged, and the body bytes are in data.
  /// </summary>
  static bool dispatchraw(byte[] raw, string ans, _OnSuccess ok, _OnError ko)
  {
    if (raw != null)
    {
      if (ok == null) return false;
      ok.Invoke(ans);
      return true;
    }
    if (ko == null) return false;
    ko.Invoke(ans);
    return true;
  }

  /// <summary>
  /// Main-channel coroutine: shows the wait panel unless hidewaitpanel skips it, marks inGR, then
  /// POSTs a form when strdata or bindatas is given (datas as a text field, bindata as a file) and
  /// otherwise GETs uri. After the reply it hides the panel and clears currequest and inGR before
  /// any handler runs, so a handler can start the next main-channel request.
  /// </summary>
  IEnumerator GetRequest(string uri, string strdata = null, byte[] bindatas = null)
  {
    if (inGR != 0)
      Debug.LogError("inGR!");
    if (waitpanel != null && hidewaitpanel == 0)
      waitpanel.SetActive(true);
    if (hidewaitpanel > 0)
      hidewaitpanel--;
    inGR = 1;
    if (bindatas != null || strdata != null)
    {
      WWWForm form = new WWWForm();
      if (strdata != null)
        form.AddField("datas", strdata);
      if (bindatas != null)
        form.AddBinaryData("bindata", bindatas, "bindata", "multipart/form-data");
      using (UnityWebRequest webRequest = UnityWebRequest.Post(uri, form))
      {
        // The 600-second timeout is set on POST only; the GET branch keeps UnityWebRequest's
        // default.
        webRequest.timeout = 600;
        yield return webRequest.SendWebRequest();
        if (waitpanel != null)
          waitpanel.SetActive(false);
        currequest = 0;
        inGR = 0;
        answer = "err";
        decodeanswer(readanswer(webRequest), ref answer);
        // In the POST branch phase steps before the handlers run; in the GET branch it steps after
        // them.
        phase++;
        dispatch(answer, OnSuccess, OnError);
      }
    }
    else
    {
      using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
      {
        yield return webRequest.SendWebRequest();
        if (waitpanel != null)
          waitpanel.SetActive(false);
        currequest = 0;
        inGR = 0;
        answer = "err";
        string raw = readanswer(webRequest);
        // When the body isn't an envelope, answer is still "err", so a non-null body reaches
        // OnError as raw text with its bytes kept in data, and a null body reaches OnError as
        // "err".
        if (!decodeanswer(raw, ref answer))
        {
          data = webRequest.downloadHandler.data;
          if (data != null)
          {
            if (answer == "err")
            {
              if (OnError != null)
                OnError.Invoke(raw);
            }
            else if (OnSuccess != null)
              OnSuccess.Invoke(answer);
          }
          else if (OnError != null)
            OnError.Invoke(answer);
        }
        else
          dispatch(answer, OnSuccess, OnError);
        phase++;
      }
    }
  }
  /// <summary>
  /// Channel-2 coroutine with no busy marker and no wait panel, so several can run together and
  /// share answer2, phase2 and the handlers. It POSTs only when both bindatas and the data field
  /// are non-null, otherwise GETs. Once a handler has been invoked both channel-2 events are set to
  /// null.
  /// </summary>
  IEnumerator GetRequest2(string uri, string strdata = null, byte[] bindatas = null)
  {
    if (bindatas != null && data != null)
    {
      WWWForm form = new WWWForm();
      form.AddField("datas", strdata);
      form.AddBinaryData("bindata", bindatas, "bindata", "multipart/form-data");
      using (UnityWebRequest webRequest = UnityWebRequest.Post(uri, form))
      {
        webRequest.timeout = 600;
        yield return webRequest.SendWebRequest();
        answer2 = "err";
        decodeanswer(readanswer(webRequest), ref answer2);
        phase2++;
        if (dispatch(answer2, OnSuccess2, OnError2))
        {
          OnSuccess2 = null;
          OnError2 = null;
        }
      }
    }
    else
    {
      using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
      {
        yield return webRequest.SendWebRequest();
        answer2 = "err";
        bool done;
        if (!decodeanswer(readanswer(webRequest), ref answer2))
        {
          data = webRequest.downloadHandler.data;
          done = dispatchraw(data, answer2, OnSuccess2, OnError2);
        }
        else
          done = dispatch(answer2, OnSuccess2, OnError2);
        if (done)
        {
          OnSuccess2 = null;
          OnError2 = null;
        }
        phase2++;
      }
    }
  }
  /// <summary>
  /// Channel-3 request, refused while ingr3 is nonzero; appends the local time as dd/MM/yyyy
  /// HH:mm:ss. phase3 starts at 3 and reads 4 once the reply is handled.
  /// </summary>
  public int getshowdirtycount(int owner, int showid)
  {
    if (ingr3 != 0) return -1;
    phase3 = 3;
    string ToCrypt, Crypted;
    ToCrypt = "GETSHOWDIRTYCOUNT*" + owner.ToString() + "*" + showid.ToString();
    ToCrypt += '*' + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
    ;


    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer3 = "";

    StartCoroutine(GetRequest3(endpoint + "?r=" + Crypted));

    return 0;
  }
   /// <summary>
   /// Same as getshowdirtycount for a string of show ids, sent as POST form data instead of in the
   /// URL.
   /// </summary>
   public int getshowsdirtycount(int owner, string showids)
  {
    if (ingr3 != 0) return -1;
    phase3 = 3;
    string ToCrypt, Crypted;
    ToCrypt = "GETSHOWSDIRTYCOUNT*" + owner.ToString() + "*" + showids;
    ToCrypt += '*' + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
    ;


    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer3 = "";

    StartCoroutine(GetRequest3(endpoint, Crypted));

    return 0;
  }
  /// <summary>
  /// Channel-3 request for a whole owner, with the same timestamp suffix.
  /// </summary>
  public int getownerdirtycount(int owner)
  {
    if (ingr3 != 0) return -1;
    phase3 = 3;
    string ToCrypt, Crypted;
    ToCrypt = "GETOWNERDIRTYCOUNT*" + owner.ToString();
    ToCrypt += '*' + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
    ;


    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer3 = "";

    StartCoroutine(GetRequest3(endpoint + "?r=" + Crypted));

    return 0;
  }

  /// <summary>
  /// ingr3 rises on entry, before the first yield, and falls after the reply is handled, so the
  /// channel-3 request methods refuse while one is in flight. Non-envelope bodies go through
  /// dispatchraw; handlers stay attached between calls.
  /// </summary>
  IEnumerator GetRequest3(string uri, string strdata = null, byte[] bindatas = null)
  {

    ingr3++;
    if (bindatas != null || strdata != null)
    {
      WWWForm form = new WWWForm();
      if (strdata != null)
        form.AddField("datas", strdata);
      if (bindatas != null)
        form.AddBinaryData("bindata", bindatas, "bindata", "multipart/form-data");
      using (UnityWebRequest webRequest = UnityWebRequest.Post(uri, form))
      {
        webRequest.timeout = 600;
        yield return webRequest.SendWebRequest();
        answer3 = "err";
        decodeanswer(readanswer(webRequest), ref answer3);
        phase3++;
        dispatch(answer3, OnSuccess3, OnError3);
      }
    }
    else
    {
      using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
      {
        yield return webRequest.SendWebRequest();
        answer3 = "err";
        if (!decodeanswer(readanswer(webRequest), ref answer3))
        {
          data = webRequest.downloadHandler.data;
          dispatchraw(data, answer3, OnSuccess3, OnError3);
        }
        else
          dispatch(answer3, OnSuccess3, OnError3);
        phase3++;
      }
    }
    ingr3--;
  }
  /// <summary>
  /// Same shape as GetRequest2 (POST only when bindatas and data are both non-null) but counted by
  /// ingr4 and with persistent handlers; setshowstatus starts it.
  /// </summary>
  IEnumerator GetRequest4(string uri, string strdata = null, byte[] bindatas = null)
  {
    ingr4++;
    if (bindatas != null && data != null)
    {
      WWWForm form = new WWWForm();
      form.AddField("datas", strdata);
      form.AddBinaryData("bindata", bindatas, "bindata", "multipart/form-data");
      using (UnityWebRequest webRequest = UnityWebRequest.Post(uri, form))
      {
        webRequest.timeout = 600;
        yield return webRequest.SendWebRequest();
        answer4 = "err";
        decodeanswer(readanswer(webRequest), ref answer4);
        phase4++;
        dispatch(answer4, OnSuccess4, OnError4);
      }
    }
    else
    {
      using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
      {
        yield return webRequest.SendWebRequest();
        answer4 = "err";
        if (!decodeanswer(readanswer(webRequest), ref answer4))
        {
          data = webRequest.downloadHandler.data;
          dispatchraw(data, answer4, OnSuccess4, OnError4);
        }
        else
          dispatch(answer4, OnSuccess4, OnError4);
        phase4++;
      }
    }
    ingr4--;
  }
  /// <summary>
  /// Channel-5 twin of GetRequest4 counted by ingr5; scanned starts it.
  /// </summary>
  IEnumerator GetRequest5(string uri, string strdata = null, byte[] bindatas = null)
  {
    ingr5++;
    if (bindatas != null && data != null)
    {
      WWWForm form = new WWWForm();
      form.AddField("datas", strdata);
      form.AddBinaryData("bindata", bindatas, "bindata", "multipart/form-data");
      using (UnityWebRequest webRequest = UnityWebRequest.Post(uri, form))
      {
        webRequest.timeout = 600;
        yield return webRequest.SendWebRequest();
        answer5 = "err";
        decodeanswer(readanswer(webRequest), ref answer5);
        phase5++;
        dispatch(answer5, OnSuccess5, OnError5);
      }
    }
    else
    {
      using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
      {
        yield return webRequest.SendWebRequest();
        answer5 = "err";
        if (!decodeanswer(readanswer(webRequest), ref answer5))
        {
          data = webRequest.downloadHandler.data;
          dispatchraw(data, answer5, OnSuccess5, OnError5);
        }
        else
          dispatch(answer5, OnSuccess5, OnError5);
        phase5++;
      }
    }
    ingr5--;
  }
  /// <summary>
  /// Channel-6 twin of GetRequest4 counted by ingr6; getownersinfos starts it.
  /// </summary>
  IEnumerator GetRequest6(string uri, string strdata = null, byte[] bindatas = null)
  {
    ingr6++;
    if (bindatas != null && data != null)
    {
      WWWForm form = new WWWForm();
      form.AddField("datas", strdata);
      form.AddBinaryData("bindata", bindatas, "bindata", "multipart/form-data");
      using (UnityWebRequest webRequest = UnityWebRequest.Post(uri, form))
      {
        webRequest.timeout = 600;
        yield return webRequest.SendWebRequest();
        answer6 = "err";
        decodeanswer(readanswer(webRequest), ref answer6);
        phase6++;
        dispatch(answer6, OnSuccess6, OnError6);
      }
    }
    else
    {
      using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
      {
        yield return webRequest.SendWebRequest();
        answer6 = "err";
        if (!decodeanswer(readanswer(webRequest), ref answer6))
        {
          data = webRequest.downloadHandler.data;
          dispatchraw(data, answer6, OnSuccess6, OnError6);
        }
        else
          dispatch(answer6, OnSuccess6, OnError6);
        phase6++;
      }
    }
    ingr6--;
  }
  /// <summary>
  /// Owner row from a GETOWNERS reply; the three timestamps are filled by parseowners, the last
  /// only when the record has an eighth field.
  /// </summary>
  public class p_owner
  {
    public int id;
    public int showdirtycount;
    public string lastrefreshtimes;
    public string lastrefreshnames;
    public string name;
    public System.DateTime lastbrgatewaytime;
    public DateTime lastwixgatewaytime;
    public DateTime lastticketoffgatewaytime;
    public p_owner()
    {
      id = -1;
      name = "";
      lastrefreshtimes = "";
      lastrefreshnames = "";
    }
  };
  /// <summary>
  /// Replaces the static p_owners list shared by every instance. Seven fields are required and an
  /// eighth is optional; without it the last timestamp keeps its default DateTime value.
  /// </summary>
  public int parseowners(string r)
  {
    string[] tab1;
    string[] tab2;
    p_owners = new List<p_owner>();

    tab1 = r.Split(new char[] { '\u0001' });
    foreach (string s in tab1)
    {
      tab2 = s.Split(new char[] { '\u0002' });
      p_owner d=new p_owner();
      if (tab2.Length >= 7)
      {

        int.TryParse(tab2[0], out d.id);
        int.TryParse(tab2[1], out d.showdirtycount);
        d.lastrefreshtimes = tab2[2];
        d.lastrefreshnames = tab2[3];
        d.name = tab2[4];
        System.DateTime.TryParse(tab2[5], out d.lastbrgatewaytime);
        System.DateTime.TryParse(tab2[6], out d.lastwixgatewaytime);
        if (tab2.Length >= 8)
          System.DateTime.TryParse(tab2[7], out d.lastticketoffgatewaytime);
        p_owners.Add(d);
      }
    }
    return 0;
  }
  /// <summary>
  /// Channel-6 request, refused while ingr6 is nonzero; sends the bare verb with no arguments and
  /// starts phase6 at 3.
  /// </summary>
  public int getownersinfos()
  {
    if (ingr6 != 0) return -1;
    phase6 = 3;
    string ToCrypt, Crypted;
    ToCrypt = "GETOWNERS";



    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest6(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Static, so every pcloud instance reads and replaces the same owner list.
  /// </summary>
  public static List<p_owner> p_owners=new List<p_owner> ();

  /// <summary>
  /// Main-channel request with busy code 13; noerrormess only silences the busy log.
  /// </summary>
  public int getshows(int owner, bool noerrormess=false)
  {
    if (currequest != 0 || inGR != 0)
    {
      if (!noerrormess)
        Debug.LogError("reentering getrequest(P):" + currequest.ToString());
      return -1;
    }
    currequest = 13;
    phase = 1;
    string ToCrypt, Crypted;
    ToCrypt = "GETSHOWS*" + owner.ToString();
    ;


    Crypted = "";

    CryptString(ToCrypt,ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// name and pw are inserted unchanged between '*' separators before scrambling.
  /// </summary>
  public int logmein(string name, string pw)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(Q):" + currequest.ToString());
      return -1;
    }
    currequest = 14;
    phase = 1;
    string ToCrypt, Crypted;
    ToCrypt = "LOGIN*" + name + "*" + pw;
    ;


    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// showid follows owner in the header.
  /// </summary>
  public int getreserves(int showid, int owner, bool noerrormess = false)
  {
    if (currequest != 0 || inGR != 0)
    {
      if (!noerrormess)
        Debug.LogError("reentering getrequest(R):" + currequest.ToString());
      return -1;
    }
    currequest = 15;
    phase = 1;
    string ToCrypt, Crypted;

    ToCrypt = "GETRESERVES*" + owner.ToString()+"*"+showid.ToString();
    ;


    Crypted = "";

    CryptString(ToCrypt,ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// showids is passed as one string and the payload is POSTed, keeping a long id list out of the
  /// URL.
  /// </summary>
  public int getreserves2(string showids, int owner, bool noerrormess = false)
  {
    if (currequest != 0 || inGR != 0)
    {
      if (!noerrormess)
        Debug.LogError("reentering getrequest(S):" + currequest.ToString());
      return -1;
    }
    currequest = 1515;
    phase = 1;
    string ToCrypt, Crypted;

    ToCrypt = "GETRESERVES2*" + owner.ToString() + "*" + showids;
    


    Crypted = "";

    CryptString(ToCrypt,ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint, Crypted));

    return 0;
  }

  /// <summary>
  /// Linear search returning the first index with the id, or -1; it only sees rows loaded by the
  /// last parse.
  /// </summary>
  public int getuserposfromid(int id)
  {
    for (int i = 0; i < p_users.Count; i++)
    {
      if (p_users[i].id == id)
        return i;
    }
    return -1;
  }
  /// <summary>
  /// Shows dropped by the login filters in parseshows are never found and give -1.
  /// </summary>
  public int getshowposfromid(int id)
  {
    for (int i = 0; i < p_shows.Count; i++)
    {
      if (p_shows[i].id == id)
        return i;
    }
    return -1;
  }
  /// <summary>
  /// Returns "???" when the id isn't in p_rooms, which includes rooms dropped by parserooms for
  /// this login.
  /// </summary>
  public string getshortroomname(int id)
  {
    string res = "???";
    for (int i = 0; i < p_rooms.Count; i++)
    {
      if (p_rooms[i].id == id)
        return p_rooms[i].shortname;
    }
    return res;
  }
  /// <summary>
  /// Linear search over p_companies; -1 when absent.
  /// </summary>
  public int getcompanyposfromid(int id)
  {
    for (int i = 0; i < p_companies.Count; i++)
    {
      if (p_companies[i].id == id)
        return i;
    }
    return -1;
  }
  /// <summary>
  /// Linear search over p_rooms after filtering; -1 when absent.
  /// </summary>
  public int getroomposfromid(int id)
  {
    for (int i = 0; i < p_rooms.Count; i++)
    {
      if (p_rooms[i].id == id)
        return i;
    }
    return -1;
  }
  /// <summary>
  /// Linear search over p_pms, including rows whose deleted flag is set; -1 when absent.
  /// </summary>
  public int getpmsfromid(int id)
  {
    for (int i = 0; i < p_pms.Count; i++)
    {
      if (p_pms[i].id == id)
        return i;
    }
    return -1;
  }
  /// <summary>
  /// Linear search over p_reserves; -1 when absent.
  /// </summary>
  public int getreserveposfromid(int id)
  {
    for (int i = 0; i < p_reserves.Count; i++)
    {
      if (p_reserves[i].id == id)
        return i;
    }
    return -1;
  }
  /// <summary>
  /// The message has its single quotes doubled; phone goes in unchanged.
  /// </summary>
  public int sendsms(int userid, string phone, string mess, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(T):" + currequest.ToString());
      return -1;
    }
    currequest = 16;
    phase = 1;
    string ToCrypt; string Crypted;
    ToCrypt = "PUSHSMS*" + owner.ToString() + "*" + userid.ToString() + "*" + phone + "*" + mess.Replace("'", "''");

    Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }

  /// <summary>
  /// The payload is built before the busy check, but nothing is sent while the channel is busy.
  /// </summary>
  public int getshowlock(int showid, int owner)
  {


    string ToCrypt = "ISSHOWLOCKED*" + owner.ToString() + "*" + showid.ToString();
    string Crypted = "";
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(U):" + currequest.ToString());
      return -1;
    }
    currequest = 23;
    phase = 1;
    answer = "";

    CryptString(ToCrypt, ref Crypted);

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Runs on channel 2 with no busy check, so it can overlap a main-channel request;
  /// OnSuccess2/OnError2 must be attached before the reply arrives and are dropped after it.
  /// </summary>
  public int lockashow(int user, int showid, int owner)
  {

    string ToCrypt = "LOCKSHOW*" + owner.ToString() + "*" + user.ToString() + "*" + showid.ToString();
    string Crypted = "";
    phase2 = 1;
    answer2 = "";

    CryptString(ToCrypt, ref Crypted);

    StartCoroutine(GetRequest2(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Channel-2 counterpart of lockashow with the same header order.
  /// </summary>
  public int unlockashow(int user, int showid, int owner)
  {
    string ToCrypt = "UNLOCKSHOW*" + owner.ToString() + "*" + user.ToString() + "*" + showid.ToString();
    string Crypted = "";
    phase2 = 1;
    answer2 = "";

    CryptString(ToCrypt, ref Crypted);

    StartCoroutine(GetRequest2(endpoint + "?r=" + Crypted));

    return 0;
  }

  /// <summary>
  /// Channel 2; warnings goes unchanged as the last '*' field.
  /// </summary>
  public int setshowwarnings(int showid, int owner, string warnings)
  {


    string ToCrypt = "SETWARNINGS*" + owner.ToString() + "*" + showid.ToString()+"*"+warnings;
    string Crypted = "";
    phase2 = 1;
    answer2 = "";

    CryptString(ToCrypt, ref Crypted);

    StartCoroutine(GetRequest2(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Channel 4, refused while ingr4 is nonzero; it doesn't set or check the main-channel markers.
  /// </summary>
  public int setshowstatus(string stat, int showid, int owner)
  {
    if (ingr4 != 0)
    {
      Debug.LogError("reentering getrequest(V):" + currequest.ToString());
      return -1;
    }

    string ToCrypt = "SETSHOWSTAT*" + owner.ToString() + "*" + stat + "*" + showid.ToString();
    string Crypted = "";
    phase4 = 1;
    answer4 = "";

    CryptString(ToCrypt, ref Crypted);

    StartCoroutine(GetRequest4(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Main-channel request with busy code 178; prices goes unchanged between '*' separators.
  /// </summary>
  public int setshowprices(string prices, int showid, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(W):" + currequest.ToString());
      return -1;
    }
    currequest = 178;
    string ToCrypt = "SETSHOWPRICES*" + owner.ToString() + "*" + prices + "*" + showid.ToString();
    string Crypted = "";
    phase = 1;
    answer = "";

    CryptString(ToCrypt, ref Crypted);

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Channel 2 like lockashow, started without any busy check.
  /// </summary>
  public int lockareserve(int user, int reserveid, int owner)
  {
    phase2 = 1;
    string ToCrypt = "LOCKRESERVE*" + owner.ToString() + "*" + user.ToString() + "*" + reserveid.ToString();
    string Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer2 = "";

    StartCoroutine(GetRequest2(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Refused while the main channel is busy, but runs on channel 5 without setting currequest or
  /// inGR, so it doesn't block later main-channel requests.
  /// </summary>
  public int scanned(int user, int reserveid, string scanned, int showid, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(W):" + currequest.ToString());
      return -1;
    }
    phase5 = 1;
    string ToCrypt = "SCAN*" + owner.ToString() + "*" + user.ToString() + "*" + reserveid.ToString() + "*" + scanned + "*" + showid.ToString();
    string Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer5 = "";

    StartCoroutine(GetRequest5(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Main-channel request with busy code 19; tpaid and printed go in unchanged.
  /// </summary>
  public int pay(int user, int reserveid, string tpaid, string printed, int showid, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(Y):" + currequest.ToString());
      return -1;
    }
    currequest = 19;
    phase = 1;
    string ToCrypt = "PAY*" + owner.ToString() + "*" + user.ToString() + "*" + reserveid.ToString() + "*" + tpaid + "*" + printed + "*" + showid.ToString();
    string Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Main-channel request with busy code 119; same header shape as pay with refund in place of
  /// printed.
  /// </summary>
  public int refund(int user, int reserveid, string tpaid, string refund, int showid, int owner)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(Z):" + currequest.ToString());
      return -1;
    }
    currequest = 119;
    phase = 1;
    string ToCrypt = "REFUND*" + owner.ToString() + "*" + user.ToString() + "*" + reserveid.ToString() + "*" + tpaid + "*" + refund + "*" + showid.ToString();
    string Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Header user*owner*nbtickets, leading with user rather than owner.
  /// </summary>
  public int addticket(int user, int owner, int nbtickets)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(AA):" + currequest.ToString());
      return -1;
    }
    phase = 1;
    currequest = 20;
    string ToCrypt = "ADDTICKET*" + user.ToString() + "*" + owner.ToString()+ "*" + nbtickets.ToString();
    string Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// var and val go in unchanged; busy code 21.
  /// </summary>
  public int setglobal(string var, string val)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(AB):" + currequest.ToString());
      return -1;
    }
    currequest = 21;
    phase = 1;
    string ToCrypt = "SETGLOBAL*" + var + "*" + val;
    string Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }
  /// <summary>
  /// Busy code 22; the value comes back through OnSuccess.
  /// </summary>
  public int getglobal(string var)
  {
    if (currequest != 0 || inGR != 0)
    {
      Debug.LogError("reentering getrequest(AC):" + currequest.ToString());
      return -1;
    }
    currequest = 22;
    phase = 1;
    string ToCrypt = "GETGLOBAL*" + var;
    string Crypted = "";

    CryptString(ToCrypt, ref Crypted);
    answer = "";

    StartCoroutine(GetRequest(endpoint + "?r=" + Crypted));

    return 0;
  }

  // Start is called before the first frame update
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {

  }
}
