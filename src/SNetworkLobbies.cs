using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using NeighAlgos;
using System.IO;
using MoonSharp.Interpreter;

/// <summary>
/// Singleton owning the current lobby and the list of browsed lobbies, wired to Steam matchmaking
/// call results and callbacks registered in OnInit.
/// </summary>
public class SNetworkLobbies : SSingleton<SNetworkLobbies>
{
    protected CallResult<LobbyCreated_t> m_callbackCreateLobby;
    protected CallResult<LobbyMatchList_t> m_callbackRequestLobbyList;
    protected CallResult<LobbyEnter_t> m_callbackLobbyEntered;
    protected Callback<LobbyDataUpdate_t> m_callbackDataUpdated;
    protected Callback<LobbyChatUpdate_t> m_callbackChatUpdate;

    private CLobby m_currentLobby;
    private float m_lastTimeLobbyDetailsUpdated;


    
    public static CLobby CurrentLobby
    {
        get { return Inst.m_currentLobby; }
    }

    private List<CLobby> m_lobbies = new List<CLobby>();
    public static List<CLobby> Lobbies
    {
        get { return Inst.m_lobbies; }
    }



    /// <summary>
    /// Invisible games never create a lobby; any other visibility that is not eVisible falls back
    /// to a friends-only lobby.
    /// </summary>
    internal void CreateLobby()
    {
        if(SOutgame.Params.m_visibility==E_Visibility.eInvisible)
        {
            return;
        }

        Debug.Log("- Network: Create Lobby (max "+SOutgame.Params.m_nbPlayersMax+" players)...");
        
        //ELobbyType contrôle la visibilité : eLobbyTypePrivate fait que le lobby créé est visible SSEULEMENT par les amis du créateur (avec qui appel à InviteUserToLobby a été fait)
        //Le lobby ne sera donc pas visible par les amis du créateur qui l'ont en simple ami (et pas en ami de jeu)
        //Idéalement, il faudrait utiliser eLobbyTypePrivateUnique afin de faire apparaître le lobby, mais :
        /*
        La doc (https://partner.steamgames.com/doc/api/ISteamMatchmaking#ELobbyType) indique :
        "eLobbyTypePrivateUnique: This lobby will never busy out a user's one free joinable presence slot, which enables a user to be in a free public lobby in addition to a number of non-public lobbies. 
        Only one of these lobbies may exist per unique set of members, and attempting to create a second with the same members will fail.
        A "set of members" is the same regardless of ordering, and lobby types other than eLobbyTypePrivateUnique will be considered a different set.
        For example, two users could then create two different eLobbyTypePrivateUnique lobbies, but three users would only be able to create one, and so would two users in combination with a lobby type other than eLobbyTypePrivateUnique.
        This is useful for groups that want to be able to have a general online chat presence while having a seperate more private chat for a particular game, without having to manage having their presence change in order to indicate a different mode of online activity."
        Du coup, cela ne fonctionne pas dans ce cas : https://steamcommunity.com/discussions/forum/1/135512191541392265/
        */

        SteamAPICall_t handle = SteamMatchmaking.CreateLobby(SOutgame.Params.m_visibility==E_Visibility.eVisible ? ELobbyType.k_ELobbyTypePublic : ELobbyType.k_ELobbyTypeFriendsOnly, SOutgame.Params.m_nbPlayersMax);
        // The result arrives later in OnCreateLobby; the lobby is not current until then.
        m_callbackCreateLobby.Set(handle);
    }

    internal void JoinLobby(CLobby lobby)
    {
        Debug.Log("- Network: Join Lobby...");
        // Any current lobby is left first, so a client is never in two lobbies and a host tells
        // everyone to quit before moving.
        CloseLobby();

        SteamAPICall_t handle = SteamMatchmaking.JoinLobby((CSteamID)lobby.m_lobbyId);
        m_callbackLobbyEntered.Set(handle);
        // Member data is set right after the join request, before OnLobbyEntered has confirmed the
        // join.
        SteamMatchmaking.SetLobbyMemberData((CSteamID)lobby.m_lobbyId, "Build", G.m_versionBuild.ToString()); // Je le fais de nouveau pour être sûr
    }

    /// <summary>
    /// Same as the overload above but without setting the Build member data.
    /// </summary>
    internal void JoinLobby(ulong lobbyId)
    {
        Debug.Log("- Network: Join Lobby " + lobbyId + "...");
        CloseLobby();

        SteamAPICall_t handle = SteamMatchmaking.JoinLobby((CSteamID)lobbyId);
        m_callbackLobbyEntered.Set(handle);
    }

    /// <summary>
    /// The "Mode" filter only applies to this one request; Steam clears list filters after each
    /// RequestLobbyList call.
    /// </summary>
    internal void RequestLobbies()
    {
        if(SOutgame.IsModeCustom())
        {
            SteamMatchmaking.AddRequestLobbyListStringFilter("Mode", "Multi", ELobbyComparison.k_ELobbyComparisonNotEqual); // Le mode n'est pas petit monde ou test
        }

        //On demande désormais tous les lobbies trouvés avec la condition que sois l'hôte du lobby, soit un ami de l'hôte du lobby, soit un ami d'un des joueur du lobby
        Debug.Log("- Network: RequestLobbbies() with mode isCustomGame=" + SOutgame.IsModeCustom());
        SteamAPICall_t handle = SteamMatchmaking.RequestLobbyList();
        m_callbackRequestLobbyList.Set(handle);
    }

    /// <summary>
    /// A host broadcasts "/allquitlobby" so every member leaves, while a client only leaves
    /// locally. With no current lobby, nothing happens.
    /// </summary>
    internal void CloseLobby()
    {
        if (CurrentLobby != null)
        {
            Debug.Log("- Network: CloseLobby()");
            if (SNetwork.IsHost())
            {
                SScreenHudChat.AddChatMessage_Networked("/allquitlobby");
            }
            else
            {
                QuitLobby_Local();
            }
        }
    }

    /// <summary>
    /// Precondition: m_currentLobby must be non-null, since its id is read before anything is
    /// cleared.
    /// </summary>
    internal void QuitLobby_Local()
    {
        Debug.Log("- Network: QuitLobby()");
        SteamMatchmaking.LeaveLobby((CSteamID)m_currentLobby.m_lobbyId);

        SNetwork.Inst.ClearPlayers();
        Lobbies.Clear();
        m_currentLobby = null;
    }

    internal void RefreshLobby(ulong lobbyId)
    {
        SteamMatchmaking.RequestLobbyData((CSteamID)lobbyId);
    }

    internal string GetPlayersListDebug()
    {
        List<CPlayer> players = SNetwork.Players;
        string debugList = ((CurrentLobby!=null) ? SteamMatchmaking.GetNumLobbyMembers((CSteamID)CurrentLobby.m_lobbyId).ToString() : "-") + "/" + players.Count + " players connected:";
        for (int i = 0; i < players.Count; i++)
        {
            debugList += "\n * " + i + ":" + players[i].m_steamId + " isInLobby=" + players[i].m_isInLobby + " host=" + players[i].IsHost() + " me=" + players[i].IsMe() + " unitId=" + players[i].m_unitPlayerId + "-" + ((players[i].m_unitPlayer!=null) ? players[i].m_unitPlayer.Id.ToString() : "x") + " build=" + SNetwork.GetPing(players[i].m_steamId).m_build + " ping=" + SNetwork.GetPing(players[i].m_steamId).m_ping + " name=[" + players[i].m_name + "]";
        }
        debugList += "\nLobby=" + CurrentLobby + ((CurrentLobby != null) ? " LobbyId=" + CurrentLobby.m_lobbyId + " HostId=" + CurrentLobby.HostId : "");
        return debugList;
    }



    protected override void OnInit()
    {
        m_callbackCreateLobby = CallResult<LobbyCreated_t>.Create(OnCreateLobby);
        m_callbackRequestLobbyList = CallResult<LobbyMatchList_t>.Create(OnLobbyRequested);
        m_callbackLobbyEntered = CallResult<LobbyEnter_t>.Create(OnLobbyEntered);
        m_callbackDataUpdated = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdated);
        m_callbackChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
    }


    float m_lastTimePingSent = -1.0f;
    /// <summary>
    /// While the lobby screen is active, at most one host ping goes out per 0.1s tick; the break
    /// stops the scan, so later lobbies wait for later ticks.
    /// </summary>
    protected override void OnUpdate()
    {
        //Ping des lobbies
        if (SSingletonScreen<SScreenLobbies>.Inst.IsActive(true))
        {
            if (Time.time > m_lastTimePingSent + 0.1f)
            {
                m_lastTimePingSent = Time.time;
                for (int i = 0; i < m_lobbies.Count; i++)
                {
                    SNetwork.CPingInfos ping = SNetwork.GetPing(m_lobbies[i].HostId);
                    float timeSinceLastPingSent = ping.GetTimeSinceSent();
                    // A host is pinged again only once 3s have passed since its last ping.
                    if (timeSinceLastPingSent > CLobby.PingRefreshTime)
                    {
                        ping.m_lastTimeSent = SMain.TimeFrame;
                        SMessageSingleton<SMessagePing2>.Inst.Send(m_lobbies[i].m_gameParams.m_hostId, Time.realtimeSinceStartup); // Ping only host
                        break; // 1 ping at a time to avoid network saturation
                    }

                    float timeSinceLastUpdateRequested = SMain.TimeFrame - m_lobbies[i].m_lastTimeUpdatedRequested;
                    // Refresh when the host has been silent for over 4s and no refresh was asked
                    // in 5s, or in any case every 10s.
                    if ((ping.GetTimeSinceReceived() > 4.0f && timeSinceLastUpdateRequested > CLobby.DataRefreshTimeIfNoPing) || SMain.TimeFrame > m_lobbies[i].m_lastTimeUpdatedRequested + CLobby.DataRefreshTime)
                    {
                        m_lobbies[i].m_lastTimeUpdatedRequested = SMain.TimeFrame;
                        Debug.Log("- Network: Request lobby refresh (" + m_lobbies[i].m_lobbyId % 10000+"."+ m_lobbies[i].HostId % 1000 + ") because ping not received for " + SMisc.Round(ping.GetTimeSinceReceived(),2) + "s and refresh not requested for "+SMisc.Round(timeSinceLastUpdateRequested,2)+"s...");
                        RefreshLobby(m_lobbies[i].m_lobbyId);
                    }
                }
            }
        }

        // Requête sur le nombre de joueurs
        if (SNetwork.IsMulti() && SNetwork.IsHost() && SGame.Playing && m_currentLobby != null)
        {
            if (Time.time > m_lastTimeLobbyDetailsUpdated + 5.0f)
            {
                m_lastTimeLobbyDetailsUpdated = Time.time;
                // The value is one more than the nights survived, so 0 nights survived shows as
                // day 1.
                SteamMatchmaking.SetLobbyData((CSteamID)m_currentLobby.m_lobbyId, "NbDays", (GVars.m_nbNightsSurvived + 1).ToString());
                SteamMatchmaking.SetLobbyData((CSteamID)m_currentLobby.m_lobbyId, "NbPlayers", SNetwork.GetNbPlayersConnected() + "/" + SOutgame.Params.m_nbPlayersMax);
            }
        }
    }

    /// <summary>
    /// Stores the full params (serialized and then Base64-encoded), the mode name and the build as
    /// lobby data, so browsers can rebuild the settings without joining.
    /// </summary>
    private void OnCreateLobby(LobbyCreated_t data, bool bIOFailure)
    {
        ulong lobbyId = data.m_ulSteamIDLobby;
        Debug.Log("- Network: OnCreateLobby() lobbyId=" + lobbyId + " bIOFailure=" + bIOFailure);
        if (bIOFailure || data.m_eResult != EResult.k_EResultOK)
        {
            return;
        }

        // Save all params in the lobby
        string paramsStr = Convert.ToBase64String(SMisc.Serialize_Dynamic(SOutgame.Params, SDataLua.GetDescParamsCopy(true)));
        SteamMatchmaking.SetLobbyData((CSteamID)lobbyId, "GameParams", paramsStr);
        SteamMatchmaking.SetLobbyData((CSteamID)lobbyId, "Mode", SOutgame.Mode.m_name);
        SteamMatchmaking.SetLobbyData((CSteamID)lobbyId, "Build", G.m_versionBuild.ToString());

        // Save lobby params
        m_currentLobby = UpdateLobbyData(lobbyId);
        UpdatePlayerList();
    }

    private void OnLobbyEntered(LobbyEnter_t data, bool bIOFailure)
    {
        ulong lobbyId = data.m_ulSteamIDLobby;
        Debug.Log("- Network: OnLobbyEntered() lobbyId=" + lobbyId);
        if (bIOFailure || data.m_EChatRoomEnterResponse != (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            return;
        }
        m_currentLobby = UpdateLobbyData(lobbyId);
        // A host also receives OnLobbyEntered after creating a lobby, so skipping it here avoids a
        // second UpdatePlayerList.
        if(m_currentLobby!=null && !m_currentLobby.IsHostMe()) // On ne trigger pas SOutgame.UpdatePlayerList() si on est l'hôte puisque OnCreateLobby l'a déjà fait
        {
            UpdatePlayerList();
        }
    }

    /// <summary>
    /// Every lobby refreshed in this call gets the current TimeFrame stamp, and the RemoveAll below
    /// drops any lobby not seen in this result.
    /// </summary>
    private void OnLobbyRequested(LobbyMatchList_t lobbyList, bool bIOFailure)
    {
        for (int i = 0; i < lobbyList.m_nLobbiesMatching; i++)
        {
            UpdateLobbyData((ulong)SteamMatchmaking.GetLobbyByIndex(i));
        }

        // On ajoute aussi aux résultats de la recherche de lobbies ceux des amis sur lesquels on n'a pas encore reçu de lobbies
        int nbFriends = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
        for (int iFriend = 0; iFriend < nbFriends; iFriend++)
        {
            ulong friendId = (ulong)SteamFriends.GetFriendByIndex(iFriend, EFriendFlags.k_EFriendFlagImmediate);
            UpdateLobbyOfFriendIFP(friendId);
        }
        // Our own lobby is checked too, so it stays listed when the search results leave it out.
        UpdateLobbyOfFriendIFP(SNetwork.MySteamID);

        // Remove not updated lobbies
        Lobbies.RemoveAll(x => x.m_lastTimeUpdated != SMain.TimeFrame);

        Debug.Log("- Network: OnLobbyRequested() (current=" + ((CurrentLobby != null) ? CurrentLobby.m_lobbyId : 0) + ", nbFound=" + Lobbies.Count + "/" + lobbyList.m_nLobbiesMatching + ")");
    }

    private void OnLobbyDataUpdated(LobbyDataUpdate_t data)
    {
        ulong lobbyId = data.m_ulSteamIDLobby;
        Debug.Log("- Network: OnLobbyDataUpdated (" + lobbyId + ") success=" + data.m_bSuccess);
        // A failed data request means the lobby is gone, so it is dropped from the list.
        if (data.m_bSuccess != 0)
        {
            UpdateLobbyData(lobbyId);
        }
        else
        {
            Debug.Log("- Network: Remove LobbyId " + lobbyId);
            Lobbies.RemoveAll(x => x.m_lobbyId == lobbyId);
        }
    }

    private void OnLobbyChatUpdate(LobbyChatUpdate_t data)
    {
        Debug.Log("- Network: OnLobbyChatUpdate (making=" + (data.m_ulSteamIDMakingChange%1000) + " changed=" + (data.m_ulSteamIDUserChanged%1000) + " state=" + (EChatMemberStateChange)data.m_rgfChatMemberStateChange + "). NbConnected=" + SNetwork.GetNbPlayersConnected());

        // The count is taken before the list refresh so the host can rescale monster HP from the
        // old count to the new one.
        int oldNbPlayers = SNetwork.GetNbPlayersConnected();
        UpdatePlayerList();
        if(oldNbPlayers!=SNetwork.GetNbPlayersConnected() && SNetwork.IsHost())
        {
            UpdateUnitsHPAfterNbPlayersChanged(oldNbPlayers, SNetwork.GetNbPlayersConnected());
        }
    }

    /// <summary>
    /// Adds the lobby a friend is in, but only if that friend is playing this same app; the lobby
    /// is flagged as having a friend in it.
    /// </summary>
    void UpdateLobbyOfFriendIFP(ulong friendId)
    {
        FriendGameInfo_t gameInfos;
        bool isPlayingGame = SteamFriends.GetFriendGamePlayed((CSteamID)friendId, out gameInfos);
        if (isPlayingGame && gameInfos.m_steamIDLobby.IsValid() && gameInfos.m_gameID.AppID() == SteamUtils.GetAppID())
        {
            SteamMatchmaking.RequestLobbyData(gameInfos.m_steamIDLobby);
            UpdateLobbyData((ulong)gameInfos.m_steamIDLobby, true);
        }
    }

    /// <summary>
    /// Returns null, leaving the list untouched, for lobbies without GameParams or whose mode does
    /// not match the current custom/non-custom mode. An empty Mode counts as "Multi".
    /// </summary>
    CLobby UpdateLobbyData(ulong lobbyId, bool isFriendIn=false)
    {
        // Une requête pour récupérer les paramètres de la parties
        string paramsStr = SteamMatchmaking.GetLobbyData((CSteamID)lobbyId, "GameParams");
        if (paramsStr == string.Empty)
        {
            return null;
        }

        string modStr = SteamMatchmaking.GetLobbyData((CSteamID)lobbyId, "Mode");
        if (!SOutgame.IsModeCustom() && modStr != string.Empty && modStr != "Multi"){
            return null;
        }
        else if (SOutgame.IsModeCustom() && (modStr == string.Empty || modStr == "Multi"))
        {
            return null;
        }
        string nbDaysStr = SteamMatchmaking.GetLobbyData((CSteamID)lobbyId, "NbDays");
        string nbPlayersStr = SteamMatchmaking.GetLobbyData((CSteamID)lobbyId, "NbPlayers");


        // Add lobby to list if not already in list (probably because we created it or joined it)
        CLobby lob = m_lobbies.Find(x => x.m_lobbyId == lobbyId);
        if (lob == null)
        {
            m_lobbies.Add( lob = new CLobby { m_lobbyId = lobbyId } );
        }
        lob.m_modName = (modStr != string.Empty) ? modStr : "Multi";
        // A fresh copy of the default params is taken first, so fields missing from the serialized
        // data keep their defaults.
        lob.m_gameParams = SDataLua.GetDescParamsCopy(true);
        lob.m_nbDays = nbDaysStr;
        lob.m_nbPlayers = nbPlayersStr;
        bool deserialize = SMisc.Deserialize_Dynamic(Convert.FromBase64String(paramsStr), lob.m_gameParams);
        SMisc.Assert(deserialize);
        lob.m_isFriendIn = isFriendIn;
        lob.m_lastTimeUpdated = SMain.TimeFrame;
        Debug.Log("- Network: Refresh lobby " + lobbyId % 10000 + "." + lob.HostId % 1000 + ": hostName=" + lob.m_gameParams.m_hostName + " nbDays=" + nbDaysStr + " nbPlayers=" + nbPlayersStr + " build=" + SNetwork.GetPing(lob.HostId).m_build + " creative=" + lob.m_gameParams.m_startCheated);

        // Post traitement des params de la partie
        FieldInfo[] fields = lob.m_gameParams.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        lob.m_customParams = string.Empty;
        CParams defaultParams = SDataLua.GetDescParamsCopy(true);
        if (lob.m_gameParams.m_startCheated)
        {
            lob.m_customParams += "CreativeMode ";
        }
        if (lob.m_gameParams.m_eventsActive)
        {
            lob.m_customParams += "HazardousEvents ";
        }
        // Lists every public field that differs from the defaults, leaving out fields marked
        // NonUserParam, as "name=value " pairs.
        for (int iField = 0; iField < fields.Length; iField++)
        {
            object val = fields[iField].GetValue(lob.m_gameParams);
            object valDef = fields[iField].GetValue(defaultParams);
            if (!valDef.Equals(val))
            {
                if (Array.Find(fields[iField].GetCustomAttributes(true), x => x is NonUserParam) == null)
                {
                    string name = fields[iField].Name;
                    lob.m_customParams += CParams.Remove_m_(name) + "=" + val.ToString() + " ";
                }
            }
        }
        return lob;
    }



    internal void UpdatePlayerList()
    {
        if (m_currentLobby != null)
        {
            List<CPlayer> players = SNetwork.Players;

            // Remembers who was already in the lobby so OnPlayerJoinLobby fires once per arrival
            // and not on every refresh.
            List<ulong> playersWereInLobby = new List<ulong>();
            for (int j = 0; j < players.Count; j++)
            {
                if (players[j].m_isInLobby)
                {
                    playersWereInLobby.Add(players[j].m_steamId);
                }
                players[j].m_isInLobby = false;
            }

            int nbMembers = SteamMatchmaking.GetNumLobbyMembers((CSteamID)m_currentLobby.m_lobbyId);
            for (int iMember = 0; iMember < nbMembers; iMember++)
            {
                ulong steamId = (ulong)SteamMatchmaking.GetLobbyMemberByIndex((CSteamID)m_currentLobby.m_lobbyId, iMember);
                // Ids of 10 or below are not real members and are skipped.
                if (steamId <= 10)
                {
                    Debug.LogWarning("Warning: player with steamId=" + steamId + " found");
                    continue;
                }
                // Banned members stay in the Steam lobby but have their P2P session closed and are
                // not registered.
                if(m_bannedPlayersId.Contains(steamId))
                {
                    SteamNetworking.CloseP2PSessionWithUser((CSteamID)steamId); // Here is the code to kick / ban
                    continue;
                }
                int playerIndex = players.FindIndex(x => x.m_steamId == steamId);
                CPlayer player = (playerIndex < 0) ? null : players[playerIndex];
                bool alreadyRegistered = (player != null);
                if (!alreadyRegistered)
                {
                    // A new player's index in the list later becomes its unit id on the host, so
                    // the list order must stay stable.
                    playerIndex = players.Count;
                    players.Add(player = new CPlayer(steamId));
                }
                player.m_isInLobby = true;
                if (!player.IsMe() && !playersWereInLobby.Contains(player.m_steamId)) // playersWereInLobby contains the players for which we already have sent the unitId to other players, so we don't re-send it
                {
                    OnPlayerJoinLobby(player, playerIndex, alreadyRegistered);
                }
            }

            Debug.Log("- Network: " + GetPlayersListDebug());

            // When host is no more here, we kick client
            if (SNetwork.IsClient() && !SNetwork.GetHost().m_isInLobby)
            {
                SGameStartEnd.QuitGame(closeLobby: true);
                SScreenHome.Inst.Activate(false);
                SScreenLobbies.Inst.Activate(false);
            }
        }
    }

    /// <summary>
    /// Only the host acts here. It sends the newcomer start infos, all units, mode rules and infos
    /// for every player, and sends the newcomer's infos to every other player.
    /// </summary>
    private void OnPlayerJoinLobby(CPlayer newPlayer, int playerIndex, bool alreadyRegistered)
    {
        if (SNetwork.IsHost())
        {
            Debug.Log("- Network: OnPlayerJoinLobby(steamId=" + newPlayer.m_steamId + " playerIndex=" + playerIndex + " unitId=" + newPlayer.m_unitPlayerId + ")");
            newPlayer.m_unitPlayerId = (ushort)playerIndex; // Set unitId

            // Send start infos to only new player
            SMessageSingleton<SMessageStartInfos>.Inst.Send(newPlayer.m_steamId);

            // Send units poses to only new player
            for (int k = 0; k < SUnits.Units.Count; k++)
            {
                CUnit unit = SUnits.Units[k];
                // The host's own local player is sent as a plain player unit, so the newcomer does
                // not treat it as local.
                SMessageSingleton<SMessageSpawnUnit>.Inst.Send(unit.UDesc == GUnits.playerLocal ? GUnits.player : unit.UDesc, unit.Pos, unit.Id, newPlayer.m_steamId);
            }

            // Send game rules to new client
            SOutgame.Mode.OnClientJoinGame(newPlayer, alreadyRegistered);

            // Send players infos to only new player
            for (int i = 0; i < SNetwork.Players.Count; i++)
            {
                if (SNetwork.Players[i].m_isInLobby)
                {
                    SMessageSingleton<SMessagePlayerInfos>.Inst.Send(newPlayer, SNetwork.Players[i].m_steamId);
                    if (SNetwork.Players[i] != newPlayer)
                    {
                        SMessageSingleton<SMessagePlayerInfos>.Inst.Send(SNetwork.Players[i], newPlayer.m_steamId);
                    }
                }
            }

            // Send camera format to only new player
            SMessageSingleton<SMessageCamFormat>.Inst.Send();

            // Notify other players of this player join
            SScreenHudChat.AddChatMessage_Networked("/system CHAT_NEW_PLAYER|" + newPlayer.m_name);

            // Notify other players of build difference between me and new player
            int buildOther = SNetwork.GetPing(newPlayer.m_steamId).m_build;
            int buildMe = SNetwork.GetPing(SNetwork.MySteamID).m_build;
            if (buildOther != buildMe)
            {
                SScreenHudChat.AddChatMessage_Networked("/system CHAT_NEW_PLAYER_WARNING|" + newPlayer.m_name + "|"+buildOther+"|"+buildMe);
            }
        }
    }

    /// <summary>
    /// Keeps each monster's HP ratio. Example: 50 HP out of a new max of 150, where the old max was
    /// 100, becomes 50*150/100 = 75. The integer math truncates.
    /// </summary>
    void UpdateUnitsHPAfterNbPlayersChanged(int oldNb, int newNb)
    {
        for (int iUnit=0; iUnit<SUnits.Units.Count; iUnit++)
        {
            CUnitMonster monster = SUnits.Units[iUnit] as CUnitMonster;
            if(monster!=null)
            {
                // The multiply comes before the divide, so the ratio is not truncated to zero
                // first.
                monster.SetHp((monster.GetHp() * monster.GetHpMax())/monster.UDesc.GetHpMax(oldNb));
            }
        }
        SMessageSingleton<SMessageUnitsPos>.Inst.Send(true); // Force HP from host to gest
    }

    List<ulong> m_bannedPlayersId = new List<ulong>();
    /// <summary>
    /// Bans by display name; the first player with that name is picked. If the name is not found,
    /// only a log line is written.
    /// </summary>
    internal void AddBannedPlayer(string arg)
    {
        CPlayer player = SNetwork.Players.Find(x => x.m_name == arg);
        if (player != null)
        {
            m_bannedPlayersId.Add(player.m_steamId);
            player.m_isBanned = true;
            if(SOutgame.Params.m_banGiveLootToHost)
            {
                foreach (CStack stack in player.m_inventory.Items)
                {
                    SNetwork.GetHost().m_inventory.AddToInventory(stack.m_item, stack.m_nb, false, true);
                }
                player.m_inventory.CleanAll();
            }
        }
        Debug.Log("- Add player to banned list: " + arg + " " + ((player != null) ? (player.m_steamId + " " + player.m_name) : " (not found)"));
    }
}
