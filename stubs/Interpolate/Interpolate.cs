// Stand-in for Interpolate (the Unify community wiki easing class): the ease functions the game
// uses, Penner style: f(start, distance, elapsedTime, duration).
using System;

public static class Interpolate
{
    public delegate float Function(float start, float distance, float elapsedTime, float duration);

    // Linear is listed first so a default (zero) field eases linearly.
    public enum EaseType
    {
        Linear,
        EaseInCirc,
        EaseOutCirc,
        EaseOutExpo,
        Smoothstep,
    }

    public static Function Ease(EaseType type)
    {
        switch (type)
        {
            case EaseType.EaseInCirc: return EaseInCirc;
            case EaseType.EaseOutCirc: return EaseOutCirc;
            case EaseType.EaseOutExpo: return EaseOutExpo;
            case EaseType.Smoothstep: return Smoothstep;
            default: return Linear;
        }
    }

    // Fraction of the duration elapsed, clamped to [0, 1]; a zero duration counts as finished.
    private static float Progress(float elapsedTime, float duration)
    {
        // A zero or negative duration gives the end value here, and a negative elapsed time gives
        // the start. The wiki class only caps elapsed time at the duration and then divides by it,
        // so a zero duration there gives NaN.
        if (duration <= 0f)
            return 1f;
        float t = elapsedTime / duration;
        return t < 0f ? 0f : t > 1f ? 1f : t;
    }

    private static float Linear(float start, float distance, float elapsedTime, float duration) =>
        start + distance * Progress(elapsedTime, duration);

    public static float EaseInCubic(float start, float distance, float elapsedTime, float duration)
    {
        float t = Progress(elapsedTime, duration);
        return start + distance * t * t * t;
    }

    public static float EaseInExpo(float start, float distance, float elapsedTime, float duration)
    {
        float t = Progress(elapsedTime, duration);
        return t == 0f ? start : start + distance * (float)Math.Pow(2.0, 10.0 * (t - 1.0));
    }

    public static float EaseOutExpo(float start, float distance, float elapsedTime, float duration)
    {
        float t = Progress(elapsedTime, duration);
        return t == 1f ? start + distance : start + distance * (1f - (float)Math.Pow(2.0, -10.0 * t));
    }

    public static float EaseInCirc(float start, float distance, float elapsedTime, float duration)
    {
        float t = Progress(elapsedTime, duration);
        return start - distance * ((float)Math.Sqrt(1.0 - t * t) - 1f);
    }

    public static float EaseOutCirc(float start, float distance, float elapsedTime, float duration)
    {
        float t = Progress(elapsedTime, duration) - 1f;
        return start + distance * (float)Math.Sqrt(1.0 - t * t);
    }

    public static float Smoothstep(float start, float distance, float elapsedTime, float duration)
    {
        float t = Progress(elapsedTime, duration);
        return start + distance * t * t * (3f - 2f * t);
    }
}
