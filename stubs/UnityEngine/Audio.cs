// Stand-in for the Unity engine (UnityEngine): audio clips and sources. There is no sound output: a source holds its
// values and plays from Play (at its time) until Stop or the clip's end, unless it loops.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		/// <summary>
		/// Settable, default 1 here; Unity's is read-only, from the clip.
		/// </summary>
		public float length { get; set; } = 1f;
	}

	public sealed class AudioSource : Behaviour
	{
		private float _startedAt;
		private float _startTime;
		private bool _playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public bool bypassEffects { get; set; }
		public bool bypassListenerEffects { get; set; }
		public bool bypassReverbZones { get; set; }
		public bool isPlaying { get { return _playing && isActiveAndEnabled && clip != null && ( loop || Time.time - _startedAt < clip.length ); } }
		public float time { get { return _playing ? Time.time - _startedAt : _startTime; } set { _startTime = value; _startedAt = Time.time - value; } }

		public void Play()
		{
			_startedAt = Time.time - _startTime;
			_startTime = 0f;
			_playing = true;
		}

		public void Stop() { _playing = false; _startTime = 0f; }
	}
}
