/*
 * Loads the tour categories for the current m_Wind from an INI bank into the m_Category array, and
 * sets up the human players when a new game starts. LoadCategory reads each "CategoryN" section
 * into one SCategory slot, using GetCategoryPoint to parse point lists and GetStadium to turn
 * stadium names into numbers. SetDataForNewGame resets the global state and creates or reuses a
 * bank entry for each human. It then calls InitSkillsAndPotentials for each of them, and only
 * after all humans exist does it fix up their dates and per-year data in a second pass.
 */
using UnityEngine;

internal partial class CWorldTour
{
  internal void LoadCategory(string Name = "Ini/TourCategory.ATP.Ini")
  {
    // The file name passes through two name transforms before opening, so the default argument is
    // not necessarily the path that gets read.
    Name = TourTypeName(Name);
    Name = VersionnedBankName(Name, CWorldTour.EBank.e_Category);
    CTooIni Ini = new CTooIni(Name);
    CTooIni.CSection pSection = Ini.Get1stSection();
    CheckForModdedBase();
    // The working category array is selected by m_Wind; pName and m_Next are cleared on each slot
    // first, so a non-null pName later means the slot was already filled during this load.
    m_Category = m_CategoryAll[m_Wind];
    for (int i = 0; i < m_Category.Length; i++)
    {
      SCategory C = m_Category[i];
      C.pName = null;
      C.m_Next = null;
    }
    // A bank with no sections at all is treated as fatal: the game exits with an internal error
    // instead of running with no categories.
    if (pSection == null)
    {
      Debug.LogWarningFormat("Warning: can't find Category bank file '{0}' (or the format of this file is wrong)\n", Name);
      CGameSys.m_pCurrent.Exit(EStatus.e_Exit_InternalError);
      return;
    }
    int NumCat = 0;
    while (pSection != null)
    {
      if (pSection.m_Name.StartsWith("Category"))
      {
        // Section names are 1-based and slots are 0-based: "Category3" goes to slot 2. Anything
        // that parses outside 1..100 is logged and skipped.
        int CatNum = (CToo.ParseInt(pSection.m_Name, "Category".Length) - 1);
        if ((CatNum < 0) || (CatNum >= 100))
        {
          Debug.LogWarningFormat("Warning: section name '{0}' in file '{1}' is incorrect (Max Category = {2:D})\n", pSection.m_Name, Name, 100);
          pSection = pSection.m_Next as CTooIni.CSection;
          continue;
        }
        SCategory C = m_Category[CatNum];
        // A duplicated section is only warned about; its values overwrite the earlier ones, and
        // NumCat counts it twice.
        if (C.pName != null) Debug.LogWarningFormat("Warning: more than 1 section named '{0}' in file '{1}'\n", pSection.m_Name, Name);
        C.Type = pSection.GetString("Type", "None", true);
        C.pName = CMenuManagerSys.GetCodeText(C.Type, true);
        int InNb = GetCategoryPoint(C.Point[0][0][0], pSection, "EntryPoints", Name);
        // Subtraction binds tighter than the shift, so this is 1 << (InNb - 1). For example, 4
        // entry points give a draw of 8, and 7 points give 64.
        C.MaxDraw = (ushort)(1 << InNb - 1);
        InNb = GetCategoryPoint(C.Point[0][1][0], pSection, "RacePoints", Name);
        // The draw size is the larger of what the entry and race point lists imply.
        C.MaxDraw = (ushort)Mathf.Max((ushort)(1 << InNb - 1), C.MaxDraw);
        string S = pSection.GetString("JuniorPoints");
        // Point is indexed [tour][entry or race][main or qualifying]. Having a JuniorPoints key is
        // what makes a category junior, and its points go into the first index 1.
        if (S != null)
        {
          C.Tour = ETour.e_Tour_Junior;
          GetCategoryPoint(C.Point[1][0][0], pSection, "JuniorPoints", Name);
          GetCategoryPoint(C.Point[1][1][0], pSection, "JuniorRace", Name);
          C.PureJunior = pSection.GetBool("PureJunior", false);
        }
        else
        {
          C.Tour = ETour.e_Tour_Pro;
          C.PureJunior = false;
        }
        GetCategoryPoint(C.Point[(int)C.Tour][0][1], pSection, "QualifEntryPts", Name);
        GetCategoryPoint(C.Point[(int)C.Tour][1][1], pSection, "QualifRacePts", Name);
        C.NbSeed[0] = (short)pSection.GetInt("Seed", 0);
        // Unless set explicitly, the doubles seed count is half the singles count: Seed=32 gives
        // 16.
        C.NbSeed[1] = (short)pSection.GetInt("SeedDouble", C.NbSeed[0] >> 1);
        C.Qualif[0].Draw = (short)Mathf.Clamp(pSection.GetInt("QualifDraw", 0), -4, m_MaxPlayerTotal - 1);
        C.Qualif[0].NbSeed = (sbyte)pSection.GetInt("QualifSeed", -1);
        C.Qualif[0].NbRound = (sbyte)pSection.GetInt("QualifNbRound", 0);
        C.Qualif[1].Draw = (short)pSection.GetInt("QualifDrawDouble", 0);
        C.Qualif[1].NbSeed = (sbyte)pSection.GetInt("QualifSeedDouble", -1);
        C.Qualif[1].NbRound = (sbyte)pSection.GetInt("QualifNbRdDouble", 0);
        for (int D = 0; D < 2; D++)
        {
          if (C.Qualif[D].Draw != 0)
          {
            // Only when a qualifying draw exists does a round count of 0 become 2; the result is
            // then clamped to 1..6.
            if (C.Qualif[D].NbRound == 0)
              C.Qualif[D].NbRound = 2;
            C.Qualif[D].NbRound = (sbyte)Mathf.Clamp(C.Qualif[D].NbRound, 1, 6);
          }
          // PlayDayS/PlayDayD hold up to four hex tokens in two pairs, and "." repeats the
          // previous token. For example, "3F . 40 ." sets [D,0,0]=[D,0,1]=0x3F and
          // [D,1,0]=[D,1,1]=0x40. Masks not given stay 0.
          S = pSection.GetString(D == 0 ? "PlayDayS" : "PlayDayD");
          C.PlayDayMask[D, 0, 0] = C.PlayDayMask[D, 0, 1] = C.PlayDayMask[D, 1, 0] = C.PlayDayMask[D, 1, 1] = 0;
          if (S != null)
          {
            int Pos = 0;
            string S1 = CToo.GetString(S, ref Pos);
            if (S1.Length > 0)
            {
              CToo.TryParseHex(S1, ref C.PlayDayMask[D, 0, 0]);
              S1 = CToo.GetString(S, ref Pos);
              if (!string.Equals(S1, "."))
                CToo.TryParseHex(S1, ref C.PlayDayMask[D, 0, 1]);
              else
                C.PlayDayMask[D, 0, 1] = C.PlayDayMask[D, 0, 0];
              if (S1.Length > 0)
              {
                S1 = CToo.GetString(S, ref Pos);
                if (S1.Length > 0)
                {
                  CToo.TryParseHex(S1, ref C.PlayDayMask[D, 1, 0]);
                  S1 = CToo.GetString(S, ref Pos);
                  if (!string.Equals(S1, "."))
                    CToo.TryParseHex(S1, ref C.PlayDayMask[D, 1, 1]);
                  else
                    C.PlayDayMask[D, 1, 1] = C.PlayDayMask[D, 1, 0];
                }
              }
            }
          }
        }
        C.Group = (sbyte)pSection.GetInt("Group", 0);
        // Missing presence values read as 0 and are raised to the 0.05 floor.
        C.TopPresence = Mathf.Clamp(pSection.GetFloat("TopPresence", 0), 0.05f, 1);
        C.TopTopPresence = Mathf.Clamp(pSection.GetFloat("TopTopPresence", 0), 0.05f, 1);
        C.TopTopRanking = pSection.GetInt("TopTopRanking", -1);
        C.TotalPrize = pSection.GetInt("TotalPrize");
        C.ForcedRank = pSection.GetBool("ForcedRank", false);
        C.BestPlayer = (ushort)Mathf.Clamp(pSection.GetInt("BestPlayer"), 0, m_MaxPlayerTotal);
        C.NbSetFinal = (sbyte)Mathf.Clamp(pSection.GetInt("NbSetFinal", 2), 1, 3);
        C.NbSetRound = (sbyte)Mathf.Clamp(pSection.GetInt("NbSetRound", 2), 1, 3);
        C.SetType = (sbyte)pSection.GetInt("SetType");
        // Defaults chain: doubles sets default to the round set count, and the doubles final
        // defaults to the doubles sets.
        C.NbDoubleSet = (sbyte)pSection.GetInt("NbDoubleSet", C.NbSetRound);
        C.NbDoubleSetFinal = (sbyte)pSection.GetInt("NbDoubleSetFinal", C.NbDoubleSet);
        // TieInLastSet is [singles or doubles][main or qualifying]. The singles main value
        // defaults to 1, doubles main inherits from it, and each qualifying value inherits from
        // its own main draw.
        C.TieInLastSet[0][0] = (ETieInLastSet)(byte)pSection.GetInt("TieInLastSet", 1);
        C.TieInLastSet[1][0] = (ETieInLastSet)(byte)pSection.GetInt("TieDoubleLastSet", (byte)C.TieInLastSet[0][0]);
        C.TieInLastSet[0][1] = (ETieInLastSet)(byte)pSection.GetInt("TieInLastSetQ", (byte)C.TieInLastSet[0][0]);
        C.TieInLastSet[1][1] = (ETieInLastSet)(byte)pSection.GetInt("TieDoubleLastSetQ", (byte)C.TieInLastSet[1][0]);
        C.NbWildcard = (sbyte)pSection.GetInt("NbWildcard", 3);
        C.TypeRank = (ETypeRank)(sbyte)Mathf.Clamp(pSection.GetInt("TypeRank", 6), 0, 9);
        C.HumanCanAlwaysPlayQualif = pSection.GetBool("HumanAlwaysCanQ", false);
        C.Taxes[0] = (sbyte)pSection.GetInt("TaxesFinal", 30);
        C.Taxes[1] = (sbyte)pSection.GetInt("TaxesQualif", 15);
        C.StressFinal = (sbyte)pSection.GetInt("StressFinal", 70);
        C.StressDelta = (sbyte)pSection.GetInt("StressDelta", 10);
        // The INI zone is 1-based and is stored 0-based.
        C.ZonePlayer = (sbyte)(pSection.GetInt("Zone") - 1);
        C.CustomHud = pSection.GetString("CustomHud", "");
        C.Cup = pSection.GetString("Cup", "Challenger");
        C.Stadium = GetStadium(pSection.GetString("Stadium", "Cincinnati"), Name);
        C.StadiumIndoor = GetStadium(pSection.GetString("StadiumIndoor", "Paris"), Name);
        C.Color = (uint)pSection.GetLong("Color", (long)0xAAA0A0A0);
        C.TitleReputationCoeff = pSection.GetFloat("TitleReputationX", 1);
        // The type string is matched case-insensitively, and any unknown or missing type falls
        // back to a normal category.
        if (C.Type == null)
          C.TypeNum = ECatType.e_Normal;
        else if (C.Type.Equals("GrandSlam", System.StringComparison.OrdinalIgnoreCase))
          C.TypeNum = ECatType.e_Slam;
        else if (C.Type.Equals("CountryCup", System.StringComparison.OrdinalIgnoreCase) ||
            C.Type.Equals("TeamCup", System.StringComparison.OrdinalIgnoreCase))
        {
          C.TypeNum = ECatType.e_Davis;
          // Team cups get a fixed 512 draw, which overrides the size computed from the point
          // lists. The singles qualifying round count is copied to m_Davis[1] and to the doubles
          // qualifying entry.
          C.MaxDraw = 512;
          m_Davis[1].NbRound = C.Qualif[0].NbRound;
          C.Qualif[1].NbRound = C.Qualif[0].NbRound;
        }
        else if (C.Type.Equals("MasterCup", System.StringComparison.OrdinalIgnoreCase))
          C.TypeNum = ECatType.e_Masters;
        else if (C.Type.Equals("Olympics", System.StringComparison.OrdinalIgnoreCase))
          C.TypeNum = ECatType.e_Olympics;
        else
          C.TypeNum = ECatType.e_Normal;
        NumCat++;
      }
      pSection = pSection.m_Next as CTooIni.CSection;
    }
    Debug.LogFormat("\tLoaded '{0}' with {1:D} categories\n", Name, NumCat);
    Ini = null;
  }

  internal short GetStadium(string Name, string From)
  {
    // A null name or a missing lookup table returns stadium 0 without a warning. An unknown name
    // also yields 0, but is logged.
    if (Name == null || m_StadiumNameToNum == null)
      return 0;
    int Num = m_StadiumNameToNum.GetInt(Name, -1);
    if (Num < 0)
    {
      Debug.LogWarningFormat("Can't find Stadium '{0}' (in {1})", Name, From);
      Num = 0;
    }
    return (short)Num;
  }

  /// <summary>
  /// Parses a list of up to 8 point values into Point and returns how many it used. Slot 7 always
  /// ends up holding the last value, for callers that want the final entry.
  /// </summary>
  internal int GetCategoryPoint(short[] Point, CTooIni.CSection pSection, string EntryPt, string Name)
  {
    string pVal = pSection.GetString(EntryPt, string.Empty);
    int InNb = 0;
    // A missing or non-numeric key, or one whose first token is -1, falls back to a sibling key
    // chosen by the key's first letter. QualifRacePts falls back to QualifEntryPts, JuniorRace to
    // JuniorPoints, and RacePoints to EntryPoints.
    if (CToo.ParseInt(pVal) == -1)
    {
      string S = EntryPt[0] == 'Q' ? "QualifEntryPts" : EntryPt[0] == 'J' ? "JuniorPoints" : "EntryPoints";
      pVal = pSection.GetString(S, string.Empty);
    }
    int Pos = 0;
    for (;;)
    {
      string S = CToo.GetString(pVal, ref Pos);
      if (S.Length == 0)
        break;
      if (InNb >= 8)
      {
        Debug.LogWarningFormat("Warning: too many points in entry '{0}/{1}' in file '{2}' (Max Category = {3:D})\n", pSection.m_Name, EntryPt, Name, 8);
        break;
      }
      // A token that is not a number stores 0 but is still counted.
      short.TryParse(S, out Point[InNb]);
      InNb++;
    }
    // A single 0 is appended when fewer than two values were read. "50" becomes {50,0} with a
    // count of 2; an empty list becomes {0} with a count of 1, which gives LoadCategory a draw of
    // 1.
    if (InNb < 2)
      Point[InNb++] = 0;
    Point[7] = Point[InNb - 1];
    return InNb;
  }

  internal float GetSurfaceSpeed(STournamentBnk BnkTrn)
  {
    // A stored surface speed within ±1 is used as is; anything larger means the speed comes from
    // the ground type's table entry, with the index clamped to 0..519.
    return Mathf.Abs(BnkTrn.SurfaceSpeed) <= 1 ? BnkTrn.SurfaceSpeed : m_GroundToSpeed[Mathf.Clamp((int)BnkTrn.Ground, 0, 519)];
  }

  internal void SetDataForNewGame(ENgMode Mode = ENgMode.e_NG_Manual)
  {
    int Tmp = CToo.m_Ini.GetInt("WT_Intern", "StartRank");
    // The session id mixes the three random generator states with the current millisecond count,
    // so two games with the same seed still get different ids.
    m_Global.GameSID = m_Random.m_s1 ^ m_Random.m_s2 ^ m_Random.m_s3 ^ (uint)CToo.GetMilliseconds();
    m_StartedWithSubBuild = CGameSys.m_GameSubBuild;
    Debug.LogFormat("\tStarting New Game with Rand 0x{0:X8} / 0x{1:X8} / 0x{2:X8} + GameSID = 0x{3:X8}\n", m_Random.m_s1, m_Random.m_s2, m_Random.m_s3, m_Global.GameSID);
    CToo.m_Ini.SetValue("WT_Sav", "GameOver", 0d);

    SetBanks(CToo.m_Ini.GetBool("WT_Static", "WTA", false), true, false);

    m_NbPlayerTotal = m_NbPlayerBnk;
    m_Global.YearIndex = 0;
    m_Global.Week = 0;
    m_Global.RealWeek = 52;
    // Automatic new games always have exactly one human; manual games read 1..9 from the INI.
    m_NbPlayerHuman = Mode != ENgMode.e_NG_Manual ? 1 : Mathf.Clamp(CToo.m_Ini.GetInt("WT_Intern", "NbPlayer", 1), 1, 9);
    m_NbCreatedHuman = 0;
    ResetNameBank();
    foreach (SRaceTeam[] SA in m_TeamRace)
      foreach (SRaceTeam S in SA)
        S.Clear();
    for (int D = 0; D < m_WasHuman.Length; D++)
      m_WasHuman[D].Clear();
    int Diff;
    m_Global.Difficulty = Diff = Mathf.Clamp(CToo.m_Ini.GetInt("WT_Sav", "Diff", 3), 0, 5);
    CGameSys.m_DifficultyLevel = Diff;
    m_GameMode = Mode != ENgMode.e_NG_Manual ? EGameMode.e_Career : (EGameMode)Mathf.Clamp(CToo.m_Ini.GetInt("WT_Intern", "GameMode"), 0, 1);
    m_Global.StartYear = Mathf.Clamp(CToo.m_Ini.GetInt("WT_Static", "StartYear", 2017), m_FirstYear[m_Wind], m_LastYear[m_Wind] + 1);

    if (m_Coach[0].m_Name.Length == 0)
      m_Coach[0].m_Name = "Coach";
    if (Mode != ENgMode.e_NG_Manual)
      CToo.m_Ini.SetValue("WT_Intern", "StartAvrPercent", 5d);
    // Database offsets must be computed for the start year before any player bank entries are
    // touched below.
    CalculateDbOffset(m_Global.StartYear, m_Global.StartYear, 1, m_TourBnkCrc[m_Wind], true, -1);
    m_CurrentCoach = 0;
    m_Coach[m_CurrentCoach].Init(0, Mode == ENgMode.e_NG_Manual);
    ClearPlayers();
    int[] PerHuman = new int[9];
    int[] RankHuman = new int[9];
    float[] StrengthHuman = new float[9];
    int CurYear = m_Global.StartYear + m_Global.YearIndex;
    for (int H = 0; H < m_NbPlayerHuman; H++)
    {
      string S = "WorldTour_p" + (char)('1' + H);
      // Sections are WorldTour_p1 to WorldTour_p9, one per human index.
      CTooIni.CSection pSection = CToo.m_Ini.FindSection(S, true);     // an automatic new game has no menu data
      int PlayerNum = Mode != ENgMode.e_NG_Manual ? -1 : pSection.GetInt("TourNum", -1);
      float StrengthLoaded = -1;
      bool IsNew = PlayerNum == -1;
      bool Junior = pSection.GetBool("Junior", false);
      if (IsNew)
      {
        // New humans are appended after the bank players. A bank player already taken by an
        // earlier human is duplicated into a new slot, so two humans never share one entry.
        PlayerNum = m_NbPlayerTotal++;
        m_NbCreatedHuman++;
      }
      else if (GetPlayerTour(PlayerNum).Human)
      {
        m_PlayerBnk[m_NbPlayerTotal].CopyFrom(GetPlayerBnk(PlayerNum));
        PlayerNum = m_NbPlayerTotal++;
        m_NbCreatedHuman++;
      }
      // A new human copies a bank entry counted back from the end of the base bank as a template:
      // human 0 uses base-5, human 1 uses base-6, and so on.
      if (IsNew && m_NbPlayerBnk >= 5 + H)
        m_PlayerBnk[PlayerNum].CopyFrom(GetPlayerBnk(m_NbPlayerBnkBase - 5 - H));
      ClearPlayer(PlayerNum);
      CPlayerBnk B = GetPlayerBnk(PlayerNum);
      SPlayerTour PT = GetPlayerTour(PlayerNum);
      B.Skill[35] = 0;
      B.TourNum = (short)PlayerNum;
      if (!IsNew)
      {
        // For an existing player, PerHuman keeps a year offset that the second loop adds to
        // Date[2]. For juniors it is computed from Date[2] plus 14.
        if (Junior)
        {
          int Age = B.Date[2] + 14;
          PerHuman[H] = m_Global.StartYear - Age;
          B.Date[4] = (short)m_Global.StartYear;
        }
        else
          PerHuman[H] = m_Global.StartYear - B.Date[4];
        // Existing players take any nonzero StartRank, while new players need a positive one;
        // otherwise 30000 is used.
        StrengthHuman[H] = Tmp != 0 ? Tmp : 30000;
      }
      else
      {
        B.Date[5] = B.Date[6] = (short)m_MaxYear;
        // The per-year ranking buffer is grown to hold m_MaxYear entries when it is missing or too
        // short.
        if (B.RankPerYear == null || B.RankPerYear.Length < B.Date[5])
          B.RankPerYear = new float[(int)B.Date[5]];
        StrengthHuman[H] = Tmp > 0 ? Tmp : 30000;
        B.Date[4] = (short)m_Global.StartYear;
        B.Date[2] = (short)(B.Date[4] - m_StartAge);
        B.BestRank = 30000;
      }
      PT.Human = true;
      PT.HumanNum = 1;
      B.FavoriteGroundSpeed = -2f;
      B.Rank = 30000;
      // Only the first appended slot receives the default name, country, style and the two talent
      // values from here.
      if (PlayerNum == m_NbPlayerBnk)
      {
        B.Name = CToo.m_Ini.GetString("WT_Static", m_WTA ? "NameWTA" : "Name", "Player");
        B.SetShortNames(true);
        B.Country = (short)GetCountryNum("FR", EFindCountry.e_FC_Code2L, "unknown");
        B.Style = EPlayStyle.e_Puncher;
        B.Talent[33] = m_WTA ? 172 : 185;
        B.Talent[34] = m_WTA ? 57 : 80;
      }
      if (IsNew)
        B.GrabPhotos(H, m_WTA);
      // Automatic games use a fixed talent profile, manual new players start with talents 0..17 at
      // zero, and manual existing players keep their bank talents.
      if (Mode != ENgMode.e_NG_Manual)
      {
        B.Talent[0] = 50;
        B.Talent[1] = 50;
        B.Talent[2] = 50;
        B.Talent[3] = 100;
        B.Talent[4] = 0;
        B.Talent[5] = 0;
        B.Talent[6] = 100;
        B.Talent[7] = 50;
        B.Talent[8] = 66.67f;
        B.Talent[9] = 50;
        B.Talent[10] = 100;
        B.Talent[11] = 0;
        B.Talent[12] = 0;
        B.Talent[13] = 0;
        B.Talent[14] = 0;
        B.Talent[15] = 0;
        B.Talent[16] = 100;
      }
      else if (IsNew)
        for (int T = 0; T < 18; T++)
          B.Talent[T] = 0;
      B.Skill[24] = B.Skill[25] = 100f;
      B.Skill[26] = 0f;
      PT.Compet[0].Reputation = PT.Compet[1].Reputation = 0;
      // The player must be added to the coach before the lookups below. The asserts check that
      // human index H resolves to the entry just prepared.
      m_Coach[m_CurrentCoach].AddPlayer(PlayerNum);
      SPlayerTour PTX = GetHumanTour(H);
      CPlayerBnk BX = GetHumanBnk(H);
      CCoach.SHumanExtra HEx = GetHumanExtra(PTX);
      CAssert.Check(PTX == PT, string.Empty);
      CAssert.Check(BX == B, string.Empty);
      // StrengthLoaded is still -1 at this point, so SeasonStrength starts at -1.
      HEx.SeasonStrength = StrengthLoaded;
      HEx.PercentForCoach = (byte)CToo.m_Ini.GetInt("Coach", "Commission", 10);
      PTX.CoachGoal = 3;
      HEx.GoalCompet = 2;
      HEx.InfoTe.Soul = ESoul.e_AI;
      HEx.InfoTe.Level = 2;
      HEx.InfoTe.Female = m_WTA;
      HEx.InfoTe.LevelFraction = 0;
      HEx.InfoTe.AutoPos = EAutoPositioning.e_AP_Average;
      HEx.InfoTe.Fatiguable = true;
      HEx.InfoTe.BallDifficultyScale = 1f;
      HEx.InfoTe.PrecisionScale = 1f;
      // Skills and potentials are set before LowerPotentialFromAge runs, so that step works on the
      // freshly initialised values.
      InitSkillsAndPotentials(PT.TourNum, Junior, IsNew);

      HEx.TopSpinGoal = 5;
      HEx.NbRestDayPerWeek = 4;
      B.LowerPotentialFromAge(false);
    }
    int CurrFirstYear = m_Global.StartYear;
    int MaxAge = 16;
    // This second pass runs only after every human has been created and initialised.
    for (int H = 0; H < m_NbPlayerHuman; H++)
    {
      CPlayerBnk BX = GetHumanBnk(H);
      SPlayerTour PTX = GetHumanTour(H);
      CCoach.SHumanExtra HEx = GetHumanExtra(PTX);
      int ProStart = m_GameMode == EGameMode.e_Season ? BX.Date[4] : BX.Get1stProYear();
      // Juniors get a fixed age gap of 14; other players get the gap between their pro start and
      // Date[2], capped at 16.
      int RestAge = HEx.StartedTour == ETour.e_Tour_Junior ? 14 : Mathf.Min(MaxAge, ProStart - BX.Date[2]);
      BX.Date[4] = (short)m_Global.StartYear;
      BX.Date[2] += (short)PerHuman[H];
      // Date[2] is shifted by the stored offset, then capped at StartYear minus that gap. With
      // StartYear 2017 and a gap of 14, it ends up at 2003 or earlier.
      BX.Date[2] = (short)Mathf.Min(BX.Date[2], CurrFirstYear - RestAge);
      BX.StartRank = (short)StrengthHuman[H];
      HEx.RankPerYearDeltaForSeasons = RankHuman[H];
      if (m_GameMode == EGameMode.e_Season)
      {
        int StartYearDelta = RankHuman[H];
        if (StartYearDelta < BX.Date[5])
        {
          if (StartYearDelta >= 0 || HEx.StartedTour == ETour.e_Tour_Junior)
          {
            float Rank = BX.GetYearRanking(StartYearDelta, true, true);
            BX.NormalizeSkill(-3, Rank);
          }
        }
      }
      // Season mode keeps a single year of history; career mode keeps m_MaxYear.
      BX.Date[5] = (short)(m_GameMode == EGameMode.e_Season ? 1 : m_MaxYear);
      BX.CalculateBdDayInYear();
      BX.DynamicSetup(CurYear);
    }
    // The base is evolved for every mode except loading.
    if (Mode != ENgMode.e_NG_Loading)
      EvolveBase(true);
    if (Mode != ENgMode.e_NG_Manual)
      CToo.m_Ini.SetValue("WT_Sav", "InMatch", 0d);
    Debug.LogFormat("==> Starting new game (Diff = {0:D} ; Female = {1:D}; Year = {2:D}; Rank = {3:D})\n", m_Global.Difficulty, m_WTA, m_Global.StartYear, Tmp);
  }

  internal static bool NoPotential(ESkill SkillNum)
  {
    return !m_HavePotential[(int)SkillNum];
  }

  /// <summary>
  /// Sets a player's starting skills, trained potentials and cash according to CGame.m_TE, the game
  /// mode, the junior flag and whether the player is new.
  /// </summary>
  internal void InitSkillsAndPotentials(int PlayerNum, bool Junior, bool CreatePlayer = true)
  {
    SPlayerTour PX = GetPlayerTour(PlayerNum);
    CPlayerBnk BX = GetPlayerBnk(PlayerNum);
    CCoach.SHumanExtra HEx = GetHumanExtra(PX);

    HEx.StartedTour = Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro;
    if (CGame.m_TE)
    {
      if (CreatePlayer && m_GameMode == EGameMode.e_Career)
      {
        float StartPercent = CToo.m_Ini.GetFloat("WT_Intern", Junior ? "StartAvrPercentJunior" : "StartAvrPercent", 5);
        // StartX is the gap on the exponential scale between twice the start percent and the start
        // percent. Skills with train mode 2 add it to Skill[35] instead of the plain percent.
        float StartX = CPlayerBnk.GetExponentialPoint(StartPercent * 2) - CPlayerBnk.GetExponentialPoint(StartPercent);
        BX.Skill[35] = 0f;
        for (int S = 0; S < 42; S++)
          if (CPlayerBnk.m_SkillTrainMode[S] <= 0)
          {
            if (S == 18)
              BX.Skill[S] = Junior ? 15f : 35f;
          }
          else
          {
            BX.Skill[S] = StartPercent;
            BX.Skill[35] += CPlayerBnk.m_SkillTrainMode[S] == 2 ? StartX : StartPercent;
          }
      }
    }
    else
    {
      float StartSkill = CToo.m_Ini.GetFloat("WT_Intern", Junior ? "StartAvrPercentJunior" : "StartAvrPercent", 5);
      // Outside m_TE, juniors start every skill at half the difficulty level. Pros start at the
      // INI percent plus a bonus scaled by Talent[15] as a percentage of es_RestBaseRate.
      float DB = Junior ? m_Global.Difficulty * 0.5f : StartSkill + es_RestBaseRate * BX.Talent[15] * 0.01f;
      for (int S = 0; S < 42; S++)
        BX.Skill[S] = DB;
      BX.Skill[35] = 0f;
    }

    // These three skills are reset to the same values on every path.
    BX.Skill[26] = 0f;
    BX.Skill[24] = BX.Skill[25] = 100f;

    if (Junior)
    {
      for (int S = 0; S < 42; S++)
        HEx.TrainedPotential[S] = NoPotential((ESkill)S) ? 100 : 20;
    }
    else if (CreatePlayer)
    {
      for (int S = 0; S < 42; S++)
        HEx.TrainedPotential[S] = 100f;
    }
    else
    {
      BX.ComputePotentials(true);
      for (int S = 0; S < 42; S++)
        HEx.TrainedPotential[S] = Mathf.LerpUnclamped(100f, BX.Potential[S], (3f - m_Global.Difficulty) * es_MinSat + 1);
    }

    HEx.StartedTour = Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro;
    HEx.SwitchedToPro = !Junior;
    // A nonzero Talent[14] gives the rich-kid cash even to juniors; other juniors start with 0.
    HEx.Cash = BX.Talent[14] != 0 ? m_StartCashRichKid : Junior ? 0 : m_StartCash;
  }
}
