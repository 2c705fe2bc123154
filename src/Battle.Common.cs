/*
 * Animator hashes used in battle, each computed once from its name by KyExtension.AnimatorHash
 * when AniKey is first used, so callers can compare ints instead of strings.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace Evnonex
{
    public static class AniKey
    {
        public static readonly int kMOVE_HASH = KyExtension.AnimatorHash("move");
        public static readonly int kEVASION_HASH = KyExtension.AnimatorHash("evasion");

        public static readonly int kKO_HASH = KyExtension.AnimatorHash("ko");
        public static readonly int kROLL_HASH = KyExtension.AnimatorHash("roll");
        public static readonly int kDAZY_HASH = KyExtension.AnimatorHash("dazy");
        public static readonly int kFLOAT_MOVE_SPEED = KyExtension.AnimatorHash("move-speed");
    }
}
