/*
 * Loads and saves the World Tour tournament bank kept in an ini file, and adds helpers for dates,
 * weeks and short player names. LoadTourIni walks the file's sections from the last one backwards
 * through m_Prev and fills STournamentBnk records through GetTourBnk. With Year 0 it defines the
 * tournament set and m_NbTournament. With a year it overlays a year file onto records matched by
 * their IniIndex. SaveTourIni rereads the target file, copies its non-tournament sections
 * unchanged, then writes every tournament in the configured sort order, with optional keys only
 * where they differ from the load defaults.
 */
using System;
using UnityEngine;

internal partial class CWorldTour
{
#region New line-by-line translation
	internal void SaveTourIni(string pTourIni) {
		int i, j, Gain;
		string Line;
		string[] GroundNames = new string[es_MaxGround];
		string Dir = CTooFile.PutName(pTourIni, string.Empty);
		// The trailing '/' is dropped so the directory handed to CreateDir, after the base path,
		// has none.
		if (CToo.GetChar(Dir, Dir.Length - 1) == '/')
			Dir = Dir.Substring(0, Dir.Length - 1);
		CTooFile.CreateDir(CTooFile.GetBasePath() + Dir);
		// The existing file is parsed before it is overwritten, so its Court and other
		// non-tournament sections can be written back.
		CTooIni Ini = new CTooIni(pTourIni, true, true);
		CTooIni.CSection Section = Ini.FindSection("Court", false, false);
		CTooIni.CEntry AnEntry = (Section != null) ? Section.m_Entry : null;
		// Court entries map a ground code to a 1-based number, and this loop inverts that: "CL =
		// 1" puts "CL" in GroundNames[0]. Numbers must lie in 1..es_MaxGround to stay inside the
		// array.
		while ( AnEntry != null ) {
			i = AnEntry.GetInt(true) - 1;
			GroundNames[i] = AnEntry.m_Name;
			AnEntry = AnEntry.m_Next as CTooIni.CEntry;
		}
		// The backup is taken before CreateText replaces the file's contents.
		CTooFile.Backup(pTourIni);
		CTooTextFile Out = CTooFile.CreateText(pTourIni, true);
		// Copy all non-tournament sections as they are
		for (CTooIni.CSection OtherSection = Ini.GetLastSection(); OtherSection != null; OtherSection = OtherSection.m_Prev as CTooIni.CSection) {
			// Tournament sections are skipped here because they are regenerated below from the
			// in-memory bank.
			if (CToo.StartsWith(OtherSection.m_Name, "Tournament", 0)) continue;
			((CTooFile)Out).WriteString(string.Format("[{0}]\r\n", OtherSection.m_Name));
			CTooIni.CEntry Entry = OtherSection.GetLastEntry();
			while ( Entry != null ) {
				// The name is left-aligned in 16 columns, then '=' and a tab, the same layout used
				// for every key written below.
				Line = string.Format("{0,-16}=\t{1}\r\n", Entry.m_Name, Entry.GetString(string.Empty, false));
				((CTooFile)Out).WriteString(Line);
				Entry = Entry.m_Prev as CTooIni.CEntry;
			}
			((CTooFile)Out).WriteString("\r\n\r\n");
		}
		ETournamentSort Sort = (ETournamentSort)CToo.m_Ini.GetInt("WT_Static", "SortTourIni", 0, true);
		// Sorting happens before numbering, so the TournamentNNN indices in the saved file follow
		// this order rather than the load order.
		SortTournament(Sort);
		ETourType LastType = ETourType.e_TT_Nb;
		for (i = 0; i < m_NbTournament; i++) {
			STournamentBnk TB = GetTourBnk(i);
			SCategory Category = m_Category[TB.Category];
			if (Sort == ETournamentSort.e_TrnS_WeekAndTour) {
				ETourType Type = GetTourType(Category);
				// Headers are written only when the type changes, so grouping relies on
				// SortTournament having put tournaments of one type next to each other.
				if (Type != LastType) {
					LastType = Type;
					Line = string.Format("//========================================== {0}\r\n\r\n", m_TourTypeName[(int)Type]);
					((CTooFile)Out).WriteString(Line);
				}
			}
			string CountryCode = m_Country[TB.Country].pCode;
			// The clamp keeps the index inside GroundNames; a ground number with no Court entry
			// falls back to "RA".
			string GroundName = GroundNames[UnityEngine.Mathf.Clamp(TB.Ground, 0, es_MaxGround - 1)];
			if (GroundName == null) GroundName = "RA";
			// Sections are numbered from 1 with three digits, so i = 6 gives [Tournament007].
			// Category is written 1-based, undoing the minus one applied on load.
			Line = string.Format("[Tournament{0:D3}]\r\n{1,-16}=\t{2}\r\n{3,-16}=\t{4}\r\n{5,-16}=\t{6:D}\r\n{7,-16}=\t{8:D}\r\n{9,-16}=\t{10:D}\r\n{11,-16}=\t{12}\r\n{13,-16}=\t{14:D}\r\n",
				new object[] { i + 1, "Name", TB.Name, "Ground", GroundName, "DrawSingle", TB.Draw[0], "DrawDouble", TB.Draw[1], "Category", TB.Category + 1, "Country", CountryCode, "Week", TB.Week });
			// A qualifying draw of -1 means none; that is the load default, so the key is omitted.
			if (TB.QualifDraw[0] >= 0)
				Line += string.Format("{0,-16}=\t{1:D}\r\n", "DrawSingleQ", TB.QualifDraw[0]);
			if (TB.QualifDraw[1] >= 0)
				Line += string.Format("{0,-16}=\t{1:D}\r\n", "DrawDoubleQ", TB.QualifDraw[1]);
			if (TB.CustomHud.Length > 0)
				Line += string.Format("{0,-16}=\t{1}\r\n", "CustomHud", TB.CustomHud);
			if (TB.WhiteOutfit)
				Line += string.Format("{0,-16}=\t{1:D}\r\n", "WhiteOutfit", 1);
			if (TB.YearModulo != 0)
				Line += string.Format("{0,-16}=\t{1:D}\r\n", "YearModulo", TB.YearModulo);
			if (TB.YearModuloAdd != 0)
				Line += string.Format("{0,-16}=\t{1:D}\r\n", "YearModulo+", TB.YearModuloAdd);
			if (TB.Family != null)
				Line += string.Format("{0,-16}=\t{1}\r\n", "Family", TB.Family);
			// Only write the tie-break rules that differ from the category ones
			for (int Dbl = 0; Dbl < 2; Dbl++) {
				for (int Qualif = 0; Qualif < 2; Qualif++) {
					// Each of the four singles/doubles × main/qualifying slots is compared on its
					// own, and a key gets the suffix 'Q' for qualifying.
					if (TB.LastSetTieBreak[Dbl][Qualif] != Category.TieInLastSet[Dbl][Qualif]) {
						string Key = (Dbl != 0) ? "DoubleLastSetTB" : "LastSetTieBreak";
						if (Qualif == 1) Key += 'Q';
						Line += string.Format("{0,-16}=\t{1:D}\r\n", Key, TB.LastSetTieBreak[Dbl][Qualif]);
					}
				}
			}
			// PrizeMoney is the currency character glued to Gain[8], then Gain[0], Gain[1]… up to
			// the first zero. With '$', Gain[8]=500, Gain[0]=300, Gain[1]=150 and Gain[2]=0, the
			// line is "$500      300      150", the last value unpadded. The key is written only
			// when Gain[0] is non-zero.
			if (TB.Gain[0] != 0) {
				Line += string.Format("{0,-16}=\t", "PrizeMoney");
				for (j = 0; j < 9; j++) {
					if (j == 0) Line += string.Format("{0}", TB.GainType);
					// Slot 8 holds the first amount, so output index j reads Gain[j-1], while
					// TB.Gain[j] tested below is the next value to be printed.
					Gain = (j != 0) ? TB.Gain[j - 1] : TB.Gain[8];
					if (j == 8 || TB.Gain[j] == 0) {
						Line += string.Format("{0:D}", Gain);
						break;
					}
					Line += string.Format("{0,-9:D}", Gain);
				}
				Line += "\r\n";
			}
			if (TB.Cup != null)
				Line += string.Format("{0,-16}=\t{1}\r\n", "Cup", TB.Cup);
			if (TB.Indoor)
				Line += string.Format("{0,-16}=\t{1}\r\n", "Indoor", 1);
			if (TB.StadiumName != null)
				Line += string.Format("{0,-16}=\t{1}\r\n", "Stadium", TB.StadiumName);
			if (TB.CustomBackground != null) {
				Line += string.Format("{0,-16}=\t{1}\r\n", "Background", TB.CustomBackground);
				// The aspect ratio is written only when it differs from 16:9, the default
				// LoadTourIni uses.
				if (!UnityEngine.Mathf.Approximately(TB.CustomBackgroundAspectRatio, 1.7777778f))
					Line += string.Format("{0,-16}=\t{1}\r\n", "BackgroundAR", TB.CustomBackgroundAspectRatio);
			}
			Line += "\r\n\r\n";
			((CTooFile)Out).WriteString(Line);
		}
		((CTooFile)Out).Close();
	}

	/// <summary>
	/// Year 0 loads the base file (or Name) and defines the set of tournaments. A non-zero Year
	/// looks for "Ini/Tour.ATP" or "Ini/Tour.WTA" followed by the year and ".Ini", falling back to
	/// the base file.
	/// </summary>
	internal bool LoadTourIni(string Name = null, int Year = 0) {
		if (Year != 0) {
			// Prevent multiple warnings:
			if (m_TourBnkYear == Year) return true;
			m_TourBnkYear = Year;
			string FileName = string.Format("Ini/Tour.{0}{1:D}.Ini", m_WTA ? "WTA" : "ATP", Year);
			// On a Nintendo: always case-sensitive!
			if (!CTooFile.Exist(FileName, true)) {
				// m_BaseTourIni records per m_Wind whether the base file is what is loaded; if it
				// already is and there is no year file, nothing needs reloading.
				if (m_BaseTourIni[m_Wind]) return true;
				FileName = string.Format("Ini/Tour.{0}.Ini", m_WTA ? "WTA" : "ATP");
				m_BaseTourIni[m_Wind] = true;
			}
			else m_BaseTourIni[m_Wind] = false;
			Name = FileName;
		}
		else {
			m_BaseTourIni[m_Wind] = true;
			m_TourBnkYear = Year;
			if (Name == null) {
				Name = TourTypeName("Ini/Tour.ATP.Ini");
			}
// ****** PLUGIN CODE ******
			Name = VersionnedBankName(Name, EBank.e_Tournament);
// ************ END **************
		}
		CTooIni Ini = new CTooIni(Name);
		CTooIni.CSection Section = Ini.FindSection("Court");
		// Make sure to read all banks in begining (first year). Readjust m_MaxTournament on March, 1st               
		if (Year == 0) {
			CheckForModdedBase();
		// + Calc max number of tournaments
			m_MaxTournament = Ini.m_Section.Count;
			SetMaxTournament();
		}
		CTooIni.CSection TourSection = Ini.GetLastSection();
		// An empty year file only reverts m_TourBnk to m_TourBnkAll[m_Wind], but an empty base
		// file quits the game.
		if (TourSection == null) {
			if (Year != 0) {
				Debug.LogWarningFormat("Warning: empty tournament bank file '{0}' ?!\n", Name);
				// Revert to base tournament file
				m_TourBnk = m_TourBnkAll[m_Wind];
			}
			else {
				Debug.LogWarningFormat("Warning: can't find tournaments bank file '{0}' (or the format of this file is wrong)\n", Name);
				CGameSys.m_pCurrent.Exit(EStatus.e_Status_Quit);
			}
			return false;
		}
		// IniIndex counts accepted Tournament sections in reading order and is the key a year file
		// uses to find its base record.
		int IniIndex = 0;
		while ( TourSection != null ) {
			if ( !TourSection.m_Name.StartsWith("Tournament") ) {
				TourSection = TourSection.m_Prev as CTooIni.CSection;
				continue;
			}
			if ( IniIndex >= m_MaxTournament ) {
				Debug.LogWarningFormat("Warning: too many Tournaments for World Tour in '{0}' (Max = {1:D})\n", Name, m_MaxTournament);
				break;
			}
			int NoIni = IniIndex;
			int Num = 0;
			if ( Year != 0 ) {
				// Find global tournament num:
				Num = 0;
				// The year section at position NoIni updates the record whose IniIndex equals
				// NoIni, so year files must list tournaments in base order. An unmatched section
				// is skipped without incrementing IniIndex, so the next section tries the same
				// position.
				while ( Num < m_MaxTournament ) {
					if ( m_TourBnk[Num].IniIndex == NoIni ) break;
					Num++;
				}
				if ( Num >= m_MaxTournament ) {
					Debug.LogWarningFormat("Warning: Tournament '{0}' of '{1}' isn't in the Base Tour.ini\n", TourSection.m_Name, Name);
					TourSection = TourSection.m_Prev as CTooIni.CSection;
					continue;
				}
			}
			STournamentBnk TB = GetTourBnk(Year != 0 ? Num : IniIndex);
			if ( Year == 0 ) TB.Num = IniIndex;
			TB.Name = TourSection.GetString("Name", "NoName");
			TB.Cup = TourSection.GetString("Cup");
			string GroundName = TourSection.GetString("Ground", "CL");
			TB.Ground = 0;
			// Ground codes are matched case-insensitively against the Court entries, and the
			// stored value is the entry's number minus one. An unknown code leaves Ground at 0 and
			// logs a warning.
			CTooIni.CEntry AnEntry = (Section != null) ? Section.m_Entry : null;
			while ( AnEntry != null ) {
				if ( GroundName.Equals(AnEntry.m_Name, StringComparison.OrdinalIgnoreCase) ) {
					TB.Ground = (short)(AnEntry.GetValue(false) - 1);
					break;
				}
				AnEntry = AnEntry.m_Next as CTooIni.CEntry;
			}
			if ( AnEntry == null )
				Debug.LogWarningFormat("Warning: Ground '{0}' is not defined in '{1}' in file '{2}'\n", GroundName, TourSection.m_Name, Name);
			TB.StadiumName = TourSection.GetString("Stadium");
			TB.Stadium = GetStadium(TB.StadiumName, Name);
			TB.Indoor = TourSection.GetBool("Indoor", false);
			TB.CustomBackground = TourSection.GetString("Background");
			TB.ChairUmpireName = TourSection.GetString("ChairUmpireName");
			TB.LineJudgeChairName = TourSection.GetString("LineJudgeChairName");
			// BackgroundAR is read only when a background is set, defaulting to 16:9.
			if (TB.CustomBackground != null)
				TB.CustomBackgroundAspectRatio = TourSection.GetFloat("BackgroundAR", 1.7777778f);

			// IniIndex, draws, qualifying draws and Week come from the base file only, so a year
			// file cannot change them.
			if ( Year == 0 ) {
				TB.IniIndex = NoIni;
				TB.Draw[0] = (short)UnityEngine.Mathf.Clamp(TourSection.GetInt("DrawSingle", 0), 0, es_MaxCountry);
				TB.Draw[1] = (short)UnityEngine.Mathf.Clamp(TourSection.GetInt("DrawDouble", 0), 0, es_MaxCountry);
#region Plugin additions
				// Optional keys of the tournament ini entries.
				// These methods will return the default value if the key does not exist.
				TB.QualifDraw[0] = (short)UnityEngine.Mathf.Clamp(TourSection.GetInt("DrawSingleQ", -1), -1, es_MaxCountry);
				TB.QualifDraw[1] = (short)UnityEngine.Mathf.Clamp(TourSection.GetInt("DrawDoubleQ", -1), -1, es_MaxCountry);
#endregion
				TB.Week = (sbyte)UnityEngine.Mathf.Clamp(TourSection.GetInt("Week", 0), -1, 52);
			}
			// The file holds a 1-based category. A missing key gives 0 - 1 = -1, which the clamp
			// turns into category index 0.
			TB.Category = (byte)UnityEngine.Mathf.Clamp(TourSection.GetInt("Category", 0) - 1, 0, 99);
			SCategory	Category = m_Category[TB.Category];
			if ( Category.pName == null ) {
				Debug.LogErrorFormat("Error: Tournament '{0}' uses category {1}, which doesn't exist !\n", TB.Name, TB.Category + 1);
			}
			TB.Country = (short)GetCountryNum(TourSection.GetString("Country", "US"), EFindCountry.e_FC_Code2L, TB.Name);
			TB.CountryPlayer = (short)GetCountryNum(TourSection.GetString("CountryPlayer", "None"), EFindCountry.e_FC_Code2L, "unknown");
			TB.MaxPlayerPerCountry = (sbyte)Mathf.Max(0, TourSection.GetInt("MaxPlrPerCountry", 0));
			TB.ZonePlayer = (sbyte)(TourSection.GetInt("ZonePlayer", 0) - 1);	// In the file, 0 = no zone; 1 = zone 1, ...
			TB.SurfaceSpeed = TourSection.GetFloat("SurfaceSpeed", 2f);

			// Both presence values default to the category's and are clamped to 0.05..1.
			TB.TopPresence = UnityEngine.Mathf.Clamp(TourSection.GetFloat("TopPresence", Category.TopPresence), 0.05f, 1f);
			TB.TopTopPresence = UnityEngine.Mathf.Clamp(TourSection.GetFloat("TopTopPresence", Category.TopTopPresence), 0.05f, 1f);
			TB.TopTopRanking = TourSection.GetInt("TopTopRanking", Category.TopTopRanking);
			TB.WhiteOutfit = TourSection.GetBool("WhiteOutfit", false);
			TB.VictoryCup = Mathf.Max(1, TourSection.GetInt("VictoryCup", 0));
			TB.BestPlayer = (short)TourSection.GetInt("BestPlayer", -1);
#region Plugin additions
			TB.CustomHud = TourSection.GetString("CustomHud", string.Empty);
#endregion
			// Tie-break rules default to the category's, which is why SaveTourIni writes only the
			// ones that differ.
			TB.LastSetTieBreak[0][0] = (ETieInLastSet)(byte)TourSection.GetInt("LastSetTieBreak", (byte)Category.TieInLastSet[0][0]);		// Match
			TB.LastSetTieBreak[1][0] = (ETieInLastSet)(byte)TourSection.GetInt("DoubleLastSetTB", (byte)Category.TieInLastSet[1][0]);		// Double main draw
			TB.LastSetTieBreak[0][1] = (ETieInLastSet)(byte)TourSection.GetInt("LastSetTieBreakQ", (byte)Category.TieInLastSet[0][1]);		// Match qualifs
			TB.LastSetTieBreak[1][1] = (ETieInLastSet)(byte)TourSection.GetInt("DoubleLastSetTBQ", (byte)Category.TieInLastSet[1][1]);		// Double qualifs
			int idx = 0, j = 0;
			string Token;
			// GroundName is reused as a string buffer. The first token is a currency character
			// plus amount ("$500" gives GainType '$' and Gain[8]=500), and later tokens fill
			// Gain[0..7]. At most 9 tokens are read.
			GroundName = TourSection.GetString("PrizeMoney", string.Empty);
			while (true) {
				Token = CToo.GetString(GroundName, ref idx, true);
				if (Token.Length == 0) break;
				if (j >= 9) {
					Debug.LogWarningFormat("Warning: too many gains in entry '{0}/PrizeMoney' in file '{1}' (Max = {2:D})\n", TourSection.m_Name, Name, 9);
					break;
				}
				if (j == 0) {
					TB.GainType = Token[0];
					// A failed TryParse stores 0 in that slot.
					int.TryParse(Token.Substring(1), out TB.Gain[8]);
					if (TB.GainType != 8364 && TB.GainType != '$' && TB.GainType != (char)163) {
						Debug.LogWarningFormat("Warning: Tournament {0}-{1} currency '{2}' is incorrect\n",
							new object[3] { TourSection.m_Name, TB.Name, TB.GainType });
					}
				}
				else int.TryParse(Token, out TB.Gain[j-1]);
				j++;
			}
			// Up to 8 qualifying gains are read; when the key is absent, CArray.Fill is called on
			// GainQualif with -1.
			GroundName = TourSection.GetString("PrizeMoneyQualif");
			if (GroundName != null) {
				idx = j = 0;
				while (true) {
					Token = CToo.GetString(GroundName, ref idx, true);
					if (Token.Length == 0) break;
					if (j >= 8) {
						Debug.LogWarningFormat("Warning: too many gains in entry '{0}/PrizeMoneyQualif' in file '{1}' (Max = {2:D})\n", TourSection.m_Name, Name, 8);
						break;
					}
					int.TryParse(Token, out TB.GainQualif[j++]);
				}
			}
			else CArray.Fill(TB.GainQualif, -1, -1);
			TB.Family = TourSection.GetString("Family");
			TB.YearModulo = (sbyte)TourSection.GetInt("YearModulo", 0);
			TB.YearModuloAdd = (short)TourSection.GetInt("YearModulo+", 0);
			// YearPeriod runs in two passes: pass 0 only counts periods and sizes pYearPeriod, and
			// pass 1 stores a [start, end] pair per period. With ParseInt reading the number at
			// idx, "5 8-9" yields [5,5,8,9], "-5" yields [0,5] and "5-" yields [5,32000].
			GroundName = TourSection.GetString("YearPeriod");
			if (GroundName != null) {
				for (int key2 = 0; key2 < 2; key2++) {
					int v = -1;
					int j2 = 0;
					idx = 0;
					if (GroundName[idx] == '-') {
						v = 0;
						idx++;
					}
					while (true) {
						int xy = CToo.ParseInt(GroundName, idx);
						while (idx < GroundName.Length && GroundName[idx] != ' ' && GroundName[idx] != '-') idx++;
						if (v >= 0) {
							if (key2 == 1) {
								TB.pYearPeriod[j2 * 2] = (short)v;
								TB.pYearPeriod[j2 * 2 + 1] = (short)xy;
							}
							v = -1;
						}
						else {
							if (key2 == 1) {
								TB.pYearPeriod[j2 * 2] = TB.pYearPeriod[j2 * 2 + 1] = (short)xy;
							}
						}
						j2++;
						if (idx >= GroundName.Length) break;
						if (GroundName[idx] == '-') {
							// A '-' after a number turns the single entry just counted into the
							// start of a range, so the slot is reused for the pair.
							j2--;
							v = xy;
						}
						idx++;
						if (idx >= GroundName.Length) {
							// Ending the string on a '-'
							if (v != 0) {
								if (key2 == 1) {
									TB.pYearPeriod[j2 * 2] = (short)v;
									TB.pYearPeriod[j2 * 2 + 1] = (short)32000;
								}
								j2++;
							} // Else it was just 0, no period is needed
							break;
						}
					}
					if (key2 == 0) {
						// The array is allocated after the counting pass, so pass 1 writes exactly
						// j2*2 shorts.
						TB.pYearPeriod = new short[j2 * 2];
					}
				}
			}

			// Masters tournaments get result arrays sized by the singles and doubles draws; in
			// year loads those draws are still the base values.
			if (Category.TypeNum == ECatType.e_Masters) {
				TB.MasterResult = new SMasterResult[2][];
				for (int key2 = 0; key2 < 2; key2++) {
					TB.MasterResult[key2] = CArray.New<SMasterResult>((int)TB.Draw[key2], true);
				}
			}

			IniIndex++;
			TourSection = TourSection.m_Prev as CTooIni.CSection;
		}
		// In year mode this counts only matched sections, so it can be lower than the base count.
		m_NbTournament = IniIndex;
		Debug.LogFormat("\tLoaded '{0}' with {1:D} tournaments\n", Name, IniIndex);

		// Read the Davis Cup nations from the Tour file.
		int coverAtpOrWta = m_WTA ? 1 : 0;
		// The entry dictionaries of Davis and Davis_L2 are kept per ATP/WTA index as levels 0 and
		// 1.
		TourSection = Ini.FindSection("Davis");
		if (TourSection != null)
		{
			m_DavisCupCountryList[coverAtpOrWta][0] = TourSection.m_EntryDic;
		}
		else
		{
			Debug.LogErrorFormat("Error: No 'Davis' section in '{0}' : the game will crash !", Ini.m_FileName);
		}

		TourSection = Ini.FindSection("Davis_L2");
		if (TourSection != null)
		{
			m_DavisCupCountryList[coverAtpOrWta][1] = TourSection.m_EntryDic;
		}
		else
		{
			Debug.LogErrorFormat("Error: No 'Davis_L2' section in '{0}' : the game will crash !", Ini.m_FileName);
		}
		return true;
	}
	// Must be called once only when loading the career,on March, 1st:
	internal void LowerDoubleSpecialist()
	{
		// Lowered skills drop in steps until they are at most 25, and raised skills climb until
		// they reach at least es_MaxTournamentPerWeek.
		int magicNumber = 25;
		int magicNumberCeiling = es_MaxTournamentPerWeek;
		for (int i = 0; i < m_NbPlayerBnk; i++)
		{
			CPlayerBnk PB = GetPlayerBnk(i);
			if ( PB.GlobalSingleDouble < es_Coach_MaxLuckBonus )		// The most stable players won't be lowered
				continue;
			// 10 or 5, depending on how doubles-oriented the player is
			int lowerBy = PB.GlobalSingleDouble >= 0.6f ? 10 : 5;
			foreach (ESkill item in m_DoubleSpecialist_Lower)
			{
				// A skill of 42 lowered by 10 goes 42, 32, 22, so the result can overshoot 25 by
				// up to one step. SkillBase is then synced to the new value.
				while ( PB.Skill[(int)item] > magicNumber )
					PB.Skill[(int)item] -= lowerBy;
				PB.SkillBase[(int)item] = PB.Skill[(int)item];
			}
			foreach (ESkill item in m_DoubleSpecialist_Raise)
			{
				while ( PB.Skill[(int)item] < magicNumberCeiling )
					PB.Skill[(int)item] += lowerBy;
				PB.SkillBase[(int)item] = PB.Skill[(int)item];
			}
		}
	}

	//
	// Find Week number for dayononth/month.
	//
	internal int GetWeek(int Day, int Month, string pMonth) {
		if ( pMonth != null ) {
			int i = 0;
			// Month names are matched case-insensitively; an unknown name is treated as month 12.
			while ( i < GetWeek_MonthName.Length ) {
				if ( GetWeek_MonthName[i].Equals(pMonth, StringComparison.OrdinalIgnoreCase) ) break;
				i++;
			}
			if ( i == GetWeek_MonthName.Length ) {
				Debug.LogWarningFormat("Warning: '{0}' is not a recognized month !\n", pMonth);
				i = 11;
			}
			Month = i + 1;
		}
		// Day becomes the day of the year from m_MonthLength with no leap-year adjustment. With 31
		// and 28 days, 10 March gives 69 and week 69/7+1 = 10.
		for ( int i = 1; i < Month; i++ ) Day += m_MonthLength[i - 1];
		return (Day / 7 + 1);
	}

    //
    // Find the date of a match from the tourn Week, the DayOfWeek 
    // and the corresponding year in World Tour calendar.
    // The OutDayOfMonthth and OutMonth parameters.
    //
	internal int GetMonthAndDay(int Year, int Week, int DayOfWeek, out int OutMonth, out int OutDayOfMonth) {
		DateTime 	dt = new DateTime(Year, 1, 1);
		// Week 1 starts on the first Monday on or after 1 January. If 1 January is a Wednesday,
		// the offset is -3+7 = 4 and the day added is 5, landing on 6 January. A Sunday adds 1,
		// and a Monday adds 0. DayOfWeek 1 is that Monday.
		int			offset = -(int)(dt.DayOfWeek);
		if ((dt.DayOfWeek != System.DayOfWeek.Monday) && (dt.DayOfWeek != System.DayOfWeek.Sunday))
			offset += 7;
		dt = dt.AddDays(offset + 1 + (Week - 1) * 7 + DayOfWeek - 1);
		OutMonth = dt.Month;
		OutDayOfMonth = dt.Day;
		return dt.Year;	// May not be the same as Year in some cases!
	}

	internal bool IsLeapYear(int Year) {
		// The mask tests divisibility by 4. Century years count as leap years only when they
		// divide by 400.
		if ((Year & 3) != 0) return false;
		if ((Year % 100 != 0) || (Year % 400 == 0)) return true;
		return false;
	}

	//
	// Format Name in MaxSize characters maximum
	//
	internal string SetShortName(string Name, int MaxSize = 16, int LastNameIndex = -1) {
		string Return = string.Empty;
		int NewChar;
		// Without a given index, the last space separates the first names from the last name.
		if (LastNameIndex < 0) LastNameIndex = Name.LastIndexOf(' ');

		bool WriteFirstChars = LastNameIndex > 0;
		bool WriteLastName = !WriteFirstChars;

		// Only the first character of each first name is copied: "Jean~Paul Smith" becomes
		// "JP.Smith". The separating space is replaced by '.', and a name with no space is copied
		// whole.
		for ( int i = NewChar = 0; i < Name.Length; i++ ) {
			if ( WriteFirstChars || WriteLastName ) {
				Return += Name[i];
				NewChar++;
				WriteFirstChars = false;
			}
			if ( Name[i] == '~' ) {
				CAssert.Check(!WriteLastName, string.Empty);
				WriteFirstChars = true;
			}
			else {
				if ( WriteLastName ) {
					// Truncate basic chars
					if ( NewChar == (MaxSize - 1) && i < (Name.Length - 1) ) {
						Return += '.';
						NewChar++;
						break;
					}
				}
				else if ( i >= LastNameIndex ) {
					Return += '.';
					NewChar++;
					WriteLastName = true;
				}
			}
			if ( NewChar == (MaxSize - 1) ) break;
		}
		return Return;
	}
#endregion

}
