/*
 * Wraps Steamworks user stats. Global stats are summed locally in two dictionaries and flushed in
 * one batch by SendGlobalStats. SetStat writes and stores a single stat immediately, but only for
 * a living local player in a solo game with achievements unlocked. OnInit registers a user-stats
 * callback and requests current stats. When they arrive, the stored play time is read, and in the
 * editor the global stat history is requested and logged. IncreasePlayTime accumulates hours each
 * frame, writes them every second and stores them every 300 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Steamworks;

/// <summary>
/// Steam API stats
/// </summary>
public class SSteamStats : SSingleton<SSteamStats>
{
    public static void IncreaseGlobalStat(string statName, double addedValue)
    {
        // A missing key starts at 0, so repeated calls sum; for example, 2.5 then 1.5 accumulates
        // 4.0.
        Inst.m_globalStatsD[statName] = (Inst.m_globalStatsD.ContainsKey(statName) ? Inst.m_globalStatsD[statName] : 0) + addedValue;
    }
    public static void IncreaseGlobalStat(string statName, int addedValue)
    {
        Inst.m_globalStatsI[statName] = (Inst.m_globalStatsI.ContainsKey(statName) ? Inst.m_globalStatsI[statName] : 0) + addedValue;
    }
    public static void SendGlobalStats()
    {
        if (Inst.m_globalStatsI.Count == 0 && Inst.m_globalStatsD.Count == 0)
            return;

        DebugGlobalStats();

        if (!G.m_skipSteam)
        {
            // Values are set here but not stored; StoreStats runs separately, through UploadStats
            // or SetStat. Doubles are narrowed to float for the call.
            foreach (var pair in Inst.m_globalStatsI)
                SteamUserStats.SetStat(pair.Key, pair.Value);
            foreach (var pair in Inst.m_globalStatsD)
                SteamUserStats.SetStat(pair.Key, (float)pair.Value);
        }

        // Both batches are cleared even when Steam is skipped, so each batch is reported once.
        Inst.m_globalStatsI.Clear();
        Inst.m_globalStatsD.Clear();
    }
    public static void DebugGlobalStats()
    {
        string str = "- Send global stats: ";
        foreach (var pair in Inst.m_globalStatsI) str += pair.Key + "=" + pair.Value + " ";
        foreach (var pair in Inst.m_globalStatsD) str += pair.Key + "=" + SMisc.Round((float)pair.Value, 5) + " ";
        Debug.Log(str);
    }

    public static void SetStat(string statName, int value = 1, bool skipInPostGame = false)
    {
        if (G.m_skipSteam || (skipInPostGame && GVars.m_postGame)) return; // don't send user stats in post-game.

        // The stat is written and stored immediately only for a local player who is alive, in a
        // game that is not multiplayer, with achievements unlocked.
        if (G.m_player != null && G.m_player.IsAlive() && !GVars.m_achievementsLocked && !SNetwork.IsMulti())
        {
            Debug.Log(SDebug.Tabs + "- STEAM SetStat(" + statName + ", " + value + ")");
            SteamUserStats.SetStat(statName, value);
            SteamUserStats.StoreStats();
        }
    }
    public static void UploadStats()
    {
        if (!G.m_skipSteam) SteamUserStats.StoreStats();
    }
    public static void ClearAllStats()
    {
        Debug.Log("/!\\ CLEARING ALL STATS AND ACHIEVEMENTS...");
        SteamUserStats.ResetAllStats(true);
    }
    public static int GetStat(string statName)
    {
        int value = -1;
        // The call assigns the out parameter, so the result is whatever Steam reports for this
        // name.
        SteamUserStats.GetStat(statName, out value);
        return value;
    }

    protected override void OnInit()
    {
        // User stats are requested only when the Steam manager is initialized. The global-stats
        // call result is created in every case, so OnUserStatsReceived can bind it.
        if (SteamManager.Initialized)
        {
            // Register stat callback
            m_callback_userStats = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
            Debug.Log("- Request user stats... (" + m_callback_userStats + ")");
            SteamUserStats.RequestCurrentStats();
        }

        // Register global stat callback
        m_callback_globalStats = CallResult<GlobalStatsReceived_t>.Create(OnGlobalStatsReceived);
    }
    private void OnUserStatsReceived(UserStatsReceived_t data)
    {
        Debug.Log("- User stats received");

        // Global history is requested only in the editor. The 60 is the number of history days,
        // matching the array size used when reading.
        if (Application.isEditor)
        {
            // Request global stats for display
            SteamAPICall_t handle = SteamUserStats.RequestGlobalStats(60);
            m_callback_globalStats.Set(handle);
        }

        int localProgress = -1;
        // Seeds the local counter from the stored stat, so IncreasePlayTime continues from the
        // saved total.
        SteamUserStats.GetStat("time_played_hours", out m_playTime);
        SteamUserStats.GetStat("progress", out localProgress);
    }
    private void OnGlobalStatsReceived(GlobalStatsReceived_t pCallback, bool bIOFailure)
    {
        string str = "- Global stats received:\n";
        // Builds a log with one line per stat: mode and weapon times in hours:minutes form,
        // followed by weapon kill counts.
        foreach (var key in SOutgame.ModNames)
            str += GetGlobalStatD("stat_modeTime_" + key);
        str += "===\n";
        foreach (var item in GItems.Items)
        {
            if (item is CItem_Weapon)
                str += GetGlobalStatD("stat_weaponTime_" + item.m_codeName);
        }
        str += "===\n";
        foreach (var item in GItems.Items)
        {
            if (item is CItem_Weapon)
                str += GetGlobalStatL("stat_weaponKills_" + item.m_codeName);
        }
        Debug.Log(str);
    }

    internal void IncreasePlayTime()
    {
        // Adds this frame's time converted to hours.
        m_playTime += SMain.DeltaTimeFrame / 3600f;
        // True once per whole second, when the integer part of TimeFrame changes during this
        // frame; for example, 4.98 to 5.01 crosses 5. The 300 test works the same way and triggers
        // StoreStats once every 5 minutes.
        if ((int)(SMain.TimeFrame) != (int)(SMain.TimeFrame - SMain.DeltaTimeFrame))
        {
            if (!G.m_skipSteam)
            {
                SteamUserStats.SetStat("time_played_hours", m_playTime);
                if ((int)(SMain.TimeFrame / 300) != (int)((SMain.TimeFrame - SMain.DeltaTimeFrame) / 300))
                    UploadStats();
            }
        }
    }

    /// <summary>
    /// Play time in hours, loaded from Steam and written back as time_played_hours.
    /// </summary>
    private float m_playTime = 0;
    // Steam stats callback
    Callback<UserStatsReceived_t> m_callback_userStats; // need to store callback obj (not send it to API) else it will be garbage collected
    CallResult<GlobalStatsReceived_t> m_callback_globalStats; // need to store callback obj (not send it to API) else it will be garbage collected

    // Perfs: use dictionaries to group them into the "stats update" = sent only at level end & OnApplicationQuit
    Dictionary<string, double> m_globalStatsD = new Dictionary<string, double>();
    Dictionary<string, int> m_globalStatsI = new Dictionary<string, int>();

    private string GetGlobalStatD(string statName)
    {
        // Stats whose name contains LightSword give an empty line, so they are left out of the
        // log.
        if (statName.Contains("LightSword")) return string.Empty;
        double[] doubleStats = new double[60];
        SteamUserStats.GetGlobalStatHistory(statName, doubleStats, 60);
        // Shows the four most recent history entries as whole part, then the fraction times 60
        // modulo 60. For example, 2.5 gives 60*2.5=150, 150%60=30, so "2:30"; NaN prints "?".
        return (double.IsNaN(doubleStats[0]) ? "?" : ((int)doubleStats[0]) + ":" + ((int)(doubleStats[0] * 60) % 60).ToString("00"))
            + " / " + (double.IsNaN(doubleStats[1]) ? "?" : ((int)doubleStats[1]) + ":" + ((int)(doubleStats[1] * 60) % 60).ToString("00"))
            + " / " + (double.IsNaN(doubleStats[2]) ? "?" : ((int)doubleStats[2]) + ":" + ((int)(doubleStats[2] * 60) % 60).ToString("00"))
            + " / " + (double.IsNaN(doubleStats[3]) ? "?" : ((int)doubleStats[3]) + ":" + ((int)(doubleStats[3] * 60) % 60).ToString("00"))
            + "\t" + statName + "\n";
    }
    private string GetGlobalStatL(string statName)
    {
        if (statName.Contains("LightSword")) return string.Empty;
        long[] longStats = new long[60];
        SteamUserStats.GetGlobalStatHistory(statName, longStats, 60);
        // Lists the four most recent history values as plain integers.
        return longStats[0] + " / " + longStats[1] + " / " + longStats[2] + " / " + longStats[3] + "\t" + statName + "\n";
    }
}
