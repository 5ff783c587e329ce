/// <summary>
/// Service phases valued 0 to 7 in order, from e_SP_WaitDoubleSwapReturnSide to e_SP_Finished.
/// Every later name is an alias of one of those eight values, so names such as e_SP_Hit and
/// e_SP_Fault compare equal to their targets. A switch can list only one name per value, because a
/// second would be a duplicate case label.
/// </summary>
internal enum EServicePhase
{
    e_SP_WaitDoubleSwapReturnSide,
    e_SP_Position,
    e_SP_Started,
    e_SP_BallThrown,
    e_SP_Hit,
    e_SP_Rebounded,
    e_SP_WaitRestart,
    e_SP_Finished,

    // Names other pieces give to the same phases
    e_SP_None = e_SP_WaitDoubleSwapReturnSide,
    e_SP_Idle = e_SP_WaitDoubleSwapReturnSide,
    e_SP_Waiting = e_SP_Position,
    e_SP_InProgress = e_SP_Started,
    e_SP_BallLaunched = e_SP_BallThrown,
    e_Thrown = e_SP_BallThrown,
    e_SP_End1 = e_SP_BallThrown,
    e_SP_PassTossed = e_SP_Hit,
    e_SP_Striked = e_SP_Hit,
    e_SP_BallReceiving = e_SP_Hit,
    e_SP_MovingSideLines = e_SP_Hit,
    e_SP_BallGoDown = e_SP_Rebounded,
    e_SP_RallyStarted = e_SP_Rebounded,
    e_SP_Release = e_SP_Rebounded,
    e_SP_Return = e_SP_Rebounded,
    e_SP_Fault = e_SP_Rebounded,
    e_1stReady = e_SP_WaitRestart
}
