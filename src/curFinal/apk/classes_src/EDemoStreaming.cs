/// <summary>
/// Three demo streaming values, 0 to 2, with e_No as 0.
/// </summary>
internal enum EDemoStreaming
{
    e_No,
    e_Yes,
    e_Streaming
}
