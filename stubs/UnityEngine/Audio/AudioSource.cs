// Stand-in of Unity's engine API: UnityEngine.AudioSource, which knows its clip, settings and whether it plays (by the loop's clock and the clip's length); nothing is heard.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		bool playing;
		float startedAt;
		float stoppedTime;
		float oneShotsEndAt = float.NegativeInfinity;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public float spatialBlend { get; set; }
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		// The playback position in the clip, in seconds.
		public float time
		{
			set
			{
				stoppedTime = value;
				startedAt = Time.time - value;
			}
		}

		// Playing the clip (a non-looping clip ends after its length) or a one-shot.
		public bool isPlaying
		{
			get
			{
				bool clipPlays = playing && clip != null && (loop || Time.time - startedAt < clip.length);
				return clipPlays || Time.time < oneShotsEndAt;
			}
		}

		public void Play()
		{
			playing = true;
			startedAt = Time.time - stoppedTime;
		}

		public void Stop()
		{
			playing = false;
			stoppedTime = 0f;
			oneShotsEndAt = float.NegativeInfinity;
		}

		public void PlayOneShot(AudioClip clip)
		{
			PlayOneShot(clip, 1f);
		}

		// Plays clip over whatever plays, without changing the source's clip.
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip != null)
				oneShotsEndAt = System.Math.Max(oneShotsEndAt, Time.time + clip.length);
		}
	}

	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}
}
