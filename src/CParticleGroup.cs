/*
 * Wraps a scene object found by name that holds particle systems and an optional line renderer,
 * registers it with SParticles and starts it inactive. The emit and draw calls activate the
 * object, place it and record the frame. OnUpdate, run every frame, turns emission off once a
 * frame has passed with no call, and it deactivates the object when no particle is left alive. The
 * ManualDisplay layer works differently: DrawCustomPart fills a particle buffer during the frame,
 * and OnUpdate pushes that buffer to the first system and empties it, so custom parts must be
 * drawn before OnUpdate in each frame.
 */
using System;
using System.Diagnostics;
using UnityEngine;

public class CParticleGroup
{
	public enum Layer { InObjects, InBackOfWater, InFrontOfWater, Front, ManualDisplay }

	public Transform m_transform;
	public ParticleSystem[] m_particlesSystems;
	public Layer m_displayLayer;
	public LineRenderer m_lineRenderer;
	/// <summary>
	/// The int.MinValue start means a new group never counts as recently used.
	/// </summary>
	public int m_lastFrameEmit = int.MinValue;

	ParticleSystem.Particle[] m_particles;
	Renderer m_particlesRenderer;
	/// <summary>
	/// Number of custom particles buffered this frame; OnUpdate resets it to 0.
	/// </summary>
	int m_particlesNb;

	internal CParticleGroup(string goName, Layer displayLayer = Layer.InObjects)
	{
		GameObject go = GameObject.Find(goName);

		if (go == null)
			UnityEngine.Debug.LogError("Particle gameobject '" + goName + "' not found\n");

		m_transform = go.transform;
		m_displayLayer = displayLayer;

		m_particlesSystems = m_transform.GetComponentsInChildren<ParticleSystem>();
		m_lineRenderer = m_transform.GetComponentInChildren<LineRenderer>();

		SParticles.m_particlesGroups.Add(this);
		// The object starts inactive; the emit and draw calls switch it on when needed.
		m_transform.gameObject.SetActive(false);


		// A manually displayed group is switched back on at once and stays on, because OnUpdate
		// never deactivates it. Its buffer is sized to the first system's maxParticles.
		if (m_displayLayer == Layer.ManualDisplay)
		{
			go.SetActive(true);

			m_particles = new ParticleSystem.Particle[m_particlesSystems[0].maxParticles];

			for (int i = 0; i < m_particles.Length; i++)
				m_particles[i].startLifetime = 1;

			m_particlesRenderer = m_particlesSystems[0].GetComponent<Renderer>();
		}
	}

	public int GetNbCustomParts()
	{
		return m_particlesSystems[0].particleCount;
	}

	public void EmitAtFrequency(Vector2 pos, double frequency, bool isLighted = true, float speed = 0, float variability = 0.4f, float angleMin = 0, float angleMax = 360,
															bool isLightedOnlyBySun = false)
	{
		// Counts how many whole multiples of 1/frequency the simulation time crossed during the
		// last step. Example: frequency 3 and time moving from 1.3 to 1.4 gives (int)4.2 -
		// (int)3.9 = 1, while 1.1 to 1.2 gives 3 - 3 = 0. This lets rates below one per step still
		// average out correctly.
		int nb = (int) (GVars.m_simuTimeD * frequency) - (int) ((GVars.m_simuTimeD-SMain.SimuDeltaTimeD) * frequency);
		EmitNb(pos, nb, isLighted, speed, variability, angleMin, angleMax, isLightedOnlyBySun);
	}

	public void EmitNb(Vector2 pos, int nb, bool isLighted = true, float speed = 0, float variability = 0.4f, float angleMin = 0, float angleMax = 360, bool isLightedOnlyBySun = false)
	{
		m_transform.gameObject.SetActive(true);
		m_transform.position = pos;
		m_lastFrameEmit = Time.frameCount;

		for (int i = 0; i < m_particlesSystems.Length; i++)
			for (int j = 0; j < nb; j++)
			{
				ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
				emitParams.position = pos;
				emitParams.startSize = m_particlesSystems[i].startSize;
				emitParams.rotation = UnityEngine.Random.Range(angleMin, angleMax);
				emitParams.startColor = Color.white;

				if (isLighted)
				{
					// Sun-only lighting maps m_sunLight into 0.2 + 0.8 × value, so a value of 0
					// gives 0.2. Otherwise the world light is sampled at pos, clamped to 2 through
					// size-3 on each axis so the sample stays away from the grid border.
					float light = isLightedOnlyBySun ? 0.2f + 0.8f*G.m_sunLight :
																				SSingleton<SWorld>.Inst.GetLight(new Vector2(Mathf.Clamp(pos.x, 2, SWorld.Gs.x-3),
																																																			Mathf.Clamp(pos.y, 2, SWorld.Gs.y-3)), true);
					emitParams.startColor = new Color(light, light, light, 1);
				}

				// Lifetime is scaled by a random factor in [variability, 1]; the default of 0.4
				// gives 40% to 100% of the system's lifetime.
				emitParams.startLifetime = m_particlesSystems[i].startLifetime * UnityEngine.Random.Range(variability, 1);
				// With fewer than 5 particles each angle is random; with 5 or more they are spread
				// evenly, for example 0, 90, 180, 270 and 360 for 5 particles over 0 to 360. The
				// guard also avoids dividing by nb-1 = 0 when nb is 1.
				float angle = (nb < 5 ? UnityEngine.Random.Range(angleMin, angleMax) : Mathf.Lerp(angleMin, angleMax, (float) j/(nb-1))) * Mathf.Deg2Rad;
				emitParams.velocity = SMisc.GetVector(angle, UnityEngine.Random.Range(speed*variability, speed));
				m_particlesSystems[i].Emit(emitParams, 1);
			}
	}

	/// <summary>
	/// Turns on continuous emission, rotated by angle degrees. OnUpdate turns it off again unless
	/// this is called at least every other frame.
	/// </summary>
	public void EmitAuto(Vector2 pos, float angle = 0)
	{
		m_transform.gameObject.SetActive(true);
		m_transform.position = pos;
		m_transform.eulerAngles = new Vector3(0, 0, angle);
		m_lastFrameEmit = Time.frameCount;
		for (int i = 0; i < m_particlesSystems.Length; ++i)
		{
			var emission = m_particlesSystems[i].emission;
			emission.enabled = true;
		}
	}

	/// <summary>
	/// Only sets the vertex count and keeps the object alive; no point positions are set here.
	/// </summary>
	public void DrawLine(int nbPoints)
	{
		m_transform.gameObject.SetActive(true);
		m_lineRenderer.SetVertexCount(nbPoints);
		m_lastFrameEmit = Time.frameCount;
	}

	public void DrawCustomPart(Vector2 p, float radius, Color color, float angle = 0, float lifetime = 1, bool isLighted = true)
	{
		// Extra particles are dropped once the buffer is full.
		if (m_particlesNb >= m_particles.Length)
			return;

		// Positions are stored relative to the player, because OnUpdate moves the system to the
		// player's position.
		m_particles[m_particlesNb].position = p - G.m_player.Pos;
		m_particles[m_particlesNb].startLifetime = 1;
		m_particles[m_particlesNb].lifetime = lifetime;
		m_particles[m_particlesNb].rotation = angle;
		m_particles[m_particlesNb].startSize = radius * 0.33f;
		float light = isLighted ? SSingleton<SWorld>.Inst.GetLight(p, true) : 1;
		m_particles[m_particlesNb].startColor = new Color(light*color.r, light*color.g, light*color.b, color.a);

		// Every call overwrites the sorting order, so the value from the last call of the frame is
		// the one used.
		m_particlesRenderer.sortingOrder = SDisplay.m_sortingOrder;

		m_particlesNb++;
	}
	/// <summary>
	/// The line renderer takes the current shared sorting order without advancing it. Each particle
	/// system takes the next order and post-increments the shared counter, so anything drawn
	/// afterwards sorts in front of it.
	/// </summary>
	internal void Draw()
	{
		if (m_lineRenderer != null)
			m_lineRenderer.sortingOrder = SDisplay.m_sortingOrder;

		for (int i = 0; i < m_particlesSystems.Length; i++)
			m_particlesSystems[i].GetComponent<Renderer>().sortingOrder = SDisplay.m_sortingOrder++;
	}

	internal void OnUpdate()
	{
		if (m_displayLayer == Layer.ManualDisplay)
		{
			m_particlesSystems[0].SetParticles(m_particles, m_particlesNb);
			m_particlesSystems[0].transform.position = (G.m_player != null) ? G.m_player.Pos : Vector2.zero;
			m_particlesNb = 0;
		}
		else if (m_transform.gameObject.activeInHierarchy && Time.frameCount > m_lastFrameEmit + 1)		//2 frames to be sure that all particles have finished.
		{
			// The group stays active with emission off while older particles are still alive, and
			// it deactivates only when the total count reaches 0.
			int nbParticles = 0;

			for (int i = 0; i < m_particlesSystems.Length; i++)
			{
				var emission = m_particlesSystems[i].emission;
				emission.enabled = false;
				nbParticles += m_particlesSystems[i].particleCount;
			}

			if (nbParticles == 0)
				m_transform.gameObject.SetActive(false);
		}
	}
}
