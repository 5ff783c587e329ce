/// <summary>
/// e_Nb is 2 and counts only Straight and Curved, while the e_Spin_ values continue from 3.
/// </summary>
internal enum ESpinMode
{
    e_Straight = 0,
    e_Curved = 1,
    e_Nb = 2,
    e_Spin_Normal = 3,
    e_Spin_FullSlice = 4,
    e_Spin_Curved = 5,
    e_Spin_DropShot = 6,

    // Names other pieces give to the same values
    e_SM_Normal = e_Spin_Normal,
    e_SM_Dribble = e_Spin_Curved,
    e_Spin_CurvedSlice = e_Spin_Curved
}
