// Stand-in for the game's web server (games.example): answers the four online URLs the game calls
// (TE4_SessionAlive.php, TE4_ServerList.php, TE4_Server.php, TE4_ChatLog.php) and stores the crash reports posted to
// mail.php. It listens on 127.0.0.1 only. Answers are plain text: "OK" or "ERR <reason>" on the first line, then
// "key=value" lines. The protocol is described in the README.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

/// <summary>
/// A background thread accepts each request and hands it to the thread pool, where Answer picks the
/// handler by the page's file name and runs it under a lock on m_Sessions, so sessions, games,
/// ChatLog and Uploads change one call at a time. Before any handler, sessions idle for over 60
/// seconds are dropped together with the games they host. Every page but mail.php and the open or
/// kc forms of the session call needs a known sid, whose use refreshes its idle time. Start must
/// come before Stop, which returns at once on a server never started; port 0 is resolved by briefly
/// binding a loopback TcpListener to a free port.
/// </summary>
public class WebServer
{
    const int es_SessionTimeOut = 60;      // seconds without a call before a session and its game are dropped
    const int es_StatusConnecting = 4;     // st= from this on (the game's CNetworkSys.EStatus.e_Connecting): a peer is linked

    class CSession { public int Sid, Uid; public string Name; public int Elo; public DateTime LastSeen; }
    class CGame { public int Id, Sid, Opponent, Status, Elo, Pt; public string Addr, Name, Score; }

    public class CUpload
    {
        public Dictionary<string, string> Fields = new Dictionary<string, string>();
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    }

    readonly Dictionary<int, CSession> m_Sessions = new Dictionary<int, CSession>();
    readonly Dictionary<int, CGame> m_Games = new Dictionary<int, CGame>();
    readonly Random m_Random = new Random();
    readonly string m_UploadFolder;
    HttpListener m_Listener;
    Thread m_Thread;
    int m_NextUid = 1, m_NextGameId = 1;

    public readonly List<string> ChatLog = new List<string>();
    public readonly List<CUpload> Uploads = new List<CUpload>();

    public TextWriter Log;                 // when set, each call and the first line of its answer are written there

    public WebServer(string UploadFolder = null) { m_UploadFolder = UploadFolder; }

    // Starts listening; Port 0 takes a free port. Returns the port.
    public int Start(int Port = 0)
    {
        if (Port == 0)
        {
            var Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            Port = ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
        }
        m_Listener = new HttpListener();
        m_Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        m_Listener.Start();
        m_Thread = new Thread(Serve) { IsBackground = true, Name = "WebServer" };
        m_Thread.Start();
        return Port;
    }

    public void Stop()
    {
        if (m_Listener == null) return;
        m_Listener.Close();
        m_Thread.Join(2000);
        m_Listener = null;
    }

    void Serve()
    {
        while (true)
        {
            HttpListenerContext Context;
            try { Context = m_Listener.GetContext(); }
            catch (Exception) { return; }          // closed by Stop
            ThreadPool.QueueUserWorkItem(_ => Answer(Context));
        }
    }

    void Answer(HttpListenerContext Context)
    {
        string Text;
        int Code = 200;
        try
        {
            string Page = Path.GetFileName(Context.Request.Url.AbsolutePath);
            NameValueCollection Q = HttpUtility.ParseQueryString(Context.Request.Url.Query);
            string Ip = Context.Request.RemoteEndPoint.Address.ToString();
            lock (m_Sessions)
            {
                DropOldSessions();
                switch (Page)
                {
                    case "TE4_SessionAlive.php": Text = SessionAlive(Q); break;
                    case "TE4_ServerList.php":   Text = ServerList(Q); break;
                    case "TE4_Server.php":       Text = Server(Q, Ip); break;
                    case "TE4_ChatLog.php":      Text = ChatLogLine(Q); break;
                    case "mail.php":             Text = Mail(Context.Request); break;
                    default:                     Code = 404; Text = "ERR unknown page"; break;
                }
            }
        }
        catch (Exception e)
        {
            Code = 500;
            Text = "ERR " + e.Message;
        }
        if (Log != null)
            lock (Log) Log.WriteLine(Context.Request.Url.PathAndQuery + " -> " + Text.Replace("\n", " "));
        byte[] Body = Encoding.UTF8.GetBytes(Text + "\n");
        try
        {
            Context.Response.StatusCode = Code;
            Context.Response.ContentType = "text/plain; charset=utf-8";
            Context.Response.OutputStream.Write(Body, 0, Body.Length);
            Context.Response.Close();
        }
        catch (Exception) { }                       // the game went away
    }

    void DropOldSessions()
    {
        var Old = new List<int>();
        foreach (var Session in m_Sessions.Values)
            if ((DateTime.UtcNow - Session.LastSeen).TotalSeconds > es_SessionTimeOut)
                Old.Add(Session.Sid);
        foreach (int Sid in Old)
            CloseSession(Sid);
    }

    void CloseSession(int Sid)
    {
        m_Sessions.Remove(Sid);
        var Games = new List<int>();
        foreach (var Game in m_Games.Values)
            if (Game.Sid == Sid) Games.Add(Game.Id);
        foreach (int Id in Games)
            m_Games.Remove(Id);
    }

    static int Int(NameValueCollection Q, string Key, int Default = 0)
    {
        int Value;
        return int.TryParse(Q[Key], out Value) ? Value : Default;
    }

    static string Clean(string Text) { return (Text ?? string.Empty).Replace("|", "/").Replace("\n", " ").Replace("\r", " "); }

    CSession GetSession(NameValueCollection Q)
    {
        CSession Session;
        if (!m_Sessions.TryGetValue(Int(Q, "sid"), out Session))
            return null;
        Session.LastSeen = DateTime.UtcNow;
        return Session;
    }

    // ?open=1&name=&elo=  -> sid=, uid= ; ?sid= keeps it alive ; ?sid=&close=1 ends it ; ?kc=&State=... (an ELO state) -> OK
    string SessionAlive(NameValueCollection Q)
    {
        if (Q["kc"] != null)
            return "OK";
        if (Q["open"] == "1")
        {
            var Session = new CSession { Uid = m_NextUid++, Name = Clean(Q["name"]), Elo = Int(Q, "elo", 1000), LastSeen = DateTime.UtcNow };
            do Session.Sid = m_Random.Next(1, int.MaxValue); while (m_Sessions.ContainsKey(Session.Sid));
            m_Sessions[Session.Sid] = Session;
            return "OK\nsid=" + Session.Sid + "\nuid=" + Session.Uid;
        }
        CSession Known = GetSession(Q);
        if (Known == null)
            return "ERR unknown session";
        if (Q["close"] == "1")
            CloseSession(Known.Sid);
        return "OK";
    }

    // ?sid=  -> one "game=id|name|elo|status|score|taken" line per game
    string ServerList(NameValueCollection Q)
    {
        if (GetSession(Q) == null)
            return "ERR unknown session";
        var Answer = new StringBuilder("OK");
        foreach (var Game in m_Games.Values)
            Answer.Append("\ngame=" + Game.Id + "|" + Game.Name + "|" + Game.Elo + "|" + Game.Status + "|" + Game.Score + "|" + (Game.Opponent != 0 ? 1 : 0));
        return Answer.ToString();
    }

    // ?sid=&join=id -> addr=, name=, elo= ; ?sid=&rep=&opp=&t=&lost= (a reputation) -> OK ;
    // ?sid=&open=1&port=&name=&elo=&st=&sc=&opp=[&pt=] lists or updates the game hosted by this session -> id= ; open=0 unlists it
    string Server(NameValueCollection Q, string Ip)
    {
        CSession Session = GetSession(Q);
        if (Session == null)
            return "ERR unknown session";
        if (Q["join"] != null)
        {
            CGame Game;
            if (!m_Games.TryGetValue(Int(Q, "join"), out Game) || Game.Opponent != 0)
                return "ERR game not open";
            Game.Opponent = Session.Uid;
            return "OK\naddr=" + Game.Addr + "\nname=" + Game.Name + "\nelo=" + Game.Elo;
        }
        if (Q["rep"] != null)
            return "OK";
        CGame Hosted = null;
        foreach (var Game in m_Games.Values)
            if (Game.Sid == Session.Sid) Hosted = Game;
        if (Q["open"] != "1")
        {
            if (Hosted != null) m_Games.Remove(Hosted.Id);
            return "OK\nid=0";
        }
        if (Hosted == null)
        {
            Hosted = new CGame { Id = m_NextGameId++, Sid = Session.Sid };
            m_Games[Hosted.Id] = Hosted;
        }
        Hosted.Addr = Ip + ":" + Int(Q, "port");
        Hosted.Name = string.IsNullOrEmpty(Q["name"]) ? Session.Name : Clean(Q["name"]);
        Hosted.Elo = Int(Q, "elo", Session.Elo);
        Hosted.Status = Int(Q, "st");
        Hosted.Score = Clean(Q["sc"]);
        Hosted.Pt = Int(Q, "pt");
        if (Q["opp"] != null && (Int(Q, "opp") != 0 || Hosted.Status < es_StatusConnecting))
            Hosted.Opponent = Int(Q, "opp");    // a host linked to a peer whose id it doesn't know yet keeps its joiner
        return "OK\nid=" + Hosted.Id;
    }

    // ?sid=&txt= appends a line to the chat log
    string ChatLogLine(NameValueCollection Q)
    {
        CSession Session = GetSession(Q);
        if (Session == null)
            return "ERR unknown session";
        ChatLog.Add(Session.Name + ": " + Clean(Q["txt"]));
        return "OK";
    }

    // POST of a WWWForm: url-encoded fields or multipart with files
    string Mail(HttpListenerRequest Request)
    {
        byte[] Body;
        using (var Copy = new MemoryStream())
        {
            Request.InputStream.CopyTo(Copy);
            Body = Copy.ToArray();
        }
        var Upload = new CUpload();
        string Type = Request.ContentType ?? string.Empty;
        int b = Type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
        if (b >= 0)
            ParseMultipart(Body, "--" + Type.Substring(b + 9).Trim('"'), Upload);
        else
        {
            NameValueCollection Fields = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Body));
            foreach (string Key in Fields)
                Upload.Fields[Key] = Fields[Key];
        }
        Uploads.Add(Upload);
        if (m_UploadFolder != null)
        {
            string Folder = Path.Combine(m_UploadFolder, "Report" + Uploads.Count.ToString("D3"));
            Directory.CreateDirectory(Folder);
            foreach (var Field in Upload.Fields)
                File.WriteAllText(Path.Combine(Folder, Path.GetFileName(Field.Key) + ".txt"), Field.Value);
            foreach (var Part in Upload.Files)
                File.WriteAllBytes(Path.Combine(Folder, Path.GetFileName(Part.Key)), Part.Value);
        }
        return "OK\nid=" + Uploads.Count;
    }

    static void ParseMultipart(byte[] Body, string Boundary, CUpload Upload)
    {
        byte[] Mark = Encoding.ASCII.GetBytes(Boundary);
        int Pos = IndexOf(Body, Mark, 0);
        while (Pos >= 0)
        {
            int Start = Pos + Mark.Length + 2;     // after the boundary and its CRLF
            int Next = IndexOf(Body, Mark, Start);
            if (Next < 0 || Start >= Body.Length) break;
            int HeaderEnd = IndexOf(Body, Encoding.ASCII.GetBytes("\r\n\r\n"), Start);
            string Headers = Encoding.UTF8.GetString(Body, Start, HeaderEnd - Start);
            int DataStart = HeaderEnd + 4, DataLength = Next - 2 - DataStart;   // the data ends with a CRLF
            string Name = HeaderValue(Headers, "name"), FileName = HeaderValue(Headers, "filename");
            byte[] Data = new byte[Math.Max(0, DataLength)];
            Array.Copy(Body, DataStart, Data, 0, Data.Length);
            if (FileName != null)
                Upload.Files[FileName] = Data;
            else if (Name != null)
                Upload.Fields[Name] = Encoding.UTF8.GetString(Data);
            Pos = Next;
        }
    }

    static string HeaderValue(string Headers, string Key)
    {
        foreach (string Part in Headers.Split(';', '\n'))
        {
            string p = Part.Trim();
            if (p.StartsWith(Key + "=", StringComparison.OrdinalIgnoreCase))
                return p.Substring(Key.Length + 1).Trim().Trim('"');
        }
        return null;
    }

    static int IndexOf(byte[] Data, byte[] Mark, int From)
    {
        for (int i = From; i <= Data.Length - Mark.Length; i++)
        {
            int j = 0;
            while (j < Mark.Length && Data[i + j] == Mark[j]) j++;
            if (j == Mark.Length) return i;
        }
        return -1;
    }
}
