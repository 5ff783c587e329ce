/*
 * Holds the nested data types of the world tour: comparers that order players and teams for
 * ranking sorts, tournament bank and category definitions, and the per-week draw, match, rank,
 * review and competition records. Both comparers read the shared CGame.m_Tour instance and the
 * static selector g_SortTour, and the player comparer also reads g_SortC and g_SortR, so these
 * must be set before a sort runs. Each record with Save/Load writes and reads its fields in one
 * fixed order. STournamentWeek and SCompetition return a number from Save, and their Load reads
 * later fields only when Version is high enough. SMatch and SMasterResult also have a compact
 * SaveToDb/LoadFromDb form whose byte count GetSize gives.
 */
using UnityEngine;

using System;
using System.Diagnostics;
using System.Collections;

// Changer save si on ajoute un membre  SWorldTour
internal partial class CWorldTour {
    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // Rank comparer
    //
    public class CRankComparer : IComparer {
        public CRankComparer() { }
        /// <summary>
        /// Orders player numbers for a ranking sort; a negative result puts pi first. The keys, in
        /// turn: more TotalPoint first; then fewer PointBestOther first; for the race ranking, the
        /// Pos of rank slot 0 with the greater Pos first; for two ATP juniors, the rank slot 1
        /// TotalPoint with the lower total first; then tournaments played; and last, the higher
        /// player number first. Distinct players therefore never compare equal, and the result does
        /// not depend on the sort's input order.
        /// </summary>
        public int Compare(object pi, object pj) {
            int PlayerNumI = (int)pi;
            int PlayerNumJ = (int)pj;
            CWorldTour Tour = CGame.m_Tour;
            // The uint cast lets one check reject both negative numbers and numbers at or past
            // m_NbPlayerTotal.
            CAssert.Check((uint)PlayerNumI < Tour.m_NbPlayerTotal);
            CAssert.Check((uint)PlayerNumJ < Tour.m_NbPlayerTotal);

            SPlayerTour PlayerTourI = Tour.GetPlayerTour(PlayerNumI);
            // g_SortC picks the competition, g_SortTour the tour and g_SortR the ranking kind;
            // being static, they apply to every comparison of the current sort.
            SRank RankI = PlayerTourI.Compet[g_SortC].Rank[(int)g_SortTour][(int)g_SortR];
            SPlayerTour PlayerTourJ = Tour.GetPlayerTour(PlayerNumJ);
            SRank RankJ = PlayerTourJ.Compet[g_SortC].Rank[(int)g_SortTour][(int)g_SortR];

            int i = RankJ.TotalPoint - RankI.TotalPoint;
            if (i != 0)
                return i;
            i = RankI.PointBestOther - RankJ.PointBestOther;
            // Race ranking only: compares the Pos of rank slot 0 as J minus I, so a player with a
            // larger Pos there comes first.
            if (i == 0 && g_SortR == (int)ERank.e_Race)
                i = PlayerTourJ.Compet[g_SortC].Rank[(int)g_SortTour][0].Pos - PlayerTourI.Compet[g_SortC].Rank[(int)g_SortTour][0].Pos;
            // Applies only when both players are juniors in the ATP tour: their rank slot 1 totals
            // decide, and the lower total sorts first.
            if (i == 0 && (int)g_SortTour == (int)ETour.e_Tour_Atp && Tour.GetPlayerBnk(PlayerTourI.TourNum).Junior && Tour.GetPlayerBnk(PlayerTourJ.TourNum).Junior)
                i = PlayerTourI.Compet[g_SortC].Rank[1][(int)g_SortR].TotalPoint - PlayerTourJ.Compet[g_SortC].Rank[1][(int)g_SortR].TotalPoint;
            if (i == 0) {
                i = RankJ.NbPlayedTournament - RankI.NbPlayedTournament;
                if (RankI.TotalPoint == 0)
                    i = -i;
            }
            // Last resort; it gives a total order.
            if (i == 0)
                i = PlayerNumJ - PlayerNumI;
            return i;
        }
    } // CRankComparer

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // Team rank comparer
    //
    public class CTeamRankComparer : IComparer {
        public CTeamRankComparer() { }

        /// <summary>
        /// Same scheme as the player comparer over the m_TeamRace row of g_SortTour: more
        /// TotalPoint first, then fewer PointBestOther, then more tournaments played, then the
        /// higher team index. There is no race, junior or zero-point special case.
        /// </summary>
        public int Compare(object pi, object pj) {
            int TeamI = (int)pi;
            int TeamJ = (int)pj;
            CWorldTour Tour = CGame.m_Tour;

            SRaceTeam RankI = Tour.m_TeamRace[(int)g_SortTour][TeamI];
            SRaceTeam RankJ = Tour.m_TeamRace[(int)g_SortTour][TeamJ];

            int i = RankJ.TotalPoint - RankI.TotalPoint;
            if (i == 0) {
                i = RankI.PointBestOther - RankJ.PointBestOther;
                if (i == 0) {
                    i = RankJ.NbPlayedTournament - RankI.NbPlayedTournament;
                    if (i == 0)
                        i = TeamJ - TeamI;
                }
            }
            return i;
        }
    } // CTeamRankComparer





    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // SavCheck
    //
    internal class CSavCheck {
        /// <summary>
        /// One value per year starting at FirstYear, filled by CalculateCRC; null until then.
        /// </summary>
        internal ulong[] m_TrnCrc;
        internal int NbTournament, NbPlayerBnk, FirstYear;

        /// <summary>
        /// Sizes the array to m_MaxYear + m_LastYear[m] - FirstYear, with m the tour index from
        /// CToo.Index(Wta). It then stores CalculateDbOffset for each single year. For example,
        /// FirstYear 3, m_LastYear[m] 5 and m_MaxYear 10 give 12 entries, covering years 3 to 14.
        /// </summary>
        internal void CalculateCRC(bool Wta) {
            int m = CToo.Index(Wta);
            CWorldTour Tour = CGame.m_Tour;
            m_TrnCrc = new ulong[m_MaxYear + Tour.m_LastYear[m] - FirstYear];
            for (int i = 0; i < m_TrnCrc.Length; i++)
                m_TrnCrc[i] = Tour.CalculateDbOffset(FirstYear + i, FirstYear + i, false, m);
        }

        /// <summary>
        /// Computes the values on first use, then logs them as C# object-initializer text for
        /// CSavCheck, with the values in hexadecimal and NbTournament, NbPlayerBnk and FirstYear
        /// appended.
        /// </summary>
        internal void ExportInfo(bool Wta) {
            string Str = string.Empty;
            if (m_TrnCrc == null)
                CalculateCRC(Wta);
            for (int i = 0; i < m_TrnCrc.Length; i++) {
                // A newline and tab come before entries 0, 8, 16 and so on, giving eight values
                // per line; ten values print as a line of eight and a line of two.
                if ((i % 8) == 0)
                    Str += "\n\t";
                Str += string.Format("0x{0:X}, ", m_TrnCrc[i]);
            }
            UnityEngine.Debug.LogFormat("= new CSavCheck\n{{\nm_TrnCrc = new ulong[]\n{{{0}\n}},\n\nNbTournament = {1},\nNbPlayerBnk = {2},\nFirstYear = {3},\n}};",
                Str, NbTournament, NbPlayerBnk, FirstYear);
        }
    } // CSavCheck

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // STournamentDbHeader
    //
    // Changer [version synchro] si on ajoute un membre ou change l'ordre
    internal class STournamentDbHeader {
        /// <summary>
        /// Per-year offsets with m_MaxYear slots; the constructor allocates them, so a new header
        /// never has a null array.
        /// </summary>
        internal int[] Offset;
        internal uint SizePerYear;

        internal sbyte NbRound;
        internal byte NbPlayer, NbMatch, NbSubDraw, NbWinner;
        internal short TrnDbSize, SizeMatch, SizeFinal;
        internal short OffsetLastDirectAcceptance, OffsetPlayer, OffsetSeed, OffsetPartner, OffsetGround;
        internal short OffsetPlayerMaster, OffsetMasterResult;
        internal short OffsetMatchDb, OffsetWinner;

        internal byte[] NbSet = new byte[2];
        internal byte[] RoundToMatch = new byte[8];

        public STournamentDbHeader() {
            Offset = new int[m_MaxYear];
        }
    } // STournamentDbHeader

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // STournamentBnk
    //
    internal class STournamentBnk : CChainElement {
        internal string Name, Cup, StadiumName, CustomBackground, CustomHud, ChairUmpireName, LineJudgeChairName;
        internal byte Category;
        internal short Country, CountryPlayer, BestPlayer;
        internal sbyte Week;
        internal char GainType;
        internal sbyte DavisRound;
        internal sbyte ZonePlayer;
        internal sbyte MaxPlayerPerCountry;
        internal sbyte YearModulo;
        internal int VictoryCup;
        internal int IniIndex;
        internal int TopTopRanking;
        internal int Num;
        internal float SurfaceSpeed;
        internal float TopPresence;
        internal float TopTopPresence;
        internal float CustomBackgroundAspectRatio;
        internal short Stadium;
        internal short Ground;
        internal short YearModuloAdd;

        internal byte[] NbWeek = new byte[2];
        internal short[] Draw = new short[2], DirectDraw = new short[2], QualifDraw = new short[2];
        internal sbyte[] NbRound = new sbyte[2];
        /// <summary>
        /// Gain has nine entries; entry 8 is the one GetTotalUsdGain converts.
        /// </summary>
        internal int[] Gain = new int[9], GainQualif = new int[8];
        internal ETieInLastSet[][] LastSetTieBreak = CArray.New<ETieInLastSet>(2, 2);
        internal short[][] TrnOfweek = CArray.New<short>(2, 2);
        internal bool[] AvailableQualif = new bool[2];
        internal bool WhiteOutfit, Indoor;

        // Dbase stuffs
        internal STournamentDbHeader[][] DbHeader = CArrayTe.NewSTournamentDbHeader(2, 2);

        // Year Period
        internal short[] pYearPeriod;

        internal string Family, PrizeDetail;
        internal SMasterResult[][] MasterResult;

        public override string ToString() {
            return Name ?? "--unknown--";
        }

        /// <summary>
        /// Converts Gain[8] by GainType: '€' scales it by 1.2 and '£' by 1.5, rounded to the
        /// nearest int; any other character returns it unchanged. For example, 1000 with '€' gives
        /// 1200.
        /// </summary>
        internal int GetTotalUsdGain() {
            switch (GainType) {
                case '€': return Mathf.RoundToInt(Gain[8] * 1.2f);
                case '£': return Mathf.RoundToInt(Gain[8] * 1.5f);
                default: return Gain[8];
            }
        }

        internal int GetZonePlayer() {
            // A ZonePlayer of -1 defers to the category's value. A -2, whether the tournament's
            // own or inherited from the category, then resolves to the zone of the tournament's
            // country.
            int Zone = ((ZonePlayer == -1) ? CGame.m_Tour.m_Category[Category].ZonePlayer : ZonePlayer);
            if (Zone == -2)
                Zone = CGame.m_Tour.m_Country[Country].Zone;
            return Zone;
        }

        internal int GetBestPlayer() {
            // A BestPlayer of -1 defers to the category's value.
            return ((BestPlayer == -1) ? CGame.m_Tour.m_Category[Category].BestPlayer : BestPlayer);
        }
        internal string GetCup() {
            // A null Cup falls back to the category's cup.
            return (Cup ?? CGame.m_Tour.m_Category[Category].Cup);
        }

        /// <summary>
        /// Resolution order: the tournament's own nonzero Stadium, then the category's indoor or
        /// outdoor stadium as chosen by Indoor, then GroundNum if the category value is also 0.
        /// </summary>
        internal int GetStadium(int GroundNum = 0) {
            if (Stadium != 0)
                return Stadium;
            int s = (Indoor ? CGame.m_Tour.m_Category[Category].StadiumIndoor : CGame.m_Tour.m_Category[Category].Stadium);
            return s == 0 ? GroundNum : s;
        }

        /// <summary>
        /// A tournament must pass both the YearModulo rule and, when present, the pYearPeriod list.
        /// </summary>
        internal bool IsActive(int RealYear) {
            if (YearModulo != 0) {
                // For example, YearModulo 4 with YearModuloAdd 1: RealYear 7 gives 8 % 4 = 0 and
                // stays active, while RealYear 8 gives 9 % 4 = 1 and is skipped. A negative value
                // inverts the rule: YearModulo -3 drops the years where RealYear + YearModuloAdd
                // is a multiple of 3.
                if (YearModulo > 0) {
                    // Only appear every YearModulo years
                    if ((RealYear + YearModuloAdd) % YearModulo != 0)
                        return false;
                } else {
                    // Not appear every -YearModulo years
                    if ((RealYear + YearModuloAdd) % -YearModulo == 0)
                        return false;
                }
            }

            // With no period list, the modulo rule alone decides.
            if (pYearPeriod == null)
                return true;
            // pYearPeriod holds start/end pairs, and the first pair whose start is at or before
            // RealYear decides alone; later pairs are not tried. For example, with {5,10, 1,3},
            // year 2 skips the first pair and passes 2 <= 3. Year 4 reaches the second pair and
            // fails 4 <= 3. Year 12 fails 12 <= 10 on the first pair. A year before every start
            // returns false.
            for (int i = 0, nb = pYearPeriod.Length, year; i < nb; i += 2) {
                year = pYearPeriod[i];
                if (RealYear >= year) {
                    year = pYearPeriod[i + 1];
                    return RealYear <= year;
                }
            }
            return false;
        }

        internal EStreak GetSurfaceType() {
            // Passes 0 as GroundNum, so if no stadium is set on the tournament or its category,
            // the stadium used is 0.
            return CGame.m_Tour.GetSurfaceType(Ground, GetStadium(0));
        }

        /// <summary>
        /// Writes the custom court background path and its aspect ratio into the WT_Intern section
        /// of CToo.m_Ini. Without a background, only the path key is set, to -1, and the ratio key
        /// keeps whatever it held.
        /// </summary>
        internal void ExportCustomBackground() {
            if (CustomBackground != null) {
                CToo.m_Ini.SetValue("WT_Intern", "CustomCourtBg", "Menu/CustomCourtBackground/" + CustomBackground);
                CToo.m_Ini.SetValue("WT_Intern", "CustomCourtBgAspectRatio", (double)CustomBackgroundAspectRatio);
            } else
                CToo.m_Ini.SetValue("WT_Intern", "CustomCourtBg", -1d);
        }
    } // STournamentBnk

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // SCategory
    //
    // Changer [version synchro] si on ajoute un membre ou change l'ordre
    internal class SCategory : CChainElement {
        internal string Type, Cup;
        internal ushort MaxDraw, BestPlayer;
        internal ECatType TypeNum;
        internal ETypeRank TypeRank;
        internal sbyte Group;
        internal sbyte NbSetRound, NbSetFinal;
        internal sbyte SetType;
        internal sbyte NbDoubleSet, NbDoubleSetFinal;
        internal sbyte NbWildcard;
        internal bool HumanCanAlwaysPlayQualif, ForcedRank, PureJunior;
        internal sbyte StressFinal, StressDelta;
        internal sbyte ZonePlayer;
        internal int TotalPrize, TopTopRanking;
        internal float TopPresence, TopTopPresence, TitleReputationCoeff;
        internal ETour Tour;
        internal short Stadium, StadiumIndoor;
        internal uint Color;

        internal short[][][][] Point = CArray.New<short>(2, 2, 2, 9);
        internal short[] NbSeed = new short[2];
        internal SQualif[] Qualif = CArray.New<SQualif>(2);

        internal ETieInLastSet[][] TieInLastSet = CArray.New<ETieInLastSet>(2, 2);
        internal sbyte[] Taxes = new sbyte[2];
        internal long[,,] PlayDayMask = new long[2, 2, 2];

        // HUD
        internal CCodeText pName;
        internal string CustomHud;

        public override string ToString() {
            return Type ?? "--unknown--";
        }

        internal SCareer.EFlag GetForcedFlag() {
            // Junior-tour categories get the junior variant of the forced career flag; every other
            // tour gets the plain forced flag.
            return (Tour == ETour.e_Tour_Junior) ? SCareer.EFlag.e_JuniorForced : SCareer.EFlag.e_Forced;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // SQualif
        //
        internal class SQualif {
            internal short Draw;
            internal sbyte NbSeed, NbRound;
        } // SQualif
    } // SCategory

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // SMasterResult
    //
    internal class SMasterResult {
        internal sbyte MatchWon;
        internal sbyte MatchLost;
        internal short PointDifference;
        internal short SetLost;

        /// <summary>
        /// Writes the same fields in the same order as SaveToDb and Load. The return value is
        /// always 0, and Load ignores Version, so this layout has no versioned fields.
        /// </summary>
        internal int Save(CTooFile Fp) {
            Fp.WriteSByte(MatchWon);
            Fp.WriteSByte(MatchLost);
            Fp.WriteShort(PointDifference);
            Fp.WriteShort(SetLost);
            return 0;
        }

        internal void Load(CTooFile Fp, int Version) {
            MatchWon = Fp.ReadSByte();
            MatchLost = Fp.ReadSByte();
            PointDifference = Fp.ReadShort();
            SetLost = Fp.ReadShort();
        }
        /// <summary>
        /// Equals what SaveToDb writes: two sbytes and two shorts.
        /// </summary>
        internal static int GetSize() {
            return 6;
        }
        internal void SaveToDb(CByteBuffer Buf) {
            Buf.SetSByte(MatchWon);
            Buf.SetSByte(MatchLost);
            Buf.SetShort(PointDifference);
            Buf.SetShort(SetLost);
        }

        internal void LoadFromDb(CByteBuffer Buf) {
            MatchWon = Buf.GetSByte();
            MatchLost = Buf.GetSByte();
            PointDifference = Buf.GetShort();
            SetLost = Buf.GetShort();
        }

        internal void CopyFrom(SMasterResult Other) {
            MatchWon = Other.MatchWon;
            MatchLost = Other.MatchLost;
            PointDifference = Other.PointDifference;
            SetLost = Other.SetLost;
        }

        internal void Clear() {
            SetLost = PointDifference = MatchWon = MatchLost = 0;
        }
    } // SMasterResult

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // SMatch
    //
    internal partial class SMatch {
        [Flags]
        internal enum EFlag : byte {
            e_Host = 1 << 0,
            e_Retired = 1 << 1,
            e_Wo = 1 << 2
        }

        /// <summary>
        /// Winner and PlayedSet use -1 for unset, as Clear sets them. Score holds five sets of
        /// three sbytes each.
        /// </summary>
        internal EFlag Flag;
        internal sbyte Round, Winner, PlayedSet;
        internal short[] Player = new short[2];
        internal sbyte[][] Score = CArray.New<sbyte>(5, 3);

        internal bool Is(EFlag MyFlag) {
            return ((Flag & MyFlag) != 0);
        }
        internal void Set(EFlag MyFlag) {
            Flag |= MyFlag;
        }
        internal void Clear(EFlag MyFlag) {
            Flag &= ~MyFlag;
        }

        // Access shortcut
        internal bool Host { get { return Is(EFlag.e_Host); } set { if (value) Set(EFlag.e_Host); else Clear(EFlag.e_Host); } }
        internal bool Retired { get { return Is(EFlag.e_Retired); } set { if (value) Set(EFlag.e_Retired); else Clear(EFlag.e_Retired); } }
        internal bool Wo { get { return Is(EFlag.e_Wo); } set { if (value) Set(EFlag.e_Wo); else Clear(EFlag.e_Wo); } }

        /// <summary>
        /// Writes the flag byte, two player shorts, three sbytes and all fifteen score bytes; Load
        /// reads them back in the same order.
        /// </summary>
        internal int Save(CTooFile Fp) {
            Fp.WriteByte((byte)Flag);
            for (int i = 0; i < Player.Length; i++) Fp.WriteShort(Player[i]);

            Fp.WriteSByte(Round);
            Fp.WriteSByte(Winner);
            Fp.WriteSByte(PlayedSet);
            for (int i = 0; i < Score.Length; i++)
                for (int j = 0; j < Score[i].Length; j++)
                    Fp.WriteSByte(Score[i][j]);
            return 0;
        }

        internal void Load(CTooFile Fp, int Version) {
            Flag = (EFlag)Fp.ReadByte();
            for (int i = 0; i < Player.Length; i++) Player[i] = Fp.ReadShort();
            Round = Fp.ReadSByte();
            Winner = Fp.ReadSByte();
            PlayedSet = Fp.ReadSByte();
            for (int i = 0; i < Score.Length; i++)
                for (int j = 0; j < Score[i].Length; j++)
                    Score[i][j] = Fp.ReadSByte();
        }

        /// <summary>
        /// Size of the database form with all five sets: one packed byte plus 5 x 3 score bytes,
        /// which is 16.
        /// </summary>
        internal static int GetSize() {
            return 16;
        }

        /// <summary>
        /// Packs Flag into bits 0-2, Winner into bits 3-4 and PlayedSet into bits 5-7 of one byte,
        /// then writes only the first NbSet sets. For example, Retired (2), Winner 1 and PlayedSet
        /// 3 give 2 | 8 | 96 = 106.
        /// </summary>
        internal void SaveToDb(CByteBuffer Buf, int NbSet) {
            CAssert.Check(Winner != -1);
            int Out = ((int)Flag & 7) | ((Winner & 3) << 3) | (PlayedSet << 5);
            Buf.SetByte((byte)Out);
            for (int i = 0; i < NbSet; i++)
                for (int j = 0; j < 3; j++)
                    Buf.SetSByte(Score[i][j]);
        }

        /// <summary>
        /// Reverses SaveToDb. For 106 it yields flag 2; Winner comes from (sbyte)(106 &lt;&lt; 3) =
        /// 80, shifted right by 6 to give 1; PlayedSet is 106 &gt;&gt; 5 = 3. The shifts are
        /// arithmetic, so the top bit of each field is sign-extended.
        /// </summary>
        internal void LoadFromDb(CByteBuffer Buf, int NbSet) {
            sbyte Value = Buf.GetSByte();
            Flag = (EFlag)(Value & 7);
            Winner = (sbyte)((sbyte)(Value << 3) >> 6);
            PlayedSet = (sbyte)(Value >> 5);
            // Sets beyond NbSet are left at -1 by this fill.
            CArray.Fill2d<sbyte>(Score, -1);
            for (int i = 0; i < NbSet; i++)
                for (int j = 0; j < 3; j++)
                    Score[i][j] = Buf.GetSByte();
        }

        internal void CopyFrom(SMatch Other) {
            Flag = Other.Flag;
            CArray.CopyFrom(Player, Other.Player);
            Round = Other.Round;
            Winner = Other.Winner;
            PlayedSet = Other.PlayedSet;
            for (int i = 0; i < Score.Length; i++)
                CArray.CopyFrom(Score[i], Other.Score[i]);
        }

        /// <summary>
        /// Resets the players, flags, Winner and PlayedSet to their unset values and sets
        /// Score[4][2] to -1. Round and the other score entries are not touched.
        /// </summary>
        internal void Clear() {
            CArray.Fill<short>(Player, -1, -1);
            Flag = 0;
            Winner = -1;
            PlayedSet = -1;
            Score[4][2] = -1;
        }
    } // SMatch

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // STournamentWeek
    //
    // Changer [version synchro] si on ajoute un membre ou change l'ordre
    // Changer TestCrc() si on touche au SMatch
    internal class STournamentWeek {
        internal sbyte NbSeededPlayer;
        internal sbyte NbRound, Round, RoundFilling;
        internal sbyte PrevWeek;
        internal short NbMatch;
        internal short BnkNum, LastDirectAcceptance, Draw;
        internal SMasterResult[] MasterResult;
        internal sbyte Year;
        internal EFlag Flag;

        /// <summary>
        /// 130 match slots. Draw position n lives in Match[n / 2], slot n &amp; 1, so 128 draw
        /// positions fill the first 64 matches.
        /// </summary>
        internal SMatch[] Match = CArrayTe.NewSMatch(130);
        internal short[] RoundToMatch = new short[8], Partner = new short[128], Ground = new short[64], Stadium = new short[64];
        internal sbyte[] Seed = new sbyte[128];
        internal short[][] Rank = CArray.New<short>(128, 2);

        [Flags]
        internal enum EFlag : byte {
            e_Qualif = 1 << 0,
            e_Competition = 1 << 1
        }

        internal bool Is(EFlag MyFlag) {
            return ((Flag & MyFlag) != 0);
        }
        internal void Set(EFlag MyFlag) {
            Flag |= MyFlag;
        }
        internal void Clear(EFlag MyFlag) {
            Flag &= ~MyFlag;
        }

        // Access shortcut
        internal bool Qualif { get { return Is(EFlag.e_Qualif); } set { if (value) Set(EFlag.e_Qualif); else Clear(EFlag.e_Qualif); } }
        /// <summary>
        /// Reads as 0 or 1; setting any nonzero value sets the flag.
        /// </summary>
        internal int Competition { get { return Is(EFlag.e_Competition) ? 1 : 0; } set { if (value != 0) Set(EFlag.e_Competition); else Clear(EFlag.e_Competition); } }


        /// <summary>
        /// Field order here must match Load exactly. Ground is written twice, once after Partner
        /// and once at the end. The returned 3 is the highest Version that Load checks for.
        /// </summary>
        internal int Save(CTooFile Fp) {
            for (int i = 0; i < Match.Length; i++) Match[i].Save(Fp);
            for (int i = 0; i < RoundToMatch.Length; i++) Fp.WriteShort(RoundToMatch[i]);
            for (int i = 0; i < Partner.Length; i++) Fp.WriteShort(Partner[i]);
            for (int i = 0; i < Ground.Length; i++) Fp.WriteShort(Ground[i]);
            for (int i = 0; i < Seed.Length; i++) Fp.WriteSByte(Seed[i]);
            Fp.WriteSByte(NbSeededPlayer);
            Fp.WriteSByte(NbRound);
            Fp.WriteSByte(Round);
            Fp.WriteSByte(RoundFilling);
            Fp.WriteSByte(PrevWeek);
            Fp.WriteShort(NbMatch);
            Fp.WriteShort(BnkNum);
            Fp.WriteShort(LastDirectAcceptance);
            Fp.WriteShort(Draw);
            for (int i = 0; i < Rank.Length; i++)
                for (int j = 0; j < Rank[i].Length; j++)
                    Fp.WriteShort(Rank[i][j]);
            Fp.WriteSByte(Year);
            Fp.WriteByte((byte)Flag);
            for (int i = 0; i < Stadium.Length; i++) Fp.WriteShort(Stadium[i]);
            for (int i = 0; i < Ground.Length; i++) Fp.WriteShort(Ground[i]);
            return 3;
        }

        internal void Load(CTooFile Fp, int Version) {
            for (int i = 0; i < Match.Length; i++) Match[i].Load(Fp, Version);
            for (int i = 0; i < RoundToMatch.Length; i++) RoundToMatch[i] = Fp.ReadShort();
            for (int i = 0; i < Partner.Length; i++) Partner[i] = Fp.ReadShort();
            for (int i = 0; i < Ground.Length; i++) Ground[i] = Fp.ReadShort();
            for (int i = 0; i < Seed.Length; i++) Seed[i] = Fp.ReadSByte();
            NbSeededPlayer = Fp.ReadSByte();
            NbRound = Fp.ReadSByte();
            Round = Fp.ReadSByte();
            RoundFilling = Fp.ReadSByte();
            PrevWeek = Fp.ReadSByte();
            NbMatch = Fp.ReadShort();
            BnkNum = Fp.ReadShort();
            LastDirectAcceptance = Fp.ReadShort();
            Draw = Fp.ReadShort();
            for (int i = 0; i < Rank.Length; i++)
                for (int j = 0; j < Rank[i].Length; j++)
                    Rank[i][j] = Fp.ReadShort();

            // Older files stop early: version 0 lacks Year and Flag, version 1 also lacks Stadium,
            // and version 2 lacks the second Ground block, so those fields keep their previous
            // values. For version 3, the second Ground copy overwrites the one read above.
            if (Version >= 1) {
                Year = Fp.ReadSByte();
                Flag = (EFlag)Fp.ReadByte();
                if (Version >= 2) {
                    for (int i = 0; i < Stadium.Length; i++) Stadium[i] = Fp.ReadShort();
                    if (Version >= 3)
                        for (int i = 0; i < Ground.Length; i++) Ground[i] = Fp.ReadShort();
                }
            }
        }

        /// <summary>
        /// Draw position 5 maps to Match[2], slot 1, and position 4 to Match[2], slot 0.
        /// </summary>
        internal void PutPlayer(int NumInDraw, int NumInTour) {
            Match[NumInDraw / 2].Player[NumInDraw & 1] = (short)NumInTour;
        }

        internal int GetPlayer(int NumInDraw) {
            return Match[NumInDraw / 2].Player[NumInDraw & 1];
        }

        // Find the partner of the player
        internal int GetPartner(int PlayerNum) {
            // Scans draw positions 0 to RoundToMatch[1] * 2 - 1 and returns the Partner entry at
            // the position where PlayerNum sits, or -1 if the player is not among them. For
            // example, RoundToMatch[1] = 16 scans 32 positions.
            for (int i = 0, nb = RoundToMatch[1] * 2; i < nb; i++)
                if (Match[i / 2].Player[i & 1] == PlayerNum)
                    return Partner[i];
            return -1;
        }

        internal SCategory GetCategory() {
            // Looks up the bank entry by BnkNum, so BnkNum must not be the -1 that Clear leaves.
            return CGame.m_Tour.m_Category[CGame.m_Tour.m_TourBnk[BnkNum].Category];
        }
        /// <summary>
        /// Marks the week unused by setting BnkNum and PrevWeek to -1, clears every match and
        /// unseeds all 128 positions. The other arrays and counters keep their values.
        /// </summary>
        internal void Clear() {
            BnkNum = -1;
            PrevWeek = -1;
            for (int l = Match.Length, i = 0; i < l; i++) Match[i].Clear();
            CArray.Fill<sbyte>(Seed, -1);
        }

        internal EStreak GetSurfaceTypeForSubDraw(int SubDraw) {
            // SubDraw indexes both 64-entry arrays, Ground and Stadium.
            return CGame.m_Tour.GetSurfaceType(Ground[SubDraw], Stadium[SubDraw]);
        }
    } // STournamentWeek

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // SRank
    //
    internal partial class SRank {
        internal byte NbPlayedTournament;
        internal short Pos, DeltaPos, Index;
        /// <summary>
        /// TotalPoint and PointBestOther are unsigned 16-bit, so they range from 0 to 65535; the
        /// comparers subtract them as ints.
        /// </summary>
        internal ushort TotalPoint, PointBestOther;

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // I/O
        //
        internal int Save(CTooFile Fp) {
            // Fixed field order shared with Load, and Version is not used, so changing a field
            // needs the same change on both sides.
            Fp.WriteByte(NbPlayedTournament);
            Fp.WriteShort(Pos);
            Fp.WriteShort(DeltaPos);
            Fp.WriteShort(Index);
            Fp.WriteUShort(TotalPoint);
            Fp.WriteUShort(PointBestOther);
            return 0;
        }

        internal void Load(CTooFile Fp, int Version) {
            NbPlayedTournament = Fp.ReadByte();
            Pos = Fp.ReadShort();
            DeltaPos = Fp.ReadShort();
            Index = Fp.ReadShort();
            TotalPoint = Fp.ReadUShort();
            PointBestOther = Fp.ReadUShort();
        }
    } // SRank

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // SReview
    //
    internal class SReview {
        internal int Gain;
        /// <summary>
        /// Ten buckets per counter, indexed in parallel across NbWin, NbLoss and NbTitle.
        /// </summary>
        internal short[] NbWin = new short[10];
        internal short[] NbLoss = new short[10];
        internal byte[] NbTitle = new byte[10];

        internal void Clear() {
            Gain = 0;
            CArray.Clear(NbWin);
            CArray.Clear(NbLoss);
            CArray.Clear(NbTitle);
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // I/O
        //
        internal int Save(CTooFile Fp) {
            // For each bucket, the win, loss and title counts are interleaved rather than written
            // as three separate arrays; Load follows the same order.
            Fp.WriteInt(Gain);
            for (int i = 0; i < 10; i++) {
                Fp.WriteShort(NbWin[i]);
                Fp.WriteShort(NbLoss[i]);
                Fp.WriteByte(NbTitle[i]);
            }
            return 0;
        }

        internal void Load(CTooFile Fp, int Version) {
            Gain = Fp.ReadInt();
            for (int i = 0; i < 10; i++) {
                NbWin[i] = Fp.ReadShort();
                NbLoss[i] = Fp.ReadShort();
                NbTitle[i] = Fp.ReadByte();
            }
        }
    } // SReview

    //////////////////////////////////////////////////////////////////////////////////////////////////////////////
    // SCompetition
    //
    internal partial class SCompetition {
        internal EFlag PlayFlag;
        internal sbyte TrnInWeek, LostRound, Seed;
        /// <summary>
        /// 2 x 2 grids; Save and Load walk Rank, Review and PendingQualifPoints together, cell by
        /// cell.
        /// </summary>
        internal SRank[][] Rank = CArrayTe.NewSRank(2, 2);
        internal SReview[][] Review = CArrayTe.NewSReview(2, 2);
        internal float Reputation;
        internal short BestRank;
        internal byte PerfRank;
        internal sbyte NbYear1st;
        internal sbyte[][] PendingQualifPoints = CArray.New<sbyte>(2, 2);

        internal bool Is(EFlag MyFlag) {
            return ((PlayFlag & MyFlag) != 0);
        }
        internal void Set(EFlag MyFlag) {
            PlayFlag |= MyFlag;
        }
        internal void Clear(EFlag MyFlag) {
            PlayFlag &= ~MyFlag;
        }

        // Access shortcut
        internal bool Qualified { get { return Is(EFlag.e_Qualified); } set { if (value) Set(EFlag.e_Qualified); else Clear(EFlag.e_Qualified); } }
        internal bool Wildcard { get { return Is(EFlag.e_Wildcard); } set { if (value) Set(EFlag.e_Wildcard); else Clear(EFlag.e_Wildcard); } }
        internal bool RealWin { get { return Is(EFlag.e_RealWin); } set { if (value) Set(EFlag.e_RealWin); else Clear(EFlag.e_RealWin); } }
        internal bool Playing { get { return Is(EFlag.e_Playing); } set { if (value) Set(EFlag.e_Playing); else Clear(EFlag.e_Playing); } }
        internal bool EnteredTournament { get { return Is(EFlag.e_EnteredTournament); } set { if (value) Set(EFlag.e_EnteredTournament); else Clear(EFlag.e_EnteredTournament); } }
        internal bool CareerArchived { get { return Is(EFlag.e_CareerArchived); } set { if (value) Set(EFlag.e_CareerArchived); else Clear(EFlag.e_CareerArchived); } }
        internal bool DisplayFlag { get { return Is(EFlag.e_DisplayFlag); } set { if (value) Set(EFlag.e_DisplayFlag); else Clear(EFlag.e_DisplayFlag); } }     // DO NOT REMOVE !

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // I/O
        //
        internal int Save(CTooFile Fp) {
            Fp.WriteSByte(TrnInWeek);
            Fp.WriteSByte(LostRound);
            Fp.WriteSByte(Seed);
            // This loop is fixed at 2 x 2 while Load uses the array lengths; the two agree only
            // while the arrays stay 2 x 2.
            for (int i = 0; i < 2; i++)
                for (int j = 0; j < 2; j++) {
                    Rank[i][j].Save(Fp);
                    Review[i][j].Save(Fp);
                    Fp.WriteSByte(PendingQualifPoints[i][j]);
                }
            Fp.WriteFloat(Reputation);
            Fp.WriteShort(BestRank);
            Fp.WriteByte(PerfRank);
            Fp.WriteSByte(NbYear1st);
            Fp.WriteByte((byte)PlayFlag);
            // The returned 1 matches Load, which reads PlayFlag only when Version is at least 1.
            return 1;
        }

        internal void Load(CTooFile Fp, int Version) {
            TrnInWeek = Fp.ReadSByte();
            LostRound = Fp.ReadSByte();
            Seed = Fp.ReadSByte();
            for (int i = 0; i < Rank.Length; i++)
                for (int j = 0; j < Rank[i].Length; j++) {
                    Rank[i][j].Load(Fp, Version);
                    Review[i][j].Load(Fp, Version);
                    PendingQualifPoints[i][j] = Fp.ReadSByte();
                }
            Reputation = Fp.ReadFloat();
            BestRank = Fp.ReadShort();
            PerfRank = Fp.ReadByte();
            NbYear1st = Fp.ReadSByte();
            // Version 0 data has no flag byte, so PlayFlag keeps its existing value.
            if (Version >= 1)
                PlayFlag = (EFlag)Fp.ReadByte();
        }
    } // SCompetition
} // CWorldTour
