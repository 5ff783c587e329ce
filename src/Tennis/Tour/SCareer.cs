using System;

// One week of a player's career in one competition (single/double): the tournament played, the round lost,
// the points it gives per tour and per ranking (entry/race), and the ranking position reached that week.
internal class SCareer
{
    // Flag[0] holds the week's flags and the entry-ranking counting flags, Flag[1] the race counting flags
    [Flags]
    internal enum EFlag : ushort
    {
        e_Qualif = 1 << 0,
        e_WildCard = 1 << 1,
        e_Forced = 1 << 4,
        e_JuniorForced = 1 << 5,
        e_CountedEntry = 1 << 6,
        e_JuniorCountedEntry = 1 << 7,
        e_HadBye = 1 << 8,
        e_Retirement = 1 << 9,
        e_UTS = 1 << 10,
        e_Bronze = 1 << 11,
        // The names the rankings give the qualifying week (MakeRanking, MakeTeamRaceRanking): a won qualifying counts
        // in the main draw's week (QualifPoints), never as a forced entry, and the race's oldest week only counts it
        e_Final = e_Qualif,
        e_Finished = e_Qualif,
    }

    internal EFlag[] Flag = new EFlag[2];
    internal short TournamentBnk = -1;
    internal sbyte LostRound = -1;
    internal short Partner = -1;
    internal int Gain;
    internal short[][] Points = CArray.New<short>(2, 2);         //!< [Tour][Rank]
    internal sbyte[][] QualifPoints = CArray.New<sbyte>(2, 2);   //!< [Tour][Rank]
    internal int[][] Pos = CArray.New<int>(2, 2);            //!< [Tour][Rank], -1 = not ranked

    // -----
    internal bool Is(EFlag MyFlag, ERank Rank = 0) { return (Flag[(int)Rank] & MyFlag) != 0; }
    internal void Set(EFlag MyFlag, ERank Rank = 0) { Flag[(int)Rank] |= MyFlag; }
    internal void Clear(EFlag MyFlag, ERank Rank = 0) { Flag[(int)Rank] &= ~MyFlag; }

    // -----
    internal void Clear()
    {
        CArray.Clear(Flag);
        TournamentBnk = -1;
        LostRound = -1;
        Partner = -1;
        Gain = 0;
        for (int i = 0; i < 2; i++)
        {
            CArray.Clear(Points[i]);
            CArray.Clear(QualifPoints[i]);
            CArray.Fill(Pos[i], -1);
        }
    }

    // -----
    internal void CopyFrom(SCareer Other)
    {
        CArray.CopyFrom(Flag, Other.Flag);
        TournamentBnk = Other.TournamentBnk;
        LostRound = Other.LostRound;
        Partner = Other.Partner;
        Gain = Other.Gain;
        for (int i = 0; i < 2; i++)
        {
            CArray.CopyFrom(Points[i], Other.Points[i]);
            CArray.CopyFrom(QualifPoints[i], Other.QualifPoints[i]);
            CArray.CopyFrom(Pos[i], Other.Pos[i]);
        }
    }

    // -----
    internal int Save(CTooFile Fp)
    {
        for (int i = 0; i < 2; i++)
            Fp.WriteUShort((ushort)Flag[i]);
        Fp.WriteShort(TournamentBnk);
        Fp.WriteSByte(LostRound);
        Fp.WriteShort(Partner);
        Fp.WriteInt(Gain);
        for (int i = 0; i < 2; i++)
            for (int j = 0; j < 2; j++)
            {
                Fp.WriteShort(Points[i][j]);
                Fp.WriteSByte(QualifPoints[i][j]);
                Fp.WriteShort((short)Pos[i][j]);
            }
        return 0;
    }

    internal void Load(CTooFile Fp, int Version)
    {
        for (int i = 0; i < 2; i++)
            Flag[i] = (EFlag)Fp.ReadUShort();
        TournamentBnk = Fp.ReadShort();
        LostRound = Fp.ReadSByte();
        Partner = Fp.ReadShort();
        Gain = Fp.ReadInt();
        for (int i = 0; i < 2; i++)
            for (int j = 0; j < 2; j++)
            {
                Points[i][j] = Fp.ReadShort();
                QualifPoints[i][j] = Fp.ReadSByte();
                Pos[i][j] = Fp.ReadShort();
            }
    }
}
