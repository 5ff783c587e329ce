// Input buttons, in the order of CGameTe.m_KeyIniString / m_JoyIniString: Up, Down, Left, Right, 5 menu buttons,
// Gesture1 (left) and Gesture2 (up) at 9 and 10, Strike1 at 13, ServeSlice (up) and ServeTopspin (down) at 22 and 23.
internal enum EInButton
{
    e_In_Up = 0,
    e_In_Down = 1,
    e_In_Left = 2,
    e_In_Right = 3,
    e_In_Left_MouseHat = 9,
    e_In_Up_MouseHat = 10,
    e_In_Strike_MouseHat = 13,
    e_In_Up_R = 22,
    e_In_Down_R = 23
}
