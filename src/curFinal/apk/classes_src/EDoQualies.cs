// Stored as a byte; a human's "DoQualif" ini value defaults to 1 (ask), as a new human starts.
internal enum EDoQualies : byte
{
    e_No,
    /// <summary>
    /// e_Ask must stay 1 to match the ini default described above.
    /// </summary>
    e_Ask,
    e_Yes
}
