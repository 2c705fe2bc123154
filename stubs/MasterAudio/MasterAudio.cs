// Stand-in for DarkTonic.MasterAudio.MasterAudio (Master Audio plug-in): the scene's sound
// manager. It plays no sound; it keeps the playlist state the calls change.
using System;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudio : MonoBehaviour
    {
        static MasterAudio instance;
        static float playlistMasterVolume = 1f;

        [NonSerialized] string currentPlaylist;
        [NonSerialized] float playlistVolume = 1f;
        [NonSerialized] float fadeFrom;
        [NonSerialized] float fadeTo;
        [NonSerialized] float fadeDuration;
        [NonSerialized] float fadeElapsed;
        [NonSerialized] bool fading;

        /// The scene's Master Audio, or null when there is none.
        public static MasterAudio Instance
        {
            get
            {
                if (instance == null) { instance = FindObjectOfType<MasterAudio>(); }
                return instance;
            }
        }

        void Awake()
        {
            if (instance == null) { instance = this; }
        }

        /// Plays a one-shot sound of the named group; false when nothing would be heard (no Master
        /// Audio in the scene, no group name, no volume, or the mixer muted).
        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f)
        {
            MasterAudio ma = Instance;
            bool heard = ma != null && !string.IsNullOrEmpty(sType) && volumePercentage > 0f && !PersistentAudioSettings.MixerMuted;
            if (heard) { SoundsHeardForTest++; }
            return heard;
        }

        /// Test-only: how many one-shot sounds would have been heard, as a player's ears would tell.
        public static int SoundsHeardForTest { get; private set; }

        public static void StartPlaylist(string playlistName)
        {
            MasterAudio ma = Instance;
            if (ma == null) { return; }
            ma.currentPlaylist = playlistName;
        }

        public static void StopPlaylist()
        {
            MasterAudio ma = Instance;
            if (ma == null) { return; }
            ma.currentPlaylist = null;
        }

        /// Moves the playlist volume to targetVolume over fadeTime seconds of real time; at once
        /// when fadeTime is 0.
        public static void FadePlaylistToVolume(float targetVolume, float fadeTime)
        {
            MasterAudio ma = Instance;
            if (ma == null) { return; }
            targetVolume = Mathf.Clamp(targetVolume, 0f, 1f);
            if (fadeTime <= 0f)
            {
                ma.fading = false;
                ma.playlistVolume = targetVolume;
                return;
            }
            ma.fadeFrom = ma.playlistVolume;
            ma.fadeTo = targetVolume;
            ma.fadeDuration = fadeTime;
            ma.fadeElapsed = 0f;
            ma.fading = true;
        }

        /// The volume every playlist is multiplied by, 0 to 1.
        public static float PlaylistMasterVolume
        {
            get { return playlistMasterVolume; }
            set { playlistMasterVolume = Mathf.Clamp(value, 0f, 1f); }
        }

        void Update()
        {
            if (!fading) { return; }
            fadeElapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp(fadeElapsed / fadeDuration, 0f, 1f);
            playlistVolume = fadeFrom + (fadeTo - fadeFrom) * t;
            if (t >= 1f) { fading = false; }
        }

        void OnDestroy()
        {
            if (instance == this) { instance = null; }
        }
    }
}
