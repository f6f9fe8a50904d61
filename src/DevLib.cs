/// <summary>
/// Imported by G.cs and GColors.cs; the project uses nothing from it.
/// </summary>
namespace DevLib
{
}
