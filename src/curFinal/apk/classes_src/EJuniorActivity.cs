// Stored as a byte and as the value of the junior's training slot keys (default 0).
internal enum EJuniorActivity : byte
{
    e_JA_Rest,
    e_JA_School,
    e_JA_Jogging,
    e_JA_BodyBuilding,
    e_JA_PlaySoccer,
    e_JA_HitDrill_Serve,
    e_JA_HitDrill_Forehand,
    e_JA_HitDrill_Backhand,
    e_JA_HitDrill_Rallies,
    e_JA_HitDrill_NetPlay,
    e_JA_HitDrill_Special,
    e_JA_PracticeMatch,
    e_JA_Strategy,
    e_JA_MindShaping
}
