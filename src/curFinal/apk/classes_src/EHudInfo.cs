// e_HudI_Max: no information shown.
internal enum EHudInfo
{
    /// <summary>
    /// Sixteen kinds are numbered 0 to 15 in this order.
    /// </summary>
    e_HudI_Ace,
    e_HudI_DoubleFault,
    e_HudI_Winner,
    e_HudI_Error,
    e_HudI_WinnerSpeed,
    e_HudI_StrikeCount,
    e_HudI_DropShotWinner,
    e_HudI_VolleyDropShotWinner,
    e_HudI_GamePoint,
    e_HudI_BreakPoint,
    e_HudI_SetPoint,
    e_HudI_MatchPoint,
    e_HudI_ServingForSet,
    e_HudI_ServingForMatch,
    e_HudI_ServingToStayInSet,
    e_HudI_ServingToStayInMatch,
    /// <summary>
    /// Its value, 16, is the count of the kinds before it.
    /// </summary>
    e_HudI_Max
}
