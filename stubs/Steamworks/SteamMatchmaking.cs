// Stand-in for Steam: lobbies. A lobby's data is a file in the shared folder that any instance can
// read, with the most members it takes in another beside it; its members are the signed-in users
// whose presence names it, in the order they entered. A join is refused when the lobby is gone or full.
// Each frame the instance compares its lobby's members with the last list it saw and posts a
// LobbyChatUpdate_t for every arrival and departure. Every lobby is listed, whatever its type.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class SteamMatchmaking
	{
		internal static ulong s_lobby;
		/// <summary>The members of s_lobby as this instance last saw them.</summary>
		static List<ulong> s_members = new List<ulong>();
		/// <summary>Between JoinLobby and the dispatch of its LobbyEnter_t, packets wait.</summary>
		internal static bool s_entering;
		static readonly List<(string key, string value, ELobbyComparison cmp)> s_filters = new List<(string, string, ELobbyComparison)>();
		static List<ulong> s_found = new List<ulong>();

		static string LobbyPath(ulong id) => Path.Combine(SteamAPI.s_dir, "lobbies", id.ToString());

		static string MaxPath(ulong id) => LobbyPath(id) + ".max";

		static List<ulong> Members(ulong id) => SteamAPI.Users().Where(p => p.m_lobby == id).OrderBy(p => p.m_entered).Select(p => p.m_id).ToList();

		/// <summary>Whether the lobby has members; a lobby without any is deleted.</summary>
		internal static bool Exists(ulong id)
		{
			if (Members(id).Count > 0) return File.Exists(LobbyPath(id));
			File.Delete(LobbyPath(id));
			File.Delete(MaxPath(id));
			return false;
		}

		/// <summary>The most members its creator allowed; no limit when that is not known.</summary>
		static int MaxMembers(ulong id)
		{
			try { return int.Parse(File.ReadAllText(MaxPath(id))); }
			catch (IOException) { return int.MaxValue; }
		}

		static Dictionary<string, string> ReadData(ulong id)
		{
			try
			{
				using BinaryReader r = new BinaryReader(File.OpenRead(LobbyPath(id)));
				Dictionary<string, string> data = new Dictionary<string, string>();
				for (int n = r.ReadInt32(); n > 0; n--) data[r.ReadString()] = r.ReadString();
				return data;
			}
			catch (IOException) { return null; }
		}

		static void WriteData(ulong id, Dictionary<string, string> data)
		{
			MemoryStream stream = new MemoryStream();
			using (BinaryWriter w = new BinaryWriter(stream))
			{
				w.Write(data.Count);
				foreach (KeyValuePair<string, string> kv in data) { w.Write(kv.Key); w.Write(kv.Value); }
			}
			SteamAPI.WriteAtomic(LobbyPath(id), stream.ToArray());
		}

		static void Enter(ulong id)
		{
			SteamAPI.WritePresence(id);
			s_lobby = id;
			s_members = Members(id);
		}

		/// <summary>Posts the changes to the current lobby's members since the last call.</summary>
		internal static void Poll()
		{
			if (s_lobby == 0) return;
			List<ulong> members = Members(s_lobby);
			foreach (ulong u in s_members.Except(members)) ChatUpdate(u, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
			foreach (ulong u in members.Except(s_members)) ChatUpdate(u, EChatMemberStateChange.k_EChatMemberStateChangeEntered);
			s_members = members;
		}

		static void ChatUpdate(ulong user, EChatMemberStateChange change) =>
			Callback<LobbyChatUpdate_t>.Post(new LobbyChatUpdate_t { m_ulSteamIDUserChanged = user, m_ulSteamIDMakingChange = user, m_rgfChatMemberStateChange = (uint)change });

		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			ulong id = 0x0186000000000000UL | (ulong)System.Random.Shared.NextInt64(1, 1L << 40);
			SteamAPI.WriteAtomic(MaxPath(id), System.Text.Encoding.UTF8.GetBytes(cMaxMembers.ToString()));
			Enter(id);
			WriteData(id, new Dictionary<string, string>());
			return CallResult<LobbyCreated_t>.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id });
		}

		/// <summary>Enters the lobby at once if it exists and has room; LobbyEnter_t follows either way, with the answer.</summary>
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			EChatRoomEnterResponse response = EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
			if (Exists(steamIDLobby.m_SteamID))
				response = Members(steamIDLobby.m_SteamID).Count >= MaxMembers(steamIDLobby.m_SteamID) ? EChatRoomEnterResponse.k_EChatRoomEnterResponseFull : EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
			if (response == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
			{
				Enter(steamIDLobby.m_SteamID);
				s_entering = true;
			}
			SteamAPICall_t handle = CallResult<LobbyEnter_t>.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)response });
			SteamAPI.Post(() => s_entering = false);
			return handle;
		}

		public static void LeaveLobby(CSteamID steamIDLobby)
		{
			if (steamIDLobby.m_SteamID != s_lobby) return;
			s_lobby = 0;
			s_members.Clear();
			SteamAPI.WritePresence(0);
			Exists(steamIDLobby.m_SteamID);
		}

		/// <summary>For the next RequestLobbyList only.</summary>
		public static void AddRequestLobbyListStringFilter(string pchKeyToMatch, string pchValueToMatch, ELobbyComparison eComparisonType) =>
			s_filters.Add((pchKeyToMatch, pchValueToMatch, eComparisonType));

		public static SteamAPICall_t RequestLobbyList()
		{
			s_found = Directory.GetFiles(Path.Combine(SteamAPI.s_dir, "lobbies")).Select(f => ulong.TryParse(Path.GetFileName(f), out ulong id) ? id : 0)
				.Where(id => id != 0 && Exists(id) && s_filters.All(f => (GetLobbyData((CSteamID)id, f.key) == f.value) != (f.cmp == ELobbyComparison.k_ELobbyComparisonNotEqual))).ToList();
			s_filters.Clear();
			return CallResult<LobbyMatchList_t>.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)s_found.Count });
		}

		public static CSteamID GetLobbyByIndex(int iLobby) => new CSteamID(s_found[iLobby]);

		public static bool RequestLobbyData(CSteamID steamIDLobby)
		{
			Callback<LobbyDataUpdate_t>.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_bSuccess = (byte)(Exists(steamIDLobby.m_SteamID) ? 1 : 0) });
			return true;
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) =>
			ReadData(steamIDLobby.m_SteamID) is Dictionary<string, string> data && data.TryGetValue(pchKey, out string value) ? value : "";

		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			Dictionary<string, string> data = ReadData(steamIDLobby.m_SteamID);
			if (data == null) return false;
			data[pchKey] = pchValue;
			WriteData(steamIDLobby.m_SteamID, data);
			return true;
		}

		/// <summary>Nothing: the game sets it before it is a member and never reads it back.</summary>
		public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue) { }

		public static int GetNumLobbyMembers(CSteamID steamIDLobby) => steamIDLobby.m_SteamID == s_lobby ? s_members.Count : 0;

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) => new CSteamID(s_members[iMember]);
	}
}
