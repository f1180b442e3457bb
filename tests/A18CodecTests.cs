/*
 * Tests for the A18 codec library. The constructor makes a fresh temporary folder and Dispose
 * deletes it, and xUnit builds a new instance for each test, so every test writes into its own
 * folder. WAV inputs are made by MakeWav, while the MP3 input is a fixed file copied beside the
 * test binaries. The tests check sticker path layout, resampling to 16 kHz mono 16-bit, player
 * timing, the two failure modes for bad input, and the size and time helpers.
 */
using System;
using System.IO;
using System.Threading;
using A18Codec_NS;
using NAudio.Wave;
using Xunit;

namespace A18CodecNS.Tests
{
    public class A18CodecTests : IDisposable
    {
        // One second of a 44.1 kHz stereo tone, made with lame.
        private static readonly string Mp3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "tone.mp3");
        /// <summary>
        /// A GUID in the name keeps repeated or parallel runs from sharing a folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "a18tests_" + Guid.NewGuid().ToString("N"));

        public A18CodecTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the Record folders that the conversions
            // create.
            Directory.Delete(dir, true);
        }

        private string MakeWav(string name, int rate, int channels, double seconds)
        {
            string path = Path.Combine(dir, name);
            using (var writer = new WaveFileWriter(path, new WaveFormat(rate, channels)))
            {
                // Writes (int)(rate * seconds) frames of a 440 Hz sine at half amplitude, with the
                // same sample on every channel. For example, 44100 Hz stereo for 1.0 s gives 44100
                // frames, which is 88200 samples.
                for (int i = 0; i < (int)(rate * seconds); i++)
                    for (int c = 0; c < channels; c++)
                        writer.WriteSample(0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / rate));
            }
            return path;
        }

        [Fact]
        public void Convert2A18_WavUnderRootWithSticker_WritesStickerFile()
        {
            string wav = MakeWav("in.wav", 44100, 2, 1.0);

            Assert.True(A18codec.Convert2A18(wav, "611112", dir));
            // Sticker 611112 is expected under Record11, then 1, as 611112n.a18.
            Assert.True(File.Exists(Path.Combine(dir, "Record11", "1", "611112n.a18")));
        }

        [Fact]
        public void Convert2A18_Mp3ToPath_WritesFile()
        {
            string a18 = Path.Combine(dir, "out.a18");

            Assert.True(A18codec.Convert2A18(Mp3, a18));
            Assert.True(new FileInfo(a18).Length > 0);
        }

        [Fact]
        public void ConvertWavAndMp3ToWav_Give16kHzMono16BitOfInputLength()
        {
            string fromWav = Path.Combine(dir, "fromwav.wav");
            string fromMp3 = Path.Combine(dir, "frommp3.wav");
            A18codec.ConvertWavToWav(MakeWav("in.wav", 44100, 2, 1.0), fromWav);
            A18codec.ConvertMp3ToWav(Mp3, fromMp3);

            foreach (string wav in new[] { fromWav, fromMp3 })
            {
                using (var reader = new WaveFileReader(wav))
                {
                    Assert.Equal(16000, reader.WaveFormat.SampleRate);
                    Assert.Equal(1, reader.WaveFormat.Channels);
                    Assert.Equal(16, reader.WaveFormat.BitsPerSample);
                    // The range allows small length changes from resampling and MP3 decoding.
                    Assert.InRange(reader.TotalTime.TotalSeconds, 0.95, 1.1);
                }
            }
        }

        [Fact]
        public void Wav2A16_UnderRootWithSticker_MovesEncoderFile()
        {
            string wav = MakeWav("in.wav", 16000, 1, 1.0);

            Assert.NotNull(A16Convertor.Wav2A16(wav, "611112", dir));
            Assert.True(File.Exists(Path.Combine(dir, "Record11", "1", "611112.a16")));
            // The encoder's output beside the input must be moved away, not copied.
            Assert.False(File.Exists(Path.Combine(dir, "in.a16")));
        }

        [Fact]
        public void A18Player_PlaysConvertedFileToItsEnd()
        {
            // Half a second of audio gives 1000 bytes of A18, which plays for half a second.
            string a18 = Path.Combine(dir, "in.a18");
            Assert.True(A18codec.Convert2A18(MakeWav("in.wav", 16000, 1, 0.5), a18));
            var player = new A18Player();

            Assert.False(player.IsFinished());
            Assert.Equal(1, player.Start(a18));
            Assert.False(player.IsFinished());
            // Sleeping 800 ms leaves a margin over the half second of playback.
            Thread.Sleep(800);
            Assert.True(player.IsFinished());
            player.Close();
            // After Close, IsFinished reports false again, as it did before Start.
            Assert.False(player.IsFinished());
            Assert.Equal(new FileInfo(a18).Length, A18Player.GetFileLength(a18));
        }

        [Fact]
        public void MissingInput_GivesFalseAndNull()
        {
            string missing = Path.Combine(dir, "missing.wav");

            // A missing input gives false or null rather than an exception, unlike the non-audio
            // file below, which throws.
            Assert.False(A18codec.Convert2A18(missing, "611112", dir));
            Assert.Null(A16Convertor.Wav2A16(missing, "611112", dir));
        }

        [Fact]
        public void Convert2A18_WavHoldingNoAudio_Throws()
        {
            string notAudio = Path.Combine(dir, "text.wav");
            File.WriteAllText(notAudio, "no audio here");

            Assert.Throws<FormatException>(() => A18codec.Convert2A18(notAudio, "611112", dir));
        }

        [Fact]
        public void Time2String_PlainSecondsUnderAMinuteElseMinutesAndSeconds()
        {
            Assert.Equal("45s", A16Convertor.Time2String(45));
            // 125 seconds is 2 minutes and 5 seconds, and both parts are padded to two digits.
            Assert.Equal("02m05s", A16Convertor.Time2String(125));
        }

        [Fact]
        public void Size2lengthAndEstimate_RoundDownAndSkipMissingFiles()
        {
            string file = Path.Combine(dir, "thousand.wav");
            File.WriteAllBytes(file, new byte[1000]);

            // 10240 gives 5 and 2047 gives 0, which fits division by 2048 rounded down.
            Assert.Equal(5, A16Convertor.Size2length(10240));
            Assert.Equal(0, A16Convertor.Size2length(2047));
            // The 1000-byte file estimates to 100, and the missing file adds nothing.
            Assert.Equal(100, A16Convertor.EstimateA18FileSize(new[] { file, Path.Combine(dir, "missing.wav") }));
        }
    }
}
