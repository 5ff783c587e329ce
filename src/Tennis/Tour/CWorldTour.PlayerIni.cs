/*
 * Loads and saves the World Tour player bank, and sorts the player and tournament tables.
 * LoadPlayerIni reads the versioned bank file into the CPlayerBnk records for the current tour
 * side (m_Wind). It picks the outfit entries that apply to the current year and week, fills each
 * player from a "Player" section and then sizes the free slots. SavePlayerIni sorts the records
 * with SortPlayers (or LowerDoubleSpecialist) and writes them back in the same key syntax, undoing
 * the offsets LoadPlayerIni added to the header counts. SortTournament orders m_TourBnk by a chain
 * of tie-breakers and then renumbers it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

//----------------------------------------------------------------------------
// Filename:        CWorldTour.cs
// Description:     This class handles the World Tour brain
//                  and the 'Players.ini' loading
//----------------------------------------------------------------------------

// @beg<AddonELMEVIK16>
internal partial class CWorldTour
{
    //
    //-----
    //

    internal string[][] LoadPlayerIni( string Name, EPlayerIniLoad LoadMode = EPlayerIniLoad.e_PIL_Reload, bool GetOutfitCode = false )
    {
        // Scratch value that receives each parsed Body number before it is clamped.
        float                    Float = 0.0f;

        if ( Name == null )
        {
            // With no name given, the tour-type name is derived from the current bank name and
            // stored back as the current bank, so later reloads use it.
            Name = m_CurrentPlayerIni = TourTypeName( m_CurrentPlayerIni );
        }
        Name = VersionnedBankName( Name, EBank.e_Player );
        CTooIni              Bank = new CTooIni( Name, true, true );
        int                  Id, j;
        string                Str;
        // The global "Outfit_Shortcut" section is only passed through to LoadOutfitBnk for each
        // player.
        CTooIni.CSection           RateSec = CToo.m_Ini.FindSection( "Outfit_Shortcut", false, false );

        // Only a full reload reads the year range and junior count; the Outfit and Rankings modes
        // keep the values from the last reload.
        if ( LoadMode == EPlayerIniLoad.e_PIL_Reload )
        {
            CheckForModdedBase();
            CTooIni.CSection ss = Bank.FindSection( "WT_Static", false, false );
            if ( ss != null )
            {
                m_FirstYear[ m_Wind ] = ss.GetInt( "FirstYear", 1990 );
                m_LastYear[ m_Wind ] = ss.GetInt( "LastYear", 2022 );
                // The file stores the total junior count and the code keeps a per-year quarter of
                // it, so the default 160 gives 40, the same value as the fallback branch.
                // SavePlayerIni multiplies by 4 to write the total back.
                m_NbPureJuniorPerYear[ m_Wind ] = ss.GetInt( "NbPureJunior", 160 ) / 4;
                // If any year in the range has its own OutfitEntry<year> key, outfits are marked
                // as dynamic for this side.
                for ( int i = m_FirstYear[ m_Wind ]; i <= m_LastYear[ m_Wind ]; i++ )
                {
                    Str = string.Format( "OutfitEntry{0:D}", i );
                    if ( ss.GetString( Str ) != null )
                    {
                        m_DynamicOutfit[ m_Wind ] = true;
                        break;
                    }
                }
            }
            else
            {
                m_FirstYear[ m_Wind ] = 1990;
                m_LastYear[ m_Wind ] = 2022;
                m_NbPureJuniorPerYear[ m_Wind ] = 40;
            }
        }
        // Looks up the outfit list for the season year first (for example StartYear 2000 with
        // YearIndex 5 gives "OutfitEntry2005"), then falls back to the plain "OutfitEntry" key
        // with es_MainOutfitEntry as its default.
        Str = string.Format( "OutfitEntry{0:D}", m_Global.StartYear + m_Global.YearIndex );
        bool HumanAutoOutfit = CToo.m_Ini.GetBool( "WorldTour", "HumanAutoOutfit" );
        bool CheckSpecialOutfit = false;
        string SectionKey = Bank.GetString( "WT_Static", Str );
        // AllOutfit holds every parsed entry, and only entries whose week condition matches are
        // copied into ActiveOutfit. Both use ActiveOutfitCount as the index, so a skipped entry's
        // slot is overwritten by the next one.
        string[] AllOutfit = new string[25];
        string[] ActiveOutfit = new string[es_OldAgeWTA];
        if ( SectionKey == null )
            SectionKey = Bank.GetString( "WT_Static", "OutfitEntry", es_MainOutfitEntry );
        string String = SectionKey;
        int Smallest = 1000;
        int Tallest = 0;
        int Pos = 0;
        int ActiveOutfitCount = 0;
        // Each token in the list is an outfit name. A token that follows it and starts with a
        // non-letter is a week condition for that name. Pos drops below zero once the string is
        // used up.
        while ( Pos >= 0 )
        {
            if ( ActiveOutfitCount >= 25 )
            {
                Debug.LogErrorFormat( "Error: too many Outfit Entries (Max = {0:D})\n", 25 );
                break;
            }
            AllOutfit[ActiveOutfitCount] = CToo.GetString( String, ref Pos, true, false );
            Pos = CToo.GoTo1stChar( String, Pos );
            if ( Pos >= 0 )
            {
                char TheChar = String[Pos];
                // A condition such as "13-25.40" gives the windows 13..25 and 40..40. A bare
                // number is a single week, and a missing upper bound means week 52.
                if ( ( TheChar < 'a' || TheChar > 'z' ) && ( TheChar < 'A' || TheChar > 'Z' ) )
                {
                    m_DynamicOutfit[ m_Wind ] = true;
                    bool cond = false;
                    SectionKey = CToo.GetString( String, ref Pos, true, false );
                    j = 0;
                    while ( j < SectionKey.Length )
                    {
                        // Each window starts as 0..52, so a condition part with no leading digit
                        // covers the whole year unless a number follows the dash.
                        int FirstWeek = 0;
                        int LastWeek = 52;
                        TheChar = SectionKey[j];
                        if (TheChar >= '0' && TheChar <= '9')
                        {
                            LastWeek = FirstWeek = CToo.ParseInt(SectionKey, j);
                            for (; (j < SectionKey.Length) && (SectionKey[j] >= '0' && SectionKey[j] <= '9'); j++) {
                            }
                        }
                        if ( j < SectionKey.Length )
                        {
                            if ( SectionKey[j] == '-' )
                            {
                                j++;
                                // note: month are numbered 13, 26, 39 or 52 ; if input is 13- 25 I will store 13 25, if user set 13-, I will store '13 52'
                                if ( j < SectionKey.Length && SectionKey[ j ] >= '0' && SectionKey[ j ] <= '9' )
                                {
                                    LastWeek = CToo.ParseInt( SectionKey, j );
                                }
                                else
                                {
                                    LastWeek = 52;
                                }
                                for (; (j < SectionKey.Length) && (SectionKey[j] >= '0' && SectionKey[j] <= '9'); j++) {
                                }
                                if (j < SectionKey.Length && SectionKey[j] == '.') {
                                    j++;
                                }
                            }
                            else if ( SectionKey[ j ] == '.' )
                            {
                                LastWeek = FirstWeek;
                                j++;
                            }
                        }
                        // The first window that contains the current week makes the entry active.
                        // If none matches, the continue skips the copy below and the entry is
                        // dropped, while Pos has already moved past its condition.
                        if ( m_Global.Week >= FirstWeek && m_Global.Week <= LastWeek )
                        {
                            cond = true;
                            break;
                        }
                    }
                    if (!cond)
                        continue;
                }
            }
            ActiveOutfit[ActiveOutfitCount] = AllOutfit[ActiveOutfitCount];
            ActiveOutfitCount++;
        }
        // When the first active entry equals es_OutfitEntry[1], LoadOutfitBnk is told to apply its
        // special-outfit handling.
        if ( ActiveOutfitCount >= 1 && ActiveOutfit[ 0 ] == es_OutfitEntry[ 1 ] )
        {
            CheckSpecialOutfit = true;
        }
        // The per-side player array is allocated only once. Its size is MaxPlayer plus 9 extra
        // records, and later loads take the size from the existing array.
        if ( m_PlayerBnkAll[ m_Wind ] == null )
        {
            m_MaxPlayerTotal = Bank.GetInt( "WT_Static", "MaxPlayer", m_MaxPlayerTotal );
            m_FreePlayerSlotsAll[ m_Wind ] = Bank.GetInt( "WT_Static", "FreePlayerSlots", 100 );
            // Nine records beyond MaxPlayer are reserved. The loading loop and the free-slot clamp
            // both stop at m_MaxPlayerTotal - 9, and SavePlayerIni subtracts the 9 again.
            m_MaxPlayerTotal += 9;
            m_PlayerBnkAll[ m_Wind ] = CArrayTe.NewCPlayerBnk( m_MaxPlayerTotal );
        }
        else
        {
            m_MaxPlayerTotal = m_PlayerBnkAll[ m_Wind ].Length;
        }
        // By default the active limit is half the total. It is then raised by the 9 reserved
        // records and by every junior place (per-year count times 4), and SavePlayerIni removes
        // both when it writes the header.
        m_MaxActivePlayer = Bank.GetInt( "WT_Static", "MaxActivePlayer", m_MaxPlayerTotal / 2 );
        m_MaxActivePlayer += 9 + m_NbPureJuniorPerYear[ m_Wind ] * 4;
        // m_PlayerBnk is filled only while it is still null, with references to the same records
        // held in m_PlayerBnkAll for this side.
        if ( m_PlayerBnk == null )
        {
            m_PlayerBnk = new CPlayerBnk[m_MaxPlayerTotal];
            for (Id=0; Id<m_MaxPlayerTotal; Id++ ) 
            {
                m_PlayerBnk[ Id ] = m_PlayerBnkAll[ m_Wind ][ Id ];
            }
        }
        CTooIni.CSection FirstSection = Bank.GetLastSection();
        // A bank with no sections is treated as missing or malformed: the game exits with a
        // wrong-player-file status and null is returned.
        if ( FirstSection == null )
        {
            Debug.LogWarningFormat( "Warning: can't find players bank file '{0}' (or the format of this file is wrong)\n", Name );
            CGameSys.m_pCurrent.Exit( EStatus.e_ST_WrongPlayerFile );
            return null;
        }
        // OldRandom always starts from the same fixed seed on each call, so LoadOutfitBnk gets a
        // repeatable sequence for every load.
        CRandom OldRandom = new CRandom();
        OldRandom.SetSeed( 0x12345678, 0x249248ED, 0x333332F9 );
        // The outfit code table has 2 rows (one per es_OutfitEntry key) and one column per player
        // slot. It is allocated and filled only when the caller asks for it, and it is the
        // method's return value.
        string[][] OutfitCode = GetOutfitCode ? CArray.NewString( 2, m_MaxPlayerTotal ) : null;
        CToo.m_Ini.SetValue( "WT_Intern", "FirstYear", m_FirstYear[ m_Wind ] );
        CToo.m_Ini.SetValue( "WT_Intern", "LastYear", m_LastYear[ m_Wind ] );
        bool LoadIniWithHighSkillLimit = CToo.m_Ini.GetBool( "WT_Static", "CheckSkillRange" );
        int CountWrongSkillRange = 0;
        if ( OutfitCode != null )
        {
            // m_Random is reseeded only when outfit codes are requested.
            m_Random.SetSeed( 0x87654321, 0x249248ED, 0x333332F9 );
        }
        Id = 0;
        // Walks the section list backwards from the last section through m_Prev, and handles only
        // sections whose names start with "Player". Id counts only those sections.
        for ( ; FirstSection != null; FirstSection = FirstSection.m_Prev as CTooIni.CSection )
        {
            if ( !FirstSection.m_Name.StartsWith( "Player" ) )
            {
                continue;
            }
            // Stops at the MaxPlayer limit so that the 9 reserved records at the end are never
            // filled from the file.
            if ( Id >= m_MaxPlayerTotal - 9 )
            {
                Debug.LogWarningFormat( "Warning: too many Players for World Tour in '{0}' (Max = {1:D})\n", Name, m_MaxPlayerTotal - 9 );
                break;
            }
            CPlayerBnk PlayerBnk = GetPlayerBnk( Id );
            string ScoreList;
            if ( LoadMode != EPlayerIniLoad.e_PIL_Outfit )
            {
                // Rank history is read in every mode except Outfit. In Rankings mode during a
                // season, human players keep their current ranking data.
                if ( LoadMode != EPlayerIniLoad.e_PIL_Rankings || m_GameMode != EGameMode.e_Season || !IsHuman( PlayerBnk.TourNum ) )
                {
                    PlayerBnk.BestRank = ( short )FirstSection.GetInt( "BestRank", 0 );
                    // RankPerYear holds comma-separated entries. Each entry is a rank value,
                    // optionally followed after a space by a week list that GetWeekFlag turns into
                    // an OffTime bit mask.
                    ScoreList = FirstSection.GetString( "RankPerYear", string.Empty );
                    // Date[6] receives the number of yearly entries and Date[5] is copied from it.
                    // SavePlayerIni writes Date[5] entries back.
                    PlayerBnk.Date[ 6 ] = 0;
                    if ( LoadMode != EPlayerIniLoad.e_PIL_Rankings )
                    {
                        // OffTime is cleared only outside Rankings mode; Rankings mode keeps the
                        // existing off-time masks and never parses new ones.
                        PlayerBnk.OffTime = null;
                    }
                    string[] ScoreSplit = CToo.GetToken( ScoreList, ',' );
                    PlayerBnk.Date[ 6 ] = ( short )ScoreSplit.Length;
                    // The array is reallocated only when it is missing or too short, so a longer
                    // existing array keeps its extra values.
                    if ( PlayerBnk.RankPerYear == null || PlayerBnk.RankPerYear.Length < ScoreSplit.Length )
                    {
                        PlayerBnk.RankPerYear = new float[ScoreSplit.Length];
                    }
                    for ( j = 0; j < ScoreSplit.Length; j++ )
                    {
                        string[] ScoreDetail = CToo.GetToken( ScoreSplit[ j ], ' ' );
                        CMath.ParseFloat( ScoreDetail[ 0 ], ref PlayerBnk.RankPerYear[ j ] );
                        if ( ScoreDetail.Length > 1 && LoadMode != EPlayerIniLoad.e_PIL_Rankings )
                        {
                            if ( PlayerBnk.OffTime == null )
                            {
                                PlayerBnk.OffTime = new ulong[ScoreSplit.Length];
                            }
                            PlayerBnk.OffTime[ j ] = GetWeekFlag( ScoreDetail[ 1 ] );
                        }
                    }
                    PlayerBnk.Date[ 5 ] = PlayerBnk.Date[ 6 ];
                }
            }
            // Identity, body, skills and names are read only on Reload or other full loads; the
            // Outfit and Rankings modes skip this whole block.
            if ( LoadMode != EPlayerIniLoad.e_PIL_Outfit && LoadMode != EPlayerIniLoad.e_PIL_Rankings )
            {
                PlayerBnk.TourNum = ( short )Id;
                PlayerBnk.Name = FirstSection.GetString( "Name", "NoName" );
                string CountryCodeString = FirstSection.GetString( "Country", "US" );
                PlayerBnk.Country = ( short )GetCountryNum( CountryCodeString, EFindCountry.e_FC_Code2L, PlayerBnk.Name );
                string NewPlayStyle = FirstSection.GetString( "Style", "Defender" ).ToLowerInvariant();
                // An unrecognised style falls back to Defender, and the loop exits with j equal to
                // the table length, which triggers the warning below.
                PlayerBnk.Style = EPlayStyle.e_Defender;
                for ( j = 0; j < m_StyleNumToText.Length; j++ )
                {
                    if ( NewPlayStyle.Equals( m_StyleNumToText[ j ] ) )
                    {
                        PlayerBnk.Style = ( EPlayStyle )( byte )j;
                        break;
                    }
                }
                if ( j == m_StyleNumToText.Length )
                {
                    Debug.LogWarningFormat( "Warning: '{0}' is not a recognized play style for player '{1}/{2}' in file '{3}'\n", NewPlayStyle, FirstSection.m_Name, PlayerBnk.Name, Name );
                }
                if ( LoadMode == EPlayerIniLoad.e_PIL_Reload )
                {
                    PlayerBnk.CurrentActiveIndex = -1;
                    // Country top-player counts are accumulated only on a full reload.
                    // CalculateRatio turns them into ratios after all players have been read.
                    m_Country[ PlayerBnk.Country ].m_TopPlayerRatio[ m_Wind ].CountPlayer( PlayerBnk.BestRank );
                }
                // 30000 is the default start rank. SavePlayerIni writes StartRank only when it
                // differs from it, and the check near the end of the loop treats it as "not set".
                PlayerBnk.StartRank = PlayerBnk.Rank = ( short )FirstSection.GetInt( "StartRank", 30000 );
                string NewHand = FirstSection.GetString( "Hand", "Right" ).ToLowerInvariant();
                Pos = 0;
                // The hand field holds space-separated tokens. Talent[es_ATP_FallingAge] becomes 1
                // for right and -1 for left, "2hbh" sets Talent[31] and "2hfh" sets
                // Talent[es_MaxInjury]. Unknown tokens are ignored, and an empty token ends the
                // loop.
                PlayerBnk.Talent[ es_ATP_FallingAge ] = 1f;
                while ( true )
                {
                    Str = CToo.GetString( NewHand, ref Pos, true, false );
                    if ( Str.Length == 0 )
                    {
                        break;
                    }
                    if ( Str.Equals( "right" ) )
                    {
                        PlayerBnk.Talent[ es_ATP_FallingAge ] = 1f;
                    }
                    else if ( Str.Equals( "left" ) )
                    {
                        PlayerBnk.Talent[ es_ATP_FallingAge ] = -1f;
                    }
                    else if ( Str.Equals( "2hbh" ) )
                    {
                        PlayerBnk.Talent[ 31 ] = 1f;
                    }
                    else if ( Str.Equals( "2hfh" ) )
                    {
                        PlayerBnk.Talent[ es_MaxInjury ] = 1f;
                    }
                }
                // Body holds two numbers; by default the first is 185 and the second 75.
                string BodyString = FirstSection.GetString( "Body", "185 75" );
                Pos = 0;
                Str = CToo.GetString( BodyString, ref Pos, true, false );
                CMath.ParseFloat( Str, ref Float );
                // The first Body number is clamped to 150..250, with the lower bound dropping to
                // 130 for WTA. Tallest and Smallest track it for the load log in centimetres.
                PlayerBnk.Talent[ 33 ] = Mathf.Clamp( Float, 150.0f - ( m_WTA ? 20.0f : 0.0f ), 250.0f );
                Tallest = Mathf.Max( Tallest, ( int )PlayerBnk.Talent[ 33 ] );
                Smallest = Mathf.Min( Smallest, ( int )PlayerBnk.Talent[ 33 ] );
                Str = CToo.GetString( BodyString, ref Pos, true, false );
                CMath.ParseFloat( Str, ref Float );
                PlayerBnk.Talent[ 34 ] = Mathf.Clamp( Float, 25.0f, 250.0f );
                PlayerBnk.FavoriteGroundSpeed = FirstSection.GetFloat( "FavGround", -2.0f );
                // FavPartner is 1-based in the file and 0-based here: 0 or a missing key becomes
                // -1, meaning no partner, and the value is capped at the last slot. SavePlayerIni
                // adds 1 back and skips the key when the value is -1.
                PlayerBnk.FavoritePartner = ( short )Mathf.Clamp( FirstSection.GetInt( "FavPartner", 0 ) - 1, -1, m_MaxPlayerTotal - 1 );
                PlayerBnk.SetSingleDouble( FirstSection.GetFloat( "SingleDouble", 0.0f ) );
                PlayerBnk.Date[ 7 ] = ( short )FirstSection.GetInt( "SwitchToDoubles", 0 );
                ScoreList = FirstSection.GetString( "SingleDoublePerYear", null );
                if ( ScoreList != null ) // @beg<AddonELMEVIK16>
                {
                    // An empty entry between commas becomes the -10 marker. SavePlayerIni writes
                    // that marker back as an empty entry, so the gaps survive a save.
                    string[] ScoreSplit = CToo.GetToken( ScoreList, ',' );
                    PlayerBnk.SingleDoublePerYear = new float[ScoreSplit.Length];
                    for ( int k = 0; k < ScoreSplit.Length; k++ )
                    {
                        if ( ScoreSplit[ k ].Length > 0 )
                        {
                            CMath.ParseFloat( ScoreSplit[ k ], ref PlayerBnk.SingleDoublePerYear[ k ] );
                        }
                        else
                        {
                            PlayerBnk.SingleDoublePerYear[ k ] = -10.0f;
                        }
                    }
                } // @end<AddonELMEVIK16>
                ScoreList = FirstSection.GetString( "Birthdate", "12/07/0000" );
                // Day, month and year are read at offsets 0, 3 and 6 into Date[0..2]. Any other
                // length leaves the previous date untouched.
                if ( ScoreList.Length == 10 ) // Format: 'dd/dd/dddd'
                {
                    for (j=0; j<3; j++ )
                    {
                        PlayerBnk.Date[ j ] = ( short )CToo.ParseInt( ScoreList, j * 3 );
                    }
                    PlayerBnk.CalculateBdDayInYear();
                }
                PlayerBnk.m_TurnedPro = ( sbyte )FirstSection.GetInt( "TurnedPro", -1 );
                PlayerBnk.Date[ 4 ] = ( short )FirstSection.GetInt( "FirstYear", 0 );
                // For example, FirstYear 2010 with birth year 2005 gives 2003, and birth year 1995
                // stays 1995.
                PlayerBnk.Date[ 2 ] = ( short )Mathf.Min( PlayerBnk.Date[ 4 ] - 7, PlayerBnk.Date[ 2 ] ); // Players in the future must be 7 min
                string Talent = FirstSection.GetString( "Talent", null );
                if ( Talent != null )
                {
                    ParseTalent( PlayerBnk, Talent );
                }
                // Every one of the 42 skills except Slice is read with a default of 30. Slice is
                // read with no default and, when missing, is derived from Lift or from the style's
                // topspin value.
                for ( int k = 0; k < 42; k++ )
                {
                    if ( k == ( int )ESkill.e_Slice )
                    {
                        PlayerBnk.Skill[ k ] = Mathf.Min( 100.0f, FirstSection.GetFloat( CPlayerBnk.m_SkillName[ k ], -1.0f ) );
                        if ( k == ( int )ESkill.e_Slice && PlayerBnk.Skill[ k ] < 0.0f )
                        {
                            PlayerBnk.Skill[ k ] = Mathf.Clamp( 0.0f, FirstSection.GetFloat( "Lift", m_StyleToTopSpin[ ( byte )PlayerBnk.Style ] ), 100.0f ); // if not here we use 1st test values
                                                                                                                                                           // Low TopSpin -> each point result in much more TopSpin, High TopSpin -> each point result in less added Top Spin
                            if ( PlayerBnk.Skill[ k ] < 35.0f )
                            {
                                // The Lift value is remapped piecewise: 0..35 maps onto 0..50 and
                                // 35..100 onto 50..100. For example, 21 gives 30, and 61.5 gives
                                // round(50 + 26.5/65*50) = 70.
                                PlayerBnk.Skill[ k ] = Mathf.Round( Mathf.Lerp( 0.0f, 50.0f, ( PlayerBnk.Skill[ k ] / 35.0f ) ) );
                            }
                            else
                            {
                                PlayerBnk.Skill[ k ] = Mathf.Round( Mathf.Lerp( 50.0f, 100.0f, ( ( PlayerBnk.Skill[ k ] - 35.0f ) / 65.0f ) ) );
                            }
                        }
                    }
                    else
                    {
                        PlayerBnk.Skill[ k ] = Mathf.Clamp( 0.0f, FirstSection.GetFloat( CPlayerBnk.m_SkillName[ k ], 30.0f ), 100.0f );
                    }
                }
                // This check and adjustment run only when the global CheckSkillRange flag is set.
                // AdaptSpecialSkills is applied only to players whose best rank is worse than 3.
                if ( LoadIniWithHighSkillLimit )
                {
                    if ( CheckPlayerSkillRange( PlayerBnk ) )
                    {
                        CountWrongSkillRange++;
                    }
                    if ( PlayerBnk.BestRank > 3 )
                    {
                        AdaptSpecialSkills( PlayerBnk );
                    }
                }
                // SkillBase keeps the skills as loaded and adjusted, and SavePlayerIni writes
                // SkillBase, not Skill.
                Array.Copy( PlayerBnk.Skill, PlayerBnk.SkillBase, PlayerBnk.Skill.Length );
                // The first-name length is the position of the first space, computed before '~'
                // turns into a space. So "A~B C" gets 3 and displays as "A B C". SavePlayerIni
                // puts the '~' back inside those first characters.
                PlayerBnk.NbFirstNameChar = ( byte )Mathf.Max( 0, PlayerBnk.Name.IndexOf( ' ' ) );
                PlayerBnk.SetShortNames();
                PlayerBnk.Name = PlayerBnk.Name.Replace( '~', ' ' );
                if ( OutfitCode != null )
                {
                    for ( j = 0; j < 2; j++ )
                    {
                        OutfitCode[ j ][ Id ] = FirstSection.GetString( es_OutfitEntry[ j ], string.Empty );
                    }
                }
                PlayerBnk.ParsePhotos( FirstSection.GetString( "Photos" ), m_WTA );
            }
            // Outfits are loaded in every mode except Outfit. In Outfit mode they are still loaded
            // for non-human players, and for humans too when HumanAutoOutfit is on.
            if ( LoadMode != EPlayerIniLoad.e_PIL_Outfit || HumanAutoOutfit || !IsHuman( Id ) )
            {
                LoadOutfitBnk( PlayerBnk, OldRandom, RateSec, FirstSection, ActiveOutfit, CheckSpecialOutfit );
            }
            // A player who starts in the first tour year without an explicit StartRank gets, with
            // probability 0.75 from FastRand(Id), one and a half times the first yearly rank. For
            // example, 120 becomes 180.
            if ( PlayerBnk.Date[ 4 ] == m_FirstYear[ m_Wind ] && PlayerBnk.StartRank == 30000 && CToo.FastRand( Id ) < 0.75f )
            {
                PlayerBnk.StartRank = ( short )( PlayerBnk.RankPerYear[ 0 ] * 1.5f );
            }
            Id++;
        }
        m_NbPlayerBnkBase = m_NbPlayerBnk = Mathf.Max( Id, es_MaxTravelZone ); // just be sure there is enough place for Free Players
        Debug.LogFormat( "\tLoaded '{0}' with {1:D} players (Tallest = {2:D} cm ; Smallest = {3:D} cm)\n", Name, Id, Tallest, Smallest );
        if ( LoadIniWithHighSkillLimit )
        {
            Debug.LogFormat( "\tNb Player with wrong skill range = {0:D}\n", CountWrongSkillRange );
        }
        // Free slots are added after the base count. If the total exceeds MaxPlayer, the free-slot
        // count is cut by the excess: MaxPlayer 1000 with 900 players and 150 free slots gives
        // 1050, so free slots drop to 100 and the count is capped at 1000.
        m_NbPlayerBnk += m_FreePlayerSlotsAll[ m_Wind ];
        if ( m_NbPlayerBnk > m_MaxPlayerTotal - 9 )
        {
            m_FreePlayerSlotsAll[ m_Wind ] -= m_NbPlayerBnk - ( m_MaxPlayerTotal - 9 );
            Debug.LogWarningFormat( "Warning: Too many 'FreePlayerSlots' (Max possible = {0:D}) in {1} ; you might want to raise 'MaxPlayer' (Current = {2:D})\n", m_FreePlayerSlotsAll[ m_Wind ], Name, m_MaxPlayerTotal - 9 );
            m_NbPlayerBnk = m_MaxPlayerTotal - 9;
        }
        // Free slots hold no file data, so only their TourNum is set here, to their index.
        for ( Id = m_NbPlayerBnkBase; Id < m_NbPlayerBnk; Id++ )
        {
            GetPlayerBnk( Id ).TourNum = ( short )Id;
        }
        Bank = null;
        if ( LoadMode == EPlayerIniLoad.e_PIL_Reload )
        {
            for ( int i = 0; i < m_Country.Length; i++ )
            {
                m_Country[ i ].m_TopPlayerRatio[ m_Wind ].CalculateRatio();
            }
        }
        if ( CToo.m_Ini.GetBool( "WT_Static", "CountCountry" ) )
        {
            GetNbPlayerByCountry( true );
        }
        
        if ( LoadMode == EPlayerIniLoad.e_PIL_Reload )
        {
            // AutoWatch lists players for this side as comma-separated tokens. A token starting
            // with a digit is a 1-based player number, and any other token is a player name looked
            // up in the base.
            Str = CToo.m_Ini.GetString( "WT_Static", "AutoWatch" + ( m_Wind == 0 ? "ATP" : "WTA" ) );
            if ( Str != null )
            {
                string[] ScoreSplit = CToo.GetToken( Str, ',' );
                m_AutoWatchPlayerMatch[ m_Wind ] = new int[ScoreSplit.Length];
                for ( int k = 0; k < m_AutoWatchPlayerMatch[ m_Wind ].Length; k++ )
                {
                    char TheChar = CToo.GetChar( ScoreSplit[ k ], 0 );
                    if ( TheChar >= '0' && TheChar <= '9' )
                    {
                        if ( !int.TryParse( ScoreSplit[ k ], out m_AutoWatchPlayerMatch[ m_Wind ][ k ] ) )
                        {
                            Debug.LogWarningFormat( "Warning: /WT_Static/AutoWatch: Token #{0} '{1}' in '{2}' of isn't a valid number", k, ScoreSplit[ k ], Str );
                        }
                    }
                    else
                    {
                        // Adding 1 puts the name result on the same 1-based scale, so a missing
                        // name (-1) becomes 0 and is treated as a failure below.
                        m_AutoWatchPlayerMatch[ m_Wind ][ k ] = FindPlayerInBase( ScoreSplit[ k ] ) + 1;
                        if ( m_AutoWatchPlayerMatch[ m_Wind ][ k ] <= 0 )
                        {
                            Debug.LogWarningFormat( "Warning: /WT_Static/AutoWatch: can't find player '{0}' in {1}", ScoreSplit[ k ], Name );
                        }
                    }
                    // Valid entries become 0-based indexes. For example, token "3" gives 2, and
                    // failed entries are set to -1000.
                    if ( m_AutoWatchPlayerMatch[ m_Wind ][ k ] > 0 )
                    {
                        m_AutoWatchPlayerMatch[ m_Wind ][ k ]--; // user is not aware of internal array indexing
                    }
                    else
                    {
                        m_AutoWatchPlayerMatch[ m_Wind ][ k ] = -1000;
                    }
                }

            }
        }
        return OutfitCode;
    }

    /// <summary>
    /// Linear search over the players loaded from the file only (free slots excluded), using an
    /// exact, case-sensitive name match. Returns the index, or -1 when no name matches.
    /// </summary>
    internal int FindPlayerInBase( string Name )
    {
        for ( int i = 0; i < m_NbPlayerBnkBase; i++ )
        {
            if ( GetPlayerBnk( i ).Name == Name )
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Writes the bank file: a WT_Static header, then one section per non-free player, in the order
    /// left by the sort selected in the global settings. The previous file is backed up first, and
    /// nothing is written if the file can't be created.
    /// </summary>
    internal void SavePlayerIni( string Name, ESavePlayerIniMode SaveToIni = ESavePlayerIniMode.e_On, string[][] OutfitCode = null )
    {
        Debug.LogFormat( "Saving Players.ini to : {0}\n", Name );
        if ( CToo.m_Ini.GetBool( "WT_Static", "ScrambleNames" ) )
        {
            ScramblePlayerNameForAppStores();
        }
        CTooFile.Backup( Name );
        CTooTextFile File;
        int                  Id, j, NbTalent;
        if ( CToo.GetChar( Name, 1 ) != ':' ) // need to ignore Android paths: they begin by ':/'
        {
            // The folder is created from the file's directory part, with a trailing slash removed
            // first.
            string BaseName = CTooFile.PutName( Name, string.Empty );
            if ( CToo.GetChar( BaseName, BaseName.Length - 1 ) == '/' )
            {
                BaseName = BaseName.Substring( 0, BaseName.Length - 1 );
            }
            CTooFile.CreateDir( CTooFile.GetBasePath() + BaseName );
        }
        File = CTooFile.CreateText( Name );
        if ( File == null )
        {
            Debug.LogWarningFormat( "Warning: can't create players bank file '{0}' (file is read-only ?!?)\n", Name );
            return;
        }
        // The culture is cloned before it is changed, and the decimal separator is set to "." so
        // that floats written with "g" use a dot whatever the locale.
        Thread.CurrentThread.CurrentCulture = ( System.Globalization.CultureInfo )Thread.CurrentThread.CurrentCulture.Clone();
        Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator = ".";
        // The SortPlayerIni setting selects either the double-specialist pass or one of the
        // SortPlayers orders. This reorders the live player table, not just the output.
        EPlayerSort PlayerSort = ( EPlayerSort )CToo.m_Ini.GetInt( "WT_Static", "SortPlayerIni", 0 );
        if ( PlayerSort == EPlayerSort.e_PlrS_LowerDoubleSpecialist )
        {
            LowerDoubleSpecialist();
        }
        else
        {
            SortPlayers( PlayerSort );
        }
        // The header undoes what LoadPlayerIni added: it subtracts the 9 reserved records from
        // both limits, subtracts the junior places from MaxActivePlayer and writes NbPureJunior as
        // the full count (per-year count times 4). The outfit keys are always written with fixed
        // names.
        string NewSection = string.Format( "[WT_Static]\r\nMaxPlayer\t=\t{0:D}\r\nMaxActivePlayer\t=\t{1:D}\r\nNbPureJunior\t=\t{5:D}\r\nFreePlayerSlots\t=\t{2:D}\r\nFirstYear\t=\t{3:D}\r\nLastYear\t=\t{4:D}\r\nOutfitEntry\t=\tOutfit\r\nOutfitTE4Entry\t=\tOutfitTE4\r\n\r\n",
                                           m_MaxPlayerTotal - 9,
                                           m_MaxActivePlayer - 9 - m_NbPureJuniorPerYear[ m_Wind ] * 4,
                                           m_FreePlayerSlotsAll[ m_Wind ],
                                           m_FirstYear[ m_Wind ],
                                           m_LastYear[ m_Wind ],
                                           m_NbPureJuniorPerYear[ m_Wind ] * 4 );
        File.WriteString( NewSection );
        int ActiveIniIndex = 0;
        // Free slots sit at the end of the table and are not saved.
        for ( Id = 0; Id < m_NbPlayerBnk - m_FreePlayerSlotsAll[m_Wind]; Id++ )
        {
            CPlayerBnk PlayerBnk = GetPlayerBnk( Id );
            // Spaces inside the first NbFirstNameChar characters become '~', so a multi-word first
            // name reads back with the same split. The '~' is turned back into a space after the
            // section is built.
            for ( j = 0; j < PlayerBnk.NbFirstNameChar; j++ )
            {
                PlayerBnk.Name = PlayerBnk.Name.Substring( 0, PlayerBnk.NbFirstNameChar ).Replace( ' ', '~' ) + PlayerBnk.Name.Substring( PlayerBnk.NbFirstNameChar );
            }
            string Country = m_Country[ PlayerBnk.Country ].pCode3L;
            // Sections are renumbered in output order starting at Player0001, independently of
            // TourNum.
            NewSection = string.Format( "[Player{0:D4}]\r\n" +
                "{1}=\t{2}\r\n" + // Name
                "{3}=\t{4}\r\n" + // Country
                "{5}=\t{6:D}\r\n" + // BestRank
                "{7}=\t{8}\r\n" + // Style
                "{9}=\t{10:D2}/{11:D2}/{12:D4}\r\n" + // Birthdate
                "{13}=\t{14:g} {15:g}\r\n" + // Body
                "{16}=\t{17:D}\r\n", // FirstYear
                ActiveIniIndex + 1,
                CToo.GetPadded( "Name" ), PlayerBnk.Name,
                CToo.GetPadded( "Country" ), Country,
                CToo.GetPadded( "BestRank" ), PlayerBnk.BestRank,
                CToo.GetPadded( "Style" ), m_StyleNumToNiceText[ ( byte )PlayerBnk.Style ],
                CToo.GetPadded( "Birthdate" ), PlayerBnk.Date[ 0 ], PlayerBnk.Date[ 1 ], PlayerBnk.Date[ 2 ],
                CToo.GetPadded( "Body" ), PlayerBnk.Talent[ 33 ], PlayerBnk.Talent[ 34 ],
                CToo.GetPadded( "FirstYear" ), PlayerBnk.Date[ 4 ]
                );
            CAssert.Check( PlayerBnk.StartRank != 0 );
            if ( PlayerBnk.StartRank != 30000 )
            {
                NewSection += string.Format( "{0}=\t{1:D}\r\n", CToo.GetPadded( "StartRank" ), PlayerBnk.StartRank );
            }
            NewSection += string.Format( "{0}=\t", CToo.GetPadded( "RankPerYear" ) );
            // Writes Date[5] yearly ranks. When a year has a non-zero OffTime mask, its week list
            // follows the rank after a space.
            for ( j = 0; j < PlayerBnk.Date[ 5 ]; j++ )
            {
                if ( j != 0 )
                {
                    NewSection += ", ";
                }
                NewSection += ( PlayerBnk.RankPerYear[ j ] ).ToString( "g" );
                if ( PlayerBnk.OffTime != null && j < PlayerBnk.OffTime.Length )
                {
                    ulong OffFlag = PlayerBnk.OffTime[ j ];
                    if ( OffFlag != 0x0 )
                    {
                        int Start = -1;
                        bool NoSepChar = true;
                        // Runs of set bits from week 1 to 53 become ranges. The first range is
                        // preceded by a space and later ones by '.'. A run starting at week 1
                        // omits its start, and a run still open at week 52 or 53 omits its end.
                        // For example, bits 13..25 and 40 give " 13-25.40", and bits 13..52 give "
                        // 13-".
                        for ( int k = 1; k <= 53; k++ )
                        {
                            if ( ( OffFlag & ( ( ulong )1 << k ) ) != 0 )
                            {
                                if ( Start < 0 )
                                {
                                    Start = k;
                                }
                            }
                            else if ( Start >= 0 )
                            {
                                if ( NoSepChar )
                                {
                                    NoSepChar = false;
                                    NewSection += ' ';
                                }
                                else
                                {
                                    NewSection += '.';
                                }
                                if ( k - 1 != Start )
                                {
                                    if ( Start > 1 )
                                    {
                                        NewSection += Start;
                                    }
                                    NewSection += '-';
                                    if ( k < 52 )
                                    {
                                        NewSection += k - 1;
                                    }
                                }
                                else
                                {
                                    NewSection += Start;
                                }
                                Start = -1;
                            }
                        }
                    }
                }
            }
            NewSection += "\r\n";
            if ( PlayerBnk.GlobalSingleDouble != 0.0f )
            {
                NewSection += string.Format( "{0}=\t{1:g}\r\n", CToo.GetPadded( "SingleDouble" ), PlayerBnk.GlobalSingleDouble );
            }
            if ( PlayerBnk.Date[ 7 ] != 0 )
            {
                NewSection += string.Format( "{0}=\t{1:D}\r\n", CToo.GetPadded( "SwitchToDoubles" ), PlayerBnk.Date[ 7 ] );
            }
            // A year holding the -10 marker is written as an empty entry between commas, so
            // LoadPlayerIni restores the marker.
            if ( PlayerBnk.SingleDoublePerYear != null ) // @beg<AddonELMEVIK16>
            {
                NewSection += string.Format( "{0}=\t", CToo.GetPadded( "SingleDoublePerYear" ) );
                for ( j = 0; j < PlayerBnk.SingleDoublePerYear.Length; j++ )
                {
                    if ( j != 0 )
                    {
                        NewSection += ", ";
                    }
                    if ( PlayerBnk.SingleDoublePerYear[ j ] != -10.0f )
                    {
                        NewSection += string.Format( "{0:g}", PlayerBnk.SingleDoublePerYear[ j ] );
                    }
                }
                NewSection += "\r\n";
            } // @end<AddonELMEVIK16>
            if ( PlayerBnk.FavoritePartner != -1 )
            {
                NewSection += string.Format( "{0}=\t{1:D}\r\n", CToo.GetPadded( "FavPartner" ), PlayerBnk.FavoritePartner + 1 );
            }
            // Writes SkillBase values. The skills from Pressure to Condition, the two form skills,
            // InjuryRisk and Experience are left out of the file.
            for ( ESkill k = ESkill.e_Forehand_Power; ( int )k < 42; k++ )
            {
                if ( ( k >= ESkill.e_Pressure && k <= ESkill.e_Condition )
                     || ( k == ESkill.e_ShortTermForm || k == ESkill.e_LongTermForm || k == ESkill.e_InjuryRisk || k == ESkill.e_Experience ) )
                {
                    continue;
                }
                NewSection += string.Format( "{0}=\t{1:g}\r\n", CToo.GetPadded( CPlayerBnk.m_SkillName[ ( int )k ] ), PlayerBnk.SkillBase[ ( int )k ] );
            }
            // Only the first 18 talents with a positive value are written, as "name value" pairs
            // separated by spaces, and the key is omitted when none qualifies.
            NbTalent = 0;
            for ( j = 0; j < 18; j++ )
            {
                if ( PlayerBnk.Talent[ j ] > 0.0f )
                {
                    NbTalent++;
                }
            }
            if ( NbTalent != 0 )
            {
                NewSection += string.Format( "{0}=\t", CToo.GetPadded( "Talent" ) );
                bool FirstTalent = true;
                for ( j = 0; j < 18; j++ )
                {
                    if ( PlayerBnk.Talent[ j ] > 0.0f )
                    {
                        NewSection += string.Format( "{0}{1} {2:g}", ( FirstTalent ) ? "" : " ", m_TalentEntry[ j ], PlayerBnk.Talent[ j ] );
                        FirstTalent = false;
                    }
                }
                NewSection += "\r\n";
            }
            // Handedness is written as Right only when the value is exactly 1, and Left otherwise.
            // The two-handed flags are appended when their talent slots are non-zero.
            NewSection += string.Format( "{0}=\t{1}{2}{3}\r\n", CToo.GetPadded( "Hand" ), PlayerBnk.Talent[ es_ATP_FallingAge ] == 1.0f ? "Right" : "Left", ( PlayerBnk.Talent[ 31 ] != 0.0f ) ? " 2HBH" : string.Empty, ( PlayerBnk.Talent[ es_MaxInjury ] != 0.0f ) ? " 2HFH" : string.Empty );
            if ( OutfitCode != null )
            {
                for ( j = 0; j < 2; j++ )
                {
                    // Outfit codes are indexed by TourNum, the slot the player had at load time,
                    // so they still match after sorting has moved the record.
                    if ( OutfitCode != null && !string.IsNullOrEmpty( OutfitCode[ j ][ PlayerBnk.TourNum ] ) )
                    {
                        NewSection += string.Format( "{0}=\t{1}\r\n", CToo.GetPadded( es_OutfitEntry[ j ] ), OutfitCode[ j ][ PlayerBnk.TourNum ] );
                    }
                }
            }
            PlayerBnk.Name = PlayerBnk.Name.Replace( '~', ' ' );
            NewSection += "\r\n";
            File.WriteString( NewSection );
            ActiveIniIndex++;
        }
        File.Close();
    }

    //
    //-----
    //

    internal void SortPlayers( EPlayerSort Sort )
    {
        // Sorts the non-free part of m_PlayerBnk in place with a pairwise exchange sort. Each Comp
        // is "second minus first", and a negative value swaps the pair into place; ties and the
        // Rank mode fall back to ascending Rank.
        if ( Sort == EPlayerSort.e_PlrS_None )
        {
            return;
        }
        // Win ratios are computed once per slot and swapped alongside the players, so each index
        // keeps matching its player during the sort.
        float[] WinRatio = new float[m_PlayerBnk.Length];
        if ( Sort == EPlayerSort.e_PlrS_WinPercent )
        {
            float[] ForceTable = new float[9];
            for ( int j = 0; j < m_NbPlayerBnk; j++ )
            {
                GetPlayerForceEx( j, ForceTable );
                // The strength for win-percent sorting is the average of ForceTable entries 3 and
                // 7.
                WinRatio[ j ] = ( ForceTable[ 3 ] + ForceTable[ 7 ] ) * 0.5f; // clay + hard ...
            }
        }
        int Limit = m_NbPlayerBnk - m_FreePlayerSlotsAll[m_WTA ? 1 : 0];
        for ( int j = 0; j < Limit; j++ )
        {
            for ( int k = j + 1; k < Limit; k++ )
            {
                CPlayerBnk PlayerBnk1 = GetPlayerBnk( j );
                CPlayerBnk PlayerBnk2 = GetPlayerBnk( k );
                float Comp = 1.0f;
                if ( Sort == EPlayerSort.e_PlrS_Country )
                {
                    Comp = string.CompareOrdinal( m_Country[ PlayerBnk2.Country ].pCode, m_Country[ PlayerBnk1.Country ].pCode );
                }
                else if ( Sort == EPlayerSort.e_PlrS_Name )
                {
                    Comp = string.Compare( PlayerBnk2.Name, PlayerBnk1.Name, StringComparison.OrdinalIgnoreCase );
                }
                else if ( Sort == EPlayerSort.e_PlrS_WinPercent )
                {
                    // The sign here is reversed compared with the other keys, so higher win ratios
                    // move to the front.
                    Comp = WinRatio[ j ] - WinRatio[ k ];
                }
                else if ( Sort == EPlayerSort.e_PlrS_BestRank )
                {
                    // Best rank sorts ascending, with ties broken by the earlier first year.
                    Comp = PlayerBnk2.BestRank - PlayerBnk1.BestRank;
                    if ( Comp == 0.0f )
                    {
                        Comp = ( PlayerBnk2.Date[ 4 ] - PlayerBnk1.Date[ 4 ] );
                    }
                }
                else if ( Sort == EPlayerSort.e_PlrS_1stYear || Sort == EPlayerSort.e_PlrS_1stYearThenNbYear )
                {
                    // First year sorts ascending. Ties go to the lower best rank, or to fewer
                    // recorded years in the ThenNbYear mode.
                    Comp = PlayerBnk2.Date[ 4 ] - PlayerBnk1.Date[ 4 ];
                    if ( Comp == 0.0f )
                    {
                        if ( Sort == EPlayerSort.e_PlrS_1stYear )
                        {
                            Comp = ( PlayerBnk2.BestRank - PlayerBnk1.BestRank );
                        }
                        else
                        {
                            Comp = PlayerBnk2.Date[ 5 ] - PlayerBnk1.Date[ 5 ];
                        }
                    }
                }
                if ( Comp == 0.0f || Sort == EPlayerSort.e_PlrS_Rank )
                {
                    Comp = PlayerBnk2.Rank - PlayerBnk1.Rank;
                }
                if ( Comp < 0.0f )
                {
                    CToo.Swap( ref m_PlayerBnk[ k ], ref m_PlayerBnk[ j ] );
                    CToo.Swap( ref WinRatio[ k ], ref WinRatio[ j ] );
                }
            }
        }
        WinRatio = null;
    }

    #region TourBnk

    /// <summary>
    /// Junior category tours come first. Otherwise, rank types up to 6 count as main tour and
    /// Challenger is its own type, while everything else is Future.
    /// </summary>
    internal static ETourType GetTourType( SCategory Cat )
    {
        if ( Cat.Tour == ETour.e_Tour_Junior )
        {
            return ETourType.e_TT_Junior;
        }
        else if ( ( sbyte )Cat.TypeRank <= 6 )
        {
            return ETourType.e_TT_Main;
        }
        else if ( Cat.TypeRank == ETypeRank.e_Challenger )
        {
            return ETourType.e_TT_Challenger;
        }
        else
        {
            return ETourType.e_TT_Future;
        }
    }

    /// <summary>
    /// Sorts m_TourBnk in place with a pairwise exchange sort. The selected primary key (country
    /// code, or tour type and week) is followed by week, tour, rank type, total prize money,
    /// Gain[8] and YearModuloAdd, then name. A negative Comp swaps the pair.
    /// </summary>
    internal void SortTournament( ETournamentSort Sort )
    {
        if ( Sort == ETournamentSort.e_TrnS_None )
        {
            return;
        }
        for ( int i = 0; i < m_NbTournament; i++ )
        {
            for ( int j = i + 1; j < m_NbTournament; j++ )
            {
                int Comp = 1;
                if ( Sort == ETournamentSort.e_TrnS_Country )
                {
                    Comp = string.CompareOrdinal( m_Country[ m_TourBnk[ j ].Country ].pCode, m_Country[ m_TourBnk[ i ].Country ].pCode );
                }
                if ( Sort == ETournamentSort.e_TrnS_WeekAndTour )
                {
                    Comp = GetTourType( m_Category[ m_TourBnk[ j ].Category ] ) - GetTourType( m_Category[ m_TourBnk[ i ].Category ] );
                }
                // In Week mode the week replaces any earlier result. In the other modes the week
                // only breaks ties, ascending.
                if ( Comp == 0 || Sort == ETournamentSort.e_TrnS_Week )
                {
                    Comp = m_TourBnk[ j ].Week - m_TourBnk[ i ].Week;
                }
                if ( Comp == 0 )
                {
                    Comp = m_Category[ m_TourBnk[ j ].Category ].Tour - m_Category[ m_TourBnk[ i ].Category ].Tour;
                }
                if ( Comp == 0 )
                {
                    Comp = ( sbyte )m_Category[ m_TourBnk[ j ].Category ].TypeRank - ( sbyte )m_Category[ m_TourBnk[ i ].Category ].TypeRank;
                }
                if ( Comp == 0 )
                {
                    // Prize money, Gain[8] and YearModuloAdd are compared first-minus-second, so
                    // larger values come first. The name tie-break sorts ascending.
                    Comp = Mathf.RoundToInt( ( float )( m_TourBnk[ i ].GetTotalUsdGain() - m_TourBnk[ j ].GetTotalUsdGain() ) );
                }
                if ( Comp == 0 )
                {
                    Comp = m_TourBnk[ i ].Gain[ 8 ] - m_TourBnk[ j ].Gain[ 8 ];
                }
                if ( Comp == 0 )
                {
                    Comp = m_TourBnk[ i ].YearModuloAdd - m_TourBnk[ j ].YearModuloAdd;
                }
                if ( Comp == 0 )
                {
                    Comp = string.CompareOrdinal( m_TourBnk[ j ].Name, m_TourBnk[ i ].Name );
                }
                if ( Comp < 0 )
                {
                    CToo.Swap( ref m_TourBnk[ j ], ref m_TourBnk[ i ] );
                }
            }
        }
        // After sorting, each tournament's Num is reset to its new position in the table.
        for ( int i = 0; i < m_NbTournament; i++ )
        {
            m_TourBnk[ i ].Num = i;
        }
    }
    #endregion
}
// @end<AddonELMEVIK16>
