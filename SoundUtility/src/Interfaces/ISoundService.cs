namespace SoundUtility.Interfaces
{
    public interface ISoundService
    {
        /// <summary>
        /// A null key plays without tracking; a repeated key replaces and stops the earlier sound.
        /// </summary>
        void PlaySound(string path, int volume, string key = null);
        void PlayRepeatingSound(string path, int volume, string key = null);

        /// <summary>
        /// Строго остановит только тот звук, который был назначен.
        /// </summary>
        void StopSound(string key);
        /// <summary>
        /// Looping sounds are kept apart from one-shot ones, so the same key can be used in both.
        /// </summary>
        void StopRepeatingSound(string key);
        void StopAllSounds();
    }
}
