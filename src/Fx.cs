using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Spawns one-shot effects into the stage's FX-over node. Each effect prefab removes itself,
    /// normally through its FxObject.
    /// </summary>
    public static class Fx
    {
        public const string ImpactStarA = "Fx/impact-star-a+fx";
        public const string kBOUNCE = "Fx/bounce+fx";
        public const string kHEAL = "Fx/heal+fx";
        public const string kSPAWNING_SMALL = "Fx/spawning-s+fx";
        public const string kSPAWNING_MEDIUM = "Fx/spawning-m+fx";
        public const string kSPAWNING_LARGE = "Fx/spawning-l+fx";

        public static GameObject Spawn(AssetPath path, Vector2 pos)
        {
            return path.NewNow(Stage.Shared.NodeFxOver, pos);
        }

        public static GameObject Spawn(AssetPath path, Vector2 pos, Degree degree)
        {
            var go = Spawn(path, pos);
            go.transform.SetRotationZ(degree);
            return go;
        }

        /// <summary>
        /// path is a Resources path, e.g. "Fx/broken+fx".
        /// </summary>
        public static GameObject SpawnResource(string path, Vector2 pos)
        {
            var go = path.NewResourceGameObjectAsset(Stage.Shared.NodeFxOver);
            go.transform.position = pos.ToXYN(go.transform.position.z);
            return go;
        }

        public static GameObject SpawnResource(string path, Vector2 pos, Degree degree)
        {
            var go = SpawnResource(path, pos);
            go.transform.SetRotationZ(degree);
            return go;
        }

        public static GameObject SpawnBounce(Vector2 pos)
        {
            return SpawnResource(kBOUNCE, pos);
        }

        public static GameObject SpawnHealFx(Vector2 pos)
        {
            return SpawnResource(kHEAL, pos);
        }

        /// <summary>
        /// The glow shown where a monster is about to appear, sized to the monster.
        /// </summary>
        public static GameObject NewSpawningFx(SpawnFxSizes size, Vector2 pos)
        {
            switch (size)
            {
                case SpawnFxSizes.SMALL:
                    return SpawnResource(kSPAWNING_SMALL, pos);
                case SpawnFxSizes.LARGE:
                    return SpawnResource(kSPAWNING_LARGE, pos);
                default:
                    return SpawnResource(kSPAWNING_MEDIUM, pos);
            }
        }

        /// <summary>
        /// A simple effect that plays once at pos with a random turn.
        /// </summary>
        public static GameObject NewTransientSimple(string path, Vector2 pos)
        {
            return SpawnResource(path, pos, Random.Range(0f, 360f));
        }
    }
}
