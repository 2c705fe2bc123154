/*
 * Drives the player HUD: an HP gauge with a delayed damage trail, a stamina bar and an SP bar.
 * Init binds a hero, subscribes to its HP-changed and damaged events, sets up each bar, then
 * starts a late-update loop that refreshes HP, stamina and SP every frame. Each damage event
 * starts a separate scheduled routine. That routine shows the trailing bar at the old HP, waits,
 * then slides it down to the new value. DoClose invalidates both scheduled handles and
 * unsubscribes from the hero before dropping its references.
 */
namespace Evnonex
{
    using System;
    using System.Collections;
    using TMPro;
    using Evnonex.AiHero;
    using Sirenix.OdinInspector;
    using UnityEngine;
    using UnityEngine.UI;
    public class PlayerUi : MonoBehaviourSingleton<PlayerUi>
    {
        [BoxGroup("hp")]
        public SmoothImageFill hpBarInstant;
        [BoxGroup("hp")]
        public SmoothImageFill hpBarDelay;
        [BoxGroup("hp")]
        public Image hpBarBg;
        [BoxGroup("hp")]
        public TMP_Text tHpInfo;
        /// <summary>
        /// Image of the delayed bar, fetched once in InitHp and enabled only while a damage trail
        /// is animating.
        /// </summary>
        private Image hpBarDelayImage;

        [BoxGroup("stamina")]
        public SmoothImageFill staminaBar;
        [BoxGroup("stamina")]
        public TMP_Text tStaminaInfo;
        [BoxGroup("stamina")]
        public Gradient staminaGradient;

        [BoxGroup("sp")]
        public SmoothImageFill spBar;
        [BoxGroup("sp")]
        public TMP_Text tSpInfo;

        [HideInInspector]
        public WeaponActor cachedPlayerHero;
        private Scheduler.UpdateHandle handleUpdate;
        public PlayerHeroAi playerAi
        {
            get
            {
                return cachedPlayerHero.WeaponActorAi as PlayerHeroAi;
            }
        }

        /// <summary>
        /// HP that fills the whole gauge; a hero with less max HP gets a proportionally shorter
        /// gauge.
        /// </summary>
        public const float kGAUGE_MAX_HP_AMOUNT = 500;
        /// <summary>
        /// Fraction of the full bar length the gauge occupies, shared by the instant and delayed
        /// bars so both use the same scale.
        /// </summary>
        private float hpGaugeMax = 1f;

        protected override void DoClose()
        {
            this.handleDelayHpDamage.Invalidate();
            this.handleUpdate.Invalidate();

            if (cachedPlayerHero != null)
            {
                cachedPlayerHero.Hp.HpCurrentChanged -= Hero_HpCurrentChanged;
                cachedPlayerHero.Hp.Damaged -= Hero_Damaged;
            }
            cachedPlayerHero = null;

            this.hpBarInstant = null;
            this.hpBarDelay = null;
            this.hpBarBg = null;
            this.tHpInfo = null;
            this.staminaBar = null;
            this.tStaminaInfo = null;
            this.spBar = null;
            this.tSpInfo = null;

            base.DoClose();
        }
        /// <summary>
        /// The hero reference is replaced on every call, but subscriptions, bar setup and the
        /// update loop happen only on the first call, while IsInitialized is still false.
        /// </summary>
        public void Init(WeaponActor hero)
        {
            this.cachedPlayerHero = hero;

            if (IsInitialized)
            {
                return;
            }
            IsInitialized = true;

            // Removing each handler before adding it keeps a handler from being attached twice.
            cachedPlayerHero.Hp.HpCurrentChanged -= Hero_HpCurrentChanged;
            cachedPlayerHero.Hp.HpCurrentChanged += Hero_HpCurrentChanged;

            cachedPlayerHero.Hp.Damaged -= Hero_Damaged;
            cachedPlayerHero.Hp.Damaged += Hero_Damaged;

            /* hp */
            InitHp();

            /* stamina */
            InitStamina();

            /* sp */
            InitSp();

            // The handle is stored so DoClose can stop the loop.
            ScheduleExtension.StartSchedulerLateUpdate(CO_Update(), ref handleUpdate);
        }

        private IEnumerator CO_Update()
        {
            while (true)
            {
                // An exception in one frame's refresh is swallowed and the loop carries on next
                // frame; a throw in UpdateHpBarInstant skips that frame's stamina and SP update.
                try
                {
                    UpdateHpBarInstant();
                    UpdateStamina();
                    UpdateSp();
                }
                catch (Exception)
                {
                    // ignored
                }

                yield return null;
            }
        }

        private void InitHp()
        {
            // The delayed bar must carry an Image; it stays hidden until the first damage event.
            this.hpBarDelayImage = this.hpBarDelay.GetComponent<Image>();
            this.UpdateHpBarInstant();
            this.hpBarDelayImage.enabled = false;
        }

        private void UpdateHpBarInstant()
        {
            HpUnit model = this.cachedPlayerHero.Hp;

            // Example: HpMax 250 gives hpGaugeMax 0.5, so the background covers half the bar, and
            // HpCurrent 100 fills the instant bar to 100/250*0.5 = 0.2; any HpMax of 500 or more
            // uses the full length.
            if (model.HpMax >= kGAUGE_MAX_HP_AMOUNT)
            {
                hpGaugeMax = 1;
            }
            else
            {
                hpGaugeMax = model.HpMax/kGAUGE_MAX_HP_AMOUNT;
            }

            this.hpBarBg.fillAmount = hpGaugeMax;
            this.hpBarInstant.SetImmediately(model.HpCurrent / model.HpMax * hpGaugeMax);
            this.tHpInfo.text = $"{(int)model.HpCurrent}/{(int)model.HpMax}";
        }

        private void Hero_HpCurrentChanged(HpUnit hp, float old, float cur)
        {
            this.UpdateHpBarInstant();
        }

        private void Hero_Damaged(HpUnit hp, float amount)
        {
            // The pre-hit value is current HP plus the damage amount: with current 60 and amount
            // 40 the trail starts at 100 and later slides to 60.
            float prev_hp = hp.HpCurrent + amount;
            float new_hp = hp.HpCurrent;
            ScheduleExtension.StartSchedulerUpdate(this.CO_DelayHpDamage(prev_hp, new_hp), ref this.handleDelayHpDamage);
        }

        private const string kPATH = "UI/PlayerHeroUI";
        private Scheduler.UpdateHandle handleDelayHpDamage;

        /// <summary>
        /// Snaps the trail to the pre-hit HP, holds it for 0.7 scaled seconds, then sets a
        /// smoothing speed and target and waits until the fill approximately reaches that target.
        /// After that it hides the trail and invalidates its own handle.
        /// </summary>
        private IEnumerator CO_DelayHpDamage(float prev_hp, float new_hp)
        {
            hpBarDelayImage.enabled = true;
            HpUnit model = this.cachedPlayerHero.Hp;
            hpBarDelay.SetImmediately(prev_hp / model.HpMax * hpGaugeMax);

            yield return ScheduleExtension.WaitScaledSec(0.7f);

            hpBarDelay.smooth = 10f;
            hpBarDelay.targetValue = new_hp / model.HpMax * hpGaugeMax;
            yield return ScheduleExtension.WaitUntil(this, () => Mathf.Approximately(hpBarDelay.targetValue, hpBarDelay.CachedImage.fillAmount));

            hpBarDelayImage.enabled = false;

            this.handleDelayHpDamage.Invalidate();
        }

        /// <summary>
        /// Assigns the colour gradient and starts the bar full before the first target is set.
        /// </summary>
        private void InitStamina()
        {
            this.staminaBar.colorGradient = this.staminaGradient;
            this.staminaBar.SetImmediately(1f);
            this.UpdateStamina();
        }
        private void UpdateStamina()
        {
            this.tStaminaInfo.text = $"{(int)this.cachedPlayerHero.Stamina.current}";
            // Uses the smoothed targetValue, unlike SP and HP, which snap; current 30 of max 100
            // gives 0.3.
            this.staminaBar.targetValue = this.cachedPlayerHero.Stamina.current / (float)this.cachedPlayerHero.Stamina.max;
        }
        private void InitSp()
        {
            this.spBar.SetImmediately(0f);
        }

        private void UpdateSp()
        {
            // SP comes from PlayerHeroAi.Shared rather than the cached hero; nothing updates while
            // it is null.
            PlayerHeroAi playerAi = PlayerHeroAi.Shared;
            if (playerAi == null)
            {
                return;
            }

            this.tSpInfo.text = $"{(int)playerAi.LiveModel.SpCurrent}";
            this.spBar.SetImmediately(playerAi.LiveModel.SpCurrent / playerAi.LiveModel.SpMax);
        }

        /// <summary>
        /// Destroy() runs first. Afterwards, if Shared is null, a new instance is loaded from
        /// kPATH, its Canvas is bound to the UI camera, and its RectTransform is passed to
        /// SetStretchFull.
        /// </summary>
        public static PlayerUi GetOrCreate()
        {
            Destroy();
            if (Shared == null)
            {
                var inst = kPATH.NewResourceGameObjectAsset<PlayerUi>();

                inst.GetComponent<Canvas>().worldCamera = UiCamera.Shared.Camera;
                var t = Shared.transform as RectTransform;
                t.SetStretchFull();
            }
            return Shared;
        }
    }
}
