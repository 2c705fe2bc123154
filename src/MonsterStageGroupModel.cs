/*
 * List of monster keys for one stage, read from the JSON "monsters" field.
 */
using Newtonsoft.Json;

namespace Evnonex {
    public class MonsterStageGroupModel : DbModel {
        [JsonProperty("monsters")]
        public string[] monsterkeys;
    }
}
