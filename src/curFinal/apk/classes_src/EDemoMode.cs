// The game sets only e_None, e_Recording and e_Playing (CGameTe.StartGame, DemoOpen, DemoStartRecording); the other
// names the pieces test are the playback's: they skip what the demo file gives instead (the players, the court, the
// games per set), check the recorded scoring team at each point, and need no mouse. The arcade cabinet's modes are
// never set.
internal enum EDemoMode
{
    e_None,
    e_Recording,
    e_Playing,	// CPlayer checks (EDemoMode)2 as the playback
    e_DmArcadeNormal,
    e_DmArcadeDouble,
    e_NoDemo = e_None,
    Stop = e_None,
    e_DM_Play = e_Playing,
    e_DM_Record = e_Playing,
    e_DM_PlaySingle = e_Playing,
    e_DM_PointDemo = e_Playing,
    e_DM_PlayForegroundAutoPoint = e_Playing,
    e_DM_Besides = e_Playing,
    AutoSkip = e_Playing,
    e_RecordedGame = e_Playing,
    e_Yes = e_Playing
}
