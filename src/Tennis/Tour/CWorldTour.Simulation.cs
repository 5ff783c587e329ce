using System;
using System.IO;
using UnityEngine;

// The World Tour members that the pieces call and no piece writes: the forces of the match simulation,
// form, tiredness, rest and training, surfaces, and the human match save.
internal partial class CWorldTour
{
    // -----
    // Skill of a player on the day's surface: service skills scale with the surface, the others get a bonus
    private static float SkillOnGround(CPlayerBnk pb, ESkill Skill, float[] BonusGround)
    {
        int s = (int)Skill;
        if (BonusGround == null)
            return pb.Skill[s];
        if (s >= (int)ESkill.e_Service_Power && s <= (int)ESkill.e_Return)
            return pb.Skill[s] * BonusGround[s];
        return pb.Skill[s] * (1f + BonusGround[s]);
    }

    // Rally force: the baseline game, weighted by the competition (c: 0 single, 1 double, < 0 normed 0..1),
    // against the opponent's style; BasePoint is added when not normed
    internal float GetRallyForce(CPlayerBnk pb, int c, float[] BonusGround, float BasePoint, CPlayerBnk Opp, bool Inverted, int Side)
    {
        float Sum =
              2.0f * SkillOnGround(pb, ESkill.e_Forehand_Power, BonusGround)
            + 2.5f * SkillOnGround(pb, ESkill.e_Forehand_Consistency, BonusGround)
            + 1.5f * SkillOnGround(pb, ESkill.e_Forehand_Precision, BonusGround)
            + 1.5f * SkillOnGround(pb, ESkill.e_Backhand_Power, BonusGround)
            + 2.0f * SkillOnGround(pb, ESkill.e_Backhand_Consistency, BonusGround)
            + 1.5f * SkillOnGround(pb, ESkill.e_Backhand_Precision, BonusGround)
            + 1.0f * SkillOnGround(pb, ESkill.e_TopSpin, BonusGround)
            + 1.5f * SkillOnGround(pb, ESkill.e_Speed, BonusGround)
            + 1.0f * SkillOnGround(pb, ESkill.e_Stamina, BonusGround)
            + 0.5f * SkillOnGround(pb, ESkill.e_Reflexes, BonusGround)
            + 1.0f * pb.Skill[(int)ESkill.e_Tactic]
            + 1.0f * pb.Skill[(int)ESkill.e_Positioning]
            + 0.5f * pb.Skill[(int)ESkill.e_Concentration];
        float Weight = 17.5f;
        // the net game and the special shots count more in doubles
        float Net = SkillOnGround(pb, ESkill.e_ForehandVolley, BonusGround) + SkillOnGround(pb, ESkill.e_BackhandVolley, BonusGround)
            + SkillOnGround(pb, ESkill.e_NetPresence, BonusGround) + SkillOnGround(pb, ESkill.e_Smash, BonusGround);
        float Special = pb.Skill[(int)ESkill.e_Lob] + pb.Skill[(int)ESkill.e_Passing] + pb.Skill[(int)ESkill.e_Dropshot] + pb.Skill[(int)ESkill.e_Counter];
        bool Double = c == 1 || c == -2;
        Sum += (Double ? 1.5f : 0.5f) * Net + 0.5f * Special;
        Weight += (Double ? 6f : 2f) + 2f;
        if (Double)
            Sum += 2f * pb.Skill[(int)ESkill.e_DoubleSpirit];
        if (Double)
            Weight += 2f;
        float Norm = Sum / (Weight * 100f);
        // the opponent's style: the counter punchers eat the powerful baseliners, the volleyers the defenders
        if (Opp != null)
            Norm *= 1f + 0.05f * (m_BonusSkill[(int)pb.Style, (int)ESkill.e_Counter] - m_BonusSkill[(int)Opp.Style, (int)ESkill.e_Counter]) * 0.25f
                * (Inverted ? -1f : 1f);
        if (c < 0)
            return Norm;
        return BasePoint + Norm * 3000f;
    }

    // Return force (0..1): return, reflexes, anticipation
    internal float GetReturnForce(CPlayerBnk pb, int c, float[] BonusGround)
    {
        float Sum = 3f * SkillOnGround(pb, ESkill.e_Return, BonusGround)
            + 1.5f * SkillOnGround(pb, ESkill.e_Reflexes, BonusGround)
            + 1f * SkillOnGround(pb, ESkill.e_Speed, BonusGround)
            + 1f * pb.Skill[(int)ESkill.e_Forehand_Consistency]
            + 1f * pb.Skill[(int)ESkill.e_Backhand_Consistency]
            + 0.5f * pb.Skill[(int)ESkill.e_Positioning];
        return Sum / 800f;
    }

    // Serve force: the chance (0..1) to hold a service game before the rallies count, against the opponents' return
    // (OppReturnForce < 0 or no opponent: the serve alone, normed)
    internal float GetServeVsReturn(CPlayerBnk pb, int c, float[] BonusGround, float Scale, CPlayerBnk Opp, CPlayerBnk OppPartner,
        float OppReturnForce, int Side)
    {
        float Serve = (2.5f * SkillOnGround(pb, ESkill.e_Service_Power, BonusGround)
            + 2f * SkillOnGround(pb, ESkill.e_Service_Consistency, BonusGround)
            + 2f * SkillOnGround(pb, ESkill.e_Service_Precision, BonusGround)
            + 0.5f * pb.Skill[(int)ESkill.e_Strength]
            + 0.5f * pb.Skill[(int)ESkill.e_ColdBlood]) / 750f;
        // tall players serve better
        Serve *= 1f + Mathf.Clamp(pb.Talent[(int)ETalent.e_Height] - 185f, -20f, 25f) * 0.002f;
        if (m_WTA)
            Serve *= m_WomanServeEfficiency > 0 ? m_WomanServeEfficiency : 1f;
        Serve *= Scale;
        if (Opp == null || OppReturnForce < 0)
            return Serve;
        if (OppPartner != null)
            OppReturnForce = (OppReturnForce + GetReturnForce(OppPartner, c, BonusGround)) * 0.5f;
        // an even serve against an even return holds 3 games out of 4
        return Mathf.Clamp(0.75f + 0.6f * (Serve - OppReturnForce), 0.3f, 0.97f);
    }

    // Chance to win the service game: Serve is the hold chance before the rallies, Ratio the returner's rally force over the server's
    internal float GetServerChance(float Serve, float Ratio)
    {
        Serve = Mathf.Clamp(Serve, 0.01f, 0.99f);
        return Mathf.Pow(Serve, Mathf.Clamp(Ratio * Ratio, 0.1f, 10f));
    }

    // Table over the surface speed (slow .. fast), interpolated on BonusGround[e_BG_SurfaceSpeed] (-1 .. 1)
    internal float GetSurfaceScale(float[] BonusGround, float[] Table)
    {
        float x = (Mathf.Clamp(BonusGround[(int)ESkill.e_BG_SurfaceSpeed], -1f, 1f) + 1f) * 0.5f * (Table.Length - 1);
        int i = Mathf.Min((int)x, Table.Length - 2);
        return Mathf.Lerp(Table[i], Table[i + 1], x - i);
    }

    // The higher, the less the stress of an upset shakes the player (random ^ power)
    internal float GetStressPow(CPlayerBnk pb)
    {
        return 0.5f + (pb.Skill[(int)ESkill.e_ColdBlood] + pb.Skill[(int)ESkill.e_Concentration]) * 0.01f;
    }

    // Bonus and malus of the day in a single (home crowd, favourite surface, talents), added to the rally force;
    // they are flagged in m_BonusFlag[Side] (bit j = m_BonusEntry[j]) for the match screen
    internal float ApplyBonusMalus(CPlayerBnk pb, CPlayerBnk Opp, float[] BonusGround, int Side)
    {
        float Force = 0;
        float Speed = BonusGround[(int)ESkill.e_BG_SurfaceSpeed];
        STournamentBnk Trn = m_pCurrentMatch != null && m_DoRound.TrnNum >= 0 && m_DoRound.TrnNum < es_MaxTournamentPerWeek
            && m_TournamentOfWeek[m_DoRound.TrnNum][m_Mi.Compet].BnkNum >= 0
            ? m_TourBnk[m_TournamentOfWeek[m_DoRound.TrnNum][m_Mi.Compet].BnkNum] : null;
        if (Trn != null && Trn.Country == pb.Country)
        {
            Force += 60;
            m_BonusFlag[Side] |= 1 << 0;
        }
        float Fav = pb.FavoriteGroundSpeed == -2f ? m_StyleToFavGroundSpeed[(int)pb.Style] : pb.FavoriteGroundSpeed;
        float Gap = Mathf.Abs(Fav - Speed);
        if (Gap < 0.25f)
        {
            Force += 80 * (1 - Gap * 4);
            m_BonusFlag[Side] |= 1 << 1;
        }
        else if (Gap > 1f && pb.Talent[(int)ETalent.e_SurfaceSwitcher] == 0)
        {
            Force -= 60 * (Gap - 1);
            m_BonusFlag[Side] |= 1 << 2;
        }
        if (pb.Talent[(int)ETalent.e_Upsetter] != 0 && Opp != null && Opp.BestRank < pb.BestRank)
        {
            Force += pb.Talent[(int)ETalent.e_Upsetter];
            m_BonusFlag[Side] |= 1 << 3;
        }
        if (pb.Talent[(int)ETalent.e_Champion] != 0 && m_RoundStress > 0)
        {
            Force += pb.Talent[(int)ETalent.e_Champion] * m_RoundStress * 0.01f;
            m_BonusFlag[Side] |= 1 << 4;
        }
        return Force;
    }

    // Form of the day (about 0.8 .. 1.1): the short and long term forms, the player's constancy, a good day now and then;
    // Embellishment: the flashy talent of a dominating player; RandomScale 0 gives the expected form
    internal float GetFormOfDay(CPlayerBnk pb, float Embellishment, float RandomScale = 1f)
    {
        float Form = 0.85f + 0.1f * pb.Skill[(int)ESkill.e_LongTermForm] * 0.01f + 0.05f * pb.Skill[(int)ESkill.e_ShortTermForm] * 0.01f;
        float Inconstancy = (m_InconstancyAdd + (100f - pb.Skill[(int)ESkill.e_Constancy]) * m_InconstancyMul) * 0.1f;
        Form += (TemRandom() * 2f - 1f) * Inconstancy * RandomScale;
        if (TemRandom() < m_GoodDayRate * RandomScale)
            Form += 0.2f * m_GoodInconstancyScale;
        Form += Embellishment * 0.0005f;
        return Mathf.Clamp(Form, 0.7f, 1.1f);
    }

    // Motivation (0..100) of a player for the tournament he plays this week: higher at home and in the big events
    internal float GetLocalMotivation(int TourNum)
    {
        CPlayerBnk pb = GetPlayerBnk(TourNum);
        SPlayerTour pt = GetPlayerTour(TourNum);
        float Motivation = pb.Skill[(int)ESkill.e_Motivation];
        if (pt.TournamentBnk >= 0)
        {
            STournamentBnk Trn = m_TourBnk[pt.TournamentBnk];
            if (Trn.Country == pb.Country)
                Motivation += 10f;
            ETypeRank Type = m_Category[Trn.Category].TypeRank;
            if (Type == ETypeRank.e_Slam || Type == ETypeRank.e_Davis || Type == ETypeRank.e_Olympics)
                Motivation += 15f;
            else if (Type >= ETypeRank.e_Challenger)
                Motivation -= 10f;
        }
        return Mathf.Clamp(Motivation, 0f, 100f);
    }

    // -----
    // End of a game of the simulation: the players tire; returns the team that wins because the other retires, or -1
    internal int FinishedGame(int c, int Winner, int NbPoint, float SurfaceSpeed, bool MatchEnded)
    {
        // long points on slow courts tire more
        float Cost = NbPoint * 0.12f * (1f - SurfaceSpeed * 0.2f) * (c == 1 ? 0.5f : 1f);
        for (int i = 0; i < m_Mi.NbPlayer; i++)
        {
            CPlayerBnk pb = m_Mp[i].m_Pb;
            pb.Skill[(int)ESkill.e_ShortTermForm] = Mathf.Max(0f, pb.Skill[(int)ESkill.e_ShortTermForm] - Cost * (1.25f - pb.Skill[(int)ESkill.e_Stamina] * 0.005f));
            CopyBackSkill(m_Mp[i]);
        }
        if (MatchEnded || m_HumanMatch == EHumanMatch.e_None)      // injuries in the matches the human plays or watches, as on court
            return -1;
        for (int i = 0; i < m_Mi.NbPlayer; i++)
        {
            CMatchPlayer Mp = m_Mp[i];
            SPlayerTour pt = GetPlayerTour(Mp.m_Pb.TourNum);
            if (pt.Incapacitated)
                continue;
            HandleInjuryRisk(Mp.m_Pb, true, Cost * 0.1f);
            CopyBackSkill(Mp);
            if (pt.Incapacitated)
                return (i & 1) ^ 1;
        }
        return -1;
    }

    // The skills a match changes for good (forms, injury risk, experience, surfaces) go back to the player's saved skills
    internal void CopyBackSkill(CMatchPlayer Mp)
    {
        for (int i = 0; i < m_SkillToCopyBack.Length; i++)
            Mp.m_SkillBak[m_SkillToCopyBack[i]] = Mp.m_Pb.Skill[m_SkillToCopyBack[i]];
    }

    // Playing tires the player and gets him used to the surface he plays on
    internal void PlayingOnSurface(CPlayerBnk pb, float Tiredness)
    {
        pb.Skill[(int)ESkill.e_ShortTermForm] = Mathf.Max(0f, pb.Skill[(int)ESkill.e_ShortTermForm] - Tiredness * 20f);
        TrainSurface(pb, Tiredness * 10f, 1f);
    }

    // The surface skill (e_Surface_Slow .. e_Surface_Fast) matching a surface speed (-1 .. 1); the remainder says toward which one it drifts
    internal void SetPlayingSurface(SPlayerTour pt, float SurfaceSpeed)
    {
        float Pos = (Mathf.Clamp(SurfaceSpeed, -1f, 1f) + 1f) * 2f;
        int Index = Mathf.RoundToInt(Pos);
        pt.PlayingSurface = (sbyte)((int)ESkill.e_Surface_Slow + Index);
        pt.PlayingSurfaceAlt = Pos - Index;
    }

    // The bank says the player took this week off last year: he skips it again
    internal bool TournamentMissedLastYear(SPlayerTour pt, int Week, int c, ETour Tour)
    {
        if (pt.Human || Tour == ETour.e_Tour_Junior)
            return false;
        CPlayerBnk pb = GetPlayerBnk(pt.TourNum);
        int y = m_Global.StartYear + m_Global.YearIndex - 1 - pb.Date[(int)CPlayerBnk.EPlayerDate.e_YearStart];
        return pb.OffTime != null && y >= 0 && y < pb.OffTime.Length && (pb.OffTime[y] & (1UL << Mathf.Clamp(Week, 0, 63))) != 0;
    }

    // Talents and their stars, for the menus
    internal void InitTalentInfo()
    {
        for (int i = 0; i < m_TalentEntry.Length; i++)
        {
            CToo.m_Ini.SetValue("WT_Intern", "TalentName" + i.ToString("D2"), m_TalentEntry[i]);
            CToo.m_Ini.SetValue("WT_Intern", "TalentStar" + i.ToString("D2"), (double)m_TalentToStar[i]);
        }
        CToo.m_Ini.SetValue("WT_Intern", "NbTalent", (double)m_TalentEntry.Length);
    }

    // -----
    // Rest: the short term form (energy) comes back, WT_Static/RestRate per 40 points
    internal void Rest(CPlayerBnk pb, float Point)
    {
        float Gain = Point * m_RestRate / 40f;
        pb.Skill[(int)ESkill.e_ShortTermForm] = Mathf.Min(100f, pb.Skill[(int)ESkill.e_ShortTermForm] + Gain);
        pb.Skill[(int)ESkill.e_InjuryRisk] = Mathf.Max(0f, pb.Skill[(int)ESkill.e_InjuryRisk] - Gain * 0.05f);
    }

    // End of the day: the rest of the day off and/or the night's sleep
    internal void RestAndSleep(CPlayerBnk pb, bool Sleep, bool DayRest)
    {
        if (DayRest)
            Rest(pb, es_RestBaseRate);
        if (Sleep)
            Rest(pb, 2f * es_RestBaseRate);
    }

    // One hour of effort: Scale tires the body (and risks an injury), LongScale builds the long term form while fresh enough;
    // returns true when the player got injured
    internal bool TrainTiredNess(CPlayerBnk pb, float Scale, float LongScale)
    {
        pb.Skill[(int)ESkill.e_ShortTermForm] = Mathf.Max(0f, pb.Skill[(int)ESkill.e_ShortTermForm] - Scale * 3f * (1.25f - pb.Skill[(int)ESkill.e_Stamina] * 0.005f));
        float Long = pb.Skill[(int)ESkill.e_ShortTermForm] > 50f ? LongScale * 0.05f : -LongScale * 0.1f;
        pb.Skill[(int)ESkill.e_LongTermForm] = Mathf.Clamp(pb.Skill[(int)ESkill.e_LongTermForm] + Long, 0f, 100f);
        if (Scale <= 0f)
            return false;
        int Injured = m_GotInjuredCount;
        HandleInjuryRisk(pb, false, Scale);
        return m_GotInjuredCount != Injured;
    }

    // Getting used to the surface the player trains or plays on
    internal void TrainSurface(CPlayerBnk pb, float Point, float Scale)
    {
        SPlayerTour pt = GetPlayerTour(pb.TourNum);
        if (pt == null || pt.PlayingSurface < (int)ESkill.e_Surface_Slow)
            return;
        int s = pt.PlayingSurface;
        pb.Skill[s] = Mathf.Min(100f, pb.Skill[s] + (100f - pb.Skill[s]) * 0.002f * Point * Scale);
    }

    // Body training (ETraining e_TP_*) for NbHour hours; e_TP_Rest rests with the physiotherapist
    internal void TrainBody(int PlayerNum, ETraining Training, int NbHour)
    {
        CPlayerBnk pb = GetPlayerBnk(PlayerNum);
        SPlayerTour pt = GetPlayerTour(PlayerNum);
        RecordTraining(ETrainingKind.e_Body, (int)Training, NbHour);
        if (Training == ETraining.e_TP_Rest || !pt.Human)
        {
            float Bonus = pt.Human ? GetTrainerBonus(pb, ETrainerSkill.e_TS_Physiotherapist, EBasePoint.e_Scale) * Mathf.Max(1f, m_PhysioRestScale * 0.5f) : 1f;
            for (int h = 0; h < NbHour; h++)
            {
                Rest(pb, 3f * Bonus);
                TrainTiredNess(pb, 0f, 0f);
            }
            return;
        }
        ESkill[] Skills;
        switch (Training)
        {
            case ETraining.e_TP_Jogging: Skills = new[] { ESkill.e_Stamina, ESkill.e_Speed }; break;
            case ETraining.e_TP_Building: Skills = new[] { ESkill.e_Strength, ESkill.e_Tonicity }; break;
            case ETraining.e_TP_Bicycle: Skills = new[] { ESkill.e_Stamina, ESkill.e_Tonicity }; break;
            case ETraining.e_TP_Swimming: Skills = new[] { ESkill.e_Stamina, ESkill.e_Strength }; break;
            case ETraining.e_TP_Sprint: Skills = new[] { ESkill.e_Speed, ESkill.e_Reflexes }; break;
            default: Skills = new[] { ESkill.e_Concentration, ESkill.e_Reflexes }; break;   // yoga
        }
        float Tiredness = IsTiring(Training) ? 1f : 0.25f;
        for (int h = 0; h < NbHour; h++)
        {
            foreach (ESkill s in Skills)
                TrainSkill(PlayerNum, s, 1, 1f / Skills.Length, ETrainingMode.e_Special);
            if (TrainTiredNess(pb, Tiredness, 1f))
                break;
        }
    }

    // Mental training: one mental skill, with the mental trainer
    internal void TrainMental(int PlayerNum, ESkill Skill, int NbHour)
    {
        RecordTraining(ETrainingKind.e_Mental, (int)Skill, NbHour);
        TrainSkill(PlayerNum, Skill, NbHour, 1f, ETrainingMode.e_Normal);
    }

    // Bundle training (ETraining e_TB_*): a group of shots, the hours shared between its skills
    internal void TrainBundle(int PlayerNum, ETraining Bundle, int NbHour)
    {
        RecordTraining(ETrainingKind.e_Bundle, (int)Bundle, NbHour);
        ESkill[] Skills;
        switch (Bundle)
        {
            case ETraining.e_TB_Rally: Skills = new[] { ESkill.e_Forehand_Power, ESkill.e_Forehand_Consistency, ESkill.e_Forehand_Precision, ESkill.e_Backhand_Power, ESkill.e_Backhand_Consistency, ESkill.e_Backhand_Precision }; break;
            case ETraining.e_TB_Service: Skills = new[] { ESkill.e_Service_Power, ESkill.e_Service_Consistency, ESkill.e_Service_Precision }; break;
            case ETraining.e_TB_SpecialShots: Skills = new[] { ESkill.e_Return, ESkill.e_Lob, ESkill.e_Passing, ESkill.e_Dropshot, ESkill.e_Counter }; break;
            default: Skills = new[] { ESkill.e_ForehandVolley, ESkill.e_BackhandVolley, ESkill.e_Smash, ESkill.e_NetPresence }; break;
        }
        for (int h = 0; h < NbHour; h++)
            TrainSkill(PlayerNum, Skills[h % Skills.Length], 1, 1f, ETrainingMode.e_Bundle);
    }

    // Practice match with a partner: the style's skills, more when the partner is stronger; both players tire
    internal void TrainPractise(int PlayerNum, int PartnerNum, int NbHour)
    {
        CPlayerBnk pb = GetPlayerBnk(PlayerNum);
        CPlayerBnk Partner = GetPlayerBnk(PartnerNum);
        RecordTraining(ETrainingKind.e_Practice, PartnerNum, NbHour);
        float Level = Partner != null ? Mathf.Clamp(Partner.GetForces() / Mathf.Max(1f, pb.GetForces()), 0.5f, 1.5f) : 1f;
        int Spread = 0;
        for (int i = 0; i < (int)ESkill.e_Nb; i++)
            if (m_CanTrainInPracticeMatch[i])
                Spread += Mathf.Max(1, Mathf.Abs(m_BonusSkill[(int)pb.Style, i]));
        for (int h = 0; h < NbHour; h++)
        {
            int Pick = TemRandom(Spread);
            int i = 0;
            for (; i < (int)ESkill.e_Nb; i++)
                if (m_CanTrainInPracticeMatch[i])
                {
                    Pick -= Mathf.Max(1, Mathf.Abs(m_BonusSkill[(int)pb.Style, i]));
                    if (Pick < 0)
                        break;
                }
            TrainSkill(PlayerNum, (ESkill)Mathf.Min(i, (int)ESkill.e_NetPresence), 1, Level, ETrainingMode.e_Special);
            TrainSurface(pb, 5f, 1f);
            bool Injured = TrainTiredNess(pb, 1f, 1f);
            if (Partner != null)
                TrainTiredNess(Partner, 1f, 0f);
            if (Injured)
                break;
        }
    }

    // -----
    // After a human match (played or watched): the humans earn experience, the match is no more in progress
    internal void AfterHumanMatch(int TrnOfWeek, SMatch Match, int c, int[] SetWon, bool ThirdPlaceMatch)
    {
        int Winner = SetWon[0] <= SetWon[1] ? 1 : 0;
        STournamentWeek Trn = m_TournamentOfWeek[TrnOfWeek][c];
        for (int i = 0; i < 4; i++)
        {
            int Num = i < 2 ? Match.Player[i] : (Match.Player[i & 1] >= 0 ? GetPlayerTour(Match.Player[i & 1]).Partner[0] : -1);
            if (Num < 0 || !IsHuman(Num) || (i >= 2 && c == 0))
                continue;
            float Xp = (i & 1) == Winner ? m_XpForNormalRound * (1 + Trn.Round) : m_XpForLoss;
            RaiseXp(GetPlayerBnk(Num), ThirdPlaceMatch ? Xp * 0.5f : Xp);
        }
        m_HumanMatch = EHumanMatch.e_None;
        m_InMatch = EInMatch.e_IM_No;
        CToo.m_Ini.SetValue("WT_Sav", "InMatch", 0d);
    }

    // -----
    // The match in progress: the court's score, statistics and players, read back by LoadMatch
    internal void SaveMatch(string FileName, bool ForTour)
    {
        string Path = CGameSys.AddPathToProfile(ForTour ? FileName : FileName + ".match", m_WTA && ForTour ? "WTA" : null);
        CTooFile Fp = CTooFile.Create(Path, false, FileAccess.Write);
        if (Fp == null)
        {
            Debug.LogWarningFormat("Warning: can't create match file '{0}'\n", Path);
            return;
        }
        SaveMatch(Fp, ForTour);
        Fp.Close();
    }

    internal void SaveMatch(CTooFile Fp, bool ForTour = false)
    {
        const int es_MatchVersion = 2;
        CCourt court = CGameTe.m_Court;
        Fp.WriteString("TeMatch0C");
        Fp.WriteByte(es_MatchVersion);
        Fp.WriteInt(ForTour ? m_CurrentMatchId : -1);
        for (int i = 0; i < court.m_LastGameStat.Length; i++)
            for (int j = 0; j < court.m_LastGameStat[i].Length; j++)
                court.m_LastGameStat[i][j].Save(Fp);
        for (int i = 0; i < court.m_AiStat.Length; i++)
            court.m_AiStat[i].Save(Fp);
        for (int i = 0; i < court.m_PrevStat.Length; i++)
            court.m_PrevStat[i].Save(Fp);
        WriteInts(Fp, court.m_Score);
        WriteInts(Fp, court.m_ScoreTie);
        WriteInts(Fp, court.m_Points);
        WriteInts(Fp, court.m_Set);
        for (int i = 0; i < court.m_Stat.Length; i++)
            for (int j = 0; j < court.m_Stat[i].Length; j++)
                court.m_Stat[i][j].Save(Fp);
        WriteInts(Fp, court.m_SetTime);
        WriteInts(Fp, court.m_SetAddSimulTime);
        Fp.WriteTF(CGameTe.m_CurrentTime);
        Fp.WriteInt(court.m_LastSetTime);
        Fp.WriteInt(court.m_LastSetAddSimulTime);
        Fp.WriteSByte((sbyte)(int)court.m_Ball.m_ServiceSide);
        Fp.WriteInt(court.m_Tie);
        Fp.WriteInt(court.m_ReturnerTeam);
        Fp.WriteInt(court.m_ServerTeam);
        Fp.WriteInt(court.m_ServerTie);
        Fp.WriteInt(court.m_ReturnerTie);
        Fp.WriteInt(court.m_SetNum);
        Fp.WriteSByte((sbyte)(int)court.m_PlaySide);
        for (int i = 0; i < 4; i++)
        {
            CPlayer player = court.m_Player[i];
            Fp.WriteInt(player.m_Info.Dist[0]);
            Fp.WriteInt(player.m_Info.Ace[0]);
            for (int j = 0; j < 7; j++)
            {
                Fp.WriteInt(player.m_Info.NbStrike[j][0]);
                Fp.WriteInt(player.m_Info.NbStrike[j][2]);
                Fp.WriteInt(player.m_Info.NbStrike[j][4]);
            }
            Fp.WriteTF(player.m_Breath);
            Fp.WriteTF(player.m_Energy);
            Fp.WriteTF(player.m_TiredBreath);
            Fp.WriteTF(player.m_FormOfDay);
            WriteInts(Fp, player.m_NbServe);
            int MaxServe = 0;
            for (int k = 0; k < player.m_ServeResult.Length; k++)
                MaxServe = Mathf.Max(MaxServe, Mathf.Min(player.m_NbServe[k], player.m_ServeResult[k].Length));
            Fp.WriteShort((short)MaxServe);
            for (int k = 0; k < player.m_ServeResult.Length; k++)
                for (int j = 0, Nb = Mathf.Min(player.m_NbServe[k], MaxServe); j < Nb; j++)
                    player.m_ServeResult[k][j].Save(Fp);
            Fp.WriteShort((short)player.m_XpBoostNbPoint);
            Fp.WriteTF(player.m_XpBoost);
            for (int j = 0; j < 42; j++)
                Fp.WriteTF(player.m_Skill[j]);
            for (int k = 0; k < 2; k++)
                for (int j = 0; j < 18; j++)
                    Fp.WriteShort((short)player.m_CoachingValue[k][j]);
            Fp.WriteTF(player.m_CoachingMalus);
            Fp.WriteTF(player.m_CoachingTemporaryMalus);
            Fp.WriteTF(player.m_CoachingLastChangeTime);
            Fp.WriteSByte((sbyte)player.m_CoachingLastChangedValue);
            Fp.WriteBool(player.m_CoachingGiveMalusForChange);
            Fp.WriteTF(player.m_RallyStressRate);
        }
        Fp.WriteInt(court.m_NbSet);
        Fp.WriteInt(court.m_AddSimulTime);
        Fp.WriteSByte((sbyte)(court.m_GiveUp + 1));
        Fp.WriteSByte((sbyte)court.m_GameState);
        Fp.WriteUInt(court.m_Stadium.m_CrowdSeed);
        Fp.WriteFloat(court.m_Stadium.m_CrowdDensity);
        Fp.WriteInt((int)court.m_RestMode);
        for (int i = 0; i < 2; i++)
            Fp.WriteSByte((sbyte)court.m_DoubleSwapReturnSide[i]);
        Fp.WriteInt(court.m_PlayerCfg);
        Fp.WriteInt(court.m_NbDeuce);
        Fp.WriteInt(court.m_NbBreakPointSavedByAceInThisGame);
    }

    // Int arrays as CTooFile.Read reads them back
    private static void WriteInts(CTooFile Fp, int[] Array)
    {
        foreach (int v in Array)
            Fp.WriteInt(v);
    }

    private static void WriteInts(CTooFile Fp, int[][] Array)
    {
        foreach (int[] Row in Array)
            WriteInts(Fp, Row);
    }

    // The match file of the profile, read back into the court
    internal bool LoadMatch(string FileName, bool ForTour)
    {
        string Path = CGameSys.AddPathToProfile(ForTour ? FileName : FileName + ".match", m_WTA && ForTour ? "WTA" : null);
        CTooFile Fp = CTooFile.Open(Path, FileAccess.Read, true);
        if (Fp == null)
            return false;
        bool Result = LoadMatch(Fp, Path, ForTour);
        Fp.Close();
        return Result;
    }
}
