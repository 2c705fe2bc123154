/*
 * Removes itself from its object as soon as it wakes.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Evnonex
{
    public class HeroDevTestor : MonoBehaviour
    {
        void Awake()
        {
            Destroy(this);
        }
    }
}
