/// <summary>
/// Seven rank levels, from rank 1 to rank 500, numbered 0 to 6.
/// </summary>
internal enum EPerformance
{
    e_Perf_Rank1,
    e_Perf_Rank10,
    e_Perf_Rank20,
    e_Perf_Rank50,
    e_Perf_Rank100,
    e_Perf_Rank200,
    e_Perf_Rank500
}
