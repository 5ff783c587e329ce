// State of CCourt's point loop, in the order a point runs (callers compare with < and >=).
internal enum EGameState
{
    /// <summary>
    /// The six distinct values run 0 to 5, and the aliases below add none. A switch may name only
    /// one of each equal pair.
    /// </summary>
    e_GS_Service,
    e_GS_Rally,
    e_GS_WaitRestart,
    e_GS_WaitaBit,
    e_GS_MatchEnd,
    e_GS_MatchEnded,
    e_GS_Pause = e_GS_WaitaBit,	// CCourt.ComputeZoomedScrolling zooms while m_GameState < e_GS_Pause
    e_GS_Serving = e_GS_Service,
    e_GS_Play = e_GS_Service,
    e_GS_Game = e_GS_Service,
    e_GS_Normal = e_GS_Service,
    e_GS_ServicePhase = e_GS_Service,
    e_GS_ServiceFault = e_GS_Service,
    e_GS_ServiceMiss = e_GS_Service,
    e_GS_EndPoint = e_GS_WaitRestart	// "from E_GS_Serving to E_GS_EndPoint"
}
