// Stand-in for EasyMobile.GameServices (Easy Mobile plug-in). Sign-in, leaderboards and saved games
// are services that are not rebuilt here: the user is never signed in, so every sign-in attempt and
// saved-game request fails on a later frame and the leaderboard UI is never shown.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.StandIn;

namespace EasyMobile
{
    public static class GameServices
    {
        sealed class SignedOutUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
            public string id { get { return string.Empty; } }
        }

        static readonly ILocalUser localUser = new SignedOutUser();
        static bool signInPending;

        public static event Action UserLoginSucceeded;
        public static event Action UserLoginFailed;

        public static ILocalUser LocalUser
        {
            get { return localUser; }
        }

        // Game services count as initialized once the user is signed in.
        public static bool IsInitialized()
        {
            return localUser.authenticated;
        }

        public static void Init()
        {
            if (IsInitialized() || signInPending)
            {
                return;
            }
            signInPending = true;
            Engine.Schedule(() => true, () =>
            {
                signInPending = false;
                UserLoginFailed?.Invoke();
            });
        }

        public static void ShowLeaderboardUI(string leaderboardName)
        {
            if (!IsInitialized())
            {
                Debug.Log("EasyMobile: cannot show leaderboard " + leaderboardName + ": the user is not signed in.");
            }
        }

        // Saved games live in the platform's cloud and need a signed-in user, so every request
        // ends with this error on a later frame.
        public static class SavedGames
        {
            const string kNotSignedIn = "The user is not signed in.";

            public static void OpenWithAutomaticConflictResolution(string name, Action<SavedGame, string> callback)
            {
                Engine.Schedule(() => true, () => callback(null, kNotSignedIn));
            }

            public static void WriteSavedGameData(SavedGame savedGame, byte[] data, Action<SavedGame, string> callback)
            {
                Engine.Schedule(() => true, () => callback(savedGame, kNotSignedIn));
            }

            public static void ReadSavedGameData(SavedGame savedGame, Action<SavedGame, byte[], string> callback)
            {
                Engine.Schedule(() => true, () => callback(savedGame, null, kNotSignedIn));
            }

            public static void FetchAllSavedGames(Action<SavedGame[], string> callback)
            {
                Engine.Schedule(() => true, () => callback(null, kNotSignedIn));
            }
        }
    }
}
