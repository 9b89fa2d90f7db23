/*
 * Pulls the live particles of this object's particle system toward a target point over targetTime
 * seconds. LerpTo snapshots each particle's position and starts a coroutine that moves it each
 * frame. The coroutine calls the callback once the system has no particles left.
 */
using System;
using UnityEngine;
using System.Collections;

public class ParticleLerp : MonoBehaviour {
    private ParticleSystem ps;
    private ParticleSystem.Particle[] m_Particles;
    private Vector3[] m_SourcePosition;

    private Vector3 target = new Vector3(0, 0, 0);
    private float targetTime = 1;
    private float currentTime;

    /// <summary>
    /// Source positions are captured once, index-aligned with the particle buffer, so each particle
    /// is blended from where it was when the call was made.
    /// </summary>
    public void LerpTo(Vector3 po, Action cb) {
        ps = GetComponent<ParticleSystem>();
        m_Particles = new ParticleSystem.Particle[ps.maxParticles];
        m_SourcePosition = new Vector3[ps.maxParticles];

        var statuls = ps.GetParticles(m_Particles);

        for (var i = 0; i < m_Particles.Length; i++) {
            m_SourcePosition[i] = m_Particles[i].position;
        }

        StartCoroutine(_lerp(po, cb));
    }

    IEnumerator _lerp(Vector3 pos, Action cb) {
        target = pos;
        currentTime = 0;

        bool done = false;
        while(!done) {
            var numParticlesAlive = ps.GetParticles(m_Particles);

            for (var i = 0; i < numParticlesAlive; i++) {
                // t = currentTime / targetTime, e.g. 0.25 s gives a quarter of the way.
                // Vector3.Lerp clamps t to 1, so after one second particles stay on the target.
                m_Particles[i].position = Vector3.Lerp(m_SourcePosition[i], target, (currentTime / targetTime));
            }

            ps.SetParticles(m_Particles, numParticlesAlive);

            currentTime += Time.deltaTime;

            // when → 0, cleared
            if(numParticlesAlive == 0) { done = true; }
            yield return null;
        }
        if (cb != null) { cb(); }
        yield return 0;
    }
}
