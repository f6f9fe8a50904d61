// Stand-in for Steam: ids, the callback and call-result structs and the enums the game uses.
namespace Steamworks
{
	public struct CSteamID
	{
		public ulong m_SteamID;

		public CSteamID(ulong id) { m_SteamID = id; }

		public bool IsValid() => m_SteamID != 0;

		public static explicit operator CSteamID(ulong id) => new CSteamID(id);

		public static explicit operator ulong(CSteamID id) => id.m_SteamID;

		public override string ToString() => m_SteamID.ToString();
	}

	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint id) { m_AppId = id; }

		public static bool operator ==(AppId_t a, AppId_t b) => a.m_AppId == b.m_AppId;

		public static bool operator !=(AppId_t a, AppId_t b) => a.m_AppId != b.m_AppId;
	}

	public struct CGameID
	{
		AppId_t m_app;

		public CGameID(AppId_t app) { m_app = app; }

		public AppId_t AppID() => m_app;
	}

	public struct FriendGameInfo_t
	{
		public CGameID m_gameID;
		public CSteamID m_steamIDLobby;
	}

	public struct P2PSessionRequest_t { public CSteamID m_steamIDRemote; }

	public struct P2PSessionConnectFail_t { public CSteamID m_steamIDRemote; public byte m_eP2PSessionError; }

	public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }

	public struct LobbyMatchList_t { public uint m_nLobbiesMatching; }

	public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_EChatRoomEnterResponse; }

	public struct LobbyDataUpdate_t { public ulong m_ulSteamIDLobby; public byte m_bSuccess; }

	public struct LobbyChatUpdate_t { public ulong m_ulSteamIDUserChanged, m_ulSteamIDMakingChange; public uint m_rgfChatMemberStateChange; }

	public struct UserStatsReceived_t { }

	public struct GlobalStatsReceived_t { }

	public enum EP2PSend { k_EP2PSendReliable = 2 }

	public enum EP2PSessionError { k_EP2PSessionErrorDestinationNotLoggedIn = 3 }

	public enum ELobbyType { k_ELobbyTypeFriendsOnly = 1, k_ELobbyTypePublic = 2 }

	public enum ELobbyComparison { k_ELobbyComparisonNotEqual = 3 }

	public enum EFriendFlags { k_EFriendFlagImmediate = 4 }

	public enum EResult { k_EResultOK = 1 }

	public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2, k_EChatRoomEnterResponseFull = 4 }

	public enum EChatMemberStateChange { k_EChatMemberStateChangeEntered = 1, k_EChatMemberStateChangeLeft = 2 }

	public enum ENotificationPosition { k_EPositionBottomLeft = 2 }
}
