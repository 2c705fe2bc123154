using System.Collections.Generic;
using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// The main view of an actor. Views below it (other renderers of the same actor) follow its
    /// body colour and flash through the Dispatch methods.
    /// </summary>
    public abstract class ActorMainView : ClosableMonoBehaviour
    {
        private readonly List<IBodyColorView> childBodyColorViews = new List<IBodyColorView>();
        private readonly List<IFlashingView> childFlashingViews = new List<IFlashingView>();

        /// <summary>
        /// Collects the views on the objects under this one; those on this object itself are the
        /// main view's own and left out.
        /// </summary>
        protected void BuildChildViews()
        {
            ClearChildViews();
            foreach (var v in GetComponentsInChildren<IBodyColorView>(true))
            {
                if ((v as Component).gameObject != gameObject)
                    childBodyColorViews.Add(v);
            }
            foreach (var v in GetComponentsInChildren<IFlashingView>(true))
            {
                if ((v as Component).gameObject != gameObject)
                    childFlashingViews.Add(v);
            }
        }

        protected void ClearChildViews()
        {
            childBodyColorViews.Clear();
            childFlashingViews.Clear();
        }

        protected void DispatchChildViewBodyColor(Color c)
        {
            for (int i = 0; i < childBodyColorViews.Count; ++i)
                childBodyColorViews[i].BodyColor = c;
        }

        protected void DispatchChildViewFlashAmount(float amount)
        {
            for (int i = 0; i < childFlashingViews.Count; ++i)
                childFlashingViews[i].FlashAmount = amount;
        }

        protected void DispatchChildViewFlashColor(Color c)
        {
            for (int i = 0; i < childFlashingViews.Count; ++i)
                childFlashingViews[i].FlashColor = c;
        }
    }
}
