/*
 * Holds the state of one touch slot: the finger occupying it, a virtual pad of its own, the
 * long-touch coroutine, the last swipe measurement and free user data. The constructor fetches or
 * creates the pad and sets it up from settings. Clear empties the slot for the next finger and
 * keeps the pad. Close also releases the pad and leaves Pad null.
 */
using System.Collections;
using UnityEngine;

namespace Evnonex{
/// <summary>
/// ActionTouchContext.
/// </summary>
public class ActionTouchContext : IClosable
{
    public VirtualPad Pad { get; protected set; }
    
    public int index;

    public TouchFinger finger;
    
    public bool isLongtouch;
    public Coroutine routineLongtouch;

    public float swipeMagnitude;
    public Vector2 swipeDirection;

    public object userData;

    public bool HasFinger
    {
        get{ return finger != null; }
    }

    public bool IsFirstFinger
    {
        get{ return index == 0; }
    }

    public bool IsSecondFinger
    {
        get{ return index == 1; }
    }


    public ActionTouchContext(int index)
    {
        this.index = index;

        // The pad name includes the index, so each slot gets its own pad. Radius and thresholds
        // are assigned before Init.
        Pad = VirtualPad.GetOrCreate($"VPad{this.index}", 0.8f);
        Pad.PadRadius = Config.settings.vpadRadius;
        Pad.showThreshold = Config.settings.vpadShowThreshold;
        Pad.inputThresholdRatio = Config.settings.vpadInputThreshold;
        Pad.Init();
    }

    public void StartLongtouchRoutine(IEnumerator routine)
    {
        ScheduleExtension.RunSchedulerCoroutine(routine, ref routineLongtouch);
    }

    /// <summary>
    /// Resetting isLongtouch here means a finished long touch is not carried over to the next
    /// finger that takes this slot.
    /// </summary>
    public void StopLongtouchRoutine()
    {
        Scheduler.KillCoroutine(ref routineLongtouch);
        isLongtouch = false;
    }

    public void Clear()
    {
        Pad.Clear();
        isLongtouch = false;
        finger = null;
        swipeMagnitude = 0;
        swipeDirection = Vector2.zero;

        userData = null;
        
        StopLongtouchRoutine();
    }
    
    public void Close()
    {
        // Clear runs first because it calls Pad.Clear and needs the pad still set.
        Clear();

        VirtualPad pad = Pad;
        pad?.ReleaseOrDestroy();
        Pad = null;
    }
}

} // Evnonex
