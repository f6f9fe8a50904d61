/*
 * Draws sprites by setting the sprite, color, position, scale and rotation of one SpriteRenderer
 * per mesh object. GUI-space draws scale their rect by 0.01 into world units and go through the
 * size-based Draw, while tile draws pick an animation frame and go through the scale-based Draw.
 * Every draw takes the next value of the shared SDisplay.m_sortingOrder counter, so later draws
 * sort above earlier ones in the same update. Lit draws multiply the requested color by twice the
 * world light color at the position. Sprites with a border are drawn as nine pieces that SDisplay
 * cuts and caches.
 */
using MoonSharp.Interpreter;
using UnityEngine;

public class CMeshSprite : CMesh<CMeshSprite>
{
    public SpriteRenderer m_spriteRenderer;

    /// <summary>
    /// A zero border draws the sprite once at angle 0. Otherwise the cached nine sub-sprites are
    /// drawn into the matching nine sub-rects, index i going column by column (i % 3) within rows
    /// of three (i / 3), each through its own Get call.
    /// </summary>
    public static void DrawGuiSpliced(SScreen screen, bool isScrolled, Rect rect, Sprite sprite, Color color)
    {
        if (sprite.border == Vector4.zero)
        {
            CMeshSprite.Get(screen, isScrolled).DrawGui(rect, sprite, color, 0);
        }
        else //Spriteborder special case
        {
            Sprite[] splicedSprites = SDisplay.Inst.GetSplicedSprite(sprite, sprite.border);
            for (int i=0 ; i < 9 ; ++i)
            {
                CMeshSprite.Get(screen, isScrolled).DrawGui(SDisplay.Inst.GetSplicedRect(rect, sprite.border, i), splicedSprites[i], color);
            }
        }
    }

    public override void Init(Transform parent, CLayer layer)
    {
        base.Init(parent, layer);
        // The SpriteRenderer is added to the object that base.Init provides, and it draws on the
        // layer's sorting layer.
        m_spriteRenderer = m_go.AddComponent<SpriteRenderer>();
        m_spriteRenderer.sortingLayerName = layer.m_layerName;
    }
    public CMeshSprite DrawGui(Rect guiRect, Sprite sprite, Color color, float angle = 0, bool inverseX = false)
    {
        // GUI units are hundredths of world units. A rect (100, 200, 50, 50) becomes (1, 2, 0.5,
        // 0.5), so the unlit Draw receives center (1.25, 2.25) and size (0.5, 0.5).
        Rect rect = new Rect(guiRect.x * 0.01f, guiRect.y * 0.01f, guiRect.width * 0.01f, guiRect.height * 0.01f);
        return this.Draw(rect.center, rect.size, sprite, color, angle, false, inverseX);
    }
    public void DrawTile(CTile tile, float frame, Vector3 posCenter, bool inverseX = false, float angleRad = 0, float scale = 1f, float alpha = 1f, bool isLighted = true)
    {
        if (tile == null)
        {
            return;
        }
        // The float frame is truncated, then wrapped by the image count: frame 7.6 with 4 images
        // gives 7 % 4 = 3.
        int idFrame = (int)frame % tile.m_nbImages;
        // The angle is converted from radians to degrees, and only alpha is applied, on white.
        Draw(posCenter, scale, tile.m_sprites[idFrame].Sprite, new Color(1f, 1f, 1f, alpha), angleRad*Mathf.Rad2Deg, isLighted, inverseX);
    }
    public void DrawTile(CTile tile, float frame, Vector3 posCenter, bool inverseX, float angleRad, float scale, Color color, bool isLighted = true)
    {
        if (tile == null)
        {
            return;
        }
        int idFrame = (int)frame % tile.m_nbImages;
        Draw(posCenter, scale, tile.m_sprites[idFrame].Sprite, color, angleRad*Mathf.Rad2Deg, isLighted, inverseX);
    }

    /// <summary>
    /// A null sprite returns null and leaves the renderer untouched. Otherwise the shared counter
    /// is read and then incremented, and SDisplay resets it to 0 on each update.
    /// </summary>
    public CMeshSprite Draw(Vector2 posCenter, float scale, Sprite sprite, Color color, float angleDeg = 0, bool isLighted = true, bool inverseX = false)
    {
        if (sprite == null)
            return null;
        m_spriteRenderer.sortingOrder = SDisplay.m_sortingOrder++;
        m_spriteRenderer.sprite = sprite;
        // The light is doubled, so a light value of 0.5 leaves the color unchanged. Alpha always
        // comes from color alone.
        Color lightColor = isLighted ? SWorld.Inst.GetLightColor(posCenter) * 2 : Color.white;
        m_spriteRenderer.color = new Color(lightColor.r * color.r, lightColor.g * color.g, lightColor.b * color.b, color.a);
        m_go.transform.position = posCenter;
        // The world scale is scale * 100 / G.m_textureResolution: scale 1 at resolution 32 gives
        // 3.125. A negative x mirrors the sprite when inverseX is set.
        m_go.transform.localScale = new Vector3(scale * (inverseX ? -1 : 1) * 100 / G.m_textureResolution, scale * 100 / G.m_textureResolution, 1);
        // A zero angle skips building a rotation and uses identity.
        m_go.transform.localRotation = (0 == angleDeg) ? Quaternion.identity : Quaternion.Euler(0, 0, angleDeg);
        return this;
    }
    public CMeshSprite Draw(Vector2 posCenter, Vector2 size, Sprite sprite, Color color, float angleDeg = 0, bool isLighted = true, bool inverseX = false)
    {
        if (sprite == null)
            return null;
        m_spriteRenderer.sortingOrder = SDisplay.m_sortingOrder++;
        m_spriteRenderer.sprite = sprite;
        Color lightColor = isLighted ? SWorld.Inst.GetLightColor(posCenter) * 2 : Color.white;
        m_spriteRenderer.color = new Color(lightColor.r * color.r, lightColor.g * color.g, lightColor.b * color.b, color.a);
        m_go.transform.position = posCenter;
        // The scale is chosen so the sprite's pixel size times 0.01 fills size: a sprite 64 px
        // wide drawn at size.x 1.28 gets x scale 1.28 / 0.64 = 2.
        m_go.transform.localScale = new Vector3(size.x * (inverseX ? -1 : 1) / (sprite.rect.width * 0.01f), size.y / (sprite.rect.height * 0.01f));
        m_go.transform.localRotation = (0 == angleDeg) ? Quaternion.identity : Quaternion.Euler(0, 0, angleDeg);
        return this;
    }

    public void Tint(Color colorMult)
    {
        Color previous = m_spriteRenderer.color;
        // The alpha of the current color is used as the blend weight and multiplier.
        float origAlpha = previous.a;
        // The color is blended toward colorMult's RGB with weight colorMult.a * alpha. Current
        // (0,0,1,1) tinted by (1,0,0,0.5) becomes (0.5,0,0.5,1).
        m_spriteRenderer.color = Color.Lerp(previous
                                            , new Color(colorMult.r * origAlpha
                                                       , colorMult.g * origAlpha
                                                       , colorMult.b * origAlpha, 1f)
                                            , colorMult.a * origAlpha);
    }
}
