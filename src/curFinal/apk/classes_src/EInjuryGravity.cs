// From healthy to serious (callers clamp e_IG_Medium + n to e_IG_Serious).
internal enum EInjuryGravity
{
    e_IG_Healthy,
    e_IG_Bearable,
    e_IG_Light,
    e_IG_Medium,
    e_IG_Serious,
    e_IG_None = e_IG_Healthy
}
