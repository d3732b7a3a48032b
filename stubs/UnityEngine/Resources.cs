// Stand-in for the Unity engine's assets and audio (Resources, TextAsset, AudioClip, AudioSource):
// assets are files of the Resources folder beside the program (Engine.ResourcesFolder), and an
// AudioSource is the speaker: it writes a line to the console for each sound it starts or stops.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] m_AudioExtensions = { ".wav", ".ogg", ".mp3", ".aif", ".aiff" };

		/// <summary>
		/// The file of the Resources folder named aPath without its extension, as a TextAsset;
		/// null when there is none.
		/// </summary>
		public static Object Load(string aPath)
		{
			string folder = Path.Combine(Engine.ResourcesFolder, Path.GetDirectoryName(aPath) ?? "");
			string name = Path.GetFileName(aPath);
			if (name.Length == 0 || !Directory.Exists(folder))
			{
				return null;
			}
			string file = Directory.GetFiles(folder, name + ".*").FirstOrDefault();
			return file == null ? null : new TextAsset(name, File.ReadAllBytes(file));
		}

		/// <summary>
		/// The audio files of the subfolder aPath, as clips named after their files.
		/// </summary>
		public static Object[] LoadAll(string aPath, Type aType)
		{
			string folder = Path.Combine(Engine.ResourcesFolder, aPath);
			if (aType != typeof(AudioClip) || !Directory.Exists(folder))
			{
				return new Object[0];
			}
			return Directory.GetFiles(folder)
				.Where(file => m_AudioExtensions.Contains(Path.GetExtension(file).ToLowerInvariant()))
				.Select(file => (Object)new AudioClip { name = Path.GetFileNameWithoutExtension(file) })
				.ToArray();
		}
	}

	public class TextAsset : Object
	{
		/// <summary>
		/// What the engine makes of an asset file; the host uses it where a scene would reference one.
		/// </summary>
		public TextAsset(string aName, byte[] aBytes)
		{
			name = aName;
			bytes = aBytes;
		}

		public byte[] bytes { get; private set; }
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		private bool m_Sounding = false;

		public bool playOnAwake { get; set; } = true;

		public AudioClip clip { get; set; }

		public void PlayOneShot(AudioClip aClip)
		{
			m_Sounding = true;
			Console.WriteLine("AudioSource {0}: plays {1}", gameObject.name, aClip.name);
		}

		public void Stop()
		{
			if (m_Sounding)
			{
				m_Sounding = false;
				Console.WriteLine("AudioSource {0}: stops", gameObject.name);
			}
		}
	}
}
