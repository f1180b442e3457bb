using NAudio;
using NAudio.Wave;

namespace A18Codec_NS
{
    public class A18codec
    {
        public static void ConvertMp3ToWav(string _inPath_, string _outPath_)
        {
            // The output is always 16 kHz mono whatever the MP3's own rate and channels. Wav2A18
            // hands this file to the A18 encoder.
            int new_outputRate = 16000;

            // Create Reader for mp3 file
            using (Mp3FileReader mp3 = new Mp3FileReader(_inPath_))
            {
                // Create Output Format, with Custom Sample Rate
                WaveFormat outFormat = new WaveFormat(new_outputRate, 1);
                // Create a Resampler, using MediaFoundation (no quality settings, but removes DMO Resampler Noise)
                using (var resampler = new MediaFoundationResampler(mp3, outFormat))
                {
                    // Set the quality of the resampler to 60, Highest Quality
                    resampler.ResamplerQuality = 60;
                    // Write the Stream of the resampler to an output WAV file, this will have the new sample rate.
                    WaveFileWriter.CreateWaveFile(_outPath_, resampler);
                }
            }
        }

        public static void ConvertWavToWav(string _inPath_, string _outPath_)
        {
            int new_outputRate = 16000;

            // Create Reader for wav file
            using (WaveFileReader wav = new WaveFileReader(_inPath_))
            {
                // Create Output Format, with Custom Sample Rate
                WaveFormat outFormat = new WaveFormat(new_outputRate, 1);
                // Create a Resampler, using MediaFoundation (no quality settings, but removes DMO Resampler Noise)
                using (var resampler = new MediaFoundationResampler(wav, outFormat))
                {
                    // Write the Stream of the resampler to an output WAV file, this will have the new sample rate.
                    WaveFileWriter.CreateWaveFile(_outPath_, resampler);
                }
            }
        }


        /// <summary>
        /// Returns true only when the encoded file reached _outPath_. It uses the 16000 rate and no
        /// morphing.
        /// </summary>
        public static bool Convert2A18(string _inPath_, string _outPath_)
        {
            // sample rate conversion to 16kHz
            return A16Convertor.Wav2A18(_inPath_, _outPath_) != null;
        }

        /// <summary>
        /// The sticker number comes before the root path. The file is placed in the sticker-derived
        /// folder under _outPath_.
        /// </summary>
        public static bool Convert2A18(string _inPath_, string _sticker_num, string _outPath_)
        {
            // sample rate conversion to 16kHz
            return A16Convertor.Wav2A18(_inPath_, _sticker_num, _outPath_) != null;
        }

        public void Equalizer()
        {

        }
    }
}
