/*
 * Copies world-tour state into the shared ini store CToo.m_Ini and reads player choices back from
 * it. ExportToMenu fills one "<Section>_pN" section per player slot, plus "WT_Intern" and "WT_Sav"
 * values. It also records in m_PlayerInMenu which tour player sits in each slot and stores the
 * section prefix in m_pSection. ImportFromMenu depends on both: it walks m_PlayerInMenu, reloads
 * each human slot, applies partner changes in both directions and picks up a new difficulty, so an
 * export must come before the matching import. ExportMatchInfo writes the live score and
 * per-player match values under the m_pSection prefix left by the last import or export.
 */
#nullable disable
using System;
using UnityEngine;

internal partial class CWorldTour
{
  /// <summary>
  /// Adds Coeff, scaled by each player's own m_StressCoeff, to the HUD stress of slot Team. When
  /// m_Mi.Compet is 1 it also raises the slot two places higher, Team + 2. For example, Team 0 also
  /// touches slot 2. No clamping happens here; ExportMatchInfo clamps to 0..100 only when writing.
  /// </summary>
  private void RaiseStress(int Team, float Coeff)
  {
    this.m_Mp[Team].m_HudStress += Coeff * this.m_Mp[Team].m_StressCoeff;
    if (this.m_Mi.Compet != 1)
      return;
    this.m_Mp[Team + 2].m_HudStress += Coeff * this.m_Mp[Team + 2].m_StressCoeff;
  }

  /// <summary>
  /// Writes the score of every set up to and including the current one into the two team sections,
  /// then each player's match state into "&lt;m_pSection&gt;_p1".."_p4". When Presentation is true,
  /// CPU players export a FormOfDay of 0, so their form stays hidden.
  /// </summary>
  internal void ExportMatchInfo(
    CWorldTour.SMatch Match,
    bool Presentation = false)
  {
    string Team0Section = "Match_t1";
    string Team1Section = "Match_t2";
    bool PointByPointOn = CToo.m_Ini.GetBool("WT_Static", "PointByPoint", false);
    // With SwapExportTeam, team 0's scores go to "Match_t2" and team 1's to "Match_t1". The player
    // sections below are swapped in the same way.
    if (this.m_Mi.SwapExportTeam)
      CToo.Swap<string>(ref Team0Section, ref Team1Section);
    // Tie is tested as non-zero. Later it chooses between the live tie-break points and the stored
    // set results.
    CToo.m_Ini.SetValue("WT_Intern", "InTie", (ulong) this.m_Mi.Tie > 0UL);
    CToo.m_Ini.SetValue("WT_Intern", "InSet", (double) this.m_Mi.SetNum);
    // The bound is inclusive, so the set in progress (index SetNum) is written as well. Score
    // needs at least SetNum + 1 rows.
    for (int index = 0; index <= this.m_Mi.SetNum; ++index)
    {
      // (char)(49 + index) produces the digit characters, so index 0 gives "Set1" and index 2
      // gives "Set3". The key actually stored is the text that GetIniText returns for this name.
      string SetName = "Set" + (object) (char) (49 + index);
      string SetTieName = "SetTie" + (object) (char) (49 + index);
      string SetKey = CMenuManagerSys.GetIniText(SetName);
      CToo.m_Ini.SetValue(Team0Section, SetKey, (double) Match.Score[index][0]);
      CToo.m_Ini.SetValue(Team1Section, SetKey, (double) Match.Score[index][1]);
      string SetTieKey = CMenuManagerSys.GetIniText(SetTieName);
      int TieScore = Match.Score[index][2];
      // In the current set, while a tie-break is running, both teams get the live point counts
      // from m_Mi.Score.
      if (index == this.m_Mi.SetNum && (ulong) this.m_Mi.Tie > 0UL)
      {
        CToo.m_Ini.SetValue(Team0Section, SetTieKey, (double) this.m_Mi.Score[0]);
        CToo.m_Ini.SetValue(Team1Section, SetTieKey, (double) this.m_Mi.Score[1]);
      }
      else if (TieScore != -1 && index < this.m_Mi.SetNum)
      {
        CToo.m_Ini.SetValue(Match.Score[index][0] < Match.Score[index][1] ? Team0Section : Team1Section, SetTieKey, (double) TieScore);
        CToo.m_Ini.SetValue(Match.Score[index][0] > Match.Score[index][1] ? Team0Section : Team1Section, SetTieKey, -1.0);
      }
      else
      {
        CToo.m_Ini.SetValue(Team0Section, SetTieKey, -1.0);
        CToo.m_Ini.SetValue(Team1Section, SetTieKey, -1.0);
      }
      // The current game's point score is written only under the "PointByPoint" option, and only
      // on the last pass of the loop.
      if (PointByPointOn && index == this.m_Mi.SetNum)
      {
        CToo.m_Ini.SetValue(Team0Section, "GameScore", (double) this.m_Mi.Score[0]);
        CToo.m_Ini.SetValue(Team1Section, "GameScore", (double) this.m_Mi.Score[1]);
      }
    }
    for (int index = 0; index < this.m_Mi.NbPlayer; ++index)
    {
      // XOR with 1 swaps neighbouring slots when SwapExportTeam is set. Index 0 then goes to
      // "_p2", 1 to "_p1", 2 to "_p4" and 3 to "_p3".
      string PlayerSection = this.m_pSection + "_p" + (object) (char) (49 + (index ^ (this.m_Mi.SwapExportTeam ? 1 : 0)));
      SPlayerTour playerTour = this.GetPlayerTour(this.m_Mp[index].m_Pb.TourNum);
      this.m_Mp[index].m_Pb.Save(PlayerSection, CPlayerBnk.ESaveMode.e_SM_WorldTour);
      CToo.m_Ini.SetValue(PlayerSection, "Style", (double) (byte) this.GetPlayerBnk(this.m_Mp[index].m_Pb.TourNum).Style);
      // Energy is scaled by form of day and expressed as a percentage, with a small bias, and
      // capped at 100. For example, 0.9 × 1.05 × 100 + 0.025 gives 94.525.
      CToo.m_Ini.SetValue(PlayerSection, "Energy", (double) Mathf.Min(100f, (float) ((double) this.m_Mp[index].m_Energy * (double) this.m_Mp[index].m_FormOfDay * 100.0) + 0.025f));
      CToo.m_Ini.SetValue(PlayerSection, "Stress", (double) Mathf.Clamp(this.m_Mp[index].m_HudStress, 0.0f, 100f));
      CToo.m_Ini.SetValue(PlayerSection, "FormOfDay", (double) (!Presentation || playerTour.Human ? Mathf.Round(this.m_Mp[index].m_BaseFormOfDay * 100f) : 0.0f));
      CToo.m_Ini.SetValue(PlayerSection, "Human", playerTour.Human);
      if (playerTour.Human)
      {
        CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
        CToo.m_Ini.SetValue(PlayerSection, "MatchTactic", (double) (byte) humanExtra.MatchTactic);
        CToo.m_Ini.SetValue(PlayerSection, "EnergyMode", (double) humanExtra.EnergyMode);
        CToo.m_Ini.SetValue(PlayerSection, "XpBoostBonus", (double) this.m_Mp[index].m_XpBoostBonus);
        // MalusTactic is the efficiency loss as a percentage. It is first rounded to tenths of a
        // percent, then cut to whole percent by integer division. For example, efficiency 0.876
        // gives (int)(124 + 0.5) = 124, and 124 / 10 = 12.
        CToo.m_Ini.SetValue(PlayerSection, "MalusTactic", (double) ((int) ((1.0 - (double) this.m_Mp[index].m_PlayerStyleEfficiency) * 1000.0 + 0.5) / 10));
      }
    }
  }

  /// <summary>
  /// Reads back what the menu changed for each human slot listed in m_PlayerInMenu, then applies
  /// the chosen difficulty. Init is passed on to the player load. When Init is true, junior
  /// training, tournament withdrawals and the release of an old partner are skipped.
  /// </summary>
  internal void ImportFromMenu(bool Init = false, string Section = "WorldTour")
  {
    // m_PartnerRemoved is indexed by HumanNum. A human whose partner is taken over by another
    // human is marked here. Their own "Partner" value is then ignored when their slot is
    // processed, as long as that comes later in this call.
    CArray.Clear<bool>(this.m_PartnerRemoved);
    this.m_pSection = Section;
    this.m_HumanDoQualif = CToo.m_Ini.GetBool("WT_Sav", "NbSet_qn", true);
    for (int index1 = 0; index1 < this.m_NbPlayerHuman; ++index1)
    {
      int PlayerNum = this.m_PlayerInMenu[index1];
      if (PlayerNum != -1)
      {
        SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
        if (!playerTour.Human)
        {
          // A non-human in a human slot is accepted only when a CPU match is being viewed and
          // shown, or when there is more than one human.
          CAssert.Check((CToo.m_Ini.GetBool("CpuMatch", "View", false) ? (CToo.m_Ini.GetBool("WT_Intern", "ShowMatch", false) ? 1 : 0) : 0) != 0 || this.m_NbPlayerHuman > 1);
        }
        else
        {
          CAssert.Check(PlayerNum == this.GetHumanTour((int) playerTour.HumanNum).TourNum);
          CPlayerBnk playerBnk = this.GetPlayerBnk(PlayerNum);
          CCoach.SHumanExtra Me = this.GetHumanExtra(playerTour);
          string pSectionName = Section + "_p" + (object) (char) (49 + index1);
          // The name is kept before Load so that short names are rebuilt only when the loaded name
          // differs.
          string oldName = playerBnk.Name;
          CTooIni.CSection section = CToo.m_Ini.FindSection(pSectionName, true, false);
          playerBnk.Load(pSectionName, Init);
          playerBnk.LoadOutfitConfig(pSectionName, false);
          Me.InfoTe.Load(pSectionName);
          CAssert.Check(playerBnk.Name[0] != '\0' || index1 >= this.m_NbPlayerHuman);
          if (!(playerBnk.Name == oldName))
            playerBnk.SetShortNames(true);
          Me.DoQualif = (EDoQualies) (byte) section.GetInt("DoQualif", 1, true);
          // The section holds the surface in coach-court form. It is turned back into a ground
          // value before being compared with the stored one. A change also updates the playing
          // surface and, if the player is in the coach center, that center's training court.
          int ChosenSurface = CCoach.CoachCourtToGround(section.GetInt("TrainingSurface", (int) playerTour.TrainingSurface, true));
          if ((int) playerTour.TrainingSurface != ChosenSurface)
          {
            playerTour.TrainingSurface = (short) ChosenSurface;
            this.SetPlayingSurface(playerTour, this.GetBonusGround((int) playerTour.TrainingSurface, (float[]) null));
            if (playerTour.InCoachCenter)
              Me.TrainingCourtAtCoachCenter = ChosenSurface;
          }
          // Junior settings are read only when Init is false. Slots set to school are left
          // unchanged.
          if (playerBnk.Junior && !Init)
          {
            Me.TopSpinGoal = section.GetFloat("JuniorTopspin", 5f, true);
            Me.NbRestDayPerWeek = section.GetInt("JuniorRestDay", 3, true);
            for (int index2 = 0; index2 < 4; ++index2)
            {
              EJuniorActivity Activity = (EJuniorActivity) section.GetInt(CWorldTour.m_TrainingSlot[index2], 0, true);
              if (Activity != EJuniorActivity.e_JA_School)
              {
                CCoach.SHumanExtra.SJuniorTrainingSession juniorTrainingSession = Me.TrainingSession[index2];
                juniorTrainingSession.Activity = Activity;
                juniorTrainingSession.TrainingGoal = (EJuniorTrainingGoal) section.GetInt(CWorldTour.m_TrainingSlotGoal[index2], 0, true);
                juniorTrainingSession.SkillGoal = (EJuniorSkillGoal) section.GetInt(CWorldTour.m_TrainingSlotSkillGoal[index2], 0, true);
              }
            }
          }
          // A forfeit that is already set is never overwritten from the menu. The menu value is
          // read only when the current one is 0.
          if ((int) Me.Forfeit == 0)
            Me.Forfeit = (EForfait) section.GetInt("Forfeit", 0, true);
          Me.AutoRebook = section.GetBool("AutoRebook");
          Me.TournamentFilterLow = section.GetInt("TrnFilterLow", playerBnk.IsJunior() ? 8 : 8, true);
          Me.TournamentFilterHigh = section.GetInt("TrnFilterHigh", 0, true);
          int TourNum2 = -1;
          int NewPartner = section.GetInt("Partner", -1, true);
          // If an earlier slot took this human's partner, the menu's stale partner choice is
          // dropped and treated as "no partner".
          if (this.m_PartnerRemoved[index1])
            NewPartner = -1;
          int partner = (int) playerTour.Partner[1];
          // A partner change has to stay symmetric. The old partner's link back is cleared, and
          // the new partner is detached from their own partner and linked to this player. Then
          // this player's Partner[1] is set last.
          if (NewPartner != partner)
          {
            Me.PartnerChanged = true;
            // The old partner must point back at this player, which the assert checks. If that
            // partner is human, their planned doubles tournaments are removed and they are flagged
            // in m_PartnerRemoved.
            if (playerTour.Partner[1] != (short) -1 && !Init)
            {
              if (this.IsHuman((int) playerTour.Partner[1]))
              {
                this.RemovePlannedDoubleTournament((int) playerTour.Partner[1], -1);
                this.m_PartnerRemoved[(int) this.GetPlayerTour((int) playerTour.Partner[1]).HumanNum] = true;
              }
              SPlayerTour OldPartnerTour = this.GetPlayerTour((int) playerTour.Partner[1]);
              CAssert.Check((int) OldPartnerTour.Partner[1] == (int) playerBnk.TourNum);
              OldPartnerTour.Partner[1] = (short) -1;
            }
            if (NewPartner != -1)
            {
              SPlayerTour NewPartnerTour = this.GetPlayerTour(NewPartner);
              // Outside Init, the new partner is withdrawn from their competition-1 tournament.
              // The loop over the 45 tournament slots only adds a competition-0 withdrawal when a
              // slot's BnkNum equals TourNum2.
              if (!Init)
              {
                for (int index3 = 0; index3 < 45; ++index3)
                {
                  if (this.m_TournamentOfNextWeek[index3][1].BnkNum == TourNum2)
                  {
                    this.RemovePlayerFromTournament(NewPartner, CWorldTour.ECatType.e_None, 0, -1, true, TourNum2);
                    break;
                  }
                }
                this.RemovePlayerFromTournament(NewPartner, CWorldTour.ECatType.e_None, 1, -1, true);
              }
              // The new partner's previous partner loses their link, and is flagged if human. This
              // happens before the new link is written, so no player is left paired with two
              // others.
              if (NewPartnerTour.Partner[1] != (short) -1)
              {
                if (this.IsHuman((int) NewPartnerTour.Partner[1]))
                  this.m_PartnerRemoved[(int) this.GetPlayerTour((int) NewPartnerTour.Partner[1]).HumanNum] = true;
                this.GetPlayerTour((int) NewPartnerTour.Partner[1]).Partner[1] = (short) -1;
                NewPartnerTour.Partner[1] = (short) -1;
              }
              NewPartnerTour.Partner[1] = (short) playerBnk.TourNum;
              // A human new partner has planned doubles tournaments removed, passing this player's
              // tour number, and is marked PartnerChanged, so both humans see the change.
              if (this.IsHuman(NewPartner))
              {
                this.RemovePlannedDoubleTournament(NewPartner, (int) playerBnk.TourNum);
                this.GetHumanExtra(NewPartnerTour).PartnerChanged = true;
              }
            }
            playerTour.Partner[1] = (short) NewPartner;
          }
        }
      }
    }
    int OldDifficulty = this.m_Global.Difficulty;
    // Difficulty is clamped to 0..5, with 3 as the default. The counter rises on every import that
    // finds a value different from the start difficulty, even if it has not changed since the last
    // call.
    this.m_Global.Difficulty = Mathf.Clamp(CToo.m_Ini.GetInt("WT_Sav", "Diff", 3, true), 0, 5);
    if (this.m_Global.Difficulty != this.m_Global.StartDifficulty)
      ++this.m_Global.DifficultyChangeCounter;
    // The global difficulty level, and the call that lowers human 0's potential, run only when the
    // value actually changed during this call.
    if (this.m_Global.Difficulty == OldDifficulty)
      return;
    CGameSys.m_DifficultyLevel = this.m_Global.Difficulty;
    this.GetHumanBnk(0).LowerPotentialFromAge(false);
  }

  /// <summary>
  /// Writes the state of each menu slot into "&lt;Section&gt;_pN", plus global warnings and the
  /// shown date. With ExportHuman, the slots are all humans and m_PlayerInMenu is rebuilt from
  /// them. Otherwise the 4 slots already in m_PlayerInMenu are used, as for a match line-up.
  /// PlayedCompet, when not -1, selects the competition whose rank is exported.
  /// </summary>
  internal void ExportToMenu(string Section = "WorldTour", bool ExportHuman = true, int PlayedCompet = -1)
  {
    if (!this.IsInitialized())
      CGameTe.GetCurrent().InitWorldTour();
    bool AnyFreeHour = false;
    bool AnyPlaying = false;
    bool Human3dMatch = false;
    int WarningHours = 0;
    string warningName = string.Empty;
    CCoach.SHumanExtra FirstHumanExtra = this.GetHumanExtra(this.GetHumanTour(0));
    // The first human's fatigue flag is forced on before export. It is written as "Tiredness" for
    // every slot.
    FirstHumanExtra.InfoTe.Fatiguable = true;
    this.m_pSection = Section;
    int NbPlayerInMenu = ExportHuman ? this.m_NbPlayerHuman : 4;
    if (ExportHuman)
      CArray.Fill<int>(this.m_PlayerInMenu, -1);
    else
      Human3dMatch = CToo.m_Ini.GetBool("Menu", "Human3dMatch", false);
    CToo.m_Ini.SetValue(this.m_pSection, "WhiteOutfit", 0.0);
    // The match counts as CPU against CPU only if no slot holds a human. This decides which
    // difficulty source CPU players use below.
    bool CpuVsCpuMatch = true;
    for (int index = 0; index < NbPlayerInMenu; ++index)
    {
      if (ExportHuman)
        this.m_PlayerInMenu[index] = this.GetHuman(index);
      if (this.m_PlayerInMenu[index] != -1 && this.GetPlayerTour(this.m_PlayerInMenu[index]).Human)
        CpuVsCpuMatch = false;
    }
    CToo.m_Ini.SetValue("WT_Intern", "CpuVsCpuMatch", CpuVsCpuMatch);
    for (int index = 0; index < NbPlayerInMenu; ++index)
    {
      if (this.m_PlayerInMenu[index] != -1)
      {
        SPlayerTour PlayerTour = this.GetPlayerTour(this.m_PlayerInMenu[index]);
        CPlayerBnk playerBnk = this.GetPlayerBnk(this.m_PlayerInMenu[index]);
        string PlayerSection = Section + "_p" + (object) (char) (49 + index);
        CTooIni.CSection section = CToo.m_Ini.FindSection(PlayerSection, true, true);
        section.SetValue("Human", PlayerTour.Human, CToo.m_Ini);
        section.SetValue("Junior", playerBnk.Junior, CToo.m_Ini);
        section.SetValue("JuniorTraining", playerBnk.IsJuniorTraining(), CToo.m_Ini);
        playerBnk.SaveOutfitConfig(PlayerSection, true);
        if (!PlayerTour.Human)
        {
          // CPU players take their level from "CpuMatch" when no human is involved, or in a
          // non-human export without a human 3D match. Otherwise they take it from the saved
          // "WT_Sav" match difficulty.
          if (CpuVsCpuMatch || !ExportHuman && !Human3dMatch)
          {
            section.SetValue("Level", (double) CToo.m_Ini.GetInt("CpuMatch", "Diff", 2, true), CToo.m_Ini);
            section.SetValue("SubLevel", (double) CToo.m_Ini.GetFloat("CpuMatch", "SubDiff", 10f), CToo.m_Ini);
          }
          else
          {
            float SubLevel = CToo.m_Ini.GetFloat("WT_Sav", "SubDiffMatch", 10f);
            // A saved sub-level of 0 is treated as unset. Both saved values are reset, to level 2
            // and sub-level 10, and written back to "WT_Sav".
            if ((double) SubLevel == 0.0)
            {
              SubLevel = 10f;
              CToo.m_Ini.SetValue("WT_Sav", "DiffMatch", 2UL);
              CToo.m_Ini.SetValue("WT_Sav", "SubDiffMatch", (double) SubLevel);
            }
            section.SetValue("Level", (double) CToo.m_Ini.GetInt("WT_Sav", "DiffMatch", 2, true), CToo.m_Ini);
            section.SetValue("SubLevel", (double) SubLevel, CToo.m_Ini);
          }
          // Preview is the first human's level minus one. For example, level 3 gives 2.
          section.SetValue("Preview", (double) (FirstHumanExtra.InfoTe.Level - (sbyte) 1), CToo.m_Ini);
          section.SetValue("AutoPos", (double) (int) FirstHumanExtra.InfoTe.AutoPos, CToo.m_Ini);
          section.SetValue("Tiredness", FirstHumanExtra.InfoTe.Fatiguable, CToo.m_Ini);
          // Scales below about 1.001, which covers float noise just above 1, are written as
          // exactly 1.0 for both ball difficulty and precision.
          if ((double) FirstHumanExtra.InfoTe.BallDifficultyScale >= 1.0010000467300415)
          {
            section.SetValue("BallDiffScale", (double) FirstHumanExtra.InfoTe.BallDifficultyScale, CToo.m_Ini);
            section.SetValue("PrecisionScale", (double) FirstHumanExtra.InfoTe.PrecisionScale, CToo.m_Ini);
          }
          else
          {
            section.SetValue("BallDiffScale", 1.0, CToo.m_Ini);
            section.SetValue("PrecisionScale", 1.0, CToo.m_Ini);
          }
        }
        playerBnk.Save(section, CPlayerBnk.ESaveMode.e_SM_WorldTour, PlayedCompet == 1);
        // The stored rank position is zero-based, so 1 is added. Position 0 is exported as rank 1.
        if (PlayedCompet != -1)
          section.SetValue("Rank", (double) ((int) PlayerTour.Compet[PlayedCompet].Rank[(int) (sbyte) playerBnk.GetCurrentTour()][0].Pos + 1), CToo.m_Ini);
        if (PlayerTour.Human)
        {
          CCoach.SHumanExtra PlayerExtra = this.GetHumanExtra(PlayerTour);
          // In a match export without a human 3D match, the human is switched to AI control with
          // the CPU-match level. This changes the human's stored InfoTe as well as the exported
          // values.
          if (!ExportHuman && !Human3dMatch)
          {
            PlayerExtra.InfoTe.Soul = ESoul.e_AI;
            PlayerExtra.InfoTe.Level = (sbyte) CToo.m_Ini.GetInt("CpuMatch", "Diff", 2, true);
            PlayerExtra.InfoTe.SetLevelFraction(CToo.m_Ini.GetInt("CpuMatch", "SubDiff", 10, true));
          }
          PlayerExtra.InfoTe.Save(PlayerSection, EStrikeStatType.e_Total, false);
          section.SetValue("Tiredness", FirstHumanExtra.InfoTe.Fatiguable, CToo.m_Ini);
          section.SetValue("Partner", (double) PlayerTour.Partner[1], CToo.m_Ini);
          section.SetValue("TrainingHour", (double) PlayerTour.NbTrainingHour, CToo.m_Ini);
          section.SetValue("Skill_Level", (double) this.m_Global.Difficulty, CToo.m_Ini);
          section.SetValue("DoQualif", (double) (byte) PlayerExtra.DoQualif, CToo.m_Ini);
          section.SetValue("Cash", (double) PlayerExtra.Cash, CToo.m_Ini);
          section.SetValue("CashF", CToo.FormatNumber(PlayerExtra.Cash, (string) null), CToo.m_Ini);
          section.SetValue("Motivation", (double) this.GetLocalMotivation((int) playerBnk.TourNum), CToo.m_Ini);
          section.SetValue("MatchTactic", (double) (byte) PlayerExtra.MatchTactic, CToo.m_Ini);
          section.SetValue("EnergyMode", (double) PlayerExtra.EnergyMode, CToo.m_Ini);
          // InjuryNum is written as -1 when the player is not injured, so the number is ignored.
          section.SetValue("InjuryNum", !PlayerExtra.IsInjured() ? -1.0 : (double) PlayerExtra.InjuryNum, CToo.m_Ini);
          section.SetValue("InjuryGravity", (double) (int) PlayerExtra.InjuryGravity, CToo.m_Ini);
          section.SetValue("InjuryNbDay", (double) Mathf.Ceil(PlayerExtra.InjuryLevel / 1f), CToo.m_Ini);
          section.SetValue("InjuryNbDay1st", (double) Mathf.Ceil(PlayerExtra.InjuryLevelStart / 1f), CToo.m_Ini);
          if (PlayerExtra.IsInjured())
          {
            section.SetValue("TrainEfficiency", (double) Mathf.Floor((float) (100.0 * (double) PlayerExtra.GetInjuryTrainScaling())), CToo.m_Ini);
            int nbRecoveringDay = this.GetNbRecoveringDay(PlayerTour.TourNum, false, false);
            section.SetValue("NbRecoveringDay", (double) ((double) nbRecoveringDay > 0.0 ? nbRecoveringDay : 0), CToo.m_Ini);
          }
          else
          {
            section.SetValue("TrainEfficiency", 100.0, CToo.m_Ini);
            section.SetValue("NbRecoveringDay", 0.0, CToo.m_Ini);
          }
          string DavisCupCountry = this.GetDavisCupCountryFromLocation(PlayerExtra.AtTournament);
          // A Davis Cup country takes priority over everything else. Next comes the tournament the
          // player is at, and last the coach center's text.
          section.SetValue("CurrentLocation", DavisCupCountry ?? (PlayerExtra.AtTournament != (sbyte) -1 ? this.m_TourBnk[(int) PlayerExtra.AtTournament].Name : this.m_pCoachCenter.GetText(false)), CToo.m_Ini);
          section.SetValue("InCoachCenter", PlayerTour.InCoachCenter, CToo.m_Ini);
          int nextPlannedTournament = this.GetNextPlannedTournament(PlayerTour, false, true);
          section.SetValue("NextPlannedTournamentName", DavisCupCountry ?? (nextPlannedTournament != -1 ? this.m_TourBnk[nextPlannedTournament].Name : "-1"), CToo.m_Ini);
          CTooIni.CSection section1 = section;
          string PlannedWeekKey = "NextPlannedTournamentWeek";
          // For a Davis Cup location, the current week is used as the planned week. Otherwise the
          // week of the next planned tournament is used, or -1 if there is none.
          int PlannedWeek = DavisCupCountry != null ? (int) this.m_Global.Week : (nextPlannedTournament != -1 ? (int) this.m_TourBnk[nextPlannedTournament].Week : -1);
          double PlannedWeekValue = (double) PlannedWeek;
          section1.SetValue(PlannedWeekKey, PlannedWeekValue, CToo.m_Ini);
          // The current tournament is preferred over the next planned one. -1 means neither
          // exists.
          int NextOrCurrentTrn = PlayerExtra.AtTournament != (sbyte) -1 ? (int) PlayerExtra.AtTournament : nextPlannedTournament;
          section.SetValue("NextOrCurrentTournamentName", DavisCupCountry ?? (NextOrCurrentTrn != -1 ? this.m_TourBnk[NextOrCurrentTrn].Name : "-1"), CToo.m_Ini);
          // The location type follows the same priority: Davis Cup, then current tournament, then
          // a planned tournament (track), then the coach center.
          CWorldTour.ELocationType LocationType = DavisCupCountry != null ? CWorldTour.ELocationType.e_LT_DavisCup : (PlayerExtra.AtTournament != (sbyte) -1 ? CWorldTour.ELocationType.e_LT_Tournament : (nextPlannedTournament != -1 ? CWorldTour.ELocationType.e_LT_Track : CWorldTour.ELocationType.e_LT_CoachCenter));
          section.SetValue("CurrentLocationType", (double) (int) LocationType, CToo.m_Ini);
          section.SetValue("TrainingSurface", (double) (int) CCoach.GroundToCoachCourt(PlayerTour.TrainingSurface), CToo.m_Ini);
          // Surface speed is derived linearly from the surface values. For example, a
          // PlayingSurface of 37 with an alternate value of 2 gives 2 × 2 / 4 − 1 = 0.
          float SurfaceSpeed = (float) ((double) (PlayerTour.PlayingSurface - 37 + PlayerTour.PlayingSurfaceAlt) * 2.0 / 4.0 - 1.0);
          section.SetValue("TrainingSurfaceSpeed", (double) SurfaceSpeed, CToo.m_Ini);
          section.SetValue("NbWeekContract", (double) PlayerExtra.ContractWeek, CToo.m_Ini);
          section.SetValue("PercentForCoach", (double) PlayerExtra.PercentForCoach, CToo.m_Ini);
          section.SetValue("GoalRank", (double) PlayerExtra.GoalRank, CToo.m_Ini);
          section.SetValue("GoalType", (double) PlayerTour.CoachGoal, CToo.m_Ini);
          section.SetValue("DropRank", (double) PlayerExtra.DropRank, CToo.m_Ini);
          section.SetValue("GoalCompet", (double) PlayerExtra.GoalCompet, CToo.m_Ini);
          section.SetValue("GoalDone", PlayerExtra.GoalDone, CToo.m_Ini);
          section.SetValue("NbWeekUnderDropRank", (double) PlayerExtra.NbWeekUnderDropRank, CToo.m_Ini);
          // Weeks left are the configured maximum (6 by default) minus the weeks already spent
          // under the drop rank. This can go negative.
          section.SetValue("LeftWeekUnderDropRank", (double) (CToo.m_Ini.GetInt("Coach", "MaxDropWeek", 6, true) - (int) PlayerExtra.NbWeekUnderDropRank), CToo.m_Ini);
          CTooIni.CSection section2 = section;
          string GoalRankKey = "CurrentGoalRank";
          CWorldTour.SCompetition[] compet = PlayerTour.Compet;
          // Goal competition 2 has no row of its own, so its current rank is read from competition
          // 0.
          int GoalCompet = PlayerExtra.GoalCompet != (byte) 2 ? (int) PlayerExtra.GoalCompet : 0;
          double CurrentGoalRank = (double) compet[GoalCompet].Rank[(int) (sbyte) PlayerExtra.GoalTour][0].Index;
          section2.SetValue(GoalRankKey, CurrentGoalRank, CToo.m_Ini);
          section.SetValue("GoalTour", (double) (sbyte) PlayerExtra.GoalTour, CToo.m_Ini);
          // The warning is raised when reputation has fallen below its level at recruitment, or
          // when cash is negative.
          section.SetValue("CancelContractWarning", this.GetTotalReputation(PlayerTour) < PlayerExtra.ReputationWhenRecruited || PlayerExtra.Cash < 0, CToo.m_Ini);
          // Forfeit is written only when it is 0. Any other stored value leaves the section's
          // existing entry unchanged.
          if ((int) PlayerExtra.Forfeit == 0)
            section.SetValue("Forfeit", (double) (int) PlayerExtra.Forfeit, CToo.m_Ini);
          section.SetValue("AutoRebook", PlayerExtra.AutoRebook, CToo.m_Ini);
          section.SetValue("TrnFilterLow", (double) PlayerExtra.TournamentFilterLow, CToo.m_Ini);
          section.SetValue("TrnFilterHigh", (double) PlayerExtra.TournamentFilterHigh, CToo.m_Ini);
          // Partner lock-out is computed per slot. The flag passed in is true only on day 8 or
          // later of a week not yet made.
          this.CheckIfCanChangePartner(PlayerTour, PlayerSection, this.m_Global.DayOfWeek >= 8 && !this.m_Global.WeekMade);
          this.CalculateTournamentLimit(playerBnk, PlayerExtra, PlayerSection);
          this.SetScheduleIni(PlayerTour, section);
          if (playerBnk.Junior)
          {
            section.SetValue("JuniorTopspin", (double) PlayerExtra.TopSpinGoal, CToo.m_Ini);
            section.SetValue("JuniorRestDay", (double) PlayerExtra.NbRestDayPerWeek, CToo.m_Ini);
            for (int index2 = 0; index2 < 4; ++index2)
            {
              CCoach.SHumanExtra.SJuniorTrainingSession juniorTrainingSession = PlayerExtra.TrainingSession[index2];
              // Slots reported as school sessions are exported as school, whatever activity is
              // stored in them.
              EJuniorActivity Activity = !this.IsSchoolSession(index2, 0) ? juniorTrainingSession.Activity : EJuniorActivity.e_JA_School;
              section.SetValue(CWorldTour.m_TrainingSlot[index2], (double) (int) Activity, CToo.m_Ini);
              section.SetValue(CWorldTour.m_TrainingSlotGoal[index2], (double) (int) juniorTrainingSession.TrainingGoal, CToo.m_Ini);
              section.SetValue(CWorldTour.m_TrainingSlotSkillGoal[index2], (double) (int) juniorTrainingSession.SkillGoal, CToo.m_Ini);
            }
          }
          else
            section.SetValue("MaxTournamentPerYear", 0.0, CToo.m_Ini);
        }
        // Competition mask, training-hour warnings and the check for playing this week apply only
        // to the human slots at the front of the list.
        if (index < this.m_NbPlayerHuman)
        {
          int CompetMask = 0;
          // Bit 0 is set when competition 0 is being played and bit 1 when competition 1 is. For
          // example, playing both gives 3.
          for (int index3 = 0; index3 < 2; ++index3)
          {
            if (PlayerTour.Compet[index3].Playing)
              CompetMask |= 1 << index3;
          }
          section.SetValue("Compet", (double) CompetMask, CToo.m_Ini);
          bool stillHaveFreeHour = false;
          AnyPlaying |= this.IsPlayingThisWeek(PlayerTour, ref stillHaveFreeHour);
          if (stillHaveFreeHour)
          {
            AnyFreeHour = true;
            // Among humans with free hours, the one with the most training hours is kept for the
            // global warning. The first one found is kept on ties.
            if (warningName.Length == 0 || PlayerTour.NbTrainingHour > WarningHours)
            {
              WarningHours = (int) PlayerTour.NbTrainingHour;
              warningName = playerBnk.Name;
            }
          }
          if (ExportHuman)
          {
            // Every other human in the menu, excluding this slot's own player, is checked the same
            // way, so each human's section can warn about their partners in the game.
            bool OthersPlaying = false;
            int OthersWarningHours = 0;
            string OthersWarningName = string.Empty;
            for (int index4 = 0; index4 < this.m_NbPlayerHuman; ++index4)
            {
              if (this.m_PlayerInMenu[index4] != -1 && this.m_PlayerInMenu[index4] != (int) PlayerTour.TourNum)
              {
                bool OtherFreeHour = false;
                SPlayerTour OtherTour = this.GetPlayerTour(this.m_PlayerInMenu[index4]);
                OthersPlaying |= this.IsPlayingThisWeek(OtherTour, ref OtherFreeHour);
                if (OtherFreeHour && (OthersWarningName.Length == 0 || (int) OtherTour.NbTrainingHour > OthersWarningHours))
                {
                  OthersWarningHours = (int) OtherTour.NbTrainingHour;
                  OthersWarningName = this.GetPlayerBnk(OtherTour.TourNum).Name;
                }
              }
            }
            // The per-slot warning shows only when another human has free hours and none of the
            // others is still playing this week.
            section.SetValue("WarningTrainHourOthers", OthersWarningName.Length > 0 && !OthersPlaying, CToo.m_Ini);
            section.SetValue("WarningTrainHourName", OthersWarningName, CToo.m_Ini);
            section.SetValue("WarningTrainHourNb", (double) OthersWarningHours, CToo.m_Ini);
          }
        }
      }
    }
    CToo.m_Ini.SetValue("WT_Intern", "PlayingThisWeek", AnyPlaying);
    // The global warning is suppressed when any human is still playing, or in dev mode.
    CToo.m_Ini.SetValue("WT_Intern", "WarningTrainHour", AnyFreeHour && !AnyPlaying && !CGameSys.m_pDevMode.GetBool());
    CToo.m_Ini.SetValue("WT_Intern", "WarningTrainHourName", warningName);
    CToo.m_Ini.SetValue("WT_Intern", "WarningTrainHourNb", (double) WarningHours);
    CToo.m_Ini.SetValue("WT_Sav", "Diff", (double) this.m_Global.Difficulty);
    this.m_HumanDoQualif = CToo.m_Ini.GetBool("WT_Sav", "NbSet_qn", true);
    int DayOfWeek = this.m_Global.DayOfWeek;
    // Day 8 is shown as day 1.
    if (DayOfWeek == 8)
      DayOfWeek = 1;
    int month;
    int day_of_month;
    int year = this.GetMonthAndDay((int) this.m_Global.StartYear + (int) this.m_Global.YearIndex, (int) this.m_Global.Week, DayOfWeek, out month, out day_of_month);
    // When the computed calendar year is past the real year, the shown week becomes 0.
    int ShownWeek = year > (int) this.m_Global.RealYear ? 0 : (int) this.m_Global.RealWeek;
    CToo.m_Ini.SetValue("WT_Intern", "YearShow", (double) year);
    CToo.m_Ini.SetValue("WT_Intern", "WeekShow", (double) ShownWeek);
    CToo.m_Ini.SetValue("WT_Intern", "MonthShow", (double) month);
    CToo.m_Ini.SetValue("WT_Intern", "MonthDayShow", (double) day_of_month);
    CToo.m_Ini.SetValue("WT_Intern", "DayOfWeek", (double) DayOfWeek);
  }

  /// <summary>
  /// Returns true when the player is still playing this week and either a round loop is active or
  /// the day is before 7. Otherwise it can only set StillHaveFreeHour, never clear it, so a caller
  /// collecting over several players must start with false. Remaining training hours do not count
  /// for players in junior training.
  /// </summary>
  internal bool IsPlayingThisWeek(SPlayerTour p, ref bool StillHaveFreeHour)
  {
    if (this.StillPlayingThisWeek(p) && (this.m_DoRound.InLoop != 0 || this.m_Global.DayOfWeek < (sbyte) 7))
      return true;
    if ((ulong) p.NbTrainingHour > 0UL && !this.GetPlayerBnk(p.TourNum).IsJuniorTraining())
      StillHaveFreeHour = true;
    return false;
  }

  internal void ExportDynamicValue()
  {
    CToo.m_Ini.SetValue("WT_Intern", "NbPlayer", (double) this.m_NbPlayerHuman);
    CToo.m_Ini.SetValue("WT_Intern", "NbPlayersActive", (double) this.m_NbPlayerActive);
    CToo.m_Ini.SetValue("WT_Intern", "NbActiveJunior", (double) this.m_NbActiveJunior);
    CToo.m_Ini.SetValue("WT_Intern", "NbPlayersTotal", (double) this.m_NbPlayerTotal);
    CToo.m_Ini.SetValue("WT_Intern", "GameMode", (double) (byte) this.m_GameMode);
    CToo.m_Ini.SetValue("WT_Intern", "YearStart", (double) (int) this.m_Global.StartYear);
    CToo.m_Ini.SetValue("WT_Intern", "Week", (ulong) this.m_Global.RealWeek);
    CToo.m_Ini.SetValue("WT_Intern", "Year", (double) this.m_Global.YearIndex);
    CToo.m_Ini.SetValue("WT_Intern", "YearDate", (ulong) (int) this.m_Global.RealYear);
    // FirstWeek is 52 minus the current week in the first year (index 0), and 0 in every later
    // year. For example, week 40 gives 12.
    CToo.m_Ini.SetValue("WT_Intern", "FirstWeek", (double) ((int) this.m_Global.YearIndex != 0 ? 0 : 52 - (int) this.m_Global.Week));
  }

  /// <summary>
  /// Works out how many junior tournaments remain for this year (offset 0) and next year (offset
  /// 1), and stores the results in Extra. Only this year's values are written to the ini section.
  /// When no name is given, the section is built from HumanNum + 1, so human 0 gives
  /// "WorldTour_p1".
  /// </summary>
  internal void CalculateTournamentLimit(
    CPlayerBnk pb,
    CCoach.SHumanExtra Extra,
    string pSectionName = null)
  {
    SPlayerTour playerTour = this.GetPlayerTour(pb.TourNum);
    if (pSectionName == null)
      pSectionName = string.Format("WorldTour_p{0:D}", (object) ((int) playerTour.HumanNum + 1));
    for (int YearOffset = 0; YearOffset < 2; ++YearOffset)
    {
      // A non-junior, or a junior who is 18 or older in that year, has no limit and gets 0. For
      // example, a 17-year-old junior is limited this year but not next year.
      if (!pb.Junior || (int) pb.GetCurrentAge() + YearOffset >= 18)
      {
        Extra.MaxTournamentThisYear[YearOffset] = (sbyte) 0;
        CToo.m_Ini.SetValue(pSectionName, "MaxTournamentThisYear", (double) Extra.MaxTournamentThisYear[YearOffset]);
      }
      else
      {
        Extra.MaxTournamentThisYear[YearOffset] = (sbyte) this.GetMaxJuniorTournamentPerYear(pb);
        Extra.NbTournamentLeftThisYear[YearOffset] = (sbyte) (int) Extra.MaxTournamentThisYear[YearOffset];
        if (YearOffset == 0)
        {
          // This year's allowance is first reduced by every planned tournament from the current
          // week through week 52. Planning must therefore hold at least 53 entries.
          for (int week = (int) this.m_Global.Week; week <= 52; ++week)
          {
            if (Extra.Planning[week].Tournament != (sbyte) -1)
              --Extra.NbTournamentLeftThisYear[YearOffset];
          }
          // Past weeks are then taken from career history, counting at most one tournament per
          // week because of the break. A career entry counts unless it has flag 1 with LostRound 0
          // or below.
          for (int w = 0; w < (int) this.m_Global.Week; ++w)
          {
            for (int c = 0; c < 2; ++c)
            {
              int CareerWeek = w;
              // For an archived competition, the career index is shifted by one week. Shifted
              // indexes of 52 and above are skipped.
              if (playerTour.Compet[c].CareerArchived)
                ++CareerWeek;
              if (CareerWeek < 52)
              {
                SCareer career = pb.Career[c][CareerWeek];
                if (career.TournamentBnk != -1 && (!career.Is((SCareer.EFlag) (byte) 1) || (int) career.LostRound > 0))
                {
                  --Extra.NbTournamentLeftThisYear[YearOffset];
                  break;
                }
              }
            }
          }
        }
        else
        {
          // Next year's allowance is reduced by planned entries in weeks 0 up to the current week.
          for (int w = 0; (long) w < (long) this.m_Global.Week; ++w)
          {
            if (Extra.Planning[w].Tournament != (sbyte) -1)
              --Extra.NbTournamentLeftThisYear[YearOffset];
          }
        }
        if (YearOffset == 0)
        {
          CToo.m_Ini.SetValue(pSectionName, "MaxTournamentThisYear", (double) Extra.MaxTournamentThisYear[YearOffset]);
          // The remaining count is floored at 0 for display. The stored value in Extra can stay
          // negative.
          CToo.m_Ini.SetValue(pSectionName, "NbTournamentLeftThisYear", (double) Mathf.Max(0, (int) Extra.NbTournamentLeftThisYear[YearOffset]));
        }
      }
    }
  }

  /// <summary>
  /// Writes the player's PartnerChanged flag into pSection. The value is replaced with 2 when the
  /// competition-1 schedule should lock the partner choice. Each check below can only raise the
  /// value to 2.
  /// </summary>
  internal void CheckIfCanChangePartner(
    SPlayerTour h,
    string pSection,
    bool JustBeforeMakeTour = false)
  {
    CCoach.SHumanExtra humanExtra = this.GetHumanExtra(h);
    CToo.m_Ini.SetValue(pSection, "PartnerChanged", humanExtra.PartnerChanged);
    int CurrentDoubleBnk = -1;
    // While in a competition-1 tournament this week and not yet eliminated (LostRound -1), the
    // partner is locked if that event is a qualifier or lasts more than one week.
    if ((int) h.Compet[1].TrnInWeek != -1)
    {
      CWorldTour.STournamentWeek stournamentWeek = this.m_TournamentOfWeek[(int) h.Compet[1].TrnInWeek][1];
      CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(stournamentWeek.BnkNum);
      CurrentDoubleBnk = stournamentWeek.BnkNum;
      if ((int) h.Compet[1].LostRound == -1 && (stournamentWeek.Qualif || (int) tourBnk.NbWeek[0] > 1))
        CToo.m_Ini.SetValue(pSection, "PartnerChanged", 2ul);
    }
    // A competition-1 tournament planned for this week also locks the partner, unless the player
    // already entered one this week and was eliminated from it.
    if (this.TournamentPlanned(h, (int) this.m_Global.Week, 1) != -1 && ((int) h.Compet[1].TrnInWeek == -1 || (int) h.Compet[1].LostRound == -1))
      CToo.m_Ini.SetValue(pSection, "PartnerChanged", 2ul);
    else
    {
      int NextWeekDoubleBnk = this.TournamentPlanned(h, (int) this.m_Global.Week + 1, 1);
      // For next week's planned tournament, the lock is skipped when it is the same event as this
      // week's and the player is already out of it. Otherwise any such plan locks the partner.
      if (NextWeekDoubleBnk == -1 || (NextWeekDoubleBnk == CurrentDoubleBnk && (int) h.Compet[1].LostRound != -1))
        return;
      CToo.m_Ini.SetValue(pSection, "PartnerChanged", 2ul);
    }
  }
}
