// Stand-in for Unity's particle system: keeps its particles and ages them by the game time; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		/// <summary>
		/// Every particle lives this fixed five seconds and never moves, unlike Unity, which takes
		/// each particle's lifetime from the main module's start lifetime and moves particles by
		/// their velocity.
		/// </summary>
		private const float Lifetime = 5f;

		public struct Particle
		{
			public Vector3 position;
			public Vector3 rotation3D;
			public float remainingLifetime;
		}

		public struct Burst
		{
			public short maxCount;
		}

		public struct MainModule
		{
			private readonly ParticleSystem _ps;
			internal MainModule(ParticleSystem ps) { _ps = ps; }
			public int maxParticles { get { return _ps.maxParticles; } set { _ps.maxParticles = value; } }
		}

		public struct EmissionModule
		{
			private readonly ParticleSystem _ps;
			internal EmissionModule(ParticleSystem ps) { _ps = ps; }
			public bool enabled { get { return _ps._emissionEnabled; } set { _ps._emissionEnabled = value; } }

			public int GetBursts(Burst[] bursts)
			{
				int n = Mathf.Min(bursts.Length, _ps.bursts.Length);
				System.Array.Copy(_ps.bursts, bursts, n);
				return n;
			}
		}

		public int maxParticles = 1000;
		public Burst[] bursts = new Burst[0];
		private bool _emissionEnabled = true;
		private bool _playing;
		private float _playedAt, _agedAt;
		private readonly List<Particle> _particles = new List<Particle>();

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }

		/// <summary>From Play until Stop, or until its time has run out and its particles are gone.</summary>
		public bool isPlaying
		{
			get { Age(); return _playing && (Time.time - _playedAt < Lifetime || _particles.Count > 0); }
		}

		public void Play()
		{
			Age();
			_playing = true;
			_playedAt = Time.time;
			if (_emissionEnabled)
			{
				foreach (Burst b in bursts) Emit(b.maxCount);
			}
		}

		public void Stop()
		{
			_playing = false;
		}

		public void Clear(bool withChildren = true)
		{
			// withChildren is ignored in this stub, while in Unity true also clears the child
			// particle systems.
			_particles.Clear();
		}

		public void Emit(int count)
		{
			Age();
			for (int i = 0; i < count && _particles.Count < maxParticles; i++)
			{
				_particles.Add(new Particle { position = transform.position, remainingLifetime = Lifetime });
			}
		}

		public int GetParticles(Particle[] particles)
		{
			Age();
			int n = Mathf.Min(particles.Length, _particles.Count);
			_particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			_particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++) _particles.Add(particles[i]);
		}

		private void Age()
		{
			float dt = Time.time - _agedAt;
			_agedAt = Time.time;
			for (int i = _particles.Count - 1; i >= 0; i--)
			{
				Particle p = _particles[i];
				p.remainingLifetime -= dt;
				if (p.remainingLifetime <= 0f) _particles.RemoveAt(i);
				else _particles[i] = p;
			}
		}
	}
}
