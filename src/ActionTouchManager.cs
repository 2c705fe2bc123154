/*
 * Turns background touches into finger-level gestures for at most two fingers at a time, one
 * ActionTouchContext per finger. ListenInput attaches the handlers to StageInput's background
 * collider. A touch start claims a free context and starts a coroutine that reports per-frame
 * updates and, after longtouchTime, long-touch events. A touch end classifies the release as a
 * flick, a tap or neither, then clears the context. Init must create the contexts before any touch
 * handler or counting property runs, since those read the array directly.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Evnonex{

public class ActionTouchManager : ClosableBase
{
    // finger 정보는 touch manager에서도 인덱스로 관리. 씬이 바뀌어도 상태유지여야되니까. 
    ActionTouchContext[] contexts;
    /// <summary>
    /// Set by Init and whenever the last finger lifts. NoTouchElapsed measures from it.
    /// </summary>
    float notouchBeginTime;

    protected override void DoClose()
    {
        // The handlers are detached before the contexts are closed, so a late touch cannot reach a
        // null array.
        StageInput stageInput = StageInput.Shared;
        if(stageInput != null && stageInput.BgTouch != null)
        {
            ColliderTouchEvent te = stageInput.BgTouch;
            te.TouchBegan -= Bgtouch_TouchBegan;
            te.TouchMoved -= Bgtouch_TouchMoved;
            te.TouchEnded -= Bgtouch_TouchEnded;
        }

        if(contexts == null){
            return;
        }

        contexts.CloseItems();
        contexts = null;
    }

    public override void ClearEvent()
    {
        // Removes every subscriber of every event, including DidInputReset, after the base
        // cleanup.
        base.ClearEvent();
        DidInputReset = null;
        DidFingerBegin = null;
        DidTouchCountChange = null;
        DidFingerEnd = null;
        DidLongtouchBegin = null;
        DidLongtouchUpdate = null;
        DidLongtouchEnd = null;
        DidLongtouchFlick = null;
        DidLongtouchTap = null;
        DidFlick = null;
        DidTap = null;
        DidFingerMove = null;
        DidFingerUpdate = null;
        DidPadFlick = null;
    }

    public void Clear()
    {
        if(contexts == null)
        {
            return;
        }

        contexts.ForEach(c => c.Clear());
    }

    public void Init()
    {
        // The two contexts are created only once. Later calls keep them and only restart the
        // no-touch timer. Each pad's DidFlick is routed to Handle_PadDidFlick.
        if(contexts == null)
        {
            int contexts_length = 2;
            contexts = new ActionTouchContext[contexts_length];
            NumberExtension.For(contexts_length, idx => 
            {
                ActionTouchContext context = new ActionTouchContext(idx);
                context.Pad.DidFlick += Handle_PadDidFlick;

                contexts[idx] = context;                 
            });
        }        

        notouchBeginTime = Time.time;
    }

    public float NoTouchElapsed
    {
        get
        {
            // Returns -1 while a finger is down. For example, if the last finger lifted at
            // Time.time 10 and it is now 12.5, it returns 2.5.
            if(HasTouch)
            {
                return -1;
            }

            return Time.time - notouchBeginTime;
        }
    }

    
    public int CountTouch
    {
        get
        {
            return contexts.CountIf(c => c.HasFinger);
        }
    }

    public bool HasTouch
    {
        get
        {
            return contexts.FindIf(c => c.HasFinger) != null;
        }
    }
    
    public ActionTouchContext AnyLongtouch
    {
        get => contexts.FindIf(c => c.isLongtouch);
    }

    public bool HasAnyLongtouch
    {
        get
        {
            return AnyLongtouch != null;
        }
    }
        

    public ActionTouchContext FirstFinger
    {
        get
        { 
            // After a second touch arrives, slot 0 holds the leftmost finger.
            return contexts[0];
        }
    }

    public ActionTouchContext SecondFinger
    {
        get
        {
            return contexts[1];
        }
    }

    public event Action<ActionTouchManager, bool> DidInputReset;
    public bool Enable { get; protected set;}
    public void ListenInput(bool enable)
    {
        // Enable is set even when there is no background touch, so pad flicks still follow it.
        this.Enable = enable;

        StageInput stageInput = StageInput.Shared;

        if(stageInput == null || stageInput.BgTouch == null)
        {
            return;
        }

        ColliderTouchEvent te = stageInput.BgTouch;
        // Handlers are always removed before being re-added, so repeated calls with true never
        // subscribe twice. False leaves them detached.
        te.TouchBegan -= Bgtouch_TouchBegan;
        te.TouchMoved -= Bgtouch_TouchMoved;
        te.TouchEnded -= Bgtouch_TouchEnded;
        
        if (enable)
        {
            te.TouchBegan += Bgtouch_TouchBegan;
            te.TouchMoved += Bgtouch_TouchMoved;
            te.TouchEnded += Bgtouch_TouchEnded;
        }
        

        if(DidInputReset == null)
        {
            return;
        }
        DidInputReset(this, enable);
    }

    #region events

    public event Action<ActionTouchContext> DidPadFlick;
    public event Action<ActionTouchContext> DidFingerBegin;
    public event Action<ActionTouchContext> DidFingerMove;
    public event Action<ActionTouchContext> DidFingerEnd;
    public event Action<ActionTouchContext> DidFingerUpdate;
    public event ChangedAction<ActionTouchManager, int> DidTouchCountChange;

    // 손가락 컨텍스트를 하나로 통합하자니 events기능 상실할까 우려되어 좀 불편하지만 여러개 유지해서 사용함.
    // client에서 사용시 event handler 즉 action에서 finger index등을 활용한 처리를 또 해줘야 한다.
    void Handle_PadDidFlick(VirtualPad pad)
    {
        // Pad flicks are dropped while input is disabled. The context is found by matching its
        // pad.
        if(!Enable)
        {
            return;
        }

        if(DidPadFlick == null)
        {
            return;
        }

        DidPadFlick(contexts.FindIf(c => c.Pad == pad));
    }

    void Bgtouch_TouchBegan(ColliderTouchEvent te, TouchFinger finger)
    {
        KyExtension.DLog("[[BG TOUCH BEGAN]]");
        int count_prev = CountTouch;
        // With both slots taken, extra touches are ignored and raise no event. Their later moves
        // and ends find no context.
        if(count_prev >= contexts.Length)
        {
            return;
        }

        ActionTouchContext checkAlreadyExist = 
            contexts.FindIf(c => c.finger == finger);

        // Cannot be null here, because the count check above leaves at least one context without a
        // finger.
        ActionTouchContext freeContext =
            contexts.FindIf(c => !c.HasFinger);
        
        freeContext.finger = finger;

        freeContext.Pad.OnTouchBegan(finger);

        freeContext.StartLongtouchRoutine(CO_TouchUpdate(freeContext));

        int count_current = CountTouch;

        // Receives the counts before and after this finger was added.
        if(DidTouchCountChange != null)
        {
            DidTouchCountChange(this, count_prev, count_current);
        }

        if(DidFingerBegin != null)
        {
            DidFingerBegin(freeContext);
        }

        if(count_current == 2) // 2번째 터치가 들어왔을 때에만 체크함
        {
            Vector2 first_pos = FirstFinger.finger.ScreenPosition;
            Vector2 second_pos = SecondFinger.finger.ScreenPosition;
            // Sorts the two slots so index 0 is the left finger. For example, a first touch at
            // x=800 and a second at x=200 get swapped, and both indices are rewritten so
            // IsFirstFinger matches the slot. The swap happens after DidFingerBegin, so that
            // handler sees the index from before the swap.
            if(first_pos.x > second_pos.x)
            {
                KyHelper.Swap(ref contexts[0], ref contexts[1]);
                contexts[0].index = 0;
                contexts[1].index = 1;
            }
        }
    }

    void Bgtouch_TouchMoved(ColliderTouchEvent te, TouchFinger finger)
    {
        ActionTouchContext context = contexts.FindIf(c => c.finger == finger);

        if(context == null)
        {
            return;
        }

        context.Pad.OnTouchMoved(finger);
        if(DidFingerMove != null)
        {
            DidFingerMove(context);
        }
    }

    
    public event Action<ActionTouchContext, Vector2> DidLongtouchFlick;

    public event Action<ActionTouchContext> DidLongtouchTap;

    public event Action<ActionTouchContext, Vector2> DidFlick;

    public event Action<ActionTouchContext> DidTap;


    void Bgtouch_TouchEnded(ColliderTouchEvent te, TouchFinger finger)
    {
        ActionTouchContext context = contexts.FindIf(c => c.finger == finger);

        if(context == null)
        {
            return;
        }
        // Counted before Clear so the change event can report both values.
        int count_prev = CountTouch;
        context.Pad.OnTouchEnded(finger);
        
        // Direction and magnitude come from the finger's movement within the last
        // fingerSwipeCheckTime. They stay on the context, so DidFingerEnd handlers can read them
        // before Clear resets them.
        context.swipeDirection = finger.GetPastMoving(Config.settings.fingerSwipeCheckTime, out context.swipeMagnitude);
        // A magnitude at or above swipeThreshold is a flick. Otherwise it is a tap only if the
        // total drag stays below tapCancelDragThreshold. A longer slow drag raises neither.
        bool meetSwipeThreshold = context.swipeMagnitude >= Config.settings.swipeThreshold;
        // Captured before StopTouchUpdate, because stopping the routine sets isLongtouch to false.
        bool isLongtouch = context.isLongtouch;

        if(isLongtouch)
        {
            // For a long touch, DidLongtouchEnd fires before the long-touch flick or tap events.
            StopTouchUpdate(context);

            if(meetSwipeThreshold)
            {
                if(DidLongtouchFlick != null)
                {
                    DidLongtouchFlick(context, context.swipeDirection);
                }
            }
            else if(finger.totalDraggedLength < Config.settings.tapCancelDragThreshold)
            {
                if(DidLongtouchTap != null)
                {
                    DidLongtouchTap(context);
                }
            }
        }
        else
        {
            if(meetSwipeThreshold)
            {
                if(DidFlick != null)
                {
                    DidFlick(context, context.swipeDirection);
                }
            }
            else if(finger.totalDraggedLength < Config.settings.tapCancelDragThreshold)
            {
                if(DidTap != null)
                {
                    DidTap(context);
                }
            }
        }

        if(DidFingerEnd != null)
        {
            DidFingerEnd(context);
        }

        // Finger정리
        context.Clear();       

        // For a short touch, the update coroutine is stopped inside Clear and DidLongtouchEnd is
        // not raised.
        int count_current = CountTouch;
            
        if(DidTouchCountChange != null)
        {
            DidTouchCountChange(this, count_prev, count_current);
        }
        if(count_current == 0)
        {
            // The no-touch timer restarts only when the last finger lifts.
            notouchBeginTime = Time.time;
        }
    }

    public event Action<ActionTouchContext> DidLongtouchBegin;
    public event Action<ActionTouchContext> DidLongtouchUpdate;
    public event Action<ActionTouchContext> DidLongtouchEnd;
    #endregion

    IEnumerator CO_TouchUpdate(ActionTouchContext tc)
    {
        // Runs once per frame for one finger. It uses unscaled time, so the time scale does not
        // change the long-touch delay. For example, longtouchTime 0.5 at 60 fps takes about 30
        // frames before DidLongtouchBegin. DidFingerUpdate fires every frame in both phases.
        tc.isLongtouch = false;
            
        float wait_longtouch = Config.settings.longtouchTime;
        while(wait_longtouch > 0)
        {
            wait_longtouch -= Time.unscaledDeltaTime;
            if(DidFingerUpdate != null)
            {
                DidFingerUpdate(tc);
            }
            yield return null;
        }
        tc.isLongtouch = true;
        if(DidLongtouchBegin != null)
        {
            DidLongtouchBegin(tc);
        }

        // This loop never exits by itself. It ends only when StopLongtouchRoutine kills the
        // coroutine.
        while(true)
        {
            if(DidFingerUpdate != null)
            {
                DidFingerUpdate(tc);
            }
            if(DidLongtouchUpdate != null)
            {
                DidLongtouchUpdate(tc);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Called only for touches already in long-touch state, so each DidLongtouchEnd follows a
    /// DidLongtouchBegin.
    /// </summary>
    void StopTouchUpdate(ActionTouchContext tc)
    {
        tc.StopLongtouchRoutine();
        if(DidLongtouchEnd != null)
        {
            DidLongtouchEnd(tc);
        }
    }
} // ActionTouchManager
} // Evnonex
