/*
 * Shows the raid's soul scale and its cost, and lets the player raise the scale for a soul cost
 * that keeps growing. Init places the witch graphic one sorting order above the parent raid ready
 * canvas. It records the witch's resting position and sets the wobble settings. Each affordable
 * click raises the scale in RaidRunContext and adds to the cost held by HomeRaidReadyManager. It
 * also plays the depth-up animation and shakes the witch around its resting position. The labels
 * are refreshed after every click, whether or not it succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TMPro;
using Sirenix.OdinInspector;

namespace Evnonex
{
    public class HomeRaidDepthUI : SerializedMonoBehaviour
    {
        public Button btnSoulScaleUp;
        public TMP_Text tSoulScaleCost;
        public TMP_Text tSoulScaleHeader;
        public TMP_Text tCurrentSoulScale;

        public SortingGroup grayWitchGroup;
        public Animator grayWitchAni;
        public RectTransform nodeWitch;
        Vector2 witchPos;

        readonly int kDEPTH_UP = KyExtension.AnimatorHash("depth-up");

        bool isInitialized = false;
        Scheduler.UpdateHandle handleWobble;

        /// <summary>
        /// These inspector values are overwritten in Init, so the values set in Init are the ones
        /// in use.
        /// </summary>
        [BoxGroup("wobble")]
        public float power = 10f;
        [BoxGroup("wobble")]
        public float freq = 10f;
        [BoxGroup("wobble")]
        public float duration = 2f;
        [BoxGroup("wobble")]
        public Interpolate.EaseType easeType = Interpolate.EaseType.EaseInCirc;

        void OnDestroy()
        {
            // Stops any wobble still running, so the scheduler does not move a destroyed
            // transform.
            this.handleWobble.Invalidate();

            btnSoulScaleUp = null;
            tSoulScaleCost = null;
            tSoulScaleHeader = null;
            tCurrentSoulScale = null;
            grayWitchGroup = null;
            grayWitchAni = null;
            nodeWitch = null;
        }

        void Start()
        {
            Init();
        }
        
        async void Init()
        {
            if (isInitialized) return;

            var home_raid_ui = GetComponentInParent<HomeRaidReadyUI>();
            grayWitchGroup.sortingOrder = home_raid_ui.canvas.sortingOrder + 1;

            this.nodeWitch.SetLayerAllChildren(CommonConsts.kLAYER_UI);

            btnSoulScaleUp.onClick.AddListener(Handle_SoulScaleupClicked);
            // The resting position is stored once, and every wobble frame offsets from it, so
            // repeated shakes do not drift.
            witchPos = this.nodeWitch.anchoredPosition;

            this.power = 8f;
            this.freq = 3f;
            this.duration = 1f;
            this.easeType = Interpolate.EaseType.Smoothstep;

            UpdateSoulScale();
            isInitialized = true;
        }

        void Handle_SoulScaleupClicked()
        {
            KyExtension.DLog("clicked soul scaleup");

            int up_scale_per_cost = 300;
            var ud = VKGameSystem.Shared.userData;
            // Affordability is tested against the cost after this step, not the current one. For
            // example, at cost 0 the player needs 300 souls and the cost becomes 300, and the next
            // step needs 600. No souls are taken here, only checked.
            if (ud.TestPayableSouls(HomeRaidReadyManager.Shared.soulScaleCost + up_scale_per_cost)) 
            {
                RaidRunContext.Shared.UpSoulScale();
                HomeRaidReadyManager.Shared.soulScaleCost += up_scale_per_cost;
                this.grayWitchAni.SetTrigger(kDEPTH_UP);
                this.CO_Wobble().StartSchedulerUpdate(ref handleWobble);
            }
            else {
                // If the player cannot afford a step, the button stays off for the rest of this
                // panel's life.
                btnSoulScaleUp.interactable = false;
            }
            
            this.UpdateSoulScale();
        }

        void UpdateSoulScale()
        {
            // For example, a scale of 1.5 shows as "x1.5" and a scale of 2 shows as "x2".
            tCurrentSoulScale.text = string.Format("x{0:#.##}", RaidRunContext.Shared.SoulScale);
            tSoulScaleCost.text = string.Format("{0:#,##0}", HomeRaidReadyManager.Shared.soulScaleCost);
        }

        //MARK: - CO ROUTINE
        IEnumerator CO_Wobble()
        {
            var ip = new InterpolationFloat {
                begin = power,
                end = 0f,
                easingFunc = Interpolate.Ease(this.easeType),
            };
            ip.Reset(duration);

            float angle = 0f;
            
            while (!ip.IsFinished)
            {
                angle += Time.deltaTime * 360f * freq;
                var sin = Mathf.Sin(angle * Mathf.Deg2Rad);
                ip.UpdateTime(Time.deltaTime);
                // RandomDirection is called again each frame, so the direction of the shake
                // changes from frame to frame while its size follows the eased sine.
                var offset = this.RandomDirection() * (ip.value * sin);
                this.nodeWitch.anchoredPosition = witchPos + offset;
                yield return null;
            }
        }
    }
}
