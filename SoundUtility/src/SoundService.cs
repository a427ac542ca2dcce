/*
 * Tracks playing sounds by a caller-given key so they can be stopped later, keeping one-shot and
 * looping sounds in separate dictionaries guarded by one lock. The play methods create a Sound,
 * which starts at once, then store it under the key; reusing a key disposes the sound it held. The
 * stop methods dispose and remove the keyed entry, and StopAllSounds disposes every stored sound
 * and starts over with empty dictionaries. A sound played with a null key is never stored, so none
 * of the stop methods can reach it.
 */
using SoundUtility.Interfaces;
using SoundUtility.Models;
using System;
using System.Collections.Generic;

namespace SoundUtility
{
    public class SoundService : ISoundService
    {
        private readonly Action<string> log;

        private readonly object locker = new object();
        private Dictionary<string, Sound> sounds = new Dictionary<string, Sound>();
        private Dictionary<string, Sound> repeatingSounds = new Dictionary<string, Sound>();

        public SoundService(Action<string> log)
        {
            this.log = log;
        }

        private void Log(string msg)
        {
            // Prefixes messages with the service name; a null log callback makes logging a no-op.
            log?.Invoke($"SoundService {msg}");
        }

        private void AddSoundToStorage(Dictionary<string, Sound> storage, string key, Sound sound)
        {
            if (key is null)
            {
                return;
            }

            lock (locker)
            {
                if (storage.ContainsKey(key))
                {
                    // The earlier sound under the same key is disposed before being replaced.
                    storage[key].Dispose();
                }

                storage[key] = sound;
            }
        }

        private void RemoveSoundFromStorage(Dictionary<string, Sound> storage, string key)
        {
            if (key is null)
            {
                return;
            }

            lock (locker)
            {
                if (storage.ContainsKey(key))
                {
                    storage[key].Dispose();
                    storage.Remove(key);
                }
            }
        }

        public void PlaySound(string path, int volume, string key = null)
        {
            Sound sound = new Sound(path, volume, Log);
            AddSoundToStorage(sounds, key, sound);

        }

        public void PlayRepeatingSound(string path, int volume, string key = null)
        {
            Sound sound = new Sound(path, volume, Log, true);
            AddSoundToStorage(repeatingSounds, key, sound);
        }

        public void StopSound(string key)
        {
            RemoveSoundFromStorage(sounds, key);
        }

        public void StopRepeatingSound(string key)
        {
            RemoveSoundFromStorage(repeatingSounds, key);
        }

        private void StopAllInStorage(Dictionary<string, Sound> storage)
        {
            // Called only by StopAllSounds with locker held; one-shot entries that already
            // finished disposed themselves, and disposing them again does nothing.
            foreach (var item in storage)
            {
                item.Value.Dispose();
            }
        }

        public void StopAllSounds()
        {
            lock (locker)
            {
                StopAllInStorage(sounds);
                StopAllInStorage(repeatingSounds);

                sounds = new Dictionary<string, Sound>();
                repeatingSounds = new Dictionary<string, Sound>();
            }
        }
    }
}
