/*
 * Converts a nine-way PivotType into normalized offsets for three coordinate conventions:
 * lower-left origin with y up, centre origin, and upper-left origin with y down.
 */
using UnityEngine;
namespace Evnonex {
    public static class Pivot {
        public static Vector2 ToVector2(this PivotType t) {
            // Shifts both axes by half so CENTER becomes (0,0). UPPER_LEFT gives (-0.5, 0.5), and
            // a value with no case gives (0.5, 0.5).
            return t.ToLLVector2() - new Vector2(0.5f, 0.5f);
        }
        /// <summary>
        /// Gives 0..1 per axis measured from the lower-left corner with y up, so UPPER_LEFT gives
        /// (0,1). Any value without a case, such as CUSTOM, falls through to (1,1).
        /// </summary>
        public static Vector2 ToLLVector2(this PivotType t) {
            switch (t) {
                case PivotType.UPPER_LEFT:
                    return new Vector2 { x = 0f, y = 1f };
                case PivotType.UPPER:
                    return new Vector2 { x = 0.5f, y = 1f };
                case PivotType.UPPER_RIGHT:
                    return new Vector2 { x = 1f, y = 1f };
                case PivotType.LEFT:
                    return new Vector2 { x = 0f, y = 0.5f };
                case PivotType.CENTER:
                    return new Vector2 { x = 0.5f, y = 0.5f };
                case PivotType.RIGHT:
                    return new Vector2 { x = 1f, y = 0.5f };
                case PivotType.LOWER_LEFT:
                    return new Vector2 { x = 0f, y = 0f };
                case PivotType.LOWER:
                    return new Vector2 { x = 0.5f, y = 0f };
                case PivotType.LOWER_RIGHT:
                    return new Vector2 { x = 1f, y = 0f };
            }
            return Vector2.one;
        }

        public static Vector2 ToInvYScaler(this PivotType pivot) {
            return GetLTBasisPivotSizeMultiplier(pivot);
        }

        /// <summary>
        /// Uses the same x as ToLLVector2 but measures y from the top, i.e. 1 minus the lower-left
        /// y: LOWER goes from (0.5,0) to (0.5,1). Scaled by a 200x100 size, RIGHT gives (200,50).
        /// UNKNOWN and CUSTOM give (1,1), and other unlisted values give (0,0).
        /// </summary>
        public static Vector2 GetLTBasisPivotSizeMultiplier(PivotType pivot) {
            switch (pivot) {
                case PivotType.UNKNOWN:
                case PivotType.CUSTOM:
                    return new Vector2(1f, 1);
                case PivotType.UPPER_LEFT:
                    return new Vector2(0, 0);
                case PivotType.UPPER:
                    return new Vector2(0.5f, 0);
                case PivotType.UPPER_RIGHT:
                    return new Vector2(1, 0);
                case PivotType.LEFT:
                    return new Vector2(0, 0.5f);
                case PivotType.CENTER:
                    return new Vector2(0.5f, 0.5f);
                case PivotType.RIGHT:
                    return new Vector2(1, 0.5f);
                case PivotType.LOWER_LEFT:
                    return new Vector2(0, 1);
                case PivotType.LOWER:
                    return new Vector2(0.5f, 1);
                case PivotType.LOWER_RIGHT:
                    return new Vector2(1, 1);
                default:
                    return new Vector2(0f, 0);
            }

        }


    }


}
