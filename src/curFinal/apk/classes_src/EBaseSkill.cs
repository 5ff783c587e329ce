// Order of CPlayer.m_SkillName (Forehand, Backhand, VolleyFH, VolleyBH, Service, Smash).
internal enum EBaseSkill
{
    e_None = -1,
    e_Forehand,
    e_Backhand,
    e_VolleyFH,
    e_VolleyBH,
    e_Service,
    e_Smash,
    e_Bh = e_Forehand
}
