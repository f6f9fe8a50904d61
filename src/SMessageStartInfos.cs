using System.IO;
using UnityEngine;

public class SMessageStartInfos : SMessageSingleton<SMessageStartInfos>
{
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
		byte b = 0;
		byte b2 = 0;
		ushort num = 0;
		ushort num2 = 0;
		uint num3 = 0u;
		uint num4 = 0u;
		ushort num5 = 0;
		ushort num6 = 0;
		ushort num7 = 0;
		ushort num8 = 0;
		int num9 = 0;
		int num10 = 0;
		int num11 = 0;
		int num12 = 0;
		int num13 = 0;
		int num14 = 0;
		CPlayer player = SNetwork.GetPlayer(steamId);
		int build = SNetwork.GetPing(player.m_steamId).m_build;
		bool flag = build >= 726 || build <= 0;
		if (!flag)
		{
			for (int i = 0; i < SWorld.Gs.y; i++)
			{
				for (int j = 0; j < SWorld.Gs.x; j++)
				{
					num14++;
					b2 = (byte)Mathf.Clamp(SWorld.Grid[j, i].m_water * 10f, 0f, 254f);
					num4 = SWorld.Grid[j, i].m_flags;
					num6 = SWorld.Grid[j, i].m_contentId;
					num8 = SWorld.Grid[j, i].m_contentHP;
					if (b2 == b)
					{
						num10++;
					}
					if (num4 == num3)
					{
						num11++;
					}
					if (num6 == num5)
					{
						num12++;
					}
					if (num8 == num7)
					{
						num13++;
					}
					if (b2 == b && num4 == num3 && num6 == num5 && num8 == num7)
					{
						binaryWriter.Write(byte.MaxValue);
						num9++;
						continue;
					}
					binaryWriter.Write(b = b2);
					binaryWriter.Write(num3 = num4);
					binaryWriter.Write(num5 = num6);
					binaryWriter.Write(num7 = num8);
				}
			}
		}
		else
		{
			int num15 = Mathf.CeilToInt((float)(SWorld.Gs.x * SWorld.Gs.y) / 2f);
			byte[] array = new byte[num15];
			binaryWriter.Seek(num15, SeekOrigin.Begin);
			int num16 = 0;
			for (int k = 0; k < SWorld.Gs.y; k++)
			{
				for (int l = 0; l < SWorld.Gs.x; l++)
				{
					num14++;
					num2 = (ushort)Mathf.Clamp(SWorld.Grid[l, k].m_water * 20f, 0f, 65533f);
					num4 = SWorld.Grid[l, k].m_flags;
					num6 = SWorld.Grid[l, k].m_contentId;
					num8 = SWorld.Grid[l, k].m_contentHP;
					SMisc.SetBit(array, num16++, num != num2);
					SMisc.SetBit(array, num16++, num3 != num4);
					SMisc.SetBit(array, num16++, num5 != num6);
					SMisc.SetBit(array, num16++, num7 != num8);
					if (num != num2)
					{
						binaryWriter.Write(num = num2);
					}
					else
					{
						num10++;
					}
					if (num3 != num4)
					{
						binaryWriter.Write(num3 = num4);
					}
					else
					{
						num11++;
					}
					if (num5 != num6)
					{
						binaryWriter.Write(num5 = num6);
					}
					else
					{
						num12++;
					}
					if (num7 != num8)
					{
						binaryWriter.Write(num7 = num8);
					}
					else
					{
						num13++;
					}
				}
			}
			binaryWriter.Seek(0, SeekOrigin.Begin);
			binaryWriter.Write(array);
			binaryWriter.Seek(0, SeekOrigin.End);
		}
		byte[] buffer2 = CLZF2.Compress(memoryStream.ToArray());
		Debug.Log(SDebug.Tabs + "- Network: sending world infos, size=" + memoryStream.Length + " => " + buffer2.Length + " nbSame=" + SMisc.Round((float)num9 / (float)num14, 3) + " (" + SMisc.Round((float)num10 / (float)num14, 3) + "/" + SMisc.Round((float)num11 / (float)num14, 3) + "/" + SMisc.Round((float)num12 / (float)num14, 3) + "/" + SMisc.Round((float)num13 / (float)num14, 3) + ")" + " build=" + SNetwork.GetPing(player.m_steamId).m_build + " isOptimized=" + flag);
		if (m_buffer.m_pos + buffer2.Length > 1048556)
		{
			Debug.LogError("World data too big (" + m_buffer.m_pos + "+" + buffer2.Length + ") - please contact the developer (on the forum)");
		}
		m_buffer.WriteByteArray(buffer2);
		CPlayer player2 = SNetwork.GetPlayer(steamId);
		m_buffer.WriteUShort(player2.m_unitPlayerId);
		m_buffer.WriteVector2(player2.m_posSaved);
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		byte[] data = m_buffer.ReadByteArray();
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
		int bitsSize = Mathf.CeilToInt(SWorld.Gs.x * SWorld.Gs.y / 2f);
		byte[] changedBits = binaryReader.ReadBytes(bitsSize);
		int bitIndex = 0;
		for (int k = 0; k < SWorld.Gs.y; k++)
		{
			for (int l = 0; l < SWorld.Gs.x; l++)
			{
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
