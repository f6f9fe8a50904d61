/*
 * Defines three singleton network messages. Each writes its data into m_buffer between Send_Start
 * and Send_End, and OnReceived reads it back in the same order. One copies a single world grid
 * cell (flags, content id and content HP), one starts a meteor from a packed start and
 * destination, and one carries chat text or slash commands. Reads must mirror writes field for
 * field, because the buffer holds no tags saying which field comes next.
 */
using System;
using UnityEngine;

// Message sent to all when a block has been updated
public class SMessageOneBlock : SMessageSingleton<SMessageOneBlock>
{
    // ---------------------------------------------------------------------------
    // SMessageBase

	public SMessageOneBlock() { }

    /// <summary>
    /// Fixed body size in bytes: a ushort2 position (two 2-byte values), the 4-byte uint flags,
    /// then two 2-byte ushorts. 4 + 4 + 2 + 2 = 12, matching the four writes in Send.
    /// </summary>
    public override int GetBodySize() { return 4 + 4 + 2 + 2; } // 4 for pos, 4 for flags, 2 for content, 2 for HP (no need to specify ground)

    public override bool IsTraced() { return true; }

    public void Send(ushort2 pos)
    {
        // Passes 0 as the target, the value SMessageChat documents as a broadcast, so every peer
        // receives the cell.
        Send_Start(0);
		m_buffer.WriteUShort2(pos);
        m_buffer.WriteUInt(SWorld.Grid[pos.x, pos.y].m_flags);
        m_buffer.WriteUShort(SWorld.Grid[pos.x, pos.y].m_contentId);
        m_buffer.WriteUShort(SWorld.Grid[pos.x, pos.y].m_contentHP);
        Send_End();
    }

    protected override void OnReceived(UInt64 steamIdRemote, uint bufferEndPos)
    {
        // If a message arrives before a world grid exists, it is dropped without reading the body.
        if (SWorld.Grid == null)
            return;

        ushort2 pos = m_buffer.ReadUShort2();
        SWorld.Grid[pos.x, pos.y].m_flags = m_buffer.ReadUInt();
        SWorld.Grid[pos.x, pos.y].m_contentId = m_buffer.ReadUShort();
        SWorld.Grid[pos.x, pos.y].m_contentHP = m_buffer.ReadUShort();
    }
}

// Message sent to all when the meteor start
public class SMessageFireMeteor : SMessageSingleton<SMessageFireMeteor>
{
    // ---------------------------------------------------------------------------
    // SMessageBase

	public SMessageFireMeteor() { }

    /// <summary>
    /// Each position is packed into two 16-bit values: unsigned for the start with 1024 as the
    /// range argument, signed for the destination with 1300. That gives 4 + 4 = 8 bytes.
    /// </summary>
    public override int GetBodySize() { return 4 + 4; } // 4 for pos, 4 for dest

    public override bool IsTraced() { return false; }

    public void Send(Vector2 pos, Vector2 dest)
    {
        Send_Start(0);
        m_buffer.WriteVector2_asUShort2(pos, 1024.0f, false);
        m_buffer.WriteVector2_asShort2(dest, 1300.0f);
        Send_End();
    }

    protected override void OnReceived(UInt64 steamIdRemote, uint bufferEndPos)
    {
        // C# evaluates arguments left to right, so the start is read before the destination,
        // mirroring Send. The receiver must pass the same 1024 and 1300 arguments that the sender
        // used.
        CEnvironment.FireMeteor_Local(m_buffer.ReadVector2_FromUshort2(1024.0f, false), m_buffer.ReadVector2_FromShort2(1300.0f));
    }
}

// Message sent to all when chatting
public class SMessageChat : SMessageSingleton<SMessageChat>
{
    // ---------------------------------------------------------------------------
    // SMessageBase

	public SMessageChat() { }

    /// <summary>
    /// Returns -1 instead of a byte count, because the body holds a serialized string whose length
    /// varies with the text.
    /// </summary>
    public override int GetBodySize() { return -1; }

    public override bool IsMessageOnlyInLobby() { return false; } // lobbies are required for kick/ban

    public override bool IsTraced() { return true; }

    public void Send(UInt64 steamId, string text) // can set steam id to 0 to broadcast
    {
        Send_Start(steamId);
        byte[] serialized = SMisc.Serialize_Auto(text);
        m_buffer.WriteByteArray(serialized);
        Send_End();
    }

    protected override void OnReceived(UInt64 steamIdRemote, uint bufferEndPos)
    {
        // A message from a Steam ID that is not in the player list is ignored without reading its
        // body.
        CPlayer playerSender = SNetwork.GetPlayer(steamIdRemote);
        if (playerSender != null)
        {
            string text = SMisc.Deserialize_Auto<string>(m_buffer.ReadByteArray());
            // Text that starts with a slash goes to the command processor together with the
            // sender, so a command typed on one peer also runs on each peer that receives it.
            // Other text goes to the chat HUD.
            if (text[0] == '/') // command
                SSingleton<SNetworkCommands>.Inst.ProcessCommand(text, playerSender);
            else
                SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(playerSender, text, false);
        }
    }
}
