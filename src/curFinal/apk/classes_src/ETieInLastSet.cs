/// <summary>
/// Byte-backed last-set tie options, valued 0 to 3 in declaration order.
/// </summary>
internal enum ETieInLastSet : byte
{
    e_Off,
    e_Normal,
    e_Master,
    e_AllOff
}
