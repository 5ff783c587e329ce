internal enum ESoul : byte
{
    e_None,
    e_Human,
    e_AI,
    e_Max
}
