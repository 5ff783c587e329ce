/*
 * Declares the World Tour's shared state as fields of the partial CWorldTour: tuning constants,
 * per-tour pairs indexed [0] for ATP and [1] for WTA, scratch buffers of the match simulation, and
 * the read-only tables of styles, skills, surfaces and calendars. Most tables are literals; the
 * larger ones come from the private static builders at the end, which run as field initializers. A
 * builder that reads another static field relies on that field being declared above it in this
 * piece. The constructor then allocates the members that other pieces declare, sets the -1 markers
 * and clears the pooled records.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The World Tour's field block: the members that the other pieces use and no piece declares, with the sizes
// their uses need, and the constructor that allocates the tour's arrays.
internal partial class CWorldTour
{
    // ----- Constants (the values the pieces use them with)
    internal const int es_ATP_FallingAge = 30;          //!< age where an ATP player starts falling; also the coach's own team slot
    internal const int es_WTA_PoorRank = 50;
    internal const int es_MaxInjury = 32;               //!< max injuries in Ini/Injury.Ini; also the two-handed forehand talent
    internal const int es_OldAgeWTA = 26;               //!< also the size of the active outfit entries (LoadPlayerIni)
    internal const int es_MaxTravelZone = 250;          //!< travel zones of Ini/Money.Ini [Plane]
    internal const int es_OffTime = 2;
    internal const int es_MaxCountry = 250;
    /// <summary>
    /// Sizes the per-ground tables m_GroundToSpeed, m_IconGround and m_GroundToSurfaceType, 520
    /// entries each.
    /// </summary>
    internal const int es_MaxGround = 520;
    /// <summary>
    /// Sizes each tour's row of m_TeamRace and the shared m_TeamWeek.
    /// </summary>
    internal const int es_MaxTeamRace = 200;
    internal const int es_MaxTrainer = 80;              //!< m_Trainer[es_MaxTrainer] is the coach himself
    internal const int es_NbWeekLookingForCoach = 10;
    internal const int es_NbResultForRankingWTA = 16;
    internal const int es_HiddenCoachCenterCourt = 500;
    internal const int es_WorstRank = 1500;
    internal const int es_WorstJuniorRank = 1000;
    internal const int es_MinCloneRank = 100;
    internal const int es_BaseRallyPoint = 500;
    internal const float es_MinSat = 0.25f;
    internal const float es_RestBaseRate = 10f;
    internal const float es_Coach_MaxLuckBonus = 0.5f;
    internal const float es_Coach_MaxBusinessBonus = 0.2f;
    internal const string es_HeaderLabel = "TEM2SAV2b";
    internal const string es_MainOutfitEntry = "Outfit";
    internal static readonly string[] es_OutfitEntry = { "Outfit", "OutfitTE4" };
    internal const int MAX_MATCH_PER_TOURNAMENT = 130;
    internal const int es_NbH2hCache = 4;
    /// <summary>
    /// Number of play styles; tables that also carry the doubles specialists' row are sized
    /// es_NbStyle + 1, as in NewTacticEfficiency, NewBonusSkill and NewDefaultSkill.
    /// </summary>
    internal const int es_NbStyle = (int)EPlayStyle.e_Nb;

    // Continental zones of Text/Countries_*.txt (the file's zone column is 1 based)
    internal enum Zone
    {
        /// <summary>
        /// Zero based here, so the file's zone column value n is Zone n - 1: column 1 is e_Zone_EUR
        /// and column 8 is e_Zone_AUS.
        /// </summary>
        e_Zone_EUR = 0,
        e_Zone_SCD,
        e_Zone_RUS,
        e_Zone_NAM,
        e_Zone_BRE_SA,
        e_Zone_AFR,
        e_Zone_ASI,
        e_Zone_AUS,
    }

    // ----- Random
    internal static CRandom m_Random = new CRandom();
    internal static CRandom m_TmpRandom = new CRandom();

    // ----- Sort (read by the rank comparers)
    internal static int g_SortC;
    internal static int g_SortR;
    internal static ETour g_SortTour;
    internal System.Collections.IComparer m_RankComparer = new CRankComparer();
    internal System.Collections.IComparer m_TeamRankComparer = new CTeamRankComparer();

    // ----- Bank (per tour: [0] = ATP, [1] = WTA)
    internal bool m_WtaTour;
    internal int m_Wind;
    internal EGameMode m_GameMode;
    internal CPlayerBnk[] m_PlayerBnk;
    internal CPlayerBnk[] m_PlayerBnkBak;
    /// <summary>
    /// Only the outer pair is allocated; each tour's row stays null until it is assigned.
    /// </summary>
    internal CPlayerBnk[][] m_PlayerBnkAll = new CPlayerBnk[2][];
    internal SPlayerTour[] m_PlayerTour;
    internal SPlayerTour[] m_PlayerTourBak;
    internal STournamentBnk[] m_TourBnk;
    internal STournamentBnk[][] m_TourBnkAll = new STournamentBnk[2][];
    /// <summary>
    /// Two tours of 100 categories each.
    /// </summary>
    internal SCategory[][] m_CategoryAll = CArray.New<SCategory>(2, 100, true);
    /// <summary>
    /// One checksum per tour and year; the field initializer reads m_MaxYear, so that member must
    /// be static or const.
    /// </summary>
    internal ulong[][] m_TourBnkCrc = CArray.New<ulong>(2, m_MaxYear);
    internal int m_TourBnkYear;
    internal int m_NbPlayerBnk;
    internal int m_NbPlayerBnkBase;
    internal int m_NbPlayerTotal;
    internal int m_NbPlayerTotalBak;
    internal int m_NbCreatedHuman;
    internal int m_MaxActivePlayer;
    internal int m_MaxPlayerTotalBak;
    internal int m_MaxTournament = 300;
    internal int m_NbActiveJunior;
    internal short[] m_pActivePlayerBak;
    internal int[] m_FirstYear = new int[2];
    internal int[] m_LastYear = new int[2];
    internal int[] m_NbPureJuniorPerYear = new int[2];
    internal int[] m_FreePlayerSlotsAll = new int[2];
    internal int[] m_NbPlayerBnkAll = new int[2];
    internal int[] m_NbPlayerTotalAll = new int[2];
    internal int[] m_MaxActivePlayerAll = new int[2];
    internal int[] m_MaxPlayerTotalAll = new int[2];
    internal int[] m_MaxTournamentAll = new int[2];
    internal int[] m_NbTournamentAll = new int[2];
    internal int[] m_NbModdedBase = new int[2];
    /// <summary>
    /// Both tours start at the same bank version.
    /// </summary>
    internal int[] m_BankVersion = { (int)EVersion.e_LIVE2502, (int)EVersion.e_LIVE2502 };
    internal bool[] m_BaseTourIni = new bool[2];
    internal bool[] m_DynamicOutfit = new bool[2];
    internal int[][] m_AutoWatchPlayerMatch = new int[2][];
    internal EModdingStatus[][] m_BankModStatus = CArray.New<EModdingStatus>(2, (int)EBank.e_Nb);
    internal CSavCheck[][] m_SavCheck = CArray.New<CSavCheck>(2, 2, false);   //!< [Wta][0: the current banks, 1: v1], made on first use
    internal ulong[] m_SavTrnCrc;
    /// <summary>
    /// ATP files by default, matching m_WtaTour's default of false.
    /// </summary>
    internal string m_CurrentPlayerIni = "Ini/Players.ATP.Ini";
    internal string m_CurrentTourName = "Ini/Tour.ATP.Ini";
    internal STournamentBnk m_LastTrnBnk;
    internal int m_LastTrnBnkIndex;
    /// <summary>
    /// [0] ATP, [1] WTA, like the other per-tour pairs in this section.
    /// </summary>
    internal string[] m_TourSection = { "WT_StaticATP", "WT_StaticWTA" };
    internal string[] m_RankingEntry = { "WT_RankingATP", "WT_RankingWTA" };
    internal static readonly string[] m_TourTypeName = { "Main tour", "Challengers", "Futures", "Juniors" };
    internal Dictionary<string, CTooIni.CEntry>[][] m_DavisCupCountryList = CArray.New<Dictionary<string, CTooIni.CEntry>>(2, 2);
    internal CTooIni.CSection m_StadiumNameToNum;        //!< section 'Stadium name = number' when the stadiums are named

    // ----- Save
    internal SSaveHeader m_SaveHeader = new SSaveHeader();
    internal string[] m_LastSavedGame = new string[4];
    internal bool m_PrevSavedGameWta;
    internal bool m_Locked;
    internal bool m_InProcess;
    internal bool DriveInfoAvailable = true;
    internal uint m_StartedWithSubBuild;
    internal CTooFile m_MemoryFile;
    internal bool[] m_ChunkUsed = new bool[32];
    internal static uint[] m_Crc = new uint[4];
    internal static ulong[] m_SingleCrc = new ulong[1];
    internal SMasterResult m_DummyMasterResult = new SMasterResult();
    internal string m_PerfDef;
    internal static readonly char[] m_ScramblingLetter = { 'a', 'e', 'e', 'i', 'i', 'o', 'o', 'u', 'u', 'a', 'b', 'd', 'd', 'b', 'm', 'n', 'n', 'm', 's', 'z', 'z', 's' };
    internal static readonly string[] ConvertCountryCode_CountryToCountry = { "UK", "GB", "EN", "GB", "SU", "RU", "YU", "RS", "CS", "CZ", "DD", "DE" };

    // ----- Players, ranking
    internal CRank2Player[][] m_SortedPlayer = new CRank2Player[8][];
    internal int[] m_SortingPlayer;
    /// <summary>
    /// Indexed by ranking sort kind, then by three two-way choices.
    /// </summary>
    internal short[,,,] m_LastWeekSorted = new short[(int)ERankingSort.e_RS_Max, 2, 2, 2];
    /// <summary>
    /// ATP and WTA rows of es_MaxTeamRace (200) teams each; the constructor calls Clear on every
    /// team.
    /// </summary>
    internal SRaceTeam[][] m_TeamRace = CArray.New<SRaceTeam>(2, es_MaxTeamRace, true);
    internal sbyte[] m_TeamWeek = new sbyte[es_MaxTeamRace];
    internal static SRaceTeam m_NewTeam = new SRaceTeam();
    /// <summary>
    /// Sixteen records, each cleared by the constructor.
    /// </summary>
    internal SWasHuman[] m_WasHuman = CArray.New<SWasHuman>(16, true);
    internal short[] m_pFilteredPlayer;
    internal int m_NbFilteredPlayer = -1;
    internal string m_PlayerFilterSearch = string.Empty;
    internal int m_FilterCompet = -1;
    internal int m_FilterRanking = -1;
    internal EGetPlayerRankingInfo m_FilterMode;
    internal int m_FilterSort = -1;
    internal ETour m_FilterTour = ETour.e_Tour_All;
    internal int m_FilterCountry = -2;
    internal short[] m_pRetiredPlayer;
    internal int m_NbRetiredPlayer;
    internal int m_NbRetiredPlayerLastQueriedYear = -1;
    internal int m_RetiredPlayerSort = -1;
    internal int m_RetiredPlayerSortCompet = -1;
    internal int m_RetiredPlayerSortH2H = -1;
    internal int[] m_pSortedCountry;
    internal int[] m_NbPlayerPerCountry;
    internal int[] m_NbPlayerSortCountry;
    internal short[] m_PerfRank = { 1, 10, 20, 50, 100, 200, 500 };     //!< the rank each EPerformance (e_Perf_Rank1...) stands for
    internal static SRankDb[] m_pRankDb = new SRankDb[2];
    /// <summary>
    /// Two tours by 53 week slots.
    /// </summary>
    internal static int[,] m_RankOlderWeek = new int[2, 53];
    /// <summary>
    /// Row 1 repeats row 0 entry by entry with the Ptn prefix, so both rows must keep the same
    /// length (13) and order.
    /// </summary>
    internal static readonly string[][] m_RankInfoEntry =
    {
        new[] { "Name", "NameS", "NameVS", "Country", "Country3L", "TrainingHour", "Human", "CoachGoal", "CoachCommission", "GoalRank", "DropRank", "GoalCompet", "GoalJunior" },
        new[] { "PtnName", "PtnNameS", "PtnNameVS", "PtnCountry", "PtnCountry3L", "PtnTrainingHour", "PtnHuman", "PtnCoachGoal", "PtnCoachCommission", "PtnGoalRank", "PtnDropRank", "PtnGoalCompet", "PtnGoalJunior" },
    };
    internal int m_PoorRank = 100;
    internal int m_FallingAge = es_ATP_FallingAge;
    internal int m_MinRetiringAge = 33;
    internal int m_OldAge = 28;
    internal int m_StartAge = 18;
    internal float m_MaxPotentialAt14 = 20f;

    // ----- Countries, names
    internal int m_NbCountry;
    internal int m_UsaCountry = -1;
    internal int m_UsaNamePlayerIndex;
    /// <summary>
    /// One dictionary slot per EFindCountry kind; only the array is allocated here, each dictionary
    /// starts null.
    /// </summary>
    internal Dictionary<string, int>[] m_CountryToIndex = new Dictionary<string, int>[(int)EFindCountry.e_Nb];
    internal int[] m_NameLeft = new int[2];
    internal int[][] m_NameIndicence = CArray.New<int>(2, 2);
    internal string[] m_RandomName = new string[(int)EName.e_Nb];
    internal int[] m_RandomNameSource = new int[(int)EName.e_Nb];
    internal short[] m_NewYearCountry = new short[128];
    internal int[] m_DavisBestPlayer = new int[2];
    internal int[] m_DavisBestRankPerYear = new int[2];
    internal int[,] m_DavisAllNbRound = new int[2, 2];
    internal bool m_InDavisMatch;
    // colours allowed per zone for the shirts ([zone, preset], 0 = not allowed; preset 0 = the dark colours)
    internal int[,] m_ColorPerZone = NewColorPerZone();
    internal bool[] m_ShoesDefaultHueIsForGirl = { false, false, false, true, false, false, true, false };

    // ----- Calendar, tournaments
    internal STournamentWeek[][] m_TournamentOfNextWeek = CArray.New<STournamentWeek>(es_MaxTournamentPerWeek, 2, true);
    internal STournamentWeek[] m_TournamentResultCache = CArray.New<STournamentWeek>(8, true);
    internal int[][] m_pNextIn = new int[2][];
    /// <summary>
    /// Two by two by es_MaxTournamentPerWeek, like m_Wildcard below.
    /// </summary>
    internal int[][][] m_NbPlayerIn = CArray.New<int>(2, 2, es_MaxTournamentPerWeek);
    internal int[][][] m_Wildcard = CArray.New<int>(2, 2, es_MaxTournamentPerWeek);
    internal int[] m_Trn = new int[es_MaxTournamentPerWeek];
    internal int[] m_TrnInWeek = new int[es_MaxTournamentPerWeek];
    internal EDavisCupDraw m_TrnInWeekDavisQualif = EDavisCupDraw.e_None;
    internal int[] m_OtherQualif = new int[es_MaxTournamentPerWeek];
    internal static bool[] m_OtherQualifCompet = new bool[2];
    internal static bool[] m_Available = new bool[2];
    internal static int[] m_QualifRank = new int[2];
    internal int[] m_PlayerQueue = new int[128];
    internal int[] m_ReSeed = new int[128];
    internal SMatch[] m_BaseDraw = CArrayTe.NewSMatch(64);
    // The Masters' group stage (FillPlayerInDraw), one row a match day: [0] the seed (1-based) put in each slot of the
    // 1st day (slots 0-3: group seeds 1, 4, 5, 8; slots 4-7: 2, 3, 6, 7), then the 1st day's slot each slot of the
    // 2nd and 3rd days takes, so that each player meets the 3 others of his group
    internal int[,] m_DrawMasters = { { 1, 8, 4, 5, 2, 7, 3, 6 }, { 0, 2, 1, 3, 4, 6, 5, 7 }, { 0, 3, 1, 2, 4, 7, 5, 6 } };
    internal bool m_SwapSeeds = true;
    internal bool[] m_ForcedTrn = new bool[2];
    internal short[] m_LastD = new short[2];
    internal bool[] m_HumanPlanned = new bool[2];
    internal bool[] m_ClearTrn = new bool[2];
    internal bool[][] m_HumanNotRankedWellEnough = CArray.New<bool>(2, 9);
    internal int m_ShowTrnBoard = -1;
    internal int[] m_TeamP = new int[2];
    internal bool m_MenuDrawPrevQualif;
    internal int m_MenuDrawPrevTrnNum = -1;
    /// <summary>
    /// Eight rows from NewPlayDay, picked by the number of rounds minus one.
    /// </summary>
    internal long[,] m_PlayDay = NewPlayDay(false);
    internal long[,] m_PlayDay2WeekDouble = NewPlayDay(true);
    internal long[] m_PlayDayDavis = { 0x0000000000010000L, 0x0000000001000000L, 0x0000000000100000L, 0x0000000000100000L }; // singles: 1st rubbers on friday, reverse ones on sunday; doubles on saturday
    internal long[] m_PlayDayMasters = { 0x0000000111111111L, 0x0000001111111111L };
    internal static readonly int[] m_TrnStyleToMaxRank = { 0, 10, -1, -1, -1, 30, 60, 150, 300, 600 };
    internal static readonly string[] GetWeek_MonthName = { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" };
    /// <summary>
    /// February has 28 days here; the table holds no leap day.
    /// </summary>
    internal static readonly int[] m_MonthLength = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    internal ulong m_SchoolWeek;

    // ----- Menus
    internal float[] m_WaitMenuParam = new float[4];
    /// <summary>
    /// Nine slots, set to -1 by the constructor, like m_PartnerRemoved's nine flags.
    /// </summary>
    internal int[] m_PlayerInMenu = new int[9];
    internal bool[] m_PartnerRemoved = new bool[9];
    /// <summary>
    /// One name per EMenu value up to e_Menu_NewTrainer, built by NewMenuName.
    /// </summary>
    internal string[] m_MenuName = NewMenuName();
    internal SCareer[] m_MenuCareer = CArrayTe.NewSCareer(52);
    internal SReview[][] m_MenuReview = CArrayTe.NewSReview(2, 2);
    internal int m_MenuCareerPlayerNum = -1;
    internal int m_MenuCareerShowYear = -1;
    internal int m_MenuCareerCompetition = -1;
    internal string m_pSection = "WorldTour";
    internal CCodeText m_pCoachCenter;
    /// <summary>
    /// Thirteen entries, the last one the total.
    /// </summary>
    internal static readonly string[] m_AccountingEntry =
    {
        "PlayEarning", "SponsorEarning", "Federation", "Taxes", "PayCoach", "Team", "Plane", "Hotel", "Equipment",
        "BasicNeeds", "BankAgio", "Leisure", "Total",
    };
    internal SOutfitCfg m_FakeCfg = new SOutfitCfg();

    // ----- Coach, team, money
    internal CCoach[] m_Coach;
    internal int m_CurrentCoach;
    /// <summary>
    /// es_MaxTrainer + 1 entries (81), so indices 0-79 are the ordinary trainers and index 80 the
    /// coach.
    /// </summary>
    internal STrainer[] m_Trainer = CArray.New<STrainer>(es_MaxTrainer + 1, true);
    internal int m_NbTrainer;
    /// <summary>
    /// Sized by es_MaxInjury (32), the most injuries the injury file can list.
    /// </summary>
    internal SInjury[] m_Injury = CArray.New<SInjury>(es_MaxInjury, true);
    internal byte m_InjuryMinWeek;
    internal byte m_InjuryMaxWeek;
    /// <summary>
    /// 25 sponsors and, below, 25 objectives.
    /// </summary>
    internal SSponsor[] m_Sponsor = CArray.New<SSponsor>(25, true);
    internal SObjective[] m_Objective = CArray.New<SObjective>(25, true);
    /// <summary>
    /// A full square over the travel zones: 250 by 250 = 62,500 shorts, 125,000 bytes.
    /// </summary>
    internal short[,] m_TravelPrice = new short[es_MaxTravelZone, es_MaxTravelZone];
    internal short m_BaseHotelPrice;
    internal int m_StartCash;
    internal int m_StartCashRichKid;
    internal float m_BankAgio;
    internal int m_EquipmentMul;
    internal float m_EquipmentAdd;
    internal int m_BasicNeedsMul;
    internal float m_BasicNeedsAdd;
    internal int m_LeisureMul;
    internal float m_LeisureAdd;
    internal float m_JuniorExpenseMul;
    internal int m_JuniorFunding;
    internal int m_JuniorFundingAdd;
    internal float m_PhysioRestScale;
    internal CCoach.SHumanExtra m_CpuExtra = new CCoach.SHumanExtra();
    /// <summary>
    /// Four classes: the first at the full rate, then 0.75, 0.5 and 0.35.
    /// </summary>
    internal static readonly float[] PayPlaneTicket_ClassToRate = { 1f, 0.75f, 0.5f, 0.35f };
    /// <summary>
    /// Six entries whose names end in 0 to 5, like m_MulSkillDiff and m_DropDiff.
    /// </summary>
    internal static readonly string[] m_CoachDiff = { "CareerScoreDiff0", "CareerScoreDiff1", "CareerScoreDiff2", "CareerScoreDiff3", "CareerScoreDiff4", "CareerScoreDiff5" };
    internal float[] m_EogScoreCoeff = { 1f, 1f, 1f, 1f, 1f, 1f };   //!< EEndOfGame
    // tournament type (ETypeRank) -> money coefficient, and rank -> the tournament type it plays ({rank, type}, ends with -1)
    internal static readonly float[] m_TrnRankToCoeff = { 4f, 2.5f, 2f, 1.5f, 1.5f, 1.2f, 1f, 0.5f, 0.25f, 0.15f };
    /// <summary>
    /// Rank bounds ascend: 10, 30, 60, 120, 250, 500, 30000. A row's type indexes m_TrnRankToCoeff:
    /// the row {60, 5} gives type 5 and coefficient 1.2, the row {30000, 9} type 9 and 0.15.
    /// </summary>
    internal static readonly int[,] m_RankToTrnRank = { { 10, 0 }, { 30, 2 }, { 60, 5 }, { 120, 6 }, { 250, 7 }, { 500, 8 }, { 30000, 9 }, { -1, 9 } };

    // ----- Training, skills
    internal STrainTe m_TrainTe = new STrainTe();
    internal CSchedule m_TrainingSchedule = new CSchedule();
    internal ETrainingSchedule m_TrainingScheduleState;
    /// <summary>
    /// Four slots each, null until filled.
    /// </summary>
    internal static readonly string[] m_TrainingSlot = new string[4];
    internal static readonly string[] m_TrainingSlotGoal = new string[4];
    internal static readonly string[] m_TrainingSlotSkillGoal = new string[4];
    internal static readonly string[] m_MulSkillDiff = { "MulSkillDiff0", "MulSkillDiff1", "MulSkillDiff2", "MulSkillDiff3", "MulSkillDiff4", "MulSkillDiff5" };
    internal static readonly string[] m_DropDiff = { "DropDiff0", "DropDiff1", "DropDiff2", "DropDiff3", "DropDiff4", "DropDiff5" };
    internal float[] m_DimAll = new float[3];
    // ETrainingType of each skill (1 physical, 2 mental, 3 technic, 0 = doesn't drop)
    internal static readonly int[] m_DropSkill =
    {
        3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 0,
        1, 1, 1, 1, 1, 0, 0, 0,
        2, 2, 2, 2, 2, 2, 0, 0, 0, 0,
        0, 0, 0, 0, 0,
    };
    /// <summary>
    /// One value per skill.
    /// </summary>
    internal float[] m_SkillBeforeDrop = new float[(int)ESkill.e_Nb];
    /// <summary>
    /// NewSkillFlags(0, 17) sets skills 0 to 17 inclusive, 18 flags; m_HavePotential below covers 0
    /// to 23, 24 flags.
    /// </summary>
    internal static readonly bool[] m_CanTrainInPracticeMatch = NewSkillFlags(0, 17);
    internal static readonly bool[] m_HavePotential = NewSkillFlags(0, 23);
    /// <summary>
    /// Static and not read-only: all false until set.
    /// </summary>
    internal static bool[] m_SkillAffectedByFormOfDay = new bool[(int)ESkill.e_Nb];
    internal static readonly int[] m_SkillToCopyBack = { 24, 25, 26, 35, 37, 38, 39, 40, 41 };
    internal static readonly int[] m_SpecialSkill = { 10, 11, 12, 13, 14, 15, 16, 17, 36 };    // the last one is the double spirit
    internal static readonly int[] m_DoublesSpecialistSkill = { 9, 14, 15, 16, 17, 22 };
    /// <summary>
    /// Five skills raised and three lowered.
    /// </summary>
    internal static readonly ESkill[] m_DoubleSpecialist_Raise = { ESkill.e_ForehandVolley, ESkill.e_BackhandVolley, ESkill.e_NetPresence, ESkill.e_Return, ESkill.e_Reflexes };
    internal static readonly ESkill[] m_DoubleSpecialist_Lower = { ESkill.e_Stamina, ESkill.e_Forehand_Consistency, ESkill.e_Backhand_Consistency };
    internal float m_TrainTechnicSkillOldAgeDrop;
    internal float m_MaxPhysicalDrop;
    internal float m_RiskInjuryOldAgeIncrease;
    internal float m_RestRate = 40f;
    internal float m_JuniorPotentialScale;
    internal float m_JuniorTravelTirednessScale;
    internal int m_XpForNormalRound;
    internal int m_XpForLoss;
    internal int m_XpPerWeekForJunior;
    internal bool m_TrainingMatch;
    internal ECAnInjury m_CanInjury = ECAnInjury.e_CI_On;

    // ----- Talents, styles (tables per EPlayStyle; the row es_NbStyle is the doubles specialists')
    internal static readonly string[] m_TalentEntry =
    {
        "EarlyBall", "BallFeeling", "FastLearner", "InjuryResistance", "ServiceSlice", "ServiceTopSpin", "ServiceTwist", "Slice",
        "Champion", "Chameleon", "GlobeTrotter", "SpinnyBH", "FlatBH", "Elderly", "RichKid", "Prodigy", "Upsetter", "SurfaceSwitcher",
    };
    internal static readonly int[] m_TalentToStar = { 2, 2, 3, 2, 1, 1, 1, 1, 3, 2, 1, 1, 1, 2, 1, 3, 2, 2 };
    /// <summary>
    /// Together with the forbidden list below, splits the 18 talents 0-17 with no overlap (8
    /// allowed, 10 forbidden), so a new talent needs a place in one of them and an entry in
    /// m_TalentToStar.
    /// </summary>
    internal static readonly int[] m_TalentListAllowedOnline = { 0, 1, 4, 5, 6, 7, 11, 12 };
    internal static readonly int[] m_TalentListForbiddenOnline = { 2, 3, 8, 9, 10, 13, 14, 15, 16, 17 };
    /// <summary>
    /// Nine styles, same order in both name tables.
    /// </summary>
    internal static readonly string[] m_StyleNumToText = { "defender", "bulldog", "powerbaseliner", "counterpuncher", "puncher", "varied", "allrounder", "volleyer", "counter" };
    internal static readonly string[] m_StyleNumToNiceText = { "Defender", "Bulldog", "PowerBaseliner", "CounterPuncher", "Puncher", "Varied", "AllRounder", "Volleyer", "Counter" };
    internal static readonly float[] m_StyleToTopSpin = { 70, 65, 55, 60, 40, 50, 45, 30, 55 };
    internal static readonly float[] m_StyleToFavGroundSpeed = { -0.6f, -0.4f, 0.1f, -0.3f, 0.5f, 0f, 0.2f, 0.7f, -0.2f };
    internal static readonly float[] m_StyleToMinDoublesSpiritBonus = { -5, -5, 0, 0, 5, 5, 10, 15, 0 };
    /// <summary>
    /// Ten values, one more than the nine-value style tables such as m_StyleToTopSpin;
    /// m_VolleyTrainingBonus also has ten.
    /// </summary>
    internal static readonly float[] m_StyleToSpeeding = { -4f, -3f, 1f, -2f, 3f, 0f, 1f, 4f, -1f, 2f };
    internal static readonly float[] m_AdjustDouble = { 0.5f, 0.6f, 0.8f, 0.7f, 1f, 1.2f, 1.3f, 1.5f, 0.8f };
    internal static readonly float[] m_VolleyTrainingBonus = { 0f, 0f, 0.05f, 0f, 0.1f, 0.1f, 0.15f, 0.25f, 0f, 0.2f };
    // efficiency of a player of style [s] playing the tactic [t]
    internal static readonly float[,] m_StyleToTacticEfficiency = NewTacticEfficiency();
    // skill bonus of each style ([style, skill], also read by the 3d players: > 0 = the style's strong skills)
    internal static int[,] m_BonusSkill = NewBonusSkill();
    // default skills of a new player per style: [style, 0, skill] = mean, [style, 1, skill] = spread (0 = fixed)
    internal static readonly int[,,] g_DefaultSkill = NewDefaultSkill();
    /// <summary>
    /// One row of three saving modes, the first keeping 0.88 of the form.
    /// </summary>
    internal static float[,] m_EnergySave = { { 0.88f, 0.94f, 0.97f } };    //!< form of day kept per energy saving mode
    internal float[] m_NeededEnergy = { 45f, 30f };                         //!< per competition, below it a cpu saves energy

    // ----- Surfaces (per surface type: clay, grass, synthetic, hard, indoor)
    internal sbyte[] m_GroundToSurfaceType = NewGroundToSurfaceType();
    internal float[] m_GroundToSpeed = new float[es_MaxGround];
    internal int[] m_IconGround = new int[es_MaxGround];
    /// <summary>
    /// In the section's order: clay -0.6 is the slowest, grass 0.7 the fastest, hard 0.
    /// </summary>
    internal static readonly float[] m_SurfaceTypeSpeed = { -0.6f, 0.7f, 0.3f, 0f, 0.4f };
    // [sign of the speed (slow, fast), skill]: service skills scale, the others get a bonus per unit of speed
    internal static readonly float[,] m_BonusGroundPerSkill = NewBonusGroundPerSkill();
    // tables over the surface speed (slow, mid slow, normal, mid fast, fast), read by GetSurfaceScale
    internal static readonly float[] m_SecondPerSurfPoint = { 44f, 40f, 36f, 32f, 28f };
    internal static readonly float[] m_GMS_AceRatePerSurf = { 0.5f, 0.75f, 1f, 1.4f, 1.8f };
    internal static readonly float[] m_GMS_SurfToVolley = { 0.6f, 0.8f, 1f, 1.25f, 1.5f };
    internal static readonly float[] m_GMS_SurfToWinner = { 0.8f, 0.9f, 1f, 1.1f, 1.25f };
    internal static readonly float[] m_GMS_StyleToWinner = { 0.7f, 0.9f, 1.25f, 0.8f, 1.3f, 1f, 1.1f, 1.2f, 0.9f };
    internal static readonly float[] m_GMS_OtherStyleToFault = { 0.8f, 0.9f, 1.2f, 0.9f, 1.25f, 1f, 1f, 1.1f, 0.9f };
    internal static readonly float[] m_GMS_StyleToVolleyOnServer = { 0.02f, 0.03f, 0.05f, 0.03f, 0.08f, 0.08f, 0.12f, 0.3f, 0.04f };
    internal static readonly float[] m_GMS_StyleToVolleyOnReturn = { 0.01f, 0.02f, 0.03f, 0.02f, 0.05f, 0.05f, 0.07f, 0.15f, 0.02f };
    internal float m_WomanServeEfficiency;
    internal float m_DoublesNormCoeff;
    internal static float[] m_RoundBonusGround = new float[(int)ESkill.e_BG_Max];

    // ----- Match simulation
    internal SMatchInfo m_Mi = new SMatchInfo();
    /// <summary>
    /// Four match players, matching m_Index, m_BonusFlag and m_MatchPlayerStyle.
    /// </summary>
    internal CMatchPlayer[] m_Mp = CArray.New<CMatchPlayer>(4, true);
    internal int[] m_Index = new int[4];
    internal int[] m_PlayerRank = new int[2];
    internal float[] m_NormedForce = new float[3];
    internal int[] m_BonusFlag = new int[4];
    internal static readonly string[] m_BonusEntry = { "BonusHome", "BonusFavGround", "MalusGround", "BonusUpsetter", "BonusChampion" };
    internal EPlayStyle[] m_MatchPlayerStyle = new EPlayStyle[4];
    internal CStat[] m_MatchStat = CArray.New<CStat>(2, true);
    internal CStat[] m_MR_MatchStat = CArray.New<CStat>(2, true);
    internal int[] m_MR_PointWon = new int[2];
    internal int[] m_GS_NbSet = new int[2];
    internal int[] m_GS_NbTieBreak = new int[2];
    internal float[] m_ServerChance = new float[2];
    internal float[] m_VolleySkill = new float[2];
    internal float[] m_AntiVolleySkill = new float[2];
    internal int[] m_TotalNormalPointOnServe = new int[2];
    /// <summary>
    /// Two by two, like m_VolleyRate.
    /// </summary>
    internal float[,] m_RallyWeight = new float[2, 2];
    internal float[,] m_VolleyRate = new float[2, 2];
    internal static int[] m_RoundSetWon = new int[2];
    internal static int[] m_RoundPointWon = new int[2];
    internal static int[] m_PlayerIndex = new int[4];
    internal SMatch m_pCurrentMatch;
    internal int[] m_pCurrentSetWon;
    internal int m_CurrentMatchId = -1;
    internal EHumanMatch m_HumanMatch;
    internal EInMatch m_InMatch;
    internal bool m_HumanDoQualif = true;
    internal float m_RoundStress;
    internal float m_StressLowering = 1f;
    internal int m_StressMinDiff = 1;
    internal float m_SurfaceLowering = 0.2f;
    internal float m_ConcentrationScale;
    internal float m_InconstancyMul;
    internal float m_InconstancyAdd;
    internal float m_GoodInconstancyScale;
    internal float m_GoodDayRate = 0.1f;
    internal float m_CrowdDensity;
    internal int m_MinPointForWildcard = 15;
    // skills of the shots that end a point, weighted (match statistics)
    internal static readonly CWeightedSkill[] WinnerSkill = { WS(ESkill.e_Forehand_Power, 3), WS(ESkill.e_Backhand_Power, 2), WS(ESkill.e_Forehand_Precision, 2), WS(ESkill.e_Passing, 1) };
    internal static readonly CWeightedSkill[] FaultSkill = { WS(ESkill.e_Forehand_Consistency, 3), WS(ESkill.e_Backhand_Consistency, 3), WS(ESkill.e_Concentration, 1), WS(ESkill.e_Constancy, 1) };
    internal static readonly CWeightedSkill[] VolleyList = { WS(ESkill.e_ForehandVolley, 3), WS(ESkill.e_BackhandVolley, 3), WS(ESkill.e_NetPresence, 2), WS(ESkill.e_Smash, 1) };
    internal static readonly CWeightedSkill[] AntiVolleyList = { WS(ESkill.e_Passing, 3), WS(ESkill.e_Lob, 2), WS(ESkill.e_Return, 1), WS(ESkill.e_Speed, 1) };
    /// <summary>
    /// Bits 0 to 4 give flags 1, 2, 4, 8 and 16, five entries as in m_BonusEntry; WB(2, 0, 3)
    /// carries no winner weight and a forced fault weight of 3.
    /// </summary>
    internal static readonly CWeightedBonus[] BonusFlag =
    {
        WB(0, 2, 1), WB(1, 3, 1), WB(2, 0, 3), WB(3, 2, 0), WB(4, 3, 1),
    };

    // ----- Strike animations and grunts (from Tennis.Ini)
    internal static bool m_OutfitBnkInitialized;
    internal static int m_NbForehand;
    internal static int m_NbForehand2H;
    internal static int m_NbBackhand;
    internal static int m_NbBackhand2H;
    internal static int m_NbService;
    internal static int m_NbSliceBH;
    internal static int m_NbReturn;
    internal static int g_NbGruntMale;
    internal static int g_NbGruntFemale;

    // ----- Skill norm
    internal static readonly string[] LoadBank_SkillNormEntry = { "Rank1", "Rank10", "Rank50", "Rank100", "Rank300", "Rank1000" };

    // -----
    internal CWorldTour()
    {
        // Allocates the members declared in other pieces; instance field initializers above have
        // already run.
        m_Reputation = new float[(int)EReput.e_Nb];
        m_DoRound = new SDoRound();
        // Same shape as m_TournamentOfNextWeek.
        m_TournamentOfWeek = CArray.New<STournamentWeek>(es_MaxTournamentPerWeek, 2, true);
        m_TrialEnded = new STrialEnded();
        m_Global = new SDynamicGlobal();
        m_MenuDraw = new SMenuDraw();
        m_Davis = CArray.New<SDavisCup>(2, true);
        m_Country = CArray.New<CCountry>(256, true);               // FlagWinningDavisCountry clears 256
        // Two tours by m_MaxYear years.
        m_ActivePlayerDb = CArray.New<SActivePlayerDb>(2, m_MaxYear, true);
        m_pTournamentResultDb = new CByteBuffer[m_MaxYear];
        // Only the outer es_NbH2hCache (4) slots; each slot's array starts null.
        m_pHeadToHeadCache = new SHeadToHead[es_NbH2hCache][];
        m_H2hDetailCache = CArray.New<SH2hDetail>(es_NbH2hCache, true);
        m_HeadToHeadCacheInfo = CArray.New<SHeadToHeadCacheInfo>(es_NbH2hCache, true);
        // Each cache info is put in the state Clear leaves before first use.
        foreach (SHeadToHeadCacheInfo Info in m_HeadToHeadCacheInfo)
            Info.Clear();
        // A single coach entry.
        m_Coach = CArray.New<CCoach>(1, true);
        // These three arrays take -1 in every slot, so none starts at 0 as a fresh array would.
        CArray.Fill(m_OtherQualif, -1);
        CArray.Fill(m_LastD, (short)-1);
        CArray.Fill(m_PlayerInMenu, -1);
        // Clears every team of both tours, then the former-human records and the menu career
        // weeks.
        foreach (SRaceTeam[] Teams in m_TeamRace)
            foreach (SRaceTeam Team in Teams)
                Team.Clear();
        foreach (SWasHuman w in m_WasHuman)
            w.Clear();
        foreach (SCareer Career in m_MenuCareer)
            Career.Clear();
    }

    // ----- Table builders
    private static CWeightedSkill WS(ESkill Skill, int Weight)
    {
        return new CWeightedSkill { Skill = Skill, Weight = Weight };
    }

    private static CWeightedBonus WB(int Bit, int WinnerWeight, int ForcedFaultWeight)
    {
        // Bit is a position, so WB(3, ...) yields the flag value 8.
        return new CWeightedBonus { Bonus = (EMatchBonus)(1 << Bit), WinnerWeight = WinnerWeight, ForcedFaultWeight = ForcedFaultWeight };
    }

    /// <summary>
    /// Sets First to Last inclusive; Last must be below ESkill.e_Nb or the write throws.
    /// </summary>
    private static bool[] NewSkillFlags(int First, int Last)
    {
        bool[] Flags = new bool[(int)ESkill.e_Nb];
        for (int i = First; i <= Last; i++)
            Flags[i] = true;
        return Flags;
    }

    /// <summary>
    /// Every ground starts at -1 until given a surface type.
    /// </summary>
    private static sbyte[] NewGroundToSurfaceType()
    {
        sbyte[] Types = new sbyte[es_MaxGround];
        CArray.Fill(Types, (sbyte)-1);
        return Types;
    }

    private static string[] NewMenuName()
    {
        // Every EMenu value must lie between 0 and e_Menu_NewTrainer, or the index throws.
        string[] Names = new string[(int)EMenu.e_Menu_NewTrainer + 1];
        foreach (System.Reflection.FieldInfo f in typeof(EMenu).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            if (Names[(int)f.GetValue(null)] == null)           // the first name of a value (ChampionShip, Season: aliases)
                Names[(int)f.GetValue(null)] = "WT_" + f.Name.Substring("e_Menu_".Length);
        return Names;
    }

    // The days a tournament is played on (CWorldTour.SetPlayDay): 4 bits a day from the 1st day of its 1st week, [0] the
    // days the 1st half of the current round's matches may be played, [1] those of the 2nd half. m_PlayDay[NbRound - 1]
    // (a 96 draw: [NbRound]): the final on the last day, the rounds before one day each, the first ones split in
    // halves over two days while days are left. m_PlayDay2WeekDouble: the doubles of a two-week tournament, every
    // other day.
    private static long[,] NewPlayDay(bool TwoWeekDouble)
    {
        // Eight rows, each holding the two halves' day masks.
        long[,] Days = new long[8, 2];
        for (int Index = 0; Index < 8; Index++)
        {
            if (TwoWeekDouble)
            {
                // Odd days 13, 11 ... 1, seven days, set in both halves and the same in all eight
                // rows.
                for (int d = 13; d >= 1; d -= 2)
                    Days[Index, 0] = Days[Index, 1] |= 1L << (4 * d);
                continue;
            }
            // At most 7 rounds; up to 6 fit days 0-6 of one week, 7 rounds use days 0-13.
            int NbRound = Mathf.Min(Index + 1, 7);
            int Day = NbRound < 7 ? 6 : 13;
            // Early rounds split into halves over two days, limited by the spare days (Day + 1 -
            // NbRound) and by NbRound - 1 so the final is never split. Index 4: NbRound 5, Day 6,
            // NbSplit min(2, 4) = 2.
            int NbSplit = Mathf.Min(Day + 1 - NbRound, NbRound - 1);
            // Walks back from the final; each unsplit round takes one day, each split round two.
            for (int Round = NbRound - 1; Round >= 0; Round--)
            {
                // Index 4 traced: rounds 4, 3 and 2 on days 6, 5 and 4; round 1 on days 2 and 3;
                // round 0 on days 0 and 1. So [0] = days 0, 2, 4, 5, 6 and [1] = days 1, 3, 4, 5,
                // 6.
                Days[Index, 1] |= 1L << (4 * Day);
                if (Round >= NbSplit)
                    Days[Index, 0] |= 1L << (4 * Day);
                else
                    Days[Index, 0] |= 1L << (4 * --Day);
                Day--;
            }
        }
        return Days;
    }

    private static int[,] NewColorPerZone()
    {
        // A preset is barred where (p + z) is a multiple of 5, except preset 1, which every zone
        // allows. Zone 0 bars 0, 5, 10 ...; zone 4 would bar 1 but the exception keeps it.
        int[,] Colors = new int[8, 32];
        for (int z = 0; z < 8; z++)
            for (int p = 0; p < 32; p++)
                Colors[z, p] = (p + z) % 5 != 0 || p == 1 ? 1 : 0;
        return Colors;
    }

    private static float[,] NewTacticEfficiency()
    {
        // Square over es_NbStyle + 1 styles including the doubles row. s = 3, t = 4 gives 0.9 +
        // 0.05 * 1 = 0.95; s = 3, t = 6 gives 0.9.
        float[,] e = new float[es_NbStyle + 1, es_NbStyle + 1];
        for (int s = 0; s <= es_NbStyle; s++)
            for (int t = 0; t <= es_NbStyle; t++)
                e[s, t] = s == t ? 1f : 0.9f + 0.05f * Mathf.Max(0, 2 - Mathf.Abs(s - t));
        return e;
    }

    private static int[,] NewBonusSkill()
    {
        // the strong skills of each style (ESkill numbers) get +2, the weak ones -1
        int[][] Strong =
        {
            new[] { 1, 4, 19, 20, 13 }, new[] { 1, 4, 20, 21, 34 }, new[] { 0, 3, 6, 2, 5 }, new[] { 13, 11, 19, 22, 1 },
            new[] { 0, 6, 8, 3, 16 }, new[] { 10, 12, 18, 31, 32 }, new[] { 14, 15, 0, 3, 6 }, new[] { 14, 15, 17, 6, 16 },
            new[] { 13, 1, 4, 19, 28 }, new[] { 14, 15, 17, 9, 36 },
        };
        // Applied after the strong skills, so a skill in both lists ends at -1; rows 5 and 6 have
        // no weak skills, and any skill in neither list stays 0.
        int[][] Weak =
        {
            new[] { 14, 15, 17 }, new[] { 14, 15, 12 }, new[] { 12, 13 }, new[] { 6, 17 }, new[] { 13, 20 },
            new int[0], new int[0], new[] { 20, 18 }, new[] { 6, 17 }, new[] { 20 },
        };
        int[,] b = new int[es_NbStyle + 1, (int)ESkill.e_Nb];
        for (int s = 0; s <= es_NbStyle; s++)
        {
            foreach (int k in Strong[s])
                b[s, k] = 2;
            foreach (int k in Weak[s])
                b[s, k] = -1;
        }
        return b;
    }

    private static int[,,] NewDefaultSkill()
    {
        // Style, then mean or spread, then skill.
        int[,,] d = new int[es_NbStyle + 1, 2, (int)ESkill.e_Nb];
        // A fresh bonus table, independent of later writes to m_BonusSkill.
        int[,] Bonus = NewBonusSkill();
        for (int s = 0; s <= es_NbStyle; s++)
            for (int k = 0; k < (int)ESkill.e_Nb; k++)
            {
                // Every skill numbered up to e_NetPresence counts as technical.
                bool Technical = k <= (int)ESkill.e_NetPresence;
                // Top spin takes the style's value; the skills from e_ShortTermForm to
                // e_InjuryRisk get 80, injury risk 10; all others 45 + 8 * bonus: 61 for a strong
                // skill, 37 for a weak one, 45 otherwise.
                d[s, 0, k] = k == (int)ESkill.e_TopSpin ? (int)StyleToTopSpinDefault(s)
                    : k >= (int)ESkill.e_ShortTermForm && k <= (int)ESkill.e_InjuryRisk ? (k == (int)ESkill.e_InjuryRisk ? 10 : 80)
                    : 45 + Bonus[s, k] * 8;
                // Spread 6 for technical skills and e_Speed to e_Strength, 8 for e_Concentration
                // to e_Motivation, 0 (fixed) for the rest.
                d[s, 1, k] = Technical || (k >= (int)ESkill.e_Speed && k <= (int)ESkill.e_Strength) ? 6
                    : k >= (int)ESkill.e_Concentration && k <= (int)ESkill.e_Motivation ? 8 : 0;
            }
        return d;
    }

    private static float StyleToTopSpinDefault(int Style)
    {
        // Styles past the table's nine values, such as the doubles row when es_NbStyle is 9, get
        // 50.
        return Style < m_StyleToTopSpin.Length ? m_StyleToTopSpin[Style] : 50f;
    }

    private static float[,] NewBonusGroundPerSkill()
    {
        float[,] b = new float[2, (int)ESkill.e_Nb];
        for (int k = 0; k < (int)ESkill.e_Nb; k++)
        {
            // e_Service_Power to e_Return inclusive take the scales 0.85 and 1.2; the writes after
            // the loop replace these for the skills they name.
            bool Service = k >= (int)ESkill.e_Service_Power && k <= (int)ESkill.e_Return;
            // slow courts (index 0): long rallies, consistency, top spin and legs; fast (1): serve, net, power
            b[0, k] = Service ? 0.85f : 0f;
            b[1, k] = Service ? 1.2f : 0f;
        }
        // Slow courts: the consistency skills gain 0.1 per unit of speed, top spin 0.15, and the
        // volley skills lose 0.15.
        b[0, (int)ESkill.e_Forehand_Consistency] = b[0, (int)ESkill.e_Backhand_Consistency] = 0.1f;
        b[0, (int)ESkill.e_TopSpin] = 0.15f;
        b[0, (int)ESkill.e_Stamina] = b[0, (int)ESkill.e_Speed] = 0.1f;
        b[0, (int)ESkill.e_ForehandVolley] = b[0, (int)ESkill.e_BackhandVolley] = b[0, (int)ESkill.e_NetPresence] = -0.15f;
        // Fast courts: power, net skills and reflexes gain, while top spin loses 0.1.
        b[1, (int)ESkill.e_Forehand_Power] = b[1, (int)ESkill.e_Backhand_Power] = 0.1f;
        b[1, (int)ESkill.e_ForehandVolley] = b[1, (int)ESkill.e_BackhandVolley] = b[1, (int)ESkill.e_NetPresence] = 0.15f;
        b[1, (int)ESkill.e_Reflexes] = 0.1f;
        b[1, (int)ESkill.e_TopSpin] = -0.1f;
        return b;
    }
}
