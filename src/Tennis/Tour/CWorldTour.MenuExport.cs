#nullable disable
using System;
using UnityEngine;

internal partial class CWorldTour
{
  private void RaiseStress(int Team, float Coeff)
  {
    this.m_Mp[Team].m_HudStress += Coeff * this.m_Mp[Team].m_StressCoeff;
    if (this.m_Mi.Compet != 1)
      return;
    this.m_Mp[Team + 2].m_HudStress += Coeff * this.m_Mp[Team + 2].m_StressCoeff;
  }

  internal void ExportMatchInfo(
    CWorldTour.SMatch Match,
    bool Presentation = false)
  {
    string pKey1 = "Match_t1";
    string pKey2 = "Match_t2";
    bool flag = CToo.m_Ini.GetBool("WT_Static", "PointByPoint", false);
    if (this.m_Mi.SwapExportTeam)
      CToo.Swap<string>(ref pKey1, ref pKey2);
    CToo.m_Ini.SetValue("WT_Intern", "InTie", (ulong) this.m_Mi.Tie > 0UL);
    CToo.m_Ini.SetValue("WT_Intern", "InSet", (double) this.m_Mi.SetNum);
    for (int index = 0; index <= this.m_Mi.SetNum; ++index)
    {
      string pKey3 = "Set" + (object) (char) (49 + index);
      string pKey4 = "SetTie" + (object) (char) (49 + index);
      string iniText1 = CMenuManagerSys.GetIniText(pKey3);
      CToo.m_Ini.SetValue(pKey1, iniText1, (double) Match.Score[index][0]);
      CToo.m_Ini.SetValue(pKey2, iniText1, (double) Match.Score[index][1]);
      string iniText2 = CMenuManagerSys.GetIniText(pKey4);
      int num = Match.Score[index][2];
      if (index == this.m_Mi.SetNum && (ulong) this.m_Mi.Tie > 0UL)
      {
        CToo.m_Ini.SetValue(pKey1, iniText2, (double) this.m_Mi.Score[0]);
        CToo.m_Ini.SetValue(pKey2, iniText2, (double) this.m_Mi.Score[1]);
      }
      else if (num != -1 && index < this.m_Mi.SetNum)
      {
        CToo.m_Ini.SetValue(Match.Score[index][0] < Match.Score[index][1] ? pKey1 : pKey2, iniText2, (double) num);
        CToo.m_Ini.SetValue(Match.Score[index][0] > Match.Score[index][1] ? pKey1 : pKey2, iniText2, -1.0);
      }
      else
      {
        CToo.m_Ini.SetValue(pKey1, iniText2, -1.0);
        CToo.m_Ini.SetValue(pKey2, iniText2, -1.0);
      }
      if (flag && index == this.m_Mi.SetNum)
      {
        CToo.m_Ini.SetValue(pKey1, "GameScore", (double) this.m_Mi.Score[0]);
        CToo.m_Ini.SetValue(pKey2, "GameScore", (double) this.m_Mi.Score[1]);
      }
    }
    for (int index = 0; index < this.m_Mi.NbPlayer; ++index)
    {
      string str = this.m_pSection + "_p" + (object) (char) (49 + (index ^ (this.m_Mi.SwapExportTeam ? 1 : 0)));
      SPlayerTour playerTour = this.GetPlayerTour(this.m_Mp[index].m_Pb.TourNum);
      this.m_Mp[index].m_Pb.Save(str, CPlayerBnk.ESaveMode.e_SM_WorldTour);
      CToo.m_Ini.SetValue(str, "Style", (double) (byte) this.GetPlayerBnk(this.m_Mp[index].m_Pb.TourNum).Style);
      CToo.m_Ini.SetValue(str, "Energy", (double) Mathf.Min(100f, (float) ((double) this.m_Mp[index].m_Energy * (double) this.m_Mp[index].m_FormOfDay * 100.0) + 0.025f));
      CToo.m_Ini.SetValue(str, "Stress", (double) Mathf.Clamp(this.m_Mp[index].m_HudStress, 0.0f, 100f));
      CToo.m_Ini.SetValue(str, "FormOfDay", (double) (!Presentation || playerTour.Human ? Mathf.Round(this.m_Mp[index].m_BaseFormOfDay * 100f) : 0.0f));
      CToo.m_Ini.SetValue(str, "Human", playerTour.Human);
      if (playerTour.Human)
      {
        CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
        CToo.m_Ini.SetValue(str, "MatchTactic", (double) (byte) humanExtra.MatchTactic);
        CToo.m_Ini.SetValue(str, "EnergyMode", (double) humanExtra.EnergyMode);
        CToo.m_Ini.SetValue(str, "XpBoostBonus", (double) this.m_Mp[index].m_XpBoostBonus);
        CToo.m_Ini.SetValue(str, "MalusTactic", (double) ((int) ((1.0 - (double) this.m_Mp[index].m_PlayerStyleEfficiency) * 1000.0 + 0.5) / 10));
      }
    }
  }

  internal void ImportFromMenu(bool Init = false, string Section = "WorldTour")
  {
    CArray.Clear<bool>(this.m_PartnerRemoved);
    this.m_pSection = Section;
    this.m_HumanDoQualif = CToo.m_Ini.GetBool("WT_Sav", "NbSet_qn", true);
    for (int index1 = 0; index1 < this.m_NbPlayerHuman; ++index1)
    {
      int TourNum1 = this.m_PlayerInMenu[index1];
      if (TourNum1 != -1)
      {
        SPlayerTour playerTour = this.GetPlayerTour(TourNum1);
        if (!playerTour.Human)
        {
          CAssert.Check((CToo.m_Ini.GetBool("CpuMatch", "View", false) ? (CToo.m_Ini.GetBool("WT_Intern", "ShowMatch", false) ? 1 : 0) : 0) != 0 || this.m_NbPlayerHuman > 1);
        }
        else
        {
          CAssert.Check(TourNum1 == this.GetHumanTour((int) playerTour.HumanNum).TourNum);
          CPlayerBnk playerBnk = this.GetPlayerBnk(TourNum1);
          CCoach.SHumanExtra Me = this.GetHumanExtra(playerTour);
          string pSectionName = Section + "_p" + (object) (char) (49 + index1);
          string oldName = playerBnk.Name;
          CTooIni.CSection section = CToo.m_Ini.FindSection(pSectionName, true, false);
          playerBnk.Load(pSectionName, Init);
          playerBnk.LoadOutfitConfig(pSectionName, false);
          Me.InfoTe.Load(pSectionName);
          CAssert.Check(playerBnk.Name[0] != '\0' || index1 >= this.m_NbPlayerHuman);
          if (!(playerBnk.Name == oldName))
            playerBnk.SetShortNames(true);
          Me.DoQualif = (EDoQualies) (byte) section.GetInt("DoQualif", 1, true);
          int coachCourt = CCoach.CoachCourtToGround(section.GetInt("TrainingSurface", (int) playerTour.TrainingSurface, true));
          if ((int) playerTour.TrainingSurface != coachCourt)
          {
            playerTour.TrainingSurface = (short) coachCourt;
            this.SetPlayingSurface(playerTour, this.GetBonusGround((int) playerTour.TrainingSurface, (float[]) null));
            if (playerTour.InCoachCenter)
              Me.TrainingCourtAtCoachCenter = coachCourt;
          }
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
          if ((int) Me.Forfeit == 0)
            Me.Forfeit = (EForfait) section.GetInt("Forfeit", 0, true);
          Me.AutoRebook = section.GetBool("AutoRebook");
          Me.TournamentFilterLow = section.GetInt("TrnFilterLow", playerBnk.IsJunior() ? 8 : 8, true);
          Me.TournamentFilterHigh = section.GetInt("TrnFilterHigh", 0, true);
          int TourNum2 = -1;
          int num1 = section.GetInt("Partner", -1, true);
          if (this.m_PartnerRemoved[index1])
            num1 = -1;
          int partner = (int) playerTour.Partner[1];
          if (num1 != partner)
          {
            Me.PartnerChanged = true;
            if (playerTour.Partner[1] != (short) -1 && !Init)
            {
              if (this.IsHuman((int) playerTour.Partner[1]))
              {
                this.RemovePlannedDoubleTournament((int) playerTour.Partner[1], -1);
                this.m_PartnerRemoved[(int) this.GetPlayerTour((int) playerTour.Partner[1]).HumanNum] = true;
              }
              SPlayerTour playerTour1 = this.GetPlayerTour((int) playerTour.Partner[1]);
              CAssert.Check((int) playerTour1.Partner[1] == (int) playerBnk.TourNum);
              playerTour1.Partner[1] = (short) -1;
            }
            if (num1 != -1)
            {
              SPlayerTour playerTour2 = this.GetPlayerTour(num1);
              if (!Init)
              {
                for (int index3 = 0; index3 < 45; ++index3)
                {
                  if (this.m_TournamentOfNextWeek[index3][1].BnkNum == TourNum2)
                  {
                    this.RemovePlayerFromTournament(num1, CWorldTour.ECatType.e_None, 0, -1, true, TourNum2);
                    break;
                  }
                }
                this.RemovePlayerFromTournament(num1, CWorldTour.ECatType.e_None, 1, -1, true);
              }
              if (playerTour2.Partner[1] != (short) -1)
              {
                if (this.IsHuman((int) playerTour2.Partner[1]))
                  this.m_PartnerRemoved[(int) this.GetPlayerTour((int) playerTour2.Partner[1]).HumanNum] = true;
                this.GetPlayerTour((int) playerTour2.Partner[1]).Partner[1] = (short) -1;
                playerTour2.Partner[1] = (short) -1;
              }
              playerTour2.Partner[1] = (short) playerBnk.TourNum;
              if (this.IsHuman(num1))
              {
                this.RemovePlannedDoubleTournament(num1, (int) playerBnk.TourNum);
                this.GetHumanExtra(playerTour2).PartnerChanged = true;
              }
            }
            playerTour.Partner[1] = (short) num1;
          }
        }
      }
    }
    int difficulty = this.m_Global.Difficulty;
    this.m_Global.Difficulty = Mathf.Clamp(CToo.m_Ini.GetInt("WT_Sav", "Diff", 3, true), 0, 5);
    if (this.m_Global.Difficulty != this.m_Global.StartDifficulty)
      ++this.m_Global.DifficultyChangeCounter;
    if (this.m_Global.Difficulty == difficulty)
      return;
    CGameSys.m_DifficultyLevel = this.m_Global.Difficulty;
    this.GetHumanBnk(0).LowerPotentialFromAge(false);
  }

  internal void ExportToMenu(string Section = "WorldTour", bool ExportHuman = true, int PlayedCompet = -1)
  {
    if (!this.IsInitialized())
      CGameTe.GetCurrent().InitWorldTour();
    bool flag1 = false;
    bool flag2 = false;
    bool flag3 = false;
    int num1 = 0;
    string warningName = string.Empty;
    CCoach.SHumanExtra humanExtra1 = this.GetHumanExtra(this.GetHumanTour(0));
    humanExtra1.InfoTe.Fatiguable = true;
    this.m_pSection = Section;
    int num2 = ExportHuman ? this.m_NbPlayerHuman : 4;
    if (ExportHuman)
      CArray.Fill<int>(this.m_PlayerInMenu, -1);
    else
      flag3 = CToo.m_Ini.GetBool("Menu", "Human3dMatch", false);
    CToo.m_Ini.SetValue(this.m_pSection, "WhiteOutfit", 0.0);
    bool pValue = true;
    for (int index = 0; index < num2; ++index)
    {
      if (ExportHuman)
        this.m_PlayerInMenu[index] = this.GetHuman(index);
      if (this.m_PlayerInMenu[index] != -1 && this.GetPlayerTour(this.m_PlayerInMenu[index]).Human)
        pValue = false;
    }
    CToo.m_Ini.SetValue("WT_Intern", "CpuVsCpuMatch", pValue);
    for (int index = 0; index < num2; ++index)
    {
      if (this.m_PlayerInMenu[index] != -1)
      {
        SPlayerTour tourNum = this.GetPlayerTour(this.m_PlayerInMenu[index]);
        CPlayerBnk playerBnk = this.GetPlayerBnk(this.m_PlayerInMenu[index]);
        string str = Section + "_p" + (object) (char) (49 + index);
        CTooIni.CSection section = CToo.m_Ini.FindSection(str, true, true);
        section.SetValue("Human", tourNum.Human, CToo.m_Ini);
        section.SetValue("Junior", playerBnk.Junior, CToo.m_Ini);
        section.SetValue("JuniorTraining", playerBnk.IsJuniorTraining(), CToo.m_Ini);
        playerBnk.SaveOutfitConfig(str, true);
        if (!tourNum.Human)
        {
          if (pValue || !ExportHuman && !flag3)
          {
            section.SetValue("Level", (double) CToo.m_Ini.GetInt("CpuMatch", "Diff", 2, true), CToo.m_Ini);
            section.SetValue("SubLevel", (double) CToo.m_Ini.GetFloat("CpuMatch", "SubDiff", 10f), CToo.m_Ini);
          }
          else
          {
            float defaultValue = CToo.m_Ini.GetFloat("WT_Sav", "SubDiffMatch", 10f);
            if ((double) defaultValue == 0.0)
            {
              defaultValue = 10f;
              CToo.m_Ini.SetValue("WT_Sav", "DiffMatch", 2UL);
              CToo.m_Ini.SetValue("WT_Sav", "SubDiffMatch", (double) defaultValue);
            }
            section.SetValue("Level", (double) CToo.m_Ini.GetInt("WT_Sav", "DiffMatch", 2, true), CToo.m_Ini);
            section.SetValue("SubLevel", (double) defaultValue, CToo.m_Ini);
          }
          section.SetValue("Preview", (double) (humanExtra1.InfoTe.Level - (sbyte) 1), CToo.m_Ini);
          section.SetValue("AutoPos", (double) (int) humanExtra1.InfoTe.AutoPos, CToo.m_Ini);
          section.SetValue("Tiredness", humanExtra1.InfoTe.Fatiguable, CToo.m_Ini);
          if ((double) humanExtra1.InfoTe.BallDifficultyScale >= 1.0010000467300415)
          {
            section.SetValue("BallDiffScale", (double) humanExtra1.InfoTe.BallDifficultyScale, CToo.m_Ini);
            section.SetValue("PrecisionScale", (double) humanExtra1.InfoTe.PrecisionScale, CToo.m_Ini);
          }
          else
          {
            section.SetValue("BallDiffScale", 1.0, CToo.m_Ini);
            section.SetValue("PrecisionScale", 1.0, CToo.m_Ini);
          }
        }
        playerBnk.Save(section, CPlayerBnk.ESaveMode.e_SM_WorldTour, PlayedCompet == 1);
        if (PlayedCompet != -1)
          section.SetValue("Rank", (double) ((int) tourNum.Compet[PlayedCompet].Rank[(int) (sbyte) playerBnk.GetCurrentTour()][0].Pos + 1), CToo.m_Ini);
        if (tourNum.Human)
        {
          CCoach.SHumanExtra humanExtra2 = this.GetHumanExtra(tourNum);
          if (!ExportHuman && !flag3)
          {
            humanExtra2.InfoTe.Soul = ESoul.e_AI;
            humanExtra2.InfoTe.Level = (sbyte) CToo.m_Ini.GetInt("CpuMatch", "Diff", 2, true);
            humanExtra2.InfoTe.SetLevelFraction(CToo.m_Ini.GetInt("CpuMatch", "SubDiff", 10, true));
          }
          humanExtra2.InfoTe.Save(str, EStrikeStatType.e_Total, false);
          section.SetValue("Tiredness", humanExtra1.InfoTe.Fatiguable, CToo.m_Ini);
          section.SetValue("Partner", (double) tourNum.Partner[1], CToo.m_Ini);
          section.SetValue("TrainingHour", (double) tourNum.NbTrainingHour, CToo.m_Ini);
          section.SetValue("Skill_Level", (double) this.m_Global.Difficulty, CToo.m_Ini);
          section.SetValue("DoQualif", (double) (byte) humanExtra2.DoQualif, CToo.m_Ini);
          section.SetValue("Cash", (double) humanExtra2.Cash, CToo.m_Ini);
          section.SetValue("CashF", CToo.FormatNumber(humanExtra2.Cash, (string) null), CToo.m_Ini);
          section.SetValue("Motivation", (double) this.GetLocalMotivation((int) playerBnk.TourNum), CToo.m_Ini);
          section.SetValue("MatchTactic", (double) (byte) humanExtra2.MatchTactic, CToo.m_Ini);
          section.SetValue("EnergyMode", (double) humanExtra2.EnergyMode, CToo.m_Ini);
          section.SetValue("InjuryNum", !humanExtra2.IsInjured() ? -1.0 : (double) humanExtra2.InjuryNum, CToo.m_Ini);
          section.SetValue("InjuryGravity", (double) (int) humanExtra2.InjuryGravity, CToo.m_Ini);
          section.SetValue("InjuryNbDay", (double) Mathf.Ceil(humanExtra2.InjuryLevel / 1f), CToo.m_Ini);
          section.SetValue("InjuryNbDay1st", (double) Mathf.Ceil(humanExtra2.InjuryLevelStart / 1f), CToo.m_Ini);
          if (humanExtra2.IsInjured())
          {
            section.SetValue("TrainEfficiency", (double) Mathf.Floor((float) (100.0 * (double) humanExtra2.GetInjuryTrainScaling())), CToo.m_Ini);
            int nbRecoveringDay = this.GetNbRecoveringDay(tourNum.TourNum, false, false);
            section.SetValue("NbRecoveringDay", (double) ((double) nbRecoveringDay > 0.0 ? nbRecoveringDay : 0), CToo.m_Ini);
          }
          else
          {
            section.SetValue("TrainEfficiency", 100.0, CToo.m_Ini);
            section.SetValue("NbRecoveringDay", 0.0, CToo.m_Ini);
          }
          string s1 = this.GetDavisCupCountryFromLocation(humanExtra2.AtTournament);
          section.SetValue("CurrentLocation", s1 ?? (humanExtra2.AtTournament != (sbyte) -1 ? this.m_TourBnk[(int) humanExtra2.AtTournament].Name : this.m_pCoachCenter.GetText(false)), CToo.m_Ini);
          section.SetValue("InCoachCenter", tourNum.InCoachCenter, CToo.m_Ini);
          int nextPlannedTournament = this.GetNextPlannedTournament(tourNum, false, true);
          section.SetValue("NextPlannedTournamentName", s1 ?? (nextPlannedTournament != -1 ? this.m_TourBnk[nextPlannedTournament].Name : "-1"), CToo.m_Ini);
          CTooIni.CSection section1 = section;
          string str1 = "NextPlannedTournamentWeek";
          int num3 = s1 != null ? (int) this.m_Global.Week : (nextPlannedTournament != -1 ? (int) this.m_TourBnk[nextPlannedTournament].Week : -1);
          double pValue1 = (double) num3;
          section1.SetValue(str1, pValue1, CToo.m_Ini);
          int pIndex1 = humanExtra2.AtTournament != (sbyte) -1 ? (int) humanExtra2.AtTournament : nextPlannedTournament;
          section.SetValue("NextOrCurrentTournamentName", s1 ?? (pIndex1 != -1 ? this.m_TourBnk[pIndex1].Name : "-1"), CToo.m_Ini);
          CWorldTour.ELocationType pValue2 = s1 != null ? CWorldTour.ELocationType.e_LT_DavisCup : (humanExtra2.AtTournament != (sbyte) -1 ? CWorldTour.ELocationType.e_LT_Tournament : (nextPlannedTournament != -1 ? CWorldTour.ELocationType.e_LT_Track : CWorldTour.ELocationType.e_LT_CoachCenter));
          section.SetValue("CurrentLocationType", (double) (int) pValue2, CToo.m_Ini);
          section.SetValue("TrainingSurface", (double) (int) CCoach.GroundToCoachCourt(tourNum.TrainingSurface), CToo.m_Ini);
          float pValue3 = (float) ((double) (tourNum.PlayingSurface - 37 + tourNum.PlayingSurfaceAlt) * 2.0 / 4.0 - 1.0);
          section.SetValue("TrainingSurfaceSpeed", (double) pValue3, CToo.m_Ini);
          section.SetValue("NbWeekContract", (double) humanExtra2.ContractWeek, CToo.m_Ini);
          section.SetValue("PercentForCoach", (double) humanExtra2.PercentForCoach, CToo.m_Ini);
          section.SetValue("GoalRank", (double) humanExtra2.GoalRank, CToo.m_Ini);
          section.SetValue("GoalType", (double) tourNum.CoachGoal, CToo.m_Ini);
          section.SetValue("DropRank", (double) humanExtra2.DropRank, CToo.m_Ini);
          section.SetValue("GoalCompet", (double) humanExtra2.GoalCompet, CToo.m_Ini);
          section.SetValue("GoalDone", humanExtra2.GoalDone, CToo.m_Ini);
          section.SetValue("NbWeekUnderDropRank", (double) humanExtra2.NbWeekUnderDropRank, CToo.m_Ini);
          section.SetValue("LeftWeekUnderDropRank", (double) (CToo.m_Ini.GetInt("Coach", "MaxDropWeek", 6, true) - (int) humanExtra2.NbWeekUnderDropRank), CToo.m_Ini);
          CTooIni.CSection section2 = section;
          string str2 = "CurrentGoalRank";
          CWorldTour.SCompetition[] compet = tourNum.Compet;
          int index1 = humanExtra2.GoalCompet != (byte) 2 ? (int) humanExtra2.GoalCompet : 0;
          double pValue4 = (double) compet[index1].Rank[(int) (sbyte) humanExtra2.GoalTour][0].Index;
          section2.SetValue(str2, pValue4, CToo.m_Ini);
          section.SetValue("GoalTour", (double) (sbyte) humanExtra2.GoalTour, CToo.m_Ini);
          section.SetValue("CancelContractWarning", this.GetTotalReputation(tourNum) < humanExtra2.ReputationWhenRecruited || humanExtra2.Cash < 0, CToo.m_Ini);
          if ((int) humanExtra2.Forfeit == 0)
            section.SetValue("Forfeit", (double) (int) humanExtra2.Forfeit, CToo.m_Ini);
          section.SetValue("AutoRebook", humanExtra2.AutoRebook, CToo.m_Ini);
          section.SetValue("TrnFilterLow", (double) humanExtra2.TournamentFilterLow, CToo.m_Ini);
          section.SetValue("TrnFilterHigh", (double) humanExtra2.TournamentFilterHigh, CToo.m_Ini);
          this.CheckIfCanChangePartner(tourNum, str, this.m_Global.DayOfWeek >= 8 && !this.m_Global.WeekMade);
          this.CalculateTournamentLimit(playerBnk, humanExtra2, str);
          this.SetScheduleIni(tourNum, section);
          if (playerBnk.Junior)
          {
            section.SetValue("JuniorTopspin", (double) humanExtra2.TopSpinGoal, CToo.m_Ini);
            section.SetValue("JuniorRestDay", (double) humanExtra2.NbRestDayPerWeek, CToo.m_Ini);
            for (int index2 = 0; index2 < 4; ++index2)
            {
              CCoach.SHumanExtra.SJuniorTrainingSession juniorTrainingSession = humanExtra2.TrainingSession[index2];
              EJuniorActivity pValue5 = !this.IsSchoolSession(index2, 0) ? juniorTrainingSession.Activity : EJuniorActivity.e_JA_School;
              section.SetValue(CWorldTour.m_TrainingSlot[index2], (double) (int) pValue5, CToo.m_Ini);
              section.SetValue(CWorldTour.m_TrainingSlotGoal[index2], (double) (int) juniorTrainingSession.TrainingGoal, CToo.m_Ini);
              section.SetValue(CWorldTour.m_TrainingSlotSkillGoal[index2], (double) (int) juniorTrainingSession.SkillGoal, CToo.m_Ini);
            }
          }
          else
            section.SetValue("MaxTournamentPerYear", 0.0, CToo.m_Ini);
        }
        if (index < this.m_NbPlayerHuman)
        {
          int pValue1 = 0;
          for (int index3 = 0; index3 < 2; ++index3)
          {
            if (tourNum.Compet[index3].Playing)
              pValue1 |= 1 << index3;
          }
          section.SetValue("Compet", (double) pValue1, CToo.m_Ini);
          bool stillHaveFreeHour = false;
          flag2 |= this.IsPlayingThisWeek(tourNum, ref stillHaveFreeHour);
          if (stillHaveFreeHour)
          {
            flag1 = true;
            if (warningName.Length == 0 || tourNum.NbTrainingHour > num1)
            {
              num1 = (int) tourNum.NbTrainingHour;
              warningName = playerBnk.Name;
            }
          }
          if (ExportHuman)
          {
            bool flag4 = false;
            int num4 = 0;
            string str3 = string.Empty;
            for (int index4 = 0; index4 < this.m_NbPlayerHuman; ++index4)
            {
              if (this.m_PlayerInMenu[index4] != -1 && this.m_PlayerInMenu[index4] != (int) tourNum.TourNum)
              {
                bool flag5 = false;
                SPlayerTour tourNum1 = this.GetPlayerTour(this.m_PlayerInMenu[index4]);
                flag4 |= this.IsPlayingThisWeek(tourNum1, ref flag5);
                if (flag5 && (str3.Length == 0 || (int) tourNum1.NbTrainingHour > num4))
                {
                  num4 = (int) tourNum1.NbTrainingHour;
                  str3 = this.GetPlayerBnk(tourNum1.TourNum).Name;
                }
              }
            }
            section.SetValue("WarningTrainHourOthers", str3.Length > 0 && !flag4, CToo.m_Ini);
            section.SetValue("WarningTrainHourName", str3, CToo.m_Ini);
            section.SetValue("WarningTrainHourNb", (double) num4, CToo.m_Ini);
          }
        }
      }
    }
    CToo.m_Ini.SetValue("WT_Intern", "PlayingThisWeek", flag2);
    CToo.m_Ini.SetValue("WT_Intern", "WarningTrainHour", flag1 && !flag2 && !CGameSys.m_pDevMode.GetBool());
    CToo.m_Ini.SetValue("WT_Intern", "WarningTrainHourName", warningName);
    CToo.m_Ini.SetValue("WT_Intern", "WarningTrainHourNb", (double) num1);
    CToo.m_Ini.SetValue("WT_Sav", "Diff", (double) this.m_Global.Difficulty);
    this.m_HumanDoQualif = CToo.m_Ini.GetBool("WT_Sav", "NbSet_qn", true);
    int DayOfWeek = this.m_Global.DayOfWeek;
    if (DayOfWeek == 8)
      DayOfWeek = 1;
    int month;
    int day_of_month;
    int year = this.GetMonthAndDay((int) this.m_Global.StartYear + (int) this.m_Global.YearIndex, (int) this.m_Global.Week, DayOfWeek, out month, out day_of_month);
    int num5 = year > (int) this.m_Global.RealYear ? 0 : (int) this.m_Global.RealWeek;
    CToo.m_Ini.SetValue("WT_Intern", "YearShow", (double) year);
    CToo.m_Ini.SetValue("WT_Intern", "WeekShow", (double) num5);
    CToo.m_Ini.SetValue("WT_Intern", "MonthShow", (double) month);
    CToo.m_Ini.SetValue("WT_Intern", "MonthDayShow", (double) day_of_month);
    CToo.m_Ini.SetValue("WT_Intern", "DayOfWeek", (double) DayOfWeek);
  }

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
    CToo.m_Ini.SetValue("WT_Intern", "FirstWeek", (double) ((int) this.m_Global.YearIndex != 0 ? 0 : 52 - (int) this.m_Global.Week));
  }

  internal void CalculateTournamentLimit(
    CPlayerBnk pb,
    CCoach.SHumanExtra Extra,
    string pSectionName = null)
  {
    SPlayerTour playerTour = this.GetPlayerTour(pb.TourNum);
    if (pSectionName == null)
      pSectionName = string.Format("WorldTour_p{0:D}", (object) ((int) playerTour.HumanNum + 1));
    for (int index1 = 0; index1 < 2; ++index1)
    {
      if (!pb.Junior || (int) pb.GetCurrentAge() + index1 >= 18)
      {
        Extra.MaxTournamentThisYear[index1] = (sbyte) 0;
        CToo.m_Ini.SetValue(pSectionName, "MaxTournamentThisYear", (double) Extra.MaxTournamentThisYear[index1]);
      }
      else
      {
        Extra.MaxTournamentThisYear[index1] = (sbyte) this.GetMaxJuniorTournamentPerYear(pb);
        Extra.NbTournamentLeftThisYear[index1] = (sbyte) (int) Extra.MaxTournamentThisYear[index1];
        if (index1 == 0)
        {
          for (int week = (int) this.m_Global.Week; week <= 52; ++week)
          {
            if (Extra.Planning[week].Tournament != (sbyte) -1)
              --Extra.NbTournamentLeftThisYear[index1];
          }
          for (int index2 = 0; index2 < (int) this.m_Global.Week; ++index2)
          {
            for (int index3 = 0; index3 < 2; ++index3)
            {
              int num = index2;
              if (playerTour.Compet[index3].CareerArchived)
                ++num;
              if (num < 52)
              {
                SCareer career = pb.Career[index3][num];
                if (career.TournamentBnk != -1 && (!career.Is((SCareer.EFlag) (byte) 1) || (int) career.LostRound > 0))
                {
                  --Extra.NbTournamentLeftThisYear[index1];
                  break;
                }
              }
            }
          }
        }
        else
        {
          for (int index4 = 0; (long) index4 < (long) this.m_Global.Week; ++index4)
          {
            if (Extra.Planning[index4].Tournament != (sbyte) -1)
              --Extra.NbTournamentLeftThisYear[index1];
          }
        }
        if (index1 == 0)
        {
          CToo.m_Ini.SetValue(pSectionName, "MaxTournamentThisYear", (double) Extra.MaxTournamentThisYear[index1]);
          CToo.m_Ini.SetValue(pSectionName, "NbTournamentLeftThisYear", (double) Mathf.Max(0, (int) Extra.NbTournamentLeftThisYear[index1]));
        }
      }
    }
  }

  internal void CheckIfCanChangePartner(
    SPlayerTour h,
    string pSection,
    bool JustBeforeMakeTour = false)
  {
    CCoach.SHumanExtra humanExtra = this.GetHumanExtra(h);
    CToo.m_Ini.SetValue(pSection, "PartnerChanged", humanExtra.PartnerChanged);
    int num1 = -1;
    if ((int) h.Compet[1].TrnInWeek != -1)
    {
      CWorldTour.STournamentWeek stournamentWeek = this.m_TournamentOfWeek[(int) h.Compet[1].TrnInWeek][1];
      CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(stournamentWeek.BnkNum);
      num1 = stournamentWeek.BnkNum;
      if ((int) h.Compet[1].LostRound == -1 && (stournamentWeek.Qualif || (int) tourBnk.NbWeek[0] > 1))
        CToo.m_Ini.SetValue(pSection, "PartnerChanged", 2ul);
    }
    if (this.TournamentPlanned(h, (int) this.m_Global.Week, 1) != -1 && ((int) h.Compet[1].TrnInWeek == -1 || (int) h.Compet[1].LostRound == -1))
      CToo.m_Ini.SetValue(pSection, "PartnerChanged", 2ul);
    else
    {
      int num2 = this.TournamentPlanned(h, (int) this.m_Global.Week + 1, 1);
      if (num2 == -1 || (num2 == num1 && (int) h.Compet[1].LostRound != -1))
        return;
      CToo.m_Ini.SetValue(pSection, "PartnerChanged", 2ul);
    }
  }
}
