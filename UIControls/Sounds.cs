using System;
using System.Threading;
using System.Collections.Generic;

using Beltetro.DirectIO;

namespace UIControls
{
	/// <summary>
	///  Class to play sounds on the speaker
  ///  Plays the sounds on a dedicated thread to overlap
  ///  with UI processing
	/// </summary>
	public class Sounds
	{
		#region Sounds array
		/// <summary>
		/// Duration is in milliseconds because it is the wait timeout on Windows CE.
		/// </summary>
		private class Sound
		{
			public readonly int Frequency;
			public readonly int Duration;

			public Sound(int frequency, int duration)
			{
				Frequency = frequency;
				Duration = duration;
			}
		}

		// notes for beeper
		const int B1 = (31 * 2);
		const int AS2 = (29 * 4);
		const int AS3 = 233;
		const int AS4 = 466;
		const int G5 = (49 * 16);
		const int AS5 = 932;
		const int F6 = 1395;
		const int AS6 = 1865;
		const int D7 = 2349;

		// notes for music
		const int C6 = 1046;
		const int E6 = 1318;
		const int G6 = 1568;
		const int D6 = 1175;
		const int FS6 = 1480;
		const int A6 = 1760;
		const int GS6 = 1662;
		const int B6 = 1976;
		const int E7 = 2637;

		// sounds for button clicks
		private static Sound[] hitSounds = new Sound[]
		{ 
			new Sound(AS6, 20)
		};
		private static Sound[] missSounds = new Sound[]
		{ 
			new Sound(AS5, 20)
		};
		private static Sound[] actionSounds = new Sound[]
		{ 
			new Sound(D6, 20), 
			new Sound(F6, 20), 
			new Sound(AS6, 20)
		};

		// warning sound sequence
		private static Sound[] warningSounds = new Sound[]
		{
			new Sound(AS5,100),
			new Sound(AS4,100),
			new Sound(AS5,100),
			new Sound(AS4,100),
			new Sound(AS5,100),
			new Sound(AS4,100)
		};

		// startup sound
		private static Sound[] startupSounds = new Sound[]
		{
		new		Sound(E6,100),
		new		Sound(GS6,100),
		new		Sound(B6,100),
		new		Sound(E7,100)
		};

		// sleep sound
		private static Sound[] sleepSounds = new Sound[]
		{
		new		Sound(E7,100),
		new		Sound(B6,100),
		new		Sound(GS6,100),
		new		Sound(E6,100)
		};

		#endregion

    #region Sound thread

    private static Queue<Sound> soundQueue = new Queue<Sound>();
    public static bool SoundsOff = false;
    private static ManualResetEvent soundEvent = new ManualResetEvent(false);

    /// <summary>
    /// Runs on first use of Sounds. The background thread does not keep the process alive.
    /// </summary>
    static Sounds() // start a thread to play sounds
    {
      Thread soundThread = new Thread(SoundThread);
      soundThread.Priority = ThreadPriority.AboveNormal;
      soundThread.IsBackground = true;
      soundThread.Start();
    }

		private static void SoundThread()
		{
			Sound sound;
			bool soundOn = false;
			while(true)
			{
				// Reset happens under the same lock as the queue check. Otherwise a sound queued
				// between the check and the reset would lose its signal, and the thread would
				// sleep with work pending.
				lock(soundQueue) // avoid cross-thread contention 
				{
					// While SoundsOff is true, queued sounds stay queued and the speaker is
					// switched off.
					sound = (soundQueue.Count > 0 && !SoundsOff) ? 
            soundQueue.Dequeue() : null; // get sound if there is one
					soundEvent.Reset(); // reset signal if not in a wait list
				}
        if (sound != null)
        {
          if (Environment.OSVersion.Platform == PlatformID.WinCE)
          { // use control panel beep for CE
            Speaker.SetFrequency(sound.Frequency);
            // Between notes the speaker stays on and only the frequency changes. It is switched
            // off once the queue is empty.
            if (!soundOn)
            {
              Speaker.TurnOn();
              soundOn = true;
            }
            // Wakes early when a new sequence is queued, which cuts the current note short.
            soundEvent.WaitOne(sound.Duration, false); // sound on for duration or something else is in queue
          }
          else
          { // use os beep on other platforms
            Speaker.Beep(sound.Frequency, sound.Duration);
          }
        }
        else
        { // queue is empty but speaker is still on
          if (soundOn)
          {
            Speaker.TurnOff();
            soundOn = false;
          }
          soundEvent.WaitOne(); // stop the thread until something is added to the queue
        }
      }
		}

		private static void PlaySounds(Sound[] sounds)
		{
			lock(soundQueue) // add sounds to queue and activate thread if necessary
			{
				// A new sequence replaces any notes still pending, so sequences never pile up.
				soundQueue.Clear();
				for (int i = 0; i < sounds.Length; i++)
				{
					soundQueue.Enqueue(sounds[i]);
				}
				soundEvent.Set();
			}
		}
		#endregion

		/// <summary>
		/// All state is static, so each instance only gives access to the shared player.
		/// </summary>
		public void Action()
		{
			PlaySounds(actionSounds);
		}
		public void Hit()
		{
			PlaySounds(hitSounds);
		}
		public void Miss()
		{
			PlaySounds(missSounds);
		}
		public void StartUp()
		{
			PlaySounds(startupSounds);
		}
		public void Sleep()
		{
			PlaySounds(sleepSounds);
		}
		public void Warning()
		{
			PlaySounds(warningSounds);
		}
	}
}
