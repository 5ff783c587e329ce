// Stored as a byte; the ini "AutoPos" (default 2) is clamped to e_AP_None..e_AP_Anticipe.
internal enum EAutoPositioning : byte
{
    e_AP_None,
    e_AP_Slow,
    e_AP_Average,
    e_AP_Anticipe
}
