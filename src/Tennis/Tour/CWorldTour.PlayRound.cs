/*
 * Plays or schedules the matches of one tournament round for one competition, with c == 1 meaning
 * doubles: slots 2 and 3 of each side are the partners of slots 0 and 1. PlayRound picks the set
 * count, stress and injury policy, then runs each unfinished match of today's range. It either
 * hands a match to the human-match path or simulates it, then writes the result into the draw,
 * stats and round counters. CheckCurrentTournament decides for each draw slot whether the player
 * may play, is swapped for a walkover, or is kept out of a qualifier (using
 * IsBusyInAnotherTournament). Shared static buffers (m_PlayerIndex, m_RoundSetWon,
 * m_RoundPointWon, m_RoundBonusGround) carry per-match data between these steps and are reset for
 * each match.
 */
using UnityEngine;
partial class CWorldTour
{
  /// <summary>
  /// Returns e_None when nothing is left to do and e_Will when a human match must be played first.
  /// It returns e_Now when a real-time match has been prepared, and e_LostAll when SetLostRound
  /// reports so for a loser. With CheckHumanPlay it only probes today's matches and plays nothing.
  /// </summary>
  internal CWorldTour.EPlayResult PlayRound(int TrnOfWeek, int c, bool CheckHumanPlay)
  {
    CWorldTour.EPlayResult ePlayResult = CWorldTour.EPlayResult.e_None;
    int humanWinner = -1;
    int humanLoser = -1;
    // Shared static buffer, not a copy: slot writes here are seen by every caller of
    // m_PlayerIndex, and it is overwritten for each match.
    int[] mPlayerIndex = CWorldTour.m_PlayerIndex;
    CWorldTour.STournamentWeek stournamentWeek = this.m_TournamentOfWeek[TrnOfWeek][c];
    // A bank of -1 means no tournament is in this week slot, and Round 0 means its last round is
    // already done.
    if ((int) stournamentWeek.BnkNum == -1 || (int) stournamentWeek.Round == 0)
      return CWorldTour.EPlayResult.e_None;
    CWorldTour.STournamentBnk tourBnk = this.GetTourBnk((int) stournamentWeek.BnkNum);
    CWorldTour.SCategory sCategory = this.m_Category[(int) tourBnk.Category];
    // Index 0 of m_Davis serves the main draw, index 1 qualifying; only Davis categories read it
    // below.
    CWorldTour.SDavisCup davis = this.m_Davis[!stournamentWeek.Qualif ? 0 : 1];
    int firstMatch;
    int lastMatch;
    // SetPlayDay limits the loop to the half-open match range [firstMatch, lastMatch) scheduled
    // for the current day of the week.
    this.SetPlayDay(TrnOfWeek, c, out firstMatch, out lastMatch, this.m_Global.DayOfWeek);
    // Injury policy defaults to fully on and is narrowed below by round and category;
    // CheckCurrentTournament reads this field too.
    this.m_CanInjury = CWorldTour.ECAnInjury.e_CI_On;
    string key;
    int nbSet;
    // Davis ties always use their category settings even in qualifying; only non-Davis qualifying
    // falls through to the fixed two-set branch.
    if (!stournamentWeek.Qualif || sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
    {
      key = "NbSet_";
      // Round counts down to the final: Round 1 is the final, so any Round above 1 uses the
      // regular-round set count.
      nbSet = stournamentWeek.Round > (sbyte) 1 ? (int) sCategory.NbSetRound : (int) sCategory.NbSetFinal;
      if (c == 1)
      {
        // Doubles may never play more sets than the category's doubles limit; e.g. NbSetRound 3
        // with NbDoubleSet 2 gives nbSet 2.
        int nbDoubleSet = stournamentWeek.Round > (sbyte) 1 ? (int) sCategory.NbDoubleSet : (int) sCategory.NbDoubleSetFinal;
        if (nbSet > nbDoubleSet)
          nbSet = nbDoubleSet;
      }
      // Appends the digit for SetType, since 48 is the character '0'; SetType 2 gives "NbSet_2".
      key += (char) ((int) sCategory.SetType + 48);
      bool final = false;
      if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
      {
        this.m_CanInjury = CWorldTour.ECAnInjury.e_CI_Off;
        // For Davis the final is judged by the Davis tie round, not by the tournament week's own
        // Round.
        if ((int) davis.Round <= 1)
        {
          key += "f";
          final = true;
        }
      }
      else if ((int) stournamentWeek.Round <= 1)
      {
        // Finals and, in the next branch, semifinals (Round 2) only allow critical injuries; the
        // Masters test after this block can still turn injuries off.
        this.m_CanInjury = CWorldTour.ECAnInjury.e_CI_OnlyCritical;
        key += "f";
        final = true;
      }
      else if ((int) stournamentWeek.Round <= 2)
        this.m_CanInjury = CWorldTour.ECAnInjury.e_CI_OnlyCritical;
      // The key ends in "f" for a final and "n" otherwise, e.g. "NbSet_2f" or "NbSet_2n".
      if (!final)
        key += "n";
      int round = sCategory.TypeNum == CWorldTour.ECatType.e_Davis ? (int) davis.Round : (int) stournamentWeek.Round;
      // Stress starts at the final's value and drops for each earlier round by a step that doubles
      // each time. For StressFinal 100, StressDelta 5 and round 4 the loop gives 100-5=95, then
      // 95-10=85; rounds 1 and 2 keep 100.
      this.m_RoundStress = sCategory.StressFinal;
      int stressDelta = sCategory.StressDelta;
      if (c == 1)
        this.m_RoundStress -= 15f;
      int r = 2;
      while (r < round)
      {
        this.m_RoundStress -= (float) stressDelta;
        stressDelta += stressDelta;
        ++r;
      }
    }
    else
    {
      // Non-Davis qualifying matches are always two-set "NbSet_qn" matches with no round stress.
      key = "NbSet_qn";
      nbSet = 2;
      this.m_RoundStress = 0.0f;
    }
    // Publishes the final set count through the ini store so other readers of
    // "WT_Intern"/"RealNbSet" see the value chosen here.
    CToo.m_Ini.SetValue("WT_Intern", "RealNbSet", (double) nbSet);
    // Masters events never allow injuries, whatever the round set above.
    if (sCategory.TypeNum == CWorldTour.ECatType.e_Masters)
      this.m_CanInjury = CWorldTour.ECAnInjury.e_CI_Off;
    int ground = (int) tourBnk.Ground;
    // RoundToMatch gives the first Match index of each round, counted from the first round played
    // (NbRound - Round); the next entry is where winners of this round are placed.
    int matchOffset = (int) stournamentWeek.RoundToMatch[(int) stournamentWeek.NbRound - (int) stournamentWeek.Round];
    int nextMatchOffset = (int) stournamentWeek.RoundToMatch[(int) stournamentWeek.NbRound - ((int) stournamentWeek.Round - 1)];
    CWorldTour.SMatch davisMatch = null;
    if (CheckHumanPlay)
    {
      int matchNum = firstMatch;
      while (matchNum < lastMatch)
      {
        CWorldTour.SMatch smatch = stournamentWeek.Match[matchOffset + matchNum];
        if ((int) smatch.Winner == -1)
        {
          SPlayerTour firstTour = this.GetPlayerTour((int) smatch.Player[0]);
          SPlayerTour secondTour = this.GetPlayerTour((int) smatch.Player[1]);
          if ((int) smatch.Player[0] != -2 && (int) smatch.Player[1] != -2 && (this.IsHuman((int) smatch.Player[0]) || this.IsHuman((int) smatch.Player[1]) || c == 1 && (this.IsHuman((int) firstTour.Partner[0]) || this.IsHuman((int) secondTour.Partner[0]))))
            return CWorldTour.EPlayResult.e_Will;
        }
        ++matchNum;
      }
      return CWorldTour.EPlayResult.e_None;
    }
    // Fills m_RoundBonusGround for this surface; Davis matches refill it later with the host
    // team's ground.
    this.GetBonusGround(ground, CWorldTour.m_RoundBonusGround, tourBnk.SurfaceSpeed);
    bool viewCpuMatch = CToo.m_Ini.GetBool("CpuMatch", "View", false);
    // When "Intern"/"Played" is set, the human match has already been played, so the draw checks
    // and injury prompts are skipped and the stored players are used as they are.
    bool alreadyPlayed = CToo.m_Ini.GetBool("Intern", "Played", false);
    for (int matchNum = firstMatch; matchNum < lastMatch; ++matchNum)
    {
      CWorldTour.SMatch match = stournamentWeek.Match[matchOffset + matchNum];
      // Matches that already have a winner are skipped, so a call after a human match only plays
      // what is still open.
      if ((int) match.Winner != -1)
        continue;
      // Score[4][2] is read as a "watched" mark before the whole score is reset to -1 on the next
      // lines; any value but -1 counts as watched.
      bool watched = (int) match.Score[4][2] != -1;
      bool autosave = false;
      match.Retired = false;
      match.Wo = false;
      // RoundFilling is set one below the current Round, that is, to the round that winners of
      // these matches are entering.
      stournamentWeek.RoundFilling = (sbyte) ((int) stournamentWeek.Round - 1);
      CArray.Fill2d<sbyte>(match.Score, (sbyte) -1);
      // Packs the match identity into one int: TrnOfWeek in bits 0-7, c at bit 8, qualifying at
      // bit 9, matchNum from bit 10 and BnkNum from bit 20. E.g. TrnOfWeek 3, doubles, qualifying,
      // match 5, bank 7 gives 3+256+512+5120+7340032 = 7345923. The fields only stay apart while
      // TrnOfWeek < 256 and matchNum < 1024.
      this.m_CurrentMatchId = TrnOfWeek + (c << 8) + ((stournamentWeek.Qualif ? 1 : 0) << 9) + (matchNum << 10) + ((int) stournamentWeek.BnkNum << 20);
      if (!alreadyPlayed)
      {
        if (this.m_CanInjury != CWorldTour.ECAnInjury.e_CI_Off)
        {
          int side = 0;
          // Sides 0-1 are the two draw players and, in doubles, sides 2-3 are their partners,
          // found through Partner[0] of player side-2.
          while (side < 2 + c * 2)
          {
            if ((int) match.Player[side & 1] >= 0)
            {
              int playerNum = side < 2 ? (int) match.Player[side] : (int) this.GetPlayerTour((int) match.Player[side - 2]).Partner[0];
              if (playerNum >= 0)
              {
                SPlayerTour playerTour = this.GetPlayerTour(playerNum);
                if (playerTour.Human)
                {
                  CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
                  // A human with a bearable injury whose forfeit choice is still cleared is asked
                  // through the injury menu. The ini flag "TrainWhenInjured" then turns that
                  // choice into train or no-train.
                  if (humanExtra.IsInjured() && humanExtra.InjuryGravity == EInjuryGravity.e_IG_Bearable && humanExtra.Forfeit == EForfait.e_FF_Cleared)
                  {
                    this.WaitForMenu(CWorldTour.EMenu.e_Menu_Injured, -1, -1, playerNum, 1f, 1f, false);
                    humanExtra.Forfeit = !CToo.m_Ini.GetBool("WT_Intern", "TrainWhenInjured", false) ? EForfait.e_FF_NoTrain : EForfait.e_FF_Train;
                  }
                }
              }
            }
            ++side;
          }
        }
        int slot = 0;
        while (slot < 2)
        {
          // Draw slot index is match index times two plus side; CheckCurrentTournament returns the
          // player, a negative marker it got, -2 to keep the player out, or -7 when the player (or
          // partner) cannot play yet.
          mPlayerIndex[slot] = this.CheckCurrentTournament((int) match.Player[slot], TrnOfWeek, c, (matchOffset + matchNum) * 2 + slot);
          ++slot;
        }
        // Both sides unable to play: one side, chosen at random, is marked -2 and loses by
        // walkover, while the other keeps its original player.
        if (mPlayerIndex[0] == -7 && mPlayerIndex[1] == -7)
        {
          int pick = TemRandom(2);
          mPlayerIndex[pick] = -2;
          mPlayerIndex[pick ^ 1] = (int) match.Player[pick ^ 1];
          match.Wo = true;
        }
        else if (mPlayerIndex[0] == -7 || mPlayerIndex[1] == -7)
        {
          int pick = mPlayerIndex[0] == -7 ? 0 : 1;
          // If the opponent is itself absent (negative), the -7 side still keeps its slot instead
          // of producing a walkover between two missing players.
          if (mPlayerIndex[pick ^ 1] < 0)
          {
            mPlayerIndex[pick] = (int) match.Player[pick];
          }
          else
          {
            mPlayerIndex[pick] = -2;
            match.Wo = true;
          }
        }
        else
        {
          // Only when no side returned -7 does the draw take the checked values, which can replace
          // a player by -2.
          int k = 0;
          while (k < 2)
          {
            match.Player[k] = (short) mPlayerIndex[k];
            ++k;
          }
        }
        // Once the draw check has run, each human's forfeit choice goes back to cleared, so the
        // menu choice only lasts for this match's check.
        if (this.m_CanInjury != CWorldTour.ECAnInjury.e_CI_Off)
        {
          int side = 0;
          while (side < 2 + c * 2)
          {
            if ((int) match.Player[side & 1] >= 0)
            {
              int playerNum = side < 2 ? (int) match.Player[side] : (int) this.GetPlayerTour((int) match.Player[side - 2]).Partner[0];
              if (playerNum >= 0)
              {
                SPlayerTour playerTour = this.GetPlayerTour(playerNum);
                if (playerTour.Human)
                  this.GetHumanExtra(playerTour).Forfeit = EForfait.e_FF_Cleared;
              }
            }
            ++side;
          }
        }
      }
      else
      {
        int slot = 0;
        while (slot < 2)
        {
          mPlayerIndex[slot] = (int) match.Player[slot];
          ++slot;
        }
      }
      int slot0 = 0;
      int slot1 = 1;
      // By now both slots must hold a player or -2; -1 would mean an empty draw slot reached play.
      CAssert.Check((int) mPlayerIndex[0] != -1, string.Empty);
      CAssert.Check((int) mPlayerIndex[1] != -1, string.Empty);
      bool swapped = false;
      // When the right side holds a human, the sides are swapped so the human with the lowest
      // HumanNum appears on the left. For a doubles side with two humans, the one with the lower
      // HumanNum stands for it. The "ScoreBoardDrawOrder" ini flag keeps draw order instead.
      if ((int) mPlayerIndex[0] != -2 && (int) mPlayerIndex[1] != -2 && (this.IsHuman(mPlayerIndex[1]) || c == 1 && this.IsHuman((int) this.GetPlayerTour(mPlayerIndex[1]).Partner[0])))
      {
        int rightHuman;
        if (c == 1 && this.IsHuman(mPlayerIndex[1]) && this.IsHuman((int) this.GetPlayerTour(mPlayerIndex[1]).Partner[0]))
        {
          if ((int) this.GetPlayerTour(mPlayerIndex[1]).HumanNum < (int) this.GetPlayerTour((int) this.GetPlayerTour(mPlayerIndex[1]).Partner[0]).HumanNum)
            rightHuman = mPlayerIndex[1];
          else
            rightHuman = (int) this.GetPlayerTour(mPlayerIndex[1]).Partner[0];
        }
        else if (this.IsHuman(mPlayerIndex[1]))
          rightHuman = mPlayerIndex[1];
        else
          rightHuman = (int) this.GetPlayerTour(mPlayerIndex[1]).Partner[0];
        int leftHuman;
        if (c == 1 && this.IsHuman((int) this.GetPlayerTour(mPlayerIndex[0]).Partner[0]))
        {
          if (this.IsHuman(mPlayerIndex[0]))
          {
            if ((int) this.GetPlayerTour(mPlayerIndex[0]).HumanNum < (int) this.GetPlayerTour((int) this.GetPlayerTour(mPlayerIndex[0]).Partner[0]).HumanNum)
              leftHuman = mPlayerIndex[0];
            else
              leftHuman = (int) this.GetPlayerTour(mPlayerIndex[0]).Partner[0];
          }
          else
            leftHuman = (int) this.GetPlayerTour(mPlayerIndex[0]).Partner[0];
        }
        else
          leftHuman = mPlayerIndex[0];
        if (!this.IsHuman(leftHuman) || (int) this.GetPlayerTour(leftHuman).HumanNum > (int) this.GetPlayerTour(rightHuman).HumanNum)
        {
          if (!CToo.m_Ini.GetBool("WorldTour", "ScoreBoardDrawOrder", false))
          {
            CToo.Swap<int>(ref mPlayerIndex[0], ref mPlayerIndex[1]);
            // slot0/slot1 follow the swap so m_RoundSetWon and m_RoundPointWon stay indexed by the
            // original draw side; e.g. after a swap slot1 is 0, the draw side of the player now
            // shown on the right.
            CToo.Swap<int>(ref slot0, ref slot1);
            swapped = true;
          }
        }
      }
      // The Olympic bronze match is the second match (index 1) of the final round of the main
      // draw.
      bool thirdPlaceMatch = sCategory.TypeNum == CWorldTour.ECatType.e_Olympics && !stournamentWeek.Qualif && (int) stournamentWeek.Round == 1 && matchNum == 1;
      SPlayerTour tour0 = this.GetPlayerTour(mPlayerIndex[0]);
      SPlayerTour tour1 = this.GetPlayerTour(mPlayerIndex[1]);
      if ((int) mPlayerIndex[0] != -2 && (int) mPlayerIndex[1] != -2 && (this.IsHuman(mPlayerIndex[0]) || this.IsHuman(mPlayerIndex[1]) || c == 1 && (this.IsHuman((int) tour0.Partner[0]) || this.IsHuman((int) tour1.Partner[0]))))
        this.m_HumanMatch = CWorldTour.EHumanMatch.e_Normal;
      else
        this.m_HumanMatch = CWorldTour.EHumanMatch.e_None;
      // A CPU match becomes watchable only if CPU viewing is on, both players are present, and the
      // match is already marked watched or has a player or partner in the auto-watch list for the
      // current m_Wind.
      if (this.m_HumanMatch == CWorldTour.EHumanMatch.e_None && (viewCpuMatch && (int) mPlayerIndex[0] != -2) && (int) mPlayerIndex[1] != -2)
      {
        if (!watched && this.m_AutoWatchPlayerMatch[this.m_Wind] != null)
        {
          int count = this.m_AutoWatchPlayerMatch[this.m_Wind].Length;
          int k = 0;
          while (k < count)
          {
            int watchedPlayer = this.m_AutoWatchPlayerMatch[this.m_Wind][k];
            if (watchedPlayer == mPlayerIndex[0] || watchedPlayer == mPlayerIndex[1] || c == 1 && (watchedPlayer == (int) tour0.Partner[0] || watchedPlayer == (int) tour1.Partner[0]))
            {
              watched = true;
              break;
            }
            ++k;
          }
        }
        if (watched)
          this.m_HumanMatch = CWorldTour.EHumanMatch.e_CPU;
      }
      if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
      {
        // TrnToDavisMatch maps this doubles/singles match to its Davis tie; the tie's Player[0] is
        // used as a team index, whose ground then overrides the tournament bank's ground.
        int davisIndex = davis.TrnToDavisMatch[c][matchNum];
        davisMatch = davis.Match[davisIndex];
        int team = (int) davisMatch.Player[0];
        ground = (int) davis.Team[team].Ground;
        // A team with no ground set trips the assert and falls back to ground 0 so the match can
        // still be simulated.
        if (ground < 0)
        {
          CAssert.Check(false, string.Empty);
          ground = 0;
        }
        tourBnk.Ground = (short) ground;
        this.GetBonusGround(ground, CWorldTour.m_RoundBonusGround, 2f);
      }
      // Per-match result buffers, indexed by draw side, are cleared before a bye or a played
      // result is written.
      CArray.Clear<int>(CWorldTour.m_RoundSetWon);
      CArray.Clear<int>(CWorldTour.m_RoundPointWon);
      // A missing side (negative, or a doubles player with no partner) gives the other side all
      // nbSet sets at once, so it wins without play and no stats are recorded below.
      if ((int) mPlayerIndex[0] < 0 || c == 1 && (int) this.GetPlayerTour(mPlayerIndex[0]).Partner[0] == -1)
      {
        CAssert.Check((int) mPlayerIndex[0] == -2, string.Empty);
        mPlayerIndex[0] = -2;
        CWorldTour.m_RoundSetWon[slot1] = nbSet;
      }
      else if ((int) mPlayerIndex[1] < 0 || c == 1 && (int) this.GetPlayerTour(mPlayerIndex[1]).Partner[0] == -1)
      {
        CAssert.Check((int) mPlayerIndex[1] == -2, string.Empty);
        mPlayerIndex[1] = -2;
        CWorldTour.m_RoundSetWon[slot0] = nbSet;
      }
      else
      {
        // Only one human match runs per call: when m_DoRound says the human already played today,
        // the match is marked watched and the loop stops with e_Will. This also skips the
        // end-of-round step.
        if (this.m_HumanMatch != CWorldTour.EHumanMatch.e_None && this.m_DoRound.HumanPlayed)
        {
          if (watched)
            match.Score[4][2] = (sbyte) 0;
          ePlayResult = CWorldTour.EPlayResult.e_Will;
          break;
        }
        // Every player and partner of the match gets the surface chosen for side 0 from
        // m_RoundBonusGround[42].
        this.SetPlayingSurface(tour0, CWorldTour.m_RoundBonusGround[42]);
        int surfaceSlot = 1;
        while (surfaceSlot < 2 + c * 2)
        {
          int playerNum = surfaceSlot < 2 ? mPlayerIndex[surfaceSlot] : (int) this.GetPlayerTour(mPlayerIndex[surfaceSlot - 2]).Partner[0];
          SPlayerTour playerTour = this.GetPlayerTour(playerNum);
          playerTour.PlayingSurface = tour0.PlayingSurface;
          playerTour.PlayingSurfaceAlt = tour0.PlayingSurfaceAlt;
          ++surfaceSlot;
        }
        int readySlot = 0;
        while (readySlot < 2 + c * 2)
        {
          int playerNum = readySlot < 2 ? mPlayerIndex[readySlot] : (int) this.GetPlayerTour(mPlayerIndex[readySlot - 2]).Partner[0];
          CAssert.Check(playerNum >= 0, string.Empty);
          if (playerNum >= 0)
          {
            CPlayerBnk playerBnk = this.GetPlayerBnk(playerNum);
            SPlayerTour playerTour = this.GetPlayerTour(playerNum);
            // In CGame.m_TE mode or for CPU players, skill on the playing surface is raised to at
            // least 47.5 plus five times TemRandom(), never lowered.
            if (CGame.m_TE || !this.IsHuman(playerNum))
            {
              CAssert.Check((int) playerTour.PlayingSurface != -1, string.Empty);
              int playingSurface = (int) playerTour.PlayingSurface;
              playerBnk.Skill[playingSurface] = Mathf.Max(47.5f + (float) TemRandom() * 5f, playerBnk.Skill[playingSurface]);
            }
            // NbPlayedHour 0 marks a player's first match in this pass; pending training is
            // resolved here, and NbPlayedHour is set to 2 so the block never repeats for that
            // player.
            if ((double) playerTour.NbPlayedHour == 0.0)
            {
              bool injuredByTraining = false;
              if (this.IsHuman(playerNum))
              {
                bool junior = playerBnk.IsJuniorTraining();
                // Juniors in junior training only get the training menu from 6 hours on; others
                // get it for any training hours.
                if (!junior && (int) playerTour.NbTrainingHour != 0 || junior && (int) playerTour.NbTrainingHour >= 6)
                {
                  CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
                  // The injury state is taken before the menu, so only an injury that the training
                  // menu itself caused stops the match.
                  bool wasInjured = humanExtra.IsInjured();
                  this.WaitForMenu(CWorldTour.EMenu.e_Menu_Training, -1, -1, playerNum, 0.0f, 0.0f, false);
                  if (!wasInjured)
                    injuredByTraining = humanExtra.IsInjured();
                }
                if ((int) playerTour.NbTrainingHour != 0)
                  this.TrainBody(playerNum, CWorldTour.ETraining.e_TP_Rest, (int) playerTour.NbTrainingHour);
              }
              playerTour.NbTrainingHour = (byte) 0;
              playerTour.NbPlayedHour = 2f;
              // An incapacitated player or one just hurt in training breaks out before the
              // remaining players are prepared.
              if (playerTour.Incapacitated || injuredByTraining)
                break;
            }
          }
          ++readySlot;
        }
        // After such a break the same match is run again: --matchNum undoes the loop increment, so
        // the draw check can now see the changed state.
        if (readySlot < 2 + c * 2)
        {
          --matchNum;
          continue;
        }
        bool resultKnown = false;
        if (this.m_HumanMatch != CWorldTour.EHumanMatch.e_None)
        {
          if (alreadyPlayed)
          {
            // For an already played human match, HumanMatchPlayed fills the set and point buffers;
            // when it reports success, the stored result is used instead of simulating, and
            // autosave is armed if the "Autosave" level is 2 or more.
            if (this.HumanMatchPlayed(TrnOfWeek, match, c, CWorldTour.m_RoundSetWon, CWorldTour.m_RoundPointWon, slot0, slot1))
            {
              resultKnown = true;
              if (CToo.m_Ini.GetInt("Game", "Autosave", 3, true) >= 2)
                autosave = true;
            }
          }
          else
          {
            CWorldTour.EMatchPreview preview = CToo.m_Ini.GetBool("Menu", "Human3dMatch", false) ? CWorldTour.EMatchPreview.e_MP_NoneOrRealTime : CWorldTour.EMatchPreview.e_MP_On;   // the human's matches in 3D: asked (WT_ShowMatch)
            if (this.m_HumanMatch == CWorldTour.EHumanMatch.e_CPU)
            {
              // A watched CPU match takes its preview mode straight from the "CpuMatch"/"Preview"
              // integer and can arm auto start.
              preview = (CWorldTour.EMatchPreview) CToo.m_Ini.GetInt("CpuMatch", "Preview", 0, true);
              if (CToo.m_Ini.GetBool("CpuMatch", "AutoStart", false))
                CToo.m_Ini.SetValue("WT_Intern", "AutoStart", true);
            }
            // Marks the match as watched, so a later call for the same match keeps it as a
            // human-side or watched match.
            match.Score[4][2] = (sbyte) 0;
            this.PrepareHumanMatch(TrnOfWeek, match, matchNum, c, swapped, nbSet, ground, preview, key, thirdPlaceMatch);
            // In real-time mode the call stops here: the match keeps Winner -1, and the result
            // bookkeeping, round advance and reset of m_CurrentMatchId are not reached in this
            // call.
            if (CToo.m_Ini.GetBool("WT_Intern", "RealTimeMatch", false))
              return CWorldTour.EPlayResult.e_Now;
          }
        }
        if (resultKnown)
          match.PlayedSet = (sbyte) (CWorldTour.m_RoundSetWon[0] + CWorldTour.m_RoundSetWon[1]);
        else
          this.MatchSimulation(match, c, nbSet, ground, CWorldTour.m_RoundBonusGround, CWorldTour.m_RoundSetWon, CWorldTour.m_RoundPointWon, tourBnk.LastSetTieBreak[c][CToo.Index(stournamentWeek.Qualif)], false, this.m_HumanMatch, tourBnk);
        // Every participant's played hours grow by the sets played, on top of the 2 set for the
        // first match; a 2-1 match brings them from 2 to 5.
        int hourSlot = 0;
        while (hourSlot < 2 + c * 2)
        {
          int playerNum = hourSlot < 2 ? mPlayerIndex[hourSlot] : (int) this.GetPlayerTour(mPlayerIndex[hourSlot - 2]).Partner[0];
          this.GetPlayerTour(playerNum).NbPlayedHour += match.PlayedSet;
          ++hourSlot;
        }
      }
      // Undoes the display swap so mPlayerIndex, slot0/slot1 and tour0/tour1 follow draw order
      // again before the winner is read.
      if (swapped)
      {
        CToo.Swap<int>(ref mPlayerIndex[0], ref mPlayerIndex[1]);
        CToo.Swap<int>(ref slot0, ref slot1);
        CToo.Swap<SPlayerTour>(ref tour0, ref tour1);
      }
      // The winner is the draw side with more sets; equal counts go to side 1.
      int winner = CWorldTour.m_RoundSetWon[0] <= CWorldTour.m_RoundSetWon[1] ? 1 : 0;
      if (this.m_HumanMatch != CWorldTour.EHumanMatch.e_None)
      {
        this.AfterHumanMatch(TrnOfWeek, match, c, CWorldTour.m_RoundSetWon, thirdPlaceMatch);
        // Each side with a human (player or doubles partner) records that human as humanWinner or
        // humanLoser; these later decide whether the draw board is shown.
        if (this.IsHuman(mPlayerIndex[0]) || c == 1 && this.IsHuman((int) tour0.Partner[0]))
        {
          int human = this.IsHuman(mPlayerIndex[0]) ? mPlayerIndex[0] : (int) tour0.Partner[0];
          if (winner == 0)
            humanWinner = human;
          else
            humanLoser = human;
        }
        if (this.IsHuman(mPlayerIndex[1]) || c == 1 && this.IsHuman((int) tour1.Partner[0]))
        {
          int human = this.IsHuman(mPlayerIndex[1]) ? mPlayerIndex[1] : (int) tour1.Partner[0];
          if (winner == 1)
            humanWinner = human;
          else
            humanLoser = human;
        }
      }
      match.Winner = (sbyte) winner;
      bool updateDraw = true;
      // While NbMatch*2 is at least the draw size, a Masters round fills MasterResult by seed
      // instead of moving players on in the draw. E.g. with sets 2-1 the winner's SetLost changes
      // by -1 and the loser's by +1, and PointDifference by the signed point gap.
      if (sCategory.TypeNum == CWorldTour.ECatType.e_Masters && (int) stournamentWeek.NbMatch * 2 >= (int) tourBnk.Draw[c])
      {
        updateDraw = false;
        int side = 0;
        while (side < 2)
        {
          int seed = (int) this.GetPlayerTour((int) match.Player[side]).Compet[c].Seed;
          CWorldTour.SMasterResult smasterResult = tourBnk.MasterResult[c][seed];
          if (side == winner)
            ++smasterResult.MatchWon;
          else
            ++smasterResult.MatchLost;
          smasterResult.SetLost += (short) (CWorldTour.m_RoundSetWon[side ^ 1] - CWorldTour.m_RoundSetWon[side]);
          smasterResult.PointDifference += (short) (CWorldTour.m_RoundPointWon[side] - CWorldTour.m_RoundPointWon[side ^ 1]);
          ++side;
        }
      }
      else if (davisMatch != null)
      {
        // For Davis, the winner's country must match the Davis team on that side, and the tie
        // score of that team grows by one.
        CAssert.Check((int) match.Player[winner] >= 0 && (int) davis.Team[(int) davisMatch.Player[winner]].Country == (int) this.GetPlayerBnk((int) match.Player[winner]).Country, string.Empty);
        ++davisMatch.Score[0][winner];
      }
      int loserPlayer = (int) match.Player[winner ^ 1];
      int winnerPlayer = (int) match.Player[winner];
      if (updateDraw)
      {
        // Winner of match m goes to next-round slot nextMatchOffset*2 + m, that is, match m/2 and
        // side m%2; e.g. match 5 fills side 1 of next match 2.
        stournamentWeek.PutPlayer(nextMatchOffset * 2 + matchNum, winnerPlayer);
        // In the Olympic semifinals the loser also moves on, into next-round match 1 (slots 2 and
        // 3), the bronze match.
        if (sCategory.TypeNum == CWorldTour.ECatType.e_Olympics && !stournamentWeek.Qualif && (int) stournamentWeek.Round == 2)
          stournamentWeek.PutPlayer(nextMatchOffset * 2 + matchNum + 2, loserPlayer);
      }
      // For a walkover the real players come back from the draw, so the forfeiting player is still
      // charged with the loss and counted in stats.
      if (match.Wo)
      {
        int side = 0;
        while (side < 2)
        {
          mPlayerIndex[side] = (int) match.Player[side];
          if (mPlayerIndex[side] < 0)
            mPlayerIndex[side] = -2;
          ++side;
        }
      }
      if (mPlayerIndex[0] != -2 && mPlayerIndex[1] != -2)
      {
        // SetLostRound is not called for Davis, Masters round-robin or Olympic semifinal losers,
        // whose round end is handled elsewhere; a bronze-match loser is placed one round lower.
        if (sCategory.TypeNum != CWorldTour.ECatType.e_Davis && (sCategory.TypeNum != CWorldTour.ECatType.e_Masters || (int) stournamentWeek.NbMatch * 2 < (int) tourBnk.Draw[c]) && (sCategory.TypeNum != CWorldTour.ECatType.e_Olympics || stournamentWeek.Qualif || (int) stournamentWeek.Round != 2))
        {
          int lostRound = (int) stournamentWeek.Round;
          if (thirdPlaceMatch)
            ++lostRound;
          if (this.SetLostRound(loserPlayer, c, lostRound, false, false, false))
            ePlayResult = CWorldTour.EPlayResult.e_LostAll;
        }
        // Runs once for singles; in doubles the break is skipped and the loop repeats for both
        // partners, after checking that each partner links back.
        int member = 0;
        while (member < 2)
        {
          CAssert.Check(winnerPlayer != loserPlayer, string.Empty);
          CAssert.Check(winnerPlayer == -1 || (int) this.GetPlayerTour(winnerPlayer).Compet[c].TrnInWeek == TrnOfWeek || !this.GetPlayerTour(winnerPlayer).Compet[c].Playing, string.Empty);
          CAssert.Check(loserPlayer == -1 || (int) this.GetPlayerTour(loserPlayer).Compet[c].TrnInWeek == TrnOfWeek || !this.GetPlayerTour(loserPlayer).Compet[c].Playing, string.Empty);
          // Both Review entries (index 0 and 1) get the same win or loss, counted per tour and
          // rank type of this category.
          int review = 0;
          while (review < 2)
          {
            if (winnerPlayer != -1)
            {
              SPlayerTour winnerTour = this.GetPlayerTour(winnerPlayer);
              ++winnerTour.Compet[c].Review[(int) sCategory.Tour][review].NbWin[(int) sCategory.TypeRank];
            }
            if (loserPlayer != -1)
            {
              SPlayerTour loserTour = this.GetPlayerTour(loserPlayer);
              ++loserTour.Compet[c].Review[(int) sCategory.Tour][review].NbLoss[(int) sCategory.TypeRank];
            }
            ++review;
          }
          if (winnerPlayer != -1 && winnerPlayer != -1)
            this.GetPlayerTour(winnerPlayer).Compet[c].RealWin = true;
          if (c != 1)
            break;
          if (winnerPlayer != -1)
          {
            SPlayerTour winnerTour = this.GetPlayerTour(winnerPlayer);
            CAssert.Check(winnerTour.Partner[0] != (sbyte) -1 && (int) this.GetPlayerTour((int) winnerTour.Partner[0]).Partner[0] == winnerPlayer, string.Empty);
            winnerPlayer = (int) winnerTour.Partner[0];
          }
          if (loserPlayer != -1)
          {
            SPlayerTour loserTour = this.GetPlayerTour(loserPlayer);
            CAssert.Check(loserTour.Partner[0] != (sbyte) -1 && (int) this.GetPlayerTour((int) loserTour.Partner[0]).Partner[0] == loserPlayer, string.Empty);
            loserPlayer = (int) loserTour.Partner[0];
          }
          ++member;
        }
        // Autosave is only armed on the path where a stored human result was used.
        if (autosave)
        {
          this.ExportToMenu("WorldTour", true, -1);
          this.Save("WT_Current.Sav", CWorldTour.ESaveMatch.e_No);
        }
      }
    }
    // After a human-match stop (e_Will) the round is not advanced, since its matches are not all
    // finished.
    if (ePlayResult != CWorldTour.EPlayResult.e_Will)
    {
      int finished = 0;
      // Counts finished matches from the start of the round; the round ends only when all NbMatch
      // have a winner, matches still open today or on later days keeping it open.
      while (finished < (int) stournamentWeek.NbMatch && (int) stournamentWeek.Match[matchOffset + finished].Winner != -1)
        ++finished;
      if (finished == (int) stournamentWeek.NbMatch)
      {
        // Round counts down, so this step moves to the next round; HandleEndOfRound runs on the
        // new value.
        stournamentWeek.Round = (sbyte) ((int) stournamentWeek.Round - 1);
        bool endHandled = this.HandleEndOfRound(TrnOfWeek, c);
        if ((int) stournamentWeek.Round == 0)
        {
          if (!endHandled)
          {
            // After an Olympic main draw the two remaining winners are the gold winner (k 0, lost
            // round 0) and the bronze winner (k 1, lost round 1, with the extra flag set).
            if (sCategory.TypeNum == CWorldTour.ECatType.e_Olympics && !stournamentWeek.Qualif)
            {
              CAssert.Check((int) stournamentWeek.NbMatch == 2, string.Empty);
              int k = 0;
              while (k < (int) stournamentWeek.NbMatch)
              {
                this.SetLostRound((int) stournamentWeek.GetPlayer(nextMatchOffset * 2 + k), c, k, false, k == 1, false);
                ++k;
              }
            }
            else
            {
              // Otherwise there is one final winner, or, in qualifying, one winner per remaining
              // match; each is recorded with lost round 0.
              CAssert.Check((int) stournamentWeek.NbMatch == 1 || stournamentWeek.Qualif, string.Empty);
              int k = 0;
              while (k < (int) stournamentWeek.NbMatch)
              {
                this.SetLostRound((int) stournamentWeek.GetPlayer(nextMatchOffset * 2 + k), c, 0, false, false, false);
                ++k;
              }
            }
          }
        }
        else if (sCategory.TypeNum != CWorldTour.ECatType.e_Masters || (int) stournamentWeek.NbRound - (int) stournamentWeek.Round >= (int) tourBnk.Draw[c] / 2 - 1)
        {
          // Each knock-out round halves the match count; Masters rounds before NbRound-Round
          // reaches Draw/2-1 keep it. Olympic main draws add one for the bronze match, so
          // semifinals with 2 matches lead to a final day with 2.
          stournamentWeek.NbMatch >>= 1;
          if (sCategory.TypeNum == CWorldTour.ECatType.e_Olympics && !stournamentWeek.Qualif && (int) stournamentWeek.Round == 1)
            ++stournamentWeek.NbMatch;
        }
      }
    }
    int drawAfterMatch = CToo.m_Ini.GetInt("Game", "DrawAfterMatch", 3, true);
    // "DrawAfterMatch" (default 3): 3 shows the board after any human result, 2 after a human
    // loss, 1 after a human win; the winner is shown first when both exist.
    if (drawAfterMatch == 3 && (humanLoser != -1 || humanWinner != -1) || drawAfterMatch == 2 && humanLoser != -1 || drawAfterMatch == 1 && humanWinner != -1)
    {
      this.m_ShowTrnBoard = TrnOfWeek;
      this.WaitForMenu(CWorldTour.EMenu.e_Menu_BoardDraw, TrnOfWeek, c, humanWinner != -1 ? humanWinner : humanLoser, 1f, 1f, false);
      this.m_ShowTrnBoard = -1;
    }
    // Clears the match identity set for each match, so -1 means no match is in progress.
    this.m_CurrentMatchId = -1;
    return ePlayResult;
  }

  /// <summary>
  /// True only when both banks are Future-ranked and in the same country; the first bank is read
  /// through GetTourBnk and the second straight from m_TourBnk.
  /// </summary>
  internal bool SameFuture(int BnkNum, int OtherNum)
  {
    CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(BnkNum);
    CWorldTour.STournamentBnk otherBnk = this.m_TourBnk[OtherNum];
    CWorldTour.SCategory sCategory = this.m_Category[(int) tourBnk.Category];
    CWorldTour.SCategory otherCategory = this.m_Category[(int) otherBnk.Category];
    if (sCategory.TypeRank == CWorldTour.ETypeRank.e_Future && otherCategory.TypeRank == CWorldTour.ETypeRank.e_Future)
      return (int) tourBnk.Country == (int) otherBnk.Country;
    return false;
  }

  /// <summary>
  /// Checks in order: an unfinished entry (LostRound -1) in the same competition at another bank,
  /// then one in the other competition (c ^ 1), then a human's pending end-of-week qualifier at
  /// another bank. The first match decides the answer.
  /// </summary>
  internal CWorldTour.EBusy IsBusyInAnotherTournament(int PlayerNum, int BnkNum, int c)
  {
    CAssert.Check(PlayerNum >= 0, string.Empty);
    // Negative numbers are absent or bye markers, never players, so they are reported as not busy
    // once the assert has run.
    if (PlayerNum < 0)
      return CWorldTour.EBusy.e_Busy_Not;
    SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
    CWorldTour.SCompetition competition = playerTour.Compet[c];
    CWorldTour.SCompetition otherCompetition = playerTour.Compet[c ^ 1];
    if ((int) competition.TrnInWeek != -1)
    {
      CWorldTour.STournamentWeek stournamentWeek = this.m_TournamentOfWeek[(int) competition.TrnInWeek][c];
      if ((int) stournamentWeek.BnkNum != BnkNum && (int) competition.LostRound == -1)
        return CWorldTour.EBusy.e_Busy_SameCompet;
    }
    if ((int) otherCompetition.TrnInWeek != -1)
    {
      CWorldTour.STournamentWeek stournamentWeek = this.m_TournamentOfWeek[(int) otherCompetition.TrnInWeek][c ^ 1];
      if ((int) stournamentWeek.BnkNum != BnkNum && (int) otherCompetition.LostRound == -1)
        return CWorldTour.EBusy.e_Busy_OtherCompet;
    }
    if (playerTour.Human)
    {
      CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
      if ((int) humanExtra.EndOfWeekQualif != -1)
      {
        CWorldTour.STournamentWeek stournamentWeek = this.m_TournamentOfWeek[(int) humanExtra.EndOfWeekQualif][(int) humanExtra.EndOfWeekQualifCompet];
        if ((int) stournamentWeek.BnkNum != BnkNum)
          return CWorldTour.EBusy.e_Busy_OtherCompet;
      }
    }
    return CWorldTour.EBusy.e_Busy_Not;
  }

  /// <summary>
  /// Checks one draw slot before play and returns PlayerNum, a negative input unchanged, -7 when
  /// the player or partner cannot play, or -2 when a qualifier entry is refused or moved. It may
  /// also register the player in this tournament.
  /// </summary>
  internal int CheckCurrentTournament(int PlayerNum, int TrnOfWeek, int c, int SlotInDraw)
  {
    if (PlayerNum < 0)
      return PlayerNum;
    CWorldTour.STournamentWeek stournamentWeek = this.m_TournamentOfWeek[TrnOfWeek][c];
    SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
    CAssert.Check((int) stournamentWeek.BnkNum != -1, string.Empty);
    // Only doubles (c == 1) use the partner; a doubles player with Partner[0] -1 is checked alone.
    bool HasPartner = c == 1 && (int) playerTour.Partner[0] != -1;
    SPlayerTour partnerTour = HasPartner ? this.GetPlayerTour((int) playerTour.Partner[0]) : null;
    // The player is already entered when not bound to another bank and marked playing here, the
    // partner also not bound elsewhere.
    if (((int) playerTour.TournamentBnk == -1 || (int) playerTour.TournamentBnk == (int) stournamentWeek.BnkNum) && playerTour.Compet[c].Playing && (!HasPartner || (int) partnerTour.TournamentBnk == -1 || (int) partnerTour.TournamentBnk == (int) stournamentWeek.BnkNum))
    {
      // With injuries off, a CPU player's or partner's incapacity is lifted so it can play; humans
      // keep theirs.
      if (this.m_CanInjury == CWorldTour.ECAnInjury.e_CI_Off)
      {
        if (playerTour.Incapacitated && !playerTour.Human)
          playerTour.Incapacitated = false;
        if (HasPartner && partnerTour.Incapacitated && !partnerTour.Human)
          partnerTour.Incapacitated = false;
      }
      // The slot is lost when the recovering days reach the pending training hours rounded up to
      // whole 6-hour days; e.g. 7 hours gives (7+5)/6 = 2 and 12 hours also gives 2.
      if ((int) this.GetNbRecoveringDay((int) playerTour.TourNum, true, true) >= ((int) playerTour.NbTrainingHour + 6 - 1) / 6 || HasPartner && (int) this.GetNbRecoveringDay((int) partnerTour.TourNum, true, true) >= ((int) partnerTour.NbTrainingHour + 6 - 1) / 6)
      {
        if (playerTour.Human && playerTour.Incapacitated || HasPartner && partnerTour.Human && partnerTour.Incapacitated)
          this.WaitForMenu(CWorldTour.EMenu.e_Menu_CantPlayCozInjury, TrnOfWeek, c, PlayerNum, 1f, 0.0f, false);
        return -7;
      }
      return PlayerNum;
    }
    else
    {
      // Reaching here means a player not yet entered, which is only expected in the first round of
      // qualifying.
      CAssert.Check(stournamentWeek.Qualif, string.Empty);
      CAssert.Check((int) stournamentWeek.NbRound == (int) stournamentWeek.Round, string.Empty);
      CWorldTour.STournamentBnk tourBnk = this.GetTourBnk((int) stournamentWeek.BnkNum);
      CWorldTour.SCategory sCategory = this.m_Category[(int) tourBnk.Category];
      CWorldTour.SCompetition sCompetition = playerTour.Compet[c];
      CWorldTour.EBusy playerBusy = this.IsBusyInAnotherTournament(PlayerNum, (int) stournamentWeek.BnkNum, c);
      CWorldTour.EBusy partnerBusy = HasPartner ? this.IsBusyInAnotherTournament((int) playerTour.Partner[0], (int) stournamentWeek.BnkNum, c) : CWorldTour.EBusy.e_Busy_Not;
      if (playerBusy != CWorldTour.EBusy.e_Busy_Not || partnerBusy != CWorldTour.EBusy.e_Busy_Not)
      {
        int currentBnk = (int) playerTour.TournamentBnk != -1 || !HasPartner ? (int) playerTour.TournamentBnk : (int) partnerTour.TournamentBnk;
        CWorldTour.SCategory currentCategory = currentBnk != -1 ? this.m_Category[(int) this.m_TourBnk[currentBnk].Category] : sCategory;
        // A busy player is moved by InsertPlayerInTournament into this bank only when neither is
        // busy in the other competition and the current bank is known. The current bank must also
        // be on the same tour, with this category's rank at most one below it; otherwise the entry
        // is refused.
        if (playerBusy != CWorldTour.EBusy.e_Busy_OtherCompet && partnerBusy != CWorldTour.EBusy.e_Busy_OtherCompet && currentBnk != -1 && ((int) sCategory.Tour == (int) currentCategory.Tour && (sbyte) sCategory.TypeRank >= (sbyte) ((sbyte) currentCategory.TypeRank - 1)))
        {
          if (playerTour.Human || HasPartner && partnerTour.Human)
            this.WaitForMenu(CWorldTour.EMenu.e_Menu_GotWildcard, TrnOfWeek, c, PlayerNum, 0f, 0f, false);
          this.InsertPlayerInTournament(PlayerNum, (int) stournamentWeek.BnkNum, false, true, c, true, false);
          if ((int) sCompetition.TrnInWeek == TrnOfWeek)
          {
            sCompetition.TrnInWeek = (sbyte) -1;
            sCompetition.Playing = false;
          }
        }
        else
        {
          // The menu is told through its fourth argument whether the partner was free of the other
          // competition (1) or not (0).
          float partnerFree = HasPartner && partnerBusy != CWorldTour.EBusy.e_Busy_OtherCompet ? 1f : 0.0f;
          if (playerTour.Human || HasPartner && partnerTour.Human)
            this.WaitForMenu(CWorldTour.EMenu.e_Menu_TooBusyToEnterQualif, TrnOfWeek, c, PlayerNum, partnerFree, 0.0f, false);
          // Entries are only cleared when they still point at this week slot, so an entry moved
          // elsewhere is left alone.
          if ((int) sCompetition.TrnInWeek == TrnOfWeek)
          {
            sCompetition.TrnInWeek = (sbyte) -1;
            sCompetition.Playing = false;
            if (HasPartner)
            {
              partnerTour.Compet[c].TrnInWeek = (sbyte) -1;
              partnerTour.Compet[c].Playing = false;
              // The partner is only released from its bank when it has no singles entry this week
              // either.
              if ((int) partnerTour.Compet[0].TrnInWeek == -1)
                partnerTour.TournamentBnk = -1;
            }
          }
        }
        if (playerTour.Human)
        {
          CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
          // A refused doubles qualifier clears the pending doubles qualifier and, if the pending
          // one was doubles, the main one too. A refused singles qualifier promotes the pending
          // doubles qualifier into the main slot.
          if (c == 1)
          {
            humanExtra.EndOfWeekQualifDouble = (sbyte) -1;
            if ((int) humanExtra.EndOfWeekQualifCompet == 1)
              humanExtra.EndOfWeekQualif = (sbyte) -1;
          }
          else
          {
            humanExtra.EndOfWeekQualif = humanExtra.EndOfWeekQualifDouble;
            humanExtra.EndOfWeekQualifCompet = 1;
            humanExtra.EndOfWeekQualifDouble = (sbyte) -1;
          }
        }
        if (HasPartner && this.IsHuman((int) playerTour.Partner[0]))
        {
          CCoach.SHumanExtra humanExtra = this.GetHumanExtra(partnerTour);
          if (c == 1)
          {
            humanExtra.EndOfWeekQualifDouble = (sbyte) -1;
            if ((int) humanExtra.EndOfWeekQualifCompet == 1)
              humanExtra.EndOfWeekQualif = (sbyte) -1;
          }
          else
          {
            humanExtra.EndOfWeekQualif = humanExtra.EndOfWeekQualifDouble;
            humanExtra.EndOfWeekQualifCompet = 1;
            humanExtra.EndOfWeekQualifDouble = (sbyte) -1;
          }
        }
        // -2 tells PlayRound to give this side a walkover loss.
        PlayerNum = -2;
      }
      else
      {
        CAssert.Check(sCategory.TypeNum != CWorldTour.ECatType.e_Davis, string.Empty);
        // A player bound to another bank or not yet playing is moved here: the career is archived
        // unless this is the human's own pending qualifier, then bank, week slot and playing state
        // are set.
        if ((int) playerTour.TournamentBnk != -1 && (int) playerTour.TournamentBnk != (int) stournamentWeek.BnkNum || !sCompetition.Playing)
        {
          bool archive = true;
          if (playerTour.Human)
          {
            CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
            if ((int) humanExtra.EndOfWeekQualif == TrnOfWeek && (int) humanExtra.EndOfWeekQualifCompet == c || c == 1 && (int) humanExtra.EndOfWeekQualifDouble == TrnOfWeek)
              archive = false;
          }
          if (archive && !sCompetition.CareerArchived)
            this.ArchiveCareer(PlayerNum, true, c);
          playerTour.TournamentBnk = stournamentWeek.BnkNum;
          sCompetition.TrnInWeek = (sbyte) TrnOfWeek;
          sCompetition.Playing = true;
          int seed;
          // The draw seed is used only when non-negative; -3 marks a qualifier and -4 a wildcard,
          // any other negative gives seed -1.
          if ((int) stournamentWeek.Seed[SlotInDraw] >= 0)
          {
            seed = (int) stournamentWeek.Seed[SlotInDraw];
          }
          else
          {
            seed = -1;
          }
          sCompetition.Seed = (sbyte) seed;
          sCompetition.Qualified = (int) stournamentWeek.Seed[SlotInDraw] == -3;
          sCompetition.Wildcard = (int) stournamentWeek.Seed[SlotInDraw] == -4;
        }
        // The partner gets the same bank and week slot and copies the player's seed, qualifier and
        // wildcard flags, so both members of a pair always match.
        if (HasPartner && ((int) partnerTour.TournamentBnk != -1 && (int) partnerTour.TournamentBnk != (int) stournamentWeek.BnkNum || !partnerTour.Compet[1].Playing))
        {
          CWorldTour.SCompetition partnerCompetition = partnerTour.Compet[c];
          bool archive = true;
          if (partnerTour.Human)
          {
            CCoach.SHumanExtra humanExtra = this.GetHumanExtra(partnerTour);
            if ((int) humanExtra.EndOfWeekQualif == TrnOfWeek && (int) humanExtra.EndOfWeekQualifCompet == c || c == 1 && (int) humanExtra.EndOfWeekQualifDouble == TrnOfWeek)
              archive = false;
          }
          if (archive && !partnerCompetition.CareerArchived)
            this.ArchiveCareer((int) playerTour.Partner[0], true, c);
          partnerTour.TournamentBnk = stournamentWeek.BnkNum;
          partnerCompetition.TrnInWeek = (sbyte) TrnOfWeek;
          partnerCompetition.Playing = true;
          partnerCompetition.Seed = sCompetition.Seed;
          partnerCompetition.Qualified = sCompetition.Qualified;
          partnerCompetition.Wildcard = sCompetition.Wildcard;
        }
      }
      return PlayerNum;
    }
  }
}
