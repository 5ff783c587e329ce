/*
 * Charges a coach's group for plane tickets and hotel nights, prices and records each player's
 * next trip, runs sponsor contracts and their objectives, and adjusts motivation each week.
 * PayPlaneTicket and PayHotel work in passes over the current coach's players. First each player
 * pays their own cost and the class or stars of players paying for the coach are collected. Then
 * each staff entry's fee is split among the players it serves at that tournament, and last the
 * coach's own cost is shared in proportion to class or stars. GetTravelBasePrice sets
 * PlaneBasePrice, AtTournament and CurrentLocation, which PayPlaneTicket later reads, and writes
 * WT_Intern ini values for the travel menus. A location of m_MaxTournament or more stands for a
 * Davis Cup country: its country index plus m_MaxTournament.
 */
using UnityEngine;

internal partial class CWorldTour
{
    /// <summary>
    /// Charges every player flagged InPlane on the current coach, then clears the flags and sets
    /// m_GoingTo to -2. It needs PlaneBasePrice, PlaneClass and AtTournament to be set already, as
    /// GetTravelBasePrice does.
    /// </summary>
    internal void PayPlaneTicket()
    {
        CCoach coach = this.m_Coach[this.m_CurrentCoach];
        int i;
        // These collect the classes of players who pay for the coach's travel; the third pass
        // divides by SumPlaneClass.
        int SumPlaneClass = 0;
        int MaxPlaneClass = 0;
        for (i = 0; i < coach.m_NbPlayer; i++)
        {
            CCoach.SHumanExtra player = coach.m_Player[i];
            SPlayerTour playerTour = this.GetPlayerTour(player.TourNum);
            CPlayerBnk playerBnk = this.GetPlayerBnk(player.TourNum);
            if (!player.InPlane)
            {
                continue;
            }
            this.m_Travelled = true;
            // The player's own fare is base price times class; for example, base 600 in class 2
            // costs 1200.
            this.Pay(player, EMoney.e_MA_Plane, player.PlaneBasePrice*player.PlaneClass);
            if (player.PayingForCoachTravel)
            {
                if (MaxPlaneClass < (int)player.PlaneClass)
                    MaxPlaneClass = (int)player.PlaneClass;
                SumPlaneClass += (int)player.PlaneClass;
                // The coach and its entry at index es_ATP_FallingAge follow the paying traveller;
                // with several payers, the last one in player order sets the destination.
                coach.m_Team[es_ATP_FallingAge].AtTournament = coach.m_AtTournament = player.AtTournament;
            }
            // Hours come from the base price at 100 per hour, so 1100 means 11 hours; a sponsor
            // plane discount halves the price and so halves the hours as well.
            float NbTravelHour = (float)(int)player.PlaneBasePrice / 100f;
            // Only hours beyond three tire the player; flights of 3 hours or less skip the form
            // loss, rest, SleepBeforeNextDay reset and moral update below.
            float Tiredness = NbTravelHour - 3f;
            if (Tiredness <= 0f)
            {
                continue;
            }
            // The class index is clamped to 0..3, so class 1 uses the first rate and anything
            // above 4 uses the last; an 11-hour flight gives (11-3)*4 = 32 times that rate.
            Tiredness *= 4f * CWorldTour.PayPlaneTicket_ClassToRate[Mathf.Clamp((int)(player.PlaneClass - 1), 0, 3)];
            // Talent[10] works as a percentage cut, so a value of 25 removes a quarter of the
            // tiredness.
            if ((double)playerBnk.Talent[10] != 0.0)
            {
                Tiredness *= 1f - playerBnk.Talent[10] / 100f;
            }
            if (playerBnk.IsJunior())
            {
                Tiredness *= this.m_JuniorTravelTirednessScale;
            }
            // The form values from before the flight are kept on the player record before they are
            // lowered.
            player.PrevShortTermForm = playerBnk.Skill[24];
            player.PrevLongTermForm = playerBnk.Skill[25];
            playerBnk.Skill[24] = Mathf.Max(playerBnk.Skill[24] - Tiredness, 0.0f);
            // Long-term form loses 0.4 times the short-term loss; both are floored at 0.
            playerBnk.Skill[25] = Mathf.Max(playerBnk.Skill[25] - Tiredness * 2f * 0.2f, 0.0f);
            // A flight of 8 hours or more waives the next hotel night (PayHotel reads
            // DontPayNextHotelNight) and rests by an amount that falls as the class rate rises;
            // shorter flights use RestAndSleep.
            if ((double)NbTravelHour >= 8.0)
            {
                player.DontPayNextHotelNight = true;
                this.Rest(playerBnk, 35f - es_RestBaseRate * CWorldTour.PayPlaneTicket_ClassToRate[Mathf.Clamp((int)(player.PlaneClass - 1), 0, 3)]);
            }
            else
            {
                this.RestAndSleep(playerBnk, true, false);
            }
            player.SleepBeforeNextDay = false;
            this.UpdateMoralWhenTravel(playerTour, NbTravelHour);
        }
        // Second pass, over the staff entries below index es_ATP_FallingAge: bit j of TravelWith
        // and PayFor refers to m_Player[j], and Num -1 marks an empty entry.
        for (i = 0; i < es_ATP_FallingAge; i++)
        {
            CCoach.STeam sTeam = coach.m_Team[i];
            if ((int)sTeam.Num == -1)
                continue;
            STrainer sTrainer = this.m_Trainer[(int)sTeam.Num];
            int PlayerIdx;
            for (PlayerIdx = 0; PlayerIdx < coach.m_NbPlayer; PlayerIdx++)
            {
                CCoach.SHumanExtra traveller = coach.m_Player[PlayerIdx];
                // The entry moves with the first player in its TravelWith mask who flew this time.
                if (((int)sTeam.TravelWith & 1 << PlayerIdx) != 0 && traveller.InPlane)
                {
                    if (sTeam.AtTournament != traveller.AtTournament)
                        sTeam.AtTournament = traveller.AtTournament;
                    break;
                }
            }
            // The loop ran to the end without a flying companion, so this entry owes no flight
            // this time.
            if (PlayerIdx == coach.m_NbPlayer)
                continue;
            // The count covers players in PayFor at the entry's tournament; the assert expects at
            // least one, since the next loop divides by it.
            int NbPayingPlayer = 0;
            for (int j = 0; j < coach.m_NbPlayer; j++)
            {
                if (((int)sTeam.PayFor & 1 << j) != 0 && sTeam.AtTournament == coach.m_Player[j].AtTournament)
                    NbPayingPlayer++;
            }
            CAssert.Check(NbPayingPlayer != 0, string.Empty);
            for (int k = 0; k < coach.m_NbPlayer; k++)
            {
                // Each payer's share is its own base price times the trainer's Plane rate, split
                // by ceiling division: 3001 split over 2 gives (3001+1)/2 = 1501 each.
                if (((int)sTeam.PayFor & 1 << k) != 0 && sTeam.AtTournament == coach.m_Player[k].AtTournament)
                    this.Pay(coach.m_Player[k], EMoney.e_MA_Team, ((int)coach.m_Player[k].PlaneBasePrice * (int)sTrainer.Plane + NbPayingPlayer - 1) / NbPayingPlayer);
            }
        }
        // Third pass: the coach flies in the highest class, and each payer covers
        // base*MaxPlaneClass*class/SumPlaneClass. With classes 1 and 3 (max 3, sum 4) and base
        // 800, they pay 600 and 1800.
        bool CoachWithPlayer = false;
        for (i = 0; i < coach.m_NbPlayer; i++)
        {
            CCoach.SHumanExtra sHumanExtra = coach.m_Player[i];
            // This check counts every player, flying or not.
            if (coach.m_AtTournament == sHumanExtra.AtTournament)
            {
                CoachWithPlayer = true;
            }
            if (!sHumanExtra.InPlane)
            {
                continue;
            }
            if (sHumanExtra.PayingForCoachTravel)
            {
                this.Pay(sHumanExtra, EMoney.e_MA_Plane, (int)sHumanExtra.PlaneBasePrice * MaxPlaneClass * (int)sHumanExtra.PlaneClass / SumPlaneClass);
            }
            // Clearing InPlane keeps a repeated call from charging the same trip again.
            sHumanExtra.InPlane = false;
        }
        // If the coach shares a tournament with any player, players elsewhere stop paying for it;
        // if not, coach and entry go to -1, the value GetTravelBasePrice gives AtTournament for
        // the coach center.
        if (CoachWithPlayer)
        {
            for (i = 0; i < coach.m_NbPlayer; i++)
            {
                CCoach.SHumanExtra sHumanExtra2 = coach.m_Player[i];
                if (sHumanExtra2.PayingForCoachTravel && sHumanExtra2.AtTournament != coach.m_AtTournament)
                {
                    sHumanExtra2.PayingForCoachTravel = false;
                }
            }
        }
        else
        {
            CAssert.Check(coach.m_AtTournament == -1, string.Empty);
            coach.m_Team[es_ATP_FallingAge].AtTournament = coach.m_AtTournament = -1;
        }
        // -2 lets GetTravelBasePrice treat the coach as free for any destination when it sets
        // CoachCanGo.
        coach.m_GoingTo = -2;
    }

    /// <summary>
    /// Charges one hotel night. Players at the coach center or with a waived night pay nothing, and
    /// the last pass clears the waiver, so one long flight waives exactly one night.
    /// </summary>
    internal void PayHotel()
    {
        CCoach coach = this.m_Coach[this.m_CurrentCoach];
        int SumHotelStar = 0;
        int MaxHotelStar = 0;
        // The coach's nightly price is halved once any charged player's sponsor gives a hotel
        // discount, whether or not that player pays for the coach.
        int CoachHotelPrice = (int)this.m_BaseHotelPrice;
        int i = 0;
        for (; i < coach.m_NbPlayer; i++)
        {
            CCoach.SHumanExtra playerUI = coach.m_Player[i];
            SPlayerTour playerTour = this.GetPlayerTour(playerUI.TourNum);
            // The per-star price actually charged is stored here so the staff share below uses it;
            // it is reset to 0 for players not charged.
            playerUI.m_BaseHotelPrice = 0;
            if (!playerTour.InCoachCenter && !playerUI.DontPayNextHotelNight)
            {
                int price = (int)this.m_BaseHotelPrice;
                if ((int)playerUI.Sponsor != -1 && playerUI.SponsorNbWeek != 0 && this.m_Sponsor[(int)playerUI.Sponsor].Advantage == SSponsor.EAdvantage.e_Advantage_HotelDiscount)
                {
                    // Half of the base price, rounded up: 75 becomes 38.
                    price = CoachHotelPrice = ((int)this.m_BaseHotelPrice + 1 >> 1);
                }
                playerUI.m_BaseHotelPrice = price;
                // The player's night costs price times hotel stars.
                this.Pay(playerUI, EMoney.e_MA_Hotel, price * (int)playerUI.HotelStar);
                if (playerUI.PayingForCoachTravel)
                {
                    if (MaxHotelStar < (int)playerUI.HotelStar)
                        MaxHotelStar = (int)playerUI.HotelStar;
                    SumHotelStar += (int)playerUI.HotelStar;
                    // As with planes, the coach follows the paying player; the last one in order
                    // wins.
                    coach.m_Team[es_ATP_FallingAge].AtTournament = coach.m_AtTournament = playerUI.AtTournament;
                }
                this.UpdateMoralWhenHotel(playerTour);
            }
        }
        for (i = 0; i < es_ATP_FallingAge; i++)
        {
            CCoach.STeam sTeam = coach.m_Team[i];
            // Entries stay at their AtTournament from earlier travel; -1 means not placed at a
            // tournament, so no hotel is charged.
            if ((int)sTeam.Num != -1 && sTeam.AtTournament != -1)
            {
                STrainer sTrainer = this.m_Trainer[(int)sTeam.Num];
                int NbPayingPlayer = 0;
                int j = 0;
                for (; j < coach.m_NbPlayer; j++)
                {
                    CCoach.SHumanExtra sHumanExtra = coach.m_Player[j];
                    // Players whose night is waived are left out of both the count and the charge;
                    // if none remain, the entry costs nothing tonight.
                    if (((int)sTeam.PayFor & 1 << j) != 0 && sTeam.AtTournament == sHumanExtra.AtTournament && !sHumanExtra.DontPayNextHotelNight)
                    {
                        NbPayingPlayer++;
                    }
                }
                if (NbPayingPlayer != 0)
                {
                    for (j = 0; j < coach.m_NbPlayer; j++)
                    {
                        CCoach.SHumanExtra sHumanExtra2 = coach.m_Player[j];
                        if (((int)sTeam.PayFor & 1 << j) != 0 && sTeam.AtTournament == sHumanExtra2.AtTournament && !sHumanExtra2.DontPayNextHotelNight)
                        {
                            // Ceiling split of the player's own per-star price times the trainer's
                            // Hotel rate, so a player with the sponsor discount pays on the halved
                            // price.
                            this.Pay(coach.m_Player[j], EMoney.e_MA_Team, ((int)sHumanExtra2.m_BaseHotelPrice * (int)sTrainer.Hotel + NbPayingPlayer - 1) / NbPayingPlayer);
                        }
                    }
                }
            }
        }
        // Last pass: the coach's room is priced at the highest star level, shared by stars. With
        // stars 2 and 4 at price 100, max 4 and sum 6 give 133 and 266.
        for (i = 0; i < coach.m_NbPlayer; i++)
        {
            CCoach.SHumanExtra sHumanExtra3 = coach.m_Player[i];
            SPlayerTour playerTour2 = this.GetPlayerTour(sHumanExtra3.TourNum);
            if (playerTour2.InCoachCenter || sHumanExtra3.DontPayNextHotelNight)
            {
                sHumanExtra3.DontPayNextHotelNight = false;
            }
            else if (sHumanExtra3.PayingForCoachTravel)
            {
                this.Pay(sHumanExtra3, EMoney.e_MA_Hotel, MaxHotelStar * CoachHotelPrice * (int)sHumanExtra3.HotelStar / SumHotelStar);
            }
        }
    }

    /// <summary>
    /// Returns false only when a human player turns down the TravelNow menu; a player already at
    /// the center returns true at once.
    /// </summary>
    internal bool GotoCoachCenter(SPlayerTour p)
    {
        if (p.InCoachCenter)
        {
            return true;
        }
        if (this.IsHuman((int)p.TourNum))
        {
            this.WaitForMenu(CWorldTour.EMenu.e_Menu_TravelNow, -1, -1, p.TourNum, 0f, 0f, false);
            // The menu's answer comes back through the WT_Intern ini section under the key Yes.
            if (!CToo.m_Ini.GetBool("WT_Intern", "Yes", false))
            {
                return false;
            }
            CCoach coach = this.m_Coach[(int)p.CoachNum];
            // The chosen court falls back to the coach's default surface when the coach does not
            // have a matching court.
            p.TrainingSurface = (short)this.GetHumanExtra(p).TrainingCourtAtCoachCenter;
            if (!coach.Have(CCoach.GroundToCoachCourt((int)p.TrainingSurface)))
            {
                p.TrainingSurface = (short)coach.GetDefaultTrainingSurface();
            }
            // The fare is computed before InCoachCenter is set, so the trip starts from the
            // player's current location; the call also sets AtTournament to -1 and CurrentLocation
            // to the center's zone.
            this.WaitForMenu(CWorldTour.EMenu.e_Menu_TravelPlan, -1, -1, p.TourNum, (float)this.GetTravelBasePrice(p, true, -1), 0f, false);
        }
        // Non-human players skip the menus and the fare and are moved straight to the center.
        p.InCoachCenter = true;
        this.SetPlayingSurface(p, this.GetBonusGround((int)p.TrainingSurface, null, 2f));
        return true;
    }

    /// <summary>
    /// Returns the plane base price from the player's location to the coach center or to
    /// ToTournament (TournamentBnk when -1). Side effects: ini From/To/CoachCanGo/HotelBasePrice,
    /// CurrentLocation, PlaneBasePrice, AtTournament and surfaces.
    /// </summary>
    internal int GetTravelBasePrice(SPlayerTour p, bool GoingToCenter, int ToTournament = -1)
    {
        CCoach.SHumanExtra humanExtra = this.GetHumanExtra(p);
        if (ToTournament == -1)
        {
            ToTournament = (int)p.TournamentBnk;
        }
        CCoach coach = this.m_Coach[(int)p.CoachNum];
        int from;
        // At the center the trip starts from the center country's zone; otherwise it starts from
        // CurrentLocation, which the assert requires to be set.
        if (p.InCoachCenter)
        {
            from = this.m_Country[coach.m_CenterCountry].Zone;
            CToo.m_Ini.SetValue("WT_Intern", "From", this.m_Country[coach.m_CenterCountry].pName);
        }
        else
        {
            CAssert.Check(p.CurrentLocation != -1, string.Empty);
            from = (int)p.CurrentLocation;
            // AtTournament may hold an encoded Davis Cup country, which is named by country
            // instead of by tournament.
            string davisCupCountryFromLocation = this.GetDavisCupCountryFromLocation((int)humanExtra.AtTournament);
            if (davisCupCountryFromLocation != null)
            {
                CToo.m_Ini.SetValue("WT_Intern", "From", davisCupCountryFromLocation);
            }
            else
            {
                CToo.m_Ini.SetValue("WT_Intern", "From", this.m_TourBnk[(int)humanExtra.AtTournament].Name);
            }
        }
        int to;
        if (GoingToCenter)
        {
            to = this.m_Country[coach.m_CenterCountry].Zone;
            CToo.m_Ini.SetValue("WT_Intern", "To", this.m_Country[coach.m_CenterCountry].pName);
        }
        else
        {
            CAssert.Check(ToTournament != -1, string.Empty);
            CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(ToTournament);
            CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
            CToo.m_Ini.SetValue("WT_Intern", "To", tourBnk.Name);
            // For a Davis Cup tie the player travels to the host country. The default is the
            // tournament's country, replaced by the player's own country if that team hosts, or
            // else by the opponent's country.
            if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
            {
                // CurrentC is slot 0 unless slot 0 has no tournament this week, in which case it
                // is 1.
                int CurrentC = (int)((p.Compet[0].TrnInWeek == -1) ? 1 : 0);
                int country = (int)tourBnk.Country;
                if (p.Compet[CurrentC].TrnInWeek != -1)
                {
                    CWorldTour.STournamentWeek sTournamentWeek = this.m_TournamentOfWeek[(int)p.Compet[CurrentC].TrnInWeek][CurrentC];
                    // The qualifying draw is m_Davis[1] and the main draw m_Davis[0].
                    CWorldTour.SDavisCup sDavisCup = this.m_Davis[sTournamentWeek.Qualif ? 1 : 0];
                    CPlayerBnk playerBnk = this.GetPlayerBnk(p.TourNum);
                    for (int i = 0; i < sDavisCup.NbTeam; i++)
                    {
                        if (sDavisCup.Team[i].Country == playerBnk.Country)
                        {
                            p.TrainingSurface = (short)sDavisCup.Team[i].Ground;
                            this.SetPlayingSurface(p, this.GetBonusGround((int)p.TrainingSurface, null, 2f));
                            if (sDavisCup.Team[i].Host)
                            {
                                country = (int)sDavisCup.Team[i].Country;
                            }
                            else
                            {
                                for (int j = 0; j < (int)sTournamentWeek.NbMatch; j++)
                                {
                                    int num2 = sDavisCup.TrnToDavisMatch[CurrentC][j];
                                    CWorldTour.SMatch sMatch = sDavisCup.Match[num2];
                                    // num2 is reused here as the side index; if the inner loop
                                    // breaks, num2 stays below 2, which tells the outer loop the
                                    // match was found.
                                    for (num2 = 0; num2 < 2; num2++)
                                    {
                                        if ((int)sMatch.Player[num2] == i)
                                        {
                                            // num2 ^ 1 picks the other side, 0 to 1 or 1 to 0; the
                                            // opponent of a team that does not host is expected to
                                            // host.
                                            CWorldTour.SDavisCup.STeam sTeam = sDavisCup.Team[(int)sMatch.Player[num2 ^ 1]];
                                            CAssert.Check(sTeam.Host, string.Empty);
                                            country = (int)sTeam.Country;
                                            break;
                                        }
                                    }
                                    if (num2 < 2)
                                    {
                                        break;
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
                to = this.m_Country[country].Zone;
            }
            else
            {
                to = this.m_Country[(int)tourBnk.Country].Zone;
                p.TrainingSurface = (short)tourBnk.Ground;
                this.SetPlayingSurface(p, this.GetBonusGround((int)p.TrainingSurface, null, (float)this.GetSurfaceSpeed(tourBnk)));
            }
        }
        // The player is placed at the destination now, so a second call starts from there rather
        // than from the old location.
        p.CurrentLocation = (short)to;
        // CoachCanGo values set below: 0 when going to the center while the coach has no
        // tournament, 1 by default, 3 and 4 when the coach is free for this trip and with the
        // player, and 2 as described below.
        if (GoingToCenter && coach.m_AtTournament == -1)
        {
            CToo.m_Ini.SetValue("WT_Intern", "CoachCanGo", 0);
        }
        else
        {
            CToo.m_Ini.SetValue("WT_Intern", "CoachCanGo", 1);
        }
        // The coach counts as free when m_GoingTo is -2 or already matches this destination (-1
        // for the center).
        if (coach.m_GoingTo == -2 || (coach.m_GoingTo == -1 && GoingToCenter) || (coach.m_GoingTo == ToTournament && !GoingToCenter))
        {
            if (coach.IsWithPlayer(p.TourNum))
            {
                if (coach.m_GoingTo == ToTournament && !GoingToCenter)
                {
                    CToo.m_Ini.SetValue("WT_Intern", "CoachCanGo", 3);
                }
                else
                {
                    CToo.m_Ini.SetValue("WT_Intern", "CoachCanGo", 4);
                }
                // If the coach sits at another tournament and no other player is with it, the
                // value becomes 2.
                if (coach.m_AtTournament != -1 && coach.m_GoingTo != ToTournament)
                {
                    int k;
                    for (k = 0; k < coach.m_NbPlayer; k++)
                    {
                        if (coach.m_Player[k].TourNum != p.TourNum && coach.IsWithPlayer(coach.m_Player[k].TourNum))
                        {
                            break;
                        }
                    }
                    if (k == coach.m_NbPlayer)
                    {
                        CToo.m_Ini.SetValue("WT_Intern", "CoachCanGo", 2);
                    }
                }
            }
        }
        // The base fare is the zone-to-zone entry of m_TravelPrice.
        humanExtra.PlaneBasePrice = (short)this.m_TravelPrice[from, to];
        if (GoingToCenter)
        {
            humanExtra.AtTournament = -1;
        }
        else
        {
            // Travel is free between two Future tournaments in the same country, when leaving an
            // ordinary tournament rather than the center or a Davis Cup country.
            if (!p.InCoachCenter)
            {
                CAssert.Check(ToTournament != -1 && humanExtra.AtTournament != -1, string.Empty);
                CWorldTour.STournamentBnk tourBnk2 = this.GetTourBnk(ToTournament);
                CWorldTour.SCategory sCategory2 = this.m_Category[(int)tourBnk2.Category];
                if (sCategory2.TypeRank == CWorldTour.ETypeRank.e_Future && this.GetDavisCupCountryFromLocation((int)humanExtra.AtTournament) == null)
                {
                    CWorldTour.STournamentBnk tourBnk3 = this.m_TourBnk[(int)humanExtra.AtTournament];
                    if (tourBnk2.Country == tourBnk3.Country)
                    {
                        CWorldTour.SCategory sCategory3 = this.m_Category[(int)tourBnk3.Category];
                        if (sCategory3.TypeRank == CWorldTour.ETypeRank.e_Future)
                        {
                            humanExtra.PlaneBasePrice = 0;
                        }
                    }
                }
            }
            this.SetAtTournament(p, ToTournament);
        }
        // HotelBasePrice is published at full price and then halved, rounded up, for a
        // hotel-discount sponsor; a plane-discount sponsor halves PlaneBasePrice instead. Both
        // apply only while SponsorNbWeek is not zero.
        CToo.m_Ini.SetValue("WT_Intern", "HotelBasePrice", (double)((float)this.m_BaseHotelPrice));
        if ((int)humanExtra.Sponsor != -1 && humanExtra.SponsorNbWeek != 0)
        {
            if (this.m_Sponsor[(int)humanExtra.Sponsor].Advantage == CWorldTour.SSponsor.EAdvantage.e_Advantage_HotelDiscount)
            {
                CToo.m_Ini.SetValue("WT_Intern", "HotelBasePrice", (double)((int)(this.m_BaseHotelPrice + 1 >> 1)));
            }
            else if (this.m_Sponsor[(int)humanExtra.Sponsor].Advantage == CWorldTour.SSponsor.EAdvantage.e_Advantage_PlaneDiscount)
            {
                humanExtra.PlaneBasePrice = (short)((int)(humanExtra.PlaneBasePrice + 1 >> 1));
            }
        }
        return (int)humanExtra.PlaneBasePrice;
    }
    /// <summary>
    /// Undoes the Davis Cup location encoding: with m_MaxTournament 100, location 107 gives the
    /// name of country 7; ordinary tournament indices return null.
    /// </summary>
    internal string GetDavisCupCountryFromLocation(int Location)
    {
        if (Location < this.m_MaxTournament)
        {
            return null;
        }
        return this.m_Country[Location - this.m_MaxTournament].pName;
    }


    /// <summary>
    /// Stores the player's destination. For a Davis Cup tie it stores the encoded host country,
    /// which is the player's own if that team hosts, or else the current-round opponent's; in every
    /// other case it stores TrnBnk as given.
    /// </summary>
    internal void SetAtTournament(SPlayerTour p, int TrnBnk)

    {
        CCoach.SHumanExtra humanExtra = this.GetHumanExtra(p);
        if (TrnBnk != -1)

        {
            CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(TrnBnk);
            CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
            if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)

            {
                CPlayerBnk playerBnk = this.GetPlayerBnk(p.TourNum);
                CWorldTour.SDavisCup.STeam davisTeam = this.GetDavisTeam(playerBnk.Country);
                CAssert.Check(davisTeam != null, string.Empty);
                if (davisTeam != null && davisTeam.Host)

                {
                    humanExtra.AtTournament = (short)((int)playerBnk.Country + this.m_MaxTournament);
                    return;

                }
                for (int i = 0; i < 2; i++)

                {
                    CWorldTour.SDavisCup sDavisCup = this.m_Davis[i];
                    // Round counts down to 1 (asserted above 0), so NbRound - Round indexes the
                    // current round's first match.
                    int FirstMatch = (int)sDavisCup.RoundToMatch[(int)(sDavisCup.NbRound - sDavisCup.Round)];
                    CAssert.Check(sDavisCup.Round > 0, string.Empty);
                    // In the main draw the current round has 2^(Round-1) matches, for example 4 at
                    // Round 3.
                    int NbMatchInRound = 1 << (int)(sDavisCup.Round - 1);
                    if (i != 0)

                    {
                        // In the qualifying draw the count is NbTeam >> (NbRound - Round + 1), for
                        // example 16 teams with NbRound 2 and Round 2 gives 8.
                        NbMatchInRound = (int)(sDavisCup.NbTeam >> (int)(this.m_Davis[1].NbRound - sDavisCup.Round + 1));

                    }
                    for (int j = 0; j < NbMatchInRound; j++)

                    {
                        for (int k = 0; k < 2; k++)

                        {
                            int TeamNum = (int)sDavisCup.Match[FirstMatch + j].Player[k];
                            // A negative team number marks an empty slot in the match.
                            if (TeamNum >= 0)

                            {
                                CWorldTour.SDavisCup.STeam sTeam = sDavisCup.Team[TeamNum];
                                if (sTeam.Country == playerBnk.Country)

                                {
                                    int OppTeamNum = (int)sDavisCup.Match[FirstMatch + j].Player[k ^ 1];
                                    if (OppTeamNum >= 0)

                                    {
                                        CWorldTour.SDavisCup.STeam sTeam2 = sDavisCup.Team[OppTeamNum];
                                        humanExtra.AtTournament = (short)((int)sTeam2.Country + this.m_MaxTournament);
                                        return;

                                    }
                                    // If the opponent slot is empty, a warning is logged and the
                                    // search goes on; if nothing is found, the raw index is stored
                                    // below.
                                    Debug.LogWarning("Not Host Team ?");

                                }

                            }

                        }

                    }

                }

            }

        }
        humanExtra.AtTournament = (short)TrnBnk;
    }
    /// <summary>
    /// The higher of the two competition reputations counts in full and the other at half: 200 and
    /// 80 give 240; on a tie the second branch gives the same result.
    /// </summary>
    internal float GetTotalReputation(SPlayerTour h)
    {
        if (h.Compet[0].Reputation > h.Compet[1].Reputation)
        {
            return (float)h.Compet[0].Reputation + (float)h.Compet[1].Reputation * 0.5f;
        }
        return (float)h.Compet[0].Reputation * 0.5f + (float)h.Compet[1].Reputation;
    }
    /// <summary>
    /// Weekly sponsor step. An active contract is paid and counted down. When it ends it may be
    /// renewed with a rescaled length. With no sponsor, or an offer failing the 60% KeepSponsor
    /// roll, a new sponsor is drawn, then priced with objectives.
    /// </summary>
    internal void UpdateSponsor(int PlayerNum)
    {
        SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
        CPlayerBnk playerBnk = this.GetPlayerBnk(PlayerNum);
        CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
        // KeepSponsor only matters for an unsigned offer (Sponsor set, SponsorNbWeek 0): about 60%
        // of the time the offer stands, otherwise a new one is drawn.
        bool KeepSponsor = TemRandom() < 0.6f;
        float totalReputation = this.GetTotalReputation(playerTour);
        if ((int)humanExtra.Sponsor != -1 && humanExtra.SponsorNbWeek != 0)
        {
            // SponsorWage holds the weekly amount here, since SignSponsor converted it from the
            // contract total.
            this.PlayerEarntMoney(playerTour, humanExtra.SponsorWage, -1, true);
            int NbWeekLeft = (int)(humanExtra.SponsorNbWeek - 1);
            humanExtra.SponsorNbWeek = (short)NbWeekLeft;
            if (NbWeekLeft != 0)
            {
                // Each time another 52 weeks of the contract have passed, objectives are reset and
                // prorated to the weeks left; for example, a 104-week contract reaching 52 weeks
                // left.
                if ((int)(humanExtra.SponsorTotalWeek - humanExtra.SponsorNbWeek) % 52 == 0)
                {
                    this.SetNbSponsorObjective(humanExtra);
                }
                return;
            }
            CWorldTour.SSponsor sSponsor = this.m_Sponsor[(int)humanExtra.Sponsor];
            this.WaitForMenu(CWorldTour.EMenu.e_Menu_SponsorEnded, -1, -1, PlayerNum, 0f, 0f, false);
            // Renewal needs the reputation in the sponsor's range and either no drop since signing
            // or a roll against the ratio: signed at 200 and now 150 gives a 75% chance.
            if (totalReputation >= sSponsor.ReputationMin && totalReputation <= sSponsor.ReputationMax && (totalReputation >= humanExtra.ReputationWhenSigned || TemRandom() < totalReputation / humanExtra.ReputationWhenSigned))
            {
                KeepSponsor = true;
                if (totalReputation != humanExtra.ReputationWhenSigned)
                {
                    // Length scales with the reputation ratio, is clamped to NbWeekMin..NbWeekMax,
                    // and in between goes to a multiple of WeekDelta: 70 weeks with delta 26 gives
                    // (70+13)/26 truncated to 3, so 78.
                    humanExtra.SponsorTotalWeek = (short)((int)(humanExtra.SponsorTotalWeek * totalReputation / humanExtra.ReputationWhenSigned));
                    if (humanExtra.SponsorTotalWeek >= sSponsor.NbWeekMax)
                    {
                        humanExtra.SponsorTotalWeek = (short)sSponsor.NbWeekMax;
                    }
                    else if (humanExtra.SponsorTotalWeek <= sSponsor.NbWeekMin)
                    {
                        humanExtra.SponsorTotalWeek = (short)sSponsor.NbWeekMin;
                    }
                    else
                    {
                        humanExtra.SponsorTotalWeek = (short)(((float)humanExtra.SponsorTotalWeek + (float)sSponsor.WeekDelta * 0.5f) / (float)sSponsor.WeekDelta);
                        humanExtra.SponsorTotalWeek *= (short)sSponsor.WeekDelta;
                    }
                }
            }
            else
            {
                humanExtra.Sponsor = -1;
            }
        }
        // Weighted draw over the 25 sponsor slots. Pass 0 sums eligible weights, with none leaving
        // no sponsor, then draws a number from the total; pass 1 subtracts weights in order and j
        // stops on the chosen slot.
        if ((int)humanExtra.Sponsor == -1 || !KeepSponsor)
        {
            int SponsorWeight = 0;
            int j = 0;
            for (int i = 0; i < 2; i++)
            {
                for (j = 0; j < 25; j++)
                {
                    if (this.m_Sponsor[j].Weight != 0 && totalReputation >= this.m_Sponsor[j].ReputationMin && totalReputation <= this.m_Sponsor[j].ReputationMax)
                    {
                        if (i == 0)
                        {
                            SponsorWeight += (int)this.m_Sponsor[j].Weight;
                        }
                        else
                        {
                            SponsorWeight -= (int)this.m_Sponsor[j].Weight;
                            if (SponsorWeight <= 0)
                            {
                                break;
                            }
                        }
                    }
                }
                if (i == 0)
                {
                    if (SponsorWeight == 0)
                    {
                        humanExtra.Sponsor = -1;
                        // This break leaves the outer loop too, so the pick step below is skipped.
                        break;
                    }
                    SponsorWeight = TemRandom(SponsorWeight);
                }
                else
                {
                    CWorldTour.SSponsor sSponsor2 = this.m_Sponsor[j];
                    humanExtra.Sponsor = (sbyte)j;
                    // NbWeekStep is a ceiling division; with min 26, max 104 and delta 26 there
                    // are 3 steps, each draw step adds 26 weeks to the minimum, and the Min caps
                    // the result at 104.
                    int NbWeekStep = (int)(sSponsor2.NbWeekMax - sSponsor2.NbWeekMin + sSponsor2.WeekDelta - 1) / (int)sSponsor2.WeekDelta;
                    humanExtra.SponsorTotalWeek = (short)Mathf.Min((int)sSponsor2.WeekDelta * (int)TemRandom(NbWeekStep + 1) + (int)sSponsor2.NbWeekMin, (int)sSponsor2.NbWeekMax);
                }
            }
        }
        // Reputation at signing is recorded on every path and the objective is cleared before any
        // is drawn.
        humanExtra.ReputationWhenSigned = totalReputation;
        humanExtra.NbObjective = 0;
        humanExtra.Objective = -1;
        if ((int)humanExtra.Sponsor == -1)
        {
            return;
        }
        // The wage starts as a yearly figure; SponsorTaxes comes from it divided by
        // m_Reputation[7], rounded by BeautifulNumber and clamped to 10..es_ATP_FallingAge.
        float Wage = totalReputation * this.m_Reputation[5] * this.m_Sponsor[(int)humanExtra.Sponsor].WageScale;
        humanExtra.SponsorTaxes = (byte)Mathf.Clamp(BeautifulNumber((int)(Wage / this.m_Reputation[7]), 2, 5), 10, CWorldTour.es_ATP_FallingAge);
        // The wage becomes a contract total: weeks/52, then LenghtBonus raised to extra years
        // beyond one (78 weeks gives power 0.5), the coach business bonus and the junior scale.
        Wage *= (float)humanExtra.SponsorTotalWeek / 52f;
        if (humanExtra.SponsorTotalWeek > 52)
        {
            Wage *= Mathf.Pow(this.m_Sponsor[(int)humanExtra.Sponsor].LenghtBonus, (float)(humanExtra.SponsorTotalWeek - 52) / 52f);
        }
        Wage *= 1f + (float)this.m_Coach[this.m_CurrentCoach].m_Business * es_Coach_MaxBusinessBonus;
        if (playerBnk.Junior)
        {
            Wage *= this.m_Reputation[6];
        }
        humanExtra.SponsorWage = BeautifulNumber((int)Wage, 3, 25);
        int ObjectiveWeight = 0;
        int l = 0;
        // Same two-pass weighted draw for objectives, keeping only those whose Junior flag matches
        // the player's.
        for (int k = 0; k < 2; k++)
        {
            for (l = 0; l < 25; l++)
            {
                if (this.m_Objective[l].Weight != 0 && playerBnk.Junior == this.m_Objective[l].Junior && totalReputation >= this.m_Objective[l].ReputationMin && totalReputation <= this.m_Objective[l].ReputationMax)
                {
                    if (k == 0)
                    {
                        ObjectiveWeight += (int)this.m_Objective[l].Weight;
                    }
                    else
                    {
                        ObjectiveWeight -= (int)this.m_Objective[l].Weight;
                        if (ObjectiveWeight <= 0)
                        {
                            break;
                        }
                    }
                }
            }
            if (k == 0)
            {
                if (ObjectiveWeight == 0)
                {
                    humanExtra.Objective = -1;
                    break;
                }
                ObjectiveWeight = TemRandom(ObjectiveWeight);
            }
            else
            {
                CWorldTour.SObjective sObjective = this.m_Objective[l];
                humanExtra.Objective = (sbyte)l;
                if (humanExtra.SponsorTotalWeek >= 52)
                {
                    humanExtra.NbObjective = sObjective.Num;
                }
                else
                {
                    // Short contracts get a ceiling share of the objective count: Num 4 over 26
                    // weeks gives (104+51)/52 = 2; SetNbSponsorObjective below sets the count
                    // again from the contract weeks.
                    humanExtra.NbObjective = (byte)(((int)(sObjective.Num * humanExtra.SponsorTotalWeek) + 52 - 1) / 52);
                }
            }
        }
        this.SetNbSponsorObjective(humanExtra);
    }

    /// <summary>
    /// Resets objective progress and prices the current objective from the reputation at signing,
    /// prorated to the weeks left (or the full length for an unsigned offer) when under a year.
    /// </summary>
    internal void SetNbSponsorObjective(CCoach.SHumanExtra Extra)
    {
        Extra.NbObjectiveDone = 0;
        if ((int)Extra.Objective != -1)
        {
            CWorldTour.SObjective sObjective = this.m_Objective[(int)Extra.Objective];
            float Wage = (float)Extra.ReputationWhenSigned * this.m_Reputation[5] * this.m_Sponsor[(int)Extra.Sponsor].ObjectivePercent * sObjective.MoneyScale;
            
            // Adds up to 10% for reputations near the objective's minimum: with range 100..199,
            // reputation 100 gives 1.1 and 199 gives 1.001.
            float ReputationScale = (sObjective.ReputationMax - (float)Extra.ReputationWhenSigned + 1f) / (sObjective.ReputationMax - sObjective.ReputationMin + 1f);
            ReputationScale = 1f + Mathf.Clamp(ReputationScale, 0f, 1f) / 10.0f;
            Wage *= ReputationScale;
            if (this.GetPlayerBnk(Extra.TourNum).Junior)
            {
                Wage *= this.m_Reputation[6];
            }
            int NbContractWeek = (int)((Extra.SponsorNbWeek != 0) ? Extra.SponsorNbWeek : Extra.SponsorTotalWeek);
            if (NbContractWeek >= 52)
            {
                Extra.ObjectiveWage = BeautifulNumber((int)Wage, 3, 25);
                Extra.NbObjective = (byte)sObjective.Num;
            }
            else
            {
                Extra.ObjectiveWage = BeautifulNumber((int)(Wage * (float)NbContractWeek / 52f), 3, 25);
                // For example, 30 weeks left on Num 4 gives (120+51)/52 = 3 objectives, with the
                // wage scaled by 30/52.
                Extra.NbObjective = (byte)((sObjective.Num * NbContractWeek + 52 - 1) / 52);
            }
        }
    }
    /// <summary>
    /// Starts the contract countdown and turns the total wage into a weekly one by ceiling
    /// division: 10000 over 52 weeks gives 193.
    /// </summary>
    internal void SignSponsor(int PlayerNum)
    {
        SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
        CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
        CAssert.Check((int)humanExtra.Sponsor != -1, string.Empty);
        if ((int)humanExtra.Sponsor == -1)
        {
            return;
        }
        humanExtra.SponsorNbWeek = (short)humanExtra.SponsorTotalWeek;
        humanExtra.SponsorWage = ((int)humanExtra.SponsorWage + (int)humanExtra.SponsorTotalWeek - 1) / (int)humanExtra.SponsorTotalWeek;
    }
    /// <summary>
    /// Weekly motivation step. A zero Accounting[1,11] lets NbPoorWeek above 5 lower motivation,
    /// and the counter decays 5% a week; otherwise it halves. Long idle spells and unmet holiday
    /// need also lower it, and a holiday week raises it.
    /// </summary>
    internal void MoralWeeklyUpdate(int PlayerNum)
    {
        SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
        CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
        if (humanExtra.Accounting[1, 11] == 0)
        {
            if ((float)humanExtra.NbPoorWeek > 5f)
            {
                // For example, NbPoorWeek 12.5 gives ratio 0.5, a coefficient of 2.5, and a floor
                // of 20.
                float PoorRatio = Mathf.Min(1f, ((float)humanExtra.NbPoorWeek - 5f) / 15f);
                this.ReduceMoral(PlayerNum, PoorRatio * 5f, 20f, ESkill.e_Motivation);
            }
            humanExtra.NbPoorWeek *= 0.95f;
        }
        else
        {
            humanExtra.NbPoorWeek *= 0.5f;
        }
        int NbWeekNotPlayed = this.m_Global.TotalWeekNum - (int)humanExtra.LastPlayWeek;
        if (NbWeekNotPlayed > 5)
        {
            // Idle weeks beyond five build the ratio over 25 weeks: 15 idle weeks give 0.4, a
            // coefficient of 6.
            float IdleRatio = Mathf.Min(1f, (float)(NbWeekNotPlayed - 5) / 25f);
            this.ReduceMoral(PlayerNum, IdleRatio * 15f, es_RestBaseRate, ESkill.e_Motivation);
        }
        // 18 or more holiday hours this week count as a holiday week; otherwise HolidayNeed grows
        // by one and, above 5, lowers motivation.
        if ((float)humanExtra.NbHolidayHourThisWeek >= 18f)
        {
            humanExtra.LastHolidayWeek = (short)this.m_Global.TotalWeekNum;
        }
        if ((int)humanExtra.LastHolidayWeek != this.m_Global.TotalWeekNum)
        {
            humanExtra.HolidayNeed += 1f;
            if (humanExtra.HolidayNeed > 5f)
            {
                float HolidayNeedRatio = Mathf.Min(1f, (humanExtra.HolidayNeed - 5f) / 25f);
                this.ReduceMoral(PlayerNum, HolidayNeedRatio * 15f, es_RestBaseRate, ESkill.e_Motivation);
            }
        }
        else
        {
            // In a holiday week the rise scales with hours, capped at twice 18 (27 hours give 1.5,
            // a coefficient of 22.5), and the top blends from 25 to 80 as the built-up need grows.
            float t = Mathf.Min(1f, humanExtra.HolidayNeed / es_RestBaseRate);
            float HolidayRatio = Mathf.Min(2f, (float)humanExtra.NbHolidayHourThisWeek / 18f);
            this.RaiseMoral(PlayerNum, 15f * HolidayRatio, 25f*(1f-t)+80f*t, ESkill.e_Motivation);
            humanExtra.HolidayNeed *= 1f - es_MinSat * HolidayRatio;
        }
        // Holiday hours are counted per week, so they are cleared after each update.
        humanExtra.NbHolidayHourThisWeek = 0f;
    }
    /// <summary>
    /// Lowers the skill by sqrt(distance above Base / 100) times Coeff but never below Base; a
    /// skill already below Base is left as it is. Skill 84, Base 20 and Coeff 5 give sqrt(0.64)*5 =
    /// 4.
    /// </summary>
    internal void ReduceMoral(int PlayerNum, float Coeff, float Base, ESkill Skill = ESkill.e_Motivation)
    {
        CPlayerBnk playerBnk = this.GetPlayerBnk(PlayerNum);
        float Exponent = 0.5f;
        float Distance = Mathf.Max(playerBnk.Skill[(int)Skill] - Base, 0.1f) / 100f;
        float MoralDelta = Mathf.Pow(Distance, Exponent) * Coeff;
        CAssert.Check(MoralDelta <= 100f && MoralDelta >= 0f, string.Empty);
        playerBnk.Skill[(int)Skill] = Mathf.Max(playerBnk.Skill[(int)Skill] - MoralDelta, Mathf.Max(0f, Mathf.Min(Base, playerBnk.Skill[(int)Skill])));
    }

    /// <summary>
    /// Raises the skill by sqrt(distance below Top / 100) times Coeff but never past Top or 100; a
    /// skill already above Top is left as it is. Skill 64, Top 100 and Coeff 10 give 6, reaching
    /// 70.
    /// </summary>
    internal void RaiseMoral(int PlayerNum, float Coeff, float Top = 100f, ESkill Skill = ESkill.e_Motivation)
    {
        CPlayerBnk playerBnk = this.GetPlayerBnk(PlayerNum);
        float Exponent = 0.5f;
        float Distance = Mathf.Max(Top - playerBnk.Skill[(int)Skill], 0.1f) / 100f;
        float MoralDelta = Mathf.Pow(Distance, Exponent) * Coeff;
        CAssert.Check(Top <= 100f && Top >= 0f, string.Empty);
        playerBnk.Skill[(int)Skill] = Mathf.Min(playerBnk.Skill[(int)Skill] + MoralDelta, Mathf.Min(100f, Mathf.Max(Top, playerBnk.Skill[(int)Skill])));
    }

    /// <summary>
    /// Compares the coefficient of this week's tournament category with the coefficient for the
    /// player's rank band, halved for qualifying or for missing the player's main competition, and
    /// capped at MaxCoeff.
    /// </summary>
    internal float GetTournamentRankRatio(SPlayerTour p, int CurrentC = -1, float MaxCoeff = 1f)
    {
        CPlayerBnk playerBnk = this.GetPlayerBnk(p.TourNum);
        if (CurrentC == -1)
        {
            CurrentC = ((p.Compet[0].TrnInWeek == -1) ? 1 : 0);
        }
        CAssert.Check(p.Compet[CurrentC].TrnInWeek != -1, string.Empty);
        CWorldTour.STournamentWeek sTournamentWeek = this.m_TournamentOfWeek[(int)p.Compet[CurrentC].TrnInWeek][CurrentC];
        CWorldTour.STournamentBnk tourBnk = this.GetTourBnk((int)sTournamentWeek.BnkNum);
        CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
        bool NotInMainCompet = false;
        int RankRow;
        int RankPos = -1;
        // For players with a non-zero HumanNum, the sign of GlobalSingleDouble or whether it
        // passes es_MinSat picks which competition's rank counts; if that competition has no
        // tournament this week, the player is not in the main competition.
        if (p.HumanNum != 0)
        {
            if (playerBnk.GlobalSingleDouble < 0f)
            {
                if (p.Compet[0].TrnInWeek == -1)
                {
                    NotInMainCompet = true;
                }
                else
                {
                    RankPos = (int)p.Compet[0].Rank[(int)sCategory.Tour][0].Pos;
                }
            }
            else if (playerBnk.GlobalSingleDouble > es_MinSat)
            {
                if (p.Compet[1].TrnInWeek == -1)
                {
                    NotInMainCompet = true;
                }
                else
                {
                    RankPos = (int)p.Compet[1].Rank[(int)sCategory.Tour][0].Pos;
                }
            }
        }
        float Ratio = CWorldTour.m_TrnRankToCoeff[(int)sCategory.TypeRank];
        if (RankPos == -1)
        {
            // Otherwise the better (lower) rank position of the competitions entered this week is
            // used.
            RankPos = (int)p.Compet[CurrentC].Rank[(int)sCategory.Tour][0].Pos;
            if (p.Compet[CurrentC ^ 1].TrnInWeek != -1)
            {
                RankPos = Mathf.Min(RankPos, (int)p.Compet[CurrentC ^ 1].Rank[(int)sCategory.Tour][0].Pos);
            }
        }
        RankRow = 0;
        // Rows of m_RankToTrnRank hold a rank threshold and a category index; the scan stops at
        // the first threshold at or above RankPos, or at the last row before a -1 threshold.
        while (RankPos > CWorldTour.m_RankToTrnRank[RankRow, 0] && CWorldTour.m_RankToTrnRank[RankRow + 1, 0] != -1)
        {
            RankRow++;
        }
        Ratio /= CWorldTour.m_TrnRankToCoeff[CWorldTour.m_RankToTrnRank[RankRow, 1]];
        if (sTournamentWeek.Qualif)
        {
            Ratio *= 0.5f;
        }
        if (NotInMainCompet)
        {
            Ratio *= 0.5f;
        }
        return Mathf.Min(MaxCoeff, Ratio);
    }

    /// <summary>
    /// Only the first call in a week raises motivation, more after longer idle spells (full at 30
    /// weeks), toward a top from 40 to 80 set by the rank ratio; setting LastPlayWeek also clears
    /// the weekly idle penalty.
    /// </summary>
    internal void UpdateMoralWhenPlayTournament(SPlayerTour p)
    {
        CCoach.SHumanExtra humanExtra = this.GetHumanExtra(p);
        int NbWeekNotPlayed = this.m_Global.TotalWeekNum - (int)humanExtra.LastPlayWeek;
        if (NbWeekNotPlayed != 0)
        {
            float tournamentRankRatio = this.GetTournamentRankRatio(p, -1, 1f);
            float IdleRatio = Mathf.Min(1f, (float)NbWeekNotPlayed / 30f);
            this.RaiseMoral(p.TourNum, IdleRatio * 30f, 40f * (1f - tournamentRankRatio) + 80f * tournamentRankRatio, ESkill.e_Motivation);
        }
        humanExtra.LastPlayWeek = (short)this.m_Global.TotalWeekNum;
    }
}
