/*
 * Handles what happens to a player's schedule when they lose a match or drop out of a week. It
 * offers wildcards into next week's main draws, records a loss, and settles any end-of-week
 * qualifying entries that a human player booked. It also credits sponsor objectives. SetLostRound
 * is the entry point: it writes the lost round, then calls CheckEndofWeekQualif and
 * CheckObjective. For doubles it also calls itself once for the partner, with Recurs set, so both
 * team members end up in the same state. The human extra record shared across these calls holds
 * EndOfWeekQualif and EndOfWeekQualifDouble, two week-slot indices that use -1 for none, plus the
 * competition of the first slot.
 */
using System;
using UnityEngine;

internal partial class CWorldTour
{
    /// <summary>
    /// Works only for Round 0 to 2, and only if nothing is planned next week. It scans next week's
    /// non-qualifying draws in competition c, and the first one that passes the rank and category
    /// tests triggers a wildcard proposal. Returns true only when the player is actually inserted
    /// into a draw.
    /// </summary>
    internal bool GetWildCardForNextWeek(int PlayerNum, int c, int Round)
    {
        if (Round > 2) return false;
        SPlayerTour p = GetPlayerTour(PlayerNum);

        STournamentWeek Trn = m_TournamentOfWeek[p.Compet[c].TrnInWeek][c];
        STournamentBnk B = GetTourBnk(Trn.BnkNum);
        SCategory Cat1 = m_Category[B.Category];
        // Rank positions are read in the tour of the player's current category, and that same tour
        // is used below to rank each draw's cutoff player.
        int BestRank = p.Compet[c].Rank[(int)Cat1.Tour][0].Pos;
        // if already playing in a tournament in the next week, no need to find a wildcard.
        if (TournamentPlanned(p, m_Global.Week + 1, -1) != -1) return false;

        // In doubles, the better-ranked partner is used for the rank test and is the one inserted,
        // so a team qualifies on its strongest member.
        if (c == 1 && p.Partner[0] != -1)
        {
            int R1 = GetPlayerTour(p.Partner[0]).Compet[c].Rank[(int)Cat1.Tour][0].Pos;
            if (R1 < BestRank)
            {
                BestRank = R1;
                PlayerNum = p.Partner[0];
            }
        }

        for (int t = 0; t < es_MaxTournamentPerWeek; t++)
        {
            STournamentWeek Qtrn = m_TournamentOfNextWeek[t][c];
            if (Qtrn.BnkNum == -1 || Qtrn.Qualif) continue;
            STournamentBnk B1 = GetTourBnk(Qtrn.BnkNum);
            SCategory Cat2 = m_Category[B1.Category];
            if (Qtrn.LastDirectAcceptance == -1) continue;
            SPlayerTour p1 = GetPlayerTour(Qtrn.LastDirectAcceptance);
            int r = p1.Compet[c].Rank[(int)Cat1.Tour][0].Index;
            // A draw is kept only when the rank index of its last directly accepted player is
            // below the player's best position, meaning the player would not have been accepted
            // directly.
            if (r >= BestRank) continue;
            if (Cat2.Tour == ETour.e_Tour_Junior && Cat1.Tour == ETour.Main) continue;

            bool Cond = false;
            // Example with Cat1.TypeRank 3, for a player whose tour is not junior. Round 0 accepts
            // a draw of rank 2 or more. Round 1 accepts rank 2 on a coin flip and rank 3 or more
            // always. Round 2 accepts only rank 3 or more. A junior reaching for the main tour is
            // accepted only in Round 0, and only at rank 4 or more.
            if (Cat2.Tour == ETour.Main && Cat1.Tour == ETour.e_Tour_Junior)
            {
                if (Round == 0 && (int)Cat2.TypeRank >= (int)Cat1.TypeRank + 1) Cond = true;
            }
            else
            {
                if (Round == 0)
                {
                    if ((int)Cat2.TypeRank >= (int)Cat1.TypeRank - 1) Cond = true;
                }
                else if (Round == 1)
                {
                    if ((int)Cat2.TypeRank == (int)Cat1.TypeRank - 1) Cond = TemRandom() < 0.5f;
                    else if ((int)Cat2.TypeRank >= (int)Cat1.TypeRank) Cond = true;
                }
                else if (Round == 2)
                {
                    if ((int)Cat2.TypeRank >= (int)Cat1.TypeRank) Cond = true;
                }
            }
            if (Cond)
            {
                // The tournament index is offset by es_MaxTournamentPerWeek, so the menu gets a
                // next-week slot rather than a current-week one.
                WaitForMenu(EMenu.e_Menu_ProposeWildcard, t + CWorldTour.es_MaxTournamentPerWeek, c, p.TourNum);
                if (CToo.m_Ini.GetBool("WT_Intern", "Enter", false))
                {
                    TogglePlanning(p.HumanNum, c, B1.Week, -(Qtrn.BnkNum + 1));
                    InsertPlayerInTournament(PlayerNum, Qtrn.BnkNum, false, true, c, true);
                    return true;
                }
                else if (TemRandom() < 0.5f) break;
            }
        }
        return false;
    }

    /// <summary>
    /// Records that player Num lost at Round in competition c. Returns true when the caller should
    /// refresh the human's view; that value also takes in the partner's result through the
    /// recursive call. Recurs marks the call made for the doubles partner, which stops the
    /// recursion from going further.
    /// </summary>
    internal bool SetLostRound(int Num, int c, int Round, bool ToNextDavisRound = false, bool Bronze = false, bool Recurs = false)
    {
        if (Num < 0) return false;

        SPlayerTour p = GetPlayerTour(Num);
        if (p.Compet[c].TrnInWeek == -1)
        {
            CAssert.Check(p.Compet[c].TrnInWeek != -1, string.Empty);
            return false;
        }
        STournamentWeek Trn = m_TournamentOfWeek[p.Compet[c].TrnInWeek][c];
        STournamentBnk B = GetTourBnk(Trn.BnkNum);
        SCategory Cat1 = m_Category[B.Category];

        // Only Davis allows a second loss in the same week, because its rounds can be played
        // again.
        CAssert.Check(p.Compet[c].LostRound == -1 || Cat1.TypeNum == ECatType.e_Davis, string.Empty);
        p.Compet[c].LostRound = (sbyte)Round;
        if (Bronze) p.Compet[c].Set(SCompetition.EFlag.e_Bronze);
        
        // The week is over for this player only when StillPlayingThisWeek says they are in no
        // other draw. Training hours and the Davis morale boost depend on that.
        bool FinishTheWeek = !StillPlayingThisWeek(p, !Trn.Qualif);
        bool Refresh = p.Human && FinishTheWeek;
        if (FinishTheWeek)
        {
            GiveTrainingHourForTheDay(Num);
            if (Cat1.TypeNum == ECatType.e_Davis && Round == 0)
                RaiseMoral(Num, 50.0f, 100.0f, ESkill.e_Motivation);
        }
        // The hours are read after today's hours were granted, so the rest training below uses the
        // up-to-date count.
        int NbTrainingHour = p.NbTrainingHour;
        if (Refresh)
        {
            var P = GetHumanExtra(p);
            if (Trn.Qualif)
            {
                // Losing the qualifying entry itself releases that end-of-week slot. When the
                // single slot goes, the double slot, possibly -1, moves into it.
                if (P.EndOfWeekQualifDouble == p.Compet[1].TrnInWeek) P.EndOfWeekQualifDouble = -1;
                if (P.EndOfWeekQualif == p.Compet[P.EndOfWeekQualifCompet].TrnInWeek)
                {
                    P.EndOfWeekQualif = P.EndOfWeekQualifDouble;
                    P.EndOfWeekQualifCompet = 1;
                    // if the double qualif still remains, ei: only the first qualif leave
                    // then insert_four_plan will keep the planning for P.EndOfWeekQualifDouble
                }
            }
            else if (m_Global.DayOfWeek < (int)EDay.Thursday)
            {
                int PartnerNum = p.Partner[0];
                if (PartnerNum != -1 && StillPlayingThisWeek(GetPlayerTour(PartnerNum), true))
                {
                    Refresh = false;
                    P.NeedToCheckEndOfWeekQualif = true;
                }
            }
            if (Refresh)
            {
                var Q = CheckEndofWeekQualif(Num, Trn, c, true, Recurs);
                if (Q && NbTrainingHour != 0) TrainBody(Num, ETraining.e_TP_Rest, NbTrainingHour);
            }
        }
        if (p.Human && !Trn.Qualif && !ToNextDavisRound) CheckObjective(p, Cat1, Round, c);

        // Doubles losses are copied to the partner once, with Recurs=true, so the partner gets the
        // same LostRound without bouncing back. Davis is left out because each Davis match is
        // recorded on its own.
        if (c == 1 && !Recurs && Cat1.TypeNum != ECatType.e_Davis)
        {
            int PartnerNum = p.Partner[0];
            CAssert.Check(PartnerNum != -1, String.Empty);
            if (PartnerNum != -1)
            {
                CAssert.Check(GetPlayerTour(PartnerNum).Partner[0] == Num, String.Empty);
                Refresh |= SetLostRound(PartnerNum, c, Round, ToNextDavisRound, Bronze, true);
            }
        }
        // Runs the end-of-week check that was put off above for a human partner, now that this
        // loss has ended the team's week.
        if (FinishTheWeek && p.Partner[0] != -1)
        {
            var p1 = GetPlayerTour(p.Partner[0]);
            if (p1.Human)
            {
                var P = GetHumanExtra(p1);
                if (P.NeedToCheckEndOfWeekQualif)
                {
                    Refresh = true;
                    P.NeedToCheckEndOfWeekQualif = false;
                    NbTrainingHour = p1.NbTrainingHour;
                    var Q = CheckEndofWeekQualif(p.Partner[0], Trn, c, true, Recurs);
                    if (Q && NbTrainingHour != 0) TrainBody(p1.TourNum, ETraining.e_TP_Rest, NbTrainingHour);
                }
            }
        }
        return Refresh;
    }

    /// <summary>
    /// Settles the end-of-week qualifying entries: it keeps them, trims them to one, or turns them
    /// into a wildcard or a withdrawal. It also decides whether the player travels or goes to the
    /// coach centre. Returns true when a travel or coach dialog has been queued.
    /// </summary>
    internal bool CheckEndofWeekQualif(int Num, STournamentWeek WeekTrn, int c, bool CanGiveTrainingHour, bool Recurs = false)
    {
        SPlayerTour p = GetPlayerTour(Num);
        var P = GetHumanExtra(p);

        bool SamePlanning = false;
        bool FirstDialogWillGo = false;
        var B = GetTourBnk(WeekTrn.BnkNum);
        var Cat = m_Category[B.Category];
        if (P.EndOfWeekQualif != -1)
        {
            int Day1 = GetFirstPlayingDay(P.EndOfWeekQualif, P.EndOfWeekQualifCompet);
            int InitialDay1 = Day1;
            int Day2 = -1;
            if (P.EndOfWeekQualifDouble != -1)
            {
                Day2 = GetFirstPlayingDay(P.EndOfWeekQualifDouble, 1);
                Day1 = Mathf.Min(Day1, Day2);
            }
            int UnderTrnWeek = P.EndOfWeekQualif;
            var TrnW = m_TournamentOfWeek[UnderTrnWeek][P.EndOfWeekQualifCompet];
            SamePlanning = SameFuture(WeekTrn.BnkNum, TrnW.BnkNum);
            // nothing to process when a day later and not under incapacity
            bool ProcessPlanning = !(Day1 > m_Global.DayOfWeek - (SamePlanning ? 1 : 0) && (!p.Incapacitated || P.InjuryLevel <= (Day1 - m_Global.DayOfWeek)));
            // If the two entries start on different days, the later one may still be reachable.
            // Example: today is 2, the days are 2 and 4, and the player is not incapacitated.
            // Training is given for 2 days, the day-2 entry is removed, and only the day-4 entry
            // stays.
            if (ProcessPlanning && P.EndOfWeekQualifDouble != -1 && InitialDay1 != Day2)
            {
                Day1 = Mathf.Max(InitialDay1, Day2);
                if (Day1 > m_Global.DayOfWeek - (SamePlanning ? 1 : 0))
                {
                    if (!p.Incapacitated || P.InjuryLevel <= (Day1 - m_Global.DayOfWeek))
                    {
                        GiveTrainingHourForDay(p, Day1 - m_Global.DayOfWeek);
                        ProcessPlanning = false;
                        P.SleepBeforeNextDay = false;
                        if (Day2 > InitialDay1)
                        {
                            RemovePlayerFromTournament(Num, ECatType.e_None, P.EndOfWeekQualifCompet, -1, false, -1, P.EndOfWeekQualif);
                            P.EndOfWeekQualif = P.EndOfWeekQualifDouble;
                            P.EndOfWeekQualifDouble = -1;
                            P.EndOfWeekQualifCompet = 1;
                        }
                        else
                        {
                            RemovePlayerFromTournament(Num, ECatType.e_None, 1, -1, false, -1, P.EndOfWeekQualifDouble);
                            P.EndOfWeekQualifDouble = -1;
                        }
                    }
                }
            }
            if (ProcessPlanning)
            {
                int Week = P.EndOfWeekQualif, WeekDouble = P.EndOfWeekQualifDouble;
                int Competition = P.EndOfWeekQualifCompet;
                // t is overwritten with the competition of the entry being handled. The loop
                // therefore runs a second time, for the double slot, only when the first slot is
                // competition 0.
                for (int t = 0; t < 2; t++)
                {
                    int w = Week;
                    t = Competition;
                    if (w == -1) break;
                    int PlayerNum = Num;
                    STournamentWeek TrnWeek = m_TournamentOfWeek[w][t];
                    if (TrnWeek.BnkNum == -1)
                    {
                        CAssert.Check(TrnWeek.BnkNum != -1, String.Empty);
                        continue;
                    }

                    var P1 = GetPlayerTour(p.Partner[0]);
                    bool HasPartner = (t == 1 && p.Partner[0] != -1);
                    if (HasPartner)
                    {
                        CAssert.Check(P1.Partner[0] == Num, String.Empty);
                        if (TrnWeek.BnkNum != -1)
                        {
                            // In doubles, the qualifying slot may be held under the partner's
                            // number, so the team member found in the draw becomes the one
                            // inserted or warned.
                            int Slot1 = GetSlotIndex(TrnWeek, PlayerNum, true);
                            if (Slot1 == -1)
                            {
                                Slot1 = GetSlotIndex(TrnWeek, p.Partner[0], true);
                                CAssert.Check(Slot1 != -1, String.Empty);
                                if (Slot1 != -1)
                                {
                                    CAssert.Check(TrnWeek.Partner[Slot1] == Num, String.Empty);
                                    PlayerNum = p.Partner[0];
                                }
                            }
                            else
                            {
                                CAssert.Check(TrnWeek.Partner[Slot1] == p.Partner[0], String.Empty);
                            }
                        }
                    }
                    var Cat1 = m_Category[m_TourBnk[(int)TrnWeek.BnkNum].Category];
                    bool GotWildcard = false;
                    // A wildcard into the main draw is granted only in the same tour, when the
                    // lost tournament ranks at least as high and is in the same competition. It is
                    // withheld in the recursive call for a human partner, so a human team gets
                    // only one wildcard.
                    if (Cat.Tour == Cat1.Tour && (int)Cat.TypeRank >= (int)Cat1.TypeRank && t == c)
                    {
                        if (!HasPartner || !P1.Human || !Recurs)
                        {
                            WaitForMenu(EMenu.e_Menu_GotWildcard, w, t, Num);
                            InsertPlayerInTournament(PlayerNum, TrnWeek.BnkNum, false, true, t, true);
                            GotWildcard = true;
                        }
                    }
                    if (!GotWildcard && (t == c || p.Compet[t].TrnInWeek == -1)) WaitForMenu(EMenu.e_Menu_TooBusyToEnterQualif, w, t, PlayerNum, 2.0f);

                    Week = WeekDouble;
                    Competition = 1;
                }
                // Both entries are dropped whatever the outcome, and the rest of the week up to
                // Sunday is filled with training hours.
                RemovePlayerFromTournament(Num, ECatType.e_None, P.EndOfWeekQualifCompet, -1, false, -1, P.EndOfWeekQualif);
                if (P.EndOfWeekQualifDouble != -1) RemovePlayerFromTournament(Num, ECatType.e_None, 1, -1, false, -1, P.EndOfWeekQualifDouble);
                P.EndOfWeekQualifDouble = P.EndOfWeekQualif = -1;

                GiveTrainingHourForDay(p, (int)EDay.Sunday - m_Global.DayOfWeek);
                P.SleepBeforeNextDay = false;
            }
        }
        else if (CanGiveTrainingHour)
        {
            // when under incapacity and nothing planned, play a full day anyway
            // to suffer from injuries.
            GiveTrainingHourForDay(p, (int)EDay.Sunday - m_Global.DayOfWeek);
            P.SleepBeforeNextDay = false;
        }

        // Travel or the coach centre is decided only before Sunday, unless the qualifier belongs
        // to the same planning.
        if (m_Global.DayOfWeek < (int)EDay.Sunday || SamePlanning)
        {
            if (P.EndOfWeekQualif != -1)
            {
                FirstDialogWillGo = true;
                WaitForMenu(EMenu.e_Menu_TravelPlan, -1, -1, Num, GetTravelBasePrice(p, false, m_TournamentOfWeek[P.EndOfWeekQualif][P.EndOfWeekQualifCompet].BnkNum), 1.0f);
                // With no tournament bank set, the qualifying weeks fill the empty competition
                // slots. Otherwise each competition not tied to a live qualifier has its career
                // archived and is cleared, and the player moves to the qualifier's bank.
                if (p.TournamentBnk == -1)
                {
                    if (p.Compet[P.EndOfWeekQualifCompet].TrnInWeek == -1) p.Compet[P.EndOfWeekQualifCompet].TrnInWeek = (sbyte)P.EndOfWeekQualif;
                    if (p.Compet[1].TrnInWeek == -1 && P.EndOfWeekQualifDouble != -1) p.Compet[1].TrnInWeek = (sbyte)P.EndOfWeekQualifDouble;
                    P.EndOfWeekQualifDouble = P.EndOfWeekQualif = -1;
                }
                else
                {
                    // Clearing is done in a second pass, so the first pass still reads each
                    // competition's TrnInWeek as it was before any change.
                    CArray.Clear(m_ClearTrn);
                    for (int c1 = 0; c1 < 2; c1++)
                    {
                        // if current qualif not here (for instance awarded a wildcard)
                        // and the playing qualif is still here, then nothing to clear here.
                        if (!WeekTrn.Qualif && p.Compet[c1].TrnInWeek != -1)
                        {
                            var W = m_TournamentOfWeek[p.Compet[c1].TrnInWeek][c1];
                            if (W.Qualif) continue;
                        }
                        if (!p.Compet[c1].CareerArchived) ArchiveCareer(Num, true, c1);
                        p.Compet[c1].Playing = false;
                        m_ClearTrn[c1] = true;
                    }
                    for (int c1 = 0; c1 < 2; c1++) if (m_ClearTrn[c1]) p.Compet[c1].TrnInWeek = -1;
                    p.TournamentBnk = m_TournamentOfWeek[P.EndOfWeekQualif][P.EndOfWeekQualifCompet].BnkNum;
                }
                p.Compet[0].Qualified = p.Compet[1].Qualified = false;
            }
            else
            {
                // when under incapacity, on sunday morning the injury is over, but P.EndOfWeekQualif == -1
                // then don't fall into the condition : qualif done / !StillPlayingThisWeek
                bool DidPlayQualifOrDouble = false;
                // After losing a qualifier, the player is looked up in next week's draws for the
                // other competition, also under Partner[1] when c is 0. Finding them in the same
                // bank means they still play there, so they are not sent to the coach centre.
                if (WeekTrn.Qualif)
                {
                    for (int t = 0; t < CWorldTour.es_MaxTournamentPerWeek; t++)
                    {
                        STournamentWeek w = m_TournamentOfNextWeek[t][c ^ 1];
                        if (w.BnkNum == -1 || w.Qualif) continue;
                        int Slot1 = GetSlotIndex(w, p.TourNum, true);
                        if (Slot1 == -1 && c == 0 && p.Partner[1] != -1)
                            Slot1 = GetSlotIndex(w, p.Partner[1], true);
                        if (Slot1 != -1)
                        {
                            if (w.BnkNum == WeekTrn.BnkNum)
                                DidPlayQualifOrDouble = true;
                            break;
                        }
                    }
                }
                if (!DidPlayQualifOrDouble)
                    FirstDialogWillGo = GotoCoachCenter(p);
            }
        }
        return FirstDialogWillGo;
    }

    /// <summary>
    /// Counts a result towards the active sponsor objective. When the count reaches NbObjective,
    /// the objective wage is paid and a notice is queued.
    /// </summary>
    internal void CheckObjective(SPlayerTour p, SCategory Cat, int Round, int c)
    {
        CCoach.SHumanExtra H = GetHumanExtra(p);
        if (H.Objective != -1 && H.SponsorNbWeek != 0 && H.NbObjectiveDone < H.NbObjective)
        {
            var o = m_Objective[H.Objective];
            int Round1 = o.Round;
            if (c == 1)
            {
                // if Davis the partner had to play the same match.
                if (Cat.TypeNum == ECatType.e_Davis && p.Compet[0].TrnInWeek == p.Compet[1].TrnInWeek) return;
                // Doubles must reach one round further than singles, unless the target is already
                // round 0. Example: a target of 2 becomes 1, so a loss at Round 1 counts and one
                // at Round 2 does not.
                if (Round1 != 0) Round1--;
            }
            // The tournament must rank at or below the objective's type, and it must be on the
            // main tour unless the player's bank entry is junior.
            if (Round <= Round1 && (int)Cat.TypeRank <= (int)o.TournamentType && (Cat.Tour == ETour.Main || GetPlayerBnk(p.TourNum).Junior))
            {
                if (++H.NbObjectiveDone == H.NbObjective)
                {
                    PlayerEarntMoney(p, H.ObjectiveWage, -1, true);
                    WaitForMenu(EMenu.e_Menu_ObjectiveDone, -1, -1, p.TourNum);
                }
            }
        }
    }
}
