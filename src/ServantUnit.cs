using Evnonex.AiHero;
using UnityEngine;

namespace Evnonex {
    /// <summary>
    /// A servant, beside its actor: made from its model's prefab, its actor started with the
    /// battle AI or the selection (preview) AI, and joined to or parted from a hero's followers.
    /// </summary>
    public class ServantUnit : ClosableMonoBehaviour {
        public BattleActor Actor { get; protected set; }
        public ServantLiveModel LiveModel { get; protected set; }
        public ServantAI ServantAi { get { return Actor.AiRunner as ServantAI; } }

        protected override void Awake() {
            base.Awake();
            Actor = GetComponent<BattleActor>();
        }

        /// <summary>
        /// A servant for battle, from a saved instance.
        /// </summary>
        public static ServantUnit Create(ServantInstanceModel imodel) {
            var lmodel = new ServantLiveModel();
            lmodel.Load(imodel);
            var unit = New(lmodel);
            unit.Actor.StartAi<ServantAI>();
            return unit;
        }

        /// <summary>
        /// A servant shown in the home menus.
        /// </summary>
        public static ServantUnit CreateWithSelectAi(ServantLiveModel lmodel) {
            var unit = New(lmodel);
            unit.Actor.StartAi<ServantSelectAI>();
            return unit;
        }

        static ServantUnit New(ServantLiveModel lmodel) {
            var unit = lmodel.baseModel.pathAsset.NewNow<ServantUnit>();
            unit.LiveModel = lmodel;
            unit.Actor.Init(lmodel);
            unit.Actor.Run();
            return unit;
        }

        /// <summary>
        /// The servant starts in the hero's serial follow line, facing where the hero faces.
        /// </summary>
        public void OnHeroFollowBegan(PlayerHeroAi hero) {
            Actor.Formation(false);
            Actor.Look(hero.WeaponActor.LookDirection, true);
        }

        public void OnHeroFollowEnded(PlayerHeroAi hero) {
            Actor.FollowTarget = null;
            Actor.Formation(false);
            Actor.CachedMovingUnit.StopMoving();
        }

        protected override void DoClose() {
            LiveModel = null;
            Actor = null;
        }
    }
}
