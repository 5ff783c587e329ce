// Slots of CPlayerBnk.CustomAnim: the return slots come last (WorldTour loops from e_RAnim to e_CustomAnims).
internal enum EAnim
{
    e_SvcAnim,
    e_FHAnim,
    e_BHAnim,
    e_SBHAnim,
    e_RAnim,
    e_RSAnim,
    e_CustomAnims
}
