/*
 * Extends CModeSolo for multiplayer: a new game spawns the local player, dead monsters, starting
 * items and 153 metal scrap pickups, and each joining client is spawned with items given only
 * once.
 */
using System.IO.Compression;
using System.Xml.Serialization;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CModeMulti : CModeSolo
{
    public CModeMulti() { }
//#######################################################################################
//#######################################################################################

    public override void OnNewGame()
    {
        SUnits.SpawnUnit(GUnits.player, SWorld.GetBestValidSpawnPoint(false), SNetwork.GetMyPlayer().m_unitPlayerId); 
        SpawnInitialDeadMonsters();
        CreateInitialPlayerItems(SNetwork.GetMyPlayer());
        CreateInitialMetalScrapPickups(153);
    }

    public override void OnClientJoinGame(CPlayer player, bool alreadyRegistered)
    {
        // With m_clientGetHostItems, a new player also gets one of each device or weapon the host
        // holds and the player lacks.
        if (!alreadyRegistered) 
        { 
            CreateInitialPlayerItems(player); 
            if (SOutgame.Params.m_clientGetHostItems)
            {
                foreach (CStack s in SNetwork.GetHost().m_inventory.Items)
                {
                    if ((s.m_item is CItem_Device || s.m_item is CItem_Weapon) && s.m_nb > 0 && player.m_inventory.Items.Find(x => x.m_item == s.m_item) == null) 
                        player.m_inventory.AddToInventory(s.m_item, 1);
                }
            }
        }
        // A saved position of exactly Vector2.zero counts as none.
        SUnits.SpawnUnit(GUnits.player, player.m_posSaved != Vector2.zero ? player.m_posSaved : SWorld.GetBestValidSpawnPoint(false), player.m_unitPlayerId);
    }
}
