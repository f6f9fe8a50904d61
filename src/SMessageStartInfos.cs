/*
 * Gives a joining player what it needs to start. Send packs the game parameters, a compressed
 * snapshot of every grid cell, the player's unit id and its saved position. OnReceived restores
 * the parameters, keeps the decompressed snapshot in m_worldData and starts joining the
 * multiplayer game. LoadWorld later unpacks m_worldData into the grid, so it needs a prior
 * OnReceived. The snapshot uses one of two delta formats, and each side picks the format from the
 * other peer's build number, so both sides must make the same choice.
 */
using System.IO;
using UnityEngine;

public class SMessageStartInfos : SMessageSingleton<SMessageStartInfos>
{
	/// <summary>
	/// Decompressed snapshot, held from OnReceived until LoadWorld reads it.
	/// </summary>
	private byte[] m_worldData;

	public SMessageStartInfos()
	{
	}

	public override int GetBodySize()
	{
		return -1;
	}

	public override bool IsTraced()
	{
		return true;
	}

	public void Send(ulong steamId)
	{
		Send_Start(steamId);
		byte[] buffer = SMisc.Serialize_Dynamic(SOutgame.Params, SDataLua.GetDescParamsCopy(defaultParams: true));
		m_buffer.WriteByteArray(buffer);
		MemoryStream memoryStream = new MemoryStream();
		BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		byte lastWaterByte = 0;
		byte waterByte = 0;
		ushort lastWater = 0;
		ushort water = 0;
		uint lastFlags = 0u;
		uint flags = 0u;
		ushort lastContentId = 0;
		ushort contentId = 0;
		ushort lastContentHP = 0;
		ushort contentHP = 0;
		int nbSame = 0;
		int nbSameWater = 0;
		int nbSameFlags = 0;
		int nbSameContentId = 0;
		int nbSameContentHP = 0;
		int nbCells = 0;
		CPlayer player = SNetwork.GetPlayer(steamId);
		int build = SNetwork.GetPing(player.m_steamId).m_build;
		// A build at or above 726, or at or below 0, gets the bitmask format. LoadWorld applies
		// the same test to the host's build.
		bool isOptimized = build >= 726 || build <= 0;
		if (!isOptimized)
		{
			for (int i = 0; i < SWorld.Gs.y; i++)
			{
				for (int j = 0; j < SWorld.Gs.x; j++)
				{
					nbCells++;
					// Water is stored in tenths and clamped to 254, since 255 is the repeat
					// marker. For example, 3.27 is stored as 32 and reads back as 3.2.
					waterByte = (byte)Mathf.Clamp(SWorld.Grid[j, i].m_water * 10f, 0f, 254f);
					flags = SWorld.Grid[j, i].m_flags;
					contentId = SWorld.Grid[j, i].m_contentId;
					contentHP = SWorld.Grid[j, i].m_contentHP;
					if (waterByte == lastWaterByte)
					{
						nbSameWater++;
					}
					if (flags == lastFlags)
					{
						nbSameFlags++;
					}
					if (contentId == lastContentId)
					{
						nbSameContentId++;
					}
					if (contentHP == lastContentHP)
					{
						nbSameContentHP++;
					}
					// A cell equal to the previous one in all four fields is a single 255 byte.
					// Any other cell is written in full: water, flags, content id and HP, 9 bytes.
					if (waterByte == lastWaterByte && flags == lastFlags && contentId == lastContentId && contentHP == lastContentHP)
					{
						binaryWriter.Write(byte.MaxValue);
						nbSame++;
						continue;
					}
					binaryWriter.Write(lastWaterByte = waterByte);
					binaryWriter.Write(lastFlags = flags);
					binaryWriter.Write(lastContentId = contentId);
					binaryWriter.Write(lastContentHP = contentHP);
				}
			}
		}
		else
		{
			// Four change bits per cell make half a byte per cell, so a 100 by 50 grid needs 2500
			// bytes.
			int bitsSize = Mathf.CeilToInt(SWorld.Gs.x * SWorld.Gs.y / 2f);
			byte[] changedBits = new byte[bitsSize];
			// Leaves room for the bitmask at the start of the stream. Values are written after it,
			// and the mask is filled in by seeking back once every cell is done.
			binaryWriter.Seek(bitsSize, SeekOrigin.Begin);
			int bitIndex = 0;
			for (int k = 0; k < SWorld.Gs.y; k++)
			{
				for (int l = 0; l < SWorld.Gs.x; l++)
				{
					nbCells++;
					// Water is stored in twentieths and clamped to 65533.
					water = (ushort)Mathf.Clamp(SWorld.Grid[l, k].m_water * 20f, 0f, 65533f);
					flags = SWorld.Grid[l, k].m_flags;
					contentId = SWorld.Grid[l, k].m_contentId;
					contentHP = SWorld.Grid[l, k].m_contentHP;
					// Each bit says whether that field differs from the previous cell's, and only
					// differing fields are written. The previous values start at 0 on both sides.
					SMisc.SetBit(changedBits, bitIndex++, lastWater != water);
					SMisc.SetBit(changedBits, bitIndex++, lastFlags != flags);
					SMisc.SetBit(changedBits, bitIndex++, lastContentId != contentId);
					SMisc.SetBit(changedBits, bitIndex++, lastContentHP != contentHP);
					if (lastWater != water)
					{
						binaryWriter.Write(lastWater = water);
					}
					else
					{
						nbSameWater++;
					}
					if (lastFlags != flags)
					{
						binaryWriter.Write(lastFlags = flags);
					}
					else
					{
						nbSameFlags++;
					}
					if (lastContentId != contentId)
					{
						binaryWriter.Write(lastContentId = contentId);
					}
					else
					{
						nbSameContentId++;
					}
					if (lastContentHP != contentHP)
					{
						binaryWriter.Write(lastContentHP = contentHP);
					}
					else
					{
						nbSameContentHP++;
					}
				}
			}
			binaryWriter.Seek(0, SeekOrigin.Begin);
			binaryWriter.Write(changedBits);
			binaryWriter.Seek(0, SeekOrigin.End);
		}
		byte[] worldData = CLZF2.Compress(memoryStream.ToArray());
		Debug.Log(SDebug.Tabs + "- Network: sending world infos, size=" + memoryStream.Length + " => " + worldData.Length + " nbSame=" + SMisc.Round((float)nbSame / nbCells, 3) + " (" + SMisc.Round((float)nbSameWater / nbCells, 3) + "/" + SMisc.Round((float)nbSameFlags / nbCells, 3) + "/" + SMisc.Round((float)nbSameContentId / nbCells, 3) + "/" + SMisc.Round((float)nbSameContentHP / nbCells, 3) + ")" + " build=" + SNetwork.GetPing(player.m_steamId).m_build + " isOptimized=" + isOptimized);
		// Only logs when the payload would pass 1048556 bytes; the data is written anyway.
		if (m_buffer.m_pos + worldData.Length > 1048556)
		{
			Debug.LogError("World data too big (" + m_buffer.m_pos + "+" + worldData.Length + ") - please contact the developer (on the forum)");
		}
		m_buffer.WriteByteArray(worldData);
		m_buffer.WriteUShort(player.m_unitPlayerId);
		m_buffer.WriteVector2(player.m_posSaved);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		byte[] data = m_buffer.ReadByteArray();
		// Parameters start from a default copy, and the received data is applied over it.
		SOutgame.Params = SDataLua.GetDescParamsCopy(defaultParams: true);
		SMisc.Deserialize_Dynamic(data, SOutgame.Params);
		byte[] array = m_buffer.ReadByteArray();
		m_worldData = CLZF2.Decompress(array);
		CPlayer myPlayer = SNetwork.GetMyPlayer();
		myPlayer.m_unitPlayerId = m_buffer.ReadUShort();
		myPlayer.m_posSaved = m_buffer.ReadVector2();
		SGameStartEnd.JoinMultiGame(skipLoadingInProgressCheck: false);
	}

	public void LoadWorld()
	{
		MemoryStream input = new MemoryStream(m_worldData);
		BinaryReader binaryReader = new BinaryReader(input);
		byte waterByte = 0;
		ushort water = 0;
		uint flags = 0u;
		ushort contentId = 0;
		ushort contentHP = 0;
		// With no known host the build is -1, which selects the bitmask format.
		int build = ((SNetwork.GetHost() == null) ? (-1) : SNetwork.GetPing(SNetwork.GetHost().m_steamId).m_build);
		bool isOptimized = build >= 726 || build <= 0;
		Debug.Log(SDebug.Tabs + "- Loading world data from host (build " + build + ") isOptimized=" + isOptimized);
		if (!isOptimized)
		{
			for (int i = 0; i < SWorld.Gs.y; i++)
			{
				for (int j = 0; j < SWorld.Gs.x; j++)
				{
					byte waterOrRepeat = binaryReader.ReadByte();
					bool isRepeat = waterOrRepeat == byte.MaxValue;
					// A 255 byte repeats all previous values and reads nothing more. Any other
					// byte is the water level, and the other three fields follow it.
					waterByte = (isRepeat ? waterByte : waterOrRepeat);
					SWorld.Grid[j, i].m_flags = (flags = (isRepeat ? flags : binaryReader.ReadUInt32()));
					contentId = (isRepeat ? contentId : binaryReader.ReadUInt16());
					SWorld.Grid[j, i].m_water = waterByte / 10f;
					SWorld.Grid[j, i].m_contentId = contentId;
					contentHP = (isRepeat ? contentHP : binaryReader.ReadUInt16());
					SWorld.Grid[j, i].m_contentHP = contentHP;
				}
			}
			return;
		}
		// The bitmask comes first, then the values in cell order: row by row with x varying
		// fastest, matching Send.
		int bitsSize = Mathf.CeilToInt(SWorld.Gs.x * SWorld.Gs.y / 2f);
		byte[] changedBits = binaryReader.ReadBytes(bitsSize);
		int bitIndex = 0;
		for (int k = 0; k < SWorld.Gs.y; k++)
		{
			for (int l = 0; l < SWorld.Gs.x; l++)
			{
				// A clear bit keeps the previous cell's value for that field, starting from 0.
				if (SMisc.GetBit(changedBits, bitIndex++))
				{
					water = binaryReader.ReadUInt16();
				}
				if (SMisc.GetBit(changedBits, bitIndex++))
				{
					flags = binaryReader.ReadUInt32();
				}
				if (SMisc.GetBit(changedBits, bitIndex++))
				{
					contentId = binaryReader.ReadUInt16();
				}
				if (SMisc.GetBit(changedBits, bitIndex++))
				{
					contentHP = binaryReader.ReadUInt16();
				}
				SWorld.Grid[l, k].m_water = water / 20f;
				SWorld.Grid[l, k].m_flags = flags;
				SWorld.Grid[l, k].m_contentId = contentId;
				SWorld.Grid[l, k].m_contentHP = contentHP;
			}
		}
	}
}
