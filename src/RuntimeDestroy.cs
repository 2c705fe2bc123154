/*
 * Destroys its own GameObject on Awake, but only while the application is playing.
 */
using UnityEngine;


namespace Evnonex {
    public class RuntimeDestroy : MonoBehaviour
    {
        void Awake()
        {
            if( Application.isPlaying ) {
                Destroy(this.gameObject);
            }
        }
    }
}
