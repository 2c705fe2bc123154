/*
 * Condition on the combo input type in the weapon actor's arts controller execute context. With
 * anyInput, any input other than NONE passes; otherwise the input must equal checkType exactly.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine;

namespace Evnonex
{
    public class CkeckNextWeaponCombo : ConditionTask<WeaponActor>
    {
        public ComboInputTypes checkType = ComboInputTypes.NONE;
        public bool anyInput = false;

        protected override bool OnCheck()
        {
            var actualInput = agent.ArtsController.ExecuteContext.type;
            
            $"checkNextFSM:{this.checkType} == {actualInput}, anyInput:{this.anyInput}".DLog();

            if (anyInput && actualInput != ComboInputTypes.NONE)
                return true;

            return checkType == actualInput;
        }

        protected override string info
        {
            get
            {
                if (anyInput)
                    return "any input";
                else
                    return $"{checkType}";
            }
        }
    }
}
