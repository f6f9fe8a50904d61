/*
 * Buffers outgoing and incoming Steam P2P traffic, keyed by remote Steam id, and routes each
 * incoming record to a message handler. OnInit must run first: it finds every concrete
 * SMessageBase subclass by reflection and fills the id-to-handler table used when reading.
 * ReceiveAllMessages drains all available packets into the scratch buffer under key 1 and splits
 * each packet into records of an id byte, an optional int size and a body. SendAllMessages flushes
 * every other buffer that holds bytes as one reliable packet per remote id, then rewinds it.
 */
using Steamworks;
using System.Collections.Generic;
using UnityEngine;

public class SNetworkMessages : SSingleton<SNetworkMessages>
{
    protected Callback<P2PSessionConnectFail_t> m_callbackSendFail;

    protected static Dictionary<ulong, CBuffer> m_dicoBuffers = new Dictionary<ulong, CBuffer>();
    /// <summary>
    /// Indexed by message id; 255 slots cover ids 0 to 254, so id 255 is rejected by the bounds
    /// check when reading.
    /// </summary>
    SMessageBase[] m_listMessages = new SMessageBase[255];

    /// <summary>
    /// Creates the buffer for a remote id on first use and keeps it in the static dictionary. Keys
    /// 0 and 1 are never sent by SendAllMessages; key 1 serves as the receive buffer.
    /// </summary>
    internal CBuffer GetBuffer(ulong steamIdRemote = 0u, bool resetPos = false)
    {
        CBuffer buffer = null;
        m_dicoBuffers.TryGetValue(steamIdRemote, out buffer);
        if (buffer == null)
        {
            CBuffer newBuffer = new CBuffer();
            m_dicoBuffers[steamIdRemote] = newBuffer;
            buffer = newBuffer;
        }
        if (resetPos)
        {
            buffer.m_pos = 0;
        }
        return buffer;
    }

    internal void ReceiveAllMessages()
    {
        if (G.m_skipSteam)
        {
            return;
        }
        // In a solo game the packet queue is left unread.
        if (SGame.Playing && !SNetwork.IsMulti())
        {
            return;
        }
        SDebug.BeginFPS("\tSNetworkMessages.IsP2PPacketAvailable");
        uint packetSize = 0u;
        while (SteamNetworking.IsP2PPacketAvailable(out packetSize))
        {
            CBuffer msg = GetBuffer(1u, true);
            CSteamID sender;
            SDebug.BeginFPS("\tSNetworkMessages.ReadP2PPacket");
            bool read = SteamNetworking.ReadP2PPacket(msg.m_data, (uint)msg.m_data.Length, out packetSize, out sender);
            SDebug.EndFPS("\tSNetworkMessages.ReadP2PPacket");
            if (read)
            {
                while (msg.m_pos < packetSize)
                {
                    // A bad id or bad size stops reading the rest of this packet, since later
                    // record boundaries can no longer be found.
                    byte messageId = msg.m_data[msg.m_pos++];
                    SMessageBase message = (messageId < m_listMessages.Length) ? m_listMessages[messageId] : null ;
                    if (message == null)
                    {
                        Debug.LogWarning("- Network: received a non-existant message (id=" + messageId + ") from " + sender);
                        break;
                    }
                    // A negative GetBodySize means the body length is written as an int right
                    // after the id byte.
                    int bodySize = (message.GetBodySize() < 0) ? msg.ReadInt() : message.GetBodySize();
                    // The long cast keeps pos plus size from overflowing. Example: pos 10, size
                    // 20, packetSize 25 gives 30 > 25, so the record is rejected.
                    if (bodySize < 0 || (long)msg.m_pos + bodySize > packetSize)
                    {
                        Debug.LogWarning("- Network: received a message with invalid size (id=" + messageId + " size=" + bodySize + " packetSize=" + packetSize + ") from " + sender);
                        break;
                    }
                    if (message.IsTraced())
                    {
                        // The header is logged as 5 bytes when the size is read from the packet,
                        // else 1 for the id alone.
                        Debug.Log("\t\t●← " + Time.realtimeSinceStartup + " " + message.ToString() + "(" + messageId +"|"+ message.MessageId + ") from " + sender + " (size=" + ((message.GetBodySize() < 0) ? 5 : 1) + "+" + bodySize + " frame=" + Time.frameCount + ")");
                    }
                    int posBeforeReading = msg.m_pos;
                    if(message.IsMessageOnlyInLobby() && SNetworkLobbies.CurrentLobby == null)
                    {
                        Debug.Log("- Network: Skip message because we are not in a lobby. sender=" + (((ulong)sender) % 1000) + " message=" + message);
                    }
                    else
                    {
                        CPlayer senderPlayer = SNetwork.GetPlayer((ulong)sender);
                        // Senders with no CPlayer entry are still handled; only banned players are
                        // ignored.
                        if (senderPlayer == null || !senderPlayer.m_isBanned)
                        {
                            message.OnReceivedBase((ulong)sender, msg, (uint)(msg.m_pos + bodySize));
                        }
                    }
                    // Jumping by the declared size keeps the next record aligned even if the
                    // handler read more or fewer bytes.
                    msg.m_pos = posBeforeReading + bodySize;
                }
            }
        }
        SDebug.EndFPS("\tSNetworkMessages.IsP2PPacketAvailable");
    }

    internal void SendAllMessages()
    {
        Dictionary<ulong, CBuffer>.Enumerator iter = m_dicoBuffers.GetEnumerator();
        while (iter.MoveNext())
        {
            ulong steamIdTarget = iter.Current.Key;
            CBuffer buffer = iter.Current.Value;
            if (steamIdTarget == 0u || steamIdTarget == 1u || buffer.m_pos == 0)
            {
                continue;
            }
            SDebug.BeginFPS("\tSNetworkMessages.SendP2PPacket");
            bool sent = SteamNetworking.SendP2PPacket((CSteamID)steamIdTarget, buffer.m_data, (uint)buffer.m_pos, EP2PSend.k_EP2PSendReliable);
            if(!sent)
            {
                Debug.Log("############# FAIL TO SEND P2P PACKET to "+steamIdTarget+" size="+buffer.m_pos);
            }
            // The buffer is rewound even after a failed send, so that data is dropped.
            buffer.m_pos = 0;
        }
        // Buffer 0 is skipped by the loop but still rewound every flush.
        GetBuffer(0u, true);
    }

    protected override void OnInit()
    {
        m_callbackSendFail = Callback<P2PSessionConnectFail_t>.Create(OnSendFail);

        string strMes = "- Network messages registered:\n";
        System.Reflection.Assembly assembly = System.Reflection.Assembly.GetCallingAssembly();
        System.Type[] types = assembly.GetTypes();
        // Ids are handed out in the order GetTypes returns, starting at 1, to messages whose id is
        // still 0; preset ids are kept as they are.
        byte curId = 0;
        foreach (System.Type type in types)
        {
            if (type.IsSubclassOf(typeof(SMessageBase)) && !type.IsAbstract)
            {
                System.Reflection.PropertyInfo prop = type.GetProperty("Inst", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public
                                                                              | System.Reflection.BindingFlags.FlattenHierarchy);
                SMessageBase message = prop.GetGetMethod().Invoke(null, null) as SMessageBase;
                if(message.MessageId==0u)
                    message.MessageId = ++curId;
                m_listMessages[message.MessageId] = message;
                strMes += message.MessageId + ": " + message + "\n";
            }
        }
        Debug.Log(SDebug.Tabs + strMes);
    }

    private void OnSendFail(P2PSessionConnectFail_t param)
    {
        Debug.LogWarning("SNetworkMessages.OnSendFail param=" + (EP2PSessionError)param.m_eP2PSessionError + " " + param.m_steamIDRemote + " " + param.ToString());
    }

    protected override void OnUpdate()
    {
    }
}
