/// <summary>
/// Player index from e_1st = 0; e_MaxWithCPUPlayer equals 4.
/// </summary>
internal enum EPlayer
{
    e_1st,
    e_MaxWithCPUPlayer = 4
}
