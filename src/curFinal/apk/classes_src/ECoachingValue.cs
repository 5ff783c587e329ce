// The serve values, e_RotationPush_Normal to e_AttackStyle_Control, are set for the first and the second serve; the
// others for the service games and the return games. 18 values (the demo and save files store 18, the XP boost last).
internal enum ECoachingValue
{
    e_EnergySpending,
    e_Baseline,
    e_ReturnDistance,
    e_ReturnAgressivity,
    e_Attack,
    e_AimFhBh,
    e_AimLine,
    e_UseFhBh,
    e_NetWill,
    e_ServeVolleyWill,
    e_LobWill,
    e_Dropshot,
    e_SlicedBH,
    e_CrossCourtVsDownTheLinePassing,
    e_ServeSpeed,
    e_ServeSpin,
    e_ServeAimLine,
    e_XpBoost,
    e_Nb,
    e_RotationPush_Normal = e_ServeSpeed,
    e_AttackStyle_Control = e_ServeAimLine
}
