/*
 * Runs the item bar, the scrollable stock panel, drag and drop between them, and the placing,
 * throwing or giving of items in the world, all driven from OnUpdate each frame. OnUpdate calls
 * UpdateStock, UpdateBar, UpdateDrag and the two creative bars in that order. When nothing is
 * being dragged, it then previews and places the selected item at the mouse cell. Drag state is
 * set by TryStartDrag and cleared on mouse release at the end of UpdateDrag, so the release
 * handlers called before that still see the drag on the release frame. One shared CGuiItem,
 * m_guiDrag, is both the dragged icon and the world placement preview.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Screen state lives in instance fields; static helpers such as IsOpenAndMouseInside reach them
/// through Inst.
/// </summary>
public class SScreenInventory : SSingletonScreen<SScreenInventory>
{
    /// <summary>
    /// Records where the current drag began. Only FromBar drags may be dropped back onto the stock
    /// panel, and the source decides how a drop on the bar rearranges slots.
    /// </summary>
    private enum Drag
    {
        No, FromStock, FromBar
    }

    /// <summary>
    /// Ten items per stock row. It is also the slot offset that maps the ten number keys to the
    /// right half of the twenty-slot bar.
    /// </summary>
    private const int nbCols = 10;

    public CGuiPanel m_panelStock;
    public CGuiScroll m_stockScroll;
    public CGuiBasic m_guiItemsBar;
    public CGuiButton m_btOpenInventory;
    public CGuiButton m_btClose;
    public Sprite m_spWeaponClip;
    public Sprite m_spWeaponClipLarge;
    public Sprite m_spItemCooldown;
    /// <summary>
    /// Shown as the direction arrow on the wire preview and as the "none" entry, index 0, in both
    /// creative bars.
    /// </summary>
    public Sprite m_spRemoveWire;
    public Sprite m_spItemOn;
    public Sprite m_spItemOff;

    /// <summary>
    /// Single icon reused as the drag image, the hover image and the in-world placement preview.
    /// Each frame UpdateDrag resets its scale, highlight and arrow before anything else sets them.
    /// </summary>
    private CGuiItem m_guiDrag;
    private bool m_isOpen;
    /// <summary>
    /// Copy of SGame.HideUI taken in OnUpdate. OnPostUpdate and the bar highlight read it.
    /// </summary>
    private bool m_inventoryHidden;

    /// <summary>
    /// Pooled stock widgets that grow on demand and are never removed. UpdateStock hides them all
    /// and then shows only the ones it fills this frame.
    /// </summary>
    private List<CGuiText> m_txtTypes = new List<CGuiText>();
    private List<CGuiItem> m_guiStockItems = new List<CGuiItem>();
    private List<CGuiItem> m_guiBarItems = new List<CGuiItem>();

    private Drag m_drag;
    private CGuiItem m_dragGuiSource;
    /// <summary>
    /// Time of the last drag start. A new press within 0.2 s of it counts as a double click.
    /// </summary>
    private float m_dragStartTime;
    /// <summary>
    /// Mouse position at press. The drag icon moves by the mouse delta from here, so the grab
    /// offset is kept.
    /// </summary>
    private Vector2 m_dragStartMousePos = Vector2.zero;
    /// <summary>
    /// Selection to restore with the lastSelection key. It is written by UpdateBar when the
    /// selection changes and by TryStartDrag on a click.
    /// </summary>
    private CStack m_itemSelectedPrevious;

    /// <summary>
    /// Wire stroke state kept across frames. m_wirePlacing is true while a stroke's button is held,
    /// and m_wireIsAdded fixes whether that stroke adds or removes wires.
    /// </summary>
    private bool m_wirePlacing;
    private bool m_wireIsAdded;
    /// <summary>
    /// 0 selects Flag_HasWireRight and the normal tile. 1 selects the flag bit shifted left by one
    /// and the alternative tile.
    /// </summary>
    private int m_wireDir;
    private List<CGuiItem> m_guiBarCreativeBgs = new List<CGuiItem>();
    private List<CGuiItem> m_guiBarCreativeMins = new List<CGuiItem>();
    private List<CGuiItem> m_guiBarCreativeMonsters = new List<CGuiItem>();
    /// <summary>
    /// Index 0 of the background and mineral bars is the erase entry, so these start on the first
    /// real entry. The monster bar has no erase entry and starts at 0.
    /// </summary>
    private int m_barCreativeSelectionBg = 1;
    private int m_barCreativeSelectionMins = 1;
    private int m_barCreativeSelectionMonster = 0;
    /// <summary>
    /// Hash of the last painted cell and selections. 0 means nothing has been painted since the
    /// button was released.
    /// </summary>
    private int m_barCreativeHash;
    /// <summary>
    /// Null until the matching creative tool is first selected. The bars are built once at that
    /// point and reused afterwards.
    /// </summary>
    private List<CSurfaceBg> m_barCreativeBgs;
    private List<CItem_Mineral> m_barCreativeMins;
    private List<CUnitMonster.CDesc> m_barCreativeMonsters;
    private CStack temp_itemselectedBack;
    private bool temp_isOpenBackup;
    /// <summary>
    /// Starting at float.MinValue makes the first delete always ask for confirmation.
    /// </summary>
    private float m_lastTimeItemRemoved = float.MinValue;

    // Access points
    public static bool IsOpenAndMouseInside() { return SSingletonScreen<SScreenInventory>.Inst.m_isOpen && SSingletonScreen<SScreenInventory>.Inst.m_panelStock.GetRect().Contains(SOutgame.MouseGuiPos); }
    /// <summary>
    /// True while the stock panel is open. OnUpdate may still force it closed in the same frame.
    /// </summary>
    public bool IsOpen() { return m_isOpen; }
    /// <summary>
    /// With no argument this closes the panel, since the default is false.
    /// </summary>
    public void Open(bool value = false) { m_isOpen = value; }
    public CGuiItem GetDragItem() { return m_guiDrag; }
    /// <summary>
    /// Looked up on every access rather than cached.
    /// </summary>
    protected CInventory MyInvent { get { return SItems.GetMyInventory(); } }

    /// <summary>
    /// Builds the twenty bar slots and configures the shared drag icon. The bar must exist before
    /// the creative bars, which are positioned from slot 0.
    /// </summary>
    protected override void OnInit()
    {
        // Slot x is 72 * (n - 10) - 50, so slot 0 sits at -770 and slot 19 at 598, 72 units apart.
        for (int i = 20, n = 0; n < i; n++)
        {
            CGuiItem gui = new CGuiItem(this, m_guiItemsBar, EAnchor.LowerLeft, 72 * (n - i / 2) - 50, 44, EAnchor.Center);
            gui.m_bmpAdditionnal.m_sprite = m_spItemCooldown;
            m_guiBarItems.Add(gui);
            gui.SetShortcut(n);
            // Second overlay, hidden by default. The update methods use it as the on/off badge for
            // passive devices.
            gui.m_bmpAdditionnal2 = new CGuiBitmap(this, gui, EAnchor.UpperLeft, 4, -4, EAnchor.UpperLeft);
            gui.m_bmpAdditionnal2.SetVisible(false);
        }

        // Places the open button 100 units right of the last slot, at 698.
        m_btOpenInventory.m_x = m_guiBarItems[m_guiBarItems.Count - 1].m_x + 100;

        // Close button
        m_btClose.Init(this, m_panelStock);
        m_btClose.m_backSprite = GResources.m_spUiClose;

        // Item Drag
        m_guiDrag = new CGuiItem(this, m_guiRoot, EAnchor.Center, 0, 0, EAnchor.Center);
        m_guiDrag.m_isBackVisible = false;
        m_guiDrag.m_txtNb.SetVisible(false, 0f);
        m_guiDrag.m_bmpNb.SetVisible(false, 0f);
        m_guiDrag.m_txtNb.m_shadow = true;
        m_guiDrag.HideTooltip();
        m_guiDrag.m_bmpItem.m_color = new Color(1, 1, 1, 0.66f);
        m_guiDrag.m_bmpAdditionnal.m_sprite = m_spRemoveWire;
    }

    /// <summary>
    /// Starts every activation with the stock closed.
    /// </summary>
    protected override void OnActivate()
    {
        m_panelStock.SetVisible(false, 0f);
        m_isOpen = false;
        // Feeds each title's change check an empty value. This is the same check UpdateStock uses
        // before setting a localized title.
        for (int n = 0; n < m_txtTypes.Count; n++)
            m_txtTypes[n].m_str.IsModified(string.Empty);
    }

    protected override void OnDeactivate()
    {

    }

    /// <summary>
    /// Per-frame driver. The order of the calls below matters, because the drag and placement code
    /// reads widgets and selection refreshed earlier in the frame.
    /// </summary>
    protected override void OnUpdate()
    {
        // Nothing is updated or drawn until a player exists.
        if (G.m_player == null)
            return;

        if (m_isOpen != temp_isOpenBackup)
        {
            temp_isOpenBackup = m_isOpen;
        }

        // Open/close stock
        if (SInputs.inventory.IsKeyDown() || m_btOpenInventory.IsClicked())
        {
            if (!SMain.IsPaused)
                m_isOpen = !m_isOpen;
        }
        // Runs after the toggle, so the save screen, the close button or hidden UI wins over a
        // toggle in the same frame.
        if (SSingletonScreen<SScreenSave>.Inst.IsActive() || m_btClose.IsClicked() || SGame.HideUI)
            m_isOpen = false;

        m_inventoryHidden = SGame.HideUI;

        // Update panels
        UpdateStock();
        UpdateBar();
        UpdateDrag();
        UpdateBarCreative();
        UpdateBarMonsters();

        // Place items placed in inventory
        if (m_drag == Drag.No)
            TryPlaceItemOnCell(MyInvent.ItemSelected, new int2(SGame.MouseWorldPos), false);

        m_guiItemsBar.SetVisible(!m_inventoryHidden);
        m_btOpenInventory.SetVisible(!m_inventoryHidden);

        if (G.m_debugCrashes && temp_itemselectedBack != MyInvent.ItemSelected)
        {
            Debug.Log("- SScreenInventory: selected inventory item " + (MyInvent.ItemSelected != null ? MyInvent.ItemSelected.m_item.Name : "-"));
            temp_itemselectedBack = MyInvent.ItemSelected;
        }

        // Steam Stats
        if (MyInvent.ItemSelected != null && MyInvent.ItemSelected.m_item is CItem_Weapon)
            SSteamStats.IncreaseGlobalStat(SResources.GetCachedTextLoc("stat_weaponTime_{1}", MyInvent.ItemSelected.m_item.m_codeName), SMain.DeltaTimeFrame / (60d * 60d));

        // Asks for confirmation unless an item was deleted less than 10 s ago. For example, after
        // a deletion at t=100, a press at t=105 deletes at once and a press at t=111 asks again.
        // Cancelling never starts this window, because only DeleteItem stamps the time.
        if (MyInvent.ItemSelected != null && SInputs.deleteItem.IsKeyDown())
        {
            if (Time.time > m_lastTimeItemRemoved + 10f)
                SSingletonScreen<SScreenPopup>.Inst.Show(DeleteItem, "MESSAGE_DELETE_ITEMS", "COMMON_CONFIRM", "COMMON_CANCEL", false, MyInvent.ItemSelected.m_item.Name);
            else
                DeleteItem();
        }
    }    

    /// <summary>
    /// Removes the whole selected stack, read when the callback runs rather than when the key was
    /// pressed.
    /// </summary>
    private void DeleteItem()
    {
        m_lastTimeItemRemoved = Time.time;
        MyInvent.RemoveFromInventory(MyInvent.ItemSelected.m_item, MyInvent.ItemSelected.m_nb, false);
    }

    /// <summary>
    /// Draws a red heat overlay over each bar slot holding a weapon that is heating, skipped when
    /// the UI is hidden.
    /// </summary>
    protected override void OnPostUpdate()
    {
        if (m_inventoryHidden)
            return;

        // Weapons heat feedback
        CStack[] itemsBar = SItems.GetMyBarItems();
        for (int n = 0; n < itemsBar.Length; n++)
        {
            CStack stack = itemsBar[n];
            CItem_Weapon weapon = stack == null ? null : stack.m_item as CItem_Weapon;
            if (weapon != null && weapon.GetMyVars().Heating > 0)
            {
                Rect rect = m_guiBarItems[n].GetRect();
                // Heating is scaled so that 1.6 or more fills the slot. For example, a heating of
                // 0.8 gives 0.5, a red box half the slot's height.
                float heatingPercent = Mathf.Clamp01(weapon.GetMyVars().Heating / 1.6f);
                float m = 0;
                rect = new Rect(rect.x + m, rect.y + m, rect.width - 2 * m, (rect.height - 2 * m) * heatingPercent);
                CMesh<CMeshSprite>.Get(this).DrawGui(rect, GResources.m_spUiWhite.Sprite, new Color(1, 0, 0, 0.5f), 0f);
            }
        }
    }

    // --------------------------------
    // ------------   Stock   ---------
    // --------------------------------
    private void UpdateStock()
    {
        // Cleared every frame. TryReleaseDragOnStock sets it again later in the frame while a bar
        // item hovers the panel.
        m_panelStock.m_isHL = false;
        m_panelStock.SetVisible(m_isOpen);
        m_stockScroll.SetVisible(m_isOpen);
        if (!m_isOpen)
            return;

        for (int n = 0; n < m_txtTypes.Count; n++)
            m_txtTypes[n].SetVisible(false);
        for (int n = 0; n < m_guiStockItems.Count; n++)
            m_guiStockItems[n].SetVisible(false);

        int indStockTypes = 0;
        int indGridItems = 0;
        int y = 70;

        string lastCategory = null;
        int typeItemCounter = 0;

        List<CStack> items = SItems.GetMyInventoryItems();
        for (int n = 0; n < items.Count; n++)
        {
            // Item informations
            CStack stack = items[n];
            // Empty stacks are skipped and get no grid cell.
            if (stack.m_nb == 0)
                continue;
            CItem item = stack.m_item;

            // New type of item => need a title
            if (item.m_categoryId != lastCategory)
            {
                lastCategory = item.m_categoryId;
                typeItemCounter = 0;

                // Create a title
                if (m_txtTypes.Count <= indStockTypes)
                    m_txtTypes.Add(new CGuiText(this, m_stockScroll.GetScrollChild(), EAnchor.UpperLeft, 8, 0, EAnchor.UpperLeft, string.Empty, 25, false) { m_textColor = GColors.m_textBlueLight.Color });
                // The localized title is rewritten only when this pooled title's category id
                // changes.
                if (m_txtTypes[indStockTypes].m_str.IsModified(item.m_categoryId))
                    m_txtTypes[indStockTypes].m_str.Set(SLoc.GetText(item.m_categoryId), ":");
                // The title goes 92 units below the current y, before y drops by 50 for it.
                m_txtTypes[indStockTypes].m_y = y - 10 - 72 - 10;
                m_txtTypes[indStockTypes].SetVisible();
                indStockTypes++;
                y -= 50;
            }

            // New line
            if ((typeItemCounter % nbCols) == 0)
                y -= 72;

            // Item display
            if (m_guiStockItems.Count <= indGridItems)
            {
                m_guiStockItems.Add(new CGuiItem(this, m_stockScroll.GetScrollChild(), EAnchor.UpperLeft, 0, 0, EAnchor.Center));
                m_guiStockItems[indGridItems].m_bmpAdditionnal.m_sprite = m_spItemCooldown;
                m_guiStockItems[indGridItems].m_bmpAdditionnal2 = new CGuiBitmap(this, m_guiStockItems[indGridItems], EAnchor.UpperLeft, 4, -4, EAnchor.UpperLeft);
            }
            CGuiItem gui = m_guiStockItems[indGridItems];
            gui.SetStack(stack, true);
            gui.SetXY(42 + 72 * (typeItemCounter % nbCols), y - 40);

            // Culling
            int scroll = m_stockScroll.GetScrollChild().m_y;
            gui.SetVisible(gui.m_y < (-scroll + 36) && gui.m_y > (-scroll - m_stockScroll.m_size.y - 36));

            // Item enabled
            gui.m_bmpAdditionnal2.SetVisible(stack != null && stack.m_item is CItem_Device && (stack.m_item as CItem_Device).m_type == CItem_Device.Type.Passive);
            if (gui.m_bmpAdditionnal2.IsVisible())
                gui.m_bmpAdditionnal2.m_sprite = stack.m_item.GetMyVars().IsPassiveItemOn ? m_spItemOn : m_spItemOff;

            // Item bar shortcut
            int barSlot = MyInvent.GetItemBarSlot(stack);
            if (barSlot > -1 && barSlot < m_guiBarItems.Count)
                gui.SetShortcut(barSlot);
            else
                gui.SetShortcut(-1);

            // Highlight
            gui.m_isHL = (stack == MyInvent.ItemSelected);

            UpdateGuiItemCooldown(gui);

            indGridItems++;
            typeItemCounter++;
        }

        // Reposition & fit to screen
        const int miny = 184;
        m_panelStock.m_height = (int)SOutgame.ScreenGuiSize.y - miny;
        m_stockScroll.m_size.y = (int)SOutgame.ScreenGuiSize.y - miny - 60;
        m_stockScroll.m_zoneHeight = -y + 30 + 60;
    }

    /// <summary>
    /// With the DirectShortcut option, a non-passive device with a count above 0 is used at once
    /// and the selection stays unchanged. Otherwise the slot's stack becomes the selection, and an
    /// empty slot clears it.
    /// </summary>
    private void SelectItemShortcut(int slot)
    {
        // Check direct shortcut
        CStack itemSlot = MyInvent.GetItemInSlot(slot);
        CItem_Device itemDev = itemSlot != null ? itemSlot.m_item as CItem_Device : null;
        if (SDataOptions.DirectShortcut.Value && itemSlot != null && itemSlot.m_nb > 0 && itemDev != null && itemDev.m_type != CItem_Device.Type.Passive)
        {
            if (G.m_player.IsAlive())
                (itemSlot.m_item as CItem_Device).UseDeviceIFP();
        }
        else
        {
            // Normal change
            MyInvent.ItemSelected = itemSlot;
        }
    }

    private void UpdateBar()
    {
        // Snapshot taken so any change made below can be remembered for the lastSelection key.
        CStack itemSelected = MyInvent.ItemSelected;

        // Right bar ?
        int offset = SInputs.itemsRight.IsKey() ? nbCols : 0;

        // Slot keys
        if (SInputs.item1.IsKeyDown()) SelectItemShortcut(0 + offset);
        if (SInputs.item2.IsKeyDown()) SelectItemShortcut(1 + offset);
        if (SInputs.item3.IsKeyDown()) SelectItemShortcut(2 + offset);
        if (SInputs.item4.IsKeyDown()) SelectItemShortcut(3 + offset);
        if (SInputs.item5.IsKeyDown()) SelectItemShortcut(4 + offset);
        if (SInputs.item6.IsKeyDown()) SelectItemShortcut(5 + offset);
        if (SInputs.item7.IsKeyDown()) SelectItemShortcut(6 + offset);
        if (SInputs.item8.IsKeyDown()) SelectItemShortcut(7 + offset);
        if (SInputs.item9.IsKeyDown()) SelectItemShortcut(8 + offset);
        if (SInputs.item0.IsKeyDown()) SelectItemShortcut(9 + offset);

        // Mouse scroll
        int wheel = (int)(100f * Input.GetAxis("Mouse ScrollWheel"));
        if (!m_isOpen && !SScreenCrafting.IsOpen() && wheel != 0)
        {
            int slot = MyInvent.GetSlotSelected();
            CStack stackSelected = null;
            // Walks from the current slot in the wheel's direction, wrapping around the bar. It
            // stops at the first slot holding a stack and clears the selection if none does. A
            // positive wheel moves to lower indices; from slot 19 a negative wheel tries
            // Modulo(20, 20) = 0 first.
            for (int n = 1; n < m_guiBarItems.Count && stackSelected == null; n++)
                stackSelected = MyInvent.GetItemInSlot(SMisc.Modulo(slot + (wheel > 0 ? -n : n), m_guiBarItems.Count));
            MyInvent.ItemSelected = stackSelected;
        }

        // Last selection
        if (SInputs.lastSelection.IsKeyDown())
            MyInvent.ItemSelected = m_itemSelectedPrevious;
        // Any selection change in this method, including the swap just above, records the old
        // selection so the next press swaps back.
        if (MyInvent.ItemSelected != itemSelected)
            m_itemSelectedPrevious = itemSelected;

        // Item display
        for (int n = 0; n < m_guiBarItems.Count; n++)
        {
            CStack stackInBar = MyInvent.BarItems[n];
            m_guiBarItems[n].SetStack(stackInBar, true);
            // Bound stacks with no count left stay in the bar, greyed and half transparent.
            m_guiBarItems[n].m_txtNb.m_textColor = (stackInBar != null && stackInBar.m_nb <= 0 ? GColors.m_textGray170.Color : GColors.m_textBlue.Color);
            m_guiBarItems[n].m_bmpItem.m_color = stackInBar != null && stackInBar.m_nb <= 0 ? new Color(1, 1, 1, 0.5f) : Color.white;
            // The highlight is suppressed while the UI is hidden.
            m_guiBarItems[n].m_isHL = stackInBar != null && stackInBar == MyInvent.ItemSelected && !m_inventoryHidden;
            m_guiBarItems[n].m_bmpAdditionnal2.SetVisible(stackInBar != null && stackInBar.m_item is CItem_Device && (stackInBar.m_item as CItem_Device).m_type == CItem_Device.Type.Passive);
            if (m_guiBarItems[n].m_bmpAdditionnal2.IsVisible())
                m_guiBarItems[n].m_bmpAdditionnal2.m_sprite = stackInBar.m_item.GetMyVars().IsPassiveItemOn ? m_spItemOn : m_spItemOff;

            UpdateGuiItemCooldown(m_guiBarItems[n]);
        }
    }

    // --------------------------------
    // ------------   Drag   ----------
    // --------------------------------
    private void UpdateDrag()
    {
        // Reset
        m_guiDrag.m_bmpItem.m_scale = 0.55f;
        m_guiDrag.m_isHL = false;
        m_guiDrag.m_bmpAdditionnal.SetVisible(false);

        // The stock is tried first and only while open. The bar is tried only if the stock did not
        // start a drag.
        if (m_drag == Drag.No)
        {
            m_guiDrag.m_stack = null;
            if (m_isOpen)
                TryStartDrag(m_guiStockItems, Drag.FromStock);
            if (m_drag == Drag.No)
                TryStartDrag(m_guiBarItems, Drag.FromBar);
        }
        else
        {
            // Asks the display to give the drag icon focus while a drag is active.
            SDisplay.Inst.AskForFocus(m_guiDrag, 0);
            // The icon keeps the grab offset: the source slot's centre plus how far the mouse
            // moved since the press.
            Vector2 dragPos = m_dragGuiSource.GetCenter() + SOutgame.MouseGuiPos - m_dragStartMousePos;

            // Move icon
            m_guiDrag.SetGuiPos(dragPos);

            // Set in bar
            TryReleaseDragOnBar();

            // Set in inventory
            if (m_drag == Drag.FromBar)
                TryReleaseDragOnStock();

            // Put items on grid
            TryPlaceItemOnCell(m_guiDrag.m_stack, new int2(SMisc.GuiToWorldPoint(m_guiDrag.GetCenter())), true);
        }

        // Stop dragging
        if(Input.GetMouseButtonUp(0))
        {
            m_drag = Drag.No;            
        }

        m_guiDrag.SetVisible(m_drag != Drag.No);
    }

    /// <summary>
    /// Hovering a visible, filled slot loads its stack into m_guiDrag. A left press on it either
    /// starts a drag or, within 0.2 s of the last drag start, counts as a double click.
    /// </summary>
    private void TryStartDrag(List<CGuiItem> sourceItems, Drag dragSource)
    {
        // Stock slots count only while the mouse is inside the scroll area, so culled or clipped
        // cells cannot be grabbed.
        if (dragSource == Drag.FromStock && !m_stockScroll.GetRect().Contains(SOutgame.MouseGuiPos))
            return;

        if (SMain.IsPaused || SGame.HideUI)
            return;

        for (int n = 0; n < sourceItems.Count; n++)
        {
            // Slot exist
            if (sourceItems[n].m_stack == null || !sourceItems[n].IsVisible())
                continue;

            // Get icon if mouse is on it
            if (sourceItems[n].GetRect().Contains(SOutgame.MouseGuiPos))
            {
                m_dragGuiSource = sourceItems[n];
                m_guiDrag.SetStack(sourceItems[n].m_stack, true);
                m_guiDrag.m_txtNb.SetVisible(false, 0f);
                m_guiDrag.m_bmpNb.SetVisible(false, 0f);
                m_guiDrag.SetGuiPos(sourceItems[n].GetCenter());
                m_guiDrag.SetVisible();

                // Click item for the first time
                if (Input.GetMouseButtonDown(0))
                {
                    // Saved before clearing, so the lastSelection key can return to it.
                    m_itemSelectedPrevious = MyInvent.ItemSelected;
                    MyInvent.ItemSelected = null;

                    // Select only this item
                    if (dragSource == Drag.FromStock)
                        MyInvent.ItemSelected = m_guiDrag.m_stack;

                    // Fast double clic = remove from bar
                    if (SMain.TimeFrame - m_dragStartTime < 0.2f)
                    {
                        MyInvent.RemoveItemFromBar(m_guiDrag.m_stack);
                        if (dragSource == Drag.FromStock)
                            MyInvent.AddItemToBarIFP(m_guiDrag.m_stack, true, false);
                    }
                    else
                    {
                        // Save startmousepos
                        m_dragStartMousePos = SOutgame.MouseGuiPos;
                        // Start dragging
                        m_drag = dragSource;
                        m_dragStartTime = SMain.TimeFrame;
                    }
                }

                // Consume item
                if (SInputs.miniaturizor.IsKeyDown() && m_guiDrag.m_stack != null && G.m_player.IsAlive())
                {
                    CItem_Device dev = m_guiDrag.m_stack.m_item as CItem_Device;
                    if (dev != null)
                        dev.UseDeviceIFP();
                }
            }
        }
    }

    /// <summary>
    /// Highlights every bar slot whose centre is within 40 units of the icon's centre on both axes.
    /// On release the dragged stack is bound to that slot and selected.
    /// </summary>
    private void TryReleaseDragOnBar()
    {
        for (int n = 0; n < m_guiBarItems.Count; n++)
        {
            Vector2 d = m_guiBarItems[n].GetCenter() - m_guiDrag.GetCenter();
            if (Mathf.Abs(d.x) < 40 && Mathf.Abs(d.y) < 40)
            {
                m_guiBarItems[n].m_isHL = true;
                if (Input.GetMouseButtonUp(0))
                {
                    // Reorganize bar
                    int previousSlot = MyInvent.RemoveItemFromBar(m_guiDrag.m_stack);
                    if (m_drag == Drag.FromBar && previousSlot >= 0)
                        MyInvent.SetItemToBar(MyInvent.BarItems[n], previousSlot, false);

                    // Set item in bar
                    MyInvent.SetItemToBar(m_guiDrag.m_stack, n, m_drag == Drag.FromStock);
                    MyInvent.ItemSelected = m_guiDrag.m_stack;
                }
            }
        }
    }

    /// <summary>
    /// Dropping inside the open panel only unbinds the stack from the bar; it stays in the
    /// inventory.
    /// </summary>
    private void TryReleaseDragOnStock()
    {
        if (!m_isOpen)
            return;

        if (m_panelStock.GetRect().Contains(m_guiDrag.GetCenter()))
        {
            m_panelStock.m_isHL = true;
            if (Input.GetMouseButtonUp(0))
            {
                MyInvent.RemoveItemFromBar(m_guiDrag.m_stack);
            }
        }
    }

    // Place item in a cell
    private void TryPlaceItemOnCell(CStack stack, int2 p, bool fromDragging)
    {
        // No preview or placement while the mouse is over the open stock or crafting panel, or
        // while paused.
        if (IsOpenAndMouseInside() || SScreenCrafting.IsOpenAndMouseInside() || SSingletonScreen<SScreenPause>.Inst.IsActive())
            return;

        // Check if it's posible
        if (stack == null || !G.m_player.IsAlive())
            return;
        CItem item = stack.m_item;
        CItemCell itemCell = item as CItemCell;
        bool isWire = itemCell is CItem_MachineWire;
        bool placable = itemCell != null && !(itemCell.m_anchor == CItemCell.Anchor.NotPlacable);
        // Wires pass with a count of 0, because removing wires refills the stack.
        if (stack == null || (stack.m_nb == 0 && !isWire))
            return;

        // Give item when dragged onto another player
        foreach (CPlayer player in SNetwork.Players)
        {
            // Only during a drag, and only if this player's unit was under the mouse this very
            // frame.
            if (player.IsAnotherPlayerWithUnit() && Time.frameCount == player.m_mouseOverLastTime && fromDragging)
            {
                GiveItemToPlayer_IfBtUp(item, p, player);
                return;
            }
        }

        // Do not show placing when not placable or far away
        if (!placable || ((Vector2)p + Vector2.one * 0.5f - G.m_player.PosCenter).magnitude > (isWire ? 5.5f : 4.5f))
        {
            ThrowItem_IfBtUp(item, p, fromDragging);
            return;
        }

        CItem_Wall iwall = itemCell as CItem_Wall;
        bool addingBackWall = iwall != null && iwall.m_type == CItem_Wall.Type.Backwall;

        // Show placing
        float mapSpriteSize = 1.3333333f * Screen.height / (2 * G.m_cameraWorld.orthographicSize);
        float guiSpriteSize = mapSpriteSize / SOutgame.GuiToScreen;
        m_guiDrag.m_bmpItem.m_scale = guiSpriteSize / 128;
        m_guiDrag.m_bmpItem.m_color = Color.white;
        // Without a drag, the selected stack is shown at the mouse before being snapped to the
        // cell below.
        if (!fromDragging)
        {
            m_guiDrag.SetStack(stack, true);
            m_guiDrag.m_bmpNb.SetVisible(false);
            m_guiDrag.SetVisible();
            m_guiDrag.SetGuiPos(SOutgame.MouseGuiPos);
        }
        if (!itemCell.CanItemBeAnchoredAt(p, true))
        {
            ThrowItem_IfBtUp(item, p, fromDragging);
            return;
        }

        // Wires are specific..
        if (isWire)
        {
            TryPlaceItemOnCell_Wire(stack, p);
            return;
        }

        // No block on a unit
        if (itemCell.IsBlock() && SUnits.IsUnitInCell(p, true))
            return;

        // Draw the preview
        Vector2 itemGuiPos = SMisc.WorldToGuiPoint((Vector2)p + Vector2.one * 0.5f);
        m_guiDrag.SetGuiPos(itemGuiPos);
        m_guiDrag.m_isHL = true;
        // Reversible items are mirrored when the player stands right of the cell centre.
        bool reversed = itemCell.m_isReversable && G.m_player.Pos.x > p.x + 0.5f;
        m_guiDrag.m_bmpItem.m_inverseX = reversed;
        if (itemCell is CItem_Defense)
            (itemCell as CItem_Defense).DisplayRangeLine(p, reversed);
        else if (itemCell == GItems.elecDistanceSensor ||
            itemCell == GItems.elecProximitySensor)
        {
            float range = (itemCell as CItem_Machine).m_customValue;
            SMisc.DisplayRangeLine(p, (Vector2)p + Vector2.one * 0.5f, range, 0, 360, range <= 0, false);
        }

        CItem content = SWorld.Grid[p.x, p.y].GetContent();
        CItem_Wall wall = content as CItem_Wall;

        // Dont place identical item on same spot
        if (content == itemCell || (addingBackWall && SWorld.Grid[p.x, p.y].GetBackwall() == itemCell))
            return;

        // Only on empty space OR able to be replaced
        if (content != null && (!(wall != null && iwall != null) && !addingBackWall))
            return;

        // Mouse released after dragging, or held otherwise
        if (!((fromDragging && Input.GetMouseButtonUp(0)) || (!fromDragging && Input.GetMouseButton(0))))
            return;

        // Put down
        if (G.m_debugCrashes) Debug.Log("- SScreenInventory: place item " + itemCell.Name);

        // One unit is removed first. Then a client sends a build request, a wall carrying forces
        // hands them to a new force-carrying wall, and the content and mirror flag are set.
        bool isRemoved = MyInvent.RemoveFromInventory(itemCell, 1);
        if (isRemoved)
        {
            if (SNetwork.IsClient())
                SMessageSingleton<SMessageRequestBuild>.Inst.Send(p, itemCell);

            // Replace Wall
            if (wall != null && wall.IsReceivingForces() && iwall.IsReceivingForces())
                SSingleton<SWorld>.Inst.ReplaceWall(p, wall, iwall);

            // Build
            SSingleton<SWorld>.Inst.SetContent(p, itemCell, addingBackWall);

            // Reverse cell if necessary
            if (reversed)
                SWorld.Grid[p.x, p.y].SetFlag(CCell.Flag_IsXReversed, true);
        }
        else
        {
            // Lists every stack and its count in the warning.
            string inventory = string.Empty;
            for (int n = 0; n < MyInvent.Items.Count; n++)
                inventory += MyInvent.Items[n].m_item.Name + "(" + MyInvent.Items[n].m_nb + "), ";
            Debug.LogWarning(Time.frameCount + " Trying to place an item '" + itemCell.Name + "' not present in inventory " + inventory);
        }
    }

    /// <summary>
    /// Acts only on the release of a drag, and not while the mouse is over any bar slot, locked or
    /// not.
    /// </summary>
    private void ThrowItem_IfBtUp(CItem item, int2 pos, bool fromDragging)
    {
        if (!fromDragging || !Input.GetMouseButtonUp(0))
            return;
        if (m_guiBarItems.FindIndex(x => { return x.IsOverEvenLocked(); }) >= 0)
            return;

        // Shift throws up to 10. Each iteration removes one unit and spawns a single pickup only
        // if the removal succeeded, so with 3 left, 3 pickups appear.
        int nbNeeded = SInputs.shift.IsKey() ? 10 : 1;
        for (int n = 0; n < nbNeeded; n++)
        {
            SMessageSingleton<SMessageRequestThrow>.Inst.Send(item, pos);
            if (MyInvent.RemoveFromInventory(item, 1))
                SPickups.CreatePickup(item, 1, (Vector2)pos + Vector2.one * 0.5f, true, G.m_player);
        }
    }

    /// <summary>
    /// Stamps the hovered player every frame of the hover. On release it works like
    /// ThrowItem_IfBtUp, but each pickup is directed at that player's unit.
    /// </summary>
    private void GiveItemToPlayer_IfBtUp(CItem item, int2 pos, CPlayer player)
    {
        player.m_mouseOverDraggingLastTime = Time.frameCount;
        if (!Input.GetMouseButtonUp(0))
            return;
        if (m_guiBarItems.FindIndex(x => { return x.IsOverEvenLocked(); }) >= 0)
            return;

        int nbNeeded = SInputs.shift.IsKey() ? 10 : 1;
        for (int n = 0; n < nbNeeded; n++)
        {
            SMessageSingleton<SMessageRequestThrow>.Inst.Send(item, pos, false, player.m_unitPlayer);
            if (MyInvent.RemoveFromInventory(item, 1))
                SPickups.CreatePickup(item, 1, (Vector2)pos + Vector2.one * 0.5f, true, G.m_player, player.m_unitPlayer);
        }
    }

    /// <summary>
    /// Toggles wire segments on cell edges. The mouse picks the cell and direction; a stroke,
    /// started by a press and kept while held, either only adds or only removes.
    /// </summary>
    private void TryPlaceItemOnCell_Wire(CStack stack, int2 p)
    {
        CItem_MachineWire itemWire = stack.m_item as CItem_MachineWire;

        Vector2 v1 = SGame.MouseWorldPos;
        Vector2 v = SGame.MouseWorldPos + Vector2.one * 0.1f;
        Vector2 d = v - (new Vector2(p.x, p.y) + new Vector2(0.5f, 0.5f));
        // True when the mouse is more than 0.25 from the cell centre on both axes, that is near a
        // corner, where the edge is ambiguous. Nothing is shown or drawn then.
        bool tooClose = 0.5f - Mathf.Abs(d.y) < 0.25f && 0.5f - Mathf.Abs(d.x) < 0.25f;
        p = new int2((int)v.x, (int)v.y);
        // In the lower-left half of the cell, where the fractional parts sum to under 1, p steps
        // by -int2.up or -int2.right, picking the larger fractional axis.
        if (v.x % 1 + v.y % 1 < 1)
            p += (v.x % 1 > v.y % 1 ? -int2.up : -int2.right);
        // Example: a mouse at (3.7,2.2) gives v=(3.8,2.3), fractions summing to 1.1, so p stays
        // (3,2). The offsets are 0.7 in x and 0.2 in y, so the direction is 0.
        m_wireDir = v1.y - p.y > v1.x - p.x ? 1 : 0;
        bool hasWire = SWorld.Grid[p.x, p.y].HasFlag((CCell.Flag_HasWireRight << m_wireDir));
        bool canPlace = itemWire.CanWireBePlacedAt(p, m_wireDir);
        if (!canPlace || tooClose)
            m_guiDrag.SetVisible(false);
        else
        {
            // Icon
            m_guiDrag.SetGuiPos(SMisc.WorldToGuiPoint((Vector2)p + Vector2.one * 0.5f));
            m_guiDrag.m_bmpItem.m_tile = m_wireDir == 0 ? itemWire.m_tile : itemWire.m_tileAlternative;

            // Num
            m_guiDrag.m_txtNb.SetVisible(stack.m_nb == 0);

            // Arrow
            if ((m_wirePlacing && !m_wireIsAdded) || (!m_wirePlacing && hasWire))
            {
                m_guiDrag.m_bmpAdditionnal.SetVisible();
                m_guiDrag.m_bmpAdditionnal.m_x = m_wireDir == 1 ? 0 : 20;
                m_guiDrag.m_bmpAdditionnal.m_y = m_wireDir == 0 ? 0 : 20;
            }
        }

        // Maintain
        if (m_wirePlacing && !Input.GetMouseButton(0))
            m_wirePlacing = false;

        // Click
        if (!m_wirePlacing && Input.GetMouseButtonDown(0))
        {
            m_wirePlacing = true;
            m_wireIsAdded = !SWorld.Grid[p.x, p.y].HasFlag((CCell.Flag_HasWireRight << m_wireDir));
        }

        // Draw
        if (m_wirePlacing && Input.GetMouseButton(0) && !tooClose && canPlace && m_wireIsAdded != hasWire)
        {
            if (!m_wireIsAdded || stack.m_nb > 0)
            {
                if (SNetwork.IsClient())
                    SMessageSingleton<SMessageRequestBuildWire>.Inst.Send(p, itemWire, m_wireDir);
                // Wires go straight to the stack count rather than through RemoveFromInventory: +1
                // when removing, -1 when adding.
                stack.m_nb += (hasWire ? 1 : -1);
                SWorld.Grid[p.x, p.y].SetFlag((CCell.Flag_HasWireRight << m_wireDir), !hasWire);
                SWorldNetwork.OnSetContent(p.x, p.y, false, null);
            }
        }
    }

    /// <summary>
    /// The remaining cooldown is rounded up to whole seconds. For example, last use at 100,
    /// cooldown 5 and time 102.3 give ceil(2.7) = 3. Anything that is not a device gives -1.
    /// </summary>
    private void UpdateGuiItemCooldown(CGuiItem guiItem)
    {
        CItem_Device dev = guiItem.m_stack != null ? guiItem.m_stack.m_item as CItem_Device : null;
        int cdLeft = dev != null ? Mathf.CeilToInt((dev.GetMyVars().TimeLastUse + dev.m_cooldown - GVars.SimuTime)) : -1;
        // Slots lock when empty, during any drag, or while cooling down.
        guiItem.m_isLocked = guiItem.m_stack == null || m_drag != Drag.No || cdLeft > 0;
        guiItem.SetTxtAdditionnal(cdLeft > 0 ? cdLeft : -1,0,20);
        guiItem.m_bmpAdditionnal.SetVisible(cdLeft > 0);
    }

    /// <summary>
    /// Builds the monster bar the first time ultimateMonstersGun is selected. While it is selected,
    /// a left press on the world spawns the chosen monster.
    /// </summary>
    private void UpdateBarMonsters()
    {
        bool isActive = SItems.GetMyInventory().GetItemSelected() == GItems.ultimateMonstersGun;

        if (isActive && m_barCreativeMonsters == null)
        {
            m_barCreativeMonsters = GUnits.UDescs.FindAll(x => x is CUnitMonster.CDesc).ConvertAll(x => x as CUnitMonster.CDesc);
            int i = m_barCreativeMonsters.Count;
            for (int n = 0; n < i; n++)
            {
                // The first 20 entries use the upper row (y 188) and later ones the row below (y
                // 116), in columns 72 apart starting at bar slot 0.
                CGuiItem gui = new CGuiItem(this, m_guiItemsBar, EAnchor.LowerLeft, m_guiBarItems[0].m_x + 72 * (n % 20), 44 + 72 * (n < 20 ? 2 : 1), EAnchor.Center);
                gui.m_bmpAdditionnal.m_sprite = m_barCreativeMonsters[n].m_anims.m_run.m_sprites[0].Sprite;
                // Bosses are drawn smaller, at 0.3 instead of 0.45.
                gui.m_bmpAdditionnal.m_scale = ((m_barCreativeMonsters[n] is CUnitBoss.CDesc) ? 0.3f : 0.45f ) * Vector2.one;
                gui.m_bmpAdditionnal.SetVisible();
                m_guiBarCreativeMonsters.Add(gui);
            }
        }

        if (!SSingletonScreen<SScreenPause>.Inst.IsActive())
        {
            for (int n = 0; n < m_guiBarCreativeMonsters.Count; n++)
            {
                m_guiBarCreativeMonsters[n].SetVisible(isActive);
                if (m_guiBarCreativeMonsters[n].IsClicked(true))
                    m_barCreativeSelectionMonster = n;
                m_guiBarCreativeMonsters[n].m_isHL = m_barCreativeSelectionMonster == n;
            }

            // Add grid
            if (isActive && SSingleton<SDisplay>.Inst.GetFocus() == null && Input.GetMouseButtonDown(0))
            {
                Vector2 p = SGame.MouseWorldPos;
                if (SWorld.GridRectM2.Contains(p))
                {
                    // The host spawns locally. A client sends a request carrying the selection and
                    // the shift state instead.
                    if (!SNetwork.IsClient())
                    {
                        CUnitMonster monster = SUnits.SpawnUnit(m_barCreativeMonsters[m_barCreativeSelectionMonster], p, 65535) as CUnitMonster;
                        // Shift marks the spawn as a night spawn, and a boss also targets the
                        // closest player.
                        if (SInputs.shift.IsKey())
                        {
                            monster.SetNightSpawn(true);
                            if (monster is CUnitBoss)
                                monster.Target = SUnits.GetClosestPlayer(monster.Pos);
                        }
                        // In dev mode a boss moves its lair zone to the spawn point and is not
                        // flagged as a creative spawn.
                        if (SDebug.IsDevMode() && monster is CUnitBoss)
                        {
                            SSingletonScreen<SScreenHudChat>.Inst.AddChatMessage_Local(null, "Boss " + monster.UDesc.GetName() + " lair area has been modified (because it was spawn by Monster Gun in Dev Mode)");
                            (monster as CUnitBoss).UDesc.SetZoneCustom(monster.Pos);
                        }
                        else
                            monster.IsCreativeSpawn = true;
                    }
                    else
                        SMessageSingleton<SMessageRequestCreative_SpawnMonster>.Inst.Send(p, m_barCreativeMonsters[m_barCreativeSelectionMonster], SInputs.shift.IsKey());
                }
            }
        }
    }


    /// <summary>
    /// Builds the background and mineral bars the first time ultimateBrush is selected. While the
    /// button is held it paints the mouse cell, or a 5x5 square with shift.
    /// </summary>
    private void UpdateBarCreative()
    {
        bool isActive = SItems.GetMyInventory().GetItemSelected() == GItems.ultimateBrush;
        
        // Create bar
        if (isActive && m_barCreativeBgs == null)
        {
            m_barCreativeBgs = GSurfaces.BgSurfacesList.FindAll(x => x is CSurfaceBg);
            m_barCreativeMins = GItems.Items.FindAll(x => x is CItem_Mineral).ConvertAll(x => x as CItem_Mineral);
            int bgsNb = m_barCreativeBgs.Count;
            int minsNb = m_barCreativeMins.Count;
            for (int n = 0; n < bgsNb + 1; n++)
            {
                // Background entries form one row at y 260, 72 apart. Entry 0 is the erase entry.
                CGuiItem gui = new CGuiItem(this, m_guiItemsBar, EAnchor.LowerLeft, m_guiBarItems[0].m_x + 72 * n, 260, EAnchor.Center);
                if (n == 0)
                {
                    gui.m_bmpAdditionnal.m_sprite = m_spRemoveWire;
                }
                else
                {
                    // Each texture is loaded from Resources under "Textures/" and cut to its
                    // 128x128 lower-left region.
                    Texture2D tex = Resources.Load<Texture2D>("Textures/" + m_barCreativeBgs[n - 1].m_surfaceTexture);
                    gui.m_bmpAdditionnal.m_sprite = Sprite.Create(tex, new Rect(0, 0, 128, 128), new Vector2(0.5f, 0.5f));
                    gui.m_bmpAdditionnal.m_scale = new Vector2(0.45f, 0.45f);
                }
                gui.m_bmpAdditionnal.SetVisible();
                m_guiBarCreativeBgs.Add(gui);
            }
            for (int n = 0; n < minsNb + 1; n++)
            {
                // Mineral entries use the same positions as the monster bar. Only one tool can be
                // the selected item, so at most one of the two bars is visible.
                CGuiItem gui = new CGuiItem(this, m_guiItemsBar, EAnchor.LowerLeft, m_guiBarItems[0].m_x + 72 * (n % 20), 44 + 72 * (n < 20 ? 2 : 1), EAnchor.Center);
                if (n == 0)
                {
                    gui.m_bmpAdditionnal.m_sprite = m_spRemoveWire;
                    gui.m_bmpAdditionnal.SetVisible();
                }
                else
                {
                    gui.SetStack(new CStack(m_barCreativeMins[n - 1], 1));
                }
                m_guiBarCreativeMins.Add(gui);
            }
        }

        if (!SSingletonScreen<SScreenPause>.Inst.IsActive())
        {
            for (int n = 0; n < m_guiBarCreativeBgs.Count; n++)
            {
                m_guiBarCreativeBgs[n].SetVisible(isActive);
                if (m_guiBarCreativeBgs[n].IsClicked(true))
                    m_barCreativeSelectionBg = n;
                m_guiBarCreativeBgs[n].m_isHL = m_barCreativeSelectionBg == n;
            }
            for (int n = 0; n < m_guiBarCreativeMins.Count; n++)
            {
                m_guiBarCreativeMins[n].SetVisible(isActive);
                if (m_guiBarCreativeMins[n].IsClicked(true))
                    m_barCreativeSelectionMins = n;
                m_guiBarCreativeMins[n].m_isHL = m_barCreativeSelectionMins == n;
            }

            // Add grid
            if (isActive && SSingleton<SDisplay>.Inst.GetFocus() == null)
            {
                int2 p = SGame.MouseWorldPosInt;
                // Both selections are in the hash, so changing either one repaints the cell the
                // mouse is still on while the button is held.
                int hash = 101149 * p.x + 150991 * p.y + 181813 * m_barCreativeSelectionBg + 281807 * m_barCreativeSelectionMins;
                if (Input.GetMouseButton(0))
                {
                    if (SWorld.GridRectM2.Contains(p.ToVector2()) && hash != m_barCreativeHash)
                    {
                        m_barCreativeHash = hash;
                        if (SInputs.shift.IsKey())
                        {
                            // Paints the 25 cells from p-2 to p+2 on both axes.
                            for (int n = -2; n <= 2; n++)
                            for (int k = -2; k <= 2; k++)
                            SetCreativeContent(new int2(p.x + n, p.y + k));
                        }
                        else
                            SetCreativeContent(p);
                    }
                }
                else
                    m_barCreativeHash = 0;
            }
        }
    }

    /// <summary>
    /// Sets the cell's background, which is null for entry 0, then fixes its mineral. Each change
    /// is also sent as a request message.
    /// </summary>
    private void SetCreativeContent(int2 p)
    {
        CSurfaceBg surfaceBg = m_barCreativeSelectionBg == 0 ? null : m_barCreativeBgs[m_barCreativeSelectionBg - 1];
        SWorld.Grid[p.x, p.y].SetBgSurface(surfaceBg);
        SMessageSingleton<SMessageRequestCreative_SetBg>.Inst.Send(p, surfaceBg);

        CItemCell content = SWorld.Grid[p.x, p.y].GetContent();
        // If either bar is on its erase entry, a mineral or plant is removed. For example,
        // background 0 with mineral 3 clears both.
        if (m_barCreativeSelectionMins == 0 || m_barCreativeSelectionBg == 0)
        {
            if (content is CItem_Mineral || content is CItem_Plant)
            {
                SSingleton<SWorld>.Inst.SetContent(p, null, false);
                SMessageSingleton<SMessageRequestCreative_SetItem>.Inst.Send(p, null);
            }
        }
        else if (content is CItem_Mineral || content == null || content is CItem_Plant)
        {
            SSingleton<SWorld>.Inst.SetContent(p, m_barCreativeMins[m_barCreativeSelectionMins - 1], false);
            SMessageSingleton<SMessageRequestCreative_SetItem>.Inst.Send(p, m_barCreativeMins[m_barCreativeSelectionMins - 1]);
        }
        SWorldNetwork.OnSetContent(p.x, p.y, false, null);
    }
}
