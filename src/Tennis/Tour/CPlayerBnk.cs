/*
 * Holds one tour player and the rules the World Tour applies to him. Static tables give each skill
 * index its ini name, training mode and normalization flag. GetSkillNorm turns a rank and a year
 * into an average level, which NormalizeSkill and ComputePotentials use to scale SkillBase into
 * Skill and Potential. DynamicSetup sets junior status, guideline rank and the singles/doubles
 * preference for a year. Menu data goes through ini sections; full saves use a binary format whose
 * Save and Load walk the fields in the same order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// A player of the World Tour bank (Ini/Players.ATP.Ini or a created human): identity, body, style, skills and
// talents, career guideline (ranking per year), outfit, and his week by week career.
internal class CPlayerBnk
{
    internal enum EError
    {
        e_InactivePlayer = -1,
    }

    /// <summary>
    /// Indexes into Date; e_Nb sizes that array, and the binary Save and Load write every entry as
    /// a short.
    /// </summary>
    internal enum EPlayerDate
    {
        e_DayBirth = 0,
        e_MonthBirth,
        e_YearBirth,
        e_BdDayInYear,      //!< birthday as a day of the year (0-364)
        e_YearStart,        //!< first year as a pro in the bank
        e_NbYear,           //!< number of years played
        e_NbYearIni,        //!< number of years given in the bank file
        e_SwitchToDoubles,  //!< year the player switches to doubles, 0 = never
        e_Nb,
    }

    internal enum EPotentialMode
    {
        e_PM_Uncapped = 0,
        e_PM_Normal,
        e_PM_MaxPotential,
        e_PM_JuniorCapped,
    }

    /// <summary>
    /// Each mode includes the ones above it. Save always writes identity and body, stops there for
    /// e_NoSkill, and stops after style, skills and talents for e_Skill.
    /// </summary>
    internal enum ESaveMode
    {
        e_NoSkill = 0,          //!< identity and outfit only
        e_Skill,                //!< with skills and talents
        e_SM_WorldTour,         //!< with skills, talents and the tour info (rank, junior)
    }

    internal enum EHairModel
    {
        e_PlayerBaseHead_Hair_Girly_Bun = 1,
        e_PlayerBaseHead_Hair_Girly_Long,
        e_PlayerNew_Hair_ShortLeft,
    }

    internal enum ESkinColor
    {
        e_Skin18 = 18,
        e_SkinMagicMan = 21,
    }

    internal enum EWristbandBand
    {
        e_Black = 1,
        e_Marron = 4,
        e_CarbonBlack = 7,
        e_Sponsor4 = 11,
    }

    internal enum ERacketNum
    {
        e_CarbonShaft = 20,
    }

    // -----
    internal const string es_CustomAnimAuto = "Auto";
    /// <summary>
    /// The bank outfit pieces are the 14 entries of m_OutfitBnk. Outfit holds es_NbOutfit, one
    /// piece more, which LoadOutfitConfig never fills and the Clear pass of SaveOutfitConfig never
    /// blanks.
    /// </summary>
    internal const int es_NbOutfitBnk = 14;
    internal const int es_NbOutfit = 15;
    internal const int es_NbCustomAnim = 7;
    /// <summary>
    /// Means no ranking: GetYearRanking returns it outside the career, and NormalizeSkill falls
    /// back to BestRank on it.
    /// </summary>
    internal const int es_NoRank = 30000;

    /// <summary>
    /// Entry i is the ini key of Skill[i] in Save and LoadCharacterSheetInfo, and the number
    /// SkillNumFromName returns, so the order must follow ESkill.
    /// </summary>
    internal static string[] m_SkillName =
    {
        "ForehandPower", "ForehandConsistency", "ForehandPrecision",
        "BackhandPower", "BackhandConsistency", "BackhandPrecision",
        "ServicePower", "ServiceConsistency", "ServicePrecision",
        "Return", "Lob", "Passing", "Dropshot", "Counter",
        "ForehandVolley", "BackhandVolley", "Smash", "NetPresence", "TopSpin",
        "Speed", "Stamina", "Tonicity", "Reflexes", "Strength",
        "ShortTermForm", "LongTermForm", "InjuryRisk",
        "Concentration", "Focus", "ColdBlood", "Constancy", "Tactic", "Positioning", "SelfEsteem", "Motivation",
        "Experience", "DoubleSpirit",
        "SurfaceSlow", "SurfaceMidSlow", "SurfaceNormal", "SurfaceMidFast", "SurfaceFast",
        "SurfaceSpeed",
    };

    internal static string[] m_StrikeName = { "ForeHand", "Backhand", "VolleyFH", "VolleyBH", "Smash", "1stService", "2ndService" };

    // ESkillTrainMode per skill: how a point of training raises it
    internal static int[] m_SkillTrainMode =
    {
        2, 2, 2, 2, 2, 2, 2, 2, 2,              // rally and service
        2, 2, 2, 2, 2, 2, 2, 2, 2, 1,           // special shots, net, top spin
        1, 1, 1, 1, 1,                          // physical
        -1, -1, -2,                             // forms and injury risk are not trained
        1, 1, 1, 1, 1, 1, 1, 1,                 // mental
        -1, 1,                                  // experience comes from matches
        1, 1, 1, 1, 1,                          // surfaces
    };

    // skills that the form of the day scales fully (power) rather than through the precision curve
    internal static bool[] m_SkillIsPower = NewSkillFlags(ESkill.e_Forehand_Power, ESkill.e_Backhand_Power, ESkill.e_Service_Power, ESkill.e_Smash, ESkill.e_Strength);

    // skills brought to the level of the player's ranking
    internal static bool[] m_NormalizeSkill = NewSkillRange(ESkill.e_Forehand_Power, ESkill.e_NetPresence);

    // weight of the rally, return and serve forces in the overall force (sum = 300)
    internal static float[] m_NormWeight = { 150f, 50f, 100f };

    // skill norm (average normalized skill / 100) at rank 1, 10, 50, 100, 300, 1000: [Atp, Wta, AtpRT, WtaRT]
    internal static readonly int[] m_SkillNormRank = { 1, 10, 50, 100, 300, 1000 };
    /// <summary>
    /// GetSkillNorm picks a row by the tour's m_Wind (row 0 when there is no tour) and interpolates
    /// between its columns; every row falls as the rank grows.
    /// </summary>
    internal static float[][] m_SkillNorm =
    {
        new float[] { .82f, .74f, .66f, .61f, .53f, .42f },
        new float[] { .80f, .72f, .64f, .59f, .51f, .40f },
        new float[] { .86f, .78f, .70f, .65f, .57f, .46f },
        new float[] { .84f, .76f, .68f, .63f, .55f, .44f },
    };

    /// <summary>
    /// Entry i names outfit piece i: the outfit ini keys are 'Outfit_' followed by this name.
    /// </summary>
    internal static SOutfitBnk[] m_OutfitBnk =
    {
        new SOutfitBnk("Skin"), new SOutfitBnk("Hair"), new SOutfitBnk("FacialHair"), new SOutfitBnk("Hat"),
        new SOutfitBnk("Headband"), new SOutfitBnk("Shirt", .1f, .15f), new SOutfitBnk("ShirtColor", .1f, .15f),
        new SOutfitBnk("Pant", .1f, .2f), new SOutfitBnk("PantColor", .1f, .2f), new SOutfitBnk("Socks"),
        new SOutfitBnk("Shoe", 0f, .1f), new SOutfitBnk("ShoeColor", 0f, .1f), new SOutfitBnk("WristBand"),
        new SOutfitBnk("Racket"),
    };
    internal static Dictionary<string, SOutfitBnk> m_OutfitDic = new Dictionary<string, SOutfitBnk>();

    /// <summary>
    /// Optional entry. Its value, clamped to 0..1, blends NormalizeSkill's scale toward 1: 0 gives
    /// full normalization, and 1 leaves the normalized skills at SkillBase.
    /// </summary>
    internal static CGameSys.CIniEntry m_pNoNormalization;
    /// <summary>
    /// In DynamicSetup, a player whose guideline rank is 0..this value in the year just before his
    /// first pro year is already set as a pro.
    /// </summary>
    internal static int m_RankForJuniorToGoPro = 125;

    // -----
    internal string Name = string.Empty;
    internal string ShortName = string.Empty;
    internal string VeryShortName = string.Empty;
    /// <summary>
    /// Set by SetShortNames(true) to the index of the last space in Name, or 0 when there is none:
    /// 'Ann Lee Smith' gives 7.
    /// </summary>
    internal byte NbFirstNameChar;
    internal short TourNum = -1;
    internal short Country;
    internal EPlayStyle Style;
    internal short BestRank = es_NoRank;
    internal short StartRank = es_NoRank;
    internal short Rank = es_NoRank;                 //!< ranking guideline for the current year
    internal int CurrentActiveIndex = -1;
    internal short[] Date = new short[(int)EPlayerDate.e_Nb];
    internal float[] RankPerYear = new float[0];     //!< guideline ranking per career year (.xx = progress in the year)
    internal ulong[] OffTime;                        //!< per career year, weeks off (bit n = week n)
    internal float[] SingleDoublePerYear;            //!< per career year, -1 = single only .. 1 = double only, -10 = unset
    /// <summary>
    /// The singles/doubles preference used when a year has no value of its own. SetSingleDouble
    /// keeps it in -1..1, and DynamicSetup overwrites it with the year's value when one is set.
    /// </summary>
    internal float GlobalSingleDouble;
    internal float FavoriteGroundSpeed = -2f;        //!< -2 = the style's favourite
    internal short FavoritePartner = -1;
    internal sbyte m_TurnedPro = -1;                 //!< career year index where the player turned pro, -1 = first
    /// <summary>
    /// Skill holds the values in use. SkillBase holds the unscaled ones that NormalizeSkill and
    /// ComputePotentials scale, and that ClearNormalization copies back into Skill for the
    /// normalized skills.
    /// </summary>
    internal float[] Skill = new float[(int)ESkill.e_Nb];
    internal float[] SkillBase = new float[(int)ESkill.e_Nb];
    internal float[] Potential = new float[(int)ESkill.e_Nb];
    internal float[] Talent = new float[(int)ETalent.e_Max];
    /// <summary>
    /// -999 means not normalized. NormalizeSkill stores the year it used, and NormalizeSkill(-2)
    /// reuses it.
    /// </summary>
    internal int SkillNormalizedForYear = -999;
    internal bool Junior;
    internal bool RealWin;
    internal int JuniorNbDay;
    internal float LastYearParticipationCoeff = 1f;
    /// <summary>
    /// Set by LowerPotentialFromAge: 0 up to the falling age, rising to 1 eight years later.
    /// </summary>
    internal float OldAgeCoeff;
    internal byte Grunt;
    internal byte GruntFrequency;
    /// <summary>
    /// Row 0 of a one-row table of es_NbCustomAnim strings. The binary Save writes a null entry as
    /// an empty string.
    /// </summary>
    internal string[] CustomAnim = CArray.NewString(1, es_NbCustomAnim)[0];
    internal string[] Photos = new string[0];
    internal SOutfitCfg[] Outfit = CArray.New<SOutfitCfg>(es_NbOutfit, true);
    /// <summary>
    /// Two rows of 52 entries, saved and loaded row by row after the rest of the player.
    /// </summary>
    internal SCareer[][] Career = CArrayTe.NewSCareer(2, 52);
    /// <summary>
    /// While Evolve.RankPerYear is null, the binary Save writes only a false flag for it.
    /// </summary>
    internal SEvolve Evolve = new SEvolve();

    // How a bank player's career is extended past the bank's last year
    internal class SEvolve
    {
        internal float[] RankPerYear;
        internal sbyte NbRisingYear;
        internal sbyte FirstFallingYear;
        internal sbyte NbFallingYear;
        internal short BestRank;
        internal short FallingRank;
        internal float FallingPower;
        internal bool ManualRankingForCurrentYear;

        /// <summary>
        /// Writes the guideline count as a short, then the values and the fixed fields; Load must
        /// read them in this same order.
        /// </summary>
        internal int Save(CTooFile Fp)
        {
            Fp.WriteShort((short)RankPerYear.Length);
            for (int i = 0; i < RankPerYear.Length; i++)
                Fp.WriteFloat(RankPerYear[i]);
            Fp.WriteSByte(NbRisingYear);
            Fp.WriteSByte(FirstFallingYear);
            Fp.WriteSByte(NbFallingYear);
            Fp.WriteShort(BestRank);
            Fp.WriteShort(FallingRank);
            Fp.WriteFloat(FallingPower);
            Fp.WriteBool(ManualRankingForCurrentYear);
            return 0;
        }

        internal void Load(CTooFile Fp, int Version, CPlayerBnk pb)
        {
            RankPerYear = new float[Fp.ReadShort()];
            for (int i = 0; i < RankPerYear.Length; i++)
                RankPerYear[i] = Fp.ReadFloat();
            NbRisingYear = Fp.ReadSByte();
            FirstFallingYear = Fp.ReadSByte();
            NbFallingYear = Fp.ReadSByte();
            BestRank = Fp.ReadShort();
            FallingRank = Fp.ReadShort();
            FallingPower = Fp.ReadFloat();
            ManualRankingForCurrentYear = Fp.ReadBool();
            // Loading also lowers the owner's BestRank to this best rank when it is smaller: 40
            // and 12 give 12.
            pb.BestRank = (short)Mathf.Min(pb.BestRank, BestRank);
        }
    }

    // -----
    private static bool[] NewSkillFlags(params ESkill[] List)
    {
        // True at each listed skill and false elsewhere; a skill listed twice simply stays true.
        bool[] Flags = new bool[(int)ESkill.e_Nb];
        foreach (ESkill s in List)
            Flags[(int)s] = true;
        return Flags;
    }

    private static bool[] NewSkillRange(ESkill First, ESkill Last)
    {
        // Both ends are included; a First after Last leaves every flag false.
        bool[] Flags = new bool[(int)ESkill.e_Nb];
        for (int s = (int)First; s <= (int)Last; s++)
            Flags[s] = true;
        return Flags;
    }

    /// <summary>
    /// The search ignores case: 'servicepower' gives 6. An unknown name logs a warning and gives
    /// -1, which callers must check before indexing with it.
    /// </summary>
    internal static int SkillNumFromName(string Name)
    {
        for (int i = 0; i < m_SkillName.Length; i++)
            if (string.Equals(m_SkillName[i], Name, StringComparison.OrdinalIgnoreCase))
                return i;
        Debug.LogWarningFormat("Warning: '{0}' isn't a skill name\n", Name);
        return -1;
    }

    /// <summary>
    /// The binary Save returns this; Load receives a Version and passes it only to the Career and
    /// Evolve loads.
    /// </summary>
    internal static int GetSaveVersion()
    {
        const int es_SaveVersion = 1;
        return es_SaveVersion;
    }

    // Points a skill costs in exponential training mode: the higher the skill, the dearer each point
    internal static float GetExponentialPoint(float Value)
    {
        // 50·(e^(0.02·Value) − 1): 0 costs 0, 50 costs about 85.9, and 100 costs about 319.5.
        return 50f * (Mathf.Exp(Value * 0.02f) - 1f);
    }

    internal static string Percent(int Part, int Total)
    {
        // Rounded to a whole percent, or '-' when Total is 0: 1 of 3 gives '33%', 2 of 3 gives
        // '67%'.
        return Total != 0 ? string.Format("{0:D}%", Mathf.RoundToInt(100f * Part / Total)) : "-";
    }

    // Average normalized skill (0..1) of a player ranked Rank in Year, interpolated on the log of the rank
    internal static float GetSkillNorm(int Rank, int Year)
    {
        CWorldTour Tour = CGame.m_Tour;
        // Row by tour type, row 0 when no tour exists yet.
        float[] Norm = m_SkillNorm[Tour != null ? Tour.m_Wind : 0];
        // Log of the rank, with ranks below 1 taken as 1.
        float lr = Mathf.Log(Mathf.Max(1, Rank));
        int i = 1;
        // Finds the bracket [i-1, i] that holds the rank. The loop stops at the last bracket, so
        // ranks past 1000 extrapolate along the 300..1000 slope.
        while (i < m_SkillNormRank.Length - 1 && Rank > m_SkillNormRank[i])
            i++;
        float l0 = Mathf.Log(m_SkillNormRank[i - 1]), l1 = Mathf.Log(m_SkillNormRank[i]);
        // Rank 30 on the Atp row: t = (ln30 − ln10)/(ln50 − ln10) ≈ 0.682, so .74 + (.66 −
        // .74)·0.682 ≈ 0.685. In 2010 the year factor 1.01 then makes it about 0.692.
        float Result = Mathf.LerpUnclamped(Norm[i - 1], Norm[i], (lr - l0) / (l1 - l0));
        // Bounded from half the rank-1000 value (0.21 on the Atp row) up to 1. Rank 2000
        // extrapolates to about 0.357, which stays inside.
        Result = Mathf.Clamp(Result, Norm[Norm.Length - 1] * 0.5f, 1f);
        // the level of the tour rises a little over the years
        return Result * (1f + Mathf.Clamp(Year - 2000, -40, 40) * 0.001f);
    }

    // -----
    internal void CopyFrom(CPlayerBnk Other)
    {
        // Copies everything except TourNum, CurrentActiveIndex, RealWin, Career and Evolve.
        // RankPerYear, OffTime, SingleDoublePerYear and Photos are cloned, so the two players
        // share none of those arrays.
        Name = Other.Name;
        ShortName = Other.ShortName;
        VeryShortName = Other.VeryShortName;
        NbFirstNameChar = Other.NbFirstNameChar;
        Country = Other.Country;
        Style = Other.Style;
        BestRank = Other.BestRank;
        StartRank = Other.StartRank;
        Rank = Other.Rank;
        CArray.CopyFrom(Date, Other.Date);
        RankPerYear = (float[])Other.RankPerYear.Clone();
        OffTime = Other.OffTime != null ? (ulong[])Other.OffTime.Clone() : null;
        SingleDoublePerYear = Other.SingleDoublePerYear != null ? (float[])Other.SingleDoublePerYear.Clone() : null;
        GlobalSingleDouble = Other.GlobalSingleDouble;
        FavoriteGroundSpeed = Other.FavoriteGroundSpeed;
        FavoritePartner = Other.FavoritePartner;
        m_TurnedPro = Other.m_TurnedPro;
        CArray.CopyFrom(Skill, Other.Skill);
        CArray.CopyFrom(SkillBase, Other.SkillBase);
        CArray.CopyFrom(Potential, Other.Potential);
        CArray.CopyFrom(Talent, Other.Talent);
        SkillNormalizedForYear = Other.SkillNormalizedForYear;
        Junior = Other.Junior;
        JuniorNbDay = Other.JuniorNbDay;
        LastYearParticipationCoeff = Other.LastYearParticipationCoeff;
        OldAgeCoeff = Other.OldAgeCoeff;
        Grunt = Other.Grunt;
        GruntFrequency = Other.GruntFrequency;
        CArray.CopyFrom(CustomAnim, Other.CustomAnim);
        Photos = (string[])Other.Photos.Clone();
        for (int i = 0; i < Outfit.Length; i++)
            Outfit[i].CopyFrom(Other.Outfit[i]);
    }

    // -----
    internal void SetShortNames(bool Force = false)
    {
        // A short name already set is kept unless forced, which is why Load clears ShortName when
        // the name changes.
        if (!Force && ShortName.Length > 0)
            return;
        if (Force)                              // a new name: its first name too (the court's team names)
            NbFirstNameChar = (byte)Mathf.Max(0, Name.LastIndexOf(' '));
        ShortName = CGame.m_Tour.SetShortName(Name, 16);
        VeryShortName = CGame.m_Tour.SetShortName(Name, 8);
    }

    internal void CalculateBdDayInYear()
    {
        // Dates use 2001, a non-leap year, so the result is 0..364. 29 February becomes 28
        // February (58), 1 March gives 59, and 31 April is clamped to 30 April (119).
        int Month = Mathf.Clamp(Date[(int)EPlayerDate.e_MonthBirth], 1, 12);
        int Day = Mathf.Clamp(Date[(int)EPlayerDate.e_DayBirth], 1, 31);
        Date[(int)EPlayerDate.e_BdDayInYear] = (short)(new DateTime(2001, Month, Mathf.Min(Day, DateTime.DaysInMonth(2001, Month))).DayOfYear - 1);
    }

    internal void SetSingleDouble(float Value)
    {
        GlobalSingleDouble = Mathf.Clamp(Value, -1f, 1f);
    }

    // Year: a real year, -2 = the current one
    internal float GetSingleDouble(int Year)
    {
        // Checks in order: the year's own value when set (not -10), then 1 (doubles only) once the
        // switch year is reached, else GlobalSingleDouble. With YearStart 2005, year 2010 reads
        // entry 5.
        if (Year == -2)
            Year = CGame.m_Tour.m_Global.GetCurrentYear();
        int i = Year - Date[(int)EPlayerDate.e_YearStart];
        if (SingleDoublePerYear != null && i >= 0 && i < SingleDoublePerYear.Length && SingleDoublePerYear[i] != -10f)
            return SingleDoublePerYear[i];
        int Switch = Date[(int)EPlayerDate.e_SwitchToDoubles];
        if (Switch != 0 && Year >= Switch)
            return 1f;
        return GlobalSingleDouble;
    }

    // Guideline ranking of a year: Year is a real year, or the career year index when YearIsIndex.
    // 30000 when the player didn't play that year; negative values are markers (-1 year off, -3 retiring).
    internal float GetYearRanking(int Year, bool KeepFraction = false, bool YearIsIndex = false)
    {
        int i = YearIsIndex ? Year : Year - Date[(int)EPlayerDate.e_YearStart];
        // Outside the career, or at or past NbYear (taken as at least 1), the player has no
        // ranking.
        if (i < 0 || i >= RankPerYear.Length || i >= Mathf.Max(Date[(int)EPlayerDate.e_NbYear], (short)1))
            return es_NoRank;
        float r = RankPerYear[i];
        // Negative markers keep their value. Other values drop the in-year progress unless
        // KeepFraction: 45.6 gives 45, or 45.6 with KeepFraction.
        return KeepFraction || r < 0 ? r : Mathf.Floor(r);
    }

    // Ranking to start a season with: the guideline of the career year chosen for the season
    internal float GetNewSeasonRanking(int YearIndex)
    {
        // The index is clamped to 0..NbYear-1 (0 when NbYear is 0), and the fraction is kept.
        return GetYearRanking(Mathf.Clamp(YearIndex, 0, Mathf.Max(0, Date[(int)EPlayerDate.e_NbYear] - 1)), true, true);
    }

    // -----
    internal int GetYearIndexTurnedPro()
    {
        // -1 and any other negative value read as index 0.
        return Mathf.Max(0, (int)m_TurnedPro);
    }

    internal int Get1stProYear()
    {
        return Date[(int)EPlayerDate.e_YearStart] + GetYearIndexTurnedPro();
    }

    // First year on the tour, junior years included (juniors play from 14)
    internal int Get1stYear()
    {
        // Born 1990, YearStart 2005, turned pro at index 2: the first pro year is 2007, so the
        // result is max(2004, 2003) = 2004.
        return Mathf.Max(Date[(int)EPlayerDate.e_YearBirth] + 14, Get1stProYear() - 4);
    }

    internal int GetFirstYear(bool JuniorTour)
    {
        return JuniorTour ? Get1stYear() : Get1stProYear();
    }

    // Age this year; Exact: not yet a year older before the birthday
    internal int GetCurrentAge(bool Exact = false)
    {
        CWorldTour.SDynamicGlobal g = CGame.m_Tour.m_Global;
        int Age = g.GetCurrentYear() - Date[(int)EPlayerDate.e_YearBirth];
        // Without Exact the age is a difference of years. Exact takes one off while DayOfYear is
        // below the 0-based birthday day.
        if (Exact && g.DayOfYear < Date[(int)EPlayerDate.e_BdDayInYear])
            Age--;
        return Age;
    }

    internal ETour GetCurrentTour()
    {
        return Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro;
    }

    internal bool IsJunior()
    {
        return Junior;
    }

    internal bool IsJuniorTraining()
    {
        // Uses the year-difference age, so training ends from the calendar year in which the
        // junior turns 18.
        return Junior && GetCurrentAge() < 18;
    }

    internal bool JuniorFinalYear
    {
        get { return Junior && GetCurrentAge() >= 17; }
    }

    // 0 at 14, 1 at 18
    internal float GetJuniorTrainingAgeCoeff()
    {
        CWorldTour.SDynamicGlobal g = CGame.m_Tour.m_Global;
        // The year-difference age plus the elapsed part of the year: age 16 on day 182 gives (2 +
        // 0.499)/4 ≈ 0.62. The result is clamped to 0..1.
        return Mathf.Clamp01((GetCurrentAge() - 14 + g.DayOfYear / 365f) / 4f);
    }

    // Sets the player up for Year (-1 = the current one): junior or pro, guideline rank, double preference
    internal void DynamicSetup(int Year)
    {
        CWorldTour.SDynamicGlobal g = CGame.m_Tour.m_Global;
        if (Year == -1)
            Year = g.GetCurrentYear();
        // Negative markers survive, floored at -1000; es_NoRank still fits in a short.
        Rank = (short)Mathf.Max(-1000, GetYearRanking(Year));
        // Junior before the first pro year, except in the year just before it with a guideline
        // rank of 0..m_RankForJuniorToGoPro. With a first pro year of 2007, year 2006 and rank 100
        // give a pro; rank 200 stays junior.
        Junior = Year < Get1stProYear() && !(Rank >= 0 && Rank <= m_RankForJuniorToGoPro && Year == Get1stProYear() - 1);
        // Roughly the days since the 14th birthday, at least 0. Born 1990 with birthday day 100,
        // year 2006 on day 50 gives 2·365 + 50 − 100 = 680.
        JuniorNbDay = Junior ? Mathf.Max(0, (Year - Date[(int)EPlayerDate.e_YearBirth] - 14) * 365 + g.DayOfYear - Date[(int)EPlayerDate.e_BdDayInYear]) : 0;
        int i = Year - Date[(int)EPlayerDate.e_YearStart];
        if (SingleDoublePerYear != null && i >= 0 && i < SingleDoublePerYear.Length && SingleDoublePerYear[i] != -10f)
            GlobalSingleDouble = SingleDoublePerYear[i];
    }

    // -----
    internal float GetForces()
    {
        // A plain average of the current normalized skills; Nb of at least 1 keeps an empty set at
        // 0.
        float Sum = 0;
        int Nb = 0;
        for (int i = 0; i < Skill.Length; i++)
            if (m_NormalizeSkill[i])
            {
                Sum += Skill[i];
                Nb++;
            }
        return Sum / Mathf.Max(1, Nb);
    }

    internal float GetEnergyLevel()
    {
        // Short-term form as 0..1: 75 gives 0.75.
        return Mathf.Clamp01(Skill[(int)ESkill.e_ShortTermForm] * 0.01f);
    }

    internal void ApplyFormOfDay(float[] SkillBak, float FormOfDay)
    {
        // Rebuilds Skill from the SkillBak backup, so repeated calls don't compound. Skills that
        // CWorldTour flags are multiplied and kept in 0..100 (80·0.9 = 72, 95·1.1 gives 100); the
        // others are copied.
        for (int i = 0; i < Skill.Length; i++)
            Skill[i] = CWorldTour.m_SkillAffectedByFormOfDay[i] ? Mathf.Clamp(SkillBak[i] * FormOfDay, 0f, 100f) : SkillBak[i];
    }

    // Brings the normalized skills to the average level of a rank: Year = a real year (its guideline rank),
    // -2 = the year already set up, -3 = the given Rank
    internal void NormalizeSkill(int Year, float Rank = -1f)
    {
        CWorldTour Tour = CGame.m_Tour;
        // -2: humans are never renormalized here. Others reuse the year of their last
        // normalization, or the current year.
        if (Year == -2)
        {
            if (Tour.IsHuman(this))
                return;
            Year = SkillNormalizedForYear != -999 ? SkillNormalizedForYear : Tour.m_Global.GetCurrentYear();
        }
        // -3: the given Rank, judged against the current year.
        int NormYear = Year == -3 ? Tour.m_Global.GetCurrentYear() : Year;
        float TargetRank = Year == -3 ? Rank : GetYearRanking(Year);
        // Markers and es_NoRank fall back to BestRank.
        if (TargetRank < 0 || TargetRank >= es_NoRank)
            TargetRank = BestRank;
        float Target = GetSkillNorm((int)TargetRank, NormYear) * 100f;
        float Sum = 0;
        int Nb = 0;
        for (int i = 0; i < Skill.Length; i++)
            if (m_NormalizeSkill[i])
            {
                Sum += SkillBase[i];
                Nb++;
            }
        // With no base skills to scale nothing changes, and the division below is never reached
        // with a zero sum.
        if (Sum <= 0)
            return;
        float Blend = m_pNoNormalization != null ? Mathf.Clamp01(m_pNoNormalization.GetFloat()) : 0f;
        // Coeff brings the average of the normalized SkillBase values to Target. A target of 68.5
        // over a base average of 60 gives 1.142, so a base of 70 becomes 79.9; with a blend of 0.5
        // the scale is 1.071.
        float Coeff = Mathf.Lerp(Target * Nb / Sum, 1f, Blend);
        for (int i = 0; i < Skill.Length; i++)
            if (m_NormalizeSkill[i])
                Skill[i] = Mathf.Clamp(SkillBase[i] * Coeff, 0f, 100f);
        // Stored so that NormalizeSkill(-2) can redo the same year.
        SkillNormalizedForYear = Year;
    }

    internal void ClearNormalization()
    {
        // Undoes NormalizeSkill: the normalized skills go back to SkillBase, and the year marker
        // is reset.
        for (int i = 0; i < Skill.Length; i++)
            if (m_NormalizeSkill[i])
                Skill[i] = SkillBase[i];
        SkillNormalizedForYear = -999;
    }

    // Potential: the level each skill can reach, from the level of the player's best ranking
    internal void ComputePotentials(bool Init)
    {
        // The target level comes from the best ranking (1000 when unranked), judged in the first
        // career year.
        float Best = GetSkillNorm(Mathf.Max(1, BestRank < es_NoRank ? (int)BestRank : 1000), Date[(int)EPlayerDate.e_YearStart]) * 100f;
        float Sum = 0;
        int Nb = 0;
        for (int i = 0; i < Skill.Length; i++)
            if (m_NormalizeSkill[i])
            {
                Sum += SkillBase[i];
                Nb++;
            }
        // The scale that brings the base average to that level, or 1 when the bases sum to 0.
        float Coeff = Sum > 0 ? Best * Nb / Sum : 1f;
        // Normalized skills get the scaled base, never below the current skill; the other skills
        // get at least 100.
        for (int i = 0; i < Potential.Length; i++)
            Potential[i] = m_NormalizeSkill[i] ? Mathf.Max(SkillBase[i] * Coeff, Skill[i]) : Mathf.Max(100f, Skill[i]);
        // LowerPotentialFromAge skips players whose Potential[0] is 0, so a zero here is raised to
        // 1 to let the age drop run.
        if (Potential[0] == 0f)
            Potential[0] = 1f;
        LowerPotentialFromAge(Init);
    }

    // Past the falling age, the physical potentials go down (at most by WT_OldAge/MaxPhysicalDrop)
    internal void LowerPotentialFromAge(bool Init)
    {
        CWorldTour Tour = CGame.m_Tour;
        int FallingAge = Tour.m_FallingAge != 0 ? Tour.m_FallingAge : CWorldTour.es_ATP_FallingAge;
        // Ramps from 0 at the falling age to 1 eight years later, using the exact age except on
        // Init. It is set even when the potentials below are left alone.
        OldAgeCoeff = Mathf.Clamp01((GetCurrentAge(!Init) - FallingAge) / 8f);
        if (Potential[0] == 0f)
            return;
        // Falling age 30 and age 34 give a coefficient of 0.5. With m_MaxPhysicalDrop 0.3, Drop is
        // 0.85, and Speed through Strength are capped at 85.
        float Drop = 1f - OldAgeCoeff * Mathf.Max(Tour.m_MaxPhysicalDrop, 0f);
        for (int i = (int)ESkill.e_Speed; i <= (int)ESkill.e_Strength; i++)
            Potential[i] = Mathf.Min(Potential[i], 100f * Drop);
    }

    internal float GetPotential(ESkill SkillNum, EPotentialMode Mode)
    {
        int s = (int)SkillNum;
        // Uncapped gives the raw potential. MaxPotential gives the higher of potential and skill,
        // capped at 100. Normal and JuniorCapped both give the potential capped at 100.
        switch (Mode)
        {
            case EPotentialMode.e_PM_Uncapped: return Potential[s];
            case EPotentialMode.e_PM_MaxPotential: return Mathf.Min(100f, Mathf.Max(Potential[s], Skill[s]));
            default: return Mathf.Min(100f, Potential[s]);
        }
    }

    // -----
    internal void Achieved(EAchievement Achievement)
    {
        // Only the main human unlocks achievements; calls for any other player do nothing.
        if (CGame.m_Tour.IsMainHuman(this))
            CAchievements.UnlockAchievement(Achievement);
    }

    internal void IncreaseStat(EAchievementStat Stat, float Value = 1f)
    {
        if (CGame.m_Tour.IsMainHuman(this))
            CAchievements.IncreaseStatFloat(Stat, Value);
    }

    // -----
    // Photos: the pictures of the player ('Photos' in the bank, comma separated)
    internal void ParsePhotos(string List, bool Wta)
    {
        // Null gives no photos; each comma-separated entry is trimmed.
        Photos = List == null ? new string[0] : CToo.GetToken(List, ',');
        for (int i = 0; i < Photos.Length; i++)
            Photos[i] = Photos[i].Trim();
    }

    // A human's photos come from his menu section
    internal void GrabPhotos(int HumanNum, bool Wta)
    {
        // HumanNum 0 reads section WorldTour_p1, and Wta reads the PhotosWTA key instead of
        // Photos.
        ParsePhotos(CToo.m_Ini.GetString("WorldTour_p" + (char)('1' + HumanNum), "Photos" + (Wta ? "WTA" : string.Empty)), Wta);
    }

    internal void SavePhotos(CTooIni.CSection pSection)
    {
        // The comma-joined list goes out with its count, written under NbPhoto.
        pSection.SetValue("Photos", string.Join(",", Photos), CToo.m_Ini);
        pSection.SetValue("NbPhoto", (double)Photos.Length, CToo.m_Ini);
    }

    // -----
    // Outfit in an ini section: one entry per outfit piece, 'Preset Num Model Hue Saturation Brightness MinSat Invert'
    // Clear: the pieces without an outfit get an empty entry, so that a former outfit of the section doesn't stay
    internal void SaveOutfitConfig(string Section, bool Clear)
    {
        CTooIni.CSection pSection = CToo.m_Ini.FindSection(Section, true);
        for (int i = 0; i < Outfit.Length; i++)
        {
            SOutfitCfg o = Outfit[i];
            // Pieces without an outfit write nothing unless Clear. Clear blanks only the bank
            // pieces, since only those have a name in m_OutfitBnk.
            if (o.Unassigned() || o.Name.Length == 0)
            {
                if (Clear && i < es_NbOutfitBnk)
                    pSection.SetValue("Outfit_" + m_OutfitBnk[i].Name, string.Empty, CToo.m_Ini);
                continue;
            }
            // Eight space-separated numbers, with Invert as 1 or 0: the layout LoadOutfitConfig
            // reads back.
            pSection.SetValue("Outfit_" + o.Name, string.Format("{0} {1} {2} {3} {4} {5} {6} {7}", o.Preset, o.Num, o.Model, o.Hue,
                o.Saturation, o.Brightness, o.MinSat, o.Invert ? 1 : 0), CToo.m_Ini);
        }
    }

    internal void LoadOutfitConfig(string Section, bool Female)
    {
        for (int i = 0; i < es_NbOutfitBnk; i++)
        {
            SOutfitCfg o = Outfit[i];
            string Value = CToo.m_Ini.GetString(Section, "Outfit_" + m_OutfitBnk[i].Name);
            // A missing key, or fewer than 8 tokens, leaves the piece unchanged.
            if (Value == null)
                continue;
            string[] v = CToo.GetToken(Value, ' ');
            if (v.Length < 8)
                continue;
            // The piece takes the bank name, so later saves key it the same way.
            o.Name = m_OutfitBnk[i].Name;
            o.Preset = (sbyte)CToo.ParseInt(v[0]);
            o.Num = (ushort)CToo.ParseInt(v[1]);
            o.Model = (byte)CToo.ParseInt(v[2]);
            o.Hue = (ushort)CToo.ParseInt(v[3]);
            o.Saturation = (byte)CToo.ParseInt(v[4]);
            o.Brightness = (byte)CToo.ParseInt(v[5]);
            o.MinSat = (byte)CToo.ParseInt(v[6]);
            o.Invert = CToo.ParseInt(v[7]) != 0;
            // a female has no facial hair
            if (Female && m_OutfitBnk[i].Name == "FacialHair")
                o.Num = 0;
        }
    }

    // -----
    // Character sheet in an ini section (the menus' player sections: WorldTour_p1, TrainingClub_p1...)
    internal void Save(CTooIni.CSection pSection, ESaveMode Mode = ESaveMode.e_Skill, bool Double = false)
    {
        Save(pSection.m_Name, Mode, Double);
    }

    internal void Save(string Section, ESaveMode Mode = ESaveMode.e_Skill, bool Double = false)
    {
        CTooIni Ini = CToo.m_Ini;
        CWorldTour Tour = CGame.m_Tour;
        Ini.SetValue(Section, "Name", Name);
        Ini.SetValue(Section, "NameS", ShortName);
        Ini.SetValue(Section, "NameVS", VeryShortName);
        // The country is saved as both its code and its number. Female comes from the tour's WTA
        // mode, not from the player.
        Ini.SetValue(Section, "Country", Tour.m_Country[Country].pCode);
        Ini.SetValue(Section, "CountryNum", (double)Country);
        Ini.SetValue(Section, "Female", Tour.m_WTA);
        Ini.SetValue(Section, "Height", (double)Talent[(int)ETalent.e_Height]);
        Ini.SetValue(Section, "Weight", (double)Talent[(int)ETalent.e_Weight]);
        // A hand talent below 0 means left-handed.
        Ini.SetValue(Section, "LeftHanded", Talent[(int)ETalent.e_Hand] < 0);
        Ini.SetValue(Section, "Grunt", (double)Grunt);
        Ini.SetValue(Section, "GruntFrequency", (double)GruntFrequency);
        if (Mode == ESaveMode.e_NoSkill)
            return;
        Ini.SetValue(Section, "Style", (double)(byte)Style);
        for (int i = 0; i < Skill.Length; i++)
            Ini.SetValue(Section, m_SkillName[i], (double)Skill[i]);
        for (int i = 0; i < Talent.Length; i++)
            Ini.SetValue(Section, "Talent" + i.ToString("D2"), (double)Talent[i]);
        if (Mode != ESaveMode.e_SM_WorldTour)
            return;
        // The exact age at the time of saving.
        Ini.SetValue(Section, "Age", (double)GetCurrentAge(true));
        Ini.SetValue(Section, "Junior", Junior);
        Ini.SetValue(Section, "Double", Double);
        // A doubles specialist when the current year's preference exceeds CWorldTour.es_MinSat.
        Ini.SetValue(Section, "DoubleSpecialist", GetSingleDouble(-2) > CWorldTour.es_MinSat);
    }

    // Init: a new sheet, everything is read; else only what the menus let the player change
    internal void Load(string Section, bool Init)
    {
        CTooIni Ini = CToo.m_Ini;
        // Clearing matters because SetShortNames keeps a non-empty ShortName unless forced.
        if (Ini.GetString(Section, "Name", Name) != Name)   // another player (a new online opponent): SetShortNames makes his short names
            ShortName = string.Empty;
        Name = Ini.GetString(Section, "Name", Name);
        if (Init)
        {
            string Code = Ini.GetString(Section, "Country");
            // With no Country key the country is kept; a negative country number becomes 0.
            if (Code != null)
                Country = (short)Mathf.Max(0, CGame.m_Tour.GetCountryNum(Code));
            // Each read defaults to the current value, so a missing key changes nothing.
            Style = (EPlayStyle)(byte)Ini.GetInt(Section, "Style", (byte)Style);
        }
        Grunt = (byte)Ini.GetInt(Section, "Grunt", Grunt);
        GruntFrequency = (byte)Ini.GetInt(Section, "GruntFrequency", GruntFrequency);
        if (Init || CGame.m_TE)                 // the manager's menus don't edit the skills (the tour's saves import the menus)
            LoadCharacterSheetInfo(Section);
    }

    // Body, hand, skills and talents from the character sheet
    internal void LoadCharacterSheetInfo(string Section)
    {
        CTooIni Ini = CToo.m_Ini;
        Talent[(int)ETalent.e_Height] = Ini.GetFloat(Section, "Height", Talent[(int)ETalent.e_Height]);
        Talent[(int)ETalent.e_Weight] = Ini.GetFloat(Section, "Weight", Talent[(int)ETalent.e_Weight]);
        // LeftHanded maps to hand -1, else 1; its default is the current hand.
        Talent[(int)ETalent.e_Hand] = Ini.GetBool(Section, "LeftHanded", Talent[(int)ETalent.e_Hand] < 0) ? -1f : 1f;
        // Skills are read by their m_SkillName key and clamped to 0..100.
        for (int i = 0; i < Skill.Length; i++)
            Skill[i] = Mathf.Clamp(Ini.GetFloat(Section, m_SkillName[i], Skill[i]), 0f, 100f);
        // Only the talents before e_Hand come from TalentNN keys. From e_Hand on they keep their
        // values, apart from the hand set above.
        for (int i = 0; i < Talent.Length; i++)
            if (i < (int)ETalent.e_Hand)
                Talent[i] = Ini.GetFloat(Section, "Talent" + i.ToString("D2"), Talent[i]);
    }

    // -----
    // Binary save of the whole player (created humans and players made during the game)
    internal int Save(CTooFile Fp, bool ForMatch)
    {
        // The field order here is the file format: Load reads in the same order, so any change
        // must be made on both sides.
        Fp.WriteString(Name);
        Fp.WriteString(ShortName);
        Fp.WriteString(VeryShortName);
        Fp.WriteByte(NbFirstNameChar);
        Fp.WriteShort(TourNum);
        Fp.WriteShort(Country);
        Fp.WriteByte((byte)Style);
        Fp.WriteShort(BestRank);
        Fp.WriteShort(StartRank);
        Fp.WriteShort(Rank);
        for (int i = 0; i < Date.Length; i++)
            Fp.WriteShort(Date[i]);
        for (int i = 0; i < Skill.Length; i++)
        {
            Fp.WriteFloat(Skill[i]);
            Fp.WriteFloat(SkillBase[i]);
            Fp.WriteFloat(Potential[i]);
        }
        for (int i = 0; i < Talent.Length; i++)
            Fp.WriteFloat(Talent[i]);
        Fp.WriteFloat(GlobalSingleDouble);
        Fp.WriteFloat(FavoriteGroundSpeed);
        Fp.WriteShort(FavoritePartner);
        Fp.WriteSByte(m_TurnedPro);
        Fp.WriteBool(Junior);
        Fp.WriteInt(JuniorNbDay);
        Fp.WriteByte(Grunt);
        Fp.WriteByte(GruntFrequency);
        for (int i = 0; i < Outfit.Length; i++)
            Outfit[i].Save(Fp);
        for (int i = 0; i < CustomAnim.Length; i++)
            Fp.WriteString(CustomAnim[i] ?? string.Empty);
        // A match save ends after the custom animations, and Load with ForMatch stops at the same
        // point.
        if (ForMatch)
            return GetSaveVersion();
        Fp.WriteInt(CurrentActiveIndex);
        Fp.WriteInt(SkillNormalizedForYear);
        Fp.WriteFloat(LastYearParticipationCoeff);
        Fp.WriteFloat(OldAgeCoeff);
        // Array lengths are written as shorts ahead of their entries.
        Fp.WriteShort((short)RankPerYear.Length);
        for (int i = 0; i < RankPerYear.Length; i++)
            Fp.WriteFloat(RankPerYear[i]);
        // A null array is written with count 0, and Load turns count 0 back into null.
        Fp.WriteShort((short)(SingleDoublePerYear != null ? SingleDoublePerYear.Length : 0));
        if (SingleDoublePerYear != null)
            for (int i = 0; i < SingleDoublePerYear.Length; i++)
                Fp.WriteFloat(SingleDoublePerYear[i]);
        Fp.WriteShort((short)(OffTime != null ? OffTime.Length : 0));
        if (OffTime != null)
            for (int i = 0; i < OffTime.Length; i++)
                Fp.WriteULong(OffTime[i]);
        Fp.WriteShort((short)Photos.Length);
        for (int i = 0; i < Photos.Length; i++)
            Fp.WriteString(Photos[i]);
        // Career goes out as 2 × 52 entries, row by row.
        for (int c = 0; c < 2; c++)
            for (int w = 0; w < 52; w++)
                Career[c][w].Save(Fp);
        Fp.WriteBool(Evolve.RankPerYear != null);      // a player made during the game evolves as the bank's (no EvolveBasePlayer chunk for him)
        if (Evolve.RankPerYear != null)
            Evolve.Save(Fp);
        return GetSaveVersion();
    }

    /// <summary>
    /// Mirrors the binary Save field by field; ForMatch must match the flag the data was saved
    /// with.
    /// </summary>
    internal void Load(CTooFile Fp, int Version, bool ForMatch)
    {
        Name = Fp.ReadString();
        ShortName = Fp.ReadString();
        VeryShortName = Fp.ReadString();
        NbFirstNameChar = Fp.ReadByte();
        TourNum = Fp.ReadShort();
        Country = Fp.ReadShort();
        Style = (EPlayStyle)Fp.ReadByte();
        BestRank = Fp.ReadShort();
        StartRank = Fp.ReadShort();
        Rank = Fp.ReadShort();
        for (int i = 0; i < Date.Length; i++)
            Date[i] = Fp.ReadShort();
        for (int i = 0; i < Skill.Length; i++)
        {
            Skill[i] = Fp.ReadFloat();
            SkillBase[i] = Fp.ReadFloat();
            Potential[i] = Fp.ReadFloat();
        }
        for (int i = 0; i < Talent.Length; i++)
            Talent[i] = Fp.ReadFloat();
        GlobalSingleDouble = Fp.ReadFloat();
        FavoriteGroundSpeed = Fp.ReadFloat();
        FavoritePartner = Fp.ReadShort();
        m_TurnedPro = Fp.ReadSByte();
        Junior = Fp.ReadBool();
        JuniorNbDay = Fp.ReadInt();
        Grunt = Fp.ReadByte();
        GruntFrequency = Fp.ReadByte();
        for (int i = 0; i < Outfit.Length; i++)
            Outfit[i].Load(Fp);
        for (int i = 0; i < CustomAnim.Length; i++)
            CustomAnim[i] = Fp.ReadString();
        if (ForMatch)
            return;
        CurrentActiveIndex = Fp.ReadInt();
        SkillNormalizedForYear = Fp.ReadInt();
        LastYearParticipationCoeff = Fp.ReadFloat();
        OldAgeCoeff = Fp.ReadFloat();
        // The count read sizes the array, so a count of 0 gives an empty array, not null.
        RankPerYear = new float[Fp.ReadShort()];
        for (int i = 0; i < RankPerYear.Length; i++)
            RankPerYear[i] = Fp.ReadFloat();
        int n = Fp.ReadShort();
        // Count 0 restores null, as Save writes it for a null array.
        SingleDoublePerYear = n > 0 ? new float[n] : null;
        for (int i = 0; i < n; i++)
            SingleDoublePerYear[i] = Fp.ReadFloat();
        n = Fp.ReadShort();
        OffTime = n > 0 ? new ulong[n] : null;
        for (int i = 0; i < n; i++)
            OffTime[i] = Fp.ReadULong();
        Photos = new string[Fp.ReadShort()];
        for (int i = 0; i < Photos.Length; i++)
            Photos[i] = Fp.ReadString();
        for (int c = 0; c < 2; c++)
            for (int w = 0; w < 52; w++)
                Career[c][w].Load(Fp, Version);
        // Evolve is read only when Save flagged it; otherwise Evolve keeps what it already held.
        if (Fp.ReadBool())
            Evolve.Load(Fp, Version, this);
    }
}
