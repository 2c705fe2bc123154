/// <summary>
/// Tracks an eased float from begin to end over a duration: Reset rewinds time and sets value to
/// begin, then each UpdateTime advances elapsed time and recomputes value through easingFunc from
/// start, change, elapsed and duration.
/// </summary>
public struct InterpolateFloatE
{
    public Interpolate.Function easingFunc;
    public float elapsedSec;
    public float durationSec;
    public float value;
    public float begin;
    public float end;

    public void Reset(float duration_sec)
    {
        durationSec = duration_sec;
        elapsedSec = 0;

        value = begin;
    }


    public void UpdateTime(float delta_sec)
    {
        // Clamping keeps the easing input at or below the duration, so value stops at end and
        // IsFinished turns true.
        elapsedSec = UnityEngine.Mathf.Min(elapsedSec + delta_sec, durationSec);
        value = easingFunc(begin, end - begin, elapsedSec, durationSec);
    }


    public float ElapsedTimeRatio
    {
        get
        {
            return elapsedSec / durationSec;
        }
    }


    public bool IsFinished
    {
        get
        {
            return elapsedSec >= durationSec;
        }
    }
}

/// <summary>
/// Holding the struct in a class lets several holders share and mutate one interpolation state.
/// </summary>
public class InterpolateFloatEC
{
    public InterpolateFloatE ip = new InterpolateFloatE();
}
