// Stand-in for Steam: sign-in, the shared folder and the dispatch of callbacks and call results.
// The local user's id and name come from STEAM_USER_ID and STEAM_USER_NAME; instances on this
// machine meet in the folder STEAM_STANDIN_DIR (default <temp>/steam-standin):
//   users/<id>     presence of a signed-in user: process id, name, app id, lobby, time of entering it
//   lobbies/<id>   a lobby's data; its members are the users whose presence names it
//   lobbies/<id>.max  the most members the lobby takes
//   p2p/<id>/      the user's inbox, one file per packet named <sender>-<sequence>
//   stats/<id>     the user's stats
// Every shared file is written to a temporary name starting with '.', then renamed.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace Steamworks
{
	/// <summary>A signed-in user, as its presence file tells.</summary>
	internal sealed class Presence { public ulong m_id, m_lobby; public int m_pid; public string m_name; public uint m_app; public long m_entered; }

	public static class SteamAPI
	{
		internal const uint AppId = 480;
		internal static readonly ulong s_me;
		internal static readonly string s_name, s_dir;
		internal static readonly bool s_signedIn;
		static List<Action> s_queue = new List<Action>();
		static ulong s_lastCall;
		static long s_nextSweep;

		static SteamAPI()
		{
			s_me = ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out ulong id) ? id : 76561198000000001UL;
			s_name = Environment.GetEnvironmentVariable("STEAM_USER_NAME") ?? "Player" + s_me % 1000;
			s_dir = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR") ?? Path.Combine(Path.GetTempPath(), "steam-standin");
			foreach (string dir in new[] { "users", "lobbies", "stats", Inbox(s_me) }) Directory.CreateDirectory(Path.Combine(s_dir, dir));
			Sweep();
			Presence other = GetPresence(s_me);
			if (other != null && other.m_pid != Environment.ProcessId)
			{
				Console.Error.WriteLine("Steam stand-in: user " + s_me + " is already signed in (process " + other.m_pid + "); give this instance another STEAM_USER_ID.");
				return;
			}
			foreach (string f in Directory.GetFiles(Inbox(s_me))) File.Delete(f);
			s_signedIn = true;
			WritePresence(0);
			AppDomain.CurrentDomain.ProcessExit += (s, e) => { File.Delete(PresencePath(s_me)); SteamMatchmaking.Exists(SteamMatchmaking.s_lobby); };
		}

		/// <summary>Runs, in order, what was posted before this call; what they post waits a frame.</summary>
		public static void RunCallbacks()
		{
			if (Environment.TickCount64 > s_nextSweep)
			{
				s_nextSweep = Environment.TickCount64 + 2000;
				Sweep();
			}
			SteamMatchmaking.Poll();
			List<Action> now = s_queue;
			s_queue = new List<Action>();
			foreach (Action a in now) a();
		}

		internal static void Post(Action a) => s_queue.Add(a);

		internal static SteamAPICall_t NewCall() => new SteamAPICall_t { m_SteamAPICall = ++s_lastCall };

		internal static string Inbox(ulong id) => Path.Combine(s_dir, "p2p", id.ToString());

		static string PresencePath(ulong id) => Path.Combine(s_dir, "users", id.ToString());

		/// <summary>Only a signed-in instance has a presence.</summary>
		internal static void WritePresence(ulong lobby)
		{
			if (s_signedIn) WriteAtomic(PresencePath(s_me), Encoding.UTF8.GetBytes(string.Join("\n", Environment.ProcessId, s_name, AppId, lobby, DateTime.UtcNow.Ticks)));
		}

		/// <summary>Null when the user is not signed in.</summary>
		internal static Presence GetPresence(ulong id) => ReadPresence(PresencePath(id));

		static Presence ReadPresence(string path)
		{
			try
			{
				string[] l = File.ReadAllLines(path);
				return new Presence { m_id = ulong.Parse(Path.GetFileName(path)), m_pid = int.Parse(l[0]), m_name = l[1], m_app = uint.Parse(l[2]), m_lobby = ulong.Parse(l[3]), m_entered = long.Parse(l[4]) };
			}
			catch (Exception) { return null; }
		}

		internal static List<Presence> Users() => Directory.GetFiles(Path.Combine(s_dir, "users")).Select(ReadPresence).Where(p => p != null).ToList();

		/// <summary>Signs out the users whose process has ended without doing it.</summary>
		static void Sweep()
		{
			foreach (Presence p in Users())
			{
				try { Process.GetProcessById(p.m_pid).Dispose(); }
				catch (ArgumentException) { File.Delete(PresencePath(p.m_id)); }
			}
		}

		internal static void WriteAtomic(string path, byte[] data)
		{
			string tmp = Path.Combine(Path.GetDirectoryName(path), "." + Path.GetFileName(path) + "." + Environment.ProcessId);
			File.WriteAllBytes(tmp, data);
			File.Move(tmp, path, true);
		}
	}
}
