/// <summary>
/// The only member is 2, so default(EVersion), which is 0, names no member.
/// </summary>
internal enum EVersion
{
    e_LIVE2502 = 2	// the current bank version; older banks are read from Ini/vN/
}
