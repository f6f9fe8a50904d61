/// <summary>
/// Simulation-updated singleton whose per-step update does nothing.
/// </summary>
public class SItemsNetwork : SSingleton<SItemsNetwork>
{
    protected override void OnUpdateSimu() { }
}
