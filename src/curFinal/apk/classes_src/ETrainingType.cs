// Training kind of a skill (CWorldTour.m_DropSkill, 1 based).
internal enum ETrainingType
{
    e_TT_None,
    e_TT_Physical,
    e_TT_Mental,
    e_TT_Technic
}
