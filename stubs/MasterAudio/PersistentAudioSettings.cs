// Stand-in for DarkTonic.MasterAudio.PersistentAudioSettings (Master Audio plug-in): the player's
// mute choices, kept in PlayerPrefs.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class PersistentAudioSettings
    {
        const string kMUSIC_MUTED_KEY = "MasterAudio.MusicMuted";
        const string kMIXER_MUTED_KEY = "MasterAudio.MixerMuted";

        /// Whether the playlists (music) are muted.
        public static bool MusicMuted
        {
            get { return PlayerPrefs.GetInt(kMUSIC_MUTED_KEY, 0) != 0; }
            set { PlayerPrefs.SetInt(kMUSIC_MUTED_KEY, value ? 1 : 0); }
        }

        /// Whether the sound effects mixer is muted.
        public static bool MixerMuted
        {
            get { return PlayerPrefs.GetInt(kMIXER_MUTED_KEY, 0) != 0; }
            set { PlayerPrefs.SetInt(kMIXER_MUTED_KEY, value ? 1 : 0); }
        }
    }
}
