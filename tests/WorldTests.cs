using System.Collections.Generic;
using System.Reflection;
using Pathfinding;
using UnityEngine;
using Xunit;

/// <summary>
/// The world grid, its cells, drops and pickups, walls under load, inventories and the route
/// finder, on a small world made the way a new game makes it (SWorldDll.ResetDll, then
/// SWorld.GenerateEmptyWorld), with rock below row 20.
/// </summary>
public class WorldTests
{
	const int Ground = 20;

	CPlayer m_me;

	public WorldTests()
	{
		SOutgame.Params = new CParams();
		m_me = TestGame.SmallWorld(Ground);
		TestGame.SetField(SSingletonMono<SMain>.Inst, "m_simuDeltaTimeD", 0.02);
		TestGame.SetField(SSingletonMono<SMain>.Inst, "m_worldDeltaTimeD", 0.02);
		m_me.m_unitPlayer = new CUnitPlayer(GUnits.player, new Vector2(30.5f, Ground));
	}

	static void RunPickups(int frames)
	{
		for (int k = 0; k < frames; k++)
		{
			GVars.m_simuTimeD += 0.02;
			SSingleton<SPickups>.Inst.UpdateSimuBase();
		}
	}

	static int NbActivePickups()
	{
		int nb = 0;
		for (int i = 0; i < SPickups.Pickups.Count; i++)
			if (SPickups.Pickups[i].m_active)
				nb++;
		return nb;
	}

	static CPlayer AddRemotePlayer(ulong steamId, Vector2 pos)
	{
		CPlayer player = new CPlayer(steamId) { m_isInLobby = true };
		player.m_unitPlayer = new CUnitPlayer(GUnits.player, pos);
		SNetwork.Players.Add(player);
		return player;
	}

	/// <summary>
	/// Hands a message body to the message's own receiver, as SNetworkMessages does.
	/// </summary>
	static void Receive(SMessageBase message, ulong from, CBuffer buffer, int start, int end)
	{
		buffer.m_pos = start;
		TestGame.Call(message, "OnReceivedBase", from, buffer, (uint)end);
	}

	[Fact]
	public void DiggingACell_DropsItsItem_AndThePickupReachesTheInventory()
	{
		int2 cell = new int2(31, Ground - 1);
		SSingleton<SWorld>.Inst.DoDamageToCell(cell, 100, 2, false, m_me.m_unitPlayer);
		Assert.Equal(GItems.rock, SWorld.Grid[cell.x, cell.y].GetContent());
		Assert.Equal(GItems.rock.m_hpMax - 100, SWorld.Grid[cell.x, cell.y].m_contentHP);
		Assert.Equal(0, NbActivePickups());

		SSingleton<SWorld>.Inst.DoDamageToCell(cell, 100, 2, false, m_me.m_unitPlayer);
		Assert.Null(SWorld.Grid[cell.x, cell.y].GetContent());
		Assert.Equal(1, NbActivePickups());
		Assert.Equal(GItems.rock, SPickups.Pickups[0].m_item);

		RunPickups(60);
		Assert.Equal(0, NbActivePickups());
		Assert.Equal(1, m_me.m_inventory.GetStack(GItems.rock).m_nb);
		Assert.Same(m_me.m_inventory.GetStack(GItems.rock), m_me.m_inventory.GetItemInSlot(0));
	}

	[Fact]
	public void DestroyCell_DropsByModeAndByTheContentsDrops()
	{
		SWorld world = SSingleton<SWorld>.Inst;
		world.DestroyCell(new int2(10, Ground - 1), 0);
		Assert.Null(SWorld.Grid[10, Ground - 1].GetContent());
		Assert.Equal(0, NbActivePickups());

		// A one-cell tree is young: it drops nothing; the backwall goes when no content is left.
		world.SetContent(new int2(12, Ground), GItems.tree);
		world.SetContent(new int2(12, Ground), GItems.backwall, true);
		world.DestroyCell(new int2(12, Ground), 2);
		Assert.Equal(0, NbActivePickups());
		Assert.Equal(GItems.backwall, SWorld.Grid[12, Ground].GetBackwall());
		world.DestroyCell(new int2(12, Ground), 2);
		Assert.Null(SWorld.Grid[12, Ground].GetBackwall());
		Assert.Equal(GItems.backwall, SPickups.Pickups[0].m_item);

		// A dead plant drops a dead plant, not itself.
		world.SetContent(new int2(14, Ground), GItems.bush);
		SWorld.Grid[14, Ground].SetDeadPlant(true);
		world.DestroyCell(new int2(14, Ground), 2);
		Assert.Equal(GItems.deadPlant, SPickups.Pickups[1].m_item);
	}

	[Fact]
	public void Pickups_FallToTheGround_AndAThrownOneWaitsBeforeGoingBackToItsThrower()
	{
		SPickups.CreatePickup(GItems.wood, 1f, new Vector2(5.5f, Ground + 6.5f), false);
		CUnitPlayer me = m_me.m_unitPlayer;
		SPickups.CreatePickup(GItems.iron, 1f, me.PosCenter + Vector2.right, true, me);
		RunPickups(50);
		Assert.True(SPickups.Pickups[1].m_active);

		// The first goes up at a random speed, then lies on the ground.
		RunPickups(100);
		Assert.True(SPickups.Pickups[0].m_active);
		Assert.InRange(SPickups.Pickups[0].m_pos.y, Ground, Ground + 0.1f);
		Assert.False(SPickups.Pickups[1].m_active);
		Assert.True(m_me.m_inventory.IsInInventory(GItems.iron));
		Assert.False(m_me.m_inventory.IsInInventory(GItems.wood));
	}

	[Fact]
	public void PlacingABlockAndAWire_SetsTheCellAsTheWorldMessageReadsIt()
	{
		CPlayer builder = AddRemotePlayer(77, new Vector2(20.5f, Ground));
		builder.m_inventory.AddToInventory(GItems.wallWood, 2);
		builder.m_inventory.AddToInventory(GItems.electricWire, 3);
		int2 pos = new int2(22, Ground);
		CBuffer buffer = new CBuffer();
		buffer.WriteUShort2((ushort2)pos);
		buffer.WriteUShort(GItems.wallWood.m_id);
		Receive(SMessageSingleton<SMessageRequestBuild>.Inst, 77, buffer, 0, buffer.m_pos);
		buffer.m_pos = 0;
		buffer.WriteUShort2((ushort2)pos);
		buffer.WriteUShort(GItems.electricWire.m_id);
		buffer.WriteByte(1);
		Receive(SMessageSingleton<SMessageRequestBuildWire>.Inst, 77, buffer, 0, buffer.m_pos);
		Assert.Equal(1, builder.m_inventory.GetStack(GItems.wallWood).m_nb);
		Assert.Equal(2, builder.m_inventory.GetStack(GItems.electricWire).m_nb);

		// The host sends the changed chunk to the player, then a fresh world reads it.
		var messages = SSingleton<SNetworkMessages>.Inst;
		CBuffer sent = (CBuffer)TestGame.Call(messages, "GetBuffer", 77ul, true);
		builder.m_chunksSendTime = new float[SWorld.Gs.x / 4, SWorld.Gs.y / 4];
		int nbChunks = SMessageSingleton<SMessageServerWorld_OnChange>.Inst.Send(builder, int2.zero, new int2(15, 15), GetChunksUpdateTime());
		Assert.True(nbChunks >= 1);
		int end = sent.m_pos;
		SSingleton<SWorld>.Inst.GenerateEmptyWorld();
		Receive(SMessageSingleton<SMessageServerWorld_OnChange>.Inst, 0, sent, 5, end);

		CCell cell = SWorld.Grid[pos.x, pos.y];
		Assert.Equal(GItems.wallWood, cell.GetContent());
		Assert.Equal(GItems.wallWood.m_hpMax, cell.m_contentHP);
		Assert.True(cell.HasFlag(CCell.Flag_HasWireTop));
		Assert.False(cell.HasFlag(CCell.Flag_HasWireRight));
		Assert.Equal(GItems.rock, SWorld.Grid[pos.x, pos.y - 1].GetContent());
		Assert.Equal(1, SWorld.CellsWithForce.Count);
		Assert.Equal(pos.x * SWorld.Gs.y + pos.y, SWorld.CellsWithForce.GetArray()[0]);
	}

	static float[,] GetChunksUpdateTime()
	{
		return (float[,])typeof(SWorldNetwork).GetField("m_chunksUpdateTime", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SSingleton<SWorldNetwork>.Inst);
	}

	[Fact]
	public void AWallLoadedPastItsResistance_Breaks()
	{
		SWorld world = SSingleton<SWorld>.Inst;
		world.SetContent(new int2(40, Ground), GItems.wallWood);
		for (int j = 1; j <= 9; j++)
			world.SetContent(new int2(40, Ground + j), GItems.wallConcrete);
		world.UpdateSimuBase();
		Assert.Equal(GItems.wallWood, SWorld.Grid[40, Ground].GetContent());
		Assert.True(world.GetForceMaxInCell(40, Ground) < GItems.wallWood.m_forceResist);

		world.SetContent(new int2(40, Ground + 10), GItems.wallConcrete);
		world.SetContent(new int2(40, Ground + 11), GItems.wallConcrete);
		world.UpdateSimuBase();
		Assert.Null(SWorld.Grid[40, Ground].GetContent());
		Assert.Equal(GItems.wallConcrete, SWorld.Grid[40, Ground + 1].GetContent());
		Assert.Equal(11, SWorld.CellsWithForce.Count);
		Assert.Equal(GItems.wallWood, SPickups.Pickups[0].m_item);
	}

	[Fact]
	public void SetContent_ResetsTheCellStateOnlyWhenTheContentChanges()
	{
		SWorld world = SSingleton<SWorld>.Inst;
		int2 p = new int2(8, Ground - 1);
		SWorld.Grid[p.x, p.y].SetCustomData(2);
		SWorld.Grid[p.x, p.y].m_contentHP = 3;
		world.SetContent(p, GItems.rock);
		Assert.Equal(2, SWorld.Grid[p.x, p.y].GetCustomData());
		Assert.Equal(GItems.rock.m_hpMax, SWorld.Grid[p.x, p.y].m_contentHP);
		world.SetContent(p, GItems.granit);
		Assert.Equal(0, SWorld.Grid[p.x, p.y].GetCustomData());

		world.SetContent(p, GItems.wallWood);
		world.SetContent(p, GItems.wallConcrete);
		Assert.Equal(1, SWorld.CellsWithForce.Count);
		world.SetContent(p, null);
		Assert.Equal(0, SWorld.CellsWithForce.Count);
	}

	[Fact]
	public void Inventory_RemovesOnlyWhatIsHeld_AndCraftsWhileTheIngredientsLast()
	{
		CInventory inv = m_me.m_inventory;
		inv.AddToInventory(GItems.wood, 5);
		inv.AddToInventory(GItems.dirt, 1);
		Assert.Equal(GItems.dirt, inv.Items[0].m_item);
		Assert.False(inv.RemoveFromInventory(GItems.wood, 6));
		Assert.Equal(5, inv.GetStack(GItems.wood).m_nb);
		Assert.True(inv.RemoveFromInventory(GItems.dirt, 1));
		inv.ItemSelected = inv.GetStack(GItems.dirt);
		Assert.Null(inv.GetItemSelected());
		Assert.Same(inv.GetStack(GItems.dirt), inv.GetItemInSlot(1));

		bool upgraded = false;
		CRecipe recipe = new CRecipe(GItems.wallWood, 2, GItems.wood, 2);
		Assert.Equal(2, inv.Craft(recipe, 3, int2.zero, false, ref upgraded));
		Assert.Equal(1, inv.GetStack(GItems.wood).m_nb);
		Assert.Equal(4, inv.GetStack(GItems.wallWood).m_nb);
		Assert.False(upgraded);
	}

	[Fact]
	public void GetBestActiveOfGroup_TakesTheBestHeld_AndPassiveOnesOnlyWhenOn()
	{
		CInventory inv = m_me.m_inventory;
		inv.AddToInventory(GItems.miniaturizorMK1, 1);
		inv.AddToInventory(GItems.miniaturizorMK5, 1);
		inv.AddToInventory(GItems.ultimateJetpack, 1);
		Assert.Equal(GItems.miniaturizorMK5, inv.GetBestActiveOfGroup("Miniaturizor", false));
		Assert.Null(inv.GetBestActiveOfGroup("Jetpack"));
		Assert.Equal(GItems.ultimateJetpack, inv.GetBestActiveOfGroup("Jetpack", false));
		GItems.ultimateJetpack.GetVars(m_me).IsPassiveItemOn = true;
		Assert.Equal(GItems.ultimateJetpack, inv.GetBestActiveOfGroup("Jetpack"));
		Assert.True(inv.HasAnUpgradeOf(GItems.miniaturizorMK1));
	}

	[Fact]
	public void RouteFinder_WalksOverAStep_FliesOverAWall_AndStopsAtAWallItCannotPass()
	{
		SWorld world = SSingleton<SWorld>.Inst;
		for (int j = 0; j < 8; j++)
			world.SetContent(new int2(40, Ground + j), GItems.wallConcrete);
		world.SetContent(new int2(36, Ground), GItems.rock);
		List<sbyte2> path = new List<sbyte2>();
		Vector2 start = new Vector2(33.5f, Ground + 0.5f);

		SSingleton<SWorld_PF>.Inst.GetPath(GUnits.hound, start, new int2(38, Ground), path);
		Assert.Equal(new int2(38, Ground), new int2(start) + (int2)path[path.Count - 1]);
		Assert.Contains(path, s => (int2)s == new int2(3, 1));

		SSingleton<SWorld_PF>.Inst.GetPath(GUnits.firefly, start, new int2(44, Ground), path);
		Assert.Equal(new int2(44, Ground), new int2(start) + (int2)path[path.Count - 1]);
		Assert.All(path, s => Assert.True(SWorld.Grid[33 + s.x, Ground + s.y].IsPassable()));
		// A path computed elsewhere leads a unit standing away from its start the same way.
		CUnitPF firefly = SUnits.SpawnUnit(GUnits.firefly, new Vector2(25.5f, Ground + 3.5f)) as CUnitPF;
		TestGame.Call(firefly, "SetPfPath", path, start, new int2(44, Ground));
		Assert.Equal(new int2(start) + (int2)path[0], firefly.GetNextPfCell());

		for (int j = 0; j < 40; j++)
			world.SetContent(new int2(30, Ground + j), GItems.wallConcrete);
		SSingleton<SWorld_PF>.Inst.GetPath(GUnits.hound, new Vector2(28.5f, Ground + 0.5f), new int2(31, Ground), path);
		Assert.Equal(new int2(1, 0), (int2)path[path.Count - 1]);
	}

	[Fact]
	public void Tiles_CutTheirImagesUpToTheSheetsLastColumn_InAClonesSheetWidthToo_AndAnItemsOwnIconStays()
	{
		CTile tile = new CTile(6, 0, 3) { m_textureSize = 2048 };
		tile.CreateSprite("items");
		CTile clone = tile.Clone();
		clone.CreateSprite("items");
		foreach (CTile t in new[] { tile, clone })
			Assert.Equal(new[] { 768f, 896f, 1024f }, System.Array.ConvertAll(t.m_sprites, s => s.m_spriteRect.x));
		CTile narrow = new CTile(6, 0, 3);
		narrow.CreateSprite("items");
		Assert.Equal(new Rect(896, 0, 128, 128), narrow.m_sprites[1].m_spriteRect);
		Assert.Equal(new Rect(0, 128, 128, 128), narrow.m_sprites[2].m_spriteRect);

		CItemCell item = new CItemCell(new CTile(0, 0), new CTile(3, 1) { m_textureName = "items_minerals" }, 10, 0, CItemCell.Anchor.Everywhere);
		item.Init();
		Assert.Equal("items_minerals", item.m_tileIcon.m_textureName);
		Assert.Equal(new Rect(384, 128, 128, 128), item.m_tileIcon.m_sprites[0].m_spriteRect);
	}

	[Fact]
	public void TheSunFollowsTheClock()
	{
		SWorld world = SSingleton<SWorld>.Inst;
		GVars.m_clock = 0.5f;
		world.UpdateLightSunValue();
		Assert.Equal(G.m_sunLightDay, G.m_sunLight);
		GVars.m_clock = 0.98f;
		world.UpdateLightSunValue();
		Assert.Equal(G.m_sunLightNight, G.m_sunLight);
		// Night is a third of the day here, so dusk is halfway at clock 5/6.
		GVars.m_clock = 5f / 6f;
		world.UpdateLightSunValue();
		Assert.InRange(G.m_sunLight, 0.5f, 0.6f);
	}

	[Fact]
	public void AMirroredTile_IsLitAtEachCornerAsAPlainOne()
	{
		// Dark left of x 31.5, bright from 32.5: the tile at x 32 spans both.
		for (int i = 0; i < SWorld.Gs.x; i++)
			for (int j = 0; j < SWorld.Gs.y; j++)
				SWorld.Grid[i, j].m_light = i < 32 ? new Color24(10, 10, 10) : new Color24(200, 200, 200);
		CTile tile = GItems.rocketTop.m_tile;
		CMeshQuadLit plain = CMeshQuadLit.Get("Items").DrawTile(tile, 0, new Vector2(32, 30.5f), Color.white);
		CMeshQuadLit mirrored = CMeshQuadLit.Get("Items").DrawTile(tile, 0, new Vector2(32, 30.5f), Color.white, true);
		Assert.Equal(TestGame.GetField<Color[]>(plain, "m_colors"), TestGame.GetField<Color[]>(mirrored, "m_colors"));
	}

	[Fact]
	public void ATint_ShowsOnAnOpaqueSpriteWhateverItsColour()
	{
		CMeshSprite sprite = CMeshSprite.Get("Items").Draw(new Vector2(32, 30.5f), 1, GResources.m_spUiWhite.Sprite, Color.green, 0, false);
		sprite.Tint(Color.red);
		Assert.Equal(Color.red, sprite.m_spriteRenderer.color);
	}
}
