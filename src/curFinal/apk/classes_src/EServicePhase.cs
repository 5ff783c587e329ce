internal enum EServicePhase
{
    e_SP_WaitDoubleSwapReturnSide,
    e_SP_Position,
    e_SP_Started,
    e_SP_BallThrown,
    e_SP_Hit,
    e_SP_Rebounded,
    e_SP_WaitRestart,
    e_SP_Finished
}
