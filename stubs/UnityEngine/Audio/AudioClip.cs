// Stand-in of Unity's engine API: UnityEngine.AudioClip, AudioType and WWW (file URLs); a clip keeps its data and the length its Ogg Vorbis headers give, nothing is decoded or heard.
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal byte[] data;

		public int samples { get; private set; }
		public int frequency { get; private set; }

		public float length
		{
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.samples = lengthSamples;
			clip.frequency = frequency;
			return clip;
		}

		// The rate from the identification header, samples from the last page's granule position; all 0 when the data is not Ogg Vorbis.
		internal static AudioClip FromOggVorbis(byte[] data)
		{
			AudioClip clip = new AudioClip();
			clip.data = data;
			if (data.Length < 28 || !IsPage(data, 0))
				return clip;
			int at = 27 + data[26];
			if (at + 16 > data.Length || data[at] != 1 || System.Text.Encoding.ASCII.GetString(data, at + 1, 6) != "vorbis")
				return clip;
			clip.frequency = BitConverter.ToInt32(data, at + 12);
			for (int last = data.Length - 27; last >= 0; last--)
			{
				if (IsPage(data, last))
				{
					clip.samples = (int)BitConverter.ToInt64(data, last + 6);
					break;
				}
			}
			return clip;
		}

		static bool IsPage(byte[] d, int at)
		{
			return d[at] == 'O' && d[at + 1] == 'g' && d[at + 2] == 'g' && d[at + 3] == 'S';
		}
	}

	public enum AudioType
	{
		UNKNOWN = 0,
		MPEG = 13,
		OGGVORBIS = 14,
		WAV = 20
	}

	// A download of a URL; file URLs are read at once, so it is done when made.
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly byte[] data;

		public WWW(string url)
		{
			try
			{
				data = File.ReadAllBytes(new Uri(url).LocalPath);
			}
			catch (Exception e)
			{
				Debug.LogError("WWW: " + url + ": " + e.Message);
				data = new byte[0];
			}
		}

		public bool isDone
		{
			get { return true; }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		// The clip of the downloaded data, not decompressed (Ogg Vorbis is the type read here).
		public AudioClip GetAudioClipCompressed(bool threeD, AudioType audioType)
		{
			return AudioClip.FromOggVorbis(data);
		}

		public void Dispose()
		{
		}
	}
}
