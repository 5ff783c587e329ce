internal enum EInput
{
    e_Keyboard,
    e_Gamepad_1,
    e_Gamepad_2,
    e_Gamepad_3,
    e_Gamepad_4,
    e_Fire_Action = 1	// CPlayer.m_Fire of the action button
}
