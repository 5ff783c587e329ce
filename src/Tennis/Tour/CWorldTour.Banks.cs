/*
 * Builds and switches the tournament and player banks for the two tours, and lays out the per-year
 * byte database that stores tournament results. LoadBank reads the name, player, category and tour
 * files for the side selected by m_Wind. It derives draw sizes, round counts and team cup sizes,
 * then calls InitTournamentDbHeader to fix each draw's byte layout and caches the results in the
 * per-side *All arrays. SetBanks copies those cached arrays into the working fields when the
 * active tour changes, loading the bank first if it is missing or its version differs.
 * CalculateDbOffset then places every active draw of a year one after another in a result buffer
 * and folds their sizes into a 64-bit checksum. ExtendBanks grows the player arrays when more
 * players are needed.
 */
using System;
using UnityEngine;

internal partial class CWorldTour
{
	internal void LoadBank(bool Wta, bool KeepCurrent = false, string pPlayerIni = "Ini/Players.ATP.Ini", string pTourIni = "Ini/Tour.ATP.Ini", int BankVersion = -1, bool ForceCrcCalculation = false)
	{
		// m_Wind is read right after this assignment to pick the per-side slot of every *All
		// array, so the flag must be set first.
		this.m_WTA = Wta;
		// A different explicit bank version for this side throws away the cached player bank and
		// the extra arrays, so they are rebuilt for the new version. -1 keeps whatever version is
		// stored.
		if (BankVersion != -1 && BankVersion != this.m_BankVersion[(int)this.m_Wind])
		{
			this.m_BankVersion[(int)this.m_Wind] = BankVersion;
			this.m_PlayerBnkAll[(int)this.m_Wind] = null;
			this.ClearExtraArrays();
		}
		pPlayerIni = TourTypeName(pPlayerIni);
		pTourIni = TourTypeName(pTourIni);
		// Keeps the current player bank reference so that KeepCurrent can put it back at the end,
		// after the reload has cleared the field.
		CPlayerBnk[] playerBnk = this.m_PlayerBnk;
		this.m_PlayerBnk = null;
		this.m_TourBnk = null;
		this.m_NbModdedBase[(int)this.m_Wind] = 0;
		// Name tables are parsed only once per side. Country 0 having no table for this side is
		// taken as the sign that nothing has been parsed yet.
		if (this.m_Country[0].m_Name[(int)this.m_Wind] == null)
		{
			string NamesFile = TourTypeName("Ini/PlayerNames.ATP.txt");
			string NamesText = CTooFile.ReadAllFile(NamesFile, false);
			for (int i = 0; i < this.m_NbCountry; i++)
			{
				// Every country gets two empty slots, indexed by EName for first and last names. A
				// country missing from the file keeps null entries.
				this.m_Country[i].m_Name[(int)this.m_Wind] = new CWorldTour.SName[2][];
			}
			if (NamesText != null)
			{
				int LinePos = 0;
				// Each block starts with a header line ">>CCC?First..." or ">>CCC?..." and runs
				// until the next ">>" or the end of the text. Any header whose word after the
				// country code is not "First" is read as a last-name block.
				while (LinePos >= 0 && LinePos < NamesText.Length)
				{
					int ReadPos = LinePos;
					LinePos = CToo.GoToNextLine(NamesText, LinePos);
					CAssert.Check(CToo.StartsWith(NamesText, ">>", ReadPos), string.Empty);
					ReadPos += 2;
					string CountryCode = NamesText.Substring(ReadPos, 3);
					// Skips the three-letter code plus one separator character.
					ReadPos += 4;
					int countryNum = this.GetCountryNum(CountryCode, CWorldTour.EFindCountry.e_FC_Code3L, NamesFile);
					CWorldTour.EName ename = (CToo.StartsWith(NamesText, "First", ReadPos) ? CWorldTour.EName.e_N_First : CWorldTour.EName.e_N_Last);
					CWorldTour.CCountry ccountry = this.m_Country[countryNum];
					int BlockEnd = NamesText.IndexOf(">>", ReadPos);
					if (BlockEnd < 0)
					{
						BlockEnd = NamesText.Length;
					}
					if (ccountry.m_Name[(int)this.m_Wind][(int)ename] != null)
					{
						UnityEngine.Debug.LogWarningFormat("Country {0}-{1} is more than once in {2}\n", new object[]
						{
							CountryCode,
							NamesText,
							NamesFile
						});
						// A second block for the same country and name kind is ignored as a whole
						// by jumping to its end.
						LinePos = BlockEnd;
					}
					else
					{
						// One name entry is made per newline character between the end of the
						// header and the start of the next block.
						int NbName = CToo.CountChar(NamesText, '\n', LinePos, BlockEnd);
						CWorldTour.SName[] NameList = new CWorldTour.SName[NbName];
						ccountry.m_Name[(int)this.m_Wind][(int)ename] = NameList;
						int TotalIncidence = 0;
						for (int j = 0; j < NbName; j++)
						{
							ReadPos = LinePos;
							LinePos = CToo.GoToNextLine(NamesText, LinePos);
							char c = NamesText[ReadPos];
							// A line may begin with a weight followed by '>', such as "5>Name",
							// which gives that name incidence 5. A line with no leading digit gets
							// weight 1.
							if (c >= '0' && c <= '9')
							{
								NameList[j].Incidence = (short)CToo.ParseInt(NamesText, ReadPos);
								ReadPos = NamesText.IndexOf('>', ReadPos) + 1;
							}
							else
							{
								NameList[j].Incidence = 1;
							}
							NameList[j].Name = CToo.GetLine(NamesText, ref ReadPos, true, '\uffff');
							TotalIncidence += (int)NameList[j].Incidence;
						}
						// The per-country total weight lets a caller pick a name with probability
						// proportional to its incidence.
						ccountry.m_NameIndicence[(int)this.m_Wind][(int)ename] = TotalIncidence;
						LinePos = BlockEnd;
					}
				}
				for (int k = 0; k < this.m_NbCountry; k++)
				{
					CWorldTour.CCountry ccountry2 = this.m_Country[k];
					// The tour-wide totals for this side add up the per-country totals, first and
					// last names separately.
					for (int l = 0; l < 2; l++)
					{
						this.m_NameIndicence[(int)this.m_Wind][l] += ccountry2.m_NameIndicence[(int)this.m_Wind][l];
					}
				}
				this.ResetNameBank();
			}
		}
		// The raw text returned by LoadPlayerIni is only needed when the SavePlayerIni mode asks
		// for the file to be written back. The reference is dropped just after.
		CWorldTour.ESavePlayerIniMode esavePlayerIniMode = (CWorldTour.ESavePlayerIniMode)CToo.m_Ini.GetInt("WT_Static", "SavePlayerIni", 0, true);
		double elapsedMs = CToo.m_StopWatch.GetElapsedMs();
		string[][] playerIni = this.LoadPlayerIni(pPlayerIni, EPlayerIniLoad.e_PIL_Reload, esavePlayerIniMode != CWorldTour.ESavePlayerIniMode.e_Off);
		UnityEngine.Debug.LogFormat("Time to load '{0}' = {1:f1}ms\n", new object[]
		{
			pPlayerIni,
			CToo.m_StopWatch.GetElapsedMs() - elapsedMs
		});
		if (esavePlayerIniMode != CWorldTour.ESavePlayerIniMode.e_Off)
		{
			this.SavePlayerIni(pPlayerIni, esavePlayerIniMode, playerIni);
		}
		playerIni = null;
		CToo.m_Ini.SetValue("WT_Intern", "NbPlayersBnk", (double)this.m_NbPlayerBnk);
		// The total is one more than the number of players in the bank.
		this.m_NbPlayerTotal = this.m_NbPlayerBnk + 1;
		this.LoadCategory("Ini/TourCategory.ATP.Ini");
		if (this.LoadTourIni(pTourIni, 0))
		{
			esavePlayerIniMode = (CWorldTour.ESavePlayerIniMode)CToo.m_Ini.GetInt("WT_Static", "SaveTourIni", 0, true);
			if (esavePlayerIniMode != CWorldTour.ESavePlayerIniMode.e_Off)
			{
				this.SaveTourIni(pTourIni);
			}
		}
		else
		{
			UnityEngine.Debug.LogWarningFormat("Warning: can't find '{0}' (or it has a wrong format)\n", new object[]
			{
				pTourIni
			});
		}
		// Tournaments are sorted by week before the loop below. This means DavisRound numbers for
		// team cup rounds and slams follow calendar order.
		this.SortTournament(CWorldTour.ETournamentSort.e_TrnS_Week);
		this.m_Davis[0].NbRound = 0;
		int SlamNum = 1;
		for (int m = 0; m < this.m_NbTournament; m++)
		{
			int num7;
			int MaxNbRound;
			CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(m);
			CWorldTour.SCategory scategory = this.m_Category[(int)tourBnk.Category];
			tourBnk.AddAfter(scategory);
			// A team cup tournament has two-entry draws with no direct entries on both sides. Its
			// DavisRound is its position among the team cup rounds, and m_Davis[0].NbRound ends up
			// counting them.
			if (scategory.TypeNum == CWorldTour.ECatType.e_Davis)
			{
				for (int j = 0; j < 2; j++)
				{
					tourBnk.DirectDraw[j] = 0;
					tourBnk.Draw[j] = 2;
				}
				tourBnk.DavisRound = (sbyte)this.m_Davis[0].NbRound;
				this.m_Davis[0].NbRound++;
			}
			else if (scategory.Tour == 0 && scategory.TypeNum == CWorldTour.ECatType.e_Slam)
			{
				// Slams of tour 0 reuse DavisRound as a 1-based slam number.
				tourBnk.DavisRound = (sbyte)(SlamNum++);
			}
			for (int k = 0; k < 2; k++)
			{
				if ((int)tourBnk.Draw[k] > scategory.MaxDraw)
				{
					UnityEngine.Debug.LogWarningFormat("Too many players in {0} (Max = {1} from Category {2})", new object[]
					{
						tourBnk,
						scategory.MaxDraw,
						scategory
					});
				}
				// An oversized draw is logged above and then capped at the category maximum.
				// Direct entries are the capped draw minus the players who come through
				// qualifying.
				if ((int)tourBnk.Draw[k] > scategory.MaxDraw)
				{
					tourBnk.Draw[k] = (sbyte)scategory.MaxDraw;
				}
				tourBnk.DirectDraw[k] = (sbyte)(tourBnk.Draw[k] - this.GetNbQualified(tourBnk, k));
				num7 = 1;
				tourBnk.NbRound[k] = 0;
				// NbRound becomes the smallest n with 2^n not below the draw. For example, a draw
				// of 28 gives 5 rounds, because 32 is the first power of two at or above 28.
				while (num7 < (int)tourBnk.Draw[k])
				{
					tourBnk.NbRound[k] += 1;
					num7 = num7 << 1;
				}
				for (int l = 0; l < 2; l++)
				{
					if (l == 1)
					{
						MaxNbRound = Mathf.Max((int)scategory.Qualif[0].NbRound, (int)scategory.Qualif[1].NbRound);
					}
					else
					{
						MaxNbRound = Mathf.Max((int)tourBnk.NbRound[0], (int)tourBnk.NbRound[1]);
					}
					// Weeks are rounds divided by 6, rounded up. Index 0 uses the larger main-draw
					// round count of the two draws and index 1 the larger qualifying round count.
					// Seven rounds take 2 weeks.
					tourBnk.NbWeek[l] = (byte)((MaxNbRound + 6 - 1) / 6);
				}
			}
			MaxNbRound = Mathf.Max((int)tourBnk.NbRound[0], (int)tourBnk.NbRound[1]);
			for (num7 = 0; num7 < 8; num7++)
			{
				// A negative qualifying gain is filled from the gain at the main-draw round count,
				// halved once more for each later entry. A gain of 80 gives 40, 20, 10, and so on.
				if (tourBnk.GainQualif[num7] < 0)
				{
					tourBnk.GainQualif[num7] = (tourBnk.Gain[MaxNbRound] >> num7 + 1);
				}
			}
		}
		UnityEngine.Debug.LogFormat("\tFound {0:D} Team cup rounds (Max = {1:D})\n", new object[]
		{
			this.m_Davis[0].NbRound,
			7
		});
		// At most 7 team cup rounds are kept, which gives up to 128 teams.
		if (this.m_Davis[0].NbRound > 7)
		{
			this.m_Davis[0].NbRound = 7;
		}
		this.m_Davis[0].NbTeam = 1 << this.m_Davis[0].NbRound;
		// The second team cup level must have fewer rounds than the first. Its team count is half
		// of the first level's teams, doubled once per round. With 16 teams and 2 rounds this
		// gives 8 << 2 = 32.
		if (this.m_Davis[1].NbRound >= this.m_Davis[0].NbRound)
		{
			this.m_Davis[1].NbRound = this.m_Davis[0].NbRound - 1;
		}
		this.m_Davis[1].NbTeam = (this.m_Davis[0].NbTeam >> 1) << this.m_Davis[1].NbRound;
		for (int m = 0; m < 2; m++)
		{
			this.m_DavisAllNbRound[(int)this.m_Wind, m] = this.m_Davis[m].NbRound;
		}
		// Layouts depend on the draw, round and team cup values computed above, so this call must
		// come after the loop.
		this.InitTournamentDbHeader();
		this.m_SwapSeeds = CToo.m_Ini.GetBool("WT_Static", "SwapSeeds", true);
		this.m_NbTournamentAll[(int)this.m_Wind] = this.m_NbTournament;
		this.m_NbPlayerTotalAll[(int)this.m_Wind] = this.m_NbPlayerTotal;
		this.m_MaxTournamentAll[(int)this.m_Wind] = this.m_MaxTournament;
		this.m_MaxPlayerTotalAll[(int)this.m_Wind] = this.m_MaxPlayerTotal;
		this.m_MaxActivePlayerAll[(int)this.m_Wind] = this.m_MaxActivePlayer;
		this.m_NbPlayerBnkAll[(int)this.m_Wind] = this.m_NbPlayerBnk;
		this.m_TourBnkAll[(int)this.m_Wind] = this.m_TourBnk;
		int NbModded = this.CountModdedBases();
		if (NbModded > 0)
		{
			UnityEngine.Debug.LogFormat("\t{0:D} Tour Base(s) Modded\n", new object[]
			{
				NbModded
			});
		}
		else
		{
			UnityEngine.Debug.Log("\tNo Tour Base Modded\n");
		}
		// For bank version 2, a save-check record holding this side's tournament count, player
		// count and first year is created once. Its CRC is computed only when forced and not
		// already present.
		if (this.m_BankVersion[(int)this.m_Wind] == 2)
		{
			if (this.m_SavCheck[(int)this.m_Wind][0] == null)
			{
				this.m_SavCheck[(int)this.m_Wind][0] = new CWorldTour.CSavCheck
				{
					NbTournament = this.m_NbTournamentAll[(int)this.m_Wind],
					NbPlayerBnk = this.m_NbPlayerBnkAll[(int)this.m_Wind],
					FirstYear = this.m_FirstYear[(int)this.m_Wind]
				};
			}
			if (ForceCrcCalculation && this.m_SavCheck[(int)this.m_Wind][0].m_TrnCrc == null)
			{
				this.m_SavCheck[(int)this.m_Wind][0].CalculateCRC(this.m_WTA);
			}
		}
		// Puts back the player bank that was held before the reload, instead of leaving the field
		// null.
		if (KeepCurrent)
		{
			this.m_PlayerBnk = playerBnk;
		}
	}

	/// <summary>
	/// Returns the first tournament index, other than Exclude, whose Family string equals the given
	/// one and which is active in RealYear. It returns -1 when Family is null or nothing matches.
	/// </summary>
	internal int GetTournamentInFamily(string Family, int RealYear, int Exclude = -1)
	{
		if (Family == null)
		{
			return -1;
		}
		for (int i = 0; i < this.m_NbTournament; i++)
		{
			if (i != Exclude)
			{
				CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(i);
				if (tourBnk.Family == Family && tourBnk.IsActive(RealYear))
				{
					return i;
				}
			}
		}
		return -1;
	}

	internal void CheckForModdedBase()
	{
		// A base is counted as modded for this side whenever the file being loaded was opened from
		// outside.
		if (CTooFile.m_OpenFromOutside)
		{
			this.m_NbModdedBase[(int)this.m_Wind]++;
		}
	}

	internal int CountModdedBases()
	{
		// Adds the counts of both sides.
		return this.m_NbModdedBase[0] + this.m_NbModdedBase[1];
	}

	/// <summary>
	/// Gives the number of players who come out of qualifying: the qualifying draw shifted right
	/// once per qualifying round. A draw of 32 over 3 rounds yields 4.
	/// </summary>
	internal int GetNbQualified(CWorldTour.STournamentBnk BnkTrn, int c)
	{
		CWorldTour.SCategory scategory = this.m_Category[(int)BnkTrn.Category];
		int qualifDraw = this.GetQualifDraw(scategory.Qualif[c].Draw, (int)scategory.Qualif[c].NbRound, c, BnkTrn);
		return qualifDraw >> (int)scategory.Qualif[c].NbRound;
	}

	internal int GetQualifDraw(int QualifDraw, int NbRound, int c = -1, CWorldTour.STournamentBnk pBnkTrn = null)
	{
		// A tournament's own QualifDraw overrides the category value. 0 means no qualifying, a
		// positive value is used as it is, and a negative value falls back to the category rules.
		if (pBnkTrn != null)
		{
			if (pBnkTrn.QualifDraw[c] == 0)
			{
				return 0;
			}
			if (pBnkTrn.QualifDraw[c] > 0)
			{
				return (int)pBnkTrn.QualifDraw[c];
			}
		}
		int RoundMask = (1 << NbRound) - 1;
		// A negative category value is a fraction of the main draw, which is then rounded up to a
		// multiple of 2^NbRound. With Q = -2, a draw of 56 and 3 rounds: 56 >> 1 = 28, and (28 +
		// 7) & ~7 = 32. This branch needs pBnkTrn.
		if (QualifDraw < 0)
		{
			CAssert.Check(pBnkTrn != null, string.Empty);
			int DrawSize = (int)pBnkTrn.Draw[c];
			return (DrawSize >> -QualifDraw - 1) + RoundMask & ~RoundMask;
		}
		// A positive value is rounded up to a multiple of 2^NbRound. For example, 30 with 3 rounds
		// gives (30 + 7) & ~7 = 32.
		return QualifDraw + (1 << NbRound) - 1 & ~RoundMask;
	}

	internal void InitTournamentDbHeader()
	{
		// Index f selects the draw and Stage selects the main draw (0) or qualifying (1). Each
		// combination gets its own header, and CalculateDbOffset skips the same combinations as
		// the checks below.
		for (int BnkNum = 0; BnkNum < this.m_NbTournament; BnkNum++)
		{
			CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(BnkNum);
			CWorldTour.SCategory scategory = this.m_Category[(int)tourBnk.Category];
			for (int f = 0; f < 2; f++)
			{
				for (int Stage = 0; Stage < 2; Stage++)
				{
					CWorldTour.STournamentDbHeader stournamentDbHeader = tourBnk.DbHeader[f][Stage];
					if (scategory.TypeNum == CWorldTour.ECatType.e_Davis)
					{
						// A team cup round has a qualifying stage only when the number of rounds
						// left after it is not greater than the category's qualifying round count.
						if (Stage != 0 && this.m_Davis[0].NbRound - (int)tourBnk.DavisRound > (int)scategory.Qualif[0].NbRound)
						{
							continue;
						}
					}
					else if ((Stage != 0 && scategory.Qualif[f].Draw == 0) || (Stage == 0 && tourBnk.NbRound[f] == 0))
					{
						continue;
					}
					// Qualifying matches are played to 2 sets. The value stored here is the number
					// of sets needed to win, which the loop further down turns into the maximum
					// sets played.
					stournamentDbHeader.NbSet[0] = (byte)((Stage == 0 || scategory.TypeNum == CWorldTour.ECatType.e_Davis) ? ((int)scategory.NbSetRound) : 2);
					stournamentDbHeader.NbSet[1] = (byte)((Stage == 0 || scategory.TypeNum == CWorldTour.ECatType.e_Davis) ? ((int)scategory.NbSetFinal) : 2);
					if (scategory.TypeNum == CWorldTour.ECatType.e_Davis)
					{
						CWorldTour.SDavisCup sdavisCup = this.m_Davis[Stage];
						stournamentDbHeader.NbRound = 1;
						int NbFirstRoundMatch = sdavisCup.NbTeam >> 1;
						// For f 0 each tie counts four matches, and NbSubDraw below divides them
						// back to one sub-draw per tie.
						NbFirstRoundMatch *= ((f == 0) ? 4 : 1);
						if (Stage != 0 && (int)tourBnk.DavisRound < (int)this.m_Category[(int)tourBnk.Category].Qualif[0].NbRound)
						{
							NbFirstRoundMatch >>= 1;
						}
						// Players are halved once per earlier team cup round. With 16 teams, f 0,
						// round 1 and the main stage: 8 × 4 × 2 = 64 >> 1 = 32 players, giving 16
						// matches and 4 sub-draws.
						stournamentDbHeader.NbPlayer = (byte)(NbFirstRoundMatch * 2 >> (int)tourBnk.DavisRound - Stage);
						stournamentDbHeader.NbMatch = (byte)((int)stournamentDbHeader.NbPlayer >> 1);
						stournamentDbHeader.NbSubDraw = (byte)((int)stournamentDbHeader.NbMatch / ((f == 0) ? 4 : 1));
						stournamentDbHeader.NbWinner = (byte)((int)stournamentDbHeader.NbPlayer >> (int)stournamentDbHeader.NbRound);
						int Round = 0;
						int MatchOffset = 0;
						while (Round <= (int)stournamentDbHeader.NbRound)
						{
							stournamentDbHeader.RoundToMatch[Round] = (byte)MatchOffset;
							MatchOffset += (int)stournamentDbHeader.NbMatch >> Round;
							Round++;
						}
					}
					else
					{
						int NbFirstRoundMatch = 0;
						stournamentDbHeader.NbSubDraw = 1;
						if (Stage != 0)
						{
							stournamentDbHeader.NbRound = (sbyte)scategory.Qualif[f].NbRound;
							stournamentDbHeader.NbPlayer = (byte)this.GetQualifDraw(scategory.Qualif[f].Draw, (int)scategory.Qualif[f].NbRound, f, tourBnk);
							NbFirstRoundMatch = (int)stournamentDbHeader.NbPlayer >> 1;
							stournamentDbHeader.NbMatch = 0;
							int Round = 0;
							while (Round < (int)stournamentDbHeader.NbRound)
							{
								// Qualifying matches sum the halving rounds. 32 players over 3
								// rounds make 16 + 8 + 4 = 28 matches and leave 4 winners.
								stournamentDbHeader.NbMatch += (byte)(NbFirstRoundMatch >> Round);
								Round++;
							}
							stournamentDbHeader.NbWinner = (byte)((int)stournamentDbHeader.NbPlayer >> (int)stournamentDbHeader.NbRound);
						}
						else
						{
							stournamentDbHeader.NbWinner = 1;
							stournamentDbHeader.NbRound = tourBnk.NbRound[f];
							if (scategory.TypeNum == CWorldTour.ECatType.e_Masters)
							{
								stournamentDbHeader.NbPlayer = (byte)tourBnk.Draw[f];
								// For Masters, the formula counts (N/2)(N/2-1) matches in the
								// shared rounds and then 3 more. A draw of 8 gives 4 × 3 + 3 = 15.
								stournamentDbHeader.NbMatch = (byte)((int)stournamentDbHeader.NbPlayer / 2 * ((int)stournamentDbHeader.NbPlayer / 2 - 1) + 3);
								int Round = 0;
								int MatchOffset = 0;
								// There are N/2-1 shared rounds of N/2 matches each, followed by
								// the knockout rounds. For a draw of 8, RoundToMatch becomes 0, 4,
								// 8, 12, 14, 15, and NbRound grows from 3 to 5.
								while (Round < (int)tourBnk.Draw[f] / 2 - 1)
								{
									stournamentDbHeader.RoundToMatch[Round] = (byte)MatchOffset;
									MatchOffset += (int)tourBnk.Draw[f] / 2;
									Round++;
								}
								int NbShareRound = Round;
								Round = 0;
								while (Round < (int)stournamentDbHeader.NbRound)
								{
									stournamentDbHeader.RoundToMatch[Round + NbShareRound] = (byte)MatchOffset;
									MatchOffset += 1 << (int)stournamentDbHeader.NbRound - Round - 2;
									Round++;
								}
								stournamentDbHeader.NbRound += (sbyte)((int)tourBnk.Draw[f] / 2 - 2);
							}
							else
							{
								stournamentDbHeader.NbPlayer = (byte)(1 << (int)stournamentDbHeader.NbRound);
								stournamentDbHeader.NbMatch = (byte)((1 << (int)stournamentDbHeader.NbRound) - 1);
								NbFirstRoundMatch = (int)((byte)(1 << (int)stournamentDbHeader.NbRound - 1));
							}
						}
						if (scategory.TypeNum != CWorldTour.ECatType.e_Masters)
						{
							int Round = 0;
							int MatchOffset = 0;
							// RoundToMatch holds the cumulative match index at the start of each
							// round, with one more entry past the last round. For 5 rounds this is
							// 0, 16, 24, 28, 30, 31.
							while (Round <= (int)stournamentDbHeader.NbRound)
							{
								stournamentDbHeader.RoundToMatch[Round] = (byte)MatchOffset;
								MatchOffset += NbFirstRoundMatch >> Round;
								// For the Olympics main stage, the end marker moves by one to
								// leave room for an extra match in the last round, and both the
								// match count and the winner count go up by one.
								if (scategory.TypeNum == CWorldTour.ECatType.e_Olympics && Stage == 0 && Round == (int)stournamentDbHeader.NbRound - 1)
								{
									MatchOffset++;
								}
								Round++;
							}
							if (scategory.TypeNum == CWorldTour.ECatType.e_Olympics && Stage == 0)
							{
								stournamentDbHeader.NbWinner += 1;
								stournamentDbHeader.NbMatch += (byte)1;
							}
						}
					}
					for (int i = 0; i < 2; i++)
					{
						// Converts sets to win into the maximum sets played, 2n-1, so 3 becomes 5
						// and 2 becomes 3.
						stournamentDbHeader.NbSet[i] = (byte)(((int)stournamentDbHeader.NbSet[i] << 1) - 1);
					}
					// Byte layout of one year of this draw, in order: an optional 2-byte last
					// direct acceptance, 2 bytes per player for players, seeds and, on draw 1,
					// partners, then the team cup ground block, the Masters player slots and
					// results, 2 bytes per winner and 4 more bytes. For a 32-player f 0 main draw
					// this comes to 2 + 64 + 64 + 2 + 4 = 136.
					int ByteOffset = 0;
					stournamentDbHeader.SizeFinal = (stournamentDbHeader.SizeMatch = 0);
					if (Stage == 0 && scategory.TypeNum != CWorldTour.ECatType.e_Davis)
					{
						stournamentDbHeader.OffsetLastDirectAcceptance = (short)ByteOffset;
						ByteOffset += 2;
					}
					else
					{
						stournamentDbHeader.OffsetLastDirectAcceptance = -1;
					}
					stournamentDbHeader.OffsetPlayer = (short)ByteOffset;
					ByteOffset += 2 * (int)stournamentDbHeader.NbPlayer;
					stournamentDbHeader.OffsetSeed = (short)ByteOffset;
					ByteOffset += 2 * (int)stournamentDbHeader.NbPlayer;
					if (f == 1)
					{
						stournamentDbHeader.OffsetPartner = (short)ByteOffset;
						ByteOffset += 2 * (int)stournamentDbHeader.NbPlayer;
					}
					if (scategory.TypeNum == CWorldTour.ECatType.e_Davis)
					{
						stournamentDbHeader.OffsetGround = (short)ByteOffset;
						// The team cup ground block is 128 bytes in bank version 1 and 384 bytes
						// otherwise.
						if (this.m_BankVersion[(int)this.m_Wind] == 1)
						{
							ByteOffset += 128;
						}
						else
						{
							ByteOffset += 384;
						}
					}
					if (scategory.TypeNum == CWorldTour.ECatType.e_Masters)
					{
						stournamentDbHeader.OffsetPlayerMaster = (short)ByteOffset;
						ByteOffset += 2 * ((int)stournamentDbHeader.NbMatch * 2 - (int)stournamentDbHeader.NbPlayer);
						stournamentDbHeader.OffsetMasterResult = (short)ByteOffset;
						ByteOffset += CWorldTour.SMasterResult.GetSize() * (int)stournamentDbHeader.NbPlayer;
					}
					stournamentDbHeader.OffsetWinner = (short)ByteOffset;
					ByteOffset += 2 * (int)stournamentDbHeader.NbWinner;
					ByteOffset += 4;
					stournamentDbHeader.TrnDbSize = (short)ByteOffset;
					// A normal match record is the base match size plus 3 bytes per possible set.
					// Matches that produce a winner use SizeFinal instead, which in the main stage
					// is the base size plus 30 bytes.
					stournamentDbHeader.SizeMatch += (short)CWorldTour.SMatch.GetSize();
					stournamentDbHeader.SizeFinal = stournamentDbHeader.SizeMatch;
					stournamentDbHeader.SizeMatch += (short)(3 * (int)stournamentDbHeader.NbSet[0]);
					if (Stage != 0)
					{
						stournamentDbHeader.SizeFinal = stournamentDbHeader.SizeMatch;
					}
					else
					{
						stournamentDbHeader.SizeFinal += 30;
					}
					stournamentDbHeader.OffsetMatchDb = (short)ByteOffset;
					// Non-winning matches use SizeMatch and the NbWinner matches use SizeFinal.
					// The sum gives the per-year size.
					ByteOffset += (int)stournamentDbHeader.SizeMatch * ((int)stournamentDbHeader.NbMatch - (int)stournamentDbHeader.NbWinner) + (int)stournamentDbHeader.SizeFinal * (int)stournamentDbHeader.NbWinner;
					stournamentDbHeader.SizePerYear = (uint)ByteOffset;
				}
			}
		}
	}

	internal ulong CalculateDbOffset(int RealYear, int StartYear, bool SaveOffset = true, int Wta = -1)
	{
		// The array covers every year from StartYear to RealYear, but only RealYear is computed.
		// Its checksum is kept in m_SingleCrc[0] and returned.
		ulong[] crc = new ulong[RealYear - StartYear + 1];
		this.CalculateDbOffset(RealYear, StartYear, 1, crc, SaveOffset, Wta);
		CWorldTour.m_SingleCrc[0] = crc[RealYear - StartYear];
		return CWorldTour.m_SingleCrc[0];
	}

	internal void CalculateDbOffset(int RealYear, int StartYear, int NbYear, ulong[] pCrc, bool SaveOffset = true, int Wta = -1)
	{
		// -1 uses the current side. An explicit side is only allowed with SaveOffset off, so the
		// headers of another side are never written.
		if (Wta == -1)
		{
			Wta = (this.m_WTA ? 1 : 0);
		}
		else
		{
			CAssert.Check(!SaveOffset, string.Empty);
		}
		// Caps the year count so that YearIndex stays below m_MaxYear.
		NbYear = Mathf.Min(NbYear, CWorldTour.m_MaxYear - (RealYear - StartYear));
		for (int i = 0; i < NbYear; i++)
		{
			int YearIndex = RealYear + i - StartYear;
			int ByteOffset = 0;
			pCrc[YearIndex] = 0UL;
			for (int j = 0; j < this.m_NbTournamentAll[Wta]; j++)
			{
				CWorldTour.STournamentBnk stournamentBnk = this.m_TourBnkAll[Wta][j];
				// An inactive tournament takes no space in that year, and its offsets are set to
				// -1 when saving.
				if (!stournamentBnk.IsActive(RealYear + i))
				{
					if (SaveOffset)
					{
						for (int k = 0; k < 2; k++)
						{
							for (int l = 0; l < 2; l++)
							{
								stournamentBnk.DbHeader[k][l].Offset[YearIndex] = -1;
							}
						}
					}
				}
				else
				{
					CWorldTour.SCategory scategory = this.m_CategoryAll[Wta][(int)stournamentBnk.Category];
					for (int k = 0; k < 2; k++)
					{
						for (int l = 0; l < 2; l++)
						{
							CWorldTour.STournamentDbHeader stournamentDbHeader = stournamentBnk.DbHeader[k][l];
							if (scategory.TypeNum == CWorldTour.ECatType.e_Davis)
							{
								// These skips match the ones in InitTournamentDbHeader. The
								// offsets therefore place exactly the draws that were given a
								// layout, one after another in bank order.
								if (l != 0 && this.m_DavisAllNbRound[Wta, 0] - (int)stournamentBnk.DavisRound > (int)scategory.Qualif[0].NbRound)
								{
									continue;
								}
							}
							else if ((l != 0 && scategory.Qualif[k].Draw == 0) || (l == 0 && stournamentBnk.NbRound[k] == 0))
							{
								continue;
							}
							if (SaveOffset)
							{
								stournamentDbHeader.Offset[YearIndex] = ByteOffset;
							}
							ByteOffset += (int)stournamentDbHeader.SizePerYear;
							CWorldTour.m_Crc[0] = stournamentDbHeader.SizePerYear;
							CWorldTour.m_Crc[1] = (uint)stournamentDbHeader.SizeMatch;
							CWorldTour.m_Crc[2] = stournamentDbHeader.NbMatch;
							CWorldTour.m_Crc[3] = stournamentDbHeader.NbPlayer;
							// Each value is folded in by rotating the 64-bit checksum left by one
							// bit and then adding the value. For example, 0x8000000000000001
							// rotates to 0x3 before the add.
							for (int m = 0; m < CWorldTour.m_Crc.Length; m++)
							{
								uint TopBit = (uint)(pCrc[YearIndex] >> 63 & 1UL);
								pCrc[YearIndex] = pCrc[YearIndex] << 1;
								pCrc[YearIndex] += TopBit + CWorldTour.m_Crc[m];
							}
						}
					}
				}
			}
			if (SaveOffset)
			{
				uint CrcHigh = (uint)(pCrc[YearIndex] >> 32);
				uint CrcLow = (uint)pCrc[YearIndex];
				UnityEngine.Debug.LogFormat("\tTournamentDb Size for Year {0:D} = {1:D} KB; CRC = 0x{2:X8}{3:X8}\n", new object[]
				{
					StartYear + YearIndex,
					ByteOffset / 1024,
					CrcHigh,
					CrcLow
				});
				// The result buffer for the year is reallocated only when missing or when its
				// length differs from the computed total.
				if (this.m_pTournamentResultDb[YearIndex] == null || ByteOffset != this.m_pTournamentResultDb[YearIndex].m_Buffer.Length)
				{
					this.m_pTournamentResultDb[YearIndex] = new CByteBuffer(ByteOffset, -1);
				}
			}
		}
	}

	internal void ClearActivePlayerDb()
	{
		// Drops the rank arrays of both sides for every year.
		for (int i = 0; i < CWorldTour.m_MaxYear; i++)
		{
			for (int j = 0; j < 2; j++)
			{
				this.m_ActivePlayerDb[j][i].pAllRank = null;
			}
		}
	}

	internal void SaveCurrentGameArrays()
	{
		// Stores references only, with no copies. RestoreCurrentGameArrays hands these same arrays
		// back.
		this.m_PlayerTourBak = this.m_PlayerTour;
		this.m_PlayerBnkBak = this.m_PlayerBnk;
		this.m_pActivePlayerBak = this.m_pActivePlayer;
		this.m_NbPlayerTotalBak = this.m_NbPlayerTotal;
		this.m_MaxPlayerTotalBak = this.m_MaxPlayerTotal;
	}

	internal void RestoreCurrentGameArrays()
	{
		this.m_PlayerTour = this.m_PlayerTourBak;
		this.m_PlayerBnk = this.m_PlayerBnkBak;
		this.m_pActivePlayer = this.m_pActivePlayerBak;
		this.m_NbPlayerTotal = this.m_NbPlayerTotalBak;
		this.m_MaxPlayerTotal = this.m_MaxPlayerTotalBak;
		// Backups are cleared after the restore, so a second restore without a new save would null
		// the working arrays.
		this.m_PlayerTourBak = null;
		this.m_PlayerBnkBak = null;
		this.m_pActivePlayerBak = null;
		this.m_NbPlayerTotalBak = (this.m_MaxPlayerTotalBak = 0);
	}

	internal void SetBanks(bool Wta, bool ReloadLanguage = true, bool RestoreCurrentGame = false, int Version = -1)
	{
		// The result, head-to-head, sorting and menu caches are reset on every call, even when the
		// early return below is taken.
		for (int i = 0; i < 2; i++)
		{
			this.m_TournamentResultCache[i].Year = -1;
			this.m_TournamentResultCache[i].RoundFilling = -1;
			this.m_TournamentResultCache[i].Round = 0;
		}
		for (int i = 0; i < this.m_HeadToHeadCacheInfo.Length; i++)
		{
			this.m_HeadToHeadCacheInfo[i].Player = -1;
		}
		CArray.Fill<short>(this.m_LastWeekSorted, -1);
		for (int i = 0; i < this.m_H2hDetailCache.Length; i++)
		{
			this.m_H2hDetailCache[i].Player[1] = (this.m_H2hDetailCache[i].Player[0] = -1);
		}
		this.m_MenuCareerPlayerNum = -1;
		bool VersionChanged = Version != -1 && Version != (int)this.m_BankVersion[CToo.Index(Wta)];
		// Nothing more is done when the version is unchanged, the side is the same and player
		// arrays already exist.
		if (!VersionChanged && Wta == this.m_WTA && this.m_PlayerTour != null)
		{
			return;
		}
		this.m_WTA = Wta;
		// The bank is loaded only when its version changes or when this side has no cached
		// tournaments yet.
		if (VersionChanged || this.m_TourBnkAll[(int)this.m_Wind] == null)
		{
			bool wta = this.m_WTA;
			int version = Version;
			this.LoadBank(wta, false, "Ini/Players.ATP.Ini", "Ini/Tour.ATP.Ini", version, false);
		}
		this.m_StartAge = CToo.m_Ini.GetInt("WT_OldAge", this.m_WTA ? "StartAgeWTA" : "StartAgeATP", this.m_WTA ? 18 : 18, true);
		this.m_OldAge = CToo.m_Ini.GetInt("WT_OldAge", this.m_WTA ? "OldAgeWTA" : "OldAgeATP", this.m_WTA ? 26 : 28, true);
		this.m_MaxPotentialAt14 = CToo.m_Ini.GetFloat(this.m_TourSection[(int)this.m_Wind], "MaxPotentialAt14", 20f);
		if (ReloadLanguage)
		{
			CToo.m_Ini.SetValue("WT_Static", "WTA", this.m_WTA);
			string language = CGameSys.GetLangage();
			CMenuManagerSys.ParseLanguageFile(language, (int)this.m_Wind, "Text");
			// When the new side needs more active players than the current arrays hold, the
			// sorted-player arrays are dropped. They are reallocated further down at the larger
			// size.
			if (this.m_MaxPlayerTotalAll[(int)this.m_Wind] != this.m_MaxPlayerTotal)
			{
				this.ClearExtraArrays();
			}
			if (this.m_MaxActivePlayerAll[(int)this.m_Wind] > this.m_MaxActivePlayer)
			{
				for (int i = 0; i < 8; i++)
				{
					this.m_SortedPlayer[i] = null;
				}
				this.m_SortingPlayer = null;
				this.m_pActivePlayer = null;
			}
		}
		this.m_NbTournament = this.m_NbTournamentAll[(int)this.m_Wind];
		this.m_MaxTournament = this.m_MaxTournamentAll[(int)this.m_Wind];
		// The active player capacity only grows, so that arrays sized for one side also fit the
		// other.
		this.m_MaxActivePlayer = Mathf.Max(this.m_MaxActivePlayer, this.m_MaxActivePlayerAll[(int)this.m_Wind]);
		this.m_NbPlayerBnk = (this.m_NbPlayerBnkBase = this.m_NbPlayerBnkAll[(int)this.m_Wind]);
		// The base count leaves out the free player slots of this side.
		this.m_NbPlayerBnkBase -= this.m_FreePlayerSlotsAll[(int)this.m_Wind];
		this.m_Category = this.m_CategoryAll[(int)this.m_Wind];
		this.m_TourBnk = this.m_TourBnkAll[(int)this.m_Wind];
		this.m_TourBnkYear = 0;
		if (RestoreCurrentGame)
		{
			this.RestoreCurrentGameArrays();
		}
		else
		{
			this.m_NbPlayerTotal = this.m_NbPlayerTotalAll[(int)this.m_Wind];
			this.m_MaxPlayerTotal = this.m_MaxPlayerTotalAll[(int)this.m_Wind];
			if (this.m_PlayerTour == null)
			{
				this.m_PlayerTour = CArrayTe.NewSPlayerTour(this.m_MaxPlayerTotal);
				this.m_PlayerBnk = new CPlayerBnk[this.m_MaxPlayerTotal];
			}
			// The working bank gets references to this side's cached players, one for each slot up
			// to the side's maximum.
			for (int i = 0; i < this.m_MaxPlayerTotal; i++)
			{
				this.m_PlayerBnk[i] = this.m_PlayerBnkAll[(int)this.m_Wind][i];
			}
		}
		// The next-in and head-to-head arrays are allocated only once, sized by the maximum player
		// count at that time. ExtendBanks replaces them when the bank grows.
		if (this.m_pNextIn[0] == null)
		{
			for (int i = 0; i < 2; i++)
			{
				this.m_pNextIn[i] = new int[this.m_MaxPlayerTotal];
			}
			for (int i = 0; i < 4; i++)
			{
				this.m_pHeadToHeadCache[i] = CArrayTe.NewSHeadToHead(this.m_MaxPlayerTotal);
			}
		}
		if (this.m_pActivePlayer == null)
		{
			this.m_pActivePlayer = new short[this.m_MaxActivePlayer];
			for (int i = 0; i < 8; i++)
			{
				this.m_SortedPlayer[i] = CArrayTe.NewCRank2Player(this.m_MaxActivePlayer);
			}
			this.m_SortingPlayer = new int[this.m_MaxActivePlayer];
			this.ClearActivePlayers();
		}
		CToo.m_Ini.SetValue("WT_Intern", "NbPlayersBnk", (double)this.m_NbPlayerBnk);
		CToo.m_Ini.SetValue("WT_Intern", "FirstYear", (double)this.m_FirstYear[(int)this.m_Wind]);
		CToo.m_Ini.SetValue("WT_Intern", "LastYear", (double)this.m_LastYear[(int)this.m_Wind]);
		// Recounts the team cup rounds from the tournament list of the side now active, which
		// replaces the value left by the other side.
		this.m_Davis[0].NbRound = 0;
		for (int j = 0; j < this.m_NbTournament; j++)
		{
			CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(j);
			CWorldTour.SCategory scategory = this.m_Category[(int)tourBnk.Category];
			if (scategory.TypeNum == CWorldTour.ECatType.e_Davis)
			{
				this.m_Davis[0].NbRound++;
			}
		}
		UnityEngine.Debug.LogFormat("\tFound {0:D} Country cup rounds for {1} Tour (Max = {2:D})\n", new object[]
		{
			this.m_Davis[0].NbRound,
			Wta ? "Women" : "Men",
			7
		});
		this.ResetPlayerFilter();
	}

	internal void ExtendBanks(int NeedPlayer = -1)
	{
		// Nothing happens when the requested count already fits. A call with no count grows the
		// bank anyway.
		if (NeedPlayer > 0 && NeedPlayer <= this.m_MaxPlayerTotal)
		{
			return;
		}
		// Growth is 15% above the requested count, or 25% above the current size. For example, a
		// need of 1000 gives 1150.
		int NewMaxPlayer = (int)((NeedPlayer > 0) ? ((float)NeedPlayer * 1.15f) : ((float)this.m_MaxPlayerTotal * 1.25f));
		SPlayerTour[] NewPlayerTour = new SPlayerTour[NewMaxPlayer];
		CPlayerBnk[] NewPlayerBnk = new CPlayerBnk[NewMaxPlayer];
		for (int i = 0; i < this.m_MaxPlayerTotal; i++)
		{
			NewPlayerTour[i] = this.m_PlayerTour[i];
			NewPlayerBnk[i] = this.m_PlayerBnk[i];
		}
		for (int i = this.m_MaxPlayerTotal; i < NewMaxPlayer; i++)
		{
			NewPlayerTour[i] = new SPlayerTour();
			NewPlayerBnk[i] = new CPlayerBnk();
		}
		this.m_PlayerTour = NewPlayerTour;
		this.m_PlayerBnk = NewPlayerBnk;
		// These caches are replaced with fresh empty arrays at the new size, so their previous
		// contents are lost.
		for (int i = 0; i < 2; i++)
		{
			this.m_pNextIn[i] = new int[NewMaxPlayer];
		}
		for (int i = 0; i < this.m_pHeadToHeadCache.Length; i++)
		{
			this.m_pHeadToHeadCache[i] = CArrayTe.NewSHeadToHead(NewMaxPlayer);
		}
		UnityEngine.Debug.LogFormat("Extended player bank from {0} to {1} players", new object[]
		{
			this.m_MaxPlayerTotal,
			NewMaxPlayer
		});
		// Updated last because the copy loop and the log message above rely on the old size.
		this.m_MaxPlayerTotal = NewMaxPlayer;
	}
}
