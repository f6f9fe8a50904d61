// Stand-in for Steam: the user's stats, kept in the file stats/<user id> of the shared folder as
// name=value lines. Unknown stats read 0; there are no global stats.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class SteamUserStats
	{
		static Dictionary<string, double> s_stats;

		static string StatsPath => Path.Combine(SteamAPI.s_dir, "stats", SteamAPI.s_me.ToString());

		static Dictionary<string, double> Stats => s_stats ??= File.Exists(StatsPath)
			? File.ReadAllLines(StatsPath).Select(l => l.Split('=')).ToDictionary(kv => kv[0], kv => double.Parse(kv[1], CultureInfo.InvariantCulture))
			: new Dictionary<string, double>();

		public static bool RequestCurrentStats()
		{
			Callback<UserStatsReceived_t>.Post(default);
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			bool known = Stats.TryGetValue(pchName, out double value);
			pData = (int)value;
			return known;
		}

		public static bool GetStat(string pchName, out float pData)
		{
			bool known = Stats.TryGetValue(pchName, out double value);
			pData = (float)value;
			return known;
		}

		public static bool SetStat(string pchName, int nData)
		{
			Stats[pchName] = nData;
			return true;
		}

		public static bool SetStat(string pchName, float fData)
		{
			Stats[pchName] = fData;
			return true;
		}

		public static bool StoreStats()
		{
			File.WriteAllLines(StatsPath, Stats.Select(kv => kv.Key + "=" + kv.Value.ToString(CultureInfo.InvariantCulture)));
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			Stats.Clear();
			return StoreStats();
		}

		public static SteamAPICall_t RequestGlobalStats(int nHistoryDays) => CallResult<GlobalStatsReceived_t>.Post(default);

		public static int GetGlobalStatHistory(string pchStatName, double[] pData, uint cubData) => 0;

		public static int GetGlobalStatHistory(string pchStatName, long[] pData, uint cubData) => 0;
	}
}
