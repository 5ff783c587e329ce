/*
 * Records and replays a match demo frame by frame, and also handles the court's sound, grunt and
 * last-strike bookkeeping. DemoRecording appends one record per frame: controller words, optional
 * event-flag bytes, then one payload block per set flag. On playback, DemoPlaying reads the inputs
 * plus the injury, coaching, basic-settings and resynch blocks, and DemoCheckScore reads the
 * remaining blocks. The write order in DemoRecording must therefore match the read order split
 * across those two methods. Scoring stores the scoring team in m_Scoring, which the recorder
 * encodes and then clears, and LastStrike fills the seven-entry m_Last array that goes into the
 * scoring snapshot.
 */
using UnityEngine;

internal partial class CCourt
{
	/// <summary>
	/// Writes the current frame to CGameSys.m_pDemoFile. Ended marks the final record, so playback
	/// stops and the recorder does not close the demo itself.
	/// </summary>
	internal void DemoRecording(bool Ended = false)
	{
		CTooFile pDemoFile = CGameSys.m_pDemoFile;
		int ScoreCode = 0;
		EDemoSpecialEvent eDemoSpecialEvent = 0;
		// Each pending state adds a flag here, and every set flag later adds its payload block to
		// the record.
		if (m_Resynched != -1)
		{
			eDemoSpecialEvent |= EDemoSpecialEvent.Resynched;
		}
		if (m_GiveUp != -1)
		{
			eDemoSpecialEvent |= ((m_GiveUp != 0) ? EDemoSpecialEvent.GameForfeit1 : EDemoSpecialEvent.GameForfeit0);
		}
		if (m_LastCheatCode != 0)
		{
			eDemoSpecialEvent |= EDemoSpecialEvent.Cheated;
		}
		if (m_DemoSaveForm || m_DemoRecordDebug)
		{
			eDemoSpecialEvent |= EDemoSpecialEvent.Form;
		}
		// A score requests both the serve-data block (LastStrike) and the Speed extras (level
		// byte, lag ratio).
		if (m_Scoring != 0)
		{
			eDemoSpecialEvent |= EDemoSpecialEvent.LastStrike;
			eDemoSpecialEvent |= EDemoSpecialEvent.Speed;
		}
		if (Ended)
		{
			eDemoSpecialEvent |= EDemoSpecialEvent.Ended;
		}
		if (m_DemoRecordDebug)
		{
			eDemoSpecialEvent |= EDemoSpecialEvent.DebugPos;
		}
		if (m_WaitingForInjuryStatus != -1)
		{
			eDemoSpecialEvent |= EDemoSpecialEvent.InjuryStatus;
		}
		if (m_CoachingValueChanged != 0)
		{
			eDemoSpecialEvent |= EDemoSpecialEvent.Coaching;
		}
		// The helper flag is cleared as soon as it is consumed, so the basic-settings block is
		// written once per change.
		if (m_DemoHelperUpdated)
		{
			m_DemoHelperUpdated = false;
			eDemoSpecialEvent |= EDemoSpecialEvent.Basic;
		}
		// Score code 3 means an event-flag byte follows the controller words. Codes 1 and 2 carry
		// a plain score, and 0 means nothing.
		if (eDemoSpecialEvent != 0)
		{
			ScoreCode = 3;
		}
		// When events already claim code 3, the scoring team moves into the flags: m_Scoring 2
		// gives Scoring1, and 1 gives Scoring0. Otherwise the code itself is m_Scoring, the team
		// index plus one from Scoring.
		if (m_Scoring != 0)
		{
			if (ScoreCode != 0)
			{
				eDemoSpecialEvent |= ((m_Scoring == 2) ? EDemoSpecialEvent.Scoring1 : EDemoSpecialEvent.Scoring0);
			}
			else
			{
				ScoreCode = m_Scoring;
			}
		}
		bool FirstInterface = true;
		for (int i = 0; i < 4; i++)
		{
			CNetwork.SInterface sInterface = new CNetwork.SInterface();
			CPlayer cPlayer = m_Player[i];
			// Only human players get a controller word. Player 3 is still written if no earlier
			// slot was human, so every frame has at least one word to carry the score code.
			// DemoPlaying applies the same test, so the player souls must match between recording
			// and playback.
			if (cPlayer.m_Info.Soul != ESoul.e_Human && (i != 3 || !FirstInterface))
			{
				continue;
			}
			sInterface.Direction = cPlayer.m_InputDirectionBit;
			sInterface.Amplitude = cPlayer.m_InputAmplitudeBit;
			sInterface.Button = cPlayer.m_Fire;
			if (FirstInterface)
			{
				sInterface.Score = ScoreCode;
				FirstInterface = false;
			}
			else
			{
				sInterface.Score = 0;
			}
			pDemoFile.WriteUShort(sInterface.Data);
		}
		if (eDemoSpecialEvent != 0)
		{
			// Flags above 255 need a second byte. HighFlagSet sits in the low byte and tells the
			// reader to fetch it.
			if ((ushort)eDemoSpecialEvent > byte.MaxValue)
			{
				eDemoSpecialEvent |= EDemoSpecialEvent.HighFlagSet;
			}
			pDemoFile.WriteSByte((sbyte)eDemoSpecialEvent);
			if ((eDemoSpecialEvent & EDemoSpecialEvent.HighFlagSet) != 0)
			{
				pDemoFile.WriteSByte((sbyte)((ushort)eDemoSpecialEvent >> 8));
			}
		}
		// The injured player's index comes first so the reader knows whose m_PlayEfficiency
		// follows.
		if ((eDemoSpecialEvent & EDemoSpecialEvent.InjuryStatus) != 0)
		{
			pDemoFile.WriteSByte((sbyte)m_WaitingForInjuryStatus);
			pDemoFile.WriteTF(m_Player[m_WaitingForInjuryStatus].m_PlayEfficiency);
		}
		if ((eDemoSpecialEvent & EDemoSpecialEvent.Coaching) != 0)
		{
			// Block layout: the changed-player mask byte, then for each marked player their
			// changed-value mask as a long, then one signed byte per changed entry across 2 groups
			// of 18.
			pDemoFile.WriteSByte((sbyte)m_CoachingValueChanged);
			for (int j = 0; j < 4; j++)
			{
				if ((m_CoachingValueChanged & (1 << j)) != 0)
				{
					CPlayer cPlayer = m_Player[j];
					pDemoFile.WriteLong(cPlayer.m_CoachingValueChanged);
					for (int k = 0; k < 2; k++)
					{
						for (int l = 0; l < 18; l++)
						{
							if ((cPlayer.m_CoachingValueChanged & (1 << l + k * 32)) != 0L)
							{
								pDemoFile.WriteSByte((sbyte)cPlayer.m_CoachingValue[k][l]);
								// Entry 17 also carries the in-game section's XP boost cost and
								// point count, read back by DemoPlaying in the same order.
								if (l == 17)
								{
									pDemoFile.WriteSByte((sbyte)cPlayer.m_pInGameSection.GetInt("XpBoostCost", 0, true));
									pDemoFile.WriteSByte((sbyte)cPlayer.m_pInGameSection.GetInt("XpBoostNbPoint", 0, true));
								}
							}
						}
					}
				}
			}
		}
		// For every occupied slot, the two difficulty scales are written, and human players add
		// their auto-positioning mode and level.
		if ((eDemoSpecialEvent & EDemoSpecialEvent.Basic) != 0)
		{
			for (int m = 0; m < 4; m++)
			{
				CPlayer cPlayer = CGameTe.m_Court.m_Player[m];
				if ((byte)cPlayer.m_Info.Soul != 0)
				{
					pDemoFile.WriteTF(cPlayer.m_BallDifficultyScale);
					pDemoFile.WriteTF(cPlayer.m_PrecisionScale);
					if (cPlayer.m_Info.Soul == ESoul.e_Human)
					{
						pDemoFile.WriteByte((byte)cPlayer.m_Info.AutoPos);
						pDemoFile.WriteSByte(cPlayer.m_Info.Level);
					}
				}
			}
		}
		if ((eDemoSpecialEvent & EDemoSpecialEvent.Resynched) != 0)
		{
			pDemoFile.WriteInt(m_Resynched);
		}
		// Debug positions: the ball first, then each occupied player, three coordinates each,
		// compared by DemoCheckScore through CheckAssign.
		if ((eDemoSpecialEvent & EDemoSpecialEvent.DebugPos) != 0)
		{
			pDemoFile.WriteTF(m_Ball.x);
			pDemoFile.WriteTF(m_Ball.y);
			pDemoFile.WriteTF(m_Ball.z);
			for (int n = 0; n < 4; n++)
			{
				CPlayer cPlayer = m_Player[n];
				if ((byte)cPlayer.m_Info.Soul != 0)
				{
					pDemoFile.WriteTF(cPlayer.x);
					pDemoFile.WriteTF(cPlayer.y);
					pDemoFile.WriteTF(cPlayer.z);
				}
			}
		}
		// Breath and energy are written only for fatiguable players, and the reader skips the same
		// players.
		if ((eDemoSpecialEvent & EDemoSpecialEvent.Form) != 0)
		{
			for (int PlayerNum = 0; PlayerNum < 4; PlayerNum++)
			{
				CPlayer cPlayer = m_Player[PlayerNum];
				if ((byte)cPlayer.m_Info.Soul == 0)
				{
					continue;
				}
				if (cPlayer.m_Info.Fatiguable)
				{
					pDemoFile.WriteTF(cPlayer.m_Breath);
					pDemoFile.WriteTF(cPlayer.m_Energy);
				}
			}
		}
		// Per occupied player: four m_ServX values, then two pairs of return values, then the
		// level byte if Speed is set.
		if ((eDemoSpecialEvent & EDemoSpecialEvent.LastStrike) != 0)
		{
			for (int PlayerNum = 0; PlayerNum < 4; PlayerNum++)
			{
				CPlayer cPlayer = m_Player[PlayerNum];
				if ((byte)cPlayer.m_Info.Soul == 0)
				{
					continue;
				}
				for (int ServXIndex = 0; ServXIndex < 4; ServXIndex++)
				{
					pDemoFile.WriteInt(cPlayer.m_ServX[ServXIndex]);
				}
				for (int ServiceNum = 0; ServiceNum < 2; ServiceNum++)
				{
					pDemoFile.WriteInt(cPlayer.m_ReturnY[ServiceNum]);
					pDemoFile.WriteInt(cPlayer.m_ReturnYasPartner[ServiceNum]);
				}
				if ((eDemoSpecialEvent & EDemoSpecialEvent.Speed) != 0)
				{
					pDemoFile.WriteSByte(cPlayer.m_Info.Level);
				}
			}
		}
		if (m_LastCheatCode != 0)
		{
			pDemoFile.WriteShort((short)m_LastCheatCode);
		}
		// The lag ratio is packed into one byte, so 0 to 1 maps to 0 to 255. Readback in
		// DemoCheckScore happens only for network demos, which skip the byte.
		if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress && (eDemoSpecialEvent & EDemoSpecialEvent.Speed) != 0)
		{
			pDemoFile.WriteSByte((sbyte)(CNetwork.GetLastLagRatio() * 255.99f));
		}
		// The scoring snapshot is written only for a real score that is not a resynch. This
		// matches the reader, which leaves m_DemoScoringTeam at zero on resynch.
		if ((eDemoSpecialEvent & EDemoSpecialEvent.Resynched) == 0 && m_Scoring != 0)
		{
			for (int LastIndex = 0; LastIndex < 7; LastIndex++)
			{
				pDemoFile.WriteInt(m_Last[LastIndex]);
			}
			for (int PlayerNum = 0; PlayerNum < 4; PlayerNum++)
			{
				CPlayer cPlayer = m_Player[PlayerNum];
				if ((byte)cPlayer.m_Info.Soul != 0)
				{
					pDemoFile.WriteSByte((sbyte)cPlayer.m_LastStrike);
				}
			}
			pDemoFile.WriteTF(CGameTe.m_CurrentTime);
			pDemoFile.WriteInt(m_LastSetTime);
			if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
			{
				pDemoFile.WriteInt(m_WaitTime);
			}
			// The random generator's three seeds are saved so playback can force the same state
			// after the point.
			pDemoFile.WriteInt((int)CGameSys.m_Random.m_s1);
			pDemoFile.WriteInt((int)CGameSys.m_Random.m_s2);
			pDemoFile.WriteInt((int)CGameSys.m_Random.m_s3);
			// An auto-record level of 2 or more flushes the file at each point.
			if ((int)CGameTe.m_AutoRecord >= 2)
			{
				pDemoFile.Flush();
			}
		}
		// These per-frame states are consumed here, so the next frame starts clean. m_GiveUp is
		// left as it is.
		m_LastCheatCode = ECheat.e_None;
		m_Resynched = -1;
		m_Scoring = 0;
		m_DemoSaveForm = false;
		// A forfeit ends the recording right after its record unless this call is already the
		// final one.
		if (m_GiveUp != -1 && !Ended)
		{
			((CGameTe)CGameSys.m_pCurrent).DemoClose();
		}
	}

	/// <summary>
	/// Stops playback. With m_Match zero the menu is forced to escape; otherwise a match not yet
	/// over is given to team 1.
	/// </summary>
	internal void DemoEnded()
	{
		Debug.LogFormat("--- Demo '{0}' ended ---", CGameSys.m_DemoName);
		if (m_Match == 0)
		{
			CMenuManagerSys.m_ForceEscape = true;
		}
		else if (m_GameState != EGameState.e_GS_MatchEnd && m_GameState != EGameState.e_GS_MatchEnded)
		{
			WinMatch(1, true);
		}
		CGameSys.m_DemoMode = EDemoMode.Stop;
	}

	/// <summary>
	/// Reads the first part of one frame record. It returns false when playback must pause or stop,
	/// and true when DemoCheckScore may read the rest.
	/// </summary>
	internal bool DemoPlaying()
	{
		CTooFile pDemoFile = CGameSys.m_pDemoFile;
		int ScoreCode = 0;
		if (pDemoFile.GetPosition() >= pDemoFile.GetSize())
		{
			// While streaming, running out of data only raises the waiting flag and retries later;
			// a complete file ends the demo.
			if (CGameSys.m_DemoStreaming == EDemoStreaming.e_Streaming)
			{
				CGameTe.m_pDmoWaitingForData.SetValue(1.0);
			}
			else
			{
				DemoEnded();
			}
			return false;
		}
		CGameTe.m_pDmoWaitingForData.SetValue(0.0);
		bool FirstInterface = true;
		for (int i = 0; i < 4; i++)
		{
			CNetwork.SInterface sInterface = new CNetwork.SInterface();
			CPlayer cPlayer = m_Player[i];
			if (cPlayer.m_Info.Soul != ESoul.e_Human && (i != 3 || !FirstInterface))
			{
				continue;
			}
			sInterface.Data = pDemoFile.ReadUShort();
			if (cPlayer.m_Info.Soul == ESoul.e_Human)
			{
				sInterface.GetAxis(out cPlayer.m_Jx, out cPlayer.m_Jy);
				cPlayer.m_Fire = sInterface.Button;
				// Character 49 is '1', so the sections are "InGame_p1" to "InGame_p4". The
				// joystick values are mirrored there as text with one decimal, and JoyY is
				// multiplied by m_Side.
				string key = "InGame_p" + (char)(49 + i);
				CTooIni.CSection cSection = CToo.m_Ini.FindSection(key, false, true);
				if (cSection != null)
				{
					cSection.SetValue("JoyX", cPlayer.m_Jx.GetFloatChecked().ToString("0.0"), CToo.m_Ini);
					cSection.SetValue("JoyY", (cPlayer.m_Jy * cPlayer.m_Side).GetFloatChecked().ToString("0.0"), CToo.m_Ini);
					cSection.SetValue("JoyFire", (double)cPlayer.m_Fire, CToo.m_Ini);
				}
			}
			// Only the first word read carries the score code, matching how DemoRecording filled
			// it.
			if (FirstInterface)
			{
				ScoreCode = sInterface.Score;
				FirstInterface = false;
			}
		}
		// Reset every frame, so a score applies only to the frame that recorded it.
		m_DemoScoringTeam = 0;
		bool CoachingRead = false;
		if (ScoreCode == 3)
		{
			// Masking with 0xFF undoes sign extension from the sbyte read, so flags in bit 7 stay
			// in the low byte.
			m_DemoSpecialEvent = (EDemoSpecialEvent)(ushort)(pDemoFile.ReadSByte() & 0xFF);
			if ((m_DemoSpecialEvent & EDemoSpecialEvent.HighFlagSet) != 0)
			{
				m_DemoSpecialEvent |= (EDemoSpecialEvent)(ushort)(pDemoFile.ReadSByte() << 8);
			}
			if ((m_DemoSpecialEvent & EDemoSpecialEvent.Ended) != 0)
			{
				DemoEnded();
				return false;
			}
			if ((m_DemoSpecialEvent & EDemoSpecialEvent.InjuryStatus) != 0)
			{
				int InjuryPlayerNum = pDemoFile.ReadSByte();
				m_Player[InjuryPlayerNum].m_PlayEfficiency = pDemoFile.ReadTF();
			}
			// Entries missing from a player's changed mask are copied from that player's current
			// values, so Coaching always receives a full 2 by 18 table. Players outside the
			// changed-player mask get Coaching(null, true) instead.
			if ((m_DemoSpecialEvent & EDemoSpecialEvent.Coaching) != 0)
			{
				int ChangedPlayerMask = pDemoFile.ReadSByte();
				CoachingRead = true;
				for (int j = 0; j < 4; j++)
				{
					CPlayer cPlayer = m_Player[j];
					if ((ChangedPlayerMask & (1 << j)) != 0)
					{
						long ChangedValueMask = pDemoFile.ReadLong();
						for (int k = 0; k < 2; k++)
						{
							for (int l = 0; l < 18; l++)
							{
								if ((ChangedValueMask & (1L << l)) != 0L)
								{
									m_CoachingValue[k][l] = pDemoFile.ReadSByte();
									if (l == 17)
									{
										cPlayer.m_pInGameSection.SetValue("XpBoostCost", (double)pDemoFile.ReadSByte(), CToo.m_Ini);
										cPlayer.m_pInGameSection.SetValue("XpBoostNbPoint", (double)pDemoFile.ReadSByte(), CToo.m_Ini);
									}
								}
								else
								{
									m_CoachingValue[k][l] = cPlayer.m_CoachingValue[k][l];
								}
							}
						}
						cPlayer.Coaching(m_CoachingValue, false);
					}
					else
					{
						cPlayer.Coaching(null, true);
					}
				}
			}
			if ((m_DemoSpecialEvent & EDemoSpecialEvent.Basic) != 0)
			{
				for (int m = 0; m < 4; m++)
				{
					CPlayer cPlayer = CGameTe.m_Court.m_Player[m];
					if ((byte)cPlayer.m_Info.Soul != 0)
					{
						cPlayer.m_BallDifficultyScale = pDemoFile.ReadTF();
						cPlayer.m_PrecisionScale = pDemoFile.ReadTF();
						if (cPlayer.m_Info.Soul == ESoul.e_Human)
						{
							cPlayer.m_Info.AutoPos = (EAutoPositioning)pDemoFile.ReadByte();
							cPlayer.m_Info.Level = pDemoFile.ReadSByte();
							cPlayer.LevelSet();
						}
					}
				}
			}
			// A resynch rebuilds state from the stored int and drops any pending score. Otherwise
			// the Scoring flags give team 1 or 2.
			if ((m_DemoSpecialEvent & EDemoSpecialEvent.Resynched) != 0)
			{
				Resynch(pDemoFile.ReadInt());
				CNetwork.m_Scoring = (m_Scoring = 0);
			}
			else if ((m_DemoSpecialEvent & EDemoSpecialEvent.Scoring0) != 0)
			{
				m_DemoScoringTeam = 1;
			}
			else if ((m_DemoSpecialEvent & EDemoSpecialEvent.Scoring1) != 0)
			{
				m_DemoScoringTeam = 2;
			}
		}
		else
		{
			// Without an event byte, the score code is the scoring team directly: 0 for none, 1 or
			// 2 for a team.
			m_DemoScoringTeam = ScoreCode;
			m_DemoSpecialEvent = 0;
		}
		// When no coaching block arrived this frame, every occupied player still gets the default
		// Coaching call.
		if (!CoachingRead)
		{
			for (int n = 0; n < 4; n++)
			{
				CPlayer cPlayer = m_Player[n];
				if ((byte)cPlayer.m_Info.Soul != 0)
				{
					cPlayer.Coaching(null, true);
				}
			}
		}
		// In network demos the point is applied here after counting frames. The assertion expects
		// exactly m_NbLagFrame plus one frames since the last reset in DemoCheckScore.
		if (m_DemoFromNetwork)
		{
			m_NbFrameForNetworkScore++;
			if (m_DemoScoringTeam != 0)
			{
				CAssert.Check(CGameTe.m_DemoDifferentBuild || m_NbFrameForNetworkScore == CNetworkSys.m_NbLagFrame + 1);
				CAssert.Check(CGameTe.m_DemoDifferentBuild || m_DemoScoringTeam == CNetwork.m_Scoring);
				NewPoint(m_DemoScoringTeam - 1, false);
			}
			// This counts down from m_NbLagFrame, which DemoCheckScore sets on a form block. At
			// zero, breath and energy return to the quantised values stored with that block.
			if (m_NbFrameToRestoreForm > 0 && --m_NbFrameToRestoreForm == 0)
			{
				for (int PlayerNum = 0; PlayerNum < 4; PlayerNum++)
				{
					CPlayer cPlayer = m_Player[PlayerNum];
					if ((byte)cPlayer.m_Info.Soul != 0)
					{
						cPlayer.m_Breath = cPlayer.m_RestoreBreath;
						cPlayer.m_Energy = cPlayer.m_RestoreEnergy;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Quantises a form value into one of 256 levels k/255 after clamping to 0..1. For example, 1
	/// becomes 255 and returns 255/255.
	/// </summary>
	internal static CTooFloat NetworkliseForm(CTooFloat f)
	{
		int FormByte = (int)(CMath.Clamp01(f) * 255 + CTF.m_Half);
		return new CTooFloat(FormByte) / 255;
	}

	/// <summary>
	/// Reads the rest of the frame record after DemoPlaying, in the same block order DemoRecording
	/// wrote. MisMatch is true only for the look-ahead calls this method makes to itself.
	/// </summary>
	internal void DemoCheckScore(bool MisMatch = false)
	{
		CTooFile pDemoFile = CGameSys.m_pDemoFile;
		if ((m_DemoSpecialEvent & EDemoSpecialEvent.DebugPos) != 0)
		{
			// Before the rally starts, the recorded ball position is read and discarded, so the
			// reader still stays aligned.
			if (m_ServicePhase < EServicePhase.e_SP_RallyStarted)
			{
				pDemoFile.ReadLong();
				pDemoFile.ReadLong();
				pDemoFile.ReadLong();
			}
			else
			{
				CheckAssign(pDemoFile.ReadLong(), ref m_Ball.m_Pos.x);
				CheckAssign(pDemoFile.ReadLong(), ref m_Ball.m_Pos.y);
				CheckAssign(pDemoFile.ReadLong(), ref m_Ball.m_Pos.z);
			}
			for (int i = 0; i < 4; i++)
			{
				CPlayer cPlayer = m_Player[i];
				if ((byte)cPlayer.m_Info.Soul != 0)
				{
					CheckAssign(pDemoFile.ReadLong(), ref cPlayer.m_Pos.x);
					CheckAssign(pDemoFile.ReadLong(), ref cPlayer.m_Pos.y);
					CheckAssign(pDemoFile.ReadLong(), ref cPlayer.m_Pos.z);
				}
			}
		}
		if ((m_DemoSpecialEvent & EDemoSpecialEvent.Form) != 0)
		{
			for (int j = 0; j < 4; j++)
			{
				CPlayer cPlayer = m_Player[j];
				if ((byte)cPlayer.m_Info.Soul == 0 || !cPlayer.m_Info.Fatiguable)
				{
					continue;
				}
				// Network demos overwrite breath and energy and keep quantised copies for
				// DemoPlaying to restore after the lag frames. Local demos force-assign the raw
				// recorded values.
				if (m_DemoFromNetwork)
				{
					cPlayer.m_Breath = pDemoFile.ReadTF();
					cPlayer.m_Energy = pDemoFile.ReadTF();
					cPlayer.m_RestoreBreath = NetworkliseForm(cPlayer.m_Breath);
					cPlayer.m_RestoreEnergy = NetworkliseForm(cPlayer.m_Energy);
				}
				else
				{
					CheckAssign(pDemoFile.ReadLong(), ref cPlayer.m_Breath, true);
					CheckAssign(pDemoFile.ReadLong(), ref cPlayer.m_Energy, true);
				}
			}
			m_NbFrameToRestoreForm = m_NbLagFrame;
		}
		if ((m_DemoSpecialEvent & EDemoSpecialEvent.LastStrike) != 0)
		{
			for (int k = 0; k < 4; k++)
			{
				CPlayer cPlayer = m_Player[k];
				if ((byte)cPlayer.m_Info.Soul == 0)
				{
					continue;
				}
				for (int l = 0; l < 4; l++)
				{
					cPlayer.m_ServX[l] = pDemoFile.ReadInt();
				}
				for (int m = 0; m < 2; m++)
				{
					cPlayer.m_ReturnY[m] = pDemoFile.ReadInt();
					cPlayer.m_ReturnYasPartner[m] = pDemoFile.ReadInt();
				}
				// A level mismatch raises an assertion unless a preview is forced; the byte is
				// read either way.
				if ((m_DemoSpecialEvent & EDemoSpecialEvent.Speed) != 0 && pDemoFile.ReadSByte() != cPlayer.m_Info.Level && m_ForcePreview == -1)
				{
					CAssert.Check(false);
				}
			}
		}
		if ((m_DemoSpecialEvent & EDemoSpecialEvent.Cheated) != 0)
		{
			m_LastCheatCode = (ECheat)pDemoFile.ReadShort();
		}
		if (m_DemoFromNetwork && (m_DemoSpecialEvent & EDemoSpecialEvent.Speed) != 0)
		{
			pDemoFile.ReadSByte();
		}
		// GameForfeit0 was written for m_GiveUp zero, so side 1 wins; GameForfeit1 gives the match
		// to side 0.
		if ((m_DemoSpecialEvent & EDemoSpecialEvent.GameForfeit0) != 0)
		{
			WinMatch(1, true);
		}
		else if ((m_DemoSpecialEvent & EDemoSpecialEvent.GameForfeit1) != 0)
		{
			WinMatch(0, true);
		}
		// A recorded cheat is replayed by turning its code into the trainer string and running the
		// normal cheat check. Unknown codes only assert.
		if (m_LastCheatCode != 0)
		{
			string TrainerCode = null;
			switch (m_LastCheatCode)
			{
			case ECheat.e_Cheat_WinAllPoint:
				TrainerCode = "mtall";
				break;
			case ECheat.e_Cheat_HiSpeed:
				TrainerCode = "mtrun";
				break;
			case ECheat.e_Cheat_WinSet:
				TrainerCode = "mtwin";
				break;
			case ECheat.e_Cheat_Bozo:
				TrainerCode = "mtbozo";
				break;
			case ECheat.e_Cheat_Kill:
				TrainerCode = "mtkil";
				break;
			default:
				CAssert.Check(false);
				break;
			}
			if (TrainerCode != null)
			{
				m_Trainer = TrainerCode;
				CheckCheatCode(true);
			}
			m_LastCheatCode = ECheat.e_None;
		}
		// The scoring snapshot follows only when this frame recorded a score. Its fields are
		// asserted against local state, then copied over it so the replay resumes exactly in step.
		if (m_DemoScoringTeam != 0)
		{
			for (int n = 0; n < 7; n++)
			{
				m_Last[n] = pDemoFile.ReadInt();
			}
			for (int PlayerNum = 0; PlayerNum < 4; PlayerNum++)
			{
				CPlayer cPlayer = m_Player[PlayerNum];
				if ((byte)cPlayer.m_Info.Soul != 0)
				{
					EAnimation RecordedStrike = (EAnimation)pDemoFile.ReadSByte();
					CAssert.Check(CGameTe.m_DemoDifferentBuild || cPlayer.m_LastStrike == RecordedStrike);
					// The recorded strike is clamped to 0..21 before use, even on builds where the
					// assertion is skipped.
					cPlayer.m_LastStrike = (EAnimation)Mathf.Clamp((int)RecordedStrike, 0, 21);
				}
			}
			bool ScoringMismatch = false;
			// m_Scoring of -1 is the look-ahead marker set below, and it accepts any recorded
			// team.
			CAssert.Check(CGameTe.m_DemoDifferentBuild || m_DemoScoringTeam == m_Scoring || m_Scoring == -1);
			if (m_DemoScoringTeam != m_Scoring)
			{
				ScoringMismatch = true;
			}
			CTooFloat currentTime = new CTooFloat(pDemoFile.ReadLong());
			int LastSetTime = pDemoFile.ReadInt();
			CAssert.Check(ScoringMismatch || CGameTe.m_DemoDifferentBuild || (CGameTe.m_CurrentTime == currentTime && m_LastSetTime == LastSetTime));
			CGameTe.m_CurrentTime = currentTime;
			m_LastSetTime = LastSetTime;
			// If the local simulation did not score the same team, the recorded point is forced
			// through EndPoint.
			if (m_DemoScoringTeam != m_Scoring)
			{
				EndPoint(m_DemoScoringTeam - 1, true);
			}
			if (m_DemoFromNetwork)
			{
				CNetwork.m_Scoring = 0;
				m_NbFrameForNetworkScore = 0;
				int WaitTime = pDemoFile.ReadInt();
				CAssert.Check(CGameTe.m_DemoDifferentBuild || WaitTime == m_WaitTime);
				m_WaitTime = WaitTime;
			}
			uint RandomS1 = (uint)pDemoFile.ReadInt();
			uint RandomS2 = (uint)pDemoFile.ReadInt();
			uint RandomS3 = (uint)pDemoFile.ReadInt();
			CAssert.Check(ScoringMismatch || CGameTe.m_DemoDifferentBuild || (CGameSys.m_Random.m_s1 == RandomS1 && CGameSys.m_Random.m_s2 == RandomS2 && CGameSys.m_Random.m_s3 == RandomS3));
			CGameSys.m_Random.m_s1 = RandomS1;
			CGameSys.m_Random.m_s2 = RandomS2;
			CGameSys.m_Random.m_s3 = RandomS3;
		}
		else if (m_DemoScoringTeam != m_Scoring && !MisMatch)
		{
			// The local simulation scored but the record did not. Further frames are consumed
			// until one carries a score. The -1 marker makes each of them force its recorded
			// point, and the loop also ends when DemoPlaying returns false.
			m_Scoring = -1;
			while (DemoPlaying())
			{
				DemoCheckScore(true);
				if (m_DemoScoringTeam != 0)
				{
					break;
				}
			}
		}
		// Cleared on every path, so a local score never carries over to the next frame.
		m_Scoring = 0;
	}

	/// <summary>
	/// Replays a recorded raw value according to m_DemoAllowDebug.
	/// </summary>
	internal void CheckAssign(long Recorded, ref CTooFloat Current, bool ForceAssign = false)
	{
		// Bit 2 asserts that the replay matches the recording.
		if ((m_DemoAllowDebug & 2) != 0)
		{
			CAssert.Check(Recorded == Current.m_f);
		}
		// Bit 1, or ForceAssign, overwrites the live value with the recorded one.
		if ((m_DemoAllowDebug & 1) != 0 || ForceAssign)
		{
			Current.m_f = Recorded;
		}
	}

	/// <summary>
	/// Stores Team plus one so that zero means no score. DemoRecording writes this as score code 1
	/// or 2.
	/// </summary>
	internal void Scoring(int Team)
	{
		m_Scoring = Team + 1;
	}

	/// <summary>
	/// On a prediction court the grunt goes to the main court. The main court keeps one pending
	/// grunt: a new one is dropped while m_GruntTime is still positive.
	/// </summary>
	internal void EnqueueGrunt(int Grunt, int Pan)
	{
		if (m_Prediction)
		{
			CGameTe.m_Court.EnqueueGrunt(Grunt, Pan);
		}
		else if (!(m_GruntTime > 0))
		{
			m_GruntTime = CGameTe.m_CurrentTime + 90;
			m_Grunt = Grunt;
			m_GruntPan = Pan;
		}
	}

	/// <summary>
	/// Plays a sound for an optional player (-1 for none) and returns the sound actually played, or
	/// es_None when it is suppressed.
	/// </summary>
	internal ESoundTe PlaySound(int PlayerNum, bool Strike, ESoundTe n, int Pan = -10000, bool Reset = true, int Flag = 0, int SubNum = -1, float Volume = 1f)
	{
		// Prediction court: for a distant player, strike sounds pass only on a sure shot, and
		// other sounds only when no unsure predictions are pending. Whatever passes is forwarded
		// to the main court.
		if (m_Prediction)
		{
			if (PlayerNum != -1)
			{
				CPlayer cPlayer = m_Player[PlayerNum];
				if (cPlayer.m_Distant)
				{
					if (Strike)
					{
						if (!cPlayer.m_SureShotPrediction)
						{
							return ESoundTe.es_None;
						}
					}
					else if (cPlayer.m_NbUnsurePrediction != 0)
					{
						return ESoundTe.es_None;
					}
				}
			}
			return CGameTe.m_Court.PlaySound(PlayerNum, Strike, n, Pan, Reset, Flag, SubNum, Volume);
		}
		SSoundByFrame ClaimedSlot = null;
		// While prediction runs, each frame, masked into a ring of 32, has two slots per player or
		// court. These stop the same sound playing twice when a frame is simulated again.
		if (CGameTe.m_pPredCourt.m_Prediction)
		{
			int FrameNum = (m_InPred ? CGameTe.m_pPredCourt.m_Frame : m_Frame);
			SSoundByFrame[] FrameSounds = ((PlayerNum != -1) ? m_Player[PlayerNum].m_SoundByFrame[FrameNum & 0x1F] : m_SoundByFrame[FrameNum & 0x1F]);
			int SlotNum = 0;
			while (SlotNum < 2)
			{
				SSoundByFrame Slot = FrameSounds[SlotNum];
				if (Slot.NumAsked == ESoundTe.es_None)
				{
					Slot.NumAsked = n;
					ClaimedSlot = Slot;
					break;
				}
				// This sound was already requested for this frame, so it is not played again.
				// Outside the prediction pass it is still added to the replay snapshot, using the
				// slot's stored values.
				if (Slot.NumAsked == n)
				{
					if (!m_InPred)
					{
						CGameTe.m_Replay.AddSoundToSnapShot(Slot.NumPlayed, Pan, Slot.SubNum, Volume);
					}
					return ESoundTe.es_None;
				}
				SlotNum++;
			}
			// Both slots held other sounds; the sound still plays but claims no slot.
			CAssert.Check(SlotNum < 2);
		}
		// The played number and sub-number are stored in the claimed slot so a repeat request can
		// feed the replay.
		n = CGameTe.PlaySound(n, Pan, Reset, Flag, SubNum, Volume);
		if (ClaimedSlot != null)
		{
			ClaimedSlot.NumPlayed = n;
			ClaimedSlot.SubNum = CGameTe.m_LastSoundSubNum;
		}
		return n;
	}

	/// <summary>
	/// Plays an announcer sound. Set, game, chatter and deuce ranges use the crowd volume.
	/// </summary>
	internal ESoundTe PlayAnnounce(ESoundTe Num, int SubNum = -1)
	{
		float Volume = 1f;
		if ((Num >= ESoundTe.es_Announce_SetX && Num <= ESoundTe.es_Announce_GameX) || (Num >= ESoundTe.es_Announce_Bavard && Num <= ESoundTe.es_Announce_Deuce))
		{
			Volume = m_CrowdVolume;
		}
		// The in-game announce script receives Num minus 3 and SubNum. It may replace either
		// through the intern fx values, which are preset to -2 as "unchanged".
		if (m_pInGameAnnounce != null)
		{
			int AnnounceOffset = -3;
			m_pInGameAnnounce.m_ParamSet.SetValue(0, (double)((int)Num + AnnounceOffset));
			m_pInGameAnnounce.m_ParamSet.SetValue(1, (double)SubNum);
			m_pInternFxNum.SetValue(-2.0);
			m_pInternFxSubNum.SetValue(-2.0);
			m_pInGameAnnounce.OnEnter(false);
			int InternFxValue = (int)m_pInternFxNum.GetValue();
			// A script value of at least 0 becomes the new sound after adding the 3 back; for
			// example, 12 gives sound 15. A sub-number of at least -1 replaces SubNum.
			if (InternFxValue >= 0)
			{
				Num = (ESoundTe)(InternFxValue - AnnounceOffset);
				InternFxValue = (int)m_pInternFxSubNum.GetValue();
				if (InternFxValue >= -1)
				{
					SubNum = InternFxValue;
				}
			}
		}
		return CGameTe.PlaySound(Num, 0, true, 0, SubNum, Volume);
	}

	/// <summary>
	/// Fills the seven m_Last entries saved by the demo scoring snapshot and records strike times.
	/// </summary>
	internal void LastStrike(CPlayer pPlayer, int cp, EStrikeControl StrikeControl, int SweetSpot = -1, int Add = 1, int PreparationTime = 0, int y = 0, bool ShoulderHeightAcc = false)
	{
		if (pPlayer != null)
		{
			m_Last[0] = pPlayer.m_Num;
			m_Last[1] = cp;
			m_Last[2] = SweetSpot;
			m_Last[3] = (int)StrikeControl;
			m_Last[4] = PreparationTime;
			m_Last[5] = y;
			m_Last[6] = (ShoulderHeightAcc ? 1 : 0);
			m_LastSpeed = m_Ball.m_Speed0.Norme() * CTF.Pm(36);
			pPlayer.m_LastStrikeTime = CGameTe.m_CurrentTime;
		}
		// With a null player the previous m_Last striker and stroke are reused, so
		// LastStrikeCancelled's Add of -1 undoes the last counted strike.
		m_Player[m_Last[0]].m_Info.NbStrike[m_Last[1]][0] += Add;
		m_LastStrikeTime = CGameTe.m_CurrentTime;
	}

	internal void LastStrikeCancelled()
	{
		LastStrike(null, 0, EStrikeControl.e_None, -1, -1);
	}
}
