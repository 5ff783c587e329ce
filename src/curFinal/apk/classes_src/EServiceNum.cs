// CCourt.m_ServiceNum (an int).
internal enum EServiceNum
{
    /// <summary>
    /// Service_1st is 0 and Service_2nd is 1, matching the int kept in m_ServiceNum.
    /// </summary>
    Service_1st,
    Service_2nd
}
