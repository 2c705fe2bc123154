/*
 * Drives a hero upgrade panel with five stat rows (HP, attack, stamina, aim, SP). Each row shows
 * the current stat, the gain at the next level, a level bar, and either a priced level-up button
 * or a mastered badge. Start runs Init, which waits for any IInitializable ancestor, wires the
 * five click handlers and then sets IsInitialized. UpdateInfo waits on that flag, stores the
 * HeroLiveModel and refreshes every row, caching each row's price in its StatGroup. A click
 * charges that cached price; on success it raises the level, saves, refreshes and raises
 * DidLevelChanged, and otherwise it opens the purchase prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using DarkTonic.MasterAudio;
using System;
using Sirenix.OdinInspector;
using UnityAsync;
using Keiwando.BigInteger;

namespace Evnonex
{
	public class HomeHeroLevelupUI : SerializedMonoBehaviour
	{
        /// <summary>
        /// Picks which per-stat grade, instance level and leveling-table field GetLevelupStat reads
        /// for a row.
        /// </summary>
        public enum StatTypes
        {
            HP
            , ATK
            , STAMINA
            , AIM
            , SP            
        }

        /// <summary>
        /// StatGroup is a value type, so every method that updates a row takes it by ref. A copy
        /// would drop the writes to cost and to the row's widgets' state.
        /// </summary>
        [System.Serializable]
        public struct StatGroup
        {
            public StatTypes type;
            public TMP_Text tStat;
            public Image imgLevelBar;
            public Button btnLevelup;
            public TMP_Text tLevelupCost;
            public Image imgMastered;
            /// <summary>
            /// This is the price written at the last refresh, and the click handlers charge exactly
            /// this amount. It is only valid after UpdateLevelupCost has run for the current level.
            /// </summary>
            public BigInteger cost;
        }

        [BoxGroup("hp")]
        public StatGroup hpGroup;

        [BoxGroup("atk")]
        public StatGroup atkGroup;

        [BoxGroup("st")]
        public StatGroup stGroup;

        [BoxGroup("aim")]
        public StatGroup aimGroup;

        [BoxGroup("sp")]
        public StatGroup spGroup;

        /// <summary>
        /// Raised only after a paid level-up has been saved and the panel refreshed, so listeners
        /// see the new state.
        /// </summary>
        public event Action DidLevelChanged;

        bool IsInitialized = false;
        bool isLocked;
        /// <summary>
        /// Locking toggles interactable on all five buttons at once. Refreshes only change their
        /// active state, so a lock survives UpdateLevelupCost.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }
            set
            {
                this.isLocked = value;


                hpGroup.btnLevelup.interactable = aimGroup.btnLevelup.interactable = spGroup.btnLevelup.interactable = stGroup.btnLevelup.interactable = atkGroup.btnLevelup.interactable = !this.isLocked;
            }
        }
        HeroLiveModel model;
        /// <summary>
        /// A level at or above this shows the mastered badge. It is also the level-bar divisor, so
        /// level 3 fills 3/10 = 0.3 of the bar.
        /// </summary>
        const int kMAX_LEVEL = 10;
        /// <summary>
        /// These are TextMeshPro rich-text tags that color the next-level gain green in
        /// PrintStatInfo.
        /// </summary>
        const string kUP_STAT_B = "<color=#11C91E>"; // <color=#11C91E>101</color>
        const string kUP_STAT_E = "</color>";

        void OnDestroy()
        {
            this.model = null;
        }

        void Start()
        {
            this.Init();
        }

		async void Init()
		{
            // Init runs from Start as async void. The guard makes a repeat call a no-op, so
            // listeners are never added twice.
            if (this.IsInitialized)
                return;

            IInitializable pre_init = this.GetComponentInParent<IInitializable>();
            // 자신의 부모나 부모의 부모의 .... 오브젝트 중 IInitializable 인터페이스를 구현한 컴포넌트를 찾는다. 
            // 만약 존재한다면 해당 IInitializable 오브젝트의 초기화가 끝날 때까지 기다린다.
            if (pre_init != null)
                await Await.Until(() => pre_init.IsInitialized);

            this.hpGroup.btnLevelup.onClick.AddListener(this.Handle_HpLevelupClick);
            this.atkGroup.btnLevelup.onClick.AddListener(this.Handle_AtkLevelupClick);
            this.stGroup.btnLevelup.onClick.AddListener(this.Handle_StaminaLevelupClick);
            this.aimGroup.btnLevelup.onClick.AddListener(this.Handle_AimLevelupClick);
            this.spGroup.btnLevelup.onClick.AddListener(this.Handle_SpLevelupClick);

            // The flag is set last, so UpdateInfo cannot proceed until every button listener is
            // attached.
            this.IsInitialized = true;
		}

        public async void UpdateInfo(HeroLiveModel model)
        {
            // This lets UpdateInfo be called before Start has run; it resumes once Init has
            // finished.
            await Await.Until(() => this.IsInitialized == true);

            this.model = model;

            this.UpdateLevelupCost();
        }

		void UpdateLevelupCost()
		{
            // Refreshing is skipped until both Init and UpdateInfo have completed.
            if (false == this.IsInitialized || this.model == null)
                return;

            // The cost to go from level n to n+1 is the entry at index n, so a stat at level 0 is
            // priced by entry 0.
            var cost_table = VkDB.levelupCostTable[LevelupCostTypes.HERO];

            var heroInstanceModel = this.model.instanceModel;

            // Each of the five blocks follows the same pattern. Because levels at or above
            // kMAX_LEVEL take the mastered branch, the cost table is only indexed with levels
            // below it.
            if (heroInstanceModel.hpLevel >= kMAX_LEVEL)
                this.ShowMastered( ref this.hpGroup );
            else
                this.ShowLevelupButton( ref this.hpGroup, cost_table[heroInstanceModel.hpLevel].CostScaled, heroInstanceModel.hpLevel );

            if (heroInstanceModel.attackLevel >= kMAX_LEVEL)
                this.ShowMastered( ref this.atkGroup );
            else
                this.ShowLevelupButton( ref this.atkGroup, cost_table[heroInstanceModel.attackLevel].CostScaled, heroInstanceModel.attackLevel );

            if (heroInstanceModel.staminaLevel >= kMAX_LEVEL)
                this.ShowMastered( ref this.stGroup );
            else
                this.ShowLevelupButton( ref this.stGroup, cost_table[heroInstanceModel.staminaLevel].CostScaled, heroInstanceModel.staminaLevel );

            if (heroInstanceModel.aimLevel >= kMAX_LEVEL)
                this.ShowMastered( ref this.aimGroup );
            else
                this.ShowLevelupButton( ref this.aimGroup, cost_table[heroInstanceModel.aimLevel].CostScaled, heroInstanceModel.aimLevel );

            if (heroInstanceModel.spLevel >= kMAX_LEVEL)
                this.ShowMastered( ref this.spGroup );
            else
                this.ShowLevelupButton( ref this.spGroup, cost_table[heroInstanceModel.spLevel].CostScaled, heroInstanceModel.spLevel );
        }

        /// <summary>
        /// cur, levelup 시 향상되는 값을 표시한다
        /// </summary>
        void PrintStatInfo( ref StatGroup g )
        {
            // Without a model there is nothing to read, and the row text is left as it was.
            if (this.model == null)
                return;
                        
            var cost_table = VkDB.levelupCostTable[LevelupCostTypes.HERO];

            var heroInstanceModel = this.model.instanceModel;

            float diff = 0;
            float cur = 0;

            // GetLevelupStat fills cur and returns the gain at the next level. The gain is 0 for a
            // mastered stat.
            diff = this.GetLevelupStat( ref g, out cur );

            // When the gain is zero or negative, including at max level, only the current value is
            // shown.
            if (diff <= 0f)
            {
                g.tStat.text = string.Format("{0}", (int)cur);
            }
            else
            {
                // The current value is truncated to an int, and the gain is shown to one decimal
                // place. For example, cur 120.7 and diff 5 become "120 " followed by the colored
                // "+5.0".
                g.tStat.text = string.Format("{0} {1}+{2:F1}{3}", (int)cur, kUP_STAT_B, diff, kUP_STAT_E);
            }
        }

        /// <summary>
        /// 다음 레벨업 시 변동하는 스탯수치를 대략 계산한다
        /// </summary>
        float GetLevelupStat( ref StatGroup g, out float cur )
        {
            float diff = 0f;
            cur = 0f;

            // The hero's base table entry supplies a grade for each stat. The leveling table is
            // then looked up by that grade and the instance's level for the stat.
            HeroInstanceDbModel heroInstanceModel = this.model.instanceModel;
            string baseKey = this.model.baseModel.GetDbKey();
            HeroTableData heroBaseModel = VkDB.heroTable[baseKey];

            switch (g.type)
            {
            case StatTypes.HP:
                {
                    HeroLevelingData myHeroLvDataCurHp = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeHp, heroInstanceModel.hpLevel );
                    // The current value is read before the max-level check, so a mastered row
                    // still shows its stat.
                    cur = myHeroLvDataCurHp.hp;

                    if (heroInstanceModel.hpLevel >= kMAX_LEVEL)
                        return 0f;

                    HeroLevelingData myHeroLvDataNextHp = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeHp, heroInstanceModel.hpLevel + 1 );
                    diff = myHeroLvDataNextHp.hp - cur;
                }
                break;
            case StatTypes.ATK:
                {
                    HeroLevelingData myHeroLvDataCurAtk = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeAttack, heroInstanceModel.attackLevel );
                    cur = myHeroLvDataCurAtk.attack;

                    if (heroInstanceModel.attackLevel >= kMAX_LEVEL)
                        return 0f;

                    HeroLevelingData myHeroLvDataNextAtk = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeAttack, heroInstanceModel.attackLevel + 1 );
                    diff = myHeroLvDataNextAtk.attack - cur;
                }
                break;
            case StatTypes.STAMINA:
                {
                    HeroLevelingData myHeroLvDataCurSt = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeStamina, heroInstanceModel.staminaLevel );
                    cur = myHeroLvDataCurSt.stamina;

                    if (heroInstanceModel.staminaLevel >= kMAX_LEVEL)
                        return 0f;

                    HeroLevelingData myHeroLvDataNextSt = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeStamina, heroInstanceModel.staminaLevel + 1 );
                    diff = myHeroLvDataNextSt.stamina - cur;
                }
                break;
            case StatTypes.SP:
                {
                    HeroLevelingData myHeroLvDataCurSp = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeSp, heroInstanceModel.spLevel );
                    // For SP, the displayed value and gain come from the spScale field.
                    cur = myHeroLvDataCurSp.spScale;

                    if (heroInstanceModel.spLevel >= kMAX_LEVEL)
                        return 0f;

                    HeroLevelingData myHeroLvDataNextAm = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeSp, heroInstanceModel.spLevel + 1 );
                    diff = myHeroLvDataNextAm.spScale - cur;
                }
                break;
            case StatTypes.AIM:
                {
                    HeroLevelingData myHeroLvDataCurAim = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeAim, heroInstanceModel.aimLevel );
                    // Aim reads aimError, where a lower value is better.
                    cur = myHeroLvDataCurAim.aimError;

                    if (heroInstanceModel.aimLevel >= kMAX_LEVEL)
                    {
                        // On the mastered path, cur is converted for display as well, so both aim
                        // paths show the same scale.
                        cur = HeroLiveModel.GetAimForStatDisplay( cur );
                        return 0f;
                    }

                    HeroLevelingData myHeroLvDataNextAim = VkDB.heroLevelingTable.GetData( heroBaseModel.gradeAim, heroInstanceModel.aimLevel + 1 );
                    // The subtraction is reversed, so a drop in error counts as a gain: going from
                    // 2.0 to 1.5 gives +0.5. The gain stays in raw aimError units, while cur is
                    // converted for display.
                    diff = cur - myHeroLvDataNextAim.aimError;


                    cur = HeroLiveModel.GetAimForStatDisplay( cur );
                }
                break;
            }

            return diff;
        }

        /// <summary>
        /// The button is hidden and the bar is set full. g.cost is not updated, but no handler can
        /// use it while the button is inactive.
        /// </summary>
        void ShowMastered( ref StatGroup g )
        {
            g.btnLevelup.SafeSetActive( false );
            g.imgMastered.SafeSetActive( true );

            g.imgLevelBar.fillAmount = 1f;

            this.PrintStatInfo( ref g );
        }

        /// <summary>
        /// Shows the row's button and hides the mastered badge. The bar fills to level/kMAX_LEVEL.
        /// </summary>
        void ShowLevelupButton( ref StatGroup g, BigInteger cost, int level )
        {
            g.btnLevelup.SafeSetActive( true );
            g.imgMastered.SafeSetActive( false );

            g.tLevelupCost.text = string.Format( "{0:#,##0}", cost );
            g.imgLevelBar.fillAmount = (float)level / (float)kMAX_LEVEL;

            // The price is stored on the row so the click handler charges exactly what was
            // displayed.
            g.cost = cost;

            this.PrintStatInfo( ref g );
        }

        #region UI Events
        /// <summary>
        /// All five handlers follow the same order: pay, raise the level, run DoAfterLevelUp, save,
        /// refresh, notify, then play the sound. If payment fails, nothing changes and the purchase
        /// prompt opens instead.
        /// </summary>
        void Handle_SpLevelupClick()
        {
            var myUserModel = VKGameSystem.Shared.userData;
            if (myUserModel.TryPaySouls( this.spGroup.cost ))
            {
                this.model.instanceModel.spLevel++;
                this.model.instanceModel.DoAfterLevelUp();
                VkDB.SaveInstanceDB( this.model.instanceModel );

                // The refresh comes after the level increment, so the new price is read at the new
                // level, or the mastered badge is shown once the stat reaches kMAX_LEVEL.
                this.UpdateLevelupCost();

                // The event is raised after the refresh, so listeners reading the panel see the
                // updated rows.
                this.DidLevelChanged?.Invoke();
                MasterAudio.PlaySoundAndForget("Purchase");
            }
            else
            {
                HomePurchaseAskDelegater.ShowAsk();
            }
        }

        void Handle_AimLevelupClick()
        {
            var myUserModel = VKGameSystem.Shared.userData;
            if (myUserModel.TryPaySouls(this.aimGroup.cost))
            {
                this.model.instanceModel.aimLevel++;
                this.model.instanceModel.DoAfterLevelUp();
                VkDB.SaveInstanceDB( this.model.instanceModel );

                this.UpdateLevelupCost();

                this.DidLevelChanged?.Invoke();
                MasterAudio.PlaySoundAndForget("Purchase");
            }
            else
            {
                HomePurchaseAskDelegater.ShowAsk();
            }
        }

        void Handle_StaminaLevelupClick()
        {
            var myUserModel = VKGameSystem.Shared.userData;
            if (myUserModel.TryPaySouls(this.stGroup.cost))
            {
                this.model.instanceModel.staminaLevel++;
                this.model.instanceModel.DoAfterLevelUp();
                VkDB.SaveInstanceDB( this.model.instanceModel );

                this.UpdateLevelupCost();

                this.DidLevelChanged?.Invoke();
                MasterAudio.PlaySoundAndForget("Purchase");
            }
            else
            {
                HomePurchaseAskDelegater.ShowAsk();
            }
        }

        void Handle_AtkLevelupClick()
        {
            var myUserModel = VKGameSystem.Shared.userData;
            if (myUserModel.TryPaySouls(this.atkGroup.cost))
            {
                this.model.instanceModel.attackLevel++;
                this.model.instanceModel.DoAfterLevelUp();
                VkDB.SaveInstanceDB( this.model.instanceModel );

                this.UpdateLevelupCost();

                this.DidLevelChanged?.Invoke();
                MasterAudio.PlaySoundAndForget("Purchase");
            }
            else
            {
                HomePurchaseAskDelegater.ShowAsk();
            }
        }

        void Handle_HpLevelupClick()
        {
            var myUserModel = VKGameSystem.Shared.userData;
            if (myUserModel.TryPaySouls(this.hpGroup.cost))
            {
                this.model.instanceModel.hpLevel++;
                this.model.instanceModel.DoAfterLevelUp();
                VkDB.SaveInstanceDB( this.model.instanceModel );

                this.UpdateLevelupCost();

                this.DidLevelChanged?.Invoke();
                MasterAudio.PlaySoundAndForget("Purchase");
            }
            else
            {
                HomePurchaseAskDelegater.ShowAsk();
            }
        }
        #endregion // UI Events
    }
}
