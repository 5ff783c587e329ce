// Custom animation slot an animation takes its name from (CPlayer.m_AnimToCustom): an index of the player's CustomAnim
// (the EAnim order: serve, forehand, backhand, sliced backhand, return, return stance), or e_Auto (255): the same
// variant as the forehand's when it exists, else the first one.
internal enum ECustomAnim : byte
{
    e_Service = EAnim.e_SvcAnim,
    e_Forehand = EAnim.e_FHAnim,
    e_Backhand = EAnim.e_BHAnim,
    e_SliceBH = EAnim.e_SBHAnim,
    e_ReturnWaiting = EAnim.e_RSAnim,
    e_Auto = 255,
    e_SliceFH = e_Auto,
    e_SmashFH = e_Auto,
    e_SmashBH = e_Auto,
    e_VolleyFH = e_Auto,
    e_VolleyBH = e_Auto,
    e_Idle = e_Auto,
    e_ThrowRacquet = e_Auto,
    e_HitRacquet = e_Auto,
    e_Stupid = e_Auto,
    e_Applause = e_Auto,
    e_RagingFist = e_Auto,
    e_CheerFist = e_Auto,
    e_CheerJump = e_Auto,
    e_Sorry = e_Auto,
    e_Victory = e_Auto,
    e_VictoryGreat = e_Auto
}
