//The 'core' of the universe(s) simulation/management class ( CWorldTour class )
using System;
using UnityEngine;
internal partial class CWorldTour
{
  /// <summary>
  /// Fills the ini section named by the action's third config value with the display fields of one
  /// head-to-head match. The first config value picks the entry in m_H2hDetailCache and the second
  /// picks the match inside that entry.
  /// </summary>
  internal void GetH2hMatch(CMenuItem.SAction Action)
  {
    int Num = Action.pCfg.GetInt(0);
    int MatchNum = Action.pCfg.GetInt(1);
    string IniName = Action.pCfg.GetString(2);
    CTooIni.CSection pSection = CToo.m_Ini.FindSection(IniName, true, false);

    // Taken by reference into the cache array, so the fields read below come straight from the
    // cached entry.
    ref SH2hDetail H2h = ref m_H2hDetailCache[Num];

    // An out-of-range match index trips the assertion and then falls back to match 0. For example,
    // MatchNum 5 with NbMatch 3 reads the first match.
    CAssert.Check(MatchNum < H2h.NbMatch);
    if (MatchNum >= H2h.NbMatch)
      MatchNum = 0;

    ref SH2hMatch M = ref H2h.H2hMatch[MatchNum];
    STournamentBnk Bnk = GetTourBnk(M.BnkNum);
    ref SCategory Cat = ref m_Category[Bnk.Category];

    // Match years are stored relative to m_Global.StartYear, so a stored year of 3 is written as
    // StartYear + 3.
    pSection.SetValue("Year", M.Year + m_Global.StartYear);
    pSection.SetValue("Week", M.Week);
    pSection.SetValue("Tournament", Bnk.Name);
    // Davis Cup matches write BnkNum as -2 - VirtualBnkNum, so virtual number 0 gives -2 and 1
    // gives -3. This keeps them below -1 and apart from real bank numbers, and they get no
    // location or qualifying flag.
    if (Cat.TypeNum == ECatType.e_Davis)
    {
      pSection.SetValue("BnkNum", -2 - M.VirtualBnkNum);
      pSection.SetValue("Location", -1);
      pSection.SetValue("Qualif", 0);
    }
    else
    {
      pSection.SetValue("BnkNum", M.BnkNum);
      pSection.SetValue("Location", m_Country[Bnk.Country].pName);
      pSection.SetValue("Qualif", M.Qualif);
    }
    pSection.SetValue("Ground", GetIconGround(M.Ground));
    pSection.SetValue("Stadium", M.Stadium);
    // Only the surface lookup gets the ground clamped to 0..519; the icon above uses the raw
    // value.
    pSection.SetValue("SurfaceType", (int)GetSurfaceType(Mathf.Clamp((int)M.Ground, 0, 519), M.Stadium));
    // The Rank pair follows the match's player order, and Inverted swaps it so that "Rank" is the
    // viewed side and "OtherRank" the opponent.
    pSection.SetValue("Rank", M.Rank[H2h.Inverted ? 1 : 0]);
    pSection.SetValue("OtherRank", M.Rank[H2h.Inverted ? 0 : 1]);
    CPlayerBnk WinnerBnk = GetPlayerBnk(M.Match.Player[M.Match.Winner]);
    pSection.SetValue("Winner", WinnerBnk.ShortName);
    // Written as a bool: true when the winner's TourNum differs from the player chosen by
    // CToo.Index(H2h.Inverted).
    pSection.SetValue("WinnerNum", WinnerBnk.TourNum != H2h.Player[CToo.Index(H2h.Inverted)]);
    pSection.SetValue("Score", FormatScore(M.Match, true));
    pSection.SetValue("Round", GetDisplayRound(M.Round, M.Qualif, 0, Bnk));
    pSection.SetValue("Tour", (sbyte)Cat.Tour);
  }

  internal void SetDrawOfPlayer(CMenuItem.SAction Action)
  {
    // Config layout: 0 is the Offset output param and also the starting board, 1 the player, 2 the
    // Try output param, 3 AddFactor, 4 WhichDraw, 5 Year, 6 the tour filter, and -1 the tournament
    // selector.
    CParam Offset = Action.pCfg.GetParam(0);
    CParam Try = Action.pCfg.GetParam(2);
    CParam TourParam = Action.pCfg.GetParam(6);
    int PlayerNum = Action.pCfg.GetInt(1);
    int WhichDraw = Action.pCfg.GetInt(4);
    int AddFactor = Action.pCfg.GetInt(3);
    int Year = Action.pCfg.GetInt(5);
    int TrnNum = Action.pCfg.GetInt(-1);
    // The filter is clamped to -1..1 before the cast, so any other stored value collapses to an
    // end of that range.
    ETour TrnTour = (ETour)Mathf.Clamp(TourParam.GetInt(), -1, 1);
    int RetTrnNum = 0;
    int RetWhichTrn = 0;
    int RetPos = -1;
    int RetBnkTrn = -1;
    int Week;
    int WhichBoard;
    int CurrentBoard;
    int rank;
    bool DoCheckTourney = true;

    // TrnNum 0 scans every tournament of the current week. Below -1 it writes -(TrnNum + 2) back
    // and stops, so -2 gives 0 and -3 gives 1. At -1 it stops without writing. Above 0 it is a
    // 1-based index into m_TourBnk.
    if(TrnNum != 0)
    {
      if(TrnNum < -1)
      {
        Action.pCfg.SetValue(-(TrnNum + 1 + 1) );
        return;
      }
      if(TrnNum == -1)
        return;
      // When the chosen tournament is inactive in that year, the search is skipped and the else
      // branch at the end writes CurrentBoard.
      DoCheckTourney = m_TourBnk[TrnNum - 1].IsActive(m_Global.StartYear + Year);
      CurrentBoard = GetTrnVirtualNum(TrnNum - 1, 53);
    }
    else
      CurrentBoard = 0;

    bool IsHuman = true;
    // A negative player number is a human index, with -1 meaning human 0 and -2 meaning human 1.
    // That form also clears IsHuman, which enables the tour filter and skips the TourParam reset
    // at the end.
    if(PlayerNum < 0)
    {
      PlayerNum = GetHuman(-(PlayerNum + 1) );
      IsHuman = false;
    }

    WhichBoard = Action.pCfg.GetInt(0);
    if(DoCheckTourney)
    {
      // Runs at most twice. If the week loop finishes without a break, CurrentBoard resets and
      // WhichBoard flips (0 and 1) for a second pass over the other board.
      for(int i = 0; i < 2; i++)
      {
        for(Week = 0; Week < es_MaxTournamentPerWeek; Week++)
        {
          // With a specific tournament, only its result is fetched and the break at the bottom
          // leaves the loop after one pass. Otherwise each week slot of the chosen board is read
          // in turn.
          STournamentWeek TournamentWeek = TrnNum != 0 ? GetTournamentResult(TrnNum - 1, WhichBoard, WhichDraw != 0, Year) : m_TournamentOfWeek[Week][WhichBoard];
          if(TournamentWeek.BnkNum != -1)
          {
            SCategory CurrCat = m_Category[m_TourBnk[TournamentWeek.BnkNum].Category];
            // Direct player numbers (IsHuman true) bypass the tour filter; the negative form only
            // matches tournaments of TrnTour unless it is e_Tour_All.
            if(IsHuman || TrnTour == ETour.e_Tour_All || CurrCat.Tour == TrnTour)
            {
              // Counts the first-round slots as twice the number of first-round matches. For
              // example, RoundToMatch 0 and 16 give 32 slots.
              rank = (TournamentWeek.RoundToMatch[1] - TournamentWeek.RoundToMatch[0] ) * 2;
              int MatchPerRound = rank;
              int DavisFactor = 1;
              // Davis Cup boards hold 2 slots on board 1 and 8 otherwise. DavisFactor is how many
              // boards the event spans, for example a draw of 32 over 8 gives 4.
              if(CurrCat.TypeNum == ECatType.e_Davis)
              {
                MatchPerRound = (WhichBoard == 1) ? 2 : 8;
                DavisFactor = TournamentWeek.Draw / MatchPerRound;
              }
              int ok;
              int PlayerTmp;
              // On board 1, a player found as a partner is tracked through the slot's listed
              // player, since the match records store that player.
              for(ok = 0, PlayerTmp = PlayerNum; ok < rank; ok++)
              {
                if(TournamentWeek.GetPlayer(ok) == PlayerNum)
                  break;
                if(WhichBoard == 1 && TournamentWeek.Partner[ok] == PlayerNum)
                {
                  PlayerTmp = TournamentWeek.GetPlayer(ok);
                  break;
                }
              }
              if(ok < rank)
              {
                // The slot index halved is the first-round match. Each later round halves it again
                // and offsets by RoundToMatch[k], so slot 5 maps to match 2, then 1, then 0.
                int MatchNum = ok / 2;
                bool LastRound = false;
              
                for(int k = 0; k < TournamentWeek.NbRound; k++)
                {
                  ref SMatch Match = ref TournamentWeek.Match[MatchNum + TournamentWeek.RoundToMatch[k] ];
                  // Stops with LastRound false once the player is absent from a round, and with
                  // LastRound true at the first match still without a winner. A player present in
                  // every decided round ends the loop with LastRound false.
                  if(Match.Player[0] != PlayerTmp && Match.Player[1] != PlayerTmp)
                  {
                    LastRound = false;
                    break;
                  }
                  else if(Match.Winner == -1)
                  {
                    LastRound = true;
                    break;
                  }
                  MatchNum >>= 1;
                }
                // The first hit is always kept. A later hit replaces it only when the player is
                // still in an undecided match. That hit, or reaching week m_ShowTrnBoard, ends the
                // week loop.
                if(RetPos == -1 || LastRound)
                {
                  // Davis Cup on board 0 halves the slot count per board, from 8 to 4.
                  if(CurrCat.TypeNum == ECatType.e_Davis && WhichBoard == 0)
                    MatchPerRound >>= 1;
                  // Splits the slot into a board offset and a position on that board. For example,
                  // slot 13 with 8 per board adds 1 board and leaves 5; with AddFactor 2 the
                  // position rounds down to 4.
                  CurrentBoard += ok / MatchPerRound;
                  ok %= MatchPerRound;

                  RetTrnNum = WhichBoard;
                  RetWhichTrn = ok - (ok % AddFactor);
                  RetPos = CurrentBoard;
                  RetBnkTrn = TournamentWeek.BnkNum;
                  if(LastRound || Week == m_ShowTrnBoard)
                    break;
                }
              }
              // In a whole-week scan, each tournament passing the filter advances the board
              // counter by its board count, 1 unless it is a Davis Cup event.
              if(TrnNum == 0)
                CurrentBoard += DavisFactor;
            }
          }
          if(TrnNum != 0)
            break;
        }
        // Week reaches the limit only when no break ended the loop. A specific tournament breaks
        // at Week 0, so it never flips boards.
        if(Week >= es_MaxTournamentPerWeek)
        {
          CurrentBoard = 0;
          WhichBoard ^= 1;
        }
        else
          break;
      }
    }
    // On success, Offset gets the board kind, Try gets the rounded position, and the action value
    // gets the board number. The last result is exported for the player's tour entry.
    if(RetPos != -1)
    {
      Offset.SetValue(RetTrnNum);
      Try.SetValue(RetWhichTrn);
      Action.pCfg.SetValue(RetPos);

      CToo.m_Ini.SetValue("Board", "LastResult", GetLastResult(GetPlayerTour(PlayerNum), m_TourBnk[RetBnkTrn], WhichBoard) );
    }
    else
    {
      // Not found: a week scan reports board 0 and a specific tournament reports its own board,
      // with LastResult set to -1.
      if(TrnNum == 0)
        Action.pCfg.SetValue(0);
      else
        Action.pCfg.SetValue(CurrentBoard);
      CToo.m_Ini.SetValue("Board", "LastResult", -1);
    }
    if(IsHuman)
    {
      // Only the direct-player form resets the tour filter to -1, and only when a board was found
      // or a specific tournament was asked for.
      if(RetPos != -1 || TrnNum != 0)
        TourParam.SetValue(-1);
    }
  }

  /// <summary>
  /// Builds the ini values under "WT_Intern" and the m_WaitMenuParam slots for the requested menu,
  /// then shows it through SetMenu. Unless DontWait is set, it blocks until the menu unlinks.
  /// TrnOfWeek, c, Context and SubContext carry different data for each menu.
  /// </summary>
  internal void WaitForMenu(EMenu Menu, int TrnOfWeek, int c, int Player, float Context = 0, float SubContext = 0, bool DontWait = false)
  {
    // Once the trial has ended, only the trial-end menu can still be shown.
    if(m_TrialEnded.Mode != ETrialend.e_TrialEnd_None && Menu != EMenu.e_Menu_TrialEnd)
      return;

    // A TrnOfWeek or c of -1 marks "no tournament", and entry 0 is read instead so the lookups
    // stay in range. TrnOfWeek at or above es_MaxTournamentPerWeek reads next week's list, so
    // es_MaxTournamentPerWeek + 1 gives next-week slot 1.
    bool IsError = (TrnOfWeek == -1) || (c == -1);
    STournamentWeek TrnWeek = TrnOfWeek >= es_MaxTournamentPerWeek ? m_TournamentOfNextWeek[TrnOfWeek - es_MaxTournamentPerWeek][c] : m_TournamentOfWeek[IsError ? 0 : TrnOfWeek][IsError ? 0 : c];
    STournamentBnk Bnk = GetTourBnk(IsError ? 0 : TrnWeek.BnkNum);
    SCategory Cat = m_Category[IsError ? 0 : Bnk.Category];
    // Player -1 is clamped to 0 for the lookups, but Partner stays -1.
    SPlayerTour HumanTour = GetPlayerTour(Mathf.Max(0, Player) );
    CPlayerBnk HumanBnk = GetPlayerBnk(Mathf.Max(0, Player) );
    int Partner = (Player != -1) ? HumanTour.Partner[0] : -1;
    string Send = "WT_Intern";
    bool Teamed = false;
    // The slots are cleared on each call so a value from the previous menu never reaches this one.
    CArray.Clear(m_WaitMenuParam);
    switch (Menu)
    {
      case EMenu.e_Menu_WeeklyNews:
        m_WaitMenuParam[0] = -1;
        break;
      case EMenu.e_Menu_MatchResult:
        Teamed = true;
        CToo.m_Ini.SetValue(Send, "TrnName", Bnk.Name);
        CToo.m_Ini.SetValue(Send, "Round", GetDisplayRound(TrnWeek.Round - 1, TrnWeek.Qualif, c, Bnk));
        break;
      case EMenu.e_Menu_Victory:
        // The menu gets 0 for Davis Cup, 1 for Masters and -1 for any other category.
        CToo.m_Ini.SetValue(Send, "TrnNum", Cat.TypeNum == ECatType.e_Davis ? 0 : (Cat.TypeNum == ECatType.e_Masters ? 1 : -1));
        CToo.m_Ini.SetValue(Send, "TrnName", Bnk.Name);
        CToo.m_Ini.SetValue(Send, "VictoryCup", Bnk.VictoryCup);
        CToo.m_Ini.SetValue(Send, "Victory", 0);
        CToo.m_Ini.SetValue(Send, "VictoryCupName", Bnk.GetCup());
        Teamed = true;
        break;

      case EMenu.e_Menu_ChooseTournament:
      case EMenu.e_Menu_ChooseQualif:
        // The qualifying variant opens the tournament chooser with slot 1 set to 1. Slot 0 holds
        // the 1-based human number, and c 0 keeps the single-player team name.
        if(Menu == EMenu.e_Menu_ChooseQualif)
        {
          m_WaitMenuParam[1] = 1;
          Menu = EMenu.e_Menu_ChooseTournament;
        }
        m_WaitMenuParam[0] = HumanTour.HumanNum + 1;
        Teamed = true;
        c = 0;
        break;

      case EMenu.e_Menu_GotWildcard:
      case EMenu.e_Menu_ConfirmEnterQualif:
      case EMenu.e_Menu_ProposeWildcard:
        // The qualifying confirmation uses the second partner slot and passes -1 for singles (c 0)
        // or -2 otherwise.
        if(Menu == EMenu.e_Menu_ConfirmEnterQualif)
        {
          Partner = HumanTour.Partner[1];
          m_WaitMenuParam[0] = HumanTour.HumanNum + 1;
          m_WaitMenuParam[1] = c == 0 ? -1 : -2;
          m_WaitMenuParam[2] = c;
        }
        Teamed = true;
        CToo.m_Ini.SetValue(Send, "TrnName", Bnk.Name);
        CToo.m_Ini.SetValue(Send, "Ground", GetIconGround(Bnk.Ground) );
        CToo.m_Ini.SetValue(Send, "Stadium", Bnk.GetStadium(0) );
        CToo.m_Ini.SetValue(Send, "Compet", c);
        CToo.m_Ini.SetValue(Send, "Wildcard", Context);
        CToo.m_Ini.SetValue(Send, "Qualif", TrnWeek.Qualif);
        CToo.m_Ini.SetValue(Send, "TypeRank", (sbyte)Cat.TypeRank);
        CToo.m_Ini.SetValue(Send, "CatName", Cat.pName.GetText(false));
        CToo.m_Ini.SetValue(Send, "ProposeWC", Menu == EMenu.e_Menu_ProposeWildcard );
        break;

      case EMenu.e_Menu_EnterMaster:
      case EMenu.e_Menu_CantEnterMaster:
      case EMenu.e_Menu_NeededForDavis:
      case EMenu.e_Menu_DavisPlayoffWon:
      case EMenu.e_Menu_DavisPlayoffLost:
      case EMenu.e_Menu_PartnerGoToDavis:
      case EMenu.e_Menu_PartnerRetired:
        if(Menu == EMenu.e_Menu_PartnerGoToDavis)
        {
          CToo.m_Ini.SetValue(Send, "TrnName", Bnk.Name);
          CToo.m_Ini.SetValue(Send, "CatType", Context);
        }
        if(Menu == EMenu.e_Menu_EnterMaster || Menu == EMenu.e_Menu_CantEnterMaster)
        {
          CToo.m_Ini.SetValue(Send, "Compet", c);
          CToo.m_Ini.SetValue(Send, "CatNum", (ulong)Bnk.Category);
        }
        // These menus force c to 0 so the team line shows only the player's own name.
        if(Menu == EMenu.e_Menu_PartnerGoToDavis || Menu == EMenu.e_Menu_NeededForDavis || Menu == EMenu.e_Menu_DavisPlayoffWon || Menu == EMenu.e_Menu_DavisPlayoffLost || Menu == EMenu.e_Menu_CantEnterMaster)
          c = 0;
        Teamed = true;
        m_WaitMenuParam[0] = Context;
        break;

      case EMenu.e_Menu_TravelNow:
        CCoach.SHumanExtra HumanExtra = GetHumanExtra(HumanTour);
        string DavisLoc = GetDavisCupCountryFromLocation(HumanExtra.AtTournament);
        // Shows the Davis Cup country when there is one, then the tournament the human is at, then
        // the coach centre text when AtTournament is -1.
        CToo.m_Ini.SetValue(Send, "CurrentLocation", DavisLoc != null ? DavisLoc : (HumanExtra.AtTournament != -1 ? m_TourBnk[HumanExtra.AtTournament].Name : m_pCoachCenter.GetText(false)));
        Teamed = true;
        break;

      case EMenu.e_Menu_CantEnterEvent:
        CToo.m_Ini.SetValue(Send, "Compet", c);
        c = 0;
        Teamed = true;
        CToo.m_Ini.SetValue(Send, "Reason", Context);
        break;

      case EMenu.e_Menu_ShowMatch:
        CAssert.Check(m_pSection.Equals("WorldTour",StringComparison.OrdinalIgnoreCase ) );
        ExportToMenu(m_pSection, false, c);
        // Two players for singles (c 0), four for doubles (c 1).
        CToo.m_Ini.SetValue("Intern", "NbPlayer", 2 + (c * 2) );
        CToo.m_Ini.SetValue(Send, "Tour", (sbyte)Cat.Tour);
        break;

      case EMenu.e_Menu_WeekResult:
        bool AtLeastOne = false;
        // Singles go to "WT_Intern" and doubles to "WT_Intern2". A PrizeF of -1 marks a
        // competition with no tournament, and when neither has one the menu is not shown at all.
        for(c = 0; c < 2; c++)
        {
          string Section = c == 0 ? Send : "WT_Intern2";
          ref SCareer C = ref HumanBnk.Career[c][0];
          if(C.TournamentBnk == -1)
            CToo.m_Ini.SetValue(Section, "PrizeF", -1);
          else
          {
            STournamentBnk TrnBnk = m_TourBnk[C.TournamentBnk];
            SCategory TrnCat = m_Category[TrnBnk.Category];
            AtLeastOne = true;
            CToo.m_Ini.SetValue(Section, "TrnName", TrnBnk.Name);
            CToo.m_Ini.SetValue(Section, "LostRound", GetDisplayRound(C.LostRound, C.Is(SCareer.EFlag.e_Qualif), c, TrnBnk, false, 0, C.Is(SCareer.EFlag.e_HadBye)));
            CToo.m_Ini.SetValue(Section, "EntryPoints", C.Points[(int)TrnCat.Tour][0]);
            CToo.m_Ini.SetValue(Section, "RacePoints", C.Points[(int)TrnCat.Tour][1]);
            // Positions are stored 0-based and shown 1-based.
            CToo.m_Ini.SetValue(Section, "EntryPos", C.Pos[(int)TrnCat.Tour][0] + 1);
            CToo.m_Ini.SetValue(Section, "RacePos", C.Pos[(int)TrnCat.Tour][1] + 1);
            CToo.m_Ini.SetValue(Section, "EntryDelta", HumanTour.Compet[c].Rank[(int)TrnCat.Tour][0].DeltaPos);
            CToo.m_Ini.SetValue(Section, "RaceDelta", HumanTour.Compet[c].Rank[(int)TrnCat.Tour][1].DeltaPos);
            CToo.m_Ini.SetValue(Section, "PrizeF", CToo.FormatNumber(C.Gain, " $"));
            CToo.m_Ini.SetValue(Section, "TotalPrizeF", CToo.FormatNumber(HumanTour.Compet[c].Review[(int)TrnCat.Tour][1].Gain, " $"));
            // The tax rate is a percentage, rounded up by adding 0.99 before truncation. For
            // example, 1001 at 15% gives 150.15, which becomes 151; qualifying results use the
            // second rate.
            int Taxed = ((int)(C.Gain * TrnCat.Taxes[C.Is(SCareer.EFlag.e_Qualif) ? 1 : 0] / 100f + 0.99f));
            CToo.m_Ini.SetValue(Section, "TaxeF", CToo.FormatNumber(Taxed, " $"));
          }
        }
        if(!AtLeastOne)
          return;
        Teamed = true;
        c = 0;
        break;
        
      case EMenu.e_Menu_Training:
        m_WaitMenuParam[0] = HumanTour.HumanNum;
        break;

      case EMenu.e_Menu_CantEnterQualif:
      case EMenu.e_Menu_NoQualif:
      case EMenu.e_Menu_TooBusyToEnterQualif:
        // The busy variant first shifts Menu by Context. Slot 0 becomes the enum distance from
        // e_Menu_NoQualif, and all three cases then open the CantEnterQualif menu.
        if(Menu == EMenu.e_Menu_TooBusyToEnterQualif)
        {
          m_WaitMenuParam[1] = 1;
          Menu += (int)Context;
        }
        m_WaitMenuParam[0] = (int)Menu - (int)EMenu.e_Menu_NoQualif;
        CToo.m_Ini.SetValue(Send, "OtherQualif", Menu == EMenu.e_Menu_CantEnterQualif ? Context : 0);
        Menu = EMenu.e_Menu_CantEnterQualif;
        Partner = HumanTour.Partner[1];
        Teamed = true;
        // Without a tournament of the week, Context holds the tournament bank index.
        if(IsError)
          CToo.m_Ini.SetValue(Send, "TrnName", m_TourBnk[(int)Context].Name );
        else
          CToo.m_Ini.SetValue(Send, "TrnName", Bnk.Name);
        CToo.m_Ini.SetValue(Send, "Compet", c);
        break;
      case EMenu.e_Menu_SelectEowQualif:
        CToo.m_Ini.SetValue(Send, "OtherQualif", Context);
        Teamed = true;
        break;

      case EMenu.e_Menu_TravelPlan:
        m_WaitMenuParam[0] = HumanTour.HumanNum;
        CToo.m_Ini.SetValue(Send, "TravelBasePrice", Context);
        CToo.m_Ini.SetValue(Send, "TravelToTrn", SubContext);
        CCoach.SHumanExtra Human = GetHumanExtra(HumanTour);
        // A negative cash balance shows plane class 1 and hotel star 1.
        if(Human.Cash < 0)
          Human.PlaneClass = Human.HotelStar = 1;
        CToo.m_Ini.SetValue(Send, "PlaneClass", (ulong)Human.PlaneClass);
        CToo.m_Ini.SetValue(Send, "HotelStar", (ulong)Human.HotelStar);
        CToo.m_Ini.SetValue(Send, "HaveCash", Human.Cash > 0);
        CToo.m_Ini.SetValue(Send, "GoWithCoach", Human.PayingForCoachTravel);
        CToo.m_Ini.SetValue(Send, "Cash", Human.Cash);
        Teamed = true;
        GetHumanBnk(HumanTour.HumanNum).SavePhotos(CToo.m_Ini.FindSection(Send, true, false) );
        break;

      case EMenu.e_Menu_Injured:
        CCoach.SHumanExtra HumanTrav = GetHumanExtra(HumanTour);
        ExportToMenu("WorldTour", true);
        m_WaitMenuParam[0] = HumanTour.HumanNum;
        m_WaitMenuParam[1] = Context;
        m_WaitMenuParam[2] = SubContext;
        CToo.m_Ini.SetValue(Send, "TrainEfficiency", Mathf.Floor(100 * HumanTrav.GetInjuryTrainScaling() ) );
        CToo.m_Ini.SetValue(Send, "PlayEfficiency", Mathf.Floor(100 * HumanTrav.GetPlayEfficiency() ) );
        CToo.m_Ini.SetValue(Send, "NbFullRecoveringDay", GetNbRecoveringDay(HumanTour.TourNum, false, true) );
        // Context 3 also sends the tournament name.
        if(Context == 3)
          CToo.m_Ini.SetValue(Send, "TrnName", Bnk.Name);
        break;
      case EMenu.e_Menu_InjuredCPU:
        Teamed = true;
        CToo.m_Ini.SetValue(Send, "InjuryNum", Context);
        CToo.m_Ini.SetValue(Send, "InjuryGravity", SubContext);
        break;
      case EMenu.e_Menu_CantPlayCozInjury:
        Teamed = true;
        // A TrnOfWeek of -1 means Context is a tournament bank index and slot 0 is 0.
        if(TrnOfWeek != -1)
        {
          CToo.m_Ini.SetValue(Send, "TrnName", Bnk.Name);
          m_WaitMenuParam[0] = Context;
        }
        else
        {
          CToo.m_Ini.SetValue(Send, "TrnName", m_TourBnk[(int)Context].Name);
          m_WaitMenuParam[0] = 0;
        }
        CToo.m_Ini.SetValue(Send, "Compet", c);
        break;
      case EMenu.e_Menu_SponsorEnded:
      case EMenu.e_Menu_ObjectiveDone:
        Teamed = true;
        m_WaitMenuParam[0] = HumanTour.HumanNum;
        break;

      case EMenu.e_Menu_BoardDraw:
        m_WaitMenuParam[0] = 0;
        m_WaitMenuParam[1] = Player + 1;
        m_WaitMenuParam[2] = Context;
        m_WaitMenuParam[3] = SubContext;
        CToo.m_Ini.SetValue("WT_Static", "Compet", c);
        break;

      case EMenu.e_Menu_TrainerQuit:
        m_WaitMenuParam[0] = Context;
        break;

      case EMenu.e_Menu_ForcedTournament:
        ExportToMenu("WorldTour", true);
        m_WaitMenuParam[0] = HumanTour.HumanNum + 1;
        Teamed = true;
        CToo.m_Ini.SetValue(Send, "TrnName", Bnk.Name);
        CToo.m_Ini.SetValue(Send, "Forced", Context);
        break;

      case EMenu.e_Menu_Performance:
        Teamed = true;
        CToo.m_Ini.SetValue(Send, "Performance", Context);
        CToo.m_Ini.SetValue(Send, "Compet", c);
        // TopNum comes from m_PerfRank only for Context 1 to 6; Partner -1 keeps a single name.
        if(Context > 0 && Context < 7)
          CToo.m_Ini.SetValue(Send, "TopNum", m_PerfRank[(int)Context]);
        else
          CToo.m_Ini.SetValue(Send, "TopNum", -1);
        Partner = -1;
        break;
      case EMenu.e_Menu_NbYearLeft:
        Teamed = true;
        CToo.m_Ini.SetValue(Send, "NbYear", Context);
        break;

      case EMenu.e_Menu_ContractEnded:
        ref CCoach pCoachToClear = ref m_Coach[m_CurrentCoach];
        CCoach.SHumanExtra pHuman = GetHumanExtra(HumanTour);

        m_WaitMenuParam[0] = HumanTour.HumanNum + 1;
        m_WaitMenuParam[1] = Context;
        m_WaitMenuParam[2] = HumanTour.CoachGoal;
        // The rank goal is checked only for Context 0 or 2 with CoachGoal 0 or 2. It is met at or
        // above GoalRank, or in doubles when the human is one place behind and the partner is
        // exactly at it, for example 11 and 10 with GoalRank 10.
        if((Context == 0 || Context == 2) && (HumanTour.CoachGoal == 2 || HumanTour.CoachGoal == 0) )
        {
          if(HumanTour.Compet[pHuman.GoalCompet].Rank[(int)pHuman.GoalTour][0].Index <= pHuman.GoalRank)
            pHuman.GoalDone = true;
          if(pHuman.GoalCompet == 1 && Partner != -1 && HumanTour.Compet[pHuman.GoalCompet].Rank[(int)pHuman.GoalTour][0].Index == pHuman.GoalRank + 1 && GetPlayerTour(Partner).Compet[1].Rank[(int)pHuman.GoalTour][0].Index == pHuman.GoalRank)
            pHuman.GoalDone = true;
        }
        // A met goal counts a success and recomputes the goal. Otherwise, unless Context is 1, it
        // counts a failure and ends the contract as failed.
        if(pHuman.GoalDone)
        {
          pCoachToClear.m_NbContractSuceeded++;
          ComputeCoachGoalAndCommission(HumanTour, -1, -1);
          ContractEnd(Player, EContractResult.e_Succeeded);
        } 
        else if(Context != 1)
        {
          pCoachToClear.m_NbContractFailed++;
          ContractEnd(Player, EContractResult.e_Failed);
        }
        ExportToMenu("WorldTour", true);
        break;
      case EMenu.e_Menu_ContractWarning:
        m_WaitMenuParam[0] = HumanTour.HumanNum + 1;
        ExportToMenu("WorldTour", true);
        break;
        
      case EMenu.e_Menu_EndOfGame:
        m_WaitMenuParam[0] = 1;
        Teamed = true;
        break;
      
      case EMenu.e_Menu_EndOfSeason:
        m_WaitMenuParam[0] = 1;
        m_WaitMenuParam[1] = Context;
        break;
      case EMenu.e_Menu_ChooseForce:
        m_WaitMenuParam[0] = Context;
        break;
      case EMenu.e_Menu_TrialEnd:
        Teamed = true;
        m_WaitMenuParam[0] = Context;

        // Find a Save slot to save
        if(!m_TrialEnded.Loaded)
        {
          string SavePath;
          int SaveSlot;
          for (SaveSlot = 21; SaveSlot >= 0; SaveSlot--)
          {
            SavePath = string.Format("Tour{0:00}.sav", SaveSlot);
            if (!CTooFile.Exist(CGameSys.AddPathToProfile(SavePath, m_WTA ? "WTA" : null), true))
              break;
          }
          if (SaveSlot < 0)
            SaveSlot = 21;

          SavePath = string.Format("Tour{0:00}.sav", SaveSlot);
          CGame.m_Tour.Save(SavePath, ESaveMatch.e_No);
          // The slot is shown as a letter from 'A', so 0 is A and 21 is V.
          CToo.m_Ini.SetValue(Send, "TrialSaveSlot", ((char)(((int)'A') + SaveSlot)).ToString());
        }
        else
        {
          // A trial already loaded from a save clears the flag and reports no slot.
          m_TrialEnded.Loaded = false;
          CToo.m_Ini.SetValue(Send, "TrialSaveSlot", -1);
        }
        break;
      case EMenu.e_Menu_SelectTournament:
        SPlayerTour pPlayer = GetHumanTour(Player);
        // The section suffix is "_p" plus a digit counted from '1', so HumanNum 0 gives "_p1".
        string IniName = m_pSection + "_p" + (char)('1' + pPlayer.HumanNum);
        CheckIfCanChangePartner(pPlayer, CMenuManagerSys.GetIniText(IniName) );
        m_WaitMenuParam[0] = pPlayer.HumanNum + 1;
        Teamed = true;
        break;

      //extras
      case EMenu.e_Menu_GenericMessage:
        m_WaitMenuParam[0] = Context;
        m_WaitMenuParam[1] = SubContext;
        // A team name is sent only when a player is given.
        Teamed = Player != -1;
        break;

      case EMenu.e_Menu_NewTrainer:
        m_WaitMenuParam[3] = Context;
        break;

      default:
        // An unhandled menu trips the assertion and returns without showing anything.
        CAssert.Check(false);
        return;
    }

    if(Teamed)
    {
      // Doubles with a partner show both short names joined by " / "; every other case shows the
      // human's full name.
      string TeamName = c == 1 && Partner != -1 ? HumanBnk.ShortName + " / " + GetPlayerBnk(Partner).ShortName : HumanBnk.Name;
      CToo.m_Ini.SetValue(Send, "TeamName", TeamName);
    }
    CAssert.Check(!CMenuManagerSys.m_InProcess && (CGame.m_ProcessTour || DontWait));
    // Outside tour processing, or while the menu manager is busy, blocking is not allowed, so
    // DontWait is forced on.
    if (CMenuManagerSys.m_InProcess || !(CGame.m_ProcessTour || DontWait))
    {
      Debug.LogWarningFormat("Warning: wrong call of WaitForMenu with {0} ; setting 'DontWait'", Menu);
      DontWait = true;
    }

    string MenuName = m_MenuName[(int)Menu];
    // With CGame.m_TE set, the victory menu name gets the suffix "Main".
    if (CGame.m_TE && Menu == EMenu.e_Menu_Victory)
      MenuName += "Main";

    CMenu pMenu = SetMenu(MenuName);
    if (pMenu != null)
    {
      for(int i = 0; i < m_WaitMenuParam.Length; i++)
        pMenu.m_ParamSet.SetValue(i, m_WaitMenuParam[i]);
      // Returning here skips the after-menu step below, including the travel choices and the
      // render flag.
      if (DontWait)
        return;
      // Blocks until the menu is unlinked from both m_Next and m_Prev. A false result from
      // WaitForMainThread leaves early and skips the after-menu step.
      do
      {
        if (!CGameTe.WaitForMainThread("WaitForMenu " + pMenu, true))
          return;
      } while(pMenu.m_Next != null || pMenu.m_Prev != null);
    }
    else
      Debug.LogWarningFormat("Warning: WaitForMenu() => can't find menu '{0}'\n", m_MenuName[(int)Menu]);

    switch (Menu)
    {
      case EMenu.e_Menu_Victory:
        CGameSys.PlayMusic(EMusic.e_Music_Jingle, false);
        break;
      case EMenu.e_Menu_ConfirmEnterQualif:
        break;

      case EMenu.e_Menu_TravelPlan:
        CCoach.SHumanExtra HumanExtra = GetHumanExtra(HumanTour);
        ref CCoach Coach = ref m_Coach[m_CurrentCoach];

        // Reads back the player's travel choices, keeping the current values when the menu did not
        // write them.
        HumanExtra.PlaneClass = (byte)CToo.m_Ini.GetInt("WT_Intern", "PlaneClass", HumanExtra.PlaneClass);
        HumanExtra.HotelStar = (byte)CToo.m_Ini.GetInt("WT_Intern", "HotelStar", HumanExtra.HotelStar);
        HumanExtra.PayingForCoachTravel = CToo.m_Ini.GetBool("WT_Intern", "GoWithCoach", HumanExtra.PayingForCoachTravel);
        HumanExtra.InPlane = true;
        if(HumanExtra.PayingForCoachTravel)
        {
          // A coach paid to travel must be unassigned (-2) or already bound for the same
          // tournament.
          CAssert.Check(Coach.m_GoingTo == -2 || Coach.m_GoingTo == HumanExtra.AtTournament);
          Coach.m_GoingTo = HumanExtra.AtTournament;
        }
        break;
    }
    CGame.m_DontRenderNextFrame = true;
  }

    /// <summary>
    /// Returns the named menu or null. It resets the menu's param set, clears it when asked, and
    /// registers the menu in the first empty slot of CGameSys.m_BufferedMenu, logging an error but
    /// still returning the menu when every slot is taken.
    /// </summary>
    static internal CMenu SetMenu(string Name, bool ClearParam = false)
  {
    CMenu pMenu = CMenuManagerSys.GetMenu(Name);
    if (pMenu != null)
    {
      pMenu.SetParamSet();
      if (ClearParam)
        pMenu.m_ParamSet.ClearParams();

      int i;
      for (i = 0; i < CGameSys.m_BufferedMenu.Length; i++)
      {
        if (CGameSys.m_BufferedMenu[i] == null)
        {
          CGameSys.m_BufferedMenu[i] = pMenu;
          break;
        }
      }
      if (i == CGameSys.m_BufferedMenu.Length)
        Debug.LogErrorFormat("Error: Too many buffered Top Menus at once ! (Last one = {0})", Name);
    }
    return (pMenu);
  }
}
