/*
 * Pins the particles of a particle system onto child objects whose names contain "GemLocator", so
 * that emitted gems sit on those points. PopulateTree only raises a request flag. The next
 * LateUpdate emits MaxParticles, then rewrites every live particle's position from the locator
 * list and writes the particles back.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleTreeMeshUpdater : MonoBehaviour
{
	public ParticleSystem	ps;

	private List<GameObject> gemLocators = new List<GameObject>();
	private ParticleSystem.Particle[] m_Particles;
	private int NumLocators;
	private int NumParticles;
	public int MaxParticles = 18;
	public bool requestPopulateTree;

	/// <summary>
	/// A scene object named "fx_p_emeralds_full" replaces any system assigned in the inspector;
	/// GetComponentsInChildren also returns this object's own transform.
	/// </summary>
	void Start()
	{
		GameObject ps_obj = GameObject.Find("fx_p_emeralds_full");
		if(ps_obj!=null){
			ps = ps_obj.GetComponent<ParticleSystem>();
		}
		gemLocators.Clear();

		// Find all the child transforms
		Transform[] ta = gameObject.GetComponentsInChildren<Transform>();
		foreach(Transform t in ta)
		{
			if(t.name.Contains("GemLocator"))
				gemLocators.Add(t.gameObject);
		}

		NumLocators = gemLocators.Count;
	}

    public void ClearParticles()
    {
        ps.Clear(true);
    }

	/// <summary>
	/// The subscribed count of 35 replaces the default of 18 and is not reset by this class.
	/// </summary>
	public void PopulateTree(bool subscribed)
	{
		if(subscribed)
			MaxParticles = 35;

		requestPopulateTree = true;
	}

	/// <summary>
	/// Turns emission on and sizes the system's particle cap to the number of locators.
	/// </summary>
	void InitializeIfNeeded()
	{
		if (m_Particles == null || m_Particles.Length < ps.maxParticles)
		{
			ParticleSystem.EmissionModule emit = ps.emission;
			emit.enabled = true;
			ps.maxParticles = gemLocators.Count;
		}
	}

	void LateUpdate ()
	{
		if (ps == null)
			return;

		InitializeIfNeeded();

		// Emitting before the read below lets the new particles be placed in this same frame.
		if(requestPopulateTree){
			requestPopulateTree = false;
			ps.Emit(MaxParticles);
		}

		// The buffer is reallocated every frame to the current cap.
		m_Particles = new ParticleSystem.Particle[ps.maxParticles];
		int numParticlesAlive = ps.GetParticles(m_Particles);


		// Change only the particles that are alive
		for (int i = 0; i < numParticlesAlive; i++)
		{
			int s = i;
			if (i >= gemLocators.Count) { i -= gemLocators.Count; }

			m_Particles[i].position = gemLocators[s].transform.position;
		}

		// Apply the particle changes to the particle system
		ps.SetParticles(m_Particles, numParticlesAlive);
	}
}
