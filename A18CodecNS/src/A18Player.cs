/*
 * Wraps a native single-file playback library: Start stops any current playback and starts the
 * given file, IsFinished polls the library, and Close stops playback. The m_isPlaying flag records
 * whether a native playback is open and gates every native call except GetFileLength, so A180Close
 * runs once per Start whether playback ends through Close or through TimerProc detecting
 * completion.
 */
using System;
using System.Runtime.InteropServices;

namespace A18Codec_NS
{
    class A18Player
    {
        [DllImport("A180PlayAudio.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern int A180Playback([MarshalAs(UnmanagedType.LPStr)] String a180file);

        [DllImport("A180PlayAudio.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern void A180Close();

        [DllImport("A180PlayAudio.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern int A180IsPlayFinished();

        [DllImport("A180PlayAudio.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        static extern int A180FileLength([MarshalAs(UnmanagedType.LPStr)] String a180file);

        System.Threading.Timer m_timer = null;
        bool m_isPlaying = false;

        public A18Player()
        {

        }

        public static int GetFileLength(string a18file)
        {
            return A180FileLength(a18file);
        }

        public int Start(string A180file)
        {
            Close();
            
            int retVal = A180Playback(A180file);
            // The flag is set whatever A180Playback returns, so callers must check retVal
            // themselves.
            m_isPlaying = true;
            return retVal;
        }

        private void TimerProc(object state)
        {
            if (m_isPlaying)
            {
                if (A180IsPlayFinished() > 0)
                {
                    A180Close();
                    m_isPlaying = false;
                }
            }
        }

        public bool IsFinished()
        {
            if (m_isPlaying) {
                return (A180IsPlayFinished() > 0);
            }
            // With no active playback, whether before Start or after Close, this reports false
            // rather than finished.
            return false;
        }

        public void Close()
        {
            if (m_isPlaying) {
                if (m_timer != null) m_timer.Dispose();
                A180Close();
                m_isPlaying = false;
            }
        }
    }
}
