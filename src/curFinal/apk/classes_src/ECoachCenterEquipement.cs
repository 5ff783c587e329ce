// Bit numbers of the coach center's m_Equipment (all bought = (1 << e_Nb) - 1). The courts come first
// (e_CCE_1stCourt..e_CCE_LastCourt, then the hidden ones), the buildings from e_FitnessCenter to e_TvAndLibrary.
internal enum ECoachCenterEquipement
{
    e_None = -1,
    e_ClayCourt,
    e_CementCourt,
    e_AcrylicCourt,
    e_PorousConcreteCourt,
    e_FitnessCenter,
    e_SpaCenter,
    e_SpaUpgrade_Luxuary,
    e_MedicalUpgrade_Cryo,
    e_TvAndLibrary,
    e_Nb
}
