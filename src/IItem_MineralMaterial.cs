/// <summary>
/// Marks the items that are minerals or materials; the crafting screen filters recipes with it.
/// </summary>
public interface IItem_MineralMaterial
{
}
