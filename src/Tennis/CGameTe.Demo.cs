/*
 * Handles the tennis game's demo files, match logs, online ranking backup, skip-ahead playback and
 * sound routing, mostly through static state shared with the rest of the partial game class. A
 * demo is written by DemoStartRecording and read back by DemoOpen in the same order: header, build
 * byte, sub-build, court state from the court object, then the three random seed words, then a
 * saved match when the match was resumed. DemoClose finishes a recording and may rename the file
 * with a timestamp, team names and set scores. During skipping, SetSkipping hides player objects
 * and PlaySound mutes effects, so replays can fast-forward without visible or audible output.
 */
using System.IO;
using UnityEngine;

//-------------------------------------------------------------------
internal partial class CGameTe:CGame
{
//-------------------------------------------------------------------
internal static CNetwork m_Network = new CNetwork();
//-------------------------------------------------------------------
internal static CCourt m_Court = new CCourt();
/// <summary>
/// Second court used when the main court is running a prediction; PlaySound reads ball speed from
/// it while m_Court.m_InPred is true.
/// </summary>
internal static CCourt m_pPredCourt = new CCourt();
//-------------------------------------------------------------------
internal static CReplay m_Replay = new CReplay();
//-------------------------------------------------------------------
internal static int[] m_SwappedInput = new int[9];
//-------------------------------------------------------------------
internal static int m_LastSoundSubNum = -1;
internal static int m_PreviousInputModifier = 0;
//-------------------------------------------------------------------
internal static EAnimation m_MenuStrikeAnim = EAnimation.e_Idle;
//-------------------------------------------------------------------
internal class CSprite
{
 /// <summary>
 /// After SetTexture, holds normalized 0..1 UV coordinates, not pixels.
 /// </summary>
 internal Texture2D m_Texture;
 internal Rect m_TexCoord;
 internal Vector2 m_Hotspot;

 /// <summary>
 /// On-screen size at a 720-pixel-high reference screen; if left at zero it takes the pixel size of
 /// the texture rectangle.
 /// </summary>
 internal Vector2 m_Realsize;


 //---------------------------------------------------------------------------
 internal void SetTexture(Texture2D Tex)
 {
  // Must read the size before the division below, because afterwards m_TexCoord is in normalized
  // units.
  if(m_Realsize.x == 0.0f) m_Realsize = m_TexCoord.size;
  m_Texture = Tex;
  // Converts pixel coordinates to normalized UVs, so SetTexture must run only once per sprite; a
  // second call would divide again.
  m_TexCoord.x /= Tex.width;
  m_TexCoord.width /= Tex.width;
  m_TexCoord.y /= Tex.height;
  m_TexCoord.height /= Tex.height;
 }
 //---------------------------------------------------------------------------
 internal void Draw(Vector2 Pos, float Scaling = 1.0f)
 {
  // Scales against a 720-pixel reference height, so on a 1080-pixel screen a Scaling of 1 becomes
  // 1.5.
  Scaling *= Screen.height/720.0f;

  // Callers give Pos with y counted from the bottom, while GUI drawing counts y from the top.
  Pos.y = Screen.height-Pos.y;
  Rect Rec = new Rect{position = Pos-m_Hotspot*Scaling, size = m_Realsize*Scaling};
  GUI.DrawTextureWithTexCoords(Rec, m_Texture, m_TexCoord);
 }
}

/// <summary>
/// e_Nb is a count, used as the size of m_Sprite below.
/// </summary>
internal enum ESprite {e_BallArrow, e_PlayerArrow, e_Nb}
internal static CSprite[] m_Sprite = new CSprite[(int)ESprite.e_Nb];

//-------------------------------------------------------------------
internal static CMenuManagerTe m_MenuManager = new CMenuManagerTe();

internal static CTooIni m_pModelIni = null;

/// <summary>
/// Each entry names an ini section, entry, value and the sub-build it belongs to.
/// </summary>
internal static CGameSys.SIniUpdate[] m_IniUpdate = {
	new CGameSys.SIniUpdate{SubBuild = 20200320, Section = "WT_NewGame", Entry = "PointClub", Value = "40"},
	new CGameSys.SIniUpdate{SubBuild = 20200320, Section = "WT_NewGame", Entry = "PointJunior", Value = "30"},
	new CGameSys.SIniUpdate{SubBuild = 20200320, Section = "WT_NewGame", Entry = "PointPro", Value = "20"},
	new CGameSys.SIniUpdate{SubBuild = 20200320, Section = "WT_NewGame", Entry = "PointMaster", Value = "10"},
	new CGameSys.SIniUpdate{SubBuild = 20201118, Section = "WT_Static", Entry = "WomanServeCoeff", Value = "0.81"}, 
	// Network
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "OverrideIp", Value = "0"},
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "Port", Value = "0"},
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "MaxPing", Value = "0"},
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "TagLine", Value = "0"},
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "Preview", Value = "0"},
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "Tiredness", Value = "0"},
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "SkillMode", Value = "0"},
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "Lag", Value = "0"},
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "ServerPort", Value = "0"},
	new CGameSys.SIniUpdate{SubBuild = 20210121, Section = "Network", Entry = "DistantIP", Value = "0"}
	};

internal static int m_MyBadWhenGaveUp = 0;
internal static int m_NewPause = -1;

//-------------------------------------------------------------------
internal static CMenu m_pMenuTimeOff = null;

//-------------------------------------------------------------------
// For Split Screen
internal static CCamTe[] m_CamSplit3D = CArray.New<CCamTe>(2);

//-------------------------------------------------------------------
internal static CCamTe m_Cam3D = new CCamTe();
internal static float m_CameraSpeed = 1.0f;

//-------------------------------------------------------------------
internal static bool m_AllowQuitting = false;

//-------------------------------------------------------------------
internal static string[] m_JoyIniString =
{
	"Up", "AnalogAxeNeg 2",
	"Down", "AnalogAxePos 2",
	"Left", "AnalogAxeNeg 1",
	"Right", "AnalogAxePos 1",
	"MenuAction", "Button 1",
	"MenuBack", "Button 2",
	"MenuLower", "Button 3",
	"MenuRaise", "Button 4",
	"MenuOpen", "Button 7",
	"Gesture1", "Button 8 + AnalogAxeNeg 1",
	"Gesture2", "Button 8 + AnalogAxeNeg 2",
	"Gesture3", "Button 8 + AnalogAxePos 1",
	"Gesture4", "Button 8 + AnalogAxePos 2",
	"Strike1", "Button 1",
	"Strike2", "Button 2",
	"Strike3", "Button 1 + AnalogAxePos 2",
	"Strike4", "Button 3",
	"Strike5", "Button 4",
	"Strike6", "Button 5",
	"Strike7", "Button 1 + Button 6",
	"Strike8", "Button 2 + Button 6",
	"Strike9", "Button 3 + Button 6",
	"ServeSlice", "AnalogAxeNeg 2",
	"ServeTopspin", "AnalogAxePos 2",
	"ServeNormal", "Button 1",
	"ServeSafe", "Button 3",
	"ServeStrong", "Button 1 + Button 6"
};
//-------------------------------------------------------------------
internal static string[] m_KeyIniString =
{
	"Up", "UpArrow",
	"Down", "DownArrow",
	"Left", "LeftArrow",
	"Right", "RightArrow",
	"MenuAction", "LeftAlt",
	"MenuBack", "LeftControl",
	"MenuLower", "X",
	"MenuRaise", "C",
	"MenuOpen", "Return",
	"Gesture1", "X+LeftArrow",
	"Gesture2", "X+UpArrow",
	"Gesture3", "X+RightArrow",
	"Gesture4", "X+DownArrow",
	"Strike1", "LeftAlt",
	"Strike2", "LeftAlt+UpArrow",
	"Strike3", "LeftAlt+DownArrow",
	"Strike4", "LeftControl",
	"Strike5", "LeftControl+UpArrow",
	"Strike6", "LeftControl+DownArrow",
	"Strike7", "LeftAlt+LeftControl",
	"Strike8", "LeftAlt+LeftControl+UpArrow",
	"Strike9", "LeftAlt+LeftControl+DownArrow",
	"ServeSlice", "UpArrow",
	"ServeTopspin", "DownArrow",
	"ServeNormal", "LeftAlt",
	"ServeSafe", "LeftControl",
	"ServeStrong", "LeftAlt+LeftControl"
};

private static string m_DevInfo = string.Empty;
private static string[] m_ModdedFileForReport = {"Ini/TourCategory.ATP.ini", "Ini/Tour.ATP.ini", "Ini/Players.ATP.ini"};
//-------------------------------------------------------------------
internal static System.Threading.AutoResetEvent m_WaitForMainThread = new System.Threading.AutoResetEvent(false);
internal static System.Threading.AutoResetEvent m_WaitForTourThread = new System.Threading.AutoResetEvent(false);
private static CRandom m_RandomBak = new CRandom();

//-------------------------------------------------------------------
public override void BackupElo(int Elo, int NbGame, int NbGiveUp, bool AntiCheater = false, bool OnConnection = false, bool OnStart = false)
{
 // Elo
 Elo = Mathf.Clamp(Elo, 400, 65000);
 // Capping at 65000 keeps each value within 16 bits, so the four-hex-digit fields of the server
 // message below never overflow.
 NbGame = Mathf.Min(65000, NbGame);
 NbGiveUp = Mathf.Min(65000, NbGiveUp);
 // When AntiCheater is true, nothing is written to the ini and the automatic Elo penalty flag is
 // left unchanged.
 if(AntiCheater == false)
 {
  // Check value stored beside the ranking: with Elo 1000, NbGame 5 and NbGiveUp 1 the product step
  // gives 1001*6+1 = 6007, kept to 16 bits, then XORed with a fixed mask.
  int Mana = ((Elo+1)*(NbGame+1)+NbGiveUp)&0xFFFF;
  Mana ^= 0x1238;
  m_Ini.SetValue("OnlineRanking", "Elo", Elo);
  m_Ini.SetValue("OnlineRanking", "NbGame", NbGame);
  m_Ini.SetValue("OnlineRanking", "NbGiveUp", NbGiveUp);
  m_Ini.SetValue("OnlineRanking", "Mana", Mana);
  m_Ini.SetValue("OnlineRanking", "Level", CNetwork.GetOnlineLevel(Elo, NbGame));
  // Copies the just-updated OnlineRanking section into the profile file, so the values survive
  // outside the main ini.
  CMenuManagerSys.BackupIniSection("OnlineRanking", "Profiles/Mana.dat", false, null, false, true, false, true);

  // No Elo Penalty
  m_AutoEloPenalty = false;
 }

 // Send alive message to server
 // State: 16 bits
 // 15-8   new level player 1 or 2
 // 7-4  old level
 // 3-0  new level, XOR old level, XOR (0x77+Num)
 if(OnConnection == false)
 {
  int PlayerLevel = 0;
  if(OnStart == false)		// To avoid too much line, we give level only at the end
   for(int Num = 0; Num<4; Num++)
   {
    CPlayer Player = m_Court.m_Player[Num];
    // Slots with no soul or no loaded level contribute nothing, so their byte of PlayerLevel stays
    // zero.
    if(Player.m_Info.Soul == 0 || Player.m_LoadedLevel == 0) continue;
    int NewLevel = Player.m_LoadedLevel ^ (0x77 + Player.m_Num);
    // Only players whose decoded level differs from their info level are reported; each player
    // takes the byte selected by m_Num times 8, e.g. player 1 with old level 3 and new level 5
    // gives 0x35 shifted to 0x3500.
    if(NewLevel != Player.m_Info.Level)
     PlayerLevel |= ((Player.m_Info.Level<<4) + NewLevel) << (Player.m_Num << 3);
   }
  int MyXor = 0x4321;
  // Elo, NbGame and NbGiveUp are each XORed with the same mask and printed as four hex digits,
  // giving a twelve-digit State field; Ac is 2 for AntiCheater and 0 otherwise.
  string Url = $"http://game-server.example/tennis/online/TE4_SessionAlive.php?kc={m_UserCode}&emc={CNetworkSys.m_EmailCode:X}&State={Elo^MyXor:X4}{NbGame^MyXor:X4}{NbGiveUp^MyXor:X4}&Ac={(AntiCheater?2:0)}&s={m_Court.m_Player[m_Court.m_LocalPlayer[0]].m_InfoBnk.Style:D}&ll={PlayerLevel:X}";

  // Asynchronous call; BackupElo returns without waiting for a reply.
  CInternet.LoadUrlAsync(Url);
 }
}
//-------------------------------------------------------------------
internal static void CancelEloPenalty()
{
	// Reads the stored ranking rather than the current in-memory values, so the refund is applied
	// to what was last saved.
	int Elo = m_Ini.GetInt("OnlineRanking", "Elo", 1000, true);
	int NbGame = m_Ini.GetInt("OnlineRanking", "NbGame", 0, true);
	int NbGiveUp = m_Ini.GetInt("OnlineRanking", "NbGiveUp", 0, true);

	int QuitPenalty = m_Ini.GetInt("NW_Intern", "QuitPenalty", 0, true);
	if(QuitPenalty != 0)
	{
		// The penalty amount stored earlier is added back to Elo and then cleared, so calling this
		// twice refunds only once.
		Elo += QuitPenalty;
		m_Ini.SetValue("NW_Intern", "QuitPenalty", 0);
		// We want to save this cancellation immediately, because 'Elo' might not be the penalized Elo and backup would overwrite
		m_pCurrent.BackupElo(Elo, NbGame, NbGiveUp-1);
	}
	// Cleared whether or not a penalty was pending.
	m_CancelEloPenalty = false;
}
//-------------------------------------------------------------------
internal static string GetMatchLogName(bool InTour, out int LogNum, bool CheckIfExist=false)
{
	string Name, FileName;
	int LogMin;
	LogNum = 1;
	CTooFile MyFile = null;
	// Tour logs get one file per human player and game session; training logs are numbered and
	// located by a search over existing files.
	if(InTour == true)
	{
		if((m_Trial && !CGlobal.m_TrialTour) || m_Tour.IsInitialized()==false || m_Tour.GetHumanBnk(0)==null)
			Name = "<none>";
		else
		{
			Name = m_Tour.GetHumanBnk(0).Name;
			FileName = "MatchLog - ";
			LogMin = FileName.Length;
			// Keeps only ASCII letters, digits and spaces, so "A.B. Test" becomes "AB Test" in the
			// file name.
			for(int i=0; i<Name.Length; i++)
			{
				char Car = Name[i];
				if((Car >= 'a' && Car <= 'z') || (Car >= 'A' && Car <= 'Z') || (Car >= '0' && Car <= '9') || Car == ' ')
					FileName += Car;
			}
			// The session id is written as eight hex digits, so each tour session gets its own log
			// file.
			FileName += string.Format(" [{0:X8}].html", m_Tour.m_Global.GameSID);
			Name = AddPathToProfile(FileName, m_Tour.m_WTA ? "WTA" : null);
		}
	}
	else
	{
		// Finds the highest-numbered existing training log, assuming the files are numbered
		// contiguously from 001: LogNum doubles while files exist, then a binary search runs
		// between the last existing number (LogMin) and the first missing one (LogMax).
		bool NotOpenedYet = true;
		LogMin = 0;
		int LogMax = 0;
		while(true)
		{
			FileName = string.Format("MatchLog - TrainingClub.{0:D3}.html", LogNum);
			Name = AddPathToProfile(FileName);
			MyFile = CTooFile.Open(Name, FileAccess.Read, true);
			if(NotOpenedYet == false)
			{
				if(MyFile != null)	LogMin = LogNum;
				else									LogMax = LogNum;
			}
			else
			{
				// First phase: every existing file doubles LogNum; the first missing one fixes
				// LogMax and switches to bisection.
				if(MyFile != null)	LogMin = LogNum;
				else
				{
					NotOpenedYet = false;
					LogMax = LogNum;
					// No 001 file at all: the method returns the name for 001 even though that
					// file does not exist.
					if(LogNum == 1) break;
				}
			}
			if(MyFile != null) MyFile.Close();
			MyFile = null;
			if(NotOpenedYet == true)
				LogNum *= 2;
			else
			{
				// Trace with files 001..005: 1, 2 and 4 exist, 8 is missing; Mid 6 is missing, Mid
				// 5 exists, then Mid (5+6)/2 = 5 equals LogNum and the loop stops on file 005.
				int Mid = (LogMin+LogMax)/2;
				if(Mid == LogNum) break;
				LogNum = Mid;
			}
		}
	}
	// With CheckIfExist, a missing file yields null instead of a name.
	if(CheckIfExist == true && CTooFile.Exist(Name, true)==false) return null;
	return Name;
}
//-------------------------------------------------------------------
internal static bool DemoOpen(out int StadiumNum, out int GroundNum, bool CheckOnly = false)
{
 StadiumNum = -1;
 GroundNum = 0;
 // Tries the name as given, then prefixed with the data and demo folders, then with ".dmo" added;
 // m_DemoName keeps the last form tried, even on failure.
 m_pDemoFile = CTooFile.Open(m_DemoName, FileAccess.Read, true);
 if(m_pDemoFile == null)
 {
	 // Try by specifying the full path
	 m_DemoName = m_DataFolder+es_DemoFolder + m_DemoName;
	 m_pDemoFile = CTooFile.Open(m_DemoName, FileAccess.Read, true);
	 if(m_pDemoFile == null)
	 {
		 m_DemoName += ".dmo";
		 m_pDemoFile = CTooFile.Open(m_DemoName, FileAccess.Read, true);
	 }
 }
 if(m_pDemoFile == null)
 {
  if(CheckOnly == false)
   Debug.LogWarningFormat("Warning: can't find Demo file '{0}'\n", m_DemoName);
  m_DemoMode = EDemoMode.e_NoDemo;
  // Clears the play request so later matches run as normal matches instead of trying this demo
  // again.
  m_Ini.SetValue("Intern", "RecordPlay", "");	// nor asked again: the next matches are plain ones, recorded
  return false;
 }

 try
 {
  string Header = m_pDemoFile.ReadString();
  if(Header != es_DemoHeader)
  {
	  if(CheckOnly == false || m_pDevMode.GetBool() == true)
		Debug.LogWarningFormat("Error: DemoFile '{0}' is not in good format\n", m_DemoName);
   // Without CheckOnly, m_DemoMode is not changed here.
   if(CheckOnly == true) m_DemoMode = EDemoMode.e_NoDemo;
   m_pDemoFile.Close();
   m_pDemoFile = null;
   return false;
  }

  int Build = m_pDemoFile.ReadByte();
  uint SubBuild = m_pDemoFile.ReadUInt();
  
  // A different build byte is fatal only in CheckOnly mode; a different sub-build alone is
  // accepted in both modes, and playback only logs it.
  m_DemoDifferentBuild = (Build != 56);
  if(Build != 56 || SubBuild != CGlobal.es_GameSubBuild)
  {
	  if(CheckOnly == true)
	  {
		  if(Build != 56)
		  {
			  m_pDemoFile.Close();
			  m_pDemoFile = null;
			  return false;
		  }
	  }
	  else Debug.LogFormat("Info: going to play a demo with a different Build or SubBuild (demo = {0:D}.{1:D})\n", Build, SubBuild);
  }
  // CheckOnly validates the header and build, then closes the file; no court or random state is
  // touched.
  if(CheckOnly == true)
  {
   m_pDemoFile.Close();
   m_pDemoFile = null;
   return true;
  }

  // The court must read its part before the seeds, matching the write order in DemoStartRecording.
  StadiumNum = m_Court.DemoStartPlaying(m_pDemoFile);
  GroundNum = m_Court.m_Num;

  // Restoring the three seed words makes the random sequence match the one used while recording.
  m_Random.m_s1 = m_pDemoFile.ReadUInt();
  m_Random.m_s2 = m_pDemoFile.ReadUInt();
  m_Random.m_s3 = m_pDemoFile.ReadUInt();
  Debug.LogFormat("\tStarted Demo '{0}' with Seed = {1:X8} {2:X8} {3:X8}\n", m_DemoName, m_Random.m_s1, m_Random.m_s2, m_Random.m_s3);
 }
 catch(System.Exception e)
 {
  Debug.LogErrorFormat("Error: The demo file '{0}' is likely corrupted ! (=> {1})\n", m_DemoName, e);
  // On a read error the stadium, ground and court number are all set to 1, so callers still get
  // usable indices.
  StadiumNum = GroundNum = m_Court.m_Num = 1;
  return false;
 }
 return true;
}
//-------------------------------------------------------------------
internal static bool DemoOpen(bool CheckOnly = false)
{
 int StadiumNum, GroundNum;
 return DemoOpen(out StadiumNum, out GroundNum, CheckOnly);
}
//-------------------------------------------------------------------
internal static bool DemoStartRecording()
{
 // A file left open here is reported, then closed before a new recording starts.
 CAssert.Check(m_pDemoFile == null, "Demo File wasn't close ?!");
 if(m_pDemoFile != null) m_pDemoFile.Close();

 m_DemoName = m_DataFolder+es_DemoFolder;
 CTooFile.CreateDir(m_DemoName);
 m_DemoName += "LastGame.dmo";

 // Recording modes at or above this value create the file with extra parameters; other modes use
 // the default Create.
 if(m_AutoRecord >= EAutoRecord.e_AR_AllGamesResumableVSFuku)
 	m_pDemoFile = CTooFile.Create(m_DemoName, false, FileAccess.Write, 0, 21600);
 else
 	m_pDemoFile = CTooFile.Create(m_DemoName);
 if(m_pDemoFile == null)
 {
  Debug.LogWarningFormat("Warning: can't create Demo file '{0}'\n", m_DemoName);
  m_DemoMode = EDemoMode.e_NoDemo;
  return false;
 }
 m_DemoMode = EDemoMode.e_Recording;

 // Write order is the format DemoOpen reads back: header, build byte, sub-build, court data, three
 // seed words.
 m_pDemoFile.WriteString(es_DemoHeader);
 m_pDemoFile.WriteByte(56);
 m_pDemoFile.WriteUInt(CGlobal.es_GameSubBuild);
 
 m_Court.DemoStartRecording(m_pDemoFile);
 m_pDemoFile.WriteUInt(m_Random.m_s1);
 m_pDemoFile.WriteUInt(m_Random.m_s2);
 m_pDemoFile.WriteUInt(m_Random.m_s3);
 Debug.LogFormat("\tDemo Seed = {0:X8} {1:X8} {2:X8}\n", m_Random.m_s1, m_Random.m_s2, m_Random.m_s3);
 
 // Warning, this should always be the end of file
 if(m_Court.m_ResumedMatch == true)
 {
   // The saved match is written last, so readers find it after the seeds at the end of the file.
   m_Tour.SaveMatch(m_pDemoFile);
 }
  
 
 return true;
}
//-------------------------------------------------------------------
internal void DemoClose()
{
 if(m_pDemoFile != null)
 {
  if(m_DemoMode == EDemoMode.e_Recording)		// we won't have to record again => but it won't stop yet for match
  {
   // Gives the court a final recording call before the file is closed.
   m_Court.DemoRecording(true);
   m_pDemoFile.Close();
   m_pDemoFile = null;
   // In e_AR_LastGameOnly mode the file stays LastGame.dmo and is overwritten by the next
   // recording.
   if(m_AutoRecord != EAutoRecord.e_AR_LastGameOnly)
   {
    System.DateTime Now = System.DateTime.Now;
    string DateName = CTooFile.PutName(m_DemoName, string.Empty);
    // Builds "year-month-day.hour-minute - team A vs team B"; '/' in team names would act as a
    // path separator, so it becomes '&'.
    DateName += string.Format("{0:D4}-{1:D2}-{2:D2}.{3:D2}-{4:D2} - {5} vs {6}", Now.Year, Now.Month, Now.Day, Now.Hour, Now.Minute, m_Court.m_TeamName[0], m_Court.m_TeamName[1]).Replace('/','&');
    // Appends one "games-games" pair per set played, such as " 6-4 3-6", only when m_Match is
    // nonzero.
    if(m_Court.m_Match != 0) for(int i=0; i<=m_Court.m_SetNum; i++) DateName += string.Format(" {0:D}-{1:D}", m_Court.m_Score[i][0], m_Court.m_Score[i][1]);
    DateName += ".dmo";

    CTooFile.Rename(m_DemoName, DateName);
    m_DemoName = DateName;
   }
  }
  else
  {
   m_pDemoFile.Close();
   m_pDemoFile = null;
  }
 }
 // Reached in every case, so after DemoClose the game is never in recording or playing mode.
 m_DemoMode = EDemoMode.e_NoDemo;
}
//-------------------------------------------------------------------

internal static void SetSkipping(ESkippingDemoPlay Mode)
{
	// Repeated calls with the same mode do nothing, so objects are not shown or hidden twice.
	if(Mode == m_SkippingTo) return;
	m_SkippingTo = Mode;

	// Players are visible only when no skip is active; any skip mode hides their objects and
	// skinned mesh layers.
	bool Active = (m_SkippingTo == ESkippingDemoPlay.e_SDP_None);
	for(int Num = 0; Num < 4; Num++)
	{
		CPlayer Player = m_Court.m_Player[Num];
		if(Player.m_Info.Soul == 0) continue;
		if(Active == true)
		{
			// Racket transform and animator mirroring are reset only when players become visible
			// again.
			if(Player.m_pBoneRacket != null)
				Player.SetRacketBaseTransform();
		}
		Player.m_Obj.SetActive(Active);
		Player.m_SkinMeshLayer.m_Obj.SetActive(Active);
		if(Active == true)
		 Player.SetAnimatorMirroring(false);
	}
	// Crowd applause is stopped while skipping.
	if(Active == false) m_Court.m_Stadium.SetApplauding(0.0f, true);
}
//-------------------------------------------------------------------
internal static void SkipTo(ESkippingDemoPlay Mode, bool Replay = false, bool AutoSkip = false, bool SkipWaitingTime = false, EImportantPoint ImportantPoint = EImportantPoint.e_IP_None)
{
 // e_SDP_UpdateParameters changes only the important-point settings below, leaving the current
 // skip mode, pause, time scale and message untouched.
 if(Mode != ESkippingDemoPlay.e_SDP_UpdateParameters)
 {
  SetSkipping(Mode);
  m_pCurrent.SetPause(false, 1);
  m_TimeScale = 1.0f;
	m_AutoSkippingTo = ESkippingDemoPlay.e_SDP_None;
  m_Ini.SetValue("Intern", "IG_Message", -1);
 }
 switch(Mode)
 {
 case ESkippingDemoPlay.e_SDP_Point:
  // Stores the counter value at the start of the skip: total points, total games of the current
  // set, or the set index, depending on the mode.
  m_SkippingFrom = m_Court.m_Points[0]+m_Court.m_Points[1];
  break;
 case ESkippingDemoPlay.e_SDP_Game:
  m_SkippingFrom = m_Court.m_Score[m_Court.m_SetNum][0]+m_Court.m_Score[m_Court.m_SetNum][1];
  break;
 case ESkippingDemoPlay.e_SDP_Set:
  m_SkippingFrom = m_Court.m_SetNum;
  break;
 case ESkippingDemoPlay.e_SDP_UpdateParameters:
 case ESkippingDemoPlay.e_SDP_ImportantPoint:
  m_Court.m_ImportantPoint = ImportantPoint;
  m_ImportantPoint_Replay = Replay;
  m_ImportantPoint_AutoSkip = AutoSkip;
  m_SkipWaitingTime = SkipWaitingTime;
  break;
 default:
  break;
 }
}
//-------------------------------------------------------------------
internal static void UpdateMyFxVolume()
{
 // Negative settings are clamped to zero, then raised to the power 0.33, so a setting of 0.5 gives
 // about 0.80.
 m_Court.m_CrowdVolume = Mathf.Pow(Mathf.Max(m_Ini.GetFloat("Sound", "CrowdVolume", 1.0f), 0.0f), 0.33f);
 m_Court.m_GruntVolume = Mathf.Pow(Mathf.Max(m_Ini.GetFloat("Sound", "GruntVolume", 1.0f), 0.0f), 0.33f);
}
//-------------------------------------------------------------------
internal static ESoundTe PlaySound(ESoundTe n, int Pan = es_NoPan, bool Reset=true, int Flag=0, int SubNum=-1, float Volume=1.0f)
{
 // Negative sound ids are returned unchanged without playing anything.
 if((int)n < 0) return n;
 bool StartedBack = m_SoundFx;
 // While skipping, effects are muted for this call, except numbered sub-sounds when skipping by
 // point; m_SoundFx is restored at the end.
 if(m_SkippingTo != ESkippingDemoPlay.e_SDP_None)
 {
  if(SubNum == -1 || m_SkippingTo != ESkippingDemoPlay.e_SDP_Point)
   m_SoundFx = false;
 }

 if(n == ESoundTe.e_Snd_hit)
 {
  CCourt Court;
  if(m_Court.m_InPred == true) Court = m_pPredCourt; else Court = m_Court;
  // Compares squared speed with squared thresholds, so no square root is needed: a speed of 3000
  // gives 9,000,000, between 2300² and 3200², and selects the medium hit.
  CTooFloat FSpeed = CMath.Squared(Court.m_Ball.m_Speed0.x) +
                     CMath.Squared(Court.m_Ball.m_Speed0.y) + CMath.Squared(Court.m_Ball.m_Speed0.z);
  int Speed = FSpeed.GetInt();
  if(Speed < CMath.SquaredI(2300))
   n = ESoundTe.e_Snd_Hit_Soft;
  else if(Speed < CMath.SquaredI(3200))
   n = ESoundTe.e_Snd_Hit_Medium;
  else
   n = ESoundTe.e_Snd_Hit_Strong;
 }
 float GruntVolume;
 // Sound ids at or above e_Snd_Grunt_Min use the grunt volume setting instead of the Volume
 // argument.
 if((int)n >= (int)ESoundTe.e_Snd_Grunt_Min)
  GruntVolume = m_Court.m_GruntVolume;
 else
  GruntVolume = Volume;

 int TruePan;
 // Pan is mirrored when the active camera, or the first split-screen camera, has positive z, so
 // left and right follow the viewer's side of the court.
 if(Pan == es_NoPan) TruePan = 0;
 else if(((m_Court.m_SplitScreen != CCourt.ESplitScreen.e_Yes && m_Cam3D.m_Pos.z > 0)
  || (m_Court.m_SplitScreen == CCourt.ESplitScreen.e_Yes && m_CamSplit3D[0].m_Pos.z > 0))) TruePan = -Pan;
 else TruePan = Pan;
 
 ESoundTe Res = n;
 // Courts with a base sound number may swap in their own variant: with base 10 and n two after
 // e_Snd_Square, entry "Sound12" is looked up and, if present, n is shifted by 10.
 if(m_Court.m_BaseSoundNum > 0 && n >= ESoundTe.e_Snd_Square && n <= ESoundTe.e_Snd_Serve_Ostrich)
 {
  if(CGameSys.m_pFxSection.GetString("Sound"+((int)n+m_Court.m_BaseSoundNum-(int)ESoundTe.e_Snd_Square).ToString("D2"), null, true) != null)
   n = (ESoundTe)((int)n+m_Court.m_BaseSoundNum);
 }
 // Returns the sub-number actually played, kept in m_LastSoundSubNum for later calls.
 m_LastSoundSubNum = CGameSys.PlaySound(n, Reset, Flag, TruePan, SubNum, 0, GruntVolume);
 if(m_Court.m_InPred == false)
  m_Replay.AddSoundToSnapShot(n, Pan, m_LastSoundSubNum, Volume);
 m_SoundFx = StartedBack;
 // Returns the id chosen after hit selection but before any court-specific remapping.
 return Res;
}
//-------------------------------------------------------------------
public override void ResetAchievement(int PrevStatVersion)
{
 // Only stats from version 1 or earlier lose this achievement.
 if(PrevStatVersion <= 1)
 {
  Debug.LogFormat("Clearing Achievements from Version {0}", PrevStatVersion);
  CAchievements.ClearAchievement(EAchievement.e_ACH_WT_Breaker);
 }
}
//-------------------------------------------------------------------
}
//-------------------------------------------------------------------
public class CLoopAnim : MonoBehaviour
{
internal CAnimator m_Animator;

//-------------------------------------------------------------------
private void Update()
{
 // Restarts from the beginning just before the normalized time reaches 1, so the current animation
 // loops.
 if(m_Animator.GetCurrentTime(true) > 0.999f)
  m_Animator.PlayDirectNormalized(m_Animator.m_CurrentAnim, 0.0f);
}
//-------------------------------------------------------------------
}
//-------------------------------------------------------------------
