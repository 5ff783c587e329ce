/// <summary>
/// Loop ids run 0 to 7; e_Nb (8) counts them, and e_NoLoop is -1.
/// </summary>
internal enum ELoop
{
    e_Main,
    e_Init,
    e_Initializing,
    e_GameLoop,
    e_Menu,
    e_Loop_Save,
    e_Loop_Tour,
    e_Thread_Tour,
    e_Nb,
    e_NoLoop = -1
}
