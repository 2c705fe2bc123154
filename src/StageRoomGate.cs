using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// A room's exit: inactive until the room opens it, then HasEntered turns true once the hero
    /// walks into its trigger collider.
    /// </summary>
    public class StageRoomGate : MonoBehaviour
    {
        public bool HasEntered { get; protected set; }

        public void Open()
        {
            HasEntered = false;
            gameObject.SetActive(true);
        }

        private void OnTriggerEnter2D(Collider2D c)
        {
            var e = c.GetEntity();
            if (e == null) return;

            if (e.entityInfo.IsHeroCharacter) {
                HasEntered = true;
            }
        }
    }
}
