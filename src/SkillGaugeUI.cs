/*
 * Shows the player's skill charge as an image fill and turns a button press into a skill use.
 * Start hooks the button and starts a per-frame routine that reads the charge from
 * PlayerHeroAi.Shared, sets the fill and switches colour when full. OnDestroy stops that routine.
 */
namespace Evnonex
{
    using System.Collections;
    using Evnonex.AiHero;
    using Sirenix.OdinInspector;
    using UnityEngine;
    using UnityEngine.UI;

    public class SkillGaugeUI : SerializedMonoBehaviour
    {
        public Color fillNormal;
        public Color fillFull;
        public Image gaugeFill;

        /// <summary>
        /// Fetched in Awake so Start can attach the click listener; the GameObject needs a Button
        /// component.
        /// </summary>
        private Button btnGauge;
        private Scheduler.UpdateHandle handleUpdate;

        private void Awake()
        {
            btnGauge = GetComponent<Button>();
        }

        private void OnDestroy()
        {
            handleUpdate.Invalidate();
            gaugeFill = null;
            btnGauge = null;
        }

        private void Start()
        {
            btnGauge.onClick.AddListener(Handle_Click);
            ScheduleExtension.StartSchedulerUpdate(CO_Update(), ref handleUpdate);
        }

        private IEnumerator CO_Update()
        {
            while (true)
            {
                UpdateGauge();
                yield return null;
            }
        }

        private void UpdateGauge()
        {
            PlayerHeroAi playerAi = PlayerHeroAi.Shared;

            if (playerAi == null)
            {
                return;
            }

            // SkillCurrent 30 of SkillMax 60 gives 0.5 and the normal colour. Unity's Image clamps
            // fillAmount to 0..1, so any charge at or above max shows fillFull.
            gaugeFill.fillAmount = playerAi.LiveModel.SkillCurrent/playerAi.LiveModel.SkillMax;

            if (gaugeFill.fillAmount < 1f)
            {
                gaugeFill.color = fillNormal;
            }
            else
            {
                gaugeFill.color = fillFull;
            }
        }

        private void Handle_Click()
        {
            PlayerHeroAi playerAi = PlayerHeroAi.Shared;
            if (playerAi == null)
            {
                return;
            }

            // Clicks are ignored unless the gauge is usable.
            if (playerAi.IsUseableSkillGauge)
            {
                playerAi.RunSkill();
            }
        }
    }
}
