/*
 * Base item type: holds an item's id, localized name and description, world and icon sprites, and
 * pickup settings, which subclasses change in their constructors. Init must run before the sprites
 * are used, and RefreshNameDesc before Name, Desc or NameShort are read. Use sends a message with
 * the mouse world position and then runs Use_Local with that same position for the local player.
 */
using MoonSharp.Interpreter;
using System;
using System.Linq;
using UnityEngine;

public class CItem
{
    public string m_codeName;
    public ushort m_id;
    private string m_name;
    private string m_desc;
    public string m_locTextId;
    public string m_tileTextureName;

    public CTile m_tile;
    public CTile m_tileIcon;
    public string m_categoryId;

    public bool m_pickupDrawTileInsteadOfTileIcon;
    public bool m_pickupDrawNormalSize;
    public bool m_pickupPreventPick1sec;
    public bool m_pickupAutoPicked;
    public bool m_stopMonsters;
    public int m_pickupDuration = 1800;

    public CItem(CTile tile, CTile tileIcon)
    {
        m_tile = tile;
        m_tileIcon = tileIcon;
    }
    public static readonly CItem None = new CItem(null, null);

    public string Name { get { return m_name; } }
    public string Desc { get { return m_desc; } }
    /// <summary>
    /// Takes at most five characters, so "Copper" gives "Coppe" and "Ice" stays "Ice"; m_name is
    /// null until RefreshNameDesc succeeds, and this then throws.
    /// </summary>
    public string NameShort { get { return m_name.Substring(0, Mathf.Min(m_name.Length, 5)); } }

    public CItemVars GetVars(CPlayer p)
    {
        return p != null ? p.GetItemVars(this) : null;
    }
    public CItemVars GetVars(CUnitPlayer unitPlayer)
    {
        return GetVars(SNetwork.GetPlayer(unitPlayer));
    }
    public CItemVars GetMyVars()
    {
        return SNetwork.GetMyPlayer().GetItemVars(this);
    }

    public virtual void Init()
    {
        if (m_tile != null)
        {
            m_tile.CreateSprite(m_tileTextureName);
        }

        // An icon with neither sprites nor a texture name gets the shared items_icons sheet; an
        // item with no icon but a tile gets a copy of the tile's cell on the tile's texture.
        if (m_tileIcon != null && m_tileIcon.m_sprites == null && m_tileIcon.m_textureName == null)
        {
            m_tileIcon.m_textureName = "items_icons";
        }
        else if (m_tileIcon == null && m_tile != null)
        {
            m_tileIcon = new CTile(m_tile.m_tileIndex.x, m_tile.m_tileIndex.y, 1, m_tile.m_tileSize.x, m_tile.m_tileSize.y);
            m_tileIcon.m_textureName = m_tile.m_textureName;
        }
        if (m_tileIcon != null)
        {
            m_tileIcon.CreateSprite(m_tileIcon.m_textureName);
        }
    }
    public virtual void OnUpdate() { }
    public virtual void OnDisplayHud(SScreen screen) { }

    internal void Use(bool isShift = false)
    {
        var posWorld = SGame.MouseWorldPos;
        SMessageSingleton<SMessageItemUse>.Inst.Send(this, posWorld, isShift);
        Use_Local(SNetwork.GetMyPlayer(), posWorld, isShift);
    }
    internal virtual void Use_Local(CPlayer player, Vector2 pos, bool isShift) { }

    internal void RefreshNameDesc()
    {
        var text = SLoc.GetText(m_locTextId);
        // The localized text must hold exactly one '|': "Dirt | Soft ground" gives name "Dirt" and
        // desc "Soft ground" plus any subclass addition; otherwise only a warning is logged and
        // the previous name and description stay.
        var parts = text.Split('|');
        if (parts.Length != 2)
        {
            Debug.LogWarning("Error in item " + m_id + " text : [" + text + "]\n");
        }
        else
        {
            m_name = parts[0].Trim();
            m_desc = parts[1].Trim() + GetAdditionalDesc();
        }
    }

    protected virtual string GetAdditionalDesc() { return string.Empty; }
}
