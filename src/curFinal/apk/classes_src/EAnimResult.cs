/// <summary>
/// Names four consecutive values, 0 through 3; e_AR_None is the default.
/// </summary>
internal enum EAnimResult
{
    e_AR_None,
    e_AR_Playing,
    e_AR_StartedPending,
    e_AR_Finished
}
