// Exit code of the game (CGameSys.Exit).
internal enum EStatus
{
    e_Status_Quit,
    e_Exit_InternalError,
    e_ST_WrongPlayerFile
}
