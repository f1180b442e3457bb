// Stand-in for NAudio's Mp3FileReader, which decodes through Windows' ACM and so cannot run
// here. It decodes with NLayer's MpegFile and gives 32-bit float samples.
using NLayer;

namespace NAudio.Wave
{
    public class Mp3FileReader : WaveStream
    {
        private readonly MpegFile mpegFile;
        private readonly WaveFormat waveFormat;

        public Mp3FileReader(string mp3FileName)
        {
            mpegFile = new MpegFile(mp3FileName);
            waveFormat = WaveFormat.CreateIeeeFloatWaveFormat(mpegFile.SampleRate, mpegFile.Channels);
        }

        public override WaveFormat WaveFormat
        {
            get { return waveFormat; }
        }

        public override long Length
        {
            get { return mpegFile.Length; }
        }

        public override long Position
        {
            get { return mpegFile.Position; }
            set { mpegFile.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return mpegFile.ReadSamples(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) mpegFile.Dispose();
            base.Dispose(disposing);
        }
    }
}
