// Stand-in for Steamworks.NET's SteamManager (the component that starts the Steam API): on this machine no Steam
// client runs and no copy is owned, so Initialized answers false ("not owned"). Only a test sets it otherwise.
public static class SteamManager
{
    public static bool Initialized { get; set; }
}
