/*
 * Maps layer enums to the current stage's node transforms. Both methods read Stage.Shared, so they
 * need a stage that has woken and not yet closed.
 */
using UnityEngine;


namespace Evnonex {
    public static class StageExtension
    {
        public static Transform GetNode(this NodeTypes t) {
            // Values not listed return null.
            switch (t) {
                case NodeTypes.OBJECT:
                    return Stage.Shared.NodeObject;
                case NodeTypes.FX_UNDER:
                    return Stage.Shared.NodeFxUnder;
                case NodeTypes.PROJECTILE:
                    return Stage.Shared.NodeProjectile;
                case NodeTypes.FX_OVER:
                    return Stage.Shared.NodeFxOver;
            }

            return null;
        }

        /// <summary>
        /// The stage node of a layer; valid only while a Stage exists.
        /// </summary>
        public static Transform GetStageNode(this StageLayerTypes t) {
            // Unlike GetNode, any other value falls back to the FX-over node instead of null.
            switch (t) {
                case StageLayerTypes.FX_UNDER:
                    return Stage.Shared.NodeFxUnder;
                case StageLayerTypes.OBJECT:
                    return Stage.Shared.NodeObject;
                case StageLayerTypes.PROJECTILE:
                    return Stage.Shared.NodeProjectile;
                default:
                    return Stage.Shared.NodeFxOver;
            }
        }
    }
}
