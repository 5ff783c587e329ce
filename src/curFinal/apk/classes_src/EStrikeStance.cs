internal enum EStrikeStance
{
    e_SS_Rally,
    e_SS_Volley,
    e_SS_Smash
}
