// Index of CWorldTour.m_Davis.
internal enum EDavis
{
    /// <summary>
    /// Values 0 and 1 index m_Davis, so keep this order.
    /// </summary>
    e_DC_Qualif,
    e_DC_DoubleQualif
}
