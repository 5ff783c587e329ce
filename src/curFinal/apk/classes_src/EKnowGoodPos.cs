// CPlayer.m_KnowGoodPos: what the player knows of the ball's position (CCourt clears Yes and Maybe with & -4).
[System.Flags]
internal enum EKnowGoodPos
{
    e_KGP_None = 0,
    e_KGP_Yes = 1,
    e_KGP_Maybe = 2,
    e_KGP_CancelledStrike = 4,
    e_KGP_Jumped = 8,
    e_KGP_GuessedFault = 16,
    e_KGP_NoWatchBall = 32
}
