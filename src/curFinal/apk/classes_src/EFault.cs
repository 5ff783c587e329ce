// From e_InWallBeforeRebound on, the rally is over (CCourt.Rally tests m_Fault >= e_InWallBeforeRebound): a wall, or a
// rebound out; a guessed out ball can still be played, no ball can once m_Fault >= 2 (CPlayer.Racket).
internal enum EFault
{
    e_None,
    e_GuessedOut,
    e_InWallBeforeRebound,
    e_InWallAfterRebound,
    e_Out
}
