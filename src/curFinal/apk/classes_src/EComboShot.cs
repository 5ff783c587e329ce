/// <summary>
/// Zero is e_CBS_None; the two combination shots are 1 and 2.
/// </summary>
internal enum EComboShot
{
    e_CBS_None,
    e_CBS_ShortSlice,
    e_CBS_SlicedLob
}
