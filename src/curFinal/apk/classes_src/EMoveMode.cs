// CPlayer.MoveHuman modes; the aiming refinements are or-ed onto them.
[System.Flags]
internal enum EMoveMode
{
    e_Normal = 0,
    e_Aim = 1,
    e_Predictive = 2,
    e_Precal = 4,
    e_AimSweetX = 8,
    e_AimMoreSweetX = 16,
    e_AimSweetY = 32
}
