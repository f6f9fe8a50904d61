// Stand-in for Unity's assets (textures, sprites, materials, shaders, fonts, clips, text) and Resources.
// Text assets are read from <program folder>/Assets/Resources; every other asset is a blank placeholder
// made on demand and kept, so that loading the same path twice gives the same object.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static Shader Find(string name) => new Shader { name = name };
	}

	public class Material : Object
	{
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { name = source.name; shader = source.shader; mainTexture = source.mainTexture; }
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		Color32[] m_pixels;

		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height) { }

		Color32[] Pixels => m_pixels ??= new Color32[width * height];
		public Color GetPixel(int x, int y) => m_pixels == null || (uint)x >= width || (uint)y >= height ? new Color() : (Color)m_pixels[y * width + x];
		public void SetPixel(int x, int y, Color c) { if ((uint)x < width && (uint)y < height) Pixels[y * width + x] = c; }
		public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(colors, j * blockWidth, Pixels, (y + j) * width + x, blockWidth);
		}
		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		bool m_created;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
		public bool isPowerOfTwo { get; set; }
		public bool Create() => m_created = true;
		public bool IsCreated() => m_created;
		public void Release() => m_created = false;
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect => rect;
		/// <summary>In pixels from the rect's bottom left, as Unity gives it.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }
		public Vector4 border { get; private set; }
		public Bounds bounds => new Bounds((rect.size / 2 - pivot) / pixelsPerUnit, rect.size / pixelsPerUnit);

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100, 0, SpriteMeshType.Tight);
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType)
			=> new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture?.name };
	}

	public class Font : Object
	{
		public Material material { get; set; } = new Material((Shader)null);
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public class AudioClip : Object
	{
		/// <summary>Seconds; the stand-in's clips are silent.</summary>
		public float length { get; internal set; } = 1;
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, List<Sprite>> s_sheets = new Dictionary<string, List<Sprite>>();
		/// <summary>Placeholder size of a loaded texture.</summary>
		const int TexSize = 1024, SubSize = 64;

		internal static string Folder => Path.Combine(Application.dataPath, "Resources");

		public static Object Load(string path) => Load(path, null);
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		/// <summary>
		/// Sprites: every sub-sprite of a sheet, a handful of placeholders named sheet_0.. plus the names
		/// asked by SheetSprite. Text assets: the files in that folder. Others: the one asset at path.
		/// </summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			if (systemTypeInstance == typeof(Sprite)) return Sheet(path).ToArray();
			string dir = Path.Combine(Folder, path);
			if (systemTypeInstance == typeof(TextAsset))
				return Directory.Exists(dir) ? Array.ConvertAll(Directory.GetFiles(dir), f => (Object)new TextAsset { name = Path.GetFileNameWithoutExtension(f), text = File.ReadAllText(f) }) : new Object[0];
			Object one = Load(path, systemTypeInstance);
			return one == null ? new Object[0] : new[] { one };
		}
		public static T[] LoadAll<T>(string path) where T : Object => Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o);

		static List<Sprite> Sheet(string path)
		{
			if (s_sheets.TryGetValue(path, out List<Sprite> list)) return list;
			list = s_sheets[path] = new List<Sprite>();
			// A sheet's sub-sprite names (Unity keeps them with the texture) are listed in <path>.sprites.
			string names = Path.Combine(Folder, path + ".sprites");
			if (File.Exists(names)) foreach (string name in File.ReadAllLines(names)) AddSubSprite(path, name.Trim());
			else for (int i = 0; i < 8; i++) AddSubSprite(path, Path.GetFileName(path) + "_" + i);
			return list;
		}

		static Sprite AddSubSprite(string path, string name)
		{
			List<Sprite> list = Sheet(path);
			int i = list.Count, perRow = TexSize / SubSize;
			Sprite s = Sprite.Create(Load<Texture2D>(path), new Rect(i % perRow * SubSize, TexSize - (i / perRow % perRow + 1) * SubSize, SubSize, SubSize), new Vector2(0.5f, 0.5f));
			s.name = name;
			list.Add(s);
			return s;
		}

		/// <summary>The sub-sprite "name" of the sheet at path, added to the sheet if missing (for the scene loader).</summary>
		internal static Sprite SheetSprite(string path, string name) => Sheet(path).Find(s => s.name == name) ?? AddSubSprite(path, name);

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance?.Name;
			if (s_loaded.TryGetValue(key, out Object found)) return found;
			Object o = Make(path, systemTypeInstance);
			if (o != null && o.name == "") o.name = Path.GetFileName(path);
			return s_loaded[key] = o;
		}

		static Object Make(string path, Type type)
		{
			string file = Path.Combine(Folder, path);
			string text = File.Exists(file) ? File.ReadAllText(file) : File.Exists(file + ".txt") ? File.ReadAllText(file + ".txt") : null;
			if (text != null && (type == null || type == typeof(TextAsset))) return new TextAsset { text = text };
			if (type == null)
			{
				string folder = path.Split('/')[0];
				type = folder == "Textures" ? typeof(Texture2D) : folder == "Materials" ? typeof(Material) : folder == "Sounds" || folder == "Musics" ? typeof(AudioClip)
					: folder == "Fonts" ? typeof(Font) : folder == "Prefabs" ? typeof(GameObject) : null;
			}
			if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(TexSize, TexSize);
			if (type == typeof(Sprite)) return Sprite.Create(Load<Texture2D>(path), new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f));
			if (type == typeof(Material)) return new Material(Shader.Find("Sprites/Default"));
			if (type == typeof(Font)) return new Font();
			if (type == typeof(AudioClip)) return new AudioClip { length = path.StartsWith("Musics/") ? 120 : 1 };
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab = Prefab(path);
				return type == typeof(GameObject) || prefab == null ? prefab : prefab.GetComponent(type);
			}
			return null;
		}

		/// <summary>A prefab: a game object kept out of the scene until instantiated.</summary>
		static GameObject Prefab(string path)
		{
			string name = Path.GetFileName(path);
			Type component = name == "_CameraScroll" ? typeof(Camera) : name == "_ParticlesTrail" ? typeof(TrailRenderer) : null;
			if (component == null) return null;
			var go = new GameObject(name);
			Engine.s_roots.Remove(go);
			go.AddComponent(component);
			return go;
		}
	}
}
