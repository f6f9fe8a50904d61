/*
 * Carries two creative-mode requests from a client to the host: setting one cell's background
 * surface and spawning a monster. Each Send writes only when running as a client and addresses the
 * host. Each OnReceived checks the position and id against the world and the game tables. It
 * applies the change only in post-game or when the game was started with cheats.
 */
using System.Linq;
using UnityEngine;

public class SMessageRequestCreative_SetBg : SMessageSingleton<SMessageRequestCreative_SetBg>
{
	public SMessageRequestCreative_SetBg()
	{
		m_messageId = (int)GMessage.RequestCreative_SetBg;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public override int GetBodySize()
	{
		// Four bytes for the ushort2 position plus one byte for the background id.
		return 5;
	}

	public void Send(int2 pos, CSurfaceBg bg)
	{
		if (SNetwork.IsClient())
		{
			Send_Start(SNetwork.GetHost().m_steamId);
			m_buffer.WriteUShort2((ushort2)pos);
			// byte.MaxValue stands for no background, and the receiver maps it back to null.
			m_buffer.WriteByte((bg == null) ? byte.MaxValue : (byte)bg.m_id);
			Send_End();
		}
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		ushort2 pos = m_buffer.ReadUShort2();
		byte bgId = m_buffer.ReadByte();
		// The position is unsigned, so only the upper grid bounds need checking.
		if (pos.x >= SWorld.Gs.x || pos.y >= SWorld.Gs.y)
		{
			return;
		}
		if (bgId != byte.MaxValue && bgId >= GSurfaces.BgSurfacesList.Count())
		{
			return;
		}
		CSurfaceBg bg = (bgId == byte.MaxValue) ? null : GSurfaces.BgSurfacesList[bgId];
		if (GVars.m_postGame || SOutgame.Params.m_startCheated)
		{
			SWorld.Grid[pos.x, pos.y].SetBgSurface(bg);
			SWorldNetwork.OnSetContent(pos.x, pos.y);
		}
	}
}
public class SMessageRequestCreative_SpawnMonster : SMessageSingleton<SMessageRequestCreative_SpawnMonster>
{
	public SMessageRequestCreative_SpawnMonster()
	{
		m_messageId = (int)GMessage.RequestCreative_SpawnMonster;
	}

	public override bool IsTraced()
	{
		return false;
	}

	public override int GetBodySize()
	{
		// Four bytes of packed position, one byte of monster id and one byte for the night-spawn
		// flag.
		return 6;
	}

	public void Send(Vector2 pos, CUnitMonster.CDesc monster, bool isNightSpawn)
	{
		if (SNetwork.IsClient())
		{
			Send_Start(SNetwork.GetHost().m_steamId);
			m_buffer.WriteVector2_asUShort2(pos, 1024f);
			m_buffer.WriteByte((monster == null) ? byte.MaxValue : monster.m_id);
			m_buffer.WriteBool(isNightSpawn);
			Send_End();
		}
	}

	protected override void OnReceived(ulong steamIdRemote, uint bufferEndPos)
	{
		Vector2 pos = m_buffer.ReadVector2_FromUshort2(1024f);
		byte monsterId = m_buffer.ReadByte();
		// An id of byte.MaxValue, an out-of-range id or a description that is not a monster gives
		// null, and then nothing spawns. The night flag is still read next, in its written order.
		CUnitMonster.CDesc cDesc = (monsterId == byte.MaxValue || monsterId >= GUnits.UDescs.Count()) ? null : (GUnits.UDescs[monsterId] as CUnitMonster.CDesc);
		bool isNightSpawn = m_buffer.ReadBool();
		if (pos.x < 0f || pos.y < 0f || pos.x >= SWorld.Gs.x || pos.y >= SWorld.Gs.y)
		{
			return;
		}
		if (!GVars.m_postGame && !SOutgame.Params.m_startCheated)
		{
			return;
		}
		if (cDesc != null)
		{
			CUnitMonster cUnitMonster = SUnits.SpawnUnit(cDesc, pos) as CUnitMonster;
			if (isNightSpawn)
			{
				cUnitMonster.SetNightSpawn(true);
			}
			cUnitMonster.IsCreativeSpawn = true;
		}
	}
}
