#region Using Directives


using System;
using UnityEngine;
using TMPro;
 
using Random = UnityEngine.Random;


#endregion

internal partial class CWorldTour {
    #region Methods

    /// <summary>
    /// Change the country number of an item in SDK.
    /// <para />For example, when the human want to choose a country in the narratif, this method can be used to choose the next or previous country.
    /// </summary>
    /// <param name="pItem">The Sdk item.</param>
    /// <param name="ActionNum">The action to change.</param>
    /// <param name="Way">The way to slide along the country list. Could be 1 or -1.</param>
    /// <param name="Ret">Return values.</param>
    /// <param name="Sound">Sound value.</param>
    internal void SlideCountry(CMenuItem pItem, ref int ActionNum, int Way, ref bool Ret, ref int Sound) {
        // For human choice, get the value.
        CMenuItem.SAction Action = pItem.m_pAction[ActionNum];
        // Clamped to the tour's country count so a stored index can't read outside m_Country.
        int Country = Mathf.Clamp((int) Action.pCfg.GetValue(), 0, CGame.m_Tour.m_NbCountry - 1);
        bool Code = false;
        int Self;
        int Best = -1;

        // If the mouse has been wheeled and on this item...
        if(CMenuManagerSys.m_MousePercent != -1f && (pItem.m_Flag & CMenuItem.EFlag.e_MouseWheel) != 0) {
            // Change the country.
            Best = Mathf.Min((int) (CMenuManagerSys.m_MousePercent * m_NbCountry), m_NbCountry - 1);

            // If the mouse is already dragging...
            if(CMenuManagerSys.m_MouseDrag != 0) {
                // No sound.
                Sound = 0;
            }

            // Mark the mouse as dragging.
            CMenuManagerSys.m_MouseDrag = 1;
            // The wheel position maps linearly to an index: 0.5 with 200 countries gives 100, and
            // 1.0 is capped to 199. The result is always stored as a country code, whatever form
            // the value had before.
            Action.pCfg.SetString(m_Country[Best].pCode);

            // Returns before the alphabetical slide, which only applies when the wheel isn't used.
            return;
        }
        
        // If no country index is set, the value may hold a country code...
        if(Country == 0) {
            // Get the actual country.
            string Tmp = Action.pCfg.GetString();

            // Special case for 0, which isn't a country code.
            if(Tmp != null && Tmp != "0") {
                Code = true;
                // With index 0, a non-null string other than "0" is taken as a two-letter code.
                // Code keeps that form when the result is written back.
                Country = GetCountryNum(Tmp, EFindCountry.e_FC_Code2L, "unknown");
            }
        }

        // Get the country's name.
        string Name = m_Country[Country].pName;

        // For each country...
        for(Self = 0; Self < m_NbCountry; Self++) {
            // If no country has been detected...
            if(Best == -1) {
                // The country is closest to actual country we want.
                if(String.Compare(m_Country[Self].pName, Name, true) * Way > 0) {
                    // The first candidate is any name after the current one for Way 1, or before
                    // it for Way -1; multiplying by Way flips the case-insensitive order. Names
                    // equal to the current one are never taken.
                    Best = Self;
                }
            }

            // Else a country as detected...
            else {
                // We test only if the country is between the on we want to detect and the one we have detected.
                if(String.Compare(m_Country[Self].pName, m_Country[Best].pName, true) * Way < 0 &&
                    String.Compare(m_Country[Self].pName, Name, true) * Way > 0) {
                    // Narrow to the nearest: a name between the current one and Best replaces
                    // Best, so the loop ends on the next or previous name in alphabetical order.
                    Best = Self;
                }
            }
        }

        // Special case if we reach the end of the list.
        if(Best == -1 && (pItem.m_Flag & CMenuItem.EFlag.e_Right) != 0) {
            // Start the list from the begining.
            Best = 0;

            // Look for the end of the list.
            for(Self = 1; Self < m_NbCountry; Self++) {
                // Wrap only when the item has e_Right. The same Way-flipped test then keeps the
                // lowest name for Way 1 and the highest for Way -1. Without e_Right, nothing
                // changes at the end of the list.
                if(String.Compare(m_Country[Self].pName, m_Country[Best].pName, true) * Way < 0) {
                    Best = Self;
                }
            }
        }

        // If a country has been found...
        if(Best != -1) {
            // If the value was stored as a country code...
            if(Code) {
                Action.pCfg.SetString(m_Country[Best].pCode);
            }

            // Else...
            else {
                Action.pCfg.SetValue(Best);
            }
        }
    }
    
    /// <summary>
    /// Get the Davis Cup type draw of this current week for the player's country.
    /// </summary>
    /// <param name="PlayerNum">The player number.</param>
    /// <returns>The Davis Cup type draw.</returns>
    internal EDavisCupDraw IsPlayerCountryInDavisCupQualif(int PlayerNum) {
        int Self;
        int Self2;
        int CountryNum = GetPlayerBnk(PlayerNum).Country;

        // Each search leaves its index equal to NbTeam when the country is absent, and the checks
        // below rely on that.
        for(Self = 0; Self < m_Davis[(int) EDavis.e_DC_DoubleQualif].NbTeam; Self++) {
            if(m_Davis[(int) EDavis.e_DC_DoubleQualif].Team[Self].Country == CountryNum) {
                break;
            }
        }

        for(Self2 = 0; Self2 < m_Davis[(int) EDavis.e_DC_Qualif].NbTeam; Self2++) {
            if(m_Davis[(int) EDavis.e_DC_Qualif].Team[Self2].Country == CountryNum) {
                break;
            }
        }

        // The country is in the first Davis Cup draw.
        if(Self < m_Davis[(int) EDavis.e_DC_DoubleQualif].NbTeam) {
            // Also in the second draw.
            if(Self2 < m_Davis[(int) EDavis.e_DC_Qualif].NbTeam) {
                // Result codes: e_PlayOff when in both draws, e_Qualif for the first draw only,
                // e_Final for the second only, e_None for neither.
                return EDavisCupDraw.e_PlayOff;
            }

            // Only in the first draw.
            return EDavisCupDraw.e_Qualif;
        }

        // Only in the second draw.
        if(Self2 < m_Davis[(int) EDavis.e_DC_Qualif].NbTeam) {
            return EDavisCupDraw.e_Final;
        }

        // Not in Davis Cup qualification.
        return EDavisCupDraw.e_None;
    }
    
    /// <summary>
    /// Get the position of a tournament in an array.
    /// </summary>
    /// <param name="Week">The week we want to query.</param>
    /// <param name="Qualif">If true we scan the qualification list.</param>
    /// <param name="Human">The human number. -1 if they are not concerned.</param>
    /// <param name="Tour">The tour needed. Could be anything if Human is -1.</param>
    /// <param name="RealYear">The year on the save game. 0 for now.</param>
    /// <param name="TypeRankFilterLow">The lower filter type rank. -1 for no filter on the lower value.</param>
    /// <param name="TypeRankFilterHigh">The high filter type rank. -1 for no filter on the high value.</param>
    /// <returns>The number of tournament available.</returns>
    internal int GetTournamentForWeek(int Week, bool Qualif, int Human, ETour Tour, int RealYear = 0, int TypeRankFilterLow = -1, int TypeRankFilterHigh = -1) {
        // If the human didn't asked an special year, we query the current one.
        if(RealYear == 0) {
            // Using the save game year.
            RealYear = m_Global.YearIndex + m_Global.StartYear;

            // If the week is in the next year...
            if(Week > 52) {
                // Weeks above 52 belong to the next year. (Week - 1) % 52 + 1 then maps 53 to 1
                // and 104 to 52.
                RealYear++;
            }

            // Put it in the right range. The week started by the number 1.
            Week = (Week - 1) % 52 + 1;

            // Did we reach the new year change ?
            if(Week < m_Global.Week) {
                // A week number already passed this season is taken as next year's.
                RealYear++;
            }
        }

        // For qualification of next week, we need to query the real week for the tournament array.
        int QualifWeek = Qualif ? (Week % 52) + 1 : Week;

        // Get the number of tournament.
        int NbTrn = GetTournamentForWeek(m_TrnInWeek, RealYear, 2, QualifWeek, -1, Tour, TypeRankFilterLow, TypeRankFilterHigh, Human);

        // If it's a search for the qualification of next week and it's the human world tour...
        if(Qualif && Human >= 0) {
            CAssert.Check(Human != -1);

            // Get it's tournament planning, the player and it's partner for double.
            SPlayerTour Player = GetHumanTour(Human, -1);
            // Partner data is only used for the double, after Partner[0] has been checked against
            // -1.
            SPlayerTour Partner = GetPlayerTour(Player.Partner[0]);

            // Look if the human is able to progress.
            for(int Self = 0; Self < NbTrn; Self++) {
                // Get the tournament and the Categoy of it.
                STournamentBnk Trn = GetTourBnk(m_TrnInWeek[Self]);
                SCategory Category = m_Category[(int) Trn.Category];

                // Variable use to know if this tournamentis wroth displaying.
                bool Cancel = false;

                // For "Single" or "Double"...
                for(int Compet = 0; Compet < 2; Compet++) {
                    // Get the rank in single.
                    int Rank = Player.Compet[Compet].Rank[(int) Category.Tour][0].Pos;

                    // If we are looking for the Double...
                    if(Compet == 1) {
                        // If the human doesn't play with a partner...
                        if(Player.Partner[0] == -1) {
                            // No partner, don't scan it.
                            continue;
                        }

                        // If the partner just play a tournament in the same week...
                        // NOTE: (doesn't care about the end of the tournament).
                        if(Partner.TournamentBnk != m_TrnInWeek[Self] && (Partner.Compet[0].TrnInWeek != -1 && Partner.Compet[0].LostRound == -1 ||
                            Partner.Compet[1].TrnInWeek != -1 && Partner.Compet[1].LostRound == -1)) {
                            // No partner, don't scan it.
                            continue;
                        }

                        // The lowest rank is taken.
                        if(Partner.Compet[Compet].Rank[(int) Category.Tour][0].Pos < Rank) {
                            // A lower Pos is a better ranking, so the team is judged on its better
                            // member.
                            Rank = Partner.Compet[Compet].Rank[(int) Category.Tour][0].Pos;
                        }
                    }
                    
                    // If the player can play qualification (in this case tournament draw to qualification).
                    if(Trn.Draw[Compet] != 0 && m_Category[(int) Trn.Category].Qualif[Compet].Draw != 0) {
                        // Query all the tournament next week.
                        for(int TrnInNextWeek = 0; TrnInNextWeek < es_MaxTournamentPerWeek; TrnInNextWeek++) {
                            // Get the tournament.
                            STournamentWeek Trn2 = m_TournamentOfNextWeek[TrnInNextWeek][Compet];

                            // If it's our tournament...
                            if(Trn2.BnkNum == m_TrnInWeek[Self]) {
                                // If there is candidacy no acceptance...
                                if(Trn2.LastDirectAcceptance == -1) {
                                    // This tournament is viable.
                                    Cancel = true;
                                }
                                else {
                                    // Get this candidate rank.
                                    int Rank2 = GetPlayerTour(Trn2.LastDirectAcceptance).Compet[Compet].Rank[(int) Category.Tour][0].Pos;

                                    // If our player is ranked below the last direct acceptance, and there are enough days left for the qualification...
                                    if(Rank > Rank2 && Category.Qualif[Compet].NbRound <= 7 - (m_Global.DayOfWeek + 1)) {
                                        // Despite its name, Cancel set to true keeps the
                                        // tournament; only tournaments left at false are dropped
                                        // below. Days left are 7 - (DayOfWeek + 1). On DayOfWeek 3
                                        // that is 3, so a 3-round qualification fits and a 4-round
                                        // one does not. A higher Pos than the last direct
                                        // acceptance means a worse ranking.
                                        Cancel = true;
                                    }
                                }

                                // No need to look further.
                                break;
                            }
                        }
                    }
                }

                // If this scheduled player can will make something in this week...
                if(!Cancel) {
                    // Drop it !
                    Array.Copy(m_TrnInWeek, Self + 1, m_TrnInWeek, Self, NbTrn - (Self + 1));
                    // Shift the later entries down one slot, clear the freed last slot with -1 and
                    // shrink the count. Self-- makes the loop test the entry that moved into Self.
                    // Example: [5, 8, 9] dropping index 0 gives [8, 9, -1] with NbTrn 2, and 8 is
                    // tested next.
                    m_TrnInWeek[NbTrn - 1] = -1;
                    NbTrn--;

                    // Don't miss one !
                    Self--;
                }
            }
        }

        // If there is a human...
        if(Human >= 0) {
            // Get the real human.
            Human = GetHuman(Human, -1);
        }

        // If a real human exist...
        if(Human >= 0) {
            // Get the Davis Cup type.
            m_TrnInWeekDavisQualif = IsPlayerCountryInDavisCupQualif(Human);
        }
        // Else...
        else {
            // No Davis Cup for them.
            m_TrnInWeekDavisQualif = EDavisCupDraw.e_None;
        }

        // Return the number of tournament available.
        return NbTrn;
    }

    /// <summary>
    /// Get the behavior of the human on the tournament subscription panel.
    /// </summary>
    /// <param name="Action">The SDK action.</param>
    internal void GetWeekTournamentInfo(CMenuItem.SAction Action) {
        // Get the tournament index to display in parameters.
        int Week = Action.pCfg.GetInt(0);

        // Get the human number.
        int Human = Mathf.Clamp(Action.pCfg.GetInt(1), -1, m_NbPlayerHuman - 1);

        // Get the INI section of the tournament.
        string pSectionName = Action.pCfg.GetString(2);

        // If the tournament index is out of range...
        if(Week < 0 || Week >= es_MaxTournamentPerWeek) {
            // We don't want to display it.
            CToo.m_Ini.SetValue(pSectionName, "BnkNum", -1);

            // Return !
            return;
        }

        // Get the tournament.
        int Trn = m_TrnInWeek[Week];

        // Get the week tournament info.
        GetWeekTournamentInfo(Trn, Human, pSectionName, false);
    }

    /// <summary>
    /// Get the description about qualification popup in the parameters.
    /// </summary>
    /// <param name="Action">The value to change.</param>
    internal void GetOtherQualies(CMenuItem.SAction Action) {
        // Get the other qualification index to display in parameters.
        int Week = Action.pCfg.GetInt(0);

        // Get the INI section of the tournament.
        string pSection = Action.pCfg.GetString(2);

        // Get the section.
        CTooIni.CSection Section = CToo.m_Ini.FindSection(pSection);

        // Set informations.
        Section.SetValue("FirstOfWeek", Week == 0);

        // If the index is out of range or there is no qualification...
        if(Week < 0 || Week >= es_MaxTournamentPerWeek || m_OtherQualif[Week] == -1) {
            // We don't want to display it.
            Section.SetValue("BnkNum", -1);

            // Return !
            return;
        }

        // Initialize the values for the tournament considering the week.
        Week = m_OtherQualif[Week];
        // m_OtherQualif entries below es_MaxTournamentPerWeek address single slots. Larger entries
        // address double slots after es_MaxTournamentPerWeek is subtracted, so
        // es_MaxTournamentPerWeek + 3 reads slot 3 of the doubles column.
        STournamentWeek TrnInWeek = Week < es_MaxTournamentPerWeek ? m_TournamentOfWeek[Week][0] : m_TournamentOfWeek[Week - es_MaxTournamentPerWeek][1];
        STournamentBnk Trn = GetTourBnk(TrnInWeek.BnkNum);

        // Get the week tournament info.
        GetWeekTournamentInfo((int) TrnInWeek.BnkNum, -1, pSection, false);

        // Set whereas the human are planned for this qualification.
        Section.SetValue("SinglePlanned", !Trn.AvailableQualif[0]);
        // Planned is the inverse of AvailableQualif for each competition.
        Section.SetValue("DoublePlanned", !Trn.AvailableQualif[1]);
    }

    /// <summary>
    /// Calcul if a player missed a qualification.
    /// </summary>
    /// <param name="TrnNum">The tournament index.</param>
    /// <param name="PlayerNum">The player number.</param>
    /// <param name="c">The competition.</param>
    /// <returns>True if too late.</returns>
    internal bool MissedQualif(int TrnNum, int PlayerNum, int c) {
        // Get the tournament and the category.
        STournamentBnk Trn = GetTourBnk(TrnNum);
        SCategory Category = m_Category[(int) Trn.Category];
        // The ranking is read from career entry 1, one step behind the current entry 0. Unlike the
        // scan in GetTournamentForWeek, this check ignores the days left in the week and whether
        // the partner is busy.
        SPlayerTour Player = GetPlayerTour(PlayerNum);
        CPlayerBnk PlayerBnk = GetPlayerBnk(PlayerNum);

        // Get the player rank for single.
        int Rank = PlayerBnk.Career[c][1].Pos[(int) Category.Tour][0];

        // If the player play double, the best rank of the team is taken.
        if(c == 1 && Player.Partner[0] != -1) {
            // Get the partner.
            CPlayerBnk Partner = GetPlayerBnk(Player.Partner[0]);
            Rank = Mathf.Min(Rank, Partner.Career[c][1].Pos[(int) Category.Tour][0]);
        }

        // If the player can play qualification (in this case tournament draw to qualification).
        if(Trn.Draw[c] != 0 && m_Category[(int) Trn.Category].Qualif[c].Draw != 0) {
            // Query all the tournament next week.
            for(int TrnInNextWeek = 0; TrnInNextWeek < es_MaxTournamentPerWeek; TrnInNextWeek++) {
                // Get the tournament.
                STournamentWeek Trn2 = m_TournamentOfNextWeek[TrnInNextWeek][c];

                // If it's our tournament...
                if(Trn2.BnkNum == TrnNum) {
                    // If there is a last direct acceptance...
                    if(Trn2.LastDirectAcceptance != -1) {
                        // Get this candidate rank.
                        int Rank2 = GetPlayerTour(Trn2.LastDirectAcceptance).Compet[c].Rank[(int) Category.Tour][0].Pos;

                        // If our player is ranked below...
                        if(Rank > Rank2) {
                            // Sorry buddy.
                            return true;
                        }
                    }

                    // No need to look further.
                    break;
                }
            }
        }

        // Ok for this player.
        return false;
    }

    /// <summary>
    /// When the human validate the subscription, the game need to add the human to the tournament.
    /// </summary>
    /// <param name="Action">The Sdk action.</param>
    internal void SelectTournament(CMenuItem.SAction Action) {
        // Get the human.
        int Human = Mathf.Clamp(Action.pCfg.GetInt(0), 0, m_NbPlayerHuman - 1);
        
        // Get the competitions the user has selected.
        int SelectMask = Action.pCfg.GetInt(1);

        // Get the tournament.
        int Trn = Action.pCfg.GetInt(2);

        // Get the player.
        SPlayerTour Player = GetHumanTour(Human, -1);

        // For each competitions...
        for(int Self = 0; Self < 2; Self++) {
            // If the human want to subscribe for in this competition...
            if((SelectMask & (1 << Self)) != 0) {
                // Subscribe or cancel the subscription.
                TogglePlanning(Human, Self, -1, -(Trn + 1), 0, (ETour) (-1), -1, -1);

                // Get the tournament.
                STournamentBnk BnkTrn = GetTourBnk(Trn);

                // If it's this week...
                if(BnkTrn.Week == m_Global.Week) {
                    // Get is the player missed the qualification.
                    bool MissedQualif = this.MissedQualif(Trn, Player.TourNum, Self);

                    // If we have get to this point, it means the human has already the rights to subscribe, so don't check anything else.
                    InsertPlayerInTournament(Player.TourNum, Trn, false, true, Self, MissedQualif);
                }
            }
        }
    }

    /// <summary>
    /// Get the tournament information for the user's screen.
    /// </summary>
    /// <param name="TrnNum">The index of the tournament in TourBnk.</param>
    /// <param name="Human">The human number concerned by this tournament.</param>
    /// <param name="pSectionName">The section to write the information in ini file.</param>
    /// <param name="DirectEnter">True if it's a subscription without any right.</param>
    internal void GetWeekTournamentInfo(int TrnNum, int Human, string pSectionName, bool DirectEnter = false) {
        // The section of information.
        CTooIni.CSection Section = CToo.m_Ini.FindSection(pSectionName);

        // Set the tournament index.
        Section.SetValue("BnkNum", TrnNum);

        // If their is no tournament to info...
        if(TrnNum == -1) {
            // Allow the human to toggle the planning.
            Section.SetValue("CanTogglePlanning", true);

            // No more to do...
            return;
        }

        // Get the tournament and the Category.
        STournamentBnk Trn = GetTourBnk(TrnNum);
        SCategory Category = m_Category[(int) Trn.Category];

        // Set information for the panel.
        Section.SetValue("Type", Category.pName.GetText(false));
        Section.SetValue("TypeRank", (sbyte) Category.TypeRank);
        // Junior is written again below: 0 for the Davis Cup, Category.Tour otherwise.
        Section.SetValue("Junior", (sbyte) Category.Tour);
        Section.SetValue("Color", Category.Color);

        // Ignore an invalid human index.
        CAssert.Check(Human < m_NbPlayerHuman);
        // Besides the assertion, an index past the human count is handled as no human.
        if(Human >= m_NbPlayerHuman) {
            Human = -1;
        }

        // If there is a human...
        if(Human != -1) {
            // Get the human.
            SPlayerTour Player = GetHumanTour(Human, -1);
            CCoach.SHumanExtra HumanExtra = GetHumanExtra(Player);
            
            // If the human is already planned for single or double...
            // NOTE: (not celanedar because coach can subscribe for other human).
            m_HumanPlanned[0] = TournamentPlanned(Player, Trn.Week, 0) == TrnNum;
            // True only when the tournament planned for that week and competition is this one.
            // m_HumanPlanned is reused in the competition loop below.
            m_HumanPlanned[1] = TournamentPlanned(Player, Trn.Week, 1) == TrnNum;
            Section.SetValue("SinglePlanned", m_HumanPlanned[0]);
            Section.SetValue("DoublePlanned", m_HumanPlanned[1]);

            // For the last week we check if there is a special case.
            bool PlannedNextWeek = false;

            // If the human has not yet subscribe for single or double.
            if(!m_HumanPlanned[0] && !m_HumanPlanned[1]) {
                // Get the previous week.
                int PreviousWeek = Trn.Week > 1 ? Trn.Week - 1 : 52;

                // Get that week the player planning.
                CCoach.SHumanExtra.SPlanning PreviousPlanning = HumanExtra.Planning[PreviousWeek];

                // If the player is planned for single or double...
                if(PreviousPlanning.Single || PreviousPlanning.Double) {
                    // If a tournament is set...
                    if(PreviousPlanning.Tournament != -1) {
                        // Get the tournament.
                        STournamentBnk PreviousTrn = GetTourBnk(PreviousPlanning.Tournament);

                        // If the tournament is in two weeks...
                        if(PreviousTrn.NbWeek[0] == 2 || PreviousTrn.NbWeek[1] == 2) {
                            // Set it is planned for the next week.
                            PlannedNextWeek = true;

                            // Display to the player.
                            Section.SetValue("SinglePlanned", 2);
                            // 2 means a two-week tournament planned the week before still covers
                            // this one; the week before week 1 is taken as 52. PlannedNextWeek
                            // then leaves the planning locked but keeps CancelPanic, and so the
                            // cancel fee, off.
                            Section.SetValue("DoublePlanned", 2);
                        }
                    }
                }
            }

            // Check the time to know if the player can subscribe in this tournament.
            int Week = Trn.Week;
            int RealWeek = m_Global.RealWeek;

            // If we pass the next new year...
            bool CancelPanic = false;
            // Weeks after the new year are shifted by 52 so the four-week window can cross it.
            // With RealWeek 50, week 1 becomes 53 and falls inside the window 50..53; week 2
            // becomes 54 and falls outside.
            if(RealWeek + 4 > 52 && Week < RealWeek) {
                Week += 52;
            }

            // True if the week isn't within the next four weeks.
            bool PanicTime = Week >= RealWeek + 4 || Week < RealWeek;

            // If the human has to enter the competition or its too early...
            if(DirectEnter || PanicTime && !PlannedNextWeek) {
                // Allow the human to toggle the planning.
                Section.SetValue("CanTogglePlanning", true);
                // Outside the four-week window (PanicTime true), or on direct entry, the planning
                // stays freely toggleable; inside it, it is locked. These keys get booleans here
                // and integers elsewhere: 0 for locked, 2 for planned and too late to cancel.
                Section.SetValue("CanTogglePlanningS", true);
                Section.SetValue("CanTogglePlanningD", true);
            }
            // Else...
            else {
                // If it's not time the player is already planned...
                if(Player.TournamentBnk != TrnNum && Category.TypeNum != ECatType.e_Davis && Category.TypeNum != ECatType.e_Masters && !PlannedNextWeek) {
                    // then it's too late.
                    CancelPanic = true;
                }

                // Not display it.
                Section.SetValue("CanTogglePlanning", 0);
                Section.SetValue("CanTogglePlanningS", 0);
                Section.SetValue("CanTogglePlanningD", 0);
            }

            // Get the number of day to recover.
            int Recovery = GetNbRecoveringDay(Player.TourNum, true, true);

            // If the player need to recover...
            if(Recovery > 0) {
                // Get the limit of the week to recover.
                int WeekRecovery = RealWeek + ((Recovery) / 7);

                // Where the week is the same, display the information.
                if(Trn.Week >= RealWeek && Trn.Week <= WeekRecovery || (Trn.Week < RealWeek && WeekRecovery > 52 && Trn.Week <= WeekRecovery - 52))
                    Recovery = 1;
                // Else it's too far.
                else
                    Recovery = 0;
            }
            // Else nothing to display.
            else {
                // Recovery ends as a 0/1 flag for "Injured", not a day count. The window covers
                // whole weeks from RealWeek to RealWeek + Recovery / 7. From week 51, 10 days
                // cover weeks 51 and 52; 20 days cover 51, 52 and week 1 through the wrap test
                // above.
                Recovery = 0;
            }

            // Set the recovery information.
            Section.SetValue("Injured", Recovery);

            // If the tournament allow coaches to play...
            Section.SetValue("NeedParter", Category.TypeNum != ECatType.e_Davis && Category.TypeNum != ECatType.e_Masters && Category.TypeNum != ECatType.e_Olympics);

            // Display rank and other information for each competition.
            for(int Compet = 0; Compet < 2; Compet++) {
                // Get the index.
                string pRankIndex = Compet == 0 ? "SingleRank" : "DoubleRank";

                // The cancel fee is half the prize of the last round when it's too late to cancel.
                float LimitPercentAhead = CancelPanic ? (Trn.Gain[(int) Trn.NbRound[Compet]] / 2f) : 0;

                // If it's a double...
                if(Compet == 1) {
                    // Doubles pay a fifth of the singles fee, which is half the gain at index
                    // NbRound. A gain of 10000 gives a fee of 5000 for single and 1000 for double.
                    // Both fees are 0 unless CancelPanic is set, and both are floored before being
                    // written.
                    LimitPercentAhead *= 0.2f;
                }

                // Set the too late calcul.
                Section.SetValue(Compet == 0 ? "CancelFeeS" : "CancelFeeD", Mathf.Floor((float) LimitPercentAhead));

                // If the human is planned in this tournament for thie competition...
                if(m_HumanPlanned[Compet]) {
                    // If it's too late to cancel...
                    if(CancelPanic) {
                        // Planned and too late: toggle value 2 and rank code 5.
                        Section.SetValue(Compet != 0 ? "CanTogglePlanningD" : "CanTogglePlanningS", 2);
                        Section.SetValue(pRankIndex, 5);
                    }

                    // Else yes we can cancel.
                    else {
                        Section.SetValue(pRankIndex, 0);
                    }
                }

                // Else the human can enter the competition...
                else {
                    // Davis competitions have their own calcul.
                    if(Category.TypeNum == ECatType.e_Davis) {
                        Section.SetValue(pRankIndex, (int) 0);
                    }

                    // Default behavior.
                    else {
                        // For double, if the partner is in last year, we need to wait until he finish.
                        if(Compet == 1 && Player.Partner[1] != -1) {
                            // Get the players.
                            SPlayerTour Partner = GetPlayerTour(Player.Partner[1]);

                            // The partner last year ?
                            if(Partner.LastYear) {
                                // The week is in the next year ?
                                if(Week >= 52 || Week < RealWeek) {
                                    // If the season has started...
                                    if(m_Global.Week != 0) {
                                        // Tell him to wait.
                                        Section.SetValue(pRankIndex, (int) 4);

                                        // Skip this part to the next competition.
                                        continue;
                                    }
                                }
                            }
                        }

                        // The margin query calcul (also noted "margin rank" and "rank ceil").
                        float MarginQuerry = 1 + Compet;

                        // Divide by the top players presence.
                        if((sbyte) Category.TypeRank > 3 && Trn.TopPresence != 0) {
                            // The margin starts at 1 for single and 2 for double. For TypeRank
                            // above 3 it is divided by TopPresence, which is skipped at 0 to avoid
                            // a division by zero. A double with TopPresence 2 gets a margin of 1.
                            MarginQuerry /= Trn.TopPresence;
                        }

                        // Get the player rank.
                        int Rank = Player.Compet[Compet].Rank[(int) Category.Tour][0].Pos;

                        // If it a double and the player get a partner...
                        if(Compet == 1 && Player.Partner[1] != -1) {
                            // Get the lower rank.
                            Rank = Mathf.Min(Rank, GetPlayerTour(Player.Partner[1]).Compet[Compet].Rank[(int) Category.Tour][0].Pos);
                        }

                        // Criteria to enter the tournament.
                        // NOTE: DirectDraw |--X--[--DirectDraw--[--X--[--QrDraw--|
                        if(Rank <= Trn.DirectDraw[Compet] * MarginQuerry + Trn.GetBestPlayer()) {
                            // In the main draw.
                            Section.SetValue(pRankIndex, 0);
                        }
                        else {
                            // If the player can event enter the qualification.
                            if(Category.Qualif[Compet].Draw != 0 && (Rank <= (Trn.DirectDraw[Compet] * MarginQuerry * 2.5f) + Trn.GetBestPlayer() || Category.HumanCanAlwaysPlayQualif)) {
                                // The main draw accepts positions up to DirectDraw * margin +
                                // GetBestPlayer(). Qualification accepts up to 2.5 times that draw
                                // term plus the same offset. With DirectDraw 32, margin 1 and an
                                // offset of 5, the main draw takes positions up to 37 and
                                // qualification up to 85.
                                Section.SetValue(pRankIndex, 1);
                            }
                            // Else the player cannot enter the competition.
                            else {
                                // Rank codes written for this panel: 0 main draw, 1 qualification,
                                // 2 ranked too low with a qualification draw, 3 ranked too low
                                // with no qualification draw, 4 waiting for a partner in his last
                                // year, 5 planned and too late to cancel.
                                Section.SetValue(pRankIndex, 2 + (Category.Qualif[Compet].Draw == 0 ? 1 : 0));
                            }
                        }

                        // If the human cannot subscribe...
                        if(!HumanExtra.CanRegisterForTournament(m_Global.Week != 0 && (Week < m_Global.Week || Week > 52))) {
                            // Say it to the human.
                            if(!m_HumanPlanned[Compet ^ 1]) {
                                // Locked and marked 3 only when the human isn't planned in the
                                // other competition (Compet ^ 1). The flag passed is true once the
                                // season has started and the week is either earlier than the
                                // current one or was shifted past 52 above.
                                Section.SetValue(Compet != 0 ? "CanTogglePlanningD" : "CanTogglePlanningS", 0);
                                Section.SetValue(Compet == 0 ? "SinglePlanned" : "DoublePlanned", 3);
                            }
                        }
                    }
                }

                // Last result from the human option. This specially useful for the challenge game mode.
                string pLastResult = Compet != 0 ? "LastResultD" : "LastResultS";
                // Not reached for a double that hit the continue for a partner in his last year,
                // so LastResultD is then left unwritten.
                Section.SetValue(pLastResult, GetLastResult(Player, Trn, Compet));
            }
        }

        // If it's a Davis Cup...
        if(Category.TypeNum == ECatType.e_Davis) {
            // Davis cup qualification round ?
            bool Qualif = false;

            // If the round is set...
            if(Trn.DavisRound != 0) {
                // If the Davis Cup draw double qualification exist...
                if(m_TrnInWeekDavisQualif == EDavisCupDraw.e_PlayOff) {
                    // m_TrnInWeekDavisQualif is the value left by the last GetTournamentForWeek
                    // call, so that call must run first for the same human. When the country is in
                    // both draws (e_PlayOff), only the round equal to the double qualification's
                    // NbRound counts as qualification. Otherwise the country must be in the first
                    // draw only and the round no higher than that NbRound.
                    Qualif = Trn.DavisRound == m_Davis[(int) EDavis.e_DC_DoubleQualif].NbRound;
                }

                // World Group...
                else {
                    // For qualification...
                    Qualif = m_TrnInWeekDavisQualif == EDavisCupDraw.e_Qualif && Trn.DavisRound <= m_Davis[(int) EDavis.e_DC_DoubleQualif].NbRound;
                }
            }

            // Get the Davis Cup.
            SDavisCup DavisCup = m_Davis[Qualif ? (int) EDavis.e_DC_DoubleQualif : (int) EDavis.e_DC_Qualif];
            
            // Set display information for the user with opened side bar.
            Section.SetValue("Name", -1);
            Section.SetValue("Country", -1);
            Section.SetValue("Ground", -1);
            Section.SetValue("GainRaw", -1);
            Section.SetValue("Junior", 0);
            Section.SetValue("DrawS", 4);
            Section.SetValue("DrawD", 1);

            // Get the round to display because of a special case to display the draw.
            int Round = GetDisplayRound(DavisCup.NbRound - Trn.DavisRound + (Qualif ? 1 : 0), Qualif, 0, Trn, false);

            // Set information for the user.
            Section.SetValue("Round", Round);

            // If it's a real human...
            if(Human != -1) {
                // Get the real human.
                CPlayerBnk Player = GetHumanBnk(Human, -1);

                // Get the number of player there is in the same country for selectable widget into the Panel page.
                int NbPlayer = NbPlayerFromCountry(Player.Country, false, true);

                // If there is less than two players in this country...
                if(NbPlayer < 2) {
                    // Cannot select a widget...
                    NbPlayer = 5;
                }
                else {
                    // Allow the user to select a widget...
                    NbPlayer = 4;
                }

                // Set information for the user.
                Section.SetValue("PlayS", NbPlayer);
                // NbPlayer now holds a display code, not a count: 5 when fewer than two players
                // share the human's country, else 4.
                Section.SetValue("PlayD", NbPlayer);
                Section.SetValue("ChoosePartner", 0);
            }

            // Set information for the user with opened side bar, again...
            Section.SetValue("PrizeDetails", -1);
        }
        // Set the tournament behavior for other tournament rather than Davis Cup.
        else {
            // Set information for the panel.
            Section.SetValue("Name", Trn.Name);
            Section.SetValue("Country", m_Country[(int) Trn.Country].pName);
            Section.SetValue("CountryNum", (int) Trn.Country);
            Section.SetValue("Region", m_Country[(int) Trn.Country].Zone);
            Section.SetValue("Ground", GetIconGround(Trn.Ground));
            Section.SetValue("Stadium", Trn.GetStadium(0));
            Section.SetValue("SurfaceType", (int) Trn.GetSurfaceType());
            Section.SetValue("Gain", CToo.FormatNumber(Trn.Gain[8]) + Trn.GainType);
            Section.SetValue("GainRaw", Trn.Gain[8]);
            Section.SetValue("Junior", (sbyte) Category.Tour);
            Section.SetValue("DrawS", Trn.Draw[0]);
            Section.SetValue("DrawD", Trn.Draw[1]);
            Section.SetValue("Round", -1);

            // The first time set the prize details information for the panel.
            if(Trn.PrizeDetail == null) {
                // Store the detail into the tournament bank for optimization.
                Trn.PrizeDetail = "";

                // Get translation messages for the detail.
                string Intro = CMenuManagerSys.GetTextDirect("PrizeCompet", true);
                // Built only while PrizeDetail is null. Later calls reuse the string as is, with
                // the texts fetched the first time.
                string Item = CMenuManagerSys.GetTextDirect("PrizeDetail", true);

                // For single and double...
                for(int Compet = 0; Compet < 2; Compet++) {
                    // Add the competition message.
                    Trn.PrizeDetail += string.Format(Intro, CMenuManagerSys.GetTextDirect(Compet == 0 ? "Single" : "Double", true)) + "\n";

                    // For each rounds of the competition...
                    for(int Round = 0; Round <= Trn.NbRound[Compet]; Round++) {
                        // Get the round to display because of a speial case to display the draw.
                        int RoundR = GetDisplayRound(Round, false, Compet, Trn, false);

                        // Get the round translation message to display.
                        string pPrizeRound = CMenuManagerSys.GetTextDirect(Category.TypeNum == ECatType.e_Masters && Round == Trn.NbRound[Compet] ? "Round12" : ("Round" + (RoundR + 2).ToString("D2")), true);

                        // Add the prize information according the round for the competition.
                        Trn.PrizeDetail += string.Format(Item, pPrizeRound, GetPrizeForRound(Trn, false, Compet, Round));

                        // Next round...
                        if(Round < Trn.NbRound[Compet]) {
                            // Rounds 0 to NbRound inclusive each get a line, with a newline
                            // between lines but none after the last. The round key is "Round"
                            // followed by the display round + 2 in two digits, so display round 0
                            // reads "Round02"; the last Masters round uses "Round12".
                            Trn.PrizeDetail += "\n";
                        }
                    }

                    // Space each competition.
                    if(Compet == 0) {
                        // A blank line separates the single block from the double block, and
                        // nothing trails the double block.
                        Trn.PrizeDetail += "\n\n";
                    }
                }
            }

            // Set information for the panel.
            Section.SetValue("PrizeDetails", Trn.PrizeDetail);

            // If it's a real human...
            if(Human != -1) {
                // Get the human.
                SPlayerTour Player = GetHumanTour(Human, -1);

                // If the tournament allow widget to select a partner...
                if(Category.TypeNum == ECatType.e_Masters || Category.TypeNum == ECatType.e_Olympics) {
                    Section.SetValue("ChoosePartner", 0);
                }
                else {
                    Section.SetValue("ChoosePartner", 1);
                }

                // For each competitions...
                for(int Compet = 0; Compet < 2; Compet++) {
                    // Know the status of the player.
                    int State = Trn.Draw[Compet] != 0 ? 4 : 0;

                    // Get the actual career of this competition.
                    SCareer Career = GetPlayerBnk(Player.TourNum).Career[Compet][0];

                    // If the human is set to do the qualification of tournaments the week they enter them...
                    if(m_HumanDoQualif) {
                        // If it's the week in the tournament...
                        if(m_Global.Week == Trn.Week) {
                            // If the player is subscribed in this tournament...
                            if(Career.TournamentBnk == TrnNum) {
                                State = 2;
                            }
                            else {
                                // If the player don't plan a double this week...
                                if(Compet == 1) {
                                    // States 9 (partner still playing this week) and 7 (no
                                    // partner) can still be replaced by 1 or 6 when MissedQualif
                                    // returns true below.
                                    if(Player.Partner[1] != -1) {
                                        SPlayerTour Partner = GetPlayerTour(Player.Partner[1]);
                                        if(StillPlayingThisWeek(Partner, false)) {
                                            State = 9;
                                        }
                                    }
                                    else {
                                        State = 7;
                                    }
                                }

                                // If the human missed a qualification tournament...
                                if(MissedQualif(TrnNum, GetHuman(Human, -1), Compet)) {
                                    // Not qualified...
                                    bool Qualified = false;

                                    // If the human can play in the main draw this week, wich means no there is no need to play last round qualification...
                                    if(Career.TournamentBnk != -1 && !Career.Is(SCareer.EFlag.e_Qualif)) {
                                        CWorldTour.SCategory CurCategory = m_Category[(int) m_TourBnk[Career.TournamentBnk].Category];

                                        // If the tournament is a Grade one...
                                        int MaxLoseRound = 3;
                                        // One round fewer is allowed when the player's country
                                        // differs from the tournament's: 3 at home, 2 abroad.
                                        if(GetPlayerBnk(Player.TourNum).Country != Trn.Country)
                                            MaxLoseRound--;

                                        // TypeNum is compared as a number, so this test depends on
                                        // the order of ECatType. The points bar is a percentage of
                                        // the category's first point value: 400 with
                                        // m_MinPointForWildcard at 25 gives 100.
                                        if((int) CurCategory.TypeNum <= 2 && Career.LostRound <= MaxLoseRound &&
                                            Career.Points[(int) Category.Tour][0] >= Category.Point[(int) Category.Tour][0][0][0] * m_MinPointForWildcard / 100) {
                                            // Maybe qualified !
                                            Qualified = true;
                                        }
                                    }

                                    // So far so good.
                                    State = Qualified ? 6 : 1;
                                }
                            }
                        }
                        // If the tournament's serse we want to know if the player can do the qualification for prepare the main draw play...
                        else if(Section.GetBool("ChooseQualif") && Trn.Draw[Compet] != 0 && m_Category[(int) Trn.Category].Qualif[Compet].Draw != 0) {
                            // For double, the partner must be free.
                            if(Compet == 1) {
                                // Get the partner of the human.
                                SPlayerTour Partner = GetPlayerTour(Player.Partner[0]);

                                // If the partner is occupate, or if it's no sense to play a double qualification alone...
                                if(Player.Partner[0] == -1 || Partner.Compet[0].TrnInWeek != -1 || Partner.Compet[1].TrnInWeek != -1) {
                                    // Cannot play.
                                    State = 7;
                                }
                                // Else...
                                else {
                                    // Remove the partner from other tournaments.
                                    RemovePlayerFromTournament(Player.Partner[0], ECatType.e_None, 2, -1, true, TrnNum);

                                    // If the partner has a partner, but it he's not the human partner...
                                    if(Partner.Partner[1] != -1) {
                                        // Break the previous team.
                                        GetPlayerTour(Partner.Partner[1]).Partner[1] = -1;
                                        // The other player's link must be cleared first, since
                                        // Partner.Partner[1] is what finds him. Building this
                                        // panel with ChooseQualif set thus changes game state: the
                                        // partner is withdrawn from other tournaments and his
                                        // previous team is split.
                                        Partner.Partner[1] = -1;
                                    }

                                    // Cool for double.
                                    State = 3;
                                    Section.SetValue("ChoosePartner", 0);
                                }
                            }
                            // Cool for single.
                            else {
                                State = 3;
                            }
                        }
                    }

                    // Set planning indication.
                    if(State == 2 || State == 1) {
                        // States 1 (missed qualification) and 2 (subscribed this week) also mark
                        // the competition as planned.
                        Section.SetValue(Compet == 0 ? "SinglePlanned" : "DoublePlanned", true);
                    }

                    // Set information the user.
                    Section.SetValue(Compet == 0 ? "PlayS" : "PlayD", State);
                }
            }
        }
    }
    
    /// <summary>
    /// Get the last result for this tournament (option for challenge mode).
    /// </summary>
    /// <param name="p">The player.</param>
    /// <param name="BnkTrn">The tournament.</param>
    /// <param name="c">The competition Single/Double.</param>
    /// <returns>The round to display, or -1 if there is no result.</returns>
    internal int GetLastResult(SPlayerTour p, STournamentBnk BnkTrn, int c) {
        // Get the category.
        SCategory Category = m_Category[(int) BnkTrn.Category];

        // No for Davis.
        if(Category.TypeNum != ECatType.e_Davis) {
            // Get the number week for the player.
            int NbWeek = m_Global.RealWeek - BnkTrn.Week - BnkTrn.NbWeek[c];

            // The first week of the year ?
            if(NbWeek < 0 && m_Global.YearIndex > 0) {
                // NbWeek counts weeks since the tournament's last week: RealWeek 20 and a one-week
                // tournament in week 15 give 4. Early in the year the result goes negative and 52
                // is added, except in the first season: RealWeek 2 and a one-week tournament in
                // week 50 give -49 + 52 = 3.
                NbWeek += 52;
            }

            // The current career is already archived ?
            if(p.Compet[c].CareerArchived) {
                // An archived current career shifts the history by one entry, so the index moves
                // with it. Results are only looked up 0 to 51 weeks back, and a tournament of the
                // same Family counts as a match.
                NbWeek++;
            }

            // If the week is decent...
            if(NbWeek >= 0 && NbWeek < 52) {
                // Get the career.
                SCareer Career = GetPlayerBnk(p.TourNum).Career[c][NbWeek];

                // Tournament already played this week ?
                if(Career.TournamentBnk == BnkTrn.Num || (BnkTrn.Family != null && Career.TournamentBnk >= 0 &&
                    BnkTrn.Family == m_TourBnk[Career.TournamentBnk].Family)) {
                    // Result !
                    return GetDisplayRound(Career.LostRound, Career.Is(SCareer.EFlag.e_Qualif), c, BnkTrn, false, 0, Career.Is(SCareer.EFlag.e_Retirement));
                }
            }
        }

        // Else no result found.
        return -1;
    }
    
    /// <summary>
    /// Get the potential doubles partner for future subscription.
    /// </summary>
    /// <param name="Action">The Sdk action.</param>
    /// <param name="Recurs">Count the number of call.</param>
    internal void GetDoublePartner(CMenuItem.SAction Action, int Recurs = 0) {
        // Get the human.
        int Human = Action.pCfg.GetInt(0);
        
        // Get the number of partner the human want.
        int NbMaxPartnner = Action.pCfg.GetInt(1);

        // Get the param for eventual multiple selection.
        CParam Partner = Action.pCfg.GetParam(2);

        // Get if players retiring this year must be skipped.
        bool AddSinglePlayerToDisplay = Action.pCfg.GetInt(3) == 2;

        // Declare all the variables.
        int Self;
        // NbPartnerFound counts every displayed player, coached ones included, and feeds the limit
        // check. NbPartnerNow counts only computer partners and decides whether to retry.
        int NbPartnerFound = 0;
        int NbPartnerNow = 0;
        int Partnership = Partner.GetInt();

        // Set information about the player.
        SPlayerTour Player = GetHumanTour(Human);
        CPlayerBnk PlayerBnk = GetHumanBnk(Human);

        // Get the coach.
        CCoach Coach = m_Coach[Player.CoachNum];

        // Get the ranking criteria.
        int RankingCrit = (int) Mathf.Min((m_NbPlayerActive * 0.55f), (Player.Compet[1].Rank[PlayerBnk.Junior ? 1 : 0][0].Pos * 0.75f));
        // Example: 1000 active players give 550, and a double position of 400 gives 300, so the
        // criterion is 300. A better single position of 200 moves it to 200 + sqrt(100) = 210. The
        // criterion is both the first index searched in the sorted list and the best single
        // position accepted.
        if(Player.Compet[0].Rank[PlayerBnk.Junior ? 1 : 0][0].Pos < RankingCrit) {
            RankingCrit = (int) (Player.Compet[0].Rank[PlayerBnk.Junior ? 1 : 0][0].Pos + Mathf.Sqrt(RankingCrit - Player.Compet[0].Rank[PlayerBnk.Junior ? 1 : 0][0].Pos));
        }

        // If it's a recursive call, try to dramatically change the criteria.
        if(Recurs > 0) {
            // From a criterion of 210, the second pass uses max(400, 105) = 400 and the third uses
            // max(100, 105) = 105. The second pass therefore starts further from the top of the
            // list and the third starts close to it.
            RankingCrit = Mathf.Max(700 - Recurs * 300, RankingCrit / 2);
        }

        // No players set to display.
        SetDisplayFlag(false);

        // If the human already planned this week...
        if(Partnership != -1) {
            // If it's a computer player...
            if(!IsHuman(Partnership)) {
                // Display the informations.
                SetDisplayFlag(true, Partnership);
                // An existing computer partner is shown and counted once here; the search loop
                // skips him through IA == Partnership.
                NbPartnerFound++;
                NbPartnerNow++;
            }
            else {
                // Get the player.
                SPlayerTour Player2 = GetPlayerTour(Partnership);

                // If the human partner is already in a tournament...
                if(Player2.TournamentBnk != -1) {
                    // Real human are disabled !
                    Partner.SetValue(-1);
                }
            }
        }

        // Get whether players can enter qualifications.
        bool ChooseQualif = CToo.m_Ini.GetBool("Board", "ChooseQualif", true);

        // Get the favorite partner the user has stored.
        int FavoritePartner = Mathf.Clamp(CToo.m_Ini.GetInt("WT_Sav", "FavPartner", -1), -1, m_NbPlayerTotal - 1);

        // Get the current year.
        int CurYear = m_Global.GetCurrentYear();

        // Get the number of active players.
        int NbActivePlayer = GetNbActivePlayer(PlayerBnk.Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro);

        // For each active players...
        for(Self = RankingCrit; Self < NbActivePlayer; Self++) {
            // Get the player.
            int IA = m_SortedPlayer[0][Self].r2p[PlayerBnk.Junior ? 1 : 0][1][0];

            // If the human has a preference about his partner...
            if(FavoritePartner != -1) {
                // If it's too far...
                if(Self > RankingCrit) {
                    // Forget it.
                    FavoritePartner = -1;

                    // Reset the search.
                    Self -= 2;
                    // The favorite is tried only at the first index, in place of the sorted entry
                    // there. On the next step the favorite is dropped and Self goes back two, so
                    // after the increment the walk restarts at RankingCrit and sees the entry the
                    // favorite displaced. Example: RankingCrit 210 gives Self 211, back to 209,
                    // then 210.
                    continue;
                }
                // If the favorite isn't available...
                else if(GetPlayerTour(FavoritePartner).Active == false || GetPlayerTour(FavoritePartner).Compet[1].Rank[PlayerBnk.Junior ? 1 : 0][0].Pos < RankingCrit * .9f) {
                    // Forget it.
                    FavoritePartner = -1;
                }
                // Yes !
                else {
                    // Get the favorite.
                    IA = FavoritePartner;
                }
            }

            // If the player is human...
            if(IsHuman(IA)) {
                // Next...
                continue;
            }

            // Get the player.
            SPlayerTour Computer = GetPlayerTour(IA);
            CPlayerBnk ComputerBnk = GetPlayerBnk(IA);

            // Favorite partner isn't the top one...
            int ComputerRank = Computer.Compet[1].Rank[PlayerBnk.Junior ? 1 : 0][0].Pos;
            // In the sorted walk, a double position above the index is only expected when the
            // favorite replaced the sorted entry.
            CAssert.Check(ComputerRank <= Self || FavoritePartner != -1);

            // Different tour (pro/junior) ?
            if(ComputerBnk.IsJunior() ^ PlayerBnk.IsJunior()) {
                // Next...
                continue;
            }

            // The player isn't good enought ?
            if(Computer.Compet[0].Rank[PlayerBnk.Junior ? 1 : 0][0].Pos < RankingCrit) {
                // Next...
                continue;
            }

            // If the player is about retiring...
            if(Computer.LastYear && m_Global.RetiringTime) {
                // Next...
                continue;
            }

            // If the searching appear next year, and the candidate just retire this year...
            if(AddSinglePlayerToDisplay) {
                // Get the candidate.
                CPlayerBnk PlayerRetiring = GetPlayerBnk(IA);

                // Compare the timing.
                if(PlayerRetiring.Date[4] + PlayerRetiring.Date[5] - 1 == CurYear) {
                    // Next...
                    continue;
                }
            }

            // No more to display for partners...
            if(NbPartnerFound >= NbMaxPartnner) {
                // Be hurry to go to the next test.
                continue;
            }

            // The current partner is already displayed...
            if(IA == Partnership) {
                // Next player.
                continue;
            }

            // If qualifications aren't allowed and the player plays next week...
            if(!ChooseQualif && StillPlayingOnWeek(IA, m_Global.Week + 1)) {
                // This player is already planned in the next week...
                continue;
            }

            // If this player is already displayed...
            if(Computer.Compet[0].DisplayFlag) {
                // Next player.
                continue;
            }

            // For each competitions...
            int Compet;
            // A candidate is busy, and the loop breaks with Compet below 2, in two cases. With
            // qualifications allowed: he is entered in any qualification other than the single
            // qualification of the tournament the human is planned in. Without them: his current
            // career entry is a qualification still running (LostRound 0) in another tournament,
            // or any doubles one.
            for(Compet = 0; Compet < 2; Compet++) {
                // If it's allowed to play qualification...
                if(ChooseQualif) {
                    // Get the tournament.
                    int Trn = Computer.Compet[Compet].TrnInWeek;

                    // If the player is subscribe in a tournament...
                    if(Trn != -1) {
                        STournamentWeek Week = m_TournamentOfWeek[Trn][Compet];

                        // If it's a qualification, and this qualification isn't the one for which the human as planned...
                        if(Week.Qualif && (Compet == 1 || Week.BnkNum != Player.TournamentBnk)) {
                            // The player is busy.
                            break;
                        }
                    }
                }
                // If it's only main draw possibility...
                else {
                    // Get his career.
                    SCareer Career = ComputerBnk.Career[Compet][0];
                     
                    // If this player is still in the qualification of a tournament the human is not planned in...
                    if(Career.TournamentBnk != -1 && Career.Is(SCareer.EFlag.e_Qualif) && Career.LostRound == 0 &&
                        (Compet == 1 || Career.TournamentBnk != Player.TournamentBnk)) {
                        // Next player.
                        break;
                    }
                }
            }

            // If the player is busy, next player...
            if(Compet < 2) {
                continue;
            }

            // Compare partners.
            int Score = GetScoreDoubleTeam(IA, Player.TourNum, 1);

            // If the player already has a partner...
            if(Computer.Partner[1] != -1) {
                // ..and he's a human.
                if(IsHuman(Computer.Partner[1])) {
                    // Next this time.
                    continue;
                }

                // Get the score of the current partner.
                int ScorePartner2 = GetScoreDoubleTeam(IA, Computer.Partner[1], 1);

                // Check for one basic rule, also called try the best thing, but not a lot (performance).
                if(ScorePartner2 >= Score + 50 && Recurs == 0 && CToo.GetRand(100) > 2 + 1500 / (ScorePartner2 + 10))
                    continue;
            }

            // Prepare possibility to select this partner.
            float Preselect = Mathf.Clamp((RankingCrit + 19) / (((Self + RankingCrit) * .5f) + 19.5f), .01f, .99f);

            // Try our chance against a computer from the same country...
            if(PlayerBnk.Country == ComputerBnk.Country) {
                // The Computer is less attractive...
                Preselect *= .75f;
            }

            // The favorite partner is always selected...
            if(IA == FavoritePartner) {
                // Example: RankingCrit 210 at Self 410 gives 229 / 329.5, about 0.695, or about
                // 0.521 for the same country; the test then uses 1 minus that. The favorite's 100
                // is far above the 0 to 1 range of the others.
                Preselect = 100;
            }
            else {
                Preselect = 1 - Preselect;
            }

            // Select this partner if nobody else was selected.
            if(Recurs > 1 || TemRandom(100) > 2 + 2000 / (Score + 10) || NbPartnerFound == 0 || TemRandom(100) <= Preselect * 100 * m_AdjustDouble[(int) ComputerBnk.Style]) {
                // If there is no partner defined yet, it's it...
                if(NbPartnerNow == 0 && Partner.GetValue() == -1) {
                    // The acceptance test above takes every candidate on the third pass, the first
                    // candidate while nothing has been found, and otherwise decides by chance. The
                    // first accepted computer becomes the partner only if none was set.
                    Partner.SetValue(IA);
                }

                // Display this player.
                NbPartnerFound++;
                NbPartnerNow++;
                SetDisplayFlag(true, IA);
            }
        }

        // For each coached players...
        for(Self = 0; Self < Coach.m_NbPlayer; Self++) {
            // If our human is coach and not the player...
            if(Self == Player.HumanNum)
                continue;

            // Get the real human.
            SPlayerTour BlackSheep = GetHumanTour(Self, -1);

            // We do not care if the player is already subscribe for a tournament, even for this one...
            // As the human may want to find a partner but don't want to change the tournament alread planned.
            if((BlackSheep.TournamentBnk == -1 || BlackSheep.TournamentBnk == Player.TournamentBnk && !BlackSheep.Compet[1].Playing) &&
                TournamentPlanned(BlackSheep, m_Global.Week, -1) == -1 && TournamentPlanned(BlackSheep, m_Global.Week + 1, -1) == -1 ||
                BlackSheep.TourNum == Player.Partner[1]) {
                // Count this player.
                NbPartnerFound++;

                // Display the black sheep.
                SetDisplayFlag(true, BlackSheep.TourNum);
            }
        }

        // Store the number of partners found.
        Action.pCfg.SetValue(NbPartnerFound);

        // If no computer partner was found...
        if(NbPartnerNow == 0) {
            // If it's the first call, try a recursive call with relaxed conditions...
            if(Recurs < 2) {
                // At most three passes run (Recurs 0, 1, 2). Each pass starts with
                // SetDisplayFlag(false) and writes its own count into the action, so the value and
                // flags left behind are those of the last pass. The coached players are flagged
                // again in every pass.
                GetDoublePartner(Action, Recurs + 1);
            }

            // Looks like there is no playable partner.
            else {
                // Reached only after the third pass also found no computer partner.
                Debug.LogWarningFormat("Couldn't find any potential doubles partner for {0} !", PlayerBnk.Name);
            }
        }
    }

    #endregion
}
