using System;
using System.IO;
using A18Codec_NS;

namespace A18Example
{
    /// <summary>
    /// Usage: A18Example root_folder sticker_number audio_file...
    /// Converts each WAV or MP3 file to root_folder\RecordNN\L\sticker n.a18, the sticker one higher
    /// for each next file, as the window's worker does.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: A18Example <root folder> <sticker number> <audio file>...");
                return 1;
            }
            // The window hands the library an absolute folder, and so does this: under Mono a
            // relative path with backslashes is not found again once written.
            string root = Path.GetFullPath(args[0]);
            uint isticker = Convert.ToUInt32(args[1]);
            for (int i = 2; i < args.Length; i++, isticker++)
            {
                try
                {
                    bool converted = A18codec.Convert2A18(args[i], isticker.ToString(), root);
                    Console.WriteLine(args[i] + (converted ? ": converted, sticker " + isticker : ": not converted"));
                }
                catch (Exception err)
                {
                    Console.WriteLine(args[i] + ": not converted, " + err.Message);
                }
            }
            return 0;
        }
    }
}
