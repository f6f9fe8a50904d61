/*
 * Draws and measures text with a TextMesh, reading its MeshRenderer bounds back as the measured
 * size. Draw sets font, material, text, size, color, anchor and position, and sorts 500 above the
 * shared SDisplay counter. The GUI variants scale position and size by 0.01 first. WordWrapGuiText
 * and GetTextSizeModified fold the 0.01 factor into characterSize and compare bounds times 100
 * against GUI limits. Afterwards they move the object to -1000 and deactivate it. Character size
 * is always size / 16 * 2.5 / 16.
 */
using System;
using UnityEngine;
using MoonSharp.Interpreter;

public class CMeshText : CMesh<CMeshText>
{
    public enum FontFamily { Normal, Outline, Title, Shadow }

    public MeshRenderer m_meshRenderer;
    public TextMesh m_textMesh;
    /// <summary>
    /// This material is shared by all instances and set up by the first Init. It is the Outline
    /// font's own material, with its shader replaced by "GUI/Outline Text Shader".
    /// </summary>
    public static Material m_matTextOutlined;

    public CMeshText()
    { 
    }
    public override void Init(Transform parent, CLayer layer)
    {
        base.Init(parent, layer);
        m_textMesh = m_go.AddComponent<TextMesh>();
        m_textMesh.font = SResources.GetFont(FontFamily.Normal);
        m_textMesh.anchor = TextAnchor.MiddleCenter;
        m_textMesh.alignment = TextAlignment.Center;
        m_textMesh.lineSpacing = 1;
        m_meshRenderer = m_go.GetComponent<MeshRenderer>();
        // The Normal font's material is applied until Draw assigns the chosen font's material.
        m_meshRenderer.sharedMaterial = SResources.GetFont(FontFamily.Normal).material;
        if(m_matTextOutlined == null)
        {
            m_matTextOutlined = SResources.GetFont(FontFamily.Outline).material;
            m_matTextOutlined.shader = Shader.Find("GUI/Outline Text Shader");
        }

        m_meshRenderer.receiveShadows = false;
        m_meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        m_meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
        m_meshRenderer.sortingLayerName = layer.m_layerName;
    }

    /// <summary>
    /// Only the position and size are converted to world units. The returned Bounds are in world
    /// units.
    /// </summary>
    public Bounds GetSizeGui(string text, Vector2 guiPos, float size = 20, EAnchor anchor = EAnchor.Center, Color color = new Color(), FontStyle style = FontStyle.Normal, TextAlignment textAlign = TextAlignment.Center, bool richText = false)
    {
        return GetSize(text, guiPos * 0.01f, size * 0.01f, anchor, color, style, textAlign, richText);
    }
    public Bounds GetSize(string text, Vector2 pos, float size = 20, EAnchor anchor = EAnchor.Center, Color color = new Color(), FontStyle style = FontStyle.Normal, TextAlignment textAlign = TextAlignment.Center, bool richText = false)
    {
        // Null or empty text returns zero-sized Bounds without changing the mesh.
        if (text == null || text == String.Empty)
        {
            return new Bounds();
        }

        m_textMesh.text = text;
        // Size 20 gives 20 / 16 * 2.5 / 16 ≈ 0.195 world units per character.
        m_textMesh.characterSize = (size/16) * 2.5f / 16;
        m_textMesh.anchor = anchor;
        m_textMesh.fontStyle = style;
        m_textMesh.alignment = textAlign;
        m_textMesh.richText = richText;
        m_go.transform.position = pos;
        return m_meshRenderer.bounds;
    }
    public CMeshText DrawGui(string text, Vector2 guiPos, float size = 20, EAnchor anchor = EAnchor.Center, Color color = new Color(), FontFamily ff = FontFamily.Normal, TextAlignment textAlign = TextAlignment.Center, bool richText = false)
    {
        return Draw(text, guiPos * 0.01f, size * 0.01f, anchor, color, ff, textAlign, richText);
    }
    public CMeshText Draw(string text, Vector2 pos, float size = 1, EAnchor anchor = EAnchor.Center, Color color = new Color(), FontFamily ff = FontFamily.Normal, TextAlignment textAlign = TextAlignment.Center, bool richText = false)
    {
        // Empty text also clears the mesh text, so the object shows nothing, and the method
        // returns null.
        if (text == null || text == String.Empty)
        {
            m_textMesh.text = null;
            return null;
        }

        // The +500 offset puts text above any sprite whose counter value is up to 500 lower in the
        // same update.
        m_meshRenderer.sortingOrder = SDisplay.m_sortingOrder++ + 500;
        var font = SResources.GetFont(ff);
        m_textMesh.font = font;
        m_meshRenderer.material = font.material;
        m_textMesh.text = text;
        m_textMesh.characterSize = (size/16) * 2.5f / 16;
        m_textMesh.color = color;
        m_textMesh.anchor = anchor;
        m_textMesh.alignment = textAlign;
        m_textMesh.richText = richText;
        m_go.transform.position = pos;

        return this;
    }

    /// <summary>
    /// Wraps text to maxWidth GUI units. It scans from i to the next space, or the next character
    /// above 10000, or one character when wordWrapCut is set, and appends that chunk. If the result
    /// grows too wide, the chunk starts a new line without its leading spaces. For "ab cd" the
    /// chunks are "ab" and " cd", so an overflow yields "ab\ncd".
    /// </summary>
    public string WordWrapGuiText(float maxWidth, out float height, string text, float size = 20, EAnchor anchor = EAnchor.Center, FontStyle style = FontStyle.Normal, TextAlignment textAlign = TextAlignment.Center, bool wordWrapCut = false)
    {
        height = 0;
        m_textMesh.text = text;
        m_textMesh.characterSize = (size / 16) * 2.5f / 16 * 0.01f;
        m_textMesh.anchor = anchor;
        m_textMesh.fontStyle = style;
        m_textMesh.alignment = textAlign;

        string previousKeeps = String.Empty;
        // Empty text returns an empty string with height 0, before the mesh is hidden.
        if ((m_textMesh.text = text).Length == 0)
        {
            return previousKeeps;
        }
        // If the whole text fits on one line, it is kept unchanged.
        if (m_meshRenderer.bounds.size.x*100 <= maxWidth)
        {
            previousKeeps = text;
        }
        else
        {
            
            for (int i = 0; i < text.Length; )
            {
                int separatorID = i;
                while (++separatorID < text.Length)
                {
                    char c = text[separatorID];
                    if (c == ' ' || c > 10000 || wordWrapCut)
                    {
                        break;
                    }
                }
                // The chunk stops just before the separator, so the separator begins the next
                // chunk.
                string keep = text.Substring(i, (separatorID < 0 ? text.Length : separatorID) - i);
                m_textMesh.text = previousKeeps + keep;
                // The bounds cover every line, so this compares the widest line against maxWidth.
                if (m_meshRenderer.bounds.size.x * 100 <= maxWidth)
                {
                    previousKeeps = m_textMesh.text;
                }
                else {
                    if (wordWrapCut)
                    {
                        // With wordWrapCut, the first character that overflows ends the text with
                        // "..." instead of wrapping.
                        m_textMesh.text = previousKeeps + "...";
                        previousKeeps = m_textMesh.text;
                        break;
                    }
                    // A chunk longer than maxWidth on its own is still placed whole on its new
                    // line.
                    m_textMesh.text = previousKeeps + '\n' + keep.TrimStart();
                    previousKeeps = m_textMesh.text;
                }
                previousKeeps = m_textMesh.text;
                i += keep.Length;
            }
        }
        height = m_meshRenderer.bounds.size.y*100;
        // The mesh is moved away and hidden because it served only for measuring.
        m_go.transform.position = -int2.one*1000;
        m_go.SetActive(false);
        return previousKeeps;
    }

    /// <summary>
    /// Lowers size by 2 until the bounds fit guiSize or size is no longer above 5. Starting at 20,
    /// it tries 18, 16, … down to 4 at most, while an odd start stops at 5.
    /// </summary>
    public int GetTextSizeModified(Vector2 guiSize, string text, float size = 20, EAnchor anchor = EAnchor.Center, FontStyle style = FontStyle.Normal, TextAlignment textAlign = TextAlignment.Center)
    {
        m_textMesh.text = text;
        m_textMesh.characterSize = (size / 16) * 2.5f / 16 * 0.01f;
        m_textMesh.anchor = anchor;
        m_textMesh.fontStyle = style;
        m_textMesh.alignment = textAlign;
        while (size > 5 && (m_meshRenderer.bounds.size.x * 100 > guiSize.x || m_meshRenderer.bounds.size.y * 100 > guiSize.y))
        {
            size -= 2;
            m_textMesh.characterSize = (size / 16) * 2.5f / 16 * 0.01f;
        }
        m_go.transform.position = -int2.one * 1000;
        m_go.SetActive(false);
        return (int)size;
    }
}
