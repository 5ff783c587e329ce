/// <summary>
/// The music ids are 0, 1 and 3; no name here takes 2.
/// </summary>
internal enum EMusic
{
    e_main,
    e_Music_Jingle,
    e_Music_Menu = 3        // CGameSys.m_pMusicMask: "Menu"
}
