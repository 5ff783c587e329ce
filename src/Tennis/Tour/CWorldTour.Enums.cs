internal partial class CWorldTour
{
	internal enum ECoachLocation
	{
		e_CL_AlreadyInCenter,
		e_CL_BusyWithAnotherPlayer,
		e_CL_HaveToGo,
		e_CL_AlreadyGoingToThisTournament,
		e_CL_FreeToGo
	}

	internal enum ECompatibleSchedule
	{
		e_No,
		e_Free,
		e_SuperFree
	}

	internal enum EDavisCupDraw
	{
		e_Final,
		e_Qualif,
		e_PlayOff,
		e_None
	}

	/// <summary>
	/// e_None aliases e_NotDone (0), so a default-initialised value reads as not done, with failure
	/// below it at -1.
	/// </summary>
	internal enum EDoubleCheck
	{
		e_Failed = -1,
		e_NotDone,
		e_Passed,
		e_None = e_NotDone
	}

	internal enum EDraw
	{
		e_Main,
		e_Qualif,
		e_Nb
	}

	internal enum EDrawAfterMatch
	{
		e_DAM_Never,
		e_DAM_OnlyAfterWin,
		e_DAM_OnlyAfterLoss,
		e_DAM_Always
	}

	/// <summary>
	/// e_Nb (3) counts the kinds, and e_Orga is a second name for e_Bank.
	/// </summary>
	internal enum EDrawOf
	{
		e_Week,
		e_Bank,
		e_Davis,
		e_Nb,
		e_Orga = e_Bank
	}

	internal enum EEnter
	{
		e_Enter_No,
		e_Enter_OtherSingle,
		e_Enter_OtherDouble,
		e_Enter_OtherAll,
		e_Enter_Yes,
		e_Enter_Cancelled
	}

	internal enum EEnterDraw
	{
		e_None,
		e_MissedQualif,
		e_FailedQualif,
		e_EnterQualif,
		e_EnterFinal,
		e_ForcedFinal,
		e_EnterFinalWithWC,
		e_NoPartner,
		e_QualiesFull,
		e_PartnerBusy
	}

	internal enum EFindCountry
	{
		e_FC_Name,
		e_FC_Code2L,
		e_FC_Code3L,
		e_Nb
	}

	/// <summary>
	/// e_Count and e_Nb both equal 3.
	/// </summary>
	internal enum EForcePlayerIn
	{
		e_NextWeekMain,
		e_CurrentWeekQualif,
		e_CurrentWeekMain,
		e_Nb,
		e_Count = e_Nb
	}

	/// <summary>
	/// e_Career and e_GP are aliases of e_Normal and e_Season, not extra modes; e_Nb is 2.
	/// </summary>
	internal enum EGameMode
	{
		e_Normal,
		e_Season,
		e_Nb,
		e_Career = e_Normal,
		e_GP = e_Season
	}

	/// <summary>
	/// e_GPRI_ShowRetiredPlayer sits at -1, below the 0 default that e_GPRI_ShowDefault names.
	/// </summary>
	internal enum EGetPlayerRankingInfo
	{
		e_GPRI_ShowRetiredPlayer = -1,
		e_GPRI_ShowRanking,
		e_GPRI_DoublePartner,
		e_GPRI_TrainPartner,
		e_GPRI_RecruitPlayer,
		e_GPRI_NewGamePickPlayer,
		e_GPRI_CurrentPartner,
		e_GPRI_ShowDefault = e_GPRI_ShowRanking
	}

	internal enum EH2HMode
	{
		e_Normal,
		e_ForHumanMatch,
		e_Cache,
		e_ForCpuMatch
	}

	/// <summary>
	/// e_HM_Opponent shares value 1 with e_Normal.
	/// </summary>
	internal enum EHumanMatch
	{
		e_None,
		e_Normal,
		e_CPU,
		e_HM_Opponent = e_Normal
	}

	internal enum EInMatch
	{
		e_IM_No,
		e_IM_Yes,
		e_IM_Preview
	}

	/// <summary>
	/// The e_LT_ names alias the four location values one to one.
	/// </summary>
	private enum ELocationType
	{
		e_CoachCenter,
		e_CoachCenterNoPlannedTournament,
		e_Tournament,
		e_DavisCup,
		e_LT_CoachCenter = e_CoachCenter,
		e_LT_Track = e_CoachCenterNoPlannedTournament,
		e_LT_Tournament = e_Tournament,
		e_LT_DavisCup = e_DavisCup
	}

	internal enum EMatchEvent
	{
		e_ME_Ace,
		e_ME_AceOn2nd,
		e_ME_DoubleFault,
		e_ME_WinnerOnRally,
		e_ME_WinnerOnNet,
		e_ME_FaultOnRally,
		e_ME_FaultOnNet,
		e_ME_Lob,
		e_ME_Passing,
		e_ME_LobFault,
		e_ME_PassingFault,
		e_ME_LobFromNet,
		e_ME_PassingFromNet,
		e_ME_LobFaultFromNet,
		e_ME_PassingFaultFromNet
	}

	/// <summary>
	/// es_NbGameWithoutMental equals e_MF_NbForce (4), so the two can't both be case labels in one
	/// switch.
	/// </summary>
	internal enum EMatchForce
	{
		e_MF_Rally,
		e_MF_Service,
		e_MF_Return,
		e_MF_ServerChance,
		e_MF_NbForce,
		es_NbGameWithoutMental = 4
	}

	/// <summary>
	/// e_MP_NoneOrRealTime aliases e_MP_OffThen3dMatch (2).
	/// </summary>
	internal enum EMatchPreview
	{
		e_MP_On,
		e_MP_OffThenScoreMatch,
		e_MP_OffThen3dMatch,
		e_MP_NoneOrRealTime = e_MP_OffThen3dMatch
	}

	/// <summary>
	/// e_MR_NbRate (23) counts the rates before it.
	/// </summary>
	internal enum EMatchRate
	{
		e_MR_WinOn1stServe,
		e_MR_LossOn1stServe,
		e_MR_AceOn1stServe,
		e_MR_AceOn2ndServe,
		e_MR_DoubleFault,
		e_MR_WinOnRallyOn1stServe,
		e_MR_WinOnRallyOn2ndServe,
		e_MR_LossOnRallyOn1stServe,
		e_MR_LossOnRallyOn2ndServe,
		e_MR_WinnerOnRally,
		e_MR_WinnerOnNet,
		e_MR_FaultOnRally,
		e_MR_FaultOnNet,
		e_MR_RallyWinnerAgainstNet,
		e_MR_RallyFaultAgainstNet,
		e_MR_NetWinnerAgainstNet,
		e_MR_NetFaultAgainstNet,
		e_MR_RallyWonAgainstNetFault,
		e_MR_NetWonAgainstNetFault,
		e_MR_RallyLossAgainstNet,
		e_MR_NetLossAgainstNet,
		e_MR_LobRate,
		e_MR_RetLobRate,
		e_MR_NbRate
	}

	/// <summary>
	/// e_Menu_ChampionShip and e_Menu_Season reuse the values of e_Menu_EndOfGame and
	/// e_Menu_EndOfSeason.
	/// </summary>
	internal enum EMenu
	{
		e_Menu_MatchResult,
		e_Menu_Victory,
		e_Menu_ChooseTournament,
		e_Menu_ChooseQualif,
		e_Menu_GotWildcard,
		e_Menu_EnterMaster,
		e_Menu_CantEnterMaster,
		e_Menu_ConfirmEnterQualif,
		e_Menu_CantEnterEvent,
		e_Menu_WeekResult,
		e_Menu_NeededForDavis,
		e_Menu_DavisPlayoffWon,
		e_Menu_DavisPlayoffLost,
		e_Menu_ShowMatch,
		e_Menu_Training,
		e_Menu_CantEnterQualif,
		e_Menu_NoQualif,
		e_Menu_TooBusyToEnterQualif,
		e_Menu_TravelPlan,
		e_Menu_TravelNow,
		e_Menu_Injured,
		e_Menu_InjuredCPU,
		e_Menu_CantPlayCozInjury,
		e_Menu_SponsorEnded,
		e_Menu_ObjectiveDone,
		e_Menu_BoardDraw,
		e_Menu_TrainerQuit,
		e_Menu_ForcedTournament,
		e_Menu_Performance,
		e_Menu_PartnerGoToDavis,
		e_Menu_NbYearLeft,
		e_Menu_PartnerRetired,
		e_Menu_ContractEnded,
		e_Menu_ContractWarning,
		e_Menu_EndOfGame,
		e_Menu_EndOfSeason,
		e_Menu_ChooseForce,
		e_Menu_TrialEnd,
		e_Menu_WeeklyNews,
		e_Menu_SelectTournament,
		e_Menu_SelectEowQualif,
		e_Menu_ProposeWildcard,
		e_Menu_GenericMessage,
		e_Menu_NewTrainer,
		e_Menu_ChampionShip = e_Menu_EndOfGame,
		e_Menu_Season = e_Menu_EndOfSeason
	}

	/// <summary>
	/// e_MC_StillInjured shares value 1 with e_MC_BearableInjuryDuringMatch.
	/// </summary>
	internal enum EMenuContext
	{
		e_MC_InjuryDuringMatch,
		e_MC_BearableInjuryDuringMatch,
		e_MC_BearableInjuryDuringJuniorTraining,
		e_MC_BearableInjuryBeforeTournament,
		e_MC_StillInjured = 1
	}

	internal enum EMenuGenericMessage
	{
		e_GMM_Funding,
		e_GMM_TurnedPro
	}

	/// <summary>
	/// e_Undecided and e_NotModded are second names for e_NeedToCheck and e_UnModded.
	/// </summary>
	internal enum EModdingStatus
	{
		e_NeedToCheck,
		e_Modded,
		e_UnModded,
		e_Undecided = e_NeedToCheck,
		e_NotModded = e_UnModded
	}

	/// <summary>
	/// e_Nb and e_SizeOf both equal 2, the number of name parts.
	/// </summary>
	internal enum EName
	{
		e_First,
		e_Last,
		e_Nb,
		e_N_First = e_First,
		e_N_Last = e_Last,
		e_SizeOf = e_Nb
	}

	/// <summary>
	/// e_NG_Auto is -1, so the default 0 is e_NG_Manual.
	/// </summary>
	internal enum ENgMode
	{
		e_NG_Auto = -1,
		e_NG_Manual,
		e_NG_Loading
	}

	internal enum EPlayResult
	{
		e_None,
		e_Now,
		e_Will,
		e_Continue,
		e_LostAll
	}

	internal enum EPlayerSort
	{
		e_PlrS_None,
		e_PlrS_Rank,
		e_PlrS_Country,
		e_PlrS_Name,
		e_PlrS_WinPercent,
		e_PlrS_BestRank,
		e_PlrS_1stYear,
		e_PlrS_1stYearThenNbYear,
		e_PlrS_LowerDoubleSpecialist
	}

	internal enum ERankingSort
	{
		e_RS_Rank,
		e_RS_Name,
		e_RS_Country,
		e_RS_HeadToHead,
		e_RS_HeadToHeadLoss,
		e_RS_Age,
		e_RS_Move,
		e_RS_Tournament,
		e_RS_Max
	}

	internal enum EReput
	{
		e_WeekMul,
		e_RankMul,
		e_RankAdd,
		e_DeltaMul,
		e_DoubleScale,
		e_MoneyScale,
		e_JuniorMoneyScale,
		e_TaxesDiv,
		e_TitlePointMul,
		e_Coach_WeekMul,
		e_Coach_WeeklyDeltaCoeff,
		e_Coach_TotalCoeff,
		e_Coach_GlobalDeltaCoeff,
		e_Nb
	}

	internal enum EReview
	{
		e_Year,
		e_Career,
		e_Nb
	}

	/// <summary>
	/// Values start at 9, so e_R1 is 9 and e_Bronze is 23; e_Pad0 to e_Pad3 take 19 to 22.
	/// </summary>
	internal enum ERound
	{
		e_R1 = 9,
		e_Group,
		e_Missed,
		e_Qualified,
		e_Playoff,
		e_3rdPlace,
		e_Qualif1,
		e_Qualif2,
		e_Qualif3,
		e_Qualif4,
		e_Pad0,
		e_Pad1,
		e_Pad2,
		e_Pad3,
		e_Bronze
	}

	internal enum ESapMode
	{
		e_SAP_NewYear,
		e_SAP_Loading,
		e_SAP_PickPlayer,
		e_SAP_NewGame
	}

	/// <summary>
	/// e_InProgress is -1, so the default 0 is e_No.
	/// </summary>
	internal enum ESaveMatch
	{
		e_InProgress = -1,
		e_No,
		e_Paused
	}

	internal enum ESavePlayerIniMode
	{
		e_Off,
		e_On
	}

	internal enum ESseMode
	{
		e_SSE_All,
		e_SSE_HeaderOnly,
		e_SSE_DataOnly
	}

	internal enum ETeamSelectMode
	{
		e_Mode_Wage,
		e_Mode_Travel
	}

	/// <summary>
	/// es_NbBest (4) and es_TourRaceRankLimit (100) are constants stored in the enum, not further
	/// levels.
	/// </summary>
	internal enum ETourLevel
	{
		e_Tour_Major,
		e_Tour_Minor,
		es_NbBest = 4,
		es_TourRaceRankLimit = 100
	}

	internal enum ETournamentSort
	{
		e_TrnS_None,
		e_TrnS_Week,
		e_TrnS_Country,
		e_TrnS_WeekAndTour
	}

	/// <summary>
	/// The e_TB_ names restart at 0, so e_TB_Rally equals e_TP_Jogging and e_TB_Service equals
	/// e_TP_Building; the meaning of a value depends on which group the caller uses.
	/// </summary>
	internal enum ETraining
	{
		e_TP_Jogging,
		e_TP_Building,
		e_TP_Bicycle,
		e_TP_Swimming,
		e_TP_Sprint,
		e_TP_Yoga,
		e_TP_Rest,
		e_TB_Rally = 0,
		e_TB_Service,
		e_TB_SpecialShots,
		e_TB_Volley
	}

	internal enum ETrainingMode
	{
		e_Bundle,
		e_Special,
		e_Normal
	}

	internal enum ETrainingSchedule
	{
		e_Off,
		e_Recording,
		e_Playing
	}

	/// <summary>
	/// Stored in a signed byte: e_None and e_Live are -1, e_Slam is 0, and e_Max and e_Count are
	/// 10.
	/// </summary>
	internal enum ETypeRank : sbyte
	{
		e_None = -1,
		e_Slam,
		e_Master,
		e_MasterSeries,
		e_Davis,
		e_Olympics,
		e_IntSeriesGold,
		e_IntSeries,
		e_Challenger,
		e_Future,
		e_Satellite,
		e_Max,
		e_Count = e_Max,
		e_Live = e_None
	}

	/// <summary>
	/// e_SetTo0 is -1, below the default e_No.
	/// </summary>
	internal enum EUpdateDeltaPos
	{
		e_SetTo0 = -1,
		e_No,
		e_Yes
	}

	/// <summary>
	/// e_Toggle is -1, below the default e_None.
	/// </summary>
	internal enum EViewCpuMatch
	{
		e_Toggle = -1,
		e_None,
		e_All
	}

	internal enum EWildcard
	{
		e_WC_GoodResult,
		e_WC_Country
	}

	internal struct SName
	{
		internal string Name;

		internal short Incidence;

		internal short Left;
	}
}
