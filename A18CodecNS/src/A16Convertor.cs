/*
 * Encodes audio files into .a16 or .a18 files through native encoder libraries, and places each
 * result under a root folder derived from a sticker ID; it also has size and time helpers. The
 * sticker-ID overloads build the destination path, create its folder, then hand off to the path
 * overloads. Those run the encoder on a source file, find the output the encoder wrote beside that
 * source, copy it to the destination and delete the intermediate file. For .a18, A18codec first
 * resamples the source into a temp file, and the encoder reads that copy instead. Each conversion
 * returns the destination path on success and null otherwise.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

namespace A18Codec_NS
{
    class A16Convertor
    {
        /// <summary>
        /// Fraction of the source file length used by EstimateA18FileSize, so 1,000,000 bytes
        /// estimate to 100,000.
        /// </summary>
        public const double COMPRESSION_RATE = 0.1;

        [DllImport("kernel32.dll")]
        private static extern int LoadLibrary([MarshalAs(UnmanagedType.LPStr)] string lpLibFileName);

        [DllImport("kernel32.dll")]
        private static extern int GetProcAddress(int hModule, [MarshalAs(UnmanagedType.LPStr)] string lpProcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(int hModule);

        #region dynamic loading

        [DllImport("A1600EncCode.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern int A16Encode([MarshalAs(UnmanagedType.U4)] int eRate, [MarshalAs(UnmanagedType.LPStr)] string wavfile);

        [DllImport("A1800EncCode.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern int A18Encode([MarshalAs(UnmanagedType.U4)] int eRate, [MarshalAs(UnmanagedType.LPStr)] string wavfile);


        #endregion

        public static long Size2length(long lSize)
        {
            // Integer division truncates: 10,240 gives 5 and 2,047 gives 0.
            return lSize / 2048;
        }

        public static string Time2String(long lSec)
        {
            // Under a minute prints seconds only, so 59 gives "59s"; otherwise it prints two-digit
            // minutes and seconds, so 125 gives "02m05s", and minutes are not capped, so 6,000
            // gives "100m00s".
            if (lSec < 60)
            {
                return string.Format("{0}s", lSec);
            }
            else
            {
                return string.Format("{0:D2}m{1:D2}s", lSec / 60, lSec % 60);
            }
        }

        public static string Wav2A16(string wavFile, string stickerID, string rootPath, int eRate = 16000)
        {
            // stickerID needs at least four characters or Substring throws; characters 1-2 name
            // the Record folder and character 3 the subfolder, so "X0512" maps to
            // rootPath\Record05\1\X0512.a16.
            string strFolder = "Record" + stickerID.Substring(1, 2);
            string strLocale = stickerID.Substring(3, 1);

            string a16path = rootPath + "\\" + strFolder + "\\" + strLocale + "\\" + stickerID + ".a16";
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(a16path)))
            {
                DirectoryInfo newFolder = System.IO.Directory.CreateDirectory(Path.GetDirectoryName(a16path));
                if (!newFolder.Exists) return null;
            }

            // With a string destination and an int rate, this call binds to the path overload
            // below.
            return Wav2A16(wavFile, a16path, eRate);
        }

        public static string Wav2A16(string wavFile, string destPath, int eRate = 16000)
        {
            if (!System.IO.File.Exists(wavFile)) return null;

            // The code treats 1 as success and expects the encoder to have written a same-named
            // .a16 file next to wavFile.
            int ret = A16Encode(eRate, wavFile);
            if (ret == 1)
            {
                string a16file = System.IO.Path.GetDirectoryName(wavFile) + "\\";
                a16file += System.IO.Path.GetFileNameWithoutExtension(wavFile) + ".a16";

                if (System.IO.File.Exists(a16file))
                {
                    System.IO.File.Copy(a16file, destPath, true);
                    if (System.IO.File.Exists(destPath))
                    {
                        // The intermediate file is deleted only once the copy is confirmed, so a
                        // failed copy leaves it in place; a missing encoder output also yields
                        // null.
                        System.IO.File.Delete(a16file);
                        return destPath;
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        public static string FullPath(string stickerID)
        {
            string strFolder = "Record" + stickerID.Substring(1, 2);
            string strLocale = stickerID.Substring(3, 1);

            // Returns a path with a leading backslash and no extension, so callers append the
            // suffix directly: "X0512" gives \Record05\1\X0512.
            return "\\" + strFolder + "\\" + strLocale + "\\" + stickerID;
        }

        public static string Wav2A18(string wavFile, string stickerID, string rootPath, int eRate = 16000, bool bMorphing = false)
        {
            // The morphing flag adds y or n before the extension, giving for example
            // rootPath\Record05\1\X0512y.a18.
            string a18path = rootPath + FullPath(stickerID) + (bMorphing? "y.a18": "n.a18");

            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(a18path)))
            {
                DirectoryInfo newFolder = System.IO.Directory.CreateDirectory(Path.GetDirectoryName(a18path));
                if (!newFolder.Exists) return null;
            }

            return Wav2A18(wavFile, a18path, eRate, bMorphing);
        }

        public static string Wav2A18(string wavFile, string destPath, int eRate = 16000, bool bMorphing = false)
        {
            if (!System.IO.File.Exists(wavFile)) return null;

            // sample rate conversion to 16kHz
            string tempFile = Path.GetTempFileName();
            string ext = Path.GetExtension(wavFile);
            if (ext.ToLower().Contains("mp3"))
                A18codec.ConvertMp3ToWav(wavFile, tempFile);
            else
                A18codec.ConvertWavToWav(wavFile, tempFile);

            // Unlike A16Encode, a return of 0 is treated as success here.
            int ret = A18Encode(eRate, tempFile);
            // The resampled temp file is removed whatever the encoder returned.
            System.IO.File.Delete(tempFile);
            if (ret == 0)
            {
                // The encoder output is looked for beside the temp file, under the temp file's
                // name with an .a18 extension.
                string a18file = System.IO.Path.GetDirectoryName(tempFile) + "\\";
                a18file += System.IO.Path.GetFileNameWithoutExtension(tempFile) + ".a18";

                if (System.IO.File.Exists(a18file))
                {
                    // The encoded file in the temp folder is removed once copied, even when the
                    // destination is then not found.
                    System.IO.File.Copy(a18file, destPath, true);
                    System.IO.File.Delete(a18file);
                    if (System.IO.File.Exists(destPath))
                    {
                        return destPath;
                    }
                }
                return null;
            }
            else
            {
                return null;
            }
        }


        public static long EstimateA18FileSize(string[] wavfiles)
        {
            long sum = 0;
            foreach (string wavfile in wavfiles)
            {
                // Files that do not exist or cannot be inspected add 0 to the total.
                sum += EstimateA18FileSize(wavfile);
            }
            return sum;
        }

        public static long EstimateA18FileSize(string wavfile)
        {
            long sum = 0;
            // Any exception, such as one from a malformed path, is swallowed, so the estimate is 0
            // rather than a failure.
            try
            {
                System.IO.FileInfo fileInfo = new FileInfo(wavfile);
                if (fileInfo.Exists)
                {
                    // The cast truncates toward zero: a 15-byte file gives 1.5, stored as 1.
                    sum += (long)(fileInfo.Length * COMPRESSION_RATE);
                }
            }
            catch (Exception)
            {

            }
            return sum;
        }
    }
}
