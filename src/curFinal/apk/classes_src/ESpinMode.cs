internal enum ESpinMode
{
    e_Straight = 0,
    e_Curved = 1,
    e_Nb = 2,
    e_Spin_Normal = 3,
    e_Spin_FullSlice = 4,
    e_Spin_Curved = 5,
    e_Spin_DropShot = 6
}
