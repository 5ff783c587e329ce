internal enum EStrikePhase
{
    e_None,
    e_Before,
    e_After
}
