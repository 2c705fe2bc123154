/*
 * Turns touches on the object's Collider2D into a two-state toggle. Awake finds the collider, and
 * Init then builds a ColliderTouchEvent on it. Each tap raises Tapped with the current enum value,
 * flips the state index between 0 and 1, runs that state's action, then raises Toggled with the
 * new value. SetStatesEnumAction supplies the two enum values and actions that both index
 * properties depend on.
 */
using System;
using UnityEngine;

namespace Evnonex
{
    public class ToggleButton : ClosableMonoBehaviour
    {
        Collider2D buttonCollider = null;
        ColliderTouchEvent Touchx = null;

        public event Action<ToggleButton, int> Tapped;
        public event Action<ToggleButton, int> Toggled;

        int currentStateIndex = 0;

        protected int[] enumValues = null;
        protected Action[] stateActions;
        protected override void Awake()
        {
            base.Awake();
            buttonCollider = this.GetComponent(typeof(Collider2D)) as Collider2D;
        }

        protected override void DoClose()
        {
            Toggled = null;

            StopListen();
            if (Touchx != null)
                Touchx.Close();
            Touchx = null;
            // Clear All
            buttonCollider = null;
            stateActions = null;


        }



        public void Init(CameraTouchHelper touch_helper)
        {
            // Init can be called again, and the previous listener is closed before a new one
            // replaces it.
            if (Touchx != null)
                Touchx.Close();

            Touchx = new ColliderTouchEvent(buttonCollider, touch_helper);
            Touchx.Tapped += Touchx_Tapped;
        }


        private void Touchx_Tapped(ColliderTouchEvent t, TouchFinger k)
        {
            if (Tapped != null)
                Tapped(this, CurrentEnumValue);

            // Any index other than 0 becomes 0 here, so taps alternate the state between 0 and 1.
            CurrentStateIndex = (CurrentStateIndex == 0) ? 1 : 0;
            if (Toggled != null)
                Toggled(this, CurrentEnumValue);
        }



        public bool IsListening
        {
            get
            {
                return (Touchx != null) && (Touchx.IsActive);
            }
        }
        public void StartListen()
        {
            if (Touchx != null)
                Touchx.StartListen();
        }
        public void StopListen()
        {
            if (Touchx != null)
                Touchx.StopListen();
        }



        public int CurrentStateIndex
        {
            get { return currentStateIndex; }
            set
            {
                currentStateIndex = value;
                // Setting the index also runs the matching state action when actions exist, so the
                // index must be 0 or 1.
                if (stateActions != null)
                    stateActions[currentStateIndex]();
            }
        }


        public int CurrentEnumValue
        {
            get
            {
                return enumValues[CurrentStateIndex];
            }
            set
            {
                // A value matching neither stored enum leaves the state unchanged, and if both are
                // equal, state 0 is chosen.
                if (enumValues[0] == value)
                    CurrentStateIndex = 0;
                else if (enumValues[1] == value)
                    CurrentStateIndex = 1;
            }
        }


        public void SetStatesEnumAction(int state0_enum, Action state0_act, int state1_enum,  Action state1_act)
        {
            enumValues = new int[] { state0_enum, state1_enum };
            stateActions = new Action[] { state0_act, state1_act };
        }

    }




} // namespace Evnonex
