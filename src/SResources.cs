/*
 * Caches asset wrappers and formatted strings in dictionaries keyed by an int built from the
 * hashes of each request's arguments. The first request creates an entry, and later identical
 * requests return the same object. Every cached asset gets OnUpdate each frame through
 * UpdateDicos. LoadSpritesheet fills in or creates sprite entries for every sprite in a loaded
 * sheet. Text building reuses a single StringFast buffer to substitute numbered tokens and input
 * shortcuts before the result is stored. OnInit loads cursor textures and fonts into GResources
 * statics.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class SResources : SSingleton<SResources>
{
    // RESOURCES
    public static CAssetTexture GetTexture(string name)
    {
        CAssetTexture texture = null;
        // This is lookup-or-create: the first call for a name builds the CAssetTexture, and later
        // calls return that same instance.
        int hash = Inst.GetHashKey(Inst.Hash(name));
        if(!Inst.m_dicoTextures.TryGetValue(hash, out texture))
        {
            texture = new CAssetTexture(name);
            Inst.m_dicoTextures[hash] = texture;
        }
        return texture;
    }
    public static CAssetMaterial GetMaterial(string materialName, string textureName = null)
    {
        CAssetMaterial material = null;
        // A null texture name hashes to int.MinValue, which GetHashKey skips, so the key then
        // equals the key for the material name alone.
        int hash = Inst.GetHashKey(Inst.Hash(materialName), Inst.Hash(textureName));
        if(!Inst.m_dicoMaterials.TryGetValue(hash, out material))
        {
            material = new CAssetMaterial(materialName, textureName);
            Inst.m_dicoMaterials[hash] = material;
        }
        return material;
    }
    public static CAssetSprite GetSprite(string textureName, string spriteName = null)
    {
        CAssetSprite sprite = null;
        int hash = Inst.GetHashKey(Inst.Hash(textureName), Inst.Hash(spriteName));
        if (!Inst.m_dicoSprites.TryGetValue(hash, out sprite))
        {
            // The sprite is created with an empty Rect. LoadSpritesheet later finds this entry
            // under the same filename and sprite-name key and assigns its Sprite.
            sprite = new CAssetSprite(textureName, spriteName, new Rect());
            Inst.m_dicoSprites[hash] = sprite;
        }
        return sprite;
    }
    public static CAssetSprite GetSprite(string textureName, Rect spriteRect)
    {
        CAssetSprite sprite = null;
        // Rect-based sprites are keyed by the texture name plus the four rect floats.
        int hash = Inst.GetHashKey(Inst.Hash(textureName), Inst.Hash(spriteRect.x), Inst.Hash(spriteRect.y), Inst.Hash(spriteRect.width), Inst.Hash(spriteRect.height));
        if (!Inst.m_dicoSprites.TryGetValue(hash, out sprite))
        {
            sprite = new CAssetSprite(textureName, null, spriteRect);
            Inst.m_dicoSprites[hash] = sprite;
        }
        return sprite;
    }
    public static CAssetAudioClip GetAudioClip(string name)
    {
        CAssetAudioClip audioClip = null;
        int hash = Inst.GetHashKey(Inst.Hash(name));
        if(!Inst.m_dicoAudioClip.TryGetValue(hash, out audioClip))
        {
            audioClip = new CAssetAudioClip(name);
            Inst.m_dicoAudioClip[hash] = audioClip;
        }
        return audioClip;
    }

    /// <summary>
    /// Token "{1}" and "{2}" are replaced by args.
    /// </summary>
    public static string GetCachedText(string textFormat, float arg1, float arg2 = 0f)
    {
        // Both args are part of the key, so each distinct value pair creates and keeps its own
        // string. For example, format "{1}/{2}" with 3 and 5 gives "3/5".
        int hash = Inst.GetHashKey(Inst.Hash(textFormat), Inst.Hash(arg1), Inst.Hash(arg2));
        string text;
        // On a miss TryGetValue leaves text null, which triggers the build.
        Inst.m_dicoCachedTexts.TryGetValue(hash, out text);
        if (text == null)
        {
            Inst.m_dynamicString.Set(textFormat);
            Inst.m_dynamicString.Replace("{1}", arg1.ToString());
            Inst.m_dynamicString.Replace("{2}", arg2.ToString());

            string textNew = Inst.m_dynamicString.ToString();
            Inst.m_dicoCachedTexts[hash] = textNew;
            text = textNew;
        }
        return text;
    }
    /// <summary>
    /// Token "{1}", "{2}", "{3}" and "{4}" are replaced by args. Dynamic text! {Input_XX} tokens are also supported.
    /// </summary>
    internal static string GetCachedTextLoc(string textFormat, float arg1 = float.MinValue, float arg2 = float.MinValue, float arg3 = float.MinValue, float arg4 = float.MinValue, bool forceRegenDynamic = false)
    {
        // float.MinValue marks an unused argument. Hash maps it to int.MinValue, which GetHashKey
        // skips, and its token is left in the text.
        int hash = Inst.GetHashKey(Inst.Hash(textFormat), Inst.Hash(arg1), Inst.Hash(arg2), Inst.Hash(arg3), Inst.Hash(arg4));
        string text;
        Inst.m_dicoCachedTexts.TryGetValue(hash, out text);
        // forceRegenDynamic rebuilds even on a hit and overwrites the cached entry, so shortcut
        // text is refreshed.
        if (text == null || forceRegenDynamic)
        {
            Inst.m_dynamicString.Set(textFormat);
            if (arg1 != float.MinValue) Inst.m_dynamicString.Replace("{1}", arg1.ToString());
            if (arg2 != float.MinValue) Inst.m_dynamicString.Replace("{2}", arg2.ToString());
            if (arg3 != float.MinValue) Inst.m_dynamicString.Replace("{3}", arg3.ToString());
            if (arg4 != float.MinValue) Inst.m_dynamicString.Replace("{4}", arg4.ToString());
            // Each registered input receives the format and the shared buffer to substitute its
            // own shortcut token; the scan is skipped when the format has no {Input_ token.
            if (textFormat.IndexOf("{Input_") >= 0)
                for (int i = 0; i < SInputs.m_inputs.Count; i++)
                    SInputs.m_inputs[i].ReplaceKeyShortcut(textFormat, Inst.m_dynamicString);

            string textNew = Inst.m_dynamicString.ToString();
            Inst.m_dicoCachedTexts[hash] = textNew;
            text = textNew;
        }
        return text;
    }
    /// <summary>
    /// Token "{1}", "{2}", "{3}" and "{4}" are replaced by args. Dynamic text! {Input_XX} tokens are also supported.
    /// </summary>
    internal static string GetCachedTextLoc(string textFormat, string arg1 = null, string arg2 = null, string arg3 = null, string arg4 = null, bool forceRegenDynamic = false)
    {
        // This follows the same scheme with null marking unused arguments, since Hash(null) is
        // int.MinValue. Keys from every overload share m_dicoCachedTexts.
        int hash = Inst.GetHashKey(Inst.Hash(textFormat), Inst.Hash(arg1), Inst.Hash(arg2), Inst.Hash(arg3), Inst.Hash(arg4));
        string text;
        Inst.m_dicoCachedTexts.TryGetValue(hash, out text);
        if (text == null || forceRegenDynamic)
        {
            Inst.m_dynamicString.Set(textFormat);
            if (arg1 != null) Inst.m_dynamicString.Replace("{1}", arg1.ToString());
            if (arg2 != null) Inst.m_dynamicString.Replace("{2}", arg2.ToString());
            if (arg3 != null) Inst.m_dynamicString.Replace("{3}", arg3.ToString());
            if (arg4 != null) Inst.m_dynamicString.Replace("{4}", arg4.ToString());
            if (textFormat.IndexOf("{Input_") >= 0)
                for (int i = 0; i < SInputs.m_inputs.Count; i++)
                    SInputs.m_inputs[i].ReplaceKeyShortcut(textFormat, Inst.m_dynamicString);

            string textNew = Inst.m_dynamicString.ToString();
            Inst.m_dicoCachedTexts[hash] = textNew;
            text = textNew;
        }
        return text;
    }
    /// <summary>
    /// Token "{1}", "{2}", "{3}" and "{4}" are replaced by args. Dynamic text! {Input_XX} tokens are also supported.
    /// </summary>
    internal static string GetCachedTextLoc(string textFormat, float arg1 = float.MinValue, string arg2 = null, bool forceRegenDynamic = false)
    {
        // In this overload arg1 is a float (float.MinValue means absent) and arg2 is a string
        // (null means absent).
        int hash = Inst.GetHashKey(Inst.Hash(textFormat), Inst.Hash(arg1), Inst.Hash(arg2));
        string text;
        Inst.m_dicoCachedTexts.TryGetValue(hash, out text);
        if (text == null || forceRegenDynamic)
        {
            Inst.m_dynamicString.Set(textFormat);
            if (arg1 != float.MinValue) Inst.m_dynamicString.Replace("{1}", arg1.ToString());
            if (arg2 != null) Inst.m_dynamicString.Replace("{2}", arg2.ToString());
            if (textFormat.IndexOf("{Input_") >= 0)
                for (int i = 0; i < SInputs.m_inputs.Count; i++)
                    SInputs.m_inputs[i].ReplaceKeyShortcut(textFormat, Inst.m_dynamicString);

            string textNew = Inst.m_dynamicString.ToString();
            Inst.m_dicoCachedTexts[hash] = textNew;
            text = textNew;
        }
        return text;
    }

    // DICO ASSETS
    internal void LoadSpritesheet(CAssetSprite assetSprite)
    {
        // Loads every sprite under Textures/<Filename> and keys each one by filename and sprite
        // name, as GetSprite(textureName, spriteName) does. Existing wrappers get the Sprite
        // assigned, and missing ones are created with it already set.
        Sprite[] spritesheet = Resources.LoadAll<Sprite>("Textures/" + assetSprite.Filename);
        for (int i = 0; i < spritesheet.Length; i++)
        {
            int hash = GetHashKey(Hash(assetSprite.Filename), Hash(spritesheet[i].name));
            CAssetSprite prevSprite = null;
            if (Inst.m_dicoSprites.TryGetValue(hash, out prevSprite))
            {
                prevSprite.Sprite = spritesheet[i];
            }
            else
            {
                Inst.m_dicoSprites[hash] = new CAssetSprite(assetSprite.Filename, spritesheet[i].name, new Rect()) { Sprite = spritesheet[i] };
            }
        }
    }

    // DEBUG
    internal void DebugDicos(StringFast str)
    {
        // Appends loaded/total counts per asset category, then the number of cached texts.
        str.Append("Resources loaded: ");
        DebugDicoResources(str, "Textures", m_dicoTextures);
        DebugDicoResources(str, "Materials", m_dicoMaterials);
        DebugDicoResources(str, "Sprites", m_dicoSprites);
        DebugDicoResources(str, "AudioClips", m_dicoAudioClip);
        str.Append(" Texts:");
        str.Append(m_dicoCachedTexts.Count);
    }

    // PRIVATE & INTERNAL
    public const int AutoUnloadTime = 30;

    /// <summary>
    /// Every dictionary is keyed by a GetHashKey result, not by the names themselves.
    /// </summary>
    Dictionary<int, CAssetTexture> m_dicoTextures = new Dictionary<int, CAssetTexture>();
    Dictionary<int, CAssetMaterial> m_dicoMaterials = new Dictionary<int, CAssetMaterial>();
    Dictionary<int, CAssetSprite> m_dicoSprites = new Dictionary<int, CAssetSprite>();
    Dictionary<int, CAssetAudioClip> m_dicoAudioClip = new Dictionary<int, CAssetAudioClip>();
    Dictionary<int, string> m_dicoCachedTexts = new Dictionary<int, string>();

    /// <summary>
    /// A shared scratch buffer for every text build; its content is copied out with ToString before
    /// caching, so the next call can reuse it.
    /// </summary>
    StringFast m_dynamicString = new StringFast(128);

    public static Font GetFont(CMeshText.FontFamily fontFamily, string language = null)
    {
        if (language == null)
            language = SLoc.GetLanguage();

        // Title and Outline map to their own fonts, and every other family gets the normal font.
        return fontFamily == CMeshText.FontFamily.Title ? GResources.m_fontTitles_latin
                : (fontFamily == CMeshText.FontFamily.Outline ? GResources.m_fontOutline_latin
                : GResources.m_fontNormal_latin);
    }

    protected override void OnInit()
    {
        // Slots 0-20 load c0 to c20, and slots 21-41 load the same numbers with an h suffix,
        // because i % 21 gives the number and i >= 21 adds the suffix. Slot 42 holds the arrow
        // cursor.
        GResources.m_txCursors = new Texture2D[43];
        for (int i = 0; i < 42; i++)
        {
            GResources.m_txCursors[i] = Resources.Load<Texture2D>("Textures/UI/cursors/c" + (i % 21) + (i >= 21 ? "h" : string.Empty));
        }
        GResources.m_txCursors[42] = Resources.Load<Texture2D>("Textures/UI/cursors/cursorArrow");

        GResources.m_fontTitles_latin = Resources.Load<Font>("Fonts/ERASBD/ERASDEMI");
        GResources.m_fontNormal_latin = Resources.Load<Font>("Fonts/Roboto/Roboto-Medium");
        GResources.m_fontOutline_latin = Resources.Load<Font>("Fonts/Roboto/Roboto-Black");
    }
    protected override void OnUpdate()
    {
        // Every cached asset receives OnUpdate each frame.
        UpdateDicos(m_dicoTextures);
        UpdateDicos(m_dicoMaterials);
        UpdateDicos(m_dicoSprites);
        UpdateDicos(m_dicoAudioClip);
    }

    private void UpdateDicos<T>(Dictionary<int, T> dicoAssets) where T : CAsset
    {
        // Dictionary enumeration throws if the dictionary is modified, so OnUpdate must not add or
        // remove entries in the dictionary being walked.
        var enumJ = dicoAssets.GetEnumerator();
        while (enumJ.MoveNext())
        {
            enumJ.Current.Value.OnUpdate();
        }
    }

    private void DebugDicoResources<T>(StringFast str, string name, Dictionary<int, T> dicoAssets) where T : CAsset
    {
        int nbLoaded = 0;
        var enumJ = dicoAssets.GetEnumerator();
        while (enumJ.MoveNext())
        {
            nbLoaded += enumJ.Current.Value.IsAssetLoaded() ? 1 : 0;
        }
        str.Append(name); str.Append("=");
        str.Append(nbLoaded);
        str.Append("/");
        str.Append(dicoAssets.Count);
        str.Append(" ");
    }

    // HASH
    public int Hash(string value) { return value != null ? value.GetHashCode() : int.MinValue; }
    /// <summary>
    /// int.MinValue is the "absent" marker throughout: null strings and float.MinValue map to it,
    /// and GetHashKey skips it.
    /// </summary>
    public int Hash(float value) { return value != float.MinValue ? value.GetHashCode() : int.MinValue; }
    public int Hash(bool value) { return (value ? 138731f : 1.687981e+06f).GetHashCode(); }
    /// <summary>
    /// Combines the hashes as hash*23+next. For example, hashes 1 and 2 give 25, and 1, 2 and 3
    /// give 25*23+3=578. Any later argument equal to int.MinValue is skipped.
    /// </summary>
    public int GetHashKey(int hash1, int hash2 = int.MinValue, int hash3 = int.MinValue, int hash4 = int.MinValue, int hash5 = int.MinValue, int hash6 = int.MinValue)
    {
        int hash = hash1;
        if (hash2 != int.MinValue) hash = hash * 23 + hash2;
        if (hash3 != int.MinValue) hash = hash * 23 + hash3;
        if (hash4 != int.MinValue) hash = hash * 23 + hash4;
        if (hash5 != int.MinValue) hash = hash * 23 + hash5;
        if (hash6 != int.MinValue) hash = hash * 23 + hash6;
        return hash;
    }
}
