using System;

// The dynamic state of one player on the World Tour: where he is, what he plays, his competitions (single/double),
// his partners and coach, his training of the day.
internal class SPlayerTour
{
    [Flags]
    internal enum EFlag : byte
    {
        e_PureJunior = 1 << 0,      //!< created as a junior that never was in the bank
    }

    internal EFlag Flag;
    internal short TourNum = -1;
    internal short TournamentBnk = -1;           //!< tournament where the player is this week, -1 = none
    internal short CurrentLocation = -1;         //!< travel zone where the player is, -1 = at home
    internal short TrainingSurface = -1;
    internal sbyte PlayingSurface = -1;          //!< surface skill the player is used to right now
    internal float PlayingSurfaceAlt;            //!< drift towards the next/previous surface skill
    internal bool Active;
    internal bool Human;
    internal bool WasHuman;
    internal bool Incapacitated;
    internal bool InCoachCenter;
    internal bool LastYear;
    internal bool YearOff;
    internal byte HumanNum;
    internal int CoachNum = -1;
    internal byte CoachGoal;
    internal byte CoachCommission;
    internal sbyte NbWeekLookingForCoach = -1;
    internal int NbDaySinceLastDrop;
    internal int NbTrainingHour;
    internal float NbPlayedHour;
    internal short[] Partner = new short[2];     //!< [0] = double partner of the week, [1] = next week's
    internal short[] BestRank = new short[2];    //!< per competition, -1 = never ranked
    internal short[][] Habit = CArray.New<short>(2, 1);   //!< per competition, the tournament usually played this week
    internal CWorldTour.SCompetition[] Compet = CArray.New<CWorldTour.SCompetition>(2, true);

    internal SPlayerTour()
    {
        CArray.Fill(Partner, (short)-1);
        CArray.Fill(BestRank, (short)-1);
        CArray.Fill2d(Habit, (short)-1);
    }

    // -----
    internal bool Is(EFlag MyFlag) { return (Flag & MyFlag) != 0; }
    internal void Set(EFlag MyFlag) { Flag |= MyFlag; }

    // Number of tournaments counted in the player's entry ranking of this competition and tour
    internal int GetNbPlayedTournament(int c, ETour Tour)
    {
        return Compet[c].Rank[(int)Tour][0].NbPlayedTournament;
    }

    // -----
    internal int Save(CTooFile Fp)
    {
        Fp.WriteByte((byte)Flag);
        Fp.WriteShort(TourNum);
        Fp.WriteShort(TournamentBnk);
        Fp.WriteShort(CurrentLocation);
        Fp.WriteShort(TrainingSurface);
        Fp.WriteSByte(PlayingSurface);
        Fp.WriteFloat(PlayingSurfaceAlt);
        Fp.WriteBool(Active);
        Fp.WriteBool(Human);
        Fp.WriteBool(WasHuman);
        Fp.WriteBool(Incapacitated);
        Fp.WriteBool(InCoachCenter);
        Fp.WriteBool(LastYear);
        Fp.WriteBool(YearOff);
        Fp.WriteByte(HumanNum);
        Fp.WriteInt(CoachNum);
        Fp.WriteByte(CoachGoal);
        Fp.WriteByte(CoachCommission);
        Fp.WriteSByte(NbWeekLookingForCoach);
        Fp.WriteInt(NbDaySinceLastDrop);
        Fp.WriteInt(NbTrainingHour);
        Fp.WriteFloat(NbPlayedHour);
        for (int i = 0; i < 2; i++)
        {
            Fp.WriteShort(Partner[i]);
            Fp.WriteShort(BestRank[i]);
            Fp.WriteShort(Habit[i][0]);
            Compet[i].Save(Fp);
        }
        return 1;
    }

    internal void Load(CTooFile Fp, int Version)
    {
        Flag = (EFlag)Fp.ReadByte();
        TourNum = Fp.ReadShort();
        TournamentBnk = Fp.ReadShort();
        CurrentLocation = Fp.ReadShort();
        TrainingSurface = Fp.ReadShort();
        PlayingSurface = Fp.ReadSByte();
        PlayingSurfaceAlt = Fp.ReadFloat();
        Active = Fp.ReadBool();
        Human = Fp.ReadBool();
        WasHuman = Fp.ReadBool();
        Incapacitated = Fp.ReadBool();
        InCoachCenter = Fp.ReadBool();
        LastYear = Fp.ReadBool();
        YearOff = Fp.ReadBool();
        HumanNum = Fp.ReadByte();
        CoachNum = Fp.ReadInt();
        CoachGoal = Fp.ReadByte();
        CoachCommission = Fp.ReadByte();
        NbWeekLookingForCoach = Fp.ReadSByte();
        NbDaySinceLastDrop = Fp.ReadInt();
        NbTrainingHour = Fp.ReadInt();
        NbPlayedHour = Fp.ReadFloat();
        for (int i = 0; i < 2; i++)
        {
            Partner[i] = Fp.ReadShort();
            BestRank[i] = Fp.ReadShort();
            Habit[i][0] = Fp.ReadShort();
            Compet[i].Load(Fp, Version);
        }
    }
}
