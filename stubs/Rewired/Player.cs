// Stand-in for Rewired.Player (Rewired input plug-in): per-action values with Rewired's button
// and axis queries. Values come from ReInput.SetActionForHost; an action is active while its value
// is not 0. Presses are timed with unscaled time; the press thresholds are Rewired's defaults.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public class Player
    {
        const float kShortPressTime = 0.25f;
        const float kLongPressTime = 1f;
        // Absorbs float drift when summed frame times land exactly on a threshold.
        const float kTimeEpsilon = 1e-4f;

        // One action's value over time. A value set between frames (or during a frame) is seen from
        // the next frame on, as Rewired samples its devices once at the start of each frame.
        sealed class ActionState
        {
            float value;
            float previousValue;
            int changeFrame = -1;
            float activeSince;
            float lastActiveDuration;

            public void Set(float newValue)
            {
                int visibleFrame = Time.frameCount + 1;
                if (visibleFrame != changeFrame)
                {
                    previousValue = EffectiveValue;
                    changeFrame = visibleFrame;
                }
                value = newValue;
                float now = Time.unscaledTime;
                if (previousValue == 0f && value != 0f)
                {
                    activeSince = now;
                }
                else if (previousValue != 0f && value == 0f)
                {
                    lastActiveDuration = now - activeSince;
                }
            }

            bool ChangedThisFrame { get { return Time.frameCount == changeFrame; } }
            float EffectiveValue { get { return Time.frameCount >= changeFrame ? value : previousValue; } }

            public float Value { get { return EffectiveValue; } }
            public bool IsActive { get { return EffectiveValue != 0f; } }
            public bool JustActivated { get { return ChangedThisFrame && previousValue == 0f && value != 0f; } }
            public bool JustDeactivated { get { return ChangedThisFrame && previousValue != 0f && value == 0f; } }
            public float TimeActive { get { return IsActive ? Time.unscaledTime - activeSince : 0f; } }
            public float LastActiveDuration { get { return lastActiveDuration; } }
        }

        readonly Dictionary<int, ActionState> actions = new Dictionary<int, ActionState>();

        internal Player() { }

        internal void SetActionValue(int actionId, float value)
        {
            State(actionId).Set(value);
        }

        ActionState State(int actionId)
        {
            if (!actions.TryGetValue(actionId, out ActionState state))
            {
                state = new ActionState();
                actions.Add(actionId, state);
            }
            return state;
        }

        static bool Reached(float time, float threshold)
        {
            return time + kTimeEpsilon >= threshold;
        }

        public float GetAxis(int actionId)
        {
            return State(actionId).Value;
        }

        public float GetAxisTimeActive(int actionId)
        {
            return State(actionId).TimeActive;
        }

        public float GetButtonTimePressed(int actionId)
        {
            return State(actionId).TimeActive;
        }

        public bool GetButtonDown(int actionId)
        {
            return State(actionId).JustActivated;
        }

        public bool GetButtonUp(int actionId)
        {
            return State(actionId).JustDeactivated;
        }

        /// True while the button has been held for at least the short press time.
        public bool GetButtonShortPress(int actionId)
        {
            ActionState state = State(actionId);
            return state.IsActive && Reached(state.TimeActive, kShortPressTime);
        }

        /// True on the frame the button is released after being held for at least the short press time.
        public bool GetButtonShortPressUp(int actionId)
        {
            ActionState state = State(actionId);
            return state.JustDeactivated && Reached(state.LastActiveDuration, kShortPressTime);
        }

        public bool GetButtonLongPress(int actionId)
        {
            ActionState state = State(actionId);
            return state.IsActive && Reached(state.TimeActive, kLongPressTime);
        }

        public bool GetButtonLongPressUp(int actionId)
        {
            ActionState state = State(actionId);
            return state.JustDeactivated && Reached(state.LastActiveDuration, kLongPressTime);
        }
    }
}
