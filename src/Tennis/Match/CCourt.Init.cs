/*
 * Prepares the court for a new match or a rematch. It first tears down the previous match, then
 * rebuilds all match state in a fixed order. It reads rules and tuning from the global ini (the
 * section passed in, plus fixed sections such as Game, Network, WT_* and Record), loads or clamps
 * the players, optionally normalises their skills, and loads the court's own Court.Ini for ball
 * and surface physics. It then resets score and statistics, optionally resumes a saved or demo
 * match, sets up team layout and names, places the players and finally enters the HUD menus. Many
 * reads are skipped when CGameSys.m_DemoMode is e_DM_Record, so the court keeps the values it
 * already holds. Values written back under Intern (NbSet, GameType, Team1, Team2 and others) are
 * how other code sees this match.
 */
using System;
using UnityEngine;
internal partial class CCourt
{
	/// <summary>
	/// Section names the ini section that holds this mode's rules. Rematch skips both the skill
	/// normalisation and the court-speed scaling of m_CounterBalance, so the previous match's
	/// values carry over.
	/// </summary>
	internal void Init(string Section, bool Rematch)
	{
		// Everything after this call reassigns the fields from scratch, so the teardown has to
		// come first.
		Uninit(false);
		m_SplitScreen = ESplitScreen.e_No;
		m_DemoMatchResumed = false;
		// Outside record mode the world-tour and Davis flags come from the tour. Any non-No value
		// of m_InMatch is then normalised to e_IM_Yes.
		if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
		{
			m_WorldTourMatch = CGame.m_Tour.m_InMatch != CWorldTour.EInMatch.e_IM_No;
			m_DavisMatch = false;
			if (m_WorldTourMatch)
			{
				CGame.m_Tour.m_InMatch = CWorldTour.EInMatch.e_IM_Yes;
				m_DavisMatch = CGame.m_Tour.m_InDavisMatch;
			}
		}
		// The tournament entry is indexed by WT_Intern/TrnNum (default 0). It is null when no
		// tournament bank is loaded, and the official names below then fall back to the stadium's
		// defaults.
		CWorldTour.STournamentBnk tournament = (CGame.m_Tour.m_TourBnk == null) ? null : CGame.m_Tour.m_TourBnk[CToo.m_Ini.GetInt("WT_Intern", "TrnNum", 0)];
		if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
		{
			m_pChairUmpireName = ((tournament == null) ? null : tournament.ChairUmpireName);
			m_pLineJudgeChairName = ((tournament == null) ? null : tournament.LineJudgeChairName);
		}
		// This fallback also runs in record mode, so the names are filled in whenever nothing set
		// them.
		if (m_pChairUmpireName == null)
		{
			m_pChairUmpireName = m_Stadium.GetChairUmpireName();
		}
		if (m_pLineJudgeChairName == null)
		{
			m_pLineJudgeChairName = m_Stadium.GetLineJudgeChairName();
		}
		CToo.m_Ini.SetValue("Intern", "DavisMatch", m_DavisMatch);
		// Match rules are read only offline or on the hosting machine. A joined network client
		// keeps whatever values these fields already hold.
		if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress || CNetworkSys.m_Hosting)
		{
			if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
			{
				// In a running network game PlayerCfg comes from NW_Intern rather than the mode
				// section. Its bits later decide which teams play doubles.
				m_PlayerCfg = CToo.m_Ini.GetInt((CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress) ? "NW_Intern" : Section, "PlayerCfg", 0);
				m_NbGamePerSet = CToo.m_Ini.GetInt(Section, "GamesPerSet", 6);
				m_TieInLastSet = (ETieInLastSet)CToo.m_Ini.GetInt(Section, "TieInLastSet", 0);
				m_NwControlMode = (EControlMode)CToo.m_Ini.GetInt("Network", "Arcade", 0);
				m_NwPreview = CToo.m_Ini.GetInt("Network", "Preview", 0);
				m_NwTiredness = CToo.m_Ini.GetBool("Network", "Tiredness", false);
				// Trial builds play one set offline outside the world tour. The world-tour trial
				// case is decided further down, once it is known whether a human is playing.
				if (CGameSys.m_Trial && CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress && !m_WorldTourMatch)
				{
					m_NbSet = 1;
				}
				else
				{
					m_NbSet = CToo.m_Ini.GetInt(Section, "NbSet", 1);
				}
				// Each tuning value is parsed from its ini string and clamped between two CTF
				// bounds, so an out-of-range entry is pulled back to the nearest bound. A running
				// network game later replaces all of these with fixed values.
				CPlayer.m_SweetSpotRadius = CMath.Clamp(new CTooFloat(CToo.m_Ini.GetString("Game", "SweetSpotRadius", "2.5")), CTF.m_1percent, CTF.Pc(10000));
				CPlayer.m_SweetSpotScale = CMath.Clamp(new CTooFloat(CToo.m_Ini.GetString("Game", "SweetSpotScale", "0.05")), CTF.Pm(1), CTF.Pc(10000));
				CPlayer.m_EliteSweetSpotScale = CMath.Clamp(new CTooFloat(CToo.m_Ini.GetString("Game", "L33tSweetScale", "1.25")), CTF.m_1percent, CTF.Pc(10000));
				CPlayer.m_BallDifficultyScaleForVolley = CMath.Clamp(new CTooFloat(CToo.m_Ini.GetString("Game", "BallDiffVolley", "1")), CTF.m_1percent, CTF.Pc(10000));
				CPlayer.m_StressLowering = new CTooFloat(CToo.m_Ini.GetString("WT_ScoreSimu", "StressLowering", "1"));
				CPlayer.m_SurfaceLowering = new CTooFloat(CToo.m_Ini.GetString("WT_ScoreSimu", "SurfaceLowering", "0.2"));
			}
		}
		int bonusIndex;
		// Copies the ten world-tour volley training bonuses into CPlayer through NewChecked.
		for (bonusIndex = 0; bonusIndex < 10; bonusIndex++)
		{
			CPlayer.m_VolleyTrainingBonus[bonusIndex] = CTooFloat.NewChecked(CWorldTour.m_VolleyTrainingBonus[bonusIndex]);
		}
		m_HideDangerZone = CToo.m_Ini.GetBool("Game", "HideDangerZone", false);
		if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
		{
			CPlayer.m_WtaServeSpeedCoeff = new CTooFloat(CToo.m_Ini.GetString("WT_Static", "WtaServeSpeed", "0.85"));
			m_GameType = CToo.m_Ini.GetInt("Intern", "GameType", 1);
			m_WhiteOutfit = CToo.m_Ini.GetBool(Section, "WhiteOutfit", false);
			m_StressMinDiff = CToo.m_Ini.GetInt("WT_ScoreSimu", "StressMinDiff", 1);
			m_RoundStress = (m_WorldTourMatch ? CTooFloat.NewChecked(CGame.m_Tour.m_RoundStress) : CTF.m_0);
			CPlayer.m_CoachingMalusScale = new CTooFloat(CToo.m_Ini.GetString("Game", "CoachingMalusX", "0.66"));
		}
		else
		{
			// In record mode Intern/GameType is written as 0 instead of being read, while
			// m_GameType itself keeps its value.
			CToo.m_Ini.SetValue("Intern", "GameType", 0.0);
		}
		m_DemoAllowDebug = CToo.m_Ini.GetInt("Record", "AllowDebug", 1);
		m_DemoRecordDebug = CToo.m_Ini.GetBool("Record", "RecordDebugInfo", false);
		m_ExtraDebug = CToo.m_Ini.GetBool("Game", "ExtraDebug", false);
		m_SetBeforeGiveUp = 0;
		m_NbFrameToRestoreForm = (m_Frame = 0);
		// Every per-frame sound slot in the jagged array is cleared so no sound from the previous
		// match replays.
		foreach (SSoundByFrame[] sounds in m_SoundByFrame)
		{
			foreach (SSoundByFrame sound in sounds)
			{
				sound.Clear();
			}
		}
		// -1 marks that no HUD info is showing. The appear time is floored at 1.
		CGameTe.m_pHudInfoS.SetValue(-1.0);
		m_HudInfoStartTime = -1f;
		m_HudInfoShowTime = CToo.m_Ini.GetFloat("Menu", "HudI_ShowTime", 2500f);
		m_HudInfoAppearTime = Mathf.Max(1f, CToo.m_Ini.GetFloat("Menu", "HudI_AppearTime", 400f));
		m_BlinkTime = CToo.m_Ini.GetBool("Game", "BlinkTime", true);
		// The announcer language is resolved in order: Sound/AnnLang, then the mode section, then
		// 1 when the system language is Français and 0 otherwise. At each step -1 means unset.
		m_AnnounceLanguage = CToo.m_Ini.GetInt("Sound", "AnnLang", -1);
		if (m_AnnounceLanguage == -1)
		{
			m_AnnounceLanguage = CToo.m_Ini.GetInt(Section, "AnnLang", -1);
			if (m_AnnounceLanguage == -1)
			{
				if (CGameSys.GetLangage().Equals("Français", StringComparison.OrdinalIgnoreCase))
				{
					m_AnnounceLanguage = 1;
				}
				else
				{
					m_AnnounceLanguage = 0;
				}
			}
		}
		m_IniSection = Section;
		Section = m_IniSection;
		m_ShowHelperOnlyFor = -1;
		bool hasHuman = false;
		int i;
		// Offline, each player slot is loaded from its settings. hasHuman records whether any slot
		// is human, which matters for the trial court choice and the later world-tour trial set
		// limit.
		if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
		{
			CToo.m_Ini.SetValue("NW_Intern", "Trial", 0.0);
			for (i = 0; i < CGameSys.m_MaxPlayers; i++)
			{
				LoadPlayer(i, false);
				if (m_Player[i].m_Info.Soul == ESoul.e_Human)
				{
					hasHuman = true;
				}
			}
			// m_Num is later passed to AddCourtDir, so this forces the court loaded below to
			// number 7 for trials. The exceptions are world-tour matches with no human, browser
			// builds and record mode.
			if (CGameSys.m_Trial && (!m_WorldTourMatch || hasHuman) && !CToo.m_InBrowser && CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
			{
				m_Num = 7;
			}
			if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
			{
				CPlayer.m_MinAiServiceTime = new CTooFloat(CToo.m_Ini.GetString("Game", "MinAiServiceTime", "1.5"));
				// The "slower" settings are negated into "faster" values. AiSlowerServer is also
				// divided by 100, so 5 becomes -0.05, while AiSlowerReturner is used unscaled.
				CPlayer.m_AiFasterReturner = -new CTooFloat(CToo.m_Ini.GetString("Game", "AiSlowerReturner", "0"));
				CPlayer.m_AiFasterServer = -new CTooFloat(CToo.m_Ini.GetString("Game", "AiSlowerServer", "0")) / 100.0;
				m_SkillMode = (ESkillMode)((!m_WorldTourMatch) ? CToo.m_Ini.GetInt("TrainingClub", "SkillMode", 0) : 0);
				m_Feminize = (EFeminize)CToo.m_Ini.GetInt("TrainingClub", "Feminize", 1);
				m_CounterBalance = new CTooFloat(CToo.m_Ini.GetString("Game", "SpeedConversion", "0.50"));
			}
		}
		else
		{
			CPlayer.m_MinAiServiceTime = CTF.Pc(25);
			CPlayer.m_AiFasterReturner = 0;
			CPlayer.m_AiFasterServer = 0;
			CToo.m_Ini.SetValue("NW_Intern", "Trial", CNetwork.m_HalfTrial);
			if (!Rematch)
			{
				m_CounterBalance = CTF.Pc((int)m_CounterBalance);
			}
			m_Feminize = ((CToo.m_Ini.GetInt("Training Club", "Feminize", 0) == 2) ? EFeminize.e_Yes : EFeminize.e_No);
			// With HideOppHelper, m_ShowHelperOnlyFor keeps one player index. In coop doubles the
			// host gets 0 and the client 2; otherwise the host gets 0 and the client 1. The field
			// stays -1 when the option is off.
			if (CToo.m_Ini.GetBool("Network", "HideOppHelper", false))
			{
				if (CoopDouble())
				{
					m_ShowHelperOnlyFor = (CNetworkSys.m_Hosting ? 0 : 2);
				}
				else
				{
					m_ShowHelperOnlyFor = ((!CNetworkSys.m_Hosting) ? 1 : 0);
				}
			}
			CArray.Clear<int>(m_DoubleSwapReturnSide);
			// When both sides run trial builds, the network match uses court 7 and a single set.
			if (CNetwork.m_OtherTrial && CGameSys.m_Trial)
			{
				m_Num = 7;
				m_NbSet = 1;
			}
			// Every slot's 42 skills are clamped to 0..100, talent 33 to 155..215, and JuniorNbDay
			// is cleared before the match uses them.
			for (i = 0; i < CGameSys.m_MaxPlayers; i++)
			{
				CPlayer player = m_Player[i];
				for (int j = 0; j < 42; j++)
				{
					player.m_Skill[j] = CMath.Clamp(player.m_Skill[j], CTF.m_0, 100.0);
				}
				player.m_Talent[33] = CMath.Clamp(player.m_Talent[33], 155.0, 215.0);
				player.m_InfoBnk.JuniorNbDay = 0;
			}
			m_SkillMode = (ESkillMode)CToo.m_Ini.GetInt("NW_Intern", "SkillMode", 0);
		}
		// BaseInit runs for every slot, including slots that end up unused.
		i = 0;
		while (i < CGameSys.m_MaxPlayers)
		{
			CPlayer player = m_Player[i];
			player.BaseInit();
			i++;
		}
		// A world-tour trial with a human player is held to one set. This could only be decided
		// once hasHuman was known.
		if ((CGameSys.m_DemoMode != EDemoMode.e_DM_Record && m_WorldTourMatch && hasHuman) && CGameSys.m_Trial)
		{
			m_NbSet = 1;
		}
		// Intern/NbSet receives 2*m_NbSet-1 and m_LastSet the zero-based index of the final set.
		// For example, m_NbSet 3 gives 5 and 4.
		CToo.m_Ini.SetValue("Intern", "NbSet", (double)(m_NbSet * 2 - 1));
		m_LastSet = m_NbSet * 2 - 2;
		// On a fresh match with a skill mode, each player's trainable skills (m_SkillTrainMode >
		// 0) are rescaled so their sum equals the sum they would have if all stood at targetSkill.
		// Mode 2 skills are measured in GetExponentialPoint units, other skills in raw values.
		if (m_SkillMode != ESkillMode.e_SkillMode_None && !Rematch && CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
		{
			CTooFloat maxSkill = 100.0;
			CTooFloat targetSkill = 80.0;
			for (i = 0; i < m_Player.Length; i++)
			{
				CPlayer player = m_Player[i];
				int skill;
				do
				{
					CTooFloat total = CTF.m_0;
					CTooFloat targetTotal = CTF.m_0;
					CTooFloat room = CTF.m_0;
					CTooFloat targetExpPoint = GetExponentialPoint(targetSkill);
					CTooFloat maxExpPoint = GetExponentialPoint(100.0);
					CTooFloat cappedPoint = CTF.m_0;
					CTooFloat cappedMax = CTF.m_0;
					// Skill 6 is capped at maxSkill first. While capped, it is left out of the
					// rescale, so the others absorb the whole difference.
					bool capped = player.m_Skill[6] > maxSkill;
					if (capped)
					{
						player.m_Skill[6] = maxSkill;
					}
					for (skill = 0; skill < 42; skill++)
					{
						if (CPlayerBnk.m_SkillTrainMode[skill] > 0)
						{
							CTooFloat skillPoint = player.m_Skill[skill];
							CTooFloat maxPoint;
							if (CPlayerBnk.m_SkillTrainMode[skill] == 2)
							{
								skillPoint = GetExponentialPoint(skillPoint);
								targetTotal += targetExpPoint;
								maxPoint = maxExpPoint;
							}
							else
							{
								targetTotal += targetSkill;
								maxPoint = 100.0;
							}
							if (skill == 6)
							{
								cappedPoint = skillPoint;
								cappedMax = maxPoint;
							}
							total += skillPoint;
							room += maxPoint - skillPoint;
						}
					}
					// When lowering, each skill loses diff in proportion to its share of total.
					// When raising, each gains diff in proportion to its headroom over room. For
					// example, total 900 against a target of 800 makes a linear skill at 90 lose
					// 100*90/900 = 10. With room 200, a linear skill at 60 gains 100*40/200 = 20.
					// The capped skill 6 is removed from total or room so it takes no share.
					if (targetTotal != total)
					{
						CTooFloat diff = CMath.Abs(total - targetTotal);
						bool lower;
						if (targetTotal < total)
						{
							lower = true;
							if (capped)
							{
								total -= cappedPoint;
							}
						}
						else
						{
							lower = false;
							if (capped)
							{
								room -= cappedMax - cappedPoint;
							}
						}
						for (skill = 0; skill < 42; skill++)
						{
							if (CPlayerBnk.m_SkillTrainMode[skill] <= 0)
							{
								continue;
							}
							if (skill == 6 && capped)
							{
								continue;
							}
							CTooFloat skillValue = player.m_Skill[skill];
							CTooFloat maxPoint;
							CTooFloat point = skillValue;
							if (CPlayerBnk.m_SkillTrainMode[skill] == 2)
							{
								point = GetExponentialPoint(point);
								maxPoint = maxExpPoint;
							}
							else
							{
								maxPoint = 100.0;
							}
							if (lower)
							{
								// A mode 2 removal is in exponential points and walks the three
								// m_SkillExponentLimit bands from k = 0. Inside a band, points
								// turn into skill by dividing by the band rate (index 1). If the
								// removal exceeds what the band holds above its floor (index 0),
								// the skill drops to that floor and the rest carries to the next
								// band.
								CTooFloat toRemove = diff * point / total;
								if (CPlayerBnk.m_SkillTrainMode[skill] == 2)
								{
									for (int k = 0; k < 3; k++)
									{
										if (skillValue >= m_SkillExponentLimit[k][0])
										{
											if (toRemove < (skillValue - m_SkillExponentLimit[k][0]) * m_SkillExponentLimit[k][1])
											{
												skillValue -= toRemove / m_SkillExponentLimit[k][1];
												break;
											}
											toRemove -= (skillValue - m_SkillExponentLimit[k][0]) * m_SkillExponentLimit[k][1];
											skillValue = m_SkillExponentLimit[k][0];
										}
									}
								}
								else
								{
									skillValue -= toRemove;
								}
								player.m_Skill[skill] = skillValue;
							}
							else
							{
								CTooFloat remaining = maxPoint - point;
								CTooFloat toAdd = diff * remaining / room;
								if (CPlayerBnk.m_SkillTrainMode[skill] == 2)
								{
									// Raising walks the bands in reverse. Step k uses rate
									// [2-k][1] while the skill is still below floor [1-k][0]. Any
									// overshoot past that floor is converted back to points and
									// carried to the next step. The last step (k = 2) applies the
									// remainder with no floor check.
									for (int k = 0; k < 3; k++)
									{
										if (k >= 2 || skillValue < m_SkillExponentLimit[1 - k][0])
										{
											skillValue += toAdd / m_SkillExponentLimit[2 - k][1];
											if (k >= 2 || skillValue < m_SkillExponentLimit[1 - k][0])
											{
												break;
											}
											toAdd = (skillValue - m_SkillExponentLimit[1 - k][0]) * m_SkillExponentLimit[2 - k][1];
											skillValue = m_SkillExponentLimit[1 - k][0];
										}
									}
								}
								else
								{
									skillValue += toAdd;
								}
								player.m_Skill[skill] = skillValue;
							}
						}
						// The sum is recomputed and must land within 1.0 of the target. The band
						// conversions make the result approximate, not exact.
						total = 0.0;
						for (skill = 0; skill < 42; skill++)
						{
							if (CPlayerBnk.m_SkillTrainMode[skill] > 0)
							{
								CTooFloat checkPoint = player.m_Skill[skill];
								if (CPlayerBnk.m_SkillTrainMode[skill] == 2)
								{
									checkPoint = GetExponentialPoint(checkPoint);
								}
								total += checkPoint;
							}
						}
						CAssert.Check(CMath.Abs(targetTotal - total) < 1.0, string.Empty);
					}
				}
				while (player.m_Skill[6] > maxSkill + CTF.Pc(10));
				// Trainable skills, plus skill 9 and skills 27 to 34, are then mapped into a
				// narrower band. Realist mode uses offset 30 and weight 60. The other modes use
				// weight 50 with offset 20 for forehand and service, 15 for backhand and 25 for
				// everything else.
				for (skill = 0; skill < 42; skill++)
				{
					if (CPlayerBnk.m_SkillTrainMode[skill] <= 0 && skill != 9 && (skill < 27 || skill > 34))
					{
						continue;
					}
					if (m_SkillMode == ESkillMode.e_SkillMode_Realist)
					{
						player.m_Skill[skill] = 30.0 + 60.0 * player.m_Skill[skill] * CTF.m_1percent;
						continue;
					}
					switch ((ESkill)skill)
					{
					case ESkill.e_Forehand_Power:
					case ESkill.e_Forehand_Consistency:
					case ESkill.e_Forehand_Precision:
					case ESkill.e_Service_Power:
					case ESkill.e_Service_Consistency:
					case ESkill.e_Service_Precision:
						player.m_Skill[skill] = 20.0 + 50.0 * player.m_Skill[skill] * CTF.m_1percent;
						break;
					case ESkill.e_Backhand_Power:
					case ESkill.e_Backhand_Consistency:
					case ESkill.e_Backhand_Precision:
						player.m_Skill[skill] = 15.0 + 50.0 * player.m_Skill[skill] * CTF.m_1percent;
						break;
					default:
						player.m_Skill[skill] = 25.0 + 50.0 * player.m_Skill[skill] * CTF.m_1percent;
						break;
					}
				}
				// In a running network game skills 37 to 41 are forced to 100. Skills 24 and 25
				// are forced to 100 in every case.
				if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
				{
					for (skill = 37; skill <= 41; skill++)
					{
						player.m_Skill[skill] = 100.0;
					}
				}
				player.m_Skill[24] = (player.m_Skill[25] = 100.0);
				// For humans, skills 9 and 11 become the average of skills 1 and 4, and several
				// other skills are copied from their sources so they follow the trained ones.
				if (player.m_Info.Soul == ESoul.e_Human)
				{
					CTooFloat average = (player.m_Skill[1] + player.m_Skill[4]) / 2.0;
					player.m_Skill[9] = average;
					player.m_Skill[11] = average;
					player.m_Skill[22] = player.m_Skill[21];
					player.m_Skill[23] = player.m_Skill[20];
					player.m_Skill[27] = player.m_Skill[19];
					player.m_Skill[29] = player.m_Skill[28];
					player.m_Skill[30] = player.m_Skill[20];
					player.m_Skill[31] = player.m_Skill[28];
					player.m_Skill[32] = player.m_Skill[20];
					player.m_Skill[33] = player.m_Skill[28];
					player.m_Skill[34] = player.m_Skill[20];
					player.m_Skill[36] = player.m_Skill[17];
				}
				// Talents on the online-forbidden list are zeroed before the allowed ones are
				// converted to stars.
				for (skill = 0; skill < CWorldTour.m_TalentListForbiddenOnline.Length; skill++)
				{
					player.m_Talent[(int)CWorldTour.m_TalentListForbiddenOnline[skill]] = CTF.m_0;
				}
				int starTotal = 0;
				// Each allowed talent is rounded to whole stars (adding CTF.m_Half before GetInt)
				// and stored back as the exact value for that star count. The total is capped at
				// two stars: the talent that reaches two loses any excess, and every later allowed
				// talent is zeroed. For example, talents worth 1 and then 2 stars reach 3, so the
				// second keeps one star and all later talents are cleared.
				for (skill = 0; skill < CWorldTour.m_TalentListAllowedOnline.Length; skill++)
				{
					int talent = (int)CWorldTour.m_TalentListAllowedOnline[skill];
					CTooFloat talentStars = player.m_Talent[talent] * CWorldTour.m_TalentToStar[talent] * CTF.m_1percent + CTF.m_Half;
					int stars = talentStars.GetInt();
					player.m_Talent[talent] = (CTF.Fi(100 * stars) / (double)CWorldTour.m_TalentToStar[talent]);
					starTotal += stars;
					if (starTotal >= 2)
					{
						if (starTotal > 2)
						{
							player.m_Talent[talent] -= (CTF.Fi(100 * (starTotal - 2)) / (double)CWorldTour.m_TalentToStar[talent]);
						}
						skill++;
						break;
					}
				}
				if (skill < CWorldTour.m_TalentListAllowedOnline.Length)
				{
					while (skill < CWorldTour.m_TalentListAllowedOnline.Length)
					{
						player.m_Talent[(int)CWorldTour.m_TalentListAllowedOnline[skill]] = CTF.m_0;
						skill++;
					}
				}
				else if (starTotal < 2)
				{
					for (skill = 0; skill < CWorldTour.m_TalentListAllowedOnline.Length; skill++)
					{
						int talent = (int)CWorldTour.m_TalentListAllowedOnline[skill];
						if (player.m_Talent[talent] == 0.0 && CWorldTour.m_TalentToStar[talent] == 1)
						{
							player.m_Talent[talent] = 100.0;
							if (++starTotal >= 2)
							{
								break;
							}
						}
					}
				}
				// m_OriginalSkill keeps a copy of the adjusted skills.
				for (skill = 0; skill < 42; skill++)
				{
					player.m_OriginalSkill[skill] = player.m_Skill[skill];
				}
			}
		}
		// The court directory depends on m_Num, so any trial override above must already have
		// happened.
		m_CourtPath = AddCourtDir(m_Num);
		Debug.LogFormat("\tInitializing Court '{0}'\n", new object[] { m_CourtPath });
		m_pCourtIni = new CTooIni(m_CourtPath + "Court.Ini", true, false);
		m_Ball.m_ServiceSide.Set(1);
		m_Cam.RenderSide.Set(1);
		for (i = 0; i < 18; i++)
		{
			m_SpriteState[i].Reset();
		}
		// All three cameras get zoom 1 and zero scroll. The main camera is placed on the negative
		// z side with no y rotation.
		CGameTe.m_Cam3D.m_Zoom = (CGameTe.m_CamSplit3D[0].m_Zoom = (CGameTe.m_CamSplit3D[1].m_Zoom = 1f));
		CGameTe.m_Cam3D.m_ScrollX = (CGameTe.m_CamSplit3D[0].m_ScrollX = (CGameTe.m_CamSplit3D[1].m_ScrollX = 0f));
		CGameTe.m_Cam3D.m_ScrollY = (CGameTe.m_CamSplit3D[0].m_ScrollY = (CGameTe.m_CamSplit3D[1].m_ScrollY = 0f));
		CGameTe.m_Cam3D.m_Pos.z = -Mathf.Abs(CGameTe.m_Cam3D.m_Pos.z);
		CGameTe.m_Cam3D.m_Ang.y = 0f;
		if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
		{
			// Outside record mode the ball and surface physics come from Court.Ini. The rebound
			// sound index is stored one lower than the ini value.
			m_Ball.Init(m_pCourtIni, false);
			m_SurfaceSpeed = new CTooFloat(m_pCourtIni.GetString("Physics", "SurfaceSpeed", "0"));
			m_HiDeceleration = new CTooFloat(m_pCourtIni.GetString("Physics", "HiDeceleration", "0.65"));
			m_ReboundSound = m_pCourtIni.GetInt("Physics", "Sound", m_Num, true) - 1;
			m_SkidSound = m_pCourtIni.GetInt("Physics", "SkidSound", m_Num, true);
			if (!Rematch)
			{
				// A zero counter-balance falls back to CTF.Pc(50). The court's SpeedConversion,
				// clamped to CTF.Pc(75)..CTF.Pc(115), then scales it once per fresh match.
				if (!m_CounterBalance)
				{
					m_CounterBalance = CTF.Pc(50);
				}
				m_CounterBalance *= CMath.Clamp(new CTooFloat(m_pCourtIni.GetString("Physics", "SpeedConversion", "1")), CTF.Pc(75), CTF.Pc(115));
			}
			// The tour fills 43 ground bonuses for this surface speed, and each one is copied into
			// CPlayer through NewChecked.
			float[] bonusGround = new float[43];
			CGame.m_Tour.GetBonusGround(bonusGround, m_SurfaceSpeed.GetFloatChecked());
			for (i = 0; i < 43; i++)
			{
				CPlayer.m_BonusGround[i] = CTooFloat.NewChecked(bonusGround[i]);
			}
		}
		else
		{
			m_Ball.Init(m_pCourtIni, true);
		}
		// The court's BaseSoundNum overrides the global Sound/CourtBaseSound default. The result
		// is shifted down by one and floored at 0.
		m_BaseSoundNum = Mathf.Max(0, m_pCourtIni.GetInt("Physics", "BaseSoundNum", CToo.m_Ini.GetInt("Sound", "CourtBaseSound", 1), true) - 1);
		// SurfaceSpeed is mapped linearly from -1..1 onto 0..4, so a speed of 0.3 gives 2.6. The
		// integer part after adding CTF.Pc(49), clamped to 0..4, becomes the surface index. The
		// remainder, which may be negative, stays in m_PlayingSurfaceAlt and is zeroed when its
		// size is under CTF.Pc(20). The index is then offset by 37.
		m_PlayingSurfaceAlt = (m_SurfaceSpeed + 1.0) / 2.0 * 4.0;
		m_PlayingSurface = Mathf.Clamp((int)(m_PlayingSurfaceAlt + CTF.Pc(49)), 0, 4);
		m_PlayingSurfaceAlt -= m_PlayingSurface;
		m_PlayingSurface += 37;
		if (CMath.Abs(m_PlayingSurfaceAlt) < CTF.Pc(20))
		{
			m_PlayingSurfaceAlt = CTF.m_0;
		}
		m_Trainer = string.Empty;
		m_SwapChairUmpire = CToo.m_Ini.GetBool("Game", "SwapChairUmpire", true);
		if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
		{
			if (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress)
			{
				// Offline, tie-break lengths come from the ini, only the Bozo bit of the cheat
				// mode survives, and FastRun adds the high-speed cheat.
				m_NbPointInTieBreak = CToo.m_Ini.GetInt("Game", "NbTieBreakPoint", 7, true);
				m_NbPointInMasterTieBreak = CToo.m_Ini.GetInt("Game", "NbMasterTbPoint", 10, true);
				m_CheatMode &= ECheat.e_Cheat_Bozo;
				if (CToo.m_Ini.GetBool("Game", "FastRun", false))
				{
					m_CheatMode |= ECheat.e_Cheat_HiSpeed;
				}
			}
			else
			{
				// A running network game uses fixed tie-break lengths, no cheats and fixed
				// sweet-spot and lowering values, replacing whatever was read from the ini
				// earlier.
				m_NbPointInTieBreak = 7;
				m_NbPointInMasterTieBreak = 10;
				m_CheatMode = ECheat.e_None;
				CPlayer.m_SweetSpotRadius = CTF.Pc(20);
				CPlayer.m_SweetSpotScale = CTF.Pc(5);
				CPlayer.m_EliteSweetSpotScale = CTF.Pc(125);
				CPlayer.m_BallDifficultyScaleForVolley = CTF.Pc(100);
				CPlayer.m_StressLowering = 1.0;
				CPlayer.m_SurfaceLowering = 1.0;
			}
			m_MtRunAcceleration = new CTooFloat(CToo.m_Ini.GetString("MtRun", "Acceleration", "1.75"));
			m_MtRunMaxSpeed = new CTooFloat(CToo.m_Ini.GetString("MtRun", "MaxSpeed", "2"));
			m_MtRunAiAcceleration = new CTooFloat(CToo.m_Ini.GetString("MtRun", "AiAcceleration", "1"));
			m_MtRunAiMaxSpeed = new CTooFloat(CToo.m_Ini.GetString("MtRun", "AiMaxSpeed", "1"));
			// World-tour crowd density is capped below 1. Other matches draw it from 0.3 plus up
			// to 0.3 of TemRandom.
			if (m_WorldTourMatch)
			{
				m_Stadium.m_CrowdDensity = Mathf.Min(0.99f, CGame.m_Tour.m_CrowdDensity);
			}
			else
			{
				m_Stadium.m_CrowdDensity = 0.3f + CWorldTour.TemRandom() * 0.3f;
			}
		}
		if (m_GameType != 0)
		{
			m_Match = 1;
		}
		else
		{
			m_Match = 0;
		}
		m_WillSwapEnds = ESwapEnds.e_SwapEnds_None;
		m_RestMode = ERestMode.e_RM_None;
		// The serving team comes from bit 3 of CGameTe.Random(16). XOR with 1 always makes the
		// other team the returner.
		if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
		{
			if ((CGameTe.Random(16) & 8) != 0)
			{
				m_ServerTeam = 0;
			}
			else
			{
				m_ServerTeam = 1;
			}
			m_ReturnerTeam = (m_ServerTeam ^ 1);
		}
		m_Points[1] = (m_Points[0] = 0);
		m_Tie = (m_SetNum = 0);
		m_NbBreakPointSavedByAceInThisGame = 0;
		foreach (CStat[] stats in m_Stat)
		{
			foreach (CStat stat in stats)
			{
				stat.Clear();
			}
		}
		CArray.Clear<int>(m_Score);
		// m_ScoreTie is filled with -1, not 0, marking sets that have no tie-break score.
		CArray.Fill2d<int>(m_ScoreTie, -1);
		CArray.Clear<int>(m_SetTime);
		CArray.Clear<int>(m_SetAddSimulTime);
		m_GiveUp = -1;
		m_LastSetTime = (m_LastSetAddSimulTime = 0);
		m_NbDeuce = (m_NbAiGame = 0);
		foreach (CStat[] stats in m_LastGameStat)
		{
			foreach (CStat stat in stats)
			{
				stat.Clear();
			}
		}
		foreach (CStat stat in m_AiStat)
		{
			stat.Clear();
		}
		foreach (CStat stat in m_PrevStat)
		{
			stat.Clear();
		}
		m_Set[1] = (m_Set[0] = 0);
		SetReturnY(false);
		// Even slots start on side -1 and odd slots on side +1. A team is i & 1, so partners share
		// a side.
		for (i = 0; i < 4; i++)
		{
			CPlayer player = m_Player[i];
			player.m_MaxAccChk = (player.m_MaxSpeedChk = 0.0);
			player.m_Side.Set(((i & 1) == 0) ? -1 : 1);
			player.Reset(true);
			player.m_SpriteState.Reset();
			player.m_Info.Dist[0] = 0;
			player.m_Info.Ace[0] = 0;
			int strike;
			for (strike = 0; strike < 7; strike++)
			{
				player.m_Info.NbStrike[strike][0] = 0;
				player.m_Info.NbStrike[strike][2] = 0;
				player.m_Info.NbStrike[strike][4] = 0;
			}
			player.m_LoadedBallDifficultyScale = player.m_BallDifficultyScale;
			player.m_LoadedPrecisionScale = player.m_PrecisionScale;
			player.m_pBreathEntry.SetValue(2.0);
		}
		m_PlaySide.Set(1);
		m_Ball.m_Speed0.z = (m_Ball.m_Speed0.y = (m_Ball.m_Speed0.x = 0.0));
		ServiceSpeed(null);
		m_LastApplause = ESoundTe.es_None;
		m_GameNum = 1;
		m_PrevHudInfo = EHudInfo.e_HudI_Max;
		m_NbPrevBreakPoint = 0;
		m_GoingToAddSimulTime = (m_AddSimulTime = 0);
		// resumedState stays e_GS_Service unless a match is resumed. A resumed match that had
		// already ended is finished by WinMatch near the end of Init.
		EGameState resumedState = EGameState.e_GS_Service;
		bool resumeWorldTour = CToo.m_Ini.GetBool("WT_Sav", "InMatch", false) && Section.Equals("WorldTour", StringComparison.OrdinalIgnoreCase);
		// A training-club match resumes only offline, outside record mode, with GameType 1 and
		// Intern/TcMatch equal to -2.
		bool resumeTrainingClub = CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress && CGameSys.m_DemoMode != EDemoMode.e_DM_Record && m_GameType == 1 && CToo.m_Ini.GetInt("Intern", "TcMatch", -1, false) == -2;
		if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
		{
			m_DemoResumeMatch = false;
		}
		if (!resumeWorldTour)
		{
			m_Stadium.m_CrowdSeed = 0u;
		}
		// For world-tour and training-club resumes, m_NbSet is saved before loading and restored
		// after, keeping the set count computed above. A demo resume keeps whatever the load set.
		// The world-tour InMatch flag is cleared before that save is loaded.
		if (m_DemoResumeMatch || resumeWorldTour || resumeTrainingClub)
		{
			int savedNbSet = m_NbSet;
			if (m_DemoResumeMatch)
			{
				CGame.m_Tour.LoadMatch(CGameSys.m_pDemoFile, CGameSys.m_DemoName, false);
				m_DemoResumeMatch = false;
				m_DemoMatchResumed = true;
			}
			else
			{
				if (resumeTrainingClub)
				{
					CGame.m_Tour.LoadMatch("TrainingClub", false);
				}
				else
				{
					CToo.m_Ini.SetValue("WT_Sav", "InMatch", 0.0);
					CGame.m_Tour.LoadMatch("LastLoaded.match", true);
				}
				m_NbSet = savedNbSet;
			}
			m_ResumedMatch = true;
			// m_GameNum starts at 1 and adds every game stored for sets 0..m_SetNum. For example,
			// 6-4 and then 2-1 in the second set gives 1 + 10 + 3 = 14.
			for (i = 0; i < Mathf.Min(m_SetNum + 1, m_Score.Length); i++)
			{
				for (int team = 0; team < 2; team++)
				{
					m_GameNum += m_Score[i][team];
				}
			}
			SetServingInfo(m_Points[0] == 0 && m_Points[1] == 0);
			resumedState = m_GameState;
			// After a load, a missing tired-breath reference is asserted and then replaced by the
			// default one.
			for (i = 0; i < 4; i++)
			{
				CPlayer player = m_Player[i];
				CAssert.Check(player.m_TiredBreath != null, string.Empty);
				if (player.m_TiredBreath == null)
				{
					player.m_TiredBreath = CPlayer.m_DefaultTiredBreath;
				}
			}
		}
		else
		{
			m_ServingInfo = EHudInfo.e_HudI_Max;
			m_ResumedMatch = false;
		}
		int elitePlayer = -1;
		m_ForcePreview = CToo.m_Ini.GetInt("Record", "ForcePreview", -1);
		CGameSys.m_NbPlayer = 2;
		// PlayerCfg bit 0 makes team 0 a doubles team and bit 1 does the same for team 1. Value 4
		// is widened to 7 so both teams become doubles. A singles team's partner slot (2 for team
		// 0, 3 for team 1) is marked e_None.
		if (m_PlayerCfg == 4)
		{
			m_PlayerCfg |= 3;
		}
		if ((m_PlayerCfg & 1) != 0)
		{
			m_DoubleTeam[0] = true;
			CGameSys.m_NbPlayer = 4;
		}
		else
		{
			m_Player[2].m_Info.Soul = ESoul.e_None;
			m_DoubleTeam[0] = false;
		}
		if ((m_PlayerCfg & 2) != 0)
		{
			m_DoubleTeam[1] = true;
			CGameSys.m_NbPlayer = 4;
		}
		else
		{
			m_Player[3].m_Info.Soul = ESoul.e_None;
			m_DoubleTeam[1] = false;
		}
		// in a playback too (the demo does not carry m_AllowAutoPosWhenPressingBeforeOpponentStrike; its skills are kept)
		{
			for (i = 0; i < CGameSys.m_MaxPlayers; i++)
			{
				CPlayer player = m_Player[i];
				if (player.m_Info.Soul != ESoul.e_None)
				{
					player.InitBasedOnOtherPlayers();
				}
			}
		}
		// Davis matches keep their existing names. Singles use the short name, with the short form
		// cut to five characters. Doubles join both short names with " / " and build the short
		// form from the first three letters of each partner's last word, so "Alpha Beta" and
		// "Gamma Delta" give "Bet/Del".
		if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record || m_TeamName[0] == null)
		{
			for (i = 0; i < 2; i++)
			{
				if (!m_DavisMatch)
				{
					if (!m_DoubleTeam[i])
					{
						m_TeamName[i] = (m_TeamNameShort[i] = m_Player[i].m_InfoBnk.ShortName);
						if (m_TeamNameShort[i].Length > 5)
						{
							m_TeamNameShort[i] = m_TeamNameShort[i].Substring(0, 5);
						}
					}
					else
					{
						m_TeamName[i] = m_Player[i].m_InfoBnk.ShortName + " / " + m_Player[i + 2].m_InfoBnk.ShortName;
						m_TeamNameShort[i] = string.Empty;
						for (int j = 0; j < 2; j++)
						{
							string name = m_Player[i + j * 2].m_InfoBnk.Name;
							int lastSpace = -1;
							int length = name.Length;
							// The search ignores a space in the final position. If the last word
							// has fewer than two characters, the short name is searched instead.
							for (int k = 0; k < length - 1; k++)
							{
								if (name[k] == ' ')
								{
									lastSpace = k;
								}
							}
							if (length - lastSpace < 3)
							{
								name = m_Player[i + j * 2].m_InfoBnk.ShortName;
								lastSpace = -1;
								length = name.Length;
								for (int k = 0; k < length - 1; k++)
								{
									if (name[k] == ' ')
									{
										lastSpace = k;
									}
								}
							}
							m_TeamNameShort[i] += name.Substring(lastSpace + 1, Mathf.Min(name.Length - (lastSpace + 1), 3));
							if (j == 0)
							{
								m_TeamNameShort[i] += "/";
							}
						}
					}
				}
			}
		}
		// The team names are published under Intern as Team1/Team2 and Team1s/Team2s.
		for (i = 0; i < 2; i++)
		{
			CToo.m_Ini.SetValue("Intern", (i != 0) ? "Team2" : "Team1", m_TeamName[i]);
			CToo.m_Ini.SetValue("Intern", (i != 0) ? "Team2s" : "Team1s", m_TeamNameShort[i]);
		}
		// NoPauseInCPUvsCPU 0 always enables auto pause, 1 enables it only when a human plays, and
		// any other value disables it. Without auto pause, outside record mode, MinAiServiceTime
		// becomes -1.
		int noPauseMode = CToo.m_Ini.GetInt("Game", "NoPauseInCPUvsCPU", 1);
		if (noPauseMode != 0)
		{
			m_AutoPause = false;
			if (noPauseMode == 1)
			{
				for (int j = 0; j < 4; j++)
				{
					if (m_Player[j].m_Info.Soul == ESoul.e_Human)
					{
						m_AutoPause = true;
					}
				}
			}
			if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record && !m_AutoPause)
			{
				CPlayer.m_MinAiServiceTime = -1.0;
			}
		}
		else
		{
			m_AutoPause = true;
		}
		// The game keeps running in the background without auto pause or during a network game.
		Application.runInBackground = (!m_AutoPause || CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress);
		// Every slot's Soul is written to its in-game section. Unused slots have their object
		// hidden, and active ones are placed on the baseline.
		for (i = 0; i < 4; i++)
		{
			CPlayer player = m_Player[i];
			player.m_pInGameSection.SetValue("Soul", (double)(byte)player.m_Info.Soul, CToo.m_Ini);
			if (player.m_Info.Soul == ESoul.e_None)
			{
				if (player.m_Obj != null)
				{
					player.m_Obj.SetActive(false);
				}
			}
			else
			{
				if (player.m_Info.Soul == ESoul.e_Human)
				{
					player.m_pInGameSection.SetValue("InputIndex", (double)((CGameTe.m_pSwappedInput != null) ? CGameTe.m_pSwappedInput[i] : i), CToo.m_Ini);
				}
				player.LastReset();
				player.FinalInit();
				player.z = 0.0;
				// Players stand at y = 1220 times their side. In doubles, x is 20 times the side
				// and negated for slots 2 and 3, so partners stand on opposite sides of the
				// centre. For example, slot 0 on side -1 stands at -20 and slot 2 at +20.
				player.y = 1220 * player.m_Side;
				player.m_Good.y = player.y;
				player.x = (m_DoubleTeam[i & 1] ? (20 * player.m_Side) : 0);
				if ((i & 2) != 0)
				{
					player.x = -player.x;
				}
				player.m_Good.x = player.x;
				// The scales are saved before the network or level changes below alter them.
				player.m_LoadedBallDifficultyScale = player.m_BallDifficultyScale;
				player.m_LoadedPrecisionScale = player.m_PrecisionScale;
				// Network play takes ball difficulty and precision from the tables indexed by the
				// host's control mode. A human's level is capped at m_NwPreview + 1 outside record
				// mode.
				if (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress)
				{
					player.m_BallDifficultyScale = m_InitBallDiff[(int)m_NwControlMode];
					player.m_PrecisionScale = m_InitPrecision[(int)m_NwControlMode];
					player.m_Info.Fatiguable = m_NwTiredness;
					if (player.m_Info.Soul == ESoul.e_Human)
					{
						if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
						{
							player.m_Info.Level = (sbyte)Mathf.Min(m_NwPreview + 1, (int)player.m_Info.Level);
						}
						if (m_SkillMode != ESkillMode.e_SkillMode_None)
						{
							player.m_Info.AutoPos = EAutoPositioning.e_AP_Average;
						}
					}
				}
				else if (elitePlayer == -1 && player.m_Info.Soul == ESoul.e_Human && player.m_BallDifficultyScale > 1)
				{
					elitePlayer = i;
				}
				if (CGameSys.m_DemoMode == EDemoMode.e_DM_Record && m_ForcePreview != -1 && player.m_Info.Soul == ESoul.e_Human)
				{
					player.m_Info.Level = (sbyte)m_ForcePreview;
				}
				player.LevelSet();
				// AI scaling is applied after LevelSet, so it multiplies the level-adjusted
				// values.
				if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record && player.m_Info.Soul == ESoul.e_AI)
				{
					player.m_BallDifficultyScale *= CPlayer.m_CpuSimuBallDifficultyScale;
					player.m_PrecisionScale *= CPlayer.m_CpuSimuPrecisionScale;
				}
			}
		}
		// Elite mode is applied only outside record mode and outside the world tour.
		if ((CGameSys.m_DemoMode != EDemoMode.e_DM_Record && elitePlayer != -1) && !m_WorldTourMatch)
		{
			SetEliteMode(elitePlayer);
		}
		m_GameState = EGameState.e_GS_WaitaBit;
		m_NetworkGame = (CNetworkSys.m_Status == CNetworkSys.EStatus.e_InProgress || m_DemoFromNetwork);
		// Team rank and rally force come from slots 0 and 1. Slots 2 and 3 average in their
		// partner, which depends on the lower slots being processed first.
		if (m_WorldTourMatch && CGameSys.m_DemoMode != EDemoMode.e_DM_Record)
		{
			int[] teamRank = new int[2];
			CTooFloat[] teamRallyForce = new CTooFloat[2]
			{
				CTF.m_0,
				CTF.m_0
			};
			for (i = 0; i < CGameSys.m_MaxPlayers; i++)
			{
				CPlayer player = m_Player[i];
				if (player.m_Info.Soul != ESoul.e_None)
				{
					player.CalculateRallyForceAndStress();
					if (i >= 2)
					{
						teamRank[i & 1] = (player.m_InfoBnk.Rank + teamRank[i & 1]) / 2;
						teamRallyForce[i & 1] = (player.m_RallyForce + teamRallyForce[i & 1]) / 2.0;
					}
					else
					{
						teamRank[i] = player.m_InfoBnk.Rank;
						teamRallyForce[i] = player.m_RallyForce;
					}
				}
			}
			i = 0;
			while (i < CGameSys.m_MaxPlayers)
			{
				CPlayer player = m_Player[i];
				// Each world-tour AI that is not a human's world-tour player lowers its energy
				// spending when the opponents' rank number is far above its own and its rally
				// force clearly exceeds theirs. For example, rank 10 passes the first rank test
				// against opponents ranked above 10*3+100 = 130.
				if (!(player.m_Info.Soul != ESoul.e_AI || player.m_InfoBnk.TourNum == -1 || player.m_HumanWorldTourPlayer))
				{
					if ((double)teamRank[(i & 1) ^ 1] > (double)player.m_InfoBnk.Rank * 3.0 + 100.0 && player.m_RallyForce > teamRallyForce[(i & 1) ^ 1] * CTF.Pc(130))
					{
						if (player.m_FormOfDay > CTF.Pc(95))
						{
							player.SetCoaching(ECoachingValue.e_EnergySpending, 50);
						}
						else if (player.m_FormOfDay > CTF.Pc(85))
						{
							player.SetCoaching(ECoachingValue.e_EnergySpending, 75);
						}
					}
					else if ((double)teamRank[(i & 1) ^ 1] > (double)player.m_InfoBnk.Rank * 2.0 + 50.0 && (player.m_FormOfDay > CTF.Pc(95) && player.m_RallyForce > teamRallyForce[(i & 1) ^ 1] * CTF.Pc(120)))
					{
						player.SetCoaching(ECoachingValue.e_EnergySpending, 75);
					}
				}
				i++;
			}
		}
		// These four 3D objects are created on the first Init only and reused by later matches.
		if (m_DangerZone == null)
		{
			m_DangerZone = new CObject3D("DangerZone", CObject3D.EGrabMaterial.e_Shared, false);
			m_BallTrace = new CObject3D("BallTrace", CObject3D.EGrabMaterial.e_Shared, false);
			m_BallPreview = new CObject3D("BallPreview", CObject3D.EGrabMaterial.e_Shared, false);
			m_BallPreview.SetActive(false);
			m_BallShadow = new CObject3D("BallShadow", CObject3D.EGrabMaterial.e_Shared, false);
			m_BallShadow.SetActive(false);
		}
		m_Stadium.SetMode(CGameTe.GetStadiumMode(), true);
		LoadPlayerModel();
		// Lag frames apply only to network games, including demos recorded from one.
		if (m_NetworkGame)
		{
			m_NbLagFrame = CNetworkSys.m_NbLagFrame;
		}
		else
		{
			m_NbLagFrame = 0;
		}
		for (i = 0; i < 4; i++)
		{
			CPlayer player = m_Player[i];
			if (player.m_Info.Soul != ESoul.e_None)
			{
				player.ApplyFormOfDayAndSurface(false, false);
			}
		}
		// The high deceleration is floored at CTF.Pc(10) before the first point is set up.
		SetGameScore();
		m_HiDeceleration = CMath.Max(CTF.Pc(10), m_HiDeceleration);
		InitPoint(m_Match != 0, true);
		UpdateStat(false);
		// Each active player's pose is evaluated once and saved as both the current and the
		// previous state.
		for (i = 0; i < 4; i++)
		{
			CPlayer player = m_Player[i];
			if (player.m_Info.Soul != ESoul.e_None)
			{
				player.SetAnimPose(-1, false);
				player.m_Animator.Update(0f);
				player.SaveNew();
				player.SavePrevious();
			}
		}
		UpdateInternetScore();
		m_pHudCustom = null;
		// Each HUD menu is entered with m_pCurrentMenu pointing at it, and the original current
		// menu is restored afterward.
		if (CGameSys.m_Menu != EMenuState.e_MS_NotLoaded)
		{
			CMenu currentMenu = CMenuManagerSys.m_pCurrentMenu;
			m_pHudMenu = CMenuManagerSys.GetMenu("Hud");
			if (m_pHudMenu != null)
			{
				CMenuManagerSys.m_pCurrentMenu = m_pHudMenu;
				m_pHudMenu.OnEnter(false);
			}
			m_pHudAboveMenu = CMenuManagerSys.GetMenu("HudAbove");
			if (m_pHudAboveMenu != null)
			{
				CMenuManagerSys.m_pCurrentMenu = m_pHudAboveMenu;
				m_pHudAboveMenu.OnEnter(false);
			}
			m_pInGameAnnounce = CMenuManagerSys.GetMenu("InGameAnnounce");
			if (m_pInternFxNum == null)
			{
				m_pInternFxNum = CGameSys.TrackEntry("Intern", "FxNum", -2f);
				m_pInternFxSubNum = CGameSys.TrackEntry("Intern", "FxSubNum", -2f);
			}
			CMenuManagerSys.m_pCurrentMenu = currentMenu;
			if (CGameSys.m_DemoMode != EDemoMode.e_DM_Record || m_pCustomHudName == null)
			{
				// During a tour match, the tournament's own custom HUD is used when it is
				// non-empty; otherwise its category's HUD is used. Outside a tour match the HUD
				// comes from Menu/CustomHud.
				if (CGame.m_Tour.m_InMatch != CWorldTour.EInMatch.e_IM_No)
				{
					CWorldTour.SCategory category = CGame.m_Tour.m_Category[(int)tournament.Category];
					CGameTe.m_Court.m_pCustomHudName = ((tournament.CustomHud.Length > 0) ? tournament.CustomHud : category.CustomHud);
				}
				else
				{
					m_pCustomHudName = CToo.m_Ini.GetString("Menu", "CustomHud", null);
				}
			}
			if (m_pCustomHudName != null)
			{
				m_pHudCustom = CMenuManagerSys.GetMenu(m_pCustomHudName);
				if (m_pHudCustom != null)
				{
					CMenuManagerSys.m_pCurrentMenu = m_pHudCustom;
					m_pHudCustom.OnEnter(false);
				}
			}
		}
		CGameTe.SetMouseCursor();
		m_MouseAim.Aiming = EMouseAim.e_MA_Off;
		m_MouseAim.Smooth = 0;
		m_Resynched = -1;
		m_LastCheatCode = ECheat.e_None;
		m_Scoring = 0;
		m_GruntTime = (m_CrowdWahaTime = (m_ApplauseEndTime = 0));
		CNetworkSys.m_NbDesync = 0;
		m_DemoSaveForm = false;
		m_PointTime = 0.0;
		m_OverallPointTime = 0f;
		m_HandleInjuryRisk = CWorldTour.TemRandom();
		m_WaitingForInjuryStatus = -1;
		m_JustGotInjured = false;
		CGameTe.m_pStrikeCount.SetValue(0.0);
		CToo.m_Ini.SetValue("StatTeam1Set5", "Score", 0.0);
		CToo.m_Ini.SetValue("StatTeam2Set5", "Score", 0.0);
		// The random seed is saved once all of the random draws above have been made.
		CGameSys.m_Random.SaveSeed();
		// A resumed match that had already ended is concluded at once: the team with more sets
		// wins, and m_GiveUp other than -1 marks a retirement.
		if (resumedState == EGameState.e_GS_MatchEnd || resumedState == EGameState.e_GS_MatchEnded)
		{
			WinMatch((m_Set[0] > m_Set[1]) ? 0 : 1, m_GiveUp != -1);
			m_HudInfoStartTime = -1f;
		}
		m_CamMulSide = 1f;
		CGameTe.m_Cam3D.Update(1f, true);
		// The LOD is lowered for detail levels below 5 or a non-3D stadium, and shadows are
		// updated for shadow modes below 4.
		if (CGameTe.m_pDetailLevel.GetInt() < 5 || m_Stadium.m_Mode != EStadiumMode.e_3d)
		{
			UpdateLod((sbyte)5, false);
		}
		if ((int)CGameTe.m_ShadowMode < 4)
		{
			UpdateShadow(-1);
		}
		m_DemoJustStarted = false;
		// A network game with lag frames starts without rendering results.
		m_RenderResult = (CNetworkSys.m_Status != CNetworkSys.EStatus.e_InProgress || m_NbLagFrame == 0);
	}
}
