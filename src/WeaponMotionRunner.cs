/*
 * Base for running one weapon motion on a WeaponActor. Init binds the actor and motion model,
 * SetInput records the input and the actor's facing, and OnExecute resets the timing index.
 * Subclasses then advance time and react to events. Each hit or generic timing event uses the next
 * entry of Model.timings in order, and hit events also spawn motion effects at the computed action
 * point. BuildTimingDamage turns the current timing into a Damage, and the extension method spawns
 * weapon hit objects.
 */
using System;
using UnityEngine;

namespace Evnonex
{
    // 무기 모션 시전.
    public abstract class WeaponMotionRunner : ClosableBase, IMotionActionRunner
    {
        public WeaponActor Actor { get; protected set; }

        public WeaponLiveModel WeaponLiveModel { get { return Actor.WeaponLiveModel; } }

        public WeaponMotionModel Model { get; protected set; }

        public InputInfo ExecuteContext { get; protected set; }

        public bool IsRunning { get; protected set; }

        protected int timingIndex;

        protected ActionPointInfo actPointInfo;

        /// <summary>
        /// Gives 0 for input that is not a charge. A charge gives at least 1, so chargeLevel 0
        /// gives 1 and 3 gives 3. BuildTimingDamage uses this value minus 1 as the index into
        /// chargeDamages.
        /// </summary>
        public int ChargingLevel
        {
            get
            {
                return ExecuteContext.type != ComboInputTypes.CHARGE ? 0 : Math.Max(1, ExecuteContext.chargeLevel);
            }
        }

        /// <summary>
        /// Stops with motion_finished set to false before clearing Model and Actor, so the subclass
        /// cleanup can still use them.
        /// </summary>
        protected override void DoClose()
        {
            OnStopExecution(false);

            Model = null;
            Actor = null;
        }

        public void Init(WeaponActor actor, WeaponMotionModel model)
        {
            IsRunning = false;

            Actor = actor;
            Model = model;

            DoInit();
        }

        protected abstract void DoInit();

        /// <summary>
        /// The action point's direction starts as the actor's facing at input time.
        /// GetActionDirectionAndPoint may change it on each hit event.
        /// </summary>
        public void SetInput(InputInfo context)
        {
            ExecuteContext = context;

            this.actPointInfo = new ActionPointInfo
            {
                direction = Actor.LookDirection
            };
        }

        public void OnExecute()
        {
            timingIndex = 0;
            IsRunning = true;
        }

        public abstract void ExecutionUpdateTime(float delta);

        // motion_finished는 모션 완수. 모션이 끝까지 돌았는가?
        public void OnStopExecution(bool motion_finished)
        {
            // The subclass cleanup runs while IsRunning is still true.
            InternalStopExecution(motion_finished);
            IsRunning = false;
        }

        protected abstract void InternalStopExecution(bool motion_finished);

        /// <summary>
        /// timingIndex must stay below the timings count. Each timing event adds one, so a motion
        /// with N timings supports N events after OnExecute, and indexing past the end throws.
        /// </summary>
        public MotionTimingModel CurrentTiming { get { return Model.timings[timingIndex]; } }

        /// <summary>
        /// The index is advanced last, so the effect spawn and InternalHandleHitEvent both still
        /// see this event's timing as CurrentTiming.
        /// </summary>
        public void Handle_TimingHitEventTriggered(TimingEventData.Info info, MotionVar vars)
        {
            MotionTimingModel timing_data = CurrentTiming;

            GetActionDirectionAndPoint(info, vars, ref actPointInfo);

            MotionFxRunner.Spawn(timing_data, Actor, ref actPointInfo);

            InternalHandleHitEvent(info, vars);
            timingIndex++;
        }

        protected abstract void InternalHandleHitEvent(TimingEventData.Info info, MotionVar vars);

        public virtual void GetActionDirectionAndPoint(TimingEventData.Info info, MotionVar vars, ref ActionPointInfo result)
        {
            Actor.GetActionDirectionAndPoint(info.flag, ref result);
        }

        public void Handle_TimingGenericEventTriggered(TimingEventData.Info info, MotionVar vars)
        {
            InternalHandleGenericEvent(info, vars);
            timingIndex++;
        }

        protected abstract void InternalHandleGenericEvent(TimingEventData.Info info, MotionVar vars);

        public abstract void Handle_MotionStateChanged(ActionMotionStates oldvalue, ActionMotionStates newvalue);

        public virtual void Handle_AniClipEvent(AnimationEvent e)
        {

        }
        /// <summary>
        /// With a weapon hit override, a charged input takes its ChargedHitPath first, then the
        /// timing's pathHit, then the override's NormalHitPath. Without an override, the timing's
        /// pathHit comes first, then the run model's charged path for charge input, then its
        /// NormalHitPath.
        /// </summary>
        internal AssetPath GetHitPath(WeaponLiveModel wmodel, IChargeableMotionModel runmodel, MotionTimingModel timing)
        {
            AssetPath hit_path = null;
            if (wmodel.baseModel.hitOverride != null)
            {
                hit_path = ExecuteContext.type == ComboInputTypes.CHARGE ? wmodel.baseModel.hitOverride.ChargedHitPath : null;
                if (hit_path == null)
                    hit_path = timing.damage.pathHit ?? wmodel.baseModel.hitOverride.NormalHitPath;
            }
            else
            {
                hit_path = timing.damage.pathHit;
                if (hit_path == null)
                {
                    hit_path = ExecuteContext.type == ComboInputTypes.CHARGE ? runmodel.ChargedHitPath : null;
                    if (hit_path == null)
                        hit_path = runmodel.NormalHitPath;
                }
            }
            return hit_path;
        }

        public UnityEngine.Playables.PlayableAsset MotionAsset
        {
            get { return Model.pathMotionAsset.LoadAssetNow<UnityEngine.Playables.PlayableAsset>(); }
        }

        public float MovingScale { get { return Model.movingScale; } }

        public Damage BuildTimingDamage()
        {
            return BuildTimingDamage(Actor.WeaponView.Direction, null);
        }

        public Damage BuildTimingDamage(Vector2 dir, DamageModel dmodel = null)
        {
            // For example, attack 10 plus weapon 20 is 30 (about 10 if the weapon is broken). A
            // timing scale of 1.5 gives 45, and charge level 2 with chargeDamages[1] of 1.2 gives
            // 54. Heroes then apply ChargeAttackScale to every hit, charged or not, and may
            // multiply by the critical scale. Low stamina multiplies the result by 0.333.
            WeaponArtsModel artsmodel = Actor.WeaponLiveModel.baseModel.artsProxy.Value;

            float damage = Actor.LiveModel.AttackPower + Actor.WeaponLiveModel.AttackPower;
            if (Actor.WeaponLiveModel.EnduranceState.Value == WeaponEnduranceStates.BREAK)
                damage *= .333f;
            MotionTimingModel timing = CurrentTiming;

            // Damage 생성//
            Damage dmg = dmodel != null ? BattleHelper.BuildDamage(dmodel, this.Actor) : BattleHelper.BuildDamage(timing.damage, this.Actor);
            dmg.amount = damage * timing.damage.scale;
            // Physic 효과//
            dmg.AddEffect(PhysicDamageEffect.Claim(
                artsmodel.GetToughReduction() * timing.toughReductionScale,
                dir * (WeaponModel.GetHitPushPower(Actor.WeaponLiveModel.PushGrade) * timing.pushScale),
                0));
            float charge_scale = ExecuteContext.type == ComboInputTypes.CHARGE ? WeaponLiveModel.ChargeArts.chargeDamages[ChargingLevel - 1] : 1f;
            if (Actor.IsHero)
                charge_scale *= Actor.HeroLiveModel.ChargeAttackScale;

            dmg.amount *= charge_scale;

            // 크리티컬
            if (Actor.IsHero)
            {
                float critical_rate = Actor.HeroLiveModel.CriticalRate;
                float critical_scale = Actor.HeroLiveModel.CriticalDamageScale;
                // For a rate of 0.25, about one hit in four is critical, and a rate of 1 or more
                // always crits.
                if (UnityEngine.Random.Range(0f, 1f) <= critical_rate)
                {
                    dmg.amount *= critical_scale;
                    dmg.isCritical = true;
                }
            }

            // 조건부 데미지//
            // 월드 효과//
            if (!ExecuteContext.enoughStamina)
                dmg.amount *= .333f;

            // cdamageTypes and cdamageAmounts are read as parallel arrays by index. NULL entries
            // are skipped, and amounts are taken as stored, with no scaling.
            WeaponTableData weapon_table_data = VkDB.weaponTable[Actor.WeaponLiveModel.baseModel.GetDbKey()];
            for (int i = 0, count = weapon_table_data.cdamageTypes.Length; i < count; ++i)
            {
                ConditionTypes type = weapon_table_data.cdamageTypes[i];
                if (type == ConditionTypes.NULL) continue;
                dmg.conditionDamages.Add(new ConditionDamageData()
                {
                    type = type,
                    amount = weapon_table_data.cdamageAmounts[i]
                });
            }
            dmg.AddEffect(WorldEffect.Claim(true, true));
            dmg.direction = dir;
            // The hero buff and weapon runner hooks run last, so they see the final amount,
            // effects and direction.
            if (this.Actor.IsHero)
            {

                this.Actor.HeroBuffOwner.OnWeaponDamageCreated(dmg);
                this.Actor.WeaponRunner?.OnWeaponDamageCreated(dmg);
            }
            return dmg;
        }
    }

    public static class WeaponMotionRunnerExtension
    {
        /// <summary>
        /// attach parents the hit to the actor, otherwise it goes under the stage projectile node.
        /// The hit is rotated to face dir, and resizing and scaling apply only if those components
        /// exist. The prefab must carry a BattleEntity, whose side is copied from the actor. The
        /// returned T is null if the object has no such component.
        /// </summary>
        public static T NewWeaponHit<T>(this WeaponActor actor, AssetPath path, Vector2 pos, Vector2 dir, bool attach, BattleEntityFlags entity_flags)
        {
            KyExtension.DLog(string.Format("[NewWeaponHit] {0}", path));
            GameObject go = path.NewNow(attach ? actor.transform : Stage.Shared.NodeProjectile, pos);
            go.transform.SetRotation2D(dir);
            IWeaponHitResizer resizer = go.GetComponent<IWeaponHitResizer>();
            resizer?.Resize(actor.WeaponView, 1f);

            IScaleOwner so = go.GetComponent<IScaleOwner>();
            so?.UpdateScaleNow(true);

            BattleEntity entity = go.GetComponent<BattleEntity>();
            entity.entityInfo.Set(actor.EntityInfo.side, entity_flags);

            return go.GetComponent<T>();
        }
    }
}
