/*
 * Holds the plain data records and enums that the world tour keeps between weeks and writes into
 * save files: Davis Cup state, race and ranking records, the game calendar, the save header, match
 * statistics and per-match player snapshots. Most records pair a Save and a Load that walk the
 * same fields in the same order through a CTooFile, so a file reads back correctly only while both
 * sides stay in step. Load takes a Version and reads later-added fields only when that version is
 * high enough, setting defaults or leaving old values otherwise. Clear methods reset only selected
 * fields, mostly to -1 sentinels.
 */
using UnityEngine;
using System;

internal partial class CWorldTour {
  internal partial class SCompetition {
    /// <summary>
    /// Bit flags stored in a single byte; all eight bits from 1&lt;&lt;0 to 1&lt;&lt;7 are already
    /// taken, so one more flag needs a wider underlying type.
    /// </summary>
    [Flags] internal enum EFlag:byte {
      e_Qualified = 1<<0,
      e_Wildcard = 1<<1,
      e_RealWin = 1<<2,
      e_Playing = 1<<3, //!< joueur inscrit dans le tournoi ou la DavisCup
      e_EnteredTournament = 1<<4, //!< joueur a deun jour inscrit dans le tournoi ou la DavisCup
      e_CareerArchived = 1<<5, //!< Top Hundred joueur has his data archived
      e_DisplayFlag = 1<<6,
      e_Bronze = 1<<7,
    };
  };

  /// <summary>
  /// Davis Cup state for the running season, plus archived matches and countries for earlier years.
  /// Every table is allocated at a fixed size, and Save writes every slot whatever NbTeam or
  /// NbRound hold, so the saved block has a fixed layout for a given m_MaxYear.
  /// </summary>
  internal class SDavisCup {
    /// <summary>
    /// Sentinel for an empty player slot; STeam.Clear writes the same -1 into its player slots.
    /// </summary>
    internal const int NO_PLAYER = -1;
    internal int Round;
    internal int NbRound;
    internal int NbTeam;
    /// <summary>
    /// Save and Load loop over Match.Length, so changing this size changes the file layout and
    /// breaks reading older saves.
    /// </summary>
    internal SMatch[] Match = CArrayTe.NewSMatch(128);
    internal short[] RoundToMatch = new short[8];
    internal short[] RoundToVirtualTrnBnk = new short[7];
    internal STeam[] Team = CArrayTe.NewSTeam(128);

    internal enum EPlaying:sbyte {
      e_None = -1,
      e_No = 0,
      e_Yes = 1,
    };

    /// <summary>
    /// Written to the file as one sbyte per entry, so e_None is stored as -1.
    /// </summary>
    internal EPlaying[] Playing = new EPlaying[2];
    internal short[][] TrnToDavisMatch = CArray.New<short>(2, 128);

    /// <summary>
    /// One row of 128 matches per archived year. The row count is m_MaxYear-1 and is set in the
    /// constructor because it depends on CWorldTour.m_MaxYear.
    /// </summary>
    internal SMatch[][] AllYearMatch;
    internal short[][] AllYearCountry;

    public SDavisCup() {
      // Both archive tables are sized from the current m_MaxYear. A save read with a different
      // m_MaxYear shifts every later field.
      AllYearMatch = CArrayTe.NewSMatch(CWorldTour.m_MaxYear-1, 128);
      AllYearCountry = CArray.New<short>(CWorldTour.m_MaxYear-1, 128);
    }

    /// <summary>
    /// Writes matches, both round maps, teams, the three counters, Playing, the tournament map and
    /// then both archives. Load must read them in exactly this order. Always returns 1.
    /// </summary>
    internal int Save(CTooFile Fp) {
      for(int i = 0; i < Match.Length; i++)
        Match[i].Save(Fp);

      for(int i = 0; i < RoundToMatch.Length; i++)
        Fp.WriteShort(RoundToMatch[i]);

      for(int i = 0; i < RoundToVirtualTrnBnk.Length; i++)
        Fp.WriteShort(RoundToVirtualTrnBnk[i]);

      for(int i = 0; i < Team.Length; i++)
        Team[i].Save(Fp);

      // The counters come after the team table rather than first; Load reads them at the same
      // point.
      Fp.WriteInt(Round);
      Fp.WriteInt(NbRound);
      Fp.WriteInt(NbTeam);

      for(int i = 0; i < Playing.Length; i++)
        Fp.WriteSByte((sbyte)Playing[i]);

      for(int i = 0; i < TrnToDavisMatch.Length; i++)
      for(int j = 0; j < TrnToDavisMatch[i].Length; j++)
        Fp.WriteShort(TrnToDavisMatch[i][j]);

      for(int i = 0; i < AllYearMatch.Length; i++)
      for(int j = 0; j < AllYearMatch[i].Length; j++)
        AllYearMatch[i][j].Save(Fp);

      for(int i = 0; i < AllYearCountry.Length; i++)
      for(int j = 0; j < AllYearCountry[i].Length; j++)
        Fp.WriteShort(AllYearCountry[i][j]);

      return 1;
    }

    /// <summary>
    /// Mirrors Save field by field. The loop bounds come from the arrays already allocated here,
    /// not from the file. Version is passed down to match and team loads; in this class only STeam
    /// uses it.
    /// </summary>
    internal void Load(CTooFile Fp, int Version) {
      for(int i = 0; i < Match.Length; i++)
        Match[i].Load(Fp, Version);

      for(int i = 0; i < RoundToMatch.Length; i++)
        RoundToMatch[i] = Fp.ReadShort();

      for(int i = 0; i < RoundToVirtualTrnBnk.Length; i++)
        RoundToVirtualTrnBnk[i] = Fp.ReadShort();

      for(int i = 0; i < Team.Length; i++)
        Team[i].Load(Fp, Version);

      Round = Fp.ReadInt();
      NbRound = Fp.ReadInt();
      NbTeam = Fp.ReadInt();

      for(int i = 0; i < Playing.Length; i++)
        Playing[i] = (EPlaying)Fp.ReadSByte();

      for(int i = 0; i < TrnToDavisMatch.Length; i++)
      for(int j = 0; j < TrnToDavisMatch[i].Length; j++)
        TrnToDavisMatch[i][j] = Fp.ReadShort();

      for(int i = 0; i < AllYearMatch.Length; i++)
      for(int j = 0; j < AllYearMatch[i].Length; j++)
        AllYearMatch[i][j].Load(Fp, Version);

      for(int i = 0; i < AllYearCountry.Length; i++)
      for(int j = 0; j < AllYearCountry[i].Length; j++)
        AllYearCountry[i][j] = Fp.ReadShort();
    }

    /// <summary>
    /// One Davis Cup nation: its country, up to four player ids, ground, seed, host flag and
    /// stadium.
    /// </summary>
    internal class STeam {
      internal short Country;
      internal short[] Player = new short[4];
      internal short Ground;
      internal sbyte Seed;
      internal bool Host;
      internal short Stadium;

      /// <summary>
      /// Player ids are written before Country even though Country is declared first; Load follows
      /// the same order. Always returns 1.
      /// </summary>
      internal int Save(CTooFile Fp) {
        for(int i = 0; i < Player.Length; i++)
          Fp.WriteShort(Player[i]);
        Fp.WriteShort(Country);
        Fp.WriteShort(Ground);
        Fp.WriteSByte(Seed);
        Fp.WriteBool(Host);
        Fp.WriteShort(Stadium);

        return 1;
      }

      internal void Load(CTooFile Fp, int Version) {
        for(int i = 0; i < Player.Length; i++)
          Player[i] = Fp.ReadShort();
        Country = Fp.ReadShort();
        Ground = Fp.ReadShort();
        Seed = Fp.ReadSByte();
        Host = Fp.ReadBool();
        // Stadium exists only in version 1 and later files. For version 0 it keeps its previous
        // value, which is 0 on a fresh instance.
        if (Version >= 1)
          Stadium = Fp.ReadShort();
      }

      /// <summary>
      /// Sets Country, Seed and all four player slots to -1. Ground, Host and Stadium keep their
      /// old values.
      /// </summary>
      internal void Clear() {
        Country = -1;
        Seed = -1;
        CArray.Fill(Player, (short)-1);
      }
    };
  };

  /// <summary>
  /// Wins and losses are single bytes, so each count stays within 0..255. Streak is signed and
  /// stays within -128..127.
  /// </summary>
  internal class SHeadToHead {
    internal byte Win;
    internal byte Loss;
    internal sbyte Streak;

    internal void Clear() {
      Loss = Win = 0;
      Streak = 0;
    }
  };

  /// <summary>
  /// Race entry for a pair: p0 is the better-ranked player and p1 the second player, or -1 when
  /// there is none.
  /// </summary>
  internal class SRaceTeam {
      internal sbyte NbPlayedTournament;
      internal short p0;                        //!< id of first player best ranked
      internal short p1;                        //!< id of second player best ranked, or -1
      internal short Pos;                        //!< Race Position
      internal short DeltaPos;                    //!< Delta from last week
      /// <summary>
      /// Unsigned 16-bit totals, so points range from 0 to 65535.
      /// </summary>
      internal ushort TotalPoint;
      internal ushort PointBestOther;


      /// <summary>
      /// Same field order as Load. Returns 0, unlike the Davis Cup saves, which return 1.
      /// </summary>
      internal int Save(CTooFile Fp) {
        Fp.WriteSByte(NbPlayedTournament);
        Fp.WriteShort(p0);
        Fp.WriteShort(p1);
        Fp.WriteShort(Pos);
        Fp.WriteShort(DeltaPos);
        Fp.WriteUShort(TotalPoint);
        Fp.WriteUShort(PointBestOther);

        return 0;
      }

      /// <summary>
      /// Ignores Version; the layout has no optional fields.
      /// </summary>
      internal void Load(CTooFile Fp, int Version) {
        NbPlayedTournament = Fp.ReadSByte();
        p0 = Fp.ReadShort();
        p1 = Fp.ReadShort();
        Pos = Fp.ReadShort();
        DeltaPos = Fp.ReadShort();
        TotalPoint = Fp.ReadUShort();
        PointBestOther = Fp.ReadUShort();
      }

      /// <summary>
      /// Empties only the two player ids. Counts, positions and points keep their previous values.
      /// </summary>
      internal void Clear() {
        p0 = p1 = -1;
      }

      /// <summary>
      /// Copies every field one by one. All of them are value types, so the two instances share
      /// nothing afterwards.
      /// </summary>
      internal void CopyFrom(SRaceTeam Other) {
        NbPlayedTournament = Other.NbPlayedTournament;
        p0 = Other.p0;
        p1 = Other.p1;
        Pos = Other.Pos;
        DeltaPos = Other.DeltaPos;
        TotalPoint = Other.TotalPoint;
        PointBestOther = Other.PointBestOther;
      }
    };

  /// <summary>
  /// Loop state written into saves: the counter c, a tournament number, InLoop, and two booleans.
  /// </summary>
  internal class SDoRound {
    internal int c;
    internal int TrnNum;
    internal int InLoop;
    internal bool HumanPlayed;
    internal bool NewWeekDone;

    internal int Save(CTooFile Fp) {
      Fp.WriteInt(c);
      Fp.WriteInt(TrnNum);
      Fp.WriteInt(InLoop);
      Fp.WriteBool(HumanPlayed);
      Fp.WriteBool(NewWeekDone);
      return 1;
    }

    internal void Load(CTooFile Fp, int Version) {
      c = Fp.ReadInt();
      TrnNum = Fp.ReadInt();
      InLoop = Fp.ReadInt();
      HumanPlayed = Fp.ReadBool();
      // NewWeekDone exists only in version 1 and later files. Older files set it to false
      // explicitly, so no stale value survives the load.
      if(Version>=1)
        NewWeekDone = Fp.ReadBool();
      else
        NewWeekDone = false;
    }
  };

  //! \brief Contains the basical variables for the game, all is about the time dating and running.
  internal class SDynamicGlobal {
    /// <summary>
    /// Week is compared with 52 in GetCurrentYear and SetRealWeek, so a value of 52 or more is
    /// treated as the step into the next year.
    /// </summary>
    internal int Week;
    internal int DayOfWeek;
    internal int YearIndex;
    internal int StartYear;
    internal int Difficulty;
    internal int StartDifficulty;
    internal int DayOfYear;
    internal int TotalWeekNum;
    internal int DifficultyChangeCounter;
    internal bool WeekMade;
    internal bool RetiringTime;
    internal uint GameSID;
    internal ushort RealWeek;
    internal ushort RealYear;
    internal byte SaveNum;


    /// <summary>
    /// Fixed layout with no version checks: nine ints, two bools, a uint, two ushorts and a byte,
    /// which Load reads back in the same order. Always returns 0.
    /// </summary>
    internal int Save(CTooFile Fp) {
      //! CODED
      Fp.WriteInt(Week);
      Fp.WriteInt(DayOfWeek);
      Fp.WriteInt(YearIndex);
      Fp.WriteInt(StartYear);
      Fp.WriteInt(Difficulty);
      Fp.WriteInt(StartDifficulty);
      Fp.WriteInt(DayOfYear);
      Fp.WriteInt(TotalWeekNum);
      Fp.WriteInt(DifficultyChangeCounter);
      Fp.WriteBool(WeekMade);
      Fp.WriteBool(RetiringTime);
      Fp.WriteUInt(GameSID);
      Fp.WriteUShort(RealWeek);
      Fp.WriteUShort(RealYear);
      Fp.WriteByte(SaveNum);
      //! ENDCODING
      return 0;
    }

    internal void Load(CTooFile Fp, int Version) {
      //! CODED
      Week = Fp.ReadInt();
      DayOfWeek = Fp.ReadInt();
      YearIndex = Fp.ReadInt();
      StartYear = Fp.ReadInt();
      Difficulty = Fp.ReadInt();
      StartDifficulty = Fp.ReadInt();
      DayOfYear = Fp.ReadInt();
      TotalWeekNum = Fp.ReadInt();
      DifficultyChangeCounter = Fp.ReadInt();
      WeekMade = Fp.ReadBool();
      RetiringTime = Fp.ReadBool();
      GameSID = Fp.ReadUInt();
      RealWeek = Fp.ReadUShort();
      RealYear = Fp.ReadUShort();
      SaveNum = Fp.ReadByte();
      //! ENDCODING
    }

    /// <summary>
    /// Adds YearIndex to StartYear, then adds one more once Week reaches 52, except on the last
    /// year index. Example: StartYear 2000, YearIndex 3, Week 52 and m_MaxYear 10 give 2004. With
    /// YearIndex 9, which equals m_MaxYear-1, the result stays 2009.
    /// </summary>
    internal int GetCurrentYear() {
      int Year = YearIndex+StartYear;
      if(Week>=52 && YearIndex<CWorldTour.m_MaxYear-1)
        Year++;
      return Year;
    }

    internal void SetRealWeek() {
      // Week 0 after the first year is shown as week 52. Example: Week 0 with YearIndex 2 gives
      // 52, Week 0 with YearIndex 0 gives 0, and Week 17 gives 17.
      RealWeek = (ushort)((Week != 0 || YearIndex == 0) ? Week : 52);

    }
  };

  /// <summary>
  /// Save stores Mode as an int, then Compet, PlayerNum and Loaded. Load reads them in the same
  /// order, with no version check.
  /// </summary>
  internal class STrialEnded {
    internal ETrialend Mode;
    internal int Compet;
    internal int PlayerNum;
    internal bool Loaded;

    internal void CopyFrom(STrialEnded Other) {
      Mode = Other.Mode;
      Compet = Other.Compet;
      PlayerNum = Other.PlayerNum;
      Loaded = Other.Loaded;
    }
    internal void Save(CTooFile Fp) {
      Fp.WriteInt((int)Mode);
      Fp.WriteInt(Compet);
      Fp.WriteInt(PlayerNum);
      Fp.WriteBool(Loaded);
    }
    internal void Load(CTooFile Fp) {
      Mode = (ETrialend)Fp.ReadInt();
      Compet = Fp.ReadInt();
      PlayerNum = Fp.ReadInt();
      Loaded = Fp.ReadBool();
    }
  };

  /// <summary>
  /// Save summary: names, progress, bank sizes, year range, time stamp and build numbers. The
  /// layout depends on the version given to Save and Load.
  /// </summary>
  internal class SSaveHeader {
    internal STrialEnded TrialEnded = new STrialEnded();
    internal string Label;                        //!< Sauvegarde
    internal string Name;                        //!< Nom du joueur
    internal string ShortName;                    //!< NInitial du joueur
    internal string VeryShortName;
    internal bool Qualif;                        //!< Phase de qualif ?
    internal bool Wta;                          //!< true si Sauvegarde WTA
    internal sbyte Round;                        //!< Tournoi ou Davis : Round atteind, oui je sais il devrait etre en short
    internal sbyte c;                          //!< Tournoi ou Davis : Position
    internal sbyte Week;                        //!< Semaine
    internal sbyte Day;                         //!< Jour

    internal sbyte NbCoach;


    internal short TrnBnkNum;
    internal short NbTournament;              //!< Nombre de tournois
    internal short NbPlayerBnk;                  //!< Nombre de joueurs (Bnk)
    internal short NbPlayerTotal;                //!< Nombre de joueurs (Total)
    internal short NbPlayerHuman;                //!< Nombre de joueurs (humain dans le jeux par Default 102)
    internal short NbCreatedHuman;              //!< Nombre de creations
    internal short RealYear;                    //!< Annee de la sauvegarde
    internal short MaxTournament;                //!< Maximum de tournois possible dans une bank
    internal short MaxPlayer;                    //!< id Dernier joueur
    internal short FirstYear;                    //!< Premiere annee
    internal short MaxYear;                    //!< Derniere annee possible

    internal short YearIndex;
    internal short BankVersion;

    internal DateTime Time;

    internal EGameMode GameMode;
    internal uint SavedWithSubBuild;
    internal uint StartedWithSubBuild;

    /// <summary>
    /// Empties the four strings, sets TrnBnkNum and Round to -1, and sets c and NbPlayerTotal to 0.
    /// All other fields keep their values.
    /// </summary>
    internal void Clear() {
      Label = Name = ShortName = VeryShortName = string.Empty;
      NbPlayerTotal = 0;
      TrnBnkNum = -1;
      c = 0;
      Round = -1;
    }

    /// <summary>
    /// Current header format. Version 1 added YearIndex and version 2 added BankVersion.
    /// </summary>
    internal int GetSaveVersion() {
      const int CSaveVersion = 2;
      return CSaveVersion;
    } //^

    /// <summary>
    /// A negative Version means the current format. A lower value writes the older layout: 0 omits
    /// YearIndex and BankVersion, and 1 omits BankVersion. The version number itself is not written
    /// here, so reading back requires knowing it from elsewhere. The return value is always the
    /// current version.
    /// </summary>
    internal int Save(CTooFile Fp, int Version) {
      if(Version<0)
        Version = GetSaveVersion();

      //! CODED
      Fp.WriteString(Label);
      Fp.WriteString(Name);
      Fp.WriteString(ShortName);
      Fp.WriteString(VeryShortName);
      Fp.WriteBool(Qualif);
      Fp.WriteBool(Wta);
      Fp.WriteSByte(Round);
      Fp.WriteSByte(c);
      Fp.WriteSByte(Week);
      Fp.WriteSByte(Day);
      Fp.WriteSByte(NbCoach);
      Fp.WriteShort(TrnBnkNum);
      Fp.WriteShort(NbTournament);
      Fp.WriteShort(NbPlayerBnk);
      Fp.WriteShort(NbPlayerTotal);
      Fp.WriteShort(NbPlayerHuman);
      Fp.WriteShort(NbCreatedHuman);
      Fp.WriteShort(RealYear);
      Fp.WriteShort(MaxTournament);
      Fp.WriteShort(MaxPlayer);
      Fp.WriteShort(FirstYear);
      Fp.WriteShort(MaxYear);
      // Only Ticks is written, so the DateTime Kind is not kept.
      Fp.WriteLong(Time.Ticks);
      TrialEnded.Save(Fp);
      Fp.WriteSByte((sbyte)GameMode);
      Fp.WriteUInt(SavedWithSubBuild);
      Fp.WriteUInt(StartedWithSubBuild);
      if(Version>=1) {
        Fp.WriteShort(YearIndex);
        if(Version>=2)
          Fp.WriteShort(BankVersion);
      }

      //! ENDCODING

      return GetSaveVersion();
    } //^

    /// <summary>
    /// Reads the same fields in the same order as Save, using Version for the optional tail.
    /// </summary>
    internal void Load(CTooFile Fp, int Version) {
      //! CODED
      Label = Fp.ReadString();
      Name = Fp.ReadString();
      ShortName = Fp.ReadString();
      VeryShortName = Fp.ReadString();
      Qualif = Fp.ReadBool();
      Wta = Fp.ReadBool();
      Round = Fp.ReadSByte();
      c = Fp.ReadSByte();
      Week = Fp.ReadSByte();
      Day = Fp.ReadSByte();
      NbCoach = Fp.ReadSByte();
      TrnBnkNum = Fp.ReadShort();
      NbTournament = Fp.ReadShort();
      NbPlayerBnk = Fp.ReadShort();
      NbPlayerTotal = Fp.ReadShort();
      NbPlayerHuman = Fp.ReadShort();
      NbCreatedHuman = Fp.ReadShort();
      RealYear = Fp.ReadShort();
      MaxTournament = Fp.ReadShort();
      MaxPlayer = Fp.ReadShort();
      FirstYear = Fp.ReadShort();
      MaxYear = Fp.ReadShort();
      // The DateTime constructor throws for tick counts outside its range. A corrupt value
      // therefore falls back to zero ticks instead of aborting the load.
      try {
        Time = new DateTime(Fp.ReadLong());
      } catch {
        Time = new DateTime(0);
      }

      TrialEnded.Load(Fp);
      GameMode = (EGameMode)Fp.ReadSByte();
      SavedWithSubBuild = Fp.ReadUInt();
      StartedWithSubBuild = Fp.ReadUInt();

      // Version 2 and later read BankVersion, while version 1 sets it to 1. Version 0 has no
      // stored YearIndex and derives it from the two years. Example: RealYear 4 above FirstYear
      // gives YearIndex 4.
      if(Version>=1) {
        YearIndex = Fp.ReadShort();
        if(Version>=2)
          BankVersion = Fp.ReadShort();
        else
          BankVersion = 1;
      } else {
        YearIndex = (short)(RealYear-FirstYear);
      }

      //! ENDCODING
    } //^
  }; //^

  /// <summary>
  /// Snapshot of 42 skill values and 42 trained potentials, a week count, a tour number and two
  /// old-age factors.
  /// </summary>
  internal class SWasHuman {    internal short NbWeek;
    internal short TourNum;
    internal float NbYearCounterOldAge;
    internal float CoeffCounterOldAge;
    internal float[] Skill = new float[42];
    internal float[] TrainedPotential = new float[42];

    internal int Save(CTooFile Fp) {
      Fp.WriteShort(NbWeek);
      Fp.WriteShort(TourNum);
      // Each index writes its skill and then its potential, interleaved, rather than one array
      // after the other. The loop bound 42 must match both array sizes, and Load uses the same
      // pattern.
      for(int i = 0; i < 42; i++) {
        Fp.WriteFloat(Skill[i]);
        Fp.WriteFloat(TrainedPotential[i]);
      }

      Fp.WriteFloat(NbYearCounterOldAge);
      Fp.WriteFloat(CoeffCounterOldAge);
      return 0;
    }

    internal void Load(CTooFile Fp, int Version) {
      NbWeek = Fp.ReadShort();
      TourNum = Fp.ReadShort();
      for(int i = 0; i < 42; i++) {
        Skill[i] = Fp.ReadFloat();
        TrainedPotential[i] = Fp.ReadFloat();
      }

      NbYearCounterOldAge = Fp.ReadFloat();
      CoeffCounterOldAge = Fp.ReadFloat();
    }

    /// <summary>
    /// Resets only NbWeek to 0 and TourNum to -1. Skill arrays and the old-age factors keep their
    /// contents.
    /// </summary>
    internal void Clear() {
      NbWeek = 0;
      TourNum = -1;
    }
  };

  /// <summary>
  /// Points is a signed short, so it cannot exceed 32767.
  /// </summary>
  internal class SRankInfoDb {
    internal short Pos;
    internal short Points;
    internal short Delta;
    internal sbyte NbTournament;

    internal int Save(CTooFile Fp) {
      Fp.WriteShort(Pos);
      Fp.WriteShort(Points);
      Fp.WriteShort(Delta);
      Fp.WriteSByte(NbTournament);
      return 0;
    }

    internal void Load(CTooFile Fp, int Version) {
      Pos = Fp.ReadShort();
      Points = Fp.ReadShort();
      Delta = Fp.ReadShort();
      NbTournament = Fp.ReadSByte();
    }
  };

  internal class SRankDb {
    internal short PlayerNum;
    /// <summary>
    /// 52 by 2 by 2 records, 208 in all. Save and Load walk them in the same i, j, k order after
    /// PlayerNum.
    /// </summary>
    internal SRankInfoDb[][][] Info = CArrayTe.NewSRankInfoDb(52, 2, 2);
    internal int Save(CTooFile Fp) {
      Fp.WriteShort(PlayerNum);
      for(int i = 0; i < Info.Length; i++)
      for(int j = 0; j < Info[i].Length; j++)
      for(int k = 0; k < Info[i][j].Length; k++)
        Info[i][j][k].Save(Fp);
      return 0;
    }

    internal void Load(CTooFile Fp, int Version) {
      PlayerNum = Fp.ReadShort();
      for(int i = 0; i < Info.Length; i++)
      for(int j = 0; j < Info[i].Length; j++)
      for(int k = 0; k < Info[i][j].Length; k++)
        Info[i][j][k].Load(Fp, Version);
    }
  };
  internal class SActivePlayerDb {
    /// <summary>
    /// Not allocated here, so it stays null until assigned.
    /// </summary>
    internal SRankDb[] pAllRank;
  };
  internal class CCountry {
    internal const int es_TopRank = 10;
    internal string pCode;                        //!< Code 2 Letters
    internal string pName;                        //!< Nom du pays
    internal string pCode3L;                      //!< Code 3 Letters
    /// <summary>
    /// The outer level has two entries, and the inner arrays stay null until filled.
    /// </summary>
    internal SName[][][] m_Name = new SName[2][][];

    internal sbyte Zone;                          //!< Zone du pays

    internal int[][] m_NameIndicence = CArray.New<int>(2, 2);
    internal int[][] m_NameLeft = CArray.New<int>(2, 2);

    internal sbyte NbPlayerForOlympics;

    /// <summary>
    /// Counts a country's players and how many of them reached a best rank of es_TopRank (10) or
    /// better. Example: 3 top players out of 12 give a TopPlayerRatio of 0.25. With no players
    /// counted, CalculateRatio leaves the previous ratio unchanged.
    /// </summary>
    internal struct STopPlayerRatio {
      internal int NbPlayerTotal;
      internal int NbPlayerTop;
      internal float TopPlayerRatio;
      internal void CountPlayer(int BestRank) {
        NbPlayerTotal++;
        if(BestRank<=es_TopRank)
          NbPlayerTop++;
      }
      internal void CalculateRatio() {
        if(NbPlayerTotal>0)
          TopPlayerRatio = NbPlayerTop/(float)NbPlayerTotal;
      }
    };
    /// <summary>
    /// The elements are structs, so CountPlayer and CalculateRatio change the stored value only
    /// when called through the array index, for example m_TopPlayerRatio[i].CountPlayer(r). Calling
    /// them on a local copy changes only that copy.
    /// </summary>
    internal STopPlayerRatio[] m_TopPlayerRatio = new STopPlayerRatio[2];

    internal bool InDavis;
    internal bool Winner;

    internal short RegenerationIndex;
    internal short FirstOlympicsPlayer;
  };
  //! \brief define a possible injury with the injury num, its weight in percentage and the affected skills
  internal class SInjury {
    internal byte Num;                      //!< injury identifier
    internal byte Weight;                    //!< Weight in percentage
    internal byte IrMin;                    //!< min injury test result to be selected ... don't really know what it is
    internal byte IrMax;                    //!< max injury test result to be selected

    internal byte NbWeekMin;                  //!< min number of weeks to recover
    internal byte NbWeekMax;                  //!< max number of weeks to recover
    internal float PlayEfficiency;              //!< Play efficiency when on injury
    /// <summary>
    /// Null until assigned.
    /// </summary>
    internal SAffectedSkill[] AffectedSkill;

    internal class SAffectedSkill {
      internal sbyte Num;                    //!< Talent Num ( < 0 = virtual talent )
      internal sbyte Level;                //!< Skill Num
    };
  };
  //TYPE DE TIRAGE
  //! \brief define the characteristics of the draw
  internal class SMenuDraw {
    internal bool Qualif;
    internal ECatType CatType;
    internal EDrawOf Mode;                      //!< defines the draw mode of competition EDrawOf
    internal int c;                          //!<  simply counter in loop
    internal int MaxSlot;                      //!< number maximum of position in the draw
    internal int Scroll;                      //!< amount of scrolling defining the view range used by competitions with more participant than draw can display
    internal int FirstRound;                    //!< return the first round of current/logged in countable trn structure
    internal int NbRound;                      //!< number of round for this competition ...
    internal int Decal;                        //!< return the correct index based on shuffle parameters (typically davis h2h)
    internal int SubDraw;                      //!< subdraw number ...
    internal int LastRound;                    //!< return the last round of current/logged in countable trn structure
    internal int NbGroupRound;                  //!< number of round if Davis competition
    internal int NbTrnRound;                    //!< number of round if Tournament tournament
    internal int TrnNum;                        //!< tournament number in the database
    internal ETour Tour;
    internal CTooIni.CSection pSection;          //!< which section in the draw ?
    internal STournamentWeek pTrn;                //!< pointer on the structure of the tournament containing main draw count datas
    internal SMasterResult[] MasterResult;          //!<  pre calculated Masters match result
    };

  internal class SObjective {
    internal ushort ReputationMin;
    internal ushort ReputationMax;

    internal ETypeRank TournamentType;
    internal byte Round;

    internal byte Num;
    internal byte Weight;
    internal bool Junior;

    internal float MoneyScale;
  };

  internal class SSponsor {
    internal string pName;

    internal ushort ReputationMin;
    internal ushort ReputationMax;

    internal short NbWeekMin;
    internal short NbWeekMax;

    internal short WeekDelta;
    internal float WageScale;

    internal float ObjectivePercent;
    internal float LenghtBonus;

    internal EAdvantage Advantage;
    /// <summary>
    /// e_Advantage_None is 0, so a freshly created sponsor has no advantage.
    /// </summary>
    internal enum EAdvantage:byte {
      e_Advantage_None,
      e_Advantage_FreeEquipment,
      e_Advantage_PlaneDiscount,
      e_Advantage_HotelDiscount,
    };

    internal byte Weight;
  };

  internal class SHeadToHeadCacheInfo {
    internal short Player;
    internal ETour Tour;
    internal int RunFlag;

    internal void Clear() {
      // The chained assignment stores -1 in the short Player, then widens it to an int -1 for
      // RunFlag. Tour is left unchanged.
      RunFlag = Player = -1;
    }
  };

  internal class SH2hMatch {
    internal sbyte Year;
    internal sbyte Week;
    internal short BnkNum;
    internal short VirtualBnkNum;
    internal bool Qualif;
    internal byte Round;
    internal short Ground;
    internal short Stadium;
    internal short[] Rank = new short[2];

    internal SMatch Match = new SMatch();
  };

  internal class SH2hDetail {
    internal ETour Tour;
    /// <summary>
    /// 150 match records allocated up front for every instance.
    /// </summary>
    internal SH2hMatch[] H2hMatch = CArrayTe.NewSH2hMatch(150);
    internal short NbMatch;
    internal short[] Player = new short[2];
    internal bool Inverted;
    internal int RunFlag;

    /// <summary>
    /// Resets both player ids and RunFlag only. NbMatch, Tour, Inverted and the match records keep
    /// their old values.
    /// </summary>
    internal void Clear() {
      CArray.Fill(Player, (short)-1);
      RunFlag = -1;
    }
  };

  internal class STrainTe {
    /// <summary>
    /// Defaults: 12 training hours, 2 days, 1 point per hour and an empty Hour text.
    /// </summary>
    internal float NbTrainingHour = 12;
    internal float NbTrainingDay = 2;
    internal float PointByHour = 1;
    internal string Hour = "";
  } //^

  internal class CRank2Player {
    internal int[][][] r2p = CArray.New<int>(2, 2, 2);
  }

  internal class CStat {

    internal float m_FastestServe;
    internal float m_Avr1stServeSpeed;
    internal float m_Avr2ndServeSpeed;

    /// <summary>
    /// Each two-slot array holds a pair, and GetPercent divides slot 0 by slot 1.
    /// </summary>
    internal int[] m_FirstServe = new int[2];
    internal int m_Ace;
    internal int m_AceOn2nd;
    internal int m_DoubleFault;
    internal int[] m_WinningOn1stServe = new int[2];
    internal int[] m_WinningOn2ndServe = new int[2];
    internal int[] m_BreakPoint = new int[2];
    internal int m_Winner;
    internal int m_UnforcedError;
    internal int[] m_NetApproach = new int[2];
    internal int m_TotalPoint;

    internal void Clear() {
      m_FastestServe = m_Avr1stServeSpeed = m_Avr2ndServeSpeed = 0;
      m_Ace = m_AceOn2nd = m_DoubleFault = m_Winner = m_UnforcedError = m_TotalPoint = 0;
      CArray.Clear(m_FirstServe);
      CArray.Clear(m_WinningOn1stServe);
      CArray.Clear(m_WinningOn2ndServe);
      CArray.Clear(m_BreakPoint);
      CArray.Clear(m_NetApproach);
    }

    /// <summary>
    /// Rounds 100 times slot 0 divided by slot 1, and returns 0 when slot 1 is 0. Example: 45 and
    /// 60 give 75. Mathf.RoundToInt rounds halves to even, so 1 and 8 give 12.5 and then 12.
    /// </summary>
    internal int GetPercent(int[] pValue) {
      return pValue[1]!=0 ? Mathf.RoundToInt(100f*pValue[0]/pValue[1]) : 0;
    }

    internal void PrintPercent(string Section, string Entry, int[] pValue) {
      // Example output for 45 and 60: "45 / 60 = 75%".
      CToo.m_Ini.SetValue(Section, Entry, $"{pValue[0]:D} / {pValue[1]:D} = {GetPercent(pValue):D}%");
    }

    /// <summary>
    /// Writes into the shared ini held by CToo.m_Ini rather than into a CTooFile, under the section
    /// name mapped through GetIniText. Speeds are rounded by adding 0.5 and truncating. The Us
    /// entries first scale by 0.621: a speed of 200 stores 200 and 124, since 124.2 plus 0.5
    /// truncates to 124.
    /// </summary>
    internal void Save(string Section) {
      Section = CMenuManagerSys.GetIniText(Section);
      PrintPercent(Section, "1stServe", m_FirstServe);
      CToo.m_Ini.SetValue(Section, "FastestServe", (double)(int)(m_FastestServe+0.5f));
      CToo.m_Ini.SetValue(Section, "FastestServeUs", (double)(int)(m_FastestServe*0.621f+0.5f));
      CToo.m_Ini.SetValue(Section, "Avr1stServeSpeed", (double)(int)(m_Avr1stServeSpeed+0.5f));
      CToo.m_Ini.SetValue(Section, "Avr1stServeSpeedUs", (double)(int)(m_Avr1stServeSpeed*0.621f+0.5f));
      CToo.m_Ini.SetValue(Section, "Avr2ndServeSpeed", (double)(int)(m_Avr2ndServeSpeed+0.5f));
      CToo.m_Ini.SetValue(Section, "Avr2ndServeSpeedUs", (double)(int)(m_Avr2ndServeSpeed*0.621f+0.5f));
      CToo.m_Ini.SetValue(Section, "Ace", (double)m_Ace);
      CToo.m_Ini.SetValue(Section, "DoubleFault", (double)m_DoubleFault);
      PrintPercent(Section, "Win1stServe", m_WinningOn1stServe);
      PrintPercent(Section, "Win2ndServe", m_WinningOn2ndServe);
      CToo.m_Ini.SetValue(Section, "Winner", (double)m_Winner);
      CToo.m_Ini.SetValue(Section, "UnforcedError", (double)m_UnforcedError);
      PrintPercent(Section, "BreakPoint", m_BreakPoint);
      PrintPercent(Section, "NetApproach", m_NetApproach);
      CToo.m_Ini.SetValue(Section, "TotalPoint", (double)m_TotalPoint);
    }
  }//^e CStat;

  /// <summary>
  /// Holds one side of a match: a reference to the player bank record and backups of its skills,
  /// talents and style. Call Set first, then ApplyFormOfDay, and Restore afterwards to return the
  /// record to its values at Set. After Clear, m_Pb is null, so Set must come before the other
  /// calls.
  /// </summary>
  internal class CMatchPlayer {
    internal CPlayerBnk m_Pb;
    internal int m_Rank;
    internal sbyte m_EnergyMode;
    internal float[] m_SkillBak = new float[42];
    internal float[] m_TalentBnk = new float[35];
    internal float[] m_XpBoost = new float[2];
    internal float[] m_Force = new float[4];
    internal float m_Energy;
    internal float m_HudStress;
    internal float m_BaseFormOfDay;
    internal float m_FormOfDay;
    internal float m_XpBoostBonus;
    internal float m_PlayerStyleEfficiency;
    internal EPlayStyle m_PlayStyleBak;
    internal float m_ColdBlood;
    internal float m_HudBaseStress;
    internal float m_StressCoeff;

    /// <summary>
    /// Zeroes the scalars, XpBoost and Force and drops the player reference. The skill and talent
    /// backups and m_PlayStyleBak keep their old contents.
    /// </summary>
    internal void Clear() {
      m_Rank = 0;
      m_Pb = null;
      m_Energy = m_HudStress = m_BaseFormOfDay = m_FormOfDay = m_XpBoostBonus = m_PlayerStyleEfficiency = m_ColdBlood = m_HudBaseStress = m_StressCoeff = 0;
      m_EnergyMode = 0;
      CArray.Clear(m_XpBoost);
      CArray.Clear(m_Force);
    }

    internal void Set(CPlayerBnk pb) {
      m_Pb = pb;
      // Normalizes before taking the backup, so the copy that Restore writes back is the
      // normalized one.
      pb.NormalizeSkill(-2, -1f);
      CArray.CopyFrom(m_SkillBak, pb.Skill, 0);
      CArray.CopyFrom(m_TalentBnk, pb.Talent, 0);
      m_PlayStyleBak = pb.Style;
    }

    internal void ApplyFormOfDay() {
      // Starts from the backed-up skills, so calling this again does not stack form changes on an
      // already modified record.
      m_Pb.ApplyFormOfDay(m_SkillBak, m_FormOfDay);
    }

    internal void Restore() {
      CArray.CopyFrom(m_Pb.Skill, m_SkillBak, 0);
      CArray.CopyFrom(m_Pb.Talent, m_TalentBnk, 0);
      m_Pb.Style = m_PlayStyleBak;
    }
  }; //^

  internal class SMatchInfo {
    internal CStat[] Stat = CArray.New<CStat>(2);
    internal int[] Score = new int[2];
    internal int SetNum;
    internal int Tie;
    internal int ServerTeam;
    internal int NbPlayer;
    internal int Ground;
    internal int Compet;
    internal bool SwapExportTeam;
    internal int NbBreakPointSavedByAceInThisGame;
    internal float[] Rate = new float[23];

    /// <summary>
    /// Zeroes the counters, score and rates, clears SwapExportTeam, and clears each CStat in Stat.
    /// Clear therefore expects both Stat entries to be non-null.
    /// </summary>
    internal void Clear() {
      SetNum = Tie = ServerTeam = NbPlayer = Ground = Compet = NbBreakPointSavedByAceInThisGame =0 ;
      CArray.Clear(Score);
      SwapExportTeam = false;
      CArray.Clear(Rate);

      foreach(var Item in Stat) {
        Item.Clear();
      }
    }
  };
  public class CWeightedSkill {
    public ESkill Skill;
    public int Weight;
  }
  public class CWeightedBonus {
    public EMatchBonus Bonus;
    public int WinnerWeight;
    public int ForcedFaultWeight;
  }
  internal class SExportSkill {
    internal string Name;
    internal ESkill Beg;
    internal ESkill End;
  }
  internal enum ECAnInjury {
    e_CI_Off = 0,
    e_CI_OnlyCritical,
    e_CI_On,
    /// <summary>
    /// An alias of e_CI_Off, so both names hold 0 and compare equal.
    /// </summary>
    e_CI_No = e_CI_Off
  };

  internal enum ECatType {
    e_None = 0,
    e_Normal,
    e_Slam,
    e_Davis,
    e_Masters,
    e_Olympics
  };
  internal enum EBasePoint {
    /// <summary>
    /// Starts at -1, so e_Scale is 0 and e_BasePoint is 1.
    /// </summary>
    e_BasePointWithNegativeBonus = -1,
    e_Scale,
    e_BasePoint,
  };

  internal enum EBank {        //!< Banque aussi utilisee pour connaitre le nombre de banque en memoire
    e_Player = 0,
    e_Category = 1,
    e_Tournament = 2,
    /// <summary>
    /// The number of banks, which can serve as an array size; it holds 3 as long as no bank is
    /// inserted before it.
    /// </summary>
    e_Nb = 3,
  }; //^
  internal enum ECanHire {
    es_CanHire_Yes = 0,
    es_CanHire_NotEnoughMoney,
    es_CanHire_TooManyTrainer,
  };
  internal enum ECantEnterEvent {
    e_CEE_CountryNotInThisDavisRound = 0,
    e_CCE_NotRankedHighEnoughForDavis,
    e_CCE_NotRankedHighEnoughForOlympics,
  }; //^
  internal enum EBusy {        //!< can a player play a particular event ?
    e_Busy_Not = 0,                //!< not busy
    e_Busy_SameCompet = 1,          //!< busy, same kind of event
    e_Busy_OtherCompet = 2,          //!< busy, different kind of event
    /// <summary>
    /// An alias of e_Busy_Not; both names hold 0.
    /// </summary>
    e_NotBusy = e_Busy_Not
  }; //^
}
