internal partial class CWorldTour
{
    #region Draw
    /// <summary>
    /// Builds a qualifying draw by seeding a smaller base draw, one slot per qualifier who comes
    /// out of it. That draw is then expanded back out, round by round, to the first round.
    /// Positions, not player numbers, are written into pMatch, and each new pair matches a position
    /// with its complement.
    /// </summary>
    internal void PlaceSeedQ(int NbMatch, CWorldTour.SMatch[] pMatch, int NbQualifRound)
    {
        // One slot per qualifier that comes out of the draw: the first-round slot count is halved
        // once per qualifying round. For example, 24 matches and 3 rounds give 48 >> 3 = 6.
        int NbQualifiers = NbMatch << 1 >> NbQualifRound;
        NbMatch = GetNb1stRoundMatch(NbQualifiers, 0);
        // m_BaseDraw serves only as scratch here: PlaceSeed fills it with positions, and only
        // those below NbQualifiers are read back.
        this.PlaceSeed(NbMatch * 2, NbMatch, m_BaseDraw, 0, 0, false, 0);//place standard seeds, no bye
        int ID, ID0;
        ID0 = ID = 0;
        // Copies the positions below NbQualifiers in slot order, packing them into consecutive
        // slots of pMatch. Higher positions are dropped.
        for (; ID < NbMatch * 2; ID++)//store these seeds
        {
            int PID = m_BaseDraw[ID >> 1].Player[ID & 1];
            if (PID < NbQualifiers)
            {
                pMatch[ID0 >> 1].Player[ID0 & 1] = (short)PID;
                ID0++;
            }
        }
        // RoundDealt counts the slots already filled at the front of pMatch. It starts at the
        // qualifier count and doubles after each expansion pass.
        int RoundDealt = NbQualifiers;
        for (int RoundLeft = 0; RoundLeft < NbQualifRound; RoundLeft++)
        {
            // Each new pair sums to 2*RoundDealt-1. With 6 dealt slots, Max is 11, so position 0
            // meets 11 and position 5 meets 6.
            int Max = (RoundDealt << 1) - 1;
            bool Up = true;
            // The loop must run downward. Match ID writes slots 2*ID and 2*ID+1, which are at or
            // above ID and were already read. Slot ID itself lives in match ID>>1, which has not
            // yet been rewritten.
            for (ID = RoundDealt - 1; ID >= 0; ID--)
            {
                // Up alternates, so the existing position goes to side 1, then side 0, and so on.
                // Forcing side 0 at ID 0 keeps the top position in the very first slot.
                if (ID == 0)
                {
                    Up = false;
                }
                int PID = pMatch[ID >> 1].Player[ID & 1];
                pMatch[ID].Player[(Up ? 1 : 0)] = (short)PID;
                pMatch[ID].Player[(Up ? 0 : 1)] = (short)(Max - PID);
                Up = Up != true;
            }
            RoundDealt <<= 1;
        }
    }

    /// <summary>
    /// Places a direct entrant. LastDirectAcceptance ends up as the non-wildcard entrant with the
    /// largest rank Index placed so far.
    /// </summary>
    internal void PutPlayerDirect(CWorldTour.STournamentWeek WeekTrn, int NumInDraw, int NumInTour, int c)
    {
        CWorldTour.SCategory cat = WeekTrn.GetCategory();
        // OldRank is -1 when there is no last direct acceptance yet, so the first non-wildcard
        // entrant with index 0 or more takes that role.
        int OldRank = (WeekTrn.LastDirectAcceptance == -1) ? -1 : this.GetPlayerTour((int)WeekTrn.LastDirectAcceptance).Compet[c].Rank[(int)cat.Tour][0].Index;
        WeekTrn.PutPlayer(NumInDraw, NumInTour);
        CWorldTour.SCompetition compet = this.GetPlayerTour(NumInTour).Compet[c];
        // An equal index does not replace the current holder, and wildcards never do.
        if (!compet.Wildcard && compet.Rank[(int)cat.Tour][0].Index > OldRank)
        {
            WeekTrn.LastDirectAcceptance = (short)NumInTour;
        }
    }

    /// <summary>
    /// PlayerQueue must contain a -1 terminator, because the loop has no other bound. For c == 1,
    /// NumP is a team index into m_TeamRace. A match is any overlap between the team's two members
    /// and a queued player or that player's Partner[0]. Otherwise this is plain equality.
    /// </summary>
    internal bool TeamAlreadyInQueue(ETour Tour, int NumP, int[] PlayerQueue, int c)
    {
        CWorldTour.SRaceTeam r = this.m_TeamRace[(int)Tour][NumP];
        for (int ii = 0; PlayerQueue[ii] != -1; ii++)
        {
            if (c == 1)
            {
                int PlayerNum = PlayerQueue[ii];
                int Partner = this.GetPlayerTour(PlayerNum).Partner[0];
                if (r.p0 == PlayerNum || r.p0 == Partner || r.p1 == PlayerNum || r.p1 == Partner)
                {
                    return true;
                }
            }
            else if (PlayerQueue[ii] == NumP)
            {
                return true;
            }
        }
        return false;
    }

    internal void ShuffleSeed(int Begin, int End, int[] pSeedSlot, int NbSeed)
    {
        // Nothing is shuffled when the band starts past the seeded count. With NbSeed 6, band 4..7
        // is clamped to 4..5, and band 8..11 returns at once.
        if (Begin >= NbSeed)
            return;
        if (End > NbSeed - 1)
            End = NbSeed - 1;

        for (int ii = End; ii >= Begin; ii--)
        {
            // Swaps each position from the top of the band down with one drawn from Begin..ii, so
            // values never leave the band.
            int swap = TemRandom(ii - Begin + 1) + Begin;
            CToo.Swap(ref pSeedSlot[swap], ref pSeedSlot[ii]);
        }
    }

    /// <summary>
    /// Fills the draw of the tournament in slot TrnInWeek for competition c. Masters draws are
    /// picked from the ranking and laid out by m_DrawMasters. Other non-Davis draws sort
    /// PlayerQueue, place seeds and byes, then drop the rest at random. Every category ends with
    /// the same pass that turns leftover empties into byes and flags entrants.
    /// </summary>
    internal void FillPlayerInDraw(int TrnInWeek, int[] PlayerQueue, int c)
    {
        CWorldTour.STournamentWeek trn = this.m_TournamentOfWeek[TrnInWeek][c];
        CWorldTour.STournamentBnk bnk = this.GetTourBnk(trn.BnkNum);
        CWorldTour.SCategory cat = this.m_Category[(int)bnk.Category];
        int NbPlayerInDraw = 0;
        // Counts entrants already sitting in the draw and syncs each one's Wildcard flag from the
        // -4 seed code. NbPlayerInDraw later caps the regular entrant count.
        for (int i = 0; i < trn.NbMatch * 2; i++)
        {
            int playerNum = trn.GetPlayer(i);
            if (playerNum >= 0)
            {
                this.GetPlayerTour(playerNum).Compet[c].Wildcard = (trn.Seed[i] == -4);
                NbPlayerInDraw++;
            }
        }
        // Davis draws keep their existing slots; only the final pass below runs for them.
        if (cat.TypeNum == CWorldTour.ECatType.e_Davis)
        {
        }
        else if (cat.TypeNum == CWorldTour.ECatType.e_Masters)
        {
            for (int hh = 0; hh < this.m_NbPlayerHuman; hh++)
            {
                SPlayerTour p = this.GetHumanTour(hh, -1);
                if (this.TournamentPlanned(p, bnk.Week, c) == trn.BnkNum)
                {
                    // Humans who planned this bank are reset here so the last loop can spot those
                    // who were not entered.
                    p.Compet[c].TrnInWeek = (sbyte)(p.Compet[c].LostRound = -1);
                }
            }
            int nbPlayer = 0;
            int posInRanking = bnk.GetBestPlayer();
            // Draw+1 entries are set to -1, so the queue always ends with the terminator
            // TeamAlreadyInQueue relies on.
            CArray.Fill<int>(PlayerQueue, -1, bnk.Draw[c] + 1);
            bool firstTime = true;
            // i advances only when an entrant is accepted, while nbPlayer advances on every
            // candidate. The loop ends when the draw is full or the active players run out.
            for (int i = 0; i < bnk.Draw[c] && nbPlayer < this.m_NbPlayerActive; nbPlayer++)
            {
                // For c == 1, this value is treated below as a team index into m_TeamRace, not as
                // a player number.
                int playerNum = this.m_SortedPlayer[0][nbPlayer + posInRanking].r2p[(int)cat.Tour][c][1];
                if (c == 1 && this.TeamAlreadyInQueue(cat.Tour, playerNum, PlayerQueue, c))
                {
                }
                else
                {
                    // Tried once, for the final place, and only when the ranking window starts at
                    // the top. A Slam winner of the same tour may take the place instead of the
                    // ranked candidate.
                    if (i == bnk.Draw[c] - 1 && posInRanking == 0 && firstTime)
                    {
                        firstTime = false;
                        // Scans the first 100 categories and walks each Slam category's chain of
                        // banks through m_Next.
                        for (int ii = 0; ii < 100; ii++)
                        {
                            CWorldTour.SCategory winnerCati = this.m_Category[ii];
                            if (winnerCati.TypeNum == CWorldTour.ECatType.e_Slam && winnerCati.Tour == cat.Tour)
                            {
                                CWorldTour.STournamentBnk bnk2 = winnerCati.m_Next as CWorldTour.STournamentBnk;
                                int bestWinner = -1;
                                while (bnk2 != null)
                                {
                                    int winnerNum = bnk2.Num;
                                    int partnerNum = -1;
                                    winnerNum = this.GetTournamentWinners(winnerNum, c, ref partnerNum, -1);
                                    if (winnerNum != -1)
                                    {
                                        SPlayerTour pw = this.GetPlayerTour(winnerNum);
                                        if (c == 0)
                                        {
                                            // In singles, a winner qualifies with
                                            // Rank[..][1].Index of 7 or more, if not
                                            // incapacitated, not on time off and not already in
                                            // this bank. The lowest such index wins.
                                            int exRank = pw.Compet[c].Rank[(int)(sbyte)winnerCati.Tour][1].Index;
                                            if (exRank >= 7 && !pw.Incapacitated &&
                                                !this.OffTime(winnerNum, true, false) && pw.TournamentBnk != trn.BnkNum &&
                                                    (bestWinner == -1 ||
                                                        this.GetPlayerTour(bestWinner).Compet[c].Rank[(int)(sbyte)winnerCati.Tour][1].Index > exRank))
                                            {
                                                bestWinner = winnerNum;
                                            }
                                        }
                                        else
                                        {
                                            // In doubles, the pair is found through GetRaceTeam
                                            // and compared on the team's Pos. bestWinner then
                                            // holds a team index, matching what playerNum means
                                            // for c == 1.
                                            int exRank = this.GetRaceTeam(winnerCati.Tour, winnerNum, partnerNum);
                                            CAssert.Check(exRank != -1, string.Empty);
                                            if (exRank != -1)
                                            {
                                                exRank = this.m_TeamRace[(int)winnerCati.Tour][exRank].Pos;
                                                if (exRank >= 7 && !pw.Incapacitated && !this.GetPlayerTour(partnerNum).Incapacitated && !this.OffTime(winnerNum, true, false) && !this.OffTime(partnerNum, true, false) && !this.TeamAlreadyInQueue(winnerCati.Tour, this.GetRaceTeam(winnerCati.Tour, winnerNum, partnerNum), PlayerQueue, c) && (bestWinner == -1 || this.m_TeamRace[(int)winnerCati.Tour][bestWinner].Pos > exRank))
                                                {
                                                    bestWinner = this.GetRaceTeam(winnerCati.Tour, winnerNum, partnerNum);
                                                }
                                            }
                                        }
                                    }
                                    bnk2 = (bnk2.m_Next as CWorldTour.STournamentBnk);
                                }
                                // bestWinner restarts for each Slam category, so a later
                                // category's pick overwrites an earlier one.
                                if (bestWinner != -1)
                                {
                                    playerNum = bestWinner;
                                }
                            }
                        }
                    }
                    // Country and zone limits apply only to singles. A rejected candidate does not
                    // use up a draw place, and the Slam swap is not retried.
                    if (bnk.CountryPlayer != -1 && c == 0 && bnk.CountryPlayer != this.GetPlayerBnk(playerNum).Country) continue;
                    int zone = bnk.GetZonePlayer();
                    if (zone != -1 && c == 0 && zone != this.m_Country[(int)this.GetPlayerBnk(playerNum).Country].Zone) continue;

                    if (c == 1)
                    {
                        CAssert.Check(playerNum != -1, string.Empty);
                        if (playerNum == -1) continue;

                        // Splits the team into its two players; both must be available.
                        int player0 = this.m_TeamRace[(int)cat.Tour][playerNum].p0;
                        int player1 = this.m_TeamRace[(int)cat.Tour][playerNum].p1;
                        SPlayerTour pt0 = this.GetPlayerTour(player0);
                        SPlayerTour pt1 = this.GetPlayerTour(player1);

                        if (pt0.Incapacitated || pt1.Incapacitated || this.OffTime(player0, true, false) || this.OffTime(player1, true, false))
                        {
                            if (this.IsHuman(player0) || this.IsHuman(player1))
                            {
                                // Partner[0] is set to the teammate only while the injury menu
                                // runs, then restored.
                                int oldP = pt0.Partner[0];
                                pt0.Partner[0] = (short)player1;
                                this.WaitForMenu(CWorldTour.EMenu.e_Menu_CantPlayCozInjury, TrnInWeek, c, player0, 0f, 0f, false);
                                pt0.Partner[0] = (short)oldP;
                            }
                            continue;
                        }

                        // Either member registered in another bank is pulled out of it first.
                        if (pt0.TournamentBnk != trn.BnkNum)
                            RemovePlayerFromTournament(player0, CWorldTour.ECatType.e_Masters, 2, -1, false, -1, -1);

                        if (pt1.TournamentBnk != trn.BnkNum)
                            RemovePlayerFromTournament(player1, CWorldTour.ECatType.e_Masters, 2, -1, false, -1, -1);

                        pt0.Partner[0] = (short)player1;
                        pt1.Partner[0] = (short)player0;

                        // A human member who did not plan this bank is told about the Masters
                        // entry.
                        if (this.IsHuman(player0) && (this.TournamentPlanned(pt0, bnk.Week, c) != trn.BnkNum)
                            || ((this.IsHuman(player1) && (this.TournamentPlanned(pt1, bnk.Week, c) != trn.BnkNum))))
                        {
                            this.WaitForMenu(CWorldTour.EMenu.e_Menu_EnterMaster, TrnInWeek, c, player0, 0f, 0f, false);
                        }
                        // The member with the lower rank Index becomes the representative stored
                        // in the queue. The Partner links set above lead to the other member.
                        if (pt0.Compet[1].Rank[(int)cat.Tour][0].Index < pt1.Compet[1].Rank[(int)cat.Tour][0].Index)
                        {
                            playerNum = player0;
                        }
                        else
                        {
                            playerNum = player1;
                        }
                    }
                    SPlayerTour pt = this.GetPlayerTour(playerNum);
                    if (c != 1)
                    {
                        if (this.GetPlayerTour(playerNum).Incapacitated || this.OffTime(playerNum, true, false))
                        {
                            if (this.IsHuman(playerNum))
                            {
                                this.WaitForMenu(CWorldTour.EMenu.e_Menu_CantPlayCozInjury, TrnInWeek, c, playerNum, 0f, 0f, false);
                            }
                            continue;
                        }
                        // A player is only withdrawn when registered in a different bank.
                        if (pt.TournamentBnk != -1 && pt.TournamentBnk != trn.BnkNum)
                        {
                            this.RemovePlayerFromTournament(playerNum, CWorldTour.ECatType.e_Masters, 2, -1, false, -1, -1);
                        }

                        if (this.IsHuman(playerNum))
                        {
                            this.WaitForMenu(CWorldTour.EMenu.e_Menu_EnterMaster, TrnInWeek, c, playerNum, 0f, 0f, false);
                        }
                    }
                    CAssert.Check(pt.TournamentBnk == -1 || pt.TournamentBnk == trn.BnkNum || this.IsHuman(playerNum), string.Empty);
                    // Registers the entrant for this bank with a clean result state. Seed stays -1
                    // until the layout pass assigns it.
                    pt.TournamentBnk = trn.BnkNum;
                    pt.Compet[c].PlayFlag = default(CWorldTour.SCompetition.EFlag);
                    pt.Compet[c].LostRound = -1;
                    pt.Compet[c].TrnInWeek = (sbyte)TrnInWeek;
                    pt.Compet[c].Seed = -1;
                    PlayerQueue[i] = playerNum;
                    bnk.MasterResult[c][i].Clear();
                    i++;
                }
            }
            // m_DrawMasters[0, i] is a 1-based queue position for slot i. An unfilled queue entry
            // (-1) becomes -2. A filled one gets its queue index as seed.
            for (int i = 0; i < bnk.Draw[c]; i++)
            {
                int playerNum = PlayerQueue[m_DrawMasters[0, i] - 1];
                if (playerNum < 0)
                {
                    trn.PutPlayer(i, -2);
                }
                else
                {
                    SPlayerTour pt = this.GetPlayerTour(playerNum);
                    trn.PutPlayer(i, playerNum);
                    sbyte seed = (sbyte)(m_DrawMasters[0, i] - 1);
                    pt.Compet[c].Seed = seed;
                    trn.Seed[i] = seed;
                }
            }
            int start = 0;
            int shareRound;
            // Group rounds come first: Draw/2 - 1 rounds of Draw/2 matches each. An 8-player draw
            // gives rounds starting at matches 0, 4 and 8, with the knockout rounds from 12.
            for (shareRound = 0; shareRound < bnk.Draw[c] / 2 - 1; shareRound++)
            {
                trn.RoundToMatch[shareRound] = (short)start;
                start += bnk.Draw[c] / 2;
            }
            // Knockout rounds follow the group rounds, each one half the size of the previous.
            for (int i = 0; i < (int)trn.NbRound; i++)
            {
                trn.RoundToMatch[i + shareRound] = (short)start;
                start += 1 << (int)(trn.NbRound - i - 2);
            }
            // NbRound grows by Draw/2 - 2 (2 for an 8-player draw), and Round is reset to it.
            trn.NbRound += (sbyte)(bnk.Draw[c] / 2 - 2);
            trn.Round = trn.NbRound;
            // Group rounds from 1 onward reuse the first-round entrants. Row i of m_DrawMasters
            // gives, for each slot of round i, the round-0 slot to copy from.
            for (int i = 1; i < bnk.Draw[c] / 2 - 1; i++)
            {
                for (int n = 0; n < bnk.Draw[c]; n++)
                {
                    int id = trn.GetPlayer((int)m_DrawMasters[i, n]);
                    trn.PutPlayer(n + (int)trn.RoundToMatch[i] * 2, id);
                }
            }
            // Any human who planned this bank but whose TrnInWeek was not set above is told they
            // could not enter.
            for (int hh = 0; hh < this.m_NbPlayerHuman; hh++)
            {
                SPlayerTour p = this.GetHumanTour(hh, -1);
                if (this.TournamentPlanned(p, bnk.Week, c) == trn.BnkNum && p.Compet[c].TrnInWeek != TrnInWeek)
                {
                    this.WaitForMenu(CWorldTour.EMenu.e_Menu_CantEnterMaster, TrnInWeek, c, this.GetHuman(hh, -1), 0f, 0f, false);
                }
            }
        }
        else
        {
            // Regular draws: nbPlayer starts from the bank's draw size.
            int nbPlayer = trn.Draw;
            int start = 0;
            // RoundToMatch holds cumulative match offsets. NbMatch 32 gives 0, 32, 48, 56, 60, 62.
            // In an Olympic main draw, the entry after round NbRound-1 is moved one match further.
            for (int i = 0; i <= (int)trn.NbRound; i++)
            {
                trn.RoundToMatch[i] = (short)start;
                start += trn.NbMatch >> i;
                if (cat.TypeNum == CWorldTour.ECatType.e_Olympics && !trn.Qualif && i == (int)(trn.NbRound - 1))
                {
                    start++;
                }
            }
            // Exchange sort by ascending rank Pos. Empty entries count as 999999 so they sink to
            // the end. In doubles, each partner's Pos is added in. Mathf.Sign returns 1 for 0, so
            // player 0 counts as real.
            for (int i = 0; i < nbPlayer; i++)
            {
                for (int j = i + 1; j < nbPlayer; j++)
                {
                    SPlayerTour p0 = this.GetPlayerTour(PlayerQueue[i]);
                    SPlayerTour p = this.GetPlayerTour(PlayerQueue[j]);
                    int r0 = ((UnityEngine.Mathf.Sign((float)PlayerQueue[i]) < 0f) ? 999999 : p0.Compet[c].Rank[(int)cat.Tour][0].Pos);
                    int r1 = ((UnityEngine.Mathf.Sign((float)PlayerQueue[j]) < 0f) ? 999999 : p.Compet[c].Rank[(int)cat.Tour][0].Pos);
                    if (c == 1 && UnityEngine.Mathf.Sign((float)PlayerQueue[i]) >= 0f && UnityEngine.Mathf.Sign((float)PlayerQueue[j]) >= 0f)
                    {
                        SPlayerTour PartnerTour0 = this.GetPlayerTour(p0.Partner[0]);
                        SPlayerTour PartnerTour1 = this.GetPlayerTour(p.Partner[0]);
                        r0 += ((UnityEngine.Mathf.Sign((float)p0.Partner[0]) < 0f) ? 999999 : PartnerTour0.Compet[c].Rank[(int)cat.Tour][0].Pos);
                        r1 += ((UnityEngine.Mathf.Sign((float)p.Partner[0]) < 0f) ? 999999 : PartnerTour1.Compet[c].Rank[(int)cat.Tour][0].Pos);
                    }
                    if (r0 > r1)
                    {
                        CToo.Swap(ref PlayerQueue[i], ref PlayerQueue[j]);
                    }
                }
            }
            // m_ReSeed maps a seed position to a queue index. It stays the identity unless seed
            // swapping is on.
            for (int i = 0; i < 128; i++)
            {
                m_ReSeed[i] = i;
            }
            // Positions 0 and 1 never move. Each later band is shuffled only within itself and
            // clamped to NbSeededPlayer.
            if (this.m_SwapSeeds)
            {
                this.ShuffleSeed(2, 3, m_ReSeed, (int)trn.NbSeededPlayer);
                this.ShuffleSeed(4, 7, m_ReSeed, (int)trn.NbSeededPlayer);
                this.ShuffleSeed(8, 11, m_ReSeed, (int)trn.NbSeededPlayer);
                this.ShuffleSeed(12, 15, m_ReSeed, (int)trn.NbSeededPlayer);
                this.ShuffleSeed(16, 23, m_ReSeed, (int)trn.NbSeededPlayer);
                this.ShuffleSeed(24, 31, m_ReSeed, (int)trn.NbSeededPlayer);
            }
            // Every slot is cleared to -1 before the placement routines write seed positions into
            // it.
            for (int i = 0; i < trn.NbMatch * 2; i++)
            {
                trn.PutPlayer(i, -1);
            }
            if (trn.Qualif && !UnityEngine.Mathf.IsPowerOfTwo((int)trn.NbMatch))
            {
                this.PlaceSeedQ(trn.NbMatch, trn.Match, (int)trn.NbRound);
            }
            else
            {
                this.PlaceSeed(trn.NbMatch * 2, trn.NbMatch, trn.Match, 0, 0, false, 0);
            }
            // Caps the entrant count by the number actually in the draw. Draw 32 with 28 entrants
            // gives Clamp(32, 17, 28) = 28.
            nbPlayer = UnityEngine.Mathf.Clamp(nbPlayer, (nbPlayer >> 1) + 1, NbPlayerInDraw);
            // max is now the bye count, 4 in that example. Positions below it get a bye in the
            // opposite slot.
            int max = trn.NbMatch * 2 - nbPlayer;
            for (int i = 0; i < trn.NbMatch; i++)
            {
                for (int n = 0; n < 2; n++)
                {
                    int id = (int)trn.Match[i].Player[n];
                    if (id > -1)
                    {
                        // Positions go through m_ReSeed before use, so shuffled bands swap places
                        // in the draw.
                        id = m_ReSeed[id];
                        if (id < max)
                        {
                            trn.Match[i].Player[n ^ 1] = -2;
                        }
                        // Unseeded positions are cleared to -1 for the random fill below, and the
                        // entrant's Seed becomes -1.
                        if (id >= (int)trn.NbSeededPlayer)
                        {
                            trn.Match[i].Player[n] = -1;
                            if (id < nbPlayer && PlayerQueue[id] >= 0)
                            {
                                CAssert.Check(this.GetPlayerTour(PlayerQueue[id]).Compet[c].Seed == -2, string.Empty);
                                this.GetPlayerTour(PlayerQueue[id]).Compet[c].Seed = -1;
                            }
                        }
                        else if (id < nbPlayer)
                        {
                            // A seeded position receives its queued entrant, and Seed records the
                            // queue index.
                            trn.Match[i].Player[n] = (short)PlayerQueue[id];
                            if (PlayerQueue[id] >= 0)
                            {
                                CAssert.Check(this.GetPlayerTour(PlayerQueue[id]).Compet[c].Seed == -2, string.Empty);
                                this.GetPlayerTour(PlayerQueue[id]).Compet[c].Seed = (sbyte)id;
                            }
                        }
                        else
                        {
                            // Positions past the entrant count become byes.
                            trn.Match[i].Player[n] = -2;
                        }
                    }
                }
                trn.Match[i].Winner = -1;
            }
            // The count of still-empty slots. With 32 slots, 8 seeds and 4 byes, the 20 unseeded
            // entrants fill exactly 20 empty slots. max shrinks as each slot is used.
            max = nbPlayer - trn.NbSeededPlayer;
            for (int i = (int)trn.NbSeededPlayer; i < nbPlayer; i++)
            {
                // Counts empty (-1) slots from the start until the random-th one is reached. n
                // then stands one past that slot, and the assert checks it was found.
                int random = TemRandom(max) + 1;
                max--;
                int n;
                for (n = 0; random != 0 && n < trn.NbMatch * 2; n++)
                {
                    if (trn.GetPlayer(n) == -1)
                    {
                        random--;
                    }
                }
                CAssert.Check(random == 0, string.Empty);
                trn.PutPlayer(n - 1, PlayerQueue[i]);
            }
        }
        // Final pass for every category. Leftover -1 slots become byes (-2), real entrants are
        // flagged, and other negative slots are counted as byes.
        int nbBye = 0;
        for (int i = 0; i < trn.NbMatch * 2; i++)
        {
            int playerNum = trn.GetPlayer(i);
            if (playerNum == -1)
            {
                trn.PutPlayer(i, -2);
            }
            else if (playerNum >= 0)
            {
                this.FlagPlayerInDraw(TrnInWeek, c, i, playerNum);
            }
            else
            {
                nbBye++;
            }
        }
        // Only logs when a qualifying draw has byes; the draw itself is unchanged.
        if (trn.Qualif && nbBye > 0)
        {
            UnityEngine.Debug.LogWarningFormat("Info: qualies draw of {0}-{1} has {2} byes{3}\n", new object[]{
                        bnk.Name, c, nbBye,  (cat.Tour == ETour.e_Tour_Junior)?" (Junior)":string.Empty
                    });

        }
    }

    /// <summary>
    /// Runs c+1 times: once in singles, twice in doubles, the second pass for the partner reached
    /// through Partner[0]. The first member sets the slot's seed code, and the second member reads
    /// it back.
    /// </summary>
    internal void FlagPlayerInDraw(int TrnInWeek, int c, int SlotInDraw, int PlayerNum)
    {
        int LastMember = c;
        for (int ii = 0; ii <= LastMember; ii++)
        {
            bool MarkInTournament = true;
            CWorldTour.STournamentWeek trn = this.m_TournamentOfWeek[TrnInWeek][c];
            CWorldTour.STournamentBnk bnk = this.GetTourBnk(trn.BnkNum);
            CWorldTour.SCategory cat = this.m_Category[(int)bnk.Category];

            SPlayerTour p = this.GetPlayerTour(PlayerNum);
            CWorldTour.SCompetition compet = p.Compet[c];
            bool human = p.Human || (c == 1 && p.Partner[0] != -1 && this.GetPlayerTour(p.Partner[0]).Human);
            // A result from an earlier tournament that is still pending is archived first.
            if (compet.LostRound != -1)
            {
                CAssert.Check(cat.TypeNum != CWorldTour.ECatType.e_Davis, string.Empty);
                this.ArchiveCareer(PlayerNum, true, c);
            }
            CAssert.Check(p.TournamentBnk == -1 || p.TournamentBnk == trn.BnkNum || human, string.Empty);
            CAssert.Check(compet.TrnInWeek == -1 || (int)compet.TrnInWeek == TrnInWeek || human, string.Empty);
            CAssert.Check(compet.LostRound == -1, string.Empty);
            // For a player already in another bank, this finds which competition holds that entry.
            // A qualifying entry is not allowed to replace a main-draw one.
            if (p.TournamentBnk != -1 && p.TournamentBnk != trn.BnkNum)
            {
                int id = (p.Compet[c].TrnInWeek != -1) ? c : (c ^ 1);
                CAssert.Check(p.Compet[id].TrnInWeek != -1, string.Empty);
                if (p.Compet[id].TrnInWeek != -1)
                {
                    CWorldTour.STournamentWeek trn2 = this.m_TournamentOfWeek[(int)p.Compet[id].TrnInWeek][id];
                    if (trn.Qualif && !trn2.Qualif)
                    {
                        MarkInTournament = false;
                    }
                }
            }
            if (MarkInTournament)
            {
                p.TournamentBnk = trn.BnkNum;
                compet.TrnInWeek = (sbyte)TrnInWeek;
                compet.Playing = true;
            }
            // Slot codes: a seed of 0 or more; -3 for a qualifier entering a main draw; -4 for a
            // wildcard; -5 for the last direct acceptance when the category has a qualifying draw
            // for c; otherwise -1. Davis forces -1.
            if (ii == 0)
            {
                if (cat.TypeNum == CWorldTour.ECatType.e_Davis)
                {
                    compet.Seed = -1;
                }
                if (compet.Seed != -1)
                {
                    trn.Seed[SlotInDraw] = compet.Seed;
                }
                else if (compet.Qualified && !trn.Qualif)
                {
                    trn.Seed[SlotInDraw] = -3;
                }
                else if (compet.Wildcard)
                {
                    trn.Seed[SlotInDraw] = -4;
                }
                else if (PlayerNum == (int)trn.LastDirectAcceptance && cat.Qualif[c].Draw != 0)
                {
                    trn.Seed[SlotInDraw] = -5;
                }
                else
                {
                    trn.Seed[SlotInDraw] = -1;
                }
            }
            else
            {
                // The partner takes the same seed, qualified and wildcard status from the slot
                // code, and is recorded as the slot's partner.
                compet.Seed = ((trn.Seed[SlotInDraw] >= 0) ? trn.Seed[SlotInDraw] : (sbyte)(-1));
                compet.Qualified = (trn.Seed[SlotInDraw] == -3);
                compet.Wildcard = (trn.Seed[SlotInDraw] == -4);
                trn.Partner[SlotInDraw] = (short)PlayerNum;
            }
            trn.Rank[SlotInDraw][ii] = p.Compet[c].Rank[(int)cat.Tour][0].Pos;
            // Moves on to the partner; a negative partner ends the loop early.
            PlayerNum = (int)p.Partner[0];
            if (PlayerNum < 0)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Puts a late entrant into a non-Davis, non-Master tournament by taking an empty slot, a seed
    /// held by a worse-ranked player or a worst-ranked player's place. Returns the slot used, or -1
    /// when nothing was processed.
    /// </summary>
    internal int InsertPlayerInTournament(int PlayerNum, int TournamentBnk, bool Qualif, bool NextWeek = false, int ForCompet = -1, bool Wildcard = false, bool EndOfWeekQualif = false)
    {
        CWorldTour.STournamentBnk bnk = this.GetTourBnk(TournamentBnk);
        CWorldTour.SCategory cat = this.m_Category[(int)bnk.Category];
        int bestSlotInDraw = -1;
        if (cat.TypeRank != CWorldTour.ETypeRank.e_Davis && cat.TypeRank != CWorldTour.ETypeRank.e_Master)
        {
            SPlayerTour p = this.GetPlayerTour(PlayerNum);
            for (int c = 0; c < 2; c++)
            {
                CWorldTour.SCompetition compet = p.Compet[c];

                // At end of week the career Pos is used; otherwise the current rank Index is. A
                // lower value wins every comparison below.
                int charRank = (EndOfWeekQualif)
                    ? this.GetPlayerBnk(PlayerNum).Career[c][0].Pos[(int)cat.Tour][0]
                    : compet.Rank[(int)cat.Tour][0].Index;
                int partnerRank = -1;
                int partnerNum = -1;
                // With ForCompet -1, only competitions the player is playing are handled;
                // otherwise only ForCompet is.
                if (ForCompet == -1)
                {
                    if (!compet.Playing)
                        continue;
                }
                else if (c != ForCompet)
                    continue;

                if (c == 1)
                {
                    CAssert.Check(p.Partner[NextWeek ? 1 : 0] != -1, string.Empty);
                    SPlayerTour partner = this.GetPlayerTour(p.Partner[NextWeek ? 1 : 0]);
                    if (NextWeek)
                    {
                        bool found = false;
                        int partnerWCRank = -1;
                        // Finds next week's singles tournament for this bank, reads its last
                        // direct acceptance's index, and checks whether the partner is among the
                        // direct slots.
                        for (int w = 0; w < CWorldTour.es_MaxTournamentPerWeek; w++)
                        {
                            CWorldTour.STournamentWeek maybeNextTrn = this.m_TournamentOfNextWeek[w][0];
                            if (maybeNextTrn.BnkNum != TournamentBnk)
                                continue;
                            if (maybeNextTrn.LastDirectAcceptance != -1)
                                partnerWCRank = this.GetPlayerTour(maybeNextTrn.LastDirectAcceptance).Compet[0].Rank[(int)cat.Tour][0].Index;
                            for (int i = 0; i < bnk.DirectDraw[0]; i++)
                            {
                                int id = maybeNextTrn.GetPlayer(i);
                                if (id == p.Partner[NextWeek ? 1 : 0])
                                {
                                    found = true;
                                    break;
                                }
                            }
                            break;
                        }
                        // A partner missing from the direct draw is withdrawn, then re-entered in
                        // singles only within 10% of that index. With an index of 100, 95 enters
                        // normally, 105 as a wildcard, and 120 not at all.
                        if (!found)
                        {
                            if (p.Partner[NextWeek ? 1 : 0] != -1)
                            {
                                this.RemovePlayerFromTournament(p.Partner[NextWeek ? 1 : 0], CWorldTour.ECatType.e_None, 0, -1, true, -1, -1);
                                int partnerNextRank = partner.Compet[0].Rank[(int)cat.Tour][0].Index;
                                if (partnerWCRank != -1 && partnerNextRank <= (partnerWCRank * 1.1f))
                                {
                                    this.InsertPlayerInTournament(p.Partner[NextWeek ? 1 : 0], TournamentBnk, false, NextWeek, 0, (partnerNextRank > partnerWCRank));//Compet i=0 Wildcard test
                                }
                            }
                        }
                    }
                    // A partner with a lower index becomes the entrant. The original player
                    // becomes partnerNum, and charRank is recomputed.
                    if (p.Partner[NextWeek ? 1 : 0] != -1 && partner.Compet[c].Rank[(int)cat.Tour][0].Index < charRank)
                    {
                        partnerRank = charRank;
                        partnerNum = PlayerNum;
                        PlayerNum = p.Partner[NextWeek ? 1 : 0];
                        charRank = ((EndOfWeekQualif)
                            ? this.GetPlayerBnk(PlayerNum).Career[c][0].Pos[(int)cat.Tour][0]
                            : partner.Compet[c].Rank[(int)cat.Tour][0].Index);
                    }
                }
                for (int w = 0; w < CWorldTour.es_MaxTournamentPerWeek; w++)
                {
                    int trnInWeek;
                    if (Qualif)
                    {
                        CWorldTour.STournamentWeek nextTrn = this.m_TournamentOfNextWeek[w][c];
                        if (nextTrn.BnkNum != TournamentBnk)
                            continue;

                        // Stops when next week has no last direct acceptance, when the entrant
                        // ranks no worse than it, or when there is no qualifying draw for c.
                        // Otherwise it uses the qualifying tournament that PrevWeek points to.
                        if (nextTrn.LastDirectAcceptance == -1)
                            break;
                        CWorldTour.SCategory cat2 = this.m_Category[(int)this.m_TourBnk[(int)nextTrn.BnkNum].Category];
                        int nextWeekLDARank = this.GetPlayerTour(nextTrn.LastDirectAcceptance).Compet[c].Rank[(int)cat2.Tour][0].Index;
                        if (charRank <= nextWeekLDARank || cat2.Qualif[c].Draw == 0)
                            break;
                        trnInWeek = nextTrn.PrevWeek;
                        CAssert.Check(trnInWeek != -1, string.Empty);
                    }
                    else
                    {
                        trnInWeek = w;
                    }
                    CWorldTour.STournamentWeek trn = (NextWeek) ? this.m_TournamentOfNextWeek[trnInWeek][c] : this.m_TournamentOfWeek[trnInWeek][c];
                    if (trn.BnkNum != TournamentBnk)
                        continue;
                    CAssert.Check(trn.NbRound == trn.Round, string.Empty);
                    int worstRank = 0;
                    int bestRemoveRank = -1;
                    int allowedSeed = -1;
                    int bestSeed = -1;
                    // Next week, only the direct-entry slots are scanned.
                    for (int nbSlot = NextWeek ? bnk.DirectDraw[c] : trn.NbMatch * 2, i = 0; i < nbSlot; i++)
                    {
                        int id = trn.GetPlayer(i);
                        // allowedSeed keeps the latest empty slot. An empty slot is chosen unless
                        // a seed was already taken, and since bestRemoveRank is then negative,
                        // nobody is removed.
                        if (id <= -1)
                        {
                            allowedSeed = i;
                            if (bestSeed == -1)
                            {
                                bestRemoveRank = id;
                                bestSlotInDraw = i;
                            }
                        }
                        else
                        {
                            // Human players, or pairs with a human partner, are never evicted.
                            if (this.IsHuman(id) || (c == 1 && this.IsHuman((int)this.GetPlayerTour(id).Partner[0])))
                                continue;
                            int rank = this.GetPlayerTour(id).Compet[c].Rank[(int)cat.Tour][0].Index;
                            // In the current week, the entrant takes the seed of the best-ranked
                            // seeded player who still ranks worse than the entrant.
                            if (!NextWeek && rank > charRank && (int)trn.Seed[i] >= 0 && (bestSeed == -1 || rank < worstRank))
                            {
                                bestRemoveRank = id;
                                worstRank = rank;
                                bestSlotInDraw = i;
                                bestSeed = (int)trn.Seed[i];
                                continue;
                            }
                            // Until a seed or an empty slot is found, the player with the largest
                            // index becomes the eviction candidate, but never the last direct
                            // acceptance.
                            if (bestSeed == -1 && allowedSeed == -1 && (bestRemoveRank == -1 || rank > worstRank) && id != trn.LastDirectAcceptance)
                            {
                                {
                                    bestRemoveRank = id;
                                    worstRank = rank;
                                    bestSlotInDraw = i;
                                }
                            }
                        }
                    }
                    if (bestRemoveRank > -1)
                    {
                        this.RemovePlayerFromTournament(bestRemoveRank, CWorldTour.ECatType.e_None, c, bestSlotInDraw, NextWeek, -1, -1);
                    }
                    trn.PutPlayer(bestSlotInDraw, PlayerNum);
                    // Seed becomes -4 for a wildcard, otherwise the seed taken over (or -1 if
                    // none).
                    trn.Seed[bestSlotInDraw] = (sbyte)(Wildcard ? -4 : bestSeed);
                    // End-of-week entries only store ranks and partner in the draw. Current-week
                    // entries update the player and flag them. Next-week entries are only placed.
                    if (EndOfWeekQualif)
                    {
                        CAssert.Check(!NextWeek, string.Empty);
                        trn.Rank[bestSlotInDraw][0] = (short)charRank;
                        if (c == 1)
                        {
                            trn.Rank[bestSlotInDraw][1] = (short)partnerRank;
                            trn.Partner[bestSlotInDraw] = (short)partnerNum;
                        }
                    }
                    else if (!NextWeek)
                    {
                        this.GetPlayerTour(PlayerNum).Compet[c].Wildcard = Wildcard;
                        this.GetPlayerTour(PlayerNum).Compet[c].Seed = (sbyte)bestSeed;
                        this.FlagPlayerInDraw(trnInWeek, c, bestSlotInDraw, PlayerNum);
                    }
                    // Only the first tournament of the week with this bank is used.
                    break;
                }
            }
        }
        // bestSlotInDraw is not reset between competitions, so when both are handled it holds the
        // last one's slot.
        return bestSlotInDraw;
    }
    #endregion
}
