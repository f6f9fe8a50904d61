using System.Collections.Generic;
using UnityEngine;

public class CRecipesGroup : CDesc
{
    public string m_groupId;
    public List<CRecipe> m_recipes = new List<CRecipe>();
    List<CItem_MachineAutoBuilder> m_autobuilders = new List<CItem_MachineAutoBuilder>();

    public CRecipesGroup()
    {
    }

    public void LuaInit(string groupId, MoonSharp.Interpreter.Table luaAutobuilders, MoonSharp.Interpreter.Table luaRecipes)
    {
        m_groupId = groupId;
        List<string> luaAutobuilderIds = SDataLua.ConvertTable<string>(luaAutobuilders);
        m_recipes = SDataLua.ConvertTable<CRecipe>(luaRecipes);

        foreach (string autobuilder in luaAutobuilderIds)
        {
            // Unknown ids are logged and skipped, so the group just serves fewer builders.
            CItem_MachineAutoBuilder item = GItems.Items.Find(x => x != null && x.m_codeName == autobuilder) as CItem_MachineAutoBuilder;
            if (item == null) Debug.LogError("- Autobuilder item '" + autobuilder + "' used in lua not found");
            else m_autobuilders.Add(item);
        }
    }

    public void AddRecipesForAutobuilder(CItem_MachineAutoBuilder autobuilder, List<CRecipe> recipes)
    {
        if (m_autobuilders.Contains(autobuilder)) recipes.AddRange(m_recipes);
    }

    public override void Init()
    {
        for (int i = 0; i < m_recipes.Count; ++i)
        {
            m_recipes[i].m_groupId = m_groupId;
        }
    }

}

public class CRecipe : CDesc
{
    public string m_groupId;
    public CStack m_out, m_in1, m_in2, m_in3;
    public bool m_isUpgrade = false;
    public CRecipe()
    {
    }

    public CRecipe(CItem itemOut, int nbOut = 0, CItem itemIn1 = null, int nbIn1 = 0, CItem itemIn2 = null, int nbIn2 = 0, CItem itemIn3 = null, int nbIn3 = 0, bool isUpgrade = false)
    {
        m_out = new CStack(itemOut, nbOut);
        m_in1 = new CStack(itemIn1, nbIn1);
        m_in2 = new CStack(itemIn2, nbIn2);
        m_in3 = new CStack(itemIn3, nbIn3);
        m_isUpgrade = isUpgrade;
    }

    public void InitLua(string idOut, int nbOut = 0, string idIn1 = null, int nbIn1 = 0, string idIn2 = null, int nbIn2 = 0, string idIn3 = null, int nbIn3 = 0, bool isUpgrade = false)
    {
        m_out = new CStack(GetItem(idOut), nbOut);
        m_in1 = new CStack(GetItem(idIn1), nbIn1);
        m_in2 = new CStack(GetItem(idIn2), nbIn2);
        m_in3 = new CStack(GetItem(idIn3), nbIn3);
        m_isUpgrade = isUpgrade;
    }

    public bool IsAutoBuilderUpgrade(int2 autoBuilderPos)
    {
        // An upgrade recipe applies only when its first input is the machine now standing at that
        // cell.
        return m_isUpgrade && m_out.m_item is CItem_MachineAutoBuilder && m_in1.m_item == SWorld.Grid[autoBuilderPos.x, autoBuilderPos.y].GetContent();
    }

    /// <summary>
    /// Compares items and counts only; the upgrade flag is ignored.
    /// </summary>
    public bool IsSameRecipe(CRecipe r)
    {
        return r.m_out.m_item == m_out.m_item && r.m_out.m_nb == m_out.m_nb &&
            r.m_in1.m_item == m_in1.m_item && r.m_in1.m_nb == m_in1.m_nb &&
            r.m_in2.m_item == m_in2.m_item && r.m_in2.m_nb == m_in2.m_nb &&
            r.m_in3.m_item == m_in3.m_item && r.m_in3.m_nb == m_in3.m_nb;
    }

    internal string DebugTrace()
    {
        return (m_out.m_item != null ? m_out.m_item.m_codeName : string.Empty) + ":" + m_out.m_nb + " <= "
            + (m_in1.m_item != null ? m_in1.m_item.m_codeName : string.Empty) + ":" + m_in1.m_nb + " + "
            + (m_in2.m_item != null ? m_in2.m_item.m_codeName : string.Empty) + ":" + m_in2.m_nb + " + "
            + (m_in3.m_item != null ? m_in3.m_item.m_codeName : string.Empty) + ":" + m_in3.m_nb;
    }

    CItem GetItem(string id)
    {
        CItem item = GItems.Items.Find(x => x != null && x.m_codeName == id);
        if (item == null && id != null) Debug.LogError("- Item '" + id + "' used in lua recipes not found");
        return item;
    }


}
