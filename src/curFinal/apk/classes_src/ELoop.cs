// Loops that CLoop watches for crashes.
internal enum ELoop
{
    e_Main,
    e_GameLoop,
    e_Init,
    e_Menu,
    e_Thread_Tour,
    e_Loop_Save,
    e_Initializing = e_Init,
    e_Loop_Tour = e_Thread_Tour
}
