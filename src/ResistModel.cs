/*
 * Holds resist grades read from JSON, one per damage type and one per condition type. ResetDefault
 * replaces both dictionaries with grade C for each type listed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Evnonex
{
    public class ResistModel : IClosable
    {
        [JsonProperty("damage")]
        public Dictionary<DamageTypes, ResistGrades> damages;
        /// <summary>
        /// ApplyConditionDamage and each condition runner read this with the Dictionary indexer, so
        /// a missing condition type throws KeyNotFoundException.
        /// </summary>
        [JsonProperty("condition")]
        public Dictionary<ConditionTypes, ResistGrades> conditions;

        public void Close()
        {
            damages = null;
            conditions = null;
        }

        public void ResetDefault() {
            damages = new Dictionary<DamageTypes, ResistGrades>()
            {
                {DamageTypes.PHYSICAL, ResistGrades.C}, 
                {DamageTypes.BLUNT, ResistGrades.C}, 
                {DamageTypes.THRUST, ResistGrades.C},
                {DamageTypes.ARCANE, ResistGrades.C},
                {DamageTypes.FIRE, ResistGrades.C},
            };
            conditions = new Dictionary<ConditionTypes, ResistGrades>()
            {
                {ConditionTypes.POISON, ResistGrades.C},
                {ConditionTypes.BURN, ResistGrades.C},
                {ConditionTypes.PARALYSIS, ResistGrades.C},
                {ConditionTypes.BLEED, ResistGrades.C},
            };
        }
    }
}
