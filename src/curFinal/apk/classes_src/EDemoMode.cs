internal enum EDemoMode
{
    e_None,
    e_Recording,
    e_Playing,	// CPlayer checks (EDemoMode)2 as the playback
    e_DM_PlaySingle,
    e_DM_PointDemo,
    e_DM_PlayForegroundAutoPoint,
    e_DM_Besides,
    e_DmArcadeNormal,
    e_DmArcadeDouble,
    AutoSkip,
    e_NoDemo = e_None,
    Stop = e_None,
    e_DM_Play = e_Playing,
    e_DM_Record = e_Playing,	// the pieces that test it skip the live-match set up (trial, previews) while a demo plays back
    e_RecordedGame = e_Playing,
    e_Yes = e_Playing
}
