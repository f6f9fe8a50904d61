// Stand-in for Steam: the local user and their friends, who are the other users signed in on this
// machine, each with the game and lobby their presence names.
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
	public static class SteamUser
	{
		public static CSteamID GetSteamID() => new CSteamID(SteamAPI.s_me);
	}

	public static class SteamFriends
	{
		static List<ulong> s_friends = new List<ulong>();

		public static string GetPersonaName() => SteamAPI.s_name;

		public static int GetFriendCount(EFriendFlags iFriendFlags)
		{
			s_friends = SteamAPI.Users().Select(p => p.m_id).Where(id => id != SteamAPI.s_me).ToList();
			return s_friends.Count;
		}

		/// <summary>The name a signed-in user goes by; "[unknown]" for another.</summary>
		public static string GetFriendPersonaName(CSteamID steamIDFriend) => SteamAPI.GetPresence(steamIDFriend.m_SteamID)?.m_name ?? "[unknown]";

		/// <summary>From the list read by the last GetFriendCount.</summary>
		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) => new CSteamID(s_friends[iFriend]);

		/// <summary>Also for oneself. The lobby is 0 (not valid) outside a lobby.</summary>
		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
		{
			Presence p = SteamAPI.GetPresence(steamIDFriend.m_SteamID);
			pFriendGameInfo = new FriendGameInfo_t { m_gameID = new CGameID(new AppId_t(p?.m_app ?? 0)), m_steamIDLobby = new CSteamID(p?.m_lobby ?? 0) };
			return p != null;
		}

		/// <summary>No overlay: nothing happens.</summary>
		public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID) { }
	}
}
