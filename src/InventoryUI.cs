/*
 * Creates the potion UI from a resource prefab on first request and points its canvas at the UI
 * camera. Each frame it copies the player hero's potion count into the label and button, and
 * clicks spend potions through the hero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Evnonex.AiHero;

namespace Evnonex
{
    /// <summary>
    /// The battle potion button: shows the hero's potion count, and a tap drinks one while any
    /// is left.
    /// </summary>
    public class InventoryUI : MonoBehaviourSingleton<InventoryUI>
    {
        private const string kPATH = "UI/InventoryUI";

        public Button btnPotion;
        public TMP_Text tPotionCount;

        void Start()
        {
            btnPotion.onClick.AddListener(Handle_PotionClicked);
        }

        /// <summary>
        /// Listeners come off before the references are dropped, while the button can still be
        /// reached.
        /// </summary>
        protected override void DoClose()
        {
            btnPotion?.onClick.RemoveAllListeners();
            btnPotion = null;
            tPotionCount = null;
            base.DoClose();
        }

        public static InventoryUI GetOrCreate()
        {
            if (Shared == null)
            {
                // Shared is returned after this, so the new instance must register itself as
                // Shared when it is created.
                var inst = kPATH.NewResourceGameObjectAsset<InventoryUI>();
                inst.GetComponent<Canvas>().worldCamera = UiCamera.Shared.Camera;
            }
            return Shared;
        }

        void Update()
        {
            var hero = PlayerHeroAi.Shared;
            if (hero == null) return;

            tPotionCount.text = $"{hero.PotionCount}";
            btnPotion.interactable = hero.PotionCount > 0;
        }

        void Handle_PotionClicked()
        {
            var hero = PlayerHeroAi.Shared;
            if (hero == null) return;

            // OnConsumePotion runs only when a potion was actually taken.
            if (hero.TryConsumePotion())
            {
                hero.OnConsumePotion();
            }
        }
    }
}
