/*
 * A player of the game, local or remote: identity, inventory and per-item vars, skin, unit and
 * the network bookkeeping about it. The players are saved with the game; a loaded player joins
 * the player list itself.
 */
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

public class CPlayer
{
	public ulong m_steamId;
	public string m_name;
	public bool m_isInLobby;
	public bool m_isBanned;
	public CInventory m_inventory = new CInventory();
	public CUnitPlayer m_unitPlayer;
	/// <summary>
	/// The id of this player's unit: its index in the player list.
	/// </summary>
	public ushort m_unitPlayerId;
	/// <summary>
	/// Where the unit was when the game was saved; zero means none.
	/// </summary>
	public Vector2 m_posSaved;

	public bool m_skinIsFemale;
	public float m_skinColorSkin;
	/// <summary>
	/// Negative while the character was never set, which opens the character screen.
	/// </summary>
	public int m_skinHairStyle = -1;
	public Color32 m_skinColorHair;
	public Color32 m_skinColorEyes;

	public string m_lastChat = string.Empty;
	public float m_lastChatTime;
	public float m_lastTimeMessagePosReceived;
	public int m_mouseOverLastTime;
	public int m_mouseOverDraggingLastTime;
	/// <summary>
	/// Half-extents, in cells, of the player's camera view (sent by SMessageCamFormat).
	/// </summary>
	public Vector2 m_camFormat;
	public float[,] m_chunksSendTime;
	public List<float> m_pickupsSendTime = new List<float>();
	public Color32[] m_minimapViewPixels;

	Dictionary<CItem, CItemVars> m_itemVars = new Dictionary<CItem, CItemVars>();

	public CPlayer()
	{
	}
	public CPlayer(ulong steamId)
	{
		m_steamId = steamId;
		m_name = IsMe() ? SNetwork.MySteamName : SteamFriends.GetFriendPersonaName((CSteamID)steamId);
	}

	public bool IsMe()
	{
		return m_steamId == SNetwork.MySteamID;
	}
	public bool IsHost()
	{
		return SNetworkLobbies.CurrentLobby != null && m_steamId == SNetworkLobbies.CurrentLobby.HostId;
	}
	public bool HasUnitPlayer()
	{
		return m_unitPlayer != null;
	}
	public bool HasUnitPlayerAlive()
	{
		return m_unitPlayer != null && m_unitPlayer.IsAlive();
	}
	public bool IsAnotherPlayerWithUnit()
	{
		return !IsMe() && HasUnitPlayer();
	}
	/// <summary>
	/// The player's state of the item, made on first use.
	/// </summary>
	public CItemVars GetItemVars(CItem item)
	{
		CItemVars vars;
		if (!m_itemVars.TryGetValue(item, out vars))
			m_itemVars[item] = vars = new CItemVars();
		return vars;
	}
	/// <summary>
	/// Resets the state of every item (on death, and when the game ends); the local player tells
	/// the others unless told not to.
	/// </summary>
	public void CleanItemVars(bool sendToOthers = true)
	{
		List<CItem> items = new List<CItem>(m_itemVars.Keys);
		m_itemVars.Clear();
		if (!sendToOthers || !IsMe() || !SNetwork.IsMulti())
			return;
		foreach (CItem item in items)
			SMessageSingleton<SMessageItemUpdateFlags>.Inst.Send(item);
	}
	/// <summary>
	/// The cells the player sees around its unit, plus a margin, clamped to the grid.
	/// </summary>
	public RectInt GetRectAroundScreen(int marginCells)
	{
		Vector2 half = IsMe() && G.m_cameraWorld != null ? new Vector2(G.m_cameraWorld.orthographicSize * G.m_cameraWorld.aspect, G.m_cameraWorld.orthographicSize) : m_camFormat;
		Vector2 center = m_unitPlayer != null ? m_unitPlayer.PosCenter : m_posSaved;
		int xMin = Mathf.Clamp(Mathf.FloorToInt(center.x - half.x) - marginCells, 0, SWorld.Gs.x);
		int yMin = Mathf.Clamp(Mathf.FloorToInt(center.y - half.y) - marginCells, 0, SWorld.Gs.y);
		int xMax = Mathf.Clamp(Mathf.CeilToInt(center.x + half.x) + marginCells, 0, SWorld.Gs.x);
		int yMax = Mathf.Clamp(Mathf.CeilToInt(center.y + half.y) + marginCells, 0, SWorld.Gs.y);
		return new RectInt(xMin, yMin, xMax - xMin, yMax - yMin);
	}
	public void Save(BinaryWriter w)
	{
		if (m_unitPlayer != null)
			m_posSaved = m_unitPlayer.Pos;
		w.Write(m_steamId);
		w.Write(m_name ?? string.Empty);
		w.Write(m_unitPlayerId);
		w.Write(m_posSaved.x);
		w.Write(m_posSaved.y);
		w.Write(m_skinIsFemale);
		w.Write(m_skinColorSkin);
		w.Write(m_skinHairStyle);
		foreach (Color32 c in new Color32[] { m_skinColorHair, m_skinColorEyes })
		{
			w.Write(c.r);
			w.Write(c.g);
			w.Write(c.b);
		}
		w.Write(m_inventory.Items.Count);
		foreach (CStack stack in m_inventory.Items)
		{
			w.Write(stack.m_item.m_id);
			w.Write(stack.m_nb);
			w.Write(m_inventory.GetItemBarSlot(stack));
		}
	}
	/// <summary>
	/// Item ids are read through the ids of the save. The player joins the player list.
	/// </summary>
	public void Load(BinaryReader r, int build)
	{
		m_steamId = r.ReadUInt64();
		m_name = r.ReadString();
		m_unitPlayerId = r.ReadUInt16();
		m_posSaved = new Vector2(r.ReadSingle(), r.ReadSingle());
		m_skinIsFemale = r.ReadBoolean();
		m_skinColorSkin = r.ReadSingle();
		m_skinHairStyle = r.ReadInt32();
		m_skinColorHair = new Color32(r.ReadByte(), r.ReadByte(), r.ReadByte(), byte.MaxValue);
		m_skinColorEyes = new Color32(r.ReadByte(), r.ReadByte(), r.ReadByte(), byte.MaxValue);
		int nbStacks = r.ReadInt32();
		for (int i = 0; i < nbStacks; i++)
		{
			CItem item = GItems.Items[SSingleton<SItems>.Inst.SaveItemsId[r.ReadUInt16()]];
			int nb = r.ReadInt32();
			int slot = r.ReadInt32();
			if (item == null)
				continue;
			m_inventory.SetInventory_FromNetwork(item, nb);
			m_inventory.SetBarItem_FromNetwork(item, slot);
		}
		if (IsMe())
			m_name = SNetwork.MySteamName;
		SNetwork.Players.Add(this);
	}
}
