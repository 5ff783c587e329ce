/*
 * Holds the state of one coach in the tour simulation: the coach's own attributes, a pool of
 * contract records, up to 31 trainer slots and up to 9 managed players with their extra data.
 * Every nested type writes itself to a CTooFile and reads itself back in exactly the same field
 * order, and a Version number gates the fields that older saves lack. Init resets the coach; when
 * given a real coach number it also sets up trainer 80 and team slot 30 as the coach's own entry.
 * AddPlayer fills the next free player slot from the player bank and tour data and rebuilds the
 * past yearly statistics. PayTeam runs once per call over all trainer slots and splits each hired
 * trainer's weekly wage among the players flagged in that slot's bitmasks.
 */
using UnityEngine;

internal partial class CCoach {
    internal const int NO_TOURNAMENT_FINAL = -1;

    /// <summary>
    /// Record of one coaching contract: target and drop ranks, coach share, goal and result, and
    /// the player's state when the contract started and when it ended.
    /// </summary>
    internal class SContract {
        /// <summary>
        /// Snapshot of a player's reputation, week and two rank values, taken at the start or end
        /// of a contract.
        /// </summary>
        internal class SState {
            internal float Reputation;

            internal short Week;

            internal short[] Rank = new short[2];

            /// <summary>
            /// Writes Week after the Rank entries, not in declaration order. Load reads in this
            /// same order, so any new field must be added to both methods at the same position.
            /// </summary>
            internal int Save(CTooFile Fp) {
                Fp.WriteFloat(Reputation);
                for (int i = 0; i < Rank.Length; i++) {
                    Fp.WriteShort(Rank[i]);
                }
                Fp.WriteShort(Week);
                return 0;
            }

            /// <summary>
            /// Version is not used here; the layout has no gated fields.
            /// </summary>
            internal void Load(CTooFile Fp, int Version) {
                Reputation = Fp.ReadFloat();
                for (int i = 0; i < Rank.Length; i++) {
                    Rank[i] = Fp.ReadShort();
                }
                Week = Fp.ReadShort();
            }
        }

        internal short PlayerNum;

        internal short GoalRank;

        internal short DropRank;

        internal SState Start = new SState();

        internal SState End = new SState();

        internal byte PercentForCoach;

        internal byte GoalCompet;

        internal byte GoalType;

        internal EContractResult Result;

        internal bool Junior;

        /// <summary>
        /// Writes Start before End and stores Result as a single byte, so EContractResult values
        /// must fit in 0..255 to survive a round trip.
        /// </summary>
        internal int Save(CTooFile Fp) {
            Fp.WriteShort(PlayerNum);
            Fp.WriteShort(GoalRank);
            Fp.WriteShort(DropRank);
            Start.Save(Fp);
            End.Save(Fp);
            Fp.WriteByte(PercentForCoach);
            Fp.WriteByte(GoalCompet);
            Fp.WriteByte(GoalType);
            Fp.WriteByte((byte)Result);
            Fp.WriteBool(Junior);
            return 0;
        }

        /// <summary>
        /// Reads in exactly the order Save writes; Start and End are filled in place, so they must
        /// already be allocated, which their field initialisers do.
        /// </summary>
        internal void Load(CTooFile Fp, int Version) {
            PlayerNum = Fp.ReadShort();
            GoalRank = Fp.ReadShort();
            DropRank = Fp.ReadShort();
            Start.Load(Fp, Version);
            End.Load(Fp, Version);
            PercentForCoach = Fp.ReadByte();
            GoalCompet = Fp.ReadByte();
            GoalType = Fp.ReadByte();
            Result = (EContractResult)Fp.ReadByte();
            Junior = Fp.ReadBool();
        }
    }

    /// <summary>
    /// One trainer slot of the coach's team. PayFor and TravelWith are bitmasks over the coach's
    /// player slots: bit i stands for m_Player[i], as PayTrainer tests them.
    /// </summary>
    internal class STeam {
        /// <summary>
        /// -1 marks an empty slot, and Init and PayTrainer use that value. The value 80 is the
        /// coach's own trainer entry, set in Init, and PayTrainer skips it.
        /// </summary>
        internal sbyte Num = -1;

        /// <summary>
        /// Bit i set means m_Player[i] shares this trainer's weekly wage. PayTrainer clears the bit
        /// when that player has no cash left.
        /// </summary>
        internal short PayFor;

        /// <summary>
        /// Bit i set means the trainer travels with m_Player[i]; it is cleared together with PayFor
        /// when the player goes broke.
        /// </summary>
        internal short TravelWith;

        /// <summary>
        /// Tournament the trainer is at, or -1. PayTrainer resets it to -1 when no managed player
        /// is at the same tournament.
        /// </summary>
        internal short AtTournament;

        internal int Save(CTooFile Fp) {
            // Num is written as a signed byte so the empty marker -1 survives the round trip.
            Fp.WriteSByte(Num);
            Fp.WriteShort(PayFor);
            Fp.WriteShort(TravelWith);
            Fp.WriteShort(AtTournament);
            return 0;
        }

        internal void Load(CTooFile Fp, int Version) {
            Num = Fp.ReadSByte();
            PayFor = Fp.ReadShort();
            TravelWith = Fp.ReadShort();
            AtTournament = Fp.ReadShort();
        }
    }

    /// <summary>
    /// Extra per-player data kept by the coach for each managed player: planning, travel, money,
    /// injury, sponsor, contract goals, training, statistics and career, plus the InfoTe settings.
    /// AddPlayer fills a slot; Save and Load persist it.
    /// </summary>
    internal class SHumanExtra {
        /// <summary>
        /// One planned tournament entry with single and double flags. A Tournament of -1 means
        /// nothing is planned; Clear and AddPlayer both use that value.
        /// </summary>
        internal class SPlanning {
            internal short Tournament;

            internal bool Single;

            internal bool Double;

            internal int Save(CTooFile Fp) {
                Fp.WriteShort(Tournament);
                Fp.WriteBool(Single);
                Fp.WriteBool(Double);
                return 0;
            }

            internal void Load(CTooFile Fp, int Version) {
                Tournament = Fp.ReadShort();
                Single = Fp.ReadBool();
                Double = Fp.ReadBool();
            }

            internal void Clear() {
                Tournament = -1;
                // Chained assignment: both flags become false.
                Single = (Double = false);
            }

            /// <summary>
            /// Copies the three fields by value; Other must not be null.
            /// </summary>
            internal void CopyFrom(SPlanning Other) {
                Tournament = Other.Tournament;
                Single = Other.Single;
                Double = Other.Double;
            }
        }

        /// <summary>
        /// Subset of player settings exchanged over the network. Send and Receive must handle the
        /// same fields in the same order.
        /// </summary>
        internal class SInfoNetwork {
            internal ESoul Soul;

            internal sbyte Level;

            internal byte LevelFraction;

            internal bool Female;

            internal EAutoPositioning AutoPos;

            /// <summary>
            /// Must stay in step with Send and Receive, which move five values; update it if a
            /// field is added.
            /// </summary>
            internal static int GetSize() {
                return 5;
            }

            /// <summary>
            /// Enums are narrowed to a byte, so their values must fit in 0..255.
            /// </summary>
            internal void Send(CSendingPacket Packet) {
                Packet.AddByte((byte)Soul);
                Packet.AddSbyte(Level);
                Packet.AddByte(LevelFraction);
                Packet.AddBool(Female);
                Packet.AddByte((byte)AutoPos);
            }

            internal void Receive(CPacket Packet) {
                Soul = (ESoul)Packet.GetByte();
                Level = Packet.GetSbyte();
                LevelFraction = Packet.GetByte();
                Female = Packet.GetBool();
                AutoPos = (EAutoPositioning)Packet.GetByte();
            }
        }

        /// <summary>
        /// Match statistics and play settings of a managed player. They persist in two ways: binary
        /// through Save/Load(CTooFile) and as ini keys through Load(string)/Save(string, ...).
        /// </summary>
        internal class SInfo : SInfoNetwork {
            /// <summary>
            /// Rows follow CPlayerBnk.m_StrikeName, and row 6 is also read for double faults. For a
            /// stat type s, column s holds strike counts, s+2 outs and s+4 winners; Load(string)
            /// fills s = 1.
            /// </summary>
            internal int[][] NbStrike = CArray.New<int>(7, 6, true);

            /// <summary>
            /// Indexed by stat type. Values are kept in hundredths: Load(string) multiplies the ini
            /// value by 100, and Save(string, ...) divides by 100.
            /// </summary>
            internal int[] Dist = new int[2];

            /// <summary>
            /// Ace counts indexed by stat type; Load(string) fills index 1.
            /// </summary>
            internal int[] Ace = new int[2];

            internal float BallDifficultyScale;

            internal float PrecisionScale;

            internal int LastBusyDay;

            internal bool Fatiguable;

            /// <summary>
            /// Load reads the level, soul, sex and auto-positioning fields only when the version
            /// passed to it is at least this value.
            /// </summary>
            internal static int GetSaveVersion() {
                return 1;
            }

            /// <summary>
            /// The five network fields are written last, after Fatiguable. That lets Load stop
            /// before them for version 0 data and fall back to defaults.
            /// </summary>
            internal int Save(CTooFile Fp) {
                for (int i = 0; i < NbStrike.Length; i++) {
                    for (int j = 0; j < NbStrike[i].Length; j++) {
                        Fp.WriteInt(NbStrike[i][j]);
                    }
                }
                for (int k = 0; k < Dist.Length; k++) {
                    Fp.WriteInt(Dist[k]);
                }
                for (int l = 0; l < Ace.Length; l++) {
                    Fp.WriteInt(Ace[l]);
                }
                Fp.WriteFloat(BallDifficultyScale);
                Fp.WriteFloat(PrecisionScale);
                Fp.WriteInt(LastBusyDay);
                Fp.WriteBool(Fatiguable);
                Fp.WriteSByte(Level);
                Fp.WriteByte(LevelFraction);
                Fp.WriteByte((byte)Soul);
                Fp.WriteBool(Female);
                Fp.WriteByte((byte)AutoPos);
                // Returns the layout version instead of the 0 that the other Save methods return.
                return GetSaveVersion();
            }

            /// <summary>
            /// Reads in the same order as Save; Version decides whether the trailing network fields
            /// are present.
            /// </summary>
            internal void Load(CTooFile Fp, int Version) {
                for (int i = 0; i < NbStrike.Length; i++) {
                    for (int j = 0; j < NbStrike[i].Length; j++) {
                        NbStrike[i][j] = Fp.ReadInt();
                    }
                }
                for (int k = 0; k < Dist.Length; k++) {
                    Dist[k] = Fp.ReadInt();
                }
                for (int l = 0; l < Ace.Length; l++) {
                    Ace[l] = Fp.ReadInt();
                }
                BallDifficultyScale = Fp.ReadFloat();
                PrecisionScale = Fp.ReadFloat();
                LastBusyDay = Fp.ReadInt();
                Fatiguable = Fp.ReadBool();
                if (Version >= 1) {
                    Level = Fp.ReadSByte();
                    LevelFraction = Fp.ReadByte();
                    Soul = (ESoul)Fp.ReadByte();
                    Female = Fp.ReadBool();
                    AutoPos = (EAutoPositioning)Fp.ReadByte();
                }
                else {
                    // Defaults for data saved before version 1: AI soul, level 2, no sub-level
                    // fraction, average auto-positioning and the sex taken from the tour's WTA
                    // flag.
                    Level = 2;
                    LevelFraction = 0;
                    Soul = ESoul.e_AI;
                    Female = CGame.m_Tour.m_WTA;
                    AutoPos = EAutoPositioning.e_AP_Average;
                }
            }

            /// <summary>
            /// Fills statistics and settings from an ini section. Only the stat type 1 columns (1,
            /// 3, 5) and index 1 of Dist and Ace are set. Soul decides which level keys apply.
            /// </summary>
            internal void Load(string Section) {
                for (int i = 0; i < CPlayerBnk.m_StrikeName.Length; i++) {
                    string key = "ST_" + CPlayerBnk.m_StrikeName[i];
                    string key2 = key + "Out";
                    string key3 = key + "Wr";
                    NbStrike[i][1] = CToo.m_Ini.GetInt(Section, key, 0, true);
                    NbStrike[i][3] = CToo.m_Ini.GetInt(Section, key2, 0, true);
                    NbStrike[i][5] = CToo.m_Ini.GetInt(Section, key3, 0, true);
                }
                // Stored as whole hundredths, truncated: an ST_Dist of 12.345 becomes 1234.
                Dist[1] = (int)(CToo.m_Ini.GetFloat(Section, "ST_Dist", 0f) * 100f);
                Ace[1] = CToo.m_Ini.GetInt(Section, "ST_Ace", 0, true);
                // The raw integer is clamped to 1..2 before the cast, so any ini value gives soul
                // 1 or 2.
                Soul = (ESoul)(byte)UnityEngine.Mathf.Clamp(CToo.m_Ini.GetInt(Section, "Soul", 2, true), 1, 2);
                if ((byte)Soul <= 1) {
                    // Preview is stored one lower than Level; Save(string, ...) writes Level - 1
                    // back. Example: Preview 1 gives Level 2.
                    Level = (sbyte)(CToo.m_Ini.GetInt(Section, "Preview", 1, true) + 1);
                    LevelFraction = 0;
                    AutoPos = (EAutoPositioning)(byte)UnityEngine.Mathf.Clamp(CToo.m_Ini.GetInt(Section, "AutoPos", 2, true), 0, 2);
                }
                else {
                    // For soul 2 the level comes from Level, clamped to 0..5, and the fraction
                    // from SubLevel, default 10, which gives a fraction of 0.
                    Level = (sbyte)UnityEngine.Mathf.Clamp(CToo.m_Ini.GetInt(Section, "Level", 4, true), 0, 5);
                    SetLevelFraction(CToo.m_Ini.GetFloat(Section, "SubLevel", 10f));
                }
                Fatiguable = CToo.m_Ini.GetBool(Section, "Tiredness", true);
                BallDifficultyScale = CToo.m_Ini.GetFloat(Section, "BallDiffScale", 1f);
                PrecisionScale = CToo.m_Ini.GetFloat(Section, "PrecisionScale", 1f);
                // A zero or negative scale from the ini is replaced by 1.
                if (BallDifficultyScale <= 0f) {
                    BallDifficultyScale = 1f;
                }
                if (PrecisionScale <= 0f) {
                    PrecisionScale = 1f;
                }
                // Clamps again because the Preview branch is not clamped: Preview 9 gives 10,
                // which becomes 5 here.
                Level = (sbyte)UnityEngine.Mathf.Clamp((int)Level, 0, 5);
                Female = CToo.m_Ini.GetBool(Section, "Female", false);
            }

            /// <summary>
            /// Maps SubLevel 0..10 linearly onto LevelFraction 250..0 and rounds to nearest.
            /// Examples: SubLevel 10 gives 0; SubLevel 7 gives 250 * 0.3 + 0.5 = 75.5, stored as
            /// 75; SubLevel 0 gives 250.
            /// </summary>
            internal void SetLevelFraction(float SubLevel) {
                LevelFraction = (byte)(250f * (1f - 0.1f * UnityEngine.Mathf.Clamp(SubLevel, 0f, 10f)) + 0.5f);
            }

            /// <summary>
            /// Integer inverse of SetLevelFraction, which truncates. LevelFraction 75 gives 750 /
            /// 250 = 3, so SubLevel 7; LevelFraction 80 also gives 7.
            /// </summary>
            internal int GetSubLevel() {
                return 10 - LevelFraction * 10 / 250;
            }

            /// <summary>
            /// Scratch totals shared by every SInfo instance and cleared at the start of each
            /// Save(string, ...) call. Slots 1, 2 and 3 hold total strikes, outs and winners; slot
            /// 0 is not used.
            /// </summary>
            private static readonly int[] m_Total = new int[4];

            /// <summary>
            /// Writes statistics for one stat type to an ini section and, unless StatOnly, the play
            /// settings too. With e_None no statistics keys are written at all.
            /// </summary>
            internal void Save(string Section, EStrikeStatType Stat, bool StatOnly = false) {
                CArray.Clear<int>(m_Total);
                for (int i = 0; i < CPlayerBnk.m_StrikeName.Length; i++) {
                    // With e_None every row is skipped, so the loop writes nothing.
                    if (Stat == EStrikeStatType.e_None) {
                        continue;
                    }
                    string text = "ST_" + CPlayerBnk.m_StrikeName[i];
                    string key = text + "Out";
                    string key2 = text + "%";
                    string key3 = text + "Wr";
                    // Per-strike key names go through CMenuManagerSys.GetIniText, while the total
                    // keys below are written as literal names.
                    CToo.m_Ini.SetValue(Section, CMenuManagerSys.GetIniText(text), NbStrike[i][(int)Stat]);
                    CToo.m_Ini.SetValue(Section, CMenuManagerSys.GetIniText(key), NbStrike[i][(int)Stat + 2]);
                    CToo.m_Ini.SetValue(Section, CMenuManagerSys.GetIniText(key3), NbStrike[i][(int)Stat + 4]);
                    // Writes the percentage of strikes that were not out. Example: 40 strikes with
                    // 10 out gives Percent(30, 40).
                    CToo.m_Ini.SetValue(Section, CMenuManagerSys.GetIniText(key2),
                        CPlayerBnk.Percent(NbStrike[i][(int)Stat] - NbStrike[i][(int)Stat + 2], NbStrike[i][(int)Stat]));
                    m_Total[1] += NbStrike[i][(int)Stat];
                    // Outs of row 5 are left out of the total outs, but its strikes and winners
                    // still count.
                    if (i != 5) {
                        m_Total[2] += NbStrike[i][(int)Stat + 2];
                    }
                    m_Total[3] += NbStrike[i][(int)Stat + 4];
                }
                if (Stat != EStrikeStatType.e_None) {
                    CToo.m_Ini.SetValue(Section, "ST_Total", m_Total[1]);
                    CToo.m_Ini.SetValue(Section, "ST_TotalOut", m_Total[2]);
                    // The total percentage uses the totals built above, so it already excludes row
                    // 5's outs.
                    CToo.m_Ini.SetValue(Section, "ST_Total%", CPlayerBnk.Percent(m_Total[1] - m_Total[2], m_Total[1]));
                    CToo.m_Ini.SetValue(Section, "ST_TotalWr", m_Total[3]);
                    CToo.m_Ini.SetValue(Section, "ST_Dist", Dist[(int)Stat] / 100f);
                    CToo.m_Ini.SetValue(Section, "ST_Ace", Ace[(int)Stat]);
                    // The double fault count is the out column of row 6 for this stat type.
                    CToo.m_Ini.SetValue(Section, "ST_DoubleFault", NbStrike[6][(int)Stat + 2]);
                }
                if (!StatOnly) {
                    CToo.m_Ini.SetValue(Section, "Soul", (byte)Soul);
                    CToo.m_Ini.SetValue(Section, "Female", Female);
                    // For soul 1, Preview mirrors Load(string) with Level - 1. Level and SubLevel
                    // are not taken from this object but copied from the WT_Sav section's Diff and
                    // SubDiff, with defaults 3 and 10.
                    if ((byte)Soul <= 1) {
                        CToo.m_Ini.SetValue(Section, "Preview", Level - 1);
                        CToo.m_Ini.SetValue(Section, "Level", CToo.m_Ini.GetInt("WT_Sav", "Diff", 3, true));
                        CToo.m_Ini.SetValue(Section, "SubLevel", CToo.m_Ini.GetInt("WT_Sav", "SubDiff", 10, true));
                        CToo.m_Ini.SetValue(Section, "BallDiffScale", BallDifficultyScale);
                        CToo.m_Ini.SetValue(Section, "PrecisionScale", PrecisionScale);
                    }
                    else {
                        CToo.m_Ini.SetValue(Section, "Level", Level);
                        // Inverse of SetLevelFraction as a float. LevelFraction 75 writes 7.0, and
                        // reading 7.0 back gives 75 again.
                        CToo.m_Ini.SetValue(Section, "SubLevel", (1f - (float)(int)LevelFraction / 250f) * 10f);
                        // A zero scale is written as 1, in line with the way Load(string) treats
                        // non-positive values.
                        CToo.m_Ini.SetValue(Section, "BallDiffScale", (BallDifficultyScale != 0f) ? BallDifficultyScale : 1f);
                        CToo.m_Ini.SetValue(Section, "PrecisionScale", (PrecisionScale != 0f) ? PrecisionScale : 1f);
                    }
                    CToo.m_Ini.SetValue(Section, "AutoPos", (int)AutoPos);
                    CToo.m_Ini.SetValue(Section, "Tiredness", Fatiguable);
                }
                if (Stat != EStrikeStatType.e_None) {
                    // Writes the same distance as ST_Dist, multiplied by 1.09.
                    CToo.m_Ini.SetValue(Section, "ST_DistUS", Dist[(int)Stat] * 1.09f / 100f);
                }
            }
        }

        /// <summary>
        /// One training session slot of a junior player. AddPlayer sets the four slots to jogging,
        /// mind shaping, serve drill and rallies drill, each with balanced goals.
        /// </summary>
        internal class SJuniorTrainingSession {
            internal EJuniorActivity Activity;

            internal EJuniorTrainingGoal TrainingGoal;

            internal EJuniorSkillGoal SkillGoal;

            /// <summary>
            /// Each enum is stored as one byte.
            /// </summary>
            internal int Save(CTooFile Fp) {
                Fp.WriteByte((byte)Activity);
                Fp.WriteByte((byte)TrainingGoal);
                Fp.WriteByte((byte)SkillGoal);
                return 0;
            }

            internal void Load(CTooFile Fp, int Version) {
                Activity = (EJuniorActivity)Fp.ReadByte();
                TrainingGoal = (EJuniorTrainingGoal)Fp.ReadByte();
                SkillGoal = (EJuniorSkillGoal)Fp.ReadByte();
            }
        }

        /// <summary>
        /// 53 planning entries, all saved and loaded; AddPlayer sets every Tournament to -1.
        /// </summary>
        internal SPlanning[] Planning = CArrayTe.NewSPlanning(53);

        internal bool PartnerChanged;

        /// <summary>
        /// AddPlayer starts it at e_Ask.
        /// </summary>
        internal EDoQualies DoQualif;

        internal int TourNum;

        internal int RankPerYearDeltaForSeasons;

        internal float NbRestHourInLastDay;

        internal float LastWeekReputation;

        internal short DavisPartner;

        internal EPlayStyle MatchTactic;

        internal sbyte EnergyMode;

        internal int Cash;

        /// <summary>
        /// Grid of money amounts, with 3 + CWorldTour.m_MaxYear rows and 13 columns. It is cleared
        /// in AddPlayer and saved row by row.
        /// </summary>
        internal int[,] Accounting = new int[3 + CWorldTour.m_MaxYear, 13];

        internal bool PayingForCoachTravel;

        internal bool DontPayNextHotelNight;

        internal bool InPlane;

        internal byte PlaneClass;

        internal byte HotelStar;

        internal byte EndOfWeekQualifCompet;

        /// <summary>
        /// Tournament this player is at. IsWithPlayer compares it with the coach's m_AtTournament,
        /// and PayTrainer compares it with the trainer's.
        /// </summary>
        internal short AtTournament;

        internal short GoingFrom;

        internal short GoingTo;

        internal short PlaneBasePrice;

        internal short EndOfWeekQualif;

        internal float PrevShortTermForm;

        internal float PrevLongTermForm;

        internal int m_BaseHotelPrice;

        /// <summary>
        /// -1 means no injury; Clear and AddPlayer set that value.
        /// </summary>
        internal sbyte InjuryNum;

        internal EInjuryGravity InjuryGravity;

        /// <summary>
        /// Remaining injury amount. GetPlayEfficiency and GetInjuryTrainScaling divide it by
        /// InjuryLevelStart to get the fraction still left.
        /// </summary>
        internal float InjuryLevel;

        internal float InjuryLevelStart;

        internal float InjuryMaxIncapicity;

        internal float PlayEfficiency;

        internal bool CantEnterBecauseOfInjury;

        internal EForfait Forfeit;

        /// <summary>
        /// -1 means no sponsor; AddPlayer sets it and Objective to -1.
        /// </summary>
        internal sbyte Sponsor;

        internal sbyte Objective;

        internal float ReputationWhenSigned;

        internal byte NbObjective;

        internal byte NbObjectiveDone;

        internal byte SponsorTaxes;

        internal short SponsorNbWeek;

        internal short SponsorTotalWeek;

        internal int SponsorWage;

        internal int ObjectiveWage;

        internal float ReputationWhenRecruited;

        internal short GoalRank;

        internal short DropRank;

        internal short OverAllContractNum;

        internal short ContractWeek;

        internal byte PercentForCoach;

        internal byte NbWeekUnderDropRank;

        internal byte GoalCompet;

        internal ETour GoalTour;

        internal bool GoalDone;

        internal short LastPlayWeek;

        internal short LastWinWeek;

        internal short LastLeasureWeek;

        internal short LastHolidayWeek;

        internal float NbPoorWeek;

        internal float HolidayNeed;

        internal float NbHolidayHourThisWeek;

        internal float[] TrainedPotential = new float[42];

        internal ETour StartedTour;

        internal SJuniorTrainingSession[] TrainingSession = CArray.New<SJuniorTrainingSession>(4, true);

        internal int NbRestDayPerWeek;

        internal int NbTrainedDayThisWeek;

        internal float TopSpinGoal;

        /// <summary>
        /// Index 0 is the current year and index 1 the next year. A value of 0 means no limit in
        /// CanRegisterForTournament.
        /// </summary>
        internal int[] MaxTournamentThisYear = new int[2];

        /// <summary>
        /// Tournaments still allowed for each year, indexed like MaxTournamentThisYear. It only
        /// matters when that year's maximum is not 0.
        /// </summary>
        internal int[] NbTournamentLeftThisYear = new int[2];

        internal bool SwitchedToPro;

        internal int SwitchedToProDate;

        /// <summary>
        /// Fixed-size statistics; Save and Load walk it with four nested loops, so both must keep
        /// the same dimension order.
        /// </summary>
        internal short[,,,] Stats = new short[2, 2, 3, 24];

        internal short[,,,] EventStat = new short[2, 2, 11, 7];

        /// <summary>
        /// Indexed by year, then type 0 or 1, then 8 values. AddPlayer fills entries 0 to 5 for
        /// past years: year-end positions in 0 and 4, cumulative gain in 1, -1 in 2, cumulative
        /// titles in 3 and 5.
        /// </summary>
        internal int[][][] YearlyStat;

        /// <summary>
        /// Two rows of 52 * m_MaxYear career entries; AddPlayer sets every TournamentBnk to -1.
        /// </summary>
        internal SCareer[][] Career;

        /// <summary>
        /// Settings and statistics saved in the middle of Save, with its own version gating.
        /// </summary>
        internal SInfo InfoTe = new SInfo();

        internal short EndOfWeekQualifDouble;

        internal float SeasonStrength;

        internal bool SleepBeforeNextDay;

        internal bool NeedToCheckEndOfWeekQualif;

        internal float NbYearCounterOldAge;

        internal float CoeffCounterOldAge;

        internal bool AutoRebook;

        /// <summary>
        /// -1 means no schedule; AddPlayer sets it.
        /// </summary>
        internal sbyte CurrentSchedule;

        internal sbyte CurrentScheduleStep;

        internal sbyte CurrentScheduleHour;

        /// <summary>
        /// Court chosen when the player starts at the coach center; AddPlayer sets it from
        /// GetDefaultTrainingSurface.
        /// </summary>
        internal int TrainingCourtAtCoachCenter;

        /// <summary>
        /// Default 8, and TournamentFilterHigh defaults to 0, both in AddPlayer and for saves
        /// before version 2.
        /// </summary>
        internal int TournamentFilterLow;

        internal int TournamentFilterHigh;

        /// <summary>
        /// Sizes the year-based arrays by CWorldTour.m_MaxYear, so that value must be set before
        /// any SHumanExtra is built. Save and Load assume these sizes.
        /// </summary>
        internal SHumanExtra() {
            YearlyStat = CArray.New<int>(CWorldTour.m_MaxYear, 2, 8, true);
            Career = CArrayTe.NewSCareer(2, 52 * CWorldTour.m_MaxYear);
        }

        /// <summary>
        /// Resets only the injury state, the plane flag, the end-of-week qualif check and the
        /// statistics. AddPlayer sets the other fields after calling this.
        /// </summary>
        internal void Clear() {
            InjuryGravity = EInjuryGravity.e_IG_Healthy;
            // Chained assignment: InjuryLevel and InjuryLevelStart become -1f and InjuryNum
            // becomes -1.
            InjuryNum = (sbyte)(InjuryLevelStart = (InjuryLevel = -1));
            PlayEfficiency = 1f;
            InjuryMaxIncapicity = 0f;
            InPlane = false;
            NeedToCheckEndOfWeekQualif = false;
            CArray.Clear<short>(Stats);
            CArray.Clear<short>(EventStat);
            for (int i = 0; i < YearlyStat.Length; i++) {
                for (int j = 0; j < YearlyStat[i].Length; j++) {
                    CArray.Clear<int>(YearlyStat[i][j]);
                }
            }
        }

        /// <summary>
        /// One minus the maximum incapacity times the fraction of injury left, then times 0.75.
        /// Example: incapacity 0.4 with level 5 of start 10 gives 1 - 0.2 = 0.8, returned as 0.6.
        /// Unlike GetPlayEfficiency it does not check InjuryGravity, and after Clear both levels
        /// are -1, so the ratio is 1.
        /// </summary>
        internal float GetInjuryTrainScaling() {
            float scaling = 1f - InjuryMaxIncapicity * InjuryLevel / InjuryLevelStart;
            return scaling * 0.75f;
        }

        /// <summary>
        /// Healthy players get 1. Otherwise Mathf.Lerp, which clamps t to 0..1, moves from
        /// PlayEfficiency at a full injury toward 1 as InjuryLevel falls. Example: PlayEfficiency
        /// 0.6 at half the start level gives 0.8.
        /// </summary>
        internal float GetPlayEfficiency() {
            if (InjuryGravity == EInjuryGravity.e_IG_Healthy) {
                return 1f;
            }
            return Mathf.Lerp(1f, PlayEfficiency, InjuryLevel / InjuryLevelStart);
        }

        internal bool IsInjured() {
            return InjuryGravity != EInjuryGravity.e_IG_Healthy;
        }

        /// <summary>
        /// NextYear picks index 1. A yearly maximum of 0 means no cap, so registration is allowed
        /// whatever is left.
        /// </summary>
        internal bool CanRegisterForTournament(bool NextYear) {
            int index = (NextYear ? 1 : 0);
            if (MaxTournamentThisYear[index] == 0) {
                return true;
            }
            return NbTournamentLeftThisYear[index] > 0;
        }

        /// <summary>
        /// The write order here is the file layout; Load must read the same sequence. Returns 5,
        /// the newest version Load handles.
        /// </summary>
        internal int Save(CTooFile Fp) {
            Fp.WriteBool(PartnerChanged);
            Fp.WriteByte((byte)DoQualif);
            for (int i = 0; i < Planning.Length; i++) {
                Planning[i].Save(Fp);
            }
            Fp.WriteInt(TourNum);
            Fp.WriteFloat(NbRestHourInLastDay);
            Fp.WriteShort(DavisPartner);
            Fp.WriteFloat(LastWeekReputation);
            Fp.WriteByte((byte)MatchTactic);
            Fp.WriteSByte(EnergyMode);
            Fp.WriteInt(Cash);
            for (int j = 0; j < Accounting.GetLength(0); j++) {
                for (int k = 0; k < Accounting.GetLength(1); k++) {
                    Fp.WriteInt(Accounting[j, k]);
                }
            }
            Fp.WriteBool(PayingForCoachTravel);
            Fp.WriteBool(DontPayNextHotelNight);
            Fp.WriteBool(InPlane);
            Fp.WriteByte(PlaneClass);
            Fp.WriteByte(HotelStar);
            Fp.WriteByte(EndOfWeekQualifCompet);
            Fp.WriteShort(AtTournament);
            Fp.WriteShort(GoingFrom);
            Fp.WriteShort(GoingTo);
            Fp.WriteShort(PlaneBasePrice);
            Fp.WriteShort(EndOfWeekQualif);
            Fp.WriteFloat(PrevShortTermForm);
            Fp.WriteFloat(PrevLongTermForm);
            Fp.WriteInt(m_BaseHotelPrice);
            Fp.WriteSByte(InjuryNum);
            Fp.WriteByte((byte)InjuryGravity);
            Fp.WriteFloat(InjuryLevel);
            Fp.WriteFloat(InjuryLevelStart);
            Fp.WriteFloat(InjuryMaxIncapicity);
            Fp.WriteFloat(PlayEfficiency);
            Fp.WriteBool(CantEnterBecauseOfInjury);
            Fp.WriteByte((byte)Forfeit);
            Fp.WriteSByte(Sponsor);
            Fp.WriteSByte(Objective);
            Fp.WriteFloat(ReputationWhenSigned);
            Fp.WriteByte(NbObjective);
            Fp.WriteByte(NbObjectiveDone);
            Fp.WriteByte(SponsorTaxes);
            Fp.WriteShort(SponsorNbWeek);
            Fp.WriteShort(SponsorTotalWeek);
            Fp.WriteInt(SponsorWage);
            Fp.WriteInt(ObjectiveWage);
            Fp.WriteFloat(ReputationWhenRecruited);
            Fp.WriteShort(GoalRank);
            Fp.WriteShort(DropRank);
            Fp.WriteShort(OverAllContractNum);
            Fp.WriteByte(PercentForCoach);
            Fp.WriteShort(ContractWeek);
            Fp.WriteByte(NbWeekUnderDropRank);
            Fp.WriteByte(GoalCompet);
            // Goes through sbyte so a negative ETour value fits in one byte; Load casts the byte
            // back through sbyte.
            Fp.WriteByte((byte)(sbyte)GoalTour);
            Fp.WriteBool(GoalDone);
            Fp.WriteShort(LastPlayWeek);
            Fp.WriteShort(LastWinWeek);
            Fp.WriteShort(LastLeasureWeek);
            Fp.WriteShort(LastHolidayWeek);
            Fp.WriteFloat(NbPoorWeek);
            Fp.WriteFloat(HolidayNeed);
            Fp.WriteFloat(NbHolidayHourThisWeek);
            for (int l = 0; l < TrainedPotential.Length; l++)
            {
                Fp.WriteFloat(TrainedPotential[l]);
            }
            // Same signed-byte encoding as GoalTour.
            Fp.WriteByte((byte)(sbyte)StartedTour);
            for (int m = 0; m < TrainingSession.Length; m++) {
                TrainingSession[m].Save(Fp);
            }
            Fp.WriteInt(NbRestDayPerWeek);
            Fp.WriteInt(NbTrainedDayThisWeek);
            Fp.WriteFloat(TopSpinGoal);
            for (int n = 0; n < MaxTournamentThisYear.Length; n++) {
                Fp.WriteInt(MaxTournamentThisYear[n]);
            }
            for (int i = 0; i < NbTournamentLeftThisYear.Length; i++) {
                Fp.WriteInt(NbTournamentLeftThisYear[i]);
            }
            Fp.WriteBool(SwitchedToPro);
            for (int i = 0; i < Stats.GetLength(0); i++) {
                for (int j = 0; j < Stats.GetLength(1); j++) {
                    for (int k = 0; k < Stats.GetLength(2); k++) {
                        for (int l = 0; l < Stats.GetLength(3); l++) {
                            Fp.WriteShort(Stats[i, j, k, l]);
                        }
                    }
                }
            }
            for (int i = 0; i < EventStat.GetLength(0); i++) {
                for (int j = 0; j < EventStat.GetLength(1); j++) {
                    for (int k = 0; k < EventStat.GetLength(2); k++) {
                        for (int l = 0; l < EventStat.GetLength(3); l++) {
                            Fp.WriteShort(EventStat[i, j, k, l]);
                        }
                    }
                }
            }
            for (int i = 0; i < YearlyStat.Length; i++) {
                for (int j = 0; j < YearlyStat[i].Length; j++) {
                    for (int k = 0; k < YearlyStat[i][j].Length; k++) {
                        Fp.WriteInt(YearlyStat[i][j][k]);
                    }
                }
            }
            for (int i = 0; i < Career.Length; i++) {
                for (int j = 0; j < Career[i].Length; j++) {
                    Career[i][j].Save(Fp);
                }
            }
            // InfoTe is written in the middle, so its own layout changes shift every field after
            // it.
            InfoTe.Save(Fp);
            Fp.WriteShort(EndOfWeekQualifDouble);
            Fp.WriteFloat(SeasonStrength);
            Fp.WriteBool(SleepBeforeNextDay);
            Fp.WriteBool(NeedToCheckEndOfWeekQualif);
            Fp.WriteFloat(NbYearCounterOldAge);
            Fp.WriteFloat(CoeffCounterOldAge);
            Fp.WriteBool(AutoRebook);
            Fp.WriteSByte(CurrentSchedule);
            Fp.WriteSByte(CurrentScheduleStep);
            Fp.WriteSByte(CurrentScheduleHour);
            Fp.WriteInt(TrainingCourtAtCoachCenter);
            // The filters are narrowed to sbyte and must stay within -128..127.
            Fp.WriteSByte((sbyte)TournamentFilterLow);
            Fp.WriteSByte((sbyte)TournamentFilterHigh);
            // Narrowed to short on save; Load reads it back only for version 4 and later.
            Fp.WriteShort((short)RankPerYearDeltaForSeasons);
            Fp.WriteInt(SwitchedToProDate);
            // Version of this layout; the gates at the end of Load follow it.
            return 5;
        }

        /// <summary>
        /// Must mirror Save field for field. Version gates the fields that older saves do not
        /// contain.
        /// </summary>
        internal void Load(CTooFile Fp, int Version) {
            PartnerChanged = Fp.ReadBool();
            DoQualif = (EDoQualies)Fp.ReadByte();
            for (int i = 0; i < Planning.Length; i++) {
                Planning[i].Load(Fp, Version);
            }
            TourNum = Fp.ReadInt();
            NbRestHourInLastDay = Fp.ReadFloat();
            DavisPartner = Fp.ReadShort();
            LastWeekReputation = Fp.ReadFloat();
            MatchTactic = (EPlayStyle)Fp.ReadByte();
            EnergyMode = Fp.ReadSByte();
            Cash = Fp.ReadInt();
            for (int j = 0; j < Accounting.GetLength(0); j++) {
                for (int k = 0; k < Accounting.GetLength(1); k++) {
                    Accounting[j, k] = Fp.ReadInt();
                }
            }
            PayingForCoachTravel = Fp.ReadBool();
            DontPayNextHotelNight = Fp.ReadBool();
            InPlane = Fp.ReadBool();
            PlaneClass = Fp.ReadByte();
            HotelStar = Fp.ReadByte();
            EndOfWeekQualifCompet = Fp.ReadByte();
            AtTournament = Fp.ReadShort();
            GoingFrom = Fp.ReadShort();
            GoingTo = Fp.ReadShort();
            PlaneBasePrice = Fp.ReadShort();
            EndOfWeekQualif = Fp.ReadShort();
            PrevShortTermForm = Fp.ReadFloat();
            PrevLongTermForm = Fp.ReadFloat();
            m_BaseHotelPrice = Fp.ReadInt();
            InjuryNum = Fp.ReadSByte();
            InjuryGravity = (EInjuryGravity)Fp.ReadByte();
            InjuryLevel = Fp.ReadFloat();
            InjuryLevelStart = Fp.ReadFloat();
            InjuryMaxIncapicity = Fp.ReadFloat();
            PlayEfficiency = Fp.ReadFloat();
            CantEnterBecauseOfInjury = Fp.ReadBool();
            Forfeit = (EForfait)Fp.ReadByte();
            Sponsor = Fp.ReadSByte();
            Objective = Fp.ReadSByte();
            ReputationWhenSigned = Fp.ReadFloat();
            NbObjective = Fp.ReadByte();
            NbObjectiveDone = Fp.ReadByte();
            SponsorTaxes = Fp.ReadByte();
            SponsorNbWeek = Fp.ReadShort();
            SponsorTotalWeek = Fp.ReadShort();
            SponsorWage = Fp.ReadInt();
            ObjectiveWage = Fp.ReadInt();
            ReputationWhenRecruited = Fp.ReadFloat();
            GoalRank = Fp.ReadShort();
            DropRank = Fp.ReadShort();
            OverAllContractNum = Fp.ReadShort();
            PercentForCoach = Fp.ReadByte();
            // ContractWeek was stored as one byte before version 3 and as a short from version 3
            // on.
            ContractWeek = ((Version < 3) ? Fp.ReadByte() : Fp.ReadShort());
            NbWeekUnderDropRank = Fp.ReadByte();
            GoalCompet = Fp.ReadByte();
            GoalTour = (ETour)(sbyte)Fp.ReadByte();
            GoalDone = Fp.ReadBool();
            LastPlayWeek = Fp.ReadShort();
            LastWinWeek = Fp.ReadShort();
            LastLeasureWeek = Fp.ReadShort();
            LastHolidayWeek = Fp.ReadShort();
            NbPoorWeek = Fp.ReadFloat();
            HolidayNeed = Fp.ReadFloat();
            NbHolidayHourThisWeek = Fp.ReadFloat();
            for (int l = 0; l < TrainedPotential.Length; l++)
            {
                TrainedPotential[l] = Fp.ReadFloat();
            }
            StartedTour = (ETour)(sbyte)Fp.ReadByte();
            for (int m = 0; m < TrainingSession.Length; m++) {
                TrainingSession[m].Load(Fp, Version);
            }
            NbRestDayPerWeek = Fp.ReadInt();
            NbTrainedDayThisWeek = Fp.ReadInt();
            TopSpinGoal = Fp.ReadFloat();
            for (int n = 0; n < MaxTournamentThisYear.Length; n++) {
                MaxTournamentThisYear[n] = Fp.ReadInt();
            }
            for (int i = 0; i < NbTournamentLeftThisYear.Length; i++) {
                NbTournamentLeftThisYear[i] = Fp.ReadInt();
            }
            SwitchedToPro = Fp.ReadBool();
            for (int i = 0; i < Stats.GetLength(0); i++) {
                for (int j = 0; j < Stats.GetLength(1); j++) {
                    for (int k = 0; k < Stats.GetLength(2); k++) {
                        for (int l = 0; l < Stats.GetLength(3); l++) {
                            Stats[i, j, k, l] = Fp.ReadShort();
                        }
                    }
                }
            }
            for (int i = 0; i < EventStat.GetLength(0); i++) {
                for (int j = 0; j < EventStat.GetLength(1); j++) {
                    for (int k = 0; k < EventStat.GetLength(2); k++) {
                        for (int l = 0; l < EventStat.GetLength(3); l++) {
                            EventStat[i, j, k, l] = Fp.ReadShort();
                        }
                    }
                }
            }
            for (int i = 0; i < YearlyStat.Length; i++) {
                for (int j = 0; j < YearlyStat[i].Length; j++) {
                    for (int k = 0; k < YearlyStat[i][j].Length; k++) {
                        YearlyStat[i][j][k] = Fp.ReadInt();
                    }
                }
            }
            for (int i = 0; i < Career.Length; i++) {
                for (int j = 0; j < Career[i].Length; j++) {
                    Career[i][j].Load(Fp, Version);
                }
            }
            // Receives the same Version number, and InfoTe gates its trailing fields on Version >=
            // 1.
            InfoTe.Load(Fp, Version);
            EndOfWeekQualifDouble = Fp.ReadShort();
            SeasonStrength = Fp.ReadFloat();
            SleepBeforeNextDay = Fp.ReadBool();
            NeedToCheckEndOfWeekQualif = Fp.ReadBool();
            NbYearCounterOldAge = Fp.ReadFloat();
            CoeffCounterOldAge = Fp.ReadFloat();
            AutoRebook = Fp.ReadBool();
            CurrentSchedule = Fp.ReadSByte();
            CurrentScheduleStep = Fp.ReadSByte();
            CurrentScheduleHour = Fp.ReadSByte();
            TrainingCourtAtCoachCenter = Fp.ReadInt();
            // Defaults for fields missing from older saves are set before the version checks, so
            // an early return still leaves them defined.
            TournamentFilterLow = 8;
            TournamentFilterHigh = 0;
            RankPerYearDeltaForSeasons = 0;
            SwitchedToProDate = 0;
            // Version 1 stops here. Versions 2 and 3 add the filters, version 4 adds the rank
            // delta and version 5 adds the pro switch date.
            if (Version < 2) {
                return;
            }
            TournamentFilterLow = Fp.ReadSByte();
            TournamentFilterHigh = Fp.ReadSByte();
            if (Version >= 4) {
                RankPerYearDeltaForSeasons = Fp.ReadShort();
                if (Version >= 5) {
                    SwitchedToProDate = Fp.ReadInt();
                }
            }
        }
    }

    /// <summary>
    /// Court range that GetDefaultTrainingSurface walks, from the clay court to the acrylic court.
    /// </summary>
    internal const ECoachCenterEquipement e_CCE_1stCourt = ECoachCenterEquipement.e_ClayCourt;

    internal const ECoachCenterEquipement e_CCE_LastCourt = ECoachCenterEquipement.e_AcrylicCourt;

    internal const ECoachCenterEquipement e_CCE_1stHiddenCourt = ECoachCenterEquipement.e_PorousConcreteCourt;

    internal const ECoachCenterEquipement e_CCE_1stBuilding = ECoachCenterEquipement.e_FitnessCenter;

    /// <summary>
    /// Number of m_Player slots in use; Save and Load process only that many, and AddPlayer appends
    /// at this index.
    /// </summary>
    internal int m_NbPlayer;

    internal int m_Num;

    /// <summary>
    /// Count of hired trainers; PayTrainer decrements it when a trainer quits.
    /// </summary>
    internal int m_NbTeam;

    internal int m_Trainer1st;

    internal int m_CenterCountry;

    /// <summary>
    /// Init sets it to -2.
    /// </summary>
    internal int m_GoingTo;

    internal int m_Cash;

    internal string m_Name = string.Empty;

    internal ETrainerSkill m_TrainerSkill;

    internal float m_TrainerSkillLevel;

    internal float m_Charisma;

    internal float m_Business;

    internal float m_PotentialDetection;

    internal float m_PotentialDetectionValue;

    internal float m_Luck;

    internal float m_Reputation;

    internal float m_CareerScore;

    /// <summary>
    /// Bitmask of owned equipment: bit (int)Equip set means Have(Equip) is true.
    /// </summary>
    internal int m_Equipment;

    internal short m_AtTournament;

    internal short m_NbContractSuceeded;

    internal short m_NbContractFailed;

    internal short m_NbWeekSinceLastRecruit;

    internal short m_NbContratTotal;

    internal short m_NbContractCancelled;

    internal short m_NbContractDissolved;

    /// <summary>
    /// 10 * m_MaxYear contract records, all saved and loaded; m_NbAllContract holds the count of
    /// used records.
    /// </summary>
    internal SContract[] m_AllContract;

    internal short m_NbAllContract;

    /// <summary>
    /// Indexed by year, then 6 values, all saved.
    /// </summary>
    internal int[][] m_YearlyStat;

    internal CSchedule[] m_TrainingSchedule = CArrayTe.NewCSchedule(20);

    /// <summary>
    /// 31 trainer slots. When a real coach number is given, Init reserves slot 30 for the coach
    /// himself with trainer number 80.
    /// </summary>
    internal STeam[] m_Team = CArray.New<STeam>(31, true);

    /// <summary>
    /// Up to 9 managed players, matching the bit positions used in STeam's PayFor and TravelWith.
    /// </summary>
    internal SHumanExtra[] m_Player;

    /// <summary>
    /// Percentage bonuses shared by all coaches: 7 rows indexed by equipment value minus 14, and 2
    /// columns.
    /// </summary>
    internal static float[][] m_EquipementBonus = CArray.New<float>(7, 2, true);

    /// <summary>
    /// Allocates the arrays before Init fills them. Init is called with StaticInit true and Num -1,
    /// so it skips the country lookup, the random skill and the trainer 80 setup.
    /// </summary>
    public CCoach() {
        m_Player = CArrayTe.NewSHumanExtra(9);
        m_YearlyStat = CArray.New<int>(CWorldTour.m_MaxYear, 6, true);
        m_AllContract = CArrayTe.NewSContract(10 * CWorldTour.m_MaxYear);
        Init(-1, false, true);
    }

    /// <summary>
    /// Writes the coach fields, all contract slots, the yearly statistics, the schedules and every
    /// team slot, then only the first m_NbPlayer players. Load reads m_NbPlayer first for this
    /// reason.
    /// </summary>
    internal int Save(CTooFile Fp) {
        Fp.WriteInt(m_NbPlayer);
        Fp.WriteInt(m_Num);
        Fp.WriteInt(m_NbTeam);
        Fp.WriteInt(m_Trainer1st);
        Fp.WriteInt(m_CenterCountry);
        Fp.WriteInt(m_GoingTo);
        Fp.WriteInt(m_Cash);
        Fp.WriteByte((byte)m_TrainerSkill);
        Fp.WriteFloat(m_TrainerSkillLevel);
        Fp.WriteFloat(m_Charisma);
        Fp.WriteFloat(m_Business);
        Fp.WriteFloat(m_PotentialDetection);
        Fp.WriteFloat(m_PotentialDetectionValue);
        Fp.WriteFloat(m_Luck);
        Fp.WriteFloat(m_Reputation);
        Fp.WriteFloat(m_CareerScore);
        Fp.WriteString(m_Name);
        Fp.WriteInt(m_Equipment);
        Fp.WriteShort(m_AtTournament);
        Fp.WriteShort(m_NbContractSuceeded);
        Fp.WriteShort(m_NbContractFailed);
        Fp.WriteShort(m_NbWeekSinceLastRecruit);
        Fp.WriteShort(m_NbContratTotal);
        Fp.WriteShort(m_NbContractCancelled);
        Fp.WriteShort(m_NbContractDissolved);
        for (int i = 0; i < m_AllContract.Length; i++) {
            m_AllContract[i].Save(Fp);
        }
        // The count is written after all records, since every slot is saved whether used or not.
        Fp.WriteShort(m_NbAllContract);
        for (int j = 0; j < m_YearlyStat.Length; j++) {
            for (int k = 0; k < m_YearlyStat[j].Length; k++) {
                Fp.WriteInt(m_YearlyStat[j][k]);
            }
        }
        for (int l = 0; l < m_TrainingSchedule.Length; l++) {
            m_TrainingSchedule[l].Save(Fp);
        }
        for (int m = 0; m < m_Team.Length; m++) {
            m_Team[m].Save(Fp);
        }
        for (int n = 0; n < m_NbPlayer; n++) {
            m_Player[n].Save(Fp);
        }
        return 5;
    }

    /// <summary>
    /// Fills the arrays allocated by the constructor in place. The m_NbPlayer read first decides
    /// how many player records follow at the end.
    /// </summary>
    internal void Load(CTooFile Fp, int Version) {
        m_NbPlayer = Fp.ReadInt();
        m_Num = Fp.ReadInt();
        m_NbTeam = Fp.ReadInt();
        m_Trainer1st = Fp.ReadInt();
        m_CenterCountry = Fp.ReadInt();
        m_GoingTo = Fp.ReadInt();
        m_Cash = Fp.ReadInt();
        m_TrainerSkill = (ETrainerSkill)Fp.ReadByte();
        m_TrainerSkillLevel = Fp.ReadFloat();
        m_Charisma = Fp.ReadFloat();
        m_Business = Fp.ReadFloat();
        m_PotentialDetection = Fp.ReadFloat();
        m_PotentialDetectionValue = Fp.ReadFloat();
        m_Luck = Fp.ReadFloat();
        m_Reputation = Fp.ReadFloat();
        m_CareerScore = Fp.ReadFloat();
        m_Name = Fp.ReadString();
        m_Equipment = Fp.ReadInt();
        m_AtTournament = Fp.ReadShort();
        m_NbContractSuceeded = Fp.ReadShort();
        m_NbContractFailed = Fp.ReadShort();
        m_NbWeekSinceLastRecruit = Fp.ReadShort();
        m_NbContratTotal = Fp.ReadShort();
        m_NbContractCancelled = Fp.ReadShort();
        m_NbContractDissolved = Fp.ReadShort();
        for (int i = 0; i < m_AllContract.Length; i++) {
            m_AllContract[i].Load(Fp, Version);
        }
        m_NbAllContract = Fp.ReadShort();
        for (int j = 0; j < m_YearlyStat.Length; j++) {
            for (int k = 0; k < m_YearlyStat[j].Length; k++) {
                m_YearlyStat[j][k] = Fp.ReadInt();
            }
        }
        for (int l = 0; l < m_TrainingSchedule.Length; l++) {
            m_TrainingSchedule[l].Load(Fp, Version);
        }
        for (int m = 0; m < m_Team.Length; m++) {
            m_Team[m].Load(Fp, Version);
        }
        for (int n = 0; n < m_NbPlayer; n++) {
            m_Player[n].Load(Fp, Version);
        }
    }

    /// <summary>
    /// Resets the coach. Num -1 stops after the basic fields and the team slot reset.
    /// SkillAlreadySet keeps the name, country and skill values; StaticInit avoids CGame.m_Tour
    /// calls for the country and skill.
    /// </summary>
    internal void Init(int Num = -1, bool SkillAlreadySet = false, bool StaticInit = false) {
        m_NbPlayer = 0;
        m_NbTeam = 0;
        m_Num = Num;
        // Guards against a missing ini, as during static construction, with a start cash of 0.
        m_Cash = ((CToo.m_Ini == null) ? 0 : CToo.m_Ini.GetInt("Coach", "StartCash", 0, true));
        // Both the coach and his own team slot start away from any tournament.
        m_AtTournament = (m_Team[30].AtTournament = -1);
        m_GoingTo = -2;
        m_Trainer1st = 0;
        m_Reputation = ((CToo.m_Ini == null) ? 0f : CToo.m_Ini.GetFloat("Coach", "StartReputation"));
        m_CareerScore = 0f;
        if (!SkillAlreadySet) {
            m_Name = "Coach";
            m_CenterCountry = (StaticInit ? 0 : CGame.m_Tour.GetCountryNum("Fr"));
            // Static init uses a fixed skill; otherwise the skill is TemRandom(5) plus one.
            m_TrainerSkill = (StaticInit ? ETrainerSkill.e_TS_TopSpin : ((ETrainerSkill)CWorldTour.TemRandom(5) + 1));
            m_TrainerSkillLevel = 0.75f;
            m_Charisma = 0.5f;
            m_Business = 0.25f;
            m_PotentialDetection = 0.5f;
            m_Luck = 0.5f;
        }
        // Owns exactly one item: bit NG_Court, clamped to 0..13, with default 3. That gives 1 << 3
        // = 8, the same as the no-ini fallback.
        m_Equipment = ((CToo.m_Ini == null) ? 8 : (1 << Mathf.Clamp(CToo.m_Ini.GetInt("WT_Intern", "NG_Court", 3, true), 0, 13)));
        // Chained assignment sets all six contract and recruit counters to 0.
        m_NbContractDissolved = (m_NbContractCancelled = (m_NbContratTotal = (m_NbWeekSinceLastRecruit = (m_NbContractFailed = (m_NbContractSuceeded = 0)))));
        // Empties every trainer slot; slot 30 is filled again below when Num is not -1.
        for (int i = 0; i < 31; i++) {
            m_Team[i].Num = -1;
        }
        if (Num == -1) {
            return;
        }
        // Starts one past the minimum: with the default of 5 the counter starts at 6.
        m_NbWeekSinceLastRecruit = (short)(CToo.m_Ini.GetInt("Coach", "MinNbWeekRecruit", 5, true) + 1);
        // Trainer 80 is the coach's own trainer record: no minor skill, no secondary levels, no
        // wage, and plane and hotel set to 1.
        STrainer sTrainer = CGame.m_Tour.m_Trainer[80];
        sTrainer.MinorSkill = ETrainerSkill.e_TS_None;
        sTrainer.SkillLevel[1] = 0f;
        sTrainer.SkillLevel[2] = 0f;
        sTrainer.WeeklyWage = 0;
        sTrainer.Plane = 1;
        sTrainer.Hotel = 1;
        // Slot 30 holds the coach with trainer 80 and empty masks. PayTrainer returns at once for
        // Num 80, so the coach is never paid a wage.
        STeam sTeam = m_Team[30];
        sTeam.Num = 80;
        sTeam.TravelWith = (sTeam.PayFor = 0);
        sTeam.AtTournament = m_AtTournament;
        m_NbAllContract = 0;
        // Name and skill bonuses are applied only when the caller has not set the skills already.
        if (!SkillAlreadySet) {
            SetSkillBonuses();
        }
    }

    /// <summary>
    /// Copies the coach's name and major skill to trainer 80 and derives two values. Detection 0.5
    /// gives Floor(20 + 55.5) = 75. Skill level 0.75 gives (int)(9 + 3.5) = 12.
    /// </summary>
    internal void SetSkillBonuses() {
        STrainer sTrainer = CGame.m_Tour.m_Trainer[80];
        sTrainer.Name = CMenuSys.GetText("Coach", true);
        sTrainer.ShortName = CGame.m_Tour.SetShortName(sTrainer.Name);
        sTrainer.VeryShortName = CGame.m_Tour.SetShortName(sTrainer.Name, 8);
        m_PotentialDetectionValue = Mathf.Floor(m_PotentialDetection * 40f + 55.5f);
        sTrainer.SkillLevel[0] = (int)(m_TrainerSkillLevel * 12f + 3.5f);
        sTrainer.MajorSkill = m_TrainerSkill;
    }

    /// <summary>
    /// Valid only for equipment values 14 to 20, the 7 rows of m_EquipementBonus. Num picks column
    /// 0 or 1, and the percentage becomes a fraction: 25 gives 0.25.
    /// </summary>
    internal float GetBonus(ECoachCenterEquipement Equip, int Num = 0) {
        return m_EquipementBonus[(int)(Equip - 14)][Num] * 0.01f;
    }

    internal bool Have(ECoachCenterEquipement Equip) {
        return (m_Equipment & (1 << (int)Equip)) != 0;
    }

    /// <summary>
    /// Values of 9 and above are moved up by 501 (9 becomes 510); lower values pass through.
    /// GroundToCoachCourt reverses this, so 12 becomes 513 and then 12 again.
    /// </summary>
    internal static int CoachCourtToGround(int Num) {
        if (Num >= 9) {
            Num += 501;
        }
        return Num;
    }

    internal static ECoachCenterEquipement GroundToCoachCourt(int Num) {
        if (Num >= 510) {
            Num += -501;
        }
        return (ECoachCenterEquipement)Num;
    }

    /// <summary>
    /// Prefers the cement court, then the first owned court from clay to acrylic, converted with
    /// CoachCourtToGround. It returns cement even when none of these courts is owned.
    /// </summary>
    internal ECoachCenterEquipement GetDefaultTrainingSurface() {
        if (Have(ECoachCenterEquipement.e_CementCourt)) {
            return ECoachCenterEquipement.e_CementCourt;
        }
        for (ECoachCenterEquipement eCoachCenterEquipement = ECoachCenterEquipement.e_ClayCourt; eCoachCenterEquipement <= ECoachCenterEquipement.e_AcrylicCourt; eCoachCenterEquipement++) {
            if (Have(eCoachCenterEquipement)) {
                return (ECoachCenterEquipement)CoachCourtToGround((int)eCoachCenterEquipement);
            }
        }
        return ECoachCenterEquipement.e_CementCourt;
    }

    /// <summary>
    /// Appends a player to the next free slot; CAssert checks that a slot is free. The slot is
    /// cleared and filled from the player bank and tour state, then m_NbPlayer is incremented
    /// before the tournament placement and the career rebuild.
    /// </summary>
    internal void AddPlayer(int Num) {
        CAssert.Check(m_NbPlayer < m_Player.Length);
        SHumanExtra sHumanExtra = m_Player[m_NbPlayer];
        CPlayerBnk playerBnk = CGame.m_Tour.GetPlayerBnk(Num);
        sHumanExtra.Clear();
        sHumanExtra.TourNum = Num;
        sHumanExtra.InfoTe.Female = CGame.m_Tour.m_WTA;
        sHumanExtra.InfoTe.Soul = ESoul.e_AI;
        foreach (SHumanExtra.SPlanning planning in sHumanExtra.Planning) {
            planning.Tournament = -1;
        }
        foreach (SCareer[] careers in sHumanExtra.Career) {
            foreach (SCareer sCareer in careers) {
                sCareer.TournamentBnk = -1;
            }
        }
        // Sets up the bank entry before its Style and Skill values are read below.
        playerBnk.DynamicSetup(-1);
        sHumanExtra.MatchTactic = playerBnk.Style;
        sHumanExtra.StartedTour = (playerBnk.Junior ? ETour.e_Tour_Junior : ETour.e_Tour_Pro);
        sHumanExtra.PlaneClass = (byte)1;
        sHumanExtra.HotelStar = (byte)1;
        sHumanExtra.DoQualif = EDoQualies.e_Ask;
        sHumanExtra.InjuryNum = (sbyte)(sHumanExtra.Sponsor = (sbyte)(sHumanExtra.Objective = -1));
        sHumanExtra.InjuryGravity = EInjuryGravity.e_IG_Healthy;
        sHumanExtra.SponsorNbWeek = 0;
        sHumanExtra.DavisPartner = -1;
        sHumanExtra.EndOfWeekQualif = (sHumanExtra.EndOfWeekQualifDouble = -1);
        sHumanExtra.LastPlayWeek = (sHumanExtra.LastLeasureWeek = (sHumanExtra.LastWinWeek = (sHumanExtra.LastHolidayWeek = (short)CGame.m_Tour.m_Global.TotalWeekNum)));
        sHumanExtra.CurrentSchedule = -1;
        SPlayerTour playerTour = CGame.m_Tour.GetPlayerTour(Num);
        // A player at a tournament is placed in that country's zone and gets the tournament's
        // ground if no training surface is set. Otherwise the player goes to the coach center with
        // the default court.
        if (playerTour.TournamentBnk != -1) {
            playerTour.InCoachCenter = false;
            CWorldTour.STournamentBnk sTournamentBnk = CGame.m_Tour.m_TourBnk[playerTour.TournamentBnk];
            playerTour.CurrentLocation = CGame.m_Tour.m_Country[sTournamentBnk.Country].Zone;
            if (playerTour.TrainingSurface == -1) {
                playerTour.TrainingSurface = sTournamentBnk.Ground;
            }
        }
        else {
            playerTour.InCoachCenter = true;
            playerTour.CurrentLocation = -1;
            playerTour.TrainingSurface = (short)GetDefaultTrainingSurface();
            sHumanExtra.TrainingCourtAtCoachCenter = playerTour.TrainingSurface;
        }
        playerTour.Human = true;
        playerTour.CoachNum = m_Num;
        // The slot index stored here is how IsWithPlayer finds this SHumanExtra again.
        playerTour.HumanNum = (byte)m_NbPlayer;
        CGame.m_Tour.SetPlayingSurface(playerTour, CGame.m_Tour.GetBonusGround(playerTour.TrainingSurface, null, 2f));
        sHumanExtra.ReputationWhenRecruited = (sHumanExtra.LastWeekReputation = CGame.m_Tour.GetTotalReputation(playerTour));
        // Starting cash is reputation times 10 plus 5000, passed through BeautifulNumber.
        // Reputation 300 gives 8000 before rounding.
        sHumanExtra.Cash = CWorldTour.BeautifulNumber((int)(sHumanExtra.ReputationWhenRecruited * 10f) + 5000);
        sHumanExtra.PrevShortTermForm = playerBnk.Skill[24];
        sHumanExtra.PrevLongTermForm = playerBnk.Skill[25];
        // Both branches give 8, the same default Load uses for saves older than version 2.
        sHumanExtra.TournamentFilterLow = (playerBnk.IsJunior() ? 8 : 8);
        sHumanExtra.TournamentFilterHigh = 0;
        CArray.Clear<int>(sHumanExtra.Accounting);
        // Replays title slam streaks over the past 52 career entries for both types. Indices start
        // at last week and wrap modulo 52: at Week 10 they run 9..51, then 0..8. Empty and
        // wildcard entries are skipped; only categories with TypeRank 0 count, with a win
        // extending the streak and any loss ending it.
        if (CGame.m_Tour.m_Global.Week > 0) {
            int lastWeek = CGame.m_Tour.m_Global.Week - 1;
            for (int j = 0; j < 2; j++) {
                for (int k = 0; k < 52; k++) {
                    SCareer career = playerBnk.Career[j][(lastWeek + k) % 52];
                    if (career.TournamentBnk == -1 || career.Is(SCareer.EFlag.e_WildCard)) {
                        continue;
                    }
                    CWorldTour.STournamentBnk tournament = CGame.m_Tour.m_TourBnk[career.TournamentBnk];
                    CWorldTour.SCategory sCategory = CGame.m_Tour.m_Category[tournament.Category];
                    if (sCategory.TypeRank == 0) {
                        if (career.LostRound == 0) {
                            CGame.m_Tour.AddStreak(playerTour, EStreak.e_Streak_TitleSlam, sCategory.Tour, j);
                        }
                        else {
                            CGame.m_Tour.EndStreak(playerTour, EStreak.e_Streak_TitleSlam, sCategory.Tour, j);
                        }
                    }
                }
            }
        }
        for (int session = 0; session < 4; session++) {
            SHumanExtra.SJuniorTrainingSession sJuniorTrainingSession = sHumanExtra.TrainingSession[session];
            switch (session) {
                case 0:
                    sJuniorTrainingSession.Activity = EJuniorActivity.e_JA_Jogging;
                    break;
                case 1:
                    sJuniorTrainingSession.Activity = EJuniorActivity.e_JA_MindShaping;
                    break;
                case 2:
                    sJuniorTrainingSession.Activity = EJuniorActivity.e_JA_HitDrill_Serve;
                    break;
                default:
                    sJuniorTrainingSession.Activity = EJuniorActivity.e_JA_HitDrill_Rallies;
                    break;
            }
            sJuniorTrainingSession.SkillGoal = EJuniorSkillGoal.e_JSG_Balanced;
            sJuniorTrainingSession.TrainingGoal = EJuniorTrainingGoal.e_JTG_Balanced;
        }
        sHumanExtra.TopSpinGoal = playerBnk.Skill[18];
        // The slot counts as used from this point.
        m_NbPlayer++;
        CGame.m_Tour.SetAtTournament(playerTour, playerTour.TournamentBnk);
        // For each past year and type, the career is rebuilt first, and its review and year-end
        // data are then read from m_MenuReview and m_MenuCareer. Gains and titles accumulate from
        // the previous year: with 2 titles in year 0 and 1 in year 1, slot 3 of year 1 holds 3.
        for (int year = 0; year < CGame.m_Tour.m_Global.YearIndex; year++) {
            for (int type = 0; type < 2; type++) {
                CGame.m_Tour.RebuildPlayerCareer(Num, year, type);
                sHumanExtra.YearlyStat[year][type][2] = -1;
                sHumanExtra.YearlyStat[year][type][1] = ((year > 0) ? sHumanExtra.YearlyStat[year - 1][type][1] : 0);
                for (int l = 0; l < 2; l++) {
                    CWorldTour.SReview sReview = CGame.m_Tour.m_MenuReview[l][type];
                    SCareer yearEnd = CGame.m_Tour.m_MenuCareer[51];
                    // Entry 51 of m_MenuCareer gives the year-end position, stored in slot 0 for l
                    // 0 and slot 4 for l 1.
                    sHumanExtra.YearlyStat[year][type][(l == 0) ? 0 : 4] = yearEnd.Pos[l][0];
                    sHumanExtra.YearlyStat[year][type][1] += sReview.Gain;
                    int rankLimit = (int)CGame.m_Tour.GetMainTournamentTypeRankLimit((ETour)l);
                    int nbTitle = 0;
                    // Only the first rankLimit entries of NbTitle count as titles for this tour.
                    for (int m = 0; m < rankLimit; m++) {
                        nbTitle += sReview.NbTitle[m];
                    }
                    int statIndex = ((l == 0) ? 3 : 5);
                    sHumanExtra.YearlyStat[year][type][statIndex] = nbTitle;
                    if (year > 0) {
                        sHumanExtra.YearlyStat[year][type][statIndex] += sHumanExtra.YearlyStat[year - 1][type][statIndex];
                    }
                }
            }
        }
    }

    /// <summary>
    /// True only when the player is human, belongs to this coach and shares the coach's tournament
    /// value. A player and coach both at -1 also count as together.
    /// </summary>
    internal bool IsWithPlayer(int TourNum) {
        SPlayerTour playerTour = CGame.m_Tour.GetPlayerTour(TourNum);
        if (!playerTour.Human || playerTour.CoachNum != m_Num) {
            return false;
        }
        return m_Player[playerTour.HumanNum].AtTournament == m_AtTournament;
    }

    /// <summary>
    /// Linear search returning the first slot with that trainer number, or -1.
    /// </summary>
    internal int GetTrainerIndex(int Num) {
        for (int i = 0; i < m_Team.Length; i++) {
            if (m_Team[i].Num == Num) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Charges one trainer's weekly wage to the players in PayFor. Broke players are removed from
    /// the masks first. If no payer is left the wage is split among all players and the trainer
    /// quits, unless Fire is set.
    /// </summary>
    internal void PayTrainer(int Index, bool Fire = false) {
        bool quit = false;
        STeam sTeam = m_Team[Index];
        // Empty slots and the coach's own slot 30 (trainer 80) pay nothing.
        if (sTeam.Num < 0 || sTeam.Num == 80) {
            return;
        }
        int nbPayer = 0;
        int brokeTraveller = -1;
        int playerAtTournament = -1;
        int i = 0;
        // Removes every payer with no cash from both masks, and remembers the last such payer who
        // travelled with a trainer at a tournament. It also notes any player at the same
        // tournament value as the trainer.
        for (; i < m_NbPlayer; i++) {
            if ((sTeam.PayFor & (1 << i)) != 0) {
                if (m_Player[i].Cash <= 0) {
                    if (sTeam.AtTournament != -1 && (sTeam.TravelWith & (1 << i)) != 0) {
                        brokeTraveller = i;
                    }
                    sTeam.PayFor &= (short)(~(1 << i));
                    sTeam.TravelWith &= (short)(~(1 << i));
                }
                else {
                    nbPayer++;
                }
            }
            if (sTeam.AtTournament == m_Player[i].AtTournament) {
                playerAtTournament = i;
            }
        }
        // A trainer at a tournament with none of the coach's players there is sent back to -1.
        if (sTeam.AtTournament != -1 && playerAtTournament == -1) {
            sTeam.AtTournament = -1;
        }
        // With no payer left, every player pays an equal share, and quit marks the trainer as
        // leaving.
        if (nbPayer == 0) {
            nbPayer = m_NbPlayer;
            quit = true;
        }
        else if (brokeTraveller != -1) {
            CAssert.Check(sTeam.TravelWith == 0);
            sTeam.PayFor |= (short)(1 << brokeTraveller);
            sTeam.TravelWith |= (short)(1 << brokeTraveller);
            nbPayer++;
        }
        // Ceiling division: a wage of 1000 over 3 payers gives (1000 + 2) / 3 = 334 each, 1002 in
        // total.
        int share = (CGame.m_Tour.m_Trainer[sTeam.Num].WeeklyWage + nbPayer - 1) / nbPayer;
        int j = 0;
        for (; j < m_NbPlayer; j++) {
            if ((sTeam.PayFor & (1 << j)) != 0 || quit) {
                CGame.m_Tour.Pay(m_Player[j], EMoney.e_MA_Team, share);
            }
        }
        // A quitting trainer triggers the quit menu with the first player's number, frees the slot
        // and lowers m_NbTeam. When Fire is true the slot is left as it is here.
        if (quit && !Fire) {
            CGame.m_Tour.WaitForMenu(CWorldTour.EMenu.e_Menu_TrainerQuit, -1, -1, m_Player[0].TourNum, sTeam.Num, 0f, false);
            sTeam.Num = -1;
            m_NbTeam--;
        }
    }

    /// <summary>
    /// Runs PayTrainer over all 31 slots; empty slots and the coach's own slot return at once.
    /// </summary>
    internal void PayTeam() {
        for (int i = 0; i < m_Team.Length; i++) {
            PayTrainer(i);
        }
    }
}
