using UnityEngine;
using System.IO;

internal partial class CWorldTour
{
	// ----- Used for compatibility test -----
	internal CSavCheck CreateSavCheckForOlderVersion(int Version,bool Wta)
	{
		// We create the compatibility check for a given version.

		CSavCheck Check = null;	// We give it a default value because the compiler doesn't see its use.
		if (Version == 1)
		{
			if (!Wta)
			{
				Check = new CSavCheck();
				Check.m_TrnCrc = new ulong[]{
					0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 
					0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf,
					0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 
					0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf,
					0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 
					0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf,
					0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0xff30d10bca4c6301, 0x3968daad6ff5a5bf, 0xff30d10bca4c6301, 0xff30d10bca4c6301};
				Check.NbTournament = 438;
				Check.NbPlayerBnk = 4100;
				Check.FirstYear = 1973;
			}
			else
			{
				Check = new CSavCheck();
				Check.m_TrnCrc = new ulong[]{
					0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 
					0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 
					0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 
					0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 
					0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23,
					0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x1dcd446a675de74b, 0x2c06b59048edcf23, 0x1dcd446a675de74b, 0x1dcd446a675de74b};
				Check.NbTournament = 432;
				Check.NbPlayerBnk = 3432;
				Check.FirstYear = 1983;
			}
		}
		else
		{
			Debug.LogErrorFormat("Error: requested a SavCheck for the unsupported {0} version ! (Wta = {1})",Version,Wta);
			return null;
		}

		// We calculate the tournament ressource Crc because Tournament.Ini must be read to get the NbTournament, and to count the CRCs.

		int BankNum = CToo.Index(Wta);
		if (m_BankModStatus[BankNum][2] == EModdingStatus.e_Modded)
		{
			Check.NbTournament = m_NbTournamentAll[BankNum];
		}

		if ((m_BankModStatus[BankNum][2] == EModdingStatus.e_Modded) || (m_BankModStatus[BankNum][1] == EModdingStatus.e_Modded))
		{
			// We change the read status.

			int OldVersion = m_BankVersion[BankNum];
			bool OldWta = m_WTA;
			m_WTA = Wta;
			m_BankVersion[BankNum] = Version;

			// We use the ressources from their individual banks.

			if (m_BankModStatus[BankNum][1] != EModdingStatus.e_Modded)
			{
				LoadCategory("Ini/TourCategory.ATP.Ini");
			}
			if (m_BankModStatus[BankNum][2] != EModdingStatus.e_Modded)
			{
				LoadTourIni(null,0);
			}
			InitTournamentDbHeader();	// We have maybe changed the tournament data for the categories which are SmallTourCategory, so we must update the TournamentDbHeader.

			// We calculate the TournamentDb CRC for this Tournament.

			Check.CalculateCRC(Wta);

			// We restore the original read status.

			m_WTA = OldWta;
			m_BankVersion[BankNum] = OldVersion;

			// We restore the original ressources.

			if (m_BankModStatus[BankNum][1] != EModdingStatus.e_Modded)
			{
				LoadCategory("Ini/TourCategory.ATP.Ini");
			}
			if (m_BankModStatus[BankNum][2] != EModdingStatus.e_Modded)
			{
				LoadTourIni(null,0);
			}
			InitTournamentDbHeader();
		}

		// We use the NbPlayerBnk and FirstYear of the PlayerIni for this part.

		if (m_BankModStatus[BankNum][0] == EModdingStatus.e_Modded)
		{
			Check.NbPlayerBnk = m_NbPlayerBnkAll[BankNum];
			Check.FirstYear = m_FirstYear[BankNum];
		}

		// We return the created CSavCheck.

		return Check;
	}

	// ----- Compatibility check -----
	internal CTooFile CheckSavValidity(string SaveFile,SSaveHeader Header,int ForceTour=-1,bool LoadTour=false)
	{
		int SaveNbPlayer = m_NbPlayerTotal;
		CTooFile File = CTooFile.Open(SaveFile,FileAccess.Read,true);
		if (File == null)
		{
			Header.Clear();
			return null;
		}

		{
			ushort ChunkID;
			int ChunkSize;
			int Version;

			// We load the Header.

			if (!File.GetChunkInfo(out ChunkID,out ChunkSize,out Version) || ChunkID != (ushort)EChunk.e_Chunk_Header)
			{
				File.Close();
				Debug.LogWarningFormat("Warning: file '{0}' is not a correct Savefile for WorldTour !!\n",SaveFile);
				return null;
			}

			try
			{
				Header.Load(File,Version);

				if (Header.Label != es_HeaderLabel || !File.GetChunkInfo(out ChunkID,out ChunkSize,out Version) || ChunkID != (ushort)EChunk.e_Chunk_TrnCrc)
				{
					File.Close();
					Debug.LogWarningFormat("Warning: file '{0}' is not a correct Savefile for WorldTour !!\n",SaveFile);
					return null;
				}

				// We load the TournamentDB CRC from the Savefile.
				
				if (Header.MaxYear != m_MaxYear)
				{
					Debug.LogWarningFormat("Warning: Savefile '{0}' has a different MaxYear ({1:D} instead of {2:D}) !!\n",SaveFile,Header.MaxYear,m_MaxYear);
					File.Close();
					return null;
				}

				if (m_SavTrnCrc == null)
				{
					m_SavTrnCrc = new ulong[m_MaxYear];
				}
				for (int i=0 ; i<Header.MaxYear ; i++)
				{
					m_SavTrnCrc[i] = File.ReadULong();
				}
			}
			catch
			{
				File.Close();
				Debug.LogWarningFormat("Warning: file '{0}' is not a correct Savefile for WorldTour !!\n",SaveFile);
				return null;
			}
		}

		bool Wta = (ForceTour != -1) ? (ForceTour != 0) : Header.Wta;
		bool Wta0 = m_WTA;
		bool Wind0Modif = false;
		int BankNum = Wta ? 1 : 0;
		int OldVersion = m_BankVersion[m_Wind];


		// We check the validity.

		CSavCheck Check = null;
		if (Locked(Header))
		{
			File.Close();
			return null;
		}

		// WHITE lie :initially 'out of range' (Header.BankVersion = 3) combined with '(Header.BankVersion == 2)'
		// is used for datas that have no bank to compare to (like RankingDisplayType).
		Header.BankVersion = (short)Mathf.Clamp(Header.BankVersion,1,2);

		if (Header.BankVersion == 2 || (m_TourBnkAll[BankNum]==null))
		{
			if((m_TourBnkAll[BankNum]==null) || (  ((m_BankVersion[BankNum] != 2) && ((m_SavCheck[BankNum][0]==null) || (m_SavCheck[BankNum][0].m_TrnCrc == null) ))  ) )
			{
				// We can load the last version banks with the save bank directly (except if we are loading the rest of the data, in which case we reload the current tour after).
				Wind0Modif = !LoadTour && (m_TourBnkAll[m_Wind]!=null);
				if (Wind0Modif)
				{
					SaveCurrentGameArrays();
				}
				LoadBank(Wta,!LoadTour,"Ini/Players.ATP.Ini","Ini/Tour.ATP.Ini",Header.BankVersion,Wind0Modif);
			}
		}

		if (Header.BankVersion!=2 && m_SavCheck[BankNum][Header.BankVersion]==null)
		{
			m_SavCheck[BankNum][Header.BankVersion] = CreateSavCheckForOlderVersion(Header.BankVersion,Wta);
		}
		
		Check = m_SavCheck[BankNum][(Header.BankVersion==2) ? 0 : Header.BankVersion];
		
		if (Header.NbTournament > Check.NbTournament)
		{
			Debug.LogWarningFormat("Warning: Savefile '{0}' has too much tournament ({1:D}, max = {2:D}) !!\n",SaveFile,Header.NbTournament,Check.NbTournament);
			if (CToo.m_Ini.GetBool("WT_Static","SavCheckNbTrnt",true))
			{
				CTooFile.Close(ref(File));
			}
		}
		if (Header.NbPlayerBnk != Check.NbPlayerBnk)
		{
			Debug.LogWarningFormat("Warning: Savefile '{0}' doesn't have same NbPlayerBnk ({1:D}, it should be = {2:D}) !!\n",SaveFile,Header.NbPlayerBnk,Check.NbPlayerBnk);
			CTooFile.Close(ref(File));
		}

		if (File!=null)
		{
			int YearNum = Header.RealYear - Header.FirstYear + 1;
			if (Header.Week == 0 || Header.Week == 52)
			{
				YearNum++;
			}
			YearNum = Mathf.Min(m_SavTrnCrc.Length,YearNum);	// We shouldn't have to do this because the Savefile shouldn't have hight Week numbers, but there was a bug in 1.1.1 that could set it to 54.

			for (int i=0 ; i<YearNum ; i++)
			{
				ulong BankCRC;
				if (Check.m_TrnCrc!=null)
				{
					int YearOffset = Header.FirstYear + i - Check.FirstYear;
					if (YearOffset>=0 && YearOffset<Check.m_TrnCrc.Length)
					{
						BankCRC = Check.m_TrnCrc[YearOffset];
					}
					else
					{
						continue;
					}
				}
				else
				{
					BankCRC = CalculateDbOffset(Header.FirstYear + i,Header.FirstYear + i,false,BankNum);
				}

				if (BankCRC != m_SavTrnCrc[i])
				{
					// Note: there was a mistake in the Tour.Ini, in v1.2.3, in the date of the Indian Wells tournament (-1 instead of -2), which didn't affect the modded bank v7.
					// To not break all savefiles made with previous mml bank versions, we don't check old savefiles for the MML bank.
					if (Header.SavedWithSubBuild >= 20190610 || m_SavTrnCrc[i]!=0 || i<(YearNum-1))
					{
						Debug.LogWarningFormat("Warning: Savefile '{0}' has different TournamentDbCRC for Year {1:D} (because of changes in the Tour.ini ?)({2} != {3})\n",SaveFile,Header.FirstYear + i,BankCRC,m_SavTrnCrc[i]);
						CTooFile.Close(ref(File));
						break;
					}
				}
			}
		}

		if (Wind0Modif)
		{
			SetBanks(Wta0,false,true,OldVersion);
		}

		CAssert.Check(SaveNbPlayer==m_NbPlayerTotal || LoadTour, "CheckSav destroyed m_NbPlayerTotal !");

		return File;
	}

	// ----- First name change -----
	// This is used by mods for the iPad version to avoid legal issues.

	internal string ChangeName(string Str)
	{
		bool FamilyName = false;
		string Out = string.Empty;
		for (int i=0 ; i<Str.Length ; i++)
		{
			char c = Str[i];
			if (!FamilyName)
			{
				if (Str[i]==' ')
				{
					FamilyName = true;
					Out = Str.Substring(0,i+1);
				}
				continue;
			}
			for (int j=0 ; j<m_ScramblingLetter.Length ; j+=2)
			{
				if (c == m_ScramblingLetter[j])
				{
					c = m_ScramblingLetter[j+1];
					break;
				}
				else if ((c | 32) == m_ScramblingLetter[j])
				{
					c = (char)((int)m_ScramblingLetter[j+1] & ~32);
					break;
				}
			}
			Out += c;
		}
		if (Out.Length == 0)
		{
			Out = Str;
		}
		return Out;
	}

	internal void ScramblePlayerNameForAppStores()
	{
		// Step 1: 1st name change.

		int[] NameInCollision = new int[m_NbPlayerBnk];
		CArray.Fill(NameInCollision,-1,-1);

		for (int i=0 ; i<m_NbPlayerBnk ; i++)
		{
			CPlayerBnk pb = GetPlayerBnk(i);
			if (pb.Name.Length == 0)
			{
				continue;
			}

			pb.Name = ChangeName(pb.Name);	// We always change the name, to not reveal a player.

			if (NameInCollision[i] != -1)
			{
				continue;
			}

			int Collision = -1;
			for (int j=i+1 ; j<m_NbPlayerBnk ; j++)
			{
				CPlayerBnk pb2 = GetPlayerBnk(j);
				if (pb2.Name.Length == 0)
				{
					continue;
				}
				// We check the same country plus the same NameChar correspond. This way a family with the same family name will have the same 1st name change (ex : Wawrinka).
				if ((pb2.Country == pb.Country) && (NameInCollision[j] == -1))
				{
					int Index = 0;
					while (Index < pb2.Name.Length && pb2.Name[Index]!=' ')
					{
						Index++;
					}
					if (Index < pb2.Name.Length && string.Compare(pb2.Name,0,pb.Name,0,Index,true)==0)
					{
						continue;
					}
					Collision = j;
					if (pb2.Name[0] == pb.Name[0]) // The collision must be an identic first letter to be acceptable (for the 1st name change).
					{
						break;
					}
				}
			}

			if (Collision != -1)
			{
				CPlayerBnk pb2 = GetPlayerBnk(Collision);
				NameInCollision[i] = Collision;
				NameInCollision[Collision] = i;
				// We do not consider glitchs (for instance on the FamilyName only), change on the 1st name only.
				string Temp = string.Empty;
				string Temp2 = string.Empty;
				int NumA = pb2.NbFirstNameChar;
				int NumB = pb.NbFirstNameChar;
				Temp = pb2.Name.Substring(0,NumA);
				if (NumA < pb2.Name.Length) // Get the separator if there's one.
				{
					Temp += ' ';
					NumA++;
				}
				Temp2 = pb.Name.Substring(0,NumB);
				if (NumB < pb.Name.Length) //Not sure this case happen, but let's protect just in case
				{
					Temp2 += ' ';
					NumB++;
				}
				pb.Name = Temp + pb.Name.Substring(NumB);
				pb2.Name = Temp2 + pb2.Name.Substring(NumA);
				pb.NbFirstNameChar = (byte)(NumA-1);
				pb2.NbFirstNameChar = (byte)(NumB-1);
			}
			else
			{
				Debug.LogFormat("1st Name not changed => {0} (Best = {1:D})\n",pb.Name,pb.BestRank);
			}
		}

		// Step 2 : family name change (impossible, because CConvertPlayer would need to reconstruct also the 'filter' field,
		// which would require to change all the letters of the first and second names one by one. Too much time spent for this work (1 to 2 hours).
	}

	// ----- Country Code conversion for app stores -----

	// This will replace the Player Country Code with a 2 char standardized code before exporting the code.
	internal string ConvertCountryCode(string CountryCode)
	{
		for (int i=0 ; i<ConvertCountryCode_CountryToCountry.Length ; i+=2)
		{
			if (ConvertCountryCode_CountryToCountry[i].Equals(CountryCode,System.StringComparison.OrdinalIgnoreCase))
			{
				return ConvertCountryCode_CountryToCountry[i+1];
			}
		}
		return CountryCode;
	}

	// ----- Miscellaneous -----
	internal void SetDoubleHand(CPlayerBnk pb,bool PureJunior=false)
	{
		if (m_WTA)
		{
			float OneHandProba = PureJunior ? 0.8f : 0.9f;	// pure juniors mainly play the double back all over the world, so put less probability
			pb.Talent[(int)ETalent.e_DoubleHandBackhand] = CToo.Index(TemRandom() < OneHandProba);
			if (pb.Talent[(int)ETalent.e_DoubleHandBackhand] != 0)
			{
				// We do this test here because SetDoubleHand is called before setting the style.
				if (pb.Style == EPlayStyle.e_Counter)
				{
					pb.Talent[(int)ETalent.e_DoubleHandForehand] = CToo.Index(TemRandom(40) == 0);
				}
				else
				{
					pb.Talent[(int)ETalent.e_DoubleHandForehand] = CToo.Index(TemRandom(150) == 0);
				}
			}
		}
		else
		{
			float OneHandProba = PureJunior ? 0.65f : 0.8f;	// pure juniors mainly play the double back all over the world, so put less probability
			pb.Talent[(int)ETalent.e_DoubleHandBackhand] = CToo.Index(TemRandom() < OneHandProba);
			if (pb.Talent[(int)ETalent.e_DoubleHandBackhand] != 0)
			{
				// We do this test here because SetDoubleHand is called before setting the style.
				if (pb.Style == EPlayStyle.e_Counter)
				{
					pb.Talent[(int)ETalent.e_DoubleHandForehand] = CToo.Index(TemRandom(50) == 0);
				}
				else
				{
					pb.Talent[(int)ETalent.e_DoubleHandForehand] = CToo.Index(TemRandom(250) == 0);
				}
			}
		}
	}
	
	internal void HandleLuckInDraw(SPlayerTour p)
	{
		#if (UNITY_IOS||UNITY_TVOS||UNITY_ANDROID||UNITY_WEBGL) && !UNITY_EDITOR
		return;
		#else

		// We give a bonus to the player depending on its coach's luck.

		CCoach Coach = m_Coach[p.CoachNum];
		if (Coach.m_Luck == 0.0f)
		{
			return;
		}

		for (int i=0 ; i<2 ; i++)
		{
			if (p.Compet[i].TrnInWeek == -1)
			{
				continue;
			}

			int j;
			STournamentWeek TrnWeek = m_TournamentOfWeek[(int)p.Compet[i].TrnInWeek][i];
			STournamentBnk TrnBnk = GetTourBnk(TrnWeek.BnkNum);
			SCategory Category = m_Category[(int)TrnBnk.Category];

			if (Category.TypeNum == ECatType.e_Masters || Category.TypeNum == ECatType.e_Davis)
			{
				continue;
			}

			if (TrnWeek.NbRound != TrnWeek.Round)
			{
				continue;	// For special case, like when the AI walkover, or if the human has abandonned the tournament.
			}


			if (TemRandom() >= Coach.m_Luck * es_Coach_MaxLuckBonus)
			{
				continue;
			}

			// We get the position of the player.

			for (j=0 ; j<TrnWeek.NbMatch*2 ; j++)
			{
				if (TrnWeek.Match[j>>1].Player[j&1]==p.TourNum || (i==1 && TrnWeek.Partner[j]==p.TourNum))
				{
					break;
				}
			}

			CAssert.Check(j<TrnWeek.NbMatch*2);

			if (j==TrnWeek.NbMatch*2)
			{
				continue;
			}

			// We exchange the position with the bye or qualifier.

			int k=j^1;

			if (
				(
					 TrnWeek.Seed[k] == -3 || TrnWeek.Seed[k]== -4 || TrnWeek.Seed[k] == -5 		// It's a wildcard or a protected ranking (US Open)
					 || TrnWeek.Match[k>>1].Player[k&1]==-2	// It's a bye
					)
				&& !IsHuman(TrnWeek.Match[k>>1].Player[k&1]) 	// It this bye is not our own player
			) 
			{
				continue;
			}

			// We retrieve a position with seed >= 0, or in the best ranking (identical behaviour in both case), for an empty position or a qualifier (and not our own player).

			bool HighPos = (TrnWeek.Seed[k]>=0);
			int BestPos = -1;
			for (j=0 ; j<TrnWeek.NbMatch*2 ; j++)
			{
				if (HighPos && TrnWeek.Seed[j^1]>=0)
				{
					continue;
				}

				if(IsHuman(TrnWeek.Match[j>>1].Player[j&1]))
				{
					continue;
				}

				if (j != (k^1) && (TrnWeek.Seed[j] == -3 || TrnWeek.Seed[j] == -4 || TrnWeek.Seed[j] == -5))
				{
					break;	// A wildcard !
				}

				if (TrnWeek.Seed[j]>=0 || TrnWeek.Match[j>>1].Player[j&1]<0)
				{
					continue;
				}

				// Note: don't consider upper/lower/wta ranking, finally round number too much complicated (need to reconstruct even teams to be able to determine in which round a replacement will end).
				if (BestPos==-1 || TrnWeek.Rank[j][0]>TrnWeek.Rank[BestPos][0])
				{
					BestPos = j;
				}
			}

			if (j == TrnWeek.NbMatch*2)
			{
				if (BestPos==-1)
				{
					continue;
				}
				j = BestPos;
			}

			// We exchange the position.
			if (HighPos)
			{
				j ^= 1;
				k ^= 1;
			}

			// We exchange all fields.

			CToo.Swap(ref(TrnWeek.Seed[j]),ref(TrnWeek.Seed[k]));
			CToo.Swap(ref(TrnWeek.Partner[j]),ref(TrnWeek.Partner[k]));
			CToo.Swap(ref(TrnWeek.Rank[j][0]),ref(TrnWeek.Rank[k][0]));
			CToo.Swap(ref(TrnWeek.Rank[j][1]),ref(TrnWeek.Rank[k][1]));
			CToo.Swap(ref(TrnWeek.Match[j>>1].Player[j&1]),ref(TrnWeek.Match[k>>1].Player[k&1]));
		}
		#endif
	}

	// ----- Training -----

	internal ETrainerSkill PlayerSkillToTrainerSkill(ESkill Num)
	{
		Num = (ESkill)((int)Num%1000);

		if ((int)Num>=(int)ESkill.e_Reflexes && (int)Num<=(int)ESkill.e_Passing)
		{
			return ETrainerSkill.e_TS_Rally;
		}
		if ((int)Num>=(int)ESkill.e_Service_Power && (int)Num<=(int)ESkill.e_Service_Precision)
		{
			return ETrainerSkill.e_TS_Service;
		}
		if (((int)Num>=(int)ESkill.e_Smash && (int)Num<(int)ESkill.e_ForehandVolley) || Num == ESkill.e_TopSpin)
		{
			return ETrainerSkill.e_TS_SpecialShots;
		}
		if ((int)Num>=(int)ESkill.e_ForehandVolley && (int)Num<=(int)ESkill.e_NetPresence)
		{
			return ETrainerSkill.e_TS_Volley;
		}
		if ((int)Num>=(int)ESkill.e_Ice_Resistance && (int)Num<=(int)ESkill.e_Service_Flexibility)
		{
			return ETrainerSkill.e_TS_Physical;
		}
		if ((int)Num>=(int)ESkill.e_Concentration && (int)Num<=(int)ESkill.e_Motivation)
		{
			return ETrainerSkill.e_TS_Mental;
		}
		CAssert.Check(false);
		return ETrainerSkill.e_TS_None;
	}

	// If you update this function, check CEd_History.CalculateSkill to see if you need to update it too.
	// Before calling HumanNearTournament or PlayerAtTournament, you need to call GetHumanExtra first so that its content is valid !
	internal float GetTrainerBonus(CPlayerBnk pb,ETrainerSkill Skill,EBasePoint BasePoint=EBasePoint.e_Scale)
	{
		SPlayerTour p = GetPlayerTour(pb.TourNum);
		CCoach c = m_Coach[p.CoachNum];
		CCoach.SHumanExtra he = GetHumanExtra(p);
		float TrainerBonus = (BasePoint==EBasePoint.e_BasePointWithNegativeBonus) ? -1.0f : 0.0f;

		for (int i=0 ; i<(int)ESlot.e_NbTrainer ; i++)
		{
			CCoach.STeam Trainer = c.m_Team[i];
			if (Trainer.Num == -1)
			{
				continue;
			}

			bool InTournament = false;
			if (Trainer.AtTournament != he.AtTournament)
			{
				if (i == (int)ESlot.e_AgingSpecialist)
				{
					if (c.m_GoingTo == he.AtTournament)
					{
						InTournament = true;
					}
				}
				else
				{
					for (int j=0 ; j<c.m_NbPlayer ; j++)
					{
						CCoach.SHumanExtra he1 = c.m_Player[j];
						if (((Trainer.TravelWith & (1 << j))!=0) && he1.InPlane)
						{
							if (he1.AtTournament == he.AtTournament)
							{
								InTournament = true;
							}
							break;
						}
					}
				}
			}
			else
			{
				InTournament = true;
			}
			
			if (InTournament)
			{
				// We only add the training bonus if the trainer is at the tournament.
				STrainer PwrUp = m_Trainer[(int)Trainer.Num];

				if (PwrUp.MajorSkill == Skill)
				{
					TrainerBonus = Mathf.Max(TrainerBonus,PwrUp.SkillLevel[0]);
				}

				if (PwrUp.MinorSkill == Skill)
				{
					TrainerBonus = Mathf.Max(TrainerBonus,PwrUp.SkillLevel[1]);
				}

				if (Skill != ETrainerSkill.e_TS_Physiotherapist && Skill != ETrainerSkill.e_TS_AgingSpecialist)
				{
					if ((PwrUp.SkillLevel[2] != 0.0f && (BasePoint!=EBasePoint.e_BasePointWithNegativeBonus)) || (Trainer.Num == 80 || (PwrUp.MajorSkill == ETrainerSkill.e_TS_Assistant) || (PwrUp.MinorSkill==ETrainerSkill.e_TS_Assistant)))
					{
						// WildCard can have -1 ! (to remove a base point).
						TrainerBonus = Mathf.Max(TrainerBonus,PwrUp.SkillLevel[2]);
					}
				}
			}
		}

		if (Skill == ETrainerSkill.e_TS_Volley)
		{
			// Volley training is accumulative.
			TrainerBonus += (100.0f + TrainerBonus) * m_VolleyTrainingBonus[(int)pb.Style];
		}

		return (BasePoint==EBasePoint.e_Scale) ? 1.0f + TrainerBonus/100.0f : TrainerBonus;
	}

	internal int TrainSkill(int PlayerNum,ESkill SkillNum,int NbHour,float Scale=1.0f,ETrainingMode Mode=ETrainingMode.e_Special)
	{
		SPlayerTour AI = GetPlayerTour(PlayerNum);
		CPlayerBnk AIPlayer = CGame.m_Tour.GetPlayerBnk(PlayerNum);
		float SurfSkillMod = 1.0f;
		float TirednessMod = 0.0f;
		float TirednessScale = 1.0f;

		bool Reverse = ((int)SkillNum >= 1000);
		if (Reverse)
		{
			SkillNum = (ESkill)((int)SkillNum%1000);
		}

		switch (SkillNum)
		{
		case ESkill.e_Smash:
		case ESkill.e_Service_Power:
		case ESkill.e_Service_Consistency:
		case ESkill.e_Service_Precision:
			SurfSkillMod = 0.0f;
			break;
		case ESkill.e_ForehandVolley:
		case ESkill.e_BackhandVolley:
		case ESkill.e_NetPresence:
			SurfSkillMod = 0.5f;
			break;
		case ESkill.e_Concentration:
		case ESkill.e_Focus:
		case ESkill.e_ColdBlood:
		case ESkill.e_Constancy:
		case ESkill.e_Tactic:
		case ESkill.e_Positioning:
		case ESkill.e_SelfEsteem:
		case ESkill.e_Motivation:
			SurfSkillMod = 0.0f;
			break;
		}

		switch (SkillNum)
		{
		case ESkill.e_Return:
		case ESkill.e_Passing:
		case ESkill.e_NetPresence:
			TirednessMod = 0.5f;
			break;
		}

		if (SkillNum >= ESkill.e_Concentration && SkillNum <= ESkill.e_Motivation)
		{
			TirednessScale = 0.333f;
		}
		else if (AI.Human)
		{
			CCoach.SHumanExtra he = GetHumanExtra(AI);
			if (he.IsInjured())
			{
				Scale *= he.GetInjuryTrainScaling();
			}
		}

		if (SkillNum <= ESkill.e_TopSpin)
		{
			Scale *= 1.0f - m_TrainTechnicSkillOldAgeDrop * AIPlayer.OldAgeCoeff;	// We put a malus depending on the player age.
		}

		if (SkillNum == ESkill.e_TopSpin)
		{
			// We divide by two because this skill is really difficult to train (we don't want people to always select this skill !).
			Scale *= 0.45f;
		}

		if (Mode != ETrainingMode.e_Special)
		{
			Scale *= GetTrainerBonus(AIPlayer,PlayerSkillToTrainerSkill(SkillNum));
		}

		Scale *= Mathf.Lerp(0.98f,1.03f,AIPlayer.Skill[(int)ESkill.e_Natural_Talent]*0.01f);


		float TargetSkill = AIPlayer.GetPotential(SkillNum,CPlayerBnk.EPotentialMode.e_PM_Normal);

		float Pow = CToo.m_Ini.GetFloat("WT_Training","PowSkill",0.5f);
		float Factor = CToo.m_Ini.GetFloat("WT_Training",m_MulSkillDiff[m_Global.Difficulty],0.4f)*Scale;
		Pow *= (1.0f + AIPlayer.Talent[2]/2000.0f);
		int OldNbInjured = m_GotInjuredCount;

		if (Mode == ETrainingMode.e_Special)
		{
			TirednessMod *= Scale;
			SurfSkillMod *= Scale;
		}

		int i;
		for (i=0 ; i<NbHour ; i++)
		{
			if ((AIPlayer.Skill[(int)ESkill.e_Tired] == 0.0f && TirednessScale != 0.0f && Mode != ETrainingMode.e_Special)
			   || (OldNbInjured!=m_GotInjuredCount))
			{
				break;
			}

			if (Reverse)
			{
				// Reverse = Meaning the skill is the negative bonus skill of the sibling !
				float Source = AIPlayer.Skill[(int)SkillNum];
				float Diff = CMath.PowMin(Source,Pow,0.1f)*Factor;
				AIPlayer.Skill[(int)SkillNum] = Mathf.Max(AIPlayer.Skill[(int)SkillNum] - Diff,0.0f);
			}
			else
			{
				float Diff = TargetSkill - AIPlayer.Skill[(int)SkillNum];
				float Step = CMath.PowMin(Diff,Pow,0.1f)*Factor;
				AIPlayer.Skill[(int)SkillNum] = Mathf.Min(AIPlayer.Skill[(int)SkillNum] + Step,100.0f);
			}

			if (Mode != ETrainingMode.e_Special)
			{
				if (TirednessMod != 0)
				{
					TrainSkill(AIPlayer.TourNum,ESkill.e_Reflexes,1,TirednessMod,ETrainingMode.e_Special);
				}
				if (Mode == ETrainingMode.e_Normal)
				{
					if (SkillNum == ESkill.e_TopSpin)
					{
						TrainSkill(AIPlayer.TourNum,ESkill.e_Forehand_Consistency,1,0.2f,ETrainingMode.e_Special);
						TrainSkill(AIPlayer.TourNum,ESkill.e_Backhand_Consistency,1,0.1f,ETrainingMode.e_Special);
					}

					TrainTiredNess(AIPlayer,TirednessScale,1.0f);
				}
				if (SurfSkillMod != 0)
				{
					TrainSurface(AIPlayer,SurfSkillMod,1.0f);
				}
			}
		}

		return i;
		
	}

	static internal bool IsTiring(ETraining Type)
	{
		return (Type != ETraining.e_TP_Rest && Type != ETraining.e_TP_Yoga);
	}
}
