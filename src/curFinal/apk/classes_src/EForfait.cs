// Stored as a byte; ini "Forfeit" defaults to 0.
internal enum EForfait : byte
{
    /// <summary>
    /// e_FF_Cleared must stay 0 so that the ini default of 0 reads as cleared.
    /// </summary>
    e_FF_Cleared,
    e_FF_Forfeit,
    e_FF_NoTrain,
    e_FF_Train
}
