/// <summary>
/// Zoom start choices valued 0 to 2; e_AfterServe comes first at 0 and e_BeforeServe is 2.
/// </summary>
internal enum EZoomStart
{
    e_AfterServe,
    e_DuringServe,
    e_BeforeServe
}
