using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

// The framework's online play: the session with the game's web server (kept alive, the list of open games, hosting
// and joining, chat log, reputation), and the link with the other peer (status, lag frames, misc states, chat, ping).
// The game's own messages go through CNetwork, which reads them with Receive.
internal static class CNetworkSys
{
    // Ordered: below e_NotConnected nothing online runs; from e_Connecting on a peer is linked
    internal enum EStatus
    {
        e_Disabled = -1,
        e_NotConnected,
        e_Error,                // the link was lost during a match
        e_Spectating,
        e_WaitingOpponent,      // hosting, the game is listed on the web server
        e_Connecting,           // linked, the peers exchange their players before the match
        e_Finished,             // linked, the match is over
        e_InProgress,           // linked, in match
    }

    // What a peer is doing, sent to the other one (CNetwork.SendMiscState)
    internal enum EMisc
    {
        e_None,                 // playing
        e_Idle,                 // not playing yet
        e_Pause,
        e_Ask4Pause,            // wants to chat
        e_ExtraTime,
        e_PlayerGroup,          // looking at the stats
        e_Replay,
        e_GiveUp,
        e_DisconnectAll,        // quitting
    }

    // Message ids
    internal enum EId : byte
    {
        e_Hello = 1,
        e_Reject,
        e_Start,
        e_Players,
        e_Interface,
        e_InterfaceDistExtra,   // never sent: an input not come yet, guessed from the last ones
        e_Misc,
        e_Chat,
        e_BlockChat,
        e_Ping,
        e_Pong,
    }

    // How the lag frames are chosen from the ping
    internal enum EAutoLag { Off, Slow, Fast }

    internal delegate void d_OnServerContacted(bool Success);

    // One game listed by the web server
    internal class SServer
    {
        internal int Id, Elo;
        internal string Name, Score;
        internal bool Taken;
    }

    internal const int es_DefaultNbLagFrame = 4;
    internal const int es_MaxNbLagFrame = 20;
    internal const int es_NbChatLine = 8;
    internal const int es_MaxChatLength = 80;
    internal const double es_KeepAliveDelay = 10;       // seconds
    internal const double es_ServerContactDelay = 5;
    internal const double es_PingDelay = 1;
    internal const double es_TimeOut = 10;

    internal static string m_pKeepSessionAliveUrl, m_pServerListUrl, m_pServerUrl, m_pChatLogUrl;
    internal static EAutoLag m_AutoLagMode = EAutoLag.Slow;

    internal static EStatus m_Status;
    internal static bool m_Hosting;
    internal static int m_NbLagFrame = es_DefaultNbLagFrame;
    internal static int m_NbDesync;
    internal static EMisc m_OtherPeerState;

    internal static int m_SessionId, m_MyId, m_PublicId, m_OpponentId, m_OpponentElo, m_EmailCode, m_Port;
    internal static string m_SessionName = string.Empty, m_Score = string.Empty;
    internal static List<SServer> m_pServerList = new List<SServer>();

    internal static bool m_ChatBlocked, m_OtherBlockMyChat;
    internal static List<string> m_pChatLine = new List<string>();
    internal static string m_ChatText = string.Empty;
    private static bool m_ChatActive;
    internal static string[] m_pPlayerName = new string[4];

    private static readonly Stopwatch m_pClock = Stopwatch.StartNew();
    private static double m_LastKeepAlive = -es_KeepAliveDelay, m_LastServerContact = -es_ServerContactDelay;
    private static double m_LastPing, m_LastReceive, m_PingMs = -1;
    private static EStatus m_LastContactStatus;
    private static UnityWebRequest m_pServerRequest;
    private static d_OnServerContacted m_pOnServerContacted;

    private static double GetTime() { return m_pClock.Elapsed.TotalSeconds; }

    // ---------------------------------------------------------------------------------------------
    // Web session
    // ---------------------------------------------------------------------------------------------
    // The "key=value" lines of a server answer, or null when it isn't "OK"
    internal static Dictionary<string, string> ParseAnswer(string Answer)
    {
        if (Answer == null)
            return null;
        string[] Line = Answer.Replace("\r", string.Empty).Split('\n');
        if (Line[0] != "OK")
        {
            Debug.LogWarningFormat("Web server: {0}", Line[0]);
            return null;
        }
        var Values = new Dictionary<string, string>();
        for (int i = 1; i < Line.Length; i++)
        {
            int Eq = Line[i].IndexOf('=');
            if (Eq > 0)
                Values[Line[i].Substring(0, Eq)] = Line[i].Substring(Eq + 1);
        }
        return Values;
    }

    private static int GetInt(Dictionary<string, string> Values, string Key)
    {
        string Text;
        int Value;
        return Values != null && Values.TryGetValue(Key, out Text) && int.TryParse(Text, out Value) ? Value : 0;
    }

    private static string Escape(string Text) { return Uri.EscapeDataString(Text ?? string.Empty); }

    // Opens a session with the web server, if none is open, under the name of the game or of the local player
    internal static bool OpenSession()
    {
        if (m_SessionId != 0)
            return true;
        string Email = CGameSys.m_UserEmail ?? string.Empty;
        m_EmailCode = 0;
        foreach (char c in Email.ToLowerInvariant())
            m_EmailCode = (m_EmailCode ^ c) * 16777619;
        var Values = ParseAnswer(CInternet.LoadUrl(string.Format("{0}?open=1&name={1}&elo={2}&emc={3:X}",
            m_pKeepSessionAliveUrl, Escape(m_SessionName.Length > 0 ? m_SessionName : CToo.m_Ini.GetString(CNetwork.es_Section + "_p1", "Name", CGameSys.m_GameNameShort)),
            CToo.m_Ini.GetInt("OnlineRanking", "Elo", 1000), m_EmailCode)));
        m_SessionId = GetInt(Values, "sid");
        m_MyId = GetInt(Values, "uid");
        m_LastKeepAlive = GetTime();
        return m_SessionId != 0;
    }

    // Alive: tells the server the session goes on (Periodic: only when es_KeepAliveDelay has passed);
    // else ends the session
    internal static void KeepWebSessionAlive(bool Alive, bool Periodic = true)
    {
        ProcessServerAnswer();
        if (m_SessionId == 0)
            return;
        if (!Alive)
        {
            CInternet.LoadUrlAsync(string.Format("{0}?sid={1}&close=1", m_pKeepSessionAliveUrl, m_SessionId));
            return;
        }
        if (Periodic && GetTime() - m_LastKeepAlive < es_KeepAliveDelay)
            return;
        m_LastKeepAlive = GetTime();
        CInternet.LoadUrlAsync(string.Format("{0}?sid={1}", m_pKeepSessionAliveUrl, m_SessionId));
    }

    // The host lists its game on the web server, with its status, score and opponent; sent when Force, when the
    // status changed, or every es_ServerContactDelay. A client only keeps its session alive.
    internal static void GlobalServerContact(bool Force = false, d_OnServerContacted OnServerContacted = null, SUrlParam[] Params = null)
    {
        ProcessServerAnswer();
        if (m_SessionId == 0)
            return;
        if (!m_Hosting)
        {
            KeepWebSessionAlive(true, !Force);
            return;
        }
        if (!Force && m_Status == m_LastContactStatus && (m_pServerRequest != null || GetTime() - m_LastServerContact < es_ServerContactDelay))
            return;
        string Url = string.Format("{0}?sid={1}&open={2}&port={3}&name={4}&elo={5}&st={6}&sc={7}&opp={8}",
            m_pServerUrl, m_SessionId, m_Status >= EStatus.e_WaitingOpponent ? 1 : 0, m_Port, Escape(m_SessionName),
            CToo.m_Ini.GetInt("OnlineRanking", "Elo", 1000), (int)m_Status, Escape(m_Score), m_OpponentId);
        if (Params != null)
            foreach (SUrlParam Param in Params)
                Url += "&" + Escape(Param.Code) + "=" + Param.Value;
        m_LastServerContact = GetTime();
        m_LastKeepAlive = m_LastServerContact;
        m_LastContactStatus = m_Status;
        m_pServerRequest = CInternet.StartLoadUrl(Url);
        m_pOnServerContacted = OnServerContacted;
    }

    private static void ProcessServerAnswer()
    {
        if (m_pServerRequest == null || !m_pServerRequest.isDone)
            return;
        var Values = ParseAnswer(CInternet.GetAnswer(m_pServerRequest));
        if (Values != null)
            m_PublicId = GetInt(Values, "id");
        m_pServerRequest = null;
        if (m_pOnServerContacted != null)
            m_pOnServerContacted(Values != null);
    }

    // Fills m_pServerList with the games listed on the web server; false when it can't be reached
    internal static bool GetServerList()
    {
        m_pServerList.Clear();
        if (!OpenSession())
            return false;
        string Answer = CInternet.LoadUrl(string.Format("{0}?sid={1}", m_pServerListUrl, m_SessionId));
        if (ParseAnswer(Answer) == null)
            return false;
        foreach (string Line in Answer.Replace("\r", string.Empty).Split('\n'))
        {
            if (!Line.StartsWith("game=", StringComparison.Ordinal))
                continue;
            string[] Field = Line.Substring(5).Split('|');
            if (Field.Length < 6)
                continue;
            m_pServerList.Add(new SServer
            {
                Id = int.Parse(Field[0]), Name = Field[1], Elo = int.Parse(Field[2]), Score = Field[4], Taken = Field[5] == "1"
            });
        }
        return true;
    }

    // Hosts a game: listens on Port (0: any), lists the game on the web server and waits for an opponent
    internal static bool Host(int Port)
    {
        Uninit(false);
        if (!OpenSession())
            return false;
        m_Port = CNetworkRoot.Listen(Port);
        if (m_Port == 0)
            return false;
        m_Hosting = true;
        m_OpponentId = 0;
        m_SessionName = m_Score = string.Empty;     // set by the last match (UpdateInternetScore)
        m_Status = EStatus.e_WaitingOpponent;
        GlobalServerContact(true);
        return true;
    }

    // Asks the web server to join the game listed as Id; its host's address (host:port), or null
    internal static string Join(int Id)
    {
        Uninit(false);
        if (!OpenSession())
            return null;
        var Values = ParseAnswer(CInternet.LoadUrl(string.Format("{0}?sid={1}&join={2}", m_pServerUrl, m_SessionId, Id)));
        string Address;
        if (Values == null || !Values.TryGetValue("addr", out Address))
            return null;
        m_OpponentElo = GetInt(Values, "elo");
        return Address;
    }

    // Links to the host at Address (host:port) as its client
    internal static bool Connect(string Address)
    {
        int Colon = Address.LastIndexOf(':');
        if (Colon < 0 || !CNetworkBase.Connect(Address.Substring(0, Colon), int.Parse(Address.Substring(Colon + 1))))
            return false;
        m_Hosting = false;
        m_LastReceive = GetTime();
        return true;
    }

    // Ends the online game (peer link, listing) but keeps the web session
    internal static void CloseSession()
    {
        if (m_Hosting)
        {
            m_Status = EStatus.e_NotConnected;
            GlobalServerContact(true);
        }
        Uninit(false);
    }

    // Closes the peer link and the listening port, and with Full the web session too
    internal static void Uninit(bool Full)
    {
        CNetworkBase.Close();
        CNetworkRoot.Close();
        m_Hosting = false;
        m_OpponentId = 0;
        m_PingMs = -1;
        CToo.m_Ini.SetValue("NW_Intern", "Opponent", string.Empty);
        CToo.m_Ini.SetValue("NW_Intern", "OtherELO", string.Empty);
        m_OtherPeerState = EMisc.e_None;
        if (m_Status != EStatus.e_Disabled && m_Status != EStatus.e_Error)
            m_Status = EStatus.e_NotConnected;
        if (Full)
        {
            KeepWebSessionAlive(false, false);
            m_SessionId = 0;
            m_Status = EStatus.e_NotConnected;
        }
    }

    // Reputation given to the opponent at the end of a match; the menu's choice goes back to neutral
    internal static void GiveReputation(CCfg pCfg, int Value, int Seconds, bool Lost)
    {
        if (m_SessionId == 0 || m_OpponentId <= 0 || Value == 0)
            return;
        CInternet.LoadUrlAsync(string.Format("{0}?sid={1}&rep={2}&opp={3}&t={4}&lost={5}",
            m_pServerUrl, m_SessionId, Value, m_OpponentId, Seconds, Lost ? 1 : 0));
        pCfg.SetValue(0);
    }

    // ---------------------------------------------------------------------------------------------
    // Peer link
    // ---------------------------------------------------------------------------------------------
    internal static void Send(CSendingPacket Packet)
    {
        CNetworkBase.Send(Packet);
    }

    // Takes the peer that connects to the host, pings it, notices a peer gone silent, and sends what waits
    internal static void Process()
    {
        ProcessServerAnswer();
        if (m_Hosting)
        {
            int NbPeer = CNetworkRoot.m_NbPeer;
            CNetworkRoot.AcceptPeers();
            if (CNetworkRoot.m_NbPeer > NbPeer)
                m_LastReceive = GetTime();
        }
        if (CNetworkBase.IsConnected())
        {
            if (GetTime() - m_LastPing >= es_PingDelay)
            {
                m_LastPing = GetTime();
                var Ping = new CSendingPacket(EId.e_Ping);
                Ping.AddInt((int)(m_LastPing * 1000));
                Send(Ping);
            }
            if (GetTime() - m_LastReceive > es_TimeOut)
                CNetworkBase.SetLost("no message for " + es_TimeOut + " s");
        }
        CNetworkBase.SendMessages();
    }

    internal static bool IsConnectionLost()
    {
        return CNetworkBase.m_Lost;
    }

    // The next message of the game's own (pings, chat and chat blocking are dealt with here), or null
    internal static CPacket Receive()
    {
        CPacket Packet;
        while ((Packet = CNetworkBase.Receive()) != null)
        {
            m_LastReceive = GetTime();
            switch (Packet.m_Id)
            {
                case EId.e_Ping:
                    var Pong = new CSendingPacket(EId.e_Pong);
                    Pong.AddInt(Packet.GetInt());
                    Send(Pong);
                    break;
                case EId.e_Pong:
                    double Ms = GetTime() * 1000 - Packet.GetInt();
                    m_PingMs = m_PingMs < 0 ? Ms : m_PingMs * 0.75 + Ms * 0.25;
                    break;
                case EId.e_Chat:
                    int Player = Packet.GetSbyte();
                    AddChatLine(Packet.GetString(), Player, false, false);
                    break;
                case EId.e_BlockChat:
                    OtherBlockChat(Packet.GetBool());
                    break;
                default:
                    return Packet;
            }
        }
        return null;
    }

    // The lag frames for the measured ping: the time a message takes to come, in frames, plus a margin
    internal static int ComputeNbLagFrame()
    {
        if (m_AutoLagMode == EAutoLag.Off || m_PingMs < 0)
            return es_DefaultNbLagFrame;
        int Frames = Mathf.CeilToInt((float)(m_PingMs * 0.5 * 0.001) / CGameSys.m_SecondByFrame);
        return Mathf.Clamp(Frames + (m_AutoLagMode == EAutoLag.Slow ? 3 : 1), 1, es_MaxNbLagFrame);
    }

    // ---------------------------------------------------------------------------------------------
    // Chat
    // ---------------------------------------------------------------------------------------------
    // A line in the chat box. PlayerNum: who says it (-1: the game). Local: said here, else come from the peer.
    // Send: also sent to the peer and written in the server's chat log.
    internal static void AddChatLine(string Text, int PlayerNum, bool Local, bool Send)
    {
        if (!Local && m_ChatBlocked)
            return;
        string Name = PlayerNum >= 0 && PlayerNum < m_pPlayerName.Length ? m_pPlayerName[PlayerNum] : null;
        string Line = Name != null ? Name + ": " + Text : Text;
        m_pChatLine.Add(Line);
        if (m_pChatLine.Count > es_NbChatLine)
            m_pChatLine.RemoveAt(0);
        Debug.Log("Chat: " + Line);
        if (Send && !m_OtherBlockMyChat && CNetworkBase.IsConnected())
        {
            var Packet = new CSendingPacket(EId.e_Chat);
            Packet.AddSbyte((sbyte)PlayerNum);
            Packet.AddString(Text);
            CNetworkSys.Send(Packet);
            CNetworkBase.SendMessages();
            if (m_SessionId != 0)
                CInternet.LoadUrlAsync(string.Format("{0}?sid={1}&txt={2}", m_pChatLogUrl, m_SessionId, Escape(Line)));
        }
    }

    // A preset line (text PresetChatNN) said by the local player, or shown only here with LocalOnly.
    // Num -1 asks the other peer for a pause to chat, or withdraws the asking.
    internal static void AddPresetChat(int Num, bool LocalOnly)
    {
        if (Num < 0)
        {
            CNetwork.SendMiscState(CNetwork.m_MiscStatus == EMisc.e_Ask4Pause ? EMisc.e_None : EMisc.e_Ask4Pause);
            return;
        }
        string Text = CMenuManagerSys.GetTextDirect("PresetChat" + (Num + 1).ToString("D2")) ?? ("#" + (Num + 1));
        AddChatLine(Text, LocalOnly ? -1 : (m_Hosting ? 0 : 1), true, !LocalOnly);
    }

    // Each frame: while Active, the keys typed make the chat line, Enter sends it; Clear drops what was typed
    internal static void ChatInput(bool Active, bool Clear)
    {
        bool Opening = Active && !m_ChatActive;     // the key typed as the chat opens (pause, chat) is no text
        m_ChatActive = Active;
        if (Clear || !Active || Opening)
        {
            m_ChatText = string.Empty;
            return;
        }
        foreach (char c in Input.inputString)
        {
            if (c == '\b')
            {
                if (m_ChatText.Length > 0)
                    m_ChatText = m_ChatText.Substring(0, m_ChatText.Length - 1);
            }
            else if (c == '\n' || c == '\r')
            {
                if (m_ChatText.Length > 0)
                    AddChatLine(m_ChatText, m_Hosting ? 0 : 1, true, true);
                m_ChatText = string.Empty;
                if (CNetwork.m_MiscStatus == EMisc.e_Ask4Pause)
                    CNetwork.SendMiscState(EMisc.e_None);
            }
            else if (m_ChatText.Length < es_MaxChatLength)
                m_ChatText += c;
        }
    }

    // Blocks (or lets through) the other peer's chat, and tells him
    internal static void BlockChat(bool Block)
    {
        m_ChatBlocked = Block;
        var Packet = new CSendingPacket(EId.e_BlockChat);
        Packet.AddBool(Block);
        Send(Packet);
        CNetworkBase.SendMessages();
    }

    internal static void OtherBlockChat(bool Blocked)
    {
        m_OtherBlockMyChat = Blocked;
    }
}
