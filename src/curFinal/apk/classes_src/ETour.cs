internal enum ETour : sbyte
{
    e_Tour_All = -1,
    e_Tour_Pro,
    e_Tour_Junior,
    e_NbTour
}
