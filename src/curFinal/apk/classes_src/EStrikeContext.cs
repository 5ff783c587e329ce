internal enum EStrikeContext
{
    e_Hitting,
    e_Aiming,
    e_Serving
}
