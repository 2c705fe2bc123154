/*
 * Plays the Ok sound and opens the store screen on the shared home UI.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

namespace Evnonex
{
    public class HomePurchaseAskDelegater
    {
        public static void ShowAsk()
        {
            MasterAudio.PlaySoundAndForget("Ok");
            MonoBehaviourSingleton<HomeUI>.Shared.Show_Store();
        }
    }
}
