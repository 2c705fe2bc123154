using UnityEngine;

namespace Evnonex
{
    /// <summary>
    /// Marks the node under an actor that carries its view; GenericActorView flips this node's
    /// transform for the facing when the actor has no flip node of its own.
    /// </summary>
    public class WobbleUnit : MonoBehaviour
    {
    }
}
