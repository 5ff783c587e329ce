// Kind of custom animation an animation belongs to (CPlayer.m_AnimToCustom), in the order of the animation list.
internal enum ECustomAnim
{
    e_Auto = -1,	// no custom animation: the player's own one
    e_Forehand,
    e_SliceFH,
    e_Backhand,
    e_SliceBH,
    e_SmashFH,
    e_SmashBH,
    e_Service,
    e_VolleyFH,
    e_VolleyBH,
    e_ReturnWaiting,
    e_Idle,
    e_ThrowRacquet,
    e_HitRacquet,
    e_Stupid,
    e_Applause,
    e_RagingFist,
    e_CheerFist,
    e_CheerJump,
    e_Sorry,
    e_Victory,
    e_VictoryGreat
}
