/// <summary>
/// Rain types given to the native water pass instead of the environment's (whose value is 1):
/// BaseWater makes no rain, RainWater rains everywhere under the rain row. Shared with the native
/// library.
/// </summary>
public static class WaterMapType
{
	public const int BaseWater = 0;
	public const int RainWater = 2;
}
