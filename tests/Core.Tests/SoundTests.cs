using SoundUtility;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace Core.Tests
{
    public class SoundTests
    {
        /// <summary>0.1 s of 8 kHz 16-bit mono PCM.</summary>
        static string MakeWav()
        {
            var path = Path.Combine(Files.NewDir(), "beep.wav");
            const int samples = 800;
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples * 2); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                    w.Write((short)(i % 40 < 20 ? 8000 : -8000));
            }
            return path;
        }

        /// <summary>
        /// The file is read, then WaveOutEvent.Init opens the output device through winmm.dll's
        /// waveOutOpen; there is no winmm here, so that call throws out of PlaySound and nothing is kept.
        /// </summary>
        [Fact]
        public void Play_ReadsTheWav_ThenTheDeviceCallFails_AndStopsDoNothing()
        {
            var service = new SoundService(null);
            var wav = MakeWav();

            var error = Assert.Throws<DllNotFoundException>(() => service.PlaySound(wav, 50, "k"));
            Assert.Contains("winmm", error.Message);
            Assert.Throws<DllNotFoundException>(() => service.PlayRepeatingSound(wav, 50, "k"));
            Assert.Throws<FileNotFoundException>(() => service.PlaySound(Path.Combine(Files.NewDir(), "missing.wav"), 50, "k"));

            service.StopSound("k");
            service.StopRepeatingSound("k");
            service.StopAllSounds();
        }
    }
}
