// Buttons of the replay player (input button numbers).
internal enum EPlayerControl
{
    e_Play,
    e_Pause,
    e_Forward,
    e_Backward,
    e_FastForward,
    e_Rewind,
    e_Return
}
