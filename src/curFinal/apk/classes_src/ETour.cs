/// <summary>
/// A signed byte lets e_Tour_All be -1, Pro starts at 0, and the count is 2.
/// </summary>
internal enum ETour : sbyte
{
    e_Tour_All = -1,
    e_Tour_Pro,
    e_Tour_Junior,
    e_NbTour,

    // Names other pieces give to the same values
    Main = e_Tour_Pro,
    e_Tour_Atp = e_Tour_Pro,
    e_Nb = e_NbTour,
    e_Tour_Count = e_NbTour
}
