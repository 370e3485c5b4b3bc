using System;
using System.IO;
using System.Media;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Plays the program's sounds: each PelroZoSound is a wave file of the same name (for example
	/// Click.wav) in SoundPath. None, a missing file or a device with no sound output plays
	/// nothing; sounds never stop the program.
	/// </summary>
	internal static class SoundService
	{
		static string soundPath;

		/// <summary>
		/// The folder holding the sound files.
		/// </summary>
		public static string SoundPath
		{
			get { return soundPath; }
			set { soundPath = value; }
		}

		/// <summary>
		/// Starts playing the sound and returns at once.
		/// </summary>
		public static void PlaySound(PelroZoSound sound)
		{
			if (sound == PelroZoSound.None || soundPath == null)
			{
				return;
			}
			string filename = Path.Combine(soundPath, sound.ToString() + ".wav");
			if (!File.Exists(filename))
			{
				return;
			}
			try
			{
				SoundPlayer player = new SoundPlayer(filename);
				player.Play();
			}
			catch (Exception)
			{
				// No sound output, or a file that is not a playable wave: stay silent.
			}
		}
	}
}
