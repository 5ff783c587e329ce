// Stand-in for the Steamworks API (Steamworks.NET): the user's stats and achievements are kept in memory, where the
// game's calls put them and read them back. Every call fails while SteamManager.Initialized is false, as it does
// when no Steam client runs or the copy is not owned. The overlay never opens here.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly Dictionary<string, int> m_IntStat = new Dictionary<string, int>();
        static readonly Dictionary<string, float> m_FloatStat = new Dictionary<string, float>();
        static readonly HashSet<string> m_Achieved = new HashSet<string>();

        public static bool RequestCurrentStats() { return SteamManager.Initialized; }
        public static bool StoreStats() { return SteamManager.Initialized; }

        public static bool GetStat(string Name, out int Data)
        {
            Data = 0;
            lock (m_IntStat) m_IntStat.TryGetValue(Name, out Data);
            return SteamManager.Initialized;
        }

        public static bool GetStat(string Name, out float Data)
        {
            Data = 0;
            lock (m_FloatStat) m_FloatStat.TryGetValue(Name, out Data);
            return SteamManager.Initialized;
        }

        public static bool SetStat(string Name, int Data)
        {
            if (!SteamManager.Initialized) return false;
            lock (m_IntStat) m_IntStat[Name] = Data;
            return true;
        }

        public static bool SetStat(string Name, float Data)
        {
            if (!SteamManager.Initialized) return false;
            lock (m_FloatStat) m_FloatStat[Name] = Data;
            return true;
        }

        public static bool GetAchievement(string Name, out bool Achieved)
        {
            lock (m_Achieved) Achieved = m_Achieved.Contains(Name);
            return SteamManager.Initialized;
        }

        public static bool SetAchievement(string Name)
        {
            if (!SteamManager.Initialized) return false;
            lock (m_Achieved) m_Achieved.Add(Name);
            return true;
        }

        public static bool ClearAchievement(string Name)
        {
            if (!SteamManager.Initialized) return false;
            lock (m_Achieved) m_Achieved.Remove(Name);
            return true;
        }
    }

    public static class SteamFriends
    {
        // Raised with true when the Steam overlay opens and false when it closes; no overlay opens on this machine.
        public static event Action<bool> GameOverlayActivated;
    }
}
