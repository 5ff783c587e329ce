// Training level of a player (CPlayer.m_Info.Level, 0 to 5).
internal partial class CCoach
{
    internal partial class CPlayerCaract
    {
        internal enum ELevel
        {
            e_PoorlyTrained = 1,
            e_HighlyTrained = 4
        }
    }
}
