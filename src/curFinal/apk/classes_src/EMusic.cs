internal enum EMusic
{
    e_main,
    e_Music_Jingle
}
