/// <summary>
/// Stored as a byte; five contract results numbered 0 to 4.
/// </summary>
internal enum EContractResult : byte
{
    e_Running,
    e_Succeeded,
    e_Failed,
    e_Cancelled,
    e_Dissolved
}
