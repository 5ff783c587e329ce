/// <summary>
/// Declares one value, e_CF_DContent, which is 0 and the default.
/// </summary>
internal enum ECfgForm
{
    e_CF_DContent
}
