/*
 * Loads archived tournament draws from per-year byte buffers into a reusable week record, finds a
 * tournament's winner, tears down cached arrays, reads tuning values from the ini, tracks school
 * weeks and training steps, and picks weighted random player names. GetTournamentResult reads the
 * draw block and then rebuilds the later rounds from each match's winner. Both readers depend on
 * the static base offset of CByteBuffer, which must be set before any header-relative read. m_Wind
 * is kept in step with m_WTA and picks the ATP or WTA copy of most per-tour arrays. SetRandomName
 * draws names weighted by remaining counts, RandomNamePicked spends them, and ResetNameBank
 * refills them.
 */
using System;
using System.Text;
using UnityEngine;

partial class CWorldTour
{
    /// <summary>
    /// Fills and returns slot CacheNum of m_TournamentResultCache, so two callers using the same
    /// slot share and overwrite one object. An NbRound of 0 in the result means no draw is
    /// available: the tournament is inactive, not yet played, not archived, or its ranking week
    /// falls past m_MaxYear.
    /// </summary>
    internal STournamentWeek GetTournamentResult(int BnkNum, int c, bool Qualif, int YearIndex, int CacheNum = 0, bool NeedRanks = true)
    {
        STournamentBnk Bnk = GetTourBnk(BnkNum); ;
        SCategory Cat = m_Category[Bnk.Category];
        // The second index selects the header: 1 for the qualifying draw, 0 for the main draw.
        STournamentDbHeader h = Bnk.DbHeader[c][Qualif ? 1 : 0];
        STournamentWeek TW = m_TournamentResultCache[CacheNum];

        if (YearIndex < 0)
        {
            YearIndex = m_Global.YearIndex;
        }

        // The key is compared only after a negative YearIndex has been replaced, so a call with -1
        // and a call with the current index hit the same cached entry.
        if (BnkNum == TW.BnkNum && c == TW.Competition && Qualif == TW.Qualif && YearIndex == TW.Year)
        {
            return TW;
        }

        // The key is stored before any early return below, so later calls with the same key get
        // this object back as it stands, including the NbRound 0 cases.
        TW.BnkNum = (short)BnkNum;
        TW.Competition = c;
        TW.Qualif = Qualif;
        TW.Year = (sbyte)YearIndex;

        // IsActive takes an absolute year, which is StartYear plus the index.
        if (!m_TourBnk[BnkNum].IsActive(m_Global.StartYear + YearIndex))
        {
            TW.NbRound = 0;
            return TW;
        }

        TW.NbRound = h.NbRound;
        // Entry r holds the first match index of round r, and entry NbRound is the slot just past
        // the last round. The -1 fill clears entries left over from an earlier, longer draw in
        // this cache slot.
        CArray.Fill(TW.RoundToMatch, (short)-1);
        for (int s = 0; s < h.NbRound + 1; s++)
        {
            TW.RoundToMatch[s] = h.RoundToMatch[s];
        }
        // This gives the first-round match count. For example, with RoundToMatch
        // {0,16,24,28,30,31}, NbMatch is 16.
        TW.NbMatch = (short)(TW.RoundToMatch[1] - TW.RoundToMatch[0]);

        if (Cat.TypeNum == ECatType.e_Davis)
        {
            // For Davis ties the draw size is the number of first-round slots, two per match.
            TW.Draw = (short)(TW.NbMatch * 2);
        }
        else if (Qualif)
        {
            TW.Draw = (short)GetQualifDraw(Cat.Qualif[c].Draw, Cat.Qualif[c].NbRound, c, Bnk);
        }
        else
        {
            TW.Draw = Bnk.Draw[c];
        }

        // A qualifying draw is dated at the bank week. The main draw is dated NbWeek[0] weeks
        // later, and anything dated after the current year and week is treated as not yet played.
        int BnkWeek = Bnk.Week + (Qualif ? 0 : Bnk.NbWeek[0]);
        if (YearIndex > m_Global.YearIndex || (YearIndex == m_Global.YearIndex && BnkWeek > m_Global.Week))
        {
            TW.NbRound = 0;
            return TW;
        }

        // An offset of -1 marks a year for which this draw was not stored.
        if (h.Offset[YearIndex] == -1)
        {
            Debug.LogErrorFormat("Error: requested a draw that is not archived (for tournament '{0}' on YearIndex #{1})\n", Bnk, YearIndex);
            TW.NbRound = 0;
            return TW;
        }

        CByteBuffer DB = m_pTournamentResultDb[YearIndex];
        // The base offset is set through a static call rather than on DB. Every header-relative
        // read below depends on it, so it must stay in place until this method is done reading.
        CByteBuffer.SetBaseOffset(h.Offset[YearIndex]);
        // Stress
        if (h.OffsetLastDirectAcceptance != -1)
        {
            TW.LastDirectAcceptance = DB.GetShort((int)h.OffsetLastDirectAcceptance, false);
        }
        else
        {
            TW.LastDirectAcceptance = -1;
        }

        // Ranks come from the week before the tournament for non-Davis qualifying draws. A read
        // week of 52 wraps to week 0 of the next year. For example, a main draw in week 52 reads
        // week 0 of YearIndex+1, and gives no result if that year reaches m_MaxYear.
        int ReadYear = YearIndex;
        int ReadWeek = Bnk.Week;
        if (TW.Qualif && Cat.TypeNum != ECatType.e_Davis)
        {
            ReadWeek--;
        }
        if (ReadWeek == 52)
        {
            ReadWeek = 0;
            ReadYear++;
            if (ReadYear >= m_MaxYear)
            {
                TW.NbRound = 0;
                return TW;
            }
        }

        int PlayerNum;
        SRankDb PlayerRankDb;
        SRankDb PartnerRankDb;
        // Draw slot i maps to match i>>1 on side i&1, so slot 5 is match 2, side 1. Each slot gets
        // a seed and, when NeedRanks is set, the player rank in Rank[i][0] and the partner rank in
        // Rank[i][1]. A negative player number gets rank -1.
        for (int i = 0; i < h.NbPlayer; i++)
        {
            PlayerNum = DB.GetShort((int)h.OffsetPlayer, i);
            TW.Match[i >> 1].Player[i & 1] = (short)PlayerNum;

            TW.Seed[i] = (sbyte)DB.GetSByte((int)h.OffsetSeed, i);

            if (NeedRanks)
            {
                if (PlayerNum >= 0)
                {
                    PlayerRankDb = GetPlayerRankForYear(PlayerNum, Cat.Tour, ReadYear);

                    CAssert.Check(PlayerRankDb != null);
                    if (PlayerRankDb != null)
                    {
                        TW.Rank[i][0] = PlayerRankDb.Info[ReadWeek][c][0].Pos;
                    }
                }
                else
                {
                    TW.Rank[i][0] = -1;
                }
            }

            // Only doubles (c == 1) store partners. For singles the partner rank is -1, and the
            // partner array is set to -1 after the loop.
            if (c == 1)
            {
                PlayerNum = TW.Partner[i] = DB.GetShort((int)h.OffsetPartner, i);
                if (NeedRanks)
                {
                    if (PlayerNum >= 0)
                    {
                        PartnerRankDb = GetPlayerRankForYear(PlayerNum, Cat.Tour, ReadYear);

                        CAssert.Check(PartnerRankDb != null);
                        if (PartnerRankDb != null)
                        {
                            TW.Rank[i][1] = PartnerRankDb.Info[ReadWeek][c][0].Pos;
                        }
                    }
                    else
                    {
                        TW.Rank[i][1] = -1;
                    }
                }
            }
            else
            {
                TW.Rank[i][1] = -1;
            }
        }
        if (c == 0)
        {
            CArray.Fill(TW.Partner, (short)-1);
        }

        if (Cat.TypeNum == ECatType.e_Davis)
        {
            // Davis ground data covers 64 entries. Banks of version 1 or lower pack the stadium in
            // the high byte and the ground in the low byte, so 0x0203 gives stadium 2 and ground
            // 3. Later banks use three shorts per entry, ground then stadium, and the third short
            // is not read here.
            int i = 32 * 2;
            if (m_BankVersion[m_Wind] <= 1)
            {
                for (int Num = 0; Num < i; Num++)
                {
                    ushort Info = (ushort)DB.GetShort((int)h.OffsetGround, Num);
                    TW.Stadium[Num] = (short)(Info >> 8);
                    TW.Ground[Num] = (short)(Info & 255);
                }
            }
            else
            {
                i = i * 3;
                for (int j = 0, Num = 0; j < i; j += 3, Num++)
                {
                    TW.Ground[Num] = DB.GetShort((int)h.OffsetGround, j);
                    TW.Stadium[Num] = DB.GetShort((int)h.OffsetGround, j + 1);
                }
            }
        }

        int Round;
        // Stored winners go into the slot just past the last round, at RoundToMatch[NbRound], two
        // per match.
        for (int i = 0; i < h.NbWinner; i++)
        {
            TW.Match[TW.RoundToMatch[TW.NbRound] + (i >> 1)].Player[i & 1] = DB.GetShort((int)h.OffsetWinner, i);
        }
        // Match records are read one after another from the streaming offset. Only the last match
        // uses NbSet[1]; every earlier match uses NbSet[0].
        CByteBuffer.SetStreamingOffset((int)h.OffsetMatchDb);

        for (int i = 0; i < h.NbMatch; i++)
        {
            TW.Match[i].LoadFromDb(DB, h.NbSet[(i == h.NbMatch - 1) ? 1 : 0]);
        }
        if (Cat.TypeNum == ECatType.e_Masters)
        {
            // The loop starts at NbMatch + 1, so it leaves match NbMatch, which holds the winners
            // read above, untouched.
            for (int i = h.NbMatch + 1; i < 128; i++)
            {
                TW.Match[i].Clear();
            }

            Round = 1;
            int j = 0;
            // Masters rounds after the first are not derived from winners. Their players are read
            // in order from OffsetPlayerMaster, and the assertion checks that the count equals all
            // match slots minus the first-round list.
            for (; Round < TW.NbRound; Round++)
            {
                int nx = TW.RoundToMatch[Round + 1] - TW.RoundToMatch[Round];
                for (int i = 0; i < nx * 2; i++)
                {
                    TW.Match[TW.RoundToMatch[Round] + (i >> 1)].Player[i & 1] = DB.GetShort((int)h.OffsetPlayerMaster, j);
                    j++;
                }
            }

            CAssert.Check(j == h.NbMatch * 2 - h.NbPlayer);
            CByteBuffer.SetStreamingOffset((int)h.OffsetMasterResult);
            // MasterResult is reallocated only when it is missing or too short. Otherwise the
            // array from an earlier use of the cache slot is reused.
            if (TW.MasterResult == null || TW.MasterResult.Length < h.NbPlayer)
            {
                TW.MasterResult = CArray.New<SMasterResult>((int)h.NbPlayer, true);
            }
            for (int i = 0; i < h.NbPlayer; i++)
            {
                TW.MasterResult[i].LoadFromDb(DB);
            }
        }
        else
        {
            Round = 1;
            // Each pass moves winners from round Round-1 into round Round: match i feeds side i&1
            // of match i>>1. For example, the winner of the fourth match (i=3) goes to the second
            // match, side 1. A match without a winner passes on -2. The final pass fills the
            // winner slot at RoundToMatch[NbRound].
            for (; Round <= TW.NbRound; Round++)
            {
                int nx = TW.RoundToMatch[Round] - TW.RoundToMatch[Round - 1];
                SMatch pMatch;
                // For Olympics, when the source round is the one before the last round (two
                // matches), the two losers are also placed into the second match of the last
                // round.
                if (Round == TW.NbRound - 1 && Cat.TypeNum == ECatType.e_Olympics)
                {
                    CAssert.Check(nx == 2);
                    for (int i = 0; i < nx; i++)
                    {
                        pMatch = TW.Match[TW.RoundToMatch[Round - 1] + i];
                        TW.Match[TW.RoundToMatch[Round] + 1 + (i >> 1)].Player[i & 1] = pMatch.Winner >= 0 ? pMatch.Player[pMatch.Winner ^ 1] : (short)-2;
                    }
                }

                for (int i = 0; i < nx; i++)
                {
                    SMatch FromMatch = TW.Match[TW.RoundToMatch[Round - 1] + i];
                    short[] ToPlayer = TW.Match[TW.RoundToMatch[Round] + (i >> 1)].Player;
                    int IndexInToPlayer = i & 1;
                    short Winner = FromMatch.Winner >= 0 ? FromMatch.Player[FromMatch.Winner] : (short)-2;
                    short HoldWinner;

                    ToPlayer[IndexInToPlayer] = HoldWinner = Winner;
                    int temp = HoldWinner;
                    int v = temp;
                    // On the final pass, the derived winners are written back into the buffer's
                    // winner area. For Olympics only the first one is written.
                    if (Round == TW.NbRound && i < h.NbWinner)
                    {
                        if (Cat.TypeNum != ECatType.e_Olympics || i == 0)
                        {
                            DB.SetShort(v, (int)h.OffsetWinner, i);
                        }
                    }
                }
            }
        }

        return TW;
    }

    //-----------------------------------------------------------------------------

    /// <summary>
    /// GetTournamentWinners
    /// Get the winners of a tournament.
    /// </summary>
    /// <param name="BnkNum">Bank Number</param>
    /// <param name="c">0=Singles, 1=Doubles</param>
    /// <param name="Partner">Partner only for doubles</param>
    /// <param name="YearIndex"></param>
    /// <returns>Winner</returns>
    internal int GetTournamentWinners(int BnkNum, int c, ref int Partner, int YearIndex = -1)
    {
        // Because this flag is never changed, the method always reads the main-draw header and
        // dates the tournament NbWeek[0] weeks after its bank week.
        bool QualifDraw = false; // checking winner for qualifying draw

        STournamentBnk bnk = GetTourBnk(BnkNum);
        SCategory Category = m_Category[bnk.Category];

        if (YearIndex == -1)
        {
            YearIndex = m_Global.YearIndex;
        }

        if (!bnk.IsActive(m_Global.StartYear + YearIndex))
        {
            return -1;
        }

        int BnkWeek = bnk.Week + (QualifDraw ? 0 : bnk.NbWeek[QualifDraw ? 1 : 0]);
        // Davis tournaments, and tournaments not yet played, give -1. The assertion expects such a
        // call only in the first weeks of the first year.
        if (Category.TypeNum == ECatType.e_Davis
            || (YearIndex >= m_Global.YearIndex && BnkWeek > m_Global.Week))
        {
            CAssert.Check(YearIndex == 0 && m_Global.Week < 4);
            return -1;
        }

        STournamentDbHeader h = bnk.DbHeader[c][QualifDraw ? 1 : 0];
        CByteBuffer DB = m_pTournamentResultDb[YearIndex];
        CAssert.Check(h.Offset[YearIndex] != -1);

        CByteBuffer.SetBaseOffset(h.Offset[YearIndex]);

        // Only the first stored winner is read.
        short Winner = DB.GetShort((int)h.OffsetWinner, true);
        if (c == 1)
        {
            // For doubles, the partner is found by scanning the draw for the winner's slot. If no
            // slot matches, Partner keeps the value the caller passed in.
            int i = 0;
            for (; i < h.NbPlayer; i++)
            {
                if (Winner == DB.GetShort((int)h.OffsetPlayer, i))
                {
                    Partner = DB.GetShort((int)h.OffsetPartner, i);
                    break;
                }
            }
            CAssert.Check(i < h.NbPlayer); // can be a vicotry at forfait by one of the team, search the draw

        }

        return Winner;
    }

    internal void ResetPlayerFilter()
    {
        // The count is set to -1 together with the null list.
        m_pFilteredPlayer = null;
        m_NbFilteredPlayer = -1;
    }

    #region Properties

    internal bool m_WTA
    {
        get { return m_WtaTour; }
        set
        {
            m_WtaTour = value;
            // m_Wind is 1 for WTA and 0 otherwise, and it indexes the per-tour arrays used across
            // this class. Assigning m_WtaTour directly would leave m_Wind unchanged.
            m_Wind = value ? 1 : 0;
        }
    }
    #endregion // Properties

    #region Initialization Methods
    internal void Dispose()
    {
        Uninit();
    }

    internal void Uninit()
    {
        m_pActivePlayer = null;
        for (int i = 0; i < m_pTournamentResultDb.Length; i++)
        {
            m_pTournamentResultDb[i] = null;
        }
        for (int i = 0; i < m_SortedPlayer.Length; i++)
        {
            m_SortedPlayer[i] = null;
        }
        // Uninit drops references to the loaded banks, caches and sorted lists. Because it ends in
        // ClearExtraArrays, IsInitialized reports false afterwards.
        m_SortingPlayer = null;
        m_pSortedCountry = null;

        m_TourBnk = null;
        for (int Wind = 0; Wind < 2; Wind++)
        {
            m_PlayerBnkAll[Wind] = null;
            m_TourBnkAll[Wind] = null;
        }
        ClearActivePlayerDb();
        for (int i = 0; i < m_pHeadToHeadCache.Length; i++)
        {
            m_pHeadToHeadCache[i] = null;
        }
        ClearExtraArrays();
    }

    internal void ClearExtraArrays()
    {
        // arrays that requires the total number of player, therefore only relevant after the player db is loaded.
        for (int Wind = 0; Wind < 2; Wind++)
        {
            m_pNextIn[Wind] = null;
        }

        for (int i = 0; i < m_pHeadToHeadCache.Length; i++)
        {
            m_pHeadToHeadCache[i] = null;
        }

        m_PlayerTour = null;
        m_PlayerBnk = null;
    }

    internal static int TemRandom(int NumMax)
    {
        // The result is Get() scaled by NumMax and truncated toward zero; for example, 0.73 with
        // NumMax 10 gives 7.
        return (int)(m_Random.Get() * NumMax);
    }

    internal static float TemRandom()
    {
        return m_Random.Get();
    }

    internal void SetMaxTournament()
    {
        // InitBank runs Uninit, which nulls m_TourBnk, so this allocation is needed again after a
        // bank reload.
        m_TourBnk = CArrayTe.NewSTournamentBnk(m_MaxTournament);
    }
    #endregion

    internal string TourTypeName(string Name)
    {
        // Only the first marker is swapped, and both markers are five characters long, so i + 5
        // skips exactly the marker. For example, "X.ATP.Y" becomes "X.WTA.Y" when m_WTA is set. A
        // name with neither marker, or one already matching the tour, is returned unchanged.
        int i = Name.IndexOf(".ATP.");
        if (i < 0)
        {
            i = Name.IndexOf(".WTA.");
            if (i < 0)
            {
                return Name;
            }
            if (m_WTA)
            {
                return Name;
            }
        }
        else
        {
            if (!m_WTA)
            {
                return Name;
            }
        }

        return Name.Substring(0, i)
            + (m_WTA ? ".WTA." : ".ATP.") + Name.Substring(i + 5);
    }

    internal void RecordTraining(ETrainingKind Mode, int Num, int NbHour)
    {
        // Steps are recorded only in recording mode, and only while fewer than 42 are stored.
        if (m_TrainingScheduleState != ETrainingSchedule.e_Recording || m_TrainingSchedule.m_NbStep >= 42)
        {
            return;
        }

        CSchedule.SStep SStep;
        // A repeat of the last step's mode and number adds its hours to that step instead of using
        // a new one.
        if (m_TrainingSchedule.m_NbStep > 0)
        {
            SStep = m_TrainingSchedule.m_Step[m_TrainingSchedule.m_NbStep - 1];
            if (Mode == SStep.Mode && Num == SStep.Num)
            {
                SStep.NbHour += (byte)NbHour;
                return;
            }
        }

        SStep = m_TrainingSchedule.m_Step[m_TrainingSchedule.m_NbStep++];
        SStep.Mode = Mode;
        SStep.Num = (short)Num;
        SStep.NbHour = (byte)NbHour;
    }

    /// <summary>
    /// The mask read here is tested one bit per week by IsSchoolWeek.
    /// </summary>
    internal void InitSchoolWeek()
    {
        m_SchoolWeek = GetWeekFlag(CToo.m_Ini.GetString("WT_Static", "SchoolWeek"));
    }

    internal bool IsSchoolWeek(int DeltaDay = 0)
    {
        // Week 0 is treated as week 52. The day offset can move the tested week by at most one
        // week either way, wrapping between 1 and 52. For example, Week 1, DayOfWeek 2 and
        // DeltaDay -3 give -1, so week 52 is tested.
        int w = (m_Global.Week == 0 ? 52 : m_Global.Week);
        if (DeltaDay != 0)
        {
            DeltaDay += m_Global.DayOfWeek;
            if (DeltaDay < 1)
            {
                w--;
                if (w == 0)
                {
                    w = 52;
                }
            }
            else if (DeltaDay > 7)
            {
                w++;
                if (w > 52)
                {
                    w = 1;
                }
            }
        }

        // Bit w of the mask flags week w, and weeks up to 52 fit in the 64-bit mask.
        return ((m_SchoolWeek & (1UL << w)) == 0 ? false : true);
    }

    internal bool IsSchoolSession(int SessionIndex, int DeltaDay = 0)
    {
        // Only sessions 0 and 1 count as school sessions.
        return IsSchoolWeek(DeltaDay) && (SessionIndex < 2);
    }

    internal bool IsInitialized()
    {
        return m_PlayerTour != null;
    }

    internal void InitIniEntry()
    {
        // The slot key strings built below double as the done flag, so the ini is read only once.
        if (m_TrainingSlot[0] != null)
        {
            return;
        }

        InitSchoolWeek();
        m_PerfDef = CTooFile.GetContent("Menu/Scripts/WT_Performance.def");

        for (int i = 0; i < 4; i++)
        {
            m_TrainingSlot[i] = "TrainingSlot" + i;
            m_TrainingSlotGoal[i] = "TrainingSlotGoal" + i;
            m_TrainingSlotSkillGoal[i] = "TrainingSlotSkillGoal" + i;
        }

        m_StressLowering = CToo.m_Ini.GetFloat("WT_ScoreSimu", "StressLowering", 1f);
        m_StressMinDiff = CToo.m_Ini.GetInt("WT_ScoreSimu", "StressMinDiff", 1);
        m_SurfaceLowering = CToo.m_Ini.GetFloat("WT_ScoreSimu", "SurfaceLowering", 0.2f);

        // Every skill starts as affected by form of the day, and the skills listed in
        // m_SkillToCopyBack are then excluded.
        for (int i = 0; i < m_SkillAffectedByFormOfDay.Length; i++)
        {
            m_SkillAffectedByFormOfDay[i] = true;
        }
        for (int i = 0; i < m_SkillToCopyBack.Length; i++)
        {
            m_SkillAffectedByFormOfDay[(int)m_SkillToCopyBack[i]] = false;
        }

        CTooIni.CSection EquipmentIni = CToo.m_Ini.FindSection("Equipment", false, false);
        for (ECoachCenterEquipement e = ECoachCenterEquipement.e_FitnessCenter; e <= ECoachCenterEquipement.e_TvAndLibrary; e++)
        {
            // The keys use the enum value plus one, for example "EquipmentB{e+1}_1" and
            // "EquipmentB{e+1}_2", and each key has a default of 0.
            string s = "EquipmentB" + ((int)e + 1) + '_';
            int i2 = (int)e - 14;
            CCoach.m_EquipementBonus[i2][0] = EquipmentIni.GetFloat(s + "1", 0f);
            CCoach.m_EquipementBonus[i2][1] = EquipmentIni.GetFloat(s + "2", 0f);
        }

        m_XpForNormalRound = CToo.m_Ini.GetInt("WT_Static", "XpBaseRound", 8);
        m_XpForLoss = CToo.m_Ini.GetInt("WT_Static", "XpForLoss", 15);
        m_XpPerWeekForJunior = CToo.m_Ini.GetInt("WT_Static", "XpPerJuniorWeek", 4);
        m_JuniorPotentialScale = CToo.m_Ini.GetFloat("WT_JuniorTraining", "PotentialScale", 1.5f);
        CPlayerBnk.m_RankForJuniorToGoPro = CToo.m_Ini.GetInt("WT_Static", "RankForJuniorToGoPro", 125);

        CAssert.Check(m_TalentToStar.Length == 18);
    }

    internal void InitBank()
    {
        InitIniEntry();

        // The random generator is reseeded and its seed saved before any bank data is rebuilt.
        m_Random.SetSeed(CToo.m_RandSeed, 613566701u, 858993401u);

        m_Random.SaveSeed();

        // Saving is blocked from this point until the reload finishes at the end of the method.
        m_CanSave = false;
        Uninit();

        // At least one country is created, so country-indexed code always has an entry.
        if (m_NbCountry == 0)
        {
            m_NbCountry = 1;
            m_Country[0].pName = "Neverlands";
            m_Country[0].pCode = "Nv";
        }

        // The slot index is j + i*2: ATP 0, WTA 1, ATP "RT" 2, WTA "RT" 3. Each value keeps its
        // current value when the ini entry is absent.
        for (int j = 0; j < 2; j++)
        {
            for (int i = 0; i < 2; i++)
            {
                float[] fi = CPlayerBnk.m_SkillNorm[j + i * 2];
                string sec = "WT_SkillNorm" + (j == 0 ? "Atp" : "Wta") + (i == 0 ? string.Empty : "RT");
                for (int k = 0; k < 6; k++)
                {
                    fi[k] = CToo.m_Ini.GetFloat(sec, LoadBank_SkillNormEntry[k], fi[k]);
                }
            }
        }

        m_MinPointForWildcard = CToo.m_Ini.GetInt("WT_Static", "MinPtForWildcard", 15);
        m_WomanServeEfficiency = CToo.m_Ini.GetFloat("WT_Static", "WomanServeCoeff", 0.85f);
        m_DoublesNormCoeff = CToo.m_Ini.GetFloat("WT_Static", "DoublesNormCoeff", 0.9f);

        CToo.m_Ini.SetValue("WT_Intern", "NbCountry", (double)m_NbCountry);

        InitOutfitBnk();

        for (int i = 0; i < es_MaxGround; i++)
        {
            m_GroundToSpeed[i] = GetBonusGround(i);
            string s = String.Format("Stadium{0:D2}", i + 1);
            // Icon numbers are 1-based in the ini and stored 0-based, so the default gives icon i
            // for ground i.
            m_IconGround[i] = CToo.m_Ini.GetInt(s, "Icon", i + 1) - 1;

        }
        m_RestRate = CToo.m_Ini.GetFloat("WT_Static", "RestRate", 40f);

        m_JuniorTravelTirednessScale = CToo.m_Ini.GetFloat("WT_Junior", "TravelTiredness", 0.75f);

        m_MaxPhysicalDrop = CToo.m_Ini.GetFloat("WT_OldAge", "MaxPhysicalDrop", 0.2f); // Max value below which Skill.Physic can not fall for getting old
        m_RiskInjuryOldAgeIncrease = CToo.m_Ini.GetFloat("WT_OldAge", "RiskInjuryAdd", 0.25f); // Reduction with age of the risk of injury
        m_TrainTechnicSkillOldAgeDrop = CToo.m_Ini.GetFloat("WT_OldAge", "TrainTechnicDrop", 0.4f); // Let's say that the maximum skill gained for technic when training is lower

        m_ConcentrationScale = Mathf.Clamp(CToo.m_Ini.GetFloat("WT_ScoreSimu", "ConcentrationPow", 0.1f), 0f, 1000f);
        // The ini value is clamped to 0..10 and then scaled, so the default 0.5 becomes 0.005.
        m_InconstancyMul = Mathf.Clamp(CToo.m_Ini.GetFloat("WT_ScoreSimu", "InconstancyMul", 0.5f), 0f, 10f) * 0.01f;
        m_InconstancyAdd = Mathf.Clamp(CToo.m_Ini.GetFloat("WT_ScoreSimu", "InconstancyAdd", 0.1f), 0f, 1f);
        m_GoodInconstancyScale = CToo.m_Ini.GetFloat("WT_ScoreSimu", "GoodInconstancy", 0.25f);
        m_GoodDayRate = CToo.m_Ini.GetFloat("WT_FormOfDay", "GoodDayRate", 0.1f);

        CToo.m_Ini.SetValue("WT_Intern", "SavEnoughSpace", 1d);

        m_CanSave = true;
    }
    #region Random Name
    internal void ResetNameBank()
    {
        // All remaining counts for the current tour are refilled from the incidences: the global
        // total, each country's count per name kind, and each name entry.
        m_NameLeft[m_Wind] = m_NameIndicence[m_Wind][1];

        for (int i = 0; i < m_NbCountry; i++)
        {
            CCountry pCountry = m_Country[i];

            for (EName Name = EName.e_First; Name < EName.e_SizeOf; Name++)
            {
                pCountry.m_NameLeft[m_Wind][(int)Name] = pCountry.m_NameIndicence[m_Wind][(int)Name];
                SName[] pIncidence = pCountry.m_Name[m_Wind][(int)Name];
                if (pIncidence != null)
                {
                    for (int j = 0; j < pIncidence.Length; j++)
                    {
                        pIncidence[j].Left = pIncidence[j].Incidence;
                    }
                }
            }
        }
    }

    internal void RandomNamePicked(CPlayerBnk pb)
    {
        // This spends the entries recorded in m_RandomNameSource by the last pick. It has to
        // follow that pick, before another draw overwrites the indices.
        CCountry pc = m_Country[pb.Country];
        for (EName Name = EName.e_First; Name < EName.e_SizeOf; Name++)
        {
            pc.m_Name[m_Wind][(int)Name][m_RandomNameSource[(int)Name]].Left--;
            pc.m_NameLeft[m_Wind][(int)Name]--;
        }
        m_NameLeft[m_Wind]--;
    }

    internal bool SetRandomName(CPlayerBnk pb, int CountryIndex = -1, bool Recurs = false, bool BankJustReset = false)
    {
        if (CountryIndex != -1)
        {
            CCountry pCountry = m_Country[CountryIndex];
            if (pCountry.m_NameIndicence[m_Wind][1] <= 0) // if nobody in this country
            {
                CAssert.Check(!pCountry.InDavis);  // davis player shouldn't need a name and can be an empty country
                return false;
            }
            if (pCountry.m_NameLeft[m_Wind][1] <= 0)
            {
                if (pCountry.m_NameIndicence[m_Wind][1] < 15)   // lowest number of coutry used for WTA
                {
                    return false;                   // Will try in other countries randomly
                }
                ResetNameBank();
                BankJustReset = true;
            }
        }
        else if (!Recurs && m_NameLeft[m_Wind] <= 0)
        {
            ResetNameBank();
            BankJustReset = true;
        }

        // The country is chosen by its remaining last-name count. For example, with counts 10 and
        // 5 and a pick of 12, the first country is skipped and the pick becomes 2 in the second.
        // Each pass makes up to three attempts.
        for (int RandCount = 0; RandCount < 3; RandCount++)
        {
            CArray.Clear(m_RandomName);

            int left = (CountryIndex == -1 ? m_NameLeft[m_Wind] : m_Country[CountryIndex].m_NameLeft[m_Wind][(int)EName.e_Last]);
            int pick = TemRandom(left);

            for (int i = 0; i < m_NbCountry; i++)
            {
                if (CountryIndex != -1)
                {
                    // With a fixed country, the loop jumps straight to it and breaks on the next
                    // pass.
                    if (i == CountryIndex + 1) break;
                    i = CountryIndex;
                }

                CCountry pCountry = m_Country[i];
                if (pick >= pCountry.m_NameLeft[m_Wind][(int)EName.e_Last])
                {
                    pick -= pCountry.m_NameLeft[m_Wind][(int)EName.e_Last];
                }
                else
                {
                    // The last name uses the pick left over from the country step. The first name
                    // uses a fresh draw over that country's first-name count.
                    for (int j = 0; j < 2; j++)
                    {
                        EName Name;
                        if (j == 1)
                        {
                            Name = EName.e_First;
                            pick = TemRandom(pCountry.m_NameLeft[m_Wind][(int)EName.e_First]);
                        }
                        else
                        {
                            Name = EName.e_Last;
                        }

                        SName[] pIncidence = pCountry.m_Name[m_Wind][(int)Name];
                        for (int k = 0; k < pIncidence.Length; k++)
                        {
                            if (pick >= pIncidence[k].Left)
                            {
                                pick -= pIncidence[k].Left;
                            }
                            else
                            {
                                m_RandomName[(int)Name] = pIncidence[k].Name;
                                m_RandomNameSource[(int)Name] = k;

                                break;
                            }
                        }
                    }
                    // The country is assigned even if the name is later rejected as a duplicate.
                    pb.Country = (short)i;
                    break;
                }
            }

            // m_RandomName was cleared before this attempt, so a null entry means no entry matched
            // the pick.
            if ((m_RandomName[0] != null) && (m_RandomName[1] != null))
            {
                pb.Name = m_RandomName[0] + ' ' + m_RandomName[1];
                pb.NbFirstNameChar = (byte)m_RandomName[0].Length;

                // Duplicates are checked only against players numbered from m_NbPlayerBnk up to
                // m_NbPlayerTotal.
                int i = m_NbPlayerBnk;
                for (; i < m_NbPlayerTotal; i++)
                {
                    CPlayerBnk pPlayer = GetPlayerBnk(i);

                    if ((pPlayer != pb) && (pPlayer.Name == pb.Name))
                    {
                        break;
                    }
                }
                if (i == m_NbPlayerTotal) // we've gone through all players (and not found one with the same Name)
                {
                    RandomNamePicked(pb);
                    return true;
                }
            }
        }

        if (!Recurs)
        {
            // A second pass with Recurs set skips the global empty-bank reset above.
            return SetRandomName(pb, CountryIndex, true, BankJustReset);
        }

        // A final reset and retry is done only if the bank was not just reset and fewer than 50
        // names remain for the tour.
        if (!(BankJustReset || (m_NameLeft[m_Wind] >= 50)))
        {
            ResetNameBank();
            return SetRandomName(pb, CountryIndex, true, true);
        }

        Debug.LogWarningFormat("Warning: Couldn't get a random name for Player {0}-{1} from {2}\n",
            pb.TourNum, pb.Name, m_Country[pb.Country].pCode3L);

        return false;
    }

    #endregion // Random
}
