// Stand-in for the system audio helper that reads and sets the master volume and mute of the
// default output device (Windows Core Audio). It can't be had here, so it holds the volume
// (0.0 to 1.0) and the mute state in memory and hands back what it was last given.
namespace WOSI.Utilities
{
    public static class SoundUtils
    {
        // Full volume, not muted, until told otherwise.
        private static float m_fVolume = 1.0f;
        private static bool m_bMute = false;

        public static float GetVolume()
        {
            return m_fVolume;
        }

        public static void Volume(float volume)
        {
            m_fVolume = volume;
        }

        public static bool GetMute()
        {
            return m_bMute;
        }

        public static void Mute(bool mute)
        {
            m_bMute = mute;
        }
    }
}
