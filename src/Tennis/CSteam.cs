using Steamworks;

// The game's link with the Steam client, when the copy runs under Steam: whether the Steam overlay is open
// (the game pauses under it).
internal static class CSteam
{
    internal static bool m_OverlayOn;

    static CSteam()
    {
        if (SteamManager.Initialized)
            SteamFriends.GameOverlayActivated += Active => m_OverlayOn = Active;
    }
}
