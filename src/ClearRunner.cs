/*
 * Drives the clear screen. Once Boot is ready, it plays the reward sound and starts the ending
 * playlist, and it shows the raid's active hero as a UI figure with physics turned off. The
 * continue button loads the home scene at once, while a click anywhere on the component loads it
 * after two scaled seconds.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Evnonex
{
    public class ClearRunner : MonoBehaviour, IPointerClickHandler
    {
        public Button btnContinue;
        public WeaponActor hero;
        Scheduler.UpdateHandle handleLoad;

        /// <summary>
        /// Invalidates any pending delayed load so it cannot change scene after this object is
        /// destroyed, then closes the hero.
        /// </summary>
        void OnDestroy()
        {
            handleLoad.Invalidate();
            if (hero == null)
                return;

            hero.Close();
            hero = null;
        }

        IEnumerator Start()
        {
            if (!Boot.IsReady)
            {
                yield return this.WaitUntil(() => Boot.IsReady);
            }

            if (MasterAudio.Instance != null)
            {
                MasterAudio.StopPlaylist();
                // Restores full playlist volume at once, since the continue handler fades it to
                // zero.
                MasterAudio.FadePlaylistToVolume(1, 0);
                MasterAudio.PlaySoundAndForget("Reward");
                MasterAudio.StartPlaylist("ending");
            }
            btnContinue.onClick.AddListener(Handle_ClickContinue);
            ShowHero();
        }

        void Handle_ClickContinue()
        {
            MasterAudio.FadePlaylistToVolume(0, 0.5f);
            SceneManager.LoadScene("home");
        }

        void ShowHero()
        {
            // The live model is built from the active hero's instance record and its base model,
            // and SetupLiveVars runs before Init uses it.
            var user_data = VKGameSystem.Shared.userData;
            HeroInstanceDbModel hero_instance_model = VkDB.LoadInstanceDB<HeroInstanceDbModel>(user_data.RaidActiveHeroInstanceKey);
            var base_model = hero_instance_model.GetBaseModel<HeroBaseModel>();
            HeroLiveModel hero_model = new HeroLiveModel
            {
                baseModel = base_model,
                instanceModel = hero_instance_model
            };
            hero_model.SetupLiveVars();
            hero.Init(hero_model);
            hero.Look(Vector2.left, true);
            // Draws the hero on the UI sorting layer at order 100 and moves every child to the UI
            // layer, then disables all 2D colliders so the figure takes no part in physics.
            SortingGroup sorting = hero.gameObject.GetComponentInChildren<SortingGroup>();
            sorting.sortingLayerID = CommonConsts.kSORTING_LAYER_ID_UI;
            sorting.sortingOrder = 100;

            TransformExtension.SetLayerAllChildren(hero.transform, CommonConsts.kLAYER_UI);
            Collider2D[] cols = hero.transform.GetComponentsInChildren<Collider2D>();
            foreach (var col in cols)
                col.enabled = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The handle is kept so OnDestroy can invalidate the pending load.
            ScheduleExtension.StartSchedulerUpdate(CO_Load(), ref handleLoad);
        }

        IEnumerator CO_Load()
        {
            yield return ScheduleExtension.WaitScaledSec(2);
            SceneManager.LoadScene("home");
        }
    }
}
