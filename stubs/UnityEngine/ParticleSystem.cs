// Stand-in for the Unity engine (UnityEngine): a particle system. Nothing is simulated: it plays (for its duration
// unless it loops) and stops, its modules hold their values and it keeps the particles that the scripts set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[RequireComponent( typeof( ParticleSystemRenderer ) )]
	public sealed class ParticleSystem : Component
	{
		private readonly List<Particle> _particles = new List<Particle>();
		private bool _playing;
		private float _playedAt;
		private float _stoppedAt = float.NegativeInfinity;
		private int _maxParticles = 1000;
		private MinMaxCurve _startSize = 1f;
		private MinMaxCurve _startLifetime = 5f;
		private bool _loop = true;
		private float _duration = 5f;
		private bool _prewarm;
		private bool _emissionEnabled = true;
		private float _radius = 1f;

		public bool isPlaying { get { return _playing && ( _loop || Time.time < _playedAt + _duration ); } }
		public MainModule main { get { return new MainModule { _ps = this }; } }
		public EmissionModule emission { get { return new EmissionModule { _ps = this }; } }
		public ShapeModule shape { get { return new ShapeModule { _ps = this }; } }

		/// <summary>
		/// Liveness is reckoned from times alone and ignores the particles that were set, unlike
		/// Unity, which checks its live particles. For example, played at 0 with duration 5, no
		/// loop and start lifetime 5, it counts as alive until time 10.
		/// </summary>
		public bool IsAlive() { return isPlaying || Time.time < ( _playing ? _playedAt + _duration : _stoppedAt ) + _startLifetime.constantMax; }

		public void Play()
		{
			_playedAt = Time.time;
			_playing = true;
		}

		public void Stop()
		{
			if( _playing )
				_stoppedAt = Time.time;
			_playing = false;
		}

		public void Clear() { _particles.Clear(); }

		public int GetParticles( Particle[] particles )
		{
			int n = Math.Min( particles.Length, _particles.Count );
			_particles.CopyTo( 0, particles, 0, n );
			return n;
		}

		public void SetParticles( Particle[] particles, int size )
		{
			_particles.Clear();
			for( int i = 0; i < size && i < particles.Length && i < _maxParticles; ++i )
				_particles.Add( particles[i] );
		}

		public struct Particle
		{
			public Vector3 position { get; set; }
			public float startSize { get; set; }
			public Color32 startColor { get; set; }
		}

		public struct MinMaxCurve
		{
			public float constantMin;
			public float constantMax;

			public MinMaxCurve( float constant ) { constantMin = constantMax = constant; }

			public static implicit operator MinMaxCurve( float constant ) { return new MinMaxCurve( constant ); }
		}

		public struct MainModule
		{
			internal ParticleSystem _ps;

			public int maxParticles { get { return _ps._maxParticles; } set { _ps._maxParticles = value; } }
			public MinMaxCurve startSize { get { return _ps._startSize; } set { _ps._startSize = value; } }
			public float startSizeMultiplier { get { return _ps._startSize.constantMax; } set { _ps._startSize.constantMin *= _ps._startSize.constantMax != 0f ? value / _ps._startSize.constantMax : 0f; _ps._startSize.constantMax = value; } }
			public MinMaxCurve startLifetime { get { return _ps._startLifetime; } set { _ps._startLifetime = value; } }
			public bool loop { get { return _ps._loop; } set { _ps._loop = value; } }
			public float duration { get { return _ps._duration; } set { _ps._duration = value; } }
			public bool prewarm { get { return _ps._prewarm; } set { _ps._prewarm = value; } }
		}

		public struct EmissionModule
		{
			internal ParticleSystem _ps;

			public bool enabled { get { return _ps._emissionEnabled; } set { _ps._emissionEnabled = value; } }
		}

		public struct ShapeModule
		{
			internal ParticleSystem _ps;

			public float radius { get { return _ps._radius; } set { _ps._radius = value; } }
		}
	}
}
