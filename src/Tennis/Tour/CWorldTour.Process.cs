/*
 * Runs the world tour one day at a time and records what each player earned. Process calls
 * DoRound, which moves the day forward and starts NewWeek and MakeTour at the end of a week. It
 * then plays one round of every active tournament slot for competition 0 and competition 1, where
 * index 1 is the one that uses partners. DoRound keeps its progress in m_DoRound, so it can return
 * early to show a menu and pick up at the same point on the next call. FinishedDay gives out
 * training hours and rest, and ArchiveCareer writes a finished tournament's points and prize into
 * the player's 52-entry career history. The static scratch arrays are shared by every instance and
 * are overwritten on each call.
 */
using System;
using UnityEngine;

internal partial class CWorldTour {
	/// <summary>
	/// Number of tournament slots per week in each competition; the scans in DoRound and
	/// ArchiveCareer use the literal 45, which matches this value.
	/// </summary>
	internal const int es_MaxTournamentPerWeek = 45;

	/// <summary>
	/// DoRound builds autosave names from 22 plus a value from 0 to 2, so autosaves rotate through
	/// Tour22.sav, Tour23.sav and Tour24.sav.
	/// </summary>
	internal const int es_AutoSaveSlot = 22;

	/// <summary>
	/// Indexed by age minus 14, clamped to the array: age 13 or younger gives 8, age 16 gives 12,
	/// and age 18 or older gives 16.
	/// </summary>
	private static int[] m_JuniorTournamentPerYear = { 8, 10, 12, 14, 16 };

	/// <summary>
	/// Scratch copy of a Masters draw used by HandleEndOfRound while it ranks the two groups; its
	/// size caps the draw at 128 players.
	/// </summary>
	private static readonly int[] m_PlayerInDraw = new int[128];

	/// <summary>
	/// Two (draw slot, player) pairs that HandleEndOfRound fills for each group before calling
	/// PutPlayer.
	/// </summary>
	private static readonly int[,] m_InP = new int[2, 2];

	/// <summary>
	/// Indexed by the player's Style byte. FinishedDay uses it to settle ties between equal surface
	/// skills in favour of the style's surface.
	/// </summary>
	internal static ESkill[] m_StyleToSurface = { ESkill.e_Surface_Slow, ESkill.e_Surface_Slow, ESkill.e_Surface_Normal, ESkill.e_Surface_MidSlow, ESkill.e_Surface_MidFast, ESkill.e_Surface_Normal, ESkill.e_Surface_MidFast, ESkill.e_Surface_Fast, ESkill.e_Surface_MidSlow, ESkill.e_Surface_Fast };

	/// <summary>
	/// Per-competition scratch for ArchiveCareer: whether that competition had already been
	/// archived before this call.
	/// </summary>
	private static readonly bool[] m_CareerArchived = new bool[2];

	/// <summary>
	/// Per-competition scratch for ArchiveCareer: whether the player is still taking part in that
	/// competition this week.
	/// </summary>
	private static readonly bool[] m_StillPlaying = new bool[2];

	/// <summary>
	/// Per-competition scratch for ArchiveCareer: the tournament bank number archived in this call,
	/// or -1.
	/// </summary>
	private static readonly int[] m_TrnB = new int[2];

	/// <summary>
	/// Career entry that ArchiveCareer builds up, then copies into or merges with the player's
	/// slot-0 career entry.
	/// </summary>
	private static readonly SCareer m_TmpCareer = new SCareer();

	internal int m_NbPlayerActive;

	/// <summary>
	/// Tour numbers of the first m_NbPlayerActive players; FinishedDay walks these and asserts that
	/// none is -1.
	/// </summary>
	internal short[] m_pActivePlayer;

	/// <summary>
	/// When this is e_Failed, Process returns false, CheckTrialEnd exits the game, and DoRound
	/// saves even if weekly autosave is off.
	/// </summary>
	internal CWorldTour.EDoubleCheck m_DoubleTrialCheck;

	/// <summary>
	/// When this is set and WT_Static/BreakAfterPlane is on, DoRound returns before playing;
	/// otherwise DoRound clears it.
	/// </summary>
	internal bool m_Travelled;

	internal int m_GotInjuredCount;

	/// <summary>
	/// DoRound sets this at its start and clears it only while NewWeek and MakeTour run;
	/// CheckTrialEnd clears it before exiting.
	/// </summary>
	internal bool m_CanSave;

	/// <summary>
	/// ArchiveCareer multiplies title reputation by element 8.
	/// </summary>
	internal float[] m_Reputation;

	/// <summary>
	/// Resume state for DoRound: InLoop stage (0 advance day, 1 day advanced, 2 human draw check, 3
	/// playing rounds), the c and TrnNum scan position, NewWeekDone and HumanPlayed.
	/// </summary>
	internal CWorldTour.SDoRound m_DoRound;

	/// <summary>
	/// Indexed as [weekly slot 0..44][competition 0 or 1]; a slot with BnkNum -1 is unused.
	/// </summary>
	internal CWorldTour.STournamentWeek[][] m_TournamentOfWeek;

	/// <summary>
	/// A Mode other than e_TrialEnd_None means a trial ended and the trial-end menu must be shown
	/// before play goes on.
	/// </summary>
	internal CWorldTour.STrialEnded m_TrialEnded;
	internal int GetMaxJuniorTournamentPerYear(CPlayerBnk pb)
	{
		// Example: a player aged 16 gives index 2, which allows 12 junior tournaments a year.
		return CWorldTour.m_JuniorTournamentPerYear[Mathf.Clamp(pb.GetCurrentAge(false) - 14, 0, CWorldTour.m_JuniorTournamentPerYear.Length - 1)];
	}

	/// <summary>
	/// Advances the tour by one DoRound call. It returns true when the caller may go straight on,
	/// and false when a menu must be shown, including the WT_NotPlayed menu when nothing was
	/// played.
	/// </summary>
	internal bool Process()
	{
		CWorldTour.EPlayResult ePlayResult = CWorldTour.EPlayResult.e_None;
		// A trial end left pending by the previous call is shown now and a new game is started
		// automatically; in that case DoRound is not called, so ePlayResult stays e_None.
		if (this.m_TrialEnded.Mode != ETrialend.e_TrialEnd_None)
		{
			this.WaitForMenu(CWorldTour.EMenu.e_Menu_TrialEnd, -1, (int)this.m_TrialEnded.Compet, (int)this.m_TrialEnded.PlayerNum, (int)this.m_TrialEnded.Mode, 0f, false);
			this.m_TrialEnded.Mode = ETrialend.e_TrialEnd_None;
			this.StartNew(CWorldTour.ENgMode.e_NG_Auto);
		}
		else
		{
			ePlayResult = this.DoRound(false);
			if (this.m_DoubleTrialCheck == CWorldTour.EDoubleCheck.e_Failed)
			{
				return false;
			}
			// A trial ended during this round; Mode stays set so that the next Process call shows
			// the trial-end menu first.
			if (this.m_TrialEnded.Mode != ETrialend.e_TrialEnd_None)
			{
				if (ePlayResult == CWorldTour.EPlayResult.e_None)
				{
					SetMenu("WT_NotPlayed", false);
				}
				return false;
			}
		}
		CGame.m_DontRenderNextFrame = true;
		// In dev mode, whole years are run without stopping until YearIndex reaches m_DevModeTest,
		// whatever the result.
		if (CGameSys.m_pDevMode.GetBool() && this.m_Global.YearIndex < CGameSys.m_DevModeTest)
		{
			return true;
		}
		if (ePlayResult == CWorldTour.EPlayResult.e_None)
		{
			SetMenu("WT_NotPlayed", false);
			return false;
		}
		// An e_Now result means a menu such as BoardDraw is already up, so the caller must stop.
		return ePlayResult != CWorldTour.EPlayResult.e_Now;
	}

	/// <summary>
	/// Handles a failed double check or a pending trial end outside Process. It shows the trial-end
	/// menu (last argument true), starts a new game and pops the top menu unless that menu is
	/// WT_NextMatch.
	/// </summary>
	internal void CheckTrialEnd()
	{
		if (this.m_DoubleTrialCheck == CWorldTour.EDoubleCheck.e_Failed)
		{
			Debug.LogError("Bug #741");
			this.m_CanSave = false;
			// Leaves with a negative status and with saving turned off before the trial-end check
			// runs.
			CGameSys.m_pCurrent.Exit((EStatus)(-741));
		}
		if (this.m_TrialEnded.Mode != ETrialend.e_TrialEnd_None)
		{
			this.WaitForMenu(CWorldTour.EMenu.e_Menu_TrialEnd, -1, (int)this.m_TrialEnded.Compet, (int)this.m_TrialEnded.PlayerNum, (int)this.m_TrialEnded.Mode, 0f, true);
			this.m_TrialEnded.Mode = ETrialend.e_TrialEnd_None;
			this.StartNew(CWorldTour.ENgMode.e_NG_Auto);
			if (CMenuManagerSys.m_pTopMenu != null && !CMenuManagerSys.m_pTopMenu.m_Name.Equals("WT_NextMatch", StringComparison.OrdinalIgnoreCase))
			{
				CMenuManagerSys.MenuBack(false, true);
			}
		}
	}

	/// <summary>
	/// True when a career entry comes from a qualifying event that the player won (LostRound 0
	/// marks a win), unless the category is Davis; an entry with no tournament (-1) is never
	/// qualified.
	/// </summary>
	internal bool GotQualified(SCareer Career)
	{
		if (Career.TournamentBnk == -1)
		{
			return false;
		}
		CWorldTour.STournamentBnk tourBnk = this.GetTourBnk(Career.TournamentBnk);
		CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
		return Career.Is(SCareer.EFlag.e_Qualif) && Career.LostRound == 0 && sCategory.TypeNum != CWorldTour.ECatType.e_Davis;
	}

	/// <summary>
	/// Returns the tournament a player is bound to or plans next, checked in this order: the
	/// tournament still running this week, one whose round has started, a qualifying win in the
	/// latest career (only when CheckCareer is set), pending qualifying points, and for humans the
	/// first planned week. It returns -1 when none applies.
	/// </summary>
	internal int GetNextPlannedTournament(SPlayerTour p, bool CheckCareer = false, bool NotOnCurrentWeek = false)
	{
		if (this.StillPlayingThisWeek(p, false))
		{
			CAssert.Check(p.TournamentBnk != -1, string.Empty);
			return (int)p.TournamentBnk;
		}
		for (int i = 0; i < 2; i++)
		{
			CWorldTour.SCompetition sCompetition = p.Compet[i];
			if (sCompetition.TrnInWeek != -1)
			{
				CWorldTour.STournamentWeek sTournamentWeek = this.m_TournamentOfWeek[(int)sCompetition.TrnInWeek][i];
				if (sTournamentWeek.Round != 0)
				{
					return (int)p.TournamentBnk;
				}
			}
		}
		CPlayerBnk playerBnk = this.GetPlayerBnk((int)p.TourNum);
		SCareer SingleCareer = playerBnk.Career[0][0];
		SCareer DoubleCareer = playerBnk.Career[1][0];
		if (CheckCareer && (this.GotQualified(SingleCareer) || this.GotQualified(DoubleCareer)))
		{
			CAssert.Check(p.TournamentBnk != -1, string.Empty);
			return (int)p.TournamentBnk;
		}
		for (int j = 0; j < 2; j++)
		{
			for (int k = 0; k < 2; k++)
			{
				// Pending qualifying points mean the player came through qualifying into a main
				// draw. They stay bound to it until its last week has passed.
				if (p.Compet[k].PendingQualifPoints[j][0] != -1)
				{
					CAssert.Check(p.TournamentBnk != -1, string.Empty);
					bool Expired = false;
					if (p.TournamentBnk != -1)
					{
						CWorldTour.STournamentBnk tourBnk = this.GetTourBnk((int)p.TournamentBnk);
						int EndWeek = (int)tourBnk.Week + (int)tourBnk.NbWeek[0];
						// Example: a tournament starting in week 10 that lasts 2 weeks expires
						// once the current week is 12 or later; the pending points and slot are
						// cleared and -1 is returned.
						if (EndWeek <= this.m_Global.Week)
						{
							Expired = true;
						}
					}
					else
					{
						Expired = true;
					}
					if (Expired)
					{
						p.Compet[k].PendingQualifPoints[0][0] = (p.Compet[k].PendingQualifPoints[1][0] = -1);
						p.Compet[k].TrnInWeek = -1;
						p.TournamentBnk = -1;
					}
					return (int)p.TournamentBnk;
				}
			}
		}
		if (p.Human)
		{
			CCoach.SHumanExtra humanExtra = this.GetHumanExtra(p);
			for (int l = 0; l < 52; l++)
			{
				// Maps the offset onto weeks 1 to 52, starting with the current week. Example:
				// week 50 with l = 5 gives (54 % 52) + 1 = 3.
				int PlanWeek = (this.m_Global.Week + l - 1) % 52 + 1;
				if (!NotOnCurrentWeek || PlanWeek != this.m_Global.Week)
				{
					CCoach.SHumanExtra.SPlanning sPlanning = humanExtra.Planning[PlanWeek];
					if (sPlanning.Tournament != -1)
					{
						// With CheckCareer set, a planned week is returned only when it enters a
						// competition whose latest career entry is not already that tournament.
						// Without CheckCareer, the first planned week is returned.
						if ((sPlanning.Tournament != SingleCareer.TournamentBnk && sPlanning.Single) || (sPlanning.Tournament != DoubleCareer.TournamentBnk && sPlanning.Double) || !CheckCareer)
						{
							return (int)sPlanning.Tournament;
						}
					}
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// A resumable state machine driven by m_DoRound.InLoop. Each pass of the outer loop may
	/// advance the day, show the human draw board, and play rounds in every slot, and then calls
	/// FinishedDay. It breaks at day 7 to autosave, or returns e_None or e_Now early so a menu can
	/// run. The next call resumes from the stored stage and scan position.
	/// </summary>
	internal CWorldTour.EPlayResult DoRound(bool FirstLoop = false)
	{
		bool WatchCpuMatch = CToo.m_Ini.GetBool("CpuMatch", "View", false);
		this.m_CanSave = true;
		Debug.LogFormat("\tDoRound: week {0:D}, day {1:D}, year {2:D}\n", new object[]
		{
			this.m_Global.Week,
			this.m_Global.DayOfWeek,
			this.m_Global.StartYear + this.m_Global.YearIndex
		});
		while (true)
		{
			bool StopRound = false;
			if (this.m_DoRound.InLoop == 0)
			{
				if (this.m_Global.DayOfWeek < 9)
				{
					this.m_Global.DayOfWeek += 1;
					// On day 4, each human flagged NeedToCheckEndOfWeekQualif has the end-of-week
					// qualifying check run against the slot of competition 0 if it has one,
					// otherwise competition 1. The flag is cleared first so the check runs once.
					if (this.m_Global.DayOfWeek == 4)
					{
						for (int i = 0; i < this.m_NbPlayerHuman; i++)
						{
							int PlayerNum = this.GetHuman(i, -1);
							SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
							CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
							if (humanExtra.NeedToCheckEndOfWeekQualif)
							{
								int CurrentC = (playerTour.Compet[0].TrnInWeek != -1) ? 0 : 1;
								CWorldTour.STournamentWeek sTournamentWeek = this.m_TournamentOfWeek[(int)playerTour.Compet[CurrentC].TrnInWeek][CurrentC];
								CAssert.Check(sTournamentWeek.BnkNum == playerTour.TournamentBnk, string.Empty);
								humanExtra.NeedToCheckEndOfWeekQualif = false;
								this.CheckEndofWeekQualif(PlayerNum, sTournamentWeek, CurrentC, true, false);
							}
						}
					}
				}
				if (this.m_Global.DayOfWeek >= 8)
				{
					// FirstLoop suppresses NewWeek here and also the autosave at the end.
					// NewWeekDone keeps NewWeek from running twice if DoRound is re-entered on day
					// 8.
					if (!FirstLoop && this.m_Global.DayOfWeek == 8 && !this.m_DoRound.NewWeekDone)
					{
						this.m_CanSave = false;
						this.NewWeek();
						this.m_CanSave = true;
						this.m_DoRound.NewWeekDone = true;
						bool HumanHasPlayed = CToo.m_Ini.GetBool("WT_Sav", "HumanPlayed", false);
						int showWeeklyNews = CToo.m_Ini.GetInt("Game", "ShowWeeklyNews", 0, true);
						// ShowWeeklyNews 1 always shows the news, 2 only if a human played last
						// week, and 3 only if none did; the HumanPlayed flag is stored on day 7.
						if (showWeeklyNews == 1 || (showWeeklyNews == 2 && HumanHasPlayed) || (showWeeklyNews == 3 && !HumanHasPlayed))
						{
							this.WaitForMenu(CWorldTour.EMenu.e_Menu_WeeklyNews, -1, -1, -1, 0f, 0f, false);
						}
					}
					if (!this.m_Global.WeekMade)
					{
						// When the week's schedule has not been built yet, the day restarts at 1
						// and MakeTour builds the current week's tournaments.
						this.m_Global.DayOfWeek = 1;
						this.m_DoRound.NewWeekDone = false;
						this.m_CanSave = false;
						this.MakeTour(this.m_Global.Week);
						this.m_CanSave = true;
					}
					// Stopping here makes DoRound return e_None before any round is played. With
					// CpuMatch/View on, it always stops at the turn of the week; otherwise it
					// stops only on GameOver.
					if (WatchCpuMatch)
					{
						StopRound = true;
					}
					else
					{
						StopRound = CToo.m_Ini.GetBool("WT_Sav", "GameOver", false);
					}
				}
				// Example: week 3, day 2 gives day of year 16.
				this.m_Global.DayOfYear = (this.m_Global.Week - 1) * 7 + this.m_Global.DayOfWeek;
				this.PayHotel();
				CToo.m_Ini.SetValue("WT_Intern", "Day", (double)((this.m_Global.DayOfWeek != 0) ? this.m_Global.DayOfWeek : 7));
			}
			// Raising the stage to 1 means that a resumed call skips the day advance above.
			if (this.m_DoRound.InLoop <= 1)
			{
				this.m_DoRound.InLoop = 1;
			}
			if (StopRound || (this.m_Travelled && CToo.m_Ini.GetBool("WT_Static", "BreakAfterPlane", false)))
			{
				return CWorldTour.EPlayResult.e_None;
			}
			this.m_Travelled = false;
			// When a human has just played, the first pass (j = 1) replays the scan with
			// PlayRound's flag set, and then the normal pass (j = 0) runs; otherwise only j = 0
			// runs.
			for (int j = this.m_DoRound.HumanPlayed ? 1 : 0; j >= 0; j--)
			{
				if (this.m_DoRound.InLoop <= 2 && j == 0)
				{
					this.m_DoRound.InLoop = 2;
					for (int k = 0; k < this.m_NbPlayerHuman; k++)
					{
						SPlayerTour humanTour = this.GetHumanTour(k, -1);
						if (humanTour.Compet[0].TrnInWeek != -1 || humanTour.Compet[1].TrnInWeek != -1)
						{
							// EnteredTournament makes the draw board appear only once per human
							// per tournament. If a human has just played, the flag is cleared and
							// the call returns instead, so the board waits for the next call.
							if (!humanTour.Compet[0].EnteredTournament)
							{
								if (this.m_DoRound.HumanPlayed)
								{
									this.m_DoRound.HumanPlayed = false;
									return CWorldTour.EPlayResult.e_None;
								}
								bool IsDavis = false;
								humanTour.Compet[0].EnteredTournament = true;
								// For two human partners who are both only in competition 1, just
								// the one with the lower HumanNum gets the board. A player with a
								// competition 0 slot, a CPU partner, or a partner in competition 0
								// always gets it.
								if (humanTour.Compet[0].TrnInWeek != -1 || !this.IsHuman((int)humanTour.Partner[0]) || humanTour.HumanNum < this.GetPlayerTour(humanTour.Partner[0]).HumanNum || this.GetPlayerTour(humanTour.Partner[0]).Compet[0].TrnInWeek != -1)
								{
									if (humanTour.TournamentBnk != -1)
									{
										CWorldTour.STournamentBnk tourBnk = this.GetTourBnk((int)humanTour.TournamentBnk);
										CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
										IsDavis = (sCategory.TypeNum == CWorldTour.ECatType.e_Davis);
									}
									if (!IsDavis)
									{
										CMenu cMenu = SetMenu("BoardDraw", true);
										if (cMenu != null)
										{
											// Parameter 1 is the human's player number plus 1;
											// returning e_Now leaves InLoop at 2, so the next call
											// goes back over the humans and skips those already
											// entered.
											cMenu.m_ParamSet.SetValue(1, (float)(this.GetHuman(k, -1) + 1));
											cMenu.m_ParamSet.SetValue(2, 1f);
											return CWorldTour.EPlayResult.e_Now;
										}
									}
								}
							}
						}
						this.m_DoRound.InLoop = 1;
					}
				}
				this.m_DoRound.InLoop = 3;
				// The scan position lives in m_DoRound, so a return from inside PlayRound resumes
				// at the same slot and competition next time.
				while (this.m_DoRound.c < 2)
				{
					while (this.m_DoRound.TrnNum < 45)
					{
						CWorldTour.STournamentWeek sTournamentWeek2 = this.m_TournamentOfWeek[this.m_DoRound.TrnNum][this.m_DoRound.c];
						if (sTournamentWeek2.BnkNum != -1)
						{
							CWorldTour.EPlayResult ePlayResult = this.PlayRound(this.m_DoRound.TrnNum, this.m_DoRound.c, j != 0);
							if (ePlayResult == CWorldTour.EPlayResult.e_Now)
							{
								return CWorldTour.EPlayResult.e_Now;
							}
							// On the replay pass, e_Will rewinds the day and resets the scan, so
							// the whole day is replayed on the next call. On the normal pass, the
							// stage stays at 3 and the same slot is retried.
							if (ePlayResult == CWorldTour.EPlayResult.e_Will)
							{
								if (j != 0)
								{
									this.m_Global.DayOfWeek -= 1;
									this.m_DoRound.InLoop = 0;
									this.m_DoRound.c = (this.m_DoRound.TrnNum = 0);
								}
								this.m_DoRound.HumanPlayed = false;
								return CWorldTour.EPlayResult.e_None;
							}
						}
						this.m_DoRound.TrnNum++;
					}
					this.m_DoRound.TrnNum = 0;
					this.m_DoRound.c++;
				}
				this.m_DoRound.c = 0;
				this.m_DoRound.InLoop = 0;
			}
			this.FinishedDay();
			// The HumanPlayed flag for the finished week is kept in the ini file for the
			// ShowWeeklyNews choice, then cleared for the next week.
			if (this.m_Global.DayOfWeek == 7)
			{
				CToo.m_Ini.SetValue("WT_Sav", "HumanPlayed", this.m_DoRound.HumanPlayed);
				this.m_DoRound.HumanPlayed = false;
			}
			if (this.m_Global.DayOfWeek == 7)
			{
				break;
			}
			// With WT_Static/DayByDay set, control goes back to the caller after each day instead
			// of after each week.
			if (CToo.m_Ini.GetBool("WT_Static", "DayByDay", false))
			{
				return CWorldTour.EPlayResult.e_None;
			}
		}
		if (!FirstLoop && (CToo.m_Ini.GetBool("Game", "AutoWeeklySave", true) || this.m_DoubleTrialCheck == CWorldTour.EDoubleCheck.e_Failed))
		{
			// Rotates through three files by week number. Example: YearIndex 1, week 10 gives 62 %
			// 3 = 2, so the file is Tour24.sav.
			int AutoSaveNum = (this.m_Global.YearIndex * 52 + this.m_Global.Week) % 3;
			string SaveName = "Tour" + (22 + AutoSaveNum) + ".sav";
			this.Save(SaveName, CWorldTour.ESaveMatch.e_No);
		}
		return CWorldTour.EPlayResult.e_None;
	}

	/// <summary>
	/// Ends a simulated day: pays plane tickets, then for every active player chooses a surface and
	/// rests (CPU only), gives training hours to those still playing, and rests humans who asked
	/// for sleep and have no hours left. The injury counter is then reset.
	/// </summary>
	internal void FinishedDay()
	{
		this.PayPlaneTicket();
		for (int i = 0; i < this.m_NbPlayerActive; i++)
		{
			int PlayerNum = (int)this.m_pActivePlayer[i];
			CAssert.Check(PlayerNum != -1, string.Empty);
			SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
			CPlayerBnk playerBnk = this.GetPlayerBnk(PlayerNum);
			if (!playerTour.Human)
			{
				if (playerTour.TournamentBnk == -1 && playerTour.PlayingSurface == -1)
				{
					// A CPU player with no tournament and no surface picks the highest of skills
					// 37 to 41. On a tie, the skill equal to the style's surface wins; for
					// example, if 38 and 40 are equal and the style maps to 40, 40 is kept.
					for (int j = 37; j <= 41; j++)
					{
						if (playerTour.PlayingSurface == -1 || (int)playerBnk.Skill[j] > (int)playerBnk.Skill[(int)playerTour.PlayingSurface])
						{
							playerTour.PlayingSurface = (sbyte)j;
						}
						else if ((int)playerBnk.Skill[j] == (int)playerBnk.Skill[(int)playerTour.PlayingSurface] && (ESkill)j == CWorldTour.m_StyleToSurface[(int)((byte)playerBnk.Style)])
						{
							playerTour.PlayingSurface = (sbyte)j;
						}
					}
				}
				this.RestAndSleep(playerBnk, false, true);
			}
			if (this.StillPlayingThisWeek(playerTour, false))
			{
				this.GiveTrainingHourForTheDay((int)playerTour.TourNum, true);
			}
			else if (playerTour.Human)
			{
				CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
				if (humanExtra.NeedToCheckEndOfWeekQualif)
				{
					this.GiveTrainingHourForTheDay((int)playerTour.TourNum, true);
				}
				else if (humanExtra.SleepBeforeNextDay && playerTour.NbTrainingHour == 0)
				{
					this.RestAndSleep(playerBnk, true, true);
					humanExtra.SleepBeforeNextDay = false;
				}
			}
		}
		this.m_GotInjuredCount = 0;
	}

	/// <summary>
	/// Turns the hours a player did not play today into training hours, using 6 hours a day, and
	/// resets the played hours to 0. Humans may rest first, and are then flagged to sleep before
	/// the next day.
	/// </summary>
	internal void GiveTrainingHourForTheDay(int Num, bool CanRest = true)
	{
		SPlayerTour playerTour = this.GetPlayerTour(Num);
		float NbFreeHour = 6f - playerTour.NbPlayedHour;
		playerTour.NbPlayedHour = 0f;
		// An overrun of up to one hour is forgiven; beyond that it is clamped to 0. Example: 6.5
		// hours played gives -0.5, then 0.5, then 0 hours; 7.5 hours played gives 0.
		if (NbFreeHour < 0f)
		{
			NbFreeHour += 1f;
		}
		if (NbFreeHour < 0f)
		{
			NbFreeHour = 0f;
		}
		if (this.IsHuman(Num))
		{
			CPlayerBnk playerBnk = this.GetPlayerBnk(Num);
			CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
			if (CanRest && playerTour.NbTrainingHour == 0 && humanExtra.SleepBeforeNextDay)
			{
				this.RestAndSleep(playerBnk, false, true);
			}
			humanExtra.SleepBeforeNextDay = true;
		}
		// The 0.1 absorbs float error: 2.95 hours played leaves 3.05, and floor(3.15) gives 3
		// training hours.
		playerTour.NbTrainingHour += (sbyte)Mathf.FloorToInt(NbFreeHour + 0.1f);
	}

	/// <summary>
	/// Returns true only when a Masters round-robin has just ended and the semifinals have been
	/// seeded. Davis rounds go to DavisRoundFinished; every other case returns false.
	/// </summary>
	internal bool HandleEndOfRound(int TrnOfWeek, int c)
	{
		CWorldTour.STournamentWeek sTournamentWeek = this.m_TournamentOfWeek[TrnOfWeek][c];
		CWorldTour.STournamentBnk tourBnk = this.GetTourBnk((int)sTournamentWeek.BnkNum);
		CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Davis)
		{
			return this.DavisRoundFinished(TrnOfWeek, c);
		}
		if (sCategory.TypeNum == CWorldTour.ECatType.e_Masters)
		{
			if ((int)(sTournamentWeek.NbMatch * 2) >= (int)tourBnk.Draw[c])
			{
				// The group stage has ended when the rounds left equal half the draw minus one.
				// Example: with a draw of 8, two groups of 4 are ranked once NbRound - Round is 3.
				if ((int)(sTournamentWeek.NbRound - sTournamentWeek.Round) == (int)tourBnk.Draw[c] / 2 - 1)
				{
					for (int i = 0; i < (int)tourBnk.Draw[c]; i++)
					{
						CWorldTour.m_PlayerInDraw[i] = (int)sTournamentWeek.GetPlayer(i);
					}
					for (int j = 0; j < 2; j++)
					{
						int GroupStart = (j != 0) ? ((int)(tourBnk.Draw[c] >> 1)) : 0;
						int GroupEnd = (j != 0) ? ((int)tourBnk.Draw[c]) : ((int)(tourBnk.Draw[c] >> 1));
						// Pairwise sort of each half, best first: more matches won, then fewer
						// sets lost, then a larger point difference.
						for (int i = GroupStart; i < GroupEnd; i++)
						{
							for (int k = i + 1; k < GroupEnd; k++)
							{
								int seed = this.GetPlayerTour((short)CWorldTour.m_PlayerInDraw[i]).Compet[c].Seed;
								int seed2 = this.GetPlayerTour((short)CWorldTour.m_PlayerInDraw[k]).Compet[c].Seed;
								CWorldTour.SMasterResult sMasterResult = tourBnk.MasterResult[c][seed];
								CWorldTour.SMasterResult sMasterResult2 = tourBnk.MasterResult[c][seed2];
								if (sMasterResult2.MatchWon > sMasterResult.MatchWon || (sMasterResult2.MatchWon == sMasterResult.MatchWon && (sMasterResult2.SetLost < sMasterResult.SetLost || (sMasterResult2.SetLost == sMasterResult.SetLost && sMasterResult2.PointDifference > sMasterResult.PointDifference))))
								{
									CToo.Swap<int>(ref CWorldTour.m_PlayerInDraw[i], ref CWorldTour.m_PlayerInDraw[k]);
								}
							}
						}
						// Group 0's winner goes to FirstSlot and its runner-up to FirstSlot+3.
						// Group 1's runner-up goes to FirstSlot+1 and its winner to FirstSlot+2,
						// so each group winner meets the other group's runner-up.
						int FirstSlot = (int)sTournamentWeek.RoundToMatch[(int)(sTournamentWeek.NbRound - sTournamentWeek.Round)] * 2;
						CWorldTour.m_InP[0, 0] = FirstSlot + j;
						CWorldTour.m_InP[0, 1] = CWorldTour.m_PlayerInDraw[j + GroupStart];
						CWorldTour.m_InP[1, 0] = FirstSlot + 3 - j;
						CWorldTour.m_InP[1, 1] = CWorldTour.m_PlayerInDraw[1 - j + GroupStart];
						for (int i = 0; i < 2; i++)
						{
							sTournamentWeek.PutPlayer((short)CWorldTour.m_InP[i, 0], (short)CWorldTour.m_InP[i, 1]);
							// Round is raised around the menu so the match-result screen shows the
							// round the player advanced to, and is then restored.
							sTournamentWeek.Round += 1;
							if (this.IsHuman(CWorldTour.m_InP[i, 1]))
							{
								this.WaitForMenu(CWorldTour.EMenu.e_Menu_MatchResult, TrnOfWeek, c, CWorldTour.m_InP[i, 1], 0f, 0f, false);
							}
							else if (c == 1 && this.IsHuman((int)this.GetPlayerTour((short)CWorldTour.m_InP[i, 1]).Partner[0]))
							{
								this.WaitForMenu(CWorldTour.EMenu.e_Menu_MatchResult, TrnOfWeek, c, (int)this.GetPlayerTour((short)CWorldTour.m_InP[i, 1]).Partner[0], 0f, 0f, false);
							}
							sTournamentWeek.Round -= 1;
						}
						for (int i = GroupStart + 2; i < GroupEnd; i++)
						{
							// Every player below the top two is marked with lost round 10, which
							// ArchiveCareer treats as a group-stage exit with no round points.
							this.SetLostRound((short)CWorldTour.m_PlayerInDraw[i], c, 10, false, false, false);
							if (this.IsHuman(CWorldTour.m_PlayerInDraw[i]))
							{
								SPlayerTour playerTour = this.GetPlayerTour((short)CWorldTour.m_PlayerInDraw[i]);
								int SurfaceType = (int)tourBnk.GetSurfaceType();
								this.EndStreak(playerTour, EStreak.e_Streak_TitleMastersSeries, sCategory.Tour, c);
								this.EndStreak(playerTour, EStreak.e_Streak_Title, sCategory.Tour, c);
								this.EndStreak(playerTour, (EStreak)(12 + SurfaceType), sCategory.Tour, c);
								this.EndStreak(playerTour, EStreak.e_Streak_Final, sCategory.Tour, c);
							}
						}
					}
					return true;
				}
			}
			else
			{
				CAssert.Check(sTournamentWeek.Round <= 2, string.Empty);
			}
		}
		return false;
	}

	/// <summary>
	/// Archives a player's week into Career[i][0] for each competition i that CompetNum selects (2
	/// selects both). It returns true when the player is done in both competitions, or when they
	/// won a non-Davis qualifying event and move on to its main draw.
	/// </summary>
	internal bool ArchiveCareer(int PlayerNum, bool ForceFinished = false, int CompetNum = 2)
	{
		SPlayerTour playerTour = this.GetPlayerTour(PlayerNum);
		CPlayerBnk playerBnk = this.GetPlayerBnk(PlayerNum);
		bool result = false;
		CArray.Clear<bool>(CWorldTour.m_CareerArchived);
		CArray.Clear<bool>(CWorldTour.m_StillPlaying);
		CArray.Fill<int>(CWorldTour.m_TrnB, -1, -1);
		for (int i = 0; i < 2; i++)
		{
			CWorldTour.SCompetition sCompetition = playerTour.Compet[i];
			// Max avoids a -1 index; the slot read is only used when TrnInWeek is not -1.
			CWorldTour.STournamentWeek sTournamentWeek = this.m_TournamentOfWeek[Mathf.Max(0, (int)sCompetition.TrnInWeek)][i];
			// A competition other than CompetNum is not archived; it is only checked to see
			// whether the player is still in it.
			if (CompetNum == (i ^ 1))
			{
				if (sCompetition.TrnInWeek != -1 && sTournamentWeek.Round == 0)
				{
					CWorldTour.STournamentBnk tourBnk = this.GetTourBnk((int)sTournamentWeek.BnkNum);
					CWorldTour.SCategory sCategory = this.m_Category[(int)tourBnk.Category];
					if (sTournamentWeek.Qualif && sCompetition.LostRound == 0 && sCategory.TypeNum != CWorldTour.ECatType.e_Davis)
					{
						CWorldTour.m_StillPlaying[i] = true;
					}
				}
				else if (sCompetition.TrnInWeek != -1 || sCompetition.Playing)
				{
					CAssert.Check(sCompetition.TrnInWeek == -1 || sTournamentWeek.Round != 0, string.Empty);
					CWorldTour.m_StillPlaying[i] = true;
				}
			}
			else
			{
				CWorldTour.m_CareerArchived[i] = sCompetition.CareerArchived;
				if (ForceFinished && sCompetition.TrnInWeek == -1)
				{
					continue;
				}
				else
				{
					// On the first archive of the week, the 52-entry history moves one place back
					// and the oldest entry becomes the new slot 0. A later archive in the same
					// week merges into slot 0 below.
					if (!sCompetition.CareerArchived)
					{
						SCareer sCareer = playerBnk.Career[i][51];
						for (int j = 51; j > 0; j--)
						{
							playerBnk.Career[i][j] = playerBnk.Career[i][j - 1];
						}
						playerBnk.Career[i][0] = sCareer;
					}
					CWorldTour.m_TmpCareer.Clear();
					CWorldTour.m_TmpCareer.LostRound = sCompetition.LostRound;
					CWorldTour.m_TmpCareer.Partner = playerTour.Partner[0];
					if (sCompetition.Is(CWorldTour.SCompetition.EFlag.e_Bronze))
					{
						CWorldTour.m_TmpCareer.Set(SCareer.EFlag.e_Bronze);
					}
					// With no slot, or a round still running and no force, an empty entry is
					// recorded with no tournament and no prize.
					if (sCompetition.TrnInWeek == -1 || (sTournamentWeek.Round != 0 && !ForceFinished))
					{
						if (sCompetition.TrnInWeek != -1 || sCompetition.Playing)
						{
							CAssert.Check(sCompetition.TrnInWeek == -1 || sTournamentWeek.Round != 0, string.Empty);
							CWorldTour.m_StillPlaying[i] = true;
						}
						CWorldTour.m_TmpCareer.TournamentBnk = -1;
						CWorldTour.m_TmpCareer.Gain = 0;
					}
					else
					{
						CWorldTour.STournamentBnk tourBnk2 = this.GetTourBnk((int)sTournamentWeek.BnkNum);
						CWorldTour.SCategory sCategory2 = this.m_Category[(int)tourBnk2.Category];
						// In competition 1, a real win recorded without a lost round takes the
						// partner's lost round.
						if (sCompetition.LostRound == -1 && sCompetition.RealWin && i == 1 && playerTour.Partner[0] != -1)
						{
							Debug.LogWarning("Doubles Player won a match but didn't get a lost round!");
							sCompetition.LostRound = (CWorldTour.m_TmpCareer.LostRound = this.GetPlayerTour(playerTour.Partner[0]).Compet[i].LostRound);
						}
						if (sCompetition.LostRound == -1)
						{
							sCompetition.RealWin = false;
						}
						if (sTournamentWeek.Qualif)
						{
							CWorldTour.m_TmpCareer.Set(SCareer.EFlag.e_Qualif);
							if (sCompetition.LostRound == 0 && sCategory2.TypeNum != CWorldTour.ECatType.e_Davis)
							{
								CWorldTour.m_StillPlaying[i] = true;
								result = true;
							}
						}
						CWorldTour.m_TmpCareer.TournamentBnk = sTournamentWeek.BnkNum;
						CWorldTour.m_TrnB[i] = (int)sTournamentWeek.BnkNum;
						CAssert.Check(sTournamentWeek.BnkNum != -1, string.Empty);
						// A finish that is not a real win, a title (0) or a group exit (10) is
						// recorded as NbRound, which takes its points from column 7 below.
						if (!sCompetition.RealWin && sCompetition.LostRound != 0 && sCompetition.LostRound != 10)
						{
							sCompetition.LostRound = (sbyte)sTournamentWeek.NbRound;
						}
						if (sCompetition.LostRound != 10)
						{
							for (int j = 0; j < 2; j++)
							{
								for (int k = 0; k < 2; k++)
								{
									if (sCompetition.LostRound == (sbyte)sTournamentWeek.NbRound)
									{
										CWorldTour.m_TmpCareer.Points[j][k] = (short)sCategory2.Point[j][k][sTournamentWeek.Qualif ? 1 : 0][7];
									}
									else
									{
										CWorldTour.m_TmpCareer.Points[j][k] = (short)sCategory2.Point[j][k][sTournamentWeek.Qualif ? 1 : 0][(int)sCompetition.LostRound];
									}
									CWorldTour.m_TmpCareer.QualifPoints[j][k] = 0;
									// When the player entered through qualifying, pending
									// qualifying points are added to the main-draw points.
									// Otherwise, the qualifying points of the career entry
									// NbWeek[0] slots back are copied, if that entry was a
									// qualifying one.
									if (sCompetition.Qualified)
									{
										if (sCompetition.PendingQualifPoints[j][k] != -1)
										{
											CAssert.Check(!sTournamentWeek.Qualif, string.Empty);
											CWorldTour.m_TmpCareer.Points[j][k] += (short)sCompetition.PendingQualifPoints[j][k];
										}
										else if (!CWorldTour.m_CareerArchived[i] && playerBnk.Career[i][(int)tourBnk2.NbWeek[0]].Is(SCareer.EFlag.e_Qualif))
										{
											CWorldTour.m_TmpCareer.QualifPoints[j][k] = (sbyte)playerBnk.Career[i][(int)tourBnk2.NbWeek[0]].Points[j][k];
										}
									}
									sCompetition.PendingQualifPoints[j][k] = -1;
								}
							}
							if (sCompetition.LostRound == 0 && !sTournamentWeek.Qualif)
							{
								// A main-draw title adds title base points × TitleReputationCoeff
								// × m_Reputation[8]. It also completes a human's coach goal of
								// type 1 when the competition, rank and tour conditions match.
								sCompetition.Reputation += (float)sCategory2.Point[0][0][0][0] * sCategory2.TitleReputationCoeff * this.m_Reputation[8];
								if (playerTour.Human)
								{
									CCoach.SHumanExtra humanExtra = this.GetHumanExtra(playerTour);
									if (humanExtra.ContractWeek != 0 && playerTour.CoachGoal == 1 && humanExtra.GoalCompet == (sbyte)i && (int)(sbyte)sCategory2.TypeRank <= (int)humanExtra.GoalRank && ((sbyte)sCategory2.Tour == 0 || humanExtra.GoalTour == ETour.e_Tour_Junior))
									{
										humanExtra.GoalDone = true;
									}
								}
							}
						}
						if (sTournamentWeek.Qualif)
						{
							CAssert.Check(CWorldTour.m_TmpCareer.LostRound >= 0 && (int)CWorldTour.m_TmpCareer.LostRound < tourBnk2.GainQualif.Length, "Wrong lost round (Q)");
							CWorldTour.m_TmpCareer.Gain = ((CWorldTour.m_TmpCareer.LostRound >= 0) ? ((int)tourBnk2.GainQualif[(int)CWorldTour.m_TmpCareer.LostRound]) : 0);
						}
						else if (sCategory2.TypeNum == CWorldTour.ECatType.e_Masters)
						{
							// Masters prize: the gain for the exit round if it came before the
							// group stage's rounds, plus Gain[NbRound] for each group win, plus a
							// fixed Gain[NbRound+1]. Example: NbRound 3 and 2 group wins add
							// Gain[3] × 2 + Gain[4].
							if ((int)sCompetition.Seed >= 0)
							{
								CWorldTour.SMasterResult sMasterResult = tourBnk2.MasterResult[i][(int)sCompetition.Seed];
								if (sCompetition.LostRound < (sbyte)tourBnk2.NbRound[i])
								{
									CWorldTour.m_TmpCareer.Gain = tourBnk2.Gain[(int)sCompetition.LostRound];
								}
								CWorldTour.m_TmpCareer.Gain += tourBnk2.Gain[(int)tourBnk2.NbRound[i]] * sMasterResult.MatchWon + tourBnk2.Gain[(int)(tourBnk2.NbRound[i] + 1)];
								for (int k = 0; k < 2; k++)
								{
									for (int l = 0; l < 2; l++)
									{
										CWorldTour.m_TmpCareer.Points[k][l] += (short)(sCategory2.Point[k][l][0][3] * sMasterResult.MatchWon);
										CWorldTour.m_TmpCareer.Points[k][l] += (short)(sCategory2.Point[k][l][0][7] * sMasterResult.MatchLost);
									}
								}
							}
						}
						else
						{
							CAssert.Check((CWorldTour.m_TmpCareer.LostRound >= 0), "No lost round");
							CWorldTour.m_TmpCareer.Gain = ((CWorldTour.m_TmpCareer.LostRound >= 0) ? ((int)tourBnk2.Gain[(int)CWorldTour.m_TmpCareer.LostRound]) : 0);
						}
						// Two GainType values scale the prize by 1.2 and 1.5. Competition 1 keeps
						// a fifth and juniors get nothing; for example, 1000 with the 1.5 factor
						// in competition 1 becomes 300.
						if (tourBnk2.GainType == 8364)
						{
							CWorldTour.m_TmpCareer.Gain = (int)((float)CWorldTour.m_TmpCareer.Gain * 1.2f);
						}
						else if (tourBnk2.GainType == 163)
						{
							CWorldTour.m_TmpCareer.Gain = (int)((float)CWorldTour.m_TmpCareer.Gain * 1.5f);
						}
						if (i == 1)
						{
							CWorldTour.m_TmpCareer.Gain = (int)((float)CWorldTour.m_TmpCareer.Gain * 0.2f);
						}
						if (playerBnk.IsJunior())
						{
							CWorldTour.m_TmpCareer.Gain = 0;
						}
						for (int j = 0; j < 2; j++)
						{
							sCompetition.Review[(int)((sbyte)sCategory2.Tour)][j].Gain += CWorldTour.m_TmpCareer.Gain;
							if (sCompetition.LostRound == 0 && !sTournamentWeek.Qualif)
							{
								sCompetition.Review[(int)((sbyte)sCategory2.Tour)][j].NbTitle[(int)((sbyte)sCategory2.TypeRank)] += 1;
							}
						}
						if (!playerBnk.IsJunior())
						{
							this.PlayerEarntMoney(playerTour, CWorldTour.m_TmpCareer.Gain, (int)tourBnk2.Category, sTournamentWeek.Qualif);
						}
						// After qualifying into a main draw (result true), EnteredTournament is
						// cleared so DoRound shows the draw board again for the main draw.
						bool enteredTournament = playerTour.Compet[0].EnteredTournament;
						sCompetition.PlayFlag = (CWorldTour.SCompetition.EFlag)0;
						sCompetition.TrnInWeek = -1;
						sCompetition.LostRound = -1;
						playerTour.Compet[0].EnteredTournament = (result ? false : enteredTournament);
					}
					if (!ForceFinished && i == 1 && !CWorldTour.m_StillPlaying[i] && !CWorldTour.m_StillPlaying[i ^ 1])
					{
						playerTour.Compet[0].EnteredTournament = false;
					}
					// Finds the first unstarted, non-qualifying slot whose category forces entry
					// for this player: one ranked inside the direct draw, or the Masters just
					// archived. The forced flag is set, and if nothing else was recorded, that
					// tournament is stored with lost round 11.
					for (int j = 0; j < 45; j++)
					{
						CWorldTour.STournamentWeek sTournamentWeek2 = this.m_TournamentOfWeek[j][i];
						if (sTournamentWeek2.BnkNum != -1 && (sTournamentWeek2.Round == 0 || ForceFinished) && !sTournamentWeek2.Qualif)
						{
							CWorldTour.STournamentBnk tourBnk3 = this.GetTourBnk((int)sTournamentWeek2.BnkNum);
							CWorldTour.SCategory sCategory3 = this.m_Category[(int)tourBnk3.Category];
							if (sCategory3.TypeNum != CWorldTour.ECatType.e_Masters || CWorldTour.m_TmpCareer.TournamentBnk == sTournamentWeek2.BnkNum)
							{
								int RankPos = (int)playerBnk.Career[i][1 + (int)tourBnk3.NbWeek[0]].Pos[(int)((sbyte)sCategory3.Tour)][0];
								if (sCategory3.ForcedRank && ((RankPos < (int)tourBnk3.DirectDraw[i] && RankPos != -1) || sCategory3.TypeNum == CWorldTour.ECatType.e_Masters))
								{
									CWorldTour.m_TmpCareer.Set(sCategory3.GetForcedFlag());
									if (CWorldTour.m_TmpCareer.TournamentBnk == -1)
									{
										CWorldTour.m_TmpCareer.TournamentBnk = sTournamentWeek2.BnkNum;
										CWorldTour.m_TmpCareer.LostRound = 11;
									}
									break;
								}
							}
						}
					}
					sCompetition.CareerArchived = true;
					// Slot 0 is overwritten when this is the first archive of the week or it holds
					// no tournament. Otherwise only qualifying points are merged: they are held as
					// pending while the player is still playing, or added to slot 0 once finished.
					if (!CWorldTour.m_CareerArchived[i] || playerBnk.Career[i][0].TournamentBnk == -1)
					{
						playerBnk.Career[i][0].CopyFrom(CWorldTour.m_TmpCareer);
						continue;
					}
					if (CWorldTour.m_TmpCareer.Is(SCareer.EFlag.e_Qualif))
					{
						for (int j = 0; j < 2; j++)
						{
							for (int k = 0; k < 2; k++)
							{
								if (CWorldTour.m_StillPlaying[i])
								{
									sCompetition.PendingQualifPoints[j][k] = (sbyte)CWorldTour.m_TmpCareer.Points[j][k];
								}
								else
								{
									playerBnk.Career[i][0].Points[j][k] += CWorldTour.m_TmpCareer.Points[j][k];
								}
							}
						}
					}
				}
			}
		}
		// Once the player is out of both competitions, the current tournament is cleared if it is
		// one just archived; CPU players always have it cleared.
		if (!CWorldTour.m_StillPlaying[0] && !CWorldTour.m_StillPlaying[1])
		{
			if ((int)playerTour.TournamentBnk == CWorldTour.m_TrnB[0] || (int)playerTour.TournamentBnk == CWorldTour.m_TrnB[1])
			{
				CAssert.Check(CWorldTour.m_TrnB[0] == -1 || CWorldTour.m_TrnB[0] == (int)playerTour.TournamentBnk || CWorldTour.m_CareerArchived[1], string.Empty);
				CAssert.Check(CWorldTour.m_TrnB[1] == -1 || CWorldTour.m_TrnB[1] == (int)playerTour.TournamentBnk || CWorldTour.m_CareerArchived[0], string.Empty);
				playerTour.TournamentBnk = -1;
			}
			else if (!playerTour.Human)
			{
				playerTour.TournamentBnk = -1;
			}
			return true;
		}
		return result;
	}

	/// <summary>
	/// Returns the prize for reaching a given round using the same scaling as ArchiveCareer. It
	/// leaves out the Masters per-win bonus and the junior zeroing, and a Masters round at or past
	/// NbRound pays Gain[NbRound].
	/// </summary>
	internal int GetPrizeForRound(CWorldTour.STournamentBnk BnkTrn, bool Qualif, int c, int Round)
	{
		CWorldTour.SCategory sCategory = this.m_Category[(int)BnkTrn.Category];
		int Prize;
		if (Qualif)
		{
			CAssert.Check(Round >= 0 && Round < BnkTrn.GainQualif.Length, "Wrong lost round (Q)");
			Prize = ((Round >= 0) ? ((int)BnkTrn.GainQualif[Round]) : 0);
		}
		else if (sCategory.TypeNum == CWorldTour.ECatType.e_Masters)
		{
			if (Round < (int)BnkTrn.NbRound[c])
			{
				Prize = (int)BnkTrn.Gain[Round];
			}
			else
			{
				Prize = (int)BnkTrn.Gain[(int)BnkTrn.NbRound[c]];
			}
		}
		else
		{
			CAssert.Check(Round >= 0, "No lost round");
			Prize = ((Round >= 0) ? ((int)BnkTrn.Gain[Round]) : 0);
		}
		if (BnkTrn.GainType == 8364)
		{
			Prize = (int)((float)Prize * 1.2f);
		}
		else if (BnkTrn.GainType == 163)
		{
			Prize = (int)((float)Prize * 1.5f);
		}
		if (c == 1)
		{
			Prize = (int)((float)Prize * 0.2f);
		}
		return Prize;
	}
}
