/*
 * Works out which tournaments run in a given week and whether a player can, must or prefers to
 * play them. The shared tables of tournament banks and categories feed the week lists, and human
 * players' week-by-week planning (E.Planning, indexed 1..52) is read through TournamentPlanned and
 * edited through TogglePlanning. Where a human must choose, WaitForMenu is called first and the
 * answer is then read back from the "WT_Intern" ini section, so that order must be kept. Entries
 * into a week's draws are written into the m_NbPlayerIn counters and the m_pNextIn table.
 */
using UnityEngine;

internal partial class CWorldTour
{
  /// <summary>
  /// Fills Trn with bank indices of tournaments starting in NextWeek, plus those in Next2Week that
  /// also have a qualifying draw for the competition. c == 2 means singles, falling back to the
  /// doubles draw when the singles one is absent. A TypeRankFilterLow of -2 keeps only the human's
  /// planned tournament; other values keep TypeRanks from TypeRankFilterHigh to TypeRankFilterLow.
  /// It returns the number of slots filled before padding with -1.
  /// </summary>
  internal int GetTournamentForWeek(int[] Trn, int RealYear, int c, int NextWeek, int Next2Week = -1, ETour Tour = ETour.e_Tour_All, int TypeRankFilterLow = -1, int TypeRankFilterHigh = -1, int Human = -1) {
    int i, k;
    bool Qualif = false;

    CArray.Fill(Trn, -1, -1);
    if (c == 2) {
      Qualif = true;
      c = 0;
    }
    // Next2Week lies in the following year when NextWeek is 52, so its activity is checked against
    // RealYear + 1.
    int RealYear2 = RealYear;
    if (NextWeek == 52)
      RealYear2++;
    SPlayerTour HumanTour = (Human >= 0) ?
      GetHumanTour(Human) : null;
    i = k = 0;
    for (; i < m_NbTournament; i++) {
      STournamentBnk bnk = m_TourBnk[i];
      SCategory Cat = m_Category[bnk.Category];
      bool In = false;

      if (Tour != ETour.e_Tour_All && Cat.Tour != Tour)
        continue;
      if (TypeRankFilterLow == -2) {
        if (TournamentPlanned(HumanTour, bnk.Week) != i)
          continue;
      } else {
        if (TypeRankFilterLow != -1) {
          if ((int)Cat.TypeRank > TypeRankFilterLow || (int)Cat.TypeRank < TypeRankFilterHigh)
            continue;
        }
      }
      if ((bnk.Week == NextWeek && bnk.Draw[c] != 0 && bnk.IsActive(RealYear)) ||
      (bnk.Week == Next2Week && bnk.Draw[c] != 0 && m_Category[bnk.Category].Qualif[c].Draw != 0 && bnk.IsActive(RealYear2))) {
        In = true;
      } else if (Qualif) {
        if ((bnk.Week == NextWeek && bnk.Draw[1] != 0 && bnk.IsActive(RealYear)) ||
        (bnk.Week == Next2Week && bnk.Draw[1] != 0 && m_Category[bnk.Category].Qualif[1].Draw != 0 && bnk.IsActive(RealYear2)))
          In = true;
      }
      if (In) {
        CAssert.Check(k < es_MaxTournamentPerWeek);
        // When the list is full, scanning stops and later tournaments are dropped for the week.
        if (k == es_MaxTournamentPerWeek) {
          Debug.LogWarningFormat("Warning: too much tournaments for week {0:D}\n", NextWeek);
          break;
        }
        Trn[k] = i;
        k++;
        // A Davis bank is listed a second time while its DavisRound is within the qualifying round
        // count, but only once in the c == 2 mode.
        if (m_Category[bnk.Category].TypeNum == ECatType.e_Davis) {
          if (Qualif)
            continue;
          if (bnk.DavisRound != 0 && bnk.DavisRound <= m_Category[bnk.Category].Qualif[0].NbRound) {
            CAssert.Check(k < es_MaxTournamentPerWeek);
            if (k == es_MaxTournamentPerWeek) {
              Debug.LogWarningFormat("Warning: too much tournaments for week {0:D}\n", NextWeek);
              break;
            }
            Trn[k] = i;
            k++;
          }
        }
      }
    }
    int NumInNextWeek = k;
    while (k < es_MaxTournamentPerWeek) {
      Trn[k] = -1;
      k++;
    }

    // Pairwise swap pass over the filled slots: a NextWeek entry placed after a Next2Week one is
    // moved ahead, and other pairs are reordered by tour, then by prize money and TypeRank.
    i = 0;
    while (i < es_MaxTournamentPerWeek) {
      if (Trn[i] == -1)
        break;
      k = i + 1;
      while (k < es_MaxTournamentPerWeek) {
        if (Trn[k] == -1)
          break;
        STournamentBnk T1 = m_TourBnk[Trn[i]], T2 = m_TourBnk[Trn[k]];
        SCategory C1 = m_Category[T1.Category], C2 = m_Category[T2.Category];
        if ((T1.Week == Next2Week && T2.Week == NextWeek) ||
        ((T1.Week == Next2Week || T2.Week == NextWeek) && (C1.Tour > C2.Tour || (C1.Tour == C2.Tour &&
        T1.GetTotalUsdGain() <= T2.GetTotalUsdGain() && m_Category[T1.Category].TypeRank > m_Category[T2.Category].TypeRank))))
          CToo.Swap(ref Trn[i], ref Trn[k]);
        k++;
      }
      i++;
    }
    return NumInNextWeek;
  }
  /// <summary>
  /// True while the player is still in a draw this week in either competition. With
  /// JustLostInMainDraw, qualifying entries are ignored, and so are a human's pending end-of-week
  /// qualifying flags.
  /// </summary>
  internal bool StillPlayingThisWeek(SPlayerTour p, bool JustLostInMainDraw = false) {
    int c;

    for (c = 0; c < 2; c++) {
      if (p.Compet[c].TrnInWeek != -1) {
        STournamentWeek Tw = m_TournamentOfWeek[p.Compet[c].TrnInWeek][c];
        if (JustLostInMainDraw && Tw.Qualif)
          continue;
        if (p.Compet[c].LostRound == -1 || (p.Compet[c].LostRound == 0 && Tw.Qualif))
          return true;
      } else if (p.Human && !JustLostInMainDraw) {
        CCoach.SHumanExtra E = GetHumanExtra(p);
        if ((c == E.EndOfWeekQualifCompet && E.EndOfWeekQualif != -1) || (c == 1 && E.EndOfWeekQualifDouble != -1))
          return true;
      }
    }
    return false;
  }

  /// <summary>
  /// When the doubles partner is human, scans the partner's doubles planning from Week through
  /// NbWeek[0] + 1 weeks beyond it. A different planned tournament makes the single incompatible
  /// unless a rank threshold lets it pass. The threshold is GetBestPlayer + DirectDraw[1] * 2 *
  /// (0.5 + 0.5 / TopPresence); for example best 10, doubles direct draw 16 and TopPresence 2 give
  /// 10 + 32 * 0.75 = 34.
  /// </summary>
  internal bool SingleCompatibleWithHumanPartner(SPlayerTour p, int BnkNum, int Week) {
    if (p.Partner[1] != -1 && IsHuman(p.Partner[1])) {
      STournamentBnk Bnk = GetTourBnk(BnkNum);
      SPlayerTour HumanDoubles = GetPlayerTour(p.Partner[1]);
      int NbWeek = Bnk.NbWeek[0] + 1;
      for (int i = 0; i <= NbWeek; i++) {
        // Wraps into 1..52: Week 52 with i = 1 gives (52 % 52) + 1 = 1.
        int Week2 = ((Week - 1 + i) % 52) + 1, BnkNum2 = TournamentPlanned(HumanDoubles, Week2, 1);
        if (BnkNum2 != -1 && BnkNum2 != BnkNum) {
          STournamentBnk Bnk2 = m_TourBnk[BnkNum2];
          if (i == NbWeek) {
            SCategory Cat2 = m_Category[Bnk2.Category];
            int R2 = (int)(Bnk2.GetBestPlayer() + Bnk2.DirectDraw[1] * 2 * (0.5f + (0.5f / Bnk2.TopPresence)));

            if (p.Compet[1].Rank[(int)Cat2.Tour][0].Index <= R2 || HumanDoubles.Compet[1].Rank[(int)Cat2.Tour][0].Index <= R2)
              continue;
          }
          int EndWeek = Bnk2.NbWeek[0] + Bnk2.Week;
          if (EndWeek <= Bnk.Week) {
            SCategory Cat = m_Category[Bnk.Category];
            int R = (int)(Bnk.GetBestPlayer() + Bnk.DirectDraw[1] * 2 * (0.5f + 0.5f / Bnk.TopPresence));

            if (p.Compet[1].Rank[(int)Cat.Tour][0].Index <= R || HumanDoubles.Compet[1].Rank[(int)Cat.Tour][0].Index <= R)
              continue;
          }
          return false;
        }
      }
    }
    return true;
  }

  /// <summary>
  /// Humans are never off and a year-off player always is. Otherwise the player's OffTime array
  /// holds one bitmask per year counted from the player's date year, with bit w set for each week
  /// off. By default only next week (i = 1) is checked; OnlyNextWeek = false checks this week and
  /// next.
  /// </summary>
  internal bool OffTime(int PlayerNum, bool OnlyNextWeek = true, bool OnlyThisWeek = false) {
    SPlayerTour p = GetPlayerTour(PlayerNum);
    CPlayerBnk bnk;
    int i, y, w;

    if (p.Human)
      return false;
    if (p.YearOff)
      return true;
    bnk = GetPlayerBnk(PlayerNum);
    if (bnk.OffTime != null) {
      for (i = OnlyNextWeek ? 1 : 0; i < (OnlyThisWeek ? 1 : 2); i++) {
        y = m_Global.YearIndex + m_Global.StartYear - bnk.Date[(int)EQuickDate.e_Year];
        w = m_Global.Week + i;
        // Week 53 becomes week 1 of the next year, so the following year's mask is read.
        if (w > 52) {
          w -= 52;
          y++;
        }
        if ((y >= 0 && y < bnk.OffTime.Length) && ((long)bnk.OffTime[y] & ((long)1 << w)) != 0)
          return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Looks among next week's main draws for a non-Masters ForcedRank tournament the human is ranked
  /// well enough to be obliged into, and returns true when one was handled. jBnk stops the same
  /// bank being handled again for the other competition. With CurrentWeek it applies only to this
  /// week's tournaments and may insert the player at once.
  /// </summary>
  internal bool CheckForcedTournament(int HumanNum, bool CurrentWeek = false) {
    int jBnk = -1, c, i, Human = GetHuman(HumanNum);
    SPlayerTour p = GetPlayerTour(Human);

    for (c = 0; c < 2; c++) {
      if (CurrentWeek && IsBusyInAnotherTournament(p.TourNum, -1, c) != EBusy.e_NotBusy)
        return false;
    }
    for (c = 0; c < 2; c++) {
      for (i = 0; i < es_MaxTournamentPerWeek; i++) {
        STournamentWeek Tw = m_TournamentOfNextWeek[i][c];
        if (Tw.BnkNum == -1 || Tw.Qualif || Tw.BnkNum == jBnk)
          continue;
        STournamentBnk Bnk = GetTourBnk(Tw.BnkNum);
        SCategory Cat = m_Category[Bnk.Category];
        if ((CurrentWeek && Bnk.Week != m_Global.Week) || (Cat.TypeNum == ECatType.e_Masters || !Cat.ForcedRank))
          continue;
        jBnk = Tw.BnkNum;

        int NumTrn = TournamentPlanned(p, Bnk.Week, c);
        if (NumTrn == Tw.BnkNum)
          break;
        // m_LastD keeps the last direct acceptance of this bank for both competitions, or -1 when
        // the bank has no entry in the other competition.
        m_LastD[c] = Tw.LastDirectAcceptance;
        m_LastD[c ^ 1] = -1;
        for (int j = 0; j < es_MaxTournamentPerWeek; j++) {
          STournamentWeek Tw2 = m_TournamentOfNextWeek[j][c ^ 1];
          if (Tw2.BnkNum == Tw.BnkNum) {
            m_LastD[c ^ 1] = Tw2.LastDirectAcceptance;
            break;
          }
        }
        int c2;
        for (c2 = 0; c2 < 2; c2++) {
          m_ForcedTrn[c2] = p.Compet[c2].Rank[(int)Cat.Tour][0].Index < Bnk.DirectDraw[c2];
        }
        if (m_ForcedTrn[0] || m_ForcedTrn[1]) {
          CCoach.SHumanExtra E = GetHumanExtra(p);
          CCoach.SHumanExtra.SPlanning BkPlan1, BkPlan2;

          // Saves the planning entries at (Week % 52) + 1 and ((Week + 1) % 52) + 1, so they can
          // be put back if no entry is forced; Week 52 maps to entries 1 and 2.
          BkPlan1 = E.Planning[(Bnk.Week % 52) + 1];
          BkPlan2 = E.Planning[((Bnk.Week + 1) % 52) + 1];
          // The last menu argument is a bitmask: 1 when singles entry is forced, 2 when doubles
          // is.
          if (!CToo.m_Ini.GetBool("WT_Intern", "SkipTillSelectedTournament", false))
            WaitForMenu(EMenu.e_Menu_ForcedTournament, i + es_MaxTournamentPerWeek, c, Human, (m_ForcedTrn[0] ? 1 : 0) + (m_ForcedTrn[1] ? 2 : 0));
          // The menu's choice comes back as the "Enter" bitmask, bit 0 singles and bit 1 doubles.
          int EnterTrn = CToo.m_Ini.GetInt("WT_Intern", "Enter", 0);
          bool Forced = false;
          for (c2 = 0; c2 < 2; c2++) {
            int NumInThisTrn = TournamentPlanned(p, Bnk.Week, c2);
            if ((EnterTrn & (1 << c2)) != 0) {
              if (NumInThisTrn != Tw.BnkNum) {
                // The planning toggle takes the bank as -(BnkNum + 1), so that bank 0 is still
                // negative.
                TogglePlanning(HumanNum, c2, Bnk.Week, -(Tw.BnkNum + 1));
                int LastDTrn = (m_LastD[c2] != -1) ? GetPlayerTour(m_LastD[c2]).Compet[c2].Rank[(int)Cat.Tour][0].Index : -1;

                if (CurrentWeek) {
                  // Insertion this week happens when entry is forced, or when the human, or the
                  // human's doubles partner, ranks below the index of the last direct acceptance.
                  if (m_ForcedTrn[c2] || (Cat.TypeNum != ECatType.e_Masters && (m_LastD[c2] == -1 ||
                  LastDTrn > p.Compet[c2].Rank[(int)Cat.Tour][0].Index || (c2 == 1 && p.Partner[1] != -1 && LastDTrn > GetPlayerTour(p.Partner[1]).Compet[c2].Rank[(int)Cat.Tour][0].Index)))) {
                    InsertPlayerInTournament(p.TourNum, Tw.BnkNum, false, true, c2);
                    Forced = true;
                  }
                }
              }
            } else if (m_ForcedTrn[c2] && NumInThisTrn != -1) {
              TogglePlanning(HumanNum, c2, Bnk.Week, -(NumTrn + 1));
              RemovePlayerFromTournament(p.TourNum, ECatType.e_None, c2, -1, true);
            }
          }

          bool lqs = CToo.m_Ini.GetBool("WT_Intern", "SkipTillSelectedTournament", false);

          if (CurrentWeek && !lqs) {
            // In the current week every planning entry is cleared, except the tournament's week
            // when the player was forced in.
            for (int day = 0; day < E.Planning.Length; day++) {
              if (day != Bnk.Week || !Forced)
                E.Planning[day].Clear();
            }
          }

          if (CurrentWeek && !Forced) {
            E.Planning[(Bnk.Week % 52) + 1] = BkPlan1;
            if (Bnk.NbWeek[0] > 1)
              E.Planning[((Bnk.Week + 1) % 52) + 1] = BkPlan2;
            return !lqs;
          }
          return true;
        }

      }
    }
    return false;
  }

  /// <summary>
  /// Picks the next-week main draw an AI player in competition c would prefer, returning its slot
  /// or -1. Boost is only ever set to true, so the caller supplies its starting value. Results
  /// depend on slot order, because BestRank and GainMax are running values.
  /// </summary>
  internal int GetFavoriteTournament(SPlayerTour p, int c, ref bool Boost) {
    CPlayerBnk PBnk = GetPlayerBnk(p.TourNum);
    STournamentWeek Tw;
    ETypeRank BestRank = ETypeRank.e_Max;
    int i, BestGain = 0, GainMax = 0, BestFavGround = -1;
    float FavGround, BestFavGroundSpeed = 0f;
    bool FavForMaxRank = false, FavForSpeed = false;
    bool Junior = GetPlayerBnk(p.TourNum).Junior;

    // A favourite speed of -2 means "use the default for the player's style".
    FavGround = (PBnk.FavoriteGroundSpeed == -2.0f) ? m_StyleToFavGroundSpeed[(int)PBnk.Style] : PBnk.FavoriteGroundSpeed;
    for (i = 0; i < es_MaxTournamentPerWeek; i++) {
      Tw = m_TournamentOfNextWeek[i][c];
      if (Tw.BnkNum == -1 || Tw.Qualif)
        continue;
      STournamentBnk b = GetTourBnk(Tw.BnkNum);
      SCategory Cat = m_Category[b.Category];
      if (Cat.Tour == ETour.e_Tour_Junior ^ Junior)
        continue;
      // A ForcedRank tournament the player qualifies for directly, in either competition, is
      // returned at once.
      if (Cat.ForcedRank && (p.Compet[c].Rank[(int)Cat.Tour][0].Index < b.DirectDraw[c] ||
      p.Compet[c ^ 1].Rank[(int)Cat.Tour][0].Index < b.DirectDraw[c ^ 1]))
        return i;

      if (m_NbPlayerIn[c][1][i] >= b.DirectDraw[c]) {
        // A full main draw of TypeRank 0 or MasterSeries ends the search with no choice; other
        // full draws are just skipped.
        if ((int)Cat.TypeRank == 0 || Cat.TypeRank == ETypeRank.e_MasterSeries)
          return -1;
        continue;
      }

      int BestPlayer = b.GetBestPlayer();
      int FavPlayer = (m_TrnStyleToMaxRank[(int)Cat.TypeRank] >= 0) ? m_TrnStyleToMaxRank[(int)Cat.TypeRank] : BestPlayer;

      if (p.Compet[c].Rank[(int)Cat.Tour][0].Index < BestPlayer)
        continue;
      if (Cat.TypeRank > BestRank)
        continue;
      BestRank = (ETypeRank)Mathf.Min((int)BestRank, (int)Cat.TypeRank);
      int Gain = b.GetTotalUsdGain();
      // Skips tournaments paying under 80% of the best prize seen so far; with GainMax 100000, a
      // 79000 prize is skipped.
      if (Gain < GainMax * 0.8f)
        continue;
      GainMax = Mathf.Max(GainMax, Gain);
      float FavGroundSpeed = Mathf.Abs(FavGround - GetSurfaceSpeed(b));
      bool BetterRank = p.Compet[c].Rank[(int)Cat.Tour][0].Index >= FavPlayer;
      bool Country = (b.Country == PBnk.Country);
      // A home-country tournament's surface distance is cut to at most es_MinSat, and lowered by a
      // further 0.19 when it falls below it.
      if (Country) {
        FavGroundSpeed = Mathf.Min(es_MinSat, FavGroundSpeed * 0.75f - es_MinSat);
        if (FavGroundSpeed < es_MinSat)
          FavGroundSpeed -= 0.19f;
      }
      // A much richer tournament (1.75x) with a poor surface drops the current pick; otherwise a
      // pick wins by 1.3x prize, a clearly closer surface, or, for a near tie, when TemRandom(3)
      // returns 0.
      if (FavGroundSpeed > es_MinSat && BestFavGround != -1 && Gain >= BestGain * 1.75f)
        BestFavGround = -1;
      else if (BestFavGround == -1 || Gain >= BestGain * 1.3f ||
      (FavGroundSpeed < BestFavGroundSpeed - 0.05f) ||
      (FavGroundSpeed < BestFavGroundSpeed + 0.1f && Gain >= BestGain * 0.9f && TemRandom(3) == 0)) {
        BestFavGroundSpeed = FavGroundSpeed;
        BestFavGround = i;
        BestGain = Gain;
        FavForMaxRank = BetterRank;
        FavForSpeed = Country;
      }
    }
    // A final pick whose surface distance still exceeds es_MinSat is kept only for a home
    // tournament and a rank index under 20.
    if (BestFavGround != -1 && BestFavGroundSpeed > es_MinSat) {
      if (!FavForSpeed || p.Compet[c].Rank[Junior ? 1 : 0][0].Index >= 20)
        BestFavGround = -1;
    }
    if (BestFavGround != -1) {
      if (FavForMaxRank || FavForSpeed)
        Boost = true;
    }
    return BestFavGround;
  }

  /// <summary>
  /// Puts the player into the draw at Week and TrnInWeek. A free slot is appended; otherwise the
  /// last non-human entry is replaced, skipping doubles entries whose partner is human. The
  /// replaced player's m_pNextIn is reset to -1. The player's m_pNextIn entry becomes BnkNum offset
  /// by m_MaxTournament.
  /// </summary>
  internal CWorldTour.EEnter ForcePlayerIntoQueue(int PlayerNum, EDoQualies DoQualif, int c, int Week, int TrnInWeek) {
    CWorldTour.EEnter En = CWorldTour.EEnter.e_Enter_No;
    STournamentWeek Tw = m_TournamentOfWeek[TrnInWeek][c];
    int i, NoWD = 0;

    if (m_NbPlayerIn[c][Week][TrnInWeek] < Tw.Draw) {
      i = m_NbPlayerIn[c][Week][TrnInWeek];
      NoWD = -1;
      m_NbPlayerIn[c][Week][TrnInWeek]++;
    } else {
      i = m_NbPlayerIn[c][Week][TrnInWeek] - 1;
      while (i >= 0) {
        NoWD = Tw.GetPlayer(i);
        if (!IsHuman(NoWD)) {
          if (c == 1 && NoWD >= 0) {
            SPlayerTour p = GetPlayerTour(NoWD);
            /* Do not remove the partner of a human player */
            if (IsHuman(p.Partner[Week])) {
              i--;
              continue;
            }
          }
          break;
        }
        i--;
      }
    }
    // i is -1 when every entry is protected, and the result stays e_Enter_No.
    if (i >= 0) {
      if (DoQualif == EDoQualies.e_Ask) {
        WaitForMenu(EMenu.e_Menu_ConfirmEnterQualif, TrnInWeek, c, PlayerNum);
        if (!CToo.m_Ini.GetBool("WT_Intern", "EnterQualif", true))
          En = CWorldTour.EEnter.e_Enter_Cancelled;
      }
      if (En != CWorldTour.EEnter.e_Enter_Cancelled) {
        Tw.PutPlayer(i, PlayerNum);
        m_pNextIn[c][PlayerNum] = Tw.BnkNum + m_MaxTournament;
        if (NoWD != -1)
          m_pNextIn[c][NoWD] = -1;
        En = CWorldTour.EEnter.e_Enter_Yes;
      }
    }
    return En;
  }
  /// <summary>
  /// Only incapacitated or human players are checked, against the first playing day of the draw. An
  /// incapacitated player cannot play; a recovering human is asked and plays only if
  /// "TrainWhenInjured" is set.
  /// </summary>
  internal bool CantPlayCozInjured(int TrnOfWeek, int c, SPlayerTour p, int BnkNum = -1) {
    int FirstDay;

    if (!p.Incapacitated && !p.Human)
      return false;
    FirstDay = GetFirstPlayingDay(TrnOfWeek, c);
    if (GetNbRecoveringDay(p.TourNum) >= FirstDay) {
      if (p.Incapacitated) {
        if (p.Human) WaitForMenu(EMenu.e_Menu_CantPlayCozInjury, (BnkNum != -1) ? -1 : TrnOfWeek, c, p.TourNum, (BnkNum != -1) ? BnkNum : 0);
        return true;
      }
      if (p.Human) {
        WaitForMenu(EMenu.e_Menu_Injured, TrnOfWeek, c, p.TourNum, 3, 1);
        return !CToo.m_Ini.GetBool("WT_Intern", "TrainWhenInjured", false);
      }
    }
    return false;
  }

  /// <summary>
  /// True when the doubles entry's main or qualifying draw spans more than one week and its current
  /// round is not the last one.
  /// </summary>
  internal bool On2ndWeekOfDoublesTournament(SPlayerTour p) {
    STournamentWeek s;

    if (p.TournamentBnk != -1 && p.Compet[1].TrnInWeek != -1) {
      s = m_TournamentOfWeek[p.Compet[1].TrnInWeek][1];
      STournamentBnk Bnk = GetTourBnk(s.BnkNum);
      return (Bnk.NbWeek[s.Qualif ? 1 : 0] > 1 && s.NbRound != s.Round);
    }
    return false;
  }

  /// <summary>
  /// Returns -1 for non-humans. With a Week, it is folded into 1..52 (53 becomes 1) and that week's
  /// planned bank is read. Without one, the first planned week from 1 to 52 is used. c of 0 or 1
  /// requires the planning's singles or doubles flag, and -1 accepts either.
  /// </summary>
  internal int TournamentPlanned(SPlayerTour p, int Week = -1, int c = -1) {
    int j;
    CCoach.SHumanExtra E;

    if (!p.Human)
      return -1;
    E = GetHumanExtra(p);
    if (Week != -1) {
      Week = ((Week - 1) % 52) + 1;
      if (c == 0 && !E.Planning[Week].Single)
        return -1;
      if (c == 1 && !E.Planning[Week].Double)
        return -1;
      return E.Planning[Week].Tournament;
    }
    for (j = 1; j <= 52; j++) {
      if (E.Planning[j].Tournament != -1) {
        if (c == 0 && !E.Planning[j].Single)
          continue;
        if (c == 1 && !E.Planning[j].Double)
          continue;
        return E.Planning[j].Tournament;
      }
    }
    return -1;
  }
}
