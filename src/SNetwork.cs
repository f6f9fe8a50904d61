/*
 * Holds the local Steam identity, the list of known players and per-Steam-ID ping records, all
 * stored on the SNetwork singleton and reached through static accessors. OnInit chooses the local
 * Steam ID, registers a callback that accepts incoming P2P session requests, and stores the local
 * build in the local ping record. GetPlayer and GetHost scan the list linearly and return the
 * first match or null. The local player is found lazily and created if absent, and ClearPlayers
 * and LoadPlayers reset the list together with that cached player.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;

public class SNetwork : SSingleton<SNetwork>
{
    /// <summary>
    /// Timing record for one peer. The -float.MaxValue defaults make the elapsed-time getters
    /// return huge values until a send or receive time is stored, and m_build stays -1 until a
    /// build is stored, as OnInit does for the local ID.
    /// </summary>
    public class CPingInfos
    {
        public float m_ping;
        public string m_pingStr;
        public float m_lastTimeSent = -float.MaxValue;
        public float m_lastTimeReceived = -float.MaxValue;
        public int m_build = -1;

        /// <summary>
        /// Measured against SMain.TimeFrame. With the default value the result is about 3.4e38: for
        /// example 10 - (-3.4e38) ≈ 3.4e38.
        /// </summary>
        public float GetTimeSinceSent()
        {
            return SMain.TimeFrame - m_lastTimeSent;
        }

        public float GetTimeSinceReceived()
        {
            return SMain.TimeFrame - m_lastTimeReceived;
        }
    }

    public const UInt64 SteamIdDev = 76561198107938316ul;
    protected Callback<P2PSessionRequest_t> m_callbackP2PSessionRequest;
    public static UInt64 MySteamID { get { return SSingleton<SNetwork>.Inst.m_mySteamId; } }
    public static string MySteamName { get { return SteamFriends.GetPersonaName(); } }
    /// <summary>
    /// True when the current mode is multiplayer. When checkAlsoSoloVisibility is set, a
    /// multiplayer mode whose params have Solo visibility counts as not multi. Example: m_isMulti
    /// true with Solo visibility returns true by default but false with the flag.
    /// </summary>
    public static bool IsMulti(bool checkAlsoSoloVisibility = false) { return SOutgame.Mode != null && SOutgame.Mode.m_isMulti && !(checkAlsoSoloVisibility && SOutgame.Params != null && SOutgame.Params.m_visibility == EParamVisibility.Solo); } // also return true if is multi but params are solo
    /// <summary>
    /// Both IsHost and IsClient need a current lobby, so with no lobby both return false.
    /// </summary>
    public static bool IsHost() { return SNetworkLobbies.CurrentLobby != null && SNetworkLobbies.CurrentLobby.IsHostMe(); }
    public static bool IsClient() { return SNetworkLobbies.CurrentLobby != null && !SNetworkLobbies.CurrentLobby.IsHostMe(); }
    public static List<CPlayer> Players { get { return SSingleton<SNetwork>.Inst.m_players; } }
    private CPlayer m_myPlayer;
    private UInt64 m_mySteamId;
    private List<CPlayer> m_players = new List<CPlayer>();
    private Dictionary<ulong, CPingInfos> m_dicoPings = new Dictionary<ulong, CPingInfos>();

    public static CPlayer GetMyPlayer()
    {
        // On first use after a reset, the cache is filled by scanning the list. The scan does not
        // stop at a match, so if several entries report IsMe the last one wins. If none matches, a
        // new CPlayer for MySteamID is appended, so the result is never null.
        if (SSingleton<SNetwork>.Inst.m_myPlayer == null)
        {
            for (int i = 0; i < SSingleton<SNetwork>.Inst.m_players.Count; i++)
                if (SSingleton<SNetwork>.Inst.m_players[i].IsMe())
                    SSingleton<SNetwork>.Inst.m_myPlayer = SSingleton<SNetwork>.Inst.m_players[i];

            if (SSingleton<SNetwork>.Inst.m_myPlayer == null)
                SSingleton<SNetwork>.Inst.m_players.Add(SSingleton<SNetwork>.Inst.m_myPlayer = new CPlayer(MySteamID));
        }
        return SSingleton<SNetwork>.Inst.m_myPlayer;
    }

    public static CPlayer GetPlayer(UInt64 steamId)
    {
        for (int i = 0; i < SSingleton<SNetwork>.Inst.m_players.Count; i++)
            if (SSingleton<SNetwork>.Inst.m_players[i].m_steamId == steamId)
                return SSingleton<SNetwork>.Inst.m_players[i];
        return null;
    }

    public static CPlayer GetPlayer(CUnitPlayer player)
    {
        for (int i = 0; i < SSingleton<SNetwork>.Inst.m_players.Count; i++)
            if (SSingleton<SNetwork>.Inst.m_players[i].m_unitPlayer == player)
                return SSingleton<SNetwork>.Inst.m_players[i];
        return null;
    }

    public static CPlayer GetPlayerByInstanceId(ushort instanceId)
    {
        for (int i = 0; i < SSingleton<SNetwork>.Inst.m_players.Count; i++)
            if (SSingleton<SNetwork>.Inst.m_players[i].m_unitPlayerId == instanceId)
                return SSingleton<SNetwork>.Inst.m_players[i];
        return null;
    }

    public static CPlayer GetHost()
    {
        for (int i = 0; i < SSingleton<SNetwork>.Inst.m_players.Count; i++)
            if (SSingleton<SNetwork>.Inst.m_players[i].IsHost()) 
                return SSingleton<SNetwork>.Inst.m_players[i];
        return null;
    }

    /// <summary>
    /// Counts only players that both have a unit player and are flagged as in the lobby. Example:
    /// three entries, one without a unit, gives 2.
    /// </summary>
    public static int GetNbPlayersConnected()
    {
        int nb = 0;
        for (int i = 0; i < SSingleton<SNetwork>.Inst.m_players.Count; i++)
            nb += SSingleton<SNetwork>.Inst.m_players[i].HasUnitPlayer() && SSingleton<SNetwork>.Inst.m_players[i].m_isInLobby ? 1 : 0;
        return nb;
    }

    /// <summary>
    /// Creates and stores an empty record on the first request for an ID. Callers therefore get a
    /// non-null record, and repeated calls for the same ID return the same instance.
    /// </summary>
    public static CPingInfos GetPing(ulong steamId)
    {
        if (!SSingleton<SNetwork>.Inst.m_dicoPings.TryGetValue(steamId, out CPingInfos pingInfos))
        {
            CPingInfos newPingInfos = new CPingInfos();
            SSingleton<SNetwork>.Inst.m_dicoPings[steamId] = newPingInfos;
            pingInfos = newPingInfos;
        }
        return pingInfos;
    }

    protected override void OnInit()
    {
        // When G.m_skipSteam is set, the constant SteamIdDev is used and SteamUser is not queried.
        m_mySteamId = (G.m_skipSteam) ? SteamIdDev: SteamUser.GetSteamID().m_SteamID;
        // Keeping the Callback in a field holds a reference to it for the lifetime of the
        // singleton.
        m_callbackP2PSessionRequest = Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequest);
        // Must run after m_mySteamId is assigned, because MySteamID reads that field.
        GetPing(MySteamID).m_build = G.m_versionBuild;
    }

    protected override void OnUpdate() { }

    private void OnP2PSessionRequest(P2PSessionRequest_t data)
    {
        UnityEngine.Debug.Log("- OnP2PSessionRequest (" + data + ") steamIdRemote=" + data.m_steamIDRemote);
        // Accepts the session from whichever user sent the request; no filtering is applied here.
        SteamNetworking.AcceptP2PSessionWithUser(data.m_steamIDRemote);
    }

    internal void ClearPlayers()
    {
        m_players.Clear();
        // Clearing the cache together with the list forces GetMyPlayer to rescan or recreate the
        // local player.
        m_myPlayer = null;
    }

    internal void LoadPlayers(System.IO.BinaryReader r, int build)
    {
        // Lobby presence is not read from the stream. It is carried over by Steam ID from the
        // players that were in the lobby before the reload, and a loaded player whose ID was not
        // among them gets m_isInLobby false.
        List<UInt64> oldSteamIds = new List<UInt64>();
        for (int i = 0; i < m_players.Count; i++)
            if (m_players[i].m_isInLobby)
                oldSteamIds.Add(m_players[i].m_steamId);
        // Stream layout: a 32-bit count, then that many player records, each read by CPlayer.Load
        // with the given build.
        int nbPlayers = r.ReadInt32();
        m_players.Clear();
        m_myPlayer = null;
        for (int i = 0; i < nbPlayers; i++)
        {
            CPlayer player = new CPlayer();
            player.Load(r, build);
            player.m_isInLobby = (oldSteamIds.IndexOf(player.m_steamId) >= 0);
        }
    }
}
