// How long the players rest, from none to the warm-up; saved as an int.
internal enum ERestMode
{
    e_RM_None,
    e_RM_InRally,
    e_RM_Point,
    e_RM_Resync,
    e_RM_SwapSide,
    e_RM_Warmup,
    e_RM_Classic = e_RM_SwapSide	// rest at a change of ends or after a set
}
