/*
 * Plays a sound file at a volume and stops playback.
 */
namespace ModHelperUnity.Interfaces
{
	public interface ISoundManager
	{
		void PlaySound(string path, int volume = 50);
		void StopSound();
	}
}
