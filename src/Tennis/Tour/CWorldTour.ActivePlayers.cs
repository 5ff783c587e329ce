/*
 * Maintains the world tour's yearly roster and rebuilds each active player's week-by-week career
 * history. SetActivePlayers decides for each player bank whether it is active in the target year
 * and lists active players in m_pActivePlayer and m_NbPlayerActive. It also keeps
 * CurrentActiveIndex, the junior count and doubles partnerships in step, and opens the year-end
 * menus. RebuildPlayersCurrentCareer reads that active list to refill the Career entries from
 * per-year ranking databases and stored tournament results, calling FlagWinningDavisCountry along
 * the way. ClearPlayers and ClearPlayer reset per-player tour state, and GetNbRetiredPlayer lists
 * players whose careers ended since the start year.
 */
using System;

using UnityEngine;

using TMPro;

internal partial class CWorldTour {

	/// <summary>
	/// Rebuilds the active-player list for the current or next year. Mode chooses the path:
	/// PickPlayer reloads the banks and activates every base player whose BestRank is at most the
	/// BestRank argument; NewGame and NewYear activate by career years. In NewYear mode, when no
	/// years are left, the method may end the game and return early without touching the list.
	/// </summary>
	internal void SetActivePlayers(CWorldTour.ESapMode Mode = CWorldTour.ESapMode.e_SAP_NewYear, int BestRank = -1) {
        int index;

        // In NewGame mode the year index is -1, so the target year is one before StartYear;
        // NewGame also lowers each player's first year by one to match.
        int yearIndex = (Mode != CWorldTour.ESapMode.e_SAP_NewGame) ? this.m_Global.YearIndex : -1;
        // Two snapshots of the same count: startNbPlayerActive decides whether rankings are
        // remade, and nbPlayerActive decides whether the player filter is reset.
        int startNbPlayerActive = this.m_NbPlayerActive;
        int nbPlayerActive = this.m_NbPlayerActive;
        int year = this.m_Global.StartYear + yearIndex;
        bool newYearReached = false;
        // PickPlayer starts from freshly loaded banks and clears every player's tour state before
        // activation is decided.
        if (Mode == CWorldTour.ESapMode.e_SAP_PickPlayer) {
            this.SetBanks(CToo.m_Ini.GetBool("WT_Static", "WTA", false), true, false, 2);
            this.LoadPlayerIni(null, EPlayerIniLoad.e_PIL_Reload, false);
            yearIndex = 0;
            this.ClearPlayers();
        }
        else {
            // Once the season has reached week 52, the target year moves one ahead, unless the
            // year index is already at m_MaxYear.
            if (this.m_Global.Week >= 52 && this.m_Global.YearIndex < CWorldTour.m_MaxYear) {
                year++;
                yearIndex++;
                newYearReached = true;
            }
            // NewYear must only run after week 52; the base evolves and the database offset is
            // recomputed for the new target year before anyone is activated.
            if (Mode == CWorldTour.ESapMode.e_SAP_NewYear) {
                CAssert.Check(this.m_Global.Week >= 52, string.Empty);
                this.EvolveBase(false);
                this.CalculateDbOffset(year, this.m_Global.StartYear, 1, this.m_TourBnkCrc[this.m_Wind], true, -1);
            }
            this.m_NbActiveJunior = 0;
            CPlayerBnk humanBnk = this.GetHumanBnk(0, -1);
            // Date[4] + Date[5] of the first human is the first year outside the career
            // (activation below uses year < that sum). For example, 2000 + 6 with year 2004 gives
            // 2 years left.
            int nbYearLeft = humanBnk.Date[4] + humanBnk.Date[5] - year;
            CToo.m_Ini.SetValue("WT_Intern", "NbYearLeft", (double)nbYearLeft);
            if (nbYearLeft != 0) {
                if (Mode == CWorldTour.ESapMode.e_SAP_NewYear) {
                    // In dev-mode test runs the years-left menu and the old-age flag are skipped.
                    if (!CGameSys.m_pDevMode.GetBool() || CGameSys.m_DevModeTest == 0) {
                        CToo.m_Ini.SetValue("WT_Intern", "MainPlayerOldAge", humanBnk.GetCurrentAge(false) + 1 >= this.m_OldAge);
                        this.WaitForMenu(CWorldTour.EMenu.e_Menu_NbYearLeft, -1, -1, (int)humanBnk.TourNum, (float)nbYearLeft, 0f, false);
                    }
                }
            }
            else if (Mode == CWorldTour.ESapMode.e_SAP_NewYear) {
                // GameOver is written before the season or championship menu, and that menu's
                // float argument is 0 when GameOver holds and 1 otherwise.
                CToo.m_Ini.SetValue("WT_Sav", "GameOver", humanBnk.Date[5] >= CWorldTour.m_MaxYear);
                this.WaitForMenu(((this.m_GameMode != CWorldTour.EGameMode.e_Season) ? CWorldTour.EMenu.e_Menu_ChampionShip : CWorldTour.EMenu.e_Menu_Season), -1, -1, (int)humanBnk.TourNum, (humanBnk.Date[5] >= CWorldTour.m_MaxYear) ? 0f : 1f, 0f, false);
                // GameOver is read back after the menu with a default of true. Only a false value
                // continues the career; anything else ends the game below.
                if (!CToo.m_Ini.GetBool("WT_Sav", "GameOver", true)) {
                    for (int i = 0; i < this.m_NbPlayerHuman; i++) {
                        CPlayerBnk humanBnk2 = this.GetHumanBnk(i, -1);
                        // Raising Date[5] moves this human's career end one year later, so the
                        // human stays active in the target year.
                        humanBnk2.Date[5]++;
                        if (this.m_GameMode == CWorldTour.EGameMode.e_Season) {
                            this.WaitForMenu(CWorldTour.EMenu.e_Menu_ChooseForce, -1, -1, (int)humanBnk2.TourNum, (float)i, 0f, false);
                            // With KeepSameStrength, the new final RankPerYear slot is marked -2.
                            // Otherwise a fresh season ranking goes into both that slot and
                            // SeasonStrength, and the skills are renormalized to it.
                            if (CToo.m_Ini.GetBool("WT_Intern", "KeepSameStrength", true)) {
                                humanBnk2.RankPerYear[humanBnk2.Date[5] - 1] = -2f;
                            }
                            else {
                                SPlayerTour humanTour = this.GetHumanTour(i, -1);
                                CCoach.SHumanExtra humanExtra = this.GetHumanExtra(humanTour);
                                humanBnk2.RankPerYear[humanBnk2.Date[5] - 1] = (humanExtra.SeasonStrength = humanBnk2.GetNewSeasonRanking(humanExtra.RankPerYearDeltaForSeasons));
                                humanBnk2.ClearNormalization();
                                humanBnk2.NormalizeSkill(-3, humanExtra.SeasonStrength);
                            }
                        }
                    }
                }
                else {
                    // The game is over: the week is marked done, Season mode falls back to Normal,
                    // and the roster is left as it was.
                    this.m_Global.WeekMade = true;
                    if (this.m_GameMode == CWorldTour.EGameMode.e_Season) {
                        this.m_GameMode = CWorldTour.EGameMode.e_Normal;
                    }
                    return;
                }
            }
            else {
                // With no years left in any other mode, the target year is pulled back by one, so
                // the careers ending now are still active in it.
                year--;
                yearIndex--;
            }
        }
        // The list is rebuilt from scratch, and CurrentActiveIndex is reassigned to every visited
        // player.
        this.m_NbPlayerActive = 0;
        this.ClearActivePlayers();
        int nbFreePlayerSlot = 0;
        int nbPlayerYearOff = 0;
        // Players are scanned from the highest index down, so m_pActivePlayer is filled in
        // descending player order. PickPlayer covers only the base banks, the other modes cover
        // all of them.
        for (index = ((Mode != CWorldTour.ESapMode.e_SAP_PickPlayer) ? (this.m_NbPlayerTotal - 1) : (this.m_NbPlayerBnkBase - 1)); index >= 0; index--) {
            CPlayerBnk playerBnk = this.GetPlayerBnk(index);
            SPlayerTour playerTour = this.GetPlayerTour(index);
            bool wasActive = playerTour.Active;
            if (Mode == CWorldTour.ESapMode.e_SAP_PickPlayer) {
                playerTour.Active = (playerBnk.BestRank <= BestRank);
            }
            else {
                // A bank with Date[4] of zero is an empty slot. It is counted for the free-slot
                // check and its tour state is left untouched.
                if (playerBnk.Date[4] == 0) {
                    nbFreePlayerSlot++;
                    continue;
                }
                int firstYear = playerBnk.Get1stYear();
                if (Mode == CWorldTour.ESapMode.e_SAP_NewGame) {
                    firstYear--;
                }
                // A pure junior's end year works out to Date[4]; other players end at Date[4] +
                // Date[5]. A player is active for firstYear <= year < endYear.
                int endYear = playerTour.Is(SPlayerTour.EFlag.e_PureJunior) ? (playerBnk.Date[4] - 4 + 4) : (playerBnk.Date[4] + playerBnk.Date[5]);
                playerTour.Active = (year < endYear && year >= firstYear);
                // In NewGame, a player whose final career year is the target year and whose last
                // RankPerYear is -3 trips the assertion and is forced inactive.
                if (Mode == CWorldTour.ESapMode.e_SAP_NewGame && year - playerBnk.Date[4] == playerBnk.Date[5] - 1 && playerBnk.RankPerYear[playerBnk.Date[5] - 1] == -3f) {
                    CAssert.Check(false, string.Empty);
                    playerTour.Active = false;
                }
            }
            if (playerTour.Active) {
                // Evolve runs only for players newly activated or lacking an evolution table, so
                // players who stay active keep their existing evolution.
                if (Mode != CWorldTour.ESapMode.e_SAP_PickPlayer && (!wasActive || playerBnk.Evolve.RankPerYear == null)) {
                    this.Evolve(playerBnk, true, -1);
                }
                if (newYearReached && Mode == CWorldTour.ESapMode.e_SAP_NewYear) {
                    if (!playerTour.Active && year == playerBnk.Date[4]) {
                        for (int i = 0; i < 2; i++) {
                            for (int j = 0; j < 2; j++) {
                                for (int k = 0; k < 2; k++) {
                                    playerTour.Compet[j].Rank[i][k].Pos = -1;
                                }
                            }
                        }
                    }
                }
                // CurrentActiveIndex is the player's position in m_pActivePlayer, and later passes
                // use it to go from a bank to its active slot.
                this.m_pActivePlayer[this.m_NbPlayerActive] = (short)index;
                playerBnk.CurrentActiveIndex = this.m_NbPlayerActive++;
                // LastYear is true when the target year is the final one inside Date[4] + Date[5].
                playerTour.LastYear = (year == playerBnk.Date[4] + playerBnk.Date[5] - 1);
                if (Mode != CWorldTour.ESapMode.e_SAP_PickPlayer) {
                    // Junior status is sampled before and after DynamicSetup so that transitions
                    // can be reported. A human who leaves junior training in a new year gets a
                    // message, and a human who stops being a junior is dropped from all junior
                    // tournaments.
                    bool wasJuniorTraining = playerBnk.IsJuniorTraining();
                    bool wasJunior = playerBnk.IsJunior();
                    playerBnk.DynamicSetup(year);
                    if (Mode == CWorldTour.ESapMode.e_SAP_NewYear && playerTour.Human && wasJuniorTraining && !playerBnk.IsJuniorTraining()) {
                        this.WaitForMenu(CWorldTour.EMenu.e_Menu_GenericMessage, -1, -1, (int)playerTour.TourNum, 1f, 0f, false);
                    }
                    if (wasJunior && !playerBnk.IsJunior() && playerTour.Human) {
                        this.UnregisterAllJuniorTournament(playerTour);
                    }
                }
                if (playerBnk.IsJunior()) {
                    this.m_NbActiveJunior++;
                }
                if (Mode == CWorldTour.ESapMode.e_SAP_PickPlayer) {
                    playerBnk.Rank = playerBnk.BestRank;
                }
                if (playerTour.LastYear) {
                    // In a final year, a rank worse than the previous year's ranking scales
                    // participation. For example, last year 10 and now 50 gives
                    // ((10+5)/(50+5))^0.4 ≈ 0.59.
                    int lastYearRank = (int)playerBnk.GetYearRanking(year - playerBnk.Date[4] - 1, false, true);
                    if (playerBnk.Rank > lastYearRank) {
                        playerBnk.LastYearParticipationCoeff = Mathf.Pow(((float)lastYearRank + 5f) / ((float)playerBnk.Rank + 5f), 0.4f);
                    }
                }
                // A Rank of -1 marks the year off, and these players are counted only for the log.
                playerTour.YearOff = (playerBnk.Rank == -1);
                if (playerTour.YearOff) {
                    nbPlayerYearOff++;
                }
                // Potentials are recomputed for computer players only, and never in NewGame.
                if (!playerTour.Human && Mode != CWorldTour.ESapMode.e_SAP_NewGame) {
                    playerBnk.ComputePotentials(false);
                }
            }
            else {
                // Inactive players are always year-off. How their index and partnerships are
                // handled depends on the mode.
                playerTour.YearOff = true;
                if (Mode == CWorldTour.ESapMode.e_SAP_NewYear) {
                    // -2 marks a player who retired this new year. Partner links stay in place
                    // until the pass after the human-partner check, and then the marker becomes
                    // -1.
                    playerBnk.CurrentActiveIndex = -2;
                    if (playerTour.Human && playerTour.HumanNum != 0) {
                        this.WaitForMenu(CWorldTour.EMenu.e_Menu_ContractEnded, -1, -1, index, 2f, 0f, false);
                    }
                }
                else {
                    // Outside NewYear, partnerships with computer partners are dropped at once in
                    // both directions, while links to human partners are kept.
                    playerBnk.CurrentActiveIndex = -1;
                    if (Mode != CWorldTour.ESapMode.e_SAP_PickPlayer) {
                        for (int i = 0; i < 2; i++) {
                            if (playerTour.Partner[i] != -1) {
                                SPlayerTour partnerTour = this.GetPlayerTour((int)playerTour.Partner[i]);
                                // Partnerships must be symmetric: partner slot i must point back
                                // to this player.
                                CAssert.Check((int)partnerTour.Partner[i] == index, string.Empty);
                                if (!partnerTour.Human) {
                                    playerTour.Partner[i] = (partnerTour.Partner[i] = -1);
                                }
                            }
                        }
                    }
                }
            }
        }
        Debug.Log("==========================================================\n");
        if (Mode != CWorldTour.ESapMode.e_SAP_PickPlayer) {
            UnityEngine.Debug.LogFormat("\tNbFreePlayerSlot = {0} ; m_FreePlayerSlotsAll[m_Wind] = {1}\n", new object[]
            {
                nbFreePlayerSlot,
                this.m_FreePlayerSlotsAll[this.m_Wind]
            });
            // Outside PickPlayer, the empty banks found must match the free-slot count kept for
            // m_Wind.
            CAssert.Check(nbFreePlayerSlot == this.m_FreePlayerSlotsAll[this.m_Wind], string.Empty);
        }
        if (Mode != CWorldTour.ESapMode.e_SAP_PickPlayer) {
            // Recounts juniors from the finished list to check the count built during the loop.
            int nbJunior = 0;
            for (index = 0; index < this.m_NbPlayerActive; index++) {
                int playerNum = (int)this.m_pActivePlayer[index];
                CAssert.Check(playerNum != -1, string.Empty);
                CPlayerBnk activeBnk = this.GetPlayerBnk(playerNum);
                if (activeBnk.IsJunior()) {
                    nbJunior++;
                }
            }
            CAssert.Check(nbJunior == this.m_NbActiveJunior, string.Empty);
        }
        // In PickPlayer, every active player becomes a computer player. Rank fields are loaded
        // from BestRank and Date[4], each player is entered with SetBaseSort at its active
        // position, and BubbleSortRank then orders the list.
        if (Mode == CWorldTour.ESapMode.e_SAP_PickPlayer) {
            for (index = 0; index < this.m_NbPlayerActive; index++) {
                int playerNum = (int)this.m_pActivePlayer[index];
                SPlayerTour pickTour = this.GetPlayerTour(playerNum);
                CPlayerBnk pickBnk = this.GetPlayerBnk(playerNum);
                CWorldTour.SRank rank = pickTour.Compet[0].Rank[0][0];
                pickTour.Human = false;
                // TotalPoint is 10000 minus BestRank, so BestRank 1 gives 9999 and BestRank 25
                // gives 9975.
                rank.TotalPoint = (ushort)(10000 - (int)pickBnk.BestRank);
                rank.PointBestOther = (ushort)pickBnk.Date[4];
                rank.NbPlayedTournament = 0;
                this.SetBaseSort(ETour.e_Tour_Pro, index, 0, 0, playerNum);
            }
            this.BubbleSortRank(ETour.e_Tour_Pro, 0, 0, null);
            // Walks the sorted order and overwrites the same rank fields with the sorted position,
            // BestRank - 1 and values derived from the bank's dates. The ini then records how many
            // players were picked.
            for (index = 0; index < this.m_NbPlayerActive; index++) {
                int sortedPlayerNum = (int)this.m_SortedPlayer[0][index].r2p[0][0][0];
                SPlayerTour sortedTour = this.GetPlayerTour(sortedPlayerNum);
                CPlayerBnk sortedBnk = this.GetPlayerBnk(sortedPlayerNum);
                CWorldTour.SRank rank2 = sortedTour.Compet[0].Rank[0][0];
                rank2.Index = (short)index;
                rank2.Pos = (short)(sortedBnk.BestRank - 1);
                rank2.TotalPoint = (ushort)(sortedBnk.GetYearIndexTurnedPro() + sortedBnk.Date[4]);
                rank2.DeltaPos = (short)((int)rank2.TotalPoint + (int)sortedBnk.Date[5] - 1);
                rank2.NbPlayedTournament = (byte)(this.m_FirstYear[this.m_Wind] - (int)(sortedBnk.Date[2] + 14));
            }
            CToo.m_Ini.SetValue("WT_Intern", "NbPlayersActive", (double)this.m_NbPlayerActive);
        }
        else if (Mode != CWorldTour.ESapMode.e_SAP_NewGame) {
            // For each human with a partner in slot 1, the partnership ends if the partner is no
            // longer active or exactly one of the two is a junior.
            for (index = 0; index < this.m_NbPlayerHuman; index++) {
                SPlayerTour humanTour2 = this.GetHumanTour(index, -1);
                if (humanTour2.Partner[1] != -1) {
                    SPlayerTour partnerTour = this.GetPlayerTour((int)humanTour2.Partner[1]);
                    CPlayerBnk humanBnk3 = this.GetHumanBnk(index, -1);
                    CPlayerBnk partnerBnk = this.GetPlayerBnk((int)humanTour2.Partner[1]);
                    bool removePartner = true;
                    if (!partnerTour.Active) {
                        this.WaitForMenu(CWorldTour.EMenu.e_Menu_PartnerRetired, -1, -1, (int)humanTour2.TourNum, 0f, 0f, false);
                    }
                    else if (partnerBnk.Junior ^ humanBnk3.Junior) {
                        // The menu argument is 1 when the partner is not a junior (so the human
                        // is) and 2 when the partner is the junior.
                        this.WaitForMenu(CWorldTour.EMenu.e_Menu_PartnerRetired, -1, -1, (int)humanTour2.TourNum, (!partnerBnk.Junior) ? 1f : 2f, 0f, false);
                    }
                    else {
                        removePartner = false;
                    }
                    // Planned tournaments that need the partner are removed for the human and, if
                    // the partner is also human, for the partner too. Then slot 1 is cleared on
                    // both sides.
                    if (removePartner) {
                        this.RemovePlannedDoubleTournament((int)humanTour2.TourNum, -1);
                        if (partnerTour.Human) {
                            this.RemovePlannedDoubleTournament((int)partnerTour.TourNum, -1);
                        }
                        humanTour2.Partner[1] = (partnerTour.Partner[1] = -1);
                    }
                }
            }
            // Deferred cleanup for the players marked -2. Their links survived the check above so
            // that a retired partner could be reported, and now both partner slots are unlinked in
            // both directions.
            if (Mode == CWorldTour.ESapMode.e_SAP_NewYear) {
                for (index = this.m_NbPlayerTotal - 1; index >= 0; index--) {
                    CPlayerBnk retiredBnk = this.GetPlayerBnk(index);
                    SPlayerTour retiredTour = this.GetPlayerTour(index);
                    if (retiredBnk.CurrentActiveIndex == -2) {
                        retiredBnk.CurrentActiveIndex = -1;
                        for (int i = 0; i < 2; i++) {
                            if (retiredTour.Partner[i] != -1) {
                                SPlayerTour partnerTour2 = this.GetPlayerTour((int)retiredTour.Partner[i]);
                                CAssert.Check((int)partnerTour2.Partner[i] == index, string.Empty);
                                retiredTour.Partner[i] = (partnerTour2.Partner[i] = -1);
                            }
                        }
                    }
                }
            }
            // The player filter is reset only when the active list grew.
            if (this.m_NbPlayerActive > nbPlayerActive) {
                this.ResetPlayerFilter();
            }
        }
        // Rankings are remade only in NewYear and only if the active count changed.
        if (Mode == CWorldTour.ESapMode.e_SAP_NewYear && startNbPlayerActive != this.m_NbPlayerActive) {
            this.MakeRanking(CWorldTour.EUpdateDeltaPos.e_No);
        }
        UnityEngine.Debug.LogFormat("\tNb Active Players in Year {0:D} = {1:D} ; NbJunior = {2:D} ; NbPlayerYearOff = {3}\n", new object[]
        {
            year,
            this.m_NbPlayerActive,
            this.m_NbActiveJunior,
            nbPlayerYearOff
        });
    }

    /// <summary>
    /// Resetting m_NbRetiredPlayerLastQueriedYear to -1 makes the next GetNbRetiredPlayer call
    /// rebuild its list.
    /// </summary>
    internal void ClearPlayers() {
        for (int i = 0; i < this.m_NbPlayerTotal; i++) {
            this.ClearPlayer(i);
        }
        this.m_NbRetiredPlayerLastQueriedYear = -1;
    }

    /// <summary>
    /// Returns a player to a blank tour state: no tournament or partners, flags cleared, placed at
    /// coach 0's center, both competitions' reviews and the 52 career weeks cleared, and Date[5]
    /// restored from Date[6].
    /// </summary>
    internal void ClearPlayer(int Index) {
        SPlayerTour playerTour = this.GetPlayerTour(Index);
        CPlayerBnk playerBnk = this.GetPlayerBnk(Index);
        playerTour.TournamentBnk = -1;
        CArray.Fill<short>(playerTour.Partner, -1);
        playerTour.TourNum = (short)Index;
        playerTour.Flag = (SPlayerTour.EFlag)0;
        playerTour.PlayingSurface = -1;
        playerTour.PlayingSurfaceAlt = 0f;
        playerTour.NbTrainingHour = 0;
        playerTour.NbDaySinceLastDrop = 0;
        playerTour.InCoachCenter = true;
        playerTour.CoachNum = 0;
        playerTour.TournamentBnk = -1;
        // CoachNum is set to 0 first, so the location is coach 0's center country.
        playerTour.CurrentLocation = (short)this.m_Coach[(int)playerTour.CoachNum].m_CenterCountry;
        playerTour.InCoachCenter = true;
        playerTour.TrainingSurface = 3;
        // The weeks spent looking for a coach are drawn randomly, and they are negated whenever
        // TemRandom() returns below 0.2.
        playerTour.NbWeekLookingForCoach = (sbyte)TemRandom(es_NbWeekLookingForCoach);
        if (TemRandom() < 0.2f) {
            playerTour.NbWeekLookingForCoach = (sbyte)(-playerTour.NbWeekLookingForCoach);
        }
        // Index i covers the two competitions: it selects the Compet entry, the matching Career
        // row and the BestRank slot.
        for (int i = 0; i < 2; i++) {
            CWorldTour.SCompetition sCompetition = playerTour.Compet[i];
            sCompetition.PlayFlag = (CWorldTour.SCompetition.EFlag)0;
            sCompetition.PerfRank = 0;
            sCompetition.NbYear1st = 0;
            CArray.Fill2d<sbyte>(sCompetition.PendingQualifPoints, -1);
            for (int j = 0; j < sCompetition.Review.Length; j++) {
                CWorldTour.SReview[] reviews = sCompetition.Review[j];
                for (int k = 0; k < reviews.Length; k++) {
                    reviews[k].Clear();
                }
            }
            sCompetition.LostRound = sCompetition.TrnInWeek = sCompetition.Seed = -1;
            for (int k = 0; k < 52; k++) {
                playerBnk.Career[i][k].Clear();
            }
            playerTour.BestRank[i] = -1;
        }
        playerBnk.Date[5] = playerBnk.Date[6];
        playerBnk.ClearNormalization();
    }

    /// <summary>
    /// Returns the stored count when m_NbRetiredPlayerLastQueriedYear equals the current year.
    /// Otherwise it rebuilds m_pRetiredPlayer as a new array that holds -1 after the last entry.
    /// </summary>
    internal int GetNbRetiredPlayer() {
        int currentYear = this.m_Global.GetCurrentYear();
        if ((int)this.m_NbRetiredPlayerLastQueriedYear == currentYear) {
            return this.m_NbRetiredPlayer;
        }
        int startYear = this.m_Global.StartYear;
        int nbRetiredPlayer = this.m_NbRetiredPlayer;
        this.m_NbRetiredPlayer = 0;
        this.m_pRetiredPlayer = new short[this.m_NbPlayerTotal];
        CArray.Fill<short>(this.m_pRetiredPlayer, -1);
        for (int i = this.m_NbPlayerTotal - 1; i >= 0; i--) {
            CPlayerBnk playerBnk = this.GetPlayerBnk(i);
            int endYear = playerBnk.Date[4] + playerBnk.Date[5];
            // Counts players whose end year falls after StartYear and no later than now. With
            // StartYear 2000 and current year 2005, an end year of 2003 counts, while 2000 or 2006
            // does not.
            if (endYear > startYear && endYear <= currentYear) {
                this.m_pRetiredPlayer[this.m_NbRetiredPlayer++] = (short)i;
            }
        }
        // m_RetiredPlayerSort is reset to -1 after every rebuild, and the filter is reset only if
        // the count grew.
        this.m_RetiredPlayerSort = -1;
        if (this.m_NbRetiredPlayer > nbRetiredPlayer) {
            this.ResetPlayerFilter();
        }
        return this.m_NbRetiredPlayer;
    }

    /// <summary>
    /// Marks as Winner every country whose team won a match in the final round of the main (Qualif
    /// false) or qualifying Davis Cup for the given year index. Every other country among the first
    /// 256 is cleared.
    /// </summary>
    internal void FlagWinningDavisCountry(int Year, bool Qualif) {
        CWorldTour.SDavisCup sDavisCup = this.m_Davis[Qualif ? 1 : 0];
        for (int i = 0; i < 256; i++) {
            this.m_Country[i].Winner = false;
        }
        // RoundToMatch holds each round's first match index, so the difference between the last
        // two entries is the number of final-round matches.
        int nbFinalMatch = sDavisCup.RoundToMatch[sDavisCup.NbRound] - sDavisCup.RoundToMatch[sDavisCup.NbRound - 1];
        // Years at or after the current index read live match and team data, while earlier years
        // read the archived per-year arrays.
        CWorldTour.SMatch[] matches = (Year >= this.m_Global.YearIndex) ? sDavisCup.Match : sDavisCup.AllYearMatch[Year];
        for (int j = 0; j < nbFinalMatch; j++) {
            CWorldTour.SMatch sMatch = matches[j + sDavisCup.RoundToMatch[sDavisCup.NbRound - 1]];
            if (sMatch.Winner != -1) {
                int team = (int)sMatch.Player[(int)sMatch.Winner];
                int country = (Year >= this.m_Global.YearIndex) ? sDavisCup.Team[team].Country : sDavisCup.AllYearCountry[Year][team];
                this.m_Country[country].Winner = true;
            }
        }
    }

    /// <summary>
    /// Rebuilds Career for every active player from the ranking databases and past tournament
    /// results. Career[l][c] holds the state c weeks before the current week, and ranks 52 or more
    /// weeks back go into pDecodeDb. Humans' week-0 entries are saved first and put back at the
    /// end.
    /// </summary>
    internal void RebuildPlayersCurrentCareer() {
        CCoach coach = this.m_Coach[this.m_CurrentCoach];
        // Room for nine humans by two competitions, so the coach's m_NbPlayer must not exceed
        // nine.
        SCareer[][] savedHumanCareer = CArrayTe.NewSCareer(9, 2);
        for (int i = 0; i < coach.m_NbPlayer; i++) {
            CPlayerBnk humanBnk = this.GetHumanBnk(i, -1);
            for (int j = 0; j < 2; j++) {
                savedHumanCareer[i][j].CopyFrom(humanBnk.Career[j][0]);
            }
        }
        // Laid out as tour k, then active slot i, then competition l, then slot j (four per pair):
        // index = k*N*8 + (i*2+l)*4 + j, with N active players. Slot s holds the rank 52+s weeks
        // back, and every entry starts at -1.
        short[] pDecodeDb = new short[this.m_NbPlayerActive * 16];
        CArray.Fill<short>(pDecodeDb, -1);
        for (int i = 0; i < this.m_NbPlayerActive; i++) {
            int playerNum = (int)this.m_pActivePlayer[i];
            CAssert.Check(playerNum != -1, string.Empty);
            CPlayerBnk playerBnk = this.GetPlayerBnk(playerNum);
            // The rank databases are shared statics. Clearing them per player keeps one player's
            // data from leaking into the next.
            CArray.Clear<CWorldTour.SRankDb>(CWorldTour.m_pRankDb);
            int loadedYearIndex = -1;
            for (int j = 0; j < 2; j++) {
                SCareer sCareer = playerBnk.Career[j][0];
                sCareer.Clear();
            }
            // Slot j: 0 fills weeks from the current week to 51 of the database at year index
            // YearIndex-1. Slots 1 and 2 store single extra weeks in pDecodeDb. Slot 3 fills weeks
            // 0 to Week-1 of the database at year index YearIndex.
            for (int j = 0; j < 4; j++) {
                // Slots 1 and 2 reuse the databases loaded by slot 0 unless Week - j goes
                // negative. In that case the week wraps by 52 and the year before is loaded once.
                if (j >= 1 && j <= 2) {
                    int yearIndex = this.m_Global.YearIndex - 1;
                    int week = this.m_Global.Week - j;
                    if (week < 0) {
                        yearIndex--;
                        week += 52;
                        if (loadedYearIndex != yearIndex) {
                            for (int k = 0; k < 2; k++) {
                                if (yearIndex >= 0) {
                                    CWorldTour.m_pRankDb[k] = this.GetPlayerRankForYear(playerNum, (ETour)(sbyte)k, yearIndex);
                                }
                                else {
                                    CWorldTour.m_pRankDb[k] = null;
                                }
                            }
                            loadedYearIndex = yearIndex;
                        }
                    }
                    for (int k = 0; k < 2; k++) {
                        if (CWorldTour.m_pRankDb[k] != null) {
                            for (int l = 0; l < 2; l++) {
                                pDecodeDb[(k * this.m_NbPlayerActive * 8) + ((i * 2) + l) * 4 + j] = CWorldTour.m_pRankDb[k].Info[week][l][0].Pos;
                            }
                        }
                    }
                }
                else {
                    int dbYearIndex = this.m_Global.YearIndex - 1 + ((j == 0) ? 0 : 1);
                    if (dbYearIndex >= 0) {
                        for (int k = 0; k < 2; k++) {
                            CWorldTour.m_pRankDb[k] = this.GetPlayerRankForYear(playerNum, (ETour)(sbyte)k, dbYearIndex);
                        }
                        if (CWorldTour.m_pRankDb[0] != null || CWorldTour.m_pRankDb[1] != null) {
                            int firstWeek;
                            int lastWeek;
                            if (j == 0) {
                                firstWeek = this.m_Global.Week;
                                lastWeek = 51;
                            }
                            else {
                                firstWeek = 0;
                                lastWeek = this.m_Global.Week - 1;
                            }
                            // The database week rises while careerWeek falls, so
                            // Career[(careerWeek+1)%52] gets the week that many weeks back. For
                            // example, with Week 10, slot 3 maps database week 0 to Career 10 and
                            // week 9 to Career 1.
                            int week = firstWeek;
                            int careerWeek = lastWeek;
                            while (week <= lastWeek) {
                                for (int l = 0; l < 2; l++) {
                                    SCareer sCareer2 = playerBnk.Career[l][(careerWeek + 1) % 52];
                                    sCareer2.Clear();
                                    // Index 0 would be 52 weeks back, so that position goes into
                                    // pDecodeDb slot 0 instead of Career.
                                    if (careerWeek + 1 >= 52) {
                                        for (int k = 0; k < 2; k++) {
                                            if (CWorldTour.m_pRankDb[k] != null) {
                                                pDecodeDb[(k * this.m_NbPlayerActive * 8) + ((i * 2) + l) * 4] = CWorldTour.m_pRankDb[k].Info[week][l][0].Pos;
                                            }
                                        }
                                    }
                                    else {
                                        for (int m = 0; m < 2; m++) {
                                            for (int k = 0; k < 2; k++) {
                                                if (CWorldTour.m_pRankDb[k] != null) {
                                                    sCareer2.Pos[k][m] = CWorldTour.m_pRankDb[k].Info[week][l][m].Pos;
                                                }
                                            }
                                        }
                                    }
                                }
                                week++;
                                careerWeek--;
                            }
                        }
                    }
                }
            }
        }
        // k = 0 replays main draws and k = 1 replays qualifying draws. Each tournament is handled
        // per competition j, and tournaments are walked in bank order.
        for (int k = 0; k < 2; k++) {
            int nextWeekOffset = -1;
            int weekOffset = 0;
            for (int i = 0; i < this.m_NbTournament; i++) {
                CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(i);
                CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
                for (int j = 0; j < 2; j++) {
                    if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis) {
                        if (k != 0) {
                            // In the qualifying pass, Davis ties are skipped when their round lies
                            // deeper than the qualifying cup's round count.
                            if (this.m_Davis[0].NbRound - (int)tourBnk.DavisRound > this.m_Category[(int)tourBnk.Category].Qualif[0].NbRound) {
                                continue;
                            }
                        }
                    }
                    else if (k != 0 && sCategory.Qualif[j].Draw == 0 || k == 0 && tourBnk.NbRound[j] == 0) {
                        continue;
                    }
                    int resultYear = this.m_Global.YearIndex;
                    // Qualifying ends the week before the tournament week, while a main draw ends
                    // after NbWeek[k] weeks. If that last week has not yet passed this year, the
                    // result comes from the previous year index.
                    int lastWeek = (int)tourBnk.Week + ((k != 0 && sCategory.TypeNum != CWorldTour.ECatType.e_Davis) ? -1 : ((int)tourBnk.NbWeek[k] - 1));
                    if (lastWeek >= this.m_Global.Week) {
                        resultYear--;
                    }
                    if (nextWeekOffset == -1) {
                        // Weeks between the event's end and now: week 20 with the event ending in
                        // week 11 gives (52-11+19) mod 52 = 8, and an event ending in week 26
                        // gives 45.
                        weekOffset = CMath.Modulo(52 - lastWeek + this.m_Global.Week - 1, 52);
                    }
                    else {
                        // Second visit of the same tournament (see the end of this loop): the
                        // offset is 52 or 53 and the result is taken one year further back.
                        weekOffset = nextWeekOffset;
                        resultYear--;
                    }
                    if (resultYear >= 0) {
                        if (tourBnk.IsActive(resultYear + this.m_Global.StartYear)) {
                            CWorldTour.STournamentWeek tournamentResult = this.GetTournamentResult(i, j, k != 0, resultYear, 0, false);
                            int firstRound = 0;
                            // Masters group stage: a first-round player who does not appear among
                            // the players of round Draw[j]/2 - 1 is recorded with the
                            // e_RevIdx_OldChampion review, and one who does appear gets RealWin.
                            // Knockout replay then starts at that round.
                            if (sCategory.TypeNum == CWorldTour.ECatType.e_Masters) {
                                int nbFirstRoundMatch = (int)(tournamentResult.RoundToMatch[1] - tournamentResult.RoundToMatch[0]);
                                int lastRound = (int)(tourBnk.Draw[j] / 2) - 1;
                                int nbLastRoundMatch = (int)(tournamentResult.RoundToMatch[lastRound + 1] - tournamentResult.RoundToMatch[lastRound]);
                                for (int l = 0; l < nbFirstRoundMatch * 2; l++) {
                                    int groupPlayer = (int)tournamentResult.Match[l >> 1].Player[l & 1];
                                    int m;
                                    for (m = 0; m < nbLastRoundMatch * 2; m++) {
                                        if (groupPlayer == (int)tournamentResult.Match[tournamentResult.RoundToMatch[lastRound] + (m >> 1)].Player[m & 1]) {
                                            break;
                                        }
                                    }
                                    if (m == nbLastRoundMatch * 2) {
                                        this.RebuildCareer(groupPlayer, weekOffset, resultYear, tournamentResult, (int)CWorldTour.SCompetition.EReviewIndex.e_RevIdx_OldChampion, false, false);
                                    }
                                    else {
                                        this.GetPlayerBnk(groupPlayer).RealWin = true;
                                    }
                                }
                                firstRound = lastRound;
                            }
                            for (int round = firstRound; round < (int)tournamentResult.NbRound; round++) {
                                int nbMatch = (int)(tournamentResult.RoundToMatch[round + 1] - tournamentResult.RoundToMatch[round]);
                                int reviewIndex = round;
                                int winnerReviewIndex = round + 1;
                                // In Davis ties the review index comes from the tie's DavisRound,
                                // not the loop round, and the winner shares it. Index 1 also flags
                                // the winning countries.
                                if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis) {
                                    if (j == 0) {
                                        nbMatch >>= 1;
                                    }
                                    if (k != 0) {
                                        reviewIndex = this.m_Davis[k].NbRound - (int)tourBnk.DavisRound + (this.m_Davis[0].NbRound - this.m_Davis[k].NbRound);
                                    }
                                    else {
                                        reviewIndex = this.m_Davis[0].NbRound - (int)tourBnk.DavisRound;
                                    }
                                    winnerReviewIndex = reviewIndex;
                                    if (reviewIndex == 1) {
                                        this.FlagWinningDavisCountry(resultYear, k != 0);
                                    }
                                }
                                for (int l = 0; l < nbMatch; l++) {
                                    CWorldTour.SMatch sMatch = tournamentResult.Match[(int)(tournamentResult.RoundToMatch[round] + (ushort)l)];
                                    if ((int)sMatch.Winner >= 0) {
                                        int winner = (int)sMatch.Player[(int)sMatch.Winner];
                                        int loser = (int)sMatch.Player[(int)(sMatch.Winner ^ 1)];
                                        // A match with no winning player must also have no losing
                                        // player.
                                        if (winner < 0) {
                                            CAssert.Check(loser < 0, string.Empty);
                                        }
                                        else {
                                            CPlayerBnk winnerBnk = this.GetPlayerBnk(winner);
                                            if (loser >= 0) {
                                                CPlayerBnk loserBnk = this.GetPlayerBnk(loser);
                                                winnerBnk.RealWin = true;
                                                // RealWin marks whether a player won a real match:
                                                // it is set on any win against a player, and cleared
                                                // for a first-round loser or a first-round winner
                                                // with no opponent.
                                                if (round == 0) {
                                                    loserBnk.RealWin = false;
                                                }
                                                bool rebuildLoser = true;
                                                // Olympics: losers of the round before the last are
                                                // not recorded here, nor is the loser of the last
                                                // round's second match. That second match records
                                                // its winner at the last round's index and its loser
                                                // one below.
                                                if (sCategory.TypeNum == CWorldTour.ECatType.e_Olympics && ((round == (int)(tournamentResult.NbRound - 1) && l == 1) || round == (int)(tournamentResult.NbRound - 2))) {
                                                    rebuildLoser = false;
                                                }
                                                if (rebuildLoser) {
                                                    this.RebuildCareer(loser, weekOffset, resultYear, tournamentResult, reviewIndex, false, false);
                                                }
                                            }
                                            else if (round == 0) {
                                                winnerBnk.RealWin = false;
                                            }
                                            // Only the last round records its winner, at round + 1
                                            // (or the Davis index), so each player gets exactly
                                            // one entry per event.
                                            if (round == (int)(tournamentResult.NbRound - 1)) {
                                                if (sCategory.TypeNum == CWorldTour.ECatType.e_Olympics && l == 1) {
                                                    this.RebuildCareer(winner, weekOffset, resultYear, tournamentResult, reviewIndex, false, false);
                                                    this.RebuildCareer(loser, weekOffset, resultYear, tournamentResult, reviewIndex - 1, false, false);
                                                }
                                                else {
                                                    this.RebuildCareer(winner, weekOffset, resultYear, tournamentResult, winnerReviewIndex, false, false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Forced-rank events mark the main-draw week for active players ranked
                            // inside the direct draw in the week before the event, which lies 1 +
                            // NbWeek weeks further back. Masters require the career entry to
                            // already reference this event.
                            if (k == 0 && sCategory.ForcedRank && weekOffset < 52) {
                                for (int l = 0; l < this.m_NbPlayerActive; l++) {
                                    int activeNum = (int)this.m_pActivePlayer[l];
                                    CPlayerBnk activeBnk = this.GetPlayerBnk(activeNum);
                                    SCareer sCareer3 = activeBnk.Career[j][weekOffset];
                                    int weekShift = 1 + (int)tourBnk.NbWeek[k];
                                    // The rank lookup stays in Career while weekOffset + weekShift
                                    // is under 52, and past that it reads pDecodeDb slot
                                    // weekOffset + weekShift - 52.
                                    int rankPos = (weekOffset + weekShift < 52) ? ((int)activeBnk.Career[j][weekOffset + weekShift].Pos[(int)(sbyte)sCategory.Tour][0]) : ((int)pDecodeDb[((int)(sbyte)sCategory.Tour * this.m_NbPlayerActive * 8) + ((l * 2) + j) * 4 + (weekOffset + weekShift - 52)]);
                                    if (rankPos != -1) {
                                        if (rankPos < (int)tourBnk.DirectDraw[j] || sCategory.TypeNum == CWorldTour.ECatType.e_Masters) {
                                            if (sCategory.TypeNum != CWorldTour.ECatType.e_Masters || (int)sCareer3.TournamentBnk == tournamentResult.BnkNum) {
                                                sCareer3.Set(sCategory.GetForcedFlag());
                                                // A forced entry that had no tournament gets this
                                                // event's bank and a LostRound of 11.
                                                if ((int)sCareer3.TournamentBnk == -1) {
                                                    sCareer3.TournamentBnk = (short)tournamentResult.BnkNum;
                                                    sCareer3.LostRound = 11;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A qualifying event that ended at most one week ago also has a previous-year
                // edition inside the 52-week window. Decrementing i repeats the tournament once
                // with the offset shifted by 52.
                if (weekOffset <= 1 && k != 0) {
                    i--;
                    nextWeekOffset = 52 + weekOffset;
                }
                else {
                    nextWeekOffset = -1;
                }
            }
        }
        // For humans whose career is archived, entries move one place older, the old week-51 entry
        // object moves to index 0, and it takes the saved week-0 contents.
        for (int i = 0; i < coach.m_NbPlayer; i++) {
            for (int j = 0; j < 2; j++) {
                SPlayerTour humanTour = this.GetHumanTour(i, -1);
                if (humanTour.Compet[j].CareerArchived) {
                    CPlayerBnk humanBnk2 = this.GetHumanBnk(i, -1);
                    SCareer lastCareer = humanBnk2.Career[j][51];
                    for (int l = 51; l > 0; l--) {
                        humanBnk2.Career[j][l] = humanBnk2.Career[j][l - 1];
                    }
                    humanBnk2.Career[j][0] = lastCareer;
                    humanBnk2.Career[j][0].CopyFrom(savedHumanCareer[i][j]);
                }
            }
        }
    }
}
