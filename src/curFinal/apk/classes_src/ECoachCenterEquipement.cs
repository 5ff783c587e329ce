// Bit numbers of the coach center's m_Equipment (all bought = (1 << e_Nb) - 1). The courts come first, one bit a
// ground number (0..13, CCoach.CoachCourtToGround: the hidden ones from 9 are grounds 510+; CCoach.Init's default
// court is NG_Court=3, the cement one), the buildings from e_FitnessCenter = 14 (CCoach.GetBonus: Equip - 14).
internal enum ECoachCenterEquipement
{
    e_None = -1,
    e_ClayCourt,
    e_CementCourt = 3,
    e_AcrylicCourt = 8,
    e_PorousConcreteCourt,
    e_FitnessCenter = 14,
    e_SpaCenter,
    e_SpaUpgrade_Luxuary,
    e_MedicalUpgrade_Cryo,
    e_TvAndLibrary,
    e_Nb
}
