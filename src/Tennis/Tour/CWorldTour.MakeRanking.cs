/*
 * Builds the tour rankings and sets up players' skills and careers. MakeRanking runs one pass per
 * tour, competition and ranking kind. Each pass totals every active player's career points and
 * writes each player number into a slot through SetBaseSort. It then sorts the slots with
 * BubbleSortRank and writes final positions, ties and movement back to the player records and
 * career weeks. SetBaseSkill, AdaptSpecialSkills and FixDoublesSpecialistSkills generate or
 * rebalance skill arrays, and EvolveBase runs the yearly retire, regenerate and new-junior cycle.
 * GetTourBnk records the last tournament entry it returned so that GetInfo can report it.
 */
using System;
using UnityEngine;

internal partial class CWorldTour
{
    /// <summary>
    /// Recomputes every ranking table. UpdateDeltaPos controls whether positions move, and e_No
    /// also scans one week less for the running ranking. The per-player loop gives each player a
    /// provisional slot q. Junior passes skip non-junior players, so they get no slot. The sort and
    /// the tie and delta handling then replace the provisional positions.
    /// </summary>
    internal void MakeRanking(EUpdateDeltaPos UpdateDeltaPos = EUpdateDeltaPos.e_Yes)
    {
        if (m_DynamicOutfit[m_Wind])
            LoadPlayerIni(null, EPlayerIniLoad.e_PIL_Outfit, false); // depends on country's region
        CArray.Fill(m_LastWeekSorted, (short)-1);
        int c, i, r,q,a,b,iNbBestTrn,iNbActiveBestTrn,iBest;
        CPlayerBnk pb;
        SCareer career;
        SPlayerTour pt,ptBestLast;
        STournamentBnk tb;
        // The pass with nSingleDouble 1 runs first. Only the pass with nSingleDouble 0 updates
        // BestRank, and only that pass skips the assertion on the remaining best-of count.
        for (int nSingleDouble = 1; nSingleDouble >= 0; nSingleDouble--)
        {   ETour t = (ETour)nSingleDouble;
            // Each tour pass marks counted career weeks with its own flag and honours its own
            // forced flag, so junior and main-tour selections do not overwrite each other.
            byte nFlag = (byte)(t==ETour.e_Tour_Junior ? SCareer.EFlag.e_JuniorCountedEntry : SCareer.EFlag.e_CountedEntry);
            SCareer.EFlag nForcedFlag = t==ETour.e_Tour_Junior ? SCareer.EFlag.e_JuniorForced : SCareer.EFlag.e_Forced;

            // nCom picks the S or D ini keys and the competition slot. nRank 0 scans all 52 career
            // weeks, and nRank 1 scans only the weeks played so far this year.
            for (int nCom=0; nCom<2; nCom++)
            {   for (int nRank=0; nRank<2; nRank++)
                {
                    iNbActiveBestTrn = 0;
                    if (nRank==1)
                    {   for (a=0; a<m_NbTournament; a++)
                        {   tb = m_TourBnk[a];
                            SCategory cat = m_Category[tb.Category];
                            if (cat.Tour==t) if (tb.Draw[nCom]!=0) if (tb.Week+tb.NbWeek[0]>m_Global.Week+1)
                                if (cat.ForcedRank)
                                    if (cat.TypeNum!=ECatType.e_Masters) if (tb.IsActive(m_Global.RealYear)) iNbActiveBestTrn++;
                        }
                        if (!m_WTA) if (iNbActiveBestTrn>0) iNbActiveBestTrn--; 
                    }

                    // This combination is handled by MakeTeamRaceRanking instead of the per-player
                    // scan.
                    if (nCom==1 && nRank==1)
                        MakeTeamRaceRanking(t,UpdateDeltaPos,iNbActiveBestTrn,false);
                    else
                    {
                        q = 0;
                        // Example: at week 10 the running ranking scans r = 11 weeks, or 10 with
                        // e_No. A value above 52 wraps to 0, which skips the scan.
                        r = nRank==0 ? 52 : m_Global.Week+1;
                        if (nRank==1)
                        {	if (UpdateDeltaPos==EUpdateDeltaPos.e_No)
                                r--;
                            else if (r>52) r = 0;
                        }

                        for (a=0; a<m_NbPlayerActive; a++)
                        {
                            // Read anew for each player because the loops below decrement it per
                            // player. It defaults to 16 when the key is missing.
                            iNbBestTrn = CToo.m_Ini.GetInt(m_RankingEntry[m_Wind],t==ETour.e_Tour_Junior
                                                                   ? (nCom==0?"NbBestTrnJuniorS":"NbBestTrnJuniorD")
                                                                   : (nCom==0?"NbBestTrnS":"NbBestTrnD"), 16);
                            i = m_pActivePlayer[a];
                            CAssert.Check(i!=-1);
                            pb = GetPlayerBnk(i);
                            pt = GetPlayerTour(i);
                            SRank rank = pt.Compet[nCom].Rank[(int)t][nRank];

                            // In a junior pass, players not flagged Junior get position -1 in the
                            // current career set and, if archived, in the archived set. They take
                            // no slot q.
                            if (t==ETour.e_Tour_Junior && !pb.Junior)
                            {	for (b=0; b<(pt.Compet[nCom].CareerArchived? 2 : 1); b++)
                                {   career = pb.Career[nCom][b];
                                    career.Pos[(int)t][nRank] = -1;
                                }
                                rank.Pos = -1;
                                continue;
                            }

                            SCareer[] c2 = pb.Career[nCom];
                            SRank rank2 = rank;
                            rank.TotalPoint = rank2.NbPlayedTournament = 0;
                            int iWorstInt = -1, sWorstInt = 9999999;
                            int iIntCount = 0;
                            // First scan: it clears this pass's counted flag on every week, then
                            // counts forced-category results in full and tallies played
                            // tournaments.
                            for (c=0;c<r;c++)
                            {   bool bCount = true;
                                int nTb = c2[c].TournamentBnk;
                                c2[c].Clear((SCareer.EFlag)nFlag,(ERank)nRank);
                                // Weeks flagged Final with LostRound 0 add nothing here or in the
                                // best-of selection.
                                if (c2[c].Is(SCareer.EFlag.e_Final) && c2[c].LostRound==0) bCount = false;
                                // For the running ranking, the last scanned week counts only if it
                                // is already flagged Final. Breaking leaves c there, so the
                                // clearing loop at 117 starts from that week.
                                if (nRank==1 && c==r-1 && !c2[c].Is(SCareer.EFlag.e_Final))
                                    break;

                                if (nTb!=-1 && bCount)
                                {   SCategory cat = m_Category[m_TourBnk[nTb].Category];
                                    if (cat.Tour!=t) continue;
                                    int iPoint = -1;
                                    if (c2[c].LostRound!=11 && cat.TypeNum!=ECatType.e_Davis)
                                        rank2.NbPlayedTournament++;
                                    if (cat.TypeRank==ETypeRank.e_MasterSeries) iIntCount++;
                                    // Forced categories always count, with points plus qualifying
                                    // points, and use a best-of slot unless they are ATP Masters.
                                    // A week that only carries the forced flag uses a slot and
                                    // scores 0.
                                    if (cat.ForcedRank && !c2[c].Is(SCareer.EFlag.e_Final))
                                    {   CAssert.Check(c2[c].Points[(int)t][nRank] >= 0);
                                        iPoint = c2[c].Points[(int)t][nRank] + c2[c].QualifPoints[(int)t][nRank];
                                        rank2.TotalPoint += (ushort)iPoint;
                                        c2[c].Set((SCareer.EFlag)nFlag,(ERank)nRank);
                                        if (cat.TypeNum!=ECatType.e_Masters || m_WTA)
                                            iNbBestTrn--;
                                    }
                                    else if (c2[c].Is(nForcedFlag))
                                    {   iNbBestTrn--; iPoint = 0;
                                    }

                                    // On the ATP side this tracks the lowest-scoring MasterSeries
                                    // entry counted in this scan, for the cap below.
                                    if (!m_WTA) if (iPoint>=0) if (cat.TypeRank==ETypeRank.e_MasterSeries)
                                        if (iWorstInt==-1 || iPoint<sWorstInt)
                                        {   iWorstInt = c;
                                            sWorstInt = iPoint;
                                        }
                                }
                                else if (c2[c].Is(nForcedFlag))
                                    iNbBestTrn--;
                            }

                            // With more than 8 MasterSeries entries, the worst one is uncounted.
                            // Example: nine entries, the worst worth 10 points: the total drops by
                            // 10 and one best-of slot returns.
                            if (!m_WTA) if (iIntCount>8) if (iWorstInt!=-1)
                            {   c2[iWorstInt].Clear((SCareer.EFlag)nFlag,(ERank)nRank);
                                rank2.TotalPoint-=(ushort)sWorstInt;
                                iNbBestTrn++;
                            }

                            // Clears the counted flag on the remaining weeks up to 52, so no week
                            // beyond the scanned range keeps a flag from an earlier run.
                            for (;c<52;c++)
                                c2[c].Clear((SCareer.EFlag)nFlag,(ERank)nRank);

                            rank2.PointBestOther = 0;
                            iNbBestTrn -= iNbActiveBestTrn;
                            CAssert.Check(nSingleDouble!=0 || iNbBestTrn>=(m_WTA ? 2 : 5));

                            c=0;
                            int iNbInt = 0;
                            bool bPoorRank;
                            // bPoorRank is true when the player's earlier position is under the
                            // threshold. ATP reads it from the career week min(51, Week-1 plus 1
                            // when updating): at week 5 that is c2[5], or c2[4] with e_No.
                            if (m_WTA)
                            {   if (UpdateDeltaPos==EUpdateDeltaPos.e_No && m_Global.Week!=0)
                                     bPoorRank = c2[1].Pos[(int)t][0]<10;
                                else bPoorRank = rank.Pos<10;
                            }
                            else
                            {   if (m_Global.Week==0)
                                    bPoorRank = rank.Pos<es_ATP_FallingAge;
                                else bPoorRank = c2[Math.Min(51,m_Global.Week-1+(UpdateDeltaPos!=EUpdateDeltaPos.e_No ? 1 : 0))].Pos[(int)t][0]<es_ATP_FallingAge;
                            }
                            // Greedy best-of selection: each round takes the highest-scoring
                            // positive week not yet counted. Example: with uncounted weeks worth
                            // 250, 180 and 90 and two slots, it adds 250 then 180, so
                            // PointBestOther becomes 430.
                            for (;c<iNbBestTrn;c++)
                            {   iBest = -1;
                                sWorstInt = -1;
                                for (i=0; i<r; i++)
                                {   if (c2[i].Is(SCareer.EFlag.e_Final) && c2[i].LostRound==0)
                                        continue;
                                    if (nRank==1 && i==r-1 && !c2[i].Is(SCareer.EFlag.e_Final))
                                        break;
                                    iWorstInt = c2[i].Points[(int)t][nRank] + c2[i].QualifPoints[(int)t][nRank];
                                    CAssert.Check(iWorstInt>=0);
                                    if (iWorstInt<=0) continue;
                                    CAssert.Check(c2[i].TournamentBnk>=0);

                                    CWorldTour.SCategory cat = m_Category[m_TourBnk[c2[i].TournamentBnk].Category];
                                    // On the WTA side, when bPoorRank holds, the first two picks
                                    // may only be non-forced MasterSeries results.
                                    if (m_WTA) if (bPoorRank)
                                    {   if ((cat.ForcedRank || cat.TypeRank!=ETypeRank.e_MasterSeries) && c<2) continue;
                                    }

                                    // Already-counted weeks are excluded, so each week is picked
                                    // at most once. sWorstInt holds the best value found in this
                                    // round.
                                    if (!c2[i].Is((SCareer.EFlag)nFlag,(ERank)nRank) && iWorstInt>sWorstInt)
                                    {   sWorstInt = iWorstInt;
                                        iBest = i;
                                    }
                                }

                                // A round with no candidate still uses up its slot. With the WTA
                                // filter above, later rounds (c≥2) may then accept weeks that were
                                // refused before.
                                if (iBest==-1) continue;
                                if (sWorstInt==0) break;

                                c2[iBest].Set((SCareer.EFlag)nFlag,(ERank)nRank);
                                rank.TotalPoint+=(ushort)sWorstInt;
                                rank.PointBestOther+=(ushort)sWorstInt;
                                
                                SCategory cat2 = m_Category[m_TourBnk[c2[iBest].TournamentBnk].Category];
                                if (m_WTA)
                                {   if (!cat2.ForcedRank && cat2.TypeRank==ETypeRank.e_MasterSeries)
                                        iNbInt++;
                                }
                                else if (!cat2.ForcedRank && cat2.TypeRank==ETypeRank.e_IntSeriesGold)
                                    iNbInt++;
                            }

                            // computing rank
                            if (UpdateDeltaPos!=EUpdateDeltaPos.e_No)
                                rank.DeltaPos = rank.Pos;
                            // The old position is kept in DeltaPos before the temporary position q
                            // replaces it.
                            rank.Pos = (short)q;

                            SetBaseSort(t,q,nCom,nRank,m_pActivePlayer[a]);
                            q++;
                        }

                        // Slots beyond the players filled above are set to -1 before sorting.
                        for (a=q; a<m_NbPlayerActive; a++)
                            SetBaseSort(t,a,nCom,nRank,-1);
                        BubbleSortRank(t,nCom,nRank);

                        int iNbActivePlayerCurrRank = GetNbActivePlayer(t);
                        // Walks the sorted order. The index becomes both Index and Pos, unless the
                        // tie rule below shares the previous position.
                        for (a=0; a<iNbActivePlayerCurrRank; a++)
                        {   int d = m_SortedPlayer[0][a].r2p[(int)t][nCom][nRank];
                            CAssert.Check((uint)d < m_NbPlayerTotal);
                            pt = GetPlayerTour(d);
                            SRank rank = pt.Compet[nCom].Rank[(int)t][nRank];
                            rank.Pos = rank.Index = (short)a;

                            if (a!=0)
                            {   ptBestLast = GetPlayerTour(m_SortedPlayer[0][a-1].r2p[(int)t][nCom][nRank]);
                                
                                // A tie needs equal total, best-other points and played count.
                                // Example: totals 500/500, best-other 300/300, played 12/12 put
                                // both at the upper position. In the running ranking, players on
                                // zero points never share.
                                if (rank.TotalPoint==ptBestLast.Compet[nCom].Rank[(int)t][nRank].TotalPoint &&
                                    rank.PointBestOther==ptBestLast.Compet[nCom].Rank[(int)t][nRank].PointBestOther &&
                                    rank.NbPlayedTournament==ptBestLast.Compet[nCom].Rank[(int)t][nRank].NbPlayedTournament)
                                    if (nRank!=1 || rank.TotalPoint>0)
                                        rank.Pos = ptBestLast.Compet[nCom].Rank[(int)t][nRank].Pos;
                            }

                            // DeltaPos becomes old position minus new. Moving from 12 to 9 gives
                            // +3, and a previously unranked (-1) player gets 0.
                            if (UpdateDeltaPos!=EUpdateDeltaPos.e_No)
                            {   if (UpdateDeltaPos==EUpdateDeltaPos.e_SetTo0)
                                    rank.DeltaPos = 0;
                                else if (rank.DeltaPos==-1)
                                    rank.DeltaPos = 0;
                                else rank.DeltaPos-= rank.Pos;
                            }

                            pb = GetPlayerBnk(pt.TourNum);
                            // Mirrors the final position into the career entry, and into the
                            // archived one when it is flagged. A zero total in the running ranking
                            // is stored as -1.
                            for (b=0; b<(pt.Compet[nCom].CareerArchived? 2 : 1); b++)
                            {   career = pb.Career[nCom][b];
                                if (nRank==1 && rank.TotalPoint==0)
                                    career.Pos[(int)t][nRank] = -1;
                                else
                                    career.Pos[(int)t][nRank] = rank.Pos;
                            }

                            // Keeps the smallest position ever seen, or takes the current one when
                            // no best rank is stored yet.
                            if (nRank==0) if (nSingleDouble==0) if (pt.BestRank[nCom]!=-1) // update best rank
                                pt.BestRank[nCom] = (short)Math.Min(pt.BestRank[nCom],rank.Pos);
                                else pt.BestRank[nCom] = rank.Pos;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sorts one ranking table in place with Array.Sort, so players with equal keys may change
    /// order. The team-race table (c and r both 1) counts leading entries up to the first -1, with
    /// at most es_MaxTeamRace of them. Other tables use GetNbActivePlayer.
    /// </summary>
    internal void BubbleSortRank(ETour Tour, int c, int r, System.Collections.IComparer MyComparer = null)
    {   int iNbActivePlayer;
        if (c==1 && r==1)
        {   int i;
            for (i=0; i<es_MaxTeamRace; i++)
            {   int iTeam = m_SortedPlayer[0][i].r2p[(int)Tour][1][1];
                if (iTeam==-1) break;
                CAssert.Check(m_TeamRace[(int)Tour][iTeam].p0!=-1);
            }
            iNbActivePlayer = i;
        }
        else iNbActivePlayer = GetNbActivePlayer(Tour);

        // These fields are set ahead of the sort call. The default comparer is m_RankComparer
        // unless one is passed.
        g_SortTour = Tour;
        g_SortC = c; g_SortR = r;
        System.Collections.IComparer MyComparer2 = MyComparer ?? m_RankComparer;

        for (int i=0; i<iNbActivePlayer; i++)
            m_SortingPlayer[i] = m_SortedPlayer[0][i].r2p[(int)Tour][c][r];
        // Copies the player numbers out, sorts only the first iNbActivePlayer of them, and writes
        // them back into sorted table 0.
        System.Array.Sort(m_SortingPlayer, 0, iNbActivePlayer, MyComparer2);
        for (int i=0; i<iNbActivePlayer; i++)
            m_SortedPlayer[0][i].r2p[(int)Tour][c][r] = m_SortingPlayer[i];
    }

    /// <summary>
    /// Stores TourNum in slot Index of sorted table 0 and copies it into tables 1 to 7 at the same
    /// slot and key.
    /// </summary>
    internal void SetBaseSort(ETour Tour, int Index, int c, int r, int TourNum)
    {   m_SortedPlayer[0][Index].r2p[(int)Tour][c][r] = TourNum;
        for (int i=1; i<8; i++)
            m_SortedPlayer[i][Index].r2p[(int)Tour][c][r] = m_SortedPlayer[0][Index].r2p[(int)Tour][c][r];
    }

    /// <summary>
    /// Builds a diagnostic text with the game date and the last entry returned by GetTourBnk, or -1
    /// when GetTourBnk has not stored one.
    /// </summary>
    internal string GetInfo() { return " ; Year = "+m_Global.RealYear+"; Week = "+m_Global.Week+" ; DayOfWeek = "+m_Global.DayOfWeek+" ; LastTrnBnk = "+
        "Ini."+(m_LastTrnBnk!=null ? m_LastTrnBnk.IniIndex : -1)+"/"+m_LastTrnBnkIndex+"-"+m_LastTrnBnk+"/"+(m_WTA ? "WTA" : "ATP")+" (may not be the crashing one)";
    }

    /// <summary>
    /// Records the index and entry before returning them, which GetInfo reports.
    /// </summary>
    internal STournamentBnk GetTourBnk(int Index) {
        m_LastTrnBnkIndex = Index;
        m_LastTrnBnk = m_TourBnk[Index];
        return m_LastTrnBnk;
    }

    /// <summary>
    /// For a player flagged WasHuman, blends all 42 skills toward the first matching m_WasHuman
    /// record, with weight NbWeek/52.
    /// </summary>
    internal void CheckWasHuman(int TourNum)
    {
        SPlayerTour pt = GetPlayerTour(TourNum);
        if (!pt.WasHuman) return;
        for (int i=0; i<16; i++)
            if (m_WasHuman[i].TourNum==TourNum)
            {
                // Example: NbWeek 13 gives f = 0.25, so a skill of 60 with a stored 80 becomes
                // 60×0.75 + 80×0.25 = 65.
                float f = (float)m_WasHuman[i].NbWeek/52;
                CPlayerBnk pb = GetPlayerBnk(TourNum);
                for (int t=0; t<42; t++)
                    pb.Skill[t] = pb.Skill[t]*(1-f)+m_WasHuman[i].Skill[t]*f;
                break;
            }
    }

    /// <summary>
    /// Counts players of one country among all players, or among active ones when Active is set.
    /// Human players are left out unless BnkEd is set.
    /// </summary>
    internal int NbPlayerFromCountry(int Country, bool BnkEd, bool Active = false)
    {
        int nResult = 0;
        for (int i=0, iMax=Active ? m_NbPlayerActive : m_NbPlayerTotal; i<iMax; i++)
        {    int j = Active ? m_pActivePlayer[i] : i;
             if (!BnkEd && IsHuman(j)) continue;
             if (GetPlayerBnk(j).Country == Country) nResult++;
        }
        return nResult;
    }

    /// <summary>
    /// For weeks 1 to 52 of a human's planning: with no new partner, doubles entries are dropped.
    /// With a partner, the partner's doubles choice and tournament are copied. A week left with
    /// neither singles nor doubles gets tournament -1.
    /// </summary>
    internal void RemovePlannedDoubleTournament(int PlayerNum, int NewPartner = -1)
    {
        SPlayerTour pt = GetPlayerTour(PlayerNum);
        CCoach.SHumanExtra.SPlanning[] Pln = GetHumanExtra(pt).Planning;
        CCoach.SHumanExtra.SPlanning[] PlnNew = null;
        if (NewPartner!=-1)
        {   SPlayerTour New = GetPlayerTour(NewPartner);
            CAssert.Check(IsHuman(NewPartner));
            PlnNew = m_Coach[New.CoachNum].m_Player[New.HumanNum].Planning;
        }

        for (int i=1; i<=52; i++)
            if (Pln[i].Tournament!=-1 || PlnNew!=null)
            {   if (PlnNew!=null)
                {   Pln[i].Double = PlnNew[i].Double;
                    // Switching to the partner's different tournament drops the singles entry at
                    // the old one.
                    if (PlnNew[i].Tournament!=-1 && Pln[i].Double)
                    {   if (Pln[i].Tournament!=PlnNew[i].Tournament) Pln[i].Single = false;
                        Pln[i].Tournament = PlnNew[i].Tournament;
                    }
                }
                else Pln[i].Double = false;
                if (!Pln[i].Single && !Pln[i].Double)
                    Pln[i].Tournament = -1;
            }
    }

    /// <summary>
    /// A computer player returns 0 when incapacitated and -1 otherwise. A human returns -1 when not
    /// injured, or when the injury is only bearable and OnlyForIncapacity is set. In those cases it
    /// returns 1 if the player is injured and forfeiting.
    /// </summary>
    internal int GetNbRecoveringDay(int TourNum, bool OnlyForIncapacity = true, bool FullRecovery = true)
    {   SPlayerTour pt = GetPlayerTour(TourNum);
        if (!pt.Human)
            return pt.Incapacitated ? 0 : -1;
        
        CCoach.SHumanExtra hp = GetHumanExtra(pt);
        if (!hp.IsInjured() || (OnlyForIncapacity && hp.InjuryGravity==EInjuryGravity.e_IG_Bearable))
        {
            if (hp.IsInjured() && hp.Forfeit==EForfait.e_FF_Forfeit) return 1;
            return -1;
        }

        float f = FullRecovery ? 1 : 0.333f;
        // Days left = ceil(start × f) − floor(recovered). Example: start 9, level 6 gives 9 − 3 =
        // 6 for full recovery, and ceil(2.997) − 3 = 0 with f 0.333.
        int Result = Mathf.CeilToInt(hp.InjuryLevelStart*f);
        Result -= Mathf.FloorToInt(hp.InjuryLevelStart-hp.InjuryLevel);
        return Result;
    }

    /// <summary>
    /// New players get each skill drawn around the style defaults. Existing players have their
    /// normalized skills rescaled around an average. Both paths then go through AdaptSpecialSkills,
    /// which overwrites SkillBase.
    /// </summary>
    internal void SetBaseSkill(CPlayerBnk pb, bool NewPlayer)
    {   int i, j;
        if (NewPlayer)
        {   int s = pb.GlobalSingleDouble>es_MinSat ? (int)EPlayStyle.e_NoStyle : (int)pb.Style;
            for (i=0; i<42; i++)
            {   int norm = g_DefaultSkill[s,1,i];
                if (norm==0)
                    pb.Skill[i] = g_DefaultSkill[s,0,i];
                else if (i==(int)ESkill.e_Athleticism)
                {   norm = Mathf.RoundToInt((TemRandom()*2f-1)*norm);
                    pb.Skill[i] = Mathf.Clamp(g_DefaultSkill[s,0,i]+norm,0,100);
                }
                else if (!CPlayerBnk.m_NormalizeSkill[i])
                    pb.Skill[i] = Mathf.Clamp(Mathf.Round(CToo.GetGaussianNum(g_DefaultSkill[s,0,i],norm*1.5f,norm*0.5f )),0,100);
                else pb.Skill[i] = Mathf.Clamp(Mathf.Round(CToo.GetGaussianNum(g_DefaultSkill[s,0,i],norm*3   ,norm      )),0,100);
            }
            // A hand talent of 0 is set to 1 with probability 0.9, and to -1 otherwise.
            if (pb.Talent[(int)ETalent.e_Hand]==0)
                pb.Talent[(int)ETalent.e_Hand] = TemRandom()<0.9f ? 1 : -1;
            // Players above es_MinSat keep only the all-rounder, volleyer or varied style. Any
            // other style becomes varied.
            if (pb.GlobalSingleDouble>es_MinSat && pb.Style!=EPlayStyle.e_AllRounder && pb.Style!=EPlayStyle.e_Volleyer && pb.Style!=EPlayStyle.e_Varied)
                pb.Style = EPlayStyle.e_Varied;
        }
        else
        {   int Sum = 0;
            float MaxSkill = 0; // light top down within specialized skills
            for (i=j=0; i<42; i++)
                if (g_DefaultSkill[0,1,i]!=0 && i!=(int)ESkill.e_Athleticism)
                {   Sum += (int)pb.Skill[i];
                    j++;
                    MaxSkill = Mathf.Max(MaxSkill,pb.Skill[i]);
                }
            // RatioK rescales the selected skills toward an average of 45. Example: 10 skills
            // summing to 600 give RatioK 0.75. Each value is first randomly raised by up to 10%
            // and lowered by a tenth of the highest.
            float RatioK = 15*3*j/(float)Sum;
            MaxSkill *= 0.1f;
            for (i=j=0; i<42; i++)
                if (g_DefaultSkill[0,1,i]!=0 && i!=(int)ESkill.e_Athleticism)
                {   pb.Skill[i] = Mathf.Clamp(pb.Skill[i]*(1+CToo.Random()*0.1f)-MaxSkill,0,100);
                    pb.Skill[i] = (int)(pb.Skill[i]*RatioK);
                }
                else if (i==(int)ESkill.e_Athleticism) pb.Skill[i] = Mathf.Clamp((int)(pb.Skill[i]*(1+CToo.Random()*0.1f)),0,100);
        }

        AdaptSpecialSkills(pb);
    }

    /// <summary>
    /// Players with BestRank 5 or better are left unchanged. For normalized skills, a value outside
    /// default ± 3×norm is redrawn, and the method returns true if any skill was redrawn.
    /// </summary>
    internal bool CheckPlayerSkillRange(CPlayerBnk pb)
    {   if (pb.BestRank<=5) return false;
        bool r = false;
        int s = pb.GlobalSingleDouble>es_MinSat ? (int)EPlayStyle.e_NoStyle : (int)pb.Style;
        for (int i=0; i<42; i++)
        {   int norm = g_DefaultSkill[s,1,i];
            if (norm==0 || !CPlayerBnk.m_NormalizeSkill[i]) continue;
            norm *= 3;
            // Example: a default of 50 with norm 5 accepts 35 to 65.
            if (pb.Skill[i] < g_DefaultSkill[s,0,i]-norm || pb.Skill[i] > g_DefaultSkill[s,0,i]+norm)
            {   norm = g_DefaultSkill[s,1,i];
                pb.Skill[i] = Mathf.Round(Mathf.Clamp(CToo.GetGaussianNum(g_DefaultSkill[s,0,i],norm*3,norm),0,100));
                r = true;
            }
        } return r;
    }

    /// <summary>
    /// Only for players with GlobalSingleDouble above 0: each listed doubles skill below a floor of
    /// 25 plus TemRandom(10) is raised to that floor in both SkillBase and Skill.
    /// </summary>
    internal static void FixDoublesSpecialistSkills(CPlayerBnk pb)
    {   if (pb.GlobalSingleDouble>0)
            for (int s=0; s<m_DoublesSpecialistSkill.Length; s++)
            {    int i = (int)m_DoublesSpecialistSkill[s];
                 int MinSkill = 25+TemRandom(10);
                 if (pb.SkillBase[i]<MinSkill)
                     pb.SkillBase[i] = pb.Skill[i] = MinSkill;
            }
    }

    /// <summary>
    /// Sets a spirit floor, then rescales the special skills toward a rank-based norm. It spreads
    /// clamped-off excess over the other skills, enforces a serve minimum and copies Skill into
    /// SkillBase. It always returns true.
    /// </summary>
    internal static bool AdaptSpecialSkills(CPlayerBnk pb, bool AddBase = true, float MinCoeffDiffForChange = -1)
    {
        int i,j,k;
        // Example: GlobalSingleDouble 0 gives SpiritNorm 0.5, so the non-doubles floor is 0.5×95 −
        // 35 = 12.5.
        float SpiritNorm = (pb.GlobalSingleDouble+1)*0.5f;
        float minDoublesSpirit;
        if (pb.GlobalSingleDouble>0)
        {   minDoublesSpirit = Mathf.Max(Mathf.Lerp(40,90,Mathf.Pow(pb.GlobalSingleDouble,0.5f))-Mathf.Clamp((pb.BestRank-5)*0.2f,0,25),0);
            minDoublesSpirit = minDoublesSpirit-2+TemRandom()*5 + m_StyleToMinDoublesSpiritBonus[(int)pb.Style]*Mathf.Sqrt(pb.GlobalSingleDouble);
            FixDoublesSpecialistSkills(pb);
        }
        else minDoublesSpirit = Mathf.Max(SpiritNorm*95-35,0);
        pb.Skill[(int)ESkill.e_Spirit] = Mathf.Round(Math.Min(90,Mathf.Max(pb.Skill[(int)ESkill.e_Spirit],Mathf.Round(minDoublesSpirit)))); // max skill = 90

        float RankNorm = CPlayerBnk.GetSkillNorm(pb.BestRank,pb.Date[4]+Mathf.Max(pb.Date[5],14)/2)*100+3;
        // RankNorm drives the rescale target. When AddBase is set, half of it is added to each
        // special skill, and spirit gets a random share instead.
        int BestRank = AddBase ? (int)(RankNorm*0.5f) : 0;
        for (i=j=k=0; i<m_SpecialSkill.Length; i++)
        {   k = (int)m_SpecialSkill[i];
            pb.Skill[k] = Mathf.Max(1,pb.Skill[k]);
            // Spirit only gets a random bonus, capped at Lerp(20,90,SpiritNorm). It is left out of
            // the sum j.
            if (k==(int)ESkill.e_Spirit)
            {   pb.Skill[k]+= TemRandom((int)(BestRank*0.8f));
                pb.Skill[k] = Mathf.Min(Mathf.Lerp(20,90,SpiritNorm),pb.Skill[k]);
            }
            else {  pb.Skill[k]+= BestRank; j+= (int)pb.Skill[k]; }
        }

        float Average = (float)j/(m_SpecialSkill.Length-1);
        j = m_SpecialSkill.Length-1;
        // The first Length−1 special skills are multiplied by CoeffDiff so that their average
        // moves toward RankNorm.
        float CoeffDiff = RankNorm/Average;
        float OverflowSkill = 0;
        int OverflowNb = 0;
        // When MinCoeffDiffForChange is 0 or more, the rescale is skipped while |CoeffDiff−1| is
        // below it. Example: a limit of 0.1 with CoeffDiff 1.05 skips it.
        if (MinCoeffDiffForChange<0 || Math.Abs(CoeffDiff-1)>=MinCoeffDiffForChange)
        {
        for (i=0; i<j; i++)
        {
            k = (int)m_SpecialSkill[i];
            float res = pb.Skill[k]*CoeffDiff;
            bool ClampedOut = true;
            // Values outside es_RestBaseRate..90 are pulled halfway toward the bound. Example: 110
            // becomes 100, which records 10 of overflow.
            if (res < es_RestBaseRate)
                pb.Skill[k] = Mathf.Max(0,(es_RestBaseRate*1+res)*0.5f);
            else if (res > 90)
                pb.Skill[k] = Mathf.Min(100,(90+res)*0.5f);
            else { pb.Skill[k] = res; ClampedOut = false; }
            pb.Skill[k] = Mathf.Clamp(Mathf.Round(pb.Skill[k]),0,100);
            if (ClampedOut)
            {   OverflowNb++;
                OverflowSkill += res-pb.Skill[k];
            }
        }
        // The overflow is divided evenly over the skills that were not clamped, and those skills
        // are rebounded the same way.
        if (OverflowSkill!=0 && OverflowNb<j)
        {   OverflowSkill /= j-OverflowNb;
            for (i=0; i<j; i++)
            {   k = (int)m_SpecialSkill[i];
                if (pb.Skill[k]>=es_RestBaseRate && pb.Skill[k]<=90)
                {   float res = pb.Skill[k] + OverflowSkill;
                    if (res < es_RestBaseRate)
                        res = Mathf.Max(0,(es_RestBaseRate*1+res)*0.5f);
                    else if (res > 90)
                        res = Mathf.Min(100,(90+res)*0.5f);
                    pb.Skill[k] = Mathf.Clamp(Mathf.Round(res),0,100);
                }
            }
        }}
        
        // minimum serve skill
        float serve = (91f-pb.BestRank*0.75f)*2;
        float curserve = pb.Skill[(int)ESkill.e_FirstService] + pb.Skill[(int)ESkill.e_SecondService];
        // The serve target above applies to first plus second service. Example: BestRank 20 gives
        // (91−15)×2 = 152.
        if (curserve < serve)
        {
            float migap = serve - curserve;
            // The gap is split in proportion to each serve skill's headroom. Example: 80 and 60
            // sum to 140, a gap of 12. Headrooms 20 and 40 make vrange 60, so the skills get +4
            // and +8.
            float vrange = 100f - pb.Skill[(int)ESkill.e_FirstService] + 100f - pb.Skill[(int)ESkill.e_SecondService];
            for (i=0; i< 2; i++)
            {   k = i==0 ? (int)ESkill.e_FirstService : (int)ESkill.e_SecondService;
                pb.Skill[k] += migap * (100f-pb.Skill[k])/vrange;
            }
        }

        // Makes the adjusted skills the new base values.
        CArray.CopyFrom(pb.SkillBase,pb.Skill);
        return true;
    }

    /// <summary>
    /// Resizes the first human's RankPerYear to m_MaxYear. Outside season mode it also sets Date[5]
    /// and Date[6] to m_MaxYear.
    /// </summary>
    internal void CheckHumanNbYear()
    {   CPlayerBnk bnk = GetHumanBnk(0,-1);
        if (bnk.RankPerYear.Length != m_MaxYear)
            System.Array.Resize(ref bnk.RankPerYear,m_MaxYear);
        if (m_GameMode!=EGameMode.e_Season) bnk.Date[5] = bnk.Date[6] = (short)m_MaxYear;
    }

    /// <summary>
    /// Sets the age and rank thresholds. It then either prepares a new game or evolves every active
    /// player, runs retirement and regeneration for the relevant years, and adds pure juniors.
    /// </summary>
    internal void EvolveBase(bool NewGame = true)
    {   m_FallingAge = m_WTA ? 28 : es_ATP_FallingAge;
        m_PoorRank = m_WTA ? es_WTA_PoorRank : 100;
        m_MinRetiringAge = CToo.m_Ini.GetInt(m_TourSection[m_Wind], "MinRetiringAge", 33-(m_WTA ? 2 : 0));
        if (NewGame)
        {   LoadPlayerIni(null, EPlayerIniLoad.e_PIL_Rankings, false);
            CheckHumanNbYear();
            SetActivePlayers(ESapMode.e_SAP_NewGame, -1);
            for (int i=0; i<es_MaxCountry; i++)
                m_Country[i].RegenerationIndex = 0;
        }
        if (!NewGame)
        {   for (int a=0; a<m_NbPlayerActive; a++)
            {   int iPlayer = m_pActivePlayer[a];
                Evolve(GetPlayerBnk(iPlayer), NewGame, -1);
            }
        }

        // A new game starts one year before the current year and covers 4 retirement and 4 junior
        // years. Otherwise it handles only current year + 4 and one junior year.
        int Year = m_Global.StartYear+m_Global.YearIndex;
        int NbYearRetire, NbYearJunior;
        if (NewGame)
        {   Year--;
            NbYearRetire = 4;
            NbYearJunior = 4;
        }
        else
        {   Year += 4;
            NbYearJunior = NbYearRetire = 1;
        }

        // Retirement runs only for years at or past m_LastYear. On a new game the break at 566 is
        // skipped, so Year advances each iteration.
        for (int y=0; y<NbYearRetire; y++)
        {   if (Year>=m_LastYear[m_Wind])
            {   short[] BestRanks = null;
                int NbRetiring = 0;
                int NbTop = 0;
                // Three passes over the same descending player order: count the retiring players,
                // fill BestRanks, then call Regenerate. Index therefore matches the same player in
                // each pass, and the array must be sized and sorted before pass 2.
                for (int Pass=0; Pass<3; Pass++)
                {   int Index = 0;
                    for (int p=m_NbPlayerTotal-1; p>=0; p--)
                    {   CPlayerBnk pb = GetPlayerBnk(p);
                        if (pb.Date[4]==0) continue;
                        int CareerYear = Year-pb.Date[4];
                        if (CareerYear<0) continue;
                        // A player retires in their final career year, or one year earlier when
                        // the next year's RankPerYear is −3.
                        if (CareerYear==pb.Date[5]-1 || (CareerYear==pb.Date[5]-2 && pb.RankPerYear[CareerYear+1]==-3f))
                        {   switch (Pass)
                            {   case 0: NbRetiring++; break;
                                case 1: BestRanks[Index] = pb.BestRank; break;
                                case 2: Regenerate(pb, BestRanks, NbRetiring, Index, Year+1, ref NbTop); break;
                            }
                            Index++;
                        }
                    }
                    if (Pass==0)
                        BestRanks = new short[NbRetiring];
                    else if (Pass==1)
                    {   System.Array.Sort(BestRanks);
                        NbTop = BestRanks.Length;
                        for (int s=0; s<BestRanks.Length; s++)
                            if (BestRanks[s]>10)
                            {   NbTop = s;
                                break;
                            }
                    }
                }
                Debug.LogFormat("\t{0:D} -> NbRetiring = {1:D}\n", Year, NbRetiring);
            }
            if (!NewGame) break;
            Year++;
        }

        // Each junior year creates m_NbPureJuniorPerYear fictional players modelled on a random
        // base player. Each has Date[5] 0 and a BestRank up to 400 above es_WorstJuniorRank, and
        // is flagged PureJunior.
        for (int y=0; y<NbYearJunior; y++)
        {   Year = m_Global.StartYear+m_Global.YearIndex-y;
            for (int j=0; j<m_NbPureJuniorPerYear[m_Wind]; j++)
            {   CPlayerBnk Model = GetPlayerBnk(TemRandom(m_NbPlayerBnkBase));
                CPlayerBnk pb = CreateNewFictionalPlayer(Model, Year+4);
                pb.Date[5] = 0;
                SetRandomName(pb, -1, false, false);
                pb.BestRank = (short)(es_WorstJuniorRank-TemRandom(400));
                FinalizeNewPlayer(pb, true);
                SPlayerTour pt = GetPlayerTour(pb.TourNum);
                pt.Set(SPlayerTour.EFlag.e_PureJunior);
            }
        }

        // Rankings are harmonized only once the current year is past m_LastYear.
        if (m_Global.StartYear+m_Global.YearIndex>m_LastYear[m_Wind])
            HarmonizeRankings();
    }
}
