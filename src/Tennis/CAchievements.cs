/*
 * Keeps achievement flags and int and float stat values in parallel arrays indexed by the enum
 * values, and mirrors them to Steam user stats whenever SteamManager is initialized. Init must run
 * first: it sizes the arrays, links each stat to the achievements whose id is that stat's id plus
 * "_" and an integer threshold, and then reads the saved values. Every stat change goes through
 * CheckStatAchievements, which unlocks each linked achievement whose threshold the new value
 * meets. UnlockAchievement returns early for one already held, so later crossings don't set it
 * again.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

// The achievements and stats the game counts, under the names the Steam store knows them by (CGame.m_AchievementID,
// m_StatID). They are kept here and handed to Steam when the copy runs under it (SteamManager.Initialized).
// An achievement named "<Stat>_<N>" (NbAce_10, RunDistance_100...) is unlocked when that stat reaches N.
internal static class CAchievements
{
    internal enum EStatTypes { e_ST_Int, e_ST_Float }

    internal delegate void fResetAchievements(int PrevStatVersion);

    private const int es_StatVersion = 0;       // the first stat holds the version of the stats

    private static string[] m_pAchievementID = new string[0], m_pStatID = new string[0];
    private static bool[] m_Achieved = new bool[0];
    private static int[] m_StatInt = new int[0];
    private static float[] m_StatFloat = new float[0];
    /// <summary>
    /// For each stat index, the (achievement index, threshold) pairs that Init builds from the ids.
    /// </summary>
    private static List<KeyValuePair<int, float>>[] m_pStatAchievement = new List<KeyValuePair<int, float>>[0];

    // ---------------------------------------------------------------------------------------------
    // Reads the achievements and stats from Steam; stats of an older version than StatsVersion are reset by
    // ResetAchievements, then marked with the new version
    internal static void Init(int StatsVersion, string[] AchievementID, string[] StatID, EStatTypes[] StatType, fResetAchievements ResetAchievements)
    {
        m_pAchievementID = AchievementID;
        m_pStatID = StatID;
        m_Achieved = new bool[AchievementID.Length];
        m_StatInt = new int[StatID.Length];
        m_StatFloat = new float[StatID.Length];
        m_pStatAchievement = new List<KeyValuePair<int, float>>[StatID.Length];
        for (int s = 0; s < StatID.Length; s++)
        {
            m_pStatAchievement[s] = new List<KeyValuePair<int, float>>();
            for (int a = 0; a < AchievementID.Length; a++)
            {
                string Id = AchievementID[a];
                int Threshold;
                // Example: stat "NbAce" with achievement "NbAce_10": 8 > 6, the prefix "NbAce_"
                // matches, and Substring(6) gives "10", so the pair (that achievement's index, 10)
                // is added.
                if (Id.Length > StatID[s].Length + 1 && Id.StartsWith(StatID[s] + "_", StringComparison.Ordinal)
                && int.TryParse(Id.Substring(StatID[s].Length + 1), out Threshold))
                    m_pStatAchievement[s].Add(new KeyValuePair<int, float>(a, Threshold));
            }
        }

        // Without Steam, or when the request fails, every flag stays false and every stat stays
        // zero, and the version check is skipped; changes still count and unlock in the cached
        // arrays.
        if (!SteamManager.Initialized || !SteamUserStats.RequestCurrentStats())
            return;
        for (int a = 0; a < AchievementID.Length; a++)
            SteamUserStats.GetAchievement(AchievementID[a], out m_Achieved[a]);
        for (int s = 0; s < StatID.Length; s++)
            if (StatType[s] == EStatTypes.e_ST_Float)
                SteamUserStats.GetStat(StatID[s], out m_StatFloat[s]);
            else
                SteamUserStats.GetStat(StatID[s], out m_StatInt[s]);

        // The version is read from the int array, so stat 0 must be an int stat. Example: saved 0
        // and StatsVersion 1 gives the callback 0, then stat 0 becomes 1 and is stored at once, so
        // the reset runs only once per version raise.
        int PrevStatVersion = m_StatInt[es_StatVersion];
        if (PrevStatVersion < StatsVersion)
        {
            if (ResetAchievements != null)
                ResetAchievements(PrevStatVersion);
            SetStat(es_StatVersion, StatsVersion, true);
        }
    }

    // ---------------------------------------------------------------------------------------------
    internal static void UnlockAchievement(EAchievement Achievement)
    {
        int a = (int)Achievement;
        // Enum values outside the array are ignored, and an achievement already held returns
        // before the log line and before any Steam call.
        if (a < 0 || a >= m_Achieved.Length || m_Achieved[a])
            return;
        m_Achieved[a] = true;
        Debug.LogFormat("Achievement unlocked: {0}", m_pAchievementID[a]);
        if (SteamManager.Initialized)
        {
            SteamUserStats.SetAchievement(m_pAchievementID[a]);
            SteamUserStats.StoreStats();
        }
    }

    internal static void ClearAchievement(EAchievement Achievement)
    {
        int a = (int)Achievement;
        // Unlike unlocking, this clears and calls Steam even when the achievement wasn't held.
        if (a < 0 || a >= m_Achieved.Length)
            return;
        m_Achieved[a] = false;
        if (SteamManager.Initialized)
        {
            SteamUserStats.ClearAchievement(m_pAchievementID[a]);
            SteamUserStats.StoreStats();
        }
    }

    // ---------------------------------------------------------------------------------------------
    // StoreNow: Steam keeps the stats at once (else with the next store)
    internal static void IncreaseStat(EAchievementStat Stat, int Delta = 1, bool StoreNow = false)
    {
        int s = (int)Stat;
        // Adds to the cached value, not to Steam's, so it starts from zero when Init couldn't read
        // Steam.
        if (s >= 0 && s < m_StatInt.Length)
            SetStat(s, m_StatInt[s] + Delta, StoreNow);
    }

    internal static void IncreaseStatFloat(EAchievementStat Stat, float Delta)
    {
        int s = (int)Stat;
        if (s < 0 || s >= m_StatFloat.Length)
            return;
        // No StoreStats call here: the float value reaches Steam's storage with the next store
        // made by another call.
        m_StatFloat[s] += Delta;
        if (SteamManager.Initialized)
            SteamUserStats.SetStat(m_pStatID[s], m_StatFloat[s]);
        CheckStatAchievements(s, m_StatFloat[s]);
    }

    internal static void SetStat(EAchievementStat Stat, int Value, bool StoreNow = false)
    {
        int s = (int)Stat;
        if (s >= 0 && s < m_StatInt.Length)
            SetStat(s, Value, StoreNow);
    }

    internal static int GetStatInt(EAchievementStat Stat)
    {
        int s = (int)Stat;
        return s >= 0 && s < m_StatInt.Length ? m_StatInt[s] : 0;
    }

    /// <summary>
    /// Takes the raw index, so the public callers check the range first.
    /// </summary>
    private static void SetStat(int s, int Value, bool StoreNow)
    {
        m_StatInt[s] = Value;
        if (SteamManager.Initialized)
        {
            SteamUserStats.SetStat(m_pStatID[s], Value);
            if (StoreNow)
                SteamUserStats.StoreStats();
        }
        // Runs with or without Steam, so the achievements still unlock in the cached flags.
        CheckStatAchievements(s, Value);
    }

    private static void CheckStatAchievements(int s, float Value)
    {
        // Example: a value of 12 against thresholds 10 and 100 unlocks only the _10 achievement.
        foreach (KeyValuePair<int, float> Link in m_pStatAchievement[s])
            if (Value >= Link.Value)
                UnlockAchievement((EAchievement)Link.Key);
    }
}
