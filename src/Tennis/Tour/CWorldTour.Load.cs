/*
 * Saves the world tour's state as tagged chunks and restores it from a save file. WriteChunk
 * builds each chunk body in a reusable memory file. It then writes a header of a 2-byte chunk id,
 * a 4-byte body size and a 1-byte check value, followed by the body, so a reader can skip bodies
 * it does not handle. Load validates the file and resets player state, then reads chunks one by
 * one in file order through a switch that mirrors WriteChunk's layouts. It checks that each chunk
 * ends where its header says and warns about tracked chunks that never appeared. Afterwards it
 * patches saves from older builds, rebuilds derived state such as the active list, rankings and
 * tournament-week links, and exports values to the menu.
 */
using System;
using System.IO;
using UnityEngine;

internal partial class CWorldTour
{
	/// <summary>
	/// Writes one chunk. Param picks the sub-record for the ActivePlayerDb and HumanPlayer chunks
	/// and is written as a byte so Load can address the same slot; Obj is not read. When Fp is the
	/// memory file itself, the header is written in place with a zero size and patched afterwards.
	/// Otherwise the body is built in m_MemoryFile and copied to Fp after the header. Returns true
	/// in every path.
	/// </summary>
	internal bool WriteChunk(CTooFile Fp, EChunk Chunk, int Param = 0, object Obj = null)
	{
		bool isMemoryFile = Fp == this.m_MemoryFile;
		if (!isMemoryFile)
		{
			// The memory file is created once with a 2621440-byte capacity and rewound on later
			// calls, so old bytes past the new body may remain; only the size measured at the end
			// is copied.
			if (this.m_MemoryFile == null)
			{
				this.m_MemoryFile = CTooFile.Create("MemFile", false, FileAccess.Write, 2621440, -1);
			}
			else
			{
				this.m_MemoryFile.Seek(0L, SeekOrigin.Begin);
			}
		}
		// destination keeps the caller's file, because Fp is pointed at the memory file below.
		CTooFile destination = Fp;
		long offset = 0L;
		int chunkCrc = 0;
		if (isMemoryFile)
		{
			// In-place mode reserves the size int and check byte right after the id and remembers
			// their position, so they can be patched once the body length is known.
			Fp.WriteShort((short)Chunk);
			offset = Fp.GetPosition();
			Fp.WriteInt(0);
			Fp.WriteByte(0);
		}
		else
		{
			Fp = this.m_MemoryFile;
		}
		// chunkCrc holds only the value returned by the last Save call in a case, cut to one byte
		// in the header; cases that write raw values leave it at 0.
		switch (Chunk)
		{
		case EChunk.e_Chunk_Header:
			chunkCrc = this.m_SaveHeader.Save(Fp, Param);
			break;
		case EChunk.e_Chunk_TrnCrc:
		{
			// Writes one check value per tour year for the bank side selected by m_Wind.
			for (int i = 0; i < CWorldTour.m_MaxYear; i++)
			{
				Fp.WriteULong(this.m_TourBnkCrc[this.m_Wind][i]);
			}
			break;
		}
		case EChunk.e_Chunk_Global:
			chunkCrc = this.m_Global.Save(Fp);
			break;
		case EChunk.e_Chunk_DoRound:
			chunkCrc = this.m_DoRound.Save(Fp);
			break;
		case EChunk.e_Chunk_PlayerTour:
		{
			for (int i = 0; i < this.m_NbPlayerTotal; i++)
			{
				chunkCrc = this.GetPlayerTour(i).Save(Fp);
			}
			break;
		}
		case EChunk.e_Chunk_TeamRace:
		{
			for (int i = 0; i < this.m_TeamRace.Length; i++)
			{
				for (int j = 0; j < this.m_TeamRace[i].Length; j++)
				{
					chunkCrc = this.m_TeamRace[i][j].Save(Fp);
				}
			}
			break;
		}
		case EChunk.e_Chunk_Davis:
		{
			for (int i = 0; i < this.m_Davis.Length; i++)
			{
				chunkCrc = this.m_Davis[i].Save(Fp);
			}
			break;
		}
		case EChunk.e_Chunk_TournamentOfWeek:
		{
			for (int i = 0; i < this.m_TournamentOfWeek.Length; i++)
			{
				for (int j = 0; j < this.m_TournamentOfWeek[i].Length; j++)
				{
					chunkCrc = this.m_TournamentOfWeek[i][j].Save(Fp);
				}
			}
			break;
		}
		case EChunk.e_Chunk_TournamentOfNextWeek:
		{
			for (int i = 0; i < this.m_TournamentOfNextWeek.Length; i++)
			{
				for (int j = 0; j < this.m_TournamentOfNextWeek[i].Length; j++)
				{
					chunkCrc = this.m_TournamentOfNextWeek[i][j].Save(Fp);
				}
			}
			break;
		}
		case EChunk.e_Chunk_MasterFinalResult:
		{
			// Walks the first 100 categories and, for each Masters category, its linked list of
			// tournament banks. Each record is IniIndex, Num, then for each result array a length
			// byte followed by its entries. A closing -1 marks the end, which Load uses to stop
			// reading.
			for (int j = 0; j < 100; j++)
			{
				CWorldTour.SCategory category = this.m_Category[j];
				if (category.TypeNum == CWorldTour.ECatType.e_Masters)
				{
					CWorldTour.STournamentBnk tourBnk = category.m_Next as CWorldTour.STournamentBnk;
					while (tourBnk != null)
					{
						Fp.WriteShort((short)tourBnk.IniIndex);
						Fp.WriteShort((short)tourBnk.Num);
						for (int k = 0; k < tourBnk.MasterResult.Length; k++)
						{
							Fp.WriteByte((byte)tourBnk.MasterResult[k].Length);
							for (int i = 0; i < tourBnk.MasterResult[k].Length; i++)
							{
								chunkCrc = tourBnk.MasterResult[k][i].Save(Fp);
							}
						}
						tourBnk = (tourBnk.m_Next as CWorldTour.STournamentBnk);
					}
				}
			}
			Fp.WriteShort(-1);
			break;
		}
		case EChunk.e_Chunk_WasHuman:
		{
			for (int i = 0; i < this.m_WasHuman.Length; i++)
			{
				chunkCrc = this.m_WasHuman[i].Save(Fp);
			}
			break;
		}
		case EChunk.e_Chunk_Coach:
			chunkCrc = this.m_Coach[0].Save(Fp);
			break;
		case EChunk.e_Chunk_Random:
			chunkCrc = CWorldTour.m_Random.Save(Fp);
			break;
		case EChunk.e_Chunk_ActivePlayer:
		{
			Fp.WriteShort((short)this.m_NbPlayerActive);
			for (int i = 0; i < this.m_NbPlayerActive; i++)
			{
				Fp.WriteShort(this.m_pActivePlayer[i]);
			}
			break;
		}
		case EChunk.e_Chunk_ActivePlayerDb:
		{
			// The db index comes first so Load fills the same slot; then, for both rows, a short
			// count followed by the rank entries.
			Fp.WriteByte((byte)Param);
			for (int k = 0; k < 2; k++)
			{
				Fp.WriteShort((short)this.m_ActivePlayerDb[k][Param].pAllRank.Length);
				for (int i = 0; i < this.m_ActivePlayerDb[k][Param].pAllRank.Length; i++)
				{
					chunkCrc = this.m_ActivePlayerDb[k][Param].pAllRank[i].Save(Fp);
				}
			}
			break;
		}
		case EChunk.e_Chunk_PlayerSkills:
		{
			// Writes nine floats per active player whose index falls inside the player bank:
			// Skill[37..41], Skill[24], Skill[25] and two coefficients. Load reads them in the
			// same order and skips the same players, so both sides must see the same active list.
			for (int i = 0; i < this.m_NbPlayerActive; i++)
			{
				int playerIndex = (int)this.m_pActivePlayer[i];
				if (playerIndex < this.m_NbPlayerBnk)
				{
					CPlayerBnk playerBnk = this.GetPlayerBnk(playerIndex);
					for (int j = 0; j < 5; j++)
					{
						Fp.WriteFloat(playerBnk.Skill[37 + j]);
					}
					Fp.WriteFloat(playerBnk.Skill[24]);
					Fp.WriteFloat(playerBnk.Skill[25]);
					Fp.WriteFloat(playerBnk.LastYearParticipationCoeff);
					Fp.WriteFloat(playerBnk.OldAgeCoeff);
				}
			}
			break;
		}
		case EChunk.e_Chunk_HumanPlayer:
		{
			// Param is a human index into the coach's player list; the byte lets Load find the
			// same human's bank through TourNum.
			Fp.WriteByte((byte)Param);
			chunkCrc = this.GetPlayerBnk((int)this.m_Coach[0].m_Player[Param].TourNum).Save(Fp, false);
			break;
		}
		case EChunk.e_Chunk_HumanPlayerCurrentCareer:
		{
			Fp.WriteByte((byte)Param);
			CPlayerBnk playerBnk = this.GetPlayerBnk((int)this.m_Coach[0].m_Player[Param].TourNum);
			for (int j = 0; j < playerBnk.Career.Length; j++)
			{
				for (int i = 0; i < playerBnk.Career[0].Length; i++)
				{
					chunkCrc = playerBnk.Career[j][i].Save(Fp);
				}
			}
			break;
		}
		case EChunk.e_Chunk_EvolveBasePlayer:
		{
			// Makes two passes over the base players. The first counts those with evolve rank
			// history and writes the count; the second writes each one's index and evolve data,
			// giving Load a count-prefixed list.
			int nbEvolved = 0;
			for (int j = 0; j < 2; j++)
			{
				for (int i = 0; i < this.m_NbPlayerBnkBase; i++)
				{
					CPlayerBnk playerBnk = this.GetPlayerBnk(i);
					if (playerBnk.Evolve.RankPerYear != null && playerBnk.Evolve.RankPerYear.Length != 0)
					{
						if (j != 0)
						{
							Fp.WriteShort((short)i);
							chunkCrc = playerBnk.Evolve.Save(Fp);
						}
						else
						{
							nbEvolved++;
						}
					}
				}
				if (j == 0)
				{
					Fp.WriteShort((short)nbEvolved);
					Debug.LogFormat("\tNbEvolved = {0:D}\n", new object[]
					{
						nbEvolved
					});
				}
			}
			break;
		}
		case EChunk.e_Chunk_NewPlayer:
		{
			// These are the players added after the base bank and the created humans. For example,
			// 1200 in total with 1000 base and 2 created humans writes 198 players, taken from
			// slot 1002 onward.
			int nbNewPlayer = this.m_NbPlayerTotal - (this.m_NbPlayerBnkBase + this.m_NbCreatedHuman);
			Fp.WriteShort((short)nbNewPlayer);
			for (int i = 0; i < nbNewPlayer; i++)
			{
				chunkCrc = this.GetPlayerBnk(this.m_NbPlayerBnkBase + this.m_NbCreatedHuman + i).Save(Fp, false);
			}
			break;
		}
		case EChunk.e_Chunk_CountryInfo:
		{
			for (int i = 0; i < this.m_NbCountry; i++)
			{
				Fp.WriteShort(this.m_Country[i].RegenerationIndex);
			}
			break;
		}
		case EChunk.e_Chunk_TournamentResult:
		{
			for (int i = 0; i < this.GetNbRankingDbYear(); i++)
			{
				Fp.Write(this.m_pTournamentResultDb[i].m_Buffer);
			}
			break;
		}
		case EChunk.e_Chunk_MiscTourData:
		{
			// The row width is capped by both the array length and the header's player total. It
			// is written once and shared by every row; Load skips any excess it cannot store.
			int nbNextIn = Mathf.Min(this.m_pNextIn[0].Length, (int)this.m_SaveHeader.NbPlayerTotal);
			Fp.WriteShort((short)nbNextIn);
			for (int j = 0; j < this.m_pNextIn.Length; j++)
			{
				for (int i = 0; i < nbNextIn; i++)
				{
					Fp.WriteShort((short)this.m_pNextIn[j][i]);
				}
			}
			break;
		}
		}
		if (isMemoryFile)
		{
			// offset sits just after the id, so the body length leaves out the 4-byte size and the
			// 1-byte check value. For example, offset 10 and end 35 give size 20.
			long end = Fp.GetPosition();
			Fp.SetPosition(offset);
			int size = (int)(end - offset - 4L - 1L);
			Fp.WriteInt(size);
			Fp.WriteByte((byte)chunkCrc);
			Fp.SetPosition(end);
		}
		else
		{
			// The memory file was rewound, so its position equals the body length. The header goes
			// to the real file, then exactly that many bytes are copied from the start of the
			// memory file.
			destination.WriteShort((short)Chunk);
			int size = (int)Fp.GetPosition();
			destination.WriteInt(size);
			destination.WriteByte((byte)chunkCrc);
			Fp.Seek(0L, SeekOrigin.Begin);
			CTooFileHelper.MyCopyTo(Fp.m_Hd, destination.m_Hd, size);
		}
		return true;
	}

	/// <summary>
	/// Loads a saved tour from the profile path, using a WTA subfolder when the static WTA ini flag
	/// is set. Returns false, after starting a new game, when no valid file opens or loading fails.
	/// Init skips the player ini reload and the save-loop bracketing.
	/// </summary>
	internal bool Load(string FileName = "WT_Current.Sav", bool Init = false)
	{
		bool isWta = CToo.m_Ini.GetBool("WT_Static", "WTA", false);
		this.m_Locked = false;
		string path = CGameSys.AddPathToProfile(FileName, (!isWta) ? null : "WTA");
		// In dev mode a missing file is not opened at all; that case zeroes the header's player
		// total instead of warning.
		bool canOpen = !CGameSys.m_pDevMode.GetBool() || CTooFile.Exist(path, true);
		CTooFile file = null;
		if (canOpen)
		{
			// A null result means the file can't be used. Otherwise m_SaveHeader is filled, and
			// chunk reading starts from the file's current position.
			file = this.CheckSavValidity(path, this.m_SaveHeader, isWta ? 1 : 0, true);
		}
		if (!Init)
		{
			this.LoadPlayerIni(null, EPlayerIniLoad.e_PIL_Reload, false);
		}
		if (file == null)
		{
			if (canOpen)
			{
				Debug.LogWarningFormat("Warning: can't open save file '{0}'\n", new object[]
				{
					path
				});
			}
			else
			{
				this.m_SaveHeader.NbPlayerTotal = 0;
			}
			if (CGameSys.m_Trial)
			{
				// Trial builds pick the WTA flag at random for the new game.
				CToo.m_Ini.SetValue("WT_Static", "WTA", (double)CToo.GetRand(2));
			}
			this.StartNew(CWorldTour.ENgMode.e_NG_Auto);
			this.m_Locked = this.Locked(this.m_SaveHeader);
			return false;
		}
		this.SetLastSavedGame(path, isWta);
		if (!Init)
		{
			CLoop.Enter(ELoop.e_Loop_Save);
		}
		Debug.LogFormat("\tLoading Saved Game: '{0}'\n\t(saved with SubBuild {1:D} ; started with SubBuild {2:D}) (Year: {3} - Week: {4})\n", new object[]
		{
			path,
			this.m_SaveHeader.SavedWithSubBuild,
			this.m_SaveHeader.StartedWithSubBuild,
			(int)(this.m_SaveHeader.FirstYear + this.m_SaveHeader.YearIndex),
			this.m_SaveHeader.Week
		});
		this.m_StartedWithSubBuild = this.m_SaveHeader.StartedWithSubBuild;
		bool wta = isWta;
		int bankVersion = (int)this.m_SaveHeader.BankVersion;
		// Banks are set up from the header's bank version before any chunk is read, since the
		// chunk loaders index into them.
		this.SetBanks(wta, true, false, bankVersion);
		// Counts the years the ranking db covers, adding one when the save sits at week 0 or at
		// week 52 or later. For example, FirstYear 2020, RealYear 2022 and week 10 give 3; the
		// same save at week 0 gives 4.
		int nbYear = (int)(this.m_SaveHeader.RealYear - this.m_SaveHeader.FirstYear) + 1;
		if (this.m_SaveHeader.Week >= 52 || this.m_SaveHeader.Week == 0)
		{
			nbYear++;
		}
		this.CalculateDbOffset((int)this.m_SaveHeader.FirstYear, (int)this.m_SaveHeader.FirstYear, nbYear, this.m_TourBnkCrc[(!this.m_WTA) ? 0 : 1], true, -1);
		// Diff and GameOver are reset before BackupIniSection. Diff is read back after loading and
		// clamped to 0..5, and GameOver is set again if the tour has run out.
		CToo.m_Ini.SetValue("WT_Sav", "Diff", -1.0);
		CToo.m_Ini.SetValue("WT_Sav", "GameOver", false);
		CMenuManagerSys.BackupIniSection("WT_Sav", path, true, null, false, true, true, false);
		// A save taken during a match restores that match. A successful load is also kept as
		// LastLoaded.match, and a failed one clears the in-match flag.
		if (CToo.m_Ini.GetBool("WT_Sav", "InMatch", false))
		{
			this.m_CurrentMatchId = -1;
			if (this.LoadMatch(FileName, true))
			{
				this.SaveMatch("LastLoaded.match", true);
			}
			else
			{
				CToo.m_Ini.SetValue("WT_Sav", "InMatch", 0.0);
			}
		}
		CCoach coach = this.m_Coach[0];
		// Davis round counts are captured before the chunks are read and written back afterwards,
		// so the saved Davis data does not change them.
		int nbRound = this.m_Davis[0].NbRound;
		int nbRound2 = this.m_Davis[1].NbRound;
		CArray.Clear<bool>(this.m_ChunkUsed);
		this.ClearPlayers();
		this.ClearActivePlayerDb();
		this.m_NbPlayerHuman = (int)this.m_SaveHeader.NbPlayerHuman;
		this.m_NbCreatedHuman = (int)this.m_SaveHeader.NbCreatedHuman;
		this.m_NbPlayerTotal = (int)this.m_SaveHeader.NbPlayerTotal;
		this.m_GameMode = this.m_SaveHeader.GameMode;
		// chunkEnd tracks where the previous chunk ended. Each header is 7 bytes (2-byte id,
		// 4-byte size, 1-byte check value), so a body starts 7 bytes after that point.
		int chunkEnd = (int)file.GetPosition();
		bool loadingFailed = false;
		try
		{
			ushort chunkId;
			int chunkSize;
			int chunkCrc;
			while (file.GetChunkInfo(out chunkId, out chunkSize, out chunkCrc))
			{
				int chunkStart = chunkEnd + 2 + 4 + 1;
				chunkEnd = chunkStart + chunkSize;
				EChunk chunk = (EChunk)chunkId;
				// Ids 18688 to 18710 map to slots 0..22 of m_ChunkUsed; ids outside that range are
				// read or skipped but not tracked.
				if ((int)chunk >= 18688 && (int)chunk < 18711)
				{
					this.m_ChunkUsed[(int)chunk - 18688] = true;
				}
				switch (chunk)
				{
				case EChunk.e_Chunk_Global:
					this.m_Global.Load(file, chunkCrc);
					break;
				case EChunk.e_Chunk_DoRound:
					this.m_DoRound.Load(file, chunkCrc);
					break;
				case EChunk.e_Chunk_PlayerTour:
				{
					// Banks grow to the header's player total first, so every saved player tour
					// has a slot.
					this.ExtendBanks((int)this.m_SaveHeader.NbPlayerTotal);
					for (int i = 0; i < (int)this.m_SaveHeader.NbPlayerTotal; i++)
					{
						this.GetPlayerTour(i).Load(file, chunkCrc);
					}
					break;
				}
				case EChunk.e_Chunk_TeamRace:
				{
					for (int i = 0; i < this.m_TeamRace.Length; i++)
					{
						for (int j = 0; j < this.m_TeamRace[i].Length; j++)
						{
							this.m_TeamRace[i][j].Load(file, chunkCrc);
						}
					}
					break;
				}
				case EChunk.e_Chunk_Davis:
				{
					for (int i = 0; i < this.m_Davis.Length; i++)
					{
						this.m_Davis[i].Load(file, chunkCrc);
					}
					break;
				}
				case EChunk.e_Chunk_TournamentOfWeek:
				{
					for (int i = 0; i < this.m_TournamentOfWeek.Length; i++)
					{
						for (int j = 0; j < this.m_TournamentOfWeek[i].Length; j++)
						{
							this.m_TournamentOfWeek[i][j].Load(file, chunkCrc);
						}
					}
					break;
				}
				case EChunk.e_Chunk_TournamentOfNextWeek:
				{
					for (int i = 0; i < this.m_TournamentOfNextWeek.Length; i++)
					{
						for (int j = 0; j < this.m_TournamentOfNextWeek[i].Length; j++)
						{
							this.m_TournamentOfNextWeek[i][j].Load(file, chunkCrc);
						}
					}
					break;
				}
				case EChunk.e_Chunk_MasterFinalResult:
				{
					// Records run until a negative IniIndex. Each is matched first against the
					// bank at its saved Num (clamped to the last tournament), then against every
					// bank in order. Saved results beyond an array's length are read into a dummy
					// so the stream stays aligned.
					int iniIndex = (int)file.ReadShort();
					while (iniIndex >= 0)
					{
						int tourNum = (int)file.ReadShort();
						bool found = false;
						for (int j = -1; j < this.m_NbTournament; j++)
						{
							CWorldTour.STournamentBnk tourBnk = this.GetTourBnk((j >= 0) ? j : Mathf.Min(tourNum, this.m_NbTournament - 1));
							if (tourBnk.IniIndex == iniIndex && tourBnk.MasterResult != null)
							{
								for (int k = 0; k < tourBnk.MasterResult.Length; k++)
								{
									int count = (int)file.ReadByte();
									int i;
									for (i = 0; i < Mathf.Min(count, tourBnk.MasterResult[k].Length); i++)
									{
										tourBnk.MasterResult[k][i].Load(file, chunkCrc);
									}
									for (; i < count; i++)
									{
										this.m_DummyMasterResult.Load(file, chunkCrc);
									}
								}
								found = true;
								break;
							}
						}
						if (!found)
						{
							// When no bank matches, the record's data is discarded by reading two
							// count-prefixed arrays, matching the Masters layout.
							for (int k = 0; k < 2; k++)
							{
								int count = (int)file.ReadByte();
								for (int i = 0; i < count; i++)
								{
									this.m_DummyMasterResult.Load(file, chunkCrc);
								}
							}
						}
						iniIndex = (int)file.ReadShort();
					}
					break;
				}
				case EChunk.e_Chunk_WasHuman:
				{
					// Saves up to build 202106160 stored as many entries as there are Davis
					// records.
					int nbWasHuman = (this.m_SaveHeader.SavedWithSubBuild <= 202106160u) ? this.m_Davis.Length : this.m_WasHuman.Length;
					for (int j = 0; j < nbWasHuman; j++)
					{
						this.m_WasHuman[j].Load(file, chunkCrc);
					}
					break;
				}
				case EChunk.e_Chunk_Coach:
					this.m_Coach[0].Load(file, chunkCrc);
					break;
				case EChunk.e_Chunk_Random:
					CWorldTour.m_Random.Load(file, chunkCrc);
					break;
				case EChunk.e_Chunk_ActivePlayer:
				{
					// The list loaded here is the one the PlayerSkills chunk walks.
					this.ClearActivePlayers();
					this.m_NbPlayerActive = (int)file.ReadShort();
					for (int j = 0; j < this.m_NbPlayerActive; j++)
					{
						this.m_pActivePlayer[j] = file.ReadShort();
					}
					break;
				}
				case EChunk.e_Chunk_ActivePlayerDb:
				{
					int dbIndex = (int)file.ReadByte();
					for (int l = 0; l < 2; l++)
					{
						this.m_ActivePlayerDb[l][dbIndex].pAllRank = CArrayTe.NewSRankDb((int)file.ReadShort());
						for (int j = 0; j < this.m_ActivePlayerDb[l][dbIndex].pAllRank.Length; j++)
						{
							this.m_ActivePlayerDb[l][dbIndex].pAllRank[j].Load(file, chunkCrc);
						}
					}
					break;
				}
				case EChunk.e_Chunk_PlayerSkills:
				{
					// Depends on the ActivePlayer chunk coming earlier in the file. The same
					// active list and bank bound must select the same players the writer used.
					for (int j = 0; j < this.m_NbPlayerActive; j++)
					{
						int playerIndex = (int)this.m_pActivePlayer[j];
						if (playerIndex < this.m_NbPlayerBnk)
						{
							CPlayerBnk playerBnk = this.GetPlayerBnk(playerIndex);
							for (int i = 0; i < 5; i++)
							{
								playerBnk.Skill[37 + i] = file.ReadFloat();
							}
							playerBnk.Skill[24] = file.ReadFloat();
							playerBnk.Skill[25] = file.ReadFloat();
							playerBnk.LastYearParticipationCoeff = file.ReadFloat();
							playerBnk.OldAgeCoeff = file.ReadFloat();
						}
					}
					break;
				}
				case EChunk.e_Chunk_HumanPlayer:
				{
					// The human index is resolved through the coach's player list, so the Coach
					// chunk must already be loaded; coach is the same object Coach.Load fills.
					int humanIndex = (int)file.ReadByte();
					this.GetPlayerBnk((int)coach.m_Player[humanIndex].TourNum).Load(file, chunkCrc, false);
					break;
				}
				case EChunk.e_Chunk_HumanPlayerCurrentCareer:
				{
					int humanIndex = (int)file.ReadByte();
					CPlayerBnk playerBnk = this.GetPlayerBnk((int)coach.m_Player[humanIndex].TourNum);
					for (int j = 0; j < playerBnk.Career.Length; j++)
					{
						for (int i = 0; i < playerBnk.Career[0].Length; i++)
						{
							playerBnk.Career[j][i].Load(file, chunkCrc);
						}
					}
					break;
				}
				case EChunk.e_Chunk_EvolveBasePlayer:
				{
					// Reads the count-prefixed list of index and evolve data made by the two-pass
					// writer. An index outside the base bank only raises an assertion.
					int nbEvolved = file.ReadShort();
					for (int j = 0; j < nbEvolved; j++)
					{
						int playerIndex = (int)file.ReadShort();
						if (playerIndex >= this.m_NbPlayerBnkBase)
						{
							CAssert.Check(playerIndex < this.m_NbPlayerBnkBase, string.Empty);
						}
						else
						{
							CPlayerBnk playerBnk = this.GetPlayerBnk(playerIndex);
							playerBnk.Evolve.Load(file, chunkCrc, playerBnk);
							int nbYearPlayed = (int)playerBnk.Date[5];
							// Date[5] is the player's recorded year count; lastYearMarked is true
							// when the last recorded rank equals -3.
							bool lastYearMarked = nbYearPlayed != 0 && playerBnk.RankPerYear[nbYearPlayed - 1] == -3f;
							// Human players share the player's rank array outright. Others get the
							// played years copied into the evolve array, which is grown first if
							// it is shorter.
							if (this.GetPlayerTour((int)playerBnk.TourNum).Human)
							{
								playerBnk.Evolve.RankPerYear = playerBnk.RankPerYear;
							}
							else
							{
								if (playerBnk.Evolve.RankPerYear.Length < nbYearPlayed)
								{
									playerBnk.Evolve.RankPerYear = new float[nbYearPlayed];
								}
								for (int y = 0; y < nbYearPlayed; y++)
								{
									playerBnk.Evolve.RankPerYear[y] = playerBnk.RankPerYear[y];
								}
								// If evolve holds more years and the last rank is not -3, the
								// player takes over the evolve array and its length: Date[5] 4
								// with an evolve length of 6 becomes 6, keeping years 0..3 from
								// the player. Otherwise evolve is cut to the played years, one
								// fewer when the last is -3: Date[5] 4 with a -3 last gives 3.
								if (!lastYearMarked && playerBnk.Evolve.RankPerYear.Length > (int)playerBnk.Date[5])
								{
									playerBnk.Date[5] = (short)playerBnk.Evolve.RankPerYear.Length;
									playerBnk.RankPerYear = playerBnk.Evolve.RankPerYear;
								}
								else
								{
									int nbYearKept = (int)playerBnk.Date[5];
									if (lastYearMarked)
									{
										nbYearKept--;
									}
									if (nbYearKept < (int)playerBnk.Date[5])
									{
										Array.Resize<float>(ref playerBnk.Evolve.RankPerYear, nbYearKept);
									}
								}
							}
						}
					}
					break;
				}
				case EChunk.e_Chunk_NewPlayer:
				{
					// New players fill the slots after the base bank and created humans. TourNum
					// is forced to the slot even when the assertion on it fails.
					int nbNewPlayer = file.ReadShort();
					CAssert.Check(nbNewPlayer == this.m_NbPlayerTotal - (this.m_NbPlayerBnkBase + this.m_NbCreatedHuman), string.Empty);
					int nbPlayerTotal = this.m_NbPlayerBnkBase + this.m_NbCreatedHuman + nbNewPlayer;
					this.ExtendBanks(nbPlayerTotal);
					for (int j = 0; j < nbNewPlayer; j++)
					{
						int playerIndex = this.m_NbPlayerBnkBase + this.m_NbCreatedHuman + j;
						CPlayerBnk playerBnk = this.GetPlayerBnk(playerIndex);
						playerBnk.Load(file, chunkCrc, false);
						CAssert.Check((int)playerBnk.TourNum == playerIndex, string.Empty);
						playerBnk.TourNum = (short)playerIndex;
					}
					break;
				}
				case EChunk.e_Chunk_CountryInfo:
				{
					for (int j = 0; j < this.m_NbCountry; j++)
					{
						this.m_Country[j].RegenerationIndex = file.ReadShort();
					}
					break;
				}
				case EChunk.e_Chunk_TournamentResult:
				{
					for (int j = 0; j < this.GetNbRankingDbYear(); j++)
					{
						// Each year buffer is expected after an int length equal to the buffer's
						// size.
						int size = file.ReadInt();
						CAssert.Check(size == this.m_pTournamentResultDb[j].m_Buffer.Length, string.Empty);
						file.m_Hd.Read(this.m_pTournamentResultDb[j].m_Buffer, 0, size);
					}
					break;
				}
				case EChunk.e_Chunk_MiscTourData:
				{
					// Each row is read up to the array width, and extra saved entries (2 bytes
					// each) are skipped row by row. For example, 1300 saved into rows 1200 wide
					// skips 200 bytes per row.
					int nbSaved = file.ReadShort();
					CAssert.Check(nbSaved <= this.m_MaxPlayerTotal, string.Empty);
					CAssert.Check(nbSaved <= this.m_pNextIn[0].Length, string.Empty);
					int nbRead = Mathf.Min(nbSaved, this.m_pNextIn[0].Length);
					for (int l = 0; l < this.m_pNextIn.Length; l++)
					{
						for (int j = 0; j < nbRead; j++)
						{
							this.m_pNextIn[l][j] = file.ReadShort();
						}
						if (nbRead != nbSaved)
						{
							file.Seek((long)((nbSaved - nbRead) * 2), SeekOrigin.Current);
						}
					}
					break;
				}
				default:
					Debug.LogFormat("\tInfo: unknown chunk '{0}' in Savefile '{1}' for WorldTour (size = {2:D} bytes !!\n", new object[]
					{
						chunk,
						path,
						chunkSize
					});
					// Unknown chunks are logged and their bodies skipped using the header size.
					file.Seek((long)chunkSize, SeekOrigin.Current);
					break;
				}
				// A chunk that reads more or less than its header size asserts and warns, then the
				// file is moved to the chunk's recorded end so later chunks still parse.
				if (file.GetPosition() != (long)chunkEnd)
				{
					CAssert.Check(false, string.Empty);
					Debug.LogWarningFormat("Warning: chunk '{0}' in Savefile '{1}' size mismatches (read {2:D} instead of {3:D}) !!\n", new object[]
					{
						chunk,
						path,
						(int)(file.GetPosition() - (long)chunkStart),
						chunkSize
					});
					file.Seek((long)chunkEnd, SeekOrigin.Begin);
				}
			}
			// Every tracked id from Global onward should have appeared. A missing ActivePlayerDb
			// is accepted only when the loaded week is 0.
			EChunk checkedChunk = EChunk.e_Chunk_Global;
			while ((int)checkedChunk < 18711)
			{
				if (!this.m_ChunkUsed[(int)(checkedChunk - 18688)])
				{
					if (checkedChunk != EChunk.e_Chunk_ActivePlayerDb || this.m_Global.Week != 0)
					{
						CAssert.Check(this.m_ChunkUsed[(int)(checkedChunk - 18688)], string.Empty);
						Debug.LogWarningFormat("Warning: chunk '{0}' was not found in Savefile '{1}'\n", new object[]
						{
							checkedChunk,
							path
						});
					}
				}
				checkedChunk++;
			}
			// Slot 22 is id 18710; without it, both next-in rows are filled with -1.
			if (!this.m_ChunkUsed[22])
			{
				CArray.Fill<int>(this.m_pNextIn[0], -1, -1);
				CArray.Fill<int>(this.m_pNextIn[1], -1, -1);
			}
			if (!Init)
			{
				CLoop.Exit(ELoop.e_Loop_Save);
			}
		}
		catch (Exception exception)
		{
			// Any exception while reading chunks marks the load as failed instead of propagating,
			// and the partly loaded state is replaced by StartNew below.
			loadingFailed = true;
			Debug.LogErrorFormat("Crashed while loading saved game : {0}", new object[]
			{
				exception
			});
		}
		if (!Init)
		{
			CLoop.Check(ELoop.e_Loop_Save, null);
		}
		CAssert.Check(this.m_NbPlayerHuman == (int)coach.m_NbPlayer, string.Empty);
		// A mismatch between the header's human count and the loaded coach's player count also
		// counts as corruption.
		loadingFailed |= (this.m_NbPlayerHuman != (int)coach.m_NbPlayer);
		CToo.m_Ini.SetValue("Intern", "LoadingFailed", loadingFailed);
		if (loadingFailed)
		{
			Debug.LogWarningFormat("Warning: save file '{0}' corrupted !\n", new object[]
			{
				path
			});
			// On failure, a new game replaces the partial state, a crash menu opens and the method
			// returns false.
			this.StartNew(CWorldTour.ENgMode.e_NG_Auto);
			CMenuManagerSys.OpenMenu("WT_LoadCrashed", 0f, 0f, 0f, 0f, 0f, CMenuManagerSys.ESetTopMenuFlag.ENSURE_SINGLE_HISTORY | CMenuManagerSys.ESetTopMenuFlag.ENSURE_BG_HIDDEN_MENU | CMenuManagerSys.ESetTopMenuFlag.FORCE_SET_TOP_MENU);
			return false;
		}
		this.m_TrialEnded.CopyFrom(this.m_SaveHeader.TrialEnded);
		// Trial builds keep the saved trial-end mode and flag it as loaded when one is set; full
		// builds clear it.
		if (CGameSys.m_Trial)
		{
			this.m_TrialEnded.Loaded = (this.m_TrialEnded.Mode != ETrialend.e_TrialEnd_None);
		}
		else
		{
			this.m_TrialEnded.Mode = ETrialend.e_TrialEnd_None;
		}
		// Saves before build 202106290 get every player's TourNum reset to its bank index.
		if (this.m_SaveHeader.SavedWithSubBuild < 202106290u)
		{
			for (int j = 0; j < this.m_NbPlayerTotal; j++)
			{
				this.GetPlayerBnk(j).TourNum = (short)j;
			}
		}
		this.m_Davis[0].NbRound = nbRound;
		this.m_Davis[1].NbRound = nbRound2;
		this.m_Global.Difficulty = Mathf.Clamp(CToo.m_Ini.GetInt("WT_Sav", "Diff", (int)this.m_Global.Difficulty, true), 0, 5);
		this.m_Global.SetRealWeek();
		// RealYear drops by one at week 0: StartYear 2020, YearIndex 2 and week 0 give 2021.
		this.m_Global.RealYear = (ushort)(this.m_Global.StartYear + this.m_Global.YearIndex - ((this.m_Global.Week != 0) ? 0 : 1));
		this.GetHumanBnk(0, -1).LowerPotentialFromAge(false);
		this.m_Coach[0].SetSkillBonuses();
		// The tour is over when the year index reaches m_MaxYear, or sits on the last year at week
		// 52 or later.
		bool gameOver = (int)this.m_Global.YearIndex >= CWorldTour.m_MaxYear || ((int)this.m_Global.YearIndex == CWorldTour.m_MaxYear - 1 && this.m_Global.Week >= 52);
		int currentYear = this.m_Global.GetCurrentYear();
		if (gameOver)
		{
			CToo.m_Ini.SetValue("WT_Sav", "GameOver", true);
		}
		this.CheckHumanNbYear();
		CPlayerBnk firstHuman = this.GetHumanBnk(0, -1);
		// Remaining years for the first human are Date[4] plus Date[5] minus the current year,
		// e.g. 2018 + 10 - 2022 = 6.
		int nbYearLeft = (int)firstHuman.Date[4] + (int)firstHuman.Date[5] - currentYear;
		CToo.m_Ini.SetValue("WT_Intern", "NbYearLeft", (double)nbYearLeft);
		this.m_NbActiveJunior = 0;
		for (int j = 0; j < this.m_NbPlayerTotal; j++)
		{
			this.GetPlayerBnk(j).CurrentActiveIndex = -1;
		}
		int activeIndex = 0;
		// Walks the saved active list, indexing and setting up each player. It stops at the first
		// one whose years since Date[4] reach Date[5]; stopping early means the list is stale, and
		// it is rebuilt.
		while (activeIndex < this.m_NbPlayerActive)
		{
			CPlayerBnk playerBnk = this.GetPlayerBnk((int)this.m_pActivePlayer[activeIndex]);
			if (currentYear - (int)playerBnk.Date[4] >= (int)playerBnk.Date[5])
			{
				break;
			}
			playerBnk.CurrentActiveIndex = activeIndex;
			playerBnk.DynamicSetup(currentYear);
			if (playerBnk.Junior)
			{
				this.m_NbActiveJunior++;
			}
			activeIndex++;
		}
		if (activeIndex < this.m_NbPlayerActive)
		{
			Debug.LogWarning("Active Player List is incorrect ! It hadn't been updated on new year ?");
			this.SetActivePlayers(CWorldTour.ESapMode.e_SAP_Loading, -1);
		}
		for (int j = 0; j < this.m_NbPlayerHuman; j++)
		{
			CPlayerBnk human = this.GetHumanBnk(j, -1);
			this.SetCountryPartner(j, true);
			human.GrabPhotos(j, this.m_WTA);
			// Only the first human keeps Potential[0]; every other human has it zeroed.
			if (j > 0)
			{
				human.Potential[0] = 0f;
			}
		}
		if (this.m_Global.YearIndex == 0)
		{
			this.GiveRankingPointsForFakeYear(this.m_Global.Week, false);
		}
		this.RebuildPlayersCurrentCareer();
		this.m_DoRound.HumanPlayed = false;
		this.m_Travelled = false;
		this.MakeRanking(CWorldTour.EUpdateDeltaPos.e_No);
		this.ExportDynamicValue();
		// Day 0 is exported as 7, and other days are capped at 7.
		CToo.m_Ini.SetValue("WT_Intern", "Day", (double)((this.m_Global.DayOfWeek != 0) ? Mathf.Min(7, (int)this.m_Global.DayOfWeek) : 7));
		file.Close();
		if (CToo.m_Ini.GetBool("WT_Static", "ReadaptMental", false))
		{
			for (int j = 0; j < this.m_NbPlayerActive; j++)
			{
				CPlayerBnk playerBnk = this.GetPlayerBnk((int)this.m_pActivePlayer[j]);
				AdaptSpecialSkills(playerBnk, false, 0.05f);
			}
		}
		// Saves before build 20190623 top up human talents to 14 stars. Each talent's stars are
		// Talent * 0.01 * m_TalentToStar, rounded, and only Talent[0] and Talent[1] are raised,
		// and only when zero. For example, 10 stars with Talent[0] at 0 and a max of 3 sets it to
		// 100, giving 13 stars; Talent[1] at 0 with a max of 5 then gets 1 star, or 20.
		if (this.m_SaveHeader.SavedWithSubBuild < 20190623u)
		{
			for (int j = 0; j < this.m_NbPlayerHuman; j++)
			{
				CPlayerBnk human = this.GetHumanBnk(j, -1);
				int nbStar = 0;
				for (int i = 0; i < 18; i++)
				{
					nbStar += Mathf.RoundToInt(human.Talent[i] * 0.01f * (float)CWorldTour.m_TalentToStar[i]);
				}
				if (nbStar < 14)
				{
					if (human.Talent[0] == 0f)
					{
						int maxStar = CWorldTour.m_TalentToStar[0];
						int addedStar = Mathf.Min(maxStar, 14 - nbStar);
						human.Talent[0] = 100f * (float)addedStar / (float)maxStar;
						nbStar += addedStar;
					}
					if (human.Talent[1] == 0f)
					{
						int maxStar = CWorldTour.m_TalentToStar[1];
						int addedStar = Mathf.Min(maxStar, 14 - nbStar);
						human.Talent[1] = 100f * (float)addedStar / (float)maxStar;
						nbStar += addedStar;
					}
				}
			}
		}
		if (this.m_SaveHeader.SavedWithSubBuild < 20190627u)
		{
			for (int j = 0; j < this.m_NbPlayerHuman; j++)
			{
				CPlayerBnk human = this.GetHumanBnk(j, -1);
				if (human.IsJunior())
				{
					SPlayerTour humanTour = this.GetHumanTour(j, -1);
					CCoach.SHumanExtra humanExtra = this.GetHumanExtra(humanTour);
					humanExtra.TournamentFilterLow = 7;
				}
			}
		}
		if (this.m_SaveHeader.SavedWithSubBuild < 20200604u)
		{
			for (int j = 0; j < this.m_Coach[0].m_NbTeam; j++)
			{
				this.m_Coach[0].m_Team[j].Num += 1;
			}
		}
		if (this.m_SaveHeader.SavedWithSubBuild < 20210418u)
		{
			for (int j = 0; j < this.m_NbPlayerHuman; j++)
			{
				this.GetHumanBnk(j, -1).SetShortNames(true);
			}
		}
		// Re-syncs each human's HumanNum with its position, and its TourNum with the tour index
		// GetHuman reports.
		for (int j = 0; j < this.m_NbPlayerHuman; j++)
		{
			CPlayerBnk human = this.GetHumanBnk(j, -1);
			SPlayerTour humanTour = this.GetHumanTour(j, -1);
			if ((int)humanTour.HumanNum != j)
			{
				humanTour.HumanNum = (byte)j;
			}
			human.TourNum = (short)this.GetHuman(j, -1);
		}
		for (int j = 0; j < this.m_NbPlayerHuman; j++)
		{
			CPlayerBnk human = this.GetHumanBnk(j, -1);
			SPlayerTour humanTour = this.GetHumanTour(j, -1);
			CCoach.SHumanExtra humanExtra = this.GetHumanExtra(humanTour);
			// A human without an injury number is marked healthy.
			if (humanExtra.InjuryNum == -1)
			{
				humanExtra.InjuryGravity = EInjuryGravity.e_IG_Healthy;
			}
			// All 42 skills except index 35 are clamped to 0..100.
			for (int i = 0; i < 42; i++)
			{
				if (i != 35)
				{
					human.Skill[i] = Mathf.Clamp(human.Skill[i], 0f, 100f);
				}
			}
		}
		// Rebuilds each bank's TrnOfweek links from the loaded tournament slots. Column 1 is used
		// for Qualif slots and column 0 otherwise. For each k, this week is handled before next
		// week, so a bank found in both keeps its next-week slot.
		for (int i = 0; i < this.m_TourBnk.Length; i++)
		{
			CArray.Fill2d<short>(this.m_TourBnk[i].TrnOfweek, -1);
		}
		for (int k = 0; k < 2; k++)
		{
			for (int i = 0; i < 2; i++)
			{
				for (int j = 0; j < CWorldTour.es_MaxTournamentPerWeek; j++)
				{
					CWorldTour.STournamentWeek tourWeek = (i != 0) ? this.m_TournamentOfNextWeek[j][k] : this.m_TournamentOfWeek[j][k];
					if (tourWeek.BnkNum != -1)
					{
						CWorldTour.STournamentBnk tourBnk = this.GetTourBnk((int)tourWeek.BnkNum);
						tourBnk.TrnOfweek[k][(!tourWeek.Qualif) ? 0 : 1] = (short)j;
					}
				}
			}
		}
		this.ExportToMenu("WorldTour", true, -1);
		return true;
	}
}
