/*
 * A value-type Vector2 interpolator with the same clock and yoyo rules as the class version.
 * Unlike the class, it keeps yoyo as its own flag instead of deriving it from yoyoMax, and it has
 * no enable switch or pool state. UpdateTime advances elapsedSec, then blends begin toward end
 * into the x and y of a Vector3 value. Because it is a struct, each copy keeps its own time and
 * count, so updates must go through the stored variable or field.
 */
using UnityEngine;

public struct InterpolationVector2Struct
{
    public Interpolate.Function easingFunc;

    public float elapsedSec;
    public float durationSec;

    public Vector2 begin;
    public Vector2 end;

    /// <summary>
    /// UpdateTime writes only x and y; z stays 0 from the constructor, and AssignToLPos copies all
    /// three into localPosition.
    /// </summary>
    public Vector3 value;

    public bool yoyo;
    public int yoyoMax;

    public InterpolationVector2Struct(Vector2 begin, Vector2 end,
        Interpolate.Function easing_func, float duration_sec,
        bool yoyo = false, int yoyo_max = 0) : this()
    {
        this.easingFunc = easing_func;
        this.elapsedSec = 0;
        this.durationSec = duration_sec;
        this.yoyo = yoyo;
        this.yoyoMax = yoyo_max;
        this.begin = begin;
        this.end = end;
        this.value = Vector3.zero;
        this.direction = 1;
        CompleteCount = 0;
    }
    /// <summary>
    /// Hidden from the debugger so only the CompleteCount property shows.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
    int completeCount;
    public int CompleteCount
    {
        get { return completeCount; }
        private set { completeCount = value; }
    }

    public void Reset(float duration_sec)
    {
        this.durationSec = duration_sec;
        this.elapsedSec = 0;
        this.direction = 1f;
        CompleteCount = 0;
    }
    public float ElapsedRatio { get { return elapsedSec / durationSec; } }
    public bool IsFinished
    {
        get
        {
            // A yoyo with yoyoMax 0 or less never finishes and keeps bouncing. A default value has
            // durationSec and elapsedSec 0, so it reports finished and UpdateTime does nothing.
            return (this.yoyo == false && this.elapsedSec == this.durationSec)
                || (this.yoyo == true && yoyoMax > 0 && yoyoMax <= CompleteCount == true);
        }
    }
    /// <summary>
    /// The constructor and Reset set this to 1. Left at its default of 0, it would keep elapsedSec
    /// from moving.
    /// </summary>
    float direction;
    public void UpdateTime(float delta_sec)
    {
        if (IsFinished)
            return;
        this.elapsedSec += delta_sec * direction;

        if (yoyo == false)
        {
            if (elapsedSec >= durationSec)
            {
                elapsedSec = durationSec;
                ++CompleteCount;
            }
        }
        else
        {
            var _reverse = false;
            if (direction > 0)
            {
                if (elapsedSec >= durationSec)
                {
                    _reverse = true;
                    elapsedSec -= (elapsedSec - durationSec);
                }
            }
            else
            {
                if (elapsedSec <= 0)
                {
                    _reverse = true;
                    elapsedSec = -elapsedSec;
                }
            }
            if (_reverse == true)
            {
                direction = direction * -1;

                if (direction == 1)
                    ++CompleteCount;
            }
        }

        float t = easingFunc(0, 1, elapsedSec, durationSec);
        value.x = begin.x + (end.x - begin.x) * t;
        value.y = begin.y + (end.y - begin.y) * t;
    }
    public float ElapsedTimeRatio { get { return elapsedSec / durationSec; } }
    public void AssignToLPosBegin(GameObject go)
    {
        // The Vector2 converts implicitly to a Vector3 with z set to 0.
        go.transform.localPosition = begin;
    }
    public void AssignToLPos(GameObject go)
    {
        go.transform.localPosition = value;
    }
}
