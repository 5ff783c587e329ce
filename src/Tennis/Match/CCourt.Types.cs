/*
 * Gathers the court's shared enums, constants, lookup tables and nested helper classes, plus text
 * and drawing routines used each frame. FormatTeamName expands a short format string into a team's
 * display name and writes it back into the menu item's config. Render3D updates the one or two
 * cameras, puts speed and match time on the stadium board, then draws players, ball and the
 * mouse-aim marker. The board shows whatever strings DrawTime last built, since DrawTime rebuilds
 * m_MatchTime and m_MatchTimeBlink only when the minute changes. CStat keeps 35 match statistics
 * that go to a file, come back in the same order, or go to INI text next to the opponent's stats.
 */
using System ;
using System.Text ;
using UnityEngine ;
using TMPro ;          // Line required for using TextMeshProUGUI



internal partial class CCourt
{
  internal enum ESplitScreenOption
  {
    e_No,
    e_Auto,
    e_Yes,
  }

  /// <summary>
  /// e_OppSide (-1) makes Render3D use the main camera and mark the view as the opposite side;
  /// e_Yes makes it update both split cameras.
  /// </summary>
  internal enum ESplitScreen
  {
    e_OppSide = -1,
    e_No,
    e_Yes,
  }

  internal enum EForPartner
  {
    e_FP_DontKnow,
    e_FP_No,
    e_FP_Probably,
    e_FP_Sure,
  }

  /// <summary>
  /// e_Nb ends the list with value 5, the number of kinds before it.
  /// </summary>
  internal enum ESkin
  {
    e_BallBoy,
    e_Camera,
    e_ChairUmpire,
    e_LineJudge,
    e_Net,
    e_Nb,
  }

  internal enum  EControlMode
  {
    e_CM_Simulation,
    e_CM_Arcade,
    e_CM_Elite,
    e_CM_Nb,
  } ;

  /// <summary>
  /// Each event has its own bit, so several fit together in one ushort; the second group of names
  /// are aliases with the same bit values.
  /// </summary>
  [Flags]
  internal enum  EDemoSpecialEvent : ushort
  {
    e_DSE_Resynched      = 1,
    e_DSE_Extra          = 2,
    e_DSE_ServePos       = 4,
    e_DSE_ScoreTeam1     = 8,
    e_DSE_ScoreTeam2     = 16,
    e_DSE_GiveUpTeam1    = 32,
    e_DSE_GiveUpTeam2    = 64,
    e_DSE_Form           = 128,
    e_DSE_CheatCode      = 256,
    e_DSE_AntiCheat      = 512,
    e_DSE_Ended          = 1024,
    e_DSE_Debug          = 2048,
    e_DSE_Injured        = 4096,
    e_DSE_Coaching       = 8192,
    e_DSE_HelperUpdated  = 16384,
    Resynched = e_DSE_Resynched,
    HighFlagSet = e_DSE_Extra,
    LastStrike = e_DSE_ServePos,
    Scoring0 = e_DSE_ScoreTeam1,
    Scoring1 = e_DSE_ScoreTeam2,
    GameForfeit0 = e_DSE_GiveUpTeam1,
    GameForfeit1 = e_DSE_GiveUpTeam2,
    Form = e_DSE_Form,
    Cheated = e_DSE_CheatCode,
    Speed = e_DSE_AntiCheat,
    Ended = e_DSE_Ended,
    DebugPos = e_DSE_Debug,
    InjuryStatus = e_DSE_Injured,
    Coaching = e_DSE_Coaching,
    Basic = e_DSE_HelperUpdated
  } ;

  internal enum EFeminize
  {
    e_MasculinizeInWorldtour = -1,
    e_Off,
    e_On,
    e_Online,
    e_No = e_Off,
    e_Yes = e_On
  } ;

  /// <summary>
  /// Built in order, so later values reuse earlier ones: the outside lane is the inside lane plus
  /// 137, both net widths add to a lane value, and both net heights add es_BallRadius.
  /// </summary>
  internal static readonly CTooFloat
                        es_GroundLaneInside = CTF.Pc( 41150 ) ,
                        es_GroundLaneOutside = es_GroundLaneInside + 137 ,
                        es_BallRadius = CTF.Pc( 335 ) ,
                        es_BallRadiusInMeter = CTF.Pm( 33 ) ,
                        es_BallHeightInRebound = CTF.Pc( 250 ) ,
                        es_BallRadiusInRebound = es_BallRadius * CTF.Pc( 80 ) ,
                        es_Net_MiddleHeight = CTF.Pc( 9140 ) + es_BallRadius ,
                        es_Net_SideHeight = CTF.Pc( 10700 ) + es_BallRadius ,
                        es_Net_Width = es_GroundLaneInside + CTF.Pc( 9140 ) ,
                        es_Net_DoubleWidth = es_GroundLaneOutside + CTF.Pc( 9140 ) ,
                        es_BallInAir = CTF.Pm( 36 ) ,
                        es_PP_AverageDownAngleRatio = CTF.Pc( 33 ) ,
                        es_MarkZ = CTF.Pc( 30 ) ;
  private static CTooFloat  es_CameraTimeAhead = CTF.Pc( 33 ) ;



  internal static string[]  m_MatchInfo =
  {
    "HUD_Training",
    "HUD_Match",
    "HUD_TieBreak",
    "HUD_MasterTB",
  } ;

  // Player for prediction
  internal static CPredictionProcess[]   m_PredProccess = CArray.New<CPredictionProcess>( 4 ) ;

  /// <summary>
  /// Same length (2) as m_CourtLine and m_LineMaterial below.
  /// </summary>
  private static readonly string[]  m_CourtLinesMeshName =
  {
    "Court Lines", "Court Lines No Corridor"
  } ;

  private static readonly GameObject[] m_CourtLine = new GameObject[ 2 ] ;
  private static Material[] m_LineMaterial = new Material[ 2 ] ;

  private static readonly string[] m_HudStrikeCode = {"Forehand", "Backhand", "VolleyFH", "VolleyBH", "Smash"};

  /// <summary>
  /// Pairs ordered by descending first value, with the last row at 0.
  /// </summary>
  private static readonly int[][]    m_SkillExponentLimit =
  {
    new int[2] { 90, 3 },
    new int[2] { 60, 2 },
    new int[2] { 0, 1 },
  } ;

  private static readonly CTooFloat[]     m_InitBallDiff = new CTooFloat[ 3 ] { ( CTooFloat )1, CTF.m_Half, CTF.Pc( 125 ) } ;
  private static readonly CTooFloat[]     m_InitPrecision = new CTooFloat[3] { ( CTooFloat )1, ( CTooFloat )2, CTF.Pc( 75 ) } ;

  private static readonly string[]        m_ServiceInfo = { "Service1", "Service2" } ;

  // Stat
  private static readonly int[]  m_PlayerRank = new int[ 2 ] ;

  // Prediction
  private static readonly CTooFloat[]     m_RallyForce = new CTooFloat[2] ;

  private static readonly int[][]         m_CoachingValue = CArray.New<int>( 2, 18 ) ;

  /// <summary>
  /// Each row gives an exported key name, how its value is shown, whether it is a speed, and the
  /// two match statistics (Num, Other) it reads.
  /// </summary>
  private static readonly SExportStat[]   m_ExportStat =
  {
    new SExportStat { Name = "1stServe",        Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = EMatchStat.e_MS_1stServeIn,           Other = EMatchStat.e_MS_1stServeTotal },
    new SExportStat { Name = "Ace",             Mode = SExportStat.EMode.e_Normal,      Speed = false, Num = EMatchStat.e_MS_Ace,                  Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "DoubleFault",     Mode = SExportStat.EMode.e_Normal,      Speed = false, Num = EMatchStat.e_MS_DoubleFaults,          Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "FastestServe",    Mode = SExportStat.EMode.e_Normal,      Speed = true,  Num = EMatchStat.e_MS_FastestServe,         Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "AvrSpeed1st",     Mode = SExportStat.EMode.e_Average,     Speed = true,  Num = EMatchStat.e_MS_Avr1stServeSpeed,     Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "AvrSpeed2nd",     Mode = SExportStat.EMode.e_Average,     Speed = true,  Num = EMatchStat.e_MS_Avr2ndServeSpeed,     Other = EMatchStat.e_MS_2ndServeIn },
    new SExportStat { Name = "Winners",         Mode = SExportStat.EMode.e_Normal,      Speed = false, Num = EMatchStat.e_MS_Winner,               Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "ForcedErrors",    Mode = SExportStat.EMode.e_Normal,      Speed = false, Num = EMatchStat.e_MS_ForcedError,          Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "Unforced",        Mode = SExportStat.EMode.e_Normal,      Speed = false, Num = EMatchStat.e_MS_UnforcedError,        Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "NetApproach",     Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = EMatchStat.e_MS_NetApproachWon,       Other = EMatchStat.e_MS_NetApproachTotal },
    new SExportStat { Name = "BreakPoint",      Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = EMatchStat.e_MS_BreakPointConverted,  Other = EMatchStat.e_MS_BreakPointPlayed },
    new SExportStat { Name = "TotalPoint",      Mode = SExportStat.EMode.e_Normal,      Speed = false, Num = EMatchStat.e_MS_TotalPoint,           Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "ShortRallyWon",   Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = ( EMatchStat )( -24 ),                Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "MediumRallyWon",  Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = ( EMatchStat )( -25 ),                Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "LongRallyWon",    Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = ( EMatchStat )( -26 ),                Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "RallyLength",     Mode = SExportStat.EMode.e_SingleValue, Speed = false, Num = EMatchStat.e_MS_TotalRallyStrikes,    Other = EMatchStat.e_MS_TotalRally },
    new SExportStat { Name = "SetPointSaved",   Mode = SExportStat.EMode.e_Normal,      Speed = false, Num = EMatchStat.e_MS_SetPointSaved,        Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "MatchPointSaved", Mode = SExportStat.EMode.e_Normal,      Speed = false, Num = EMatchStat.e_MS_MatchPointSaved,      Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "Win1stServe",     Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = EMatchStat.e_MS_1stServeWon,          Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "Win2ndServe",     Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = EMatchStat.e_MS_2ndServeWon,          Other = EMatchStat.e_MS_2ndServeIn },
    new SExportStat { Name = "ReturnPointWon",  Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = EMatchStat.e_MS_1stServeIn,           Other = ( EMatchStat )( -3 ) },
    new SExportStat { Name = "ReturnWinner",    Mode = SExportStat.EMode.e_Normal,      Speed = false, Num = EMatchStat.e_MS_ReturnWinner,         Other = EMatchStat.e_MS_1stServeIn },
    new SExportStat { Name = "BreakvsGameBP",   Mode = SExportStat.EMode.e_Percent,     Speed = false, Num = EMatchStat.e_MS_BreakPointConverted,  Other = EMatchStat.e_MS_GameWithBreakPoint },
  } ;

  private readonly float[] m_CamCapDir = new float[ 2 ] ;

  /// <summary>
  /// 640 x 480 matches the virtual screen that Projection maps onto.
  /// </summary>
  private CRectangle   m_ScreenZone = new CRectangle( 0, 0, 640, 480 ) ;
  private CRectangle   m_ZoneMinMax = new CRectangle( 740, 480, -100, 0 ) ;
  private static readonly  CSide     m_TmpMulSide = new CSide() ;

  /// <summary>
  /// FormatTeamName drops these characters when it shortens a name part.
  /// </summary>
  private static string       m_ForbiddenNameChars = "[]()" ;



  /// <summary>
  /// Config int 0 picks the team and case: (Value - 1) &amp; 1 is the team, so 1, 11 and 31 mean
  /// team 0, and 2, 12 and 32 mean team 1. Values below 10 apply only to singles teams and 10 to 29
  /// only to doubles teams; on a mismatch nothing is written. At 30 and above the team must be
  /// doubles, and only its first player is formatted.
  /// </summary>
  internal void FormatTeamName( CMenuItem.SAction Action )
  {
    string      s, d, Src ;
    int         i, j, k, Len ;
    int         Dest, Start ;
    int         Value, nt ;
    CPlayerBnk  p ;
    int         NbChar ;
    int         nc ;
    char        c, Cmd ;
    bool        Cut, Double ;

    s = Action.pCfg.GetString( 1 ) ;
    d = string.Empty ;
    Value = Action.pCfg.GetInt( 0 ) ;
    nt = ( Value - 1 ) & 1 ;
    Double = m_DoubleTeam[ nt ] ;
    if ( Value >= 30 )
    {
      if ( !Double ) return ;
      Double = false ;
    }
    else
    if ( Double != ( Value >= 10 ) ) return ;

    // Doubles run twice and join the two names with " / "; team nt's players are m_Player[nt] and
    // m_Player[nt + 2].
    for ( i = 0 ; i < ( Double ? 2 : 1 ) ; i++ )
    {
      // nc is the read position in the source string. 'l', 's' and 't' set it themselves, while
      // 'f' starts where the last token left it, which is how a rerun 'f' moves on to the next
      // first-name word.
      nc = 0 ;
      for ( j = 0 ; j < s.Length ; )
      {
        p = m_Player[ nt + i * 2 ].m_InfoBnk ;
        Dest = -1 ;
        Start = j ;
        // A token is one command letter, an optional digit count and an optional '.'. The letter
        // matches in either case, and an upper-case letter also upper-cases the copied text.
        Cmd = s[ j++ ] ;
        switch ( Cmd | 0x20 )
        {
          // Last name: the part of Name after the first NbFirstNameChar chars, with leading spaces
          // skipped.
          case 'l' :
            Src = p.Name ;
            nc = p.NbFirstNameChar ;
            while ( nc < Src.Length && Src[ nc ] == ' ' )
              nc++ ;
            NbChar = p.Name.Length - nc ;
            break ;

          case 's' :
            Src = m_TeamNameShort[ nt ] ;
            nc = 0 ;
            NbChar = Src.Length - nc ;
            break ;

          case 't' :
            Src = m_TeamName[ nt ] ;
            nc = 0 ;
            NbChar = Src.Length - nc ;
            break ;

          // Any other letter copies the first name from nc up to the next space. If another word
          // follows within the first name, Dest holds its start so the same token runs again for
          // it.
          default:  // 'f'
            Src = p.Name ;
            NbChar = p.NbFirstNameChar - nc ;

            for ( k = nc ; k < p.NbFirstNameChar; k++ )
            {
              if ( Src[ k ] == ' ' )
              {
                NbChar = k - nc ;
                k++ ;
                for ( ; k < p.NbFirstNameChar; k++ )
                {
                  if ( Src[ k ] != ' ' )
                  {
                    Dest = k ;
                    break ;
                  }
                }
                break ;
              }
            }
            break ;
        }

        // Len caps how many source chars are copied; Len 0 copies the whole part.
        Len = CToo.ParseInt( s, j ) ;
        for ( ; j < s.Length && ( s[j] >= '0' && s[j] <= '9' ); j++ ) ;
        Cut = false ;
        if ( CToo.GetChar( s, j ) == '.' )
        {
          Cut = true ;
          j++ ;
        }

        // Unless Len covers the whole part (Len >= NbChar), characters in m_ForbiddenNameChars are
        // skipped, including when Len is 0. k counts source chars, so skipped ones still use up
        // the count.
        for ( k = 0; ( k < Len || Len == 0 ) && k < NbChar; k++ )
        {
          c = Src[ nc++ ] ;
          if ( Len >= NbChar || m_ForbiddenNameChars.IndexOf( c ) < 0 )
          {
            if ( ( Cmd & 0x20 ) == 0 )
              c = CToo.ToUpper( c ) ;
            d += c ;
          }
        }

        // Another first-name word is pending: rewind j to this token and resume at Dest, adding a
        // space unless '.' was given. Example: first name "Ab Cd" with format "F1." writes "A" on
        // the first pass and "C" plus '.' on the second, giving "AC.".
        if ( Dest >= 0 )
        {
          j = Start ;
          nc = Dest ;
          if ( !Cut )
            d += ' ' ;
        }
        else
        {
          if ( Cut )
          {
            // k < NbChar means the part was cut short, so it gets a period; a full part gets a
            // space.
            if ( k < NbChar && d.Length > 0 )
              d += '.' ;
            else
            if ( d.Length > 0 )
              d += ' ' ;
          }
          // Spaces that follow a token in the format are copied to the output.
          while ( j < s.Length && s[ j ] == ' ' )
          {
            j++ ;
            d += ' ' ;
          }
        }
      }
      if ( Double && i == 0 )
        d += " / " ;
    }
    Action.pCfg.SetString( d ) ;
  }



  internal void  Render3D()
  {
    CPlayer     p ;
    uint        i ;
    Vector3     Pos ;

    // Only split screen e_Yes runs both passes, updating m_CamSplit3D[0] and [1]; every other mode
    // breaks after updating one camera.
    for ( i = 0 ; i < 2 ; i++ )
    {
      CCamTe      Cam ;

      if ( m_SplitScreen == ESplitScreen.e_OppSide )
      {
        Cam = CGameTe.m_Cam3D ;
        m_OppositeSplitScreen = ESplitScreen.e_OppSide ;
      }
      else
      if ( m_SplitScreen == ESplitScreen.e_Yes )
      {
        Cam = CGameTe.m_CamSplit3D[ i ] ;
        // In plain e_No mode m_OppositeSplitScreen is left as it was.
        m_OppositeSplitScreen = ( i == 0 ) ? ESplitScreen.e_Yes : ESplitScreen.e_No ;
      }
      else
      {
        Cam = CGameTe.m_Cam3D ;
      }

      Cam.Update( CGameTe.m_InterpolationCoeff, true ) ;

      if ( m_SplitScreen != ESplitScreen.e_Yes ) break ;
    }

    m_Stadium.ForceSunInBack( false ) ;
    {
      CStadiumDesc   pStadiumDesc ;

      // Board text goes to the 3D stadium description in 3D mode and to the 2D board otherwise;
      // either may be null.
      pStadiumDesc = ( m_Stadium.m_Mode == EStadiumMode.e_3d ) ? m_Stadium.m_Desc : m_Stadium.m_Board2d ;
      if ( pStadiumDesc != null )
      {
        bool    Mph ;
        int     Speed ;

        Mph = CGameTe.m_pMph.GetBool() ;

        Speed = Mph ? CGameTe.m_pSpeedMph.GetInt() : CGameTe.m_pSpeedKmh.GetInt() ;
        // The speed is read from the mph or km/h setting to match the unit flag, and the time
        // alternates with its colon-less form while DrawTime reports blinking.
        pStadiumDesc.SetText( Speed, Mph, m_MatchTimeBlinking ? m_MatchTimeBlink : m_MatchTime ) ;
      }
    }

    for ( i = 0 ; i < 4 ; i++ )
    {
      p = m_Player[ i ] ;
      // Slots with a zero Soul are neither posed nor drawn.
      if ( (byte) p.m_Info.Soul == 0 )
        continue ;

      p.SetAnimPose( -1, true ) ;
      p.Draw3d( false ) ;
    }

    m_Ball.DrawOnGround() ;
    m_Ball.Draw() ;

    // The marker is handled only while aiming and outside demo playback.
    if ( m_MouseAim.Aiming != EMouseAim.e_MA_No && CGameSys.m_DemoMode != EDemoMode.e_Yes )
    {
      // While serving, x is the midpoint between the target x and es_GroundLaneInside on the
      // Serving side; for example, target x 0 with Serving +1 gives half of es_GroundLaneInside.
      Pos.x = ( m_MouseAim.Serving != 0 ) ? ( m_MouseAim.Target.x.GetFloatChecked() + CTF.GetFloatChecked( es_GroundLaneInside ) * m_MouseAim.Serving ) * .5f : m_MouseAim.Target.x.GetFloatChecked() ;
      Pos.y = m_MouseAim.Target.y.GetFloatChecked() ;
      Pos.z = m_MouseAim.Target.z.GetFloatChecked() + es_MouseAimZ ;
      m_MouseAim.Obj.SetPos( Pos ) ;
      m_MouseAim.m_Material.color = ( m_MouseAim.Aiming == EMouseAim.e_MA_Run ) ? new Color( .25f, .25f, 1, .5f ) : new Color( .5f, .25f, 1, .88f ) ;
      {
        CObject3D   Obj ;

        Obj = null ;
        // During a strike the marker moves by StrikeY. Past 75 either way it becomes the arrow,
        // turned 180 degrees for positive StrikeY; otherwise the centre object is used.
        if ( m_MouseAim.Aiming == EMouseAim.e_MA_Strike )
        {
          bool    Arrow ;

          Arrow = Mathf.Abs( m_MouseAim.StrikeY ) > 75f ;
          Obj = Arrow ? m_MouseAim.Arrow : m_MouseAim.Center ;
          Pos.y += m_MouseAim.StrikeY ;
          Obj.SetPos( Pos ) ;
          if ( Arrow )
          {
            Obj.m_Transform.localEulerAngles = new Vector3( 0, ( m_MouseAim.StrikeY > 0 ) ? 180f : 0, 0 ) ;
          }
        }
        // At most one of these marker objects is active: a change shows the new one and hides the
        // last, and a non-strike aim (Obj null) just hides the last.
        if ( Obj != m_PrevMouseAimShown )
        {
          if ( Obj != null ) Obj.SetActive( true ) ;
          if ( m_PrevMouseAimShown != null ) m_PrevMouseAimShown.SetActive( false ) ;
          m_PrevMouseAimShown = Obj ;
        }
      }
    }
  }



  /// <summary>
  /// Does nothing until the court texture exists; otherwise it records the split side for this pass
  /// and renders the HUD menu.
  /// </summary>
  internal void  Render2dUnder3d( ESplitScreen OppositeSplitScreen = ESplitScreen.e_No )
  {
    if ( m_pCourtTex == null ) return ;

    m_OppositeSplitScreen = OppositeSplitScreen ;

    if ( m_pHudMenu != null )
      m_pHudMenu.Render( Vector2.zero, true, true ) ;
  }



  /// <summary>
  /// Maps a world point to the 640 x 480 virtual screen: viewport 0.5 lands on the centre (320,
  /// 240), x is widened by the aspect ratio, and y is flipped because viewport y grows upward.
  /// Example: aspect 16/9 and viewport x 1 give vx of about 746.7. Returns the depth from
  /// Projection3d.
  /// </summary>
  internal float Projection( CCamTe Cam, float x, float y, float z, out float vx, out float vy )
  {
    float   v ;

    v = Projection3d( Cam, x, y, z,out vx, out vy ) ;
    vx = ( vx - 0.5f ) * 480 * Cam.m_AspectRatio + 320 ;
    vy = ( 0.5f - vy ) * 480 + 240 ;
    return v ;
  }



  public float Projection3d( CCamTe Cam, float x, float y, float z, out float vx, out float vy, bool ConvertToGuiPos = false )
  {
    Vector3 ScreenPos ;
    // Game coordinates use z as height, so y and z swap into Unity's order, and everything is
    // scaled by 0.01.
    ScreenPos = new Vector3(x,z,y)*0.01f ;
    // With ConvertToGuiPos the pixel position becomes GUI virtual coordinates; otherwise vx and vy
    // are viewport fractions, 0 to 1 for on-screen points. Either way the return is the depth z in
    // front of the camera.
    if (ConvertToGuiPos)
    {
      ScreenPos = Cam.m_UnityCam.WorldToScreenPoint( ScreenPos ) ;
      vx = CGui.GetVirtualX( ScreenPos.x ) ;
      vy = CGui.GetVirtualFromUnityScreenY( ScreenPos.y ) ;
      return ScreenPos.z ;
    }
    ScreenPos = Cam.m_UnityCam.WorldToViewportPoint( ScreenPos ) ;
    vx = ScreenPos.x ;
    vy = ScreenPos.y ;
    return ScreenPos.z ;
  }



  internal void  DrawTime()
  {
    int         Time ;

    // Time is in milliseconds, so dividing by 60000 below gives whole minutes.
    Time = CGameTe.m_CurrentTime.GetInt() ;
    if ( CGameTe.m_pSimulMatchTime.GetBool() )
    {
      Time += m_AddSimulTime * es_Court_MaxX ;
    }

    // During replay the clock follows the replay cursor: its position across the snapshots minus
    // the latest snapshot gives a frame offset, which the frame duration turns into milliseconds.
    if ( CGameTe.m_Replay.m_Playing )
    {
      int     FrameShift ;

      FrameShift = ( int )( CGameTe.m_pReplayPos.GetValue() * ( CGameTe.m_Replay.m_NbSnapShot - 2 ) - CGameTe.m_Replay.m_MaxCurrentSnapShot ) ;
      Time += ( int )( FrameShift * CGameSys.m_SecondByFrame * 1000 ) ;
    }
    m_MatchTimeBlinking = m_BlinkTime && ( Time % es_Court_MaxX < 500 ) ;
    Time /= 60000 ;

    // Strings are rebuilt only when the minute changes; m_MatchTimeBlink is the same text with the
    // colon replaced by a space, for the blink phase.
    if ( Time != m_PrevDrawTime )
    {
      m_PrevDrawTime = Time ;
      m_MatchTime = ( ( char )( Time / 60 + '0' ) ).ToString() ;
      m_MatchTime += ':' ;
      m_MatchTime += ( char ) ( ( Time / es_Net_PoleWidth % 6 ) + '0' ) ;
      m_MatchTime += ( char ) ( ( Time % es_Net_PoleWidth ) + '0' ) ;
      m_MatchTimeBlink = m_MatchTime.Replace( ':', ' ' ) ;
    }
  }



  /// <summary>
  /// Holds 35 statistics for one side, by slot number; the INI Save gives each slot its meaning.
  /// </summary>
  internal class CStat
  {
    internal CTooFloat[]         m_Stat = new CTooFloat[ 35 ] ;

    internal void  Clear()
    {
      CArray.Clear( m_Stat ) ;
    }



    /// <summary>
    /// Writes every slot in order; Load reads them back in that same order, so both depend on the
    /// array length staying the same.
    /// </summary>
    internal void  Save( CTooFile Fp )
    {
      uint        i ;

      for ( i = 0; i < m_Stat.Length; i++ )
      {
        Fp.WriteTF( m_Stat[ i ] ) ;
      }
    }



    internal void  Load( CTooFile Fp )
    {
      uint      i ;

      for ( i = 0; i < m_Stat.Length; i++ )
      {
        m_Stat[ i ] = Fp.ReadTF() ;
      }
    }



    internal void  CopyFrom( CStat Other )
    {
      uint      i ;

      for ( i = 0; i < m_Stat.Length; i++ )
      {
        m_Stat[ i ] = Other.m_Stat[ i ] ;
      }
    }



    /// <summary>
    /// Rounds to the nearest whole percent and returns 0 when Total is 0; for example, 2 of 3 gives
    /// .5 + 66.67, truncated to 67.
    /// </summary>
    internal int GetPercent( float Part, float Total )
    {
      return ( Total == 0f ) ? 0 : ( int )( .5f + 100f * Part / Total ) ;
    }



    internal string PrintPercent( float Part, float Total )
    {
      return string.Format( "{0:g} / {1:g} = {2:D}%", Part, Total, GetPercent( Part, Total ) ) ;
    }



    internal void PrintPercent( string Section, string Entry, float Part, float Total )
    {
      string    Str ;

      Str = string.Format( "{0:g} / {1:g} = {2:D}%", Part, Total, GetPercent( Part, Total ) ) ;
      CToo.m_Ini.SetValue( Section, Entry, Str ) ;
    }



    private static readonly string[]        m_RallyLengthEntry = new string[3]
                                            { "ShortRallyWon", "MediumRallyWon", "LongRallyWon" } ;
    /// <summary>
    /// Writes this side's stats to an INI section, using Other, the opposing side, for rally totals
    /// and return points; the section name is first mapped through GetIniText.
    /// </summary>
    internal void  Save( string Section, CStat Other )
    {
      int         i ;
      int         e ;
      CTooFloat   Average ;

      Section = CMenuManagerSys.GetIniText( Section ) ;

      PrintPercent( Section, "1stServe",    m_Stat[ 0 ].GetInt(), m_Stat[ 2 ].GetInt() ) ;
      CToo.m_Ini.SetValue( Section, "FastestServe", ( double )m_Stat[  5 ].GetIntRounded() ) ;
      // Each speed is also written under a "Us" key after scaling by CTF.Pm(621).
      CToo.m_Ini.SetValue( Section, "FastestServeUs", ( double )( m_Stat[ 5 ] * CTF.Pm( 621 ) ).GetIntRounded() ) ;

      // An average divides a sum by a count and gives 0 when the count slot tests false, so it
      // never divides by zero.
      Average = m_Stat[ 0 ] ? m_Stat[  6 ] / m_Stat[ 0 ] : ( CTooFloat )0 ;
      CToo.m_Ini.SetValue( Section, "Avr1stServeSpeed", ( double )Average.GetIntRounded() ) ;
      CToo.m_Ini.SetValue( Section, "Avr1stServeSpeedUs", ( double )( Average * CTF.Pm( 621 ) ).GetIntRounded() ) ;
      Average = m_Stat[ 3 ] ? m_Stat[ 7 ] / m_Stat[ 3 ] : ( CTooFloat )0 ;
      CToo.m_Ini.SetValue( Section, "Avr2ndServeSpeed", ( double )Average.GetIntRounded() ) ;
      CToo.m_Ini.SetValue( Section, "Avr2ndServeSpeedUs", ( double )( Average * CTF.Pm( 621 ) ).GetIntRounded() ) ;
      CToo.m_Ini.SetValue( Section, "Ace", ( double )m_Stat[ 8 ].GetInt() ) ;
      CToo.m_Ini.SetValue( Section, "DoubleFault", ( double )m_Stat[ 9 ].GetInt() ) ;
      PrintPercent( Section, "Win1stServe", ( float )m_Stat[ 1 ].GetInt(), ( float )m_Stat[ 0 ].GetInt() ) ;
      // Slot 9 is the value written as DoubleFault, so double faults count among second-serve
      // points played.
      PrintPercent( Section, "Win2ndServe", m_Stat[ 4 ].GetInt(), ( m_Stat[ 3 ] + m_Stat[ 9 ] ).GetInt() ) ;
      CToo.m_Ini.SetValue( Section, "Winner", ( double )m_Stat[ 10 ].GetInt() ) ;
      CToo.m_Ini.SetValue( Section, "ForcedError", ( double )m_Stat[ 11 ].GetInt() ) ;
      CToo.m_Ini.SetValue( Section, "UnforcedError", ( double )m_Stat[ 12 ].GetInt() ) ;
      PrintPercent( Section, "BreakPoint", ( float )m_Stat[ 13 ].GetInt(), ( float )m_Stat[ 14 ].GetInt() ) ;
      PrintPercent( Section, "NetApproach", ( float )m_Stat[ 15 ].GetInt(), ( float )m_Stat[ 16 ].GetInt() ) ;
      CToo.m_Ini.SetValue( Section, "TotalPoint", ( double )m_Stat[ 19 ].GetInt() ) ;

      // The rally-length thresholds 4 and 8 go to the shared Intern section, rewritten on each
      // call.
      CToo.m_Ini.SetValue( "Intern", "ShortRallyLength", 4ul ) ;
      CToo.m_Ini.SetValue( "Intern", "MediumRallyLength", 8ul ) ;

      // Each rally bucket is this side's wins over both sides' wins in slots 24 to 26; for
      // example, 6 won against 4 for Other gives 60%.
      for ( i = 0; i < 3 ; i++ )
      {
        PrintPercent( Section, m_RallyLengthEntry[ i ], m_Stat[ 24 + i ].GetInt(), ( m_Stat[ 24 + i ] + Other.m_Stat[ 24 + i ] ).GetInt() ) ;
      }

      CToo.m_Ini.SetValue( Section, "SetPointSaved", ( double )m_Stat[ 27 ].GetInt() ) ;
      CToo.m_Ini.SetValue( Section, "MatchPointSaved", ( double )m_Stat[ 28 ].GetInt() ) ;
      CToo.m_Ini.SetValue( Section, "ReturnWinner", ( double )m_Stat[ 29 ].GetInt() ) ;

      {
        // i is the points the other side served (slots 0, 3 and 9) and e the ones it won (slots 1
        // and 4), so i - e are points won on return. Example: 50 served with 28 won gives 22 / 50
        // = 44%.
        i = ( Other.m_Stat[ 0 ] + Other.m_Stat[ 3 ] + Other.m_Stat[ 9 ] ).GetInt() ;
        e = ( Other.m_Stat[ 1 ] + Other.m_Stat[ 4 ] ).GetInt() ;
        PrintPercent( Section, "PointWonOnReturn", ( float )( i - e ), ( float )i ) ;
      }
      PrintPercent( Section, "GameWithBreakPoint", ( float )m_Stat[ 13 ].GetInt(), ( float )m_Stat[ 30 ].GetInt() ) ;

      // Average strikes per rally with one decimal, or "0" when slot 34 is zero.
      CToo.m_Ini.SetValue( Section, "RallyLength", m_Stat[ 34 ] ? ( m_Stat[ 33 ] / m_Stat[ 34 ] ).GetFloatChecked().ToString( "0.#" ) : "0" ) ;
    }
  }



  internal class SExportStat
  {
    internal enum EMode
    {
      e_Normal,
      e_Percent,
      e_Average,
      e_SingleValue,
    }

    internal string       Name ;
    internal EMode        Mode ;
    internal bool         Speed ;
    internal EMatchStat   Num ;
    internal EMatchStat   Other ;
  }



  /// <summary>
  /// CopyFrom copies RenderSide through Set, so each SCam keeps its own CSide object.
  /// </summary>
  internal class  SCam
  {
    internal float    Angle, Height, Dist, Focal ;
    internal CSide    RenderSide = new CSide() ;

    internal void  CopyFrom( SCam Other )
    {
      Angle = Other.Angle ;
      Height = Other.Height ;
      Dist = Other.Dist ;
      Focal = Other.Focal ;
      RenderSide.Set( ( int )Other.RenderSide ) ;
    }
  }



  internal class   SObject
  {
    internal CObject3D pObj;
    internal float      Side;
    internal int        Lod;
    internal int        ShadowLod;
    internal bool       OnlyFor3D;
    internal bool       OnlyFor3dIfOnBackSide;
  }



  /// <summary>
  /// Clear resets only LastSureFrame; the two input counters keep their values.
  /// </summary>
  internal class CPredictionProcess
  {
    internal int    NbFrameWithSameInputOnX ;
    internal int    NbFrameWithSameInputOnY ;
    internal int    LastSureFrame ;

    internal void  Clear()
    {
      LastSureFrame = 0 ;
    }
  }



  /// <summary>
  /// Swaps an object's main texture for a skin named in the INI, keeping the material's own texture
  /// as a fallback.
  /// </summary>
  internal class CSkin
  {
    internal Texture        m_Base ;
    internal Texture2D      m_Current ;
    internal bool           m_CurrentIsAsset ;
    internal string         m_LastName = "<NotInitialized>" ;

    internal void  Set( CObject3D Obj, string Section, string Entry, string DefaultSkin = null )
    {
      string      Name ;

      // The material's first texture is kept as the base, and its file name is reused in every
      // skin path.
      if ( m_Base == null )
      {
        m_Base = Obj.m_Material.mainTexture ;
      }

      Name = CToo.m_Ini.GetString( Section, Entry, null ) ;
      // Reloads only when the INI name changes. The starting "<NotInitialized>" differs from a
      // null name, so a first call with no INI entry still loads DefaultSkin.
      if ( Name != m_LastName )
      {
        bool       Input = true ;
        // The previous texture is freed before loading, passing whether it came from an asset.
        CToo.Free( ref m_Current, m_CurrentIsAsset ) ;
        m_LastName = Name ;
        // With no INI entry DefaultSkin is used and loaded with Input false; with neither, nothing
        // is loaded and the base texture is shown.
        if ( Name == null )
        {
          Name = DefaultSkin ;
          Input = false ;
        }
        if ( Name != null )
        {
          // Path form: Models/Textures/<skin name>/<base texture's file name>.
          m_Current = CTooFile.LoadTexture( "Models/Textures/" + Name + '/' + CTooFile.GetName( m_Base.name ), Input ) ;
          m_CurrentIsAsset = CTooFile.m_LastFileIsAnAsset ;
        }
      }
      Obj.m_Material.mainTexture = ( m_Current != null ) ? m_Current : m_Base ;
    }



    /// <summary>
    /// Clears the base reference so the next Set reads it again from the material.
    /// </summary>
    internal void Uninit()
    {
      m_Base = null ;
      CToo.Free( ref m_Current, m_CurrentIsAsset ) ;
      m_LastName = null ;
    }
  }
}
