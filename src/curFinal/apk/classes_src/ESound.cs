internal enum ESound
{
    e_None,
    e_SndMisc_HostDone
}
