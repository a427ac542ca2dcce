/*
 * Plays one audio file through NAudio's WaveOutEvent, either once or in a loop. The constructor
 * opens the file, sets the volume and starts playback at once. When the device raises
 * PlaybackStopped, a looping sound rewinds and plays again, while a one-shot sound disposes
 * itself. StopSound and Dispose clear the device field, and the loop handler checks that field
 * under the lock so a stopped loop is not restarted. Errors while stopping or replaying are
 * logged, not thrown.
 */
using NAudio.Wave;
using System;

namespace SoundUtility.Models
{
    internal class Sound : IDisposable
    {
        private WaveOutEvent outputDevice;
        private AudioFileReader audioFile;

        private bool isDisposed;
        private readonly bool isLoop;
        private readonly Action<string> log;

        private readonly object locker = new object();

        /// <param name="volume">From 0 to 100</param>
        public Sound(string path, int volume, Action<string> log, bool isLoop = false)
        {
            this.log = log;
            this.isLoop = isLoop;

            outputDevice = new WaveOutEvent();
            audioFile = new AudioFileReader(path);

            outputDevice.PlaybackStopped += OnPlaybackStopped;
            outputDevice.Init(audioFile);
            // Maps 0–100 onto the device's 0–1 range and clamps it: 50 gives 0.5, 150 gives 1 and
            // -10 gives 0.
            outputDevice.Volume = Math.Min(1, Math.Max(0, volume / 100f));
            outputDevice.Play();
        }

        public void StopSound()
        {
            try
            {
                lock (locker)
                {
                    if (outputDevice is not null)
                    {
                        // The field is cleared before Stop is called, so the PlaybackStopped
                        // handler that Stop triggers finds no device and does not replay a loop.
                        WaveOutEvent waveOutEvent = outputDevice;
                        outputDevice = null;
                        waveOutEvent.Stop();
                    }
                }
            }
            catch (Exception ex)
            {
                log($"SoundUtility->StopSound error: {ex}");
            }
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs args)
        {
            try
            {
                if (isLoop)
                {
                    lock (locker)
                    {
                        if (audioFile is not null && outputDevice is not null)
                        {
                            // Rewinds to the start so the next Play repeats the whole file.
                            audioFile.Position = 0;
                            outputDevice.Play();
                        }
                    }

                    return;
                }

                // A one-shot sound has finished; its device and file are freed, and a second call
                // does nothing.
                Dispose();
            }
            catch (Exception ex)
            {
                log($"SoundUtility->OnPlaybackStopped error: {ex}");
                StopSound();
            }
        }

        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                try
                {
                    outputDevice?.Stop();
                }
                catch (Exception ex)
                {
                    log($"Dispose error: {ex}");
                }

                // NAudio objects are released only on an explicit Dispose, not from the finalizer.
                if (disposing)
                {
                    outputDevice?.Dispose();
                    audioFile?.Dispose();
                }

                outputDevice = null;
                audioFile = null;

                // Set last so that a later Dispose does nothing, such as one from SoundService on
                // a one-shot sound that already finished.
                isDisposed = true;
            }
        }

        ~Sound()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
