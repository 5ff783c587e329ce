/// <summary>
/// e_Uninitialized is 4, not 0, so a default field reads as e_2d.
/// </summary>
internal enum EStadiumMode
{
    e_2d,
    e_3d,
    e_2dFrom3d,
    e_Auto,
    e_Uninitialized,

    // Names other pieces give to the same values
    e_None = e_Uninitialized
}
