/*
 * Plays one audio file at a time through an NAudio WaveOutEvent that is reused across plays,
 * opening a new AudioFileReader for each file. Play, StopSound and the PlaybackStopped handler all
 * take locker, so the device and reader are never swapped while another of them is running.
 * IsCompleted turns true when playback stops on its own, is stopped, or the object is disposed.
 * Dispose(true) also disposes and releases the output device.
 */
using NAudio.Wave;
using System;

namespace InteractiveGameClientWPF.Utility
{
    public class Sound : IDisposable
    {
        public WaveOutEvent outputDevice;
        public AudioFileReader audioFile;
        private bool isDisposed = false;
        private readonly object locker = new object();
        /// <summary>
        /// Starts true so a fresh instance reports completed before anything is played.
        /// </summary>
        private bool isCompleted = true;

        public Sound()
        {
            outputDevice = new WaveOutEvent();
            outputDevice.PlaybackStopped += OnPlaybackStopped;
        }
        /// <summary>
        /// Must not be called after Dispose, since outputDevice is then null. Volume is a 0-100
        /// scale clamped to 0-1: 50 gives 0.5, 150 gives 1.0 and -10 gives 0.
        /// </summary>
        public void Play(string path, float volume)
        {
            lock (locker)
            {
            // Monitor locks are reentrant, so calling StopSound while holding locker does not
            // deadlock; the earlier reader is freed but the device is kept.
            StopSound(false);
            isCompleted = false;
            audioFile = new AudioFileReader(path);
            outputDevice.Init(audioFile);
            outputDevice.Volume = Math.Min(1.0f, Math.Max(0f, volume / 100.0f));
            outputDevice.Play();
            }
        }
        public void StopSound(bool needDispose = false)
        {
            lock (locker)
            {
                InnerStopSound(needDispose);
            }
        }
        /// <summary>
        /// Callers must hold locker. The device is stopped before the reader is disposed so
        /// playback never reads from a disposed reader.
        /// </summary>
        private void InnerStopSound(bool needDispose)
        {
            isCompleted = true;
            StopSoundDevice(needDispose);
            FreeFileSource();
        }
        private void StopSoundDevice(bool needDispose)
        {
            if (outputDevice != null)
            {
                try
                {
                    outputDevice.Stop();
                }
                catch (Exception ex)
                {
                    HelperIO.HelperLog.LogWithConsole(string.Format("Utility->Sound->StopSoundDevice output device Stop error: {0}", ex));
                }

                if (needDispose)
                {
                    try
                    {
                        outputDevice.Dispose();
                    }
                    catch (Exception ex)
                    {
                        HelperIO.HelperLog.LogWithConsole(string.Format("Utility->Sound->StopSoundDevice output device Dispose error: {0}", ex));
                    }
                    outputDevice = null;
                }
            }
        }
        private void FreeFileSource()
        {
            if (audioFile != null)
            {
                try
                {
                    audioFile.Dispose();
                }
                catch (Exception ex)
                {
                    HelperIO.HelperLog.LogWithConsole(string.Format("Utility->Sound->FreeFileSource audio file error: {0}", ex));
                }
                audioFile = null;
            }
        }
        public bool IsCompleted
        {
            get
            {
                return isCompleted || isDisposed;
            }
        }
        /// <summary>
        /// Stopping the device also raises this event, possibly after Play has already started a
        /// new file; the state check then leaves the new playback alone. A null device after
        /// Dispose falls through to the cleanup.
        /// </summary>
        private void OnPlaybackStopped(object sender, StoppedEventArgs args)
        {
            lock (locker)
            {
                if (outputDevice != null && outputDevice.PlaybackState != PlaybackState.Stopped)
                {
                    return;
                }
                InnerStopSound(false);
            }
        }
        /// <summary>
        /// The isDisposed flag makes repeated calls harmless. Only the explicit Dispose passes
        /// true, so the finalizer stops playback and frees the reader but leaves the device
        /// undisposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                isDisposed = true;
                StopSound(disposing);
            }
        }
        ~Sound()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
