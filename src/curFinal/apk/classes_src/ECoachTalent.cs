/// <summary>
/// Eight coach talent fields, from name to luck, numbered 0 to 7.
/// </summary>
internal enum ECoachTalent
{
    e_Name,
    e_Country,
    e_Speciality,
    e_SpecialityLevel,
    e_Potential,
    e_Charisma,
    e_Business,
    e_Luck
}
