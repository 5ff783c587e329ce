// Ini Record/AutoRecord (default e_no).
internal enum EAutoRecord
{
    /// <summary>
    /// Ini values map by position (0, 1, 2), so keep this order.
    /// </summary>
    e_no,
    e_AR_LastGameOnly,
    e_AR_AllGamesResumableVSFuku
}
