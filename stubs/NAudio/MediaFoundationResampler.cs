// Stand-in for NAudio's MediaFoundationResampler, which calls Windows' Media Foundation and so
// cannot run here. It converts through NAudio.Core's sample providers to the 16-bit format asked
// for: stereo is mixed down when mono is asked for, and the rate is changed by the WDL resampler.
using System;
using NAudio.Wave.SampleProviders;

namespace NAudio.Wave
{
    public class MediaFoundationResampler : IWaveProvider, IDisposable
    {
        private readonly IWaveProvider output;

        public MediaFoundationResampler(IWaveProvider sourceProvider, WaveFormat outputFormat)
        {
            ISampleProvider samples = sourceProvider.ToSampleProvider();
            if (samples.WaveFormat.Channels == 2 && outputFormat.Channels == 1)
                samples = samples.ToMono();
            if (samples.WaveFormat.SampleRate != outputFormat.SampleRate)
                samples = new WdlResamplingSampleProvider(samples, outputFormat.SampleRate);
            output = samples.ToWaveProvider16();
        }

        /// <summary>
        /// Accepted as the callers set it; the WDL resampler has one quality.
        /// </summary>
        public int ResamplerQuality { get; set; }

        public WaveFormat WaveFormat
        {
            get { return output.WaveFormat; }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return output.Read(buffer, offset, count);
        }

        /// <summary>
        /// The source stays the caller's to dispose.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
