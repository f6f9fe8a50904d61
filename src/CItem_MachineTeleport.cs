/*
 * Lets a powered teleporter list every other teleporter and move the local player to one of them.
 * Activation fills the shared static list with the source first, then the others. Arrow placement
 * and Teleport both index into that list, so they need a prior activation, and index 0 must be the
 * source.
 */
using UnityEngine;
using System.Collections.Generic;

public class CItem_MachineTeleport : CItem_Machine
{
	private static List<int2> m_teleportersPos = new List<int2>();
	public static List<int2> TeleportersPos {
		get { return m_teleportersPos; }
		set { m_teleportersPos = value; }
	}

	public CItem_MachineTeleport(CTile tile, CTile tileIcon, ushort hpMax, uint mainColor, Anchor anchor = Anchor.None) : base(tile, tileIcon, hpMax, mainColor, anchor)
	{
	}

    /// <summary>
    /// Puts arrow i two units from the source cell's centre toward teleporter i, pushed out a
    /// little more with distance; a target 10 cells to the right gives centre + (2.05, 0).
    /// </summary>
    public static Vector2 GetTeleportersArrowPos(int i)
    {
        var dir = (Vector2)(TeleportersPos[i] - TeleportersPos[0]);
        return (Vector2)TeleportersPos[0] + Vector2.one * 0.5f + dir.normalized * 2f + 0.005f * dir;
    }

    public static void Teleport(int i)
	{
        Debug.Log("- Teleport to arrow number " + i);
        var teleporterSrc = TeleportersPos[0];
		var teleporterDest = TeleportersPos[i];
		// Rechecks the cells at call time, since either teleporter may be gone, or the source
		// unpowered, since the scan.
		if (SWorld.Grid[teleporterSrc.x, teleporterSrc.y].GetContent() == GItems.teleport
			&& SWorld.Grid[teleporterSrc.x, teleporterSrc.y].IsPowered()
			&& SWorld.Grid[teleporterDest.x, teleporterDest.y].GetContent() == GItems.teleport)
		{
			// Lands the player centred horizontally on the destination cell, a quarter cell up.
			G.m_player.Pos = (Vector2)teleporterDest + new Vector2(0.5f, 0.25f);
			SAudio.Get("teleport").Play((Vector3)G.m_player.Pos);
			SWorld.SetLightAround(teleporterDest, 4f, Color24.WhiteBright);
			if (!G.m_debug)
				G.m_zoom = 2f;
		}
	}

	public override void Activate_Local(CPlayer player, int2 pos)
	{
		if (player.IsMe())
		{
			if (SWorld.Grid[pos.x, pos.y].IsPowered() == false)
			{
				SSingletonScreen<SScreenMessages>.Inst.AddMessage(SLoc.GetText("MESSAGE_TELEPORTER_UNPOWERED"), SScreenMessages.MessageType.Red, Vector2.up * 300f, 1.5f);
				return;
			}

            // List all teleporters
            m_teleportersPos.Clear();
			m_teleportersPos.Add(new int2(pos.x, pos.y)); // first dest is the current one

			for (int i = 0; i < SWorld.Gs.x; i++)
				for (int j = 0; j < SWorld.Gs.y; j++)
					if (SWorld.Grid[i, j].GetContent() == GItems.teleport)
                        if (i != pos.x || j != pos.y) // not the current one
						    m_teleportersPos.Add(new int2(i, j));

			// Only the source itself was found, so the list is emptied.
			if (m_teleportersPos.Count == 1)
			{
				SSingletonScreen<SScreenMessages>.Inst.AddMessage(SLoc.GetText("MESSAGE_TELEPORT_NOT_FOUND"), SScreenMessages.MessageType.Red, Vector2.up * 300f, 1.5f);
				m_teleportersPos.Clear();    
			}       
		}

		base.Activate_Local(player, pos);
	}
}
