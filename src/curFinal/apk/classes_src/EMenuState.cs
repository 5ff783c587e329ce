// CGameSys.m_Menu: <= 0 when no menu is up (callers test m_Menu != 0, <= e_Out, <= e_Hide).
internal enum EMenuState
{
    e_MS_NotLoaded = -2,
    e_Booting = -1,
    e_Out = 0,
    e_Hide,
    e_SlideIn,
    e_InMenu,
    e_MS_Nothing = e_Out,
    none = e_Out,
    es_None = e_Out,
    Match = e_Out,
    e_MS_InMenu = e_InMenu,
    e_MainMenu = e_InMenu
}
