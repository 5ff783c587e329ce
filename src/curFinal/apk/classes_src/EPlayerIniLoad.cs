/// <summary>
/// Three player ini load kinds numbered 0 to 2, with reload first.
/// </summary>
internal enum EPlayerIniLoad
{
    e_PIL_Reload,
    e_PIL_Outfit,
    e_PIL_Rankings
}
