/*
 * Maps a resist grade to multipliers for incoming damage and for condition build-up, using the
 * grade's int value as the index into five entries.
 */
using UnityEngine;

namespace Evnonex
{
    public static class DefenseExtension
    {
        /// <summary>
        /// Index 0 scales 60 damage down to 40; index 4 scales it up to 90.
        /// </summary>
        private static readonly float[] toDamageScalerMap = new float[] {
            2f/3f, 5f/6f, 1f, 1.2f, 1.5f
        };
        
        private static readonly float[] toConditionalDamageScalerMap = new float[] {
            2f/3f, 5f/6f, 1f, 1.2f, 1.5f
        };
        
        public static float ToDamageScaler(this ResistGrades g) {
            return toDamageScalerMap[(int)g];
        }

        public static float ToConditionDamageScaler(this ResistGrades g) {
            return toConditionalDamageScalerMap[(int)g];
        }
    }
}
