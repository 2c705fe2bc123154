/*
 * Each time the object is enabled, sets its z rotation to a random angle from 0 to 360 degrees.
 */
using UnityEngine;

namespace Evnonex
{
    public class RandomRotate : MonoBehaviour {
        private void OnEnable() {
            transform.SetRotationZ((Degree)Random.Range(0f, 360f));
        }
    }

}
