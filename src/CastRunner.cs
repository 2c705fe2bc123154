/*
 * Base for cast runners bound to a caster and a CastModel. Init stores both and then calls DoInit,
 * so subclasses can read them there, and DoClose drops both references.
 */
using UnityEngine;

namespace Evnonex
{
    

    public abstract class CastRunner : ClosableBase
    {
        public BattleActor Caster { get; protected set; }
        public CastModel Model { get; protected set; }
        protected override void DoClose() {
            Caster = null;
            Model = null;
        }

        public void Init(BattleActor caster, CastModel model) {
            Caster = caster;
            Model = model;
            DoInit();
        }

        protected abstract void DoInit();
        protected abstract Damage BuildDamage();
        public abstract void Execute(Vector2 dir);
    }
}
