// The points a demo skip stops on; the menu sets bit n for its n-th choice.
[System.Flags]
internal enum EImportantPoint
{
    e_IP_None = 0,
    e_IP_Game = 1,
    e_IP_Break = 2,
    e_IP_Set = 4,
    e_IP_Match = 8,
    e_IP_TieBreakStart = 16,
    e_IP_AllTieBreak = 32,
    e_IP_Deuce = 64
}
