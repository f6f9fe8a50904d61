using System;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// The message layer: CBuffer's writes read back, and packets sent to oneself (the Steam stand-in
/// loops them back) split and dispatched by SNetworkMessages as the receiving peer would.
/// </summary>
public class NetworkTests : IDisposable
{
	static ulong Me => SNetwork.MySteamID;
	static SNetworkMessages Messages => SSingleton<SNetworkMessages>.Inst;

	/// <summary>
	/// Registers the messages and empties the queues; I am in a lobby that I host, or in none.
	/// </summary>
	static CPlayer Setup(bool inLobby)
	{
		SSingleton<SNetwork>.Inst.InitBase();
		Messages.InitBase();
		typeof(SNetworkLobbies).GetField("m_currentLobby", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SSingleton<SNetworkLobbies>.Inst,
			inLobby ? new CLobby { m_lobbyId = 42, m_gameParams = new CParams { m_hostId = Me } } : null);
		SNetwork.Players.RemoveAll(p => !p.IsMe());
		Flush();
		Buffer(Me, true);
		CPlayer me = SNetwork.GetMyPlayer();
		me.m_isInLobby = inLobby;
		me.m_isBanned = false;
		me.m_camFormat = Vector2.zero;
		return me;
	}

	public NetworkTests()
	{
		TestGame.Boot();
	}

	/// <summary>
	/// Leaves no lobby, player, queued message or object to the other tests.
	/// </summary>
	public void Dispose()
	{
		Setup(false);
		SNetwork.Players.RemoveAll(p => !p.IsMe());
	}

	/// <summary>
	/// One frame of the network: the queued packets go out, the arrived ones are handled.
	/// </summary>
	static void Flush()
	{
		TestGame.Call(Messages, "SendAllMessages");
		TestGame.Call(Messages, "ReceiveAllMessages");
	}

	static CBuffer Buffer(ulong steamId, bool resetPos = false)
	{
		return (CBuffer)TestGame.Call(Messages, "GetBuffer", steamId, resetPos);
	}

	static void SendRaw(params byte[] packet)
	{
		SteamNetworking.SendP2PPacket((CSteamID)Me, packet, (uint)packet.Length, EP2PSend.k_EP2PSendReliable);
	}

	static byte[] Queued(ulong steamId)
	{
		CBuffer buffer = Buffer(steamId);
		return buffer.m_data.AsSpan(0, buffer.m_pos).ToArray();
	}

	[Fact]
	public void CBuffer_EachWriteIsReadBackTheSame()
	{
		CBuffer b = new CBuffer();
		b.WriteByte(200); b.WriteBool(true); b.WriteBool(false); b.WriteShort(-12345); b.WriteUShort(54321);
		b.WriteInt(-123456789); b.WriteUInt(4000000000u); b.WriteULong(76561198000000001UL); b.WriteFloat(-1.5e-3f);
		b.WriteVector2(new Vector2(3.25f, -7f)); b.WriteUShort2(new ushort2(1023, 7)); b.WriteByteArray(new byte[] { 1, 2, 3 });
		b.WriteByteArray(new byte[0]);
		// Fixed widths: the size prefixes can be written in advance and patched (SMessageServerWorld_Water).
		Assert.Equal(1 + 1 + 1 + 2 + 2 + 4 + 4 + 8 + 4 + 8 + 4 + 7 + 4, b.m_pos);
		int end = b.m_pos;
		b.m_pos = 0;
		Assert.Equal(200, b.ReadByte()); Assert.True(b.ReadBool()); Assert.False(b.ReadBool());
		Assert.Equal(-12345, b.ReadShort()); Assert.Equal(54321, b.ReadUShort()); Assert.Equal(-123456789, b.ReadInt());
		Assert.Equal(4000000000u, b.ReadUInt()); Assert.Equal(76561198000000001UL, b.ReadULong()); Assert.Equal(-1.5e-3f, b.ReadFloat());
		Assert.Equal(new Vector2(3.25f, -7f), b.ReadVector2());
		ushort2 u = b.ReadUShort2();
		Assert.Equal((1023, 7), (u.x, u.y));
		Assert.Equal(new byte[] { 1, 2, 3 }, b.ReadByteArray());
		Assert.Empty(b.ReadByteArray());
		Assert.Equal(end, b.m_pos);
	}

	[Fact]
	public void CBuffer_QuantizedWritesAreReadBackWithinAStepAndClamped()
	{
		CBuffer b = new CBuffer();
		b.WriteVector2_asUShort2(new Vector2(512.3f, 0f), 1024f, false);
		b.WriteVector2_asShort2(new Vector2(-99.9f, 250f), 100f);
		b.WriteFloat_asShort(-3.1f, 3.5f);
		b.WriteFloat_asUShort(0.0001f, 20000f, true);
		b.WriteFloat_asUShort(0.0001f, 20000f, false);
		b.WriteFloat_asUShort(0.25f);
		b.WriteFloat_asUShort(-5f, 1000f);
		Assert.Equal(4 + 4 + 2 + 2 + 2 + 2 + 2, b.m_pos);
		b.m_pos = 0;
		// The reader may pass another flag than the writer (SMessagePlayerPos): the format is the same.
		Vector2 pos = b.ReadVector2_FromUshort2(1024f, true);
		Assert.InRange(pos.x, 512.3f - 0.01f, 512.3f + 0.01f);
		Assert.Equal(0f, pos.y);
		Vector2 speed = b.ReadVector2_FromShort2(100f);
		Assert.InRange(speed.x, -99.9f - 0.01f, -99.9f + 0.01f);
		Assert.Equal(100f, speed.y);
		Assert.InRange(b.ReadFloat_fromShort(3.5f), -3.1f - 0.001f, -3.1f + 0.001f);
		// A living unit's HP, rounded up, never arrives as 0.
		Assert.True(b.ReadFloat_fromUShort(20000f, false) > 0f);
		Assert.Equal(0f, b.ReadFloat_fromUShort(20000f));
		Assert.InRange(b.ReadFloat_fromUShort(), 0.25f - 1e-4f, 0.25f + 1e-4f);
		Assert.Equal(0f, b.ReadFloat_fromUShort(1000f));
	}

	[Fact]
	public void Messages_OfOnePacket_AreFramedAndDispatched()
	{
		CPlayer me = Setup(true);
		me.m_skinIsFemale = true;
		me.m_skinColorSkin = 0.75f;
		me.m_skinHairStyle = 3;
		me.m_skinColorHair = new Color32(10, 20, 30, 255);
		SMessageSingleton<SMessagePing2>.Inst.Send(Me, Time.realtimeSinceStartup - 0.05f);
		SMessageSingleton<SMessagePlayerInfos>.Inst.Send(me, Me);
		SMessageSingleton<SMessageJoinMe>.Inst.Send(Me, EPhase.Starting);
		// Fixed 9 + 12 bytes, variable 23 bytes after its int size, each after its id byte.
		Assert.Equal(1 + 9 + 1 + 4 + 23 + 1 + 12, Buffer(Me).m_pos);
		Assert.Equal(0, Buffer(0).m_pos);
		me.m_skinIsFemale = false;
		me.m_skinColorSkin = 0f;
		me.m_skinHairStyle = -1;
		me.m_skinColorHair = default;
		Flush();
		Assert.True(me.m_skinIsFemale);
		Assert.Equal(0.75f, me.m_skinColorSkin);
		Assert.Equal(3, me.m_skinHairStyle);
		Assert.Equal(new Color32(10, 20, 30, 255), me.m_skinColorHair);
		// A host receiving JoinMe only logs it, after reading the phase.
		Assert.Equal(EPhase.Starting, SMessageSingleton<SMessageJoinMe>.Inst.Phase);
		// The ping request was answered with the same time; the answer fills the ping.
		SNetwork.CPingInfos ping = SNetwork.GetPing(Me);
		ping.m_build = -1;
		Flush();
		Assert.Equal(G.m_versionBuild, ping.m_build);
		Assert.InRange(ping.m_ping, 50f - 1f, 10000f);
		Assert.EndsWith(" ms", ping.m_pingStr);
		Assert.Equal(SMain.TimeFrame, ping.m_lastTimeReceived);
	}

	[Fact]
	public void CamFormat_IsBroadcastToTheOthersInTheLobby()
	{
		CPlayer me = Setup(true);
		CPlayer other = new CPlayer(Me + 1) { m_isInLobby = true };
		CPlayer gone = new CPlayer(Me + 2) { m_isInLobby = false };
		SNetwork.Players.Add(other);
		SNetwork.Players.Add(gone);
		Camera camera = G.m_cameraWorld;
		G.m_cameraWorld = new GameObject("cam").AddComponent<Camera>();
		G.m_cameraWorld.orthographicSize = 12f;
		SMessageSingleton<SMessageCamFormat>.Inst.Send();
		Vector2 sent = new Vector2(12f * G.m_cameraWorld.aspect, 12f);
		UnityEngine.Object.Destroy(G.m_cameraWorld.gameObject);
		G.m_cameraWorld = camera;
		Assert.Empty(Queued(Me));
		Assert.Empty(Queued(gone.m_steamId));
		byte[] packet = Queued(other.m_steamId);
		Assert.Equal(1 + 8, packet.Length);
		Buffer(other.m_steamId, true);
		// What the other player gets, as if it came from me.
		SendRaw(packet);
		Flush();
		Assert.Equal(sent, me.m_camFormat);
	}

	[Fact]
	public void Dispatch_DropsBannedSendersAndLobbyMessagesOutsideALobby()
	{
		// Outside a lobby only the messages allowed there are handled.
		CPlayer me = Setup(false);
		SMessageSingleton<SMessagePing2>.Inst.Send(Me, 0f);
		TestGame.Call(Messages, "SendAllMessages");
		SendRaw(ToPacket(SMessageSingleton<SMessageCamFormat>.Inst, 8, 1f, 2f));
		TestGame.Call(Messages, "ReceiveAllMessages");
		Assert.Equal(Vector2.zero, me.m_camFormat);
		Assert.Equal(1 + 9, Buffer(Me).m_pos); // the ping's answer
		// A banned player's messages are dropped, even those allowed outside a lobby.
		me = Setup(true);
		me.m_isBanned = true;
		SMessageSingleton<SMessagePing2>.Inst.Send(Me, 0f);
		TestGame.Call(Messages, "SendAllMessages");
		SendRaw(ToPacket(SMessageSingleton<SMessageCamFormat>.Inst, 8, 1f, 2f));
		TestGame.Call(Messages, "ReceiveAllMessages");
		Assert.Equal(Vector2.zero, me.m_camFormat);
		Assert.Equal(0, Buffer(Me).m_pos);
		// An unknown sender's are handled.
		SNetwork.Players.Remove(me);
		SMessageSingleton<SMessagePing2>.Inst.Send(Me, 0f);
		Flush();
		SNetwork.Players.Add(me);
		Assert.Equal(1 + 9, Buffer(Me).m_pos);
	}

	[Fact]
	public void Dispatch_EndsThePacketAtAnUnknownIdOrABadSize()
	{
		CPlayer me = Setup(true);
		byte[] camFormat = ToPacket(SMessageSingleton<SMessageCamFormat>.Inst, 8, 1f, 2f);
		byte[] unknownId = { 0, 1, 2, 3 };
		SendRaw(Concat(unknownId, camFormat));
		// A variable size running past the end of the packet.
		byte[] badSize = { (byte)SMessageSingleton<SMessagePlayerInfos>.Inst.MessageId, 100, 0, 0, 0, 1 };
		SendRaw(Concat(badSize, camFormat));
		// A fixed body cut short by the end of the packet.
		SendRaw(camFormat.AsSpan(0, 5).ToArray());
		TestGame.Call(Messages, "ReceiveAllMessages");
		Assert.Equal(Vector2.zero, me.m_camFormat);
		SendRaw(camFormat);
		TestGame.Call(Messages, "ReceiveAllMessages");
		Assert.Equal(new Vector2(1f, 2f), me.m_camFormat);
	}

	/// <summary>
	/// A message as written by hand: its id, then the floats of its body.
	/// </summary>
	static byte[] ToPacket(SMessageBase message, int size, params float[] body)
	{
		CBuffer b = new CBuffer();
		b.WriteByte((byte)message.MessageId);
		foreach (float f in body)
			b.WriteFloat(f);
		Assert.Equal(1 + size, b.m_pos);
		return b.m_data.AsSpan(0, b.m_pos).ToArray();
	}

	static byte[] Concat(byte[] a, byte[] b)
	{
		byte[] r = new byte[a.Length + b.Length];
		a.CopyTo(r, 0);
		b.CopyTo(r, a.Length);
		return r;
	}
}
