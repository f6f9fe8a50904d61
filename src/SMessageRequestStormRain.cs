/// <summary>
/// A client asks the host to start the storm gun's rain at a cell. The host checks that the sender
/// is a known player, then calls GunStorm_MakeRain_local there.
/// </summary>
public class SMessageRequestStormRain : SMessageSingleton<SMessageRequestStormRain>
{
	public SMessageRequestStormRain() { }

	public override int GetBodySize()
	{
		// One position packed into two ushorts.
		return 4;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public void Send(int2 pos)
	{
		if (SNetwork.IsClient())
		{
			Send_Start(SNetwork.GetHost().m_steamId);
			m_buffer.WriteUShort2((ushort2)pos);
			Send_End();
		}
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		CPlayer player = SNetwork.GetPlayer(steamIdRemote);
		if (player == null)
		{
			return;
		}
		ushort2 pos = m_buffer.ReadUShort2();
		int2 posTarget = (int2)pos;
		GItems.gunStorm.GunStorm_MakeRain_local(posTarget);
	}
}
