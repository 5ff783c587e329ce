// The ball hitting a wall comes last: CCourt tests m_Fault >= e_InWallBeforeRebound.
internal enum EFault
{
    e_None,
    e_Out,
    e_GuessedOut,
    e_InWallBeforeRebound,
    e_InWallAfterRebound
}
