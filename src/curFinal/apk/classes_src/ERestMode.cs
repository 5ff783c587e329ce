// How long the players rest, from the warm-up down to a rally's pause: the column of CPlayer.m_RestRate (energy at
// start, on the bench, on the court, in the rally); saved as an int.
internal enum ERestMode
{
    e_RM_None = -1,
    e_RM_Warmup,
    e_RM_SwapSide,
    e_RM_Point,
    e_RM_InRally,
    e_RM_Resync,					// made a point's rest (CCourt.InitPoint)
    e_RM_Classic = e_RM_SwapSide	// rest at a change of ends or after a set
}
