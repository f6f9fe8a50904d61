using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Digging, building, the inventory and items bar, and crafting at an auto-builder, played in a
/// Solo game made through the screens: the mouse on world cells and on the bar, stock and
/// crafting widgets, keys and buttons held as the stand-in player gives them. Each test empties
/// a room around the player (a rock floor, nothing above) and the inventory, then gives the items
/// it plays with.
/// </summary>
public class BuildTests : IClassFixture<BuildTests.SoloGame>
{
	/// <summary>One Solo game for the class; the game goes back Home at the end.</summary>
	public class SoloGame : IDisposable
	{
		public SoloGame() { TestGame.NewSoloGame(); }

		public void Dispose() { TestGame.ToHome(); }
	}

	readonly CInventory m_inv;
	readonly SScreenInventory m_screen;
	/// <summary>The cell the player stands in, on the floor.</summary>
	readonly int2 m_c;

	public BuildTests()
	{
		GVars.m_cinematicIntroTime = -1f;
		m_screen = SSingletonScreen<SScreenInventory>.Inst;
		m_screen.Open(false);
		SScreenCrafting.Close();
		TestGame.SetField(m_screen, "m_lastTimeItemRemoved", float.MinValue);
		m_c = G.m_player.PosCell;
		for (int x = m_c.x - 8; x <= m_c.x + 8; x++)
			for (int y = m_c.y - 3; y <= m_c.y + 6; y++)
			{
				SSingleton<SWorld>.Inst.SetContent(new int2(x, y), null, true);
				SSingleton<SWorld>.Inst.SetContent(new int2(x, y), y < m_c.y ? GItems.rock : null);
				SWorld.Grid[x, y].SetBgSurface(null);
				SWorld.Grid[x, y].SetFlag(CCell.Flag_HasWireRight | CCell.Flag_HasWireTop, false);
				SWorld.Grid[x, y].m_water = 0;
			}
		G.m_player.Pos = new Vector2(m_c.x + 0.5f, m_c.y);
		SSingleton<SPickups>.Inst.CleanAll();
		m_inv = SNetwork.GetMyPlayer().m_inventory;
		m_inv.CleanAll();
		// The camera follows the player: the mouse aims at cells once it has come to rest.
		TestGame.Until(() => ((Vector2)G.m_cameraWorld.transform.position - G.m_player.PosCenter).magnitude < 0.01f);
	}

	static void RunSimu(double seconds)
	{
		double end = GVars.m_simuTimeD + seconds;
		TestGame.Until(() => GVars.m_simuTimeD > end);
	}

	static void MouseOnWorld(Vector2 pos)
	{
		MouseOnGui(SMisc.WorldToGuiPoint(pos));
	}

	static void MouseOnCell(int2 p)
	{
		MouseOnWorld((Vector2)p + Vector2.one * 0.5f);
	}

	static void MouseOnGui(Vector2 gui)
	{
		Vector2 s = gui * SOutgame.GuiToScreen;
		UnityEngine.Input.MouseMove(s.x, s.y);
	}

	/// <summary>Presses and releases the key of the bar slot holding the item, with Ctrl for slots 11 to 20.</summary>
	void Select(CItem item)
	{
		int slot = m_inv.GetItemBarSlot(m_inv.GetStack(item));
		string key = "Alpha" + (slot + 1) % 10, ctrl = slot < 10 ? "wait 0" : "down LeftControl";
		TestGame.Input(ctrl, "down " + key, "up " + key, "wait 1", "up LeftControl");
	}

	/// <summary>Holds the left button on a cell for a few frames, as to build there.</summary>
	void HoldOnCell(int2 p, int frames = 5)
	{
		MouseOnCell(p);
		TestGame.Input("wait 2", "mousedown 0", "wait " + frames, "mouseup 0");
	}

	/// <summary>
	/// Presses the left button on a gui point, moves to another, releases there. A press within
	/// 0.2 s of the last one is a double click, so it first lets that time pass.
	/// </summary>
	static void Drag(Vector2 from, Vector2 to)
	{
		Thread.Sleep(250);
		MouseOnGui(from);
		TestGame.Input("wait 2", "mousedown 0", "wait 2");
		MouseOnGui(to);
		TestGame.Input("wait 3", "mouseup 0", "wait 2");
	}

	List<CGuiItem> Guis(string field)
	{
		return (List<CGuiItem>)typeof(SScreenInventory).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_screen);
	}

	CGuiItem BarSlot(CItem item)
	{
		return Guis("m_guiBarItems")[m_inv.GetItemBarSlot(m_inv.GetStack(item))];
	}

	int Nb(CItem item)
	{
		return m_inv.GetStack(item)?.m_nb ?? 0;
	}

	static bool ActivePickup(CItem item)
	{
		for (int i = 0; i < SPickups.Pickups.Count; i++)
			if (SPickups.Pickups[i].m_active && SPickups.Pickups[i].m_item == item)
				return true;
		return false;
	}

	// ------------------------------------------------------------------ digging

	[Fact]
	public void HoldingTheMiniaturizorOnABlock_DigsIt_AndTheDropFliesIntoTheInventory()
	{
		m_inv.AddToInventory(GItems.miniaturizorMK1, 1);
		int2 cell = new int2(m_c.x + 2, m_c.y - 1);
		MouseOnCell(cell);
		TestGame.Input("wait 2", "down Mouse1");
		TestGame.Until(() => SWorld.Grid[cell.x, cell.y].GetContent() == null, 10);
		TestGame.Input("up Mouse1");
		TestGame.Until(() => Nb(GItems.rock) == 1, 10);
		Assert.False(ActivePickup(GItems.rock));
	}

	[Fact]
	public void Miniaturizor_LeavesFarAndTooHardCells_TakesABackwallOrAWireAlone_AndRepairsWhenHeld()
	{
		m_inv.AddToInventory(GItems.miniaturizorMK1, 1);
		SWorld world = SSingleton<SWorld>.Inst;
		int2 far = new int2(m_c.x + 5, m_c.y - 1), hard = new int2(m_c.x + 2, m_c.y), back = new int2(m_c.x - 2, m_c.y + 1), wire = new int2(m_c.x - 1, m_c.y + 2);
		world.SetContent(hard, GItems.titanium);
		world.SetContent(back, GItems.backwall, true);
		SWorld.Grid[wire.x, wire.y].SetFlag(CCell.Flag_HasWireRight, true);
		SScreenMessages messages = SSingletonScreen<SScreenMessages>.Inst;
		foreach (int2 p in new[] { far, hard })
		{
			MouseOnCell(p);
			TestGame.Input("wait 2", "down Mouse1");
			RunSimu(0.5);
			TestGame.Input("up Mouse1");
		}
		Assert.Equal(GItems.rock.m_hpMax, SWorld.Grid[far.x, far.y].m_contentHP);
		Assert.Equal(GItems.titanium.m_hpMax, SWorld.Grid[hard.x, hard.y].m_contentHP);
		Assert.True(messages.GetNbMessages() > 0);

		// A backwall or a wire with nothing in front goes after half a second of charging.
		MouseOnCell(back);
		TestGame.Input("wait 2", "down Mouse1");
		TestGame.Until(() => SWorld.Grid[back.x, back.y].GetBackwall() == null, 10);
		TestGame.Input("up Mouse1");
		MouseOnWorld(new Vector2(wire.x + 0.7f, wire.y + 0.5f));
		TestGame.Input("wait 2", "down Mouse1");
		TestGame.Until(() => !SWorld.Grid[wire.x, wire.y].HasFlag(CCell.Flag_HasWireRight), 10);
		TestGame.Input("up Mouse1");
		Assert.Equal(1, Nb(GItems.electricWire));
		TestGame.Until(() => Nb(GItems.backwall) == 1, 10);

		// The selected miniaturizor under the fire button repairs a damaged block.
		SWorld.Grid[hard.x, hard.y].m_contentHP = 100;
		Select(GItems.miniaturizorMK1);
		MouseOnCell(hard);
		TestGame.Input("wait 2", "down Mouse0");
		TestGame.Until(() => SWorld.Grid[hard.x, hard.y].m_contentHP > 100, 10);
		TestGame.Input("up Mouse0");
	}

	// ------------------------------------------------------------------ building

	[Fact]
	public void ItemsBar_PlacesABlockABackwallAndAWire_WhereTheButtonIsHeld()
	{
		m_inv.AddToInventory(GItems.wallWood, 5);
		m_inv.AddToInventory(GItems.backwall, 5);
		m_inv.AddToInventory(GItems.electricWire, 5);
		int2 block = new int2(m_c.x + 2, m_c.y), back = new int2(m_c.x - 2, m_c.y + 1);

		Select(GItems.wallWood);
		HoldOnCell(block);
		Assert.Equal(GItems.wallWood, SWorld.Grid[block.x, block.y].GetContent());
		Assert.Equal(4, Nb(GItems.wallWood));

		Select(GItems.backwall);
		HoldOnCell(back);
		Assert.Equal(GItems.backwall, SWorld.Grid[back.x, back.y].GetBackwall());
		Assert.Null(SWorld.Grid[back.x, back.y].GetContent());
		Assert.Equal(4, Nb(GItems.backwall));

		// A wire lies along the edge of the backwall's cell that the mouse is nearest.
		Select(GItems.electricWire);
		MouseOnWorld(new Vector2(back.x + 0.7f, back.y + 0.5f));
		TestGame.Input("wait 2", "mousedown 0", "wait 5", "mouseup 0");
		Assert.True(SWorld.Grid[back.x, back.y].HasFlag(CCell.Flag_HasWireRight));
		Assert.False(SWorld.Grid[back.x, back.y].HasFlag(CCell.Flag_HasWireTop));
		Assert.Equal(4, Nb(GItems.electricWire));
	}

	[Fact]
	public void Building_SkipsThePlayersCellFarCellsAndWhatIsAlreadyThere_ReplacesAWall_AndAWireStrokeFromAWireRemoves()
	{
		m_inv.AddToInventory(GItems.wallWood, 5);
		m_inv.AddToInventory(GItems.wallConcrete, 5);
		m_inv.AddToInventory(GItems.backwall, 5);
		m_inv.AddToInventory(GItems.electricWire, 1);
		int2 block = new int2(m_c.x + 2, m_c.y), back = new int2(m_c.x - 2, m_c.y + 1), far = new int2(m_c.x + 6, m_c.y);

		Select(GItems.wallWood);
		HoldOnCell(m_c);
		HoldOnCell(far);
		Assert.Null(SWorld.Grid[m_c.x, m_c.y].GetContent());
		Assert.Null(SWorld.Grid[far.x, far.y].GetContent());
		Assert.Equal(5, Nb(GItems.wallWood));
		HoldOnCell(block);
		HoldOnCell(block);
		Assert.Equal(4, Nb(GItems.wallWood));

		// Held on a wall, another wall takes its place and the old one drops.
		Select(GItems.wallConcrete);
		HoldOnCell(block);
		Assert.Equal(GItems.wallConcrete, SWorld.Grid[block.x, block.y].GetContent());
		Assert.Equal(4, Nb(GItems.wallConcrete));
		TestGame.Until(() => Nb(GItems.wallWood) == 5, 10);

		// A backwall goes behind a block, once however long the button is held.
		Select(GItems.backwall);
		HoldOnCell(block, 20);
		Assert.Equal(GItems.backwall, SWorld.Grid[block.x, block.y].GetBackwall());
		Assert.Equal(GItems.wallConcrete, SWorld.Grid[block.x, block.y].GetContent());
		Assert.Equal(4, Nb(GItems.backwall));

		// The last wire laid, a stroke that starts on it takes it back.
		HoldOnCell(back);
		Select(GItems.electricWire);
		Vector2 edge = new Vector2(back.x + 0.7f, back.y + 0.5f);
		for (int i = 0; i < 2; i++)
		{
			MouseOnWorld(edge);
			TestGame.Input("wait 2", "mousedown 0", "wait 3", "mouseup 0");
			Assert.Equal(i == 0, SWorld.Grid[back.x, back.y].HasFlag(CCell.Flag_HasWireRight));
			Assert.Equal(i, Nb(GItems.electricWire));
		}
	}

	// ------------------------------------------------------------------ inventory and items bar

	[Fact]
	public void InventoryAndBar_SelectByKeyWheelAndClick_DragBetweenStockAndBar_ThrowAndDelete()
	{
		m_inv.AddToInventory(GItems.wallWood, 5);
		m_inv.AddToInventory(GItems.backwall, 5);
		m_inv.AddToInventory(GItems.iron, 3, false, false);
		List<CGuiItem> bar = Guis("m_guiBarItems");
		Assert.Equal(-1, m_inv.GetItemBarSlot(m_inv.GetStack(GItems.iron)));

		Select(GItems.backwall);
		Assert.Equal(GItems.backwall, m_inv.GetItemSelected());
		// The wheel goes to the next slot holding something, round the bar.
		TestGame.Input("wheel -1");
		Assert.Equal(GItems.wallWood, m_inv.GetItemSelected());
		TestGame.Input("wheel 1");
		Assert.Equal(GItems.backwall, m_inv.GetItemSelected());
		Drag(BarSlot(GItems.wallWood).GetCenter(), BarSlot(GItems.wallWood).GetCenter());
		Assert.Equal(GItems.wallWood, m_inv.GetItemSelected());

		// I opens the stock; an item dragged from it onto a bar slot goes there.
		TestGame.Input("down I", "up I", "wait 2");
		Assert.True(m_screen.IsOpen());
		CGuiItem iron = Guis("m_guiStockItems").Find(g => g.IsVisible() && g.m_stack?.m_item == GItems.iron);
		Drag(iron.GetCenter(), bar[5].GetCenter());
		Assert.Same(m_inv.GetStack(GItems.iron), m_inv.BarItems[5]);
		Assert.Equal(GItems.iron, m_inv.GetItemSelected());
		// A bar item dragged onto the stock leaves the bar, not the inventory.
		Drag(BarSlot(GItems.wallWood).GetCenter(), m_screen.m_panelStock.GetCenter());
		Assert.Equal(-1, m_inv.GetItemBarSlot(m_inv.GetStack(GItems.wallWood)));
		Assert.Equal(5, Nb(GItems.wallWood));
		TestGame.Click(m_screen.m_btClose);
		Assert.False(m_screen.IsOpen());

		// Released in the world out of reach, a dragged item is thrown there.
		Drag(bar[5].GetCenter(), SMisc.WorldToGuiPoint(G.m_player.PosCenter + new Vector2(6.5f, 1)));
		Assert.Equal(2, Nb(GItems.iron));
		Assert.True(ActivePickup(GItems.iron));

		// Delete asks first; the confirmation removes the whole stack.
		Select(GItems.backwall);
		TestGame.Input("down Delete", "up Delete");
		SScreenPopup popup = SSingletonScreen<SScreenPopup>.Inst;
		TestGame.Until(() => popup.IsActive(true));
		Assert.Equal(5, Nb(GItems.backwall));
		TestGame.Click(popup.m_btPopinYes);
		TestGame.Until(() => !popup.IsActive(false));
		Assert.Equal(0, Nb(GItems.backwall));
	}

	[Fact]
	public void Bar_CtrlKeysTheRightHalf_XTheLastSelection_DoubleClickRemoves_BarDragSwaps_ShiftThrowsTen_DeleteAgainAsksNot()
	{
		m_inv.AddToInventory(GItems.wallWood, 20);
		m_inv.AddToInventory(GItems.iron, 12);
		m_inv.AddToInventory(GItems.wood, 3);
		List<CGuiItem> bar = Guis("m_guiBarItems");
		m_inv.SetItemToBar(m_inv.GetStack(GItems.wood), 12);

		Select(GItems.wood);
		Assert.Equal(GItems.wood, m_inv.GetItemSelected());
		Select(GItems.iron);
		TestGame.Input("down X", "up X");
		Assert.Equal(GItems.wood, m_inv.GetItemSelected());

		// A bar item dropped on another's slot swaps the two.
		int a = 12, b = m_inv.GetItemBarSlot(m_inv.GetStack(GItems.iron));
		Drag(bar[b].GetCenter(), bar[a].GetCenter());
		Assert.Same(m_inv.GetStack(GItems.iron), m_inv.BarItems[a]);
		Assert.Same(m_inv.GetStack(GItems.wood), m_inv.BarItems[b]);

		// Two presses within 0.2 s on a bar item take it off the bar.
		MouseOnGui(bar[b].GetCenter());
		TestGame.Input("wait 2", "mousedown 0", "mouseup 0", "wait 1", "mousedown 0", "mouseup 0", "wait 2");
		Assert.Equal(-1, m_inv.GetItemBarSlot(m_inv.GetStack(GItems.wood)));
		Assert.Equal(3, Nb(GItems.wood));

		// Shift throws ten at once.
		TestGame.Input("down LeftShift");
		Drag(bar[a].GetCenter(), SMisc.WorldToGuiPoint(G.m_player.PosCenter + new Vector2(-6.5f, 1)));
		TestGame.Input("up LeftShift");
		Assert.Equal(2, Nb(GItems.iron));

		// Within ten seconds of a deletion, Delete removes at once.
		Select(GItems.wallWood);
		TestGame.Input("down Delete", "up Delete");
		TestGame.Until(() => SSingletonScreen<SScreenPopup>.Inst.IsActive(true));
		TestGame.Click(SSingletonScreen<SScreenPopup>.Inst.m_btPopinYes);
		Select(GItems.iron);
		TestGame.Input("down Delete", "up Delete", "wait 2");
		Assert.False(SSingletonScreen<SScreenPopup>.Inst.IsActive(false));
		Assert.Equal(0, Nb(GItems.wallWood) + Nb(GItems.iron));
	}

	// ------------------------------------------------------------------ crafting

	/// <summary>Builds the auto-builder from the bar on the floor dx cells beside the player and opens it with the Use key.</summary>
	int2 OpenAutoBuilder(CItem_MachineAutoBuilder item, int dx)
	{
		int2 ab = new int2(m_c.x + dx, m_c.y);
		m_inv.AddToInventory(item, 1);
		Select(item);
		HoldOnCell(ab);
		Assert.Equal(item, SWorld.Grid[ab.x, ab.y].GetContent());
		MouseOnCell(ab);
		TestGame.Input("wait 3", "down E", "up E", "wait 3");
		Assert.Same(item, SScreenCrafting.GetOpenAutobuilder());
		return ab;
	}

	static SScreenCrafting.GuiRecipe Recipe(CItem item)
	{
		List<SScreenCrafting.GuiRecipe> recipes = (List<SScreenCrafting.GuiRecipe>)typeof(SScreenCrafting).GetField("m_guiRecipes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SSingletonScreen<SScreenCrafting>.Inst);
		return recipes.Find(r => r.m_gui.IsVisible() && r.m_guiOut.m_stack.m_item == item);
	}

	[Fact]
	public void AutoBuilder_PlacedAndUsed_OpensCrafting_WhereARecipeClickCrafts()
	{
		m_inv.AddToInventory(GItems.wood, 5);
		OpenAutoBuilder(GItems.autoBuilderMK1, 2);
		TestGame.Click(Recipe(GItems.wallWood).m_guiOut);
		Assert.Equal(3, Nb(GItems.wood));
		Assert.Equal(4, Nb(GItems.wallWood));
		TestGame.Input("down E", "up E", "wait 2");
		Assert.False(SScreenCrafting.IsOpen());
	}

	[Fact]
	public void Crafting_LockedRecipesDoNothing_ShiftCraftsWhileIngredientsLast_EscapeAndWalkingAwayClose_TheUltimateOneIsFree()
	{
		m_inv.AddToInventory(GItems.wood, 5);
		int2 ab = OpenAutoBuilder(GItems.autoBuilderMK1, 2);
		SScreenCrafting.GuiRecipe backwall = Recipe(GItems.backwall);
		Assert.True(backwall.m_guiOut.m_isLocked);
		TestGame.Click(backwall.m_guiOut);
		Assert.Equal(0, Nb(GItems.backwall));
		Assert.Equal(5, Nb(GItems.wood));

		TestGame.Input("down LeftShift");
		TestGame.Click(Recipe(GItems.wallWood).m_guiOut);
		TestGame.Input("up LeftShift");
		Assert.Equal(1, Nb(GItems.wood));
		Assert.Equal(8, Nb(GItems.wallWood));

		// Escape closes the crafting panel, then the stock, before it would pause.
		TestGame.Input("down I", "up I", "wait 2", "down Escape", "up Escape", "wait 2");
		Assert.False(SScreenCrafting.IsOpen());
		Assert.True(m_screen.IsOpen());
		TestGame.Input("down Escape", "up Escape", "wait 2");
		Assert.False(m_screen.IsOpen());
		Assert.False(SSingletonScreen<SScreenPause>.Inst.IsActive(false));

		// Use at another builder while one is open switches to it; at the ultimate one all is free.
		MouseOnCell(ab);
		TestGame.Input("wait 3", "down E", "up E", "wait 3");
		Assert.True(SScreenCrafting.IsOpen());
		OpenAutoBuilder(GItems.autoBuilderUltimate, -1);
		TestGame.Click(Recipe(GItems.electricWire).m_guiOut);
		Assert.Equal(10, Nb(GItems.electricWire));
		Assert.Equal(1, Nb(GItems.wood));

		G.m_player.Pos = new Vector2(m_c.x + 6.5f, m_c.y);
		TestGame.Frames(3);
		Assert.False(SScreenCrafting.IsOpen());
	}
}
