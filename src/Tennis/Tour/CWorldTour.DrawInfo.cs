/*
 * Fills the INI section behind the draw screen with everything needed to display one tournament or
 * Davis Cup draw, and maps screen slots back to players. GetDrawInfo reads the screen's
 * parameters, stores them in m_MenuDraw, and writes headline values and per-column "RoundNN"
 * sections. In some Davis-category cases it rewrites its own parameter 0 and calls itself again.
 * The other methods read the m_MenuDraw state it leaves behind, such as Mode, c, SubDraw, Decal
 * and NbGroupRound, so they give the right answers only after it has run. GetNbPlayerInRound sizes
 * each column, and GetPlayerInRound turns a row in a column into a player number, or -6 for rows
 * that hold no entry.
 */
using System;
using System.Linq;
using System.Text;

using UnityEngine;


using TMPro;

using CTypes = System.UInt16;
using CResult = System.Int32;
using CPoint = UnityEngine.Vector2;
using CRect = UnityEngine.Rect;
using CArea = UnityEngine.RectInt;
using CColor = UnityEngine.Color32;
using CColor255 = UnityEngine.Color;
using CTime = System.DateTime;
using CBrush = UnityEngine.Material;


internal partial class CWorldTour
{
    /// <summary>
    /// Builds the draw screen's data from the action's configuration. Parameters 0 to 10 set the
    /// tournament number, side, tour, first visible round, visible column count, qualifying flag,
    /// section name, fill flag, slots per page and scroll. Results go to m_MenuDraw and the named
    /// INI section. Parameter 3's tree leaf may receive the computed first round, parameter 5
    /// receives the qualifying flag, and parameter 0's leaf may receive a new tournament number
    /// before a recursive call.
    /// </summary>
    internal void GetDrawInfo(CMenuItem.SAction Action)
    {
        // Only when this is set is the computed first visible round written back into parameter 3
        // further down.
        bool bFillTable = Action.pCfg.GetBool(7);

        m_MenuDraw.TrnNum     = Action.pCfg.GetInt(0);
        // The side index is forced to 0 or 1 because it later indexes two-element data such as
        // MasterResult, m_TeamP and the per-side tournament fetches.
        m_MenuDraw.c          = Mathf.Clamp(Action.pCfg.GetInt(1), 0, 1);
        // The raw value is clamped to -1..1 before the cast, so out-of-range configuration cannot
        // produce an unlisted ETour value.
        m_MenuDraw.Tour       = (ETour)Mathf.Clamp(Action.pCfg.GetInt(2), -1, 1);
        m_MenuDraw.FirstRound = Action.pCfg.GetInt(3);
        m_MenuDraw.NbRound    = Action.pCfg.GetInt(4);
        m_MenuDraw.Qualif     = Action.pCfg.GetBool(5);
        m_MenuDraw.MaxSlot    = Action.pCfg.GetInt(8);
        m_MenuDraw.Scroll     = Action.pCfg.GetInt(9);
        // This is a separate parameter from m_MenuDraw.FirstRound (parameter 3). It is passed only
        // to the GetTournament calls.
        int FirstRound        = Action.pCfg.GetInt(10);
        string DrawSectionName = Action.pCfg.GetString(6);

        m_MenuDraw.pSection = CToo.m_Ini.FindSection(DrawSectionName, true);


        // r is reused throughout as a scratch value: a player count, a sub-draw count, a display
        // round, a loop counter and finally the column size used by the round loop.
        int r = 0, i, MatchPerSubDrawMax = 0;
        m_MenuDraw.pTrn     = GetTournament(m_MenuDraw.TrnNum, m_MenuDraw.c, m_MenuDraw.Tour, m_MenuDraw.Qualif, FirstRound, 1);
        // Lp stays null for a week with no bank entry, and the category then falls back to entry
        // 0. The branches below only dereference Lp when BnkNum is not -1.
        STournamentBnk Lp   = m_MenuDraw.pTrn.BnkNum != -1 ? GetTourBnk(m_MenuDraw.pTrn.BnkNum) : null;
        SCategory Cat       = m_Category[m_MenuDraw.pTrn.BnkNum != -1 ? Lp.Category : 0];
        // In Davis mode the menu's own qualifying flag picks between the two Davis structures.
        // Otherwise the tournament's flag does.
        SDavisCup pDavis    = m_Davis[(m_MenuDraw.Mode == EDrawOf.e_Davis ? m_MenuDraw.Qualif : m_MenuDraw.pTrn.Qualif) ? 1 : 0];
        if(Cat.TypeNum == ECatType.e_Masters)
        {
            if(m_MenuDraw.Mode == EDrawOf.e_Bank)
                m_MenuDraw.MasterResult = Lp.MasterResult[m_MenuDraw.c];
            else
                m_MenuDraw.MasterResult = m_MenuDraw.pTrn.MasterResult;
        }
        else
            m_MenuDraw.MasterResult = null;

        // These four values are reset on every call so that nothing from a previously shown draw
        // survives. The branches below override them where they apply.
        m_MenuDraw.pSection.SetValue("TrnBnkNum",   m_MenuDraw.pTrn.BnkNum, CToo.m_Ini);
        m_MenuDraw.pSection.SetValue("DavisRound", -1,                      CToo.m_Ini);
        m_MenuDraw.pSection.SetValue("TrnLastYear", 0,                      CToo.m_Ini);
        m_MenuDraw.pSection.SetValue("JuniorTour",  (sbyte)Cat.Tour,        CToo.m_Ini);

        bool bUndefinedCtr = false, bQualifAppear;
        // ReqSlot starts as the first round that still has players: RoundFilling when it is set,
        // otherwise Round.
        int bfRace = -1, ReqSlot = m_MenuDraw.pTrn.RoundFilling != -1 ? m_MenuDraw.pTrn.RoundFilling : m_MenuDraw.pTrn.Round;
        // With the CpuMatch/View option every round is shown from round 0. bfRace keeps the real
        // start so it can be subtracted from the column count when parameter 3 is filled.
        if(CToo.m_Ini.GetBool("CpuMatch", "View", false) && m_MenuDraw.Mode != EDrawOf.e_Davis)
        {
            bfRace         = ReqSlot;
            ReqSlot        = 0;
        }
        // Counts columns from ReqSlot through the final winner column. For example, NbRound 5 and
        // ReqSlot 2 give 5 + 1 - 2 = 4 columns.
        int NbPlayerRound  = m_MenuDraw.pTrn.NbRound + 1 - ReqSlot;
        // Columns that do not fit in the NbRound visible ones become scrollable. For example, 6
        // columns with 4 visible gives 2.
        int NbScrollRound  = Mathf.Max(0, NbPlayerRound - m_MenuDraw.NbRound);


        if(m_MenuDraw.Mode == EDrawOf.e_Davis)
        {
            m_MenuDraw.pSection.SetValue("TrnName", -1, CToo.m_Ini);

            // Before the first Davis round of any year after the first, the draw is dated week 52
            // of the previous year.
            if(m_Davis[0].Round == -1 && m_Global.YearIndex != 0)
            {
                m_MenuDraw.pSection.SetValue("TrnWeek", 52, CToo.m_Ini);
                m_MenuDraw.pSection.SetValue("TrnYear", m_Global.RealYear - 1, CToo.m_Ini);
            }
            else
            {
                m_MenuDraw.pSection.SetValue("TrnWeek", m_Global.RealWeek, CToo.m_Ini);
                m_MenuDraw.pSection.SetValue("TrnYear", m_Global.RealYear, CToo.m_Ini);
            }


            m_MenuDraw.pSection.SetValue("Group",                0, CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("Ground",              -1, CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("SurfaceType",         -1, CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("CatType",              3, CToo.m_Ini);        // Davis cup
            m_MenuDraw.pSection.SetValue("CatName",       Cat.pName.GetText(false), CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("Draw",          pDavis.NbTeam, CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("Team0",               -1, CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("Win",                 -2, CToo.m_Ini);

            // A tie that is still being played is shown from the round before the recorded Davis
            // round.
            ReqSlot            = pDavis.Round;
            if(pDavis.Playing[0] == SDavisCup.EPlaying.e_Yes)
                ReqSlot--;
            NbPlayerRound      = pDavis.NbRound + 1 - ReqSlot;
            NbScrollRound      = Mathf.Max(0, NbPlayerRound - m_MenuDraw.NbRound);
            // With no country for the first team the draw counts as undefined, and the method
            // later clears the counts and returns early.
            if(pDavis.Team[0].Country == -1) 
                bUndefinedCtr  = true;

            m_MenuDraw.LastRound     = pDavis.NbRound;
            m_MenuDraw.NbTrnRound    = pDavis.NbRound;
            m_MenuDraw.CatType       = ECatType.e_Normal;
            bQualifAppear            = m_MenuDraw.Qualif;
        }
        else
        {
            if(m_MenuDraw.pTrn.BnkNum == -1)
            {
                // With no bank tournament there is nothing to fill, so parameter 3 is left alone.
                bFillTable = false;
                m_MenuDraw.pSection.SetValue("TrnName", -1, CToo.m_Ini);
            }
            else
            {
                if(m_MenuDraw.Mode == EDrawOf.e_Bank)
                {
                    // TrnLastYear is raised when the bank tournament's week is at or after the
                    // current week, with qualifying counted one week later.
                    if(Lp.Week >= m_Global.Week + (m_MenuDraw.pTrn.Qualif ? 1 : 0))
                        m_MenuDraw.pSection.SetValue("TrnLastYear", 1, CToo.m_Ini);
                }
                m_MenuDraw.pSection.SetValue("TrnName",  Lp.Name, CToo.m_Ini);
                m_MenuDraw.pSection.SetValue("Group",            0, CToo.m_Ini);
                m_MenuDraw.pSection.SetValue("CatType", (sbyte)Cat.TypeRank, CToo.m_Ini);
                m_MenuDraw.pSection.SetValue("CatName",  Cat.pName.GetText(false), CToo.m_Ini);

                // Adds scroll columns while early rounds hold more than half a page. After pass i,
                // NbScrollRound is at least i + 1. For example, with MaxSlot 32 and rounds of 128,
                // 64, 32 and 16 players, three passes raise it to 3 and the 16-player round stops
                // the loop. The loop also stops once only one column would remain.
                for(i = 0; i < m_MenuDraw.NbRound; i++)
                {
                    if(NbScrollRound >= NbPlayerRound - 1)
                        break;

                    r  = GetNbPlayerInRound(m_MenuDraw.pTrn, i);

                    if(r <= m_MenuDraw.MaxSlot * 0.5f)
                        break;

                    if(NbScrollRound < i + 1)
                        NbScrollRound++;
                }

                if(Cat.TypeNum == ECatType.e_Davis)
                {
                    if(m_MenuDraw.pTrn.Qualif)
                    {
                        // A qualifying Davis tie in round 0 is shown only from sub-draw 0.
                        // Otherwise the number is shifted and the whole method reruns with it.
                        if(Lp.DavisRound == 0 && m_MenuDraw.SubDraw != 0)
                        {
                            CInterpreter.CTreeLeafIni Leaf1 = Action.pCfg.GetParam(0).m_Tree as CInterpreter.CTreeLeafIni;
                            if(Leaf1 != null)
                            {
                                // The direction comes from the previous call. Coming from a main
                                // draw, or when the number went down, it steps back SubDraw
                                // places. Otherwise it skips forward past the rest of the group of
                                // 1 << (NbRound - 1) numbers, because the shift binds after the
                                // subtraction.
                                if(!m_MenuDrawPrevQualif || m_MenuDraw.TrnNum < m_MenuDrawPrevTrnNum)
                                {
                                    m_MenuDraw.TrnNum -= m_MenuDraw.SubDraw;
                                }
                                else
                                {
                                    CAssert.Check(m_MenuDraw.TrnNum > m_MenuDrawPrevTrnNum);
                                    int Matches = 1 << m_Davis[0].NbRound - 1;
                                    CAssert.Check(Matches > m_MenuDraw.SubDraw);
                                    m_MenuDraw.TrnNum += Matches - m_MenuDraw.SubDraw;
                                }

                                // The new number is written into parameter 0's leaf so that the
                                // recursive call reads it. The return skips the rest of this call,
                                // including the bookkeeping at the end, which the inner call
                                // performs.
                                Leaf1.m_Cfg.SetValue(m_MenuDraw.TrnNum);
                                GetDrawInfo(Action);
                                return;
                            }
                        }

                        // Gives the number of sub-draws in this Davis round: teams halved per
                        // round, and halved again before the last round. For example, 16 teams,
                        // DavisRound 0 and NbRound 4 give 8.
                        r = pDavis.NbTeam >> Lp.DavisRound;
                        if(Lp.DavisRound < pDavis.NbRound)
                            r >>= 1;

                        m_MenuDraw.pSection.SetValue("NbSubDraw", r, CToo.m_Ini);

                        if(Lp.DavisRound != 0)
                        {
                            r = GetDisplayRound(pDavis.NbRound - Lp.DavisRound + 1, m_MenuDraw.pTrn.Qualif, m_MenuDraw.c, Lp);
                            m_MenuDraw.pSection.SetValue("DavisRound", r, CToo.m_Ini);
                        }
                    }
                    else
                    {
                        // The shift count is NbRound - DavisRound - 1. For example, NbRound 4 and
                        // DavisRound 1 give 4 sub-draws. A SubDraw at or beyond that count
                        // triggers the same renumber-and-rerun jump as above.
                        int MatchShift = 1 << pDavis.NbRound - Lp.DavisRound - 1;
                        if(m_MenuDraw.SubDraw >= MatchShift)
                        {
                            CInterpreter.CTreeLeafIni Leaf1 = Action.pCfg.GetParam(0).m_Tree as CInterpreter.CTreeLeafIni;
                            if(Leaf1 != null)
                            {
                                if(m_MenuDrawPrevQualif || m_MenuDraw.TrnNum < m_MenuDrawPrevTrnNum)
                                {
                                    m_MenuDraw.TrnNum -= m_MenuDraw.SubDraw - MatchShift + 1;
                                }
                                else
                                {
                                    CAssert.Check(m_MenuDraw.TrnNum > m_MenuDrawPrevTrnNum);
                                    r = m_Davis[1].NbTeam >> Lp.DavisRound;
                                    if(Lp.DavisRound < m_Davis[1].NbRound)
                                        r >>= 1;

                                    CAssert.Check(r > m_MenuDraw.SubDraw);
                                    m_MenuDraw.TrnNum += r - m_MenuDraw.SubDraw;
                                }

                                Leaf1.m_Cfg.SetValue(m_MenuDraw.TrnNum);
                                GetDrawInfo(Action);
                                return;
                            }
                        }

                        r = GetDisplayRound(pDavis.NbRound - Lp.DavisRound, m_MenuDraw.pTrn.Qualif, m_MenuDraw.c, Lp);
                        m_MenuDraw.pSection.SetValue("DavisRound", r, CToo.m_Ini);
                        m_MenuDraw.pSection.SetValue("NbSubDraw", MatchShift, CToo.m_Ini);
                    }
                    

                    // A Davis sub-draw has fixed shapes: side 0 gets a 4-entry draw and side 1
                    // gets a 2-entry draw. bfRace is cancelled because the CpuMatch adjustment
                    // does not apply to these shapes.
                    if(m_MenuDraw.c == 0)
                    {
                        NbPlayerRound = 4;
                        m_MenuDraw.pSection.SetValue("Draw", 4, CToo.m_Ini);
                        bfRace = -1;
                    }
                    else
                    {
                        NbPlayerRound = 1;
                        m_MenuDraw.pSection.SetValue("Draw", 2, CToo.m_Ini);
                        bfRace = -1;
                    }

                    // Tallies match wins per team over both sides' tournaments for this sub-draw.
                    // The side not on screen is fetched separately, and in bank mode its number is
                    // offset by m_MaxTournament * 2.
                    m_TeamP[0] = m_TeamP[1] = 0;
                    for(int Z = 0;  Z < 2;  Z++)
                    {
                        int MaxTrnInRound = Z == 0 ? 4 : 1;
                        MatchPerSubDrawMax = Z == 0 ? 4 : 2;

                        STournamentWeek pFind;
                        if(Z != m_MenuDraw.c)
                        {
                            if(m_MenuDraw.Mode == EDrawOf.e_Bank)
                                pFind = GetTournament(m_MenuDraw.pTrn.BnkNum + m_MaxTournament * 2, Z, m_MenuDraw.Tour, m_MenuDraw.pTrn.Qualif, FirstRound, 0);
                            else
                                pFind = GetTournament(m_MenuDraw.TrnNum, Z, m_MenuDraw.Tour, m_MenuDraw.pTrn.Qualif, FirstRound, 0);
                        }
                        else
                            pFind = m_MenuDraw.pTrn;

                        for(r = 0;  r < MaxTrnInRound;  r++)
                        {
                            // The match index alternates between a pair, offset by this sub-draw's
                            // block, and the last two move into the second quarter of the draw.
                            // For example, side 0 with SubDraw 1 reads matches 2, 3, Draw/4 + 2
                            // and Draw/4 + 3.
                            int Index = r & 1;
                            Index += m_MenuDraw.SubDraw * (MatchPerSubDrawMax >> 1);
                            if(r >= 2)
                                Index += pFind.Draw / 4;

                            if(pFind.Match[Index].Winner != -1)
                                m_TeamP[pFind.Match[Index].Winner]++;
                        }
                    }


                    // This is reset to the displayed side's value because the round loop below
                    // uses it as the first column's size.
                    MatchPerSubDrawMax = m_MenuDraw.c == 0 ? 4 : 2;
                    m_MenuDraw.pSection.SetValue("Point0", m_TeamP[0], CToo.m_Ini);
                    m_MenuDraw.pSection.SetValue("Point1", m_TeamP[1], CToo.m_Ini);
                        
                    // Team names come from the sub-draw's first two slots. A missing player writes
                    // Team0 as -1 and stops, so Team1 is written only when both players exist.
                    for(int Z = 0;  Z < 2;  Z++)
                    {
                        int nP = m_MenuDraw.pTrn.GetPlayer(m_MenuDraw.SubDraw * MatchPerSubDrawMax + Z);
                        if(nP <= -1)
                        {
                            m_MenuDraw.pSection.SetValue("Team0", -1, CToo.m_Ini);
                            break;
                        }
                        
                        int Ctr = GetPlayerBnk(nP).Country;
                        m_MenuDraw.pSection.SetValue(Z == 0 ? "Team0" : "Team1", m_Country[Ctr].pName, CToo.m_Ini);
                    }

                    m_MenuDraw.LastRound = MatchPerSubDrawMax - 1;
                    m_MenuDraw.pSection.SetValue("Ground", GetIconGround(m_MenuDraw.pTrn.Ground[m_MenuDraw.SubDraw]), CToo.m_Ini);
                    m_MenuDraw.pSection.SetValue("Stadium",      m_MenuDraw.pTrn.Stadium[m_MenuDraw.SubDraw],         CToo.m_Ini);

                    m_MenuDraw.pSection.SetValue("SurfaceType",  (int)m_MenuDraw.pTrn.GetSurfaceTypeForSubDraw(m_MenuDraw.SubDraw), CToo.m_Ini);
                    m_MenuDraw.pSection.SetValue("SubDraw",      m_MenuDraw.SubDraw,                                  CToo.m_Ini);

                    // The week is wrapped into 1..52. For example, 53 becomes 1.
                    m_MenuDraw.pSection.SetValue("TrnWeek",     CMath.Modulo(Lp.Week - 1, 52) + 1,                    CToo.m_Ini);
                    m_MenuDraw.pSection.SetValue("TrnYear",      m_MenuDraw.pTrn.Year + m_Global.StartYear,           CToo.m_Ini);

                    // Davis draws clear the custom court background, while other tournaments
                    // export their own one below.
                    CToo.m_Ini.SetValue("WT_Intern", "CustomCourtBg", -1);
                }
                else
                {
                    m_MenuDraw.LastRound = m_MenuDraw.pTrn.NbRound;
                    m_MenuDraw.pSection.SetValue("Draw",              m_MenuDraw.pTrn.Draw,              CToo.m_Ini);
                    m_MenuDraw.pSection.SetValue("Ground",            GetIconGround(Lp.Ground),          CToo.m_Ini);

                    Lp.ExportCustomBackground();

                    m_MenuDraw.pSection.SetValue("Stadium",           Lp.GetStadium(0),                  CToo.m_Ini);
                    m_MenuDraw.pSection.SetValue("SurfaceType",       (int)Lp.GetSurfaceType(),       CToo.m_Ini);
                    m_MenuDraw.pSection.SetValue("Team0",             -1,                                CToo.m_Ini);

                    // A qualifying draw is dated one week before the main draw. When that lands on
                    // week 52, the year below is reduced by one.
                    int Week     = CMath.Modulo(Lp.Week - (m_MenuDraw.Qualif ? 1 : 0) - 1, 52) + 1;
                    m_MenuDraw.pSection.SetValue("TrnWeek",           Week,                              CToo.m_Ini);

                    int Year     = m_MenuDraw.pTrn.Year + m_Global.StartYear;
                    if(m_MenuDraw.Qualif && Week == 52)
                        Year--;

                    m_MenuDraw.pSection.SetValue("TrnYear", Year, CToo.m_Ini);

                    if(Cat.TypeNum == ECatType.e_Masters)
                    {
                        m_MenuDraw.NbGroupRound = m_MenuDraw.pTrn.Draw / 2 - 1;         // 1:8 = 3, 1:16 = 7

                        // When filling has moved past the current round and exactly one column
                        // lies beyond the group rounds, that column is dropped and the CpuMatch
                        // offset is cancelled.
                        if(m_MenuDraw.pTrn.RoundFilling != m_MenuDraw.pTrn.Round)
                        {
                            if(NbPlayerRound == m_MenuDraw.NbGroupRound + 1)
                            {
                                NbPlayerRound = m_MenuDraw.NbGroupRound;
                                bfRace        = -1;
                            }
                        }

                        // The group-stage columns are added after the knockout rounds, so
                        // LastRound and the scroll range cover both.
                        m_MenuDraw.LastRound += m_MenuDraw.NbGroupRound;
                        if(NbPlayerRound > m_MenuDraw.NbGroupRound)
                            NbScrollRound     = m_MenuDraw.NbGroupRound;                    // 1:16 --> 7 - scroll
                        else
                            NbScrollRound     = m_MenuDraw.NbGroupRound - 1;                // 1:8  --> 2 - scroll
                    }
                }
            }

            if(m_MenuDraw.pTrn.BnkNum == -1  ||  m_MenuDraw.pTrn.NbRound <= 0)
                bUndefinedCtr          = true;

            m_MenuDraw.NbTrnRound      = m_MenuDraw.pTrn.NbRound;
            m_MenuDraw.CatType         = Cat.TypeNum;
            bQualifAppear              = m_MenuDraw.pTrn.Qualif;
            m_MenuDraw.pSection.SetValue("Win", -1, CToo.m_Ini);
        }
        // These two values decide the jump direction of the Davis renumbering on the next call.
        // They are set after any early recursion return, by the innermost call.
        m_MenuDrawPrevQualif           = m_MenuDraw.pTrn.Qualif;
        m_MenuDrawPrevTrnNum           = m_MenuDraw.TrnNum;


        // An undefined draw clears the headline counts and returns before any RoundNN section is
        // written, so those sections keep their earlier contents.
        if(bUndefinedCtr)
        {
            m_MenuDraw.NbTrnRound      = 0;
            m_MenuDraw.pSection.SetValue("NbTotalRound", 0, CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("NbScrollRound", 0, CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("NbRound",       0, CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("NbPlayer",      0, CToo.m_Ini);
            m_MenuDraw.pSection.SetValue("NbDrawPage",   -1, CToo.m_Ini);
            return;
        }

        if(bFillTable)
        {
            CInterpreter.CTreeLeafIni Leaf4 = Action.pCfg.GetParam(3).m_Tree as CInterpreter.CTreeLeafIni;
            if(Leaf4 != null)
            {
                if(bfRace != -1)
                    NbPlayerRound -= bfRace;

                // For Masters, if there are more columns than group rounds, the view starts at the
                // knockout part. Otherwise it starts from the tournament's current round.
                if(m_MenuDraw.CatType == ECatType.e_Masters)
                {
                    if(NbPlayerRound > m_MenuDraw.NbGroupRound)
                        m_MenuDraw.FirstRound = m_MenuDraw.NbGroupRound;
                    else
                        m_MenuDraw.FirstRound = Mathf.Max(0, m_MenuDraw.NbTrnRound - m_MenuDraw.pTrn.Round - 1);
                }
                else
                    m_MenuDraw.FirstRound = Mathf.Max(0, NbPlayerRound - m_MenuDraw.NbRound);

                Leaf4.m_Cfg.SetValue((int)m_MenuDraw.FirstRound);
            }
        }


        m_MenuDraw.pSection.SetValue("NbTotalRound", m_MenuDraw.NbTrnRound, CToo.m_Ini);
        m_MenuDraw.pSection.SetValue("NbScrollRound", NbScrollRound, CToo.m_Ini);
        m_MenuDraw.pSection.SetValue("NbRound",       (int)(NbPlayerRound - m_MenuDraw.FirstRound), CToo.m_Ini);
        m_MenuDraw.pSection.SetValue("Loss",          -1, CToo.m_Ini);
        m_MenuDraw.pSection.SetValue("PartnerNum",    -1, CToo.m_Ini);

        Action.pCfg.GetParam(5).SetValue(bQualifAppear);


        // HalfFilled makes the loop alternate full and half columns for Davis and Masters group
        // views. A Davis view starting on an odd round begins with a half column.
        bool   HalfFilled = false;
        ReqSlot           = m_MenuDraw.FirstRound;

        if(m_MenuDraw.CatType == ECatType.e_Davis)
        {
            HalfFilled = (ReqSlot & 1) != 0;
            r          = MatchPerSubDrawMax;
        }
        else if(m_MenuDraw.CatType == ECatType.e_Masters  &&  ReqSlot < m_MenuDraw.NbGroupRound)
        {
            r = GetNbPlayerInRound(m_MenuDraw.pTrn, 0, false);
            m_MenuDraw.pSection.SetValue("Group", 1, CToo.m_Ini);
        }

        int CodeFoRacePoint = -1;
        int CodeEntryPoint = -1;

        // Writes one "RoundNN" section per visible column with its player count, Odd flag, Round
        // code and, for normal draws, point values.
        for(i = 0;  i < m_MenuDraw.NbRound;  i++)
        {
            string tSectionName = "Round" + i.ToString("D2");
            if(!HalfFilled)
            {
                if(m_MenuDraw.CatType == ECatType.e_Davis)
                {
                    HalfFilled = true;
                }
                else if(m_MenuDraw.CatType == ECatType.e_Masters  &&  ReqSlot < m_MenuDraw.NbGroupRound)
                {
                    HalfFilled = true;
                }
                else
                    r = GetNbPlayerInRound(m_MenuDraw.pTrn, ReqSlot, false);

                // r keeps its value across iterations, so a half column written next uses the
                // preceding full column's count.
                CToo.m_Ini.SetValue(tSectionName, "NbPlayer", r);
                
                // Only the first column sets the page count and the spread. ReqSlot advances only
                // in the non-Davis branch below, so Davis columns all pass this test.
                if(ReqSlot == m_MenuDraw.FirstRound)
                {
                    m_MenuDraw.pSection.SetValue("NbPlayer", r, CToo.m_Ini);
                    // Page count is rounded up. For example, 128 players with 32 slots give 4
                    // pages, and 20 players give 1.
                    m_MenuDraw.pSection.SetValue("NbDrawPage", (r + m_MenuDraw.MaxSlot - 1) / m_MenuDraw.MaxSlot, CToo.m_Ini);
                    m_MenuDraw.Decal = 0;

                    // A small first column is spread out: Decal counts doublings that still fit.
                    // For example, r 4 and MaxSlot 16 give j = 4, then 8, so Decal is 2.
                    // GetPlayerInRound then places entries every 4 rows.
                    if(r * 2 <= m_MenuDraw.MaxSlot  &&  r != 0)
                    {
                        CToo.m_Ini.SetValue(tSectionName, "Odd", 1);

                        for(int j = r;  j * 2 <= m_MenuDraw.MaxSlot;  j <<= 1)
                            m_MenuDraw.Decal++;
                    }
                    else
                        CToo.m_Ini.SetValue(tSectionName, "Odd", 0);
                }
                else
                {
                    CToo.m_Ini.SetValue(tSectionName, "Odd", 1);
                }

                int Round;
                if(m_MenuDraw.CatType == ECatType.e_Davis)
                {
                    // Davis columns get fixed codes: 9 for overall column 0, 8 for columns below
                    // r, and -1 for the rest.
                    Round = i + m_MenuDraw.FirstRound;
                    if(Round == 0)
                        Round = 9;
                    else if(Round < r)
                        Round = 8;
                    else
                        Round = -1;
                }
                else
                {
                    Round = GetDisplayRound(m_MenuDraw.NbTrnRound - ReqSlot, bQualifAppear, m_MenuDraw.c, Lp, m_MenuDraw.Mode == EDrawOf.e_Davis);

                    if(m_MenuDraw.CatType == ECatType.e_Masters)
                    {
                        // In a Masters view, knockout columns are hidden when the view starts in
                        // the group stage, and so is the last visible column while in the group
                        // stage.
                        if((m_MenuDraw.FirstRound < m_MenuDraw.NbGroupRound  &&  ReqSlot >= m_MenuDraw.NbGroupRound)  ||  (ReqSlot < m_MenuDraw.NbGroupRound  &&  i == m_MenuDraw.NbRound - 1))
                            Round = -1;
                    }

                    if(Round != -1  &&  m_MenuDraw.Mode != EDrawOf.e_Davis)
                    {
                        int Turn;
                        // Round 0 uses fixed index 7 into the point table. Later rounds index by
                        // rounds remaining to the end.
                        if(ReqSlot == 0)
                            Turn = 7;
                        else
                            Turn = m_MenuDraw.NbTrnRound - ReqSlot;

                        // The second index selects the table: 1 for race points and 0 for entry
                        // points. The values persist, so RoundPoint at the end gets those of the
                        // last column that set them.
                        CodeFoRacePoint = Cat.Point[(sbyte)Cat.Tour][1][bQualifAppear ? 1 : 0][Turn];
                        CodeEntryPoint  = Cat.Point[(sbyte)Cat.Tour][0][bQualifAppear ? 1 : 0][Turn];
                        CToo.m_Ini.SetValue(tSectionName, "EntryPoint", CodeEntryPoint);
                        CToo.m_Ini.SetValue(tSectionName, "RacePoint", CodeFoRacePoint);
                    }

                    ReqSlot++;
                }

                CToo.m_Ini.SetValue(tSectionName, "Round",      Round);
            }
            else
            {
                // A half column holds the winners of the preceding full column, and it is hidden
                // past LastRound. Clearing HalfFilled makes the next column full again.
                CToo.m_Ini.SetValue(tSectionName, "NbPlayer",   r >> 1);
                CToo.m_Ini.SetValue(tSectionName, "Odd", 1);
                CToo.m_Ini.SetValue(tSectionName, "Round",      i + m_MenuDraw.FirstRound > m_MenuDraw.LastRound ? -1 : 0);
                HalfFilled                = false;
                CToo.m_Ini.SetValue(tSectionName, "EntryPoint", -1);
            }
        }

        // Columns up to Round04 that were not used are marked -1.
        for(; i < 5; i++)
        {
            string tSectionName = "Round" + i.ToString("D2");
            CToo.m_Ini.SetValue(tSectionName, "Round", -1);
        }

        CToo.m_Ini.SetValue("RoundPoint", "Entry", CodeEntryPoint);
        CToo.m_Ini.SetValue("RoundPoint", "Race", CodeFoRacePoint);
    }

    /// <summary>
    /// Linear search for the player's position in the first-round slots. With UseNbMatch it scans
    /// NbMatch * 2 slots. Otherwise it scans the All-size count, which ignores the fixed Davis
    /// sub-draw sizes. It returns the first match found, or -1.
    /// </summary>
    internal int GetSlotIndex(STournamentWeek Trn, int NumP, bool UseNbMatch = false)
    {
        int Nb = UseNbMatch ? Trn.NbMatch * 2 : GetNbPlayerInRound(Trn, 0, true);
        for(int i = 0;  i < Nb;  i++)
        {
            if(Trn.GetPlayer(i) == NumP)
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Builds up to five sets as "A/B" or "A/B(TB)", separated by spaces, stopping at the first set
    /// whose first value is -1. The scores are swapped when the winner is 1, so the winner's games
    /// always come first. For example, a set stored as 6/4 with Winner 1 prints "4/6". A walkover
    /// replaces the whole string, while a retirement appends its text.
    /// </summary>
    internal string FormatScore(SMatch Match, bool HandleRetired = true)
    {
        string sProvider = string.Empty;
        for(int Z = 0; Z < 5; Z++)
        {
            int A = Match.Score[Z][0];
            int B = Match.Score[Z][1];
            int TB = Match.Score[Z][2];

            if(A == -1)
                break;

            if(Match.Winner != 0)
                CToo.Swap(ref A, ref B);

            if(Z != 0)
                sProvider += ' ';

            if(TB != -1)
                sProvider += string.Format("{0:D}/{1:D}({2:D})", A, B, TB);
            else
                sProvider += string.Format("{0:D}/{1:D}", A, B);
        }

        if(HandleRetired)
        {
            if(Match.Wo)
                sProvider = CMenuSys.GetText("DB_WO");
            else if(Match.Retired)
                sProvider += CMenuSys.GetText("DB_Retired");
        }

        return sProvider;
    }

    /// <summary>
    /// Returns the number of slots in a column. In Davis mode this comes from the Davis structure
    /// for the menu's qualifying flag, and Trn is ignored. Otherwise it comes from Trn's
    /// RoundToMatch, where each match gives two slots and the column after the last round holds one
    /// slot per final match. For example, with RoundToMatch {0, 4, 6, 7} and NbRound 3, rounds 0 to
    /// 3 give 8, 4, 2 and 1. Rounds past NbRound give 0.
    /// </summary>
    internal int GetNbPlayerInRound(STournamentWeek Trn, int Round, bool All = false)
    {
        if(m_MenuDraw.Mode == EDrawOf.e_Davis)
        {
            SDavisCup pDavis    = m_Davis[m_MenuDraw.Qualif ? 1 : 0];
            if(Round == pDavis.NbRound)
                return pDavis.RoundToMatch[Round] - pDavis.RoundToMatch[Round - 1];
            else if(Round < pDavis.NbRound)
                return (pDavis.RoundToMatch[Round + 1] - pDavis.RoundToMatch[Round]) * 2;
            else
                return 0;
        }
        else
        {
            SCategory Cat = m_Category[m_TourBnk[Trn.BnkNum].Category];
            // Davis-category sub-draws use fixed sizes unless All is set: even columns hold the
            // full count and odd columns half. For example, side 0 gives 4, 2, 4, 2 and then 0.
            if(Cat.TypeNum == ECatType.e_Davis  &&  !All)
            {
                int MatchPerSubDrawMax = m_MenuDraw.c == 0 ? 4 : 2;
                if(Round >= MatchPerSubDrawMax)
                    return 0;    
                else if((Round & 1) != 0)
                    return MatchPerSubDrawMax >> 1;
                else
                    return MatchPerSubDrawMax;
            }
            else
            {
                if(Round == Trn.NbRound)
                    return Trn.RoundToMatch[Round] - Trn.RoundToMatch[Round - 1];
                else if(Round < Trn.NbRound)
                    return (Trn.RoundToMatch[Round + 1] - Trn.RoundToMatch[Round]) * 2;
                else
                    return 0;
            }
        }
    }

    /// <summary>
    /// This overload discards the bronze flag.
    /// </summary>
    internal int GetPlayerInRound(STournamentWeek Trn, int Round, int FirstRound, ref int NumSlot, int Scroll)
    {
        return GetPlayerInRound(Trn, Round, FirstRound, ref NumSlot, Scroll, out bool Bronze);
    }

    /// <summary>
    /// Maps row NumSlot of visible column Round to a player number, returning -6 for rows that show
    /// no entry. On return, NumSlot holds the index of the match in the previous round that fed
    /// this row, or -1 in the first column. Rows use spacing 2^(Round + Decal), centred: with Round
    /// + Decal = 2 the mask is 3 and entries sit at rows 1, 5, 9 and so on. Scroll is added before
    /// the shift, so it is counted in rows of the first column.
    /// </summary>
    internal int GetPlayerInRound(STournamentWeek Trn, int Round, int FirstRound, ref int NumSlot, int Scroll, out bool pBronze)
    {
        int Nb = GetNbPlayerInRound(Trn, Round + FirstRound, false);
        pBronze = false;

        if(m_MenuDraw.Mode == EDrawOf.e_Davis)
        {
            SDavisCup pDavis  = m_Davis[m_MenuDraw.Qualif ? 1 : 0];
            int ScrollDavis   = (1 << Round + m_MenuDraw.Decal) - 1;

            NumSlot           = NumSlot - ScrollDavis / 2;
            if((NumSlot & ScrollDavis) != 0)
                return -6;

            NumSlot          += Scroll;
            NumSlot         >>= Round + m_MenuDraw.Decal;



            if(NumSlot >= Nb)
                return -6;
            
            // Each match owns two consecutive slot ids, so halving gives the match and the low bit
            // chooses the side.
            int MatchId  = pDavis.RoundToMatch[Round + FirstRound] * 2 + NumSlot;
            short[] pPair     = pDavis.Match[MatchId >> 1].Player;
            if(m_MenuDraw.Qualif)
            {
                // In a qualifying Davis draw, a pair containing -2 is hidden when both entries are
                // -2. It is also hidden when the other entry is below 1 << (m_Davis[0].NbRound -
                // 1).
                if(pPair[0] == -2  ||  pPair[1] == -2)
                {
                    if(pPair[0] == -2  &&  pPair[1] == -2)
                        return -6;
                    else
                    {
                        int NbTeamPerDavisDraw = pPair[0] == -2 ? pPair[1] : pPair[0];
                        int NbMatch            = 1 << m_Davis[0].NbRound - 1;
                        if(NbTeamPerDavisDraw < NbMatch)
                            return -6;
                    }
                }
            }

            MatchId  &= 1;
            int p    = pPair[MatchId];

            if(Round != 0)
                NumSlot += pDavis.RoundToMatch[Round + FirstRound - 1];
            else
                NumSlot  = -1;

            return p;
        }
        else
        {
            SCategory Cat      = m_Category[m_TourBnk[Trn.BnkNum].Category];
            if(Cat.TypeNum == ECatType.e_Davis)
            {
                // Precedence makes the parity ((Round + FirstRound) & 1) the shift, so even
                // columns are spaced by 2^Decal and odd columns by twice that.
                int ScrollDavis    = (1 << (Round + FirstRound & 1) + m_MenuDraw.Decal) - 1;

                NumSlot           = NumSlot - ScrollDavis / 2;
                if((NumSlot & ScrollDavis) != 0)
                    return -6;

                NumSlot          += Scroll;
                NumSlot         >>= (Round + FirstRound & 1) + m_MenuDraw.Decal;



                if(NumSlot >= Nb)
                    return -6;
                
                // From the third overall column on, the slot moves into the second half of the
                // draw: Draw/2 for even columns and Draw/4 for odd ones. It is then offset by the
                // sub-draw's block of Nb slots.
                if((Round + FirstRound) >= 2)
                    NumSlot += Trn.Draw / 2 >> (Round + FirstRound & 1);

                NumSlot       += m_MenuDraw.SubDraw * Nb;
                int p          = Trn.GetPlayer(Trn.RoundToMatch[Round + FirstRound & 1] * 2 + NumSlot);

                if(Round != 0 && (Round + FirstRound & 1) != 0)
                    NumSlot += Trn.RoundToMatch[(Round + FirstRound & 1) - 1];
                else
                    NumSlot  = -1;

                return p;
            }
            else if(Cat.TypeNum == ECatType.e_Masters  &&  FirstRound < m_MenuDraw.NbGroupRound)
            {
                // The group view uses two columns per group round, with players in even columns
                // and match winners in odd ones. Columns beyond the group rounds, and an even
                // column in the last visible position, show nothing.
                if(Round + FirstRound * 2 >= m_MenuDraw.NbGroupRound * 2)
                    return -6;

                int k            = Round & 1;
                if(Round == m_MenuDraw.NbRound - 1  &&  k == 0)
                    return -6;

                int ScrollDavis  = (1 << k + m_MenuDraw.Decal) - 1;

                NumSlot          = NumSlot - ScrollDavis / 2;
                if((NumSlot & ScrollDavis) != 0)
                    return -6;

                NumSlot         += Scroll;
                NumSlot        >>= k + m_MenuDraw.Decal;

                // This converts the visible column back into the group round it belongs to. For
                // example, FirstRound 1 and Round 3 give (3 + 2) >> 1 = 2.
                Round            = Round + FirstRound * 2 >> 1;

                Nb               = GetNbPlayerInRound(Trn, Round, false) >> k;

                if(NumSlot >= Nb)
                    return -6;


                int p;
                if(k != 0)      // If Odd number of round
                {
                    SMatch Ma    = Trn.Match[Trn.RoundToMatch[Round] + NumSlot];
                    // An odd column shows the match winner, or -1 while the match is undecided,
                    // and reports that match's index through NumSlot.
                    p            = Ma.Winner != -1 ? Ma.Player[(int)Ma.Winner] : -1;
                    NumSlot     += Trn.RoundToMatch[Round];
                }
                else
                {
                    p            = Trn.GetPlayer(Trn.RoundToMatch[Round] * 2 + NumSlot);
                    NumSlot      = -1;
                }
            
                return p;
            }
            else
            {
                int p;
                int ScrollDavis = (1 << Round + m_MenuDraw.Decal) - 1;
                int Norm       = NumSlot - ScrollDavis;

                // An Olympic main draw also shows one extra entry in the column of the last round
                // played, within the first four columns. This check runs before the normal one and
                // catches the row exactly one mask below the column's first aligned row, a row the
                // normal mapping would reject. For example, with mask 3 and Scroll 0, entries are
                // at rows 1 and 5, and this check matches row 3.
                if(Cat.TypeNum == ECatType.e_Olympics  &&  !Trn.Qualif  &&  Round + FirstRound == Trn.NbRound - 1  &&  (Norm & ScrollDavis) == 0  &&
                    (Norm + Scroll) >> Round + m_MenuDraw.Decal == 0  &&  Round < 4)
                {
                    pBronze = true;
                    NumSlot = Trn.RoundToMatch[Trn.NbRound - 1] + 1;
                    // The entry is the second slot of the block at RoundToMatch[NbRound], and
                    // NumSlot is set to the second match of the last round.
                    return Trn.GetPlayer(Trn.RoundToMatch[Trn.NbRound] * 2 + 1);
                }
                else
                {
                    NumSlot           = NumSlot - ScrollDavis / 2;
                    if((NumSlot & ScrollDavis) != 0)
                        return -6;

                    NumSlot          += Scroll;
                    NumSlot         >>= Round + m_MenuDraw.Decal;



                    if(NumSlot >= Nb)
                        return -6;
            
                    p                 = Trn.GetPlayer(Trn.RoundToMatch[Round + FirstRound] * 2 + NumSlot);
                
                    if(Round != 0)
                        NumSlot      += Trn.RoundToMatch[Round + FirstRound - 1];
                    else
                        NumSlot       = -1;
                }

                return p;
            }
        }
    }
}
