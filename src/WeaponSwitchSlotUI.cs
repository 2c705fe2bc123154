/*
 * Shows one weapon slot on the battle bar. Init, called per slot by WeaponSwitchUI, sets the
 * slot's index, attaches the weapon's view, and puts the slot in READY or EMPTY. Callers then move
 * it through SetReady, SetActive, SetBreak and SetRecover. Each state change runs
 * Handle_StateChanged, which shows or hides the active and break marks and sets whether the button
 * can be tapped. The endurance gauge follows targetEnduraceFactor each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Evnonex.AiHero;

namespace Evnonex
{
    /// <summary>
    /// One slot of the battle weapon bar: the weapon's view, its endurance gauge and its state.
    /// Tapping a filled slot makes its weapon the hero's active one.
    /// </summary>
    public class WeaponSwitchSlotUI : MonoBehaviour
    {
        public enum States
        {
            EMPTY,
            READY,
            ACTIVE_NORMAL,
            ACTIVE_BREAK,
            RECOVER
        }

        public Button btnSlot;
        public SmoothImageFill gaugeEndurance;
        public RectTransform nodeWeaponParent;
        public Image imgGeneralWeapon;
        public GameObject goActive;
        public GameObject goBreak;

        /// <summary>
        /// The endurance factor the gauge eases toward.
        /// </summary>
        [HideInInspector]
        public float targetEnduraceFactor;

        public int Index { get; protected set; }
        public BasicFSM<WeaponSwitchSlotUI, States> State { get; protected set; }

        private RectTransform nodeWeaponAttached;

        void Awake()
        {
            // State is created here, so Init and the Set methods must not run before Awake.
            State = new BasicFSM<WeaponSwitchSlotUI, States>(this, States.EMPTY);
            State.SetOnChanged(Handle_StateChanged);
            btnSlot.onClick.AddListener(Handle_SlotClicked);
        }

        void OnDestroy()
        {
            btnSlot?.onClick.RemoveAllListeners();
            State?.Close();
            State = null;
            nodeWeaponAttached = null;
        }

        /// <summary>
        /// A null weapon leaves the slot empty.
        /// </summary>
        public void Init(int index, WeaponLiveModel weapon)
        {
            Index = index;
            HomeHeroEquipSlotUI.AttachWeaponToSlot(weapon?.baseModel, nodeWeaponParent, imgGeneralWeapon, ref nodeWeaponAttached);
            if (weapon == null)
            {
                State.SetState(States.EMPTY, true);
                // An empty slot shows an empty gauge.
                targetEnduraceFactor = 0f;
            }
            else
            {
                State.SetState(States.READY, true);
                targetEnduraceFactor = weapon.EnduranceFactor;
            }
            // The gauge jumps straight to the start value. Afterwards it only eases, because
            // Update just moves its target.
            gaugeEndurance.SetImmediately(targetEnduraceFactor);
        }

        public void SetReady()
        {
            State.Value = States.READY;
        }

        public void SetActive(float endurance_factor)
        {
            // Takes the factor the caller passes in, not one read from a weapon.
            targetEnduraceFactor = endurance_factor;
            State.Value = States.ACTIVE_NORMAL;
        }

        public void SetBreak()
        {
            State.Value = States.ACTIVE_BREAK;
        }

        public void SetRecover(float endurance_factor)
        {
            targetEnduraceFactor = endurance_factor;
            State.Value = States.RECOVER;
        }

        void Update()
        {
            // The latest target goes to the gauge every frame, so the Set methods only need to
            // change the field.
            gaugeEndurance.targetValue = targetEnduraceFactor;
        }

        void Handle_StateChanged(WeaponSwitchSlotUI sender, States oldvalue, States newvalue)
        {
            // The active mark shows in both active states, and the break mark shows in
            // ACTIVE_BREAK and RECOVER. A recovering weapon keeps its break mark until it is set
            // READY.
            goActive.SetActive(newvalue == States.ACTIVE_NORMAL || newvalue == States.ACTIVE_BREAK);
            goBreak.SetActive(newvalue == States.ACTIVE_BREAK || newvalue == States.RECOVER);
            // Only READY and RECOVER slots can be tapped, so the active weapon's slot and empty
            // slots ignore the button.
            btnSlot.interactable = newvalue == States.READY || newvalue == States.RECOVER;
        }

        void Handle_SlotClicked()
        {
            var ai = PlayerHeroAi.Shared;
            // Even a tap that gets through does nothing on an empty slot or when there is no
            // shared hero AI.
            if (ai == null || State.Value == States.EMPTY) return;
            // Index is the slot's position, which WeaponSwitchUI matches to the hero's equipped
            // weapons.
            ai.SetActiveWeapon(Index);
        }
    }
}
