/*
 * Sets the localized raid hero title once the IInitializable above it has finished initializing,
 * then marks itself initialized so that child panels waiting on it can go on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;
using DarkTonic.MasterAudio;
using UnityAsync;

namespace Evnonex
{
    public class HomeRaidHeroUI : SerializedMonoBehaviour, IInitializable
    {
        public TMP_Text tTitle;

        public bool IsInitialized { get; protected set; } = false;

        void OnDestroy()
        {
            tTitle = null;
        }

        void Start()
        {
            Init();
        }

        async void Init()
        {
            if (IsInitialized) return;

            var pre_init = transform.GetComponentInParentExcludeSelf<IInitializable>();
            if (pre_init != null)
            {
                await Await.Until(() => pre_init.IsInitialized);
            }
            
            tTitle.text = "HERO.UI.RAID.TITLE".ToLocalized();
            IsInitialized = true;
        }
    }
}
