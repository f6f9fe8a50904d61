/*
 * Holds the shared sprites, materials, cursor textures and fonts in static fields that other code
 * reads through GResources. Each sprite and material is fetched through SResources when the type's
 * static fields initialize, top to bottom. Each load therefore runs once, and later reads return
 * the same object. Most sprites name both a sheet path and a sprite; the cloud sprites give only a
 * path. The cursors and fonts have no initializer and stay null until some code assigns them.
 */
using UnityEngine;

/// <summary>
/// Derives from SSingleton with itself as the type argument, yet every member shown is static, so
/// callers read the type rather than an instance.
/// </summary>
public class GResources : SSingleton<GResources>
{
    //particle
    public static CAssetSprite m_spParticle = SResources.GetSprite("particles/particles", "particle");
    public static CAssetSprite m_spCrack = SResources.GetSprite("particles/particles", "crack");
    public static CAssetSprite m_spCrackDamage = SResources.GetSprite("particles/particles", "crack_damage");
    public static CAssetSprite m_spElectricityLed = SResources.GetSprite("particles/particles", "electricity_led");
    public static CAssetSprite m_spElectricityLed2 = SResources.GetSprite("particles/particles", "electricity_led2");
    /// <summary>
    /// Both ship sprites come from the items_specials sheet, not the particles sheet, even though
    /// they sit in the particle group.
    /// </summary>
    public static CAssetSprite m_spCrashedShip = SResources.GetSprite("items_specials", "crashed_ship");
    public static CAssetSprite m_spNewShip = SResources.GetSprite("items_specials", "new_ship");
   
    //clouds
    public static CAssetSprite m_spCloudFront = SResources.GetSprite("particles/clouds_front");
    /// <summary>
    /// Like the front cloud sprite, this is looked up by path alone, with no sprite name.
    /// </summary>
    public static CAssetSprite m_spCloudBack = SResources.GetSprite("particles/clouds_back");

    //lights
    public static CAssetSprite m_spHalo = SResources.GetSprite("particles/particles_big", "halo");

    //background
    public static CAssetMaterial m_matWater = SResources.GetMaterial("Water");
    /// <summary>
    /// Materials are looked up by a single name, unlike the sprites, which also pass a sheet path.
    /// </summary>
    public static CAssetMaterial m_matLava = SResources.GetMaterial("Lava");

    //Ui
    public static CAssetSprite m_spUiBt = SResources.GetSprite("UI/gui", "Button");
    public static CAssetSprite m_spUiBtSmall = SResources.GetSprite("UI/gui", "ButtonSmall");
    public static CAssetSprite m_spCross = SResources.GetSprite("UI/gui", "Cross");
    public static CAssetSprite m_spUiPanel = SResources.GetSprite("UI/gui", "Panel");
    public static CAssetSprite m_spUiPanelHeader = SResources.GetSprite("UI/gui", "PanelHeader");
    public static CAssetSprite m_spUiMinimapBorder = SResources.GetSprite("UI/gui", "MinimapBorder");
    public static CAssetSprite m_spUiMinimapCam = SResources.GetSprite("UI/gui", "minimapBorderCam");
    public static CAssetSprite m_spUiMinimapDeath = SResources.GetSprite("UI/gui", "minimap_death");
    public static CAssetSprite m_spUiItem = SResources.GetSprite("UI/gui", "Item");
    public static CAssetSprite m_spUiItemHL = SResources.GetSprite("UI/gui", "ItemHL");

    public static CAssetSprite m_spUiAutobuilderTab = SResources.GetSprite("UI/gui", "AutobuilderTab");
    public static CAssetSprite m_spUiAutobuilderTabSelected = SResources.GetSprite("UI/gui", "AutobuilderTabSelected");
    public static CAssetSprite m_spUiArrow = SResources.GetSprite("UI/gui", "Arrow");
    public static CAssetSprite m_spUiItemNbBack = SResources.GetSprite("UI/gui", "itemNbBack");
    public static CAssetSprite m_spUiItemShortcut = SResources.GetSprite("UI/gui", "items_shortcut");
    public static CAssetSprite m_spUiClose = SResources.GetSprite("UI/gui", "close");
    public static CAssetSprite m_spUiDropDownList = SResources.GetSprite("UI/gui", "DropDownList");
    public static CAssetSprite m_spUiDropDownListBottom = SResources.GetSprite("UI/gui", "DropDownListBottom");
    public static CAssetSprite m_spUiSlider = SResources.GetSprite("UI/gui", "Slider");
    public static CAssetSprite m_spUiSliderCursor = SResources.GetSprite("UI/gui", "SliderCursor");
    /// <summary>
    /// The input sprite reuses the Tooltip image from the gui sheet, so editing that image changes
    /// input fields as well as tooltips.
    /// </summary>
    public static CAssetSprite m_spUiInput = SResources.GetSprite("UI/gui", "Tooltip");
    /// <summary>
    /// The minimap player marker is loaded from the help_point sprite, not from a sprite named
    /// after the minimap.
    /// </summary>
    public static CAssetSprite m_spUiMinimapPlayer = SResources.GetSprite("UI/gui", "help_point");
    public static CAssetSprite m_spUiWhite = SResources.GetSprite("UI/gui", "White");

    public static CAssetSprite m_spUiHpBarBack = SResources.GetSprite("UI/gui", "hpbar_back");
    public static CAssetSprite m_spUiHpBarTransparent = SResources.GetSprite("UI/gui", "hpbar_transparent");
    public static CAssetSprite m_spUiHpBarFront = SResources.GetSprite("UI/gui", "hpbar_front");

    /// <summary>
    /// Has no initializer, so the array is null until assigned, and its length is not fixed here.
    /// </summary>
    public static Texture2D[] m_txCursors;


    //Fonts
    public static Font m_fontNormal_latin;
    /// <summary>
    /// Like the other two fonts, this one is null until assigned; nothing in this class loads it.
    /// </summary>
    public static Font m_fontOutline_latin;
    public static Font m_fontTitles_latin;
}
