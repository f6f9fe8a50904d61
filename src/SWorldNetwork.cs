using UnityEngine;

/// <summary>
/// Keeps the clients' worlds in step with the host's. Every change of a cell marks its chunk (4x4
/// cells) with the time; on the host, each player in turn is sent the chunks changed since they
/// last got them, the pickups, and now and then the water, electricity and fire around its view.
/// </summary>
public class SWorldNetwork : SSingleton<SWorldNetwork>
{
	public const int ChunkSize = 4;
	const float ChangesPeriod = 0.1f;
	const float WaterPeriod = 0.5f;
	/// <summary>
	/// Cells around a player's view that are kept in step.
	/// </summary>
	const int ViewMargin = 8;

	float[,] m_chunksUpdateTime;
	float m_lastChangesTime = float.MinValue;
	float m_lastWaterTime = float.MinValue;

	/// <summary>
	/// Marks the cell's chunk as changed now. isDig and previousContent come from the local dig,
	/// which the host sends to the others at once.
	/// </summary>
	public static void OnSetContent(int x, int y, bool isDig = false, CItemCell previousContent = null)
	{
		Inst.GetChunksUpdateTime()[x / ChunkSize, y / ChunkSize] = GVars.SimuTime;
		if (isDig && SNetwork.IsHost())
			SMessageSingleton<SMessageOneBlock>.Inst.Send(new ushort2((ushort)x, (ushort)y));
	}

	float[,] GetChunksUpdateTime()
	{
		int2 size = new int2((SWorld.Gs.x + ChunkSize - 1) / ChunkSize, (SWorld.Gs.y + ChunkSize - 1) / ChunkSize);
		if (m_chunksUpdateTime == null || m_chunksUpdateTime.GetLength(0) != size.x || m_chunksUpdateTime.GetLength(1) != size.y)
			m_chunksUpdateTime = new float[size.x, size.y];
		return m_chunksUpdateTime;
	}

	protected override void OnUpdate()
	{
		if (!SNetwork.IsHost() || SWorld.Grid == null)
			return;
		bool sendChanges = GVars.SimuTime >= m_lastChangesTime + ChangesPeriod || GVars.SimuTime < m_lastChangesTime;
		bool sendWater = GVars.SimuTime >= m_lastWaterTime + WaterPeriod || GVars.SimuTime < m_lastWaterTime;
		if (sendChanges)
			m_lastChangesTime = GVars.SimuTime;
		if (sendWater)
			m_lastWaterTime = GVars.SimuTime;
		if (!sendChanges && !sendWater)
			return;

		float[,] chunksUpdateTime = GetChunksUpdateTime();
		for (int i = 0; i < SNetwork.Players.Count; i++)
		{
			CPlayer player = SNetwork.Players[i];
			if (player.IsMe() || !player.m_isInLobby || !player.HasUnitPlayer())
				continue;
			RectInt view = player.GetRectAroundScreen(ViewMargin);
			int2 min = new int2(Mathf.Clamp(view.x, 0, SWorld.Gs.x - 1), Mathf.Clamp(view.y, 0, SWorld.Gs.y - 1));
			int2 max = new int2(Mathf.Clamp(view.xMax, min.x + 1, SWorld.Gs.x), Mathf.Clamp(view.yMax, min.y + 1, SWorld.Gs.y));
			if (sendChanges)
			{
				if (player.m_chunksSendTime == null || player.m_chunksSendTime.GetLength(0) != chunksUpdateTime.GetLength(0) || player.m_chunksSendTime.GetLength(1) != chunksUpdateTime.GetLength(1))
					player.m_chunksSendTime = new float[chunksUpdateTime.GetLength(0), chunksUpdateTime.GetLength(1)];
				SMessageSingleton<SMessageServerWorld_OnChange>.Inst.Send(player, new int2(min.x / ChunkSize, min.y / ChunkSize), new int2((max.x - 1) / ChunkSize, (max.y - 1) / ChunkSize), chunksUpdateTime);
				SMessageSingleton<SMessagePickups>.Inst.Send(player);
			}
			if (sendWater)
			{
				// The message holds the rectangle's size in bytes.
				RectInt rect = new RectInt(min.x, min.y, Mathf.Min(max.x - min.x, 255), Mathf.Min(max.y - min.y, 255));
				SMessageSingleton<SMessageServerWorld_Water>.Inst.Send(player.m_steamId, rect);
			}
		}
	}
}
