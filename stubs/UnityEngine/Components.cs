// Stand-in for Unity's built-in components: camera, renderers, meshes, text meshes, particles and audio.
// Nothing is drawn or heard; the state the game reads back (bounds, counts, playing) is kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public RenderTexture targetTexture { get; set; }
		public float aspect => (targetTexture != null ? targetTexture.width : Screen.width) * rect.width
			/ ((targetTexture != null ? targetTexture.height : Screen.height) * rect.height);
	}

	public class Renderer : Component
	{
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public Material material { get; set; }
		public Material sharedMaterial { get => material; set => material = value; }
		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
		public Rendering.LightProbeUsage lightProbeUsage { get; set; }
		public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }

		/// <summary>A text mesh measures its text; other renderers have no size.</summary>
		public Bounds bounds
		{
			get
			{
				TextMesh tm = GetComponent<TextMesh>();
				return new Bounds(transform.position, tm != null ? tm.Measure() : Vector3.zero);
			}
		}
	}

	public class MeshRenderer : Renderer { }
	public class ParticleSystemRenderer : Renderer { }
	public class TrailRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class LineRenderer : Renderer
	{
		public int positionCount { get; set; }
		public void SetVertexCount(int count) => positionCount = count;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; }
		public Vector3[] normals { get; set; }
		public Vector2[] uv { get; set; }
		public int[] triangles { get; set; }
		public Color[] colors { get; set; }
		public Color32[] colors32 { get; set; }
		public void Clear() { vertices = normals = null; uv = null; triangles = null; colors = null; colors32 = null; }
		public void MarkDynamic() { }
		public void RecalculateBounds() { }
	}

	public class TextMesh : Component
	{
		public string text { get; set; }
		public Font font { get; set; }
		/// <summary>Loosely typed: the game assigns its own anchor enum too; kept as a TextAnchor by number.</summary>
		public System.Enum anchor { get => (TextAnchor)m_anchor; set => m_anchor = System.Convert.ToInt32(value); }
		int m_anchor = (int)TextAnchor.UpperLeft;
		public TextAlignment alignment { get; set; }
		public FontStyle fontStyle { get; set; }
		public float characterSize { get; set; } = 1;
		public float lineSpacing { get; set; } = 1;
		public bool richText { get; set; } = true;
		public Color color { get; set; } = Color.white;

		/// <summary>
		/// Size of the text: a line is 102.4 x characterSize high (so the game's characterSize for a
		/// 20-unit text gives lines 20 units high) and a character is about half as wide as high.
		/// </summary>
		internal Vector3 Measure()
		{
			if (string.IsNullOrEmpty(text)) return Vector3.zero;
			string s = richText ? System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "") : text;
			string[] lines = s.Split('\n');
			int longest = 0;
			foreach (string l in lines) longest = Mathf.Max(longest, l.Length);
			float h = 102.4f * characterSize;
			return new Vector3(longest * h * 0.55f, h * (1 + (lines.Length - 1) * lineSpacing), 0);
		}
	}

	public class ParticleSystem : Component
	{
		public int maxParticles { get; set; } = 1000;
		public float startSize { get; set; } = 1;
		public float startLifetime { get; set; } = 1;
		bool m_emitting = true;
		/// <summary>Death times (Time.time) of the living particles.</summary>
		List<float> m_deaths = new List<float>();

		public int particleCount { get { m_deaths.RemoveAll(d => d <= Time.time); return m_deaths.Count; } }
		public EmissionModule emission => new EmissionModule(this);

		public void Emit(EmitParams p, int count)
		{
			for (int i = 0; i < count && particleCount < maxParticles; i++) m_deaths.Add(Time.time + p.startLifetime);
		}
		public void SetParticles(Particle[] particles, int size)
		{
			m_deaths.Clear();
			for (int i = 0; i < size && i < maxParticles; i++) m_deaths.Add(Time.time + particles[i].lifetime);
		}
		internal override Component Clone()
		{
			var c = (ParticleSystem)base.Clone();
			c.m_deaths = new List<float>();
			return c;
		}

		/// <summary>A view on its system: writing a copy writes through.</summary>
		public struct EmissionModule
		{
			readonly ParticleSystem m_system;
			internal EmissionModule(ParticleSystem ps) { m_system = ps; }
			public bool enabled { get => m_system.m_emitting; set => m_system.m_emitting = value; }
		}

		public struct EmitParams
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float startSize { get; set; }
			public float rotation { get; set; }
			public Color32 startColor { get; set; }
			public float startLifetime { get; set; }
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public float startLifetime { get; set; }
			public float lifetime { get; set; }
			public float rotation { get; set; }
			public float startSize { get; set; }
			public Color32 startColor { get; set; }
		}
	}

	public class AudioSource : Behaviour
	{
		static readonly List<AudioSource> s_playing = new List<AudioSource>();
		bool m_playing;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1;
		/// <summary>Seconds played in the clip.</summary>
		public float time { get; set; }
		public bool bypassEffects { get; set; }
		public bool bypassListenerEffects { get; set; }
		public bool bypassReverbZones { get; set; }
		public bool isPlaying => m_playing && this != null;

		public void Play()
		{
			if (clip == null) return;
			time = 0;
			m_playing = true;
			if (!s_playing.Contains(this)) s_playing.Add(this);
		}
		public void Stop() { m_playing = false; s_playing.Remove(this); }

		/// <summary>Once a frame: clips play on in real time and stop at their end unless looped.</summary>
		internal static void Advance(float dt)
		{
			foreach (AudioSource s in s_playing.ToArray())
			{
				if (s == null || s.clip == null) { s_playing.Remove(s); continue; }
				s.time += dt;
				if (s.time >= s.clip.length)
				{
					if (s.loop) s.time %= s.clip.length;
					else s.Stop();
				}
			}
		}
	}

	public static class AudioListener
	{
		public static float volume { get; set; } = 1;
	}
}
