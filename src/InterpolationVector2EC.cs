/*
 * Holds a Vector2 interpolation struct in a class field, so calls through ip change the stored
 * struct rather than a copy.
 */
using UnityEngine;
using Evnonex;

public class InterpolationVector2EC
{
    public InterpolationVector2Struct ip = default;
}
