/// <summary>
/// Its only mode, the fixed 1280x720 one, is 0, the default value.
/// </summary>
internal enum EScreenMode
{
    e_Fix1280x720
}
