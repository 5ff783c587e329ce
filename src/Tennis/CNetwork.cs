using System;
using UnityEngine;
using EAction = CMenuItem.EAction;

// The game's side of online play: the players and the match settings exchanged through CNetworkSys, the inputs of
// each frame (sent at once, played NbLagFrame frames later on both peers), the scoring of each point, the misc
// states, the ELO level, and the network items of the menus.
internal class CNetwork
{
    // One player's input of one frame, packed in 16 bits: direction (5), amplitude (3), button (2), score (2), special (1)
    internal class SInterface
    {
        internal const int es_NbDirection = 32;
        internal const int es_NbAmplitude = 7;
        internal const int es_AmplitudeHoldTime = 100;      // ms an amplitude is kept when the stick drops back by one step

        // The smallest stick norm that moves the player: the first amplitude step
        internal static CTooFloat m_DeadZone = CTooFloat.m_1 / es_NbAmplitude;

        internal ushort Data;

        internal int Direction { get { return Data & 31; } set { Data = (ushort)((Data & ~31) | (value & 31)); } }
        internal int Amplitude { get { return (Data >> 5) & 7; } set { Data = (ushort)((Data & ~(7 << 5)) | ((value & 7) << 5)); } }
        internal int Button { get { return (Data >> 8) & 3; } set { Data = (ushort)((Data & ~(3 << 8)) | ((value & 3) << 8)); } }
        internal int Score { get { return (Data >> 10) & 3; } set { Data = (ushort)((Data & ~(3 << 10)) | ((value & 3) << 10)); } }
        internal bool Special { get { return (Data & (1 << 12)) != 0; } set { Data = (ushort)(value ? Data | (1 << 12) : Data & ~(1 << 12)); } }

        internal void GetAxis(out CTooFloat Jx, out CTooFloat Jy)
        {
            GetAxis(Direction, Amplitude, out Jx, out Jy);
        }

        private static void GetAxis(int Direction, int Amplitude, out CTooFloat Jx, out CTooFloat Jy)
        {
            CTooFloat Norm = CTooFloat.Fi(Amplitude) / es_NbAmplitude;
            CTooFloat Angle = CTooFloat.Fi(Direction * (CTooFloat.es_NbSin / es_NbDirection));
            Jx = Norm * CMath.GetPreciseCos(Angle);
            Jy = Norm * CMath.GetPreciseSin(Angle);
        }

        // Turns the stick into the bits sent, and the stick into what the bits give back, so that both peers play
        // the same values. Below DeadZone the stick is at rest. A drop of one step just after a raise is held a
        // little (es_AmplitudeHoldTime), so that the amplitude doesn't flicker between two steps.
        internal static void FormatAxis(ref CTooFloat Jx, ref CTooFloat Jy, float DeadZone, out int DirectionBit, out int AmplitudeBit,
            ref float PreviousAmplitude, ref CTooFloat LastAmplitudeRaiseTime)
        {
            float Norm = Mathf.Min(1, CMath.Sqrt(Jx * Jx + Jy * Jy).GetFloatChecked());
            DirectionBit = AmplitudeBit = 0;
            if (Norm > DeadZone)
            {
                AmplitudeBit = Mathf.Clamp(Mathf.RoundToInt(Norm * es_NbAmplitude), 1, es_NbAmplitude);
                float Turn = CMath.Atan2(Jy, Jx).GetFloatChecked() / (2 * Mathf.PI);
                DirectionBit = Mathf.RoundToInt(Turn * es_NbDirection) & (es_NbDirection - 1);
            }
            if (AmplitudeBit > PreviousAmplitude)
                LastAmplitudeRaiseTime = CGameTe.m_CurrentTime;
            else if (AmplitudeBit == PreviousAmplitude - 1 && AmplitudeBit > 0 && CGameTe.m_CurrentTime < LastAmplitudeRaiseTime + es_AmplitudeHoldTime)
                AmplitudeBit++;
            PreviousAmplitude = AmplitudeBit;
            GetAxis(DirectionBit, AmplitudeBit, out Jx, out Jy);
        }
    }

    internal class SHeader
    {
        internal CNetworkSys.EId Id = CNetworkSys.EId.e_InterfaceDistExtra;
        internal int Frame;
    }

    // The inputs of the (up to two) humans of one peer for one frame
    internal class SInterfaceMessage
    {
        internal SHeader Header = new SHeader();
        internal SInterface[] Interface = { new SInterface(), new SInterface() };
    }

    internal const int es_NbFrameBuffer = 64;
    internal const string es_Section = "NwGame";            // the match's ini section; the players are in NwGame_pN
    internal const string es_DistantSection = "NwGameDist"; // the other peer's players, as received

    internal static SInterfaceMessage[] m_Output = NewMessages(), m_Input = NewMessages();
    internal static sbyte m_NbOutputSent;
    internal static int m_Scoring;
    internal static CNetworkSys.EMisc m_MiscStatus;
    internal static bool m_OtherTrial, m_HalfTrial, m_NeedGlobalServerContact, m_WaitingForPacket;
    internal static int m_NbLocalHuman;
    internal static string m_NbGameELO = string.Empty;

    private static int m_FrameSent, m_FrameApplied, m_NbWait, m_NbCall;
    private static bool m_ScoringSent, m_StartSent, m_Rematch, m_SeedPending;
    private static uint[] m_StartSeed = new uint[3];
    private static float m_LastLagRatio;
    private static int m_ServerIndex;

    private static SInterfaceMessage[] NewMessages()
    {
        var Messages = new SInterfaceMessage[es_NbFrameBuffer];
        for (int i = 0; i < es_NbFrameBuffer; i++)
            Messages[i] = new SInterfaceMessage();
        return Messages;
    }

    // ---------------------------------------------------------------------------------------------
    // Link and messages
    // ---------------------------------------------------------------------------------------------
    // Called each frame in online play: takes the peer's messages and notices a lost link
    internal void Process()
    {
        CNetworkSys.Process();
        CPacket Packet;
        while ((Packet = CNetworkSys.Receive()) != null)
            Receive(Packet);
        if (CNetworkSys.m_Hosting && CNetworkSys.m_Status == CNetworkSys.EStatus.e_Connecting)
            CNetworkSys.m_NbLagFrame = CNetworkSys.ComputeNbLagFrame();
        if (CNetworkSys.IsConnectionLost() && CNetworkSys.m_Status >= CNetworkSys.EStatus.e_Connecting)
            ConnectionLost(CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress);
        else if (CNetworkSys.m_Status <= CNetworkSys.EStatus.e_NotConnected && CNetworkBase.IsRunning())
            CNetworkSys.Uninit(false);      // a game played offline ends the online one
        if (CGameTe.m_pLagRatio != null)
            CGameTe.m_pLagRatio.SetValue(m_LastLagRatio);
        CNetworkBase.SendMessages();
    }

    private static void Receive(CPacket Packet)
    {
        switch (Packet.m_Id)
        {
            case CNetworkSys.EId.e_Hello:
                ReceiveHello(Packet);
                break;
            case CNetworkSys.EId.e_Reject:
                CGameTe.m_NewPause = 2;
                break;
            case CNetworkSys.EId.e_Players:
                ReceivePlayers(Packet);
                break;
            case CNetworkSys.EId.e_Start:
                ReceiveStart(Packet);
                break;
            case CNetworkSys.EId.e_Interface:
                int Frame = Packet.GetInt();
                SInterfaceMessage Message = m_Input[Frame & (es_NbFrameBuffer - 1)];
                int Nb = Packet.GetByte();
                for (int i = 0; i < Nb; i++)
                    Message.Interface[i].Data = Packet.GetUShort();
                Message.Header.Frame = Frame;
                Message.Header.Id = CNetworkSys.EId.e_Interface;
                break;
            case CNetworkSys.EId.e_Misc:
                var State = (CNetworkSys.EMisc)Packet.GetByte();
                // the other peer's pause pauses this one, its end ends it; so does its e_None while paused here (a peer
                // paused by this one says nothing; a point started here before pausing clears its e_Pause); its e_None
                // or give-up drops a pause still pending here (read in the same pass: e_GiveUp overwrote its e_Pause)
                if (State == CNetworkSys.EMisc.e_Pause
                    || (State == CNetworkSys.EMisc.e_None && (CNetworkSys.m_OtherPeerState == CNetworkSys.EMisc.e_Pause || CGameSys.m_Pause))
                    || ((State == CNetworkSys.EMisc.e_None || State == CNetworkSys.EMisc.e_GiveUp) && CGameTe.m_NewPause == 1))
                    CGameTe.m_NewPause = State == CNetworkSys.EMisc.e_Pause ? 1 : 0;
                SetOtherPeerState(State);
                // the other peer gave up: this one wins (not when the trial's time runs out: on both at the same
                // frame, it ends the match here too)
                if (State == CNetworkSys.EMisc.e_GiveUp && CGameTe.m_WinMatch == 0
                    && (CGameTe.m_NwTrialTime <= 0 || CGameTe.m_NwTrialTime > (CNetworkSys.m_NbLagFrame + 1) * CGameSys.m_SecondByFrame))
                    CGameTe.m_WinMatch = CNetworkSys.m_Hosting ? 1 : 2;
                else if (State == CNetworkSys.EMisc.e_DisconnectAll)
                    ConnectionLost(CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress);
                break;
        }
    }

    // A link is made (Address: the client's side, host:port to connect to; null: the host's side, the peer is in):
    // the peers say hello and send their players
    internal static void Connecting(string Address)
    {
        if (Address != null && !CNetworkSys.Connect(Address))
        {
            CNetworkSys.m_Status = CNetworkSys.EStatus.e_NotConnected;
            return;
        }
        CNetworkSys.m_Status = CNetworkSys.EStatus.e_Connecting;
        m_StartSent = false;
        var Hello = new CSendingPacket(CNetworkSys.EId.e_Hello);
        Hello.AddInt(CGameSys.m_GameBuild);
        Hello.AddInt(CNetworkSys.m_SessionId != 0 ? CNetworkSys.m_MyId : -1);
        Hello.AddInt(CToo.m_Ini.GetInt("OnlineRanking", "Elo", 1000));
        Hello.AddInt(CToo.m_Ini.GetInt("OnlineRanking", "NbGame", 0));
        Hello.AddInt(CToo.m_Ini.GetInt("OnlineRanking", "Level", 0));
        Hello.AddBool(CGameSys.m_Trial);
        CNetworkSys.Send(Hello);
        LoadPlayers(true);
        CNetworkBase.SendMessages();
    }

    private static void ReceiveHello(CPacket Packet)
    {
        int Build = Packet.GetInt();
        CNetworkSys.m_OpponentId = Packet.GetInt();
        CNetworkSys.m_OpponentElo = Packet.GetInt();
        CToo.m_Ini.SetValue("NW_Intern", "OtherELO", CNetworkSys.m_OpponentElo);
        CToo.m_Ini.SetValue("NW_Intern", "OtherNbGameELO", Packet.GetInt());
        CToo.m_Ini.SetValue("NW_Intern", "OtherLevel", Packet.GetInt());
        m_OtherTrial = Packet.GetBool();
        m_HalfTrial = m_OtherTrial != CGameSys.m_Trial;
        if (Build != CGameSys.m_GameBuild)
        {   // both peers must play the same code, frame by frame
            Debug.LogWarningFormat("Network: the other peer runs build {0}, this one {1}", Build, CGameSys.m_GameBuild);
            CToo.m_Ini.SetValue("NW_Intern", "CheckBld", 1);
            ConnectionLost(false);
        }
    }

    // The host turns away the client linked to it and waits for another
    internal static void RejectClient()
    {
        CNetworkSys.Send(new CSendingPacket(CNetworkSys.EId.e_Reject));
        CNetworkBase.Close();
        CNetworkSys.m_OpponentId = 0;
        CNetworkSys.m_SessionName = CNetworkSys.m_Score = string.Empty;     // listed as a fresh host (as Host lists it)
        CToo.m_Ini.SetValue("NW_Intern", "Opponent", string.Empty);
        CToo.m_Ini.SetValue("NW_Intern", "OtherELO", string.Empty);
        CNetworkSys.m_Status = CNetworkSys.EStatus.e_WaitingOpponent;
        CNetworkSys.GlobalServerContact(true);
    }

    // The link is gone (InMatch: during a match, which the player left here wins as the other quit)
    internal static void ConnectionLost(bool InMatch)
    {
        Debug.Log("Network: the other peer is gone");
        CNetworkBase.Close();
        CToo.m_Ini.SetValue("NW_Intern", "Opponent", string.Empty);
        m_WaitingForPacket = false;
        if (InMatch)
        {   // the match ends here; m_Hosting still tells the teams apart for its score and ELO
            CNetworkRoot.Close();
            CNetworkSys.m_Status = CNetworkSys.EStatus.e_Error;
            CGameTe.m_NwTrialTime = -3;
            if (CGameTe.m_WinMatch == 0 && CGameTe.m_Court.m_GameState != EGameState.e_GS_MatchEnded)
                CGameTe.m_WinMatch = CNetworkSys.m_Hosting ? 1 : 2;
        }
        else if (CNetworkSys.m_Hosting)
        {   // back to waiting for an opponent, listed again
            CNetworkSys.m_OpponentId = 0;
            CNetworkSys.m_SessionName = CNetworkSys.m_Score = string.Empty;     // under its own name, no score
            CToo.m_Ini.SetValue("NW_Intern", "OtherELO", string.Empty);
            CNetworkSys.m_Status = CNetworkSys.EStatus.e_WaitingOpponent;
            CNetworkSys.GlobalServerContact(true);
        }
        else
            CNetworkSys.m_Status = CNetworkSys.EStatus.e_NotConnected;
    }

    // ---------------------------------------------------------------------------------------------
    // Players and match settings
    // ---------------------------------------------------------------------------------------------
    // The slots this peer plays: the host team 0 (slots 0 and 2 in double), the client team 1 (1 and 3)
    private static bool IsLocalSlot(int Slot)
    {
        int PlayerCfg = CToo.m_Ini.GetInt("NW_Intern", "PlayerCfg", 0);
        int Team = CNetworkSys.m_Hosting ? 0 : 1;
        return (Slot & 1) == Team && (Slot < 2 || (PlayerCfg & (1 << Team)) != 0);
    }

    // Loads the local players into the court from the player config (NwGame_p1, NwGame_p2) and, with Send, sends
    // them to the other peer: their ini section and their network info
    internal static void LoadPlayers(bool Send)
    {
        CCourt Court = CGameTe.m_Court;
        var Packet = new CSendingPacket(CNetworkSys.EId.e_Players);
        int Team = CNetworkSys.m_Hosting ? 0 : 1, NbLocal = 0;
        Court.m_IniSection = es_Section;
        for (int k = 0; k < 2; k++)
        {
            Court.m_LocalPlayer[k] = Team + 2 * k;
            Court.m_DistantPlayer[k] = (Team ^ 1) + 2 * k;
            int Slot = Court.m_LocalPlayer[k];
            if (!IsLocalSlot(Slot))
                continue;
            CPlayer Player = Court.m_Player[Slot];
            Court.LoadPlayer(Slot, true, NbLocal++);
            Player.m_Distant = false;
            CNetworkSys.m_pPlayerName[Slot] = Player.m_InfoBnk.ShortName;

            Packet.AddByte((byte)Slot);
            CTooIni.CSection Section = CToo.m_Ini.FindSection(Player.m_IniSection);
            int NbEntry = 0;
            for (CTooIni.CEntry Entry = Section != null ? Section.m_Entry : null; Entry != null; Entry = (CTooIni.CEntry)Entry.m_Next)
                NbEntry++;
            Packet.AddUShort((ushort)NbEntry);
            for (CTooIni.CEntry Entry = Section != null ? Section.m_Entry : null; Entry != null; Entry = (CTooIni.CEntry)Entry.m_Next)
            {
                Packet.AddString(Entry.m_Name);
                Packet.AddString(Entry.m_Value);
            }
            Player.m_Info.Send(Packet);
        }
        m_NbLocalHuman = 0;
        for (int k = 0; k < 2; k++)
            if (Court.m_Player[Court.m_LocalPlayer[k]].m_Info.Soul == ESoul.e_Human && IsLocalSlot(Court.m_LocalPlayer[k]))
                m_NbLocalHuman++;
        if (Send && CNetworkBase.IsConnected())
            CNetworkSys.Send(Packet);
    }

    // The other peer's players: written in NwGameDist_pN and loaded from there; their names go to NW_Intern/Opponent
    private static void ReceivePlayers(CPacket Packet)
    {
        CCourt Court = CGameTe.m_Court;
        string Base = Court.m_IniSection, Names = string.Empty;
        Court.m_IniSection = es_DistantSection;
        while (!Packet.IsAtEnd())
        {
            int Slot = Packet.GetByte() & 3;
            if (IsLocalSlot(Slot))
                break;
            string SectionName = es_DistantSection + "_p" + (char)('1' + Slot);
            int NbEntry = Packet.GetUShort();
            for (int i = 0; i < NbEntry; i++)
            {
                string Key = Packet.GetString();
                CToo.m_Ini.SetValue(SectionName, Key, Packet.GetString());
            }
            CPlayer Player = Court.m_Player[Slot];
            Court.LoadPlayer(Slot, true);
            Player.m_Info.Receive(Packet);
            Player.m_Distant = true;
            CNetworkSys.m_pPlayerName[Slot] = Player.m_InfoBnk.ShortName;
            Names += (Names.Length > 0 ? " / " : string.Empty) + Player.m_InfoBnk.Name;
        }
        Court.m_IniSection = Base;
        CToo.m_Ini.SetValue("NW_Intern", "Opponent", Names);
    }

    // The host starts the match: the client gets the settings the host's court was made with, the lag frames and
    // the random seeds, so that both play the same match
    private static void SendStart()
    {
        CCourt Court = CGameTe.m_Court;
        var Packet = new CSendingPacket(CNetworkSys.EId.e_Start);
        Packet.AddString(Court.m_IniSection);
        Packet.AddBool(m_Rematch);
        Packet.AddSbyte((sbyte)Court.m_PlayerCfg);
        Packet.AddSbyte((sbyte)Court.m_NbSet);
        Packet.AddSbyte((sbyte)Court.m_NbGamePerSet);
        Packet.AddSbyte((sbyte)Court.m_TieInLastSet);
        Packet.AddSbyte((sbyte)Court.m_NwControlMode);
        Packet.AddSbyte((sbyte)Court.m_NwPreview);
        Packet.AddBool(Court.m_NwTiredness);
        Packet.AddSbyte((sbyte)Court.m_SkillMode);
        Packet.AddSbyte((sbyte)Court.m_Num);
        Packet.AddInt(CToo.m_Ini.GetInt(Court.m_IniSection, "Stadium", -1));
        Packet.AddSbyte((sbyte)CNetworkSys.m_NbLagFrame);
        for (int i = 0; i < 3; i++)
            Packet.AddInt((int)m_StartSeed[i]);
        CNetworkSys.Send(Packet);
        m_StartSent = true;
        m_Rematch = false;
        ResetFrames();
    }

    private static void ReceiveStart(CPacket Packet)
    {
        if (CNetworkSys.m_Hosting)
            return;
        CCourt Court = CGameTe.m_Court;
        string Section = Packet.GetString();
        CToo.m_Ini.SetValue("NW_Intern", "Rematch", Packet.GetBool());
        Court.m_PlayerCfg = Packet.GetSbyte();
        Court.m_NbSet = Packet.GetSbyte();
        Court.m_NbGamePerSet = Packet.GetSbyte();
        Court.m_TieInLastSet = (ETieInLastSet)Packet.GetSbyte();
        Court.m_NwControlMode = (CCourt.EControlMode)Packet.GetSbyte();
        Court.m_NwPreview = Packet.GetSbyte();
        Court.m_NwTiredness = Packet.GetBool();
        var SkillMode = (ESkillMode)Packet.GetSbyte();
        CToo.m_Ini.SetValue("NW_Intern", "PlayerCfg", Court.m_PlayerCfg);
        CToo.m_Ini.SetValue("NW_Intern", "SkillMode", (int)SkillMode);
        CToo.m_Ini.SetValue("NW_Intern", "CourtBak", Packet.GetSbyte());
        CToo.m_Ini.SetValue("NW_Intern", "StadiumBak", Packet.GetInt());
        CToo.m_Ini.SetValue("NW_Intern", "NbSetBak", Court.m_NbSet);
        CNetworkSys.m_NbLagFrame = Packet.GetSbyte();
        for (int i = 0; i < 3; i++)
            m_StartSeed[i] = (uint)Packet.GetInt();
        m_SeedPending = true;
        ResetFrames();
        CNetworkSys.m_Status = CNetworkSys.EStatus.e_InProgress;
        CMenuManagerSys.ExitMenu();     // as the host's menu leaves for the match (a rematch opens the match's menu at once)
        if (!CGameSys.m_pCurrent.StartGame(Section, "NwGame", true))
            CMenuManagerSys.MenuRestore();
    }

    // The first NbLagFrame frames are played with no input, on both peers
    private static void ResetFrames()
    {
        for (int i = 0; i < es_NbFrameBuffer; i++)
        {
            bool Free = i < CNetworkSys.m_NbLagFrame;
            foreach (SInterfaceMessage Message in new[] { m_Output[i], m_Input[i] })
            {
                Message.Header.Id = Free ? CNetworkSys.EId.e_Interface : CNetworkSys.EId.e_InterfaceDistExtra;
                Message.Header.Frame = i;
                foreach (SInterface Interface in Message.Interface)
                {
                    Interface.Data = 0;
                    Interface.Special = true;
                }
            }
        }
        m_FrameSent = CNetworkSys.m_NbLagFrame;
        m_FrameApplied = 0;
        m_NbOutputSent = (sbyte)m_FrameSent;
        m_NbWait = m_NbCall = 0;
        m_LastLagRatio = 0;
        m_Scoring = 0;
        m_ScoringSent = false;
        m_WaitingForPacket = false;
    }

    // ---------------------------------------------------------------------------------------------
    // Frames
    // ---------------------------------------------------------------------------------------------
    // Called each frame of an online match, after the local humans read their input: sends this frame's input,
    // then gives the players the inputs of the frame played now (NbLagFrame frames ago). False when the other
    // peer's input for it hasn't come: the frame waits. CatchingUp: a frame already ran in this step (not counted
    // in the lag ratio).
    internal bool InterfaceUpdated(bool CatchingUp)
    {
        CCourt Court = CGameTe.m_Court;
        if (m_FrameSent - m_FrameApplied <= CNetworkSys.m_NbLagFrame)
        {
            SInterfaceMessage Out = m_Output[m_FrameSent & (es_NbFrameBuffer - 1)];
            var Packet = new CSendingPacket(CNetworkSys.EId.e_Interface);
            Packet.AddInt(m_FrameSent);
            Packet.AddByte((byte)Mathf.Max(1, m_NbLocalHuman));
            int j = 0;
            for (int k = 0; k < 2; k++)
            {
                CPlayer Player = Court.m_Player[Court.m_LocalPlayer[k]];
                if (Player.m_Info.Soul != ESoul.e_Human || Player.m_Distant)
                    continue;
                SInterface Interface = Out.Interface[j];
                Interface.Data = 0;
                Interface.Special = CGameSys.m_Menu > 0 || CGameTe.GettingChatInput();
                Interface.Direction = Player.m_InputDirectionBit;
                Interface.Amplitude = Player.m_InputAmplitudeBit;
                Interface.Button = Player.m_Fire;
                if (j++ == 0 && !m_ScoringSent)
                    Interface.Score = m_Scoring;
                Packet.AddUShort(Interface.Data);
            }
            if (j == 0)
            {   // no human here: a slot with no input still carries the scoring
                Out.Interface[0].Data = 0;
                Out.Interface[0].Special = true;
                Out.Interface[0].Score = m_ScoringSent ? 0 : m_Scoring;
                Packet.AddUShort(Out.Interface[0].Data);
            }
            m_ScoringSent |= m_Scoring != 0;
            Out.Header.Id = CNetworkSys.EId.e_Interface;
            Out.Header.Frame = m_FrameSent;
            CNetworkSys.Send(Packet);
            CNetworkBase.SendMessages();
            m_FrameSent++;
            m_NbOutputSent = (sbyte)m_FrameSent;
        }
        Process();
        bool Arrived = IsNeededPacketArrived();
        if (!CatchingUp)
        {
            m_NbCall++;
            if (!Arrived)
                m_NbWait++;
            if (m_NbCall == es_NbFrameBuffer)
            {
                m_LastLagRatio = (float)m_NbWait / m_NbCall;
                m_NbCall = m_NbWait = 0;
            }
        }
        if (!Arrived)
        {
            m_WaitingForPacket = true;
            CGameSys.m_TimeScale = 0;
            return false;
        }
        ApplyFrame(Court);
        return true;
    }

    // The other peer's input for the frame played now has come; none is awaited once the match is over: from
    // e_GS_MatchEnd on, neither peer sends a frame (a give-up ends the match wherever the other peer's frames were)
    internal static bool IsNeededPacketArrived()
    {
        SHeader Header = m_Input[m_FrameApplied & (es_NbFrameBuffer - 1)].Header;
        return Header.Id == CNetworkSys.EId.e_Interface && Header.Frame == m_FrameApplied
            || CGameTe.m_Court.m_GameState >= EGameState.e_GS_MatchEnd;
    }

    private static void ApplyFrame(CCourt Court)
    {
        int Index = m_FrameApplied & (es_NbFrameBuffer - 1);
        SInterfaceMessage Local = m_Output[Index], Distant = m_Input[Index];
        for (int k = 0, i = 0, j = 0; k < 2; k++)
        {
            CPlayer Player = Court.m_Player[Court.m_LocalPlayer[k]];
            if (Player.m_Info.Soul == ESoul.e_Human && !Player.m_Distant)
                SetInput(Player, Local.Interface[i++]);
            Player = Court.m_Player[Court.m_DistantPlayer[k]];
            if (Player.m_Info.Soul == ESoul.e_Human && Player.m_Distant)
                SetInput(Player, Distant.Interface[j++]);
        }
        // A point scored: the host's word counts; told differently by the peers, they play it again from the same seed
        int HostScore = (CNetworkSys.m_Hosting ? Local : Distant).Interface[0].Score;
        int ClientScore = (CNetworkSys.m_Hosting ? Distant : Local).Interface[0].Score;
        Distant.Header.Id = CNetworkSys.EId.e_InterfaceDistExtra;
        m_FrameApplied++;
        if (HostScore != 0 || ClientScore != 0)
        {
            m_Scoring = 0;
            m_ScoringSent = false;
            int Team = (HostScore != 0 ? HostScore : ClientScore) - 1;
            if (Team != 2)      // 2: the mark of a stroke (CPlayer.Racket), no point
                Court.NewPoint(Team, false);
            if (HostScore != ClientScore)
                Court.Resynch(m_FrameApplied);
        }
    }

    private static void SetInput(CPlayer Player, SInterface Interface)
    {
        if (Interface.Special)
        {
            Player.m_Fire = 0;
            Player.m_Jx = Player.m_Jy = CTooFloat.m_0;
            Player.m_InputDirectionBit = Player.m_InputAmplitudeBit = 0;
            return;
        }
        Interface.GetAxis(out Player.m_Jx, out Player.m_Jy);
        Player.m_Fire = Interface.Button;
        Player.m_InputDirectionBit = Interface.Direction;
        Player.m_InputAmplitudeBit = Interface.Amplitude;
    }

    // The share of frames that waited for the other peer's input, over the last es_NbFrameBuffer frames
    internal static float GetLastLagRatio()
    {
        return m_LastLagRatio;
    }

    // A point ends on this peer: its team is sent with the next input, and scored when that frame is played
    internal static void Scoring(int Team)
    {
        m_Scoring = Team + 1;
        m_ScoringSent = false;
    }

    // ---------------------------------------------------------------------------------------------
    // Misc states
    // ---------------------------------------------------------------------------------------------
    // An online match starts here, before its court is made: the host keeps the random seeds its court starts from
    // (sent with the match's settings), the client takes them, so that both courts are made alike
    internal static void SeedMatch()
    {
        if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
            return;
        CRandom Random = CGameSys.m_Random;
        if (CNetworkSys.m_Hosting)
        {
            m_StartSeed[0] = Random.m_s1;
            m_StartSeed[1] = Random.m_s2;
            m_StartSeed[2] = Random.m_s3;
        }
        else if (m_SeedPending)
        {
            Random.SetSeed(m_StartSeed[0], m_StartSeed[1], m_StartSeed[2]);
            m_SeedPending = false;
        }
    }

    // Tells the other peer what this one does (when it changes, or always with Force). The host's first state of a
    // match (e_Idle, its court made) comes after the match's settings.
    internal static void SendMiscState(CNetworkSys.EMisc State, bool Force = false)
    {
        if (State == m_MiscStatus && !Force)
            return;
        m_MiscStatus = State;
        if (!CNetworkBase.IsConnected())
            return;
        if (State == CNetworkSys.EMisc.e_Idle && CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && CNetworkSys.m_Hosting && !m_StartSent)
            SendStart();
        var Packet = new CSendingPacket(CNetworkSys.EId.e_Misc);
        Packet.AddByte((byte)State);
        CNetworkSys.Send(Packet);
        CNetworkBase.SendMessages();
    }

    internal static void SetOtherPeerState(CNetworkSys.EMisc State)
    {
        CNetworkSys.m_OtherPeerState = State;
        CToo.m_Ini.SetValue("NW_Intern", "OtherPeerState", (int)State);
    }

    // Not playing: in a menu, paused, looking at stats or a replay, not started, or quitting
    internal static bool IsBadState(CNetworkSys.EMisc State)
    {
        return State != CNetworkSys.EMisc.e_None && State != CNetworkSys.EMisc.e_ExtraTime && State != CNetworkSys.EMisc.e_GiveUp;
    }

    // The end of an online match: the link stays for a rematch
    internal static void ClearState()
    {
        m_Scoring = 0;
        m_ScoringSent = false;
        m_WaitingForPacket = false;
        m_StartSent = false;
        m_MiscStatus = CNetworkSys.EMisc.e_None;
        if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
            CNetworkSys.m_Status = CNetworkBase.IsConnected() ? CNetworkSys.EStatus.e_Finished : CNetworkSys.EStatus.e_Error;
    }

    // ---------------------------------------------------------------------------------------------
    // ELO level and menus
    // ---------------------------------------------------------------------------------------------
    // The level shown beside the ELO: a step every 100 points above 400, no higher than the number of games played
    internal static int GetOnlineLevel(int Elo, int NbGame)
    {
        return Mathf.Min(Mathf.Clamp((Elo - 400) / 100, 0, 99), NbGame);
    }

    // The network items of the menus. SelectListenPort: Way moves the port, 0 hosts on it. SelectServer: Way moves
    // among the listed games, 0 joins the one shown. Misc: reads the list again. CaptureTitle: the game's name.
    // RejectClient, Rematch (the host starts the same match again) and CancelEloPenalty.
    internal static void SwitchAction(CMenuItem pItem, ref int ActionNum, int Way, ref bool Ret, ref int Sound, CMenuItem pApplyOnItem = null)
    {
        CMenuItem.SAction Action = pItem.m_pAction[ActionNum];
        var ActionTe = (CMenuManagerTe.EActionTe)(int)Action.Action;
        if (Action.Action == EAction.e_Action_SelectListenPort)
        {
            int Port = CToo.m_Ini.GetInt("NW_Intern", "Port", 7777) + Way;
            CToo.m_Ini.SetValue("NW_Intern", "Port", Port);
            if (Way == 0 && CNetworkSys.Host(Port))
                CToo.m_Ini.SetValue("NW_Intern", "Port", CNetworkSys.m_Port);     // the port listened on (0: any free one)
            else if (Way == 0)
            {   // not hosting: told so, and the item's next actions (the hosting menu) are not run
                CMenuManagerSys.OpenMenu("NwHostFailed", 0, 0, 0, 0, 0, CMenuManagerSys.ESetTopMenuFlag.e_Push);
                ActionNum = pItem.m_pAction.Length - 1;
            }
        }
        else if (Action.Action == EAction.e_Action_SelectServer || Action.Action == EAction.e_Action_Misc)
        {
            if (Action.Action == EAction.e_Action_Misc || CNetworkSys.m_pServerList.Count == 0)
                CNetworkSys.GetServerList();
            int Nb = CNetworkSys.m_pServerList.Count;
            CToo.m_Ini.SetValue("NW_Intern", "NbServer", Nb);
            if (Nb == 0)
            {
                CToo.m_Ini.SetValue("NW_Intern", "Server", string.Empty);
                return;
            }
            m_ServerIndex = ((m_ServerIndex + Way) % Nb + Nb) % Nb;
            CNetworkSys.SServer Server = CNetworkSys.m_pServerList[m_ServerIndex];
            CToo.m_Ini.SetValue("NW_Intern", "Server", Server.Name + " (" + Server.Elo + ") " + Server.Score);
            if (Way == 0 && Action.Action == EAction.e_Action_SelectServer && !Server.Taken)
            {
                string Address = CNetworkSys.Join(Server.Id);
                if (Address != null)
                    Connecting(Address);
                else    // gone since the list was read
                    CMenuManagerSys.OpenMenu("NwGameGone", 0, 0, 0, 0, 0, CMenuManagerSys.ESetTopMenuFlag.e_Push);
            }
        }
        else if (Action.Action == EAction.e_Action_CaptureTitle)
            CNetworkSys.m_SessionName = Action.pCfg.GetString(0);
        else if (ActionTe == CMenuManagerTe.EActionTe.e_Action_RejectClient)
        {
            if (CNetworkSys.m_Hosting && CNetworkRoot.m_NbPeer != 0)
                RejectClient();
        }
        else if (ActionTe == CMenuManagerTe.EActionTe.e_Action_Rematch)
        {
            if (CNetworkSys.m_Hosting && CNetworkSys.m_Status == CNetworkSys.EStatus.e_Finished)
            {
                CToo.m_Ini.SetValue("NW_Intern", "Rematch", 1);
                m_Rematch = true;
                CMenuManagerSys.ExitMenu();     // before the match's own menu opens: NwHost is the menu to come back to
                if (!CGameSys.m_pCurrent.StartGame(CGameTe.m_Court.m_IniSection, "NwGame", true))
                    CMenuManagerSys.MenuRestore();
            }
        }
        else if (ActionTe == CMenuManagerTe.EActionTe.e_Action_CancelEloPenalty)
            CGameTe.m_CancelEloPenalty = true;
    }
}
