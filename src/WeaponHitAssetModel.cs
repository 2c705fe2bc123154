using Newtonsoft.Json;

namespace Evnonex
{
    /// <summary>
    /// The hit objects a weapon motion spawns: one for a normal input and one for a charged input.
    /// </summary>
    public class WeaponHitAssetModel : IChargeableMotionModel, IClosable
    {
        [JsonProperty("normal")] public AssetPath pathNormalHit;
        [JsonProperty("charged")] public AssetPath pathChargedHit;

        [JsonIgnore] public AssetPath NormalHitPath { get { return pathNormalHit; } }
        [JsonIgnore] public AssetPath ChargedHitPath { get { return pathChargedHit; } }

        public virtual void Close()
        {
            pathNormalHit?.Close();
            pathNormalHit = null;
            pathChargedHit?.Close();
            pathChargedHit = null;
        }
    }
}
