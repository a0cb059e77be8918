/*
 * Plays wave files for application events through the Windows multimedia API, mapping each event
 * to a file in the startup folder's Sounds directory. Init must run once before PlayEventSound,
 * which reads the static map that Init fills.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using App.Hubs;
using eb;

namespace App.HubConnect
{
	// sounds to play on events
	public class SoundPlayer
	{
		public enum SoundEvent
		{
			PrivateMessage,
			FileListFinished,
			ConnectedToHub,
			DisconnectedFromHub
		}

		// Sound flags
		const int SND_ASYNC =	0x0001;	
		const int SND_NOSTOP =	0x0010;
		const int SND_NOWAIT =	0x00002000;
		const int SND_FILENAME =	0x00020000;

		[DllImport("winmm.dll")]
		private static extern int PlaySound(string lpszName, int hModule, int dwFlags);

		[DllImport("user32.dll")]
		private static extern int MessageBeep(UInt32 n);

		// Maps sound events to their paths on the filesystem
		static private Hashtable _events2Paths = null;

		public static void Init()
		{
			// A second call fails this assertion, so the map is filled only once.
			AssertHelper.Assert(_events2Paths == null);
			string path = Application.StartupPath + @"\Sounds\";
			_events2Paths = new Hashtable();
			_events2Paths.Add(SoundEvent.ConnectedToHub, path + @"ConnectedToHub.wav");
			_events2Paths.Add(SoundEvent.DisconnectedFromHub, path + @"DisconnectedFromHub.wav");
			_events2Paths.Add(SoundEvent.FileListFinished, path + @"FileListFinished.wav");
			_events2Paths.Add(SoundEvent.PrivateMessage, path + @"PrivateMessage.wav");
		}

		public static void Beep()
		{
			MessageBeep(0);
		}

		// Play the sound for the event if sounds are enabled
		public static void PlayEventSound(SoundEvent soundEvent)
		{
			AssertHelper.Assert(_events2Paths != null);
			try
			{
				// The preference defaults to true, so sounds play unless it is turned off; any
				// exception is swallowed below.
				if (_events2Paths.Contains(soundEvent) && DirectConnectApp.Shared.Preferences.GetBool("GUIUsesSounds", true))
				{
					// Asynchronous playback returns at once, while SND_NOSTOP and SND_NOWAIT skip
					// this sound rather than cut off one already playing or wait on a busy device.
					PlaySound((string)_events2Paths[soundEvent], 0, SND_ASYNC | SND_NOSTOP | SND_FILENAME | SND_NOWAIT);
				}
			}
			catch
			{
			}
		}
	}
}
