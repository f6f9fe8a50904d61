using System.Collections.Generic;

/// <summary>
/// A player's items: the stacks held (in item id order, so the stock groups by category), the
/// item bar and the selected stack. A stack that runs out stays, with 0 items, so its bar slot
/// keeps it. The host holds every player's inventory and sends a player the new count of a stack
/// when asked to (isNetworkMessage).
/// </summary>
public class CInventory
{
	public const int NbBarItems = 20;

	List<CStack> m_items = new List<CStack>();
	CStack[] m_barItems = new CStack[NbBarItems];

	public List<CStack> Items { get { return m_items; } }
	public CStack[] BarItems { get { return m_barItems; } }
	public CStack ItemSelected { get; set; }

	/// <summary>
	/// The selected item, or null when nothing is selected or its stack is empty.
	/// </summary>
	public CItem GetItemSelected()
	{
		return ItemSelected != null && ItemSelected.m_nb > 0 ? ItemSelected.m_item : null;
	}

	public int GetSlotSelected()
	{
		return GetItemBarSlot(ItemSelected);
	}

	public CStack GetStack(CItem item)
	{
		return m_items.Find(x => x.m_item == item);
	}

	public bool IsInInventory(CItem item)
	{
		CStack stack = GetStack(item);
		return stack != null && stack.m_nb > 0;
	}

	/// <summary>
	/// The device of the group with the highest custom value among those in use: a passive device
	/// switched on (or only held, when onlyIfOn is false), a device whose effect lasts and is
	/// running, any other device held.
	/// </summary>
	public CItem_Device GetBestActiveOfGroup(string groupId, bool onlyIfOn = true)
	{
		CPlayer player = null;
		CItem_Device best = null;
		for (int i = 0; i < m_items.Count; i++)
		{
			CItem_Device device = m_items[i].m_item as CItem_Device;
			if (device == null || device.m_groupId != groupId)
				continue;
			player = player ?? GetOwner();
			bool active = device.m_duration > 0 ? device.IsDurationItemActive(player)
				: m_items[i].m_nb > 0 && (device.m_type != CItem_Device.Type.Passive || !onlyIfOn || device.GetVars(player).IsPassiveItemOn);
			if (active && (best == null || device.m_customValue >= best.m_customValue))
				best = device;
		}
		return best;
	}

	public void AddToInventory(CItem item, int nb, bool isNetworkMessage = false, bool addToBar = true)
	{
		CStack stack = GetOrCreateStack(item);
		stack.m_nb += nb;
		if (addToBar)
			AddItemToBarIFP(stack, false, false);
		if (isNetworkMessage)
			SendStack(stack);
	}

	/// <summary>
	/// False, and nothing removed, when fewer than nb are held.
	/// </summary>
	public bool RemoveFromInventory(CItem item, int nb, bool isNetworkMessage = true)
	{
		CStack stack = GetStack(item);
		if (stack == null || stack.m_nb < nb)
			return false;
		stack.m_nb -= nb;
		if (isNetworkMessage)
			SendStack(stack);
		return true;
	}

	/// <summary>
	/// Puts the stack in the slot, taking it out of the slot it was in.
	/// </summary>
	public void SetItemToBar(CStack stack, int slot, bool isNetworkMessage = false)
	{
		if (stack != null)
			RemoveItemFromBar(stack);
		m_barItems[slot] = stack;
		if (isNetworkMessage)
			SMessageSingleton<SMessageItemsBar>.Inst.Send(GetOwner(), slot);
	}

	/// <summary>
	/// Returns the slot the stack was in, or -1.
	/// </summary>
	public int RemoveItemFromBar(CStack stack)
	{
		int slot = GetItemBarSlot(stack);
		if (slot >= 0)
			m_barItems[slot] = null;
		return slot;
	}

	/// <summary>
	/// Puts the stack in the first free slot if it is in none; with select it also becomes the
	/// selected stack.
	/// </summary>
	public void AddItemToBarIFP(CStack stack, bool select, bool isNetworkMessage)
	{
		int slot = GetItemBarSlot(stack);
		if (slot < 0)
		{
			slot = System.Array.IndexOf(m_barItems, null);
			if (slot < 0)
				return;
			SetItemToBar(stack, slot, isNetworkMessage);
		}
		if (select)
			ItemSelected = stack;
	}

	public CStack GetItemInSlot(int slot)
	{
		return slot >= 0 && slot < m_barItems.Length ? m_barItems[slot] : null;
	}

	public int GetItemBarSlot(CStack stack)
	{
		return stack == null ? -1 : System.Array.IndexOf(m_barItems, stack);
	}

	public void SetInventory_FromNetwork(CItem item, int nb)
	{
		CStack stack = GetOrCreateStack(item);
		stack.m_nb = nb;
		AddItemToBarIFP(stack, false, false);
	}

	public void SetBarItem_FromNetwork(CItem item, int slot)
	{
		if (slot < m_barItems.Length)
			SetItemToBar(item != null ? GetOrCreateStack(item) : null, slot);
	}

	public void CleanAll()
	{
		m_items.Clear();
		System.Array.Clear(m_barItems, 0, m_barItems.Length);
		ItemSelected = null;
	}

	/// <summary>
	/// Crafts the recipe up to nbToCraft times while the ingredients are there (or free) and
	/// returns how many times it was made. An autobuilder upgrade replaces the machine at
	/// autobuilderPos, whose old self is the first ingredient, and is made once.
	/// </summary>
	public int Craft(CRecipe recipe, int nbToCraft, int2 autobuilderPos, bool isAllFree, ref bool isJustUpgraded)
	{
		bool isUpgrade = recipe.IsAutoBuilderUpgrade(autobuilderPos);
		int nbDone = 0;
		for (; nbDone < nbToCraft; nbDone++)
		{
			if (!IsStackInInventory(recipe.m_in1, null, isAllFree || isUpgrade) || !IsStackInInventory(recipe.m_in2, null, isAllFree) || !IsStackInInventory(recipe.m_in3, null, isAllFree))
				break;
			if (!isAllFree)
			{
				if (!isUpgrade)
					RemoveStack(recipe.m_in1);
				RemoveStack(recipe.m_in2);
				RemoveStack(recipe.m_in3);
			}
			if (isUpgrade)
			{
				SSingleton<SWorld>.Inst.SetContent(autobuilderPos, recipe.m_out.m_item as CItemCell);
				isJustUpgraded = true;
				return 1;
			}
			AddToInventory(recipe.m_out.m_item, recipe.m_out.m_nb, false, true);
		}
		return nbDone;
	}

	/// <summary>
	/// A better device of the same group is held.
	/// </summary>
	public bool HasAnUpgradeOf(CItem item)
	{
		CItem_Device device = item as CItem_Device;
		return device != null && m_items.Exists(x => x.m_nb > 0 && x.m_item is CItem_Device d && d.m_groupId == device.m_groupId && d.m_customValue > device.m_customValue);
	}

	/// <summary>
	/// Whether the needed stack is held (an empty need always is); the slot shows a missing mark
	/// otherwise.
	/// </summary>
	public bool IsStackInInventory(CStack needed, CGuiItem gui, bool free)
	{
		bool isIn = free || needed == null || needed.m_item == null || needed.m_nb <= 0 || (GetStack(needed.m_item)?.m_nb ?? 0) >= needed.m_nb;
		if (gui != null)
			gui.m_bmpAdditionnal.SetVisible(!isIn);
		return isIn;
	}

	void RemoveStack(CStack needed)
	{
		if (needed.m_item != null && needed.m_nb > 0)
			RemoveFromInventory(needed.m_item, needed.m_nb, false);
	}

	CStack GetOrCreateStack(CItem item)
	{
		CStack stack = GetStack(item);
		if (stack == null)
		{
			stack = new CStack(item, 0);
			int index = m_items.FindIndex(x => x.m_item.m_id > item.m_id);
			m_items.Insert(index < 0 ? m_items.Count : index, stack);
		}
		return stack;
	}

	CPlayer GetOwner()
	{
		return SNetwork.Players.Find(x => x.m_inventory == this);
	}

	void SendStack(CStack stack)
	{
		CPlayer player = GetOwner();
		if (player != null && !player.IsMe())
			SMessageSingleton<SMessageInventory>.Inst.Send(player, stack);
	}
}
