/*
 * Pivot positions on a three-by-three grid, plus UNKNOWN and CUSTOM entries.
 */
namespace Evnonex {

public enum PivotType { 
    UNKNOWN, 
    CUSTOM, 
    UPPER_LEFT, 
    UPPER, 
    UPPER_RIGHT, 
    LEFT, 
    CENTER, 
    RIGHT, 
    LOWER_LEFT,
    LOWER, 
    LOWER_RIGHT 
}

} // namespace Evnonex
