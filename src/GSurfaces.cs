/*
 * Builds the fixed set of background and ground surfaces as static fields, once, when GSurfaces is
 * first used. Fields initialize in textual order, which lets later ground surfaces take earlier
 * ones as constructor arguments.
 */
using System.Collections.Generic;

public class GSurfaces
{
    //surfaces background
    public static CSurfaceBg bgDirt = new CSurfaceBg("surface_bgDirt", 0, SMisc.GetColor(0x5b4b3bu));
    public static CSurfaceBg bgRock = new CSurfaceBg("surface_bgRock", 1, SMisc.GetColor(0x383b46u));
    public static CSurfaceBg bgGranit = new CSurfaceBg("surface_bgGranit", 2, SMisc.GetColor(0x2a2a30u));
    public static CSurfaceBg bgCrystal = new CSurfaceBg("surface_bgCrystal", 3, SMisc.GetColor(0x53808fu));
    /// <summary>
    /// The object initializer sets m_preventJetpack after the constructor runs; no other background
    /// surface sets it.
    /// </summary>
    public static CSurfaceBg bgLava = new CSurfaceBg("surface_bgLava", 4, SMisc.GetColor(0x393939u)) { m_preventJetpack = true };
    public static CSurfaceBg bgOrganic = new CSurfaceBg("surface_bgOrganic", 5, SMisc.GetColor(0x330f0eu));

    //ground
    public static CSurface grass = new CSurface(null, 34, 0, 0, true, null, null, false);
    public static CSurface grassWet = new CSurface(null, 35, 0, 0, true, null, null, true);
    public static CSurface oceanGrass = new CSurface(null, 36, 0, 2, false, null, null, false);
    public static CSurface oceanGrassWet = new CSurface(null, 37, 0, 2, false, null, null, true);

    /// <summary>
    /// dirt and dirtRed share grass and grassWet, and silt takes the ocean pair; every other ground
    /// surface passes null for both.
    /// </summary>
    public static CSurface dirt = new CSurface("surface_dirt", 30, 1, 0, true, grass, grassWet, false);
    public static CSurface dirtRed = new CSurface("surface_dirtred", 28, 4, 2, true, grass, grassWet, false);
    public static CSurface silt = new CSurface("surface_silt", 26, 1, 2, true, oceanGrass, oceanGrassWet, false);
    public static CSurface dirtBlack = new CSurface("surface_dirtblack", 24, 5, 0, true, null, null, false);
    public static CSurface dirtSky = new CSurface("surface_dirtsky", 22, 6, 0, true, null, null, false);
    public static CSurface rock = new CSurface("surface_rock", 20, 2, 0, true, null, null, false);
    public static CSurface rockFlying = new CSurface("surface_flyingrock", 18, 4, 0, true, null, null, false);
    public static CSurface granit = new CSurface("surface_granit", 16, 3, 0, true, null, null, false);
    public static CSurface crystal = new CSurface("surface_crystal", 14, 5, 2, true, null, null, false);
    public static CSurface lava = new CSurface("surface_lava", 12, 2, 2, true, null, null, false);
    public static CSurface lavaOld = new CSurface("surface_lavaOld", 10, 3, 2, true, null, null, false);
    public static CSurface organic = new CSurface("surface_organic", 8, 0, 4, true, null, null, false);

    /// <summary>
    /// Has no initializer, so it is null until set.
    /// </summary>
    public static List<CSurfaceBg> BgSurfacesList { get; set; }
}
