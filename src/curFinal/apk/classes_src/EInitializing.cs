// Start-up steps: the asynchronous init runs from e_InitSimulate to e_InitNext, then goes back to e_None.
internal enum EInitializing
{
    e_None,
    e_InitMenu,
    e_InitGame,
    e_WaitingSceneBeforeGame,
    LoadScene,
    e_ChangeScene,
    e_InitSimulate,
    e_InitNext,
    e_NotRunning = e_None
}
