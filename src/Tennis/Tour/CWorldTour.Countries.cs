/*
 * Loads tour reference data: the country list, travel and money settings, injuries, sponsors and
 * objectives, reputation tuning, trainers, outfit counts and strike-animation counts, and offers
 * lookups over the loaded countries. LoadCountryNameAndStuff fills m_Country first and builds
 * three lowercase lookup dictionaries from it; GetCountryNum and GetNbPlayerByCountry then read
 * those tables and m_NbCountry, so they give useful results only after loading has run.
 * ParseTalent fills a player's talent values from a text list. InitOutfitBnk reads from the shared
 * CToo.m_Ini and runs its body only once per process, guarded by a static flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal partial class CWorldTour
{
    internal void LoadCountryNameAndStuff()
    {
        // Reset the counters before reading, so an early return after a failed file read leaves no
        // countries and no US index (-1).
        this.m_NbCountry = 0;
        this.m_UsaCountry = -1;
        string FileName = string.Concat("Text/Countries_", CGameSys.GetLangage(), ".txt");
        // Try the list for the current language first; an empty result falls back to the English
        // list.
        string FileText = CTooFile.ReadAllFile(FileName, true);
        if (FileText.Length == 0)
        {
            Debug.LogFormat("Info: can't find Country List file '{0}' (or it's empty)\n", new object[] { FileName });
            FileText = CTooFile.ReadAllFile("Text/Countries_English.txt", false);
            if (FileText == null)
            {
                Debug.LogError("Error: cannot find 'Text/Countries_English.txt'");
                return;
            }
        }
        // Comments are stripped before lines are split, so comment lines are not counted as
        // countries.
        FileText = CToo.RemoveComment(FileText, true, true, true, false);
        if (FileText.Length <= 0)
        {
            this.m_NbCountry = 0;
        }
        else
        {
            // Each line must hold exactly four ';'-separated fields: name, 2-letter code, 3-letter
            // code and zone. Each entry is stored at its line's own index, so m_Country follows
            // the file's line order, and m_NbCountry is set to the total line count.
            string[] allLine = CToo.GetAllLine(FileText);
            for (int i = 0; i < (int)allLine.Length; i++)
            {
                string[] token = CToo.GetToken(allLine[i], ';');
                if ((int)token.Length != 4)
                {
                    Debug.LogWarningFormat("Warning: country info '{0}' is in incorrect format", new object[] { allLine[i] });
                }
                else
                {
                    this.m_Country[i].pName = token[0];
                    this.m_Country[i].pCode = token[1];
                    this.m_Country[i].pCode3L = token[2];
                    // The zone is read as written and then lowered by one, so a file zone of 1 is
                    // stored as 0. A zone that fails to parse is not lowered.
                    if (sbyte.TryParse(token[3], out this.m_Country[i].Zone))
                    {
                        CCountry countryZone = this.m_Country[i];
                        countryZone.Zone = (sbyte)(countryZone.Zone - 1);
                    }
                    else
                    {
                        Debug.LogWarningFormat("Warning: wrong zone {0} format for country '{0}'", new object[] { this.m_Country[i].pCode, this.m_Country[i].pName });
                    }
                    // Only a valid 2-letter code can mark the USA slot. A case-insensitive "us"
                    // match records index i in m_UsaCountry; if several lines match, the last one
                    // wins.
                    if (this.m_Country[i].pCode.Length != 2)
                    {
                        Debug.LogWarningFormat("Warning: country code '{0}' is not 2 characters for country '{1}'", new object[] { this.m_Country[i].pCode, this.m_Country[i].pName });
                    }
                    else if (this.m_Country[i].pCode.Equals("US", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.m_UsaCountry = i;
                    }
                    if (this.m_Country[i].pCode3L.Length != 3)
                    {
                        Debug.LogWarningFormat("Warning: country code '{0}' is not 3 characters for country '{1}'", new object[] { this.m_Country[i].pCode3L, this.m_Country[i].pName });
                    }
                }
            }
            this.m_NbCountry = (int)allLine.Length;
        }
        // Build one dictionary per lookup kind: k is cast to EFindCountry to choose the 2-letter
        // code, 3-letter code or name. Each dictionary is seeded with "none" -> -1, so looking up
        // "none" returns -1 instead of a country index.
        for (int k = 0; k < 3; k++)
        {
            this.m_CountryToIndex[k] = new Dictionary<string, int>()
            {
                { "none", -1 }
            };
            for (int l = 0; l < this.m_NbCountry; l++)
            {
                string pCode = null;
                switch ((CWorldTour.EFindCountry)k)
                {
                    case CWorldTour.EFindCountry.e_FC_Code2L:
                        {
                            pCode = this.m_Country[l].pCode;
                            break;
                        }
                    case CWorldTour.EFindCountry.e_FC_Code3L:
                        {
                            pCode = this.m_Country[l].pCode3L;
                            break;
                        }
                    case CWorldTour.EFindCountry.e_FC_Name:
                        {
                            pCode = this.m_Country[l].pName;
                            break;
                        }
                }
                // Keys are lowercased here, and GetCountryNum lowercases its query too, so lookups
                // ignore case. On a duplicate key the first index is kept and later ones are only
                // logged.
                pCode = pCode.ToLowerInvariant();
                if (this.m_CountryToIndex[k].ContainsKey(pCode))
                {
                    Debug.LogWarningFormat("Warning: Country '{0}/{1}-{2}' is listed more than once (Previous = {3})\n", new object[] { (CWorldTour.EFindCountry)k, l, this.m_Country[l].pName, this.m_Country[this.m_CountryToIndex[k][pCode]].pName });
                }
                else
                {
                    this.m_CountryToIndex[k].Add(pCode, l);
                }
            }
        }
        // Money.ini is optional. If it is missing, every GetInt/GetFloat below returns its
        // default, and the travel price loop stops at once because the first key is empty.
        CTooIni cTooIni = new CTooIni("Ini/Money.Ini", true, false);
        if (cTooIni.m_Section.Count == 0)
        {
            Debug.Log("Warning: file 'Ini/Money.ini' not found (or the format of this file is wrong)\n");
        }
        int NbTravelZone = 0;
        // Plane keys are read as Zone001, Zone002 and so on, and row j holds the key numbered j+1.
        // The loop stops at the first missing or empty key, so numbering must have no gaps. At
        // most 250 rows are read.
        for (int j = 0; j < 250; j++)
        {
            string ZoneKey = string.Concat("Zone", (j + 1).ToString("D3"));
            string PriceLine = cTooIni.GetString("Plane", ZoneKey, string.Empty);
            if (PriceLine.Length == 0)
            {
                break;
            }
            // Prices are tab-separated and fill m_TravelPrice[j, m]. Columns beyond 250 are
            // dropped with a warning. A price that fails to parse is logged and the loop moves on.
            string[] Prices = CToo.GetToken(PriceLine, '\t');
            int length = (int)Prices.Length;
            if (length > 250)
            {
                length = 250;
                Debug.LogWarningFormat("Warning: too many prices for {0} in {1} (Max = {2}", new object[] { ZoneKey, cTooIni.m_FileName, 250 });
            }
            for (int m = 0; m < length; m++)
            {
                if (!short.TryParse(Prices[m], out this.m_TravelPrice[j, m]))
                {
                    Debug.LogWarningFormat("Warning: wrong price format '{0}' in {1} (Max = {2}", new object[] { Prices[m], ZoneKey, cTooIni.m_FileName });
                }
            }
            NbTravelZone++;
        }
        this.m_BaseHotelPrice = (short)cTooIni.GetInt("Hotel", "BasePrice", 50, true);
        this.m_StartCash = cTooIni.GetInt("Money", "StartCash", 3000, true);
        this.m_StartCashRichKid = cTooIni.GetInt("Money", "StartCashRich", 200000, true);
        this.m_BankAgio = cTooIni.GetFloat("Money", "BankAgio", 3.5f);
        this.m_EquipmentMul = cTooIni.GetInt("Money", "EquipmentMul", 100000, true);
        // The three ...Add values are raised to at least 1, so a 0 or a negative value in the file
        // becomes 1.
        this.m_EquipmentAdd = Mathf.Max(cTooIni.GetInt("Money", "EquipmentAdd", 100, true), 1);
        this.m_BasicNeedsMul = cTooIni.GetInt("Money", "BasicNeedsMul", 100000, true);
        this.m_BasicNeedsAdd = Mathf.Max(cTooIni.GetInt("Money", "BasicNeedsAdd", 100, true), 1);
        this.m_LeisureMul = cTooIni.GetInt("Money", "LeisureMul", 100000, true);
        this.m_LeisureAdd = Mathf.Max(cTooIni.GetInt("Money", "LeisureAdd", 100, true), 1);
        // The BankAgio percentage is turned into a per-period rate by taking the 52nd root
        // (exponent 1/52) of the growth factor. For example, the default 3.5 gives 1.035^(1/52) -
        // 1, about 0.00066.
        this.m_BankAgio = Mathf.Pow(1f + this.m_BankAgio / 100f, 0.01923077f) - 1f;
        this.m_JuniorExpenseMul = cTooIni.GetFloat("Money", "JuniorExpenseMul", 3.5f);
        this.m_JuniorFunding = cTooIni.GetInt("Money", "JuniorFunding", 4000, true);
        this.m_JuniorFundingAdd = cTooIni.GetInt("Money", "JuniorFundingAdd", 3000, true);
        cTooIni = null;
        cTooIni = new CTooIni("Ini/Injury.Ini", true, false);
        if (cTooIni.m_Section.Count == 0)
        {
            Debug.Log("Warning: file 'Ini/Injury.ini' not found (or the format of this file is wrong)\n");
        }
        // The min/max week span starts inverted (250 and 0) and is widened by each injury read, so
        // with no injuries it stays at 250..0.
        this.m_InjuryMinWeek = 250;
        this.m_InjuryMaxWeek = 0;
        int NbInjury = 0;
        // Sections are walked from last to first through m_Prev, so m_Injury[0] receives the last
        // Injury section in the file. The walk stops after 32 injuries.
        for (CTooIni.CSection lastSection = cTooIni.GetLastSection(); lastSection != null; lastSection = lastSection.m_Prev as CTooIni.CSection)
        {
            if (lastSection.m_Name.StartsWith("Injury"))
            {
                if (NbInjury >= 32)
                {
                    Debug.LogWarningFormat("Warning: too many Injuries in 'Ini/Injury.ini' (Max = {0:D})\n", new object[] { 32 });
                    break;
                }
                SInjury pInjury = this.m_Injury[NbInjury];
                // The number after "Injury" goes into Num; for example, section "Injury12" gives
                // 12. A suffix that is not a byte only logs a warning.
                if (!byte.TryParse(lastSection.m_Name.Substring("Injury".Length), out pInjury.Num))
                {
                    Debug.LogWarningFormat("Warning: '{0}' doesn't end with a number in {1}", new object[] { lastSection.m_Name, cTooIni.m_FileName });
                }
                // Weight is clamped to 1..250 and week counts to at least 0, then cast to byte. If
                // min and max are reversed they are swapped, so NbWeekMin <= NbWeekMax holds
                // before the global span is updated.
                pInjury.Weight = (byte)Mathf.Clamp(lastSection.GetInt("Weight", 1, true), 1, 250);
                pInjury.IrMin = (byte)lastSection.GetInt("IrMin", 0, true);
                pInjury.IrMax = (byte)lastSection.GetInt("IrMax", 100, true);
                pInjury.NbWeekMin = (byte)Mathf.Max(lastSection.GetInt("NbWeekMin", 1, true), 0);
                pInjury.NbWeekMax = (byte)Mathf.Max(lastSection.GetInt("NbWeekMax", 2, true), 0);
                if (pInjury.NbWeekMin > pInjury.NbWeekMax)
                {
                    CToo.Swap<byte>(ref pInjury.NbWeekMin, ref pInjury.NbWeekMax);
                }
                if (pInjury.NbWeekMin < this.m_InjuryMinWeek)
                {
                    this.m_InjuryMinWeek = pInjury.NbWeekMin;
                }
                if (pInjury.NbWeekMax > this.m_InjuryMaxWeek)
                {
                    this.m_InjuryMaxWeek = pInjury.NbWeekMax;
                }
                // PlayEfficiency is written as a percentage and stored as a fraction (for example,
                // 80 becomes 0.8).
                pInjury.PlayEfficiency = lastSection.GetFloat("PlayEfficiency", 0f, true) * 0.01f;
                string SkillList = lastSection.GetString("Skill", null, true);
                if (SkillList != null)
                {
                    // Skill is a comma-separated list of "name level" pairs. Each pair gets one
                    // slot in AffectedSkill, in list order. A pair without exactly two tokens is
                    // logged and still stored, left at its default values.
                    string[] SkillTokens = CToo.GetToken(SkillList, ',');
                    pInjury.AffectedSkill = new SInjury.SAffectedSkill[(int)SkillTokens.Length];
                    for (int n = 0; n < (int)SkillTokens.Length; n++)
                    {
                        SInjury.SAffectedSkill sAffectedSkill = new SInjury.SAffectedSkill();
                        string[] SkillAndLevel = CToo.GetToken(SkillTokens[n], ' ');
                        if ((int)SkillAndLevel.Length != 2)
                        {
                            Debug.LogWarningFormat("Warning: '{0}' has wrong format for {1} in {2}", new object[] { SkillTokens[n], lastSection.m_Name, cTooIni.m_FileName });
                        }
                        else
                        {
                            sAffectedSkill.Num = (sbyte)CPlayerBnk.SkillNumFromName(SkillAndLevel[0]);
                            if (!sbyte.TryParse(SkillAndLevel[1], out sAffectedSkill.Level))
                            {
                                Debug.LogWarningFormat("Warning: '{0}' isn't a number for {1} in {2}", new object[] { SkillAndLevel[1], lastSection.m_Name, cTooIni.m_FileName });
                            }
                        }
                        pInjury.AffectedSkill[n] = sAffectedSkill;
                    }
                }
                NbInjury++;
            }
        }
        cTooIni = null;
        cTooIni = new CTooIni("Ini/Sponsor.Ini", true, false);
        int NbSponsor = 0;
        int NbObjective = 0;
        if (cTooIni.m_Section.Count == 0)
        {
            Debug.Log("Warning: file 'Ini/Sponsor.ini' not found (or the format of this file is wrong)\n");
        }
        // Sponsor sections are walked forward in file order. Sponsor* and Objective* sections are
        // counted separately, each capped at 25. Extra sections are logged and skipped while the
        // scan goes on, unlike the injury and trainer loops, which stop.
        CTooIni.CSection cSection = cTooIni.Get1stSection();
        while (cSection != null)
        {
            if (cSection.m_Name.StartsWith("Sponsor"))
            {
                if (NbSponsor >= 25)
                {
                    Debug.LogWarningFormat("Warning: too many Sponsors in 'Ini/Sponsor.ini' (Max = {0:D})\n", new object[] { 25 });
                }
                else
                {
                    SSponsor pSponsor = this.m_Sponsor[NbSponsor];
                    string NameKey = cSection.GetString("Name", "-no name entered-", true);
                    // The Name value is a text key. It is resolved first through CMenuSys.GetText,
                    // and through CMenuManagerSys.GetIniText if that returns null.
                    pSponsor.pName = CMenuSys.GetText(NameKey, false, 0);
                    if (pSponsor.pName == null)
                    {
                        pSponsor.pName = CMenuManagerSys.GetIniText(NameKey);
                    }
                    pSponsor.Weight = (byte)Mathf.Clamp(cSection.GetInt("Weight", 1, true), 1, 250);
                    // Week values are raised to at least 1, then min and max are swapped if
                    // reversed.
                    pSponsor.NbWeekMin = (short)Mathf.Max(cSection.GetInt("NbWeekMin", 1, true), 1);
                    pSponsor.NbWeekMax = (short)Mathf.Max(cSection.GetInt("NbWeekMax", 2, true), 1);
                    pSponsor.WeekDelta = (short)Mathf.Max(cSection.GetInt("WeekDelta", 1, true), 1);
                    pSponsor.LenghtBonus = cSection.GetFloat("LenghtBonus", 1f, true);
                    pSponsor.WageScale = cSection.GetFloat("WageScale", 1f, true);
                    // ObjectivePercent is given as a percentage and stored as a fraction; the
                    // default 10 becomes 0.1.
                    pSponsor.ObjectivePercent = cSection.GetFloat("ObjectivePercent", 10f, true) / 100f;
                    pSponsor.ReputationMin = (ushort)cSection.GetInt("ReputationMin", 0, true);
                    pSponsor.ReputationMax = (ushort)cSection.GetInt("ReputationMax", 10000, true);
                    pSponsor.Advantage = (SSponsor.EAdvantage)((byte)cSection.GetInt("Advantage", 0, true));
                    if (pSponsor.NbWeekMin > pSponsor.NbWeekMax)
                    {
                        CToo.Swap<short>(ref pSponsor.NbWeekMin, ref pSponsor.NbWeekMax);
                    }
                    // A ReputationMax of 0 is read as "no upper limit" and set to 65000, before
                    // the min/max swap. This keeps a 0 max from swapping with a nonzero min.
                    if (pSponsor.ReputationMax == 0)
                    {
                        pSponsor.ReputationMax = 65000;
                    }
                    if (pSponsor.ReputationMin > pSponsor.ReputationMax)
                    {
                        CToo.Swap<ushort>(ref pSponsor.ReputationMin, ref pSponsor.ReputationMax);
                    }
                    NbSponsor++;
                }
            }
            else if (cSection.m_Name.StartsWith("Objective"))
            {
                if (NbObjective >= 25)
                {
                    Debug.LogWarningFormat("Warning: too many Objectives in 'Ini/Sponsor.ini' (Max = {0:D})\n", new object[] { 25 });
                }
                else
                {
                    SObjective sObjective = this.m_Objective[NbObjective];
                    sObjective.Junior = cSection.GetBool("Junior", false);
                    sObjective.TournamentType = (CWorldTour.ETypeRank)((sbyte)cSection.GetInt("TournamentType", 0, true));
                    sObjective.Round = (byte)cSection.GetInt("Round", 0, true);
                    // Num is at least 1, so an objective always asks for at least one.
                    sObjective.Num = (byte)Mathf.Max(cSection.GetInt("Num", 0, true), 1);
                    sObjective.Weight = (byte)Mathf.Clamp(cSection.GetInt("Weight", 1, true), 1, 250);
                    sObjective.ReputationMin = (ushort)cSection.GetInt("ReputationMin", 0, true);
                    sObjective.ReputationMax = (ushort)cSection.GetInt("ReputationMax", 10000, true);
                    sObjective.MoneyScale = cSection.GetFloat("MoneyScale", 1f, true);
                    if (sObjective.ReputationMax == 0)
                    {
                        sObjective.ReputationMax = 65000;
                    }
                    if (sObjective.ReputationMin > sObjective.ReputationMax)
                    {
                        CToo.Swap<ushort>(ref sObjective.ReputationMin, ref sObjective.ReputationMax);
                    }
                    NbObjective++;
                }
            }
            cSection = cSection.m_Next as CTooIni.CSection;
        }
        // The reputation tuning values are read from the Reputation and CoachReputation sections
        // of Sponsor.ini into fixed slots 0..12. Code that reads m_Reputation depends on these
        // slot positions.
        this.m_Reputation[0] = cTooIni.GetFloat("Reputation", "WeekMul", 0.95f);
        this.m_Reputation[1] = cTooIni.GetFloat("Reputation", "RankMul", 1000f);
        // RankAdd is floored at 1.
        this.m_Reputation[2] = Mathf.Max(1f, cTooIni.GetFloat("Reputation", "RankAdd", 15f));
        this.m_Reputation[3] = cTooIni.GetFloat("Reputation", "DeltaMul", 1000f);
        this.m_Reputation[4] = cTooIni.GetFloat("Reputation", "DoubleScale", 0.25f);
        this.m_Reputation[5] = cTooIni.GetFloat("Reputation", "MoneyScale", 225f);
        this.m_Reputation[6] = cTooIni.GetFloat("Reputation", "JuniorMoneyScale", 0.4f);
        this.m_Reputation[7] = cTooIni.GetFloat("Reputation", "TaxesDiv", 3000f);
        this.m_Reputation[8] = cTooIni.GetFloat("Reputation", "TitlePointMul", 0.5f);
        this.m_Reputation[9] = cTooIni.GetFloat("CoachReputation", "WeekMul", 0.995f);
        this.m_Reputation[10] = cTooIni.GetFloat("CoachReputation", "WeeklyDeltaCoeff", 1f);
        this.m_Reputation[11] = cTooIni.GetFloat("CoachReputation", "TotalCoeff", 0.006f);
        this.m_Reputation[12] = cTooIni.GetFloat("CoachReputation", "GlobalDeltaCoeff", 0.5f);
        cTooIni = null;
        cTooIni = new CTooIni("Ini/Team.Ini", true, false);
        if (cTooIni.m_Section.Count == 0)
        {
            Debug.Log("Warning: file 'Ini/Team.ini' not found (or the format of this file is wrong)\n");
        }
        // BonusScale scales all three trainer skill bonuses read below. It is kept only for the
        // length of this load.
        float BonusScale = cTooIni.GetFloat("Team", "BonusScale", 1f);
        this.m_PhysioRestScale = cTooIni.GetFloat("Team", "PhysioRestScale", 3f);
        this.m_NbTrainer = 0;
        // Trainer sections are read from last to first, like injuries, so m_Trainer[0] is the last
        // Trainer section in the file. Reading stops after 80 trainers.
        for (CTooIni.CSection section = cTooIni.GetLastSection(); section != null; section = section.m_Prev as CTooIni.CSection)
        {
            if (CToo.StartsWith(section.m_Name, "Trainer", 0))
            {
                if (this.m_NbTrainer >= 80)
                {
                    Debug.LogWarningFormat("Warning: too many Injuries in 'Ini/Team.ini' (Max = {0:D})\n", new object[] { 80 });
                    break;
                }
                STrainer pTrainer = this.m_Trainer[this.m_NbTrainer];
                pTrainer.Name = section.GetString("Name", "Toto", true);
                pTrainer.ShortName = SetShortName(pTrainer.Name, 16, -1);
                pTrainer.VeryShortName = SetShortName(pTrainer.Name, 8, -1);
                pTrainer.MajorSkill = (ETrainerSkill)section.GetInt("SkillMajor", 0, true);
                pTrainer.MinorSkill = (ETrainerSkill)section.GetInt("SkillMinor", 0, true);
                pTrainer.SkillLevel[0] = section.GetFloat("SkillMajorBonus", 10f, true) * BonusScale;
                pTrainer.SkillLevel[1] = section.GetFloat("SkillMinorBonus", 5f, true) * BonusScale;
                pTrainer.SkillLevel[2] = section.GetFloat("SkillOtherBonus", 1f, true) * BonusScale;
                pTrainer.WeeklyWage = (ushort)section.GetInt("WeeklyWage", 500, true);
                // Plane and Hotel are clamped to 1..4, and 3 is moved up to 4, so only 1, 2 or 4
                // can be stored. The default 500 clamps to 4.
                pTrainer.Plane = (byte)Mathf.Clamp(section.GetInt("Plane", 500, true), 1, 4);
                if (pTrainer.Plane == 3)
                {
                    pTrainer.Plane = 4;
                }
                pTrainer.Hotel = (byte)Mathf.Clamp(section.GetInt("Hotel", 500, true), 1, 4);
                if (pTrainer.Hotel == 3)
                {
                    pTrainer.Hotel = 4;
                }
                pTrainer.FromYear = section.GetInt("FromYear", -1, true);
                this.m_NbTrainer++;
            }
        }
        cTooIni = null;
        this.m_pCoachCenter = CMenuSys.GetCodeText("CoachCenter", true);
        InitTalentInfo();
        // The summary counts come from local counters, except the country and trainer counts,
        // which come from fields.
        Debug.LogFormat("\tGot: {0:D} Countries; {1:D} Travel Zones; {2:D} Injuries; {3:D} Sponsors; {4:D} Objectives; {5:D} Trainers\n", new object[] { this.m_NbCountry, NbTravelZone, NbInjury, NbSponsor, NbObjective, this.m_NbTrainer });
    }

    /// <summary>
    /// Returns the country index for a code, name or 3-letter code, matched without regard to case.
    /// Returns -1 when no countries are loaded, and -1 for the key "none". A miss returns 0, which
    /// is the same value as the first country.
    /// </summary>
    internal int GetCountryNum(string Code, CWorldTour.EFindCountry FindCode = CWorldTour.EFindCountry.e_FC_Code2L, string For = "unknown")
    {
        int CountryNum;
        if (this.m_NbCountry == 0)
        {
            return -1;
        }
        // A 3-character code passed with the default 2-letter mode is looked up as a 3-letter code
        // instead. For example, GetCountryNum("USA") searches the Code3L table.
        if (Code.Length == 3 && FindCode == CWorldTour.EFindCountry.e_FC_Code2L)
        {
            FindCode = CWorldTour.EFindCountry.e_FC_Code3L;
        }
        if (this.m_CountryToIndex[(int)FindCode].TryGetValue(Code.ToLowerInvariant(), out CountryNum))
        {
            return CountryNum;
        }
        // The missing-country warning is not logged in trial mode.
        if (!CGameSys.m_Trial)
        {
            Debug.LogWarningFormat("Warning: can't find country with code '{0}' (For {1})\n", new object[] { Code, For });
        }
        return 0;
    }

    /// <summary>
    /// Returns the per-country player counts, indexed by country number. The counts are recomputed
    /// on every call, and m_NbPlayerSortCountry is left holding the country indices sorted by
    /// descending count.
    /// </summary>
    internal int[] GetNbPlayerByCountry(bool Print = true)
    {
        // Both arrays are allocated on the first call, sized by m_NbCountry at that time, and
        // reused afterwards.
        if (this.m_NbPlayerPerCountry == null)
        {
            this.m_NbPlayerPerCountry = new int[this.m_NbCountry];
            this.m_NbPlayerSortCountry = new int[this.m_NbCountry];
        }
        bool Below2Shown = false;
        for (int i = 0; i < this.m_NbCountry; i++)
        {
            this.m_NbPlayerPerCountry[i] = NbPlayerFromCountry(i, true, false);
            this.m_NbPlayerSortCountry[i] = i;
        }
        // A bubble sort over indices that swaps only on a strict "less than", so countries with
        // equal counts keep their index order. For example, counts [3,0,5] start as order [0,1,2],
        // become [0,2,1] after the first pass and [2,0,1] after the second.
        for (int j = 0; j < this.m_NbCountry; j++)
        {
            for (int k = 0; k < this.m_NbCountry - 1; k++)
            {
                if (this.m_NbPlayerPerCountry[this.m_NbPlayerSortCountry[k]] < this.m_NbPlayerPerCountry[this.m_NbPlayerSortCountry[k + 1]])
                {
                    CToo.Swap<int>(ref this.m_NbPlayerSortCountry[k], ref this.m_NbPlayerSortCountry[k + 1]);
                }
            }
        }
        if (Print)
        {
            Debug.Log("\n=====> Nb Players per Country\n");
            for (int l = 0; l < this.m_NbCountry; l++)
            {
                // Before the first country with 1 or fewer players is printed, its sorted position
                // l is logged as the number of countries with 2 or more players. In the [3,0,5]
                // example this happens at l=2, so it logs 2.
                if (!Below2Shown && this.m_NbPlayerPerCountry[this.m_NbPlayerSortCountry[l]] <= 1)
                {
                    Below2Shown = true;
                    Debug.LogFormat("==> NbCountries with 2 or more players = {0:D}\n", new object[] { l });
                }
                Debug.LogFormat("\t{0,3:D} - {1} ({2}): {3,2:D}\n", new object[] { l + 1, this.m_Country[this.m_NbPlayerSortCountry[l]].pCode3L, this.m_Country[this.m_NbPlayerSortCountry[l]].pCode, this.m_NbPlayerPerCountry[this.m_NbPlayerSortCountry[l]] });
            }
        }
        return this.m_NbPlayerPerCountry;
    }

    /// <summary>
    /// Talent is a space-separated list of "name value" pairs. Each name is matched, ignoring case,
    /// against the 18 entries of m_TalentEntry, and its value is parsed into pb.Talent at the
    /// matching index.
    /// </summary>
    internal void ParseTalent(CPlayerBnk pb, string Talent)
    {
        string[] token = CToo.GetToken(Talent, ' ');
        int LastTokenIndex = (int)token.Length - 1;
        // The loop stops before the last token, so a trailing name with no value is ignored. For
        // example, five tokens give LastTokenIndex 4: pairs (0,1) and (2,3) are read, and token 4
        // is skipped.
        for (int i = 0; i < LastTokenIndex; i += 2)
        {
            string TalentName = token[i];
            int TalentIndex = 0;
            while (TalentIndex < 18)
            {
                if (!CWorldTour.m_TalentEntry[TalentIndex].Equals(TalentName, StringComparison.InvariantCultureIgnoreCase))
                {
                    TalentIndex++;
                }
                else
                {
                    if (!CMath.ParseFloat(token[i + 1], ref pb.Talent[TalentIndex]))
                    {
                        Debug.LogWarningFormat("Warning: wrong format for number '{0}' in Talent list '{1}'", new object[] { token[i + 1], Talent });
                    }
                    break;
                }
            }
            // If the search reaches 18, no entry matched; the name is logged and the pair is
            // skipped.
            if (TalentIndex == 18)
            {
                Debug.LogWarningFormat("Warning: '{0}' isn't a Talent in Talent list '{1}'", new object[] { TalentName, Talent });
            }
        }
    }

    internal void InitOutfitBnk()
    {
        // A static flag makes the body run once per process. A second pass would also add the same
        // names to m_OutfitDic again, and Dictionary.Add throws on a duplicate key.
        if (CWorldTour.m_OutfitBnkInitialized)
        {
            return;
        }
        CWorldTour.m_OutfitBnkInitialized = true;
        for (int i = 0; i < 14; i++)
        {
            // j = 0 is male and j = 1 is female. For the male pass, a section named after the
            // outfit alone is tried first and is shared by both genders. Otherwise a "Male_" or
            // "Female_" prefixed section is used.
            for (int j = 0; j < 2; j++)
            {
                SOutfitBnk pOutfit = CPlayerBnk.m_OutfitBnk[i];
                CTooIni.CSection cSection = (j != 0 ? null : CToo.m_Ini.FindSection(pOutfit.Name, false, false));
                bool SharedSection = true;
                if (cSection == null)
                {
                    cSection = CToo.m_Ini.FindSection(string.Format("{0}_{1}", (j != 0 ? "Female" : "Male"), pOutfit.Name), false, false);
                    SharedSection = false;
                }
                CAssert.Check(cSection != null, string.Empty);
                if (cSection != null)
                {
                    pOutfit.NbPreset = cSection.GetInt("NbPreset", 0, true);
                    // NbTypeFull is preferred; its -1 default marks it as missing, and NbType is
                    // then used instead.
                    pOutfit.NbNum[j] = cSection.GetInt("NbTypeFull", -1, true);
                    if (pOutfit.NbNum[j] < 0)
                    {
                        pOutfit.NbNum[j] = cSection.GetInt("NbType", 0, true);
                    }
                    pOutfit.NbModel[j] = cSection.GetInt("NbModel", 0, true);
                    // A negative NbModel means the model count differs per type. The counts are
                    // then read from NbModel1..NbModelN, where N is the type count before the
                    // "none" slot is added below.
                    if (pOutfit.NbModel[j] < 0)
                    {
                        pOutfit.NbNumPerModel[j] = new int[pOutfit.NbNum[j]];
                        for (int k = 0; k < pOutfit.NbNum[j]; k++)
                        {
                            pOutfit.NbNumPerModel[j][k] = cSection.GetInt(string.Concat("NbModel", (k + 1).ToString()), 0, true);
                        }
                    }
                    // FirstType 0 marks the outfit as allowing none, and one extra choice is added
                    // to the type count for it.
                    pOutfit.CanNone = cSection.GetInt("FirstType", 0, true) == 0;
                    if (pOutfit.CanNone)
                    {
                        pOutfit.NbNum[j]++;
                    }
                    // A shared section gives the female count the same value, and the break skips
                    // the female pass.
                    if (SharedSection)
                    {
                        pOutfit.NbNum[1 - j] = pOutfit.NbNum[j];
                        break;
                    }
                }
            }
        }
        // These ini values are maximum indices, so one is added to turn each into a count. For
        // example, MaxServe 2 gives 3 serve animations, and a missing key gives 1.
        CWorldTour.m_NbForehand = CToo.m_Ini.GetInt("StrikeAnim", "MaxForehand", 0, true) + 1;
        CWorldTour.m_NbForehand2H = CToo.m_Ini.GetInt("StrikeAnim", "MaxForehand_2H", 0, true) + 1;
        CWorldTour.m_NbBackhand = CToo.m_Ini.GetInt("StrikeAnim", "MaxBackhand", 0, true) + 1;
        CWorldTour.m_NbBackhand2H = CToo.m_Ini.GetInt("StrikeAnim", "MaxBackhand_2H", 0, true) + 1;
        CWorldTour.m_NbService = CToo.m_Ini.GetInt("StrikeAnim", "MaxServe", 0, true) + 1;
        CWorldTour.m_NbSliceBH = CToo.m_Ini.GetInt("StrikeAnim", "MaxSliceBH", 0, true) + 1;
        CWorldTour.m_NbReturn = CToo.m_Ini.GetInt("StrikeAnim", "MaxReturn", 0, true) + 1;
        CWorldTour.g_NbGruntMale = CToo.m_Ini.GetInt("Male_Grunt", "NbType", 0, true);
        CWorldTour.g_NbGruntFemale = CToo.m_Ini.GetInt("Female_Grunt", "NbType", 0, true);
        // Each outfit gets its enum type from its array position and is registered by lowercase
        // name. This loop covers the full array length, while the loop above covers a fixed 14
        // entries.
        for (int l = 0; l < (int)CPlayerBnk.m_OutfitBnk.Length; l++)
        {
            SOutfitBnk pOutfit = CPlayerBnk.m_OutfitBnk[l];
            pOutfit.m_Type = (EOutfitBnk)l;
            CPlayerBnk.m_OutfitDic.Add(pOutfit.Name.ToLowerInvariant(), pOutfit);
        }
    }
}
