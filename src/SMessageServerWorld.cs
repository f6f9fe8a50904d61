/*
 * Syncs world cells to one player through two messages. SMessageServerWorld_OnChange sends whole
 * chunks whose update time is newer than that player's per-chunk send time, and records each send.
 * Its receiver overwrites those cells and refreshes forces. SMessageServerWorld_Water sends clock
 * and event values, then one rectangle's data: a water bitmask with packed levels, an electricity
 * list and a burning list. Each list's count is patched in after its entries are written.
 */
using System;
using UnityEngine;

public class SMessageServerWorld_OnChange : SMessageSingleton<SMessageServerWorld_OnChange>
{
	public SMessageServerWorld_OnChange()
	{
	}

	public override int GetBodySize()
	{
		return -1;
	}

	public override bool IsTraced()
	{
		return false;
	}

	/// <summary>
	/// min and max are inclusive chunk coordinates. The return value counts every stale chunk
	/// found, which can be more than were written.
	/// </summary>
	public int Send(CPlayer p, int2 min, int2 max, float[,] chunksUpdateTime)
	{
		int nbChunks = 0;
		Send_Start(p.m_steamId);
		for (int i = min.x; i <= max.x; i++)
		{
			for (int j = min.y; j <= max.y; j++)
			{
				if (chunksUpdateTime[i, j] > p.m_chunksSendTime[i, j])
				{
					// At most 254 chunks are written per message. Later stale chunks keep their
					// old send time, so a later call picks them up.
					if (nbChunks++ >= 254)
					{
						continue;
					}
					m_buffer.WriteByte((byte)i);
					m_buffer.WriteByte((byte)j);
					// Each chunk is ChunkSize by ChunkSize cells of 8 bytes each: uint flags,
					// ushort content id and ushort content HP.
					for (int k = 0; k < SWorldNetwork.ChunkSize; k++)
					{
						for (int l = 0; l < SWorldNetwork.ChunkSize; l++)
						{
							m_buffer.WriteUInt(SWorld.Grid[i * SWorldNetwork.ChunkSize + k, j * SWorldNetwork.ChunkSize + l].m_flags);
							m_buffer.WriteUShort(SWorld.Grid[i * SWorldNetwork.ChunkSize + k, j * SWorldNetwork.ChunkSize + l].m_contentId);
							m_buffer.WriteUShort(SWorld.Grid[i * SWorldNetwork.ChunkSize + k, j * SWorldNetwork.ChunkSize + l].m_contentHP);
						}
					}
					p.m_chunksSendTime[i, j] = GVars.SimuTime;
				}
			}
		}
		Send_End();
		return nbChunks;
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		if (SWorld.Grid == null)
		{
			return;
		}
		while (m_buffer.m_pos < bufferEndPos)
		{
			byte2 chunk = new byte2(m_buffer.ReadByte(), m_buffer.ReadByte());
			for (int i = 0; i < SWorldNetwork.ChunkSize; i++)
			{
				for (int j = 0; j < SWorldNetwork.ChunkSize; j++)
				{
					int2 cell = new int2(chunk.x * SWorldNetwork.ChunkSize + i, chunk.y * SWorldNetwork.ChunkSize + j);
					// Cells past the grid edge still have their 8 bytes read, so the following
					// chunks stay aligned.
					if (cell.x >= SWorld.Gs.x || cell.y >= SWorld.Gs.y)
					{
						m_buffer.ReadUInt();
						m_buffer.ReadUShort();
						m_buffer.ReadUShort();
						continue;
					}
					// Captured before the overwrite so the force update knows whether the old
					// content was adding forces.
					bool doRegenForces = SWorld.Grid[cell.x, cell.y].IsContentAddingForces();
					SWorld.Grid[cell.x, cell.y].m_flags = m_buffer.ReadUInt();
					SWorld.Grid[cell.x, cell.y].m_contentId = m_buffer.ReadUShort();
					SWorld.Grid[cell.x, cell.y].m_contentHP = m_buffer.ReadUShort();
					SSingleton<SWorld>.Inst.UpdateForcesOfModifiedCell(cell.x, cell.y, doRegenForces);
				}
			}
		}
	}
}
public class SMessageServerWorld_Water : SMessageSingleton<SMessageServerWorld_Water>
{
	public SMessageServerWorld_Water()
	{
	}

	public override int GetBodySize()
	{
		return -1;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public void Send(ulong steamIdRemote, RectInt r)
	{
		Send_Start(steamIdRemote);
		m_buffer.WriteFloat_asUShort(GVars.m_clock);
		m_buffer.WriteFloat_asUShort(GVars.m_cloudPosRatio);
		m_buffer.WriteInt(GVars.m_nbNightsSurvived);
		m_buffer.WriteBool(GVars.m_achievementsLocked);
		m_buffer.WriteInt(GVars.m_eventIdNum);
		// Sends the elapsed event time rather than the start time, so the receiver rebases it on
		// its own SimuTime.
		m_buffer.WriteFloat(GVars.SimuTime - GVars.m_eventStartTime);
		m_buffer.WriteUShort((ushort)r.x);
		m_buffer.WriteUShort((ushort)r.y);
		m_buffer.WriteByte((byte)r.width);
		m_buffer.WriteByte((byte)r.height);
		int num = 0;
		int num2 = 0;
		// Bit cursor for a presence mask of one bit per cell. The mask takes ceil(width*height/8)
		// bytes, and the water values follow it.
		int num3 = m_buffer.m_pos * 8;
		m_buffer.m_pos += Mathf.CeilToInt((float)(r.width * r.height) / 8f);
		for (int i = r.x; i < r.xMax; i++)
		{
			for (int j = r.y; j < r.yMax; j++)
			{
				bool flag = SWorld.Grid[i, j].m_water > 0.001f;
				SMisc.SetBit(m_buffer.m_data, num3++, flag);
				if (flag)
				{
					float num4 = Math.Min(SWorld.Grid[i, j].m_water, 255f);
					bool isLava = SWorld.Grid[i, j].IsLava();
					// Bit 15 marks lava and bit 14 marks levels of 1 or more. The low 14 bits hold
					// level*16384 below 1, or level*64 otherwise. For example, 0.5 gives 8192 and
					// 10 gives 0x4000+640.
					m_buffer.WriteUShort((ushort)(((isLava ? 1 : 0) << 15) + (((num4 >= 1f) ? 1 : 0) << 14) + (int)(num4 * 16384f * ((!(num4 >= 1f)) ? 1f : 0.00390625f))));
					num++;
				}
				num2++;
			}
		}
		m_buffer.m_pos += 4;
		int num5 = 0;
		for (int k = r.x; k < r.xMax; k++)
		{
			for (int l = r.y; l < r.yMax; l++)
			{
				bool flag2 = SWorld.Grid[k, l].m_elecCons != 0 || SWorld.Grid[k, l].m_elecProd != 0;
				if (flag2)
				{
					num5++;
					// Index within the rectangle, column by column. With height 5, cell (r.x+2,
					// r.y+3) becomes 13, which decodes as 13/5=2 and 13%5=3.
					m_buffer.WriteUShort((ushort)((k - r.x) * r.height + (l - r.y)));
					m_buffer.WriteByte(SWorld.Grid[k, l].m_elecCons);
					m_buffer.WriteByte(SWorld.Grid[k, l].m_elecProd);
				}
			}
		}
		// Steps back over the 4-byte entries and the 4-byte placeholder reserved above to write
		// the count, then forward again. The burning list uses the same pattern with 2-byte
		// entries.
		m_buffer.m_pos -= num5 * 4 + 4;
		m_buffer.WriteInt(num5);
		m_buffer.m_pos += num5 * 4;
		m_buffer.m_pos += 4;
		int num6 = 0;
		for (int m = r.x; m < r.xMax; m++)
		{
			for (int n = r.y; n < r.yMax; n++)
			{
				if (SWorld.Grid[m, n].HasFlag(CCell.Flag_IsBurning))
				{
					num6++;
					m_buffer.WriteUShort((ushort)((m - r.x) * r.height + (n - r.y)));
				}
			}
		}
		m_buffer.m_pos -= num6 * 2 + 4;
		m_buffer.WriteInt(num6);
		m_buffer.m_pos += num6 * 2;
		Send_End();
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		GVars.m_clock = m_buffer.ReadFloat_fromUShort();
		GVars.m_cloudPosRatio = m_buffer.ReadFloat_fromUShort();
		GVars.m_nbNightsSurvived = m_buffer.ReadInt();
		GVars.m_achievementsLocked = m_buffer.ReadBool();
		GVars.m_eventIdNum = m_buffer.ReadInt();
		GVars.m_eventStartTime = GVars.SimuTime - m_buffer.ReadFloat();
		RectInt rect = new RectInt(m_buffer.ReadUShort(), m_buffer.ReadUShort(), m_buffer.ReadByte(), m_buffer.ReadByte());
		// A rectangle that reaches past the grid is skipped by jumping to the end of the body.
		if (rect.xMax > SWorld.Gs.x || rect.yMax > SWorld.Gs.y)
		{
			m_buffer.m_pos = (int)bufferEndPos;
			return;
		}
		int num = 0;
		int num2 = 0;
		int num3 = m_buffer.m_pos * 8;
		m_buffer.m_pos += Mathf.CeilToInt((float)(rect.width * rect.height) / 8f);
		for (int i = rect.x; i < rect.xMax; i++)
		{
			for (int j = rect.y; j < rect.yMax; j++)
			{
				if (SMisc.GetBit(m_buffer.m_data, num3++))
				{
					ushort num4 = m_buffer.ReadUShort();
					SWorld.Grid[i, j].SetFlag(CCell.Flag_IsLava, (num4 & 0x8000u) != 0);
					// Reverses the send packing: the low 14 bits are multiplied by 256 when bit 14
					// is set, then divided by 16384, so 0x4000+640 gives 10.
					SWorld.Grid[i, j].m_water = (float)(num4 % 16384) * (((num4 & 0x4000) != 0) ? 256f : 1f) / 16384f;
					num++;
				}
				else
				{
					SWorld.Grid[i, j].m_water = 0f;
				}
				// Clears electricity and burning for the whole rectangle, so only the cells in the
				// lists below end up set.
				SWorld.Grid[i, j].m_elecCons = 0;
				SWorld.Grid[i, j].m_elecProd = 0;
				SWorld.Grid[i, j].SetFlag(CCell.Flag_IsBurning, val: false);
				num2++;
			}
		}
		int num5 = m_buffer.ReadInt();
		for (int k = 0; k < num5; k++)
		{
			ushort num6 = m_buffer.ReadUShort();
			byte elecCons = m_buffer.ReadByte();
			byte elecProd = m_buffer.ReadByte();
			if (num6 >= rect.width * rect.height)
			{
				continue;
			}
			int2 @int = new int2(rect.x + num6 / rect.height, rect.y + num6 % rect.height);
			SWorld.Grid[@int.x, @int.y].m_elecCons = elecCons;
			SWorld.Grid[@int.x, @int.y].m_elecProd = elecProd;
		}
		int num7 = m_buffer.ReadInt();
		for (int l = 0; l < num7; l++)
		{
			ushort num8 = m_buffer.ReadUShort();
			if (num8 >= rect.width * rect.height)
			{
				continue;
			}
			int2 int2 = new int2(rect.x + num8 / rect.height, rect.y + num8 % rect.height);
			SWorld.Grid[int2.x, int2.y].SetFlag(CCell.Flag_IsBurning, true);
		}
	}
}
