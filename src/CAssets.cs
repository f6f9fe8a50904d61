/*
 * Wraps Unity resources that load lazily from the Textures, Materials and Sounds resource folders,
 * or come as sprites from a spritesheet or a rectangle cut from a texture. Each typed getter loads
 * the asset on first access while the cached reference is null, and stamps m_lastUseTime. OnUpdate
 * drops the reference once it has sat unused for more than 30 seconds, so the next access loads it
 * again. A material can wrap a texture asset: it copies the loaded material and assigns that
 * texture to the copy.
 */
using System;
using UnityEngine;

/// Assets are Unity resources to be loaded, use to load and access textures, models, prefabs, etc...
public abstract class CAsset
{
	protected string m_filename;
	/// <summary>
	/// Stamped by the getters on each access; OnUpdate compares against it to decide when to drop
	/// the cached asset.
	/// </summary>
	protected float m_lastUseTime;

	public string Filename
	{
		get { return m_filename; }
	}

	public abstract bool IsAssetLoaded();

	internal abstract void OnUpdate();

	public CAsset(string filename)
	{
		m_filename = filename;
	}
}

/// Assets are Unity resources to be loaded, use to load and access textures, models, prefabs, etc...
/// Assets will be automatically unloaded 30s after their last use
public class CAsset<T> : CAsset where T : UnityEngine.Object
{
	protected T m_asset;

	public CAsset(string filename) : base(filename)
	{
	}

	public override bool IsAssetLoaded()
	{
		// Only reports whether a reference is cached, so a freed asset reads false until its
		// getter is used again.
		return m_asset != null;
	}

	internal override void OnUpdate()
	{
		// after 30 seconds of non-use, the asset is freed
		if (SMain.TimeFrame > (m_lastUseTime + SResources.AutoUnloadTime))
		{
			// Clearing the reference makes the next getter call load the asset from Resources
			// again.
			m_asset = null;
		}
	}
}

public class CAssetTexture : CAsset<Texture>
{
	public Texture Texture
	{
		get
		{
			if (m_asset == null)
			{
				m_asset = (Resources.Load("Textures/" + m_filename) as Texture);
			}

			m_lastUseTime = Time.realtimeSinceStartup;
			return m_asset;
		}
	}

	internal CAssetTexture(string filename) : base(filename)
	{
	}
}

public class CAssetMaterial : CAsset<Material>
{
	// for custom shader
	private CAssetTexture m_texture;

	public Material Material
	{
		get
		{
			if (m_asset == null)
			{
				m_asset = (Resources.Load("Materials/" + m_filename) as Material);

				// if custom shader, assign texture
				if (m_texture != null && m_asset != null)
				{
					// The copy keeps the texture assignment off the material loaded from
					// Resources.
					m_asset = new Material(m_asset)
					{
						mainTexture = m_texture.Texture
					};
				}
			}

			m_lastUseTime = Time.realtimeSinceStartup;
			return m_asset;
		}
	}

	internal CAssetMaterial(string materialFilename, string textureName) : base(materialFilename)
	{
		if (textureName != null)
		{
			// The texture wrapper is resolved once here, and its own getter loads it when the
			// material is first built.
			m_texture = SResources.GetTexture(textureName);
		}
	}
}

public class CAssetSprite : CAsset<Sprite>
{
	private string m_spriteName;
	public Rect m_spriteRect;

	public string SpriteName
	{
		get { return m_spriteName; }
	}

	public Sprite Sprite
	{
		get
		{
			// Stamped before loading, so the idle timer runs even when loading fails.
			m_lastUseTime = Time.realtimeSinceStartup;

			if (m_asset == null)
			{
				if (m_spriteName != null)
				{
					// Named sprites go to the spritesheet loader, which receives this object and
					// can store the result through the internal setter.
					SSingleton<SResources>.Inst.LoadSpritesheet(this);
				}
				else if (m_spriteRect != default(Rect))
				{
					Texture2D tex = SResources.GetTexture(m_filename).Texture as Texture2D;

					if (tex == null)
					{
						Debug.LogError("Error loading texture " + m_filename);
						return null;
					}
					
					// Flips Y because the rectangle is measured from the texture's top while
					// Sprite.Create measures from the bottom: with a texture height of 256 and a
					// rect spanning y 0 to 32, the sprite starts at y=224.
					Rect rect = new Rect(m_spriteRect.x, tex.height - m_spriteRect.yMax, m_spriteRect.width, m_spriteRect.height);
					if (m_spriteRect.x + m_spriteRect.width > tex.width)
					{
						Debug.LogError("Error creating sprite from texture " + m_filename + " r=" + rect);
					}

					// Pivot at the centre, 100 pixels per unit, full-rect mesh.
					m_asset = Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), 100.0f, 0, SpriteMeshType.FullRect);
				}
				else
				{
					m_asset = Resources.Load<Sprite>("Textures/" + m_filename);
				}

				if (m_asset == null)
				{
					Debug.LogError("Sprite not found in " + GetHashCode() + " : '" + m_filename + ":" + m_spriteName + "' \n");
				}
			}

			return m_asset;
		}

		internal set
		{
			m_lastUseTime = Time.realtimeSinceStartup;
			m_asset = value;
		}
	}

	internal CAssetSprite(string textureName, string spriteName = null, Rect spriteRect = default(Rect)) : base(textureName)
	{
		m_spriteName = spriteName;
		m_spriteRect = spriteRect;
	}
}

public class CAssetAudioClip : CAsset<AudioClip>
{
	public AudioClip AudioClip
	{
		get
		{
			m_lastUseTime = Time.realtimeSinceStartup;

			if (m_asset == null)
			{
				// A null filename returns no clip and logs nothing.
				if (m_filename == null)
				{
					return null;
				}

				m_asset = (Resources.Load("Sounds/" + m_filename) as AudioClip);
				if (m_asset == null)
				{
					Debug.LogError("Cannot load resource '" + m_filename + "'\n");
				}
			}

			return m_asset;
		}
	}

	internal CAssetAudioClip(string name) : base(name)
	{
	}
}
