/*
 * Shows the crafting panel of the autobuilder machine the player is next to. The open machine is
 * known only by its grid cell, m_openAutobuilderPos, which is int2.negative while the panel is
 * closed. Each frame OnUpdate first handles the use key against SItems.ActivableItemPos to open,
 * switch or close the panel. It closes the panel when the player is more than 3.8 units away or
 * the cell no longer holds an autobuilder. Otherwise it lays out the recipes that pass the tab
 * filter in titled groups of two columns, using a growing pool of GuiRecipe widgets, and a click
 * on a recipe output runs CraftItem.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class SScreenCrafting : SSingletonScreen<SScreenCrafting>
{
	public CGuiPanel        m_panelCraft;
	public CGuiScroll       m_panelScroll;
	public CGuiText         m_titleLeft;
	public CGuiText         m_titleRight;
	public CGuiText         m_titleLeft2;
	public CGuiText         m_titleRight2;
	private CGuiBitmap      m_bmpSeparator1;
	private CGuiBitmap      m_bmpSeparator2;
	public Sprite           m_spItemLocked;
	public CGuiButton       m_btClose;
	/// <summary>
	/// One tab per FiltersTypes entry, plus one extra last tab that toggles m_filterAdds instead of
	/// selecting a type.
	/// </summary>
	private List<CGuiItem>  m_btFilters = new List<CGuiItem>();
	/// <summary>
	/// Pool of recipe widgets that grows on demand and never shrinks; widgets not used this frame
	/// are hidden.
	/// </summary>
	private List<GuiRecipe> m_guiRecipes = new List<GuiRecipe>();
	/// <summary>
	/// Index into FiltersTypes; 0 holds null and shows every recipe.
	/// </summary>
	private int             m_filterIndex;
	/// <summary>
	/// When true, owned weapons and devices and the MK1 autobuilder recipe are listed too.
	/// </summary>
	private bool            m_filterAdds;
	/// <summary>
	/// Group headers and m_bmpGroupsSeparators are pooled in parallel and share indices.
	/// </summary>
	private List<CGuiText>    m_txtGroups = new List<CGuiText>();
	private List<CGuiBitmap>  m_bmpGroupsSeparators = new List<CGuiBitmap>();

	public static int FiltersSeparation = 10;
	
	public static bool IsOpen()
	{
		return Inst.m_openAutobuilderPos != int2.negative;
	}
	public static void        Close()
	{
		Inst.m_openAutobuilderPos = int2.negative;
	}

	/// <summary>
	/// The order matches the tab order and the icon tile column used for each tab.
	/// </summary>
	private static System.Type[] FiltersTypes = {   null, 
													typeof(CItem_Device),
													typeof(CItem_Weapon),
													typeof(CItem_Wall),
													typeof(CItem_Defense),
													typeof(CItem_Machine),
													typeof(IItem_MineralMaterial),
		};
	private       int2          m_openAutobuilderPos = int2.negative;

	public static CItem_MachineAutoBuilder GetOpenAutobuilder()
	{
		int2 pos = Inst.m_openAutobuilderPos;
		// The cell content is read on every call, so the result becomes null once the cell no
		// longer holds an autobuilder.
		return pos != int2.negative ? SWorld.Grid[pos.x, pos.y].GetContent() as CItem_MachineAutoBuilder : null;
	}
	public static List<CRecipe>            GetOpenRecipes()
	{
		return GetOpenAutobuilder() != null ? GetOpenAutobuilder().GetRecipes() : null;
	}

	//======================================================================
	public static bool IsOpenAndMouseInside()
	{
		return IsOpen() && Inst.m_panelScroll.GetRect().Contains(SOutgame.MouseGuiPos);
	}

	//======================================================================
	protected override void OnInit()
	{
		// bitmaps
		m_btClose.Init (this, m_panelCraft);
		m_btClose.m_backSprite = GResources.m_spUiClose;

		m_titleLeft.Init(  this, m_panelScroll.GetScrollChild());
		m_titleLeft.m_textColor = GColors.m_textBlueLight.Color;
		m_titleRight.Init( this, m_panelScroll.GetScrollChild());
		m_titleRight.m_textColor = GColors.m_textBlueLight.Color;
		m_titleLeft2.Init(  this, m_panelScroll.GetScrollChild());
		m_titleLeft2.m_textColor = GColors.m_textBlueLight.Color;
		m_titleRight2.Init( this, m_panelScroll.GetScrollChild());
		m_titleRight2.m_textColor = GColors.m_textBlueLight.Color;

		// Vertical separators at x 344 and 764 divide the recipe columns; their height is rescaled
		// every update.
		m_bmpSeparator1 = new CGuiBitmap(this, m_panelScroll.GetScrollChild(), EAnchor.UpperLeft, 344, -10, EAnchor.UpperCenter ) { m_sprite = GResources.m_spUiWhite.Sprite};
		m_bmpSeparator2 = new CGuiBitmap(this, m_panelScroll.GetScrollChild(), EAnchor.UpperLeft, 764, -10, EAnchor.UpperCenter ) { m_sprite = GResources.m_spUiWhite.Sprite };

		Color uiColor = GColors.m_uiButton.Color;
		// Same hue as the UI buttons, at 20% alpha.
		m_bmpSeparator1.SetColor(new Color(uiColor.r, uiColor.g, uiColor.b, 0.2f));
		m_bmpSeparator2.SetColor(new Color(uiColor.r, uiColor.g, uiColor.b, 0.2f));
		
		// craft filters
		for (int i = 0; i < FiltersTypes.Length + 1; i++)
		{
			// The extra last tab is anchored at the panel's lower left at y 80. The other tabs
			// stack downward from -60 in steps of 79 + FiltersSeparation, so with a separation of
			// 10, tab 2 sits at -60-158-20 = -238.
			bool right = i >= FiltersTypes.Length;
			m_btFilters.Add(new CGuiItem(this, m_panelCraft, right ? EAnchor.LowerLeft : EAnchor.UpperLeft, -79, right ? 80 : -60 - i * 79 - i * FiltersSeparation, EAnchor.UpperLeft) { m_isBackVisible = true, m_size = 80 });

			// Each tab icon is tile column i, row 7, of items_icons.
			m_btFilters[i].m_bmpItem.m_tile = new CTile(i, 7, 1, 128, 128);
			m_btFilters[i].m_bmpItem.m_tile.CreateSprite("items_icons");
			m_btFilters[i].m_backSprite = GResources.m_spUiAutobuilderTab;
			m_btFilters[i].m_backHLSprite = GResources.m_spUiAutobuilderTabSelected;
			m_btFilters[i].m_bmpNb.SetVisible(false);
		}
	}

	//======================================================================
	protected override void OnActivate()
	{
		m_panelCraft.SetVisible(false);
		// Every activation starts with the panel closed.
		m_openAutobuilderPos = int2.negative;
		for (int i = 0; i < m_txtGroups.Count; i++)
		{
			// Primes each header's change tracker with an empty string, so the IsModified check in
			// the layout sees a change and rewrites the header text.
			m_txtGroups[i].m_str.IsModified(string.Empty);
		}

		m_btFilters[0].m_tooltipCustomName = SLoc.GetText("CRAFT_FILTER_ALL");
		m_btFilters[0].m_tooltipCustomDesc = SLoc.GetText("CRAFT_FILTER_ALL_DESC");
		for (int i = 1; i < m_btFilters.Count - 1; i++)
		{
			// Type tab tooltips use the uppercased type name as the text key, for example
			// "CITEM_WEAPON".
			m_btFilters[i].m_tooltipCustomName = SLoc.GetText(FiltersTypes[i].Name.ToUpper());
			m_btFilters[i].m_tooltipCustomDesc = SLoc.GetText("CRAFT_FILTER_DESC", false, SLoc.GetText(FiltersTypes[i].Name.ToUpper()));
		}
		m_btFilters[m_btFilters.Count-1].m_tooltipCustomName = SLoc.GetText("CRAFT_FILTER_ADD");
		m_btFilters[m_btFilters.Count-1].m_tooltipCustomDesc = SLoc.GetText("CRAFT_FILTER_ADD_DESC");
	}
	private bool temp_isOpenBackup; // Used to check if menu was opened last frame

	//======================================================================
	protected override void OnUpdate()
	{
		if(IsOpen() != temp_isOpenBackup)
		{
			temp_isOpenBackup = IsOpen();
		}

		CInventory myInv             = SItems.GetMyInventory();
		Vector2    activableItemPos  = SItems.ActivableItemPos;
		// A zero ActivableItemPos is treated as nothing activable.
		CItem_MachineAutoBuilder          newAutobuilder = activableItemPos != Vector2.zero ? SWorld.Inst.GetCellContent(activableItemPos) as CItem_MachineAutoBuilder : null;
		List<CRecipe> newRecipes = newAutobuilder != null ? newAutobuilder.GetRecipes() : null;

		CItem_MachineAutoBuilder          openAutobuilder     = m_openAutobuilderPos != int2.negative ? SWorld.Grid[m_openAutobuilderPos.x, m_openAutobuilderPos.y].GetContent() as CItem_MachineAutoBuilder : null;
		List<CRecipe>             machRecipes = openAutobuilder != null ? openAutobuilder.GetRecipes() : null;

		// button - open menu
		if (SInputs.use.IsKeyDown())
		{
			if (IsOpen())
			{
				// Recipe lists are compared by reference. Pressing use on a different autobuilder
				// switches to it; otherwise the key closes the panel.
				if (newRecipes != null && newRecipes != machRecipes)
					OpenPanel(new int2(activableItemPos));
				else
					Close();
			}
			else
			{
				if (newRecipes != null)
					OpenPanel(new int2(activableItemPos));
			}
		}

		if (IsOpen())
		{
			// The distance is measured from the cell centre to the player centre.
			Vector2 toAutobuilder = (Vector2)m_openAutobuilderPos + 0.5f * Vector2.one - G.m_player.PosCenter;
			if (toAutobuilder.magnitude > 3.8f		// close because too far
				|| GetOpenRecipes() == null		// close because did not find item we come to browse
				|| m_btClose.IsClicked())
				Close();
		}

		// if menu is open
		if (IsOpen())
		{
			// Crafting list initialization

			// Filters
			for (int i = 0; i < m_btFilters.Count-1; i++)
			{
				// The last tab is left out of this loop because it toggles m_filterAdds instead of
				// selecting a filter.
				if (m_btFilters[i].IsClicked())
				{
					m_filterIndex = i;
				}
				m_btFilters[i].m_isHL = (i == m_filterIndex);
			}
			if (m_btFilters[m_btFilters.Count-1].IsClicked())
			{
				m_filterAdds = !m_filterAdds;
			}
			m_btFilters[m_btFilters.Count-1].m_isHL = m_filterAdds;

			int gui_right             = 0;
			// gui_y runs downward from -90 and later gives the scroll height. gui_right counts the
			// rows of the current group, and groupNb counts the headers used this frame.
			int gui_y                 = -90;
			int gui_x                 = 0;
			int groupNb = 0;
			string lastgroup = "";			// To find group change
			int guiNumberCur = 0;			// the current number of gui obj that are active


			// Read again because the use key may have switched to another autobuilder earlier this
			// frame.
			machRecipes = GetOpenRecipes();
			bool allFree = (openAutobuilder != null ? openAutobuilder.m_allFree : false);
			bool justUpgraded = false;


			for (int i = 0; i < machRecipes.Count; i++) // boucle sur les recettes du menu curr (béquet appro)
			{
				CRecipe recipe = machRecipes[i];
				CItem recipeItem = recipe.m_out.m_item;
				
				// A recipe passes when its output type equals the filter type, derives from it, or
				// implements it; the last case covers the interface filter.
				if (FiltersTypes[m_filterIndex] != null && recipeItem.GetType() != FiltersTypes[m_filterIndex] && !recipeItem.GetType().IsSubclassOf(FiltersTypes[m_filterIndex]) && !FiltersTypes[m_filterIndex].IsAssignableFrom(recipeItem.GetType()))
					continue; // If type of recipe is not corresponding to currently displayed types, skip



				// Unless the toggle is on, weapons and non-consumable devices are hidden when a
				// stack of them with a count above zero is in the inventory, or when an upgrade of
				// them is owned. Here && binds tighter than ||.
				if(!m_filterAdds && (recipeItem is CItem_Weapon || recipeItem is CItem_Device && (recipeItem as CItem_Device).m_type != CItem_Device.Type.Consumable) 
				   &&  (myInv.GetStack(recipeItem) != null && myInv.GetStack(recipeItem).m_nb > 0 || myInv.HasAnUpgradeOf(recipeItem))) // Don't show weapons and devices already owned or upgraded
				   		continue;
				
				
				if(!m_filterAdds && recipeItem == GItems.autoBuilderMK1)
					continue; // Do no show build columns automatically, user has to unlock it with an option
				

				// A header is added whenever the group id differs from that of the previous listed
				// recipe. A group that reappears after another group therefore gets a second
				// header.
				if (recipe.m_groupId != lastgroup) // If current recipe is in a different group than previous one
				{
					// The previous group's rows are folded into two columns before the new header.
					MakeColumn(guiNumberCur, gui_right, ref gui_y);
					gui_right = 0;

					lastgroup = recipe.m_groupId;


					// Make text gui object to have recipe group name
					if (m_txtGroups.Count <= groupNb)
					{
						m_txtGroups.Add(new CGuiText(this, m_panelScroll.GetScrollChild(), EAnchor.UpperLeft, 20, 0, EAnchor.UpperLeft, string.Empty, 25, false) { m_textAlign = TextAlignment.Right, m_textColor = GColors.m_textBlueLight.Color });
						m_bmpGroupsSeparators.Add(new CGuiBitmap(this, m_panelScroll.GetScrollChild() ,EAnchor.UpperLeft, 22, 0, EAnchor.UpperLeft) { m_scale = new Vector2(48, 0.1f), m_sprite = GResources.m_spUiWhite.Sprite });
						m_bmpGroupsSeparators[m_bmpGroupsSeparators.Count - 1].SetColor(GColors.m_textBlueLight.Color);
						
					}
					// The text is rewritten only when the group name for this header slot changed.
					if (m_txtGroups[groupNb].m_str.IsModified(lastgroup))
					{
						m_txtGroups[groupNb].SetText(lastgroup + ":");
					}
					// The header and separator sit 15 and 20 units above the current y, and 70
					// units are then skipped before the first recipe.
					m_txtGroups[groupNb].m_y = gui_y + 15;
					m_bmpGroupsSeparators[groupNb].m_y = gui_y + 20;
					m_bmpGroupsSeparators[groupNb].SetVisible(true);
					groupNb++;

					gui_y -= 35 * 2;

					gui_x = 0;



				}
				if (m_guiRecipes.Count <= guiNumberCur)
					m_guiRecipes.Add(new GuiRecipe(this, m_panelScroll.GetScrollChild(), m_spItemLocked, m_guiRecipes.Count));



				
				GuiRecipe guiRecipe = m_guiRecipes[guiNumberCur];
				guiRecipe.SetRecipe(recipe, allFree);



				// Rows are first stacked in one column, 72 apart; MakeColumn later moves the
				// second half to the right.
				guiRecipe.m_gui.m_y = gui_y;
				guiRecipe.m_gui.m_x = gui_x + 30;


				guiNumberCur++;
				gui_right++;
				gui_y -= 72;






				// For an autobuilder upgrade recipe, the first ingredient gets the same flag as an
				// all-free machine.
				bool isUpgrade = recipe.IsAutoBuilderUpgrade(m_openAutobuilderPos);
				bool inInv1 = myInv.IsStackInInventory(recipe.m_in1, guiRecipe.m_guiIn1, allFree || isUpgrade);
				bool inInv2 = myInv.IsStackInInventory(recipe.m_in2, guiRecipe.m_guiIn2, allFree);
				bool inInv3 = myInv.IsStackInInventory(recipe.m_in3, guiRecipe.m_guiIn3, allFree);

				// In debug mode the output can be clicked even without the ingredients, but the
				// lock overlay still shows what is missing.
				guiRecipe.m_guiOut.m_isLocked = !(inInv1 && inInv2 && inInv3) && !G.m_debug;
				guiRecipe.m_guiOut.m_bmpAdditionnal.SetVisible(!(inInv1 && inInv2 && inInv3));

				if (guiRecipe.m_guiOut.IsClicked())
				{
					// Holding shift asks for 10 crafts at once.
					CraftItem(guiRecipe, recipe, SInputs.shift.IsKey() ? 10 : 1, ref justUpgraded, allFree);

					if (openAutobuilder != null)
						GVars.m_autoBuilderLevelUsed = Mathf.Max(GVars.m_autoBuilderLevelUsed, (int) openAutobuilder.m_customValue);
				}
			}

			// Folds the last group, which no later group change would fold.
			MakeColumn(guiNumberCur, gui_right, ref gui_y);

			// gui_y is negative, so its negation is the total height used.
			m_panelScroll.m_zoneHeight = -gui_y;

			if (justUpgraded)
			{
				// After an upgrade the scroll jumps to the end. Reopening at the same cell sets
				// the title again from the machine now in that cell.
				m_panelScroll.m_zoneHeight = 100000;
				m_panelScroll.SetScrollValue(100000);
				OpenPanel(m_openAutobuilderPos);
			}
			




			// FOR SCROLL PANEL
			m_panelCraft.m_height = (int)SOutgame.ScreenGuiSize.y - 195;
			// The scroll area is 66 units shorter than the panel, which is the screen height minus
			// 195.
			m_panelScroll.m_size.y = (int)SOutgame.ScreenGuiSize.y - 195 - 60 - 6;
			// Separators are stretched to the zone height minus 40, divided by the sprite height
			// in pixels.
			m_bmpSeparator1.m_scale = new Vector2(4.8f, (m_panelScroll.m_zoneHeight - 40) / m_bmpSeparator1.m_sprite.rect.height);
			m_bmpSeparator2.m_scale = new Vector2(4.8f, (m_panelScroll.m_zoneHeight - 40) / m_bmpSeparator2.m_sprite.rect.height);
			

			// set visibility on or off for every item that ar enot in the currently displayed recipe list
			int scrollPosY = m_panelScroll.GetScrollChild().m_y;
			float sizeY = m_panelScroll.m_size.y;
			for (int i = 0; i < m_guiRecipes.Count; i++)
			{
				CGuiBasic gui = m_guiRecipes[i].m_gui;
				// Only widgets used this frame and inside the visible window, with a 36 unit
				// margin, are shown. With scroll child y at 500 and height 600, this is -1136 < y
				// < -464.
				gui.SetVisible(i < guiNumberCur && gui.m_y < -scrollPosY + 36 && gui.m_y > -scrollPosY - sizeY - 36);
			}
			for (int i = 0; i < m_txtGroups.Count; i++)
			{
				m_txtGroups[i].SetVisible(i< groupNb);
				m_bmpGroupsSeparators[i].SetVisible(i<groupNb);
			}
		}

		m_panelCraft.SetVisible(IsOpen());
		m_panelScroll.SetVisible(IsOpen());
	}

	/// <summary>
	/// Splits the last iGuiRecipeInGroup rows, ending at index iGuiRecipe-1, into two columns. The
	/// last floor(n/2) rows move 420 right and rise ceil(n/2)*72, and y rises floor(n/2)*72 so the
	/// next group starts under the longer left column. With 5 rows, rows 3 and 4 rise 216 into
	/// slots 0 and 1, and y rises 144; with 0 rows nothing changes.
	/// </summary>
	private void MakeColumn(int iGuiRecipe, int iGuiRecipeInGroup, ref int y)
	{
		int n1 = Mathf.FloorToInt(iGuiRecipeInGroup / 2.0f);
		int n2 = Mathf.CeilToInt(iGuiRecipeInGroup / 2.0f);

		for (int i = 0; i < n1; i++)
		{
			m_guiRecipes[iGuiRecipe - 1 - i].m_gui.m_x += 420;
			m_guiRecipes[iGuiRecipe - 1 - i].m_gui.m_y += n2 * 72;
		}
		y += n1 * 72;
	}

	//=========================================================================
	void OpenPanel(int2 autobuilderPos)
	{
		// A zero position counts as nothing to open and closes the panel.
		if ((Vector2)autobuilderPos == Vector2.zero)
			Close();
		else
		{
			m_openAutobuilderPos = autobuilderPos;
			m_panelCraft.SetTitle(GetOpenAutobuilder().Name.ToUpper());
		}
	}
			
		
	//======================================================================
	void CraftItem(GuiRecipe guiRecipe, CRecipe recipe, int nbToCraft, ref bool isJustUpgraded, bool isAllFree)
	{
		// A client sends the craft request and also runs the craft on its own inventory.
		if (SNetwork.IsClient())
			SMessageSingleton<SMessageRequestCraft>.Inst.Send(recipe, nbToCraft, m_openAutobuilderPos, isAllFree);

		CInventory myInv = SItems.GetMyInventory();
		int        gain  = myInv.Craft(recipe, nbToCraft, m_openAutobuilderPos, isAllFree, ref isJustUpgraded);

		// The pop text shows gain times the output stack size, so 10 crafts of a recipe making 2
		// show "+20".
		if (gain > 0)
			SSingletonScreen<SScreenHud>.Inst.AddPopText("+" + (gain * recipe.m_out.m_nb), SMisc.GuiToWorldPoint(guiRecipe.m_guiOut.GetCenter()), SScreenHud.PopTextType.Craft);
	}

	private void SetText(CGuiItem guiItem, string text, int size)
	{
		guiItem.SetTxtAdditionnal(0, 0, 0);
		guiItem.m_txtAdditionnal.SetText(text);
		guiItem.m_txtAdditionnal.m_textSize = size;
	}

	[Serializable]
	public class GuiRecipe
	{
		public CGuiBasic m_gui;
		public CGuiItem m_guiOut;
		public CGuiBitmap m_bmpArrow;
		public CGuiItem m_guiIn1;
		public CGuiItem m_guiIn2;
		public CGuiItem m_guiIn3;

		//==========================================================================
		public GuiRecipe(SScreen screen, CGui parent, Sprite spItemLocked, int i)
		{
			// m_gui is the row root; children are placed relative to it. Ingredients run right to
			// left at x 204, 132 and 60, with the arrow at 244 and the output at 314.
			m_gui = new CGuiBasic(screen, parent, EAnchor.UpperLeft, 0, 0, EAnchor.Center);

			m_guiOut = new CGuiItem(screen, m_gui, EAnchor.Center, 314, 0, EAnchor.Center);

			m_bmpArrow = new CGuiBitmap(screen, m_gui, EAnchor.UpperLeft, 244, 0, EAnchor.MiddleLeft) { m_sprite = GResources.m_spUiArrow.Sprite };
			m_bmpArrow.SetColor(GColors.m_uiButton.Color);

			// PANEL RIGHT
			m_guiIn1 = new CGuiItem(screen, m_gui, EAnchor.Center, 0, 0, EAnchor.Center);
			m_guiIn1.m_isLocked = true;

			m_guiIn2 = new CGuiItem(screen, m_gui, EAnchor.Center, 0, 0, EAnchor.Center);
			m_guiIn2.m_isLocked = true;
			m_guiIn3 = new CGuiItem(screen, m_gui, EAnchor.Center, 0, 0, EAnchor.Center);
			m_guiIn3.m_isLocked = true;

			m_guiIn1.m_x = 204;
			m_guiIn2.m_x = m_guiIn1.m_x - 72;
			m_guiIn3.m_x = m_guiIn2.m_x - 72;

			

			m_guiOut.m_bmpAdditionnal.m_sprite = spItemLocked;
			m_guiIn1.m_bmpAdditionnal.m_sprite = spItemLocked;
			m_guiIn2.m_bmpAdditionnal.m_sprite = spItemLocked;
			m_guiIn3.m_bmpAdditionnal.m_sprite = spItemLocked;

			// An empty recipe gives every widget a defined initial state.
			SetRecipe(new CRecipe());
		}

		//==========================================================================
		public void SetRecipe(CRecipe recipe, bool allFree = false)
		{
			m_guiOut.SetStack(recipe.m_out, true, true, true);
			// With allFree, the ingredient slots are given no stack and the arrow is hidden.
			m_guiIn1.SetStack(allFree ? null : recipe.m_in1, true, true, false);
			m_guiIn2.SetStack(allFree ? null : recipe.m_in2, true, true, false);
			m_guiIn3.SetStack(allFree ? null : recipe.m_in3, true, true, false);

			m_bmpArrow.SetVisible(!allFree);

			// Empty ingredient slots show no background frame.
			m_guiIn1.m_isBackVisible = m_guiIn1.m_bmpItem.IsVisible();
			m_guiIn2.m_isBackVisible = m_guiIn2.m_bmpItem.IsVisible();
			m_guiIn3.m_isBackVisible = m_guiIn3.m_bmpItem.IsVisible();
		}
	}

	
}
