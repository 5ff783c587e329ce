/*
 * Rebuilds one player's week-by-week career view for a shown year from stored tournament results,
 * and writes, locks and tracks World Tour save files. RebuildPlayerCareer clears the shared menu
 * career and review tables and fills weekly ranking positions from the ranking databases. It then
 * walks each tournament's main draw and qualifying, finds the player in the stored result, counts
 * wins and losses and calls RebuildCareer with the round the player went out. RebuildCareer turns
 * that round into points and prize money on one SCareer week, either the menu copy (History) or
 * the player's own career. Save writes a header and then a fixed run of chunks, while UnLock
 * rewrites the headers of existing saves so that Locked reads them as locked or unlocked.
 */
using System;
using System.IO;
using UnityEngine;

internal partial class CWorldTour
{
    /// <summary>
    /// Records one tournament result on a career week. Round counts forward from the first round
    /// and becomes lostRound, counted back from the end: 0 is the title and NbRound is a
    /// first-round exit. Round 10 is passed through unchanged and skips ranking points. CareerWeek
    /// is a backwards week index (0 is the latest week). Values of 52 or more only credit a
    /// qualifier's points to the main-draw week. History writes to m_MenuCareer and m_MenuReview
    /// instead of the player's own data.
    /// </summary>
    internal void RebuildCareer(int PlayerNum, int CareerWeek, int YearIndex, CWorldTour.STournamentWeek Trn, int Round, bool History = false, bool Bronze = false)
    {
        CWorldTour.STournamentBnk tourBnk = GetTourBnk(Trn.BnkNum);
        CWorldTour.SCategory category = m_Category[(int)tourBnk.Category];
        int n;
        int partnerNum = -1;
        int slot = 0;
        // For doubles and Masters, finds the player's first-round slot. RoundToMatch[1] is the
        // index of the first round-1 match, so RoundToMatch[1]*2 is the number of first-round
        // slots. Slot n sits in match n>>1 on side n&1. The slot is reused below for the Masters
        // seed.
        if (Trn.Competition == 1 || category.TypeNum == CWorldTour.ECatType.e_Masters)
        {
            for (n = 0; n < Trn.RoundToMatch[1] * 2; n++)
            {
                if (Trn.Match[n >> 1].Player[n & 1] == PlayerNum || Trn.Partner[n] == PlayerNum)
                {
                    slot = n;
                    break;
                }
            }
            CAssert.Check(n < Trn.RoundToMatch[1] * 2, string.Empty);
            // The partner is whichever of the two slot occupants is not PlayerNum.
            partnerNum = ((Trn.Partner[slot] != PlayerNum) ? Trn.Partner[slot] : Trn.Match[slot >> 1].Player[slot & 1]);
        }
        // Runs once for singles and twice for doubles. The second pass swaps in the partner so the
        // same result lands on the partner's career too.
        for (n = 0; n < Trn.Competition + 1; n++)
        {
            if (n == 1)
            {
                if (History || partnerNum == -1)
                {
                    break;
                }
                CToo.Swap<int>(ref partnerNum, ref PlayerNum);
                // After the swap, the partner takes the RealWin value of the player handled in the
                // first pass, so both get the same first-round-point rule.
                GetPlayerBnk(PlayerNum).RealWin = GetPlayerBnk(partnerNum).RealWin;
            }
            // Inactive players keep no live career, but history rebuilds still count them.
            if (!GetPlayerTour(PlayerNum).Active && !History)
            {
                continue;
            }
            // Example: NbRound 5, lost in round 3, gives lostRound 2; winning the final passes
            // Round 5 and gives 0.
            int lostRound = (Round != 10) ? (Trn.NbRound - Round) : Round;
            if (category.TypeNum == CWorldTour.ECatType.e_Davis)
            {
                lostRound = Round;
                // Davis rounds are already counted from the end. A Round 1 result for a country
                // flagged Winner is turned into 0, the title.
                if (Round == 1 && m_Country[(int)GetPlayerBnk(PlayerNum).Country].Winner)
                {
                    lostRound--;
                }
            }
            SPlayerTour playerTour = GetPlayerTour(PlayerNum);
            CPlayerBnk playerBnk = GetPlayerBnk(PlayerNum);
            bool otherTournament = false;
            // Weeks past 51 are clamped so that an entry can still be read. The writes below check
            // CareerWeek < 52 themselves.
            SCareer career = History ? m_MenuCareer[Mathf.Min(51, CareerWeek)] : playerBnk.Career[Trn.Competition][Mathf.Min(51, CareerWeek)];
            bool isJunior = playerBnk.IsJunior();
            // A human who started on the junior tour still counts as a junior for prize money. If
            // never switched to pro, this lasts while the season year is at most Date[2] + 18.
            // Otherwise it lasts up to the switch date, coded as YearIndex*100 + week (year index
            // 3, week 12 gives 312).
            if (playerTour.Human && !isJunior)
            {
                CCoach.SHumanExtra humanExtra = GetHumanExtra(playerTour);
                if (humanExtra.StartedTour == ETour.e_Tour_Junior)
                {
                    if (humanExtra.SwitchedToProDate == 0)
                    {
                        if (m_Global.StartYear + YearIndex <= playerBnk.Date[2] + 18)
                        {
                            isJunior = true;
                        }
                    }
                    else if (YearIndex * 100 + tourBnk.Week <= humanExtra.SwitchedToProDate)
                    {
                        isJunior = true;
                    }
                }
            }
            if (Bronze)
            {
                career.Set(SCareer.EFlag.e_Bronze);
            }
            if (CareerWeek < 52)
            {
                // The week already holds a different tournament's real result. LostRound 11 marks
                // the placeholder written by the forced-entry step in RebuildPlayerCareer, which
                // may be replaced.
                otherTournament = (career.TournamentBnk != -1 && career.LostRound != 11 && career.TournamentBnk != Trn.BnkNum);
                if (!otherTournament)
                {
                    if (career.TournamentBnk != -1 && career.LostRound == 11)
                    {
                        // Replacing a placeholder also drops the forced flag that came with it.
                        career.Clear(category.GetForcedFlag());
                    }
                    career.TournamentBnk = Trn.BnkNum;
                    career.LostRound = (sbyte)lostRound;
                    career.Partner = (short)partnerNum;
                    if (Trn.Qualif)
                    {
                        career.Set(SCareer.EFlag.e_Qualif);
                    }
                }
            }
            // gainRound keeps the real round for prize money, even when lostRound is changed for
            // ranking points below.
            int gainRound = lostRound;
            // A player with no real win (for example, one who only advanced on a bye) gets
            // first-round ranking points wherever they went out. Winners and round-10 results keep
            // their value.
            if (category.TypeNum != CWorldTour.ECatType.e_Davis && !playerBnk.RealWin && lostRound != 0 && lostRound != 10)
            {
                lostRound = Trn.NbRound;
            }
            if (lostRound != 10)
            {
                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < 2; j++)
                    {
                        int points;
                        // Column 7 of the point table holds the first-round value. Other rounds
                        // index the table directly by lostRound.
                        if (lostRound == Trn.NbRound)
                        {
                            points = category.Point[i][j][Trn.Qualif ? 1 : 0][7];
                        }
                        else
                        {
                            points = category.Point[i][j][Trn.Qualif ? 1 : 0][lostRound];
                        }
                        if (CareerWeek < 52)
                        {
                            if (!otherTournament)
                            {
                                career.Points[i][j] = (short)points;
                            }
                            else if (category.TypeNum != CWorldTour.ECatType.e_Davis && Trn.Qualif && lostRound != 0)
                            {
                                var individualPoints = career.QualifPoints[i];
                                int index = j;
                                individualPoints[index] += (sbyte)points;
                            }
                        }
                        // A qualifier who won the qualifying earns points on the main-draw week.
                        // Career weeks run backwards, so the main-draw week is NbWeek[0] earlier
                        // in index. Example: Week 20, NbWeek[0] 2 gives qualifying index 33 and
                        // main-draw index 31.
                        if (category.TypeNum != CWorldTour.ECatType.e_Davis && Trn.Qualif && lostRound == 0 && CareerWeek >= tourBnk.NbWeek[0])
                        {
                            int qualifWeek = CareerWeek - tourBnk.NbWeek[0];
                            if (qualifWeek < 52)
                            {
                                SCareer qualifCareer = History ? m_MenuCareer[qualifWeek] : playerBnk.Career[Trn.Competition][qualifWeek];
                                if (qualifCareer.TournamentBnk == Trn.BnkNum)
                                {
                                    // If the qualifying week has no entry of its own for this
                                    // event, the points are added straight into the main draw's
                                    // Points. Otherwise they are kept apart in its QualifPoints.
                                    if (CareerWeek >= 52 || career.TournamentBnk != Trn.BnkNum)
                                    {
                                        var individualPoints = qualifCareer.Points[i];
                                        int index = j;
                                        individualPoints[index] += (short)points;
                                    }
                                    else
                                    {
                                        qualifCareer.QualifPoints[i][j] = (sbyte)points;
                                    }
                                }
                            }
                        }
                    }
                }
                // Only main-draw titles count in the history title totals; qualifying wins do not.
                if (History && lostRound == 0 && !Trn.Qualif)
                {
                    m_MenuReview[(int)((sbyte)category.Tour)][Trn.Competition].NbTitle[(int)((sbyte)category.TypeRank)] += 1;
                }
            }
            if (CareerWeek < 52)
            {
                int gain = 0;
                if (Trn.Qualif)
                {
                    // A negative gainRound yields no qualifying prize.
                    gain = ((gainRound >= 0) ? tourBnk.GainQualif[gainRound] : 0);
                }
                else if (category.TypeNum == CWorldTour.ECatType.e_Masters)
                {
                    // Masters prize money is the knockout-round prize, if the player reached one,
                    // plus a per-win group prize times MatchWon, plus the fixed entry at index
                    // NbRound+1. Group wins and losses also add ranking points from columns 3 and
                    // 7.
                    int seed = Trn.Seed[slot];
                    CWorldTour.SMasterResult masterResult = tourBnk.MasterResult[Trn.Competition][seed];
                    if (gainRound < (int)tourBnk.NbRound[Trn.Competition])
                    {
                        gain = tourBnk.Gain[gainRound];
                    }
                    gain += tourBnk.Gain[(int)tourBnk.NbRound[Trn.Competition]] * (int)masterResult.MatchWon + tourBnk.Gain[(int)(tourBnk.NbRound[Trn.Competition] + 1)];
                    for (int k = 0; k < 2; k++)
                    {
                        for (int l = 0; l < 2; l++)
                        {
                            career.Points[k][l] += (short)(category.Point[k][l][0][3] * (int)masterResult.MatchWon);
                            career.Points[k][l] += (short)(category.Point[k][l][0][7] * (int)masterResult.MatchLost);
                        }
                    }
                }
                else
                {
                    gain = tourBnk.Gain[gainRound];
                }
                // Juniors earn no prize money. The amount is scaled by GainType and then cut to
                // 20% for doubles. Example: 10000 with GainType 8364 gives 12000, and 2400 in
                // doubles.
                if (!isJunior)
                {
                    if (tourBnk.GainType == 8364u)
                    {
                        gain = (int)((float)gain * 1.2f);
                    }
                    else if (tourBnk.GainType == 163u)
                    {
                        gain = (int)((float)gain * 1.5f);
                    }
                    if (Trn.Competition == 1)
                    {
                        gain = (int)((float)gain * 0.2f);
                    }
                    // History totals take the gain even when the week already belongs to another
                    // tournament; the career week does not.
                    if (History)
                    {
                        m_MenuReview[(int)((sbyte)category.Tour)][Trn.Competition].Gain += gain;
                    }
                    if (!otherTournament)
                    {
                        career.Gain += gain;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills m_MenuCareer with the shown year's weeks, index k holding calendar week 52-k, and
    /// m_MenuReview with win, loss, title and prize totals. The player, year and competition act as
    /// a cache key: a call with the same three values returns without rebuilding.
    /// </summary>
    internal void RebuildPlayerCareer(int PlayerNum, int ShowYear, int c)
    {
        if (PlayerNum == m_MenuCareerPlayerNum && ShowYear == m_MenuCareerShowYear && c == m_MenuCareerCompetition)
        {
            return;
        }
        m_MenuCareerPlayerNum = PlayerNum;
        m_MenuCareerShowYear = ShowYear;
        m_MenuCareerCompetition = c;
        // m_RankOlderWeek keeps, per tour, the ranks of the three weeks just before the career
        // window: column 0 is week 0 of the shown year, and columns 1 and 2 are weeks 51 and 50 of
        // the year before. -1 means unknown.
        CArray.Fill<int>(CWorldTour.m_RankOlderWeek, -1);
        int idx;
        SPlayerTour playerTour = GetPlayerTour(PlayerNum);
        CPlayerBnk playerBnk = GetPlayerBnk(PlayerNum);
        CArray.Clear<CWorldTour.SRankDb>(CWorldTour.m_pRankDb);
        foreach (SCareer career in m_MenuCareer)
        {
            career.Clear();
        }
        foreach (CWorldTour.SReview[] reviews in m_MenuReview)
        {
            foreach (CWorldTour.SReview review in reviews)
            {
                review.Clear();
            }
        }
        // Pass 0 reads the year before the shown year and pass 1 reads the shown year. For
        // ShowYear 0 the first pass is skipped, so the older-week ranks stay -1.
        for (int pass = 0; pass < 2; pass++)
        {
            int year = ShowYear - 1 + ((pass != 0) ? 1 : 0);
            if (year >= 0)
            {
                for (int tour = 0; tour < 2; tour++)
                {
                    CWorldTour.m_pRankDb[tour] = GetPlayerRankForYear(PlayerNum, (ETour)((sbyte)tour), year);
                }
                int lastWeek;
                if (pass == 0)
                {
                    int firstWeek = 51;
                    lastWeek = 50;
                    int week = firstWeek;
                    int slot = 1;
                    while (week >= lastWeek)
                    {
                        for (idx = 0; idx < 2; idx++)
                        {
                            // Slot 1 gets week 51 and slot 2 gets week 50.
                            CWorldTour.m_RankOlderWeek[idx, slot] = ((CWorldTour.m_pRankDb[idx] != null) ? CWorldTour.m_pRankDb[idx].Info[week][c][0].Pos : -1);
                        }
                        week--;
                        slot++;
                    }
                }
                else
                {
                    lastWeek = 51;
                    int firstWeek = 0;
                    int week = firstWeek;
                    int slot = lastWeek;
                    while (week <= lastWeek)
                    {
                        // Week w maps to career index (52-w) % 52: week 1 goes to 51 and week 51
                        // goes to 1. Each week's result fields are reset here, before any
                        // tournament is replayed.
                        SCareer weekCareer = m_MenuCareer[(slot + 1) % 52];
                        weekCareer.LostRound = -1;
                        weekCareer.TournamentBnk = -1;
                        weekCareer.Partner = -1;
                        // Week 0 would map to index 0, which is filled below with the end-of-year
                        // rank. Its rank goes into column 0 of the older-week table instead.
                        if (slot + 1 >= 52)
                        {
                            for (int tour = 0; tour < 2; tour++)
                            {
                                CWorldTour.m_RankOlderWeek[tour, 0] = ((CWorldTour.m_pRankDb[tour] != null) ? CWorldTour.m_pRankDb[tour].Info[week][c][0].Pos : -1);
                            }
                        }
                        else
                        {
                            for (int tour = 0; tour < 2; tour++)
                            {
                                for (idx = 0; idx < 2; idx++)
                                {
                                    weekCareer.Pos[tour][idx] = ((CWorldTour.m_pRankDb[tour] != null) ? CWorldTour.m_pRankDb[tour].Info[week][c][idx].Pos : -1);
                                }
                            }
                        }
                        week++;
                        slot--;
                    }
                }
            }
        }
        // Index 0 shows the rank after the shown year. This is the live rank when that year has
        // just ended, week 0 of the next year's database for older years, and week 51 of the shown
        // year otherwise.
        if (ShowYear == m_Global.YearIndex - 1 && m_Global.Week == 1)
        {
            for (int tour = 0; tour < 2; tour++)
            {
                for (idx = 0; idx < 2; idx++)
                {
                    m_MenuCareer[0].Pos[tour][idx] = (playerTour.Active ? playerTour.Compet[c].Rank[tour][idx].Pos : -1);
                }
            }
        }
        else if (ShowYear < m_Global.YearIndex)
        {
            for (int tour = 0; tour < 2; tour++)
            {
                CWorldTour.m_pRankDb[tour] = GetPlayerRankForYear(PlayerNum, (ETour)((sbyte)tour), ShowYear + 1);
                for (idx = 0; idx < 2; idx++)
                {
                    m_MenuCareer[0].Pos[tour][idx] = ((CWorldTour.m_pRankDb[tour] != null) ? CWorldTour.m_pRankDb[tour].Info[0][c][idx].Pos : -1);
                }
            }
        }
        else
        {
            for (int tour = 0; tour < 2; tour++)
            {
                CWorldTour.m_pRankDb[tour] = GetPlayerRankForYear(PlayerNum, (ETour)((sbyte)tour), ShowYear);
                for (idx = 0; idx < 2; idx++)
                {
                    m_MenuCareer[0].Pos[tour][idx] = ((CWorldTour.m_pRankDb[tour] != null) ? CWorldTour.m_pRankDb[tour].Info[51][c][idx].Pos : -1);
                }
            }
        }
        // Stage 0 replays main draws and stage 1 replays qualifying. Davis ties appear in stage 1
        // only when their round is within the qualifying round count. Other events are skipped
        // when the needed draw is empty for this competition.
        for (int stage = 0; stage < 2; stage++)
        {
            int carryWeek = -1;
            for (int trn = 0; trn < m_NbTournament; trn++)
            {
                CWorldTour.STournamentBnk tourBnk = GetTourBnk(trn);
                CWorldTour.SCategory category = m_Category[(int)tourBnk.Category];
                if (category.TypeNum == CWorldTour.ECatType.e_Davis)
                {
                    if (stage != 0 && m_Davis[0].NbRound - (int)tourBnk.DavisRound > (int)m_Category[(int)tourBnk.Category].Qualif[0].NbRound)
                    {
                        continue;
                    }
                }
                else if ((stage != 0 && category.Qualif[c].Draw == 0) || (stage == 0 && tourBnk.NbRound[c] == 0))
                {
                    continue;
                }
                int year = ShowYear;
                // Qualifying ends the week before the tournament, and a main draw ends NbWeek[0]-1
                // weeks after it starts. An end past week 52 means the result is stored under the
                // year before.
                int endWeek = (int)(tourBnk.Week + ((stage != 0 && category.TypeNum != CWorldTour.ECatType.e_Davis) ? -1 : tourBnk.NbWeek[stage] - 1));
                if (endWeek > 52)
                {
                    year--;
                }
                int careerWeek;
                if (carryWeek == -1)
                {
                    // Example: endWeek 10 gives career index 42.
                    careerWeek = CMath.Modulo(52 - endWeek, 52);
                }
                else
                {
                    careerWeek = carryWeek;
                    year--;
                }
                // Tournament years are activated by absolute year, so the year index is offset by
                // StartYear.
                if (year >= 0 && tourBnk.IsActive(year + m_Global.StartYear))
                {
                    CWorldTour.STournamentDbHeader dbHeader = tourBnk.DbHeader[c][stage];
                    CByteBuffer resultDb = m_pTournamentResultDb[year];
                    // The base offset is set to this event's record for the year before its player
                    // table is scanned.
                    CByteBuffer.SetBaseOffset(dbHeader.Offset[year]);
                    int partnerNum = -1;
                    // Looks for the player in the entry table. In doubles the player may be listed
                    // only as a partner, and then the listed player is kept as partnerNum. Ending
                    // with idx equal to NbPlayer means the player did not play.
                    for (idx = 0; idx < (int)dbHeader.NbPlayer; idx++)
                    {
                        if (resultDb.GetShort((int)dbHeader.OffsetPlayer, idx) == PlayerNum)
                        {
                            break;
                        }
                        if (c == 1 && resultDb.GetShort((int)dbHeader.OffsetPartner, idx) == PlayerNum)
                        {
                            partnerNum = (int)resultDb.GetShort((int)dbHeader.OffsetPlayer, idx);
                            break;
                        }
                    }
                    if (idx != (int)dbHeader.NbPlayer)
                    {
                        int drawPos = idx;
                        CWorldTour.STournamentWeek tournamentResult = GetTournamentResult(trn, c, stage != 0, year, 0, false);
                        int startRound = 0;
                        if (category.TypeNum == CWorldTour.ECatType.e_Masters)
                        {
                            // The knockout phase starts at round Draw/2 - 1 (Draw 8 gives round
                            // 3). A player found there reached the knockout with at least one real
                            // win. Otherwise only the group stage is recorded, with the special
                            // Round 10.
                            int groupRound = tourBnk.Draw[c] / 2 - 1;
                            int groupSlots = (int)(tournamentResult.RoundToMatch[groupRound + 1] - tournamentResult.RoundToMatch[groupRound]);
                            for (idx = 0; idx < groupSlots * 2; idx++)
                            {
                                int player = (int)tournamentResult.Match[(int)tournamentResult.RoundToMatch[groupRound] + (idx >> 1)].Player[idx & 1];
                                if (PlayerNum == player || (c == 1 && partnerNum == player))
                                {
                                    break;
                                }
                            }
                            if (idx != groupSlots * 2)
                            {
                                drawPos = idx;
                                GetPlayerBnk(PlayerNum).RealWin = true;
                                startRound = groupRound;
                            }
                            else
                            {
                                RebuildCareer(PlayerNum, careerWeek, year, tournamentResult, 10, true, false);
                                startRound = -1;
                            }
                            // Every match before the knockout round is a group match and is
                            // tallied as a win or loss.
                            for (idx = 0; idx < (int)tournamentResult.RoundToMatch[groupRound]; idx++)
                            {
                                CWorldTour.SMatch match = tournamentResult.Match[idx];
                                int winner = (int)match.Player[(int)match.Winner];
                                int loser = (int)match.Player[(int)(match.Winner ^ 1)];
                                if (winner == PlayerNum || (c == 1 && winner == partnerNum))
                                {
                                    var nbWin = m_MenuReview[(int)((sbyte)category.Tour)][tournamentResult.Competition].NbWin;
                                    int typeRank = (int)((sbyte)category.TypeRank);
                                    nbWin[typeRank] += 1;
                                }
                                else if (loser == PlayerNum || (c == 1 && loser == partnerNum))
                                {
                                    var nbLoss = m_MenuReview[(int)((sbyte)category.Tour)][tournamentResult.Competition].NbLoss;
                                    int typeRank = (int)((sbyte)category.TypeRank);
                                    nbLoss[typeRank] += 1;
                                }
                            }
                        }
                        else if (category.TypeNum == CWorldTour.ECatType.e_Davis)
                        {
                            int davisRound;
                            if (stage != 0)
                            {
                                // Converts the tie's round into a count from the end. For stage 1
                                // this is shifted by the difference between the two Davis round
                                // counts.
                                davisRound = m_Davis[stage].NbRound - (int)tourBnk.DavisRound + (m_Davis[0].NbRound - m_Davis[stage].NbRound);
                            }
                            else
                            {
                                davisRound = m_Davis[0].NbRound - (int)tourBnk.DavisRound;
                            }
                            if (davisRound == 1)
                            {
                                // Runs before RebuildCareer, whose Round 1 case checks the
                                // country's Winner flag.
                                FlagWinningDavisCountry(year, stage != 0);
                            }
                            playerBnk.RealWin = true;
                            RebuildCareer(PlayerNum, careerWeek, year, tournamentResult, davisRound, true, false);
                            startRound = -1;
                            // Every rubber in the tie is tallied, since the tie has no bracket to
                            // walk.
                            for (idx = 0; idx < (int)tournamentResult.NbMatch; idx++)
                            {
                                CWorldTour.SMatch match = tournamentResult.Match[idx];
                                int winner = (int)match.Player[(int)match.Winner];
                                int loser = (int)match.Player[(int)(match.Winner ^ 1)];
                                if (winner == PlayerNum || (c == 1 && winner == partnerNum))
                                {
                                    var nbWin2 = m_MenuReview[(int)((sbyte)category.Tour)][tournamentResult.Competition].NbWin;
                                    int typeRank = (int)((sbyte)category.TypeRank);
                                    nbWin2[typeRank] += 1;
                                }
                                else if (loser == PlayerNum || (c == 1 && loser == partnerNum))
                                {
                                    var nbLoss2 = m_MenuReview[(int)((sbyte)category.Tour)][tournamentResult.Competition].NbLoss;
                                    int typeRank = (int)((sbyte)category.TypeRank);
                                    nbLoss2[typeRank] += 1;
                                }
                            }
                        }
                        if (startRound != -1)
                        {
                            // RealWin starts false and becomes true only on a win against a real
                            // opponent (loser >= 0). This drives the first-round-point rule in
                            // RebuildCareer.
                            playerBnk.RealWin = false;
                            for (idx = startRound; idx < (int)tournamentResult.NbRound; idx++)
                            {
                                int lostRound = idx;
                                int nextRound = idx + 1;
                                // The slot index is halved before each round, so at each round it
                                // gives the player's match within that round.
                                drawPos >>= 1;
                                CWorldTour.SMatch match = tournamentResult.Match[(int)tournamentResult.RoundToMatch[idx] + drawPos];
                                if (match.Winner != -1)
                                {
                                    int winner = (int)match.Player[(int)match.Winner];
                                    int loser = (int)match.Player[(int)(match.Winner ^ 1)];
                                    // An empty match with no players ends the walk.
                                    if (winner < 0)
                                    {
                                        CAssert.Check(loser < 0, string.Empty);
                                        break;
                                    }
                                    if (winner == PlayerNum || (c == 1 && winner == partnerNum))
                                    {
                                        if (loser >= 0)
                                        {
                                            playerBnk.RealWin = true;
                                            var nbWin3 = m_MenuReview[(int)((sbyte)category.Tour)][tournamentResult.Competition].NbWin;
                                            int typeRank2 = (int)((sbyte)category.TypeRank);
                                            nbWin3[typeRank2] += 1;
                                        }
                                        // Winning the last round passes Round NbRound, which
                                        // RebuildCareer turns into lostRound 0.
                                        if (idx == (int)(tournamentResult.NbRound - 1))
                                        {
                                            RebuildCareer(PlayerNum, careerWeek, year, tournamentResult, nextRound, true, false);
                                        }
                                    }
                                    else
                                    {
                                        CAssert.Check(loser == PlayerNum || (c == 1 && loser == partnerNum), string.Empty);
                                        if (loser == PlayerNum || (c == 1 && loser == partnerNum))
                                        {
                                            bool bronze = false;
                                            // An Olympic semifinal loser who won the bronze match,
                                            // the second match of the last round, is recorded one
                                            // round further with the bronze flag. Example: NbRound
                                            // 6 and a loss at idx 4 pass Round 5, so lostRound is
                                            // 1.
                                            if (category.TypeNum == CWorldTour.ECatType.e_Olympics && idx == (int)(tournamentResult.NbRound - 2))
                                            {
                                                match = tournamentResult.Match[(int)tournamentResult.RoundToMatch[idx + 1] + 1];
                                                if (match.Winner != -1 && (int)match.Player[(int)match.Winner] == PlayerNum)
                                                {
                                                    lostRound++;
                                                    bronze = true;
                                                }
                                            }
                                            RebuildCareer(PlayerNum, careerWeek, year, tournamentResult, lostRound, true, bronze);
                                            var nbLoss3 = m_MenuReview[(int)((sbyte)category.Tour)][tournamentResult.Competition].NbLoss;
                                            int typeRank3 = (int)((sbyte)category.TypeRank);
                                            nbLoss3[typeRank3] += 1;
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        // For forced-rank categories, checks the player's rank 1+NbWeek[0] weeks
                        // before the event. Example: index 50 with NbWeek 1 gives index 52, which
                        // is read from older-week column 0. A rank inside the direct draw, or a
                        // Masters week already holding this event, marks the week as a forced
                        // entry.
                        if (stage == 0 && category.ForcedRank && careerWeek < 52)
                        {
                            SCareer forcedCareer = m_MenuCareer[careerWeek];
                            int weekOffset = 1 + (int)tourBnk.NbWeek[stage];
                            int rank = (careerWeek < 52 - weekOffset) ? m_MenuCareer[careerWeek + weekOffset].Pos[(int)((sbyte)category.Tour)][0] : ((int)CWorldTour.m_RankOlderWeek[(int)((sbyte)category.Tour), careerWeek + weekOffset - 52]);
                            if (rank == -1)
                            {
                                continue;
                            }
                            if (rank >= (int)tourBnk.DirectDraw[c] && category.TypeNum != CWorldTour.ECatType.e_Masters)
                            {
                                continue;
                            }
                            if (category.TypeNum == CWorldTour.ECatType.e_Masters && (int)forcedCareer.TournamentBnk != (int)tournamentResult.BnkNum)
                            {
                                continue;
                            }
                            forcedCareer.Set(category.GetForcedFlag());
                            if (forcedCareer.TournamentBnk == -1)
                            {
                                forcedCareer.TournamentBnk = tournamentResult.BnkNum;
                                // LostRound 11 marks a week that holds only the forced flag.
                                // RebuildCareer may replace it with a real result.
                                forcedCareer.LostRound = 11;
                            }
                        }
                        // A qualifying event that falls in career week 0 or 1 is replayed once for
                        // the previous year's edition. That replay uses index 52 or 53, so only
                        // the main-draw credit in RebuildCareer applies. On the replay careerWeek
                        // is above 1, which clears carryWeek.
                        if (careerWeek <= 1 && stage != 0)
                        {
                            trn--;
                            carryWeek = 52 + careerWeek;
                        }
                        else
                        {
                            carryWeek = -1;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A negative player bank count marks a locked header.
    /// </summary>
    internal bool Locked(CWorldTour.SSaveHeader Header)
    {
        return Header.NbPlayerBnk < 0;      // UnLock flips NbPlayerBnk and NbTournament
    }

    /// <summary>
    /// Visits every .sav file in the profile folder and its WTA subfolder. Each file whose header
    /// carries the expected label and whose lock state differs from Locking has its header
    /// rewritten in place. XOR with the same negative constant toggles the sign bit of both counts,
    /// and applying it again restores them. The header is loaded into the shared m_SaveHeader
    /// field, which replaces its content.
    /// </summary>
    internal void UnLock(bool Locking = true)
    {
        for (int i = 0; i < 2; i++)
        {
            string folder = CGameSys.m_Profile;
            if (i != 0)
            {
                folder += "/WTA";     // as AddPathToProfile(Name, "WTA")
            }
            string[] files = CTooFile.FindFilesDirect(folder, "*.sav", true, false, false);
            foreach (string path in files)
            {
                ushort chunkId;
                int chunkSize;
                int chunkIndex;
                CTooFile file = CTooFile.Open(path, FileAccess.ReadWrite, true);
                if (file != null)
                {
                    file.GetChunkInfo(out chunkId, out chunkSize, out chunkIndex);
                    if (chunkId == 18688)
                    {
                        m_SaveHeader.Load(file, chunkIndex);
                        if (m_SaveHeader.Label == "TEM2SAV2b" && this.Locked(m_SaveHeader) != Locking)
                        {
                            m_SaveHeader.NbPlayerBnk = (short)((int)m_SaveHeader.NbPlayerBnk ^ -3207);
                            m_SaveHeader.NbTournament = (short)((int)m_SaveHeader.NbTournament ^ -3207);
                            // The header chunk is rewritten from the start of the file at its
                            // original chunk index.
                            file.Seek(0L, SeekOrigin.Begin);
                            WriteChunk(file, EChunk.e_Chunk_Header, chunkIndex, null);
                        }
                    }
                    file.Close();
                }
            }
        }
    }

    /// <summary>
    /// Keeps a most-recent-first list of saved game paths. Switching between the two tours empties
    /// the list. Otherwise entries shift down one place, the oldest drops off, and an older copy of
    /// Name is blanked. Example: [A,B,C] saving B gives [B,A,null].
    /// </summary>
    internal void SetLastSavedGame(string Name, bool Wta)
    {
        if (Wta != m_PrevSavedGameWta)
        {
            CArray.Clear<string>(m_LastSavedGame);
            m_PrevSavedGameWta = Wta;
        }
        else
        {
            for (int i = m_LastSavedGame.Length - 1; i > 0; i--)
            {
                m_LastSavedGame[i] = m_LastSavedGame[i - 1];
                if (m_LastSavedGame[i] == Name)
                {
                    m_LastSavedGame[i] = null;
                }
            }
        }
        m_LastSavedGame[0] = Name;
    }

    /// <summary>
    /// Returns false if the game is shutting down, the file can't be created or a write fails. A
    /// match in progress saves only the match file and the ini backup, and writes no tour file.
    /// </summary>
    internal bool Save(string FileName = "WT_Current.Sav", ESaveMatch InMatch = ESaveMatch.e_No)
    {
        if (CGameTe.m_MainThreadEnded)
        {
            return false;
        }
        if (!CToo.m_Ini.GetBool("WT_Intern", "DoNotImport", false))
        {
            ImportFromMenu(false, "WorldTour");
        }
        // If the last save was made during a match and that match still reloads, the save is
        // treated as a paused match so its match file is written again.
        if (InMatch == ESaveMatch.e_No && CToo.m_Ini.GetBool("WT_Sav", "InMatch", false) && LoadMatch("LastLoaded.match", true))
        {
            InMatch = ESaveMatch.e_Paused;
        }
        if (InMatch != ESaveMatch.e_No)
        {
            SaveMatch(FileName, true);
            CToo.m_Ini.SetValue("WT_Sav", "InMatch", 1.0);
        }
        else
        {
            CToo.m_Ini.SetValue("WT_Sav", "InMatch", 0.0);
        }
        string path = CGameSys.AddPathToProfile(FileName, this.m_WTA ? "WTA" : null);
        // The WT_Sav ini section is backed up next to the save path before the tour file is
        // written.
        CMenuManagerSys.BackupIniSection("WT_Sav", path, false, null, false, true, true, false);
        if (InMatch == ESaveMatch.e_InProgress)
        {
            return true;
        }
        CTooFile saveFile = CTooFile.Create(path);
        if (saveFile == null)
        {
            Debug.LogWarningFormat("Warning: can't create Savefile '{0}' for WorldTour !!\n", new object[]
            {
                path
            });
            return false;
        }
        // Each later path through the save, success or failure, calls CLoop.Exit for this loop.
        CLoop.Enter(ELoop.e_Loop_Save);
        SetLastSavedGame(path, this.m_WTA);
        CCoach coach = m_Coach[0];
        m_SaveHeader.Clear();
        // The header records the first tournament found for a human, checking singles before
        // doubles. The outer loop stops at the first human who has one.
        for (int i = 0; i < m_NbPlayerHuman; i++)
        {
            SPlayerTour humanTour = GetHumanTour(i, -1);
            int j;
            for (j = 0; j < 2; j++)
            {
                if (humanTour.Compet[j].TrnInWeek != -1)
                {
                    CWorldTour.STournamentWeek trnWeek = m_TournamentOfWeek[(int)humanTour.Compet[j].TrnInWeek][j];
                    m_SaveHeader.Round = trnWeek.Round;
                    m_SaveHeader.Qualif = trnWeek.Qualif;
                    m_SaveHeader.c = (sbyte)j;
                    m_SaveHeader.TrnBnkNum = trnWeek.BnkNum;
                    break;
                }
            }
            if (j < 2)
            {
                break;
            }
        }
        CPlayerBnk humanBnk = GetHumanBnk(0, -1);
        m_SaveHeader.Label = "TEM2SAV2b";
        m_SaveHeader.Name = humanBnk.Name;
        m_SaveHeader.ShortName = humanBnk.ShortName;
        m_SaveHeader.VeryShortName = humanBnk.VeryShortName;
        m_SaveHeader.Time = DateTime.Now;
        m_SaveHeader.RealYear = (short)m_Global.RealYear;
        m_SaveHeader.Week = (sbyte)m_Global.RealWeek;
        // A DayOfWeek of 8 or more is stored as day 1.
        m_SaveHeader.Day = (sbyte)((m_Global.DayOfWeek < 8) ? m_Global.DayOfWeek : 1);
        m_SaveHeader.NbCoach = 1;
        m_SaveHeader.NbTournament = (short)m_NbTournament;
        m_SaveHeader.NbPlayerBnk = (short)m_NbPlayerBnk;
        m_SaveHeader.NbPlayerTotal = (short)m_NbPlayerTotal;
        m_SaveHeader.NbPlayerHuman = (short)m_NbPlayerHuman;
        m_SaveHeader.NbCreatedHuman = (short)m_NbCreatedHuman;
        m_SaveHeader.MaxTournament = (short)m_MaxTournament;
        m_SaveHeader.MaxPlayer = (short)m_MaxPlayerTotal;
        m_SaveHeader.Wta = this.m_WTA;
        m_SaveHeader.TrialEnded.CopyFrom(m_TrialEnded);
        m_SaveHeader.GameMode = m_GameMode;
        m_SaveHeader.FirstYear = (short)m_Global.StartYear;
        m_SaveHeader.MaxYear = (short)CWorldTour.m_MaxYear;
        m_SaveHeader.SavedWithSubBuild = CGameSys.GetAccurateSubBuild(CGameSys.m_GameSubBuild);
        m_SaveHeader.StartedWithSubBuild = CGameSys.GetAccurateSubBuild(m_StartedWithSubBuild);
        m_SaveHeader.BankVersion = (short)m_BankVersion[m_Wind];
        CAssert.Check(m_NbPlayerHuman == coach.m_NbPlayer, string.Empty);
        try
        {
            // The header chunk comes first, which lets UnLock read it from the first chunk. The
            // remaining chunks follow in this fixed order, with one ActivePlayerDb chunk per
            // ranking year and two chunks per human player.
            WriteChunk(saveFile, EChunk.e_Chunk_Header, -1, null);
            WriteChunk(saveFile, EChunk.e_Chunk_TrnCrc, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_Global, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_DoRound, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_PlayerTour, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_TeamRace, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_Davis, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_TournamentOfWeek, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_TournamentOfNextWeek, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_MasterFinalResult, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_WasHuman, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_Coach, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_Random, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_TournamentResult, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_MiscTourData, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_ActivePlayer, 0, null);
            int nbRankingDbYear = this.GetNbRankingDbYear();
            for (int k = 0; k < nbRankingDbYear; k++)
            {
                WriteChunk(saveFile, EChunk.e_Chunk_ActivePlayerDb, k, null);
            }
            WriteChunk(saveFile, EChunk.e_Chunk_EvolveBasePlayer, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_NewPlayer, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_PlayerSkills, 0, null);
            WriteChunk(saveFile, EChunk.e_Chunk_CountryInfo, 0, null);
            for (int l = 0; l < m_NbPlayerHuman; l++)
            {
                WriteChunk(saveFile, EChunk.e_Chunk_HumanPlayer, l, null);
                WriteChunk(saveFile, EChunk.e_Chunk_HumanPlayerCurrentCareer, l, null);
            }
            saveFile.Close();
            CLoop.Exit(ELoop.e_Loop_Save);
        }
        catch (Exception ex)
        {
            Debug.LogWarningFormat("Warning: can't write to Savefile '{0}' (disk full ? => {1})\n", new object[]
            {
                path,
                ex
            });
            // A partly written file is deleted, and the ini records that space ran out.
            saveFile.Close();
            CTooFile.Delete(path);
            CToo.m_Ini.SetValue("WT_Intern", "SavEnoughSpace", 0.0);
            CLoop.Exit(ELoop.e_Loop_Save);
            return false;
        }
        // Only a successful save of the default file clears the SaveCorrupted ini flag.
        if (FileName == "WT_Current.Sav")
        {
            CToo.m_Ini.SetValue("Game", "SaveCorrupted", 0.0);
        }
        return true;
    }

    /// <summary>
    /// Counts ranking database years as YearIndex+1, or YearIndex when the season is at week 0.
    /// Example: year index 3 gives 4 at week 5 and 3 at week 0.
    /// </summary>
    internal int GetNbRankingDbYear()
    {
        int year = m_Global.YearIndex;
        if (m_Global.Week == 0)
        {
            year--;
        }
        return year + 1;
    }
}
