// The serve/return dependent values run from e_RotationPush_Normal to e_AttackStyle_Control.
internal enum ECoachingValue
{
    e_EnergySpending,
    e_XpBoost,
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
    e_RotationPush_Normal,
    e_ServeSpeed,
    e_ServeSpin,
    e_ServeAimLine,
    e_AttackStyle_Control,
    e_Nb
}
