/*
 * Holds an actor's defense data read from JSON: flat reductions per damage type and a ResistModel
 * of grades. After deserializing, any missing part is filled with defaults. Default builds the
 * same defaults in code.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Evnonex
{
    public class DefenseModel : IClosable
    {
        [JsonProperty("reduction")]
        public Dictionary<DamageTypes, float> reductions;
        /// <summary>
        /// 피해 감쇠 등급. 높을수록 더 강력하다.
        /// </summary>
        [JsonProperty("resist")]
        public ResistModel resist;

        public void Close()
        {
            reductions = null;
            if(resist == null) { } else { resist.Close(); } resist = null;
        }

        [OnDeserialized]
        public void OnDeserialized(StreamingContext c) {
            // Only a wholly absent dictionary is replaced. A dictionary that is present is kept as
            // read, so it must hold the PHYSICAL, BLUNT, THRUST, ARCANE and FIRE keys that
            // FilteringDamage looks up.
            if(reductions == null) {
                reductions = new Dictionary<DamageTypes, float>()
                {
                    {DamageTypes.PHYSICAL, 0f},
                    {DamageTypes.BLUNT, 0f},
                    {DamageTypes.THRUST, 0f},
                    {DamageTypes.ARCANE, 0f},
                    {DamageTypes.FIRE, 0f},
                };
            }

            if(resist == null) {
                resist = new ResistModel();
                resist.ResetDefault();
            }
        }

        public static DefenseModel Default() {
            var ret = new DefenseModel() {
                reductions = new Dictionary<DamageTypes, float>()
                {
                    {DamageTypes.PHYSICAL, 0f},
                    {DamageTypes.BLUNT, 0f},
                    {DamageTypes.THRUST, 0f},
                    {DamageTypes.ARCANE, 0f},
                    {DamageTypes.FIRE, 0f},
                },
                resist = new ResistModel()
            };
            // ResetDefault fills both grade dictionaries, which are null on a new ResistModel.
            ret.resist.ResetDefault();
            return ret;
        }
    }
}
