internal enum ESound
{
    /// <summary>
    /// e_None is 0, the zero default, and the other entries follow in order.
    /// </summary>
    e_None,
    e_SndMisc_HostDone,
    e_SndMisc_Move          // the menu's selection moved
}
