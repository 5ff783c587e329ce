/// <summary>
/// Its only member, e_Normal, is 0, the enum's default value.
/// </summary>
internal enum EMood
{
    e_Normal
}
