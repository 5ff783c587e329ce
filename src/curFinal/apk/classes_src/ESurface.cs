internal enum ESurface
{
    e_Surf_Hard,
    e_Surf_Carpet,
    e_Surf_Clay,
    e_Surf_Grass,
    e_Surf_Max,

    // Names other pieces give to the same values
    e_Surface_Parquet = e_Surf_Carpet
}
